/*
 * CanExecute is a read-only reactive bool, and Execute and Subscribe each return an IDisposable.
 */
using System;

namespace UniRx
{
    public interface IAsyncReactiveCommand<T>
    {
        IReadOnlyReactiveProperty<bool> CanExecute { get; }

        IDisposable Execute(T parameter);

        IDisposable Subscribe(Func<T, IObservable<Unit>> asyncAction);
    }
}
