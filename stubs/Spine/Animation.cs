// Stands in for the Spine runtime's Spine.Animation: a named animation, its length in seconds
// and its timelines.
using System.Collections.Generic;

namespace Spine
{
	public class Animation
	{
		public string name;
		public float duration;
		public List<Timeline> Timelines;

		public Animation(string name, List<Timeline> timelines, float duration)
		{
			this.name = name;
			Timelines = timelines;
			this.duration = duration;
		}

		/// <summary>
		/// Applies the timelines between lastTime and time; a looping animation wraps both
		/// times into its length first.
		/// </summary>
		internal void Apply(Skeleton skeleton, float lastTime, float time, bool loop, List<Event> events)
		{
			if (loop && duration > 0)
			{
				time %= duration;
				if (lastTime > 0)
				{
					lastTime %= duration;
				}
			}
			foreach (Timeline timeline in Timelines)
			{
				timeline.Apply(skeleton, lastTime, time, events, 1f);
			}
		}
	}
}
