// Stands in for UniRx's Scheduler.MainThread: work queued to run on the game's main thread at
// the next frame (or, with a due time, at the first frame when that much time has passed),
// run by the frame loop through UniRx.Triggers.MainThreadDispatcher.
using System;
using UniRx.Triggers;

namespace UniRx
{
	public static class Scheduler
	{
		public static readonly IScheduler MainThread = new MainThreadScheduler();

		class MainThreadScheduler : IScheduler
		{
			public DateTimeOffset Now
			{
				get { return DateTimeOffset.Now; }
			}

			public IDisposable Schedule(Action action)
			{
				return MainThreadDispatcher.Post(TimeSpan.Zero, action);
			}

			public IDisposable Schedule(TimeSpan dueTime, Action action)
			{
				return MainThreadDispatcher.Post(dueTime, action);
			}
		}
	}
}
