/*
 * Shows one sub or daily quest in a popup: town, name, difficulty, description, reward, plus
 * Accept, Give Up and Complete buttons that depend on the quest state. Show resolves the quest and
 * Refresh draws it; Refresh runs again on Restore and after the server confirms a give-up.
 * Starting outside a town, and completing, both go through a relocation step: find the building
 * and grid cell of the quest's owner NPC, reserve the quest, rewrite the player's location to that
 * town, send a move request, and on success switch to the town scene. The last awakened window is
 * reachable through Instance.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class TGWndSubQuestDetail : TGWndBase
{
	/// <summary>
	/// Casts the weak reference's target, so this is null until Awake has run or once the window
	/// has been collected.
	/// </summary>
	public static TGWndSubQuestDetail Instance
	{
		get
		{
			return (TGWndSubQuestDetail)TGWndSubQuestDetail.s_Instance.Target;
		}
	}

	private void Awake()
	{
		TGWndSubQuestDetail.s_Instance.Target = this;
		base.IsPopup = true;
		this.Root = TGUtil.GetChild(base.transform, "root");
		this.PopupRoot = TGUtil.GetChild(base.transform, "PopupRoot");
	}

	/// <summary>
	/// Regular quests are searched first and daily quests only when that fails; Refresh reads
	/// RelQuest.State with no null check, so the index must name a quest in one of the two lists.
	/// </summary>
	public void Show(int InRelQuestIndex, bool InIsTown, int InRelTownIndex)
	{
		base.Show();
		this.IsTown = InIsTown;
		this.RelTownIndex = InRelTownIndex;
		this.RelQuestIndex = InRelQuestIndex;
		this.RelQuest = TGEventManager.Instance.GetQuest(this.RelQuestIndex);
		if (this.RelQuest == null)
		{
			this.RelQuest = TGEventManager.Instance.GetDailyQuest(this.RelQuestIndex);
		}
		this.Refresh();
	}

	public override void OnBack()
	{
		TGUITopBar.Instance.OnBackCallback();
	}

	/// <summary>
	/// Replays the pop-in: PopupRoot grows from scale (0,0,1) to one over 0.2 seconds, easing out,
	/// and because ignoreTimeScale is false the tween follows Time.timeScale.
	/// </summary>
	public override void Restore()
	{
		base.Restore();
		this.Root.SetActive(true);
		this.PopupRoot.transform.localScale = new Vector3(0f, 0f, 1f);
		UITweener tweener = TweenScale.Begin(this.PopupRoot, 0.2f, Vector3.one);
		tweener.ignoreTimeScale = false;
		tweener.method = UITweener.Method.EaseOut;
		this.Refresh();
	}

	/// <summary>
	/// Passing false clears the top bar's sub bar that this window may have shown.
	/// </summary>
	public override void Hide()
	{
		base.Hide();
		TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false);
		this.Root.SetActive(false);
	}

	/// <summary>
	/// Condition elements are gathered in element order, and the quest counts as completable only
	/// while in progress when the last condition is a TownNodeArrive whose Progress equals
	/// CurProgress; for example, conditions at progress 1, 2, 3 with the third being TownNodeArrive
	/// and CurProgress 3 give a Complete button.
	/// </summary>
	private void Refresh()
	{
		bool canComplete = false;
		if (this.RelQuest.State == TGQuest.QuestState.Processs)
		{
			List<TGEventElementCondition> conditions = new List<TGEventElementCondition>();
			for (int i = 0; i < this.RelQuest.Elements.Count; i++)
			{
				TGEventElementCondition condition = this.RelQuest.Elements[i] as TGEventElementCondition;
				if (condition != null)
				{
					conditions.Add(condition);
				}
			}
			if (conditions.Count > 0)
			{
				int index = conditions.Count - 1;
				if (conditions[index].Progress == this.RelQuest.CurProgress && conditions[index].type == TGEventElementCondition.ConditionType.TownNodeArrive)
				{
					canComplete = true;
				}
			}
		}
		TGTownsTable.Town town = TGTownsTable.Instance.GetTown(this.RelQuest.TownIndex);
		TGUtil.GetChild(base.transform, "lblTownName").GetComponent<UILabel>().text = town.NameSID;
		TGUtil.GetChild(base.transform, "lblQuestName").GetComponent<UILabel>().text = this.RelQuest.Name;
		TGUtil.GetChild(base.transform, "lblDifficulty").GetComponent<UILabel>().text = this.RelQuest.Difficulty.ToString();
		TGUtil.GetChild(base.transform, "lblQuestDesc").GetComponent<UILabel>().text = Localization.Get(this.RelQuest.DescDetail);
		int rewardItemIndex = 0;
		int rewardCount = 0;
		// An item index of -1 means no reward: the icon is cleared, the count shows "-" and the
		// name is blank.
		this.RelQuest.GetRewarItemInfo(out rewardItemIndex, out rewardCount);
		if (rewardItemIndex == -1)
		{
			TGUtil.GetChild(base.transform, "sprRewardIcon").GetComponent<UITexture>().mainTexture = null;
			TGUtil.GetChild(base.transform, "lblCount").GetComponent<UILabel>().text = "-";
			TGUtil.GetChild(base.transform, "lblRewardName").GetComponent<UILabel>().text = string.Empty;
		}
		else
		{
			TGItemsTable.Item item = TGItemsTable.Instance.GetItem(rewardItemIndex);
			TGUtil.GetChild(base.transform, "sprRewardIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(item.Icon);
			TGUtil.GetChild(base.transform, "lblCount").GetComponent<UILabel>().text = rewardCount.ToString();
			TGUtil.GetChild(base.transform, "lblRewardName").GetComponent<UILabel>().text = item.NameSID;
		}
		UIButton btnConfirm = TGUtil.GetChild(base.transform, "btnConfirm").GetComponent<UIButton>();
		UIButton btnGiveUp = TGUtil.GetChild(base.transform, "btnGiveup").GetComponent<UIButton>();
		UIButton btnComplete = TGUtil.GetChild(base.transform, "btnComplete").GetComponent<UIButton>();
		// The same button objects are reused on every refresh, so the layout is reset first: Give
		// Up centred at y -240 and Complete hidden; only a completable in-progress quest splits
		// them to x -150 and 150.
		btnGiveUp.transform.localPosition = new Vector3(0f, -240f, 0f);
		btnComplete.gameObject.SetActive(false);
		// State None shows only Accept, Processs shows Give Up (plus Complete when allowed), and
		// any other state hides both.
		if (this.RelQuest.State == TGQuest.QuestState.None)
		{
			btnConfirm.gameObject.SetActive(true);
			btnGiveUp.gameObject.SetActive(false);
			// Handlers are cleared before adding so repeated refreshes leave exactly one. NGUI's
			// EventDelegate finds the method by name, so renaming OnQuestSelected, OnCompleteQuest
			// or OnGiveUpQuest silently unbinds the button.
			btnConfirm.onClick.Clear();
			EventDelegate onConfirm = new EventDelegate(this, "OnQuestSelected");
			btnConfirm.onClick.Add(onConfirm);
		}
		else if (this.RelQuest.State == TGQuest.QuestState.Processs)
		{
			if (canComplete)
			{
				btnGiveUp.transform.localPosition = new Vector3(-150f, -240f, 0f);
				btnComplete.transform.localPosition = new Vector3(150f, -240f, 0f);
				btnComplete.gameObject.SetActive(true);
				btnComplete.onClick.Clear();
				EventDelegate onComplete = new EventDelegate(this, "OnCompleteQuest");
				btnComplete.onClick.Add(onComplete);
			}
			else
			{
				btnGiveUp.transform.localPosition = new Vector3(0f, -240f, 0f);
			}
			btnConfirm.gameObject.SetActive(false);
			btnGiveUp.gameObject.SetActive(true);
			btnGiveUp.onClick.Clear();
			EventDelegate onGiveUp = new EventDelegate(this, "OnGiveUpQuest");
			btnGiveUp.onClick.Add(onGiveUp);
		}
		else
		{
			btnConfirm.gameObject.SetActive(false);
			btnGiveUp.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Checks run in order: the quest must be startable, no other sub quest may be active, and then
	/// a player already in town starts at once; elsewhere a confirm dialog naming the quest's town
	/// leads to OnStartQuestConfirm.
	/// </summary>
	public void OnQuestSelected()
	{
		if (this.RelQuest.Type != TGQuest.QuestType.SubQuest && this.RelQuest.Type != TGQuest.QuestType.Daily)
		{
			return;
		}
		if (this.RelQuest.State == TGQuest.QuestState.None)
		{
			if (!this.RelQuest.IsCanStart())
			{
				TGWndOpenHelper.Instance.ShowConfirmWnd("UIQuest", "UIMsgQuestCannotStart", TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
			}
			else if (TGEventManager.Instance.HasActiveSubQuest())
			{
				TGWndOpenHelper.Instance.ShowConfirmWnd("UIQuest", "UIMsgAnotherQuestProgressing", TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
			}
			else if (this.IsTown)
			{
				TGUITopBar.Instance.CloseAllWnds();
				TGMasterInfos.SetDifficulty(TGMasterLocationInfo.Instance.CurFieldIndex, this.RelQuest.Difficulty);
				// Hosting the coroutine on the event manager keeps it running even if closing the
				// windows deactivates this one, since Unity stops coroutines on inactive objects.
				TGEventManager.Instance.StartCoroutine(this.RelQuest.StartQuest(true));
			}
			else
			{
				TGWndOpenHelper.Instance.ShowConfirmWnd("UIQuest", string.Format(Localization.Get("UITextStartQuest"), Localization.Get(TGTownsTable.Instance.GetTown(this.RelQuest.GetInt("TownIndex", -1)).NameSID)), TGUIMsg.MsgType.OK_CANCEL, new TGUIMsg.OkDelegate(this.OnStartQuestConfirm), null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
			}
		}
		else if (this.RelQuest.State == TGQuest.QuestState.Processs)
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd("UIQuest", "UIMsgQuestProgressing", TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
		}
	}

	/// <summary>
	/// Relocates the player to the owner NPC of the quest so the quest can begin in town;
	/// OnResetPosToTown finishes the move once the server answers.
	/// </summary>
	private void OnStartQuestConfirm()
	{
		if (this.RelQuest.Type != TGQuest.QuestType.SubQuest && this.RelQuest.Type != TGQuest.QuestType.Daily)
		{
			return;
		}
		int ownerIndex = this.RelQuest.GetInt("Owner", -1);
		if (this.RelQuest == null)
		{
			return;
		}
		if (ownerIndex == -1)
		{
			return;
		}
		TGTownsTable.Town town = TGTownsTable.Instance.GetTown(this.RelQuest.GetInt("TownIndex", -1));
		if (town == null)
		{
			return;
		}
		int buildingIndex = -1;
		int gridPosIndex = -1;
		// Stops at the first building holding an NPC whose NPCIndex equals Owner; the inner break
		// only leaves the NPC loop, and the buildingIndex check leaves the outer one. If no NPC
		// matches, both indices stay -1 and are passed on as they are.
		using (Dictionary<int, TGTownbuildingsTable.TownBuilding>.Enumerator enumerator = TGTownbuildingsTable.Instance.TownBuildings.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				int i = 0;
				while (i < enumerator.Current.Value.NPCS.NPCs.Count)
				{
					KeyValuePair<int, TGTownbuildingsTable.TownBuilding> current = enumerator.Current;
					if (current.Value.NPCS.NPCs[i].NPCIndex == ownerIndex)
					{
						KeyValuePair<int, TGTownbuildingsTable.TownBuilding> current2 = enumerator.Current;
						Vector2 gridPos = current2.Value.NPCS.NPCs[i].GridPos;
						KeyValuePair<int, TGTownbuildingsTable.TownBuilding> current3 = enumerator.Current;
						buildingIndex = current3.Value.Index;
						// The grid coordinates are truncated to int before being packed into one
						// position value.
						gridPosIndex = TGNavGridHelper.ComposePos((int)gridPos[0], (int)gridPos[1]);
						break;
					}
					i++;
				}
				if (buildingIndex != -1)
				{
					break;
				}
			}
		}
		// All location fields are written before SendMovePacket: in town, not in a dungeon field,
		// on the town's attached field, at the town's node, at the owner NPC's cell.
		TGEventManager.Instance.SetReservedQuest(this.RelQuest);
		TGMasterLocationInfo.Instance.IsInTown = true;
		TGMasterLocationInfo.Instance.IsInDungeonField = false;
		TGMasterLocationInfo.Instance.CurFieldIndex = town.AttachField;
		TGMasterLocationInfo.Instance.CurFieldNodeIndex = town.Index;
		TGMasterLocationInfo.Instance.CurTownNodeIndex = TGMasterLocationInfo.ComposeTownNodeIndex(buildingIndex, gridPosIndex);
		TGMasterLocationInfo.Instance.SendMovePacket(new TGWWW.OnResponseDelegate(this.OnResetPosToTown));
	}

	/// <summary>
	/// On success the difficulty is stored for the field just set as current, then the town scene
	/// loads; on failure nothing further happens here and the location fields stay as written.
	/// </summary>
	private void OnResetPosToTown(bool Success, JsonData Recv)
	{
		if (Success)
		{
			TGMasterInfos.SetDifficulty(TGMasterLocationInfo.Instance.CurFieldIndex, this.RelQuest.Difficulty);
			TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_TOWN));
		}
	}

	/// <summary>
	/// Takes the same relocation path as OnStartQuestConfirm, without the quest type check; nothing
	/// here changes the quest's state.
	/// </summary>
	private void OnCompleteQuest()
	{
		int ownerIndex = this.RelQuest.GetInt("Owner", -1);
		if (this.RelQuest == null)
		{
			return;
		}
		if (ownerIndex == -1)
		{
			return;
		}
		TGTownsTable.Town town = TGTownsTable.Instance.GetTown(this.RelQuest.GetInt("TownIndex", -1));
		if (town == null)
		{
			return;
		}
		int buildingIndex = -1;
		int gridPosIndex = -1;
		using (Dictionary<int, TGTownbuildingsTable.TownBuilding>.Enumerator enumerator = TGTownbuildingsTable.Instance.TownBuildings.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				int i = 0;
				while (i < enumerator.Current.Value.NPCS.NPCs.Count)
				{
					KeyValuePair<int, TGTownbuildingsTable.TownBuilding> current = enumerator.Current;
					if (current.Value.NPCS.NPCs[i].NPCIndex == ownerIndex)
					{
						KeyValuePair<int, TGTownbuildingsTable.TownBuilding> current2 = enumerator.Current;
						Vector2 gridPos = current2.Value.NPCS.NPCs[i].GridPos;
						KeyValuePair<int, TGTownbuildingsTable.TownBuilding> current3 = enumerator.Current;
						buildingIndex = current3.Value.Index;
						gridPosIndex = TGNavGridHelper.ComposePos((int)gridPos[0], (int)gridPos[1]);
						break;
					}
					i++;
				}
				if (buildingIndex != -1)
				{
					break;
				}
			}
		}
		TGEventManager.Instance.SetReservedQuest(this.RelQuest);
		TGMasterLocationInfo.Instance.IsInTown = true;
		TGMasterLocationInfo.Instance.IsInDungeonField = false;
		TGMasterLocationInfo.Instance.CurFieldIndex = town.AttachField;
		TGMasterLocationInfo.Instance.CurFieldNodeIndex = town.Index;
		TGMasterLocationInfo.Instance.CurTownNodeIndex = TGMasterLocationInfo.ComposeTownNodeIndex(buildingIndex, gridPosIndex);
		TGMasterLocationInfo.Instance.SendMovePacket(new TGWWW.OnResponseDelegate(this.OnResetPosToTown));
	}

	/// <summary>
	/// Only a quest in progress may be given up; otherwise an OK message explains why, and the
	/// confirm dialog routes to OnGiveUpQuestConfirm.
	/// </summary>
	private void OnGiveUpQuest()
	{
		if (this.RelQuest.Type != TGQuest.QuestType.SubQuest && this.RelQuest.Type != TGQuest.QuestType.Daily)
		{
			return;
		}
		if (this.RelQuest == null || this.RelQuest.State != TGQuest.QuestState.Processs)
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd("UIQuest", "UIMsgQuestCannotGiveUp", TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
		}
		else
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd("UIQuest", string.Format(Localization.Get("UITextGiveUpQuest"), this.RelQuest.Name), TGUIMsg.MsgType.OK_CANCEL, new TGUIMsg.OkDelegate(this.OnGiveUpQuestConfirm), null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
		}
	}

	/// <summary>
	/// Sub quests are deleted by Index, daily quests are given up by questID, and both replies go
	/// to OnResponseQuestDelete.
	/// </summary>
	private void OnGiveUpQuestConfirm()
	{
		if (this.RelQuest.Type == TGQuest.QuestType.SubQuest)
		{
			TGWWW.Instance.RequestHttp(new TGPacketQuestDelete(this.RelQuest.Index), new TGWWW.OnResponseDelegate(this.OnResponseQuestDelete), true);
		}
		else if (this.RelQuest.Type == TGQuest.QuestType.Daily)
		{
			TGWWW.Instance.RequestHttp(new TGPacketDailyQuestGiveUp(this.RelQuest.questID), new TGWWW.OnResponseDelegate(this.OnResponseQuestDelete), true);
		}
	}

	/// <summary>
	/// The quest is reset locally and the buttons redrawn only when the request succeeded and the
	/// server's "ret" is true.
	/// </summary>
	private void OnResponseQuestDelete(bool Success, JsonData Recv)
	{
		if (Success)
		{
			if ((bool)Recv["ret"])
			{
				TGEventManager.Instance.ResetQuest(this.RelQuest);
				this.Refresh();
			}
		}
	}

	private GameObject Root;

	private GameObject PopupRoot;

	private TGQuest RelQuest;

	private bool IsTown;

	/// <summary>
	/// -1 marks no quest or town chosen yet.
	/// </summary>
	private int RelQuestIndex = -1;

	private int RelTownIndex = -1;

	private static WeakReference s_Instance = new WeakReference(null);
}
