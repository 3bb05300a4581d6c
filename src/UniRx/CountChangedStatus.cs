/*
 * Four status values numbered 0 to 3, with Increment as the zero default.
 */
namespace UniRx
{
    public enum CountChangedStatus
    {
        Increment,
        Decrement,
        Empty,
        Max
    }
}
