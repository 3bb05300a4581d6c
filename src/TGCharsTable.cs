/*
 * Loads character definitions from one or more XML text assets into a list of nested Character
 * records, then indexes them by their Index value for lookup. PopulateDataTable clears the list
 * and feeds the base chars asset, then each consecutively numbered chars_N asset, through
 * LoadAsset, which appends one Character per Character element. ResetDictionary must run
 * afterwards to rebuild the dictionary that GetCharacter and Characters read; until then, lookups
 * reflect the previous load. Integer fields start at -1, floats at 0f and strings empty. The three
 * enum converters match fixed names and fall back to a default on any other text.
 */
using UnityEngine;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;

/// <summary>
/// PopulateDataTable and ResetDictionary override members of TGTableBase, which decides when they
/// run.
/// </summary>
public class TGCharsTable : TGTableBase
{
	/// <summary>
	/// The constructor sets this, so it refers to whichever TGCharsTable was constructed most
	/// recently. It stays null until one is constructed.
	/// </summary>
	private static TGCharsTable _instance;
	
	public static TGCharsTable Instance { get { return _instance; } }
	
	/// <summary>
	/// Maps an exact, case-sensitive category name to its enum member. Any unmatched text falls
	/// through to OneHandSword, so "TwoHandedSword" or a lowercase "bow" loads as OneHandSword
	/// rather than failing. The argument must not be null, since Equals is called on it.
	/// </summary>
	private TGEnums.EquipItemCategory GetEquipItemCategory(string typeString)
	{
		if(typeString.Equals("OneHandSword")) return TGEnums.EquipItemCategory.OneHandSword;
		if(typeString.Equals("TwoHandSword")) return TGEnums.EquipItemCategory.TwoHandSword;
		if(typeString.Equals("Knuckle")) return TGEnums.EquipItemCategory.Knuckle;
		if(typeString.Equals("Dagger")) return TGEnums.EquipItemCategory.Dagger;
		if(typeString.Equals("Bow")) return TGEnums.EquipItemCategory.Bow;
		if(typeString.Equals("Gun")) return TGEnums.EquipItemCategory.Gun;
		if(typeString.Equals("Mace")) return TGEnums.EquipItemCategory.Mace;
		if(typeString.Equals("Wand")) return TGEnums.EquipItemCategory.Wand;
		if(typeString.Equals("LightArmor")) return TGEnums.EquipItemCategory.LightArmor;
		if(typeString.Equals("HeavyArmor")) return TGEnums.EquipItemCategory.HeavyArmor;
		if(typeString.Equals("Bracelet")) return TGEnums.EquipItemCategory.Bracelet;
		if(typeString.Equals("Ring")) return TGEnums.EquipItemCategory.Ring;
		if(typeString.Equals("Amulet")) return TGEnums.EquipItemCategory.Amulet;
		if(typeString.Equals("NA")) return TGEnums.EquipItemCategory.NA;
		return TGEnums.EquipItemCategory.OneHandSword;
	}
	/// <summary>
	/// Follows the same pattern for elemental attributes, with unmatched text becoming Fire.
	/// "Water" and "fire" both yield Fire, so after loading a misspelled attribute cannot be told
	/// apart from a real Fire entry.
	/// </summary>
	private TGEnums.AttrTypes GetAttrTypes(string typeString)
	{
		if(typeString.Equals("Fire")) return TGEnums.AttrTypes.Fire;
		if(typeString.Equals("Aqua")) return TGEnums.AttrTypes.Aqua;
		if(typeString.Equals("Earth")) return TGEnums.AttrTypes.Earth;
		if(typeString.Equals("Dark")) return TGEnums.AttrTypes.Dark;
		if(typeString.Equals("Light")) return TGEnums.AttrTypes.Light;
		if(typeString.Equals("Default")) return TGEnums.AttrTypes.Default;
		if(typeString.Equals("Neutral")) return TGEnums.AttrTypes.Neutral;
		return TGEnums.AttrTypes.Fire;
	}
	/// <summary>
	/// Only "Normal" and "LuckOnly" are recognized; any other text, including an empty Type
	/// element, yields Normal.
	/// </summary>
	private TGEnums.TranscendType GetTranscendType(string typeString)
	{
		if(typeString.Equals("Normal")) return TGEnums.TranscendType.Normal;
		if(typeString.Equals("LuckOnly")) return TGEnums.TranscendType.LuckOnly;
		return TGEnums.TranscendType.Normal;
	}

	#region DEFINE_TABLE
	/// <summary>
	/// Holds one parsed row of the chars table. A freshly constructed Character has every nested
	/// record allocated, so a row whose XML omits a section still carries empty lists and sentinel
	/// values there. LoadAsset replaces these nested objects wholesale when the section is present.
	/// </summary>
	[System.Serializable]
	public class Character
	{
		[System.Serializable]
		public class sPromoting
		{
			[System.Serializable]
			public class sReqItems
			{
				[System.Serializable]
				public class sItem
				{
					/// <summary>
					/// Count comes from the Item element's Count attribute and Value from its text.
					/// Without the attribute, Count stays -1.
					/// </summary>
					public int Count = -1;
					public int Value = -1;

					public sItem()
					{
					}
				}
				/// <summary>
				/// Gets one entry per Item child, in document order; children with other names are
				/// ignored.
				/// </summary>
				public List<sItem> Items = new List<sItem>();
			}
			public int PromoteCharge = -1;
			public sReqItems ReqItems = new sReqItems();
			public int ReqLv = -1;
			public int Result = -1;
			/// <summary>
			/// Becomes true only for text equal to TRUE in any letter case. Any other text, such as
			/// 1 or yes, leaves it false.
			/// </summary>
			public bool isPromotable = false;
		}

		[System.Serializable]
		public class sSkills
		{
			[System.Serializable]
			public class sActive
			{
				[System.Serializable]
				public class sSkill
				{
					public string Ani = string.Empty;
					public int Value = -1;

					public sSkill()
					{
					}
				}
				/// <summary>
				/// Each Active holds a single skill. If an Active element contains several Skill
				/// children, the last one overwrites the earlier ones.
				/// </summary>
				public sSkill Skill = new sSkill();

				public sActive()
				{
				}
			}
			/// <summary>
			/// Each Active element appends one entry, so repeated Active elements accumulate in
			/// document order, unlike Ultimate, which is replaced.
			/// </summary>
			public List<sActive> Actives = new List<sActive>();
			public int LeaderSkill = -1;
			[System.Serializable]
			public class sPassive
			{
				[System.Serializable]
				public class sSkill
				{
					/// <summary>
					/// Keeps the enum's zero value when the Passive skill has no EquipCondition
					/// child. When the child exists, its text goes through GetEquipItemCategory.
					/// </summary>
					public TGEnums.EquipItemCategory EquipCondition = new TGEnums.EquipItemCategory();
					/// <summary>
					/// Filled from a child element named exactly EquipLvCondotion; a tag spelled
					/// any other way is skipped and the field stays -1.
					/// </summary>
					public int EquipLvCondotion = -1;
					public int Value = -1;

					public sSkill()
					{
					}
				}
				public sSkill Skill = new sSkill();

				public sPassive()
				{
				}
			}
			public List<sPassive> Passives = new List<sPassive>();
			[System.Serializable]
			public class sUltimate
			{
				[System.Serializable]
				public class sSkill
				{
					public string Ani = string.Empty;
					public int Value = -1;

					public sSkill()
					{
					}
				}
				public sSkill Skill = new sSkill();

				public sUltimate()
				{
				}
			}
			/// <summary>
			/// Only one Ultimate is kept: a later Ultimate element replaces the earlier one
			/// entirely.
			/// </summary>
			public sUltimate Ultimate = new sUltimate();
		}

		/// <summary>
		/// ACT, ATK, DEF and HP store Ratio as a float parsed with the invariant culture, while
		/// CRIT, CRITBonus, DAA, DAR and DPEN store it as an int. Fractional text such as 0.5 in an
		/// int Ratio therefore fails to parse and leaves 0.
		/// </summary>
		[System.Serializable]
		public class sStats
		{
			[System.Serializable]
			public class sACT
			{
				public int Base = -1;
				public int Max = -1;
				public float Ratio = 0f;
				public int StartAct = -1;

				public sACT()
				{
				}
			}
			public sACT ACT = new sACT();
			/// <summary>
			/// Keeps the enum's zero value if the Stats element has no ATTR child; otherwise
			/// GetAttrTypes decides.
			/// </summary>
			public TGEnums.AttrTypes ATTR = new TGEnums.AttrTypes();
			[System.Serializable]
			public class sATK
			{
				public int Base = -1;
				public int Max = -1;
				public float Ratio = 0f;

				public sATK()
				{
				}
			}
			public sATK ATK = new sATK();
			[System.Serializable]
			public class sCRIT
			{
				public int Base = -1;
				public int Max = -1;
				public int Ratio = -1;

				public sCRIT()
				{
				}
			}
			public sCRIT CRIT = new sCRIT();
			[System.Serializable]
			public class sCRITBonus
			{
				public int Base = -1;
				public int Max = -1;
				public int Ratio = -1;

				public sCRITBonus()
				{
				}
			}
			public sCRITBonus CRITBonus = new sCRITBonus();
			[System.Serializable]
			public class sDAA
			{
				public int Base = -1;
				public int Max = -1;
				public int Ratio = -1;

				public sDAA()
				{
				}
			}
			public sDAA DAA = new sDAA();
			[System.Serializable]
			public class sDAR
			{
				public int Base = -1;
				public int Max = -1;
				public int Ratio = -1;

				public sDAR()
				{
				}
			}
			public sDAR DAR = new sDAR();
			[System.Serializable]
			public class sDEF
			{
				public int Base = -1;
				public int Max = -1;
				public float Ratio = 0f;

				public sDEF()
				{
				}
			}
			public sDEF DEF = new sDEF();
			[System.Serializable]
			public class sDPEN
			{
				public int Base = -1;
				public int Max = -1;
				public int Ratio = -1;

				public sDPEN()
				{
				}
			}
			public sDPEN DPEN = new sDPEN();
			[System.Serializable]
			public class sHP
			{
				public int Base = -1;
				public int Max = -1;
				public float Ratio = 0f;

				public sHP()
				{
				}
			}
			public sHP HP = new sHP();
			/// <summary>
			/// Parsed from Stats/Job, independently of the top-level Character.Job; the loader does
			/// not reconcile the two, and the same holds for Race.
			/// </summary>
			public int Job = -1;
			public int Race = -1;
		}

		[System.Serializable]
		public class sTranscend
		{
			/// <summary>
			/// Filled from Transcend/Skill elements in document order, so duplicates are kept.
			/// </summary>
			public List<int> Skills = new List<int>();
			public TGEnums.TranscendType Type = new TGEnums.TranscendType();

			public sTranscend()
			{
			}
		}
		/// <summary>
		/// Each field starts at its sentinel and changes only when the matching XML node is
		/// present. A node that is present but empty or malformed yields 0 (or 0f), not -1, because
		/// TryParse writes zero to its out argument on failure.
		/// </summary>
		public float CompositePriceRate = 0f;
		public bool EquipSlotFlag = false;
		public bool HasBiography = false;
		public bool IsMovable = false;
		public bool IsSellable = false;
		public bool OverlapItem = false;
		public int Base = -1;
		public int Biography = -1;
		public int Chapter = -1;
		public int CharPrefab = -1;
		public int CompositePrice = -1;
		public int Cost = -1;
		public string Desc = string.Empty;
		public int Dialog = -1;
		public int EarningRatio = -1;
		public int GrowthType = -1;
		/// <summary>
		/// Used as the dictionary key in ResetDictionary. Rows without an Index attribute keep -1,
		/// so they all share key -1 and only the first of them is reachable through GetCharacter.
		/// </summary>
		public int Index = -1;
		public int Job = -1;
		public int MaxLv = -1;
		public string MetaInfo = string.Empty;
		public string Name = string.Empty;
		public string NameSID = string.Empty;
		public int PriceSell = -1;
		public sPromoting Promoting = new sPromoting();
		public int Race = -1;
		public int Rarity = -1;
		public sSkills Skills = new sSkills();
		public sStats Stats = new sStats();
		public sTranscend Transcend = new sTranscend();
		public string VoiceFile = string.Empty;
		public int VoicePass = -1;
	}
	#endregion

	/// <summary>
	/// Holds the raw rows in load order, duplicates included; ResetDictionary builds the lookup
	/// from this list.
	/// </summary>
	public List<Character> m_Characters = new List<Character>();
	Dictionary<int, Character> m_CharactersDict = new Dictionary<int, Character>();
	/// <summary>
	/// Returns the dictionary instance itself, so changes a caller makes to it also affect
	/// GetCharacter.
	/// </summary>
	public Dictionary<int, Character> Characters { get { return m_CharactersDict; } }
	
	public TGCharsTable()
	{
		_instance = this;	
	}

	/// <summary>
	/// Looks up the row by Index and returns null when absent, including when ResetDictionary has
	/// not run since the rows were loaded.
	/// </summary>
	public Character GetCharacter(int Index)
	{
		Character _value = null;
		if(false == m_CharactersDict.TryGetValue(Index, out _value)) return null;
		return _value;
	}

	/// <summary>
	/// Rebuilds the lookup from m_Characters, and when two rows share an Index the first in list
	/// order wins. PopulateDataTable appends chars before chars_1 and chars_1 before chars_2, so an
	/// earlier file's row shadows a later row with the same Index.
	/// </summary>
	public override void ResetDictionary()
	{
		// Clearing first means rows removed from m_Characters since the last rebuild no longer
		// resolve.
		m_CharactersDict.Clear();
		foreach(var each in m_Characters)
		{
			if(m_CharactersDict.ContainsKey(each.Index))
			{
				// 테이블에 키 중복이 있습니다.
				continue;
			}
			m_CharactersDict.Add(each.Index, each);
		}
	}

	/// <summary>
	/// Clears the row list but not the dictionary, so ResetDictionary must follow before
	/// GetCharacter can see the newly loaded rows.
	/// </summary>
	public override void PopulateDataTable()
	{
		m_Characters.Clear();
		var textAsset = TGLoader.Load("Table/chars", "txt");
		// The base chars asset is optional; if it does not load, the numbered files are still
		// tried.
		if(textAsset)
		{
			LoadAsset(textAsset as TextAsset);
		}

		// 여러 파일로 저장했을 경우 로드.
		// chars_1.txt, chars_2.txt, chars_3.txt ...
		int loadFileNum = 1;
		// Probes chars_1, chars_2 and upward, stopping at the first number that fails to load. A
		// gap ends the sequence: with chars_1 and chars_3 present but chars_2 absent, chars_3 is
		// never read.
		while(true)
		{
			textAsset = TGLoader.Load("Table/chars_" + loadFileNum, "txt");
			if(textAsset == null) break;

			LoadAsset(textAsset as TextAsset);
			++loadFileNum;
		}
	}
	
	/// <summary>
	/// Appends one Character per direct child of the root named Character and skips other root
	/// children and unrecognized elements inside a Character. Chapter, Desc, Index, MetaInfo, Name,
	/// NameSID, VoiceFile and VoicePass come from attributes; everything else comes from child
	/// elements. When an element repeats, its last occurrence wins, except Active, Passive, Item
	/// and Transcend Skill, which accumulate.
	/// </summary>
	private void LoadAsset(TextAsset xmlTextAsset)
	{
		var xmlDoc = TGXmlReader.loadXml(xmlTextAsset);
		foreach(XmlNode tableElement in xmlDoc.DocumentElement.ChildNodes)
		{
			if(tableElement.Name.Equals("Character"))
			{
				Character _Character = new Character();
				// An attribute that is absent leaves the default of -1, but Chapter="" or
				// Chapter="abc" yields 0 because int.TryParse writes 0 on failure.
				if(null != tableElement.Attributes["Chapter"])
				{
					_Character.Chapter = -1; int.TryParse(tableElement.Attributes["Chapter"].Value != null ? tableElement.Attributes["Chapter"].Value : "-1" ,out _Character.Chapter);
				}
				if(null != tableElement.Attributes["Desc"])
				{
					_Character.Desc = tableElement.Attributes["Desc"].Value;
				}
				if(null != tableElement.Attributes["Index"])
				{
					_Character.Index = -1; int.TryParse(tableElement.Attributes["Index"].Value != null ? tableElement.Attributes["Index"].Value : "-1" ,out _Character.Index);
				}
				if(null != tableElement.Attributes["MetaInfo"])
				{
					_Character.MetaInfo = tableElement.Attributes["MetaInfo"].Value;
				}
				if(null != tableElement.Attributes["Name"])
				{
					_Character.Name = tableElement.Attributes["Name"].Value;
				}
				if(null != tableElement.Attributes["NameSID"])
				{
					_Character.NameSID = tableElement.Attributes["NameSID"].Value;
				}
				if(null != tableElement.Attributes["VoiceFile"])
				{
					_Character.VoiceFile = tableElement.Attributes["VoiceFile"].Value;
				}
				if(null != tableElement.Attributes["VoicePass"])
				{
					_Character.VoicePass = -1; int.TryParse(tableElement.Attributes["VoicePass"].Value != null ? tableElement.Attributes["VoicePass"].Value : "-1" ,out _Character.VoicePass);
				}
				// Element names are compared case-sensitively, so a <cost> element is ignored and
				// Cost keeps -1.
				foreach(XmlNode tableChildElement in tableElement.ChildNodes)
				{
					if(tableChildElement.Name.Equals("Base"))
					{
						// Every int child follows this rule: <Base>12</Base> gives 12,
						// <Base></Base> gives 0, <Base>1.5</Base> gives 0, and a missing Base
						// element leaves -1.
						_Character.Base = -1; int.TryParse(tableChildElement.InnerText != null ? tableChildElement.InnerText : "-1" ,out _Character.Base);
					}
					else if(tableChildElement.Name.Equals("Biography"))
					{
						_Character.Biography = -1; int.TryParse(tableChildElement.InnerText != null ? tableChildElement.InnerText : "-1" ,out _Character.Biography);
					}
					else if(tableChildElement.Name.Equals("CharPrefab"))
					{
						_Character.CharPrefab = -1; int.TryParse(tableChildElement.InnerText != null ? tableChildElement.InnerText : "-1" ,out _Character.CharPrefab);
					}
					else if(tableChildElement.Name.Equals("CompositePrice"))
					{
						_Character.CompositePrice = -1; int.TryParse(tableChildElement.InnerText != null ? tableChildElement.InnerText : "-1" ,out _Character.CompositePrice);
					}
					else if(tableChildElement.Name.Equals("CompositePriceRate"))
					{
						// Float fields parse the same way: malformed text gives 0f. The parse uses
						// the invariant culture, so the decimal separator is always a point.
						_Character.CompositePriceRate = 0f; float.TryParse(tableChildElement.InnerText != null ? tableChildElement.InnerText : "0" , NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture ,out _Character.CompositePriceRate);
					}
					else if(tableChildElement.Name.Equals("Cost"))
					{
						_Character.Cost = -1; int.TryParse(tableChildElement.InnerText != null ? tableChildElement.InnerText : "-1" ,out _Character.Cost);
					}
					else if(tableChildElement.Name.Equals("Dialog"))
					{
						_Character.Dialog = -1; int.TryParse(tableChildElement.InnerText != null ? tableChildElement.InnerText : "-1" ,out _Character.Dialog);
					}
					else if(tableChildElement.Name.Equals("EarningRatio"))
					{
						_Character.EarningRatio = -1; int.TryParse(tableChildElement.InnerText != null ? tableChildElement.InnerText : "-1" ,out _Character.EarningRatio);
					}
					else if(tableChildElement.Name.Equals("EquipSlotFlag"))
					{
						// Every boolean child is compared case-insensitively with TRUE. "True" and
						// "true" give true, while "1", "yes" or text with surrounding spaces gives
						// false.
						_Character.EquipSlotFlag = tableChildElement.InnerText.ToUpper().Equals("TRUE");
					}
					else if(tableChildElement.Name.Equals("GrowthType"))
					{
						_Character.GrowthType = -1; int.TryParse(tableChildElement.InnerText != null ? tableChildElement.InnerText : "-1" ,out _Character.GrowthType);
					}
					else if(tableChildElement.Name.Equals("HasBiography"))
					{
						_Character.HasBiography = tableChildElement.InnerText.ToUpper().Equals("TRUE");
					}
					else if(tableChildElement.Name.Equals("IsMovable"))
					{
						_Character.IsMovable = tableChildElement.InnerText.ToUpper().Equals("TRUE");
					}
					else if(tableChildElement.Name.Equals("IsSellable"))
					{
						_Character.IsSellable = tableChildElement.InnerText.ToUpper().Equals("TRUE");
					}
					else if(tableChildElement.Name.Equals("Job"))
					{
						_Character.Job = -1; int.TryParse(tableChildElement.InnerText != null ? tableChildElement.InnerText : "-1" ,out _Character.Job);
					}
					else if(tableChildElement.Name.Equals("MaxLv"))
					{
						_Character.MaxLv = -1; int.TryParse(tableChildElement.InnerText != null ? tableChildElement.InnerText : "-1" ,out _Character.MaxLv);
					}
					else if(tableChildElement.Name.Equals("OverlapItem"))
					{
						_Character.OverlapItem = tableChildElement.InnerText.ToUpper().Equals("TRUE");
					}
					else if(tableChildElement.Name.Equals("PriceSell"))
					{
						_Character.PriceSell = -1; int.TryParse(tableChildElement.InnerText != null ? tableChildElement.InnerText : "-1" ,out _Character.PriceSell);
					}
					else if(tableChildElement.Name.Equals("Promoting"))
					{
						// The record is built fresh and assigned after its children are read, so a
						// second Promoting element replaces the first instead of merging with it.
						Character.sPromoting __Promoting = new Character.sPromoting();
						foreach(XmlNode __PromotingChildElement in tableChildElement.ChildNodes)
						{
							if(__PromotingChildElement.Name.Equals("PromoteCharge"))
							{
								__Promoting.PromoteCharge = -1; int.TryParse(__PromotingChildElement.InnerText != null ? __PromotingChildElement.InnerText : "-1" ,out __Promoting.PromoteCharge);
							}
							else if(__PromotingChildElement.Name.Equals("ReqItems"))
							{
								Character.sPromoting.sReqItems __ReqItems = new Character.sPromoting.sReqItems();
								foreach(XmlNode __ReqItemsChildElement in __PromotingChildElement.ChildNodes)
								{
									if(__ReqItemsChildElement.Name.Equals("Item"))
									{
										Character.sPromoting.sReqItems.sItem __Item = new Character.sPromoting.sReqItems.sItem();
										if(null != __ReqItemsChildElement.Attributes["Count"])
										{
											__Item.Count = -1; int.TryParse(__ReqItemsChildElement.Attributes["Count"].Value != null ? __ReqItemsChildElement.Attributes["Count"].Value : "-1" ,out __Item.Count);
										}
										// Value is parsed from the Item's text even when that text
										// is empty, so an empty Item contributes Value 0 alongside
										// whatever Count its attribute gives.
										__Item.Value = -1; int.TryParse(__ReqItemsChildElement.InnerText != null ? __ReqItemsChildElement.InnerText : "-1" ,out __Item.Value);
										__ReqItems.Items.Add(__Item);
									}
								}
								__Promoting.ReqItems = __ReqItems;
							}
							else if(__PromotingChildElement.Name.Equals("ReqLv"))
							{
								__Promoting.ReqLv = -1; int.TryParse(__PromotingChildElement.InnerText != null ? __PromotingChildElement.InnerText : "-1" ,out __Promoting.ReqLv);
							}
							else if(__PromotingChildElement.Name.Equals("Result"))
							{
								__Promoting.Result = -1; int.TryParse(__PromotingChildElement.InnerText != null ? __PromotingChildElement.InnerText : "-1" ,out __Promoting.Result);
							}
							else if(__PromotingChildElement.Name.Equals("isPromotable"))
							{
								__Promoting.isPromotable = __PromotingChildElement.InnerText.ToUpper().Equals("TRUE");
							}
						}
						_Character.Promoting = __Promoting;
					}
					else if(tableChildElement.Name.Equals("Race"))
					{
						_Character.Race = -1; int.TryParse(tableChildElement.InnerText != null ? tableChildElement.InnerText : "-1" ,out _Character.Race);
					}
					else if(tableChildElement.Name.Equals("Rarity"))
					{
						_Character.Rarity = -1; int.TryParse(tableChildElement.InnerText != null ? tableChildElement.InnerText : "-1" ,out _Character.Rarity);
					}
					else if(tableChildElement.Name.Equals("Skills"))
					{
						// As with Promoting, the whole Skills record is rebuilt, so sections
						// missing from this element fall back to empty lists and -1 rather than to
						// those of an earlier Skills element.
						Character.sSkills __Skills = new Character.sSkills();
						foreach(XmlNode __SkillsChildElement in tableChildElement.ChildNodes)
						{
							if(__SkillsChildElement.Name.Equals("Active"))
							{
								Character.sSkills.sActive __Active = new Character.sSkills.sActive();
								foreach(XmlNode __ActiveChildElement in __SkillsChildElement.ChildNodes)
								{
									if(__ActiveChildElement.Name.Equals("Skill"))
									{
										Character.sSkills.sActive.sSkill __Skill = new Character.sSkills.sActive.sSkill();
										if(null != __ActiveChildElement.Attributes["Ani"])
										{
											__Skill.Ani = __ActiveChildElement.Attributes["Ani"].Value;
										}
										// InnerText concatenates all descendant text, so the Skill
										// element must hold only the number for Value to parse.
										__Skill.Value = -1; int.TryParse(__ActiveChildElement.InnerText != null ? __ActiveChildElement.InnerText : "-1" ,out __Skill.Value);
										__Active.Skill = __Skill;
									}
								}
								__Skills.Actives.Add(__Active);
							}
							else if(__SkillsChildElement.Name.Equals("LeaderSkill"))
							{
								__Skills.LeaderSkill = -1; int.TryParse(__SkillsChildElement.InnerText != null ? __SkillsChildElement.InnerText : "-1" ,out __Skills.LeaderSkill);
							}
							else if(__SkillsChildElement.Name.Equals("Passive"))
							{
								Character.sSkills.sPassive __Passive = new Character.sSkills.sPassive();
								foreach(XmlNode __PassiveChildElement in __SkillsChildElement.ChildNodes)
								{
									if(__PassiveChildElement.Name.Equals("Skill"))
									{
										Character.sSkills.sPassive.sSkill __Skill = new Character.sSkills.sPassive.sSkill();
										foreach(XmlNode __SkillChildElement in __PassiveChildElement.ChildNodes)
										{
											if(__SkillChildElement.Name.Equals("EquipCondition"))
											{
												// EquipCondition text that matches no category name
												// resolves to OneHandSword through the fallback in
												// GetEquipItemCategory.
												__Skill.EquipCondition = GetEquipItemCategory(__SkillChildElement.InnerText);
											}
											else if(__SkillChildElement.Name.Equals("EquipLvCondotion"))
											{
												__Skill.EquipLvCondotion = -1; int.TryParse(__SkillChildElement.InnerText != null ? __SkillChildElement.InnerText : "-1" ,out __Skill.EquipLvCondotion);
											}
											else if(__SkillChildElement.Name.Equals("Value"))
											{
												__Skill.Value = -1; int.TryParse(__SkillChildElement.InnerText != null ? __SkillChildElement.InnerText : "-1" ,out __Skill.Value);
											}
										}
										__Passive.Skill = __Skill;
									}
								}
								__Skills.Passives.Add(__Passive);
							}
							else if(__SkillsChildElement.Name.Equals("Ultimate"))
							{
								Character.sSkills.sUltimate __Ultimate = new Character.sSkills.sUltimate();
								foreach(XmlNode __UltimateChildElement in __SkillsChildElement.ChildNodes)
								{
									if(__UltimateChildElement.Name.Equals("Skill"))
									{
										Character.sSkills.sUltimate.sSkill __Skill = new Character.sSkills.sUltimate.sSkill();
										if(null != __UltimateChildElement.Attributes["Ani"])
										{
											__Skill.Ani = __UltimateChildElement.Attributes["Ani"].Value;
										}
										__Skill.Value = -1; int.TryParse(__UltimateChildElement.InnerText != null ? __UltimateChildElement.InnerText : "-1" ,out __Skill.Value);
										__Ultimate.Skill = __Skill;
									}
								}
								__Skills.Ultimate = __Ultimate;
							}
						}
						_Character.Skills = __Skills;
					}
					else if(tableChildElement.Name.Equals("Stats"))
					{
						Character.sStats __Stats = new Character.sStats();
						foreach(XmlNode __StatsChildElement in tableChildElement.ChildNodes)
						{
							if(__StatsChildElement.Name.Equals("ACT"))
							{
								Character.sStats.sACT __ACT = new Character.sStats.sACT();
								foreach(XmlNode __ACTChildElement in __StatsChildElement.ChildNodes)
								{
									if(__ACTChildElement.Name.Equals("Base"))
									{
										__ACT.Base = -1; int.TryParse(__ACTChildElement.InnerText != null ? __ACTChildElement.InnerText : "-1" ,out __ACT.Base);
									}
									else if(__ACTChildElement.Name.Equals("Max"))
									{
										__ACT.Max = -1; int.TryParse(__ACTChildElement.InnerText != null ? __ACTChildElement.InnerText : "-1" ,out __ACT.Max);
									}
									else if(__ACTChildElement.Name.Equals("Ratio"))
									{
										// Because thousands separators are allowed, "1,250.5"
										// parses to 1250.5, and "0,5" parses as 5 under the
										// invariant culture rather than as one half.
										__ACT.Ratio = 0f; float.TryParse(__ACTChildElement.InnerText != null ? __ACTChildElement.InnerText : "0" , NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture ,out __ACT.Ratio);
									}
									else if(__ACTChildElement.Name.Equals("StartAct"))
									{
										__ACT.StartAct = -1; int.TryParse(__ACTChildElement.InnerText != null ? __ACTChildElement.InnerText : "-1" ,out __ACT.StartAct);
									}
								}
								__Stats.ACT = __ACT;
							}
							else if(__StatsChildElement.Name.Equals("ATK"))
							{
								Character.sStats.sATK __ATK = new Character.sStats.sATK();
								foreach(XmlNode __ATKChildElement in __StatsChildElement.ChildNodes)
								{
									if(__ATKChildElement.Name.Equals("Base"))
									{
										__ATK.Base = -1; int.TryParse(__ATKChildElement.InnerText != null ? __ATKChildElement.InnerText : "-1" ,out __ATK.Base);
									}
									else if(__ATKChildElement.Name.Equals("Max"))
									{
										__ATK.Max = -1; int.TryParse(__ATKChildElement.InnerText != null ? __ATKChildElement.InnerText : "-1" ,out __ATK.Max);
									}
									else if(__ATKChildElement.Name.Equals("Ratio"))
									{
										__ATK.Ratio = 0f; float.TryParse(__ATKChildElement.InnerText != null ? __ATKChildElement.InnerText : "0" , NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture ,out __ATK.Ratio);
									}
								}
								__Stats.ATK = __ATK;
							}
							else if(__StatsChildElement.Name.Equals("ATTR"))
							{
								// ATTR is a leaf element; its text alone chooses the attribute.
								__Stats.ATTR = GetAttrTypes(__StatsChildElement.InnerText);
							}
							else if(__StatsChildElement.Name.Equals("CRIT"))
							{
								Character.sStats.sCRIT __CRIT = new Character.sStats.sCRIT();
								foreach(XmlNode __CRITChildElement in __StatsChildElement.ChildNodes)
								{
									if(__CRITChildElement.Name.Equals("Base"))
									{
										__CRIT.Base = -1; int.TryParse(__CRITChildElement.InnerText != null ? __CRITChildElement.InnerText : "-1" ,out __CRIT.Base);
									}
									else if(__CRITChildElement.Name.Equals("Max"))
									{
										__CRIT.Max = -1; int.TryParse(__CRITChildElement.InnerText != null ? __CRITChildElement.InnerText : "-1" ,out __CRIT.Max);
									}
									else if(__CRITChildElement.Name.Equals("Ratio"))
									{
										// For an int Ratio, "15" gives 15, but "0.15" fails to
										// parse and gives 0.
										__CRIT.Ratio = -1; int.TryParse(__CRITChildElement.InnerText != null ? __CRITChildElement.InnerText : "-1" ,out __CRIT.Ratio);
									}
								}
								__Stats.CRIT = __CRIT;
							}
							else if(__StatsChildElement.Name.Equals("CRITBonus"))
							{
								Character.sStats.sCRITBonus __CRITBonus = new Character.sStats.sCRITBonus();
								foreach(XmlNode __CRITBonusChildElement in __StatsChildElement.ChildNodes)
								{
									if(__CRITBonusChildElement.Name.Equals("Base"))
									{
										__CRITBonus.Base = -1; int.TryParse(__CRITBonusChildElement.InnerText != null ? __CRITBonusChildElement.InnerText : "-1" ,out __CRITBonus.Base);
									}
									else if(__CRITBonusChildElement.Name.Equals("Max"))
									{
										__CRITBonus.Max = -1; int.TryParse(__CRITBonusChildElement.InnerText != null ? __CRITBonusChildElement.InnerText : "-1" ,out __CRITBonus.Max);
									}
									else if(__CRITBonusChildElement.Name.Equals("Ratio"))
									{
										__CRITBonus.Ratio = -1; int.TryParse(__CRITBonusChildElement.InnerText != null ? __CRITBonusChildElement.InnerText : "-1" ,out __CRITBonus.Ratio);
									}
								}
								__Stats.CRITBonus = __CRITBonus;
							}
							else if(__StatsChildElement.Name.Equals("DAA"))
							{
								Character.sStats.sDAA __DAA = new Character.sStats.sDAA();
								foreach(XmlNode __DAAChildElement in __StatsChildElement.ChildNodes)
								{
									if(__DAAChildElement.Name.Equals("Base"))
									{
										__DAA.Base = -1; int.TryParse(__DAAChildElement.InnerText != null ? __DAAChildElement.InnerText : "-1" ,out __DAA.Base);
									}
									else if(__DAAChildElement.Name.Equals("Max"))
									{
										__DAA.Max = -1; int.TryParse(__DAAChildElement.InnerText != null ? __DAAChildElement.InnerText : "-1" ,out __DAA.Max);
									}
									else if(__DAAChildElement.Name.Equals("Ratio"))
									{
										__DAA.Ratio = -1; int.TryParse(__DAAChildElement.InnerText != null ? __DAAChildElement.InnerText : "-1" ,out __DAA.Ratio);
									}
								}
								__Stats.DAA = __DAA;
							}
							else if(__StatsChildElement.Name.Equals("DAR"))
							{
								Character.sStats.sDAR __DAR = new Character.sStats.sDAR();
								foreach(XmlNode __DARChildElement in __StatsChildElement.ChildNodes)
								{
									if(__DARChildElement.Name.Equals("Base"))
									{
										__DAR.Base = -1; int.TryParse(__DARChildElement.InnerText != null ? __DARChildElement.InnerText : "-1" ,out __DAR.Base);
									}
									else if(__DARChildElement.Name.Equals("Max"))
									{
										__DAR.Max = -1; int.TryParse(__DARChildElement.InnerText != null ? __DARChildElement.InnerText : "-1" ,out __DAR.Max);
									}
									else if(__DARChildElement.Name.Equals("Ratio"))
									{
										__DAR.Ratio = -1; int.TryParse(__DARChildElement.InnerText != null ? __DARChildElement.InnerText : "-1" ,out __DAR.Ratio);
									}
								}
								__Stats.DAR = __DAR;
							}
							else if(__StatsChildElement.Name.Equals("DEF"))
							{
								Character.sStats.sDEF __DEF = new Character.sStats.sDEF();
								foreach(XmlNode __DEFChildElement in __StatsChildElement.ChildNodes)
								{
									if(__DEFChildElement.Name.Equals("Base"))
									{
										__DEF.Base = -1; int.TryParse(__DEFChildElement.InnerText != null ? __DEFChildElement.InnerText : "-1" ,out __DEF.Base);
									}
									else if(__DEFChildElement.Name.Equals("Max"))
									{
										__DEF.Max = -1; int.TryParse(__DEFChildElement.InnerText != null ? __DEFChildElement.InnerText : "-1" ,out __DEF.Max);
									}
									else if(__DEFChildElement.Name.Equals("Ratio"))
									{
										__DEF.Ratio = 0f; float.TryParse(__DEFChildElement.InnerText != null ? __DEFChildElement.InnerText : "0" , NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture ,out __DEF.Ratio);
									}
								}
								__Stats.DEF = __DEF;
							}
							else if(__StatsChildElement.Name.Equals("DPEN"))
							{
								Character.sStats.sDPEN __DPEN = new Character.sStats.sDPEN();
								foreach(XmlNode __DPENChildElement in __StatsChildElement.ChildNodes)
								{
									if(__DPENChildElement.Name.Equals("Base"))
									{
										__DPEN.Base = -1; int.TryParse(__DPENChildElement.InnerText != null ? __DPENChildElement.InnerText : "-1" ,out __DPEN.Base);
									}
									else if(__DPENChildElement.Name.Equals("Max"))
									{
										__DPEN.Max = -1; int.TryParse(__DPENChildElement.InnerText != null ? __DPENChildElement.InnerText : "-1" ,out __DPEN.Max);
									}
									else if(__DPENChildElement.Name.Equals("Ratio"))
									{
										__DPEN.Ratio = -1; int.TryParse(__DPENChildElement.InnerText != null ? __DPENChildElement.InnerText : "-1" ,out __DPEN.Ratio);
									}
								}
								__Stats.DPEN = __DPEN;
							}
							else if(__StatsChildElement.Name.Equals("HP"))
							{
								Character.sStats.sHP __HP = new Character.sStats.sHP();
								foreach(XmlNode __HPChildElement in __StatsChildElement.ChildNodes)
								{
									if(__HPChildElement.Name.Equals("Base"))
									{
										__HP.Base = -1; int.TryParse(__HPChildElement.InnerText != null ? __HPChildElement.InnerText : "-1" ,out __HP.Base);
									}
									else if(__HPChildElement.Name.Equals("Max"))
									{
										__HP.Max = -1; int.TryParse(__HPChildElement.InnerText != null ? __HPChildElement.InnerText : "-1" ,out __HP.Max);
									}
									else if(__HPChildElement.Name.Equals("Ratio"))
									{
										__HP.Ratio = 0f; float.TryParse(__HPChildElement.InnerText != null ? __HPChildElement.InnerText : "0" , NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture ,out __HP.Ratio);
									}
								}
								__Stats.HP = __HP;
							}
							else if(__StatsChildElement.Name.Equals("Job"))
							{
								__Stats.Job = -1; int.TryParse(__StatsChildElement.InnerText != null ? __StatsChildElement.InnerText : "-1" ,out __Stats.Job);
							}
							else if(__StatsChildElement.Name.Equals("Race"))
							{
								__Stats.Race = -1; int.TryParse(__StatsChildElement.InnerText != null ? __StatsChildElement.InnerText : "-1" ,out __Stats.Race);
							}
						}
						_Character.Stats = __Stats;
					}
					else if(tableChildElement.Name.Equals("Transcend"))
					{
						Character.sTranscend __Transcend = new Character.sTranscend();
						foreach(XmlNode __TranscendChildElement in tableChildElement.ChildNodes)
						{
							if(__TranscendChildElement.Name.Equals("Skill"))
							{
								// Unlike the TryParse fields, empty text here adds -1, and
								// non-numeric text throws FormatException from int.Parse. The
								// exception leaves LoadAsset and PopulateDataTable early, but rows
								// already appended stay in m_Characters.
								__Transcend.Skills.Add(__TranscendChildElement.InnerText == null || __TranscendChildElement.InnerText.Equals(string.Empty) ? -1 : int.Parse(__TranscendChildElement.InnerText));
							}
							else if(__TranscendChildElement.Name.Equals("Type"))
							{
								// Keeps the enum's zero value when the Transcend element has no
								// Type child.
								__Transcend.Type = GetTranscendType(__TranscendChildElement.InnerText);
							}
						}
						_Character.Transcend = __Transcend;
					}
				}
				// The row is appended even if it had no Index and no children, so the list can
				// hold rows made entirely of defaults.
				m_Characters.Add(_Character);
			}
		}
	}
	
	/// <summary>
	/// Splits on commas and parses the first component as required; a missing or empty second
	/// component defaults to 1f. "3" and "3," both give (3, 1). float.Parse here uses the current
	/// culture, unlike the invariant parsing in LoadAsset.
	/// </summary>
	Vector2 GetVector2(string data)
	{
		string[] buf = data.Split(',');
		Vector2 value = new Vector2(float.Parse(buf[0]), (buf.Length <= 1 || string.IsNullOrEmpty(buf[1]))? 1f: float.Parse(buf[1]));
		return value;
	}
	/// <summary>
	/// Applies the same rule to each component: "2,,5" gives (2, 1, 5), "2" gives (2, 1, 1), and
	/// components past the third are ignored.
	/// </summary>
	Vector3 GetVector3(string data)
	{
		string[] buf = data.Split(',');
		Vector3 value = new Vector3(float.Parse(buf[0]), (buf.Length <= 1 || string.IsNullOrEmpty(buf[1]))? 1f: float.Parse(buf[1]), (buf.Length <= 2 || string.IsNullOrEmpty(buf[2]))? 1f: float.Parse(buf[2]));
		return value;
	}
	/// <summary>
	/// Takes four components with the same defaults, so "0.5" gives (0.5, 1, 1, 1) under a culture
	/// whose decimal separator is a point. An empty string makes float.Parse throw on the first
	/// component.
	/// </summary>
	Vector4 GetVector4(string data)
	{
		string[] buf = data.Split(',');
		Vector4 value = new Vector4(float.Parse(buf[0]), (buf.Length <= 1 || string.IsNullOrEmpty(buf[1]))? 1f: float.Parse(buf[1]), (buf.Length <= 2 || string.IsNullOrEmpty(buf[2]))? 1f: float.Parse(buf[2]), (buf.Length <= 3 || string.IsNullOrEmpty(buf[3]))? 1f: float.Parse(buf[3]));
		return value;
	}
}
