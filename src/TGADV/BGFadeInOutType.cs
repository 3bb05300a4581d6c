/*
 * Two fade modes, where FadeIn is 0 and so is the default for an unset field.
 */
namespace TGADV
{
	public enum BGFadeInOutType
	{
		FadeIn,
		FadeOut
	}
}
