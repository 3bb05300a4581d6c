/*
 * Connects Spine animation callbacks from a child SkeletonAnimation to the TGBattleCharacter on
 * the parent object. Start finds both, and InitData hooks Event and Complete; OnSpineDataReset
 * hooks them again and OnDestroy unhooks them. A HitInvoke event counts a hit on the character.
 * InvokeDestroy and BeginReturn only raise the public Destroyed and Return flags. When a finished
 * animation is not an idle one, it is replaced by the character's idle animation, set to loop.
 */
using System;
using UnityEngine;

public class TGAnimationEventHelperSpine : MonoBehaviour
{

	#region private variables
	private SkeletonAnimation		SA								= null;
	private TGBattleCharacter		ParentChar						= null;
	#endregion

	#region public variables
	public bool						Destroyed						= false;
	public bool						Return							= false;
	#endregion
	// Use this for initialization
	void Start()
	{
		SA								= gameObject.GetComponentInChildren<SkeletonAnimation>();
		Transform parent				= gameObject.transform.parent;
		if(parent)
		{
			ParentChar					= parent.GetComponent<TGBattleCharacter>();
		}
		InitData();
	}
	
	public void OnSpineDataReset(SkeletonRenderer skeletonRenderer)
	{
		InitData();
	}
	
	void OnDestroy()
	{
		if(SA && !ReferenceEquals(SA.state, null))
		{
			SA.state.Event				-= Event;
			SA.state.Complete			-= Complete;
		}
		ParentChar						= null;
		SA								= null;
	}
	
	void InitData()
	{
		// Removing each handler before adding it keeps it subscribed once, so calling InitData
		// again does not fire Event or Complete twice.
		if(!ReferenceEquals(SA.state, null))
		{
			SA.state.Event				-= Event;
			SA.state.Complete			-= Complete;
			SA.state.Event				+= Event;
			SA.state.Complete			+= Complete;
		}
	}
	
	public void Event(Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		switch (e.ToString())
		{
		case "HitInvoke":
			if (ParentChar == null)
			{
				return;
			}

			// No hit is counted when there is no current skill or its IsUseExMovie is true.
			if (ParentChar.CurrentSkill != null && !ParentChar.CurrentSkill.IsUseExMovie)
			{
				HitInvoke();
			}
			
			break;

		case "InvokeDestroy":
			Destroyed					= true;
			break;

		case "BeginReturn":
			Return						= true;
			break;
		}
	}

	public void HitInvoke()
	{
		if(ParentChar)
		{
			ParentChar.InvokeCount++;
		}
	}

	public void Complete(Spine.AnimationState state, int trackIndex, int loopCount)
	{
		if(ParentChar == null)
		{
			return;
		}

		if(loopCount == 0)
		{
			TGLogHandler.DebugLog(trackIndex + " " + state.GetCurrent(trackIndex) + " complete", TGLog.LogType.Anim);
		}

		// Finished animations with these names, or ones already set to the character's idle name,
		// are left playing. Any other finished animation switches to idle.
		if(!SA.AnimationName.Equals("idle") && !SA.AnimationName.Equals("move") && !SA.AnimationName.Equals("disabled") && !SA.AnimationName.Equals("spark") && !SA.AnimationName.Equals("battle_idle"))
		{
			if(transform.parent == null || !SA.AnimationName.Equals(ParentChar.GetIdleName()))
			{
				SA.loop					= true;
				if(ParentChar)
				{
					SA.AnimationName	= ParentChar.GetIdleName();
				}
		
				TGLogHandler.DebugLog(SA.AnimationName, TGLog.LogType.Anim);
			}
		}
	}
}
