/*
 * Drives a sort-and-filter popup whose buttons edit shared TGSettings flags and a pending sort
 * choice for the list window that opened it. OnShowPopup records the opener and its PopupType,
 * runs Init once to find child objects and wire click handlers, then lays out the filter grids and
 * sort buttons for that type and repaints every button from TGSettings. Filter toggles and the
 * direction switch write TGSettings at once, while a sort button only stores SaveSortType.
 * OnChangeSort copies that into the per-window setting, saves prefs and sends "OnChangeSort" to
 * the opener. Init must run before any method that touches the button fields.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public partial class TGSortPopup : MonoBehaviour
{
	// Popup host object
	private GameObject ParentObject;

	// Root game object
	private GameObject root;

	// Filter object
	private GameObject PopupType1;

	private UILabel LabelSortBtn;

	/// <summary>
	/// Read and reset by GetAscendState.
	/// </summary>
	private bool AscendStateChange;

	/// <summary>
	/// Picks the type of the popup.
	/// </summary>
	public PopupType ePopupType = PopupType.NA;

	/// <summary>
	/// Picks the type of the current sort.
	/// </summary>
	public SortBtnTotalType SaveSortType = SortBtnTotalType.NA;
	
	public PopupDataType ePopupDataType = PopupDataType.Heroes;
	
	public enum PopupDataType
	{
		Heroes,
		Users,
		Items,
	}

	// Hero filter buttons
	private UIButton BtnFilterFire;
	private UIButton BtnFilterAqua;
	private UIButton BtnFilterEarth;
	private UIButton BtnFilterLight;
	private UIButton BtnFilterDark;
	private UIButton BtnFilterKnight;
	private UIButton BtnFilterWarrior;
	private UIButton BtnFilterAssassin;
	private UIButton BtnFilterArcher;
	private UIButton BtnFilterWizard;
	private UIButton BtnFilterCleric;

	/// <summary>
	/// Equipment part filter buttons; they act on the shared FilterWeapon, FilterArmor and
	/// FilterPendant settings for every popup type, with no hero or friend split.
	/// </summary>
	private UIButton BtnFilterWeapon;
	private UIButton BtnFilterArmor;
	private UIButton BtnFilterPendant;

	// Sorting buttons
	private UIButton BtnSortGet;
	private	UIButton BtnSortLevel;
	private	UIButton BtnSortName;
	private	UIButton BtnSortJob;
	private	UIButton BtnSortRarity;
	private	UIButton BtnSortUserLevel;
	private	UIButton BtnSortLatelyPlay;
	private	UIButton BtnSortHP;
	private	UIButton BtnSortDef;
	private	UIButton BtnSortAtk;
	private	UIButton BtnSortAct;

	/// <summary>
	/// This pair works as a two-way switch: OnAsDescendingBtnActive disables whichever one matches
	/// TGSettings.FilterHeroSortisUpAsc, so only the other can be clicked.
	/// </summary>
	private	UIButton BtnUpAscending;
	private	UIButton BtnDownDescending;

	/// <summary>
	/// Guards Init so the child lookups and click handlers are set up only on the first
	/// OnShowPopup.
	/// </summary>
	private bool isInit;

	/// <summary>
	/// Chooses the layout, the TGSettings filter flags and the per-window sort setting the popup
	/// works on. Hero windows (HeroSelect, HeroPromoteSelect, HeroLimitExceedSelect, Biography) and
	/// friend windows (FriendSelect, Friend, BattleSupport) use separate filter flag sets.
	/// TGWndBagageItemSearch and NA have no case in this class that changes anything.
	/// </summary>
	public enum PopupType
	{
		NA,
		TGWndHeroSelect,
		TGWndHeroPromoteSelect,
		TGWndHeroLimitExceedSelect,
		TGWndEquipItem,
		TGWndEquipmentSelect,
		TGWndEquipLimitExceedSelect,
		TGWndItemBagageJewel,
		TGWndBagageUsingItem,
		TGWndBagageItemSearch,
		TGWndFriendSelect,
		TGWndBiography,
		TGWndFriend,
		TGWndBattleSupport,
	}

	/// <summary>
	/// These numbers are shared with TGHeroSort, TGUserSort and TGEquipSort, which is what lets the
	/// handler code cast a SortBtnTotalType into those enums: Atk is 9 here and 9 in each of them.
	/// NA is 0 and marks "no saved choice" in OnShowPopup.
	/// </summary>
	public enum SortBtnTotalType
	{
		NA,
		Get,
		Level,
		Name,
		Rarity,
		//	유저
		UserLevel,
		LatelyPlay,
		//	스텟
		HP,
		Def,
		Atk,
		Job,
		//	공속
		Act,
		/// <summary>
		/// An alias with the same value 2 as Level, so any switch or comparison treats Lv and Level
		/// as one member.
		/// </summary>
		Lv = Level,
	}

	/// <summary>
	/// Picks which equipment part flag OnFilterEquip toggles.
	/// </summary>
	public enum TGEquip
	{
		Weapon,
		Armor,
		Pendant,
	}

	/// <summary>
	/// Each value equals the SortBtnTotalType member of the same name, so EquipDataSort can cast; a
	/// type with no entry here, such as Get (1), falls to the "ERROR" return there.
	/// </summary>
	public enum TGEquipSort
	{
		HP = 7,
		Atk = 9,
		Def = 8,
		Act = 11,
		Level = 2,
		Rarity = 4,
	}

	/// <summary>
	/// Passed by the attribute filter handlers; None has no button and no case in
	/// OnFilterAttribute.
	/// </summary>
	public enum TGHeroAttribute
	{
		Fire,
		Aqua,
		Earth,
		Dark,
		Light,
		None,
	}

	/// <summary>
	/// Same numbering as SortBtnTotalType for the hero sort keys.
	/// </summary>
	public enum TGHeroSort
	{
		Get = 1,
		Level = 2,
		Name = 3,
		Rarity = 4,
		HP = 7,
		Def = 8,
		Atk = 9,
	}

	/// <summary>
	/// OnFilterClass switches on these members, not on their numbers, which differ from the job
	/// codes 10 to 60 that IsJobFilter checks.
	/// </summary>
	public enum TGHeroSortClass
	{
		Warrior = 2,
		Knight = 1,
		Archer = 4,
		Assassin = 3,
		Wizard = 5,
		Cleric = 6,
	}

	/// <summary>
	/// Same numbering as SortBtnTotalType; Get and Name have no member here, so UserDataSort
	/// returns "ERROR" for them.
	/// </summary>
	public enum TGUserSort
	{
		UserLevel = 5,
		LatelyPlay = 6,
		Level = 2,
		Job = 10,
		Rarity = 4,
		HP = 7,
		Def = 8,
		Atk = 9,
		Act = 11,
	}

	/// <summary>
	/// Sprite names for the ascending and descending buttons, applied by LargeBtnSpriteSet.
	/// </summary>
	private string LargeONDefault = "UI_Button_Blue_03";
	private string LargeOFFDefault = "UI_Button_Blue_02";

	/// <summary>
	/// Sprite names for the filter and sort buttons, applied by BtnSpriteSet: the ON name marks a
	/// selected sort or an active filter.
	/// </summary>
	private string CommonONDefault = "UI_Button_Blue_04";
	private string CommonOFFDefault = "UI_Button_Blue_02";

	#region	Instance
	// WeakReference to make sure it is destroyed on a new scene load
	private static WeakReference s_Instance = new WeakReference(null);

	/// <summary>
	/// Returns the flag's value and resets it to false, so a second call returns false until
	/// something sets it again.
	/// </summary>
	public bool GetAscendState()
	{
		bool bTemp = AscendStateChange;
		AscendStateChange = false;
		return bTemp;
	}
	
	/// <summary>
	/// Registers this component as the one returned by Instance; a later Awake on another popup
	/// replaces it.
	/// </summary>
	private void Awake()
	{
		s_Instance.Target = this;
	}
	
	/// <summary>
	/// Returns null until some popup has run Awake; the WeakReference holds no strong reference to
	/// the component.
	/// </summary>
	public	static TGSortPopup Instance
	{
		get { return s_Instance.Target as TGSortPopup; }
	}
	#endregion //Instance

	/// <summary>
	/// Initialzes.
	/// </summary>
	private void Init()
	{
		// Set first so that a second OnShowPopup skips Init.
		isInit = true;

		// Member objects
		root	= TGUtil.GetChild(transform, "root");

		// Member functions (BUTTON UP)
		TGUtil.GetChild(transform, "btn_Cancel").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnCancelSort"));
		TGUtil.GetChild(transform, "btn_Change").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnChangeSort"));
		TGUtil.GetChild(transform, "btn_DefaultChange").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnDefaultValueSet"));
		// Every filter and sort button below is found under this object, so it must be assigned
		// before those lookups.
		PopupType1			= TGUtil.GetChild(transform, "popuptype1");
		BtnUpAscending		= TGUtil.GetChild(transform, "btn_AscendingSort").GetComponent<UIButton>();
		BtnDownDescending	= TGUtil.GetChild(transform, "btn_DescendingSort").GetComponent<UIButton>();

		// EventDelegate.Set replaces whatever the onClick list held, so each of these buttons ends
		// up with exactly this one handler; the cancel, change and default buttons above use Add
		// and keep any handlers already on them.
		EventDelegate.Set(BtnUpAscending.onClick, delegate {
			OnAsDescendingBtnActive(true);
		});

		EventDelegate.Set(BtnDownDescending.onClick, delegate {
			OnAsDescendingBtnActive(false);
		});

		// Filter class
		BtnFilterKnight			= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_1").transform, "btn_Knight").GetComponent<UIButton>();
		BtnFilterWarrior		= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_1").transform, "btn_Warrior").GetComponent<UIButton>();
		BtnFilterAssassin		= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_1").transform, "btn_Assassin").GetComponent<UIButton>();
		BtnFilterArcher			= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_1").transform, "btn_Archer").GetComponent<UIButton>();
		BtnFilterWizard			= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_1").transform, "btn_Wizard").GetComponent<UIButton>();
		BtnFilterCleric			= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_1").transform, "btn_Cleric").GetComponent<UIButton>();
		
		EventDelegate.Set(BtnFilterWarrior.onClick, delegate {
			OnFilterClass(BtnFilterWarrior, TGHeroSortClass.Warrior);
		});
		
		EventDelegate.Set(BtnFilterKnight.onClick, delegate {
			OnFilterClass(BtnFilterKnight, TGHeroSortClass.Knight);
		});
		
		EventDelegate.Set(BtnFilterAssassin.onClick, delegate {
			OnFilterClass(BtnFilterAssassin, TGHeroSortClass.Assassin);
		});
		
		EventDelegate.Set(BtnFilterArcher.onClick, delegate {
			OnFilterClass(BtnFilterArcher, TGHeroSortClass.Archer);
		});
		
		EventDelegate.Set(BtnFilterWizard.onClick, delegate {
			OnFilterClass(BtnFilterWizard, TGHeroSortClass.Wizard);
		});
		
		EventDelegate.Set(BtnFilterCleric.onClick, delegate {
			OnFilterClass(BtnFilterCleric, TGHeroSortClass.Cleric);
		});
		
		// Filter attribute
		BtnFilterFire			= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_1").transform, "btn_Fire").GetComponent<UIButton>();
		BtnFilterAqua			= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_1").transform, "btn_Aqua").GetComponent<UIButton>();
		BtnFilterEarth			= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_1").transform, "btn_Earth").GetComponent<UIButton>();
		BtnFilterLight			= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_1").transform, "btn_Light").GetComponent<UIButton>();
		BtnFilterDark			= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_1").transform, "btn_Dark").GetComponent<UIButton>();
		
		EventDelegate.Set(BtnFilterFire.onClick, delegate {
			OnFilterAttribute(BtnFilterFire, TGHeroAttribute.Fire);
		});
		
		EventDelegate.Set(BtnFilterAqua.onClick, delegate {
			OnFilterAttribute(BtnFilterAqua, TGHeroAttribute.Aqua);
		});
		
		EventDelegate.Set(BtnFilterEarth.onClick, delegate {
			OnFilterAttribute(BtnFilterEarth, TGHeroAttribute.Earth);
		});
		
		EventDelegate.Set(BtnFilterLight.onClick, delegate {
			OnFilterAttribute(BtnFilterLight, TGHeroAttribute.Light);
		});
		
		EventDelegate.Set(BtnFilterDark.onClick, delegate {
			OnFilterAttribute(BtnFilterDark, TGHeroAttribute.Dark);
		});
		
		// Filter Equip
		BtnFilterWeapon			= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_1").transform, "btn_Weapon").GetComponent<UIButton>();
		BtnFilterArmor			= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_1").transform, "btn_Armor").GetComponent<UIButton>();
		BtnFilterPendant		= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_1").transform, "btn_Pendant").GetComponent<UIButton>();
		
		EventDelegate.Set(BtnFilterWeapon.onClick, delegate {
			OnFilterEquip(BtnFilterWeapon, TGEquip.Weapon);
		});
		
		EventDelegate.Set(BtnFilterArmor.onClick, delegate {
			OnFilterEquip(BtnFilterArmor, TGEquip.Armor);
		});
		
		EventDelegate.Set(BtnFilterPendant.onClick, delegate {
			OnFilterEquip(BtnFilterPendant, TGEquip.Pendant);
		});
		
		
		
		// Sorting
		BtnSortGet		= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_2").transform, "btn_Get").GetComponent<UIButton>();
		BtnSortLevel	= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_2").transform, "btn_Level").GetComponent<UIButton>();
		BtnSortName		= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_2").transform, "btn_Name").GetComponent<UIButton>();
		BtnSortJob		= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_2").transform, "btn_Job").GetComponent<UIButton>();
		BtnSortRarity	= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_2").transform, "btn_Rarity").GetComponent<UIButton>();
		
		GameObject UserLevelObject, LatelyPlayObject;
		
		// Only these two sort buttons are optional: if the child is absent the field stays null,
		// and every later use tests it with Unity's object-to-bool conversion before touching it.
		UserLevelObject = TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_2").transform, "btn_UserLevel");
		if(UserLevelObject != null) {
			BtnSortUserLevel = UserLevelObject.GetComponent<UIButton>();
		}
		
		LatelyPlayObject = TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_2").transform, "btn_LatelyPlay");
		if(LatelyPlayObject != null) {
			BtnSortLatelyPlay = LatelyPlayObject.GetComponent<UIButton>();
		}	
		
		BtnSortHP		= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_2").transform, "btn_HP").GetComponent<UIButton>();
		BtnSortAtk		= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_2").transform, "btn_Atk").GetComponent<UIButton>();
		BtnSortAct		= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_2").transform, "btn_Act").GetComponent<UIButton>();
		BtnSortDef		= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_2").transform, "btn_Def").GetComponent<UIButton>();
		
		// A click changes nothing in TGSettings; the choice becomes a saved setting only when
		// OnChangeSort calls OKSetSortType.
		EventDelegate.Set(BtnSortGet.onClick, delegate {
			SortRadioButtonRefresh(SortBtnTotalType.Get);
		});
		
		EventDelegate.Set(BtnSortLevel.onClick, delegate {
			SortRadioButtonRefresh(SortBtnTotalType.Level);
		});
		
		EventDelegate.Set(BtnSortJob.onClick, delegate {
			SortRadioButtonRefresh(SortBtnTotalType.Job);
		});
		
		EventDelegate.Set(BtnSortName.onClick, delegate {
			SortRadioButtonRefresh(SortBtnTotalType.Name);
		});
		
		EventDelegate.Set(BtnSortRarity.onClick, delegate {
			SortRadioButtonRefresh(SortBtnTotalType.Rarity);
		});
		
		if(BtnSortUserLevel) {	
			EventDelegate.Set(BtnSortUserLevel.onClick, delegate {
				SortRadioButtonRefresh(SortBtnTotalType.UserLevel);
			});				
		}					
		
		if(BtnSortLatelyPlay) {	
			EventDelegate.Set(BtnSortLatelyPlay.onClick, delegate {
				SortRadioButtonRefresh(SortBtnTotalType.LatelyPlay);
			});				
		}				
		
		EventDelegate.Set(BtnSortHP.onClick, delegate {
			SortRadioButtonRefresh(SortBtnTotalType.HP);
		});
		
		EventDelegate.Set(BtnSortAtk.onClick, delegate {
			SortRadioButtonRefresh(SortBtnTotalType.Atk);
		});

		EventDelegate.Set(BtnSortAct.onClick, delegate {
			SortRadioButtonRefresh(SortBtnTotalType.Act);
		});
		
		EventDelegate.Set(BtnSortDef.onClick, delegate {
			SortRadioButtonRefresh(SortBtnTotalType.Def);
		});
	}

	/// <summary>
	/// Refreshs.
	/// </summary>
	private void Refresh()
	{
		// 벨류 데이터
		PopupTypeRefresh();
		
		// 필터 버튼 리프레시
		ClassFilterBtnRefresh();
		// These repaint the filter buttons from TGSettings, so the popup shows the flags as
		// stored, including changes made by earlier toggles or by OnDefaultValueSet.
		AttributeFilterBtnRefresh();
		EquipFilterBtnRefresh();

		// Assign value properly.
		OnAsDescendingBtnActive(TGSettings.Instance.FilterHeroSortisUpAsc);
	}

	/// <summary>
	/// Writes the localized caption for a sort type into Label. NA matches no case and leaves the
	/// label text unchanged; Lv lands on the Level case through its shared value.
	/// </summary>
	public static void SetSortText(TGSortPopup.SortBtnTotalType InStat, UILabel Label)
	{
		switch(InStat) {
			case TGSortPopup.SortBtnTotalType.Get:
				Label.text	= Localization.Get("UISortGet");
				break;
			case TGSortPopup.SortBtnTotalType.Level:
				Label.text	= Localization.Get("UISortLevel");
				break;
			case TGSortPopup.SortBtnTotalType.Name:
				Label.text	= Localization.Get("UISortName");
				break;
			case TGSortPopup.SortBtnTotalType.Job:
				Label.text	= Localization.Get("UISortJob");
				break;
			case TGSortPopup.SortBtnTotalType.UserLevel:
				Label.text	= Localization.Get("UISortUserLevel");
				break;
			case TGSortPopup.SortBtnTotalType.LatelyPlay:
				Label.text	= Localization.Get("UISortLatelyPlay");
				break;
			case TGSortPopup.SortBtnTotalType.Rarity:
				Label.text	= Localization.Get("UISortRarity");
				break;
			case TGSortPopup.SortBtnTotalType.HP:
				Label.text	= Localization.Get("UISortHP");
				break;
			case TGSortPopup.SortBtnTotalType.Atk:
				Label.text	= Localization.Get("UISortAtk");
				break;
			case TGSortPopup.SortBtnTotalType.Def:
				Label.text	= Localization.Get("UISortDef");
				break;
			case TGSortPopup.SortBtnTotalType.Act:
				Label.text	= Localization.Get("UISortAct");
				break;
		}
	}

	/// <summary>
	/// Entry point for showing the popup. InSortType is the window's saved choice; when it is NA,
	/// InitType is used instead and written into the per-window TGSettings field at once through
	/// OKSetSortType, so the window has a stored choice even if the popup is cancelled.
	/// </summary>
	public void OnShowPopup(GameObject _ParentObject, PopupType _ePopupType, SortBtnTotalType InSortType, SortBtnTotalType InitType)
	{
		// ParentObject receives the "OnChangeSort" message later, and ePopupType steers every
		// switch in this class, so both are set before anything else runs.
		ParentObject = _ParentObject;
		ePopupType = _ePopupType;

		// Init must run before OnAsDescendingBtnActive and SortRadioButtonRefresh, which use the
		// button fields it fills.
		if(!isInit) {
			Init();
		}

		root.SetActive(true);

		// Assign value properly.
		OnAsDescendingBtnActive(TGSettings.Instance.FilterHeroSortisUpAsc);

		// Example: InSortType NA with InitType Rarity sets SaveSortType to Rarity, commits it to
		// the window's setting, then marks the Rarity button as selected below.
		if(SortBtnTotalType.NA == InSortType) {
			InSortType = InitType;
			SaveSortType = InitType;
			OKSetSortType();
		}

		SortRadioButtonRefresh(InSortType);
		// Lays out the grids for ePopupType and repaints the filter and direction buttons; it
		// depends on Init having run and on ePopupType already being set.
		Refresh();
	}

	//-------------------------------------------------------------- Cancel
	private void OnCancelSort()
	{
		// Only hides the popup. Filter and direction changes were already written to TGSettings
		// and stay; only the pending sort in SaveSortType is left uncommitted.
		root.SetActive(false);
	}

	/// <summary>
	/// Popuptype1s the refresh.
	/// </summary>
	public void PopupTypeRefresh()
	{
		// Shows or hides filter grids and sort buttons for ePopupType. SortType1 takes Get, Level,
		// Rarity, Name and Job in that order, and SortType2 shows or hides the second sort grid.
		// Types without a case here, such as NA and TGWndBagageItemSearch, keep whatever layout
		// the last call left.
		switch(ePopupType)
		{
		// 종류 : 용병
		// 정렬 : 등급 레벨, 물공,마공,방무,마방,체력, 공속, 직업, 이름
		// 필터 : 속성, 전체직업
		case PopupType.TGWndHeroSelect:
				FilterType1();
				SortType1(true, true, true, true, true);
				SortType2(true);
			break;

		// 친구용병은 1개뿐
		case PopupType.TGWndFriendSelect:
		case PopupType.TGWndFriend:
		case PopupType.TGWndBattleSupport:
				FilterType1();
				// Friend windows show Level, Rarity and Job in the first sort grid; Get and Name
				// are hidden.
				SortType1(false, true, true, false, true);
				SortType2(true);
			break;

		// 종류 : 진급
		// 정렬 : 등급 레벨 30, 물공,마공,방무,마방,체력, 공속, 직업, 이름
		// 필터 : 속성, 전체직업
		case PopupType.TGWndHeroPromoteSelect:
		// 종류 : 한계돌파
		// 정렬 : 등급 레벨 50, 물공,마공,방무,마방,체력, 공속, 직업, 이름
		// 필터 : 속성, 전체직업
		case PopupType.TGWndHeroLimitExceedSelect:
		// 운명
		case PopupType.TGWndBiography:
				FilterType1();
				SortType1(true, true, true, true, true);
				SortType2(false);
			break;
		// 종류 : 돋보기
		// 정렬 : 등급 레벨 50, 물공,마공,방무,마방,체력, 공속, 이름
		// 필터 : 종류
		case PopupType.TGWndEquipItem:
		case PopupType.TGWndEquipmentSelect:
				// Equipment windows switch to the third filter grid and show only Level and Rarity
				// in the first sort grid.
				FilterType2();
				SortType1(false, true, true, false, false);
				SortType2(true);
			break;
		// 종류 : 한계돌파
		// 정렬 : 등급 레벨 50, 물공,마공,방무,마방,체력, 공속, 이름
		// 필터 : 종류
		case PopupType.TGWndEquipLimitExceedSelect:
				FilterType2();
				SortType1(false, true, true, false, false);
				SortType2(false);
			break;

		// 종류 : 돋보기
		// 정렬 : 등급, 획득
		// 필터 : 아이템, 원석
		case PopupType.TGWndItemBagageJewel:
				// Bag windows hide all three filter grids; the jewel window keeps Get and Rarity,
				// the item window only Get.
				FilterType3();
				SortType1(true, false, true, false, false);
				SortType2(false);
			break;
		// 종류 : 돋보기
		// 정렬 : 획득
		// 필터 : 아이템
		case PopupType.TGWndBagageUsingItem:
				FilterType3();
				SortType1(true, false, false, false, false);
				SortType2(false);
			break;
		}
	}

	/// <summary>
	/// Filters the type1.
	/// </summary>
	public void FilterType1()
	{
		// Shows filter grids 1 and 2 and hides grid 3; the three FilterType methods differ only in
		// these three flags.
		Transform FilterType			= TGUtil.GetChild(PopupType1.transform, "grpSort_1").transform;
		TGUtil.GetChild(FilterType, "Grid1").SetActive(true);
		TGUtil.GetChild(FilterType, "Grid2").SetActive(true);
		TGUtil.GetChild(FilterType, "Grid3").SetActive(false);
	}

	/// <summary>
	/// Filters the type2.
	/// </summary>
	public void FilterType2()
	{
		Transform FilterType			= TGUtil.GetChild(PopupType1.transform, "grpSort_1").transform;
		TGUtil.GetChild(FilterType, "Grid1").SetActive(false);
		TGUtil.GetChild(FilterType, "Grid2").SetActive(false);
		TGUtil.GetChild(FilterType, "Grid3").SetActive(true);
	}

	/// <summary>
	/// Filters the type3.
	/// </summary>
	public void FilterType3()
	{
		// Hides all three filter grids, leaving no filter buttons visible.
		Transform FilterType			= TGUtil.GetChild(PopupType1.transform, "grpSort_1").transform;
		TGUtil.GetChild(FilterType, "Grid1").SetActive(false);
		TGUtil.GetChild(FilterType, "Grid2").SetActive(false);
		TGUtil.GetChild(FilterType, "Grid3").SetActive(false);
	}

	/// <summary>
	/// Sorts the type1.
	/// </summary>
	/// <param name="isGet">If set to <c>true</c> is get.</param>
	/// <param name="isLevel">If set to <c>true</c> is level.</param>
	/// <param name="isRarity">If set to <c>true</c> is rarity.</param>
	/// <param name="isName">If set to <c>true</c> is name.</param>
	/// <param name="isJob">If set to <c>true</c> is job.</param>
	public void SortType1(bool isGet, bool isLevel, bool isRarity, bool isName, bool isJob)
	{
		// Turns each named button in grpSort_2/Grid1 on or off, then calls UIGrid.Reposition so
		// the grid lays out its children again after the visibility change.
		Transform SortType				= TGUtil.GetChild(TGUtil.GetChild(PopupType1.transform, "grpSort_2").transform, "Grid1").transform;
		TGUtil.GetChild(SortType, "btn_Get").SetActive(isGet);
		TGUtil.GetChild(SortType, "btn_Level").SetActive(isLevel);
		TGUtil.GetChild(SortType, "btn_Rarity").SetActive(isRarity);
		TGUtil.GetChild(SortType, "btn_Name").SetActive(isName);
		TGUtil.GetChild(SortType, "btn_Job").SetActive(isJob);
		SortType.GetComponent<UIGrid>().Reposition();
	}

	/// <summary>
	/// Sorts the type2.
	/// </summary>
	/// <param name="isActive">If set to <c>true</c> is active.</param>
	public void SortType2(bool isActive)
	{
		// Shows or hides the whole second sort grid in one step.
		Transform SortType				= TGUtil.GetChild(PopupType1.transform, "grpSort_2").transform;
		TGUtil.GetChild(SortType, "Grid2").SetActive(isActive);
	}

	/// <summary>
	/// Raises the default value set event.
	/// Set Values for PopType...
	/// </summary>
	public void OnDefaultValueSet()
	{
		// 필터세팅
		switch(ePopupType)
		{
		// The first switch restores every filter flag of the popup's group to true, so nothing is
		// filtered out; the Assassin button's flag is FilterThief. Bag types and unlisted types
		// leave the filters alone.
		case PopupType.TGWndHeroSelect:
		case PopupType.TGWndHeroPromoteSelect:
		case PopupType.TGWndHeroLimitExceedSelect:
		case PopupType.TGWndBiography:
				TGSettings.Instance.FilterFire		= true;
				TGSettings.Instance.FilterAqua		= true;
				TGSettings.Instance.FilterEarth		= true;
				TGSettings.Instance.FilterLight		= true;
				TGSettings.Instance.FilterDark		= true;

				TGSettings.Instance.FilterWarrior	= true;
				TGSettings.Instance.FilterKnight	= true;
				TGSettings.Instance.FilterArcher	= true;
				TGSettings.Instance.FilterThief		= true;
				TGSettings.Instance.FilterWizard	= true;
				TGSettings.Instance.FilterCleric	= true;
				break;
		case PopupType.TGWndEquipItem:
		case PopupType.TGWndEquipmentSelect:
		case PopupType.TGWndEquipLimitExceedSelect:
				TGSettings.Instance.FilterWeapon	= true;
				TGSettings.Instance.FilterArmor		= true;
				TGSettings.Instance.FilterPendant	= true;
				break;
		// Friend windows get their own flag set, leaving the hero flags as they were.
		case PopupType.TGWndFriendSelect:
		case PopupType.TGWndFriend:
		case PopupType.TGWndBattleSupport:
				TGSettings.Instance.FilterFireFriend		= true;
				TGSettings.Instance.FilterAquaFriend		= true;
				TGSettings.Instance.FilterEarthFriend		= true;
				TGSettings.Instance.FilterLightFriend		= true;
				TGSettings.Instance.FilterDarkFriend		= true;
				
				TGSettings.Instance.FilterWarriorFriend	= true;
				TGSettings.Instance.FilterKnightFriend	= true;
				TGSettings.Instance.FilterArcherFriend	= true;
				TGSettings.Instance.FilterThiefFriend		= true;
				TGSettings.Instance.FilterWizardFriend	= true;
				TGSettings.Instance.FilterClericFriend	= true;
				break;
		case PopupType.TGWndItemBagageJewel:
				break;
		case PopupType.TGWndBagageUsingItem:
				break;
		}
		
		// 정렬타입
		switch(ePopupType)
		{
		// The second switch resets the per-window sort setting to Rarity, or to Get for the item
		// bag, writing straight into TGSettings; SortRadioButtonRefresh then marks that button and
		// sets SaveSortType to match.
		case PopupType.NA:
				break;

		case PopupType.TGWndHeroSelect:
				TGSettings.Instance.HeroSelectSortType		= SortBtnTotalType.Rarity;
				SortRadioButtonRefresh(TGSettings.Instance.HeroSelectSortType);
				break;
		case PopupType.TGWndHeroPromoteSelect:
				TGSettings.Instance.HeroPromoteSelectSortType= SortBtnTotalType.Rarity;
				SortRadioButtonRefresh(TGSettings.Instance.HeroPromoteSelectSortType);
				break;
		case PopupType.TGWndHeroLimitExceedSelect:
				TGSettings.Instance.HeroLimitExceedSelectSortType = SortBtnTotalType.Rarity;
				SortRadioButtonRefresh(TGSettings.Instance.HeroLimitExceedSelectSortType);
				break;
		case PopupType.TGWndEquipItem:
				TGSettings.Instance.EquipItemSortType	= SortBtnTotalType.Rarity;
				SortRadioButtonRefresh(TGSettings.Instance.EquipItemSortType);
				break;
		case PopupType.TGWndEquipmentSelect:
				TGSettings.Instance.EquipmentSelectSortType= SortBtnTotalType.Rarity;
				SortRadioButtonRefresh(TGSettings.Instance.EquipmentSelectSortType);
				break;
		case PopupType.TGWndEquipLimitExceedSelect:
				TGSettings.Instance.EquipLimitExceedSelectSortType= SortBtnTotalType.Rarity;
				SortRadioButtonRefresh(TGSettings.Instance.EquipLimitExceedSelectSortType);
				break;
		case PopupType.TGWndItemBagageJewel:
				TGSettings.Instance.ItemBagageJewelSortType	= SortBtnTotalType.Rarity;
				SortRadioButtonRefresh(TGSettings.Instance.ItemBagageJewelSortType);
				break;
		case PopupType.TGWndBagageUsingItem:
				TGSettings.Instance.ItemBagageUsingItemSortType	= SortBtnTotalType.Get;
				SortRadioButtonRefresh(TGSettings.Instance.ItemBagageUsingItemSortType);
				break;
		case PopupType.TGWndFriendSelect:
				TGSettings.Instance.FriendSelectSortType	= SortBtnTotalType.Rarity;
				SortRadioButtonRefresh(TGSettings.Instance.FriendSelectSortType);
				break;
		case PopupType.TGWndBiography:
				TGSettings.Instance.BioGraphySortType	= SortBtnTotalType.Rarity;
				SortRadioButtonRefresh(TGSettings.Instance.BioGraphySortType);
				break;
		case PopupType.TGWndFriend:
				TGSettings.Instance.FriendSortType	= SortBtnTotalType.Rarity;
				SortRadioButtonRefresh(TGSettings.Instance.FriendSortType);
				break;
		case PopupType.TGWndBattleSupport:
				TGSettings.Instance.BattleSupportSortType	= SortBtnTotalType.Rarity;
				SortRadioButtonRefresh(TGSettings.Instance.BattleSupportSortType);
				break;
		}

		// The default direction is the false state of the switch; Refresh below applies it to the
		// two direction buttons.
		TGSettings.Instance.FilterHeroSortisUpAsc = false;

		// Nothing here saves prefs or notifies ParentObject; those happen only in OnChangeSort.
		Refresh();
	}

	/// <summary>
	/// Raises the change sort event.
	/// </summary>
	public void OnChangeSort()
	{
		// Commits the pending SaveSortType into the per-window setting for ePopupType before
		// repainting.
		OKSetSortType();
		
		Refresh();

		// Persists every TGSettings change made while the popup was open, filters and direction
		// included.
		TGSettings.Instance.SavePrefs();

		// Unity's SendMessage calls a method named OnChangeSort on the components of ParentObject;
		// it runs after the settings are saved, so the receiver sees the new values.
		ParentObject.SendMessage("OnChangeSort");
		
		// Hidden last, after SendMessage has returned from the receiver.
		root.SetActive(false);
	}

	/// <summary>
	/// Raises the filter attribute event.
	/// </summary>
	/// <param name="btn">Button.</param>
	/// <param name="type">Type.</param>
	private void OnFilterAttribute(UIButton btn, TGHeroAttribute type)
	{
		// Flips the attribute flag in the hero or friend set chosen by ePopupType and repaints the
		// clicked button with the new value; any other popup type ignores the click.
		switch(ePopupType)
		{
		case PopupType.TGWndHeroSelect:
		case PopupType.TGWndHeroPromoteSelect:
		case PopupType.TGWndHeroLimitExceedSelect:
		case PopupType.TGWndBiography:
				switch(type) {
				case TGHeroAttribute.Fire:
						TGSettings.Instance.FilterFire = !TGSettings.Instance.FilterFire;
						BtnSpriteSet(btn, TGSettings.Instance.FilterFire);
						break;
				case TGHeroAttribute.Aqua:
						TGSettings.Instance.FilterAqua = !TGSettings.Instance.FilterAqua;
						BtnSpriteSet(btn, TGSettings.Instance.FilterAqua);
						break;

				case TGHeroAttribute.Earth:
						TGSettings.Instance.FilterEarth = !TGSettings.Instance.FilterEarth;
						BtnSpriteSet(btn, TGSettings.Instance.FilterEarth);
						break;

				case TGHeroAttribute.Light:
						TGSettings.Instance.FilterLight = !TGSettings.Instance.FilterLight;
						BtnSpriteSet(btn, TGSettings.Instance.FilterLight);
						break;

				case TGHeroAttribute.Dark:
						TGSettings.Instance.FilterDark = !TGSettings.Instance.FilterDark;
						BtnSpriteSet(btn, TGSettings.Instance.FilterDark);
						break;
				}
				break;

		case PopupType.TGWndFriendSelect:
		case PopupType.TGWndFriend:
		case PopupType.TGWndBattleSupport:
				switch(type) {
				case TGHeroAttribute.Fire:
						TGSettings.Instance.FilterFireFriend = !TGSettings.Instance.FilterFireFriend;
						BtnSpriteSet(btn, TGSettings.Instance.FilterFireFriend);
						break;
				case TGHeroAttribute.Aqua:
						TGSettings.Instance.FilterAquaFriend = !TGSettings.Instance.FilterAquaFriend;
						BtnSpriteSet(btn, TGSettings.Instance.FilterAquaFriend);
						break;
				
				case TGHeroAttribute.Earth:
						TGSettings.Instance.FilterEarthFriend = !TGSettings.Instance.FilterEarthFriend;
						BtnSpriteSet(btn, TGSettings.Instance.FilterEarthFriend);
						break;
				
				case TGHeroAttribute.Light:
						TGSettings.Instance.FilterLightFriend = !TGSettings.Instance.FilterLightFriend;
						BtnSpriteSet(btn, TGSettings.Instance.FilterLightFriend);
						break;
				
				case TGHeroAttribute.Dark:
						TGSettings.Instance.FilterDarkFriend = !TGSettings.Instance.FilterDarkFriend;
						BtnSpriteSet(btn, TGSettings.Instance.FilterDarkFriend);
						break;
				}
				break;
		}
	}
	
	/// <summary>
	/// Raises the filter equip event.
	/// </summary>
	/// <param name="btn">Button.</param>
	/// <param name="type">Type.</param>
	private void OnFilterEquip(UIButton btn, TGEquip type)
	{
		// Toggles the equipment part flag and repaints the button; these flags are shared by every
		// popup type.
		switch(type) {
		case TGEquip.Weapon:
				TGSettings.Instance.FilterWeapon = !TGSettings.Instance.FilterWeapon;
				BtnSpriteSet(btn, TGSettings.Instance.FilterWeapon);
				break;
		case TGEquip.Armor:
				TGSettings.Instance.FilterArmor = !TGSettings.Instance.FilterArmor;
				BtnSpriteSet(btn, TGSettings.Instance.FilterArmor);
				break;	
		case TGEquip.Pendant:
				TGSettings.Instance.FilterPendant = !TGSettings.Instance.FilterPendant;
				BtnSpriteSet(btn, TGSettings.Instance.FilterPendant);
				break;
		}
	}

	/// <summary>
	/// Classs the filter image.
	/// </summary>
	private void ClassFilterBtnRefresh()
	{
		// Paints each class button from the flag set of the popup's group; other types leave the
		// buttons as last painted.
		switch(ePopupType)
		{
		case PopupType.TGWndHeroSelect:
		case PopupType.TGWndHeroPromoteSelect:
		case PopupType.TGWndHeroLimitExceedSelect:
		case PopupType.TGWndBiography:
				BtnSpriteSet(BtnFilterWarrior,	TGSettings.Instance.FilterWarrior);
				BtnSpriteSet(BtnFilterKnight,	TGSettings.Instance.FilterKnight);
				BtnSpriteSet(BtnFilterArcher,	TGSettings.Instance.FilterArcher);
				// The Assassin button reads FilterThief, matching OnFilterClass and IsJobFilter.
				BtnSpriteSet(BtnFilterAssassin,	TGSettings.Instance.FilterThief);
				BtnSpriteSet(BtnFilterWizard,	TGSettings.Instance.FilterWizard);
				BtnSpriteSet(BtnFilterCleric,	TGSettings.Instance.FilterCleric);
				break;
		case PopupType.TGWndFriendSelect:
		case PopupType.TGWndFriend:
		case PopupType.TGWndBattleSupport:
				BtnSpriteSet(BtnFilterWarrior,	TGSettings.Instance.FilterWarriorFriend);
				BtnSpriteSet(BtnFilterKnight,	TGSettings.Instance.FilterKnightFriend);
				BtnSpriteSet(BtnFilterArcher,	TGSettings.Instance.FilterArcherFriend);
				BtnSpriteSet(BtnFilterAssassin,	TGSettings.Instance.FilterThiefFriend);
				BtnSpriteSet(BtnFilterWizard,	TGSettings.Instance.FilterWizardFriend);
				BtnSpriteSet(BtnFilterCleric,	TGSettings.Instance.FilterClericFriend);
				break;
		}
	}

	/// <summary>
	/// Attributes the filter image.
	/// </summary>
	private void AttributeFilterBtnRefresh()
	{
		// Same as the class buttons, for the five attribute flags.
		switch(ePopupType)
		{
		case PopupType.TGWndHeroSelect:
		case PopupType.TGWndHeroPromoteSelect:
		case PopupType.TGWndHeroLimitExceedSelect:
		case PopupType.TGWndBiography:
				BtnSpriteSet(BtnFilterFire,		TGSettings.Instance.FilterFire);
				BtnSpriteSet(BtnFilterAqua,		TGSettings.Instance.FilterAqua);
				BtnSpriteSet(BtnFilterEarth,	TGSettings.Instance.FilterEarth);
				BtnSpriteSet(BtnFilterLight,	TGSettings.Instance.FilterLight);
				BtnSpriteSet(BtnFilterDark,		TGSettings.Instance.FilterDark);
				break;
		case PopupType.TGWndFriendSelect:
		case PopupType.TGWndFriend:
		case PopupType.TGWndBattleSupport:
				BtnSpriteSet(BtnFilterFire,		TGSettings.Instance.FilterFireFriend);
				BtnSpriteSet(BtnFilterAqua,		TGSettings.Instance.FilterAquaFriend);
				BtnSpriteSet(BtnFilterEarth,	TGSettings.Instance.FilterEarthFriend);
				BtnSpriteSet(BtnFilterLight,	TGSettings.Instance.FilterLightFriend);
				BtnSpriteSet(BtnFilterDark,		TGSettings.Instance.FilterDarkFriend);
				break;
		}
	}

	/// <summary>
	/// Equips the filter image.
	/// </summary>
	private void EquipFilterBtnRefresh()
	{
		// Repaints the three part buttons from the shared flags, whatever the popup type.
		BtnSpriteSet(BtnFilterWeapon,	TGSettings.Instance.FilterWeapon);
		BtnSpriteSet(BtnFilterArmor,	TGSettings.Instance.FilterArmor);
		BtnSpriteSet(BtnFilterPendant,	TGSettings.Instance.FilterPendant);
	}

	/// <summary>
	/// Refreshes the radio button.
	/// </summary>
	public void SortRadioButtonRefresh(SortBtnTotalType InSortType)
	{
		// ZERO CHECK IS PROBLEM!
		BtnSortGet.isEnabled					= !(SortBtnTotalType.Get	== InSortType);
		// Radio behaviour: the button matching InSortType is disabled and gets the ON sprite,
		// every other one is enabled with the OFF sprite. Example: InSortType Level leaves
		// BtnSortLevel disabled with CommonONDefault and all others clickable with
		// CommonOFFDefault. NA matches no button, so all are enabled and OFF.
		BtnSpriteSet(BtnSortGet,		!BtnSortGet.isEnabled);

		BtnSortLevel.isEnabled					= !(SortBtnTotalType.Level	== InSortType);
		BtnSpriteSet(BtnSortLevel,		!BtnSortLevel.isEnabled);

		BtnSortJob.isEnabled					= !(SortBtnTotalType.Job == InSortType);
		BtnSpriteSet(BtnSortJob,		!BtnSortJob.isEnabled);

		BtnSortName.isEnabled					= !(SortBtnTotalType.Name	== InSortType);
		BtnSpriteSet(BtnSortName,		!BtnSortName.isEnabled);
		
		// Rarity is hidden for the item bag window and shown again for any other type, because the
		// same popup object is reused across types.
		if(ePopupType == PopupType.TGWndBagageUsingItem)
		{
			BtnSortRarity.gameObject.SetActive(false);
		}
		else
		{
			BtnSortRarity.gameObject.SetActive(true);
		}

		BtnSortRarity.isEnabled					= !(SortBtnTotalType.Rarity	== InSortType);
		BtnSpriteSet(BtnSortRarity,		!BtnSortRarity.isEnabled);

		// 상당부분 렌더러이미지 같은 버튼은 죽었다가 다시 살아나면 스킨기본색인 BACK으로
		// 색상이 초기화 되버리는 문제 발생.해결책 - 버튼체크 갈때 SetActive 초기화별도해주기.

		if(BtnSortUserLevel) {		
			// Runs only when the optional button was found in Init.
			BtnSortUserLevel.isEnabled				= !(SortBtnTotalType.UserLevel	== InSortType);
			BtnSpriteSet(BtnSortUserLevel,	!BtnSortUserLevel.isEnabled);
		}			

		if(BtnSortLatelyPlay) {	
			BtnSortLatelyPlay.isEnabled				= !(SortBtnTotalType.LatelyPlay	== InSortType);
			BtnSpriteSet(BtnSortLatelyPlay,	!BtnSortLatelyPlay.isEnabled);
		}
		
		BtnSortHP.isEnabled				= !(SortBtnTotalType.HP	== InSortType);
		BtnSpriteSet(BtnSortHP,		!BtnSortHP.isEnabled);

		BtnSortDef.isEnabled			= !(SortBtnTotalType.Def	== InSortType);
		BtnSpriteSet(BtnSortDef,	!BtnSortDef.isEnabled);

		BtnSortAtk.isEnabled				= !(SortBtnTotalType.Atk == InSortType);
		BtnSpriteSet(BtnSortAtk,			!BtnSortAtk.isEnabled);

		BtnSortAct.isEnabled				= !(SortBtnTotalType.Act == InSortType);
		BtnSpriteSet(BtnSortAct, !BtnSortAct.isEnabled);

		// The pending choice; OKSetSortType reads it when the user confirms.
		SaveSortType			= InSortType;
	}

	/// <summary>
	/// ZERO CHECK IS PROBLEM!
	/// </summary>
	private void OKSetSortType()
	{
		// Copies SaveSortType into the one TGSettings field belonging to ePopupType; NA and
		// TGWndBagageItemSearch have no field here and write nothing.
		switch(ePopupType) {
		case PopupType.TGWndHeroSelect:
				TGSettings.Instance.HeroSelectSortType		= SaveSortType;
				break;
		case PopupType.TGWndHeroPromoteSelect:
				TGSettings.Instance.HeroPromoteSelectSortType= SaveSortType;
				break;
		case PopupType.TGWndHeroLimitExceedSelect:
				TGSettings.Instance.HeroLimitExceedSelectSortType = SaveSortType;
				break;
		case PopupType.TGWndEquipItem:
				TGSettings.Instance.EquipItemSortType	= SaveSortType;
				break;
		case PopupType.TGWndEquipmentSelect:
				TGSettings.Instance.EquipmentSelectSortType= SaveSortType;
				break;
		case PopupType.TGWndEquipLimitExceedSelect:
				TGSettings.Instance.EquipLimitExceedSelectSortType= SaveSortType;
				break;
		case PopupType.TGWndItemBagageJewel:
				TGSettings.Instance.ItemBagageJewelSortType	= SaveSortType;
				break;
		case PopupType.TGWndBagageUsingItem:
				TGSettings.Instance.ItemBagageUsingItemSortType	= SaveSortType;
				break;
		case PopupType.TGWndFriendSelect:
				TGSettings.Instance.FriendSelectSortType	= SaveSortType;
				break;
		case PopupType.TGWndBiography:
				TGSettings.Instance.BioGraphySortType	= SaveSortType;
				break;
		case PopupType.TGWndFriend:
				TGSettings.Instance.FriendSortType	= SaveSortType;
				break;
		case PopupType.TGWndBattleSupport:
				TGSettings.Instance.BattleSupportSortType	= SaveSortType;
				break;
		}
	}

	/// <summary>
	/// Hero the filter reset Temporary Version.
	/// </summary>
	public void FilterReset()
	{

	}

	/// <summary>
	/// Flips the class flag in the hero or friend set and repaints the clicked button; the Assassin
	/// value toggles FilterThief or FilterThiefFriend.
	/// </summary>
	private void OnFilterClass(UIButton btn, TGHeroSortClass type)
	{
		switch(ePopupType)
		{
		case PopupType.TGWndHeroSelect:
		case PopupType.TGWndHeroPromoteSelect:
		case PopupType.TGWndHeroLimitExceedSelect:
		case PopupType.TGWndBiography:
				switch(type) {
				case TGHeroSortClass.Warrior:
						TGSettings.Instance.FilterWarrior = !TGSettings.Instance.FilterWarrior;
						BtnSpriteSet(btn, TGSettings.Instance.FilterWarrior);
						break;
				case TGHeroSortClass.Knight:
						TGSettings.Instance.FilterKnight = !TGSettings.Instance.FilterKnight;
						BtnSpriteSet(btn, TGSettings.Instance.FilterKnight);
						break;
				case TGHeroSortClass.Archer:
						TGSettings.Instance.FilterArcher = !TGSettings.Instance.FilterArcher;
						BtnSpriteSet(btn, TGSettings.Instance.FilterArcher);
						break;
				case TGHeroSortClass.Assassin:
						TGSettings.Instance.FilterThief = !TGSettings.Instance.FilterThief;
						BtnSpriteSet(btn, TGSettings.Instance.FilterThief);
						break;
				case TGHeroSortClass.Wizard:
						TGSettings.Instance.FilterWizard = !TGSettings.Instance.FilterWizard;
						BtnSpriteSet(btn, TGSettings.Instance.FilterWizard);
						break;
				case TGHeroSortClass.Cleric:
						TGSettings.Instance.FilterCleric = !TGSettings.Instance.FilterCleric;
						BtnSpriteSet(btn, TGSettings.Instance.FilterCleric);
						break;
				}
				break;

		case PopupType.TGWndFriendSelect:
		case PopupType.TGWndFriend:
		case PopupType.TGWndBattleSupport:
				switch(type) {
				case TGHeroSortClass.Warrior:
						TGSettings.Instance.FilterWarriorFriend = !TGSettings.Instance.FilterWarriorFriend;
						BtnSpriteSet(btn, TGSettings.Instance.FilterWarriorFriend);
						break;
				case TGHeroSortClass.Knight:
						TGSettings.Instance.FilterKnightFriend = !TGSettings.Instance.FilterKnightFriend;
						BtnSpriteSet(btn, TGSettings.Instance.FilterKnightFriend);
						break;
				case TGHeroSortClass.Archer:
						TGSettings.Instance.FilterArcherFriend = !TGSettings.Instance.FilterArcherFriend;
						BtnSpriteSet(btn, TGSettings.Instance.FilterArcherFriend);
						break;
				case TGHeroSortClass.Assassin:
						TGSettings.Instance.FilterThiefFriend = !TGSettings.Instance.FilterThiefFriend;
						BtnSpriteSet(btn, TGSettings.Instance.FilterThiefFriend);
						break;
				case TGHeroSortClass.Wizard:
						TGSettings.Instance.FilterWizardFriend = !TGSettings.Instance.FilterWizardFriend;
						BtnSpriteSet(btn, TGSettings.Instance.FilterWizardFriend);
						break;
				case TGHeroSortClass.Cleric:
						TGSettings.Instance.FilterClericFriend = !TGSettings.Instance.FilterClericFriend;
						BtnSpriteSet(btn, TGSettings.Instance.FilterClericFriend);
						break;
				}
				break;
		}
	}

	/// <summary>
	/// Ons the button sprite.
	/// </summary>
	/// <param name="btn">Button.</param>
	/// <param name="isCheck">If set to <c>true</c> is check.</param>
	private void BtnSpriteSet(UIButton btn, bool isCheck)
	{
		// Clears the pressed and hover sprite names, then sets normalSprite to the ON name when
		// isCheck is true and to the OFF name otherwise.
		btn.pressedSprite = null;
		btn.hoverSprite = null;
		if(isCheck)
		{
			btn.normalSprite = CommonONDefault;
		}
		else
		{
			btn.normalSprite = CommonOFFDefault;
		}
	}

	/// <summary>
	/// Larges the button sprite set.
	/// </summary>
	/// <param name="btn">Button.</param>
	/// <param name="isCheck">If set to <c>true</c> is check.</param>
	private void LargeBtnSpriteSet(UIButton btn, bool isCheck)
	{
		// The mapping is the reverse of BtnSpriteSet: isCheck false picks the large ON sprite.
		// OnAsDescendingBtnActive passes true for the button that is not selected, so the selected
		// one ends up ON.
		btn.pressedSprite = null;
		btn.hoverSprite = null;
		if(!isCheck)
		{
			btn.normalSprite = LargeONDefault;
		}
		else
		{
			btn.normalSprite = LargeOFFDefault;
		}
	}

	/// <summary>
	/// Raises the as descending button active event.
	/// </summary>
	/// <param name="isCheck">If set to <c>true</c> is check.</param>
	public void OnAsDescendingBtnActive(bool isCheck)
	{	
		// Stores the direction in TGSettings, where CheckUpAscending reads it on every CompareToEX
		// call. Example: isCheck true disables the ascending button and paints it ON, while the
		// descending button stays clickable with the OFF sprite; false does the reverse.
		TGSettings.Instance.FilterHeroSortisUpAsc = isCheck;
		BtnUpAscending.isEnabled		= !isCheck;
		LargeBtnSpriteSet(BtnUpAscending, !isCheck);
		BtnDownDescending.isEnabled	= isCheck;
		LargeBtnSpriteSet(BtnDownDescending,	isCheck);
	}
}
