namespace TGADV
{
	/// <summary>
	/// None is 3, so a zero-initialized value means Left, not None.
	/// </summary>
	public enum CharFrameInDir
	{
		Left,
		Right,
		Opacity,
		None
	}
}
