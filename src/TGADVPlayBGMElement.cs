/*
 * Changes the BGM to BGMIndex and sets IsBGMChanged, unless a skip is pending.
 */
using UnityEngine;
using System.Collections;

public class TGADVPlayBGMElement:TGADVElement
{
	public int BGMIndex 				= -1;

	public override IEnumerator Execute()
	{
		if(ParentSystem.NeedSkip) yield break;

		TGSoundManager.Instance.ChangeBGM(BGMIndex);
		ParentSystem.IsBGMChanged = true;
	}
}
