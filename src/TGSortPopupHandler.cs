/*
 * Static sorting and filtering routines behind the popup. HerosSort, UserDataSort, EquipDataSort
 * and BagageDataSort pick a comparison from a SortBtnTotalType, sort in place and return the
 * localization key of that sort, or "ERROR" when the data has no such sort. Final key comparisons
 * are multiplied by CheckUpAscending, mostly through CompareToEX, so they follow
 * TGSettings.FilterHeroSortisUpAsc, while the priority tiers ahead of them keep their order in
 * both directions. IsJobFilter, IsAttributeFilter and IsEquipFilter read the flags the popup
 * toggles and return true for entries to hide.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

partial class TGSortPopup
{
	/// <summary>
	/// Sorts TGHeroes.Instance.Heroes in place, not a list passed in, and returns the key of the
	/// sort used. PopupType and pass are forwarded to every hero sort; pass true skips the party,
	/// new and upgrade-readiness tiers. UserLevel, LatelyPlay and NA return "ERROR" without
	/// sorting.
	/// </summary>
	public static string HerosSort(int InCurrentParty, SortBtnTotalType SortType, PopupType PopupType = TGSortPopup.PopupType.NA, bool pass = false)
	{
		switch(SortType) {
			case SortBtnTotalType.Get:
				TGSortPopup.HeroesSortGet(InCurrentParty, PopupType, pass);
				return "UISortGet";
			case SortBtnTotalType.Level:
				TGSortPopup.HeroesSortLevel(InCurrentParty, PopupType, pass);
				return "UISortLevel";
			case SortBtnTotalType.Name:
				TGSortPopup.HeroesSortName(InCurrentParty, PopupType, pass);
				return "UISortName";
			case SortBtnTotalType.Rarity:
				// Rarity passes true for InIsCheckNew; the other hero sorts take no such
				// parameter.
				TGSortPopup.HeroesSortRarity(InCurrentParty, true, PopupType, pass);
				return "UISortRarity";
			case SortBtnTotalType.HP:
				TGSortPopup.HeroesSortHP(InCurrentParty, PopupType, pass);
				return "UISortHP";
			case SortBtnTotalType.Def:
				TGSortPopup.HeroesSortDef(InCurrentParty, PopupType, pass);
				return "UISortDef";
			case SortBtnTotalType.Atk:
				TGSortPopup.HeroesSortAtk(InCurrentParty, PopupType, pass);
				return "UISortAtk";
			case SortBtnTotalType.Act:
				TGSortPopup.HeroesSortAct(InCurrentParty, PopupType, pass);
				return "UISortAct";
			case SortBtnTotalType.Job:
				TGSortPopup.HeroesSortJob(InCurrentParty, PopupType, pass);
				return "UISortJob";
		}
		
		return "ERROR";
	}
	
	/// <summary>
	/// The cast works because TGUserSort shares SortBtnTotalType's numbers: Job is 10 in both, so a
	/// Job choice reaches UserDataSortHeroJob. Get, Name and NA have no TGUserSort member and
	/// return "ERROR" with the list untouched. Matching types sort the caller's list in place.
	/// </summary>
	public static string UserDataSort(ref List<TGUserData> UserData, SortBtnTotalType SortType)
	{
		switch((TGUserSort)SortType) {
		case TGUserSort.Level:
			UserData.Sort(UserDataSortHeroLevel);
			return "UISortLevel";
		case TGUserSort.Job:
			UserData.Sort(UserDataSortHeroJob);
			return "UISortJob";
		case TGUserSort.Rarity:
			UserData.Sort(UserDataSortHeroRarity);
			return "UISortRarity";
		case TGUserSort.HP:
			UserData.Sort(UserDataSortHeroHP);
			return "UISortHP";
		case TGUserSort.Def:
			UserData.Sort(UserDataSortHeroDef);
			return "UISortDef";
		case TGUserSort.Atk:
			UserData.Sort(UserDataSortHeroAtk);
			return "UISortAtk";
		case TGUserSort.Act:
			UserData.Sort(UserDataSortHeroAct);
			return "UISortAct";
		case TGUserSort.UserLevel:
			UserData.Sort(UserDataSortUserLevel);
			return "UISortUserLevel";
		case TGUserSort.LatelyPlay:
			UserData.Sort(UserDataSortLatelyPlay);
			return "UISortLatelyPlay";					
		}
		
		return "ERROR";
	}
	
	/// <summary>
	/// Same cast scheme with TGEquipSort; Get, Name, Job, UserLevel, LatelyPlay and NA fall through
	/// to "ERROR". Each call builds a fresh comparer object.
	/// </summary>
	public static string EquipDataSort(ref List<TGEquipments.TGEquipmentData> EquipData, SortBtnTotalType SortType)
	{
		switch((TGEquipSort)SortType) {
		case TGEquipSort.HP:
			SortHP			sortHP			= new SortHP();
			EquipData.Sort(sortHP);
			return "UISortHP";
		case TGEquipSort.Atk:
			SortATK			sortATK			= new SortATK();
			EquipData.Sort(sortATK);
			return "UISortAtk";
		case TGEquipSort.Def:
			SortDEF			sortDEF			= new SortDEF();
			EquipData.Sort(sortDEF);

			return "UISortDef";
		case TGEquipSort.Act:
			SortACT			sortACT			= new SortACT();
			EquipData.Sort(sortACT);
			
			return "UISortAct";
		case TGEquipSort.Level:
			SortLevel		sortLevel		= new SortLevel();
			EquipData.Sort(sortLevel);
			return "UISortLevel";
		case TGEquipSort.Rarity:
			SortRarity		sortRarity		= new SortRarity();
			EquipData.Sort(sortRarity);
			return "UISortRarity";
		}
		
		return "ERROR";
	}
	
	/// <summary>
	/// Bag items support only Get and Rarity; every other type returns "ERROR" and leaves the list
	/// as it was.
	/// </summary>
	public static string BagageDataSort(ref List<TGBagage.TGItemData> BagageData, SortBtnTotalType SortType)
	{
		switch(SortType) {
			case SortBtnTotalType.Get:
				TGSortPopup.BagageSortGet(ref BagageData);
				return "UISortGet";
			case SortBtnTotalType.Rarity:
				TGSortPopup.BagageSortRarity(ref BagageData);
				return "UISortRarity";
		}
		
		return "ERROR";
	}

	/// <summary>
	/// Cached comparison built on the first BagageSortGet call; it still reads the direction on
	/// each compare through CompareToEX, so caching does not freeze the order.
	/// </summary>
	private static Comparison<TGBagage.TGItemData> asg;
	public static void BagageSortGet(ref List<TGBagage.TGItemData> BagageData)
	{
		List<TGBagage.TGItemData>	sortList = BagageData;

		if(asg == null) {
			// Orders by ItemID alone; List.Sort is not stable, so entries with equal ItemID keep
			// no guaranteed relative order.
			asg = (TGBagage.TGItemData s1, TGBagage.TGItemData s2) => { return CompareToEX(s1.ItemID, s2.ItemID); };
		}
		sortList.Sort(asg);
	}

	/// <summary>
	/// Cached comparison for BagageSortRarity, built once in the same way as the one above.
	/// </summary>
	private static Comparison<TGBagage.TGItemData> ash;
	/// <summary>
	/// check And.
	/// </summary>
	/// <param name="BagageData">Bagage data.</param>
	public static void BagageSortRarity(ref List<TGBagage.TGItemData> BagageData)
	{
		List<TGBagage.TGItemData>	sortList = BagageData;
		
		if(ash == null) {
			ash = (TGBagage.TGItemData s1, TGBagage.TGItemData s2) =>
			{
				// Rarity first, then ItemTable.Index for ties; both keys follow the current
				// direction.
				if(s1.ItemTable.Rarity != s2.ItemTable.Rarity) {
					return CompareToEX(s1.ItemTable.Rarity, s2.ItemTable.Rarity);
				}
				else
				{
					return CompareToEX(s1.ItemTable.Index, s2.ItemTable.Index);
				}
			};
		}
		sortList.Sort(ash);
	}

	/// <summary>
	/// Ascending - Descending.
	/// </summary>
	public static int CheckUpAscending()
	{
		// Returns 1 for ascending and -1 for descending; CompareToEX multiplies every key
		// comparison by it. Example: comparing 3 with 5 gives -1, so 3 comes first when ascending,
		// and 1, putting 5 first, when descending.
		if(TGSettings.Instance.FilterHeroSortisUpAsc) {
			return 1;
		}
		else
		{
			return -1;
		}
	}

	/// <summary>
	/// Heroeses the sort get - ID.
	/// </summary>
	/// <param name="InCurrentParty">In current party.</param>
	/// <param name="PopupType">Popup type.</param>
	/// <param name="pass">If set to <c>true</c> pass.</param>
	public static void HeroesSortGet(int InCurrentParty, PopupType PopupType = TGSortPopup.PopupType.NA, bool pass = false)
	{
		// Sorts the shared hero list in place. Each hero sort follows the same tiers: for the
		// Biography popup, BiographySort decides when it returns nonzero; otherwise, outside the
		// promote and limit-exceed popups and with pass false, party members and then new heroes
		// go first; in those two popups, heroes scoring higher in PromoteAndGetOverCheck go first.
		// Only the last key, here SpawnID, follows the direction setting.
		List<TGHeroes.TGHeroSlot>	sortList = TGHeroes.Instance.Heroes;
		sortList.Sort(		(TGHeroes.TGHeroSlot s1, TGHeroes.TGHeroSlot s2) =>
		                      { 
			if(PopupType == TGSortPopup.PopupType.TGWndBiography) {
				int result = BiographySort(s1, s2);
				if(result != 0) 
					return result;
			}
			else if (PopupType != TGSortPopup.PopupType.TGWndHeroPromoteSelect && PopupType != TGSortPopup.PopupType.TGWndHeroLimitExceedSelect && !pass) {
				bool isS1PartyList	= s1.IsPartyMember(InCurrentParty);
				bool isS2PartyList	= s2.IsPartyMember(InCurrentParty);
				
				if(isS1PartyList != isS2PartyList) {
					// The arguments are reversed so true sorts first: s1 in the party and s2 not
					// gives false.CompareTo(true), which is -1, placing s1 ahead. The New check
					// below uses the same order.
					return isS2PartyList.CompareTo(isS1PartyList);
				}

				if(s1.New != s2.New) {
					return s2.New.CompareTo(s1.New);
				}
			}
			else if (!pass)
			{
				// Reached only for the promote and limit-exceed popups with pass false; a score of
				// 10000 beats 0, so ready heroes come first.
				int overIndex_s1				= PromoteAndGetOverCheck(PopupType, s1);
				int overIndex_s2				= PromoteAndGetOverCheck(PopupType, s2);
				
				if(PromoteAndGetOverCheck(PopupType, s1) != PromoteAndGetOverCheck(PopupType, s2)) {
					return overIndex_s2.CompareTo(overIndex_s1);
				}
			}
	
			// Reached when every earlier tier ties, including a BiographySort result of 0.
			return CompareToEX(s1.SpawnID, s2.SpawnID);
		});
	}

	/// <summary>
	/// Heroeses the sort level.
	/// </summary>
	/// <param name="InCurrentParty">In current party.</param>
	/// <param name="PopupType">Popup type.</param>
	/// <param name="pass">If set to <c>true</c> pass.</param>
	public static void HeroesSortLevel(int InCurrentParty, PopupType PopupType = TGSortPopup.PopupType.NA, bool pass = false)
	{
		// Level sort with the same tiers as HeroesSortGet.
		List<TGHeroes.TGHeroSlot>	sortList = TGHeroes.Instance.Heroes;
		sortList.Sort(	    (TGHeroes.TGHeroSlot s1, TGHeroes.TGHeroSlot s2) =>
		                     { 
			if(PopupType == TGSortPopup.PopupType.TGWndBiography) {
				int result = BiographySort(s1, s2);
				if(result != 0) 
					return result;
			}
			else if (PopupType != TGSortPopup.PopupType.TGWndHeroPromoteSelect && PopupType != TGSortPopup.PopupType.TGWndHeroLimitExceedSelect && !pass) {
				bool isS1PartyList	= s1.IsPartyMember(InCurrentParty);
				bool isS2PartyList	= s2.IsPartyMember(InCurrentParty);
				if(isS1PartyList != isS2PartyList) {
					return isS2PartyList.CompareTo(isS1PartyList);
				}

				if(s1.New != s2.New) {
					return s2.New.CompareTo(s1.New);
				}
			}
			else if (!pass)
			{
				int overIndex_s1				= PromoteAndGetOverCheck(PopupType, s1);
				int overIndex_s2				= PromoteAndGetOverCheck(PopupType, s2);
				
				if(PromoteAndGetOverCheck(PopupType, s1) != PromoteAndGetOverCheck(PopupType, s2)) {
					return overIndex_s2.CompareTo(overIndex_s1);
				}
			}
			
			int level_s1	= s1.CharacterInfo.Level;
			int level_s2	= s2.CharacterInfo.Level;
			
			if(level_s1 == level_s2) {
				// With equal levels the combined key reduces to rarity: rarity 3 at level 20 gives
				// 3020 and rarity 4 at level 20 gives 4020, so the rarity 4 hero comes later in
				// ascending order.
				return CompareToEX(s1.CharacterInfo.Table.Rarity * 1000 + level_s1, 
				                   s2.CharacterInfo.Table.Rarity * 1000 + level_s2);
			}
			
			return CompareToEX(level_s1, level_s2);
		});
	}

	/// <summary>
	/// Heroeses the sort name.
	/// </summary>
	/// <param name="InCurrentParty">In current party.</param>
	/// <param name="PopupType">Popup type.</param>
	/// <param name="pass">If set to <c>true</c> pass.</param>
	public static void HeroesSortName(int InCurrentParty, PopupType PopupType = TGSortPopup.PopupType.NA, bool pass = false)
	{
		// Name sort with the same tiers as HeroesSortGet, comparing localized names.
		List<TGHeroes.TGHeroSlot> sortList = TGHeroes.Instance.Heroes;

		sortList.Sort((TGHeroes.TGHeroSlot s1, TGHeroes.TGHeroSlot s2) =>
		              {
			if(PopupType == TGSortPopup.PopupType.TGWndBiography) {
				int result = BiographySort(s1, s2);
				if(result != 0)
					return result;
			}
			else if (PopupType != TGSortPopup.PopupType.TGWndHeroPromoteSelect && PopupType != TGSortPopup.PopupType.TGWndHeroLimitExceedSelect && !pass) {
				bool isS1PartyList	= s1.IsPartyMember(InCurrentParty);
				bool isS2PartyList	= s2.IsPartyMember(InCurrentParty);
				if(isS1PartyList != isS2PartyList) {
					return isS2PartyList.CompareTo(isS1PartyList);
				}

				if(s1.New != s2.New) {
					return s2.New.CompareTo(s1.New);
				}
			}
			else if (!pass)
			{
				int overIndex_s1				= PromoteAndGetOverCheck(PopupType, s1);
				int overIndex_s2				= PromoteAndGetOverCheck(PopupType, s2);
				
				if(PromoteAndGetOverCheck(PopupType, s1) != PromoteAndGetOverCheck(PopupType, s2)) {
					return overIndex_s2.CompareTo(overIndex_s1);
				}
			}
			
			// Names come from Localization.Get for each NameSID and are compared with
			// string.CompareTo, which uses the current culture; the result is flipped by
			// CheckUpAscending directly, and equal names get no further tiebreak.
			return (Localization.Get(s1.CharacterInfo.Table.NameSID).CompareTo(Localization.Get(s2.CharacterInfo.Table.NameSID)) * CheckUpAscending());
		});
	}

	/// <summary>
	/// Heros the sort hp.
	/// </summary>
	/// <param name="InCurrentParty">In current party.</param>
	/// <param name="PopupType">Popup type.</param>
	/// <param name="pass">If set to <c>true</c> pass.</param>
	public static void HeroesSortHP(int InCurrentParty, PopupType PopupType = TGSortPopup.PopupType.NA, bool pass = false)
	{
		// Unlike the Get, Level, Name, Job and Rarity sorts, the HP, Atk, Act and Def sorts have
		// no Biography branch, so the Biography popup gets the party and new tiers here.
		List<TGHeroes.TGHeroSlot>	sortList = TGHeroes.Instance.Heroes;
		sortList.Sort(	(TGHeroes.TGHeroSlot s1, TGHeroes.TGHeroSlot s2) =>
		                { 
			if (PopupType != TGSortPopup.PopupType.TGWndHeroPromoteSelect && PopupType != TGSortPopup.PopupType.TGWndHeroLimitExceedSelect && !pass) {
				bool isS1PartyList	= s1.IsPartyMember(InCurrentParty);
				bool isS2PartyList	= s2.IsPartyMember(InCurrentParty);
	
				if(isS1PartyList != isS2PartyList) {
					return isS2PartyList.CompareTo(isS1PartyList);
				}

				if(s1.New != s2.New) {
					return s2.New.CompareTo(s1.New);
				}	
			}
			else if (!pass)
			{
				int overIndex_s1				= PromoteAndGetOverCheck(PopupType, s1);
				int overIndex_s2				= PromoteAndGetOverCheck(PopupType, s2);

				if(PromoteAndGetOverCheck(PopupType, s1) != PromoteAndGetOverCheck(PopupType, s2)) {
					return overIndex_s2.CompareTo(overIndex_s1);
				}
			}

			int hp_s1	= s1.CharacterInfo.HP;
			int hp_s2	= s2.CharacterInfo.HP;
			
			if(hp_s1 == hp_s2) {
				// Ties on HP are broken by rarity times 1000 plus level, so rarity decides first
				// and level only within one rarity, as long as levels stay below 1000.
				return CompareToEX(s1.CharacterInfo.Table.Rarity * 1000 + s1.CharacterInfo.Level, 
				                   s2.CharacterInfo.Table.Rarity * 1000 + s2.CharacterInfo.Level);
			}
			
			return CompareToEX(hp_s1, hp_s2);
		});
	}
	
	/// <summary>
	/// Heroeses the sort atk.
	/// </summary>
	/// <param name="InCurrentParty">In current party.</param>
	/// <param name="PopupType">Popup type.</param>
	/// <param name="pass">If set to <c>true</c> pass.</param>
	public static void HeroesSortAtk(int InCurrentParty, PopupType PopupType = TGSortPopup.PopupType.NA, bool pass = false)
	{
		// Attack sort with the same tiers and rarity-then-level tiebreak as HeroesSortHP.
		List<TGHeroes.TGHeroSlot>	sortList = TGHeroes.Instance.Heroes;
		sortList.Sort(	(TGHeroes.TGHeroSlot s1, TGHeroes.TGHeroSlot s2) =>
		                { 
			if (PopupType != TGSortPopup.PopupType.TGWndHeroPromoteSelect && PopupType != TGSortPopup.PopupType.TGWndHeroLimitExceedSelect && !pass) {
				bool isS1PartyList	= s1.IsPartyMember(InCurrentParty);
				bool isS2PartyList	= s2.IsPartyMember(InCurrentParty);
				
				if(isS1PartyList != isS2PartyList) {
					return isS2PartyList.CompareTo(isS1PartyList);
				}

				if(s1.New != s2.New) {
					return s2.New.CompareTo(s1.New);
				}
			}
			else if (!pass)
			{
				int overIndex_s1				= PromoteAndGetOverCheck(PopupType, s1);
				int overIndex_s2				= PromoteAndGetOverCheck(PopupType, s2);

				if(PromoteAndGetOverCheck(PopupType, s1) != PromoteAndGetOverCheck(PopupType, s2)) {
					return overIndex_s2.CompareTo(overIndex_s1);
				}
			}
			
			int atk_s1	= s1.CharacterInfo.ATK;
				int atk_s2	= s2.CharacterInfo.ATK;

			if(atk_s1 == atk_s2) {
				return CompareToEX(s1.CharacterInfo.Table.Rarity * 1000 + s1.CharacterInfo.Level, 
				                   s2.CharacterInfo.Table.Rarity * 1000 + s2.CharacterInfo.Level);
			}
			
			return CompareToEX(atk_s1, atk_s2);
		});
	}

	/// <summary>
	/// Heroeses the sort act.
	/// </summary>
	/// <param name="InCurrentParty">In current party.</param>
	/// <param name="PopupType">Popup type.</param>
	/// <param name="pass">If set to <c>true</c> pass.</param>
	public static void HeroesSortAct(int InCurrentParty, PopupType PopupType = TGSortPopup.PopupType.NA, bool pass = false)
	{
		// Same as HeroesSortAtk, keyed on CharacterInfo.ACT.
		List<TGHeroes.TGHeroSlot>	sortList = TGHeroes.Instance.Heroes;
		sortList.Sort(	(TGHeroes.TGHeroSlot s1, TGHeroes.TGHeroSlot s2) =>
		              	{ 
			if (PopupType != TGSortPopup.PopupType.TGWndHeroPromoteSelect && PopupType != TGSortPopup.PopupType.TGWndHeroLimitExceedSelect && !pass) {
				bool isS1PartyList	= s1.IsPartyMember(InCurrentParty);
				bool isS2PartyList	= s2.IsPartyMember(InCurrentParty);
				
				if(isS1PartyList != isS2PartyList) {
					return isS2PartyList.CompareTo(isS1PartyList);
				}

				if(s1.New != s2.New) {
					return s2.New.CompareTo(s1.New);
				}
			}
			else if (!pass)
			{
				int overIndex_s1				= PromoteAndGetOverCheck(PopupType, s1);
				int overIndex_s2				= PromoteAndGetOverCheck(PopupType, s2);

				if(PromoteAndGetOverCheck(PopupType, s1) != PromoteAndGetOverCheck(PopupType, s2)) {
					return overIndex_s2.CompareTo(overIndex_s1);
				}
			}
			
			int act_s1	= s1.CharacterInfo.ACT;
			int act_s2	= s2.CharacterInfo.ACT;
			
			if(act_s1 == act_s2) {
				return CompareToEX(s1.CharacterInfo.Table.Rarity * 1000 + s1.CharacterInfo.Level, 
				                   s2.CharacterInfo.Table.Rarity * 1000 + s2.CharacterInfo.Level);
			}
			
			return CompareToEX(act_s1, act_s2);
		});
	}

	/// <summary>
	/// Heroeses the sort def.
	/// </summary>
	/// <param name="InCurrentParty">In current party.</param>
	/// <param name="PopupType">Popup type.</param>
	/// <param name="pass">If set to <c>true</c> pass.</param>
	public static void HeroesSortDef(int InCurrentParty, PopupType PopupType = TGSortPopup.PopupType.NA, bool pass = false)
	{
		// Same as HeroesSortAtk, keyed on CharacterInfo.DEF.
		List<TGHeroes.TGHeroSlot>	sortList = TGHeroes.Instance.Heroes;
		sortList.Sort((TGHeroes.TGHeroSlot s1, TGHeroes.TGHeroSlot s2) =>
		              {
			if (PopupType != TGSortPopup.PopupType.TGWndHeroPromoteSelect && PopupType != TGSortPopup.PopupType.TGWndHeroLimitExceedSelect && !pass) {
				bool isS1PartyList	= s1.IsPartyMember(InCurrentParty);
				bool isS2PartyList	= s2.IsPartyMember(InCurrentParty);
	
				if(isS1PartyList != isS2PartyList) {
					return isS2PartyList.CompareTo(isS1PartyList);
				}

				if(s1.New != s2.New) {
					return s2.New.CompareTo(s1.New);
				}	
			}
			else if (!pass)
			{
				int overIndex_s1				= PromoteAndGetOverCheck(PopupType, s1);
				int overIndex_s2				= PromoteAndGetOverCheck(PopupType, s2);
				
				if(PromoteAndGetOverCheck(PopupType, s1) != PromoteAndGetOverCheck(PopupType, s2)) {
					return overIndex_s2.CompareTo(overIndex_s1);
				}
			}

			int def_s1	= s1.CharacterInfo.DEF;
			int def_s2	= s2.CharacterInfo.DEF;
			
			if(def_s1 == def_s2) {
				return CompareToEX(s1.CharacterInfo.Table.Rarity * 1000 + s1.CharacterInfo.Level, 
				                   s2.CharacterInfo.Table.Rarity * 1000 + s2.CharacterInfo.Level);
			}
			
			return CompareToEX(def_s1, def_s2);
		});
	}

	/// <summary>
	/// Heroeses the sort job.
	/// </summary>
	/// <param name="InCurrentParty">In current party.</param>
	/// <param name="PopupType">Popup type.</param>
	/// <param name="pass">If set to <c>true</c> pass.</param>
	public static void HeroesSortJob(int InCurrentParty, PopupType PopupType = TGSortPopup.PopupType.NA, bool pass = false)
	{
		// Job sort with the Biography branch, keyed on the job number from Table.Stats.
		List<TGHeroes.TGHeroSlot>	sortList = TGHeroes.Instance.Heroes;
		sortList.Sort(	(TGHeroes.TGHeroSlot s1, TGHeroes.TGHeroSlot s2) =>
		{ 
			if(PopupType == TGSortPopup.PopupType.TGWndBiography) {
				int result = BiographySort(s1, s2);
				if(result != 0) 
					return result;
			}
			else if (PopupType != TGSortPopup.PopupType.TGWndHeroPromoteSelect && PopupType != TGSortPopup.PopupType.TGWndHeroLimitExceedSelect && !pass) {
				bool isS1PartyList	= s1.IsPartyMember(InCurrentParty);
				bool isS2PartyList	= s2.IsPartyMember(InCurrentParty);
				
				if(isS1PartyList != isS2PartyList) {
					return isS2PartyList.CompareTo(isS1PartyList);
				}

				if(s1.New != s2.New) {
					return s2.New.CompareTo(s1.New);
				}	
			}
			else if (!pass)
			{
				int overIndex_s1				= PromoteAndGetOverCheck(PopupType, s1);
				int overIndex_s2				= PromoteAndGetOverCheck(PopupType, s2);
				
				if(PromoteAndGetOverCheck(PopupType, s1) != PromoteAndGetOverCheck(PopupType, s2)) {
					return overIndex_s2.CompareTo(overIndex_s1);
				}
			}
			
			// Job numbers are compared as integers, so heroes group by job in numeric order, with
			// rarity and then level ordering each group.
			int job_s1	= s1.CharacterInfo.Table.Stats.Job;
			int job_s2	= s2.CharacterInfo.Table.Stats.Job;
			
			if(job_s1 == job_s2) {
				return CompareToEX(s1.CharacterInfo.Table.Rarity * 1000 + s1.CharacterInfo.Level, 
				                   s2.CharacterInfo.Table.Rarity * 1000 + s2.CharacterInfo.Level);
			}
			
			return CompareToEX(job_s1, job_s2);
		});

	}

	/// <summary>
	/// Heroeses the sort rarity.
	/// </summary>
	/// <param name="InCurrentParty">In current party.</param>
	/// <param name="InIsCheckNew">If set to <c>true</c> in is check new.</param>
	/// <param name="PopupType">Popup type.</param>
	/// <param name="pass">If set to <c>true</c> pass.</param>
	public static void HeroesSortRarity(int InCurrentParty, bool InIsCheckNew = true, PopupType PopupType = TGSortPopup.PopupType.NA, bool pass = false)
	{
		// Rarity sort; the key packs rarity and level as rarity times 1000 plus level.
		List<TGHeroes.TGHeroSlot>	sortList = TGHeroes.Instance.Heroes;
		sortList.Sort(	(TGHeroes.TGHeroSlot s1, TGHeroes.TGHeroSlot s2) =>
		{ 
			if(PopupType == TGSortPopup.PopupType.TGWndBiography) {
				int result = BiographySort(s1, s2);
				if(result != 0) 
					return result;
			}
			else if (PopupType != TGSortPopup.PopupType.TGWndHeroPromoteSelect && PopupType != TGSortPopup.PopupType.TGWndHeroLimitExceedSelect && !pass) {
				bool isS1PartyList	= s1.IsPartyMember(InCurrentParty);
				bool isS2PartyList	= s2.IsPartyMember(InCurrentParty);
				
				if(isS1PartyList != isS2PartyList) {
					return isS2PartyList.CompareTo(isS1PartyList);
				}

				if(s1.New != s2.New) {
					return s2.New.CompareTo(s1.New);
				}	
			}
			else if (!pass)
			{
				int overIndex_s1				= PromoteAndGetOverCheck(PopupType, s1);
				int overIndex_s2				= PromoteAndGetOverCheck(PopupType, s2);
				
				if(PromoteAndGetOverCheck(PopupType, s1) != PromoteAndGetOverCheck(PopupType, s2)) {
					return overIndex_s2.CompareTo(overIndex_s1);
				}
			}
			
			// job_s1 and job_s2 hold the table rarity here.
			int job_s1				= s1.CharacterInfo.Table.Rarity;
			int job_s2				= s2.CharacterInfo.Table.Rarity;
			
			// Example: rarity 5 at level 12 gives 5012 and rarity 4 at level 60 gives 4060, so
			// rarity outranks level; equal keys fall back to SpawnID.
			if(job_s1 * 1000 + s1.CharacterInfo.Level == job_s2 * 1000 + s2.CharacterInfo.Level) {
				return CompareToEX(s1.SpawnID, s2.SpawnID);
			}
			
			return CompareToEX(job_s1 * 1000 + s1.CharacterInfo.Level, job_s2 * 1000 + s2.CharacterInfo.Level);
		});
	}

	/// <summary>
	/// Biographies the sort.
	/// </summary>
	/// <returns>The sort.</returns>
	/// <param name="lh">Lh.</param>
	/// <param name="rh">Rh.</param>
	private static int BiographySort(TGHeroes.TGHeroSlot lh, TGHeroes.TGHeroSlot rh)
	{
		// Returns 1 to place lh after rh. A hero whose biography quest is finished goes after one
		// whose quest is missing or unfinished; when that ties, a hero with an available biography
		// goes ahead of one without. A null BiographyQuest counts as neither finished nor
		// available, 0 means both heroes tie on these checks, and the result ignores the direction
		// setting.
		if(lh.BiographyQuest != null && lh.BiographyQuest.IsFinished()) {
			if((rh.BiographyQuest == null || !rh.BiographyQuest.IsFinished())) {
				return 1;
			}
		}
		
		if((lh.BiographyQuest == null || !lh.BiographyQuest.IsFinished())) {
			if(rh.BiographyQuest != null && rh.BiographyQuest.IsFinished()) {
				return -1;
			}
		}
		
		if((lh.BiographyQuest == null || !lh.HasAvailableBioography())) {
			if(rh.BiographyQuest != null && rh.HasAvailableBioography()) {
				return 1;
			}
		}
		
		if(lh.BiographyQuest != null && lh.HasAvailableBioography()) {
			if((rh.BiographyQuest == null || !rh.HasAvailableBioography())) {
				return -1;
			}
		}
		
		return 0;
	}
	
	/// <summary>
	/// Shared first tier for the user comparisons. Nulls go first: a null s1 returns -1 and a null
	/// s2 returns 1. Otherwise each side scores 100000 for EventCharacter plus 10000 for
	/// UsableBattle and the higher score goes first, but only while TGUIWndFriendMgr.Instance is
	/// null or its Root is inactive; when that Root is active, this tier returns 0 for every
	/// non-null pair.
	/// </summary>
	public static int CommonUserSort(TGUserData s1, TGUserData s2)
	{
		if(s1 == null) {
			return -1;
		}
		
		if(s2 == null) {
			return 1;
		}
		
		// Example: s2 with only UsableBattle scores 10000 and s1 with only EventCharacter scores
		// 100000; i0.CompareTo(i1) is -1, so s1 goes first.
		int i0 = ((true == s2.EventCharacter) ? 1 : 0) * 100000 + ((true == s2.UsableBattle) ? 1 : 0) * 10000;
		int i1 = ((true == s1.EventCharacter) ? 1 : 0) * 100000 + ((true == s1.UsableBattle) ? 1 : 0) * 10000;
		if(i1 != i0) {
			
			if( (null == TGUIWndFriendMgr.Instance) ||
			    (false == TGUIWndFriendMgr.Instance.Root.activeSelf) )
			{
				return i0.CompareTo(i1);
			}
		}
		
		return 0;
	}
	
	/// <summary>
	/// Level, then rarity for equal levels; both keys follow the direction.
	/// </summary>
	public static int UserDataSortHeroLevel(TGUserData s1, TGUserData s2)
	{
		int common = CommonUserSort(s1, s2);
		if(common != 0) {
			return common;
		}
		
		if(s1.CharacterInfo.Level == s2.CharacterInfo.Level) {
			return CompareToEX(s1.CharacterInfo.Table.Rarity, s2.CharacterInfo.Table.Rarity);
		}

		return CompareToEX(s1.CharacterInfo.Level, s2.CharacterInfo.Level);
	}

	/// <summary>
	/// Orders by MasterExp, which UserDataSort uses for the UserLevel choice, then rarity for ties.
	/// </summary>
	public static int UserDataSortUserLevel(TGUserData s1, TGUserData s2)
	{
		int common = CommonUserSort(s1, s2);
		if(common != 0) {
			return common;
		}
		
		if(s1.MasterExp == s2.MasterExp) {
			return CompareToEX(s1.CharacterInfo.Table.Rarity, s2.CharacterInfo.Table.Rarity);
		}
		
		return CompareToEX(s1.MasterExp, s2.MasterExp);
	}

	/// <summary>
	/// Compares the last update times with s2 first, so the newer entry goes first when the
	/// direction is ascending; the sign of DateTime.Compare is flipped by CheckUpAscending. Equal
	/// times fall back to hero level.
	/// </summary>
	public static int UserDataSortLatelyPlay(TGUserData s1, TGUserData s2)
	{
		int common = CommonUserSort(s1, s2);
		if(common != 0) {
			return common;
		}

		DateTime Temp1,Temp2;

		Temp1 = s2.LastUpdateTime;
		Temp2 = s1.LastUpdateTime;

		if(DateTime.Compare(Temp1,Temp2) != 0) {
			return DateTime.Compare(Temp1,Temp2) * CheckUpAscending();
		}
	
		return CompareToEX(s1.CharacterInfo.Level, s2.CharacterInfo.Level);
	}
	
	/// <summary>
	/// Groups by job, then orders by rarity within equal jobs.
	/// </summary>
	public static int UserDataSortHeroJob(TGUserData s1, TGUserData s2)
	{
		int common = CommonUserSort(s1, s2);
		if(common != 0) {
			return common;
		}
		
		if(s1.CharacterInfo.Table.Stats.Job == s2.CharacterInfo.Table.Stats.Job) {
			return CompareToEX(s1.CharacterInfo.Table.Rarity, s2.CharacterInfo.Table.Rarity);
		}
		
		return CompareToEX(s1.CharacterInfo.Table.Job, s2.CharacterInfo.Table.Job);
	}
	
	/// <summary>
	/// HP, then rarity for ties.
	/// </summary>
	public static int UserDataSortHeroHP(TGUserData s1, TGUserData s2)
	{
		int common = CommonUserSort(s1, s2);
		if(common != 0) {
			return common;
		}
		
		if(s1.CharacterInfo.HP == s2.CharacterInfo.HP) {
			return CompareToEX(s1.CharacterInfo.Table.Rarity, s2.CharacterInfo.Table.Rarity);
		}
		
		return CompareToEX(s1.CharacterInfo.HP, s2.CharacterInfo.HP);
	}
	
	/// <summary>
	/// Same shape as UserDataSortHeroHP, keyed on ATK.
	/// </summary>
	public static int UserDataSortHeroAtk(TGUserData s1, TGUserData s2)
	{
		int common = CommonUserSort(s1, s2);
		if(common != 0) {
			return common;
		}
		
		if(s1.CharacterInfo.ATK == s2.CharacterInfo.ATK) {
			return CompareToEX(s1.CharacterInfo.Table.Rarity, s2.CharacterInfo.Table.Rarity);
		}
		
		return CompareToEX(s1.CharacterInfo.ATK, s2.CharacterInfo.ATK);
	}
	
	/// <summary>
	/// Same shape as UserDataSortHeroHP, keyed on ACT.
	/// </summary>
	public static int UserDataSortHeroAct(TGUserData s1, TGUserData s2)
	{
		int common = CommonUserSort(s1, s2);
		if(common != 0) {
			return common;
		}
		
		if(s1.CharacterInfo.ACT == s2.CharacterInfo.ACT) {
			return CompareToEX(s1.CharacterInfo.Table.Rarity, s2.CharacterInfo.Table.Rarity);
		}
		
		return CompareToEX(s1.CharacterInfo.ACT, s2.CharacterInfo.ACT);
	}
	
	/// <summary>
	/// Same shape as UserDataSortHeroHP, keyed on DEF.
	/// </summary>
	public static int UserDataSortHeroDef(TGUserData s1, TGUserData s2)
	{
		int common = CommonUserSort(s1, s2);
		if(common != 0) {
			return common;
		}
		
		if(s1.CharacterInfo.DEF == s2.CharacterInfo.DEF) {
			return CompareToEX(s1.CharacterInfo.Table.Rarity, s2.CharacterInfo.Table.Rarity);
		}
		
		return CompareToEX(s1.CharacterInfo.DEF, s2.CharacterInfo.DEF);
	}
	
	/// <summary>
	/// Orders by the numeric value of the attribute enum, then rarity; UserDataSort has no case
	/// that selects it.
	/// </summary>
	public static int UserDataSortHeroAttr(TGUserData s1, TGUserData s2)
	{
		int common = CommonUserSort(s1, s2);
		if(common != 0) {
			return common;
		}
		
		if(s1.CharacterInfo.Attribute == s2.CharacterInfo.Attribute) {
			return CompareToEX(s1.CharacterInfo.Table.Rarity, s2.CharacterInfo.Table.Rarity);
		}
		
		return CompareToEX((int)s1.CharacterInfo.Attribute, (int)s2.CharacterInfo.Attribute);
	}
	
	/// <summary>
	/// Rarity first, then level, the reverse nesting of UserDataSortHeroLevel.
	/// </summary>
	public static int UserDataSortHeroRarity(TGUserData s1, TGUserData s2)
	{
		int default_comparison = CommonUserSort(s1, s2);
		if(default_comparison != 0) {
			return default_comparison;
		}
		
		if(s1.CharacterInfo.Table.Rarity == s2.CharacterInfo.Table.Rarity) {
			return CompareToEX(s1.CharacterInfo.Level, s2.CharacterInfo.Level);
		}
		return CompareToEX(s1.CharacterInfo.Table.Rarity, s2.CharacterInfo.Table.Rarity);
	}
	
	/// <summary>
	/// Ises the job filter. (TRUE : FILTER / FALSE : SHOW)
	/// </summary>
	/// <returns><c>true</c>, if job filter was ised, <c>false</c> otherwise.</returns>
	/// <param name="InJob">In job.</param>
	/// <param name="ePopupType">E popup type.</param>
	public static bool IsJobFilter(int InJob, TGSortPopup.PopupType ePopupType = TGSortPopup.PopupType.NA)
	{
		// Returns true when the hero's job should be hidden, which happens only when that job's
		// flag is false. Codes 10 to 60 are tied to the Knight, Warrior, Thief, Archer, Wizard and
		// Cleric flags in that order; any other code, and any popup type outside the hero and
		// friend groups, returns false and shows the hero.
		switch(ePopupType)
		{
		case PopupType.TGWndHeroSelect:
		case PopupType.TGWndHeroPromoteSelect:
		case PopupType.TGWndHeroLimitExceedSelect:
		case PopupType.TGWndBiography:
				if(TGSettings.Instance.FilterKnight == false && InJob == 10) {
					return true;
				}
				
				if(TGSettings.Instance.FilterWarrior == false && InJob == 20) {
					return true;
				}
				
				if(TGSettings.Instance.FilterThief == false && InJob == 30) {
					return true;
				}
				
				if(TGSettings.Instance.FilterArcher == false && InJob == 40) {
					return true;
				}
				
				if(TGSettings.Instance.FilterWizard == false && InJob == 50) {
					return true;
				}
				
				if(TGSettings.Instance.FilterCleric == false && InJob == 60) {
					return true;
				}
				break;
		// Friend windows test their own flag set with the same codes.
		case PopupType.TGWndFriendSelect:
		case PopupType.TGWndFriend:
		case PopupType.TGWndBattleSupport:
				if(TGSettings.Instance.FilterKnightFriend == false && InJob == 10) {
					return true;
				}
				
				if(TGSettings.Instance.FilterWarriorFriend == false && InJob == 20) {
					return true;
				}
				
				if(TGSettings.Instance.FilterThiefFriend == false && InJob == 30) {
					return true;
				}
				
				if(TGSettings.Instance.FilterArcherFriend == false && InJob == 40) {
					return true;
				}
				
				if(TGSettings.Instance.FilterWizardFriend == false && InJob == 50) {
					return true;
				}
				
				if(TGSettings.Instance.FilterClericFriend == false && InJob == 60) {
					return true;
				}
				break;
		}
		
		return false;
	}

	/// <summary>
	/// Ises the attribute filter. (TRUE : FILTER / FALSE : SHOW)
	/// </summary>
	/// <returns><c>true</c>, if attribute filter was ised, <c>false</c> otherwise.</returns>
	/// <param name="InAttr">In attr.</param>
	/// <param name="ePopupType">E popup type.</param>
	public static bool IsAttributeFilter(TGEnums.AttrTypes InAttr, TGSortPopup.PopupType ePopupType = TGSortPopup.PopupType.NA)
	{
		// Same scheme for attributes: a false flag hides heroes of that attribute, while
		// attributes without a flag and other popup types are shown.
		switch(ePopupType)
		{
		case PopupType.TGWndHeroSelect:
		case PopupType.TGWndHeroPromoteSelect:
		case PopupType.TGWndHeroLimitExceedSelect:
		case PopupType.TGWndBiography:
				if(TGSettings.Instance.FilterFire == false && InAttr == TGEnums.AttrTypes.Fire) {
					return true;
				}
				
				if(TGSettings.Instance.FilterAqua == false && InAttr == TGEnums.AttrTypes.Aqua) {
					return true;
				}
				
				if(TGSettings.Instance.FilterEarth == false && InAttr == TGEnums.AttrTypes.Earth) {
					return true;
				}
				
				if(TGSettings.Instance.FilterLight == false && InAttr == TGEnums.AttrTypes.Light) {
					return true;
				}
				
				if(TGSettings.Instance.FilterDark == false && InAttr == TGEnums.AttrTypes.Dark) {
					return true;
				}
				break;
		case PopupType.TGWndFriendSelect:
		case PopupType.TGWndFriend:
		case PopupType.TGWndBattleSupport:
				if(TGSettings.Instance.FilterFireFriend == false && InAttr == TGEnums.AttrTypes.Fire) {
					return true;
				}
				
				if(TGSettings.Instance.FilterAquaFriend == false && InAttr == TGEnums.AttrTypes.Aqua) {
					return true;
				}
				
				if(TGSettings.Instance.FilterEarthFriend == false && InAttr == TGEnums.AttrTypes.Earth) {
					return true;
				}
				
				if(TGSettings.Instance.FilterLightFriend == false && InAttr == TGEnums.AttrTypes.Light) {
					return true;
				}
				
				if(TGSettings.Instance.FilterDarkFriend == false && InAttr == TGEnums.AttrTypes.Dark) {
					return true;
				}
				break;
		}
		
		return false;
	}

	/// <summary>
	/// Ises the equip filter. (TRUE : FILTER / FALSE : SHOW)
	/// </summary>
	/// <returns><c>true</c>, if equip filter was ised, <c>false</c> otherwise.</returns>
	/// <param name="InPart">In part.</param>
	/// <param name="TempPart">Temp part.</param>
	public static bool IsEquipFilter(TGEnums.EquipItemPartTypes InPart, TGEnums.EquipItemPartTypes TempPart = TGEnums.EquipItemPartTypes.NA)
	{
		// A TempPart other than NA first overwrites the three shared part flags in TGSettings,
		// enabling only its part, or all three for All; these writes persist for later calls and
		// for the popup. Example: TempPart Armor sets weapon false, armor true and pendant false,
		// so a Weapon item then returns true and is hidden.
		if(TempPart != TGEnums.EquipItemPartTypes.NA) {
			TGSettings.Instance.FilterWeapon	= ((TempPart == TGEnums.EquipItemPartTypes.Weapon) || (TempPart == TGEnums.EquipItemPartTypes.All)) ? true : false;
			TGSettings.Instance.FilterArmor		= ((TempPart == TGEnums.EquipItemPartTypes.Armor) || (TempPart == TGEnums.EquipItemPartTypes.All)) ? true : false;
			// Ring counts as a pendant, both when setting the flag here and when testing below.
			TGSettings.Instance.FilterPendant	= ((TempPart == TGEnums.EquipItemPartTypes.Pendant) || (TempPart == TGEnums.EquipItemPartTypes.Ring) || (TempPart == TGEnums.EquipItemPartTypes.All)) ? true : false;
		}

		if(TGSettings.Instance.FilterWeapon == false && InPart == TGEnums.EquipItemPartTypes.Weapon) {
			return true;
		}
		
		if(TGSettings.Instance.FilterArmor == false && InPart == TGEnums.EquipItemPartTypes.Armor) {
			return true;
		}
		
		if(TGSettings.Instance.FilterPendant == false && InPart == TGEnums.EquipItemPartTypes.Pendant) {
			return true;
		}

		// Rings are hidden by the pendant flag too; parts other than the four named ones always
		// return false.
		if(TGSettings.Instance.FilterPendant == false && InPart == TGEnums.EquipItemPartTypes.Ring) {
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Plain CompareTo scaled by the direction: 1 keeps the natural order, -1 reverses it.
	/// </summary>
	public static int CompareToEX(int a , int b)
	{
		return a.CompareTo(b) * CheckUpAscending();
	}

	/// <summary>
	/// Long overload; C# picks it when either argument is a long.
	/// </summary>
	public static int CompareToEX(long a , long b)
	{
		return a.CompareTo(b) * CheckUpAscending();
	}
	
	/// <summary>
	/// Promotes the and get over check.
	/// </summary>
	/// <returns>The and get over check.</returns>
	/// <param name="type">Type.</param>
	/// <param name="Slot">Slot.</param>
	private static int PromoteAndGetOverCheck(PopupType type, TGHeroes.TGHeroSlot Slot)
	{
		// Scores a hero 10000 when it is ready for the popup's upgrade and 0 otherwise, and 0 for
		// any other popup type. For promotion the hero must be promotable, at or above its table
		// MaxLv, and hold every required item.
		if(type == PopupType.TGWndHeroPromoteSelect) {
			if(Slot.CharacterInfo.Table.Promoting.isPromotable) {

				int priorityIndex				= 0;

				if(Slot.CharacterInfo.Level >= Slot.CharacterInfo.Table.MaxLv) {
					// The bonus is added only when the loop reaches the last index with every item
					// held; the first missing item breaks out and leaves 0. An empty ReqItems list
					// never enters the loop and scores 0.
					for(int i=0; i<Slot.CharacterInfo.Table.Promoting.ReqItems.Items.Count; i++) {
						if(TGBagage.Instance.HasItem(Slot.CharacterInfo.Table.Promoting.ReqItems.Items[i].Value,
						                             	Slot.CharacterInfo.Table.Promoting.ReqItems.Items[i].Count) == true) {
							if(i == Slot.CharacterInfo.Table.Promoting.ReqItems.Items.Count - 1) {
								priorityIndex += 10000;
							}						
						}
						else
						{
							break;
						}
					}
				}

				return priorityIndex;
			}
			else
			{
				return 0;
			}
		}

		else if(type == PopupType.TGWndHeroLimitExceedSelect) {

			// For limit exceed, a hero whose Upgrade equals the configured MaxCount scores 0.
			if(Slot.CharacterInfo.Upgrade != TGEconomyconstsTable.Instance.MainConsts.CharGetOver.MaxCount) {

				TGCharsTable.Character table = Slot.CharacterInfo.Table;
				// Example: Rarity 4 with Index 123 gives 4 - 3 + 1 = 2, so the checks read
				// Raritys[1] against Resource.Equal and then Raritys[0] against Resource.Under.
				int rarity = table.Rarity - (table.Index % 10) + 1;
				
				// Either resource check alone is enough for the 10000 score.
				if(TGBagage.Instance.GetItemCount(TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Reduction.Raritys[rarity - 1]) >= TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Resource.Equal) {
					return 10000 ;
				}
				else if(TGBagage.Instance.GetItemCount(TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Reduction.Raritys[rarity - 2]) >= TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Resource.Under) {
					return 10000;
				}
				else
				{
					return 0;
				}
			}
			else
			{
				return 0;
			}
		}
		return 0;
	}
	
	/// <summary>
	/// True while the item's Upgrade count is below the configured MaxCount.
	/// </summary>
	private static bool EquipGetOverConuntCheck(TGEquipments.TGEquipmentData Equip)
	{
		if(TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.MaxCount - Equip.Upgrade > 0) {
			return true;
		}
		else
		{
			return false;
		}
	}
	
	/// <summary>
	/// True when the bag holds the count of the item that the item table lists for this upgrade.
	/// </summary>
	private static bool EquipGetOverNeedItemCheck(TGEquipments.TGEquipmentData Equip)
	{
		if(TGBagage.Instance.HasItem(Equip.ItemTable.Upgrade.ReqItems.Value, Equip.ItemTable.Upgrade.ReqItems.Count) == true) {
			return true;
		}
		else 
		{
			return false;
		}
	}
	
	/// <summary>
	/// Comparer Level
	/// </summary>
	public class SortLevel : IComparer<TGEquipments.TGEquipmentData>
	{
		/// <summary>
		/// Orders equipment by level, then rarity. The two readiness tiers run only when
		/// TGWndEquipLimitExceedSelect.Instance exists and its Root is active: items that can still
		/// be upgraded go first, then items whose required upgrade item is held. These tiers ignore
		/// the direction setting.
		/// </summary>
		public int Compare(TGEquipments.TGEquipmentData x, TGEquipments.TGEquipmentData y)
		{
			//용병 한계돌파 장비 선택일때만 조건 체크
			if( !((null != TGWndEquipLimitExceedSelect.Instance && (false == TGWndEquipLimitExceedSelect.Instance.Root.activeSelf)) ||
			    (null == TGWndEquipLimitExceedSelect.Instance)) ){
				bool is_x = EquipGetOverConuntCheck(x);
				bool is_y = EquipGetOverConuntCheck(y);
				if(is_x != is_y) {
					return is_y.CompareTo(is_x);
				}
				
				bool is_xx = EquipGetOverNeedItemCheck(x);
				bool is_yy = EquipGetOverNeedItemCheck(y);
				if(is_xx != is_yy) {
					return is_yy.CompareTo(is_xx);
				}
			}
			
			if(x.Level == y.Level) {
				return CompareToEX(x.ItemTable.Rarity, y.ItemTable.Rarity);
			}
			
			return CompareToEX(x.Level, y.Level);
		}
	}
	
	/// <summary>
	/// Comparer Rarity 
	/// </summary>
	public class SortRarity : IComparer<TGEquipments.TGEquipmentData>
	{
		/// <summary>
		/// Rarity first, then level, behind the same limit-exceed tiers as SortLevel.
		/// </summary>
		public int Compare(TGEquipments.TGEquipmentData x, TGEquipments.TGEquipmentData y)
		{
			//용병 한계돌파 장비 선택일때만 조건 체크
			if( !((null != TGWndEquipLimitExceedSelect.Instance && (false == TGWndEquipLimitExceedSelect.Instance.Root.activeSelf)) ||
			    (null == TGWndEquipLimitExceedSelect.Instance)) ){
				bool is_x = EquipGetOverConuntCheck(x);
				bool is_y = EquipGetOverConuntCheck(y);
				
				if(is_x != is_y) {
					return is_y.CompareTo(is_x);
				}
				
				bool is_xx = EquipGetOverNeedItemCheck(x);
				bool is_yy = EquipGetOverNeedItemCheck(y);
				
				if(is_xx != is_yy) {
					return is_yy.CompareTo(is_xx);
				}
			}
			
			if(x.ItemTable.Rarity == y.ItemTable.Rarity) {
				return CompareToEX(x.Level, y.Level);
			}
			
			return CompareToEX(x.ItemTable.Rarity, y.ItemTable.Rarity);
		}
	}

	/// <summary>
	/// Comparer Wear - Not Work.
	/// </summary>
	public class SortWear : IComparer<TGEquipments.TGEquipmentData>
	{
		/// <summary>
		/// Puts items with a nonzero Owner ahead of items with Owner 0 and treats all other pairs
		/// as equal; it ignores the direction setting.
		/// </summary>
		public int Compare(TGEquipments.TGEquipmentData x, TGEquipments.TGEquipmentData y)
		{
			if(x.Owner == 0 && y.Owner != 0) {
				return 1;
			}
			else if(x.Owner != 0 && y.Owner == 0)
			{
				return -1;
			}
			else
			{
				return 0;
			}
		}
	}
	
	/// <summary>
	/// Comparer HP
	/// </summary>
	public class SortHP : IComparer<TGEquipments.TGEquipmentData>
	{
		/// <summary>
		/// Compares the HP total from GetTotal with 0 as its second argument, then rarity for ties,
		/// behind the same limit-exceed tiers as SortLevel.
		/// </summary>
		public int Compare(TGEquipments.TGEquipmentData x, TGEquipments.TGEquipmentData y)
		{
			//용병 한계돌파 장비 선택일때만 조건 체크
			if( !((null != TGWndEquipLimitExceedSelect.Instance && (false == TGWndEquipLimitExceedSelect.Instance.Root.activeSelf)) ||
			    (null == TGWndEquipLimitExceedSelect.Instance)) ){
				bool is_x = EquipGetOverConuntCheck(x);
				bool is_y = EquipGetOverConuntCheck(y);
				if(is_x != is_y) {
					return is_y.CompareTo(is_x);
				}
				
				bool is_xx = EquipGetOverNeedItemCheck(x);
				bool is_yy = EquipGetOverNeedItemCheck(y);
				if(is_xx != is_yy) {
					return is_yy.CompareTo(is_xx);
				}
			}			

			if(x.GetTotal(TGEnums.StatTypes.HP, 0) == y.GetTotal(TGEnums.StatTypes.HP, 0)) {
				return CompareToEX(x.ItemTable.Rarity, y.ItemTable.Rarity);
			}
			
			return CompareToEX(x.GetTotal(TGEnums.StatTypes.HP, 0), y.GetTotal(TGEnums.StatTypes.HP, 0));
		}
	}
	
	/// <summary>
	/// Comparer ATK
	/// </summary>
	public class SortATK : IComparer<TGEquipments.TGEquipmentData>
	{
		/// <summary>
		/// Same as SortHP for the ATK total.
		/// </summary>
		public int Compare(TGEquipments.TGEquipmentData x, TGEquipments.TGEquipmentData y)
		{
			//용병 한계돌파 장비 선택일때만 조건 체크
			if( !((null != TGWndEquipLimitExceedSelect.Instance && (false == TGWndEquipLimitExceedSelect.Instance.Root.activeSelf)) ||
			    (null == TGWndEquipLimitExceedSelect.Instance)) ){
				bool is_x = EquipGetOverConuntCheck(x);
				bool is_y = EquipGetOverConuntCheck(y);
				if(is_x != is_y) {
					return is_y.CompareTo(is_x);
				}
				
				bool is_xx = EquipGetOverNeedItemCheck(x);
				bool is_yy = EquipGetOverNeedItemCheck(y);
				if(is_xx != is_yy) {
					return is_yy.CompareTo(is_xx);
				}
			}

			if(x.GetTotal(TGEnums.StatTypes.ATK, 0) == y.GetTotal(TGEnums.StatTypes.ATK, 0)) {
				return CompareToEX(x.ItemTable.Rarity, y.ItemTable.Rarity);
			}
			
			return CompareToEX(x.GetTotal(TGEnums.StatTypes.ATK, 0), y.GetTotal(TGEnums.StatTypes.ATK, 0));
		}
	}
	
	/// <summary>
	/// Comparer DEF
	/// </summary>
	public class SortDEF : IComparer<TGEquipments.TGEquipmentData>
	{
		/// <summary>
		/// Same as SortHP for the DEF total.
		/// </summary>
		public int Compare(TGEquipments.TGEquipmentData x, TGEquipments.TGEquipmentData y)
		{
			//용병 한계돌파 장비 선택일때만 조건 체크
			if( !((null != TGWndEquipLimitExceedSelect.Instance && (false == TGWndEquipLimitExceedSelect.Instance.Root.activeSelf)) ||
			    (null == TGWndEquipLimitExceedSelect.Instance)) ){
				bool is_x = EquipGetOverConuntCheck(x);
				bool is_y = EquipGetOverConuntCheck(y);
				if(is_x != is_y) {
					return is_y.CompareTo(is_x);
				}
				
				bool is_xx = EquipGetOverNeedItemCheck(x);
				bool is_yy = EquipGetOverNeedItemCheck(y);
				if(is_xx != is_yy) {
					return is_yy.CompareTo(is_xx);
				}
			}
			if(x.GetTotal(TGEnums.StatTypes.DEF, 0) == y.GetTotal(TGEnums.StatTypes.DEF, 0)) {
				return CompareToEX(x.ItemTable.Rarity, y.ItemTable.Rarity);
			}
			
			return CompareToEX(x.GetTotal(TGEnums.StatTypes.DEF, 0), y.GetTotal(TGEnums.StatTypes.DEF, 0));
		}
	}
	
	/// <summary>
	/// Comparer ACT
	/// </summary>
	public class SortACT : IComparer<TGEquipments.TGEquipmentData>
	{
		/// <summary>
		/// Same as SortHP for the ACT total.
		/// </summary>
		public int Compare(TGEquipments.TGEquipmentData x, TGEquipments.TGEquipmentData y)
		{
			//용병 한계돌파 장비 선택일때만 조건 체크
			if( !((null != TGWndEquipLimitExceedSelect.Instance && (false == TGWndEquipLimitExceedSelect.Instance.Root.activeSelf)) ||
			    (null == TGWndEquipLimitExceedSelect.Instance)) ){
				bool is_x = EquipGetOverConuntCheck(x);
				bool is_y = EquipGetOverConuntCheck(y);
				if(is_x != is_y) {
					return is_y.CompareTo(is_x);
				}
				
				bool is_xx = EquipGetOverNeedItemCheck(x);
				bool is_yy = EquipGetOverNeedItemCheck(y);
				if(is_xx != is_yy) {
					return is_yy.CompareTo(is_xx);
				}
			}
			
			if(x.GetTotal(TGEnums.StatTypes.ACT, 0) == y.GetTotal(TGEnums.StatTypes.ACT, 0)) {
				return CompareToEX(x.ItemTable.Rarity, y.ItemTable.Rarity);
			}
			
			return CompareToEX(x.GetTotal(TGEnums.StatTypes.ACT, 0), y.GetTotal(TGEnums.StatTypes.ACT, 0));
		}
	}
}
