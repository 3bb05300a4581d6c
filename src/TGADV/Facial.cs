/*
 * Ten facial expressions numbered 0 to 9, with Normal as the zero default.
 */
namespace TGADV
{
	public enum Facial
	{
		Normal,
		Anger,
		Battle,
		Expressionless,
		Ignore,
		Sad,
		Shy,
		Smile,
		Surprise,
		Trouble
	}
}
