/*
 * Three- and four-argument selector delegates, plus an internal callback contract whose Publish
 * and Done take the index of a source, alongside Fail for errors.
 */
using System;

namespace UniRx.Operators
{
    public delegate TR CombineLatestFunc<T1, T2, T3, TR>(T1 arg1, T2 arg2, T3 arg3);

    public delegate TR CombineLatestFunc<T1, T2, T3, T4, TR>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
	
    internal interface ICombineLatestObservable
    {
        void Publish(int index);
        void Fail(Exception error);
        void Done(int index);
    }
}
