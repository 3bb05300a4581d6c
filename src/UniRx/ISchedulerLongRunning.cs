/*
 * The long-running action receives an ICancelable, and the call returns an IDisposable.
 */
using System;

namespace UniRx
{
    public interface ISchedulerLongRunning
    {
        IDisposable ScheduleLongRunning(Action<ICancelable> action);
    }
}
