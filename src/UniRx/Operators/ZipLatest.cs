/*
 * Same shape as the CombineLatest file: three- and four-argument delegates and an internal
 * contract with Publish, Fail and Done, where Publish and Done take an index.
 */
using System;

namespace UniRx.Operators
{
    public delegate TR ZipLatestFunc<T1, T2, T3, TR>(T1 arg1, T2 arg2, T3 arg3);
	
    public delegate TR ZipLatestFunc<T1, T2, T3, T4, TR>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
	
    internal interface IZipLatestObservable
    {
        void Publish(int index);
        void Fail(Exception error);
        void Done(int index);
    }
}
