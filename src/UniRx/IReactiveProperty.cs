/*
 * Redeclares Value with new to add a setter on top of the read-only getter.
 */
using UniRx.InternalUtil;
using System;

namespace UniRx
{
    public interface IReactiveProperty<T> : IReadOnlyReactiveProperty<T>, IObservable<T>
    {
        new T Value { get; set; }
    }
}
