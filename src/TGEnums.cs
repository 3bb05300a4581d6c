using UnityEngine;
using System.Xml.Serialization;
using System.IO;//Stream, StreamReader, Path, File
using System;
using UnityEngine.UI;
/// <summary>
/// Holds only nested enum types, so its members are named as TGEnums.X; deriving from MonoBehaviour
/// adds no behaviour to them.
/// </summary>
public class TGEnums : MonoBehaviour
{
	/// <summary>
	/// Unnumbered enums count from zero in declaration order, so inserting a member mid-list shifts
	/// every later value and changes any stored or serialized integer.
	/// </summary>
	public enum AITypes
    {
        Normal,
        Smart,
        Heal
    }
    public enum AchievementCategory
    {
        None,
        Combat,
        Growth,
        Equipment,
        Social,
    }

    /// <summary>
    /// Values are positional; new achievement kinds belong at the end so existing numeric values
    /// keep their meaning.
    /// </summary>
    public enum AchievementType
    {
        HeroUpgrade,
        HeroPromote,
        HeroFormation,
        ItemUpgrade,
        ItemLevelup,
        HeroFriendship,
        HeroGetRarity4,
        HeroGetRarity5,
        HeroGetRarity6,
        HeroGetRarity7,
        PartyUpper3,
        PartyUpper4,
        PartyUpper5,
        ItemGetRarity2,
        ItemGetRarity3,
        ItemGetRarity4,
        ItemGetRarity5,
        ItemGetRarity6,
        ItemGetRarity7,
        ScenarioClear,
        ArenaWin,
        ArenaLose,
        RaidComplete,
        StageClear,
        StageComplete,
        InstanceStageComplete,
        DailyMissionClear,
        WeeklyMissionClear,
        GainGold,
        HeroSuperGodStoneGacha,
        HeroGodStoneGacha,
        ItemSuperGodStoneGacha,
        ItemGodStoneGacha,
        AccountLevel,
        FormationMaster, //진형 마스터
		HeroStory,
        HeroStoryClear,
        ParticularDungeonClearCount,
        InstanceDungeonClearCount,
        ParticularHeroGain,
        ParticularHeroPromote,
        ParticularRaidClear,
        DailyQuestComplete,
    }

    public enum AddEffectTarget
    {
        Self,
        Target,
        AllyEntireness,
        FoeEntireness
    }
    public enum AttrTypes
    {
        Fire,
        Aqua,
        Earth,
        Dark,
        Light,
        Default,
        Neutral,
    }
    public enum BoostItemTypes
    {
        HeroExp,
        EquipmentExp,
        FormationExp,
        Gold,
        Drop,
        FriendShip,
        AllExpPlusFriendShip,
        All
    }
    public enum BossTileTypes
    {
        Single,
        Entireness
    }
    public enum CharAniCtrlTypes
    {
        Legacy,
        TOGBeta,
        Single,
    }

    public enum CharFormationTypes
    {
        None,
        Knight,
        Warrior,
        Assassin,
        Archer,
        Magician,
        Priest,
        Front,
        Middle,
        Rear,
        All,
    }
    public enum CharGradeTypes
    {
        Normal,
        Rare
    }

    public enum CharGrowthTypes
    {
        None,
        Linear, //Linear
        /// <summary>
        /// The Log curve as written peaks at level 9 or 10 (9 * 10 = 90) and reaches zero at level
        /// 19.
        /// </summary>
        Log,     //return level * (19 - level);
        Exp, //Exp table
    }

    /// <summary>
    /// Job codes of the character table (Job), tens apart: Knight 10 ... Cleric 60.
    /// </summary>
    public enum CharJobTypes
    {
        Knight = 10,
        Warrior = 20,
        Thief = 30,
        Archer = 40,
        Wizard = 50,
        Cleric = 60,
    }
    public enum CharPrefabTypes
    {
       
        /// <summary>
        /// Native covers both the 3D and 2D MonoBehaviour prefabs.
        /// </summary>
        Native, //3D MonoBehaviour, 2D MonoBehaviour
        Native3D,
        /// <summary>
        /// Kept so that SpineF keeps the value 3.
        /// </summary>
        Spine,  //Do not use it anymore.
        SpineF, //spine edge 2d~
    }

    public enum CharRoleTypes
    {
        NA,
        Tanker,
        Dealer,
        Supporter,
    }
    public enum CharStanceTypes
    {
        Defence,
        Immersing,
        Concentration,
    }
    public enum ChatType
    {
        System,
        Normal,
        Item,
        Hero,
        Warning,
    }

    public enum ComboBonusType 
    {
        NA,
        SP,
        CoolReset,
        Redo,
    }

    public enum ContEffAccumTypes
    {   //각 카운팅 방식
        Accum,     //효과마다 복용용량이 다르니까, 즉 가산 : ex) 도트
        TurnReset, //특정 턴으로 초기화 : ex) 독 , 빙결                                     
        TurnAdd,   //계속 쌓임 : ex) 독? 기절? 등등
    }

    public enum ContEffApplyingTextTypes
    {
        Negative,
        Positive,
        Charge,
        None,
    }

    public enum ContEffCalcTypes
    {                     //계수의 곱으로 도출 방식
        TargetMultiply,
        CasterMAG,
        CasterATK,
        Plus
    }

    public enum ContEffTypes
    {
        /// <summary>
        /// The value field is read as a percentage for DOT and as a fixed per-status amount for
        /// Buff.
        /// </summary>
        DOT,                //value에 백분율로 표시
        Buff,               //value에 상태별로 고정된 값
        /// <summary>
        /// Members marked unused still keep their place so later members keep their values.
        /// </summary>
        Stunned,            //기절 ##未使用
        Entangle,           //속박 ##未使用
        Shield,             //보호막 (dead end)##未使用
        Frozen,             //빙결 ##未使用
        Summon,             //소환 탄트??
        Morph,              //변신
        ModifySkill,        //스킬 발동 조건상태이상
        Confusion,          //혼란 ##未使用
        Silence,            //봉인 (계승 티켓 정의에 봉인이나, 침묵이 poison속성의 악성 디버프로 충돌이 나 봉인을 침묵으로 대체) 
        Counter,            //반격 ##未使用
        Defence,            //방어
        Fence,              //울타리(받는 대미지의 일정만큼 무효화) ##未使用
        Immune,             //일부무효
        AllImmune,          //상태이상 무효
        Charge,             //차지
        DotHeal,            //힐링 도트
        Taunt,              //도발?
        BloodSucking,       //기본공격에 HP흡수 ##미사용
        DOTinfection,
        Ignition,
        Chaos,
    }

    public enum ConteffCategory
    {
        None,
        Weak,
        Slow,
        Dot,
        Bind,
        AttackAura,
        DefenceAura,
        ActAura,
        VitalRoar,
        ArmorShield,
        Taunt,
        CriticalAura,
        Frozen,
        AttackDecrease,
        DefenceDecrease,
        Curse,
        Frostbite,
        Blooding,
        Burn,
        Poison,
        MassPoison,
        Ignition,
        DotHeal,
        Fear,
        Sleep,
        Stun,
        Immune,
        AllImmune,
        Morph,
        Darkness,
        Lightning,
        Chaos,
        Charmed,
        Bless,
        Silence,
        ItemATK,
        ItemDEF,
        ItemHP,
        ItemACT,
        Skill,
        Vampiric,
    }

    /// <summary>
    /// The job codes of CharJobTypes under the names the hero filters use.
    /// </summary>
    public enum Jobs
    {
        Knight = 10,
        Warrior = 20,
        Assassin = 30,
        Archer = 40,
        Wizard = 50,
        Cleric = 60,
    }
    public enum TORVATRAAccountType
    {
        WEB,
        MOBILE,
        UNKNOWN
    }

    public enum DungeonDifficulty
    {
        Easy,
        Normal,
        Hard,
        Hero,
        Abyss,
        Legend,
		All,
    }
    /// <summary>
    /// Explicit values fix these numbers regardless of declaration order.
    /// </summary>
    public enum DungeonSID
    {
        Daily = 0,
        Event = 1,
        Monthly = 2,
        TimeAttack = 3,
        Raid = 4,
    }
    public enum DungeonTypes
    {
        Arena,
        Normal, //Just stage
        Instance,//Instance dungeon that enter by stage dungons.
        Raid,
        Roaming,
        Event,
        Quest,
        Dev,
        Singleraid,
    }

    public enum EffectOtherSideMethods
    {
        None,
        Flip,
        Rotation,
        RotationByPot,
    }
    public enum EffectTypes
    {
        NA,
        SLOW,
        FAST,
        PURIFY,
        BUFF,
        HEAL,
        BLOODSUCKING
    }

    /// <summary>
    /// Explicit values pin each category's number; NA = 13 sits after the last real category.
    /// </summary>
    public enum EquipItemCategory
    {
        OneHandSword = 0,
        TwoHandSword = 1,
        Knuckle = 2,
        Dagger = 3,
        Bow = 4,
        Gun = 5,        
        Mace = 6,
        Wand = 7,
        LightArmor = 8,
        HeavyArmor = 9,
        Bracelet = 10,
        Ring = 11,
        Amulet = 12,        
        NA = 13,
    }
    /// <summary>
    /// NA stands in for an unequipped part and is also what gets stored when nothing is equipped.
    /// </summary>
    public enum EquipItemPartTypes
    {   ///<summary>
        ///Arms = 25, 일반 item = 0
        ///</summary>
        Arms = 0,
        ///<summary>
        ///Armor = 26, 일반 item = 1
        ///</summary>
        Armor,
        ///<summary>
        /// 일반 item = 2
        ///</summary>
        Pendant,
        /// <summary>
        /// 일반 item = 3
        /// </summary>
        Ring,
        /// <summary>
        /// 미착용시 표기를 대신한다.
        /// 또한, 미장착시 저장되는 equippart를 구분하기 위해 별도로 두었다.
        /// </summary>
        NA,     
        /// <summary>
        /// All follows NA, so it takes the value 5.
        /// </summary>
        All,
        Weapon = Arms,
    }

    public enum EventDungeonList
    {
        /// <summary>
        /// Each weekday gets its own block of 100 ids; End = 7799 closes the range started by
        /// Sunday = 7700.
        /// </summary>
        Monday = 7100,
        Tuesday = 7200,
        Wednesday = 7300,
        Thursday = 7400,
        Friday = 7500,
        Saturday = 7600,
        Sunday = 7700,
        End = 7799
    }

    public enum FieldObjAreaScaleTypes
    {
        Small,
        Normal,
        Large,
        Road,
        NA,
    }
    public enum FormationTypes
    {
        Single,
        Raid,
    }

    public enum GoodsTypes
    {
        /// <summary>
        /// Explicit values keep Item at 0 and Resource at 1.
        /// </summary>
        Item = 0,
        Resource = 1,
    }
    public enum HealAddTypes
    {
        Stat,
        Ratio,
    }

    public enum HolyTowerBuffs
    {
        ADDGOLD,
        ADDGODSTONE,
        ADDSUPERGODSTONE,
        ADDFRIENDSHIPONE,
        ADDFRIENDSHIPALL,
        ADDAP,
        ADDBP,
        ADDGOLDBUFF,
        ADDEXPBUFF,
        ADDDROPRATE,
    }

    public enum HolyTownBuildingType
    {
        Resources,
        Function,
        Support,
        Production = Resources,
    }

    public enum HolyTownFunctionSelect
    {
        /// <summary>
        /// Zero means no function building is selected.
        /// </summary>
        None = 0,
        Gacha = 1,
        Attribute = 2,
        Training = 3,
        Forge = 4,
        Raid = 5,
        Reverence = 6,
    }

    public enum HolyTownSupportSelect
    {
        /// <summary>
        /// Zero means no support building is selected.
        /// </summary>
        None = 0,
        FriendStorage = 1,
        EquipmentStorage = 2,
        MaterialStorage = 3,
        FatalSkill = 4,
        Population = 5,
    }
    public enum IntensityAdjTypes
    {
        Abs,    //aboslutely   절댓값
        Multiply,//multiplely  적용
    }
    public enum ItemTypes
    {
        /// <summary>
        /// The trailing numbers note matching categories in another item classification.
        /// </summary>
        Spirit,             //<! 일반 아이템 = 21
        JobMatterial,       //<! 일반 아이템 = 7
        Crone,              //<! 일반 아이템 = 22
        Token,              //보급형 토큰
        Using,              //사용형아이템
        BattleUsing,        //전투사용형
        Currency,           //< 일반 아이템 = 19, 화폐 = 18
        Equipment,          //<! 장비 = 20
        Quest,              //퀘스트 아이템         
        Goods,              //상점전용 아이템 교환 = 26
        GetOver,            //장비 리미트 돌파재료 아이템
        Jewel,              //보석
        Ticket,             //티켓
        All,
    }
    public enum ItemUseTypes
    {
        BoostItem,
        Scout,
        ItemGacha,
        APoint,
        BPoint,
        EPoint,
        APpointPercent,
        BPpointPercent,
        APpointADD,
        BPpointADD,
        RandomBox,
        IPInfinite,
        NA,
    }
    public enum LeaderSkillTypes
    {
        /// 삼위일체, 연쇄 작용, 유대, 치명적 복수
        NA,

        /// 사전트라라, 에피솔라메토, 히아루짐
        AttrAqua,

        /// 클로이스터, 에라즈뮤스, 엠파스
        AttrDark,

        /// 코모노드, 그라노발스, 데린쿠유
        AttrEarth,

        /// 호르크스, 사노라마하, 랜즈잔
        AttrFire,

        /// 호알루쿰루, 운와일드티, 카루마에루구
        AttrLight,

        /// 만화경
        All
    }
    public enum LinkEffectType
    {
        NA,
        Transition,
        PowerUp,
        Add,
    }

    public enum LoginEventType
    {
        Start,
        Daily,
        Event,
    }
    public enum LoginRewardType
    {
        Hero,
        Item,
        Gold,
        GodStone,
        SuperGodStone,
        Char,
    }

    /// <summary>
    /// stage node로부터 루팅 소스가 어디서부터 나오는지에 대한 구분을 짓는다.
    /// </summary>
    public enum LootSetType
    {
        Loot,
        Hero,
    }

    public enum MDungeonLinkDirType
    {
        Left,
        Right,
        Top,
        Bottom,
        NA,
    }

    public enum MailType
    {
        None,
        Gold,
        SuperGodStone,
        GodStone,
        Item,
        Hero,
        Friend,
        DarkToken,
        LightToken,
        FireToken,
        AquaToken,
        EarthToken,
    }
    public enum Missiontypes
    {
        Daily,
        Weekly,
        Achievement,   //업적과 이벤트는 외부에서 달성방식이 주입될예정.
        Event,
        NA,
    }
    public enum MonthType
    {
        None,
        Jan,
        Feb,
        Mar,
        Apr,
        May,
        Jun,
        Jul,
        Aug,
        Sep,
        Oct,
        Nov,
        Dec
    }

    public enum NPCTypes
    {
        /// <summary>
        /// Explicit values keep NPC type numbers stable; Normal (0) is the default and only has
        /// plain dialogue.
        /// </summary>
        Normal = 0,//default. 일반 대사만.
        SellShop = 1,
        SpritAbsorb = 2,
        TransJob = 3,
        Lottery = 4,
		DevLegacyScout = 5,
		DevLegacyUpgrade = 6,
		Portal = 7,
    }
    public enum NodeType
    {
        Entrance,   //Dungeon Point
        Stage,      //Event field / motion / dialog
        StageSet,  //Stage set node 3 stage in one node
        TreasureBox, //Included motion.
        InstanceEntrance,   //instance node
        InstanceExit,   //instance exit node
        WarpTile,   //segment area moving node
        Exit,   //dungeon exit node
        ActionNode,
    }
    public enum PassiveCondition
    {
        Always,
        Kill,
        Die,
        Status,
        Critical,
        HP,
        Hit,
    }
    public enum PassiveType
    {
        ///<summary>
        ///버프 효과를 가짐, 초상화 도움 효과, 갑옷 짧은 일정시간 효과, 정령들의 가호, 천개의 물방울
        ///</summary>
        Buff,
        ///<summary>
        ///그라비티 해머, 얼티메이트 투쿠족, 자비의 검비, 
        ///</summary>
        ReAttack,
        ///<summary>
        ///상태이상 면역
        ///</summary>
        Immune,
        ///<summary>
        ///빙결, 
        ///</summary>
        AddBuff,
        ///<summary>
        ///Heal
        ///</summary>
        Heal,
        ///<summary>
        ///그라치 커튼, 미노타우누스 혼
        ///</summary>
        AddDamage,
        ///<summary>
        ///미노타우누스 혼, 
        ///</summary>
        TurnBonus,
        ///<summary>
        ///궁극기 게이지 획득
        ///</summary>
        GainUlti,
        ///<summary>
        ///약간의 버프 체감 효과
        ///</summary>
        BuffAttack,
        ///<summary>
        ///Heal
        ///</summary>
        FriendHeal,
        ///<summary>
        ///약체화 체감 효과
        ///</summary>
        AddDebuff,
        ///<summary>
        ///timed out
        ///</summary>
        NA,
    }

    public enum PriceCurrencyTypes
    {
        SuperGodStone,
        Gold,
        Spirit,
        KRW,
        USD,
        NA,
    }

    public enum RaidAgroType
    {
        Default,
        Sequential,
        Random,
    }

    public enum RaidList
    {
        /// <summary>
        /// Raid ids start at 7900 and End = 7999 marks the last id in that block.
        /// </summary>
        Sylar = 7900,      
        End = 7999
    }
    public enum RangeAttackFlyingTypes
    {
        Instant,
        Parabola,
        Straight,
        Free,
        Ground,
    }
    public enum Rarity
    {
        /// <summary>
        /// NA = 0 means rarity is unset; real ranks run N = 1 up to UR = 7, so higher means rarer.
        /// </summary>
        NA = 0,
        N,  //Normal
        HN, //High Normal
        R,  //Rare
        HR, //High Rare
        SR, //secret Rare
        SSR,//super secret rare
        UR, //ultra rare
    }
    /// <summary>
    /// Rarity grades of the slot frames, from Normal = 1 up.
    /// </summary>
    public enum RarityTypes
    {
        Normal = 1,
        Mid,
        Superior,
        Heroic,
        Legendary,
        Epic,
    }
    /// <summary>
    /// Production types of holy town buildings with no stock gauge: none (-1) and concert (4).
    /// </summary>
    public enum ResourceType
    {
        Invalid = -1,
        Concert = 4,
    }
    public enum ResourceTypes
    {
        SuperGodStone,
        Gold,
        Spirit,
        Stamina,
    }
    public enum ScheduleEventDungeonType
    {
        Daily,
        Monthly,
        Event,
        Weekly,
    }
    public enum ScheduleEventScheduleType
    {
        Schedule,
        Date,
        TimeAttack,
        Time,
    }

    public enum ScoutType
    {
        SuperGodStone,
        GodStone,
        BlackPearl,
        Brutua,
        /// <summary>
        /// Tutorial is pinned to 5, leaving 4 unassigned after Brutua = 3.
        /// </summary>
        Tutorial = 5,
        Mandole = SuperGodStone,
        Seal = GodStone,
    }

    public enum ShopItemType
    {
        NA,
        /// <summary>
        /// Cash is paid in a real currency, KRW or USD.
        /// </summary>
        Cash, // KRW or USD
        SuperGodStone,
        FreeSuperGodStone,
        Gold,
        APointPercent,
        BPointPercent,
        APointAdd,
        BPointAdd,
        Item,
        BoostItem,
        StorageExceed,
        DarkToken,
        LightToken,
        FireToken,
        AquaToken,
        EarthToken,
        RandomBox,
    }

    public enum ShopType
    {
        NA,
        ItemShop,
        BoostShop,
        StorageExceedShop
    }

    public enum SkillApplyRanges
    {
        ///<summary>
        ///한명에게 직접 적용.
        ///</summary>
        Normal,
        ///<summary>
        ///시전자 위치 기준으로 상하 혹은 좌우 앞뒤 각 1칸에 적용.
        ///</summary>
        Splash,
        ///<summary>
        ///시전자를 중심으로 2칸 앞 or 2줄에 적용
        ///</summary>
        BothSide,
        /// <summary>
        /// 충격파 : 시전자를 중심으로 앞줄까지 적용
        /// </summary>
        ShockWave,
    }

    public enum SkillApplyTypes
    {
        /// <summary>
        /// Zero means no apply type.
        /// </summary>
        NA = 0, 
        Attack,
        Heal,
        Rebirth,
    }

    public enum SkillCastTypes
    {
        Active,
        Passive
    }

    public enum SkillCategorizingTypes
    {
        MeleeAttack,
        RangeAttack,
        Casting,
    }

    /// <summary>
    /// 시전자 목표를 선택하는 방식
    /// </summary>
    public enum SkillContextTypes
    {
        Normal, //normal attack, skill like rogue 
        Ultimate, //slot targeting
    }

    public enum SkillEvaluating
    {   ///###지형보정 대미지의 효율&마검사의 힘&전사의 피어싱
        Plain,
        ///### 짬뽕 지형대미지& 싹쓰리 대미지
        PlainEx,
        ///###법사의 화염 쇼크웨이브
        Bash,
        ///###명궁사 헤드샷
        RngA,
        ///###암살자의 살인
        RngB,
        ///해머
        SupA,
        ///플레이~
        SupB
    }

    public enum SkillFriendlyEffRangeTypes
    {
        Entire,
        Self,
    }

    /// <summary>
    /// 스킬 등급을 분류하는 방법
    /// </summary>
    public enum SkillGradeTypes
    {
        Normal, //normal attack, skill like rogue 
        Ultimate, //slot targeting
    }

    public enum SkillPhaseTypes
    {
        Pre,
        Trunk, //string of 기억지편
        Post, //effect of 기억지편
    }

    public enum SkillTypes
    {
        MeleeAttack,
        RangeAttack,
        Cast,
        ShadowStrike,
        Normal = MeleeAttack,
        MP = MeleeAttack,
        Skill1 = 0,
        Skill2 = 1,
        Skill3 = 2,

    }

    ///<summary>
    ///<para>30fps 한칸</para>
    ///<para> Normal = 6 </para>
    ///<para> Fast = 5 </para>
    ///<para> Fastest = 4 </para>
    ///</summary >
    public enum Speed
    {
        Normal,
        Fast,
        Fastest,
    }

    public enum StatTypes
    {
        NA,
        HP,
        ATK,
        DEF,
        DPEN,
        ACT,
        DAA,
        DAR,
        /// <summary>
        /// CRIT is the probability of a critical hit.
        /// </summary>
        CRIT,//RATE (probability) to critical hit (raw dmg * 2)
        // * 중요 : 크리티컬 대미지 연산의 정책(공식)은 설정이 변동될 수 있으나 구현되었을 시 불변합니다 .
        //  commit멘트 중 : (기존 크리티컬 : 대미지*3 / 일반 대미지 : 항상 1이상 / 대미지에 확률적으로 크리티컬 면역성 검사) 를
        //  (크리티컬 대미지 : 대미지의 1000% / 크리티컬 확률적 대미지 합연산 / 대미지에 확률적으로 크리티컬 면역성 검사) 로 수정
        // ** 전투효과에서 크리티컬이 둔화되는 연산에 대해서 및 연산방식은 추후 패치에서 공개.
        CRITBonus, //RATE (expected amount) to critical hit
        Gold,
        Drop,
        /// <summary>
        /// End sits after the last stat and works as the count of stat types.
        /// </summary>
        End,
    }
    public enum StepSetPlayTypes
    {
        EachTime,
        Once,
    }

    public enum SummonTypes
    {
        DOT,
        NEARCONTEFF,
    }

    public enum TGAccoutPlatform
    {
        GUEST,
        TORVATRA,
        GOOGLE,
        TWITTER,
    }

    public enum TGDevicePlatform
    {
        WebGL,
        WebPlayer,
        Android,
        iOS,
        Win,
        Editor,
        UnKnown,
    }

    public enum TGHelperType
    {
        ///<summary>
        ///Just balancer
        ///</summary>
        Pair,

        ///<summary>
        /// 같이 다님 (Follow some Character
        ///</summary>
        Follow,

        ///<summary>
        ///Final act can be depanded on real time move by follower.
        ///</summary>
        Follower,

        ///<summary>
        ///Just only for stance.
        ///</summary>
        None,
    }

    public enum TargettingApplyTypes
    {   /// <summary>
        /// 한칸에 영향을 줌
        /// </summary>
        Norm,
        /// <summary>
        /// 시전자 위치에 영향을 줌
        /// </summary>
        Self,
        /// <summary>
        /// Norm +Self 
        /// </summary>
        NormAndSelf,
        /// <summary>
        /// 지정한 진영 (8칸)에 영향을 줌
        /// </summary> 
        Entireness,
        /// <summary>
        /// 시전자 기준 같은진형에 있는 캐릭터에 영향을 줌
        /// </summary>
        Row,
        /// <summary>
        /// 시전자 기준 같은 반대 진형에 있는 캐릭터에 영향을 줌
        /// </summary>
        Column,
        /// <summary>
        /// 같은 포지션의 2진형에 영향을 줌
        /// </summary>
        Cross,
        RaidEntireness,
    }

    public enum TargettingDests
    {
        Slot,
        Char,
        /// <summary>
        /// Tomb is a reduced form of Slot.
        /// </summary>
        Tomb //Simplified type of Slot.
    }

    public enum TargettingFactions
    {
        Ally,
        Foe
    }

    public enum TargettingPreviewTypes
    {
        NA,
        Single,
        Row,//line, column잇줄
        Radius,//아우라
        AvailPath,//Move, Teleport
    }

    public enum TimeEventType
    {
        AP,
        BP,
        HeroExp,
        ItemExp,
        FormationExp,
        FriendShip,
        Gold,
        Drop,
    }

    public enum TownGateDir
    {
        SOUTH,
        WEST,
        NORTH,
        EAST,
        END,
    }

    public enum TranscendType
    {
        Normal,
        LuckOnly,
    }

    /// <summary>
    /// Main scenario quest progress at which tutorial steps end: before the intro, chat opens,
    /// the holy town opens (the tutorial keeps it shut below 3500).
    /// </summary>
    public enum TutorialStep
    {
        IntroBefore = 0,
        IsHolyTownActive = 3500,
        IsChatActive = 7010,
    }

    /// <summary>
    /// Battle voice numbers of a hero's voice set: hit by a critical (emCalled to emSurprised) and
    /// landing one (emVict).
    /// </summary>
    public enum VoiceType
    {
        emCalled = 25,
        emSurprised = 26,
        emVict = 27,
    }
}
