/*
 * Subscribe registers a handler that returns IObservable<Unit>; disposing the returned value
 * unsubscribes it.
 */
using UniRx.Triggers;
using System;

namespace UniRx
{
    public interface IAsyncMessageReceiver
    {
        IDisposable Subscribe<T>(Func<T, IObservable<Unit>> asyncMessageReceiver);
    }
}
