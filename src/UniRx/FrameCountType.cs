/*
 * Three frame timing choices, where Update is 0 and therefore the default.
 */
namespace UniRx
{
    public enum FrameCountType
    {
        Update,
        FixedUpdate,
        EndOfFrame
    }

}
