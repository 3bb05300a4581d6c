/*
 * Takes a period and an action and returns an IDisposable.
 */
using System;

namespace UniRx
{
    public interface ISchedulerPeriodic
    {
        IDisposable SchedulePeriodic(TimeSpan period, Action action);
    }
	
}
