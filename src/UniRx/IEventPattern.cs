/*
 * Pairs a sender with its event arguments as two read-only properties.
 */
using System;

namespace UniRx
{
    public interface IEventPattern<TSender, TEventArgs>
    {
        TSender Sender { get; }
        TEventArgs EventArgs { get; }
    }
}
