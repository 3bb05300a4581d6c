// Stands in for UniRx's Subject<T>: an observer and observable in one, passing each
// notification to every current subscriber (src/TORVATRA/Unity/OlgId/AndroidPlugin.cs answers
// native calls through it). After OnError or OnCompleted, later subscribers get that end at once.
using System;
using System.Collections.Generic;

namespace UniRx
{
	public class Subject<T> : IObserver<T>, IObservable<T>
	{
		readonly List<IObserver<T>> observers = new List<IObserver<T>>();
		bool stopped;
		Exception error;

		public void OnNext(T value)
		{
			if (stopped)
			{
				return;
			}
			foreach (IObserver<T> observer in observers.ToArray())
			{
				observer.OnNext(value);
			}
		}

		public void OnError(Exception error)
		{
			if (stopped)
			{
				return;
			}
			stopped = true;
			this.error = error;
			IObserver<T>[] current = observers.ToArray();
			observers.Clear();
			foreach (IObserver<T> observer in current)
			{
				observer.OnError(error);
			}
		}

		public void OnCompleted()
		{
			if (stopped)
			{
				return;
			}
			stopped = true;
			IObserver<T>[] current = observers.ToArray();
			observers.Clear();
			foreach (IObserver<T> observer in current)
			{
				observer.OnCompleted();
			}
		}

		public IDisposable Subscribe(IObserver<T> observer)
		{
			if (stopped)
			{
				if (error != null)
				{
					observer.OnError(error);
				}
				else
				{
					observer.OnCompleted();
				}
				return Disposable.Empty;
			}
			observers.Add(observer);
			return Disposable.Create(() => observers.Remove(observer));
		}
	}
}
