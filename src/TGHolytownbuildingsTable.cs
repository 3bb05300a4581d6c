/*
 * Loads holy-town building definitions from XML text assets into a list and an Index-keyed lookup,
 * reached through a static Instance that points at the most recently constructed table.
 * PopulateDataTable clears the list, then loads the base table asset and the numbered ones (_1,
 * _2, ...) until one is missing, handing each to LoadAsset. LoadAsset turns every HolyTownBuilding
 * element into a HolyTownBuilding object with nested build, cost, population, production and
 * per-level goods records, using string-to-enum helpers that fall back to a fixed value on unknown
 * text. The lookup is filled only by ResetDictionary, so it must run after PopulateDataTable
 * before GetHolyTownBuilding or HolyTownBuildings reflect the loaded rows.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

public class TGHolytownbuildingsTable : TGTableBase
{
	// Singleton
    static private TGHolytownbuildingsTable _instance;
	
	/// <summary>
	/// Every parsed row in load order, base file first, duplicates by Index included;
	/// ResetDictionary builds the lookup from it.
	/// </summary>
	public List<HolyTownBuilding> m_HolyTownBuildings = new List<HolyTownBuilding>();
	
	/// <summary>
	/// Index-keyed view of m_HolyTownBuildings holding the first row seen for each Index; it stays
	/// stale until ResetDictionary is called.
	/// </summary>
	private Dictionary<int, HolyTownBuilding> m_HolyTownBuildingsDict = new Dictionary<int, HolyTownBuilding>();
	
	/// <summary>
	/// Each construction overwrites the shared instance, so Instance returns whichever table was
	/// created last.
	/// </summary>
	public TGHolytownbuildingsTable(){_instance = this;}
	static TGHolytownbuildingsTable(){}
	
	/// <summary>
	/// Instance is null until a table has been constructed. The attribute helper that follows needs
	/// a non-null typeString because it calls Equals on it, and it matches exact, case-sensitive
	/// text only.
	/// </summary>
	public static TGHolytownbuildingsTable Instance { get { return _instance; } }	private TGEnums.AttrTypes GetAttrTypes(string typeString)	{
		if (typeString.Equals("Fire")) return TGEnums.AttrTypes.Fire;
		if (typeString.Equals("Aqua")) return TGEnums.AttrTypes.Aqua;
		if (typeString.Equals("Earth")) return TGEnums.AttrTypes.Earth;
		if (typeString.Equals("Dark")) return TGEnums.AttrTypes.Dark;
		if (typeString.Equals("Light")) return TGEnums.AttrTypes.Light;
		if (typeString.Equals("Default")) return TGEnums.AttrTypes.Default;
		if (typeString.Equals("Neutral")) return TGEnums.AttrTypes.Neutral;
		// Any other text, such as "fire" or " Dark " with spaces, falls back to Fire; the
		// building-type helper that follows works the same way and falls back to Resources.
		return TGEnums.AttrTypes.Fire;	}	private TGEnums.HolyTownBuildingType GetHolyTownBuildingType(string typeString)	{
		if (typeString.Equals("Resources")) return TGEnums.HolyTownBuildingType.Resources;
		if (typeString.Equals("Function")) return TGEnums.HolyTownBuildingType.Function;
		if (typeString.Equals("Support")) return TGEnums.HolyTownBuildingType.Support;
		// Unknown building types become Resources; the function helper that follows falls back to
		// None.
		return TGEnums.HolyTownBuildingType.Resources;	}	private TGEnums.HolyTownFunctionSelect GetHolyTownFunctionSelect(string typeString)	{
		if (typeString.Equals("None")) return TGEnums.HolyTownFunctionSelect.None;
		if (typeString.Equals("Gacha")) return TGEnums.HolyTownFunctionSelect.Gacha;
		if (typeString.Equals("Attribute")) return TGEnums.HolyTownFunctionSelect.Attribute;
		if (typeString.Equals("Training")) return TGEnums.HolyTownFunctionSelect.Training;
		if (typeString.Equals("Forge")) return TGEnums.HolyTownFunctionSelect.Forge;
		if (typeString.Equals("Raid")) return TGEnums.HolyTownFunctionSelect.Raid;
		if (typeString.Equals("Reverence")) return TGEnums.HolyTownFunctionSelect.Reverence;
		// Unknown function text becomes None; the support helper that follows also falls back to
		// None.
		return TGEnums.HolyTownFunctionSelect.None;	}	private TGEnums.HolyTownSupportSelect GetHolyTownSupportSelect(string typeString)	{
		if (typeString.Equals("None")) return TGEnums.HolyTownSupportSelect.None;
		if (typeString.Equals("FriendStorage")) return TGEnums.HolyTownSupportSelect.FriendStorage;
		if (typeString.Equals("EquipmentStorage")) return TGEnums.HolyTownSupportSelect.EquipmentStorage;
		if (typeString.Equals("MaterialStorage")) return TGEnums.HolyTownSupportSelect.MaterialStorage;
		if (typeString.Equals("FatalSkill")) return TGEnums.HolyTownSupportSelect.FatalSkill;
		if (typeString.Equals("Population")) return TGEnums.HolyTownSupportSelect.Population;
		return TGEnums.HolyTownSupportSelect.None;	}
	/// <summary>
	/// Returns the live dictionary itself, so a later ResetDictionary changes what holders of this
	/// reference see.
	/// </summary>
	public Dictionary<int, HolyTownBuilding> HolyTownBuildings { get { return m_HolyTownBuildingsDict; } }
	
	/// <summary>
	/// Returns null when no row has this Index, including every Index before ResetDictionary has
	/// run.
	/// </summary>
	public HolyTownBuilding GetHolyTownBuilding(int Index)
	{
		HolyTownBuilding holytownbuilding;
		if (!m_HolyTownBuildingsDict.TryGetValue(Index, out holytownbuilding))
			return null;
		
		return holytownbuilding;
	}
	
	/// <summary>
	/// On duplicate Index values the first row in list order wins: if the base file and
	/// holytownbuildings_1 both define Index 5, the base file's row is kept. Rows with no Index
	/// attribute all share key -1, so only the first of them is reachable.
	/// </summary>
	public override void ResetDictionary()
	{
		m_HolyTownBuildingsDict.Clear();
		foreach (HolyTownBuilding holytownbuilding in m_HolyTownBuildings)
			if (!m_HolyTownBuildingsDict.ContainsKey(holytownbuilding.Index))
				m_HolyTownBuildingsDict.Add(holytownbuilding.Index, holytownbuilding);
	}
	
	/// <summary>
	/// Clears only the list; the dictionary keeps old entries until ResetDictionary is called
	/// afterwards.
	/// </summary>
	public override void PopulateDataTable()
	{
		m_HolyTownBuildings.Clear();

		UnityEngine.Object xmlObject = TGLoader.Load("Table/holytownbuildings", "txt");
		// Unity's object truth test is false for null or destroyed objects, so a missing base file
		// is skipped and the numbered files are still tried.
		if( xmlObject )
		{
			LoadAsset(xmlObject as TextAsset);
		}
		
		int nIndex = 1;
		while( true )
		{
			xmlObject = TGLoader.Load("Table/holytownbuildings_" + nIndex.ToString(), "txt");
			// Stops at the first gap: if _1 and _3 exist but _2 does not, _3 is never loaded.
			if( xmlObject == null ){break;}
			LoadAsset(xmlObject as TextAsset);
			nIndex++;
		}
	}

	/// <summary>
	/// Appends to m_HolyTownBuildings without clearing. Only direct children of the root named
	/// exactly HolyTownBuilding are read, and every other element is ignored.
	/// </summary>
	private void LoadAsset(TextAsset xmlTextAsset)
	{
		XmlDocument doc = TGXmlReader.loadXml(xmlTextAsset);
		
		foreach(XmlNode node in doc.DocumentElement.ChildNodes)
		{
			if (node.Name.Equals("HolyTownBuilding"))
			{
				HolyTownBuilding newdata = new HolyTownBuilding();
				if (node.Attributes["BuildingAbilityDesc"] != null)
					newdata.BuildingAbilityDesc = node.Attributes["BuildingAbilityDesc"].Value;
				if (node.Attributes["BuildingDesc"] != null)
					newdata.BuildingDesc = node.Attributes["BuildingDesc"].Value;
				if (node.Attributes["BuildingMaxLv"] != null)
				{
					// An absent attribute keeps the field's -1 default. int.TryParse writes 0 to
					// its out argument on failure, so a present but unparsable value such as "" or
					// "x" ends up 0, not -1; the same holds for every preset-then-TryParse pair
					// below.
					newdata.BuildingMaxLv = -1;
					int.TryParse(node.Attributes["BuildingMaxLv"].Value != null ? node.Attributes["BuildingMaxLv"].Value : "-1", out newdata.BuildingMaxLv);
				}
				if (node.Attributes["Icon"] != null)
					newdata.Icon = node.Attributes["Icon"].Value;
				if (node.Attributes["Index"] != null)
				{
					newdata.Index = -1;
					// For example Index="12" gives 12, while Index="" gives 0, which then becomes
					// a real dictionary key.
					int.TryParse(node.Attributes["Index"].Value != null ? node.Attributes["Index"].Value : "-1", out newdata.Index);
				}
				if (node.Attributes["Name"] != null)
					newdata.Name = node.Attributes["Name"].Value;
				if (node.Attributes["NameSID"] != null)
					newdata.NameSID = node.Attributes["NameSID"].Value;
				if (node.Attributes["NeedTownHallLv"] != null)
				{
					newdata.NeedTownHallLv = -1;
					int.TryParse(node.Attributes["NeedTownHallLv"].Value != null ? node.Attributes["NeedTownHallLv"].Value : "-1", out newdata.NeedTownHallLv);
				}
				if (node.Attributes["Prefab"] != null)
					newdata.Prefab = node.Attributes["Prefab"].Value;
				// Child elements may appear in any order. For single-valued children such as
				// BuildInfo or Production a repeated element replaces the earlier one, while each
				// NeedGoodsPerLevel element adds another entry.
				foreach (XmlNode childnode0 in node.ChildNodes)
				{
					if (childnode0.Name.Equals ("AltarAttr"))
					{
						// InnerText is matched exactly, so whitespace inside the element, as in
						// "<AltarAttr> Dark </AltarAttr>", makes the value fall back to Fire.
						newdata.AltarAttr = GetAttrTypes(childnode0.InnerText);
					}
					else if (childnode0.Name.Equals ("BuildInfo"))
					{
						// Replaces the default sBuildInfo, so attributes missing from this element
						// read as -1.
						HolyTownBuilding.sBuildInfo newBuildInfo = new HolyTownBuilding.sBuildInfo();
						if (childnode0.Attributes["BuildPermissionCount"] != null) 
						{
							newBuildInfo.BuildPermissionCount = -1;
							int.TryParse(childnode0.Attributes["BuildPermissionCount"].Value != null ? childnode0.Attributes["BuildPermissionCount"].Value : "-1", out newBuildInfo.BuildPermissionCount);
						}
						if (childnode0.Attributes["BuildScaleX"] != null) 
						{
							newBuildInfo.BuildScaleX = -1;
							int.TryParse(childnode0.Attributes["BuildScaleX"].Value != null ? childnode0.Attributes["BuildScaleX"].Value : "-1", out newBuildInfo.BuildScaleX);
						}
						if (childnode0.Attributes["BuildScaleY"] != null) 
						{
							newBuildInfo.BuildScaleY = -1;
							int.TryParse(childnode0.Attributes["BuildScaleY"].Value != null ? childnode0.Attributes["BuildScaleY"].Value : "-1", out newBuildInfo.BuildScaleY);
						}
						if (childnode0.Attributes["BuildTime"] != null) 
						{
							newBuildInfo.BuildTime = -1;
							int.TryParse(childnode0.Attributes["BuildTime"].Value != null ? childnode0.Attributes["BuildTime"].Value : "-1", out newBuildInfo.BuildTime);
						}
						newdata.BuildInfo = newBuildInfo;
					}
					else if (childnode0.Name.Equals ("BuildingType"))
					{
						newdata.BuildingType = GetHolyTownBuildingType(childnode0.InnerText);
					}
					else if (childnode0.Name.Equals ("FunctionSelect"))
					{
						newdata.FunctionSelect = GetHolyTownFunctionSelect(childnode0.InnerText);
					}
					else if (childnode0.Name.Equals ("IncreasePerLevel"))
					{
						// int.TryParse allows leading and trailing whitespace and a sign, so " 3 "
						// parses as 3, unlike the exact-text enum helpers.
						newdata.IncreasePerLevel = -1;
						int.TryParse(childnode0.InnerText != null ? childnode0.InnerText : "-1", out newdata.IncreasePerLevel);
					}
					else if (childnode0.Name.Equals ("NeedGoodsPerLevel"))
					{
						// One entry per element in document order; the list is not indexed by lv,
						// so finding a level's costs means searching by its lv field.
						HolyTownBuilding.sNeedGoodsPerLevel newNeedGoodsPerLevel = new HolyTownBuilding.sNeedGoodsPerLevel();
						foreach (XmlNode childnode1 in childnode0.ChildNodes)
						{
							if (childnode1.Name.Equals ("NeedGood"))
							{
								HolyTownBuilding.sNeedGoodsPerLevel.sNeedGood newNeedGood = new HolyTownBuilding.sNeedGoodsPerLevel.sNeedGood();
								foreach (XmlNode childnode2 in childnode1.ChildNodes)
								{
									if (childnode2.Name.Equals ("Count"))
									{
										newNeedGood.Count = -1;
										int.TryParse(childnode2.InnerText != null ? childnode2.InnerText : "-1", out newNeedGood.Count);
									}
									else if (childnode2.Name.Equals ("Item"))
									{
										newNeedGood.Item = -1;
										int.TryParse(childnode2.InnerText != null ? childnode2.InnerText : "-1", out newNeedGood.Item);
									}
								}
								// Each NeedGood is added even when Count or Item is missing, in
								// which case that field stays -1.
								newNeedGoodsPerLevel.NeedGoods.Add(newNeedGood);
							}
							else if (childnode1.Name.Equals ("NotItemNeedStone"))
							{
								newNeedGoodsPerLevel.NotItemNeedStone = -1;
								int.TryParse(childnode1.InnerText != null ? childnode1.InnerText : "-1", out newNeedGoodsPerLevel.NotItemNeedStone);
							}
							else if (childnode1.Name.Equals ("lv"))
							{
								newNeedGoodsPerLevel.lv = -1;
								int.TryParse(childnode1.InnerText != null ? childnode1.InnerText : "-1", out newNeedGoodsPerLevel.lv);
							}
						}
						newdata.NeedGoodsPerLevels.Add(newNeedGoodsPerLevel);
					}
					else if (childnode0.Name.Equals ("NeedResources"))
					{
						// BuildPrice and NeedStone come from attributes on this element, not from
						// its child elements.
						HolyTownBuilding.sNeedResources newNeedResources = new HolyTownBuilding.sNeedResources();
						if (childnode0.Attributes["BuildPrice"] != null) 
						{
							newNeedResources.BuildPrice = -1;
							int.TryParse(childnode0.Attributes["BuildPrice"].Value != null ? childnode0.Attributes["BuildPrice"].Value : "-1", out newNeedResources.BuildPrice);
						}
						if (childnode0.Attributes["NeedStone"] != null) 
						{
							newNeedResources.NeedStone = -1;
							int.TryParse(childnode0.Attributes["NeedStone"].Value != null ? childnode0.Attributes["NeedStone"].Value : "-1", out newNeedResources.NeedStone);
						}
						newdata.NeedResources = newNeedResources;
					}
					else if (childnode0.Name.Equals ("Populate"))
					{
						// Same attribute pattern as BuildInfo; each missing attribute leaves -1.
						HolyTownBuilding.sPopulate newPopulate = new HolyTownBuilding.sPopulate();
						if (childnode0.Attributes["LevelBonus"] != null) 
						{
							newPopulate.LevelBonus = -1;
							int.TryParse(childnode0.Attributes["LevelBonus"].Value != null ? childnode0.Attributes["LevelBonus"].Value : "-1", out newPopulate.LevelBonus);
						}
						if (childnode0.Attributes["NeedPopulateCount"] != null) 
						{
							newPopulate.NeedPopulateCount = -1;
							int.TryParse(childnode0.Attributes["NeedPopulateCount"].Value != null ? childnode0.Attributes["NeedPopulateCount"].Value : "-1", out newPopulate.NeedPopulateCount);
						}
						if (childnode0.Attributes["PopulateCount"] != null) 
						{
							newPopulate.PopulateCount = -1;
							int.TryParse(childnode0.Attributes["PopulateCount"].Value != null ? childnode0.Attributes["PopulateCount"].Value : "-1", out newPopulate.PopulateCount);
						}
						newdata.Populate = newPopulate;
					}
					else if (childnode0.Name.Equals ("Production"))
					{
						// Mixes float fields (LevelBonus, ProductionPerHour) with int fields; each
						// int falls back as described for BuildMaxLv.
						HolyTownBuilding.sProduction newProduction = new HolyTownBuilding.sProduction();
						if (childnode0.Attributes["LevelBonus"] != null) 
						{
							// Float fields fall back to 0, unlike the -1 used for ints.
							// float.TryParse here uses the invariant culture, so "1.5" parses
							// the same on every system.
							newProduction.LevelBonus = 0;
							// AllowThousands lets "1,000.5" parse as 1000.5; float.TryParse also
							// writes 0 on failure, which matches the preset.
							float.TryParse(childnode0.Attributes["LevelBonus"].Value != null ? childnode0.Attributes["LevelBonus"].Value : "0", NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out newProduction.LevelBonus);
						}
						if (childnode0.Attributes["MaxTime"] != null) 
						{
							newProduction.MaxTime = -1;
							int.TryParse(childnode0.Attributes["MaxTime"].Value != null ? childnode0.Attributes["MaxTime"].Value : "-1", out newProduction.MaxTime);
						}
						if (childnode0.Attributes["ProductionCount"] != null) 
						{
							newProduction.ProductionCount = -1;
							int.TryParse(childnode0.Attributes["ProductionCount"].Value != null ? childnode0.Attributes["ProductionCount"].Value : "-1", out newProduction.ProductionCount);
						}
						if (childnode0.Attributes["ProductionLoot"] != null) 
						{
							newProduction.ProductionLoot = -1;
							int.TryParse(childnode0.Attributes["ProductionLoot"].Value != null ? childnode0.Attributes["ProductionLoot"].Value : "-1", out newProduction.ProductionLoot);
						}
						if (childnode0.Attributes["ProductionPerHour"] != null) 
						{
							newProduction.ProductionPerHour = 0;
							float.TryParse(childnode0.Attributes["ProductionPerHour"].Value != null ? childnode0.Attributes["ProductionPerHour"].Value : "0", NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out newProduction.ProductionPerHour);
						}
						if (childnode0.Attributes["ProductionType"] != null) 
						{
							newProduction.ProductionType = -1;
							int.TryParse(childnode0.Attributes["ProductionType"].Value != null ? childnode0.Attributes["ProductionType"].Value : "-1", out newProduction.ProductionType);
						}
						newdata.Production = newProduction;
					}
					else if (childnode0.Name.Equals ("SupportSelsect"))
					{
						// The element must be spelled exactly SupportSelsect; under any other
						// spelling it is ignored and the field keeps its enum default value.
						newdata.SupportSelsect = GetHolyTownSupportSelect(childnode0.InnerText);
					}
				}
				// Every HolyTownBuilding element is appended, even one with no Index or child
				// elements.
				m_HolyTownBuildings.Add(newdata);
			}
		}
	}
	
	/// <summary>
	/// Splits on commas; a missing or empty second part becomes 1, so "2" and "2," both give (2,
	/// 1). float.Parse uses the current culture, unlike the invariant parsing in LoadAsset, and
	/// throws FormatException when a present part is not a number.
	/// </summary>
	private Vector2 GetVector2(string data)
	{
		string[] datas0 = data.Split(new char[1]{','});
		Vector2 tempVector2 = new Vector2(float.Parse(datas0[0]), (datas0.Length > 1 && !string.IsNullOrEmpty(datas0[1])) ? float.Parse(datas0[1]) : 1);
		
		return tempVector2;
	}
	
	/// <summary>
	/// Same rule across three parts: "1,2" gives (1, 2, 1) and "4,,7" gives (4, 1, 7); the first
	/// part is always required.
	/// </summary>
	private Vector3 GetVector3(string data)
	{
		string[] datas0 = data.Split(new char[1]{','});
		Vector3 tempVector3 = new Vector3(float.Parse(datas0[0]), (datas0.Length > 1 && !string.IsNullOrEmpty(datas0[1])) ? float.Parse(datas0[1]) : 1, (datas0.Length > 2 && !string.IsNullOrEmpty(datas0[2])) ? float.Parse(datas0[2]) : 1);
		
		return tempVector3;
	}
	
	/// <summary>
	/// Four parts with the same default: "0,,5," splits into "0", "", "5", "" and gives (0, 1, 5,
	/// 1).
	/// </summary>
	private Vector4 GetVector4(string data)
	{
		string[] datas0 = data.Split(new char[1]{','});
		Vector4 tempVector4 = new Vector4(float.Parse(datas0[0]), (datas0.Length > 1 && !string.IsNullOrEmpty(datas0[1])) ? float.Parse(datas0[1]) : 1, (datas0.Length > 2 && !string.IsNullOrEmpty(datas0[2])) ? float.Parse(datas0[2]) : 1, (datas0.Length > 3 && !string.IsNullOrEmpty(datas0[3])) ? float.Parse(datas0[3]) : 1);
		
		return tempVector4;
	}
	/// <summary>
	/// One parsed row. An int field left at -1 or a string left empty means the source lacked that
	/// value, or, for ints, that nothing was parsed into it. Serializable lets Unity serialize the
	/// public list of rows.
	/// </summary>
	[System.Serializable]
	public class HolyTownBuilding
	{
		public string BuildingAbilityDesc = string.Empty;
		public string BuildingDesc = string.Empty;
		public int BuildingMaxLv = -1;
		public string Icon = string.Empty;
		public int IncreasePerLevel = -1;
		public int Index = -1;
		public string Name = string.Empty;
		public string NameSID = string.Empty;
		public int NeedTownHallLv = -1;
		public string Prefab = string.Empty;
		public TGEnums.AttrTypes AltarAttr;
		public TGEnums.HolyTownBuildingType BuildingType;
		public TGEnums.HolyTownFunctionSelect FunctionSelect;
		public TGEnums.HolyTownSupportSelect SupportSelsect;
		[System.Serializable]
		public class sBuildInfo
		{
			public int BuildPermissionCount = -1;
			public int BuildScaleX = -1;
			public int BuildScaleY = -1;
			public int BuildTime = -1;
		}
		[System.Serializable]
		public class sNeedGoodsPerLevel
		{
			public int NotItemNeedStone = -1;
			public int lv = -1;
			[System.Serializable]
			public class sNeedGood
			{
				public int Count = -1;
				public int Item = -1;
			}
			/// <summary>
			/// Cost items for this level, in document order; the list starts empty, so a level with
			/// no NeedGood elements has zero entries.
			/// </summary>
			public List<sNeedGoodsPerLevel.sNeedGood> NeedGoods = new List<sNeedGoodsPerLevel.sNeedGood>();
		}
		[System.Serializable]
		public class sNeedResources
		{
			public int BuildPrice = -1;
			public int NeedStone = -1;
		}
		[System.Serializable]
		public class sPopulate
		{
			public int LevelBonus = -1;
			public int NeedPopulateCount = -1;
			public int PopulateCount = -1;
		}
		[System.Serializable]
		public class sProduction
		{
			public float LevelBonus = 0;
			public int MaxTime = -1;
			public int ProductionCount = -1;
			public int ProductionLoot = -1;
			public float ProductionPerHour = 0;
			public int ProductionType = -1;
		}
		/// <summary>
		/// These nested records start as default instances, so they are never null even when their
		/// element is absent from the XML.
		/// </summary>
		public sBuildInfo BuildInfo = new sBuildInfo();
		public sNeedResources NeedResources = new sNeedResources();
		public sPopulate Populate = new sPopulate();
		public sProduction Production = new sProduction();
		public List<sNeedGoodsPerLevel> NeedGoodsPerLevels = new List<sNeedGoodsPerLevel>();
	}
}
