/*
 * Builds the loot table from XML text assets. PopulateDataTable loads the base asset and then
 * numbered follow-up assets, and LoadAsset turns each Loot element into a Loot object appended to
 * m_Loots. Lookups by Index go through m_LootsDict, which only ResetDictionary fills, so
 * ResetDictionary must run after PopulateDataTable before GetLoot can see newly loaded data. The
 * most recently constructed table is shared through the static Instance property.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.Globalization;

public class TGLootsTable : TGTableBase
{
	private static TGLootsTable _instance;
	public TGLootsTable () { _instance = this; }
	/// <summary>
	/// Returns null until a table has been constructed.
	/// </summary>
	public static TGLootsTable Instance { get { return _instance; } }
	
	/// <summary>
	/// Every parsed Loot in load order, duplicates included; PopulateDataTable clears this list but
	/// leaves m_LootsDict untouched.
	/// </summary>
	public List<Loot> m_Loots = new List<Loot>();
	private Dictionary<int, Loot> m_LootsDict = new Dictionary<int, Loot>();
	public Dictionary<int, Loot> Loots { get { return m_LootsDict; } }
	
	/// <summary>
	/// Returns null when no loot with that Index was indexed by the last ResetDictionary call.
	/// </summary>
	public Loot GetLoot (int Index)
	{
		Loot loot = null;
		if (!m_LootsDict.TryGetValue(Index, out loot))
			return null;
		
		return loot;
	}
	
	/// <summary>
	/// Rebuilds the index from m_Loots. When two loots share an Index, the first in list order
	/// wins: with Index 5 in both loots and loots_1, the entry from loots is kept and the later one
	/// is skipped.
	/// </summary>
	public override void ResetDictionary ()
	{
		m_LootsDict.Clear();
		
		foreach (Loot AddingLoot in m_Loots)
		{
			if (m_LootsDict.ContainsKey(AddingLoot.Index))
				continue;
			m_LootsDict.Add(AddingLoot.Index, AddingLoot);
		}
	}
	
	public override void PopulateDataTable ()
	{
		m_Loots.Clear();

		Object asset = TGLoader.Load("Table/loots", "txt");
		if(asset)
			LoadAsset( asset as TextAsset );

		// Numbered assets are read from loots_1 upward, and the loop stops at the first one that
		// fails to load. With loots_1 and loots_3 present but loots_2 missing, loots_3 is never
		// read. A missing base asset does not stop this loop.
		for(int i=1; ; i++)
		{
			asset = TGLoader.Load("Table/loots_"+i, "txt");
			if(asset == null)
				break;
			LoadAsset( asset as TextAsset );
		}
	}
	
	private void LoadAsset( TextAsset xmlTextAsset )
	{
		XmlDocument XmlDoc = TGXmlReader.loadXml(xmlTextAsset);
		
		// Only direct children of the root named exactly Loot are read; every other element is
		// ignored.
		foreach(XmlNode node in XmlDoc.DocumentElement.ChildNodes)
		{
			if (node.Name.Equals("Loot"))
			{
				Loot addLoot = new Loot();
				
				if (node.Attributes["Index"] != null)
				{
					// Text that is present but not an integer ends up as 0, because TryParse
					// writes 0 on failure. An absent attribute keeps the initializer's -1.
					// Integers are parsed with the current culture.
					addLoot.Index = -1;
					int.TryParse((node.Attributes["Index"].Value!=null?node.Attributes["Index"].Value:"-1"), out addLoot.Index);
				}
				
				if (node.Attributes["Name"] != null)
				{
					addLoot.Name = node.Attributes["Name"].Value;
				}
				
				foreach(XmlNode child in node.ChildNodes)
				{
					if (child.Name.Equals("Char"))
					{
						Loot.sChar addChar = new Loot.sChar();
						foreach(XmlNode child_child in child.ChildNodes)
						{
							if (child_child.Name.Equals("CharIndex"))
							{
								addChar.CharIndex = -1;
								int.TryParse((child_child.InnerText!=null?child_child.InnerText:"-1"), out addChar.CharIndex);
							}
							else if (child_child.Name.Equals("prob"))
							{
								addChar.prob = 0;
								// Probabilities are parsed with the invariant culture, so a
								// decimal point such as 0.25 is read the same way under every
								// device locale.
								float.TryParse((child_child.InnerText!=null?child_child.InnerText:"0"), NumberStyles.Float, CultureInfo.InvariantCulture, out addChar.prob);
							}
						}
						// A repeated Char element replaces the earlier one, so only the last is
						// kept. The same holds for Gold, Item, Lv, Mobs, Purifying and Spirit.
						addLoot.Char = addChar;
					}
					else if (child.Name.Equals("Gold"))
					{
						Loot.sGold addGold = new Loot.sGold();
						foreach(XmlNode child_child in child.ChildNodes)
						{
							if (child_child.Name.Equals("mean"))
							{
								addGold.mean = -1;
								int.TryParse((child_child.InnerText!=null?child_child.InnerText:"-1"), out addGold.mean);
							}
							else if (child_child.Name.Equals("prob"))
							{
								addGold.prob = 0;
								float.TryParse((child_child.InnerText!=null?child_child.InnerText:"0"), NumberStyles.Float, CultureInfo.InvariantCulture, out addGold.prob);
							}
						}
						addLoot.Gold = addGold;
					}
					else if (child.Name.Equals("Item"))
					{
						Loot.sItem addItem = new Loot.sItem();
						foreach(XmlNode child_child in child.ChildNodes)
						{
							if (child_child.Name.Equals("ItemSet"))
							{
								// Each ItemSet element adds its own set and each ItemInfo inside
								// it adds an entry, so sets and infos keep their XML order.
								Loot.sItem.sItemSet addItemSet = new Loot.sItem.sItemSet();
								if (child_child.Attributes["Count"] != null)
								{
									addItemSet.Count = -1;
									int.TryParse((child_child.Attributes["Count"].Value!=null?child_child.Attributes["Count"].Value:"-1"), out addItemSet.Count);
								}
								
								foreach(XmlNode child_child_child in child_child.ChildNodes)
								{
									if (child_child_child.Name.Equals("ItemInfo"))
									{
										Loot.sItem.sItemSet.sItemInfo addItemInfo = new Loot.sItem.sItemSet.sItemInfo();
										if (child_child_child.Attributes["meanCount"] != null)
										{
											addItemInfo.meanCount = -1;
											int.TryParse((child_child_child.Attributes["meanCount"].Value!=null?child_child_child.Attributes["meanCount"].Value:"-1"), out addItemInfo.meanCount);
										}
										if (child_child_child.Attributes["prob"] != null)
										{
											addItemInfo.prob = 0;
											float.TryParse((child_child_child.Attributes["prob"].Value!=null?child_child_child.Attributes["prob"].Value:"0"), NumberStyles.Float, CultureInfo.InvariantCulture, out addItemInfo.prob);
										}
										
										// The item value comes from the element's text, while
										// meanCount and prob come from attributes of the same
										// ItemInfo element.
										addItemInfo.Value = -1;
										int.TryParse((child_child_child.InnerText!=null?child_child_child.InnerText:"-1"), out addItemInfo.Value);
										
										addItemSet.ItemInfos.Add(addItemInfo);
									}
								}
								
								addItem.ItemSets.Add(addItemSet);
							}
						}
						addLoot.Item = addItem;
					}
					else if (child.Name.Equals("Lv"))
					{
						addLoot.Lv = -1;
						int.TryParse((child.InnerText!=null?child.InnerText:"-1"), out addLoot.Lv);
					}
					else if (child.Name.Equals("Mobs"))
					{
						addLoot.Mobs = child.InnerText;
					}
					else if (child.Name.Equals("Purifying"))
					{
						Loot.sPurifying addPurifying = new Loot.sPurifying();
						foreach(XmlNode child_child in child.ChildNodes)
						{
							if (child_child.Name.Equals("prob"))
							{
								// Unlike the other probabilities, Purifying prob is an integer, so
								// text such as 0.5 fails to parse and becomes 0.
								addPurifying.prob = -1;
								int.TryParse((child_child.InnerText!=null?child_child.InnerText:"-1"), out addPurifying.prob);
							}
						}
						addLoot.Purifying = addPurifying;
					}
					else if (child.Name.Equals("Spirit"))
					{
						Loot.sSpirit addSpirit = new Loot.sSpirit();
						foreach(XmlNode child_child in child.ChildNodes)
						{
							if (child_child.Name.Equals("prob"))
							{
								addSpirit.prob = 0;
								float.TryParse((child_child.InnerText!=null?child_child.InnerText:"0"), NumberStyles.Float, CultureInfo.InvariantCulture, out addSpirit.prob);
							}
						}
						addLoot.Spirit = addSpirit;
					}
				}
				
				m_Loots.Add(addLoot);
			}
		}
	}

	/// <summary>
	/// Splits comma-separated text into components. The first component is required, and
	/// float.Parse throws if it is missing or not a number. Missing or empty later components
	/// become 1. Parsing uses the current culture.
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
	/// <summary>
	/// For example, "2,,3" gives (2, 1, 3) and "4" gives (4, 1, 1).
	/// </summary>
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
	/// <summary>
	/// Follows the same rule with four components: "0.5,2" gives (0.5, 2, 1, 1) under a culture
	/// that uses a decimal point.
	/// </summary>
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
	/// Defaults mark absent data: -1 for indices and counts, 0 for most probabilities and empty
	/// strings for text. Every nested record is allocated up front, so Char, Gold, Item, Purifying
	/// and Spirit start out non-null even when the XML omits them.
	/// </summary>
	[System.Serializable]
	public class Loot
	{
		public int Index = -1;
		public string Name = string.Empty;
		[System.Serializable]
		public class sChar
		{
			public int CharIndex = -1;
			public float prob = 0;
		}
		[System.Serializable]
		public class sGold
		{
			public int mean = -1;
			public float prob = 0;
		}
		[System.Serializable]
		public class sItem
		{
			[System.Serializable]
			public class sItemSet
			{
				public int Count = -1;
				[System.Serializable]
				public class sItemInfo
				{
					public int Value = -1;
					public int meanCount = -1;
					public float prob = 0;
				}
				public List<sItemInfo> ItemInfos = new List<sItemInfo>();
			}
			public List<sItemSet> ItemSets = new List<sItemSet>();
		}
		[System.Serializable]
		public class sPurifying
		{
			public int prob = -1;
		}
		[System.Serializable]
		public class sSpirit
		{
			public float prob = 0;
		}
		public Loot() {}
		public sChar Char = new sChar();
		public sGold Gold = new sGold();
		public sItem Item = new sItem();
		public int Lv = -1;
		public string Mobs = string.Empty;
		public sPurifying Purifying = new sPurifying();
		public sSpirit Spirit = new sSpirit();
	}
}
