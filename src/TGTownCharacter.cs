/*
 * Drives one character in the town grid: it walks from cell to cell, keeps its sprite turned to
 * face the camera, and, for the main character, passes arrival on to gates, NPC nodes and
 * buildings. Start adds a name label for main and friend characters and snaps the body to the
 * ground. CreateSprite builds the visual, and each later change to Forward or Rotation redraws it
 * through UpdateSprite. MoveToNode is a coroutine that turns _GoalLocation into the cell list
 * ReservedGrids and steps toward each cell frame by frame, advancing _Location on arrival. Trigger
 * callbacks set RelGateArea, which the gate properties read once movement ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("TG/Field/TownCharacter")]
public class TGTownCharacter : TGCharacterBase
{
    /// <summary>
    /// The type decides which label Start builds, whether movement sends a packet and runs arrival
    /// logic, where NPC speed comes from, and when party members are shown.
    /// </summary>
    public enum CharacterType
    {
        MAIN_CHARACTER = 0,
        NPC_CHARACTER,
        FRIEND_CHARACTER,
        DUMMY_CHARACTER,
        PARTY_CHARS,
    }

    public CharacterType characterType = CharacterType.MAIN_CHARACTER;
    /// <summary>
    /// Read only for FRIEND_CHARACTER in Start, where its nickName fills the label, so it must be
    /// set before Start for that type.
    /// </summary>
    public TGUserData FriendData = null;
    /// <summary>
    /// NPC characters take their walking speed from this node in MoveToNode, so it must be set
    /// before an NPC moves.
    /// </summary>
    public TGTownNode RelTownNode = null;

    /// <summary>
    /// Created in Start for main and friend characters and parented under the widget centre rather
    /// than this object, so OnDestroy removes it explicitly.
    /// </summary>
    public GameObject CharacterUI = null;
    public GameObject MainCharacterEffect = null;

    [System.NonSerialized]
    [HideInInspector]
    public TGTownNode TargetTownNode = null; // don't save

    [System.NonSerialized]
    [HideInInspector]
    public int _PrevLocation = -1;          // don't save

    [System.NonSerialized]
    [HideInInspector]
    public TGBaseTownGateArea RelGateArea;  // don't save

    [System.NonSerialized]
    [HideInInspector]
    public int BuildingIndex = 0;     // don't save

    /// <summary>
    /// Remaining path cells, consumed from the front as each is reached; MoveToNode replaces the
    /// whole list with its freshly computed one.
    /// </summary>
    public List<int> ReservedGrids = new List<int>();
    /// <summary>
    /// Not normalized when assigned; UpdateSprite normalizes it in place before use.
    /// </summary>
    public Vector3 _Forward = new Vector3(-1, 0, -1);

    public int PrevLocation
    {
        get
        {
            return _PrevLocation;
        }
        set
        {
            _PrevLocation = value;
        }
    }

    /// <summary>
    /// True only for a TOWN_GATE area; a building gate area also counts if its type is TOWN_GATE.
    /// </summary>
    public bool IsInExitGateArea
    {
        get
        {
            if (RelGateArea == null)
                return false;

            if (RelGateArea.TownGateType == TGBaseTownGateArea.TownGateTypeEnum.TOWN_GATE)
                return true;

            return false;
        }
    }

    public bool IsInDungeonGateArea
    {
        get
        {
            if (RelGateArea == null)
                return false;

            if (RelGateArea.TownGateType == TGBaseTownGateArea.TownGateTypeEnum.DUNGEON_GATE)
                return true;

            return false;
        }
    }

    public Vector3 Forward
    {
        get
        {
            return this._Forward;
        }
        // Every assignment redraws the sprite, and MoveToNode assigns it once per cell.
        set
        {
            this._Forward = value;
            UpdateSprite();
        }
    }

    /// <summary>
    /// Facing as a byte direction measured from Vector3.left; the main character sends this value
    /// as CurRotation.
    /// </summary>
    public int Rotation
    {
        get
        {
            return TGUtil.GetByteDir( Vector3.left, Forward );
        }
        set
        {
            Forward = TGUtil.GetForward( Vector3.left, value );
        }
    }

    // Use this for initialization
    void Start()
    {
        // With the goal equal to the current cell, a MoveToNode call without a new goal only
        // settles onto that cell.
        _GoalLocation = _Location;
        if (characterType != CharacterType.NPC_CHARACTER &&
            characterType != CharacterType.DUMMY_CHARACTER&&
            characterType != CharacterType.PARTY_CHARS )
        {
            GameObject go = TGLoader.Load("UI/World/UIWiz_FieldCharacter", "prf") as GameObject;
            CharacterUI = GameObject.Instantiate(go);
            CharacterUI.transform.parent = TGGlobal.WidgetCenter.transform;
            CharacterUI.transform.localScale = Vector3.one;

            // A friend's label shows FriendData.nickName and hides the user label; the main
            // character shows the master nickname and hides the character label.
            if (characterType == CharacterType.FRIEND_CHARACTER)
            {
                CharacterUI.transform.FindChild("lblField_User").gameObject.SetActive(false);
                CharacterUI.transform.FindChild("lblField_Char").gameObject.GetComponent<UILabel>().text = FriendData.nickName;
            }
            else if (characterType == CharacterType.MAIN_CHARACTER)
            {
                CharacterUI.transform.FindChild("lblField_Char").gameObject.SetActive(false);
                CharacterUI.transform.FindChild("lblField_User").gameObject.GetComponent<UILabel>().text = TGMasterInfos.Instance.NickName;
            }
        }

        StickToGround();
    }

    void OnDestroy()
    {
        OnDestroyCharacterBase();
        Destroy(CharacterUI);
    }

    public void OnCharResourceLoaded()
    {
        UpdateSprite();
    }

    public void CreateSprite()
    {
        // Without a prefab, no resource or shadow is built and party members are not hidden.
        if (CharacterPrefab == null)
            return;

        Vector3 Scale = Vector3.one;
        if( characterType == CharacterType.PARTY_CHARS)
        {
            // Party members get a uniform scale, so passing Vector3.one * Scale.x equals Scale.
            Scale = Vector3.one * TGGlobal.PartyCharacterScale;
        }

        CharResource = TGCharResourceHandler.CreateCharResourceHandler(this, CharacterPrefab, Vector3.one * Scale.x);
        // Native NPC prefabs also scale the transform by the pivot scale; z is multiplied by the
        // pivot's x value.
        if (characterType == CharacterType.NPC_CHARACTER &&
            CharacterPrefab.Type == TGEnums.CharPrefabTypes.Native)
        {
            this.transform.localScale = new Vector3(this.transform.localScale.x * CharacterPrefab.Pivots.Scale.x, this.transform.localScale.y * CharacterPrefab.Pivots.Scale.y, this.transform.localScale.z * CharacterPrefab.Pivots.Scale.x);
        }
        ResetShadow(Scale);

        if(characterType == CharacterType.PARTY_CHARS )
        {
            // Party members start hidden and appear only while MoveToNode is walking them.
            SetInvisible( true );
        }
    }

    public void UpdateSprite()
    {
        _Forward.Normalize();
        // Uses the horizontal forward of the main camera's parent, so Camera.main must have a
        // parent.
        Vector3 camForward = Camera.main.transform.parent.forward;
        camForward.y = 0;
        camForward.Normalize();
        float angle = Vector3.Angle(Forward, camForward);
        // Vector3.Angle gives only 0–180; the sign of the cross product's y picks the side.
        // Example: Forward (1,0,0) and camera (0,0,1) give 90 and a cross of (0,-1,0), so the
        // angle becomes 270.
        if (Vector3.Cross(Forward, camForward).y < 0)
        {
            angle = 360 - angle;
        }

        ResetSprite(Forward, camForward, angle);
    }

    public void StickToGround()
    {
        // Casts from 5 units above, down at most 100 units, on the geometry mask only; on a miss
        // the position is left unchanged. It shares the TGGlobal ray fields.
        TGGlobal.RayStart = transform.position;
        TGGlobal.RayDir = Vector3.down;
        TGGlobal.RayStart.y += 5;

        if (Physics.Raycast(TGGlobal.RayStart, TGGlobal.RayDir, out TGGlobal.HitInfo, 100, TGGlobal.GeometryColliderLayerMask))
        {
            transform.position = TGGlobal.HitInfo.point + TGTownConst.Instance.CharacterOffset;
        }
    }

    public void NeedResetCamera()
    {
        TGTown.Instance.SetCameraPos(transform.position + TGGlobal.FieldCameraOffset);
    }

    /// <summary>
    /// Coroutine that computes a path to _GoalLocation, reserves it, and walks it one cell at a
    /// time; the main character also reports the move and handles arrival.
    /// </summary>
    public IEnumerator MoveToNode()
    {
        // The main character does nothing while the town blocks movement.
        if (TGTown.Instance.BlockMove && characterType == CharacterType.MAIN_CHARACTER)
            yield break;

        // Get Current Vector
        Vector3 CurPosition = this.transform.position;
        // Only horizontal distance is compared; height is ignored.
        CurPosition.y = 0;

        // Calc Turget Pos
        Vector3 TargetPosition = TGTown.Instance.GetGridPos(BuildingIndex, _GoalLocation, true);
        TargetPosition.y = 0;

        Vector3 MoveDiff = CurPosition - TargetPosition;
        // Already on the goal cell: a main character standing in a gate leaves or enters the
        // dungeon at once, and ReservedGrids is left untouched.
        if (MoveDiff.sqrMagnitude < Mathf.Epsilon)
        {
            if( IsInExitGateArea && characterType == CharacterType.MAIN_CHARACTER)  TGTown.Instance.OnBackTown( TGEnums.TownGateDir.END );
            else if( IsInDungeonGateArea && characterType == CharacterType.MAIN_CHARACTER)  TGTown.Instance.EnterDungeon(); 
            yield break;
        }

        if( characterType == CharacterType.PARTY_CHARS )
        {
            // Party members become visible only when they actually move.
            SetInvisible( false );
        }

        // Calc Shortest Path to Target;
        int prevLocation = this.Location;
        List<int> chkIdxs = new List<int>();
        if (_GoalLocation != prevLocation)
        {
            // The start cell is corrected only when a non-NPC stands in an NPC node.
            bool isNPCNode = TGTownNodeManager.Instance.IsInNPCNode(TGMasterLocationInfo.ComposeTownNodeIndex(BuildingIndex, _Location));

            /// 보정 Test.
            bool IncludePrevGrid = false;
            if( isNPCNode && characterType != CharacterType.NPC_CHARACTER)
            {
                int[] prevLocationParams = TGNavGridHelper.DecomposePos(prevLocation);
                // prevDiff and goalDiff point from the current cell and from the goal cell toward
                // the actual position.
                Vector3 prevDiff = this.transform.position - TGTown.Instance.GetGridPos(BuildingIndex,prevLocationParams[0], prevLocationParams[1]);

                int[] goalLocationParams = TGNavGridHelper.DecomposePos(_GoalLocation);
                Vector3 goalDiff = this.transform.position - TGTown.Instance.GetGridPos(BuildingIndex, goalLocationParams[0], goalLocationParams[1]);
                
                prevDiff.Normalize();
                goalDiff.Normalize();

                // After normalizing, the magnitude is 1 or 0, so this only skips standing exactly
                // on the cell centre.
                if (prevDiff.magnitude > 0.1f)
                {
                    // A negative dot means the current cell and the goal lie on opposite sides of
                    // the actual position; otherwise the current cell is later prepended to the
                    // path.
                    if (Vector3.Dot(prevDiff, goalDiff) < 0f)
                    {
                        // 반대방향으로 향하는중임..
                        int guessPrevLocation = -1;

                        // guess prev towards isnt in node
                        prevLocationParams = TGNavGridHelper.DecomposePos(prevLocation);

                        // Picks the neighbour along the drift, checking z before x. Example:
                        // prevDiff (0.6,0,0.8) gives the z+1 neighbour. If no component passes
                        // 0.5, the guess stays -1.
                        if (prevDiff.z > 0.5f)
                        {
                            guessPrevLocation = TGNavGridHelper.ComposePos(prevLocationParams[0], prevLocationParams[1] + 1);
                        }
                        else if (prevDiff.z < -0.5f)
                        {
                            guessPrevLocation = TGNavGridHelper.ComposePos(prevLocationParams[0], prevLocationParams[1] - 1);
                        }
                        else if (prevDiff.x > 0.5f)
                        {
                            guessPrevLocation = TGNavGridHelper.ComposePos(prevLocationParams[0] + 1, prevLocationParams[1]);
                        }
                        else if (prevDiff.x < -0.5f)
                        {
                            guessPrevLocation = TGNavGridHelper.ComposePos(prevLocationParams[0] - 1, prevLocationParams[1]);
                        }

                        if (guessPrevLocation != -1)
                        {
                            // The neighbour replaces the start only if the path between them has
                            // more than one cell and ends at the neighbour. The list is cleared so
                            // the real path search starts empty.
                            if (TGTown.Instance.CalcGridsOnWay(guessPrevLocation, prevLocation, ref chkIdxs))
                            {
                                if (chkIdxs.Count > 1 &&  chkIdxs[chkIdxs.Count - 1] == guessPrevLocation)
                                {
                                    prevLocation = guessPrevLocation;
                                }
                            }
                            chkIdxs.Clear();
                        }
                    }
                    else
                    {
                        IncludePrevGrid = true;
                    }
                }
            }

            // The resulting list ends at the goal, which the main-character branch below relies
            // on.
            bool isGoalReachable = TGTown.Instance.CalcGridsOnWay(_GoalLocation, TGMasterLocationInfo.ComposeTownNodeIndex( BuildingIndex, prevLocation), ref chkIdxs);
            // When the main character cannot reach the town start position, _Location is set to it
            // directly and the walk still uses whatever list came back.
            if (!isGoalReachable && characterType == CharacterType.MAIN_CHARACTER && _GoalLocation == TGTownNodeManager.Instance.GetStartComposedPos())
            {
                // 도달할수 없는곳은 강제로 세워준다.
                _Location = _GoalLocation;
            }

            if (IncludePrevGrid)
            {
                // With the current cell prepended, the RemoveAt(0) below drops this copy instead
                // of the path's own first cell.
                chkIdxs.Insert(0, prevLocation);
            }
        }
        else
        {
            // Move near position to fit character position.
            chkIdxs.Add(_GoalLocation);
        }

        // The first entry is dropped only while two or more remain, so a single-cell list still
        // walks onto that cell.
        if (chkIdxs.Count > 1)
        {
            // 0, current in list, remove it
            chkIdxs.RemoveAt(0);
        }

        // if count is zero, already in goal position.
        if (characterType == CharacterType.MAIN_CHARACTER)
        {
            if (chkIdxs.Count > 0)
            {
                // 바쁜 동안, 예약했던 포인트 변경
                if (ReservedGrids.Count == 0 || ReservedGrids[ReservedGrids.Count - 1] != chkIdxs[chkIdxs.Count - 1])
                {
                    _GoalLocation = chkIdxs[chkIdxs.Count - 1];
                    ReservedGrids = chkIdxs;

                    // 마지막칸에 도달하고 나면, 바라보는 방향이 이상해지므로, 캐릭터를 강제로 돌려준다.
                    int rotation = Rotation;
                    if (ReservedGrids.Count > 1)
                    {
                        Vector3 lastDir = TGTown.Instance.GetGridPos(BuildingIndex, ReservedGrids[ReservedGrids.Count - 1]) - TGTown.Instance.GetGridPos(BuildingIndex, ReservedGrids[ReservedGrids.Count - 2]);
                        rotation = TGUtil.GetByteDir(Vector3.left, lastDir);
                    }

                    // 이동.
                    int[] targetPosition = TGNavGridHelper.DecomposePos(_GoalLocation);

                    // CurTownNodeIndex holds the goal only while the packet is sent, then goes
                    // back to the current location.
                    TGMasterLocationInfo.Instance.CurTownNodeIndex = TGMasterLocationInfo.ComposeTownNodeIndex( BuildingIndex, _GoalLocation );
                    TGMasterLocationInfo.Instance.CurRotation = (byte)rotation;
                    TGMasterLocationInfo.Instance.SendMovePacket(null);
                    TGMasterLocationInfo.Instance.CurTownNodeIndex = TGMasterLocationInfo.ComposeTownNodeIndex(BuildingIndex, _Location);

                    /// NPC 이동관련
                    int lastNextGrid = -1;
                    // The cell before the goal, or the current location for short paths, is passed
                    // to GetGridPos to place the touch marker at the goal.
                    if (chkIdxs.Count > 2)
                    {
                        lastNextGrid = chkIdxs[chkIdxs.Count - 2];
                    }
                    else
                    {
                        lastNextGrid = Location;
                    }

                    TGTown.Instance.TownTouchPoint.transform.position = TGTown.Instance.GetGridPos(BuildingIndex, targetPosition[0], targetPosition[1], true, lastNextGrid);
                    // Turning the marker off and on re-enables it even when it is already active.
                    TGTown.Instance.TownTouchPoint.SetActive(false);
                    TGTown.Instance.TownTouchPoint.SetActive(true);

                }
            }

            // Party destinations are reset each time the main character gets here, even when the
            // path is unchanged.
            TGTown.Instance.ResetPartyDest();
        }
        else 
        {
            ReservedGrids = chkIdxs;
        }

        // Both arrays follow ReservedGrids indices; index 0 is never filled by the loop and stays
        // zero.
        Vector3[] MoveDirWithoutOverPoint = new Vector3[ReservedGrids.Count];
        Vector3[] MovingOffset = new Vector3[ReservedGrids.Count];

        // 전칸으로부터 이번칸으로 향하는 벡터를 구한다.
        Vector3 nextDir = Vector3.zero;
        // Runs from the end. When the direction into cell i turns against the next leg (dot <
        // 0.9), nextDir takes the next leg's direction, and earlier cells keep it until another
        // turn. Example: +x then +z gives dot 0, so the +x leg gets offset (0,0,0.3) and the
        // facing leans into the turn.
        for (int i = ReservedGrids.Count - 1; i > 0; i--)
        {
            int[] nowPos = TGNavGridHelper.DecomposePos(ReservedGrids[i]);
            Vector3 nowPosVec = TGTown.Instance.GetGridPos(BuildingIndex, nowPos[0], nowPos[1]);

            int[] prevPos = TGNavGridHelper.DecomposePos(ReservedGrids[i - 1]);
            Vector3 prevPosVec = TGTown.Instance.GetGridPos( BuildingIndex,prevPos[0], prevPos[1]);

            Vector3 moveOffset = nowPosVec - prevPosVec;

            MoveDirWithoutOverPoint[i] = moveOffset.normalized;

            if (i != ReservedGrids.Count - 1)
            {
                // 이동거리 조절 보정.
                if (Vector3.Dot(MoveDirWithoutOverPoint[i], MoveDirWithoutOverPoint[i + 1]) < 0.9f )
                {
                    nextDir = MoveDirWithoutOverPoint[i + 1];
                }
                MovingOffset[i] = nextDir * 0.3f;

            }
            else
            {
                MovingOffset[i] = Vector3.zero;
            }
        }

        // Carries the overshoot distance from one cell into the first step toward the next.
        float moveSpeedScale = 0f;
        // Counts cells consumed so far; it indexes MovingOffset in step with the original
        // ReservedGrids.
        int curForwardIdx = 0;
        {
            isMoving = true;

            /// For each 
            while( ReservedGrids.Count > 0 )
            {
                // Get Turget Grid Vector
                Vector3 CurPos = this.transform.position;

                int[] params_fixed = TGNavGridHelper.DecomposePos(ReservedGrids[0]);
                Vector3 goalGridPos_fixed = Vector3.zero;

                // NPCs always pass false as the fourth GetGridPos argument; other types pass true
                // only for the last cell.
                if (characterType == CharacterType.NPC_CHARACTER)
                {
                    goalGridPos_fixed = TGTown.Instance.GetGridPos(BuildingIndex, params_fixed[0], params_fixed[1],false, _Location) ;
                }
                else
                {
                    goalGridPos_fixed = TGTown.Instance.GetGridPos(BuildingIndex, params_fixed[0], params_fixed[1], ReservedGrids.Count == 1, _Location);
                }


                Vector3 vNowDir = goalGridPos_fixed - CurPos;
                Vector3 vMoveSmoothDir = vNowDir;
                vMoveSmoothDir.y = 0;
                vMoveSmoothDir.Normalize();
                // Facing is the move direction plus the corner lean plus 1% of the old facing.
                // Example: (1,0,0)+(0,0,0.3)+(0.01,0,0) gives (1.01,0,0.3), which UpdateSprite
                // normalizes.
                Forward = vMoveSmoothDir + MovingOffset[curForwardIdx] + (Forward * 0.01f);

                curForwardIdx++;
                // The move animation starts once and is not restarted on each cell.
                if (!IsPlayingAnimation("move"))
                {
                    PlayAnimation("move", true, TGTownConst.Instance.MoveScale);
                }

                float moveSpeed = TGTownConst.Instance.MoveSpeed;
                if( characterType == CharacterType.NPC_CHARACTER )
                {
                    moveSpeed = RelTownNode.MoveSpeed;
                }

                while (true)
                {
                    if (moveSpeedScale == 0)
                    {
                        // Normal step of speed × MoveScale × deltaTime; with the defaults 20 and 2
                        // at 60 fps, this is about 0.67 units per frame.
                        transform.position = transform.position + vMoveSmoothDir * moveSpeed * TGTownConst.Instance.MoveScale * Time.deltaTime;
                    }
                    else
                    {
                        // 넘은경우 최종 처리
                        transform.position = transform.position + vMoveSmoothDir * moveSpeedScale;
                        moveSpeedScale = 0;
                    }

                    // CurPos stays fixed at the start of the segment, so this compares the needed
                    // horizontal distance with the total distance covered so far.
                    Vector3 CurPos_fixed = goalGridPos_fixed - CurPos;
                    CurPos_fixed.y = 0;

                    Vector3 curMove = this.transform.position - CurPos;
                    curMove.y = 0;

                    if (CurPos_fixed.magnitude <= curMove.magnitude)
                    {
                        Vector3 posInc = goalGridPos_fixed - transform.position;
                        posInc.y = 0;
                        // The distance past the goal is kept and spent on the next cell in the
                        // same frame, with no yield, so the overall speed stays even.
                        moveSpeedScale = posInc.magnitude;

                        this.transform.position = goalGridPos_fixed;
                        break;
                    }
                    else
                    {
                        StickToGround();
                        // Grounds the body and waits a frame before the next step.
                        yield return null;
                    }
                }

                /// 예약 Dest 갱신
                _Location = ReservedGrids[0];
                ReservedGrids.RemoveAt(0);
            }
            PlayAnimation("idle", true);

            if (characterType == CharacterType.MAIN_CHARACTER)
            {
                // The master location is synced to the final cell.
                TGMasterLocationInfo.Instance.CurTownNodeIndex = TGMasterLocationInfo.ComposeTownNodeIndex(BuildingIndex, Location);

                TGTownNode targetNode = null;
                long goalNodeIndex = TGMasterLocationInfo.ComposeTownNodeIndex(BuildingIndex, _GoalLocation );

                // Only the first match runs: exit gate, then dungeon gate, then a node at the
                // goal, then a pending building target.
                if (IsInExitGateArea)
                {
                    if (BuildingIndex == 0)
                    {
                        TGTown.Instance.ExitTown(TGEnums.TownGateDir.END);
                    }
                    else
                    {
                        TGTown.Instance.OnExitBuilding(this);
                    }
                }
                else if (IsInDungeonGateArea)
                {
                    TGTown.Instance.EnterDungeon();
                }
                else if (TGTownNodeManager.Instance.mTownNodes.TryGetValue(goalNodeIndex, out targetNode) == true)
                {
                    // Turns to face the node's NPC; the node action runs only for the node that
                    // was targeted.
                    if (targetNode.NPCCharacter)
                    {
                        Forward = targetNode.NPCCharacter.transform.position - transform.position;
                        UpdateSprite();
                    }

                    if (targetNode == TargetTownNode)
                    {
                        targetNode.CheckNodeAction();
                    }
                }
                else if (TGTown.TargetObject.Target != null)
                {
                    // Building
                    TGTown.Instance.OnEnterBuilding( this, (TGTown.TargetObject.Target as TGTownBuilding).BuildingIndex);
                }

                TGTown.Instance.TownTouchPoint.SetActive(false);

            }

            if (characterType == CharacterType.PARTY_CHARS)
            {
                // Party members hide again once the walk ends.
                SetInvisible(true);
            }

            isMoving = false;
        }
    }

    public override void LateUpdate()
    {
        base.LateUpdate();

        if (CharacterUI)
        {
            // The label follows the head bone plus the prefab's UI offset in screen space, rounded
            // to whole units; this needs CharacterPrefab whenever CharacterUI exists.
            Vector3 uiOffset = new Vector3(CharacterPrefab.Pivots.UIOffset.x, CharacterPrefab.Pivots.UIOffset.y, 0);
            Vector3 uiPos = TGUtil.GetPosInScreen(transform.position + GetBonePosition("Head") + uiOffset);
            uiPos.x = Mathf.Round(uiPos.x);
            uiPos.y = Mathf.Round(uiPos.y);
            CharacterUI.transform.localPosition = uiPos;
        }
    }

    void OnResponseFieldMove(bool Success, LitJson.JsonData Recv)
    {
        if (Success)
        {
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Only the main character tracks gates. A town gate sets TownExitDir, a building gate sets
        // TownBuildingDir, and both record RelGateArea.
        if (characterType != CharacterType.MAIN_CHARACTER)
            return;

        if (other.GetComponent<TGTownGateArea>())
        {
            TGMasterLocationInfo.Instance.TownExitDir = other.GetComponent<TGTownGateArea>().GateDir;
            RelGateArea = other.GetComponent<TGTownGateArea>();
        }
        else if (other.GetComponent<TGTownBuildingGateArea>())
        {
            TGMasterLocationInfo.Instance.TownBuildingDir = other.GetComponent<TGTownBuildingGateArea>().GateDir;
            RelGateArea = other.GetComponent<TGTownBuildingGateArea>();
        }
    }

    void OnTriggerExit(Collider other)
    {
        // Leaving either kind of gate clears RelGateArea, whichever gate was recorded.
        if (characterType != CharacterType.MAIN_CHARACTER)
            return;

        if (other.GetComponent<TGTownGateArea>())
        {
            RelGateArea = null;
        }
        else if (other.GetComponent<TGTownBuildingGateArea>())
        {
            RelGateArea = null;
        }
    }

    public void ResetTargetNode()
    {
        // The targeted node's NPC resumes roaming and loses its overlay effect; with no target,
        // only the field is cleared.
        if (TargetTownNode)
        {
            TargetTownNode.StartNPCRoaming();
            if (TargetTownNode.NPCCharacter)
            {
                TGOverlayEffectManager.Instance.RemoveOverlayEffect(TargetTownNode.NPCCharacter.gameObject);
            }
        }
        TargetTownNode = null;
    }
}
