/*
 * Reads ContEff definitions from a base XML table asset and any numbered follow-on assets. Each
 * ContEff element becomes a ContEff record, with its text mapped onto enums, floats and ints.
 * PopulateDataTable clears m_ContEffs and passes each loaded TextAsset to LoadAsset, which appends
 * one record per ContEff element in file order. Within this class, only ResetDictionary fills the
 * Index-keyed dictionary, rebuilding it from the list. Lookups through GetContEff or ContEffs
 * therefore see new data only after ResetDictionary has run following a load. The most recently
 * constructed table is exposed through the static Instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

public class TGConteffectsTable : TGTableBase
{
	/// <summary>
	/// Set by the constructor, so it holds the most recently constructed table and stays null until
	/// one has been created.
	/// </summary>
	private static TGConteffectsTable _instance;

	/// <summary>
	/// Every parsed record in load order, including records that share an Index; this is the source
	/// ResetDictionary rebuilds the lookup from.
	/// </summary>
	public List<ContEff> m_ContEffs = new List<ContEff>();
	/// <summary>
	/// Index-keyed view of m_ContEffs that keeps only the first record seen for each Index;
	/// PopulateDataTable never touches it.
	/// </summary>
	private Dictionary<int, ContEff> m_ContEffsDict = new Dictionary<int, ContEff>();

	public TGConteffectsTable()
	{
		_instance = this;
	}

	public static TGConteffectsTable Instance
	{
		get
		{
			return _instance;
		}
	}

	/// <summary>
	/// Matches exact, case-sensitive strings; anything unrecognized, such as "accum" in lower case,
	/// falls back to Accum, the same result as an explicit "Accum".
	/// </summary>
	TGEnums.ContEffAccumTypes GetContEffAccumTypes(string typeString)
	{
		if (typeString.Equals("Accum"))
			return TGEnums.ContEffAccumTypes.Accum;
		else if (typeString.Equals("TurnReset"))
			return TGEnums.ContEffAccumTypes.TurnReset;
		else if (typeString.Equals("TurnAdd"))
			return TGEnums.ContEffAccumTypes.TurnAdd;

		return TGEnums.ContEffAccumTypes.Accum;
	}

	/// <summary>
	/// Unrecognized text falls back to Negative rather than None, so a lower-case "none" yields
	/// Negative.
	/// </summary>
	TGEnums.ContEffApplyingTextTypes GetContEffApplyingTextTypes(string typeString)
	{
		if (typeString.Equals("Negative"))
			return TGEnums.ContEffApplyingTextTypes.Negative;
		else if (typeString.Equals("Positive"))
			return TGEnums.ContEffApplyingTextTypes.Positive;
		else if (typeString.Equals("Charge"))
			return TGEnums.ContEffApplyingTextTypes.Charge;
		else if (typeString.Equals("None"))
			return TGEnums.ContEffApplyingTextTypes.None;

		return TGEnums.ContEffApplyingTextTypes.Negative;
	}

	/// <summary>
	/// Case-sensitive stat lookup used for BloodSucking, buff targets and the DOT and DotHeal
	/// caster stats; unknown strings such as "hp" become NA.
	/// </summary>
	TGEnums.StatTypes GetStatTypes(string typeString)
	{
		if (typeString.Equals("NA"))
			return TGEnums.StatTypes.NA;
		else if (typeString.Equals("HP"))
			return TGEnums.StatTypes.HP;
		else if (typeString.Equals("ATK"))
			return TGEnums.StatTypes.ATK;
		else if (typeString.Equals("DEF"))
			return TGEnums.StatTypes.DEF;
		else if (typeString.Equals("DPEN"))
			return TGEnums.StatTypes.DPEN;
		else if (typeString.Equals("ACT"))
			return TGEnums.StatTypes.ACT;
		else if (typeString.Equals("DAA"))
			return TGEnums.StatTypes.DAA;
		else if (typeString.Equals("DAR"))
			return TGEnums.StatTypes.DAR;
		else if (typeString.Equals("CRIT"))
			return TGEnums.StatTypes.CRIT;
		else if (typeString.Equals("CRITBonus"))
			return TGEnums.StatTypes.CRITBonus;
		else if (typeString.Equals("Gold"))
			return TGEnums.StatTypes.Gold;
		else if (typeString.Equals("Drop"))
			return TGEnums.StatTypes.Drop;
		else if (typeString.Equals("End"))
			return TGEnums.StatTypes.End;

		return TGEnums.StatTypes.NA;
	}

	/// <summary>
	/// Unknown strings fall back to TargetMultiply, so a misspelled CalcType reads the same as an
	/// explicit "TargetMultiply".
	/// </summary>
	TGEnums.ContEffCalcTypes GetContEffCalcTypes(string typeString)
	{
		if (typeString.Equals("TargetMultiply"))
			return TGEnums.ContEffCalcTypes.TargetMultiply;
		else if (typeString.Equals("CasterMAG"))
			return TGEnums.ContEffCalcTypes.CasterMAG;
		else if (typeString.Equals("CasterATK"))
			return TGEnums.ContEffCalcTypes.CasterATK;
		else if (typeString.Equals("Plus"))
			return TGEnums.ContEffCalcTypes.Plus;

		return TGEnums.ContEffCalcTypes.TargetMultiply;
	}

	/// <summary>
	/// Each test returns on a match, so these separate ifs behave like an else-if chain; text that
	/// matches nothing yields None.
	/// </summary>
	TGEnums.ConteffCategory GetConteffCategory(string typeString)
	{
		if (typeString.Equals("None"))
			return TGEnums.ConteffCategory.None;
		if (typeString.Equals("Weak"))
			return TGEnums.ConteffCategory.Weak;
		if (typeString.Equals("Slow"))
			return TGEnums.ConteffCategory.Slow;
		if (typeString.Equals("Dot"))
			return TGEnums.ConteffCategory.Dot; 
		if (typeString.Equals("Bind"))
			return TGEnums.ConteffCategory.Bind;
		if (typeString.Equals("AttackAura"))
			return TGEnums.ConteffCategory.AttackAura;
		if (typeString.Equals("DefenceAura"))
			return TGEnums.ConteffCategory.DefenceAura;
		if (typeString.Equals("ActAura"))
			return TGEnums.ConteffCategory.ActAura;
		if (typeString.Equals("VitalRoar"))
			return TGEnums.ConteffCategory.VitalRoar;
		if (typeString.Equals("ArmorShield"))
			return TGEnums.ConteffCategory.ArmorShield;
		if (typeString.Equals("Taunt"))
			return TGEnums.ConteffCategory.Taunt;
		if (typeString.Equals("CriticalAura"))
			return TGEnums.ConteffCategory.CriticalAura;
		if (typeString.Equals("Frozen"))
			return TGEnums.ConteffCategory.Frozen;
		if (typeString.Equals("AttackDecrease"))
			return TGEnums.ConteffCategory.AttackDecrease;
		if (typeString.Equals("DefenceDecrease"))
			return TGEnums.ConteffCategory.DefenceDecrease;
		if (typeString.Equals("Curse"))
			return TGEnums.ConteffCategory.Curse;
		if (typeString.Equals("Frostbite"))
			return TGEnums.ConteffCategory.Frostbite;
		if (typeString.Equals("Blooding"))
			return TGEnums.ConteffCategory.Blooding;
		if (typeString.Equals("Burn"))
			return TGEnums.ConteffCategory.Burn;
		if (typeString.Equals("Poison"))
			return TGEnums.ConteffCategory.Poison;
		if (typeString.Equals("MassPoison"))
			return TGEnums.ConteffCategory.MassPoison;
		if (typeString.Equals("Ignition"))
			return TGEnums.ConteffCategory.Ignition;
		if (typeString.Equals("DotHeal"))
			return TGEnums.ConteffCategory.DotHeal;
		if (typeString.Equals("Fear"))
			return TGEnums.ConteffCategory.Fear;
		if (typeString.Equals("Sleep"))
			return TGEnums.ConteffCategory.Sleep;
		if (typeString.Equals("Stun"))
			return TGEnums.ConteffCategory.Stun;
		if (typeString.Equals("Immune"))
			return TGEnums.ConteffCategory.Immune;
		if (typeString.Equals("AllImmune"))
			return TGEnums.ConteffCategory.AllImmune;
		if (typeString.Equals("Morph"))
			return TGEnums.ConteffCategory.Morph; 
		if (typeString.Equals("Darkness"))
			return TGEnums.ConteffCategory.Darkness;
		if (typeString.Equals("Lightning"))
			return TGEnums.ConteffCategory.Lightning;
		if (typeString.Equals("Chaos"))
			return TGEnums.ConteffCategory.Chaos;
		if (typeString.Equals("Charmed"))
			return TGEnums.ConteffCategory.Charmed;
		if (typeString.Equals("Bless"))
			return TGEnums.ConteffCategory.Bless;
		if (typeString.Equals("Silence"))
			return TGEnums.ConteffCategory.Silence;
		if (typeString.Equals("ItemATK"))
			return TGEnums.ConteffCategory.ItemATK;
		if (typeString.Equals("ItemDEF"))
			return TGEnums.ConteffCategory.ItemDEF;
		if (typeString.Equals("ItemHP"))
			return TGEnums.ConteffCategory.ItemHP;
		if (typeString.Equals("ItemACT"))
			return TGEnums.ConteffCategory.ItemACT;
		if (typeString.Equals("Skill"))
			return TGEnums.ConteffCategory.Skill;
		if (typeString.Equals("Vampiric"))
			return TGEnums.ConteffCategory.Vampiric;

		return TGEnums.ConteffCategory.None;
	}

	/// <summary>
	/// Unknown type strings default to DOT, so a mistyped type and a real "DOT" entry give the same
	/// result.
	/// </summary>
	TGEnums.ContEffTypes GetContEffTypes(string typeString)
	{
		if (typeString.Equals("DOT"))
			return TGEnums.ContEffTypes.DOT;
		else if (typeString.Equals("Buff"))
			return TGEnums.ContEffTypes.Buff;
		else if (typeString.Equals("Stunned"))
			return TGEnums.ContEffTypes.Stunned;
		else if (typeString.Equals("Entangle"))
			return TGEnums.ContEffTypes.Entangle;
		else if (typeString.Equals("Shield"))
			return TGEnums.ContEffTypes.Shield;
		else if (typeString.Equals("Frozen"))
			return TGEnums.ContEffTypes.Frozen;
		else if (typeString.Equals("Summon"))
			return TGEnums.ContEffTypes.Summon;
		else if (typeString.Equals("Morph"))
			return TGEnums.ContEffTypes.Morph;
		else if (typeString.Equals("ModifySkill"))
			return TGEnums.ContEffTypes.ModifySkill;
		else if (typeString.Equals("Confusion"))
			return TGEnums.ContEffTypes.Confusion;
		else if (typeString.Equals("Silence"))
			return TGEnums.ContEffTypes.Silence;
		else if (typeString.Equals("Counter"))
			return TGEnums.ContEffTypes.Counter;
		else if (typeString.Equals("Defence"))
			return TGEnums.ContEffTypes.Defence;
		else if (typeString.Equals("Fence"))
			return TGEnums.ContEffTypes.Fence;
		else if (typeString.Equals("Immune"))
			return TGEnums.ContEffTypes.Immune;
		else if (typeString.Equals("AllImmune"))
			return TGEnums.ContEffTypes.AllImmune;
		else if (typeString.Equals("Charge"))
			return TGEnums.ContEffTypes.Charge;
		else if (typeString.Equals("DotHeal"))
			return TGEnums.ContEffTypes.DotHeal;
		else if (typeString.Equals("Taunt"))
			return TGEnums.ContEffTypes.Taunt;
		else if (typeString.Equals("BloodSucking"))
			return TGEnums.ContEffTypes.BloodSucking;
		else if (typeString.Equals("DOTinfection"))
			return TGEnums.ContEffTypes.DOTinfection;
		else if (typeString.Equals("Ignition"))
			return TGEnums.ContEffTypes.Ignition;
		else if (typeString.Equals("Chaos"))
			return TGEnums.ContEffTypes.Chaos;

		return TGEnums.ContEffTypes.DOT;
	}


	/// <summary>
	/// Returns the live dictionary itself rather than a copy, so callers see later ResetDictionary
	/// rebuilds and can change its contents directly.
	/// </summary>
	public Dictionary<int, ContEff> ContEffs
	{
		get
		{
			return m_ContEffsDict;
		}
	}

	/// <summary>
	/// Returns null for any Index absent from the dictionary, which covers every Index if
	/// ResetDictionary has not run since the list was last filled.
	/// </summary>
	public ContEff GetContEff(int Index)
	{
		ContEff contEff = null;

		if(m_ContEffsDict.TryGetValue(Index, out contEff) == false)
			return null;

		return contEff;
	}

	/// <summary>
	/// Rebuilds the lookup from m_ContEffs in list order. When records share an Index, the first
	/// one is kept. For example, Index 5 defined in conteffects and again in conteffects_2 resolves
	/// to the base file's record, because base records are appended first.
	/// </summary>
	public override void ResetDictionary()
	{
		m_ContEffsDict.Clear();

		foreach(ContEff item in m_ContEffs)
		{
			// Skipping here avoids the ArgumentException that Dictionary.Add throws on a duplicate
			// key.
			if(m_ContEffsDict.ContainsKey(item.Index) == true)
				continue;

			m_ContEffsDict.Add(item.Index, item);
		}
	}

	/// <summary>
	/// Only the list is cleared; the dictionary keeps its previous contents until ResetDictionary
	/// is called.
	/// </summary>
	public override void PopulateDataTable()
	{
		m_ContEffs.Clear();

		Object res = TGLoader.Load("Table/conteffects", "txt");

		// The bool test uses UnityEngine.Object's implicit conversion, which is false for null or
		// destroyed objects. A missing base asset is tolerated, and the numbered assets are still
		// tried.
		if (res)
			LoadAsset(res as TextAsset);
		
		// Numbered assets start at 1 and must be contiguous. With conteffects_1 and conteffects_3
		// present but _2 absent, loading stops after _1 and _3 is never read.
		int i = 1;
		while(true)
		{
			res = TGLoader.Load("Table/conteffects_"+i.ToString(), "txt");

			if (res == null)
				break;

			LoadAsset(res as TextAsset);

			++i;
		}
	}

	/// <summary>
	/// Appends one ContEff for each child of the document root named ContEff. Inside a record,
	/// child elements are matched by exact name in any order, and unknown names are ignored. A
	/// repeated element overwrites the earlier one, except BuffItem entries, which accumulate.
	/// </summary>
	void LoadAsset(TextAsset xmlTextAsset)
	{
		XmlDocument xmlDoc = TGXmlReader.loadXml(xmlTextAsset);

		XmlNode root = xmlDoc.DocumentElement;

		foreach (XmlNode node in root.ChildNodes)
		{
			// The name comparison is case-sensitive, so elements such as "conteff", and
			// non-element children such as comments, are skipped.
			if (!node.Name.Equals("ContEff")) { continue; }

			ContEff newContEff = new ContEff();

			// A missing Index attribute leaves the field at -1. A present but non-numeric value
			// ends as 0, because int.TryParse writes 0 to its out argument on failure and
			// overwrites the preset -1.
			if (node.Attributes["Index"] != null) { newContEff.Index = -1; int.TryParse(node.Attributes["Index"].Value != null ? node.Attributes["Index"].Value : "-1", out newContEff.Index); }
			if (node.Attributes["Name"] != null) { newContEff.Name = node.Attributes["Name"].Value; }
			if (node.Attributes["NameSID"] != null) { newContEff.NameSID = node.Attributes["NameSID"].Value; }

			foreach (XmlNode subNode in node.ChildNodes)
			{
				if (subNode.Name.Equals("AccumType")) { newContEff.AccumType = GetContEffAccumTypes(subNode.InnerText); }
				if (subNode.Name.Equals("ApplyingAni")) { newContEff.ApplyingAni = subNode.InnerText; }

				if (subNode.Name.Equals("ApplyingText"))
				{
					// Each block builds a fresh object that replaces the record's default one, so
					// an inner field absent from the XML stays at that class's default value.
					ContEff.sApplyingText applyingText = new ContEff.sApplyingText();

					foreach (XmlNode inNode in subNode.ChildNodes)
					{
						if (inNode.Name.Equals("Text")) { applyingText.Text = inNode.InnerText; }
						if (inNode.Name.Equals("Type")) { applyingText.Type = GetContEffApplyingTextTypes(inNode.InnerText); }
					}

					newContEff.ApplyingText = applyingText;
				}

				if (subNode.Name.Equals("BloodSucking"))
				{
					ContEff.sBloodSucking bloodSucking = new ContEff.sBloodSucking();

					foreach (XmlNode inNode in subNode.ChildNodes)
					{
						if (inNode.Name.Equals("SuckingType")) { bloodSucking.SuckingType = GetStatTypes(inNode.InnerText); }
						// float.TryParse writes 0 to its out argument on failure, so the ternary
						// gives 0 either way. Parsing uses the invariant culture's number format.
						if (inNode.Name.Equals("SuckingValue")) { bloodSucking.SuckingValue = float.TryParse(inNode.InnerText != null ? inNode.InnerText : "0", NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out bloodSucking.SuckingValue) ? bloodSucking.SuckingValue : 0.0f; }
					}

					newContEff.BloodSucking = bloodSucking;
				}

				// A second Buff element replaces the whole buff, discarding any items gathered
				// from the first.
				if (subNode.Name.Equals("Buff"))
				{
					ContEff.sBuff buff = new ContEff.sBuff();

					foreach (XmlNode inNode in subNode.ChildNodes)
					{
						if (inNode.Name.Equals("BuffItem"))
						{
							// Each BuffItem element becomes a separate entry in BuffItems, kept in
							// document order.
							ContEff.sBuff.sBuffItem buffItem = new ContEff.sBuff.sBuffItem();

							foreach (XmlNode inInNode in inNode.ChildNodes)
							{
								// With the invariant culture and AllowThousands, "1,250.5" reads
								// as 1250.5 regardless of the device locale.
								if (inInNode.Name.Equals("Calc")) { buffItem.Calc = float.TryParse(inInNode.InnerText != null ? inInNode.InnerText : "0", NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out buffItem.Calc) ? buffItem.Calc : 0.0f; }
								if (inInNode.Name.Equals("CalcType")) { buffItem.CalcType = GetContEffCalcTypes(inInNode.InnerText); }
								if (inInNode.Name.Equals("Target")) { buffItem.Target = GetStatTypes(inInNode.InnerText); }
								if (inInNode.Name.Equals("Value")) { buffItem.Value = float.TryParse(inInNode.InnerText != null ? inInNode.InnerText : "0", NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out buffItem.Value) ? buffItem.Value : 0.0f; }
							}

							buff.BuffItems.Add(buffItem);
						}
					}

					newContEff.Buff = buff;
				}

				if (subNode.Name.Equals("Category")) { newContEff.Category = GetConteffCategory(subNode.InnerText); }

				// An absent InfectProb or Value child leaves that float at 0, its field default.
				if (subNode.Name.Equals("DOT"))
				{
					ContEff.sDOT dot = new ContEff.sDOT();

					foreach (XmlNode inNode in subNode.ChildNodes)
					{
						if (inNode.Name.Equals("CasterStat")) { dot.CasterStat = GetStatTypes(inNode.InnerText); }
						if (inNode.Name.Equals("InfectProb")) { dot.InfectProb = float.TryParse(inNode.InnerText != null ? inNode.InnerText : "0", NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dot.InfectProb) ? dot.InfectProb : 0.0f; }
						if (inNode.Name.Equals("Value")) { dot.Value = float.TryParse(inNode.InnerText != null ? inNode.InnerText : "0", NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dot.Value) ? dot.Value : 0.0f; }
					}

					newContEff.DOT = dot;
				}

				// Unlike the other blocks, Desc is read from the element's own attributes rather
				// than its children; absent attributes stay empty strings.
				if (subNode.Name.Equals("Desc"))
				{
					ContEff.sDesc desc = new ContEff.sDesc();

					if (subNode.Attributes["DescSID"] != null) { desc.DescSID = subNode.Attributes["DescSID"].Value; }
					if (subNode.Attributes["Subj"] != null) { desc.Subj = subNode.Attributes["Subj"].Value; }
					if (subNode.Attributes["Type"] != null) { desc.Type = subNode.Attributes["Type"].Value; }

					newContEff.Desc = desc;
				}

				if (subNode.Name.Equals("DotHeal"))
				{
					ContEff.sDotHeal dotHeal = new ContEff.sDotHeal();

					foreach (XmlNode inNode in subNode.ChildNodes)
					{
						if (inNode.Name.Equals("CasterStat")) { dotHeal.CasterStat = GetStatTypes(inNode.InnerText); }
						if (inNode.Name.Equals("Value")) { dotHeal.Value = float.TryParse(inNode.InnerText != null ? inNode.InnerText : "0", NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dotHeal.Value) ? dotHeal.Value : 0.0f; }
					}

					newContEff.DotHeal = dotHeal;
				}

				if (subNode.Name.Equals("Effects"))
				{
					ContEff.sEffects effects = new ContEff.sEffects();

					foreach (XmlNode inNode in subNode.ChildNodes)
					{
						// These ints follow the same rule as Index: an absent element keeps -1,
						// while a present non-numeric value becomes 0.
						if (inNode.Name.Equals("Begin")) { effects.Begin = -1; int.TryParse(inNode.InnerText != null ? inNode.InnerText : "-1", out effects.Begin); }
						if (inNode.Name.Equals("Critical")) { effects.Critical = -1; int.TryParse(inNode.InnerText != null ? inNode.InnerText : "-1", out effects.Critical); }
						if (inNode.Name.Equals("End")) { effects.End = -1; int.TryParse(inNode.InnerText != null ? inNode.InnerText : "-1", out effects.End); }
						if (inNode.Name.Equals("Hit")) { effects.Hit = -1; int.TryParse(inNode.InnerText != null ? inNode.InnerText : "-1", out effects.Hit); }
						if (inNode.Name.Equals("Status_B")) { effects.Status_B = -1; int.TryParse(inNode.InnerText != null ? inNode.InnerText : "-1", out effects.Status_B); }
						if (inNode.Name.Equals("Status_F")) { effects.Status_F = -1; int.TryParse(inNode.InnerText != null ? inNode.InnerText : "-1", out effects.Status_F); }
					}

					newContEff.Effects = effects;
				}

				if (subNode.Name.Equals("Icon")) { newContEff.Icon = -1; int.TryParse(subNode.InnerText != null ? subNode.InnerText : "-1", out newContEff.Icon); }
				if (subNode.Name.Equals("IdleAni")) { newContEff.IdleAni = subNode.InnerText; }
				// Case-insensitive flag: "true", "True" and "TRUE" all give true, and any other
				// text, including "1" or "yes", gives false.
				if (subNode.Name.Equals("IsIgnoreAni")) { newContEff.IsIgnoreAni = subNode.InnerText.ToUpper().Equals("TRUE"); }
				if (subNode.Name.Equals("ModifyAni")) { newContEff.ModifyAni = subNode.InnerText; }

				if (subNode.Name.Equals("ModifySkill"))
				{
					ContEff.sModifySkill modifySkill = new ContEff.sModifySkill();

					foreach (XmlNode inNode in subNode.ChildNodes)
					{
						// This Index belongs to the ModifySkill block and is separate from the
						// record's own Index attribute used as the dictionary key.
						if (inNode.Name.Equals("Index")) { modifySkill.Index = -1; int.TryParse(inNode.InnerText != null ? inNode.InnerText : "-1", out modifySkill.Index); }
						if (inNode.Name.Equals("To")) { modifySkill.To = -1; int.TryParse(inNode.InnerText != null ? inNode.InnerText : "-1", out modifySkill.To); }
					}

					newContEff.ModifySkill = modifySkill;
				}

				if (subNode.Name.Equals("Morph"))
				{
					ContEff.sMorph morph = new ContEff.sMorph();

					foreach (XmlNode inNode in subNode.ChildNodes)
					{
						if (inNode.Name.Equals("MorphTo")) { morph.MorphTo = -1; int.TryParse(inNode.InnerText != null ? inNode.InnerText : "-1", out morph.MorphTo); }
					}

					newContEff.Morph = morph;
				}

				if (subNode.Name.Equals("SoundEffects"))
				{
					ContEff.sSoundEffects soundEff = new ContEff.sSoundEffects();

					foreach(XmlNode inNode in subNode.ChildNodes)
					{
						if (inNode.Name.Equals("Critical")) { soundEff.Critical = -1; int.TryParse(inNode.InnerText != null ? inNode.InnerText : "-1", out soundEff.Critical); }
						if (inNode.Name.Equals("Hit")) { soundEff.Hit = -1; int.TryParse(inNode.InnerText != null ? inNode.InnerText : "-1", out soundEff.Hit); }
					}

					newContEff.SoundEffects = soundEff;
				}

				// Time follows the same int rule: it stays -1 only when the element is missing.
				if (subNode.Name.Equals("Time")) { newContEff.Time = -1; int.TryParse(subNode.InnerText != null ? subNode.InnerText : "-1", out newContEff.Time); }
				if (subNode.Name.Equals("Type")) { newContEff.Type = GetContEffTypes(subNode.InnerText); }

				if (subNode.Name.Equals("Unabled"))
				{
					ContEff.sUnabled unabled = new ContEff.sUnabled();

					foreach (XmlNode inNode in subNode.ChildNodes)
					{
						if (inNode.Name.Equals("Text")) { unabled.Text = inNode.InnerText; }
					}

					newContEff.Unabled = unabled;
				}

				// Uses the same test as IsIgnoreAni, but the element name must match the
				// lower-case-initial "isSummon" exactly.
				if (subNode.Name.Equals("isSummon")) { newContEff.isSummon = subNode.InnerText.ToUpper().Equals("TRUE"); }
			}

			// Records are appended without any duplicate-Index check; deduplication happens only
			// in ResetDictionary.
			m_ContEffs.Add(newContEff);
		}
	}

	/// <summary>
	/// Splits on commas. The first component is required and goes through float.Parse, which throws
	/// when it is missing or not numeric. A missing or empty second component defaults to 1, so "3"
	/// gives (3, 1).
	/// </summary>
	Vector2 GetVector2(string data)
	{
		string[] str = data.Split(',');

		Vector2 ret = new Vector2(float.Parse(str[0]),
			(str.Length > 1 && !string.IsNullOrEmpty(str[1])) ? float.Parse(str[1]) : 1);

		return ret;
	}

	/// <summary>
	/// Follows the same rules with three parts: "2,,5" gives (2, 1, 5), and any components past the
	/// third are ignored.
	/// </summary>
	Vector3 GetVector3(string data)
	{
		string[] str = data.Split(',');

		Vector3 ret = new Vector3(float.Parse(str[0]),
			                 (str.Length > 1 && !string.IsNullOrEmpty(str[1])) ? float.Parse(str[1]) : 1,
			                 (str.Length > 2 && !string.IsNullOrEmpty(str[2])) ? float.Parse(str[2]) : 1);

		return ret;
	}

	/// <summary>
	/// Four-part form: "0.5" gives (0.5, 1, 1, 1). Unlike the table parsing above, float.Parse here
	/// uses the current culture and has no fallback for bad text.
	/// </summary>
	Vector4 GetVector4(string data)
	{
		string[] str = data.Split(',');

		Vector4 ret = new Vector4 (float.Parse(str[0]),
			                 (str.Length > 1 && !string.IsNullOrEmpty(str[1])) ? float.Parse(str[1]) : 1,
			                 (str.Length > 2 && !string.IsNullOrEmpty(str[2])) ? float.Parse(str[2]) : 1,
			                 (str.Length > 3 && !string.IsNullOrEmpty(str[3])) ? float.Parse(str[3]) : 1);

		return ret;
	}

	/// <summary>
	/// One parsed table row. Every nested block is created up front, so its fields can be read
	/// without null checks even when the XML lacks that element. Absent ints read -1 and absent
	/// strings read empty.
	/// </summary>
	[System.Serializable]
	public class ContEff
	{
		[System.Serializable]
		public class sApplyingText
		{
			public string Text = string.Empty;
			public TGEnums.ContEffApplyingTextTypes Type;
		}

		[System.Serializable]
		public class sBloodSucking
		{
			public TGEnums.StatTypes SuckingType;
			public float SuckingValue;
		}

		[System.Serializable]
		public class sBuff
		{
			[System.Serializable]
			public class sBuffItem
			{
				public float Calc;
				public float Value;

				public TGEnums.ContEffCalcTypes CalcType;
				public TGEnums.StatTypes Target;
			}

			/// <summary>
			/// Starts empty; LoadAsset adds one entry for each BuffItem element.
			/// </summary>
			public List<sBuffItem> BuffItems = new List<sBuffItem>();
		}

		[System.Serializable]
		public class sDOT
		{
			public float InfectProb;
			public float Value;

			public TGEnums.StatTypes CasterStat;
		}

		[System.Serializable]
		public class sDesc
		{
			public string DescSID = string.Empty;

			public string Subj = string.Empty;
			public string Type = string.Empty;
		}

		[System.Serializable]
		public class sDotHeal
		{
			public float Value;

			public TGEnums.StatTypes CasterStat;
		}

		[System.Serializable]
		public class sEffects
		{
			/// <summary>
			/// Each value stays -1 until a matching child element is parsed, and becomes 0 if that
			/// element's text is not numeric.
			/// </summary>
			public int Begin = -1, Critical = -1, End = -1, Hit = -1, Status_B = -1, Status_F = -1;
		}

		[System.Serializable]
		public class sModifySkill
		{
			public int Index = -1, To = -1;
		}

		[System.Serializable]
		public class sMorph
		{
			public int MorphTo = -1;
		}

		[System.Serializable]
		public class sSoundEffects
		{
			public int Critical = -1, Hit = -1;
		}

		[System.Serializable]
		public class sUnabled
		{
			public string Text = string.Empty;
		}

		/// <summary>
		/// These enum fields have no initializer, so a record without the matching element keeps
		/// the enum's zero value, not the fallback the mapping methods would return.
		/// </summary>
		public TGEnums.ContEffAccumTypes AccumType;
		public TGEnums.ConteffCategory Category;
		public TGEnums.ContEffTypes Type;

		/// <summary>
		/// Each flag is false unless its element is present and reads TRUE in any letter case.
		/// </summary>
		public bool IsIgnoreAni, isSummon;

		public string ApplyingAni = string.Empty, IdleAni = string.Empty, Name = string.Empty, NameSID = string.Empty, ModifyAni = string.Empty;

		public int Index = -1, Icon = -1, Time = -1;

		public sApplyingText ApplyingText = new sApplyingText();
		public sBloodSucking BloodSucking = new sBloodSucking();
		public sBuff Buff = new sBuff();
		public sDOT DOT = new sDOT();
		public sDesc Desc = new sDesc();
		public sDotHeal DotHeal = new sDotHeal();
		public sEffects Effects = new sEffects();
		public sModifySkill ModifySkill = new sModifySkill();
		public sMorph Morph = new sMorph();
		public sSoundEffects SoundEffects = new sSoundEffects();
		public sUnabled Unabled = new sUnabled();
	}
}
