/*
 * Keeps the player's item inventory as a shared list of TGEquipmentData records, built from JSON
 * strings and kept in step by item ID. Each record copies the item's rolled values (base variance,
 * added values, option slots) and looks up its static item-table row, from which level, level cap,
 * experience bounds and stat totals are derived. The component is reached through a lazily found
 * singleton. SetBagage rebuilds the list from scratch, AddItem and AddItems insert unseen items at
 * the front and mark them new, and the Update methods overwrite matching records in place.
 * Counting, sorting and filtering all read that same list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using static TGEnums;
using RalnoNor;

public class TGEquipments : MonoBehaviour
{
	public class TGEquipmentData
	{
		public const int MaxBase = 2;
		public const int MaxOption = 7;
		/// <summary>
		/// Scales BaseVariable inside GetBase: with Base 200 and BaseVariable 0.5 the stat is 200 +
		/// (int)(200 * 0.5 * 0.1) = 210.
		/// </summary>
		public const float MaxVariable = 0.1f;

		public long ItemID;
		public int ItemIndex;
		public long Owner;
		public bool IsNew;
		public int Exp;
		public int PrevExp;
		public int Upgrade;
		public TGItemsTable.Item ItemTable;
		/// <summary>
		/// Index i of BaseVariable and AddValue pairs with the i-th entry of
		/// ItemTable.Effects.Statss in GetBase and GetAdd.
		/// </summary>
		public float[] BaseVariable = new float[MaxBase];
		public int[] AddValue = new int[MaxBase];
		/// <summary>
		/// Options holds stat type ids and OptValues the matching amounts, slot by slot; unused
		/// slots stay 0.
		/// </summary>
		public int[] Options = new int[MaxOption];
		public int[] OptValues = new int[MaxOption];

		/// <summary>
		/// Goes through Update, which moves the still-zero Exp into PrevExp, so a copy starts with
		/// PrevExp 0; IsNew is not copied and stays false.
		/// </summary>
		public TGEquipmentData(TGEquipmentData InData)
		{
			Update(InData);
		}

		/// <summary>
		/// Builds a record with ItemID and Owner 0 and IsNew false, taking only the rolled values
		/// from the ItemInfo.
		/// </summary>
		public TGEquipmentData(ItemInfo itemInfo){
			ItemID = 0;
			ItemIndex = itemInfo.itemindex;
			Owner = 0;
			Exp = itemInfo.exp;
			PrevExp = Exp;
			Upgrade = itemInfo.upgrade;
			BaseVariable[0] = itemInfo.base0;
			BaseVariable[1] = itemInfo.base1;
			AddValue[0] = itemInfo.add_value0;
			AddValue[1] = itemInfo.add_value1;
			Options[0] = itemInfo.option0;
			Options[1] = itemInfo.option1;
			Options[2] = itemInfo.option2;
			Options[3] = itemInfo.option3;
			Options[4] = itemInfo.option4;
			Options[5] = itemInfo.option5;
			Options[6] = itemInfo.option6;
			OptValues[0] = itemInfo.opt_value0;
			OptValues[1] = itemInfo.opt_value1;
			OptValues[2] = itemInfo.opt_value2;
			OptValues[3] = itemInfo.opt_value3;
			OptValues[4] = itemInfo.opt_value4;
			OptValues[5] = itemInfo.opt_value5;
			OptValues[6] = itemInfo.opt_value6;

			ItemTable = TGItemsTable.Instance.GetItem(ItemIndex);
		}

		/// <summary>
		/// List.CopyTo fills the arrays from index 0, so shorter lists leave the trailing slots at
		/// 0, and a list longer than MaxOption throws.
		/// </summary>
		public TGEquipmentData(long InItemID, int InItemIndex, long InOwner, int InExp, int InUpgrade, float InBase0,
			int InAddValue0, float InBase1, int InAddValue1, List<int> InOptions, List<int> InOptValues, bool InNew)
		{
			ItemID = InItemID;
			ItemIndex = InItemIndex;
			Owner = InOwner;
			Exp = InExp;
			PrevExp = Exp;
			Upgrade = InUpgrade;
			BaseVariable[0] = InBase0;
			BaseVariable[1] = InBase1;
			AddValue[0] = InAddValue0;
			AddValue[1] = InAddValue1;
			InOptions.CopyTo(Options);
			InOptValues.CopyTo(OptValues);
			IsNew = InNew;

			ItemTable = TGItemsTable.Instance.GetItem(InItemIndex);
		}

		/// <summary>
		/// Returns the Lvl of the last entry in the rarity's experience table, without the
		/// per-upgrade raise that the MaxLevel property adds.
		/// </summary>
		public static int GetMaxLevel(int itemIndex){
			TGItemexpsTable.ItemExpTable ExpTable = TGItemexpsTable.Instance.GetItemExpTable(TGItemsTable.Instance.GetItem(itemIndex).Rarity);
			return ExpTable.Lvs[ExpTable.Lvs.Count - 1].Lvl;
		}

		/// <summary>
		/// Linear search over the rarity's levels; returns null when no entry has that level.
		/// </summary>
		public static TGItemexpsTable.ItemExpTable.sLv GetLevelData(TGItemsTable.Item itemTable, int InLevel){
			TGItemexpsTable.ItemExpTable ExpTable = TGItemexpsTable.Instance.GetItemExpTable(itemTable.Rarity);
			for(int i=0; i < ExpTable.Lvs.Count; i++){
				if(ExpTable.Lvs[i].Lvl == InLevel){
					return ExpTable.Lvs[i];
				}
			}
			return null;
		}

		/// <summary>
		/// PrevExp takes the current Exp before it is overwritten, so after a server refresh Exp
		/// minus PrevExp is the gain. IsNew is left untouched, so the viewed state survives
		/// updates.
		/// </summary>
		public void Update(TGEquipmentData InItemData)
		{
			ItemID = InItemData.ItemID;
			ItemIndex = InItemData.ItemIndex;
			Owner = InItemData.Owner;
			PrevExp = Exp;
			Exp = InItemData.Exp;
			Upgrade = InItemData.Upgrade;
			BaseVariable[0] = InItemData.BaseVariable[0];
			BaseVariable[1] = InItemData.BaseVariable[1];
			AddValue[0] = InItemData.AddValue[0];
			AddValue[1] = InItemData.AddValue[1];
			InItemData.Options.CopyTo(Options, 0);
			InItemData.OptValues.CopyTo(OptValues, 0);
			ItemTable = TGItemsTable.Instance.GetItem(InItemData.ItemIndex);
		}

		/// <summary>
		/// Non-equipment items always report level 0; otherwise the level is derived from Exp by
		/// TGUtil.
		/// </summary>
		public int Level {
			get {
				if(ItemTable.Type != ItemTypes.Equipment){
					return 0;
				}
				return TGUtil.GetItemLevelFromExp(ItemTable, Exp);

			}
		}

		public string LevelString {
			get {
				return TGUtil.GetItemLevelString(ItemTable, Exp, MaxLevel);
			}
		}

		/// <summary>
		/// Each upgrade raises the cap by 5: a table MaxLv of 20 with Upgrade 2 gives 30.
		/// </summary>
		public int MaxLevel {
			get {
                if(ItemTable.Type != ItemTypes.Equipment){
                    return 0;
                }
                return Upgrade * 5 + ItemTable.MaxLv;
			}
		}

		public int ExpMin {
			get {
				if(ItemTable.Type != ItemTypes.Equipment){
					return 0;
				}
				TGItemexpsTable.ItemExpTable ExpTable = TGItemexpsTable.Instance.GetItemExpTable(ItemTable.Rarity);
				// Indexes Lvs by Level - 1, so the table needs one entry per level starting at
				// level 1; level 1 reads entry 0.
				return ExpTable.Lvs[Level - 1].ExpMin;
			}
		}

		public int ExpMax {
			get {
				if(ItemTable.Type != ItemTypes.Equipment){
					return 0;
				}
				TGItemexpsTable.ItemExpTable ExpTable = TGItemexpsTable.Instance.GetItemExpTable(ItemTable.Rarity);
				return ExpTable.Lvs[Level - 1].ExpMax;
			}
		}

		/// <summary>
		/// True once Level reaches MaxLevel; for non-equipment both are 0, so it returns true.
		/// </summary>
		public bool IsMaxExp()
		{
			if(Level < MaxLevel)
				return false;
			return true;
		}

		/// <summary>
		/// Sums every option slot whose stat id matches InType, but slot i only counts from level
		/// (i + 1) * 5: slot 0 at level 5, slot 6 at level 35. Because later slots need higher
		/// levels, the break at the first locked match also skips all later ones. The four listed
		/// stat types are stored at 100 times scale and are rounded up here, so 250 becomes 3.
		/// </summary>
		public int GetOption(StatTypes InType)
		{
            int OptStepLv = 5;
			int Value = 0;
			for(int i = 0; i < MaxOption && i < OptValues.Length; ++i){
				if(Options[i] == (int)InType){
					
					if(Level < (i+1) * OptStepLv)break;
					Value += OptValues[i];
				}
			}
			if(InType == StatTypes.DAA || InType == StatTypes.DAR || InType == StatTypes.CRIT || InType == StatTypes.CRITBonus){
				return Mathf.CeilToInt(Value/100f);
			}

			return Value;
		}

		/// <summary>
		/// Assigns rather than adds, so if two effects share the stat id the later one wins. Scaled
		/// stats are divided with truncation, so 250 becomes 2, unlike the rounding up in
		/// GetOption.
		/// </summary>
		public int GetBase(StatTypes InType)
		{
			int Value = 0;
			for(int i = 0; i < ItemTable.Effects.Statss.Count && i < BaseVariable.Length; ++i)
			{
				if(ItemTable.Effects.Statss[i].IDX == (int)InType)
				{
					Value = ItemTable.Effects.Statss[i].Base + (int)(ItemTable.Effects.Statss[i].Base * BaseVariable[i] * MaxVariable);
				}
			}

			if(InType == StatTypes.DAA || InType == StatTypes.DAR || InType == StatTypes.CRIT || InType == StatTypes.CRITBonus){
				return Value/100;
			}

			return Value;
		}

		/// <summary>
		/// Reads the added value paired with the matching effect index; the last match wins, and
		/// scaled stats are truncated as in GetBase.
		/// </summary>
		public int GetAdd(StatTypes InType)
		{
			int Value = 0;
			for(int i = 0; i < ItemTable.Effects.Statss.Count && i < AddValue.Length; ++i)
			{
				if(ItemTable.Effects.Statss[i].IDX == (int)InType)
				{
					Value = AddValue[i];
				}
			}
			
			if(InType == StatTypes.DAA || InType == StatTypes.DAR || InType == StatTypes.CRIT || InType == StatTypes.CRITBonus){
				return Value/100;
			}
			
			return Value;
		}

		/// <summary>
		/// Adds the three parts, each already scaled down by its own getter.
		/// </summary>
		public int GetTotal(StatTypes InType, int BaseStat = 0)
		{
			return GetBase(InType) + GetAdd(InType) + GetOption(InType);
		}
	}

	public enum SortType
	{
		Get,
		Level,
		Name,
		Rarity,
		HP,
		Atk,
		Def,
		Act,
		Penen,
		End,
	}

	#region Singletone
	private static TGEquipments s_Instance;
	
	/// <summary>
	/// On first access, finds the first active TGEquipments in the scene and runs Init once. If
	/// none exists, it returns null and searches again on the next access.
	/// </summary>
	public static TGEquipments Instance {
		get {
			if (s_Instance == null) {
				s_Instance = FindObjectOfType(typeof(TGEquipments)) as TGEquipments;
				if (s_Instance)
				{
					s_Instance.Init();
				}
			}
			return s_Instance;
		}
	}

	void Awake(){
	}
	
	void Init()
	{

	}

	/// <summary>
	/// Clears only the item list; the new-item, filter and sort fields keep their values.
	/// </summary>
	public void Reset()
	{
		ItemDatas.Clear();
	}

	#endregion

	[HideInInspector]
	public List<TGEquipmentData> ItemDatas = new List<TGEquipmentData>();
	
	/// <summary>
	/// Set by AddItem whenever an unseen item is inserted.
	/// </summary>
	[NonSerialized]
	[HideInInspector]
		public bool HasNewItem = false;
	
	[NonSerialized]
	[HideInInspector]
		public bool HasNewCompItem = false;

	/// <summary>
	/// A true filter flag means items of that part are shown; IsFiltered hides a part only when its
	/// flag is false.
	/// </summary>
	[NonSerialized]
	[HideInInspector]
		public bool FilterWeapon = true;
	
	[NonSerialized]
	[HideInInspector]
		public bool FilterArmor = true;
	
	[NonSerialized]
	[HideInInspector]
		public bool FilterPendant = true;
	
	[NonSerialized]
	[HideInInspector]
		public bool FilterRing = true;
	
	[NonSerialized]
	[HideInInspector]
		public SortType CurrentSortType = SortType.Rarity;
	
	/// <summary>
	/// Counts equipment of one part whose Owner is 0, i.e. not held by a hero, since Owner is the
	/// hero id used by RemoveItem.
	/// </summary>
	public int GetEquipItemCount(EquipItemPartTypes InParts){
		int Count = 0;

		for(int i = 0; i < ItemDatas.Count; i++)
		{
			if(ItemDatas[i].ItemTable.Type != ItemTypes.Equipment)
				continue;

			if(ItemDatas[i].ItemTable.EquipPart != InParts)
				continue;

			if(ItemDatas[i].Owner != 0)
				continue;

			Count++;
		}
		return Count;
	}

	public int GetItemCountByType(ItemTypes InItemType){
		int Count = 0;
		
		for(int i = 0; i < ItemDatas.Count; i++)
		{
			if(ItemDatas[i].ItemTable.Type != InItemType)
				continue;
			
			if(ItemDatas[i].Owner != 0)
				continue;

			Count++;
		}
		return Count;
	}

	/// <summary>
	/// Option keys are read in order 0 to 6, and an absent key is skipped rather than filled, so
	/// later entries move down a slot. The base values go through ToString and float.Parse so that
	/// a JSON number stored as either int or double is accepted.
	/// </summary>
	public TGEquipmentData CreateItemData(JsonData InJsonData)
	{
		List<int> Options = new List<int>();
		for(int i = 0; i < TGEquipmentData.MaxOption; ++i){
			if(InJsonData.HasValue("option" + i)){
				Options.Add((int)InJsonData["option" + i]);
			}
		}

		List<int> OptValue = new List<int>();
		for(int i = 0; i < TGEquipmentData.MaxOption; ++i){
			if(InJsonData.HasValue("opt_value" + i)){
				OptValue.Add((int)InJsonData["opt_value" + i]);
			}
		}

		TGEquipmentData Slot = new TGEquipmentData((long)InJsonData["item_id"],
			(int)InJsonData["itemindex"],
			(long)InJsonData["owner"],
			(int)InJsonData["exp"],
			(int)InJsonData["upgrade"],
			float.Parse(InJsonData["base0"].ToString()),
			(int)InJsonData["add_value0"],
			float.Parse(InJsonData["base1"].ToString()),
			(int)InJsonData["add_value1"],
			Options,
			OptValue,
			false);

		return Slot;
	}

	/// <summary>
	/// Expects a JSON array. Entries whose itemindex has no table row are dropped, so the list only
	/// holds records with a valid ItemTable.
	/// </summary>
	public void SetBagage(string InInventory)
	{
		JsonData JsonData = JsonMapper.ToObject(InInventory);
		ItemDatas.Clear();
		for (int i = 0; i < JsonData.Count; ++i)
		{
			if (TGItemsTable.Instance.GetItem((int)JsonData[i]["itemindex"]) == null)
				continue;

			ItemDatas.Add(CreateItemData(JsonData[i]));
		}
	}

	public void AddItem(string InItem)
	{
		JsonData JsonData = JsonMapper.ToObject(InItem);
		AddItem(JsonData);
	}

	/// <summary>
	/// Does nothing when the item_id is already in the list or the itemindex is unknown. New items
	/// go to index 0, so the newest appear first until the next sort, and rarities 2 to 5 each
	/// raise their own achievement counter by one.
	/// </summary>
	public void AddItem(JsonData JsonData)
	{
		TGEquipmentData Slot = FindItem((long)JsonData["item_id"]);
		if (Slot == null && TGItemsTable.Instance.GetItem((int)JsonData["itemindex"]) != null)
		{
			ItemDatas.Insert(0, CreateItemData(JsonData));
			HasNewItem = true;
			ItemDatas[0].IsNew = true;

			switch (ItemDatas[0].ItemTable.Rarity) {
			case 2:
				TGAchievement.Instance.IncreaseValue (AchievementType.ItemGetRarity2, 1);
				break;
			case 3:
				TGAchievement.Instance.IncreaseValue (AchievementType.ItemGetRarity3, 1);
				break;
			case 4:
				TGAchievement.Instance.IncreaseValue (AchievementType.ItemGetRarity4, 1);
				break;
			case 5:
				TGAchievement.Instance.IncreaseValue (AchievementType.ItemGetRarity5, 1);
				break;
			}
			
		}
	}
	
	public void AddItems(string InItems)
	{
		JsonData JsonData = JsonMapper.ToObject(InItems);
		for (int i = 0; i < JsonData.Count; ++i)
			AddItem(JsonData[i]);
	}

	/// <summary>
	/// Counts records of that index, including ones equipped by heroes, and returns as soon as the
	/// count is reached. With an empty list it returns false even for a count of 0.
	/// </summary>
	public bool HasItem(int InItemIndex, int InItemCount)
	{
		int Count = 0;
		for(int i = 0; i < ItemDatas.Count; ++i)
		{
			TGEquipmentData ItemData = ItemDatas[i] as TGEquipmentData;
			if(ItemData.ItemIndex == InItemIndex)
			{
				Count++;
				if(Count >= InItemCount)
					return true;
			}
		}
		return false;
	}

	public TGEquipmentData GetItem(long InItemID){
		return FindItem(InItemID);
	}

	public TGEquipmentData FindItem(long InItemID)
	{
		for(int i = 0; i < ItemDatas.Count; ++i)
		{
			TGEquipmentData ItemData = ItemDatas[i];
			if(ItemData.ItemID == InItemID)
			{
				return ItemData;
			}
		}
		return null;
	}

	/// <summary>
	/// Expects a single JSON object and updates only the first record with that item_id; no record
	/// is added if none matches.
	/// </summary>
	public void UpgradeEquip(string InInventory)
	{
		JsonData JsonData = JsonMapper.ToObject(InInventory);
		for (int i = 0; i < ItemDatas.Count; ++i)
		{
			TGEquipmentData ItemData = ItemDatas[i];
			if ((long)JsonData["item_id"] == ItemData.ItemID)
			{
				ItemData.Update(CreateItemData(JsonData));
				break;
			}
		}
	}

	/// <summary>
	/// An equipped item first clears the owning hero's slot for its part, setting ItemID to 0 and
	/// ItemIndex to -1, so the hero does not keep pointing at a removed item.
	/// </summary>
	public void RemoveItem(long InItemID)
	{
		TGEquipmentData Slot = FindItem(InItemID);
		if(Slot.Owner != 0)
		{
			TGHeroes.TGHeroSlot Hero = TGHeroes.Instance.GetHero(Slot.Owner);
			Hero.CharacterInfo.EquipItems[(int)Slot.ItemTable.EquipPart].ItemID = 0;
			Hero.CharacterInfo.EquipItems[(int)Slot.ItemTable.EquipPart].ItemIndex = -1;
		}
		ItemDatas.Remove(Slot);
	}

	/// <summary>
	/// Takes a JSON array of item IDs and only resets Owner; the heroes' equip slots are not
	/// changed here.
	/// </summary>
	public void UnequipItems(string InUnequipList)
	{
		JsonData JsonData = JsonMapper.ToObject(InUnequipList);
		for(int i = 0; i < JsonData.Count; ++i)
		{
			FindItem((long)JsonData[i]).Owner = 0;
		}
	}

	/// <summary>
	/// Each array entry overwrites the first record with the same item_id; entries with no match
	/// are ignored.
	/// </summary>
	public void UpdateItems(string InUpdteItems)
	{
		JsonData jsonData = JsonMapper.ToObject(InUpdteItems);
		for(int i = 0; i < jsonData.Count; ++i)
		{
			for (int j = 0; j < ItemDatas.Count; ++j)
			{
				TGEquipmentData ItemData = ItemDatas[j];
				if ((long)jsonData[i]["item_id"] == ItemData.ItemID)
				{
					ItemData.Update(CreateItemData(jsonData[i]));
					break;
				}
			}
		}
	}

	public void UpdateItem(string InUpdteItem)
	{
		JsonData jsonData = JsonMapper.ToObject(InUpdteItem);

		for (int i = 0; i < ItemDatas.Count; ++i)
		{
			TGEquipmentData ItemData = ItemDatas[i];
			if ((long)jsonData["item_id"] == ItemData.ItemID)
			{
				ItemData.Update(CreateItemData(jsonData));
				break;
			}
		}
	}

	/// <summary>
	/// Returns false as soon as any record of that index has been viewed. It returns true when
	/// every record is still new, and also when none exists.
	/// </summary>
	public bool IsNew(int itemIndex)
	{
		for (int i = 0; i < ItemDatas.Count; i++) {
			if(ItemDatas[i].ItemIndex == itemIndex && ItemDatas[i].IsNew == false){
				return false;                    
			}
		}
		return true;
	}

	/// <summary>
	/// Clears IsNew on the first record with that ID.
	/// </summary>
	public void SetViewItem(int itemid)
	{
		for (int i = 0; i < ItemDatas.Count; i++)
		{
			if (ItemDatas[i].ItemID == itemid)
			{
			    ItemDatas[i].IsNew = false;
				break;
			}
		}
	}

	public void SortRarity()
	{
		ItemDatas.Sort (delegate(TGEquipmentData s1, TGEquipmentData s2) {
			// Orders by Rarity * 100 + Level, highest first: rarity 3 at level 12 (312) comes
			// before rarity 2 at level 40 (240), as long as levels stay below 100.
			return (s2.ItemTable.Rarity * 100 + s2.Level).CompareTo(s1.ItemTable.Rarity * 100 + s1.Level);
		});
	}

	public void Sort()
	{
		SortRarity();
	}

	/// <summary>
	/// Returns true when the item should be hidden, that is, when its part's filter flag is false.
	/// </summary>
	public bool IsFiltered(TGEquipmentData InSlot)
	{
		if (FilterWeapon == false)
		{
			if (InSlot.ItemTable.EquipPart == EquipItemPartTypes.Weapon)
				return true;
		}
		if (FilterArmor == false)
		{
			if (InSlot.ItemTable.EquipPart == EquipItemPartTypes.Armor)
				return true;
		}
		if (FilterRing == false)
		{
			if (InSlot.ItemTable.EquipPart == EquipItemPartTypes.Ring)
				return true;
		}
		if (FilterPendant == false)
		{
			if (InSlot.ItemTable.EquipPart == EquipItemPartTypes.Pendant)
				return true;
		}
		return false;
	}
}
