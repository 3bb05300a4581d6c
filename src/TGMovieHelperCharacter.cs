/*
 * A battle character that also runs in edit mode. It builds its sprite and skills from the table
 * row for SelectedCharacter, and in play mode registers itself in an ally corps or the enemy map
 * at the slot given by SlotPosVec2. It never loses HP or dies, draws no damage or heal numbers,
 * and PlaySkill lets a caller run any of its skills at a chosen level through
 * TGBattle.Instance.SkillProcedure.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class TGMovieHelperCharacter : TGBattleCharacter
{
    public Vector2 SlotPosVec2;
    public bool IsFriendlySkillEdit = false;
    [HideInInspector]
    public int SelectedCharacter = -1;
    public int MovieCorpsNum = 0;

    public override TGCharacterInfo CharacterInfo
    {
        get
        {
            // Only the table index and EXP come from this character; every other stat is passed as
            // zero.
            return new TGCharacterInfo(this.CharacterTable.Index,
                                       this.EXP,
                                       0,
                                       0,
                                       0,
                                       0,
                                       0,
                                       0,
                                       0,
                                       null,true);
        }
    }




    

    public override void Awake()
    {
        // The corps number is copied from the inspector field before Start runs.
        CorpsNum = MovieCorpsNum;
    }

    public override IEnumerator Start()
    {

        // This inspector flag decides below whether the character joins an ally corps or the enemy
        // map.
        IsFriendly = IsFriendlySkillEdit;
        ResetCharacter();
        if (CharacterTable != null)
        {
            if (Application.isPlaying)
            {
                // Base setup runs one frame after Start, and slot registration runs only after
                // base setup completes.
                yield return TGUtil.WaitForEndOfFrame;
                yield return StartCoroutine(base.Start());

                if (IsFriendly == true)
                {

                    // The ally list is padded with empty corps maps until CorpsNum is a valid
                    // index; with one corps and CorpsNum 2, two maps are added.
                    while (TGBattle.Instance.m_allies.Count <= CorpsNum)
                    {
                        TGBattle.Instance.m_allies.Add(new Dictionary<TGSlotPosition, TGBattleCharacter>());
                    }

                    // Slot coordinates are truncated from the vector, so (1.7, 2.2) becomes (1,
                    // 2).
                    _SlotPosition = new TGSlotPosition((int)SlotPosVec2.x, (int)SlotPosVec2.y);
                    // Dictionary.Add throws if that slot is already taken in the corps, so two
                    // characters with the same slot cannot share one.
                    TGBattle.Instance.m_allies[CorpsNum].Add(_SlotPosition, this);
                    this.transform.localPosition = TGBattleSlotManager.Instance.GetSlotPos(_SlotPosition);

                    TGBattleSlotManager.Instance.SetLinkedCharacter(_SlotPosition, this);
                }
                else
                {
                    _SlotPosition = new TGSlotPosition((int)SlotPosVec2.x, (int)SlotPosVec2.y);
                    TGBattle.Instance.m_enemies.Add(_SlotPosition, this);
                    this.transform.localPosition = TGBattleSlotManager.Instance.GetSlotPos(_SlotPosition);
                    TGBattleSlotManager.Instance.SetLinkedCharacter(_SlotPosition, this);
                }
            }
        }
    }


    public void ResetCharacter()
    {

        // In edit mode all child objects are destroyed and CharResource is dropped before
        // rebuilding. Children are gathered into a list first, because DestroyImmediate inside the
        // child loop would change childCount and shift indices.
        if (Application.isPlaying == false)
        {
            List<GameObject> deleteObject = new List<GameObject>();
            CharResource = null;

            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                deleteObject.Add(child.gameObject);
            }

            for (int i = 0; i < deleteObject.Count; i++)
            {
                if (Application.isPlaying)
                    Destroy(deleteObject[i]);
                else
                    DestroyImmediate(deleteObject[i]);
            }

        }



        // If this lookup gives null, the character gets no sprite or skills, and Start then skips
        // slot registration.
        CharacterTable = TGCharsTable.Instance.GetCharacter(SelectedCharacter);

        if (CharacterTable != null)
        {
            // Any resource still held, which play mode does not clear above, is destroyed before a
            // new sprite is created.
            if (this.CharResource != null)
            {
                this.CharResource.DestroyResource();
                this.CharResource = null;
            }

            CreateSprite(true);
            UpdateSprite();
            CreateSkills();
        }

    }
    public override string GetIdleName()
    {
        // With no effect manager, the plain "idle" name is used.
        if (TGContinousEffectManager.Instance == null)
            return "idle";

        List<TGContinousEffect> effects = TGContinousEffectManager.Instance.GetEffectList(this);

        // The first continuous effect with a non-empty IdleAni wins; otherwise "battle_idle" is
        // used when the resource has it.
        for (int i = 0; i < effects.Count; i++)
        {
            if (effects[i].EffectTable.IdleAni != string.Empty)
            {
                return effects[i].EffectTable.IdleAni;
            }
        }

        if (CharResource.HasAnimation("battle_idle"))
        {
            return "battle_idle";
        }

        return "idle";

    }
    public override void SetHP(int HP,
                                      TGBattleCharacter caster = null, TGSkillBase InRelSkill = null,
                                      bool InIsHeal = false, bool InIsCritical = false,
                                      int InAbsorb = 0,
                                      bool InNeedDamageEffect = false, int InEffectIndex = -1,
                                      int InSoundEffect = -1, int InContEffectIndex = -1
                                      , bool needSendSync = true, int CasterCorpsNum = -1)
    {
        // Every damage or heal call refills HP to 10000 and ignores all of its arguments.
        m_HP = 10000;
        ReservedHP = 10000;
    }

    public override bool IsDeath()
    {
        return false;
    }

    public void PlaySkill(int index, int level)
    {
        if (!UnityEngine.Application.isPlaying) return;
        // Stopping by name first leaves at most one name-started PlaySkillRoutine running.
        StopCoroutine("PlaySkillRoutine");
        // Index and level are packed into one int because the string form of StartCoroutine passes
        // a single argument; index 2 and level 3 give (2 << 16) | 3 = 131075, so the level must
        // fit in 16 bits.
        StartCoroutine("PlaySkillRoutine", (index << 16 | level));
    }

    public System.Collections.IEnumerator PlaySkillRoutine(int indexAndLv)
    {
        // Unpacking 131075 gives 131075 >> 16 = 2 for the index and 131075 & 0xFFFF = 3 for the
        // level.
        int index = indexAndLv >> 16;
        int level = indexAndLv & 0x0000FFFF;

        // Any index of 10 or more selects the ultimate skill; a lower index uses the normal skill
        // at that position if it exists.
        if (index >= 10)
        {
            TGSkillBase OriSkill = UltiSkill;

            // The skill is created from the table entry at the base skill's index plus level,
            // keeping the original animation name; a base of 5000 at level 3 uses entry 5003.
            CurrentSkill = TGSkillFactory.Instance.CreateSkill(OriSkill.SkillTable.Index + level, OriSkill.AnimationName, this);
            CurrentSkill.IsUltiSkill = true;
        }
        else if (Skills.Count > index)
        {
            TGSkillBase OriSkill = Skills[index];
            CurrentSkill = TGSkillFactory.Instance.CreateSkill(OriSkill.SkillTable.Index + level, OriSkill.AnimationName, this);
        }

        // When neither branch runs, CurrentSkill keeps its earlier value, and the routine stops
        // only if that value is null.
        if (CurrentSkill == null) yield break;
        // Auto-targeting is started without waiting, while the skill procedure itself is awaited.
        StartCoroutine(CurrentSkill.AutoTarget());

        yield return StartCoroutine(TGBattle.Instance.SkillProcedure(CurrentSkill, 0));
    }
    public override void CreateHealNumEffect(int AddHP)
    {

    }
    public override void CreateDamageNumEffect(TGDamageCalculator.DamageInfo damageInfo, TGEnums.AttrTypes Attr, int InAbsorb)
    {

    }
    public override bool NeedLoadAllCharResource()
    {
        return true;
    }
}
