/*
 * Drives a dungeon-field character that is drawn as a camera-relative sprite, kept on the ground
 * by a downward raycast, and walked from node to node by a coroutine. CreateSprite builds the
 * character resource and grounds the character, and OnCharResourceLoaded then shows the shadow and
 * UI and refreshes the facing. MoveToNode reads _GoalLocation, works out a path into
 * ReservedNodes, and moves along it frame by frame, updating _Location at each node. For the main
 * character it also reports moves to TGMasterLocationInfo and triggers the arrival node's action.
 * Party characters stay hidden except while walking.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGMDungeonFieldCharacter : TGCharacterBase
{
    public enum CharacterType
    {
        MAIN_CHARACTER,
        PARTY_CHARS,
        NODE_DISP_CHAR
    }

    /// <summary>
    /// Decides the scale, the visibility rules, whether the camera follows, and whether moves are
    /// reported and node actions are triggered.
    /// </summary>
    public CharacterType characterType;
    public GameObject CharacterUI;
    /// <summary>
    /// Queue of nodes still to walk: index 0 is the node being approached and the last entry is the
    /// destination. MoveToNode replaces it and removes the front entry each time a node is reached.
    /// </summary>
    public List<TGBaseNode> ReservedNodes = new List<TGBaseNode>();
    /// <summary>
    /// World-space facing. Write it through Forward so the sprite is redrawn.
    /// </summary>
    public Vector3 _Forward = new Vector3(-1, 0, -1);

    public Vector3 Forward
    {
        get { return _Forward; }
        set
        {
            _Forward = value;
            UpdateSprite();
        }
    }

    /// <summary>
    /// Byte direction measured against Vector3.back. The setter converts it back to a vector
    /// through the Forward setter, so the sprite refreshes as well.
    /// </summary>
    public int Rotation
    {
        get { return TGUtil.GetByteDir(Vector3.back, Forward); }
        set { Forward = TGUtil.GetForward(Vector3.back, value); }
    }

    private void OnDestroy()
    {
        OnDestroyCharacterBase();
    }

    public void CreateSprite()
    {
        Vector3 charScale = Vector3.one;
        if (characterType == CharacterType.PARTY_CHARS)
            charScale = Vector3.one * TGGlobal.PartyCharacterScale;


        // Only FieldScale.x is used, for all three axes, so the scale is uniform. For example,
        // FieldScale.x 1.5 with a PartyCharacterScale of 0.8 gives (1.2, 1.2, 1.2).
        CharResource = TGCharResourceHandler.CreateCharResourceHandler(
            this,
            CharacterPrefab,
            new Vector3(
                (CharacterPrefab.Pivots.FieldScale.x) * (charScale.x),
                (CharacterPrefab.Pivots.FieldScale.x) * (charScale.x),
                (CharacterPrefab.Pivots.FieldScale.x) * (charScale.x)
            )
        );

        StickToGround();

        ResetShadow(charScale);

        if (characterType == CharacterType.PARTY_CHARS)
        {
            // Party characters start hidden, and MoveToNode shows them only for the length of a
            // walk.
            SetInvisible(true);
        }
    }

    public void UpdateSprite()
    {
        Vector3 forward = Forward;
        forward.Normalize();

        // The forward of the camera's parent is flattened to the horizontal plane, so camera pitch
        // does not change the sprite angle.
        Vector3 camForward = Camera.main.transform.parent.forward;
        camForward.y = 0;
        camForward.Normalize();

        // Vector3.Angle only returns 0..180, so the sign of the cross product picks the side and
        // widens the range to 0..360; for example, 90° with a negative cross y becomes 270°.
        float angle = Vector3.Angle(Forward, camForward);
        if (Vector3.Cross(Forward, camForward).y < 0)
        {
            angle = 360 - angle;
        }

        ResetSprite(Forward, camForward, angle);
    }

    public void StickToGround()
    {
        // The ray starts 5 units above the character and is cast 100 units down against the
        // geometry and default layers. If nothing is hit, the position is left unchanged. The
        // shared TGGlobal fields serve as scratch storage.
        TGGlobal.RayStart = transform.position;
        TGGlobal.RayDir = Vector3.down;
        TGGlobal.RayStart.y += 5;

        if (
            Physics.Raycast(TGGlobal.RayStart, TGGlobal.RayDir,
                out TGGlobal.HitInfo, 100f, TGGlobal.GeometryColliderLayerMask | TGGlobal.DefaultColliderLayerMask))
        {
            transform.position =
                TGGlobal.HitInfo.point + TGMDungeonFieldConst.Instance.CharacterOffset;
        }

        if (characterType == CharacterType.MAIN_CHARACTER)
        {
            TGMDungeonField.Instance.SetCameraPos(transform.position + TGGlobal.FieldCameraOffset);
        }
    }

    /// <summary>
    /// Shows the shadow and UI, then re-applies the facing and grounding for the loaded resource.
    /// </summary>
    public void OnCharResourceLoaded()
    {
        UpdateSprite();
        CharacterShadow.SetActive(true);
        CharacterUI.SetActive(true);
        StickToGround();
    }

    /// <summary>
    /// Coroutine that keeps isMoving true for its whole run; each early exit resets it to false.
    /// </summary>
    public IEnumerator MoveToNode()
    {
        isMoving = true;

        Vector3 CurPos = transform.position;
        // Heights are zeroed so that the 0.1 "already there" check measures horizontal distance
        // only.
        CurPos.y = 0;

        TGMDungeonFieldNode TargetNode = TGMDungeonFieldNodeManager.Instance.GetNode(_GoalLocation);
        if (TargetNode == null)
        {
            isMoving = false;
            yield break;
        }
        Vector3 NodePos = TargetNode.transform.position;
        NodePos.y = 0;

        if ((CurPos - NodePos).magnitude < 0.1f)
        {
            isMoving = false;
            yield break;
        }

        if (characterType == CharacterType.PARTY_CHARS)
        {
            SetInvisible(false);
        }

        // If a walk is in progress, ReservedNodes[0] is the node being approached. When the path
        // from Location does not pass through that node, the path is rebuilt starting from it, so
        // the new route continues from where the character will arrive. A failed path calculation
        // leaves an empty list.
        int curLocation = Location;
        int lastDestLocation = -1;
        if (ReservedNodes.Count > 0)
            lastDestLocation = ReservedNodes[0].nodeIndex;
        List<TGBaseNode> tmpReservedNodes = new List<TGBaseNode>();
        if (
            TGMDungeonFieldNodeManager.Instance.CalcNodesOnWay(
                TargetNode, TGMDungeonFieldNodeManager.Instance.GetNode(curLocation), ref tmpReservedNodes,
                characterType == CharacterType.MAIN_CHARACTER) == false)

        {
            tmpReservedNodes.Clear();
        }
        if (lastDestLocation != -1 && tmpReservedNodes.Contains(TGMDungeonFieldNodeManager.Instance.GetNode(lastDestLocation)) == false)
        {
            tmpReservedNodes.Clear();
            if (
                TGMDungeonFieldNodeManager.Instance.CalcNodesOnWay(
                    TargetNode, TGMDungeonFieldNodeManager.Instance.GetNode(lastDestLocation),
                    ref tmpReservedNodes, 
                    characterType == CharacterType.MAIN_CHARACTER) == false)
            {
                tmpReservedNodes.Clear();
            }
        }

        if (characterType == CharacterType.MAIN_CHARACTER)
        {
            List<TGMDungeonFieldNode> needToRemovePath = new List<TGMDungeonFieldNode>();
            bool needToRemove = false;

            // The main character's path is cut at the first unreachable node, and that node and
            // everything after it are dropped; for example, A, B(unreachable), C keeps only A.
            for (int i = 0; i < tmpReservedNodes.Count; ++i)
            {
                TGMDungeonFieldNode filedNode = tmpReservedNodes[i] as TGMDungeonFieldNode;
                if (filedNode.IsReachable == false)
                    needToRemove = true;
                if (needToRemove)
                    needToRemovePath.Add(filedNode);
            }
            for (int i = 0; i < needToRemovePath.Count; ++i)
                tmpReservedNodes.Remove(needToRemovePath[i]);

            // When nothing is reachable, or the new path ends where the current one already ends,
            // the current reservation is kept. The goal becomes its last node, or the current
            // location if the reservation is empty.
            if (tmpReservedNodes.Count == 0 || (ReservedNodes.Count != 0 && ReservedNodes[ReservedNodes.Count - 1] == tmpReservedNodes[tmpReservedNodes.Count - 1]))
            {
                if(ReservedNodes.Count == 0)
                    _GoalLocation = _Location;
                else
                    _GoalLocation = ReservedNodes[ReservedNodes.Count - 1].nodeIndex;
            }
            else
            {
                // Otherwise the new path is adopted. The reported rotation comes from the last two
                // nodes, or from the character to the single node.
                _GoalLocation = tmpReservedNodes[tmpReservedNodes.Count - 1].nodeIndex;
                ReservedNodes = tmpReservedNodes;

                int NewRotation = Rotation;
                Vector3 Dir = Vector3.right;
                if (ReservedNodes.Count > 1)
                {
                    Dir = ReservedNodes[ReservedNodes.Count - 1].transform.position -
                                   ReservedNodes[ReservedNodes.Count - 2].transform.position;
                }
                else
                {
                    Dir = ReservedNodes[0].transform.position -
                                   transform.position;
                }
                NewRotation = TGUtil.GetByteDir(Vector3.back, Dir);

                // The move packet is sent with the goal node index composed with the tile index.
                // CurDungeonFieldNodeIndex is then set back to _Location so that it reflects where
                // the character actually stands.
                TGMasterLocationInfo.Instance.CurRotation = (byte)NewRotation;
                TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex =
                    TGMDungeonField.ComposeNodeIndex(
                        TGMDungeonField.Instance.CurTileIndex,
                        _GoalLocation);
                TGMasterLocationInfo.Instance.SendMovePacket(null);
                TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex =
                    TGMDungeonField.ComposeNodeIndex(
                        TGMDungeonField.Instance.CurTileIndex,
                        _Location);
            }
            TGMDungeonField.Instance.ResetPartyDest();
        }
        else
        {
            ReservedNodes = tmpReservedNodes;
        }

        if (ReservedNodes.Count != 0)
        {
            // remainMoveLen carries the overshoot from reaching a node into the first step of the
            // next segment, within the same frame.
            float remainMoveLen = 0.0f;
            while (ReservedNodes.Count > 0)
            {
                Vector3 startPos = transform.position;
                Vector3 endPos =
                    TGMDungeonField.Instance.GetNodePosition(
                        ReservedNodes[0].nodeIndex);
                Vector3 path = endPos - startPos;
                Vector3 dir = path;
                dir.y = 0;
                dir.Normalize();

                Forward = dir;

                if (IsPlayingAnimation("move") == false)
                    PlayAnimation("move", true, TGMDungeonFieldConst.Instance.MoveScale);
                while (true)
                {
                    if (remainMoveLen != 0)
                    {
                        transform.position = transform.position + remainMoveLen * dir;
                    }
                    else
                    {
                        // Per-frame step is MoveSpeed × MoveScale × deltaTime; for example, 20 × 2
                        // × 0.016 = 0.64 units.
                        transform.position = transform.position + dir * TGMDungeonFieldConst.Instance.MoveSpeed * TGMDungeonFieldConst.Instance.MoveScale *
                                             Time.deltaTime;
                    }
                    remainMoveLen = 0.0f;
                    Vector3 endToStart = endPos - startPos;
                    endToStart.y = 0;
                    Vector3 currentToStart = transform.position - startPos;
                    currentToStart.y = 0;

                    // Arrival is reached once the horizontal distance travelled from the segment
                    // start is at least the segment length. The overshoot is kept and the position
                    // snaps to the node, so with a step of 3 and 1 unit left, 2 units carry over.
                    if (endToStart.magnitude <= currentToStart.magnitude)
                    {
                        Vector3 endToCurrent = endPos - transform.position;
                        endToCurrent.y = 0;
                        remainMoveLen = endToCurrent.magnitude;
                        transform.position = endPos;
                        break;
                    }
                    StickToGround();
                    yield return null;
                }
                // _Location only changes when a node is actually reached.
                _Location = ReservedNodes[0].nodeIndex;
                ReservedNodes.RemoveAt(0);

                if (characterType == CharacterType.MAIN_CHARACTER)
                {
                    TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex =
                        TGMDungeonField.ComposeNodeIndex(
                            TGMDungeonField.Instance.CurTileIndex,
                            _Location);
                    // At a node with stage data and an active arrival condition, the position is
                    // sent, event propagation starts and the walk stops, leaving the remaining
                    // nodes in ReservedNodes.
                    if(TGMDungeonFieldNodeManager.Instance.GetNode(_Location).StageTableData != null && TGEventManager.Instance.CheckHaveActiveCondition(TGEventConditionDungeonFieldNodeArrive.Create(TGMasterLocationInfo.Instance.CurStage)))
                    {
                        TGMasterLocationInfo.Instance.SendMovePacket(null);
                        TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(TGEventConditionDungeonFieldNodeArrive.Create(TGMasterLocationInfo.Instance.CurStage)));
                        break;
                    }
                }
            }
            PlayAnimation("idle", true);
            if (characterType == CharacterType.MAIN_CHARACTER)
            {
                TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex =
                    TGMDungeonField.ComposeNodeIndex(
                        TGMDungeonField.Instance.CurTileIndex,
                        _Location);
                // A normal node shows its entry button, and a warp node runs its link action.
                // Other node types do nothing.
                TGMDungeonFieldNode.NodeType NodeType =
                            TGMDungeonFieldNodeManager.Instance.GetNode(
                                Location).nodeType;
                switch (NodeType)
                {
                    case TGMDungeonFieldNode.NodeType.NormalNode:
                        TGWorldUI.Instance.ShowEntryButton(
                            TGMDungeonFieldNodeManager.Instance.GetNode(
                                Location));
                        break;
                    case TGMDungeonFieldNode.NodeType.WarpNode:
                        {
                            TGMDungeonField.Instance.DoLinkAction(TGMDungeonFieldNodeManager.Instance.GetNode(
                                                                Location));
                        }
                        break;
                }
            }
        }
        else
        {
            // With an empty path the character does not move, but the main character still
            // triggers the action of its current node.
            if (characterType == CharacterType.MAIN_CHARACTER)
            {
                TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex =
                    TGMDungeonField.ComposeNodeIndex(
                        TGMDungeonField.Instance.CurTileIndex,
                        _Location);
                TGMDungeonFieldNode.NodeType NodeType =
                            TGMDungeonFieldNodeManager.Instance.GetNode(
                                Location).nodeType;
                switch (NodeType)
                {
                    case TGMDungeonFieldNode.NodeType.NormalNode:
                        TGWorldUI.Instance.ShowEntryButton(
                            TGMDungeonFieldNodeManager.Instance.GetNode(
                                Location));
                        break;
                    case TGMDungeonFieldNode.NodeType.WarpNode:
                        {
                            TGMDungeonField.Instance.DoLinkAction(TGMDungeonFieldNodeManager.Instance.GetNode(
                                                                Location));
                        }
                        break;
                }
            }
        }

        // Party characters hide again once the walk ends.
        if (characterType == CharacterType.PARTY_CHARS)
        {
            SetInvisible(true);
        }

        isMoving = false;
    }

    /// <summary>
    /// Clearing the queue means the next MoveToNode does not treat a stale node as the one being
    /// approached.
    /// </summary>
    public override void StopMove()
    {
        base.StopMove();
        ReservedNodes.Clear();
    }
}
