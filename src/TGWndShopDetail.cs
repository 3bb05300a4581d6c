/*
 * Lists shop products for one ShopType and carries out their purchase. Show picks the slot
 * template, and RefreshRoutine loads limit info through TGMasterInfos.OnLimitInfo behind the wait
 * ring before Refresh fills pooled slots from TGShopsTable, filtered by index range. A slot click
 * reaches OnSelectShopItem, which stores ShopIndex and opens either the package popup or a confirm
 * window. Both paths end in OnPurchaseOK, which starts an Android Java purchase for cash prices or
 * sends TGPacketBuyShopItem. The reply, handled in OnResponsePurchase, reloads limit info and
 * redraws through WaitInfo. Update keeps the three stone-count labels current each frame, and Hide
 * destroys the window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using static TGEnums;

public class TGWndShopDetail : TGWndBase
{
    /// <summary>
    /// ShopType picks both the slot template in Show and the index range Refresh lists: Cash takes
    /// indices 1 to 49, and EventItem takes 401 to 499.
    /// </summary>
    public enum ShopType
    {
        Cash,
        EventItem
    }

    static System.WeakReference s_Instance = new System.WeakReference(null);
	public static TGWndShopDetail Instance { get { return (TGWndShopDetail)s_Instance.Target; } }

    public GameObject Root = null;
    private GameObject SlotObject = null;
    private UIGrid GridRoot = null;

    private UILabel FreeGodStone = null, NotFreeGodStone = null, TotalGodStone = null;
    private UIButton NoticeBtn1 = null, NoticeBtn2 = null;
    
    private GameObject PackageConfirmPopup = null;

    /// <summary>
    /// SlotObjects is a pool of slot clones reused across Refresh calls, where entry i is the i-th
    /// listed item, and OnSelectShopItem finds a slot's Sold marker by that position.
    /// </summary>
    private List<GameObject> SlotObjects = new List<GameObject>();

    /// <summary>
    /// ShopIndex holds the Index of the last selected item, which OnPurchaseOK and
    /// PurchaseItemAdjustCheck read. It stays -1 until a selection is made.
    /// </summary>
    private int ShopIndex = -1;
    public ShopType BuyItemType = ShopType.Cash;

    public ShopType GetItemType() { return BuyItemType; }

    //------------------------------------------------------------------------------
    void Awake()
    {
        s_Instance.Target = this;

        Root = TGUtil.GetChild(transform, "root");
        GridRoot = TGUtil.GetChild(transform, "Grid").GetComponent<UIGrid>();
        Root.SetActive(false);

        FreeGodStone = TGUtil.GetChild(transform, "lbl_free").GetComponent<UILabel>();
        NotFreeGodStone = TGUtil.GetChild(transform, "lbl_notfree").GetComponent<UILabel>();
        TotalGodStone = TGUtil.GetChild(transform, "lbl_total").GetComponent<UILabel>();
        NoticeBtn1 = TGUtil.GetChild(TGUtil.GetChild(transform, "GodStone").transform, "NoticeBtn1").transform.GetComponent<UIButton>();
        NoticeBtn2 = TGUtil.GetChild(TGUtil.GetChild(transform, "GodStone").transform, "NoticeBtn2").transform.GetComponent<UIButton>();
        // Button 1 opens the url of the first term with SpecialBusiness set, and button 2 the
        // first with Business set. If no term has the flag, the click does nothing.
        EventDelegate.Set(NoticeBtn1.onClick, () =>
        {
            for (int i = 0; i < TGUpdate.Instance.Terms.Count; i++)
            {
                if (TGUpdate.Instance.Terms[i].SpecialBusiness == true)
                {
                    TGUpdate.Instance.OnOpenTermDetail(TGUpdate.Instance.Terms[i].url);
                    break;
                }
            }
        });
        EventDelegate.Set(NoticeBtn2.onClick, () =>
        {
            for (int i = 0; i < TGUpdate.Instance.Terms.Count; i++)
            {
                if (TGUpdate.Instance.Terms[i].Business == true)
                {
                    TGUpdate.Instance.OnOpenTermDetail(TGUpdate.Instance.Terms[i].url);
                    break;
                }
            }
        });
        PackageConfirmPopup = TGUtil.GetChild(transform, "PackageConfirmPopup");
        PackageConfirmPopup.SetActive(false);
    }
    

    void Update()
    {
        // Each label is written only when its formatted text differs. The non-free count is total
        // minus free, so a total of 1500 with 300 free shows 1,200.
        if (FreeGodStone != null && !FreeGodStone.text.Equals(TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterFreeSuperGodStone)))
        {
            FreeGodStone.text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterFreeSuperGodStone);
        }
        if (NotFreeGodStone != null && !NotFreeGodStone.text.Equals(TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterSuperGodStone - TGMasterInfos.Instance.MasterFreeSuperGodStone)))
        {
            NotFreeGodStone.text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterSuperGodStone - TGMasterInfos.Instance.MasterFreeSuperGodStone);
        }
        if (TotalGodStone != null && !TotalGodStone.text.Equals(TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterSuperGodStone)))
        {
            TotalGodStone.text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterSuperGodStone);
        }
    }

    //------------------------------------------------------------------------------

    public override void OnBack()
    {
        base.OnBack();
    }

    public void Show(GameObject InPrevWindow, ShopType InBuyItemType)
    {
        base.Show();

        BuyItemType = InBuyItemType;

        // Emptying the pool makes the next Refresh instantiate new clones from the template chosen
        // below, rather than reuse clones of the other template.
        SlotObjects.Clear();

        if (InBuyItemType == ShopType.Cash)
        {
            SlotObject = TGUtil.GetChild(transform, "UIWiz_Shop_Slot");
        }
        else
        {
            SlotObject = TGUtil.GetChild(transform, "UIWiz_Shop_SlotEvent");            
        }

        Root.SetActive(true);

        // The notice buttons stay hidden while limit info loads, and Refresh turns them back on.
        NoticeBtn1.gameObject.SetActive(false);
        NoticeBtn2.gameObject.SetActive(false);
        StartCoroutine(RefreshRoutine());
    }

    IEnumerator RefreshRoutine()
    {
        TGWaitRing.Instance.Show("", true);

        TitleRefresh();

        // Limit info has to arrive before Refresh, because event items are listed only when
        // LimitShopInfo has their index, and sold-out checks read its counts.
        yield return TGMasterInfos.Instance.OnLimitInfo(null);

        // Passing true sets the grid's show animation and makes sold-out stamps appear without
        // their tween.
        Refresh(true);

        TGWaitRing.Instance.Hide();
    }

    public override void Restore()
    {
        base.Restore();

        Root.SetActive(true);

        // Restore redraws from the LimitShopInfo already held and does not reload it.
        Refresh(true);
    }

    public override void Hide()
    {
        // A destroyed Unity object tests false, so a Hide call after the Destroy below does
        // nothing.
        if (gameObject)
        {
            // The top bar's special mode is switched off and TGEliminated refreshes before the
            // window closes.
            if (TGUITopBar.Instance.isSpecialActive)
            {
                TGUITopBar.Instance.SpecialActive(false);
                TGEliminated.Instance.RefreshContinue1();
            }

            base.Hide();

            TGUITopBar.Instance.UpdateSubBarResources(false, "", "", "", TGUITopBar.SubType.Type1, false);
            Root.SetActive(false);

            // The window object is destroyed rather than kept hidden, so this instance cannot be
            // shown again.
            Destroy(gameObject);
        }
    }

    //------------------------------------------------------------------------------

    private void TitleRefresh()
    {
        // In special mode the sub-bar uses Type1 and special stays on. Otherwise it uses Type2
        // with notice texts, where label 2 takes a mobile key on Android and iOS.
        if (TGUITopBar.Instance.isSpecialActive == false)
        {
            if (BuyItemType == ShopType.Cash || BuyItemType == ShopType.EventItem)
            {
                TGUITopBar.Instance.UpdateSubBarResources(true, "UIWndShop", "UIWndShop", "", TGUITopBar.SubType.Type2, false);

                TGUtil.GetChild(TGUtil.GetChild(transform, "GodStone").transform, "NoticeLabel1").transform.GetComponent<UILabel>().text = "UITextShopNotice_1";

                if (TGUtil.GetDevicePlatform() == TGDevicePlatform.Android || TGUtil.GetDevicePlatform() == TGDevicePlatform.iOS)
                {
                    TGUtil.GetChild(TGUtil.GetChild(transform, "GodStone").transform, "NoticeLabel2").transform.GetComponent<UILabel>().text = "UITextShopNotice_2_mobile";
                }
                else
                {
                    TGUtil.GetChild(TGUtil.GetChild(transform, "GodStone").transform, "NoticeLabel2").transform.GetComponent<UILabel>().text = "UITextShopNotice_2";
                }
            }
            else
            {
                TGUITopBar.Instance.UpdateSubBarResources(true, "UIWndShop", "UIWndShop", "", TGUITopBar.SubType.Type3, false);
            }
        }
        else
        {
            TGUITopBar.Instance.UpdateSubBarResources(true, "UIWndShop", "", "", TGUITopBar.SubType.Type1, false);
            TGUITopBar.Instance.SpecialActive(true);
        }
    }

    public void Refresh(bool isCheck = false)
    {
        TitleRefresh();

        // isCheck is true from Show, Restore and RefreshRoutine, and false from WaitInfo after a
        // purchase.
        GridRoot.NeedShowAni = isCheck;

        // Every pooled slot is hidden first, and the loop reactivates only the ones it fills, so
        // leftovers from a longer earlier list stay hidden.
        for (int i = 0; i < SlotObjects.Count; i++)
        {
            SlotObjects[i].SetActive(false);
        }

        NoticeBtn1.gameObject.SetActive(true);
        NoticeBtn2.gameObject.SetActive(true);

        // slotCount counts listed items and indexes the pool, which grows by one clone whenever
        // slotCount reaches its size.
        int slotCount = 0;
        foreach (TGShopsTable.Item ShopItem in TGShopsTable.Instance.m_Items)
        {
            // Both bounds are exclusive, so for example Index 3 lists under Cash and 402 under
            // EventItem, while 50 and 400 never list.
            if ((BuyItemType == ShopType.Cash && (ShopItem.Index > 0 && ShopItem.Index < 50)) || (BuyItemType == ShopType.EventItem && (ShopItem.Index > 400 && ShopItem.Index < 500)))
            {
                if (BuyItemType == ShopType.EventItem && !TGMasterInfos.Instance.LimitShopInfo.ContainsKey(ShopItem.Index)) continue;       // 이벤트일 때 판매기간이 아니면 continue

                if (SlotObjects.Count <= slotCount)
                {
                    GameObject Obj = GameObject.Instantiate(SlotObject);
                    Obj.transform.parent = GridRoot.transform;
                    Obj.transform.localScale = Vector3.one;
                    SlotObjects.Add(Obj);
                }

                SlotObjects[slotCount].SetActive(true);

                TGShopsTable.Item Item = ShopItem;
                // slotidx copies slotCount, because the lambda would otherwise read the variable's
                // final value. Set replaces any handler left on a reused slot.
                int slotidx = slotCount;
                EventDelegate.Set(SlotObjects[slotCount].GetComponentInChildren<UIButton>().onClick, () => { OnSelectShopItem(Item, slotidx); });

                if (ShopItem.Price.Type == ShopItemType.Cash)
                {
                    TGUtil.GetChild(SlotObjects[slotCount].transform, "lbl_Price").GetComponent<UILabel>().text = ShopItem.Price.Type.ToString();
                }
                else
                {
                    TGUtil.GetChild(SlotObjects[slotCount].transform, "lbl_Price").GetComponent<UILabel>().text = ShopItem.Price.Type.ToString();
                }
                TGUtil.GetChild(SlotObjects[slotCount].transform, "lbl_Price_count").GetComponent<UILabel>().text = TGUtil.GetThousandComma(ShopItem.Price.Value);

                string StockString = string.Empty;
                // TotalCoint adds the counts of every stock entry, while StockString names only
                // paid stones (new line first) and free stones (slash first). For example, 100
                // paid then 20 free gives a total of 120 and "UINotFree:100/UIFree:20" in
                // localized text, and the line below prefixes the total line.
                int TotalCoint = 0;
                for (int i = 0; i < ShopItem.Stocks.Count; i++)
                {
                    TotalCoint += ShopItem.Stocks[i].Count;

					if (ShopItem.Stocks[i].Type == TGEnums.ShopItemType.SuperGodStone)
					{
						if (StockString.Length > 0) StockString += "\n";
						StockString += Localization.Get("UINotFree") + ":" + TGUtil.GetThousandComma(ShopItem.Stocks[i].Count);					
					}
					else if (ShopItem.Stocks[i].Type == TGEnums.ShopItemType.FreeSuperGodStone)
					{
						if (StockString.Length > 0) StockString += "/";
						StockString += Localization.Get("UIFree") + ":" + TGUtil.GetThousandComma(ShopItem.Stocks[i].Count);
					}
                }

                StockString = Localization.Get("UITotalFreeNotFree") + TGUtil.GetThousandComma(TotalCoint) + "\n" + StockString;

                // 문구 확장을 허용하지 않겠다는 전제하라 하드코딩... 
                if (ShopItem.isPackage)
                {
                    // A package shows its NameSID as written, without Localization.Get. For event
                    // packages the background is 80 high and two sprites are hidden.
                    UILabel label = TGUtil.GetChild(SlotObjects[slotCount].transform, "lbl_Stock").GetComponent<UILabel>();
                    label.text = ShopItem.NameSID;
                    if (BuyItemType == ShopType.EventItem)
                    {
                        UISprite bgSr = TGUtil.GetChild(SlotObjects[slotCount].transform, "sprBG (3)").GetComponent<UISprite>();
                        bgSr.height = 80;
                        TGUtil.GetChild(SlotObjects[slotCount].transform, "sprBG (2)").SetActive(false);
                        TGUtil.GetChild(SlotObjects[slotCount].transform, "sprBG (5)").SetActive(false);
                    }
                }
                else
                {
                    UILabel label = TGUtil.GetChild(SlotObjects[slotCount].transform, "lbl_Stock").GetComponent<UILabel>();
					// Slots are reused, so this branch restores the 40-high background and
					// re-shows the sprites that the package branch may have hidden.
					if(BuyItemType == ShopType.EventItem)
					{
						label.text = Localization.Get(ShopItem.NameSID) + "\n" + StockString;

						UISprite bgSr = TGUtil.GetChild(SlotObjects[slotCount].transform, "sprBG (3)").GetComponent<UISprite>();
						bgSr.height = 40;
						TGUtil.GetChild(SlotObjects[slotCount].transform, "sprBG (2)").SetActive(true);
						TGUtil.GetChild(SlotObjects[slotCount].transform, "sprBG (5)").SetActive(true);
					}
					else
					{
						label.text = StockString;
					}
                }

                TGUtil.GetChild(SlotObjects[slotCount].transform, "sprIcon").GetComponent<UISprite>().spriteName = ShopItem.Icon;

                // An item counts as sold out when it is purchase-limited, listed in LimitShopInfo,
                // and its count has reached MaxCount, for example count 1 with MaxCount 1.
                if(ShopItem.PurchaseLimit.isLimit && TGMasterInfos.Instance.LimitShopInfo.ContainsKey(ShopItem.Index) && TGMasterInfos.Instance.LimitShopInfo[ShopItem.Index].count >= TGMasterInfos.Instance.LimitShopInfo[ShopItem.Index].MaxCount)
                {
                    GameObject soldRoot = TGUtil.GetChild(SlotObjects[slotCount].transform, "Sold");

                    // The stamp is handled only when its marker is inactive, so visible stamps are
                    // not replayed. After a purchase (isCheck false) it shrinks from 2.5 to 1.4
                    // over 0.2 s after a 0.1 s delay.
                    if (!soldRoot.activeSelf)
                    {
                        if (!isCheck)
                        {
                            GameObject SoldObj = TGUtil.GetChild(soldRoot.transform, "sprSold");
                            SoldObj.transform.localScale = Vector3.one * 2.5f;
                            UITweener tweenScale = TweenScale.Begin(SoldObj, 0.2f, Vector3.one * 1.4f);
                            tweenScale.delay = 0.1f;
                            tweenScale.method = UITweener.Method.EaseInOut;
                        }

                        soldRoot.SetActive(true);
                    }
                }

                slotCount++;
            }
        }

        // Reposition lays out the grid again after the activation changes above.
        GridRoot.Reposition();
    }


    private void OnSelectShopItem(TGShopsTable.Item InItem, int slotIndex)
    {
        // This is the same sold-out test as in Refresh. Tapping a sold-out slot replays the stamp
        // with BounceIn and opens nothing.
        if (InItem.PurchaseLimit.isLimit && TGMasterInfos.Instance.LimitShopInfo.ContainsKey(InItem.Index) && TGMasterInfos.Instance.LimitShopInfo[InItem.Index].count >= TGMasterInfos.Instance.LimitShopInfo[InItem.Index].MaxCount) // 잔여 수량 없음
        {
            GameObject soldRoot = TGUtil.GetChild(SlotObjects[slotIndex].transform, "Sold");
            GameObject SoldObj = TGUtil.GetChild(soldRoot.transform, "sprSold");
            SoldObj.transform.localScale = Vector3.one * 2.5f;
            UITweener tweenScale = TweenScale.Begin(SoldObj, 0.2f, Vector3.one * 1.4f);
            tweenScale.delay = 0.1f;
            tweenScale.method = UITweener.Method.BounceIn;

            return;
        }

        // A beta build shows a message and returns before ShopIndex is set.
        if (TGGlobal.BETAVersion)
        {
            TGWndOpenHelper.Instance.ShowConfirmWnd("", "UIMsgShopBetaTest");
            return;
        }

        // ShopIndex has to be stored before either confirm path can reach OnPurchaseOK, which
        // reads it.
        ShopIndex = InItem.Index;

        if (InItem.isPackage)                   // 패키지 구매
        {
            PackageConfirmPopup.SetActive(true);

            GameObject Content = TGUtil.GetChild(PackageConfirmPopup.transform, "RootPopup");
            // The popup content grows from zero scale to full size over 0.2 s.
            Content.transform.localScale = new Vector3(0, 0, 1);
            UITweener tweenPosScale = TweenScale.Begin(Content, 0.2f, Vector3.one);
            tweenPosScale.ignoreTimeScale = false;
            tweenPosScale.method = UITweener.Method.EaseOut;

            UIGrid PopupGrid = TGUtil.GetChild(Content.transform, "Grid").GetComponent<UIGrid>();
            // Old entries are destroyed, so the popup lists only this package's contents.
            PopupGrid.transform.DestroyChildren();
            GameObject PopupItem = TGUtil.GetChild(Content.transform, "ItemBox");

            for (int i = 0; i < InItem.Stocks.Count; i++)
            {
                TGItemsTable.Item ItemTable = null;

                // A positive stock Value is used as the item index. Otherwise Gold maps to
                // CroneIndex and both stone types map to SuperGodStoneIndex, while other types
                // stay null and are skipped below, as are zero counts.
                if (InItem.Stocks[i].Value > 0)
                {
                    ItemTable = TGItemsTable.Instance.GetItem(InItem.Stocks[i].Value);
                }
                else
                {
                    if (InItem.Stocks[i].Type == TGEnums.ShopItemType.Gold)
                    {
                        ItemTable = TGItemsTable.Instance.GetItem(TGGlobal.CroneIndex);
                    }
                    else if (InItem.Stocks[i].Type == TGEnums.ShopItemType.SuperGodStone || InItem.Stocks[i].Type == TGEnums.ShopItemType.FreeSuperGodStone)
                    {
                        ItemTable = TGItemsTable.Instance.GetItem(TGGlobal.SuperGodStoneIndex);
                    }
                }

                if (InItem.Stocks[i].Count == 0 || ItemTable == null) continue;

                GameObject Object = GameObject.Instantiate(PopupItem);
                Object.transform.parent = PopupGrid.transform;
                Object.transform.localScale = Vector3.one;
                Object.SetActive(true);

                TGUtil.GetChild(Object.transform, "texIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(ItemTable.Icon);

                if (InItem.Stocks[i].Type == TGEnums.ShopItemType.SuperGodStone)
                {
                    TGUtil.GetChild(Object.transform, "lblName").GetComponent<UILabel>().text = "UINotFreeSuperGodStone";
                }
                else if (InItem.Stocks[i].Type == TGEnums.ShopItemType.FreeSuperGodStone)
                {
                    TGUtil.GetChild(Object.transform, "lblName").GetComponent<UILabel>().text = "UIFreeSuperGodStone";
                }
                else
                {
                    TGUtil.GetChild(Object.transform, "lblName").GetComponent<UILabel>().text = ItemTable.NameSID;
                }
                TGUtil.GetChild(Object.transform, "lblCount").GetComponent<UILabel>().text = "X" + InItem.Stocks[i].Count.ToString();
            }

            PopupGrid.Reposition();

            // Set replaces the handlers on each selection. The blue button closes the popup and
            // buys, and the red one only closes it.
            EventDelegate.Set(TGUtil.GetChild(PackageConfirmPopup.transform, "btn_Blue").GetComponent<UIButton>().onClick, () =>
            {
                PackageConfirmPopup.SetActive(false);

                OnPurchaseOK();
            });
            EventDelegate.Set(TGUtil.GetChild(PackageConfirmPopup.transform, "btn_RED").GetComponent<UIButton>().onClick, () => { PackageConfirmPopup.SetActive(false); });
        }
        else
        {
            // A non-package item gets an OK/CANCEL window that formats the item's Dialog with a
            // platform-specific currency name, and OK calls OnPurchaseOK.
            if (TGUtil.GetDevicePlatform() == TGDevicePlatform.Android || TGUtil.GetDevicePlatform() == TGDevicePlatform.iOS)
            {
                TGWndOpenHelper.Instance.ShowConfirmWnd("", Localization.Format(TGShopsTable.Instance.GetItem(ShopIndex).Dialog, Localization.Get("UICashPoint_2")), TGUIMsg.MsgType.OK_CANCEL, OnPurchaseOK);
            }
            else
            {
                TGWndOpenHelper.Instance.ShowConfirmWnd("", Localization.Format(TGShopsTable.Instance.GetItem(ShopIndex).Dialog, Localization.Get("UICashPoint_1")), TGUIMsg.MsgType.OK_CANCEL, OnPurchaseOK);
            }
        }

        string SuperGodStoneCount = "";
        if (TGUtil.GetDevicePlatform() == TGDevicePlatform.Android || TGUtil.GetDevicePlatform() == TGDevicePlatform.iOS)
        {
            SuperGodStoneCount = Localization.Get("UICashPoint_2");
        }
        else
        {
            SuperGodStoneCount = Localization.Get("UICashPoint_1");
        }

        // The popup label gets the same formatted dialog whether or not the item is a package.
        TGUtil.GetChild(PackageConfirmPopup.transform, "lbl_text (4)").GetComponent<UILabel>().text = Localization.Format(InItem.Dialog, SuperGodStoneCount);
    }

    private void OnPurchaseOK()
    {
        // The item is looked up again from ShopIndex, the value stored at selection.
        TGShopsTable.Item Item = TGShopsTable.Instance.GetItem(ShopIndex);

        // A cash price starts the Java purchase with AndroidShopCode under the wait ring. Any
        // other price type sends a server request answered in OnResponsePurchase.
        if (Item.Price.Type == TGEnums.ShopItemType.Cash)
        {
            TGWaitRing.Instance.Show("", true);
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaClass detailClass = new AndroidJavaClass("com.torvatra.games.kamihora.TGMainActivity");
            detailClass.CallStatic("BuyItem", jo, Item.AndroidShopCode);
        }
        else
        {
            TGWWW.Instance.RequestHttp(new TGPacketBuyShopItem(ShopIndex), OnResponsePurchase, true);
        }
    }

    private void OnResponsePurchase(bool Success, JsonData Recv)
    {
        // Only "ret" is read. When it is true the purchase is applied and WaitInfo refreshes, and
        // when it is false nothing else happens.
        bool ret = (bool)Recv["ret"];

        if (ret == true)
        {
            TGWWWPacketHandler.Instance.HandlePurchaseItem(Recv, false);

            StartCoroutine(WaitInfo());
        }
    }

    public IEnumerator WaitInfo()
    {
        TGWaitRing.Instance.Show("", true);
        // Limit counts are reloaded before Refresh runs with isCheck false, so items sold out by
        // this purchase play the stamp tween.
        yield return TGMasterInfos.Instance.OnLimitInfo(null);
        Refresh();

        // The home screen is updated only when it exists.
        if (TGUIHome.Instance)
        {
            TGUIHome.Instance.LimitItemShopActive();
        }

        TGWaitRing.Instance.Hide();
    }

    /// <summary>
    /// Maps ShopIndex to a fixed event key passed to TGUtil.Adjust. Indices not listed here send
    /// nothing.
    /// </summary>
    public void PurchaseItemAdjustCheck()
    {
        // Adjust
        if (ShopIndex.Equals(1))          // 슈퍼 신의 돌 120개
        {
            TGUtil.Adjust("supergodstone120");
        }
        else if (ShopIndex.Equals(2))          // 슈퍼 신의 돌 480개
        {
            TGUtil.Adjust("supergodstone480");
        }
        else if (ShopIndex.Equals(3))          // 슈퍼 신의 돌 960개
        {
            TGUtil.Adjust("supergodstone960");
        }
        else if (ShopIndex.Equals(4))          // 슈퍼 신의 돌 2000개
        {
            TGUtil.Adjust("supergodstone2000");
        }
        else if (ShopIndex.Equals(5))          // 슈퍼 신의 돌 3500개
        {
            TGUtil.Adjust("supergodstone3500");
        }
        else if (ShopIndex.Equals(6))          // 슈퍼 신의 돌 5500개
        {
            TGUtil.Adjust("supergodstone5500");
        }
        else if (ShopIndex.Equals(7))          // 슈퍼 신의 돌 9800개
        {
            TGUtil.Adjust("supergodstone9800");
        }
        else if (ShopIndex.Equals(401))
        {
            TGUtil.Adjust("firstpurchasesupergodstone1");
        }
        else if (ShopIndex.Equals(402))
        {
            TGUtil.Adjust("firstpurchasesupergodstone2");
        }
        else if (ShopIndex.Equals(403))
        {
            TGUtil.Adjust("firstpurchasesupergodstone3");
        }
    }

    public void OnUseCash(string retValue)
    {

    }
}
