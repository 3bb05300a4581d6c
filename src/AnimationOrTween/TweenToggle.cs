/*
 * Two enums: DisableCondition uses the same -1, 0 and 1 values as Direction, and EnableCondition
 * runs from 0 to 2.
 */
using UnityEngine;

namespace AnimationOrTween
{
	public enum DisableCondition
	{
		DisableAfterReverse = -1,
		DoNotDisable,
		DisableAfterForward = 1
	}

	public enum EnableCondition
	{
		DoNothing,
		EnableThenPlay,
		IgnoreDisabledState
	}
}
