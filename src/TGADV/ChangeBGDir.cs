/*
 * None comes last at 2, so the zero default is Left, not None.
 */
namespace TGADV
{
	public enum ChangeBGDir
	{
		Left,
		Right,
		None
	}
}
