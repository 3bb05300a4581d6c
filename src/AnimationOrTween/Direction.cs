/*
 * Three-way direction where Toggle sits at 0, between Reverse at -1 and Forward at 1.
 */
using UnityEngine;

namespace AnimationOrTween
{
	public enum Direction
	{
		Reverse = -1,
		Toggle,
		Forward = 1
	}
}
