/*
 * Plays an animation on a 1-based character slot after waiting Delay seconds. WrapMode then sets
 * how long it holds: Duration uses the Duration field, Narration uses the clip length, and Loop
 * holds until another character takes the slot. Any hold ends early if the slot's IDindex changes,
 * and then the standard animation is restored.
 */
using UnityEngine;
using System.Collections;

public class TGADVSetAnimationElement:TGADVElement
{
	public float Duration;
	public TGADV.ADVAnimation AniType;
	public TGADV.SetAnimWrapMode WrapMode;
	public float Delay;
	int ThisIDindex;
	public int 	 Target				= 1;

	public override IEnumerator Execute()
	{
		if(Target <= 0 || Target > TGADVSystem.Instance.CharSprites.Length) yield break;
		float processedTime = 0.0f;
		while(processedTime < Delay)
		{
			if (ParentSystem.NeedSkip)
				yield break;
			
			yield return TGUtil.WaitForEndOfFrame;
			
			processedTime += Time.deltaTime;
		}
			
		GameObject ActiveChar = TGADVSystem.Instance.CharSprites[Target - 1].gameObject;
		TGUICharIllust IllustChar = ActiveChar.GetComponent<TGUICharIllust>();

		if(AniType != TGADV.ADVAnimation.NORMAL)
		{
			// Waits for the illustration's SetAnim coroutine, started by name with "ADV_All_" plus
			// the enum value's name as the clip name.
			yield return IllustChar.StartCoroutine("SetAnim", "ADV_All_" + AniType.ToString());
		}
		else
		{
			IllustChar.SetStandardAnim();
		}

		// IDindex is captured after the animation is set, so the loops below can detect a
		// character swap during the hold.
		ThisIDindex = IllustChar.IDindex;

		processedTime = 0.0f;

		if(WrapMode != TGADV.SetAnimWrapMode.Loop)
		{
			// Any non-Loop mode other than Duration or Narration, or Narration with no animation,
			// leaves this at 0, so the standard animation returns at once.
			float setduration = 0.0f;

			if(WrapMode == TGADV.SetAnimWrapMode.Duration)
			{
				setduration = Duration;
			}
			// Narration
			else if(WrapMode == TGADV.SetAnimWrapMode.Narration && IllustChar.IlluAnimation != null)
			{
				setduration = IllustChar.IlluAnimation.length;
			}

			while(processedTime < setduration && IllustChar.IDindex == ThisIDindex)
			{
				if (ParentSystem.NeedSkip)
					yield break;

				yield return TGUtil.WaitForEndOfFrame;
				processedTime += Time.deltaTime;
			}

			IllustChar.SetStandardAnim();

			if(IllustChar.IDindex == ThisIDindex)
			{
				// A zero-length tween with a 0.5 cycle returns the anim parent to the origin. Its
				// callback disables the TweenPosition only if the same character still holds the
				// slot.
				EventDelegate.Set(TGADVSystem.Instance.SetCharFadeIn(IllustChar.parentAnimComp.gameObject, 0.0f, 0.5f, Vector3.zero, UITweener.Style.Once, UITweener.Method.Linear).onFinished, delegate() {
					if(IllustChar.IDindex == ThisIDindex && IllustChar.parentAnimComp.GetComponent<TweenPosition>())
						IllustChar.parentAnimComp.GetComponent<TweenPosition>().enabled = false;
				});
			}
		}
		else
		{
			while(IllustChar.IDindex == ThisIDindex)
			{
				if (ParentSystem.NeedSkip)
					yield break;

				yield return TGUtil.WaitForEndOfFrame;
				processedTime += Time.deltaTime;
			}

			IllustChar.SetStandardAnim();
		}
	}
}
