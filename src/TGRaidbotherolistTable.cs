/*
 * Loads Stage rows from the Table/raidbotherolist text asset and from any numbered follow-on
 * assets into the flat list m_Stages. PopulateDataTable clears the list and passes each asset to
 * LoadAsset, which turns every Stage element into a Stage along with its Character children.
 * GetStage and Stages read only m_StagesDict, so they see freshly loaded rows only after
 * ResetDictionary rebuilds it from the list. The constructor publishes the newest instance through
 * the static Instance property.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

public class TGRaidbotherolistTable : TGTableBase
{
	/// <summary>
	/// Set by the constructor, so Instance returns the most recently constructed table, or null
	/// before any exists.
	/// </summary>
	private static TGRaidbotherolistTable _instance;
	
	public List<Stage> m_Stages = new List<Stage>();
	/// <summary>
	/// Rebuilt from m_Stages by ResetDictionary and left empty or stale until then.
	/// </summary>
	private Dictionary<int, Stage> m_StagesDict = new Dictionary<int, Stage>();
	
	public TGRaidbotherolistTable()
	{
		_instance = this;
	}
	
	public static TGRaidbotherolistTable Instance
	{
		get
		{
			return _instance;
		}
	}
	
	public Dictionary<int, Stage> Stages
	{
		get
		{
			return m_StagesDict;
		}
	}
	
	/// <summary>
	/// Returns null when the dictionary lacks the key, which includes rows loaded after the last
	/// ResetDictionary.
	/// </summary>
	public Stage GetStage(int Index)
	{
		Stage outStage = null;
		if(m_StagesDict.TryGetValue(Index, out outStage) == false)
		{
			return null;
		}
		
		return outStage;
	}
	
	
	public override void ResetDictionary()
	{
		m_StagesDict.Clear();
		
		foreach(Stage stage in m_Stages)
		{
			// The first row with a given Index wins, and later duplicates stay in m_Stages but
			// cannot be reached by key. Rows without an Index attribute all share -1, so only the
			// first of them is indexed.
			if(m_StagesDict.ContainsKey(stage.Index))
			{
				continue;
			}
			
			m_StagesDict.Add(stage.Index, stage);
		}
	}

	[System.Serializable]
	public class Stage
	{
		public List<sCharacter> Characters = new List<sCharacter>();
		public System.String Difficulty = string.Empty;
		public System.Int32 Bot_Lv_Max = -1;
		public System.Int32 Bot_Lv_Min = -1;
		public System.Int32 Formation_ID_1 = -1;
		public System.Int32 Formation_ID_2 = -1;
		public System.Int32 Formation_ID_3 = -1;
		public System.Int32 Formation_ID_4 = -1;
		public System.Int32 Formation_LV_Max = -1;
		public System.Int32 Formation_LV_Min = -1;
		public System.Int32 Index = -1;


		[System.Serializable]
		public class sCharacter
		{
			public string Name = string.Empty;
			public int CharIndex = -1;

		}

	}

	
	
	
	public override void PopulateDataTable()
	{      
		m_Stages.Clear();
		
        UnityEngine.Object baseTable = TGLoader.Load("Table/raidbotherolist", "txt");
        // Unity's Object bool conversion skips a missing base asset, and the numbered assets are
        // still tried.
        if (baseTable)
        {
		    LoadAsset(baseTable as TextAsset);
        }
		
		int subTableIdx = 1;
		// Probes raidbotherolist_1, _2 and so on, and stops at the first missing number, so with
		// _1 and _3 present but _2 absent, _3 is never read.
		while(true)
		{
            baseTable = TGLoader.Load("Table/raidbotherolist_" + subTableIdx.ToString(), "txt");
			if(baseTable == null)
			{
				break; // No more subTables
			}

			LoadAsset(baseTable as TextAsset);
			
			subTableIdx++;
		}
	}
	
	void LoadAsset(TextAsset xmlTextAsset)
	{
		XmlDocument xml = TGXmlReader.loadXml(xmlTextAsset);
		foreach (XmlNode Node in xml.DocumentElement.ChildNodes)
		{		
	
			// Only direct children of the root named Stage become rows; comment nodes and elements
			// with other names are skipped.
			if (Node.Name.Equals("Stage"))
			{
				Stage item = new Stage(); 
				

				if(Node.Attributes["Bot_Lv_Max"] != null)
				{
					// The reset to -1 matters only when the attribute exists. int.TryParse writes
					// 0 on failure, so Bot_Lv_Max="abc" ends as 0 while a missing attribute keeps
					// -1; every integer attribute below behaves the same way.
					item.Bot_Lv_Max = -1;
					int.TryParse(Node.Attributes["Bot_Lv_Max"].Value != null ? Node.Attributes["Bot_Lv_Max"].Value: "-1", out item.Bot_Lv_Max);
				}

				if(Node.Attributes["Bot_Lv_Min"] != null)
				{
					item.Bot_Lv_Min = -1;
					int.TryParse(Node.Attributes["Bot_Lv_Min"].Value != null ? Node.Attributes["Bot_Lv_Min"].Value: "-1", out item.Bot_Lv_Min);
				}

				if(Node.Attributes["Difficulty"] != null)
				{
					item.Difficulty = Node.Attributes["Difficulty"].Value;
				}

				if(Node.Attributes["Formation_ID_1"] != null)
				{
					item.Formation_ID_1 = -1;
					int.TryParse(Node.Attributes["Formation_ID_1"].Value != null ? Node.Attributes["Formation_ID_1"].Value: "-1", out item.Formation_ID_1);
				}

				if(Node.Attributes["Formation_ID_2"] != null)
				{
					item.Formation_ID_2 = -1;
					int.TryParse(Node.Attributes["Formation_ID_2"].Value != null ? Node.Attributes["Formation_ID_2"].Value: "-1", out item.Formation_ID_2);
				}

				if(Node.Attributes["Formation_ID_3"] != null)
				{
					item.Formation_ID_3 = -1;
					int.TryParse(Node.Attributes["Formation_ID_3"].Value != null ? Node.Attributes["Formation_ID_3"].Value: "-1", out item.Formation_ID_3);
				}

				if(Node.Attributes["Formation_ID_4"] != null)
				{
					item.Formation_ID_4 = -1;
					int.TryParse(Node.Attributes["Formation_ID_4"].Value != null ? Node.Attributes["Formation_ID_4"].Value: "-1", out item.Formation_ID_4);
				}

				if(Node.Attributes["Formation_LV_Max"] != null)
				{
					item.Formation_LV_Max = -1;
					int.TryParse(Node.Attributes["Formation_LV_Max"].Value != null ? Node.Attributes["Formation_LV_Max"].Value: "-1", out item.Formation_LV_Max);
				}

				if(Node.Attributes["Formation_LV_Min"] != null)
				{
					item.Formation_LV_Min = -1;
					int.TryParse(Node.Attributes["Formation_LV_Min"].Value != null ? Node.Attributes["Formation_LV_Min"].Value: "-1", out item.Formation_LV_Min);
				}

				if(Node.Attributes["Index"] != null)
				{
					item.Index = -1;
					int.TryParse(Node.Attributes["Index"].Value != null ? Node.Attributes["Index"].Value: "-1", out item.Index);
				}

				

				foreach(XmlNode SubNode in Node.ChildNodes)
				{ //child
					// Other child names, including comment nodes, are ignored. A Character with no
					// attributes still adds an entry with CharIndex -1 and an empty Name.
					if(SubNode.Name.Equals("Character"))
					{
						Stage.sCharacter subItem = new Stage.sCharacter();

						if(SubNode.Attributes["CharIndex"] != null)
						{
							subItem.CharIndex = -1;
							int.TryParse(SubNode.Attributes["CharIndex"].Value != null ? SubNode.Attributes["CharIndex"].Value: "-1", out subItem.CharIndex);
						}

						if(SubNode.Attributes["Name"] != null)
						{
							subItem.Name = SubNode.Attributes["Name"].Value;
						}

						item.Characters.Add(subItem);
				    }
			    }


				m_Stages.Add(item);
		    }

         }
    }


	/// <summary>
	/// Splits on commas. The first part is required, and float.Parse throws if it is empty or not a
	/// number. A missing or empty second part becomes 1, so "4" gives (4, 1).
	/// </summary>
	private UnityEngine.Vector2 GetVector2(string data)
	{
		string[] split = data.Split(',');
		UnityEngine.Vector2 vector = new UnityEngine.Vector2(float.Parse(split[0]), (split.Length > 1 && !string.IsNullOrEmpty(split[1]))? float.Parse(split[1]): 1);
		return vector;
	}
	
	/// <summary>
	/// Applies the same rule to three parts, so "2,,5" gives (2, 1, 5).
	/// </summary>
	private UnityEngine.Vector3 GetVector3(string data)
	{
		string[] split = data.Split(',');
		UnityEngine.Vector3 vector = new UnityEngine.Vector3(float.Parse(split[0]), (split.Length > 1 && !string.IsNullOrEmpty(split[1]))? float.Parse(split[1]): 1, (split.Length > 2 && !string.IsNullOrEmpty(split[2]))? float.Parse(split[2]): 1);
		return vector;
	}
	
	/// <summary>
	/// Applies the same rule to four parts, so "3" gives (3, 1, 1, 1); float.Parse uses the current
	/// culture.
	/// </summary>
	private UnityEngine.Vector4 GetVector4(string data)
	{ 
		string[] split = data.Split(',');
		UnityEngine.Vector4 vector = new UnityEngine.Vector4(float.Parse(split[0]), (split.Length > 1 && !string.IsNullOrEmpty(split[1]))? float.Parse(split[1]): 1, (split.Length > 2 && !string.IsNullOrEmpty(split[2]))? float.Parse(split[2]): 1, (split.Length > 3 && !string.IsNullOrEmpty(split[3]))? float.Parse(split[3]): 1);
		return vector;
	}
}
