/*
 * Observer with three callbacks: one for completion, one for an error and one for each next value.
 */
using System;

namespace UniRx
{
    public interface IObserver<T>
    {
        void OnCompleted();
        void OnError(Exception error);
        void OnNext(T value);
    }
}
