/*
 * Computes combat damage for one hit between two battle characters, plus a simpler attack value
 * for UI display, through a lazily created singleton behind static entry points. The battle path
 * starts from the caster's attack or the target's max HP. It then applies the multiply adjustment,
 * defense, a critical roll, an attribute-pair multiplier for friendly casters, a weighted random
 * multiplier and boss attribute resistance, and finally clamps and rounds. Results come back as
 * DamageInfo objects, which carry a running index and can be written to or read from JSON.
 */
using System;
using System.Linq;
using UnityEngine;

//! 대미지 계산기
public class TGDamageCalculator
{
    private static TGDamageCalculator _instance = null;

    public static bool ForcedCritical = false;
    public static bool ForcedMiss = false;

    private TGDamageCalculator()
    {
    }

    private static TGDamageCalculator Instance()
    {
        if (_instance == null)
        {
            _instance = new TGDamageCalculator();
        }
        return _instance;
    }

    /// <summary>
    /// Goes through _CalcDamageForUI, which uses only ATK and the multiply adjustment, so no
    /// defense, critical or random step is involved.
    /// </summary>
    public static float CalcDamageTestForUI(TGCharacterInfo CharacterInfo, TGSkillsTable.Skill SkillTable, bool IsSkill, TGEnums.IntensityAdjTypes adjType, float value)
    {
        float damage = TGDamageCalculator.Instance()._CalcDamageForUI(CharacterInfo, IsSkill, adjType, value, true);

        return damage;
    }

	public static DamageInfo CalcDamage(TGBattleCharacter caster, TGBattleCharacter target, TGEnums.StatTypes stat, TGEnums.IntensityAdjTypes adjType, float value, float CritBonus)
    {
		return TGDamageCalculator.Instance()._CalcDamage(caster, target, stat, adjType, value, CritBonus );
    }

    /// <summary>
    /// Probability is scaled to thousandths: prob 0.25 gives 250, which is true for 250 of the 1000
    /// possible rand values (0 to 999); 1.0 or more is always true.
    /// </summary>
    private bool randomTrigger(float prob)
    {
        int crit = Mathf.RoundToInt(prob * 1000);
        int rand = UnityEngine.Random.Range(0, 1000);
        if (rand < crit)
        {
            return true;
        }
        return false;
    }

    //------------------------------------------------

	private DamageInfo _CalcDamage(TGBattleCharacter caster, TGBattleCharacter target, TGEnums.StatTypes stat, TGEnums.IntensityAdjTypes adjType, float value, float InCritBonus)
    {
		DamageInfo damageInfo = new DamageInfo();

        float damage = 0.0f;

        // 스텟
        if (stat == TGEnums.StatTypes.ATK)
        {
            damage = caster.ATK;
        }
        else if(stat == TGEnums.StatTypes.HP)
        {
            // HP-based damage scales from the target's max HP; any other stat leaves damage at 0,
            // which the final clamp raises to 1.
            damage = target.MAXHP;
        }
        
        // 증감 
        if (adjType == TGEnums.IntensityAdjTypes.Multiply)
        {
            damage = damage * value;
        }

        if (stat == TGEnums.StatTypes.ATK)
        {
            // 방어
            float FinalDamageAdjRate = 0.0f;
            // Grades is indexed by Rarity - 1, so rarity must start at 1.
            float defcorrection = TGDefcorrectionTable.Instance.GetDefcorrection(target.Level).Grades[target.CharacterTable.Rarity - 1];
            float AvoidStatus = Mathf.Max(target.DEF - caster.DPEN, 0.0f);
            defcorrection = Mathf.Max(1.0f, defcorrection);
            // With DEF 100, DPEN 20 and correction 320: avoid is 80 and the rate is 1 - 80/400 =
            // 0.8; the clamp to 1 keeps the denominator nonzero.
            FinalDamageAdjRate = 1.0f - AvoidStatus / (AvoidStatus + defcorrection);
            damage *= FinalDamageAdjRate;
        }

        // 크리티컬
        float CCPer = caster.CRIT / 100.0f;// 치명타 확률
        // CRIT is a percentage and InCritBonus a fraction, so CRIT 15 with a bonus of 0.1 rolls at
        // 0.25.
        if(TGDamageCalculator.ForcedCritical || randomTrigger(CCPer + InCritBonus))
        {
            // CRITBonus is a percentage, so 150 multiplies damage by 1.5.
            damage *= caster.CRITBonus / 100.0f;// 치명타 증폭 배율
            damageInfo.damageType = TGDamageCalculator.DamageInfo.DamageType.CRITICAL;
        }

        // 시너지
        float IF_krLinkCritChange = 1.0f;
        if (caster.IsFriendly) // 아군 공격만 시너지 계산.
        {
            // Only the first pair whose attribute names match caster and target is applied.
            for ( int i = 0; i < TGBattleconstsTable.Instance.MainConsts.Synastry.Pairss.Count; i++)
            {
                if (caster.CharacterTable.Stats.ATTR.ToString() == TGBattleconstsTable.Instance.MainConsts.Synastry.Pairss[i].Caster &&
                    target.CharacterTable.Stats.ATTR.ToString() == TGBattleconstsTable.Instance.MainConsts.Synastry.Pairss[i].Target)
                {
                    IF_krLinkCritChange = TGBattleconstsTable.Instance.MainConsts.Synastry.Pairss[i].Multiply;
                    damage *= IF_krLinkCritChange;
                    break;
                }
            }
        }
        
        // 랜덤 데미지.
        float RND = UnityEngine.Random.Range(0, 100);
        float MaxProb = 0.0f;
        for (int i = 0; i < TGBattleconstsTable.Instance.MainConsts.DamageTable.Damages.Count; i++)
        {
            MaxProb += TGBattleconstsTable.Instance.MainConsts.DamageTable.Damages[i].Prob;
            if (RND <= (MaxProb * 100.0f))
            {
                float IF_krDamageChange = 1.0f;
                IF_krDamageChange = TGBattleconstsTable.Instance.MainConsts.DamageTable.Damages[i].Multiply;
                damage *= IF_krDamageChange;
                break;
            }
        }

        // 속성 보정이 있을경우
        if (target.BossAdj != null)
        {
            // Resistance is looked up by the caster's attribute enum value.
            float AttrResist = target.BossAdj.AttrResist.Values[(int)caster.CharacterTable.Stats.ATTR];
            damage *= AttrResist;
        }

        // 데미지 최소값 조절
        if (damage < 1.0f)
        {
            damage = 1.0f;
        }

		// Rounds up, so 12.2 becomes 13, and the clamp above keeps the result at least 1.
		damageInfo.damage = (Mathf.CeilToInt(damage));

		return damageInfo;
	}

    private float _CalcDamageForUI(TGCharacterInfo CharacterInfo, bool IsSkill, TGEnums.IntensityAdjTypes adjType, float value, bool isTest)
    {
        float damage = 0.0f;

        // 스텟
        damage = CharacterInfo.ATK;

        // 증감
        if (adjType == TGEnums.IntensityAdjTypes.Multiply)
        {
            damage *= value;
        }

        // 데미지 최소값 조절
        if (damage <= 0.0f)
        {
            damage = 1.0f;
        }

        return damage;
    }

    //------------------------------------------------
    public class DamageInfo
    {
        // For Encode/Decode
        public static int DamageInfoIncrease = 0;

        /// <summary>
        /// Each new hit takes the next value of the shared static counter, starting at 1.
        /// </summary>
        public DamageInfo()
        {
            DamageInfoIncrease++;
            this.DamageIndex = DamageInfoIncrease;
        }

        /// <summary>
        /// Expects the inner object written by GetEncodeData and keeps its stored index without
        /// touching the counter.
        /// </summary>
        public DamageInfo(LitJson.JsonData jsonData)
        {
            this.DamageIndex = (int)jsonData["damageIndex"];
            this.damageType = (TGDamageCalculator.DamageInfo.DamageType)(int)jsonData["damageType"];
            this.damage = (int)jsonData["damage"];
        }

        /// <summary>
        /// EffectTable and ComboBonus are not written, so they come back as their defaults after
        /// decoding.
        /// </summary>
        public void GetEncodeData(ref LitJson.JsonWriter json)
        {
            json.WritePropertyName("DamageInfo");
            json.WriteObjectStart();

            json.WritePropertyName("damageIndex");
            json.Write(this.DamageIndex);

            json.WritePropertyName("damageType");
            json.Write((int)this.damageType);

            json.WritePropertyName("damage");
            json.Write(this.damage);

            json.WriteObjectEnd();
        }

        public enum DamageType
        {
            NORMAL,
            CRITICAL,
            EVASION,
            HEAL,
            INVINCIBLE
        }

        public int DamageIndex;
        public DamageType damageType;
        public TGConteffectsTable.ContEff EffectTable = null;//!< 참조용
        public float ComboBonus = 1.0f;
        public int damage;
    }
}
