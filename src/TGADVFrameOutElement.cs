/*
 * Moves characters off screen. For each 1-based slot in Pos, it tweens the sprite to a dark,
 * transparent tint and moves the slot's tween object 100 units left or right of its slot x,
 * centred vertically on UIActiveHeight. It then waits Duration and resets each slot through
 * SetCharacter. FrameOutDir None or a zero Duration does nothing.
 */
using UnityEngine;
using System.Collections;

public class TGADVFrameOutElement:TGADVElement
{
	public float Duration;
	int ThisIDindex;

	public int[] Pos = new int[0];
	public TGADV.CharFrameOutDir FrameOutDir = TGADV.CharFrameOutDir.Right;

	public override IEnumerator Execute()
	{
		GameObject ActiveChar				= null;
		TGUICharIllust IllustChar			= null;
		
		TweenColor tweenercolor				= null;
		
		if (FrameOutDir != TGADV.CharFrameOutDir.None)
		{
			if(Duration > 0.0f)
			{
				for(int i = 0;i < Pos.Length; i++)
				{
					// Only slots 1 to 3 are accepted; an out-of-range entry ends the step, and
					// slots already started keep tweening without being reset.
					if(Pos[i] < 1 || Pos[i] > 3) yield break;
					ActiveChar = TGADVSystem.Instance.CharSprites[Pos[i] - 1].gameObject;
					IllustChar = ActiveChar.GetComponent<TGUICharIllust>();
					ThisIDindex = IllustChar.IDindex; 
					// The tween targets the colour (0.25, 0.25, 0.25, 0), so the character darkens
					// while it fades to fully transparent.
					tweenercolor = TweenColor.Begin(ParentSystem.CharSprites[Pos[i] - 1].gameObject, Duration, new Color(0.25f,0.25f,0.25f,0.0f));
					tweenercolor.animationCurve = TGCurves.Instance.ADVCharFrameOutCurve;
					tweenercolor.ignoreTimeScale = false;
					
					
					
					if(FrameOutDir == TGADV.CharFrameOutDir.Left)
					{
						TweenPosition.Begin(ParentSystem.CharTweenAnimObject[Pos[i] - 1].gameObject, Duration, new Vector3(ParentSystem.CharPosList[Pos[i] - 1].x - 100.0f, TGGlobal.UIActiveHeight * 0.5f, 0.0f));
					}
					else if(FrameOutDir == TGADV.CharFrameOutDir.Right)
					{
						TweenPosition.Begin(ParentSystem.CharTweenAnimObject[Pos[i] - 1].gameObject, Duration, new Vector3(ParentSystem.CharPosList[Pos[i] - 1].x + 100.0f, TGGlobal.UIActiveHeight * 0.5f, 0.0f));
					}
					tweenercolor.method = UITweener.Method.EaseInOut;
					tweenercolor.ignoreTimeScale = false;
				}
	
						
				// The wait watches only the last slot processed and ends early if its IDindex
				// changes. With an empty Pos, IllustChar stays null and the wait is skipped.
				for(float processedTime = 0.0f; IllustChar != null && processedTime < Duration && ThisIDindex == IllustChar.IDindex; processedTime += Time.deltaTime)
				{
					if (ParentSystem.NeedSkip)
						yield break;
					
					yield return TGUtil.WaitForEndOfFrame;
				}
	
				// 종료후 처리. 로딩등의 이유로 딜레이 걸리면 다시 나올 수도 있으므로 한번 더 체크함.
				if((IllustChar != null && ThisIDindex == IllustChar.IDindex)|| IllustChar == null)
				{
					for(int i = 0;i < Pos.Length; i++)
					{
						// 캐릭터 초기화
						ParentSystem.SetCharacter(-1, Pos[i], TGADV.Facial.Normal, string.Empty);
					}
				}
			}
		}
	}


}
