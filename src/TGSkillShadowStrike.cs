/*
 * Shadow-strike skill. Calculate puts every enabled target slot into one list, ApplySlots[0].
 * SkillStart tweens the caster to the first target, pauses it, and runs PlayShadowStrikeEffect,
 * which sweeps a trail from slot to slot and applies the skill to each occupied slot. SkillEnd
 * destroys the link effects, clears the lists, and tweens the caster back on the
 * TimeBeginReturn–TimeEndReturn schedule. AccumTime carries the elapsed time from start to end, so
 * each wait covers only the remaining time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGSkillShadowStrike : TGSkillBase
{
	/// <summary>
	/// The skill timeline mark last reached; each wait subtracts it from the next mark.
	/// </summary>
	private float AccumTime = 0f;
	/// <summary>
	/// Link effects created per hop, kept so SkillEnd can destroy them.
	/// </summary>
	private List<GameObject> ShadowStrikeEffects = new List<GameObject>();

	public override void Calculate()
	{
		base.Calculate();

		List<TGSlotPosition> FrontTargetList = new List<TGSlotPosition>();

		foreach (TGSlotPosition SlotPos in GetTargetEnableList().Keys)
		{
			FrontTargetList.Add(SlotPos);
		}

		ApplySlots.Add(new List<TGSlotPosition>());

		foreach (TGSlotPosition SlotPos in FrontTargetList)
		{
			CalculateSkillPerTarget(SlotPos);
			ApplySlots[0].Add(SlotPos);
		}
	}

	public override IEnumerator SkillStart()
	{
		Cast();

		Vector3 effectOffset = new Vector3(0f, 0f, 0f);
		Vector3 destPos = TGBattleSlotManager.Instance.GetSlotPos(TargetSlots[0]);

		// For character targets, the destination moves back along the caster's slot direction by
		// both prefabs' Areas. E.g. Areas 0.5 and 0.7 with direction (0,1) shift it 1.2 units
		// toward -z.
		if (SkillTable.Targetting.Target == TGEnums.TargettingDests.Char)
		{
			TGBattleCharacter TargetCharacter = TGBattleSlotManager.Instance.GetSlot(TargetSlots[0]).LinkedCharacter;
			if (TargetCharacter)
			{
				effectOffset += new Vector3(-Caster.SlotDirection.x, 0, -Caster.SlotDirection.y) * (Caster.CharacterPrefab.Area + TargetCharacter.CharacterPrefab.Area);
				destPos += new Vector3(-Caster.SlotDirection.x, 0, -Caster.SlotDirection.y) * (Caster.CharacterPrefab.Area + TargetCharacter.CharacterPrefab.Area);
			}
		}

		yield return TGUtil.WaitForEndOfFrame;

		AccumTime = 0.0f;
		yield return TGUtil.GetWaitForSeconds(TimeBeginMove[0]);
		AccumTime = TimeBeginMove[0];

		float MoveTime = TimeBeginAttack[0] - TimeBeginMove[0];

		// Move To Enemy
		float BaseLength = 12;
		// Speed is set so that 12 units take MoveTime. E.g. MoveTime 0.4 gives 30 units/s, so a
		// 6-unit move takes 0.2 s.
		float BaseSpeed = BaseLength / MoveTime;
		float BaseTime = MoveTime;

		TGSoundManager.Instance.PlayBattleSound(SkillTable.SoundEffects.MeleeAttack.Swing);

		if(Caster == null)
			yield break;

		Vector3 Dir = destPos - Caster.transform.localPosition;
		BaseTime = Dir.magnitude / BaseSpeed;

		UITweener Tweener = TweenPosition.Begin(Caster.gameObject, BaseTime, destPos);
		Tweener.ignoreTimeScale = false;

		// The time scale is 12 divided by the distance, so a 6-unit move plays the animation at 2x
		// and fits into the shortened travel time.
		Caster.SetTimeScale(BaseLength / Dir.magnitude);

		yield return TGUtil.GetWaitForSeconds(BaseTime);
		AccumTime = TimeBeginAttack[0];

		// Start Attack
		Caster.SetTimeScale(1.0f);
		Caster.Pause();

		// Allows 0.15 s per target. E.g. 4 targets give 0.6 s, split into 5 hops of 0.12 s.
		float Duration = ApplySlots[0].Count * 0.15f;
		// The effect runs on the caster while this routine waits the same Duration, then resumes
		// the caster.
		Caster.StartCoroutine(PlayShadowStrikeEffect(Duration));
		yield return TGUtil.GetWaitForSeconds(Duration);

		Caster.Go();

		TGSoundManager.Instance.PlayBattleSound(SkillTable.SoundEffects.MeleeAttack.Invoke);

		yield return null;
	}

	public override IEnumerator SkillEnd()
	{
		for (int i = ShadowStrikeEffects.Count - 1; i >= 0; i--)
		{
			GameObject.Destroy(ShadowStrikeEffects[i]);
		}
		ShadowStrikeEffects.Clear();

		DamageInfos.Clear();

		for (int i = 0; i < ApplySlots.Count; ++i)
		{
			ApplySlots[i].Clear();
		}
		ApplySlots.Clear();

		IsAppling = false;

		// Waits only for the time remaining until the return mark.
		yield return TGUtil.GetWaitForSeconds(TimeBeginReturn[0] - AccumTime);
		AccumTime = TimeBeginReturn[0];

		// return to slot
		Caster.CharResource.SetAnimEventReturn(true);
		Vector3 slotPos = TGBattleSlotManager.Instance.GetSlotPos(Caster._SlotPosition);
		// The return tween spans the time from the return mark to TimeEndReturn.
		UITweener Tweener = TweenPosition.Begin(Caster.gameObject, TimeEndReturn - AccumTime, slotPos);
		Tweener.ignoreTimeScale = false;

		yield return TGUtil.GetWaitForSeconds(TimeDuration - AccumTime);
		AccumTime = TimeDuration;

		while (SkillEndTime > Time.fixedTime)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		IsSkillOn = false;
		yield return null;
	}

	private IEnumerator PlayShadowStrikeEffect(float InDuration)
	{
		if (ApplySlots.Count == 0)
		{
			yield break;
		}

		// The trail starts at the caster's slot plus EffectPosition; each hop then starts from the
		// last hit position.
		Vector3 StartPosition = TGBattleSlotManager.Instance.GetSlotPos(Caster.SlotPosition) + TGBattleConst.Instance.EffectPosition;

		GameObject TraiObject = PlaySkillEffect(TGBattle.Instance.CharacterRoot.transform, StartPosition, SkillTable.Effects.ShadowStrike.Trail, true);
		for (int i = 0; i < ApplySlots[0].Count; ++i)
		{
			GameObject DummyObject = PlaySkillEffect(TGBattle.Instance.CharacterRoot.transform, TGBattleSlotManager.Instance.GetSlot(ApplySlots[0][i]).transform.localPosition, SkillTable.Effects.ShadowStrike.TargetToTarget, true);
			Vector3 EndPosition = TGBattleSlotManager.Instance.GetSlotPos(ApplySlots[0][i]) + TGBattleConst.Instance.EffectPosition;
			float Length = (EndPosition - StartPosition).magnitude;
			DummyObject.transform.localPosition = StartPosition;
			// The link is stretched to the hop length in x and z, uses a fixed height, and is
			// turned to face the target.
			DummyObject.transform.localScale = new Vector3(Length, TGBattleConst.Instance.ChainLightningEffectHeight, Length);
			DummyObject.transform.rotation = Quaternion.LookRotation(EndPosition - StartPosition, new Vector3(0, 1, 0));
			ShadowStrikeEffects.Add(DummyObject);

			UITweener Tweener = TweenPosition.Begin(TraiObject, (InDuration / (ApplySlots[0].Count + 1)), EndPosition);
			Tweener.ignoreTimeScale = false;
			yield return TGUtil.GetWaitForSeconds(InDuration / (ApplySlots[0].Count + 1));

			// Stops if SkillEnd has cleared ApplySlots during the wait.
			if (ApplySlots.Count == 0 || ApplySlots[0].Count <= i)
			{
				break;
			}

			TGBattleCharacter TargetCharacter = TGBattleSlotManager.Instance.GetSlot(ApplySlots[0][i]).LinkedCharacter;

			// An empty slot gets no hit, and StartPosition is not advanced for it.
			if (TargetCharacter == null)
			{
				continue;
			}

			PlaySkillEffect(TGBattle.Instance.CharacterRoot.transform, TargetCharacter.transform.localPosition + TargetCharacter.GetBonePosition(TGEffectsTable.Instance.GetEffect(SkillTable.Effects.ShadowStrike.EachTarget).AttatchingTo), SkillTable.Effects.ShadowStrike.EachTarget, false);

			TargetCharacter.PlayAnimation("hit", false);
			StartPosition = EndPosition;

			ApplySkillPerTarget(ApplySlots[0][i], true);
		}

		// The trail's "end" state plays after the loop, including after an early break.
		TraiObject.GetComponent<Animator>().Play("end");
	}
}
