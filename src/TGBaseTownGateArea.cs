/*
 * Gives a town gate trigger a blue direction arrow when the object awakes: it spawns the arrow
 * prefab under this object at unit local scale, turns it about the Y axis to match GateDir, places
 * it at ArrowOffset and moves the object onto the TownBuildingTrigger layer. The gate type,
 * main-gate flag, grid position and dungeon index are not read by this class.
 */
using System;
using UnityEngine;

public class TGBaseTownGateArea : MonoBehaviour
{
	public void Awake()
	{
		this.GateArrow = (UnityEngine.Object.Instantiate(TGLoader.Load("TogData/Common/F_O_Arrow_Blue", "prf")) as GameObject).transform;
		this.GateArrow.parent = base.transform;
		this.GateArrow.localScale = Vector3.one;
		// World rotation is set, not local, so the arrow faces south 0°, west 90°, north 180° or
		// east 270° whatever the gate's own rotation; any other GateDir keeps the prefab's
		// rotation.
		if (this.GateDir == TGEnums.TownGateDir.SOUTH)
		{
			this.GateArrow.rotation = Quaternion.Euler(0f, 0f, 0f);
		}
		else if (this.GateDir == TGEnums.TownGateDir.WEST)
		{
			this.GateArrow.rotation = Quaternion.Euler(0f, 90f, 0f);
		}
		else if (this.GateDir == TGEnums.TownGateDir.NORTH)
		{
			this.GateArrow.rotation = Quaternion.Euler(0f, 180f, 0f);
		}
		else if (this.GateDir == TGEnums.TownGateDir.EAST)
		{
			this.GateArrow.rotation = Quaternion.Euler(0f, 270f, 0f);
		}
		this.GateArrow.localPosition = this.ArrowOffset;
		base.gameObject.layer = LayerMask.NameToLayer("TownBuildingTrigger");
	}

	public TGBaseTownGateArea.TownGateTypeEnum TownGateType;

	public bool IsMainGate;

	private Transform GateArrow;

	public TGEnums.TownGateDir GateDir = TGEnums.TownGateDir.WEST;

	public int[] RelGridPos = new int[2];

	public Vector3 ArrowOffset = Vector3.zero;

	public int RelDungeonIndex = -1;

	public enum TownGateTypeEnum
	{
		MOVE_GATE,
		DUNGEON_GATE,
		TOWN_GATE
	}
}
