/*
 * Animates the main camera over a track: field of view, a move along the camera's forward axis
 * (Zoom), shake strength through the shared TGCameraShake instance, or a close-up. Start records
 * the camera's starting state, Update turns elapsed time into a curve-weighted blend of StartValue
 * and EndValue, and End applies the final state. Slot-based close-ups are handed to TGBattle
 * coroutines when Start runs. FollowCaster close-ups instead move the camera's parent toward a
 * skeleton bone or the movie position, and are skipped in raid battles.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class TGCameraTrack : TGTrackBase
{
	public TGCameraTrack.AnimType CameraAnimType;

	public TGCameraTrack.CloseUpType CameraCloseUpType;

	/// <summary>
	/// For FOV, Zoom and Shake only x is read. For a FollowCaster close-up, Start overwrites both
	/// StartValue and EndValue, so their stored values are replaced on each Start.
	/// </summary>
	public Vector3 StartValue = Vector3.zero;

	public Vector3 EndValue = Vector3.zero;

	public AnimationCurve Curve;

	/// <summary>
	/// Passed to the close-up coroutines. For FollowCaster it divides the end offset: a value of 2
	/// gives EndValue.z = CameraCloseUpZ * 0.5.
	/// </summary>
	public float CloseUpValue = 1f;

	public float PosMixValue = 0.5f;

	public string FollowCasterBone = string.Empty;

	/// <summary>
	/// Gates only the per-frame FollowCaster movement in Update; End still snaps to the target when
	/// the track is playing.
	/// </summary>
	public bool NeedUpdating;

	/// <summary>
	/// For FOV, x holds the field of view read at Start. For Zoom it holds the whole camera
	/// position read at Start.
	/// </summary>
	private Vector3 OriValue = Vector3.one;

	private TGCameraShake CameraShakeComp;

	private SkeletonAnimation RelSkeletonRenderer;

	private Spine.Bone AttachedBone;

	/// <summary>
	/// Fraction of the track elapsed, set by Update and reset to 0 by Start.
	/// </summary>
	private float curPos;

	public TGCameraTrack()
	{
	}

	public TGCameraTrack Clone()
	{
		TGCameraTrack tGCameraTrack = new TGCameraTrack();
		this.CloneProps(tGCameraTrack);
		tGCameraTrack.CameraAnimType = this.CameraAnimType;
		tGCameraTrack.StartValue = this.StartValue;
		tGCameraTrack.EndValue = this.EndValue;
		// AnimationCurve is a class, so the clone shares the same curve object. OriValue and the
		// cached components are not copied.
		tGCameraTrack.Curve = this.Curve;
		tGCameraTrack.CameraCloseUpType = this.CameraCloseUpType;
		tGCameraTrack.CloseUpValue = this.CloseUpValue;
		tGCameraTrack.FollowCasterBone = this.FollowCasterBone;
		tGCameraTrack.PosMixValue = this.PosMixValue;
		tGCameraTrack.NeedUpdating = this.NeedUpdating;
		return tGCameraTrack;
	}

	public override void End()
	{
		base.End();
		if (Camera.main == null)
		{
			return;
		}
		if (this.CameraAnimType == TGCameraTrack.AnimType.FOV)
		{
			// FOV values are offsets from the angle read at Start. With 60 at Start and EndValue.x
			// = -10, the track ends at 50.
			Camera.main.fieldOfView = this.OriValue.x + this.EndValue.x;
		}
		else if (this.CameraAnimType == TGCameraTrack.AnimType.Zoom)
		{
			// The end position is measured along the camera's forward direction at end time, from
			// the position saved at Start.
			Camera.main.transform.position = this.OriValue + Camera.main.transform.forward * this.EndValue.x;
		}
		else if (this.CameraAnimType == TGCameraTrack.AnimType.Shake)
		{
			if (this.CameraShakeComp)
			{
				// Setting the remaining shake duration to zero stops the shake.
				this.CameraShakeComp.shakeDuration = 0f;
			}
		}
		else if (this.CameraAnimType == TGCameraTrack.AnimType.CloseUp && this.isPlaying && this.CameraCloseUpType == TGCameraTrack.CloseUpType.FollowCaster)
		{
			// Raid battles skip following, as Start and Update also do.
			if (TGBattle.Instance && TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
			{
				return;
			}
			Vector3 position = Vector3.zero;
			if (!string.IsNullOrEmpty(this.FollowCasterBone) && this.RelSkeletonRenderer && this.AttachedBone != null)
			{
				// The bone's worldX/worldY are multiplied by the renderer's matrix and its
				// grandparent's matrix, then offset by the parent's world position. Without a bone
				// name, renderer or found bone, the movie's own position is used.
				Matrix4x4 matrix4x4 = this.RelSkeletonRenderer.gameObject.transform.localToWorldMatrix;
				Matrix4x4 matrix4x41 = this.RelSkeletonRenderer.gameObject.transform.parent.parent.localToWorldMatrix;
				position = matrix4x4 * matrix4x41 * new Vector3(this.AttachedBone.worldX, this.AttachedBone.worldY, 0f);
				position += this.RelSkeletonRenderer.gameObject.transform.parent.position;
			}
			else
			{
				position = base.Movie.transform.position;
			}
			// Unlike Update, which lerps toward the target, End places the camera parent on the
			// target at once.
			Camera.main.transform.parent.position = position;
		}
	}

	public override void Start()
	{
		base.Start();
		if (Camera.main == null)
		{
			return;
		}
		if (this.CameraAnimType == TGCameraTrack.AnimType.FOV)
		{
			// The original angle is stored so that the Start, Update and End values are all
			// applied as offsets from it.
			this.OriValue.x = Camera.main.fieldOfView;
			Camera.main.fieldOfView = this.OriValue.x + this.StartValue.x;
		}
		else if (this.CameraAnimType == TGCameraTrack.AnimType.Shake)
		{
			this.CameraShakeComp = TGCameraShake.Instance;
			if (TGCameraShake.Instance)
			{
				// The shake lasts the track's Duration. Its strength starts at StartValue.x and is
				// then overwritten every frame by Update.
				TGCameraShake.Instance.shakeDuration = this.Duration;
				TGCameraShake.Instance.shakeAmount = this.StartValue.x;
				TGCameraShake.Instance.StartCameraShake();
			}
		}
		else if (this.CameraAnimType == TGCameraTrack.AnimType.Zoom)
		{
			// Only the position is saved here; the first Update applies the StartValue offset.
			this.OriValue = Camera.main.transform.position;
		}
		else if (this.CameraAnimType == TGCameraTrack.AnimType.CloseUp)
		{
			// The three slot-based close-ups need both a battle instance and a related battle
			// character. FollowCaster is checked separately below and runs without them.
			if (TGBattle.Instance && base.Movie.RelBattleCharacter)
			{
				if (this.CameraCloseUpType == TGCameraTrack.CloseUpType.ToAllyBase)
				{
					Vector3 slotPos = Vector3.zero;
					if (base.Movie.RelBattleCharacter.IsFriendly)
					{
						// A friendly caster targets its own party slot by CorpsNum, and an enemy
						// caster targets the enemy center. The target point is then raised 2.7
						// units.
						slotPos = TGBattleSlotManager.Instance.GetSlotPos(TGSlotPosition.PartyPositions[base.Movie.RelBattleCharacter.CorpsNum]);
					}
					else
					{
						slotPos = TGBattleSlotManager.Instance.GetSlotPos(TGSlotPosition.EnemyCenter);
					}
					Vector3 closeUpPos = slotPos;
					closeUpPos.y = closeUpPos.y + 2.7f;
					TGBattle.Instance.StartCoroutine(TGBattle.Instance.CloseUp(closeUpPos, this.Duration, this.CloseUpValue, this.PosMixValue));
				}
				else if (this.CameraCloseUpType == TGCameraTrack.CloseUpType.ToCenter)
				{
					// ToCenter calls CloseDown toward the slot center plus the camera offset and
					// the slot root's local position. PosMixValue is not used here.
					TGBattle.Instance.StartCoroutine(TGBattle.Instance.CloseDown(TGBattleConst.SlotCenterPosition + TGBattleConst.Instance.CameraOffset + TGBattle.Instance.SlotRoot.transform.localPosition, this.Duration, this.CloseUpValue));
				}
				else if (this.CameraCloseUpType == TGCameraTrack.CloseUpType.ToEnemyBase)
				{
					Vector3 slotPos = Vector3.zero;
					if (base.Movie.RelBattleCharacter.IsFriendly)
					{
						slotPos = TGBattleSlotManager.Instance.GetSlotPos(TGSlotPosition.EnemyCenter);
					}
					else
					{
						// For an enemy caster, the enemy-base close-up aims at the party slot of
						// its current skill's TargetCorpsNum.
						slotPos = TGBattleSlotManager.Instance.GetSlotPos(TGSlotPosition.PartyPositions[base.Movie.RelBattleCharacter.CurrentSkill.TargetCorpsNum]);
					}
					Vector3 closeUpPos = slotPos;
					closeUpPos.y = closeUpPos.y + 2.7f;
					TGBattle.Instance.StartCoroutine(TGBattle.Instance.CloseUp(closeUpPos, this.Duration, this.CloseUpValue, this.PosMixValue));
				}
			}
			if (this.CameraCloseUpType == TGCameraTrack.CloseUpType.FollowCaster)
			{
				if (TGBattle.Instance && TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
				{
					return;
				}
				this.RelSkeletonRenderer = base.Movie.GetComponent<SkeletonAnimation>();
				if (!string.IsNullOrEmpty(this.FollowCasterBone) && this.RelSkeletonRenderer)
				{
					this.AttachedBone = this.RelSkeletonRenderer.skeleton.FindBone(this.FollowCasterBone);
				}
				// The camera's local position blends from where it is now toward (0, 0,
				// CameraCloseUpZ / CloseUpValue).
				this.StartValue = Camera.main.transform.localPosition;
				this.EndValue = new Vector3(0f, 0f, TGBattleConst.Instance.CameraCloseUpZ * (1f / this.CloseUpValue));
			}
		}
		this.curPos = 0f;
	}

	public override void Update(float movieTime)
	{
		// Nothing is done once the track's end time has passed; Start has already run by then.
		if (movieTime > base.StartTime + base.Duration)
		{
			return;
		}
		// With StartTime 1, Duration 2 and movieTime 2, curPos is 0.5. A curve value of 0.5 at
		// that point puts startValue halfway between StartValue and EndValue.
		this.curPos = (movieTime - base.StartTime) / base.Duration;
		float single = this.Curve.Evaluate(this.curPos);
		Vector3 startValue = this.StartValue + (this.EndValue - this.StartValue) * single;
		if (this.CameraAnimType == TGCameraTrack.AnimType.FOV)
		{
			// FOV, Shake and Zoom each apply the blended x and return, so the close-up branch
			// below is reached only by other animation types.
			Camera.main.fieldOfView = this.OriValue.x + startValue.x;
			return;
		}
		if (this.CameraAnimType == TGCameraTrack.AnimType.Shake)
		{
			if (this.CameraShakeComp)
			{
				this.CameraShakeComp.shakeAmount = startValue.x;
			}
			return;
		}
		if (this.CameraAnimType == TGCameraTrack.AnimType.Zoom)
		{
			Camera.main.transform.position = this.OriValue + Camera.main.transform.forward * startValue.x;
			return;
		}
		if (this.CameraAnimType == TGCameraTrack.AnimType.CloseUp && this.NeedUpdating && this.CameraCloseUpType == TGCameraTrack.CloseUpType.FollowCaster)
		{
			if (TGBattle.Instance && TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
			{
				return;
			}
			Vector3 position = Vector3.zero;
			if (!string.IsNullOrEmpty(this.FollowCasterBone) && this.RelSkeletonRenderer && this.AttachedBone != null)
			{
				Matrix4x4 matrix4x4 = this.RelSkeletonRenderer.gameObject.transform.localToWorldMatrix;
				Matrix4x4 matrix4x41 = this.RelSkeletonRenderer.gameObject.transform.parent.parent.localToWorldMatrix;
				position = matrix4x4 * matrix4x41 * new Vector3(this.AttachedBone.worldX, this.AttachedBone.worldY, 0f);
				position += this.RelSkeletonRenderer.gameObject.transform.parent.position;
			}
			else
			{
				position = base.Movie.transform.position;
			}
			// The lerp starts from the parent's current position each frame, so the approach
			// builds up over frames. A curve value of 1 lands the parent exactly on the target.
			Camera.main.transform.parent.position = Vector3.Lerp(Camera.main.transform.parent.position, position, single);
			Camera.main.transform.localPosition = startValue;
		}
	}

	public enum AnimType
	{
		Zoom,
		FOV,
		Move,
		Rotate,
		Shake,
		CloseUp
	}

	public enum CloseUpType
	{
		ToAllyBase,
		ToEnemyBase,
		FollowCaster,
		ToCenter
	}
}
