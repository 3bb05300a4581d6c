/*
 * Base class for battle skills: it works out which grid slots a skill may target, picks targets
 * for computer-controlled casters, plays cast and hit effects, and turns table data into damage,
 * heals, revivals and continuing effects. OnTargets accepts only slots already in AvailableSlots,
 * so CalcAvailableSlots (run by IsUsable, AutoTarget or ChooseTarget) must come before targets are
 * set. Each hit has two halves: CalculateSkillPerTarget reserves HP and stores a damage entry, and
 * ApplySkillPerTarget later finds that entry through the damage index shared by DamageInfos and
 * the target's HitInfos, then commits it. In raid mode the calculated results are collected in
 * CalculatedValues and written, with targets and apply slots, as JSON by SetSkillPacketData.
 * Effect playback per target slot is throttled in raid mode through a static table shared by every
 * skill instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// Abstract: subclasses supply the SkillStart and SkillEnd coroutines and may override Calculate,
/// Init, IsEnable, OnTarget and OnTargets. Most methods read Caster and SkillTable without null
/// checks, so both must be assigned before anything beyond the constructor is called.
/// </summary>
public abstract class TGSkillBase
{
    /// <summary>
    /// Outcome of CheckEffectHit. Success lets the caller add the continuing effect. Resist comes
    /// from immunity and makes ApplyContEffect show a localized resist text. Fail is a lost roll
    /// and shows nothing.
    /// </summary>
    private enum EffectHit
    {
        Success = 0,
        Fail,
        Resist,
    }

    /// <summary>
    /// Static, so it is shared by all skill instances, and keyed by target slot rather than by
    /// character. In raid mode two different skills hitting the same slot within one second
    /// therefore throttle each other. Entries are only added or refreshed here, and only when an
    /// effect actually plays.
    /// </summary>
    private static Dictionary<TGSlotPosition, float> LastEffectPlayTime = new Dictionary<TGSlotPosition, float>();

    // types of effect that could occur
    public enum SkillEffectType
    {
        ATTACK = 0,
        ONESHOT,
        PROJECTILE,
        CASTER,
    };


    public TGBattleCharacter Caster = null;             // caster
    public TGSkillsTable.Skill SkillTable = null;       // table pointer to skill table
    /// <summary>
    /// Its type, value, texts and begin effect drive ApplyAddEffect, while the chance and the
    /// target group are read from SkillTable.AddEffect instead; when this is null no add effect
    /// happens at all.
    /// </summary>
    public TGAddeffectsTable.AddEff AddEffect = null;   //	table pointer to addon Effect
    /// <summary>
    /// Cast plays this animation and adds its length to the current time for SkillEndTime; Init
    /// gathers animation timing for the name held at that moment.
    /// </summary>
    public string AnimationName = null;                 // thie key of skill animation
    public bool IsUseExMovie = false;					//ex scene use overlap movie ignore overlap movie limit
    /// <summary>
    /// Also decides whether setting RemainTurn refreshes the hero UI, and together with
    /// IsUseExMovie it is passed to the effect loader for every effect this skill plays.
    /// </summary>
    public bool IsUltiSkill = false;
    public TGMovie CurrentMovie = null;

    /// <summary>
    /// Public, so writing the field directly skips the ultimate-skill UI refresh that the
    /// RemainTurn setter performs.
    /// </summary>
    public int _RemainTurn = 0;             //	Remain turn after casting skill
    public int RemainTurn
    {
        get { return _RemainTurn; }
        // Any value above zero makes IsUsable refuse the skill; Used sets it from SkillTable.Turn.
        // The UI refresh runs only for ultimate skills and only while a hero UI manager exists.
        set
        {
            _RemainTurn = value;

            if (TGBattleHeroUIManager.Instance != null && IsUltiSkill)
            {
                TGBattleHeroUIManager.Instance.RefreshUltiRemainTurn(Caster);
            }
        }
    }
   

    //	Full time of cool time
    public int MaxCoolTime
    {
        get
        {
            int maxCoolTime = System.Math.Max(1, 0);
            return maxCoolTime;
        }
    }

    /// <summary>
    /// Appended to only in raid mode: CalculateAttackPerTarget adds value 0 plus the damage info,
    /// and CalculateHealPerTarget adds the heal amount. Calculate empties it first in raid mode,
    /// and SetSkillPacketData writes the entries in order.
    /// </summary>
    public List<CalculatedValue> CalculatedValues = new List<CalculatedValue>();
    /// <summary>
    /// Keyed by DamageIndex. During calculation each entry is also added to the target's HitInfos
    /// under the same key; ApplyAttackPerTarget looks up the shared key and removes it from both,
    /// so every calculated hit is applied once.
    /// </summary>
    public Dictionary<int, TGDamageCalculator.DamageInfo> DamageInfos = new Dictionary<int, TGDamageCalculator.DamageInfo>();

    public bool SkillCanceled = false;
    /// <summary>
    /// Rebuilt from scratch by every CalcAvailableSlots call. OnTargets rejects any slot that is
    /// not in it, the auto-targeting helpers choose only from it, and GetAvailableSlots hands out
    /// this same list.
    /// </summary>
    public List<TGSlotPosition> AvailableSlots = new List<TGSlotPosition>();
    /// <summary>
    /// Filled by SetTargets. For whole-side, column, row and cross targeting it holds a single
    /// representative slot rather than every affected slot.
    /// </summary>
    public List<TGSlotPosition> TargetSlots = new List<TGSlotPosition>();
    /// <summary>
    /// Index into TGBattle.Instance.m_allies. SetTargets sets it from the battle location of the
    /// first chosen slot, CalcAvailableSlots copies the caster's value for character targeting, and
    /// GetTargetTeamList may move it to the first corps that is not empty.
    /// </summary>
    public int TargetCorpsNum = 0;
    //	Is this skill cast
    public bool IsSkillOn = false;
    //	Is this skill apply
    public bool IsAppling = false;
    //	When animation is finish to return back to normal position
    public float SkillEndTime = 0f;

    /// <summary>
    /// Set by Used, outside raid mode, when the skill belongs to the master character; IsUsable
    /// then refuses it.
    /// </summary>
    public bool IsUsedHelp = false;
    /// <summary>
    /// When true, IsUsable returns false before any slots are calculated.
    /// </summary>
    public bool NeedForceDisable = false;
    public float TimeEndReturn = 0f;
    public float TimeDuration = 0f;

    /// <summary>
    /// Groups of slots. SetApplySlots replaces the whole list, and SetSkillPacketData writes it as
    /// an array of ApplySlot arrays.
    /// </summary>
    protected List<List<TGSlotPosition>> ApplySlots = new List<List<TGSlotPosition>>();

    /// <summary>
    /// Slots picked for the current use. Used and ChooseTarget clear it, and IsTargetList searches
    /// it. The local variables named TargetList in GetTargetEnableList and ApplyAddEffect hide this
    /// field inside those methods.
    /// </summary>
    [HideInInspector]
    public List<TGSlotPosition> TargetList = new List<TGSlotPosition>();

    public TGSkillBase()
    {
        // Goes through the property, but IsUltiSkill is still false at this point, so only the
        // backing field changes and no UI refresh runs.
        RemainTurn = 0;
    }

    /// <summary>
    /// Writes one JSON object for this use of the skill, shaped as {CasterPosition, CorpsNum,
    /// TargetSlots:[{TargetSlot}], SkillIndex, CalculatedValues:[...],
    /// ApplySlots:[{ApplySlot:[{Slot}]}]}. Slot positions go out as their ToString text, which the
    /// CalculatedValue parsing constructor turns back into a TGSlotPosition. The caller owns the
    /// writer and must call this where a JSON value is allowed, such as inside an array or after a
    /// property name.
    /// </summary>
    public void SetSkillPacketData(JsonWriter json)
    {
        json.WriteObjectStart();
        json.WritePropertyName("CasterPosition");
        json.Write(Caster.SlotPosition.ToString());
        json.WritePropertyName("CorpsNum");
        json.Write(Caster.CorpsNum);

        json.WritePropertyName("TargetSlots");
        json.WriteArrayStart();
        for (int i = 0; i < TargetSlots.Count; i++)
        {
            json.WriteObjectStart();
            json.WritePropertyName("TargetSlot");
            json.Write(TargetSlots[i].ToString());
            json.WriteObjectEnd();
        }
        json.WriteArrayEnd();

        json.WritePropertyName("SkillIndex");
        json.Write(SkillTable.Index);

        json.WritePropertyName("CalculatedValues");
        json.WriteArrayStart();
        for (int i = 0; i < CalculatedValues.Count; i++)
        {
            // Each entry opens and closes its own object, so the array elements stay balanced.
            CalculatedValues[i].GetEncodeData(ref json);
        }
        json.WriteArrayEnd();

        json.WritePropertyName("ApplySlots");
        json.WriteArrayStart();
        for (int i = 0; i < ApplySlots.Count; i++)
        {
            json.WriteObjectStart();
            json.WritePropertyName("ApplySlot");
            json.WriteArrayStart();

            for (int k = 0; k < ApplySlots[i].Count; k++)
            {
                json.WriteObjectStart();
                json.WritePropertyName("Slot");
                json.Write(ApplySlots[i][k].ToString());
                json.WriteObjectEnd();
            }

            json.WriteArrayEnd();
            json.WriteObjectEnd();
        }
        json.WriteArrayEnd();
        json.WriteObjectEnd();
    }

    public void SetApplySlots(List<List<TGSlotPosition>> InApplySlots)
    {
        // Keeps the caller's list object itself, so later changes the caller makes to it also
        // appear in the packet.
        ApplySlots = InApplySlots;
    }

    public void SetTargets(TGSlotPosition[] InSlotPositions)
    {
        // The array must hold at least one slot, because the first entry fixes TargetCorpsNum from
        // its battle location. Whole-side targeting stores one centre position, Column, Row and
        // Cross keep only the first slot, and every other type keeps all slots in their given
        // order.
        TGSlotPosition.BattleLocation Location = TGSlotPosition.GetBattlePosition(InSlotPositions[0]);
        TargetSlots.Clear();
        TargetCorpsNum = (int)Location;

        if (SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Entireness ||
            SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.RaidEntireness)
        {
            // True when the targets stand on the party side: either a friendly caster aiming at
            // allies, or an enemy caster aiming at foes. For example, an enemy caster (IsFriendly
            // false) with a foe-faction skill gives false == false, so the party position of
            // TargetCorpsNum is stored instead of EnemyCenter.
            bool bCastFriendly = (Caster.IsFriendly == IsCastToFriend());
            if (bCastFriendly)
            {
                TargetSlots.Add(TGSlotPosition.PartyPositions[TargetCorpsNum]);
            }
            else
            {
                TargetSlots.Add(TGSlotPosition.EnemyCenter);
            }
        }
        else if (SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Column)
        {
            TargetSlots.Add(InSlotPositions[0]);
        }
        else if (SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Row)
        {
            TargetSlots.Add(InSlotPositions[0]);
        }
        else if (SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Cross)
        {
            TargetSlots.Add(InSlotPositions[0]);
        }
        else
        {
            for (int i = 0; i < InSlotPositions.Length; i++)
            {
                TargetSlots.Add(InSlotPositions[i]);
            }
        }
    }

    //Data
    public List<float> TimeHit = new List<float>();
    public List<float> TimeBeginMove = new List<float>();
    public List<float> TimeBeginAttack = new List<float>();
    public List<float> TimeBeginReturn = new List<float>();

    /// <summary>
    /// Built once, on the first heal auto-target, and then reused by every skill. It holds no
    /// instance data and only looks slots up through the slot manager.
    /// </summary>
    private static System.Comparison<TGSlotPosition> HealTargetComparison;
    abstract public IEnumerator SkillStart();
    //Calculate the values of Skill
    public virtual void Calculate()
    {
        // In raid mode earlier results are dropped, because CalculateAttackPerTarget and
        // CalculateHealPerTarget append to CalculatedValues only in that mode; the list then holds
        // only the values calculated after this call. Outside raid mode the list is left
        // unchanged.
        if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
        {
            CalculatedValues.Clear();
        }

    }

    /// <summary>
    /// Marks the skill as running, which makes OnTargets ignore further target requests, and sets
    /// SkillEndTime to the fixed time plus the animation length; for example, fixedTime 12.0 with a
    /// 1.5 s animation gives 13.5. It then plays the cast sound and animation, attaches the weapon
    /// effect, and plays the caster effect on the caster and the caster-centre effect on the centre
    /// slot of the caster's own side.
    /// </summary>
    protected void Cast()
    {
        IsSkillOn = true;
        IsAppling = true;

        SkillEndTime = Time.fixedTime + Caster.GetAnimLength(AnimationName);
        TGSoundManager.Instance.PlayBattleSound(SkillTable.SoundEffects.Cast);
        Caster.PlayAnimation(AnimationName, false);

        CreateWeaponEffect();
        PlaySkillEffect(Caster.transform, TGBattleConst.Instance.EffectPosition, SkillTable.Effects.Caster);
        TGSlotPosition Location = TGSlotPosition.GetCenterPosition(TGSlotPosition.GetBattlePosition(Caster.SlotPosition));
        PlaySkillEffect(TGBattleSlotManager.Instance.GetSlot(Location).transform, TGBattleConst.Instance.EffectPosition, SkillTable.Effects.CasterCenter);
    }

    abstract public IEnumerator SkillEnd();

    /// <summary>
    /// Decides by ApplyType whether one slot is a valid target. CalcAvailableSlots calls it for
    /// every candidate slot, so anything rejected here never reaches AvailableSlots. Skills that
    /// cannot hit summons reject a slot holding a summon before any other rule is checked.
    /// </summary>
    public virtual bool IsEnable(TGSlotPosition InPosition)
    {
        TGBattleSlot SlotObj = TGBattleSlotManager.Instance.GetSlotObject(InPosition).GetComponent<TGBattleSlot>();

        if (SkillTable.Targetting.isCanCastSummon == false)
        {
            if (SlotObj.LinkedCharacter != null)
            {
                if (SlotObj.LinkedCharacter.CharacterType == TGBattleCharacter.CharacterTypeEnum.SUMMON)
                {
                    return false;
                }
            }
        }

        if (SkillTable.ApplyType == TGEnums.SkillApplyTypes.Heal)
        {
            bool bAbleTarget = false;
            // For whole-side heals the clicked slot does not matter: the slot is accepted if
            // GetTargetEnableList finds any living target. If that list is empty, the check falls
            // through to the slot's own character.
            if (SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Entireness ||
                SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.RaidEntireness)
            {
                foreach (KeyValuePair<TGSlotPosition, TGBattleCharacter> Pair in GetTargetEnableList())
                {
                    bAbleTarget = true;
                }
                if (bAbleTarget)
                {
                    return true;
                }
            }

            // Single-target heal: the slot needs a character that is not dead. Unlike the attack
            // rules, this check does not reject a character reserved to die.
            TGBattleCharacter Target = SlotObj.LinkedCharacter;
            if (Target != null)
            {
                if (Target.IsDeath() == false)
                {
                    return true;
                }
            }
            return false;
        }
        else if (SkillTable.ApplyType == TGEnums.SkillApplyTypes.Rebirth)
        {
            // Revival needs a slot flagged dead whose character has already been unlinked, so
            // living or still-linked slots are refused.
            if (SlotObj.IsDeath == true && SlotObj.LinkedCharacter == null)
            {
                return true;
            }
            return false;
        }
        else if (SkillTable.ApplyType == TGEnums.SkillApplyTypes.Attack)
        {
            if (SkillTable.Targetting.Target == TGEnums.TargettingDests.Char)
            {
                // Character attacks skip empty slots, dead characters and characters already
                // reserved to die by pending damage.
                if (SlotObj.LinkedCharacter == null || SlotObj.LinkedCharacter.IsDeath() == true || SlotObj.LinkedCharacter.IsReservationDeath() == true)
                {
                    return false;
                }
            }
            else if (SkillTable.Targetting.Target == TGEnums.TargettingDests.Slot && !Caster.IsFriendly)
            {
                // Slot attacks by an enemy caster accept the slot while the party at that slot's
                // battle location has at least one character that is neither dead nor reserved to
                // die. The slot itself may be empty.
                TGSlotPosition.BattleLocation InPosBL = TGSlotPosition.GetBattlePosition(InPosition);

                foreach (KeyValuePair<TGSlotPosition, TGBattleCharacter> Pair in TGBattle.Instance.m_allies[(int)InPosBL])
                {
                    TGBattleCharacter Target = Pair.Value;
                    if (Target.IsDeath() == false && Target.IsReservationDeath() == false)
                    {
                        return true;
                    }
                }
                return false;
            }
            // All other attack targetings, including slot attacks by friendly casters, accept the
            // slot.
            return true;
        }
        else if (SkillTable.ApplyType == TGEnums.SkillApplyTypes.NA)
        {
            // Skills with no heal or damage that target characters need a living character that is
            // not reserved to die; other targetings accept the slot.
            if (SkillTable.Targetting.Target == TGEnums.TargettingDests.Char)
            {
                if (SlotObj.LinkedCharacter == null || SlotObj.LinkedCharacter.IsDeath() == true || SlotObj.LinkedCharacter.IsReservationDeath() == true)
                {
                    return false;
                }
            }
            return true;
        }

        // ApplyTypes not handled above accept every slot that passed the summon check.
        return true;
    }

    /// <summary>
    /// Rebuilds AvailableSlots from the current battle state, depending on whether the skill aims
    /// at tombs, slots or characters. It must run again after the battle changes and before targets
    /// are set, because OnTargets checks its result.
    /// </summary>
    public void CalcAvailableSlots()
    {
        AvailableSlots.Clear();

        switch (SkillTable.Targetting.Target)
        {
            case TGEnums.TargettingDests.Tomb:
                // On the party side, every corps is scanned for each slot index, so positions come
                // out ordered by slot index first and corps second; with two corps the order is
                // (corps 0, slot 0), (corps 1, slot 0), (corps 0, slot 1), and so on. In raid mode
                // an enemy caster sees only the corps it currently targets.
                bool bCastFriendly = (Caster.IsFriendly == IsCastToFriend());

                for (int i = 0; i < TGGlobal.MaxSlots; i++)
                {
                    TGSlotPosition InPosition;
                    if (bCastFriendly == true)
                    {
                        for (int j = 0; j < TGBattle.Instance.m_allies.Count; j++)
                        {
                            if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
                            {
                                if (Caster.IsFriendly == false && Caster.TargetCorpsNum != j)
                                {
                                    continue;
                                }
                            }

                            InPosition = TGBattleSlotManager.Instance.GetSlotByIndex((TGSlotPosition.BattleLocation)j, i);
                            if (IsEnable(InPosition) == false)
                            {
                                continue;
                            }
                            AvailableSlots.Add(InPosition);
                        }
                    }
                    else
                    {
                        InPosition = TGBattleSlotManager.Instance.GetSlotByIndex(TGSlotPosition.BattleLocation.Enemy, i);
                        if (IsEnable(InPosition) == false)
                        {
                            continue;
                        }
                        AvailableSlots.Add(InPosition);
                    }
                }
                break;

            case TGEnums.TargettingDests.Slot:
                {
                    // Same scan as for tombs, but in raid mode a friendly caster is also limited
                    // to its own corps. When Targetting.isEmpty is set, only slots without a
                    // character are kept; otherwise every slot IsEnable accepts is kept.
                    bCastFriendly = (Caster.IsFriendly == IsCastToFriend());

                    for (int i = 0; i < TGGlobal.MaxSlots; i++)
                    {
                        TGBattleSlot SlotObj = null;

                        TGSlotPosition InPosition;
                        if (bCastFriendly == true)
                        {
                            for (int j = 0; j < TGBattle.Instance.m_allies.Count; j++)
                            {
                                if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
                                {
                                    if (Caster.IsFriendly == false && Caster.TargetCorpsNum != j)
                                    {
                                        continue;
                                    }

                                    if (Caster.IsFriendly == true && Caster.CorpsNum != j)
                                        continue;
                                }
                                InPosition = TGBattleSlotManager.Instance.GetSlotByIndex((TGSlotPosition.BattleLocation)j, i);
                                SlotObj = TGBattleSlotManager.Instance.GetSlot(InPosition);
                                if (IsEnable(InPosition) == false)
                                {
                                    continue;
                                }

                                if (SkillTable.Targetting.isCanCastSummon == false)
                                {
                                    // IsEnable has already returned true here. Empty slots have
                                    // no character, so they are not treated as summons.
                                    if (SlotObj.LinkedCharacter != null && SlotObj.LinkedCharacter.CharacterType == TGBattleCharacter.CharacterTypeEnum.SUMMON)
                                    {
                                        continue;
                                    }
                                }

                                if (SkillTable.Targetting.isEmpty == false)
                                {
                                    AvailableSlots.Add(InPosition);
                                }
                                else
                                {
                                    if (SkillTable.Targetting.isEmpty == true && SlotObj.LinkedCharacter == null)
                                    {
                                        AvailableSlots.Add(InPosition);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The enemy side is a single location, so only the slot index varies.
                            // No separate summon check is done here; only IsEnable's check
                            // applies.
                            InPosition = TGBattleSlotManager.Instance.GetSlotByIndex(TGSlotPosition.BattleLocation.Enemy, i);
                            SlotObj = TGBattleSlotManager.Instance.GetSlot(InPosition);
                            if (IsEnable(InPosition) == false)
                            {
                                continue;
                            }

                            if (SkillTable.Targetting.isEmpty == false)
                            {
                                AvailableSlots.Add(InPosition);
                            }
                            else
                            {
                                if (SkillTable.Targetting.isEmpty == true && SlotObj.LinkedCharacter == null)
                                {
                                    AvailableSlots.Add(InPosition);
                                }
                            }
                        }
                    }
                    break;
                }
            case TGEnums.TargettingDests.Char:
                {
                    // Character targeting starts from the caster's current target corps.
                    TargetCorpsNum = Caster.TargetCorpsNum;

                    if (TGRaid.raidInstance != null)
                    {
                        // In a raid, an enemy caster other than the boss follows the boss's target
                        // corps while the boss's current phase uses the NORMAL value of
                        // JALRIRIO_AGGRO_TYPE.
                        if (TGRaid.raidInstance.RaidBoss != null
                            && Caster != TGRaid.raidInstance.RaidBoss
                            && Caster.IsFriendly == false
                            && (JALRIRIO_AGGRO_TYPE)TGRaid.raidInstance.RaidBoss.BossAdj.Phases[TGRaid.raidInstance.CurrentPhase].NormalAggroType == JALRIRIO_AGGRO_TYPE.NORMAL)
                        {
                            Caster.SetTargetCoprsNum(TGRaid.raidInstance.RaidBoss.TargetCorpsNum, true);
                        }
                    }

                    if (SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Self)
                    {
                        AvailableSlots.Add(Caster.SlotPosition);
                    }
                    else if (SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.NormAndSelf)
                    {
                        // Takes the teammates IsEnable accepts, except the caster. The caster is
                        // added only as a fallback when no other teammate qualifies, so a lone
                        // survivor targets itself.
                        foreach (KeyValuePair<TGSlotPosition, TGBattleCharacter> Pair in GetTargetTeamList())
                        {
                            if (IsEnable(Pair.Key) == false)
                            {
                                continue;
                            }
                            if (Pair.Value == Caster)
                            {
                                continue;
                            }
                            AvailableSlots.Add(Pair.Key);
                        }

                        if (AvailableSlots.Count == 0)
                        {
                            AvailableSlots.Add(Caster.SlotPosition);
                        }
                    }
                    else if (IsCastToFriend())
                    {
                        // Ally-faction skills take every slot of the target team that IsEnable
                        // accepts, including the caster's own slot.
                        foreach (KeyValuePair<TGSlotPosition, TGBattleCharacter> Pair in GetTargetTeamList())
                        {
                            if (IsEnable(Pair.Key) == false)
                            {
                                continue;
                            }

                            AvailableSlots.Add(Pair.Key);
                        }
                    }
                    else if (Caster.GetContEffectByType(TGEnums.ContEffTypes.Chaos) != null)
                    {
                        // A caster under Chaos aims its foe-faction skill at its own side.
                        // GetFriendlyTeamList gives that side (a random eligible corps for a
                        // friendly caster in a raid), and the caster itself is skipped.
                        foreach (KeyValuePair<TGSlotPosition, TGBattleCharacter> Pair in GetFriendlyTeamList())
                        {
                            if (IsEnable(Pair.Key) == false)
                            {
                                continue;
                            }

                            if (Pair.Value == Caster)
                            {
                                continue;
                            }

                            AvailableSlots.Add(Pair.Key);
                        }
                    }
                    else
                    {
                        // Finds the smallest range from the caster to any living target, capped at
                        // 3, then keeps targets whose range exceeds that minimum by less than
                        // Targetting.Range. With living targets at ranges 1, 2 and 3 and Range 1,
                        // only the range-1 targets stay (1 - 1 = 0 < 1); with Range 2 the range-2
                        // targets join (2 - 1 = 1 < 2). If every target is at range 4, the minimum
                        // stays 3, and Range 2 still admits them (4 - 3 = 1 < 2).
                        int nMinRange = 3;
                        foreach (KeyValuePair<TGSlotPosition, TGBattleCharacter> Pair in GetTargetTeamList())
                        {
                            if (Pair.Value.IsDeath() == true || Pair.Value.IsReservationDeath() == true)
                                continue;

                            if (nMinRange > Pair.Value.GetRange(Caster.SlotPosition))
                                nMinRange = Pair.Value.GetRange(Caster.SlotPosition);
                        }

                        List<TGSlotPosition> TauntPositions = new List<TGSlotPosition>();
                        foreach (KeyValuePair<TGSlotPosition, TGBattleCharacter> Pair in GetTargetTeamList())
                        {
                            if (IsEnable(Pair.Key) == false)
                            {
                                continue;
                            }

                            if (Pair.Value.GetRange(Caster.SlotPosition) - nMinRange < SkillTable.Targetting.Range)
                            {
                                AvailableSlots.Add(Pair.Key);
                                if (TGBattleSlotManager.Instance.GetSlot(AvailableSlots[AvailableSlots.Count - 1]).LinkedCharacter != null &&
                                   TGBattleSlotManager.Instance.GetSlot(AvailableSlots[AvailableSlots.Count - 1]).LinkedCharacter.GetContEffectByType(TGEnums.ContEffTypes.Taunt) != null)
                                {
                                    TauntPositions.Add(Pair.Key);
                                }
                            }
                        }
                        // If any kept target has Taunt, only the taunting targets remain and the
                        // others in range are dropped.
                        if (TauntPositions.Count > 0)
                        {
                            AvailableSlots.Clear();
                            foreach (TGSlotPosition pos in TauntPositions)
                            {
                                AvailableSlots.Add(pos);
                            }
                        }
                    }
                    break;
                }

            default:
                break;
        }
    }

    public void RemoveAvailableTarget(TGBattleCharacter InCharacter)
    {
        CalcAvailableSlots();
    }

    public bool IsCastToFriend()
    {
        // Only the Ally faction counts as friendly. Every other faction returns false, which the
        // targeting code reads as aiming at the caster's opponents.
        if (SkillTable.Targetting.Faction == TGEnums.TargettingFactions.Ally)
        {
            return true;
        }
        return false;
    }

    public virtual void Init()
    {
        // Only MP and ShadowStrike skills whose caster has a loaded resource gather animation
        // timing; every skill leaves Init with no cooldown.
        if (SkillTable.SkillType == TGEnums.SkillTypes.MP ||
            SkillTable.SkillType == TGEnums.SkillTypes.ShadowStrike)
        {
            if (Caster.CharResource != null)
            {
                TGLogHandler.DebugLog(Caster.CharacterTable.NameSID + "'s " + SkillTable.NameSID, TGLog.LogType.Anim);
                Caster.CharResource.GatherAnimTimingInfosForSkill(this, AnimationName);
            }
        }

        RemainTurn = 0;
    }

    public bool IsMeleeSkill()
    {
        // Melee is decided by the skill type alone. ApplyAttackPerTarget uses it to pick melee hit
        // effects and to decide whether the target may counter; IsUsable applies the same TGUtil
        // test under Entangle.
        return TGUtil.IsMeleeAttack(SkillTable.SkillType);
    }

    /// <summary>
    /// Plays a generic hit effect chosen by element and melee flag, instead of by effect index,
    /// parented to InParent at local offset InOffset. In raid mode, when a target is given, the
    /// effect is skipped and null returned if the same slot played one less than a second earlier:
    /// a play at 10.0 s blocks requests until 11.0 s, and a request at 11.2 s plays and records
    /// 11.2. Callers must handle a null result.
    /// </summary>
    public GameObject PlaySkillEffect(Transform InParent, Vector3 InOffset, TGEnums.AttrTypes InAttr, bool IsMelee, int InGrade,TGBattleCharacter targetCharacter = null)
    {
        if (TGBattle.Instance && TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
        {
            if (targetCharacter != null)
            {
                // realtimeSinceStartup is not affected by Time.timeScale, so the throttle counts
                // real time even when the battle is slowed or paused.
                float playTimeNow = Time.realtimeSinceStartup;
                if (LastEffectPlayTime.ContainsKey(targetCharacter.SlotPosition) == true)
                {
                    if (playTimeNow - LastEffectPlayTime[targetCharacter.SlotPosition] < 1f)
                    {
                        return null;
                    }
                    else
                    {
                        LastEffectPlayTime[targetCharacter.SlotPosition] = playTimeNow;
                    }
                }
                else
                {
                    LastEffectPlayTime.Add(targetCharacter.SlotPosition, playTimeNow);
                }
            }
        }

        string hitEffectName = "";

        // Each element has a ranged and a melee variant of the hit effect; the ranged one is used
        // whenever IsMelee is false.
        switch (InAttr)
        {
            case TGEnums.AttrTypes.Aqua:
                if (IsMelee == false)
                {
                    hitEffectName = "Hits/Basic_Hit/Hit_A_P_03";
                }
                else
                {
                    hitEffectName = "Hits/Basic_Hit/Hit_A_03";
                }
                break;
            case TGEnums.AttrTypes.Dark:
                if (IsMelee == false)
                {
                    hitEffectName = "Hits/Basic_Hit/Hit_D_P_03";
                }
                else
                {
                    hitEffectName = "Hits/Basic_Hit/Hit_D_03";
                }
                break;
            case TGEnums.AttrTypes.Earth:
                if (IsMelee == false)
                {
                    hitEffectName = "Hits/Basic_Hit/Hit_E_P_03";
                }
                else
                {
                    hitEffectName = "Hits/Basic_Hit/Hit_E_03";
                }
                break;
            case TGEnums.AttrTypes.Fire:
                if (IsMelee == false)
                {
                    hitEffectName = "Hits/Basic_Hit/Hit_F_P_03";
                }
                else
                {
                    hitEffectName = "Hits/Basic_Hit/Hit_F_03";
                }
                break;
            case TGEnums.AttrTypes.Light:
                if (IsMelee == false)
                {
                    hitEffectName = "Hits/Basic_Hit/Hit_L_P_03";
                }
                else
                {
                    hitEffectName = "Hits/Basic_Hit/Hit_L_03";
                }
                break;
        }

        GameObject effectObj = TGBattleEffectHelper.Instance.LoadEffect(hitEffectName, (IsUltiSkill || IsUseExMovie), false);

        if (effectObj != null)
        {
            effectObj.transform.parent = InParent;
            effectObj.transform.localRotation = Quaternion.identity;
            effectObj.transform.localPosition = InOffset;

            //	Reverse effect rotation if caster is enemy
            bool bCastFriendly = (Caster.IsFriendly == IsCastToFriend());
            // The 180 degree turn applies whenever bCastFriendly is false, meaning the targets
            // stand on the enemy side; for a friendly caster that means a foe-faction skill.
            if (bCastFriendly == false)
            {
                effectObj.transform.localRotation = Quaternion.Euler(0, 180, 0);
            }
        }

        return effectObj;
    }

    /// <summary>
    /// Uses the same placement and raid throttle as the element version, but loads the effect from
    /// the effects table by index and lets that row's OtherSideMethod decide the facing. The row is
    /// looked up after loading, so InEffectIndex must exist in TGEffectsTable whenever an effect
    /// object was loaded.
    /// </summary>
    protected GameObject PlaySkillEffect(Transform InParent, Vector3 InOffset, int InEffectIndex, bool IsLocalOffset = false,TGBattleCharacter targetCharacter = null)
    {
        if (TGBattle.Instance && TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
        {
            if (targetCharacter != null)
            {
                float playTimeNow = Time.realtimeSinceStartup;
                if(LastEffectPlayTime.ContainsKey(targetCharacter.SlotPosition) == true)
                {
                    if (playTimeNow - LastEffectPlayTime[targetCharacter.SlotPosition] < 1f)
                    {
                        return null;
                    }
                    else
                    {
                        LastEffectPlayTime[targetCharacter.SlotPosition] = playTimeNow;
                    }
                }
                else
                {
                    LastEffectPlayTime.Add(targetCharacter.SlotPosition, playTimeNow);
                }
            }
        }

        GameObject effectObj = TGBattleEffectHelper.Instance.LoadEffect(InEffectIndex, (IsUltiSkill || IsUseExMovie), false);

        if (effectObj != null)
        {
            effectObj.transform.parent = InParent;
            effectObj.transform.localRotation = Quaternion.identity;
            effectObj.transform.localPosition = InOffset;

            //	Reverse effect rotation if caster is enemy
            bool bCastFriendly = (Caster.IsFriendly == IsCastToFriend());

            TGEffectsTable.Effect inEffect = TGEffectsTable.Instance.GetEffect(InEffectIndex);
            // Rotation applies only to a friendly caster aiming at the enemy side, and turns the
            // effect according to the caster's corps: corps 0 gives 180 degrees, 1 gives 270, 2
            // gives 90, and any other corps 0.
            if (inEffect.OtherSideMethod == TGEnums.EffectOtherSideMethods.Rotation)
            {
                if (bCastFriendly == false && Caster.IsFriendly == true)
                {
                    if (Caster.CorpsNum == 2)
                    {
                        effectObj.transform.localRotation = Quaternion.Euler(0, 90, 0);
                    }
                    else if (Caster.CorpsNum == 1)
                    {
                        effectObj.transform.localRotation = Quaternion.Euler(0, 270, 0);
                    }
                    else if (Caster.CorpsNum == 0)
                    {
                        effectObj.transform.localRotation = Quaternion.Euler(0, 180, 0);
                    }
                    else
                    {
                        effectObj.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    }
                }
            }

            // RotationByPot applies only in a raid and only to enemy casters. It turns by
            // TGRaidManager.Instance.RaidRoomSlotIdx: 0 gives 0 degrees, 1 gives 90, 2 gives 270
            // and 3 gives 180; any other index keeps the identity rotation set above.
            if (TGRaidManager.Instance && TGRaid.raidInstance)
            {
                if(inEffect.OtherSideMethod == TGEnums.EffectOtherSideMethods.RotationByPot && Caster.IsFriendly == false )
                { 
                    if( TGRaidManager.Instance.RaidRoomSlotIdx == 0)
                    {
                        effectObj.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    }
                    else if( TGRaidManager.Instance.RaidRoomSlotIdx == 1)
                    {
                        effectObj.transform.localRotation = Quaternion.Euler(0, 90, 0);
                    }
                    else if( TGRaidManager.Instance.RaidRoomSlotIdx == 2)
                    {
                        effectObj.transform.localRotation = Quaternion.Euler(0, 270, 0);
                    }
                    else if( TGRaidManager.Instance.RaidRoomSlotIdx == 3)
                    {
                        effectObj.transform.localRotation = Quaternion.Euler(0, 180, 0);
                    }
                }
            }
        }

        return effectObj;
    }

    public void ProcessTime()
    {
    }


    public Dictionary<TGSlotPosition, TGBattleCharacter> GetTargetEnableList()
    {
        // Builds a new dictionary of living targets, skipping characters that are dead or reserved
        // to die. Chaos swaps the side first, so a friendly caster's ally skill reads the enemy
        // list. On the party side, RaidEntireness gathers every existing corps below
        // TGGlobal.RaidCorpsCount, while every other type reads only corps TargetCorpsNum.
        // IsEnable uses the result to see whether a whole-side heal has anyone to heal.
        Dictionary<TGSlotPosition, TGBattleCharacter> TargetList = new Dictionary<TGSlotPosition, TGBattleCharacter>();
        bool bCastFriendly = (Caster.IsFriendly == IsCastToFriend());

        if (Caster.GetContEffectByType(TGEnums.ContEffTypes.Chaos) != null)
        {
            bCastFriendly = !bCastFriendly;
        }

        if (bCastFriendly == false)
        {
            foreach (TGBattleCharacter Target in TGBattle.Instance.m_enemies.Values)
            {
                if (Target.IsReservationDeath() == true || Target.IsDeath() == true)
                {
                    continue;
                }
                TargetList.Add(Target.SlotPosition, Target);
            }
        }
        else
        {
            if (SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.RaidEntireness)
            {
                for( int i = 0; i < TGGlobal.RaidCorpsCount;i  ++)
                {
                    if (TGBattle.Instance.m_allies.Count > i)
                    {
                        foreach (TGBattleCharacter Target in TGBattle.Instance.m_allies[i].Values)
                        {
                            if (Target.IsReservationDeath() == true || Target.IsDeath() == true)
                            {
                                continue;
                            }
                            TargetList.Add(Target.SlotPosition, Target);
                        }
                    }
                }

            }
            else
            {
                foreach (TGBattleCharacter Target in TGBattle.Instance.m_allies[TargetCorpsNum].Values)
                {
                    if (Target.IsReservationDeath() == true || Target.IsDeath() == true)
                    {
                        continue;
                    }
                    TargetList.Add(Target.SlotPosition, Target);
                }
            }

        }
        return TargetList;
    }

    public Dictionary<TGSlotPosition, TGBattleCharacter> GetTargetTeamList()
    {
        // Returns the battle's own dictionaries rather than copies, dead characters included, so
        // callers filter with IsEnable or IsDeath themselves. The enemy side gives m_enemies, a
        // friendly caster aiming at allies gets its own corps, and an enemy caster aiming at the
        // party gets corps TargetCorpsNum.
        bool bCastFriendly = (Caster.IsFriendly == IsCastToFriend());

        if (bCastFriendly == false)
        {
            return TGBattle.Instance.m_enemies;
        }
        else
        {
            if (Caster.IsFriendly == true)
            {
                return TGBattle.Instance.m_allies[Caster.CorpsNum];
            }
            else
            {
                Dictionary<TGSlotPosition, TGBattleCharacter> RaidTarget = TGBattle.Instance.m_allies[TargetCorpsNum];

                // If that corps is empty, the enemy caster is moved to the first corps below
                // TGGlobal.RaidCorpsCount that still has characters: SetTargetCoprsNum and
                // LateUpdate update the caster, and TargetCorpsNum follows. If every corps is
                // empty, the empty dictionary is returned.
                if (RaidTarget.Count == 0)
                {
                    for (int i = 0; i < TGGlobal.RaidCorpsCount; i++)
                    {
                        if (TGBattle.Instance.m_allies.Count > i)
                        {
                            if (TGBattle.Instance.m_allies[i].Count > 0)
                            {
                                Caster.SetTargetCoprsNum(i, true);
                                Caster.LateUpdate();
                                TargetCorpsNum = i;
                                RaidTarget = TGBattle.Instance.m_allies[TargetCorpsNum];
                                break;
                            }
                        }
                    }
                }

                return RaidTarget;
            }
        }
    }

    public Dictionary<TGSlotPosition, TGBattleCharacter> GetFriendlyTeamList()
    {
        // Returns the caster's own side, which is used when Chaos turns a caster against its
        // allies. Enemies get m_enemies, and a friendly caster outside a raid gets its own corps.
        if (Caster.IsFriendly == false)
        {
            return TGBattle.Instance.m_enemies;
        }
        else
        {
            if (TGRaid.raidInstance != null)
            {
                // In a raid, the corps for which IsAllyPartyReservedDisabled is false are
                // collected, and one of them is picked at random with equal odds. With no such
                // corps, the caster's own corps is used.
                List<int> ReserveDisableList = new List<int>();
                for (int i = 0; i < TGGlobal.RaidCorpsCount; i++)
                {
                    if (TGBattle.Instance.IsAllyPartyReservedDisabled(i) == false)
                    {
                        ReserveDisableList.Add(i);
                    }
                }

                if (ReserveDisableList.Count <= 0)
                    return TGBattle.Instance.m_allies[Caster.CorpsNum];

                int RandomIdx = UnityEngine.Random.Range(0, ReserveDisableList.Count);
                return TGBattle.Instance.m_allies[ReserveDisableList[RandomIdx]];
            }
            else
            {
                return TGBattle.Instance.m_allies[Caster.CorpsNum];
            }
        }
    }

    //Return True IF skill could casting. If not returns False
    public bool IsUsable()
    {
        // Returns at the first failing check, in this order: passive skill, forced disable, no
        // available slots, remaining cooldown, master helper skill already used, Entangle against
        // a melee type, a caster that cannot act, and Silence. CalcAvailableSlots refreshes
        // AvailableSlots even when a later check fails.
        if (SkillTable.CastType == TGEnums.SkillCastTypes.Passive)
        {
            return false;
        }

        if(NeedForceDisable == true)
        {
            return false;
        }

        CalcAvailableSlots();
        if (AvailableSlots.Count <= 0)
        {
            return false;
        }

        if (RemainTurn > 0)
        {
            return false;
        }

        if (TGBattle.Instance.MasterCharacter != null && TGBattle.Instance.MasterCharacter.Skills.Contains(this) == true && IsUsedHelp == true)
        {
            return false;
        }

        if (Caster.GetContEffectIndexByType(TGEnums.ContEffTypes.Entangle) != -1 && TGUtil.IsMeleeAttack(SkillTable.SkillType) == true)
        {
            return false;
        }

        if (Caster.IsCanAct() == false)
        {
            return false;
        }

        // Under Silence only the caster's first skill stays usable, so the caster must own at
        // least one skill.
        if (Caster.GetContEffectIndexByType(TGEnums.ContEffTypes.Silence) != -1 && Caster.Skills[0] != this)
        {
            return false;
        }

        return true;
    }

    public void Used()
    {
        // Outside raid mode, a skill of the master character is a one-time helper: it is flagged
        // as used, gets no cooldown and keeps TargetList. MasterCharacter is read without a null
        // check here, so it must exist in every non-raid battle. Every other skill starts its
        // cooldown at SkillTable.Turn, which also refreshes the ultimate-skill UI through the
        // property, and its picked targets are cleared.
        if (TGBattle.Instance.BattleMode != TGBattle.BattleModeEnum.BM_RAID)
        {
            if (TGBattle.Instance.MasterCharacter.Skills.Contains(this) == true)
            {
                IsUsedHelp = true;
                return;
            }
        }

        RemainTurn = SkillTable.Turn;
        TargetList.Clear();
    }

    public List<TGSlotPosition> GetAvailableSlots()
    {
        return AvailableSlots;
    }

    //	This is not special i.e. not ult and stalwart skills
    public bool IsNormalAttack()
    {
        // A boss whose tile covers the whole side never counts as a normal attacker; otherwise
        // every skill that is not ultimate does.
        if (Caster.BossAdj != null)
        {
            if (Caster.BossAdj.Tile == TGEnums.BossTileTypes.Entireness)
            {
                return false;
            }
        }
        if (IsUltiSkill == false)
        {
            return true;
        }

        return false;
    }

    private bool IsTargetable(TGSlotPosition InPosition)
    {
        // True only for an existing slot whose linked character is not reserved to die.
        if (TGBattleSlotManager.Instance.GetSlot(InPosition) != null
            && TGBattleSlotManager.Instance.GetSlot(InPosition).LinkedCharacter != null
            && TGBattleSlotManager.Instance.GetSlot(InPosition).LinkedCharacter.IsReservationDeath() == false)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Makes a weighted random pick among AvailableSlots based on the target's line: first line
    /// weighs 1, second 0.5, third 0.25, and empty slots or characters on none of these lines weigh
    /// 0. With one target on each line the total is 1.75; a roll of 1.2 passes the running sum 1.0
    /// and stops at 1.5, choosing the second-line target. A reserved target for the caster's corps
    /// overrides the roll if it is currently available.
    /// </summary>
    private void SetTargetForAttack()
    {
        TGSlotPosition SelectedTarget = AvailableSlots[0];
        float fWeight = 0f;
        float[] fWeights = new float[AvailableSlots.Count];

        for (int i = 0; i < AvailableSlots.Count; i++)
        {
            TGBattleCharacter Target = TGBattleSlotManager.Instance.GetSlot(AvailableSlots[i]).LinkedCharacter;
            if (Target == null)
                continue;
            if (Target.IsFirstLine == true)
            {
                fWeights[i] += 1f;
            }
            else if (Target.IsSecondLine == true)
            {
                fWeights[i] += 0.5f;
            }
            else if (Target.IsThirdLine == true)
            {
                fWeights[i] += 0.25f;
            }
            fWeight += fWeights[i];
        }

        // Random.Range with float bounds can return either bound. A roll of 0 stops at the first
        // occupied slot even if its weight is 0, so when every weight is 0 the first occupied slot
        // is picked; with no occupied slot, AvailableSlots[0] stays selected.
        float fRand = Random.Range(0f, fWeight);
        float fTemp = 0f;
        for (int i = 0; i < AvailableSlots.Count; i++)
        {
            TGBattleCharacter Target = TGBattleSlotManager.Instance.GetSlot(AvailableSlots[i]).LinkedCharacter;
            if (Target == null)
            {
                continue;
            }
            fTemp += fWeights[i];
            if (fRand <= fTemp)
            {
                SelectedTarget = AvailableSlots[i];
                break;
            }
        }
		
        if (TGBattle.Instance.GetReservedTarget(Caster.CorpsNum) != null)
        {
            if (AvailableSlots.Contains(TGBattle.Instance.GetReservedTarget(Caster.CorpsNum).SlotPosition))
            {
                SelectedTarget = TGBattle.Instance.GetReservedTarget(Caster.CorpsNum).SlotPosition;
            }
        }
        OnTarget(SelectedTarget);
    }

    /// <summary>
    /// Repeats ten times: picks a random element and moves it to the end, shifting the elements
    /// after it one place left, so length and contents never change. For example, [A,B,C,D] with
    /// index 1 becomes [A,C,D,B]. It needs a non-empty list; both callers pass a copy of
    /// AvailableSlots after AutoTarget has checked that it is not empty.
    /// </summary>
    void Shuffle(ref List<TGSlotPosition> InList)
    {
        for(int i = 0;i < 10; i ++)
        {
            int randomIdx = Random.Range(0, InList.Count);
            TGSlotPosition temp = InList[randomIdx];
            for (int k = randomIdx + 1; k < InList.Count; k++)
            {
                InList[k - 1] = InList[k];
            }
            InList.RemoveAt(InList.Count - 1);
            InList.Add(temp);
        }
    }

    private void SetTargetForNA()
    {
        // Works on a shuffled copy, so AvailableSlots is left untouched. Characters that lack the
        // category of the skill's continuing effect sort first, because false compares below true;
        // ties go by range from a default TGSlotPosition, nearest first. List.Sort is not stable,
        // so the shuffle varies which of the equally ranked slots come first. The list is then cut
        // to TargettingCount; Norm targeting takes all of it, other types only the first.
        List<TGSlotPosition> SelectedTargets = new List<TGSlotPosition>(AvailableSlots);
        Shuffle(ref SelectedTargets);

        TGConteffectsTable.ContEff ContEffect = TGConteffectsTable.Instance.GetContEff(SkillTable.ContEffect.Index);
        SelectedTargets.Sort(
            delegate(TGSlotPosition s1, TGSlotPosition s2)
            {
                // If the effect row is missing or either slot is empty, only the range decides the
                // order.
                if (ContEffect != null)
                {
                    TGBattleCharacter c1 = TGBattleSlotManager.Instance.GetSlot(s1).LinkedCharacter;
                    TGBattleCharacter c2 = TGBattleSlotManager.Instance.GetSlot(s2).LinkedCharacter;
                    if (c1 != null && c2 != null)
                    {
                        bool isCast1 = c1.HasContEffectCategory(ContEffect.Category);
                        bool isCast2 = c2.HasContEffectCategory(ContEffect.Category);

                        if (isCast1 != isCast2)
                        {
                            return isCast1.CompareTo(isCast2);
                        }
                    }
                }
                return s1.GetRange(new TGSlotPosition()).CompareTo(s2.GetRange(new TGSlotPosition()));
            }
        );

        if (SkillTable.Targetting.TargettingCount < SelectedTargets.Count)
        {
            SelectedTargets.RemoveRange(SkillTable.Targetting.TargettingCount, SelectedTargets.Count - SkillTable.Targetting.TargettingCount);
        }

        if (SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Norm)
        {
            OnTargets(SelectedTargets.ToArray());
        }
        else
        {
            OnTarget(SelectedTargets[0]);
        }
    }

    /// <summary>
    /// Orders candidates by missing HP measured against ReservedHP, so heals and damage already
    /// calculated count. Character A with MAXHP 1000 and ReservedHP 400 misses 600; B with MAXHP
    /// 800 and ReservedHP 700 misses 100; v2.CompareTo(v1) puts A first. A pair involving an empty
    /// slot compares as equal. The list is then cut to TargettingCount; Norm targeting uses all of
    /// it, other types only the most injured.
    /// </summary>
    private void SetTargetForHeal()
    {
        // select a heal target
        List<TGSlotPosition> SelectedTargets = new List<TGSlotPosition>(AvailableSlots);
        Shuffle(ref SelectedTargets);
        TGConteffectsTable.ContEff ContEffect = TGConteffectsTable.Instance.GetContEff(SkillTable.ContEffect.Index);

        // list refers to the same object as SelectedTargets, so sorting list also sorts
        // SelectedTargets.
        List<TGSlotPosition> list = SelectedTargets;
        if (HealTargetComparison == null)
        HealTargetComparison = 
            delegate(TGSlotPosition s1, TGSlotPosition s2)
            {
                TGBattleCharacter c1 = TGBattleSlotManager.Instance.GetSlot(s1).LinkedCharacter;
                TGBattleCharacter c2 = TGBattleSlotManager.Instance.GetSlot(s2).LinkedCharacter;
                if (c1 == null || c2 == null)
                {
                    return 0;
                }

                int v1 = c1.MAXHP - c1.ReservedHP;
                int v2 = c2.MAXHP - c2.ReservedHP;
                return v2.CompareTo(v1);
            }
        ;
        list.Sort(HealTargetComparison
        );

        if (SkillTable.Targetting.TargettingCount < SelectedTargets.Count)
        {
            SelectedTargets.RemoveRange(SkillTable.Targetting.TargettingCount, SelectedTargets.Count - SkillTable.Targetting.TargettingCount);
        }

        if (SkillTable.Targetting.Type == TGEnums.TargettingApplyTypes.Norm)
        {
            OnTargets(SelectedTargets.ToArray());
        }
        else
        {
            OnTarget(SelectedTargets[0]);
        }
    }

    private void SetTargetForRebirth()
    {
        // find the character died
        int randomNumb = Random.Range(0, AvailableSlots.Count);
        OnTarget(AvailableSlots[randomNumb]);
    }

    //	CPU brain
    //	Select appropriate skill target
    public IEnumerator AutoTarget()
    {
        // Computer-side target choice. It recalculates the slots, stops quietly when there are
        // none, and otherwise dispatches by ApplyType: Ally-faction NA skills use SetTargetForNA,
        // other NA skills and attacks use the weighted attack pick, and other ApplyTypes set no
        // target. The coroutine finishes in its first step.
        CalcAvailableSlots();
        if (AvailableSlots.Count <= 0)
        {
            yield break;
        }

        switch (SkillTable.ApplyType)
        {
            case TGEnums.SkillApplyTypes.Attack:
                SetTargetForAttack();
                break;
            case TGEnums.SkillApplyTypes.Heal:
                SetTargetForHeal();
                break;
            case TGEnums.SkillApplyTypes.NA:
                {
                    if (SkillTable.Targetting.Faction == TGEnums.TargettingFactions.Ally)
                    {
                        SetTargetForNA();
                    }
                    else
                    {
                        SetTargetForAttack();
                    }
                    break;
                }
            case TGEnums.SkillApplyTypes.Rebirth:
                SetTargetForRebirth();
                break;
        }
        yield break;
    }

    public IEnumerator ChooseTarget(TGSlotPosition.BattleLocation InTargetLoc)
    {
        // Player-side selection. It clears earlier picks, refreshes AvailableSlots and then waits
        // frame by frame until SkillCanceled becomes true from outside or TGBattle.Instance.IsPlay
        // is true; a summon caster ends the wait at once. SkillCanceled is reset first so that a
        // value left over from an earlier use does not end the wait immediately.
        TargetList.Clear();
        CalcAvailableSlots();
        // clear the flag
        // wait for select done
        SkillCanceled = false;
        while (SkillCanceled == false)
        {
            if (TGBattle.Instance.IsPlay == true || Caster.CharacterType == TGBattleCharacter.CharacterTypeEnum.SUMMON) break;
            yield return TGUtil.WaitForEndOfFrame;
        }

        yield break;
    }

    public bool IsTargetList(TGSlotPosition InSlotIndex)
    {
        // Linear search of TargetList using TGSlotPosition.Equals.
        for (int i = 0; i < TargetList.Count; i++)
        {
            if (TargetList[i].Equals(InSlotIndex))
            {
                return true;
            }
        }
        return false;
    }

    //	Use this at first time to know the selected slot index
    public virtual void OnTarget(TGSlotPosition InSlotIdx)
    {
        // Wraps the single slot in a one-element array, so both entry points go through the checks
        // in OnTargets; a subclass that overrides OnTargets also changes this path.
        TGSlotPosition[] targets = new TGSlotPosition[1];
        targets[0] = InSlotIdx;
        OnTargets(targets);
    }

    public virtual void OnTargets(TGSlotPosition[] InSlotIdx)
    {
        // Requests are ignored while the skill is already running. Acceptance is all-or-nothing:
        // if any slot is missing from AvailableSlots, nothing is set, so slots calculated before
        // the battle changed can reject the whole choice.
        if (IsSkillOn == true)
        {
            return;
        }

        for (int i = 0; i < InSlotIdx.Length; i++)
        {
            if (AvailableSlots.Contains(InSlotIdx[i]) == false)
            {
                return;
            }
        }

        SetTargets(InSlotIdx);
    }

    protected void CalculateSkillPerTarget(TGSlotPosition InTargetPosition)
    {
        // First half of a hit. Only Heal and Attack compute anything here (reserved HP and stored
        // damage); Rebirth and NA have nothing to precompute. ApplySkillPerTarget is the matching
        // second half.
        switch (SkillTable.ApplyType)
        {
            case TGEnums.SkillApplyTypes.Heal:
                CalculateHealPerTarget(InTargetPosition);
                break;
            case TGEnums.SkillApplyTypes.Attack:
                CalculateAttackPerTarget(InTargetPosition);
                break;
            case TGEnums.SkillApplyTypes.Rebirth:
                break;
            case TGEnums.SkillApplyTypes.NA:
                break;
        }
    }

    protected void ApplySkillPerTarget(TGSlotPosition InTargetPosition, bool InIsFinal)
    {
        // Second half of a hit, skipped entirely when TGBattle.Instance.NeedControlBattle is
        // false. InIsFinal marks the last application to a target: link and continuing effects are
        // applied only then, while add effects run on every application.
        if (TGBattle.Instance.NeedControlBattle == false)
            return;
        switch (SkillTable.ApplyType)
        {
            case TGEnums.SkillApplyTypes.Heal:
                ApplyHealPerTarget(InTargetPosition, InIsFinal);
                break;
            case TGEnums.SkillApplyTypes.Attack:
                ApplyAttackPerTarget(InTargetPosition, InIsFinal);
                break;
            case TGEnums.SkillApplyTypes.Rebirth:
                ApplyRebirthPerTarget(InTargetPosition, InIsFinal);
                break;
            case TGEnums.SkillApplyTypes.NA:
                ApplyNAPerTarget(InTargetPosition, InIsFinal);
                break;
        }
    }

    private void ApplyLinkEffect(TGSlotPosition InTargetPosition)
    {
        // Acts only for a Transition link effect on a target that has the link's condition
        // category. On a successful roll the condition category is removed and the link's
        // continuing effect is added; after Fail or Resist the condition stays. A ContEffect of -1
        // means there is nothing to add.
        if (SkillTable.LinkEffect == null || SkillTable.LinkEffect.Type != TGEnums.LinkEffectType.Transition)
            return;

        TGBattleCharacter Target = TGBattleSlotManager.Instance.GetSlot(InTargetPosition).LinkedCharacter;
        if (Target == null)
            return;

        if (Target.HasContEffectCategory(SkillTable.LinkEffect.Condition))
        {
            if (SkillTable.LinkEffect.Type == TGEnums.LinkEffectType.Transition)
            {
                if (SkillTable.LinkEffect.ContEffect == -1)
                    return;
                EffectHit Hit = CheckEffectHit(Target, SkillTable.LinkEffect.ContEffect, SkillTable.LinkEffect.prob);
                if (Hit == EffectHit.Success)
                {
                    Target.RemoveContEffectCategory(SkillTable.LinkEffect.Condition);
                    TGContinousEffectManager.Instance.AddContEffect(SkillTable.LinkEffect.ContEffect, Caster, Target);
                }
            }
            if (SkillTable.LinkEffect.Type == TGEnums.LinkEffectType.Add)
            {
                if (SkillTable.LinkEffect.ContEffect == -1)
                    return;
                EffectHit Hit = CheckEffectHit(Target, SkillTable.LinkEffect.ContEffect, SkillTable.LinkEffect.prob);
                if (Hit == EffectHit.Success)
                    TGContinousEffectManager.Instance.AddContEffect(SkillTable.LinkEffect.ContEffect, Caster, Target);
            }
        }
    }

    //----------------------------------------------------------
    private EffectHit CheckEffectHit(TGBattleCharacter InTarget, int InContEffIndex, float InProp)
    {
        // Decides whether a continuing effect lands. Effects whose applying text is Positive
        // always succeed, before any immunity check. A boss immune to everything or to this effect
        // type resists, as does any target with Immune or AllImmune. Otherwise the chance is
        // InProp + (Caster.DAA - InTarget.DAR) / 100: InProp 0.5, DAA 30 and DAR 10 give 0.7, and
        // a roll of 0.65 succeeds. A chance above 1 always succeeds; a chance of 0 or less always
        // fails.
        TGConteffectsTable.ContEff ContEffTable = TGConteffectsTable.Instance.GetContEff(InContEffIndex);
        if (ContEffTable.ApplyingText.Type == TGEnums.ContEffApplyingTextTypes.Positive)
        {
            return EffectHit.Success;
        }
        if (InTarget.BossAdj != null)
        {
            if (InTarget.BossAdj.Immune.ImmuneAll == true)
            {
                return EffectHit.Resist;
            }

            if (InTarget.BossAdj.Immune.Types.Contains(ContEffTable.Type) == true)
            {
                return EffectHit.Resist;
            }
        }
        if (InTarget.GetContEffectByType(TGEnums.ContEffTypes.Immune) != null || InTarget.GetContEffectByType(TGEnums.ContEffTypes.AllImmune) != null)
        {
            return EffectHit.Resist;
        }

        float PrevBase = Random.Range(0f, 1f);

        float randomBase = Random.Range(0f, 1f);
        float probability = InProp + ((Caster.DAA - InTarget.DAR) / 100f);

        if (randomBase < probability)
            return EffectHit.Success;
        return EffectHit.Fail;
    }

    //무조건 적으로 확률 성공[
    private EffectHit CheckEffectHit_Advanced(TGBattleCharacter InTarget, int InContEffIndex, float InProp)
    {
        // A plain roll against InProp: no positive-effect shortcut, no immunity, no DAA or DAR
        // adjustment, and only Success or Fail can come back.
        TGConteffectsTable.ContEff ContEffTable = TGConteffectsTable.Instance.GetContEff(InContEffIndex);
        float randomBase = Random.Range(0f, 1f);
        float probability = InProp;

        if (randomBase < probability)
            return EffectHit.Success;
        return EffectHit.Fail;
    }

    protected void ApplyContEffect(TGSlotPosition InTargetPosition)
    {
        // An index of -1 marks a skill with no continuing effect, and empty slots are skipped.
        // Fail does nothing visible; Resist shows the localized resist text if the target has a
        // UI.
        if (SkillTable.ContEffect.Index == -1)
            return;
        TGBattleCharacter Target = TGBattleSlotManager.Instance.GetSlot(InTargetPosition).LinkedCharacter;
        if (Target == null)
            return;

        EffectHit Hit = CheckEffectHit(Target, SkillTable.ContEffect.Index, SkillTable.ContEffect.prob);
        switch (Hit)
        {
            case EffectHit.Success:
                TGContinousEffectManager.Instance.AddContEffect(SkillTable.ContEffect.Index, Caster, Target);
                break;

            case EffectHit.Resist:
                if (Target.m_CharacterUI != null)
                {
                    Target.m_CharacterUI.PlayBuffUIEffect(Localization.Get("Battle_EffectResist"), TGEnums.ContEffApplyingTextTypes.None);
                }
                break;
        }
    }

    //무조건 적으로 해당 효과 적용
    public void ApplyContEffect_Advanced(TGSlotPosition InTargetPosition)
    {
        // Same flow as ApplyContEffect, but it uses the ContEffect_Advanced entry and the plain
        // roll of CheckEffectHit_Advanced.
        if (SkillTable.ContEffect_Advanced.Index == -1)
            return;
        TGBattleCharacter Target = TGBattleSlotManager.Instance.GetSlot(InTargetPosition).LinkedCharacter;
        if (Target == null)
            return;

        EffectHit Hit = CheckEffectHit_Advanced(Target, SkillTable.ContEffect_Advanced.Index, SkillTable.ContEffect_Advanced.prob);
        switch (Hit)
        {
            case EffectHit.Success:
                TGContinousEffectManager.Instance.AddContEffect(SkillTable.ContEffect_Advanced.Index, Caster, Target);
                break;

            case EffectHit.Resist:
                if (Target.m_CharacterUI != null)
                {
                    Target.m_CharacterUI.PlayBuffUIEffect(Localization.Get("Battle_EffectResist"), TGEnums.ContEffApplyingTextTypes.None);
                }
                break;

        }
    }

    //	for stalwart shoot
    protected bool isCastingSkill(TGEnums.SkillTypes iType)
    {
        // True only for the Cast skill type. The type passed in is tested, not this skill's own
        // type.
        if (iType == TGEnums.SkillTypes.Cast)
            return true;

        return false;
    }

    protected void ApplyBloodSuckingEffect(TGBattleCharacter InTargetCharacter, TGDamageCalculator.DamageInfo InDamageInfo)
    {
        // While the caster has BloodSucking, heals it by a share of the damage dealt, capped at
        // its missing HP: 300 damage with SuckingValue 0.1 heals 30, or only 10 if the caster is
        // 10 below MAXHP. ApplyAttackPerTarget passes the damage after the shield was subtracted.
        // The visual always plays, but the heal number and HP change happen only when
        // NeedControlBattle is true.
        if (Caster.GetContEffectByType(TGEnums.ContEffTypes.BloodSucking) == false)
        {
            return;
        }

        TGContinousEffect SuckingEffect = Caster.GetContEffectByType(TGEnums.ContEffTypes.BloodSucking);

        int SuckingBloodValue = (int)((float)InDamageInfo.damage * SuckingEffect.EffectTable.BloodSucking.SuckingValue);

        if (Caster.HP + SuckingBloodValue > Caster.MAXHP)
        {
            SuckingBloodValue = Caster.MAXHP - Caster.HP;
        }

        //BloodSucking Effect
        PlaySkillEffect(
            TGBattle.Instance.CharacterRoot.transform,
            InTargetCharacter.transform.localPosition + InTargetCharacter.GetBonePosition(TGEffectsTable.Instance.GetEffect(SuckingEffect.EffectTable.Effects.Hit).AttatchingTo),
                SuckingEffect.EffectTable.Effects.Hit);

        if (TGBattle.Instance.NeedControlBattle == false)
            return;

        Caster.CreateHealNumEffect(SuckingBloodValue);
        Caster.SetHP(Caster.HP + SuckingBloodValue, Caster, this, true, false, 0, true, -1, -1,SuckingEffect.EffectTable.Index);
    }

    protected void ApplyAddEffect(TGSlotPosition InTargetPosition, TGDamageCalculator.DamageInfo InDamageInfo)
    {
        // Applies the extra effect to a group of characters after a single roll. A roll above
        // SkillTable.AddEffect.prob skips everything, so prob 0.3 succeeds for rolls from 0 to 0.3
        // inclusive. Nothing happens when NeedControlBattle is false or AddEffect is null.
        if (TGBattle.Instance.NeedControlBattle == false)
            return;

        if (AddEffect == null)
        {
            return;
        }


        float Probility = Random.Range(0f, 1f);
        if (Probility > SkillTable.AddEffect.prob)
        {
            return;
        }

        List<TGBattleCharacter> TargetList = new List<TGBattleCharacter>();

        // AllyEntireness means the caster's own side and FoeEntireness the other side. The party
        // side is always m_allies[Caster.CorpsNum], whichever side the caster is on. Target takes
        // the character in the hit slot, which may be null and is then skipped below.
        switch (SkillTable.AddEffect.Target)
        {
            case TGEnums.AddEffectTarget.AllyEntireness:
                if (Caster.IsFriendly == true)
                {
                    foreach (KeyValuePair<TGSlotPosition, TGBattleCharacter> Pair in TGBattle.Instance.m_allies[Caster.CorpsNum])
                    {
                        TargetList.Add(Pair.Value);
                    }
                }
                else
                {
                    foreach (TGBattleCharacter Target in TGBattle.Instance.m_enemies.Values)
                    {
                        TargetList.Add(Target);
                    }
                }
                break;

            case TGEnums.AddEffectTarget.FoeEntireness:
                if (Caster.IsFriendly == false)
                {
                    foreach (KeyValuePair<TGSlotPosition, TGBattleCharacter> Pair in TGBattle.Instance.m_allies[Caster.CorpsNum])
                    {
                        TargetList.Add(Pair.Value);
                    }
                }
                else
                {
                    foreach (TGBattleCharacter Target in TGBattle.Instance.m_enemies.Values)
                    {
                        TargetList.Add(Target);
                    }
                }
                break;

            case TGEnums.AddEffectTarget.Self:
                TargetList.Add(Caster);
                break;

            case TGEnums.AddEffectTarget.Target:
                TargetList.Add(TGBattleSlotManager.Instance.GetSlot(InTargetPosition).LinkedCharacter);
                break;
        }


        foreach (TGBattleCharacter Target in TargetList)
        {
            if (Target == null)
            {
                continue;
            }


            switch (AddEffect.Type)
            {
                case TGEnums.EffectTypes.SLOW:
                    // Action timing is measured in shares of TGGlobal.GlobalActTime: SLOW adds and
                    // FAST subtracts GlobalActTime times Value, truncated, and the result is
                    // clamped to 0..GlobalActTime. With GlobalActTime 1000 and Value 0.2 the shift
                    // is 200, so 900 slowed becomes 1100 and is clamped to 1000.
                    Target.RemainActionTime += (int)(TGGlobal.GlobalActTime * AddEffect.Value);
                    Target.RemainActionTime = Mathf.Clamp(Target.RemainActionTime, 0, TGGlobal.GlobalActTime);
                    break;
                case TGEnums.EffectTypes.FAST:
                    Target.RemainActionTime -= (int)(TGGlobal.GlobalActTime * AddEffect.Value);
                    Target.RemainActionTime = Mathf.Clamp(Target.RemainActionTime, 0, TGGlobal.GlobalActTime);
                    break;

                case TGEnums.EffectTypes.PURIFY:
                    TGContinousEffectManager.Instance.ClearNegativeEffect(Target);
                    break;

                case TGEnums.EffectTypes.BUFF:
                    {
                        // Buffs roll with chance 1.0, so only the Positive shortcut, immunity and
                        // the DAA/DAR difference decide the outcome; a negative difference can
                        // still make the buff fail.
                        EffectHit Hit = CheckEffectHit(Target, AddEffect.ContEffectsID, 1.0f);

                        if (Hit == EffectHit.Success)
                        {
                            TGContinousEffectManager.Instance.AddContEffect(AddEffect.ContEffectsID, Caster, Target);
                        }
                        break;
                    }

                case TGEnums.EffectTypes.HEAL:
                    {
                        // The amount is a share of the caster's MAXHP, not the target's, capped at
                        // the target's missing HP. The target is passed to SetHP as its own
                        // healer.
                        int HealValue = (int)((float)Caster.MAXHP * AddEffect.Value);
                        if (Target.HP + HealValue > Target.MAXHP)
                        {
                            HealValue = Target.MAXHP - Target.HP;
                        }

                        //Damage Number Effect
                        Target.CreateHealNumEffect(HealValue);
                        Target.SetHP(Target.HP + HealValue, Target, this, true, false, 0, true, -1, -1);
                        break;
                    }

                case TGEnums.EffectTypes.BLOODSUCKING:
                    {
                        // Needs damage information, so it acts only when called from
                        // ApplyAttackPerTarget; the NA, heal and rebirth paths pass null.
                        if (InDamageInfo != null)
                        {
                            int HealValue = (int)((float)InDamageInfo.damage * AddEffect.Value);
                            if (Target.HP + HealValue > Target.MAXHP)
                            {
                                HealValue = Target.MAXHP - Target.HP;
                            }

                            Target.CreateHealNumEffect(HealValue);
                            Target.SetHP(Target.HP + HealValue, Target, this, true, false, 0, true, -1, -1);
                        }
                        break;
                    }
            }

            //Effect
            if (Target.m_CharacterUI != null && AddEffect.ApplyingText.Type != TGEnums.ContEffApplyingTextTypes.None)
            {
                Target.m_CharacterUI.PlayBuffUIEffect(AddEffect.ApplyingText.Text, AddEffect.ApplyingText.Type);
            }

            //Effect Begin
            if (AddEffect.Effects.Begin != -1)
            {
                PlaySkillEffect(
                    TGBattle.Instance.CharacterRoot.transform,
                    Target.transform.localPosition + Target.GetBonePosition(TGEffectsTable.Instance.GetEffect(AddEffect.Effects.Begin).AttatchingTo),
                        AddEffect.Effects.Begin);
            }

        }
    }

    protected void ApplyNAPerTarget(TGSlotPosition InTargetPosition, bool InIsFinal)
    {
        // Applies a skill that neither damages nor heals. Link and continuing effects come on the
        // final application and the add effect on every one; then, if the slot has a character, it
        // plays the hit animation, sound and hit effect. The hit effect is passed the target, so
        // in raid mode it is subject to the one-second throttle per slot.
        TGBattleCharacter Target = TGBattleSlotManager.Instance.GetSlot(InTargetPosition).LinkedCharacter;

        if (InIsFinal)
        {
            ApplyLinkEffect(InTargetPosition);
            ApplyContEffect(InTargetPosition);
        }

        ApplyAddEffect(InTargetPosition, null);

        if (Target)
        {
            Target.PlayAnimation(SkillTable.ApplyingAni, false);
            TGSoundManager.Instance.PlayBattleSound(SkillTable.SoundEffects.Hit);

            // play hit effect
            if (SkillTable.Effects.Hit != -1)
            {
                TGBattleCharacter playTarget = Target;
                PlaySkillEffect(
                    TGBattle.Instance.CharacterRoot.transform,
                    Target.transform.localPosition + Target.GetBonePosition(TGEffectsTable.Instance.GetEffect(SkillTable.Effects.Hit).AttatchingTo),
                        SkillTable.Effects.Hit, false, playTarget);
            }
        }
    }

    /// <summary>
    /// Counterattack by a character under Counter against the one that hit it in melee.
    /// ApplyAttackPerTarget runs it as a coroutine on the countering character. It plays the
    /// Counter effect's animation, waits 0.2 s, deals plain ATK damage at multiplier 1.0 using this
    /// skill's CritBonus, shows the counter hit effect and the damage number, and lowers HP
    /// directly through SetHP.
    /// </summary>
    public IEnumerator CounterStart(TGBattleCharacter InCaster, TGBattleCharacter InTarget)
    {
        //Skill Start

        InCaster.PlayAnimation(TGConteffectsTable.Instance.GetContEff(InCaster.GetContEffectIndexByType(TGEnums.ContEffTypes.Counter)).ApplyingAni, false);

        yield return TGUtil.GetWaitForSeconds(0.2f);


        TGDamageCalculator.DamageInfo damageInfo = TGDamageCalculator.CalcDamage(InCaster, InTarget, TGEnums.StatTypes.ATK, TGEnums.IntensityAdjTypes.Multiply, 1.0f, SkillTable.CritBonus);
        TGContinousEffect CounterEffect = InCaster.GetContEffectByType(TGEnums.ContEffTypes.Counter);
        //Attack Hit Effect  
        if (CounterEffect != null)
        {
            if (CounterEffect.EffectTable.Effects.Hit != -1)
            {
                PlaySkillEffect(InTarget.transform, InTarget.GetBonePosition(TGEffectsTable.Instance.GetEffect(CounterEffect.EffectTable.Effects.Hit).AttatchingTo), CounterEffect.EffectTable.Effects.Hit, true);
            }
        }

        InTarget.CreateDamageNumEffect(damageInfo, InCaster.CharacterTable.Stats.ATTR, 0);
        InTarget.SetHP(InTarget.HP - damageInfo.damage, Caster, this, false, false, 0, true, -1, -1);
    }


    protected void CalculateAttackPerTarget(TGSlotPosition InTargetPosition)
    {
        // Precomputes one hit and reserves its HP loss before anything is shown. Damage comes from
        // TGDamageCalculator with the skill's intensity; if the target has the link effect's
        // condition category, the intensity value is multiplied by LinkEffect.PowerUp. A target
        // under AllImmune instead gets an INVINCIBLE entry that carries that effect's table, with
        // no damage computed.
        if (TGBattle.Instance.NeedControlBattle == false)
            return;

        //Calc Damage
        TGBattleCharacter Target = TGBattleSlotManager.Instance.GetSlot(InTargetPosition).LinkedCharacter;
        if (Target != null)
        {
            TGDamageCalculator.DamageInfo damageInfo;
            if (Target.GetContEffectByType(TGEnums.ContEffTypes.AllImmune) == null)
            {
                if (Target.HasContEffectCategory(SkillTable.LinkEffect.Condition))
                {
                    damageInfo = TGDamageCalculator.CalcDamage(Caster, Target, SkillTable.Intensity.Stat, SkillTable.Intensity.AdjType, SkillTable.Intensity.Value * SkillTable.LinkEffect.PowerUp, SkillTable.CritBonus);
                }
                else
                {
                    damageInfo = TGDamageCalculator.CalcDamage(Caster, Target, SkillTable.Intensity.Stat, SkillTable.Intensity.AdjType, SkillTable.Intensity.Value, SkillTable.CritBonus);
                }
            }
            else
            {
                damageInfo = new TGDamageCalculator.DamageInfo();
                damageInfo.damageType = TGDamageCalculator.DamageInfo.DamageType.INVINCIBLE;
                damageInfo.EffectTable = Target.GetContEffectByType(TGEnums.ContEffTypes.AllImmune).EffectTable;
            }


            // The same DamageIndex goes into this skill's DamageInfos and the target's HitInfos,
            // which is how ApplyAttackPerTarget finds the entry later. Both use Dictionary.Add,
            // which throws on a key that is already present.
            this.DamageInfos.Add(damageInfo.DamageIndex, damageInfo);
            Target.HitInfos.Add(damageInfo.DamageIndex, damageInfo);

            int damageValue = damageInfo.damage;

            // The reserved loss is the damage minus the current shield HP, never below 0: 500
            // damage against a 200 shield reserves 300, and against an 800 shield reserves 0. The
            // shield itself is lowered only in ApplyAttackPerTarget.
            TGContinousEffect Shield = Target.GetContEffectByType(TGEnums.ContEffTypes.Shield);
            if (Shield != null)
            {
                damageValue = damageInfo.damage - Shield.ShieldHP;
                if (damageValue < 0)
                {
                    damageValue = 0;
                }
            }

            Target.ReservedHP = Target.ReservedHP - damageValue;

            // Raid results are recorded with value 0; the damage itself travels in the DamageInfo.
            if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
            {
                CalculatedValues.Add(new CalculatedValue(false, InTargetPosition, 0, damageInfo));
            }
        }
    }

    TGDamageCalculator.DamageInfo FindDamageInfo(Dictionary<int, TGDamageCalculator.DamageInfo> InHitInfos, Dictionary<int, TGDamageCalculator.DamageInfo> InDamageInfos)
    {
        // Returns the first damage entry whose key is in both this skill's DamageInfos and the
        // target's HitInfos, which is the entry CalculateAttackPerTarget stored for this pair.
        // Returns null when no key matches.
        foreach (int index in InDamageInfos.Keys)
        {
            if (InHitInfos.ContainsKey(index) == true)
            {
                return InHitInfos[index];
            }
        }

        return null;
    }


    protected void ApplyAttackPerTarget(TGSlotPosition InTargetPosition, bool InIsFinal)
    {
        // Shows and commits a hit prepared by CalculateAttackPerTarget, so that call must already
        // have run for this target. Both copies of the damage entry are removed together, so each
        // calculated hit applies once. An INVINCIBLE entry shows the immunity text and stops if
        // the target has a UI. EVASION entries skip the animation, damage and follow-up effects,
        // but outside raids they still shake the camera and can trigger a counter.
        if (TGBattleSlotManager.Instance ==  null )
        {
            return;
        }
        if (TGBattleSlotManager.Instance.GetSlot(InTargetPosition) == null )
        {
            return;
        }

        TGBattleCharacter Target = TGBattleSlotManager.Instance.GetSlot(InTargetPosition).LinkedCharacter;
        if (Target != null)
        {
            TGDamageCalculator.DamageInfo damageInfo = FindDamageInfo(Target.HitInfos, DamageInfos);
            if (Target.HitInfos.ContainsKey(damageInfo.DamageIndex) == true)
            {
                Target.HitInfos.Remove(damageInfo.DamageIndex);
            }

            if (DamageInfos.ContainsKey(damageInfo.DamageIndex) == true)
            {
                DamageInfos.Remove(damageInfo.DamageIndex);
            }


            if (damageInfo.damageType == TGDamageCalculator.DamageInfo.DamageType.INVINCIBLE && Target.m_CharacterUI)
            {
                Target.m_CharacterUI.PlayBuffUIEffect(damageInfo.EffectTable.ApplyingText.Text, damageInfo.EffectTable.ApplyingText.Type);
                return; // special case of Invincible
            }

            if (SkillTable.Effects.Recv != -1)
            {
                PlaySkillEffect(TGBattle.Instance.CharacterRoot.transform, Target.transform.localPosition + Target.GetBonePosition(TGEffectsTable.Instance.GetEffect(SkillTable.Effects.Recv).AttatchingTo), SkillTable.Effects.Recv);
            }

            int hitEffectID = -1;
            int hitSoundID = -1;

            if (damageInfo.damageType != TGDamageCalculator.DamageInfo.DamageType.EVASION)
            {
                if (damageInfo.damageType == TGDamageCalculator.DamageInfo.DamageType.CRITICAL)
                {
                    Target.PlayAnimation(SkillTable.ApplyingAni, false);

                    TGSoundManager.Instance.PlayBattleSound(SkillTable.SoundEffects.Critical);
                    hitSoundID = SkillTable.SoundEffects.Critical;
                    // Whole-raid targeting plays no per-target hit effect, only the sound and
                    // animation. An element-based effect (BaseCritical or BaseHit) at the Bip01
                    // bone takes precedence over the table effect (Critical or Hit) placed at that
                    // effect's own bone.
                    if (SkillTable.Targetting.Type != TGEnums.TargettingApplyTypes.RaidEntireness)
                    {
                        // play effect
                        if (SkillTable.Effects.BaseCritical != -1)
                        {
                            hitEffectID = SkillTable.Effects.BaseCritical;
                            PlaySkillEffect(
                                    TGBattle.Instance.CharacterRoot.transform,
                                    Target.transform.localPosition + Target.GetBonePosition("Bip01"),
                                    Caster.CharacterTable.Stats.ATTR,
                                    IsMeleeSkill(),
                                    SkillTable.Effects.BaseCritical,
                                    Target
                            );
                        }
                        else if (SkillTable.Effects.Critical != -1)
                        {
                            hitEffectID = SkillTable.Effects.Critical;
                            TGBattleCharacter playTarget = Target;
                            PlaySkillEffect(
                                    TGBattle.Instance.CharacterRoot.transform,
                                    Target.transform.localPosition + Target.GetBonePosition(TGEffectsTable.Instance.GetEffect(SkillTable.Effects.Critical).AttatchingTo),
                                    SkillTable.Effects.Critical, false,playTarget);
                        }
                    }
                }
                else
                {
                    Target.PlayAnimation(SkillTable.ApplyingAni, false);

                    TGSoundManager.Instance.PlayBattleSound(SkillTable.SoundEffects.Hit);
                    hitSoundID = SkillTable.SoundEffects.Hit;
                    if (SkillTable.Targetting.Type != TGEnums.TargettingApplyTypes.RaidEntireness)
                    {
                        if (SkillTable.Effects.BaseHit != -1)
                        {
                            hitEffectID = SkillTable.Effects.BaseHit;
                            PlaySkillEffect(
                                        TGBattle.Instance.CharacterRoot.transform,
                                        Target.transform.localPosition + Target.GetBonePosition("Bip01"),
                                        Caster.CharacterTable.Stats.ATTR,
                                        IsMeleeSkill(),
                                        SkillTable.Effects.BaseHit,
                                        Target
                                );
                        }
                        else if (SkillTable.Effects.Hit != -1)
                        {


                            hitEffectID = SkillTable.Effects.Hit;

                            TGBattleCharacter playTarget = Target;
                            PlaySkillEffect(
                                    TGBattle.Instance.CharacterRoot.transform,
                                    Target.transform.localPosition + Target.GetBonePosition(TGEffectsTable.Instance.GetEffect(SkillTable.Effects.Hit).AttatchingTo),
                                    SkillTable.Effects.Hit, false, playTarget);
                        }
                    }

                }

                // The shield absorbs up to its HP and is then lowered by the full damage. For 500
                // damage against a 200 shield, HP drops by 300, the shield is lowered by 500, and
                // 200 is passed to SetHP and to the number effect as the absorbed part.
                // damageInfo.damage is then overwritten with 300, so the add effect and blood
                // sucking below use the damage after the shield.
                int damageValue = damageInfo.damage;
                int overKillDamageValue = 0;
                TGContinousEffect Shield = Target.GetContEffectByType(TGEnums.ContEffTypes.Shield);
                if (Shield != null)
                {
                    damageValue = damageInfo.damage - Shield.ShieldHP;
                    if (damageValue < 0)
                    {
                        damageValue = 0;
                    }

                    Shield.ShieldHP -= damageInfo.damage;
                }


                Target.SetHP(Target.HP - damageValue, Caster, this, false, damageInfo.damageType == TGDamageCalculator.DamageInfo.DamageType.CRITICAL, damageInfo.damage - damageValue, true, hitEffectID, hitSoundID);

                overKillDamageValue = damageInfo.damage - damageValue;
                damageInfo.damage = damageValue;
                // Damage Number Effect                    
                Target.CreateDamageNumEffect(damageInfo, Caster.CharacterTable.Stats.ATTR, overKillDamageValue);

                //	Frozen effect reset
                TGContinousEffect Frozen = Target.GetContEffectByType(TGEnums.ContEffTypes.Frozen);
                // Any hit that is not evaded removes Frozen from the target.
                if (Frozen != null)
                {
                    TGContinousEffectManager.Instance.RemoveFrozenEffect(Target);
                }

                if (InIsFinal)
                {
                    ApplyLinkEffect(InTargetPosition);
                    ApplyContEffect(InTargetPosition);
                }

                ApplyAddEffect(InTargetPosition, damageInfo);

                ApplyBloodSuckingEffect(Target, damageInfo);

                if (damageInfo.damageType == TGDamageCalculator.DamageInfo.DamageType.CRITICAL)
                {
                    // On a critical hit, IsPlayer is true when a raid manager exists and its room
                    // slot differs from the target's corps. Outside raids, the target plays a
                    // surprised voice if it is still alive and the caster plays its victory voice;
                    // in raids only ultimate skills play the caster's voice.
                    bool IsPlayer = false;
                    if (TGRaidManager.Instance != null)
                    {
                        if (TGRaidManager.Instance.RaidRoomSlotIdx != Target.CorpsNum)
                            IsPlayer = true;
                    }

                    if (Target.HP > 0 && TGBattle.Instance.BattleMode != TGBattle.BattleModeEnum.BM_RAID)
                        TGSoundManager.Instance.PlayVoices(Target.CharacterInfo.CharacterID, TGSoundManager.Instance.GetRandomVoiceID((int)TGEnums.VoiceType.emCalled, (int)TGEnums.VoiceType.emSurprised), IsPlayer);


                    if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
                    {
                        if (this.IsUltiSkill == true)
                            TGSoundManager.Instance.PlayVoices(Caster.CharacterInfo.CharacterID, (int)TGEnums.VoiceType.emVict, IsPlayer);
                    }
                    else
                        TGSoundManager.Instance.PlayVoices(Caster.CharacterInfo.CharacterID, (int)TGEnums.VoiceType.emVict, IsPlayer);
                }

            }

            // Raid hits stop here, with no camera shake and no counterattack.
            if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
                return;

            //	Camera shake effect
            TGCameraShake.Instance.shakeDuration = SkillTable.CameraEffects.ShakeDurationTime;
            TGCameraShake.Instance.shakeAmount = SkillTable.CameraEffects.ShakeAmount;
            TGCameraShake.Instance.decreaseFactor = SkillTable.CameraEffects.DecreaseFactor;
            TGCameraShake.Instance.StartCameraShake();
        }

        if (Target != null)
        {
            // Only melee skills can be countered. The counter coroutine runs on the target with
            // the roles swapped.
            if (Target.GetContEffectIndexByType(TGEnums.ContEffTypes.Counter) != -1 && this.IsMeleeSkill())
            {
                Target.StartCoroutine(CounterStart(Target, Caster));
            }
        }
    }

    protected void CalculateHealPerTarget(TGSlotPosition InTargetPosition)
    {
        // Works out the heal and sets ReservedHP to the HP after healing, so auto-targeting sees
        // the target as already healed. Ratio heals take a share of the target's MAXHP, ATK heals
        // a share of the caster's ATK, and any other setting heals 0. The amount is capped at
        // missing HP: MAXHP 1000, HP 900 and Ratio 0.3 give 300, cut to 100, so ReservedHP becomes
        // 1000. ReservedHP is rebuilt from current HP, which replaces any earlier reservation.
        // Dead targets and zero intensity are skipped.
        if (TGBattle.Instance.NeedControlBattle == false)
            return;

        TGBattleCharacter Target = TGBattleSlotManager.Instance.GetSlot(InTargetPosition).LinkedCharacter;
        if (Target != null && !Target.IsDeath() && SkillTable.Intensity.Value != 0)
        {
            int HealValue = 0;
            if (SkillTable.Intensity.HealType == TGEnums.HealAddTypes.Ratio)
            {
                HealValue = (int)((float)Target.MAXHP * SkillTable.Intensity.Value);
            }
            else if (SkillTable.Intensity.Stat == TGEnums.StatTypes.ATK)
            {
                HealValue = (int)((float)Caster.ATK * SkillTable.Intensity.Value);
            }

            if (Target.HP + HealValue > Target.MAXHP)
            {
                HealValue = Target.MAXHP - Target.HP;
            }

            Target.ReservedHP = Target.HP + HealValue;

            if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
            {
                CalculatedValues.Add(new CalculatedValue(true, InTargetPosition, HealValue, new TGDamageCalculator.DamageInfo()));
            }
        }
    }

    protected void ApplyHealPerTarget(TGSlotPosition InTargetPosition, bool InIsFinal)
    {
        // Recomputes the heal from HP at apply time, with the same formulas and cap, instead of
        // reusing the calculated value. It then shows the number and raises HP, passing the Recv
        // effect and hit sound to SetHP. Link and continuing effects follow only on the final
        // application; the add effect, animation and hit effect happen every time.
        TGBattleCharacter Target = TGBattleSlotManager.Instance.GetSlot(InTargetPosition).LinkedCharacter;
        if (Target != null && !Target.IsDeath() && SkillTable.Intensity.Value != 0)
        {
            TGSoundManager.Instance.PlayBattleSound(SkillTable.SoundEffects.Hit);

            Vector3 CharPos = Caster.Position;
            CharPos.z += TGGlobal.DepthForEffect;
            if (SkillTable.Effects.Recv != -1)
            {
                PlaySkillEffect(TGBattle.Instance.CharacterRoot.transform, Target.transform.localPosition + Target.GetBonePosition(TGEffectsTable.Instance.GetEffect(SkillTable.Effects.Recv).AttatchingTo), SkillTable.Effects.Recv);
            }

            int HealValue = 0;
            if (SkillTable.Intensity.HealType == TGEnums.HealAddTypes.Ratio)
            {
                HealValue = (int)((float)Target.MAXHP * SkillTable.Intensity.Value);
            }
            else if (SkillTable.Intensity.Stat == TGEnums.StatTypes.ATK)
            {
                HealValue = (int)((float)Caster.ATK * SkillTable.Intensity.Value);
            }

            if (Target.HP + HealValue > Target.MAXHP)
            {
                HealValue = Target.MAXHP - Target.HP;
            }

            Target.CreateHealNumEffect(HealValue);
            Target.SetHP(Target.HP + HealValue, Caster, this, true, false, 0, true, SkillTable.Effects.Recv, SkillTable.SoundEffects.Hit);

            if (InIsFinal)
            {
                ApplyLinkEffect(InTargetPosition);
                ApplyContEffect(InTargetPosition);
            }

            ApplyAddEffect(InTargetPosition, null);

            Target.PlayAnimation(SkillTable.ApplyingAni, false);

            if (SkillTable.Effects.Hit != -1)
            {
                PlaySkillEffect(TGBattle.Instance.CharacterRoot.transform, Target.transform.localPosition + Target.GetBonePosition(TGEffectsTable.Instance.GetEffect(SkillTable.Effects.Hit).AttatchingTo), SkillTable.Effects.Hit, true, Target);
            }
        }
    }

    protected void ApplyRebirthPerTarget(TGSlotPosition InTargetPosition, bool InIsFinal)
    {
        // Brings back the character that belongs to a grave slot. On the Party1 side, the slot's
        // offset from the party centre gives a grid index from 0 to 8: the helper slot recreates
        // the adventure helper or event friend, and any other index recreates the party member
        // stored there. On any other side, the NPC is rebuilt from the current stage battle's AI
        // party grid. Effects and the rebirth prefab follow in every case.
        if (TGSlotPosition.GetBattlePosition(InTargetPosition) == TGSlotPosition.BattleLocation.Party1)
        {
            TGSlotPosition RelativePosition = TGSlotPosition.PartyPositions[TargetCorpsNum] - InTargetPosition;
            // Offsets of -1..1 in x and y map to 0..8 as (x + 1) * 3 + y + 1: x selects a block of
            // three and y the place inside it. Offset (0,0) gives 4, (-1,-1) gives 0 and (1,1)
            // gives 8.
            int slotIndex = (RelativePosition.x + 1) * 3 + (TGSlotPosition.PartyPositions[TargetCorpsNum] - InTargetPosition).y + 1;
            TGMasterInfos.PartyInfo PartyInfoTable = TGMasterInfos.Instance.GetCurrentPartyInfo(TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID);
            int FriendSlotIndex = PartyInfoTable.GetFriendSlotIndex();
            long UserMemberId = 0;

            if (FriendSlotIndex == slotIndex)
            {
                // In adventure mode the helper is recreated from the friend list when HelperID is
                // set and known, and otherwise from the current event friend. In other modes no
                // character is created for the helper slot.
                if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_ADVENTURE && TGStageInfos.Instance.HelperID != -1 && TGUserManager.Instance.Friends.ContainsKey(TGStageInfos.Instance.HelperID) == true)
                {
                    TGCharprefabsTable.CharPrefab CharPrefabTable = TGUserManager.Instance.Friends[TGStageInfos.Instance.HelperID].CharacterInfo.CharacterPrefab;

                    TGBattleCharacter HelperCharacter = TGBattle.Instance.CreateHelperCharacter(
                                  TGUserManager.Instance.Friends[TGStageInfos.Instance.HelperID].CharacterInfo,
                                  TGBattleSlotManager.Instance.GetSlotByIndex(TGSlotPosition.BattleLocation.Party1, FriendSlotIndex), false);
                    HelperCharacter.PlayAnimation("win", false);
                    TGBattleHeroUIManager.Instance.Refresh(HelperCharacter);

                }
                else if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_ADVENTURE && TGUserManager.Instance.CurrentEventFriend != null)
                {
                    TGBattleCharacter HelperCharacter = TGBattle.Instance.CreateHelperCharacter(
                            TGUserManager.Instance.CurrentEventFriend.CharacterInfo,
                            TGBattleSlotManager.Instance.GetSlotByIndex(TGSlotPosition.BattleLocation.Party1, FriendSlotIndex), false);

                    HelperCharacter.PlayAnimation("win", false);
                    TGBattleHeroUIManager.Instance.Refresh(HelperCharacter);
                }
            }
            else
            {
                // GetMemberIndex maps the grid index to a position in the current member list, and
                // the id found there is passed to CreateFriendCharacter.
                UserMemberId = TGMasterInfos.Instance.GetCurrentMembers(TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)[TGMasterInfos.Instance.GetCurrentPartyInfo(TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID).GetMemberIndex(slotIndex)];

                TGBattleCharacter AllyCharacter = TGBattle.Instance.CreateFriendCharacter(InTargetPosition, UserMemberId, 0, false);
                AllyCharacter.PlayAnimation("win", false);
                TGBattleHeroUIManager.Instance.Refresh(AllyCharacter);
            }
        }
        else
        {
            // Rows is indexed by y + 1 and Cols by x + 1, so position (0,-1) reads
            // Rows[0].Cols[1].
            int checkCharId = TGBattleStageManager.Instance.stage.Battles.Battles[TGBattleStageManager.Instance.CurBattleIdx].AIParty.Rows[InTargetPosition.y + 1].Cols[InTargetPosition.x + 1].Value;
            int iLevel = TGBattleStageManager.Instance.stage.Battles.Battles[TGBattleStageManager.Instance.CurBattleIdx].AIParty.Rows[InTargetPosition.y + 1].Cols[InTargetPosition.x + 1].Lv;
            // Levels below 1 are raised to 1 so that Lvs[iLevel - 1] stays in range. The XP given
            // is the minimum XP for that level in exp table 1.
            if (iLevel < 1)
                iLevel = 1;
            int checkCharXP = TGCharexpsTable.Instance.GetExpTable(1).Lvs[iLevel - 1].ExpMin;
            bool isEnemy = true;
            // create character

            TGBattleCharacter NPCCharacter = TGBattle.Instance.CreateNPC(
                InTargetPosition,
                checkCharId,
                checkCharXP,
                -1, 0f, isEnemy, null);

            NPCCharacter.PlayAnimation("win", false);
        }

        if (InIsFinal)
        {
            ApplyLinkEffect(InTargetPosition);
            ApplyContEffect(InTargetPosition);
        }

        ApplyAddEffect(InTargetPosition, null);

        // The rebirth prefab is parented under Root3D at the slot's world position with unit
        // scale; this class keeps no reference to it.
        GameObject Rebirth = (GameObject)GameObject.Instantiate(TGLoader.Load("Effect/Rebirth", "prf"));
        Rebirth.transform.parent = TGBattle.Instance.Root3D.transform;
        Rebirth.transform.position = TGBattleSlotManager.Instance.GetSlotPos(InTargetPosition);
        Rebirth.transform.localScale = new Vector3(1, 1, 1);
    }

    public void CreateWeaponEffect()
    {
        // Attaches the skill's weapon effect to the caster's Spine skeleton through a new
        // TGSpineEffectHandler, bound to the bone named in the effect table, with zero offset and
        // rotation and LifeTime 0. It is skipped when the skill has no weapon effect or uses the
        // ex movie, and it needs a SkeletonRenderer among the caster's children.
        if(SkillTable.Effects.Weapon != -1 && IsUseExMovie == false)
        {
            SkeletonRenderer SkeletonRenderer = Caster.GetComponentInChildren<SkeletonRenderer>();
            TGSpineEffectHandler spineEffectHander = null;
            spineEffectHander = SkeletonRenderer.gameObject.AddComponent<TGSpineEffectHandler>();
            spineEffectHander.BoneName = TGEffectsTable.Instance.GetEffect(SkillTable.Effects.Weapon).AttatchingTo;   
            spineEffectHander.EffectPrefab = TGBattleEffectHelper.Instance.LoadEffect(SkillTable.Effects.Weapon,false, true);
            spineEffectHander.NeedAddPinPoint =  TGPinPoint.IsActivePinPoint(Caster.gameObject);
            spineEffectHander.LifeTime = 0.0f;
            spineEffectHander.EffectWorldOffset = new Vector3(0.0f, 0.0f, 0.0f);
            spineEffectHander.useIdentifyRot = true;
            spineEffectHander.EffectRotation = Vector3.zero;
        }
    }

    /// <summary>
    /// One precomputed raid result for a target slot, written into the skill packet and rebuilt
    /// from JSON by the parsing constructor. Heal entries carry the amount in Value; attack entries
    /// carry 0 there and keep the numbers in DamageInfo.
    /// </summary>
    public class CalculatedValue
    {
        public bool IsHeal = false;			//is heal skill
        public TGSlotPosition Target;		//target position
        public int Value = 0;				//damage or heal value
        public TGDamageCalculator.DamageInfo DamageInfo = new TGDamageCalculator.DamageInfo();


        //parsing construct
        public CalculatedValue(JsonData jsonData)
        {
            // Expects the keys IsHeal, Target, Value and DamageInfo, and the explicit casts need
            // matching JSON types. Target is parsed from the slot text that GetEncodeData writes
            // with ToString.
            IsHeal = (bool)jsonData["IsHeal"];
            Target = new TGSlotPosition((string)jsonData["Target"]);
            Value = (int)jsonData["Value"];
            DamageInfo = new TGDamageCalculator.DamageInfo(jsonData["DamageInfo"]);
        }

        public CalculatedValue(bool InIsHeal, TGSlotPosition InTarget, int InValue, TGDamageCalculator.DamageInfo InDamageInfo)
        {
            IsHeal = InIsHeal;
            Target = InTarget;
            Value = InValue;
            DamageInfo = InDamageInfo;
        }

        public void GetEncodeData(ref JsonWriter json)
        {
            // Writes IsHeal, Target as slot text, and Value, then lets DamageInfo add its own
            // content inside the same object. That content has to match what the parsing
            // constructor reads under the DamageInfo key.
            json.WriteObjectStart();
            json.WritePropertyName("IsHeal");
            json.Write(IsHeal);
            json.WritePropertyName("Target");
            json.Write(Target.ToString());
            json.WritePropertyName("Value");
            json.Write(Value);

            DamageInfo.GetEncodeData(ref json);

            json.WriteObjectEnd();
        }
    };

}
