/*
 * Runs the popup for building something new in the holy town in three steps: choose a building
 * type, pick a building from a list, then view its costs and confirm. State tracks the step;
 * ChangeState toggles the matching panel, Refresh redraws it, and OnBack steps back once or
 * closes. Choosing a type rebuilds CurBuildings, which the list view reads through OnGetItemCount
 * and OnUpdateItem. Clicking a row stores SelBuildingIndex and opens the detail panel.
 * RefreshBuildingInfo decides whether the button is enabled and sets HasEnoughGoods, which
 * OnConstructBuilding uses to either build directly or offer stones.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TGUIWndHTConstruction : TGWndBase
{
    /// <summary>
    /// Holds the table entries of the chosen type, sorted by required town hall level. The list
    /// view's callbacks index into it, so it must be rebuilt before the list is reset.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public List<TGHolytownbuildingsTable.HolyTownBuilding> CurBuildings = new List<TGHolytownbuildingsTable.HolyTownBuilding>();

    /// <summary>
    /// The values are ordered steps. OnBack moves to State - 1, so any new state must keep this
    /// numbering contiguous.
    /// </summary>
    public enum StateType
    {
        SelType = 0,
        SelBuilding = 1,
        ShowBuilding = 2,
    }

    public TGListView BuildingListView;

    /// <summary>
    /// Table index of the building picked in the list, not a list position. It is -1 until a row is
    /// clicked, and both the detail panel and construction read it.
    /// </summary>
    int SelBuildingIndex = -1;

    private StateType State;
    /// <summary>
    /// Weak, so the static Instance accessor does not keep the window reachable for garbage
    /// collection.
    /// </summary>
    private static WeakReference s_Instance = new WeakReference(null);

    TGEnums.HolyTownBuildingType BuildingType;

    [NonSerialized]
    [HideInInspector]
    public GameObject TypeSelectRoot;

    [NonSerialized]
    [HideInInspector]
    public GameObject TypeListRoot;

	[NonSerialized]
	[HideInInspector]
	public GameObject RootObject;

    GameObject BuildingInfo;
    public GameObject BuildingBG;

    public GameObject ConstructionBtn;
    private GameObject ScrollArrow;

    /// <summary>
    /// Set by RefreshBuildingInfo. False means an item or the gold is short, and
    /// OnConstructBuilding then offers stones instead of building.
    /// </summary>
    private bool HasEnoughGoods = true;

    /// <summary>
    /// Building ID of the town hall, found once in Awake. It stays 0 when no town hall exists, and
    /// OnUpdateItem then leaves the required-level label colour unchanged.
    /// </summary>
    private long mainTownID;

    private void Awake()
    {
        s_Instance.Target = this; // tricky

        IsPopup = true;

        RootObject = TGUtil.GetChild(transform, "root");
        TypeSelectRoot = TGUtil.GetChild(transform, "TypeSelect");
        TypeListRoot = TGUtil.GetChild(transform, "TypeList");
        BuildingInfo = TGUtil.GetChild(transform, "BuildingInfo");

        // NGUI binds these handlers by method name, so the names must match the methods below.
        TGUtil.GetChild(TypeSelectRoot.transform, "btn_ResourceBd").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnSelectResource"));
        TGUtil.GetChild(TypeSelectRoot.transform, "btn_FunctionBd").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnSelectFunction"));
        TGUtil.GetChild(TypeSelectRoot.transform, "btn_SupportBd").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnSelectSupport"));

        ConstructionBtn = TGUtil.GetChild(BuildingInfo.transform, "btn_Construction");
        ConstructionBtn.GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnConstructBuilding"));
        ScrollArrow = TGUtil.GetChild(transform, "ScrollArrowVertical");

        // The list view pulls its row count and row contents from this window.
        BuildingListView.OnUpdateItem = OnUpdateItem;
        BuildingListView.OnGetItemCount = OnGetItemCount;

        // Takes the first building whose table index matches the town hall index.
        foreach (TGHolyTownManager.HolyTownBuildingData b in TGHolyTownManager.Instance.BuildingDatas.Values)
        {
            if (b.Index == TGHolytownconstTable.Instance.MainConsts.TownHallIndex)
            {
                mainTownID = b.BuildingID;
                break;
            }
        }
    }

    void OnDestroy()
    {
        BuildingListView = null;
    }

    /// <summary>
    /// Exactly one of the three panels is active in each state, and the scroll arrow shows only
    /// with the list.
    /// </summary>
    private void ChangeState(StateType InState)
    {
        State = InState;

        if (State == StateType.SelType)
        {
            TypeSelectRoot.SetActive(true);
            TypeListRoot.SetActive(false);
            BuildingInfo.SetActive(false);
            ScrollArrow.SetActive(false);
        }
        else if (State == StateType.SelBuilding)
        {
            TypeSelectRoot.SetActive(false);
            TypeListRoot.SetActive(true);
            BuildingInfo.SetActive(false);
            ScrollArrow.SetActive(true);
        }
        else if (State == StateType.ShowBuilding)
        {
            TypeSelectRoot.SetActive(false);
            TypeListRoot.SetActive(false);
            BuildingInfo.SetActive(true);
            ScrollArrow.SetActive(false);
        }

        // Reads the BuildingInfo state just set, so the background shows in the type and list
        // steps and hides with the detail panel.
        BuildingBG.SetActive(!BuildingInfo.activeSelf);
    }

	public void Show(GameObject InPrevWindow)
	{
		base.Show();
		RootObject.SetActive(true);

		// Show always restarts at type selection, whatever step was open before.
		ChangeState(StateType.SelType);

		Refresh();
	}

	public override void Hide()
	{
		base.Hide();
		RootObject.SetActive(false);
	}

	public override void OnBack()
	{
		// ShowBuilding goes back to SelBuilding, SelBuilding goes back to SelType, and SelType
		// closes the window. Only the panels switch here and Refresh is not called, so the list
		// keeps its last contents.
		if (State > StateType.SelType)
		{
			ChangeState(State - 1);
		}
		else
		{
			Close();
		}
	}

	public override void Restore()
	{
		base.Restore();
		RootObject.SetActive(true);

		// Redraws the current step, picking up gold and bag changes made while the window was
		// hidden, for example after a goods slot opened an item's detail.
		Refresh();
	}

    public static TGUIWndHTConstruction Instance
    {
        get { return s_Instance.Target as TGUIWndHTConstruction; }
    }

    public void Close()
    {
        TGUITopBar.Instance.OnBackCallback();
    }

    /// <summary>
    /// The order matters: the list is rebuilt before the state changes, and Refresh then reads the
    /// new state to reset the list view over the new CurBuildings.
    /// </summary>
    private void OnSelectResource()
    {
        BuildingType = TGEnums.HolyTownBuildingType.Resources;
        RefreshBuildings();
        ChangeState(StateType.SelBuilding);
        Refresh();
    }

    private void OnSelectFunction()
    {
        BuildingType = TGEnums.HolyTownBuildingType.Function;
        RefreshBuildings();
        ChangeState(StateType.SelBuilding);
        Refresh();
    }

    public void OnSelectSupport()
    {
        BuildingType = TGEnums.HolyTownBuildingType.Support;
        RefreshBuildings();
        ChangeState(StateType.SelBuilding);
        Refresh();
    }

	public int OnGetItemCount()
	{
		return CurBuildings.Count;
	}

	public void OnUpdateItem(int index, GameObject go)
	{
		// Fills one row from CurBuildings[index]. BuildTotalCount counts the existing buildings of
		// this table index and is shown against the permitted count, for example "1/3".
		int BuildTotalCount = TGHolyTownManager.Instance.GetConstructedCount(CurBuildings[index].Index);

		TGUtil.GetChild(go.transform, "lblName").GetComponent<UILabel>().text = CurBuildings[index].NameSID;
		TGUtil.GetChild(go.transform, "lblDesc").GetComponent<UILabel>().text = CurBuildings[index].BuildingDesc;
		TGUtil.GetChild(go.transform, "lblNeedLv").GetComponent<UILabel>().text = string.Format(Localization.Get("UINeedTownHallLevel"), CurBuildings[index].NeedTownHallLv.ToString());

        // The required town hall level shows white when met and red otherwise. The check is
        // skipped when no town hall was found.
        if (mainTownID != 0)
        {
            int currentLv = TGHolyTownManager.Instance.BuildingDatas[mainTownID].Level;

            if (currentLv >= CurBuildings[index].NeedTownHallLv)
            {
                TGUtil.GetChild(go.transform, "lblNeedLv").GetComponent<UILabel>().color = Color.white;
            }
            else
            {
                TGUtil.GetChild(go.transform, "lblNeedLv").GetComponent<UILabel>().color = Color.red;
            }
        }

		TGUtil.GetChild(go.transform, "lblCount").GetComponent<UILabel>().text = BuildTotalCount + "/" + CurBuildings[index].BuildInfo.BuildPermissionCount;
		TGUtil.GetChild(go.transform, "sprIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetHTIconTexture(CurBuildings[index].Icon);

		UIButton button = go.GetComponent<UIButton>();
		// Clearing first means updating the same row again leaves a single handler. The table
		// index travels as the NGUI delegate's parameter into OnClickBuildingConstruct(int).
		button.onClick.Clear();

		EventDelegate ondele = new EventDelegate(this, "OnClickBuildingConstruct");
		ondele.parameters[0] = new EventDelegate.Parameter(CurBuildings[index].Index);
		button.onClick.Add(ondele);
	}

    private void Refresh()
    {
        TGUITopBar.Instance.UpdateSubBarResources(true, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, IsPopup, false);

        // SelType needs no redraw. The list step resets the list view, and the detail step refills
        // the info panel.
        if (State == StateType.SelBuilding)
        {
            BuildingListView.Reset();
        }
        else if (State == StateType.ShowBuilding)
        {
            RefreshBuildingInfo();
        }
    }

    /// <summary>
    /// Copies the table into a new list so sorting leaves the table untouched, sorts ascending by
    /// NeedTownHallLv, and keeps the entries of BuildingType while skipping the town hall.
    /// List.Sort is not stable, so buildings with equal required levels may appear in any order.
    /// </summary>
    void RefreshBuildings()
    {
        CurBuildings.Clear();

        List<KeyValuePair<int, TGHolytownbuildingsTable.HolyTownBuilding>> tempList = new List<KeyValuePair<int, TGHolytownbuildingsTable.HolyTownBuilding>>(TGHolytownbuildingsTable.Instance.HolyTownBuildings);

        tempList.Sort((s1, s2) => s1.Value.NeedTownHallLv.CompareTo(s2.Value.NeedTownHallLv));

        foreach (KeyValuePair<int, TGHolytownbuildingsTable.HolyTownBuilding> building in tempList)
        {
            if (building.Value.Index == TGHolytownconstTable.Instance.MainConsts.TownHallIndex)
                continue;

            if (building.Value.BuildingType == BuildingType)
            {
                CurBuildings.Add(building.Value);
            }
        }
    }

    /// <summary>
    /// New construction uses the level 0 requirement entry and the base price and time, without the
    /// level multiplier the upgrade window applies.
    /// </summary>
    void RefreshBuildingInfo()
    {
        TGHolytownbuildingsTable.HolyTownBuilding BuildingTableData = TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(SelBuildingIndex);

        UILabel DescLabel = TGUtil.GetChild(BuildingInfo.transform, "lblDesc").GetComponent<UILabel>();
        DescLabel.text = BuildingTableData.BuildingAbilityDesc;

        UILabel TimeLabel = TGUtil.GetChild(BuildingInfo.transform, "lblTime").GetComponent<UILabel>();
        TimeLabel.text = string.Format(Localization.Get("UIConstructionTime"), TGGlobal.GetRemainTime(TimeSpan.FromSeconds(BuildingTableData.BuildInfo.BuildTime)));

        TGUtil.GetChild(TGUtil.GetChild(BuildingInfo.transform, "AssetsCrone").transform, "lbl_Content").GetComponent<UILabel>().text = TGUtil.GetThousandComma(BuildingTableData.NeedResources.BuildPrice);

        TGUtil.GetChild(BuildingInfo.transform, "sprIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetHTIconTexture(BuildingTableData.Icon);
        TGUtil.GetChild(BuildingInfo.transform, "lblName").GetComponent<UILabel>().text = Localization.Get(BuildingTableData.NameSID);

        if (BuildingTableData.NeedResources.BuildPrice > TGMasterInfos.Instance.MasterGold)
            TGUtil.GetChild(TGUtil.GetChild(BuildingInfo.transform, "AssetsCrone").transform, "lbl_Content").GetComponent<UILabel>().color = TGColors.Instance.CountNegative;
        else
            TGUtil.GetChild(TGUtil.GetChild(BuildingInfo.transform, "AssetsCrone").transform, "lbl_Content").GetComponent<UILabel>().color = TGColors.Instance.CountPositive;

        // Good count refresh
        GameObject AllNeedGoodsGO = TGUtil.GetChild(BuildingInfo.transform, "NeedGoods");

        // Same goods pass as in the upgrade window: each item that falls short turns its count red
        // and clears the flag, and unused slots are hidden with their handlers cleared.
        HasEnoughGoods = true;

        for (int i = 0; i < TGGlobal.MaxHolytownGoods; i++)
        {
            GameObject GoodGO = TGUtil.GetChild(AllNeedGoodsGO.transform, "Goods" + (i + 1).ToString());

            if (BuildingTableData.NeedGoodsPerLevels[0].NeedGoods.Count > i)
            {
                GoodGO.SetActive(true);

                TGItemsTable.Item ItemTable = TGItemsTable.Instance.GetItem(BuildingTableData.NeedGoodsPerLevels[0].NeedGoods[i].Item);

                TGUtil.GetChild(GoodGO.transform, "itemIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(ItemTable.Icon);
                TGUtil.GetChild(GoodGO.transform, "lblCount").GetComponent<UILabel>().text = BuildingTableData.NeedGoodsPerLevels[0].NeedGoods[i].Count.ToString();

                if (GoodGO.GetComponent<UIButton>() != null)
                {
                    EventDelegate.Set(
                        GoodGO.GetComponent<UIButton>().onClick,
                        delegate()
                        {
                            TGScreenTransition.Instance.StartTransition(delegate()
                            {
                                Hide();
                                TGWndOpenHelper.Instance.ShowBagageItemDetail(null, ItemTable);
                            }, false, false);
                        });
                }

                if (TGBagage.Instance.GetItemCount(ItemTable.Index) < BuildingTableData.NeedGoodsPerLevels[0].NeedGoods[i].Count)
                {
                    TGUtil.GetChild(GoodGO.transform, "lblCount").GetComponent<UILabel>().color = TGColors.Instance.CountNegative;
                    HasEnoughGoods = false;
                }
                else
                {
                    TGUtil.GetChild(GoodGO.transform, "lblCount").GetComponent<UILabel>().color = TGColors.Instance.CountPositive;
                }
            }
            else
            {
                GoodGO.SetActive(false);
                if (GoodGO.GetComponent<UIButton>() != null)
                    GoodGO.GetComponent<UIButton>().onClick.Clear();
            }
        }
        AllNeedGoodsGO.GetComponent<UIGrid>().Reposition();

        int BuildTotalCount = TGHolyTownManager.Instance.GetConstructedCount(BuildingTableData.Index);

        UILabel GoodsDescLabel = TGUtil.GetChild(BuildingInfo.transform, "lblGoodsDesc").GetComponent<UILabel>();
        UILabel PopulationDescLabel = TGUtil.GetChild(BuildingInfo.transform, "lblPopulationINFO").GetComponent<UILabel>();

        // Both labels are reset on every call so that a previously viewed building's messages do
        // not remain.
        GoodsDescLabel.text = string.Empty;
        PopulationDescLabel.text = string.Empty;
        GoodsDescLabel.color = Color.red;

        // The checks run in priority order, and only the first failing one is shown. Town hall
        // level comes first, shown as "(3/5)" when level 5 is needed and level 3 is reached. The
        // permitted count comes next, then free population, which only applies when the building
        // needs any.
        if (TGHolyTownManager.Instance.GetTownHallLevel() < BuildingTableData.NeedTownHallLv)
        {
            PopulationDescLabel.text = Localization.Get("UIMsgNeedTownhallLvl") + " (" + TGHolyTownManager.Instance.GetTownHallLevel() + "/" + BuildingTableData.NeedTownHallLv.ToString() + ")";
            PopulationDescLabel.color = Color.red;
            ConstructionBtn.GetComponent<UIButton>().isEnabled = false;
        }
        else if (BuildTotalCount >= BuildingTableData.BuildInfo.BuildPermissionCount)
        {
            PopulationDescLabel.text = Localization.Get("UIMsgBuildPermissionCountReached") + " (" + BuildTotalCount + "/" + BuildingTableData.BuildInfo.BuildPermissionCount + ")";
            ConstructionBtn.GetComponent<UIButton>().isEnabled = false;
            PopulationDescLabel.color = Color.red;
        }
        else if (BuildingTableData.Populate.NeedPopulateCount > 0 &&
            TGHolyTownManager.Instance.RemainPopulation < BuildingTableData.Populate.NeedPopulateCount)
        {
            PopulationDescLabel.text = string.Format(Localization.Get("UIMsgPopulationNoti"), BuildingTableData.Populate.NeedPopulateCount) + Localization.Get("UICurrent") + "(" + TGHolyTownManager.Instance.WorkingPopulation + "/" + TGHolyTownManager.Instance.TotalPopulation + ")";
            PopulationDescLabel.color = Color.red;
            ConstructionBtn.GetComponent<UIButton>().isEnabled = false;
        }
        else
        {
            // When all checks pass, the population need and the working/total counts still show,
            // in white.
            PopulationDescLabel.text = string.Format(Localization.Get("UIMsgPopulationNoti"), BuildingTableData.Populate.NeedPopulateCount) + Localization.Get("UICurrent") + "(" + TGHolyTownManager.Instance.WorkingPopulation + "/" + TGHolyTownManager.Instance.TotalPopulation + ")";
            PopulationDescLabel.color = Color.white;
            ConstructionBtn.GetComponent<UIButton>().isEnabled = true;
        }

        // Goods or gold shortage does not disable the button. It only sets the text, and the flag
        // makes the click offer stones.
        if (HasEnoughGoods)
        {
            if (BuildingTableData.NeedResources.BuildPrice > TGMasterInfos.Instance.MasterGold)
            {
                HasEnoughGoods = false;
                GoodsDescLabel.text = Localization.Get("UIMsgNotEnoughCrone");
            }
        }
        else
        {
            GoodsDescLabel.text = Localization.Get("UIGoodsNotEnough");
        }
    }

    /// <summary>
    /// Clicks only take effect in the list step and are ignored in every other step.
    /// </summary>
    public void OnClickBuildingConstruct(int InIndex)
    {
        TGHolytownbuildingsTable.HolyTownBuilding BuildingTableData = TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(InIndex);

        if (State == StateType.SelBuilding)
        {
            SelBuildingIndex = InIndex;
            ChangeState(StateType.ShowBuilding);
            Refresh();
        }
    }

    /// <summary>
    /// The stone offer uses the level 0 entry's NotItemNeedStone. A direct build passes false and
    /// then closes every window through the top bar.
    /// </summary>
    public void OnConstructBuilding()
    {
        TGHolytownbuildingsTable.HolyTownBuilding BuildingTableData = TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(SelBuildingIndex);

        if (HasEnoughGoods == false)
        {
            TGWndOpenHelper.Instance.ShowUseStone(string.Format(Localization.Get("UIHolyAskConstUseStone"), BuildingTableData.NeedGoodsPerLevels[0].NotItemNeedStone),
                BuildingTableData.NeedGoodsPerLevels[0].NotItemNeedStone, OnUseStoneCallback);
        }
        else
        {
            TGHolyTownSystem.Instance.OnConstruction(SelBuildingIndex, false);
            TGUITopBar.Instance.CloseAllWnds();
        }
    }

    /// <summary>
    /// On consent, builds with the true flag and closes every window. A refusal leaves the detail
    /// panel open.
    /// </summary>
    private void OnUseStoneCallback(bool use)
    {
        if (use)
        {
            TGHolyTownSystem.Instance.OnConstruction(SelBuildingIndex, true);
            TGUITopBar.Instance.CloseAllWnds();
        }
    }
}
