/*
 * Holds the player's UI preferences as public fields on a single MonoBehaviour and mirrors them to
 * PlayerPrefs, mostly under keys named like the fields. These preferences are play and auto
 * toggles, speed levels, push-notification toggles, list filter checkboxes and per-screen sort
 * choices. Awake publishes the component through the static Instance and then calls Load, which
 * fills the fields from PlayerPrefs with a default for each key. Screens change the fields in
 * memory, and nothing reaches storage until SavePrefs writes them and calls PlayerPrefs.Save.
 * Reset rewrites the stored keys to fixed values, saves, and reloads the fields so memory matches
 * storage.
 */
using UnityEngine;
using System;using System.Collections.Generic;using System.Xml.Serialization;

/// <summary>
/// The public fields are marked NonSerialized, so Unity neither stores them with the scene nor lets
/// a scene value override them, and HideInInspector keeps them out of the Inspector. Their values
/// come from the initializers and then from Load.
/// </summary>
class TGSettings : MonoBehaviour
{
	// Saved
	[NonSerialized][HideInInspector] public bool IsSettingPlay;
	[NonSerialized][HideInInspector] public bool IsSettingAuto;
	[NonSerialized][HideInInspector] public bool IsShowFriendlyUI;
	[NonSerialized][HideInInspector] public bool IsShowHPBarUI;
	/// <summary>
	/// The speed settings are ints rather than bools. Load and SavePrefs pass the number through
	/// unchanged with no range check, and both Load's default and Reset give 0.
	/// </summary>
	[NonSerialized][HideInInspector] public int IsFastBattle;
	[NonSerialized][HideInInspector] public int IsFastADV;
	// 仲間詳細のソートボタン
	[NonSerialized][HideInInspector] public TGSortPopup.SortBtnTotalType HeroesSortType;
	// 仲間選択のソートボタン
	[NonSerialized][HideInInspector] public TGSortPopup.SortBtnTotalType HeroSelectSortType;
	// 仲間昇進のソートボタン
	[NonSerialized][HideInInspector] public TGSortPopup.SortBtnTotalType HeroPromoteSelectSortType;
	// 仲間覚醒のソートボタン
	[NonSerialized][HideInInspector] public TGSortPopup.SortBtnTotalType HeroLimitExceedSelectSortType;
	// 武器防具装飾士官所持品のソートボタン
	[NonSerialized][HideInInspector] public TGSortPopup.SortBtnTotalType EquipItemSortType;
	// 武器防具装飾選択のソートボタン
	[NonSerialized][HideInInspector] public TGSortPopup.SortBtnTotalType EquipmentSelectSortType;
	// 武器防具装飾限界突破のソートボタン
	[NonSerialized][HideInInspector] public TGSortPopup.SortBtnTotalType EquipLimitExceedSelectSortType;
	// カジノコインのソートボタン
	[NonSerialized][HideInInspector] public TGSortPopup.SortBtnTotalType ItemBagageJewelSortType;
	// 貴重品のソートボタン
	[NonSerialized][HideInInspector] public TGSortPopup.SortBtnTotalType ItemBagageUsingItemSortType;
	// 所持品検索のソートボタン
	[NonSerialized][HideInInspector] public TGSortPopup.SortBtnTotalType BagageItemSearchSortType;
	// 助っ人選択のソートボタン
	[NonSerialized][HideInInspector] public TGSortPopup.SortBtnTotalType FriendSelectSortType;
	// 試練の経歴のソートボタン
	[NonSerialized][HideInInspector] public TGSortPopup.SortBtnTotalType BioGraphySortType;
	// 助っ人のソートボタン（マルチ）
	[NonSerialized][HideInInspector] public TGSortPopup.SortBtnTotalType FriendSortType;
	// 戦力ソート
	[NonSerialized][HideInInspector] public TGSortPopup.SortBtnTotalType BattleSupportSortType;
	// 仲間詳細の絞り込み
	[NonSerialized][HideInInspector] public bool FilterHeroSortisUpAsc = true;
	/// <summary>
	/// Every filter flag starts true here, and Load's default of 1 keeps it true when no key is
	/// stored, so a fresh install has all these filters switched on.
	/// </summary>
	[NonSerialized][HideInInspector] public bool FilterKnight = true;
	[NonSerialized][HideInInspector] public bool FilterWarrior = true;
	[NonSerialized][HideInInspector] public bool FilterThief = true;
	[NonSerialized][HideInInspector] public bool FilterArcher = true;
	[NonSerialized][HideInInspector] public bool FilterWizard = true;
	[NonSerialized][HideInInspector] public bool FilterCleric = true;
	[NonSerialized][HideInInspector] public bool FilterFire = true;
	[NonSerialized][HideInInspector] public bool FilterAqua = true;
	[NonSerialized][HideInInspector] public bool FilterEarth = true;
	[NonSerialized][HideInInspector] public bool FilterLight = true;
	[NonSerialized][HideInInspector] public bool FilterDark = true;
	// 助っ人選択の絞り込み
	[NonSerialized][HideInInspector] public bool FilterKnightFriend = true;
	[NonSerialized][HideInInspector] public bool FilterWarriorFriend = true;
	[NonSerialized][HideInInspector] public bool FilterThiefFriend = true;
	[NonSerialized][HideInInspector] public bool FilterArcherFriend = true;
	[NonSerialized][HideInInspector] public bool FilterWizardFriend = true;
	[NonSerialized][HideInInspector] public bool FilterClericFriend = true;
	[NonSerialized][HideInInspector] public bool FilterFireFriend = true;
	[NonSerialized][HideInInspector] public bool FilterAquaFriend = true;
	[NonSerialized][HideInInspector] public bool FilterEarthFriend = true;
	[NonSerialized][HideInInspector] public bool FilterLightFriend = true;
	[NonSerialized][HideInInspector] public bool FilterDarkFriend = true;
	// 武器防具装飾の絞り込み
	[NonSerialized][HideInInspector] public bool FilterWeapon = true;
	[NonSerialized][HideInInspector] public bool FilterArmor = true;
	/// <summary>
	/// This flag is stored under the key FilterPandant, not FilterPendant. Load, SavePrefs and
	/// Reset all use that spelling, so a rename must change all three or existing saved values stop
	/// being read.
	/// </summary>
	[NonSerialized][HideInInspector] public bool FilterPendant = true;
	// その他絞り込み
	[NonSerialized][HideInInspector] public bool FilterAtk = true;
	[NonSerialized][HideInInspector] public bool FilterDef = true;
	[NonSerialized][HideInInspector] public bool FilterDpen = true;
	[NonSerialized][HideInInspector] public bool FilterAct = true;
	[NonSerialized][HideInInspector] public bool FilterHP = true;
	[NonSerialized][HideInInspector] public bool FilterCrit = true;
	[NonSerialized][HideInInspector] public bool FilterCritBonus = true;
	[NonSerialized][HideInInspector] public bool FilterDaa = true;
	[NonSerialized][HideInInspector] public bool FilterDar = true;
	[NonSerialized][HideInInspector] public bool Filter3 = true;
	[NonSerialized][HideInInspector] public bool Filter4 = true;
	[NonSerialized][HideInInspector] public bool Filter5 = true;
	[NonSerialized][HideInInspector] public bool Filter6 = true;
	// 助っ人詳細の絞り込み
	[NonSerialized][HideInInspector] public bool FilterAtkFriend = true;
	[NonSerialized][HideInInspector] public bool FilterDefFriend = true;
	[NonSerialized][HideInInspector] public bool FilterDpenFriend = true;
	[NonSerialized][HideInInspector] public bool FilterActFriend = true;
	[NonSerialized][HideInInspector] public bool FilterHPFriend = true;
	[NonSerialized][HideInInspector] public bool FilterCritFriend = true;
	[NonSerialized][HideInInspector] public bool FilterCritBonusFriend = true;
	[NonSerialized][HideInInspector] public bool FilterDaaFriend = true;
	[NonSerialized][HideInInspector] public bool FilterDarFriend = true;
	// プッシュ通知通知するかどうか
	[NonSerialized][HideInInspector] public bool IsAPBPPush = true;
	[NonSerialized][HideInInspector] public bool IsRaidPush = true;
	[NonSerialized][HideInInspector] public bool IsHolyTownPush = true;
	/// <summary>
	/// Returns the component whose Awake ran last, or null before any Awake, because the weak
	/// reference starts with a null target and casting null yields null.
	/// </summary>
	public static TGSettings Instance
	{
		get { return (TGSettings)s_Instance.Target; }
	}
	
	/// <summary>
	/// Setting the target before Load means Instance already points at this component while the
	/// fields are read. Both steps run in this one call, so no other script sees the fields before
	/// Load finishes.
	/// </summary>
	public void Awake()
	{
		s_Instance.Target = this;
		this.Load();
	}

	/// <summary>
	/// Held weakly, so this static field does not by itself keep the component reachable. A second
	/// TGSettings running Awake replaces the target, and Instance then returns that one.
	/// </summary>
	private static System.WeakReference s_Instance = new System.WeakReference(null);
	
	/// <summary>
	/// Reads each key with PlayerPrefs.GetInt and supplies a default for keys never written. Bool
	/// fields compare the result with 1, so any stored number other than 1, such as 2 or -1, reads
	/// as false. Called from Awake and again at the end of Reset.
	/// </summary>
	private void Load()
	{
		// Default 1 means a fresh install reads true here. Reset stores 0, so after a reset GetInt
		// returns 0, and 0 == 1 gives false.
		IsSettingPlay = PlayerPrefs.GetInt("IsSettingPlay", 1) == 1;
		IsSettingAuto = PlayerPrefs.GetInt("IsSettingAuto", 0) == 1;
		IsShowFriendlyUI  = PlayerPrefs.GetInt("IsShowFriendlyUI", 0) == 1;

		IsFastBattle = PlayerPrefs.GetInt("IsFastBattle", 0);
		IsFastADV = PlayerPrefs.GetInt("IsFastADV", 0);

		// These three default to 0 when their keys are absent, so on a first run Load replaces the
		// true initializers with false. Reset instead stores 1, so after its reload they read
		// true.
		IsAPBPPush = PlayerPrefs.GetInt("IsAPBPPush", 0) == 1;
		IsRaidPush = PlayerPrefs.GetInt("IsRaidPush", 0) == 1;
		IsHolyTownPush = PlayerPrefs.GetInt("IsHolyTownPush", 0) == 1;

		// 仲間詳細
		FilterHeroSortisUpAsc = PlayerPrefExtension.GetBool("FilterisUpAscending");
		// From here on the filter flags default to 1, so a missing key leaves the flag true. The
		// ascending flag just above goes through GetBool, which takes no default and reads a
		// missing key as false.
		FilterKnight  = PlayerPrefs.GetInt("FilterKnight", 1) == 1;
		FilterWarrior = PlayerPrefs.GetInt("FilterWarrior", 1) == 1;
		FilterThief   = PlayerPrefs.GetInt("FilterThief", 1) == 1;
		FilterArcher  = PlayerPrefs.GetInt("FilterArcher", 1) == 1;
		FilterWizard  = PlayerPrefs.GetInt("FilterWizard", 1) == 1;
		FilterCleric  = PlayerPrefs.GetInt("FilterCleric", 1) == 1;
		FilterFire    = PlayerPrefs.GetInt("FilterFire", 1) == 1;
		FilterAqua    = PlayerPrefs.GetInt("FilterAqua", 1) == 1;
		FilterEarth   = PlayerPrefs.GetInt("FilterEarth", 1) == 1;
		FilterLight   = PlayerPrefs.GetInt("FilterLight", 1) == 1;
		FilterDark    = PlayerPrefs.GetInt("FilterDark", 1) == 1;
		// 助っ人選択
		FilterKnightFriend = PlayerPrefs.GetInt("FilterKnightFriend", 1) == 1;
		FilterWarriorFriend = PlayerPrefs.GetInt("FilterWarriorFriend", 1) == 1;
		FilterThiefFriend = PlayerPrefs.GetInt("FilterThiefFriend", 1) == 1;
		FilterArcherFriend = PlayerPrefs.GetInt("FilterArcherFriend", 1) == 1;
		FilterWizardFriend = PlayerPrefs.GetInt("FilterWizardFriend", 1) == 1;
		FilterClericFriend = PlayerPrefs.GetInt("FilterClericFriend", 1) == 1;
		FilterFireFriend = PlayerPrefs.GetInt("FilterFireFriend", 1) == 1;
		FilterAquaFriend = PlayerPrefs.GetInt("FilterAquaFriend", 1) == 1;
		FilterEarthFriend = PlayerPrefs.GetInt("FilterEarthFriend", 1) == 1;
		FilterLightFriend = PlayerPrefs.GetInt("FilterLightFriend", 1) == 1;
		FilterDarkFriend = PlayerPrefs.GetInt("FilterDarkFriend", 1) == 1;
		// 武器防具装飾選択
		FilterWeapon = PlayerPrefs.GetInt("FilterWeapon", 1) == 1;
		FilterArmor = PlayerPrefs.GetInt("FilterArmor", 1) == 1;
		FilterPendant = PlayerPrefs.GetInt("FilterPandant", 1) == 1; 
		// その他絞り込み(区切り線で囲われているキャラ詳細、武器防具アクセサリ詳細、助っ人詳細
		FilterAtk = PlayerPrefs.GetInt("FilterAtk", 1) == 1;
		FilterDef = PlayerPrefs.GetInt("FilterDef", 1) == 1;
		FilterDpen = PlayerPrefs.GetInt("FilterDpen", 1) == 1;
		FilterAct = PlayerPrefs.GetInt("FilterAct", 1) == 1;
		FilterHP = PlayerPrefs.GetInt("FilterHP", 1) == 1;
		FilterCrit = PlayerPrefs.GetInt("FilterCrit", 1) == 1;
		FilterCritBonus = PlayerPrefs.GetInt("FilterCritBonus", 1) == 1;
		FilterDaa = PlayerPrefs.GetInt("FilterDaa", 1) == 1;
		FilterDar = PlayerPrefs.GetInt("FilterDar", 1) == 1; 
		Filter3 = PlayerPrefs.GetInt("Filter3", 1) == 1;
		Filter4 = PlayerPrefs.GetInt("Filter4", 1) == 1;
		Filter5 = PlayerPrefs.GetInt("Filter5", 1) == 1;
		Filter6 = PlayerPrefs.GetInt("Filter6", 1) == 1; 
		// 助っ人詳細
		FilterAtkFriend = PlayerPrefs.GetInt("FilterAtkFriend", 1) == 1;
		FilterDefFriend = PlayerPrefs.GetInt("FilterDefFriend", 1) == 1;
		FilterDpenFriend = PlayerPrefs.GetInt("FilterDpenFriend", 1) == 1;
		FilterActFriend = PlayerPrefs.GetInt("FilterActFriend", 1) == 1;
		FilterHPFriend = PlayerPrefs.GetInt("FilterHPFriend", 1) == 1;
		FilterCritFriend = PlayerPrefs.GetInt("FilterCritFriend", 1) == 1;
		FilterCritBonusFriend = PlayerPrefs.GetInt("FilterCritBonusFriend", 1) == 1;
		FilterDaaFriend = PlayerPrefs.GetInt("FilterDaaFriend", 1) == 1;
		FilterDarFriend = PlayerPrefs.GetInt("FilterDarFriend", 1) == 1;

		// Each sort choice is stored as the enum's integer value and cast back without checking
		// that it names a defined member. A saved integer maps to the same member only while the
		// enum's numbering stays the same. A missing key falls back to Lv.
		HeroSelectSortType = (TGSortPopup.SortBtnTotalType)PlayerPrefs.GetInt("HeroSelectSortType",(int)TGSortPopup.SortBtnTotalType.Lv);// レベル降順
		HeroPromoteSelectSortType = (TGSortPopup.SortBtnTotalType)PlayerPrefs.GetInt("HeroPromoteSelectSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		HeroLimitExceedSelectSortType = (TGSortPopup.SortBtnTotalType)PlayerPrefs.GetInt("HeroLimitExceedSelectSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		EquipItemSortType = (TGSortPopup.SortBtnTotalType)PlayerPrefs.GetInt("EquipItemSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		EquipmentSelectSortType = (TGSortPopup.SortBtnTotalType)PlayerPrefs.GetInt("EquipmentSelectSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		EquipLimitExceedSelectSortType = (TGSortPopup.SortBtnTotalType)PlayerPrefs.GetInt("EquipLimitExceedSelectSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		ItemBagageJewelSortType = (TGSortPopup.SortBtnTotalType)PlayerPrefs.GetInt("ItemBagageJewelSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		// This is the one sort that falls back to Name instead of Lv. Reset stores Name for this
		// key too, so a fresh install and a reset give the same value.
		ItemBagageUsingItemSortType = (TGSortPopup.SortBtnTotalType)PlayerPrefs.GetInt("ItemBagageUsingItemSortType",(int)TGSortPopup.SortBtnTotalType.Name);//お宝を名前ソートに変更
		BagageItemSearchSortType = (TGSortPopup.SortBtnTotalType)PlayerPrefs.GetInt("BagageItemSearchSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		FriendSelectSortType = (TGSortPopup.SortBtnTotalType)PlayerPrefs.GetInt("FriendSelectSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		BioGraphySortType = (TGSortPopup.SortBtnTotalType)PlayerPrefs.GetInt("BioGraphySortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		FriendSortType = (TGSortPopup.SortBtnTotalType)PlayerPrefs.GetInt("FriendSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		BattleSupportSortType = (TGSortPopup.SortBtnTotalType)PlayerPrefs.GetInt("BattleSupportSortType",(int)TGSortPopup.SortBtnTotalType.Lv);	
	}

	/// <summary>
	/// Writes the in-memory fields back to their keys and then flushes with PlayerPrefs.Save.
	/// Changes made by screens or by the EnterWnd methods live only in memory until this runs.
	/// </summary>
	public void SavePrefs()
	{
		// Bools are stored as 1 or 0, the encoding Load's == 1 test expects.
		PlayerPrefs.SetInt("IsSettingPlay", this.IsSettingPlay ? 1 : 0);
		PlayerPrefs.SetInt("IsSettingAuto", this.IsSettingAuto ? 1 : 0);
		PlayerPrefs.SetInt("IsShowFriendlyUI", this.IsShowFriendlyUI ? 1 : 0);

		// The speed ints are written exactly as held, so whatever value a screen assigned is kept.
		PlayerPrefs.SetInt("IsFastBattle", this.IsFastBattle);
		PlayerPrefs.SetInt("IsFastADV", this.IsFastADV);

		PlayerPrefs.SetInt("IsAPBPPush", this.IsAPBPPush ? 1 : 0);
		PlayerPrefs.SetInt("IsRaidPush", this.IsRaidPush ? 1 : 0);
		PlayerPrefs.SetInt("IsHolyTownPush", this.IsHolyTownPush ? 1 : 0);
		// 仲間詳細
		PlayerPrefs.SetInt("FilterKnight", this.FilterKnight ? 1 : 0);
		PlayerPrefs.SetInt("FilterWarrior", this.FilterWarrior ? 1 : 0);
		PlayerPrefs.SetInt("FilterThief", this.FilterThief ? 1 : 0);
		PlayerPrefs.SetInt("FilterArcher", this.FilterArcher ? 1 : 0);
		PlayerPrefs.SetInt("FilterWizard", this.FilterWizard ? 1 : 0);
		PlayerPrefs.SetInt("FilterCleric", this.FilterCleric ? 1 : 0);
		PlayerPrefs.SetInt("FilterFire", this.FilterFire ? 1 : 0);
		PlayerPrefs.SetInt("FilterAqua", this.FilterAqua ? 1 : 0);
		PlayerPrefs.SetInt("FilterEarth", this.FilterEarth ? 1 : 0);
		PlayerPrefs.SetInt("FilterLight", this.FilterLight ? 1 : 0);
		PlayerPrefs.SetInt("FilterDark", this.FilterDark ? 1 : 0);
		// 助っ人選択
		PlayerPrefs.SetInt("FilterKnightFriend", this.FilterKnightFriend ? 1 : 0);
		PlayerPrefs.SetInt("FilterWarriorFriend", this.FilterWarriorFriend ? 1 : 0);
		PlayerPrefs.SetInt("FilterThiefFriend", this.FilterThiefFriend ? 1 : 0);
		PlayerPrefs.SetInt("FilterArcherFriend", this.FilterArcherFriend ? 1 : 0);
		PlayerPrefs.SetInt("FilterWizardFriend", this.FilterWizardFriend ? 1 : 0);
		PlayerPrefs.SetInt("FilterClericFriend", this.FilterClericFriend ? 1 : 0);
		PlayerPrefs.SetInt("FilterFireFriend", this.FilterFireFriend ? 1 : 0);
		PlayerPrefs.SetInt("FilterAquaFriend", this.FilterAquaFriend ? 1 : 0);
		PlayerPrefs.SetInt("FilterEarthFriend", this.FilterEarthFriend ? 1 : 0);
		PlayerPrefs.SetInt("FilterLightFriend", this.FilterLightFriend ? 1 : 0);
		PlayerPrefs.SetInt("FilterDarkFriend", this.FilterDarkFriend ? 1 : 0);
		// 武器防具アクセサリ
		PlayerPrefs.SetInt("FilterWeapon", this.FilterWeapon ? 1 : 0);
		PlayerPrefs.SetInt("FilterArmor", this.FilterArmor ? 1 : 0);
		PlayerPrefs.SetInt("FilterPandant", this.FilterPendant ? 1 : 0);
		// その他絞り込み(区切り線で囲われているものは3つ共用)
		PlayerPrefs.SetInt("FilterAtk", this.FilterAtk ? 1 : 0);
		PlayerPrefs.SetInt("FilterDef",this.FilterDef ? 1 : 0);
		PlayerPrefs.SetInt("FilterDpen", this.FilterDpen ? 1 : 0);
		PlayerPrefs.SetInt("FilterAct", this.FilterAct ? 1 : 0);
		PlayerPrefs.SetInt("FilterHP", this.FilterHP ? 1 : 0);
		PlayerPrefs.SetInt("FilterCrit", this.FilterCrit ? 1 : 0);		
		PlayerPrefs.SetInt("FilterCritBonus", this.FilterCritBonus ? 1 : 0);
		PlayerPrefs.SetInt("FilterDaa", this.FilterDaa ? 1 : 0);
		PlayerPrefs.SetInt("FilterDar", this.FilterDar ? 1 : 0);
		PlayerPrefs.SetInt("Filter3", this.Filter3 ? 1 : 0);
		PlayerPrefs.SetInt("Filter4", this.Filter4 ? 1 : 0);
		PlayerPrefs.SetInt("Filter5", this.Filter5 ? 1 : 0);
		PlayerPrefs.SetInt("Filter6", this.Filter6 ? 1 : 0);
		// 助っ人詳細
		PlayerPrefs.SetInt("FilterAtkFriend", this.FilterAtkFriend ? 1 : 0);
		PlayerPrefs.SetInt("FilterDefFriend", this.FilterDefFriend ? 1 : 0);
		PlayerPrefs.SetInt("FilterDpenFriend", this.FilterDpenFriend ? 1 : 0);
		PlayerPrefs.SetInt("FilterActFriend", this.FilterActFriend ? 1 : 0);
		PlayerPrefs.SetInt("FilterHPFriend", this.FilterHPFriend ? 1 : 0);
		PlayerPrefs.SetInt("FilterCritFriend", this.FilterCritFriend ? 1 : 0);
		PlayerPrefs.SetInt("FilterCritBonusFriend", this.FilterCritBonusFriend ? 1 : 0);
		PlayerPrefs.SetInt("FilterDaaFriend", this.FilterDaaFriend ? 1 : 0);
		PlayerPrefs.SetInt("FilterDarFriend", this.FilterDarFriend ? 1 : 0);

		// Enums are written as their underlying int, which is what Load casts back.
		PlayerPrefs.SetInt("HeroSelectSortType",(int)this.HeroSelectSortType);
		PlayerPrefs.SetInt("HeroPromoteSelectSortType",(int)this.HeroPromoteSelectSortType);
		PlayerPrefs.SetInt("HeroLimitExceedSelectSortType",(int)this.HeroLimitExceedSelectSortType);
		PlayerPrefs.SetInt("EquipItemSortType",(int)this.EquipItemSortType);
		PlayerPrefs.SetInt("EquipmentSelectSortType",(int)this.EquipmentSelectSortType);
		PlayerPrefs.SetInt("EquipLimitExceedSelectSortType",(int)this.EquipLimitExceedSelectSortType);
		PlayerPrefs.SetInt("ItemBagageJewelSortType",(int)this.ItemBagageJewelSortType);
		PlayerPrefs.SetInt("ItemBagageUsingItemSortType",(int)this.ItemBagageUsingItemSortType);
		PlayerPrefs.SetInt("BagageItemSearchSortType",(int)this.BagageItemSearchSortType);
		PlayerPrefs.SetInt("FriendSelectSortType",(int)this.FriendSelectSortType);
		PlayerPrefs.SetInt("BioGraphySortType",(int)this.BioGraphySortType);

		PlayerPrefs.SetInt("FriendSortType",(int)this.FriendSortType);
		PlayerPrefs.SetInt("BioGraphySortType",(int)this.BioGraphySortType);
		PlayerPrefs.SetInt("FriendSortType",(int)this.FriendSortType);
		PlayerPrefs.SetInt("BattleSupportSortType",(int)this.BattleSupportSortType);
		// 仲間詳細の絞り込み昇降順
		PlayerPrefExtension.SetBool("FilterisUpAscending", this.FilterHeroSortisUpAsc);

		// Save forces the pending writes to storage instead of waiting for Unity to write them
		// when the application quits.
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Writes fixed values straight into PlayerPrefs rather than into the fields, saves, and then
	/// calls Load so the fields pick them up. Unity also invokes a public Reset on a MonoBehaviour
	/// in the editor when the component is added or reset from the Inspector, which runs this same
	/// code.
	/// </summary>
	public void Reset()
	{
		// 自動設定＆昇順系統
		PlayerPrefs.SetInt("IsSettingPlay",0);
		PlayerPrefs.SetInt("IsSettingAuto",0);
		// Writes the current IsShowFriendlyUI back as it is, so this setting keeps its value
		// through a reset.
		PlayerPrefs.SetInt("IsShowFriendlyUI", this.IsShowFriendlyUI ? 1 : 0);
		
		PlayerPrefs.SetInt("IsFastBattle",0);
		PlayerPrefs.SetInt("IsFastADV",0);

		PlayerPrefs.SetInt("IsAPBPPush",1);
		PlayerPrefs.SetInt("IsRaidPush",1);
		PlayerPrefs.SetInt("IsHolyTownPush",1);
		// 仲間詳細
		PlayerPrefs.SetInt("FilterKnight",1);
		PlayerPrefs.SetInt("FilterWarrior",1);
		PlayerPrefs.SetInt("FilterThief",1);
		PlayerPrefs.SetInt("FilterArcher",1);
		PlayerPrefs.SetInt("FilterWizard",1);
		PlayerPrefs.SetInt("FilterCleric",1);
		PlayerPrefs.SetInt("FilterFire",1);
		PlayerPrefs.SetInt("FilterAqua",1);
		PlayerPrefs.SetInt("FilterEarth",1);
		PlayerPrefs.SetInt("FilterLight",1);
		PlayerPrefs.SetInt("FilterDark",1);
		// 助っ人選択
		PlayerPrefs.SetInt("FilterKnightFriend",1);
		PlayerPrefs.SetInt("FilterWarriorFriend",1);
		PlayerPrefs.SetInt("FilterThiefFriend",1);
		PlayerPrefs.SetInt("FilterArcherFriend",1);
		PlayerPrefs.SetInt("FilterWizardFriend",1);
		PlayerPrefs.SetInt("FilterClericFriend",1);
		PlayerPrefs.SetInt("FilterFireFriend",1);
		PlayerPrefs.SetInt("FilterAquaFriend",1);
		PlayerPrefs.SetInt("FilterEarthFriend",1);
		PlayerPrefs.SetInt("FilterLightFriend",1);
		PlayerPrefs.SetInt("FilterDarkFriend",1);
		// 武器防具アクセサリ
		PlayerPrefs.SetInt("FilterWeapon",1);
		PlayerPrefs.SetInt("FilterArmor",1);
		PlayerPrefs.SetInt("FilterPandant",1);
		// その他絞り込み(区切り線で囲われているものは3つ共用)
		PlayerPrefs.SetInt("FilterAtk",1);
		PlayerPrefs.SetInt("FilterDef",1);
		PlayerPrefs.SetInt("FilterDpen",1);
		PlayerPrefs.SetInt("FilterAct",1);
		PlayerPrefs.SetInt("FilterHP",1);
		PlayerPrefs.SetInt("FilterCrit",1);		
		PlayerPrefs.SetInt("FilterCritBonus",1);
		PlayerPrefs.SetInt("FilterDaa",1);
		PlayerPrefs.SetInt("FilterDar",1);
		PlayerPrefs.SetInt("Filter3",1);
		PlayerPrefs.SetInt("Filter4",1);
		PlayerPrefs.SetInt("Filter5",1);
		PlayerPrefs.SetInt("Filter6",1);
		// 助っ人詳細
		PlayerPrefs.SetInt("FilterAtkFriend",1);
		PlayerPrefs.SetInt("FilterDefFriend",1);
		PlayerPrefs.SetInt("FilterDpenFriend",1);
		PlayerPrefs.SetInt("FilterActFriend",1);
		PlayerPrefs.SetInt("FilterHPFriend",1);
		PlayerPrefs.SetInt("FilterCritFriend",1);
		PlayerPrefs.SetInt("FilterCritBonusFriend",1);
		PlayerPrefs.SetInt("FilterDaaFriend",1);
		PlayerPrefs.SetInt("FilterDarFriend",1);

		// Sort keys go back to Lv, except ItemBagageUsingItemSortType, which gets Name. These are
		// the same fallbacks Load uses.
		PlayerPrefs.SetInt("HeroSelectSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		PlayerPrefs.SetInt("HeroPromoteSelectSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		PlayerPrefs.SetInt("HeroLimitExceedSelectSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		PlayerPrefs.SetInt("EquipItemSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		PlayerPrefs.SetInt("EquipmentSelectSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		PlayerPrefs.SetInt("EquipLimitExceedSelectSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		PlayerPrefs.SetInt("ItemBagageJewelSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		PlayerPrefs.SetInt("ItemBagageUsingItemSortType",(int)TGSortPopup.SortBtnTotalType.Name);
		PlayerPrefs.SetInt("BagageItemSearchSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		PlayerPrefs.SetInt("FriendSelectSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		PlayerPrefs.SetInt("BioGraphySortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		PlayerPrefs.SetInt("FriendSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		PlayerPrefs.SetInt("BattleSupportSortType",(int)TGSortPopup.SortBtnTotalType.Lv);
		
		// GetBool takes no default, so this key has to be written as true explicitly. An absent
		// key would read back false.
		PlayerPrefExtension.SetBool("FilterisUpAscending", true);//昇順へ初期化
		
		PlayerPrefs.Save();
		// Reloading after Save brings the fields in line with the new stored values. Without it
		// the old in-memory values would remain, and the next SavePrefs would write them back over
		// the reset values.
		this.Load();
	}

	/// <summary>
	/// Turns the three equipment filters back on in memory only. The stored keys keep their old
	/// values until SavePrefs runs.
	/// </summary>
	public void EnterWndEquip() 
	{
		this.FilterWeapon = true;
		this.FilterArmor  = true;
		this.FilterPendant  = true;
	}
	
	/// <summary>
	/// Same pattern for the eleven non-Friend class and element filters. The Friend variants and
	/// the stat filters are left as they are.
	/// </summary>
	public void EnterWndHero()
	{
		this.FilterKnight = true;
		this.FilterWarrior = true;
		this.FilterThief = true;
		this.FilterArcher = true;
		this.FilterWizard = true;
		this.FilterCleric = true;
		this.FilterFire = true;
		this.FilterAqua = true;
		this.FilterEarth = true;
		this.FilterLight = true;
		this.FilterDark = true;
	}
	
	/// <summary>
	/// Counterpart of EnterWndHero for the eleven Friend filters, again in memory only.
	/// </summary>
	public void EnterWndFriend()
	{
		this.FilterKnightFriend = true;
		this.FilterWarriorFriend = true;
		this.FilterThiefFriend = true;
		this.FilterArcherFriend = true;
		this.FilterWizardFriend = true;
		this.FilterClericFriend = true;
		this.FilterFireFriend = true;
		this.FilterAquaFriend = true;
		this.FilterEarthFriend = true;
		this.FilterLightFriend = true;
		this.FilterDarkFriend = true;
		
	}
	/// <summary>
	/// Nested helper that stores bools as ints. Other classes in the assembly reach it as
	/// TGSettings.PlayerPrefExtension.
	/// </summary>
	public static class PlayerPrefExtension
	{
		/// <summary>
		/// Stores true as 1 and false as 0, the encoding that GetBool and Load's == 1 checks read.
		/// </summary>
		public static void SetBool(string key, bool state)
		{
			PlayerPrefs.SetInt(key, state ? 1 : 0);
		}
		public static bool GetBool(string key)
		{
			// GetInt without a default returns 0 for a missing key, so an absent key reads as
			// false. Any stored value other than 1, such as 2, reads as false too.
			int state = PlayerPrefs.GetInt(key);
			if(state == 1) return true;
			return false;

		}
	}
}
