/*
 * Reads economy constants from XML text assets into a tree of serializable nested classes held in
 * MainConsts and reached through the static Instance. PopulateDataTable loads an unnumbered asset
 * and then numbered assets in sequence, passing each to LoadAsset. LoadAsset walks Consts
 * elements, then their section elements, then each section's fields or attributes. It builds a
 * fresh Consts object for each Consts element and stores it only after that element is fully read.
 * Values missing from the XML keep the class defaults: -1 for ints, 0 for floats and empty lists.
 * The constructor must run, and PopulateDataTable must be called, before Instance.MainConsts holds
 * data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Holds one Consts tree. The static _instance is set by the constructor without any guard, so the
/// newest table object is the one other code sees through Instance.
/// </summary>
public class TGEconomyconstsTable : TGTableBase
{
	/// <summary>
	/// Returns the table object whose constructor ran most recently, or null if none has been
	/// constructed. It does not trigger loading, so MainConsts on the result may still be null.
	/// </summary>
	public static TGEconomyconstsTable Instance
	{
		get
		{
			return TGEconomyconstsTable._instance;
		}
	}

	/// <summary>
	/// Because the object registers itself here, even a table that has not been populated replaces
	/// the previous one as Instance. Callers then see a null MainConsts until PopulateDataTable
	/// runs on the new object.
	/// </summary>
	public TGEconomyconstsTable()
	{
		TGEconomyconstsTable._instance = this;
	}

	/// <summary>
	/// Loads the unnumbered asset first, then economyconsts_1, _2 and so on, so later files are
	/// applied after earlier ones. LoadAsset replaces MainConsts with a whole new Consts for each
	/// Consts element, so the last file that contains one decides every value. A later file
	/// carrying only a Stamina section resets all other sections to their defaults instead of
	/// merging with the base file.
	/// </summary>
	public override void PopulateDataTable()
	{
		UnityEngine.Object asset = TGLoader.Load("Table/economyconsts", "txt");
		// UnityEngine.Object's implicit bool is false for null, so a missing base asset is skipped
		// and the numbered files below still load. A loaded asset that is not a TextAsset still
		// reaches LoadAsset, as null after the as cast.
		if (asset)
		{
			this.LoadAsset(asset as TextAsset);
		}
		// Numbering starts at 1 and must have no gaps. With economyconsts_1, _2 and _4 present,
		// loading _3 returns null, the loop breaks, and _4 is never read.
		int index = 1;
		for (;;)
		{
			asset = TGLoader.Load("Table/economyconsts_" + index, "txt");
			// This is the loop's only exit. Unity's overloaded == also treats a destroyed object
			// as null.
			if (asset == null)
			{
				break;
			}
			// Each numbered file is passed on even if it has no Consts element. In that case
			// MainConsts stays as the previous file set it.
			this.LoadAsset(asset as TextAsset);
			index++;
		}
	}

	/// <summary>
	/// Walks the XML in three levels: Consts elements under the root, section elements under each
	/// Consts, and field elements or attributes under each section. Every name comparison is
	/// ordinal and case-sensitive. Any element whose name matches no branch is ignored without
	/// error.
	/// </summary>
	private void LoadAsset(TextAsset xmlTextAsset)
	{
		// Only direct children of the root element are examined. Comment and text nodes have names
		// such as #comment or #text, so they never match Consts and are skipped.
		foreach (object nodeObj in TGXmlReader.loadXml(xmlTextAsset).DocumentElement.ChildNodes)
		{
			System.Xml.XmlNode node = (System.Xml.XmlNode)nodeObj;
			if (node.Name.Equals("Consts"))
			{
				// A new Consts starts with default section objects from its field initializers. A
				// section missing from this element therefore reads as -1, 0 or an empty list,
				// never as the values from an earlier file.
				TGEconomyconstsTable.Consts consts = new TGEconomyconstsTable.Consts();
				foreach (object sectionObj in node.ChildNodes)
				{
					System.Xml.XmlNode section = (System.Xml.XmlNode)sectionObj;
					// Each matching section builds a new sub-object and assigns it at the end of
					// its branch. If the same section name appears twice inside one Consts
					// element, only the second one's values survive.
					if (section.Name.Equals("APCharge"))
					{
						TGEconomyconstsTable.Consts.sAPCharge sAPCharge = new TGEconomyconstsTable.Consts.sAPCharge();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("SuperGodStone"))
							{
								// Every int scalar uses this pattern: preset -1, then TryParse.
								// TryParse writes 0 to its out argument on failure, so empty or
								// non-numeric text ends as 0, while an element that is absent
								// keeps the -1 from the class initializer. It uses the current
								// culture with integer style: " 30 " gives 30 and "-5" gives -5,
								// but "1,000" or "2.5" give 0.
								sAPCharge.SuperGodStone = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sAPCharge.SuperGodStone);
							}
						}
						consts.APCharge = sAPCharge;
					}
					else if (section.Name.Equals("BPCharge"))
					{
						TGEconomyconstsTable.Consts.sBPCharge sBPCharge = new TGEconomyconstsTable.Consts.sBPCharge();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("SuperGodStone"))
							{
								sBPCharge.SuperGodStone = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sBPCharge.SuperGodStone);
							}
						}
						consts.BPCharge = sBPCharge;
					}
					else if (section.Name.Equals("CharCompose"))
					{
						TGEconomyconstsTable.Consts.sCharCompose sCharCompose = new TGEconomyconstsTable.Consts.sCharCompose();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("Bonus"))
							{
								// float.TryParse uses the invariant culture, so "1.5" parses the
								// same whatever the device's decimal separator is.
								// Failed text also gives 0, so a bad float cannot be told apart
								// from a real 0 here or in any float field below.
								sCharCompose.Bonus = 0f;
								float.TryParse((field.InnerText == null) ? "0" : field.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sCharCompose.Bonus);
							}
							else if (field.Name.Equals("EarningEXP"))
							{
								// Entries are appended in document order, so a value's position in
								// EarningEXPs comes from element order: three EarningEXP elements
								// holding 100, nothing and 300 give [100, -1, 300]. Unlike the
								// scalar fields, this uses int.Parse. Whitespace-only or
								// non-numeric text throws FormatException, and a value beyond int
								// range throws OverflowException. Either exception leaves
								// LoadAsset before MainConsts is assigned and also ends
								// PopulateDataTable, so later numbered files are not loaded.
								sCharCompose.EarningEXPs.Add((field.InnerText == null || field.InnerText.Equals(string.Empty)) ? -1 : int.Parse(field.InnerText));
							}
							else if (field.Name.Equals("Ratio"))
							{
								sCharCompose.Ratio = 0f;
								// NumberStyles.Float allows a sign, surrounding whitespace, a
								// decimal point and an exponent, and AllowThousands adds comma
								// grouping: "1,250.5" gives 1250.5 and "5e-2" gives 0.05.
								float.TryParse((field.InnerText == null) ? "0" : field.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sCharCompose.Ratio);
							}
						}
						consts.CharCompose = sCharCompose;
					}
					else if (section.Name.Equals("CharEnchanting"))
					{
						TGEconomyconstsTable.Consts.sCharEnchanting sCharEnchanting = new TGEconomyconstsTable.Consts.sCharEnchanting();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("Gold"))
							{
								TGEconomyconstsTable.Consts.sCharEnchanting.sGold sGold = new TGEconomyconstsTable.Consts.sCharEnchanting.sGold();
								// The Attributes indexer returns null for a missing attribute, so
								// a Gold element without Base keeps Base at -1. If Base is present
								// but unparsable, it becomes 0. Each Gold element builds a new
								// sGold, so Base and Plus from two separate Gold elements are not
								// combined; the later element's object replaces the earlier one.
								if (field.Attributes["Base"] != null)
								{
									sGold.Base = -1;
									int.TryParse((field.Attributes["Base"].Value == null) ? "-1" : field.Attributes["Base"].Value, out sGold.Base);
								}
								if (field.Attributes["Plus"] != null)
								{
									sGold.Plus = -1;
									int.TryParse((field.Attributes["Plus"].Value == null) ? "-1" : field.Attributes["Plus"].Value, out sGold.Plus);
								}
								sCharEnchanting.Gold = sGold;
							}
							else if (field.Name.Equals("SuperGodStone"))
							{
								// Under CharEnchanting, SuperGodStone carries Base and Plus
								// attributes. In APCharge, BPCharge, ItemGacha and Scout the same
								// element name is read as plain text, so how it is read depends on
								// its section.
								TGEconomyconstsTable.Consts.sCharEnchanting.sSuperGodStone sSuperGodStone = new TGEconomyconstsTable.Consts.sCharEnchanting.sSuperGodStone();
								if (field.Attributes["Base"] != null)
								{
									sSuperGodStone.Base = -1;
									int.TryParse((field.Attributes["Base"].Value == null) ? "-1" : field.Attributes["Base"].Value, out sSuperGodStone.Base);
								}
								if (field.Attributes["Plus"] != null)
								{
									sSuperGodStone.Plus = -1;
									int.TryParse((field.Attributes["Plus"].Value == null) ? "-1" : field.Attributes["Plus"].Value, out sSuperGodStone.Plus);
								}
								sCharEnchanting.SuperGodStone = sSuperGodStone;
							}
						}
						consts.CharEnchanting = sCharEnchanting;
					}
					else if (section.Name.Equals("CharGetOver"))
					{
						TGEconomyconstsTable.Consts.sCharGetOver sCharGetOver = new TGEconomyconstsTable.Consts.sCharGetOver();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("LevelUp"))
							{
								sCharGetOver.LevelUp = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sCharGetOver.LevelUp);
							}
							else if (field.Name.Equals("MaxCount"))
							{
								sCharGetOver.MaxCount = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sCharGetOver.MaxCount);
							}
							else if (field.Name.Equals("Reduction"))
							{
								// Reduction holds its own list of Rarity children. A second
								// Reduction element in the same CharGetOver builds a new
								// sReduction and replaces the first list. Repeated EarningEXP or
								// Price elements, by contrast, extend one list.
								TGEconomyconstsTable.Consts.sCharGetOver.sReduction sReduction = new TGEconomyconstsTable.Consts.sCharGetOver.sReduction();
								foreach (object entryObj in field.ChildNodes)
								{
									System.Xml.XmlNode entry = (System.Xml.XmlNode)entryObj;
									if (entry.Name.Equals("Rarity"))
									{
										// Parsed like the EarningEXP list: empty text stores -1 to
										// keep the slot, and other unparsable text throws.
										sReduction.Raritys.Add((entry.InnerText == null || entry.InnerText.Equals(string.Empty)) ? -1 : int.Parse(entry.InnerText));
									}
								}
								// Assigned after the Rarity loop, so a Reduction element with no
								// Rarity children still replaces any earlier list with an empty
								// one.
								sCharGetOver.Reduction = sReduction;
							}
							else if (field.Name.Equals("Resource"))
							{
								// Resource reads Equal and Under from child elements rather than
								// attributes, with the same int rules as the section-level fields.
								TGEconomyconstsTable.Consts.sCharGetOver.sResource sResource = new TGEconomyconstsTable.Consts.sCharGetOver.sResource();
								foreach (object entryObj in field.ChildNodes)
								{
									System.Xml.XmlNode entry = (System.Xml.XmlNode)entryObj;
									if (entry.Name.Equals("Equal"))
									{
										sResource.Equal = -1;
										int.TryParse((entry.InnerText == null) ? "-1" : entry.InnerText, out sResource.Equal);
									}
									else if (entry.Name.Equals("Under"))
									{
										sResource.Under = -1;
										int.TryParse((entry.InnerText == null) ? "-1" : entry.InnerText, out sResource.Under);
									}
								}
								sCharGetOver.Resource = sResource;
							}
							else if (field.Name.Equals("StatBonus"))
							{
								sCharGetOver.StatBonus = 0f;
								float.TryParse((field.InnerText == null) ? "0" : field.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sCharGetOver.StatBonus);
							}
						}
						consts.CharGetOver = sCharGetOver;
					}
					else if (section.Name.Equals("CharGrowing"))
					{
						TGEconomyconstsTable.Consts.sCharGrowing sCharGrowing = new TGEconomyconstsTable.Consts.sCharGrowing();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("Exp"))
							{
								sCharGrowing.Exp = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sCharGrowing.Exp);
							}
							else if (field.Name.Equals("Gold"))
							{
								sCharGrowing.Gold = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sCharGrowing.Gold);
							}
						}
						consts.CharGrowing = sCharGrowing;
					}
					else if (section.Name.Equals("CharInteraction"))
					{
						TGEconomyconstsTable.Consts.sCharInteraction sCharInteraction = new TGEconomyconstsTable.Consts.sCharInteraction();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("GetFriendShip"))
							{
								sCharInteraction.GetFriendShip = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sCharInteraction.GetFriendShip);
							}
							else if (field.Name.Equals("ResetTime"))
							{
								sCharInteraction.ResetTime = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sCharInteraction.ResetTime);
							}
						}
						consts.CharInteraction = sCharInteraction;
					}
					else if (section.Name.Equals("CharPromoting"))
					{
						TGEconomyconstsTable.Consts.sCharPromoting sCharPromoting = new TGEconomyconstsTable.Consts.sCharPromoting();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("Gold"))
							{
								TGEconomyconstsTable.Consts.sCharPromoting.sGold sGold = new TGEconomyconstsTable.Consts.sCharPromoting.sGold();
								if (field.Attributes["Base"] != null)
								{
									sGold.Base = -1;
									int.TryParse((field.Attributes["Base"].Value == null) ? "-1" : field.Attributes["Base"].Value, out sGold.Base);
								}
								if (field.Attributes["Plus"] != null)
								{
									sGold.Plus = -1;
									int.TryParse((field.Attributes["Plus"].Value == null) ? "-1" : field.Attributes["Plus"].Value, out sGold.Plus);
								}
								sCharPromoting.Gold = sGold;
							}
						}
						consts.CharPromoting = sCharPromoting;
					}
					else if (section.Name.Equals("CharReducting"))
					{
						TGEconomyconstsTable.Consts.sCharReducting sCharReducting = new TGEconomyconstsTable.Consts.sCharReducting();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("DefaultExp"))
							{
								sCharReducting.DefaultExp = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sCharReducting.DefaultExp);
							}
						}
						consts.CharReducting = sCharReducting;
					}
					else if (section.Name.Equals("EnchantCost"))
					{
						TGEconomyconstsTable.Consts.sEnchantCost sEnchantCost = new TGEconomyconstsTable.Consts.sEnchantCost();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("Price"))
							{
								// Prices grows by one entry per Price element in document order. A
								// price is identified only by its position in the list, not by any
								// key.
								sEnchantCost.Prices.Add((field.InnerText == null || field.InnerText.Equals(string.Empty)) ? -1 : int.Parse(field.InnerText));
							}
						}
						consts.EnchantCost = sEnchantCost;
					}
					else if (section.Name.Equals("Formation"))
					{
						TGEconomyconstsTable.Consts.sFormation sFormation = new TGEconomyconstsTable.Consts.sFormation();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("Adventure"))
							{
								sFormation.Adventure = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sFormation.Adventure);
							}
							else if (field.Name.Equals("Raid"))
							{
								sFormation.Raid = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sFormation.Raid);
							}
						}
						consts.Formation = sFormation;
					}
					else if (section.Name.Equals("FriendMaxCount"))
					{
						TGEconomyconstsTable.Consts.sFriendMaxCount sFriendMaxCount = new TGEconomyconstsTable.Consts.sFriendMaxCount();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							// The lowercase names follow and follower must match exactly. An
							// element spelled Follow would be ignored and the field would stay -1.
							if (field.Name.Equals("follow"))
							{
								sFriendMaxCount.follow = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sFriendMaxCount.follow);
							}
							else if (field.Name.Equals("follower"))
							{
								sFriendMaxCount.follower = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sFriendMaxCount.follower);
							}
						}
						consts.FriendMaxCount = sFriendMaxCount;
					}
					else if (section.Name.Equals("Friendship"))
					{
						TGEconomyconstsTable.Consts.sFriendship sFriendship = new TGEconomyconstsTable.Consts.sFriendship();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("Increase"))
							{
								sFriendship.Increase = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sFriendship.Increase);
							}
							else if (field.Name.Equals("Max"))
							{
								sFriendship.Max = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sFriendship.Max);
							}
						}
						consts.Friendship = sFriendship;
					}
					else if (section.Name.Equals("GodStone"))
					{
						TGEconomyconstsTable.Consts.sGodStone sGodStone = new TGEconomyconstsTable.Consts.sGodStone();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("Getting"))
							{
								TGEconomyconstsTable.Consts.sGodStone.sGetting sGetting = new TGEconomyconstsTable.Consts.sGodStone.sGetting();
								// Summoned and Summoning are read as attributes of the Getting
								// element. A missing attribute leaves its field at -1.
								if (field.Attributes["Summoned"] != null)
								{
									sGetting.Summoned = -1;
									int.TryParse((field.Attributes["Summoned"].Value == null) ? "-1" : field.Attributes["Summoned"].Value, out sGetting.Summoned);
								}
								if (field.Attributes["Summoning"] != null)
								{
									sGetting.Summoning = -1;
									int.TryParse((field.Attributes["Summoning"].Value == null) ? "-1" : field.Attributes["Summoning"].Value, out sGetting.Summoning);
								}
								sGodStone.Getting = sGetting;
							}
							else if (field.Name.Equals("Max"))
							{
								sGodStone.Max = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sGodStone.Max);
							}
						}
						consts.GodStone = sGodStone;
					}
					else if (section.Name.Equals("HelperSummon"))
					{
						TGEconomyconstsTable.Consts.sHelperSummon sHelperSummon = new TGEconomyconstsTable.Consts.sHelperSummon();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("Cooltime"))
							{
								sHelperSummon.Cooltime = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sHelperSummon.Cooltime);
							}
						}
						consts.HelperSummon = sHelperSummon;
					}
					else if (section.Name.Equals("ItemCompose"))
					{
						TGEconomyconstsTable.Consts.sItemCompose sItemCompose = new TGEconomyconstsTable.Consts.sItemCompose();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("EarningEXP"))
							{
								sItemCompose.EarningEXPs.Add((field.InnerText == null || field.InnerText.Equals(string.Empty)) ? -1 : int.Parse(field.InnerText));
							}
							else if (field.Name.Equals("Ratio"))
							{
								sItemCompose.Ratio = 0f;
								float.TryParse((field.InnerText == null) ? "0" : field.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sItemCompose.Ratio);
							}
						}
						consts.ItemCompose = sItemCompose;
					}
					else if (section.Name.Equals("ItemGacha"))
					{
						TGEconomyconstsTable.Consts.sItemGacha sItemGacha = new TGEconomyconstsTable.Consts.sItemGacha();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							// Each gacha cost is its own element. The Ten-prefixed values are read
							// separately and not computed from the single ones.
							if (field.Name.Equals("GodStone"))
							{
								sItemGacha.GodStone = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sItemGacha.GodStone);
							}
							else if (field.Name.Equals("RaidPoint"))
							{
								sItemGacha.RaidPoint = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sItemGacha.RaidPoint);
							}
							else if (field.Name.Equals("SuperGodStone"))
							{
								sItemGacha.SuperGodStone = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sItemGacha.SuperGodStone);
							}
							else if (field.Name.Equals("TenGodStone"))
							{
								sItemGacha.TenGodStone = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sItemGacha.TenGodStone);
							}
							else if (field.Name.Equals("TenRaidPoint"))
							{
								sItemGacha.TenRaidPoint = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sItemGacha.TenRaidPoint);
							}
							else if (field.Name.Equals("TenSuperGodStone"))
							{
								sItemGacha.TenSuperGodStone = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sItemGacha.TenSuperGodStone);
							}
						}
						consts.ItemGacha = sItemGacha;
					}
					else if (section.Name.Equals("ItemGetOver"))
					{
						TGEconomyconstsTable.Consts.sItemGetOver sItemGetOver = new TGEconomyconstsTable.Consts.sItemGetOver();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("LevelUp"))
							{
								sItemGetOver.LevelUp = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sItemGetOver.LevelUp);
							}
							else if (field.Name.Equals("MaxCount"))
							{
								sItemGetOver.MaxCount = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sItemGetOver.MaxCount);
							}
							else if (field.Name.Equals("StatBonus"))
							{
								sItemGetOver.StatBonus = 0f;
								float.TryParse((field.InnerText == null) ? "0" : field.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sItemGetOver.StatBonus);
							}
						}
						consts.ItemGetOver = sItemGetOver;
					}
					else if (section.Name.Equals("RaidBonus"))
					{
						TGEconomyconstsTable.Consts.sRaidBonus sRaidBonus = new TGEconomyconstsTable.Consts.sRaidBonus();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("First"))
							{
								// RaidBonus mixes float fields (First, Second, Third) with an int
								// Owner. A decimal such as 0.5 is kept for First but becomes 0 if
								// written for Owner, because int.TryParse rejects it.
								sRaidBonus.First = 0f;
								float.TryParse((field.InnerText == null) ? "0" : field.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sRaidBonus.First);
							}
							else if (field.Name.Equals("Owner"))
							{
								sRaidBonus.Owner = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sRaidBonus.Owner);
							}
							else if (field.Name.Equals("Second"))
							{
								sRaidBonus.Second = 0f;
								float.TryParse((field.InnerText == null) ? "0" : field.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sRaidBonus.Second);
							}
							else if (field.Name.Equals("Third"))
							{
								sRaidBonus.Third = 0f;
								float.TryParse((field.InnerText == null) ? "0" : field.InnerText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sRaidBonus.Third);
							}
						}
						consts.RaidBonus = sRaidBonus;
					}
					else if (section.Name.Equals("ResetSkillPoint"))
					{
						TGEconomyconstsTable.Consts.sResetSkillPoint sResetSkillPoint = new TGEconomyconstsTable.Consts.sResetSkillPoint();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("ResetPrice"))
							{
								sResetSkillPoint.ResetPrice = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sResetSkillPoint.ResetPrice);
							}
						}
						consts.ResetSkillPoint = sResetSkillPoint;
					}
					else if (section.Name.Equals("Scout"))
					{
						TGEconomyconstsTable.Consts.sScout sScout = new TGEconomyconstsTable.Consts.sScout();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("GodStone"))
							{
								sScout.GodStone = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sScout.GodStone);
							}
							else if (field.Name.Equals("SuperGodStone"))
							{
								sScout.SuperGodStone = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sScout.SuperGodStone);
							}
							else if (field.Name.Equals("TenGodStone"))
							{
								sScout.TenGodStone = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sScout.TenGodStone);
							}
							else if (field.Name.Equals("TenSuperGodStone"))
							{
								sScout.TenSuperGodStone = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sScout.TenSuperGodStone);
							}
							else if (field.Name.Equals("Tutorial"))
							{
								sScout.Tutorial = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sScout.Tutorial);
							}
						}
						consts.Scout = sScout;
					}
					else if (section.Name.Equals("SkillLvUp"))
					{
						TGEconomyconstsTable.Consts.sSkillLvUp sSkillLvUp = new TGEconomyconstsTable.Consts.sSkillLvUp();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("Gold"))
							{
								TGEconomyconstsTable.Consts.sSkillLvUp.sGold sGold = new TGEconomyconstsTable.Consts.sSkillLvUp.sGold();
								if (field.Attributes["Base"] != null)
								{
									sGold.Base = -1;
									int.TryParse((field.Attributes["Base"].Value == null) ? "-1" : field.Attributes["Base"].Value, out sGold.Base);
								}
								if (field.Attributes["Plus"] != null)
								{
									sGold.Plus = -1;
									int.TryParse((field.Attributes["Plus"].Value == null) ? "-1" : field.Attributes["Plus"].Value, out sGold.Plus);
								}
								sSkillLvUp.Gold = sGold;
							}
						}
						consts.SkillLvUp = sSkillLvUp;
					}
					else if (section.Name.Equals("Stamina"))
					{
						TGEconomyconstsTable.Consts.sStamina sStamina = new TGEconomyconstsTable.Consts.sStamina();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("Min"))
							{
								sStamina.Min = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sStamina.Min);
							}
							else if (field.Name.Equals("Quantity"))
							{
								sStamina.Quantity = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sStamina.Quantity);
							}
							else if (field.Name.Equals("convCharExp"))
							{
								sStamina.convCharExp = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sStamina.convCharExp);
							}
							else if (field.Name.Equals("convMasterExp"))
							{
								sStamina.convMasterExp = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sStamina.convMasterExp);
							}
							else if (field.Name.Equals("convMin"))
							{
								sStamina.convMin = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sStamina.convMin);
							}
						}
						consts.Stamina = sStamina;
					}
					else if (section.Name.Equals("StorageLimit"))
					{
						TGEconomyconstsTable.Consts.sStorageLimit sStorageLimit = new TGEconomyconstsTable.Consts.sStorageLimit();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("EquipmentStorage"))
							{
								sStorageLimit.EquipmentStorage = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sStorageLimit.EquipmentStorage);
							}
							else if (field.Name.Equals("HeroStorage"))
							{
								sStorageLimit.HeroStorage = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sStorageLimit.HeroStorage);
							}
							else if (field.Name.Equals("MaterialStackLimit"))
							{
								sStorageLimit.MaterialStackLimit = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sStorageLimit.MaterialStackLimit);
							}
							else if (field.Name.Equals("MaterialStorage"))
							{
								sStorageLimit.MaterialStorage = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sStorageLimit.MaterialStorage);
							}
							else if (field.Name.Equals("StorageExccedCount"))
							{
								sStorageLimit.StorageExccedCount = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sStorageLimit.StorageExccedCount);
							}
						}
						consts.StorageLimit = sStorageLimit;
					}
					else if (section.Name.Equals("Transcend"))
					{
						TGEconomyconstsTable.Consts.sTranscend sTranscend = new TGEconomyconstsTable.Consts.sTranscend();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("Exp"))
							{
								sTranscend.Exp = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sTranscend.Exp);
							}
							else if (field.Name.Equals("Overlap"))
							{
								sTranscend.Overlap = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sTranscend.Overlap);
							}
							else if (field.Name.Equals("Reset"))
							{
								sTranscend.Reset = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sTranscend.Reset);
							}
						}
						consts.Transcend = sTranscend;
					}
					else if (section.Name.Equals("TranscendLuckOnly"))
					{
						// TranscendLuckOnly is parsed the same way as Transcend but into its own
						// type and field, so the two sections can hold different values.
						TGEconomyconstsTable.Consts.sTranscendLuckOnly sTranscendLuckOnly = new TGEconomyconstsTable.Consts.sTranscendLuckOnly();
						foreach (object fieldObj in section.ChildNodes)
						{
							System.Xml.XmlNode field = (System.Xml.XmlNode)fieldObj;
							if (field.Name.Equals("Exp"))
							{
								sTranscendLuckOnly.Exp = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sTranscendLuckOnly.Exp);
							}
							else if (field.Name.Equals("Overlap"))
							{
								sTranscendLuckOnly.Overlap = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sTranscendLuckOnly.Overlap);
							}
							else if (field.Name.Equals("Reset"))
							{
								sTranscendLuckOnly.Reset = -1;
								int.TryParse((field.InnerText == null) ? "-1" : field.InnerText, out sTranscendLuckOnly.Reset);
							}
						}
						consts.TranscendLuckOnly = sTranscendLuckOnly;
					}
				}
				// Assigned only after all sections are read, so a Consts that throws partway
				// through is never stored. With several Consts elements in one file, the last one
				// is kept.
				this.MainConsts = consts;
			}
		}
	}

	/// <summary>
	/// Splits on commas and parses with float.Parse in the current culture, unlike the
	/// invariant-culture float fields in LoadAsset. The first component is required: an empty
	/// string splits into one empty entry and float.Parse throws FormatException.
	/// </summary>
	private Vector2 GetVector2(string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		// A missing or empty second component becomes 1, not 0: "5" and "5," both give (5, 1), and
		// "5,2" gives (5, 2).
		return new Vector2(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]));
	}

	private Vector3 GetVector3(string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		// Each component after the first falls back to 1 on its own: "2,,3" gives (2, 1, 3) and
		// "2" gives (2, 1, 1).
		return new Vector3(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]), (array.Length <= 2 || string.IsNullOrEmpty(array[2])) ? 1f : float.Parse(array[2]));
	}

	private Vector4 GetVector4(string data)
	{
		string[] array = data.Split(new char[]
		{
			','
		});
		// Components past the fourth are ignored, so "1,2,3,4,5" gives (1, 2, 3, 4), while "0,0"
		// gives (0, 0, 1, 1).
		return new Vector4(float.Parse(array[0]), (array.Length <= 1 || string.IsNullOrEmpty(array[1])) ? 1f : float.Parse(array[1]), (array.Length <= 2 || string.IsNullOrEmpty(array[2])) ? 1f : float.Parse(array[2]), (array.Length <= 3 || string.IsNullOrEmpty(array[3])) ? 1f : float.Parse(array[3]));
	}

	/// <summary>
	/// Written only by the constructor and read only by Instance. Being static, it is shared by all
	/// code and points at whichever table was created last.
	/// </summary>
	private static TGEconomyconstsTable _instance;

	/// <summary>
	/// Has no initializer, so it is null until a Consts element has been fully read. Code reading
	/// it before PopulateDataTable, or when no loaded file contains Consts, must handle null.
	/// </summary>
	public TGEconomyconstsTable.Consts MainConsts;

	/// <summary>
	/// Root of the constant tree, with one field per section name that LoadAsset recognises. Each
	/// section field is created by its initializer, so a section left out of the XML still exists
	/// with defaults instead of being null.
	/// </summary>
	[Serializable]
	public class Consts
	{
		public TGEconomyconstsTable.Consts.sAPCharge APCharge = new TGEconomyconstsTable.Consts.sAPCharge();

		public TGEconomyconstsTable.Consts.sBPCharge BPCharge = new TGEconomyconstsTable.Consts.sBPCharge();

		public TGEconomyconstsTable.Consts.sCharCompose CharCompose = new TGEconomyconstsTable.Consts.sCharCompose();

		public TGEconomyconstsTable.Consts.sCharEnchanting CharEnchanting = new TGEconomyconstsTable.Consts.sCharEnchanting();

		public TGEconomyconstsTable.Consts.sCharGetOver CharGetOver = new TGEconomyconstsTable.Consts.sCharGetOver();

		public TGEconomyconstsTable.Consts.sCharGrowing CharGrowing = new TGEconomyconstsTable.Consts.sCharGrowing();

		public TGEconomyconstsTable.Consts.sCharInteraction CharInteraction = new TGEconomyconstsTable.Consts.sCharInteraction();

		public TGEconomyconstsTable.Consts.sCharPromoting CharPromoting = new TGEconomyconstsTable.Consts.sCharPromoting();

		public TGEconomyconstsTable.Consts.sCharReducting CharReducting = new TGEconomyconstsTable.Consts.sCharReducting();

		public TGEconomyconstsTable.Consts.sEnchantCost EnchantCost = new TGEconomyconstsTable.Consts.sEnchantCost();

		public TGEconomyconstsTable.Consts.sFormation Formation = new TGEconomyconstsTable.Consts.sFormation();

		public TGEconomyconstsTable.Consts.sFriendMaxCount FriendMaxCount = new TGEconomyconstsTable.Consts.sFriendMaxCount();

		public TGEconomyconstsTable.Consts.sFriendship Friendship = new TGEconomyconstsTable.Consts.sFriendship();

		public TGEconomyconstsTable.Consts.sGodStone GodStone = new TGEconomyconstsTable.Consts.sGodStone();

		public TGEconomyconstsTable.Consts.sHelperSummon HelperSummon = new TGEconomyconstsTable.Consts.sHelperSummon();

		public TGEconomyconstsTable.Consts.sItemCompose ItemCompose = new TGEconomyconstsTable.Consts.sItemCompose();

		public TGEconomyconstsTable.Consts.sItemGacha ItemGacha = new TGEconomyconstsTable.Consts.sItemGacha();

		public TGEconomyconstsTable.Consts.sItemGetOver ItemGetOver = new TGEconomyconstsTable.Consts.sItemGetOver();

		public TGEconomyconstsTable.Consts.sRaidBonus RaidBonus = new TGEconomyconstsTable.Consts.sRaidBonus();

		public TGEconomyconstsTable.Consts.sResetSkillPoint ResetSkillPoint = new TGEconomyconstsTable.Consts.sResetSkillPoint();

		public TGEconomyconstsTable.Consts.sScout Scout = new TGEconomyconstsTable.Consts.sScout();

		public TGEconomyconstsTable.Consts.sSkillLvUp SkillLvUp = new TGEconomyconstsTable.Consts.sSkillLvUp();

		public TGEconomyconstsTable.Consts.sStamina Stamina = new TGEconomyconstsTable.Consts.sStamina();

		public TGEconomyconstsTable.Consts.sStorageLimit StorageLimit = new TGEconomyconstsTable.Consts.sStorageLimit();

		public TGEconomyconstsTable.Consts.sTranscend Transcend = new TGEconomyconstsTable.Consts.sTranscend();

		public TGEconomyconstsTable.Consts.sTranscendLuckOnly TranscendLuckOnly = new TGEconomyconstsTable.Consts.sTranscendLuckOnly();

		/// <summary>
		/// Every int field in these nested classes starts at -1 and every float at 0, so -1 means
		/// the element or attribute was absent. For an int, 0 can be either a real zero or text
		/// that failed to parse.
		/// </summary>
		[Serializable]
		public class sAPCharge
		{
			public int SuperGodStone = -1;
		}

		[Serializable]
		public class sBPCharge
		{
			public int SuperGodStone = -1;
		}

		/// <summary>
		/// EarningEXPs holds one entry per EarningEXP element in document order, with -1 for an
		/// empty one. Bonus and Ratio stay 0 when absent or unparsable.
		/// </summary>
		[Serializable]
		public class sCharCompose
		{
			public List<int> EarningEXPs = new List<int>();

			public float Bonus;

			public float Ratio;
		}

		/// <summary>
		/// Groups two Base and Plus pairs read from attributes: one from the Gold element and one
		/// from SuperGodStone.
		/// </summary>
		[Serializable]
		public class sCharEnchanting
		{
			public TGEconomyconstsTable.Consts.sCharEnchanting.sGold Gold = new TGEconomyconstsTable.Consts.sCharEnchanting.sGold();

			public TGEconomyconstsTable.Consts.sCharEnchanting.sSuperGodStone SuperGodStone = new TGEconomyconstsTable.Consts.sCharEnchanting.sSuperGodStone();

			/// <summary>
			/// A distinct type from the sGold classes in sCharPromoting and sSkillLvUp despite
			/// having the same two fields, so instances of one cannot be assigned to the others.
			/// </summary>
			[Serializable]
			public class sGold
			{
				public int Base = -1;

				public int Plus = -1;
			}

			[Serializable]
			public class sSuperGodStone
			{
				public int Base = -1;

				public int Plus = -1;
			}
		}

		/// <summary>
		/// Mixes scalar ints, a float StatBonus and two nested objects. Reduction and Resource are
		/// each replaced as a whole when their elements appear.
		/// </summary>
		[Serializable]
		public class sCharGetOver
		{
			public int LevelUp = -1;

			public int MaxCount = -1;

			public TGEconomyconstsTable.Consts.sCharGetOver.sReduction Reduction = new TGEconomyconstsTable.Consts.sCharGetOver.sReduction();

			public TGEconomyconstsTable.Consts.sCharGetOver.sResource Resource = new TGEconomyconstsTable.Consts.sCharGetOver.sResource();

			public float StatBonus;

			[Serializable]
			public class sReduction
			{
				/// <summary>
				/// Rarity values in document order, with -1 marking an empty Rarity element.
				/// </summary>
				public List<int> Raritys = new List<int>();
			}

			/// <summary>
			/// Equal and Under come from child elements of Resource and stay -1 if those elements
			/// are absent.
			/// </summary>
			[Serializable]
			public class sResource
			{
				public int Equal = -1;

				public int Under = -1;
			}
		}

		[Serializable]
		public class sCharGrowing
		{
			public int Exp = -1;

			public int Gold = -1;
		}

		[Serializable]
		public class sCharInteraction
		{
			public int GetFriendShip = -1;

			public int ResetTime = -1;
		}

		[Serializable]
		public class sCharPromoting
		{
			public TGEconomyconstsTable.Consts.sCharPromoting.sGold Gold = new TGEconomyconstsTable.Consts.sCharPromoting.sGold();

			[Serializable]
			public class sGold
			{
				public int Base = -1;

				public int Plus = -1;
			}
		}

		[Serializable]
		public class sCharReducting
		{
			public int DefaultExp = -1;
		}

		[Serializable]
		public class sEnchantCost
		{
			/// <summary>
			/// Indexed by position only: one entry per Price element, with -1 for an empty one.
			/// </summary>
			public List<int> Prices = new List<int>();
		}

		[Serializable]
		public class sFormation
		{
			public int Adventure = -1;

			public int Raid = -1;
		}

		[Serializable]
		public class sFriendMaxCount
		{
			public int follow = -1;

			public int follower = -1;
		}

		[Serializable]
		public class sFriendship
		{
			public int Increase = -1;

			public int Max = -1;
		}

		/// <summary>
		/// Getting comes from attributes of one element and Max from element text. Both stay -1
		/// when missing.
		/// </summary>
		[Serializable]
		public class sGodStone
		{
			public TGEconomyconstsTable.Consts.sGodStone.sGetting Getting = new TGEconomyconstsTable.Consts.sGodStone.sGetting();

			public int Max = -1;

			[Serializable]
			public class sGetting
			{
				public int Summoned = -1;

				public int Summoning = -1;
			}
		}

		[Serializable]
		public class sHelperSummon
		{
			public int Cooltime = -1;
		}

		[Serializable]
		public class sItemCompose
		{
			public List<int> EarningEXPs = new List<int>();

			public float Ratio;
		}

		/// <summary>
		/// Each field is filled from an element of exactly the same name. An element with no match
		/// leaves its field at -1.
		/// </summary>
		[Serializable]
		public class sItemGacha
		{
			public int GodStone = -1;

			public int RaidPoint = -1;

			public int SuperGodStone = -1;

			public int TenGodStone = -1;

			public int TenRaidPoint = -1;

			public int TenSuperGodStone = -1;
		}

		[Serializable]
		public class sItemGetOver
		{
			public int LevelUp = -1;

			public int MaxCount = -1;

			public float StatBonus;
		}

		/// <summary>
		/// First, Second and Third are floats read with the invariant culture. Owner is an int read
		/// with the current culture and integer style.
		/// </summary>
		[Serializable]
		public class sRaidBonus
		{
			public float First;

			public float Second;

			public float Third;

			public int Owner = -1;
		}

		[Serializable]
		public class sResetSkillPoint
		{
			public int ResetPrice = -1;
		}

		/// <summary>
		/// Five int elements read independently. Names must match exactly, Ten prefix included.
		/// </summary>
		[Serializable]
		public class sScout
		{
			public int GodStone = -1;

			public int SuperGodStone = -1;

			public int TenGodStone = -1;

			public int TenSuperGodStone = -1;

			public int Tutorial = -1;
		}

		[Serializable]
		public class sSkillLvUp
		{
			public TGEconomyconstsTable.Consts.sSkillLvUp.sGold Gold = new TGEconomyconstsTable.Consts.sSkillLvUp.sGold();

			[Serializable]
			public class sGold
			{
				public int Base = -1;

				public int Plus = -1;
			}
		}

		/// <summary>
		/// convCharExp, convMasterExp and convMin are matched with their lowercase first letter
		/// exactly as written here. Each stays -1 if its element is absent.
		/// </summary>
		[Serializable]
		public class sStamina
		{
			public int Min = -1;

			public int Quantity = -1;

			public int convCharExp = -1;

			public int convMasterExp = -1;

			public int convMin = -1;
		}

		/// <summary>
		/// Element names must match these field names exactly, including StorageExccedCount. Any
		/// other spelling leaves the field at -1.
		/// </summary>
		[Serializable]
		public class sStorageLimit
		{
			public int EquipmentStorage = -1;

			public int HeroStorage = -1;

			public int MaterialStackLimit = -1;

			public int MaterialStorage = -1;

			public int StorageExccedCount = -1;
		}

		/// <summary>
		/// Exp, Overlap and Reset are filled only from child elements of the Transcend section.
		/// </summary>
		[Serializable]
		public class sTranscend
		{
			public int Exp = -1;

			public int Overlap = -1;

			public int Reset = -1;
		}

		/// <summary>
		/// Same shape as sTranscend but a separate type, filled only from the TranscendLuckOnly
		/// section.
		/// </summary>
		[Serializable]
		public class sTranscendLuckOnly
		{
			public int Exp = -1;

			public int Overlap = -1;

			public int Reset = -1;
		}
	}
}
