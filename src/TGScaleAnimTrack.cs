/*
 * A movie track that sets the actor's local scale from three curves, evaluated at the track's
 * normalized time, which runs from 0 at StartTime to 1 at StartTime plus Duration. Start applies
 * the value at 0 and End the value at 1, so the actor finishes on the final scale even if no
 * Update lands exactly at the end.
 */
using UnityEngine;

[System.Serializable]
public class TGScaleAnimTrack : TGTrackBase 
{
	public AnimationCurve ScaleXCurve;
	public AnimationCurve ScaleYCurve;
	public AnimationCurve ScaleZCurve;
	
	float curPos = 0f;
	/// <summary>
	/// The copy shares the same AnimationCurve objects, so editing one track's curves changes both
	/// tracks.
	/// </summary>
	public TGScaleAnimTrack Clone()
	{
		TGScaleAnimTrack newTrack = new TGScaleAnimTrack();
		CloneProps( newTrack);
		newTrack.ScaleXCurve= ScaleXCurve;
		newTrack.ScaleYCurve = ScaleYCurve;
		newTrack.ScaleZCurve = ScaleZCurve;
		return newTrack;
	}
	
	public override void Start ()
	{
		base.Start ();
		if(Actor == null) return;
		
		float xscale = ScaleXCurve.Evaluate(0f);
		float yscale = ScaleYCurve.Evaluate(0f);
		float zscale = ScaleZCurve.Evaluate(0f);
		
		Actor.transform.localScale = new Vector3(xscale,yscale,zscale);
	}
	
	public override void Update (float movieTime)
	{
		// Past the end, Update leaves the scale alone and End writes the final value.
		if(movieTime > StartTime + Duration ) return;
		if(Actor == null) return;
		
		// For example, StartTime 2, Duration 4 and movieTime 3 give 0.25.
		curPos = ( movieTime  - StartTime  )/ Duration;

		float xscale = ScaleXCurve.Evaluate(curPos);
		float yscale = ScaleYCurve.Evaluate(curPos);
		float zscale = ScaleZCurve.Evaluate(curPos);
		
		// Like Start and End, Update returns early when Actor is null.
		Actor.transform.localScale = new Vector3(xscale,yscale,zscale);
	}
	
	public override void End ()
	{
		base.End ();
		
		if(Actor == null) return;
		
		float xscale = ScaleXCurve.Evaluate(1f);
		float yscale = ScaleYCurve.Evaluate(1f);
		float zscale = ScaleZCurve.Evaluate(1f);
		
		Actor.transform.localScale = new Vector3(xscale,yscale,zscale);
	}
}
