/*
 * Shows and applies one timed battle effect (buff, damage over time, heal over time, shield,
 * morph, skill swap, freeze) on one character, or as an effect on the ground. Start loads the
 * visual effect, applies the one-time changes and then calls Reset, which applies the table-driven
 * opening effects. After that, ApplyContinousEffect is called once per tick to deal or heal.
 * DoDestroy or HitAndDestroy ends the effect: it plays the end or hit visuals, undoes state
 * changes, leaves the manager's EffectList and tears down the objects after a one-second delay. In
 * raid battles each start and end is also sent to other clients through TGRaidManager.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;

public class TGContinousEffect : MonoBehaviour
{
    //talbe
    private TGConteffectsTable.ContEff CurEffectTable;
    /// <summary>
    /// Loaded lazily from ContEffectIndex on first access and cached afterwards. A later change to
    /// ContEffectIndex does not refresh it. A null lookup is not cached, so it is retried on every
    /// access.
    /// </summary>
    public TGConteffectsTable.ContEff EffectTable
    {
        get
        {
            if (CurEffectTable == null)
            {
                CurEffectTable = TGConteffectsTable.Instance.GetContEff(ContEffectIndex);
            }
            return CurEffectTable;
        }
    }

    public TGBattleCharacter Caster; //just refenrence
    public enum EffectTarget
    {
        Ground, Character,
    };
    /// <summary>
    /// Team of the caster. ApplyDot passes it to SetHP with each damage tick. It stays -1 unless a
    /// caller assigns it.
    /// </summary>
    public int CasterCorps = -1;
    public EffectTarget Target;

    public int ContEffectIndex;//ContEffect Table Index
    public TGBattleCharacter Character;
    public TGSlotPosition SlotIndex;//Slot location of the character with the effect
    public int CasterAttack;

    /// <summary>
    /// Stays at Int32.MaxValue until Reset runs for a Shield-type effect, which sets it to the
    /// caster's ATK.
    /// </summary>
    private int _ShieldHP = Int32.MaxValue;
    public int ShieldHP
    {
        get { return _ShieldHP; }
        set { _ShieldHP = value; }
    }

    public float RemainTurn;
    GameObject EffectObj;
    TGSpineEffectHandler spineEffectHandler;

    public bool IsDelayTurn;
    public bool IsPassiveSkill;

    public delegate void ContEffectDestroyedCallback(TGContinousEffect conteffect);
    /// <summary>
    /// Invoked by DoDestroy and again by Unity's OnDestroy when the GameObject is destroyed. A
    /// handler may therefore see the same effect twice after DoDestroy.
    /// </summary>
    public ContEffectDestroyedCallback OnDestroyCallback;

    SkeletonAnimation RelAnimation;
    /// <summary>
    /// Unsubscribes the Spine Complete handler added in Start, so the animation state no longer
    /// calls into this destroyed component. It also drops the caster and target references before
    /// notifying the subscriber.
    /// </summary>
    void OnDestroy()
    {
        if (this.RelAnimation != null && this.RelAnimation.state != null)
            this.RelAnimation.state.Complete -= CompleteSkeletonAnimation;

        Caster = null;
        Character = null;

        if (OnDestroyCallback != null)
        {
            OnDestroyCallback(this);
        }
    }

    void Start()
    {
        // Raid relay on apply: sends the effect index, the target slot, the caster slot (or the
        // target slot again when there is no caster) and true. The removal paths send false
        // instead.
        if (TGBattle.Instance.NeedSendRaidPacket)
        {
            if (Caster)
            {
                TGRaidManager.Instance.ReqC2CSendRelayRaidBuff(ContEffectIndex, Character.SlotPosition, Caster.SlotPosition
                    , true);
            }
            else
            {
                TGRaidManager.Instance.ReqC2CSendRelayRaidBuff(ContEffectIndex, Character.SlotPosition, Character.SlotPosition
                    , true);
            }
        }

        // Ground effects are visual only here. They pick a front or back effect by facing and play
        // an intro animation on whatever animation component is found.
        if (Target == EffectTarget.Ground)
        {
            //Temp: apply theun character direction
            int effIndex = -1;
            // A negative x facing selects Status_F, anything else Status_B. The same test below
            // decides whether the loaded effect must be mirrored.
            if (Character.SlotDirection.x < 0f)
            {
                effIndex = EffectTable.Effects.Status_F;
            }
            else
            {
                effIndex = EffectTable.Effects.Status_B;
            }

            EffectObj = TGBattleEffectHelper.Instance.LoadEffect(effIndex);
            if (EffectObj != null)
            {
                EffectObj.transform.parent = this.transform;
                EffectObj.transform.localPosition = new Vector3(0f, 0f, 0f);

                // Mirroring follows the effect table's OtherSideMethod. Flip sets the billboard
                // flag, while Rotation turns the object 180 degrees about Y on top of its current
                // rotation.
                if (Character.SlotDirection.x < 0f)
                {
                    if (TGEffectsTable.Instance.GetEffect(effIndex).OtherSideMethod == TGEnums.EffectOtherSideMethods.Flip)
                    {
                        if (EffectObj.GetComponentInChildren<TGBillboard>() != null) EffectObj.GetComponentInChildren<TGBillboard>().Flip = true;
                    }
                    else if (TGEffectsTable.Instance.GetEffect(effIndex).OtherSideMethod == TGEnums.EffectOtherSideMethods.Rotation)
                    {
                        EffectObj.transform.rotation *= Quaternion.Euler(new Vector3(0f, 180f, 0f));
                    }
                }
            }

            // The Complete handler is registered before "start" is played. This lets
            // CompleteSkeletonAnimation switch to the looping "idle" once the intro ends.
            RelAnimation = GetComponentInChildren<SkeletonAnimation>();
            if (RelAnimation != null)
            {
                RelAnimation.state.Complete += CompleteSkeletonAnimation;
                PlayAnimation("start");
            }

            Animator anim = GetComponentInChildren<Animator>();
            if (anim != null)
            {
                // Only plays "start" if the controller on layer 0 has that state, so effects
                // without an intro keep their default state.
                if (anim.HasState(0, Animator.StringToHash("start")))
                {
                    anim.Play("start");
                }
            }
        }
        else
        {
            // Character-targeted path. An index of -1 means no table entry, so nothing is loaded
            // and no morph or skill change is made.
            if (ContEffectIndex != -1)
            {
                var effectTable = EffectTable;
                if (effectTable == null)
                {
                    TGLogHandler.DebugWarning(ContEffectIndex.ToString() + " is null");
                }
                else
                {
                    if(effectTable.Type == TGEnums.ContEffTypes.Morph)
                    {
                        // Morph is undone in DoDestroy by clearing IsMorph. MorphID is left as
                        // set.
                        Character.MorphID = effectTable.Morph.MorphTo;

                        TGCharsTable.Instance.GetCharacter(Character.MorphID);

                        Character.IsMorph = true;
                    }

                    if(effectTable.Type == TGEnums.ContEffTypes.ModifySkill)
                    {
                        // ModifySkill swaps one skill slot, given by ModifySkill.Index, to
                        // ModifySkill.To. DoDestroy calls RecoverSkill with the same index to
                        // restore it.
                        Character.ModifySkill(effectTable.ModifySkill.Index,
                            effectTable.ModifySkill.To, effectTable.ModifyAni);
                    }             

                    int effIndex = -1;
                    if (Character.SlotDirection.x < 0f)
                    {
                        effIndex = EffectTable.Effects.Status_F;
                    }
                    else
                    {
                        effIndex = EffectTable.Effects.Status_B;
                    }

                    // -1 means the table has no status visual for this facing, so only the state
                    // changes above take place.
                    if (effIndex != -1)
                    {
                        EffectObj = TGBattleEffectHelper.Instance.LoadEffect(effIndex);

                        if (EffectObj != null)
                        {
                            if (Character != null)
                            {
                                TGCharacterColorChanger ccc = EffectObj.GetComponent<TGCharacterColorChanger>();
                                if (ccc && ccc.ApplyToTargetCharacter)
                                {
                                    // The colour animation is keyed by this component's instance
                                    // id. DestroyCoroutine removes it with the same key.
                                    Character.AddColorAniComp(GetInstanceID(), ccc.StartColor, ccc.EndColor,
                                        ccc.AddColor, ccc.Frequency, ccc.LifeTime);
                                }
                            }

                            var eff = TGEffectsTable.Instance.GetEffect(effIndex);

                            BoneFollower boneFollowerTarget = EffectObj.GetComponent<BoneFollower>();
                            // An existing BoneFollower on the prefab is kept with its settings. A
                            // newly added one does not copy bone rotation.
                            if (boneFollowerTarget == null)
                            {
                                boneFollowerTarget = EffectObj.AddComponent<BoneFollower>();
                                boneFollowerTarget.followBoneRotation = false;
                            }

                            // The effect tracks the bone named in the effect table on the
                            // character's skeleton. It is also parented to this object, which
                            // Update moves along with the character.
                            boneFollowerTarget.boneName = eff.AttatchingTo;
                            boneFollowerTarget.skeletonRenderer = Character.GetComponentInChildren<SkeletonRenderer>();

                            EffectObj.transform.parent = this.transform;
                            EffectObj.transform.localScale = Vector3.one;
                            EffectObj.transform.localPosition = Vector3.zero;
                        }
                    }
                }
            }

        }

        // Runs the opening table effects after the visual is set up. Reset returns immediately
        // unless this client controls the battle.
        Reset();

        //frozen
        if (EffectTable.Type == TGEnums.ContEffTypes.Frozen)
        {
            // Key 9 is the key that DoDestroy and HitAndDestroy pass to RemoveColorComp. A
            // lifetime of -1f is passed, so the colour stays until that removal.
            if(Character)
                Character.AddColorAniComp(9
                    , TGColorPropKey.FrozenColorStart, TGColorPropKey.FrozenColorEnd, false, 1.2f, -1f
                );
        }

        // ignore ani
        if (EffectTable.IsIgnoreAni)
        {
            if (Character)
            {
                var anim = Character.GetComponentInChildren<SkeletonAnimation>();
                if (anim != null)
                {
                    // Setting AdditionalTimeScale to 0 freezes the character's skeleton. Both
                    // DoDestroy and HitAndDestroy set it back to 1.
                    anim.AdditionalTimeScale = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Applies the table effects that belong to the start of the effect: idle animation, buff text,
    /// begin effect, shield value and HP buffs. It does nothing on clients that do not control the
    /// battle, or when there is no target.
    /// </summary>
    public void Reset()
    {
        if (!TGBattle.Instance.NeedControlBattle)	return;

        if (Character == null)   return;

        // An empty IdleAni means the character's current animation is left running.
        if (EffectTable.IdleAni != string.Empty)
            Character.PlayAnimation(EffectTable.IdleAni, true);

        if (EffectTable.ApplyingText.Type != TGEnums.ContEffApplyingTextTypes.None)
            Character.m_CharacterUI.PlayBuffUIEffect(EffectTable.ApplyingText.Text, EffectTable.ApplyingText.Type);

        PlayEffect(Character.transform.position, EffectTable.Effects.Begin);

        if(EffectTable.Type == TGEnums.ContEffTypes.Shield)
        {
            ShieldHP = Caster.ATK;
        }

        var buffItems = EffectTable.Buff.BuffItems;

        for(int i=0; i < buffItems.Count; ++i)
        {
            // Only HP-targeted buff items change HP here. Other stats are left to code that reads
            // EffectTable.Buff.
            if(buffItems[i].Target == TGEnums.StatTypes.HP)
            {
                // The caster's MAXHP is used as the base, and the resulting ratio is applied to
                // the target's current HP. Example: originHP 200 and Caster.MAXHP 1200 give
                // 200/1000 = 0.2, so a target at 500 HP is set to (int)(500 + 100) = 600.
                float originHP = Caster.GetAddHPBuffValue(this, buffItems[i].CalcType, buffItems[i].Value);

                // 시작시 HP 증가량
                var increase =  originHP / (Caster.MAXHP - originHP );

                Character.SetHP((int)(Character.HP + increase * Character.HP), null, null, true, false, 0, false, -1, -1, -1, true, -2);
                Character.ReservedHP = Character.HP; // 예약 HP를 바꾸어주기
            }
        }
    }

    void Update()
    {
        if(Target == EffectTarget.Character)
        {
            if (Character != null)
            {
                // Re-placed every frame at the character's local position, pushed along Z by
                // DepthForEffect so the effect draws at a separate depth from the character.
                transform.localPosition = Character.transform.localPosition + Vector3.forward * TGGlobal.DepthForEffect;
            }
        }
    }

    /// <summary>
    /// Ends the effect normally. It notifies the subscriber, plays "end", undoes the morph, skill
    /// swap, animation freeze and freeze colour, and schedules destruction. On controlling clients
    /// it then relays the removal in raids and takes back the HP buff.
    /// </summary>
    public void DoDestroy()
    {
        if (OnDestroyCallback != null)
        {
            OnDestroyCallback(this);
        }

        // Setting the Spine animation to "end" stops the Complete handler from switching to idle,
        // because it only reacts after "start".
        if(GetComponentInChildren<SkeletonAnimation>() != null)
            PlayAnimation("end");

        Animator animator = GetComponentInChildren<Animator>();

        if (animator != null)
            animator.Play("end");   

        if (Character != null)
            PlayEffect(Character.transform.position, EffectTable.Effects.End);

        // Morph and ModifySkill are applied only on the character path in Start, so they are
        // undone only for non-ground effects.
        if (Target != EffectTarget.Ground)
        {
            if (EffectTable.Type == TGEnums.ContEffTypes.Morph)
            {
                if(Character)
                    Character.IsMorph = false;
            }

            if(EffectTable.Type == TGEnums.ContEffTypes.ModifySkill)
            {
                if(Character)
                Character.RecoverSkill(EffectTable.ModifySkill.Index);
            }
        }

        if (EffectTable.IsIgnoreAni && Character)
        {
            var anim = Character.GetComponentInChildren<SkeletonAnimation>();
            if (anim != null)
            {
                anim.AdditionalTimeScale = 1f;
            }
        }

        // The coroutine waits one second before destroying anything, which gives the "end"
        // animations and End effect time to play. Removal from the manager's list happens
        // immediately.
        StartCoroutine(DestroyCoroutine());

        TGContinousEffectManager.Instance.EffectList.Remove(this);

        if (EffectTable.Type == TGEnums.ContEffTypes.Frozen)
        {
            if(Character)
                Character.RemoveColorComp(9);
        }

        //전파용
        if (!TGBattle.Instance.NeedControlBattle) return;
        if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
        {
            TGRaidManager.Instance.ReqC2CSendRelayRaidBuff(EffectTable.Index, Character.SlotPosition, Character.SlotPosition
                , false);
        }

        if(Character)
        {
            // Reverses the HP buff with originHP / (MAXHP + originHP). Example: originHP 200 and
            // Caster.MAXHP 1200 give 200/1400 ≈ 0.1429, so a target at 600 HP becomes (int)(600 −
            // 85.7) = 514.
            var buffItems = EffectTable.Buff.BuffItems;

            for( int i=0; i < buffItems.Count; ++i)
            {
                if (buffItems[i].Target == TGEnums.StatTypes.HP)
                {
                    float originHP = Caster.GetAddHPBuffValue(this,
                        buffItems[i].CalcType, buffItems[i].Value);

                    var increase = originHP / (Caster.MAXHP + originHP);

                    Character.SetHP((int)(Character.HP - increase * Character.HP), null, null, false, false, 0, false, -1, -1, -1, true, -2);
                    Character.ReservedHP = Character.HP; // 예약 HP를 바꾸어주기
                }
            }
        }

    }

    /// <summary>
    /// Ends the effect as if it had been broken by a hit. It plays "hit" instead of "end" and
    /// zeroes RemainTurn. It does not undo morph, skill swap or HP buffs, and it does not call
    /// OnDestroyCallback directly. It only runs on clients that control the battle.
    /// </summary>
    public void HitAndDestroy()
    {
        if (!TGBattle.Instance.NeedControlBattle)	return;

        RemainTurn = 0f;

        if (GetComponentInChildren<Animator>() != null)
            GetComponentInChildren<Animator>().Play("hit");

        // The hit state is also played on any Animator under the spine effect handler.
        if (spineEffectHandler != null && spineEffectHandler.GetComponentInChildren<Animator>())
            spineEffectHandler.GetComponentInChildren<Animator>().Play("hit");

        if (Character != null)
            PlayEffect(Character.transform.position, EffectTable.Effects.End);

        if (EffectTable.IsIgnoreAni)
        {
            var anim = Character.GetComponentInChildren<SkeletonAnimation>();
            if (anim != null)
            {
                anim.AdditionalTimeScale = 1f;
            }
        }

        StartCoroutine(DestroyCoroutine());

        TGContinousEffectManager.Instance.EffectList.Remove(this);

        // Clears the key-9 colour whatever the effect type, whereas DoDestroy does this only for
        // Frozen.
        if(Character)
            Character.RemoveColorComp(9);

        if (!TGBattle.Instance.NeedControlBattle) return;
        if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
        {
            TGRaidManager.Instance.ReqC2CSendRelayRaidBuff(EffectTable.Index, Character.SlotPosition, Character.SlotPosition
                , false);
        }
    }

    /// <summary>
    /// Waits one second and then tears down in this order: instance-keyed colour, then the effect
    /// visual, then this GameObject, whose OnDestroy fires the callback and unhooks Spine.
    /// </summary>
    IEnumerator DestroyCoroutine()
    {
        yield return TGUtil.GetWaitForSeconds(1.0f);

        if (Character != null && EffectObj != null)
        {
            var colorChanger = EffectObj.GetComponent<TGCharacterColorChanger>();
            // The colour was only added in Start when the loaded effect carried a
            // TGCharacterColorChanger, so its presence decides whether there is anything to
            // remove.
            if (colorChanger)
            {
                Character.RemoveColorComp(GetInstanceID());
            }
        }

        if (spineEffectHandler != null)
        {
            // When spineEffectHandler is set, that component is destroyed instead of EffectObj.
            // Both are children, though, and are removed with this GameObject anyway.
            Destroy(spineEffectHandler);
        }
        else if (EffectObj != null)
        {
            Destroy(EffectObj);
        }
        Destroy(gameObject);
    }

    public void PlayAnimation(string InName)
    {
        // Plays the named Spine animation once, without looping. Assigning AnimationName is what
        // starts it.
        SkeletonAnimation Target = GetComponentInChildren<SkeletonAnimation>();
        if (Target != null)
        {
            Target.loop = false;
            Target.AnimationName = InName;
        }
    }

    public void CompleteSkeletonAnimation(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        SkeletonAnimation Target = GetComponentInChildren<SkeletonAnimation>();

        // Only the end of "start" leads to looping "idle". Completions of "end", "hit" or "idle"
        // change nothing.
        if (Target.AnimationName == "start")
        {
            Target.loop = true;
            Target.AnimationName = "idle";
        }
    }

    public void CompleteAnimation()
    {
        Animation Target = GetComponentInChildren<Animation>();
        if (Target != null)
        {
            Target.Play("idle");
        }
    }

    /// <summary>
    /// Deals one damage tick from the caster to InTarget, scaled from the stat in DOT.CasterStat by
    /// DOT.Value. It shows the number, the matching effect, sound and animation, and then writes HP
    /// and ReservedHP.
    /// </summary>
    void ApplyDot(TGBattleCharacter InTarget)
    {
        if (!TGBattle.Instance.NeedControlBattle) return;

        TGDamageCalculator.DamageInfo DamageInfo = TGDamageCalculator.CalcDamage(Caster, InTarget, EffectTable.DOT.CasterStat, TGEnums.IntensityAdjTypes.Multiply, EffectTable.DOT.Value, 0f);

        InTarget.CreateDamageNumEffect(DamageInfo, Caster.CharacterTable.Stats.ATTR);

        // The critical and normal branches differ only in the table effect and sound they pick.
        // The animation is the same.
        if (DamageInfo.damageType == TGDamageCalculator.DamageInfo.DamageType.CRITICAL)
        {
            PlayEffect(InTarget.transform.position, EffectTable.Effects.Critical);
            InTarget.PlayAnimation(EffectTable.ApplyingAni, false);
            TGSoundManager.Instance.PlayBattleSound(EffectTable.SoundEffects.Critical);
        }
        else
        {
            PlayEffect(InTarget.transform.position, EffectTable.Effects.Hit);
            InTarget.PlayAnimation(EffectTable.ApplyingAni, false);
            TGSoundManager.Instance.PlayBattleSound(EffectTable.SoundEffects.Hit);
        }

        // SetHP gets the caster, the critical flag, the effect index and the caster's team, which
        // attributes the damage to this effect and team.
        InTarget.SetHP(InTarget.HP - DamageInfo.damage, Caster, null, false
            , DamageInfo.damageType == TGDamageCalculator.DamageInfo.DamageType.CRITICAL
            , 0, true, -1, -1
            , EffectTable.Index
            , true
            , CasterCorps);
        // ReservedHP is kept equal to HP after every change in this class, so pending-HP checks
        // such as IsReservationDeath see the new value.
        InTarget.ReservedHP = InTarget.HP;
    }
    
    /// <summary>
    /// Per-tick action of the effect. It is skipped on non-controlling clients and when the target
    /// is dead or already reserved to die. Taunt, BloodSucking and Buff do nothing per tick.
    /// </summary>
    public void ApplyContinousEffect()
    {
        if (!TGBattle.Instance.NeedControlBattle) return;

        if (Character.IsDeath() || Character.IsReservationDeath())  return;

        switch (EffectTable.Type)
        {
            // Ignition damages the target and then each of the four neighbouring slots that holds
            // a character in the same battle location as the target.
            case TGEnums.ContEffTypes.Ignition:
                ApplyDot(Character);
                {
                    TGSlotPosition.BattleLocation currentBattlelocation = TGSlotPosition.GetBattlePosition(Character.SlotPosition);

                    if (TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Up) != null)
                    {
                        if (TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Up).LinkedCharacter != null)
                        {
                            if (TGSlotPosition.GetBattlePosition(Character.SlotPosition.Up) == currentBattlelocation)
                            {
                                TGBattleCharacter around = TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Up).LinkedCharacter;
                                ApplyDot(around);
                            }
                        }
                    }

                    if (TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Down) != null)
                    {
                        if (TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Down).LinkedCharacter != null)
                        {
                            if (TGSlotPosition.GetBattlePosition(Character.SlotPosition.Down) == currentBattlelocation)
                            {
                                TGBattleCharacter around = TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Down).LinkedCharacter;
                                ApplyDot(around);
                            }
                        }
                    }

                    if (TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Right) != null)
                    {
                        if (TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Right).LinkedCharacter != null)
                        {
                            if (TGSlotPosition.GetBattlePosition(Character.SlotPosition.Right) == currentBattlelocation)
                            {
                                TGBattleCharacter around = TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Right).LinkedCharacter;
                                ApplyDot(around);
                            }
                        }
                    }

                    if (TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Left) != null)
                    {
                        if (TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Left).LinkedCharacter != null)
                        {
                            if (TGSlotPosition.GetBattlePosition(Character.SlotPosition.Left) == currentBattlelocation)
                            {
                                TGBattleCharacter around = TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Left).LinkedCharacter;
                                ApplyDot(around);
                            }
                        }
                    }
                }
                break;
            case TGEnums.ContEffTypes.DOT:
                ApplyDot(Character);
                break;
            case TGEnums.ContEffTypes.Taunt: break;
            case TGEnums.ContEffTypes.BloodSucking: break;

            case TGEnums.ContEffTypes.Buff: break;
            case TGEnums.ContEffTypes.DotHeal:
                // Heal is the caster's ATK times DotHeal.Value only when the stat is ATK,
                // otherwise 0. It is clamped to missing HP: at 900/1000 HP with a 250 heal, only
                // 100 is shown and applied.
                int HealAmount = 0;

                // Reads the cached field, not the lazy EffectTable property. This relies on the
                // table having been loaded earlier, as Start and Reset do.
                if (CurEffectTable.DotHeal.CasterStat == TGEnums.StatTypes.ATK)
                    HealAmount = (int)((Caster.CharacterInfo.ATK * CurEffectTable.DotHeal.Value));

                if (Character.HP + HealAmount > Character.MAXHP)
                    HealAmount = Character.MAXHP - Character.HP;

                Character.CreateHealNumEffect(HealAmount);
                Character.SetHP(Character.HP + HealAmount, Caster, null, true, false, 0, true, -1, -1, -1, true, -2);
                Character.ReservedHP = Character.HP;
                break;
            // DOTinfection damages only its own target. Each qualifying neighbour then gets an
            // independent roll, and a roll under DOT.InfectProb adds the same effect from the same
            // caster to that neighbour. With InfectProb 0.3, each neighbour is infected about 30%
            // of the time.
            case TGEnums.ContEffTypes.DOTinfection:
                {
                    ApplyDot(Character);

                    TGSlotPosition.BattleLocation currentBattlelocation = TGSlotPosition.GetBattlePosition(Character.SlotPosition);

                    if (TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Up) != null)
                    {
                        if (TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Up).LinkedCharacter != null)
                        {
                            if (TGSlotPosition.GetBattlePosition(Character.SlotPosition.Up) == currentBattlelocation)
                            {
                                var prob = UnityEngine.Random.Range(0f, 1f);
                                if (prob < EffectTable.DOT.InfectProb)
                                {
                                    TGBattleCharacter around = TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Up).LinkedCharacter;
                                    // AddContEffect goes through the manager, so the new effect on
                                    // the neighbour starts its own Start/Reset sequence.
                                    TGContinousEffectManager.Instance.AddContEffect(EffectTable.Index, Caster, around);
                                }
                            }
                        }
                    }

                    if (TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Down) != null)
                    {
                        if (TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Down).LinkedCharacter != null)
                        {
                            if (TGSlotPosition.GetBattlePosition(Character.SlotPosition.Down) == currentBattlelocation)
                            {
                                var prob = UnityEngine.Random.Range(0f, 1f);
                                if (prob < EffectTable.DOT.InfectProb)
                                {
                                    TGBattleCharacter around = TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Down).LinkedCharacter;
                                    TGContinousEffectManager.Instance.AddContEffect(EffectTable.Index, Caster, around);
                                }
                            }
                        }
                    }                   

                    if (TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Right) != null)
                    {
                        if (TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Right).LinkedCharacter != null)
                        {
                            if (TGSlotPosition.GetBattlePosition(Character.SlotPosition.Right) == currentBattlelocation)
                            {
                                var prob = UnityEngine.Random.Range(0f, 1f);
                                if (prob < EffectTable.DOT.InfectProb)
                                {
                                    TGBattleCharacter around = TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Right).LinkedCharacter;
                                    TGContinousEffectManager.Instance.AddContEffect(EffectTable.Index, Caster, around);
                                }
                            }
                        }
                    }

                    if (TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Left) != null)
                    {
                        if (TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Left).LinkedCharacter != null)
                        {
                            if (TGSlotPosition.GetBattlePosition(Character.SlotPosition.Left) == currentBattlelocation)
                            {
                                var prob = UnityEngine.Random.Range(0f, 1f);
                                if (prob < EffectTable.DOT.InfectProb)
                                {
                                    TGBattleCharacter around = TGBattleSlotManager.Instance.GetSlot(Character.SlotPosition.Left).LinkedCharacter;
                                    TGContinousEffectManager.Instance.AddContEffect(EffectTable.Index, Caster, around);
                                }
                            }
                        }
                    }
                }
                break;
        }
    }

	/// <param name="effectIndex">TGBattleHighLightManager.Instance.ParticleEffect[index]</param>
	public GameObject PlayEffect(Vector3 TargetPos, int effectIndex)
	{
		// Both -1 and 0 mean no effect, and null is returned for either. The spawned object is not
		// tracked by this component, so any cleanup is up to the prefab or the caller.
		if (effectIndex == -1) { return null; }
		if (effectIndex == 0) { return null; }

		GameObject EffectObj = TGBattleEffectHelper.Instance.LoadEffect(effectIndex);

		if (EffectObj != null)
		{
			// Parented to the character root. TargetPos plus the offset of the bone named in the
			// effect table becomes the local position.
			EffectObj.transform.parent = TGBattle.Instance.CharacterRoot.transform;
			EffectObj.transform.localPosition = TargetPos + Character.GetBonePosition( TGEffectsTable.Instance.GetEffect( effectIndex ).AttatchingTo );
			EffectObj.transform.localScale = new Vector3(1f, 1f, 1f);
		}

		return EffectObj;
	}

    /// <summary>
    /// Starts TGPinPoint on both the status effect object and the spine handler's effect object,
    /// whichever exist. RemovePinPoint stops the same pair.
    /// </summary>
    public void AddPinPoint()
    {
        if (EffectObj)
            TGPinPoint.AddAndStart(EffectObj);

        if (spineEffectHandler && spineEffectHandler.EffectObject)
        {
            TGPinPoint.AddAndStart(spineEffectHandler.EffectObject);
        }
    }

    public void RemovePinPoint()
    {
        if(EffectObj)
            TGPinPoint.PinPointStop(EffectObj);

        if(spineEffectHandler && spineEffectHandler.EffectObject)
        {
            TGPinPoint.PinPointStop(spineEffectHandler.EffectObject);
        }
    }
}
