/*
 * Popup that lists the AP or BP restoring items the player holds, lets the player use one through
 * a server request, and shows the current points with a countdown to the next point. Show(type)
 * resets the counters, fills the labels for that type, rebuilds the item cards from the item
 * table, then sets the arrow buttons and the empty state. currentCount is the carousel position:
 * the arrow handlers change it and animate the scroll with ScrollPanel, and the centering callback
 * sets it from the centered card's instance ID. OnUse records the point count and sends the
 * request; OnResponsCharge applies the returned user and bag data, shows the result, and Refresh
 * updates or removes the used card. Update redraws the gauge and timer each frame, and Hide sets
 * the type to None, so Update skips both branches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LitJson;

public class TGUIAPChargePopup : TGWndBase
{
    public enum ChargeType
    {
        None,
        AP,
        BP
    }

    public GameObject Root;
    public GameObject Grid;
    public GameObject Item;
    public GameObject EmptyLabel;

    private UILabel lblTitle;
    private UILabel lblTopContents;
    private UILabel lblBottomContents;
    private UILabel lblCountView;
    private UILabel lblTime;
    private UIButton btLeftArrow;
    private UIButton btRightArrow;
    private UIButton btGoShop;
    private UISprite apGage;
    private UISprite bpGage;
    private UIPanel scrollPanel;
    private TGCenterOnChild centerOnChild;

    private ChargeType chargeType;
    private GameObject selectCharge;
    private TGItemsTable.Item selectTable;

    /// <summary>
    /// Instance ID of the card last centered by centerOnChild; 0 means no card has been centered
    /// yet.
    /// </summary>
    private int currentItemID;
    /// <summary>
    /// Carousel position, set to 1 by ShowInit and moved by the arrow handlers. The centering
    /// callback sets it to the card's index in chargeItemIDs, or -1 when the ID is missing.
    /// </summary>
    private int currentCount;
    /// <summary>
    /// Number of cards built by the last Show, lowered by Refresh when a used-up card is removed.
    /// </summary>
    private int createCount;
    /// <summary>
    /// Point count just before the last use, shown in the result message next to the new count.
    /// </summary>
    private int beforeChargeCount;
    /// <summary>
    /// Instance IDs of the created cards, in creation order, used to map a centered card back to a
    /// position.
    /// </summary>
    private List<int> chargeItemIDs = new List<int>();

    //Instance
    protected static System.WeakReference s_Instance = new System.WeakReference(null);
    public static TGUIAPChargePopup Instance
    {
        get { return s_Instance.Target as TGUIAPChargePopup; }
    }

    private void Awake()
    {
        s_Instance.Target = this;
        // Init must run before the lines below, which use the widgets it caches.
        Init();
        IsPopup = true;
        Root.SetActive(false);
        // Item is only a template; clones of it are activated in SetItem.
        Item.SetActive(false);
        //empty 시작부들 텍스트 꼬임
        lblBottomContents.text = string.Empty;
    }

    private void Init()
    {
        lblTitle = TGUtil.GetChild(transform, "lbl_title").GetComponent<UILabel>();
        lblTopContents = TGUtil.GetChild(transform, "lbl_text").GetComponent<UILabel>();
        lblBottomContents = TGUtil.GetChild(transform, "lbl_bottom").GetComponent<UILabel>();
        lblCountView = TGUtil.GetChild(transform, "lbl_apView").GetComponent<UILabel>();
        lblTime = TGUtil.GetChild(transform, "lbl_time").GetComponent<UILabel>();
        btLeftArrow = TGUtil.GetChild(transform, "bt_leftArrow").GetComponent<UIButton>();
        btRightArrow = TGUtil.GetChild(transform, "bt_rightArrow").GetComponent<UIButton>();
        btGoShop = TGUtil.GetChild(transform, "btn_Shop").GetComponent<UIButton>();
        apGage = TGUtil.GetChild(transform, "ap_Gauge").GetComponent<UISprite>();
        bpGage = TGUtil.GetChild(transform, "bp_Gauge").GetComponent<UISprite>();
        scrollPanel = TGUtil.GetChild(transform, "Scroll View").GetComponent<UIPanel>();
        centerOnChild = TGUtil.GetChild(scrollPanel.transform, "Grid").GetComponent<TGCenterOnChild>();
        // The first centered card only records its ID. A later, different card updates
        // currentCount and the arrows.
        centerOnChild.onCenter += (obj) =>
        {
            if (currentItemID == 0)
                currentItemID = obj.GetInstanceID();
            else if (currentItemID != obj.GetInstanceID())
            {
                currentItemID = obj.GetInstanceID();
                int findID = chargeItemIDs.FindIndex(i => i == currentItemID);
                currentCount = findID;
                SetArrowButton();
            }
        };
    }

    private void Update()
    {
        UpdateChargeTime();
    }

    private void UpdateChargeTime()
    {
        DateTime cur = TGUtil.CurTime();
        // Stamina.Min is the minutes per point regen interval, turned into ticks; for example 5
        // gives a 5-minute span.
        TimeSpan chargeMinutes = TimeSpan.FromTicks((TGEconomyconstsTable.Instance.MainConsts.Stamina.Min) * TimeSpan.TicksPerMinute);

        if (chargeType == ChargeType.AP)
        {
            lblCountView.text = TGMasterInfos.Instance.APoint + " / " + TGMasterInfos.Instance.MaxAPoint;
            // Gauge fill is current over max, so 30 / 60 fills half the bar.
            apGage.fillAmount = (float)TGMasterInfos.Instance.APoint / (float)TGMasterInfos.Instance.MaxAPoint;
            // At or above max no point is pending, so the timer is cleared.
            if (TGMasterInfos.Instance.APoint >= TGMasterInfos.Instance.MaxAPoint)
            {
                lblTime.text = string.Empty;
            }
            else
            {
                // Remaining time is last update time plus the interval minus now. With an update
                // at 12:00:00, 5 minutes and now 12:03:20, the timer shows 01:40; only the minutes
                // and seconds parts are printed.
                TimeSpan diff = new TimeSpan(TGMasterInfos.Instance.APointUpdateTime.Ticks + chargeMinutes.Ticks - cur.Ticks);
                lblTime.text = diff.Minutes.ToString("00") + ":" + diff.Seconds.ToString("00");
            }
        }
        else if (chargeType == ChargeType.BP)
        {
            lblCountView.text = TGMasterInfos.Instance.BPoint + " / " + TGMasterInfos.Instance.MaxBPoint;
            bpGage.fillAmount = (float)TGMasterInfos.Instance.BPoint / (float)TGMasterInfos.Instance.MaxBPoint;
            if (TGMasterInfos.Instance.BPoint >= TGMasterInfos.Instance.MaxBPoint)
            {
                lblTime.text = string.Empty;
            }
            else
            {
                TimeSpan diff = new TimeSpan(TGMasterInfos.Instance.BPointUpdateTime.Ticks + chargeMinutes.Ticks - cur.Ticks);
                lblTime.text = diff.Minutes.ToString("00") + ":" + diff.Seconds.ToString("00");
            }
        }
    }

    public override void Restore()
    {
        base.Restore();
        // Restoring the window also shows its root again, which Hide turned off.
        Root.SetActive(true);
    }

    public void Show(ChargeType type)
    {
        // Set first because ShowInit, the label branches, the item filter and Update all read the
        // type.
        chargeType = type;
        ShowInit();
        if (chargeType == ChargeType.AP)
        {
            apGage.transform.parent.gameObject.SetActive(true);
            bpGage.transform.parent.gameObject.SetActive(false);
            lblTitle.text = Localization.Get("UIAPChargetitle");
            lblTopContents.text = Localization.Get("UIAPChargesubtitle");
            lblBottomContents.text = Localization.Get("UIAPChargeDecs");
            lblCountView.text = string.Format("{0}/{1}", TGMasterInfos.Instance.APoint, TGMasterInfos.Instance.MaxAPoint);
        }
        else if (chargeType == ChargeType.BP)
        {
            apGage.transform.parent.gameObject.SetActive(false);
            bpGage.transform.parent.gameObject.SetActive(true);
            lblTitle.text = Localization.Get("UIBPChargetitle");
            lblTopContents.text = Localization.Get("UIBPChargesubtitle");
            lblBottomContents.text = Localization.Get("UIBPChargeDecs");
            lblCountView.text = string.Format("{0}/{1}", TGMasterInfos.Instance.BPoint, TGMasterInfos.Instance.MaxBPoint);
        }
        // Removes the cards from the previous Show before new ones are built.
        NGUITools.DestroyChildren(Grid.transform);
        Root.SetActive(true);
        // Items whose use type matches the popup's point type are passed to CreateItem, which
        // skips items the player does not hold.
        for (int i = 0; i < TGItemsTable.Instance.m_Items.Count; i++)
        {
            if (chargeType == ChargeType.AP)
            {
                if (TGItemsTable.Instance.m_Items[i].UseType == TGEnums.ItemUseTypes.APpointADD ||
                    TGItemsTable.Instance.m_Items[i].UseType == TGEnums.ItemUseTypes.APpointPercent)
                    CreateItem(TGItemsTable.Instance.m_Items[i]);
            }
            else if (chargeType == ChargeType.BP)
            {
                if (TGItemsTable.Instance.m_Items[i].UseType == TGEnums.ItemUseTypes.BPpointADD ||
                    TGItemsTable.Instance.m_Items[i].UseType == TGEnums.ItemUseTypes.BPpointPercent)
                    CreateItem(TGItemsTable.Instance.m_Items[i]);
            }
        }
        SetArrowButton();
        SetEmpty();
    }

    private void ShowInit()
    {
        createCount = 0;
        currentCount = 1;
        chargeItemIDs.Clear();
    }

    private void SetEmpty()
    {
        var isEmpty = createCount == 0;
        EmptyLabel.SetActive(isEmpty);
        if (chargeType == ChargeType.AP)
        {
            // The key is written to the label as it is, with no Localization.Get call.
            EmptyLabel.GetComponent<UILabel>().text = "UINotAPpotionItem";
        }
        else
        {
            EmptyLabel.GetComponent<UILabel>().text = "UINotBPpotionItem";
        }
        // The shop button appears only when no card was created.
        btGoShop.gameObject.SetActive(isEmpty);
        if (!isEmpty)
        {
            UIGrid grid = Grid.GetComponent<UIGrid>();
            if (grid != null)
            {
                grid.Reposition();
            }
        }
        if (createCount > 1)
        {
            // With 5 cards the offset is (5-3)*90 = 180; with 2 it is -90. The panel moves by the
            // offset and its clip offset moves back by the same amount, so the content shifts
            // while the clip window stays in place.
            int offsetPerItems = (createCount - 3) * 90;
            scrollPanel.clipOffset = new Vector2(-offsetPerItems, -65f);
            scrollPanel.transform.localPosition = new Vector3(offsetPerItems, 0, 0);
        }
    }

    private void SetArrowButton()
    {
        btLeftArrow.gameObject.SetActive(false);
        btRightArrow.gameObject.SetActive(false);
        // Arrows appear only with more than three cards. With 5 cards, position 1 or lower shows
        // only right, 3 or higher shows only left, and 2 shows both.
        if (createCount > 3)
        {
            if (currentCount <= 1)
            {
                btRightArrow.gameObject.SetActive(true);
            }
            else if (currentCount >= createCount - 2)
            {
                btLeftArrow.gameObject.SetActive(true);
            }
            else if (currentCount > 0)
            {
                btLeftArrow.gameObject.SetActive(true);
                btRightArrow.gameObject.SetActive(true);
            }
        }
    }

    private void CreateItem(TGItemsTable.Item itemTable)
    {
        // Only items found in the bag get a card, so createCount counts held items only.
        TGBagage.TGItemData item = TGBagage.Instance.ItemDatas.Find(i => i.ItemIndex == itemTable.Index);
        if (item != null)
        {
            createCount++;
            GameObject obj = Instantiate(Item);
            if (obj != null)
            {
                // Position and scale are reset after parenting, so the clone sits at the grid's
                // origin at unit scale until the grid repositions it.
                obj.transform.SetParent(Grid.transform);
                obj.transform.localScale = Vector3.one;
                obj.transform.localPosition = Vector3.zero;
                SetItem(obj, itemTable);

                chargeItemIDs.Add(obj.GetInstanceID());
            }
        }
    }

    private void SetItem(GameObject item, TGItemsTable.Item itemTable)
    {
        if (itemTable != null)
        {
            UITexture iconTex = TGUtil.GetChild(item.transform, "texIcon").GetComponent<UITexture>();
            UILabel lblItemCount = TGUtil.GetChild(item.transform, "lblCount").GetComponent<UILabel>();
            UIButton btUseButton = TGUtil.GetChild(item.transform, "btn_Blue").GetComponent<UIButton>();
            // EventDelegate.Set replaces any earlier click handlers on the clone. The lambda
            // captures this item's table row and card for OnUse.
            EventDelegate.Set(btUseButton.onClick, () => { OnUse(itemTable, item); });
            iconTex.mainTexture = TGUtil.GetCommonItemIconTexture(itemTable.Icon);
            TGBagage.TGItemData data = TGBagage.Instance.ItemDatas.Find(i => i.ItemIndex == itemTable.Index);
            if (data != null)
            {
                lblItemCount.text = "x" + data.ItemCount;
            }
            item.SetActive(true);
        }
    }

    public void OnUse(TGItemsTable.Item item, GameObject target)
    {
        selectCharge = target;
        selectTable = item;
        if (item != null)
        {
            TGBagage.TGItemData itemData = TGBagage.Instance.ItemDatas.Find(i => i.ItemIndex == item.Index);
            if(itemData != null)
            {
                if (chargeType == ChargeType.AP)
                {
                    // Saved before the request so the result message can show the count before and
                    // after.
                    beforeChargeCount = TGMasterInfos.Instance.APoint;
                }
                else if (chargeType == ChargeType.BP)
                {
                    beforeChargeCount = TGMasterInfos.Instance.BPoint;
                }
                // Asks the server to use one of this item; the reply goes to OnResponsCharge.
                TGWWW.Instance.RequestHttp(new TGPacketUseItem(itemData.ItemID, item.Index, 1), OnResponsCharge, false);
            }
        }
    }

    private void OnResponsCharge(bool Success, JsonData Recv)
    {
        // Error replies and replies with ret false change nothing on screen.
        if ((string)Recv["cmd"] != "error")
        {
            bool ret = (bool)Recv["ret"];
            //성공
            if (ret)
            {
                TGSoundManager.Instance.PlaySound("BattleUI", TGGlobal.SEBattleSkillTouch);
                if (Recv.HasValue("userinfo") == true)
                {
                    // userinfo arrives as a JSON string inside the reply and is parsed again
                    // before the points and update times are copied.
                    JsonData userinfo = JsonMapper.ToObject((string)Recv["userinfo"]);
                    TGMasterInfos.Instance.APoint = (int)userinfo["apoint"];
                    TGMasterInfos.Instance.BPoint = (int)userinfo["bpoint"];
                    TGMasterInfos.Instance.APointUpdateTime = DateTime.Parse((string)userinfo["apoint_update_time"]);
                    TGMasterInfos.Instance.BPointUpdateTime = DateTime.Parse((string)userinfo["bpoint_update_time"]);
                    TGMasterInfos.Instance.UpdateUserGoods(userinfo);
                }
                // The bag is replaced from the reply, so Refresh sees the new count of the used
                // item.
                TGBagage.Instance.UpdateItems(Recv["item"].ToString());

                if (chargeType == ChargeType.AP)
                {
                    TGUIMsg.Instance.ShowMsg(string.Empty, string.Format(Localization.Get("UIMsgAPresultTEXT"), beforeChargeCount, TGMasterInfos.Instance.APoint));
                }
                else if (chargeType == ChargeType.BP)
                {
                    TGUIMsg.Instance.ShowMsg(string.Empty, string.Format(Localization.Get("UIMsgBPresultTEXT"), beforeChargeCount, TGMasterInfos.Instance.BPoint));
                }
                // Refresh needs selectTable and selectCharge from the OnUse call that started this
                // request.
                Refresh();
            }
        }
    }

    public void OnGoShop()
    {
        WndSceneTransitionStart(WndChangeRoutine);
    }

    public void OnMoveLeft()
    {
        // Position 1 is the lowest the left arrow can reach.
        if (currentCount > 1)
        {
            currentCount--;
            StopCoroutine("ScrollPanel");
            StartCoroutine("ScrollPanel");
            SetArrowButton();
        }
    }

    public void OnMoveRight()
    {
        // The right arrow stops at createCount - 1.
        if (currentCount < createCount - 1)
        {
            currentCount++;
            StopCoroutine("ScrollPanel");
            StartCoroutine("ScrollPanel");
            SetArrowButton();
        }
    }

    private IEnumerator ScrollPanel()
    {
        // The spring and the centering script are turned off during the animation so they do not
        // move the panel at the same time.
        StopPanelSpring();
        centerOnChild.enabled = false;
        var tr = scrollPanel.transform;
        float perwidth = tr.GetComponentInChildren<UIGrid>().cellWidth;
        float nowPanelX = scrollPanel.clipOffset.x;
        float nowTrX = tr.localPosition.x;
        float deltaTime = 0;
        // Same offset that SetEmpty applies, so the targets line up with the starting layout.
        int panelOffset = (createCount - 3) * 90;

        while (true)
        {
            // The blend factor grows by 6 per second and reaches 1 after about 1/6 s; Mathf.Lerp
            // clamps any overshoot.
            deltaTime += Time.deltaTime * 6f;
            // Target clip x is (currentCount-1)*cellWidth - offset. With cellWidth 180,
            // currentCount 3 and 5 cards, it is 360 - 180 = 180, and the transform target is -180.
            scrollPanel.clipOffset = new Vector2(Mathf.Lerp(nowPanelX, (currentCount - 1) * perwidth - panelOffset, deltaTime), -65f);
            tr.localPosition = new Vector3(Mathf.Lerp(nowTrX, -(currentCount - 1) * perwidth + panelOffset, deltaTime), 0, 0);
            yield return null;
            if (deltaTime >= 1)
                break;
        }
        // Centering is enabled again only after the panel reaches its target.
        centerOnChild.enabled = true;
    }

    private void StopPanelSpring()
    {
        SpringPanel spr = scrollPanel.GetComponent<SpringPanel>();
        if (spr != null)
        {
            spr.enabled = false;
        }
    }

    private void WndChangeRoutine()
    {
        // The popup and the current top-bar window are hidden before the item shop opens on its
        // AP/BP section.
        Hide();
        if (TGUITopBar.Instance.GetCurWindow() != null)
        {
            TGUITopBar.Instance.GetCurWindow().Hide();
        }
        TGWndOpenHelper.Instance.ShowItemShop(gameObject, TGWndItemShop.ItemShopEnum.APBP);
    }

    private void Refresh()
    {
        if (chargeType == ChargeType.AP)
        {
            lblCountView.text = string.Format("{0}/{1}", TGMasterInfos.Instance.APoint, TGMasterInfos.Instance.MaxAPoint);
        }
        else if (chargeType == ChargeType.BP)
        {
            lblCountView.text = string.Format("{0}/{1}", TGMasterInfos.Instance.BPoint, TGMasterInfos.Instance.MaxBPoint);
        }
        // Finds the item used last in the updated bag. If it is still there, the card's count is
        // updated; if not, the card is removed.
        TGBagage.TGItemData selectItem = TGBagage.Instance.ItemDatas.Find(i => i.ItemIndex == selectTable.Index);
        if (selectItem != null)
        {
            TGUtil.GetChild(selectCharge.transform, "lblCount").GetComponent<UILabel>().text =
                "x" + selectItem.ItemCount;
        }
        else
        {
            // DestroyImmediate removes the card before SetEmpty repositions the grid, so the grid
            // no longer includes it.
            UnityEngine.Object.DestroyImmediate(selectCharge);
            selectCharge = null;
            createCount--;
            SetEmpty();
            SetArrowButton();
        }
    }

    public override void Hide()
    {
        // With the type set to None, Update's timer and gauge branches stop until the next Show.
        chargeType = ChargeType.None;
        TGUITopBar.Instance.DeleteFromOpenWnds(this);
        Root.SetActive(false);
    }
}
