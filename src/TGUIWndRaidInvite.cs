/*
 * Lists friends who can be invited into the current raid room and offers a nickname search.
 * Refresh(true) rebuilds SlotList from the friend list, keeping only entries that pass the job and
 * attribute filters and have the Pair helper type, then sorts it by the saved friend sort type and
 * resets the list view; Refresh(false) only re-sorts and redraws the existing rows. A search
 * instead fills SlotList from the user manager's search results, sorted by user level. While the
 * window is enabled, a coroutine removes invites older than three minutes from the raid manager's
 * invited-user list, which each row's invite button reads to decide whether it is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGUIWndRaidInvite : TGWndBase, TGWeblGL.IWebGLInputHandler
{
    [HideInInspector] [NonSerialized] public GameObject Root;

    public TGListView m_ListView;
    GameObject DefaultPrefab;
    UILabel EmptyLabel;

    UILabel lblSortInfo;
    UIButton btnFriendList;
    UIButton btnSearch;
    GameObject FriendSearch;
    UILabel SearchTextField;
    UIButton SearchBtn;
    UIInput SearchInput;
    /// <summary>
    /// Shared by the list view callbacks; it holds either filtered friends or search results,
    /// depending on the last action.
    /// </summary>
    public List<TGUserData> SlotList = new List<TGUserData>();

    /// <summary>
    /// The last nickname sent to the server; repeating it reuses the stored results instead of
    /// sending another request.
    /// </summary>
    string SaveTxt = string.Empty;
    static WeakReference s_Instance = new WeakReference(null);

    /// <summary>
    /// Receives text typed in the WebGL page and writes it into the search input.
    /// </summary>
    public void SendInputHandler(string inputValue)
    {
        if (SearchInput != null)
        {
            SearchInput.value = inputValue;
        }
    }
    public string GetInputType
    {
        get
        {
            return "InviteRaid";
        }
    }
    public static TGUIWndRaidInvite Instance
    {
        get
        {
            return (TGUIWndRaidInvite)s_Instance.Target;
        }
    }

    void Awake()
    {
        s_Instance.Target = this;

        Root = TGUtil.GetChild(transform, "root");
        Root.SetActive(false);

        // The component is added to the prefab itself, so every row the list view creates carries
        // FriendPrefabClass; OnUpdateItem depends on this and does no null check.
        DefaultPrefab = m_ListView.m_pfItem;
        DefaultPrefab.AddComponent<FriendPrefabClass>();

        FriendSearch = TGUtil.GetChild(transform, "FriendSearch");

        SearchTextField = TGUtil.GetChild(FriendSearch.transform, "lblSearchInput").GetComponent<UILabel>();
        SearchInput = TGUtil.GetChild(FriendSearch.transform, "sprSearchInput").GetComponent<UIInput>();
        SearchBtn = TGUtil.GetChild(FriendSearch.transform, "Btn_Search").GetComponent<UIButton>();

        lblSortInfo = TGUtil.GetChild(transform, "Sort").GetComponentInChildren<UILabel>();

        btnFriendList = TGUtil.GetChild(transform, "btn_FriendList").GetComponent<UIButton>();
        btnSearch = TGUtil.GetChild(transform, "btn_Search").GetComponent<UIButton>();

        EmptyLabel = TGUtil.GetChild(transform, "EmptyLabel").GetComponent<UILabel>();
        EmptyLabel.gameObject.SetActive(false);

        EventDelegate.Set(btnFriendList.onClick, () =>
        {
            OnFriendList();
        });
        EventDelegate.Set(btnSearch.onClick, () =>
        {
            OnFriendSearchName();
        });

        EventDelegate.Set(SearchBtn.onClick, () =>
        {
            OnFindFriends(SearchTextField.text);
        });

        m_ListView.m_pfItem = DefaultPrefab;
        m_ListView.OnUpdateItem = OnUpdateItem;
        m_ListView.OnGetItemCount = OnGetItemCount;
    }

    /// <summary>
    /// Started and stopped by name, which is what allows StopCoroutine with the string to end it.
    /// </summary>
    void OnEnable()
    {
        StartCoroutine("UpdateRoutine");
    }
    void OnDisable()
    {
        StopCoroutine("UpdateRoutine");
    }

    /// <summary>
    /// Iterates over a copy because removing from the dictionary being enumerated would throw. At
    /// most one expired invite is removed per pass before the loop breaks, and one frame passes per
    /// entry checked before a one-second wait. An invite sent 181 seconds ago exceeds three
    /// minutes, is removed, and Refresh(false) redraws rows so that friend's button can enable
    /// again.
    /// </summary>
    IEnumerator UpdateRoutine()
    {
        while (true)
        {
            Dictionary<long, DateTime> tmpInviteList = new Dictionary<long, DateTime>(TGRaidManager.Instance.InvitedUserList);

            foreach (KeyValuePair<long, DateTime> inviteinfo in tmpInviteList)
            {
                if (TimeSpan.FromMinutes(3) < TGUtil.CurTime() - inviteinfo.Value)
                {
                    TGRaidManager.Instance.InvitedUserList.Remove(inviteinfo.Key);
                    // false keeps the current SlotList and only re-sorts and redraws the rows.
                    Refresh(false);
                    break;
                }
                yield return null;
            }
            yield return TGUtil.GetWaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Rebuilds SlotList from a copy of the friend dictionary and then updates the empty label.
    /// </summary>
    public void Initialize()
    {
        SlotList.Clear();

        Dictionary<long, TGUserData> AllFriend = null;
        AllFriend = new Dictionary<long, TGUserData>(TGUserManager.Instance.Friends);

        foreach (KeyValuePair<long, TGUserData> iter in AllFriend)
        {
            // A friend is kept only when both filter calls return false and the helper type is
            // Pair.
            if(!TGSortPopup.IsJobFilter(iter.Value.CharacterInfo.Table.Job, TGSortPopup.PopupType.TGWndFriend) &&
                !TGSortPopup.IsAttributeFilter(iter.Value.CharacterInfo.Attribute, TGSortPopup.PopupType.TGWndFriend) &&
                iter.Value.HelperType == TGEnums.TGHelperType.Pair)
            {
                SlotList.Add(iter.Value);
            }
        }       

        UpdateEmptyLabel();
    }

    /// <summary>
    /// Shows the empty label when no row qualifies and keeps whatever text it already has.
    /// </summary>
    void UpdateEmptyLabel()
    {
        EmptyLabel.gameObject.SetActive(SlotList.Count == 0);
    }

    /// <summary>
    /// Shows the search panel and hides the list and its arrows until results come back.
    /// </summary>
    void OnFriendSearchName()
    {
        FriendSearch.SetActive(true);
        m_ListView.m_scItemList.gameObject.SetActive(false);
        m_ListView.ArrowRootActive(false);
    }

    /// <summary>
    /// Sends a request when the text differs from the last one sent or the last one was empty;
    /// searching "abc" twice in a row replays the stored results the second time.
    /// </summary>
    public void OnFindFriends(string nicknameTxt)
    {
        if (!(SaveTxt.Equals(nicknameTxt)) || SaveTxt.Equals(string.Empty))
        {
            SaveTxt = nicknameTxt;
            TGUserManager.Instance.ReqOnFindFriends(nicknameTxt, new TGUserManager.FriendPacketCallback(OnCallbackOnFindFriends));
        }
        else
        {
            OnCallbackOnFindFriends(true);
        }
    }

    /// <summary>
    /// Restores the list, replaces SlotList with every entry in the search results, and sorts by
    /// user level with the ascending flag turned off, then puts the user's saved flag back.
    /// </summary>
    void OnCallbackOnFindFriends(bool Success)
    {        
        FriendSearch.SetActive(false);
        m_ListView.m_scItemList.gameObject.SetActive(true);

        SlotList.Clear();
        foreach (KeyValuePair<long, TGUserData> iter in TGUserManager.Instance.SearchList)
        {
            SlotList.Add(iter.Value);
        }
        bool A = TGSettings.Instance.FilterHeroSortisUpAsc;
        TGSettings.Instance.FilterHeroSortisUpAsc = false;
        lblSortInfo.text = TGSortPopup.UserDataSort(ref SlotList, TGSortPopup.SortBtnTotalType.UserLevel);
        TGSettings.Instance.FilterHeroSortisUpAsc = A;

        m_ListView.Reset();

        UpdateEmptyLabel("UIFriendSearchEmpty");
    }

    /// <summary>
    /// Returns from search to the friend list and rebuilds it in full.
    /// </summary>
    void OnFriendList()
    {
        FriendSearch.SetActive(false);
        m_ListView.m_scItemList.gameObject.SetActive(true);
        m_ListView.ArrowRootActive(true);
        Refresh(true);
    }

    /// <summary>
    /// Like the parameterless overload, but also sets the label text, here the search-empty
    /// message.
    /// </summary>
    void UpdateEmptyLabel(string Msg)
    {
        EmptyLabel.gameObject.SetActive(SlotList.Count == 0);
        EmptyLabel.text = Msg;
    }

    /// <summary>
    /// EnterWndFriend runs before base.Show and Refresh, so the settings it prepares are in place
    /// when the list is built and sorted.
    /// </summary>
    public override void Show()
    {        
        TGSettings.Instance.EnterWndFriend();

        base.Show();
        Root.SetActive(true);

        Refresh(true);
    }

    public void Refresh(bool isSort)
    {
        TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIRaidInvite"), Localization.Get("UIRaidInvite"), string.Empty, TGUITopBar.SubType.Type4);

        if (isSort)
        {
            Initialize();
        }

        lblSortInfo.text = TGSortPopup.UserDataSort(ref SlotList, TGSettings.Instance.FriendSortType);

        // Reset follows a rebuilt list; Refresh only redraws rows for an unchanged list.
        if (isSort)
            m_ListView.Reset();
        else
            m_ListView.Refresh();
    }

    /// <summary>
    /// Marks the raid room to go home and asks for confirmation; only OK leaves the room, while the
    /// flag is set either way.
    /// </summary>
    public override void OnHome()
    {
        TGWndRaidRoom.Instance.IsNeedToGoHome = true;
        TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgCheckExitRaidRoom", TGUIMsg.MsgType.OK_CANCEL, OnReqExitRaidRoom);
    }

    void OnReqExitRaidRoom()
    {
        TGRaidManager.Instance.ReqLeaveRaidRoom();
        base.OnHome();
    }

    /// <summary>
    /// Swaps each entry for the current record held in the friend or recommended-friend
    /// dictionaries, matched by UserUID; entries found in neither are shown as they are.
    /// </summary>
    public void OnUpdateItem(int index, GameObject go)
    {
        FriendPrefabClass friend = go.GetComponent<FriendPrefabClass>();

        if (TGUserManager.Instance.Friends.ContainsKey(SlotList[index].UserUID))
        {
            SlotList[index] = TGUserManager.Instance.Friends[SlotList[index].UserUID];
        }
        else if (TGUserManager.Instance.RecommendedFriends.ContainsKey(SlotList[index].UserUID))
        {
            SlotList[index] = TGUserManager.Instance.RecommendedFriends[SlotList[index].UserUID];
        }

        friend.SetInfo(SlotList[index]);
    }

    public int OnGetItemCount()
    {
        return SlotList.Count;
    }
    
    public override void Hide()
    {
        TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1);
        Root.SetActive(false);
    }

    public override void Restore()
    {
        base.Restore();
        Root.SetActive(true);
        Refresh(true);
    }

    /// <summary>
    /// Redraws the visible rows without rebuilding SlotList.
    /// </summary>
    void OnShowInfo()
    {
        m_ListView.Refresh();
    }

    /// <summary>
    /// Opens the sort popup for the friend list with the current friend sort type.
    /// </summary>
    void OnSortPopup()
    {
        TGWndOpenHelper.Instance.ShowSortPopup(base.gameObject, TGSortPopup.PopupType.TGWndFriend, TGSettings.Instance.FriendSortType, TGSortPopup.SortBtnTotalType.Level);
    }

    /// <summary>
    /// Row component for one user; it also caches the user so the click handler knows whom to
    /// invite.
    /// </summary>
    public class FriendPrefabClass : MonoBehaviour
    {
        public TGUserData FriendData = null;
        public bool IsDisable = false;
        public bool IsPrefer = false;

        UITexture charTexture;
        UILabel ID;
        UILabel level;
        UILabel Herolevel;
        UISprite Rarity;
        UISprite Job;
        UISprite Attribute;
        UISprite SprActive;
        UILabel LastLogin;
        UIButton InviteBtn;
        UISprite sprHelperState;

        public UILabel RemainTime;
        public UILabel GettingBindSeal;
        public UISprite SpriteDisabled;

        GameObject Grp_HeroInfo;

        void Awake()
        {
            charTexture = TGUtil.GetChild(transform, "IllustImg").GetComponent<UITexture>();
            ID = TGUtil.GetChild(transform, "lbl_ID").GetComponent<UILabel>();
            level = TGUtil.GetChild(transform, "lbl_UserLevel").GetComponent<UILabel>();
            Herolevel = TGUtil.GetChild(transform, "lbl_HeroLv").GetComponent<UILabel>();
            Rarity = TGUtil.GetChild(transform, "spr_Rank").GetComponent<UISprite>();
            Job = TGUtil.GetChild(transform.gameObject.transform, "spr_IconJob").GetComponent<UISprite>();
            Attribute = TGUtil.GetChild(transform.gameObject.transform, "spr_Attri").GetComponent<UISprite>();
            Grp_HeroInfo = TGUtil.GetChild(transform,"grp_Info");
            sprHelperState = TGUtil.GetChild(transform, "spr_FriendState").GetComponent<UISprite>();
            RemainTime = TGUtil.GetChild(transform, "lbl_RemainTime").GetComponent<UILabel>();
            SpriteDisabled = TGUtil.GetChild(transform, "spr_SpriteDisabled").GetComponent<UISprite>();
            SprActive = TGUtil.GetChild(transform, "spr_Active").GetComponent<UISprite>();
            LastLogin = TGUtil.GetChild(TGUtil.GetChild(transform, "LastLogin").transform, "lbl_LoginInfo").GetComponent<UILabel>();          

            InviteBtn = TGUtil.GetChild(transform, "btn_Invite").GetComponent<UIButton>();
        }

        public void SetInfo(TGUserData user)
        {            
            // Compared by reference; nickname and portrait are reassigned only when the row gets a
            // different user object, and the texture is cleared before the new one is loaded.
            if (FriendData != user)
            {
                FriendData = user;
                ID.text = user.nickName;
                charTexture.mainTexture = null;
                charTexture.mainTexture = TGUtil.GetCharacterIconTexture(user.CharacterInfo.CharacterPrefab.IconSquare);
            }

            level.text = Localization.Get("UIRankLevel") + TGMasterInfos.Instance.GetLevelFromExp(user.MasterExp).ToString();
            Herolevel.text = user.CharacterInfo.LevelString;
            Rarity.spriteName = TGUtil.GetRankIcon(user.CharacterInfo.Table.Rarity);
            Job.spriteName = TGUtil.GetJobIcon(user.CharacterInfo.Table.Job);
            Attribute.spriteName = TGUtil.GetAttrIcon(user.CharacterInfo.Attribute);
            LastLogin.text = string.Format(Localization.Get("UIFriendLastLogin"), TGUtil.GetProcessedTime(user.LastUpdateTime));

            RefreshStat(FriendData);
            RemainTime.gameObject.SetActive(false);
            SprActive.gameObject.SetActive(false);
            SpriteDisabled.gameObject.SetActive(false);

            sprHelperState.spriteName = TGUtil.SetHelperType(user.HelperType);
            RefreshInviteBtn(FriendData);



            // Set replaces the previous handler, so a recycled row does not stack handlers;
            // FriendData is read when the button is clicked, not when it is wired.
            EventDelegate.Set(InviteBtn.onClick, () =>
            {
                // A user already in the raid room is not invited again.
                for (int i = 0; i < TGRaidManager.Instance.RaidRoomUsers.Count; i++)
                {
                    if (TGRaidManager.Instance.RaidRoomUsers[i].userUid == FriendData.UserUID)
                    {
                        return;
                    }
                }
                TGRaidManager.Instance.ReqInviteFriend(FriendData.UserUID);

                RefreshInviteBtn(FriendData);
            });
        }

        public void RefreshInviteBtn(TGUserData userdata)
        {
            // Enabled only if the user has no pending invite, is not already in the room and is
            // level 10 or higher; a level 9 friend gets a disabled "UI_Btn_2" button.
            InviteBtn.isEnabled = !TGRaidManager.Instance.InvitedUserList.ContainsKey(userdata.UserUID) && !CheckInviteJoinUser() && !(TGMasterInfos.Instance.GetLevelFromExp(userdata.MasterExp) < 10);
            InviteBtn.GetComponentInChildren<UISprite>().spriteName = InviteBtn.isEnabled ? "UI_Btn_0" : "UI_Btn_2";
        }

        /// <summary>
        /// Hides the row's hero info group.
        /// </summary>
        public void RefreshStat(TGUserData FriendData = null, TGHeroes.TGHeroSlot SlotData = null)
        {       
            Grp_HeroInfo.SetActive(false);
        }


        /// <summary>
        /// True when this row's user is already one of the raid room users.
        /// </summary>
        bool CheckInviteJoinUser()
        {
            for (int i = 0; i < TGRaidManager.Instance.RaidRoomUsers.Count; i++)
            {
                if (TGRaidManager.Instance.RaidRoomUsers[i].userUid == FriendData.UserUID)
                {
                    return true;
                }
            }

            return false;
        }       
    }

    /// <summary>
    /// Reads a stat from the friend's character if one is given, otherwise from the slot's
    /// character, and returns 0 when both are null.
    /// </summary>
    public int GetStatBase(TGEnums.StatTypes InStat, TGUserData FriendData = null, TGHeroes.TGHeroSlot SlotData = null)    
    {
        int Value = 0;

        if (FriendData != null)
        {
            Value = FriendData.CharacterInfo.GetStatForUI(InStat);
        }
        else if (SlotData != null)
        {
            Value = SlotData.CharacterInfo.GetStatForUI(InStat);
        }

        return Value;
    }

    /// <summary>
    /// Rebuilds and re-sorts with the newly chosen sort type, as Refresh(true) does but without
    /// touching the top bar.
    /// </summary>
    public void OnChangeSort()
    {
        Initialize();
        lblSortInfo.text = TGSortPopup.UserDataSort(ref SlotList, TGSettings.Instance.FriendSortType);
        m_ListView.Reset();
    }
}
