/*
 * Shows a pop-up for one quest in one of two modes and, in the normal mode, can send the player to
 * the quest's owner NPC. Show stores the index and mode, scales the panel in, chooses which
 * buttons are visible and calls Refresh. In scenario mode Refresh reads the current condition of
 * the quest; in normal mode it reads the quest and its town to fill the labels and the reward
 * icon. The complete button runs OnComplete, which finds the owner NPC's building and grid cell,
 * writes the new location and sends a move packet; a successful reply starts the change to the
 * town scene. QuestIndex and RelCondition are shared between these calls, so Show must run before
 * Refresh or OnComplete.
 */
using UnityEngine;
using System.Collections.Generic;

public class TGWndSubQuestComplete : TGWndBase
{
    #region Ref

    /// <summary>
    /// Set in the inspector; every control is looked up under it, and its active state is what
    /// IsShow reports and Hide turns off.
    /// </summary>
    public GameObject Root;
    GameObject PopupRoot;

    UIButton btnOk;
    UIButton btnComplete;
    UIButton btnAfterComplete;
    UIButton btnClose;

    UILabel lblLocalName;
    UILabel lblLocalText;

    UILabel lblDifficulty;

    UITexture RewardIcon;
    UILabel lblRewardCount;
    UILabel lblRewardName;
    UILabel lblQestDesc;

    #endregion

    /// <summary>
    /// Picked by Show in scenario mode and read by Refresh there; in normal mode it is left over
    /// from earlier calls and not read.
    /// </summary>
    TGEventElementCondition RelCondition;

    /// <summary>
    /// The singleton is registered first, then the child widgets are cached by name.
    /// EventDelegate.Set replaces any earlier handlers, so running Awake again does not stack
    /// callbacks.
    /// </summary>
    void Awake()
	{
		s_Instance.Target = this;

		PopupRoot = TGUtil.GetChild(this.transform, "PopupRoot");

		btnOk = TGUtil.GetChild(Root.transform, "btnok").GetComponent<UIButton>();
        btnComplete = TGUtil.GetChild(Root.transform, "btnComplete").GetComponent<UIButton>();
		btnAfterComplete = TGUtil.GetChild(Root.transform, "btnComplete_1").GetComponent<UIButton>();
		btnClose = TGUtil.GetChild(Root.transform, "POPUP_Btn_Close").GetComponent<UIButton>();
        lblLocalName = TGUtil.GetChild(Root.transform, "lblTownName").GetComponent<UILabel>();
        lblLocalText = TGUtil.GetChild(Root.transform, "lblQuestName").GetComponent<UILabel>();
        lblDifficulty = TGUtil.GetChild(Root.transform, "lblDifficulty").GetComponent<UILabel>();
        RewardIcon = TGUtil.GetChild(Root.transform, "Reward", "sprRewardIcon").GetComponent<UITexture>();
        lblRewardCount = TGUtil.GetChild(Root.transform, "Reward", "lblCount").GetComponent<UILabel>();
        lblRewardName = TGUtil.GetChild(Root.transform, "Reward", "lblRewardName").GetComponent<UILabel>();
        lblQestDesc = TGUtil.GetChild(Root.transform, "lblQuestDesc").GetComponent<UILabel>();

		EventDelegate.Set(btnOk.onClick, () =>
        {
			OnClose();
		});

		EventDelegate.Set(btnComplete.onClick, () =>
		{
			OnComplete();
		});

		EventDelegate.Set(btnAfterComplete.onClick, () =>
		{
			OnClose();
		});

        EventDelegate.Set(btnClose.onClick, () =>
        {
			OnClose();
		});

        IsPopup = true;
    }
    /// <summary>
    /// -1 means no quest; OnClose puts it back so GetQuest finds nothing afterwards.
    /// </summary>
    int QuestIndex = -1;
    bool isSenario = false;
    public bool IsShow()
    {
        return Root.activeSelf;
    }
    public void Show(int questIndex, bool InisSenario)
    {
        isSenario = InisSenario;
        QuestIndex = questIndex;
        Root.SetActive(true);

        // The panel starts at zero scale and grows to full size over 0.2 seconds; with
        // ignoreTimeScale off the tween follows Time.timeScale, so it stalls while the game runs
        // at time scale zero.
        PopupRoot.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
        UITweener tweener = TweenScale.Begin(PopupRoot, 0.2f, Vector3.one);
        tweener.ignoreTimeScale = false;
        tweener.method = UITweener.Method.EaseOut;


        // Scenario mode uses only the first condition for the current progress; an empty list or a
        // null first entry closes the window before any label is written, and only the OK button
        // stays visible.
        if (isSenario)
        {
            TGQuest relquest = TGEventManager.Instance.GetQuest(questIndex);
            List<TGEventElementCondition> nowCond = relquest.FindCondition(relquest.CurProgress);

            if (nowCond.Count < 1)
            {
                OnClose();
                return;
            }

            RelCondition = nowCond[0];
            if (RelCondition == null)
            {
                OnClose();
                return;
            }

            btnOk.gameObject.SetActive(true);
            btnComplete.gameObject.SetActive(false);
            btnAfterComplete.gameObject.SetActive(false);
        }
        else
        {
            // Normal mode hides OK and shows both complete buttons; the second one only closes the
            // window.
            btnOk.gameObject.SetActive(false);
            btnComplete.gameObject.SetActive(true);
            btnAfterComplete.gameObject.SetActive(true);
        }
        Refresh();
    }

    public void Refresh()
    {
        // Returns quietly when neither the regular nor the daily list holds QuestIndex, so the
        // labels keep the previous contents.
        if(GetQuest() == null)
        {
            return;
        }

        if (isSenario)
        {
            TGQuest relquest = RelCondition.quest;
            int item_id = 0;
            int item_count = 0;
            relquest.GetConditionReward(ref item_id, ref item_count, RelCondition);

            // An item id of -1 means no reward, and the icon and both reward labels are cleared.
            // Otherwise the item's icon, "X" plus the count (a count of 3 gives "X3") and its
            // localized name are shown.
            if (item_id == -1)
            {
                RewardIcon.mainTexture = null;
                lblRewardCount.text = string.Empty;
                lblRewardName.text = string.Empty;
            }
            else
            {
                TGItemsTable.Item targetItemTable = TGItemsTable.Instance.GetItem(item_id);
                RewardIcon.mainTexture = TGUtil.GetCommonItemIconTexture(targetItemTable.Icon);
                lblRewardCount.text = "X" + item_count.ToString();
                lblRewardName.text = Localization.Get(targetItemTable.NameSID);
            }

            lblLocalName.text = Localization.Get(relquest.Name);
            lblLocalText.text = Localization.Get(relquest.Desc);
            lblDifficulty.text = string.Empty;
            lblQestDesc.text = Localization.Get(RelCondition.GetString("Desc", string.Empty));
        }
        else
        {
            TGQuest quest = GetQuest();
            TGTownsTable.Town relTown = TGTownsTable.Instance.GetTown(quest.TownIndex);

            // Labels change only when the quest's town exists; otherwise the earlier contents
            // remain.
            if (relTown != null)
            {
                //Reward
                int item_id = 0;
                int item_count = 0;
                quest.GetRewarItemInfo(out item_id, out item_count);

                if (item_id == -1)
                {
                    RewardIcon.mainTexture = null;
                    lblRewardCount.text = string.Empty;
                    lblRewardName.text = string.Empty;
                }
                else
                {
                    TGItemsTable.Item targetItemTable = TGItemsTable.Instance.GetItem(item_id);
                    RewardIcon.mainTexture = TGUtil.GetCommonItemIconTexture(targetItemTable.Icon);
                    lblRewardCount.text = "X" + item_count.ToString();
                    lblRewardName.text = Localization.Get(targetItemTable.NameSID);
                }

                lblLocalName.text = Localization.Get(relTown.NameSID);
                lblLocalText.text = Localization.Get(quest.Name);
                lblDifficulty.text = quest.Difficulty.ToString();
                lblQestDesc.text = Localization.Get(quest.DescDetail);
            }
        }
    }

    public override void Hide()
    {
        Root.SetActive(false);
    }

    /// <summary>
    /// Looks in the regular quest list first and falls back to the daily list with the same index,
    /// so a regular quest wins over a daily one with the same number.
    /// </summary>
    TGQuest GetQuest()
    {
        TGQuest quest = TGEventManager.Instance.GetQuest(QuestIndex);
        if (quest == null)
        {
            quest = TGEventManager.Instance.GetDailyQuest(QuestIndex);
		}

        return quest;
    }

	//완료 시 해당 NPC한테 이동
    void OnComplete()
    {
		// Only sub and daily quests that have an "Owner" NPC and a known "TownIndex" move the
		// player; every other case returns without closing the window.
		TGQuest quest = GetQuest();

		if (quest == null)
		{
			return;
		}
		
		if (quest.Type != TGQuest.QuestType.SubQuest && quest.Type != TGQuest.QuestType.Daily)
		{
			return;
		}
        
        int owner = quest.GetInt("Owner", -1);

        if(quest == null || owner == -1)
        {
            return;
        }
		TGTownsTable.Town town = TGTownsTable.Instance.GetTown(quest.GetInt("TownIndex", -1));
		if(town == null)
        {
			return;
		}
		//NPC Index -> Position.
		int reset_townIndex = -1;
		int reset_NodeIndex = -1;
		// Scans every town building's NPC list for the owner. The inner break ends that list and
		// the outer check ends the scan at the first match. If no NPC matches, both indexes stay
		// -1 and go into the composed town node unchanged.
		foreach (var elem in TGTownbuildingsTable.Instance.TownBuildings)
		{
			for(int i =0;i < elem.Value.NPCS.NPCs.Count;i++)
			{
				if(elem.Value.NPCS.NPCs[i].NPCIndex == owner)
				{
					Vector2 pos = elem.Value.NPCS.NPCs[i].GridPos;
					reset_townIndex = elem.Value.Index;
					reset_NodeIndex = TGNavGridHelper.ComposePos((int)pos[0], (int)pos[1]);
					break;
				}
			}
			if(reset_townIndex != -1)
				break;
		}

		// The quest is reserved before the move is sent, and the window closes straight away
		// instead of waiting for the reply.
		TGEventManager.Instance.SetReservedQuest(quest);
		//set position
		TGMasterLocationInfo.Instance.IsInTown = true;
		TGMasterLocationInfo.Instance.IsInDungeonField = false;
		TGMasterLocationInfo.Instance.CurFieldIndex = town.AttachField;
		TGMasterLocationInfo.Instance.CurFieldNodeIndex = town.Index;
		TGMasterLocationInfo.Instance.CurTownNodeIndex = TGMasterLocationInfo.ComposeTownNodeIndex(reset_townIndex, reset_NodeIndex);
		TGMasterLocationInfo.Instance.SendMovePacket(OnResetPosToTown);
        OnClose();
	}
	/// <summary>
	/// Receives the move packet's result. Only a success starts the transition to the town scene;
	/// the coroutine runs on the scene manager rather than on this window. A failure does nothing
	/// more, because the window is already hidden.
	/// </summary>
	void OnResetPosToTown(bool Success, LitJson.JsonData Recv)
	{
		if (Success)
		{
			TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_TOWN));
		}
	}

    void OnClose()
    {
        QuestIndex = -1;
        Hide();
    }
    #region Singleton

    /// <summary>
    /// Returns null until Awake has stored an instance; the weak reference does not by itself keep
    /// the window alive.
    /// </summary>
    static public TGWndSubQuestComplete Instance
    {
        get
        {
            return (TGWndSubQuestComplete)s_Instance.Target;
        }
    }
    static System.WeakReference s_Instance = new System.WeakReference(null);

    #endregion
}
