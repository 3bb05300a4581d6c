// Stands in for the Spine runtime's Spine.TrackEntry: the animation playing on one track of an
// AnimationState, whether it loops, and its time in seconds (which callers may set to seek).
namespace Spine
{
	public class TrackEntry
	{
		public readonly Animation Animation;
		public readonly bool Loop;
		public float Time;

		/// <summary>
		/// The time at the last Apply; events and the end are looked for from there to Time.
		/// </summary>
		internal float LastTime = -1f;

		internal TrackEntry(Animation animation, bool loop)
		{
			Animation = animation;
			Loop = loop;
		}

		public override string ToString()
		{
			return Animation.name;
		}
	}
}
