/*
 * Drives the raid lobby window. Awake binds the slot widgets once, and Refresh then redraws them
 * from the raid manager's shared room data (RaidRoomUsers and CorpsDatas, both indexed by slot).
 * Show and Restore run Refresh with the full check, and the party-change handlers run it without.
 * A slot counts as occupied when it holds a nonzero user UID or mercenary index, and that test
 * gates the start button, the bot-call countdown and the team info panels. Party switching is a
 * request/response pair: SetCurrentParty sends the packet and holds TmpPartyIndex until
 * OnResChangeParty clears it. Starting runs a timed countdown coroutine whose last tick has the
 * host send the start request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TGADV;



public class TGWndRaidRoom : TGWndBase
{
    #region public member variables
    /// <summary>
    /// Per-slot view state: the widgets found under one grpSlot child plus the occupant IDs. Both
    /// IDs at 0 mark the slot empty, and when a mercenary fills the slot UserUID is kept at 0.
    /// </summary>
    public class RaidUser
    {
        public long UserUID = 0;
        public int MercenaryIndex = 0;
        public GameObject GrpHeroInfo;
        public TGUICharIllust SprHero;
        public UILabel LabelLevel;
        public UILabel LabelName;
        public UISprite JobIcon;
        public UISprite HeroRank;
        public GameObject ChatBox;
        public UILabel ChatLabel;
        public UISprite Attr;
        public UISprite FormationMark;
        public UILabel UserLevel;
        public UILabel UserUpgrade;
        public GameObject GrpTeamInfo;
    }
    /// <summary>
    /// Set just before the exit confirmation opens: true when the prompt came from OnHome, false
    /// when it came from OnBack or the exit button.
    /// </summary>
    [System.NonSerialized, HideInInspector] public bool IsNeedToGoHome = false;
    [System.NonSerialized, HideInInspector] public TGRaidUIChat RaidUIChat;

    /// <summary>
    /// One entry per room slot, RaidRoomUserFixed in all, added in slot order in Awake so index i
    /// lines up with RaidRoomUsers[i] and CorpsDatas[i].
    /// </summary>
    public List<RaidUser> RaidUsers = new List<RaidUser>();

    #endregion
    #region private member variables
    /// <summary>
    /// Party index of the change request in flight, or -1 when none is pending.
    /// </summary>
    private int TmpPartyIndex = -1;
    private GameObject Root;
    private UIButton StartButton;
    private UIButton ExitButton;
    private UIButton InviteButton;
    private UIButton ChangeInfoButton;
    private UILabel RoomNum;
    private UISprite Icon_Lock;
    private GameObject ME;
    /// <summary>
    /// Copy of the master's current raid party, taken in Refresh and used to mark the active
    /// formation button.
    /// </summary>
    private int PartyNum;
    /// <summary>
    /// Seconds the host waits before the bot button can enable; BotBtnCountRoutine takes one off
    /// per second.
    /// </summary>
    private const int BotBtnCountInit = 60;
    /// <summary>
    /// Static and created once by OnBotCallBtn, so every instance shows the bot confirmation with
    /// the same callback.
    /// </summary>
    private static TGUIMsg.OkDelegate HandleOnBotCallBtnDelegate;

    /// <summary>
    /// Filled in Awake from the children of the formation group, child i becoming the button for
    /// party i.
    /// </summary>
    private UIButton[] BtnMultiFormation = new UIButton[TGGlobal.MaxParty];

    public GameObject CountDown;
    private UIButton btnBotCall;
    private UILabel lblBotBtnCountDown;
    private int BotBtnCount;
    private bool isFullUserRoom;
    private bool IsTeamInfoMode;
    #endregion

    #region UNITY_CALLBACK
    void Awake()
    {
        // Publishes this window through the weak static so Instance can reach it without keeping
        // it alive.
        s_Instance.Target = this;
        RaidUIChat = GetComponent<TGRaidUIChat>();
        // Each room window starts with an empty invite list in the raid manager.
        TGRaidManager.Instance.InvitedUserList.Clear();
        Root = TGUtil.GetChild(this.transform, "root");
        Root.SetActive(false);
        StartButton = TGUtil.GetChild(this.transform, "btn_Startraid").GetComponent<UIButton>();
        StartButton.onClick.Add(new EventDelegate(this, "OnReqStartRaid"));
        ExitButton = TGUtil.GetChild(this.transform, "btn_Exit").GetComponent<UIButton>();
        ExitButton.onClick.Add(new EventDelegate(this, "OnExitRaidRoom"));
        InviteButton = TGUtil.GetChild(this.transform, "btn_invite").GetComponent<UIButton>();
        InviteButton.onClick.Add(new EventDelegate(this, "OnFriendInvite"));
        ChangeInfoButton = TGUtil.GetChild(this.transform, "btn_ChangeInfo").GetComponent<UIButton>();
        // Flips between the hero view and the team info view; Show and Restore reset the same flag
        // to false.
        EventDelegate.Set(ChangeInfoButton.onClick, () => { IsTeamInfoMode = !IsTeamInfoMode; OnChageInfo(IsTeamInfoMode); });

        CountDown = TGUtil.GetChild(this.transform, "CountDown");
        RoomNum = TGUtil.GetChild(this.transform, "lbl_raidroom_num").GetComponent<UILabel>();
        Icon_Lock = TGUtil.GetChild(this.transform, "Icon_Lock").GetComponent<UISprite>();
        ME = TGUtil.GetChild(this.transform, "spr_ME");
        btnBotCall = TGUtil.GetChild(this.transform, "btn_Bot").GetComponent<UIButton>();
        EventDelegate.Set(btnBotCall.onClick, () => { OnBotCallBtn(); });
        lblBotBtnCountDown = TGUtil.GetChild(this.transform, "lbl_Count").GetComponent<UILabel>();

        // Binds each slot by child name grpSlot0, grpSlot1 and so on; the chat box and team info
        // panel start hidden.
        for (int i = 0; i < TGRaidManager.RaidRoomUserFixed; i++)
        {
            RaidUsers.Add(new RaidUser());
            GameObject goSlot = TGUtil.GetChild(this.transform, "grpSlot" + i);
            RaidUsers[i].GrpHeroInfo = TGUtil.GetChild(goSlot.transform, "Hero");
            RaidUsers[i].ChatBox = TGUtil.GetChild(goSlot.transform, "Chat_TextBox");
            RaidUsers[i].ChatBox.SetActive(false);
            RaidUsers[i].ChatLabel = TGUtil.GetChild(goSlot.transform, "lbl_chattext").GetComponent<UILabel>();
            RaidUsers[i].SprHero = TGUtil.GetChild(RaidUsers[i].GrpHeroInfo.transform, "spr_HeroImage").GetComponent<TGUICharIllust>();
            RaidUsers[i].JobIcon = TGUtil.GetChild(RaidUsers[i].GrpHeroInfo.transform, "spr_IconJob").GetComponent<UISprite>();
            RaidUsers[i].Attr = TGUtil.GetChild(RaidUsers[i].GrpHeroInfo.transform, "spr_Attri").GetComponent<UISprite>();
            RaidUsers[i].FormationMark = TGUtil.GetChild(RaidUsers[i].GrpHeroInfo.transform, "spr_formation").GetComponent<UISprite>();
            RaidUsers[i].HeroRank = TGUtil.GetChild(RaidUsers[i].GrpHeroInfo.transform, "spr_Rank").GetComponent<UISprite>();
            RaidUsers[i].LabelLevel = TGUtil.GetChild(RaidUsers[i].GrpHeroInfo.transform, "lbl_lv").GetComponent<UILabel>();
            RaidUsers[i].LabelName = TGUtil.GetChild(RaidUsers[i].GrpHeroInfo.transform, "lbl_name").GetComponent<UILabel>();
            RaidUsers[i].UserLevel = TGUtil.GetChild(RaidUsers[i].GrpHeroInfo.transform, "lbl_Rank").GetComponent<UILabel>();
            RaidUsers[i].UserUpgrade = TGUtil.GetChild(RaidUsers[i].GrpHeroInfo.transform, "grp_HeroImage", "lbl_Upgrade").GetComponent<UILabel>();
            RaidUsers[i].GrpTeamInfo = TGUtil.GetChild(RaidUsers[i].GrpHeroInfo.transform, "grp_user_Info");
            RaidUsers[i].GrpTeamInfo.SetActive(false);
        }

        GameObject GrpFormation = TGUtil.GetChild(this.transform, "formation");
        for (int i = 0; i < TGGlobal.MaxParty; i++)
        {
            // Copies the loop counter so each lambda keeps its own party index; capturing i
            // directly would hand every button the final value MaxParty.
            int index = i;
            BtnMultiFormation[i] = GrpFormation.transform.GetChild(i).GetComponent<UIButton>();
            EventDelegate.Set(BtnMultiFormation[i].onClick, () => SetCurrentParty(index));
        }
    }

    #endregion

    #region static accessor

    /// <summary>
    /// Holds the window weakly, so Instance returns null before Awake has run or after the object
    /// is collected.
    /// </summary>
    private static System.WeakReference s_Instance = new System.WeakReference(null);
    public static TGWndRaidRoom Instance { get { return ((TGWndRaidRoom)s_Instance.Target); } }

    #endregion
    /// <summary>
    /// If BotBtnCountRoutine is still looping it continues from the new value; if it has already
    /// finished, only a later Refresh(true) starts the count again.
    /// </summary>
    public void BotBtnCountReset()
    {
        BotBtnCount = BotBtnCountInit;
    }

    /// <summary>
    /// Counts slots that hold a user or a mercenary, looking only at indexes present in both lists,
    /// and tests for an exact match. With 4 slots and 3 occupied, a CompareCnt of 4 gives false and
    /// 3 gives true.
    /// </summary>
    private bool isCheckFullUserRoom(int CompareCnt)
    {
        int nUser = 0;
        for (int i = 0; i < RaidUsers.Count; ++i)
        {
            if (i < TGRaidManager.Instance.RaidRoomUsers.Count)
            {
                if (TGRaidManager.Instance.RaidRoomUsers[i].userUid > 0 || TGRaidManager.Instance.RaidRoomUsers[i].mercenaryIndex > 0)
                    ++nUser;
            }
        }
        return nUser == CompareCnt;
    }

    /// <summary>
    /// Matches only when the room is exactly one short of full, as after a member leaves a full
    /// room, and the bot wait then starts over.
    /// </summary>
    public void LeaveUserBotBtnReset()
    {
        if(isCheckFullUserRoom(RaidUsers.Count -1))
            BotBtnCountReset();
    }
	/// <summary>
	/// Full open. Unlike Restore it also resets the bot countdown, and Refresh(true) redraws the
	/// title and, for a host, restarts the bot routine.
	/// </summary>
	public void Show(GameObject InPrevWindow)
	{
		base.Show();
		
		Root.SetActive(true);
		CountDown.SetActive(false);
        IsTeamInfoMode = false;
        RaidUIChat.InitBalloon();
        BotBtnCountReset();
        TGRaidManager.Instance.MasterLeaveRoom = -1;
		Refresh(true);
	}
	
	public override void Hide()
	{
		base.Hide();
		Root.SetActive(false);
        // Drops the raid sub bar that RefreshTItle sets.
        TGUITopBar.Instance.UpdateSubBarResources(false);
    }
	
	/// <summary>
	/// Same reset as Show, except the bot countdown keeps its current value.
	/// </summary>
	public override void Restore()
	{
		base.Restore();
		Root.SetActive(true);
		CountDown.SetActive(false);
        IsTeamInfoMode = false;
        RaidUIChat.InitBalloon();
        TGRaidManager.Instance.MasterLeaveRoom = -1;
        Refresh(true);
	}
	
	/// <summary>
	/// Back only prompts while in the room; in any other raid state it does nothing.
	/// </summary>
	public override void OnBack()
	{
		if( TGRaidManager.Instance.RaidState == TGRaidManager.RaidStateEnum.IN_RAID_ROOM)
		{
			IsNeedToGoHome = false;
			TGWndOpenHelper.Instance.ShowConfirmWnd(
                string.Empty,
				"UIMsgCheckExitRaidRoom",
				TGUIMsg.MsgType.OK_CANCEL,
                new TGUIMsg.OkDelegate(OnReqExitRaidRoom));
		}
	}
	
	public override void OnHome()
	{
		if( TGRaidManager.Instance.RaidState == TGRaidManager.RaidStateEnum.IN_RAID_ROOM)
		{
            IsNeedToGoHome = true;
			TGWndOpenHelper.Instance.ShowConfirmWnd(
				string.Empty,
				"UIMsgCheckExitRaidRoom",
				TGUIMsg.MsgType.OK_CANCEL,
				new TGUIMsg.OkDelegate(OnReqExitRaidRoom));
		}
	}
	
	/// <summary>
	/// Stops the bot countdown before parties are saved and the base clear runs, so the routine
	/// makes no further ticks on this window.
	/// </summary>
	public override void Clear()
	{
        base.StopCoroutine("BotBtnCountRoutine");
		TGGlobal.SaveParty();
		base.Clear();
	}

    #region StartRaid UI
    /// <summary>
    /// Closes the chat picker and token group, and force-hides an open exit confirmation so it
    /// cannot be answered once the countdown runs.
    /// </summary>
    public void StartRaidReadyUI()
    {
        RaidUIChat.ChatSelectWnd.SetActive(false);
        TGUITopBar.Instance.ShowGrpToken(false);

        if (TGUIMsg.Instance && TGUIMsg.Instance.IsShow() && TGUIMsg.Instance.CurrentInText == Localization.Get("UIMsgCheckExitRaidRoom"))
        {
            TGUIMsg.Instance.ForceHide();
        }
        // Stopping first means a second call restarts the countdown instead of running two at
        // once.
        StopCoroutine("RaidReadyUI");
		StartCoroutine("RaidReadyUI");
    }

    /// <summary>
    /// Each tick shows the number, fades it over 0.8 s, then waits 0.2 s more, about one second per
    /// tick. With RaidCountDownSec at 3 the label shows 3, 2, 1, the count sound plays on 3 and 2,
    /// and the start sound plays on 1.
    /// </summary>
    IEnumerator RaidReadyUI()
    {
        int Cnt = TGRaidManager.RaidCountDownSec;

        CountDown.SetActive(true);

        for (int i = Cnt; i > 0; --i)
        {
            if (i > 1)
            {
                TGSoundManager.Instance.PlaySound(TGGlobal.SERaidStartCount, true);
            }
            else
            {
                TGSoundManager.Instance.PlaySound(TGGlobal.SERaidStart, true);
            }
            UILabel lblText = CountDown.GetComponentInChildren<UILabel>();
            lblText.text = i.ToString();
            lblText.alpha = 1f;
            TweenAlpha.Begin(lblText.gameObject, 0.8f, 0);
            yield return TGUtil.GetWaitForSeconds(0.8f);

            // A ready error flagged by the raid manager during the fade aborts the countdown and
            // is consumed here, so the next countdown starts clean.
            if( TGRaidManager.Instance.IsReadyError)
            {
                TGRaidManager.Instance.IsReadyError = false;
                CountDown.SetActive(false);
                yield break;
            }

            // Only the host sends the start, and only after the final 1 has faded; an error
            // flagged before that point has already ended the loop.
            if (TGRaidManager.Instance.IsRaidRoomHost && i == 1)
                TGRaidManager.Instance.ReqRaidStart();
            yield return TGUtil.GetWaitForSeconds(0.2f);
        }

        CountDown.SetActive(false);
    }

    /// <summary>
    /// The label uses two digits, so 5 shows as 05. The loop stops when the count reaches 0 or the
    /// room fills, and a full room leaves the count where it was.
    /// </summary>
    IEnumerator BotBtnCountRoutine()
    {
        lblBotBtnCountDown.text = BotBtnCount.ToString("00");
        while( BotBtnCount > 0 && !isCheckFullUserRoom(RaidUsers.Count))
        {
            btnBotCall.isEnabled = false;
            yield return TGUtil.GetWaitForSeconds(1f);
            --BotBtnCount;
            lblBotBtnCountDown.text = BotBtnCount.ToString("00");
        }
        // Checks that the window is still active after the waits before touching the bot button
        // and title.
        if (this.gameObject != null && this.isActiveAndEnabled)
        {
            BotBtnEnableRefresh();
            RefreshTItle();
        }
    }

    /// <summary>
    /// Enables the bot button only after the wait has run out and some slot from index 1 on is
    /// empty. Slot 0 is not checked, since RefreshTItle and Refresh treat its occupant as the host.
    /// </summary>
    private void BotBtnEnableRefresh()
    {
        bool isActive = false;
        if (BotBtnCount <= 0)
        {
            for (int i = 1; i < RaidUsers.Count; ++i)
            {
                if (RaidUsers[i].UserUID == 0 && RaidUsers[i].MercenaryIndex == 0)
                {
                    isActive = true;
                    break;
                }

            }
        }
        btnBotCall.isEnabled = isActive;
    }

    /// <summary>
    /// Taps before the countdown ends do nothing; after it ends, a confirmation is shown before
    /// ReqAddMercenary runs.
    /// </summary>
    private void OnBotCallBtn()
    {
        if (BotBtnCount <= 0)
        {
            if (HandleOnBotCallBtnDelegate == null)
                HandleOnBotCallBtnDelegate = new TGUIMsg.OkDelegate(() => { TGRaidManager.Instance.ReqAddMercenary(); });
            TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get("UIMsgBotEnter"), TGUIMsg.MsgType.OK_CANCEL, HandleOnBotCallBtnDelegate);
        }
    }
	
	/// <summary>
	/// Re-checks the state because it may have changed while the confirmation was open.
	/// </summary>
	private void OnReqExitRaidRoom()
	{
        if (TGRaidManager.Instance.RaidState != TGRaidManager.RaidStateEnum.IN_RAID_ROOM)
        {
            return;
        }
        TGRaidManager.Instance.ReqLeaveRaidRoom(true);
    }
    #endregion

    /// <summary>
    /// Acts only when the top bar's current window is this one and the room list is not empty. The
    /// host is decided by comparing slot 0's UID with this player's.
    /// </summary>
    private void RefreshTItle()
    {
        if (TGUITopBar.Instance != null && TGUITopBar.Instance.GetCurWindow() is TGWndRaidRoom)
        {
            if (TGRaidManager.Instance.RaidRoomUsers == null || TGRaidManager.Instance.RaidRoomUsers.Count == 0)
                return;
            bool IsRaidRoomHost = TGRaidManager.Instance.RaidRoomUsers[0].userUid == TGMasterInfos.Instance.UserUID;
            // A host in a public room with BotBtnCount at 0 gets
            // UIMsgBotinfo$UITEXTinfo_3$UITEXTinfo_4. A host in any other case gets
            // UITEXTinfo_3$UITEXTinfo_4, and a non-host always gets UITEXTinfo_4.
            var SubMode = ((BotBtnCount <= 0) && !TGRaidManager.Instance.IsPrivateRoom) ? IsRaidRoomHost ? "UIMsgBotinfo$UITEXTinfo_3$UITEXTinfo_4" : "UITEXTinfo_4" : IsRaidRoomHost ? "UITEXTinfo_3$UITEXTinfo_4" : "UITEXTinfo_4";
            TGUITopBar.Instance.UpdateSubBarResources(true, TGStagesTable.Instance.GetStage(TGRaidManager.Instance.StageID).NameSID, SubMode, string.Empty, TGUITopBar.SubType.Type4);
        }
    }

    public void Refresh(bool isCheck = false)
    {
        // Needs RaidRoomUsers to hold at least slot 0. This local host flag also requires a public
        // room, so it governs only the bot button; the start and invite buttons use the manager's
        // IsRaidRoomHost.
        bool IsRaidRoomHost = TGRaidManager.Instance.RaidRoomUsers[0].userUid == TGMasterInfos.Instance.UserUID && !TGRaidManager.Instance.IsPrivateRoom;

        if (isCheck)
        {
            RefreshTItle();
        }
		TGStagesTable.Stage RaidStage = TGStagesTable.Instance.GetStage(TGRaidManager.Instance.StageID);

        // Stays -1 unless a member with both BossAdj and Value above 0 is found.
        int BossTokenID = -1;
        for (int BattleID = 0; BattleID < RaidStage.Battles.Battles.Count; ++BattleID)
        {
            for (int PartyIDX = 0; PartyIDX < RaidStage.Battles.Battles[BattleID].AIParty.Rows.Count; ++PartyIDX)
            {
                for(int MemberIndex=0; MemberIndex<RaidStage.Battles.Battles[BattleID].AIParty.Rows[PartyIDX].Cols.Count; ++MemberIndex)
                { 
                    if(RaidStage.Battles.Battles[BattleID].AIParty.Rows[PartyIDX].Cols[MemberIndex].BossAdj > 0 &&
                        RaidStage.Battles.Battles[BattleID].AIParty.Rows[PartyIDX].Cols[MemberIndex].Value > 0)
                    {
                        BossTokenID = RaidStage.Battles.Battles[BattleID].AIParty.Rows[PartyIDX].Cols[MemberIndex].Value;
                        // The break leaves only the member loop, so later rows and battles keep
                        // scanning and overwrite the value. The result is the first boss member of
                        // the last row that has one.
                        break;
                    }
                }
            }
        }

        TGCharsTable.Character BossCharData = TGCharsTable.Instance.GetCharacter(BossTokenID);
        // The token attribute is updated only when the lookup returned a character.
        if (BossCharData != null)
        {
            TGUITopBar.Instance.SetTokenValue(BossCharData.Stats.ATTR);
        }

        RoomNum.text = TGRaidManager.Instance.CurRoomIndex.ToString();
        Icon_Lock.enabled = TGRaidManager.Instance.IsPrivateRoom;
        PartyNum = TGMasterInfos.Instance.CurrentRaidParty;

        // Stays true only if every slot is occupied; any empty slot clears it and keeps start
        // disabled.
        bool bFlag = true;
        for (int i = 0; i < TGRaidManager.RaidRoomUserFixed; i++)
        {
            // Slots past the end of RaidRoomUsers count as empty, just like zeroed ones. Their
            // illust, hero group and chat balloon are cleared, and the balloon's TweenScale is
            // destroyed.
            if (TGRaidManager.Instance.RaidRoomUsers.Count <= i ||
                    (TGRaidManager.Instance.RaidRoomUsers[i].userUid == 0 && TGRaidManager.Instance.RaidRoomUsers[i].mercenaryIndex == 0))
            {
                TGUtil.SetIllustImage(RaidUsers[i].SprHero, null, Facial.Normal, TGLoader.AssetType.VOLITILE,true);
                RaidUsers[i].GrpHeroInfo.SetActive(false);
                Destroy(RaidUIChat.BalloonObj[i].GetComponent<TweenScale>());
                RaidUIChat.BalloonObj[i].SetActive(false);
                RaidUsers[i].UserUID = 0;
                RaidUsers[i].MercenaryIndex = 0;
                bFlag = false;
                continue;
            }

            // A nonzero mercenary index wins over the UID, and the other ID is zeroed so later
            // checks see only one kind of occupant.
            if (TGRaidManager.Instance.RaidRoomUsers[i].mercenaryIndex != 0)
            {
                RaidUsers[i].MercenaryIndex = TGRaidManager.Instance.RaidRoomUsers[i].mercenaryIndex;
                RaidUsers[i].UserUID = 0;
            }
            else
            {
                RaidUsers[i].UserUID = TGRaidManager.Instance.RaidRoomUsers[i].userUid;
                RaidUsers[i].MercenaryIndex = 0;
            }
            RaidUsers[i].GrpHeroInfo.SetActive(true);
            // The leader comes from the slot's corps data via its LeaderCharacter index; a
            // character missing from the table falls back to KailCharacterIndex.
            int charTableIndex = TGRaidManager.Instance.CorpsDatas[i].heros[TGRaidManager.Instance.CorpsDatas[i].LeaderCharacter].characterindex;
            TGCharsTable.Character charTableData = TGCharsTable.Instance.GetCharacter(charTableIndex);
            if (charTableData == null)
            {
                charTableIndex = TGGlobal.KailCharacterIndex;
                charTableData = TGCharsTable.Instance.GetCharacter(charTableIndex);
            }
            TGCharprefabsTable.CharPrefab _charPrefabData_Sum = TGCharprefabsTable.Instance.GetCharPrefab(charTableData.CharPrefab);
            TGUtil.SetIllustImage(RaidUsers[i].SprHero, _charPrefabData_Sum, Facial.Normal, TGLoader.AssetType.VOLITILE,true);

            if (RaidUsers[i].MercenaryIndex > 0)
            {
                // Writes into the shared room data, so later reads of this slot's userName see the
                // new value too.
                TGRaidManager.Instance.RaidRoomUsers[i].userName = "UIBot";
            }
            RaidUsers[i].LabelName.text = TGRaidManager.Instance.RaidRoomUsers[i].userName;
            RaidUsers[i].LabelLevel.text = TGUtil.GetCharLevelString(charTableData,
                    TGRaidManager.Instance.CorpsDatas[i].heros[TGRaidManager.Instance.CorpsDatas[i].LeaderCharacter].exp);
            RaidUsers[i].UserLevel.text = Localization.Get("UIRankLevel")
                + TGMasterInfos.Instance.GetLevelFromExp(TGRaidManager.Instance.RaidRoomUsers[i].masterExp);
            RaidUsers[i].LabelName.gameObject.SetActive(true);
            RaidUsers[i].LabelLevel.gameObject.SetActive(true);

            // Master level is shown only for real users, never for bot slots.
            RaidUsers[i].UserLevel.gameObject.SetActive(RaidUsers[i].MercenaryIndex == 0);
            RaidUsers[i].JobIcon.spriteName = TGUtil.GetJobIcon(charTableData.Job);
            RaidUsers[i].HeroRank.spriteName = TGUtil.GetRankIcon(charTableData.Rarity);
            RaidUsers[i].Attr.spriteName = TGUtil.GetAttrIcon(charTableData.Stats.ATTR);
            RaidUsers[i].FormationMark.spriteName = TGUtil.GetFormationMark(TGRaidManager.Instance.CorpsDatas[i].formation.formation);

            // Moves the ME marker to the slot whose UID is this player's; bot slots hold UID 0.
            if (RaidUsers[i].UserUID == TGMasterInfos.Instance.UserUID)
                ME.transform.localPosition = RaidUsers[i].GrpHeroInfo.transform.parent.transform.localPosition;
            // The upgrade label reads +2 for upgrade 2 and is empty for 0.
            int nUpgrade = TGRaidManager.Instance.CorpsDatas[i].heros[TGRaidManager.Instance.CorpsDatas[i].LeaderCharacter].upgrade;
            if (nUpgrade == 0)
            {
                RaidUsers[i].UserUpgrade.text = string.Empty;
            }
            else
            {
                RaidUsers[i].UserUpgrade.text = "+" + nUpgrade;
            }
        }

        // Start and invite follow the manager's host flag. Start is enabled only when every slot
        // is full and RaidRoomSlotIdx is 0.
        StartButton.gameObject.SetActive(TGRaidManager.Instance.IsRaidRoomHost);
		InviteButton.isEnabled = TGRaidManager.Instance.IsRaidRoomHost;
		if (bFlag)
        {
            if (TGRaidManager.Instance.RaidRoomSlotIdx == 0)
            {
                StartButton.isEnabled = true;
            }
            else
            {
                StartButton.isEnabled = false;
            }
        }
        else
        {

            StartButton.isEnabled = false;
        }
        // A full refresh shows the bot button to a public-room host and restarts its routine. A
        // partial refresh only re-evaluates whether the button is enabled and leaves the countdown
        // alone.
        if(isCheck)
        {
            btnBotCall.gameObject.SetActive(IsRaidRoomHost);
            if (IsRaidRoomHost)
            {
                StopCoroutine("BotBtnCountRoutine");
                StartCoroutine("BotBtnCountRoutine");
            }
            else
            {
                StopCoroutine("BotBtnCountRoutine");
            }
        }
        else
        {
            if(IsRaidRoomHost)
            {
                BotBtnEnableRefresh();
            }
        }

        // Once the room is full, an open bot confirmation is closed because no slot remains for a
        // bot.
        if ( IsRaidRoomHost && isCheckFullUserRoom(RaidUsers.Count) && TGUIMsg.Instance && TGUIMsg.Instance.IsShow() && TGUIMsg.Instance.CurrentInText == Localization.Get("UIMsgBotEnter"))
        {
            TGUIMsg.Instance.ForceHide();
        }

        // Re-applies the current view so open team info panels reflect the new slot data.
        OnChageInfo(IsTeamInfoMode);

        // The current party's button is disabled with the on sprite. Parties failing
        // PartyCheckOnPopup are disabled, and the rest stay tappable. The sprite suffix is
        // 1-based, so party 0 uses _1.
        for (int i = 0; i < TGGlobal.MaxParty; i++)
        {
            if (PartyNum == i)
            {
                BtnMultiFormation[i].normalSprite = "UI_bnt_Character_formation_on_" + (i + 1);
                BtnMultiFormation[i].isEnabled = false;
            }
            else if (!TGUtil.PartyCheckOnPopup(true, i))
            {
                BtnMultiFormation[i].normalSprite = "UI_bnt_Character_formation_disabled_" + (i + 1);
                BtnMultiFormation[i].isEnabled = false;
            }
            else
            {
                BtnMultiFormation[i].normalSprite = "UI_bnt_Character_formation_off_" + (i + 1);
                BtnMultiFormation[i].isEnabled = true;
            }
        }
    }

    private void SetCurrentParty(int index)
    {
        // TmpPartyIndex acts as an in-flight guard. Further party taps are ignored until
        // OnResChangeParty resets it to -1 when the response arrives.
        if (TmpPartyIndex != -1)
            return;
        TmpPartyIndex = index;

        // Takes the chosen party's leader hero and sends its character ID with the server-form
        // party in packet 3200.
        long UID = TGMasterInfos.Instance.GetPartyInfo(index).PartyMembers[TGMasterInfos.Instance.GetPartyInfo(index).Leader];
        int CharID = TGHeroes.Instance.GetHero(UID).CharacterInfo.CharacterID;

        TGTCPRelay.Instance.SendPacket(3200,
            new TGPacketC2LReqChangeParty(CharID, TGRaidManager.Instance.GetServerPartyInfo(TGMasterInfos.Instance.GetPartyInfo(index))));
    }

    /// <summary>
    /// On success, updates this player's own slot from the requested party. Either way
    /// TmpPartyIndex returns to -1 so new taps are accepted.
    /// </summary>
    public void OnResChangeParty(TGPacketL2CResChangeParty data)
    {
		if( data.ret )
		{
            // Writes the new party into this user's own slot, scanning only the slots present in
            // RaidRoomUsers.
            for (int i = 0; i < TGRaidManager.RaidRoomUserFixed && i < TGRaidManager.Instance.RaidRoomUsers.Count; i++)
            {
                if (TGRaidManager.Instance.RaidRoomUsers[i].userUid == TGMasterInfos.Instance.UserUID)
                {
                    // Rebuilds from TmpPartyIndex, which still holds the requested index at this
                    // point.
                    long UID = TGMasterInfos.Instance.GetPartyInfo(TmpPartyIndex).PartyMembers[TGMasterInfos.Instance.GetPartyInfo(TmpPartyIndex).Leader];
                    int CharID = TGHeroes.Instance.GetHero(UID).CharacterInfo.CharacterID;
                    TGRaidManager.Instance.RaidRoomUsers[i].defaultCharacter = CharID;
                    TGRaidManager.Instance.RaidRoomUsers[i].heroExp = TGHeroes.Instance.GetHero(UID).CharacterInfo.Exp;
                    TGRaidManager.Instance.CorpsDatas[i] = TGRaidManager.Instance.GetServerPartyInfo(TGMasterInfos.Instance.GetPartyInfo(TmpPartyIndex));
                    
                    int nUpgrade = TGRaidManager.Instance.CorpsDatas[i].heros[TGRaidManager.Instance.CorpsDatas[i].LeaderCharacter].upgrade;

                    if (nUpgrade == 0)
                    {
                        RaidUsers[i].UserUpgrade.text = string.Empty;
                    }
                    else
                    {
                        RaidUsers[i].UserUpgrade.text = "+" + nUpgrade;
                    }
                }
            }
            // Stored before Refresh so the formation buttons mark the new party.
            TGMasterInfos.Instance.CurrentRaidParty = TmpPartyIndex;
            TmpPartyIndex = -1;

            Refresh();
		}
		else
		{
            TmpPartyIndex = -1;
		}
    }

    /// <summary>
    /// Applies another member's party change to the slot index given in the packet. heroExp comes
    /// from the hero whose character matches defaultCharacter; if several match the last wins, and
    /// if none match heroExp keeps its old value.
    /// </summary>
    public void OnNotiChangeParty(TGPacketL2CNotiChangeParty data)
    {
        TGRaidManager.Instance.RaidRoomUsers[data.slotIndex].defaultCharacter = data.defaultCharacter;
        TGRaidManager.Instance.CorpsDatas[data.slotIndex] = data.partyInfo;
        for (int i = 0; i < data.partyInfo.heros.Length; ++i )
        {
            if (data.partyInfo.heros[i].characterindex == data.defaultCharacter)
            {
                TGRaidManager.Instance.RaidRoomUsers[data.slotIndex].heroExp = data.partyInfo.heros[i].exp;
            }
        }

        Refresh();
    }

    /// <summary>
    /// Shows or hides team info for every slot, filling each panel when it is shown.
    /// </summary>
    private void OnChageInfo(bool SetActive)
    {
        for(int i = 0; i < TGRaidManager.RaidRoomUserFixed; ++i)
        {
            RaidUsers[i].GrpTeamInfo.SetActive(SetActive);
            if( SetActive )
            {
                SetTeamInfo(i);
            }
        }
    }

    /// <summary>
    /// Lists a slot's non-leader heroes in consecutive sub slots. nChild advances only when a hero
    /// is drawn, so gaps collapse: heroes [leader, empty, B, C] put B in grpSlotSub0 and C in
    /// grpSlotSub1. Heroes sharing the leader's character index, or missing from the table, take no
    /// sub slot, and nothing is drawn for an empty room slot.
    /// </summary>
    private void SetTeamInfo(int idx)
    {
        int nChild = 0;
        if( TGRaidManager.Instance.RaidRoomUsers.Count > idx &&
            (TGRaidManager.Instance.RaidRoomUsers[idx].userUid > 0 || TGRaidManager.Instance.RaidRoomUsers[idx].mercenaryIndex > 0 ) )
        {
            for( int i=0;i<TGGlobal.MaxSingleParty;++i)
            {
                if (TGRaidManager.RaidRoomUserFixed > i)
                    TGUtil.GetChild(RaidUsers[idx].GrpTeamInfo.transform, "grpSlotSub" + (i)).SetActive(false);
                GameObject go = TGUtil.GetChild(RaidUsers[idx].GrpTeamInfo.transform, "grpSlotSub" + nChild);
                
                if ( TGRaidManager.Instance.CorpsDatas[idx].heros.Length > i &&
                    TGRaidManager.Instance.CorpsDatas[idx].heros[i].characterindex > 0 &&
                    TGRaidManager.Instance.CorpsDatas[idx].heros[i].characterindex != TGRaidManager.Instance.CorpsDatas[idx].heros[TGRaidManager.Instance.CorpsDatas[idx].LeaderCharacter].characterindex)
                {
                    RalnoNor.HeroInfo heroInfo = TGRaidManager.Instance.CorpsDatas[idx].heros[i];
                    TGCharsTable.Character charTableData = TGCharsTable.Instance.GetCharacter(heroInfo.characterindex);
                    if ( charTableData == null)
                    {
                        continue;
                    }

                    TGUtil.GetChild(go.transform, "lbl_HeroDesc0").GetComponent<UILabel>().text
                        = TGUtil.GetCharLevelString(charTableData, heroInfo.exp);
                    TGUtil.GetChild(go.transform, "spr_star").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(charTableData.Rarity);
                    TGUtil.GetChild(go.transform, "sprIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCharacterIconTexture(charTableData);

                    if (heroInfo.upgrade == 0)
                    {
                        TGUtil.GetChild(go.transform, "lbl_Upgrade").GetComponent<UILabel>().text = string.Empty;
                    }
                    else
                    {
                        TGUtil.GetChild(go.transform, "lbl_Upgrade").GetComponent<UILabel>().text = "+" + heroInfo.upgrade; ;
                    }
                    go.SetActive(true);
                    ++nChild;
                }
            }
        }
    }

	/// <summary>
	/// Runs a screen transition, then hides this window and opens the raid invite window.
	/// </summary>
	private void OnFriendInvite(int InSlotIndex )
	{
		TGScreenTransition.Instance.StartTransition(() =>
		{
			Hide();
			TGWndOpenHelper.Instance.ShowRaidInvite();
		});
	}
	
	
	/// <summary>
	/// Ignores taps while a ready request is pending, so one tap sends one request.
	/// </summary>
	private void OnReqStartRaid()
	{
        if (TGRaidManager.Instance.RaidState == TGRaidManager.RaidStateEnum.TRY_REQ_READY_RAID)
            return;
        TGRaidManager.Instance.ReqRaidReady();
    }
	
	/// <summary>
	/// Prompts only while in the room, and clears IsNeedToGoHome just as OnBack does.
	/// </summary>
	private void OnExitRaidRoom()
	{
        if (TGRaidManager.Instance.RaidState != TGRaidManager.RaidStateEnum.IN_RAID_ROOM)
        {
            return;
        }
        IsNeedToGoHome = false;
        TGWndOpenHelper.Instance.ShowConfirmWnd(
            string.Empty,
            "UIMsgCheckExitRaidRoom",
            TGUIMsg.MsgType.OK_CANCEL,
            new TGUIMsg.OkDelegate(OnReqExitRaidRoom));
    }
}
