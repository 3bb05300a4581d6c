/*
 * Loads achievement definitions from XML text assets into a list of Achievement records and
 * indexes them by Index for lookup. PopulateDataTable clears the list and passes the base asset,
 * then each numbered asset, to LoadAsset. LoadAsset converts every Achievement element into a
 * record, turning text into enum values through the string-to-enum helpers. ResetDictionary
 * rebuilds the lookup from the list, so GetAchievement and Achievements see loaded data only after
 * it runs following a load. The constructor stores the new object in a static field, so the newest
 * instance is the one reached through Instance.
 */
using System.Collections.Generic;
using System;
using System.Xml;
using UnityEngine;

/// <summary>
/// Achievementsテーブルクラス
/// </summary>
public class TGAchievementsTable : TGTableBase
{
    /// <summary>
    /// インスタンス
    /// </summary>
	private static TGAchievementsTable _instance;

    /// <summary>
    /// 列挙データ
    /// </summary>
    private TGEnums.AchievementCategory GetAchievementCategory( string typeString )
    {
        // Maps a Category element's text by exact, case-sensitive comparison, so "combat" or "
        // Combat" with a space matches no branch.
        if( typeString.Equals("None") ){
            return TGEnums.AchievementCategory.None;
        }
        else if( typeString.Equals("Combat") ){
            return TGEnums.AchievementCategory.Combat;
        }
        else if( typeString.Equals("Growth") ){
            return TGEnums.AchievementCategory.Growth;
        }
        else if( typeString.Equals("Equipment") ){
            return TGEnums.AchievementCategory.Equipment;
        }
        else if( typeString.Equals("Social") ){
            return TGEnums.AchievementCategory.Social;
        }

        // Any unmatched text, including an empty string, yields None, the same result as an
        // explicit "None".
        return TGEnums.AchievementCategory.None;
    }

    /// <summary>
    /// 列挙データ
    /// </summary>
    private TGEnums.AchievementType GetAchievementType( string typeString )
    {
        // Each branch compares the whole Condition text exactly and case-sensitively against one
        // name, in this order, until one matches.
        if( typeString.Equals("HeroUpgrade") ){
            return TGEnums.AchievementType.HeroUpgrade;
        }
        else if( typeString.Equals("HeroPromote") ){
            return TGEnums.AchievementType.HeroPromote;
        }
        else if( typeString.Equals("HeroFormation") ){
            return TGEnums.AchievementType.HeroFormation;
        }
        else if( typeString.Equals("ItemUpgrade") ){
            return TGEnums.AchievementType.ItemUpgrade;
        }
        else if( typeString.Equals("ItemLevelup") ){
            return TGEnums.AchievementType.ItemLevelup;
        }
        else if( typeString.Equals("HeroFriendship") ){
            return TGEnums.AchievementType.HeroFriendship;
        }
        else if( typeString.Equals("HeroGetRarity4") ){
            return TGEnums.AchievementType.HeroGetRarity4;
        }
        else if( typeString.Equals("HeroGetRarity5") ){
            return TGEnums.AchievementType.HeroGetRarity5;
        }
        else if( typeString.Equals("HeroGetRarity6") ){
            return TGEnums.AchievementType.HeroGetRarity6;
        }
        else if( typeString.Equals("HeroGetRarity7") ){
            return TGEnums.AchievementType.HeroGetRarity7;
        }
        else if( typeString.Equals("PartyUpper3") ){
            return TGEnums.AchievementType.PartyUpper3;
        }
        else if( typeString.Equals("PartyUpper4") ){
            return TGEnums.AchievementType.PartyUpper4;
        }
        else if( typeString.Equals("PartyUpper5") ){
            return TGEnums.AchievementType.PartyUpper5;
        }
        else if( typeString.Equals("ItemGetRarity2") ){
            return TGEnums.AchievementType.ItemGetRarity2;
        }
        else if( typeString.Equals("ItemGetRarity3") ){
            return TGEnums.AchievementType.ItemGetRarity3;
        }
        else if( typeString.Equals("ItemGetRarity4") ){
            return TGEnums.AchievementType.ItemGetRarity4;
        }
        else if( typeString.Equals("ItemGetRarity5") ){
            return TGEnums.AchievementType.ItemGetRarity5;
        }
        else if( typeString.Equals("ItemGetRarity6") ){
            return TGEnums.AchievementType.ItemGetRarity6;
        }
        else if( typeString.Equals("ItemGetRarity7") ){
            return TGEnums.AchievementType.ItemGetRarity7;
        }
        else if( typeString.Equals("ScenarioClear") ){
            return TGEnums.AchievementType.ScenarioClear;
        }
        else if( typeString.Equals("ArenaWin") ){
            return TGEnums.AchievementType.ArenaWin;
        }
        else if( typeString.Equals("ArenaLose") ){
            return TGEnums.AchievementType.ArenaLose;
        }
        else if( typeString.Equals("RaidComplete") ){
            return TGEnums.AchievementType.RaidComplete;
        }
        else if( typeString.Equals("StageClear") ){
            return TGEnums.AchievementType.StageClear;
        }
        else if( typeString.Equals("StageComplete") ){
            return TGEnums.AchievementType.StageComplete;
        }
        else if( typeString.Equals("InstanceStageComplete") ){
            return TGEnums.AchievementType.InstanceStageComplete;
        }
        else if( typeString.Equals("DailyMissionClear") ){
            return TGEnums.AchievementType.DailyMissionClear;
        }
        else if( typeString.Equals("WeeklyMissionClear") ){
            return TGEnums.AchievementType.WeeklyMissionClear;
        }
        else if( typeString.Equals("GainGold") ){
            return TGEnums.AchievementType.GainGold;
        }
        else if( typeString.Equals("HeroSuperGodStoneGacha") ){
            return TGEnums.AchievementType.HeroSuperGodStoneGacha;
        }
        else if( typeString.Equals("HeroGodStoneGacha") ){
            return TGEnums.AchievementType.HeroGodStoneGacha;
        }
        else if( typeString.Equals("ItemSuperGodStoneGacha") ){
            return TGEnums.AchievementType.ItemSuperGodStoneGacha;
        }
        else if( typeString.Equals("ItemGodStoneGacha") ){
            return TGEnums.AchievementType.ItemGodStoneGacha;
        }
        else if( typeString.Equals("AccountLevel") ){
            return TGEnums.AchievementType.AccountLevel;
        }
        else if( typeString.Equals("FormationMaster") ){
            return TGEnums.AchievementType.FormationMaster;
        }
        else if( typeString.Equals("HeroStory") ){

            return TGEnums.AchievementType.HeroStory;
        }
        else if( typeString.Equals("HeroStoryClear") ){

            return TGEnums.AchievementType.HeroStoryClear;
        }
        else if( typeString.Equals("ParticularDungeonClearCount") ){
            return TGEnums.AchievementType.ParticularDungeonClearCount;
        }
        else if( typeString.Equals("InstanceDungeonClearCount") ){
            return TGEnums.AchievementType.InstanceDungeonClearCount;
        }
        else if( typeString.Equals("ParticularHeroGain") ){
            return TGEnums.AchievementType.ParticularHeroGain;
        }
        else if( typeString.Equals("ParticularHeroPromote") ){
            return TGEnums.AchievementType.ParticularHeroPromote;
        }
        else if( typeString.Equals("ParticularRaidClear") ){
            return TGEnums.AchievementType.ParticularRaidClear;
        }
        else if( typeString.Equals("DailyQuestComplete") ){
            return TGEnums.AchievementType.DailyQuestComplete;
        }

        // Unrecognised text does not fail: it becomes HeroUpgrade, so after loading a misspelt
        // Condition cannot be told apart from a real HeroUpgrade one.
        return TGEnums.AchievementType.HeroUpgrade;
    }

    /// <summary>
    /// 列挙データ
    /// </summary>
    private TGEnums.MailType GetMailType( string typeString )
    {
        // Maps a reward's Type element text to a MailType by exact, case-sensitive match.
        if( typeString.Equals("None") ){
            return TGEnums.MailType.None;
        }
        else if( typeString.Equals("Gold") ){
            return TGEnums.MailType.Gold;
        }
        else if( typeString.Equals("SuperGodStone") ){
            return TGEnums.MailType.SuperGodStone;
        }
        else if( typeString.Equals("GodStone") ){
            return TGEnums.MailType.GodStone;
        }
        else if( typeString.Equals("Item") ){
            return TGEnums.MailType.Item;
        }
        else if( typeString.Equals("Hero") ){
            return TGEnums.MailType.Hero;
        }
        else if( typeString.Equals("Friend") ){
            return TGEnums.MailType.Friend;
        }
        else if( typeString.Equals("DarkToken") ){
            return TGEnums.MailType.DarkToken;
        }
        else if( typeString.Equals("LightToken") ){
            return TGEnums.MailType.LightToken;
        }
        else if( typeString.Equals("FireToken") ){
            return TGEnums.MailType.FireToken;
        }
        else if( typeString.Equals("AquaToken") ){
            return TGEnums.MailType.AquaToken;
        }
        else if( typeString.Equals("EarthToken") ){
            return TGEnums.MailType.EarthToken;
        }

        // Unmatched text gives None, the same as an explicit "None".
        return TGEnums.MailType.None;
    }

    /// <summary>
    /// 列挙データ
    /// </summary>
    private TGEnums.Missiontypes GetMissiontypes( string typeString )
    {
        // Maps the record's Type element text; "NA" has its own value and is not the fallback.
        if( typeString.Equals("Daily") ){
            return TGEnums.Missiontypes.Daily;
        }
        else if( typeString.Equals("Weekly") ){
            return TGEnums.Missiontypes.Weekly;
        }
        else if( typeString.Equals("Achievement") ){
            return TGEnums.Missiontypes.Achievement;
        }
        else if( typeString.Equals("Event") ){
            return TGEnums.Missiontypes.Event;
        }
        else if( typeString.Equals("NA") ){
            return TGEnums.Missiontypes.NA;
        }

        // Text matching none of the five names gives Daily, so an unknown type behaves like an
        // explicit "Daily".
        return TGEnums.Missiontypes.Daily;
    }

    #region テーブルデータクラス

    /// <summary>
    /// データ
    /// </summary>
    [System.Serializable]
    public class Achievement
    {
        /// <summary>
        /// String fields start empty and numeric ones at -1. LoadAsset overwrites a field only when
        /// its attribute or element is present, so these defaults are what an absent value reads
        /// as.
        /// </summary>
        public string Desc = string.Empty;
        /// <summary>
        /// Enum fields have no initializer, so a missing element leaves the enum's zero value
        /// rather than whatever fallback the matching helper would return.
        /// </summary>
        public TGEnums.AchievementCategory Category;
        public TGEnums.AchievementType Condition;
        public string Icon = string.Empty;
        /// <summary>
        /// Key for the lookup dictionary. A missing attribute keeps -1. Records sharing a key all
        /// stay in the list, but only the first is reachable through GetAchievement.
        /// </summary>
        public int Index = -1;
        /// <summary>
        /// True only when the IsFixed attribute reads TRUE in any letter case.
        /// </summary>
        public bool IsFixed;
        public string Name = string.Empty;
        public string NameSID = string.Empty;
        public int ParentMission = -1;
        public int Priority = -1;
        public TGEnums.Missiontypes Type;
        /// <summary>
        /// One entry per Value child element, in document order; a Value element with empty text
        /// adds -1.
        /// </summary>
        public List<int> Values = new List<int>();

        /// <summary>
        /// Replaced as a whole when a Reward element is read, so without one, Count and ID stay at
        /// -1.
        /// </summary>
        public sReward Reward = new sReward();
        [System.Serializable]
        public class sReward
        {
            public int Count = -1;
            public int ID = -1;
            public TGEnums.MailType Type;
        }
    }
    #endregion

    /// <summary>
    /// データリスト
    /// </summary>
    public List<Achievement> m_Achievements = new List<Achievement>();

    /// <summary>
    /// データ取得用ディクショナリ
    /// </summary>
    private Dictionary<int, Achievement> m_AchievementsDict = new Dictionary<int, Achievement>();

    /// <summary>
    /// インスタンス取得
    /// </summary>
    public static TGAchievementsTable Instance { get { return _instance; } }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public TGAchievementsTable()
    {
        // Each construction overwrites the shared static, so Instance returns the latest table
        // created, or null before any exists.
        _instance = this;
    }

    /// <summary>
    /// データ列参照
    /// </summary>
    public Dictionary<int, Achievement> Achievements
    {
        // Hands out the live dictionary rather than a copy, so changes made through it alter what
        // GetAchievement returns until the next ResetDictionary.
        get { return m_AchievementsDict; }
    }

    /// <summary>
    /// データ取得
    /// </summary>
    public Achievement GetAchievement( int Index )
    {
        Achievement data = null;
        // A missing key gives null instead of throwing, so callers need to check the result.
        if( !m_AchievementsDict.TryGetValue( Index , out data ) )
        {
            return null;
        }
        return data;
    }

    #region テーブルデータ生成関連
    /// <summary>
    /// ディクショナリ再設定
    /// </summary>
    public override void ResetDictionary()
    {
        // Clearing first drops entries whose records have left the list since the last rebuild.
        m_AchievementsDict.Clear();
        foreach( Achievement t in m_Achievements )
        {
            // A duplicate Index is skipped, so the earliest record in list order wins. Because the
            // base asset loads before the numbered ones, the base file's entry takes precedence.
            if( m_AchievementsDict.ContainsKey( t.Index ) ){
            }
            else
            {
                m_AchievementsDict.Add( t.Index , t );
            }
        }
    }

    public override void PopulateDataTable()
    {
        // Clearing the list makes a repeated call replace the data instead of appending to it. The
        // dictionary is not touched here and keeps the old records until ResetDictionary runs.
        m_Achievements.Clear();
        UnityEngine.Object table = TGLoader.Load( "Table/achievements" , "txt" );
        // The double negation uses UnityEngine.Object's bool conversion, which is true only for a
        // live, non-null object. A missing base asset is skipped, and the numbered assets are
        // still tried.
        if( !!table ){
            LoadAsset( table as TextAsset );
        }
        // Numbered assets start at 1 and are read until the first gap. With achievements_1 and
        // achievements_2 present, the loop loads both, gets null for achievements_3 and stops, so
        // an achievements_4 beyond that gap is never read.
        int cnt = 1;
        while( true )
        {
            table = TGLoader.Load("Table/achievements_"+cnt.ToString() , "txt"  );
            if( table == null )
                break;

            // Each file's records are appended after those of earlier files, which sets the
            // precedence ResetDictionary applies to duplicate keys.
            LoadAsset( table as TextAsset );
            cnt++;
        }
    }

    private void LoadAsset( TextAsset xmlTextAsset )
    {
        XmlDocument xmlDoc = TGXmlReader.loadXml( xmlTextAsset );
        // Only direct children of the root element are examined, and any element not named
        // Achievement is skipped.
        foreach( XmlNode xmlNode in xmlDoc.DocumentElement.ChildNodes )
        {
            if( xmlNode.Name.Equals( "Achievement" ) )
            {
                // A fresh record per element, so fields absent from this element keep the class
                // defaults instead of values from the previous record.
                Achievement newData = new Achievement();

                //　属性値を取り出す
                if( xmlNode.Attributes[ "Desc" ] != null ){
                    newData.Desc = xmlNode.Attributes[ "Desc" ].Value;
                }
                if( xmlNode.Attributes[ "Index" ] != null ){
                    // TryParse overwrites this -1 and writes 0 when the text is not an integer, so
                    // an Index of "abc" becomes 0, not -1.
                    newData.Index = -1;
                    int.TryParse( xmlNode.Attributes[ "Index" ].Value != null ? xmlNode.Attributes[ "Index" ].Value : "-1" , out newData.Index );
                }
                if( xmlNode.Attributes[ "IsFixed" ] != null ){
                    // Upper-casing before the comparison accepts "true", "True" or "TRUE"; any
                    // other text, including "1", gives false.
                    newData.IsFixed = xmlNode.Attributes[ "IsFixed" ].Value.ToUpper().Equals("TRUE");
                }
                if( xmlNode.Attributes[ "Name" ] != null ){
                    newData.Name = xmlNode.Attributes[ "Name" ].Value;
                }
                if( xmlNode.Attributes[ "NameSID" ] != null ){
                    newData.NameSID = xmlNode.Attributes[ "NameSID" ].Value;
                }
                if( xmlNode.Attributes[ "ParentMission" ] != null ){
                    // Same parse as Index: text that is not an integer leaves 0. Priority below
                    // behaves the same way.
                    newData.ParentMission = -1;
                    int.TryParse( xmlNode.Attributes[ "ParentMission" ].Value != null ? xmlNode.Attributes[ "ParentMission" ].Value : "-1" , out newData.ParentMission );
                }
                if( xmlNode.Attributes[ "Priority" ] != null ){
                    newData.Priority = -1;
                    int.TryParse( xmlNode.Attributes[ "Priority" ].Value != null ? xmlNode.Attributes[ "Priority" ].Value : "-1" , out newData.Priority );
                }

                // Child elements may come in any order. Each recognised name sets its field, and a
                // repeated name other than Value overwrites what the earlier one set.
                foreach( XmlNode dataNode in xmlNode.ChildNodes )
                {
                    if( dataNode.Name.Equals( "Category" ) ){
                        newData.Category = GetAchievementCategory( dataNode.InnerText );
                    }
                    else if( dataNode.Name.Equals( "Condition" ) ){
                        newData.Condition = GetAchievementType( dataNode.InnerText );
                    }
                    else if( dataNode.Name.Equals( "Icon" ) ){
                        newData.Icon = dataNode.InnerText;
                    }
                    else if( dataNode.Name.Equals( "Reward" ) )
                    {
                        // Reward sub-elements fill a new object that replaces the default only
                        // after all of them are read; sub-elements not named Count, ID or Type are
                        // ignored.
                        Achievement.sReward Reward = new Achievement.sReward();
                        foreach( XmlNode RewardNode in dataNode.ChildNodes )
                        {
                            if( RewardNode.Name.Equals( "Count" ) ){
                                Reward.Count = -1;
                                // A non-numeric Count becomes 0 through TryParse, not the -1 set
                                // above; ID below behaves the same way.
                                int.TryParse( RewardNode.InnerText != null ? RewardNode.InnerText : "-1" , out Reward.Count );
                            }
                            else if( RewardNode.Name.Equals( "ID" ) ){
                                Reward.ID = -1;
                                int.TryParse( RewardNode.InnerText != null ? RewardNode.InnerText : "-1" , out Reward.ID );
                            }
                            else if( RewardNode.Name.Equals( "Type" ) ){
                                Reward.Type = GetMailType( RewardNode.InnerText );
                            }
                        }
                        newData.Reward = Reward;
                    }
                    else if( dataNode.Name.Equals( "Type" ) ){
                        newData.Type = GetMissiontypes( dataNode.InnerText );
                    }
                    else if( dataNode.Name.Equals( "Value" ) ){
                        // Empty text stores -1. Other text goes through int.Parse, so it has to be
                        // a whole number or the load throws.
                        newData.Values.Add( dataNode.InnerText == null || dataNode.InnerText.Equals( string.Empty) ? -1 : int.Parse( dataNode.InnerText ) );
                    }
                }

                // Records are kept even without an Index attribute, so ResetDictionary can index
                // such a record under -1.
                m_Achievements.Add( newData );
            }
        }
    }
    #endregion

    #region その他

    // ベクトル型文字列変換
    private Vector2 GetVector2( string data )
    {
        // Splits on commas. The first component has no fallback and is parsed with the current
        // culture's number format; a missing or empty later component becomes 1.0, so "3" gives
        // (3, 1).
        string[] Datas = data.Split( new char[]{ ','} );
        Vector2 Vec = new Vector2( float.Parse( Datas[0] ) , ( Datas.Length > 1 && string.IsNullOrEmpty(Datas[1]) == false ) ? float.Parse( Datas[1] ) : 1.0f  );
        return Vec;
    }

    private Vector3 GetVector3( string data )
    {
        // Same rules with three components: "2,,5" yields (2, 1, 5) because the empty middle part
        // defaults to 1.
        string[] Datas = data.Split( new char[]{ ','} );
        Vector3 Vec = new Vector3( float.Parse( Datas[0] ) , 
                                   ( Datas.Length > 1 && string.IsNullOrEmpty(Datas[1]) == false ) ? float.Parse( Datas[1] ) : 1.0f ,
                                   ( Datas.Length > 2 && string.IsNullOrEmpty(Datas[2]) == false ) ? float.Parse( Datas[2] ) : 1.0f );
        return Vec;
    }

    private Vector4 GetVector4( string data )
    {
        // Components past the end of the text also default to 1.0, so "0.5,2" gives (0.5, 2, 1,
        // 1); parts beyond the fourth are ignored.
        string[] Datas = data.Split( new char[]{ ','} );
        Vector4 Vec = new Vector4( float.Parse( Datas[0] ) , 
                                   ( Datas.Length > 1 && string.IsNullOrEmpty(Datas[1]) == false ) ? float.Parse( Datas[1] ) : 1.0f ,
                                   ( Datas.Length > 2 && string.IsNullOrEmpty(Datas[2]) == false ) ? float.Parse( Datas[2] ) : 1.0f ,
                                   ( Datas.Length > 3 && string.IsNullOrEmpty(Datas[3]) == false ) ? float.Parse( Datas[3] ) : 1.0f );
        return Vec;
    }

    #endregion
}
