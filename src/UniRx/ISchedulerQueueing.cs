/*
 * Queues an action together with a state of type T and an ICancelable, and returns nothing.
 */
using System;
using UniRx.Operators;

namespace UniRx
{
    public interface ISchedulerQueueing
    {
        void ScheduleQueueing<T>(ICancelable cancel, T state, Action<T> action);
    }
}
