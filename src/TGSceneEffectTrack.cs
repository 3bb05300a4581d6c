/*
 * A movie track that starts a full-screen fade in or out through the shared TGEffectFade when it
 * begins. The fade uses EffectColor as its colour and the track's Duration as its length. End adds
 * nothing to the base behaviour.
 */
using UnityEngine;

[System.Serializable]
public class TGSceneEffectTrack : TGTrackBase 
{
	public enum SceneEffectEnum
	{
		FadeIn = 0,
		FadeOut,
	}

	public SceneEffectEnum EffectType =SceneEffectEnum.FadeIn;
	public Color EffectColor = Color.black;
	
	public TGSceneEffectTrack Clone()
	{
		TGSceneEffectTrack newTrack = new TGSceneEffectTrack();
		CloneProps(newTrack);
		newTrack.EffectType = EffectType;
		newTrack.EffectColor = EffectColor;
		return newTrack;
	}
	
	public override void Start ()
	{
		base.Start ();
		
		// Without a fade instance, the track does nothing.
		if(TGEffectFade.Instance==null) return;
		
		if(EffectType == SceneEffectEnum.FadeIn)
		{
			TGEffectFade.Instance.DestColor  = EffectColor;
			TGEffectFade.Instance.duration = Duration;
			TGEffectFade.Instance.FadeIn();
		}
		else if(EffectType == SceneEffectEnum.FadeOut)
		{
			TGEffectFade.Instance.DestColor  = EffectColor;
			TGEffectFade.Instance.duration = Duration;
			TGEffectFade.Instance.FadeOut();
		}
	}
	
	public override void End ()
	{
		base.End ();
	}
}
