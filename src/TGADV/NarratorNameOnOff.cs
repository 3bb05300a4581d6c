/*
 * ON is 0 and OFF is 1, so a zero-initialized value means ON.
 */
namespace TGADV
{
	public enum NarratorNameOnOff
	{
		ON,
		OFF
	}
}
