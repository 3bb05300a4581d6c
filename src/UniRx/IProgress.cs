/*
 * Report receives one progress value of type T.
 */
using System;

namespace UniRx
{
    public interface IProgress<T>
    {
        void Report(T value);
    }
}
