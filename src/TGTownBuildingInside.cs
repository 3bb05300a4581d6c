/*
 * Interior of a building, laid out as a navigation grid. On awake it maps its child gate areas by
 * direction. On Start it shifts its grid and bounds by its world position, makes geometry
 * colliders tappable and camera-draggable, has its owning TGTownBuilding create NPCs, and hooks up
 * its event actor. Gate queries map TownGateDir to a gate area, with END meaning the main gate. A
 * tap on geometry becomes a clamped grid location for TGTown.OnNodeTapped, but only if the main
 * character is in this building or one linked to it.
 */
using System;
using UnityEngine;


public class TGTownBuildingInside : TGNavGridHelper
{    
    /// <summary>
    /// Used for END queries; starts as the first area found and is replaced by a move gate marked
    /// IsMainGate.
    /// </summary>
    private TGTownBuildingGateArea MainGate;
    /// <summary>
    /// Indexed by (int)TownGateDir; directions without their own move gate fall back to the first
    /// area.
    /// </summary>
    TGTownBuildingGateArea[] BuildingGateAreas = new TGTownBuildingGateArea[4];

    [NonSerialized, HideInInspector]
    public TGTownBuilding RelTownBuilding;
    private TGTownBuildingInsideEventActor TownBuildingInsideEventActor;
    [HideInInspector]
    public Bounds BuildingBounds = new Bounds();
    
    [SerializeField]
    private Vector3 AdjustPos = Vector3.zero;

    [NonSerialized, HideInInspector]
    public Bounds ScrollBounds = new Bounds();

    public override void OnAwake()
    {
        base.OnAwake();
        TGTownBuildingGateArea[] areas = this.GetComponentsInChildren<TGTownBuildingGateArea>();
        // Needs at least one gate area among the children; all slots are prefilled before the move
        // gates override them.
        MainGate = areas[0];
        for ( int j = 0 ; j < BuildingGateAreas.Length ; ++j )
            BuildingGateAreas[j] = areas[0];
        
        for (int j = 0; j < areas.Length; j++) 
        {
            if (areas[j].TownGateType != TGBaseTownGateArea.TownGateTypeEnum.MOVE_GATE)
                continue;

            if (areas[j].IsMainGate)
                MainGate = areas[j];

            // If two move gates share a direction, the later one in child order takes the slot.
            BuildingGateAreas[(int)areas[j].GateDir] = areas[j];            
        }        
    }

    public void OnDestroy() 
    {
        if ( TownBuildingInsideEventActor != null )
        {
            TownBuildingInsideEventActor.EventActor.RemoveConditions();
            TownBuildingInsideEventActor.EventActor.RemoveAllQuestObject();
            TownBuildingInsideEventActor.EventActor.EventActorInterface = null;
            TownBuildingInsideEventActor = null;
        }

        RelTownBuilding = null;
    }

    // Use this for initialization
    private void Start()
    {
        SetCurNavGrid();
        // Example: GridRect.x 10, AdjustPos.x 2 and position.x 500 give 508, turning the authored
        // grid origin into world space.
        this.GridRect.x = this.GridRect.x - AdjustPos.x + this.transform.position.x;
        this.GridRect.y = this.GridRect.y - AdjustPos.z + this.transform.position.z;
        BuildingBounds.center = new Vector3(BuildingBounds.center.x - AdjustPos.x + this.transform.position.x, BuildingBounds.center.y, BuildingBounds.center.z - AdjustPos.z + this.transform.position.z);

        Collider[] colliders = this.transform.GetComponentsInChildren<Collider>();
        // ScrollBounds is what TGTownBuilding.GetBounds returns.
        ScrollBounds = TGDraggableCamera.CalcBoundsAndSetDragObject(colliders);
        for (int j = 0; j < colliders.Length; ++j)
        {
            // Only colliders on the geometry layer get tap and drag handling.
            if (colliders[j].gameObject.layer == TGGlobal.GeometryColliderLayer)
            {
                TGTouchMessage touchMessage = colliders[j].gameObject.AddComponent<TGTouchMessage>();
                touchMessage.TabNodeRadius = TGTownConst.Instance.TabNodeRadius;
                touchMessage.target = this.gameObject;
                touchMessage.trigger = TGTouchMessage.Trigger.OnTap;
                touchMessage.functionName = "OnSlotTap";
                if (colliders[j].GetComponent<TGDragCameraObject>() == null)
                    colliders[j].gameObject.AddComponent<TGDragCameraObject>();
            }
        }

        // RelTownBuilding must be set by now; the call does nothing after its first run.
        RelTownBuilding.CreateNPCs();

        TGEventActor eventActor = TGEventManager.Instance.GetEventActor(TGEventActor.EventActorType.TownBuildingInside, TGEventActor.ComposeKey(TGMasterLocationInfo.Instance.CurFieldNodeIndex, RelTownBuilding.BuildingIndex));
        if ( eventActor != null ) 
        {
            TownBuildingInsideEventActor = new TGTownBuildingInsideEventActor();
            TownBuildingInsideEventActor.EventActor = eventActor;
            eventActor.EventActorInterface = TownBuildingInsideEventActor; 
            eventActor.ProcessEventImmediately();
        }
    }

    public Vector3 GetGateNodePos(TGEnums.TownGateDir dir)
    {
        // END selects the main gate instead of a direction slot.
        if ( dir == TGEnums.TownGateDir.END )
        {
            return GetGridPos(MainGate.RelGridPos[0], MainGate.RelGridPos[1], Vector3.zero);
        }

        return GetGridPos(BuildingGateAreas[(int)dir].RelGridPos[0], BuildingGateAreas[(int)dir].RelGridPos[1], Vector3.zero);
    }

    public Vector3 GetGateNodeDir(TGEnums.TownGateDir dir)
    {
        if ( dir == TGEnums.TownGateDir.END )
        {
            return MainGate.transform.forward;
        }

        return BuildingGateAreas[(int)dir].transform.forward;
    }

    public int[] GetGateGrid(TGEnums.TownGateDir dir)
    {
        if ( dir == TGEnums.TownGateDir.END )
        {
            return MainGate.RelGridPos;
        }

        return BuildingGateAreas[(int)dir].RelGridPos;
    }

    /// <summary>
    /// ННРЛ ХЯЧпРЛ ЖЇ
    /// </summary>
    private void OnSlotTap()
    {
        if ( !TGTown.Instance.InitFinished )
            return;

        // From another building, taps count only if one of this building's linked tables has the
        // character's building index.
        if (TGTown.Instance.MainCharacter.BuildingIndex != RelTownBuilding.BuildingIndex)
        {
            // ГзРЬЙжРЬЛъПЁ ПЌАсЕШ ЙЋО№ 
            bool canMove = false;
            for (int j = 0; j < RelTownBuilding.LinkedTable.Length; j++)
            {
                if (RelTownBuilding.LinkedTable[j] != null && RelTownBuilding.LinkedTable[j].Index == TGTown.Instance.MainCharacter.BuildingIndex)
                {
                    canMove = true;
                    break;
                }
            }
            if (!canMove)
                return;
        }

        Ray touchPos = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
        // The ray reaches 1000 units against the geometry mask and writes into the shared
        // TGGlobal.HitInfo.
        if (UnityEngine.Physics.Raycast(touchPos, out TGGlobal.HitInfo, 1000f, TGGlobal.GeometryColliderLayerMask))
        {
            int[] gridPos = GetGridPosFromWorld(TGGlobal.HitInfo.point);
            // Clamping keeps edge hits on the grid, e.g. GridCount {10,8} turns (-1,9) into (0,7).
            gridPos[0] = Mathf.Clamp(gridPos[0], 0, GridCount[0] - 1);
            gridPos[1] = Mathf.Clamp(gridPos[1], 0, GridCount[1] - 1);
            TGTown.Instance.OnNodeTapped(TGNavGridHelper.ComposePos(gridPos[0], gridPos[1]));
        }
    }
}
