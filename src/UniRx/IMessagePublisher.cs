/*
 * Publish sends a message of any type T and returns nothing.
 */
using UniRx.InternalUtil;

namespace UniRx
{
    public interface IMessagePublisher
    {
        void Publish<T>(T message);
    }
}
