/*
 * Slides a character slot's anim parent back and forth in a ping-pong tween for Duration, then
 * returns it to rest. The IDindex captured at the start lets the step stop early if another
 * character takes over the slot. At the end it starts a zero-length tween back to the origin. Its
 * finish callback disables the TweenPosition only if the same character is still shown.
 */
using UnityEngine;
using System.Collections;

public class TGADVCharFadeInOutElement:TGADVElement
{
	public float Duration;
	int ThisIDindex;
	public int 	Target				= 1;
	public float CycleTime 			= 1.0f;
	public float Limit 				= 10.0f;
	public TGADV.CharFadeInOutType Type             = TGADV.CharFadeInOutType.Vertical;

	Vector3 ThisOriPos = Vector3.zero;

	public override IEnumerator Execute()
	{		
		// Target is 1-based, so 0 or any value above CharSprites.Length ends the step with no
		// effect.
		if(Target <= 0 || Target > TGADVSystem.Instance.CharSprites.Length) yield break;
		GameObject ActiveChar = TGADVSystem.Instance.CharSprites[Target - 1].gameObject;
		TGUICharIllust IllustChar = ActiveChar.GetComponent<TGUICharIllust>();

		ThisOriPos = Vector3.zero;
		ThisIDindex = IllustChar.IDindex;

		if(Duration > 0.0f)
		{
			float processedTime = 0.0f;

			// The offset runs along the negative axis; with the default Limit of 10 and Vertical,
			// repos is (0, -10, 0).
			Vector3 repos = ThisOriPos + (Type == TGADV.CharFadeInOutType.Vertical ? Vector3.up * -Limit : Vector3.right * -Limit);

			TGADVSystem.Instance.SetCharFadeIn(IllustChar.parentAnimComp.gameObject, Duration, CycleTime, repos, UITweener.Style.PingPong, UITweener.Method.EaseIn);
			TGADVSystem.Instance.TweenPosTextureName[Target - 1] = ActiveChar.GetComponent<TGUICharIllust>().name;

			// The wait also ends when the slot's IDindex changes, meaning a different character
			// replaced this one.
			while(processedTime < Duration && ThisIDindex == IllustChar.IDindex)
			{
				if (ParentSystem.NeedSkip)
					yield break;

				yield return TGUtil.WaitForEndOfFrame;
				processedTime += Time.deltaTime;
			}
		}
		if(IllustChar.IDindex == ThisIDindex)
		{
			EventDelegate.Set(TGADVSystem.Instance.SetCharFadeIn(IllustChar.parentAnimComp.gameObject, 0.0f, CycleTime, Vector3.zero, UITweener.Style.Once, UITweener.Method.Linear).onFinished, delegate() {
				if(IllustChar.IDindex == ThisIDindex && ActiveChar != null && ActiveChar.GetComponent<TweenPosition>() != null)
					ActiveChar.GetComponent<TweenPosition>().enabled = false;
			});
		}
	}
}
