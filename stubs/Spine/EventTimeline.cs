// Stands in for the Spine runtime's Spine.EventTimeline: an animation's events, Events[i] at
// frames[i] seconds, which src/ reads to time a skill's moves and hits. Only skeleton data
// files hold them, and there are none here, so no animation has one.
using System.Collections.Generic;

namespace Spine
{
	public class EventTimeline : Timeline
	{
		public float[] frames;
		public Event[] Events;

		public void Apply(Skeleton skeleton, float lastTime, float time, List<Event> events, float alpha)
		{
			for (int i = 0; i < frames.Length; i++)
			{
				if (lastTime < frames[i] && frames[i] <= time)
				{
					events.Add(Events[i]);
				}
			}
		}
	}
}
