/*
 * Jitters a 1-based character slot's anim parent every frame for Duration, around a point 4 units
 * below the origin with random offsets of up to 4 units. Afterwards it puts the anim parent back
 * at zero. A skip returns without that reset, leaving the last offset in place.
 */
using UnityEngine;
using System.Collections;

public class TGADVShakeCharElement:TGADVElement
{
	public float Duration;
	public int Pos = -1;

	Vector3 ThisOriPos = Vector3.zero;

	public override IEnumerator Execute()
	{
		if(Pos <= 0 || Pos > TGADVSystem.Instance.CharSprites.Length) yield break;
		GameObject ActiveChar = TGADVSystem.Instance.CharSprites[Pos - 1].gameObject;
		TGUICharIllust IllustChar = ActiveChar.GetComponent<TGUICharIllust>();
		Transform ShakeTrans = IllustChar.parentAnimComp.transform;

		ThisOriPos = Vector3.zero;

		if(Duration > 0.0f)
		{
			for(float processedTime = 0.0f; processedTime < Duration; processedTime +=Time.deltaTime)
			{
				if (ParentSystem.NeedSkip)
					yield break;
				
				ShakeTrans.localPosition = ThisOriPos + (Vector3.up * -4.0f ) + Random.insideUnitSphere * 4.0f;
				yield return TGUtil.WaitForEndOfFrame;
			}
		}
		ShakeTrans.transform.localPosition = Vector3.zero;
	}
}
