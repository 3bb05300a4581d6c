/*
 * UniRx's own observable contract, separate from System.IObservable<T> even though it has the same
 * name.
 */
using System;

namespace UniRx
{
    public interface IObservable<T>
    {
        IDisposable Subscribe(IObserver<T> observer);
    }
}
