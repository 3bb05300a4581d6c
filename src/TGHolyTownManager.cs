/*
 * Keeps the client-side model of the player's holy town and of a visited friend's town. That model
 * holds building records keyed by server building ID, two 30x30 occupancy grids, and totals
 * derived from the buildings, such as population and altar stat levels. Server JSON comes in
 * through the Decrypt methods or through the OnRecv handler paired with each Req method. These
 * update BuildingDatas, the grids and the action lists, then set NeedUpdateData so the next Update
 * recomputes the cached totals and raises OnDataUpdated. Each Req method stores its callback in a
 * shared field before sending, so the handler invokes whichever callback was stored last. Whether
 * the friend town or the own town is active depends only on CurFriendUID.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// Scene singleton that owns all holy-town state. Awake must run before any Decrypt or grid call,
/// because it allocates the own grid rows and the altar stat rows that those calls index.
/// </summary>
public class TGHolyTownManager : MonoBehaviour
{
    #region Instance Member

    /// <summary>
    /// A weak reference, so this static does not by itself keep the component alive. Instance
    /// returns null until Awake has stored the component.
    /// </summary>
    private static System.WeakReference s_Instance = new System.WeakReference(null);
    public static TGHolyTownManager Instance
    {
        get
        {
            return (TGHolyTownManager)s_Instance.Target;
        }
    }

    #endregion

    #region Enums...

    /// <summary>
    /// Built by casting the integer "action" field of building JSON, so member order gives the wire
    /// values: None 0, Constructing 1, Upgrading 2, Mining 3.
    /// </summary>
    public enum ActionType
    {
        None,
        Constructing,
        Upgrading,
        Mining,
    }

    #endregion

    #region Delegates...

    public delegate void HTPacketCallback(bool success, HolyTownBuildingData buildingData);
    public delegate void HTRemoveBuildingCallback(bool success, HolyTownBuildingData buildingData, bool isRemoved);
    public delegate void HTDataUpdated();
    /// <summary>
    /// InGetItems maps an item index to the amount gained; OnRecvGatherResource builds it from
    /// currency deltas and item result lists.
    /// </summary>
    public delegate void HTGatherResourceCallback(bool success, HolyTownBuildingData buildingData, Dictionary<int, int> InGetItems);
    public delegate void HTHolyTowerActionCallback(bool success, HolyTownBuildingData buildingData, string action, JsonData Recv);
    /// <summary>
    /// Also used for ending item reinforcement. In that case heroid carries the item ID and gainexp
    /// is the item's experience gain.
    /// </summary>
    public delegate void HTTrainingEndCallback(bool success, HolyTownBuildingData buildingData, long heroid, int gainexp);
    public delegate void ContinueResourceItemCallback();

    #endregion

    #region Consts...

    /// <summary>
    /// Compared against a building's Table.Index in GetHollyTownEvent, where it selects the
    /// production-cycle readiness check.
    /// </summary>
    public const int SpecialMine = 203;

    public const int LumberCamp = 202;

    /// <summary>
    /// Compared against a building's Index in UpdateDatas to add training capacity and count heroes
    /// in training.
    /// </summary>
    public const int Training = 300;

    public const int Forge = 300;

    /// <summary>
    /// The position of each stat in this array is its column in every mAddedStats row and the stat
    /// id passed to GetHolyTownStat. Reordering it changes which stored altar level applies to
    /// which stat.
    /// </summary>
    public static TGEnums.StatTypes[] AltarStatTypes = new TGEnums.StatTypes[]
    {
        TGEnums.StatTypes.HP, TGEnums.StatTypes.ATK, TGEnums.StatTypes.DEF, TGEnums.StatTypes.ACT, TGEnums.StatTypes.CRIT, TGEnums.StatTypes.DPEN,
    };

    /// <summary>
    /// Number of value1..valueN fields read from each building_action JSON object into
    /// HolyTownBuildingAction.Values.
    /// </summary>
    public const int ActionValueCount = 6;

    /// <summary>
    /// Side length of both occupancy grids. Coordinates outside 0..HolyTownGridSize-1 are rejected
    /// by IsCanConstruct and skipped by FillGridData.
    /// </summary>
    public static int HolyTownGridSize = 30;

    public const int MaxAltarStatCount = 6;

    /// <summary>
    /// Number of rows in mAddedStats, one per attribute type value. GetBonusStat and
    /// GetBonusAttrStat treat larger attribute values as having no bonus.
    /// </summary>
    public const int MaxMainTowerChangeCount = 5;

    #endregion

    #region Events

    /// <summary>
    /// Raised from Update after UpdateDatas, at most once per frame however many changes set
    /// NeedUpdateData in that frame.
    /// </summary>
    public static HTDataUpdated OnDataUpdated = null;

    #endregion

    #region Holy town building datas

    /// <summary>
    /// One job or setting attached to a building. For training, forge and temple buildings
    /// Values[0] holds the hero or item ID. Altars use all six values as stat levels. For the holy
    /// tower Values[0] is read as accumulated milliseconds.
    /// </summary>
    public class HolyTownBuildingAction
    {
        public long BuildingActionID = 0;

        public long BuildingID = 0;

        /// <summary>
        /// Sized by ActionValueCount; parsing code fills every slot from value1..value6, so the
        /// JSON must carry all of them.
        /// </summary>
        public long[] Values = new long[ActionValueCount];

        public DateTime ActionTime = DateTime.Now;
    }

    /// <summary>
    /// Client copy of one placed building. XPos and YPos are one-based grid coordinates, which is
    /// why every grid fill starts at XPos-1, YPos-1.
    /// </summary>
    public class HolyTownBuildingData
    {
        /// <summary>
        /// -1 marks a record not yet filled from server data.
        /// </summary>
        public long BuildingID = -1;
        public int Index = -1;
        public int XPos = -1;
        public int YPos = -1;
        /// <summary>
        /// Odd values swap the table's BuildScaleX and BuildScaleY when the footprint is filled or
        /// checked. For example, a 2x3 building with rotation 1 occupies 3 cells along x and 2
        /// along y.
        /// </summary>
        public int Rotation = 0;
        /// <summary>
        /// Own-town records keep 0 while Constructing: DecryptBuildingDatas forces it,
        /// OnRecvConstructing sets it, and completion sets it to 1. Population formulas use
        /// Level-1, so level 1 adds no level bonus.
        /// </summary>
        public int Level = 0;
        public ActionType Action = ActionType.None;
        public DateTime ActionTime = DateTime.Now;
        public List<HolyTownBuildingAction> RelActions = new List<HolyTownBuildingAction>();
        /// <summary>
        /// Resolved from the building table by Index in AddBuilding or DecryptFriendBuildingDatas.
        /// UpdateDatas, GetHollyTownEvent and the population sums dereference it without a null
        /// check.
        /// </summary>
        public TGHolytownbuildingsTable.HolyTownBuilding Table = null;
        
        public bool NowConstructing { get { return Action == TGHolyTownManager.ActionType.Constructing; } }
        public bool NowUpgrading { get { return Action == TGHolyTownManager.ActionType.Upgrading; } }
    }

    /// <summary>
    /// These counts are cached by UpdateDatas. After a change they stay stale until the next Update
    /// in which NeedUpdateData is set.
    /// </summary>
    public int TotalPopulation { get { return mTotalPopulation; } }
    public int WorkingPopulation { get { return mWorkingPopulation; } }


    public int RemainPopulation { get { return mRemainPopulation; } }

    public int TotalTrainingHero { get { return mTotalTrainingHero; } }

    public int CurrentTrainingHero { get { return mTrainingHero; } }
    public int TotalEnchantItem { get { return mTotalEnchantItem; } }
    public int CurrentEnchantItem { get { return mEnchantItem; } }

    public int FriendStorage { get { return mFriendStorage; } }
    
    /// <summary>
    /// Finds the column of InStatType in AltarStatTypes and reads the altar level stored for that
    /// attribute and column. It then uses that level as an index into the stat table's Values. For
    /// example, with attribute 1 and ATK (column 1), a stored level of 3 returns (int)Values[3]. A
    /// stat not in AltarStatTypes, or an attribute value of MaxMainTowerChangeCount or more, yields
    /// 0. A stored level of 0 reads Values[0].
    /// </summary>
    public int GetBonusStat(TGEnums.AttrTypes InAttrType, TGEnums.StatTypes InStatType)
    {
        if ((int)InAttrType >= mAddedStats.Length )
            return 0;

        int AttrIdx = -1;
        for ( int i = 0; i < AltarStatTypes.Length; ++i )
        {
            if ( AltarStatTypes[i] == InStatType )
            {
                AttrIdx = i;
                break;
            }
        }

        if ( AttrIdx == -1 )
            return 0;

        return (int)TGHolyTownStatsTable.Instance.GetHolyTownStat(AttrIdx).Values[mAddedStats[(int)InAttrType][AttrIdx]];
    }

    /// <summary>
    /// Returns the cached row itself, not a copy, so writes by the caller change the values
    /// GetBonusStat reads until UpdateDatas overwrites them. Out-of-range attributes get a fresh
    /// all-zero array.
    /// </summary>
    public int[] GetBonusAttrStat(TGEnums.AttrTypes InAttrType)
    {
        if ((int)InAttrType >= mAddedStats.Length)
            return new int[MaxAltarStatCount];

        return mAddedStats[(int)InAttrType];
    }

    /// <summary>
    /// Reads the leader of the current normal or raid party and the hero chosen at the temple. When
    /// both resolve to the same slot reference, including both being null, it returns 0. Otherwise
    /// it returns the temple hero's leader-skill effect for the attribute and stat, or 0 when there
    /// is no temple hero or no such skill.
    /// </summary>
    public float GetGodStat(TGEnums.AttrTypes InAttrType, TGEnums.StatTypes InStatType, bool isRaid)
    {
        float ret = 0;
        TGMasterInfos.PartyInfo CurParty = TGMasterInfos.Instance.GetCurrentPartyInfo(isRaid);
        TGHeroes.TGHeroSlot HeroData = TGHeroes.Instance.GetHero(CurParty.PartyMembers[CurParty.Leader]);
        TGHeroes.TGHeroSlot TempleCharacter = TGHeroes.Instance.GetHero(this.TempleCharID);

        if (HeroData == TempleCharacter)
            return 0;

        if (TempleCharacter != null)
        {
            TGLeaderskillsTable.LeaderSkill Skill = TGLeaderskillsTable.Instance.GetLeaderSkill(TempleCharacter.CharacterInfo.Table.Skills.LeaderSkill);
            if (Skill != null)
                return TGUtil.LeaderEffect(Skill, InAttrType, InStatType);
        }

        return ret;
    }

    /// <summary>
    /// Level of the building whose index is UltiLabIndex, or 0 when the town has none; set in
    /// UpdateDatas.
    /// </summary>
    public int UltiBonus { get { return mUltiBonus; } }


    /// <summary>
    /// The cached record is reused while its BuildingID still equals HolyTowerID. Otherwise the
    /// first building whose Index is HolyTowerIndex becomes the new cache, and the final
    /// TryGetValue re-reads it by ID. When the scan finds nothing, the lookup uses the old
    /// HolyTowerID (for example -1 after RemoveBuilding) and the property returns null.
    /// </summary>
    public HolyTownBuildingData HolyTower
    {
        get
        {
            if (HolyTowerData != null && HolyTowerData.BuildingID == this.HolyTowerID)
                return HolyTowerData;

            HolyTowerData = null;
            foreach (var data in this.BuildingDatas)
            {
                if (data.Value.Index == TGHolytownconstTable.Instance.MainConsts.HolyTowerIndex)
                {
                    this.HolyTowerID = data.Key;
                    this.HolyTowerData = data.Value;
                    break;
                }
            }
            this.BuildingDatas.TryGetValue(this.HolyTowerID, out this.HolyTowerData);
            return this.HolyTowerData;
        }
    }

    public long TempleCharID { get { return mTempleCharID; } }

    /// <summary>
    /// Returns the table index of the temple hero, or -1 when no hero is chosen or the chosen hero
    /// is not in TGHeroes.
    /// </summary>
    public int TempleCharIndex
    {
        get
        {
            if( mTempleCharID == -1 )
                return -1;

            TGHeroes.TGHeroSlot Slot = TGHeroes.Instance.GetHero(mTempleCharID);
            if ( Slot == null )
                return -1;

            return Slot.CharacterInfo.Table.Index;
        }
    }
    #endregion

    #region Holy town Props.

    /// <summary>
    /// Own buildings only. Filled through AddBuilding and emptied one by one through RemoveBuilding
    /// or all at once by Reset. Friend buildings live in FriendBuildingDatas.
    /// </summary>
    [System.NonSerialized, HideInInspector]
    public Dictionary<long, HolyTownBuildingData> BuildingDatas = new Dictionary<long, HolyTownBuildingData>();

    /// <summary>
    /// Own occupancy grid, indexed [x][y]; true means a building footprint or a locked area covers
    /// the cell. Rows are allocated in Awake.
    /// </summary>
    [System.NonSerialized, HideInInspector]
    private bool[][] Grids = new bool[HolyTownGridSize][];

    /// <summary>
    /// Set by ValidateGrid from the first own building with TownHallIndex. GetTownHallLevel indexes
    /// BuildingDatas with it, so it must name an existing record.
    /// </summary>
    [System.NonSerialized, HideInInspector]
    public long TownHallID = -1;

    // 용병 모집,신성전 작용.
    [System.NonSerialized, HideInInspector]
    public List<long> TrainingChars = new List<long>();

    // 전용무기 강화.
    [System.NonSerialized, HideInInspector]
    public List<long> ReinforceItems = new List<long>();

    // 성전사 선정.
    [System.NonSerialized, HideInInspector]
    public long ReverenceChars = -1;

    #endregion

    #region Member Code...

    /// <summary>
    /// The friend's masterexp, set by DecryptFriendBuildingDatas.
    /// </summary>
    [System.NonSerialized, HideInInspector]
    public int CurFriendExp = 0;

    /// <summary>
    /// Shared by every Req method that takes an HTPacketCallback. A second such request sent before
    /// the first response arrives replaces the callback the first response will call.
    /// </summary>
    private HTPacketCallback CurEventCallback;
    private HTRemoveBuildingCallback CurRemoveBuildingCallback;
    private HTGatherResourceCallback CurGatherResourceCallback;
    private HTHolyTowerActionCallback CurHolyTowerActionCallback;
    private HTTrainingEndCallback CurTrainingEndCallback;
    /// <summary>
    /// Single continuation set by SetResourceCallback and run by OnResourceCallback.
    /// </summary>
    private ContinueResourceItemCallback ResourceItemCallback;

    /// <summary>
    /// -1 means the own town is shown. Any other value makes IsFriendTown true, which redirects
    /// CurGrids, FillGridData and ValidateGrid to friend data.
    /// </summary>
    [System.NonSerialized, HideInInspector]
    public long CurFriendUID = -1;

    [System.NonSerialized, HideInInspector]
    public string CurFriendNick = string.Empty;

    /// <summary>
    /// Only the outer array is allocated here. ResetFriendTownInfo allocates the rows, so it must
    /// run before FillGridData writes here in friend mode.
    /// </summary>
    [System.NonSerialized, HideInInspector]
    public bool[][] FriendGrids = new bool[HolyTownGridSize][];

    [System.NonSerialized, HideInInspector]
    public Dictionary<long, HolyTownBuildingData> FriendBuildingDatas = new Dictionary<long, HolyTownBuildingData>();

    /// <summary>
    /// Character indices of the friend's heroes, read from the heroes JSON.
    /// </summary>
    [System.NonSerialized, HideInInspector]
    public List<int> FriendHeroes = new List<int>();

    /// <summary>
    /// Grid that FillGridData writes to: the friend grid while visiting, otherwise the own grid.
    /// </summary>
    public bool[][] CurGrids
    {
        get
        {
            if (IsFriendTown())
                return FriendGrids;
            else
                return Grids;
        }
    }

    /// <summary>
    /// Sums PopulateCount + (Level-1) * LevelBonus over friend buildings that are not under
    /// construction. For example, PopulateCount 10, LevelBonus 5 and Level 3 give 10 + 2*5 = 20.
    /// </summary>
    public int FriendTotalPopulation
    {
        get
        {
            int count = 0;
            foreach (var data in this.FriendBuildingDatas)
            {
                HolyTownBuildingData buildingData = data.Value;
                if (buildingData.NowConstructing)
                    continue;
                count += buildingData.Table.Populate.PopulateCount + (data.Value.Level - 1) * buildingData.Table.Populate.LevelBonus;
            }
            return count;
        }
    }

    /// <summary>
    /// Every friend building adds its NeedPopulateCount, whether it is under construction or
    /// finished.
    /// </summary>
    public int FriendWorkingPopulation
    {
        get
        {
            int count = 0;
            foreach (var data in this.FriendBuildingDatas)
            {
                HolyTownBuildingData buildingData = data.Value;
                if (buildingData.NowConstructing)
                    count += buildingData.Table.Populate.NeedPopulateCount;
                else
                    count += buildingData.Table.Populate.NeedPopulateCount;
            }
            return count;
        }
    }

    /// <summary>
    /// Registers the singleton and allocates the own grid rows and the altar stat rows. Later code
    /// indexes both without null checks.
    /// </summary>
    void Awake()
    {
        s_Instance.Target = this;
        for (int y = 0; y < HolyTownGridSize; ++y)
        {
            Grids[y] = new bool[HolyTownGridSize];
            for (int x = 0; x < HolyTownGridSize; ++x)
                Grids[y][x] = false;
        }

        // Five rows, one per attribute value, each with one zeroed column per altar stat.
        for (int i = 0; i < MaxMainTowerChangeCount; ++i)
        {
            mAddedStats[i] = new int[TGHolyTownManager.AltarStatTypes.Length];
        }
    }

    /// <summary>
    /// Parses a JSON array of own buildings and adds each through AddBuilding, which fills its
    /// footprint at once. BuildingDatas is not cleared first: an ID already present keeps its old
    /// record, though the new footprint is still filled. ValidateGrid then rebuilds the grid from
    /// locked areas and stored records, so the final occupancy depends on the records, not on the
    /// incremental fills.
    /// </summary>
    public void DecryptBuildingDatas(string InRecv)
    {
        JsonData BuildingJson = JsonMapper.ToObject(InRecv);
        for (int i = 0; i < BuildingJson.Count; ++i)
        {
            JsonData BuildingData = BuildingJson[i];
            var buildingData = new HolyTownBuildingData();
            buildingData.BuildingID = (long)BuildingData["building_id"];
            buildingData.Index = (int)BuildingData["buildingindex"];
            // Recording the ID here lets the HolyTower property find the tower by ID without a
            // scan.
            if (buildingData.Index == TGHolytownconstTable.Instance.MainConsts.HolyTowerIndex)
                this.HolyTowerID = buildingData.BuildingID;

            // The server packs x and y into one integer, which TGNavGridHelper unpacks to [x, y];
            // ComposePos packs them again for requests.
            int[] TouchPos = TGNavGridHelper.DecomposePos((int)BuildingData["position"]);
            buildingData.XPos = TouchPos[0];
            buildingData.YPos = TouchPos[1];
            buildingData.Rotation = (int)BuildingData["rotate"];
            buildingData.Action = (ActionType)((int)BuildingData["action"]);
            buildingData.ActionTime = DateTime.Parse((string)BuildingData["action_time"]);
            // Level becomes 0 both for buildings under construction and when the JSON has no level
            // field.
            buildingData.Level = BuildingData.HasValue("level") && !buildingData.NowConstructing ? (int)BuildingData["level"] : 0;

            AddBuilding(buildingData);
        }

        // 그리드 초기화
        ValidateGrid();
        // Derived totals are recomputed on the next Update, not here.
        NeedUpdateData = true;
    }

    /// <summary>
    /// 신전 선정,숙련 정석 데이터
    /// </summary>
    /// <param name="InRecv"></param>
    public void DecryptBuildingActions(string InRecv)
    {
        // Each action is attached to the own building named by building_id; actions for IDs not in
        // BuildingDatas are dropped. Nothing is cleared first, so parsing the same data twice
        // duplicates RelActions and list entries. Call this after DecryptBuildingDatas, because
        // the dispatch below reads buildingData.Table.
        JsonData BuildingActionJson = JsonMapper.ToObject(InRecv);

        for (int i = 0; i < BuildingActionJson.Count; ++i)
        {
            JsonData BuildingActionData = BuildingActionJson[i];
           
            HolyTownBuildingData buildingData = null;

            long BuildingID = (long)BuildingActionData["building_id"];
            if (this.BuildingDatas.TryGetValue(BuildingID, out buildingData))
            {
                HolyTownBuildingAction actionData = new HolyTownBuildingAction();

                actionData.BuildingActionID = (long)BuildingActionData["action_id"];
                actionData.BuildingID = (long)BuildingActionData["building_id"];

                // value1..value6 map to Values[0]..Values[5].
                for (int j = 0; j < ActionValueCount; ++j)
                    actionData.Values[j] = (long)BuildingActionData["value" + (j + 1).ToString()];

                actionData.ActionTime = DateTime.Parse((string)BuildingActionData["action_time"]);

                buildingData.RelActions.Add(actionData);

                // Values[0] is kept in a quick-lookup list by function: training adds a hero ID,
                // forge adds an item ID, reverence replaces the single temple hero.
                if (buildingData.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Training)
                {
                    TrainingChars.Add(actionData.Values[0]);
                }
                else if( buildingData.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Forge)
                {
                    ReinforceItems.Add(actionData.Values[0]);
                }
                else if (buildingData.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Reverence)
                {
                    // Only one temple hero is kept; when several reverence actions arrive, the
                    // last one parsed wins.
                    ReverenceChars = actionData.Values[0];
                }
            }
        }
    }

    /// <summary>
    /// 친구 건물 정보
    /// </summary>
    /// <param name="InFriendInfo"></param>
    /// <param name="InBuildings"></param>
    public void DecryptFriendBuildingDatas(string InFriendInfo, string InBuildings, string heroes)
    {
        // Clears any previous visit and allocates the friend grid rows before anything is written
        // to them.
        ResetFriendTownInfo();

        JsonData FriendUserInfo = JsonMapper.ToObject(InFriendInfo);

        // Setting a UID other than -1 switches to friend mode. This must happen before the
        // FillGridData calls below, which write through CurGrids.
        this.CurFriendUID = (long)FriendUserInfo["uid"];
        this.CurFriendNick = (string)FriendUserInfo["nick"];
        this.CurFriendExp = (int)FriendUserInfo["masterexp"];

        JsonData JHeroes = JsonMapper.ToObject(heroes);
        // i is reused by the building loop below.
        int i=0;
        for (; i < JHeroes.Count; ++i)
        {
            FriendHeroes.Add((int)JHeroes[i]["characterindex"]);
        }

        JsonData BuildingJson = JsonMapper.ToObject(InBuildings);
        for (i = 0; i < BuildingJson.Count; ++i)
        {
            JsonData BuildingData = BuildingJson[i];
            var buildingData = new HolyTownBuildingData();

            buildingData.BuildingID = (long)BuildingData["building_id"];
            buildingData.Index = (int)BuildingData["buildingindex"];

            int[] TouchPos = TGNavGridHelper.DecomposePos((int)BuildingData["position"]);
            buildingData.XPos = TouchPos[0];
            buildingData.YPos = TouchPos[1];
            buildingData.Rotation = (int)BuildingData["rotate"];
            // Unlike the own-town parser, Level is taken as sent even for buildings under
            // construction.
            buildingData.Level = BuildingData.HasValue("level") ? (int)BuildingData["level"] : 0;
            buildingData.Action = (ActionType)((int)BuildingData["action"]);
            buildingData.ActionTime = DateTime.Parse((string)BuildingData["action_time"]);
            buildingData.Table = TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(buildingData.Index);

            // Dictionary.Add throws on a repeated building_id, which stops parsing the remaining
            // buildings.
            FriendBuildingDatas.Add(buildingData.BuildingID, buildingData);

            TGHolytownbuildingsTable.HolyTownBuilding table = TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(buildingData.Index);
            // Odd rotation swaps the footprint's width and depth, as in AddBuilding.
            if (buildingData.Rotation % 2 == 1)
            {
                FillGridData(buildingData.XPos - 1, buildingData.YPos - 1, table.BuildInfo.BuildScaleY, table.BuildInfo.BuildScaleX, true);
            }
            else
            {
                FillGridData(buildingData.XPos - 1, buildingData.YPos - 1, table.BuildInfo.BuildScaleX, table.BuildInfo.BuildScaleY, true);
            }
        }

        // In friend mode ValidateGrid neither clears the grid nor lays the owner's buildings. It
        // only adds locked areas based on the friend's town hall level, on top of the footprints
        // filled above.
        ValidateGrid();

        // The construction button is shown only in the own town.
        if ( TGHolyTownUI.Instance )
            TGHolyTownUI.Instance.BtnConstruction.gameObject.SetActive( !Instance.IsFriendTown() );
    }

    /// <summary>
    /// This resets TownHallID and rebuilds the grid. Outside a friend's town every cell is cleared
    /// (a friend's grid is cleared when its data is parsed), areas locked by the town hall level
    /// are filled, and then the owner's building footprints are laid on top.
    /// </summary>
    public void ValidateGrid()
    {
        // The town hall is looked up in the own BuildingDatas in both modes; GetTownBuildingData
        // returns the first match.
        var townHallData = GetTownBuildingData(TGHolytownconstTable.Instance.MainConsts.TownHallIndex);
        this.TownHallID = townHallData.BuildingID;

        // The !IsFriendTown() test in the loop condition skips clearing entirely while visiting,
        // keeping the friend footprints already filled.
        for(int y = 0; y < HolyTownGridSize && !IsFriendTown(); ++y)
        {
            for(int x = 0; x < HolyTownGridSize; ++x)
            {
                Grids[y][x] = false;
            }
        }

        // Each area whose required Level is above the current town hall level is marked blocked.
        // StartPoint is one-based like building positions. For example, with town hall level 2, an
        // area with Level 3, StartPoint (21,1) and Size (10,30) fills x 20..29 and y 0..29.
        for (int i = 0; i < TGHolytownconstTable.Instance.MainConsts.AreaInfos.AreaInfos.Count; ++i)
        {
            if (IsFriendTown())
            {
                if (GetTownHallLevelFriend() < TGHolytownconstTable.Instance.MainConsts.AreaInfos.AreaInfos[i].Level)
                {
                    TGHolytownconstTable.Consts.sAreaInfos.sAreaInfo tableData = TGHolytownconstTable.Instance.MainConsts.AreaInfos.AreaInfos[i];
                    FillGridData((int)tableData.StartPoint.x - 1, (int)tableData.StartPoint.y - 1, (int)tableData.Size.x, (int)tableData.Size.y, true);
                }
            }
            else
            {
                if (GetTownHallLevel() < TGHolytownconstTable.Instance.MainConsts.AreaInfos.AreaInfos[i].Level)
                {
                    TGHolytownconstTable.Consts.sAreaInfos.sAreaInfo tableData = TGHolytownconstTable.Instance.MainConsts.AreaInfos.AreaInfos[i];
                    FillGridData((int)tableData.StartPoint.x - 1, (int)tableData.StartPoint.y - 1, (int)tableData.Size.x, (int)tableData.Size.y, true);
                }
            }
        }

        // Own footprints are laid last. Records whose table lookup fails are skipped and leave no
        // footprint.
        if (!IsFriendTown())
        {
            foreach (var data in this.BuildingDatas)
            {
                TGHolytownbuildingsTable.HolyTownBuilding table = TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(data.Value.Index);
                if (table == null)
                    continue;
                if (data.Value.Rotation % 2 == 1)
                {
                    FillGridData(data.Value.XPos - 1, data.Value.YPos - 1, table.BuildInfo.BuildScaleY, table.BuildInfo.BuildScaleX, true);
                }
                else
                {
                    FillGridData(data.Value.XPos - 1, data.Value.YPos - 1, table.BuildInfo.BuildScaleX, table.BuildInfo.BuildScaleY, true);
                }
            }
        }
    }

    /// <summary>
    /// Linear scan of own buildings by table index. Dictionary enumeration order is unspecified, so
    /// with duplicates any one of them may be returned; null when none match.
    /// </summary>
    public HolyTownBuildingData GetTownBuildingData(int index)
    {
        foreach(var data in BuildingDatas)
        {
            if(data.Value.Index == index)
            {
                return data.Value;
            }
        }
        return null;
    }

    #endregion

    #region Packet

    /// <summary>
    /// 홀리타운 건물 건설.
    /// </summary>
    /// <param name="BuildingIndex"></param>
    /// <param name="xPos"></param>
    /// <param name="yPos"></param>
    public void ReqConstructingBuilding(int BuildingIndex, int xPos, int yPos, int rotation, bool useStone, HTPacketCallback callback)
    {
        // Each Req method stores its callback, then sends a packet whose response is handled by
        // the paired OnRecv method.
        this.CurEventCallback = callback;
        // xPos and yPos are packed into one integer and rotation is sent as a byte.
        TGWWW.Instance.RequestHttp(new TGPacketConstructBuilding(BuildingIndex, TGNavGridHelper.ComposePos(xPos, yPos), (byte)rotation, useStone), OnRecvConstructing);
    }

    public void ReqCompleteConstructiongBuilding(HolyTownBuildingData data, bool useStone, HTPacketCallback callback)
    {
        this.CurEventCallback = callback;
        // Only the building ID is sent; the handler finds the record again by the building_id in
        // the response.
        TGWWW.Instance.RequestHttp(new TGPacketCompleteConstructBuilding(data.BuildingID, useStone), OnRecvCompleteConstructing);
    }

    /// <summary>
    /// 홀리타운 건물 이동.
    /// </summary>
    /// <param name="BuildingID"></param>
    /// <param name="xPos"></param>
    /// <param name="yPos"></param>
    /// <param name="rotation"></param>
    public void ReqTGPacketMoveBuilding(long BuildingID, int xPos, int yPos, int rotation, HTPacketCallback callback)
    {
        this.CurEventCallback = callback;
        // Rotation is reduced to 0..3 for non-negative input; for example, 5 becomes 1.
        rotation %= 4;
        TGWWW.Instance.RequestHttp(new TGPacketMoveBuilding(BuildingID, TGNavGridHelper.ComposePos(xPos, yPos), (byte)rotation), OnRecvMoveBuilding);
    }

    /// <summary>
    /// 홀리타운 건물 철거.
    /// </summary>
    /// <param name="BuildingID"></param>
    public void ReqPacketRemoveBuilding(long BuildingID, HTRemoveBuildingCallback callback)
    {
        this.CurRemoveBuildingCallback = callback;
        TGWWW.Instance.RequestHttp(new TGPacketRemoveBuilding(BuildingID), OnRecvRemoveBuilding, false);
    }

    /// <summary>
    /// 홀리타운 건물 업그레이드.
    /// </summary>
    /// <param name="InBuildingID"></param>
    public void ReqUpgradeBuilding(long InBuildingID, bool useStone, HTPacketCallback callback)
    {
        // The response only changes Action and ActionTime; Level rises in
        // OnRecvCompleteUpgradingBuilding.
        this.CurEventCallback = callback;
        TGWWW.Instance.RequestHttp(new TGPacketLevelupBuilding(InBuildingID, useStone), OnRecvUpgradeBuilding);
    }

    public void ReqCompleteUpgradingBuilding(long InBuildingID, bool useStone, HTPacketCallback callback)
    {
        this.CurEventCallback = callback;
        TGWWW.Instance.RequestHttp(new TGPacketCompleteLevelupBuilding(InBuildingID, useStone), OnRecvCompleteUpgradeBuilding);
    }

    /// <summary>
    /// 영웅 훈련 시작
    /// </summary>
    /// <param name="InBuildingID"></param>
    /// <param name="InHeroID"></param>
    public void ReqStartTraining(long InBuildingID, long InHeroID, HTPacketCallback callback)
    {
        this.CurEventCallback = callback;
        // On success the handler appends a new action and adds the hero to TrainingChars.
        TGWWW.Instance.RequestHttp(new TGPacketBeginTrainHero(InBuildingID, InHeroID), OnRecvStartTraining);
    }

    /// <summary>
    /// 영웅 훈련 종료
    /// </summary>
    /// <param name="InBuildingID"></param>
    /// <param name="InHeroID"></param>
    public void ReqEndTraining(long InBuildingID, long InHeroID, bool useStone, HTTrainingEndCallback callback)
    {
        // CurTrainingEndCallback is shared with ReqEndReinforceItem, so only the latest of those
        // two callbacks is kept.
        this.CurTrainingEndCallback = callback;
        TGWWW.Instance.RequestHttp(new TGPacketEndTrainHero(InBuildingID, InHeroID, useStone), OnRecvEndTraining);
    }

    /// <summary>
    /// 아이템 강화 시작
    /// </summary>
    /// <param name="InBuildingID"></param>
    /// <param name="InItemID"></param>
    public void ReqStartReinforceItem(long InBuildingID, long InItemID, HTPacketCallback callback)
    {
        this.CurEventCallback = callback;
        // On success the handler appends a new action and adds the item to ReinforceItems.
        TGWWW.Instance.RequestHttp(new TGPacketBeginReinforceItem(InBuildingID, InItemID), OnRecvStartReinforceItem);
    }

    /// <summary>
    /// 아이템 강화 종료
    /// </summary>
    /// <param name="InBuildingID"></param>
    /// <param name="InItemID"></param>
    public void ReqEndReinforceItem(long InBuildingID, long InItemID, bool useStone, HTTrainingEndCallback callback)
    {
        this.CurTrainingEndCallback = callback;
        TGWWW.Instance.RequestHttp(new TGPacketEndReinforceItem(InBuildingID, InItemID, useStone), OnRecvEndReinforceItem);
    }

    /// <summary>
    /// 스텟 변경
    /// </summary>
    /// <param name="InBuildingID"></param>
    /// <param name="InStat1"></param>
    /// <param name="InStat2"></param>
    /// <param name="InStat3"></param>
    /// <param name="InStat4"></param>
    /// <param name="InStat5"></param>
    public void ReqUpdateAltar(long InBuildingID, int InStat1, int InStat2, int InStat3, int InStat4, int InStat5, int InStat6, HTPacketCallback callback)
    {
        this.CurEventCallback = callback;
        // The six levels are sent in AltarStatTypes order; the handler copies value1..value6 back
        // into the altar's first action.
        TGWWW.Instance.RequestHttp(new TGPacketUpdateAltar(InBuildingID, InStat1, InStat2, InStat3, InStat4, InStat5, InStat6), OnRecvUpdateAltar);
    }

    /// <summary>
    /// 스텟 초기화
    /// </summary>
    /// <param name="InBuildingID"></param>
    public void ReqResetAltar(long InBuildingID, HTPacketCallback callback)
    {
        this.CurEventCallback = callback;
        // Shares OnRecvUpdateAltar, which overwrites the altar's values with whatever the server
        // returns.
        TGWWW.Instance.RequestHttp(new TGPacketResetAltar(InBuildingID), OnRecvUpdateAltar);
    }

    /// <summary>
    /// 영웅 선정
    /// </summary>
    /// <param name="InBuildingID"></param>
    public void ReqUpdateTemple(long InBuildingID, long heroid, HTPacketCallback callback)
    {
        this.CurEventCallback = callback;
        // The handler stores the server's action values, and UpdateDatas later reads Values[0] as
        // the temple hero ID.
        TGWWW.Instance.RequestHttp(new TGPacketUpdateTemple(InBuildingID, heroid), OnRecvUpdateTemple);
    }

    /// <summary>
    /// 재료 건물 채취
    /// </summary>
    /// <param name="InBuildingID"></param>
    public void ReqGatherResource(long InBuildingID, HTGatherResourceCallback callback)
    {
        this.CurGatherResourceCallback = callback;
        // The handler reports gains as an item-index-to-count map through
        // CurGatherResourceCallback.
        TGWWW.Instance.RequestHttp(new TGPacketGatherResource(InBuildingID), OnRecvGatherResource);
    }

    /// <summary>
    /// 용병단 영입
    /// </summary>
    /// <param name="InBuildingID"></param>
    /// <param name="callback"></param>
    public void ReqMercenaryCampGacha(long InBuildingID, HTPacketCallback callback)
    {
        this.CurEventCallback = callback;
        TGWWW.Instance.RequestHttp(new TGPacketMercenaryCampGacha(InBuildingID), OnRecvMercenaryCampGacha);
    }

    /// <summary>
    /// 신탁의 제단 action
    /// </summary>
    /// <param name="callback"></param>
    public void ReqHolyTowerAction(long InBuildingID, HTHolyTowerActionCallback callback)
    {
        this.CurHolyTowerActionCallback = callback;
        // The handler passes the raw response to the callback; ApplyTowerActionData applies the
        // rewards it contains.
        TGWWW.Instance.RequestHttp(new TGPacketHolytowerAction(InBuildingID), OnRecvHolyTowerAction);
    }

    /// <summary>
    /// Does nothing without a holy tower, or while the tower is being built or upgraded.
    /// OnRecvCompleteConstructing calls it when the tower's construction completes.
    /// </summary>
    public void ReqAccumHolyTowerTime()
    {
        if( HolyTower == null ||
            HolyTower.Action == ActionType.Upgrading ||
            HolyTower.Action == ActionType.Constructing )
            return;
        
        // The inline handler checks only transport success, not ret. It creates the tower's first
        // action if missing, otherwise overwrites it, with the server's values and time.
        TGWWW.Instance.RequestHttp(new TGPacketAccumHolytowerTime(HolyTower.BuildingID), delegate(bool success, JsonData Recv)
        {
            if (success)
            {
                JsonData actionJson = JsonMapper.ToObject((string)Recv["building_action"]);

                HolyTownBuildingAction data = null;
                if (HolyTower.RelActions.Count == 0)
                {
                    data = new HolyTownBuildingAction();
                    HolyTower.RelActions.Add(data);
                }
                else
                {
                    data = HolyTower.RelActions[0];
                }
                data.BuildingActionID = (long)actionJson["action_id"];
                data.BuildingID = (long)actionJson["building_id"];

                for (int j = 0; j < ActionValueCount; ++j)
                    data.Values[j] = (long)actionJson["value" + (j + 1).ToString()];

                data.ActionTime = DateTime.Parse((string)actionJson["action_time"]);
            }
        }, false);
    }

    /// <summary>
    /// One production cycle lasts 1/ProductionPerHour hours. Used time is either the time since the
    /// tower's ActionTime (no action record), or Values[0] read as milliseconds (one millisecond is
    /// 10,000 ticks) plus the time since the action's ActionTime. For example, at 0.5 per hour the
    /// cycle is 2 h; 30 min stored plus 45 min elapsed leaves 45 min. The result goes negative once
    /// the cycle is overdue, and is Int64.MaxValue ticks when there is no tower.
    /// </summary>
    public TimeSpan GetRemainHolyTowerTime()
    { 
        if (HolyTower == null)
            return new TimeSpan(System.Int64.MaxValue);

        long usedTime = 0;
        TimeSpan maxProductionInTicks = System.TimeSpan.FromHours((double)(1.0f / HolyTower.Table.Production.ProductionPerHour));
        DateTime holytowerActionTime = this.HolyTower.ActionTime;

        if (HolyTower.RelActions.Count == 0)
        {
            TimeSpan regainTime = TGUtil.CurTime() - holytowerActionTime;

            usedTime = regainTime.Ticks;
        }
        else
        {
            // When the tower's own ActionTime is later, the stored action start is moved forward
            // to it, so elapsed time is never counted from before the tower's last action.
            if (holytowerActionTime > HolyTower.RelActions[0].ActionTime)
                HolyTower.RelActions[0].ActionTime = holytowerActionTime;

            usedTime =  HolyTower.RelActions[0].Values[0] * 10000;
            usedTime +=  (TGUtil.CurTime() - HolyTower.RelActions[0].ActionTime).Ticks;
        }

        return new TimeSpan(maxProductionInTicks.Ticks - usedTime);
    }

    #endregion

    #region Methods

    /// <summary>
    /// 컨테이너와 그리드에 홀리타운 건물 데이터 추가.
    /// </summary>
    /// <param name="data"></param>
    private void AddBuilding(HolyTownBuildingData data)
    {
        // Table is resolved from the index before the record is stored, so code that reads Table
        // sees it set.
        data.Table = TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(data.Index);

        // An ID already present keeps its existing record, but the footprint below is filled from
        // the new data anyway.
        if (!BuildingDatas.ContainsKey(data.BuildingID))
            BuildingDatas.Add(data.BuildingID, data);

        TGHolytownbuildingsTable.HolyTownBuilding table = TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(data.Index);
        // A record whose index has no table entry is stored but occupies no cells.
        if (table != null)
        {
            if (data.Rotation % 2 == 1)
            {
                FillGridData(data.XPos - 1, data.YPos - 1, table.BuildInfo.BuildScaleY, table.BuildInfo.BuildScaleX, true);
            }
            else
            {
                FillGridData(data.XPos - 1, data.YPos - 1, table.BuildInfo.BuildScaleX, table.BuildInfo.BuildScaleY, true);
            }
        }
    }

    /// <summary>
    /// 홀리타운 건물 제거.
    /// </summary>
    /// <param name="holyTownBuildingData"></param>
    /// <param name="BuildingID"></param>
    private void RemoveBuilding(HolyTownBuildingData holyTownBuildingData, long BuildingID)
    {
        // The footprint is cleared from the record's current position and rotation, so this must
        // run before the record is removed or changed. Cleared cells become false even if a locked
        // area or another footprint also covers them, until ValidateGrid rebuilds the grid.
        TGHolytownbuildingsTable.HolyTownBuilding table = TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(holyTownBuildingData.Index);
        if (holyTownBuildingData.Rotation % 2 == 1)
        {
            FillGridData(holyTownBuildingData.XPos - 1, holyTownBuildingData.YPos - 1, table.BuildInfo.BuildScaleY, table.BuildInfo.BuildScaleX, false);
        }
        else
        {
            FillGridData(holyTownBuildingData.XPos - 1, holyTownBuildingData.YPos - 1, table.BuildInfo.BuildScaleX, table.BuildInfo.BuildScaleY, false);
        }

        // Removing the holy tower empties its cache, so the HolyTower property scans again on its
        // next read.
        if(holyTownBuildingData.Index == TGHolytownconstTable.Instance.MainConsts.HolyTowerIndex)
        {
            HolyTowerID = -1;
            HolyTowerData = null;
        }

        BuildingDatas.Remove(BuildingID);
    }

    /// <summary>
    /// 건물 지을수 있는지 체크.
    /// </summary>
    /// <param name="xPos"></param>
    /// <param name="yPos"></param>
    /// <param name="holytownBuildingTable"></param>
    /// <returns></returns>
    public bool IsCanConstruct(int XPos, int YPos, TGHolytownbuildingsTable.HolyTownBuilding holyTownBuildingTable, int rotate)
    {
        // Width and depth swap for odd rotations. The outer counter offsets XPos and the inner one
        // offsets YPos, so the checked cell is Grids[XPos+dx][YPos+dy], the same [x][y] layout
        // FillGridData writes. XPos and YPos here are zero-based cell indices, unlike stored
        // building positions. Only the own grid is checked. For example, a 2x3 building with
        // rotation 1 at (28,5) spans x 28..30, and x 30 is off the grid, so the result is false.
        int BuildScaleX = rotate % 2 != 1 ? holyTownBuildingTable.BuildInfo.BuildScaleX : holyTownBuildingTable.BuildInfo.BuildScaleY;
        int BuildScaleY = rotate % 2 != 1 ? holyTownBuildingTable.BuildInfo.BuildScaleY : holyTownBuildingTable.BuildInfo.BuildScaleX;
        for (int y = 0; y < BuildScaleX; ++y)
        {
            for (int x = 0; x < BuildScaleY; ++x)
            {
                int TempXPos = XPos + y;
                int TempYPos = YPos + x;

                if (TempXPos < 0 || TempXPos >= HolyTownGridSize)
                    return false;
                if (TempYPos < 0 || TempYPos >= HolyTownGridSize)
                    return false;

                if (Grids[TempXPos][TempYPos])
                    return false;
            }
        }

        return true;
    }

    #endregion

    #region My Datas

    /// <summary>
    /// Cached results of UpdateDatas, exposed through the read-only properties above.
    /// </summary>
    private int mTotalPopulation = 0;
    private int mWorkingPopulation = 0;
    private int mRemainPopulation = 0;
    private int mTotalTrainingHero = 0;
    private int mTrainingHero = 0;
    private int mTotalEnchantItem = 0;
    private int mEnchantItem = 0;
    private long mTempleCharID = -1;
    private int mFriendStorage = 0;
    /// <summary>
    /// Rows are indexed by attribute value and columns by AltarStatTypes position; each entry is an
    /// altar stat level.
    /// </summary>
    private int[][] mAddedStats = new int[MaxMainTowerChangeCount][];

    private int mUltiBonus = 0;

    /// <summary>
    /// Cache behind the HolyTower property, kept valid by comparing against HolyTowerID.
    /// </summary>
    private HolyTownBuildingData HolyTowerData = null;
    private long HolyTowerID = -1;

    /// <summary>
    /// Free cells as [x, y] pairs, rebuilt by InitCanCreatePos; getCanCreatePos and getCanNewPos
    /// read from it.
    /// </summary>
    private List<int[]> CanCreatePos = new List<int[]>();

    /// <summary>
    /// Dirty flag set by every data-changing path; Update clears it after recomputing.
    /// </summary>
    private bool NeedUpdateData = false;

    /// <summary>
    /// Coalesces any number of changes in a frame into one recompute and one OnDataUpdated call.
    /// </summary>
    private void Update()
    {
        if (NeedUpdateData)
        {
            UpdateDatas();
            if (OnDataUpdated != null)
                OnDataUpdated();
            NeedUpdateData = false;
        }
    }

    /// <summary>
    /// Recomputes every cached total from scratch over own buildings only, so values from a
    /// previous pass never carry over.
    /// </summary>
    private void UpdateDatas()
    {
        mTotalPopulation = 0;
        mWorkingPopulation = 0;
        mRemainPopulation = 0;
        mTotalTrainingHero = 0;
        mTrainingHero = 0;
        mTotalEnchantItem = 0;
        mEnchantItem = 0;
        mTempleCharID = -1;
        mFriendStorage = 0;
        for (int i = 0; i < mAddedStats.Length; ++i)
        {
            for (int j = 0; j < mAddedStats[i].Length; ++j)
            {
                mAddedStats[i][j] = 0;
            }
        }

        foreach (KeyValuePair<long, HolyTownBuildingData> iter in BuildingDatas)
        {
            HolyTownBuildingData data = iter.Value;
            // Buildings under construction count only toward working population. Finished ones
            // also add their housing and their function-specific totals.
            if (data.NowConstructing)
                mWorkingPopulation += data.Table.Populate.NeedPopulateCount;
            else
            {
                mWorkingPopulation += data.Table.Populate.NeedPopulateCount;
                // Housing grows by LevelBonus per level above 1. For example, PopulateCount 10,
                // LevelBonus 5 and Level 3 give 20.
                mTotalPopulation += data.Table.Populate.PopulateCount + (iter.Value.Level - 1) * data.Table.Populate.LevelBonus;
                if (iter.Value.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Attribute)
                {
                    // An altar contributes only when it has exactly one action; its six values
                    // become the stat levels for the altar's attribute. When two altars share an
                    // attribute, the one enumerated last wins.
                    if (iter.Value.RelActions.Count == 1)
                    {
                        for (int i = 0; i < mAddedStats[(int)iter.Value.Table.AltarAttr].Length; ++i)
                        {
                            mAddedStats[(int)iter.Value.Table.AltarAttr][i] = (int)iter.Value.RelActions[0].Values[i];
                        }
                    }
                }
                // As with altars, the temple hero is taken only from a building with exactly one
                // action.
                if (iter.Value.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Reverence)
                {
                    if (iter.Value.RelActions.Count == 1)
                        mTempleCharID = iter.Value.RelActions[0].Values[0];
                }
                // For example, Level 3 with IncreasePerLevel 5 adds 15 storage.
                if (iter.Value.Table.SupportSelsect == TGEnums.HolyTownSupportSelect.FriendStorage)
                {
                    mFriendStorage += iter.Value.Level * iter.Value.Table.IncreasePerLevel;
                }
                // Capacity adds the building's Level; occupancy counts the actions whose Values[0]
                // is a hero still present in TGHeroes.
                if (iter.Value.Index == Training)
                {
                    mTotalTrainingHero += iter.Value.Level;
                    for (int i = 0; i < iter.Value.RelActions.Count; ++i)
                    {
                        TGHeroes.TGHeroSlot hero = TGHeroes.Instance.GetHero(iter.Value.RelActions[i].Values[0]);
                        if (hero != null)
                            mTrainingHero += 1;
                    }
                }
                // Buildings with these three indices add their Level to enchant capacity; each
                // action whose Values[0] matches an equipment ItemID counts as occupied.
                if (iter.Value.Index == 304 ||
                    iter.Value.Index == 305 || 
                    iter.Value.Index == 306)
                {
                    mTotalEnchantItem += iter.Value.Level;
                    for (int i = 0; i < iter.Value.RelActions.Count; ++i)
                    {
                        TGEquipments.TGEquipmentData item = TGEquipments.Instance.ItemDatas.Find(obj => obj.ItemID == (int)iter.Value.RelActions[i].Values[0]);
                        if (item != null)
                            mEnchantItem += 1;
                    }
                }
            }
        }

        // Negative when buildings need more population than housing provides.
        mRemainPopulation = mTotalPopulation - mWorkingPopulation;

        // The first building with UltiLabIndex sets the bonus to its level.
        var ultiLabData = GetTownBuildingData(TGHolytownconstTable.Instance.MainConsts.UltiLabIndex);
        if (ultiLabData != null)
            this.mUltiBonus = ultiLabData.Level;
        else
            this.mUltiBonus = 0;
    }

    #endregion

    #region Mehtods

    /// <summary>
    /// 특정 건설물 총 갯수.
    /// </summary>
    /// <param name="BuildingIndex"></param>
    /// <returns></returns>
    public int GetConstructedCount(int BuildingIndex)
    {
        // Counts by the table's Index, not the record's Index, so every record needs a resolved
        // Table.
        int Count = 0;
        foreach (var data in BuildingDatas)
        {
            if (data.Value.Table.Index == BuildingIndex)
                ++Count;
        }
        return Count;
    }

    /// <summary>
    /// Counts buildings whose work is ready to collect or finish. Each building goes through only
    /// the first matching branch, in this order: construction or upgrade, the SpecialMine index,
    /// mining, the holy tower, training, forge, gacha, then any other building with an action. A
    /// building under construction is therefore timed only by build time, even if it is a tower or
    /// a mine.
    /// </summary>
    public int GetHollyTownEvent()
    {
        int event_count = 0;
        foreach(HolyTownBuildingData data in Instance.BuildingDatas.Values)
        {
            if(data.NowConstructing || data.NowUpgrading)
            {
                //건설이나, 업그래이드 중이면,
                //시간체크.
                TimeSpan passedTime = TGUtil.CurTime() - data.ActionTime;
                // Build time grows with the target level. For example, BuildTime 60 gives 60 s for
                // a new building at Level 0 and 180 s for upgrading a level-2 building.
                TimeSpan goalTime = System.TimeSpan.FromSeconds(data.Table.BuildInfo.BuildTime * (data.Level + 1));
                if (passedTime >= goalTime)
                    event_count++;
            }
            else if (data.Table.Index == SpecialMine )
            {
                // The rate per hour is ProductionPerHour + LevelBonus*(Level-1). For example, 2 +
                // 1*(3-1) = 4 per hour gives a 15-minute cycle.
                TimeSpan goalTime = System.TimeSpan.FromHours((double)(1.0f / (data.Table.Production.ProductionPerHour + data.Table.Production.LevelBonus * (data.Level - 1))));
                TimeSpan PassedTime = TGUtil.CurTime() - data.ActionTime;

                if( PassedTime >= goalTime)
                    event_count++;
            }
            else if (data.Action == ActionType.Mining)
            {
                //채취중인 건물이면,
                //시간체크.
                bool bMax = TGHolyTownBuilding.GetResourcesProductionCheckMAX(data);
                // Ready as soon as the helper reports the building has produced its maximum.
                if (bMax)
                    event_count++;
            }
            else if (data == HolyTower)
            {
                TimeSpan maxProductionInTicks = System.TimeSpan.FromHours((double)(1.0f / data.Table.Production.ProductionPerHour));
                TimeSpan remainedTime = GetRemainHolyTowerTime();

                // Fraction of the cycle used, derived from the remaining time. For example, a 2 h
                // cycle with -30 min remaining gives 2.5/2 = 1.25, which counts as ready.
                float val = (float)(maxProductionInTicks.Ticks - remainedTime.Ticks) / (float)maxProductionInTicks.Ticks;
                if (val > 1.0f )
                {
                    event_count++;
                }
            }
            else if (data.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Training)
            {
                if (data.RelActions != null)
                {
                    // Only the earliest-started action with a positive hero ID is timed; ties keep
                    // the first action seen.
                    DateTime minDateTime = DateTime.MaxValue;
                    long charid = 0;

                    for (int i = 0; i < data.RelActions.Count; i++)
                    {
                        if (data.RelActions[i].Values[0] <= 0)
                            continue;
                        if (minDateTime > data.RelActions[i].ActionTime)
                        {
                            minDateTime = data.RelActions[i].ActionTime;
                            charid = data.RelActions[i].Values[0];
                        }
                    }

                    TimeSpan passed = TGUtil.CurTime() - minDateTime;

                    TGHeroes.TGHeroSlot hero = TGHeroes.Instance.GetHero(charid);
                    // The building is skipped when the timed hero is no longer in TGHeroes.
                    if (hero == null)
                        continue;

                    // The required minutes come from Training.Times indexed by rarity-1, so rarity
                    // 1 reads the first entry.
                    TimeSpan need = System.TimeSpan.FromMinutes((double)TGHolytownconstTable.Instance.MainConsts.Training.Times[hero.CharacterInfo.Table.Rarity - 1]);
                    if (passed >= need)
                        event_count++;
                }
            }
            else if (data.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Forge)
            {
                if (data.RelActions != null)
                {
                    // Same selection as training: earliest-started action with a positive item ID,
                    // timed against Reinforce.Times by the item's rarity.
                    DateTime minDateTime = DateTime.MaxValue;
                    long itemid = 0;

                    for (int i = 0; i < data.RelActions.Count; i++)
                    {
                        if (data.RelActions[i].Values[0] <= 0)
                            continue;
                        if (minDateTime > data.RelActions[i].ActionTime)
                        {
                            minDateTime = data.RelActions[i].ActionTime;
                            itemid = data.RelActions[i].Values[0];
                        }
                    }

                    TimeSpan passed = TGUtil.CurTime() - minDateTime;

                    TGEquipments.TGEquipmentData item = TGEquipments.Instance.GetItem(itemid);
                    if (item == null)
                        continue;

                    TimeSpan need = System.TimeSpan.FromMinutes((double)TGHolytownconstTable.Instance.MainConsts.Reinforce.Times[item.ItemTable.Rarity - 1]);
                    if (passed >= need)
                        event_count++;
                }
            }
            else if (data.Table.FunctionSelect == TGEnums.HolyTownFunctionSelect.Gacha)
            {
                // 용병 모집
                TimeSpan goalTime = System.TimeSpan.FromHours((double)(1.0f / (data.Table.Production.ProductionPerHour + data.Table.Production.LevelBonus * (data.Level - 1))));
                // Same cycle formula as the special mine, measured from the building's ActionTime.
                TimeSpan PassedTime = TGUtil.CurTime() - data.ActionTime;

                if (PassedTime >= goalTime)
                    event_count++;
            }
            else
            {
                //액션이 있는 건물이면 
                //경과시간 체크
                if (data.Action == ActionType.None)
                    continue;
                TimeSpan passed = TGUtil.CurTime() - data.ActionTime;
                if (passed > System.TimeSpan.Zero)
                    event_count++;
            }
        }

        return event_count;
    }

    /// <summary>
    /// Returns 0 while visiting a friend. Otherwise TownHallID must be a key in BuildingDatas; the
    /// indexer throws KeyNotFoundException if it is not.
    /// </summary>
    public int GetTownHallLevel()
    {
        if (Instance.IsFriendTown())
            return 0;
        return BuildingDatas[TownHallID].Level;
    }

    /// <summary>
    /// Level of the first friend building with TownHallIndex, or 0 when the friend has none.
    /// </summary>
    public int GetTownHallLevelFriend()
    {
        foreach (var data in this.FriendBuildingDatas)
        {
            if (data.Value.Index == TGHolytownconstTable.Instance.MainConsts.TownHallIndex)
                return data.Value.Level;
        }
        return 0;
    }

    public int CanPosCount()
    {
        return CanCreatePos.Count;
    }

    /// <summary>
    /// Rebuilds the free-cell list from the active grid, x-major. Call it after grid changes, since
    /// the list is not updated automatically.
    /// </summary>
    public void InitCanCreatePos()
    {
        CanCreatePos.Clear();
        for (int x = 0; x < HolyTownGridSize; ++x)
        {
            for (int y = 0; y < HolyTownGridSize; ++y)
            {
                if (IsFriendTown())
                {
                    if (!FriendGrids[x][y])
                        CanCreatePos.Add(new int[] { x, y });
                }
                else
                {
                    if (!Grids[x][y])
                        CanCreatePos.Add(new int[] { x, y });
                }
            }
        }
    }

    public void GetStat(TGHeroes.TGHeroSlot herodata, TGEnums.StatTypes Type, ref int Stat)
    {
    }

    /// <summary>
    /// Picks a uniformly random free cell, or [0, 0] when none were recorded.
    /// </summary>
    public int[] getCanCreatePos()
    {
        if (CanCreatePos.Count > 0)
            return CanCreatePos[UnityEngine.Random.Range(0, CanCreatePos.Count)];

        return new int[2];
    }

    /// <summary>
    /// Scans free cells for one close to curLocation in world space. The scan stops early as soon
    /// as a new nearest cell is closer than a random whole-number threshold of 0 to 9. For example,
    /// with threshold 4, the first improvement at distance 3 is returned at once. Every distance
    /// raycasts twice.
    /// </summary>
    public int[] getCanNewPos(int[] curLocation)
    {
        if (CanCreatePos.Count == 0)
            return getCanCreatePos();

        int[] nearestPos = CanCreatePos[0];
        float minDistance = Vector3.Distance(GetGridPos(curLocation), GetGridPos(nearestPos));
        int acceptDistance = UnityEngine.Random.Range(0, 10);
        for (int i = 1; i < CanCreatePos.Count; ++i)
        {
            float distance = Vector3.Distance(GetGridPos(curLocation), GetGridPos(CanCreatePos[i]));
            if (minDistance > distance)
            {
                minDistance = distance;
                nearestPos = CanCreatePos[i];
                if (minDistance < acceptDistance)
                    break;
            }
        }
        return nearestPos;
    }

    /// <summary>
    /// Casts a ray straight down from height 1000 above (x*TownGridSize, y*TownGridSize), up to
    /// 6000 units, against geometry colliders. It returns the hit point, or the ray start at height
    /// 1000 on a miss, and overwrites the shared TGGlobal.HitInfo.
    /// </summary>
    public Vector3 GetGridPos(int[] pos)
    {
        int x = pos[0];
        int y = pos[1];
        Vector3 rayStart = new Vector3(x * TGGlobal.TownGridSize, 1000f, y * TGGlobal.TownGridSize);
        int layerMask = TGGlobal.GeometryColliderLayerMask;
        if (Physics.Raycast(rayStart, Vector3.down, out TGGlobal.HitInfo, 6000f, layerMask))
            return TGGlobal.HitInfo.point;

        return rayStart;
    }

    /// <summary>
    /// Sets or clears a rectangle on the active grid, clipping cells outside the grid instead of
    /// rejecting the fill. For example, xPos 28 with SizeX 3 writes x 28 and 29 and skips 30.
    /// </summary>
    public void FillGridData(int xPos, int yPos, int SizeX, int SizeY, bool isFill)
    {
        bool[][] grids = CurGrids;
        for (int x = 0; x < SizeX; ++x)
        {
            for (int y = 0; y < SizeY; ++y)
            {
                int TempXPos = xPos + x;
                int TempYPos = yPos + y;

                if (TempXPos < 0 || TempXPos >= HolyTownGridSize)
                    continue;
                if (TempYPos < 0 || TempYPos >= HolyTownGridSize)
                    continue;

                grids[TempXPos][TempYPos] = isFill;
            }
        }
    }

    /// <summary>
    /// A transport failure and a ret of false both report (false, null) to the callback.
    /// </summary>
    private void OnRecvConstructing(bool Success, JsonData Recv)
    {
        if (Success)
        {
            if ((bool)Recv["ret"])
            {
                // Currency and item updates are applied before the building is added, so the
                // callback sees them already applied.
                if (Recv.HasValue("userinfo"))
                    TGMasterInfos.Instance.UpdateUserGoods(JsonMapper.ToObject((string)Recv["userinfo"]));

                if (Recv.HasValue("deleted_items"))
                    TGBagage.Instance.RemoveItems((string)Recv["deleted_items"]);

                if (Recv.HasValue("updated_items"))
                    TGBagage.Instance.UpdateItems((string)Recv["updated_items"]);

                if (Recv.HasValue("gold"))
                    TGMasterInfos.Instance.MasterGold = (int)Recv["gold"];

                // The building arrives as a JSON string nested inside the response and is parsed
                // separately.
                JsonData BuildingData = JsonMapper.ToObject((string)Recv["building"]);

                HolyTownBuildingData CreateBuilding = new HolyTownBuildingData();
                CreateBuilding.BuildingID = (long)BuildingData["building_id"];
                CreateBuilding.Index = (int)BuildingData["buildingindex"];

                int[] TouchPos = TGNavGridHelper.DecomposePos((int)BuildingData["position"]);
                CreateBuilding.XPos = TouchPos[0];
                CreateBuilding.YPos = TouchPos[1];
                CreateBuilding.Rotation = (int)BuildingData["rotate"];
                CreateBuilding.Level = 0;
                CreateBuilding.Action = (ActionType)((int)BuildingData["action"]);
                CreateBuilding.ActionTime = DateTime.Parse((string)BuildingData["action_time"]);

                // Adds the record and fills its footprint at once; no ValidateGrid is run.
                AddBuilding(CreateBuilding);

                NeedUpdateData = true;

                if (this.CurEventCallback != null)
                    this.CurEventCallback(true, CreateBuilding);
            }
            else
            {
                if (this.CurEventCallback != null)
                    this.CurEventCallback(false, null);
            }
        }
        else
        {
            if (this.CurEventCallback != null)
                this.CurEventCallback(false, null);
        }
    }

    /// <summary>
    /// The callback gets the updated record, or null when the building ID is unknown. This handler
    /// requires userinfo in the response, unlike OnRecvConstructing.
    /// </summary>
    private void OnRecvCompleteConstructing(bool Success, JsonData Recv)
    {
        if (Success)
        {
            if ((bool)Recv["ret"] )
            {
                JsonData BuildingData = JsonMapper.ToObject((string)Recv["building"]);

                TGMasterInfos.Instance.UpdateUserGoods(JsonMapper.ToObject((string)Recv["userinfo"]));

                // 건설 중인 데이터 정보를 바꿔준다.
                HolyTownBuildingData UpdateData = null;
                long updateBuildingId = (long)BuildingData["building_id"];
                if (BuildingDatas.TryGetValue(updateBuildingId, out UpdateData))
                {
                    UpdateData.BuildingID = (long)BuildingData["building_id"];
                    UpdateData.Index = (int)BuildingData["buildingindex"];

                    int[] TouchPos = TGNavGridHelper.DecomposePos((int)BuildingData["position"]);
                    UpdateData.XPos = TouchPos[0];
                    UpdateData.YPos = TouchPos[1];
                    UpdateData.Rotation = (int)BuildingData["rotate"];
                    // Completing construction always yields level 1, whatever level the JSON
                    // carries.
                    UpdateData.Level = 1;
                    UpdateData.Action = (ActionType)((int)BuildingData["action"]);
                    UpdateData.ActionTime = DateTime.Parse((string)BuildingData["action_time"]);

                    NeedUpdateData = true;

                    // A finished holy tower immediately asks the server for its accumulated
                    // production time.
                    if (UpdateData.Index == TGHolytownconstTable.Instance.MainConsts.HolyTowerIndex)
                        TGHolyTownManager.Instance.ReqAccumHolyTowerTime();
                }

                if (this.CurEventCallback != null)
                    this.CurEventCallback(true, UpdateData);

                // Inventory limits are applied after the callback has already run.
                if (Recv.HasValue("user_digest_info"))
                {
                    JsonData UserExceedInfo = JsonMapper.ToObject((string)Recv["user_digest_info"]);
                    TGMasterInfos.Instance.SetTotalExceed((int)UserExceedInfo["hero_limit"], (int)UserExceedInfo["equip_limit"], (int)UserExceedInfo["mat_limit"]);
                }
            }
        }
        else
        {
            if (this.CurEventCallback != null)
                this.CurEventCallback(false, null);
        }
    }

    /// <summary>
    /// Updates position and rotation only. The grid keeps the old footprint until ValidateGrid
    /// rebuilds it from the stored records.
    /// </summary>
    private void OnRecvMoveBuilding(bool Success, JsonData Recv)
    {
        if (Success)
        {
            if ((bool)Recv["ret"])
            {
                JsonData BuildingData = JsonMapper.ToObject((string)Recv["building"]);

                HolyTownBuildingData UpdateData = null;
                long updateBuildingId = (long)BuildingData["building_id"];
                if(BuildingDatas.TryGetValue(updateBuildingId, out UpdateData))
                {
                    UpdateData.Rotation = (int)BuildingData["rotate"];
                    int[] TouchPos = TGNavGridHelper.DecomposePos((int)BuildingData["position"]);
                    UpdateData.XPos = TouchPos[0];
                    UpdateData.YPos = TouchPos[1];
                }

                if (this.CurEventCallback != null)
                    this.CurEventCallback(true, UpdateData);
            }
        }
    }

    /// <summary>
    /// The callback runs before RemoveBuilding, so it still sees the record in BuildingDatas. When
    /// isremoved is true, the footprint is then cleared and the record dropped.
    /// </summary>
    private void OnRecvRemoveBuilding(bool Success, JsonData Recv)
    {
        if(Success)
        {
            if((bool)Recv["ret"])
            {
                JsonData BuildingData = JsonMapper.ToObject((string)Recv["building"]);

                HolyTownBuildingData UpdateData = null;
                long updateBuildingId = (long)BuildingData["building_id"];
                if (BuildingDatas.TryGetValue(updateBuildingId, out UpdateData))
                {
                    UpdateData.Action = (ActionType)((int)BuildingData["action"]);
                }

                if (Recv.HasValue("items"))
                {
                    // Received items are added to the bag, then a coroutine started on this
                    // component shows them.
                    Dictionary<int, int> getItems = TGBagage.Instance.AddItems((string)Recv["items"]);
                    StartCoroutine(TGWndOpenHelper.Instance.ShowGetItems(getItems));
                }

                if (Recv.HasValue("userinfo"))
                {
                    TGMasterInfos.Instance.UpdateUserGoods(JsonMapper.ToObject((string)Recv["userinfo"]));
                }
                if (Recv.HasValue("user_digest_info"))
                {
                    JsonData UserExceedInfo = JsonMapper.ToObject((string)Recv["user_digest_info"]);
                    TGMasterInfos.Instance.SetTotalExceed((int)UserExceedInfo["hero_limit"], (int)UserExceedInfo["equip_limit"], (int)UserExceedInfo["mat_limit"]);
                }

                if (CurRemoveBuildingCallback != null)
                    CurRemoveBuildingCallback((bool)Recv["ret"], UpdateData, (bool)Recv["isremoved"]);

                NeedUpdateData = true;

                if ((bool)Recv["isremoved"])
                    RemoveBuilding(UpdateData, updateBuildingId);
            }
        }
    }

    /// <summary>
    /// Marks the building as upgrading with a new ActionTime; Level stays until
    /// OnRecvCompleteUpgradeBuilding.
    /// </summary>
    private void OnRecvUpgradeBuilding(bool Success, JsonData Recv)
    {
        if(Success)
        {
            if ((bool)Recv["ret"])
            {
                if (Recv.HasValue("deleted_items"))
                    TGBagage.Instance.RemoveItems((string)Recv["deleted_items"]);

                if (Recv.HasValue("updated_items"))
                    TGBagage.Instance.UpdateItems((string)Recv["updated_items"]);

                if (Recv.HasValue("userinfo"))
                    TGMasterInfos.Instance.UpdateUserGoods(JsonMapper.ToObject((string)Recv["userinfo"]));

                JsonData BuildingData = JsonMapper.ToObject((string)Recv["building"]);

                HolyTownBuildingData UpdateData = null;
                long updateBuildingID = (long)BuildingData["building_id"];
                if (BuildingDatas.TryGetValue(updateBuildingID, out UpdateData))
                {
                    UpdateData.Action = (ActionType)((int)BuildingData["action"]);
                    UpdateData.ActionTime = DateTime.Parse((string)BuildingData["action_time"]);
                    NeedUpdateData = true;
                }

                if (CurEventCallback != null)
                    CurEventCallback(true, UpdateData);
            }
        }
    }

    /// <summary>
    /// Level is taken from the server here.
    /// </summary>
    private void OnRecvCompleteUpgradeBuilding(bool Success, JsonData Recv)
    {
        if (Success)
        {
            if ((bool)Recv["ret"])
            {
                JsonData BuildingData = JsonMapper.ToObject((string)Recv["building"]);

                TGMasterInfos.Instance.UpdateUserGoods(JsonMapper.ToObject((string)Recv["userinfo"]));

                HolyTownBuildingData UpdateData = null;
                long updateBuildingID = (long)BuildingData["building_id"];
                if (BuildingDatas.TryGetValue(updateBuildingID, out UpdateData))
                {
                    UpdateData.Action = (ActionType)((int)BuildingData["action"]);
                    UpdateData.ActionTime = DateTime.Parse((string)BuildingData["action_time"]);
                    UpdateData.Level = (int)BuildingData["level"];
                    NeedUpdateData = true;
                }

                if (Recv.HasValue("user_digest_info"))
                {
                    JsonData UserExceedInfo = JsonMapper.ToObject((string)Recv["user_digest_info"]);
                    TGMasterInfos.Instance.SetTotalExceed((int)UserExceedInfo["hero_limit"], (int)UserExceedInfo["equip_limit"], (int)UserExceedInfo["mat_limit"]);
                }

                if (CurEventCallback != null)
                    CurEventCallback(true, UpdateData);
            }
        }
    }

    /// <summary>
    /// Reads updated_items and deleted_items without HasValue checks. The new action's
    /// BuildingActionID stays 0 because the response's action_id is not read.
    /// </summary>
    private void OnRecvStartTraining(bool Success, JsonData Recv)
    {
        if(Success)
        {
            if((bool)Recv["ret"])
            {
                JsonData ActionJson = JsonMapper.ToObject((string)Recv["building_action"]);

                TGBagage.Instance.UpdateItems((string)Recv["updated_items"]);
                TGBagage.Instance.RemoveItems((string)Recv["deleted_items"]);

                HolyTownBuildingData buildingData = null;
                long updateBuildingID = (long)ActionJson["building_id"];
                if (BuildingDatas.TryGetValue(updateBuildingID, out buildingData))
                {
                    HolyTownBuildingAction actionData = new HolyTownBuildingAction();

                    actionData.BuildingID = (long)ActionJson["building_id"];
                    for (int j = 0; j < ActionValueCount; ++j)
                        actionData.Values[j] = (long)ActionJson["value" + (j + 1).ToString()];
                    actionData.ActionTime = DateTime.Parse((string)ActionJson["action_time"]);

                    buildingData.RelActions.Add(actionData);

                    NeedUpdateData = true;

                    TrainingChars.Add(actionData.Values[0]);
                }

                if (CurEventCallback != null)
                    CurEventCallback(true, buildingData);
            }            
        }
    }

    /// <summary>
    /// Gained experience is the new exp minus the cached hero's exp, read before UpdateHero
    /// replaces it; for example, 200 - 120 = 80. The first action whose Values[0] equals value1 is
    /// removed, and List.Remove drops the first matching ID from TrainingChars.
    /// </summary>
    private void OnRecvEndTraining(bool Success, JsonData Recv)
    {
        if(Success)
        {
            if ((bool)Recv["ret"])
            {
                JsonData ActionJson = JsonMapper.ToObject((string)Recv["remove_action"]);
                JsonData HeroJson = JsonMapper.ToObject((string)Recv["hero"]);

                TGMasterInfos.Instance.UpdateUserGoods(JsonMapper.ToObject((string)Recv["userinfo"]));

                long HeroID = (long)HeroJson["hero_id"];
                int gainexp = (int)HeroJson["exp"] - TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Exp;
                TGHeroes.Instance.UpdateHero((string)Recv["hero"]);

                HolyTownBuildingData updateData = null;
                long updateBuildingID = (long)ActionJson["building_id"];
                if (BuildingDatas.TryGetValue(updateBuildingID, out updateData))
                {
                    for (int i = 0; i < updateData.RelActions.Count; i++)
                    {
                        if (updateData.RelActions[i].Values[0] == (long)ActionJson["value1"])
                        {
                            updateData.RelActions.Remove(updateData.RelActions[i]);
                            break;
                        }
                    }

                    TrainingChars.Remove((long)ActionJson["value1"]);
                }
                
                NeedUpdateData = true;

                if(CurTrainingEndCallback != null)
                    CurTrainingEndCallback((bool)Recv["ret"], updateData, HeroID, gainexp);
            }
        }
    }

    /// <summary>
    /// The bag is updated from the response before ret is checked, so item changes apply even when
    /// ret is false.
    /// </summary>
    private void OnRecvStartReinforceItem(bool Success, JsonData Recv)
    {
        if(Success)
        {
            TGBagage.Instance.RemoveItems((string)Recv["deleted_items"]);
            TGBagage.Instance.UpdateItems((string)Recv["updated_items"]);

            if ((bool)Recv["ret"])
            {
                JsonData ActionJson = JsonMapper.ToObject((string)Recv["building_action"]);

                HolyTownBuildingData buildingData = null;
                long updateBuildingID = (long)ActionJson["building_id"];
                if (BuildingDatas.TryGetValue(updateBuildingID, out buildingData))
                {
                    HolyTownBuildingAction actionData = new HolyTownBuildingAction();

                    actionData.BuildingID = updateBuildingID;
                    for (int j = 0; j < ActionValueCount; ++j)
                        actionData.Values[j] = (long)ActionJson["value" + (j + 1).ToString()];
                    actionData.ActionTime = DateTime.Parse((string)ActionJson["action_time"]);

                    buildingData.RelActions.Add(actionData);

                    NeedUpdateData = true;

                    ReinforceItems.Add(actionData.Values[0]);
                }

                if (CurEventCallback != null)
                    CurEventCallback((bool)Recv["ret"], buildingData);
            }
        }
    }

    /// <summary>
    /// Same pattern as ending training, but for an item: the gain is computed against the cached
    /// item before UpdateItem, and ItemID is passed in the hero ID slot of the callback.
    /// </summary>
    private void OnRecvEndReinforceItem(bool Success, JsonData Recv)
    {
        if (Success)
        {
            if ((bool)Recv["ret"])
            {
                JsonData ActionJson = JsonMapper.ToObject((string)Recv["remove_action"]);
                JsonData EquipItemJson = JsonMapper.ToObject((string)Recv["equip_item"]);

                TGMasterInfos.Instance.UpdateUserGoods(JsonMapper.ToObject((string)Recv["userinfo"]));

                long ItemID = (long)EquipItemJson["item_id"];
                int gainexp = (int)EquipItemJson["exp"] - TGEquipments.Instance.GetItem(ItemID).Exp;

                TGEquipments.Instance.UpdateItem((string)Recv["equip_item"]);

                HolyTownBuildingData updateData = null;
                long updateBuildingID = (long)ActionJson["building_id"];
                if (BuildingDatas.TryGetValue(updateBuildingID, out updateData))
                {
                    for (int i = 0; i < updateData.RelActions.Count; i++)
                    {
                        if (updateData.RelActions[i].Values[0] == (long)ActionJson["value1"])
                        {
                            updateData.RelActions.Remove(updateData.RelActions[i]);
                            break;
                        }
                    }

                    ReinforceItems.Remove((long)ActionJson["value1"]);
                }

                NeedUpdateData = true;

                if (CurTrainingEndCallback != null)
                    CurTrainingEndCallback((bool)Recv["ret"], updateData, ItemID, gainexp);
            }
        }
    }

    /// <summary>
    /// Reuses the altar's first action, creating it when absent; action_id is read only on
    /// creation. All six values are overwritten, which is how a reset takes effect.
    /// </summary>
    private void OnRecvUpdateAltar(bool Success, JsonData Recv)
    {
        if(Success)
        {
            if((bool)Recv["ret"])
            {
                JsonData ActionJson = JsonMapper.ToObject((string)Recv["building_action"]);
                long updateBuildingID = (long)ActionJson["building_id"];
                HolyTownBuildingData altarData = null;
                if (BuildingDatas.TryGetValue(updateBuildingID, out altarData))
                {
                    HolyTownBuildingAction actionData = null;
                    if(altarData.RelActions.Count == 0)
                    {
                        actionData = new HolyTownBuildingAction();
                        actionData.BuildingID = updateBuildingID;
                        actionData.BuildingActionID = (long)ActionJson["action_id"];
                        altarData.RelActions.Add(actionData);
                    }
                    else
                    {
                        actionData = altarData.RelActions[0];
                    }

                    for (int i = 0; i < actionData.Values.Length; ++i)
                        actionData.Values[i] = (long)ActionJson["value" + (i + 1).ToString()];
                }

                if (Recv.HasValue("userinfo"))
                {
                    TGMasterInfos.Instance.UpdateUserGoods(JsonMapper.ToObject((string)Recv["userinfo"]));
                }
                
                if (CurEventCallback != null)
                    CurEventCallback(true, altarData);

                NeedUpdateData = true;
            }
        }
    }

    /// <summary>
    /// Same first-action reuse as the altar; UpdateDatas later reads Values[0] as the temple hero.
    /// </summary>
    private void OnRecvUpdateTemple(bool Success, JsonData Recv)
    {
        if(Success)
        {
            if((bool)Recv["ret"])
            {
                JsonData ActionJson = JsonMapper.ToObject((string)Recv["building_action"]);
                long updateBuildingID = (long)ActionJson["building_id"];
                HolyTownBuildingData templeData = null;
                if (BuildingDatas.TryGetValue(updateBuildingID, out templeData))
                {
                    HolyTownBuildingAction actionData = null;
                    if (templeData.RelActions.Count == 0)
                    {
                        actionData = new HolyTownBuildingAction();
                        actionData.BuildingID = updateBuildingID;
                        actionData.BuildingActionID = (long)ActionJson["action_id"];
                        templeData.RelActions.Add(actionData);
                    }
                    else
                    {
                        actionData = templeData.RelActions[0];
                    }

                    for (int i = 0; i < actionData.Values.Length; ++i)
                        actionData.Values[i] = (long)ActionJson["value" + (i + 1).ToString()];
                }

                if (CurEventCallback != null)
                    CurEventCallback(true, templeData);

                NeedUpdateData = true;
            }
        }
    }

    /// <summary>
    /// Gains are the differences between the new userinfo and the cached currency, taken before
    /// UpdateUserGoods overwrites the cache; only positive differences are recorded. Parallel
    /// item_results and item_counts arrays are added only when their lengths match, and
    /// Dictionary.Add throws on a repeated key. The callback runs only when at least one gain was
    /// recorded.
    /// </summary>
    private void OnRecvGatherResource(bool Success, JsonData Recv)
    {
        if (Success)
        {
            if((bool)Recv["ret"] == true)
            {
                JsonData BuildingData = JsonMapper.ToObject((string)Recv["building"]);

                HolyTownBuildingData updateData = null;
                long updateBuildingID = (long)BuildingData["building_id"];
                if (BuildingDatas.TryGetValue(updateBuildingID, out updateData))
                {
                    updateData.ActionTime = DateTime.Parse((string)BuildingData["action_time"]);
                }

                Dictionary<int, int> costItems = new Dictionary<int, int>();
                JsonData userinfo = JsonMapper.ToObject((string)Recv["userinfo"]);
                int getsuperGodstone = (int)userinfo["supergodstone"] - TGMasterInfos.Instance.MasterSuperGodStone;
                int getgodstone = (int)userinfo["godstone"] - TGMasterInfos.Instance.MasterGodStone;
                int getgold = (int)userinfo["gold"] - TGMasterInfos.Instance.MasterGold;
                TGMasterInfos.Instance.UpdateUserGoods(JsonMapper.ToObject((string)Recv["userinfo"]));
                if (getsuperGodstone > 0)
                    costItems.Add(3, getsuperGodstone);
                if (getgodstone > 0)
                    costItems.Add(4, getgodstone);
                if (getgold > 0)
                    costItems.Add(TGGlobal.CroneIndex, getgold);
                
                if(Recv.HasValue("item"))
                {
                    TGBagage.Instance.AddItems((string)Recv["item"]);
                }
                if(Recv.HasValue("equipitem"))
                {
                    TGEquipments.Instance.UpdateItems((string)Recv["equipitem"]);
                }
                if (Recv.HasValue("item_counts") && Recv.HasValue("item_results"))
                {
                    JsonData jItemResults = JsonMapper.ToObject((string)Recv["item_results"]);
                    JsonData jItemCounts = JsonMapper.ToObject((string)Recv["item_counts"]);

                    if (jItemResults.Count == jItemCounts.Count)
                    {
                        for (int i=0; i<jItemResults.Count; i++)
                        {
                            costItems.Add((int)jItemResults[i], (int)jItemCounts[i]);
                        }
                    }
                }

                if (costItems.Count == 0)
                    return;
                if (CurGatherResourceCallback != null)
                    CurGatherResourceCallback(true, updateData, costItems);
            }
        }
    }

    /// <summary>
    /// Acts on transport success alone; ret is not checked and no callback is invoked. An
    /// exchange_hero entry sets the gacha flags, leaves that hero's index as the only entry in
    /// LastGachaInfos, and starts the transition to the gacha scene.
    /// </summary>
    private void OnRecvMercenaryCampGacha(bool Success, JsonData Recv)
    {
        if(Success)
        {
            JsonData BuildingData = JsonMapper.ToObject((string)Recv["building"]);

            HolyTownBuildingData updateData = null;
            long updateBuildingID = (long)BuildingData["building_id"];
            if (BuildingDatas.TryGetValue(updateBuildingID, out updateData))
            {
                updateData.ActionTime = DateTime.Parse((string)BuildingData["action_time"]);
            }

            if (Recv.HasValue("hero"))
            {
                TGHeroes.Instance.AddHero((string)Recv["hero"]);
            }

            if (Recv.HasValue("exchange_hero") == true)
            {
                JsonData exchangeJson = JsonMapper.ToObject((string)Recv["exchange_hero"]);

                TGMasterInfos.Instance.IsMercenaryCampGacha = true;
                TGMasterInfos.Instance.IsHeroGacha = true;

                //가챠된 용병 리스트 해당 건물에 전달
                TGMasterInfos.Instance.LastGachaInfos.Clear();
                TGMasterInfos.Instance.LastGachaInfos.Add((int)exchangeJson["heroIndex"]);

                TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_GACHA));
            }

            if (Recv.HasValue("item"))
            {
                TGBagage.Instance.AddItem((string)Recv["item"]);
            }
        }
    }

    /// <summary>
    /// Reads the tower through the HolyTower property and creates or overwrites its first action.
    /// It then passes the action name and the whole response to the callback, which can hand it to
    /// ApplyTowerActionData.
    /// </summary>
    private void OnRecvHolyTowerAction(bool Success, JsonData Recv)
    {
        if(Success)
        {
            string action = (string)Recv["action"];
            JsonData BuildingData = JsonMapper.ToObject((string)Recv["building"]);

            if(Recv.HasValue("building_action"))
            {
                JsonData actionJson = JsonMapper.ToObject((string)Recv["building_action"]);

                HolyTownBuildingAction data = null;
                if(HolyTower.RelActions.Count == 0)
                {
                    data = new HolyTownBuildingAction();
                    HolyTower.RelActions.Add(data);
                }
                else
                {
                    data = HolyTower.RelActions[0];
                }
                data.BuildingActionID = (long)actionJson["action_id"];
                data.BuildingID = (long)actionJson["building_id"];

                for (int j = 0; j < ActionValueCount; ++j)
                    data.Values[j] = (long)actionJson["value" + (j + 1).ToString()];

                data.ActionTime = DateTime.Parse((string)actionJson["action_time"]);
            }

            HolyTownBuildingData updateData = null;
            long updateBuildingID = (long)BuildingData["building_id"];
            if(BuildingDatas.TryGetValue(updateBuildingID, out updateData))
            {
                updateData.ActionTime = DateTime.Parse((string)BuildingData["action_time"]);
            }

            if(CurHolyTowerActionCallback != null)
                CurHolyTowerActionCallback(true, updateData, action, Recv);
        }
    }

    /// <summary>
    /// Applies rewards in a tower action response. Heroes are always added. A boost item is added
    /// and its popup shown unless cmd is "holytower_action". userinfo is applied only when there is
    /// no boost item, so a response with both leaves userinfo unapplied.
    /// </summary>
    public void ApplyTowerActionData(JsonData Recv)
    {        
        if (Recv.HasValue("heros"))
        {
            TGHeroes.Instance.AddHeroes((string)Recv["heros"]);
        }

        if (Recv.HasValue("boostitem"))
        {
            JsonData BoostItem = JsonMapper.ToObject((string)Recv["boostitem"]);
            TGBoostItem.Instance.AddBoostItem((string)Recv["boostitem"]);

            // Boost items from the holy tower command are added without the gain popup.
            if ((string)Recv["cmd"] != "holytower_action")
            {
                TGWndOpenHelper.Instance.ShowGetBoostItem((int)BoostItem["itemindex"], Localization.Get("UIGainBuff"));
            }
        }
        else if (Recv.HasValue("userinfo"))
        {
            TGMasterInfos.Instance.UpdateUserGoods(JsonMapper.ToObject((string)Recv["userinfo"]));

            JsonData userinfo = JsonMapper.ToObject((string)Recv["userinfo"]);
            TGMasterInfos.Instance.APoint = (int)userinfo["apoint"];
            TGMasterInfos.Instance.BPoint = (int)userinfo["bpoint"];
            TGMasterInfos.Instance.APointUpdateTime = DateTime.Parse((string)userinfo["apoint_update_time"]);
            TGMasterInfos.Instance.BPointUpdateTime = DateTime.Parse((string)userinfo["bpoint_update_time"]);
        }
    }
    #endregion 

    #region Reset

    /// <summary>
    /// Clears own buildings and the quick-lookup lists, then returns to own-town mode. The own
    /// grid, the holy tower cache and the cached totals keep their contents until the next
    /// ValidateGrid or recompute.
    /// </summary>
    public void Reset()
    {
        this.BuildingDatas.Clear();
        this.TrainingChars.Clear();
        this.ReverenceChars = -1;
        this.ReinforceItems.Clear();
        ResetFriendTownInfo();
    }

    /// <summary>
    /// Setting CurFriendUID to -1 is what ends friend mode. The friend grid rows are reallocated so
    /// later friend fills start from empty cells.
    /// </summary>
    public void ResetFriendTownInfo()
    {
        this.CurFriendUID = -1;
        this.CurFriendNick = string.Empty;

        this.FriendBuildingDatas.Clear();
        this.FriendHeroes.Clear();
        for (int y = 0; y < HolyTownGridSize; ++y)
        {
            this.FriendGrids[y] = new bool[HolyTownGridSize];
            for (int x = 0; x < HolyTownGridSize; ++x)
                this.FriendGrids[y][x] = false;
        }
    }

    #endregion

    #region methods..

    /// <summary>
    /// 친구 홀리타운인가?.
    /// </summary>
    /// <returns>not curUserID return true</returns>
    public bool IsFriendTown()
    {
        // The mode test used throughout; it depends only on CurFriendUID.
        return CurFriendUID != -1;
    }

    public void SetResourceCallback(ContinueResourceItemCallback callback)
    {
        // Only one continuation is held; a later call replaces it.
        ResourceItemCallback = callback;
    }

    public void OnResourceCallback()
    {
        // Runs the stored continuation if one is set, and leaves it in place for later calls.
        if(ResourceItemCallback != null)
        {
            ResourceItemCallback();
        }
    }
    #endregion
}
