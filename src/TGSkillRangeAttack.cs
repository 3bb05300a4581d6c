/*
 * Range-attack skill. Calculate builds one target list per shot (FireCount), choosing slots by
 * targeting type. SkillStart then handles each shot in turn: it plays the start effects, waits for
 * the caster's invoke, launches one projectile coroutine per target spaced by FireDelay, and waits
 * until RemainCount drops to zero before the next shot. Each projectile flies in a straight line
 * or along a parabola, then applies the skill to its slot once its flight time has elapsed.
 * SkillEnd clears the damage and slot lists, then waits out the effect removal time and
 * SkillEndTime before switching the skill off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGSkillRangeAttack : TGSkillBase
{
	/// <summary>
	/// Counts projectiles of the current shot that have not yet applied their effect. SkillStart
	/// increments it per launch and PlayProjectile decrements it on arrival, so SkillStart can wait
	/// for zero.
	/// </summary>
	private int RemainCount = 0;

	/// <summary>
	/// Moves x and z linearly from the start position to InDest over InTime. Height is integrated
	/// separately from a vertical speed that falls linearly from +InYSpeed to -InYSpeed, so it
	/// rises and then falls back to about its starting value. E.g. InYSpeed 4 and InTime 1 peak
	/// about 1 unit up at 0.5 s.
	/// </summary>
	private IEnumerator PlayParabola(GameObject InEffectObject, float InTime, Vector3 InDest, float InYSpeed)
	{
		Vector3 Start = InEffectObject.transform.localPosition;
		float Height = Start.y;
		float AccumTime = 0.0f;

		// Checking this != null stops the loop once the skill component is gone; the null check on
		// the effect below covers the effect being destroyed first.
		while (AccumTime < InTime && this != null)
		{
			Vector3 Pos = Vector3.Lerp(Start, InDest, AccumTime / InTime);

			float speed = Mathf.Lerp(1.0f, -1.0f, AccumTime / InTime);
			Height += speed * Time.deltaTime * InYSpeed;

			if (InEffectObject == null)
			{
				yield break;
			}

			InEffectObject.transform.localPosition = new Vector3(Pos.x, Height, Pos.z);

			yield return TGUtil.WaitForEndOfFrame;
			// Time advances after the yield, so the first frame is placed at t = 0 and no frame is
			// placed exactly at InTime.
			AccumTime += Time.deltaTime;
		}

		yield break;
	}

	/// <summary>
	/// Loads and flies one projectile. When its flight time has passed, it plays the projectile's
	/// end animation, applies the skill to InSlotPosition with InIsFinal, and releases one
	/// RemainCount.
	/// </summary>
	protected IEnumerator PlayProjectile(TGSlotPosition InSlotPosition, Vector3 InCastPosition, Vector3 InTargetPosition, float InFlyingTime, bool InIsFinal)
	{
		// InFlyingTime is defined for a reference distance of 12 units, and the real time scales
		// with distance. E.g. InFlyingTime 0.6 gives speed 20, so a 6-unit flight takes 0.3 s. If
		// no effect loads, BaseTime stays at InFlyingTime.
		float BaseLength = 12;
		float BaseSpeed = BaseLength / InFlyingTime;
		float BaseTime = InFlyingTime;

		GameObject EffectObj = null;
		// A base projectile (not -1) takes its path from the caster's attribute; an attribute not
		// listed leaves Path empty.
		if (SkillTable.Effects.RangeAttack.BaseProjectile != -1)
		{
			string Path = string.Empty;

			switch (Caster.CharacterTable.Stats.ATTR)
			{
				case TGEnums.AttrTypes.Aqua:
					Path = "Projs/Basic_Proj/Proj_A_03";
					break;
				case TGEnums.AttrTypes.Dark:
					Path = "Projs/Basic_Proj/Proj_D_03";
					break;
				case TGEnums.AttrTypes.Earth:
					Path = "Projs/Basic_Proj/Proj_E_03";
					break;
				case TGEnums.AttrTypes.Fire:
					Path = "Projs/Basic_Proj/Proj_F_03";
					break;
				case TGEnums.AttrTypes.Light:
					Path = "Projs/Basic_Proj/Proj_L_03";
					break;
			}

			EffectObj = TGBattleEffectHelper.Instance.LoadEffect(Path, IsUltiSkill || IsUseExMovie);
		}
		else
		{
			EffectObj = TGBattleEffectHelper.Instance.LoadEffect(SkillTable.Effects.RangeAttack.Projectile, IsUltiSkill || IsUseExMovie);
		}

		if (EffectObj != null)
		{
			// Ground projectiles need an Animation component with a "move" clip, and later an
			// "end" clip.
			if (SkillTable.Properties.RangeAttack.FlyingType == TGEnums.RangeAttackFlyingTypes.Ground)
			{
				Animation ProjecTileAnim = EffectObj.GetComponent<Animation>();
				ProjecTileAnim.Play("move");
			}

			// Parenting to the character root makes the local positions below share the space of
			// InCastPosition and InTargetPosition.
			EffectObj.transform.parent = TGBattle.Instance.CharacterRoot.transform;

			Vector3 Forward = InTargetPosition - InCastPosition;
			EffectObj.transform.localRotation = Quaternion.LookRotation(Forward.normalized, new Vector3(0, 1, 0));
			EffectObj.transform.localPosition = InCastPosition;
			EffectObj.transform.localScale = Vector3.one;

			BaseTime = Forward.magnitude / BaseSpeed;

			// Parabola runs as a coroutine on the caster. Every other flying type uses a linear
			// NGUI position tween that follows the game's time scale.
			switch (SkillTable.Properties.RangeAttack.FlyingType)
			{
				case TGEnums.RangeAttackFlyingTypes.Parabola:
					Caster.StartCoroutine(PlayParabola(EffectObj, BaseTime, InTargetPosition, SkillTable.Properties.RangeAttack.FlyingValue));
					break;
				default:
					UITweener Tweener = TweenPosition.Begin(EffectObj, BaseTime, InTargetPosition);
					Tweener.ignoreTimeScale = false;
					Tweener.method = UITweener.Method.Linear;
					break;
			}
		}

		// The wait uses the computed flight time, not tween completion, so damage lands on
		// schedule even if no effect was loaded.
		yield return TGUtil.GetWaitForSeconds(BaseTime);

		if (EffectObj != null)
		{
			if (SkillTable.Properties.RangeAttack.FlyingType == TGEnums.RangeAttackFlyingTypes.Ground)
			{
				Animation ProjecTileAnim = EffectObj.GetComponent<Animation>();
				ProjecTileAnim.Play("end");
			}

			if (EffectObj.GetComponent<Animator>() != null)
				EffectObj.GetComponent<Animator>().Play("end");
		}

		// Damage is applied only on arrival; decrementing afterwards is what lets SkillStart's
		// wait loop finish the shot.
		ApplySkillPerTarget(InSlotPosition, InIsFinal);
		--RemainCount;
		yield return null;
	}
	
	/// <summary>
	/// Adds one list to ApplySlots per shot. Each list collects, for every slot in TargetSlots, the
	/// enabled slots that the targeting type expands it to, and runs CalculateSkillPerTarget on
	/// each slot added.
	/// </summary>
	public override void Calculate()
	{
		base.Calculate();

		// The keys of the enable list are the candidates for area expansion.
		List<TGSlotPosition> FrontTargetList = new List<TGSlotPosition>();

		foreach (TGSlotPosition SlotPos in GetTargetEnableList().Keys)
		{
			FrontTargetList.Add(SlotPos);
		}

		for (int i = 0; i < SkillTable.Properties.RangeAttack.FireCount; ++i)
		{
			ApplySlots.Add(new List<TGSlotPosition>());

			for (int j = 0; j < TargetSlots.Count; j++)
			{
				// FRONT_IS_ROW is false when the caster's corps is 1 or 2, or when a non-friendly
				// caster targets corps 1 or 2. Row then matches on y and Column on x, instead of
				// the reverse.
				bool FRONT_IS_ROW = true;
				if (Caster.CorpsNum == 1 || Caster.CorpsNum == 2)
				{
					FRONT_IS_ROW = false;
				}
				if (Caster.IsFriendly == false)
				{
					if (TargetCorpsNum == 1 || TargetCorpsNum == 2)
					{
						FRONT_IS_ROW = false;
					}
				}

				if (SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Entireness ||
					SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.RaidEntireness)
				{
					foreach (TGSlotPosition SlotPos in FrontTargetList)
					{
						CalculateSkillPerTarget(SlotPos);
						ApplySlots[i].Add(SlotPos);
					}
				}
				else if ((SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Row && FRONT_IS_ROW == true) ||
						 (SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Column && FRONT_IS_ROW == false))
				{
					// Keeps the enabled slots in the same x as the chosen slot.
					foreach (TGSlotPosition SlotPos in FrontTargetList)
					{
						if (SlotPos.x == TargetSlots[j].x)
						{
							CalculateSkillPerTarget(SlotPos);
							ApplySlots[i].Add(SlotPos);
						}
					}
				}
				else if ((SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Column && FRONT_IS_ROW == true) ||
						 (SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Row && FRONT_IS_ROW == false))
				{
					// Keeps the enabled slots in the same y as the chosen slot.
					foreach (TGSlotPosition SlotPos in FrontTargetList)
					{
						if (SlotPos.y == TargetSlots[j].y)
						{
							CalculateSkillPerTarget(SlotPos);
							ApplySlots[i].Add(SlotPos);
						}
					}
				}
				else if (SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Cross)
				{
					foreach (TGSlotPosition SlotPos in FrontTargetList)
					{
						// Cross keeps the slots whose offset from the chosen slot has a Length of
						// at most 1.
						TGSlotPosition Dist = SlotPos - TargetSlots[j];
						if (Dist.Length <= 1)
						{
							CalculateSkillPerTarget(SlotPos);
							ApplySlots[i].Add(SlotPos);
						}
					}
				}
				else if (SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.NormAndSelf)
				{
					// Hits the chosen slot plus the caster's own slot; the caster is skipped when
					// it is the chosen slot, so it is not added twice.
					CalculateSkillPerTarget(TargetSlots[j]);
					ApplySlots[i].Add(TargetSlots[j]);

					if (Caster.SlotPosition.Equals(TargetSlots[j]) == false)
					{
						CalculateSkillPerTarget(Caster.SlotPosition);
						ApplySlots[i].Add(Caster.SlotPosition);
					}
				}
				else
				{
					// Any other targeting type hits only the chosen slot.
					CalculateSkillPerTarget(TargetSlots[j]);
					ApplySlots[i].Add(TargetSlots[j]);
				}
			}
		}
	}

	public override IEnumerator SkillStart()
	{
		Cast();

		float oriDepth = Caster.Position.z;
		Vector3 oripos = Caster.Position;
		// The caster is shifted in z by DepthForEffect from its Position for the whole attack.
		oripos.z = oriDepth + TGGlobal.DepthForEffect;
		Caster.transform.localPosition = oripos;

		int count = 0;
		// Each pass is one shot using ApplySlots[count].
		while (count < SkillTable.Properties.RangeAttack.FireCount)
		{
			if (SkillTable.Effects.RangeAttack.CenterTargetStartSkill != -1)
			{
				// The centre effect sits at the enemy centre, or at the target corps' party
				// position for a non-friendly caster.
				TGSlotPosition Center = TGSlotPosition.EnemyCenter;
				if (Caster.IsFriendly == false)
				{
					Center = TGSlotPosition.PartyPositions[TargetCorpsNum];
				}

				PlaySkillEffect(TGBattle.Instance.SlotRoot.transform, TGBattleSlotManager.Instance.GetSlot(Center).transform.localPosition, SkillTable.Effects.RangeAttack.CenterTargetStartSkill);
			}

			if (ApplySlots != null && ApplySlots.Count > count)
			{
				for (int j = 0; j < ApplySlots[count].Count; j++)
				{
					if (SkillTable.Effects.RangeAttack.EachTargetStartSkill != -1)
					{
						TGBattleCharacter Target = TGBattleSlotManager.Instance.GetSlot(ApplySlots[count][j]).LinkedCharacter;
						// An empty slot gets the effect at the slot. An occupied slot gets it on
						// the bone named by the effect's AttatchingTo.
						if (Target == null)
						{
							PlaySkillEffect(TGBattle.Instance.SlotRoot.transform, TGBattleSlotManager.Instance.GetSlot(ApplySlots[count][j]).transform.localPosition, SkillTable.Effects.RangeAttack.EachTargetStartSkill);
						}
						else
						{
							PlaySkillEffect(TGBattle.Instance.CharacterRoot.transform, Target.transform.localPosition + Target.GetBonePosition(TGEffectsTable.Instance.GetEffect(SkillTable.Effects.RangeAttack.EachTargetStartSkill).AttatchingTo), SkillTable.Effects.RangeAttack.EachTargetStartSkill);
						}
					}
				}
			}

			// Nothing fires until the caster's invoke coroutine completes.
			yield return Caster.StartCoroutine(Caster.WaitInvoke());
			TGSoundManager.Instance.PlayBattleSound(SkillTable.SoundEffects.RangeAttack.Shot);

			RemainCount = 0;

			if (SkillTable.Effects.RangeAttack.CenterTargetStartSkill != -1)
			{
				TGSlotPosition Center = TGSlotPosition.EnemyCenter;
				if (Caster.IsFriendly == false)
				{
					Center = TGSlotPosition.PartyPositions[TargetCorpsNum];
				}

				PlaySkillEffect(TGBattle.Instance.SlotRoot.transform, TGBattleSlotManager.Instance.GetSlot(Center).transform.localPosition, SkillTable.Effects.RangeAttack.CenterTargetBeforeFly);
			}

			if (ApplySlots != null && ApplySlots.Count > count)
			{
				for (int j = 0; j < ApplySlots[count].Count; j++)
				{
					Vector3 StartPos = Vector3.zero, DestPos = Vector3.zero;
					// A base projectile starts at the caster's "Effect1" bone, and a custom
					// projectile starts at its effect's attach bone. Either one aims at the slot
					// itself for an empty slot or a Ground flyer, otherwise at the target's
					// "Bip01" bone. With neither set, both positions stay zero.
					if (SkillTable.Effects.RangeAttack.BaseProjectile != -1)
					{
						StartPos = Caster.GetBonePosition("Effect1") + Caster.transform.localPosition;
						TGBattleCharacter Target = TGBattleSlotManager.Instance.GetSlot(ApplySlots[count][j]).LinkedCharacter;
						if (Target == null || SkillTable.Properties.RangeAttack.FlyingType == TGEnums.RangeAttackFlyingTypes.Ground)
						{
							DestPos = TGBattleSlotManager.Instance.GetSlotPos(ApplySlots[count][j]);
						}
						else
						{
							DestPos = Target.GetBonePosition("Bip01") + TGBattleSlotManager.Instance.GetSlotPos(ApplySlots[count][j]);
						}
					}
					else if (SkillTable.Effects.RangeAttack.Projectile != -1)
					{
						StartPos = Caster.GetBonePosition(TGEffectsTable.Instance.GetEffect(SkillTable.Effects.RangeAttack.Projectile).AttatchingTo) + Caster.transform.localPosition;
						TGBattleCharacter Target = TGBattleSlotManager.Instance.GetSlot(ApplySlots[count][j]).LinkedCharacter;
						if (Target == null || SkillTable.Properties.RangeAttack.FlyingType == TGEnums.RangeAttackFlyingTypes.Ground)
						{
							DestPos = TGBattleSlotManager.Instance.GetSlotPos(ApplySlots[count][j]);
						}
						else
						{
							DestPos = Target.GetBonePosition("Bip01") + TGBattleSlotManager.Instance.GetSlotPos(ApplySlots[count][j]);
						}
					}

					PlaySkillEffect(TGBattle.Instance.SlotRoot.transform, TGBattleSlotManager.Instance.GetSlot(ApplySlots[count][j]).transform.localPosition, SkillTable.Effects.RangeAttack.EachTargetBeforeFly);
					// InIsFinal is true only for the last shot. FireDelay staggers launches, so
					// several projectiles can be in flight at once.
					Caster.StartCoroutine(PlayProjectile(ApplySlots[count][j], StartPos, DestPos, SkillTable.Properties.RangeAttack.FlyingTime, (count == SkillTable.Properties.RangeAttack.FireCount - 1)));
					++RemainCount;
					yield return TGUtil.GetWaitForSeconds(SkillTable.Properties.RangeAttack.FireDelay);
				}
			}

			// Blocks until every projectile of this shot has applied its damage.
			while (RemainCount > 0)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}

			++count;
		}

		yield return null;
	}

	public override IEnumerator SkillEnd()
	{
		// Clears the per-skill results before waiting, so a later Calculate starts from empty
		// lists.
		DamageInfos.Clear();

		for (int i = 0; i < ApplySlots.Count; ++i)
		{
			ApplySlots[i].Clear();
		}
		ApplySlots.Clear();

		IsAppling = false;

		yield return TGUtil.GetWaitForSeconds(TGBattleConst.Instance.RangeEffectRemoveTime);

		// After the fixed removal delay, it also waits until fixed time reaches SkillEndTime
		// before reporting the skill as off.
		while (SkillEndTime > Time.fixedTime)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		IsSkillOn = false;
		yield return null;
	}
}
