/*
 * Loads the skill table from XML text assets into Skill objects and serves them by their Index.
 * PopulateDataTable clears m_Skills and feeds the base asset, then each numbered follow-on asset,
 * to LoadAsset. LoadAsset walks every Skill element, turns child elements into fields and nested
 * blocks, converts enum names with the private string-to-enum helpers and parses floats
 * culture-invariantly, and appends one Skill per element. ResetDictionary then rebuilds
 * m_SkillsDict from m_Skills. GetSkill and Skills read only that dictionary, so lookups see newly
 * loaded data only after ResetDictionary has run. The constructor publishes the newest instance
 * through the static Instance property.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;
using System.Globalization;

/// <summary>
/// Shared state is m_Skills, which keeps every loaded skill in load order across all assets and may
/// hold repeated indices, and m_SkillsDict, which keeps one skill per distinct Index.
/// </summary>
public class TGSkillsTable : TGTableBase {

	/// <summary>
	/// Holds whichever table was constructed last. It is null until the first constructor runs, so
	/// Instance returns null before that.
	/// </summary>
	private static TGSkillsTable _instance = null;
	// raw data from ListExcel
	public List<Skill> m_Skills = new List<Skill>();
	// Discretionary data for HashTable
	private Dictionary<int, Skill> m_SkillsDict = new Dictionary<int, Skill>();

	public TGSkillsTable()
	{
		// Each new table overwrites the static reference, so constructing a second TGSkillsTable
		// points Instance at it, while the first table keeps its own list and dictionary.
		_instance = this;
	}

	public static TGSkillsTable Instance
	{
		get
		{ 
			return _instance;
		}
	}

	/// <summary>
	/// Maps the AddEffect Target text by exact, case-sensitive comparison. Any other text,
	/// including empty text or other casing such as "self", yields Self. Every converter below
	/// follows the same pattern: the first match wins, and unrecognised text falls through to the
	/// default on the last line.
	/// </summary>
	private TGEnums.AddEffectTarget GetAddEffectTarget(string typeString)
	{
		if(typeString.Equals("Self")) { return  TGEnums.AddEffectTarget.Self; }
		if(typeString.Equals("Target")) { return  TGEnums.AddEffectTarget.Target; }
		if(typeString.Equals("AllyEntireness")) { return  TGEnums.AddEffectTarget.AllyEntireness; }
		if(typeString.Equals("FoeEntireness")) { return  TGEnums.AddEffectTarget.FoeEntireness; }
		return TGEnums.AddEffectTarget.Self;
	}

	/// <summary>
	/// Both "NA" and any unrecognised text return NA, so after loading a misspelt ApplyType cannot
	/// be told apart from an explicit NA.
	/// </summary>
	private TGEnums.SkillApplyTypes GetSkillApplyTypes(string typeString)
	{
		if(typeString.Equals("NA")) { return  TGEnums.SkillApplyTypes.NA; }
		if(typeString.Equals("Attack")) { return  TGEnums.SkillApplyTypes.Attack; }
		if(typeString.Equals("Heal")) { return  TGEnums.SkillApplyTypes.Heal; }
		if(typeString.Equals("Rebirth")) { return  TGEnums.SkillApplyTypes.Rebirth; }
		return TGEnums.SkillApplyTypes.NA;
	}

	/// <summary>
	/// Only the two exact spellings are recognised; anything else, such as "passive" in lower case,
	/// is read as Active.
	/// </summary>
	private TGEnums.SkillCastTypes GetSkillCastTypes(string typeString)
	{
		if(typeString.Equals("Active")) { return  TGEnums.SkillCastTypes.Active; }
		if(typeString.Equals("Passive")) { return  TGEnums.SkillCastTypes.Passive; }
		return TGEnums.SkillCastTypes.Active;
	}

	/// <summary>
	/// Used for Intensity/AdjType; text other than "Abs" or "Multiply" becomes Abs.
	/// </summary>
	private TGEnums.IntensityAdjTypes GetIntensityAdjTypes(string typeString)
	{
		if(typeString.Equals("Abs")) { return  TGEnums.IntensityAdjTypes.Abs; }
		if(typeString.Equals("Multiply")) { return  TGEnums.IntensityAdjTypes.Multiply; }
		return TGEnums.IntensityAdjTypes.Abs;
	}

	/// <summary>
	/// Used for Intensity/HealType; text other than "Stat" or "Ratio" becomes Stat.
	/// </summary>
	private TGEnums.HealAddTypes GetHealAddTypes(string typeString)
	{
		if(typeString.Equals("Stat")) { return  TGEnums.HealAddTypes.Stat; }
		if(typeString.Equals("Ratio")) { return  TGEnums.HealAddTypes.Ratio; }
		return TGEnums.HealAddTypes.Stat;
	}

	/// <summary>
	/// Used for Intensity/Stat. Matching is on the whole string, so "Crit" or "CRITBONUS" do not
	/// match CRIT or CRITBonus and fall through to NA.
	/// </summary>
	private TGEnums.StatTypes GetStatTypes(string typeString)
	{
		if(typeString.Equals("NA")) { return  TGEnums.StatTypes.NA; }
		if(typeString.Equals("HP")) { return  TGEnums.StatTypes.HP; }
		if(typeString.Equals("ATK")) { return  TGEnums.StatTypes.ATK; }
		if(typeString.Equals("DEF")) { return  TGEnums.StatTypes.DEF; }
		if(typeString.Equals("DPEN")) { return  TGEnums.StatTypes.DPEN; }
		if(typeString.Equals("ACT")) { return  TGEnums.StatTypes.ACT; }
		if(typeString.Equals("DAA")) { return  TGEnums.StatTypes.DAA; }
		if(typeString.Equals("DAR")) { return  TGEnums.StatTypes.DAR; }
		if(typeString.Equals("CRIT")) { return  TGEnums.StatTypes.CRIT; }
		if(typeString.Equals("CRITBonus")) { return  TGEnums.StatTypes.CRITBonus; }
		if(typeString.Equals("Gold")) { return  TGEnums.StatTypes.Gold; }
		if(typeString.Equals("Drop")) { return  TGEnums.StatTypes.Drop; }
		if(typeString.Equals("End")) { return  TGEnums.StatTypes.End; }
		return TGEnums.StatTypes.NA;
	}

	/// <summary>
	/// Used for LinkEffect/Condition. Each listed name maps to the enum member with the same
	/// spelling, and any other text returns None, the same value as an explicit "None".
	/// </summary>
	private TGEnums.ConteffCategory GetConteffCategory(string typeString)
	{
		if(typeString.Equals("None")) { return  TGEnums.ConteffCategory.None; }
		if(typeString.Equals("Weak")) { return  TGEnums.ConteffCategory.Weak; }
		if(typeString.Equals("Slow")) { return  TGEnums.ConteffCategory.Slow; }
		if(typeString.Equals("Dot")) { return  TGEnums.ConteffCategory.Dot; }
		if(typeString.Equals("Bind")) { return  TGEnums.ConteffCategory.Bind; }
		if(typeString.Equals("AttackAura")) { return  TGEnums.ConteffCategory.AttackAura; }
		if(typeString.Equals("DefenceAura")) { return  TGEnums.ConteffCategory.DefenceAura; }
		if(typeString.Equals("ActAura")) { return  TGEnums.ConteffCategory.ActAura; }
		if(typeString.Equals("VitalRoar")) { return  TGEnums.ConteffCategory.VitalRoar; }
		if(typeString.Equals("ArmorShield")) { return  TGEnums.ConteffCategory.ArmorShield; }
		if(typeString.Equals("Taunt")) { return  TGEnums.ConteffCategory.Taunt; }
		if(typeString.Equals("CriticalAura")) { return  TGEnums.ConteffCategory.CriticalAura; }
		if(typeString.Equals("Frozen")) { return  TGEnums.ConteffCategory.Frozen; }
		if(typeString.Equals("AttackDecrease")) { return  TGEnums.ConteffCategory.AttackDecrease; }
		if(typeString.Equals("DefenceDecrease")) { return  TGEnums.ConteffCategory.DefenceDecrease; }
		if(typeString.Equals("Curse")) { return  TGEnums.ConteffCategory.Curse; }
		if(typeString.Equals("Frostbite")) { return  TGEnums.ConteffCategory.Frostbite; }
		if(typeString.Equals("Blooding")) { return  TGEnums.ConteffCategory.Blooding; }
		if(typeString.Equals("Burn")) { return  TGEnums.ConteffCategory.Burn; }
		if(typeString.Equals("Poison")) { return  TGEnums.ConteffCategory.Poison; }
		if(typeString.Equals("MassPoison")) { return  TGEnums.ConteffCategory.MassPoison; }
		if(typeString.Equals("Ignition")) { return  TGEnums.ConteffCategory.Ignition; }
		if(typeString.Equals("DotHeal")) { return  TGEnums.ConteffCategory.DotHeal; }
		if(typeString.Equals("Fear")) { return  TGEnums.ConteffCategory.Fear; }
		if(typeString.Equals("Sleep")) { return  TGEnums.ConteffCategory.Sleep; }
		if(typeString.Equals("Stun")) { return  TGEnums.ConteffCategory.Stun; }
		if(typeString.Equals("Immune")) { return  TGEnums.ConteffCategory.Immune; }
		if(typeString.Equals("AllImmune")) { return  TGEnums.ConteffCategory.AllImmune; }
		if(typeString.Equals("Morph")) { return  TGEnums.ConteffCategory.Morph; }
		if(typeString.Equals("Darkness")) { return  TGEnums.ConteffCategory.Darkness; }
		if(typeString.Equals("Lightning")) { return  TGEnums.ConteffCategory.Lightning; }
		if(typeString.Equals("Chaos")) { return  TGEnums.ConteffCategory.Chaos; }
		if(typeString.Equals("Charmed")) { return  TGEnums.ConteffCategory.Charmed; }
		if(typeString.Equals("Bless")) { return  TGEnums.ConteffCategory.Bless; }
		if(typeString.Equals("Silence")) { return  TGEnums.ConteffCategory.Silence; }
		if(typeString.Equals("ItemATK")) { return  TGEnums.ConteffCategory.ItemATK; }
		if(typeString.Equals("ItemDEF")) { return  TGEnums.ConteffCategory.ItemDEF; }
		if(typeString.Equals("ItemHP")) { return  TGEnums.ConteffCategory.ItemHP; }
		if(typeString.Equals("ItemACT")) { return  TGEnums.ConteffCategory.ItemACT; }
		if(typeString.Equals("Skill")) { return  TGEnums.ConteffCategory.Skill; }
		if(typeString.Equals("Vampiric")) { return  TGEnums.ConteffCategory.Vampiric; }
		return TGEnums.ConteffCategory.None;
	}

	/// <summary>
	/// Used for LinkEffect/Type; unrecognised text becomes NA.
	/// </summary>
	private TGEnums.LinkEffectType GetLinkEffectType(string typeString)
	{
		if(typeString.Equals("NA")) { return  TGEnums.LinkEffectType.NA; }
		if(typeString.Equals("Transition")) { return  TGEnums.LinkEffectType.Transition; }
		if(typeString.Equals("PowerUp")) { return  TGEnums.LinkEffectType.PowerUp; }
		if(typeString.Equals("Add")) { return  TGEnums.LinkEffectType.Add; }
		return TGEnums.LinkEffectType.NA;
	}

	/// <summary>
	/// Used for Properties/RangeAttack/FlyingType; unrecognised text becomes Instant.
	/// </summary>
	private TGEnums.RangeAttackFlyingTypes GetRangeAttackFlyingTypes(string typeString)
	{
		if(typeString.Equals("Instant")) { return  TGEnums.RangeAttackFlyingTypes.Instant; }
		if(typeString.Equals("Parabola")) { return  TGEnums.RangeAttackFlyingTypes.Parabola; }
		if(typeString.Equals("Straight")) { return  TGEnums.RangeAttackFlyingTypes.Straight; }
		if(typeString.Equals("Free")) { return  TGEnums.RangeAttackFlyingTypes.Free; }
		if(typeString.Equals("Ground")) { return  TGEnums.RangeAttackFlyingTypes.Ground; }
		return TGEnums.RangeAttackFlyingTypes.Instant;
	}

	/// <summary>
	/// Used for the top-level RangeType element; unrecognised text becomes Normal.
	/// </summary>
	private TGEnums.SkillApplyRanges GetSkillApplyRanges(string typeString)
	{
		if(typeString.Equals("Normal")) { return  TGEnums.SkillApplyRanges.Normal; }
		if(typeString.Equals("Splash")) { return  TGEnums.SkillApplyRanges.Splash; }
		if(typeString.Equals("BothSide")) { return  TGEnums.SkillApplyRanges.BothSide; }
		if(typeString.Equals("ShockWave")) { return  TGEnums.SkillApplyRanges.ShockWave; }
		return TGEnums.SkillApplyRanges.Normal;
	}

	/// <summary>
	/// Used for the top-level SkillType element; unrecognised text becomes MeleeAttack.
	/// </summary>
	private TGEnums.SkillTypes GetSkillTypes(string typeString)
	{
		if(typeString.Equals("MeleeAttack")) { return  TGEnums.SkillTypes.MeleeAttack; }
		if(typeString.Equals("RangeAttack")) { return  TGEnums.SkillTypes.RangeAttack; }
		if(typeString.Equals("Cast")) { return  TGEnums.SkillTypes.Cast; }
		if(typeString.Equals("ShadowStrike")) { return  TGEnums.SkillTypes.ShadowStrike; }
		return TGEnums.SkillTypes.MeleeAttack;
	}

	/// <summary>
	/// Used for Targetting/Faction; unrecognised text becomes Ally.
	/// </summary>
	private TGEnums.TargettingFactions GetTargettingFactions(string typeString)
	{
		if(typeString.Equals("Ally")) { return  TGEnums.TargettingFactions.Ally; }
		if(typeString.Equals("Foe")) { return  TGEnums.TargettingFactions.Foe; }
		return TGEnums.TargettingFactions.Ally;
	}

	/// <summary>
	/// Used for Targetting/Target; unrecognised text becomes Slot.
	/// </summary>
	private TGEnums.TargettingDests GetTargettingDests(string typeString)
	{
		if(typeString.Equals("Slot")) { return  TGEnums.TargettingDests.Slot; }
		if(typeString.Equals("Char")) { return  TGEnums.TargettingDests.Char; }
		if(typeString.Equals("Tomb")) { return  TGEnums.TargettingDests.Tomb; }
		return TGEnums.TargettingDests.Slot;
	}

	/// <summary>
	/// Used for Targetting/Type. "Self" here maps to TargettingApplyTypes.Self, a different enum
	/// from the AddEffectTarget.Self used by the AddEffect block. Unrecognised text becomes Norm.
	/// </summary>
	private TGEnums.TargettingApplyTypes GetTargettingApplyTypes(string typeString)
	{
		if(typeString.Equals("Norm")) { return  TGEnums.TargettingApplyTypes.Norm; }
		if(typeString.Equals("Self")) { return  TGEnums.TargettingApplyTypes.Self; }
		if(typeString.Equals("NormAndSelf")) { return  TGEnums.TargettingApplyTypes.NormAndSelf; }
		if(typeString.Equals("Entireness")) { return  TGEnums.TargettingApplyTypes.Entireness; }
		if(typeString.Equals("Row")) { return  TGEnums.TargettingApplyTypes.Row; }
		if(typeString.Equals("Column")) { return  TGEnums.TargettingApplyTypes.Column; }
		if(typeString.Equals("Cross")) { return  TGEnums.TargettingApplyTypes.Cross; }
		if(typeString.Equals("RaidEntireness")) { return  TGEnums.TargettingApplyTypes.RaidEntireness; }
		return TGEnums.TargettingApplyTypes.Norm;
	}

	// 해시테이블 Getter
	public Dictionary<int, Skill> Skills { get { return m_SkillsDict; } }

	// 인덱스로 검색
	public Skill GetSkill(int Index) {
		// Looks up only m_SkillsDict, never m_Skills, so a skill loaded by PopulateDataTable
		// cannot be found until ResetDictionary has rebuilt the dictionary. A missing Index
		// returns null, which callers must check. The Skills property above hands out this same
		// dictionary object.
		Skill data = null;
		if(!m_SkillsDict.TryGetValue(Index ,out data)) {
			return null;
		}
		return data;
	}
	
	// 해시테이블 재설정
	public override void ResetDictionary() {

		// 해시테이블 재설정
		m_SkillsDict.Clear();
		// Walks m_Skills in load order. When two skills share an Index, the first one added stays
		// and the later one is skipped without error. Example: if Table/skills and Table/skills_1
		// both define Index 1001, the entry from Table/skills is kept. Skills without an Index
		// attribute all carry -1, so only the first of them is reachable under key -1.
		foreach (Skill data in m_Skills) {
			if(m_SkillsDict.ContainsKey(data.Index)) {
				continue;
			}
			m_SkillsDict.Add(data.Index, data);
		}
	}
	
	// 테이블 생성
	public override void PopulateDataTable() {

		// 데이타 초기화
		m_Skills.Clear();
		// 기본 리소스 읽기
		UnityEngine.Object xmlObject = TGLoader.Load("Table/skills","txt");
		// A missing base asset does not stop loading; the numbered assets below are still probed.
		if(xmlObject != null) {
			LoadAsset(xmlObject as TextAsset);
		}
		// 추가 데이타 리소스 읽기
		int i = 1;
		// Probes Table/skills_1, Table/skills_2 and so on in order, and stops at the first number
		// TGLoader cannot load, so the numbering must be contiguous. With skills_1 and skills_3
		// present but skills_2 absent, skills_3 is never read. Each asset appends to m_Skills, so
		// later assets add entries alongside earlier ones rather than replacing them.
		do {
			xmlObject = TGLoader.Load("Table/skills"+"_"+i,"txt");
			// The break is the loop's only exit.
			if(xmlObject == null) break;
			LoadAsset(xmlObject as TextAsset);
			i++;
		}while(true);
	}

	// 리소스 읽어오기
	void LoadAsset(TextAsset xmlTextAsset) {
		
		// XML을 읽어서
		XmlDocument xDoc = TGXmlReader.loadXml(xmlTextAsset);

		// 읽어온 XML을 데이타 리스트에다가 연결시킨다.
		foreach (XmlNode items in xDoc.DocumentElement.ChildNodes) {

			// Only direct children of the root element named exactly "Skill" produce entries.
			// Other elements, comments and Skill elements nested deeper are skipped. Each matching
			// element adds one new Skill to m_Skills, even when it has no Index attribute.
			if(items.Name.Equals("Skill")) {
				Skill script = new Skill();

				// An absent Index attribute leaves the field at its initializer value of -1. When
				// the attribute is present, int.TryParse overwrites it, and text that is not a
				// whole number, such as "12a" or "3.0", ends as 0 because TryParse writes 0 on
				// failure. The same holds for every int.TryParse field below: a malformed number
				// reads as 0, while an absent element keeps -1.
				if(items.Attributes["Index"] != null) {
					script.Index = -1; int.TryParse(items.Attributes["Index"].Value != null? items.Attributes["Index"].Value : "-1" , out script.Index) ;
				}
				// Name and NameSID keep the attribute text unchanged; absent attributes leave them
				// as empty strings.
				if(items.Attributes["Name"] != null) {
					script.Name = items.Attributes["Name"].Value ;
				}
				if(items.Attributes["NameSID"] != null) {
					script.NameSID = items.Attributes["NameSID"].Value ;
				}

				// 테이블 import 처리
				foreach (XmlNode sicon in items.ChildNodes) {
					// Child elements are matched by exact, case-sensitive name in independent if
					// statements, and unknown names are ignored. If an element appears twice, the
					// later one overwrites the earlier. For nested blocks such as AddEffect, a
					// fresh object is built each time, so a second block replaces the whole first
					// block and any field it omits returns to its default.
					if(sicon.Name.Equals("AddEffect")) {
						Skill.sAddEffect data = new Skill.sAddEffect();
						foreach (XmlNode lv1 in sicon.ChildNodes) {
							if(lv1.Name.Equals("Target")) {
								data.Target = GetAddEffectTarget(lv1.InnerText);
							}else if(lv1.Name.Equals("Type")) {
								// Type is kept as a plain integer here and is not mapped through
								// an enum.
								data.Type = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.Type) ;
							}else if(lv1.Name.Equals("prob")) {
								// Floats are parsed with NumberStyles.Float and the invariant
								// culture, so "0.25" reads as 0.25 on any device locale. A comma
								// decimal such as "0,25", or a thousands separator, fails and
								// leaves 0. This holds for every float field in the loader.
								data.prob = 0f; float.TryParse(lv1.InnerText != null? lv1.InnerText : "0" , NumberStyles.Float, CultureInfo.InvariantCulture, out data.prob) ;
							}
						}
						script.AddEffect = data;
					}
					if(sicon.Name.Equals("ApplyType")) {
						script.ApplyType = GetSkillApplyTypes(sicon.InnerText);
					}
					if(sicon.Name.Equals("ApplyingAni")) {
						script.ApplyingAni = sicon.InnerText;
					}
					if(sicon.Name.Equals("BaseSkillid")) {
						script.BaseSkillid = -1; int.TryParse(sicon.InnerText != null? sicon.InnerText : "-1" , out script.BaseSkillid) ;
					}
					if(sicon.Name.Equals("CameraEffects")) {
						// DecreaseFactor is parsed as an integer while ShakeAmount and
						// ShakeDurationTime are floats, so "0.5" in DecreaseFactor loads as 0 but
						// in ShakeAmount loads as 0.5.
						Skill.sCameraEffects data = new Skill.sCameraEffects();
						foreach (XmlNode lv1 in sicon.ChildNodes) {
							if(lv1.Name.Equals("DecreaseFactor")) {
								data.DecreaseFactor = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.DecreaseFactor) ;
							}else if(lv1.Name.Equals("ShakeAmount")) {
								data.ShakeAmount = 0f; float.TryParse(lv1.InnerText != null? lv1.InnerText : "0" , NumberStyles.Float, CultureInfo.InvariantCulture, out data.ShakeAmount) ;
							}else if(lv1.Name.Equals("ShakeDurationTime")) {
								data.ShakeDurationTime = 0f; float.TryParse(lv1.InnerText != null? lv1.InnerText : "0" , NumberStyles.Float, CultureInfo.InvariantCulture, out data.ShakeDurationTime) ;
							}
						}
						script.CameraEffects = data;
					}
					if(sicon.Name.Equals("CastType")) {
						script.CastType = GetSkillCastTypes(sicon.InnerText);
					}
					if(sicon.Name.Equals("ConsumeUltiPoint")) {
						script.ConsumeUltiPoint = -1; int.TryParse(sicon.InnerText != null? sicon.InnerText : "-1" , out script.ConsumeUltiPoint) ;
					}
					if(sicon.Name.Equals("ContEffect")) {
						// In this block prob is a float, so "0.3" loads as 0.3.
						Skill.sContEffect data = new Skill.sContEffect();
						foreach (XmlNode lv1 in sicon.ChildNodes) {
							if(lv1.Name.Equals("Index")) {
								data.Index = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.Index) ;
							}else if(lv1.Name.Equals("prob")) {
								data.prob = 0f; float.TryParse(lv1.InnerText != null? lv1.InnerText : "0" , NumberStyles.Float, CultureInfo.InvariantCulture, out data.prob) ;
							}
						}
						script.ContEffect = data;
					}
					if(sicon.Name.Equals("ContEffect_Advanced")) {
						// Unlike ContEffect, the prob in this block is an integer: "50" loads as
						// 50, but "0.5" fails int.TryParse and loads as 0. A value therefore
						// cannot be copied between the two blocks without matching each block's
						// scale.
						Skill.sContEffect_Advanced data = new Skill.sContEffect_Advanced();
						foreach (XmlNode lv1 in sicon.ChildNodes) {
							if(lv1.Name.Equals("Index")) {
								data.Index = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.Index) ;
							}else if(lv1.Name.Equals("prob")) {
								data.prob = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.prob) ;
							}
						}
						script.ContEffect_Advanced = data;
					}
					if(sicon.Name.Equals("CritBonus")) {
						script.CritBonus = 0f; float.TryParse(sicon.InnerText != null? sicon.InnerText : "0" , NumberStyles.Float, CultureInfo.InvariantCulture, out script.CritBonus) ;
					}
					if(sicon.Name.Equals("Desc")) {
						// Desc, EffectDesc, ApplyingAni and Tend store the element's InnerText
						// verbatim, without trimming. InnerText joins the text of all descendant
						// nodes, so markup nested inside one of these elements contributes its
						// text as well.
						script.Desc = sicon.InnerText;
					}
					if(sicon.Name.Equals("EffectDesc")) {
						script.EffectDesc = sicon.InnerText;
					}
					if(sicon.Name.Equals("Effects")) {
						// Effects is parsed two levels deep. Cast, MeleeAttack, RangeAttack and
						// ShadowStrike each get their own object built from grandchild elements,
						// while the other children are plain integers. Cast and RangeAttack both
						// have a child named CenterTargetBeforeFly, but each is read only inside
						// its own parent, so the two values land in different objects.
						Skill.sEffects data = new Skill.sEffects();
						foreach (XmlNode lv1 in sicon.ChildNodes) {
							if(lv1.Name.Equals("BaseCritical")) {
								data.BaseCritical = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.BaseCritical) ;
							}else if(lv1.Name.Equals("BaseHit")) {
								data.BaseHit = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.BaseHit) ;
							}else if(lv1.Name.Equals("Cast")) {
								// The default sCast is replaced as soon as a Cast element appears,
								// even one with no recognised children, which leaves all of its
								// fields at -1.
								Skill.sEffects.sCast ilv2 = new Skill.sEffects.sCast();
								foreach (XmlNode lv2 in lv1.ChildNodes) {
									if(lv2.Name.Equals("CenterTargetAfterInvoke")) {
										ilv2.CenterTargetAfterInvoke = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.CenterTargetAfterInvoke) ;
									}else if(lv2.Name.Equals("CenterTargetBeforeFly")) {
										ilv2.CenterTargetBeforeFly = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.CenterTargetBeforeFly) ;
									}else if(lv2.Name.Equals("CenterTargetStartSkill")) {
										ilv2.CenterTargetStartSkill = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.CenterTargetStartSkill) ;
									}else if(lv2.Name.Equals("EachTargetAfterInvoke")) {
										ilv2.EachTargetAfterInvoke = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.EachTargetAfterInvoke) ;
									}else if(lv2.Name.Equals("EachTargetBeforeFly")) {
										ilv2.EachTargetBeforeFly = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.EachTargetBeforeFly) ;
									}
								}
								data.Cast = ilv2;
							}else if(lv1.Name.Equals("Caster")) {
								data.Caster = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.Caster) ;
							}else if(lv1.Name.Equals("CasterCenter")) {
								data.CasterCenter = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.CasterCenter) ;
							}else if(lv1.Name.Equals("CasterPerHit")) {
								data.CasterPerHit = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.CasterPerHit) ;
							}else if(lv1.Name.Equals("Critical")) {
								data.Critical = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.Critical) ;
							}else if(lv1.Name.Equals("Hit")) {
								data.Hit = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.Hit) ;
							}else if(lv1.Name.Equals("MeleeAttack")) {
								Skill.sEffects.sMeleeAttack ilv2 = new Skill.sEffects.sMeleeAttack();
								foreach (XmlNode lv2 in lv1.ChildNodes) {
									if(lv2.Name.Equals("Impact")) {
										ilv2.Impact = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.Impact) ;
									}else if(lv2.Name.Equals("Swing")) {
										ilv2.Swing = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.Swing) ;
									}
								}
								data.MeleeAttack = ilv2;
							}else if(lv1.Name.Equals("RangeAttack")) {
								Skill.sEffects.sRangeAttack ilv2 = new Skill.sEffects.sRangeAttack();
								foreach (XmlNode lv2 in lv1.ChildNodes) {
									if(lv2.Name.Equals("BaseProjectile")) {
										ilv2.BaseProjectile = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.BaseProjectile) ;
									}else if(lv2.Name.Equals("CenterTargetBeforeFly")) {
										ilv2.CenterTargetBeforeFly = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.CenterTargetBeforeFly) ;
									}else if(lv2.Name.Equals("CenterTargetStartSkill")) {
										ilv2.CenterTargetStartSkill = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.CenterTargetStartSkill) ;
									}else if(lv2.Name.Equals("EachTargetBeforeFly")) {
										ilv2.EachTargetBeforeFly = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.EachTargetBeforeFly) ;
									}else if(lv2.Name.Equals("EachTargetStartSkill")) {
										ilv2.EachTargetStartSkill = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.EachTargetStartSkill) ;
									}else if(lv2.Name.Equals("Projectile")) {
										ilv2.Projectile = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.Projectile) ;
									}
								}
								data.RangeAttack = ilv2;
							}else if(lv1.Name.Equals("Recv")) {
								data.Recv = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.Recv) ;
							}else if(lv1.Name.Equals("ShadowStrike")) {
								Skill.sEffects.sShadowStrike ilv2 = new Skill.sEffects.sShadowStrike();
								foreach (XmlNode lv2 in lv1.ChildNodes) {
									if(lv2.Name.Equals("EachTarget")) {
										ilv2.EachTarget = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.EachTarget) ;
									}else if(lv2.Name.Equals("TargetToTarget")) {
										ilv2.TargetToTarget = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.TargetToTarget) ;
									}else if(lv2.Name.Equals("Trail")) {
										ilv2.Trail = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.Trail) ;
									}
								}
								data.ShadowStrike = ilv2;
							}else if(lv1.Name.Equals("Weapon")) {
								data.Weapon = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.Weapon) ;
							}
						}
						script.Effects = data;
					}
					if(sicon.Name.Equals("GainUltiPoint")) {
						script.GainUltiPoint = -1; int.TryParse(sicon.InnerText != null? sicon.InnerText : "-1" , out script.GainUltiPoint) ;
					}
					if(sicon.Name.Equals("Icon")) {
						script.Icon = -1; int.TryParse(sicon.InnerText != null? sicon.InnerText : "-1" , out script.Icon) ;
					}
					if(sicon.Name.Equals("Intensity")) {
						// AdjType, HealType and Stat go through their converters, AttackCount is
						// an integer, and Calc and Value are floats. For example, "1.5" loads as 0
						// in AttackCount but as 1.5 in Value.
						Skill.sIntensity data = new Skill.sIntensity();
						foreach (XmlNode lv1 in sicon.ChildNodes) {
							if(lv1.Name.Equals("AdjType")) {
								data.AdjType = GetIntensityAdjTypes(lv1.InnerText);
							}else if(lv1.Name.Equals("AttackCount")) {
								data.AttackCount = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.AttackCount) ;
							}else if(lv1.Name.Equals("Calc")) {
								data.Calc = 0f; float.TryParse(lv1.InnerText != null? lv1.InnerText : "0" , NumberStyles.Float, CultureInfo.InvariantCulture, out data.Calc) ;
							}else if(lv1.Name.Equals("HealType")) {
								data.HealType = GetHealAddTypes(lv1.InnerText);
							}else if(lv1.Name.Equals("Stat")) {
								data.Stat = GetStatTypes(lv1.InnerText);
							}else if(lv1.Name.Equals("Value")) {
								data.Value = 0f; float.TryParse(lv1.InnerText != null? lv1.InnerText : "0" , NumberStyles.Float, CultureInfo.InvariantCulture, out data.Value) ;
							}
						}
						script.Intensity = data;
					}
					if(sicon.Name.Equals("LinkEffect")) {
						// Condition uses the ConteffCategory names and Type uses the
						// LinkEffectType names. ContEffect here is a single integer, unlike the
						// top-level ContEffect block with its own Index and prob. PowerUp and prob
						// are floats.
						Skill.sLinkEffect data = new Skill.sLinkEffect();
						foreach (XmlNode lv1 in sicon.ChildNodes) {
							if(lv1.Name.Equals("Condition")) {
								data.Condition = GetConteffCategory(lv1.InnerText);
							}else if(lv1.Name.Equals("ContEffect")) {
								data.ContEffect = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.ContEffect) ;
							}else if(lv1.Name.Equals("PowerUp")) {
								data.PowerUp = 0f; float.TryParse(lv1.InnerText != null? lv1.InnerText : "0" , NumberStyles.Float, CultureInfo.InvariantCulture, out data.PowerUp) ;
							}else if(lv1.Name.Equals("Type")) {
								data.Type = GetLinkEffectType(lv1.InnerText);
							}else if(lv1.Name.Equals("prob")) {
								data.prob = 0f; float.TryParse(lv1.InnerText != null? lv1.InnerText : "0" , NumberStyles.Float, CultureInfo.InvariantCulture, out data.prob) ;
							}
						}
						script.LinkEffect = data;
					}
					if(sicon.Name.Equals("Priority")) {
						script.Priority = -1; int.TryParse(sicon.InnerText != null? sicon.InnerText : "-1" , out script.Priority) ;
					}
					if(sicon.Name.Equals("Properties")) {
						// Properties holds up to four sub-blocks keyed by element name: Cast,
						// MeleeAttack, RangeAttack and Summon. A sub-block that does not appear
						// keeps the default object created by the Skill initializer, with every
						// field at its sentinel.
						Skill.sProperties data = new Skill.sProperties();
						foreach (XmlNode lv1 in sicon.ChildNodes) {
							if(lv1.Name.Equals("Cast")) {
								Skill.sProperties.sCast ilv2 = new Skill.sProperties.sCast();
								foreach (XmlNode lv2 in lv1.ChildNodes) {
									if(lv2.Name.Equals("Count")) {
										ilv2.Count = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.Count) ;
									}else if(lv2.Name.Equals("EffectWaitTime")) {
										ilv2.EffectWaitTime = 0f; float.TryParse(lv2.InnerText != null? lv2.InnerText : "0" , NumberStyles.Float, CultureInfo.InvariantCulture, out ilv2.EffectWaitTime) ;
									}else if(lv2.Name.Equals("FireDelay")) {
										// FireDelay is an integer in both the Cast and RangeAttack
										// sub-blocks, while EffectWaitTime and Interval beside it
										// are floats, so a fractional FireDelay such as "0.2"
										// loads as 0.
										ilv2.FireDelay = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.FireDelay) ;
									}else if(lv2.Name.Equals("Interval")) {
										ilv2.Interval = 0f; float.TryParse(lv2.InnerText != null? lv2.InnerText : "0" , NumberStyles.Float, CultureInfo.InvariantCulture, out ilv2.Interval) ;
									}
								}
								data.Cast = ilv2;
							}else if(lv1.Name.Equals("MeleeAttack")) {
								Skill.sProperties.sMeleeAttack ilv2 = new Skill.sProperties.sMeleeAttack();
								foreach (XmlNode lv2 in lv1.ChildNodes) {
									if(lv2.Name.Equals("HitCount")) {
										ilv2.HitCount = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.HitCount) ;
									}
								}
								data.MeleeAttack = ilv2;
							}else if(lv1.Name.Equals("RangeAttack")) {
								Skill.sProperties.sRangeAttack ilv2 = new Skill.sProperties.sRangeAttack();
								foreach (XmlNode lv2 in lv1.ChildNodes) {
									if(lv2.Name.Equals("FireCount")) {
										ilv2.FireCount = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.FireCount) ;
									}else if(lv2.Name.Equals("FireDelay")) {
										ilv2.FireDelay = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.FireDelay) ;
									}else if(lv2.Name.Equals("FlyingTime")) {
										ilv2.FlyingTime = 0f; float.TryParse(lv2.InnerText != null? lv2.InnerText : "0" , NumberStyles.Float, CultureInfo.InvariantCulture, out ilv2.FlyingTime) ;
									}else if(lv2.Name.Equals("FlyingType")) {
										ilv2.FlyingType = GetRangeAttackFlyingTypes(lv2.InnerText);
									}else if(lv2.Name.Equals("FlyingValue")) {
										ilv2.FlyingValue = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.FlyingValue) ;
									}else if(lv2.Name.Equals("IsSplash")) {
										// IsSplash keeps its text rather than being turned into a
										// bool, unlike the is* flags under Targetting, so any test
										// on it must compare the raw string.
										ilv2.IsSplash = lv2.InnerText;
									}else if(lv2.Name.Equals("SplashAdj")) {
										ilv2.SplashAdj = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.SplashAdj) ;
									}else if(lv2.Name.Equals("SplashRad")) {
										ilv2.SplashRad = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.SplashRad) ;
									}else if(lv2.Name.Equals("SpreadFlyingTime")) {
										ilv2.SpreadFlyingTime = 0f; float.TryParse(lv2.InnerText != null? lv2.InnerText : "0" , NumberStyles.Float, CultureInfo.InvariantCulture, out ilv2.SpreadFlyingTime) ;
									}
								}
								data.RangeAttack = ilv2;
							}else if(lv1.Name.Equals("Summon")) {
								// Character and LifeTurn are integers; a skill without a Summon
								// block keeps both at -1.
								Skill.sProperties.sSummon ilv2 = new Skill.sProperties.sSummon();
								foreach (XmlNode lv2 in lv1.ChildNodes) {
									if(lv2.Name.Equals("Character")) {
										ilv2.Character = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.Character) ;
									}else if(lv2.Name.Equals("LifeTurn")) {
										ilv2.LifeTurn = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.LifeTurn) ;
									}
								}
								data.Summon = ilv2;
							}
						}
						script.Properties = data;
					}
					if(sicon.Name.Equals("RangeType")) {
						script.RangeType = GetSkillApplyRanges(sicon.InnerText);
					}
					if(sicon.Name.Equals("Rank")) {
						script.Rank = -1; int.TryParse(sicon.InnerText != null? sicon.InnerText : "-1" , out script.Rank) ;
					}
					if(sicon.Name.Equals("SDDelay")) {
						script.SDDelay = 0f; float.TryParse(sicon.InnerText != null? sicon.InnerText : "0" , NumberStyles.Float, CultureInfo.InvariantCulture, out script.SDDelay) ;
					}
					if(sicon.Name.Equals("SkillType")) {
						script.SkillType = GetSkillTypes(sicon.InnerText);
					}
					if(sicon.Name.Equals("SoundEffects")) {
						// SoundEffects keeps Cast, Critical and Hit as integers at its own level,
						// with separate MeleeAttack (Invoke, Swing) and RangeAttack (Shot)
						// sub-blocks. These class names repeat the ones under Effects and
						// Properties but are distinct nested types.
						Skill.sSoundEffects data = new Skill.sSoundEffects();
						foreach (XmlNode lv1 in sicon.ChildNodes) {
							if(lv1.Name.Equals("Cast")) {
								data.Cast = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.Cast) ;
							}else if(lv1.Name.Equals("Critical")) {
								data.Critical = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.Critical) ;
							}else if(lv1.Name.Equals("Hit")) {
								data.Hit = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.Hit) ;
							}else if(lv1.Name.Equals("MeleeAttack")) {
								Skill.sSoundEffects.sMeleeAttack ilv2 = new Skill.sSoundEffects.sMeleeAttack();
								foreach (XmlNode lv2 in lv1.ChildNodes) {
									if(lv2.Name.Equals("Invoke")) {
										ilv2.Invoke = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.Invoke) ;
									}else if(lv2.Name.Equals("Swing")) {
										ilv2.Swing = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.Swing) ;
									}
								}
								data.MeleeAttack = ilv2;
							}else if(lv1.Name.Equals("RangeAttack")) {
								Skill.sSoundEffects.sRangeAttack ilv2 = new Skill.sSoundEffects.sRangeAttack();
								foreach (XmlNode lv2 in lv1.ChildNodes) {
									if(lv2.Name.Equals("Shot")) {
										ilv2.Shot = -1; int.TryParse(lv2.InnerText != null? lv2.InnerText : "-1" , out ilv2.Shot) ;
									}
								}
								data.RangeAttack = ilv2;
							}
						}
						script.SoundEffects = data;
					}
					if(sicon.Name.Equals("StartDelay")) {
						// StartDelay is read as an integer, so "0.5" loads as 0; a fractional
						// delay fits only in the float SDDelay read above.
						script.StartDelay = -1; int.TryParse(sicon.InnerText != null? sicon.InnerText : "-1" , out script.StartDelay) ;
					}
					if(sicon.Name.Equals("Targetting")) {
						// Targetting mixes three enum converters, two integers (Range and
						// TargettingCount) and three boolean flags.
						Skill.sTargetting data = new Skill.sTargetting();
						foreach (XmlNode lv1 in sicon.ChildNodes) {
							if(lv1.Name.Equals("Faction")) {
								data.Faction = GetTargettingFactions(lv1.InnerText);
							}else if(lv1.Name.Equals("Range")) {
								data.Range = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.Range) ;
							}else if(lv1.Name.Equals("Target")) {
								data.Target = GetTargettingDests(lv1.InnerText);
							}else if(lv1.Name.Equals("TargettingCount")) {
								data.TargettingCount = -1; int.TryParse(lv1.InnerText != null? lv1.InnerText : "-1" , out data.TargettingCount) ;
							}else if(lv1.Name.Equals("Type")) {
								data.Type = GetTargettingApplyTypes(lv1.InnerText);
							}else if(lv1.Name.Equals("isCanCastSummon")) {
								// Flags compare the upper-cased text with "TRUE", so "true",
								// "True" and "TRUE" give true, and anything else, including "1",
								// "yes" or empty text, gives false. An absent element keeps the
								// initializer value of false.
								data.isCanCastSummon = lv1.InnerText.ToUpper().Equals("TRUE");
							}else if(lv1.Name.Equals("isEmpty")) {
								data.isEmpty = lv1.InnerText.ToUpper().Equals("TRUE");
							}else if(lv1.Name.Equals("isIgnoreBlock")) {
								data.isIgnoreBlock = lv1.InnerText.ToUpper().Equals("TRUE");
							}
						}
						script.Targetting = data;
					}
					if(sicon.Name.Equals("Tend")) {
						script.Tend = sicon.InnerText;
					}
					if(sicon.Name.Equals("Turn")) {
						script.Turn = -1; int.TryParse(sicon.InnerText != null? sicon.InnerText : "-1" , out script.Turn) ;
					}
				}
				// 데이타 추가해주기
				m_Skills.Add(script);
			}
		}
	}


	/// <summary>
	/// Splits on commas. The first part is required and is read with float.Parse in the current
	/// culture, which throws on empty or malformed text. A missing or empty second part defaults to
	/// 1. Example: "3" gives (3, 1) and "3,2" gives (3, 2).
	/// </summary>
	private Vector2 GetVector2(string data) {
		string[] sec = data.Split(",".ToCharArray());
		Vector2 v2 = new Vector2(float.Parse(sec[0]), sec.Length > 1 && !string.IsNullOrEmpty(sec[1]) ? float.Parse(sec[1]) : 1);
		return v2;
	}
	
	/// <summary>
	/// Follows the same rules for three parts: "2,,5" gives (2, 1, 5) because the empty middle part
	/// defaults to 1, and parts after the third are ignored.
	/// </summary>
	private Vector3 GetVector3(string data) {
		string[] sec = data.Split(",".ToCharArray());
		Vector3 v3 = new Vector3(float.Parse(sec[0]), 
		                         sec.Length > 1 && !string.IsNullOrEmpty(sec[1]) ? float.Parse(sec[1]) : 1, 
		                         sec.Length > 2 && !string.IsNullOrEmpty(sec[2]) ? float.Parse(sec[2]) : 1);
		return v3;
	}
	
	/// <summary>
	/// Follows the same rules for four parts: "4" gives (4, 1, 1, 1) and "4,2" gives (4, 2, 1, 1).
	/// </summary>
	private Vector4 GetVector4(string data) {
		string[] sec = data.Split(",".ToCharArray());
		Vector4 v4 = new Vector4(float.Parse(sec[0]), 
		                         sec.Length > 1 && !string.IsNullOrEmpty(sec[1]) ? float.Parse(sec[1]) : 1, 
		                         sec.Length > 2 && !string.IsNullOrEmpty(sec[2]) ? float.Parse(sec[2]) : 1, 
		                         sec.Length > 3 && !string.IsNullOrEmpty(sec[3]) ? float.Parse(sec[3]) : 1);
		return v4;
	}
	
	/// <summary>
	/// One row of the skill table. Each numeric, string and flag field starts at a sentinel that
	/// stays in place when the XML omits its element: -1 for integers, 0 for floats, empty text for
	/// strings and false for flags. Nested blocks are created up front, and the loader only ever
	/// swaps in new objects, so for skills built by LoadAsset they are never null.
	/// </summary>
	[Serializable]
	public class Skill {
		/// <summary>
		/// Used as the key in m_SkillsDict. -1 means the Index attribute was absent, and 0 can also
		/// mean it was present but not a whole number.
		/// </summary>
		public int Index = -1;
		public string Name = string.Empty;
		public string NameSID = string.Empty;
		public int Icon = -1;
		public string Desc = string.Empty;
		/// <summary>
		/// The enum fields have no initializer, so when an element is absent they hold their enum's
		/// zero value. That value need not equal the fallback a converter returns for unrecognised
		/// text, so an absent element and a misspelt one can load differently.
		/// </summary>
		public TGEnums.SkillTypes SkillType;
		public TGEnums.SkillApplyRanges RangeType;
		public TGEnums.SkillApplyTypes ApplyType;
		public TGEnums.SkillCastTypes CastType;
		public int BaseSkillid = -1;
		public int Rank = -1;
		public sIntensity Intensity = new sIntensity();
		[Serializable]
		public class sIntensity {
			public TGEnums.IntensityAdjTypes AdjType;
			public int AttackCount = -1;
			public float Calc = 0f;
			public TGEnums.HealAddTypes HealType;
			public TGEnums.StatTypes Stat;
			public float Value = 0f;
		}
		public sTargetting Targetting = new sTargetting();
		[Serializable]
		public class sTargetting {
			public TGEnums.TargettingApplyTypes Type;
			public TGEnums.TargettingFactions Faction;
			public TGEnums.TargettingDests Target;
			public int Range = -1;
			public int TargettingCount = -1;
			/// <summary>
			/// All three flags stay false unless their element's text is "true" in some casing.
			/// </summary>
			public bool isEmpty = false;
			public bool isCanCastSummon = false;
			public bool isIgnoreBlock = false;
		}
		public sProperties Properties = new sProperties();
		[Serializable]
		public class sProperties {
			public sCast Cast = new sCast();
			[Serializable]
			public class sCast {
				public int Count = -1;
				public float EffectWaitTime = 0f;
				public int FireDelay = -1;
				public float Interval = 0f;
			}
			public sMeleeAttack MeleeAttack = new sMeleeAttack();
			[Serializable]
			public class sMeleeAttack {
				public int HitCount = -1;
			}
			public sRangeAttack RangeAttack = new sRangeAttack();
			[Serializable]
			public class sRangeAttack {
				public int FireCount = -1;
				public int FireDelay = -1;
				public float FlyingTime = 0f;
				public TGEnums.RangeAttackFlyingTypes FlyingType;
				public int FlyingValue = -1;
				/// <summary>
				/// Kept as raw text; LoadAsset assigns InnerText without conversion.
				/// </summary>
				public string IsSplash = string.Empty;
				public int SplashAdj = -1;
				public int SplashRad = -1;
				public float SpreadFlyingTime = 0f;
			}
			public sSummon Summon = new sSummon();
			[Serializable]
			public class sSummon {
				public int Character = -1;
				public int LifeTurn = -1;
			}
		}
		public sSoundEffects SoundEffects = new sSoundEffects();
		[Serializable]
		public class sSoundEffects {
			public int Cast = -1;
			public int Critical = -1;
			public int Hit = -1;
			public sMeleeAttack MeleeAttack = new sMeleeAttack();
			[Serializable]
			public class sMeleeAttack {
				public int Invoke = -1;
				public int Swing = -1;
			}
			public sRangeAttack RangeAttack = new sRangeAttack();
			[Serializable]
			public class sRangeAttack {
				public int Shot = -1;
			}
		}
		public string ApplyingAni = string.Empty;
		public sCameraEffects CameraEffects = new sCameraEffects();
		[Serializable]
		public class sCameraEffects {
			public int DecreaseFactor = -1;
			public float ShakeAmount = 0f;
			public float ShakeDurationTime = 0f;
		}
		public int StartDelay = -1;
		public float SDDelay = 0f;
		public sEffects Effects = new sEffects();
		[Serializable]
		public class sEffects {
			public int BaseCritical = -1;
			public int BaseHit = -1;
			public sCast Cast = new sCast();
			[Serializable]
			public class sCast {
				public int CenterTargetAfterInvoke = -1;
				public int CenterTargetBeforeFly = -1;
				public int CenterTargetStartSkill = -1;
				public int EachTargetAfterInvoke = -1;
				public int EachTargetBeforeFly = -1;
			}
			public int Caster = -1;
			public int CasterCenter = -1;
			public int CasterPerHit = -1;
			public int Critical = -1;
			public int Hit = -1;
			public sMeleeAttack MeleeAttack = new sMeleeAttack();
			[Serializable]
			public class sMeleeAttack {
				public int Impact = -1;
				public int Swing = -1;
			}
			public sRangeAttack RangeAttack = new sRangeAttack();
			[Serializable]
			public class sRangeAttack {
				public int BaseProjectile = -1;
				public int CenterTargetBeforeFly = -1;
				public int CenterTargetStartSkill = -1;
				public int EachTargetBeforeFly = -1;
				public int EachTargetStartSkill = -1;
				public int Projectile = -1;
			}
			public int Recv = -1;
			public sShadowStrike ShadowStrike = new sShadowStrike();
			[Serializable]
			public class sShadowStrike {
				public int EachTarget = -1;
				public int TargetToTarget = -1;
				public int Trail = -1;
			}
			public int Weapon = -1;
		}
		public float CritBonus = 0f;
		public int Turn = -1;
		public int ConsumeUltiPoint = -1;
		public int GainUltiPoint = -1;
		public sAddEffect AddEffect = new sAddEffect();
		[Serializable]
		public class sAddEffect {
			public TGEnums.AddEffectTarget Target;
			public int Type = -1;
			public float prob = 0f;
		}
		public int Priority = -1;
		public string EffectDesc = string.Empty;
		public sContEffect ContEffect = new sContEffect();
		[Serializable]
		public class sContEffect {
			public int Index = -1;
			public float prob = 0f;
		}
		public sContEffect_Advanced ContEffect_Advanced = new sContEffect_Advanced();
		[Serializable]
		public class sContEffect_Advanced {
			public int Index = -1;
			/// <summary>
			/// Integer, unlike sContEffect.prob, so fractional text in the table loads as 0 here.
			/// </summary>
			public int prob = -1;
		}
		public sLinkEffect LinkEffect = new sLinkEffect();
		[Serializable]
		public class sLinkEffect {
			public TGEnums.ConteffCategory Condition;
			/// <summary>
			/// A single integer, distinct from the Skill.ContEffect block of the same name.
			/// </summary>
			public int ContEffect = -1;
			public float PowerUp = 0f;
			public TGEnums.LinkEffectType Type;
			public float prob = 0f;
		}
		public string Tend = string.Empty;
	}	
}
