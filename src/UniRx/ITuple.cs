namespace UniRx
{
    /// <summary>
    /// Declares ToString with new, so it becomes a member of the interface itself.
    /// </summary>
    internal interface ITuple
    {
        new string ToString();
    }
}
