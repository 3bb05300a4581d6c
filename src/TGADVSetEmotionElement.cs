/*
 * Shows an emoticon over a 1-based character slot for the length of its first Spine animation,
 * with the character spotlit meanwhile. Each frame the emoticon takes a converted copy of the
 * character's colour and hides while the dialog log is open. Afterwards it removes the emoticon
 * and fades the spotlight out.
 */
using UnityEngine;
using System.Collections;

public class TGADVSetEmotionElement:TGADVElement
{
	public TGADV.Emotion EmotionType;
	public float Duration;
	int ThisIDindex;
	public int	Narrator			= -1;

	public override IEnumerator Execute()
	{
		float processedTime = 0.0f;
		if(Narrator <= 0 || Narrator > TGADVSystem.Instance.CharSprites.Length) yield break;

		// Clears earlier emoticons under this slot's root first, so only one shows at a time.
		NGUITools.DestroyChildren(TGADVSystem.Instance.EmoticonRoots[Narrator - 1].transform);

		GameObject EmoticonObject = TGADVSystem.Instance.SetEmoticon(EmotionType, Narrator);
		if(EmoticonObject == null) yield break;

		SkeletonAnimation aniObj = EmoticonObject.GetComponentInChildren<SkeletonAnimation>();
		ThisIDindex			   = aniObj.GetInstanceID();
		// Duration is overwritten here, so a value set through Load has no effect.
		Duration = aniObj.skeletonDataAsset.skeletonData.animations[0].duration;

		TGADVSystem.Instance.CharSprites[Narrator - 1].SetSpotlightIn(0.2f);
		while(processedTime < Duration)
		{
			if(aniObj != null && !ParentSystem.NeedSkip && ( TGADVSystem.Instance.CharSprites[Narrator - 1] != null && TGADVSystem.Instance.CharSprites[Narrator - 1].enabled ))
			{
				aniObj.ObjectColor = TGADVSystem.Instance.EmoticonColorConverter(TGADVSystem.Instance.CharSprites[Narrator - 1].color);
				aniObj.gameObject.SetActive(!TGADVSystem.Instance.DialogLogWnd.activeSelf);
			}
			else if(aniObj == null || (aniObj != null && aniObj.GetInstanceID() == ThisIDindex))
			{
				break;
			}

			yield return TGUtil.WaitForEndOfFrame;
			processedTime += Time.deltaTime;
		}
		// Unity's null check fails once the emoticon is destroyed, so cleanup is skipped if it was
		// removed elsewhere.
		if(aniObj != null && aniObj.GetInstanceID() == ThisIDindex)
		{
			NGUITools.DestroyChildren(TGADVSystem.Instance.EmoticonRoots[Narrator - 1].transform);
			TGADVSystem.Instance.CharSprites[Narrator - 1].SetSpotlightOut(0.3f, Narrator - 1);
		}
	}
}
