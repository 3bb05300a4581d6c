/*
 * None is 0, so an unset value means None; Horizontal is 1 and Vertical is 2.
 */
namespace TGADV
{
	public enum CharFadeInOutType
	{
		None,
		Horizontal,
		Vertical
	}
}
