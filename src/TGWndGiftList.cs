/*
 * Shows the player's gift mailbox as a scrollable list of the posts held in
 * TGPostGift.Instance.PostList, and lets the player claim one post or all of them. Show fetches
 * every post over HTTP, and Refresh then rebuilds SlotList as a newest-first copy of PostList and
 * tells m_ListView to redraw. The list view pulls rows back through OnGetItemCount and
 * OnUpdateItem, which binds a GiftPrefab to each row. Clicking a row calls OnReward, and the
 * receive-all button calls OnReceiveAll and then OnRewardAll; both paths check storage limits, ask
 * for confirmation and send an attachment request whose reply OnRecvReward uses to drop the
 * claimed posts and refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TGWndGiftList : TGWndBase
{
	/// <summary>
	/// Holds the window weakly, so Instance does not keep it alive; Instance yields null until
	/// Awake stores this and after the object is collected.
	/// </summary>
	private static System.WeakReference s_Instance = new System.WeakReference(null);
	public static TGWndGiftList Instance
	{
		get { return s_Instance.Target as TGWndGiftList; }
	}

    private GameObject Root;

    private UILabel lblMainEmpty;

    private GameObject DefaultPrefab;

    private UILabel lblCount;

    private UIButton btnRecordOpen;

    private UIButton btnReceiveAll;

    private GameObject PopupRecord;


    // GUI Objects
    public TGListView m_ListView = null;

    /// <summary>
    /// Display-order snapshot of PostList, rebuilt by Initialize; OnUpdateItem indexes into it
    /// directly, so it must be rebuilt before the list view redraws.
    /// </summary>
    public List<TGPostGift.Post> SlotList = new List<TGPostGift.Post>();

    void Awake()
    {
        // Registers this window for Instance, which GiftPrefab rows use to route their clicks back
        // here.
        s_Instance.Target = this;

		TGUIArrowController Arrow1 = base.gameObject.AddComponent<TGUIArrowController>();

        Arrow1.ScrollView = TGUtil.GetChild(transform, "grp_Gift_List").GetComponent<UIScrollView>();

        Root = TGUtil.GetChild(transform, "root");
        DefaultPrefab = TGUtil.GetChild(transform, "UIWiz_GiftList_Slot");
        lblMainEmpty = TGUtil.GetChild(transform, "lbl_Empty").GetComponent<UILabel>();
        lblCount = TGUtil.GetChild(transform, "grp_Count_Num").GetComponentInChildren<UILabel>();
        PopupRecord = TGUtil.GetChild(transform, "POPUP_Record");
        EventDelegate.Set(TGUtil.GetChild(PopupRecord.transform, "Btn_Close").GetComponent<UIButton>().onClick, () => { OnClosePopupRecord(); });
        btnReceiveAll = TGUtil.GetChild(transform, "btn_ReceiveAll").GetComponent<UIButton>();
        EventDelegate.Set(btnReceiveAll.onClick, () => { OnReceiveAll(); });
        btnRecordOpen = TGUtil.GetChild(transform, "btn_RecordOpen").GetComponent<UIButton>();
        EventDelegate.Set(btnRecordOpen.onClick, () => { OnRecordOpen(); });

        // m_ListView must already be assigned when Awake runs, because it is dereferenced here;
        // the two callbacks let it ask for the row count and fill each row from SlotList.
        m_ListView.OnUpdateItem = OnUpdateItem;

        m_ListView.OnGetItemCount = OnGetItemCount;


    }

    public void Show(GameObject InPrevWindow)
    {
        Show();
        Root.SetActive(true);
        

        // Shows the cached PostList state at once; the receive-all button stays hidden until the
        // reply arrives and Initialize re-enables it for a non-empty list.
        lblMainEmpty.gameObject.SetActive(TGPostGift.Instance.PostList.Count == 0);
        lblCount.text = TGPostGift.Instance.PostList.Count.ToString();
        btnReceiveAll.gameObject.SetActive(false);

		TGUITopBar.Instance.UpdateSubBarResources( true, Localization.Get( "UIGift" ), Localization.Get( "UIGift" ), string.Empty, TGUITopBar.SubType.Type2,false,false);

		// The callback hands the reply to TGPostGift before calling Refresh, so the rebuilt
		// SlotList reflects the fetched posts.
		TGWWW.Instance.RequestHttp( new TGPacketGetPostAll(), (bool Success, LitJson.JsonData Recv) => 
		{
			TGPostGift.Instance.OnRecvGetPostAll( Success, Recv );
			Refresh(false);
        }, true);
        
    }

    public override void Restore()
    {
        base.Restore();
        Root.SetActive(true);
        // Does not fetch again; it redraws from the cached PostList.
        Refresh(false);
    }

    public override void Hide()
    {
        base.Hide();
        TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false);
        Root.SetActive(false);
    }

    /// <summary>
    /// Id of the post last sent by ReadPost, read back by OnRecvReadPost, so a second ReadPost
    /// before the first reply arrives changes which post that reply removes.
    /// </summary>
    long CurrentReadMail = 0;
    public void ReadPost(long InMailID)
    {

        CurrentReadMail = InMailID;
        List<long> Reads = new List<long>();
        Reads.Add(InMailID);
        TGWWW.Instance.RequestHttp(new TGPacketReadPost(Reads.ToArray()), OnRecvReadPost, false);
    }
    void OnRecvReadPost(bool Success, LitJson.JsonData Recv)
    {

        // On a ret of true the post leaves both PostList and SlotList; this method does not call
        // Refresh.
        bool Confirm = (bool)Recv["ret"];
        if (Confirm)
        {
            TGPostGift.Instance.PostList.Remove(CurrentReadMail);
            for (int i = 0; i < SlotList.Count; ++i)
            {
                if (SlotList[i].PostID == CurrentReadMail)
                    SlotList.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Currency and token types use a fixed item's icon, Item uses the item whose index is Value,
    /// and Hero uses the character named by Value. None, unknown types and Item posts missing from
    /// the item table give null, which SetInfo uses to switch its count label. InMailID is indexed
    /// directly in PostList, so it must be present.
    /// </summary>
    public static Texture GetIconTex(long InMailID)
    {
        switch ((TGEnums.MailType)TGPostGift.Instance.PostList[InMailID].Type)
        {
            case TGEnums.MailType.Gold:
                return TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGGlobal.ItemGold).Icon);
            case TGEnums.MailType.SuperGodStone:
                return TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGGlobal.ItemSuperGodStone).Icon);
            case TGEnums.MailType.GodStone:
                return TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGGlobal.ItemGodStone).Icon);
            case TGEnums.MailType.Item:
                if (TGItemsTable.Instance.GetItem(TGPostGift.Instance.PostList[InMailID].Value) != null)
                    return TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGPostGift.Instance.PostList[InMailID].Value).Icon);
                else
                    return null;
            case TGEnums.MailType.Hero:
                return TGUtil.GetCharacterIconTexture(TGCharsTable.Instance.GetCharacter(TGPostGift.Instance.PostList[InMailID].Value));
            case TGEnums.MailType.DarkToken:
                return TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGGlobal.DarkTokenIndex).Icon);
            case TGEnums.MailType.LightToken:
                return TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGGlobal.LightTokenIndex).Icon);
            case TGEnums.MailType.FireToken:
                return TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGGlobal.FireTokenIndex).Icon);
            case TGEnums.MailType.AquaToken:
                return TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGGlobal.AquaTokenIndex).Icon);
            case TGEnums.MailType.EarthToken:
                return TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGGlobal.EarthTokenIndex).Icon);
            case TGEnums.MailType.None:
                return null;
        }
        return null;
    }

    private void ShowGift(long InMailID)
    {
    }

    /// <summary>
    /// The first loop stops at the first slot it judges receivable, with the flag true. Item posts
    /// that fail the checks set the flag false and are collected in list. The flag stays false only
    /// if the loop ends without such a break after at least one failing item post, and only then
    /// does the second loop look for a full storage to report.
    /// </summary>
    private void OnReceiveAll()
    {

        bool isAvailableReceive = true;
        List<TGPostGift.Post> list = new List<TGPostGift.Post>();
        for (int i = 0; i < SlotList.Count; ++i)
        {
            // Slots whose post has already left PostList are skipped without changing the flag.
            if (TGPostGift.Instance.PostList.ContainsKey(SlotList[i].PostID))
            {
                if (TGPostGift.Instance.PostList[SlotList[i].PostID].Type != (int)TGEnums.MailType.Item)
                {
                    isAvailableReceive = true;
                    break;
                }
                else
                {
                    TGItemsTable.Item itm = TGItemsTable.Instance.GetItem(TGPostGift.Instance.PostList[SlotList[i].PostID].Value);
                    if (itm != null)
                    {
                        if (itm.Type == TGEnums.ItemTypes.GetOver || itm.Type == TGEnums.ItemTypes.Jewel || itm.Type == TGEnums.ItemTypes.Token)
                        {
                           
                            // Material storage counts as full when its used count has reached
                            // MaterialStorageExceed; such a post still passes if its Quantity fits
                            // in the item's remaining room, GetMaxItemCount minus GetItemCount.
                            if (TGMasterInfos.Instance.MaterialStorageExceed <= TGBagage.Instance.GetMaterialItemCount())
                            {
                                int currentItemCount = TGBagage.Instance.GetItemCount(itm.Index);
                                int addableItemCount = TGBagage.Instance.GetMaxItemCount(itm.Index);
                                if (TGPostGift.Instance.PostList[SlotList[i].PostID].Quantity <= (addableItemCount - currentItemCount))
                                {
                                    isAvailableReceive = true;
                                    break;
                                }
                                
                            }
                            else
                            {
                                isAvailableReceive = true;
                                break;
                            }
                        }
                        else if (itm.Type != TGEnums.ItemTypes.Equipment)
                        {
                            isAvailableReceive = true;
                            break;
                        }
                    }
                    // Reached by equipment posts, by material posts that do not fit and by posts
                    // whose item is missing from the table.
                    isAvailableReceive = false;
                    list.Add(SlotList[i]);
                }
            }
        }

        // For example, a lone equipment post sets the flag false; if the equipment count has
        // reached EquipStorageExceed, the message shows and nothing is requested, otherwise
        // control falls through to the confirmation.
        if (isAvailableReceive == false)
        {
            for (int i = 0; i < list.Count; ++i)
            {
                TGItemsTable.Item itm = TGItemsTable.Instance.GetItem(TGPostGift.Instance.PostList[list[i].PostID].Value);
                if (itm != null)
                {
                    if (itm.Type == TGEnums.ItemTypes.Equipment)
                    {
                        // 장비 최대치 초과시
                        if (TGMasterInfos.Instance.EquipStorageExceed <= TGEquipments.Instance.ItemDatas.Count)
                        {
							TGUIMsg.Instance.ShowMsg( string.Empty, "UIExtendEquipmail", TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null );
                            return;
                        }
                    }
                    else if (itm.Type == TGEnums.ItemTypes.GetOver || itm.Type == TGEnums.ItemTypes.Jewel || itm.Type == TGEnums.ItemTypes.Token)
                    {

                        // Unlike the first loop, this check does not test Quantity against the
                        // remaining room.
                        if (TGMasterInfos.Instance.MaterialStorageExceed <= TGBagage.Instance.GetMaterialItemCount())
                        {
							TGUIMsg.Instance.ShowMsg( string.Empty, "UIExtendMaterialmail", TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null );
                            return;
                        }
                    }
                }
            }
        }
		// Only a Yes answer sends the request, through OnRewardAll.
		TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, Localization.Get( "UIGetAllGift" ), TGUIMsg.MsgType.YES_NO, delegate() 
		{
			OnRewardAll();
		} );
    }

    private void OnRecordOpen()
    {
        PopupRecord.SetActive(true);
    }

    private void OnClosePopupRecord()
    {
        PopupRecord.SetActive(false);
    }

    /// <summary>
    /// The parameter hides the CurrentReadMail field, so this method never touches the field that
    /// ReadPost uses.
    /// </summary>
    private void OnReward(long CurrentReadMail)
    {
        // Only item posts need storage checks, and the same limits as OnReceiveAll apply to this
        // single post.
        if (TGPostGift.Instance.PostList.ContainsKey(CurrentReadMail) && TGPostGift.Instance.PostList[CurrentReadMail].Type == (int)TGEnums.MailType.Item)
        {
            TGItemsTable.Item itm = TGItemsTable.Instance.GetItem(TGPostGift.Instance.PostList[CurrentReadMail].Value);
            if (itm != null)
            {
                if (itm.Type == TGEnums.ItemTypes.Equipment)
                {
                    if (TGMasterInfos.Instance.EquipStorageExceed <= TGEquipments.Instance.ItemDatas.Count)
                    {
						TGUIMsg.Instance.ShowMsg( string.Empty, "UIExtendEquipmail", TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null );
						return;
                    }
                }
                else if (itm.Type == TGEnums.ItemTypes.GetOver || itm.Type == TGEnums.ItemTypes.Jewel || itm.Type == TGEnums.ItemTypes.Token)
                {

                    if (TGMasterInfos.Instance.MaterialStorageExceed <= TGBagage.Instance.GetMaterialItemCount())
                    {
                        int currentItemCount = TGBagage.Instance.GetItemCount(itm.Index);
                        int addableItemCount = TGBagage.Instance.GetMaxItemCount(itm.Index);
                        // For example, with 95 held, a maximum of 100 and a Quantity of 10, the
                        // room is 5, so the message shows and no request is made.
                        if (TGPostGift.Instance.PostList[CurrentReadMail].Quantity > (addableItemCount - currentItemCount))
                        {
							TGUIMsg.Instance.ShowMsg( string.Empty, "UIExtendMaterialmail", TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null );
                            return;
                        }
                    }
                }
            }
        }

        List<long> RewardMailList = new List<long>();
        RewardMailList.Add(CurrentReadMail);
		// The post's Title is looked up as a localization key and joined to the UIGetGift text to
		// form the prompt.
		TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, 
			Localization.Get( TGPostGift.Instance.PostList[CurrentReadMail].Title ) + Localization.Get( "UIGetGift" ), TGUIMsg.MsgType.YES_NO, delegate() 
		{
			TGWWW.Instance.RequestHttp(new TGPacketGetPostAttachment(RewardMailList.ToArray()), OnRecvReward, true);
		} );
       
    }
    /// <summary>
    /// Requests every post in PostList, including posts the checks in OnReceiveAll found blocked.
    /// </summary>
    private void OnRewardAll()
    {
        List<long> RewardMailList = new List<long>();
        foreach (TGPostGift.Post post in TGPostGift.Instance.PostList.Values)
        {
            RewardMailList.Add(post.PostID);
        }
        TGWWW.Instance.RequestHttp(new TGPacketGetPostAttachment(RewardMailList.ToArray()), OnRecvReward, true);
    }

    /// <summary>
    /// Handles replies from both the single and the receive-all request.
    /// </summary>
    void OnRecvReward(bool Success, LitJson.JsonData Recv)
    {

        bool Confirm = (bool)Recv["ret"];
        if (Confirm)
        {
            StartCoroutine(TGWWWPacketHandler.Instance.ShowOpenMailReward(Recv));
            TGPostGift.Instance.RequestGiftInfo();
            // deleted_postdatas is turned back into JSON text and parsed again, giving an array of
            // entries that each carry a post_id.
            LitJson.JsonData list = LitJson.JsonMapper.ToObject(Recv["deleted_postdatas"].ToString());
            for (int i = 0; i < list.Count; ++i)
            {
                long id = (long)list[i]["post_id"];
                TGPostGift.Instance.PostList.Remove(id);
            }
            // For example, a receive-all reply that deletes five posts calls Refresh(true), which
            // resets the list view, while a single claim only refreshes it.
            Refresh((list.Count > 1));
        }
    }


    /// <summary>
    /// isSort picks m_ListView.Reset over m_ListView.Refresh; either way SlotList is rebuilt first.
    /// </summary>
    void Refresh(bool isSort = false)
    {

        TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIGift"), Localization.Get("UIGift"), string.Empty, TGUITopBar.SubType.Type2, false,false);
        Initialize();

        if (isSort == true)
            m_ListView.Reset();
        else
            m_ListView.Refresh();
    }
    /// <summary>
    /// The empty label, the count and the receive-all button are all derived from PostList, and the
    /// button shows exactly when the empty label is hidden.
    /// </summary>
    public void Initialize()
    {
        SlotList.Clear();

        {
            List<TGPostGift.Post> sortedPost = new List<TGPostGift.Post>();

            GiftSort(sortedPost);

            SlotList.AddRange(sortedPost);
        }

        lblMainEmpty.gameObject.SetActive(TGPostGift.Instance.PostList.Count == 0);
        lblCount.text = TGPostGift.Instance.PostList.Count.ToString();
        btnReceiveAll.gameObject.SetActive(lblMainEmpty.gameObject.activeSelf == false);
    }



    // [OnUpdateItem 함수 정의]
    // (index) : 아이템의 인덱스
    // (go) : 인덱스에 해당하는 아이템 GameObject
    public void OnUpdateItem(int index, GameObject go)
    {

        // 프리팹에 GiftPrefab 을 붙인 적이 없다면 붙이자.
        if (go.GetComponent<GiftPrefab>() == null)
        {
            // Rows are reused, so the component is added only on a row's first use.
            go.AddComponent<GiftPrefab>();
        }

        GiftPrefab prefab = go.GetComponent<GiftPrefab>();

        // index stays below SlotList.Count because OnGetItemCount reports that count to the list
        // view.
        TGPostGift.Post post = SlotList[index];

        prefab.SetInfo(post);
    }

    /// <summary>
    /// Per-row view that holds one post's id and fills that row's icon, texts, dates and click
    /// handler.
    /// </summary>
    public class GiftPrefab : MonoBehaviour
    {
        public long PostID = 0;

        // UI Object
        public UITexture MainTex;
        public UILabel Name = null;
        public UILabel Desc = null;
        private UILabel DateGive = null;
        private UILabel DateRemove = null;
        private UILabel Count;
        private GameObject New;


        /// <summary>
        /// Looks up the row's child widgets by name; SetInfo relies on all of them being found.
        /// </summary>
        void Awake()
        {
            MainTex = TGUtil.GetChild(gameObject.transform, "TexIcon").GetComponent<UITexture>();
            Name = TGUtil.GetChild(gameObject.transform, "lbl_Name").GetComponent<UILabel>();
            Desc = TGUtil.GetChild(gameObject.transform, "lbl_Desc").GetComponent<UILabel>();
            DateGive = TGUtil.GetChild(gameObject.transform, "lbl_DateGive").GetComponent<UILabel>();
            DateRemove = TGUtil.GetChild(gameObject.transform, "lbl_DateRemove").GetComponent<UILabel>();
            New = TGUtil.GetChild(gameObject.transform, "Text_new");
            Count = TGUtil.GetChild(gameObject.transform, "lbl_Count").GetComponent<UILabel>();
        }


        public void SetInfo(TGPostGift.Post post)
        {
            PostID = post.PostID;
            MainTex.mainTexture = TGWndGiftList.GetIconTex(PostID);
            Name.text = post.Title;
            Desc.text = post.Message;
            // When no icon was found, the label shows the type name joined to Value; an Item post
            // with Value 5001 missing from the table shows "Item5001".
            Count.text = MainTex.mainTexture != null ? post.Quantity.ToString() : ((TGEnums.MailType)post.Type).ToString() + post.Value;
            // Convert.ToDateTime parses with the current culture, and "/" in the format string is
            // replaced by that culture's date separator.
            DateGive.text = Localization.Get("UIGiftRegistTime") + " : " + System.Convert.ToDateTime(post.RegistTime).ToString("yyyy/MM/dd");
            DateRemove.text = Localization.Get("UIGiftExpireTime") + " : " + System.Convert.ToDateTime(post.ExpireTime).ToString("yyyy/MM/dd");
            New.gameObject.SetActive((post.IsNew > 0));
            // The type is read from PostList rather than from post, so PostID must still be a key
            // there.
            if (TGPostGift.Instance.PostList[PostID].Type == (int)TGEnums.MailType.Hero)
            {
                MainTex.width = 180;
                MainTex.height = 180;
            }
            else
            {
                MainTex.width = 150;
                MainTex.height = 150;
            }
            // EventDelegate.Set replaces any earlier handler, so a reused row only claims its
            // current post; the nested class may call the outer class's private OnReward.
            EventDelegate.Set(gameObject.GetComponent<UIButton>().onClick, () => { TGWndGiftList.Instance.OnReward(PostID); });
        }
    }

    /// <summary>
    /// Row count for the list view, matching the SlotList that OnUpdateItem indexes.
    /// </summary>
    public int OnGetItemCount()
    {
        return SlotList.Count;
    }

    /// <summary>
    /// Copies every post from PostList into sortedPost and orders it with Sort; an empty PostList
    /// leaves sortedPost empty.
    /// </summary>
    private void GiftSort(List<TGPostGift.Post> sortedPost)
    {
        if (TGPostGift.Instance.PostList.Count == 0)
            return;

        foreach (TGPostGift.Post post in TGPostGift.Instance.PostList.Values)
        {
            sortedPost.Add(post);
        }

        sortedPost.Sort(Sort);
    }

    /// <summary>
    /// Orders posts newest first: if lhs was registered a day after rhs, the span is positive and
    /// the result is -1, placing lhs earlier. Both strings go through DateTime.Parse on every
    /// comparison.
    /// </summary>
    int Sort(TGPostGift.Post lhs, TGPostGift.Post rhs)
    {
        DateTime left = System.DateTime.Parse(lhs.RegistTime);
        DateTime right = System.DateTime.Parse(rhs.RegistTime);

        TimeSpan span = left - right;
        if (span > TimeSpan.Zero)
        {
            return -1;//up
        }
        else
        {
            return 1;//down
        }
    }
}
