// Stands in for UniRx's observable built from a subscribe function, which the Observable
// factories and operators in this folder return.
using System;

namespace UniRx.InternalUtil
{
	internal class AnonymousObservable<T> : IObservable<T>
	{
		readonly Func<IObserver<T>, IDisposable> subscribe;

		public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe)
		{
			this.subscribe = subscribe;
		}

		public IDisposable Subscribe(IObserver<T> observer)
		{
			return subscribe(observer) ?? Disposable.Empty;
		}
	}
}
