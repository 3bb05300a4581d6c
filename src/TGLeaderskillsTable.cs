using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Leader skills read from the leaderskills file. A skill's Effects apply to the party members
/// that meet its Condition (an attribute, or All): each effect raises one stat by Value, a
/// fraction (0.1 is 10%). The dictionary is filled only by ResetDictionary.
/// </summary>
public class TGLeaderskillsTable : TGTableBase
{
	private static TGLeaderskillsTable _instance;

	public List<TGLeaderskillsTable.LeaderSkill> m_LeaderSkills = new List<TGLeaderskillsTable.LeaderSkill>();
	private Dictionary<int, TGLeaderskillsTable.LeaderSkill> m_LeaderSkillsDict = new Dictionary<int, TGLeaderskillsTable.LeaderSkill>();

	[Serializable]
	public class LeaderSkill
	{
		public int Index = -1;
		public string Name = string.Empty;
		public string NameSID = string.Empty;
		public string Desc = string.Empty;
		public int Icon = -1;
		public TGEnums.LeaderSkillTypes Condition;
		public List<sEffect> Effects = new List<sEffect>();

		[Serializable]
		public class sEffect
		{
			public TGEnums.StatTypes Stat;
			public float Value;
		}
	}

	public TGLeaderskillsTable()
	{
		TGLeaderskillsTable._instance = this;
	}

	public static TGLeaderskillsTable Instance
	{
		get
		{
			return TGLeaderskillsTable._instance;
		}
	}

	public Dictionary<int, TGLeaderskillsTable.LeaderSkill> LeaderSkills
	{
		get
		{
			return this.m_LeaderSkillsDict;
		}
	}

	/// <summary>
	/// Returns null for an unknown Index, such as the -1 of a hero without a leader skill.
	/// </summary>
	public TGLeaderskillsTable.LeaderSkill GetLeaderSkill(int Index)
	{
		TGLeaderskillsTable.LeaderSkill result = null;
		return (!this.m_LeaderSkillsDict.TryGetValue(Index, out result)) ? null : result;
	}

	/// <summary>
	/// The first row with a given Index wins.
	/// </summary>
	public override void ResetDictionary()
	{
		this.m_LeaderSkillsDict.Clear();
		foreach (TGLeaderskillsTable.LeaderSkill skill in this.m_LeaderSkills)
		{
			if (!this.m_LeaderSkillsDict.ContainsKey(skill.Index))
			{
				this.m_LeaderSkillsDict.Add(skill.Index, skill);
			}
		}
	}

	/// <summary>
	/// Enum values are read by name; an unknown name gives the enum's first value (NA).
	/// </summary>
	public override void PopulateDataTable()
	{
		this.m_LeaderSkills.Clear();
		XmlDocument xmlDocument = TGXmlReader.loadXml(TGLoader.Load("Table/leaderskills", "txt") as TextAsset);
		foreach (object obj in xmlDocument.DocumentElement.ChildNodes)
		{
			XmlNode xmlNode = (XmlNode)obj;
			if (!xmlNode.Name.Equals("LeaderSkill"))
			{
				continue;
			}
			TGLeaderskillsTable.LeaderSkill skill = new TGLeaderskillsTable.LeaderSkill();
			if (xmlNode.Attributes["Index"] != null)
			{
				int.TryParse(xmlNode.Attributes["Index"].Value, out skill.Index);
			}
			if (xmlNode.Attributes["Name"] != null)
			{
				skill.Name = xmlNode.Attributes["Name"].Value;
			}
			if (xmlNode.Attributes["NameSID"] != null)
			{
				skill.NameSID = xmlNode.Attributes["NameSID"].Value;
			}
			foreach (object obj2 in xmlNode.ChildNodes)
			{
				XmlNode xmlNode2 = (XmlNode)obj2;
				if (xmlNode2.Name.Equals("Condition"))
				{
					Enum.TryParse(xmlNode2.InnerText, out skill.Condition);
				}
				else if (xmlNode2.Name.Equals("Desc"))
				{
					skill.Desc = xmlNode2.InnerText;
				}
				else if (xmlNode2.Name.Equals("Icon"))
				{
					int.TryParse(xmlNode2.InnerText, out skill.Icon);
				}
				else if (xmlNode2.Name.Equals("Effects"))
				{
					foreach (object obj3 in xmlNode2.ChildNodes)
					{
						XmlNode xmlNode3 = (XmlNode)obj3;
						if (!xmlNode3.Name.Equals("Effect"))
						{
							continue;
						}
						LeaderSkill.sEffect effect = new LeaderSkill.sEffect();
						foreach (object obj4 in xmlNode3.ChildNodes)
						{
							XmlNode xmlNode4 = (XmlNode)obj4;
							if (xmlNode4.Name.Equals("Stat"))
							{
								Enum.TryParse(xmlNode4.InnerText, out effect.Stat);
							}
							else if (xmlNode4.Name.Equals("Value"))
							{
								float.TryParse(xmlNode4.InnerText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out effect.Value);
							}
						}
						skill.Effects.Add(effect);
					}
				}
			}
			this.m_LeaderSkills.Add(skill);
		}
	}
}
