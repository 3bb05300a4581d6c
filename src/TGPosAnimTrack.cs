/*
 * Moves the actor's local position from where it is at track start toward DestPos, following Curve
 * over the span, then sets it to DestPos at the end.
 */
using UnityEngine;

[System.Serializable]
public class TGPosAnimTrack : TGTrackBase {
	
	public Vector3 DestPos = Vector3.zero;
	public AnimationCurve Curve;
	
	public bool LocalPos = false;

	private Vector3 StartPos = Vector3.zero;
	
	public TGPosAnimTrack Clone()
	{
		TGPosAnimTrack track = new TGPosAnimTrack();
		CloneProps(track);
		track.DestPos = this.DestPos;
		track.Curve = this.Curve;
		track.LocalPos = this.LocalPos;
		return track;
	}
	
	private float curPos = 0.0f;

	public override void Start()
	{
        base.Start();
        if (Actor == null)
        {
            return;
        }
        // The start position is captured each time the track starts, so a loop begins from
        // wherever the actor is at that moment.
        StartPos = Actor.transform.localPosition;
        curPos = 0.0f;
	}

	public override void Update(float movieTime)
	{
        if (Actor == null) {
            return;
        }
		if (movieTime > StartTime + Duration) {
			return;
		}
		
		curPos = (movieTime - StartTime) / Duration;
		
		float tCurve = Curve.Evaluate(curPos);
		// A curve value of 0 gives StartPos and 1 gives DestPos. For example, going from (0,0,0)
		// to (0,2,0) with a value of 0.5 gives (0,1,0).
		Vector3 destPos = StartPos + (DestPos - StartPos) * tCurve;
		
		Actor.transform.localPosition = destPos;
	}
	
	public override void End()
	{
        base.End();
        if (Actor == null)
        {
            return;
        }
        // Set exactly to DestPos, whatever the curve's final value.
        Actor.transform.localPosition = DestPos;
	}
}
