/*
 * Places a character on the dungeon field and walks it from node to node along a route planned by
 * the node manager. Start builds a name label for main and friend characters. LateUpdate keeps
 * that label over the head bone, and OnDestroy removes it. MoveToNode is a coroutine that reads
 * _GoalLocation, plans a route into ReservedNodes, then steps along sampled way points each frame,
 * setting _Location as each node is reached and keeping the character on ground geometry. Setting
 * Forward re-aims the sprite against the camera, so each facing change during the walk also
 * refreshes the sprite.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// 필드 상에 표시되는 캐릭터를 정의한 클래스.
public class TGDungeonFieldCharacter : TGCharacterBase {
    // 경로를 찾아가는 동안 예약된 노드들.
    public List<TGBaseNode> ReservedNodes = new List<TGBaseNode>();

    // 캐릭터가 보고 있는 방향 벡터.
    public Vector3 _Forward = new Vector3 (-1, 0, -1);
    /// <summary>
    /// The setter calls UpdateSprite, so any assignment through Forward re-aims the sprite; writing
    /// _Forward directly does not.
    /// </summary>
    public Vector3 Forward {
        get { return _Forward; }
        set {
            _Forward = value;

            UpdateSprite ();
        }
    }
    
    // 캐릭터가 보고 있는 방향.
    public int Rotation {
        get {
            // The direction is encoded by TGUtil.GetByteDir relative to Vector3.back. The setter
            // converts back through Forward, so setting Rotation also updates the sprite.
            return TGUtil.GetByteDir (Vector3.back, Forward);
        }
        set {
            Forward = TGUtil.GetForward (Vector3.back, value);
        }
    }

    // Use this for initialization
    void Start () {
        // Main and friend characters each get their own label instance under WidgetCenter, with
        // scale reset to 1 after parenting. Other character types get no label, and CharacterUI
        // stays unset for them.
        if (characterType == CharacterType.FRIEND_CHARACTER) {
            GameObject newObj = (GameObject)TGLoader.Load ("UI/World/UIWiz_FieldCharacter", "prf");
            CharacterUI = GameObject.Instantiate (newObj);
            CharacterUI.transform.parent = TGGlobal.WidgetCenter.transform;
            CharacterUI.transform.localScale = new Vector3 (1, 1, 1);
			// Only friend characters take their starting node from FriendData here.
			_Location = FriendData.dungeonLocation;
            
            // A friend's label shows the friend's nickname in lblField_Char and hides
            // lblField_User; the main character does the reverse with its own nickname.
            CharacterUI.transform.FindChild ("lblField_User").gameObject.SetActive (false);
            CharacterUI.transform.FindChild ("lblField_Char").gameObject.GetComponent<UILabel> ().text = FriendData.nickName;
        } else 
		if (characterType == CharacterType.MAIN_CHARACTER) {
            GameObject newObj = (GameObject)TGLoader.Load ("UI/World/UIWiz_FieldCharacter", "prf");
            CharacterUI = GameObject.Instantiate (newObj);
            CharacterUI.transform.parent = TGGlobal.WidgetCenter.transform;
            CharacterUI.transform.localScale = new Vector3 (1, 1, 1);

            CharacterUI.transform.FindChild ("lblField_Char").gameObject.SetActive (false);
            CharacterUI.transform.FindChild ("lblField_User").gameObject.GetComponent<UILabel> ().text = TGMasterInfos.Instance.NickName;
        }
    }

    void OnDestroy () {
        // The label is parented under WidgetCenter, not under this object, so it has to be
        // destroyed separately here.
        OnDestroyCharacterBase ();
            
        // 닉네임 UI
        Destroy (CharacterUI);
    }

    // 캐릭터 스프라이트 생성.
    public void CreateSprite () {
        // Without a prefab, no sprite is built and nothing else in this method runs.
        if (CharacterPrefab == null)
            return;
        
        // Every axis uses FieldScale.x, so the sprite is scaled uniformly. For example,
        // FieldScale.x 2 and PartyCharacterScale 0.5 give a party character (1,1,1), while other
        // types get (2,2,2).
        Vector3 scSprite = Vector3.one;
        if (characterType == CharacterType.PARTY_CHARS)
            scSprite = Vector3.one * TGGlobal.PartyCharacterScale;
        
        CharResource = TGCharResourceHandler.CreateCharResourceHandler (this, CharacterPrefab, new Vector3 (
                                                                            CharacterPrefab.Pivots.FieldScale.x * scSprite.x, CharacterPrefab.Pivots.FieldScale.x * scSprite.x, CharacterPrefab.Pivots.FieldScale.x * scSprite.x));
        // Grounding runs after the resource exists, and the shadow is then reset with the same
        // party scale factor.
        StickToGround ();

        ResetShadow (scSprite);
        
        if (characterType == CharacterType.PARTY_CHARS) {
            // Party characters start hidden; MoveToNode shows them only while they walk.
            SetInvisible (true);    // 캐릭터 숨기기.
        }
    }

    // 캐릭터 스프라이트 회전.
    public void UpdateSprite () {
        Vector3 dir = Forward;
        dir.Normalize ();

        Transform tr = Camera.main.transform.parent;
        Vector3 camDir = tr.forward;
        camDir.y = 0;
        camDir.Normalize ();
        // Vector3.Angle only gives 0 to 180 degrees between the facing and the flattened camera
        // direction. The sign of the cross product's y picks the side, extending the range to 0 to
        // 360 (for example, 90 on the negative side becomes 270). This local float shadows the
        // Rotation property.
        float Rotation = Vector3.Angle (Forward, camDir);
        if (Vector3.Cross (Forward, camDir).y < 0.0f) {
            Rotation = 360 - Rotation;
        }
        ResetSprite (Forward, camDir, Rotation);
    }
    
    // 캐릭터 밟히도록 만들기.
    public void StickToGround () {
        // The ray starts 5 units above the character and casts straight down up to 100 units
        // against the geometry and default layers. On a hit, the position becomes the hit point
        // plus CharacterOffset; on a miss, the position is left as is. The ray fields are shared
        // statics on TGGlobal.
        TGGlobal.RayStart = this.transform.position;
        TGGlobal.RayDir = Vector3.down;
        TGGlobal.RayStart.y = TGGlobal.RayStart.y + 5;
        if (Physics.Raycast (TGGlobal.RayStart, TGGlobal.RayDir, out TGGlobal.HitInfo, 100, TGGlobal.GeometryColliderLayerMask | TGGlobal.DefaultColliderLayerMask)) {
            this.transform.position = TGGlobal.HitInfo.point + TGDungeonFieldConst.Instance.CharacterOffset;
        }
    }
    
    // 목표 노드 위치로 가는 코루틴
    public IEnumerator MoveToNode () {
        // isMoving stays true for the whole coroutine and is cleared on every exit path below.
        isMoving = true;

        Vector3 CurPos = transform.position;
        // All distance checks here use the XZ plane only, so height differences don't count.
        CurPos.y = 0.0f;
        TGDungeonFieldNode TargetNode = TGDungeonFieldNodeManager.Instance.GetNode (_GoalLocation);

        if (TargetNode == null) {
            isMoving = false;
            yield break;
        }

        Vector3 NodePos = TargetNode.transform.position;
        NodePos.y = 0.0f;

        Vector3 gap = CurPos - NodePos;
        // A character already within 0.1 units of the goal node does nothing.
        if (gap.magnitude < 0.1f) {
            isMoving = false;
            yield break;
        }

        if (characterType == CharacterType.PARTY_CHARS) {
            SetInvisible (false);   // 캐릭터 보이기.
        }

        int curLocation = Location;
        // lastDestLocation is the node an unfinished route is heading to next, or -1 when no route
        // is in progress.
        int lastDestLocation = -1;
        if (ReservedNodes.Count > 0) {
            lastDestLocation = ReservedNodes[0].nodeIndex;
        }

        // 잘못된 노드에 위치해 있으면 입구로 돌아가서 다시 거리를 계산하게 한다.
        if (TGDungeonFieldNodeManager.Instance.GetNode (curLocation) == null) {
            // A current index with no node is treated as the gate, so planning still has a start
            // node.
            curLocation = TGDungeonFieldNode.GateNodeIndex;
        }

        // 위치이동.
        List<TGBaseNode> tmpReservedNodes = new List<TGBaseNode> ();
        // CalcNodesOnWay fills tmpReservedNodes; on failure the list is emptied. Its last argument
        // is true only for the main character.
        if (!TGDungeonFieldNodeManager.Instance.CalcNodesOnWay (TargetNode, TGDungeonFieldNodeManager.Instance.GetNode (curLocation),
                                                                ref tmpReservedNodes, characterType == CharacterType.MAIN_CHARACTER)) {
            tmpReservedNodes.Clear ();
        }

        // 도착노드에 이동예정 경로에 없을경우 다시 연산하도록 한다.
        if (lastDestLocation != -1 && !tmpReservedNodes.Contains (TGDungeonFieldNodeManager.Instance.GetNode (lastDestLocation))) {
            tmpReservedNodes.Clear ();
            if (!TGDungeonFieldNodeManager.Instance.CalcNodesOnWay (TargetNode, TGDungeonFieldNodeManager.Instance.GetNode (lastDestLocation),
                                                                    ref tmpReservedNodes, characterType == CharacterType.MAIN_CHARACTER)) {
                tmpReservedNodes.Clear ();
            }
        }

        // The main character's route is cut at the first unreachable node, and everything from
        // that node on is dropped. For example, reachability flags true, true, false, true keep
        // only the first two nodes.
        if (characterType == CharacterType.MAIN_CHARACTER) {
            List<TGDungeonFieldNode> needToRemovePath = new List<TGDungeonFieldNode> ();
            bool needToRemove = false;
            for (int i = 0; i < tmpReservedNodes.Count; i++) {
                TGDungeonFieldNode filedNode = tmpReservedNodes[i] as TGDungeonFieldNode;
                if (filedNode.IsReachable == false) {
                    needToRemove = true;
                }
                if (needToRemove == true) {
                    needToRemovePath.Add (filedNode);
                }
            }

            for (int i = 0; i < needToRemovePath.Count; i++) {
                tmpReservedNodes.Remove (needToRemovePath[i]);
            }
            
            // A trimmed route is adopted only if it is non-empty and ends somewhere other than the
            // current route. Its last node becomes the goal, and a move packet is sent.
            if (tmpReservedNodes.Count > 0 && (ReservedNodes.Count == 0 || ReservedNodes[ReservedNodes.Count - 1] != tmpReservedNodes[tmpReservedNodes.Count - 1])) {
                this._GoalLocation = tmpReservedNodes[tmpReservedNodes.Count - 1].nodeIndex;
                ReservedNodes = tmpReservedNodes;

                // 예약된 노드의 경로방향을 알아낸다.
                int NewRotation = Rotation;
                // The packet direction is that of the route's last segment. A one-node route
                // instead uses the direction from the character to that node.
                Vector3 Dir = Vector3.right;
                if (ReservedNodes.Count > 1) {
                    Dir = ReservedNodes[ReservedNodes.Count - 1].transform.position - ReservedNodes[ReservedNodes.Count - 2].transform.position;
                } else {
                    Dir = ReservedNodes[0].transform.position - transform.position;
                }
                NewRotation = TGUtil.GetByteDir (Vector3.back, Dir);

                TGMasterLocationInfo.Instance.CurRotation = (byte)NewRotation;
                // CurDungeonFieldNodeIndex holds the goal only while SendMovePacket runs, and is
                // then set back to the current node.
                TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = _GoalLocation;
                TGMasterLocationInfo.Instance.SendMovePacket (null);
                TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = _Location;
            }
            else {
                // Otherwise the existing route is kept. The goal falls back to its last node, or
                // to the current node when no route exists.
                if (ReservedNodes.Count > 0) {
                    _GoalLocation = ReservedNodes[ReservedNodes.Count - 1].nodeIndex;
                } else {
                    _GoalLocation = _Location;
                }
            }
            // Party destinations are reset after every main-character plan, whether or not a new
            // route was adopted.
            TGDungeonField.Instance.ResetPartyDest ();
        } else {
            // Other character types take the planned route unchanged, apart from the prepend
            // below.
            ReservedNodes = tmpReservedNodes;

            // For characters other than the main one, the current node is prepended when the
            // character is off its line. That happens when the directions to the first node, from
            // the character and from the current node, differ by more than about 45 degrees (a dot
            // product below 0.7). This code reads ReservedNodes[0], so it is skipped when the
            // route is empty.
            if (ReservedNodes.Count > 0) {
                Vector3 curToDest = ReservedNodes[0].transform.position - transform.position;
                Vector3 NodeToDest = ReservedNodes[0].transform.position - TGDungeonFieldNodeManager.Instance.GetNode (_Location).transform.position;
                if (Vector3.Dot (curToDest.normalized, NodeToDest.normalized) < 0.7f) {
                    ReservedNodes.Insert (0, TGDungeonFieldNodeManager.Instance.GetNode (_Location));
                }
            }
        }

        // reserved 노드에 따라 이동한다.
        bool isFirstMove = true;
        if (ReservedNodes.Count > 0) {
            float remainMoveLen = 0;
            while (ReservedNodes.Count > 0) {
                // The move animation is started only when it isn't already playing, so it isn't
                // restarted on every edge.
                if (!IsPlayingAnimation ("move")) {
                    PlayAnimation ("move", true, TGDungeonFieldConst.Instance.MoveScale);
                }

                TGBaseNodeWayEditor.NodeWayInfo wayInfo = null;
                // Way data comes from TGBaseNodeWayEditor when it exists and knows this edge.
                // Otherwise a straight way is built with two samples, at the current node and at
                // the next node.
                if (TGBaseNodeWayEditor.Instance)
                    wayInfo = TGBaseNodeWayEditor.Instance.GetNodeWayInfo (TGDungeonFieldNodeManager.Instance.GetNode (_Location), ReservedNodes[0] as TGDungeonFieldNode);
                if (wayInfo == null) {
                    wayInfo = new TGBaseNodeWayEditor.NodeWayInfo ();
                    wayInfo.StartNode = TGDungeonFieldNodeManager.Instance.GetNode (_Location);
                    wayInfo.DestNode = ReservedNodes[0] as TGDungeonFieldNode;
                    wayInfo.SamplePositions.Add (wayInfo.StartNode.transform.position);
                    wayInfo.SamplePositions.Add (wayInfo.DestNode.transform.position);
                }
                // A stored way may run from the next node back to the current one. In that case
                // the samples are walked from the end backwards.
                bool isReverseWay = wayInfo.StartNode.nodeIndex == ReservedNodes[0].nodeIndex;

                // By default the walk skips the sample at the node just left: index 1 going
                // forward, or Count-2 in reverse. For example, with 5 samples in reverse the walk
                // starts at index 3.
                int findCurNodeInSample = isReverseWay ? (wayInfo.SamplePositions.Count - 1) - 1 : 1;
                if (isFirstMove) {
                    float closestLength = float.MaxValue;
                    for (int i = 0; i < wayInfo.SamplePositions.Count; i++) {
                        float sampleGap = (wayInfo.SamplePositions[i] - transform.position).magnitude;
                        if (sampleGap < closestLength) {
                            closestLength = sampleGap;
                            findCurNodeInSample = i;
                        }
                    }
                    isFirstMove = false;
                }
                // Each pass moves toward one sample, yielding a frame whenever the step doesn't
                // reach it.
                while (true) {
                    Vector3 startPos = transform.position;
                    Vector3 endPos = wayInfo.SamplePositions[findCurNodeInSample];
                    
                    Vector3 path = endPos - startPos;
                    path.y = 0.0f;
                    // A sample within sqrt(0.05), about 0.22 units, on the ground plane counts as
                    // reached. No step is taken, and the loop moves straight on to the next
                    // sample.
                    if (path.sqrMagnitude < 0.05f) {    // 다음 노드에 도착할 때 프레임에 따라 minimumloop speed가 끼어드는 버벅임이 있었다.
                    }
                    else {
                        Vector3 dir = path;
                        dir.y = 0;
                        dir.Normalize ();

                        Forward = dir;

                        // A normal step is MoveSpeed*MoveScale*deltaTime; with the defaults 20 and
                        // 2 at 60 fps that is about 0.67 units. If the previous sample was
                        // overshot, this step instead uses the leftover length, within the same
                        // frame.
                        transform.position = ((remainMoveLen == 0) ? (transform.position + dir * TGDungeonFieldConst.Instance.MoveSpeed * TGDungeonFieldConst.Instance.MoveScale * Time.deltaTime) : (transform.position + remainMoveLen * dir));
                        remainMoveLen = 0.0f;
                        Vector3 curToStart = transform.position - startPos;
                        curToStart.y = 0.0f;
                        // When the step reaches or passes the sample, the distance from the new
                        // position to the sample is kept as leftover length, the character is
                        // snapped onto the sample, and the loop continues without yielding.
                        if (path.sqrMagnitude < 0.05f || path.sqrMagnitude <= curToStart.sqrMagnitude) { // 다음 노드가 너무 붙어있으면 움직인 길이를 세어보기도 전에 넘어갈 수도 있다.
                            Vector3 endToCurrrent = endPos - transform.position;
                            endToCurrrent.y = 0.0f;
                            remainMoveLen = endToCurrrent.magnitude;
                            transform.position = endPos;
                        }
                        else {
                            // When the sample is not yet reached, the character is grounded and
                            // the coroutine waits one frame before stepping again.
                            StickToGround ();    // 현재 위치 강제로 밟기.
                            yield return null;
                            continue;
                        }
                    }

                    // iterate sample points.
                    if (isReverseWay)
                        findCurNodeInSample--;
                    else
                        findCurNodeInSample++;
                    // Leaving the sample range in either direction ends this edge.
                    if (findCurNodeInSample < 0 || (findCurNodeInSample > wayInfo.SamplePositions.Count - 1))
                        break;
                }
                // At the end of an edge the node becomes the current location and is removed from
                // the route.
                _Location = ReservedNodes[0].nodeIndex;
                ReservedNodes.RemoveAt (0);

                if (characterType == CharacterType.MAIN_CHARACTER) {
                    TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = _Location;

                    // When the main character arrives at a stage node and an arrival condition is
                    // active for the current stage, a move packet is sent, event propagation is
                    // started, and the walk stops early. The remaining nodes stay in
                    // ReservedNodes.
                    if (TGDungeonFieldNodeManager.Instance.GetNode (_Location).StageTableData != null &&
                        TGEventManager.Instance.CheckHaveActiveCondition (
                            TGEventConditionDungeonFieldNodeArrive.Create (TGMasterLocationInfo.Instance.CurStage))) {
                        TGMasterLocationInfo.Instance.SendMovePacket (null);

                        TGEventManager.Instance.StartCoroutine (
                            TGEventManager.Instance.PropagateConditionChanged (
                                TGEventConditionDungeonFieldNodeArrive.Create (TGMasterLocationInfo.Instance.CurStage)));

                        break;
                    }
                }
            }
            // Idle plays whether the route finished or stopped early. The main character then
            // stores its location and reports the arrival node to TGDungeonField.
            PlayAnimation ("idle", true);
            if (characterType == CharacterType.MAIN_CHARACTER) {
                TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = _Location;
                TGDungeonField.Instance.OnNodeArrive (TGDungeonFieldNodeManager.Instance.GetNode (Location));
            }
        }
        if (characterType == CharacterType.PARTY_CHARS) {
            // Party characters are hidden again once they stop.
            SetInvisible (true);    // 캐릭터 숨기기.
        }
        isMoving = false;
    }
    
    // 이벤트 제거로 인해 필드캐릭터 UI가 캐릭터보다 뒤로 밀리는 현상 트랜스폼 직접 조정.
    public override void LateUpdate () {
        base.LateUpdate ();
        // The label follows the screen position of the Head bone plus the prefab's UI offset,
        // rounded to whole units. This happens only while both CharacterUI and CharacterTable are
        // set.
        if (CharacterUI && CharacterTable != null) {
            Vector3 uiOffset = new Vector3 (CharacterPrefab.Pivots.UIOffset.x, CharacterPrefab.Pivots.UIOffset.y, 0);
            Vector3 uiPos = TGUtil.GetPosInScreen (this.transform.position + GetBonePosition ("Head") + uiOffset);
            uiPos.x = Mathf.Round (uiPos.x);
            uiPos.y = Mathf.Round (uiPos.y);
            CharacterUI.transform.localPosition = uiPos;
        }
    }

    // 캐릭터 타입.
    public enum CharacterType {
        MAIN_CHARACTER,             // 소환사.
        PARTY_CHARS,                // 파티캐릭터.
        NODE_DISP_CHAR,             // 노드 표시 캐릭터. 이벤트와 큐피드
        FRIEND_CHARACTER,           // 필드 친구 캐릭터
    }

    /// <summary>
    /// CharacterUI is created in Start only for main and friend characters.
    /// </summary>
    public GameObject CharacterUI;
    /// <summary>
    /// FriendData is read only for friend characters, to get their node and nickname.
    /// </summary>
    public TGUserData FriendData;
    public CharacterType characterType;
}
