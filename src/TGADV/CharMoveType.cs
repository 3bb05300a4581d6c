/*
 * Two horizontal moves: HorMoveLeft is 0 and HorMoveRight is 1.
 */
namespace TGADV
{
	public enum CharMoveType
	{
		HorMoveLeft,
		HorMoveRight
	}
}
