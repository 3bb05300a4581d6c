// Stands in for the Spine runtime's Spine.EventTimeline: the events of an animation, each at
// its frame time (Events[i] happens at frames[i], in time order). Applying it between two times
// collects the events whose time lies after the first and up to the second; a later time
// smaller than the earlier one means the animation looped, so the events to the end come first,
// then those from the start.
using System.Collections.Generic;

namespace Spine
{
	public class EventTimeline : Timeline
	{
		public float[] frames;
		public Event[] Events;

		public EventTimeline(int frameCount)
		{
			frames = new float[frameCount];
			Events = new Event[frameCount];
		}

		public void Apply(Skeleton skeleton, float lastTime, float time, List<Event> events, float alpha)
		{
			if (lastTime > time)
			{
				Apply(skeleton, lastTime, float.MaxValue, events, alpha);
				lastTime = -1f;
			}
			for (int i = 0; i < frames.Length; i++)
			{
				if (frames[i] > lastTime && frames[i] <= time)
				{
					events.Add(Events[i]);
				}
			}
		}
	}
}
