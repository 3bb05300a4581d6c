/*
 * Runs a friend window that lists followed users, followers or recommended users in a recycled
 * list view, with a name search panel, sorting and job/attribute filters, and a toggle that shows
 * hero stats on each row. Show records the window type and calls Refresh(true), which sets the
 * top-bar title, may start a server request, rebuilds SlotList from the user manager's
 * dictionaries through Initialize, sorts it and refreshes the list view. The list view pulls rows
 * through OnGetItemCount and OnUpdateItem, which bind each SlotList entry to a FriendPrefabClass
 * row. Rows reach back through the static Instance to follow, unfollow or remove a follower, and
 * each server reply refreshes the list. Search and recommendation sorting briefly overwrite a
 * shared settings flag and restore it afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TGUIWndFriendMgr : TGWndBase, TGWeblGL.IWebGLInputHandler
{
	/// <summary>
	/// Returns null once the window has been collected, because the weak reference does not keep it
	/// alive; rows depend on it for IsInfoMode, GetStatBase and the follow actions.
	/// </summary>
	public static TGUIWndFriendMgr Instance
	{
		get
		{
			return s_Instance.Target as TGUIWndFriendMgr;
		}
	}

	/// <summary>
	/// Set in Awake, so the most recently awoken window is the one Instance returns.
	/// </summary>
	private static System.WeakReference s_Instance = new System.WeakReference(null);

	[System.NonSerialized, HideInInspector]
	public GameObject Root;
	
	public TGListView m_ListView;
	/// <summary>
	/// Rows currently shown, where a list view index is an index into this list; Initialize or the
	/// search callback rebuilds it, and the sort helpers reorder it in place through ref.
	/// </summary>
	public List<TGUserData> SlotList = new List<TGUserData>();
	
	/// <summary>
	/// Read by every row's RefreshStat through Instance and flipped by OnShowInfo, so it applies to
	/// all rows at once.
	/// </summary>
	public bool IsInfoMode;
	
	public UIInput SearchInput;
	
	private UIButton btnFriendRecommend;
	private UIButton btnFriendSearchName;
	private UIButton btnSortPopup;
	private UIButton btnShowInfo;
	
	private GameObject DefaultPrefab;
	private GameObject FriendSearch;
	
	private UIButton SearchBtn;
	private UILabel SearchTextField;
	private UIButton CopyBtn;
	private UILabel EmptyLabel;
	private UILabel IDLabel;
	
	private UILabel lblSortInfo;
	
	/// <summary>
	/// Last nickname sent to the server search; Show clears it so the first search after opening
	/// always queries the server.
	/// </summary>
	private string SaveTxt = string.Empty;
    /// <summary>
    /// Copies externally supplied text into SearchInput when that field is assigned, and does
    /// nothing otherwise.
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
            return "Search";
        }
    }

	/// <summary>
	/// Chooses the source dictionary and accepted helper types in Initialize, the top-bar title in
	/// Refresh, and the visible buttons in BtnActiveUpdate.
	/// </summary>
	public enum FriendWndType
	{
		WndFollow,
		WndFollower,
		WndFriendRecommend,
	}
	
	[System.NonSerialized, HideInInspector]
	public List<FriendPrefabClass> Friends = new List<FriendPrefabClass>();

	/// <summary>
	/// Row component that Awake adds to the list item prefab, so every row instance the list view
	/// creates carries it; it caches its child widgets once and SetInfo rebinds it each time the
	/// row is reused.
	/// </summary>
	public class FriendPrefabClass : MonoBehaviour
	{
		public TGUserData FriendData;
		
		public bool IsDisable;
		public bool IsPrefer;
		
		private UITexture CharTexture;
		private UILabel ID;
		private UILabel level;
		private UILabel upgrade;
		private UILabel Herolevel;
		private UILabel Herostat;
		private UILabel HerostatInfo;
		
		private UISprite Rarity;
		private UISprite Job;
		private UISprite Attribute;
		private UISprite SprActive;
		
		private UILabel LastLogin;
		
		private UIButton FollowBtn;
		private UIButton RemoveFollowerBtn;
		
		private UISprite sprHelperState;
		
		// 아이템
		public UILabel RemainTime;
		public UILabel GettingBindSeal;
		public UISprite SpriteDisabled;
		
		private GameObject Grp_HeroInfo;

		/// <summary>
		/// Child lookups by fixed name happen once here, so repeated SetInfo calls on recycled rows
		/// do no searching.
		/// </summary>
		private void Awake()
		{
			CharTexture = TGUtil.GetChild(transform, "IllustImg").GetComponent<UITexture>();
			ID = TGUtil.GetChild(transform, "lbl_ID").GetComponent<UILabel>();
			level = TGUtil.GetChild(transform, "lbl_UserLevel").GetComponent<UILabel>();
			upgrade = TGUtil.GetChild(transform, "lbl_Upgrade").GetComponent<UILabel>();
			Herolevel = TGUtil.GetChild(transform, "lbl_HeroLv").GetComponent<UILabel>();
			Herostat = TGUtil.GetChild(transform, "lbl_HeroDesc1").GetComponent<UILabel>();
			HerostatInfo = TGUtil.GetChild(transform, "lbl_HeroDesc2").GetComponent<UILabel>();
			Rarity = TGUtil.GetChild(transform, "spr_Rank").GetComponent<UISprite>();
			Job = TGUtil.GetChild(gameObject.transform, "spr_IconJob").GetComponent<UISprite>();
			Attribute = TGUtil.GetChild(gameObject.transform, "spr_Attri").GetComponent<UISprite>();
			
			Grp_HeroInfo = TGUtil.GetChild(transform, "grp_Info");
			
			sprHelperState = TGUtil.GetChild(transform, "spr_FriendState").GetComponent<UISprite>();
			
			RemainTime = TGUtil.GetChild(transform, "lbl_RemainTime").GetComponent<UILabel>();
			
			SpriteDisabled = TGUtil.GetChild(transform, "spr_SpriteDisabled").GetComponent<UISprite>();
			SprActive = TGUtil.GetChild(transform, "spr_Active").GetComponent<UISprite>();
			LastLogin = TGUtil.GetChild(TGUtil.GetChild(transform, "LastLogin").transform, "lbl_LoginInfo").GetComponent<UILabel>();
			
			FollowBtn = TGUtil.GetChild(transform, "btn_Follow").GetComponent<UIButton>();
			RemoveFollowerBtn = TGUtil.GetChild(transform, "btn_RemoveFollower").GetComponent<UIButton>();
		}

		// 값을 할당해준다.
		// userData 할당
		public void SetInfo(TGUserData user)
		{
			// Nickname and illustration are reassigned only when a different user is bound, so
			// reusing a row for the same user skips the texture reload; every other field below is
			// refreshed on each call.
			if (FriendData != user)
			{
				FriendData = user;
				ID.text = user.nickName;
                CharTexture.mainTexture = null;
                CharTexture.mainTexture = TGUtil.GetCharacterIconTexture(user.CharacterInfo.CharacterPrefab.IconSquare);
			}
			
			level.text = Localization.Get("UIRankLevel") + TGMasterInfos.Instance.GetLevelFromExp(user.MasterExp).ToString();
			upgrade.text = TGUtil.GetCharUpgradeString(user.CharacterInfo);
			Herolevel.text = user.CharacterInfo.LevelString;
			Rarity.spriteName = TGUtil.GetRankIcon(user.CharacterInfo.Table.Rarity);
			Job.spriteName = TGUtil.GetJobIcon(user.CharacterInfo.Table.Job);
			Attribute.spriteName = TGUtil.GetAttrIcon(user.CharacterInfo.Attribute);
			
			LastLogin.text = string.Format(Localization.Get("UIFriendLastLogin"), TGUtil.GetProcessedTime(user.LastUpdateTime));
			
			// Whether the stats grid shows depends on IsInfoMode, so toggling info mode takes
			// effect when rows are rebound.
			RefreshStat(FriendData);
			
			RemainTime.gameObject.SetActive(false);

			SprActive.gameObject.SetActive(false);
			
            SpriteDisabled.gameObject.SetActive(false);
			
			sprHelperState.spriteName = TGUtil.SetHelperType(user.HelperType);
		
			// EventDelegate.Set replaces the existing handlers, so rebinding a recycled row does
			// not stack clicks; the handler reads FriendData at click time and therefore opens the
			// user bound most recently.
			EventDelegate.Set(gameObject.GetComponent<UIButton>().onClick, delegate()
			{
				TGScreenTransition.Instance.StartTransition(()=>{
					TGUIWndFriendMgr.Instance.Hide();
					TGWndOpenHelper.Instance.ShowHeroInfo(TGUIWndFriendMgr.Instance.gameObject, 0, FriendData);
				});
			});

			// Follow and None both show the cancel state with sprite UI_Btn_1; every other helper
			// type shows the follow state with UI_Btn_0, and the click handler below uses the same
			// test to pick unfollow or follow.
			FollowBtn.GetComponentInChildren<UILabel>().text = (user.HelperType == TGEnums.TGHelperType.Follow || user.HelperType == TGEnums.TGHelperType.None) ? "UIFriendFollowCancel" : "UIFriendFollow";
			FollowBtn.GetComponentInChildren<UILabel>().effectColor = (user.HelperType == TGEnums.TGHelperType.Follow || user.HelperType == TGEnums.TGHelperType.None) ? TGColors.ConvertColor(99, 18, 4, 255) : TGColors.ConvertColor(28, 82, 92, 255);
			FollowBtn.GetComponentInChildren<UISprite>().spriteName = (user.HelperType == TGEnums.TGHelperType.Follow || user.HelperType == TGEnums.TGHelperType.None) ? "UI_Btn_1" : "UI_Btn_0";

			EventDelegate.Set(FollowBtn.onClick, delegate()
			{
				if (user.HelperType == TGEnums.TGHelperType.Follow || user.HelperType == TGEnums.TGHelperType.None)
					TGUIWndFriendMgr.Instance.OnUnFollow(FriendData);
				else
					TGUIWndFriendMgr.Instance.OnFollow(FriendData);
			});
			
			
			// The remove button is shown for Follower and Pair, and the confirm inside the handler
			// opens for the same two types.
			RemoveFollowerBtn.gameObject.SetActive(user.HelperType == TGEnums.TGHelperType.Follower || user.HelperType == TGEnums.TGHelperType.Pair);
			// Confirming the dialog calls OnUnFollower for the bound user; choosing No passes no
			// action.
			EventDelegate.Set(RemoveFollowerBtn.onClick, delegate()
			{
				if (user.HelperType == TGEnums.TGHelperType.Follower || user.HelperType == TGEnums.TGHelperType.Pair)
					TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get("UIFriendFollowRemoveConfirm"), TGUIMsg.MsgType.YES_NO,
					() => {
						TGUIWndFriendMgr.Instance.OnUnFollower(FriendData);
					}, null);
			});	
		}

		/// <summary>
		/// In info mode it builds two newline-joined columns, stat names and stat values, for stat
		/// types 1 through 9 in order; values come from GetStatBase, which prefers FriendData over
		/// SlotData and gives 0 when both are null. Three entries, for example, would read
		/// "A\nB\nC", with no leading newline because the first entry adds none.
		/// </summary>
		public void RefreshStat(TGUserData FriendData = null, TGHeroes.TGHeroSlot SlotData = null)
		{
			if (TGUIWndFriendMgr.Instance.IsInfoMode)
			{
				Grp_HeroInfo.SetActive(true);
			
				Herostat.text = string.Empty;
				HerostatInfo.text = string.Empty;
				for (int loop = 1; loop <= 9; loop++)
				{
					Herostat.text += (loop == 1 ? string.Empty : "\n") + TGUtil.GetStatText((TGEnums.StatTypes)loop);
					HerostatInfo.text += (loop == 1 ? string.Empty : "\n") + TGUtil.GetStatValueText((TGEnums.StatTypes)loop, TGUIWndFriendMgr.Instance.GetStatBase((TGEnums.StatTypes)loop, FriendData, SlotData));
				}
			}
			else
				Grp_HeroInfo.SetActive(false);
		}
	}

	/// <summary>
	/// Registers the static instance, caches the window widgets, wires the buttons and attaches the
	/// row component and data callbacks to the list view.
	/// </summary>
	void Awake()
	{
		s_Instance.Target = this;
		
		Root = TGUtil.GetChild(transform, "root");
		
		lblSortInfo = TGUtil.GetChild(transform, "Sort").GetComponentInChildren<UILabel>();
		
		EmptyLabel = TGUtil.GetChild(transform, "EmptyLabel").GetComponent<UILabel>();
		EmptyLabel.gameObject.SetActive(false);
		
		FriendSearch = TGUtil.GetChild(transform, "FriendSearch");
		
		SearchTextField = TGUtil.GetChild(FriendSearch.transform, "lblSearchInput").GetComponent<UILabel>();
		SearchBtn = TGUtil.GetChild(FriendSearch.transform, "Btn_Search").GetComponent<UIButton>();
		CopyBtn = TGUtil.GetChild(FriendSearch.transform, "Btn_Copy").GetComponent<UIButton>();

		btnFriendRecommend = TGUtil.GetChild(transform, "btn_FriendRecommend").GetComponent<UIButton>();
		btnFriendSearchName = TGUtil.GetChild(transform, "btn_FriendSearchName").GetComponent<UIButton>();
		
		btnSortPopup = TGUtil.GetChild(transform, "btn_SortPopup").GetComponent<UIButton>();
		btnShowInfo = TGUtil.GetChild(transform, "btn_ShowInfo").GetComponent<UIButton>();
		IDLabel = TGUtil.GetChild(transform, "lblID").GetComponent<UILabel>();
		// The upper-cased user ID shown here is exactly what OnCopyBtn copies to the clipboard.
		IDLabel.text = TGMasterInfos.Instance.UserID.ToUpper();
		// The search reads the text of SearchTextField at click time, not SearchInput.value.
		EventDelegate.Set(SearchBtn.onClick, () => OnFindFriends(SearchTextField.text));
		EventDelegate.Set(CopyBtn.onClick, () => OnCopyBtn());
      	EventDelegate.Set(btnFriendRecommend.onClick, () => OnFriendRecommend());
        EventDelegate.Set(btnFriendSearchName.onClick, () => OnFriendSearchName());
        EventDelegate.Set(btnSortPopup.onClick, () => OnSortPopup());
        EventDelegate.Set(btnShowInfo.onClick, () => OnShowInfo());
		
		DefaultPrefab = m_ListView.m_pfItem;
		// Adding the component to the item prefab means every instantiated row has the
		// FriendPrefabClass that OnUpdateItem fetches.
		DefaultPrefab.AddComponent<FriendPrefabClass>();
		
		m_ListView.m_pfItem = DefaultPrefab;
		m_ListView.OnUpdateItem = OnUpdateItem;
		m_ListView.OnGetItemCount = OnGetItemCount;
	}
	
	public FriendWndType WndType;
	
	/// <summary>
	/// WndType must be set before Refresh runs, because Refresh branches on it; the search panel
	/// starts hidden and the search cache is cleared.
	/// </summary>
	public void Show(FriendWndType InWndType)
	{
		TGSettings.Instance.EnterWndFriend();
		
		SaveTxt = string.Empty;
		
		WndType = InWndType;
		
		base.Show();
		
		Root.SetActive(true);
		
		FriendSearch.SetActive(false);
		
        Refresh(true);
	}

	/// <summary>
	/// Clears the top sub bar and hides only Root.
	/// </summary>
	public override void Hide()
	{
		TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false);
		
		Root.SetActive(false);
	}
	
	/// <summary>
	/// Shows Root again and reloads with Refresh(true), which may start a new server request for
	/// the current type.
	/// </summary>
	public override void Restore()
	{
		base.Restore();
		
		Root.SetActive(true);
		
		Refresh(true);
	}
	
	// isSort에 따라서 서버에 정보를 다시 불러오냐 아니냐를 결정함
	public void Refresh(bool isSort = false)
	{
		// With isSort true it sets the title, starts any server request and rebuilds SlotList;
		// with false it only re-sorts the current SlotList. The follow request passes no callback,
		// so the list built here uses whatever Friends held at call time, and the follower type
		// starts no request at all.
		if (isSort)
		{
			switch (WndType)
			{
                case FriendWndType.WndFollow:
                    TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIFriendFollow"), Localization.Get("UIFriendFollow"), string.Empty, TGUITopBar.SubType.Type2, false, false);
                    OnGetFollowers();
                    break;
                case FriendWndType.WndFollower:
                    TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIFriendFollower"), Localization.Get("UIFriendFollower"), string.Empty, TGUITopBar.SubType.Type2, false, false);
                    break;
                case FriendWndType.WndFriendRecommend:
                    TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIFriendSearch"), Localization.Get("UIFriendSearch"), string.Empty, TGUITopBar.SubType.Type2, false, false);
                    OnGetRecommenedFollows(); // 추천 목록 받아오기
                    break;
			}
		}

		BtnActiveUpdate();
		
		if(isSort)
			Initialize(); // List에 담길 내용 세팅
		
		// The sort header is hidden only on the recommendation tab, matching BtnActiveUpdate.
		lblSortInfo.transform.parent.gameObject.SetActive((WndType != FriendWndType.WndFriendRecommend));
		
		// 정해진 기준으로 데이터 정렬 수행
		if (WndType != FriendWndType.WndFriendRecommend)
			lblSortInfo.text = TGSortPopup.UserDataSort(ref SlotList, TGSettings.Instance.FriendSortType);
		else
		{

			// 추천 목록은 Level_Rarity 순으로 정렬해야함 -> 정렬순 변경
			bool bUpAsc = TGSettings.Instance.FilterHeroSortisUpAsc;
			// Clearing the ascending flag just for this Rarity sort and then restoring it leaves
			// the user's saved hero sort direction unchanged; the sort call has to stay between
			// the save and the restore.
			TGSettings.Instance.FilterHeroSortisUpAsc = false;
			lblSortInfo.text = TGSortPopup.UserDataSort(ref SlotList, TGSortPopup.SortBtnTotalType.Rarity);
			// 정렬 방식 다시 복구
			TGSettings.Instance.FilterHeroSortisUpAsc = bUpAsc;
		}
		
		m_ListView.Refresh();
	}
	
	/// <summary>
	/// The recommendation tab shows only the recommend and name-search buttons, while the other
	/// tabs show only the sort and info buttons.
	/// </summary>
	public void BtnActiveUpdate()
	{
		btnFriendRecommend.gameObject.SetActive(WndType == FriendWndType.WndFriendRecommend);
		btnFriendSearchName.gameObject.SetActive(WndType == FriendWndType.WndFriendRecommend);
		
		btnSortPopup.gameObject.SetActive(WndType != FriendWndType.WndFriendRecommend);
		btnShowInfo.gameObject.SetActive(WndType != FriendWndType.WndFriendRecommend);
	}

	/// <summary>
	/// Swaps the scroll list and its arrows for the search panel; OnFriendRecommend does the
	/// reverse and requests recommendations again.
	/// </summary>
	void OnFriendSearchName()
    {
		FriendSearch.SetActive(true);
		
        m_ListView.m_scItemList.gameObject.SetActive(false);

        m_ListView.ArrowRootActive(false);
    }
	
	void OnFriendRecommend()
	{
		FriendSearch.SetActive(false);
		
        m_ListView.m_scItemList.gameObject.SetActive(true);

        m_ListView.ArrowRootActive(true);

		OnGetRecommenedFollows();
	}
	
	void OnSortPopup()
	{
		TGWndOpenHelper.Instance.ShowSortPopup(this.gameObject, TGSortPopup.PopupType.TGWndFriend, TGSettings.Instance.FriendSortType, TGSortPopup.SortBtnTotalType.Level);
	}
	
	/// <summary>
	/// Refreshing the list rebinds the visible rows, whose RefreshStat then reads the new
	/// IsInfoMode.
	/// </summary>
	void OnShowInfo()
	{
		IsInfoMode = !IsInfoMode;

		m_ListView.Refresh();
		
		if (IsInfoMode)
			btnShowInfo.GetComponentInChildren<UILabel>().text = Localization.Get("UICloseInfo");
		else
			btnShowInfo.GetComponentInChildren<UILabel>().text = Localization.Get("UIChangeInfo");
	}

	// 정렬 변경 
	public void OnChangeSort()
	{
		// Rebuilding from the manager data applies the current job and attribute filters before
		// sorting by the saved friend sort type; the list view is then reset.
		Initialize(); // List에 담길 내용 세팅
		
		lblSortInfo.text = TGSortPopup.UserDataSort(ref SlotList, TGSettings.Instance.FriendSortType);

        m_ListView.Reset();
	}
	
	// Follow
	public void OnFollow(TGUserData userdata)
	{
        // 언팔할 경우 갯수가 줄어들면서 상태현황이 갱신될 수 있지만 바로 바뀌지 않고 맞팔하기를 통하면 자체적으로 감소할 수 있기 때문에 
        // 감소할 수 있는 경우 맥스갯수에 도달했는지 먼저 체크해본다.
        // 이로써 맥스 갯수 도달시에는 맞팔 없이 바로 진입을 시킬 수 없도록 한다.
        int follow = 0;
        int follower = 0;
        // Both counts come back through out parameters. With MaxFollowCount 50, a count of 49
        // sends the request while 50 shows the limit message and sends nothing.
        TGUserManager.Instance.UpdateFollowFollowerCnt(out follow, out follower);
        if (TGMasterInfos.Instance.MaxFollowCount > follow)
        {
            TGUserManager.Instance.ReqOnFollow(userdata.UserUID, (bool Success, TGUserData _userdata) =>
            {
                m_ListView.Refresh();
            });
        }
        else
        {
            TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get("UIFriendLimitFollow"), TGUIMsg.MsgType.OK, null);
        }
	}

	// 언팔로우
	public void OnUnFollow(TGUserData userdata)
	{
		// The reply refreshes the list whatever Success holds; the HelperType check runs inside
		// the callback, so it sees the user's state after the reply, and a user left at None is
		// removed from the manager's friends.
		TGUserManager.Instance.ReqOnUnFollow(userdata.UserUID, (bool Success, TGUserData _userdata) =>
		{
			m_ListView.Refresh();

			if (userdata.HelperType == TGEnums.TGHelperType.None)
			{
				TGUserManager.Instance.RemoveFriend(userdata);
			}
		});
	}

	public void OnUnFollower(TGUserData userdata)
	{
		// Success is ignored here; the list is refreshed either way.
		TGUserManager.Instance.ReqOnUnFollower(userdata.UserUID, (bool Success, TGUserData _userdata) =>
		{
			m_ListView.Refresh();
		});
	}
	
	public void OnGetRecommenedFollows()
	{
			TGUserManager.Instance.ReqOnGetRecommenedFollows(RecvOnGetRecommenedFollows);
	}

	void RecvOnGetRecommenedFollows(bool Success)
	{
		// Uses Refresh() without isSort, which does not start another recommendation request,
		// after Initialize has already rebuilt SlotList from RecommendedFriends.
		TGWaitRing.Instance.Hide();
		
		Initialize();
		Refresh();
	}

	// 팔로우 찾기
	public void OnFindFriends(string nicknameTxt)
	{
		// The server is queried when the text differs from the last search or the last search was
		// empty; otherwise the callback replays the stored results. Searching "abc" twice sends
		// one request, while an empty last search always sends one.
		if (!SaveTxt.Equals(nicknameTxt) || SaveTxt.Equals(string.Empty))
		{
			SaveTxt = nicknameTxt;
			TGUserManager.Instance.ReqOnFindFriends(nicknameTxt, OnCallbackOnFindFriends);
		}
		else
			OnCallbackOnFindFriends(true);
	}
	
	public void OnCopyBtn()
	{
		// The confirm window receives the message key string directly.
		NGUITools.clipboard = IDLabel.text;
		TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgClipboardCopy", TGUIMsg.MsgType.OK, null);
	}
	
	void OnCallbackOnFindFriends(bool Success)
	{
		// Hides the search panel, loads every value of SearchList into SlotList, sorts it by
		// UserLevel with the ascending flag cleared and then restored, resets the list view and
		// updates the empty label.
		FriendSearch.SetActive(false);
		m_ListView.m_scItemList.gameObject.SetActive(true);

		// 검색 결과 리스트에 담음
		SlotList.Clear();
		var e = TGUserManager.Instance.SearchList.GetEnumerator();
		while (e.MoveNext())
		{
			SlotList.Add(e.Current.Value);
		}
		
		bool bUpAsc = TGSettings.Instance.FilterHeroSortisUpAsc;
		TGSettings.Instance.FilterHeroSortisUpAsc = false;
		lblSortInfo.text = TGSortPopup.UserDataSort(ref SlotList, TGSortPopup.SortBtnTotalType.UserLevel);
		// 정렬 방식 다시 복구
		TGSettings.Instance.FilterHeroSortisUpAsc = bUpAsc;
		
		m_ListView.Reset();
		
		UpdateEmptyLabel("UIFriendSearchEmpty");
	}
	
	void OnGetFollowers()
	{
		// No callback is given, so nothing here reacts when this request completes.
		TGUserManager.Instance.ReqOnGetFollowers(null);	
	}
	
	void OnFriend()
	{
		TGSoundManager.Instance.PlaySound("FieldUI", TGGlobal.SEPartyBtnTouch);
		TGWndOpenHelper.Instance.ShowFriendMenu();
	}

	// 해당 Wnd에서 리스트가 아무것도 없을 경우 비어있는 걸 알려주기 위함
	void UpdateEmptyLabel(string Msg)
	{
		// The label shows only when SlotList is empty; its text is set to the given string as
		// passed.
		EmptyLabel.gameObject.SetActive(SlotList.Count == 0);
		EmptyLabel.text = Msg;
	}
	
	/// <summary>
	/// Returns FriendData's stat when present, otherwise SlotData's, and 0 when both are null.
	/// </summary>
	public int GetStatBase(TGEnums.StatTypes InStat, TGUserData FriendData = null, TGHeroes.TGHeroSlot SlotData = null)
	{
		int result = 0;
		if (FriendData != null)
			result = FriendData.CharacterInfo.GetStatForUI(InStat);
		else if (SlotData != null)
			result = SlotData.CharacterInfo.GetStatForUI(InStat);
		return result;
	}
	
	public void Initialize()
	{
		// Non-recommendation tabs keep an entry only when neither the job filter nor the attribute
		// filter returns true and its helper type fits the tab: Follow or None for the follow tab,
		// Follower or None for the follower tab. A Pair user therefore appears on neither tab,
		// while the recommendation tab keeps every entry.
		SlotList.Clear();
		
		// The loop enumerates a copy of the manager's dictionary rather than the dictionary
		// itself.
		Dictionary<long, TGUserData> SourceList = null;
		if (WndType == FriendWndType.WndFriendRecommend)
			SourceList = new Dictionary<long, TGUserData>(TGUserManager.Instance.RecommendedFriends);
		else
			SourceList = new Dictionary<long, TGUserData>(TGUserManager.Instance.Friends);
		
		var e = SourceList.GetEnumerator();
		while (e.MoveNext())
		{
			if ((TGSortPopup.IsJobFilter(e.Current.Value.CharacterInfo.Table.Job, TGSortPopup.PopupType.TGWndFriend) == false &&
			    TGSortPopup.IsAttributeFilter(e.Current.Value.CharacterInfo.Attribute, TGSortPopup.PopupType.TGWndFriend) == false) ||
				WndType == FriendWndType.WndFriendRecommend)
			{
				// 추천 목록은 따로 조건을 추가하지 않는다.
				if ((WndType == FriendWndType.WndFollow &&
					 (e.Current.Value.HelperType == TGEnums.TGHelperType.Follow ||
					  e.Current.Value.HelperType == TGEnums.TGHelperType.None)) ||
					(WndType == FriendWndType.WndFollower &&
					 (e.Current.Value.HelperType == TGEnums.TGHelperType.Follower ||
					  e.Current.Value.HelperType == TGEnums.TGHelperType.None)) ||
					WndType == FriendWndType.WndFriendRecommend)
				{
					SlotList.Add(e.Current.Value);
				}
			}
		}
		
		if (WndType == FriendWndType.WndFollow)
			UpdateEmptyLabel("UIFriendFollowEmpty");
		else if (WndType == FriendWndType.WndFollower)
			UpdateEmptyLabel("UIFriendFollowerEmpty");
		else if (WndType == FriendWndType.WndFriendRecommend)
			UpdateEmptyLabel("UIFriendRecommendEmpty");
	}

	// 여기서 대상으로 하는 아이템이 friends인지, slots인지를 판단해야 한다.
    public void OnUpdateItem(int index, GameObject go)
    {
		// Replaces the stored entry with the manager's current object for the same UserUID,
		// checking Friends first and then RecommendedFriends, so rows show data updated by follow
		// replies; an entry found in neither, such as a search result, stays as stored.
		FriendPrefabClass friendPrefab = go.GetComponent<FriendPrefabClass>();
		
		if (TGUserManager.Instance.Friends.ContainsKey(SlotList[index].UserUID))
			SlotList[index] = TGUserManager.Instance.Friends[SlotList[index].UserUID];
		else if (TGUserManager.Instance.RecommendedFriends.ContainsKey(SlotList[index].UserUID))
			SlotList[index] = TGUserManager.Instance.RecommendedFriends[SlotList[index].UserUID];
		
		friendPrefab.SetInfo(SlotList[index]);
	}
	
	public int OnGetItemCount()
	{
		// The list view sizes itself from this count, so it must agree with SlotList before
		// Refresh or Reset runs.
		return SlotList.Count;
	}
}
