/*
 * Twelve emotion tags numbered 0 to 11 in the order they are listed.
 */
namespace TGADV
{
	public enum Emotion
	{
		Chaos,
		Desperate,
		Embarrassed,
		Exclamationpoint_A,
		Exclamationpoint_B,
		Funny,
		Glitter,
		Hearts,
		Laugh,
		Surprise,
		Tough,
		Wrath
	}
}
