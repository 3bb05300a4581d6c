/*
 * Hero selection window. Awake wires the buttons and hands the list view its prefab and two
 * callbacks. Show takes the disabled and highlighted hero id lists plus a raid flag, resets both
 * special modes, and calls Refresh(true). That rebuilds SlotList from the unfiltered heroes, which
 * the list view then reads through OnGetItemCount and OnUpdateItem. Tapping a portrait reaches
 * OnSelectCharacter by name, and the action depends on the top bar's previous window.
 * SelectedCharacterID doubles as a pending-selection guard that Refresh resets to -1, and the
 * "HomeUIHeroFixed" PlayerPrefs key holds the home-fixed hero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// Window behind the hero list. Several handlers are reached only by name through EventDelegate or
/// the portrait's TargetFunction, so renaming them silently breaks those bindings.
/// </summary>
public class TGWndHeroSelect : TGWndBase
{
    [NonSerialized] [HideInInspector]
    public GameObject Root;
    private GameObject CharSelectItemPrefab;
    /// <summary>
    /// Stat that each portrait shows. OnChangeSort sets it from the sort type, and OnInfoChange
    /// cycles it.
    /// </summary>
    private TGEnums.StatTypes CurrentStat;
    
    public TGListView m_ListView;
    [NonSerialized] [HideInInspector]
    public bool HomeFixedHeroMode = false;
    /// <summary>
    /// Cache of the "HomeUIHeroFixed" PlayerPrefs value refreshed by GetUpdateHomeFixedHero; 0
    /// means no hero is fixed.
    /// </summary>
    public static long HomeFixedHeroID = 0;
    /// <summary>
    /// Chooses the raid party over the normal party when the sort label is built, and is passed to
    /// every portrait.
    /// </summary>
    private bool isRaidParty = false;

    private GameObject HeroChangeOnBtn;
    private GameObject HeroChangeOffBtn;
    private GameObject HeroChangePaneRed;
    private GameObject HeroExtendSlot;
    private UILabel LabelSortBtn;
    private UIButton InfoChangeBtn;
    private UIButton HomeFixedHeroBtn;
    private UIButton HomeFixedHeroCancelBtn;
    private UILabel HeroCntTitle;
    private UILabel HeroCntNum;
    private UILabel lblEmptyText;

    public delegate void SelectDelegate(List<long> InSelectedCharacters);
    public delegate void RemoveDelegate();
    public delegate void BackDelegate();
    private SelectDelegate Select;
    private RemoveDelegate Remove;
    private BackDelegate Back;
    
	[NonSerialized] [HideInInspector]
	public bool IsSlotPrefabLoaded = false;

	/// <summary>
	/// Heroes that passed the filter at the last Initialize, in TGHeroes order; a list view row
	/// index maps directly into this list.
	/// </summary>
	public List<TGHeroes.TGHeroSlot> SlotList = new List<TGHeroes.TGHeroSlot>();
    /// <summary>
    /// -1 means nothing is selected. The info, equip and training handlers and the long-press
    /// handler check it before starting a transition.
    /// </summary>
    private long SelectedCharacterID = -1;
    /// <summary>
    /// Hero ids copied in Show and drawn as highlighted in each portrait.
    /// </summary>
    private List<long> PositiveList = new List<long>();
    /// <summary>
    /// Hero ids copied in Show and drawn as disabled, except in home-fixed mode.
    /// </summary>
    private List<long> DisableList = new List<long>();

    /// <summary>
    /// True while the clear toggle is on; it blocks OnInfoChange and OnHomeUIFixedHero.
    /// </summary>
    private bool _isClearToggle = false;
    public bool IsClearToggle { get { return _isClearToggle; } }
    public bool IsShow()
    {   
        return Root.activeSelf;         
    }
    
	/// <summary>
	/// Weak reference, so Instance returns null once this window has been destroyed and collected,
	/// rather than keeping it alive.
	/// </summary>
	private static System.WeakReference s_Instance = new System.WeakReference(null);
	public static TGWndHeroSelect Instance
	{
		get { return (TGWndHeroSelect)s_Instance.Target; }
	}
    void Awake()
    {
		// Registered first, because OnSelectCharacter reaches this window through Instance.
		s_Instance.Target = this;
        Root = TGUtil.GetChild(transform, "root");
		// Hidden until Show or Initialize activates it.
		Root.SetActive(false);
        // "OnSort" is bound by name, so the string must match the private method below.
        TGUtil.GetChild(transform, "btn_Sort_Change").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnSort"));
		LabelSortBtn = TGUtil.GetChild(TGUtil.GetChild(transform, "grp_SortDisplay").transform, "lbl_Text").GetComponent<UILabel>();
        InfoChangeBtn = TGUtil.GetChild(transform, "btn_Information_Change").GetComponent<UIButton>();
        EventDelegate.Set(InfoChangeBtn.onClick, new EventDelegate.Callback(() => { OnInfoChange(); }));
        HomeFixedHeroBtn = TGUtil.GetChild(transform, "btn_HomeUIFixedHero").GetComponent<UIButton>();
        EventDelegate.Set(HomeFixedHeroBtn.onClick, new EventDelegate.Callback(() => { OnHomeUIFixedHero(true); }));
        HomeFixedHeroCancelBtn = TGUtil.GetChild(transform, "btn_HomeUIFixedHeroCancel").GetComponent<UIButton>();
        EventDelegate.Set(HomeFixedHeroCancelBtn.onClick, new EventDelegate.Callback(() => { OnHomeUIFixedHero(false); }));
        
        HeroChangeOnBtn = TGUtil.GetChild(transform, "btn_hero_ClearOn");
        EventDelegate.Set(HeroChangeOnBtn.GetComponent<UIButton>().onClick, new EventDelegate.Callback(() => { OnHeroTogleOn(); }));
        HeroChangeOffBtn = TGUtil.GetChild(transform, "btn_hero_ClearOff");
        EventDelegate.Set(HeroChangeOffBtn.GetComponent<UIButton>().onClick, new EventDelegate.Callback(() => { OnHeroTogleOff(); }));
        // The on and off clear buttons are shown one at a time; the off one starts hidden.
        HeroChangeOffBtn.SetActive(false);
        HeroChangePaneRed = TGUtil.GetChild(transform, "CenterPane_Red");

        HeroCntTitle = TGUtil.GetChild(TGUtil.GetChild(transform, "grp_Hero_Num").transform, "lbl_TextTitle").GetComponent<UILabel>();
        HeroCntNum = TGUtil.GetChild(TGUtil.GetChild(transform, "grp_Hero_Num").transform, "lbl_Text").GetComponent<UILabel>();
        
        lblEmptyText = TGUtil.GetChild(transform, "lbl_Empty").GetComponent<UILabel>();
        
        
        // The button on the shared prefab is disabled before the list view clones it, so every row
        // starts with that button off.
        CharSelectItemPrefab = TGLoader.Load("UI/UI_new/UIWiz_HeroSlots", "prf") as GameObject;
        CharSelectItemPrefab.GetComponent<UIButton>().enabled = false;
        m_ListView.m_pfItem 			= CharSelectItemPrefab;
        // The list view pulls its row count and row contents from these callbacks, both of which
        // read SlotList.
        m_ListView.OnUpdateItem 		= OnUpdateItem;
        m_ListView.OnGetItemCount		= OnGetItemCount;
    }
	void OnDestroy()
	{
        m_ListView = null;
	}
	public override void Clear ()
	{
		
	}

    private void OnPurchaseCashOK()
    {
        // Buys shop item 1; the reply is handled by OnResponsePurchaseCash.
        TGWWW.Instance.RequestHttp(new TGPacketBuyShopItem(1), OnResponsePurchaseCash, true);
    }
    private void OnResponsePurchaseCash(bool Success, JsonData Recv)
    {
        // When "ret" is true, the "userinfo" field is itself a JSON string, parsed again here and
        // applied to the user's goods. Refresh() without resort updates only the labels.
        bool bRet = (bool)Recv["ret"];
        if (bRet)
        {
            TGMasterInfos.Instance.UpdateUserGoods(JsonMapper.ToObject((string)Recv["userinfo"]));
            Refresh();
        }
    }
    public void OnPurchaseCash()
    {
        TGSoundManager.Instance.PlaySound("FieldUI", TGGlobal.SEItemInvenTouch);
        // OK sends the purchase request; cancel has no callback.
        TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, TGShopsTable.Instance.GetItem(1).Dialog, TGUIMsg.MsgType.OK_CANCEL, OnPurchaseCashOK, null);
    }

    private void OnPurchaseGoldOK()
    {
        // Same flow as the cash purchase, but for shop item 4.
        TGWWW.Instance.RequestHttp(new TGPacketBuyShopItem(4), OnResponsePurchaseGold, true);
    }
    private void OnResponsePurchaseGold(bool Success, JsonData Recv)
    {
        bool bRet = (bool)Recv["ret"];
        if (bRet)
        {
            TGMasterInfos.Instance.UpdateUserGoods(JsonMapper.ToObject((string)Recv["userinfo"]));
            Refresh();
        }
    }
    public void OnPurchaseGold()
    {
        TGSoundManager.Instance.PlaySound("FieldUI", TGGlobal.SEItemInvenTouch);
        TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, TGShopsTable.Instance.GetItem(4).Dialog, TGUIMsg.MsgType.OK_CANCEL, OnPurchaseGoldOK, null);
    }

    private void OnSortSAttri(UIButton btn, TGHeroes.TGHeroSortAttribute type)
    {
    }

    /// <summary>
    /// Flips the attribute filter setting and restyles the button. The list is not rebuilt here;
    /// the new filter applies at the next Initialize.
    /// </summary>
    private void OnFilterAttribute(UIButton btn, TGHeroes.TGHeroSortAttribute type)
    {
        switch (type)
        {
            case TGHeroes.TGHeroSortAttribute.Fire:
                TGSettings.Instance.FilterFire = !TGSettings.Instance.FilterFire;
                BtnSpriteSet(btn, TGSettings.Instance.FilterFire);
                break;
            case TGHeroes.TGHeroSortAttribute.Aqua:
                TGSettings.Instance.FilterAqua = !TGSettings.Instance.FilterAqua;
                BtnSpriteSet(btn, TGSettings.Instance.FilterAqua);
                break;
            case TGHeroes.TGHeroSortAttribute.Earth:
                TGSettings.Instance.FilterEarth = !TGSettings.Instance.FilterEarth;
                BtnSpriteSet(btn, TGSettings.Instance.FilterEarth);
                break;
            case TGHeroes.TGHeroSortAttribute.Light:
                TGSettings.Instance.FilterLight = !TGSettings.Instance.FilterLight;
                BtnSpriteSet(btn, TGSettings.Instance.FilterLight);
                break;
            case TGHeroes.TGHeroSortAttribute.Dark:
                TGSettings.Instance.FilterDark = !TGSettings.Instance.FilterDark;
                BtnSpriteSet(btn, TGSettings.Instance.FilterDark);
                break;
        }
    }
    /// <summary>
    /// Class counterpart of OnFilterAttribute. Assassin maps to the FilterThief setting.
    /// </summary>
    private void OnFilterClass(UIButton btn, TGHeroes.TGHeroSortClass type)
    {
        switch (type)
        {
            case TGHeroes.TGHeroSortClass.Warrior:
                TGSettings.Instance.FilterWarrior = !TGSettings.Instance.FilterWarrior;
                BtnSpriteSet(btn, TGSettings.Instance.FilterWarrior);
                break;
            case TGHeroes.TGHeroSortClass.Knight:
                TGSettings.Instance.FilterKnight = !TGSettings.Instance.FilterKnight;
                BtnSpriteSet(btn, TGSettings.Instance.FilterKnight);
                break;
            case TGHeroes.TGHeroSortClass.Archer:
                TGSettings.Instance.FilterArcher = !TGSettings.Instance.FilterArcher;
                BtnSpriteSet(btn, TGSettings.Instance.FilterArcher);
                break;
            case TGHeroes.TGHeroSortClass.Assassin:
                TGSettings.Instance.FilterThief = !TGSettings.Instance.FilterThief;
                BtnSpriteSet(btn, TGSettings.Instance.FilterThief);
                break;
            case TGHeroes.TGHeroSortClass.Wizard:
                TGSettings.Instance.FilterWizard = !TGSettings.Instance.FilterWizard;
                BtnSpriteSet(btn, TGSettings.Instance.FilterWizard);
                break;
            case TGHeroes.TGHeroSortClass.Cleric:
                TGSettings.Instance.FilterCleric = !TGSettings.Instance.FilterCleric;
                BtnSpriteSet(btn, TGSettings.Instance.FilterCleric);
                break;
        }
    }
    /// <summary>
    /// Swaps the idle look: a checked button shows its disabled sprite and an unchecked one its
    /// pressed sprite.
    /// </summary>
    private void BtnSpriteSet(UIButton btn, bool isCheck)
    {
        if (isCheck)
        {
            btn.normalSprite = btn.disabledSprite;
        }
        else
        {
            btn.normalSprite = btn.pressedSprite;
        }
    }

    private void OnSort()
    {
        // Opens the sort popup with this object as its target, seeded with the current sort type.
        TGWndOpenHelper.Instance.ShowSortPopup(gameObject, TGSortPopup.PopupType.TGWndHeroSelect, TGSettings.Instance.HeroSelectSortType, TGSortPopup.SortBtnTotalType.Rarity);
	}


    /// <summary>
    /// Maps the chosen sort type to the stat shown on portraits. Types with no branch here, such as
    /// Rarity, leave CurrentStat unchanged.
    /// </summary>
    private void OnChangeSort()
    {
        if (TGSettings.Instance.HeroSelectSortType == TGSortPopup.SortBtnTotalType.HP)
            CurrentStat = TGEnums.StatTypes.HP;
        else if (TGSettings.Instance.HeroSelectSortType == TGSortPopup.SortBtnTotalType.Def)
            CurrentStat = TGEnums.StatTypes.DEF;
        else if (TGSettings.Instance.HeroSelectSortType == TGSortPopup.SortBtnTotalType.Atk)
            CurrentStat = TGEnums.StatTypes.ATK;
        else if (TGSettings.Instance.HeroSelectSortType == TGSortPopup.SortBtnTotalType.Act)
            CurrentStat = TGEnums.StatTypes.ACT;
        else if (TGSettings.Instance.HeroSelectSortType == TGSortPopup.SortBtnTotalType.Name)
            CurrentStat = TGEnums.StatTypes.NA;

        // HerosSort returns the text for the sort label. The raid party call also passes
        // PopupType.NA.
        if (isRaidParty)
            LabelSortBtn.text = TGSortPopup.HerosSort(TGMasterInfos.Instance.CurrentRaidParty, TGSettings.Instance.HeroSelectSortType, TGSortPopup.PopupType.NA);
        else
            LabelSortBtn.text = TGSortPopup.HerosSort(TGMasterInfos.Instance.CurrentParty, TGSettings.Instance.HeroSelectSortType);

        // SlotList must be rebuilt before the reset, because the reset reads the count and rows
        // back from it.
        Initialize();
        m_ListView.Reset();
        lblEmptyText.gameObject.SetActive(SlotList.Count == 0);
	}
    private void OnCancelSort()
    {
        TGSortPopup.Instance.gameObject.SetActive(false);
    }

    private void OnClear()
    {
        RecoverPrevScene();
    }
    private void OnSelect()
    {
        TGSoundManager.Instance.PlaySound("FieldUI", TGGlobal.SEItemInvenTouch);
        RecoverPrevScene();
    }
    /// <summary>
    /// Rebuilds SlotList from scratch and skips every hero for which IsFiltered is true. It also
    /// activates Root.
    /// </summary>
    public void Initialize()
    {
        Root.SetActive(true);
        
        SlotList.Clear();
        for (int i = 0; i < TGHeroes.Instance.Heroes.Count; ++i)
        {
            if (!TGHeroes.Instance.IsFiltered(TGHeroes.Instance.Heroes[i]))
            {
                SlotList.Add(TGHeroes.Instance.Heroes[i]);
            }
		}
    }

    /// <summary>
    /// Fills a row that may be reused for a different index, so every binding here is reassigned
    /// rather than added.
    /// </summary>
    public void OnUpdateItem(int index, GameObject go)
    {
        TGHeroSlotPortrait portrait = go.GetComponent<TGHeroSlotPortrait>();
        TGHeroes.TGHeroSlot slot = SlotList[index];
        portrait.TargetObject = this.gameObject;
        // The portrait calls this method name on this object when tapped.
        portrait.TargetFunction = "OnSelectCharacter";
        UIEventTrigger Trigger = null;
        Trigger = portrait.gameObject.GetComponent<UIEventTrigger>();

        // Adds the trigger only once per row object. onHold is then cleared so a reused row does
        // not fire holds for heroes it showed before.
        if (Trigger == null)
            Trigger = portrait.gameObject.AddComponent<UIEventTrigger>();

        Trigger.onHold.Clear();
        EventDelegate holdEventDelegate = new EventDelegate(this, "OnSelectCharacterInfo");
        // A long press passes this hero's SpawnID to OnSelectCharacterInfo.
        holdEventDelegate.parameters[0] = new EventDelegate.Parameter(slot.SpawnID);
        Trigger.onHold.Add(holdEventDelegate);

        // The disabled flag is forced off in home-fixed mode so any hero can be fixed. The
        // filtered flag is true only if the filter settings changed after the last Initialize.
        portrait.SetInfo(slot, PositiveList.Contains(slot.SpawnID), (!HomeFixedHeroMode && DisableList.Contains(slot.SpawnID)), false, TGHeroes.Instance.IsFiltered(slot), isRaidParty, TGSettings.Instance.HeroSelectSortType);
        portrait.SetStatLabel(CurrentStat);
	}
	
	public int OnGetItemCount()
	{
		return SlotList.Count;
	}

    
    /// <summary>
    /// Entry point from other windows. InDisableList must not be null, but InPositiveList may be.
    /// </summary>
    public void Show(GameObject InPrevWindow, List<long> InDisableList, List<long> InPositiveList, bool InisRaidParty)
    {
        TGSettings.Instance.EnterWndEquip();
        TGSettings.Instance.EnterWndHero();

        isRaidParty = InisRaidParty;

        base.Show();

        // Refreshes the cached fixed hero id before any portrait is drawn.
        GetUpdateHomeFixedHero();
        Root.SetActive(true);

        // Both special modes are reset here. Each setter refuses while the other mode is on, so at
        // most one is on. Turning fixed mode off first lets the toggle-off call run; if the clear
        // toggle was on, the first call returns early and the second turns it off. The toggle-off
        // call still skips during a screen transition.
        OnHomeUIFixedHero(false);
        OnHeroTogleOff();
        // List.Equals compares references, so the contents are copied unless the caller passed
        // this same list instance.
        if (!DisableList.Equals(InDisableList))
        {
            DisableList.Clear();
            DisableList.AddRange(InDisableList);
        }
        if (!PositiveList.Equals(InPositiveList))
        {
            PositiveList.Clear();
            if (InPositiveList != null)
                PositiveList.AddRange(InPositiveList);
        }

        // Home-fixed mode can only be entered when no hero is disabled.
        HomeFixedHeroBtn.isEnabled = (DisableList.Count == 0);

        Refresh(true);
    }
	public override void Hide ()
	{
		base.Hide();
		// Returning from this window in the holy town scene re-shows that scene's UI if it still
		// exists.
		if (TGSceneManager.Instance.GetCurrentScene() == TGSceneManager.TGScene.TG_HOLYTOWN &&
			TGHolyTownUI.Instance != null)
		{
			TGHolyTownUI.Instance.gameObject.SetActive(true);
		}
		// Clears the sub bar that Refresh filled.
		TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false);

        Root.SetActive(false);
    }

    public override void Restore()
    {
		base.Restore();

        Root.SetActive(true);
		// Resorts on return, since heroes may have changed in the window that was opened from
		// here.
		Refresh(true);
    }

    public void Close()
    {
		// Leaves through the top bar's back handling, which is how the training and temple flows
		// return.
		TGUITopBar.Instance.OnBackCallback();
    }

    public void OnSelectCharacter(long InCharacter)
    {
        // In home-fixed mode the mode is exited first. Tapping the already fixed hero writes 0 to
        // unfix it; any other hero is stored as an int. Either way the popup reports the result,
        // the visible portraits are restyled, and SelectedCharacterID is left untouched.
        if(HomeFixedHeroMode)
        {
            Instance.OnHomeUIFixedHero(false);
            int CurrentHomeFixed = PlayerPrefs.GetInt("HomeUIHeroFixed");
            if (CurrentHomeFixed == InCharacter)
            {
                PlayerPrefs.SetInt("HomeUIHeroFixed", 0);
                TGWndOpenHelper.Instance.ShowHeroNotificationPopup(InCharacter, false);
            }
            else
            {
                PlayerPrefs.SetInt("HomeUIHeroFixed", (int)InCharacter);
                TGWndOpenHelper.Instance.ShowHeroNotificationPopup(InCharacter, true);
            }

            HomeFixedHeroUIUpdate();
            return;
        }

        // Stored before dispatch, because the Show* methods run later as transition callbacks and
        // read it then.
        SelectedCharacterID = InCharacter;

		// The action depends on which window opened this list. Team building takes the hero at
		// once and goes back; the other windows go through a screen transition.
		TGWndBase PrevWindow = TGUITopBar.Instance.GetPrevWindow();
		if (PrevWindow is TGWndMakeTeam)
		{
            OnSelectCharacterRoutine(InCharacter);
            return;
		}
		else if (PrevWindow is TGWndHeroManage)
        {
            OnHeroInfo();
        }
		else if (PrevWindow is TGWndItemManage)
        {
            OnHeroEquip();
        }
        else if (PrevWindow is TGUIWndHTTraining)
        {
            OnHeroTraining();
        }
        else if (PrevWindow is TGUIWndHTTemple)
        {
            OnHeroTemple();
        }

        return;
    }

    public void OnSelectCharacterRoutine(long InCharacter)
    {
        TGWndMakeTeam.Instance.SetHero(InCharacter);
        RecoverPrevScene();
    }

    /// <summary>
    /// Transition callback: hides this window, then opens hero info with this object passed as the
    /// target.
    /// </summary>
    void ShowHeroInfo()
    {
        Hide();
        TGWndOpenHelper.Instance.ShowHeroInfo(this.gameObject, SelectedCharacterID);
    }

    private void OnHeroInfo()
    {
        TGSoundManager.Instance.PlaySound("FieldUI", TGGlobal.SEItemInvenTouch);
        if (SelectedCharacterID == -1)
            return;

        WndSceneTransitionStart(ShowHeroInfo);
    }

    /// <summary>
    /// Long-press path. If a selection is already pending, it does nothing, so a hold after a tap,
    /// or a repeated hold, cannot start a second transition until Refresh resets the id.
    /// </summary>
    void OnSelectCharacterInfo(long InCharacter)
    {
        if (SelectedCharacterID != -1)
            return;

        SelectedCharacterID = InCharacter;
        WndSceneTransitionStart(ShowHeroInfo);
    }

    /// <summary>
    /// Transition callback. It collects the equip condition of the hero's first three passive
    /// skills, so the hero's table must list at least three passives.
    /// </summary>
    void ShowHeroEquip()
    {
        Hide();
        List<TGEnums.EquipItemCategory> SkillType = new List<TGEnums.EquipItemCategory>();
        SkillType.Add(TGHeroes.Instance.GetHero(SelectedCharacterID).CharacterInfo.Table.Skills.Passives[0].Skill.EquipCondition);
        SkillType.Add(TGHeroes.Instance.GetHero(SelectedCharacterID).CharacterInfo.Table.Skills.Passives[1].Skill.EquipCondition);
        SkillType.Add(TGHeroes.Instance.GetHero(SelectedCharacterID).CharacterInfo.Table.Skills.Passives[2].Skill.EquipCondition);
        TGWndOpenHelper.Instance.ShowEquipItemNew(this.gameObject, SelectedCharacterID, SkillType);
    }

    /// <summary>
    /// Passes the hero to the training window, then leaves through the top bar's back handling.
    /// </summary>
    void ShowHeroTraining()
    {
        TGUIWndHTTraining.Instance.SelectSlotUpdate(SelectedCharacterID);
        Close();
    }

    /// <summary>
    /// Same as ShowHeroTraining, but for the temple window.
    /// </summary>
    void ShowHeroTemple()
    {
        TGUIWndHTTemple.Instance.SelectSlotUpdate(SelectedCharacterID);
        Close();
    }

    private void OnHeroEquip()
    {
        TGSoundManager.Instance.PlaySound("FieldUI", TGGlobal.SEItemInvenTouch);
        if (SelectedCharacterID == -1)
            return;

        WndSceneTransitionStart(ShowHeroEquip);
    }

    private void OnHeroTraining()
    {
        TGSoundManager.Instance.PlaySound("FieldUI", TGGlobal.SEItemInvenTouch);
        if (SelectedCharacterID == -1)
            return;

        WndSceneTransitionStart(ShowHeroTraining);
    }

    /// <summary>
    /// Reached only from OnSelectCharacter, after SelectedCharacterID has been set.
    /// </summary>
    private void OnHeroTemple()
    {
        TGSoundManager.Instance.PlaySound("FieldUI", TGGlobal.SEItemInvenTouch);

        WndSceneTransitionStart(ShowHeroTemple);
    }
    /// <summary>
    /// Delegates to the base window's OnBack.
    /// </summary>
    public void RecoverPrevScene()
    {
        OnBack();
    }


    public override void OnHome()
    {
        // Leaves only when the party check popup returns true, and saves the party before the base
        // OnHome runs.
        if (TGUtil.PartyCheckOnPopup(isRaidParty))
        {
            TGGlobal.SaveParty();
            base.OnHome();
        }
    }

    /// <summary>
    /// InResort=false updates only the top bar, buttons and counts. The purchase replies use that
    /// path. InResort=true also resorts, rebuilds SlotList and resets the list view.
    /// </summary>
    public void Refresh(bool InResort = false)
    {
        if(TGUITopBar.Instance.GetPrevWindow() is TGWndHeroManage)
            TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIHeroManageList"), Localization.Get("UIHeroManageList"), string.Empty, TGUITopBar.SubType.Type2, false, false);
        else
            TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UITextHeroSelect"), Localization.Get("UITextHeroSelect"), string.Empty, TGUITopBar.SubType.Type2, false, false);

        HeroChangeOnBtn.SetActive(TGUITopBar.Instance.GetPrevWindow() is TGWndMakeTeam);        //영웅변경 아이콘

		if (InResort)
		{
            if (isRaidParty)
                LabelSortBtn.text = TGSortPopup.HerosSort(TGMasterInfos.Instance.CurrentRaidParty, TGSettings.Instance.HeroSelectSortType, TGSortPopup.PopupType.NA);
            else
                LabelSortBtn.text = TGSortPopup.HerosSort(TGMasterInfos.Instance.CurrentParty, TGSettings.Instance.HeroSelectSortType);

            Initialize();
            m_ListView.Reset();
        }

        HeroCntTitle.text = Localization.Get("UITextOwnHero");
        // Shows the total number of owned heroes, not the filtered count in SlotList.
        HeroCntNum.text = TGHeroes.Instance.Heroes.Count.ToString();

        lblEmptyText.gameObject.SetActive(SlotList.Count == 0);
        // Clears any pending selection, which re-arms the long-press and tap handlers.
        SelectedCharacterID = -1;
    }

    private void OnInfoChange()
    {
        if (TGScreenTransition.Instance != null && TGScreenTransition.Instance.IsShow() == true)        //화면전환중엔 동작이 되지 않도록
            return;

        if (IsClearToggle || HomeFixedHeroMode) //무력화, Mode on기능이 활성화 되어있을때 동작을 하지 않도록 막아줌
            return;

        // Steps to the next stat and wraps to NA once the numeric value reaches the enum's member
        // count minus one. For example, with six members valued 0 to 5, reaching 5 wraps to NA.
        CurrentStat++;
        if ((int)CurrentStat >= Enum.GetValues(typeof(TGEnums.StatTypes)).Length - 1)
        {
            CurrentStat = TGEnums.StatTypes.NA;
        }

        // Rebuilt so every visible portrait redraws with the new stat.
        Initialize();
        m_ListView.Reset();
        lblEmptyText.gameObject.SetActive(SlotList.Count == 0);
    }

    public void OnHomeUIFixedHero(bool isActive)
    {
        // Refused while the clear toggle is on, which keeps the two modes apart.
        if (IsClearToggle)
            return;

        // Also read by OnUpdateItem and OnSelectCharacter, which change their behaviour while it
        // is true.
        HomeFixedHeroMode = isActive;

        // The top bar's hint label is looked up by child name on each call.
        UILabel TVLabel = TGUtil.GetChild(TGUITopBar.Instance.transform, "lbl_MenuUseInfo").GetComponent<UILabel>();
        if (isActive)
        {
            TVLabel.text = "UIHomeUIFixedHeroDesc";
        }
        else
        {
            TVLabel.text = "UITextHeroSelect";
        }

        HomeFixedHeroBtn.gameObject.SetActive(!isActive);
        HomeFixedHeroCancelBtn.gameObject.SetActive(isActive);
        HeroChangePaneRed.SetActive(isActive);
        // Buttons that do nothing in this mode are dimmed to half alpha.
        HeroChangeOnBtn.GetComponent<UISprite>().alpha = (isActive ? 0.5f : 1);
        InfoChangeBtn.GetComponent<UISprite>().alpha = (isActive ? 0.5f : 1);

    }

    //무력화 구현
    private void OnHeroTogleOn()
    {
        // Sets the clear flag and swaps the on button for the off button. While on, it dims the
        // fixed-hero and info buttons that it blocks.
        if (TGScreenTransition.Instance != null && TGScreenTransition.Instance.IsShow() == true)        //화면전환중엔 동작이 되지 않도록
            return;

        if (HomeFixedHeroMode)
            return;

        _isClearToggle = true;
        HeroChangeOnBtn.SetActive(false);
        HeroChangeOffBtn.SetActive(true);
        HeroChangePaneRed.SetActive(true);
        HomeFixedHeroBtn.GetComponent<UISprite>().alpha = 0.5f;
        InfoChangeBtn.GetComponent<UISprite>().alpha = 0.5f;
    }

    //무력화 구현
    private void OnHeroTogleOff()
    {
        if (TGScreenTransition.Instance != null && TGScreenTransition.Instance.IsShow() == true)        //화면전환중엔 동작이 되지 않도록
            return;

        if (HomeFixedHeroMode)
            return;

        // Mirror of the toggle-on steps; Show relies on it to return the window to its default
        // state.
        _isClearToggle = false;
        HeroChangeOnBtn.SetActive(true);
        HeroChangeOffBtn.SetActive(false);
        HeroChangePaneRed.SetActive(false);
        HomeFixedHeroBtn.GetComponent<UISprite>().alpha = 1f;
        InfoChangeBtn.GetComponent<UISprite>().alpha = 1f;
    }

    /// <summary>
    /// Rereads the stored id, then restyles only the portraits that currently exist under the list
    /// view's scroll object. Rows made later pick up the change when they are filled.
    /// </summary>
    private void HomeFixedHeroUIUpdate()
    {
        GetUpdateHomeFixedHero();
        // Reads the TGListView component on this object, not the m_ListView field.
        Transform tScrollParent = GetComponent<TGListView>().m_scItemList.transform;
        for (int i = 0; i < tScrollParent.childCount; ++i)
        {
            TGHeroSlotPortrait refPortrait = tScrollParent.GetChild(i).GetComponent<TGHeroSlotPortrait>();
            refPortrait.SetFixedSet(refPortrait.HeroID == HomeFixedHeroID);
        }
    }

    /// <summary>
    /// If the key is missing, it is created with 0, so later reads always find it. The value is
    /// cached in HomeFixedHeroID and also returned.
    /// </summary>
    public static long GetUpdateHomeFixedHero()
    {
        if (PlayerPrefs.HasKey("HomeUIHeroFixed") == true)
        {
            HomeFixedHeroID = PlayerPrefs.GetInt("HomeUIHeroFixed");
        }
        else
        {
            PlayerPrefs.SetInt("HomeUIHeroFixed", 0);
            HomeFixedHeroID = 0;
        }
        return HomeFixedHeroID;
    }

    /// <summary>
    /// Collects the distinct nonzero member ids across all TGGlobal.MaxParty parties, in first-seen
    /// order; 0 marks an empty slot and is skipped.
    /// </summary>
    public List<long> GetUsedIDs()
    {
        List<long> Ids = new List<long>();

        for (int i = 0; i < TGGlobal.MaxParty; ++i)
        {
            for (int j = 0; j < TGMasterInfos.Instance.GetMembers(i).Length; ++j)
            {
                if (TGMasterInfos.Instance.GetMembers(i)[j] == 0)
                    continue;

                if (!Ids.Contains(TGMasterInfos.Instance.GetMembers(i)[j]))
                {
                    Ids.Add(TGMasterInfos.Instance.GetMembers(i)[j]);
                }
            }
        }
        return Ids;
    }
}
