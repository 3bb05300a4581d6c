/*
 * Observable that adds Connect, which returns an IDisposable for ending the connection.
 */
using UniRx.Operators;
using System;

namespace UniRx
{
    public interface IConnectableObservable<T> : IObservable<T>
    {
        IDisposable Connect();
    }
}
