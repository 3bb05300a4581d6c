/*
 * Jitters the active background, picked by currentbg, by a random offset of up to 4 units each
 * frame for Duration. It stops early if the background or ADV root goes inactive, then puts the
 * background back at zero. A skip returns before that reset.
 */
using UnityEngine;
using System.Collections;

public class TGADVShakeBGElement:TGADVElement
{
	public float Duration;

	public override IEnumerator Execute()
	{
		int bgIdx = ParentSystem.currentbg? 1 : 0;
		GameObject ActiveBG = ParentSystem.BGSprite[bgIdx].gameObject;

		if(Duration > 0.0f)
		{
			for(float processedTime = 0.0f; processedTime < Duration && ActiveBG.activeSelf && TGADVSystem.Instance.ADVRoot.activeSelf; processedTime +=Time.deltaTime)
			{
				if (ParentSystem.NeedSkip)
					yield break;
				
				ActiveBG.transform.localPosition = Random.insideUnitSphere * 4.0f;

				yield return TGUtil.WaitForEndOfFrame;
			}
		}

		ActiveBG.transform.localPosition = Vector3.zero;
	}
}
