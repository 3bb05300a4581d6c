/*
 * Tweens the parent object of a 1-based character slot to a preset x taken from
 * CharPosListMoveOnly, keeping its current y. It then waits until the tween's finish callback sets
 * bGoal, or until a skip is requested.
 */
using UnityEngine;
using System.Collections;

public class TGADVCharMoveElement:TGADVElement
{
	public int 	Target				= 1;
	public int MovePos				= 1;
	public string TargetName		= string.Empty;
	public float CycleTime 			= 1.0f;

	public override IEnumerator Execute()
	{
		bool bGoal = false;
		if(Target <= 0 || Target > TGADVSystem.Instance.CharSprites.Length) yield break;
		GameObject ActiveChar = TGADVSystem.Instance.CharSprites[Target - 1].transform.parent.gameObject;
		if(ActiveChar != null)
		{
			// Unlike Target, MovePos indexes CharPosListMoveOnly directly, without subtracting 1.
			Vector3 tmpPos = new Vector3(TGADVSystem.Instance.CharPosListMoveOnly[MovePos].x, ActiveChar.transform.localPosition.y , 0.0f);
			EventDelegate.Set(TGADVSystem.Instance.SetCharFadeIn(ActiveChar, 0.0f, CycleTime, tmpPos, UITweener.Style.Once, UITweener.Method.EaseIn).onFinished, delegate {
				bGoal = true;
			});
		}
			

		// Only the tween callback sets bGoal, so the step waits until the move completes.
		while(!bGoal)
		{
			if (ParentSystem.NeedSkip)
				yield break;
			
			yield return TGUtil.WaitForEndOfFrame;
		}
			
	}
}
