// Stands in for UniRx's Disposable helpers, used by the Observable operators in this folder:
// one that does nothing, and one that runs an action once when disposed.
using System;

namespace UniRx
{
	internal static class Disposable
	{
		public static readonly IDisposable Empty = Create(() => { });

		public static IDisposable Create(Action dispose)
		{
			return new ActionDisposable(dispose);
		}

		class ActionDisposable : IDisposable
		{
			Action dispose;

			public ActionDisposable(Action dispose)
			{
				this.dispose = dispose;
			}

			public void Dispose()
			{
				Action action = dispose;
				dispose = null;
				if (action != null)
				{
					action();
				}
			}
		}
	}
}
