using System.Collections.Generic;

namespace Spine
{
	/// <summary>
	/// Apply takes a skeleton, two times (lastTime and time), an event list and an alpha.
	/// </summary>
	public interface Timeline
	{
		void Apply(Skeleton skeleton, float lastTime, float time,
                   List<Event> events, float alpha);
	}
}
