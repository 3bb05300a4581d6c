/*
 * Runs a chat popup with two tabs, a chat log and a list of raid invitations from friends, plus a
 * channel picker. Outgoing text passes a client-side rate limit in OnSubmit before it is sent
 * through TGTCPCommunity. Incoming chat arrives through a listener registered in Start and is
 * filtered before it is added to ChatList. Raid invites enter through AddData, are keyed by sender
 * with a receive time, and expire after three minutes through UpdateRoutine, while m_ListView
 * pulls rows through OnGetItemCount and OnUpdateItem. Awake must run before Show, because it
 * resolves the child objects and publishes the instance that the coroutine and slots read.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using TGWeblGL;

internal class TGUIWndChat : TGWndBase, IWebGLInputHandler
{
    #region public 변수
    public GameObject ChatRoot;
    public GameObject ChannelInputRoot;
    public UIInput InputText;
    public UITextList ChatList;
    public GameObject ChannelBtnPrf;
    #endregion

    #region InputHandler
    /// <summary>
    /// Receives text from the WebGL input bridge and writes it straight into the chat field,
    /// replacing whatever it held; nothing is sent until OnSubmit runs.
    /// </summary>
    public void SendInputHandler(string inputValue)
    {
        if (InputText != null)
        {
            InputText.value = inputValue;
        }
    }
    /// <summary>
    /// Fixed tag this handler reports to the WebGL input side.
    /// </summary>
    public string GetInputType
    {
        get { return "Chatting"; }
    }
    #endregion

    #region private 변수
    private UILabel LblChannelCount;
    private UIGrid ChannelGrid;
    private List<GameObject> ChannelBtns = new List<GameObject>();

    /// <summary>
    /// Together with ChatLimitTime, allows at most 5 sends inside a 5 second window, counted in
    /// ChatAbled.
    /// </summary>
    private readonly float ChatLimitCount = 5f; //서버와 맞춰야됨
    private readonly float ChatLimitTime = 5f; //서버와 맞춰야됨

    private GameObject TabBtnRaidInvite;
    private GameObject TabWndRaidInvite;
    private GameObject TabBtnChat;
    private GameObject TabWndChat;

    //레이드초대할때 필요한 슬롯들의 정보리스트
    public List<TGPacketS2CNotiRaidInviteFriend> SlotList = new List<TGPacketS2CNotiRaidInviteFriend>();
    /// <summary>
    /// One invite per sender UID; SlotList is rebuilt from this map, so it never holds two invites
    /// from the same sender.
    /// </summary>
    private Dictionary<long, TGPacketS2CNotiRaidInviteFriend> DicSlotList = new Dictionary<long, TGPacketS2CNotiRaidInviteFriend>();
    /// <summary>
    /// Receive time per sender UID, used both for the three-minute expiry in UpdateRoutine and for
    /// the countdown each slot shows.
    /// </summary>
    private Dictionary<long, DateTime> SlotListRecvTime = new Dictionary<long, DateTime>();

    private GameObject RaidInviteDefaultSlot;
    public TGListView m_ListView;

    //리스트에 보여줄 정보 없을떄
    private UILabel EmptyLabel;

    //채팅 쿨타임
    private int NowCount;
    /// <summary>
    /// Seconds left in the send lockout; SetSendState counts it down and OnLimitSendText rounds it
    /// up for display.
    /// </summary>
    private float remainTime;
    private float startTime;
    private bool IsSendState;

    /// <summary>
    /// -1 means no raid join request is pending; a confirmed invite stores its room index here, and
    /// Show resets it.
    /// </summary>
    public int ReqRaidRoomIndex = -1; // 서버에서 받은 roomIndex를 넣어서 입장 요청할때 보낸다
    #endregion

    #region static and property
    public static bool noticeCnt = false;
    /// <summary>
    /// A weak reference, so Instance returns null once this window has been collected, rather than
    /// keeping it alive.
    /// </summary>
    private static WeakReference s_Instance = new WeakReference(null);
    public static TGUIWndChat Instance
    {
        get { return (TGUIWndChat)s_Instance.Target; }
    }
    #endregion

    #region Coroutine
    //지난 SlotList 정보들 위해서 최근 정보 계속 보낸걸로 유지
    private IEnumerator UpdateRoutine()
    {
        // Each pass removes at most one invite older than three minutes, then yields a frame and
        // waits one second. The loop breaks right after RemoveData because removing from the
        // dictionary invalidates the running enumerator, and the next MoveNext would throw.
        while (true)
        {
            if (Instance.SlotListRecvTime.Count > 0)
            {
                var enumer = Instance.SlotListRecvTime.GetEnumerator();
                while (enumer.MoveNext())
                {
                    TimeSpan Gap = TGUtil.CurTime() - enumer.Current.Value;
                    if (Gap > TimeSpan.FromMinutes(3))
                    {
                        Instance.RemoveData(enumer.Current.Key);
                        Instance.Refresh();
                        break;
                    }
                }
                yield return null;
            }
            yield return TGUtil.GetWaitForSeconds(1f);
        }
    }
    #endregion

    #region Override Func
    /// <summary>
    /// With the channel picker open, back only closes the picker; otherwise the window is dropped
    /// from the top bar's open list and hidden. In both cases the system message panel is
    /// repositioned for the current scene.
    /// </summary>
    public override void OnBack()
    {
        if (ChannelInputRoot.activeSelf)
            ChannelInputRoot.SetActive(false);
        else
        {
            TGUITopBar.Instance.DeleteFromOpenWnds(this);
            Hide();
        }
        TGUITopBar.Instance.SystemMsg.SetPanelPosition(TGSceneManager.Instance.GetCurrentScene());
    }

    #endregion

    #region public 함수
    public bool IsShow()
    {
        return this.ChatRoot.activeSelf;
    }

    /// <summary>
    /// Clearing noticeCnt and passing its negation always opens the chat tab. Resetting
    /// ReqRaidRoomIndex lets a new invite be accepted. Channel data is then requested over HTTP,
    /// and the picker buttons are rebuilt when the response arrives.
    /// </summary>
    public override void Show()
    {
        base.Show();
        ChatList.Rebuild();
        ChatRoot.SetActive(true);
        ChannelInputRoot.SetActive(false);

        noticeCnt = false;
        OnTabBtn(!noticeCnt);

        ReqRaidRoomIndex = -1;

        // The channel button shows the connected server id padded to two digits, e.g. 7 becomes
        // "CH-07".
        if (TGTCPCommunity.Instance.IsChannelConnected) {
            TGUtil.GetChild(this.transform , "btn_Change_Channel").GetComponentInChildren<UILabel>().text = "CH-" + ((TGTCPCommunity.Instance.commServerId).ToString("00"));
        } else {
            TGUtil.GetChild(this.transform , "btn_Change_Channel").GetComponentInChildren<UILabel>().text = "接続";
        }
        TGWWW.Instance.RequestHttp ( new TGPacketGetChannelInfo () , OnResponseGetChannelInfo , false );
        
        Refresh();
    }

    public override void Restore()
    {
        base.Restore();
        ChatList.Rebuild();
        ChatRoot.SetActive(true);
        ChannelInputRoot.SetActive(false);
        Refresh();
    }

    /// <summary>
    /// The list view is reset, which makes it query OnGetItemCount and OnUpdateItem again; the
    /// empty label shows only when no invites remain.
    /// </summary>
    public void Refresh()
    {
        //UI 갱신
        m_ListView.Reset();
        EmptyLabel.gameObject.SetActive(SlotList.Count == 0);
    }

    //여기 추가
    public void AddData(TGPacketS2CNotiRaidInviteFriend data)
    {
        // SlotList is cleared and refilled from DicSlotList below, so a repeat invite from the
        // same sender replaces the old one and restarts its three-minute timer rather than adding
        // a row.
        SlotList.Clear();
        if (!DicSlotList.ContainsKey(data.senderUid))
        {
            DicSlotList.Add(data.senderUid, data);
            SlotListRecvTime.Add(data.senderUid, TGUtil.CurTime());
        }
        else
        {
            DicSlotList[data.senderUid] = data;
            SlotListRecvTime[data.senderUid] = TGUtil.CurTime();
        }

        //알림 활성화
        noticeCnt = true;
        SetRaidInviteNotice(noticeCnt);

        //딕셔너리를 리스트에 넣는다
        var enumer = DicSlotList.GetEnumerator();
        while (enumer.MoveNext())
        {
            SlotList.Add(enumer.Current.Value);
        }

        Refresh();
    }
    //여기 삭제
    public void RemoveData(long UID)
    {
        if (DicSlotList.ContainsKey(UID))
        {
            if (SlotList.Contains(DicSlotList[UID]))
                SlotList.Remove(DicSlotList[UID]);
            //알림 비활성화
            noticeCnt = false;
            SetRaidInviteNotice(noticeCnt);

            DicSlotList.Remove(UID);
            SlotListRecvTime.Remove(UID);
        }
    }
    public void DataClear()
    {
        SlotList.Clear();
        DicSlotList.Clear();
        SlotListRecvTime.Clear();
    }
    #endregion

    #region Packet Cmd Function(Send Server)
    /// <summary>
    /// Stops on a transport failure or when the server's "ret" is false. The response goes to
    /// TGTCPCommunity first so its ChannelList is up to date before InitChannelInfo reads it.
    /// </summary>
    public void OnResponseGetChannelInfo(bool Success, JsonData Recv)
    {
        if (Success == false)
            return;

        if ((bool)Recv["ret"] == false)
            return;

        TGTCPCommunity.Instance.OnResponseGetChannelInfo(Success, Recv);
        if (Recv.HasValue("channels") == true)
        {
            InitChannelInfo();
        }
    }

    #endregion

    #region Base Function
    public override void Hide()
    {
        ChatRoot.SetActive(false);
        ChannelInputRoot.SetActive(false);
    }
    #endregion

    #region Private 함수
    /// <summary>
    /// Publishes the instance, starts the send state as open, and wires every button by looking up
    /// child objects by name, so renaming any of them in the prefab breaks the lookup. The list
    /// view is bound to the invite slot template and to the two callbacks that read SlotList.
    /// </summary>
    private void Awake()
    {
        s_Instance.Target = this;
        this.NowCount = 0;
        this.remainTime = 0.0f;
        this.IsSendState = true;
        ChatRoot.SetActive(false);
        ChannelInputRoot.SetActive(false);

        IsPopup = true;

        Input.imeCompositionMode = IMECompositionMode.On;

        TGUtil.GetChild(this.transform , "btn_Back").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnBack"));
        TGUtil.GetChild(this.transform , "btnEnter").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnSubmit"));
        TGUtil.GetChild(this.transform , "btn_Channel").GetComponent<UIButton>().isEnabled = false;
        TGUtil.GetChild(this.transform , "btn_Change_Channel").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnChannel"));
        
        TGUtil.GetChild(this.transform, "btn_RaidInvite").gameObject.SetActive(true);
        RaidInviteDefaultSlot = TGUtil.GetChild(this.transform, "UIWiz_RaidInvite_Slot");

        TabBtnRaidInvite = TGUtil.GetChild(this.transform, "btn_RaidInvite");
        TabWndRaidInvite = TGUtil.GetChild(this.transform, "Wnd_RaidInvite");
        EventDelegate.Set(TabBtnRaidInvite.GetComponent<UIButton>().onClick, delegate ()
        {
            OnTabBtn(false);
        });

        TabBtnChat = TGUtil.GetChild(this.transform, "btn_Chat");
        TabWndChat = TGUtil.GetChild(this.transform, "Wnd_Chat");
        EventDelegate.Set(TabBtnChat.GetComponent<UIButton>().onClick, delegate ()
        {
            OnTabBtn(true);
        });

        noticeCnt = false;
        OnTabBtn(!noticeCnt);
        SetRaidInviteNotice(noticeCnt);

        EmptyLabel = TGUtil.GetChild(this.transform, "UIEmpty").GetComponent<UILabel>();

        TGUtil.GetChild(this.transform, "btn_Change_Channel").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnChannel"));

        TGUtil.GetChild(this.transform, "btn_close").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnCloseChannelSelect"));

        ChannelGrid = TGUtil.GetChild(this.transform, "Grid").GetComponent<UIGrid>();
        LblChannelCount = TGUtil.GetChild(TGUtil.GetChild(ChannelInputRoot.transform, "btn_ChannelList").transform, "lbl_Text").GetComponent<UILabel>();
        LblChannelCount.text = string.Empty;

        ChatList.Rebuild();

        m_ListView.m_pfItem = RaidInviteDefaultSlot;
        m_ListView.OnUpdateItem = OnUpdateItem;
        m_ListView.OnGetItemCount = OnGetItemCount;
    }

    public void SetChatServer()
    {

    }

    /// <summary>
    /// Removing the channel callback before adding it keeps OnChannelChanged subscribed at most
    /// once from this window; OnDestroy undoes both registrations.
    /// </summary>
    private void Start()
    {
        if (TGTCPCommunity.Instance != null)
        {
            TGTCPCommunity.Instance.OnConnectChannelCallback -= OnChannelChanged;
            TGTCPCommunity.Instance.OnConnectChannelCallback += OnChannelChanged;

            TGTCPCommunity.Instance.SetListener(C2SPacketEnum.CMD_TGPacketS2CResChatNormal, OnRecvChat);
        }

        // Stopping by name first ensures only one expiry loop runs.
        StopCoroutine("UpdateRoutine");
        StartCoroutine("UpdateRoutine");
    }

    private void OnDestroy()
    {
        if (TGTCPCommunity.Instance != null)
        {
            TGTCPCommunity.Instance.RemoveListener(C2SPacketEnum.CMD_TGPacketS2CResChatNormal, OnRecvChat);
            TGTCPCommunity.Instance.OnConnectChannelCallback -= OnChannelChanged;
        }
    }

    /// <summary>
    /// Channel buttons are pooled: all are hidden, then one per channel is reused or instantiated
    /// under the grid, labeled with the channel id, and styled by load.
    /// </summary>
    void InitChannelInfo()
    {
        for (int i = 0; i < ChannelBtns.Count; i++)
        {
            ChannelBtns[i].SetActive(false);
        }

        for (int i = 0; i < TGTCPCommunity.Instance.ChannelList.Count; i++)
        {
            if (ChannelBtns.Count <= i)
            {
                GameObject Channel = UnityEngine.Object.Instantiate(ChannelBtnPrf);
                Channel.transform.parent = ChannelGrid.transform;
                Channel.transform.localScale = Vector3.one;
                Channel.SetActive(true);
                ChannelBtns.Add(Channel);
            }
            else
            {
                ChannelBtns[i].SetActive(true);
            }
        }

        for (int i = 0; i < TGTCPCommunity.Instance.ChannelList.Count; i++)
        {
            ChannelBtns[i].GetComponentInChildren<UILabel>().text = "CH-" + (TGTCPCommunity.Instance.ChannelList[i].Id.ToString("00"));
        }


        for (int i = 0; i < TGTCPCommunity.Instance.ChannelList.Count; i++)
        {
            UIButton BtnChannel = ChannelBtns[i].GetComponent<UIButton>();
            UIButton BtnBackground = ChannelBtns[i].GetComponent<UIButton>();
            
            // Load is Weight against Capacity: above 90% the button uses the third sprite and
            // loses its click handler, above 50% it uses the second, otherwise the first. With
            // capacity 100, weight 95 cannot be picked, weight 60 is the middle tier, and weight
            // exactly 50 stays in the lowest tier because the checks are strict.
            if (TGTCPCommunity.Instance.ChannelList[i].Weight > TGTCPCommunity.Instance.ChannelList[i].Capacity * 0.9f)
            {
                BtnBackground.normalSprite = "UI_Button_channel_3";
                ChannelBtns[i].GetComponent<UIButton>().onClick.Clear();
                BtnChannel.NormalPressedAnim = false;
            }
            else if (TGTCPCommunity.Instance.ChannelList[i].Weight > TGTCPCommunity.Instance.ChannelList[i].Capacity * 0.5f)
            {
                BtnBackground.normalSprite = "UI_Button_channel_2";
                EventDelegate onClickEvent = new EventDelegate(this, "OnChannelSelected");
                // The channel id is bound as the parameter that OnChannelSelected receives when
                // the button is clicked.
                onClickEvent.parameters[0] = new EventDelegate.Parameter(TGTCPCommunity.Instance.ChannelList[i].Id);
                BtnChannel.onClick.Clear();
                BtnChannel.onClick.Add(onClickEvent);
                BtnChannel.NormalPressedAnim = true;
            }
            else
            {
                BtnBackground.normalSprite = "UI_Button_channel_1";
                EventDelegate onClickEvent = new EventDelegate(this, "OnChannelSelected");
                onClickEvent.parameters[0] = new EventDelegate.Parameter(TGTCPCommunity.Instance.ChannelList[i].Id);
                BtnChannel.onClick.Clear();
                BtnChannel.onClick.Add(onClickEvent);
                BtnChannel.NormalPressedAnim = true;
            }
        }

        if (TGTCPCommunity.Instance.ChannelList.Count == 0)
        {
            LblChannelCount.text = string.Empty;
        }
        else {
            // Shows the range of channel numbers, e.g. "1-4" for four channels.
            LblChannelCount.text = "1-" + TGTCPCommunity.Instance.ChannelList.Count;
        }

        // The prefab may itself sit in the scene, so it is hidden to keep it from appearing in the
        // grid alongside the copies.
        ChannelBtnPrf.SetActive(false);

        ChannelGrid.Reposition();
    }

    //Channel
    void OnChannel()
    {
        ChannelInputRoot.SetActive(true);

        if (TGTCPCommunity.Instance.IsChannelConnected) {
            TGUtil.GetChild(this.transform , "lbl_Cur_Channel").GetComponent<UILabel>().text = "CH-" + ((TGTCPCommunity.Instance.commServerId).ToString("00"));
        } else {
            TGUtil.GetChild(this.transform , "lbl_Cur_Channel").GetComponent<UILabel>().text = "接続";
        }
    }

    public void OnCloseChannelSelect()
    {
        OnBack();
    }

    bool ReqChangeChannel = false;
    /// <summary>
    /// Asks TGTCPCommunity to connect; the result comes back later through OnChannelChanged.
    /// </summary>
    void OnChannelSelected(int channel)
    {
        ReqChangeChannel = true;
        TGTCPCommunity.Instance.ReqConnectChannel(channel);
    }

    /// <summary>
    /// Whenever a connect callback fires, the button label is updated from commServerId, the picker
    /// closes, and a localized entry message with the new server id is posted to the log.
    /// </summary>
    public void OnChannelChanged(bool success, int ChannelNum)
    {
        if (ReqChangeChannel)
        {
            ReqChangeChannel = false;
        }

        TGUtil.GetChild(this.transform , "btn_Change_Channel"). GetComponentInChildren<UILabel>().text = "CH-" + ((TGTCPCommunity.Instance.commServerId).ToString("00"));
        ChannelInputRoot.SetActive(false);

        ChatList.Add(TGMasterInfos.Instance.UserUID, "System", string.Format(Localization.Get("UITextChatEnter"), TGTCPCommunity.Instance.commServerId), TGEnums.ChatType.System, ChatRoot.activeSelf);
    }

    // 채팅 입력
    public void OnSubmit()
    {
        // While locked out, each submit just repeats the wait message with the remaining seconds.
        if (!this.IsSendState)
        {
            this.OnLimitSendText();
            return;
        }

        if (this.ChatAbled())
            this.OnEnter();
        else
        {
            // Going over the rate limit starts a fresh lockout, restarting any countdown already
            // running.
            this.IsSendState = false;
            StopCoroutine("SetSendState");
            StartCoroutine("SetSendState");
        }
    }

    //채팅 내용 입력
    private void OnEnter()
    {
        // Symbols are stripped before the empty check, so input made only of symbols is not sent
        // and the field keeps its text.
        string text = NGUIText.StripSymbols(InputText.value);

        if (string.IsNullOrEmpty(text) == false)
        {
            TGTCPCommunity.Instance.SendPacket(
                    (int)C2SPacketEnum.CMD_TGPacketC2SReqChatNormal,
                    new TGPacketC2SReqChatNormal(
                            (ushort)TGEnums.ChatType.Normal,
                            text
                    )
            );

            InputText.value = string.Empty;
            InputText.isSelected = false;
        }
    }

    // 채팅 입력 가능 여부
    private bool ChatAbled()
    {
        // The window starts on the first send. Trace: sends 1 to 5 within 5 seconds bring NowCount
        // to 5; a sixth inside the window resets it to 0 and returns false. A send more than 5
        // seconds after startTime resets the count and is allowed, and the next send opens a new
        // window.
        if (this.NowCount == 0)
        {
            startTime = UnityEngine.Time.realtimeSinceStartup;
            this.NowCount++;
        }
        else
        {
            if (UnityEngine.Time.realtimeSinceStartup - startTime < this.ChatLimitTime)
            {
                if (this.NowCount >= this.ChatLimitCount)
                {
                    this.NowCount = 0;
                    return false;
                }

                this.NowCount++;
            }
            else
                this.NowCount = 0;
        }

        return true;
    }

    // 입력 가능 타임 설정
    private IEnumerator SetSendState()
    {
        // Lockout length in unscaled seconds, so pausing or slowing game time does not stretch it.
        this.remainTime = 10f;    // 서버와 맞춰야됨

        this.OnLimitSendText();

        while (this.remainTime > 0f)
        {
            this.remainTime -= Time.unscaledDeltaTime;
            yield return null;
        }

        this.IsSendState = true;
    }

    // 입력 불가 메세지 
    private void OnLimitSendText()
    {
        // The remaining time is rounded up, so 3.2 seconds left shows as 4.
        ChatList.Add(TGMasterInfos.Instance.UserUID, "System", string.Format(Localization.Get("UIChatTimeOut"), Math.Ceiling(this.remainTime)), TGEnums.ChatType.Warning, ChatRoot.activeSelf);
    }

    private IEnumerator ResetChatBox()
    {
        // Rebuilding waits a short moment so the label has updated before the list is laid out
        // again.
        yield return TGUtil.GetWaitForSeconds(0.05f);    // Label 갱신하는 시간 필요
        this.ChatList.Rebuild();
    }
    /// <summary>
    /// true shows the chat tab, false the invite tab; the active tab gets the first sprite. Opening
    /// the invite tab also clears the invite badge.
    /// </summary>
    public void OnTabBtn(bool isChat)
    {
        TabWndRaidInvite.gameObject.SetActive(!isChat);
        TabBtnRaidInvite.GetComponent<UIButton>().normalSprite = isChat ? "UI_Cmmon_Tab_2" : "UI_Cmmon_Tab_1";
        TabWndChat.gameObject.SetActive(isChat);
        TabBtnChat.GetComponent<UIButton>().normalSprite = !isChat ? "UI_Cmmon_Tab_2" : "UI_Cmmon_Tab_1";
        if (!isChat)
        {
            noticeCnt = false;
            SetRaidInviteNotice(noticeCnt);
        }
    }
    /// <summary>
    /// Shows or hides the badge on the invite tab and passes the same flag to each of the home,
    /// town, top bar and battle UIs that currently exist.
    /// </summary>
    public void SetRaidInviteNotice(bool cnt)
    {
        GameObject notice = TGUtil.GetChild(TabBtnRaidInvite.transform, "notice");
        notice.SetActive(cnt);
        notice.GetComponentInChildren<UILabel>(true).text = TGUtil.NoticeTextEX(cnt);

        if (TGUIHome.Instance != null)
            TGUIHome.Instance.ChatCntSet(cnt);
        if (TGHolyTownUI.Instance != null)
            TGHolyTownUI.Instance.ChatCntSet(cnt);

        if (TGUITopBar.Instance != null)
            TGUITopBar.Instance.ChatCntSet(cnt);

        if (TGBattleUI.Instance != null)
            TGBattleUI.Instance.ChatCntSet(cnt);
    }
    /// <summary>
    /// Rows are filled only while the chat window is visible. Pooled rows get a RaidInviteSlot
    /// added the first time they are used.
    /// </summary>
    public void OnUpdateItem(int index, GameObject go)
    {
        if (!IsShow())
            return;

        if (go.GetComponent<RaidInviteSlot>() == null)
            go.AddComponent<RaidInviteSlot>();

        RaidInviteSlot slot = go.GetComponent<RaidInviteSlot>();
        slot.SetInfo(SlotList[index]);
    }
    public int OnGetItemCount()
    {
        return SlotList.Count;
    }
    /// <summary>
    /// Incoming text is filtered before display. While the window is visible, each message restarts
    /// ResetChatBox, so a burst of messages within 0.05 seconds produces one rebuild after the
    /// last.
    /// </summary>
    public void OnRecvChat(object RecvMessage)
    {
        TGPacketS2CResChatNormal Recv = RecvMessage as TGPacketS2CResChatNormal;
        string Result = TGChatInspection.ChattingFilter(Recv.InText);
        ChatList.Add(Recv.userID, Recv.nickname, Result, TGEnums.ChatType.Normal, false);
        
        if (ChatRoot.activeSelf)
        {
            StopCoroutine("ResetChatBox");
            StartCoroutine("ResetChatBox");
        }
    }
    #region RaidInviteList
    
    //슬롯(리스트에서 보여지는, 초기화 함수)
    private class RaidInviteSlot : MonoBehaviour
    {
        long UID;
        UITexture HeroImg;
        UILabel StageName;
        UILabel InviteMsg;
        UILabel SubInfo;
        UIButton CooperBtn;

        bool isAwake = false;
        /// <summary>
        /// OnAwake is not a Unity message, so SetInfo calls it to look up the child widgets once,
        /// on first use.
        /// </summary>
        private void OnAwake()
        {
            if (isAwake == false)
            {
                isAwake = true;
                HeroImg     = TGUtil.GetChild(gameObject.transform, "sprIcon").GetComponent<UITexture>();
                StageName   = TGUtil.GetChild(gameObject.transform, "StageName").GetComponent<UILabel>();
                InviteMsg   = TGUtil.GetChild(gameObject.transform, "InviteMsg").GetComponent<UILabel>();
                SubInfo     = TGUtil.GetChild(gameObject.transform, "SubInfo").GetComponent<UILabel>();
                CooperBtn   = TGUtil.GetChild(gameObject.transform, "btnCooperation").GetComponent<UIButton>();
            }
        }

        public void SetInfo(TGPacketS2CNotiRaidInviteFriend data)
        {
            this.OnAwake();

            // The stage is looked up by the invite's raidType and, together with data, captured by
            // the click handler below.
            TGStagesTable.Stage stage = TGStagesTable.Instance.GetStage(data.raidType);
            UID = data.senderUid;

            HeroImg.mainTexture = TGUtil.GetCharacterIconTexture(TGCharsTable.Instance.GetCharacter(data.senderChar));
            InviteMsg.text = data.senderNick + Localization.Get("UIMsgRaidGetInviting");
            StageName.text = stage.NameSID;

            // EventDelegate.Set replaces the previous handler, so a reused row acts only on its
            // current invite.
            EventDelegate.Set(CooperBtn.onClick, delegate ()
            {
				// No raid can be joined while a battle exists; an OK-only message is shown
				// instead.
				if(TGBattle.Instance)
				{
					TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get("UIWndRaidNotBattle"), TGUIMsg.MsgType.OK);
					return;
				}

                TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty
                        , string.Format(Localization.Get("UIMsgRaidInviteConfirm"), data.senderNick, Localization.Get(stage.NameSID))
                        , TGUIMsg.MsgType.YES_NO
                        , delegate ()
                {
                        // Only the first confirmed invite after Show is acted on; later confirms
                        // do nothing until ReqRaidRoomIndex is reset.
                        if (TGUIWndChat.Instance.ReqRaidRoomIndex == -1)
                        {
                            if (stage.APoint > 0)
                            {
                                int Pt = stage.APoint;
                                // A matching timed event halves the cost, rounded up: an AP cost
                                // of 5 becomes CeilToInt(2.5) = 3. If the AP check fails the join
                                // stops before any request is sent; stages with no AP cost use BP
                                // the same way.
                                if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Raid, TGEnums.TimeEventType.AP))
                                    Pt = Mathf.CeilToInt(Pt * 0.5f);
                                if (!TGUtil.APBaseMaxCheckOnPopup(Pt))
                                    return;
                            }
                            else
                            {
                                int Pt = stage.BPoint;
                                if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Raid, TGEnums.TimeEventType.BP))
                                    Pt = Mathf.CeilToInt(Pt * 0.5f);
                                if (!TGUtil.BPBaseMaxCheckOnPopup(Pt))
                                    return;
                            }
                            // The room index is stored before the request so further accepts are
                            // blocked while it is pending.
                            TGUIWndChat.Instance.ReqRaidRoomIndex = data.roomIndex;
                            TGRaidManager.Instance.SetRaidStage(TGRaidManager.Instance.DungeonID, data.raidType);
                            TGRaidManager.Instance.ReqRaidRoomInfo(data.roomIndex, data.raidType, false, true);
                        }

                } 
                );
            }
            );
        }

        void Update()
        {
            // Shows the time left before expiry, receive time plus three minutes minus now,
            // matching the limit UpdateRoutine uses; once the invite is removed the text stays as
            // last set.
            if (gameObject != null && isActiveAndEnabled == true && TGUIWndChat.Instance.SlotListRecvTime.ContainsKey(UID))
            {
                SubInfo.text = TGUtil.GetProcessedTimeEX(TGUIWndChat.Instance.SlotListRecvTime[UID].AddMinutes(3) - TGUtil.CurTime());
            }
        }
    }
    #endregion

    #endregion

    public override void Clear()
    {
    }
    /// <summary>
    /// Posts text to the log as a Warning entry under the "System" name.
    /// </summary>
    public void AddSystemMessage(string message)
    {
        ChatList.Add(TGMasterInfos.Instance.UserUID, "System", message, TGEnums.ChatType.Warning, ChatRoot.activeSelf);
    }
}
