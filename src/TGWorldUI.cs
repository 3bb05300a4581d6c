/*
 * Turns a tap on a map node into the action for that node. There are three ShowEntryButton
 * overloads, one each for world-field, dungeon-field and massive-dungeon-field nodes. Each
 * overload stores its node and runs that node's handler at once. OnAction later runs the handler
 * picked by the current scene against the last stored node. The handlers set the target dungeon
 * and stage in TGMasterLocationInfo, open info, confirm or storage-extension windows, start a
 * screen transition, or pass the tap to the event or field managers. The three node fields are
 * shared between the entry calls and OnAction, so OnAction needs the matching ShowEntryButton to
 * have stored a node first.
 */
using UnityEngine;

internal class TGWorldUI : MonoBehaviour
{
    // Singleton
    private static System.WeakReference s_Instance = new System.WeakReference(null);
    public static TGWorldUI Instance { get { return (TGWorldUI)s_Instance.Target; } }

    void Awake()
    {
        // The most recent TGWorldUI to wake replaces any earlier one as the instance.
        s_Instance.Target = this;
    }

	/// <summary>
	/// These hold the last node passed to each ShowEntryButton overload and are read again by
	/// OnAction; each stays null until its overload has stored a node.
	/// </summary>
	private TGFieldNode CurFieldNode;
	private TGDungeonFieldNode CurDungeonFieldNode;
    private TGMDungeonFieldNode CurMDungeonFieldNode;

	public void ShowEntryButton(TGFieldNode InFieldNode)
	{
        // While any top-bar window is open, the tap is ignored and the stored node is left
        // unchanged, so a later OnAction still acts on the previous node.
        if (TGUITopBar.Instance.GetCurWindow() != null)
            return;

		CurFieldNode = InFieldNode;
		DoFieldAction();
	}

    public void ShowEntryButton(TGDungeonFieldNode InFieldNode)
    {
        if (TGUITopBar.Instance.GetCurWindow() != null)
            return;

        CurDungeonFieldNode = InFieldNode;
        DoDungeonFieldAction();
    }

    public void ShowEntryButton(TGMDungeonFieldNode InFieldNode)
    {        
        if (TGUITopBar.Instance.GetCurWindow() != null)
            return;

        CurMDungeonFieldNode = InFieldNode;
        DoMDungeonFieldAction();
    }

    /// <summary>
    /// The handler is chosen by the current scene, not by which node field is set. In any other
    /// scene nothing happens, and if the matching field was never stored the handler dereferences
    /// null.
    /// </summary>
    public void OnAction()
    {
        if (TGSceneManager.Instance.GetCurrentScene() == TGSceneManager.TGScene.TG_FIELD)
        {
            DoFieldAction();
        }
        else if (TGSceneManager.Instance.GetCurrentScene() == TGSceneManager.TGScene.TG_DUNGEONFIELD)
        {
            DoDungeonFieldAction();
        }
        else if (TGSceneManager.Instance.GetCurrentScene() == TGSceneManager.TGScene.TG_MASSIVEDUNGEONFIELD)
        {
            DoMDungeonFieldAction();
        }        
    }

    private void DoFieldAction()
    {
        // A node with mBlockEnter set ignores the tap completely.
        if (CurFieldNode.mBlockEnter)
            return;

        // 이벤트 조건에 의해 막혀 있는가?
        if (TGEventManager.Instance.CheckHaveActiveCondition(TGEventConditionFieldNodeEnter.Create(CurFieldNode.nodeIndex)))
        {
            // If an enter condition is active for this node, the event manager is told the
            // condition changed and the node is not entered. The coroutine runs on TGEventManager,
            // so it is tied to that object rather than to this one.
            TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(TGEventConditionFieldNodeEnter.Create(CurFieldNode.nodeIndex)));
            return;
        }

        switch (CurFieldNode.nodeType)
        {
            case TGFieldNode.NodeType.RaidNode:
                {
                    TGDungeonsTable.Dungeon DungeonData = TGDungeonsTable.Instance.GetDungeon(CurFieldNode.nodeIndex);
                    if (DungeonData == null)
                    {
                        // Ready 상태...
                        return;
                    }

                    // A raid uses the node index as the dungeon id and the node index plus one as
                    // the stage id; for example, node 12 looks up stage 13.
                    TGStagesTable.Stage LookStage = TGStagesTable.Instance.GetStage(CurFieldNode.nodeIndex + 1);
                    if (LookStage == null)
                        return;

                    // With too few A points only a message is shown. Otherwise only the location
                    // ids are set and no window opens here.
                    if (TGMasterInfos.Instance.APoint < LookStage.APoint)
                    {
                        TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty,
                            "UIMsgNotEnoughAPoint", TGUIMsg.MsgType.OK, null, null,
                            string.Empty, string.Empty);
                    }
                    else
                    {
                        TGMasterLocationInfo.Instance.DungeonID = CurFieldNode.nodeIndex;
                        TGMasterLocationInfo.Instance.StageID = CurFieldNode.nodeIndex + 1;
                    }
                    break;
                }
            case TGFieldNode.NodeType.DungeonNode:
                {
                    TGField.Instance.OnEnterDungeon(CurFieldNode.nodeIndex);
                    break;
                }
            case TGFieldNode.NodeType.TownNode:
                {
                    TGField.Instance.OnEnterTown(CurFieldNode.nodeIndex);
                    break;
                }
            case TGFieldNode.NodeType.FieldEventNode:
                {
                    // The field event is looked up by the current field index together with this
                    // node's index.
                    TGFieldEventManager.FieldEventInfo LookEventInfo = TGFieldEventManager.Instance.GetFieldEventInfo(TGMasterLocationInfo.Instance.CurFieldIndex, CurFieldNode.nodeIndex);
                    if (LookEventInfo == null)
                    {
						TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty,
						"UIMsgFieldEventNotExist", TGUIMsg.MsgType.OK, null, null,
						string.Empty, string.Empty);
                        return;
                    }
                    TGStagesTable.Stage LookStage = TGStagesTable.Instance.GetStage(LookEventInfo.EventStage);
                    if (LookStage == null)
                        return;
                    int BPoint = LookStage.BPoint;
                    // During a field-event BP time event the cost is halved and rounded up, so a
                    // cost of 5 becomes 3.
                    if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.FieldEvent, TGEnums.TimeEventType.BP))
                    {
                        BPoint = Mathf.CeilToInt(BPoint * 0.5f);
                    }
                    // If BPCheckOnPopup returns false, the action stops here.
                    if (!TGUtil.BPCheckOnPopup(BPoint))
                        return;

                    // The event dungeon window opens inside the transition callback, with this
                    // gameObject as its first argument.
                    TGScreenTransition.Instance.StartTransition(delegate()
                    {
                        TGWndOpenHelper.Instance.ShowEventDungeonInfo(gameObject, LookStage.Dungeon, LookStage.Index);
                    }, false, false);

                    break;
                }
		// Fishing nodes have no action.
		case TGFieldNode.NodeType.FishingNode:
			break;
        }
    }

    private void DoDungeonFieldAction()
    {
        switch (CurDungeonFieldNode.nodeType)
        {
            case TGDungeonFieldNode.NodeType.StageNode:
                {
                    // The location ids are written before the scene checks, so they change even
                    // when no window opens.
                    TGMasterLocationInfo.Instance.DungeonID = CurDungeonFieldNode.StageTableData.Dungeon;
                    TGMasterLocationInfo.Instance.StageID = CurDungeonFieldNode.StageTableData.Index;

					// No stage window is shown while a scene change is in progress or outside the
					// two dungeon-field scenes.
					if( TGSceneManager.Instance.NowChangingScene == true )
						break;
					if( TGSceneManager.Instance.GetCurrentScene() != TGSceneManager.TGScene.TG_DUNGEONFIELD &&
					   TGSceneManager.Instance.GetCurrentScene() != TGSceneManager.TGScene.TG_MASSIVEDUNGEONFIELD)
						break;

					TGWndOpenHelper.Instance.ShowStageInfo(gameObject, CurDungeonFieldNode.StageTableData.Dungeon, CurDungeonFieldNode.StageTableData.Index);
                    break;
                }
        }
    }

    private void DoMDungeonFieldAction()
    {
        // nodeType is cast to TGDungeonFieldNode.NodeType, so only the value equal to StageNode is
        // handled; the node data's own Type then chooses the action.
        switch ((TGDungeonFieldNode.NodeType)CurMDungeonFieldNode.nodeType)
        {
            case TGDungeonFieldNode.NodeType.StageNode:
                {                    
                    if (CurMDungeonFieldNode.MDungeonFieldNodeData == null)
                        break;

                    switch (CurMDungeonFieldNode.MDungeonFieldNodeData.Type)
                    {
                        case TGEnums.NodeType.Stage:
                            TGMasterLocationInfo.Instance.DungeonID = CurMDungeonFieldNode.StageTableData.Dungeon;
                            TGMasterLocationInfo.Instance.StageID = CurMDungeonFieldNode.StageTableData.Index;

                            if (TGSceneManager.Instance.NowChangingScene == true)
                                break;
                            if (TGSceneManager.Instance.GetCurrentScene() != TGSceneManager.TGScene.TG_DUNGEONFIELD &&
                                TGSceneManager.Instance.GetCurrentScene() != TGSceneManager.TGScene.TG_MASSIVEDUNGEONFIELD)
                                break;

                            TGWndOpenHelper.Instance.ShowStageInfo(gameObject, CurMDungeonFieldNode.StageTableData.Dungeon, CurMDungeonFieldNode.StageTableData.Index);
                            break;

                        case TGEnums.NodeType.TreasureBox:
                            // A conquered treasure box ignores the tap.
                            if (CurMDungeonFieldNode.IsConquered)
                                return;

                            // If the equipment count has reached the equip storage limit, an
                            // extension window opens instead; a limit of 100 with 100 items blocks
                            // the box. Materials are checked the same way next.
                            if (TGMasterInfos.Instance.EquipStorageExceed <= TGEquipments.Instance.ItemDatas.Count)
                            {
                                TGWndOpenHelper.Instance.ShowExtendWnd(null, "UIExtendEquipBattle", TGUIFullGuidance.ExceedType.Equip);
                                return;
                            }
                            if (TGMasterInfos.Instance.MaterialStorageExceed <= TGBagage.Instance.GetMaterialItemCount())
                            {
                                TGWndOpenHelper.Instance.ShowExtendWnd(null, "UIExtendMaterialBattle", TGUIFullGuidance.ExceedType.Item);
                                return;
                            }

                            // Choosing YES in this window calls OnReqOpenTreasureBox.
                            TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgOpenTreasureBox", TGUIMsg.MsgType.YES_NO, OnReqOpenTreasureBox);
                            break;

                        case TGEnums.NodeType.StageSet:
                            if (CurMDungeonFieldNode.IsConquered)
                                return;

                            // Stage sets set the location ids and open the stage window without
                            // the scene-change checks that plain stages use.
                            TGMasterLocationInfo.Instance.DungeonID = CurMDungeonFieldNode.StageTableData.Dungeon;
                            TGMasterLocationInfo.Instance.StageID = CurMDungeonFieldNode.StageTableData.Index;
                            TGWndOpenHelper.Instance.ShowStageInfo(gameObject, CurMDungeonFieldNode.StageTableData.Dungeon, CurMDungeonFieldNode.StageTableData.Index);
                            break;
                    }
                    break;
                }
        }
    }    

    public void OnReqOpenTreasureBox()
    {
        // The request is sent only while a TGMDungeonField exists. It carries the massive field
        // table index plus the tile and node index from TGMasterLocationInfo, and the reply goes
        // to OnOpenTreasureBox.
        if (TGMDungeonField.Instance)
            TGWWW.Instance.RequestHttp(new TGPacketOpenTreasurebox(TGMDungeonField.Instance.MassiveDungeonFieldTable.Index, TGMasterLocationInfo.GetMDTileIndex(), TGMasterLocationInfo.GetMDNodeIndex()), TGWWWPacketHandler.Instance.OnOpenTreasureBox, true);
    }

	/// <summary>
	/// Both fades only wait 0.3 seconds and change nothing on screen.
	/// </summary>
	public System.Collections.IEnumerator FadeIn()
    {
        yield return TGUtil.GetWaitForSeconds(0.3f);
    }

    public System.Collections.IEnumerator FadeOut()
    {
        yield return TGUtil.GetWaitForSeconds(0.3f);
    }
}
