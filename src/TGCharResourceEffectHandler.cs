/*
 * Spawns a copy of EffectPrefab for a character and can parent it to this transform with a
 * computed scale. The copy lives for LifeTime seconds or until this component is destroyed.
 * OnStart resolves the owning battle character, and in raid mode it removes the handler unless it
 * sits on a non-friendly character with BossAdj set. StartCallEffect waits StartTime and then runs
 * CreatePrefab, which replaces any previous instance and launches UpdateEffect to track it each
 * frame. Placement is left to UpdatePos, which is an empty virtual here.
 */
using UnityEngine;
using System.Collections;

public class TGCharResourceEffectHandler : MonoBehaviour 
{

	public string AnimationName = string.Empty;
	public string	EventName = string.Empty;
	public float StartTime = 0f;
	public string	BoneName = string.Empty;
	public GameObject EffectPrefab;
	public Vector3	EffectOffset = Vector3.zero;
	public Vector3	EffectScale = Vector3.one;
	public Vector3	EffectRotation = Vector3.zero;
	
	public Vector3	EffectWorldOffset = Vector3.zero;
	
	public bool NeedParticleSystemFlip= false;
	public bool NeedParticleSystemFlipFront= false;

	public bool FollowBone = true;
	public bool useIdentifyRot = true;
	public bool useZeroRot = false;
	public bool useIdentifyScale = true;
	public bool ShowInOnlyBattle = true;
	public float LifeTime = 0f;
	public bool KeepEffect = false;
	/// <summary>
	/// Seconds since the current effect was created; UpdateEffect compares it with LifeTime.
	/// </summary>
	protected float ProcessTime = 0f;

	[System.NonSerialized]
	[HideInInspector]
	public GameObject		EffectObject;
	
	[System.NonSerialized]
	[HideInInspector]
	public bool NeedAddPinPoint = false;
	
	[System.NonSerialized]
	[HideInInspector]
	public TGBattleCharacter battleCharacter;
	
	protected Matrix4x4 LocalToWorld;
	protected ParticleSystem[] ParticleSystems;
	protected MeshRenderer[] MeshRenderers;
	
	protected TGBillboard ParentBillboard;
	protected Vector3[] MeshOriScales;
	
	void Start()
	{
		OnStart();
	}
	
	
	public virtual bool OnStart()
	{
		if(EffectPrefab== null) return false;
		
		battleCharacter = GetComponentInParent<TGBattleCharacter>();
		
		if(TGBattle.Instance && TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
		{
			if(!(battleCharacter && !battleCharacter.IsFriendly && battleCharacter.BossAdj != null))
			{
				// Removes only this component, not its GameObject.
				GameObject.Destroy(this);
				return false;
			}
		}
		
		
		return true;
	}
	
	void OnDestroy()
	{
		RecvOnDestroy();
	}
	
	/// <summary>
	/// Destroys the spawned instance together with this component and drops the prefab reference,
	/// so a later OnStart returns false.
	/// </summary>
	public virtual void RecvOnDestroy ()
	{
		if(EffectObject)
		{
			GameObject.Destroy(EffectObject);
			EffectObject = null;
		}
		
		EffectPrefab = null;
	}

	protected virtual IEnumerator StartCallEffect()
	{
		yield return TGUtil.GetWaitForSeconds(StartTime);
		
		StartCoroutine( CreatePrefab());
	}
	
	
	
	public virtual IEnumerator CreatePrefab()
	{
		
		// When the effect is shown only in battle and no battle character was found, nothing is
		// spawned; otherwise this records whether the character has an active pin point, so the
		// new effect gets one too.
		if(ShowInOnlyBattle)
		{
			if(battleCharacter)
			{
				NeedAddPinPoint = TGPinPoint.IsActivePinPoint( battleCharacter.gameObject);
			}
			else { yield break;}
		}
		
		// With KeepEffect set, an existing instance is kept and a second call spawns nothing.
		if(KeepEffect && EffectObject != null){
			yield break;
		}
		
		if(transform.parent)
		{
			// Multiplies this transform's local-to-world matrix by the parent's world-to-local
			// matrix; without a parent, the plain local-to-world matrix is kept.
			LocalToWorld = transform.localToWorldMatrix * transform.parent.worldToLocalMatrix;
		}
		else
		{
			LocalToWorld = transform.localToWorldMatrix;
		}

		ProcessTime = 0f;
		// The previous instance is destroyed and all coroutines are stopped, which ends the
		// UpdateEffect loop that was tracking it.
		if(EffectObject)
		{
			GameObject.Destroy(EffectObject);
			StopAllCoroutines();
		}

		EffectObject = GameObject.Instantiate( EffectPrefab )as GameObject;
		
		bool	bDisableStart = false;

		ParticleSystems = EffectObject.GetComponentsInChildren<ParticleSystem>();
		MeshRenderers = EffectObject.GetComponentsInChildren<MeshRenderer>();
		// Without a parent there is no parent billboard.
		ParentBillboard = transform.parent ? transform.parent.GetComponent<TGBillboard>() : null;

		MeshOriScales = new Vector3[MeshRenderers.Length];
		for(int i= 0; i < MeshRenderers.Length; i++)
		{
			MeshOriScales[i] = MeshRenderers[i].transform.localScale;
		}
		
		// Particle systems that simulate in world space stay switched off until the effect has
		// been parented and placed, so they begin simulating only from the final placement.
		for(int i = 0; i < ParticleSystems.Length; i++)
		{
			if(ParticleSystems[i].simulationSpace == ParticleSystemSimulationSpace.World)
			{
				ParticleSystems[i].gameObject.SetActive(false);
				bDisableStart = true;
			}
		}
		
		if(FollowBone)
		{
			EffectObject.transform.parent = transform;
			if(!useIdentifyScale)
			{
				// Dividing by 1/(PixelToUnit*2) multiplies EffectScale by PixelToUnit*2; for
				// example, a PixelToUnit of 0.01 gives 0.02 times EffectScale.
				EffectObject.transform.localScale = EffectScale / ( 1f / (TGGlobal.PixelToUnit * 2f) );
			}
			else
			{
				// Divides by this transform's x scale to cancel it for the child; with an x scale
				// of 2, an EffectScale of (1,1,1) becomes (0.5,0.5,0.5).
				EffectObject.transform.localScale = EffectScale / transform.localScale.x;
			}
			

		}
		UpdatePos(false);



		StartCoroutine(UpdateEffect());
		
		if(bDisableStart)
		{
			for(int i = 0; i < ParticleSystems.Length; i++)
			{
				if(ParticleSystems[i].simulationSpace == ParticleSystemSimulationSpace.World)
				{
					ParticleSystems[i].gameObject.SetActive(true);
				}
			}
			
			bDisableStart = false;
		}
		
		if(NeedAddPinPoint)
		{
			TGPinPoint.AddAndStart( EffectObject);
		}
	}

	
	protected IEnumerator UpdateEffect()
	{
		for(;;)
		{
			if(EffectObject == null) break;
			
			if(FollowBone)
			{
				UpdatePos();
			}
			
			ProcessTime += Time.deltaTime;
			
			// A LifeTime of 0 keeps the effect until something else destroys it. Destroy takes
			// effect at frame end, so the next pass sees null and leaves the loop.
			if(!KeepEffect && LifeTime != 0f && LifeTime < ProcessTime)
			{
				GameObject.Destroy(EffectObject);
			}
			
			yield return TGUtil.WaitForEndOfFrame;
		}
		
		ProcessTime = 0f;
		
		yield return null; 
	}
	
	/// <summary>
	/// Called once with false right after creation, and each frame while FollowBone is set; it does
	/// nothing here.
	/// </summary>
	public virtual void UpdatePos(bool needCheckFollowBone = true)
	{
		
	}
}
