/*
 * Runs a background fade in or out as a script step. When the event manager instance exists, it
 * starts the manager's fade routine with Duration and Delay passed as text values, then waits
 * Delay plus Duration unless a skip is requested. Otherwise it hands the fade to the tool panel
 * and returns without waiting.
 */
using UnityEngine;
using System.Collections;

public class TGADVBGFadeInOutElement:TGADVElement
{
	public float 	  Delay;
	public float      Duration = 1.0f;
	public TGADV.BGFadeInOutType FadeType;

	public override IEnumerator Execute()
	{
		// Only FadeIn gives true; every other FadeType fades out.
		bool bFade = FadeType == TGADV.BGFadeInOutType.FadeIn ? true : false; 
		if(TGEventManager.Instance)
		{
			// A zero or negative Duration starts no fade and the step ends at once.
			if(Duration > 0.0f)
			{
				TGEventValues cpValue = new TGEventValues();
				cpValue.AddValue("Duration", Duration.ToString());
				cpValue.AddValue("Delay", Delay.ToString());
		
				TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.FadeEffectRoutine(cpValue, bFade));

				yield return TGUtil.WaitForEndOfFrame;
		
				for(float processedTime = 0.0f; processedTime < Duration + Delay; processedTime +=Time.deltaTime)
				{
					if (ParentSystem.NeedSkip)
						yield break;
				
					yield return TGUtil.WaitForEndOfFrame;
				}
			}
			yield break;

		}
		else if(TGADVSystem.Instance.ADVToolFadeEffectPanel != null)
		{
			TGADVSystem.Instance.CallADVToolFadeEffect(Delay, Duration, FadeType == TGADV.BGFadeInOutType.FadeIn? true : false);
		}
	}
	
	/// <summary>
	/// Starts the same fade direction with zero delay and duration and does not wait.
	/// </summary>
	public override void ForceExcute()
	{
		bool bFade = FadeType == TGADV.BGFadeInOutType.FadeIn ? true : false; 
		if(TGEventManager.Instance)
		{
			TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.FadeEffectRoutine(0.0f, 0.0f, bFade));
		}
	}
}
