/*
 * Loads Rarity rows from the Table/rarities text asset and its numbered follow-on assets into
 * m_Raritys. After ResetDictionary runs, the rows are indexed by Index for GetRarity and Raritys.
 * Index, Name and RarityID come from attributes, while MaxLevel comes from the text of a child
 * element. The constructor makes the newest instance the one that Instance returns.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

public class TGRaritiesTable : TGTableBase
{
	private static TGRaritiesTable _instance;
	
	public List<Rarity> m_Raritys = new List<Rarity>();
	/// <summary>
	/// Reflects m_Raritys only as of the last ResetDictionary, and a duplicate Index keeps the
	/// first row.
	/// </summary>
	private Dictionary<int, Rarity> m_RaritysDict = new Dictionary<int, Rarity>();
	
	public TGRaritiesTable()
	{
		_instance = this;
	}
	
	public static TGRaritiesTable Instance
	{
		get
		{
			return _instance;
		}
	}
	
	public Dictionary<int, Rarity> Raritys
	{
		get
		{
			return m_RaritysDict;
		}
	}
	
	public Rarity GetRarity(int Index)
	{
		Rarity outRarity = null;
		if(m_RaritysDict.TryGetValue(Index, out outRarity) == false)
		{
			return null;
		}
		
		return outRarity;
	}
	
	
	public override void ResetDictionary()
	{
		m_RaritysDict.Clear();
		
		foreach(Rarity rarity in m_Raritys)
		{
			if(m_RaritysDict.ContainsKey(rarity.Index))
			{
				continue;
			}
			
			m_RaritysDict.Add(rarity.Index, rarity);
		}
	}

	[System.Serializable]
	public class Rarity
	{
		public System.Int32 Index = -1;
		public System.String Name = string.Empty;
		public System.String RarityID = string.Empty;
		public System.Int32 MaxLevel = -1;

	}

	
	
	
	public override void PopulateDataTable()
	{      
		m_Raritys.Clear();
		
        UnityEngine.Object baseTable = TGLoader.Load("Table/rarities", "txt");
        if (baseTable)
        {
		    LoadAsset(baseTable as TextAsset);
        }
		
		int subTableIdx = 1;
		while(true)
		{
            baseTable = TGLoader.Load("Table/rarities_" + subTableIdx.ToString(), "txt");
			// Stops at the first missing number, so rarities_3 is never read when rarities_2 is
			// absent.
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
	
			if (Node.Name.Equals("Rarity"))
			{
				Rarity item = new Rarity(); 
				

				if(Node.Attributes["Index"] != null)
				{
					item.Index = -1;
					// An absent Index stays -1, while a non-numeric one becomes 0 because
					// int.TryParse writes 0 on failure.
					int.TryParse(Node.Attributes["Index"].Value != null ? Node.Attributes["Index"].Value: "-1", out item.Index);
				}

				if(Node.Attributes["Name"] != null)
				{
					item.Name = Node.Attributes["Name"].Value;
				}

				if(Node.Attributes["RarityID"] != null)
				{
					item.RarityID = Node.Attributes["RarityID"].Value;
				}

				

				foreach(XmlNode SubNode in Node.ChildNodes)
				{ //child
					// Each MaxLevel child overwrites the previous one, so the last wins; without
					// any, MaxLevel stays -1.
					if(SubNode.Name.Equals("MaxLevel"))
					{
						item.MaxLevel = -1;
						// TryParse accepts surrounding whitespace, so "<MaxLevel> 40 </MaxLevel>"
						// gives 40, while text such as "forty" gives 0.
						int.TryParse(SubNode.InnerText != null ? SubNode.InnerText: "-1", out item.MaxLevel);
				    }
			    }


				m_Raritys.Add(item);
		    }

         }
    }


	private UnityEngine.Vector2 GetVector2(string data)
	{
		string[] split = data.Split(',');
		// Parses comma-separated floats. The first part must parse, and missing or empty later
		// parts default to 1, so "5," gives (5, 1).
		UnityEngine.Vector2 vector = new UnityEngine.Vector2(float.Parse(split[0]), (split.Length > 1 && !string.IsNullOrEmpty(split[1]))? float.Parse(split[1]): 1);
		return vector;
	}
	
	private UnityEngine.Vector3 GetVector3(string data)
	{
		string[] split = data.Split(',');
		UnityEngine.Vector3 vector = new UnityEngine.Vector3(float.Parse(split[0]), (split.Length > 1 && !string.IsNullOrEmpty(split[1]))? float.Parse(split[1]): 1, (split.Length > 2 && !string.IsNullOrEmpty(split[2]))? float.Parse(split[2]): 1);
		return vector;
	}
	
	private UnityEngine.Vector4 GetVector4(string data)
	{ 
		string[] split = data.Split(',');
		UnityEngine.Vector4 vector = new UnityEngine.Vector4(float.Parse(split[0]), (split.Length > 1 && !string.IsNullOrEmpty(split[1]))? float.Parse(split[1]): 1, (split.Length > 2 && !string.IsNullOrEmpty(split[2]))? float.Parse(split[2]): 1, (split.Length > 3 && !string.IsNullOrEmpty(split[3]))? float.Parse(split[3]): 1);
		return vector;
	}
}
