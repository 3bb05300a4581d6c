/*
 * Makes a town building tappable, ties it to an event actor for the current field node, and loads
 * the interiors it opens into. A tap either enters the building or sends the main character to the
 * nearest gate that passes the path check. LoadTownObj creates this building's
 * TGTownBuildingInside, then chains LoadLinkedNode for each linked gate direction, placing every
 * interior off to the side by slot and direction. The gate, grid and bounds getters all delegate
 * to RelTownBuildingInside, so they work only after LoadTownObj has set it. CreateNPCs is run at
 * most once and fills that interior with NPC town nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TGTownBuilding : TGIndicatorHandler
{
    /// <summary>
    /// Table row for this building; LoadTownObj does nothing while it is null, and CreateNPCs reads
    /// its NPC list.
    /// </summary>
    [NonSerialized, HideInInspector]
    public TGTownbuildingsTable.TownBuilding RelTable;
    /// <summary>
    /// Gate candidates searched by GetClosestBuildingGate; when empty at Start they are rebuilt
    /// from GateGrid.
    /// </summary>
    public BuildingGateInfo[] BuildingGateInfos;

    [System.Serializable]
    public class BuildingGateInfo
    {
        public TGEnums.TownGateDir Dir = TGEnums.TownGateDir.EAST;
        /// <summary>
        /// Gate cell as x and y, joined into one location value by TGNavGridHelper.ComposePos.
        /// </summary>
        public int[] GateGrid = new int[2];
    }

    /// <summary>
    /// Gathered in Start, given touch messages there, and switched off while the tap animation
    /// plays.
    /// </summary>
    Collider[] Colliders;
    [NonSerialized, HideInInspector]
    public TGTownBuildingInside RelTownBuildingInside;

    /// <summary>
    /// Indexed by (int)TownGateDir, so each slot holds the building linked through that gate;
    /// LoadLinkedNode fills them.
    /// </summary>
    [NonSerialized, HideInInspector]
    public TGTownbuildingsTable.TownBuilding[] LinkedTable = new TGTownbuildingsTable.TownBuilding[4];
    [NonSerialized, HideInInspector]
    public TGTownBuildingInside[] LinkedTownBuildingInside = new TGTownBuildingInside[4];
    private TGTownBuildingEventActor TownBuildingEventActor;
    /// <summary>
    /// Fallback gate cell copied into every generated BuildingGateInfos entry.
    /// </summary>
    public int[] GateGrid = new int[2];

    /// <summary>
    /// Combined with the field node index to find event actors, and passed to OnEnterBuilding and
    /// to NPC nodes.
    /// </summary>
    public int BuildingIndex = -1;


    /// <summary>
    /// Rest scale and position recorded in Start and handed to TGUtil.ObjectTapAni on every tap.
    /// </summary>
    private Vector3 oriScale = Vector3.one;
    private Vector3 oriPos = Vector3.one;
    // Use this for initialization
    private void Start()
    {
        // Includes colliders on this object as well as its children.
        Colliders = this.GetComponentsInChildren<Collider>();
        oriScale = this.transform.localScale;
        oriPos = this.transform.localPosition;

        foreach (var collider in Colliders)
        {
            AttachTouchMessage(collider.gameObject);
        }

        // The wrapper and the event actor reference each other, and the event is processed only
        // after both links exist.
        if ( TGMasterLocationInfo.Instance )
        {
            TGEventActor eventActor = TGEventManager.Instance.GetEventActor(TGEventActor.EventActorType.TownBuilding, TGEventActor.ComposeKey(TGMasterLocationInfo.Instance.CurFieldNodeIndex, BuildingIndex));
            if ( eventActor != null ) 
            {
                TownBuildingEventActor = new TGTownBuildingEventActor();
                TownBuildingEventActor.EventActor = eventActor;
                eventActor.EventActorInterface = TownBuildingEventActor; 
                eventActor.ProcessEventImmediately();
            }
        }

        // Example: GateGrid {3,7} yields four entries with Dir 0 to 3, all at (3,7), so every
        // direction leads to the same cell.
        if (BuildingGateInfos == null || BuildingGateInfos.Length == 0 )
        {
            BuildingGateInfos = new BuildingGateInfo[4];
            for ( int j = 0 ; j < 4 ; ++j )
            {                
                BuildingGateInfos[j] = new BuildingGateInfo();
                BuildingGateInfos[j].Dir = (TGEnums.TownGateDir)j;
                BuildingGateInfos[j].GateGrid[0] = GateGrid[0];
                BuildingGateInfos[j].GateGrid[1] = GateGrid[1];
            }
        }
    }

    public override void OnDestroy()
    {
        // Breaks both links with the event actor so it stops calling back into a destroyed
        // building.
        if ( TownBuildingEventActor != null )
        {
            TownBuildingEventActor.EventActor.RemoveConditions();
            TownBuildingEventActor.EventActor.RemoveAllQuestObject();
            TownBuildingEventActor.EventActor.EventActorInterface = null;
            TownBuildingEventActor = null;
        }
        
        RelTownBuildingInside = null;
        Colliders = null;
        RelTable = null;
    }

    //ХЭФЁЧЯДТ ХЅПЁ ИоММСіИІ КйРЮДй.
    public void AttachTouchMessage(GameObject collideObject)
    {
        // An object that already has a TGTouchMessage is left alone, so repeated calls never stack
        // handlers.
        if (collideObject == null || TGTownConst.Instance == null)
            return;

        if (collideObject.GetComponent<TGTouchMessage>())
            return;

        TGTouchMessage touchMessage = collideObject.AddComponent<TGTouchMessage>();
        touchMessage.TabNodeRadius = TGTownConst.Instance.TabNodeRadius;
        touchMessage.target = this.gameObject;
        touchMessage.trigger = TGTouchMessage.Trigger.OnTap;
        // Tapping the collider invokes OnSlotTap on this building by name.
        touchMessage.functionName = "OnSlotTap";
    }

    public BuildingGateInfo GetClosestBuildingGate(int InLocation)
    {
        // Returns null when BuildingGateInfos is empty or every gate fails the path check.
        BuildingGateInfo BuildingGateInfo = null;

        int Dist = int.MaxValue;
        for ( int j = 0 ; j < BuildingGateInfos.Length ; ++j )
        {
            List<int> onTheWayGrids = new List<int>();            
            int gatePos = TGNavGridHelper.ComposePos(BuildingGateInfos[j].GateGrid[0], BuildingGateInfos[j].GateGrid[1]);
            // Gates are skipped unless InLocation is the gate cell itself or the grid list from
            // CalcGridsOnWay ends on the gate.
            TGTownNodeManager.Instance.CalcGridsOnWay(gatePos, InLocation, ref onTheWayGrids);
            if (InLocation != gatePos)
            {
                int last = onTheWayGrids[onTheWayGrids.Count - 1];
                if (gatePos != last)
                {
                    continue;
                }
            }
            int[] InLocPos = TGNavGridHelper.DecomposePos(InLocation);
            // Manhattan distance, e.g. location (5,2) and gate (3,7) give 2 + 5 = 7; the strict
            // comparison keeps the earlier gate on ties.
            int dist = Mathf.Abs(InLocPos[0] - BuildingGateInfos[j].GateGrid[0]) + Mathf.Abs(InLocPos[1] - BuildingGateInfos[j].GateGrid[1]);
            if (Dist > dist)
            {
                Dist = dist;
                BuildingGateInfo = BuildingGateInfos[j];
            }
        }

        return BuildingGateInfo;
    }

    // НХЙц ШЎРЮ ИоМрЕх
    public void OnSlotTap()
    {
        // With no main character the tap is ignored entirely, animation included.
        if (TGTown.Instance.MainCharacter == null )
            return;
        
        BuildingGateInfo BuildingGateInfo = GetClosestBuildingGate(TGTown.Instance.MainCharacter.Location);
        if ( BuildingGateInfo != null )
        {
            // Standing on the gate cell with BuildingIndex 0 enters the building; otherwise the
            // gate cell is passed to OnNodeTapped.
            if ( TGTown.Instance.MainCharacter.Location == TGNavGridHelper.ComposePos(BuildingGateInfo.GateGrid[0], BuildingGateInfo.GateGrid[1]) &&
                 TGTown.Instance.MainCharacter.BuildingIndex == 0 )
            {
                TGTown.Instance.OnEnterBuilding(TGTown.Instance.MainCharacter, BuildingIndex);
                TGTown.TargetObject.Target = this;
            }
            else
            {
                TGTown.Instance.OnNodeTapped(TGNavGridHelper.ComposePos(BuildingGateInfo.GateGrid[0], BuildingGateInfo.GateGrid[1]));
                TGTown.TargetObject.Target = this;
            }
        }

        // Stopping by name first makes a repeated tap restart the animation instead of running two
        // copies.
        StopCoroutine("StartTapAni");
        StartCoroutine("StartTapAni");
    }

    public IEnumerator LoadTownObj(int slotIndex)
    {
        if (RelTable == null)
            yield break;
        TGTownobjsTable.TownObj townObjTable = TGTownobjsTable.Instance.GetTownObj(RelTable.TownObjIndex);        
        
        if (townObjTable == null)
        {            
            yield break;
        }
        
        // The async load must finish before the synchronous Load below can return the prefab.
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync(townObjTable.Prefab, "prf"));
        GameObject townObjPrefab = TGLoader.Load(townObjTable.Prefab, "prf") as GameObject;
        if (townObjPrefab == null)
            yield break;
        GameObject townObj = GameObject.Instantiate(townObjPrefab);
        RelTownBuildingInside = townObj.GetComponent<TGTownBuildingInside>();
        RelTownBuildingInside.RelTownBuilding = this;
        townObj.transform.parent = TGTownNodeManager.Instance.transform;
        // Interiors sit apart by slot, e.g. slotIndex 2 gives (900, 0, 500).
        townObj.transform.localPosition = new Vector3(500 + slotIndex * 200, 0 , 500);
        townObj.transform.localScale = Vector3.one;
        
        // A linked BuildingIndex of -1 means no link; links load one after another in south, west,
        // north, east order.
        if (RelTable.Gate.South.BuildingIndex != -1)
        {            
            yield return LoadLinkedNode(TGEnums.TownGateDir.SOUTH, RelTable.Gate.South.BuildingIndex, slotIndex);
        }
        if (RelTable.Gate.West.BuildingIndex != -1)
        {            
            yield return LoadLinkedNode(TGEnums.TownGateDir.WEST, RelTable.Gate.West.BuildingIndex, slotIndex);
        }        
        if (RelTable.Gate.North.BuildingIndex != -1)
        {            
            yield return LoadLinkedNode(TGEnums.TownGateDir.NORTH, RelTable.Gate.North.BuildingIndex, slotIndex);
        }        
        if (RelTable.Gate.East.BuildingIndex != -1)
        {            
            yield return LoadLinkedNode(TGEnums.TownGateDir.EAST, RelTable.Gate.East.BuildingIndex, slotIndex);
        }        
    }

    public IEnumerator LoadLinkedNode(TGEnums.TownGateDir InDir, int InBuildingIndex, int slotIndex)
    {
        // The row is stored even when later steps fail, so LinkedTable can be filled while its
        // interior slot stays empty.
        LinkedTable[(int)InDir] = TGTownbuildingsTable.Instance.GetTownBuilding(InBuildingIndex);
        if (LinkedTable[(int)InDir] == null)
            yield break;

        TGTownobjsTable.TownObj townObjTable = TGTownobjsTable.Instance.GetTownObj(LinkedTable[(int)InDir].TownObjIndex);
        if (townObjTable == null)
        {
            yield break;
        }

        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync(townObjTable.Prefab, "prf"));
        GameObject townObjPrefab = TGLoader.Load(townObjTable.Prefab, "prf") as GameObject;
        if (townObjPrefab == null)
            yield break;
        GameObject townObj = GameObject.Instantiate(townObjPrefab);
        LinkedTownBuildingInside[(int)InDir] = townObj.GetComponent<TGTownBuildingInside>();
        LinkedTownBuildingInside[(int)InDir].RelTownBuilding = this;

        townObj.transform.parent = TGTownNodeManager.Instance.transform;
        // The z offset grows with the direction value, e.g. slotIndex 1 and a direction of value 2
        // give (700, 0, 900).
        townObj.transform.localPosition = new Vector3(500 + slotIndex * 200, 0, 500 + (int)InDir * 200);
        townObj.transform.localScale = Vector3.one;
        TGTown.Instance.LinkedTownBuildings.Add(InBuildingIndex, LinkedTownBuildingInside[(int)InDir]);
        // Waiting lets the new interior's Start shift its GridRect before GetGridPos places NPCs
        // below.
        yield return TGUtil.WaitForEndOfFrame;
        yield return TGUtil.WaitForEndOfFrame;

        GameObject TownNodePrf = TGLoader.Load("TogData/Town/TownNode", "prf") as GameObject;

        for (int j = 0; j < LinkedTable[(int)InDir].NPCS.NPCs.Count; j++)
        {
            TGTownbuildingsTable.TownBuilding.sNPCS.sNPC NPCTable = LinkedTable[(int)InDir].NPCS.NPCs[j];
            int[] gridPos = new int[2] { (int)NPCTable.GridPos.x, (int)NPCTable.GridPos.y };
            GameObject TownNode = GameObject.Instantiate(TownNodePrf);
            TownNode.transform.parent = LinkedTownBuildingInside[(int)InDir].transform;
            TownNode.transform.position = LinkedTownBuildingInside[(int)InDir].GetGridPos(gridPos[0], gridPos[1], Vector3.zero);
            // Each NPC faces Dir quarter turns about the vertical axis.
            TownNode.transform.localRotation = Quaternion.Euler(0, NPCTable.Dir * 90, 0);
            TownNode.GetComponent<CapsuleCollider>().radius = NPCTable.Size;
            TownNode.GetComponent<CapsuleCollider>().height = NPCTable.Size * 4;
            // The offset is turned back by the node's own yaw, so after the node's rotation the
            // collider ends up at Offset along the parent's axes.
            TownNode.GetComponent<CapsuleCollider>().center = Quaternion.Euler(0, -NPCTable.Dir * 90, 0) * NPCTable.Offset;
            TownNode.GetComponent<TGTownNode>().BuildingIndex = InBuildingIndex;
            TownNode.GetComponent<TGTownNode>().NodeIndex = NPCTable.NPCIndex;
            TownNode.GetComponent<TGTownNode>().NPCOffset = NPCTable.Offset;
            TownNode.GetComponent<TGTownNode>().GridPos = gridPos;
        }
    }

    public BuildingGateInfo GetBuildingGateInfo(TGEnums.TownGateDir InDir)
    {
        // Returns the first entry with a matching direction, otherwise the first entry of the
        // array.
        for ( int j = 0 ; j < BuildingGateInfos.Length ; ++j )
        {
            if ( BuildingGateInfos[j].Dir == InDir )
            {
                return BuildingGateInfos[j];
            }
        }

        return BuildingGateInfos[0];               
    }

    bool NPCIsCreated = false;
    public void CreateNPCs()
    {
        // The flag is set before the loop, so a later call returns at once even from a linked
        // interior's Start.
        if (NPCIsCreated)
            return;

        NPCIsCreated = true;

        GameObject TownNodePrf = TGLoader.Load("TogData/Town/TownNode", "prf") as GameObject;


        for (int j = 0; j < RelTable.NPCS.NPCs.Count; j++)
        {
            TGTownbuildingsTable.TownBuilding.sNPCS.sNPC NPCTable = RelTable.NPCS.NPCs[j];
            int[] gridPos = new int[2] { (int)NPCTable.GridPos.x, (int)NPCTable.GridPos.y };
            GameObject TownNode = GameObject.Instantiate(TownNodePrf);
            TownNode.transform.parent = RelTownBuildingInside.transform;
            // Grid positions come from RelTownBuildingInside through GetGridPos, so the interior
            // must already exist.
            TownNode.transform.position = GetGridPos(gridPos[0], gridPos[1], Vector3.zero);
            TownNode.transform.localRotation = Quaternion.Euler(0, NPCTable.Dir * 90, 0);
            TownNode.GetComponent<CapsuleCollider>().radius = NPCTable.Size;
            TownNode.GetComponent<CapsuleCollider>().height = NPCTable.Size * 4;
            TownNode.GetComponent<CapsuleCollider>().center = Quaternion.Euler(0, -NPCTable.Dir * 90, 0) * NPCTable.Offset;
            TownNode.GetComponent<TGTownNode>().BuildingIndex = BuildingIndex;
            TownNode.GetComponent<TGTownNode>().NodeIndex = NPCTable.NPCIndex;
            TownNode.GetComponent<TGTownNode>().NPCOffset = NPCTable.Offset;
            TownNode.GetComponent<TGTownNode>().GridPos = gridPos;
        }
    }

    public int[] GetGateGrid(TGEnums.TownGateDir dir)
    {
        // The gate and grid getters below all need RelTownBuildingInside from LoadTownObj.
        return RelTownBuildingInside.GetGateGrid(dir);
    }

    public Vector3 GetGateNodePos(TGEnums.TownGateDir dir)
    {
        return RelTownBuildingInside.GetGateNodePos(dir);
    }

    public Vector3 GetGateNodeDir(TGEnums.TownGateDir dir)
    {
        return RelTownBuildingInside.GetGateNodeDir(dir);
    }

    public Bounds GetBounds()
    {
        return RelTownBuildingInside.ScrollBounds;
    }

    public Vector3 GetGridPos(int x, int y, Vector3 Offset = default(Vector3))
    {
        return RelTownBuildingInside.GetGridPos(x, y, Offset);
    }

    private IEnumerator StartTapAni()
    {
        // Colliders are off during the animation so taps cannot restart it mid-play; a restarted
        // run turns them back on when it ends.
        foreach (var collider in Colliders)
        {
            collider.enabled = false;
        }
        yield return TGUtil.ObjectTapAni(transform, oriScale, oriPos);
        foreach (var collider in Colliders)
        {
            collider.enabled = true;
        }
    }
}
