/*
 * Four motion kinds numbered 0 to 3, with HorTiltLeft as the zero default.
 */
namespace TGADV
{
	public enum CharMotionType
	{
		HorTiltLeft,
		HorTiltRight,
		VerTilt,
		Shake
	}
}
