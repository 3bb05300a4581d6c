/*
 * PublishAsync returns an observable of Unit rather than void, so the caller can subscribe to it.
 */
using UniRx.InternalUtil;
using System;
using System.Runtime.CompilerServices;

namespace UniRx
{
    public interface IAsyncMessagePublisher
    {
        IObservable<Unit> PublishAsync<T>(T message);
    }
}
