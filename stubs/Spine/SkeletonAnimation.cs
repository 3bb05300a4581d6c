// Stands in for the Spine runtime's SkeletonAnimation: a SkeletonRenderer whose AnimationState
// plays animations on the skeleton. Each frame's Update advances the state by the frame time
// (times timeScale and AdditionalTimeScale), which fires the state's callbacks, unless this one
// (StopAni) or all (GlobalStopAni) are stopped.
using Spine;
using UnityEngine;

public class SkeletonAnimation : SkeletonRenderer
{
	public static bool GlobalStopAni;

	public Spine.AnimationState state;
	/// <summary>
	/// Whether an animation set through AnimationName loops.
	/// </summary>
	public bool loop;
	public float timeScale = 1f;
	public float AdditionalTimeScale = 1f;
	public bool StopAni;

	/// <summary>
	/// The animation on track 0. Setting another name starts it from time 0 (with loop);
	/// setting the name already playing changes nothing; null or empty clears the tracks.
	/// </summary>
	public string AnimationName
	{
		get
		{
			TrackEntry entry = state != null ? state.GetCurrent(0) : null;
			return entry != null ? entry.Animation.name : null;
		}
		set
		{
			if (value == AnimationName)
			{
				return;
			}
			if (string.IsNullOrEmpty(value))
			{
				state.ClearTracks();
			}
			else
			{
				state.SetAnimation(0, value, loop);
			}
		}
	}

	/// <summary>
	/// Makes the skeleton and the state now, before the engine's Awake would.
	/// </summary>
	public void OnAwake()
	{
		Initialize();
	}

	protected override void Initialize()
	{
		base.Initialize();
		state = new Spine.AnimationState();
	}

	/// <summary>
	/// Seeks the animation on track 0 to time.
	/// </summary>
	public void SetTime(float time)
	{
		TrackEntry entry = state.GetCurrent(0);
		if (entry != null)
		{
			entry.Time = time;
		}
	}

	public void Update()
	{
		if (state == null || StopAni || GlobalStopAni)
		{
			return;
		}
		state.Update(Time.deltaTime * timeScale * AdditionalTimeScale);
	}
}
