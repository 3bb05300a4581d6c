/*
 * Receive returns an observable of the messages of type T.
 */
using UniRx.InternalUtil;
using UniRx.Triggers;
using System;

namespace UniRx
{
    public interface IMessageReceiver
    {
        IObservable<T> Receive<T>();
    }
}
