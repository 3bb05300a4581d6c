/*
 * Builds and shows the list of candidate supporters for a battle and hands the chosen one to the
 * battle-ready window. Initialize fills SlotList with a leading null entry for the empty row, then
 * event friends, friends and recommended non-friends, sorted and filtered by the sort popup
 * settings. The list view pulls rows through OnGetItemCount and OnUpdateItem, and each row's
 * SupporterPrefabClass fills itself and runs a per-frame coroutine that shows availability. A
 * click goes through OnSelectHero, which records the pick in SelectedFriends via CanToggleThis and
 * then opens battle ready after a scene transition. Rows reach the window through the static
 * Instance, which Awake sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGWndBattleSupportSelect : TGWndBase
{
	/// <summary>
	/// CanToggleThis accepts a selection only in BattleSelect, FieldEventSelect and EventSelect; in
	/// Normal it always returns false.
	/// </summary>
	public enum FriendInfoMode
	{
		Normal,
		BattleSelect,
		FieldEventSelect,
		EventSelect
	}

	/// <summary>
	/// Row component for the list, added at runtime to the template in the window's Awake; SetInfo
	/// may be called again on the same row with a different user.
	/// </summary>
	public class SupporterPrefabClass : MonoBehaviour
	{
		private GameObject EmptyRoot;

		private GameObject HeroRoot;

		public TGUserData FriendData;

		/// <summary>
		/// When true, OnToggle ignores the row and UpdateEnable shows the job message;
		/// SetInfo(user) always sets it to false.
		/// </summary>
		public bool IsDisable;

		/// <summary>
		/// Holds the IsAvailableBattle result for the formation's friend-slot job; UpdateEnable
		/// shows the recommend sprite from it.
		/// </summary>
		public bool IsPrefer;

		private UITexture CharImage;

		private UILabel ID;

		private UILabel UserLevel;

		private UILabel CharName;

		private UILabel level;

		private UILabel Upgrade;

		private GameObject Grp_HeroInfo;

		private UILabel HeroInfoDesc;

		private UILabel HeroInfoStat;

		private UISprite Rarity;

		private UISprite Job;

		private UISprite Attribute;

		private UISprite SprActive;

		private UILabel LastLogin;

		private UISprite GodStoneInfo;

		private UISprite sprHelperState;

		private GameObject count;

		private GameObject spIcon;

		public UILabel RemainTime;

		public UILabel GettingBindSeal;

		public UISprite SpriteDisabled;

		public UISprite SpriteSelected;

		/// <summary>
		/// Looks up child widgets by name, so the prefab must contain every named child or
		/// GetComponent fails here.
		/// </summary>
		private void Awake()
		{
			this.EmptyRoot = TGUtil.GetChild(base.transform, "SupporterEmpty");
			this.HeroRoot = TGUtil.GetChild(base.transform, "IllustRoot");
			this.CharImage = TGUtil.GetChild(base.transform, "spr_HeroImage").GetComponent<UITexture>();
			this.ID = TGUtil.GetChild(base.transform, "lbl_ID").GetComponent<UILabel>();
			this.CharName = TGUtil.GetChild(base.transform, "lbl_HeroName").GetComponent<UILabel>();
			this.level = TGUtil.GetChild(base.transform, "lbl_HeroLv").GetComponent<UILabel>();
			this.Upgrade = TGUtil.GetChild(base.transform, "lbl_Upgrade").GetComponent<UILabel>();
			this.UserLevel = TGUtil.GetChild(base.transform, "lbl_UserLevel").GetComponent<UILabel>();
			this.HeroInfoDesc = TGUtil.GetChild(base.transform, "lbl_HeroDesc1").GetComponent<UILabel>();
			this.HeroInfoStat = TGUtil.GetChild(base.transform, "lbl_HeroDesc2").GetComponent<UILabel>();
			this.Grp_HeroInfo = TGUtil.GetChild(base.transform, "grp_Info");
			this.Rarity = TGUtil.GetChild(base.transform, "spr_Rank").GetComponent<UISprite>();
			this.Job = TGUtil.GetChild(base.gameObject.transform, "spr_IconJob").GetComponent<UISprite>();
			this.Attribute = TGUtil.GetChild(base.gameObject.transform, "spr_Attri").GetComponent<UISprite>();
			this.sprHelperState = TGUtil.GetChild(base.gameObject.transform, "spr_FriendState").GetComponent<UISprite>();
			this.GodStoneInfo = TGUtil.GetChild(base.gameObject.transform, "getgodstone").GetComponent<UISprite>();
			this.RemainTime = TGUtil.GetChild(base.transform, "lbl_RemainTime").GetComponent<UILabel>();
			this.SpriteDisabled = TGUtil.GetChild(base.transform, "spr_SpriteDisabled").GetComponent<UISprite>();
			this.SprActive = TGUtil.GetChild(base.transform, "spr_Recommend").GetComponent<UISprite>();
			this.LastLogin = TGUtil.GetChild(TGUtil.GetChild(base.transform, "LastLogin").transform, "lbl_LoginInfo").GetComponent<UILabel>();
			this.count = TGUtil.GetChild(base.transform, "getgodstone", "lblGetCount");
			this.spIcon = TGUtil.GetChild(base.transform, "getgodstone", "spricon");
			// Hold opens hero details only for a row with friend data and a positive character ID,
			// so holding the empty row does nothing.
			EventDelegate.Set(base.gameObject.GetComponent<UIEventTrigger>().onHold, delegate
			{
				if (this.FriendData != null && this.FriendData.CharacterInfo.CharacterID > 0L)
				{
					TGWndBattleSupportSelect.Instance.WndSceneTransitionStart(delegate
					{
						TGWndBattleSupportSelect.Instance.Hide();
						TGWndOpenHelper.Instance.ShowHeroInfo(base.gameObject, 0L, this.FriendData);
					});
				}
			});
			EventDelegate.Set(base.gameObject.GetComponent<UIButton>().onClick, delegate
			{
				TGWndBattleSupportSelect.Instance.OnSelectHero(this);
			});
		}

		/// <summary>
		/// A null user marks the empty row: flags and FriendData are cleared, which also leaves
		/// UpdateEnable's loop with nothing to update.
		/// </summary>
		public void SetInfo(TGUserData user)
		{
			this.EmptyRoot.SetActive(user == null);
			this.HeroRoot.SetActive(user != null);
			if (user == null)
			{
				this.SpriteDisabled.gameObject.SetActive(false);
				this.IsDisable = false;
				this.IsPrefer = false;
				this.FriendData = null;
				return;
			}
			// Nickname and icon texture reload only when the user object changes; every other
			// field is refreshed on each call.
			if (this.FriendData != user)
			{
				this.FriendData = user;
				this.ID.text = user.nickName;
				this.CharImage.mainTexture = null;
				this.CharImage.mainTexture = TGUtil.GetCharacterIconTexture(user.CharacterInfo.CharacterPrefab.IconSquare);
			}
			this.CharName.text = user.CharacterInfo.Table.NameSID;
			this.level.text = user.CharacterInfo.LevelString;
			this.Upgrade.text = TGUtil.GetCharUpgradeString(user.CharacterInfo);
			this.UserLevel.text = Localization.Get("UIRankLevel") + TGMasterInfos.Instance.GetLevelFromExp(user.MasterExp).ToString();
			this.LastLogin.text = string.Format(Localization.Get("UIFriendLastLogin"), TGUtil.GetProcessedTime(user.LastUpdateTime));
			this.LastLogin.transform.parent.gameObject.SetActive(!user.EventCharacter);
			this.RefreshStat(user, null);
			this.Rarity.spriteName = TGUtil.GetRankIcon(user.CharacterInfo.Table.Rarity);
			this.Job.spriteName = TGUtil.GetJobIcon(user.CharacterInfo.Table.Job);
			this.Attribute.spriteName = TGUtil.GetAttrIcon(user.CharacterInfo.Attribute);
			this.sprHelperState.spriteName = TGUtil.SetHelperType(user.HelperType);
			if (user.EventCharacter)
			{
				this.GodStoneInfo.gameObject.SetActive(false);
				this.UserLevel.gameObject.SetActive(false);
			}
			else
			{
				this.GodStoneInfo.gameObject.SetActive(true);
				this.UserLevel.gameObject.SetActive(true);
			}
			// The friend slot is a linear index into a three-column grid, so slot 5 maps to row 1,
			// column 2; the job in that cell decides IsPrefer.
			TGFormationsTable.Formation formation = TGFormationsTable.Instance.GetFormation(TGMasterInfos.Instance.GetCurrentPartyInfo(false).PartyFormation);
			int friendSlot = TGFormationsTable.Instance.GetFriendSlot(TGMasterInfos.Instance.GetCurrentPartyInfo(false).PartyFormation);
			this.SetInfo(false, this.FriendData.IsAvailableBattle(formation.Rows[friendSlot / 3].Cols[friendSlot % 3].Job));
			this.count.GetComponent<UILabel>().text = "+ " + TGEconomyconstsTable.Instance.MainConsts.GodStone.Getting.Summoning.ToString();
			// Stops the previous loop first so a reused row runs only one UpdateEnable; it starts
			// only while the row is active and enabled, since Unity cannot start coroutines on
			// inactive objects.
			base.StopCoroutine("UpdateEnable");
			if (this != null && base.gameObject != null && base.isActiveAndEnabled)
			{
				base.StartCoroutine("UpdateEnable");
			}
		}

		/// <summary>
		/// Writes two parallel labels, names and values for stat types 1 to 9, joined with newlines
		/// so each name lines up with its value; the info group shows only in info mode.
		/// </summary>
		public void RefreshStat(TGUserData FriendData = null, TGHeroes.TGHeroSlot SlotData = null)
		{
			if (TGWndBattleSupportSelect.Instance.IsInfoMode)
			{
				this.Grp_HeroInfo.SetActive(true);
			}
			else
			{
				this.Grp_HeroInfo.SetActive(false);
			}
			this.HeroInfoDesc.text = string.Empty;
			this.HeroInfoStat.text = string.Empty;
			for (int i = 1; i <= 9; i++)
			{
				UILabel heroInfoDesc = this.HeroInfoDesc;
				heroInfoDesc.text = heroInfoDesc.text + ((i != 1) ? "\n" : string.Empty) + TGUtil.GetStatText((TGEnums.StatTypes)i);
				UILabel heroInfoStat = this.HeroInfoStat;
				// GetStatBase uses FriendData before SlotData; when both are null every value is
				// 0.
				heroInfoStat.text = heroInfoStat.text + ((i != 1) ? "\n" : string.Empty) + TGUtil.GetStatValueText((TGEnums.StatTypes)i, TGWndBattleSupportSelect.Instance.GetStatBase((TGEnums.StatTypes)i, FriendData, SlotData));
			}
		}

		public void OnToggle()
		{
			if (this.IsDisable)
			{
				return;
			}
			TGWndBattleSupportSelect.Instance.CanToggleThis(this);
		}

		/// <summary>
		/// Clears RemainTime; UpdateEnable writes it again at the end of the frame.
		/// </summary>
		public void SetInfo(bool InIsDisable, bool InIsPrefer)
		{
			this.IsDisable = InIsDisable;
			this.IsPrefer = InIsPrefer;
			this.RemainTime.text = string.Empty;
		}

		/// <summary>
		/// Runs once per frame while the row is active. The availability branch sets the text
		/// first, then IsDisable overwrites it, so the job message wins over the remaining time.
		/// </summary>
		public IEnumerator UpdateEnable()
		{
			while (base.gameObject.activeSelf)
			{
				if (this.FriendData != null)
				{
					// Event characters count as available even when UsableBattle is false.
					if (this.FriendData.UsableBattle || this.FriendData.EventCharacter)
					{
						this.RemainTime.text = string.Empty;
						this.SpriteDisabled.gameObject.SetActive(false);
						this.count.SetActive(true);
						this.spIcon.SetActive(true);
					}
					else
					{
						this.RemainTime.text = TGColors.StrNegative + TGGlobal.GetRemainTime(this.FriendData.RemainTime);
						this.SpriteDisabled.gameObject.SetActive(true);
						this.count.SetActive(false);
						this.spIcon.SetActive(false);
					}
					if (this.IsDisable)
					{
						this.RemainTime.text = TGColors.StrNegative + Localization.Get("UIIgnoreJob");
						this.SpriteDisabled.gameObject.SetActive(true);
					}
					if (this.IsPrefer)
					{
						this.SprActive.gameObject.SetActive(true);
					}
					else
					{
						this.SprActive.gameObject.SetActive(false);
					}
				}
				yield return TGUtil.WaitForEndOfFrame;
			}
			yield break;
		}
	}

	/// <summary>
	/// Awake stores the window here; Instance casts the target, so it is null until an Awake has
	/// run.
	/// </summary>
	private static WeakReference s_Instance = new WeakReference(null);

	/// <summary>
	/// Matches the count of usable recommended supporters that Initialize stops at.
	/// </summary>
	private const int RecommendMaxCNT = 5;

	[NonSerialized]
	[HideInInspector]
	public GameObject FriendInfoRoot;

	public TGListView m_ListView;

	/// <summary>
	/// Index 0 is always null, the empty row; OnGetItemCount and OnUpdateItem read this list
	/// directly.
	/// </summary>
	public List<TGUserData> SlotList = new List<TGUserData>();

	private int StageIndex;

	[NonSerialized]
	[HideInInspector]
	public TGWndBattleSupportSelect.FriendInfoMode CurMode;

	private GameObject SupporterDefaultPrefab;

	private UIButton BtnStatToggle;

	private UIButton BtnSortConfig;

	private UILabel lblSortInfo;

	[NonSerialized]
	[HideInInspector]
	public UIButton NextBtn;

	/// <summary>
	/// Flipped by OnStatToggle and read by every row in RefreshStat.
	/// </summary>
	private bool IsInfoMode;

	/// <summary>
	/// Row saved by OnSelectHero so that OnSelectHeroGo can read it once the transition finishes.
	/// </summary>
	private TGWndBattleSupportSelect.SupporterPrefabClass OnSelectHeroGoslot;

	public TGEnums.StatTypes eCurStat = TGEnums.StatTypes.HP;

	/// <summary>
	/// Holds at most one entry, because CanToggleThis clears it before adding.
	/// </summary>
	private Dictionary<TGWndBattleSupportSelect.SupporterPrefabClass, TGUserData> SelectedFriends = new Dictionary<TGWndBattleSupportSelect.SupporterPrefabClass, TGUserData>();

	public static TGWndBattleSupportSelect Instance
	{
		get
		{
			return (TGWndBattleSupportSelect)TGWndBattleSupportSelect.s_Instance.Target;
		}
	}

	/// <summary>
	/// Returns the single selected friend, or null when nothing is selected.
	/// </summary>
	public TGUserData GetSelectedFriend()
	{
		if (this.SelectedFriends.Count > 0)
		{
			Dictionary<TGWndBattleSupportSelect.SupporterPrefabClass, TGUserData>.ValueCollection.Enumerator enumerator = this.SelectedFriends.Values.GetEnumerator();
			enumerator.MoveNext();
			return enumerator.Current;
		}
		return null;
	}

	/// <summary>
	/// Registers the singleton, attaches the row component to the template and hides it, and
	/// connects the list view callbacks.
	/// </summary>
	private void Awake()
	{
		TGWndBattleSupportSelect.s_Instance.Target = this;
		this.FriendInfoRoot = TGUtil.GetChild(base.transform, "root");
		this.SupporterDefaultPrefab = TGUtil.GetChild(base.transform, "Supporter_DefaultPrefab");
		this.BtnStatToggle = TGUtil.GetChild(base.transform, "btn_StatToggle").GetComponent<UIButton>();
		EventDelegate.Set(this.BtnStatToggle.onClick, delegate
		{
			this.OnStatToggle();
		});
		this.BtnSortConfig = TGUtil.GetChild(base.transform, "btn_SortConfig").GetComponent<UIButton>();
		EventDelegate.Set(this.BtnSortConfig.onClick, delegate
		{
			this.OnSortConfig();
		});
		this.lblSortInfo = TGUtil.GetChild(base.transform, "Sort").GetComponentInChildren<UILabel>();
		this.SupporterDefaultPrefab.AddComponent<TGWndBattleSupportSelect.SupporterPrefabClass>();
		this.SupporterDefaultPrefab.SetActive(false);
		this.m_ListView.OnUpdateItem = new Action<int, GameObject>(this.OnUpdateItem);
		this.m_ListView.OnGetItemCount = new Func<int>(this.OnGetItemCount);
	}

	/// <summary>
	/// Always updates the top bar; only isSort rebuilds SlotList and redraws the list.
	/// </summary>
	private void Refresh(bool isSort = false)
	{
		TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIFriendSelect"), Localization.Get("UIFriendSelect"), string.Empty, TGUITopBar.SubType.Type1, false, false);
		if (isSort)
		{
			this.Initialize();
			this.m_ListView.Refresh();
		}
	}

	/// <summary>
	/// Event friends are refreshed before Refresh(true) so that Initialize includes them; selection
	/// and sort stat are reset on every open.
	/// </summary>
	public void ShowFriendInfo(GameObject InPrevWindow, TGWndBattleSupportSelect.FriendInfoMode InMode, int StageIndex)
	{
		TGSettings.Instance.EnterWndFriend();
		this.StageIndex = StageIndex;
		base.Show();
		TGUserManager.Instance.RefreshEventFriends();
		this.CurMode = InMode;
		this.SelectedFriends.Clear();
		this.eCurStat = TGEnums.StatTypes.HP;
		this.FriendInfoRoot.SetActive(true);
		this.Refresh(true);
	}

	public override void OnHome()
	{
		base.OnHome();
	}

	public override void Restore()
	{
		base.Restore();
		this.FriendInfoRoot.SetActive(true);
		this.eCurStat = TGEnums.StatTypes.HP;
		this.SelectedFriends.Clear();
		this.Refresh(true);
	}

	/// <summary>
	/// Only deactivates the root and clears the sub bar; IsActive reads the same root state.
	/// </summary>
	public override void Hide()
	{
		this.FriendInfoRoot.SetActive(false);
		TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false);
	}

	/// <summary>
	/// The window is cleared only on devices without enough memory; otherwise it stays loaded.
	/// </summary>
	public override void Clear()
	{
		if (!TGQualitySelector.Instance.HasEnoughMem)
		{
			base.Clear();
		}
	}

	public void OnAction()
	{
	}

	public void ClearResource()
	{
		this.SelectedFriends.Clear();
	}

	/// <summary>
	/// For a non-null row, OnToggle may record the pick first; a row that shows the disabled sprite
	/// or is flagged disabled then drops the selection and stops there.
	/// </summary>
	public void OnSelectHero(TGWndBattleSupportSelect.SupporterPrefabClass slot)
	{
		if (slot != null)
		{
			slot.OnToggle();
		}
		else
		{
			this.SelectedFriends.Clear();
		}
		if ((slot != null && slot.SpriteDisabled.gameObject.activeSelf) || (slot != null && slot.IsDisable))
		{
			this.SelectedFriends.Clear();
			return;
		}
		this.OnSelectHeroGoslot = slot;
		// The empty row also proceeds here, opening battle ready with no supporter and stopping
		// any voice.
		base.WndSceneTransitionStart(new TGScreenTransition.TransitionCallBack(this.OnSelectHeroGo));
		if (slot.FriendData != null)
		{
			base.StartCoroutine(this.PlaySupportVoice(slot.FriendData.CharacterInfo.CharacterID));
		}
		else
		{
			TGSoundManager.Instance.StopVoice();
		}
	}

	/// <summary>
	/// Waits half a second before playing the character's voice.
	/// </summary>
	private IEnumerator PlaySupportVoice(int id)
	{
		yield return TGUtil.GetWaitForSeconds(0.5f);
		TGSoundManager.Instance.PlayVoice(id, 20);
		yield break;
	}

	/// <summary>
	/// Transition callback: hides this window and passes the saved row's friend data, or null, to
	/// battle ready.
	/// </summary>
	private void OnSelectHeroGo()
	{
		this.Hide();
		TGWndOpenHelper.Instance.ShowBattleReady(base.gameObject, (!(this.OnSelectHeroGoslot != null)) ? null : this.OnSelectHeroGoslot.FriendData);
	}

	/// <summary>
	/// Refreshing the list re-runs SetInfo on each row, which shows or hides the stat group.
	/// </summary>
	public void OnStatToggle()
	{
		this.IsInfoMode = !this.IsInfoMode;
		if (this.IsInfoMode)
		{
			this.BtnStatToggle.GetComponentInChildren<UILabel>().text = Localization.Get("UICloseInfo");
		}
		else
		{
			this.BtnStatToggle.GetComponentInChildren<UILabel>().text = Localization.Get("UIChangeInfo");
		}
		this.m_ListView.Refresh();
	}

	public void OnSortConfig()
	{
		TGWndOpenHelper.Instance.ShowSortPopup(base.gameObject, TGSortPopup.PopupType.TGWndBattleSupport, TGSettings.Instance.BattleSupportSortType, TGSortPopup.SortBtnTotalType.Level);
	}

	/// <summary>
	/// Only the Atk, Def and HP sort types change eCurStat; any other type keeps the current stat.
	/// The list is rebuilt and the view reset.
	/// </summary>
	public void OnChangeSort()
	{
		if (TGSettings.Instance.BattleSupportSortType == TGSortPopup.SortBtnTotalType.Atk)
		{
			this.eCurStat = TGEnums.StatTypes.ATK;
		}
		else if (TGSettings.Instance.BattleSupportSortType == TGSortPopup.SortBtnTotalType.Def)
		{
			this.eCurStat = TGEnums.StatTypes.DEF;
		}
		else if (TGSettings.Instance.BattleSupportSortType == TGSortPopup.SortBtnTotalType.HP)
		{
			this.eCurStat = TGEnums.StatTypes.HP;
		}
		this.Initialize();
		this.m_ListView.Reset();
	}

	public int GetStatBase(TGEnums.StatTypes InStat, TGUserData FriendData = null, TGHeroes.TGHeroSlot SlotData = null)
	{
		int result = 0;
		if (FriendData != null)
		{
			result = FriendData.CharacterInfo.GetBaseStat(InStat);
		}
		else if (SlotData != null)
		{
			result = SlotData.CharacterInfo.GetBaseStat(InStat);
		}
		return result;
	}

	public TGStagesTable.Stage GetReadyStage()
	{
		return TGStagesTable.Instance.GetStage(this.StageIndex);
	}

	public bool IsActive()
	{
		return this.FriendInfoRoot.activeSelf;
	}

	/// <summary>
	/// Accepts a row only when it has friend data that is usable or an event character, and
	/// replaces the earlier pick. OnToggle ignores the result.
	/// </summary>
	public bool CanToggleThis(TGWndBattleSupportSelect.SupporterPrefabClass friendSlot)
	{
		if (this.CurMode == TGWndBattleSupportSelect.FriendInfoMode.BattleSelect || this.CurMode == TGWndBattleSupportSelect.FriendInfoMode.FieldEventSelect || this.CurMode == TGWndBattleSupportSelect.FriendInfoMode.EventSelect)
		{
			if (friendSlot.FriendData == null || (!friendSlot.FriendData.UsableBattle && !friendSlot.FriendData.EventCharacter))
			{
				return false;
			}
			this.SelectedFriends.Clear();
			if (friendSlot.FriendData != null)
			{
				this.SelectedFriends.Add(friendSlot, friendSlot.FriendData);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Checks the follow count against the maximum before sending; the list refreshes on response
	/// whether or not it succeeded.
	/// </summary>
	public void OnFollow(TGUserData userdata)
	{
		int followCount = 0;
		int followerCount = 0;
		TGUserManager.Instance.UpdateFollowFollowerCnt(out followCount, out followerCount);
		if (TGMasterInfos.Instance.MaxFollowCount > followCount)
		{
			TGUserManager.Instance.ReqOnFollow(userdata.UserUID, delegate(bool Success, TGUserData _userdata)
			{
				this.m_ListView.Refresh();
			});
		}
		else
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get("UIFriendLimitFollow"), TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
		}
	}

	public void OnUnFollow(TGUserData userdata)
	{
		TGUserManager.Instance.ReqOnUnFollow(userdata.UserUID, delegate(bool Success, TGUserData _userdata)
		{
			this.m_ListView.Refresh();
		});
	}

	/// <summary>
	/// Absolute difference, for example (3, 10) gives 7.
	/// </summary>
	private int defvalue(int a, int b)
	{
		if (a > b)
		{
			return a - b;
		}
		return b - a;
	}

	public void Initialize()
	{
		this.SlotList.Clear();
		// Null placeholder for the empty row at index 0.
		this.SlotList.Insert(0, null);
		TGFormationsTable.Formation formation = TGFormationsTable.Instance.GetFormation(TGMasterInfos.Instance.GetCurrentPartyInfo(false).PartyFormation);
		int friendSlot = TGFormationsTable.Instance.GetFriendSlot(TGMasterInfos.Instance.GetCurrentPartyInfo(false).PartyFormation);
		List<TGUserData> list = new List<TGUserData>(TGUserManager.Instance.RecommendedFriends.Values);
		List<TGUserData> list2 = new List<TGUserData>(TGUserManager.Instance.Friends.Values);
		// Orders recommended users by closeness of master experience to the player's: with 1000
		// for the player, 900 (diff 100) sorts before 1500 (diff 500).
		list.Sort((TGUserData s1, TGUserData s2) => this.defvalue(s1.MasterExp, TGMasterInfos.Instance.MasterExp).CompareTo(this.defvalue(s2.MasterExp, TGMasterInfos.Instance.MasterExp)));
		using (List<TGUserData>.Enumerator enumerator = list.GetEnumerator())
		{
			int num = 0;
			// Stops once five usable non-friends are counted; unusable ones are still added but
			// not counted, so the list can hold more than five recommended users.
			while (enumerator.MoveNext() && num < 5)
			{
				// Users who are already friends are skipped, so they are not listed twice.
				if (!TGUserManager.Instance.Friends.ContainsKey(enumerator.Current.UserUID))
				{
					if (enumerator.Current.UsableBattle)
					{
						num++;
					}
					list2.Add(enumerator.Current);
				}
			}
		}
		// Event friends go first, but the sort below can reorder them.
		list2.InsertRange(0, TGUserManager.Instance.EventFriends);
		// Sorts the list in place through the ref and returns the text shown in the sort label.
		this.lblSortInfo.text = TGSortPopup.UserDataSort(ref list2, TGSettings.Instance.BattleSupportSortType);
		for (int i = 0; i < list2.Count; i++)
		{
			// A user is kept only when both IsJobFilter and IsAttributeFilter return false.
			if (!TGSortPopup.IsJobFilter(list2[i].CharacterInfo.Table.Job, TGSortPopup.PopupType.TGWndBattleSupport) && !TGSortPopup.IsAttributeFilter(list2[i].CharacterInfo.Attribute, TGSortPopup.PopupType.TGWndBattleSupport))
			{
				this.SlotList.Add(list2[i]);
			}
		}
	}

	public void OnUpdateItem(int index, GameObject go)
	{
		go.GetComponent<TGWndBattleSupportSelect.SupporterPrefabClass>().SetInfo(this.SlotList[index]);
	}

	public int OnGetItemCount()
	{
		return this.SlotList.Count;
	}
}
