/*
 * A movie track that instantiates a prefab when it starts and destroys it when it ends. Start
 * places the instance in one of three ways: at a battle slot position chosen from the related
 * character's side, under a named parent, or at a Spine bone of the track's actor. It can also
 * parent the instance under the UI widget center and turn it to a yaw taken from a parent
 * billboard. Update keeps a bone-attached instance on its bone, and a non-empty ActorName
 * registers the instance with the movie until End.
 */
using UnityEngine;

[System.Serializable]
public class TGPrefabSpawnTrack :TGTrackBase
{
	public GameObject PrefabObject;
	public Vector3 PrefabPos = Vector3.zero;
	public Vector3 PrefabRot = Vector3.zero;
	public Vector3 PrefabScale = Vector3.one;
	
	public string ActorName = string.Empty;
	public string ParentName = string.Empty;
	public string BoneName = string.Empty;
	public bool CheckParentBillboard= false;
	public bool NeedAddPinPoint = true;
	
	public enum eSpawnPosType
	{
		None,
		ToAllyBase,
		ToEnemyBase,
		ToCenter,
	}
		
	public eSpawnPosType SpawnPosType;
	public bool IsUI = false;
	public bool NeedFollowBone = true;
	
	/// <summary>
	/// Instance created in Start and destroyed in End.
	/// </summary>
	GameObject gameObject;
	SkeletonRenderer SR;
	Spine.Bone AttachedBone = null;
	TGBillboard ParentBillboard;
	
	/// <summary>
	/// The copy shares PrefabObject. The spawned instance, bone and renderer are not copied, and
	/// CloneProps clears Actor.
	/// </summary>
	public TGPrefabSpawnTrack Clone()
	{
		TGPrefabSpawnTrack newTrack = new TGPrefabSpawnTrack();
		CloneProps(newTrack);
		newTrack.PrefabObject = PrefabObject;
		newTrack.PrefabPos = PrefabPos;
		newTrack.PrefabRot = PrefabRot;
		newTrack.PrefabScale = PrefabScale;
		newTrack.ActorName = ActorName;
		newTrack.ParentName = ParentName;
		newTrack.BoneName = BoneName;
		newTrack.CheckParentBillboard = CheckParentBillboard;
		newTrack.NeedAddPinPoint = NeedAddPinPoint;
		newTrack.SpawnPosType = this.SpawnPosType;
		newTrack.IsUI = this.IsUI;
		newTrack.NeedFollowBone = this.NeedFollowBone;
		
		return newTrack;
	}
	
	public override void Start ()
	{
		base.Start ();
		
		if(PrefabObject == null) return;
		
		
		gameObject = GameObject.Instantiate(PrefabObject);
		
		TGMovieDataHandler mh = gameObject.GetComponent<TGMovieDataHandler>();
		if(mh)
		{
			// Lets a movie handler on the prefab reach the movie that spawned it.
			mh.RelMovie = Movie;
		}
		
		if(SpawnPosType != eSpawnPosType.None)
		{
			// Slot placement happens only inside a battle with a related character; otherwise the
			// instance stays where Instantiate put it.
			if(TGBattle.Instance  &&  Movie.RelBattleCharacter )
			{
				if(IsUI)
				{
					GameObject WidgetCenter =  TGGlobal.WidgetCenter;
					if(WidgetCenter) gameObject.transform.parent = WidgetCenter.transform;
				}
				
				
				Vector3 targetPos = Vector3.zero;
				if(SpawnPosType == eSpawnPosType.ToAllyBase)
				{

					// The ally base is the character's own side: its party slot by CorpsNum when
					// friendly, and the enemy center when not.
					if(Movie.RelBattleCharacter.IsFriendly)
					{
						targetPos = TGBattleSlotManager.Instance.GetSlotPos(TGSlotPosition.PartyPositions[Movie.RelBattleCharacter.CorpsNum]);
					}
					else
					{
						targetPos = TGBattleSlotManager.Instance.GetSlotPos(TGSlotPosition.EnemyCenter);
					}
				}
				else if(SpawnPosType == eSpawnPosType.ToCenter)
				{
					targetPos = TGBattleConst.SlotCenterPosition + TGBattleConst.Instance.CameraOffset + TGBattle.Instance.SlotRoot.transform.localPosition;
				}
				else if(SpawnPosType == eSpawnPosType.ToEnemyBase)
				{
					// The enemy base is the opposite side; for a non-friendly character it is the
					// party slot targeted by its current skill.
					if(Movie.RelBattleCharacter.IsFriendly)
					{
						targetPos = TGBattleSlotManager.Instance.GetSlotPos(TGSlotPosition.EnemyCenter);
					}
					else
					{
						targetPos = TGBattleSlotManager.Instance.GetSlotPos(TGSlotPosition.PartyPositions[Movie.RelBattleCharacter.CurrentSkill.TargetCorpsNum]);
					}
				}

				// For UI, the position is converted to a screen position and PrefabPos is added as
				// an offset; outside UI, PrefabPos and PrefabScale are not applied on this path.
				if(IsUI)
				{
					targetPos = TGUtil.GetPosInScreen(targetPos) + PrefabPos;
					gameObject.transform.localScale = PrefabScale;
				}
				
				gameObject.transform.localPosition = targetPos;
			}   
		}
		else
		{
			if(IsUI)
			{
				GameObject WidgetCenter =  TGGlobal.WidgetCenter;
				if(WidgetCenter) gameObject.transform.parent = WidgetCenter.transform;
			}
			// ParentName takes precedence over BoneName, and a name that matches no object leaves
			// the instance unparented.
			if(!string.IsNullOrEmpty(ParentName))
			{
				GameObject parentObj = GameObject.Find(ParentName);
				if(parentObj)
				{
					gameObject.transform.parent = parentObj.transform;
				}
			}
			else if(!string.IsNullOrEmpty(BoneName))
			{
				// Actor must be set, since it is not null-checked here; the renderer is looked up
				// on the actor first and then in its children.
				SR = Actor.GetComponent<SkeletonRenderer>();
				if(SR == null)
				{
					SR = Actor.GetComponentInChildren<SkeletonRenderer>();
				}
				if(SR)
				{
					AttachedBone = SR.skeleton.FindBone(BoneName);
				}
			}
			
			// These are local values, relative to whichever parent was set above.
			gameObject.transform.localPosition = PrefabPos;
			gameObject.transform.localRotation = Quaternion.Euler(PrefabRot);
			gameObject.transform.localScale = PrefabScale;
		}

		if(NeedAddPinPoint){
			TGPinPoint.AddAndStart(gameObject);
		}
		
		
		if (AttachedBone != null ) 
		{
				// Converts the bone's skeleton coordinates through the renderer's local-to-world
				// matrix to get the instance's position.
				gameObject.transform.localPosition = SR.transform.localToWorldMatrix.MultiplyPoint( new Vector3( AttachedBone.WorldX, AttachedBone.WorldY, 0.0f ) ); 
		}
		
		if(CheckParentBillboard)
		{
			ParentBillboard =  Movie.GetComponentInParent<TGBillboard>();
			if(ParentBillboard)
			{
				float ydeg = 0f;
				// Yaw comes from the billboard state: 90 when front and unflipped, 180 when front
				// and flipped, 270 when back and flipped, and 0 when back and unflipped.
				if(ParentBillboard.IsFront && !ParentBillboard.Flip)
				{
					ydeg = 90f;
				}
				else if(ParentBillboard.IsFront && ParentBillboard.Flip)
				{
					ydeg = 180f;
				}
				else if(!ParentBillboard.IsFront && ParentBillboard.Flip)
				{
					ydeg = 270f;
				}
				
				gameObject.transform.rotation = Quaternion.Euler(0f, ydeg, 0f);
			}
		}
		
		if(!string.IsNullOrEmpty(ActorName)){
			Movie.AddDynamicActor(ActorName, gameObject);
		}
	}
	
	public override void Update (float movieTime)
	{
		base.Update (movieTime);
		
		// Nothing happens if Start spawned nothing or if the instance was destroyed elsewhere.
		if(gameObject == null) return;
		
		if ( AttachedBone != null && NeedFollowBone)
		{
			gameObject.transform.localPosition = SR.transform.localToWorldMatrix.MultiplyPoint( new Vector3( AttachedBone.WorldX, AttachedBone.WorldY, 0.0f ) ); 
		}
	}
	
	public override void End()
	{
		base.End();
		if(gameObject)
		{
			if(!string.IsNullOrEmpty(ActorName))
			{
				Movie.RemoveDynamicActor(ActorName);
			}
			
			GameObject.Destroy(gameObject);
		}
	}
}
