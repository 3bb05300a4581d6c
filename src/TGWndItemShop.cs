/*
 * Runs a shop window that sorts every shop-table entry into one of six tabbed scroll lists and
 * walks the player through a purchase. Awake builds all rows once. It clones a template row for
 * each table entry whose index falls in a known range, parents the clone under the list for that
 * range, and binds the row's click to OnBuyItem with that index. The tab handlers switch
 * itemShopEnum, which drives which list is visible and which tab button is disabled. A purchase
 * flows from OnBuyItem (balance check, sets SelectedIndex) to ShowBuyMessage, then OnYes sends the
 * request and OnResponseBuyShopItem applies the returned currencies and items.
 */
using System.Linq;
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

//양산형
public class TGWndItemShop : TGWndBase 
{
    //------------------------------------------ 판매창 여러개 ------------------------------
    public enum ItemShopEnum
    {
        /// <summary>
        /// None matches no tab handler's early-return guard, so resetting to it forces the next
        /// handler to run fully.
        /// </summary>
        None,
        Use,
        Buff,
        Bagage,
        APBP,
        Token,
        EventToken
    }

    /// <summary>
    /// The open tab: each handler skips work when it already matches, and ItemListRefresh and
    /// BtnSpriteRefresh derive list visibility and button state from it.
    /// </summary>
    private ItemShopEnum itemShopEnum;

    /// <summary>
    /// Container toggled by Show, Hide and Restore; IsShow reports its activeSelf, so it also
    /// stands for whether the window is open.
    /// </summary>
    GameObject Root;
    GameObject PrevWindow;
    
    /// <summary>
    /// One scroll view per tab; Awake parents each cloned row under one of these by index range and
    /// also reads the same object as a UIGrid for row spacing.
    /// </summary>
    UIScrollView UseItemList;
    UIScrollView BuffItemList;
    UIScrollView BagageItemList;
    UIScrollView APBPList;  //체력, 마력 포션 리스트
    UIScrollView RaidTokenList;
    UIScrollView EventTokenList;
    
    /// <summary>
    /// Shown inside the confirm box only for storage-expansion purchases, where its label carries a
    /// current/limit count.
    /// </summary>
    GameObject SlotObj;
    /// <summary>
    /// Template row cloned once per shop entry; its BoxCollider height is also the per-row height
    /// ScrollViewRefresh uses.
    /// </summary>
    GameObject DefaultItem;

    /// <summary>
    /// Retargeted to the visible scroll view on every tab change.
    /// </summary>
    TGUIArrowController arrow;

    /// <summary>
    /// Shop index picked in OnBuyItem; ShowBuyMessage, OnYes and the response's exceed popup all
    /// read it, so it must hold the chosen index from the click until the response arrives.
    /// </summary>
    int SelectedIndex;

    /// <summary>
    /// One entry per row created for indexes 3001 to 3999, filled in Awake and later matched by
    /// index against the limited-shop response.
    /// </summary>
    private List<ShopEventData> shopEvents = new List<ShopEventData>();

    /// <summary>
    /// Ties a shop index to its cloned row so server-sent limits can be written into that row's
    /// labels.
    /// </summary>
    private class ShopEventData
    {
        int Index;
        int Type;
        int MaxCount;
        DateTime StartTime;
        DateTime EndTime;
        GameObject Target;
        
        /// <summary>
        /// Only index and row are set here; type, count and times stay at their defaults until
        /// UpdateData runs.
        /// </summary>
        public ShopEventData(int _index, GameObject _target)
        {
            Index = _index;
            Target = _target;
        }

        /// <summary>
        /// Stores all four values but writes only the end time and max count to the row; the end
        /// time is rendered with DateTime's default string format.
        /// </summary>
        public void UpdateData(int _type, int _maxCount, DateTime _startTime, DateTime _endTime)
        {
            Type = _type;
            MaxCount = _maxCount;
            StartTime = _startTime;
            EndTime = _endTime;

            TGUtil.GetChild(Target.transform, "lbl_date").GetComponent<UILabel>().text = "기간 : " + EndTime;
            TGUtil.GetChild(Target.transform, "lbl_maxCount").GetComponent<UILabel>().text = "최대 횟수 : " + MaxCount;
        }
        /// <summary>
        /// Equality on shop index, used with List.Find, which yields the first match or null.
        /// </summary>
        public bool IsMatched(int _index)
        {
            return this.Index == _index;
        }

    }
    
    //-------------------------------------------------------------------------
    //'Static'
    //-------------------------------------------------------------------------
    static System.WeakReference s_Instance = new System.WeakReference( null );

    private void Awake()
    {
        // Publishes this window through the weak reference so Instance can find it; being weak, it
        // doesn't keep the window alive, and Instance yields null after collection.
        s_Instance.Target = this;

        Root = TGUtil.GetChild(transform, "root");
        arrow = GetComponent<TGUIArrowController>();

        //버튼을 누르면 해당 항목으로 판매창을 가는 버튼을 달아준다.
        TGUtil.GetChild(transform, "btn_UseItem").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnUse"));
        TGUtil.GetChild(transform, "btn_BuffItem").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnBuff"));
        TGUtil.GetChild(transform, "btn_Bagage").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnBagage"));
        TGUtil.GetChild(transform, "btn_APBP").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnAPBPShop"));
        TGUtil.GetChild(transform, "btn_Raid").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnRaidToken"));
        TGUtil.GetChild(transform, "btn_Event").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnEventToken"));
        
        // Each list is found by child name, and the GetChild result is used directly, so a renamed
        // child breaks Awake here.
        UseItemList = TGUtil.GetChild(transform, "grp_UseItem").GetComponent<UIScrollView>();
        BuffItemList = TGUtil.GetChild(transform, "grp_BuffItem").GetComponent<UIScrollView>();
        BagageItemList = TGUtil.GetChild(transform, "grp_BagageItem").GetComponent<UIScrollView>();
        APBPList = TGUtil.GetChild(transform, "grp_APBP").GetComponent<UIScrollView>();
        RaidTokenList = TGUtil.GetChild(transform, "grp_RaidToken").GetComponent<UIScrollView>();
        EventTokenList = TGUtil.GetChild(transform, "grp_EventToken").GetComponent<UIScrollView>();
        
        // Looked up once here; ShowBuyMessage only toggles it and rewrites its label.
        SlotObj = TGUtil.GetChild(transform, "Slot");
        

        //Item 정리
        DefaultItem = TGUtil.GetChild(transform, "Item");
        // Added to the template before any cloning so every clone carries its own UIEventTrigger
        // for the per-row click.
        DefaultItem.AddComponent<UIEventTrigger>();

        for (int i = 0; i < TGShopsTable.Instance.m_Items.Count; i++)
        {
            TGShopsTable.Item shopItem = TGShopsTable.Instance.m_Items[i];
            // Only indexes inside these ranges get a row; for example 450, 600 or 4000 fail every
            // test and are skipped.
            bool isShopItem = (shopItem.Index >= 100 && shopItem.Index < 200)
                || (shopItem.Index >= 200 && shopItem.Index < 400)
                || (shopItem.Index >= 500 && shopItem.Index < 600)
                || (shopItem.Index >= 1001 && shopItem.Index < 1100)
                || (shopItem.Index >= 1101 && shopItem.Index < 3000)
                || (shopItem.Index >= 3001 && shopItem.Index < 4000);
            if (!isShopItem)
                continue;
            // Cloned without a parent, then reparented below, so the new row's name, scale and
            // position are set afterwards.
            GameObject newItem = UnityEngine.Object.Instantiate(DefaultItem);
            // The delegate is bound by method name and parameters[0] carries the shop index, so a
            // click calls OnBuyItem(index); OnBuyItem must keep exactly one int parameter.
            EventDelegate arg = new EventDelegate(this, "OnBuyItem");
            arg.parameters[0] = new EventDelegate.Parameter(shopItem.Index);
            
            newItem.GetComponent<UIEventTrigger>().onClick.Add(arg);
            newItem.SetActive(true);

            GameObject grid = null;
            // Picks the list by index range: for example 250 goes to the buff list, 1500 to the
            // raid-token list, and 3005 to the event list, where it is also recorded in
            // shopEvents.
            if (shopItem.Index >= 100 && shopItem.Index < 200)
            {
                newItem.transform.parent = UseItemList.transform;
                grid = UseItemList.gameObject;
            }
            else if (shopItem.Index >= 200 && shopItem.Index < 400)
            {
                newItem.transform.parent = BuffItemList.transform;
                grid = BuffItemList.gameObject;
            }
            else if (shopItem.Index >= 500 && shopItem.Index < 600)
            {
                newItem.transform.parent = APBPList.transform;
                grid = APBPList.gameObject;
            }
            else if (shopItem.Index >= 1000 && shopItem.Index < 1100)
            {
                newItem.transform.parent = BagageItemList.transform;
                grid = BagageItemList.gameObject;
            }
            else if (shopItem.Index >= 1101 && shopItem.Index < 3000)
            {
                newItem.transform.parent = RaidTokenList.transform;
                grid = RaidTokenList.gameObject;
            }
            else if (shopItem.Index >= 3001 && shopItem.Index < 4000)
            {
                newItem.transform.parent = EventTokenList.transform;
                grid = EventTokenList.gameObject;

                shopEvents.Add(new ShopEventData(shopItem.Index, newItem));
            }

            // childCount already includes the new row, so the first row of a list is named Item0
            // and placed at one cellHeight up, and the second is Item1 at two cellHeights.
            newItem.name = "Item" + (grid.transform.childCount - 1).ToString();
            newItem.transform.localScale = Vector3.one;
            newItem.transform.localPosition = Vector3.up * (grid.GetComponent<UIGrid>().cellHeight * grid.transform.childCount);

            TGUtil.GetChild(newItem.transform, "Icon").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(shopItem.Icon);
            TGUtil.GetChild(newItem.transform, "lblName").GetComponent<UILabel>().text = shopItem.NameSID;
            TGUtil.GetChild(newItem.transform, "lblDesc").GetComponent<UILabel>().text = shopItem.Dialog;
            // The price label shows the value with thousands separators; which currency it is
            // comes from sprPrice below.
            TGUtil.GetChild(newItem.transform, "lblPrice").GetComponent<UILabel>().text = TGUtil.GetThousandComma(shopItem.Price.Value);
            // Only the first stock entry's count is shown, so each entry needs at least one stock.
            TGUtil.GetChild(newItem.transform, "lblCount").GetComponent<UILabel>().text = "x" + shopItem.Stocks[0].Count;
            // The event panel is visible only for rows in the event-token range.
            TGUtil.GetChild(newItem.transform, "EventInfo").SetActive(shopItem.Index >= 3001 && shopItem.Index < 4000);

            // Currency sprite chosen by price type; it stays empty for types not listed, and the
            // raid-token test runs last so it wins. ShowBuyMessage repeats this choice and both
            // must change together.
            string iconName = string.Empty;
            if (shopItem.Price.Type == TGEnums.ShopItemType.SuperGodStone)
                iconName = "UI_Top_c_1";
            if (shopItem.Price.Type == TGEnums.ShopItemType.FreeSuperGodStone)
                iconName = "UI_Top_c_2";
            if (shopItem.Price.Type == TGEnums.ShopItemType.Gold)
                iconName = "UI_Top_c_3";
            if (TGUtil.IsRaidToken(shopItem.Price.Type))
                iconName = TGUtil.GetTokenIConName(shopItem.Price.Type); 

            TGUtil.GetChild(newItem.transform, "sprPrice").GetComponent<UISprite>().spriteName = iconName;
        }

        // Confirm-box buttons are wired once: btn_RED confirms through OnYes and btn_Blue cancels
        // through OnNo.
        GameObject msgbox = TGUtil.GetChild(transform, "msgboxRoot");
        TGUtil.GetChild(msgbox.transform, "btn_RED").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnYes"));
        TGUtil.GetChild(msgbox.transform, "btn_Blue").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnNo"));

        // The box and the root both start hidden, so nothing shows until Show is called.
        HideBuyMessage();

        Root.SetActive(false);
    }

    /// <summary>
    /// Reactivates the root when the window is brought back; the current tab and lists are left as
    /// they were.
    /// </summary>
    public override void Restore()
    {
        base.Restore();
        Root.SetActive(true);
        Refresh();
    }

    public bool IsShow()
    {
        return Root.activeSelf;
    }

    public void Show(GameObject InPrevWindow, ItemShopEnum reservedType)
    {
        base.Show();
        Root.SetActive(true);

        // Opens the tab the caller asked for. The current tab is cleared first, so the handler
        // sets up the top bar and list again even when reopening on the same tab.
        itemShopEnum = ItemShopEnum.None;
        // Maps the requested tab to its handler; None and any other value fall through to the
        // consumables tab.
        if (reservedType == ItemShopEnum.Use)
            OnUse();
        else if (reservedType == ItemShopEnum.Buff)
            OnBuff();
        else if (reservedType == ItemShopEnum.Bagage)
            OnBagage();
        else if (reservedType == ItemShopEnum.APBP)
            OnAPBPShop();
        else if (reservedType == ItemShopEnum.Token)
            OnRaidToken();
        else if (reservedType == ItemShopEnum.EventToken)
            OnEventToken();
        else
            OnUse(); // Target Shop 값이 없으면 default는 소모품으로 함

        Refresh();
    }

    public override void Hide()
    {
        base.Hide();

		// Clears the top bar's sub-bar that the tab handlers filled in, using false and empty
		// keys.
		TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false );

        Root.SetActive(false);
    }

    private void Refresh()
    {
        
    }

    /// <summary>
    /// Reached from a row click with the index bound in Awake. It compares the player's balance in
    /// the price currency with the price. If short, it shows an OK-only message and returns before
    /// SelectedIndex changes. For example, a gold price of 1500 with 1200 gold shows
    /// UIMsgNotEnoughCrone and stops. Price types not listed below skip the check and go straight
    /// to the confirm box.
    /// </summary>
    private void OnBuyItem(int InIndex)
    {
        //아이템 판매하는 창 띄우기
        TGShopsTable.Item shopItem = TGShopsTable.Instance.GetItem(InIndex);

        // The check is strict less-than, so a balance exactly equal to the price is allowed
        // through.
        int nowMoneyValue = 0;
        string notEnoughSID = "";

        if (shopItem.Price.Type == TGEnums.ShopItemType.Gold)
        {
            notEnoughSID = "UIMsgNotEnoughCrone";
            nowMoneyValue = TGMasterInfos.Instance.MasterGold;
            if (nowMoneyValue < shopItem.Price.Value)
            {
                TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get(notEnoughSID), TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None);
                return;
            }
        }
        else if (shopItem.Price.Type == TGEnums.ShopItemType.SuperGodStone)
        {
            notEnoughSID = "UIMsgChargeStone";
            nowMoneyValue = TGMasterInfos.Instance.MasterSuperGodStone;
            if (nowMoneyValue < shopItem.Price.Value)
            {
                TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get(notEnoughSID), TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None);
                return;
            }
        }
        else if (shopItem.Price.Type == TGEnums.ShopItemType.FreeSuperGodStone)
        {
            notEnoughSID = "UIMsgNotEnoughBindSeal";
            nowMoneyValue = TGMasterInfos.Instance.MasterFreeSuperGodStone;
            if (nowMoneyValue < shopItem.Price.Value)
            {
                TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get(notEnoughSID), TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None);
                return;
            }
        }
        else if (shopItem.Price.Type == TGEnums.ShopItemType.DarkToken)
        {
            // All five token currencies share the same shortage message key and differ only in
            // which balance they read.
            notEnoughSID = "UIMsgNotEnoughToken";
            nowMoneyValue = TGMasterInfos.Instance.MasterDT;
            if (nowMoneyValue < shopItem.Price.Value)
            {
                TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get(notEnoughSID), TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None);
                return;
            }
        }
        else if (shopItem.Price.Type == TGEnums.ShopItemType.LightToken)
        {
            notEnoughSID = "UIMsgNotEnoughToken";
            nowMoneyValue = TGMasterInfos.Instance.MasterLT;
            if (nowMoneyValue < shopItem.Price.Value)
            {
                TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get(notEnoughSID), TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None);
                return;
            }
        }
        else if (shopItem.Price.Type == TGEnums.ShopItemType.FireToken)
        {
            notEnoughSID = "UIMsgNotEnoughToken";
            nowMoneyValue = TGMasterInfos.Instance.MasterFT;
            if (nowMoneyValue < shopItem.Price.Value)
            {
                TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get(notEnoughSID), TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None);
                return;
            }
        }
        else if (shopItem.Price.Type == TGEnums.ShopItemType.AquaToken)
        {
            notEnoughSID = "UIMsgNotEnoughToken";
            nowMoneyValue = TGMasterInfos.Instance.MasterAT;
            if (nowMoneyValue < shopItem.Price.Value)
            {
                TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get(notEnoughSID), TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None);
                return;
            }
        }
        else if (shopItem.Price.Type == TGEnums.ShopItemType.EarthToken)
        {
            notEnoughSID = "UIMsgNotEnoughToken";
            nowMoneyValue = TGMasterInfos.Instance.MasterET;
            if (nowMoneyValue < shopItem.Price.Value)
            {
                TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get(notEnoughSID), TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None);
                return;
            }
        }

        // Set only after the balance check passes, so a rejected click leaves the previous
        // selection in place.
        SelectedIndex = InIndex;

        ShowBuyMessage();
    }

    private void HideBuyMessage()
    {
        GameObject msgbox = TGUtil.GetChild(transform, "msgboxRoot");
        msgbox.SetActive(false);
    }
    
    /// <summary>
    /// Fills the confirm box from the table entry at SelectedIndex, so SelectedIndex must already
    /// be set.
    /// </summary>
    private void ShowBuyMessage()
    {
        GameObject msgbox = TGUtil.GetChild(transform, "msgboxRoot");
        msgbox.SetActive(true);
        TGShopsTable.Item shopItem = TGShopsTable.Instance.GetItem(SelectedIndex);

        TGUtil.GetChild(msgbox.transform, "Icon").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(shopItem.Icon);
        TGUtil.GetChild(msgbox.transform, "lblName").GetComponent<UILabel>().text = shopItem.NameSID;
        TGUtil.GetChild(msgbox.transform, "lblDesc").GetComponent<UILabel>().text = shopItem.Dialog;
        TGUtil.GetChild(msgbox.transform, "lblPrice").GetComponent<UILabel>().text = TGUtil.GetThousandComma(shopItem.Price.Value);

        string iconName = string.Empty;
        if (shopItem.Price.Type == TGEnums.ShopItemType.SuperGodStone)
            iconName = "UI_Top_c_1";
        if (shopItem.Price.Type == TGEnums.ShopItemType.FreeSuperGodStone)
            iconName = "UI_Top_c_2";
        if (shopItem.Price.Type == TGEnums.ShopItemType.Gold)
            iconName = "UI_Top_c_3";
        if (TGUtil.IsRaidToken(shopItem.Price.Type))
            iconName = TGUtil.GetTokenIConName(shopItem.Price.Type);

        TGUtil.GetChild(msgbox.transform, "sprIconCash").GetComponent<UISprite>().spriteName = iconName;
        TGUtil.GetChild(msgbox.transform, "sprPossessionIcon").GetComponent<UISprite>().spriteName = iconName;
        // The notice text depends on the type of the item in the first stock slot; lblNoti is only
        // written when one of these three cases matches and is otherwise left as it was.
        if (shopItem.Stocks[0].Type == TGEnums.ShopItemType.Item && TGItemsTable.Instance.GetItem(shopItem.Stocks[0].Value).Type == TGEnums.ItemTypes.BattleUsing)
        {
            TGUtil.GetChild(msgbox.transform, "lblNoti").GetComponent<UILabel>().text = Localization.Get("UIWndShopUseItemNoti");
        }
        if (shopItem.Stocks[0].Type == TGEnums.ShopItemType.Item && TGItemsTable.Instance.GetItem(shopItem.Stocks[0].Value).Type == TGEnums.ItemTypes.Using)
        {
            TGUtil.GetChild(msgbox.transform, "lblNoti").GetComponent<UILabel>().text = Localization.Get("UIWndShopBoostItemNoti");
        }
        if (shopItem.Stocks[0].Type == TGEnums.ShopItemType.StorageExceed && TGItemsTable.Instance.GetItem(shopItem.Stocks[0].Value).Type == TGEnums.ItemTypes.Currency)
        {
            TGUtil.GetChild(msgbox.transform, "lblNoti").GetComponent<UILabel>().text = string.Empty;
        }

        

        

        // Shows the player's current balance in the same currency the price uses, next to the same
        // sprite chosen above.
        if(shopItem.Price.Type == TGEnums.ShopItemType.SuperGodStone)
            TGUtil.GetChild(msgbox.transform, "lbl_TextNum").GetComponent<UILabel>().text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterSuperGodStone);

        if(shopItem.Price.Type == TGEnums.ShopItemType.FreeSuperGodStone)
            TGUtil.GetChild(msgbox.transform, "lbl_TextNum").GetComponent<UILabel>().text = TGUtil.GetThousandComma(TGMasterInfos.Instance._MasterFreeSuperGodStone);

        if(shopItem.Price.Type == TGEnums.ShopItemType.Gold)
            TGUtil.GetChild(msgbox.transform, "lbl_TextNum").GetComponent<UILabel>().text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterGold);

        if (TGUtil.IsRaidToken(shopItem.Price.Type))
            TGUtil.GetChild(msgbox.transform, "lbl_TextNum").GetComponent<UILabel>().text = TGUtil.GetThousandComma(TGUtil.MasterRaidToken(shopItem.Price.Type));

        // Same test as the third notice case; true only for storage-expansion stock, which also
        // shows the slot counter.
        bool isExpansion = shopItem.Stocks[0].Type == TGEnums.ShopItemType.StorageExceed && TGItemsTable.Instance.GetItem(shopItem.Stocks[0].Value).Type == TGEnums.ItemTypes.Currency;
        SlotObj.SetActive(isExpansion);

        if (isExpansion)
        {
            UILabel countSlot = TGUtil.GetChild(SlotObj.transform, "Label").GetComponent<UILabel>();

            // Index 1002 shows equipment count against EquipStorageExceed and 1003 shows material
            // count against MaterialStorageExceed. For example, 120 items with a limit of 100
            // gives "[FF0000]120/[-]100", where [-] closes the colour so only the current count is
            // tinted. Other expansion indexes leave the label untouched.
            switch(SelectedIndex)
            {
                case 1002:
                    countSlot.text = string.Format("{0}{1}/[-]{2}"
                            , SetSlotColor(TGEquipments.Instance.ItemDatas.Count, TGMasterInfos.Instance.EquipStorageExceed)
                            , TGEquipments.Instance.ItemDatas.Count
                            , TGMasterInfos.Instance.EquipStorageExceed);
                    break;
                case 1003:
                    countSlot.text = string.Format("{0}{1}/[-]{2}"
                            , SetSlotColor(TGBagage.Instance.GetMaterialItemCount(), TGMasterInfos.Instance.MaterialStorageExceed)
                            , TGBagage.Instance.GetMaterialItemCount()
                            , TGMasterInfos.Instance.MaterialStorageExceed);
                    break;
            }
        }
    }

    /// <summary>
    /// Red only when the count strictly exceeds the limit; at 100 of 100 the colour is white.
    /// </summary>
    private string SetSlotColor(int nowCount, int limitCount)
    {
        return nowCount > limitCount ? "[FF0000]" : "[FFFFFF]";
    }


    /// <summary>
    /// Closes the box and sends the purchase for SelectedIndex, with OnResponseBuyShopItem as the
    /// callback; SelectedIndex is not cleared, because the response still reads it.
    /// </summary>
    private void OnYes()
    {
        GameObject msgbox = TGUtil.GetChild(transform, "msgboxRoot");
        msgbox.SetActive(false);

        TGWWW.Instance.RequestHttp(new TGPacketBuyShopItem(SelectedIndex), OnResponseBuyShopItem, false);
    }

    private void OnNo()
    {
        HideBuyMessage();
    }

    //-------------------------------------------------------------------------
    //'Response delegate'
    //-------------------------------------------------------------------------
    public void OnResponseBuyShopItem( bool Success, LitJson.JsonData Recv )
    {
        // The Success flag is not read; the reply must not be an error and its ret must be true,
        // and otherwise nothing is applied and no message appears.
        if ((string)Recv["cmd"] != "error")
        {
            bool isSuccess = (bool)Recv["ret"];

            //상점 구매 성공하면 재화 정보를 변경시켜서 바로 보여준다.

            if (isSuccess)
            {
                // userinfo arrives as a JSON string inside the reply and is parsed a second time
                // before the balances are updated.
                TGMasterInfos.Instance.UpdateUserGoods(LitJson.JsonMapper.ToObject((string)Recv["userinfo"]));

                // 골드, 스톤, 토큰은 item으로 내려옴, 장비는 equipitem, 저먼드 부스터는  boostitem으로 별도 내려옴

                if (Recv.HasValue("item"))
                {
                    // The dictionary returned from adding the items to the bag is passed straight
                    // to the reward popup.
                    Dictionary<int, int> items = TGBagage.Instance.AddItems((string)Recv["item"]);
                    StartCoroutine(TGWndOpenHelper.Instance.ShowGetItems(items, Localization.Get("UICompleteBuy")));
                }

                if (Recv.HasValue("equipitem"))
                {
                    TGEquipments.Instance.AddItems((string)Recv["equipitem"]);
                }

                // The results come as a JSON array of ints, which is turned into a count per
                // value; for example [7,7,9] becomes {7:2, 9:1} for the popup.
                if (Recv.HasValue("equipitem_results"))
                {
                    LitJson.JsonData json = LitJson.JsonMapper.ToObject((string) Recv["equipitem_results"]);
                    Dictionary<int, int> dic = new Dictionary<int, int>();
                    for (int i = 0; i < json.Count; i++)
                    {
                        if (!dic.ContainsKey((int)json[i]))
                            dic.Add((int)json[i], 1);
                        else
                            dic[(int)json[i]] = dic[(int) json[i]] + 1;
                    }
                    
                    StartCoroutine(TGWndOpenHelper.Instance.ShowGetItems(dic, Localization.Get("UICompleteBuy")));
                }

                // The same string is parsed here only to read itemindex for the popup, while
                // AddBoostItem is handed the raw string.
                if (Recv.HasValue("boostitem"))
                {
                    LitJson.JsonData json = LitJson.JsonMapper.ToObject((string)Recv["boostitem"]);
                    TGBoostItem.Instance.AddBoostItem((string)Recv["boostitem"]);

                    TGWndOpenHelper.Instance.ShowGetBoostItem((int)json["itemindex"], Localization.Get("UICompleteBuy"));
                }

                // Limits are stored first, then the popup is keyed by SelectedIndex, which is why
                // OnYes leaves it set until this point.
                if(Recv.HasValue("user_digest_info"))
                {
                    LitJson.JsonData json = LitJson.JsonMapper.ToObject((string)Recv["user_digest_info"]);

                    TGMasterInfos.Instance.SetTotalExceed((int)json["hero_limit"], (int)json["equip_limit"],(int)json["mat_limit"]);

                    TGWndOpenHelper.Instance.ShowExceedItem(SelectedIndex, Localization.Get("UICompleteBuy"));
                }

                
            }
        }
    }

    /// <summary>
    /// Adds nothing of its own; back handling is the base window's.
    /// </summary>
    public override void OnBack()
    {
        base.OnBack();
    }

    //------------------------------------------ button Event ------------------------------
    private void OnUse()
    {
        // The guard skips work when this tab is already open; Show resets the state to None so
        // that reopening on this tab still runs.
        if (itemShopEnum == ItemShopEnum.Use)
            return;

        itemShopEnum = ItemShopEnum.Use;

        TGUITopBar.Instance.UpdateSubBarResources(true, "UIWndShop", "UIWndShopUseItem", string.Empty, TGUITopBar.SubType.Type3, false, false);
        // Order: the scroll check and arrow target are set for this list, then ItemListRefresh
        // shows only this list and BtnSpriteRefresh disables this tab's button.
        ScrollViewRefresh(UseItemList);
        arrow.SetScrollView(UseItemList);

        ItemListRefresh();
        BtnSpriteRefresh();
    }

    public void OnBuff()
    {
        if (itemShopEnum == ItemShopEnum.Buff)
            return;

        itemShopEnum = ItemShopEnum.Buff;

        TGUITopBar.Instance.UpdateSubBarResources(true, "UIWndShop", "UIWndShopBuffItem", string.Empty, TGUITopBar.SubType.Type2, false, false);
        ScrollViewRefresh(BuffItemList);
        arrow.SetScrollView(BuffItemList);

        ItemListRefresh();
        BtnSpriteRefresh();
    }

    public void OnBagage()  //확장
    {
        if (itemShopEnum == ItemShopEnum.Bagage)
            return;

        itemShopEnum = ItemShopEnum.Bagage;

        TGUITopBar.Instance.UpdateSubBarResources(true, "UIWndShop", "UIWndShopStorageItem", string.Empty, TGUITopBar.SubType.Type2, false, false);
        ScrollViewRefresh(BagageItemList);
        arrow.SetScrollView(BagageItemList);

        ItemListRefresh();
        BtnSpriteRefresh();
    }
    
    public void OnAPBPShop()  //체력 마력 포션
    {
        if (itemShopEnum == ItemShopEnum.APBP)
            return;
        
        itemShopEnum = ItemShopEnum.APBP;

        TGUITopBar.Instance.UpdateSubBarResources(true, "UIWndShop", "UIWndShopAPBPPotion", string.Empty, TGUITopBar.SubType.Type2, false, false);
        ScrollViewRefresh(APBPList);
        arrow.SetScrollView(APBPList);

        ItemListRefresh();
        BtnSpriteRefresh();
    }

    public void OnRaidToken()
    {
        if (itemShopEnum == ItemShopEnum.Token)
            return;

        itemShopEnum = ItemShopEnum.Token;

        // Unlike the other local tabs, this one passes true as the last top-bar flag.
        TGUITopBar.Instance.UpdateSubBarResources(true, "UIWndShop", "UIWndShopRaidToken", string.Empty, TGUITopBar.SubType.Type4, false, true);
        ScrollViewRefresh(RaidTokenList);
        arrow.SetScrollView(RaidTokenList);

        ItemListRefresh();
        BtnSpriteRefresh();
    }

    /// <summary>
    /// Asks the server for limited-shop data first, and the tab state, top bar and lists change
    /// only inside the callback when ret is true; otherwise the previous tab stays shown.
    /// </summary>
    public void OnEventToken()
    {
        if (itemShopEnum == ItemShopEnum.EventToken)
            return;
        
        TGWWW.Instance.RequestHttp(new TGPacketGetLimitedShop(),
            (bool r, JsonData j) =>
            {
                // Logs the whole response before any checks run.
                Debug.Log(j.ToJson());

                if ((bool) j["ret"] == true)
                {
                    itemShopEnum = ItemShopEnum.EventToken;

                    TGUITopBar.Instance.UpdateSubBarResources(true, "UIWndShop", "UIWndShopRaidToken",
                        string.Empty, TGUITopBar.SubType.Type4, false, true);
                    ScrollViewRefresh(EventTokenList);
                    arrow.SetScrollView(EventTokenList);

                    if (j.HasValue("shopDatas"))
                    {
                        // shopDatas is a JSON string nested in the reply; each entry is matched by
                        // index to a row created in Awake, and entries with no matching row are
                        // ignored.
                        JsonData shopDatas = JsonMapper.ToObject((string) j["shopDatas"]);

                        for (int i = 0; i < shopDatas.Count; i++)
                        {
                            ShopEventData data = shopEvents.Find(s => s.IsMatched((int) shopDatas[i]["index"]) == true);

                            if (data != null)
                            {
                                // Both times are parsed with Convert.ToDateTime, which uses the
                                // current culture's date format.
                                data.UpdateData((int)shopDatas[i]["type"], (int) shopDatas[i]["max_count"],
                                    Convert.ToDateTime((string) shopDatas[i]["start_time"]), Convert.ToDateTime((string) shopDatas[i]["end_time"]));
                            }
                        }
                    }

                    ItemListRefresh();
                    BtnSpriteRefresh();
                }
            }, false);
    }
    //------------------------------------------ Itme List Refresh ------------------------------
    public void ScrollViewRefresh(UIScrollView mScroll)
    {
        // Scrolling is enabled only when the rows' total height exceeds the panel's view height.
        // For example, a 600-high view with 150-high rows scrolls with 5 rows (750) but not with 4
        // (600 is not less than 600).
        bool IsScroll = (mScroll.panel.GetViewSize().y <  DefaultItem.GetComponent<BoxCollider>().size.y * mScroll.transform.childCount);
        mScroll.enabled = IsScroll;
    }

    /// <summary>
    /// Exactly the list matching the current tab is active; with None every list is hidden.
    /// </summary>
    private void ItemListRefresh()
    {
        UseItemList.gameObject.SetActive(itemShopEnum == ItemShopEnum.Use);
        BuffItemList.gameObject.SetActive(itemShopEnum == ItemShopEnum.Buff);
        BagageItemList.gameObject.SetActive(itemShopEnum == ItemShopEnum.Bagage);
        APBPList.gameObject.SetActive(itemShopEnum == ItemShopEnum.APBP);
        RaidTokenList.gameObject.SetActive(itemShopEnum == ItemShopEnum.Token);
        EventTokenList.gameObject.SetActive(itemShopEnum == ItemShopEnum.EventToken);
    }

    /// <summary>
    /// The current tab's button is disabled so it reads as selected and can't be clicked again,
    /// while every other tab button is enabled.
    /// </summary>
    private void BtnSpriteRefresh()
    {
        TGUtil.GetChild(transform, "btn_UseItem").GetComponent<UIButton>().isEnabled = itemShopEnum != ItemShopEnum.Use;
        TGUtil.GetChild(transform, "btn_BuffItem").GetComponent<UIButton>().isEnabled = itemShopEnum != ItemShopEnum.Buff;
        TGUtil.GetChild(transform, "btn_Bagage").GetComponent<UIButton>().isEnabled = itemShopEnum != ItemShopEnum.Bagage;
        TGUtil.GetChild(transform, "btn_APBP").GetComponent<UIButton>().isEnabled = itemShopEnum != ItemShopEnum.APBP;
        TGUtil.GetChild(transform, "btn_Raid").GetComponent<UIButton>().isEnabled = itemShopEnum != ItemShopEnum.Token;
        TGUtil.GetChild(transform, "btn_Event").GetComponent<UIButton>().isEnabled = itemShopEnum != ItemShopEnum.EventToken;
    }
    //------------------------------------------------------
    public static TGWndItemShop Instance
    {
        // Casts the weak reference's target, so this yields null before Awake has run or once the
        // window has been collected.
        get 
        {
            return (TGWndItemShop)s_Instance.Target;
        }
    }


}
