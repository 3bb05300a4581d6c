/*
 * Shows the upgrade popup for one existing holy town building and sends the upgrade request. Show
 * looks the building up by ID into BuildingData, and Refresh then fills in the icon, name, current
 * and next level, build time, gold cost and required goods slots. Refresh also records in
 * HasEnoughGoods whether the bag and gold cover the cost. A click on the construction button goes
 * through OnUpgradeBuilding, which may block the upgrade or ask for confirmation, and then
 * UpgradeBuildingGo, which reads that flag to either request the upgrade directly or offer to
 * spend stones instead. Closing always goes through the top bar's back callback.
 */
using UnityEngine;
using System;

public class TGUIWndHTBuildingUpgrade : TGWndBase
{
    /// <summary>
    /// Entry for the building being upgraded, set by Show. Refresh and every upgrade step read it,
    /// so they must run only after a successful Show.
    /// </summary>
    private TGHolyTownManager.HolyTownBuildingData BuildingData;

    private GameObject RootObject;
    private GameObject ConstructionBtn;

    /// <summary>
    /// Instance reads back through this weak reference, so the static accessor finds the live
    /// window without keeping it reachable for garbage collection.
    /// </summary>
    private static WeakReference s_Instance = new WeakReference(null);

    /// <summary>
    /// Result of the last Refresh: false when any required item or the gold falls short.
    /// UpgradeBuildingGo uses it to choose between a plain request and the stone offer, so it is
    /// only current after Refresh has run.
    /// </summary>
    private bool HasEnoughGoods;

    private void Awake()
    {
        s_Instance.Target = this; // tricky

        IsPopup = true;

        RootObject = TGUtil.GetChild(transform, "root");
        ConstructionBtn = TGUtil.GetChild(RootObject.transform, "btn_Construction");
        // NGUI resolves this handler by method name, so renaming OnUpgradeBuilding silently
        // detaches the button.
        ConstructionBtn.GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnUpgradeBuilding"));

        // The content stays hidden until Show or Restore activates it.
        RootObject.SetActive(false);
    }

    public void Show(GameObject InPrevWindow, long InBuildingID)
    {
        // An unknown ID hides the window and returns without Refresh, which would otherwise read
        // the missing building data.
        if (TGHolyTownManager.Instance.BuildingDatas.TryGetValue(InBuildingID, out BuildingData) == false)
        {
            Hide();
            BuildingData = null;
            return;
        }

        base.Show();
        RootObject.SetActive(true);

        Refresh();
    }

    public override void Hide()
    {
        base.Hide();
        RootObject.SetActive(false);
    }

    public override void OnBack()
    {
        Close();
    }

    /// <summary>
    /// Refreshes again because goods counts and gold may have changed while the window was away,
    /// for example after a goods slot opened the item detail window.
    /// </summary>
    public override void Restore()
    {
        base.Restore();
        RootObject.SetActive(true);

        Refresh();
    }

    public static TGUIWndHTBuildingUpgrade Instance
    {
        get { return s_Instance.Target as TGUIWndHTBuildingUpgrade; }
    }

    /// <summary>
    /// Both back and close go through the top bar's back callback instead of hiding this window
    /// directly.
    /// </summary>
    public void Close()
    {
        TGUITopBar.Instance.OnBackCallback();
    }

    private void Refresh()
    {
        TGUITopBar.Instance.UpdateSubBarResources(true, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, IsPopup, false);

        // The town hall icon changes every 5 levels, up to 5 steps. At level 12, 12 / 5 = 2 gives
        // the tail "_3" and the icon Icon + "_3". Levels 0 to 4 give step 0 and the plain icon.
        // Level 30 gives 6, which is clamped to 5 for the tail "_6".
        if (BuildingData.Index == TGHolytownconstTable.Instance.MainConsts.TownHallIndex)
        {
            int interval = 5;
            int maxlevel = 5;

            int level = BuildingData.Level / interval;
            if (level > maxlevel)
                level = maxlevel;

            string level_tail = (level == 0) ? string.Empty : string.Format("_{0}", level + 1);
            string icon_name = string.Format("{0}{1}", BuildingData.Table.Icon, level_tail);

            TGUtil.GetChild(RootObject.transform, "sprIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetHTIconTexture(icon_name);
        }
        else
        {
            TGUtil.GetChild(RootObject.transform, "sprIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetHTIconTexture(BuildingData.Table.Icon);
        }

        TGUtil.GetChild(RootObject.transform, "lblName").GetComponent<UILabel>().text = Localization.Get(BuildingData.Table.NameSID);

        // At or past the table maximum, the level shows "Max", the cost and goods are hidden and
        // the button is disabled. HasEnoughGoods is not recomputed in this branch.
        if (BuildingData.Table.BuildingMaxLv <= BuildingData.Level) // 건설 완료
        {
            // 첫줄
            {
                TGUtil.GetChild(RootObject.transform, "lblCurLevel").GetComponent<UILabel>().text = "Max";
                TGUtil.GetChild(RootObject.transform, "lblNextLevel").GetComponent<UILabel>().text = string.Empty;
                TGUtil.GetChild(RootObject.transform, "ArrowRootRightDown").SetActive(false);
            }

            // 둘째줄
            {
                TGUtil.GetChild(RootObject.transform, "lblTime").GetComponent<UILabel>().text = string.Empty;
                GameObject go = TGUtil.GetChild(RootObject.transform, "NeedGoods");

                TGUtil.GetChild(RootObject.transform, "AssetsCrone").SetActive(false);
                go.SetActive(false);

                TGUtil.GetChild(RootObject.transform, "lblGoodsDesc").GetComponent<UILabel>().text = string.Empty;
            }

            // 셋째줄
            {
                ConstructionBtn.GetComponent<UIButton>().isEnabled = false;
            }
        }
        else
        {
            // 첫줄

            {
                TGUtil.GetChild(RootObject.transform, "lblCurLevel").GetComponent<UILabel>().text = Localization.Get("UIHEROLevel") + BuildingData.Level.ToString();
                TGUtil.GetChild(RootObject.transform, "lblNextLevel").GetComponent<UILabel>().text = Localization.Get("UIHEROLevel") + (BuildingData.Level + 1).ToString();
                TGUtil.GetChild(RootObject.transform, "ArrowRootRightDown").SetActive(true);
            }

            // 둘째줄

            {
                // Time and price scale with the next level. A BuildTime of 60 at level 2 gives 60
                // * 3 = 180 seconds, and a BuildPrice of 100 gives 300.
                TGUtil.GetChild(RootObject.transform, "lblTime").GetComponent<UILabel>().text = string.Format(Localization.Get("UIConstructionTime"), TGGlobal.GetRemainTime(TimeSpan.FromSeconds(BuildingData.Table.BuildInfo.BuildTime * (BuildingData.Level + 1))));

                TGUtil.GetChild(RootObject.transform, "AssetsCrone").SetActive(true);
                TGUtil.GetChild(TGUtil.GetChild(RootObject.transform, "AssetsCrone").transform, "lbl_Content").GetComponent<UILabel>().text = TGUtil.GetThousandComma(BuildingData.Table.NeedResources.BuildPrice * (BuildingData.Level + 1));

                // The price turns the negative colour when it exceeds MasterGold. The same product
                // is compared again after the goods pass.
                if (BuildingData.Table.NeedResources.BuildPrice * (BuildingData.Level + 1) > TGMasterInfos.Instance.MasterGold)
                    TGUtil.GetChild(TGUtil.GetChild(RootObject.transform, "AssetsCrone").transform, "lbl_Content").GetComponent<UILabel>().color = TGColors.Instance.CountNegative;
                else
                    TGUtil.GetChild(TGUtil.GetChild(RootObject.transform, "AssetsCrone").transform, "lbl_Content").GetComponent<UILabel>().color = TGColors.Instance.CountPositive;

                GameObject AllNeedGoodsGO = TGUtil.GetChild(RootObject.transform, "NeedGoods");

                // Starts true and is cleared by any item that falls short, then by a gold
                // shortfall.
                HasEnoughGoods = true;

                // Slots Goods1..GoodsN are fixed UI children. With 2 requirements and a maximum of
                // 4, Goods1 and Goods2 are filled, while Goods3 and Goods4 are hidden and their
                // click handlers cleared.
                for (int i = 0; i < TGGlobal.MaxHolytownGoods; i++)
                {
                    GameObject GoodGO = TGUtil.GetChild(AllNeedGoodsGO.transform, "Goods" + (i + 1).ToString());

                    // Requirements are indexed by the current level, so the list must hold an
                    // entry for every level below the maximum.
                    if (BuildingData.Table.NeedGoodsPerLevels[BuildingData.Level].NeedGoods.Count > i)
                    {
                        GoodGO.SetActive(true);

                        TGItemsTable.Item ItemTable = TGItemsTable.Instance.GetItem(BuildingData.Table.NeedGoodsPerLevels[BuildingData.Level].NeedGoods[i].Item);

                        TGUtil.GetChild(GoodGO.transform, "itemIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(ItemTable.Icon);
                        TGUtil.GetChild(GoodGO.transform, "lblCount").GetComponent<UILabel>().text = BuildingData.Table.NeedGoodsPerLevels[BuildingData.Level].NeedGoods[i].Count.ToString();

                        if (GoodGO.GetComponent<UIButton>() != null)
                        {
                            // EventDelegate.Set replaces the existing handlers, so repeated
                            // Refresh calls do not stack clicks. ItemTable is declared inside the
                            // loop, so each slot's closure opens its own item. The click runs a
                            // screen transition that hides this window and shows the item detail.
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

                        if (TGBagage.Instance.GetItemCount(ItemTable.Index) < BuildingData.Table.NeedGoodsPerLevels[BuildingData.Level].NeedGoods[i].Count)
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

                // Gold is only checked when the goods suffice, so the goods shortage message takes
                // precedence over the gold one. The button stays enabled in every case, and the
                // flag routes the click to the stone offer.
                if (HasEnoughGoods)
                {
                    if (BuildingData.Table.NeedResources.BuildPrice * (BuildingData.Level + 1) > TGMasterInfos.Instance.MasterGold)
                    {
                        HasEnoughGoods = false;

                        TGUtil.GetChild(RootObject.transform, "lblGoodsDesc").GetComponent<UILabel>().text = Localization.Get("UIMsgNotEnoughCrone");
                        ConstructionBtn.GetComponent<UIButton>().isEnabled = true;
                    }
                    else
                    {
                        TGUtil.GetChild(RootObject.transform, "lblGoodsDesc").GetComponent<UILabel>().text = string.Empty;
                        ConstructionBtn.GetComponent<UIButton>().isEnabled = true;
                    }
                }
                else
                {
                    TGUtil.GetChild(RootObject.transform, "lblGoodsDesc").GetComponent<UILabel>().text = Localization.Get("UIGoodsNotEnough");
                    ConstructionBtn.GetComponent<UIButton>().isEnabled = true;
                }
            }
        }

        // Repositions the grid after slots were toggled, so the visible slots are laid out
        // together.
        TGUtil.GetChild(RootObject.transform, "NeedGoods").GetComponent<UIGrid>().Reposition();
    }

    /// <summary>
    /// A forge or training building with any related action whose first value is above zero refuses
    /// the upgrade with an OK message. Gacha buildings, support-type buildings and table index 203
    /// ask for confirmation first; all others upgrade at once.
    /// </summary>
    private void OnUpgradeBuilding()
    {
        if (BuildingData.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Forge)
        {
            TGHolyTownManager.HolyTownBuildingAction[] actions = BuildingData.RelActions.ToArray();

            for (int i = 0; i < actions.Length; ++i)
            {
                if (actions[i].Values[0] > 0)
                {
                    TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgForgeError",
                        TGUIMsg.MsgType.OK,
                        null,
                        null,
                        string.Empty, string.Empty,
                        0, TGUIMsg.MoneyViewTpye.None);

                    return;
                }
            }
        }

        if (BuildingData.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Training)
        {
            TGHolyTownManager.HolyTownBuildingAction[] actions = BuildingData.RelActions.ToArray();
            for (int i = 0; i < actions.Length; ++i)
            {
                if (actions[i].Values[0] > 0)
                {
                    TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgTrainingError", TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None);
                    return;
                }
            }
        }

        if (BuildingData.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Gacha
            || BuildingData.Table.BuildingType == TGEnums.HolyTownBuildingType.Support
            || BuildingData.Table.Index == 203
            )
        {
            TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgTownUpgradeConfirm",
                TGUIMsg.MsgType.YES_NO,
                delegate() { UpgradeBuildingGo(); },
                null,
                string.Empty, string.Empty,
                0, TGUIMsg.MoneyViewTpye.None);
        }
        else
        {
            UpgradeBuildingGo();
        }
    }

    /// <summary>
    /// The false second argument is the plain request. OnUseStoneCallback sends the same request
    /// with true after the player agrees to spend stones. The stone count comes from the current
    /// level's requirement entry.
    /// </summary>
    private void UpgradeBuildingGo()
    {
        // Check if has goods for upgrade && Check if has enough crone
        if (HasEnoughGoods == true)
            TGHolyTownManager.Instance.ReqUpgradeBuilding(BuildingData.BuildingID, false, this.OnRecvUpgradeBuilding);
        else
        {
            TGHolytownbuildingsTable.HolyTownBuilding BuildingTable = BuildingData.Table;
            int UseStoneCount = BuildingTable.NeedGoodsPerLevels[BuildingData.Level].NotItemNeedStone;
            TGWndOpenHelper.Instance.ShowUseStone(string.Format(Localization.Get("UIHolyAskLevelupUseStone"), UseStoneCount), UseStoneCount, OnUseStoneCallback);
        }
    }

    /// <summary>
    /// Tells the town system that the upgrade started for BuildingData's ID, then closes the
    /// window.
    /// </summary>
    private void OnRecvUpgradeBuilding(bool success, TGHolyTownManager.HolyTownBuildingData buildingData)
    {
        TGHolyTownSystem.Instance.OnStartUpgrade(BuildingData.BuildingID);
        Close();
    }

    /// <summary>
    /// A declined stone offer does nothing and leaves the window open.
    /// </summary>
    private void OnUseStoneCallback(bool use)
    {
        if (use)
            TGHolyTownManager.Instance.ReqUpgradeBuilding(BuildingData.BuildingID, true, OnRecvUpgradeBuilding);
    }
}
