/*
 * An IDisposable that also reports through IsDisposed whether it has already been disposed.
 */
using System;

namespace UniRx
{
    public interface ICancelable : IDisposable
    {
        bool IsDisposed { get; }
    }
}
