/*
 * Builds the lootset table from XML text assets. PopulateDataTable reads lootsets and then
 * lootsets_1, lootsets_2 and so on, and LoadAsset turns each Lootset element into a Lootset
 * holding a list of treasure box entries. ResetDictionary then indexes that list by Index for
 * GetLootset, and it has to run after PopulateDataTable for lookups to reflect newly loaded data.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class TGLootsetsTable : TGTableBase
{
	private static TGLootsetsTable _instance;
	public TGLootsetsTable () { _instance = this; }
	public static TGLootsetsTable Instance { get { return _instance; } }

	/// <summary>
	/// Matches exact, case-sensitive text. Hero maps to Hero, and everything else falls back to
	/// Loot, including hero or an empty Type element.
	/// </summary>
	private TGEnums.LootSetType GetLootSetType(string typeString)
	{
		if (typeString.Equals("Loot"))
		{
			return TGEnums.LootSetType.Loot;	
		}
		else if (typeString.Equals("Hero"))
		{
			return TGEnums.LootSetType.Hero;	
		}
		return TGEnums.LootSetType.Loot;
	}
	
	public List<Lootset> m_Lootsets = new List<Lootset>();
	private Dictionary<int, Lootset> m_LootsetsDict = new Dictionary<int, Lootset>();
	public Dictionary<int, Lootset> Lootsets { get { return m_LootsetsDict; } }
	
	public Lootset GetLootset (int Index)
	{
		Lootset lootset = null;
		if (!m_LootsetsDict.TryGetValue(Index, out lootset))
			return null;
		
		return lootset;
	}
	
	/// <summary>
	/// The first entry per Index wins, and later duplicates from any asset are skipped.
	/// </summary>
	public override void ResetDictionary ()
	{
		m_LootsetsDict.Clear();
		
		foreach (Lootset AddingLootset in m_Lootsets)
		{
			if (m_LootsetsDict.ContainsKey(AddingLootset.Index))
				continue;
			m_LootsetsDict.Add(AddingLootset.Index, AddingLootset);
		}
	}
	
	public override void PopulateDataTable ()
	{
		m_Lootsets.Clear();

		Object asset = TGLoader.Load("Table/lootsets", "txt");
		if(asset)
			LoadAsset( asset as TextAsset );

		// Stops at the first numbered asset that fails to load, so numbering has to be continuous
		// from 1.
		for(int i=1; ; i++)
		{
			asset = TGLoader.Load("Table/lootsets_"+i, "txt");
			if(asset == null)
				break;
			LoadAsset( asset as TextAsset );
		}
	}
	
	private void LoadAsset( TextAsset xmlTextAsset )
	{
		XmlDocument XmlDoc = TGXmlReader.loadXml(xmlTextAsset);
		
		foreach(XmlNode node in XmlDoc.DocumentElement.ChildNodes)
		{
			if (node.Name.Equals("Lootset"))
			{
				Lootset addLootset = new Lootset();
				
				if (node.Attributes["Index"] != null)
				{
					addLootset.Index = -1;
					int.TryParse((node.Attributes["Index"].Value!=null?node.Attributes["Index"].Value:"-1"), out addLootset.Index);
				}
				
				if (node.Attributes["Name"] != null)
				{
					addLootset.Name = node.Attributes["Name"].Value;
				}
				
				foreach(XmlNode child in node.ChildNodes)
				{
					// Each TreasureBoxInfo element appends a new entry, so a lootset can hold many
					// boxes in XML order. Other child elements are ignored.
					if (child.Name.Equals("TreasureBoxInfo"))
					{
						Lootset.sTreasureBoxInfo addTreasureBoxInfo = new Lootset.sTreasureBoxInfo();
						foreach(XmlNode child_child in child.ChildNodes)
						{
							if (child_child.Name.Equals("Name"))
							{
								addTreasureBoxInfo.Name = child_child.InnerText;
							}
							else if (child_child.Name.Equals("Prefab"))
							{
								addTreasureBoxInfo.Prefab = child_child.InnerText;
							}
							else if (child_child.Name.Equals("Rate"))
							{
								addTreasureBoxInfo.Rate = -1;
								// Rate and lootID are integers parsed with the current culture.
								// Text that is present but not an integer becomes 0.
								int.TryParse((child_child.InnerText!=null?child_child.InnerText:"-1"), out addTreasureBoxInfo.Rate);
							}
							else if (child_child.Name.Equals("Type"))
							{
								// When no Type element appears, Type keeps the enum's default
								// value and GetLootSetType is never called.
								addTreasureBoxInfo.Type = GetLootSetType (child_child.InnerText);
							}
							else if (child_child.Name.Equals("lootID"))
							{
								addTreasureBoxInfo.lootID = -1;
								int.TryParse((child_child.InnerText!=null?child_child.InnerText:"-1"), out addTreasureBoxInfo.lootID);
							}
						}
						addLootset.TreasureBoxInfos.Add(addTreasureBoxInfo);
					}
				}
				
				m_Lootsets.Add(addLootset);
			}
		}
	}

	/// <summary>
	/// Follows the same component rule as the other tables: the first value is required, and
	/// missing or empty later ones become 1, so "3" gives (3, 1).
	/// </summary>
	private Vector2 GetVector2(string data)
	{
		string[] parameters = data.Split(new char[] { ',' });
		Vector2 v2 = new Vector2(
			float.Parse(parameters[0]),
			(parameters.Length > 1 && !string.IsNullOrEmpty(parameters[1]) ? float.Parse(parameters[1]) : 1f)
			);
		return v2;
	}
	private Vector3 GetVector3(string data)
	{
		string[] parameters = data.Split(new char[] { ',' });
		Vector3 v3 = new Vector3(
			float.Parse(parameters[0]),
			(parameters.Length > 1 && !string.IsNullOrEmpty(parameters[1]) ? float.Parse(parameters[1]) : 1f),
			(parameters.Length > 2 && !string.IsNullOrEmpty(parameters[2]) ? float.Parse(parameters[2]) : 1f)
			);
		return v3;
	}
	private Vector4 GetVector4(string data)
	{
		string[] parameters = data.Split(new char[] { ',' });
		Vector4 v4 = new Vector4(
			float.Parse(parameters[0]),
			(parameters.Length > 1 && !string.IsNullOrEmpty(parameters[1]) ? float.Parse(parameters[1]) : 1f),
			(parameters.Length > 2 && !string.IsNullOrEmpty(parameters[2]) ? float.Parse(parameters[2]) : 1f),
			(parameters.Length > 3 && !string.IsNullOrEmpty(parameters[3]) ? float.Parse(parameters[3]) : 1f)
			);
		return v4;
	}
	
	/// <summary>
	/// An Index of -1 and empty strings mark data the XML did not supply.
	/// </summary>
	[System.Serializable]
	public class Lootset
	{
		public int Index = -1;
		public string Name = string.Empty;
		[System.Serializable]
		public class sTreasureBoxInfo
		{
			public TGEnums.LootSetType Type;
			public string Name = string.Empty;
			public string Prefab = string.Empty;
			public int Rate = -1;
			public int lootID = -1;
		}
		public List<sTreasureBoxInfo> TreasureBoxInfos = new List<sTreasureBoxInfo>();
	}
}
