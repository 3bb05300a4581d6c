/*
 * Observable of elements that also exposes the Key of its group.
 */
using UniRx.Operators;
using System;

namespace UniRx
{
    public interface IGroupedObservable<TKey, TElement> : IObservable<TElement>
    {
        TKey Key { get; }
    }
}
