/*
 * CombinePredicate takes a predicate on TR and returns a new observable of TR.
 */
using System;

namespace UniRx.Operators
{

    internal interface ISelect<TR>
    {
        IObservable<TR> CombinePredicate(Func<TR, bool> predicate);
    }
	
}
