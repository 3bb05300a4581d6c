// Stands in for the Spine runtime's Spine.TrackEntry: the animation playing on one track of an
// AnimationState, whether it loops, and its time in seconds (which callers may set to seek).
// Its string form is the animation's name (src/ logs it).
namespace Spine
{
	public class TrackEntry
	{
		public readonly Animation Animation;
		public readonly bool Loop;
		public float Time;

		/// <summary>
		/// How many times the animation had ended at the last update (at most 1 without Loop).
		/// </summary>
		internal int Ends;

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
