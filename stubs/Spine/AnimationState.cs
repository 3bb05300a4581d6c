// Stands in for the Spine runtime's Spine.AnimationState: the tracks of one skeleton, each
// playing an animation, advanced by Update, with the Start, Event and Complete callbacks src/
// listens to. Without skeleton data (there are no data files here) any name is an animation
// that lasts 1 s and has no events.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class AnimationState
	{
		public delegate void StartDelegate(AnimationState state, int trackIndex);
		public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);
		public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

		/// <summary>
		/// When an animation is set on a track.
		/// </summary>
		public event StartDelegate Start;
		/// <summary>
		/// When a track's time passes one of its animation's events; no animation here has any,
		/// so it never fires.
		/// </summary>
		public event EventDelegate Event;
		/// <summary>
		/// When a track's time passes the end of its animation; loopCount counts the ends
		/// before this one, so it is 0 the first time.
		/// </summary>
		public event CompleteDelegate Complete;

		const float NoDataDuration = 1f;

		readonly List<TrackEntry> tracks = new List<TrackEntry>();

		public Animation GetAnimation(string animationName)
		{
			return new Animation { name = animationName, duration = NoDataDuration };
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		/// <summary>
		/// Replaces what plays on the track, from time 0.
		/// </summary>
		public void SetAnimation(int trackIndex, string animationName, bool loop)
		{
			while (tracks.Count <= trackIndex)
			{
				tracks.Add(null);
			}
			tracks[trackIndex] = new TrackEntry(GetAnimation(animationName), loop);
			if (Start != null)
			{
				Start(this, trackIndex);
			}
		}

		public void ClearTracks()
		{
			tracks.Clear();
		}

		/// <summary>
		/// Moves each track's time on by delta and fires Complete once for a track whose time
		/// has passed the end of its animation again since the last update; without Loop an
		/// animation ends once. A callback may set a new animation or clear the tracks.
		/// </summary>
		public void Update(float delta)
		{
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry entry = tracks[i];
				if (entry == null)
				{
					continue;
				}
				entry.Time += delta;
				int ends = (int)(entry.Time / entry.Animation.duration);
				if (!entry.Loop)
				{
					ends = Math.Min(ends, 1);
				}
				bool ended = ends > entry.Ends;
				entry.Ends = ends;
				if (ended && Complete != null)
				{
					Complete(this, i, ends - 1);
				}
			}
		}
	}
}
