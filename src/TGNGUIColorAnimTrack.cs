/*
 * Fades an NGUI widget's color, or a panel's alpha when the actor has no widget, from StartColor
 * to EndColor across the track's span. AnimCurve can reshape the fade when it has keys.
 */
using UnityEngine;

[System.Serializable]
public class TGNGUIColorAnimTrack : TGTrackBase {

    public Color StartColor = Color.white;
    public Color EndColor = Color.white;

    public AnimationCurve AnimCurve = null;

	UIWidget NGUIWidget;
	UIPanel NGUIPanel;
	
	public TGNGUIColorAnimTrack Clone()
	{
		TGNGUIColorAnimTrack track = new TGNGUIColorAnimTrack();
		CloneProps(track);
		track.StartColor = this.StartColor;
        track.EndColor = this.EndColor;
        track.AnimCurve = this.AnimCurve;
		return track;
	}

	/// <summary>
	/// The widget takes priority. A panel is looked up only when there is no widget, and only its
	/// alpha is driven.
	/// </summary>
	public override void Start()
	{
        base.Start();
        if (Actor == null)
        {
            return;
        }
		NGUIWidget = Actor.GetComponent<UIWidget>();
		if (NGUIWidget) {
		    NGUIWidget.color = StartColor;
		} else {
		    NGUIPanel = Actor.GetComponent<UIPanel>();
		    if (NGUIPanel) {
		        NGUIPanel.alpha = StartColor.a;
		    }
		}
	}
	
	private float curPos = 0.0f;

	public override void Update(float movieTime)
	{
		if (movieTime > StartTime + Duration) {
			return;
		}

	    // Fraction of the span elapsed: for example, StartTime 1 and Duration 2 at time 2 give
	    // 0.5. A curve with keys then remaps it.
	    curPos = (movieTime - StartTime) / Duration;

	    if (AnimCurve != null && AnimCurve.keys.Length > 0) {
            curPos = AnimCurve.Evaluate(curPos);
         }

	    if (NGUIWidget)
	    {
	        NGUIWidget.color = Color.Lerp(StartColor, EndColor, curPos);
	    }
	    if (NGUIPanel)
	    {
	        NGUIPanel.alpha = Mathf.Lerp(StartColor.a, EndColor.a, curPos);
	    }
	}
	
	/// <summary>
	/// Snaps to the final value: the curve's value at 1 when it has keys, otherwise EndColor.
	/// </summary>
	public override void End()
	{
		base.End();
		
		if (NGUIWidget)
        {
		    if (AnimCurve != null && AnimCurve.keys.Length > 0)
		    {
		        NGUIWidget.color = Color.Lerp(StartColor, EndColor, AnimCurve.Evaluate(1.0f));
		    } else {
		        NGUIWidget.color = EndColor;
		    }
        }
		if (NGUIPanel)
        {
		    if (AnimCurve != null && AnimCurve.keys.Length > 0)
		    {
		        NGUIPanel.alpha = Mathf.Lerp(StartColor.a, EndColor.a, AnimCurve.Evaluate(1.0f));
		    } else {
		        NGUIPanel.alpha = EndColor.a;
		    }
        }
	}
}
