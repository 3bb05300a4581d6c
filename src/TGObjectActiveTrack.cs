/*
 * Switches the actor's active state when the track starts. If NeedResetOriValue is set, it
 * restores the earlier state when the track ends.
 */
using UnityEngine;

[System.Serializable]
public class TGObjectActiveTrack : TGTrackBase {

    public bool IsActive = true;
    public bool NeedResetOriValue = false;

    private bool OriActiveValue;

    public TGObjectActiveTrack Clone()
	{
		TGObjectActiveTrack track = new TGObjectActiveTrack();
		CloneProps(track);
        track.IsActive = this.IsActive;
		track.NeedResetOriValue = this.NeedResetOriValue;
		return track;
	}
	
	public override void Start()
	{
		base.Start();
		// Recorded before SetActive so that End can restore it.
		OriActiveValue = Actor.activeSelf;
		Actor.SetActive(IsActive);
	}
	
	public override void End()
	{
	    base.End();
		if (NeedResetOriValue) {
		    Actor.SetActive(OriActiveValue);
		}
	}
}
