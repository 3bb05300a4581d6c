/*
 * Ties a character effect to a Spine SkeletonAnimation. OnStart resolves the bone to follow and
 * subscribes to the animation state's Start callback, plus Event when EventName is set;
 * RecvOnDestroy removes those subscriptions. CreatePrefab spawns the effect after StartTime of
 * skeleton-scaled time once AnimationName starts (or right away when AnimationName is empty), or
 * when the named event fires during AnimationName. UpdatePos then places EffectObject at
 * EffectOffset in the bone's frame and sets its flip and rotation from ParentBillboard.
 */
using UnityEngine;
using System.Collections;
using Spine;

[RequireComponent( typeof( SkeletonAnimation ) )]
public class TGSpineEffectHandler : TGCharResourceEffectHandler
{
	SkeletonAnimation SA;
	/// <summary>
	/// Resolved once in InitData; UpdatePos reads it without a null check.
	/// </summary>
	Bone AttachedBone;

	public override bool OnStart()
	{
		// Stops here when the base setup fails, leaving SA unset.
		if( base.OnStart() == false )
			return false;

		SA = GetComponent<SkeletonAnimation>();
	
		InitData();
		return true;
	}

	public override void RecvOnDestroy()
	{
		base.RecvOnDestroy();

		// Unsubscribing stops the animation state from calling into this handler after it is torn
		// down.
		if( SA != null && SA.state != null )
		{
			SA.state.Event -= Event;
			SA.state.Start -= AnimStart;
		}
		SA = null;
		AttachedBone = null;
	}

	protected override IEnumerator StartCallEffect()
	{
		float AccumTime = 0.0f;
		// Time is scaled by the skeleton's timeScale, so a skeleton at half speed waits twice as
		// long. Because the test is <=, at least one frame passes even when StartTime is 0.
		while( AccumTime <= StartTime )
		{
			if( SA != null )
			{
				AccumTime += SA.timeScale * Time.deltaTime;
			}
			else
			{
				AccumTime += Time.deltaTime;
			}
			yield return TGUtil.WaitForEndOfFrame;
		}
		StartCoroutine( CreatePrefab() );
		yield break;
	}

	private void InitData()
	{
		// Fallback order: BoneName first, then the listed names in order, then the first bone of
		// the skeleton.
		AttachedBone = SA.skeleton.FindBone( BoneName );
		if( AttachedBone == null )
		{
			string[] boneNames = new string[] { "body", "pelvice", "backbone", "backbone_Up" };
			foreach( string boneName in boneNames )
			{
				AttachedBone = SA.skeleton.FindBone( boneName );
				if( AttachedBone != null )
					break;
			}
			if( AttachedBone == null )
			{
				AttachedBone = SA.skeleton.bones[0];
			}
		}

		SA.state.Start += AnimStart;
		if( string.IsNullOrEmpty( EventName ) == false )
			SA.state.Event += Event;

		if( string.IsNullOrEmpty( AnimationName ) == true )
		{
			// Requires a parent transform; if the parent is inactive, no effect starts here.
			if( ( transform.parent.gameObject.activeSelf == false ) )
				return;

			StartCoroutine( StartCallEffect() );
		}
	}

	//애니메이션이 바뀌면 이펙트 삭제
	public void AnimStart( Spine.AnimationState state, int trackIndex )
	{
		// GetCurrent must return an entry for this track. A matching start schedules the effect
		// only when no event name is set; event-driven effects wait for Event instead.
		if(	AnimationName.Equals( state.GetCurrent( trackIndex ).Animation.name ) == true && string.IsNullOrEmpty( EventName ) == true )
		{
			StartCoroutine( StartCallEffect() );
		}

		if( AnimationName.Equals( state.GetCurrent( trackIndex ).Animation.name ) == false && KeepEffect == true && EffectObject )
		{
			Destroy( EffectObject );
			EffectObject = null;
		}
	}
	public void Event( Spine.AnimationState state, int trackIndex, Spine.Event e )
	{
		// The event's string form must equal EventName and the skeleton must be playing
		// AnimationName. With KeepEffect set, a new effect is created only when none is alive.
		if( e.ToString() == EventName && AnimationName == SA.AnimationName )
		{
			if( KeepEffect == false || EffectObject == null )
			{
				StartCoroutine( CreatePrefab() );
			}
		}
	}

	public override void UpdatePos( bool needCheckFollowBone = true )
	{
		// Without bone following, the effect simply sits at this object's position.
		if( FollowBone == false && needCheckFollowBone == true )
		{
			EffectObject.transform.position = transform.position;
			return;
		}
		Vector3 newpos = Vector3.zero;
		// Applies the bone's 2x2 matrix to the offset's x and y and adds the bone's worldX and
		// worldY; z is copied unchanged.
		newpos.x = EffectOffset.x * AttachedBone.m00 + EffectOffset.y * AttachedBone.m01 + AttachedBone.worldX;
		newpos.y = EffectOffset.x * AttachedBone.m10 + EffectOffset.y * AttachedBone.m11 + AttachedBone.worldY;
		newpos.z = EffectOffset.z;


		if( FollowBone == true)
		{
			EffectObject.transform.localPosition = newpos;
			EffectObject.transform.position += EffectWorldOffset;
		}
		else
		{
			//위치를 월드로
			EffectObject.transform.position = LocalToWorld * newpos + (Vector4)(transform.parent ? transform.parent.position : Vector3.zero);
		}

		if( NeedParticleSystemFlipFront == true || NeedParticleSystemFlip == true )
		{
			if( ParentBillboard )
			{
				for( int i = 0; i < ParticleSystems.Length; i++ )
				{
					Vector4 vec = ParticleSystems[i].GetComponent<Renderer>().material.GetVector( TGGlobal.MainTex_ST_ID );
					bool needFlip = false;
					// needFlip toggles once for each active condition, so a front-facing and
					// flipped parent cancels out.
					if( NeedParticleSystemFlipFront == true && ParentBillboard.IsFront == true )
						needFlip = !needFlip;
					if( NeedParticleSystemFlip == true && ParentBillboard.Flip == true )
						needFlip = !needFlip;

					// Taking the absolute value before applying the sign makes the result the same
					// whatever sign the previous frame left.
					vec.x = Mathf.Abs( vec.x ) * ( needFlip == false ? 1 : -1 );
					ParticleSystems[i].GetComponent<Renderer>().material.SetVector( TGGlobal.MainTex_ST_ID, vec );
				}
			}
		}


		//회전처리
		//자식빌보드를 찾아 싱크연동시킨다
		if( useIdentifyRot == true )
		{
			// A billboard on the effect copies the parent's facing state instead of receiving a
			// rotation.
			if( EffectObject.GetComponent<TGBillboard>() )
			{
				EffectObject.GetComponent<TGBillboard>().Flip = ParentBillboard.Flip;
				EffectObject.GetComponent<TGBillboard>().IsFront = ParentBillboard.IsFront;
			}
			else if( useZeroRot == false )
			{
				EffectObject.transform.rotation = transform.localRotation * Quaternion.Euler( EffectRotation );
			}
		}
		else if( ParentBillboard != null )
		{
			//디폴트 카메라 방향
			//90 정면
			//180 정면 플
			//270 배면 플
			//00  배면
			float _baseYaw = 0.0f;
			if( ParentBillboard.IsFront == true && ParentBillboard.Flip == false )
				_baseYaw = 90.0f;
			else if( ParentBillboard.IsFront == true && ParentBillboard.Flip == true )
				_baseYaw = 180.0f;
			else if( ParentBillboard.IsFront == false && ParentBillboard.Flip == true )
				_baseYaw = 270.0f;

			if( Camera.main.transform.parent )
			{
				// Adds the camera parent's yaw minus 45 degrees; for example, front and not
				// flipped with a parent yaw of 45 gives 90. Camera.main must exist.
				_baseYaw += Camera.main.transform.parent.eulerAngles.y - 45.0f;
			}
			EffectObject.transform.rotation = Quaternion.Euler( 0.0f, _baseYaw, 0.0f );
		}
	}
}
