/*
 * Loads battle tuning constants from XML text assets into a single Consts object held in
 * MainConsts, which other code reaches through the static Instance. PopulateDataTable reads the
 * unnumbered asset first, then the numbered ones in order, and passes each one to LoadAsset. Every
 * Consts element it meets builds a complete new object that replaces MainConsts outright, so the
 * last one read wins. Sections or fields that element omits keep the class defaults, -1 for
 * integers and 0 for floats, instead of the values loaded earlier.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

public class TGBattleconstsTable : TGTableBase
{

	/// <summary>
	/// Each constructor call overwrites this, so Instance returns the most recently constructed
	/// table.
	/// </summary>
	private static TGBattleconstsTable _instance;

	/// <summary>
	/// Null until LoadAsset reads a Consts element; after that it holds the object built from the
	/// last such element, across all assets.
	/// </summary>
	public TGBattleconstsTable.Consts MainConsts;

	public TGBattleconstsTable()
	{
		TGBattleconstsTable._instance = this;
	}

	/// <summary>
	/// Null until a table has been constructed.
	/// </summary>
	public static TGBattleconstsTable Instance
	{
		get
		{
			return TGBattleconstsTable._instance;
		}
	}

	/// <summary>
	/// Loads the unnumbered asset if it exists, then suffixes 1, 2, 3 and onward, stopping at the
	/// first number that fails to load. For example, with battleconsts_1 and battleconsts_3 present
	/// but no _2, only _1 is read. MainConsts is not cleared first, so if no asset holds a Consts
	/// element the value from an earlier load stays in place.
	/// </summary>
	public override void PopulateDataTable()
	{
		UnityEngine.Object @object = TGLoader.Load("Table/battleconsts", "txt");
		// Unity's object truth test, so a missing base asset skips straight to the numbered ones.
		if (@object)
		{
			this.LoadAsset(@object as TextAsset);
		}
		int num = 1;
		while (true)
		{
			@object = TGLoader.Load("Table/battleconsts_" + num, "txt");
			if (@object == null)
			{
				break;
			}
			// The `as` cast passes null on when the loaded object is not a TextAsset; the loop
			// still moves on to the next number.
			this.LoadAsset(@object as TextAsset);
			num++;
		}
	}

	/// <summary>
	/// Walks only the direct children of the root, building a fresh Consts for each child named
	/// Consts. Inside it, each known section name creates a new section object that replaces the
	/// default one, so a repeated section keeps only its last occurrence. Text nodes, comments and
	/// unknown names fail every name test and are skipped, at both levels.
	/// </summary>
	private void LoadAsset(TextAsset xmlTextAsset)
	{
		XmlDocument xmlDocument = TGXmlReader.loadXml(xmlTextAsset);
		foreach (object obj in xmlDocument.DocumentElement.ChildNodes)
		{
			XmlNode xmlNode = (XmlNode)obj;
			if (xmlNode.Name.Equals("Consts"))
			{
				// Starts from the field initializer defaults, so any section absent below ends up
				// at -1 or 0 values, not at the values of the previous MainConsts.
				TGBattleconstsTable.Consts consts = new TGBattleconstsTable.Consts();
				foreach (object obj2 in xmlNode.ChildNodes)
				{
					XmlNode xmlNode2 = (XmlNode)obj2;
					if (xmlNode2.Name.Equals("ACT"))
					{
						TGBattleconstsTable.Consts.sACT sact = new TGBattleconstsTable.Consts.sACT();
						foreach (object obj3 in xmlNode2.ChildNodes)
						{
							XmlNode xmlNode3 = (XmlNode)obj3;
							if (xmlNode3.Name.Equals("Min"))
							{
								sact.Min = -1;
								// int.TryParse writes 0 when the text is not an integer, so -1
								// survives only when no Min element exists. It parses with the
								// current culture and integer style, so "12.5" becomes 0.
								int.TryParse((xmlNode3.InnerText == null) ? "-1" : xmlNode3.InnerText, out sact.Min);
							}
						}
						consts.ACT = sact;
					}
					else if (xmlNode2.Name.Equals("BattleSpeed"))
					{
						TGBattleconstsTable.Consts.sBattleSpeed sBattleSpeed = new TGBattleconstsTable.Consts.sBattleSpeed();
						foreach (object obj4 in xmlNode2.ChildNodes)
						{
							XmlNode xmlNode4 = (XmlNode)obj4;
							// AccountLevel and AccountLevel2 follow the integer rule above; a
							// repeated child element overwrites the value from the earlier one.
							if (xmlNode4.Name.Equals("AccountLevel"))
							{
								sBattleSpeed.AccountLevel = -1;
								int.TryParse((xmlNode4.InnerText == null) ? "-1" : xmlNode4.InnerText, out sBattleSpeed.AccountLevel);
							}
							else if (xmlNode4.Name.Equals("AccountLevel2"))
							{
								sBattleSpeed.AccountLevel2 = -1;
								int.TryParse((xmlNode4.InnerText == null) ? "-1" : xmlNode4.InnerText, out sBattleSpeed.AccountLevel2);
							}
							else if (xmlNode4.Name.Equals("Fast"))
							{
								sBattleSpeed.Fast = 0f;
								// float.TryParse also yields 0 on failure and parses in the
								// invariant culture, so the decimal separator is always a dot
								// whatever the device locale.
								float.TryParse((xmlNode4.InnerText == null) ? "0" : xmlNode4.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sBattleSpeed.Fast);
							}
							else if (xmlNode4.Name.Equals("Fast2"))
							{
								sBattleSpeed.Fast2 = 0f;
								float.TryParse((xmlNode4.InnerText == null) ? "0" : xmlNode4.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sBattleSpeed.Fast2);
							}
							else if (xmlNode4.Name.Equals("Normal"))
							{
								sBattleSpeed.Normal = 0f;
								float.TryParse((xmlNode4.InnerText == null) ? "0" : xmlNode4.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sBattleSpeed.Normal);
							}
						}
						consts.BattleSpeed = sBattleSpeed;
					}
					else if (xmlNode2.Name.Equals("ComboBonuses"))
					{
						TGBattleconstsTable.Consts.sComboBonuses sComboBonuses = new TGBattleconstsTable.Consts.sComboBonuses();
						foreach (object obj5 in xmlNode2.ChildNodes)
						{
							XmlNode xmlNode5 = (XmlNode)obj5;
							// Each Multiply element appends one entry in document order, and equal
							// entries are all kept. Accum comes from an attribute and stays -1
							// when that attribute is absent, while Value comes from the element's
							// text.
							if (xmlNode5.Name.Equals("Multiply"))
							{
								TGBattleconstsTable.Consts.sComboBonuses.sMultiply sMultiply = new TGBattleconstsTable.Consts.sComboBonuses.sMultiply();
								if (xmlNode5.Attributes["Accum"] != null)
								{
									sMultiply.Accum = -1;
									int.TryParse((xmlNode5.Attributes["Accum"].Value == null) ? "-1" : xmlNode5.Attributes["Accum"].Value, out sMultiply.Accum);
								}
								sMultiply.Value = -1;
								int.TryParse((xmlNode5.InnerText == null) ? "-1" : xmlNode5.InnerText, out sMultiply.Value);
								sComboBonuses.Multiplys.Add(sMultiply);
							}
						}
						consts.ComboBonuses = sComboBonuses;
					}
					else if (xmlNode2.Name.Equals("Critical"))
					{
						// Only the Bonus child is read; a Critical section without one leaves
						// Bonus at -1.
						TGBattleconstsTable.Consts.sCritical sCritical = new TGBattleconstsTable.Consts.sCritical();
						foreach (object obj7 in xmlNode2.ChildNodes)
						{
							XmlNode xmlNode6 = (XmlNode)obj7;
							if (xmlNode6.Name.Equals("Bonus"))
							{
								sCritical.Bonus = -1;
								int.TryParse((xmlNode6.InnerText == null) ? "-1" : xmlNode6.InnerText, out sCritical.Bonus);
							}
						}
						consts.Critical = sCritical;
					}
					else if (xmlNode2.Name.Equals("DamageTable"))
					{
						TGBattleconstsTable.Consts.sDamageTable sDamageTable = new TGBattleconstsTable.Consts.sDamageTable();
						foreach (object obj8 in xmlNode2.ChildNodes)
						{
							XmlNode xmlNode7 = (XmlNode)obj8;
							// Each Damage element adds one row, in document order, whose Multiply
							// and Prob come from attributes; a missing attribute leaves that float
							// at 0.
							if (xmlNode7.Name.Equals("Damage"))
							{
								TGBattleconstsTable.Consts.sDamageTable.sDamage sDamage = new TGBattleconstsTable.Consts.sDamageTable.sDamage();
								if (xmlNode7.Attributes["Multiply"] != null)
								{
									sDamage.Multiply = 0f;
									float.TryParse((xmlNode7.Attributes["Multiply"].Value == null) ? "0" : xmlNode7.Attributes["Multiply"].Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sDamage.Multiply);
								}
								if (xmlNode7.Attributes["Prob"] != null)
								{
									sDamage.Prob = 0f;
									float.TryParse((xmlNode7.Attributes["Prob"].Value == null) ? "0" : xmlNode7.Attributes["Prob"].Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sDamage.Prob);
								}
								sDamageTable.Damages.Add(sDamage);
							}
						}
						consts.DamageTable = sDamageTable;
					}
					else if (xmlNode2.Name.Equals("DeterEffectProb"))
					{
						// ProbPerLvDiff is read as a float, so fractional values are kept.
						TGBattleconstsTable.Consts.sDeterEffectProb sDeterEffectProb = new TGBattleconstsTable.Consts.sDeterEffectProb();
						foreach (object obj10 in xmlNode2.ChildNodes)
						{
							XmlNode xmlNode8 = (XmlNode)obj10;
							if (xmlNode8.Name.Equals("ProbPerLvDiff"))
							{
								sDeterEffectProb.ProbPerLvDiff = 0f;
								float.TryParse((xmlNode8.InnerText == null) ? "0" : xmlNode8.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sDeterEffectProb.ProbPerLvDiff);
							}
						}
						consts.DeterEffectProb = sDeterEffectProb;
					}
					else if (xmlNode2.Name.Equals("FinishStats"))
					{
						TGBattleconstsTable.Consts.sFinishStats sFinishStats = new TGBattleconstsTable.Consts.sFinishStats();
						foreach (object obj11 in xmlNode2.ChildNodes)
						{
							XmlNode xmlNode9 = (XmlNode)obj11;
							// FinishPhase and StartPhase are read as floats but MiddlePhase as an
							// integer, so a MiddlePhase text such as "0.5" fails and becomes 0.
							// StartStats below reads all three as floats.
							if (xmlNode9.Name.Equals("FinishPhase"))
							{
								sFinishStats.FinishPhase = 0f;
								float.TryParse((xmlNode9.InnerText == null) ? "0" : xmlNode9.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sFinishStats.FinishPhase);
							}
							else if (xmlNode9.Name.Equals("MiddlePhase"))
							{
								sFinishStats.MiddlePhase = -1;
								int.TryParse((xmlNode9.InnerText == null) ? "-1" : xmlNode9.InnerText, out sFinishStats.MiddlePhase);
							}
							else if (xmlNode9.Name.Equals("StartPhase"))
							{
								sFinishStats.StartPhase = 0f;
								float.TryParse((xmlNode9.InnerText == null) ? "0" : xmlNode9.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sFinishStats.StartPhase);
							}
						}
						consts.FinishStats = sFinishStats;
					}
					else if (xmlNode2.Name.Equals("RaidACTCorrection"))
					{
						// RaidACTCorrection, RaidATKCorrection and RaidDPENCorrection share one
						// shape: integer Abyss, Easy, Hero and Legend children, each staying -1
						// when absent and becoming 0 when its text is not an integer.
						TGBattleconstsTable.Consts.sRaidACTCorrection sRaidACTCorrection = new TGBattleconstsTable.Consts.sRaidACTCorrection();
						foreach (object obj12 in xmlNode2.ChildNodes)
						{
							XmlNode xmlNode10 = (XmlNode)obj12;
							if (xmlNode10.Name.Equals("Abyss"))
							{
								sRaidACTCorrection.Abyss = -1;
								int.TryParse((xmlNode10.InnerText == null) ? "-1" : xmlNode10.InnerText, out sRaidACTCorrection.Abyss);
							}
							else if (xmlNode10.Name.Equals("Easy"))
							{
								sRaidACTCorrection.Easy = -1;
								int.TryParse((xmlNode10.InnerText == null) ? "-1" : xmlNode10.InnerText, out sRaidACTCorrection.Easy);
							}
							else if (xmlNode10.Name.Equals("Hero"))
							{
								sRaidACTCorrection.Hero = -1;
								int.TryParse((xmlNode10.InnerText == null) ? "-1" : xmlNode10.InnerText, out sRaidACTCorrection.Hero);
							}
							else if (xmlNode10.Name.Equals("Legend"))
							{
								sRaidACTCorrection.Legend = -1;
								int.TryParse((xmlNode10.InnerText == null) ? "-1" : xmlNode10.InnerText, out sRaidACTCorrection.Legend);
							}
						}
						consts.RaidACTCorrection = sRaidACTCorrection;
					}
					else if (xmlNode2.Name.Equals("RaidATKCorrection"))
					{
						TGBattleconstsTable.Consts.sRaidATKCorrection sRaidATKCorrection = new TGBattleconstsTable.Consts.sRaidATKCorrection();
						foreach (object obj13 in xmlNode2.ChildNodes)
						{
							XmlNode xmlNode11 = (XmlNode)obj13;
							if (xmlNode11.Name.Equals("Abyss"))
							{
								sRaidATKCorrection.Abyss = -1;
								int.TryParse((xmlNode11.InnerText == null) ? "-1" : xmlNode11.InnerText, out sRaidATKCorrection.Abyss);
							}
							else if (xmlNode11.Name.Equals("Easy"))
							{
								sRaidATKCorrection.Easy = -1;
								int.TryParse((xmlNode11.InnerText == null) ? "-1" : xmlNode11.InnerText, out sRaidATKCorrection.Easy);
							}
							else if (xmlNode11.Name.Equals("Hero"))
							{
								sRaidATKCorrection.Hero = -1;
								int.TryParse((xmlNode11.InnerText == null) ? "-1" : xmlNode11.InnerText, out sRaidATKCorrection.Hero);
							}
							else if (xmlNode11.Name.Equals("Legend"))
							{
								sRaidATKCorrection.Legend = -1;
								int.TryParse((xmlNode11.InnerText == null) ? "-1" : xmlNode11.InnerText, out sRaidATKCorrection.Legend);
							}
						}
						consts.RaidATKCorrection = sRaidATKCorrection;
					}
					else if (xmlNode2.Name.Equals("RaidDPENCorrection"))
					{
						TGBattleconstsTable.Consts.sRaidDPENCorrection sRaidDPENCorrection = new TGBattleconstsTable.Consts.sRaidDPENCorrection();
						foreach (object obj14 in xmlNode2.ChildNodes)
						{
							XmlNode xmlNode12 = (XmlNode)obj14;
							if (xmlNode12.Name.Equals("Abyss"))
							{
								sRaidDPENCorrection.Abyss = -1;
								int.TryParse((xmlNode12.InnerText == null) ? "-1" : xmlNode12.InnerText, out sRaidDPENCorrection.Abyss);
							}
							else if (xmlNode12.Name.Equals("Easy"))
							{
								sRaidDPENCorrection.Easy = -1;
								int.TryParse((xmlNode12.InnerText == null) ? "-1" : xmlNode12.InnerText, out sRaidDPENCorrection.Easy);
							}
							else if (xmlNode12.Name.Equals("Hero"))
							{
								sRaidDPENCorrection.Hero = -1;
								int.TryParse((xmlNode12.InnerText == null) ? "-1" : xmlNode12.InnerText, out sRaidDPENCorrection.Hero);
							}
							else if (xmlNode12.Name.Equals("Legend"))
							{
								sRaidDPENCorrection.Legend = -1;
								int.TryParse((xmlNode12.InnerText == null) ? "-1" : xmlNode12.InnerText, out sRaidDPENCorrection.Legend);
							}
						}
						consts.RaidDPENCorrection = sRaidDPENCorrection;
					}
					else if (xmlNode2.Name.Equals("StartStats"))
					{
						// Unlike FinishStats, all three phases here are floats, so "0.5" is kept
						// as 0.5.
						TGBattleconstsTable.Consts.sStartStats sStartStats = new TGBattleconstsTable.Consts.sStartStats();
						foreach (object obj15 in xmlNode2.ChildNodes)
						{
							XmlNode xmlNode13 = (XmlNode)obj15;
							if (xmlNode13.Name.Equals("FinishPhase"))
							{
								sStartStats.FinishPhase = 0f;
								float.TryParse((xmlNode13.InnerText == null) ? "0" : xmlNode13.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sStartStats.FinishPhase);
							}
							else if (xmlNode13.Name.Equals("MiddlePhase"))
							{
								sStartStats.MiddlePhase = 0f;
								float.TryParse((xmlNode13.InnerText == null) ? "0" : xmlNode13.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sStartStats.MiddlePhase);
							}
							else if (xmlNode13.Name.Equals("StartPhase"))
							{
								sStartStats.StartPhase = 0f;
								float.TryParse((xmlNode13.InnerText == null) ? "0" : xmlNode13.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sStartStats.StartPhase);
							}
						}
						consts.StartStats = sStartStats;
					}
					else if (xmlNode2.Name.Equals("StatsRatio"))
					{
						TGBattleconstsTable.Consts.sStatsRatio sStatsRatio = new TGBattleconstsTable.Consts.sStatsRatio();
						foreach (object obj16 in xmlNode2.ChildNodes)
						{
							XmlNode xmlNode14 = (XmlNode)obj16;
							// Each Stats element adds one entry that is found only by its position
							// in the list. Rarity comes from an attribute and stays -1 without it.
							// ATK is parsed as an integer while DEF and HP are floats, so an ATK
							// of "1.5" becomes 0.
							if (xmlNode14.Name.Equals("Stats"))
							{
								TGBattleconstsTable.Consts.sStatsRatio.sStats sStats = new TGBattleconstsTable.Consts.sStatsRatio.sStats();
								if (xmlNode14.Attributes["Rarity"] != null)
								{
									sStats.Rarity = -1;
									int.TryParse((xmlNode14.Attributes["Rarity"].Value == null) ? "-1" : xmlNode14.Attributes["Rarity"].Value, out sStats.Rarity);
								}
								foreach (object obj17 in xmlNode14.ChildNodes)
								{
									XmlNode xmlNode15 = (XmlNode)obj17;
									if (xmlNode15.Name.Equals("ATK"))
									{
										sStats.ATK = -1;
										int.TryParse((xmlNode15.InnerText == null) ? "-1" : xmlNode15.InnerText, out sStats.ATK);
									}
									else if (xmlNode15.Name.Equals("DEF"))
									{
										sStats.DEF = 0f;
										float.TryParse((xmlNode15.InnerText == null) ? "0" : xmlNode15.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sStats.DEF);
									}
									else if (xmlNode15.Name.Equals("HP"))
									{
										sStats.HP = 0f;
										float.TryParse((xmlNode15.InnerText == null) ? "0" : xmlNode15.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sStats.HP);
									}
								}
								sStatsRatio.Statss.Add(sStats);
							}
						}
						consts.StatsRatio = sStatsRatio;
					}
					else if (xmlNode2.Name.Equals("Synastry"))
					{
						TGBattleconstsTable.Consts.sSynastry sSynastry = new TGBattleconstsTable.Consts.sSynastry();
						foreach (object obj18 in xmlNode2.ChildNodes)
						{
							XmlNode xmlNode16 = (XmlNode)obj18;
							if (xmlNode16.Name.Equals("Pairs"))
							{
								// Caster and Target are copied as raw attribute strings, with no
								// trimming, and stay empty when the attribute is missing; Multiply
								// stays 0 without its attribute.
								TGBattleconstsTable.Consts.sSynastry.sPairs sPairs = new TGBattleconstsTable.Consts.sSynastry.sPairs();
								if (xmlNode16.Attributes["Caster"] != null)
								{
									sPairs.Caster = xmlNode16.Attributes["Caster"].Value;
								}
								if (xmlNode16.Attributes["Multiply"] != null)
								{
									sPairs.Multiply = 0f;
									float.TryParse((xmlNode16.Attributes["Multiply"].Value == null) ? "0" : xmlNode16.Attributes["Multiply"].Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sPairs.Multiply);
								}
								if (xmlNode16.Attributes["Target"] != null)
								{
									sPairs.Target = xmlNode16.Attributes["Target"].Value;
								}
								sSynastry.Pairss.Add(sPairs);
							}
						}
						consts.Synastry = sSynastry;
					}
					else if (xmlNode2.Name.Equals("UltimateSkill"))
					{
						TGBattleconstsTable.Consts.sUltimateSkill sUltimateSkill = new TGBattleconstsTable.Consts.sUltimateSkill();
						foreach (object obj20 in xmlNode2.ChildNodes)
						{
							XmlNode xmlNode17 = (XmlNode)obj20;
							// Only the GaugeMax child is read; it stays -1 when absent.
							if (xmlNode17.Name.Equals("GaugeMax"))
							{
								sUltimateSkill.GaugeMax = -1;
								int.TryParse((xmlNode17.InnerText == null) ? "-1" : xmlNode17.InnerText, out sUltimateSkill.GaugeMax);
							}
						}
						consts.UltimateSkill = sUltimateSkill;
					}
				}
				// Assigned only after every section of the element has been read, so MainConsts
				// goes from the old object to the complete new one in a single assignment. A later
				// Consts element, in this asset or a following one, replaces it again.
				this.MainConsts = consts;
			}
		}
	}

	/// <summary>
	/// Splits on commas and parses with float.Parse in the current culture. The first component is
	/// required, and empty or non-numeric text there throws, while a missing or empty second
	/// component becomes 1. For example, "3" gives (3, 1) and "3,4" gives (3, 4).
	/// </summary>
	private Vector2 GetVector2(string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		return new Vector2(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]));
	}

	/// <summary>
	/// Same rules with three components: "2,,5" gives (2, 1, 5) and "2" gives (2, 1, 1). Text after
	/// a third comma is ignored.
	/// </summary>
	private Vector3 GetVector3(string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		return new Vector3(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]), (array.Length <= 2 || string.IsNullOrEmpty(array[2])) ? 1f : float.Parse(array[2]));
	}

	/// <summary>
	/// Four-component form of the same rules: "1,2" gives (1, 2, 1, 1).
	/// </summary>
	private Vector4 GetVector4(string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		return new Vector4(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]), (array.Length <= 2 || string.IsNullOrEmpty(array[2])) ? 1f : float.Parse(array[2]), (array.Length <= 3 || string.IsNullOrEmpty(array[3])) ? 1f : float.Parse(array[3]));
	}

	/// <summary>
	/// Every section field starts as a new default object, so a Consts never has null sections even
	/// when its XML element lists none.
	/// </summary>
	[Serializable]
	public class Consts
	{
		public Consts.sACT ACT = new Consts.sACT();

		public Consts.sBattleSpeed BattleSpeed = new Consts.sBattleSpeed();

		public Consts.sComboBonuses ComboBonuses = new Consts.sComboBonuses();
		public Consts.sCritical Critical = new Consts.sCritical();

		public Consts.sDamageTable DamageTable = new Consts.sDamageTable();

		public Consts.sDeterEffectProb DeterEffectProb = new Consts.sDeterEffectProb();

		public Consts.sFinishStats FinishStats = new Consts.sFinishStats();
		public Consts.sRaidACTCorrection RaidACTCorrection = new Consts.sRaidACTCorrection();
		public Consts.sRaidATKCorrection RaidATKCorrection = new Consts.sRaidATKCorrection();
		public Consts.sRaidDPENCorrection RaidDPENCorrection = new Consts.sRaidDPENCorrection();
		public Consts.sStartStats StartStats = new Consts.sStartStats();
		public Consts.sStatsRatio StatsRatio = new Consts.sStatsRatio();
		public Consts.sSynastry Synastry = new Consts.sSynastry();
		public Consts.sUltimateSkill UltimateSkill = new Consts.sUltimateSkill();
		[Serializable]
		public class sACT
		{
			public int Min = -1;
		}

		[Serializable]
		public class sBattleSpeed
		{
			public int AccountLevel = -1;
			public int AccountLevel2 = -1;
			public float Fast;
			public float Fast2;
			public float Normal;
		}

		[Serializable]
		public class sComboBonuses
		{
			/// <summary>
			/// Starts empty, so a ComboBonuses section with no Multiply children gives an empty
			/// list, not null; the DamageTable, StatsRatio and Synastry lists behave the same way.
			/// </summary>
			public List<Consts.sComboBonuses.sMultiply> Multiplys = new List<Consts.sComboBonuses.sMultiply>();

			[Serializable]
			public class sMultiply
			{
				public int Accum = -1;
				public int Value = -1;
			}
		}

		[Serializable]
		public class sCritical
		{
			public int Bonus = -1;
		}

		[Serializable]
		public class sDamageTable
		{
			public List<Consts.sDamageTable.sDamage> Damages = new List<Consts.sDamageTable.sDamage>();


			[Serializable]
			public class sDamage
			{
				public float Multiply;
				public float Prob;
			}
		}

		[Serializable]
		public class sDeterEffectProb
		{
			public float ProbPerLvDiff;
		}

		[Serializable]
		public class sFinishStats
		{
			public float FinishPhase;
			public int MiddlePhase = -1;

			public float StartPhase;
		}

		[Serializable]
		public class sRaidACTCorrection
		{
			public int Abyss = -1;
			public int Easy = -1;
			public int Hero = -1;

			public int Legend = -1;
		}

		[Serializable]
		public class sRaidATKCorrection
		{
			public int Abyss = -1;
			public int Easy = -1;
			public int Hero = -1;

			public int Legend = -1;
		}

		[Serializable]
		public class sRaidDPENCorrection
		{
			public int Abyss = -1;
			public int Easy = -1;
			public int Hero = -1;

			public int Legend = -1;
		}

		[Serializable]
		public class sStartStats
		{
			public float FinishPhase;
			public float MiddlePhase;

			public float StartPhase;
		}

		[Serializable]
		public class sStatsRatio
		{
			public List<Consts.sStatsRatio.sStats> Statss = new List<Consts.sStatsRatio.sStats>();

			[Serializable]
			public class sStats
			{
				public int ATK = -1;
				public float DEF;
				public float HP;

				public int Rarity = -1;
			}
		}

		[Serializable]
		public class sSynastry
		{
			public List<Consts.sSynastry.sPairs> Pairss = new List<Consts.sSynastry.sPairs>();

			[Serializable]
			public class sPairs
			{
				/// <summary>
				/// Empty rather than null when the attribute is missing, so string comparisons on
				/// Caster and Target need no null check.
				/// </summary>
				public string Caster = string.Empty;
				public float Multiply;
				public string Target = string.Empty;
			}
		}

		[Serializable]
		public class sUltimateSkill
		{
			public int GaugeMax = -1;
		}
	}
}
