/*
 * A Now clock plus immediate and delayed Schedule overloads, each of which returns an IDisposable.
 */
using UniRx.Operators;
using System;

namespace UniRx
{
    public interface IScheduler
    {
        DateTimeOffset Now { get; }
        IDisposable Schedule(Action action);
        IDisposable Schedule(TimeSpan dueTime, Action action);
    }
}
