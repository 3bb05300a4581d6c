/*
 * Loads passive skill definitions from XML text assets into a list of Passive objects and then
 * serves them by Index. PopulateDataTable clears the list and reads the base table followed by any
 * numbered extra tables; LoadAsset turns each Passive element and its Apply, Buff and Condition
 * children into objects, mapping enum names through the Get… helpers. The lookup dictionary is
 * filled only by ResetDictionary, so it must run after PopulateDataTable before GetPassive or
 * Passives return anything. The constructor publishes the object through the static Instance.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

public class TGPassiveskillsTable : TGTableBase
{
	/// <summary>
	/// Assigned by every constructor call, so Instance returns the most recently created table, or
	/// null before any is created.
	/// </summary>
	private static TGPassiveskillsTable _instance = null;//인스턴스

	/// <summary>
	/// Filled in file and element order by LoadAsset; passives with the same Index are all kept
	/// here, and only the dictionary drops the later ones.
	/// </summary>
	public List<TGPassiveskillsTable.Passive> m_Passives = new List<TGPassiveskillsTable.Passive>();

	/// <summary>
	/// Rebuilt from m_Passives only by ResetDictionary; it stays empty, or holds stale entries,
	/// until that call follows a load.
	/// </summary>
	private Dictionary<int, TGPassiveskillsTable.Passive> m_PassivesDict = new Dictionary<int, TGPassiveskillsTable.Passive>();



	public static TGPassiveskillsTable Instance
	{
		get
		{
			return _instance;
		}
	}

	public TGPassiveskillsTable ()
	{
		_instance = this;	
	}

	/// <summary>
	/// Matches the exact, case-sensitive name; any other text, such as "weak" or a misspelling,
	/// falls through to None and is not reported.
	/// </summary>
	private TGEnums.ConteffCategory GetConteffCategory (string typeString)
	{
		if (typeString.Equals("None")) {
			return TGEnums.ConteffCategory.None;
		}
		if (typeString.Equals("Weak")) {
			return TGEnums.ConteffCategory.Weak;
		}
		if (typeString.Equals("Slow")) {
			return TGEnums.ConteffCategory.Slow;
		}
		if (typeString.Equals("Dot")) {
			return TGEnums.ConteffCategory.Dot;
		}
		if (typeString.Equals("Bind")) {
			return TGEnums.ConteffCategory.Bind;
		}
		if (typeString.Equals("AttackAura")) {
			return TGEnums.ConteffCategory.AttackAura;
		}
		if (typeString.Equals("DefenceAura")) {
			return TGEnums.ConteffCategory.DefenceAura;
		}
		if (typeString.Equals("ActAura")) {
			return TGEnums.ConteffCategory.ActAura;
		}
		if (typeString.Equals("VitalRoar")) {
			return TGEnums.ConteffCategory.VitalRoar;
		}
		if (typeString.Equals("ArmorShield")) {
			return TGEnums.ConteffCategory.ArmorShield;
		}
		if (typeString.Equals("Taunt")) {
			return TGEnums.ConteffCategory.Taunt;
		}
		if (typeString.Equals("CriticalAura")) {
			return TGEnums.ConteffCategory.CriticalAura;
		}
		if (typeString.Equals("Frozen")) {
			return TGEnums.ConteffCategory.Frozen;
		}
		if (typeString.Equals("AttackDecrease")) {
			return TGEnums.ConteffCategory.AttackDecrease;
		}
		if (typeString.Equals("DefenceDecrease")) {
			return TGEnums.ConteffCategory.DefenceDecrease;
		}
		if (typeString.Equals("Curse")) {
			return TGEnums.ConteffCategory.Curse;
		}
		if (typeString.Equals("Frostbite")) {
			return TGEnums.ConteffCategory.Frostbite;
		}
		if (typeString.Equals("Blooding")) {
			return TGEnums.ConteffCategory.Blooding;
		}
		if (typeString.Equals("Burn")) {
			return TGEnums.ConteffCategory.Burn;
		}
		if (typeString.Equals("Poison")) {
			return TGEnums.ConteffCategory.Poison;
		}
		if (typeString.Equals("MassPoison")) {
			return TGEnums.ConteffCategory.MassPoison;
		}
		if (typeString.Equals("Ignition")) {
			return TGEnums.ConteffCategory.Ignition;
		}
		if (typeString.Equals("DotHeal")) {
			return TGEnums.ConteffCategory.DotHeal;
		}
		if (typeString.Equals("Fear")) {
			return TGEnums.ConteffCategory.Fear;
		}
		if (typeString.Equals("Sleep")) {
			return TGEnums.ConteffCategory.Sleep;
		}
		if (typeString.Equals("Stun")) {
			return TGEnums.ConteffCategory.Stun;
		}
		if (typeString.Equals("Immune")) {
			return TGEnums.ConteffCategory.Immune;
		}
		if (typeString.Equals("AllImmune")) {
			return TGEnums.ConteffCategory.AllImmune;
		}
		if (typeString.Equals("Morph")) {
			return TGEnums.ConteffCategory.Morph;
		}
		if (typeString.Equals("Darkness")) {
			return TGEnums.ConteffCategory.Darkness;
		}
		if (typeString.Equals("Lightning")) {
			return TGEnums.ConteffCategory.Lightning;
		}
		if (typeString.Equals("Chaos")) {
			return TGEnums.ConteffCategory.Chaos;
		}
		if (typeString.Equals("Charmed")) {
			return TGEnums.ConteffCategory.Charmed;
		}
		if (typeString.Equals("Bless")) {
			return TGEnums.ConteffCategory.Bless;
		}
		if (typeString.Equals("Silence")) {
			return TGEnums.ConteffCategory.Silence;
		}
		if (typeString.Equals("ItemATK")) {
			return TGEnums.ConteffCategory.ItemATK;
		}
		if (typeString.Equals("ItemDEF")) {
			return TGEnums.ConteffCategory.ItemDEF;
		}
		if (typeString.Equals("ItemHP")) {
			return TGEnums.ConteffCategory.ItemHP;
		}
		if (typeString.Equals("ItemACT")) {
			return TGEnums.ConteffCategory.ItemACT;
		}
		return TGEnums.ConteffCategory.None;
	}

	/// <summary>
	/// Unknown names fall back to Buff, so an unrecognised type cannot be told apart from a real
	/// Buff entry afterwards.
	/// </summary>
	private TGEnums.PassiveType GetPassiveType (string typeString)
	{
		if (typeString.Equals("Buff")) {
			return TGEnums.PassiveType.Buff;
		}
		if (typeString.Equals("ReAttack")) {
			return TGEnums.PassiveType.ReAttack;
		}
		if (typeString.Equals("Immune")) {
			return TGEnums.PassiveType.Immune;
		}
		if (typeString.Equals("AddBuff")) {
			return TGEnums.PassiveType.AddBuff;
		}
		if (typeString.Equals("Heal")) {
			return TGEnums.PassiveType.Heal;
		}
		if (typeString.Equals("AddDamage")) {
			return TGEnums.PassiveType.AddDamage;
		}
		if (typeString.Equals("TurnBonus")) {
			return TGEnums.PassiveType.TurnBonus;
		}
		if (typeString.Equals("GainUlti")) {
			return TGEnums.PassiveType.GainUlti;
		}
		if (typeString.Equals("BuffAttack")) {
			return TGEnums.PassiveType.BuffAttack;
		}
		if (typeString.Equals("FriendHeal")) {
			return TGEnums.PassiveType.FriendHeal;
		}
		if (typeString.Equals("AddDebuff")) {
			return TGEnums.PassiveType.AddDebuff;
		}
		return TGEnums.PassiveType.Buff;
	}

	/// <summary>
	/// Unknown names, including differently cased ones, fall back to NA.
	/// </summary>
	private TGEnums.StatTypes GetStatTypes (string typeString)
	{
		if (typeString.Equals("NA")) {
			return TGEnums.StatTypes.NA;
		}
		if (typeString.Equals("HP")) {
			return TGEnums.StatTypes.HP;
		}
		if (typeString.Equals("ATK")) {
			return TGEnums.StatTypes.ATK;
		}
		if (typeString.Equals("DEF")) {
			return TGEnums.StatTypes.DEF;
		}
		if (typeString.Equals("DPEN")) {
			return TGEnums.StatTypes.DPEN;
		}
		if (typeString.Equals("ACT")) {
			return TGEnums.StatTypes.ACT;
		}
		if (typeString.Equals("DAA")) {
			return TGEnums.StatTypes.DAA;
		}
		if (typeString.Equals("DAR")) {
			return TGEnums.StatTypes.DAR;
		}
		if (typeString.Equals("CRIT")) {
			return TGEnums.StatTypes.CRIT;
		}
		if (typeString.Equals("CRITBonus")) {
			return TGEnums.StatTypes.CRITBonus;
		}
		if (typeString.Equals("Gold")) {
			return TGEnums.StatTypes.Gold;
		}
		if (typeString.Equals("Drop")) {
			return TGEnums.StatTypes.Drop;
		}
		if (typeString.Equals("End")) {
			return TGEnums.StatTypes.End;
		}
		return TGEnums.StatTypes.NA;
	}

	/// <summary>
	/// Unknown names fall back to Always.
	/// </summary>
	private TGEnums.PassiveCondition GetPassiveCondition (string typeString)
	{
		if (typeString.Equals("Always")) {
			return TGEnums.PassiveCondition.Always;
		}
		if (typeString.Equals("Kill")) {
			return TGEnums.PassiveCondition.Kill;
		}
		if (typeString.Equals("Die")) {
			return TGEnums.PassiveCondition.Die;
		}
		if (typeString.Equals("Status")) {
			return TGEnums.PassiveCondition.Status;
		}
		if (typeString.Equals("Critical")) {
			return TGEnums.PassiveCondition.Critical;
		}
		if (typeString.Equals("HP")) {
			return TGEnums.PassiveCondition.HP;
		}
		if (typeString.Equals("Hit")) {
			return TGEnums.PassiveCondition.Hit;
		}
		return TGEnums.PassiveCondition.Always;
	}

	/// <summary>
	/// Hands out the live dictionary field, so entries callers add or remove change the table
	/// itself.
	/// </summary>
	public Dictionary<int, TGPassiveskillsTable.Passive> Passives
	{
		get
		{
			return m_PassivesDict;
		}
	}

	/// <summary>
	/// Returns null both for an Index that is not in the table and for any Index while
	/// ResetDictionary has not yet run.
	/// </summary>
	public TGPassiveskillsTable.Passive GetPassive(int Index)
	{
		Passive obj = null;
		if (!m_PassivesDict.TryGetValue(Index, out obj))
		{
			return null;
		}
		return obj;
	}

	/// <summary>
	/// When two passives share an Index the first in m_Passives wins; for example, with Index 7 in
	/// both passiveskills and passiveskills_1, the base file's entry is kept because that file is
	/// loaded first.
	/// </summary>
	public override void ResetDictionary()
	{
		m_PassivesDict.Clear();
		using (List<TGPassiveskillsTable.Passive>.Enumerator enumerator = m_Passives.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				if (!m_PassivesDict.ContainsKey(enumerator.Current.Index))
				{
					m_PassivesDict.Add(enumerator.Current.Index, enumerator.Current);
				}
			}
		}
	}

	/// <summary>
	/// Loads passiveskills, then passiveskills_1, passiveskills_2 and so on, stopping at the first
	/// number that fails to load; if _1 and _3 exist but _2 does not, _3 is never read. The
	/// dictionary is not rebuilt here.
	/// </summary>
	public override void PopulateDataTable ()
	{
		m_Passives.Clear();
		UnityEngine.Object xmlAsset = TGLoader.Load("Table/passiveskills", "txt");
		// The base table is optional: UnityEngine.Object converts to false when the reference is
		// null, and the numbered tables are still tried.
		if (xmlAsset)
		{
			LoadAsset(xmlAsset as TextAsset);
		}
		int num = 1;
		while (true)
		{
			xmlAsset = TGLoader.Load("Table/passiveskills_" + num.ToString(), "txt");
			if (xmlAsset == null)
			{
				break;
			}
			LoadAsset(xmlAsset as TextAsset);
			num++;
		}
	}

	/// <summary>
	/// Appends to m_Passives without clearing it, which lets several assets add to one table.
	/// </summary>
	private void LoadAsset(TextAsset xmlTextAsset)
	{
		XmlDocument xmlDocument = TGXmlReader.loadXml(xmlTextAsset);
		IEnumerator enumerator = xmlDocument.DocumentElement.ChildNodes.GetEnumerator();
		while (enumerator.MoveNext())
		{
			XmlNode xmlNode = (XmlNode)enumerator.Current;
			// Root children with any other element name are skipped.
			if (xmlNode.Name.Equals("Passive"))
			{
				Passive passive = new Passive();
				if (xmlNode.Attributes["Index"] != null)
				{
					int index = -1;

					var attr = xmlNode.Attributes["Index"].Value;
					// int.TryParse writes 0 when it fails, so a value such as "abc" gives Index 0,
					// not -1; only a missing attribute keeps the field's -1.
					int.TryParse(attr == null ? "-1" : attr, out index);
					passive.Index = index;
				}
				if (xmlNode.Attributes["Name"] != null)
				{
					passive.Name = xmlNode.Attributes["Name"].Value;
				}
				if (xmlNode.Attributes["NameSID"] != null)
				{
					passive.NameSID = xmlNode.Attributes["NameSID"].Value;
				}
				// An element of the same name appearing twice replaces the earlier result for
				// Apply, Buff and Condition, while unrecognised child names are ignored.
				IEnumerator enumerator2 = xmlNode.ChildNodes.GetEnumerator();
				while (enumerator2.MoveNext())
				{
					XmlNode xmlNode2 = (XmlNode)enumerator2.Current;
					if (xmlNode2.Name.Equals("Apply"))
					{
						Passive.sApply sApply = new Passive.sApply();
						IEnumerator enumerator3 = xmlNode2.ChildNodes.GetEnumerator();
						while (enumerator3.MoveNext())
						{
							XmlNode xmlNode3 = (XmlNode)enumerator3.Current;
							if (xmlNode3.Name.Equals("CommonValue"))
							{
								// The -1 preset is overwritten by TryParse, which stores 0 for
								// empty or non-numeric text, so -1 survives only when no
								// CommonValue element exists.
								sApply.CommonValue = -1;
								int.TryParse(xmlNode3.InnerText != null ? xmlNode3.InnerText : "-1", out sApply.CommonValue);
							}
							else if (xmlNode3.Name.Equals("ContValue"))
							{
								sApply.ContValue = -1;
								int.TryParse(xmlNode3.InnerText != null ? xmlNode3.InnerText : "-1", out sApply.ContValue);
							}
							else if (xmlNode3.Name.Equals("StatusValue"))
							{
								sApply.StatusValue = GetConteffCategory(xmlNode3.InnerText);
							}
							else if (xmlNode3.Name.Equals("Type"))
							{
								sApply.Type = GetPassiveType(xmlNode3.InnerText);
							}
						}
						passive.Apply = sApply;
					}
					else if (xmlNode2.Name.Equals("Buff"))
					{
						// BuffItems accumulate across every BuffItem child of this one Buff
						// element; a second Buff element builds a fresh list and replaces the
						// first.
						Passive.sBuff sBuff = new Passive.sBuff();
						IEnumerator enumerator3 = xmlNode2.ChildNodes.GetEnumerator();
						while (enumerator3.MoveNext())
						{
							XmlNode xmlNode4 = (XmlNode)enumerator3.Current;
							if (xmlNode4.Name.Equals("BuffItem"))
							{
								Passive.sBuff.sBuffItem sBuffItem = new Passive.sBuff.sBuffItem();
								IEnumerator enumerator4 = xmlNode4.ChildNodes.GetEnumerator();
								while (enumerator4.MoveNext())
								{
									XmlNode xmlNode5 = (XmlNode)enumerator4.Current;
									if (xmlNode5.Name.Equals("Target"))
									{
										sBuffItem.Target = GetStatTypes(xmlNode5.InnerText);
									}
									else if (xmlNode5.Name.Equals("Value"))
									{
										sBuffItem.Value = 0f;
										// Parsed with the invariant culture's number format, so the
										// decimal separator is always a point on every device.
										float.TryParse(xmlNode5.InnerText != null ? xmlNode5.InnerText : "0", NumberStyles.Float, CultureInfo.InvariantCulture, out sBuffItem.Value);
									}
								}
								// Items are added even when Target or Value is missing; they then
								// hold the enum's default value and 0.
								sBuff.BuffItems.Add(sBuffItem);
							}
						}
						passive.Buff = sBuff;
					}
					else if (xmlNode2.Name.Equals("Condition") )
					{
						Passive.sCondition sCondition = new Passive.sCondition();
						IEnumerator enumerator3 = xmlNode2.ChildNodes.GetEnumerator();
						while (enumerator3.MoveNext())
						{
							XmlNode xmlNode6 = (XmlNode)enumerator3.Current;
							if (xmlNode6.Name.Equals("CommonValue"))
							{
								sCondition.CommonValue = -1;
								int.TryParse(xmlNode6.InnerText != null ? xmlNode6.InnerText : "-1", out sCondition.CommonValue);
							}
							else if (xmlNode6.Name.Equals("StatusValue"))
							{
								sCondition.StatusValue = GetConteffCategory(xmlNode6.InnerText);
							}
							else if (xmlNode6.Name.Equals("Type"))
							{
								sCondition.Type = GetPassiveCondition(xmlNode6.InnerText);
							}
						}
						passive.Condition = sCondition;
					}
					else if (xmlNode2.Name.Equals("DescSID"))
					{
						passive.DescSID = xmlNode2.InnerText;
					}
					else if (xmlNode2.Name.Equals("Icon"))
					{
						passive.Icon = -1;
						int iconInt = -1;
						// Empty or non-numeric text gives an Icon of 0 rather than -1, for the
						// same TryParse reason.
						int.TryParse(xmlNode2.InnerText != null ? xmlNode2.InnerText : "-1", out iconInt);
						passive.Icon = iconInt;
					}
				}
				// Added even with no Index attribute, so such a passive reaches the dictionary
				// under key -1.
				m_Passives.Add(passive);
			}
		}
	}

	/// <summary>
	/// The first component is required: float.Parse throws on empty or non-numeric text and uses
	/// the current thread culture, unlike the invariant parse of buff values. A missing or empty
	/// second component becomes 1, so "2.5" gives (2.5, 1).
	/// </summary>
	private Vector2 GetVector2 (string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		Vector2 result = new Vector2(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]));
		return result;
	}

	/// <summary>
	/// Missing or empty components after the first become 1; for example "3,,4" gives (3, 1, 4) and
	/// "3" gives (3, 1, 1).
	/// </summary>
	private Vector3 GetVector3 (string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		Vector3 result = new Vector3(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]), (array.Length <= 2 || string.IsNullOrEmpty(array[2])) ? 1f : float.Parse(array[2]));
		return result;
	}

	/// <summary>
	/// Same rule over four components: "1,2" gives (1, 2, 1, 1).
	/// </summary>
	private Vector4 GetVector4 (string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		Vector4 result = new Vector4(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]), (array.Length <= 2 || string.IsNullOrEmpty(array[2])) ? 1f : float.Parse(array[2]), (array.Length <= 3 || string.IsNullOrEmpty(array[3])) ? 1f : float.Parse(array[3]));
		return result;
	}

	[Serializable]
	public class Passive 	{
		
		[Serializable]
		public class sApply
		{
			/// <summary>
			/// Keeps -1 only when the Apply element has no CommonValue child; parsed text that
			/// fails becomes 0.
			/// </summary>
			public int CommonValue = -1;

			public int ContValue = -1;

			public TGEnums.ConteffCategory StatusValue;

			public TGEnums.PassiveType Type;
		}

		[Serializable]
		public class sBuff
		{
			[Serializable]
			public class sBuffItem
			{
				public TGEnums.StatTypes Target;

				public float Value;
			}

			/// <summary>
			/// Never replaced in place; LoadAsset swaps in a whole new sBuff with its own list.
			/// </summary>
			public List<TGPassiveskillsTable.Passive.sBuff.sBuffItem> BuffItems = new List<TGPassiveskillsTable.Passive.sBuff.sBuffItem>();
		}

		[Serializable]
		public class sCondition 		{
			public int CommonValue = -1;

			public TGEnums.ConteffCategory StatusValue;

			public TGEnums.PassiveCondition Type;
		}

		/// <summary>
		/// Present even when the XML has no Apply, Buff or Condition element, so those readers get
		/// default-valued objects instead of null.
		/// </summary>
		public TGPassiveskillsTable.Passive.sApply Apply = new TGPassiveskillsTable.Passive.sApply();

		public TGPassiveskillsTable.Passive.sBuff Buff = new TGPassiveskillsTable.Passive.sBuff();

		public TGPassiveskillsTable.Passive.sCondition Condition = new TGPassiveskillsTable.Passive.sCondition();

		public string DescSID = string.Empty;

		public int Icon = -1;

		public int Index = -1;

		public string Name = string.Empty;

		public string NameSID = string.Empty;	}

}
