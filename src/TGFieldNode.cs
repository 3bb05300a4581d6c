/*
 * Controls one node of the field map graph: its type, whether it counts as conquered and
 * reachable, the stepping-stone mark and label that show that state, and how taps on it are
 * handled. Awake loads table data and wires any event actor. Start then removes colliders from
 * path nodes or starts the per-frame screen-space UI update, and InitNode records the transform
 * the tap animation returns to. CalcIsConquered decides conquest; for non-dungeon nodes it
 * searches the linked-node graph. CalcRoadInfo reads those results from this node and its
 * neighbours to set reachability, tint and the mark texture, so it belongs after them. The
 * forced-reachability fields override the stored conquered and reachable values inside the
 * property getters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static TGEnums;

[AddComponentMenu("TG/Field/FieldNode")]
public class TGFieldNode : TGBaseNode
{
    /// <summary>
    /// When set, StartNodeOpenAni fades the node from gray to its own colors; otherwise that call
    /// does nothing.
    /// </summary>
    [System.NonSerialized, HideInInspector]
    public bool NeedNodeOpenAni = false;

    /// <summary>
    /// RouteNode shares PathNode's value 0, so a RouteNode compares equal to PathNode in every type
    /// check below.
    /// </summary>
    public enum NodeType
    {
        PathNode = 0,
        TownNode,
        DungeonNode,
        RaidNode,
        FieldEventNode,
        EventNode,
        FishingNode,
        /// <summary>
        /// An alias for PathNode, not a separate type; switch statements and equality checks cannot
        /// tell the two apart.
        /// </summary>
        RouteNode = PathNode
    }

    /// <summary>
    /// Child object named "exterior", found in Awake. OnCharacterEnter and OnCharacterLeave toggle
    /// it only when it exists.
    /// </summary>
    private GameObject Exterior;
    public NodeType nodeType = NodeType.PathNode;
    public bool IsPort = false;
    public bool IsLandMark = false;
    public bool IsForceReachable = false;

    [System.NonSerialized, HideInInspector]
    public GameObject NodeLabel;

    public float NodeSight = 20.0f;
    /// <summary>
    /// Captured by InitNode and passed to the tap animation, so the node returns to its authored
    /// scale and position after a tap.
    /// </summary>
    private Vector3 oriScale = Vector3.one;
    private Vector3 oriPos = Vector3.one;

    /// <summary>
    /// Stepping-stone child whose renderer texture CalcRoadInfo swaps to show conquered, reachable
    /// or unreachable state.
    /// </summary>
    private Transform NodeMark;
    private Collider ColliderComp;
    /// <summary>
    /// Caches that CalcIsConquered has already run for this node. Nothing in this class clears it,
    /// so once set, later calls return immediately.
    /// </summary>
    private bool IsConquerInfoCalced;

    /// <summary>
    /// Parallel to RelObjMaterialColors: entry i of each list belongs to the same material, and
    /// SetObjToGray tints around that stored color.
    /// </summary>
    private List<Material> RelObjMaterials = new List<Material>();
    private List<Color> RelObjMaterialColors = new List<Color>();

    private TGFieldNodeEventActor FieldEventActor;
    private TGFieldCharacter NodeDispCharacter;

    [System.NonSerialized, HideInInspector]
    public TGDungeonsTable.Dungeon DungeonTableData;

    [System.NonSerialized, HideInInspector]
    public TGTownsTable.Town TownTableData;

    /// <summary>
    /// Stored conquest result. The IsConquered getter may ignore it in favour of the start node,
    /// the forced flags or IsForceReachable.
    /// </summary>
    [System.NonSerialized, HideInInspector]
    private bool mIsConquered = false;
    [System.NonSerialized, HideInInspector]
    public bool mBlockEnter = false;
    /// <summary>
    /// Together with mForceReachable, this forms a runtime override. When this is true,
    /// mForceReachable decides reachability, and for Town and Event nodes conquest as well. When
    /// both are set with mForceReachable false, the graph search treats the node as a wall.
    /// </summary>
    [System.NonSerialized, HideInInspector]
    public bool mIsSetForceReachable = false;
    [System.NonSerialized, HideInInspector]
    public bool mForceReachable = false;
    [System.NonSerialized, HideInInspector]
    private bool mIsReachable = false;

    /// <summary>
    /// Checks run in priority order. For example, a TownNode that is the start node but has
    /// mIsSetForceReachable true and mForceReachable false returns false, because the forced check
    /// comes before the start-node check.
    /// </summary>
    public bool IsConquered
    {
        get
        {
            if (nodeType == NodeType.TownNode || nodeType == NodeType.EventNode)
            {
                if (mIsSetForceReachable)
                {
                    return mForceReachable;
                }
            }

            if (TGFieldNodeManager.Instance.StartNodeIndex == nodeIndex)
            {
                return true;
            }

            if (IsForceReachable)
            {
                return true;
            }

            return mIsConquered;
        }
        // Writes only the backing field. Reading the property straight after can still return a
        // different value if one of the getter's overrides applies.
        set
        {
            mIsConquered = value;
        }
    }

    public bool IsReachable
    {
        // The character's current location is always reachable, even when forced unreachable.
        // After that the runtime override, then the serialized IsForceReachable, then the stored
        // value.
        get
        {
            if (TGField.Instance.MainCharacter.Location == nodeIndex)
            {
                return true;
            }

            if (mIsSetForceReachable)
            {
                return mForceReachable;
            }

            if (IsForceReachable)
            {
                return true;
            }

            return mIsReachable;
        }
        set
        {
            mIsReachable = value;
        }
    }

    /// <summary>
    /// True only for DungeonNode entries whose table row has the Dev type. Start destroys the whole
    /// GameObject for these.
    /// </summary>
    public bool IsDevdungeon()
    {
        if (nodeType != NodeType.DungeonNode)
        {
            return false;
        }

        if (DungeonTableData != null && DungeonTableData.Type == TGEnums.DungeonTypes.Dev)
        {
            return true;
        }

        return false;
    }
    /// <summary>
    /// If the home UI singleton exists, this component removes itself before any setup, so none of
    /// the node logic runs in that context.
    /// </summary>
    void Awake()
    {
        if(TGUIHome.Instance)
        {
            Object.Destroy(this);
            return;
        }

        // Town and Dungeon nodes without an authored stepping-stone child get one spawned from a
        // prefab and centred on the node. Other types may leave NodeMark null.
        NodeMark = transform.FindChild("F_O_SteppingStone");
        if (NodeMark == null)
        {
            if (nodeType == NodeType.TownNode || nodeType == NodeType.DungeonNode)
            {
                GameObject returnPrefab = Instantiate(TGLoader.Load("TogData/Common/F_O_SteppingStone_SC", "prf")) as GameObject;

                NodeMark = returnPrefab.transform;

                NodeMark.parent = transform;
                NodeMark.localPosition = Vector3.zero;
            }
        }

        // Dungeon and Raid nodes look up table rows by nodeIndex. If no row exists the node is
        // downgraded to PathNode, which later code treats as a plain path: no collider, no label,
        // no UI update.
        if (nodeType == NodeType.DungeonNode || nodeType == NodeType.RaidNode)
        {
            DungeonTableData = TGDungeonsTable.Instance.GetDungeon(nodeIndex);
            if (DungeonTableData == null)
            {
                nodeType = NodeType.PathNode;
            }
        }
        else if (nodeType == NodeType.TownNode)
        {
            TownTableData = TGTownsTable.Instance.GetTown(nodeIndex);
        }

        // The event actor is keyed by this node's index with a zero second component. Its events
        // are processed immediately, so they can already alter this node during Awake.
        TGEventActor eventActor = TGEventManager.Instance.GetEventActor(TGEventActor.EventActorType.FieldNode, TGEventActor.ComposeKey(nodeIndex, 0));
        if (eventActor != null)
        {
            FieldEventActor = new TGFieldNodeEventActor();
            FieldEventActor.FieldNode = this;
            FieldEventActor.EventActor = eventActor;
            eventActor.EventActorInterface = FieldEventActor;
            eventActor.ProcessEventImmediately();
        }

        ColliderComp = GetComponent<Collider>();

        Exterior = TGUtil.GetChild(this.transform, "exterior");
    }

    // Use this for initialization
    void Start()
    {
        // Dev dungeons are removed entirely, including the GameObject, before any collider or UI
        // work is done.
        if (IsDevdungeon() == true)
        {
            GameObject.Destroy(this.gameObject);
            return;
        }
        
        if (TGField.Instance == null)
            return;

        // Path nodes lose their collider so they cannot be tapped. Event nodes keep theirs only
        // when a runtime reachability override has already been set. Every other type starts the
        // endless UIUpdate loop that positions its label and event mark.
        if (nodeType == NodeType.PathNode)
        {
            if (ColliderComp)
            {
                GameObject.Destroy(ColliderComp);
            }
        }
        else if (NodeType.EventNode == nodeType)
        {
            if (mIsSetForceReachable == false)
            {
                GameObject.Destroy(ColliderComp);
            }
        }
        else
        {
            StartCoroutine(UIUpdate());
        }
    }
    /// <summary>
    /// beforeNode is expected to be a TGFieldNode. Path and Event nodes ignore it and use
    /// reachability alone. For other types, a move between two unconquered nodes is refused unless
    /// the character already stands on this node.
    /// </summary>
    public override bool isActivate(TGBaseNode beforeNode)
    {
        if (NodeType.PathNode == nodeType || NodeType.EventNode == nodeType)
        {
            return IsReachable;
        }

        if (beforeNode != null)
        {
            TGFieldNode tFieldNode = beforeNode as TGFieldNode;
            if (tFieldNode.IsConquered == false && IsConquered == false)
            {
                // Dungeon-Dungeon, Dungeon-Town, Town-Town is not movable.
                if (TGField.Instance.MainCharacter.Location != nodeIndex)
                {
                    return false;
                }
            }
        }

        return IsReachable;
    }

    /// <summary>
    /// Records the transform after touch handling is attached. It must run before any tap, or
    /// StartTapAni would return the node to Vector3.one for both scale and position.
    /// </summary>
    public void InitNode()
    {
        AttachTouchMessage();
        oriScale = transform.localScale;
        oriPos = transform.localPosition;
    }
    /// <summary>
    /// A label is built only when none exists and the node is a Town or Dungeon. In every other
    /// case prefabName stays empty and the coroutine ends. It also ends if no "UIFieldLabel" root
    /// object is found.
    /// </summary>
    public IEnumerator ResetLabel()
    {
        string prefabName = string.Empty;
        if (NodeLabel == null)
        {
            switch(nodeType) 
            {
            case NodeType.TownNode:
                prefabName = "UIWiz_FieldNodeLabel";
                break;
            case NodeType.DungeonNode:
                prefabName = "UIWiz_FieldNodeLabel";
                break;
            default:
                yield break;
            }
        }

        if (prefabName == string.Empty)
        {
	        yield break;
        }
        
        GameObject FieldLabelRoot = GameObject.Find("UIFieldLabel");
        if (FieldLabelRoot == null)
        {
            yield break;
        }
        
        GameObject prefabObject = TGLoader.Load("UI/World/" + prefabName, "prf") as GameObject;
        NodeLabel = GameObject.Instantiate(prefabObject);
        UILabel label = NodeLabel.GetComponentInChildren<UILabel>();

        // A dungeon's name appears only once the node is reachable; otherwise the label is blank.
        // Towns always show their name.
        if (nodeType == NodeType.DungeonNode || nodeType == NodeType.RaidNode)
        {
            if (DungeonTableData != null)
            {
                if (IsReachable == true)
                {
                    label.text = DungeonTableData.NameSID;
                }
                else
                {
                    label.text = string.Empty;
                }
            }
        }
        else if (nodeType == NodeType.TownNode)
        {
            if (TownTableData != null)
            {
                label.text = TownTableData.NameSID;
            }
        }

        // Scale is reset after parenting because reparenting under the UI root changes the local
        // scale.
        NodeLabel.transform.parent = FieldLabelRoot.transform;
        NodeLabel.transform.localScale = new Vector3(1f, 1f, 1f);
    }

    public override void CreateIndicator(TGEventElementIndicator Indicator)
    {
        // Indicators are shown on the field unless the indicator explicitly sets "ShowInField" to
        // false; when the value is missing it defaults to true.
        if(Indicator.GetBool("ShowInField", true) == false)
        {
            return;
        }

        base.CreateIndicator(Indicator);
    }

    /// <summary>
    /// Runs once per frame for as long as the component lives. Positions are recalculated only on
    /// frames when the main camera transform reports hasChanged.
    /// </summary>
    IEnumerator UIUpdate()
    {
        while (true)
        {
            if (Camera.main.transform.hasChanged)
            {
                TGGlobal.TmpScreenPos = TGUtil.GetPosInScreen(transform.position);

                if (NodeLabel)
                {
                    // The label sits 110 units below the node's screen position, rounded to whole
                    // units.
                    TGGlobal.TmpVector = TGGlobal.TmpScreenPos + new Vector3(0, -110, 0);

                    TGGlobal.TmpVector.x = Mathf.Round(TGGlobal.TmpVector.x);
                    TGGlobal.TmpVector.y = Mathf.Round(TGGlobal.TmpVector.y);

                    NodeLabel.transform.localPosition = TGGlobal.TmpVector;
                }

                if(EventMark)
                {
                    float Scale = TGGlobal.ScreenPerDefaultScreen;

                    Vector3 Offset = Vector3.zero;

                    // The mark is raised higher, 150 instead of 100, above the node the character
                    // stands on. The same offset also sets the length of the indicator line.
                    if (nodeIndex == TGField.Instance.MainCharacter.Location)
                    {
                        Offset = new Vector3(0.0f, 150.0f, 0.0f);
                    }
                    else
                    {
                        Offset = new Vector3(0.0f, 100.0f, 0.0f);
                    }
                    
                    TGGlobal.TmpVector = TGGlobal.TmpScreenPos + Offset;

                    // Defines an ellipse centred on the origin of the screen coordinates, with
                    // half-widths a (horizontal) and b (vertical), scaled by
                    // ScreenPerDefaultScreen. rr above 1 means the mark would fall outside the
                    // ellipse.
                    float a = Screen.height / Scale * 0.8f;
                    float b = Screen.height / Scale * 0.4f;

                    float shortR = b * b;
                    float longR = a * a;
                    float rr = TGGlobal.TmpVector.x * TGGlobal.TmpVector.x / longR + TGGlobal.TmpVector.y * TGGlobal.TmpVector.y / shortR;
                    if (rr > 1)
                    {
                        // Scales the vector onto the ellipse edge. Example with Screen.height 1000
                        // and Scale 1: a=800, b=400. For a mark at (1600,0), rr=4 and weight =
                        // 320000/(400*1600) = 0.5, which moves it to (800,0).
                        float weight = a * b / Mathf.Sqrt(longR * TGGlobal.TmpVector.y * TGGlobal.TmpVector.y + shortR * TGGlobal.TmpVector.x * TGGlobal.TmpVector.x);
                        TGGlobal.TmpVector.x = weight * TGGlobal.TmpVector.x;
                        TGGlobal.TmpVector.y = weight * TGGlobal.TmpVector.y;

                        TGGlobal.TmpDir = TGGlobal.TmpVector.normalized;
                        // When clamped, the arrow points toward the real off-screen direction; the
                        // extra 90 degrees aligns the sprite with that angle. The connecting line
                        // is hidden.
                        float angle = Mathf.Atan2(TGGlobal.TmpDir.y, TGGlobal.TmpDir.x) * Mathf.Rad2Deg;
                        TGUtil.GetChild(EventMark.transform, "sprArrow").transform.localRotation = Quaternion.Euler(0, 0, angle + 90);        	
                    
                        EventMark.GetComponent<TGIndicatorObject>().ToggleLine(false);
                    }
                    else
                    {
                        TGUtil.GetChild(EventMark.transform, "sprArrow").transform.localRotation = Quaternion.identity;

                        EventMark.GetComponent<TGIndicatorObject>().ToggleLine(true);
                        EventMark.GetComponent<TGIndicatorObject>().SetLineLength((int)Offset.y);
                    }

                    EventMark.transform.localPosition = TGGlobal.TmpVector;
                }
            }

            yield return null;
        }
    }

    public override void OnDestroy()
    {
        // Only nulls the list entries; the Material objects themselves are not destroyed here.
        for (int tCount = 0; tCount < RelObjMaterials.Count; tCount++)
        {
            RelObjMaterials[tCount] = null;
        }

        if (FieldEventActor != null)
        {
            FieldEventActor.OnDestroy();
            FieldEventActor = null;
        }

        if (NodeDispCharacter)
        {
            NodeDispCharacter = null;
        }

        base.OnDestroy();
    }
    /// <summary>
    /// Also runs from OnDisable, so disabling the node destroys its label. ResetLabel must be
    /// called again to rebuild it.
    /// </summary>
    public override void ReleaseRelObject()
    {
        base.ReleaseRelObject();

        if (NodeLabel)
        {
            GameObject.Destroy(NodeLabel);
            NodeLabel = null;
        }
    }

    /// <summary>
    /// One breadth-first step of the conquest search. It marks tmpNode as visited and examines its
    /// links, skipping itself and parentNode. It returns true on a conquered dungeon, the
    /// character's location, or a start or forced town. Other passable non-dungeon neighbours are
    /// appended to tmpCheckNodes for the caller to expand.
    /// </summary>
    private static bool CheckHasLinkedConqueredDungeonNode(TGFieldNode tmpNode, TGFieldNode parentNode
                                                    , bool needSetIsConquerInfoCalced
                                                    , ref List<int> tmpCheckNodes, ref HashSet<int> CheckedNodes)
    {
        // A node already visited in this search returns false, so cycles in the link graph do not
        // loop forever.
        if (CheckedNodes.Contains(tmpNode.nodeIndex))
        {
            return false;
        }
        CheckedNodes.Add(tmpNode.nodeIndex);

        for (int linkIndex = 0; linkIndex < tmpNode.linkedNodes.Count; linkIndex++)
        {
            TGFieldNode tmpLinkedNodes = (TGFieldNode)tmpNode.linkedNodes[linkIndex];

            if (tmpLinkedNodes == tmpNode)
            {
                continue;
            }

            if (parentNode == tmpLinkedNodes)
            {
                continue;
            }

            // Dungeon neighbours end the path either way: they are evaluated, never expanded.
            // Raid, Town, Path and the other types fall into the else branch and can be walked
            // through.
            if (tmpLinkedNodes.nodeType == NodeType.DungeonNode)
            {
                tmpLinkedNodes.CalcIsConquered(needSetIsConquerInfoCalced);

                if (tmpLinkedNodes.IsConquered)
                {
                    return true;
                }
            }
            else
            {
                if (TGField.Instance.MainCharacter.Location == tmpLinkedNodes.nodeIndex)
                {
                    return true;
                }

                if (tmpLinkedNodes.nodeType == NodeType.TownNode)
                {
                    if(tmpLinkedNodes.nodeIndex == TGFieldNodeManager.Instance.StartNodeIndex || tmpLinkedNodes.IsForceReachable)
                    {
                        return true;
                    }
                }

                // A neighbour forced unreachable is not queued, so the search cannot pass through
                // it.
                if (tmpLinkedNodes.mIsSetForceReachable == true && tmpLinkedNodes.mForceReachable == false)
                {
                    continue;
                }

                tmpCheckNodes.Add(tmpLinkedNodes.nodeIndex);
            }
        }

        return false;
    }

    /// <summary>
    /// For each direct link, a neighbour is checked first, then a fresh breadth-first search starts
    /// from it using a new visited set. parentNode is always this node, so no path runs back
    /// through the origin. Example: Town A - Path B - Path C - conquered Dungeon D makes A
    /// conquered.
    /// </summary>
    private bool CheckHasNearConqueredDungeonNode(bool needSetIsConquerInfoCalced)
    {
        for (int linkIndex = 0; linkIndex < linkedNodes.Count; linkIndex++)
        {
            TGFieldNode tmpLinkedNodes = (TGFieldNode)linkedNodes[linkIndex];

            if (tmpLinkedNodes.nodeType == NodeType.DungeonNode)
            {
                tmpLinkedNodes.CalcIsConquered(needSetIsConquerInfoCalced);

                if (tmpLinkedNodes.IsConquered)
                {
                    return true;
                }
            }
            else
            {
                if (TGField.Instance.MainCharacter.Location == tmpLinkedNodes.nodeIndex)
                {
                    return true;
                }

                if (tmpLinkedNodes.nodeType == NodeType.TownNode)
                {
                    if(tmpLinkedNodes.nodeIndex == TGFieldNodeManager.Instance.StartNodeIndex || tmpLinkedNodes.IsForceReachable)
                    {
                        return true;
                    }
                }

                // A neighbour forced unreachable blocks the search through it; other links are
                // still checked.
                if (tmpLinkedNodes.mIsSetForceReachable == true && tmpLinkedNodes.mForceReachable == false)
                {
                    continue;
                }

                List<int> tmpCheckNodes = new List<int>();
                HashSet<int> CheckedNodes = new HashSet<int>();

                List<int> tmpNextCheckNodes = new List<int>();

                bool tRetVal = CheckHasLinkedConqueredDungeonNode(tmpLinkedNodes, this, needSetIsConquerInfoCalced, ref tmpNextCheckNodes, ref CheckedNodes);
                tmpCheckNodes.AddRange(tmpNextCheckNodes);

                if (tRetVal)
                {
                    return true;
                }

                // Acts as a FIFO queue: the front index is expanded, then removed, and newly found
                // indices go to the back.
                while(tmpCheckNodes.Count > 0)
                {
                    tmpNextCheckNodes.Clear();

                    tRetVal = CheckHasLinkedConqueredDungeonNode(TGFieldNodeManager.Instance.GetNode(tmpCheckNodes[0]), this, needSetIsConquerInfoCalced, ref tmpNextCheckNodes, ref CheckedNodes);
                    if (tRetVal)
                    {
                        return true;
                    }

                    tmpCheckNodes.RemoveAt(0);
                    tmpCheckNodes.AddRange(tmpNextCheckNodes);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// needSetIsConquerInfoCalced false computes without caching, so the result can be recomputed
    /// later. The flag is also forwarded to every dungeon the search evaluates.
    /// </summary>
    public void CalcIsConquered(bool needSetIsConquerInfoCalced = true)
    {
        if (IsConquerInfoCalced)
        {
            return;
        }

        if (needSetIsConquerInfoCalced)
        {
            IsConquerInfoCalced = true;
        }

        // A forced-unreachable node is never conquered, and no graph search is run for it.
        if (mIsSetForceReachable == true && mForceReachable == false)
        {
            IsConquered = false;
            return;
        }

        // FieldEventNode and any other type outside these two groups keep their previous stored
        // value. Only the PathNode follow-up at the end may still run.
        if (nodeType == NodeType.PathNode || nodeType == NodeType.TownNode ||
            nodeType == NodeType.EventNode || nodeType == NodeType.FishingNode)
        {
            if (TGField.Instance.MainCharacter.Location == nodeIndex)
            {
                IsConquered = true;
            }
            else
            {
                IsConquered = CheckHasNearConqueredDungeonNode(needSetIsConquerInfoCalced);
            }
        }
        else if (nodeType == NodeType.DungeonNode || nodeType == NodeType.RaidNode)
        {
            GameObject OwnedObj = null;
            GameObject NonOwnedObj = null;
            if (NodeLabel)
            {
                OwnedObj = TGUtil.GetChild(NodeLabel.transform, "lblOwned");
                NonOwnedObj = TGUtil.GetChild(NodeLabel.transform, "lblNonOwned");
            }
            // Needs DungeonTableData, which Awake guarantees by turning dungeon or raid nodes
            // without table data into PathNode. The owned and non-owned labels are switched only
            // when conquered and never switched back here.
            IsConquered = TGStagesTable.Instance.CheckIsConquered(DungeonTableData.Index);

            if (IsConquered)
            {
                if (OwnedObj)
                {
                    OwnedObj.SetActive(true);
                }

                if (NonOwnedObj)
                {
                    NonOwnedObj.SetActive(false);
                }
            }
        }

        // A conquered path may host a field event. UpdateFieldEventInfo can turn it into a
        // FieldEventNode and spawn its display character.
        if (IsConquered && nodeType == NodeType.PathNode)
        {
            StartCoroutine(UpdateFieldEventInfo());
        }
    }

    /// <summary>
    /// A node counts as reachable if it or any linked node is conquered. With no links the loop
    /// never runs and the stored value is left unchanged. Neighbours' IsConquered is read directly,
    /// so their CalcIsConquered should already have run.
    /// </summary>
    public void CalcRoadInfo()
    {
        int linkIndex;
        TGFieldNode tmpNode;

        for (linkIndex = 0; linkIndex < linkedNodes.Count; linkIndex++)
        {
            tmpNode = (TGFieldNode)linkedNodes[linkIndex];

            if (tmpNode.IsConquered || IsConquered)
            {
                IsReachable = true;
                break;
            }
        }
        
        // Unreachable nodes the character is not standing on are grayed instantly, since no
        // duration is given. All other nodes get their original material colors back.
        if (IsReachable == false && nodeIndex != TGField.Instance.MainCharacter.Location)
        {
            if (TGField.Instance.MainCharacter.Location == nodeIndex)
            {
                StartCoroutine(SetObjToGray(false));
            }
            else
            {
                StartCoroutine(SetObjToGray(true));
            }
        }
        else
        {
            StartCoroutine(SetObjToGray(false));
        }

        // Town always uses the village texture. For a conquered dungeon: all achievements at the
        // current difficulty give clear; Normal or Hard gives win if every stage is cleared,
        // otherwise possible; other difficulties give win. Other conquered nodes give clear, and
        // unconquered nodes give possible or impossible by reachability.
        string texture = string.Empty;
        if (nodeType == NodeType.TownNode)
        {
            texture = "Textures/FieldObjs/textures/Tex_F_O_SteppingStone_field_village";
        }
        else if (IsConquered)
        {
            if (nodeType == NodeType.DungeonNode && DungeonTableData != null)
            {
                if (DungeonTableData != null && TGStagesTable.Instance.IsGetAllAchive(DungeonTableData.Index, TGMasterInfos.GetCurrentDifficulty()))
                {
                    texture = "Textures/FieldObjs/textures/Tex_F_O_SteppingStone_clear";
                }
                else if (TGMasterInfos.GetCurrentDifficulty() == DungeonDifficulty.Normal || TGMasterInfos.GetCurrentDifficulty() == DungeonDifficulty.Hard)
                {
                    bool isClear = GetIsClear();
                    if (isClear == true)
                    {
                        texture = "Textures/FieldObjs/textures/Tex_F_O_SteppingStone_win";
                    }
                    else
                    {
                        texture = "Textures/FieldObjs/textures/Tex_F_O_SteppingStone_Possible";
                    }
                }
                else
                {
                    texture = "Textures/FieldObjs/textures/Tex_F_O_SteppingStone_win";
                }
            }
            else
            {
                texture = "Textures/FieldObjs/textures/Tex_F_O_SteppingStone_clear";
            }
        }
        else
        {
            if (IsReachable)
            {
                texture = "Textures/FieldObjs/textures/Tex_F_O_SteppingStone_Possible";
            }
            else
            {
                texture = "Textures/FieldObjs/textures/Tex_F_O_SteppingStone_impossible";
            }
        }

        if (NodeMark)
        {
            // Setting .material gives this renderer its own material instance, so the texture
            // change affects only this node's mark.
            NodeMark.GetComponentInChildren<Renderer>().material.mainTexture = TGLoader.Load(texture, "tex") as Texture;
        }
    }

    /// <summary>
    /// Non-massive dungeons always count as cleared. For massive ones, only tiles whose
    /// InstanceIndex is -1 are checked, and every Stage node in them must be cleared at the current
    /// difficulty's version of that stage.
    /// </summary>
    private bool GetIsClear()
    {
        if (DungeonTableData.isMassive)
        {
            TGMassivedungeonfieldsTable.MassiveDungeonField MassiveDungeon = TGMassivedungeonfieldsTable.Instance.GetMassiveDungeonField(DungeonTableData.MassiveIndex);

            for (int i = 0; i < MassiveDungeon.DungeonTiles.Count; ++i)
            {
                if (MassiveDungeon.DungeonTiles[i].InstanceIndex != -1)
                    continue;

                for (int j = 0; j < MassiveDungeon.DungeonTiles[i].Nodes.Nodes.Count; ++j)
                {
                    if (MassiveDungeon.DungeonTiles[i].Nodes.Nodes[j].Type != TGEnums.NodeType.Stage)
                        continue;

                    DungeonDifficulty difficulty = TGMasterInfos.GetCurrentDifficulty();
                    TGStagesTable.Stage tStageTable = TGStagesTable.Instance.GetDiffStage(MassiveDungeon.DungeonTiles[i].Nodes.Nodes[j].Value, difficulty);

                    bool isClear = TGStageInfos.Instance.IsClearStage(tStageTable.Index);

                    if (isClear == false)
                        return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Starts the 0.2-second fade and returns at once; a caller that yields on this does not wait
    /// for the fade to finish.
    /// </summary>
    public IEnumerator StartNodeOpenAni()
    {
        if (NeedNodeOpenAni == false)
        {
            yield break;
        }

        StartCoroutine(SetObjToGray(false, 0.2f));
    }
    /// <summary>
    /// Ends immediately when no materials are registered. With duration 0 the loop is skipped and
    /// the final colors are applied directly. Mathf.Lerp clamps its third argument to the 0..1
    /// range.
    /// </summary>
    IEnumerator SetObjToGray(bool grayscale, float duration = 0f)
    {
        if (RelObjMaterials.Count == 0)
        {
            yield break;
        }

        float processedTime = 0f;
        while (processedTime < duration)
        {
            processedTime += Time.deltaTime;

            float value = Mathf.Lerp(TGFieldConst.Instance.FieldObjMinColor, 128, TGFieldConst.Instance.FieldObjMinColor + (processedTime / duration * (128 - TGFieldConst.Instance.FieldObjMinColor))) / 255f;

            if (grayscale)
            {
                for(int tCount = 0; tCount < RelObjMaterials.Count; tCount++)
                {
                    Material RelMaterial = RelObjMaterials[tCount];

                    // The offset of each stored color from mid-gray is added back, so tinted
                    // materials keep their relative hue while the base level changes.
                    Color colorWeight = RelObjMaterialColors[tCount] - Color.gray;

                    RelMaterial.SetColor(TGGlobal.TintColorID, new Color(0.5f - value, 0.5f - value, 0.5f - value, 1f) + colorWeight);
                }
            }
            else
            {
                for (int tCount = 0; tCount < RelObjMaterials.Count; tCount++)
                {
                    Material RelMaterial = RelObjMaterials[tCount];

                    Color colorWeight = RelObjMaterialColors[tCount] - Color.gray;

                    RelMaterial.SetColor(TGGlobal.TintColorID, new Color(value, value, value, 1f) + colorWeight);
                }
            }

            yield return TGUtil.WaitForEndOfFrame;
        }

        // Final state: grayscale sets the base to FieldObjMinColor/255 plus each material's
        // offset, while the other branch restores the exact stored color.
        if (grayscale)
        {
            for (int tCount = 0; tCount < RelObjMaterials.Count; tCount++)
            {
                Material RelMaterial = RelObjMaterials[tCount];

                float value = TGFieldConst.Instance.FieldObjMinColor / 255f;

                Color colorWeight = RelObjMaterialColors[tCount] - Color.gray;

                RelMaterial.SetColor(TGGlobal.TintColorID, new Color(value, value, value, 1f) + colorWeight);
            }
        }
        else
        {
            for (int tCount = 0; tCount < RelObjMaterials.Count; tCount++)
            {
                Material RelMaterial = RelObjMaterials[tCount];

                RelMaterial.SetColor(TGGlobal.TintColorID, RelObjMaterialColors[tCount]);
            }
        }

        yield return null;
    }

    public IEnumerator StartNodeProcedure()
    {
        yield return null;
    }

    /// <summary>
    /// Needs TGFieldConst to exist. Path nodes get no touch handling. Other nodes gain camera
    /// dragging and a tap message that calls OnSlotTap by name through the touch component.
    /// </summary>
    public void AttachTouchMessage()
    {
        if(TGFieldConst.Instance == null)
        {
            return;
        }

        if (nodeType == NodeType.PathNode)
        {
            return;
        }

        this.gameObject.AddComponent<TGDragCameraObject>();
        TGTouchMessage message = this.gameObject.AddComponent<TGTouchMessage>();

        message.TabNodeRadius = TGFieldConst.Instance.TabNodeRadius;

        message.target = this.gameObject;
        message.trigger = TGTouchMessage.Trigger.OnTap;
        message.functionName = "OnSlotTap";
    }
    public void OnSlotTap()
    {
        StartCoroutine(StartOnSlotTap());

        return;
    }

    /// <summary>
    /// Taps are ignored until the field has finished initialising. If an event is waiting on a
    /// touch of this node, the event handles the tap instead of the normal animation and field
    /// notification.
    /// </summary>
    IEnumerator StartOnSlotTap()
    {
        if (TGField.Instance.InitFinished == false)
        {
            yield break;
        }

        if(TGEventManager.Instance.CheckHaveActiveCondition(TGEventConditionFieldNodeTouch.Create(nodeIndex)))
        {
            StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(TGEventConditionFieldNodeTouch.Create(nodeIndex)));
        }
        else
        {
            // The coroutine is started by name so this StopCoroutine call can cancel an animation
            // still running, which restarts it from the beginning.
            StopCoroutine("StartTapAni");
            StartCoroutine("StartTapAni");

            TGField.Instance.OnNodeTapped(this);
        }

        yield break;
    }

    /// <summary>
    /// The collider is switched off for the whole animation, so the node cannot be hit again until
    /// it ends. Field event nodes animate their display character at its current transform instead
    /// of the node itself.
    /// </summary>
    IEnumerator StartTapAni()
    {
        if (ColliderComp != null)
        {
            ColliderComp.enabled = false;
        }

        if (nodeType == NodeType.FieldEventNode)
        {
            if (NodeDispCharacter != null)
            {
                yield return TGUtil.ObjectTapAni(NodeDispCharacter.transform, NodeDispCharacter.transform.localScale, NodeDispCharacter.transform.localPosition);
            }
        }
        else
        {
            yield return TGUtil.ObjectTapAni(this.transform, oriScale, oriPos);
        }

        if (ColliderComp != null)
        {
            ColliderComp.enabled = true;
        }
    }

    public void OnCharacterEnter()
    {
        if (Exterior)
        {
            // Started by name so the next enter or leave can stop it. The net effect is that the
            // exterior is hidden while the character is on the node and shown after it leaves.
            StopCoroutine("StartExteriorEffect");
            StartCoroutine("StartExteriorEffect", true);
        }
    }

    public void OnCharacterLeave()
    {
        if (Exterior)
        {
            StopCoroutine("StartExteriorEffect");
            StartCoroutine("StartExteriorEffect", false);
        }
    }

    IEnumerator StartExteriorEffect(bool IsEnter)
    {
        Exterior.SetActive(true);

        if (IsEnter)
        {
            Exterior.SetActive(false);
        }

        yield break;
    }

    private void OnEnable()
    {
    }
    private void OnDisable()
    {
        ReleaseRelObject();
    }

    /// <summary>
    /// A node keeps or gains field-event status only if an uncleared event exists for this field
    /// and node and the node is conquered. Otherwise it reverts to PathNode with touch disabled,
    /// and its display character is unregistered and released.
    /// </summary>
    public IEnumerator UpdateFieldEventInfo()
    {
        TGFieldEventManager.FieldEventInfo fieldEventInfo = TGFieldEventManager.Instance.GetFieldEventInfo(TGMasterLocationInfo.Instance.CurFieldIndex, nodeIndex);
        if (fieldEventInfo == null || fieldEventInfo.IsCleared || IsConquered == false)
        {
            if (nodeType == NodeType.FieldEventNode)
            {
                EnableTouch(false);

                nodeType = NodeType.PathNode;
            }

            if (NodeDispCharacter)
            {
                if (TGField.Instance.NodeDispCharacters.ContainsKey(nodeIndex))
                {
                    TGField.Instance.NodeDispCharacters.Remove(nodeIndex);
                }

                NodeDispCharacter.NeedDestroyFieldEventChar(false);
                NodeDispCharacter = null;
            }
        }
        else
        {
            if (nodeType == NodeType.PathNode)
            {
                EnableTouch(true);

                nodeType = NodeType.FieldEventNode;
            }

            // The character's data is fully loaded before it is created. If the stage's display
            // character has no table row, the coroutine stops and the node becomes a
            // FieldEventNode with no character.
            if (NodeDispCharacter == null)
            {
                TGCharsTable.Character CharTable = TGCharsTable.Instance.GetCharacter(TGStagesTable.Instance.GetStage(fieldEventInfo.EventStage).DispChar);
                if (CharTable == null)
                {
                    yield break;
                }

                TGCharprefabsTable.CharPrefab CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(CharTable.CharPrefab);

                yield return StartCoroutine(TGLoader.LoadCharacterData(CharPrefabTable, false, false));

                NodeDispCharacter = TGField.Instance.CreateNodeDispCharacters(this, CharTable, fieldEventInfo);
            }
        }
    }

    /// <summary>
    /// Enabling adds a 3x3x3 box collider when none is held, creates the touch and drag components
    /// if missing, and makes the collider a trigger. Disabling switches components off rather than
    /// removing them, so they can be reused later.
    /// </summary>
    private void EnableTouch(bool enable)
    {
        if (enable)
        {
            if (ColliderComp == null)
            {
                BoxCollider bc = this.gameObject.AddComponent<BoxCollider>();
                bc.size = UnityEngine.Vector3.one * 3;

                ColliderComp = bc;
            }
            else
            {
                ColliderComp.enabled = true;

                if (GetComponent<TGTouchMessage>())
                {
                    GetComponent<TGTouchMessage>().enabled = true;
                }
            }

            if (GetComponent<TGTouchMessage>() == null)
            {
                TGTouchMessage message = this.gameObject.AddComponent<TGTouchMessage>();

                message.TabNodeRadius = TGFieldConst.Instance.TabNodeRadius;

                message.target = this.gameObject;
                message.trigger = TGTouchMessage.Trigger.OnTap;
                message.functionName = "OnSlotTap";
            }

            if (GetComponent<TGDragCameraObject>() == null)
            {
                gameObject.AddComponent<TGDragCameraObject>();
            }

            ColliderComp.isTrigger = true;
        }
        else
        {
            if (ColliderComp)
            {
                ColliderComp.enabled = false;
            }

            if (GetComponent<TGTouchMessage>())
            {
                GetComponent<TGTouchMessage>().enabled = false;
            }

            if (GetComponent<TGDragCameraObject>())
            {
                GetComponent<TGDragCameraObject>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Returns indices of the nearest nodes of targetType. Each direct link either matches, or is
    /// searched through with its own visited set. A node can appear more than once. The result is
    /// sorted by ascending TGNodeWayInfoAdd weight from this node, and every listed node must carry
    /// that component.
    /// </summary>
    public List<int> GetNearNodesByType(NodeType targetType)
    {
        List<int> totalDungeons = new List<int>();

        for (int linkIndex = 0; linkIndex < linkedNodes.Count; linkIndex++)
        {
            TGFieldNode linkedNode = (TGFieldNode)linkedNodes[linkIndex];

            if (linkedNode.nodeType == targetType)
            {
                totalDungeons.Add(linkedNode.nodeIndex);
            }
            else
            {
                HashSet<int> tmpCheckedNodes = new HashSet<int>();
                List<TGFieldNode> tmpList = GetNearDungeonNodes(linkedNode, this, targetType, tmpCheckedNodes);
                for (int i = 0; i < tmpList.Count; i++)
                {
                    totalDungeons.Add(tmpList[i].nodeIndex);
                }
            }
        }

        if (totalDungeons.Count >= 2)
        {
            totalDungeons.Sort((int s1, int s2) =>
                                {
                                    return TGFieldNodeManager.Instance.GetNode(s1).GetComponent<TGNodeWayInfoAdd>().GetTotalWeight(this).CompareTo(TGFieldNodeManager.Instance.GetNode(s2).GetComponent<TGNodeWayInfoAdd>().GetTotalWeight(this));
                                }
                                );
        }

        // Always returns at least two entries. An empty result becomes this node's own index
        // twice, and a single match is duplicated. For example, [7] becomes [7, 7].
        if (totalDungeons.Count == 0)
        {
            totalDungeons.Add(nodeIndex);
            totalDungeons.Add(nodeIndex);
        }
        else if (totalDungeons.Count < 2)
        {
            totalDungeons.Add(totalDungeons[0]);
        }

        return totalDungeons;
    }

    /// <summary>
    /// Depth-first search that stops at the first match on each branch and never steps back to the
    /// node it came from. Matching nodes are not marked as visited, so one reachable by two routes
    /// is added twice.
    /// </summary>
    List<TGFieldNode> GetNearDungeonNodes(TGFieldNode node, TGFieldNode beforeNode, TGFieldNode.NodeType targetType, HashSet<int> tmpCheckedNodes)
    {
        if (tmpCheckedNodes.Contains(node.nodeIndex))
        {
            return new List<TGFieldNode>();
        }

        tmpCheckedNodes.Add(node.nodeIndex);

        List<TGFieldNode> totalDungeons = new List<TGFieldNode>();

        for (int i = 0; i < node.linkedNodes.Count; i++)
        {
            TGFieldNode tmpNode = (TGFieldNode)node.linkedNodes[i];

            if (tmpNode != beforeNode)
            {
                if (tmpNode.nodeType == targetType)
                {
                    totalDungeons.Add(tmpNode);
                }
                else
                {
                    List<TGFieldNode> tmpList = GetNearDungeonNodes(tmpNode, node, targetType, tmpCheckedNodes);
                    totalDungeons.AddRange(tmpList);
                }
            }
        }
        return totalDungeons;
    }

    public void ApplyQuality()
    {
    }

    /// <summary>
    /// Town and Dungeon nodes with table data print their NameSID; everything else falls back to
    /// the base description.
    /// </summary>
    public override string ToString()
    {
        if (nodeType == NodeType.TownNode && TownTableData != null)
        {
            return TownTableData.NameSID;
        }
        else if (nodeType == NodeType.DungeonNode && DungeonTableData != null)
        {
            return DungeonTableData.NameSID;
        }

        return base.ToString();
    }
}
