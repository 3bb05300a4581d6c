/*
 * Spawns an effect prefab when a legacy Animation clip reaches a chosen event, then keeps it
 * placed relative to a bone. OnStart runs InitData, which either points an existing clip event at
 * OnEvent or adds a new one at StartTime. It falls back to StartCallEffect when no clip name is
 * set or the clip is not found. OnEvent starts CreatePrefab, which instantiates the effect, places
 * it through UpdatePos and starts UpdateEffect.
 */
using System;
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Animation))]
public class TGNative3DEffectHandler : TGCharResourceEffectHandler
{
	public Transform AttachedBone = null;
	Animation AnimComp;
	override public bool OnStart()
    {
		if(!base.OnStart())
		{
			return false;
		}

		AnimComp = GetComponent<Animation>();
		
		InitData();
		return true;
	}
	
	public override void RecvOnDestroy()
	{
		base.RecvOnDestroy();

   	}

	Boolean InitData()
	{
		if (AttachedBone == null)
        	AttachedBone = transform;
		if (string.IsNullOrEmpty(AnimationName)) {
			StartCoroutine(StartCallEffect());
			return true;
		}

		AnimationClip _Clip = null;
		foreach (AnimationState s in AnimComp) {
			if (s.clip.name.Equals(AnimationName))
			{
				_Clip =  s.clip;
				break;
			}
		}
		
		if (_Clip == null) {
			StartCoroutine(StartCallEffect());
			return true;
		}

		if (!string.IsNullOrEmpty(EventName)) {
			AnimationEvent[] _Events = _Clip.events;
			foreach (AnimationEvent e in _Events)
			{
				if (e.stringParameter.Equals(EventName))
				{
					e.functionName = "OnEvent";
					break;
				}
			}
			// AnimationClip.events returns a copy, so the edited array must be assigned back for
			// the renamed function to take effect.
			_Clip.events = _Events;
		}
		else
		{
			AnimationEvent _Event= new AnimationEvent();
			_Event.time = StartTime;
			// Built from the instance ID so that, when several handlers share a clip, each can
			// recognise its own event in OnEvent.
			EventName = GetInstanceID().ToString() + EffectPrefab.name;
			_Event.stringParameter = EventName;
			_Event.functionName = "OnEvent";
			_Clip.AddEvent(_Event);
		}

		return true;
	}

	/// <summary>
	/// 动画开始
	/// </summary>
	public void AnimStart(Spine.AnimationState state, int trackIndex)
	{
		// When a different animation starts on the track, the kept effect is destroyed so it does
		// not outlive its animation.
		if( !AnimationName.Equals(state.GetCurrent(trackIndex).Animation.name))
		{
			if(KeepEffect)
			{
				if(EffectObject != null)
				{
					GameObject.Destroy(EffectObject);
					EffectObject = null;
				}
			}
		}
	}

	public void OnEvent(string stringparam)
	{
		// Animation events reach every component on the object, so events meant for other handlers
		// are ignored here.
		if(!stringparam.Equals(EventName))
			return;

		if(!KeepEffect || EffectObject == null)
		{
			StartCoroutine(CreatePrefab());
		}
	}

	override public void UpdatePos(bool needCheckFollowBone = true)
	{
		if(!FollowBone && needCheckFollowBone)
			return;

		Vector3 newPos = AttachedBone.localToWorldMatrix * EffectOffset;
		if(FollowBone)
		{
			// A following effect is a child of AttachedBone, so the offset is applied as its local
			// position.
			EffectObject.transform.localPosition = newPos;
			EffectObject.transform.position += EffectWorldOffset;
		}
		else
		{
			// A non-following effect uses the LocalToWorld captured at spawn, so it stays where it
			// appeared while the character moves.
			EffectObject.transform.position = (Vector3)(LocalToWorld * (Vector4)newPos + (Vector4)(transform.parent ? transform.parent.position : Vector3.zero));
		}

		if(useIdentifyRot)
		{
			EffectObject.transform.rotation = transform.localRotation * Quaternion.Euler(EffectRotation);
		}
	}
	
	override public IEnumerator CreatePrefab()
	{
		if(KeepEffect && EffectObject != null)
		{
			yield break;
		}
		
		if (transform.parent)
		{
			LocalToWorld = transform.localToWorldMatrix * transform.parent.worldToLocalMatrix;
		}
		else
		{
			LocalToWorld = transform.localToWorldMatrix;
		}
		ProcessTime = 0f;
	
		if (EffectObject) {
			GameObject.Destroy (EffectObject);
			// Also stops the UpdateEffect coroutine that was started for the previous effect
			// object.
			StopAllCoroutines ();
		}
		EffectObject = GameObject.Instantiate (EffectPrefab);
		
		Boolean needDelay = false;
		ParticleSystem[] ParticleSystems = EffectObject.GetComponentsInChildren<ParticleSystem> ();
		for (int i = 0; i < ParticleSystems.Length; i ++)
		{
			if(ParticleSystems[i].simulationSpace == ParticleSystemSimulationSpace.World)
			{
				// World-space particle systems stay inactive until UpdatePos has moved the effect,
				// so their first particles start at its final position.
				ParticleSystems[i].gameObject.SetActive(false);
				needDelay = true;
			}
		}

		if(FollowBone)
		{
			EffectObject.transform.parent = AttachedBone;
			// Divides out only the x component of this object's scale.
			EffectObject.transform.localScale = EffectScale / transform.localScale.x;
		}
		// Passing false forces one placement even for effects that do not follow the bone.
		UpdatePos(false);
		StartCoroutine (UpdateEffect ());
		
		if(needDelay)
		{
			for (int i = 0; i < ParticleSystems.Length; i ++)
			{
				if(ParticleSystems[i].simulationSpace == ParticleSystemSimulationSpace.World)
				{
					ParticleSystems[i].gameObject.SetActive(true);
				}
			}
			needDelay = false;
		}

		if(NeedAddPinPoint)
		{
			TGPinPoint.AddAndStart(EffectObject, false);
		}
	}
}
