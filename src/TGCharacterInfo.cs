/*
 * Holds one hero's progression state (character table row, experience, upgrade count, transcend
 * experience and points, gear) and computes level caps and combat stats from it on demand. Each
 * combat stat is built the same way: a Base value interpolated linearly across levels from the
 * character table, plus an Item sum over equipped gear, plus transcend values chosen by TPoint,
 * plus an optional bonus from the raid or town manager. HeroInfoData picks the gear source:
 * instances built from server hero data read HeroEquipItemDatas and use the raid bonus keyed by
 * CorpsNum, while the others look up EquipItems by id in the shared TGEquipments registry and also
 * add FriendEquipItems. The Exp setter reads _Table and MaxLevel, so _Table, LimitLevel and
 * Upgrade must be set before Exp in every constructor and in Update. Stat values are not cached;
 * each read recomputes them from the tables.
 */
using UnityEngine;


public class TGCharacterInfo
{
	/// <summary>
	/// One equipment slot, stored as an item id and an item index. Id 0 marks an empty slot, and
	/// the id-based and string-based constructors give index 0 to an empty or unresolved item.
	/// </summary>
	public class EquipItem
	{
		public long  ItemID;
		public int   ItemIndex = -1;

		public EquipItem(long InItemID, int InItemIndex)
		{
			ItemID		= InItemID;
			ItemIndex	= InItemIndex;
		}
		
		/// <summary>
		/// Resolves the index through the shared equipment registry. An id that the registry does
		/// not return is turned into an empty slot (id 0, index 0), so later `ItemID != 0` checks
		/// treat the slot as unequipped.
		/// </summary>
		public EquipItem(long InItemID)
		{
			ItemID		= InItemID;
			if (InItemID == 0)
			{
				ItemIndex	= 0;
			}else
			if (TGEquipments.Instance.GetItem(InItemID) == null)
			{
				ItemID		= 0;
				ItemIndex	= 0;
			}else
			{
				ItemIndex	= TGEquipments.Instance.GetItem(InItemID).ItemIndex;
			}
		}
		
		/// <summary>
		/// Parses the form "id:index". For example, "1234:7" gives ItemID 1234 and ItemIndex 7, and
		/// an empty string gives an empty slot. Text without a colon throws
		/// IndexOutOfRangeException at Items[1], and non-numeric parts throw FormatException.
		/// </summary>
		public EquipItem(string InStrItem)
		{
			if (InStrItem == string.Empty)
			{
				ItemID		= 0;
				ItemIndex	= 0;
				return;
			}
			string[] Items = InStrItem.Split(':');
			ItemID		= long.Parse(Items[0]);
			ItemIndex	= int.Parse(Items[1]);
		}
	}
	
	/// <summary>
	/// Number of transcend stat slots. It sizes TPoint and bounds the loops over
	/// Table.Transcend.Skills, which therefore needs at least this many entries.
	/// </summary>
	public const int							MaxTranscendType	= 5;

	/// <summary>
	/// Character table row, fetched by id in every constructor and in Update. The Exp setter, the
	/// level properties and all base stat formulas read it.
	/// </summary>
	TGCharsTable.Character						_Table				= null;

	/// <summary>
	/// Server hero record. When it is non-null, the item sums, passive checks and raid bonuses take
	/// the server-data path.
	/// </summary>
	public RalnoNor.HeroInfo						HeroInfoData		= null;
	/// <summary>
	/// Gear built from HeroInfoData.items. Slots whose item index is 0 or -1 stay null, and the
	/// stat loops skip null entries.
	/// </summary>
	public TGEquipments.TGEquipmentData[]		HeroEquipItemDatas	= null;
	public int									CorpsNum			= -1;		// 소속 부대 번호
	/// <summary>
	/// Indexed by equip part. Update fills indexes 0, 1 and 2 from the weapon, armor and pendant
	/// ids. The server-data constructor leaves every slot null, and the stat and passive code reads
	/// these slots only when HeroInfoData is null.
	/// </summary>
	public EquipItem[]							EquipItems			= new EquipItem[TGGlobal.MaxEquipPartsNum];

	public int									CharacterID			= 0;
	public int									Revive				= 0;
	public int									CurrentGetFriendShip= 0;
	public int									FriendShip			= 0;		// 친밀도
	
	public int									CurrentGetExp		= 0;
	/// <summary>
	/// Backing field for Exp. Assign through Exp so the value stays within the level cap.
	/// </summary>
	public int									_Exp				= 0;

	public long									CurrentGetTExp		= 0;
	/// <summary>
	/// Transcend experience. TranscendLevel and the TExpMin/TExpMax bounds are derived from it.
	/// </summary>
	public long									TExp				= 0;

	/// <summary>
	/// Chooses the MaxLevel rule. When true, the cap is the table cap raised by upgrades. When
	/// false, the cap is the full length of the growth table.
	/// </summary>
	public bool									LimitLevel			= false;
	public int									Upgrade				= 0;

	/// <summary>
	/// Added to TranscendLevel to give TranscendPoint.
	/// </summary>
	public int 									Overlap				= 0;

	/// <summary>
	/// Friend gear. It adds to the combat item sums only on the non-server path, and entries with
	/// ItemIndex 0 are skipped. Gold and Drop do not read it.
	/// </summary>
	public TGEquipments.TGEquipmentData[]		FriendEquipItems	= new TGEquipments.TGEquipmentData[TGGlobal.MaxEquipPartsNum];
	/// <summary>
	/// When false, ATK through ACT skip the raid and town bonuses. Gold and Drop never receive
	/// those bonuses.
	/// </summary>
	public bool									NeedUseBonusStat	= true;

	/// <summary>
	/// Indexed by TGEnums.SkillTypes. The server-data constructor and Update reset it to 0.
	/// </summary>
	public int[]								SkillLevel			= new int[3];
	/// <summary>
	/// Points per transcend slot. TPoint[i] is used as the level index into the stat row named by
	/// Table.Transcend.Skills[i]. GetTranscendStat clamps it in place to that row's MaxLevel.
	/// </summary>
	public int[]								TPoint				= new int[MaxTranscendType];

	// 영웅별 Info
	public TGCharacterInfo(RalnoNor.HeroInfo heroInfo, int InCorpsNum)
	{
		HeroInfoData = heroInfo;
		CorpsNum	 = InCorpsNum;
		_Table		 = TGCharsTable.Instance.GetCharacter(HeroInfoData.characterindex);
		CharacterID	 = HeroInfoData.characterindex;
		// LimitLevel is set before Exp, so the clamp in the Exp setter uses the full growth-table
		// length as the cap.
		LimitLevel	 = false;

		Revive		 = 0;
		Exp			 = HeroInfoData.exp;
		FriendShip	 = 0;
		Upgrade		 = heroInfo.upgrade;

		for (int i = 0; i < heroInfo.TPoint.Length; i++)
		{
			TPoint[i] = heroInfo.TPoint[i];
		}

		SkillLevel[(int)TGEnums.SkillTypes.Skill1]	= 0;
		SkillLevel[(int)TGEnums.SkillTypes.Skill2]	= 0;
		SkillLevel[(int)TGEnums.SkillTypes.Skill3]	= 0;

		HeroEquipItemDatas = new TGEquipments.TGEquipmentData[TGGlobal.MaxEquipPartsNum];
		for (int j = 0; j < HeroEquipItemDatas.Length; j++)
		{
			// An item index of -1 or 0 counts as empty, and the slot is left null.
			// HeroInfoData.items must have at least MaxEquipPartsNum entries.
			if (HeroInfoData.items[j].itemindex == -1 || HeroInfoData.items[j].itemindex == 0)
				continue;

			HeroEquipItemDatas[j] = new TGEquipments.TGEquipmentData(HeroInfoData.items[j]);
		}
	}

	//	캐릭터 복사
	public TGCharacterInfo(TGCharacterInfo InCharInfo)
	{
		_Table		= TGCharsTable.Instance.GetCharacter(InCharInfo.CharacterID);
		CharacterID	= InCharInfo.CharacterID;
		LimitLevel	= InCharInfo.LimitLevel;
		Revive		= InCharInfo.Revive;
		Upgrade		= InCharInfo.Upgrade;

		Exp			= InCharInfo.Exp;
		FriendShip	= InCharInfo.FriendShip;

		TExp		= InCharInfo.TExp;

		Overlap		= InCharInfo.Overlap;

		HeroInfoData		= InCharInfo.HeroInfoData;
		HeroEquipItemDatas	= InCharInfo.HeroEquipItemDatas;
		CorpsNum			= InCharInfo.CorpsNum;

		for (int i = 0; i < TGGlobal.MaxEquipPartsNum; i++)
		{
			// Slot references are shared, not copied, and friend gear and skill levels are not
			// carried over. Server data and its gear are shared, so a copy of a server-built hero
			// reads the same gear as the original.
			EquipItems[i]	= InCharInfo.EquipItems[i];
		}

		for (int i = 0; i < MaxTranscendType; i++)
		{
			TPoint[i] = InCharInfo.TPoint[i];
		}
	}
	
	/// <summary>
	/// Creates an instance that is not server-backed, using Update. With the default arguments it
	/// has zero experience, empty gear, zero transcend points and LimitLevel true.
	/// </summary>
	public TGCharacterInfo(
		int					InTableIndex, 
		int					InExp			= 0, 
		int					InFriendship	= 0, 
		long				InWeapon		= 0, 
		long				InArmor			= 0, 
		long				InPendant		= 0, 
		int					InUpgrade		= 0, 
		long				InTExp			= 0,
		int					InOverlap		= 0,
		int[]				InTPoints		= null,
		bool				InLimitLevel	= true)
	{
		Update(InTableIndex, InExp, InFriendship, InWeapon, InArmor, InPendant, InUpgrade, InTExp, InOverlap, InTPoints, InLimitLevel);
	}

	/// <summary>
	/// Looks up the prefab through the table's CharPrefab id on every read.
	/// </summary>
	public TGCharprefabsTable.CharPrefab		CharacterPrefab
	{
		get
		{
			return TGCharprefabsTable.Instance.GetCharPrefab(Table.CharPrefab);
		}
	}

	/// <summary>
	/// Resets the whole progression state. _Table, LimitLevel and Upgrade are assigned before Exp
	/// so the clamp uses the new cap. HeroInfoData and HeroEquipItemDatas are left unchanged, so a
	/// server-built instance keeps reading its server gear. A non-null InTPoints needs at least
	/// MaxTranscendType entries.
	/// </summary>
	public void Update(
		int					InTableIndex, 
		int					InExp, 
		int					InFriendship, 
		long				InWeapon, 
		long				InArmor, 
		long				InPendant, 
		int					InUpgrade, 
		long				InTExp,
		int					InOverlap,
		int[]				InTPoints,
		bool				InLimitLevel = true)
	{
		_Table			= TGCharsTable.Instance.GetCharacter(InTableIndex);
		CharacterID		= InTableIndex;
		LimitLevel		= InLimitLevel;
		Upgrade			= InUpgrade;

		Exp				= InExp;
		FriendShip		= InFriendship;
		
		// Each id is resolved through the registry, and an id the registry does not return becomes
		// an empty slot.
		EquipItems[0]	= new EquipItem(InWeapon);
		EquipItems[1]	= new EquipItem(InArmor);
		EquipItems[2]	= new EquipItem(InPendant);

		TExp			= InTExp;
		Overlap			= InOverlap;

		for (int i = 0; i < MaxTranscendType; i++)
		{
			if (InTPoints != null)
			{
				TPoint[i] = InTPoints[i];
			}else
			{
				TPoint[i] = 0;
			}
		}

		SkillLevel[(int)TGEnums.SkillTypes.Skill1]	= 0;
		SkillLevel[(int)TGEnums.SkillTypes.Skill2]	= 0;
		SkillLevel[(int)TGEnums.SkillTypes.Skill3]	= 0;
	}

	/// <summary>
	/// Stores a new TGEquipmentData built from Item rather than the caller's reference. The index
	/// must be below MaxEquipPartsNum.
	/// </summary>
	public void UpdateFriendEquip(int index, TGEquipments.TGEquipmentData Item)
	{
		FriendEquipItems[index] = new TGEquipments.TGEquipmentData(Item);
	}

	// Lv
	public int			Exp
	{
		get
		{
			return _Exp;
		}
		// Clamps the value to the ExpMin of the highest allowed level. For example, if
		// Lvs[MaxLevel - 1].ExpMin is 5000, setting 7000 stores 5000, so Level stops at MaxLevel.
		// Values below the cap, negative ones included, are stored unchanged.
		set
		{
			TGCharexpsTable.ExpTable ExpTable = TGCharexpsTable.Instance.GetExpTable(_Table.GrowthType);
			if (value > ExpTable.Lvs[MaxLevel - 1].ExpMin)
			{
				_Exp = ExpTable.Lvs[MaxLevel - 1].ExpMin;
				return;
			}

			_Exp = value;
		}
	}

	/// <summary>
	/// Lvs is zero-based, so level L reads Lvs[L - 1]. ExpMin and ExpMax bound the current level's
	/// experience span.
	/// </summary>
	public int			ExpMin
	{
		get
		{
			TGCharexpsTable.ExpTable ExpTable = TGCharexpsTable.Instance.GetExpTable(_Table.GrowthType);
			return ExpTable.Lvs[Level - 1].ExpMin;
		}
	}

	public int			ExpMax
	{
		get
		{
			TGCharexpsTable.ExpTable ExpTable = TGCharexpsTable.Instance.GetExpTable(_Table.GrowthType);
			return ExpTable.Lvs[Level - 1].ExpMax;
		}
	}

	/// <summary>
	/// Returns true only when the character cannot be promoted, its upgrade count has reached
	/// CharGetOver.MaxCount, and Level has reached MaxLevel.
	/// </summary>
	public bool			IsCanGetTranscendExp()
	{
		if (Table.Promoting.isPromotable == true)
			return false;

		if (Upgrade < TGEconomyconstsTable.Instance.MainConsts.CharGetOver.MaxCount)
			return false;

		if (Level < MaxLevel)
			return false;

		return true;
	}

	/// <summary>
	/// Level is capped at MaxLevel, so this is true exactly when Level equals MaxLevel.
	/// </summary>
	public bool			IsMaxExp()
	{
		if (Level < MaxLevel)
			return false;

		return true;
	}

	// 초월
	public int			TExpMin
	{
		get
		{
			TGTranscendexpsTable.ExpTable ExpTable = TGTranscendexpsTable.Instance.GetExpTable(_Table.GrowthType);
			return ExpTable.Lvs[TranscendLevel].ExpMin;
		}
	}
	
	public int			TExpMax
	{
		get
		{
			TGTranscendexpsTable.ExpTable ExpTable = TGTranscendexpsTable.Instance.GetExpTable(_Table.GrowthType);
			return ExpTable.Lvs[TranscendLevel].ExpMax;
		}
	}

	/// <summary>
	/// Sums NeedPoint over the first InMax levels of one transcend stat row. For example, InMax 2
	/// adds Levels[0] and Levels[1]. InMax 0 gives 0.
	/// </summary>
	int					GetSumPoint(int InStatIndex, int InMax)
	{
		int Sum = 0;
		for (int i = 0; i < InMax; i++)
		{
			Sum += TGTranscendstatsTable.Instance.GetTranscendStat(InStatIndex).Levels[i].NeedPoint;
		}
		return Sum;
	}

	/// <summary>
	/// Total points spent across all transcend slots, with each slot's cost taken as GetSumPoint of
	/// its current TPoint.
	/// </summary>
	public int			UsedTranscendPoint
	{
		get
		{
			int Sum = 0;
			for (int i = 0; i < MaxTranscendType; i++)
			{
				Sum += GetSumPoint(Table.Transcend.Skills[i], TPoint[i]);
			}
			return Sum;
		}
	}

	/// <summary>
	/// For example, transcend level 3 with Overlap 2 gives 5.
	/// </summary>
	public int			TranscendPoint
	{
		get
		{
			return TranscendLevel + Overlap;
		}
	}
	
	/// <summary>
	/// Converts experience to a level with TGUtil and caps the result at MaxLevel.
	/// </summary>
	public int			GetLevelFromExp(int InExp)
	{
		int CurrentLevel = TGUtil.GetCharLevelFromExp(_Table, InExp);
		if (CurrentLevel > MaxLevel)
			return MaxLevel;
		return CurrentLevel;
	}
	
	/// <summary>
	/// Same pattern as GetLevelFromExp, capped at TranscendMaxLevel.
	/// </summary>
	public int			GetTranscendLevelFromTExp(long InTExp)
	{
		int CurrentLevel = TGUtil.GetCharTranscendLevelFromTExp(_Table, InTExp);
		if (CurrentLevel > TranscendMaxLevel)
			return TranscendMaxLevel;
		return CurrentLevel;
	}
	
	/// <summary>
	/// The level is formatted by TGUtil against this instance's MaxLevel. withMax is passed
	/// through.
	/// </summary>
	public string		GetLevelString(int InExp, bool withMax = false)
	{
		return TGUtil.GetCharLevelString(_Table, InExp, MaxLevel, withMax);
	}

	/// <summary>
	/// Returns the triangular number 0 + 1 + ... + InSkillLevel. For example, 3 gives 6. A negative
	/// level gives 0.
	/// </summary>
	public int			GetUsedPoint(int InSkillLevel)
	{
		int Sum = 0;
		for (int i = 0; i < InSkillLevel + 1; i++)
		{
			Sum += i;
		}
		return Sum;
	}


	/// <summary>
	/// Takes a 1-based level. It indexes ExpTables directly by GrowthType rather than going through
	/// GetExpTable.
	/// </summary>
	public TGCharexpsTable.ExpTable.sLv	GetLevelData(int level)
	{
		return TGCharexpsTable.Instance.ExpTables[_Table.GrowthType].Lvs[level - 1];
	}

	public int			Level
	{
		// Recomputed from Exp on every read, and never above MaxLevel.
		get
		{
			if (GetLevelFromExp(Exp) > MaxLevel)
				return MaxLevel;
			return GetLevelFromExp(Exp);
		}
	}

	public int			TranscendLevel
	{
		get
		{
			if (GetTranscendLevelFromTExp(TExp) > TranscendMaxLevel)
				return TranscendMaxLevel;
			return GetTranscendLevelFromTExp(TExp);
		}
	}

	/// <summary>
	/// Read from the economy constants on each access.
	/// </summary>
	public int			TranscendMaxLevel
	{
		get
		{
			return TGEconomyconstsTable.Instance.MainConsts.Transcend.Exp;
		}
	}
	
	public string		LevelString
	{
		get
		{
			return GetLevelString(Exp);
		}
	}
	
	public string		LevelStringWithMax
	{
		get
		{
			return GetLevelString(Exp, true);
		}
	}
	
	/// <summary>
	/// With LimitLevel true, the cap is the table MaxLv plus Upgrade × CharGetOver.LevelUp. For
	/// example, MaxLv 30, Upgrade 2 and LevelUp 5 give 40. With LimitLevel false, it is the number
	/// of rows in the growth table.
	/// </summary>
	public int			MaxLevel
	{
		get
		{
			if (LimitLevel == true)
			{
				return Table.MaxLv + Upgrade * TGEconomyconstsTable.Instance.MainConsts.CharGetOver.LevelUp;
			}
			return TGCharexpsTable.Instance.ExpTables[_Table.GrowthType].Lvs.Count;
		}
	}

	/// <summary>
	/// The result comes from the character's EquipSlotFlag alone and is the same for every part.
	/// </summary>
	public bool			IsOpenItemSlot(TGEnums.EquipItemPartTypes InEquipParts)
	{
		if (Table.EquipSlotFlag == false)
			return false;

		return true;
	}

	/// <summary>
	/// Scans the registry for items with Owner 0 whose slot is open. Returns true at the first one
	/// whose slot in EquipItems is empty, or whose rarity is higher than the item equipped there.
	/// The item's EquipPart is used as the index into EquipItems.
	/// </summary>
	public bool			HasBetterEquipItem()
	{
		for (int i = 0; i < TGEquipments.Instance.ItemDatas.Count; i++)
		{
			if (TGEquipments.Instance.ItemDatas[i].Owner != 0)
				continue;

			if (IsOpenItemSlot(TGEquipments.Instance.ItemDatas[i].ItemTable.EquipPart) == false)
				continue;

			if (EquipItems[(int)TGEquipments.Instance.ItemDatas[i].ItemTable.EquipPart].ItemID != 0)
			{
				TGEquipments.TGEquipmentData SubItemData = TGEquipments.Instance.GetItem(EquipItems[(int)TGEquipments.Instance.ItemDatas[i].ItemTable.EquipPart].ItemID);
				if (SubItemData.ItemTable.Rarity < TGEquipments.Instance.ItemDatas[i].ItemTable.Rarity)
				{
					return true;
				}
			}else
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Level is compared with the table's MaxLv, not with MaxLevel, so upgrades that raise the cap
	/// do not affect this check. Every required item must be in the bag in at least its listed
	/// count.
	/// </summary>
	public bool			AvailablePromotion()
	{
		if (Table == null || Table.Promoting == null || Table.Promoting.isPromotable == false)
			return false;

		if (Level < Table.MaxLv)
			return false;

		for (int i = 0; i < Table.Promoting.ReqItems.Items.Count; i++)
		{
			if (TGBagage.Instance.HasItem(Table.Promoting.ReqItems.Items[i].Value, Table.Promoting.ReqItems.Items[i].Count) == false)
				return false;
		}

		return true;
	}

	public bool			IsAvailableBattle(TGEnums.CharFormationTypes InType)
	{
		return TGUtil.IsAvailableBattle(Table.Job, InType);
	}

	public TGCharsTable.Character	Table
	{
		get
		{
			return _Table;
		}
	}

	public string		Name
	{
		get
		{
			return _Table.NameSID;
		}
	}

	/// <summary>
	/// Returns the full property value, including gear, transcend values and any bonus. Stat types
	/// without a case return 0.
	/// </summary>
	public int			GetBaseStat(TGEnums.StatTypes InStat)
	{
		switch (InStat)
		{
		case TGEnums.StatTypes.ATK:
			return ATK;
		case TGEnums.StatTypes.ACT:
			return ACT;
		case TGEnums.StatTypes.CRIT:
			return CRIT;
		case TGEnums.StatTypes.CRITBonus:
			return CRITBonus;
		case TGEnums.StatTypes.DAA:
			return DAA;
		case TGEnums.StatTypes.DAR:
			return DAR;
		case TGEnums.StatTypes.DEF:
			return DEF;
		case TGEnums.StatTypes.DPEN:
			return DPEN;
		case TGEnums.StatTypes.HP:
			return HP;
		default:
			break;
		}
		return 0;
	}

	/// <summary>
	/// For most stats, the passive bonus is treated as a fraction of the stat. For example, ATK 200
	/// with a bonus of 0.1 gives 200 + 20 = 220. CRIT and CRITBonus instead add the bonus scaled by
	/// 100, so 0.05 adds 5. Unlisted types return 0.
	/// </summary>
	public int			GetStatForUI(TGEnums.StatTypes InStat)
	{
		int Stat = 0;
		switch (InStat)
		{
		case TGEnums.StatTypes.ATK:
			Stat = ATK;
			Stat += Mathf.RoundToInt(Stat * GetPassiveBonus(TGEnums.StatTypes.ATK));
			return Stat;
		case TGEnums.StatTypes.ACT:
			Stat = ACT;
			Stat += Mathf.RoundToInt(Stat * GetPassiveBonus(TGEnums.StatTypes.ACT));
			return Stat;
		case TGEnums.StatTypes.CRIT:
			Stat = CRIT;
			Stat += Mathf.RoundToInt(100 * GetPassiveBonus(TGEnums.StatTypes.CRIT));
			return Stat;
		case TGEnums.StatTypes.CRITBonus:
			Stat = CRITBonus;
			Stat += Mathf.RoundToInt(100 * GetPassiveBonus(TGEnums.StatTypes.CRITBonus));
			return Stat;
		case TGEnums.StatTypes.DAA:
			Stat = DAA;
			Stat += Mathf.RoundToInt(Stat * GetPassiveBonus(TGEnums.StatTypes.DAA));
			return Stat;
		case TGEnums.StatTypes.DAR:
			Stat = DAR;
			Stat += Mathf.RoundToInt(Stat * GetPassiveBonus(TGEnums.StatTypes.DAR));
			return Stat;
		case TGEnums.StatTypes.DEF:
			Stat = DEF;
			Stat += Mathf.RoundToInt(Stat * GetPassiveBonus(TGEnums.StatTypes.DEF));
			return Stat;
		case TGEnums.StatTypes.DPEN:
			Stat = DPEN;
			Stat += Mathf.RoundToInt(Stat * GetPassiveBonus(TGEnums.StatTypes.DPEN));
			return Stat;
		case TGEnums.StatTypes.HP:
			Stat = HP;
			Stat += Mathf.RoundToInt(Stat * GetPassiveBonus(TGEnums.StatTypes.HP));
			return Stat;
		case TGEnums.StatTypes.Gold:
			Stat = Gold;
			Stat += Mathf.RoundToInt(Stat * GetPassiveBonus(TGEnums.StatTypes.Gold));
			return Stat;
		case TGEnums.StatTypes.Drop:
			Stat = Drop;
			Stat += Mathf.RoundToInt(Stat * GetPassiveBonus(TGEnums.StatTypes.Drop));
			return Stat;
		default:
			break;
		}
		return Stat;
	}

	/// <summary>
	/// Returns true when any equipped item matches this passive's EquipCondition category and is at
	/// least its level condition. Server-backed heroes read HeroEquipItemDatas, and others resolve
	/// EquipItems through the registry. Friend gear is not checked.
	/// </summary>
	public bool IsPassiveEnable(int InIndex)
	{
		TGCharsTable.Character.sSkills.sPassive passive = Table.Skills.Passives[InIndex];

		for (int i = 0; i < TGGlobal.MaxEquipPartsNum; i++)
		{
			TGEquipments.TGEquipmentData EquipItemData = null;
			if (this.HeroInfoData != null)
				EquipItemData = this.HeroEquipItemDatas[i];
			else if (EquipItems[i].ItemID != 0)
				EquipItemData = TGEquipments.Instance.GetItem(EquipItems[i].ItemID);

			if (EquipItemData != null 
			    && passive.Skill.EquipCondition == EquipItemData.ItemTable.EquipCategory
			    && EquipItemData.Level >= passive.Skill.EquipLvCondotion)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// For each passive and each qualifying equipped item, adds every buff value that targets
	/// InStat. A matching buff is therefore counted once per qualifying item. For example, two
	/// qualifying items with a 0.05 buff give 0.1.
	/// </summary>
	public float GetPassiveBonus(TGEnums.StatTypes InStat)
	{
		float value = 0f;

		for (int i = 0; i < Table.Skills.Passives.Count; i++)
		{
			TGCharsTable.Character.sSkills.sPassive passive = Table.Skills.Passives[i];
			TGPassiveskillsTable.Passive passiveSkill = TGPassiveskillsTable.Instance.GetPassive(passive.Skill.Value);

			for (int j = 0; j < TGGlobal.MaxEquipPartsNum; j++)
			{
				TGEquipments.TGEquipmentData EquipItemData = null;
				if (this.HeroInfoData != null)
					EquipItemData = this.HeroEquipItemDatas[j];
				else if (EquipItems[j].ItemID != 0)
					EquipItemData = TGEquipments.Instance.GetItem(EquipItems[j].ItemID);

				if (EquipItemData != null 
				    && passive.Skill.EquipCondition == EquipItemData.ItemTable.EquipCategory
				    && EquipItemData.Level >= passive.Skill.EquipLvCondotion)
				{
					for (int k = 0; k < passiveSkill.Buff.BuffItems.Count; k++)
					{
						if (InStat == passiveSkill.Buff.BuffItems[k].Target)
						{
							value += passiveSkill.Buff.BuffItems[k].Value;
						}
					}
				}
			}
		}

		return value;
	}

	/// <summary>
	/// Interpolates linearly from Base at level 1 to Max at Table.MaxLv. For example, Base 100, Max
	/// 1000 and MaxLv 10 give a step of 100, so level 4 gives 400. The sum adds Base × Upgrade ×
	/// StatBonus, is scaled by Ratio and is rounded up. A table with MaxLv of 1 or less returns
	/// Base rounded up, without Ratio or the upgrade term.
	/// </summary>
	public int			BaseATK
	{
		get
		{
			if (Table.MaxLv > 1)
			{
				float IntervalValue = (float)(Table.Stats.ATK.Max - _Table.Stats.ATK.Base) / (float)(Table.MaxLv - 1);
				return Mathf.CeilToInt((Table.Stats.ATK.Base + ((Level - 1) * IntervalValue) + (Table.Stats.ATK.Base * Upgrade * TGEconomyconstsTable.Instance.MainConsts.CharGetOver.StatBonus)) * Table.Stats.ATK.Ratio);
			}
			return Mathf.CeilToInt(_Table.Stats.ATK.Base);
		}
	}
	/// <summary>
	/// Each item's GetTotal receives BaseATK, so item contributions can depend on the base value.
	/// </summary>
	public int			ItemATK
	{
		get
		{
			int Stat = 0;

			if (HeroInfoData != null && HeroEquipItemDatas != null)
			{
				for (int i = 0; i < HeroEquipItemDatas.Length; i++)
				{
					if (HeroEquipItemDatas[i] != null)
						Stat += HeroEquipItemDatas[i].GetTotal(TGEnums.StatTypes.ATK, BaseATK);
				}
			}
			else
			{
				if (EquipItems != null)
				{
					for (int i = 0; i < EquipItems.Length; i++)
					{
						EquipItem item = EquipItems[i];
						if (item.ItemID == 0)
							continue;

						if (TGEquipments.Instance.GetItem(item.ItemID) == null)
							continue;
					
						Stat += TGEquipments.Instance.GetItem(item.ItemID).GetTotal(TGEnums.StatTypes.ATK, BaseATK);
					}
				}

				if (FriendEquipItems != null)
				{
					for (int i = 0; i < FriendEquipItems.Length; i++)
					{
						if (FriendEquipItems[i] != null)
						{
							if (FriendEquipItems[i].ItemIndex == 0)
								continue;
							Stat += FriendEquipItems[i].GetTotal(TGEnums.StatTypes.ATK, BaseATK);
						}
					}
				}
			}

			return Stat;
		}
	}
	/// <summary>
	/// A server-backed hero gets the raid bonus for its attribute and CorpsNum. Other heroes get
	/// the town bonus, or 0 when no town manager exists.
	/// </summary>
	public int			ATK
	{
		get
		{
			int Stat = BaseATK + ItemATK + GetTranscendStat(TGEnums.StatTypes.ATK);

			if (NeedUseBonusStat)
			{
				if (HeroInfoData != null)
					Stat += TGRaidManager.Instance.GetBonusStat(Table.Stats.ATTR, TGEnums.StatTypes.ATK, CorpsNum);
				else
					Stat += TGHolyTownManager.Instance == null ? 0 : TGHolyTownManager.Instance.GetBonusStat(Table.Stats.ATTR, TGEnums.StatTypes.ATK);
			}

			return Stat;
		}
	}

	/// <summary>
	/// Same formula as BaseATK, applied to the HP table values.
	/// </summary>
	public int			BaseHP
	{
		get
		{
			if (Table.MaxLv > 1)
			{
				float IntervalValue = (float)(_Table.Stats.HP.Max - _Table.Stats.HP.Base) / (float)(Table.MaxLv - 1);
				return Mathf.CeilToInt((_Table.Stats.HP.Base + ((Level - 1) * IntervalValue) + (_Table.Stats.HP.Base * Upgrade * TGEconomyconstsTable.Instance.MainConsts.CharGetOver.StatBonus)) * _Table.Stats.HP.Ratio);
			}
			return Mathf.CeilToInt(_Table.Stats.HP.Base);
		}
	}
	
	/// <summary>
	/// Same gear paths as ItemATK, with BaseHP passed to each item.
	/// </summary>
	public int			ItemHP
	{
		get
		{
			int Stat = 0;

			if (HeroInfoData != null && HeroEquipItemDatas != null)
			{
				for (int i = 0; i < HeroEquipItemDatas.Length; i++)
				{
					if (HeroEquipItemDatas[i] != null)
						Stat += HeroEquipItemDatas[i].GetTotal(TGEnums.StatTypes.HP, BaseHP);
				}
			}
			else
			{
				if (EquipItems != null)
				{
					for (int i = 0; i < EquipItems.Length; i++)
					{
						EquipItem item = EquipItems[i];
						if (item.ItemID == 0)
							continue;
						
						if (TGEquipments.Instance.GetItem(item.ItemID) == null)
							continue;
						
						Stat += TGEquipments.Instance.GetItem(item.ItemID).GetTotal(TGEnums.StatTypes.HP, BaseHP);
					}
				}

				if (FriendEquipItems != null)
				{
					for (int i = 0; i < FriendEquipItems.Length; i++)
					{
						if (FriendEquipItems[i] != null)
						{
							if (FriendEquipItems[i].ItemIndex == 0)
								continue;
							Stat += FriendEquipItems[i].GetTotal(TGEnums.StatTypes.HP, BaseHP);
						}
					}
				}
			}

			return Stat;
		}
	}

	public int			HP
	{
		get
		{
			int Stat = BaseHP + ItemHP + GetTranscendStat(TGEnums.StatTypes.HP);

			if (NeedUseBonusStat)
			{
				if (HeroInfoData != null)
					Stat += TGRaidManager.Instance.GetBonusStat(Table.Stats.ATTR, TGEnums.StatTypes.HP, CorpsNum);
				else
					Stat += TGHolyTownManager.Instance == null ? 0 : TGHolyTownManager.Instance.GetBonusStat(Table.Stats.ATTR, TGEnums.StatTypes.HP);
			}

			return Stat;
		}
	}
	
	/// <summary>
	/// Same formula as BaseATK, applied to the DEF table values.
	/// </summary>
	public int			BaseDEF
	{
		get
		{
			if (Table.MaxLv > 1)
			{
				float IntervalValue = (float)(_Table.Stats.DEF.Max - _Table.Stats.DEF.Base) / (float)(Table.MaxLv - 1);
				return Mathf.CeilToInt((_Table.Stats.DEF.Base + ((Level - 1) * IntervalValue) + (_Table.Stats.DEF.Base * Upgrade * TGEconomyconstsTable.Instance.MainConsts.CharGetOver.StatBonus)) * Table.Stats.DEF.Ratio);
			}
			return Mathf.CeilToInt(_Table.Stats.DEF.Base);
		}
	}
	
	/// <summary>
	/// Same gear paths as ItemATK, with BaseDEF passed to each item.
	/// </summary>
	public int			ItemDEF
	{
		get
		{
			int Stat = 0;

			if (HeroInfoData != null && HeroEquipItemDatas != null)
			{
				for (int i = 0; i < HeroEquipItemDatas.Length; i++)
				{
					if (HeroEquipItemDatas[i] != null)
						Stat += HeroEquipItemDatas[i].GetTotal(TGEnums.StatTypes.DEF, BaseDEF);
				}
			}
			else
			{
				if (EquipItems != null)
				{
					for (int i = 0; i < EquipItems.Length; i++)
					{
						EquipItem item = EquipItems[i];
						if (item.ItemID == 0)
							continue;
						
						if (TGEquipments.Instance.GetItem(item.ItemID) == null)
							continue;
						
						Stat += TGEquipments.Instance.GetItem(item.ItemID).GetTotal(TGEnums.StatTypes.DEF, BaseDEF);
					}
				}

				if (FriendEquipItems != null)
				{
					for (int i = 0; i < FriendEquipItems.Length; i++)
					{
						if (FriendEquipItems[i] != null)
						{
							if (FriendEquipItems[i].ItemIndex == 0)
								continue;
							Stat += FriendEquipItems[i].GetTotal(TGEnums.StatTypes.DEF, BaseDEF);
						}
					}
				}
			}

			return Stat;
		}
	}
	
	public int			DEF
	{
		get
		{
			int Stat = BaseDEF + ItemDEF + GetTranscendStat(TGEnums.StatTypes.DEF);

			if (NeedUseBonusStat)
			{
				if (HeroInfoData != null)
					Stat += TGRaidManager.Instance.GetBonusStat(Table.Stats.ATTR, TGEnums.StatTypes.DEF, CorpsNum);
				else
					Stat += TGHolyTownManager.Instance == null ? 0 : TGHolyTownManager.Instance.GetBonusStat(Table.Stats.ATTR, TGEnums.StatTypes.DEF);
			}

			return Stat;
		}
	}
	
	/// <summary>
	/// Unlike ATK, there is no upgrade term. The rounded-up value is integer-divided by 100, which
	/// truncates. For example, 250 becomes 2. This also applies when MaxLv is 1 or less.
	/// </summary>
	public int			BaseDAA
	{
		get
		{
			if (Table.MaxLv > 1)
			{
				float IntervalValue = (float)(_Table.Stats.DAA.Max - _Table.Stats.DAA.Base) / (float)(Table.MaxLv - 1);
				return Mathf.CeilToInt((_Table.Stats.DAA.Base + ((Level - 1) * IntervalValue)) * Table.Stats.DAA.Ratio) / 100;
			}
			return Mathf.CeilToInt(_Table.Stats.DAA.Base * Table.Stats.DAA.Ratio) / 100;
		}
	}
	
	/// <summary>
	/// Same gear paths as ItemATK, with BaseDAA passed to each item.
	/// </summary>
	public int			ItemDAA
	{
		get
		{
			int Stat = 0;

			if (HeroInfoData != null && HeroEquipItemDatas != null)
			{
				for (int i = 0; i < HeroEquipItemDatas.Length; i++)
				{
					if (HeroEquipItemDatas[i] != null)
						Stat += HeroEquipItemDatas[i].GetTotal(TGEnums.StatTypes.DAA, BaseDAA);
				}
			}
			else
			{
				if (EquipItems != null)
				{
					for (int i = 0; i < EquipItems.Length; i++)
					{
						EquipItem item = EquipItems[i];
						if (item.ItemID == 0)
							continue;
						
						if (TGEquipments.Instance.GetItem(item.ItemID) == null)
							continue;
						
						Stat += TGEquipments.Instance.GetItem(item.ItemID).GetTotal(TGEnums.StatTypes.DAA, BaseDAA);
					}
				}

				if (FriendEquipItems != null)
				{
					for (int i = 0; i < FriendEquipItems.Length; i++)
					{
						if (FriendEquipItems[i] != null)
						{
							if (FriendEquipItems[i].ItemIndex == 0)
								continue;
							Stat += FriendEquipItems[i].GetTotal(TGEnums.StatTypes.DAA, BaseDAA);
						}
					}
				}
			}

			return Stat;
		}
	}
	
	public int			DAA
	{
		get
		{
			int Stat = BaseDAA + ItemDAA + GetTranscendStat(TGEnums.StatTypes.DAA);

			if (NeedUseBonusStat)
			{
				if (HeroInfoData != null)
					Stat += TGRaidManager.Instance.GetBonusStat(Table.Stats.ATTR, TGEnums.StatTypes.DAA, CorpsNum);
				else
					Stat += TGHolyTownManager.Instance == null ? 0 : TGHolyTownManager.Instance.GetBonusStat(Table.Stats.ATTR, TGEnums.StatTypes.DAA);
			}

			return Stat;
		}
	}
	
	/// <summary>
	/// Same formula as BaseDAA, applied to the DAR table values.
	/// </summary>
	public int			BaseDAR
	{
		get
		{
			if (Table.MaxLv > 1)
			{
				float IntervalValue = (float)(_Table.Stats.DAR.Max - _Table.Stats.DAR.Base) / (float)(Table.MaxLv - 1);
				return Mathf.CeilToInt((_Table.Stats.DAR.Base + ((Level - 1) * IntervalValue)) * Table.Stats.DAR.Ratio) / 100;
			}
			return Mathf.CeilToInt(_Table.Stats.DAR.Base * Table.Stats.DAR.Ratio) / 100;
		}
	}
	
	/// <summary>
	/// Same gear paths as ItemATK, with BaseDAR passed to each item.
	/// </summary>
	public int			ItemDAR
	{
		get
		{
			int Stat = 0;

			if (HeroInfoData != null && HeroEquipItemDatas != null)
			{
				for (int i = 0; i < HeroEquipItemDatas.Length; i++)
				{
					if (HeroEquipItemDatas[i] != null)
						Stat += HeroEquipItemDatas[i].GetTotal(TGEnums.StatTypes.DAR, BaseDAR);
				}
			}
			else
			{
				if (EquipItems != null)
				{
					for (int i = 0; i < EquipItems.Length; i++)
					{
						EquipItem item = EquipItems[i];
						if (item.ItemID == 0)
							continue;
						
						if (TGEquipments.Instance.GetItem(item.ItemID) == null)
							continue;
						
						Stat += TGEquipments.Instance.GetItem(item.ItemID).GetTotal(TGEnums.StatTypes.DAR, BaseDAR);
					}
				}

				if (FriendEquipItems != null)
				{
					for (int i = 0; i < FriendEquipItems.Length; i++)
					{
						if (FriendEquipItems[i] != null)
						{
							if (FriendEquipItems[i].ItemIndex == 0)
								continue;
							Stat += FriendEquipItems[i].GetTotal(TGEnums.StatTypes.DAR, BaseDAR);
						}
					}
				}
			}

			return Stat;
		}
	}
	
	public int			DAR
	{
		get
		{
			int Stat = BaseDAR + ItemDAR + GetTranscendStat(TGEnums.StatTypes.DAR);

			if (NeedUseBonusStat)
			{
				if (HeroInfoData != null)
					Stat += TGRaidManager.Instance.GetBonusStat(Table.Stats.ATTR, TGEnums.StatTypes.DAR, CorpsNum);
				else
					Stat += TGHolyTownManager.Instance == null ? 0 : TGHolyTownManager.Instance.GetBonusStat(Table.Stats.ATTR, TGEnums.StatTypes.DAR);
			}

			return Stat;
		}
	}
	
	/// <summary>
	/// Same formula as BaseDAA, including the truncating division by 100.
	/// </summary>
	public int			BaseCRIT
	{
		get
		{
			// 표는 int형만 받아서 이렇게 100을 곱해준다.
			if (Table.MaxLv > 1)
			{
				float IntervalValue = (float)(_Table.Stats.CRIT.Max - _Table.Stats.CRIT.Base) / (float)(Table.MaxLv - 1);
				return Mathf.CeilToInt((_Table.Stats.CRIT.Base + ((Level - 1) * IntervalValue)) * Table.Stats.CRIT.Ratio) / 100;
			}
			return Mathf.CeilToInt(_Table.Stats.CRIT.Base * Table.Stats.CRIT.Ratio) / 100;
		}
	}
	
	/// <summary>
	/// Passes 1 instead of BaseCRIT as the base to GetTotal.
	/// </summary>
	public int			ItemCRIT
	{
		get
		{
			int Stat = 0;

			if (HeroInfoData != null && HeroEquipItemDatas != null)
			{
				for (int i = 0; i < HeroEquipItemDatas.Length; i++)
				{
					if (HeroEquipItemDatas[i] != null)
						Stat += HeroEquipItemDatas[i].GetTotal(TGEnums.StatTypes.CRIT, 1);
				}
			}
			else
			{
				if (EquipItems != null)
				{
					for (int i = 0; i < EquipItems.Length; i++)
					{
						EquipItem item = EquipItems[i];
						if (item.ItemID == 0)
							continue;
						
						if (TGEquipments.Instance.GetItem(item.ItemID) == null)
							continue;
						
						Stat += TGEquipments.Instance.GetItem(item.ItemID).GetTotal(TGEnums.StatTypes.CRIT, 1);
					}
				}

				if (FriendEquipItems != null)
				{
					for (int i = 0; i < FriendEquipItems.Length; i++)
					{
						if (FriendEquipItems[i] != null)
						{
							if (FriendEquipItems[i].ItemIndex == 0)
								continue;
							Stat += FriendEquipItems[i].GetTotal(TGEnums.StatTypes.CRIT, 1);
						}
					}
				}
			}

			return Stat;
		}
	}
	
	public int			CRIT
	{
		get
		{
			int Stat = BaseCRIT + ItemCRIT + GetTranscendStat(TGEnums.StatTypes.CRIT);

			if (NeedUseBonusStat)
			{
				if (HeroInfoData != null)
					Stat += TGRaidManager.Instance.GetBonusStat(Table.Stats.ATTR, TGEnums.StatTypes.CRIT, CorpsNum);
				else
					Stat += TGHolyTownManager.Instance == null ? 0 : TGHolyTownManager.Instance.GetBonusStat(Table.Stats.ATTR, TGEnums.StatTypes.CRIT);
			}

			return Stat;
		}
	}
	
	/// <summary>
	/// The battle constant Critical.Bonus is added before the division by 100. For example, a
	/// constant of 150 plus a scaled table value of 50 gives 200 / 100 = 2.
	/// </summary>
	public int			BaseCRITBonus
	{
		get
		{
			// 표는 int형만 받아서 이렇게 100을 곱해준다.
			int BaseValue = TGBattleconstsTable.Instance.MainConsts.Critical.Bonus;
			if (Table.MaxLv > 1)
			{
				float IntervalValue = (float)(_Table.Stats.CRITBonus.Max - _Table.Stats.CRITBonus.Base) / (float)(Table.MaxLv - 1);
				return (BaseValue + Mathf.CeilToInt((_Table.Stats.CRITBonus.Base + ((Level - 1) * IntervalValue)) * Table.Stats.CRITBonus.Ratio)) / 100;
			}
			return Mathf.CeilToInt(BaseValue + (_Table.Stats.CRITBonus.Base * Table.Stats.CRITBonus.Ratio)) / 100;
		}
	}
	
	/// <summary>
	/// Passes 1 as the base, the same as ItemCRIT.
	/// </summary>
	public int			ItemCRITBonus
	{
		get
		{
			int Stat = 0;

			if (HeroInfoData != null && HeroEquipItemDatas != null)
			{
				for (int i = 0; i < HeroEquipItemDatas.Length; i++)
				{
					if (HeroEquipItemDatas[i] != null)
						Stat += HeroEquipItemDatas[i].GetTotal(TGEnums.StatTypes.CRITBonus, 1);
				}
			}
			else
			{
				if (EquipItems != null)
				{
					for (int i = 0; i < EquipItems.Length; i++)
					{
						EquipItem item = EquipItems[i];
						if (item.ItemID == 0)
							continue;
						
						if (TGEquipments.Instance.GetItem(item.ItemID) == null)
							continue;
						
						Stat += TGEquipments.Instance.GetItem(item.ItemID).GetTotal(TGEnums.StatTypes.CRITBonus, 1);
					}
				}

				if (FriendEquipItems != null)
				{
					for (int i = 0; i < FriendEquipItems.Length; i++)
					{
						if (FriendEquipItems[i] != null)
						{
							if (FriendEquipItems[i].ItemIndex == 0)
								continue;
							Stat += FriendEquipItems[i].GetTotal(TGEnums.StatTypes.CRITBonus, 1);
						}
					}
				}
			}

			return Stat;
		}
	}
	
	public int			CRITBonus
	{
		get
		{
			int Stat = BaseCRITBonus + ItemCRITBonus + GetTranscendStat(TGEnums.StatTypes.CRITBonus);

			if (NeedUseBonusStat)
			{
				if (HeroInfoData != null)
					Stat += TGRaidManager.Instance.GetBonusStat(Table.Stats.ATTR, TGEnums.StatTypes.CRITBonus, CorpsNum);
				else
					Stat += TGHolyTownManager.Instance == null ? 0 : TGHolyTownManager.Instance.GetBonusStat(Table.Stats.ATTR, TGEnums.StatTypes.CRITBonus);
			}

			return Stat;
		}
	}
	
	/// <summary>
	/// Ratio is applied but there is no upgrade term and no division by 100. When MaxLv is 1 or
	/// less, the raw Base is returned rounded up.
	/// </summary>
	public int			BaseDPEN
	{
		get
		{
			if (Table.MaxLv > 1)
			{
				float IntervalValue = (float)(_Table.Stats.DPEN.Max - _Table.Stats.DPEN.Base) / (float)(Table.MaxLv - 1);
				return Mathf.CeilToInt(((_Table.Stats.DPEN.Base + ((Level - 1) * IntervalValue))) * Table.Stats.DPEN.Ratio);
			}
			return Mathf.CeilToInt(_Table.Stats.DPEN.Base);
		}
	}
	
	/// <summary>
	/// Same gear paths as ItemATK, with BaseDPEN passed to each item.
	/// </summary>
	public int			ItemDPEN
	{
		get
		{
			int Stat = 0;

			if (HeroInfoData != null && HeroEquipItemDatas != null)
			{
				for (int i = 0; i < HeroEquipItemDatas.Length; i++)
				{
					if (HeroEquipItemDatas[i] != null)
						Stat += HeroEquipItemDatas[i].GetTotal(TGEnums.StatTypes.DPEN, BaseDPEN);
				}
			}
			else
			{
				if (EquipItems != null)
				{
					for (int i = 0; i < EquipItems.Length; i++)
					{
						EquipItem item = EquipItems[i];
						if (item.ItemID == 0)
							continue;
						
						if (TGEquipments.Instance.GetItem(item.ItemID) == null)
							continue;
						
						Stat += TGEquipments.Instance.GetItem(item.ItemID).GetTotal(TGEnums.StatTypes.DPEN, BaseDPEN);
					}
				}

				if (FriendEquipItems != null)
				{
					for (int i = 0; i < FriendEquipItems.Length; i++)
					{
						if (FriendEquipItems[i] != null)
						{
							if (FriendEquipItems[i].ItemIndex == 0)
								continue;
							Stat += FriendEquipItems[i].GetTotal(TGEnums.StatTypes.DPEN, BaseDPEN);
						}
					}
				}
			}

			return Stat;
		}
	}
	
	public int			DPEN
	{
		get
		{
			int Stat = BaseDPEN + ItemDPEN + GetTranscendStat(TGEnums.StatTypes.DPEN);

			if (NeedUseBonusStat)
			{
				if (HeroInfoData != null)
					Stat += TGRaidManager.Instance.GetBonusStat(Table.Stats.ATTR, TGEnums.StatTypes.DPEN, CorpsNum);
				else
					Stat += TGHolyTownManager.Instance == null ? 0 : TGHolyTownManager.Instance.GetBonusStat(Table.Stats.ATTR, TGEnums.StatTypes.DPEN);
			}

			return Stat;
		}
	}
	
	/// <summary>
	/// Same as BaseATK except that the upgrade term is divided by 100.
	/// </summary>
	public int			BaseACT
	{
		get
		{
			if (Table.MaxLv > 1)
			{
				float IntervalValue = (float)(_Table.Stats.ACT.Max - _Table.Stats.ACT.Base) / (float)(Table.MaxLv - 1);
				return Mathf.CeilToInt((_Table.Stats.ACT.Base + ((Level - 1) * IntervalValue) + (_Table.Stats.ACT.Base * Upgrade * TGEconomyconstsTable.Instance.MainConsts.CharGetOver.StatBonus / 100f)) * Table.Stats.ACT.Ratio);
			}
			return Mathf.CeilToInt(_Table.Stats.ACT.Base);
		}
	}
	
	/// <summary>
	/// Same gear paths as ItemATK, with BaseACT passed to each item.
	/// </summary>
	public int			ItemACT
	{
		get
		{
			int Stat = 0;

			if (HeroInfoData != null && HeroEquipItemDatas != null)
			{
				for (int i = 0; i < HeroEquipItemDatas.Length; i++)
				{
					if (HeroEquipItemDatas[i] != null)
						Stat += HeroEquipItemDatas[i].GetTotal(TGEnums.StatTypes.ACT, BaseACT);
				}
			}
			else
			{
				if (EquipItems != null)
				{
					for (int i = 0; i < EquipItems.Length; i++)
					{
						EquipItem item = EquipItems[i];
						if (item.ItemID == 0)
							continue;
						
						if (TGEquipments.Instance.GetItem(item.ItemID) == null)
							continue;
						
						Stat += TGEquipments.Instance.GetItem(item.ItemID).GetTotal(TGEnums.StatTypes.ACT, BaseACT);
					}
				}

				if (FriendEquipItems != null)
				{
					for (int i = 0; i < FriendEquipItems.Length; i++)
					{
						if (FriendEquipItems[i] != null)
						{
							if (FriendEquipItems[i].ItemIndex == 0)
								continue;
							Stat += FriendEquipItems[i].GetTotal(TGEnums.StatTypes.ACT, BaseACT);
						}
					}
				}
			}

			return Stat;
		}
	}
	
	public int			ACT
	{
		get
		{
			int Stat = BaseACT + ItemACT + GetTranscendStat(TGEnums.StatTypes.ACT);

			if (NeedUseBonusStat)
			{
				if (HeroInfoData != null)
					Stat += TGRaidManager.Instance.GetBonusStat(Table.Stats.ATTR, TGEnums.StatTypes.ACT, CorpsNum);
				else
					Stat += TGHolyTownManager.Instance == null ? 0 : TGHolyTownManager.Instance.GetBonusStat(Table.Stats.ATTR, TGEnums.StatTypes.ACT);
			}

			return Stat;
		}
	}

	public int			BaseGold
	{
		get
		{
			return 0;
		}
	}
	
	/// <summary>
	/// Only the server gear or EquipItems is summed, with a base of 0. Friend gear is not read
	/// here.
	/// </summary>
	public int			ItemGold
	{
		get
		{
			int Stat = 0;

			if (HeroInfoData != null && HeroEquipItemDatas != null)
			{
				for (int i = 0; i < HeroEquipItemDatas.Length; i++)
				{
					if (HeroEquipItemDatas[i] != null)
						Stat += HeroEquipItemDatas[i].GetTotal(TGEnums.StatTypes.Gold, BaseGold);
				}
			}
			else if (EquipItems != null)
			{
				for (int i = 0; i < EquipItems.Length; i++)
				{
					EquipItem item = EquipItems[i];
					if (item.ItemID == 0)
						continue;
					
					if (TGEquipments.Instance.GetItem(item.ItemID) == null)
						continue;
					
					Stat += TGEquipments.Instance.GetItem(item.ItemID).GetTotal(TGEnums.StatTypes.Gold, BaseGold);
				}
			}

			return Stat;
		}
	}
	
	/// <summary>
	/// Takes no raid or town bonus and ignores NeedUseBonusStat.
	/// </summary>
	public int			Gold
	{
		get
		{
			return BaseGold + ItemGold + GetTranscendStat(TGEnums.StatTypes.Gold);
		}
	}

	public int			BaseDrop
	{
		get
		{
			return 0;
		}
	}
	
	/// <summary>
	/// Same shape as ItemGold, with a base of 0 and no friend gear.
	/// </summary>
	public int			ItemDrop
	{
		get
		{
			int Stat = 0;
			
			if (HeroInfoData != null && HeroEquipItemDatas != null)
			{
				for (int i = 0; i < HeroEquipItemDatas.Length; i++)
				{
					if (HeroEquipItemDatas[i] != null)
						Stat += HeroEquipItemDatas[i].GetTotal(TGEnums.StatTypes.Drop, BaseDrop);
				}
			}
			else if (EquipItems != null)
			{
				for (int i = 0; i < EquipItems.Length; i++)
				{
					EquipItem item = EquipItems[i];
					if (item.ItemID == 0)
						continue;
					
					if (TGEquipments.Instance.GetItem(item.ItemID) == null)
						continue;
					
					Stat += TGEquipments.Instance.GetItem(item.ItemID).GetTotal(TGEnums.StatTypes.Drop, BaseDrop);
				}
			}
			
			return Stat;
		}
	}
	
	public int			Drop
	{
		get
		{
			return BaseDrop + ItemDrop + GetTranscendStat(TGEnums.StatTypes.Drop);
		}
	}
	
	/// <summary>
	/// For each transcend slot whose stat matches InType and whose point count is non-zero, adds
	/// the Value at Levels[TPoint[i]]. For example, TPoint 3 reads Levels[3]. An over-range TPoint
	/// is written back clamped, so reading a stat can change TPoint.
	/// </summary>
	int					GetTranscendStat(TGEnums.StatTypes InType)
	{
		int Stat = 0;
		for (int i = 0; i < MaxTranscendType; i++)
		{
			TGTranscendstatsTable.TranscendStat transcendStat = TGTranscendstatsTable.Instance.GetTranscendStat(Table.Transcend.Skills[i]);
			if (transcendStat.Stat != InType)
				continue;

			if (TPoint[i] == 0)
				continue;
			// 치명타 방지
			if (TPoint[i] > transcendStat.MaxLevel)
				TPoint[i] = transcendStat.MaxLevel;

			Stat += transcendStat.Levels[TPoint[i]].Value;
		}
		
		return Stat;
	}
	
	/// <summary>
	/// The character's attribute from the table. The raid and town bonus lookups are keyed by the
	/// same value.
	/// </summary>
	public TGEnums.AttrTypes	Attribute
	{
		get
		{
			return _Table.Stats.ATTR;
		}
	}
}
