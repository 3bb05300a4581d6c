/*
 * Acts as the nav grid for the town outside buildings (building index 0), reachable through a
 * static Instance that OnAwake sets. It owns mTownNodes, which town nodes fill in and clear, keyed
 * by building index and composed cell. On Start it sorts child gates into four direction slots,
 * fills any empty slot with the main gate, and gives the parent's geometry colliders tap handlers.
 * Those handlers turn a touch into a grid cell for the town. The gate slots serve the start-cell
 * and closest-gate lookups.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("TG/Field/TownNodeManager")]
public class TGTownNodeManager : TGNavGridHelper
{
	public const int NodeManagerTownBuildingIndex = 0;		//NodeManager는 Index를 갖지 않는다. 0초기화.

	/// <summary>
	/// Keys come from ComposeTownNodeIndex(building, composed cell); a roaming NPC's node moves its
	/// own entry as it walks.
	/// </summary>
	[System.NonSerialized] [HideInInspector] public Dictionary<long, TGTownNode> mTownNodes = new Dictionary<long, TGTownNode>();

	[System.NonSerialized] [HideInInspector] public TGTownGateArea MainGateArea;
	[System.NonSerialized] [HideInInspector] public int CreateNPCCount = 0;

	[System.NonSerialized] [HideInInspector] public List<TGTownGateArea> mGateAreas = new List<TGTownGateArea>();
	[System.NonSerialized] [HideInInspector] public List<TGTownGateArea> mDungeonGateAreas = new List<TGTownGateArea>();

	//static으로 접근할 수 있도록 처리해준다.
	private static System.WeakReference s_Instance = new System.WeakReference(null);
	public override void OnAwake()
	{
		base.OnAwake();
		TownObjIndex = NodeManagerTownBuildingIndex;
		SetCurNavGrid();
		s_Instance.Target = this;
	}

	/*특정 위치가 NPCNode에 포함되는지 확인*/
	public bool IsInNPCNode(long pos)
	{
		return mTownNodes.ContainsKey(pos);
	}

	public int GetStartComposedPos()
	{
		// The slots are rebuilt when empty, because this can be called before Start has run.
		if(mGateAreas.Count == 0) ResetGateInfo();	//Editor Tool 등에서 Node 설정 때문에 문제 생겨서 추가
		if (TGMasterLocationInfo.Instance.TownEnterDir == TGEnums.TownGateDir.END)
		{
			return TGNavGridHelper.ComposePos(MainGateArea.RelGridPos[0], MainGateArea.RelGridPos[1]);
		}

		// TownEnterDir indexes the four direction slots; END means the main gate.
		return TGNavGridHelper.ComposePos(mGateAreas[(int)TGMasterLocationInfo.Instance.TownEnterDir].RelGridPos[0], mGateAreas[(int)TGMasterLocationInfo.Instance.TownEnterDir].RelGridPos[1]);
	}

	/// <summary>
	/// Ties go to the lower index, and slots filled with the main gate repeat its position.
	/// </summary>
	public int GetClosestGatePos(Vector3 InPosition)
	{
		int ClosestIndex = 0;
		float DistSq = float.MaxValue;
		for (int i = 0; i < mGateAreas.Count; i++)
		{
			float NewDistSq = (mGateAreas[i].transform.position - InPosition).sqrMagnitude;
			if (NewDistSq < DistSq)
			{
				DistSq = NewDistSq;
				ClosestIndex = i;
			}
		}

		return TGNavGridHelper.ComposePos(mGateAreas[ClosestIndex].RelGridPos[0], mGateAreas[ClosestIndex].RelGridPos[1]);
	}

	IEnumerator Start()
	{
		ResetGateInfo();

		//Add OnTouch Message.
		Collider[] Colliders = transform.parent.GetComponentsInChildren<Collider>();
		foreach (Collider SubCollider in Colliders)
		{
			if(SubCollider.gameObject.layer == TGGlobal.GeometryColliderLayer)
			{
				TGTouchMessage TC = SubCollider.gameObject.AddComponent<TGTouchMessage>();
				TC.TabNodeRadius = TGTownConst.Instance.TabNodeRadius;
				TC.target = gameObject;
				TC.trigger = TGTouchMessage.Trigger.OnTap;
				TC.functionName = "OnSlotTap";
			}
		}

		yield return TGUtil.WaitForEndOfFrame;
	}

	private void ResetGateInfo()
	{
		mGateAreas.Clear();
		mDungeonGateAreas.Clear();

		for (int i = 0; i < 4; i++)
		{
			mGateAreas.Add(null);
		}

		TGTownGateArea[] Gates = transform.GetComponentsInChildren<TGTownGateArea>();
		for (int i = 0; i < Gates.Length; i++)
		{
			if (Gates[i].TownGateType != TGBaseTownGateArea.TownGateTypeEnum.MOVE_GATE)
			{
				mDungeonGateAreas.Add(Gates[i]);
				continue;
			}

			//RelGrid pos가 0이면... Grid 계산.
			if (Gates[i].RelGridPos[0] == 0 && Gates[i].RelGridPos[1] == 0)
			{
				int[] Ret = GetGridPosFromWorld(Gates[i].transform.position);
				Gates[i].RelGridPos = new int[2];
				Gates[i].RelGridPos[0] = Ret[0];
				Gates[i].RelGridPos[1] = Ret[1];
			}

			// When two gates share a direction, the later one overwrites the earlier.
			mGateAreas[(int)Gates[i].GateDir] = Gates[i];
			if (Gates[i].IsMainGate)
			{
				MainGateArea = Gates[i];
			}
		}

		if (MainGateArea == null)
		{
			// Without a gate flagged as main, the first default child gate is taken, or the
			// first child gate when no default gate exists.
			for (int i = 0; i < Gates.Length && MainGateArea == null; i++)
			{
				if (Gates[i].TownGateType == TGBaseTownGateArea.TownGateTypeEnum.MOVE_GATE)
					MainGateArea = Gates[i];
			}
			if (MainGateArea == null)
				MainGateArea = Gates[0];
		}

		// Empty slots point at the main gate, so lookups by direction always find a gate.
		for (int i = 0; i < mGateAreas.Count; i++)
		{
			if (mGateAreas[i] == null)
				mGateAreas[i] = MainGateArea;
		}
	}

	private void OnSlotTap()
	{
		// Taps are ignored until the town has finished initialising and while the main character
		// is inside a building.
		if (!TGTown.Instance.InitFinished) return;
		if (TGTown.Instance.MainCharacter.BuildingIndex != NodeManagerTownBuildingIndex) return;

		Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
		if (Physics.Raycast(ray, out TGGlobal.HitInfo, 1000.0f, TGGlobal.GeometryColliderLayerMask))
		{
			int[] GridPos = GetGridPosFromWorld(TGGlobal.HitInfo.point);
			// Clamping keeps the cell on the grid: with GridCount 20, a hit at -1 becomes 0 and
			// one at 25 becomes 19.
			GridPos[0] = Mathf.Clamp(GridPos[0], 0, GridCount[0] - 1);
			GridPos[1] = Mathf.Clamp(GridPos[1], 0, GridCount[1] - 1);

			TGTown.Instance.OnNodeTapped(TGNavGridHelper.ComposePos(GridPos[0], GridPos[1]));
		}
	}


	public static TGTownNodeManager Instance
	{
		get { return (TGTownNodeManager)s_Instance.Target; }
	}
}
