// Stands in for UniRx's AsyncSubject<T>, which Observable.Start answers through: it keeps the
// last value and hands it, then the end, to every subscriber once the source completes, also to
// those who subscribe later.
using System;
using System.Collections.Generic;

namespace UniRx
{
	public class AsyncSubject<T> : IObserver<T>, IObservable<T>
	{
		readonly List<IObserver<T>> observers = new List<IObserver<T>>();
		bool stopped;
		bool hasValue;
		T lastValue;
		Exception error;

		public void OnNext(T value)
		{
			if (!stopped)
			{
				hasValue = true;
				lastValue = value;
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
				Finish(observer);
			}
		}

		public IDisposable Subscribe(IObserver<T> observer)
		{
			if (stopped)
			{
				Finish(observer);
				return Disposable.Empty;
			}
			observers.Add(observer);
			return Disposable.Create(() => observers.Remove(observer));
		}

		void Finish(IObserver<T> observer)
		{
			if (error != null)
			{
				observer.OnError(error);
				return;
			}
			if (hasValue)
			{
				observer.OnNext(lastValue);
			}
			observer.OnCompleted();
		}
	}
}
