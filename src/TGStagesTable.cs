/*
 * Loads stage definitions from XML text assets, indexes them by stage number, groups them by
 * dungeon and difficulty, and answers lookups over that data. PopulateDataTable reads the base
 * table and then the numbered extra tables, and each is parsed by LoadAsset, which appends Stage
 * objects to m_Stages. ResetDictionary then builds the Index lookup from that list, and
 * SetStageInfo builds the dungeon/difficulty grouping from the lookup. GetStages, GetDiffStage,
 * GetBaseStage and IsGetAllAchive read that grouping, so they only see stages once the three steps
 * have run in that order. GetMonsters and the achievement and conquest checks combine this table
 * with the character, experience, dungeon and progress tables.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class TGStagesTable : TGTableBase
{	
	/// <summary>
	/// Set by the constructor, so Instance returns the most recently constructed table, or null
	/// before any exists.
	/// </summary>
	private static TGStagesTable _instance;
	
	/// <summary>
	/// Every parsed stage in load order, including any with a repeated Index; only the first of
	/// those repeats reaches m_StagesDict.
	/// </summary>
	public List<Stage> m_Stages = new List<Stage>();
	private Dictionary<int,Stage> m_StagesDict = new Dictionary<int, Stage>();
	/// <summary>
	/// Dungeon id to difficulty to stages. Each dungeon's inner map also has an All list that
	/// receives every stage of that dungeon, whatever its difficulty.
	/// </summary>
	Dictionary<int, Dictionary<TGEnums.DungeonDifficulty, List<Stage>>> DungeonAndStages = new Dictionary<int, Dictionary<TGEnums.DungeonDifficulty, List<Stage>>>();

	public TGStagesTable()
	{ 
		_instance = this;
	}
	
	public static TGStagesTable Instance
	{
		get { return _instance; }
	}

	/// <summary>
	/// Exact, case-sensitive match on the reward name; any other text, including different casing,
	/// maps to Hero.
	/// </summary>
	TGEnums.LoginRewardType GetLoginRewardType(string typeString)
	{
		if(typeString.Equals("Hero"))
			return TGEnums.LoginRewardType.Hero;
		if(typeString.Equals("Item"))
			return TGEnums.LoginRewardType.Item;
		if(typeString.Equals("Gold"))
			return TGEnums.LoginRewardType.Gold;
		if(typeString.Equals("GodStone"))
			return TGEnums.LoginRewardType.GodStone;
		if(typeString.Equals("SuperGodStone"))
			return TGEnums.LoginRewardType.SuperGodStone;
		else return TGEnums.LoginRewardType.Hero;
	}

	/// <summary>
	/// Exact, case-sensitive match; unrecognised text falls back to Easy, so a misspelt difficulty
	/// silently groups the stage with the Easy stages.
	/// </summary>
	TGEnums.DungeonDifficulty GetDungeonDifficulty(string typeString)
	{
		if(typeString.Equals("Easy"))
			return TGEnums.DungeonDifficulty.Easy;
		if(typeString.Equals("Normal"))
			return TGEnums.DungeonDifficulty.Normal;
		if(typeString.Equals("Hard"))
			return TGEnums.DungeonDifficulty.Hard;
		if(typeString.Equals("Hero"))
			return TGEnums.DungeonDifficulty.Hero;
		if(typeString.Equals("Abyss"))
			return TGEnums.DungeonDifficulty.Abyss;
		if(typeString.Equals("Legend"))
			return TGEnums.DungeonDifficulty.Legend;
		else return TGEnums.DungeonDifficulty.Easy;
	}

	/// <summary>
	/// Exact, case-sensitive match; for example "SingleRaid" does not match "Singleraid" and yields
	/// Arena, the fallback for any unknown text.
	/// </summary>
	TGEnums.DungeonTypes GetDungeonTypes(string typeString)
	{
		if(typeString.Equals("Arena"))
			return TGEnums.DungeonTypes.Arena;
		if(typeString.Equals("Normal"))
			return TGEnums.DungeonTypes.Normal;
		if(typeString.Equals("Instance"))
			return TGEnums.DungeonTypes.Instance;
		if(typeString.Equals("Raid"))
			return TGEnums.DungeonTypes.Raid;
		if(typeString.Equals("Roaming"))
			return TGEnums.DungeonTypes.Roaming;
		if(typeString.Equals("Event"))
			return TGEnums.DungeonTypes.Event;
		if(typeString.Equals("Quest"))
			return TGEnums.DungeonTypes.Quest;
		if(typeString.Equals("Dev"))
			return TGEnums.DungeonTypes.Dev;
		if(typeString.Equals("Singleraid"))
			return TGEnums.DungeonTypes.Singleraid;
		else return TGEnums.DungeonTypes.Arena;
	}

	public Dictionary<int,Stage> Stages { get { return m_StagesDict; } }
	/// <summary>
	/// Returns null when no stage has this Index, so callers must check before dereferencing.
	/// </summary>
	public Stage GetStage(int Index)
	{
		Stage returnvalue = null; 
		if (m_StagesDict.TryGetValue(Index, out returnvalue) == false)
			return null;
		return returnvalue;
	}

	/// <summary>
	/// Rebuilds the lookup from m_Stages. When two stages share an Index, the first one in list
	/// order is kept and later ones are skipped instead of throwing. Since the base file is parsed
	/// before the numbered files, its entries win.
	/// </summary>
	public override void ResetDictionary()
	{
		m_StagesDict.Clear();
		foreach(Stage item in m_Stages)
		{
			if(m_StagesDict.ContainsKey(item.Index))
			{
				continue;
			}
			m_StagesDict.Add(item.Index, item);
		}
	}

	/// <summary>
	/// Only m_Stages is cleared here; the Index lookup keeps old entries until ResetDictionary
	/// runs.
	/// </summary>
	public override void PopulateDataTable()
	{
		m_Stages.Clear();
		UnityEngine.Object xmlObject = TGLoader.Load("Table/stages", "txt");
		// The base table is optional: the object's bool conversion is false when nothing was
		// loaded, and loading goes on with the numbered files.
		if(xmlObject)
		{
			LoadAsset (xmlObject as TextAsset);
		}
		int i = 1;
		// Numbered files are read from stages_1 upward and reading stops at the first missing
		// number. For example, with stages_1 and stages_3 present but no stages_2, stages_3 is
		// never read.
		while(true)
		{
			xmlObject = TGLoader.Load("Table/stages_"+i.ToString(), "txt");
			if (xmlObject == null)
			{
				break;
			}
			LoadAsset (xmlObject as TextAsset);

			i++;
		}
	}

	/// <summary>
	/// Parses one table. Only direct children of the root named Stage become stages, and any child
	/// element name not matched below is ignored. A repeated scalar element overwrites the earlier
	/// value, while each ClearLoot element adds another entry.
	/// </summary>
	private void LoadAsset(TextAsset xmlTextAsset)
	{
		XmlDocument xmlDoc = TGXmlReader.loadXml(xmlTextAsset);
		
		XmlNode xMain = xmlDoc.DocumentElement;
		
		foreach(XmlNode xml_main in xMain.ChildNodes)
		{
			if(xml_main.Name.Equals("Stage"))
			{
				Stage stage = new Stage();

				if(xml_main.Attributes["Index"] != null)
				{
					// int.TryParse sets its out value to 0 when parsing fails, so the -1 set here
					// survives only if parsing succeeds; an empty or non-numeric value ends up as
					// 0. The same holds for every TryParse field below.
					stage.Index = -1;
					int.TryParse(xml_main.Attributes["Index"].Value != null ? xml_main.Attributes["Index"].Value : "-1", out stage.Index);
				}
				if(xml_main.Attributes["Name"] != null)
				{
					stage.Name = xml_main.Attributes["Name"].Value;
				}
				if(xml_main.Attributes["NameSID"] != null)
				{
					stage.NameSID = xml_main.Attributes["NameSID"].Value;
				}
				foreach(XmlNode xml_sub in xml_main.ChildNodes)
				{
					if(xml_sub.Name.Equals("AIGlobalAdj"))
					{
						Stage.sAIGlobalAdj AIGlobalAdj = new Stage.sAIGlobalAdj();
						if(xml_sub.Attributes["Multi"] != null)
						{
							AIGlobalAdj.Multi = 0;
							// Floats are parsed with the invariant culture, so "1.5" reads the
							// same whatever the device's locale.
							float.TryParse(xml_sub.Attributes["Multi"].Value != null ? xml_sub.Attributes["Multi"].Value : "0", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out AIGlobalAdj.Multi);
						}
						stage.AIGlobalAdj = AIGlobalAdj;
					}
					else if(xml_sub.Name.Equals("APoint"))
					{
						stage.APoint = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.APoint);
					}
					else if(xml_sub.Name.Equals("AquaToken"))
					{
						stage.AquaToken = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.AquaToken);
					}
					else if(xml_sub.Name.Equals("BGM"))
					{
						stage.BGM = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.BGM);
					}
					else if(xml_sub.Name.Equals("BPoint"))
					{
						stage.BPoint = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.BPoint);
					}
					else if(xml_sub.Name.Equals("Battles"))
					{
						Stage.sBattles Battles = new Stage.sBattles();
						foreach(XmlNode xml_sub_sub in xml_sub.ChildNodes)
						{
							if(xml_sub_sub.Name.Equals("Battle"))
							{
								// One Battle holds an AIAdj multiplier and an AIParty grid of rows
								// and columns; each column is one enemy slot.
								Stage.sBattles.sBattle Battle = new Stage.sBattles.sBattle();
								foreach(XmlNode xml_sub_sub_sub in xml_sub_sub.ChildNodes)
								{
									if(xml_sub_sub_sub.Name.Equals("AIAdj"))
									{
										Battle.AIAdj = 0;
										float.TryParse(xml_sub_sub_sub.InnerText != null ? xml_sub_sub_sub.InnerText : "0", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out Battle.AIAdj);
									}
									else if(xml_sub_sub_sub.Name.Equals("AIParty"))
									{
										Stage.sBattles.sBattle.sAIParty AIParty = new Stage.sBattles.sBattle.sAIParty();
										foreach(XmlNode xml_sub_sub_sub_sub in xml_sub_sub_sub.ChildNodes)
										{
											if(xml_sub_sub_sub_sub.Name.Equals("Row"))
											{
												Stage.sBattles.sBattle.sAIParty.sRow Row = new Stage.sBattles.sBattle.sAIParty.sRow();
												foreach(XmlNode xml_sub_sub_sub_sub_sub in xml_sub_sub_sub_sub.ChildNodes)
												{
													if(xml_sub_sub_sub_sub_sub.Name.Equals("Col"))
													{
														Stage.sBattles.sBattle.sAIParty.sRow.sCol Col = new Stage.sBattles.sBattle.sAIParty.sRow.sCol();

														if(xml_sub_sub_sub_sub_sub.Attributes["ADJ"] != null)
														{
															Col.ADJ = 0;
															float.TryParse(xml_sub_sub_sub_sub_sub.Attributes["ADJ"].Value != null ? xml_sub_sub_sub_sub_sub.Attributes["ADJ"].Value : "0", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out Col.ADJ);
														}
														if(xml_sub_sub_sub_sub_sub.Attributes["BossAdj"] != null)
														{
															Col.BossAdj = -1;
															int.TryParse(xml_sub_sub_sub_sub_sub.Attributes["BossAdj"].Value != null ? xml_sub_sub_sub_sub_sub.Attributes["BossAdj"].Value : "-1", out Col.BossAdj);
														}
														if(xml_sub_sub_sub_sub_sub.Attributes["Loot"] != null)
														{
															Col.Loot = -1;
															int.TryParse(xml_sub_sub_sub_sub_sub.Attributes["Loot"].Value != null ? xml_sub_sub_sub_sub_sub.Attributes["Loot"].Value : "-1", out Col.Loot);
														}
														if(xml_sub_sub_sub_sub_sub.Attributes["Lv"] != null)
														{
															Col.Lv = -1;
															int.TryParse(xml_sub_sub_sub_sub_sub.Attributes["Lv"].Value != null ? xml_sub_sub_sub_sub_sub.Attributes["Lv"].Value : "-1", out Col.Lv);
														}
														if(xml_sub_sub_sub_sub_sub.Attributes["Puri"] != null)
														{
															Col.Puri = 0;
															float.TryParse(xml_sub_sub_sub_sub_sub.Attributes["Puri"].Value != null ? xml_sub_sub_sub_sub_sub.Attributes["Puri"].Value : "0", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out Col.Puri);
														}
														if(xml_sub_sub_sub_sub_sub.Attributes["StatType"] != null)
														{
															Col.StatType = xml_sub_sub_sub_sub_sub.Attributes["StatType"].Value;
														}
														// The element text of a Col is the character index
														// that GetMonsters looks up; the attributes carry
														// level, loot and tuning values.
														Col.Value = -1;
														int.TryParse(xml_sub_sub_sub_sub_sub.InnerText != null ? xml_sub_sub_sub_sub_sub.InnerText : "-1", out Col.Value);
														Row.Cols.Add(Col);
													}
												}
												AIParty.Rows.Add(Row);
											}
										}
										Battle.AIParty = AIParty;
									}
								}
								Battles.Battles.Add(Battle);
							}
						}
						stage.Battles = Battles;
					}
					else if(xml_sub.Name.Equals("BossBGADV"))
					{
						stage.BossBGADV = xml_sub.InnerText;
					}
					else if(xml_sub.Name.Equals("BossBGM"))
					{
						stage.BossBGM = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.BossBGM);
					}
					else if(xml_sub.Name.Equals("BossFaceIcon"))
					{
						stage.BossFaceIcon = xml_sub.InnerText;
					}
					else if(xml_sub.Name.Equals("ClearLoot"))
					{
						Stage.sClearLoot ClearLoot = new Stage.sClearLoot();
						foreach(XmlNode xml_sub_sub in xml_sub.ChildNodes)
						{
							if(xml_sub_sub.Name.Equals("Count"))
							{
								ClearLoot.Count = -1;
								int.TryParse(xml_sub_sub.InnerText != null ? xml_sub_sub.InnerText : "-1", out ClearLoot.Count);
							}
							else if(xml_sub_sub.Name.Equals("Type"))
							{
								ClearLoot.Type = GetLoginRewardType(xml_sub_sub.InnerText);
							}
							else if(xml_sub_sub.Name.Equals("Value"))
							{
								ClearLoot.Value = -1;
								int.TryParse(xml_sub_sub.InnerText != null ? xml_sub_sub.InnerText : "-1", out ClearLoot.Value);
							}
						}
						// Appended rather than assigned, so several ClearLoot elements give
						// several rewards, in file order.
						stage.ClearLoots.Add(ClearLoot);
					}
					else if(xml_sub.Name.Equals("DarkToken"))
					{
						stage.DarkToken = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.DarkToken);
					}
					else if(xml_sub.Name.Equals("DefaultLoot"))
					{
						stage.DefaultLoot = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.DefaultLoot);
					}
					else if(xml_sub.Name.Equals("Difficulty"))
					{
						stage.Difficulty = GetDungeonDifficulty(xml_sub.InnerText);
					}
					else if(xml_sub.Name.Equals("DispChar"))
					{
						stage.DispChar = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.DispChar);
					}
					else if(xml_sub.Name.Equals("Dungeon"))
					{
						stage.Dungeon = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.Dungeon);
					}
					else if(xml_sub.Name.Equals("EPoint"))
					{
						stage.EPoint = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.EPoint);
					}
					else if(xml_sub.Name.Equals("EarthToken"))
					{
						stage.EarthToken = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.EarthToken);
					}
					else if(xml_sub.Name.Equals("EventPoint"))
					{
						stage.EventPoint = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.EventPoint);
					}
					else if(xml_sub.Name.Equals("EventTicket"))
					{
						stage.EventTicket = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.EventTicket);
					}
					else if(xml_sub.Name.Equals("Exp"))
					{
						stage.Exp = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.Exp);
					}
					else if(xml_sub.Name.Equals("FireToken"))
					{
						stage.FireToken = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.FireToken);
					}
					else if(xml_sub.Name.Equals("FormationEXP"))
					{
						stage.FormationEXP = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.FormationEXP);
					}
					else if(xml_sub.Name.Equals("Gold"))
					{
						stage.Gold = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.Gold);
					}
					else if(xml_sub.Name.Equals("HeroExp"))
					{
						stage.HeroExp = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.HeroExp);
					}
					else if(xml_sub.Name.Equals("ItemExp"))
					{
						stage.ItemExp = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.ItemExp);
					}
					else if(xml_sub.Name.Equals("LightToken"))
					{
						stage.LightToken = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.LightToken);
					}
					else if(xml_sub.Name.Equals("LootableItems"))
					{
						Stage.sLootableItems LootableItems = new Stage.sLootableItems();
						foreach(XmlNode xml_sub_sub in xml_sub.ChildNodes)
						{
							if(xml_sub_sub.Name.Equals("Item"))
							{
								// Uses int.Parse, not TryParse: empty text becomes -1, but any
								// non-numeric text throws a FormatException and ends loading of
								// the whole file.
								LootableItems.Items.Add((xml_sub_sub.InnerText == null || xml_sub_sub.InnerText.Equals(string.Empty)) ? -1 : int.Parse(xml_sub_sub.InnerText));
							}
						}
						stage.LootableItems = LootableItems;
					}
					else if(xml_sub.Name.Equals("Lv"))
					{
						stage.Lv = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.Lv);
					}
					else if(xml_sub.Name.Equals("NodeInField"))
					{
						stage.NodeInField = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.NodeInField);
					}
					else if(xml_sub.Name.Equals("Prefab"))
					{
						stage.Prefab = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.Prefab);
					}
					else if(xml_sub.Name.Equals("Purifiables"))
					{
						Stage.sPurifiables Purifiables = new Stage.sPurifiables();
						foreach(XmlNode xml_sub_sub in xml_sub.ChildNodes)
						{
							if(xml_sub_sub.Name.Equals("Purifiable"))
							{
								// Same rule as lootable items: empty text gives -1, and text that
								// is not a number throws.
								Purifiables.Purifiables.Add((xml_sub_sub.InnerText == null || xml_sub_sub.InnerText.Equals(string.Empty)) ? -1 : int.Parse(xml_sub_sub.InnerText));
							}
						}
						stage.Purifiables = Purifiables;
					}
					else if(xml_sub.Name.Equals("RaidBossADV"))
					{
						stage.RaidBossADV = xml_sub.InnerText;
					}
					else if(xml_sub.Name.Equals("SpecialLoot"))
					{
						Stage.sSpecialLoot SpecialLoot = new Stage.sSpecialLoot();
						foreach(XmlNode xml_sub_sub in xml_sub.ChildNodes)
						{
							if(xml_sub_sub.Name.Equals("Count"))
							{
								SpecialLoot.Count = -1;
								int.TryParse(xml_sub_sub.InnerText != null ? xml_sub_sub.InnerText : "-1", out SpecialLoot.Count);
							}
							else if(xml_sub_sub.Name.Equals("Type"))
							{
								SpecialLoot.Type = GetLoginRewardType(xml_sub_sub.InnerText);
							}
							else if(xml_sub_sub.Name.Equals("Value"))
							{
								SpecialLoot.Value = -1;
								int.TryParse(xml_sub_sub.InnerText != null ? xml_sub_sub.InnerText : "-1", out SpecialLoot.Value);
							}
						}
						// Assigned, not appended, so if SpecialLoot appears more than once only
						// the last one is kept.
						stage.SpecialLoot = SpecialLoot;
					}
					else if(xml_sub.Name.Equals("TicketCount"))
					{
						stage.TicketCount = -1;
						int.TryParse(xml_sub.InnerText != null ? xml_sub.InnerText : "-1", out stage.TicketCount);
					}
					else if(xml_sub.Name.Equals("Type"))
					{
						stage.Type = GetDungeonTypes(xml_sub.InnerText);
					}
				}
				m_Stages.Add (stage);
			}
		}
	}


    /// <summary>
    /// Splits on commas. The first component is required and parsed with the current culture; any
    /// later component that is missing or empty defaults to 1.
    /// </summary>
    Vector2 GetVector2(string data)
    {
        string[] splits = data.Split(',');
        Vector2 vec2 = new Vector2(float.Parse(splits[0]), (splits.Length > 1 && string.IsNullOrEmpty(splits[1]) == false ? float.Parse(splits[1]) : 1f));
        return vec2;
    }

    Vector3 GetVector3(string data)
    {
        string[] splits = data.Split(',');
        // For example "2,,3" yields (2, 1, 3) and "5" yields (5, 1, 1).
        Vector3 vec3 = new Vector3(float.Parse(splits[0]), (splits.Length > 1 && string.IsNullOrEmpty(splits[1]) == false ? float.Parse(splits[1]) : 1f), (splits.Length > 2 && string.IsNullOrEmpty(splits[2]) == false ? float.Parse(splits[2]) : 1f));
        return vec3;
    }

    Vector4 GetVector4(string data)
    {
        string[] splits = data.Split(',');
        // Components beyond the fourth are ignored; "1,2" yields (1, 2, 1, 1).
        Vector4 vec4 = new Vector4(float.Parse(splits[0]), (splits.Length > 1 && string.IsNullOrEmpty(splits[1]) == false ? float.Parse(splits[1]) : 1f), (splits.Length > 2 && string.IsNullOrEmpty(splits[2]) == false ? float.Parse(splits[2]) : 1f), (splits.Length > 3 && string.IsNullOrEmpty(splits[3]) == false ? float.Parse(splits[3]) : 1f));
        return vec4;
    }

	/// <summary>
	/// Groups stages from the Index lookup, so it must run after ResetDictionary. The order of each
	/// list follows the lookup's enumeration order. GetDiffStage and GetBaseStage rely on the
	/// position of a stage in its list, and treat the same position in another difficulty's list as
	/// the matching stage.
	/// </summary>
	public void SetStageInfo()
	{

		foreach(var item in Stages)
		{
			Stage stage = item.Value;
			Dictionary<TGEnums.DungeonDifficulty, List<Stage>> difficultyList = null;
			if(DungeonAndStages.TryGetValue(stage.Dungeon, out difficultyList) == false)
			{
				difficultyList = new Dictionary<TGEnums.DungeonDifficulty, List<Stage>>();
				// The All list is created together with the dungeon's map, so every dungeon
				// present in the grouping has an All entry.
				difficultyList.Add(TGEnums.DungeonDifficulty.All, new List<Stage>());
				DungeonAndStages.Add(stage.Dungeon, difficultyList);
			}
			//스테이지 딕셔너리
			List<Stage> stageNumList = null;
			if(difficultyList.TryGetValue(stage.Difficulty, out stageNumList) == false)
			{
				stageNumList = new List<Stage>();
				difficultyList.Add(stage.Difficulty, stageNumList);
			}
			stageNumList.Add(stage);
			// Each stage is added twice: once to its own difficulty's list and once to the
			// dungeon's All list.
			difficultyList[TGEnums.DungeonDifficulty.All].Add(stage);
		}
	}

	/// <summary>
	/// 스테이지에 등장하는 캐릭터 정보
	/// </summary>
	public Dictionary<int, StageMonsterInfo> GetMonsters(int stageIndex)
	{
		// Maps character index to the strongest appearance of that character across all battles of
		// the stage; an unknown stage gives an empty map.
		Dictionary<int, StageMonsterInfo> monsterInfos = new Dictionary<int, StageMonsterInfo>();
		Stage stage = GetStage(stageIndex);
		if(stage == null) return monsterInfos;
		for (int i = 0; i < stage.Battles.Battles.Count; ++i)
		{
			Stage.sBattles.sBattle battle = stage.Battles.Battles[i];
			List<Stage.sBattles.sBattle.sAIParty.sRow> rows = battle.AIParty.Rows;
			for (int j = 0; j < rows.Count; ++j)
			{
				for (int k = 0; k < rows[j].Cols.Count; ++k)
				{
					int charIndex = stage.Battles.Battles[i].AIParty.Rows[j].Cols[k].Value;
					int lv = rows[j].Cols[k].Lv;
					TGCharsTable.Character character = TGCharsTable.Instance.GetCharacter(charIndex);
					// Slots whose character is unknown, or whose growth type has no experience
					// table, are skipped without error.
					if (character == null) continue;
					if (TGCharexpsTable.Instance.GetExpTable(character.GrowthType) == null) continue;
					// Lv is read as 1-based: a level 1 enemy gets the ExpMin of Lvs[0]. All other
					// stats passed here are zero.
					TGCharacterInfo monsterInfo = new TGCharacterInfo(charIndex, TGCharexpsTable.Instance.GetExpTable(character.GrowthType).Lvs[lv - 1].ExpMin, 0, 0, 0, 0, 0, 0, 0, null, true);

					if (monsterInfos.ContainsKey(charIndex))
					{
						// When a character appears more than once, the appearance with the larger
						// Exp times battle AIAdj is kept. For example, Exp 100 at AIAdj 1.0 scores
						// 100, while Exp 80 at AIAdj 1.5 scores 120 and replaces it.
						if ((monsterInfo.Exp * battle.AIAdj) > (monsterInfos[charIndex].CharInfo.Exp * monsterInfos[charIndex].AIAdj))
						{
							monsterInfos[charIndex].CharInfo = monsterInfo;
							monsterInfos[charIndex].AIAdj = battle.AIAdj;
						}
					}
					else
					{
						// The first appearance is stored with its battle's multiplier and its
						// column, so ColInfo gives access to that slot's loot and tuning values.
						monsterInfos.Add(charIndex, new StageMonsterInfo(monsterInfo, battle.AIAdj, stage.Battles.Battles[i].AIParty.Rows[j].Cols[k]));
					}
				}
			}
		}
		return monsterInfos;
	}

	/// <summary>
	/// Returns the live list held in the grouping, not a copy, so changes made by the caller affect
	/// later lookups. Returns null when the dungeon has no stages.
	/// </summary>
	public List<Stage> GetStages(int dungeonid, TGEnums.DungeonDifficulty difficulty)
	{
		Dictionary<TGEnums.DungeonDifficulty, List<Stage>> difficultyList = null;
		if(DungeonAndStages.TryGetValue(dungeonid, out difficultyList))
		{
			List<Stage> stageNumList = null;
			if(difficultyList.TryGetValue(difficulty, out stageNumList))
			{
				return stageNumList;
			}
			else
			{
				// When the dungeon has no list for the requested difficulty, the list from the
				// first entry the enumerator yields is returned.
				var enumerator = difficultyList.GetEnumerator();
				enumerator.MoveNext();
				return enumerator.Current.Value;
			}
		}
		return null;
	}

	/// <summary>
	/// Maps a stage to its counterpart at another difficulty by position: if the stage is third in
	/// its own difficulty's list (step 2), the third stage of the target difficulty is returned.
	/// </summary>
	public Stage GetDiffStage(int baseIndex, TGEnums.DungeonDifficulty difficulty)
	{
		Stage lastStage = GetStage(baseIndex);
		if(lastStage == null)
			return null;
		if(lastStage.Difficulty == difficulty)
			return lastStage;

		Dictionary<TGEnums.DungeonDifficulty, List<Stage>> difficultyList = null;
		if(DungeonAndStages.TryGetValue(lastStage.Dungeon, out difficultyList))
		{
			List<Stage> stageNumList = null;
			int step = 0;
			if(difficultyList.TryGetValue(lastStage.Difficulty, out stageNumList))
			{
				// If baseIndex is not found in its own list, step stays 0 and the first stage of
				// the target difficulty is chosen.
				for(int i = 0; i < stageNumList.Count; i++)
				{
					if(stageNumList[i].Index == baseIndex)
					{
						step = i;
						break;
					}
				}
			}
			if(difficultyList.TryGetValue(difficulty, out stageNumList))
			{
				if(stageNumList.Count > step)
				{
					return stageNumList[step];
				}
			}
			// When the target difficulty has no list, or has too few stages, the original stage is
			// returned instead of null.
			return lastStage;
		}
		// Null here means the stage's Dungeon was never grouped by SetStageInfo.
		return null;
	}

	/// <summary>
	/// Works like GetDiffStage with Easy as the target: it returns the Easy stage at the same
	/// position, or the stage itself when it is already Easy or no Easy match exists.
	/// </summary>
	public Stage GetBaseStage(int stageIndex)
	{
		Stage lastStage = GetStage(stageIndex);
		if(lastStage == null)
			return null;
		if(lastStage.Difficulty == TGEnums.DungeonDifficulty.Easy)
			return lastStage;

		Dictionary<TGEnums.DungeonDifficulty, List<Stage>> difficultyList = null;
		if(DungeonAndStages.TryGetValue(lastStage.Dungeon, out difficultyList))
		{
			List<Stage> stageNumList = null;
			int step = 0;
			if(difficultyList.TryGetValue(lastStage.Difficulty, out stageNumList))
			{
				for(int i = 0; i < stageNumList.Count; i++)
				{
					if(stageNumList[i].Index == stageIndex)
					{
						step = i;
						break;
					}
				}
			}
			if(difficultyList.TryGetValue(TGEnums.DungeonDifficulty.Easy, out stageNumList))
			{
				if(stageNumList.Count > step)
				{
					return stageNumList[step];
				}
			}
			return lastStage;
		}
		return null;
	}

	/// <summary>
	/// Resolves the stage's NameSID through Localization; returns an empty string for an unknown
	/// stage, never null.
	/// </summary>
	public string GetStageName(int stageIndex)
	{
		Stage stage = GetStage(stageIndex);
		
		if (stage != null)
		{
			return Localization.Get(stage.NameSID);
		}
		return string.Empty;
	}

	/// <summary>
	/// True only when the TGMasterInfos instance passes its bool conversion and the stage named by
	/// the dungeon's ConquerCondition has been cleared.
	/// </summary>
	public bool CheckIsConquered(int DungeonIndex)
	{
		TGDungeonsTable.Dungeon curDungeon = TGDungeonsTable.Instance.GetDungeon(DungeonIndex);
		if ((bool)TGMasterInfos.Instance && TGStageInfos.Instance.IsClearStage(curDungeon.ConquerCondition))
		{
			return true;
		}
		return false;
	}

	// 해당던전의 모든업적 획득상태를 확인한다.
	// 대규모 던전의 경우 던전의 모든 스테이지를 돌며 확인한다.
	// 일반 던전의 경우 해당 던전이 정복한 난이도의 스테이지 까지는 잠재적 클리어가 가능하기 때문에
	// 정복한 난이도까지만 확인한다.
	public bool IsGetAllAchive( int DungeonIndex, TGEnums.DungeonDifficulty difficulty )
	{
		TGDungeonsTable.Dungeon dungeon = TGDungeonsTable.Instance.GetDungeon(DungeonIndex);
		// A massive dungeon is checked tile by tile. Only tiles whose InstanceIndex is -1, and
		// only their Stage-type nodes, are counted; each node is mapped to the requested
		// difficulty first.
		if ( dungeon.isMassive == true )
		{
			var mf = TGMassivedungeonfieldsTable.Instance.GetMassiveDungeonField(dungeon.MassiveIndex);
			for ( int i=0; i<mf.DungeonTiles.Count; ++i )
			{
				if ( mf.DungeonTiles[i].InstanceIndex != -1 )
					continue;
				for ( int j=0; j<mf.DungeonTiles[i].Nodes.Nodes.Count; ++j )
				{
					if ( mf.DungeonTiles[i].Nodes.Nodes[j].Type != TGEnums.NodeType.Stage )
						continue;

					TGStagesTable.Stage stage = GetDiffStage(mf.DungeonTiles[i].Nodes.Nodes[j].Value, difficulty);
					// Returns false at the first stage still missing an achievement; true needs
					// every counted stage to pass.
					if ( TGStageInfos.Instance.IsGetAllAchieve(stage.Index) == false )
						return false;
				}
			}
		}
		else
		{
			var stageList = GetStages(DungeonIndex, difficulty);

			// A dungeon with no grouped stages reports false rather than true.
			if ( stageList == null )
				return false;

			for ( int i=0; i<stageList.Count; ++i)
			{
				if ( TGStageInfos.Instance.IsGetAllAchieve(stageList[i].Index) == false )
					return false;
				
				// Checking stops after the stage equal to ConquerCondition plus ten times the
				// difficulty's numeric value. For example, with ConquerCondition 1005 and a
				// difficulty that casts to 2, the loop ends after stage 1025.
				if ( stageList[i].Index == dungeon.ConquerCondition +(int)difficulty*10 )
					break;
			}
		}
		return true;
	}

	/// <summary>
	/// True when the stage's Type is Event. The lookup goes through the shared Instance, not this
	/// object.
	/// </summary>
	public bool IsDailyDungeon(int stageid)
    {
        if(TGStagesTable.Instance.GetStage(stageid).Type == TGEnums.DungeonTypes.Event)
            return true;
        return false;
    }

    public bool IsRaid(int stageid)
    {
        // Decided purely by number: 7900 through 7998 count as raids, and 7999 does not.
        if (stageid >= 7900 && stageid < 7999)
            return true;
        return false;
    }


	[Serializable]
	public class Stage
	{
		[Serializable]
		public class sAIGlobalAdj
		{
			public float Multi;
		}
		[Serializable]
		public class sBattles
		{
			[Serializable]
			public class sBattle
			{
				public float AIAdj;

				[Serializable]
				public class sAIParty
				{
					[Serializable]
					public class sRow
					{
						[Serializable]
						public class sCol
						{
							public float ADJ;
							/// <summary>
							/// BossAdj, Loot and Lv stay -1 when the attribute is missing; a
							/// present but unparsable value becomes 0.
							/// </summary>
							public int BossAdj = -1;
							public int Loot = -1;
							/// <summary>
							/// GetMonsters uses this as a 1-based level when reading the experience
							/// table.
							/// </summary>
							public int Lv = -1;
							public float Puri;
							public string StatType = string.Empty;
							/// <summary>
							/// Character index of the enemy in this slot.
							/// </summary>
							public int Value = -1;
						}
						public List<sCol> Cols = new List<sCol>();
					}
					public List<sRow> Rows = new List<sRow>();
				}
				/// <summary>
				/// Created empty, so a battle with no AIParty element still has an empty Rows list
				/// and GetMonsters iterates over it safely.
				/// </summary>
				public sAIParty AIParty = new sAIParty();
			}
			public List<sBattle> Battles = new List<sBattle>();
		}
		[Serializable]
		public class sClearLoot
		{
			public int Count = -1;
			public TGEnums.LoginRewardType Type;
			public int Value = -1;
		}
		[Serializable]
		public class sLootableItems
		{
			public List<int> Items = new List<int>();
		}
		[Serializable]
		public class sPurifiables
		{
			public List<int> Purifiables = new List<int>();
		}
		[Serializable]
		public class sSpecialLoot
		{
			public int Count = -1;
			public TGEnums.LoginRewardType Type;
			public int Value = -1;
		}

		public sAIGlobalAdj AIGlobalAdj = new sAIGlobalAdj();
		public int APoint = -1;
		public int AquaToken = -1;
		public int BGM = -1;
		public int BPoint = -1;
		/// <summary>
		/// Created empty, so a stage without a Battles element gives GetMonsters nothing to iterate
		/// rather than a null.
		/// </summary>
		public sBattles Battles = new sBattles();
		public string BossBGADV = string.Empty;
		public int BossBGM = -1;
		public string BossFaceIcon = string.Empty;
		public List<sClearLoot> ClearLoots = new List<sClearLoot>();
		public int DarkToken = -1;
		public int DefaultLoot = -1;
		/// <summary>
		/// Together with Dungeon, decides which list SetStageInfo places the stage in.
		/// </summary>
		public TGEnums.DungeonDifficulty  Difficulty;
		public int DispChar = -1;
		/// <summary>
		/// Key into the grouping; stages with no Dungeon element are grouped under -1.
		/// </summary>
		public int Dungeon = -1;
		public int EPoint = -1;
		public int EarthToken = -1;
		public int EventPoint = -1;
		public int EventTicket = -1;
		public int Exp = -1;
		public int FireToken = -1;
		public int FormationEXP = -1;
		public int Gold = -1;
		public int HeroExp = -1;
		/// <summary>
		/// Key of the Index lookup; stages without an Index attribute share -1, and only the first
		/// of them is kept.
		/// </summary>
		public int Index = -1;
		public int ItemExp = -1;
		public int LightToken = -1;
		public sLootableItems LootableItems = new sLootableItems();
		public int Lv = -1;
		public string Name = string.Empty;
		public string NameSID = string.Empty;
		public int NodeInField = -1;
		public int Prefab = -1;
		public sPurifiables Purifiables = new sPurifiables();
		public string RaidBossADV = string.Empty;
		public sSpecialLoot SpecialLoot = new sSpecialLoot();
		public int TicketCount = -1;
		public TGEnums.DungeonTypes Type;
	}

	/// <summary>
	/// One enemy entry returned by GetMonsters: the character built at its slot level, the
	/// multiplier of the battle it was kept from, and the source column.
	/// </summary>
	public class StageMonsterInfo
	{
		public TGCharacterInfo CharInfo;
		/// <summary>
		/// The constructor always overwrites this, so the 1 default never reaches callers.
		/// </summary>
		public float AIAdj = 1f;

		public Stage.sBattles.sBattle.sAIParty.sRow.sCol ColInfo;

		public StageMonsterInfo(TGCharacterInfo InCharInfo, float InAIAdj, Stage.sBattles.sBattle.sAIParty.sRow.sCol InColInfo)
		{
			CharInfo = InCharInfo;
			AIAdj = InAIAdj;
			ColInfo = InColInfo;
		}
	}
}
