/*
 * A Unity component whose HitInvoke animation event adds one to ParentChar's InvokeCount when
 * ParentChar is set.
 */
using System;
using UnityEngine;

public class TGAnimationEventHelper : MonoBehaviour
{
	[HideInInspector][NonSerialized]
	public bool						Destroyed;
	public TGBattleCharacter		ParentChar;

	void OnDestroy()
	{
		ParentChar						= null;
	}

	public void HitInvoke()
	{
		if(ParentChar)
		{
			ParentChar.InvokeCount++;
		}
	}
}
