/*
 * Loads dungeon definitions from the XML resource "Table/dungeons" and its numbered follow-ons
 * into m_Dungeons. It serves them by Index through a dictionary that ResetDictionary rebuilds from
 * the list. Each Dungeon element supplies Index, Name and NameSID as attributes; the rest comes
 * from child elements, including a nested level range, a reward list and scout settings.
 * Enum-valued text goes through the two mapping helpers, which fall back to a fixed value for
 * unknown text. PopulateDataTable leaves the dictionary alone, so lookups reflect loaded rows only
 * after ResetDictionary.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public class TGDungeonsTable : TGTableBase
{
	/// <summary>
	/// Null until constructed; after that it is the most recently constructed table.
	/// </summary>
	private static TGDungeonsTable _instance = null;
	
	[Serializable]
	public class Dungeon
	{
		public int AttachField = -1;
		public int AttachTown = -1;
		public string BG = string.Empty;
		public int BGM = -1;
		public string Banner = string.Empty;
		public int ConquerCondition = -1;
		public int ConquerOp = -1;
		public int DispChar = -1;
		public int Index = -1;
		public int LinkTown = -1;
		/// <summary>
		/// Max and Min stay -1 when their attributes are absent from the LvRange element.
		/// </summary>
		[Serializable]
		public class sLvRange{
			public int Max = -1;
			public int Min = -1;
			
			
		}
		/// <summary>
		/// Replaced by the last LvRange element parsed; stays a -1/-1 range if there is none.
		/// </summary>
		public sLvRange LvRange = new sLvRange();
		public int MassiveIndex = -1;
		public string Name = string.Empty;
		public string NameSID = string.Empty;
		public string Prefab = string.Empty;
		public string RaidHomeButton = string.Empty;
		[Serializable]
		public class sReward{
			public int Count = -1;
			/// <summary>
			/// Holds default(TGEnums.LoginRewardType) when the Reward has no RewardType element.
			/// </summary>
			public TGEnums.LoginRewardType RewardType;
			public int Value = -1;
			
			
		}
		/// <summary>
		/// One entry per Reward element, in document order; empty when there are none.
		/// </summary>
		public List<sReward> Rewards = new List<sReward>();
		[Serializable]
		public class sScout{
			public int Mins = -1;
			public int SuperGodStone = -1;
			public bool isPossible;
			
			
		}
		/// <summary>
		/// Replaced by the last Scout element; isPossible is false unless set.
		/// </summary>
		public sScout Scout = new sScout();
		/// <summary>
		/// Holds default(TGEnums.DungeonTypes) when no Type element is present.
		/// </summary>
		public TGEnums.DungeonTypes Type;
		public bool isMassive;
		
	}
	public List<Dungeon> m_Dungeons = new List<Dungeon>();
	private Dictionary< int, Dungeon > m_DungeonsDict = new Dictionary< int, Dungeon >();
	
	
	//----------------FUNCTIONS-----------------------
	public TGDungeonsTable() 
	{
		_instance = this;
	}

	public static TGDungeonsTable Instance {
		get { return _instance; }
	}

	//--Wrapper functions for enum parsing
	
	TGEnums.LoginRewardType GetLoginRewardType(String typeString)
	{
		// Exact, case-sensitive match; unknown text falls back to Hero, so "gold" maps to Hero
		// rather than Gold.
		if(typeString.Equals("Hero"))
			return TGEnums.LoginRewardType.Hero;
		else if(typeString.Equals("Item"))
			return TGEnums.LoginRewardType.Item;
		else if(typeString.Equals("Gold"))
			return TGEnums.LoginRewardType.Gold;
		else if(typeString.Equals("GodStone"))
			return TGEnums.LoginRewardType.GodStone;
		else if(typeString.Equals("SuperGodStone"))
			return TGEnums.LoginRewardType.SuperGodStone;
		else
			return TGEnums.LoginRewardType.Hero;
	}

	TGEnums.DungeonTypes GetDungeonTypes(String typeString)
	{
		// Matches the same way as GetLoginRewardType; unknown text, including "raid" in lower
		// case, falls back to Arena.
		if(typeString.Equals("Arena"))
			return TGEnums.DungeonTypes.Arena;
		else if(typeString.Equals("Normal"))
			return TGEnums.DungeonTypes.Normal;
		else if(typeString.Equals("Instance"))
			return TGEnums.DungeonTypes.Instance;
		else if(typeString.Equals("Raid"))
			return TGEnums.DungeonTypes.Raid;
		else if(typeString.Equals("Roaming"))
			return TGEnums.DungeonTypes.Roaming;
		else if(typeString.Equals("Event"))
			return TGEnums.DungeonTypes.Event;
		else if(typeString.Equals("Quest"))
			return TGEnums.DungeonTypes.Quest;
		else if(typeString.Equals("Dev"))
			return TGEnums.DungeonTypes.Dev;
		else if(typeString.Equals("Singleraid"))
			return TGEnums.DungeonTypes.Singleraid;
		else
			return TGEnums.DungeonTypes.Arena;
	}

	public Dictionary<int, Dungeon> Dungeons
	{
		get { return m_DungeonsDict; }
	}
	
	public Dungeon GetDungeon(int Index) {
		Dungeon tableData = null;
		if(!m_DungeonsDict.TryGetValue(Index,out tableData))
			return null;
		return tableData;
	}
	
	public override void ResetDictionary () {
        m_DungeonsDict.Clear();
        foreach(Dungeon data in m_Dungeons) {
            // The first row wins for a repeated Index; later ones are skipped so Add cannot throw.
            if (m_DungeonsDict.ContainsKey(data.Index)) {
                continue;
            }
            m_DungeonsDict.Add(data.Index, data);
        }
	}
	
	public override void PopulateDataTable () {
		m_Dungeons.Clear();
		
		UnityEngine.Object	locRes				= TGLoader.Load("Table/dungeons", "txt");
		
		if(locRes)
			LoadAsset(locRes as TextAsset);
		
		// Reads _1, _2 and so on until the first missing number; their rows append after the base
		// file's rows.
		int nextIndex = 1;
		//Load again if resource with sequence suffix exist
		while(true) {
			locRes = TGLoader.Load("Table/dungeons" + "_" + nextIndex.ToString(), "txt");
			
			if(locRes == null) break;
			
			LoadAsset(locRes as TextAsset);
			nextIndex++;
		}
		
	}
	
	private void LoadAsset(TextAsset xmlTextAsset)
	{
		XmlDocument xmlDocument 	= TGXmlReader.loadXml(xmlTextAsset);
		
		XmlNode root = xmlDocument.DocumentElement;
		foreach(XmlNode node in root.ChildNodes)
		{
			if(node.Name.Equals("Dungeon"))
			{
				Dungeon tableData = new Dungeon();
				if(node.Attributes["Index"] != null)
				{
					tableData.Index = -1;
					// A present but non-numeric Index becomes 0 because TryParse writes 0 on
					// failure; only an absent attribute keeps -1.
					int.TryParse(((node.Attributes["Index"].Value!=null)?node.Attributes["Index"].Value:"-1"), out tableData.Index);
				}
				if(node.Attributes["Name"] != null)
				{
					tableData.Name = node.Attributes["Name"].Value;
				}
				if(node.Attributes["NameSID"] != null)
				{
					tableData.NameSID = node.Attributes["NameSID"].Value;
				}
				// Children are matched by exact name. Unknown names are ignored, and a repeated
				// scalar element overwrites the earlier value.
				foreach(XmlNode node3 in node.ChildNodes) {
					if(node3.Name.Equals("AttachField"))
					{
						tableData.AttachField = -1;
						// This reset-then-TryParse pattern repeats for every integer field: empty
						// or non-numeric text yields 0, e.g. <BGM></BGM> stores 0, not -1.
						int.TryParse(((node3.InnerText!=null)?node3.InnerText:"-1"), out tableData.AttachField);
					}
					else if(node3.Name.Equals("AttachTown"))
					{
						tableData.AttachTown = -1;
						int.TryParse(((node3.InnerText!=null)?node3.InnerText:"-1"), out tableData.AttachTown);
					}
					else if(node3.Name.Equals("BG"))
					{
						
						// String fields take the element text as-is, with no trimming.
						tableData.BG = node3.InnerText;
					}
					else if(node3.Name.Equals("BGM"))
					{
						tableData.BGM = -1;
						int.TryParse(((node3.InnerText!=null)?node3.InnerText:"-1"), out tableData.BGM);
					}
					else if(node3.Name.Equals("Banner"))
					{
						
						tableData.Banner = node3.InnerText;
					}
					else if(node3.Name.Equals("ConquerCondition"))
					{
						tableData.ConquerCondition = -1;
						int.TryParse(((node3.InnerText!=null)?node3.InnerText:"-1"), out tableData.ConquerCondition);
					}
					else if(node3.Name.Equals("ConquerOp"))
					{
						tableData.ConquerOp = -1;
						int.TryParse(((node3.InnerText!=null)?node3.InnerText:"-1"), out tableData.ConquerOp);
					}
					else if(node3.Name.Equals("DispChar"))
					{
						tableData.DispChar = -1;
						int.TryParse(((node3.InnerText!=null)?node3.InnerText:"-1"), out tableData.DispChar);
					}
					else if(node3.Name.Equals("LinkTown"))
					{
						tableData.LinkTown = -1;
						int.TryParse(((node3.InnerText!=null)?node3.InnerText:"-1"), out tableData.LinkTown);
					}
					else if(node3.Name.Equals("LvRange"))
					{
						Dungeon.sLvRange itemLvRange = new Dungeon.sLvRange();
						// Level bounds come from attributes of the LvRange element, not from child
						// elements.
						if(node3.Attributes["Max"] != null)
						{
							itemLvRange.Max = -1;
							int.TryParse(((node3.Attributes["Max"].Value!=null)?node3.Attributes["Max"].Value:"-1"), out itemLvRange.Max);
						}
						if(node3.Attributes["Min"] != null)
						{
							itemLvRange.Min = -1;
							int.TryParse(((node3.Attributes["Min"].Value!=null)?node3.Attributes["Min"].Value:"-1"), out itemLvRange.Min);
						}
						foreach(XmlNode node4 in node3.ChildNodes) {
						}
						tableData.LvRange = itemLvRange;
					}
					else if(node3.Name.Equals("MassiveIndex"))
					{
						tableData.MassiveIndex = -1;
						int.TryParse(((node3.InnerText!=null)?node3.InnerText:"-1"), out tableData.MassiveIndex);
					}
					else if(node3.Name.Equals("Prefab"))
					{
						
						tableData.Prefab = node3.InnerText;
					}
					else if(node3.Name.Equals("RaidHomeButton"))
					{
						
						tableData.RaidHomeButton = node3.InnerText;
					}
					else if(node3.Name.Equals("Reward"))
					{
						Dungeon.sReward item_Reward = new Dungeon.sReward();
						// Unrecognised children of a Reward are ignored; an absent Count or Value
						// stays -1.
						foreach(XmlNode node4 in node3.ChildNodes) {
							if(node4.Name.Equals("Count"))
							{
								item_Reward.Count = -1;
								int.TryParse(((node4.InnerText!=null)?node4.InnerText:"-1"), out item_Reward.Count);
							}
							else if(node4.Name.Equals("RewardType"))
							{
								item_Reward.RewardType = GetLoginRewardType(node4.InnerText);
							}
							else if(node4.Name.Equals("Value"))
							{
								item_Reward.Value = -1;
								int.TryParse(((node4.InnerText!=null)?node4.InnerText:"-1"), out item_Reward.Value);
							}
						}
						tableData.Rewards.Add(item_Reward);
					}
					else if(node3.Name.Equals("Scout"))
					{
						Dungeon.sScout itemScout = new Dungeon.sScout();
						foreach(XmlNode node4 in node3.ChildNodes) {
							if(node4.Name.Equals("Mins"))
							{
								itemScout.Mins = -1;
								int.TryParse(((node4.InnerText!=null)?node4.InnerText:"-1"), out itemScout.Mins);
							}
							else if(node4.Name.Equals("SuperGodStone"))
							{
								itemScout.SuperGodStone = -1;
								int.TryParse(((node4.InnerText!=null)?node4.InnerText:"-1"), out itemScout.SuperGodStone);
							}
							else if(node4.Name.Equals("isPossible"))
							{
								// Case-insensitive match on "true": "True" gives true, while "1"
								// or "yes" give false.
								itemScout.isPossible = (node4.InnerText.ToUpper().Equals("TRUE"));
							}
						}
						tableData.Scout = itemScout;
					}
					else if(node3.Name.Equals("Type"))
					{
						tableData.Type = GetDungeonTypes(node3.InnerText);
					}
					else if(node3.Name.Equals("isMassive"))
					{
						
						// Uses the same true/false rule as Scout.isPossible.
						tableData.isMassive = (node3.InnerText.ToUpper().Equals("TRUE"));
					}
				}
				
				
				
				
				// Rows are kept even without an Index attribute; such rows are keyed as -1 by
				// ResetDictionary.
				m_Dungeons.Add(tableData);
			}
			
		}
		
	}
	
	/// <summary>
	/// Missing or empty components after the first default to 1.0; float.Parse throws on
	/// non-numeric text.
	/// </summary>
	Vector2 GetVector2(String data) {
		string[] array = data.Split(',');
		Vector2 ret = new Vector2(float.Parse(array[0]), ((array.Length > 1 && !string.IsNullOrEmpty(array[1]))? float.Parse(array[1]): 1.0f));
		return ret;
	}
	
	Vector3 GetVector3(String data) {
		string[] array = data.Split(',');
		Vector3 ret = new Vector3(float.Parse(array[0]), ((array.Length > 1 && !string.IsNullOrEmpty(array[1]))? float.Parse(array[1]): 1.0f),((array.Length > 2 && !string.IsNullOrEmpty(array[2]))? float.Parse(array[2]): 1.0f));
		return ret;
	}
	
	Vector4 GetVector4(String data) {
		string[] array = data.Split(',');
		Vector4 ret = new Vector4(float.Parse(array[0]), ((array.Length > 1 && !string.IsNullOrEmpty(array[1]))? float.Parse(array[1]): 1.0f),((array.Length > 2 && !string.IsNullOrEmpty(array[2]))? float.Parse(array[2]): 1.0f),((array.Length > 3 && !string.IsNullOrEmpty(array[3]))? float.Parse(array[3]): 1.0f));
		return ret;
	}
}
