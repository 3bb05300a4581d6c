// Stands in for the Spine runtime's Spine.AnimationState: the tracks of one skeleton, each
// playing an animation, advanced by Update and applied by Apply, with the Start, Event and
// Complete callbacks src/ listens to. Animations are found by name in the skeleton's data; a
// skeleton without data plays any name as an animation with no data, which lasts 1 s.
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
		/// When a track's time passes one of its animation's events.
		/// </summary>
		public event EventDelegate Event;
		/// <summary>
		/// When a track's time passes the end of its animation; loopCount counts the ends
		/// before this one, so it is 0 the first time.
		/// </summary>
		public event CompleteDelegate Complete;

		const float NoDataDuration = 1f;

		readonly SkeletonData data;
		readonly Dictionary<string, Animation> noDataAnimations = new Dictionary<string, Animation>();
		readonly List<TrackEntry> tracks = new List<TrackEntry>();

		public AnimationState(SkeletonData data)
		{
			this.data = data;
		}

		/// <summary>
		/// Null when the skeleton's data has no animation of that name.
		/// </summary>
		public Animation GetAnimation(string animationName)
		{
			if (data != null)
			{
				return data.FindAnimation(animationName);
			}
			Animation animation;
			if (!noDataAnimations.TryGetValue(animationName, out animation))
			{
				animation = new Animation(animationName, new List<Timeline>(), NoDataDuration);
				noDataAnimations.Add(animationName, animation);
			}
			return animation;
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		/// <summary>
		/// Replaces what plays on the track, from time 0.
		/// </summary>
		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			Animation animation = GetAnimation(animationName);
			if (animation == null)
			{
				throw new ArgumentException("Animation not found: " + animationName, "animationName");
			}
			while (tracks.Count <= trackIndex)
			{
				tracks.Add(null);
			}
			TrackEntry entry = new TrackEntry(animation, loop);
			tracks[trackIndex] = entry;
			if (Start != null)
			{
				Start(this, trackIndex);
			}
			return entry;
		}

		public void ClearTracks()
		{
			tracks.Clear();
		}

		public void Update(float delta)
		{
			foreach (TrackEntry entry in tracks)
			{
				if (entry != null)
				{
					entry.Time += delta;
				}
			}
		}

		/// <summary>
		/// Fires the events and ends that each track's time passed over since the last Apply
		/// (since -1 for a new entry, so events at time 0 fire too). A callback may
		/// set a new animation; the track's old entry then fires nothing more.
		/// </summary>
		public void Apply(Skeleton skeleton)
		{
			List<Event> events = new List<Event>();
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry entry = tracks[i];
				if (entry == null || entry.LastTime == entry.Time)
				{
					continue;
				}
				float lastTime = entry.LastTime;
				float time = entry.Time;
				events.Clear();
				entry.Animation.Apply(skeleton, lastTime, time, entry.Loop, events);
				foreach (Event e in events)
				{
					if (Event != null)
					{
						Event(this, i, e);
					}
					if (GetCurrent(i) != entry)
					{
						break;
					}
				}
				if (GetCurrent(i) != entry)
				{
					continue;
				}
				float duration = entry.Animation.duration;
				int endsBefore = lastTime < 0 ? 0 : duration <= 0 ? 1 : (int)(lastTime / duration);
				int endsNow = duration <= 0 ? 1 : (int)(time / duration);
				if (!entry.Loop)
				{
					endsBefore = Math.Min(endsBefore, 1);
					endsNow = Math.Min(endsNow, 1);
				}
				if (endsNow > endsBefore && Complete != null)
				{
					Complete(this, i, endsNow - 1);
				}
				entry.LastTime = time;
			}
		}
	}
}
