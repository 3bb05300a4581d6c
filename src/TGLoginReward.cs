/*
 * Stores login-reward event definitions keyed by event type, and the player's reward records, both
 * parsed from JSON with LitJson. SetLoginRewardTable clears and rebuilds the definitions.
 * SetLoginRewards only appends records, so Clear must run first to avoid duplicates, and
 * UpdateLoginReward patches or adds a single record by id. Instance is held through a
 * WeakReference assigned in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LitJson;

public class TGLoginReward : MonoBehaviour
{
    /// <summary>
    /// One definition per event type; when the source has several of the same type, only the first
    /// one parsed is kept.
    /// </summary>
    public Dictionary<TGEnums.LoginEventType, LoginRewardTable> LoginRewardsDict = new Dictionary<TGEnums.LoginEventType, LoginRewardTable>();
    public List<LoginReward> LoginRewards = new List<LoginReward>();

    public class LoginRewardTable
    {
        public TGEnums.LoginEventType Type;
        public bool Usable = false;
        /// <summary>
        /// The -1 and empty-string defaults remain wherever the source omits a value.
        /// </summary>
        public int Index = -1;
        public string Name = string.Empty;
        public string NameSID = string.Empty;

        public sPeriod Period = new sPeriod();

        public List<sReward> Rewards = new List<sReward>();

        /// <summary>
        /// All three fields stay -1 when the entry has no "Period" element.
        /// </summary>
        public class sPeriod
        {
            public int End = -1;
            public int Start = -1;
            public int M_Start = -1;
        }
        
        public class sReward
        {
            public TGEnums.LoginRewardType RewardType;
            /// <summary>
            /// Count and Value stay -1 when the reward omits them.
            /// </summary>
            public int Count = -1;
            public int Value = -1;
        }
    }

    /// <summary>
    /// One record per server entry; Index holds "rewardid", Reward holds "reward" and LastTime
    /// holds the parsed "time".
    /// </summary>
    public class LoginReward
    {
        public long ID;
        public TGEnums.LoginEventType Type;
        public int Index;
        public int Reward;
        public DateTime LastTime;
    }

    public void Clear()
    {
        LoginRewardsDict.Clear();
        LoginRewards.Clear();
    }
    
    public void SetLoginRewardTable(string InLoginRewardTable)
    {
        LoginRewardsDict.Clear();

        // Each entry keeps Index, Name and NameSID under "$". Child elements are arrays whose
        // first item holds the value, and Type and RewardType carry their text under "_".
        JsonData Attrib = JsonMapper.ToObject(InLoginRewardTable);

        for (int i = 0; i < Attrib.Count; ++i)
        {
            LoginRewardTable table = new LoginRewardTable();

            table.Index = Int32.Parse(Attrib[i]["$"]["Index"].ToString());
            table.Name = (string)Attrib[i]["$"]["Name"];
            table.NameSID = (string)Attrib[i]["$"]["NameSID"];

            if (Attrib[i].HasValue("Period") == true)
            {
                table.Period.Start = Int32.Parse(Attrib[i]["Period"][0]["Start"][0].ToString());
                table.Period.End = Int32.Parse(Attrib[i]["Period"][0]["End"][0].ToString());
                table.Period.M_Start = Int32.Parse(Attrib[i]["Period"][0]["M_Start"][0].ToString());
            }


            // Enum.Parse accepts a member name or a numeric string and throws when the text
            // matches neither.
            table.Type = (TGEnums.LoginEventType)(int)Enum.Parse(typeof(TGEnums.LoginEventType), Attrib[i]["Type"][0]["_"].ToString());

            for (int j = 0; j < Attrib[i]["Reward"].Count; j++)
            {
                LoginRewardTable.sReward reward = new LoginRewardTable.sReward();
                reward.RewardType = (TGEnums.LoginRewardType)(int)Enum.Parse(typeof(TGEnums.LoginRewardType), Attrib[i]["Reward"][j]["RewardType"][0]["_"].ToString());

                if (Attrib[i]["Reward"][j].HasValue("Value") == true)
                    reward.Value = Int32.Parse(Attrib[i]["Reward"][j]["Value"][0].ToString());
                if (Attrib[i]["Reward"][j].HasValue("Count") == true)
                    reward.Count = Int32.Parse(Attrib[i]["Reward"][j]["Count"][0].ToString());

                table.Rewards.Add(reward);                
            }
            // A later table with an already stored Type is skipped entirely, rewards included.
            if (LoginRewardsDict.ContainsKey(table.Type) == false)
                LoginRewardsDict.Add(table.Type, table);
        }
    }

    /// <summary>
    /// Appends to LoginRewards without clearing it, so repeated calls duplicate records unless
    /// Clear runs first.
    /// </summary>
    public void SetLoginRewards(string InLoginRewards)
    {
        JsonData Attrib = JsonMapper.ToObject(InLoginRewards);

        for(int i= 0; i< Attrib.Count; ++i)
        {
            LoginReward loginReward = new LoginReward();

            // Going through ToString and long.Parse reads the id whether the JSON holds it as a
            // number or as a string.
            loginReward.ID = long.Parse( Attrib[i]["id"].ToString() );
            loginReward.Type = (TGEnums.LoginEventType)(int)Attrib[i]["type"];
            loginReward.Index = (int)Attrib[i]["rewardid"];
            loginReward.Reward = (int)Attrib[i]["reward"];
            loginReward.LastTime = DateTime.Parse( (string)Attrib[i]["time"] );

            LoginRewards.Add(loginReward);
        }
    }

    /// <summary>
    /// Entries are matched by id. An existing entry is updated in place and returned; otherwise a
    /// new one is appended. Both paths write "type" into Type.
    /// </summary>
    public LoginReward UpdateLoginReward(string InLoginReward)
    {
        JsonData Attrib = JsonMapper.ToObject(InLoginReward);
        LoginReward LoginReward = null;

        bool isExist = false; 

        for(int i= 0; i< LoginRewards.Count; ++i)
        {
            // The update path leaves Index unchanged and reads "rewardid" only for a new entry.
            if(LoginRewards[i].ID == long.Parse( Attrib["id"].ToString() ))
            {
                LoginRewards[i].ID = long.Parse( Attrib["id"].ToString() );
                LoginRewards[i].Type = (TGEnums.LoginEventType)(int)Attrib["type"];
                LoginRewards[i].Reward = (int)Attrib["reward"];
                LoginRewards[i].LastTime = DateTime.Parse( (string)Attrib["time"] );

                return LoginRewards[i];
            }
        }

        if(isExist == false)
        {
            LoginReward = new LoginReward();

            LoginReward.ID = long.Parse( Attrib["id"].ToString() );
            LoginReward.Type = (TGEnums.LoginEventType)(int)Attrib["type"];
            // "rewardid" is optional here; without it Index keeps its default of 0.
            if (Attrib.HasValue("rewardid") == true)
                LoginReward.Index = (int)Attrib["rewardid"];
            LoginReward.Reward = (int)Attrib["reward"];
            LoginReward.LastTime = DateTime.Parse( (string)Attrib["time"] );

            LoginRewards.Add(LoginReward);
        }

        return LoginReward;
    }

    /// <summary>
    /// Looks up by Index, which is the first matching entry. That field holds the server
    /// "rewardid".
    /// </summary>
    public LoginReward GetLoginReward(int InIndex)
    {
        for(int i = 0; i< LoginRewards.Count; ++i)
        {
            if(LoginRewards[i].Index == InIndex)
            {
                return LoginRewards[i];
            }
        }

        return null;
    }

    public LoginReward GetLoginRewardByType(TGEnums.LoginEventType InType)
    {
        // Returns the first record of the given type in list order, or null when none exists.
        for (int i = 0; i < LoginRewards.Count; ++i)
        {
            if (LoginRewards[i].Type == InType)
            {
                return LoginRewards[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The weak reference lets the static field avoid keeping the component alive; Instance returns
    /// null before Awake runs or after the target is collected.
    /// </summary>
    private static System.WeakReference s_Instance = new System.WeakReference(null);

    void Awake()
    {
        s_Instance.Target = this;
    }

    public static TGLoginReward Instance
    {
        get
        {
            return (TGLoginReward)s_Instance.Target;
        }
    }
}
