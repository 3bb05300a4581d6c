/*
 * Shows the sub quests and daily quests that can be started in one town, optionally limited to one
 * NPC and always filtered by one dungeon difficulty. Show or Restore activates the root and calls
 * Refresh, which rebuilds CurActiveQuests from the event manager's per-town dictionaries, sorts it
 * and resets the list view. The list view then pulls rows back through OnGetItemCount and
 * OnUpdateItem, and UpdateQuestSlot formats each row by quest state. Picking a row opens the quest
 * detail window, and the difficulty button cycles CurDifficulty and refreshes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class TGWndSubQuest : TGWndBase
{
	public TGListView m_ListView;
	
	private GameObject Root;							// root object (child)
	private UILabel LblEmpty;
	private List<GameObject> RaidSlots = new List<GameObject>();
	
	private UIButton DifficultyBtn;
	
	/// <summary>
	/// Weak reference to the most recently awakened window, so the static accessor does not by
	/// itself keep the window alive.
	/// </summary>
	static private WeakReference s_Instance = new WeakReference(null);
	
	private TGQuest SelQuest;
	/// <summary>
	/// -1 means no NPC filter; any other value keeps only quests whose NPCIndex matches.
	/// </summary>
	private int QuestOwner = -1;
	/// <summary>
	/// Key into both per-town quest dictionaries and into TGTownsTable; also passed on to the
	/// detail window.
	/// </summary>
	private int RelTownIndex = -1;
	private bool IsTown;
	/// <summary>
	/// Backing data for m_ListView; OnUpdateItem indexes it directly, so it should only change
	/// inside Refresh, right before m_ListView.Reset.
	/// </summary>
	private List<TGQuest> CurActiveQuests = new List<TGQuest>();
	private TGEnums.DungeonDifficulty CurDifficulty;
	
	
	//===============================================================================================================
	// Overrides WndBase Functions
	//===============================================================================================================
	void Awake()
	{
		// Registered first, so Instance resolves as soon as the window has awakened.
		s_Instance.Target = this;
		
		Root = TGUtil.GetChild ( transform, "root" );
		LblEmpty = TGUtil.GetChild ( transform, "lbl_Empty" ).GetComponent<UILabel>();

        
		DifficultyBtn = TGUtil.GetChild(transform, "btn_Normal").GetComponent<UIButton>();
        // Clearing first leaves OnToggleDiff as the only click handler, even if the prefab had
        // others bound.
        DifficultyBtn.onClick.Clear();
        DifficultyBtn.onClick.Add(new EventDelegate(this, "OnToggleDiff"));
               
        Root.SetActive ( false );

		// The callbacks must be wired before the first Refresh, because Reset makes the list view
		// query them.
		m_ListView.OnUpdateItem = OnUpdateItem;
		m_ListView.OnGetItemCount = OnGetItemCount;
	}
	
	void OnDestroy ()
	{
		m_ListView = null;
	}

	public void OnUpdateItem(int index, GameObject go)
	{
		// The index comes from the list view, which is bounded by OnGetItemCount, so it stays
		// inside CurActiveQuests.
		UpdateQuestSlot(CurActiveQuests[index], go);
	}

	public int OnGetItemCount()
	{
		return CurActiveQuests.Count;
	}

	public bool IsShow ()
	{
		return Root.activeSelf;
	}
	
	public void Show(GameObject InPrevWindow, bool InIsTown, int owner = -1, int townIndex = -1)
	{
		base.Show ();
		Root.SetActive ( true );
		IsTown = InIsTown;	

		QuestOwner = owner;

		// In town mode the town index comes from the current field node, and the townIndex
		// argument is ignored.
		if(IsTown)
		{
			RelTownIndex = TGMasterLocationInfo.Instance.CurFieldNodeIndex;
		}
		else
		{
			RelTownIndex = townIndex;
		}

        // The difficulty is resolved before Refresh, because Refresh both filters by it and prints
        // it on the button.
        CurDifficulty = GetDungeonDifficulty();

        Refresh ();
	}

	public override void Restore ()
	{
		base.Restore ();
		Root.SetActive ( true );
        // Re-runs the filter with the owner, town and difficulty kept from the last Show, picking
        // up any quest state changes.
        Refresh();
	}
	
	public override void  Hide()
	{
		base.Hide ();
		if (TGUITopBar.Instance)   TGUITopBar.Instance.UpdateSubBarResources ( false, "", "", "", TGUITopBar.SubType.Type1, false, false );
		// When closing inside the town scene, the top bar's root is turned back on.
		if (TGSceneManager.Instance && TGSceneManager.Instance.GetCurrentScene () == TGSceneManager.TGScene.TG_TOWN)    TGUITopBar.Instance.RootActive ( true, TGSceneManager.TGScene.TG_TOWN );
		Root.SetActive ( false );
	}
	
	//===============================================================================================================
	// Member Functions
	//===============================================================================================================
	
	void Refresh()
	{
		TGUITopBar.Instance.UpdateSubBarResources(true, "UISubQuest", "UISubQuestDesc", "", TGUITopBar.SubType.Type1, false, false);
		
		for( int i = 0; i < RaidSlots.Count; i++)
		{
			RaidSlots[i].SetActive(false);
		}

        DifficultyBtn.GetComponentInChildren<UILabel>().text = CurDifficulty.ToString();
		
		// A town missing from either dictionary simply adds no quests. A quest is kept only if it
		// has the right type for its dictionary, can start, matches QuestOwner when set, and
		// matches CurDifficulty.
		CurActiveQuests.Clear();
		List<TGQuest> AList = null;
		if (TGEventManager.Instance.SubQuestsTownKey.TryGetValue(RelTownIndex, out AList ))
        {
			for (int i = 0; i < AList.Count; i++)
			{
				TGQuest AQuest = AList[i];
				if (AQuest.Type == TGQuest.QuestType.SubQuest)
				{
					if (AQuest.IsCanStart() == false)
						continue;

					if(QuestOwner != -1  &&  QuestOwner != AQuest.NPCIndex)
						continue;

                    if(CurDifficulty != AQuest.Difficulty)
                        continue;

					CurActiveQuests.Add(AQuest);
				}
			}
		}

		if (TGEventManager.Instance.ActiveDailyQuestsTownKey.TryGetValue(RelTownIndex, out AList))
		{
			for (int i = 0; i < AList.Count; i++)
			{
				TGQuest AQuest = AList[i];
				if (AQuest.Type == TGQuest.QuestType.Daily)
				{
					if (AQuest.IsCanStart() == false)
						continue;

					if(QuestOwner != -1  &&  QuestOwner != AQuest.NPCIndex)
						continue;

                    if(CurDifficulty != AQuest.Difficulty)
                        continue;
						
					CurActiveQuests.Add(AQuest);
				}
			}
		}
        
        // Quests in progress come first, then unfinished before finished (false sorts before
        // true), then by Type enum order. Example: A in progress, B finished, C not taken gives A,
        // C, B. List.Sort is not stable, so ties may reorder.
        CurActiveQuests.Sort((lh, rh) => {
            if (lh.State == TGQuest.QuestState.Processs && lh.State != rh.State)
                return -1;

            if (rh.State == TGQuest.QuestState.Processs && lh.State != rh.State)
                return 1;

            if (lh.IsFinished() != rh.IsFinished())
                return lh.IsFinished().CompareTo(rh.IsFinished());

            return lh.Type.CompareTo(rh.Type);
        });

        // Makes the list view re-read the count and redraw its rows through OnUpdateItem.
        m_ListView.Reset();

		LblEmpty.gameObject.SetActive(CurActiveQuests.Count == 0);
	}

    /// <summary>
    /// Rows are recycled by the list view, so every branch explicitly sets the Clear mark, the
    /// click handlers and the trigger's enabled state. Otherwise a row would keep the previous
    /// quest's selection.
    /// </summary>
    private void UpdateQuestSlot(TGQuest AQuest, GameObject raidWidget)
    {
        TGUtil.GetChild(raidWidget.transform, "lbl_Town").GetComponent<UILabel>().text = TGTownsTable.Instance.GetTown(AQuest.GetInt("TownIndex", -1)).NameSID;

        UILabel raidNameLabel = TGUtil.GetChild(raidWidget.transform, "lbl_Name").GetComponent<UILabel>();

        TGUtil.GetChild(raidWidget.transform, "lbl_Desc").GetComponent<UILabel>().text = AQuest.Desc;
        UIButton raidButton = raidWidget.GetComponent<UIButton>();
        if (AQuest.State == TGQuest.QuestState.NotTaken)
        {
            TGUtil.GetChild(raidWidget.transform, "Clear").SetActive(false);

            raidButton.isEnabled = true;
            raidButton.onClick.Clear();
            EventDelegate onClickDel = new EventDelegate(this, "OnQuestSelected");
            // Binds this quest as the argument that OnQuestSelected receives when the row is
            // clicked.
            onClickDel.parameters[0] = new EventDelegate.Parameter(AQuest);
            raidButton.onClick.Add(onClickDel);

            // The trigger on the row's Root child is added the first time it is missing and reused
            // on later updates.
            UIEventTrigger slotTrigger = TGUtil.GetChild(raidWidget.transform, "Root").GetComponent<UIEventTrigger>();
            if (slotTrigger == null)
            {
                slotTrigger = TGUtil.GetChild(raidWidget.transform, "Root").AddComponent<UIEventTrigger>();
            }
            slotTrigger.enabled = true;
            slotTrigger.onClick.Clear();
            slotTrigger.onClick.Add(onClickDel);

            raidNameLabel.text = AQuest.Name;
        }
        else if (AQuest.State == TGQuest.QuestState.Processs)
        {
            TGUtil.GetChild(raidWidget.transform, "Clear").SetActive(false);

            raidButton.gameObject.SetActive(true);
            raidButton.onClick.Clear();
            EventDelegate onClickDel = new EventDelegate(this, "OnQuestSelected");
            onClickDel.parameters[0] = new EventDelegate.Parameter(AQuest);
            raidButton.onClick.Add(onClickDel);
            // While in progress, the row shows the localized name followed by a localized
            // progressing suffix.
            raidNameLabel.text = Localization.Get(AQuest.Name) + "(" + Localization.Get("UIProgressing") + " )"; ;

            UIEventTrigger slotTrigger = TGUtil.GetChild(raidWidget.transform, "Root").GetComponent<UIEventTrigger>();
            if (slotTrigger == null)
            {
                slotTrigger = TGUtil.GetChild(raidWidget.transform, "Root").AddComponent<UIEventTrigger>();
            }
            slotTrigger.enabled = true;
            slotTrigger.onClick.Clear();
            slotTrigger.onClick.Add(onClickDel);
        }
        else
        {
            // Every other state shows the Clear mark, removes the button handlers and disables the
            // trigger, so the row cannot be selected.
            raidNameLabel.text = AQuest.Name;
            TGUtil.GetChild(raidWidget.transform, "Clear").SetActive(true);

            raidButton.onClick.Clear();
            UIEventTrigger slotTrigger = TGUtil.GetChild(raidWidget.transform, "Root").GetComponent<UIEventTrigger>();
            if (slotTrigger == null)
            {
                slotTrigger = TGUtil.GetChild(raidWidget.transform, "Root").AddComponent<UIEventTrigger>();
            }
            slotTrigger.enabled = false;
            slotTrigger.onClick.Clear();
        }

        if (AQuest.Type == TGQuest.QuestType.Daily)
        {
            TGUtil.GetChild(raidWidget.transform, "lblDaily").SetActive(true);
        }
        else
        {
            TGUtil.GetChild(raidWidget.transform, "lblDaily").SetActive(false);
        }


        int itemIndex, itemCnt;
        // An item index of -1 means no reward. An index unknown to TGItemsTable also hides the
        // reward sprite.
        AQuest.GetRewarItemInfo(out itemIndex, out itemCnt);
        GameObject rewardgo = TGUtil.GetChild(raidWidget.transform, "sprReward");
        if (itemIndex == -1)
        {
            rewardgo.SetActive(false);
        }
        else
        {
            TGItemsTable.Item item = TGItemsTable.Instance.GetItem(itemIndex);
            if (item == null)
            {
                rewardgo.SetActive(false);
            }
            else
            {
                rewardgo.SetActive(true);
                rewardgo.GetComponentInChildren<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(item.Icon);
                TGUtil.GetChild(rewardgo.transform, "lblOwner").GetComponent<UILabel>().text = itemCnt.ToString();
            }

        }
    }

    public void OnQuestSelected(TGQuest InQuest)
    {
		SelQuest = InQuest;
		
		// SelQuest is stored even when the type is neither SubQuest nor Daily, but only those two
		// types open the detail window.
		if (SelQuest.Type != TGQuest.QuestType.SubQuest && SelQuest.Type != TGQuest.QuestType.Daily)
		{
			return;
		}
		
		TGWndOpenHelper.Instance.ShowSubQuestDetail(InQuest.Index, IsTown, RelTownIndex);
    }
    
    /// <summary>
    /// Returns Easy when the town is unknown or its field does not allow difficulty. Otherwise a
    /// quest already in progress in this town fixes the difficulty. Failing that, the master's
    /// current difficulty is used only when the town's field is the current field, and Easy is used
    /// in all other cases.
    /// </summary>
    private TGEnums.DungeonDifficulty GetDungeonDifficulty()
    {
        TGTownsTable.Town town = TGTownsTable.Instance.GetTown(RelTownIndex);
        if (town != null)
        {
            if (!TGMasterInfos.CanUseDifficulty(town.AttachField))
            {
                return TGEnums.DungeonDifficulty.Easy;
            }
            else
            {
                TGQuest startedQuest = GetStartedQuest();
                if (startedQuest != null)
                    return startedQuest.Difficulty;

                if (town.AttachField == TGMasterLocationInfo.Instance.CurFieldIndex)
                    return TGMasterInfos.GetCurrentDifficulty();
            }
        }
        return TGEnums.DungeonDifficulty.Easy;
    }
    
    /// <summary>
    /// Daily quests are checked before sub quests, and the first one that is progressing wins.
    /// </summary>
    private TGQuest GetStartedQuest()
    {
        List<TGQuest> questList = null;
        if (TGEventManager.Instance.ActiveDailyQuestsTownKey.TryGetValue(RelTownIndex, out questList))
        {
            for (int i = 0; i < questList.Count; i++)
            {
                TGQuest quest = questList[i];

                if (quest.Type != TGQuest.QuestType.Daily)
                    continue;

                if (!quest.IsProgressing())
                    continue;

                return quest;
            }
        }


        if (TGEventManager.Instance.SubQuestsTownKey.TryGetValue(RelTownIndex, out questList))
        {
            for (int i = 0; i < questList.Count; i++)
            {
                TGQuest quest = questList[i];

                if (quest.Type != TGQuest.QuestType.SubQuest)
                    continue;

                if (!quest.IsProgressing())
                    continue;

                return quest;
            }
        }
        return null;
    }

    void OnToggleDiff()
    {
        TGTownsTable.Town town = TGTownsTable.Instance.GetTown(RelTownIndex);

        if (town == null)
            return;

        if (!TGMasterInfos.CanUseDifficulty(town.AttachField))
            return;

        // Hard wraps to Easy. Normal advances one enum step only when hard is allowed for the
        // field, and otherwise wraps to Easy. Any other value advances one enum step.
        TGEnums.DungeonDifficulty diff = CurDifficulty;
        if (diff == TGEnums.DungeonDifficulty.Hard)
        {
            diff = TGEnums.DungeonDifficulty.Easy;
        }
        else if (diff == TGEnums.DungeonDifficulty.Normal)
        {
            bool canUseHard = TGMasterInfos.CanUseHardDifficulty(town.AttachField);

            if (canUseHard)
                diff = diff + 1;
            else
                diff = TGEnums.DungeonDifficulty.Easy;
        }
        else
        {
            diff = diff + 1;
        }

        CurDifficulty = diff;
        // Refresh relabels the button and re-filters the list for the new difficulty.
        Refresh();
    }

    static public TGWndSubQuest Instance
    {
        // Cast of the weak target; yields null if no window has awakened or the object has been
        // collected.
        get{ return (TGWndSubQuest)s_Instance.Target; }
    }
}
