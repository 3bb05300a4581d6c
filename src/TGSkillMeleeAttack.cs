/*
 * Runs a melee skill on one timeline. Calculate builds one slot list per hit (HitCount) by the
 * same targeting rules as the cast skill. SkillStart tweens the caster to the target, then applies
 * each hit at its TimeHit mark. SkillEnd tweens the caster back to its slot. AccumTime carries the
 * timeline position from SkillStart into SkillEnd, so SkillEnd must follow SkillStart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class TGSkillMeleeAttack : TGSkillBase
{
	/// <summary>
	/// Seconds elapsed on the skill timeline. Each wait is the next mark minus this value.
	/// </summary>
	private float AccumTime = 0;
	
	public TGSkillMeleeAttack()
		: base()
	{
	}
	
	public override void Calculate ()
	{
		base.Calculate();
		
		List<TGSlotPosition> SlotList = new List<TGSlotPosition>();
		foreach(TGSlotPosition Position in GetTargetEnableList().Keys)
		{
			SlotList.Add(Position);
		}
		
		// One inner list per hit; SkillStart applies list count on hit count.
		for(int count = 0; count < SkillTable.Properties.MeleeAttack.HitCount; ++count)
		{
			ApplySlots.Add(new List<TGSlotPosition>());
			for(int i = 0; i < TargetSlots.Count; ++i)
			{

				// False for caster corps 1 or 2, or for an enemy caster aimed at corps 1 or 2.
				// This flips whether Row and Column match on x or on y.
				bool IsFrontCorps = true;
				if(Caster.CorpsNum == 1 || Caster.CorpsNum == 2)
				    IsFrontCorps = false;

				if (!Caster.IsFriendly)
				{
					if( TargetCorpsNum == 1 || TargetCorpsNum == 2 )
					    IsFrontCorps = false;
				}
				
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
						CalculateSkillPerTarget(TargetSlots[i]);
						ApplySlots[count].Add(TargetSlots[i]);
						// Adds the caster's slot only when it is not the target, so it is not
						// listed twice.
						if (!Caster.SlotPosition.Equals(TargetSlots[i]))
						{
							CalculateSkillPerTarget(Caster.SlotPosition);
							ApplySlots[count].Add(Caster.SlotPosition);
						}
					}					
					else
					{					
						CalculateSkillPerTarget(TargetSlots[i]);
						ApplySlots[count].Add(TargetSlots[i]);
					}
				}
			}
		}
	}
	
	public override IEnumerator SkillStart()
	{
		Cast();		
		
		Vector3 effectOffset = new Vector3(0.0f, 0.0f, 0.0f);
		TGSlotPosition targetPosition = TargetSlots[0];
		
		// By default the caster moves to the first target's slot.
		Vector3 destPos = TGBattleSlotManager.Instance.GetSlotPos(TargetSlots[0]);
		if (SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Row)	// Whole Row 도 근접일경우 Center Point 에 기반으로 동작하지 못함
		{
			// For Row, the destination keeps only the part of the target's offset from the centre
			// that lies along the caster's facing axis. For example, with Front (0, 1) and Offset
			// (2, 1), the destination is Center + (0, 1).
			TGSlotPosition.BattleLocation Loc = TGSlotPosition.GetBattlePosition(TargetSlots[0]);
			TGSlotPosition Center = TGSlotPosition.GetCenterPosition(Loc);
			TGSlotPosition Offset = TargetSlots[0] - Center;
			
			TGSlotPosition Front = TGSlotPosition.GetDirection(TGSlotPosition.GetBattlePosition(Caster.SlotPosition));	
			destPos = TGBattleSlotManager.Instance.GetSlotPos(new TGSlotPosition(Offset.x * Mathf.Abs(Front.x), Offset.y * Mathf.Abs(Front.y)) + Center);
		}

        // For a character target, the destination is pulled back toward the caster along
        // SlotDirection by the two characters' Area values added together.
        if (SkillTable.Targetting.Target == TGEnums.TargettingDests.Char)
        {
            TGBattleCharacter TargetCharacter = TGBattleSlotManager.Instance.GetSlot(TargetSlots[0]).LinkedCharacter;
            if (TargetCharacter)
            {
                effectOffset += new Vector3(-Caster.SlotDirection.x, 0.0f, -Caster.SlotDirection.y) * (Caster.CharacterPrefab.Area + TargetCharacter.CharacterPrefab.Area);
                destPos += new Vector3(-Caster.SlotDirection.x, 0.0f, -Caster.SlotDirection.y) * (Caster.CharacterPrefab.Area + TargetCharacter.CharacterPrefab.Area);
            }
        }

        yield return TGUtil.WaitForEndOfFrame;

		// The timeline restarts, so the first wait runs from zero to TimeBeginMove[0].
		AccumTime = 0;
		
		//NOTE 실제 이동까지 시작할때까지의 시간
		yield return TGUtil.GetWaitForSeconds( TimeBeginMove[0] );
		AccumTime = TimeBeginMove[0];
		
        //NOTE 본래 계산에 사용되었던 값.
		float MoveTime = (TimeBeginAttack[0] - TimeBeginMove[0]);
		const float BaseLength = 12.0f;
		float BaseSpeed = BaseLength/MoveTime;
		float BaseTime =  MoveTime;
		
		TGSoundManager.Instance.PlayBattleSound(SkillTable.SoundEffects.MeleeAttack.Swing);
		
        if (Caster == null)
			yield break ;
			
        Vector3 Dir = destPos - Caster.transform.localPosition;
        // The real tween time scales with distance. At speed 24, a 6-unit path takes 0.25 seconds.
        BaseTime = Dir.magnitude / BaseSpeed;

		// 이동
		UITweener Tweener = TweenPosition.Begin(Caster.gameObject, BaseTime, destPos);
        Tweener.ignoreTimeScale = false;
        // The animation speed is BaseLength divided by the distance. A 6-unit move plays at 2x,
        // matching the shorter tween, and is reset to 1 on arrival.
        Caster.SetTimeScale(BaseLength / Dir.magnitude);
		yield return TGUtil.GetWaitForSeconds(BaseTime);
		// AccumTime jumps to the authored attack start whatever the move actually took, so the hit
		// waits are measured from TimeBeginAttack[0].
		AccumTime = TimeBeginAttack[0];
		Caster.SetTimeScale (1.0f);
		
		// Attack
		PlaySkillEffect(TGBattle.Instance.SlotRoot.transform, TGBattleSlotManager.Instance.GetSlot(targetPosition).transform.localPosition, SkillTable.Effects.MeleeAttack.Swing );

		//데미지 가격.
		for (int count = 0; count < SkillTable.Properties.MeleeAttack.HitCount; ++count)
		{			
			// TimeHit must hold at least HitCount marks.
			yield return TGUtil.GetWaitForSeconds( TimeHit[ count ] - AccumTime );	
			AccumTime = TimeHit[ count ];
			
			PlaySkillEffect(TGBattle.Instance.SlotRoot.transform, TGBattleSlotManager.Instance.GetSlot(targetPosition).transform.localPosition, SkillTable.Effects.MeleeAttack.Impact);
			TGSoundManager.Instance.PlayBattleSound(SkillTable.SoundEffects.MeleeAttack.Invoke);
			
			if(ApplySlots != null && ApplySlots.Count > count)
			{
				for(int i = 0; i < ApplySlots[count].Count; ++i)
				{
					// Only the last hit passes the final flag.
					ApplySkillPerTarget(ApplySlots[count][i], count == (SkillTable.Properties.MeleeAttack.HitCount-1));
				}
			}
		}
		
		yield return null;
	}
	
	public override IEnumerator SkillEnd()
	{
		DamageInfos.Clear();
		for(int i = 0; i < ApplySlots.Count; ++i)
			ApplySlots[i].Clear();
		ApplySlots.Clear();
		IsAppling = false;

		// The hit state is cleared before the wait to TimeBeginReturn[0].
		yield return TGUtil.GetWaitForSeconds( TimeBeginReturn[0] - AccumTime );
		AccumTime = TimeBeginReturn[0];

        // Without a caster or its resource, the coroutine stops here and leaves IsSkillOn
        // unchanged.
        if (Caster == null || Caster.CharResource == null)
            yield break;
            
		Caster.CharResource.SetAnimEventReturn(true);
		
		Vector3 slotPos = TGBattleSlotManager.Instance.GetSlotPos(Caster._SlotPosition);
		// 리턴
		UITweener Tweener = TweenPosition.Begin(Caster.gameObject, TimeEndReturn - AccumTime, slotPos );
        Tweener.ignoreTimeScale = false;

		yield return TGUtil.GetWaitForSeconds( TimeDuration - AccumTime );
		AccumTime = TimeDuration;

        // Waits each frame until fixed time reaches SkillEndTime before marking the skill off.
        while (SkillEndTime > Time.fixedTime)
        {
            yield return TGUtil.WaitForEndOfFrame;
        }

		IsSkillOn = false;
		
		yield return null;
	}
	
}
