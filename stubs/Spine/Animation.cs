// Stands in for the Spine runtime's Spine.Animation: a named animation, its length in seconds
// and its timelines, among which src/ looks for the animation's events (an EventTimeline).
using System.Collections.Generic;

namespace Spine
{
	public class Animation
	{
		public string name;
		public float duration;
		public List<Timeline> Timelines = new List<Timeline>();
	}
}
