/*
 * Tracks progress counters for achievements, event missions, daily missions and weekly missions,
 * and decides whether each one is cleared. Server JSON comes in through SetCompleteMissions,
 * SetUserDigestInfo, SetDailyMissions and SetWeeklyMissions. SetCompleteMissions must run before
 * SetUserDigestInfo, because it rebuilds the achievement entries with Value 0 and the digest then
 * fills them. Gameplay code adjusts counters by condition type through SetValue or IncreaseValue,
 * and each call refreshes the home UI. isClearCheck combines these counters with quest, stage,
 * hero and dungeon state to judge a table row, while a one-second coroutine pushes account level
 * and maxed-formation counts whenever they change.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

// Achievement manager.
public class TGAchievement : MonoBehaviour
{
    /// <summary>
    /// Instance returns null until Awake sets this reference, and the weak reference does not keep
    /// the component from being garbage collected.
    /// </summary>
    private static WeakReference s_Instance = new WeakReference(null);

    /// <summary>
    /// Last master level pushed by UpdateRoutine; only a differing live level triggers
    /// SetValue(AccountLevel). Reset and SetCompleteMissions zero it, so the next tick pushes the
    /// level again, unless the live level is also 0, in which case nothing is pushed.
    /// </summary>
    private int TempMasterLevel = 0;
    /// <summary>
    /// Last count of max-level formations pushed by UpdateRoutine, cached and zeroed the same way
    /// as TempMasterLevel.
    /// </summary>
    private int TempFormationMaster = 0;

    /// <summary>
    /// Keyed by table Index and rebuilt by SetCompleteMissions from table rows of type Achievement.
    /// </summary>
    public Dictionary<int, Achievement>     Achievements = new Dictionary<int, Achievement>();  // achievement list
    /// <summary>
    /// Same shape as Achievements but built from Event rows, and filled or updated only while
    /// ShowEventMission is true.
    /// </summary>
    public Dictionary<int, Achievement>     EventMissions = new Dictionary<int, Achievement>();  // event mission list
    /// <summary>
    /// Keyed by MissionID, not by the server row ID that FindDailyMissionByID scans.
    /// </summary>
    public Dictionary<int, DailyMission>    DailyMissions = new Dictionary<int, DailyMission>(); // daily mission list
    /// <summary>
    /// Keyed by MissionID like DailyMissions; the server row ID is only scanned by
    /// FindWeeklyMissionByID.
    /// </summary>
    public Dictionary<int, WeeklyMission>   WeeklyMissions = new Dictionary<int, WeeklyMission>(); // weekly mission list

    public int DailyCnt;
    public int WeeklyCnt;
    public int AchievementCnt;
    public int EventCnt;

    /// <summary>
    /// When false, SetValue, IncreaseValue, SetCompleteMissions and IsComplete all skip
    /// EventMissions. NonSerialized keeps Unity from saving it, so the field starts from its
    /// initializer.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public bool ShowEventMission = true;

    /// <summary>
    /// Progress entry shared by achievements and event missions; Complete comes from the server
    /// list and Value from the counters.
    /// </summary>
    public class Achievement
    {
        public int  MissionID;      // achievement id
        public int  Value;          // achievement value
        public bool Complete;       // success
    }

    /// <summary>
    /// Daily entry built from server JSON; ID is the server row id, which SetDailyMissions uses to
    /// detect an unchanged list.
    /// </summary>
    public class DailyMission
    {
        public long ID;
        public long UID;                // user id
        public int  MissionID;          // mission id
        public int  Value;              // mission value
        public bool Complete;           // success

    }

    /// <summary>
    /// Weekly counterpart of DailyMission, filled by SetWeeklyMissions.
    /// </summary>
    public class WeeklyMission
    {
        public long ID;
        public long UID;                // user id
        public int  MissionID;          // mission id
        public int  Value;              // mission value
        public bool Complete;           // success

    }

    // Set achievement value.
    public void SetValue( TGEnums.AchievementType InType, int InValue )
    {
        //achievement
        foreach(Achievement info in Achievements.Values)
        {
            // Each entry's table row is looked up by MissionID, and only entries whose row
            // Condition equals InType are overwritten; all other counters keep their values.
            if(TGAchievementsTable.Instance.Achievements[info.MissionID].Condition == InType)
            {
                info.Value = InValue;
            }
        }
        //event mission
        if(ShowEventMission){
            // Event counters change only while ShowEventMission is on, so progress made while it
            // is off is not recorded here.
            foreach(Achievement e_info in EventMissions.Values)
            {
                if(TGAchievementsTable.Instance.Achievements[e_info.MissionID].Condition == InType)
                {
                    e_info.Value = InValue;
                }
            }
        }

        //daily mission
        foreach( DailyMission DailyInfo in DailyMissions.Values )
        {
            // Daily and weekly entries are matched through the same achievements table, using
            // their MissionID.
            if( TGAchievementsTable.Instance.Achievements[ DailyInfo.MissionID ].Condition == InType )
            {
                DailyInfo.Value = InValue;
            }
        }

        //weekly mission
        foreach( WeeklyMission WeeklyInfo in WeeklyMissions.Values )
        {
            if( TGAchievementsTable.Instance.Achievements[ WeeklyInfo.MissionID ].Condition == InType )
            {
                WeeklyInfo.Value = InValue;
            }
        }

        // Refreshes the home UI once after all four collections are walked, even when no entry
        // matched.
        HomeUIRefresh();
    }

    // Increase achievement value.
    public void IncreaseValue( TGEnums.AchievementType InType, int InValue )
    {
        //achievement
        foreach(Achievement info in Achievements.Values)
        {
            // Adds InValue to every matching counter. For example, two matching achievements at 3
            // and 7 with InValue 2 become 5 and 9. A negative InValue lowers them, and no bound is
            // applied.
            if(TGAchievementsTable.Instance.Achievements[info.MissionID].Condition == InType)
            {
                info.Value += InValue;
            }
        }

        //event mission
        if(ShowEventMission){
            // Uses the same ShowEventMission gate as SetValue.
            foreach(Achievement info in EventMissions.Values)
            {
                if(TGAchievementsTable.Instance.Achievements[info.MissionID].Condition == InType)
                {
                    info.Value += InValue;
                }
            }
        }

        //daily mission
        foreach( DailyMission DailyInfo in DailyMissions.Values )
        {
            if( TGAchievementsTable.Instance.Achievements[ DailyInfo.MissionID ].Condition == InType )
            {
                DailyInfo.Value += InValue;
            }
        }

        //weekly mission
        foreach( WeeklyMission WeeklyInfo in WeeklyMissions.Values )
        {
            if( TGAchievementsTable.Instance.Achievements[ WeeklyInfo.MissionID ].Condition == InType )
            {
                WeeklyInfo.Value += InValue;
            }
        }

        // Refreshes the home UI once, whether or not any counter matched.
        HomeUIRefresh();
    }

    public void Reset()
    {
        // After zeroing, UpdateRoutine pushes a non-zero level or formation count again on its
        // next tick.
        TempMasterLevel = 0;
        TempFormationMaster = 0;
        // All four collections are emptied, but ShowEventMission is left as it is.
        Achievements.Clear();
        EventMissions.Clear();
        DailyMissions.Clear();
        WeeklyMissions.Clear();
    }

    public void SetCompleteMissions( string InCompleteMissions )
    {
        // The rebuild starts from scratch and discards earlier counters, which is why
        // SetUserDigestInfo has to follow this call.
        TempMasterLevel = 0;
        TempFormationMaster = 0;
        Achievements.Clear();

        //achievement
        for( int i = 0 ; i < TGAchievementsTable.Instance.m_Achievements.Count ; i++ )
        {
            // Only Achievement-type rows become entries; when the table repeats an Index, the
            // first row wins.
            if(TGAchievementsTable.Instance.m_Achievements[i].Type == TGEnums.Missiontypes.Achievement){

                if( Achievements.ContainsKey( TGAchievementsTable.Instance.m_Achievements[i].Index ) == true )
                    continue;

                Achievements.Add( TGAchievementsTable.Instance.m_Achievements[i].Index, new Achievement());
                Achievements[ TGAchievementsTable.Instance.m_Achievements[i].Index ].MissionID  = TGAchievementsTable.Instance.m_Achievements[i].Index;
                Achievements[ TGAchievementsTable.Instance.m_Achievements[i].Index ].Value      = 0;
                Achievements[ TGAchievementsTable.Instance.m_Achievements[i].Index ].Complete   = false;              
            }
        }

        //eventmission
        if(ShowEventMission){
            // EventMissions is cleared only inside the gate, so with ShowEventMission false the
            // old event entries stay as they were.
            EventMissions.Clear();          
            for( int i = 0 ; i < TGAchievementsTable.Instance.m_Achievements.Count ; i++ )
            {
                if(TGAchievementsTable.Instance.m_Achievements[i].Type == TGEnums.Missiontypes.Event){
                    
                    if( EventMissions.ContainsKey( TGAchievementsTable.Instance.m_Achievements[i].Index ) == true )
                        continue;
                    
                    EventMissions.Add( TGAchievementsTable.Instance.m_Achievements[i].Index, new Achievement());
                    EventMissions[ TGAchievementsTable.Instance.m_Achievements[i].Index ].MissionID  = TGAchievementsTable.Instance.m_Achievements[i].Index;
                    EventMissions[ TGAchievementsTable.Instance.m_Achievements[i].Index ].Value      = 0;
                    EventMissions[ TGAchievementsTable.Instance.m_Achievements[i].Index ].Complete   = false;               
                }
            }
        }

        // InCompleteMissions is a JSON array of objects carrying mission_id. Each listed id found
        // in Achievements is marked Complete, and ids not found are skipped.
        JsonData jd = JsonMapper.ToObject(InCompleteMissions);
        for (int i = 0; i < jd.Count; i++)
        {
            if(Achievements.ContainsKey((int)jd[i]["mission_id"]))
            {
                Achievements[(int)jd[i]["mission_id"]].MissionID = (int)jd[i]["mission_id"];
                Achievements[(int)jd[i]["mission_id"]].Complete = true;
            }
        }

        if(ShowEventMission){
            // The string is parsed a second time for event entries, so an id present in both
            // dictionaries is marked in both.
            jd = JsonMapper.ToObject(InCompleteMissions);
            for (int i = 0; i < jd.Count; i++)
            {               
                if(EventMissions.ContainsKey((int)jd[i]["mission_id"]))
                {
                    EventMissions[(int)jd[i]["mission_id"]].MissionID = (int)jd[i]["mission_id"];
                    EventMissions[(int)jd[i]["mission_id"]].Complete = true;
                }
            }
        }
    }

    public void SetUserDigestInfo(string InUserDigestInfo)
    {
        // Fills achievement counters from a JSON object of totals, one key per condition. Entries
        // with other conditions keep their current Value, and EventMissions is not touched.
        JsonData jd = JsonMapper.ToObject(InUserDigestInfo);
        foreach( Achievement info in Achievements.Values )
        {
            switch( TGAchievementsTable.Instance.Achievements[info.MissionID].Condition )
            {
                case TGEnums.AchievementType.HeroUpgrade:           info.Value = (int)jd["hero_upgrade"];               break;
                case TGEnums.AchievementType.HeroPromote:           info.Value = (int)jd["hero_promote"];               break;
                case TGEnums.AchievementType.HeroGetRarity4:        info.Value = (int)jd["hero4_count"];                break;
                case TGEnums.AchievementType.HeroGetRarity5:        info.Value = (int)jd["hero5_count"];                break;
                case TGEnums.AchievementType.PartyUpper3:           info.Value = (int)jd["party_upper_3"];              break;
                case TGEnums.AchievementType.PartyUpper4:           info.Value = (int)jd["party_upper_4"];              break;
                case TGEnums.AchievementType.PartyUpper5:           info.Value = (int)jd["party_upper_5"];              break;
                case TGEnums.AchievementType.HeroSuperGodStoneGacha:info.Value = (int)jd["hero_super_god_stone_gacha"]; break;
                case TGEnums.AchievementType.HeroGodStoneGacha:     info.Value = (int)jd["hero_god_stone_gacha"];       break;
                case TGEnums.AchievementType.ItemGetRarity2:        info.Value = (int)jd["item2_count"];                break;
                case TGEnums.AchievementType.ItemGetRarity3:        info.Value = (int)jd["item3_count"];                break;
                case TGEnums.AchievementType.ItemGetRarity4:        info.Value = (int)jd["item4_count"];                break;
                case TGEnums.AchievementType.ItemGetRarity5:        info.Value = (int)jd["item5_count"];                break;
                case TGEnums.AchievementType.ItemSuperGodStoneGacha:info.Value = (int)jd["item_super_god_stone_gacha"]; break;
                case TGEnums.AchievementType.ItemGodStoneGacha:     info.Value = (int)jd["item_god_stone_gacha"];       break;
                case TGEnums.AchievementType.ItemUpgrade:           info.Value = (int)jd["item_upgrade_count"];         break;
            }
        }
        // The three limit keys are read whatever achievements exist and are forwarded to
        // TGMasterInfos.
        SetTotalExceed((int)jd["hero_limit"], (int)jd["equip_limit"], (int)jd["mat_limit"]);
    }

    private void SetTotalExceed(int heroExceed, int equipExceed, int materialExceed)
    {
        TGMasterInfos.Instance.SetTotalExceed(heroExceed, equipExceed, materialExceed);
    }

    bool FindDailyMissionByID(long ID)
    {
        // Linear scan on the server row ID, since the dictionary is keyed by MissionID.
        foreach (DailyMission data in DailyMissions.Values)
        {
            if (ID == data.ID)
                return true;
        }

        return false;
    }

    public void SetDailyMissions(string InDailyMissions)
    {
        JsonData jd = JsonMapper.ToObject(InDailyMissions);
    
        // First pass: if any entry with a known mission id already has its server ID stored, the
        // current list is kept. Entries whose mission_id is absent from the table are ignored in
        // both passes.
        for (int i = 0; i < jd.Count; ++i)
        {
            if (TGAchievementsTable.Instance.GetAchievement((int)jd[i]["mission_id"]) == null)
                continue;

            //미션이 있는 상태라면 갱신할 필요가 없다.
            if(FindDailyMissionByID((long)jd[i]["id"]))
                return;
        }
        // Reached only when no known entry matched, so the whole list is replaced. For example,
        // stored IDs {5,6} with payload IDs {7,8} clears and loads 7 and 8, while payload {6,9}
        // returns at 6 and keeps 5 and 6.
        DailyMissions.Clear();
        for (int i = 0; i < jd.Count; ++i)
        {
            if (TGAchievementsTable.Instance.GetAchievement((int)jd[i]["mission_id"]) == null)
                continue;

            // After the Clear, this only skips a server ID repeated within the payload.
            if (FindDailyMissionByID((long)jd[i]["id"]))
                continue;

            DailyMission info   = new DailyMission();
            info.ID         = (long)jd[i]["id"];
            info.UID        = (long)jd[i]["uid"];
            info.MissionID  = (int)jd[i]["mission_id"];
            info.Value      = (int)jd[i]["value"];
            // A complete value of 1 means done; any other number reads as not done.
            info.Complete   = ((int)jd[i]["complete"] == 1) ? true : false;

            // Keyed by MissionID, so two payload rows with the same mission_id but different ids
            // make Dictionary.Add throw.
            DailyMissions.Add( info.MissionID, info );
        }
    }
    
    /// <summary>
    /// Linear scan by server row ID, like FindDailyMissionByID.
    /// </summary>
    bool FindWeeklyMissionByID(long ID)
    {
        foreach (WeeklyMission data in WeeklyMissions.Values)
        {
            if (ID == data.ID)
                return true;
        }

        return false;
    }

    public void SetWeeklyMissions(string InWeeklyMissions)
    {
        // Same two-pass refresh as SetDailyMissions: it returns early if any known entry's ID is
        // already stored, and otherwise clears and rebuilds.
        JsonData jd = JsonMapper.ToObject(InWeeklyMissions);

        for (int i = 0; i < jd.Count; ++i)
        {
            if (TGAchievementsTable.Instance.GetAchievement((int)jd[i]["mission_id"]) == null)
                continue;

            //미션이 있는 상태라면 갱신할 필요가 없다.
            if(FindWeeklyMissionByID((long)jd[i]["id"]))
                return;
        }
        WeeklyMissions.Clear();

        for (int i = 0; i < jd.Count; ++i)
        {
            if (TGAchievementsTable.Instance.GetAchievement((int)jd[i]["mission_id"]) == null)
                continue;

            if (FindWeeklyMissionByID((long)jd[i]["id"]))
                continue;

            WeeklyMission info  = new WeeklyMission();
            info.ID         = (long)jd[i]["id"];
            info.UID        = (long)jd[i]["uid"];
            info.MissionID  = (int)jd[i]["mission_id"];
            info.Value      = (int)jd[i]["value"];
            info.Complete   = ((int)jd[i]["complete"] == 1) ? true : false;

            // Uses the same MissionID key as the daily list, so a repeated mission_id with a
            // different id makes Add throw.
            WeeklyMissions.Add( info.MissionID, info );
        }
    }

    public int GetCount(string InKey)
    {
        return 0;
    }
    

	//--[ Static Methods ]-------------------------
    public static TGAchievement Instance
    {
        get
        {
            // Returns null before Awake; isClearCheck's counter branches dereference it directly.
            return (TGAchievement)s_Instance.Target;
        }
    }

    void Awake()
    {
        // A later Awake on another instance replaces the stored reference.
        s_Instance.Target = this;
    }

    public void HomeUIRefresh()
    {
        // The implicit bool test skips the refresh when no home UI instance is available.
        if(TGUIHome.Instance){
            TGUIHome.Instance.AchievementsCntSet();
        }
    }

    public static bool isClearCheck(TGAchievementsTable.Achievement Achieve)
    {
        // Index 0 is treated as an empty row and is never cleared.
        if (Achieve.Index == 0)
            return false;

        bool isClear = false;
        // Achievement and Event rows share condition handling, and Daily and Weekly rows check
        // their own collections. Any other type returns false.
        switch (Achieve.Type)
        {
                
            case TGEnums.Missiontypes.Achievement:
            case TGEnums.Missiontypes.Event:

                switch (Achieve.Condition)
                {
                    case TGEnums.AchievementType.ScenarioClear:
                        // Cleared when the quest named by Values[0] exists and is finished; a
                        // missing quest leaves the row uncleared.
                        TGQuest quest = TGEventManager.Instance.GetQuest(Achieve.Values[0]);

                        if (quest != null)
                        {
                            if (quest.IsFinished())
                                isClear = true;
                        }
                        break;
    
                    case TGEnums.AchievementType.StageClear:
                        {
                            int max = 0;
                            int cnt = 0;

                            // Every listed stage must be cleared, and -1 and 0 slots are not
                            // counted. For example, Values {101, 0, 102} gives max 2, and both
                            // stages cleared gives cnt 2, so the row clears. If every slot is -1
                            // or 0, max and cnt are both 0 and the row counts as cleared.
                            for (int i=0; i < Achieve.Values.Count ; ++i)
                            {
                                if (Achieve.Values[i] == -1 || Achieve.Values[i] == 0) // -1이면 검사하지 말고, 0 이어도 무시해라
                                    continue;

                                max += 1;

                                if (TGStageInfos.Instance.IsClearStage(Achieve.Values[i]))
                                    cnt += 1;
                            }

                            if (max == cnt)
                                isClear = true;
                        }
                        break;
                    
                    case TGEnums.AchievementType.ParticularRaidClear:
                        {
                            // Values[0] picks the raid and Values[1] is the clear count to reach.
                            if (TGStageInfos.Instance.GetRaidClearCount(Achieve.Values[0]) >= Achieve.Values[1])
                                isClear = true;
                        }
                        break;

                    case TGEnums.AchievementType.ParticularHeroGain:
                        {
                            // Owning the hero with base index Values[0] is enough.
                            if (TGHeroes.Instance.HasOwnHero(Achieve.Values[0]))
                                isClear = true;
                        }
                        break;

                    case TGEnums.AchievementType.ParticularHeroPromote:
                        {
                            TGHeroes.TGHeroSlot h = TGHeroes.Instance.GetHeroByBaseIndex(Achieve.Values[0]);
                            if (h != null)
                            {
                                // The class is the hero's current table index minus its base
                                // index. For example, table index 10003 with base 10000 gives
                                // class 3, which clears when Values[1] is 3 or less.
                                int currentClass = h.CharacterInfo.Table.Index - Achieve.Values[0];
                                if (currentClass >= Achieve.Values[1])
                                    isClear = true;
                            }
                        }
                        break;
                    case TGEnums.AchievementType.HeroStory:
                        {
                            // The hero must be owned and its biography quest finished; a hero with
                            // no biography quest is not cleared.
                            if (TGHeroes.Instance.GetHeroByBaseIndex(Achieve.Values[0]) != null)
                            {
                                if (TGHeroes.Instance.GetHeroByBaseIndex(Achieve.Values[0]).BiographyQuest != null)
                                    isClear = TGHeroes.Instance.GetHeroByBaseIndex(Achieve.Values[0]).BiographyQuest.IsFinished();  // 클리어 검사.
                                else
                                    isClear = false;
                            }
                        }
                        break;
                    case TGEnums.AchievementType.HeroStoryClear:
                        {
                            // Compares the total number of finished biographies with Values[0].
                            if (TGHeroes.Instance.GetTotalClearBiographyCount() >= Achieve.Values[0])
                                isClear = true;
                        }
                        break;
                    case TGEnums.AchievementType.ParticularDungeonClearCount:
                        { 
                            // Values[0] packs dungeon and difficulty: the tens and above give the
                            // base index and the last digit gives the difficulty. For example,
                            // 1232 gives base 1230 and level 2, so HardClearCount is compared with
                            // Values[1].
                            int baseIndex = (Achieve.Values[0] / 10) * 10;
                            TGDungeonReward.DungeonReward dungeon = TGDungeonReward.Instance.GetDungeonReward(baseIndex);
                            if (dungeon != null)
                            {

                                int level = Achieve.Values[0] % 10;

                                // Levels 0 to 4 select easy, normal, hard, abyss and legend
                                // counts; any other digit leaves the row uncleared.
                                if (level == 0)
                                {
                                    if (dungeon.EasyClearCount >= Achieve.Values[1])
                                        isClear = true;
                                }
                                else if (level == 1)
                                {
                                    if (dungeon.NormalClearCount >= Achieve.Values[1])
                                        isClear = true;
                                }
                                else if (level == 2)
                                {
                                    if (dungeon.HardClearCount >= Achieve.Values[1])
                                        isClear = true;
                                }
                                else if (level == 3)
                                {
                                    if (dungeon.AbyssClearCount >= Achieve.Values[1])
                                        isClear = true;
                                }
                                else if (level == 4)
                                {
                                    if (dungeon.LegendClearCount >= Achieve.Values[1])
                                        isClear = true;
                                }
                            }
                        }
                        break;
                    case TGEnums.AchievementType.InstanceDungeonClearCount:
                        {
                            // Uses the same digit split, but the base index is the value without
                            // its last digit times 1000. For example, 23 gives base 2000 and level
                            // 3, so AbyssClearCount is compared with Values[1].
                            int baseIndex = (Achieve.Values[0] / 10) * 1000;
                            TGDungeonReward.DungeonReward dungeon = TGDungeonReward.Instance.GetDungeonReward(baseIndex);
                            if (dungeon != null)
                            {

                                int level = Achieve.Values[0] % 10;

                                if (level == 0)
                                {
                                    if (dungeon.EasyClearCount >= Achieve.Values[1])
                                        isClear = true;
                                }
                                else if (level == 1)
                                {
                                    if (dungeon.NormalClearCount >= Achieve.Values[1])
                                        isClear = true;
                                }
                                else if (level == 2)
                                {
                                    if (dungeon.HardClearCount >= Achieve.Values[1])
                                        isClear = true;
                                }
                                else if (level == 3)
                                {
                                    if (dungeon.AbyssClearCount >= Achieve.Values[1])
                                        isClear = true;
                                }
                                else if (level == 4)
                                {
                                    if (dungeon.LegendClearCount >= Achieve.Values[1])
                                        isClear = true;
                                }
                            }
                        }
                        break;
                    default:
                        // Counter missions compare Values[0] with the tracked counter. Event
                        // missions also fall through to here and read EventMissions; the lookup
                        // throws if the index is absent.
                        if (Achieve.Values.Count == 0) return false;
                        Dictionary<int, Achievement> counters = (Achieve.Type == TGEnums.Missiontypes.Event) ? Instance.EventMissions : Instance.Achievements;
                        if (counters[Achieve.Index].Value >= Achieve.Values[0])
                            isClear = true;
                        break;

                }
                
                break;

            case TGEnums.Missiontypes.Daily:
                switch (Achieve.Condition)
                {
                    case TGEnums.AchievementType.DailyMissionClear:
                        // Starts true and turns false at the first other daily mission that fails
                        // isClearCheck or is not flagged Complete. The row itself is skipped so
                        // the recursive check does not call itself on this row. With no other
                        // daily missions it clears.
                        isClear = true;
                        foreach (DailyMission d in Instance.DailyMissions.Values)
                        {
                            if (d.MissionID != Achieve.Index)
                            {
                                if ((!isClearCheck(TGAchievementsTable.Instance.GetAchievement(d.MissionID))) || (!d.Complete))
                                {
                                    isClear = false;
                                    // This break leaves the foreach, not the switch.
                                    break;
                                }
                            }

                        }
                        break;
                    default:
                        // Other daily conditions compare the stored counter with Values[0]; an
                        // Index absent from DailyMissions throws KeyNotFoundException.
                        if (Instance.DailyMissions[Achieve.Index].Value >= Achieve.Values[0])
                            isClear = true;
                        break;
                }
                break;

            case TGEnums.Missiontypes.Weekly:
                switch (Achieve.Condition)
                {
                    case TGEnums.AchievementType.WeeklyMissionClear:
                        // Same all-others-complete check as DailyMissionClear, run over
                        // WeeklyMissions.
                        isClear = true;
                        foreach (WeeklyMission d in Instance.WeeklyMissions.Values)
                        {
                            if (d.MissionID != Achieve.Index)
                            {
                                if ((!isClearCheck(TGAchievementsTable.Instance.GetAchievement(d.MissionID))) || (!d.Complete))
                                {
                                    isClear = false;
                                    break;
                                }
                            }

                        }
                        break;
                    default:
                        // Weekly counter comparison, with the same KeyNotFoundException when the
                        // Index is missing.
                        if (Instance.WeeklyMissions[Achieve.Index].Value >= Achieve.Values[0])
                            isClear = true;
                        break;
                }
                break;
        }

        return isClear;
    }

    public bool IsComplete(int missionid)
    {
        Achievement archified = null;
        // Achievements is checked first, so an id in both dictionaries reports the achievement's
        // flag. Unknown ids, and event ids while ShowEventMission is off, report false.
        if(Achievements.TryGetValue(missionid, out archified)){
            return archified.Complete;
        }
        if (ShowEventMission == true)
        {
            archified = null;
            if (EventMissions.TryGetValue(missionid, out archified))
            {
                return archified.Complete;
            }
        }
        return false;
    }

    void Start()
    {
        // Stopping by name first ensures only one UpdateRoutine loop runs on this component.
        this.StopCoroutine("UpdateRoutine");
        this.StartCoroutine("UpdateRoutine");
    }

    IEnumerator UpdateRoutine()
    {
        while(true){
            // The checks are skipped while any top-bar window is open, but the loop keeps ticking
            // once per second.
            if(this.gameObject != null && TGMasterInfos.Instance != null && TGUITopBar.Instance.OpenedWnds.Count == 0) {
				// Only a changed level calls SetValue, so the home UI is not refreshed every
				// second.
				if(TempMasterLevel != TGMasterInfos.Instance.MasterLevel){
					TempMasterLevel = TGMasterInfos.Instance.MasterLevel;
					SetValue(TGEnums.AchievementType.AccountLevel, TGMasterInfos.Instance.MasterLevel);
				}

                int FormationMaster = 0;
                // Counts formations whose Level equals MaxLevel; the total, not an increment, is
                // pushed through SetValue.
                foreach(TGFormation.Formation AFormation in TGFormation.Instance.Formations.Values)
                {
                    if(AFormation.Level == AFormation.MaxLevel)
                    {
                        FormationMaster++;
                    }
                }

                if(TempFormationMaster != FormationMaster)
                {
                    TempFormationMaster = FormationMaster;
                    SetValue(TGEnums.AchievementType.FormationMaster, FormationMaster);
                }
            }
			// Waits one second between checks, using the wait object supplied by TGUtil.
			yield return TGUtil.GetWaitForSeconds(1.0f);
        }
    }
}
