/*
 * Tracks where the local player is (rotation, field, town node and dungeon-field node) and keeps
 * one saved copy that can be restored. Callers set location through the properties, which write
 * into the private CurLocationInfo, and then call SendMovePacket to report it over both HTTP and
 * TCP. Two packed encodings are used. A town node index holds a building index in the high 32 bits
 * and a grid position in the low 32. A dungeon-field node index holds a tile index from bit 16 up
 * and a node number below. The static helpers read the component stored by Awake, so they throw if
 * called before it has run.
 */
using UnityEngine;

public class TGMasterLocationInfo : MonoBehaviour 
{
	/// <summary>
	/// One location snapshot; the -1 defaults mark an index that has not been set.
	/// </summary>
	public class LocationInfo
	{
		public byte					CurRotation;
		public int					CurFieldIndex = -1;
		public int					CurFieldNodeIndex = -1;
		public bool					IsInTown = false;
		public long					CurTownNodeIndex = -1;
		public bool					IsInDungeonField = false;
		public int					CurDungeonFieldNodeIndex = -1;
	}

	public byte CurRotation						{get { return CurLocationInfo.CurRotation; } set{CurLocationInfo.CurRotation = value;}}
	public int CurFieldIndex						{get { return CurLocationInfo.CurFieldIndex; } set{CurLocationInfo.CurFieldIndex = value;}}

	public int CurFieldNodeIndex					
	{
		get { return CurLocationInfo.CurFieldNodeIndex; } 
		// Changing the field node also refreshes CurTown and CurDungeon by looking up the same
		// index in the town and dungeon tables; assigning the current value skips both lookups.
		set
		{
			// 동일하지 않을 때만 변경해준다.
			if(CurLocationInfo.CurFieldNodeIndex != value)
			{
				CurLocationInfo.CurFieldNodeIndex = value;

				CurTown = TGTownsTable.Instance.GetTown(CurLocationInfo.CurFieldNodeIndex);
				CurDungeon = TGDungeonsTable.Instance.GetDungeon(CurLocationInfo.CurFieldNodeIndex);
			}
		}
	}
	public bool IsInTown							{get { return CurLocationInfo.IsInTown; } set{CurLocationInfo.IsInTown = value;}}
	public long CurTownNodeIndex					{get { return CurLocationInfo.CurTownNodeIndex; } set{CurLocationInfo.CurTownNodeIndex = value;}}
	/// <summary>
	/// Decoded from the packed town node index; see ComposeTownNodeIndex for the layout.
	/// </summary>
	public int CurTownGridIndex						{get {return GetTownGridIndex(CurLocationInfo.CurTownNodeIndex);}}
	public int CurTownBuildingIndex					{get {return GetTownBuildingIndex(CurLocationInfo.CurTownNodeIndex);}}

	/// <summary>
	/// For example, building 3 and grid 5 store 3 &lt;&lt; 32 | 5 = 12884901893.
	/// </summary>
	public void SetCurTownNodeIndex(int buildingIndex, int townGridPos)
	{
		CurLocationInfo.CurTownNodeIndex = ComposeTownNodeIndex(buildingIndex,townGridPos);
	}

	public bool IsInDungeonField					{get { return CurLocationInfo.IsInDungeonField; } set{CurLocationInfo.IsInDungeonField = value;}}

	public int CurDungeonFieldNodeIndex				
	{
		get { return CurLocationInfo.CurDungeonFieldNodeIndex; } 
		set{ CurLocationInfo.CurDungeonFieldNodeIndex = value;}
	}
		
	/// <summary>
	/// Yields -1 when the node manager is missing, when it has no node for the current
	/// dungeon-field index, or when that node has no stage data; otherwise yields the stage table
	/// index.
	/// </summary>
	public int CurStage
	{
		get
		{	
			if(TGDungeonFieldNodeManager.Instance == null)
				return -1;

			if(TGDungeonFieldNodeManager.Instance.GetNode(CurDungeonFieldNodeIndex) == null)
				return -1;
			
			if(TGDungeonFieldNodeManager.Instance.GetNode(CurDungeonFieldNodeIndex).StageTableData == null)
				return -1;

			int stageIdx = TGDungeonFieldNodeManager.Instance.GetNode(CurDungeonFieldNodeIndex).StageTableData.Index;

			return stageIdx;
		}
	}

	/// <summary>
	/// True only when all of these hold: the dungeon for DungeonID has the massive index recorded
	/// as the instance dungeon in TGMasterInfos, the player is in a dungeon field, instance data
	/// exists for the current tile, and the node is either a link node or has node info.
	/// </summary>
	public bool IsInInsDungeon										
	{
		get
		{
			TGDungeonsTable.Dungeon dungeonData = TGDungeonsTable.Instance.GetDungeon(DungeonID);

			if(dungeonData == null)
				return false;

			if(DungeonID == -1 || TGMasterInfos.Instance.InsDungeonID == -1 ||
			   TGMasterInfos.Instance.InsDungeonID != dungeonData.MassiveIndex ||
			   !IsInDungeonField)
			{
				return false;
			}

			TGMasterInfos.InsDungeon insDungeon =TGMasterInfos.Instance.GetInsDungeonInfo(GetMDTileIndex());
		
			if(insDungeon == null || dungeonData == null || !dungeonData.isMassive)
			{
				return false;
			}

			int nodeIndex = GetMDNodeIndex();

			// Link nodes (at or above LinkNodeStart) pass without a per-node entry; ordinary nodes
			// need one in the instance data.
			if(nodeIndex < TGMDungeonFieldNode.LinkNodeStart &&  insDungeon.GetNodeInfo(nodeIndex) == null)
			{
				return false;
			}

			return true;
		}
	}

	/// <summary>
	/// Live location written by the properties; SavedLocationInfo is used only by
	/// SaveCurLocationInfo and ResetLocationInfo.
	/// </summary>
	private LocationInfo CurLocationInfo = new LocationInfo();
	private LocationInfo SavedLocationInfo = new LocationInfo();

	[System.NonSerialized][HideInInspector] public TGEnums.TownGateDir 		TownEnterDir = TGEnums.TownGateDir.END;
	[System.NonSerialized][HideInInspector] public TGEnums.TownGateDir 		TownExitDir = TGEnums.TownGateDir.END;
	[System.NonSerialized][HideInInspector] public TGEnums.TownGateDir 		TownBuildingDir = TGEnums.TownGateDir.END;

	[System.NonSerialized][HideInInspector] public TGTownsTable.Town		CurTown;
	[System.NonSerialized][HideInInspector] public TGDungeonsTable.Dungeon	CurDungeon;

	[System.NonSerialized][HideInInspector] public int						DungeonID			= -1;
	[System.NonSerialized][HideInInspector] public int						StageID				= -1;
	[System.NonSerialized][HideInInspector] public bool						SetTownPosFromQuest;
	[System.NonSerialized][HideInInspector] public bool						onReqChangeSceneOnBattle;
	

	public void SaveCurLocationInfo()
	{
		SavedLocationInfo.CurRotation 			= CurLocationInfo.CurRotation;
		SavedLocationInfo.CurFieldIndex 		= CurLocationInfo.CurFieldIndex;
		SavedLocationInfo.CurFieldNodeIndex 	= CurLocationInfo.CurFieldNodeIndex;
		SavedLocationInfo.IsInTown				= CurLocationInfo.IsInTown;
		SavedLocationInfo.CurTownNodeIndex		= CurLocationInfo.CurTownNodeIndex;
		SavedLocationInfo.IsInDungeonField 		= CurLocationInfo.IsInDungeonField;
		SavedLocationInfo.CurDungeonFieldNodeIndex = CurLocationInfo.CurDungeonFieldNodeIndex;
	}

	/// <summary>
	/// Copies the saved snapshot back field by field. Because it writes CurLocationInfo directly,
	/// the CurFieldNodeIndex setter does not run, and CurTown and CurDungeon keep whatever they
	/// held.
	/// </summary>
	public void ResetLocationInfo()
	{
		CurLocationInfo.CurRotation 			= SavedLocationInfo.CurRotation;		
		CurLocationInfo.CurFieldIndex 			= SavedLocationInfo.CurFieldIndex;		
		CurLocationInfo.CurFieldNodeIndex 		= SavedLocationInfo.CurFieldNodeIndex;		
		CurLocationInfo.IsInTown				= SavedLocationInfo.IsInTown;			
		CurLocationInfo.CurTownNodeIndex		= SavedLocationInfo.CurTownNodeIndex;		
		CurLocationInfo.IsInDungeonField 		= SavedLocationInfo.IsInDungeonField; 	
		CurLocationInfo.CurDungeonFieldNodeIndex = SavedLocationInfo.CurDungeonFieldNodeIndex; 	
	}


	/// <summary>
	/// Reports the current location twice: first an HTTP move request with the optional callback,
	/// then a TCP move notice that also carries the default hero's table index. Both are sent at
	/// once, without waiting for the HTTP reply.
	/// </summary>
	public void SendMovePacket(TGWWW.OnResponseDelegate InDelegate = null)
	{
		TGWWW.Instance.RequestHttp(new TGPacketMove(
			CurRotation,CurFieldIndex,CurFieldNodeIndex,IsInTown,CurTownNodeIndex,IsInDungeonField,CurDungeonFieldNodeIndex), InDelegate, InDelegate != null);

		// Stays 0 when no default character is set or the hero lookup finds nothing.
		int defaultheroindex = 0;

		if(TGMasterInfos.Instance.DefaultcharacterIndex != -1 &&
			TGHeroes.Instance.GetHero(TGMasterInfos.Instance.DefaultcharacterIndex) != null)
			defaultheroindex = TGHeroes.Instance.GetHero(TGMasterInfos.Instance.DefaultcharacterIndex).CharacterInfo.Table.Index;

		TGTCPCommunity.Instance.SendPacket(TGPacketEnums.eType.P_C2SNotiMoveUser, 
			new TGPacketC2SNotiMoveUser(
				TGMasterInfos.Instance.UserUID,
				CurRotation,
				CurFieldIndex,
				CurFieldNodeIndex,
				IsInTown,
				CurTownNodeIndex,
				IsInDungeonField,
				CurDungeonFieldNodeIndex,
				defaultheroindex));
	}

	// 인스턴스 던전 입구 위치 확인
	public int GetInsDungeonEntranceIndex(int instanceID)
	{
		// Looks up the current field node as a dungeon; only massive dungeons have tiles to
		// search.
		TGDungeonsTable.Dungeon				dungeonField		= TGDungeonsTable.Instance.GetDungeon(CurFieldNodeIndex);
		
		if(dungeonField == null || !dungeonField.isMassive)
			return -1;
		
		TGMassivedungeonfieldsTable.MassiveDungeonField field = TGMassivedungeonfieldsTable.Instance.GetMassiveDungeonField(dungeonField.MassiveIndex);
		
		if(field == null)
			return -1;
		
		int linkDir = -1;
		
		// Scans each tile's links for an instance entrance whose target tile carries the requested
		// instance. The first match wins and gives that tile plus the link direction offset by
		// LinkNodeStart.
		for(int i = 0; i < field.DungeonTiles.Count; i++)
		{
			for(int j = 0; j < field.DungeonTiles[i].Links.LinkInfos.Count; j++)
			{
				if(field.DungeonTiles[i].Links.LinkInfos[j].Type == TGEnums.NodeType.InstanceEntrance)
				{
					int tileIndex = field.DungeonTiles[i].Links.LinkInfos[j].Value;

					// Link values past the end of the tile list are skipped rather than used as an
					// index.
					if(tileIndex >= field.DungeonTiles.Count)
						continue;

					if(instanceID == field.DungeonTiles[tileIndex].InstanceIndex)
					{
						linkDir = (int)field.DungeonTiles[i].Links.LinkInfos[j].Dir + TGMDungeonFieldNode.LinkNodeStart;
						break;
					}
				}
			}

			if(linkDir != -1)
			{
				// For example, a match on tile 2 whose direction becomes node 5 returns (2 << 16)
				// + 5 = 131077.
				return TGMasterLocationInfo.ComposeMDNodeIndex(i, linkDir);
			}
		}
		return -1;
	}

	public TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile GetCurDungeonTile()
	{
		TGDungeonsTable.Dungeon dungeonField = TGDungeonsTable.Instance.GetDungeon(CurFieldNodeIndex);

		if(dungeonField == null || !dungeonField.isMassive)
			return null;

		TGMassivedungeonfieldsTable.MassiveDungeonField field = TGMassivedungeonfieldsTable.Instance.GetMassiveDungeonField(dungeonField.MassiveIndex);

		if(field == null)
			return null;

		for(int i = 0; i < field.DungeonTiles.Count; i++)
		{
			// Compares against each tile's TileIndex field, not its position in the list.
			if(field.DungeonTiles[i].TileIndex == TGMasterLocationInfo.GetMDTileIndex())
			{
				return field.DungeonTiles[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Carries the caller's choice from MoveToInsDungeonEntrance to OnExitInsDungeon; it is set
	/// back to true after a successful reply.
	/// </summary>
	private bool NeedCancel = true;
	public void MoveToInsDungeonEntrance(int InstanceID, bool InNeedCancel)
	{
		// Assigned before the check, so a failed lookup leaves the dungeon-field index at -1 and
		// sends no packet.
		CurDungeonFieldNodeIndex = GetInsDungeonEntranceIndex(InstanceID);

		if(CurDungeonFieldNodeIndex != -1)
		{
			NeedCancel = InNeedCancel;
			SendMovePacket(OnExitInsDungeon);
		}
	}


	/// <summary>
	/// On a successful reply, starts the warp if a dungeon field exists and clears the instance
	/// dungeon info unless the caller asked to keep it.
	/// </summary>
	void OnExitInsDungeon(bool Success, LitJson.JsonData Recv)
	{
		if(Success && (bool)Recv["ret"])
		{
			if(TGMDungeonField.Instance)
				StartCoroutine(TGMDungeonField.Instance.WarpTileRoutine());

			if(NeedCancel)
				TGMasterInfos.Instance.ClearInsDungeonInfo();

			NeedCancel = true;
		}
	}
		
	static public long ComposeTownNodeIndex(int buildingIndex, int townGridPos)
	{
		// The uint cast stops a negative grid position from sign-extending into the building bits;
		// for example, grid -1 fills only the low 32 bits.
		return (long)buildingIndex << 32 | (uint)townGridPos;
	}

	static public int GetTownBuildingIndex(long townNodePos)
	{
		// -1 is the unset marker and maps to building 0; GetTownGridIndex has no such case and
		// returns -1 for it.
		if(townNodePos == -1)
			return 0;

		return (int)(townNodePos >> 32);
	}

	static public int GetTownGridIndex(long townNodePos)
	{
		return (int)(townNodePos & 0xffffffff);
	}

	static public int ComposeMDNodeIndex(int tileIndex, int nodeIndex)
	{
		// The tile goes from bit 16 up and the node below it, so node values must stay under 65536
		// to stay apart from the tile.
		return (tileIndex << 16) + nodeIndex;
	}

	static public int GetMDungeonIndex()
	{
		return (TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex >> 16);
	}

	static public int GetMDTileIndex()
	{
		return (TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex >> 16);
	}

	static public int GetMDNodeIndex()
	{
		// Keeps only the low 8 bits, so it recovers node values 0 to 255.
		return (TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex & 0xff);
	}

	static private TGMasterLocationInfo s_Instance;
	/// <summary>
	/// A strong static reference, unlike the weak one in RalnoNorInterface; the last component to
	/// run Awake becomes Instance.
	/// </summary>
	void Awake(){	s_Instance = this;}
	public static TGMasterLocationInfo Instance { get { return s_Instance; } }
}
