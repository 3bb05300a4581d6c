/*
 * Finds paths across a rectangular town grid with an A*-style search over per-cell direction
 * bytes, and converts between grid cells and world positions. ComposePos packs a cell into one
 * int. CalcGridsOnWay seeds the search, repeatedly calls _CalcGridsOnWay to close a cell and
 * CheckNextGrid to open its neighbors, then walks Parent links back to the start. CalcGridsOnWay
 * resets the open, closed, pool and start/goal fields on every call, so searches must not overlap.
 * OnAwake must size the pool and SetCurNavGrid must pick CurNavGrid before a search can succeed.
 */
using UnityEngine;
using System.Collections.Generic;

public class TGNavGridHelper : MonoBehaviour 
{
    public int TownObjIndex = -1; // 神殿 등 1개만 있는 것에 대한 참조에 포함.

    public Rect GridRect; // Unit Grid 전체 구성 영역

    public TGNavGrid NavGridData; // 건물 네비그리드들 여기에 담김.
   
    /// <summary>
    /// One slot per grid cell. GetEmptyNavGrid fills slots in order from poolIndex, and a search
    /// opens each cell at most once, so width × height slots cover one search.
    /// </summary>
    private NavGrid[] NavGridPool;

    /// <summary>
    /// Search node: Pos is the packed cell, WeightToStart the accumulated step cost, WeightToGoal
    /// the Manhattan estimate with a straight-run bias, and Parent the packed cell it was reached
    /// from, with 0 for the start node.
    /// </summary>
    protected struct NavGrid
    {
        public NavGrid(int InPos, float InWeightToStart, float InWeightToGoal, int InParent)
        {
            this.Pos = InPos;
            this.WeightToStart = InWeightToStart;
            this.WeightToGoal = InWeightToGoal;
            this.Parent = InParent;
        }
        public int Pos;
        public float WeightToStart; // 출발지와 현재 경로건의 거리
        public float WeightToGoal;    // 목표지와 현재 경로간의 거리
        public int Parent;
    }

    private int poolIndex = 0;

    [System.NonSerialized]
    [HideInInspector]
    public TGNavGrid.BuildingNavGrid CurNavGrid;

    /// <summary>
    /// OpenGrids indexes open nodes by packed cell. OpenGridsArray holds the same nodes in loose
    /// order, and only its front entry is read as the next cell to expand. ClosedGrids keeps
    /// expanded nodes for the parent walk.
    /// </summary>
    protected Dictionary<int, NavGrid> OpenGrids = new Dictionary<int, NavGrid>();
    protected List<NavGrid> OpenGridsArray = new List<NavGrid>();
    protected Dictionary<int, NavGrid> ClosedGrids = new Dictionary<int, NavGrid>();
    /// <summary>
    /// Packed cell of the closed node with the smallest WeightToGoal, used as the path end when the
    /// goal is never reached; -1 until the first cell is closed.
    /// </summary>
    protected int ShortestClosedGridIdx = -1; // Found shortest

    protected bool GoalReached = false;

// --- Pathfinding Data End --- //
    [System.NonSerialized]
    [HideInInspector]
    public int[] GridCount = new int[2]; // 그리드 카운트 ex. x 125칸 / y 98칸;

    /// <summary>
    /// LastPos is the cell to expand next and, after the search, the cell the path ends at.
    /// </summary>
    private int startPos = 0, goalPos = 0, LastPos = 0;
    private int[] startGridPos = new int[2];
    private int[] goalGridPos = new int[2];

    struct LinkGridInfo
    {
        public LinkGridInfo(int InPos, TGNavGrid.GridLinkDir InDir)
        {
            this.Pos = InPos;
            this.Dir = InDir;
        }
        public int Pos;
        public TGNavGrid.GridLinkDir Dir;
    }

    struct GridDir
    {
        public GridDir(int inX, int inY)
        {
            X = inX;
            Y = inY;
        }
        public int X;
        public int Y;
    }

    /// <summary>
    /// Neighbor offsets indexed by bit number in a cell's nav byte: bit 0 is +y, bit 1 is -y, bit 2
    /// is -x and bit 3 is +x. The same index is cast to GridLinkDir.
    /// </summary>
    private GridDir[] wayDir = new GridDir[] { new GridDir(0, 1), new GridDir(0, -1)
                                                , new GridDir(-1, 0), new GridDir(1, 0)};
    /// <summary>
    /// Packs x into the high bits and y into the low 16 bits, so y must stay within 0 to 65535. For
    /// example, (3, 5) becomes 196613.
    /// </summary>
    public static int ComposePos(int x, int y)
    { 
        return (x << 16) + y;
    }

    private static int[] DecomposePosedGridPos = new int[2];
    /// <summary>
    /// Returns one shared static array that the next call overwrites, so callers copy both values
    /// before decomposing again.
    /// </summary>
    public static int[] DecomposePos(int ipos)
    {
        DecomposePosedGridPos[0] = ipos >> 16;
        DecomposePosedGridPos[1] = ipos & 0xFFFF;
        return DecomposePosedGridPos;
    }

    void Awake()
    {
        OnAwake();
    }

    /// <summary>
    /// Cell counts are truncated. A GridRect width of 250 with a cell size of 2 gives 125 columns,
    /// and any leftover strip is not gridded.
    /// </summary>
    public virtual void OnAwake()
    {
		GridCount[0] = (int)(GridRect.width / TGGlobal.TownGridSize);
        GridCount[1] = (int)(GridRect.height / TGGlobal.TownGridSize);
        NavGridPool = new NavGrid[GridCount[0] * GridCount[1]];
        ResetNavGridPool();
    }

    /// <summary>
    /// Takes the first building grid whose BuildingIndex matches TownObjIndex. With no match, or no
    /// NavGridData, CurNavGrid keeps its previous value.
    /// </summary>
    public void SetCurNavGrid()
    {
        if (NavGridData == null)
        {
            return;
        }
        for (int i = 0; i < NavGridData.BuildingNavGrids.Count; ++i)
        {
            if (NavGridData.BuildingNavGrids[i].BuildingIndex == TownObjIndex)
            {
                CurNavGrid = NavGridData.BuildingNavGrids[i];
                break;
            }
        }
    }

    private void ResetNavGridPool()
    {
        poolIndex = 0;
    }

    /// <summary>
    /// Writes the values into the next pool slot and returns a copy, since NavGrid is a struct.
    /// Later edits to the returned value do not touch the pool.
    /// </summary>
    private NavGrid GetEmptyNavGrid(int InPos, float InWeightToStart, float InWeightToGoal, int InParent)
    {
        NavGridPool[poolIndex].Pos = InPos;
        NavGridPool[poolIndex].WeightToStart = InWeightToStart;
        NavGridPool[poolIndex].WeightToGoal = InWeightToGoal;
        NavGridPool[poolIndex].Parent = InParent;
        return NavGridPool[poolIndex++];
    }

    public Vector3 GetGridPos(int x, int y, Vector3 Offset = new Vector3())
    {
        // GridRect.x and GridRect.y are treated as the centre, so cell (0, 0) sits at the rect's
        // lower corner, and GridRect's y axis maps to world z.
        float GridStartX = (GridRect.x - (GridRect.width * .5f));
        float GridStartY = (GridRect.y - (GridRect.height * .5f));
        Vector3 tempV = new Vector3((x * TGGlobal.TownGridSize) + GridStartX, 1000.0f, (y * TGGlobal.TownGridSize) + GridStartY) + Offset;
        // Casts down from height 1000 for up to 6000 units onto the geometry layers. With no hit,
        // the point is returned unsnapped at height 1000 plus Offset. The hit is written into the
        // shared TGGlobal.HitInfo.
        int mask = TGGlobal.GeometryColliderLayerMask;
        if (Physics.Raycast(tempV, -Vector3.up, out TGGlobal.HitInfo, 6000.0f, mask))
        {
            return TGGlobal.HitInfo.point;
        }
        return tempV;
    }

    /// <summary>
    /// Both positions are packed cells. On success, GridsOnWay gets the cells from start to end
    /// inserted at its front, so existing contents stay after them. The end is the goal or, when
    /// the goal is unreachable, the closed cell nearest it. Returns false when there is no
    /// CurNavGrid, the start equals the goal, or the nearest reachable cell is the start itself; in
    /// that last case the start has already been inserted.
    /// </summary>
    public bool CalcGridsOnWay(int dest, int current, ref List<int> GridsOnWay)
    {
        if (CurNavGrid == null)
        {
            return false;
        }
        ResetNavGridPool();
        if (dest == current)
        {
            return false;
        }

        GoalReached = false;
 
        startPos = current;
        goalPos = dest;
        LastPos = current;

        int[] _gridpos = DecomposePos(startPos);
        startGridPos[0] = _gridpos[0];
        startGridPos[1] = _gridpos[1];
        _gridpos = DecomposePos(goalPos);
        goalGridPos[0] = _gridpos[0];
        goalGridPos[1] = _gridpos[1];

        OpenGridsArray.Clear();
        OpenGrids.Clear();
        ClosedGrids.Clear();
        ShortestClosedGridIdx = -1;
        OpenGrids.Add(startPos, GetEmptyNavGrid(startPos, 0.0f, GridLenPow(startGridPos, goalGridPos), 0));

        // Each pass closes LastPos and opens its neighbors, and the next cell is whatever sits at
        // the front of OpenGridsArray. The loop ends when nothing is left to expand or a neighbor
        // equals the goal.
        while (OpenGrids.Count > 0)
        {
            _CalcGridsOnWay(LastPos);
            if (OpenGridsArray.Count == 0)
            {
                break;
            }
            if (GoalReached == true)
            {
                LastPos = goalPos;
                break;
            }
            LastPos = OpenGridsArray[0].Pos;
        }

        if (ShortestClosedGridIdx == -1)
        {
            return false;
        }

        // Re-adding the nearest closed node to OpenGrids lets the lookup below treat both outcomes
        // the same way.
        if (GoalReached == false)
        {
            LastPos = ClosedGrids[ShortestClosedGridIdx].Pos;
            OpenGrids.Add(LastPos, ClosedGrids[ShortestClosedGridIdx]);
        }

        NavGrid _tgp = OpenGrids[LastPos];
        GridsOnWay.Insert(0, LastPos);
        if (startPos == LastPos)
        {
            return false;
        }

        // Walks Parent links through ClosedGrids, prepending each, until the parent is the start.
        // Example: start (2,2) and goal (2,4) on an open column give (2,2), (2,3), (2,4).
        while (_tgp.Parent != startPos)
        {
            GridsOnWay.Insert(0, _tgp.Parent);
            _tgp = ClosedGrids[_tgp.Parent];
        }

        GridsOnWay.Insert(0, startPos);

        return true;
    }

    /// <summary>
    /// Manhattan distance between two unpacked cells: (1,2) to (4,0) gives 3 + 2 = 5.
    /// </summary>
    float GridLenPow(int[] gridPosL, int[] gridPosR)
    {
        return (Mathf.Abs(gridPosR[0] - gridPosL[0]) + Mathf.Abs(gridPosR[1] - gridPosL[1]));
    }

    void _CalcGridsOnWay(int currentGrid)
    {
        int[] _gridpos = new int[2];

		int[] temp = DecomposePos(currentGrid);
        _gridpos[0] = temp[0];
        _gridpos[1] = temp[1];
       
        // A cell's index in the nav byte array is x + y × column count. A cell outside the array
        // is neither closed nor expanded.
        if (_gridpos[0] + _gridpos[1] * GridCount[0] >= CurNavGrid.NavGridDatas.Length || _gridpos[0] + _gridpos[1] * GridCount[0] < 0)
        {
            return;
        }
        int[] _gridposTemp = new int[2];
        _gridposTemp[0] = _gridpos[0];
        _gridposTemp[1] = _gridpos[1];

        // The low four bits mark which wayDir neighbors are reachable from this cell.
        byte currentnavdata = CurNavGrid.NavGridDatas[(_gridpos[0] + _gridpos[1] * GridCount[0])];
        ClosedGrids.Add(currentGrid, OpenGrids[currentGrid]);

        // Tracks the closed cell with the smallest goal estimate; ties keep the earlier one.
        if (ShortestClosedGridIdx != -1)
        {
            NavGrid _tg = ClosedGrids[ShortestClosedGridIdx];
            if (_tg.WeightToGoal > OpenGrids[currentGrid].WeightToGoal)
            {
                ShortestClosedGridIdx = currentGrid;
            }
        }
        else
        {
            ShortestClosedGridIdx = currentGrid;
        }

        NavGrid currentNavGrid = ClosedGrids[currentGrid];
        // Remove matches by struct value, so it finds the list entry whose fields all equal this
        // node.
        OpenGridsArray.Remove(OpenGrids[currentGrid]);
        OpenGrids.Remove(currentGrid);

		int _i, _wayDirmax;
        for (_i = 0, _wayDirmax = 4; _i < _wayDirmax; _i++)
        {
            if ((currentnavdata & (byte)(1 << _i)) > 0)
            {
                // _gridpos is moved to the neighbor here and moved back after the check, so every
                // direction starts from the current cell.
                _gridpos[0] += wayDir[_i].X; _gridpos[1] += wayDir[_i].Y;
                if (_gridpos[0] <= GridCount[0] - 1 && _gridpos[0] >= 0 && _gridpos[1] <= GridCount[1] - 1 && _gridpos[1] >= 0)
                {
                    int currentpos = ComposePos(_gridpos[0], _gridpos[1]);
                    if (ClosedGrids.ContainsKey(currentpos) == false && OpenGrids.ContainsKey(currentpos) == false)
                    {
                        TGNavGrid.GridLinkDir latestDir = (TGNavGrid.GridLinkDir)_i;
                        // latestDir becomes the direction from the parent into the current cell.
                        // For the start, which has no parent, it equals the new direction, so the
                        // first step counts as straight. Example: parent (3,5) and current (3,6)
                        // give direction 0, so stepping to (3,7) costs 0.95 while stepping to
                        // (4,6) costs 1.
                        if (currentNavGrid.Parent != 0)
                        {
							int[] _Tempgridpos = DecomposePos(currentNavGrid.Parent);
                            for (int j = 0; j < _wayDirmax; j++)
                            {
                                if (_Tempgridpos[0] + wayDir[j].X == _gridposTemp[0] && _Tempgridpos[1] + wayDir[j].Y == _gridposTemp[1])
                                {
                                    latestDir = (TGNavGrid.GridLinkDir)j;
                                }
                            }
                        }
                        CheckNextGrid(currentNavGrid, currentGrid, _gridpos, latestDir, (TGNavGrid.GridLinkDir)_i);
                    }
                    else
                    {
                        // When an open neighbor is nearer the start than the current parent, the
                        // current cell is re-parented through it with one extra step of cost, and
                        // that neighbor is expanded at once by recursion.
                        if (OpenGrids.ContainsKey(currentpos) == true && ClosedGrids.ContainsKey(currentNavGrid.Parent) == true)
                        {
                            NavGrid _t = OpenGrids[currentpos];
                            if (_t.WeightToStart < ClosedGrids[currentNavGrid.Parent].WeightToStart) 
                            {
                                currentNavGrid.Parent = currentpos;
                                NavGrid _tt = OpenGrids[currentpos];
                                currentNavGrid.WeightToStart = _tt.WeightToStart + GridLenPow(_gridpos, DecomposePos(currentGrid));
                                ClosedGrids[currentGrid] = currentNavGrid
                                ;
                                _CalcGridsOnWay(currentpos);
                            }
                        }
                        else if (ClosedGrids.ContainsKey(currentpos) == true && ClosedGrids.ContainsKey(currentNavGrid.Parent) == true)
                        {
                            // A closed neighbor nearer the start than the current parent only
                            // re-parents the current cell; it is not expanded again.
                            NavGrid _t = ClosedGrids[currentpos];
                            if (_t.WeightToStart < ClosedGrids[currentNavGrid.Parent].WeightToStart) 
                            {
                                currentNavGrid.Parent = currentpos;
                                currentNavGrid.WeightToStart = ClosedGrids[currentpos].WeightToStart + GridLenPow(_gridpos, DecomposePos(currentGrid));
                                ClosedGrids[currentGrid] = currentNavGrid;
                            }
                        }
                    }
                }
				_gridpos[0] -= wayDir[_i].X;
				_gridpos[1] -= wayDir[_i].Y;
            }

            // Once the goal has been opened, the remaining directions are skipped.
            if (GoalReached == true)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Opens one neighbor. Keeping the same direction scales both the step cost and the goal
    /// estimate by 0.95, which favors straight runs over turns.
    /// </summary>
    bool CheckNextGrid(NavGrid parentNavGrid, int parentGrid, int[] gridPos, TGNavGrid.GridLinkDir LastDir, TGNavGrid.GridLinkDir CurDir)
    {
		int[] temp_parentgridpos = DecomposePos(parentGrid);
        int[] temp_parentgridpos_new = new int[2];
        temp_parentgridpos_new[0] = temp_parentgridpos[0];
        temp_parentgridpos_new[1] = temp_parentgridpos[1];
        NavGrid currentGrid = GetEmptyNavGrid(ComposePos(gridPos[0], gridPos[1]),
            parentNavGrid.WeightToStart + (GridLenPow(temp_parentgridpos_new, gridPos) * (LastDir != CurDir ? 1.0f : 0.95f)),
            GridLenPow(goalGridPos, gridPos) * (LastDir != CurDir ? 1.0f : 0.95f),
            parentGrid);
 
        OpenGrids.Add(ComposePos(gridPos[0], gridPos[1]), currentGrid);

        // The new node goes to the front only if its total is below the current front's; otherwise
        // it is appended. The list is therefore not kept sorted, and the next cell expanded need
        // not be the lowest-cost open cell.
        if (OpenGridsArray.Count > 0)
        {
            NavGrid _t = OpenGridsArray[0];
            if (_t.WeightToStart + OpenGridsArray[0].WeightToGoal > currentGrid.WeightToGoal + currentGrid.WeightToStart)
            {
                OpenGridsArray.Insert(0, currentGrid);
            }
            else
            {
                OpenGridsArray.Add(currentGrid);
            }
        }
        else
        {
            OpenGridsArray.Add(currentGrid);
        }

        // The goal is detected when it is opened, not when it is closed.
        if (goalPos == ComposePos(gridPos[0], gridPos[1]))
        {
            GoalReached = true;
            return true;
        }
        return false;
    }


    private int[] TartgetGridPos = new int[2];
    /// <summary>
    /// Inverse of GetGridPos's x/z mapping, rounding to the nearest grid point. With a cell size of
    /// 2, a local x of 3.0 gives (3 + 0.998) / 2 → 1, and 3.1 gives 2. Negative offsets subtract
    /// 0.501 of a cell before truncation toward zero. Returns a shared array that the next call
    /// overwrites.
    /// </summary>
    public int[] GetGridPosFromWorld(Vector3 InPos)
    {
        float GridStartX = (GridRect.x - (GridRect.width * 0.5f));
        float GridStartY = (GridRect.y - (GridRect.height * 0.5f));

        InPos -= new Vector3(GridStartX, 0.0f, GridStartY);

        TartgetGridPos[0] = (int)((InPos.x + (TGGlobal.TownGridSize * (InPos.x < 0 ? -0.501f : 0.499f))) / TGGlobal.TownGridSize);
        TartgetGridPos[1] = (int)((InPos.z + (TGGlobal.TownGridSize * (InPos.z < 0 ? -0.501f : 0.499f))) / TGGlobal.TownGridSize);

        return TartgetGridPos;
    }
}
