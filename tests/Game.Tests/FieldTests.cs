/*
 * Builds small field, dungeon and town scenes by hand and checks the node managers, route
 * searches, location bookkeeping, camera bounds, event parsing and town grid that run on them.
 * Each test calls EngineHost.Reset and fills only the data tables it needs, calling
 * ResetDictionary on each. Components are often added to an inactive object that is activated
 * afterwards: Unity defers a component's Awake until its object is active, so fields set in
 * between are already in place when it initializes. The helpers make nodes, two-way links and
 * loader prefabs, and EngineHost.Frame advances time in fixed steps.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The world field, dungeon fields and massive dungeons: the node managers that the field scenes
	// build from their node sets, the route search the characters walk, and the player's location
	// that every move sends. TGField, TGDungeonField and TGMDungeonField themselves load the field
	// models, cameras and UI prefabs, so the tests build the node sets those scenes instantiate.
	public class FieldTests
	{
		/// <summary>
		/// The object stays inactive while MainUICamera is assigned, so the TGEventManager already
		/// sees its UICamera when Unity initializes it on SetActive(true). One 0.02 s frame is then
		/// stepped before the test goes on.
		/// </summary>
		static void EventManager()
		{
			GameObject go = new GameObject("EventManager");
			go.SetActive(false);
			TGEventManager events = go.AddComponent<TGEventManager>();
			events.MainUICamera = go.AddComponent<UICamera>();
			go.SetActive(true);
			EngineHost.Frame(0.02f);
		}

		/// <summary>
		/// On an active parent the node's Awake runs inside AddComponent, before nodeIndex is
		/// assigned. The dungeon test keeps its node set inactive while creating nodes for this
		/// reason.
		/// </summary>
		static T Node<T>(Transform parent, int index, float x, float z) where T : TGBaseNode
		{
			GameObject go = new GameObject("Node" + index);
			go.transform.parent = parent;
			go.transform.position = new Vector3(x, 0f, z);
			T node = go.AddComponent<T>();
			node.nodeIndex = index;
			return node;
		}

		/// <summary>
		/// Adds each node to the other's linkedNodes, so the road can be walked both ways. The
		/// tests link each pair once; linking a pair twice would put duplicate entries in both
		/// lists.
		/// </summary>
		static void Link(TGBaseNode a, TGBaseNode b)
		{
			a.linkedNodes.Add(b);
			b.linkedNodes.Add(a);
		}

		/// <summary>
		/// The manager takes the goal first and the start second; the last argument false leaves
		/// the open-node check off. The found way comes back as node indices, and the asserts show
		/// it excludes the start node unless start and goal are the same.
		/// </summary>
		static List<int> Route(TGBaseNodeManager manager, TGBaseNode to, TGBaseNode from, out bool found)
		{
			List<TGBaseNode> way = new List<TGBaseNode>();
			found = manager.CalcNodesOnWay(to, from, ref way, false);
			return way.ConvertAll(n => n.nodeIndex);
		}

		// A prefab that the field asset bundles would hold, put where TGLoader keeps loaded assets.
		static void Prefab(string path)
		{
			GameObject prefab = new GameObject(path);
			MeshRenderer mesh = new GameObject("mesh").AddComponent<MeshRenderer>();
			mesh.sharedMaterial = new Material((Shader)null);
			mesh.transform.parent = prefab.transform;
			// TGLoader keeps loaded assets in a private static dictionary named Assets, keyed by
			// asset type and then asset path, and reflection reaches it. The PERMANENT bucket is
			// created on first use. The key gets a ".prf" suffix, e.g.
			// "TogData/Common/F_O_Arrow_Blue.prf". Assigning through the indexer replaces an
			// earlier prefab with the same key instead of throwing.
			var assets = (Dictionary<TGLoader.AssetType, Dictionary<string, Object>>)typeof(TGLoader)
				.GetField("Assets", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			if (!assets.ContainsKey(TGLoader.AssetType.PERMANENT))
				assets.Add(TGLoader.AssetType.PERMANENT, new Dictionary<string, Object>());
			assets[TGLoader.AssetType.PERMANENT][path + ".prf"] = prefab;
		}

		[Fact]
		public void FieldNodeSetGathersItsNodesAndTheSearchFindsTheShortestWay()
		{
			EngineHost.Reset();
			EventManager();
			// Dungeon 530 is registered as a Dev dungeon. Its node is left out of the manager, as
			// GetNode(530) returning null and the count of six show.
			TGDungeonsTable dungeons = ScriptableObject.CreateInstance<TGDungeonsTable>();
			dungeons.m_Dungeons.Add(new TGDungeonsTable.Dungeon { Index = 530, Type = TGEnums.DungeonTypes.Dev });
			dungeons.ResetDictionary();

			// the node set prefab: start 500, a straight road 501-502 to 503, a detour over 510, an island 520
			GameObject set = new GameObject("NodeSet");
			TGFieldNode start = Node<TGFieldNode>(set.transform, 500, 0, 0);
			TGFieldNode a = Node<TGFieldNode>(set.transform, 501, 10, 0);
			TGFieldNode b = Node<TGFieldNode>(set.transform, 502, 20, 0);
			TGFieldNode goal = Node<TGFieldNode>(set.transform, 503, 30, 0);
			TGFieldNode detour = Node<TGFieldNode>(set.transform, 510, 15, 20);
			TGFieldNode island = Node<TGFieldNode>(set.transform, 520, 100, 0);
			// The dev node is built while inactive, so its index, its DungeonNode type and its
			// F_O_SteppingStone child all exist before the component initializes on
			// SetActive(true).
			GameObject devObject = new GameObject("Node530");
			devObject.transform.parent = set.transform;
			new GameObject("F_O_SteppingStone").transform.parent = devObject.transform;
			devObject.SetActive(false);
			TGFieldNode dev = devObject.AddComponent<TGFieldNode>();
			dev.nodeIndex = 530;
			dev.nodeType = TGFieldNode.NodeType.DungeonNode;
			devObject.SetActive(true);
			// Island 520 and dev node 530 get no roads, so no other node can reach 520.
			Link(start, a); Link(a, b); Link(b, goal); Link(start, detour); Link(detour, goal);

			// The manager gathers the child nodes of its own object and registers itself as
			// Instance.
			TGFieldNodeManager manager = set.AddComponent<TGFieldNodeManager>();
			Assert.Same(manager, TGFieldNodeManager.Instance);
			Assert.Same(goal, manager.GetNode(503));
			Assert.Null(manager.GetNode(530));
			// The six nodes are 500, 501, 502, 503, 510 and 520, without 530.
			Assert.Equal(6, manager.FieldNodeList.Count);

			bool found;
			// The search picks the shortest distance, not the fewest steps. The straight road
			// 500-501-502-503 is 30 units long. The detour over 510 at (15, 20) is 25 + 25 = 50
			// units, although it takes one step fewer.
			Assert.Equal(new[] { 501, 502, 503 }, Route(manager, goal, start, out found));
			Assert.True(found);
			Assert.Equal(new[] { 502, 501, 500 }, Route(manager, start, goal, out found));
			Assert.Equal(new[] { 510 }, Route(manager, detour, start, out found));

			// the island cannot be reached: the way leads to the reached node nearest to it
			Assert.Equal(new[] { 501, 502, 503 }, Route(manager, island, start, out found));
			// found stays true when only a partial way exists. Of the nodes reached, 503 at x=30
			// is the nearest to the island at x=100, so the way ends there.
			Assert.True(found);
			// from the island nothing is reached; a goal equal to the start is the start alone
			Assert.Empty(Route(manager, goal, island, out found));
			Assert.False(found);
			Assert.Equal(new[] { 500 }, Route(manager, start, start, out found));
		}

		[Fact]
		public void LocationFollowsTheFieldNodeAndFindsTheMassiveDungeonEntrance()
		{
			EngineHost.Reset();
			// Town 600 and massive dungeon 700 are the two field nodes the location will stand on.
			// MassiveIndex 9 ties dungeon 700 to the massive dungeon field with Index 9 built
			// below.
			TGTownsTable towns = ScriptableObject.CreateInstance<TGTownsTable>();
			towns.m_Towns.Add(new TGTownsTable.Town { Index = 600 });
			towns.ResetDictionary();
			TGDungeonsTable dungeons = ScriptableObject.CreateInstance<TGDungeonsTable>();
			dungeons.m_Dungeons.Add(new TGDungeonsTable.Dungeon { Index = 700, isMassive = true, MassiveIndex = 9 });
			dungeons.ResetDictionary();

			// tile 0 links right to tile 1, tile 1 holds the entrance (down) to tile 2, which is instance 44
			TGMassivedungeonfieldsTable fields = ScriptableObject.CreateInstance<TGMassivedungeonfieldsTable>();
			TGMassivedungeonfieldsTable.MassiveDungeonField field = new TGMassivedungeonfieldsTable.MassiveDungeonField { Index = 9 };
			for (int i = 0; i < 3; i++)
				field.DungeonTiles.Add(new TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile { TileIndex = i, InstanceIndex = i == 2 ? 44 : -1 });
			field.DungeonTiles[0].Links.LinkInfos.Add(new TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile.sLinks.sLinkInfo { Type = TGEnums.NodeType.WarpTile, Dir = TGEnums.MDungeonLinkDirType.Right, Value = 1 });
			// Tile 1's Left entrance names tile 7, which this field does not have. Its Bottom
			// entrance names tile 2, the tile holding instance 44.
			field.DungeonTiles[1].Links.LinkInfos.Add(new TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile.sLinks.sLinkInfo { Type = TGEnums.NodeType.InstanceEntrance, Dir = TGEnums.MDungeonLinkDirType.Left, Value = 7 });
			field.DungeonTiles[1].Links.LinkInfos.Add(new TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile.sLinks.sLinkInfo { Type = TGEnums.NodeType.InstanceEntrance, Dir = TGEnums.MDungeonLinkDirType.Bottom, Value = 2 });
			fields.m_MassiveDungeonFields.Add(field);
			fields.ResetDictionary();

			TGMasterLocationInfo location = new GameObject("Location").AddComponent<TGMasterLocationInfo>();
			// 600 is in the towns table, so CurTown resolves to that town and CurDungeon is null.
			location.CurFieldNodeIndex = 600;
			Assert.Same(towns.GetTown(600), location.CurTown);
			Assert.Null(location.CurDungeon);
			// The town location is saved here so that ResetLocationInfo can bring it back at the
			// end of the test.
			location.SaveCurLocationInfo();

			// 700 is a dungeon and not a town, so CurTown becomes null.
			location.CurFieldNodeIndex = 700;
			Assert.Null(location.CurTown);
			Assert.Same(dungeons.GetDungeon(700), location.CurDungeon);

			// ComposeMDNodeIndex packs a tile index and a node index inside that tile into one
			// int. Here it is tile 1, node 3, and GetCurDungeonTile resolves it to tile 1 of field
			// 9.
			location.CurDungeonFieldNodeIndex = TGMasterLocationInfo.ComposeMDNodeIndex(1, 3);
			Assert.Same(field.DungeonTiles[1], location.GetCurDungeonTile());
			// The expected entrance is on tile 1 at node LinkNodeStart + Bottom, the link whose
			// Value 2 names the tile holding instance 44. No tile holds instance 45, so that
			// lookup gives -1.
			int entrance = location.GetInsDungeonEntranceIndex(44);
			Assert.Equal(TGMasterLocationInfo.ComposeMDNodeIndex(1, TGMDungeonFieldNode.LinkNodeStart + (int)TGEnums.MDungeonLinkDirType.Bottom), entrance);
			Assert.Equal(-1, location.GetInsDungeonEntranceIndex(45));

			// a warp through tile 0's right link lands on tile 1's left link node
			GameObject mfieldObject = new GameObject("MDungeonField");
			// The object stays inactive, so TGMDungeonField is never initialized by Unity and
			// GetDestWarpNodeIndex is called on the bare component.
			mfieldObject.SetActive(false);
			TGMDungeonField mfield = mfieldObject.AddComponent<TGMDungeonField>();
			// The destination is LinkNodeStart plus the opposite side: leaving Right lands on
			// Left, and leaving Bottom lands on Top. NA has no opposite side and gives -1.
			Assert.Equal(TGMDungeonFieldNode.LinkNodeStart + (int)TGEnums.MDungeonLinkDirType.Left, mfield.GetDestWarpNodeIndex(TGEnums.MDungeonLinkDirType.Right));
			Assert.Equal(TGMDungeonFieldNode.LinkNodeStart + (int)TGEnums.MDungeonLinkDirType.Top, mfield.GetDestWarpNodeIndex(TGEnums.MDungeonLinkDirType.Bottom));
			Assert.Equal(-1, mfield.GetDestWarpNodeIndex(TGEnums.MDungeonLinkDirType.NA));

			// back from the battle: the saved field location returns
			location.ResetLocationInfo();
			// The 600 saved earlier comes back, and the composed dungeon field node is cleared to
			// -1.
			Assert.Equal(600, location.CurFieldNodeIndex);
			Assert.Equal(-1, location.CurDungeonFieldNodeIndex);
		}

		[Fact]
		public void DungeonNodesAreNumberedFromTheGateAndOpenUpToTheFirstUnclearedStage()
		{
			EngineHost.Reset();
			EventManager();
			// The stepping stone prefab and the blue and gray arrow prefabs are registered in
			// TGLoader's store before the dungeon nodes are built and reset.
			Prefab("TogData/Common/F_O_SteppingStone_NoSC");
			Prefab("TogData/Common/F_O_Arrow_Blue");
			Prefab("TogData/Common/F_O_Arrow_Gray");
			ScriptableObject.CreateInstance<TGFieldsTable>().ResetDictionary();
			TGStagesTable stages = ScriptableObject.CreateInstance<TGStagesTable>();
			// Stages 11, 12 and 13 of dungeon 70 on Easy sit on dungeon nodes 1, 3 and 5.
			// SetStageInfo builds the stage data the nodes read later, which is how node 3 ends up
			// holding stage 12.
			stages.m_Stages.Add(new TGStagesTable.Stage { Index = 11, Dungeon = 70, Difficulty = TGEnums.DungeonDifficulty.Easy, NodeInField = 1 });
			stages.m_Stages.Add(new TGStagesTable.Stage { Index = 12, Dungeon = 70, Difficulty = TGEnums.DungeonDifficulty.Easy, NodeInField = 3 });
			stages.m_Stages.Add(new TGStagesTable.Stage { Index = 13, Dungeon = 70, Difficulty = TGEnums.DungeonDifficulty.Easy, NodeInField = 5 });
			stages.ResetDictionary();
			stages.SetStageInfo();
			GameObject root = new GameObject("Root");
			// The const data, the location with DungeonID 70 and the stage infos share one root,
			// and only stage 11 is marked cleared.
			root.AddComponent<TGDungeonFieldConst>();
			TGMasterLocationInfo location = root.AddComponent<TGMasterLocationInfo>();
			location.DungeonID = 70;
			root.AddComponent<TGStageInfos>().SetStageClearInfo(11, true);

			// gate - stage - road - stage - road - stage - exit, laid out in a row
			GameObject set = new GameObject("DungeonNodeSet");
			// The set is inactive while the nodes and the manager are added, so nothing
			// initializes before the node types, colliders and links exist.
			set.SetActive(false);
			List<TGDungeonFieldNode> chain = new List<TGDungeonFieldNode>();
			TGDungeonFieldNode.NodeType[] types = { TGDungeonFieldNode.NodeType.GateNode, TGDungeonFieldNode.NodeType.StageNode, TGDungeonFieldNode.NodeType.PathNode,
				TGDungeonFieldNode.NodeType.StageNode, TGDungeonFieldNode.NodeType.PathNode, TGDungeonFieldNode.NodeType.StageNode, TGDungeonFieldNode.NodeType.ExitNode };
			for (int i = 0; i < types.Length; i++)
			{
				// Every node starts with index 0, and ResetNodes assigns the real ones.
				TGDungeonFieldNode node = Node<TGDungeonFieldNode>(set.transform, 0, 10 * i, 0);
				node.nodeType = types[i];
				// The collider lets the test check that a closed node has its collider switched
				// off.
				node.gameObject.AddComponent<BoxCollider>();
				if (i > 0)
					Link(chain[i - 1], node);
				chain.Add(node);
			}
			TGDungeonFieldNodeManager manager = set.AddComponent<TGDungeonFieldNodeManager>();
			set.SetActive(true);

			// ResetNodes numbers the nodes by walking the links from the gate. The gate gets
			// GateNodeIndex, the exit gets ExitNodeIndex, and the five nodes in between get 1 to 5
			// in walking order. Stage nodes then take the stage whose NodeInField matches their
			// index.
			manager.ResetNodes();
			Assert.Same(chain[0], manager.StartNode);
			Assert.Same(chain[0], manager.GetNode(TGDungeonFieldNode.GateNodeIndex));
			Assert.Same(chain[6], manager.GetNode(TGDungeonFieldNode.ExitNodeIndex));
			Assert.Equal(new[] { 1, 2, 3, 4, 5 }, new[] { chain[1].nodeIndex, chain[2].nodeIndex, chain[3].nodeIndex, chain[4].nodeIndex, chain[5].nodeIndex });
			Assert.Equal(12, chain[3].StageTableData.Index);

			// stage 11 is cleared: its own node and the next stage are open, the one after and the exit are not
			location.CurDungeonFieldNodeIndex = 3;
			// CurStage follows the current node, and node 3 carries stage 12.
			Assert.Equal(12, location.CurStage);
			// Traced: stage 11 on node 1 is cleared, which opens nodes 1, 2 and 3. Stage 12 on
			// node 3 is not cleared, so node 5 and the exit stay closed.
			Assert.True(chain[1].IsReachable);
			Assert.True(chain[2].IsReachable);
			Assert.True(chain[3].IsReachable);
			Assert.False(chain[5].IsReachable);
			Assert.False(chain[6].IsReachable);
			// A closed node also has its collider disabled.
			Assert.False(chain[6].GetComponent<Collider>().enabled);
		}

		[Fact]
		public void DungeonCharacterWalksTheFoundWayNodeByNode()
		{
			EngineHost.Reset();
			GameObject rig = new GameObject("CameraRig");
			GameObject cam = new GameObject("Main Camera");
			// With the MainCamera tag, Camera.main resolves to this camera, which sits under a rig
			// object.
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>();
			cam.transform.parent = rig.transform;
			new GameObject("Const").AddComponent<TGDungeonFieldConst>();

			GameObject set = new GameObject("DungeonNodeSet");
			// The manager is added while the set is still empty. Its DungeonFields map is filled
			// by hand with indices 1 to 4 instead of through ResetNodes, and the nodes lie 10
			// units apart on x.
			TGDungeonFieldNodeManager manager = set.AddComponent<TGDungeonFieldNodeManager>();
			TGDungeonFieldNode[] nodes = new TGDungeonFieldNode[4];
			for (int i = 0; i < nodes.Length; i++)
			{
				nodes[i] = Node<TGDungeonFieldNode>(set.transform, i + 1, 10 * i, 0);
				nodes[i].nodeType = TGDungeonFieldNode.NodeType.PathNode;
				manager.DungeonFields.Add(i + 1, nodes[i]);
				if (i > 0)
					Link(nodes[i - 1], nodes[i]);
			}

			TGDungeonFieldCharacter walker = new GameObject("Cupid").AddComponent<TGDungeonFieldCharacter>();
			walker.characterType = TGDungeonFieldCharacter.CharacterType.NODE_DISP_CHAR;
			// _Location sets the starting node directly. Setting Location afterwards is what
			// starts a walk, as IsMoving shows.
			walker._Location = 1;
			EngineHost.Frame(0.1f);
			walker.Location = 4;
			Assert.True(walker.IsMoving);

			// 4 units a frame (MoveSpeed 20 * MoveScale 2 * 0.1 s); the node is passed only once reached
			for (int i = 0; i < 4; i++)
				EngineHost.Frame(0.1f);
			Assert.True(walker.IsMoving);
			Assert.Equal(3, walker._Location);
			for (int i = 0; i < 3; i++)
				EngineHost.Frame(0.1f);
			// The walk ends snapped exactly onto node 4's position and leaves no reserved nodes
			// behind.
			Assert.False(walker.IsMoving);
			Assert.Equal(4, walker.Location);
			Assert.Equal(nodes[3].transform.position, walker.transform.position);
			Assert.Empty(walker.ReservedNodes);
		}

		[Fact]
		public void FieldCameraMovedPastItsBoundStopsAtTheEdge()
		{
			EngineHost.Reset();
			new GameObject("Scenes").AddComponent<TGSceneManager>();
			GameObject rig = new GameObject("CameraRig");
			GameObject cam = new GameObject("FieldCamera");
			cam.transform.parent = rig.transform;
			cam.AddComponent<Camera>();
			// The draggable camera moves its parent rig, so the asserts read the rig's position
			// and not the camera's.
			TGDraggableCamera drag = cam.AddComponent<TGDraggableCamera>();

			// the field model's bound: x -10..10, z -5..5 at height 2
			drag.SetBounds(new Bounds(new Vector3(0, 2, 0), new Vector3(20, 0, 10)));
			// SetBounds puts the rig at the bound's centre, (0, 2, 0).
			Assert.Equal(new Vector3(0, 2, 0), rig.transform.position);
			// ForceSetPos clamps x and z into the bound and takes the bound's height: x 30 becomes
			// 10, z -8 becomes -5, and y 0 becomes 2.
			drag.ForceSetPos(new Vector3(30, 0, -8));
			Assert.Equal(new Vector3(10, 2, -5), rig.transform.position);
		}

		/// <summary>
		/// Builds one JSON field event in the shape the login sends: an id, field 1, the given
		/// node, event type 0, stage 9001 and a spawn time.
		/// </summary>
		static string FieldEvent(long id, int node)
		{
			return "{\"id\":" + id + ",\"field_index\":1,\"field_node_index\":" + node
				+ ",\"eventtype\":0,\"stage\":9001,\"spawntime\":\"2026-01-01 10:00:00\"}";
		}

		[Fact]
		public void LoginFieldEventsKeepTheLaterEventOfANodeAndLoadTheRest()
		{
			EngineHost.Reset();
			EventManager();
			// Stage 9001 is put in the stages table because every built event names it.
			TGStagesTable stages = ScriptableObject.CreateInstance<TGStagesTable>();
			stages.m_Stages.Add(new TGStagesTable.Stage { Index = 9001 });
			stages.ResetDictionary();
			TGFieldEventManager events = new GameObject("FieldEvents").AddComponent<TGFieldEventManager>();

			// the login's field_events: an expired event and its successor on node 510, then node 520
			events.DecryptFieldEvent("[" + FieldEvent(1, 510) + "," + FieldEvent(2, 510) + "," + FieldEvent(3, 520) + "]");
			Assert.Equal(2, events.GetFieldEventInfo(1, 510).id);
			Assert.Equal(3, events.GetFieldEventInfo(1, 520).id);
		}

		// The town's 5x4 nav grid: a wall at x=2 up to y=2, and a closed pocket at (1,2).
		static TGTownNodeManager TownGrid()
		{
			// One byte per cell in row-major order: cell (x, y) is at x + y * 5, which gives 20
			// cells for 5 x 4.
			byte[] cells = new byte[20];
			// The blocked cells are (2,0), (2,1), (2,2) and (1,2), and anything outside the grid
			// counts as blocked.
			bool Free(int x, int y) { return x >= 0 && x < 5 && y >= 0 && y < 4 && !(x == 2 && y < 3) && !(x == 1 && y == 2); }
			for (int y = 0; y < 4; y++)
				for (int x = 0; x < 5; x++)
					if (Free(x, y))
						cells[x + y * 5] = (byte)((Free(x, y + 1) ? 1 : 0) | (Free(x, y - 1) ? 2 : 0) | (Free(x - 1, y) ? 4 : 0) | (Free(x + 1, y) ? 8 : 0));
			TGNavGrid data = ScriptableObject.CreateInstance<TGNavGrid>();
			// All cells go to building index 0.
			data.BuildingNavGrids = new List<TGNavGrid.BuildingNavGrid> { new TGNavGrid.BuildingNavGrid { BuildingIndex = 0, NavGridDatas = cells } };

			GameObject town = new GameObject("Town");
			GameObject nodes = new GameObject("TownNodeManager");
			nodes.transform.parent = town.transform;
			// The manager is added while inactive, so GridRect, which spans 5 by 4 cells of
			// TGGlobal.TownGridSize, and NavGridData are set before it initializes.
			nodes.SetActive(false);
			TGTownNodeManager manager = nodes.AddComponent<TGTownNodeManager>();
			manager.GridRect = new Rect(0, 0, 5 * TGGlobal.TownGridSize, 4 * TGGlobal.TownGridSize);
			manager.NavGridData = data;
			nodes.SetActive(true);
			return manager;
		}

		[Fact]
		public void TownBuildingSendsTheHeroToTheNearestGateHeCanWalkTo()
		{
			EngineHost.Reset();
			TGTownNodeManager grid = TownGrid();
			Assert.Same(grid, TGTownNodeManager.Instance);
			// ComposePos packs a cell's x and y into one int, the form that both the way search
			// and the gate lookups take.
			int hero = TGNavGridHelper.ComposePos(0, 0);

			List<int> way = new List<int>();
			// The goal comes first and the start second. The wall forces the way up column 0,
			// because (1,2) is blocked, and across (2,3). One such way is (0,0), (0,1), (0,2),
			// (0,3), (1,3), (2,3), (3,3), (3,2), (3,1), (3,0), (4,0): 11 cells. Unlike the field
			// search, this way includes the start.
			Assert.True(grid.CalcGridsOnWay(TGNavGridHelper.ComposePos(4, 0), hero, ref way));
			Assert.Equal(hero, way[0]);
			Assert.Contains(TGNavGridHelper.ComposePos(2, 3), way);
			Assert.Equal(TGNavGridHelper.ComposePos(4, 0), way[way.Count - 1]);
			Assert.Equal(11, way.Count);

			// the pocket gate is nearer but cannot be reached
			TGTownBuilding inn = new GameObject("Inn").AddComponent<TGTownBuilding>();
			inn.BuildingGateInfos = new[]
			{
				new TGTownBuilding.BuildingGateInfo { Dir = TGEnums.TownGateDir.SOUTH, GateGrid = new[] { 1, 2 } },
				new TGTownBuilding.BuildingGateInfo { Dir = TGEnums.TownGateDir.EAST, GateGrid = new[] { 4, 0 } },
			};
			// From (0,0) the walled-in south gate at (1,2) loses to the east gate at (4,0). From
			// inside the pocket at (1,2), the south gate is the one returned.
			Assert.Same(inn.BuildingGateInfos[1], inn.GetClosestBuildingGate(hero));
			Assert.Same(inn.BuildingGateInfos[0], inn.GetClosestBuildingGate(TGNavGridHelper.ComposePos(1, 2)));

			// a start just past the last cell finds no way instead of reading past the grid
			way.Clear();
			Assert.False(grid.CalcGridsOnWay(hero, TGNavGridHelper.ComposePos(0, 4), ref way));
			Assert.Empty(way);
		}

		/// <summary>
		/// The gate is parented under the grid's object and stays inactive until its type,
		/// direction and relative cell are set.
		/// </summary>
		static TGTownGateArea Gate(TGTownNodeManager grid, TGBaseTownGateArea.TownGateTypeEnum type, TGEnums.TownGateDir dir, int x, int y)
		{
			GameObject go = new GameObject("Gate");
			go.SetActive(false);
			go.transform.parent = grid.transform;
			TGTownGateArea gate = go.AddComponent<TGTownGateArea>();
			gate.TownGateType = type;
			gate.GateDir = dir;
			gate.RelGridPos = new[] { x, y };
			go.SetActive(true);
			return gate;
		}

		[Fact]
		public void TownEntryStartsAtATownGateWhenNoGateIsMarkedMain()
		{
			EngineHost.Reset();
			Prefab("TogData/Common/F_O_Arrow_Blue");
			TGMasterLocationInfo location = new GameObject("Location").AddComponent<TGMasterLocationInfo>();
			TGTownNodeManager grid = TownGrid();
			// the first gate is the one to a dungeon, the south gate leads out to the field
			Gate(grid, TGBaseTownGateArea.TownGateTypeEnum.DUNGEON_GATE, TGEnums.TownGateDir.WEST, 4, 0);
			Gate(grid, TGBaseTownGateArea.TownGateTypeEnum.MOVE_GATE, TGEnums.TownGateDir.SOUTH, 1, 3);

			// END names no gate side. The start is the south MOVE_GATE's cell (1,3), not the cell
			// of the dungeon gate at (4,0) that was added first.
			location.TownEnterDir = TGEnums.TownGateDir.END;
			Assert.Equal(TGNavGridHelper.ComposePos(1, 3), grid.GetStartComposedPos());
			// coming in from the north, where the town has no gate
			location.TownEnterDir = TGEnums.TownGateDir.NORTH;
			Assert.Equal(TGNavGridHelper.ComposePos(1, 3), grid.GetStartComposedPos());
		}

		[Fact]
		public void ClearedDungeonsConquerTheirRoadsAndTheCheckedSearchStopsAtTheLastOpenNode()
		{
			EngineHost.Reset();
			EventManager();
			GameObject root = new GameObject("Root");
			root.AddComponent<TGMasterInfos>();
			root.AddComponent<TGMasterLocationInfo>();
			root.AddComponent<TGFieldEventManager>();
			// Stage 1001 is the ConquerCondition of dungeon 502 and is cleared. Dungeon 504 needs
			// 2001, which is not.
			root.AddComponent<TGStageInfos>().SetStageClearInfo(1001, true);
			ScriptableObject.CreateInstance<TGFieldsTable>().ResetDictionary();
			ScriptableObject.CreateInstance<TGStagesTable>().ResetDictionary();
			TGDungeonsTable dungeons = ScriptableObject.CreateInstance<TGDungeonsTable>();
			dungeons.m_Dungeons.Add(new TGDungeonsTable.Dungeon { Index = 502, ConquerCondition = 1001 });
			dungeons.m_Dungeons.Add(new TGDungeonsTable.Dungeon { Index = 504, ConquerCondition = 2001 });
			dungeons.ResetDictionary();

			// the field scene (TGField is internal to the game): its camera, and the hero on the start town
			GameObject rig = new GameObject("CameraRig");
			GameObject cam = new GameObject("FieldCamera");
			cam.transform.parent = rig.transform;
			// TGField is looked up by name in the assembly that holds TGFieldNode. FieldCamera is
			// set while the object is inactive, before the component initializes, and
			// MainCharacter is set after activation.
			System.Type fieldType = typeof(TGFieldNode).Assembly.GetType("TGField");
			GameObject fieldObject = new GameObject("Field");
			fieldObject.SetActive(false);
			Component field = fieldObject.AddComponent(fieldType);
			fieldType.GetField("FieldCamera").SetValue(field, cam.AddComponent<Camera>());
			fieldObject.SetActive(true);
			TGFieldCharacter hero = new GameObject("Hero").AddComponent<TGFieldCharacter>();
			// The hero stands on town 500, the first node of the row.
			hero._Location = 500;
			fieldType.GetField("MainCharacter").SetValue(field, hero);

			// town 500 - road - dungeon 502 (cleared) - road - dungeon 504 (not cleared) - road - town 506
			GameObject set = new GameObject("NodeSet");
			TGFieldNode.NodeType[] types = { TGFieldNode.NodeType.TownNode, TGFieldNode.NodeType.PathNode, TGFieldNode.NodeType.DungeonNode,
				TGFieldNode.NodeType.PathNode, TGFieldNode.NodeType.DungeonNode, TGFieldNode.NodeType.PathNode, TGFieldNode.NodeType.TownNode };
			List<TGFieldNode> nodes = new List<TGFieldNode>();
			for (int i = 0; i < types.Length; i++)
			{
				GameObject go = new GameObject("Node" + (500 + i));
				go.transform.parent = set.transform;
				go.transform.position = new Vector3(10 * i, 0, 0);
				// Each node gets a F_O_SteppingStone child with a renderer and material before
				// TGFieldNode is added to the inactive object. Its index and type are set before
				// activation.
				MeshRenderer stone = new GameObject("F_O_SteppingStone").AddComponent<MeshRenderer>();
				stone.sharedMaterial = new Material((Shader)null);
				stone.transform.parent = go.transform;
				go.SetActive(false);
				TGFieldNode node = go.AddComponent<TGFieldNode>();
				node.nodeIndex = 500 + i;
				node.nodeType = types[i];
				go.SetActive(true);
				if (i > 0)
					Link(nodes[i - 1], node);
				nodes.Add(node);
			}
			TGFieldNodeManager manager = set.AddComponent<TGFieldNodeManager>();

			// as InitFieldNodeManager: every conquest first, then the roads
			foreach (TGFieldNode node in manager.FieldNodeList)
				node.CalcIsConquered(true);
			foreach (TGFieldNode node in manager.FieldNodeList)
				node.CalcRoadInfo();
			// Town 500, road 501, the cleared dungeon 502 and road 503 are conquered. From the
			// uncleared dungeon 504 onwards, no node is.
			Assert.Equal(new[] { true, true, true, true, false, false, false }, nodes.ConvertAll(n => n.IsConquered));
			// Reachability goes one node past the conquered ones: the uncleared dungeon 504 can be
			// walked to, but 505 and town 506 cannot.
			Assert.Equal(new[] { true, true, true, true, true, false, false }, nodes.ConvertAll(n => n.IsReachable));

			List<TGBaseNode> way = new List<TGBaseNode>();
			// With the last argument true, the search walks only open nodes. The way to 506 stops
			// at 504, the last reachable node, and found is still true. With false, the check is
			// off and the way ends at 506.
			Assert.True(manager.CalcNodesOnWay(nodes[6], nodes[0], ref way, true));
			Assert.Equal(new[] { 501, 502, 503, 504 }, way.ConvertAll(n => n.nodeIndex));
			way.Clear();
			Assert.True(manager.CalcNodesOnWay(nodes[6], nodes[0], ref way, false));
			Assert.Equal(506, way[way.Count - 1].nodeIndex);
		}
	}
}
