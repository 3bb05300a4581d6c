/*
 * Lists the cleared Normal and Event stages at the chosen difficulty that appear in one item's
 * GettingDungeon entries, and lets the player start one of them. Show stores the item and calls
 * Refresh. Refresh fills the item header, rebuilds SlotList through Initialize and resets the list
 * view, which then reads rows through OnGetItemCount and OnUpdateItem. Each row is a SearchSlot
 * whose button calls back through the static Instance into OnAttack. OnAttack sets
 * TGUIHome.bItemSearchMode and location state, then either opens the event dungeon info after a
 * transition or sends a move packet and loads the world. OnLevelChange moves to the next
 * difficulty and refreshes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Item = TGItemsTable.Item;
using TGStage = TGStagesTable.Stage;
using TGDungeon = TGDungeonsTable.Dungeon;
using TGField = TGFieldsTable.Field;

/// <summary>
/// 모험용 아이템 검색 결과창
/// </summary>
public class TGWndBagageItemSearch : TGWndBase
{
    public GameObject Root;
    UIGrid Grid;
    GameObject DefaultPrefab;
    Item ItemData;
    /// <summary>
    /// Kept by OnAttack so that OnStartEventDungeon, which runs later as a transition callback,
    /// still knows which dungeon and stage to open.
    /// </summary>
    Item.sGettingDungeon.sDungeon SaveDungeon;
    UIButton btnhardLevelChange;
    UILabel lblHardDisplay;
    UILabel lblEmptyText;
    /// <summary>
    /// Rows for the list view, rebuilt on every Refresh; a list-view index is an index into this
    /// list.
    /// </summary>
    public List<Item.sGettingDungeon.sDungeon> SlotList = new List<Item.sGettingDungeon.sDungeon>();
    public TGListView m_ListView;
    /// <summary>
    /// Difficulty filter for Initialize, and the difficulty OnAttack uses to match massive-dungeon
    /// nodes; starts at Easy and is changed only by OnLevelChange.
    /// </summary>
    TGEnums.DungeonDifficulty CurrentLevel = TGEnums.DungeonDifficulty.Easy;
    GameObject itemInfo;

    #region static
    /// <summary>
    /// Holds the last awakened window without keeping it alive for the garbage collector; the
    /// static Instance property reads it back.
    /// </summary>
    static System.WeakReference s_Instance = new System.WeakReference(null);
    /// <summary>
    /// Rebuilds SlotList from ItemData, so it can only run after Show has set the item. An entry is
    /// kept only if its stage exists in the stage table, has the CurrentLevel difficulty, is
    /// cleared, and is of type Normal or Event. The empty label is shown when no entry passes.
    /// </summary>
    void Initialize()
    {
        SlotList.Clear();

        List<Item.sGettingDungeon.sDungeon> dungeons = ItemData.GettingDungeon.Dungeons;
        for(int i=0;i<dungeons.Count;++i)
        {
            Item.sGettingDungeon.sDungeon info = dungeons[i];
            TGStage stage = TGStagesTable.Instance.GetStage(info.Stage);
            if( stage == null ) continue;

            // For example, an entry pointing at a cleared Hard stage is skipped while CurrentLevel
            // is Easy, and it appears again after OnLevelChange reaches Hard.
            if( CurrentLevel != stage.Difficulty || TGStageInfos.Instance.IsClearStage(info.Stage) == false || (stage.Type != TGEnums.DungeonTypes.Normal && stage.Type != TGEnums.DungeonTypes.Event ) ) continue;

            SlotList.Add(info);
        }

        lblEmptyText.gameObject.SetActive(SlotList.Count == 0);
    }

    /// <summary>
    /// Orders cleared stages before uncleared ones and returns 0 when both are cleared or both are
    /// uncleared, so it only splits the list into two groups.
    /// </summary>
    private class SortDungeonClear : IComparer<Item.sGettingDungeon.sDungeon>
    { 
	    public int Compare(Item.sGettingDungeon.sDungeon x, Item.sGettingDungeon.sDungeon y)
        {
            if (TGStageInfos.Instance.IsClearStage(x.Stage) && !TGStageInfos.Instance.IsClearStage(y.Stage))
                return -1;
            else if (!TGStageInfos.Instance.IsClearStage(x.Stage) && TGStageInfos.Instance.IsClearStage(y.Stage))
                return 1;

            return 0;
        }
    }

    /// <summary>
    /// Returns 0 if either stage is cleared or missing from the table. Otherwise it returns -1 only
    /// when x has both the lower level and the lower stage index, and 1 when x has the higher
    /// level. For example, x at Lv 3 with stage 105 against y at Lv 5 with stage 110 gives -1.
    /// </summary>
    private class SortDungeonLevel : IComparer<Item.sGettingDungeon.sDungeon>
    {
        public int Compare(Item.sGettingDungeon.sDungeon x, Item.sGettingDungeon.sDungeon y)
        {
            if (TGStageInfos.Instance.IsClearStage(x.Stage) || TGStageInfos.Instance.IsClearStage(y.Stage))
                return 0;   // 이미 클리어한 스테이지는 무시한다.

            TGStage CurQuest = TGStagesTable.Instance.GetStage(x.Stage);
            TGStage NextQuest = TGStagesTable.Instance.GetStage(y.Stage);
            if (CurQuest == null || NextQuest == null)
                return 0;

            if (CurQuest.Lv < NextQuest.Lv && x.Stage < y.Stage)
                return -1;
            else if ( CurQuest.Lv > NextQuest.Lv && TGStageInfos.Instance.IsClearStage(x.Stage) == false )
                return 1;

            return 0;
        }
    }

    /// <summary>
    /// Finds the child widgets by name and hooks up the list-view callbacks. m_ListView is
    /// dereferenced here, so it must already be assigned on the object.
    /// </summary>
    void Awake()
    {
        s_Instance.Target = this;

        Root = TGUtil.GetChild(transform, "root");
        Grid = TGUtil.GetChild(transform, "Grid").GetComponent<UIGrid>();
        DefaultPrefab = TGUtil.GetChild(transform,"UI_SearchSlot");
        // OnUpdateItem reads a SearchSlot from each row object, so the row template is given that
        // component here.
        DefaultPrefab.AddComponent<SearchSlot>();

        btnhardLevelChange = TGUtil.GetChild(transform, "btn_HardLevel").GetComponent<UIButton>();
        // The handler is bound by method name, so renaming OnLevelChange breaks the button.
        btnhardLevelChange.onClick.Add(new EventDelegate(this,"OnLevelChange"));

        lblEmptyText = TGUtil.GetChild(base.gameObject.transform, "lbl_Empty").GetComponent<UILabel>();
        lblHardDisplay = TGUtil.GetChild(transform, "grp_LevelDisplay").GetComponentInChildren<UILabel>();

        lblEmptyText.gameObject.SetActive(false);

        itemInfo = TGUtil.GetChild(this.transform, "UIWiz_ItemSlot");

        m_ListView.OnUpdateItem = OnUpdateItem;
        m_ListView.OnGetItemCount = OnGetItemCount;
	}
    #endregion

    /// <summary>
    /// The item is stored before Refresh, because Refresh reads its icon, rarity, bag count and
    /// GettingDungeon list.
    /// </summary>
    public void Show(GameObject InPrevWindow, Item _ItemData)
    {
        Show();

        ItemData = _ItemData;

        Root.SetActive(true);

        Refresh();
    }

    /// <summary>
    /// Clears the top bar's sub-bar, which Refresh filled with the search title.
    /// </summary>
    public override void Hide()
    {
        base.Hide();

        Root.SetActive(false);

        TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1);
    }

    /// <summary>
    /// Runs Refresh again with the same item and difficulty, so stages cleared while the window was
    /// covered now appear.
    /// </summary>
    public override void Restore()
    {
        base.Restore();

        Root.SetActive(true);

        Refresh();
    }

    /// <summary>
    /// Updates the top bar, difficulty label and item header. It then rebuilds SlotList before
    /// resetting the list view, so the list view counts the new rows.
    /// </summary>
    void Refresh()
    {
        TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIItemSearch"), string.Empty, string.Empty, TGUITopBar.SubType.Type1);
        lblHardDisplay.text = CurrentLevel.ToString();

        TGUtil.GetChild(itemInfo.transform, "texIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(ItemData.Icon);
        TGUtil.GetChild(itemInfo.transform, "sprRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(ItemData.Rarity);
        // Shows the owned count with an X prefix; 12 items in the bag show as "X12".
        TGUtil.GetChild(itemInfo.transform, "lblOwner").GetComponent<UILabel>().text = "X" + TGBagage.Instance.GetItemCount(ItemData.Index).ToString();
        TGUtil.GetChild(itemInfo.transform, "lblStat").GetComponent<UILabel>().text = Localization.Get(ItemData.NameSID);

        Initialize();
        m_ListView.Reset();
    }

    /// <summary>
    /// Starts the chosen stage, using two different paths for Event stages and for the others.
    /// </summary>
    void OnAttack(Item.sGettingDungeon.sDungeon dungeon, TGStage stage)
    {
        // If the party check fails, nothing changes: SaveDungeon and the search-mode flag are left
        // as they were.
        if (TGUtil.PartyCheckOnPopup() == false)
            return;
        SaveDungeon = dungeon;

        // Raised before leaving the window; Cancel and ComeBack lower it again.
        TGUIHome.bItemSearchMode = true;
        if (stage.Type == TGEnums.DungeonTypes.Event)
        {
            // Event stages skip all the location setup below. After the transition,
            // OnStartEventDungeon hides this window and opens the event dungeon info for
            // SaveDungeon.
            WndSceneTransitionStart(OnStartEventDungeon);
        }
        else
        {
            TGMasterLocationInfo.Instance.CurFieldNodeIndex = dungeon.Dindex;
            TGMasterLocationInfo.Instance.IsInDungeonField = true; //던전이 추가됨으로써 던전도전인지 필드탐색인지 구분출력 필요
            TGMasterLocationInfo.Instance.IsInTown = false;

            TGDungeon DungeonData = TGDungeonsTable.Instance.GetDungeon(dungeon.Dindex);
            // An AttachField of -1, or a dungeon missing from the table, falls through to the
            // plain last-digit node index.
            if (DungeonData != null && DungeonData.AttachField != -1)
            {
                TGMasterLocationInfo.Instance.CurFieldIndex = DungeonData.AttachField;
                if (DungeonData.isMassive)
                {
                    // For a massive dungeon, scans every tile node. For each node it looks up the
                    // stage at the current difficulty and picks the Stage-type node whose stage
                    // matches. The node index is then composed from that tile index and node
                    // index.
                    TGMassivedungeonfieldsTable.MassiveDungeonField DungeonField = TGMassivedungeonfieldsTable.Instance.GetMassiveDungeonField(DungeonData.MassiveIndex);
                    bool foundIndex = false;
                    for (int i = 0; i < DungeonField.DungeonTiles.Count; ++i)
                    {
                        TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile Tile = DungeonField.DungeonTiles[i];
                        for (int j = 0; j < Tile.Nodes.Nodes.Count; ++j)
                        {
                            TGEnums.DungeonDifficulty level = CurrentLevel;
                            TGStage foundStage = TGStagesTable.Instance.GetDiffStage(Tile.Nodes.Nodes[j].Value, level);
                            if (foundStage == null)
                                continue;

                            if (Tile.Nodes.Nodes[j].Type == TGEnums.NodeType.Stage && foundStage.Index == stage.Index)
                            {
                                TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = TGMDungeonField.ComposeNodeIndex(Tile.TileIndex, Tile.Nodes.Nodes[j].NodeIndex);
                                foundIndex = true;
                                // This only leaves the node loop; the foundIndex check below ends
                                // the tile loop.
                                break;
                            }
                        }

                        if (foundIndex == true)
                        {
                            // The attached field's difficulty is set only when a matching node was
                            // found.
                            TGMasterInfos.SetDifficulty(DungeonData.AttachField, CurrentLevel);
                            break;
                        }
                    }

                    // -1 marks that no node matched this stage.
                    if (!foundIndex)
                        TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = -1;
                }
                else
                {
                    // For example, stage 1023 gives node index 3.
                    TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = dungeon.Stage % 10; //마지막자리가 해당 스테이지를 가리킨다.
                }
            }
            else
            {
                TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = dungeon.Stage % 10; //마지막자리가 해당 스테이지를 가리킨다.
            }

            // The transition starts before the move request. On success the windows are hidden and
            // the world scene loads; on failure the callback does nothing.
            TGScreenTransition.Instance.StartTransition();
            TGMasterLocationInfo.Instance.SendMovePacket(delegate(bool Success, LitJson.JsonData Recv)
            {
                if (Success)
                {
                    AllHide();
                    StartCoroutine(TGSceneManager.Instance.GotoWorld());
                }
            });
        }
    }
    
    /// <summary>
    /// Builds a fresh sDungeon from the stage table record, so the row's Dindex comes from
    /// stageData.Dungeon rather than from the SlotList entry. Initialize already dropped entries
    /// whose stage was missing.
    /// </summary>
    public void OnUpdateItem(int index, GameObject go)
    {
        SearchSlot Slot = go.GetComponent<SearchSlot>();

        TGStage stageData = TGStagesTable.Instance.GetStage(SlotList[index].Stage);
        Item.sGettingDungeon.sDungeon Dungeon = new Item.sGettingDungeon.sDungeon();
        Dungeon.Dindex = stageData.Dungeon;
        Dungeon.Stage = stageData.Index;        
        Slot.SetSearchSlot(Dungeon, stageData);
    }

    public int OnGetItemCount()
    {
        return SlotList.Count;
    }

    void OnStartEventDungeon()
    {
        Hide();
        TGWndOpenHelper.Instance.ShowEventDungeonInfo(this.gameObject, SaveDungeon.Dindex, SaveDungeon.Stage);
    }

    /// <summary>
    /// Hides this window and, if they exist, the item detail popup and the bag window, so none of
    /// them stays open after the world loads.
    /// </summary>
    public void AllHide()
    {
        Hide();
        if (TGPopupBagageItemDetail.Instance)
            TGPopupBagageItemDetail.Instance.Hide();
        if(TGWndItemBagage.Instance)
            TGWndItemBagage.Instance.Hide();
    }

    /// <summary>
    /// Lowers the search-mode flag that OnAttack raised.
    /// </summary>
    public void Cancel()
    {
        TGUIHome.bItemSearchMode = false;
    }

    public void ComeBack()
    {
        if (TGUIHome.bItemSearchMode == true)
            TGUIHome.bItemSearchMode = false;
    }

    /// <summary>
    /// Raises the difficulty's integer value by one and wraps to Easy once it goes above 2. It then
    /// refreshes so the list and the label match the new level.
    /// </summary>
    void OnLevelChange()
    {
        CurrentLevel = CurrentLevel + 1;
        if ((int)CurrentLevel > 2)
            CurrentLevel = TGEnums.DungeonDifficulty.Easy;

        Refresh();
    }

    public static TGWndBagageItemSearch Instance { get { return (TGWndBagageItemSearch)s_Instance.Target; } }

    /// <summary>
    /// Row component. Awake caches the widgets, and SetSearchSlot fills them and sets up the button
    /// for one stage.
    /// </summary>
    public class SearchSlot : MonoBehaviour
    {
        UILabel lblName;
        UILabel lblStageNameNumber;
        UILabel lblNeedPoint;
        UIButton btnAttack;
        UISprite sprImg;
        UISprite[] Stars = new UISprite[3];

        void Awake()
        {
            lblName = TGUtil.GetChild(transform, "lblDungeonName").GetComponent<UILabel>();
            lblStageNameNumber = TGUtil.GetChild(transform, "lblStageDesc").GetComponent<UILabel>();
            lblNeedPoint = TGUtil.GetChild(transform, "lblneedpoint").GetComponent<UILabel>();
            btnAttack = this.GetComponent<UIButton>();
        }

        public void SetSearchSlot(Item.sGettingDungeon.sDungeon dungeon,TGStage stage)
        {
            // 도전 버튼.
            EventDelegate.Set(btnAttack.onClick, delegate()
            {
                List<TGEventDungeonManager.EventDungeon> activeEventdungeon = TGEventDungeonManager.Instance.GetActiveEventDungeons(TGEnums.DungeonTypes.Event);
                if ( stage.Type == TGEnums.DungeonTypes.Event && activeEventdungeon.Contains(TGEventDungeonManager.Instance.GetEventDungeon(dungeon.Dindex)) == false)
                {
                    TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UINotEnterDungeon", TGUIMsg.MsgType.OK);
                    return;
                }
                TGWndBagageItemSearch.Instance.OnAttack(dungeon, stage);
            });

            TGStageInfos.TGStageInfo info = TGStageInfos.Instance.GetStageInfo(stage.Index);

            // A stage with no saved info gets three false bits, so all three stars show the
            // unearned sprite.
            System.Collections.BitArray achievement = null;
            if (info == null)
            {
                achievement = new System.Collections.BitArray(3);
                achievement.SetAll(false);
            }
            else
            {
                achievement = info.Achivement;
            }

            for (int i = 0; i < 3; i++)
            {
                // The star sprites are looked up again by the names Star0 to Star2 on every fill.
                Stars[i] = TGUtil.GetChild(transform, "Star" + i).GetComponent<UISprite>();

                if (achievement[i])
                    Stars[i].spriteName = "UI_Icon_achievement_1";
                else
                    Stars[i].spriteName = "UI_Icon_achievement_2";
            }
                        
            TGDungeon Dungeon = TGDungeonsTable.Instance.GetDungeon(dungeon.Dindex);
            TGFieldsTable.Field Field = null;
            if (Dungeon != null)
            {
                Field = TGFieldsTable.Instance.GetField(Dungeon.AttachField);
            }

            if (Field != null)
            {
                lblName.text = Field.NameSID;
            }
            else
            {
                lblName.text = string.Empty;
            }
            lblStageNameNumber.GetComponentInChildren<UILabel>().text = "UIGoatt";
            lblStageNameNumber.text = Localization.Get(stage.NameSID);

            // Shows the AP cost when the stage has one, and the BP cost otherwise. Each matching
            // time event halves the cost, rounding up. A stage-area event and a field event for
            // field 200 or field 400 can both apply. For example, 15 AP becomes 8, and then 4.
            if (stage.APoint > 0)
            {
                int AP = stage.APoint;
                if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.Instance.GetTimeEventAreaType(stage.Index), TGEnums.TimeEventType.AP))
                    AP = Mathf.CeilToInt(AP * 0.5f);

                if (Dungeon != null)
                {
                    if (Dungeon.AttachField == 200)
                    {
                        if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Field1, TGEnums.TimeEventType.AP))
                            AP = Mathf.CeilToInt(AP * 0.5f);
                    }
                    else if (Dungeon.AttachField == 400)
                    {
                        if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Field2, TGEnums.TimeEventType.AP))
                            AP = Mathf.CeilToInt(AP * 0.5f);
                    }
                }
                lblNeedPoint.text = Localization.Get("UINeedAP") + " : " + AP;
            }
            else
            {
                int BP = stage.BPoint;
                if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.Instance.GetTimeEventAreaType(stage.Index), TGEnums.TimeEventType.BP))
                    BP = Mathf.CeilToInt(BP * 0.5f);

                if (Dungeon != null)
                {
                    if (Dungeon.AttachField == 200)
                    {
                        if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Field1, TGEnums.TimeEventType.BP))
                            BP = Mathf.CeilToInt(BP * 0.5f);
                    }
                    else if (Dungeon.AttachField == 400)
                    {
                        if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Field2, TGEnums.TimeEventType.BP))
                            BP = Mathf.CeilToInt(BP * 0.5f);
                    }
                }
                lblNeedPoint.text = Localization.Get("UINeedBP") + " : " + BP;
            }

            // Initialize only lists cleared stages, so the disabled branch shows the need-clear
            // key only for stages that lost their cleared status after the list was built.
            if (TGStageInfos.Instance.IsClearStage(dungeon.Stage))
            {
                btnAttack.isEnabled = true;
            }
            else
            {
                btnAttack.GetComponentInChildren<UILabel>().text = "UINeedClearFirst";
                btnAttack.isEnabled = false;
            }
        }
    }   
}
