/*
 * Waits Duration seconds of frame time, ending early on a skip request; zero or negative Duration
 * returns at once.
 */
using UnityEngine;
using System.Collections;

public class TGADVDelayElement:TGADVElement
{
	public float Duration;

	public override IEnumerator Execute()
	{
		if(Duration > 0.0f)
		{
			for(float processedTime = 0.0f; processedTime < Duration; processedTime += Time.deltaTime)
			{
				if (ParentSystem.NeedSkip)
					yield break;
				
				yield return TGUtil.WaitForEndOfFrame;
			}
		}
	}
}
