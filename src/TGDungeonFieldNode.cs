/*
 * Represents one node of the dungeon field graph: its type, matching stage row, reachability and
 * field marker. ResetNodeData runs first. It binds a stage row (turning an unmatched stage node
 * into a path node), adds tap handling, and records the resting scale and position. ResetReachable
 * then decides reachability by searching linked nodes for the gate or a cleared stage, and spawns
 * a marker prefab. A tap plays a short hop and forwards the node to TGDungeonField, and LateUpdate
 * keeps any event indicator placed on screen, pinned to an ellipse when it lies outside.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System.IO;

// 필드 상에 표시되는 노드를 정의한 클래스.
public class TGDungeonFieldNode : TGBaseNode {
    public TGDungeonFieldNode ()
        : base () {
    }

    public enum NodeType {
        StageNode,      // 솜뭉치 스테이지.
        PathNode,       // 길.
        FishingNode,    // 낚시터.
        GateNode,       // 입구.
        ExitNode,       // 출구.
        /// <summary>
        /// EntryNode shares GateNode's value, so both names compare equal.
        /// </summary>
        EntryNode = GateNode,
    }
    public NodeType nodeType = NodeType.StageNode;

    [System.NonSerialized, HideInInspector]
    public TGStagesTable.Stage StageTableData;

    /// <summary>
    /// The gate and exit get fixed negative indices, which can't collide with the 1, 2, 3 numbering
    /// the node manager gives other nodes.
    /// </summary>
    static public int GateNodeIndex = -100;
    static public int ExitNodeIndex = -200;

    Transform NodeMark;

    Collider ColliderComp;

    GameObject DisplayChar;

    [System.NonSerialized, HideInInspector]
    bool mIsReachable = false;
    public bool IsReachable {
        get { return mIsReachable; }
        set { mIsReachable = value; }
    }

    void Awake () {
    }

    /// <summary>
    /// Both values are captured in ResetNodeData, and the tap hop returns to them.
    /// </summary>
    Vector3 oriScale = Vector3.one;
    Vector3 oriPos = Vector3.zero;
    public void ResetNodeData () {
        // A stage node binds the first stage of the current dungeon and difficulty whose
        // NodeInField equals nodeIndex, so nodeIndex must already be assigned.
        List<TGStagesTable.Stage> curStage = TGStagesTable.Instance.GetStages (TGMasterLocationInfo.Instance.DungeonID, TGMasterInfos.GetCurrentDifficulty (-1));
        if (nodeType == NodeType.StageNode) {
            StageTableData = null;
            for (int i = 0; i < curStage.Count; i++) {
                if (curStage[i].NodeInField == nodeIndex) {
                    StageTableData = curStage[i];
                    break;
                }
            }

            if (StageTableData == null) {
                // A stage node with no matching stage becomes a path node with all its children
                // hidden. It also gets no tap handler, because AttachTouchMessage skips path
                // nodes.
                nodeType = NodeType.PathNode;
                for (int i = 0; i < this.transform.childCount; i++) {
                    this.transform.GetChild (i).gameObject.SetActive (false);
                }
            }
        }

        AttachTouchMessage ();
        // The collider is needed later by the tap hop and by exit nodes.
        ColliderComp = GetComponent<Collider> ();
        oriScale = transform.localScale;
        oriPos = transform.localPosition;

        CreateIndicator ();
    }

    public override void OnDestroy () {
        base.OnDestroy ();
    }

    public void ResetReachable () {
        // 표시 삭제.
        if (NodeMark) {
            // Any earlier marker is destroyed first, so calling this again doesn't stack markers.
            GameObject.Destroy (NodeMark.gameObject);
        }

        mIsReachable = false;
        if (nodeType == NodeType.StageNode) {
            // A stage node is reachable when its base stage is cleared. Otherwise it is reachable
            // when any linked node leads to an open node.
            int beforeStage = TGStagesTable.Instance.GetBaseStage (StageTableData.Index).Index;
            if (TGStageInfos.Instance.IsClearStage (beforeStage)) {
                mIsReachable = true;
            } else {
                // Linked nodes are checked from last to first, stopping at the first that reports
                // an open path.
                for (int i = linkedNodes.Count - 1; i >= 0; i--) {
                    mIsReachable = CheckHasOpenNode (linkedNodes[i] as TGDungeonFieldNode, this);
                    if (mIsReachable == true) {
                        break;
                    }
                }
            }

            NodeMark = (Instantiate (TGLoader.Load ("TogData/Common/F_O_SteppingStone_NoSC", "prf")) as GameObject).transform;
            NodeMark.parent = this.transform;
            NodeMark.localPosition = Vector3.zero;
            NodeMark.localScale = Vector3.one;
            NodeMark.localRotation = Quaternion.identity;

            string TexName = string.Empty;
            // The texture is chosen in order: reachable with all achievements (or no stage data)
            // gives clear, reachable and cleared gives win, reachable alone gives possible, and
            // anything else gives impossible.
            if (IsReachable && (StageTableData == null || TGStageInfos.Instance.IsGetAllAchieve (StageTableData.Index)))
                TexName = "Textures/FieldObjs/textures/Tex_F_O_SteppingStone_clear";
            else if (IsReachable && TGStageInfos.Instance.IsClearStage (StageTableData.Index))
                TexName = "Textures/FieldObjs/textures/Tex_F_O_SteppingStone_win";
            else if (IsReachable)
                TexName = "Textures/FieldObjs/textures/Tex_F_O_SteppingStone_Possible";
            else
                TexName = "Textures/FieldObjs/textures/Tex_F_O_SteppingStone_impossible";

            // 임시방편.
            if (NodeMark) {
                NodeMark.GetComponentInChildren<Renderer> ().material.mainTexture = TGLoader.Load (TexName, "tex") as Texture;
            }
        } else if (nodeType == NodeType.GateNode) {
            // The gate is always reachable and always shows the blue arrow.
            NodeMark = (GameObject.Instantiate (TGLoader.Load ("TogData/Common/F_O_Arrow_Blue", "prf")) as GameObject).transform;
            NodeMark.parent = this.transform;
            NodeMark.localPosition = Vector3.zero;
            NodeMark.localScale = Vector3.one;
            NodeMark.localRotation = Quaternion.identity;

            mIsReachable = true;
        } else if (nodeType == NodeType.ExitNode) {
            for (int i = linkedNodes.Count - 1; i >= 0; i--) {
                mIsReachable = CheckHasOpenNode (linkedNodes[i] as TGDungeonFieldNode, this);
                if (mIsReachable == true) {
                    break;
                }
            }
            // A reachable exit gets its collider enabled and a blue arrow. An unreachable exit
            // gets a disabled collider, so it can't be tapped, and a gray arrow.
            if (mIsReachable == true) {
                ColliderComp.enabled = true;
                NodeMark = (GameObject.Instantiate (TGLoader.Load ("TogData/Common/F_O_Arrow_Blue", "prf")) as GameObject).transform;
                NodeMark.parent = this.transform;
                NodeMark.localPosition = Vector3.zero;
                NodeMark.localScale = Vector3.one;
                NodeMark.localRotation = Quaternion.identity;
            } else {
                ColliderComp.enabled = false;
                NodeMark = (GameObject.Instantiate (TGLoader.Load ("TogData/Common/F_O_Arrow_Gray", "prf")) as GameObject).transform;
                NodeMark.parent = this.transform;
                NodeMark.localPosition = Vector3.zero;
                NodeMark.localScale = Vector3.one;
                NodeMark.localRotation = Quaternion.identity;
            }
        } else if (nodeType == NodeType.PathNode) {
            // Path nodes only compute the flag and get no marker.
            for (int i = linkedNodes.Count - 1; i >= 0; i--) {
                mIsReachable = CheckHasOpenNode (linkedNodes[i] as TGDungeonFieldNode, this);
                if (mIsReachable == true) {
                    break;
                }
            }
        }
    }

    bool CheckHasOpenNode (TGDungeonFieldNode node, TGDungeonFieldNode ParentNode) {
        return CheckHasOpenNode (node, ParentNode, new HashSet<TGDungeonFieldNode> ());
    }
    /// <summary>
    /// The search is depth-first. A gate returns true at once. A stage node with data returns
    /// whether its base stage is cleared, and the search does not pass through it. Any other node
    /// searches its links, skipping the node it came from. The visited set returns false for a node
    /// seen before, so cycles end. For example, a path node linked to the gate reports true.
    /// </summary>
    bool CheckHasOpenNode (TGDungeonFieldNode node, TGDungeonFieldNode ParentNode, HashSet<TGDungeonFieldNode> visited) {
        if (node.nodeType == NodeType.GateNode) {
            return true;
        } else if (node.nodeType == NodeType.StageNode && node.StageTableData != null) {
            int beforeStage = TGStagesTable.Instance.GetBaseStage (node.StageTableData.Index).Index;
            return TGStageInfos.Instance.IsClearStage (beforeStage);
        } else {
            if (!visited.Add (node)) {
                return false;
            }
            for (int m = 0; m < node.linkedNodes.Count; m++) {
                if (node.linkedNodes[m] == ParentNode) {
                    continue;
                }
                if (CheckHasOpenNode (node.linkedNodes[m] as TGDungeonFieldNode, node, visited) == true) {
                    return true;
                }
            }
        }
        return false;
    }
    public void AttachTouchMessage () {
        // Path nodes and nodes that already have a TGTouchMessage are skipped, so repeated calls
        // don't add duplicate components. A tap calls OnSlotTap on this object, using the radius
        // from TGDungeonFieldConst.
        if (nodeType == NodeType.PathNode || gameObject.GetComponent<TGTouchMessage> ()) {
            return;
        }

        gameObject.AddComponent<TGDragCameraObject> ();
        TGTouchMessage touchMessage = gameObject.AddComponent<TGTouchMessage> ();
        touchMessage.TabNodeRadius = TGDungeonFieldConst.Instance.TabNodeRadius;
        touchMessage.target = this.gameObject;
        touchMessage.trigger = TGTouchMessage.Trigger.OnTap;
        touchMessage.functionName = "OnSlotTap";
    }

    public void OnSlotTap () {
        StartCoroutine (StartOnSlotTap ());
    }
    IEnumerator StartOnSlotTap () {
        // The hop is stopped and started by name, so a tap during a running hop restarts it. The
        // tapped node is then passed to TGDungeonField.
        StopCoroutine ("StartTapAni");
        StartCoroutine ("StartTapAni");

        TGDungeonField.Instance.OnNodeTapped (this);
        yield break;
    }

    IEnumerator StartTapAni () {
        // The collider stays disabled for the whole 0.2 s hop: the node grows to 1.1x and rises
        // 0.5 units over 0.1 s, then returns to its resting scale and position over the next 0.1
        // s.
        ColliderComp.enabled = false;
        transform.localScale = oriScale;
        UITweener tweener = TweenScale.Begin (gameObject, 0.1f, oriScale * 1.1f);
        tweener.method = UITweener.Method.EaseOut;
        tweener = TweenPosition.Begin (gameObject, 0.1f, oriPos + new Vector3 (0.0f, 0.5f, 0.0f));
        tweener.method = UITweener.Method.EaseOut;
        yield return TGUtil.GetWaitForSeconds (0.1f);
        tweener = TweenScale.Begin (gameObject, 0.1f, oriScale * 1.0f);
        tweener.method = UITweener.Method.EaseOut;
        tweener = TweenPosition.Begin (gameObject, 0.1f, oriPos);
        tweener.method = UITweener.Method.EaseOut;
        yield return TGUtil.GetWaitForSeconds (0.1f);
        ColliderComp.enabled = true;
        yield break;
    }

    public void CreateIndicator () {
        if (StageTableData == null) {
            return;
        }

        // Active conditions tied both to this stage ending and to arriving at this node are
        // collected. The indicator is created once from the first condition, and every condition
        // is added to it as an element.
        List<TGEventElementCondition> ActCondList = TGEventManager.Instance.GetRelActiveCondition (TGEventConditionStageEnd.Create (StageTableData.Index));
        ActCondList.AddRange (TGEventManager.Instance.GetRelActiveCondition (TGEventConditionDungeonFieldNodeArrive.Create (StageTableData.Index)));
        if (ActCondList.Count > 0) {
            if (EventMark == null) {
                EventMark = TGEventManager.Instance.ReqCreateIndicator (ActCondList[0], this);
            }

            for (int i = 0; i < ActCondList.Count; i++) {
                EventMark.GetComponent<TGIndicatorObject> ().AddIndicatorElement (ActCondList[i]);
            }
        }
    }

    // 이벤트 화살표 position 및 화면에서 벗어나는지 여부 설정.
    void LateUpdate () {
        if (EventMark) {
            // The marker sits 150 units above the node's screen position. Screen.height / scale
            // works out to DefaultScreenHeight.
            float scale = Screen.height / TGGlobal.DefaultScreenHeight;
            Vector3 pos = TGUtil.GetPosInScreen (this.transform.position) + new Vector3 (0, 150, 0);


            // The ellipse's x half-axis is 0.8 and its y half-axis 0.4 of the reference height.
            // For example, with a reference height of 720 these are 576 and 288.
            float height = Screen.height / scale * 0.8f;
            float width = Screen.height / scale * 0.4f;       // 가로가 세로의 절반 밖에 안되는 타원. 2:1

            // A point outside the ellipse is scaled by k onto its edge. For example, (1152, 0)
            // with half-axes 576 and 288 gives k 0.5, so the point moves to (576, 0). The arrow is
            // then turned to the point's angle plus 90 degrees.
            if (pos.x * pos.x / (height * height) + pos.y * pos.y / (width * width) > 1) {
                float k = height * width / Mathf.Sqrt (height * height * pos.y * pos.y + width * width * pos.x * pos.x);
                pos.x = k * pos.x;
                pos.y = k * pos.y;

                Vector3 ePos = pos.normalized;
                float degree = Mathf.Atan2 (ePos.y, ePos.x) * Mathf.Rad2Deg;
                TGUtil.GetChild (EventMark.transform, "sprArrow").transform.localRotation = Quaternion.Euler (0, 0, (degree + 90));


            } else {
                // Inside the ellipse, the arrow keeps its default rotation.
                TGUtil.GetChild (EventMark.transform, "sprArrow").transform.localRotation = Quaternion.identity;
            }
            EventMark.transform.localPosition = pos;
        }
    }
    IEnumerator CreateDisplayChars () {
        yield return null;
    }
}
