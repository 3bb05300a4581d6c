/*
 * Each ADVAnimation value is one above the matching ADVAnimFileName entry (Surprise is 1 against
 * 0), and NORMAL shares None's value of 0.
 */
namespace TGADV
{
	public enum ADVAnimFileName
	{
		ADV_All_Surprise,
		ADV_All_Provoke,
		ADV_All_Seeking,
		ADV_All_Embrassed,
		ADV_All_Laugh,
		ADV_Erin_Idle
	}

	public enum ADVAnimation
	{
		None,
		Surprise,
		Provoke,
		Seeking,
		Embrassed,
		Laugh,
		NORMAL = None
	}
}
