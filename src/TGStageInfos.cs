/*
 * Holds per-stage clear, reward and achievement flags and per-raid clear counts in dictionaries
 * keyed by stage id. DecryptStageInfos and DecryptRaidInfos refill them from JSON arrays, and the
 * query methods read them. ParseBattleInfo fills paired reward lists for the current battle from
 * comma-separated strings, and the Get methods scan those pairs by index. Reset clears stage, raid
 * and battle state but leaves the reward lists, which only RewardReset clears. Instance comes from
 * a weak reference set in Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class TGStageInfos : MonoBehaviour
{
    /// <summary>
    /// A weak reference does not keep the component alive; Instance returns null before Awake runs
    /// or after the object is collected.
    /// </summary>
    private static System.WeakReference s_Instance = new System.WeakReference(null);
    public static TGStageInfos Instance { get { return (TGStageInfos)s_Instance.Target; } }

    void Awake()
    {
        s_Instance.Target = this;
    }

    public class TGStageInfo
    {
        public bool isCleared = false;
        public bool IsGetReward = false;
        /// <summary>
        /// One bit per achievement, matching StageAchivementCount.
        /// </summary>
        public BitArray Achivement = new BitArray(3);
    }

    public class TGRaidInfo
    {
        public int ClearCount = 0;
    }

    Dictionary<int, TGStageInfo> StageInfos = new Dictionary<int, TGStageInfo>();
    Dictionary<int, TGRaidInfo> RaidInfos = new Dictionary<int, TGRaidInfo>();

    public const int StageAchivementCount = 3;
    /// <summary>
    /// 7 is 0b111, the mask with all StageAchivementCount bits set.
    /// </summary>
    public const int ClearStageAchivement = 7;

    [System.NonSerialized]
    [HideInInspector]
    private bool IsInStage = false;

    [System.NonSerialized]
    [HideInInspector]
    public long HelperID = -1;

    /// <summary>
    /// Each list is paired by index with its Target list: DropList[i] belongs with
    /// DropListTarget[i].
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
    public List<int> DropList = new List<int>();
    [System.NonSerialized]
    [HideInInspector]
    public List<int> DropListTarget = new List<int>();

    [System.NonSerialized]
    [HideInInspector]
    public List<int> ItemList = new List<int>();
    [System.NonSerialized]
    [HideInInspector]
    public List<int> ItemListTarget = new List<int>();

    [System.NonSerialized]
    [HideInInspector]
    public List<int> GoldList = new List<int>();
    [System.NonSerialized]
    [HideInInspector]
    public List<int> GoldListTarget = new List<int>();

    [System.NonSerialized]
    [HideInInspector]
    public List<int> GodStoneList = new List<int>();
    [System.NonSerialized]
    [HideInInspector]
    public List<int> GodStoneListTarget = new List<int>();

    [System.NonSerialized]
    [HideInInspector]
    public string BattleSync = string.Empty;

    public void Reset()
    {
        StageInfos.Clear();
        RaidInfos.Clear();
        IsInStage = false;
        BattleSync = string.Empty;
        HelperID = -1;
    }

    public void RewardReset()
    {
        DropList.Clear();
        DropListTarget.Clear();
        ItemList.Clear();
        ItemListTarget.Clear();
        GoldList.Clear();
        GoldListTarget.Clear();
        GodStoneList.Clear();
        GodStoneListTarget.Clear();
    }

    public TGStageInfo GetStageInfo(int InStageIndex)
    {
        TGStageInfo info = null;
        if (StageInfos.TryGetValue(InStageIndex, out info))
        {
            return info;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// A stage with no entry counts as not cleared.
    /// </summary>
    public bool IsClearStage(int InStageIndex)
    {
        TGStageInfo info = null;
        bool isstateInfo = StageInfos.TryGetValue(InStageIndex, out info);
        if(isstateInfo && info.isCleared)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// The first clear creates an entry with count 1, and each later call adds one.
    /// </summary>
    public void SetRaidClearInfo(int InStageIndex)
    {
        TGRaidInfo info = null;
        if (RaidInfos.TryGetValue(InStageIndex, out info))
        {
            info.ClearCount++;
        }
        else
        {
            info = new TGRaidInfo();
            info.ClearCount = 1;
            RaidInfos.Add(InStageIndex, info);
        }
    }
    public int GetRaidClearCount(int InStageIndex)
    {
        TGRaidInfo info = null;
        if (RaidInfos.TryGetValue(InStageIndex, out info))
        {
            return info.ClearCount;
        }
        return 0;
    }

    /// <summary>
    /// True only for a cleared stage whose every stored bit is set; the loop uses the stored
    /// array's own length, which SetAchivement can change.
    /// </summary>
    public bool IsGetAllAchieve(int InStageIndex)
    {
        TGStageInfo info = null;
        bool isstateInfo = StageInfos.TryGetValue(InStageIndex, out info);
        if (isstateInfo && info.isCleared)
        {
            for (int i = 0; i < info.Achivement.Length; ++i)
            {
                if (info.Achivement[i] == false)
                    return false;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Stores the caller's BitArray itself, so later changes the caller makes show here; a new
    /// entry starts uncleared.
    /// </summary>
    public void SetAchivement(int InStageIndex, BitArray Achivements)
    {
        if (StageInfos.ContainsKey(InStageIndex) == false)
        {
            TGStageInfo info = new TGStageInfo();
            info.Achivement = Achivements;
            StageInfos.Add(InStageIndex, info);
        }
        else
        {
            StageInfos[InStageIndex].Achivement = Achivements;
        }
    }

    /// <summary>
    /// Once a stage is cleared, later calls, even with false, change nothing; only Reset or
    /// DecryptStageInfos undoes it.
    /// </summary>
    public void SetStageClearInfo(int InStageIndex, bool InClear)
    {
        if (IsClearStage(InStageIndex) == false)
        {
            if (StageInfos.ContainsKey(InStageIndex) == false)
            {
                TGStageInfo info = new TGStageInfo();
                info.isCleared = InClear;
                StageInfos.Add(InStageIndex, info);
            }
            else
            {
                StageInfos[InStageIndex].isCleared = InClear;
            }
        }
    }

    /// <summary>
    /// Expects a JSON array of objects with isclear, isreward, stageid and an optional achievement
    /// bitmask. A repeated stageid makes Dictionary.Add throw.
    /// </summary>
    public void DecryptStageInfos(string InRecv)
    {
        StageInfos.Clear();
        JsonData SendJson = JsonMapper.ToObject(InRecv);
        for (int i = 0; i < SendJson.Count; i++)
        {

            TGStageInfo info = new TGStageInfo();
            info.isCleared = ((int)SendJson[i]["isclear"] == 1 ? true : false);
            info.IsGetReward = ((int)SendJson[i]["isreward"] == 1 ? true : false);
            if (SendJson[i].HasValue("achievement"))
            {
                JsonData ach = SendJson[i]["achievement"];
                if (ach != null)
                {
                    // Only the low three bits are read: 5 (0b101) sets achievements 0 and 2 and
                    // leaves 1 false.
                    int ipin = (int)SendJson[i]["achievement"];
                    for (int ii = 0; ii < StageAchivementCount; ++ii)
                        info.Achivement[ii] = (ipin & (1 << ii)) > 0;
                }
            }

            StageInfos.Add((int)SendJson[i]["stageid"], info);
        }
    }
    /// <summary>
    /// Replaces all raid counts with the array's clear_count per stageid; duplicate ids throw.
    /// </summary>
    public void DecryptRaidInfos(string InRecv)
    {
        RaidInfos.Clear();
        JsonData SendJson = JsonMapper.ToObject(InRecv);
        for (int i = 0; i < SendJson.Count; i++)
        {
            TGRaidInfo info = new TGRaidInfo();
            info.ClearCount = (int)SendJson[i]["clear_count"];
            RaidInfos.Add((int)SendJson[i]["stageid"], info);
        }
    }

    /// <summary>
    /// Returns the first gold amount whose paired target is -1. For example, GoldList [100, 50]
    /// with targets [3, -1] gives 50, and it returns 0 when no pair matches.
    /// </summary>
    public int GetStageGold()
    {
        for (int i = 0; i < GoldList.Count; ++i)
        {
            if(GoldListTarget[i] == -1)
            {
                return GoldList[i];
            }
        }

        return 0;
    }

    public int GetStageSuperGodStone()
    {
        for (int i = 0; i < GodStoneList.Count; ++i)
        {
            if (GodStoneListTarget[i] == -1)
            {
                return GodStoneList[i];
            }
        }

        return 0;
    }

    /// <summary>
    /// Empty segments are skipped, and segments that fail to parse add 0 because TryParse writes 0
    /// on failure. For example, "1,,x,3" gives [1, 0, 3], and an empty string leaves the list
    /// empty.
    /// </summary>
    public void ParseListString(ref List<int> IntList, string StringList)
    {
        IntList.Clear();

        if (StringList == string.Empty)
            return;

        string[] strArray = StringList.Split(new char[] { ',' });
        if (strArray == null)
            return;

        for (int i = 0; i < strArray.Length; ++i)
        {
            string item = strArray[i];
            if (item != string.Empty)
            {
                int value = 0;
                int.TryParse(item, out value);

                IntList.Add(value);
            }
        }
    }

    public void SetBattleInfo(bool InIsInStage)
    {
        IsInStage = InIsInStage;
    }

    public bool HasBattleInfo()
    {
        return IsInStage;
    }

    /// <summary>
    /// Marks the player as in a stage and loads the helper, reward lists and sync string from one
    /// JSON object.
    /// </summary>
    public void ParseBattleInfo(string BattleInfoStr, bool isTGStart = false)
    {
        JsonData SendJson = JsonMapper.ToObject(BattleInfoStr);

        IsInStage = true;

        HelperID = (long)SendJson["helper"];
        // With no helper (-1) and an event friend set, the friend's UID is saved. Otherwise the
        // saved key is deleted, except when isTGStart is true, which keeps any earlier value.
        if (HelperID == -1 && TGUserManager.Instance.CurrentEventFriend != null)
        {
            PlayerPrefs.SetString("CurrentEventFriend", TGUserManager.Instance.CurrentEventFriend.UserUID.ToString());
            PlayerPrefs.Save();
        }
        else if (!isTGStart)
        {
            PlayerPrefs.DeleteKey("CurrentEventFriend");
            PlayerPrefs.Save();
        }

        ParseListString(ref DropList, (string)SendJson["droplist"]);
        ParseListString(ref DropListTarget, (string)SendJson["droplist_target"]);

        ParseListString(ref ItemList, (string)SendJson["itemlist"]);
        ParseListString(ref ItemListTarget, (string)SendJson["itemlist_target"]);

        ParseListString(ref GoldList, (string)SendJson["goldlist"]);
        ParseListString(ref GoldListTarget, (string)SendJson["goldlist_target"]);

        ParseListString(ref GodStoneList, (string)SendJson["godstonelist"]);
        ParseListString(ref GodStoneListTarget, (string)SendJson["godstonelist_target"]);

        // Reset to empty when absent so the previous battle's value is not kept.
        if (SendJson.HasValue("battle_sync"))
            BattleSync = (string)SendJson["battle_sync"];
        else
            BattleSync = string.Empty;
    }
}
