/*
 * Drives the actor's animation for the track's time span, either by starting a named animation
 * (PLAY_ANI) or by changing playback speed (TIMESCALE). Start looks for a Spine SkeletonAnimation
 * in the actor's children first and uses a legacy Animation component only when no skeleton is
 * found. End undoes only the speed change. Clone relies on CloneProps for the base track fields
 * and then copies this class's four settings.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class TGAnimPlayTrack : TGTrackBase
{
	public string AnimName;

	public bool Loop;

	public TGAnimPlayTrack.AnimPlayType animPlayType;

	/// <summary>
	/// Used as the Spine timeScale and as the speed of every legacy clip state in TIMESCALE mode.
	/// In PLAY_ANI mode it sets the speed of the crossfaded legacy clip only; the Spine path
	/// ignores it.
	/// </summary>
	public float timeScaleVal = 1f;

	public TGAnimPlayTrack()
	{
	}

	public TGAnimPlayTrack Clone()
	{
		TGAnimPlayTrack tGAnimPlayTrack = new TGAnimPlayTrack();
		// CloneProps fills the base-class fields before this class's own fields are copied.
		this.CloneProps(tGAnimPlayTrack);
		tGAnimPlayTrack.AnimName = this.AnimName;
		tGAnimPlayTrack.Loop = this.Loop;
		tGAnimPlayTrack.animPlayType = this.animPlayType;
		tGAnimPlayTrack.timeScaleVal = this.timeScaleVal;
		return tGAnimPlayTrack;
	}

	/// <summary>
	/// A TIMESCALE track restores the Spine time scale (or the legacy Animation's clip speeds) to 1
	/// on end, not to the value it had before Start.
	/// </summary>
	public override void End()
	{
		base.End();
		if (this.animPlayType == TGAnimPlayTrack.AnimPlayType.TIMESCALE && this.Actor != null)
		{
			SkeletonAnimation componentInChildren = this.Actor.GetComponentInChildren<SkeletonAnimation>();
			if (componentInChildren)
			{
				componentInChildren.timeScale = 1f;
			}
			else if (this.Actor.GetComponentInChildren<Animation>())
			{
				foreach (AnimationState state in this.Actor.GetComponentInChildren<Animation>())
				{
					state.speed = 1f;
				}
			}
		}
	}

	public override void Start()
	{
		base.Start();
		if (this.Actor == null)
		{
			return;
		}
		SkeletonAnimation componentInChildren = this.Actor.GetComponentInChildren<SkeletonAnimation>();
		if (componentInChildren)
		{
			// Spine path: TIMESCALE changes only the speed and leaves the current animation
			// running; PLAY_ANI sets loop and name but leaves timeScale as it was.
			if (this.animPlayType != TGAnimPlayTrack.AnimPlayType.PLAY_ANI)
			{
				if (this.animPlayType == TGAnimPlayTrack.AnimPlayType.TIMESCALE)
				{
					componentInChildren.timeScale = this.timeScaleVal;
				}
			}
			else
			{
				componentInChildren.loop = this.Loop;
				componentInChildren.AnimationName = this.AnimName;
			}
		}
		else
		{
			Animation animation = this.Actor.GetComponentInChildren<Animation>();
			// Legacy path: TIMESCALE rescales every clip state. PLAY_ANI instead crossfades to
			// AnimName over 0.1 seconds and sets that one clip's speed; Loop is not applied on
			// this path.
			if (animation && this.animPlayType == TGAnimPlayTrack.AnimPlayType.TIMESCALE)
			{
				foreach (AnimationState state in animation)
				{
					state.speed = this.timeScaleVal;
				}
			}
			else if (animation)
			{
				animation.CrossFade(this.AnimName, 0.1f);
				animation[this.AnimName].speed = this.timeScaleVal;
			}
		}
	}

	public enum AnimPlayType
	{
		PLAY_ANI,
		TIMESCALE
	}
}
