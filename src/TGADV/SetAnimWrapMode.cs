/*
 * Four wrap modes numbered 0 to 3, with Once as the zero default.
 */
namespace TGADV
{
	public enum SetAnimWrapMode
	{
		Once,
		Loop,
		Duration,
		Narration
	}
}
