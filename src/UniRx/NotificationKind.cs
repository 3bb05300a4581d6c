/*
 * The three observer notifications: OnNext at 0, OnError at 1 and OnCompleted at 2.
 */
namespace UniRx
{
    public enum NotificationKind
    {
        OnNext,
        OnError,
        OnCompleted
    }
}
