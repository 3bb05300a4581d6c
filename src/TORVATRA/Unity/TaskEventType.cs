/*
 * Success is 257, Failure is 258, Progress is 259 and Cancel is 260.
 */
using System;

namespace TORVATRA.Unity
{
	public enum TaskEventType
	{
		Success = 257,
		Failure,
		Progress,
		Cancel
	}
}
