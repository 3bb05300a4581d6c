using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// The IsFriendly flag drives almost every branch below: it picks the team dictionary
/// (m_allies[CorpsNum] or m_enemies), the slot geometry, and which stat formula applies.
/// </summary>
[AddComponentMenu("TG/Battle/BattleCharacter")]
public class TGBattleCharacter : TGCharacterBase
{
    /// <summary>
    /// True for the player's side. It selects the per-corps party tables for slot geometry and the
    /// leader, formation and god bonus formulas for stats.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public bool IsFriendly;
    [NonSerialized]
    [HideInInspector]
    public bool IsHelper;
    /// <summary>
    /// When set, CharacterInfo returns this object ahead of any cached or lazily built info.
    /// DestroyAnimation also does not mark an ally death for a character that has it.
    /// </summary>
    public TGCharacterInfo HelperCharacterInfo;
    /// <summary>
    /// When set, MAXHP reports 10000000, and SetHP and SyncRaidCharacterHP refill HP to MAXHP
    /// whenever it reaches 0, so the character is never destroyed through HP loss.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public bool IsUndying;
    /// <summary>
    /// Per-slot stage data for enemies. When its StatType string equals a stat's enum name, that
    /// Base stat is multiplied by ADJ and truncated to an integer; only one stat can match.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public TGStagesTable.Stage.sBattles.sBattle.sAIParty.sRow.sCol ColData;
    /// <summary>
    /// Party index on the friendly side. It indexes PartyPositions, PartyDirections, PartyRights,
    /// m_allies, raid CorpsDatas, UltiGauges and the Aggro list, so it must be valid for each of
    /// them.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public int CorpsNum;
    /// <summary>
    /// Passed as the experience value when CharacterInfo builds a fresh TGCharacterInfo for a
    /// character with no inventory entry.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public int EXP;
    /// <summary>
    /// Current HP. Only SetHP and SyncRaidCharacterHP write it, and both clamp it to the range
    /// 0..MAXHP.
    /// </summary>
    protected int m_HP;
    /// <summary>
    /// SUMMON makes MAXHP return SummonerHP, skips the idle animation in Start, drains HP each
    /// TurnEnd, and routes death through NeedDestroySummonChar instead of DestroyAnimation.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public TGBattleCharacter.CharacterTypeEnum CharacterType;
    [NonSerialized]
    [HideInInspector]
    public TGSkillBase SummonerSkill;
    /// <summary>
    /// Turns a summon has left. TurnEnd decrements it, and the summon is destroyed once it reaches
    /// 0 or below.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public int LifeTurn;
    /// <summary>
    /// Divisor for a summon's per-turn HP drain in TurnEnd (MAXHP / MaxTurn in integer division).
    /// It must be non-zero for summons.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public int MaxTurn;
    [NonSerialized]
    [HideInInspector]
    public int SummonerMagic;
    /// <summary>
    /// Used directly as MAXHP for summons, bypassing every stat formula.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public int SummonerHP;
    /// <summary>
    /// Character table row whose prefab and active skills replace the character's own while IsMorph
    /// is true.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public int MorphID;
    private bool _IsMorph;
    /// <summary>
    /// SetActiveSkill moves the previous value into BeforeSkill before replacing it.
    /// </summary>
    public TGSkillBase CurrentSkill;
    public TGSkillBase BeforeSkill;
    /// <summary>
    /// Kept apart from Skills. TurnEnd counts its RemainTurn down, and IsUltiEnable requires
    /// RemainTurn to be 0 or below.
    /// </summary>
    public TGSkillBase UltiSkill;
    public TGSkillBase PassiveSkill;
    public TGSkillBase CurrentChargeSkill;
    /// <summary>
    /// Boss adjustment data. When present, it scales enemy stats, sets the sprite scale, supplies
    /// phase skills, and the BossAdj setter starts BossProcedure.
    /// </summary>
    private TGBossadjsTable.BossAdj _BossAdj;
    /// <summary>
    /// Floating HP display for this character. It is destroyed together with the character in
    /// OnDestroy and DestroyCharacter.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public TGBattleCharacterUI m_CharacterUI;
    private float _RemainActionTime;
    /// <summary>
    /// Set once death handling has begun. It makes IsDeath return true and stops CheckDestroy,
    /// TurnEnd and the danger-colour code from running death logic again.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public bool Destroyed;
    /// <summary>
    /// Counter that WaitInvoke consumes one unit of per call. Something outside this class must
    /// raise it for WaitInvoke to return early.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public int InvokeCount;
    /// <summary>
    /// Seconds WaitInvoke has spent waiting. It is reset at each call and compared against a
    /// 5-second limit.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public float AccumTime;
    /// <summary>
    /// Accumulated damage per raid corps, indexed by CorpsNum. Start only allocates it for raid
    /// enemies (one zero per corps), so it stays null for everyone else.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public List<int> Aggro;
    /// <summary>
    /// The raid corps this enemy currently attacks. SetTargetCoprsNum changes it, and
    /// RotateToTarget turns toward it.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public int TargetCorpsNum;
    public int TotemAttack;
    public int TotemMagic;
    /// <summary>
    /// Cached info, filled lazily by CharacterInfo or directly by SetCharInfo.
    /// </summary>
    private TGCharacterInfo _charInfo;
    /// <summary>
    /// When true, every Base stat getter returns the raw CharacterInfo value with no leader,
    /// formation, passive, god, boss or EventCharADJ modifiers.
    /// </summary>
    public bool IsMaster;
    /// <summary>
    /// Extra action time carried into the next turn. TurnEnd subtracts it from RemainActionTime
    /// once and then clears it.
    /// </summary>
    public float SavedActionTime;
    public float ReservationSavedActionTime;
    [NonSerialized]
    [HideInInspector]
    public float ReservationActionTime;
    /// <summary>
    /// Predicted HP after pending actions, read through ReservedHP. IsReservationDeath is true when
    /// it is 0 or below.
    /// </summary>
    private int _ReservationHP;
    /// <summary>
    /// Cleared at every TurnEnd, together with IsCheckCont.
    /// </summary>
    public bool IsBridge;
    public bool IsReAttack;
    public bool IsFirstTurn;
    public bool IsCheckCont;
    /// <summary>
    /// In raid mode, StickToGround runs only once per character; this flag records that the first
    /// run happened.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    private bool StickGroundCalled;
    private int Count;
    /// <summary>
    /// Loop condition for PlayWhirlWind. StopWhirlWindAnim clears it to end the spin.
    /// </summary>
    private bool IsWhirlWindAnim;
    /// <summary>
    /// -1 means the hero has no inventory entry, so CharacterInfo builds info from the table index
    /// and EXP instead of asking TGHeroes.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public long InventoryID = -1L;
    /// <summary>
    /// Final multiplier on BaseHP, BaseATK and BaseDEF before rounding. The default of 1 leaves
    /// them unchanged; the other stats ignore it.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public float EventCharADJ = 1f;
    [NonSerialized]
    [HideInInspector]
    public long ArenaSpawnID = -1L;
    /// <summary>
    /// Pending hit data keyed by an int. DestroyAnimation waits until this is empty before playing
    /// the death animation.
    /// </summary>
    public Dictionary<int, TGDamageCalculator.DamageInfo> HitInfos = new Dictionary<int, TGDamageCalculator.DamageInfo>();
    /// <summary>
    /// (0,0) doubles as the not-yet-placed value: StickToGround skips a character sitting there.
    /// </summary>
    public TGSlotPosition _SlotPosition = new TGSlotPosition(0, 0);
    /// <summary>
    /// CreateSprite switches this to "idle" when the loaded resource lacks the battle idle
    /// animation.
    /// </summary>
    private string DefaultIdleName = "battle_idle";
    /// <summary>
    /// Index 0 is the normal attack (GetNormalAttack and the default in GetBestSkill). CreateSkills
    /// appends in character-table order, which ModifySkill, RecoverSkill and WriteData/ReadData
    /// rely on when they address skills by index.
    /// </summary>
    public List<TGSkillBase> Skills = new List<TGSkillBase>();
    public List<TGPassiveskillsTable.Passive> Passives = new List<TGPassiveskillsTable.Passive>();
    [NonSerialized]
    [HideInInspector]
    public List<Vector3> pathNodes = new List<Vector3>();
    /// <summary>
    /// Facing used only by raid enemies, through SlotDirection and UpdateSprite. Change it through
    /// SetDirection so the sprite is refreshed.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    private TGSlotPosition _Direction = new TGSlotPosition(-1, 0);
    public TGBattleCharacter()
    {
    }

    /// <summary>
    /// Centre slot of this character's formation: a per-corps party position for allies, or the
    /// single enemy centre.
    /// </summary>
    public TGSlotPosition PartyCenter
    {
        get
        {
            if (this.IsFriendly)
            {
                return TGSlotPosition.PartyPositions[this.CorpsNum];
            }
            return TGSlotPosition.EnemyCenter;
        }
    }

    /// <summary>
    /// Forward direction of the formation. Raid enemies use their own _Direction, which
    /// RotateToTarget turns toward the target corps; other enemies share the fixed enemy direction.
    /// </summary>
    public TGSlotPosition SlotDirection
    {
        get
        {
            if (this.IsFriendly)
            {
                return TGSlotPosition.PartyDirections[this.CorpsNum];
            }
            if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
            {
                return this.Direction;
            }
            return TGSlotPosition.EnemyDirection;
        }
    }

    public TGSlotPosition SlotRight
    {
        get
        {
            if (this.IsFriendly)
            {
                return TGSlotPosition.PartyRights[this.CorpsNum];
            }
            return TGSlotPosition.EnemyRight;
        }
    }

    /// <summary>
    /// The first line is the row one step forward of the centre, at offsets -right, 0 and +right.
    /// For example, with centre (cx,cy), direction (0,1) and right (1,0), the matching slots are
    /// (cx+1,cy+1), (cx,cy+1) and (cx-1,cy+1).
    /// </summary>
    public bool IsFirstLine
    {
        get
        {
            if (!this.IsFriendly)
            {
                if (this.SlotPosition.Equals(TGSlotPosition.EnemyCenter + TGSlotPosition.EnemyDirection + TGSlotPosition.EnemyRight))
                {
                    return true;
                }
                if (this.SlotPosition.Equals(TGSlotPosition.EnemyCenter + TGSlotPosition.EnemyDirection))
                {
                    return true;
                }
                if (this.SlotPosition.Equals(TGSlotPosition.EnemyCenter + TGSlotPosition.EnemyDirection - TGSlotPosition.EnemyRight))
                {
                    return true;
                }
                return false;
            }
            else
            {
                if (this.SlotPosition.Equals(TGSlotPosition.PartyPositions[this.CorpsNum] + TGSlotPosition.PartyDirections[this.CorpsNum] + TGSlotPosition.PartyRights[this.CorpsNum]))
                {
                    return true;
                }
                if (this.SlotPosition.Equals(TGSlotPosition.PartyPositions[this.CorpsNum] + TGSlotPosition.PartyDirections[this.CorpsNum]))
                {
                    return true;
                }
                if (this.SlotPosition.Equals(TGSlotPosition.PartyPositions[this.CorpsNum] + TGSlotPosition.PartyDirections[this.CorpsNum] - TGSlotPosition.PartyRights[this.CorpsNum]))
                {
                    return true;
                }
                return false;
            }
        }
    }

    /// <summary>
    /// The second line is the centre row itself: the centre and the slots one step to either side
    /// along the right vector.
    /// </summary>
    public bool IsSecondLine
    {
        get
        {
            if (!this.IsFriendly)
            {
                if (this.SlotPosition.Equals(TGSlotPosition.EnemyCenter + TGSlotPosition.EnemyRight))
                {
                    return true;
                }
                if (this.SlotPosition.Equals(TGSlotPosition.EnemyCenter))
                {
                    return true;
                }
                if (this.SlotPosition.Equals(TGSlotPosition.EnemyCenter - TGSlotPosition.EnemyRight))
                {
                    return true;
                }
                return false;
            }
            else
            {
                if (this.SlotPosition.Equals(TGSlotPosition.PartyPositions[this.CorpsNum] + TGSlotPosition.PartyRights[this.CorpsNum]))
                {
                    return true;
                }
                if (this.SlotPosition.Equals(TGSlotPosition.PartyPositions[this.CorpsNum]))
                {
                    return true;
                }
                if (this.SlotPosition.Equals(TGSlotPosition.PartyPositions[this.CorpsNum] - TGSlotPosition.PartyRights[this.CorpsNum]))
                {
                    return true;
                }
                return false;
            }
        }
    }

    /// <summary>
    /// The third line is the row one step behind the centre (centre minus direction), again at
    /// offsets -right, 0 and +right.
    /// </summary>
    public bool IsThirdLine
    {
        get
        {
            if (!this.IsFriendly)
            {
                if (this.SlotPosition.Equals(TGSlotPosition.EnemyCenter - TGSlotPosition.EnemyDirection + TGSlotPosition.EnemyRight))
                {
                    return true;
                }
                if (this.SlotPosition.Equals(TGSlotPosition.EnemyCenter - TGSlotPosition.EnemyDirection))
                {
                    return true;
                }
                if (this.SlotPosition.Equals(TGSlotPosition.EnemyCenter - TGSlotPosition.EnemyDirection - TGSlotPosition.EnemyRight))
                {
                    return true;
                }
                return false;
            }
            else
            {
                if (this.SlotPosition.Equals(TGSlotPosition.PartyPositions[this.CorpsNum] - TGSlotPosition.PartyDirections[this.CorpsNum] + TGSlotPosition.PartyRights[this.CorpsNum]))
                {
                    return true;
                }
                if (this.SlotPosition.Equals(TGSlotPosition.PartyPositions[this.CorpsNum] - TGSlotPosition.PartyDirections[this.CorpsNum]))
                {
                    return true;
                }
                if (this.SlotPosition.Equals(TGSlotPosition.PartyPositions[this.CorpsNum] - TGSlotPosition.PartyDirections[this.CorpsNum] - TGSlotPosition.PartyRights[this.CorpsNum]))
                {
                    return true;
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Switching on keeps the original resource hidden and builds the MorphID sprite and skills.
    /// Switching off restores the original resource and the table skills, but only while the
    /// character is alive.
    /// </summary>
    public bool IsMorph
    {
        get
        {
            return this._IsMorph;
        }
        set
        {
            if (this._IsMorph != value)
            {
                // The flag must be stored before CreateSprite, because CreateSprite reads IsMorph
                // to decide whether to load the MorphID prefab.
                this._IsMorph = value;
                if (this._IsMorph)
                {
                    this.OriCharResource = this.CharResource;
                    this.OriCharResource.SetActive(false);
                    this.CreateSprite(true);
                    this.PlayAnimation("idle", true);
                    this.UpdateSprite();
                    // Only the Skills list is swapped. UltiSkill is left as it was, and the morph
                    // skills are created without the SkillLevel offset that CreateSkills applies.
                    this.Skills.Clear();
                    TGCharsTable.Character character = TGCharsTable.Instance.GetCharacter(this.MorphID);
                    for (int i = 0; i < character.Skills.Actives.Count; i++)
                    {
                        this.Skills.Add(TGSkillFactory.Instance.CreateSkill(character.Skills.Actives[i].Skill.Value, character.Skills.Actives[i].Skill.Ani, this));
                    }
                }
                else if (!this.IsDeath() && !this.IsReservationDeath())
                {
                    // The morph resource is destroyed before the saved original is put back, so
                    // only one resource stays active.
                    this.CharResource.DestroyResource();
                    this.CharResource = null;
                    this.CharResource = this.OriCharResource;
                    this.CharResource.SetActive(true);
                    this.ResetShadow(Vector3.one);
                    this.PlayAnimation("idle", true);
                    this.UpdateSprite();
                    this.Skills.Clear();
                    this.CreateSkills();
                }
                else
                {
                    // A dead or reservation-dead character keeps the morph flag, so no resource
                    // swap or skill rebuild runs on a dying character.
                    this._IsMorph = true;
                }
            }
        }
    }

    /// <summary>
    /// Each non-null assignment starts another BossProcedure coroutine, which keeps trying UseUlti
    /// every frame. Assigning null, as OnDestroy does, starts nothing.
    /// </summary>
    public TGBossadjsTable.BossAdj BossAdj
    {
        get
        {
            return this._BossAdj;
        }
        set
        {
            this._BossAdj = value;
            if (this._BossAdj != null)
            {
                base.StartCoroutine(this.BossProcedure());
            }
        }
    }
    public TGSlotPosition Direction
    {
        get
        {
            return this._Direction;
        }
    }

    /// <summary>
    /// Stores the raid facing and redraws the sprite immediately, so the shown angle matches the
    /// new direction.
    /// </summary>
    public void SetDirection(TGSlotPosition newDirection)
    {
        this._Direction = newDirection;
        this.UpdateSprite();
    }

    /// <summary>
    /// Overrides the cached info that CharacterInfo returns. HelperCharacterInfo still takes
    /// precedence.
    /// </summary>
    public void SetCharInfo(TGCharacterInfo info)
    {
        this._charInfo = info;
    }

    /// <summary>
    /// Resolution order: helper info, then the cached value, then a lazily built value. Friendly
    /// characters with an InventoryID use the hero's info; all others build info from
    /// CharacterTable.Index and EXP.
    /// </summary>
    public virtual TGCharacterInfo CharacterInfo
    {
        get
        {
            if (this.HelperCharacterInfo != null)
            {
                return this.HelperCharacterInfo;
            }
            if (this._charInfo == null)
            {
                if (this.IsFriendly)
                {
                    if (this.InventoryID != -1L)
                    {
                        this._charInfo = TGHeroes.Instance.GetHero(this.InventoryID).CharacterInfo;
                    }
                    else
                    {
                        this._charInfo = new TGCharacterInfo(this.CharacterTable.Index, this.EXP, 0, 0L, 0L, 0L, 0, 0L, 0, null, true);
                    }
                }
                else
                {
                    this._charInfo = new TGCharacterInfo(this.CharacterTable.Index, this.EXP, 0, 0L, 0L, 0L, 0, 0L, 0, null, false);
                    // Enemy info is built with bonus stats turned off, so only table growth
                    // applies before the enemy branches of the Base getters.
                    this._charInfo.NeedUseBonusStat = false;
                }
            }
            return this._charInfo;
        }
    }

    public float RemainActionTime
    {
        get
        {
            return this._RemainActionTime;
        }
        set
        {
            this._RemainActionTime = value;
        }
    }

    /// <summary>
    /// Local position relative to the parent transform, not world space.
    /// </summary>
    public Vector3 Position
    {
        get
        {
            return base.transform.localPosition;
        }
        set
        {
            base.transform.localPosition = value;
        }
    }

    /// <summary>
    /// Replaces the skill in slot InIndex with a newly created skill. An empty InAnim falls back to
    /// the animation listed for that slot in the character table.
    /// </summary>
    public void ModifySkill(int InIndex, int InSkillIndex, string InAnim)
    {
        if (InAnim == string.Empty)
        {
            InAnim = this.CharacterTable.Skills.Actives[InIndex].Skill.Ani;
        }
        this.Skills[InIndex] = TGSkillFactory.Instance.CreateSkill(InSkillIndex, InAnim, this);
    }

    /// <summary>
    /// Rebuilds slot InIndex from the character table, without the SkillLevel offset. It does
    /// nothing for dead, reservation-dead or morphed characters, so a morph's skill set is not
    /// overwritten.
    /// </summary>
    public void RecoverSkill(int InIndex)
    {
        if (this.IsDeath() || this.IsReservationDeath())
        {
            return;
        }
        if (this.IsMorph)
        {
            return;
        }
        this.Skills[InIndex] = TGSkillFactory.Instance.CreateSkill(this.CharacterTable.Skills.Actives[InIndex].Skill.Value, this.CharacterTable.Skills.Actives[InIndex].Skill.Ani, this);
    }

    public int HP
    {
        get
        {
            return this.m_HP;
        }
    }

    /// <summary>
    /// Predicted HP. Start and SyncRaidCharacterHP set it, and the rest of the battle code adjusts
    /// it; IsReservationDeath reads it.
    /// </summary>
    public int ReservedHP
    {
        get
        {
            return this._ReservationHP;
        }
        set
        {
            this._ReservationHP = value;
        }
    }

    public int Level
    {
        get
        {
            return this.CharacterInfo.Level;
        }
    }

    /// <summary>
    /// HP buffs are measured against BaseHP, which already includes leader, formation and other
    /// bonuses, rather than against the raw info HP.
    /// </summary>
    public float GetAddHPBuffValue(TGContinousEffect InEffect, TGEnums.ContEffCalcTypes InCalcType, float InValue)
    {
        return this.GetBuffValue(InEffect, (float)this.BaseHP, InCalcType, InValue);
    }

    /// <summary>
    /// Computes the amount one buff item adds. For example, with a base of 1000 and value 0.2:
    /// CasterATK gives casterAttack*0.2, TargetMultiply gives 200, and Plus gives 0.2 as a flat
    /// amount. Any other calc type returns the base unchanged, so the whole base is added.
    /// </summary>
    private float GetBuffValue(TGContinousEffect InEffect, float InBaseStat, TGEnums.ContEffCalcTypes InCalcType, float InValue)
    {
        switch (InCalcType)
        {
            case TGEnums.ContEffCalcTypes.CasterATK:
                InBaseStat = (float)InEffect.CasterAttack * InValue;
                break;
            case TGEnums.ContEffCalcTypes.TargetMultiply:
                InBaseStat *= InValue;
                break;
            case TGEnums.ContEffCalcTypes.Plus:
                InBaseStat = InValue;
                break;
        }
        return InBaseStat;
    }

    /// <summary>
    /// Returns a fractional bonus, such as 0.2 for +20%, which callers multiply by the base stat.
    /// Dungeon mode sums the own leader skill and possibly the friend's skill. Any other mode reads
    /// the corps leader from raid data and returns 0 when no data exists.
    /// </summary>
    private float LeaderEffect(TGEnums.StatTypes InStat)
    {
        float num = 0f;
        if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_DUNGEON)
        {
            num += TGUtil.LeaderEffect(TGBattle.Instance.LeaderSkill, this.CharacterTable.Stats.ATTR, InStat);
            if (TGBattle.Instance.FriendSkill != null)
            {
                TGCharacterInfo charInfo;
                // The helper is looked up among friends, then recommended friends, then the
                // current event friend. With none found, only the own leader bonus is returned.
                if (TGStageInfos.Instance.HelperID != -1L && TGUserManager.Instance.Friends.ContainsKey(TGStageInfos.Instance.HelperID))
                {
                    charInfo = TGUserManager.Instance.Friends[TGStageInfos.Instance.HelperID].CharacterInfo;
                }
                else if (TGStageInfos.Instance.HelperID != -1L && TGUserManager.Instance.RecommendedFriends.ContainsKey(TGStageInfos.Instance.HelperID))
                {
                    charInfo = TGUserManager.Instance.RecommendedFriends[TGStageInfos.Instance.HelperID].CharacterInfo;
                }
                else
                {
                    if (TGUserManager.Instance.CurrentEventFriend == null || TGUserManager.Instance.CurrentEventFriend.CharacterInfo == null)
                    {
                        return num;
                    }
                    charInfo = TGUserManager.Instance.CurrentEventFriend.CharacterInfo;
                }

                TGMasterInfos.PartyInfo currentPartyInfo = TGMasterInfos.Instance.GetCurrentPartyInfo(false);
                TGFormationsTable.Formation formation = TGFormationsTable.Instance.GetFormation(currentPartyInfo.PartyFormation);
                // The friend slot is a flat cell index in a three-column grid. For example, 5
                // gives row 5 / 3 = 1 and column 5 % 3 = 2. The friend's leader skill counts only
                // if that cell's job can take the helper.
                int friendSlot = TGFormationsTable.Instance.GetFriendSlot(currentPartyInfo.PartyFormation);
                if (charInfo.IsAvailableBattle(formation.Rows[friendSlot / 3].Cols[friendSlot % 3].Job))
                {
                    num += TGUtil.LeaderEffect(TGBattle.Instance.FriendSkill, this.CharacterTable.Stats.ATTR, InStat);
                }
            }
        }
        else
        {
            if (TGRaidManager.Instance.CorpsDatas.Count == 0)
            {
                return num;
            }
            // CorpsNum must be a valid index into CorpsDatas here. The code only checks that the
            // list is non-empty.
            RalnoNor.PartyInfo partyInfo = TGRaidManager.Instance.CorpsDatas[this.CorpsNum];
            if (partyInfo == null)
            {
                return num;
            }
            // Guards the heros array before indexing it with LeaderCharacter.
            if (partyInfo.heros.Length <= partyInfo.LeaderCharacter)
            {
                return num;
            }
            int characterindex = partyInfo.heros[partyInfo.LeaderCharacter].characterindex;
            TGCharsTable.Character character = TGCharsTable.Instance.GetCharacter(characterindex);
            if (character != null)
            {
                TGLeaderskillsTable.LeaderSkill leaderSkill = TGLeaderskillsTable.Instance.GetLeaderSkill(character.Skills.LeaderSkill);
                num += TGUtil.LeaderEffect(leaderSkill, this.CharacterTable.Stats.ATTR, InStat);
            }
        }
        return num;
    }

    /// <summary>
    /// Returns a fractional bonus made of the formation-wide effects matching InStat plus the
    /// effect of this character's own cell, each interpolated by level. For example, Min 0.05, Max
    /// 0.15 at level 5 of 10 gives 0.10.
    /// </summary>
    private float FormationEffect(TGEnums.StatTypes InStat)
    {
        float num = 0f;
        if (TGBattle.Instance.BattleMode != TGBattle.BattleModeEnum.BM_RAID)
        {
            // Outside raids, the bonus applies only when a party formation exists and the current
            // party has its formation effect active.
            if (TGBattle.Instance.PartyFormation != null && TGMasterInfos.Instance.GetCurrentPartyInfo(false).IsActiveFormationEffect)
            {
                for (int i = 0; i < TGBattle.Instance.PartyFormation.Effects.Count; i++)
                {
                    if (InStat == TGBattle.Instance.PartyFormation.Effects[i].EffectType)
                    {
                        TGFormation.Formation formation = TGFormation.Instance.GetFormation(TGBattle.Instance.PartyFormation.Index);
                        num += Mathf.Lerp((float)formation.FormationTable.Effects[i].MinValue, (float)formation.FormationTable.Effects[i].MaxValue, (float)formation.Level / (float)formation.MaxLevel);
                    }
                }
                // Converts this character's slot to a flat cell index, read as row = index / 3 and
                // column = index % 3.
                int num2 = TGBattleSlotManager.Instance.GetIndexBySlot((TGSlotPosition.BattleLocation)this.CorpsNum, this.SlotPosition);
                if (InStat == TGBattle.Instance.PartyFormation.Rows[num2 / 3].Cols[num2 % 3].EffectType)
                {
                    TGFormation.Formation formation2 = TGFormation.Instance.GetFormation(TGBattle.Instance.PartyFormation.Index);
                    num += Mathf.Lerp((float)TGBattle.Instance.PartyFormation.Rows[num2 / 3].Cols[num2 % 3].MinValue, (float)TGBattle.Instance.PartyFormation.Rows[num2 / 3].Cols[num2 % 3].MaxValue, (float)formation2.Level / (float)formation2.MaxLevel);
                }
            }
        }
        else
        {
            if (TGRaidManager.Instance.CorpsDatas.Count == 0)
            {
                return num;
            }
            // Raid parties carry their own formation id and experience, so the level is derived
            // from experience below instead of from TGFormation.
            int formation3 = TGRaidManager.Instance.CorpsDatas[this.CorpsNum].formation.formation;
            TGFormationsTable.Formation formation4 = TGFormationsTable.Instance.GetFormation(formation3);
            if (formation4 != null && TGMasterInfos.IsActiveForfmationEffectRaid(formation4, TGRaidManager.Instance.CorpsDatas[this.CorpsNum]))
            {
                int level = 0;
                int maxLv = formation4.MaxLv;
                TGFormationexpsTable.FormationExpTable formationExpTable = TGFormationexpsTable.Instance.FormationExpTables[1];
                // Finds the level band whose ExpMin..ExpMax range contains the corps' formation
                // experience. If no band matches, level stays 0 and every lerp yields its
                // MinValue.
                for (int j = 0; j < formationExpTable.Lvs.Count; j++)
                {
                    TGFormationexpsTable.FormationExpTable.sLv sLv = formationExpTable.Lvs[j];
                    if (sLv.ExpMin <= TGRaidManager.Instance.CorpsDatas[this.CorpsNum].formation.exp && TGRaidManager.Instance.CorpsDatas[this.CorpsNum].formation.exp <= sLv.ExpMax)
                    {
                        if (sLv.Lvl > maxLv)
                        {
                            level = maxLv;
                        }
                        level = sLv.Lvl;
                        break;
                    }
                }
                if (formation4 != null)
                {
                    for (int k = 0; k < formation4.Effects.Count; k++)
                    {
                        if (InStat == formation4.Effects[k].EffectType)
                        {
                            num += Mathf.Lerp(formation4.Effects[k].MinValue, formation4.Effects[k].MaxValue, (float)level / (float)maxLv);
                        }
                    }
                    int cell = TGBattleSlotManager.Instance.GetIndexBySlot((TGSlotPosition.BattleLocation)this.CorpsNum, this.SlotPosition);
                    if (InStat == formation4.Rows[cell / 3].Cols[cell % 3].EffectType)
                    {
                        num += Mathf.Lerp((float)formation4.Rows[cell / 3].Cols[cell % 3].MinValue, (float)formation4.Rows[cell / 3].Cols[cell % 3].MaxValue, (float)level / (float)maxLv);
                    }
                }
            }
        }
        return num;
    }

    /// <summary>
    /// Lets other code read a stat by enum. ACT is truncated to int, and any unlisted stat returns
    /// 0.
    /// </summary>
    public int GetStat(TGEnums.StatTypes InStat)
    {
        switch (InStat)
        {
            case TGEnums.StatTypes.HP:
                return this.HP;
            case TGEnums.StatTypes.ATK:
                return this.ATK;
            case TGEnums.StatTypes.DEF:
                return this.DEF;
            case TGEnums.StatTypes.DPEN:
                return this.DPEN;
            case TGEnums.StatTypes.ACT:
                return (int)this.ACT;
            case TGEnums.StatTypes.DAA:
                return this.DAA;
            case TGEnums.StatTypes.DAR:
                return this.DAR;
            case TGEnums.StatTypes.CRIT:
                return this.CRIT;
            case TGEnums.StatTypes.CRITBonus:
                return this.CRITBonus;
            default:
                return 0;
        }
    }

    /// <summary>
    /// For allies: HP * (1 + leader + formation + passive + god). For example, 1000 HP with +0.2
    /// leader and +0.1 formation gives 1300. For enemies: boss multiplier, then CurAIADJ, then
    /// ColData, each truncated. Both results are then scaled by EventCharADJ and rounded.
    /// </summary>
    private int BaseHP
    {
        get
        {
            float num = 0f;
            if (this.IsMaster)
            {
                return this.CharacterInfo.HP;
            }
            if (this.IsFriendly)
            {
                num = (float)this.CharacterInfo.HP + (float)this.CharacterInfo.HP * this.LeaderEffect(TGEnums.StatTypes.HP) + (float)this.CharacterInfo.HP * this.FormationEffect(TGEnums.StatTypes.HP) + (float)this.CharacterInfo.HP * this.CharacterInfo.GetPassiveBonus(TGEnums.StatTypes.HP);
                // Raid god bonuses depend on the corps; other modes use the holy-town bonus, and
                // only when that manager exists.
                if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
                {
                    num += (float)this.CharacterInfo.HP * TGRaidManager.Instance.GetGodStat(this.CharacterTable.Stats.ATTR, TGEnums.StatTypes.HP, this.CorpsNum);
                }
                else
                {
                    if (TGHolyTownManager.Instance != null)
                    {
                        num += (float)this.CharacterInfo.HP * TGHolyTownManager.Instance.GetGodStat(this.CharacterTable.Stats.ATTR, TGEnums.StatTypes.HP, TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID);
                    }
                }
            }
            else
            {
                if (this.BossAdj != null)
                {
                    // Adding 0.01 before truncation keeps products that land just below a whole
                    // number, such as 1099.9999, from dropping a point.
                    num = (float)((int)((float)this.CharacterInfo.HP * this.BossAdj.StatMulties.HP + 0.01f));
                }
                else
                {
                    num = (float)this.CharacterInfo.HP;
                }
                if (TGBattleStageManager.Instance != null)
                {
                    // Stage-wide enemy scaling, truncated after the boss step so the two factors
                    // round separately.
                    num = (float)((int)(num * TGBattleStageManager.Instance.CurAIADJ));
                }
                if (this.ColData != null && this.ColData.StatType == TGEnums.StatTypes.HP.ToString())
                {
                    num = (float)((int)(num * this.ColData.ADJ));
                }
            }
            return Mathf.RoundToInt(num * this.EventCharADJ);
        }
    }

    /// <summary>
    /// Summons use SummonerHP and undying characters a fixed 10000000. Everyone else gets BaseHP
    /// plus each HP buff, where every buff is measured against BaseHP.
    /// </summary>
    public int MAXHP
    {
        get
        {
            if (this.CharacterType == TGBattleCharacter.CharacterTypeEnum.SUMMON)
            {
                return this.SummonerHP;
            }
            if (this.IsUndying)
            {
                return 10000000;
            }
            float num = (float)this.BaseHP;
            List<TGContinousEffect> contEffectList = this.GetContEffectList();
            for (int i = 0; i < contEffectList.Count; i++)
            {
                List<TGConteffectsTable.ContEff.sBuff.sBuffItem> buffItems = TGConteffectsTable.Instance.GetContEff(contEffectList[i].ContEffectIndex).Buff.BuffItems;
                for (int j = 0; j < buffItems.Count; j++)
                {
                    if (buffItems[j].Target == TGEnums.StatTypes.HP)
                    {
                        float buffValue = this.GetBuffValue(contEffectList[i], (float)this.BaseHP, buffItems[j].CalcType, buffItems[j].Value);
                        num += buffValue;
                    }
                }
            }
            // Clamped to at least 1, so HP ratios such as ReservedHP / MAXHP in GetBestSkill and
            // the 25% check in SetHP always have a non-zero denominator.
            if (num <= 0f)
            {
                num = 1f;
            }
            // Truncated, not rounded. For example, 1299.9 becomes 1299.
            int y = (int)num;
            return y;
        }
    }

    /// <summary>
    /// For raid allies, the info ATK is first capped by a per-difficulty constant and all bonuses
    /// scale from that capped value. For example, ATK 5000 with a cap of 3000 gives 3000 * (1 +
    /// bonuses). Difficulties not listed get no cap.
    /// </summary>
    public int BaseATK
    {
        get
        {
            float num = 0f;
            if (this.IsMaster)
            {
                return this.CharacterInfo.ATK;
            }
            if (this.IsFriendly)
            {
                if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
                {
                    float baseATK = (float)this.CharacterInfo.ATK;
                    if (TGBattleStageManager.Instance.stage.Difficulty == TGEnums.DungeonDifficulty.Easy)
                    {
                        baseATK = Mathf.Min(baseATK, (float)TGBattleconstsTable.Instance.MainConsts.RaidATKCorrection.Easy);
                    }
                    else if(TGBattleStageManager.Instance.stage.Difficulty == TGEnums.DungeonDifficulty.Hero)
                    {
                        baseATK = Mathf.Min(baseATK, (float)TGBattleconstsTable.Instance.MainConsts.RaidATKCorrection.Hero);
                    }
                    else if (TGBattleStageManager.Instance.stage.Difficulty == TGEnums.DungeonDifficulty.Abyss)
                    {
                        baseATK = Mathf.Min(baseATK, (float)TGBattleconstsTable.Instance.MainConsts.RaidATKCorrection.Abyss);
                    }
                    else if (TGBattleStageManager.Instance.stage.Difficulty == TGEnums.DungeonDifficulty.Legend)
                    {
                        baseATK = Mathf.Min(baseATK, (float)TGBattleconstsTable.Instance.MainConsts.RaidATKCorrection.Legend);
                    }
                    num = baseATK + baseATK * this.LeaderEffect(TGEnums.StatTypes.ATK) + baseATK * this.FormationEffect(TGEnums.StatTypes.ATK) + baseATK * this.CharacterInfo.GetPassiveBonus(TGEnums.StatTypes.ATK);
                    num += baseATK * TGRaidManager.Instance.GetGodStat(this.CharacterTable.Stats.ATTR, TGEnums.StatTypes.ATK, this.CorpsNum);
                }
                else
                {
                    num = (float)this.CharacterInfo.ATK + (float)this.CharacterInfo.ATK * this.LeaderEffect(TGEnums.StatTypes.ATK) + (float)this.CharacterInfo.ATK * this.FormationEffect(TGEnums.StatTypes.ATK) + (float)this.CharacterInfo.ATK * this.CharacterInfo.GetPassiveBonus(TGEnums.StatTypes.ATK);
                    if (TGHolyTownManager.Instance != null)
                    {
                        num += (float)this.CharacterInfo.ATK * TGHolyTownManager.Instance.GetGodStat(this.CharacterTable.Stats.ATTR, TGEnums.StatTypes.ATK, TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID);
                    }
                }
            }
            else
            {
                if (this.BossAdj != null)
                {
                    // The boss multiplier is truncated here without the 0.01 nudge that BaseHP
                    // uses.
                    num = (float)((int)((float)this.CharacterInfo.ATK * this.BossAdj.StatMulties.ATK));
                }
                else
                {
                    num = (float)this.CharacterInfo.ATK;
                }
                if (TGBattleStageManager.Instance != null)
                {
                    num = (float)((int)(num * TGBattleStageManager.Instance.CurAIADJ));
                }
                if (this.ColData != null && this.ColData.StatType == TGEnums.StatTypes.ATK.ToString())
                {
                    num = (float)((int)(num * this.ColData.ADJ));
                }
            }
            return Mathf.RoundToInt(num * this.EventCharADJ);
        }
    }

    /// <summary>
    /// BaseATK plus each ATK buff. The buffs are measured against the raw CharacterInfo.ATK rather
    /// than BaseATK, and the sum is truncated.
    /// </summary>
    public int ATK
    {
        get
        {
            float num = (float)this.BaseATK;
            List<TGContinousEffect> contEffectList = this.GetContEffectList();
            for (int i = 0; i < contEffectList.Count; i++)
            {
                List<TGConteffectsTable.ContEff.sBuff.sBuffItem> buffItems = TGConteffectsTable.Instance.GetContEff(contEffectList[i].ContEffectIndex).Buff.BuffItems;
                for (int j = 0; j < buffItems.Count; j++)
                {
                    if (buffItems[j].Target == TGEnums.StatTypes.ATK)
                    {
                        num += this.GetBuffValue(contEffectList[i], (float)this.CharacterInfo.ATK, buffItems[j].CalcType, buffItems[j].Value);
                    }
                }
            }
            return (int)num;
        }
    }

    /// <summary>
    /// Same formula shape as BaseHP, applied to DEF, including the boss multiplier, AI scaling,
    /// ColData and EventCharADJ.
    /// </summary>
    private int BaseDEF
    {
        get
        {
            float num = 0f;
            if (this.IsMaster)
            {
                return this.CharacterInfo.DEF;
            }
            if (this.IsFriendly)
            {
                num = (float)this.CharacterInfo.DEF + (float)this.CharacterInfo.DEF * this.LeaderEffect(TGEnums.StatTypes.DEF) + (float)this.CharacterInfo.DEF * this.FormationEffect(TGEnums.StatTypes.DEF) + (float)this.CharacterInfo.DEF * this.CharacterInfo.GetPassiveBonus(TGEnums.StatTypes.DEF);
                if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
                {
                    num += (float)this.CharacterInfo.DEF * TGRaidManager.Instance.GetGodStat(this.CharacterTable.Stats.ATTR, TGEnums.StatTypes.DEF, this.CorpsNum);
                }
                else
                {
                    if (TGHolyTownManager.Instance != null)
                    {
                        num += (float)this.CharacterInfo.DEF * TGHolyTownManager.Instance.GetGodStat(this.CharacterTable.Stats.ATTR, TGEnums.StatTypes.DEF, TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID);
                    }
                }
            }
            else
            {
                if (this.BossAdj != null)
                {
                    num = (float)((int)((float)this.CharacterInfo.DEF * this.BossAdj.StatMulties.DEF));
                }
                else
                {
                    num = (float)this.CharacterInfo.DEF;
                }
                if (TGBattleStageManager.Instance != null)
                {
                    num = (float)((int)(num * TGBattleStageManager.Instance.CurAIADJ));
                }
                if (this.ColData != null && this.ColData.StatType == TGEnums.StatTypes.DEF.ToString())
                {
                    num = (float)((int)(num * this.ColData.ADJ));
                }
            }
            return Mathf.RoundToInt(num * this.EventCharADJ);
        }
    }

    /// <summary>
    /// BaseDEF plus each DEF buff, with buffs measured against the raw info DEF and the sum
    /// truncated.
    /// </summary>
    public int DEF
    {
        get
        {
            float num = (float)this.BaseDEF;
            List<TGContinousEffect> contEffectList = this.GetContEffectList();
            for (int i = 0; i < contEffectList.Count; i++)
            {
                List<TGConteffectsTable.ContEff.sBuff.sBuffItem> buffItems = TGConteffectsTable.Instance.GetContEff(contEffectList[i].ContEffectIndex).Buff.BuffItems;
                for (int j = 0; j < buffItems.Count; j++)
                {
                    if (buffItems[j].Target == TGEnums.StatTypes.DEF)
                    {
                        num += this.GetBuffValue(contEffectList[i], (float)this.CharacterInfo.DEF, buffItems[j].CalcType, buffItems[j].Value);
                    }
                }
            }
            return (int)num;
        }
    }

    /// <summary>
    /// Unlike HP, ATK and DEF, enemy DAA gets a flat boss addition instead of a multiplier, no
    /// CurAIADJ scaling, and no EventCharADJ factor.
    /// </summary>
    private int BaseDAA
    {
        get
        {
            float num = 0f;
            if (this.IsMaster)
            {
                return this.CharacterInfo.DAA;
            }
            if (this.IsFriendly)
            {
                num = (float)this.CharacterInfo.DAA + (float)this.CharacterInfo.DAA * this.LeaderEffect(TGEnums.StatTypes.DAA) + (float)this.CharacterInfo.DAA * this.FormationEffect(TGEnums.StatTypes.DAA) + (float)this.CharacterInfo.DAA * this.CharacterInfo.GetPassiveBonus(TGEnums.StatTypes.DAA);
                if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
                {
                    num += (float)this.CharacterInfo.DAA * TGRaidManager.Instance.GetGodStat(this.CharacterTable.Stats.ATTR, TGEnums.StatTypes.DAA, this.CorpsNum);
                }
                else
                {
                    if (TGHolyTownManager.Instance != null)
                    {
                        num += (float)this.CharacterInfo.DAA * TGHolyTownManager.Instance.GetGodStat(this.CharacterTable.Stats.ATTR, TGEnums.StatTypes.DAA, TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID);
                    }
                }
            }
            else
            {
                if (this.BossAdj != null)
                {
                    num = (float)this.CharacterInfo.DAA + this.BossAdj.StatPluses.DAA;
                }
                else
                {
                    num = (float)this.CharacterInfo.DAA;
                }
                if (this.ColData != null && this.ColData.StatType == TGEnums.StatTypes.DAA.ToString())
                {
                    num = (float)((int)(num * this.ColData.ADJ));
                }
            }
            return Mathf.RoundToInt(num);
        }
    }

    /// <summary>
    /// BaseDAA plus DAA buffs measured against the raw info DAA, truncated.
    /// </summary>
    public int DAA
    {
        get
        {
            float num = (float)this.BaseDAA;
            List<TGContinousEffect> contEffectList = this.GetContEffectList();
            for (int i = 0; i < contEffectList.Count; i++)
            {
                List<TGConteffectsTable.ContEff.sBuff.sBuffItem> buffItems = TGConteffectsTable.Instance.GetContEff(contEffectList[i].ContEffectIndex).Buff.BuffItems;
                for (int j = 0; j < buffItems.Count; j++)
                {
                    if (buffItems[j].Target == TGEnums.StatTypes.DAA)
                    {
                        num += this.GetBuffValue(contEffectList[i], (float)this.CharacterInfo.DAA, buffItems[j].CalcType, buffItems[j].Value);
                    }
                }
            }
            return (int)num;
        }
    }

    /// <summary>
    /// Same shape as BaseDAA: flat boss addition for enemies and no AI or event scaling.
    /// </summary>
    private int BaseDAR
    {
        get
        {
            float num = 0f;
            if (this.IsMaster)
            {
                return this.CharacterInfo.DAR;
            }
            if (this.IsFriendly)
            {
                num = (float)this.CharacterInfo.DAR + (float)this.CharacterInfo.DAR * this.LeaderEffect(TGEnums.StatTypes.DAR) + (float)this.CharacterInfo.DAR * this.FormationEffect(TGEnums.StatTypes.DAR) + (float)this.CharacterInfo.DAR * this.CharacterInfo.GetPassiveBonus(TGEnums.StatTypes.DAR);
                if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
                {
                    num += (float)this.CharacterInfo.DAR * TGRaidManager.Instance.GetGodStat(this.CharacterTable.Stats.ATTR, TGEnums.StatTypes.DAR, this.CorpsNum);
                }
                else
                {
                    if (TGHolyTownManager.Instance != null)
                    {
                        num += (float)this.CharacterInfo.DAR * TGHolyTownManager.Instance.GetGodStat(this.CharacterTable.Stats.ATTR, TGEnums.StatTypes.DAR, TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID);
                    }
                }
            }
            else
            {
                if (this.BossAdj != null)
                {
                    num = (float)this.CharacterInfo.DAR + this.BossAdj.StatPluses.DAR;
                }
                else
                {
                    num = (float)this.CharacterInfo.DAR;
                }
                if (this.ColData != null && this.ColData.StatType == TGEnums.StatTypes.DAR.ToString())
                {
                    num = (float)((int)(num * this.ColData.ADJ));
                }
            }
            return Mathf.RoundToInt(num);
        }
    }

    /// <summary>
    /// BaseDAR plus DAR buffs measured against the raw info DAR, truncated.
    /// </summary>
    public int DAR
    {
        get
        {
            float num = (float)this.BaseDAR;
            List<TGContinousEffect> contEffectList = this.GetContEffectList();
            for (int i = 0; i < contEffectList.Count; i++)
            {
                List<TGConteffectsTable.ContEff.sBuff.sBuffItem> buffItems = TGConteffectsTable.Instance.GetContEff(contEffectList[i].ContEffectIndex).Buff.BuffItems;
                for (int j = 0; j < buffItems.Count; j++)
                {
                    if (buffItems[j].Target == TGEnums.StatTypes.DAR)
                    {
                        num += this.GetBuffValue(contEffectList[i], (float)this.CharacterInfo.DAR, buffItems[j].CalcType, buffItems[j].Value);
                    }
                }
            }
            return (int)num;
        }
    }

    /// <summary>
    /// For allies, leader, formation and passive bonuses are fractions converted to points (times
    /// 100) and added, while the god bonus multiplies the info value. For example, CRIT 10 with a
    /// 0.05 leader bonus gives 15.
    /// </summary>
    private int BaseCRIT
    {
        get
        {
            float num = 0f;
            if (this.IsMaster)
            {
                return this.CharacterInfo.CRIT;
            }
            if (this.IsFriendly)
            {
                num = (float)this.CharacterInfo.CRIT + this.LeaderEffect(TGEnums.StatTypes.CRIT) * 100f + this.FormationEffect(TGEnums.StatTypes.CRIT) * 100f + this.CharacterInfo.GetPassiveBonus(TGEnums.StatTypes.CRIT) * 100f;
                if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
                {
                    num += (float)this.CharacterInfo.CRIT * TGRaidManager.Instance.GetGodStat(this.CharacterTable.Stats.ATTR, TGEnums.StatTypes.CRIT, this.CorpsNum);
                }
                else
                {
                    if (TGHolyTownManager.Instance != null)
                    {
                        num += (float)this.CharacterInfo.CRIT * TGHolyTownManager.Instance.GetGodStat(this.CharacterTable.Stats.ATTR, TGEnums.StatTypes.CRIT, TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID);
                    }
                }
            }
            else
            {
                if (this.BossAdj != null)
                {
                    num = (float)this.CharacterInfo.CRIT + this.BossAdj.StatPluses.CRIT;
                }
                else
                {
                    num = (float)this.CharacterInfo.CRIT;
                }
                if (this.ColData != null && this.ColData.StatType == TGEnums.StatTypes.CRIT.ToString())
                {
                    num = (float)((int)(num * this.ColData.ADJ));
                }
            }
            return Mathf.RoundToInt(num);
        }
    }

    /// <summary>
    /// BaseCRIT plus CRIT buffs measured against the raw info CRIT, truncated.
    /// </summary>
    public int CRIT
    {
        get
        {
            float num = (float)this.BaseCRIT;
            List<TGContinousEffect> contEffectList = this.GetContEffectList();
            for (int i = 0; i < contEffectList.Count; i++)
            {
                List<TGConteffectsTable.ContEff.sBuff.sBuffItem> buffItems = TGConteffectsTable.Instance.GetContEff(contEffectList[i].ContEffectIndex).Buff.BuffItems;
                for (int j = 0; j < buffItems.Count; j++)
                {
                    if (buffItems[j].Target == TGEnums.StatTypes.CRIT)
                    {
                        num += this.GetBuffValue(contEffectList[i], (float)this.CharacterInfo.CRIT, buffItems[j].CalcType, buffItems[j].Value);
                    }
                }
            }
            return (int)num;
        }
    }

    /// <summary>
    /// Same point-based ally formula as BaseCRIT. Enemies get only the ColData adjustment, with no
    /// boss term.
    /// </summary>
    private int BaseCRITBonus
    {
        get
        {
            float num = 0f;
            if (this.IsMaster)
            {
                return this.CharacterInfo.CRITBonus;
            }
            if (this.IsFriendly)
            {
                num = (float)this.CharacterInfo.CRITBonus + this.LeaderEffect(TGEnums.StatTypes.CRITBonus) * 100f + this.FormationEffect(TGEnums.StatTypes.CRITBonus) * 100f + this.CharacterInfo.GetPassiveBonus(TGEnums.StatTypes.CRITBonus) * 100f;
                if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
                {
                    num += (float)this.CharacterInfo.CRITBonus * TGRaidManager.Instance.GetGodStat(this.CharacterTable.Stats.ATTR, TGEnums.StatTypes.CRITBonus, this.CorpsNum);
                }
                else
                {
                    if (TGHolyTownManager.Instance != null)
                    {
                        num += (float)this.CharacterInfo.CRITBonus * TGHolyTownManager.Instance.GetGodStat(this.CharacterTable.Stats.ATTR, TGEnums.StatTypes.CRITBonus, TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID);
                    }
                }
            }
            else
            {
                num = (float)this.CharacterInfo.CRITBonus;
                if (this.ColData != null && this.ColData.StatType == TGEnums.StatTypes.CRITBonus.ToString())
                {
                    num = (float)((int)(num * this.ColData.ADJ));
                }
            }
            return Mathf.RoundToInt(num);
        }
    }

    /// <summary>
    /// BaseCRITBonus plus buffs measured against the raw info CRITBonus, truncated.
    /// </summary>
    public int CRITBonus
    {
        get
        {
            float num = (float)this.BaseCRITBonus;
            List<TGContinousEffect> contEffectList = this.GetContEffectList();
            for (int i = 0; i < contEffectList.Count; i++)
            {
                List<TGConteffectsTable.ContEff.sBuff.sBuffItem> buffItems = TGConteffectsTable.Instance.GetContEff(contEffectList[i].ContEffectIndex).Buff.BuffItems;
                for (int j = 0; j < buffItems.Count; j++)
                {
                    if (buffItems[j].Target == TGEnums.StatTypes.CRITBonus)
                    {
                        num += this.GetBuffValue(contEffectList[i], (float)this.CharacterInfo.CRITBonus, buffItems[j].CalcType, buffItems[j].Value);
                    }
                }
            }
            return (int)num;
        }
    }

    /// <summary>
    /// For raid allies, DPEN is capped by difficulty before bonuses, as ATK is. Enemies take the
    /// info value with only the ColData adjustment.
    /// </summary>
    private int BaseDPEN
    {
        get
        {
            float num = 0f;
            if (this.IsMaster)
            {
                return this.CharacterInfo.DPEN;
            }
            if (this.IsFriendly)
            {
                if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
                {
                    float b = (float)this.CharacterInfo.DPEN;
                    if (TGBattleStageManager.Instance.stage.Difficulty == TGEnums.DungeonDifficulty.Easy)
                    {
                        b = Mathf.Min(b, (float)TGBattleconstsTable.Instance.MainConsts.RaidDPENCorrection.Easy);
                    }
                    else if(TGBattleStageManager.Instance.stage.Difficulty == TGEnums.DungeonDifficulty.Hero)
                    {
                        b = Mathf.Min(b, (float)TGBattleconstsTable.Instance.MainConsts.RaidDPENCorrection.Hero);
                    }
                    else if (TGBattleStageManager.Instance.stage.Difficulty == TGEnums.DungeonDifficulty.Abyss)
                    {
                        b = Mathf.Min(b, (float)TGBattleconstsTable.Instance.MainConsts.RaidDPENCorrection.Abyss);
                    }
                    else if (TGBattleStageManager.Instance.stage.Difficulty == TGEnums.DungeonDifficulty.Legend)
                    {
                        b = Mathf.Min(b, (float)TGBattleconstsTable.Instance.MainConsts.RaidDPENCorrection.Legend);
                    }
                    num = b + b * this.LeaderEffect(TGEnums.StatTypes.DPEN) + b * this.FormationEffect(TGEnums.StatTypes.DPEN) + b * this.CharacterInfo.GetPassiveBonus(TGEnums.StatTypes.DPEN);
                    num += b * TGRaidManager.Instance.GetGodStat(this.CharacterTable.Stats.ATTR, TGEnums.StatTypes.DPEN, this.CorpsNum);
                }
                else
                {
                    num = (float)this.CharacterInfo.DPEN + (float)this.CharacterInfo.DPEN * this.LeaderEffect(TGEnums.StatTypes.DPEN) + (float)this.CharacterInfo.DPEN * this.FormationEffect(TGEnums.StatTypes.DPEN) + (float)this.CharacterInfo.DPEN * this.CharacterInfo.GetPassiveBonus(TGEnums.StatTypes.DPEN);
                    if (TGHolyTownManager.Instance != null)
                    {
                        num += (float)this.CharacterInfo.DPEN * TGHolyTownManager.Instance.GetGodStat(this.CharacterTable.Stats.ATTR, TGEnums.StatTypes.DPEN, TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID);
                    }
                }
            }
            else
            {
                num = (float)this.CharacterInfo.DPEN;
                if (this.ColData != null && this.ColData.StatType == TGEnums.StatTypes.DPEN.ToString())
                {
                    num = (float)((int)(num * this.ColData.ADJ));
                }
            }
            return Mathf.RoundToInt(num);
        }
    }

    /// <summary>
    /// BaseDPEN plus DPEN buffs measured against the raw info DPEN, truncated.
    /// </summary>
    public int DPEN
    {
        get
        {
            float num = (float)this.BaseDPEN;
            List<TGContinousEffect> contEffectList = this.GetContEffectList();
            for (int i = 0; i < contEffectList.Count; i++)
            {
                List<TGConteffectsTable.ContEff.sBuff.sBuffItem> buffItems = TGConteffectsTable.Instance.GetContEff(contEffectList[i].ContEffectIndex).Buff.BuffItems;
                for (int j = 0; j < buffItems.Count; j++)
                {
                    if (buffItems[j].Target == TGEnums.StatTypes.DPEN)
                    {
                        num += this.GetBuffValue(contEffectList[i], (float)this.CharacterInfo.DPEN, buffItems[j].CalcType, buffItems[j].Value);
                    }
                }
            }
            return (int)num;
        }
    }

    /// <summary>
    /// Kept as a float and never rounded. Enemies get the boss multiplier without truncation; only
    /// the ColData step truncates.
    /// </summary>
    public float BaseACT
    {
        get
        {
            float num = 0f;
            if (this.IsMaster)
            {
                return this.CharacterInfo.ACT;
            }
            if (this.IsFriendly)
            {
                if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
                {
                    float b = (float)this.CharacterInfo.ACT;
                    if (TGBattleStageManager.Instance.stage.Difficulty == TGEnums.DungeonDifficulty.Easy)
                    {
                        b = Mathf.Min(b, (float)TGBattleconstsTable.Instance.MainConsts.RaidACTCorrection.Easy);
                    }
                    else if(TGBattleStageManager.Instance.stage.Difficulty == TGEnums.DungeonDifficulty.Hero)
                    {
                        b = Mathf.Min(b, (float)TGBattleconstsTable.Instance.MainConsts.RaidACTCorrection.Hero);
                    }
                    else if (TGBattleStageManager.Instance.stage.Difficulty == TGEnums.DungeonDifficulty.Abyss)
                    {
                        b = Mathf.Min(b, (float)TGBattleconstsTable.Instance.MainConsts.RaidACTCorrection.Abyss);
                    }
                    else if (TGBattleStageManager.Instance.stage.Difficulty == TGEnums.DungeonDifficulty.Legend)
                    {
                        b = Mathf.Min(b, (float)TGBattleconstsTable.Instance.MainConsts.RaidACTCorrection.Legend);
                    }
                    num = b + b * this.LeaderEffect(TGEnums.StatTypes.ACT) + b * this.FormationEffect(TGEnums.StatTypes.ACT) + b * this.CharacterInfo.GetPassiveBonus(TGEnums.StatTypes.ACT);
                    num += b * TGRaidManager.Instance.GetGodStat(this.CharacterTable.Stats.ATTR, TGEnums.StatTypes.ACT, this.CorpsNum);
                }
                else
                {
                    num = (float)this.CharacterInfo.ACT + (float)this.CharacterInfo.ACT * this.LeaderEffect(TGEnums.StatTypes.ACT) + (float)this.CharacterInfo.ACT * this.FormationEffect(TGEnums.StatTypes.ACT) + (float)this.CharacterInfo.ACT * this.CharacterInfo.GetPassiveBonus(TGEnums.StatTypes.ACT);
                    if (TGHolyTownManager.Instance != null)
                    {
                        num += (float)this.CharacterInfo.ACT * TGHolyTownManager.Instance.GetGodStat(this.CharacterTable.Stats.ATTR, TGEnums.StatTypes.ACT, TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID);
                    }
                }
            }
            else
            {
                if (this.BossAdj != null)
                {
                    num = (float)this.CharacterInfo.ACT * this.BossAdj.StatMulties.ACT;
                }
                else
                {
                    num = (float)this.CharacterInfo.ACT;
                }
                if (this.ColData != null && this.ColData.StatType == TGEnums.StatTypes.ACT.ToString())
                {
                    num = (float)((int)(num * this.ColData.ADJ));
                }
            }
            return num;
        }
    }

    /// <summary>
    /// Adds ACT buffs and raises the running sum to at least MainConsts.ACT.Min / 100 after each
    /// ACT buff item, so the floor applies only when an ACT buff exists. The total is divided by
    /// GlobalActTime; for example, 120 with a GlobalActTime of 100 gives 1.2.
    /// </summary>
    public float ACT
    {
        get
        {
            float num = this.BaseACT;
            List<TGContinousEffect> contEffectList = this.GetContEffectList();
            for (int i = 0; i < contEffectList.Count; i++)
            {
                List<TGConteffectsTable.ContEff.sBuff.sBuffItem> buffItems = TGConteffectsTable.Instance.GetContEff(contEffectList[i].ContEffectIndex).Buff.BuffItems;
                for (int j = 0; j < buffItems.Count; j++)
                {
                    if (buffItems[j].Target == TGEnums.StatTypes.ACT)
                    {
                        num += this.GetBuffValue(contEffectList[i], (float)this.CharacterInfo.ACT, buffItems[j].CalcType, buffItems[j].Value);
                        float actFloor = (float)TGBattleconstsTable.Instance.MainConsts.ACT.Min / 100f;
                        if (num <= actFloor)
                        {
                            num = actFloor;
                        }
                    }
                }
            }
            return num / TGGlobal.GlobalActTime;
        }
    }

    /// <summary>
    /// Moving to a slot that exists re-links both battle slots and re-keys this character in its
    /// team dictionary. If the target slot does not exist, only the stored position changes.
    /// </summary>
    public TGSlotPosition SlotPosition
    {
        get
        {
            return this._SlotPosition;
        }
        set
        {
            TGBattleSlot slot = TGBattleSlotManager.Instance.GetSlot(value);
            if (slot != null)
            {
                // The current slot must exist, since it is dereferenced without a check.
                TGBattleSlot slot2 = TGBattleSlotManager.Instance.GetSlot(this._SlotPosition);
                slot2.LinkedCharacter = null;
                slot.LinkedCharacter = this;
                if (!this.IsFriendly)
                {
                    TGBattle.Instance.m_enemies.Remove(this._SlotPosition);
                    // The destination must not already be a key in the team dictionary, because
                    // Dictionary.Add throws on a duplicate key.
                    TGBattle.Instance.m_enemies.Add(value, this);
                }
                else
                {
                    TGBattle.Instance.m_allies[this.CorpsNum].Remove(this._SlotPosition);
                    TGBattle.Instance.m_allies[this.CorpsNum].Add(value, this);
                }
            }
            this._SlotPosition = value;
        }
    }

    /// <summary>
    /// Spawns the target marker, stores it in TGBattle.Instance.TargetEffect, and attaches it at
    /// local zero under this character's CharacterShadow child when one exists. It starts hidden
    /// while the battle UI is faded out.
    /// </summary>
    public void SetReservedTarget()
    {
        // Unity's overloaded equality makes this true for a destroyed component as well as for a
        // real null.
        if (this == null || TGBattle.Instance == null)
        {
            return;
        }
        UnityEngine.Object @object = TGLoader.Load("Effect/Target", "prf");
        if (@object == null)
        {
            return;
        }
        TGBattle.Instance.TargetEffect = (UnityEngine.Object.Instantiate(@object) as GameObject);
        if (TGUtil.GetChild(base.transform, "CharacterShadow") != null)
        {
            TGBattle.Instance.TargetEffect.transform.parent = TGUtil.GetChild(base.transform, "CharacterShadow").transform;
        }
        if (TGBattle.Instance.TargetEffect != null && TGBattle.Instance.TargetEffect.transform.parent != null)
        {
            TGBattle.Instance.TargetEffect.transform.localPosition = Vector3.zero;
        }
        if (TGBattle.Instance.IsUIFadeOut)
        {
            TGBattle.Instance.TargetEffect.SetActive(false);
        }
    }

    /// <summary>
    /// Returns early when the target is unchanged, so the relay message and the aggro mark are sent
    /// only on real changes. Only the raid host relays, and only bosses update the aggro marker.
    /// </summary>
    public void SetTargetCoprsNum(int InTargetCorpsNum, bool needShowAggroMark = true)
    {
        if (InTargetCorpsNum == this.TargetCorpsNum)
        {
            return;
        }
        this.TargetCorpsNum = InTargetCorpsNum;
        if (TGRaidManager.Instance.IsRaidRoomHost)
        {
            TGRaidManager.Instance.ReqC2CSendRelayChangeAggro(this.SlotPosition, InTargetCorpsNum);
        }
        if (this.BossAdj != null)
        {
            if (needShowAggroMark)
            {
                TGRaid.raidInstance.ChangeRaidAggressive(InTargetCorpsNum);
            }
        }
    }

    /// <summary>
    /// Always returns the stored ultimate; the argument is not used.
    /// </summary>
    public TGSkillBase GetUltiSkill(TGSkillBase InSkill)
    {
        return this.UltiSkill;
    }

    /// <summary>
    /// A character cannot act at 0 HP or while stunned, frozen or confused. A lookup that returns
    /// -1 means the effect is absent.
    /// </summary>
    public bool IsCanAct()
    {
        if (this.HP <= 0)
        {
            return false;
        }
        if (this.GetContEffectIndexByType(TGEnums.ContEffTypes.Stunned) != -1)
        {
            return false;
        }
        if (this.GetContEffectIndexByType(TGEnums.ContEffTypes.Frozen) != -1)
        {
            return false;
        }
        if (this.GetContEffectIndexByType(TGEnums.ContEffTypes.Confusion) != -1)
        {
            return false;
        }
        return true;
    }

    public void RemoveContEffectCategory(TGEnums.ConteffCategory InCategory)
    {
        TGContinousEffectManager.Instance.RemoveContEffectCategory(this, InCategory);
    }

    public bool HasContEffectCategory(TGEnums.ConteffCategory InCategory)
    {
        return TGContinousEffectManager.Instance.HasContEffectCategory(this, InCategory);
    }

    public int GetContEffectIndexByType(TGEnums.ContEffTypes InType)
    {
        return TGContinousEffectManager.Instance.GetContEffectIndexByType(this, InType);
    }

    public TGContinousEffect GetContEffectByType(TGEnums.ContEffTypes InType)
    {
        return TGContinousEffectManager.Instance.GetContEffectByType(this, InType);
    }

    /// <summary>
    /// The live effect list that every buffed stat getter iterates on each read.
    /// </summary>
    public List<TGContinousEffect> GetContEffectList()
    {
        return TGContinousEffectManager.Instance.GetEffectList(this);
    }

    /// <summary>
    /// Waits until none of the character's skills is still running, so effects tick only after the
    /// current action finishes, and then runs the manager's effect processing for ProcessTime.
    /// </summary>
    public IEnumerator ContinousEffectProcedure(float ProcessTime)
    {
        while (true)
        {
            bool IsWait = false;
            for (int i = 0; i < this.Skills.Count; i++)
            {
                if (this.Skills[i] != null && this.Skills[i].IsSkillOn)
                {
                    IsWait = true;
                }
            }
            if (!IsWait)
            {
                break;
            }
            yield return TGUtil.WaitForEndOfFrame;
        }
        yield return base.StartCoroutine(TGContinousEffectManager.Instance.ContinousEffectProcedure(this, ProcessTime));
        yield break;
    }

    public int GetRange(TGSlotPosition InCasterSlot)
    {
        return this.SlotPosition.GetRange(InCasterSlot);
    }

    /// <summary>
    /// Characters on the first line are always front. Otherwise it probes slots up to two rows
    /// ahead across three columns and returns false as soon as a probe that lies within one step of
    /// the reference centre is blocked.
    /// </summary>
    public bool IsFront()
    {
        bool flag = false;
        if (this.IsFirstLine)
        {
            return true;
        }
        for (int i = 1; i < 3; i++)
        {
            for (int j = -1; j <= 1; j++)
            {
                TGSlotPosition rhs;
                if (this.IsFriendly)
                {
                    TGSlotPosition slotPosition = this.SlotPosition;
                    rhs = TGSlotPosition.GetLength(new TGSlotPosition(slotPosition.x, TGSlotPosition.PartyPositions[this.CorpsNum].y) + this.SlotDirection * i + this.SlotRight * j, TGSlotPosition.PartyPositions[this.CorpsNum]);
                }
                else
                {
                    TGSlotPosition slotPosition2 = this.SlotPosition;
                    rhs = TGSlotPosition.GetLength(new TGSlotPosition(slotPosition2.x, TGSlotPosition.PartyPositions[this.CorpsNum].y) + this.SlotDirection * i + this.SlotRight * j, TGSlotPosition.EnemyCenter);
                }
                if (rhs.x <= 1 && rhs.y <= 1)
                {
                    if (TGBattleSlotManager.Instance.IsBlock(new TGSlotPosition(this.SlotPosition.x, TGSlotPosition.PartyPositions[this.CorpsNum].y) + this.SlotDirection * i + this.SlotRight * j))
                    {
                        return false;
                    }
                }
            }
        }
        return !flag;
    }

    /// <summary>
    /// Waits for an invoke signal and consumes one. If none arrives within 5 seconds it logs the
    /// current animation and character name and returns without consuming anything, so the caller
    /// continues either way.
    /// </summary>
    public IEnumerator WaitInvoke()
    {
        this.AccumTime = 0f;
        while (this.InvokeCount == 0)
        {
            this.AccumTime += Time.deltaTime;
            if (this.AccumTime > 5f)
            {
                TGLogHandler.DebugError("need invokehit " + this.CharResource.GetAnimationName() + "[" + this.CharacterTable.NameSID + "]");
                yield break;
            }
            yield return TGUtil.WaitForEndOfFrame;
        }
        this.InvokeCount--;
        yield break;
    }

    /// <summary>
    /// Uses predicted HP rather than current HP, so a character already doomed by queued damage
    /// counts as gone for planning.
    /// </summary>
    public bool IsReservationDeath()
    {
        return this.ReservedHP <= 0;
    }

    /// <summary>
    /// During a raid, every character other than the boss also counts as dead once the boss is
    /// missing or dead. The boss's own call skips that rule because RaidBoss == this.
    /// </summary>
    public virtual bool IsDeath()
    {
        if (this.Destroyed)
        {
            return true;
        }
        if (this.HP <= 0)
        {
            return true;
        }
        if (TGRaid.raidInstance != null && TGRaid.raidInstance.RaidBoss != this)
        {
            if (TGRaid.raidInstance.RaidBoss == null || TGRaid.raidInstance.RaidBoss.IsDeath())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// In raids, enemies that are not the current caster and are idling or playing the hit
    /// animation keep turning toward their target corps each frame.
    /// </summary>
    public override void LateUpdate()
    {
        base.LateUpdate();
        if (TGBattle.Instance.BattleMode != TGBattle.BattleModeEnum.BM_RAID)
        {
            return;
        }
        if (TGBattle.Instance.CurrentSkill == null || TGBattle.Instance.CurrentSkill.Caster != this)
        {
            if (!this.IsFriendly)
            {
                if (this.IsPlayingAnimation(this.GetIdleName()) || this.IsPlayingAnimation("hit"))
                {
                    this.RotateToTarget();
                }
            }
        }
    }

    /// <summary>
    /// Faces the opposite of the target party's forward direction. For example, a party facing
    /// (0,1) makes the enemy face (0,-1). Out-of-range targets are ignored.
    /// </summary>
    public void RotateToTarget()
    {
        if (this.TargetCorpsNum < 0 || this.TargetCorpsNum >= TGGlobal.RaidCorpsCount)
        {
            return;
        }
        TGSlotPosition tgslotPosition = new TGSlotPosition(-TGSlotPosition.PartyDirections[this.TargetCorpsNum].x, -TGSlotPosition.PartyDirections[this.TargetCorpsNum].y);
        if (!tgslotPosition.Equals(this.Direction))
        {
            this.SetDirection(tgslotPosition);
        }
    }

    /// <summary>
    /// Measures the angle on the XZ plane between the facing and the flattened camera forward, from
    /// 0 to 360. The sign of the cross product decides the half, so a perpendicular facing resolves
    /// to 90 or 270. ResetSprite then uses that angle.
    /// </summary>
    public void UpdateSprite()
    {
        Vector3 rhs = Vector3.zero;
        if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID && !this.IsFriendly)
        {
            rhs = new Vector3((float)this.Direction.x, 0f, (float)this.Direction.y);
        }
        else
        {
            rhs = new Vector3((float)this.SlotDirection.x, 0f, (float)this.SlotDirection.y);
        }
        rhs.Normalize();
        Vector3 vector = Camera.main.transform.forward;
        vector.y = 0f;
        vector.Normalize();
        float num = Vector3.Angle(rhs, vector);
        float y = Vector3.Cross(rhs, vector).y;
        if (y < 0f)
        {
            num = 360f - num;
        }
        this.ResetSprite(rhs, vector, num);
    }

    /// <summary>
    /// Slot 0 of Skills; the list must not be empty.
    /// </summary>
    public TGSkillBase GetNormalAttack()
    {
        return this.Skills[0];
    }

    /// <summary>
    /// Checks the ultimate first, then the active skills by table index. Returns null when nothing
    /// matches.
    /// </summary>
    public TGSkillBase GetSkill(int skillIndex)
    {
        if (this.UltiSkill != null && this.UltiSkill.SkillTable.Index == skillIndex)
        {
            return this.UltiSkill;
        }
        for (int i = 0; i < this.Skills.Count; i++)
        {
            if (this.Skills[i].SkillTable.Index == skillIndex)
            {
                return this.Skills[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Runs the ground snap every physics step. StickToGround limits raids to the first successful
    /// call.
    /// </summary>
    private void FixedUpdate()
    {
        this.StickToGround();
    }

    /// <summary>
    /// Casts a ray from 5 units above the character straight down for up to 50 units against the
    /// geometry layer and snaps to the hit point. It then adds the slot's height above SlotRoot, so
    /// slots set higher than the root keep their offset.
    /// </summary>
    public void StickToGround()
    {
        if (this.IsDeath() || (this.SlotPosition.x == 0 && this.SlotPosition.y == 0))
        {
            return;
        }
        if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID && this.StickGroundCalled)
        {
            return;
        }
        this.StickGroundCalled = true;
        // The ray start, direction and hit info live in shared TGGlobal fields that serve as
        // scratch space for every character's cast.
        TGGlobal.RayStart = base.transform.position;
        TGGlobal.RayDir = Vector3.down;
        TGGlobal.RayStart.y = TGGlobal.RayStart.y + 5f;
        if (Physics.Raycast(TGGlobal.RayStart, TGGlobal.RayDir, out TGGlobal.HitInfo, 50f, TGGlobal.GeometryColliderLayerMask))
        {
            base.transform.position = TGGlobal.HitInfo.point;
        }
        Vector3 slotPos = TGBattleSlotManager.Instance.GetSlotPos(this.SlotPosition);
        base.transform.position = new Vector3(base.transform.position.x, base.transform.position.y + (slotPos.y - TGBattle.Instance.SlotRoot.transform.position.y), base.transform.position.z);
    }

    /// <summary>
    /// Unsubscribes from the battle events added in Start, drops skill references, destroys the HP
    /// UI, runs the base-class cleanup and removes overlay effects tied to this object.
    /// </summary>
    private void OnDestroy()
    {
        if (base.gameObject != null)
        {
            if (TGBattle.Instance)
            {
                if (TGBattle.Instance.OnCharacterAdded != null)
                {
                    TGBattle.Instance.OnCharacterAdded -= this.OnCharacterAdded;
                }
                if (TGBattle.Instance.OnCharacterRemoved != null)
                {
                    TGBattle.Instance.OnCharacterRemoved -= this.OnCharacterRemoved;
                }
            }
            if (this != null)
            {
                for (int i = 0; i < this.Skills.Count; i++)
                {
                    this.Skills[i] = null;
                }
                this.Skills.Clear();
                // Goes through the BossAdj setter, which starts nothing for null.
                this.BossAdj = null;
                this.CurrentSkill = null;
                this.BeforeSkill = null;
                this.PassiveSkill = null;
                this.CurrentChargeSkill = null;
                if (this.m_CharacterUI && this.m_CharacterUI.gameObject)
                {
                    UnityEngine.Object.Destroy(this.m_CharacterUI.gameObject);
                }
                this.m_CharacterUI = null;
            }
            this.OnDestroyCharacterBase();
            if (TGOverlayEffectManager.Instance)
            {
                TGOverlayEffectManager.Instance.RemoveOverlayEffect(base.gameObject);
            }
        }
    }

    public virtual void Awake()
    {
    }

    /// <summary>
    /// Initialisation order matters: HP is set first with relaying off, reserved HP then mirrors
    /// it, and only after the sprite and base setup does the character get its starting action time
    /// and event subscriptions.
    /// </summary>
    public virtual IEnumerator Start()
    {
        // needSendSync is false so the starting HP is not relayed in raids. CheckDestroy still
        // runs, but MAXHP is at least 1, so nothing is destroyed.
        this.SetHP(this.MAXHP, null, null, false, false, 0, false, -1, -1, -1, false, -2);
        this.ReservedHP = this.MAXHP;
        
        
        if (this.CharacterType != TGBattleCharacter.CharacterTypeEnum.SUMMON)
        {
            this.PlayAnimation(this.GetIdleName(), true);
        }
        this.UpdateSprite();
        this.StartCharacterBase();
        if (TGUtil.CanCastShadow())
        {
            base.transform.FindChild("Shadow").gameObject.SetActive(false);
        }
        // Starting action time is the global turn length minus the table's StartAct. For example,
        // 100 - 30 gives 70.
        this.RemainActionTime = TGGlobal.GlobalActTime - this.CharacterTable.Stats.ACT.StartAct;
        TGBattle.Instance.OnCharacterAdded += this.OnCharacterAdded;
        TGBattle.Instance.OnCharacterRemoved += this.OnCharacterRemoved;
        // Only raid enemies track aggro, with one zero entry per raid corps, matching the indices
        // used by SetHP, TurnEnd and ResetTargetCorps.
        if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID && !this.IsFriendly)
        {
            this.Aggro = new List<int>();
            for (int i = 0; i < TGGlobal.RaidCorpsCount; i++)
            {
                this.Aggro.Add(0);
            }
        }
        yield break;
    }

    /// <summary>
    /// Loads or reuses the character resource, scaled by the boss scale when present. With
    /// needLoadChar false, CharResource must already exist. The idle name falls back to "idle" when
    /// the resource lacks the battle idle animation.
    /// </summary>
    public void CreateSprite(bool needLoadChar = true)
    {
        Vector2 vector = new Vector2(1f, 1f);
        if (this.BossAdj != null)
        {
            vector = this.BossAdj.Scale;
        }
        if (needLoadChar)
        {
            if (!this.IsMorph)
            {
                this.CharResource = TGCharResourceHandler.CreateCharResourceHandler(this, this.CharacterPrefab, new Vector3(vector.x, vector.y, vector.x));
            }
            else
            {
                TGCharsTable.Character character = TGCharsTable.Instance.GetCharacter(this.MorphID);
                this.CharResource = TGCharResourceHandler.CreateCharResourceHandler(this, TGCharprefabsTable.Instance.GetCharPrefab(character.CharPrefab), vector);
            }
        }
        this.CharResource.AddEventHandleDatas();
        this.SpriteChanged();
        this.ResetShadow(vector);
        if (!this.CharResource.HasAnimation(this.DefaultIdleName))
        {
            this.DefaultIdleName = "idle";
        }
    }

    /// <summary>
    /// Sets the ultimate from the given boss phase and appends that phase's active skills to
    /// Skills. Existing entries are not cleared, and a phase index beyond the list is ignored.
    /// </summary>
    public void CreatePhaseSkill(int InPhase)
    {
        if (this.BossAdj == null || this.BossAdj.Phases.Count <= InPhase)
        {
            return;
        }
        if (this.BossAdj.Phases[InPhase].Ultimate != null && this.BossAdj.Phases[InPhase].Ultimate.SkillIndex != -1)
        {
            this.UltiSkill = TGSkillFactory.Instance.CreateSkill(this.BossAdj.Phases[InPhase].Ultimate.SkillIndex, this.BossAdj.Phases[InPhase].Ultimate.Ani, this);
            if (this.UltiSkill != null)
            {
                if (this.CharResource.HasMovie(this.BossAdj.Phases[InPhase].Ultimate.Ani))
                {
                    this.UltiSkill.IsUseExMovie = true;
                }
                this.UltiSkill.IsUltiSkill = true;
                // The ultimate begins on cooldown: RemainTurn starts at the table's StartDelay and
                // TurnEnd counts it down.
                this.UltiSkill.RemainTurn = this.UltiSkill.SkillTable.StartDelay;
            }
        }
        for (int i = 0; i < this.BossAdj.Phases[InPhase].Actives.Count; i++)
        {
            TGSkillBase tgskillBase = null;
            tgskillBase = TGSkillFactory.Instance.CreateSkill(this.BossAdj.Phases[InPhase].Actives[i].SkillIndex, this.BossAdj.Phases[InPhase].Actives[i].Ani, this);
            if (!(tgskillBase == null))
            {
                if (this.CharResource.HasMovie(this.BossAdj.Phases[InPhase].Actives[i].Ani))
                {
                    tgskillBase.IsUseExMovie = true;
                }
                this.Skills.Add(tgskillBase);
            }
        }
    }

    /// <summary>
    /// Bosses with phases take their skills from phase 0 only. Everyone else gets the table
    /// ultimate plus one active per table row.
    /// </summary>
    public void CreateSkills()
    {
        if (this.BossAdj != null && this.BossAdj.UsePhase)
        {
            this.CreatePhaseSkill(0);
            return;
        }
        if (this.CharacterTable.Skills.Ultimate != null && this.CharacterTable.Skills.Ultimate.Skill.Value != -1)
        {
            this.UltiSkill = TGSkillFactory.Instance.CreateSkill(this.CharacterTable.Skills.Ultimate.Skill.Value, this.CharacterTable.Skills.Ultimate.Skill.Ani, this);
            if (this.UltiSkill != null)
            {
                if (this.CharResource.HasMovie(this.CharacterTable.Skills.Ultimate.Skill.Ani))
                {
                    this.UltiSkill.IsUseExMovie = true;
                }
                this.UltiSkill.IsUltiSkill = true;
                this.UltiSkill.RemainTurn = this.UltiSkill.SkillTable.StartDelay;
            }
        }
        for (int i = 0; i < this.CharacterTable.Skills.Actives.Count; i++)
        {
            TGSkillBase tgskillBase = null;
            // The created skill id is the table value offset by that slot's skill level. For
            // example, value 1000 at level 2 creates skill 1002. A failed creation is skipped,
            // which shifts later skills' indices relative to table rows.
            tgskillBase = TGSkillFactory.Instance.CreateSkill(this.CharacterTable.Skills.Actives[i].Skill.Value + this.CharacterInfo.SkillLevel[i], this.CharacterTable.Skills.Actives[i].Skill.Ani, this);
            if (!(tgskillBase == null))
            {
                if (this.CharResource.HasMovie(this.CharacterTable.Skills.Actives[i].Skill.Ani))
                {
                    tgskillBase.IsUseExMovie = true;
                }
                this.Skills.Add(tgskillBase);
            }
        }
    }

    /// <summary>
    /// Selects the first skill whose table index matches. With no match, CurrentSkill and
    /// BeforeSkill stay as they were.
    /// </summary>
    public void SetActiveSkill(int InSkillIndex)
    {
        for (int i = 0; i < this.Skills.Count; i++)
        {
            if (this.Skills[i].SkillTable.Index == InSkillIndex)
            {
                this.BeforeSkill = this.CurrentSkill;
                this.CurrentSkill = this.Skills[i];
                break;
            }
        }
    }

    /// <summary>
    /// Advances cooldowns, starts effect processing, schedules the next action, drains and expires
    /// summons, and in raids re-chooses the target according to the current boss phase's aggro
    /// rule.
    /// </summary>
    public void TurnEnd()
    {
        if (this.UltiSkill != null)
        {
            this.UltiSkill.RemainTurn--;
        }
        for (int i = 0; i < this.Skills.Count; i++)
        {
            if (this.Skills[i] != null)
            {
                this.Skills[i].RemainTurn--;
            }
        }
        base.StartCoroutine(this.ContinousEffectProcedure(1f));
        this.IsBridge = false;
        this.IsCheckCont = false;
        // The next action comes one global turn later, minus any saved time. For example,
        // RemainActionTime 0 with SavedActionTime 20 and GlobalActTime 100 gives 80.
        this.RemainActionTime += TGGlobal.GlobalActTime;
        if (this.SavedActionTime > 0f)
        {
            this.RemainActionTime -= this.SavedActionTime;
            this.SavedActionTime = 0f;
        }
        if (this.CharacterType == TGBattleCharacter.CharacterTypeEnum.SUMMON)
        {
            this.LifeTurn--;
            // A summon loses an equal share of its MAXHP each turn. For example, MAXHP 900 with
            // MaxTurn 3 loses 300 per turn, reaching 0 after three turns.
            this.SetHP(this.HP - this.MAXHP / this.MaxTurn, null, null, false, false, 0, false, -1, -1, -1, true, -2);
            if (this.LifeTurn <= 0 && !this.Destroyed)
            {
                this.NeedDestroySummonChar();
            }
        }
        if (TGRaid.raidInstance != null)
        {
            if (TGRaid.raidInstance.RaidBoss == this)
            {
                if (TGRaid.raidInstance.RaidBoss.BossAdj.Phases[TGRaid.raidInstance.CurrentPhase].BossAggroType == TGEnums.RaidAgroType.Random)
                {
                    this.ResetRandomTarget();
                }
                if (TGRaid.raidInstance.RaidBoss.BossAdj.Phases[TGRaid.raidInstance.CurrentPhase].BossAggroType == TGEnums.RaidAgroType.Sequential)
                {
                    // Sequential aggro zeroes the current target's aggro and then retargets by
                    // highest aggro, so targets move on from the corps just attacked.
                    this.Aggro[this.TargetCorpsNum] = 0;
                    this.ResetTargetCorps();
                }
            }
            else if (!this.IsFriendly)
            {
                if (TGRaid.raidInstance.RaidBoss.BossAdj.Phases[TGRaid.raidInstance.CurrentPhase].NormalAggroType == TGEnums.RaidAgroType.Random)
                {
                    this.ResetRandomTarget();
                }
                if (TGRaid.raidInstance.RaidBoss.BossAdj.Phases[TGRaid.raidInstance.CurrentPhase].NormalAggroType == TGEnums.RaidAgroType.Sequential)
                {
                    this.Aggro[this.TargetCorpsNum] = 0;
                    this.ResetTargetCorps();
                }
            }
        }
    }

    /// <summary>
    /// Handles a non-summon death in order: bookkeeping, waiting until no queued or running skill
    /// or pending hit involves this character, an optional event hook, then the death animation,
    /// drops and final destruction.
    /// </summary>
    private IEnumerator DestroyAnimation()
    {
        if (this.IsFriendly)
        {
            // Allies also update the raid UI slot of the hero with the same table index in their
            // corps' data.
            TGBattle.SendBattleSync(null);
            if (TGRaidUI.RaidInstance != null && TGRaidManager.Instance.CorpsDatas.Count > this.CorpsNum)
            {
                for (int i = 0; i < TGRaidManager.Instance.CorpsDatas[this.CorpsNum].heros.Length; i++)
                {
                    if (TGRaidManager.Instance.CorpsDatas[this.CorpsNum].heros[i].characterindex == this.CharacterTable.Index)
                    {
                        TGRaidUI.RaidInstance.DieCharacterUI(this.CorpsNum, i);
                        TGRaidUI.RaidInstance.DieHPGage(this.CorpsNum, this.CharacterTable.Index);
                        break;
                    }
                }
            }
        }
        TGBattleTurnOrder.Instance.DeadCharacter(this);
        for (int j = 0; j < TGBattle.Instance.m_allies.Count; j++)
        {
            if (TGBattle.Instance.GetReservedTarget(j) == this)
            {
                TGBattle.Instance.RemoveReservedTarget(j);
            }
        }
        if (this.IsFriendly && this.HelperCharacterInfo == null && this.CharacterType == TGBattleCharacter.CharacterTypeEnum.NORMAL)
        {
            TGBattle.Instance.m_battleResult.m_allyDied = true;
        }
        // Set before the first yield, so it takes effect within the StartCoroutine call and
        // repeated SetHP calls cannot start a second death sequence.
        this.Destroyed = true;
        ColorPropertyHandler.RemoveAll();
        if (TGBattle.Instance.SelectedSkill != null)
        {
            TGBattle.Instance.SelectedSkill.RemoveAvailableTarget(this);
        }
        while (true)
        {
            bool IsWaiting = false;
            for (int i = 0; i < TGBattle.Instance.CurrentSkillQueue.Count; i++)
            {
                if (TGBattle.Instance.CurrentSkillQueue[i].Caster == this)
                {
                    IsWaiting = true;
                }
            }
            for (int i = 0; i < this.Skills.Count; i++)
            {
                if (this.Skills[i].IsSkillOn)
                {
                    IsWaiting = true;
                }
            }
            if (this.HitInfos.Count > 0)
            {
                IsWaiting = true;
            }
            if (!IsWaiting)
            {
                break;
            }
            yield return TGUtil.WaitForEndOfFrame;
        }
        // When an event waits on this death, the character is put back into its team dictionary so
        // event handlers can find it. If the event removes it, destruction happens at once;
        // otherwise it is taken out again and the normal death animation follows.
        if (TGEventManager.Instance.CheckHaveActiveCondition(TGEventConditionBeforePlayDestroyAni.Create(this.SlotPosition)))
        {
            if (this.IsFriendly)
            {
                TGBattle.Instance.m_allies[this.CorpsNum].Add(this.SlotPosition, this);
            }
            else
            {
                TGBattle.Instance.m_enemies.Add(this.SlotPosition, this);
            }
            yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(TGEventConditionBeforePlayDestroyAni.Create(this.SlotPosition)));
            if (this.IsFriendly)
            {
                if (!TGBattle.Instance.m_allies[this.CorpsNum].ContainsKey(this.SlotPosition))
                {
                    this.DestroyCharacter();
                    yield break;
                }
                TGBattle.Instance.m_allies[this.CorpsNum].Remove(this.SlotPosition);
            }
            else
            {
                if (!TGBattle.Instance.m_enemies.ContainsKey(this.SlotPosition))
                {
                    this.DestroyCharacter();
                    yield break;
                }
                TGBattle.Instance.m_enemies.Remove(this.SlotPosition);
            }
        }
        bool damping = false;
        if (TGRaid.raidInstance != null && TGRaidManager.Instance.RaidRoomSlotIdx != this.CorpsNum && this.BossAdj == null)
        {
            damping = true;
        }
        if (TGBattle.Instance.BattleMode != TGBattle.BattleModeEnum.BM_RAID)
        {
            TGSoundManager.Instance.PlayVoices(this.CharacterTable.Base, 29, damping);
        }
        // The battle slot is freed before the animation plays, so another character can be linked
        // to it meanwhile.
        TGBattleSlot RelSlot = TGBattleSlotManager.Instance.GetSlot(this.SlotPosition);
        if (RelSlot)
        {
            RelSlot.LinkedCharacter = null;
        }
        this.PlayAnimation("disabled", false);
        this.m_CharacterUI.FadeOut();
        this.SpawnDropItem();
        // Waits for the death animation to finish before removing the object.
        while (true)
        {
            if (!this.IsPlayingAnimation("disabled"))
            {
                break;
            }
            yield return TGUtil.WaitForEndOfFrame;
        }
        this.DestroyCharacter();
        yield break;
    }

    /// <summary>
    /// For enemies only, spawns heroes, gold, god stones and items whose drop target code matches
    /// this slot, and records each reward. Each drop is given a position from a shuffled order of
    /// six.
    /// </summary>
    public void SpawnDropItem()
    {
        if (this.IsFriendly)
        {
            return;
        }
        List<int> list = new List<int>();
        list.Add(2);
        list.Add(3);
        list.Add(5);
        list.Add(1);
        list.Add(0);
        list.Add(4);
        // Ten random swaps shuffle the six drop positions, and swaps that pick the same index
        // twice are skipped.
        for (int i = 0; i < 10; i++)
        {
            int index = UnityEngine.Random.Range(0, 6);
            int index2 = UnityEngine.Random.Range(0, 6);
            if (index != index2)
            {
                int value = list[index];
                list[index] = list[index2];
                list[index2] = value;
            }
        }
        int num = 0;
        for (int j = 0; j < TGStageInfos.Instance.DropListTarget.Count; j++)
        {
            if (TGStageInfos.Instance.DropListTarget[j] != -1)
            {
                // A target code is CurBattleIdx * 9 + (y + 1) * 3 + x + 1. For example, battle 1
                // and slot (0,-1) give 9 + 0 + 1 = 10. For x and y in -1..1, the slot part is
                // 0..8, so each battle owns a block of nine codes.
                if (TGStageInfos.Instance.DropListTarget[j] == TGBattleStageManager.Instance.CurBattleIdx * 9 + (this.SlotPosition.y + 1) * 3 + this.SlotPosition.x + 1)
                {
                    TGBattle.Instance.StartCoroutine(TGBattleDropManager.Instance.AddHero(this.SlotPosition, TGStageInfos.Instance.DropList[j], list[num]));
                    TGRewardInfo.Instance.AddRewardCharacter(TGStageInfos.Instance.DropList[j]);
                    num++;
                }
            }
        }
        for (int k = 0; k < TGStageInfos.Instance.GoldListTarget.Count; k++)
        {
            if (TGStageInfos.Instance.GoldListTarget[k] != -1)
            {
                if (TGStageInfos.Instance.GoldListTarget[k] == TGBattleStageManager.Instance.CurBattleIdx * 9 + (this.SlotPosition.y + 1) * 3 + this.SlotPosition.x + 1 && TGStageInfos.Instance.GoldList[k] > 0)
                {
                    TGBattle.Instance.StartCoroutine(TGBattleDropManager.Instance.AddItem(this.SlotPosition, 1, list[num], TGStageInfos.Instance.GoldList[k]));
                    TGRewardInfo.Instance.AddRewardGold(TGStageInfos.Instance.GoldList[k]);
                    num++;
                }
            }
        }
        for (int l = 0; l < TGStageInfos.Instance.GodStoneListTarget.Count; l++)
        {
            if (TGStageInfos.Instance.GodStoneListTarget[l] != -1)
            {
                if (TGStageInfos.Instance.GodStoneListTarget[l] == TGBattleStageManager.Instance.CurBattleIdx * 9 + (this.SlotPosition.y + 1) * 3 + this.SlotPosition.x + 1)
                {
                    TGBattle.Instance.StartCoroutine(TGBattleDropManager.Instance.AddItem(this.SlotPosition, 3, list[num], TGStageInfos.Instance.GodStoneList[l]));
                    TGRewardInfo.Instance.AddRewardGodStone(TGStageInfos.Instance.GodStoneList[l]);
                    num++;
                }
            }
        }
        Dictionary<int, int> dictionary = new Dictionary<int, int>();
        for (int m = 0; m < TGStageInfos.Instance.ItemListTarget.Count; m++)
        {
            if (TGStageInfos.Instance.ItemListTarget[m] != -1)
            {
                if (TGStageInfos.Instance.ItemListTarget[m] == TGBattleStageManager.Instance.CurBattleIdx * 9 + (this.SlotPosition.y + 1) * 3 + this.SlotPosition.x + 1)
                {
                    // Equipment drops one by one. Other items are counted per id in the dictionary
                    // and spawned once per id, with the total count sent to the reward record.
                    if (TGItemsTable.Instance.GetItem(TGStageInfos.Instance.ItemList[m]).Type == TGEnums.ItemTypes.Equipment)
                    {
                        TGBattle.Instance.StartCoroutine(TGBattleDropManager.Instance.AddItem(this.SlotPosition, TGStageInfos.Instance.ItemList[m], list[num % 6], 1));
                        TGRewardInfo.Instance.AddRewardItem(TGStageInfos.Instance.ItemList[m], 1);
                        num++;
                    }
                    else if (dictionary.ContainsKey(TGStageInfos.Instance.ItemList[m]))
                    {
                        dictionary[TGStageInfos.Instance.ItemList[m]]++;
                    }
                    else
                    {
                        dictionary.Add(TGStageInfos.Instance.ItemList[m], 1);
                    }
                }
            }
        }
        foreach (KeyValuePair<int, int> keyValuePair in dictionary)
        {
            TGBattle.Instance.StartCoroutine(TGBattleDropManager.Instance.AddItem(this.SlotPosition, keyValuePair.Key, list[num % 6], 0));
            TGRewardInfo.Instance.AddRewardItem(keyValuePair.Key, keyValuePair.Value);
            num++;
        }
    }

    /// <summary>
    /// Removes the slot link and the team dictionary entry only when they still point to this
    /// character, so anything that has since moved into the slot is left alone. Then it destroys
    /// the UI and the game object.
    /// </summary>
    public void DestroyCharacter()
    {
        TGBattleSlot slot = TGBattleSlotManager.Instance.GetSlot(this.SlotPosition);
        if (slot && slot.LinkedCharacter == this)
        {
            slot.LinkedCharacter = null;
        }
        if (this.IsFriendly)
        {
            if (TGBattle.Instance.m_allies.Count > this.CorpsNum)
            {
                TGBattleCharacter tgbattleCharacter = null;
                if (TGBattle.Instance.m_allies[this.CorpsNum].TryGetValue(this.SlotPosition, out tgbattleCharacter) && tgbattleCharacter == this)
                {
                    TGBattle.Instance.m_allies[this.CorpsNum].Remove(this.SlotPosition);
                }
            }
        }
        else
        {
            TGBattleCharacter tgbattleCharacter2 = null;
            if (TGBattle.Instance.m_enemies.TryGetValue(this.SlotPosition, out tgbattleCharacter2) && tgbattleCharacter2 == this)
            {
                TGBattle.Instance.m_enemies.Remove(this.SlotPosition);
            }
        }
        UnityEngine.Object.Destroy(this.m_CharacterUI.gameObject);
        UnityEngine.Object.Destroy(base.gameObject);
    }

    /// <summary>
    /// Checks run in a fixed order. An enemy passes only when it is a boss, once the cooldown and
    /// usability checks pass. Allies must also be free of morph and chaos, able to act, and have
    /// enough gauge: the corps gauge in raids, the shared gauge otherwise.
    /// </summary>
    public bool IsUltiEnable(bool log = false)
    {
        if (this.IsDeath())
        {
            return false;
        }
        if (this.IsReservationDeath())
        {
            return false;
        }
        if (this.UltiSkill == null)
        {
            return false;
        }
        if (this.UltiSkill.RemainTurn > 0)
        {
            return false;
        }
        if (!this.UltiSkill.IsUsable())
        {
            return false;
        }
        if (!this.IsFriendly)
        {
            return this.BossAdj != null;
        }
        if (this.GetContEffectByType(TGEnums.ContEffTypes.Morph) != null)
        {
            return false;
        }
        if (this.GetContEffectByType(TGEnums.ContEffTypes.Chaos) != null)
        {
            return false;
        }
        if (!this.IsCanAct())
        {
            return false;
        }
        if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
        {
            if (this.UltiSkill.SkillTable.ConsumeUltiPoint > TGRaid.raidInstance.UltiGauges[this.CorpsNum])
            {
                return false;
            }
        }
        else
        {
            if (this.UltiSkill.SkillTable.ConsumeUltiPoint > TGBattle.Instance.UltiGauge)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Reserves the ultimate once; it is ignored while either side is reserved-disabled or the
    /// skill is already queued. In raids, the controller deducts the corps gauge and, for its own
    /// corps, the local gauge too, while other instances only send a relay request. Elsewhere, only
    /// allies pay gauge.
    /// </summary>
    public void UseUlti()
    {
        if (TGBattle.Instance.IsAllyPartyReservedDisabled(-1) || TGBattle.Instance.IsEnemyPartyReservedDisabled())
        {
            return;
        }
        if (this.IsUltiEnable(false) && !TGBattle.Instance.ReservedUltiSkill.Contains(this.UltiSkill))
        {
            if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
            {
                if (TGBattle.Instance.NeedControlBattle)
                {
                    TGRaid.raidInstance.SetUltiGauge(this.CorpsNum, TGRaid.raidInstance.UltiGauges[this.CorpsNum] - this.UltiSkill.SkillTable.ConsumeUltiPoint);
                    TGBattle.Instance.ReservedUltiSkill.Add(this.UltiSkill);
                    if (this.CorpsNum == TGRaidManager.Instance.RaidRoomSlotIdx)
                    {
                        TGBattle.Instance.UltiGauge -= this.UltiSkill.SkillTable.ConsumeUltiPoint;
                        TGUltiGauge.Instance.SetGauge(TGBattle.Instance.UltiGauge);
                    }
                }
                else
                {
                    TGRaidManager.Instance.ReqC2CSendRelayReqUseUlti(this.SlotPosition);
                }
            }
            else
            {
                if (this.IsFriendly)
                {
                    TGBattle.Instance.UltiGauge -= this.UltiSkill.SkillTable.ConsumeUltiPoint;
                    TGUltiGauge.Instance.SetGauge(TGBattle.Instance.UltiGauge);
                }
                TGBattle.Instance.ReservedUltiSkill.Add(this.UltiSkill);
                TGSkillButtonPanel.Instance.ClearButtons();
            }
        }
    }

    /// <summary>
    /// Starts from the first usable skill, then lets each later usable skill, after a 50% coin
    /// flip, replace the result. Attack always replaces, Heal only when a teammate's reserved HP
    /// ratio is below BattleHealProp, Rebirth never, and NA when a front target lacks that skill's
    /// effect. The last replacement wins.
    /// </summary>
    public TGSkillBase GetBestSkill()
    {
        TGSkillBase result = this.Skills[0];
        for (int i = 0; i < this.Skills.Count; i++)
        {
            if (this.Skills[i].IsUsable())
            {
                result = this.Skills[i];
                break;
            }
        }
        for (int i = 1; i < this.Skills.Count; i++)
        {
            if (this.Skills[i].IsUsable())
            {
                if (i == 0 || UnityEngine.Random.Range(0f, 1f) >= 0.5f)
                {
                    switch (this.Skills[i].SkillTable.ApplyType)
                    {
                        case TGEnums.SkillApplyTypes.Attack:
                            result = this.Skills[i];
                            continue;
                        case TGEnums.SkillApplyTypes.Heal:
                            {
                                // The break leaves only this foreach; the continue below then
                                // moves on to the next skill.
                                foreach (TGBattleCharacter tgbattleCharacter in TGBattle.Instance.GetTeam(this.IsFriendly).Values)
                                {
                                    if ((float)tgbattleCharacter.ReservedHP / (float)tgbattleCharacter.MAXHP < TGBattleConst.Instance.BattleHealProp)
                                    {
                                        result = this.Skills[i];
                                        break;
                                    }
                                }
                                continue;
                            }
                        case TGEnums.SkillApplyTypes.Rebirth:
                            continue;
                        case TGEnums.SkillApplyTypes.NA:
                            {
                                // Replaces the result when an available target slot holds a front
                                // character that does not already carry this skill's
                                // continuous-effect type.
                                for (int j = 0; j < this.Skills[i].AvailableSlots.Count; j++)
                                {
                                    TGBattleCharacter linkedCharacter = TGBattleSlotManager.Instance.GetSlot(this.Skills[i].AvailableSlots[j]).LinkedCharacter;
                                    TGConteffectsTable.ContEff contEff = TGConteffectsTable.Instance.GetContEff(this.Skills[i].SkillTable.ContEffect.Index);
                                    if (!(linkedCharacter == null))
                                    {
                                        if (contEff != null)
                                        {
                                            if (contEff.Index != -1)
                                            {
                                                if (linkedCharacter.IsFront())
                                                {
                                                    if (linkedCharacter.GetContEffectIndexByType(contEff.Type) == -1)
                                                    {
                                                        result = this.Skills[i];
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                continue;
                            }
                    }
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Updates raid aggro and damage stacks before the HP change, clamps and shows the new HP,
    /// starts death checks, updates the danger colour and relays the result. CasterCorpsNum -2
    /// means take the corps from caster, and -1 means no corps.
    /// </summary>
    public virtual void SetHP(int HP, TGBattleCharacter caster = null, TGSkillBase InRelSkill = null, bool InIsHeal = false, bool InIsCritical = false, int InAbsorb = 0, bool InNeedDamageEffect = false, int InEffectIndex = -1, int InSoundEffect = -1, int InContEffectIndex = -1, bool needSendSync = true, int CasterCorpsNum = -2)
    {
        if (this.IsNeedCheckAggro())
        {
            if (caster != null && caster.IsFriendly)
            {
                // Aggro grows by the HP lost to a friendly caster and shrinks on heals, never
                // below 0. For example, aggro 100 with HP going from 500 to 420 becomes 180.
                this.Aggro[caster.CorpsNum] += this.m_HP - HP;
                this.Aggro[caster.CorpsNum] = Math.Max(this.Aggro[caster.CorpsNum], 0);
                if (TGRaid.raidInstance.RaidBoss != null)
                {
                    if (TGRaid.raidInstance.RaidBoss == this)
                    {
                        if (TGRaid.raidInstance.RaidBossAdj.Phases[TGRaid.raidInstance.CurrentPhase].BossAggroType != TGEnums.RaidAgroType.Random)
                        {
                            this.ResetTargetCorps();
                        }
                    }
                    else if (TGRaid.raidInstance.RaidBossAdj.Phases[TGRaid.raidInstance.CurrentPhase].NormalAggroType != TGEnums.RaidAgroType.Random)
                    {
                        this.ResetTargetCorps();
                    }
                }
            }
            if (needSendSync && TGBattle.Instance.NeedControlBattle)
            {
                if (CasterCorpsNum == -2)
                {
                    if (caster)
                    {
                        CasterCorpsNum = caster.CorpsNum;
                    }
                    else
                    {
                        CasterCorpsNum = -1;
                    }
                }
                if (CasterCorpsNum >= 0 && CasterCorpsNum < TGGlobal.RaidCorpsCount)
                {
                    if (HP < this.m_HP)
                    {
                        // Only HP actually lost is stacked, after clamping. For example, 500 HP
                        // hit down to -100 adds 500, not 600.
                        TGRaid.raidInstance.StackDamages[CasterCorpsNum] += this.m_HP - Math.Max(0, Math.Min(HP, this.MAXHP));
                        TGRaid.raidInstance.StackDamages[CasterCorpsNum] = Math.Max(TGRaid.raidInstance.StackDamages[CasterCorpsNum], 0);
                    }
                }
            }
        }
        int oldHP = this.m_HP;

        // Once the raid end has been received, raid HP is frozen and only the follow-up steps
        // below run.
        if (TGBattle.Instance.BattleMode != TGBattle.BattleModeEnum.BM_RAID || !TGRaidManager.Instance.IsGetRaidEnd)
        {
            this.m_HP = Math.Max(0, Math.Min(HP, this.MAXHP));

            if (this.m_CharacterUI)
            {
                this.m_CharacterUI.SetHP(this.m_HP, oldHP, this.MAXHP);
            }

            TGBattleHeroUIManager.Instance.RefreshHP(this);
            // Runs after the UI has shown 0, so an undying character visibly hits zero and then
            // refills.
            if (this.IsUndying && this.m_HP <= 0)
            {
                this.m_HP = this.MAXHP;
            }
        }

        if (TGBattle.Instance.BattleMode != TGBattle.BattleModeEnum.BM_RAID)
        {
            base.StartCoroutine(this.CheckDestroy());
        }
        else if (TGBattle.Instance.NeedControlBattle)
        {
            base.StartCoroutine(this.CheckDestroy());
            // Killing the raid boss sets every other enemy to 0 HP. The dictionary is copied
            // first, because each SetHP removes its character from m_enemies through CheckDestroy
            // before the first yield, which would otherwise break the enumeration.
            if (this == TGRaid.raidInstance.RaidBoss && HP <= 0)
            {
                Dictionary<TGSlotPosition, TGBattleCharacter> dictionary = new Dictionary<TGSlotPosition, TGBattleCharacter>(TGBattle.Instance.m_enemies);
                foreach (TGBattleCharacter tgbattleCharacter in dictionary.Values)
                {
                    if (tgbattleCharacter != null && tgbattleCharacter != this)
                    {
                        tgbattleCharacter.SetHP(0, null, null, false, false, 0, false, -1, -1, -1, true, -2);
                    }
                }
            }
        }

        // Uses the requested HP, not the clamped value, against 25% of MAXHP. For example, MAXHP
        // 1000 turns the danger colour on at 250 or below and removes it above that.
        if ((float)HP <= (float)this.MAXHP * 0.25f && !this.Destroyed)
        {
            if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID && TGRaid.raidInstance.RaidBoss == this)
            {
                TGRaidUI.RaidInstance.StartDangerEffect();
            }
            else
            {
                this.AddColorAniComp(8, TGColorPropKey.DangerColorStart, TGColorPropKey.DangerColorEnd, false, 1.2f, -1f);
            }
        }
        else if (!this.Destroyed)
        {
            this.RemoveColorComp(8);
        }
        if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
        {
            if (needSendSync && TGBattle.Instance.NeedControlBattle)
            {
                TGRaidManager.Instance.ReqC2CSendRelaySyncHP(this.IsFriendly, this.SlotPosition, caster, InRelSkill, this.m_HP, InIsHeal, InIsCritical, InAbsorb, InNeedDamageEffect, InEffectIndex, InSoundEffect, InContEffectIndex, CasterCorpsNum);
            }
        }
    }
    /// <summary>
    /// Applies a relayed raid HP value. It sets current and reserved HP together, without touching
    /// aggro, damage stacks or relaying, and then runs the same UI, undying and death checks as
    /// SetHP. It never removes the danger colour.
    /// </summary>
    public void SyncRaidCharacterHP(int HP)
    {
        int oldHP = this.m_HP;
        this.m_HP = Math.Max(0, Math.Min(HP, this.MAXHP));
        this.ReservedHP = this.m_HP;
        if (this.m_CharacterUI)
        {
            this.m_CharacterUI.SetHP(this.m_HP, oldHP, this.MAXHP);
        }
        TGBattleHeroUIManager.Instance.RefreshHP(this);
        if (this.IsUndying && this.m_HP <= 0)
        {
            this.m_HP = this.MAXHP;
        }
        base.StartCoroutine(this.CheckDestroy());
        if ((float)HP <= (float)this.MAXHP * 0.25f && !this.Destroyed)
        {
            if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID && TGRaid.raidInstance.RaidBoss == this)
            {
                TGRaidUI.RaidInstance.StartDangerEffect();
            }
            else
            {
                this.AddColorAniComp(8, TGColorPropKey.DangerColorStart, TGColorPropKey.DangerColorEnd, false, 1.2f, -1f);
            }
        }
    }
    /// <summary>
    /// Chooses uniformly among corps that are neither disabled nor reserved-disabled. Only the raid
    /// host applies the choice, and nothing changes when no corps qualifies.
    /// </summary>
    private void ResetRandomTarget()
    {
        List<int> list = new List<int>();
        for (int i = 0; i < TGGlobal.RaidCorpsCount; i++)
        {
            if (!TGBattle.Instance.IsAllyPartyDisabled(i))
            {
                if (!TGBattle.Instance.IsAllyPartyReservedDisabled(i))
                {
                    list.Add(i);
                }
            }
        }
        if (list.Count <= 0)
        {
            return;
        }
        int num = UnityEngine.Random.Range(0, list.Count);
        if (TGRaidManager.Instance.IsRaidRoomHost)
        {
            this.SetTargetCoprsNum(list[num], true);
        }
    }
    public void ResetTargetCorps()
    {
        int maxAggro = -1;
        int targetCorps = 0;
        for (int i = 0; i < this.Aggro.Count; i++)
        {
            if (!TGBattle.Instance.IsAllyPartyDisabled(i))
            {
                if (!TGBattle.Instance.IsAllyPartyReservedDisabled(i))
                {
                    bool taunterFound = false;
                    foreach (TGBattleCharacter tgbattleCharacter in TGBattle.Instance.m_allies[i].Values)
                    {
                        if (!(tgbattleCharacter == null))
                        {
                            if (!tgbattleCharacter.IsReservationDeath())
                            {
                                if (!tgbattleCharacter.IsDeath())
                                {
                                    if (tgbattleCharacter.GetContEffectByType(TGEnums.ContEffTypes.Taunt) != null)
                                    {
                                        // Aggro is never below 0 and maxAggro starts at -1, so the
                                        // first corps found with a live taunter always wins and
                                        // the method returns right after it. A taunt therefore
                                        // goes to the lowest corps index, not the highest aggro.
                                        if (this.Aggro[i] > maxAggro)
                                        {
                                            taunterFound = true;
                                            targetCorps = tgbattleCharacter.CorpsNum;
                                            maxAggro = this.Aggro[i];
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (taunterFound)
                    {
                        this.SetTargetCoprsNum(targetCorps, true);
                        return;
                    }
                }
            }
        }
        // A normal enemy under a Random boss phase skips the highest-aggro choice when no taunter
        // exists; the boss itself still falls through.
        if (TGRaid.raidInstance.RaidBoss.BossAdj.Phases[TGRaid.raidInstance.CurrentPhase].BossAggroType == TGEnums.RaidAgroType.Random && TGRaid.raidInstance.RaidBoss != this)
        {
            return;
        }
        maxAggro = -1;
        targetCorps = 0;
        for (int j = 0; j < this.Aggro.Count; j++)
        {
            if (!TGBattle.Instance.IsAllyPartyDisabled(j))
            {
                if (!TGBattle.Instance.IsAllyPartyReservedDisabled(j))
                { 
                    // A strict greater-than keeps the lowest index on ties. For example, aggro
                    // [50, 50, 20] picks corps 0.
                    if (this.Aggro[j] > maxAggro)
                    {
                        targetCorps = j;
                        maxAggro = this.Aggro[j];
                    }
                }
            }
        }
        // Only the controlling instance applies the choice, and only while the battle is still
        // running.
        if (TGRaid.raidInstance != null && TGBattle.Instance.NeedControlBattle && !TGBattle.Instance.IsBattleOver())
        {
            this.SetTargetCoprsNum(targetCorps, true);
        }
    }
    /// <summary>
    /// Starts death handling once HP is 0 and it has not already begun. Summons follow their own
    /// routine; others leave the team dictionary first and then run DestroyAnimation.
    /// </summary>
    public IEnumerator CheckDestroy()
    {
        if (this.m_HP <= 0 && !this.Destroyed)
        {
            if (this.CharacterType == TGBattleCharacter.CharacterTypeEnum.SUMMON)
            {
                this.NeedDestroySummonChar();
            }
            else
            {
                if (this.IsFriendly)
                {
                    TGBattle.Instance.m_allies[this.CorpsNum].Remove(this.SlotPosition);
                }
                else
                {
                    TGBattle.Instance.m_enemies.Remove(this.SlotPosition);
                }
                this.RemoveColorComp(8);
                yield return base.StartCoroutine(this.DestroyAnimation());
            }
        }
        yield break;
    }

    /// <summary>
    /// Same as the death path of CheckDestroy, but with no HP or Destroyed check, so it runs
    /// regardless of HP.
    /// </summary>
    public IEnumerator ForceDestroy()
    {
        if (this.IsFriendly)
        {
            TGBattle.Instance.m_allies[this.CorpsNum].Remove(this.SlotPosition);
        }
        else
        {
            TGBattle.Instance.m_enemies.Remove(this.SlotPosition);
        }
        this.RemoveColorComp(8);
        yield return base.StartCoroutine(this.DestroyAnimation());
        yield break;
    }

    public void OnCharacterAdded(TGBattleCharacter character)
    {
    }

    /// <summary>
    /// A raid enemy retargets when the removed ally's corps has become disabled and was its target,
    /// unless the boss phase uses random aggro.
    /// </summary>
    public void OnCharacterRemoved(TGBattleCharacter character)
    {
        if (character == null)
        {
            return;
        }
        if (character.IsFriendly && TGBattle.Instance.IsAllyPartyDisabled(character.CorpsNum) && character.CorpsNum == this.TargetCorpsNum && this.IsNeedCheckAggro() && TGRaid.raidInstance.RaidBoss.BossAdj.Phases[TGRaid.raidInstance.CurrentPhase].BossAggroType != TGEnums.RaidAgroType.Random)
        {
            this.ResetTargetCorps();
        }
    }

    /// <summary>
    /// Marks the summon destroyed and removes it from the battle at once, then lets
    /// DestroySummonRoutine finish the visuals. It does nothing for non-summons.
    /// </summary>
    public void NeedDestroySummonChar()
    {
        if (this.CharacterType == TGBattleCharacter.CharacterTypeEnum.SUMMON)
        {
            this.Destroyed = true;
            TGBattle.Instance.RemoveChar(this);
            base.StartCoroutine(this.DestroySummonRoutine());
        }
    }

    /// <summary>
    /// Waits until no queued skill is cast by or targets this slot and none of its own skills is
    /// running. It then plays the death animation, polling each frame until it ends, and destroys
    /// the character.
    /// </summary>
    private IEnumerator DestroySummonRoutine()
    {
        while (true)
        {
            bool IsWaiting = false;
            for (int i = 0; i < TGBattle.Instance.CurrentSkillQueue.Count; i++)
            {
                if (TGBattle.Instance.CurrentSkillQueue[i].TargetSlots.Contains(this.SlotPosition))
                {
                    IsWaiting = true;
                }
                if (TGBattle.Instance.CurrentSkillQueue[i].Caster == this)
                {
                    IsWaiting = true;
                }
            }
            for (int i = 0; i < this.Skills.Count; i++)
            {
                if (this.Skills[i].IsSkillOn)
                {
                    IsWaiting = true;
                }
            }
            if (!IsWaiting)
            {
                break;
            }
            yield return TGUtil.WaitForEndOfFrame;
        }
        this.PlayAnimation("disabled", false);
        while (this.IsPlayingAnimation("disabled"))
        {
            yield return TGUtil.GetWaitForSeconds(0f);
        }
        this.DestroyCharacter();
        yield break;
    }

    /// <summary>
    /// Freezes both Spine views by setting their time scale to 0; Go sets it back to 1. Non-Spine
    /// resources are ignored.
    /// </summary>
    public void Pause()
    {
        TGCharSpineResourceHandler tgcharSpineResourceHandler = this.CharResource as TGCharSpineResourceHandler;
        if (tgcharSpineResourceHandler == null)
        {
            return;
        }
        if (tgcharSpineResourceHandler.SAB != null)
        {
            tgcharSpineResourceHandler.SAB.timeScale = 0f;
        }
        if (tgcharSpineResourceHandler.SAF != null)
        {
            tgcharSpineResourceHandler.SAF.timeScale = 0f;
        }
    }

    public void Go()
    {
        TGCharSpineResourceHandler tgcharSpineResourceHandler = this.CharResource as TGCharSpineResourceHandler;
        if (tgcharSpineResourceHandler == null)
        {
            return;
        }
        if (tgcharSpineResourceHandler.SAB != null)
        {
            tgcharSpineResourceHandler.SAB.timeScale = 1f;
        }
        if (tgcharSpineResourceHandler.SAF != null)
        {
            tgcharSpineResourceHandler.SAF.timeScale = 1f;
        }
    }

    /// <summary>
    /// Freezes both Spine views at InAnimTime, then cycles every 0.05 s through back, back flipped,
    /// front flipped and front, so the frozen pose appears to spin, until StopWhirlWindAnim clears
    /// the flag. It then restores time scale, the sprite and whichever view was showing.
    /// </summary>
    public IEnumerator PlayWhirlWind(float InAnimTime)
    {
        this.IsWhirlWindAnim = true;
        bool IsForward = false;
        string AnimName = string.Empty;
        float PauseTime = 0f;
        TGCharSpineResourceHandler SpineResource = this.CharResource as TGCharSpineResourceHandler;
        if (SpineResource == null)
        {
            yield break;
        }
        if (SpineResource.m_charResourceB.activeInHierarchy)
        {
            AnimName = SpineResource.SAB.AnimationName;
            PauseTime = InAnimTime;
        }
        else
        {
            AnimName = SpineResource.SAF.AnimationName;
            PauseTime = InAnimTime;
            IsForward = true;
        }
        SpineResource.m_charResourceB.SetActive(true);
        SpineResource.m_charResourceF.SetActive(true);
        if (SpineResource.SAB != null)
        {
            SpineResource.SAB.timeScale = 0f;
        }
        if (SpineResource.SAF != null)
        {
            SpineResource.SAF.timeScale = 0f;
        }
        if (SpineResource.SAB != null)
        {
            // Clearing and then resetting the animation name forces Spine to restart the track, so
            // its time can be set to the frozen point.
            SpineResource.SAB.AnimationName = string.Empty;
            SpineResource.SAB.AnimationName = AnimName;
            SpineResource.SAB.state.GetCurrent(0).Time = PauseTime;
            SpineResource.SAB.Update();
        }
        if (SpineResource.SAF != null)
        {
            SpineResource.SAF.AnimationName = string.Empty;
            SpineResource.SAF.AnimationName = AnimName;
            SpineResource.SAF.state.GetCurrent(0).Time = PauseTime;
            SpineResource.SAF.Update();
        }
        bool IsEndAnim = false;
        float AccumTime = 0f;
        float SpriteTime = 0.05f;
        while (true)
        {
            SpineResource.m_charResourceB.SetActive(true);
            SpineResource.m_charResourceF.SetActive(false);
            SpineResource.BillboardB.Flip = false;
            AccumTime = 0f;
            while (AccumTime < SpriteTime)
            {
                if (!this.IsWhirlWindAnim)
                {
                    IsEndAnim = true;
                    break;
                }
                AccumTime += Time.deltaTime;
                yield return TGUtil.WaitForEndOfFrame;
            }
            if (IsEndAnim)
            {
                break;
            }
            SpineResource.m_charResourceB.SetActive(true);
            SpineResource.m_charResourceF.SetActive(false);
            SpineResource.BillboardB.Flip = true;
            AccumTime = 0f;
            while (AccumTime < SpriteTime)
            {
                if (!this.IsWhirlWindAnim)
                {
                    IsEndAnim = true;
                    break;
                }
                AccumTime += Time.deltaTime;
                yield return TGUtil.WaitForEndOfFrame;
            }
            if (IsEndAnim)
            {
                break;
            }
            SpineResource.m_charResourceB.SetActive(false);
            SpineResource.m_charResourceF.SetActive(true);
            SpineResource.BillboardF.Flip = true;
            AccumTime = 0f;
            while (AccumTime < SpriteTime)
            {
                if (!this.IsWhirlWindAnim)
                {
                    IsEndAnim = true;
                    break;
                }
                AccumTime += Time.deltaTime;
                yield return TGUtil.WaitForEndOfFrame;
            }
            if (IsEndAnim)
            {
                break;
            }
            SpineResource.m_charResourceB.SetActive(false);
            SpineResource.m_charResourceF.SetActive(true);
            SpineResource.BillboardF.Flip = false;
            AccumTime = 0f;
            while (AccumTime < SpriteTime)
            {
                if (!this.IsWhirlWindAnim)
                {
                    IsEndAnim = true;
                    break;
                }
                AccumTime += Time.deltaTime;
                yield return TGUtil.WaitForEndOfFrame;
            }
            if (IsEndAnim)
            {
                break;
            }
        }
        this.UpdateSprite();
        SpineResource.m_charResourceB.SetActive(true);
        SpineResource.m_charResourceF.SetActive(true);
        if (SpineResource.SAB != null)
        {
            SpineResource.SAB.timeScale = 1f;
        }
        if (SpineResource.SAF != null)
        {
            SpineResource.SAF.timeScale = 1f;
        }
        if (IsForward)
        {
            SpineResource.m_charResourceB.SetActive(false);
            SpineResource.m_charResourceF.SetActive(true);
        }
        else
        {
            SpineResource.m_charResourceB.SetActive(true);
            SpineResource.m_charResourceF.SetActive(false);
        }
        yield break;
    }

    /// <summary>
    /// A morphed character always idles with "idle". Otherwise the first active effect that defines
    /// an idle animation wins, and the default comes last.
    /// </summary>
    public override string GetIdleName()
    {
        if (this.IsMorph)
        {
            return "idle";
        }
        List<TGContinousEffect> effectList = TGContinousEffectManager.Instance.GetEffectList(this);
        for (int i = 0; i < effectList.Count; i++)
        {
            if (effectList[i].EffectTable.IdleAni != string.Empty)
            {
                return effectList[i].EffectTable.IdleAni;
            }
        }
        return this.DefaultIdleName;
    }

    public void PlayWhirlWindAnim(float InAnimTime)
    {
        base.StartCoroutine("PlayWhirlWind", InAnimTime);
    }

    /// <summary>
    /// Only clears the flag; PlayWhirlWind notices it within one frame and restores the sprite.
    /// </summary>
    public void StopWhirlWindAnim()
    {
        this.IsWhirlWindAnim = false;
    }

    public void SetMovieActor(TGBattleCharacter character, string actorName)
    {
        this.CharResource.SetMovieActor(character, actorName);
    }

    /// <summary>
    /// Short hit-stop: normal speed for 0.1 s, then 0.3 time scale for 0.02 s, then back. The
    /// original time scale is captured once, while the stored value is still 0.
    /// </summary>
    public IEnumerator HitRoutine(GameObject target)
    {
        if (TGBattle.Instance.oriTimeScale == 0f)
        {
            TGBattle.Instance.oriTimeScale = Time.timeScale;
        }
        Time.timeScale = TGBattle.Instance.oriTimeScale;
        yield return TGUtil.GetWaitForSeconds(0.1f);
        Time.timeScale = 0.3f;
        yield return TGUtil.GetWaitForSeconds(0.02f);
        Time.timeScale = TGBattle.Instance.oriTimeScale;
        yield break;
    }

    /// <summary>
    /// Invisible draws the character at 10% alpha and hides the HP UI. Visible uses gray and shows
    /// the UI immediately.
    /// </summary>
    public override void SetInvisible(bool invisible)
    {
        if (invisible)
        {
            this.SetColor(new Color(0.5f, 0.5f, 0.5f, 0.1f));
        }
        else
        {
            this.SetColor(Color.gray);
        }
        if (invisible)
        {
            this.m_CharacterUI.Hide();
        }
        else
        {
            this.m_CharacterUI.ShowImmediately();
        }
    }

    /// <summary>
    /// Aggro is tracked only for enemies in raid mode.
    /// </summary>
    public bool IsNeedCheckAggro()
    {
        return TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID && !this.IsFriendly;
    }

    /// <summary>
    /// Runs every frame for the life of the object, trying to fire the boss ultimate. In raids only
    /// the controlling instance tries; UseUlti itself enforces readiness and cost.
    /// </summary>
    private IEnumerator BossProcedure()
    {
        while (true)
        {
            if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
            {
                if (TGBattle.Instance.NeedControlBattle)
                {
                    this.UseUlti();
                }
            }
            else
            {
                this.UseUlti();
            }
            yield return TGUtil.WaitForEndOfFrame;
        }
    }

    /// <summary>
    /// Restores state written by WriteData. Missing keys are skipped and skill cooldowns are
    /// matched by list index. Saved effects are re-added with this character as caster, then given
    /// back their remaining turns and caster attack.
    /// </summary>
    public void ReadData(JsonData savedData)
    {
        if (savedData.HasValue("HP"))
        {
            // Uses the normal SetHP path, so death checks and, in raids, relaying happen on load.
            this.SetHP((int)savedData["HP"], null, null, false, false, 0, false, -1, -1, -1, true, -2);
        }
        if (savedData.HasValue("RemainTime"))
        {
            this.RemainActionTime = (float)savedData["RemainTime"];
        }
        if (this.UltiSkill != null && savedData.HasValue("UltiSkill"))
        {
            this.UltiSkill.RemainTurn = (int)savedData["UltiSkill"];
        }
        if (savedData.HasValue("Skills"))
        {
            for (int i = 0; i < savedData["Skills"].Count; i++)
            {
                if (this.Skills != null && this.Skills.Count > i && this.Skills[i] != null && savedData["Skills"][i].HasValue("Skill"))
                {
                    this.Skills[i].RemainTurn = (int)savedData["Skills"][i]["Skill"];
                }
            }
        }
        if (savedData.HasValue("ContEffects"))
        {
            for (int j = 0; j < savedData["ContEffects"].Count; j++)
            {
                if (savedData["ContEffects"][j].HasValue("ContEffectIndex") && savedData["ContEffects"][j].HasValue("RemainTurn") && savedData["ContEffects"][j].HasValue("CasterAttack"))
                {
                    TGContinousEffect tgcontinousEffect = TGContinousEffectManager.Instance.AddContEffect((int)savedData["ContEffects"][j]["ContEffectIndex"], this, this, false, false);
                    if (tgcontinousEffect)
                    {
                        float remainTurn = (float)savedData["ContEffects"][j]["RemainTurn"];
                        tgcontinousEffect.RemainTurn = remainTurn;
                        tgcontinousEffect.CasterAttack = (int)savedData["ContEffects"][j]["CasterAttack"];
                        tgcontinousEffect.Reset();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes one object with HP, the slot text, remaining action time, ultimate cooldown (0 when
    /// absent), each skill's cooldown in list order, and each active effect's index, remaining
    /// turns and caster attack.
    /// </summary>
    public void WriteData(ref JsonWriter json)
    {
        json.WriteObjectStart();
        json.WritePropertyName("HP");
        json.Write(this.HP);
        json.WritePropertyName("SlotPosition");
        json.Write(this.SlotPosition.ToString());
        json.WritePropertyName("RemainTime");
        json.Write((double)this.RemainActionTime);
        json.WritePropertyName("UltiSkill");
        if (this.UltiSkill != null)
        {
            json.Write(this.UltiSkill.RemainTurn);
        }
        else
        {
            json.Write(0);
        }
        json.WritePropertyName("Skills");
        json.WriteArrayStart();
        if (this.Skills != null)
        {
            for (int i = 0; i < this.Skills.Count; i++)
            {
                json.WriteObjectStart();
                json.WritePropertyName("Skill");
                json.Write(this.Skills[i].RemainTurn);
                json.WriteObjectEnd();
            }
        }
        json.WriteArrayEnd();
        json.WritePropertyName("ContEffects");
        json.WriteArrayStart();
        List<TGContinousEffect> contEffectList = this.GetContEffectList();
        for (int j = 0; j < contEffectList.Count; j++)
        {
            json.WriteObjectStart();
            json.WritePropertyName("ContEffectIndex");
            json.Write(contEffectList[j].ContEffectIndex);
            json.WritePropertyName("RemainTurn");
            json.Write((double)contEffectList[j].RemainTurn);
            json.WritePropertyName("CasterAttack");
            json.Write(contEffectList[j].CasterAttack);
            json.WriteObjectEnd();
        }
        json.WriteArrayEnd();
        json.WriteObjectEnd();
    }

    /// <summary>
    /// Negative amounts are shown as 0. The number appears at the "Bip01" bone position under the
    /// HP UI.
    /// </summary>
    public virtual void CreateHealNumEffect(int AddHP)
    {
        AddHP = Mathf.Max(0, AddHP);
        TGDamageCalculator.DamageInfo damageInfo = new TGDamageCalculator.DamageInfo();
        damageInfo.damageType = TGDamageCalculator.DamageInfo.DamageType.HEAL;
        damageInfo.damage = AddHP;
        TGHitNotifyManager.Instance.StartCoroutine(TGBattleEffectHelper.Instance.CreateDamageNum(damageInfo, this.m_CharacterUI.transform, base.transform.position + this.GetBonePosition("Bip01"), TGEnums.AttrTypes.Aqua, 0));
    }

    public virtual void CreateDamageNumEffect(TGDamageCalculator.DamageInfo damageInfo, TGEnums.AttrTypes Attr, int InAbsorb = 0)
    {
        TGHitNotifyManager.Instance.StartCoroutine(TGBattleEffectHelper.Instance.CreateDamageNum(damageInfo, this.m_CharacterUI.transform, base.transform.position + this.GetBonePosition("Bip01"), Attr, InAbsorb));
    }

    public virtual bool NeedLoadAllCharResource()
    {
        return TGBattle.Instance.NeedLoadAllCharResource(this.CharacterTable);
    }

    /// <summary>
    /// Warms up every hit, cast and projectile effect, sound and linked continuous effect of the
    /// active and ultimate skills, then the character resource's own effects.
    /// </summary>
    public void PreLoadEffect(GameObject PreLoadRoot)
    {
        for (int i = 0; i < this.Skills.Count; i++)
        {
            TGSkillBase tgskillBase = this.Skills[i];
            TGBattleCharacter.PreloadSkill(tgskillBase);
        }
        TGBattleCharacter.PreloadSkill(this.UltiSkill);
        if (this.CharResource != null)
        {
            this.CharResource.PreLoadEffect(PreLoadRoot);
        }
    }

    /// <summary>
    /// For each skill whose continuous effect morphs into another character, loads that character's
    /// prefab ahead of time. Spine prefabs with dual animation control load both the _B and _F
    /// variants, SpineF loads only _F, and all other types load the base path.
    /// </summary>
    public IEnumerator LoadMorphData()
    {
        for (int i = 0; i < this.Skills.Count; i++)
        {
            TGSkillBase skill = this.Skills[i];
            TGConteffectsTable.ContEff ContEffectTable = TGConteffectsTable.Instance.GetContEff(skill.SkillTable.ContEffect.Index);
            if (ContEffectTable != null)
            {
                if (ContEffectTable.Morph.MorphTo != -1)
                {
                    TGCharsTable.Character MorphCharTable = TGCharsTable.Instance.GetCharacter(ContEffectTable.Morph.MorphTo);
                    if (MorphCharTable != null)
                    {
                        TGCharprefabsTable.CharPrefab prefabTable = TGCharprefabsTable.Instance.GetCharPrefab(MorphCharTable.CharPrefab);
                        if (prefabTable != null)
                        {
                            if (prefabTable.Type == TGEnums.CharPrefabTypes.Spine)
                            {
                                if (prefabTable.AniCtrlType == TGEnums.CharAniCtrlTypes.Single)
                                {
                                    yield return TGLoader.LoadAsync("Character/" + prefabTable.Race + "/" + prefabTable.Prefab, "prf", TGLoader.AssetType.VOLITILE, null, false);
                                    TGLoader.PreLoadEffect(TGLoader.Load("Character/" + prefabTable.Race + "/" + prefabTable.Prefab, "prf") as GameObject, TGBattle.Instance.PreLoadRoot);
                                }
                                else
                                {
                                    yield return TGLoader.LoadAsync("Character/" + prefabTable.Race + "/" + prefabTable.Prefab + "_B", "prf", TGLoader.AssetType.VOLITILE, null, false);
                                    TGLoader.PreLoadEffect(TGLoader.Load("Character/" + prefabTable.Race + "/" + prefabTable.Prefab + "_B", "prf") as GameObject, TGBattle.Instance.PreLoadRoot);
                                    yield return TGLoader.LoadAsync("Character/" + prefabTable.Race + "/" + prefabTable.Prefab + "_F", "prf", TGLoader.AssetType.VOLITILE, null, false);
                                    TGLoader.PreLoadEffect(TGLoader.Load("Character/" + prefabTable.Race + "/" + prefabTable.Prefab + "_F", "prf") as GameObject, TGBattle.Instance.PreLoadRoot);
                                }
                            }
                            else if (prefabTable.Type == TGEnums.CharPrefabTypes.SpineF)
                            {
                                yield return TGLoader.LoadAsync("Character/" + prefabTable.Race + "/" + prefabTable.Prefab + "_F", "prf", TGLoader.AssetType.VOLITILE, null, false);
                                TGLoader.PreLoadEffect(TGLoader.Load("Character/" + prefabTable.Race + "/" + prefabTable.Prefab + "_F", "prf") as GameObject, TGBattle.Instance.PreLoadRoot);
                            }
                            else
                            {
                                yield return TGLoader.LoadAsync("Character/" + prefabTable.Race + "/" + prefabTable.Prefab, "prf", TGLoader.AssetType.VOLITILE, null, false);
                                TGLoader.PreLoadEffect(TGLoader.Load("Character/" + prefabTable.Race + "/" + prefabTable.Prefab, "prf") as GameObject, TGBattle.Instance.PreLoadRoot);
                            }
                        }
                    }
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Accepts null so callers can pass UltiSkill unchecked. It preloads the skill's visual effects
    /// and sounds, and the continuous effects linked through its add-effect and its own effect
    /// index.
    /// </summary>
    private static void PreloadSkill(TGSkillBase skill)
    {
        if (skill == null)
        {
            return;
        }
        TGLoader.PreLoadEffect(skill.SkillTable.Effects.Hit, TGBattle.Instance.PreLoadRoot);
        TGLoader.PreLoadEffect(skill.SkillTable.Effects.Critical, TGBattle.Instance.PreLoadRoot);
        TGLoader.PreLoadEffect(skill.SkillTable.Effects.Recv, TGBattle.Instance.PreLoadRoot);
        TGLoader.PreLoadEffect(skill.SkillTable.Effects.Weapon, TGBattle.Instance.PreLoadRoot);
        TGLoader.PreLoadEffect(skill.SkillTable.Effects.Caster, TGBattle.Instance.PreLoadRoot);
        TGLoader.PreLoadEffect(skill.SkillTable.Effects.CasterCenter, TGBattle.Instance.PreLoadRoot);
        TGLoader.PreLoadEffect(skill.SkillTable.Effects.MeleeAttack.Impact, TGBattle.Instance.PreLoadRoot);
        TGLoader.PreLoadEffect(skill.SkillTable.Effects.MeleeAttack.Swing, TGBattle.Instance.PreLoadRoot);
        TGLoader.PreLoadEffect(skill.SkillTable.Effects.RangeAttack.Projectile, TGBattle.Instance.PreLoadRoot);
        TGLoader.PreLoadEffect(skill.SkillTable.Effects.RangeAttack.EachTargetBeforeFly, TGBattle.Instance.PreLoadRoot);
        TGLoader.PreLoadEffect(skill.SkillTable.Effects.Cast.EachTargetAfterInvoke, TGBattle.Instance.PreLoadRoot);
        TGLoader.PreLoadEffect(skill.SkillTable.Effects.Cast.CenterTargetStartSkill, TGBattle.Instance.PreLoadRoot);
        TGSoundManager.Instance.PreLoadSound("Sound/SoundEffects/" + TGUtil.GetSoundResource(skill.SkillTable.SoundEffects.Hit));
        TGSoundManager.Instance.PreLoadSound("Sound/SoundEffects/" + TGUtil.GetSoundResource(skill.SkillTable.SoundEffects.Critical));
        TGSoundManager.Instance.PreLoadSound("Sound/SoundEffects/" + TGUtil.GetSoundResource(skill.SkillTable.SoundEffects.Cast));
        TGSoundManager.Instance.PreLoadSound("Sound/SoundEffects/" + TGUtil.GetSoundResource(skill.SkillTable.SoundEffects.MeleeAttack.Swing));
        TGSoundManager.Instance.PreLoadSound("Sound/SoundEffects/" + TGUtil.GetSoundResource(skill.SkillTable.SoundEffects.MeleeAttack.Invoke));
        TGSoundManager.Instance.PreLoadSound("Sound/SoundEffects/" + TGUtil.GetSoundResource(skill.SkillTable.SoundEffects.RangeAttack.Shot));
        TGAddeffectsTable.AddEff addEff = TGAddeffectsTable.Instance.GetAddEff(skill.SkillTable.AddEffect.Type);
        if (addEff != null)
        {
            TGBattle.Instance.PreLoadContEffect(addEff.ContEffectsID);
        }
        TGBattle.Instance.PreLoadContEffect(skill.SkillTable.ContEffect.Index);
    }

    /// <summary>
    /// SUMMON switches HP, turn drain and destruction to the summon rules; NORMAL uses the standard
    /// rules.
    /// </summary>
    public enum CharacterTypeEnum
    {
        NORMAL,
        SUMMON
    }
}
