// Stands in for UniRx's Observable: the factories and operators that src/ calls
// (src/TORVATRA/Unity/OlgId, src/TGDMMHandler.cs), working on UniRx's own IObservable<T>.
using System;
using System.Runtime.ExceptionServices;
using UniRx.InternalUtil;

namespace UniRx
{
	public static class Observable
	{
		static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe)
		{
			return new AnonymousObservable<T>(subscribe);
		}

		public static IObservable<T> Return<T>(T value)
		{
			return Create<T>(observer =>
			{
				observer.OnNext(value);
				observer.OnCompleted();
				return Disposable.Empty;
			});
		}

		public static IObservable<T> Throw<T>(Exception error)
		{
			return Create<T>(observer =>
			{
				observer.OnError(error);
				return Disposable.Empty;
			});
		}

		/// <summary>
		/// Calls the factory anew for each subscriber; an exception from it ends in OnError.
		/// </summary>
		public static IObservable<T> Defer<T>(Func<IObservable<T>> observableFactory)
		{
			return Create<T>(observer =>
			{
				IObservable<T> source;
				try
				{
					source = observableFactory();
				}
				catch (Exception ex)
				{
					observer.OnError(ex);
					return Disposable.Empty;
				}
				return source.Subscribe(observer);
			});
		}

		/// <summary>
		/// Runs the action on the scheduler at once (not on subscription); subscribers get one
		/// Unit and the end after it has run, or its exception.
		/// </summary>
		public static IObservable<Unit> Start(Action action, IScheduler scheduler)
		{
			AsyncSubject<Unit> subject = new AsyncSubject<Unit>();
			scheduler.Schedule(() =>
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					subject.OnError(ex);
					return;
				}
				subject.OnNext(new Unit());
				subject.OnCompleted();
			});
			return subject.AsObservable();
		}

		public static IObservable<T> AsObservable<T>(this IObservable<T> source)
		{
			return Create<T>(observer => source.Subscribe(observer));
		}

		public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector)
		{
			return Create<TR>(observer =>
			{
				IObserver<T> self = null;
				self = new AnonymousObserver<T>(x =>
				{
					TR result;
					try
					{
						result = selector(x);
					}
					catch (Exception ex)
					{
						self.OnError(ex);
						return;
					}
					observer.OnNext(result);
				}, observer.OnError, observer.OnCompleted);
				return source.Subscribe(self);
			});
		}

		/// <summary>
		/// Subscribes to the observable made from each value; ends when the source and every
		/// one of those have completed, or at the first error.
		/// </summary>
		public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector)
		{
			return Create<TR>(observer =>
			{
				System.Collections.Generic.List<IDisposable> subscriptions = new System.Collections.Generic.List<IDisposable>();
				bool stopped = false;
				int active = 1;
				Action<Exception> fail = ex =>
				{
					if (stopped)
					{
						return;
					}
					stopped = true;
					observer.OnError(ex);
				};
				Action done = () =>
				{
					if (stopped || --active > 0)
					{
						return;
					}
					stopped = true;
					observer.OnCompleted();
				};
				subscriptions.Add(source.Subscribe(new AnonymousObserver<T>(x =>
				{
					if (stopped)
					{
						return;
					}
					IObservable<TR> inner;
					try
					{
						inner = selector(x);
					}
					catch (Exception ex)
					{
						fail(ex);
						return;
					}
					active++;
					subscriptions.Add(inner.Subscribe(new AnonymousObserver<TR>(y =>
					{
						if (!stopped)
						{
							observer.OnNext(y);
						}
					}, fail, done)));
				}, fail, done)));
				return Disposable.Create(() =>
				{
					stopped = true;
					foreach (IDisposable subscription in subscriptions.ToArray())
					{
						subscription.Dispose();
					}
				});
			});
		}

		/// <summary>
		/// On an error of type TException, goes on with the observable the handler makes from
		/// it; other errors pass through.
		/// </summary>
		public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> errorHandler)
			where TException : Exception
		{
			return Create<T>(observer =>
			{
				bool disposed = false;
				IDisposable next = null;
				IDisposable first = source.Subscribe(new AnonymousObserver<T>(observer.OnNext, ex =>
				{
					if (disposed)
					{
						return;
					}
					TException handled = ex as TException;
					if (handled == null)
					{
						observer.OnError(ex);
						return;
					}
					IObservable<T> continuation;
					try
					{
						continuation = errorHandler(handled);
					}
					catch (Exception handlerError)
					{
						observer.OnError(handlerError);
						return;
					}
					next = continuation.Subscribe(observer);
				}, observer.OnCompleted));
				return Disposable.Create(() =>
				{
					disposed = true;
					first.Dispose();
					if (next != null)
					{
						next.Dispose();
					}
				});
			});
		}

		/// <summary>
		/// On an error of type TException, calls errorAction and completes; other errors pass
		/// through.
		/// </summary>
		public static IObservable<T> CatchIgnore<T, TException>(this IObservable<T> source, Action<TException> errorAction)
			where TException : Exception
		{
			return Create<T>(observer => source.Subscribe(new AnonymousObserver<T>(observer.OnNext, ex =>
			{
				TException handled = ex as TException;
				if (handled == null)
				{
					observer.OnError(ex);
					return;
				}
				errorAction(handled);
				observer.OnCompleted();
			}, observer.OnCompleted)));
		}

		/// <summary>
		/// Runs finallyAction once, after the end has been passed on or when the subscription is
		/// disposed.
		/// </summary>
		public static IObservable<T> Finally<T>(this IObservable<T> source, Action finallyAction)
		{
			return Create<T>(observer =>
			{
				bool finished = false;
				Action finish = () =>
				{
					if (!finished)
					{
						finished = true;
						finallyAction();
					}
				};
				IDisposable subscription = source.Subscribe(new AnonymousObserver<T>(observer.OnNext, ex =>
				{
					try
					{
						observer.OnError(ex);
					}
					finally
					{
						finish();
					}
				}, () =>
				{
					try
					{
						observer.OnCompleted();
					}
					finally
					{
						finish();
					}
				}));
				return Disposable.Create(() =>
				{
					subscription.Dispose();
					finish();
				});
			});
		}

		/// <summary>
		/// Fails with TimeoutException when dueTime passes (on Scheduler.MainThread) before the
		/// first value, or between two values, or before the end.
		/// </summary>
		public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime)
		{
			return Create<T>(observer =>
			{
				bool stopped = false;
				IDisposable timer = null;
				IDisposable subscription = null;
				Action arm = () =>
				{
					if (timer != null)
					{
						timer.Dispose();
					}
					timer = Scheduler.MainThread.Schedule(dueTime, () =>
					{
						if (stopped)
						{
							return;
						}
						stopped = true;
						if (subscription != null)
						{
							subscription.Dispose();
						}
						observer.OnError(new TimeoutException());
					});
				};
				arm();
				subscription = source.Subscribe(new AnonymousObserver<T>(x =>
				{
					if (!stopped)
					{
						arm();
						observer.OnNext(x);
					}
				}, ex =>
				{
					if (!stopped)
					{
						stopped = true;
						timer.Dispose();
						observer.OnError(ex);
					}
				}, () =>
				{
					if (!stopped)
					{
						stopped = true;
						timer.Dispose();
						observer.OnCompleted();
					}
				}));
				return Disposable.Create(() =>
				{
					stopped = true;
					timer.Dispose();
					subscription.Dispose();
				});
			});
		}

		/// <summary>
		/// Subscribes to the source again after an error, up to retryCount subscriptions in all;
		/// the last error passes through.
		/// </summary>
		public static IObservable<T> Retry<T>(this IObservable<T> source, int retryCount)
		{
			return Create<T>(observer =>
			{
				bool disposed = false;
				int attempts = 0;
				IDisposable current = null;
				Action subscribe = null;
				subscribe = () =>
				{
					int attempt = ++attempts;
					IDisposable subscription = source.Subscribe(new AnonymousObserver<T>(observer.OnNext, ex =>
					{
						if (disposed)
						{
							return;
						}
						if (attempts < retryCount)
						{
							subscribe();
						}
						else
						{
							observer.OnError(ex);
						}
					}, observer.OnCompleted));
					// A retry made during Subscribe has already set the newer subscription.
					if (attempt == attempts)
					{
						current = subscription;
					}
				};
				subscribe();
				return Disposable.Create(() =>
				{
					disposed = true;
					current.Dispose();
				});
			});
		}

		/// <summary>
		/// Hands every notification on through Scheduler.MainThread, in order.
		/// </summary>
		public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source)
		{
			return Create<T>(observer =>
			{
				bool disposed = false;
				Action<Action> post = action => Scheduler.MainThread.Schedule(() =>
				{
					if (!disposed)
					{
						action();
					}
				});
				IDisposable subscription = source.Subscribe(new AnonymousObserver<T>(
					x => post(() => observer.OnNext(x)),
					ex => post(() => observer.OnError(ex)),
					() => post(observer.OnCompleted)));
				return Disposable.Create(() =>
				{
					disposed = true;
					subscription.Dispose();
				});
			});
		}

		/// <summary>
		/// Subscribes for the side effects only; an error nobody handles is thrown again.
		/// </summary>
		public static IDisposable Subscribe<T>(this IObservable<T> source)
		{
			return source.Subscribe(new AnonymousObserver<T>(x => { }, Rethrow, () => { }));
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
		{
			return source.Subscribe(new AnonymousObserver<T>(onNext, Rethrow, () => { }));
		}

		static void Rethrow(Exception error)
		{
			ExceptionDispatchInfo.Capture(error).Throw();
		}
	}
}
