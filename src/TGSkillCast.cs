/*
 * Runs a cast-type skill in three phases that share the base class's ApplySlots and DamageInfos.
 * Calculate fills ApplySlots with one slot list per cast (Properties.Cast.Count) from the
 * targeting type and works out each target's result. SkillStart then plays the centre, caster and
 * per-target effects for each cast and starts one delayed application per listed slot. SkillEnd
 * empties the shared lists and waits until SkillEndTime before clearing IsSkillOn. Calculate must
 * run before SkillStart, because SkillStart reads ApplySlots[i] for cast i.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// 캐스트 스킬 타입.
/// </summary>
public class TGSkillCast : TGSkillBase
{
	public TGSkillCast()
		: base()
	{
	}
	
	public override void Calculate ()
	{
		base.Calculate();
		
		// The candidates are the keys of GetTargetEnableList, copied into a list once so every
		// cast and every target slot filters the same set.
		List<TGSlotPosition> SlotList = new List<TGSlotPosition>();
		foreach(TGSlotPosition Position in GetTargetEnableList().Keys)
		{
			SlotList.Add(Position);
		}
		
		// ApplySlots gets one inner list per cast, and its index is the cast number SkillStart
		// uses later. The target loop adds to that one list, so with two target slots and
		// Entireness every enabled slot is added twice per cast. CalculateSkillPerTarget also runs
		// for each addition.
		for(int count = 0; count < SkillTable.Properties.Cast.Count; ++count)
		{
			ApplySlots.Add(new List<TGSlotPosition>());
			for(int i = 0; i < TargetSlots.Count; ++i)
			{
				// IsFrontCorps swaps the meaning of Row and Column below. It is false when the
				// caster's corps is 1 or 2, and for a non-friendly caster also when the target
				// corps is 1 or 2. For example, Row matches on x for caster corps 0 but on y for
				// caster corps 1.
				bool IsFrontCorps = true;
				if(Caster.CorpsNum == 1 || Caster.CorpsNum == 2)
				    IsFrontCorps = false;

				if (!Caster.IsFriendly)
				{
					if( TargetCorpsNum == 1 || TargetCorpsNum == 2 )
					    IsFrontCorps = false;
				}					
				
				// Both whole-field types take every enabled slot and ignore which target was
				// chosen.
				if( SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Entireness || SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.RaidEntireness )
				{
					
					foreach(TGSlotPosition Position in SlotList)
					{
						CalculateSkillPerTarget(Position);
						ApplySlots[count].Add(Position);
					}
				}
				else 
				{
					// Slots that share the target's x coordinate.
					if (SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Row && IsFrontCorps == true || SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Column && IsFrontCorps == false)
					{
						foreach(TGSlotPosition Position in SlotList)
						{
							if(Position.x == TargetSlots[i].x)
							{
								CalculateSkillPerTarget(Position);
								ApplySlots[count].Add(Position);
							}
						}
					}
					else if(SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Column && IsFrontCorps == true || SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Row && IsFrontCorps == false)
					{
							foreach(TGSlotPosition Position in SlotList)
							{
								if(Position.y == TargetSlots[i].y)
								{
									CalculateSkillPerTarget(Position);						
									ApplySlots[count].Add(Position);
								}
							}
					}
					else if (SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Cross)
					{
						foreach(TGSlotPosition Position in SlotList)
						{
							// Slots whose offset from the target has a Length of at most 1.
							TGSlotPosition Dist = Position - TargetSlots[i];
							if(Dist.Length <= 1)
							{
								CalculateSkillPerTarget(Position);						
								ApplySlots[count].Add(Position);
							}
						}
					}
					else if( SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.NormAndSelf )
					{				
						// The caster's own slot is added only when it differs from the target, so
						// a self-target is not calculated or applied twice.
						CalculateSkillPerTarget(TargetSlots[i]);
						ApplySlots[count].Add(TargetSlots[i]);
						if (!Caster.SlotPosition.Equals(TargetSlots[i]))
						{
							CalculateSkillPerTarget(Caster.SlotPosition);
							ApplySlots[count].Add(Caster.SlotPosition);
						}
					}					
					else
					{
						
						// Any other targeting type affects only the chosen target slot.
						CalculateSkillPerTarget(TargetSlots[i]);
						ApplySlots[count].Add(TargetSlots[i]);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Plays the EachTargetAfterInvoke effect once on each slot listed for cast InIndex. The effect
	/// is placed at the slot plus the bone named by the effect's AttatchingTo. Slots with no slot
	/// object or no linked character are skipped, and nothing plays when the effect id has no table
	/// entry.
	/// </summary>
	private void PlayEffectEachTargetAlways(int InIndex)
	{
		TGEffectsTable.Effect EffectTable = TGEffectsTable.Instance.GetEffect(SkillTable.Effects.Cast.EachTargetAfterInvoke);
		if(EffectTable != null)
		{
			for(int i = 0; i < ApplySlots[InIndex].Count; ++i)
			{
				TGBattleSlot Slot = TGBattleSlotManager.Instance.GetSlot(ApplySlots[InIndex][i]);
				if(Slot == null || Slot.LinkedCharacter == null)
					continue;
				PlaySkillEffect(TGBattle.Instance.SlotRoot.transform, 
				                Slot.transform.localPosition + Slot.LinkedCharacter.GetBonePosition(EffectTable.AttatchingTo), 
				                SkillTable.Effects.Cast.EachTargetAfterInvoke, true);
			}
		}
	}
	
	public override IEnumerator SkillStart()
	{
		// Sound, Effect
		Cast();	
		
		// -1 means the skill has no start effect at the centre.
		if( SkillTable.Effects.Cast.CenterTargetStartSkill != -1 )
		{		
			// The centre defaults to the enemy centre. When the caster's side matches
			// IsCastToFriend(), the skill lands on the caster's own side, so the centre moves to
			// that party's position for TargetCorpsNum. An out-of-range corps is logged instead.
			TGSlotPosition Center = TGSlotPosition.EnemyCenter;
			bool ally = (Caster.IsFriendly == IsCastToFriend());
			if (ally)
			{
                if (TGSlotPosition.PartyPositions.Length > TargetCorpsNum)
                {
				    Center = TGSlotPosition.PartyPositions[TargetCorpsNum];
                }
                else
                {
                    ExceptionLog.Log( ExceptionLog.LogType.OutofRange, this );
                }
			}
			
			// Cross centres its effect on the first target slot rather than on a party or enemy
			// centre.
			if( SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Cross )
			{
                if (TargetSlots.Count > 0)
                {
				    PlaySkillEffect( TGBattle.Instance.SlotRoot.transform, TGBattleSlotManager.Instance.GetSlot(TargetSlots[0]).transform.localPosition, SkillTable.Effects.Cast.CenterTargetStartSkill );
                }
                else
                {
                    ExceptionLog.Log( ExceptionLog.LogType.OutofRange, this );
                }
			}
			else if( SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.RaidEntireness && !Center.Equals(TGSlotPosition.EnemyCenter) )
			{
				// RaidEntireness cast onto a party plays the effect at each of the first four
				// party positions.
				for( int i = 0; i < 4; ++i )
				{
					TGSlotPosition PartyCenter = TGSlotPosition.PartyPositions[i];
				    PlaySkillEffect( TGBattle.Instance.SlotRoot.transform, TGBattleSlotManager.Instance.GetSlot(PartyCenter).transform.localPosition, SkillTable.Effects.Cast.CenterTargetStartSkill );
				}
			}
			else
			{
				PlaySkillEffect( TGBattle.Instance.SlotRoot.transform, TGBattleSlotManager.Instance.GetSlot(Center).transform.localPosition, SkillTable.Effects.Cast.CenterTargetStartSkill );
			}
		}
		
		// Each cast runs in this order: wait for WaitInvoke, caster effect, AfterInvoke centre and
		// per-target effects, wait EffectWaitTime, BeforeFly centre and per-target effects with
		// delayed application, then wait Interval.
		for( int i = 0; i < SkillTable.Properties.Cast.Count; ++i )
		{			
			// The centre is worked out again with the same rule as the start effect, but an
			// out-of-range corps here keeps the enemy centre without logging.
			TGSlotPosition Center = TGSlotPosition.EnemyCenter;
        	bool ally = (Caster.IsFriendly == IsCastToFriend());
        	if (ally && TGSlotPosition.PartyPositions.Length > TargetCorpsNum)
        	{
        		Center = TGSlotPosition.PartyPositions[TargetCorpsNum];
        	}

			// Each cast's effects wait for the caster's WaitInvoke coroutine to finish.
			yield return Caster.StartCoroutine(Caster.WaitInvoke());

            GameObject CasterEffect = PlaySkillEffect(Caster.transform, TGBattleConst.Instance.EffectPosition, SkillTable.Effects.CasterPerHit, false);
            if (CasterEffect != null)
            {
                //이펙트회전
                Vector3 Forward = TGBattleSlotManager.Instance.GetSlot(Center).transform.localPosition - TGBattleSlotManager.Instance.GetSlot(Caster.SlotPosition).transform.localPosition;
                // The effect faces from the caster's slot toward the centre and is then turned a
                // further 90 degrees about the Y axis.
                CasterEffect.transform.rotation = Quaternion.Euler(0, 90, 0) * Quaternion.LookRotation(Forward.normalized, new Vector3(0, 1, 0));
            }

			if( SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Cross )
			{
				if (TargetSlots.Count > 0)
				{
					PlaySkillEffect( TGBattle.Instance.SlotRoot.transform, TGBattleSlotManager.Instance.GetSlot(TargetSlots[0]).transform.localPosition, SkillTable.Effects.Cast.CenterTargetAfterInvoke);
                }
                else
                {
                    ExceptionLog.Log( ExceptionLog.LogType.OutofRange, this );
                }
			}
			else if( SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.RaidEntireness && !Center.Equals(TGSlotPosition.EnemyCenter) )
			{
				// Unlike the start effect, these loops run TGGlobal.RaidCorpsCount times and skip
				// party positions that have no slot.
				for( int PartyCorps = 0; PartyCorps < TGGlobal.RaidCorpsCount; ++PartyCorps )
				{
					TGSlotPosition PartyCenter = TGSlotPosition.PartyPositions[PartyCorps];
					TGBattleSlot battleSlot = TGBattleSlotManager.Instance.GetSlot(PartyCenter);
					if (battleSlot != null)
					{
				    	PlaySkillEffect( TGBattle.Instance.SlotRoot.transform, battleSlot.transform.localPosition, SkillTable.Effects.Cast.CenterTargetAfterInvoke );
					}
				}
			}
			else
			{
				PlaySkillEffect( TGBattle.Instance.SlotRoot.transform, TGBattleSlotManager.Instance.GetSlot(Center).transform.localPosition, SkillTable.Effects.Cast.CenterTargetAfterInvoke);
			}
			
			PlayEffectEachTargetAlways(i);
			
			yield return TGUtil.GetWaitForSeconds( SkillTable.Properties.Cast.EffectWaitTime );
			
			if( SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Cross )
			{
				if (TargetSlots.Count > 0)
				{
					PlaySkillEffect( TGBattle.Instance.SlotRoot.transform, TGBattleSlotManager.Instance.GetSlot(TargetSlots[0]).transform.localPosition, SkillTable.Effects.Cast.CenterTargetBeforeFly);
                }
                else
                {
                    ExceptionLog.Log( ExceptionLog.LogType.OutofRange, this );
                }
			}
			else if( SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.RaidEntireness && !Center.Equals(TGSlotPosition.EnemyCenter) )
			{
				for( int PartyCorps = 0; PartyCorps < TGGlobal.RaidCorpsCount; ++PartyCorps )
				{
					TGSlotPosition PartyCenter = TGSlotPosition.PartyPositions[PartyCorps];
					TGBattleSlot battleSlot = TGBattleSlotManager.Instance.GetSlot(PartyCenter);
					if (battleSlot != null)
					{						
				    	PlaySkillEffect( TGBattle.Instance.SlotRoot.transform, battleSlot.transform.localPosition, SkillTable.Effects.Cast.CenterTargetBeforeFly );
					}
				}
			}
			else
			{
				PlaySkillEffect( TGBattle.Instance.SlotRoot.transform, TGBattleSlotManager.Instance.GetSlot(Center).transform.localPosition, SkillTable.Effects.Cast.CenterTargetBeforeFly);
			}
			
			// A cast with no slot list is logged and skips its fly stage, but the Interval wait at
			// the end of the loop is skipped too.
			if( ApplySlots.Count <= i)
			{
                ExceptionLog.Log( ExceptionLog.LogType.OutofRange, this );
				continue;
			}
			
			for( int j = 0; j < ApplySlots[i].Count; ++j )
			{
				PlaySkillEffect( TGBattle.Instance.SlotRoot.transform, TGBattleSlotManager.Instance.GetSlot(ApplySlots[i][j]).transform.localPosition, SkillTable.Effects.Cast.EachTargetBeforeFly);
				// Each slot gets its own coroutine on the caster. The final flag is true only on
				// the last cast; for example, with Count 3 it is true only when i is 2.
				Caster.StartCoroutine(RandomApply(ApplySlots[i][j], i == SkillTable.Properties.Cast.Count-1));
			}			
			// Slots are applied after a random delay of 0 to Interval (RandomApply), which is the
			// same length as this wait before the next cast starts.
			yield return TGUtil.GetWaitForSeconds( SkillTable.Properties.Cast.Interval );
		}
		yield return null;
	}
	
	/// <summary>
	/// Waits a random time between 0 and Interval seconds, then applies the skill to one slot, so
	/// hits on several slots in one cast land staggered.
	/// </summary>
	IEnumerator RandomApply(TGSlotPosition InSlotPosition, bool InIsFinal)
	{
		yield return new WaitForSeconds(UnityEngine.Random.Range(0, SkillTable.Properties.Cast.Interval));
		ApplySkillPerTarget(InSlotPosition, InIsFinal);
	}
	
	public override IEnumerator SkillEnd()
	{
		// The shared result and slot state is cleared first. Pending RandomApply coroutines
		// already hold their slot position as an argument.
		DamageInfos.Clear();
		for( int i = 0; i < ApplySlots.Count; ++i )
		{
			ApplySlots[i].Clear();
		}
		ApplySlots.Clear();
		IsAppling = false;
		
		yield return TGUtil.GetWaitForSeconds( TGBattleConst.Instance.HealEffectRemoveTime );
		// Polls once per frame until fixed time reaches SkillEndTime, and only then marks the
		// skill off.
		while( SkillEndTime > Time.fixedTime )
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
		IsSkillOn = false;
		
		yield return null;
	}
	
}
