/*
 * Plays the sound whose integer id is SoundFileName through the parent system, then waits 80% of
 * the clip's length; a 2 s clip waits 1.6 s. If no clip comes back, the step does not wait.
 */
using UnityEngine;
using System.Collections;

public class TGADVPlaySoundElement:TGADVElement
{
	public int SoundFileName;

	private AudioClip AClip = null;

	public override IEnumerator Execute()
	{
		if (ParentSystem.NeedSkip)
			yield break;

		AClip = ParentSystem.PlaySound(SoundFileName);
		if(AClip == null)
			yield break;

		if(AClip.length * 0.8f > 0.0f)
		{
			for(float processedTime = 0.0f; processedTime < ( AClip.length * 0.8f ); processedTime +=Time.deltaTime)
			{
				if (ParentSystem.NeedSkip)
					yield break;
				
				yield return TGUtil.WaitForEndOfFrame;
			}
		}
	}
}
