// Stands in for UniRx's observer built from delegates (UniRx.InternalUtil; src/UniRx's files
// name the namespace), used by Subscribe and the operators in this folder. After OnError or
// OnCompleted it ignores every further call.
using System;

namespace UniRx.InternalUtil
{
	internal class AnonymousObserver<T> : IObserver<T>
	{
		readonly Action<T> onNext;
		readonly Action<Exception> onError;
		readonly Action onCompleted;
		bool stopped;

		public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
		{
			this.onNext = onNext;
			this.onError = onError;
			this.onCompleted = onCompleted;
		}

		public void OnNext(T value)
		{
			if (!stopped)
			{
				onNext(value);
			}
		}

		public void OnError(Exception error)
		{
			if (!stopped)
			{
				stopped = true;
				onError(error);
			}
		}

		public void OnCompleted()
		{
			if (!stopped)
			{
				stopped = true;
				onCompleted();
			}
		}
	}
}
