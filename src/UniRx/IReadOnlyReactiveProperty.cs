/*
 * A read-only current Value plus a HasValue flag, and it can also be observed as a stream.
 */
using UniRx.InternalUtil;
using System;

namespace UniRx
{
    public interface IReadOnlyReactiveProperty<T> : IObservable<T>
    {
        T Value { get; }

        bool HasValue { get; }
    }
}
