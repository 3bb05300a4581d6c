/*
 * Enables the overlay at StartColor and tweens it to EndColor over Duration, waiting that long
 * unless a skip is requested. When EndColor has zero alpha, the overlay is reset to StartColor and
 * disabled afterwards. A skip returns before that reset.
 */
using UnityEngine;
using System.Collections;

public class TGADVOverlayColorEffectElement:TGADVElement
{
	public Color StartColor = Color.white;
	public Color EndColor = Color.white;

	public float Duration;

	public override IEnumerator Execute()
	{
		if (ParentSystem.NeedSkip)
			yield break;

		ParentSystem.OverlayEffect.enabled = true;
		ParentSystem.OverlayEffect.color = StartColor;

		TweenColor.Begin(ParentSystem.OverlayEffect.gameObject, Duration, EndColor).ignoreTimeScale = false;

		if(Duration > 0.0f)
		{
			for(float processedTime = 0.0f; processedTime < Duration; processedTime +=Time.deltaTime)
			{
				if (ParentSystem.NeedSkip)
					yield break;
				
				yield return TGUtil.WaitForEndOfFrame;
			}
		}

		if(EndColor.a == 0.0f)
		{
			ParentSystem.OverlayEffect.color = StartColor;
			ParentSystem.OverlayEffect.enabled = false;
		}
	}
}
