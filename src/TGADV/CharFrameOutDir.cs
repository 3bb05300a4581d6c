/*
 * Same members and values as CharFrameInDir, so zero means Left here too.
 */
namespace TGADV
{
	public enum CharFrameOutDir
	{
		Left,
		Right,
		Opacity,
		None
	}
}
