/*
 * Holds game-wide constants and mutable statics, such as server and version settings, tutorial
 * flags, item and job ids, party limits, layer and render-queue numbers, sound ids and shader
 * names, plus helpers that act on them. InitData must run once a screen exists: it derives the UI
 * working size from the aspect ratio, caches shader property ids (all -1 before that) and looks up
 * the Widget_Center object. ResetMainCamera records the main camera's culling and event masks so
 * that ToggleMainRender can blank the view and later restore it. SaveParty sends every encrypted
 * party slot to the server, and its reply handler reloads party characters and raises formation
 * achievements by the party's lowest rarity.
 */
using System;
using UnityEngine;

/// <summary>
/// 게임전체로 공용적으로 사용되는 전역변수
/// </summary>
public class TGGlobal
{
    public const int INVALID_INDEX = -1;                // 유효하지 않은 인덱스값

    public const int RaidOpenLevel = 10;            //레이드 개방 레벨
                                                    #region 버전
    public enum TGServerType
    {
        KAMIHORA,
        SINHORA_TEST,
        SINHORA_STAGING,
        AMAZON,
        TOG_SERVER,
        NARO_SERVER,
        LOCAL_SERVER,
        MRH_SERVER,
        AWS,
        MINONO_TEST,
        MINONO_STAGING,
        KAMIHORA_SERVER
    }

    /// <summary>
    /// Character rarities as the character table numbers them, Normal = 1 up to Ultimate = 7
    /// (TGEnums.Rarity N to UR).
    /// </summary>
    public enum Definition
    {
        Normal = 1,
        HalfRare,
        Rare,
        HalfEpic,
        Epic,
        Legend,
        Ultimate
    }

    /// <summary>
    /// Plain static fields, not constants, so any code can change the server target and version
    /// strings at runtime.
    /// </summary>
    public static TGServerType ServerType = TGServerType.TOG_SERVER;

    public static string ServerVersion = "1.4.0.2";
    public static string ClientVersion = "1.4.0.2";
    public static bool BETAVersion = false;
    #endregion

    // 튜토리얼 관련 변수
    public static bool isStep2Open = true;
    public static bool isStep3Open = false;
    public static Int32 TutorialStep = (Int32)TGEnums.TutorialStep.IntroBefore;             // 공통 튜토리얼 단계
    public static Int32 IsChatActive = (Int32)TGEnums.TutorialStep.IsChatActive;             // 채팅 활성화
    public static Int32 IsHolyTownActive = (Int32)TGEnums.TutorialStep.IsHolyTownActive;             // 홀리타운 활성화

    /// <summary>
    /// These are static fields rather than constants; SuperGodStoneIndex and GodStoneIndex hold the
    /// same values as the ItemSuperGodStone and ItemGodStone constants below.
    /// </summary>
    public static int CroneIndex = 1;
    public static int SuperGodStoneIndex = 3;
    public static int GodStoneIndex = 4;
    public static int DarkTokenIndex = 5;
    public static int LightTokenIndex = 6;
    public static int FireTokenIndex = 7;
    public static int AquaTokenIndex = 8;
    public static int EarthTokenIndex = 9;

    public const int RaidSylarStagePrefab = 902;            //질라르
    public const int RaidIzacStagePrefab = 904;             //이젝
    public const int RaidGaillerStagePrefab = 905;          //하이랑키
    public const int RaidLarspirasStagePrefab = 906;        //라스피라스
    public const int RaidVallorionStagePrefab = 907;        // 샤르디오스

    public static int MaxSingleParty = 5;
    /// <summary>
    /// C# static initializers run in text order, so MaxParty reads MaxSingleParty's 5 only because
    /// it is declared after it; moving it above would give 0. SaveParty sizes its slot array from
    /// this value.
    /// </summary>
    public static int MaxParty = TGGlobal.MaxSingleParty;
    public static int MaxSlots = 9;
    public static int MaxMember = 6;
    public static int MaxSpawnFeed = 10;
    public static int PartyRowNum = 3;
    public static int PartyColNum = 3;
    public static int DefaultSingleFormation = 1;

    /// <summary>
    /// Read from the rarity enum's top member, so adding a higher rarity there moves this cap with
    /// it.
    /// </summary>
    public static int MaxRarity = (int)TGEnums.Rarity.UR;           // 캐릭터 최대 랭크
    public static int MaxBiography = 5;         // 최대 회상 회수
    public static int MaxHolytownGoods = 6;      // 주문의 성최대 구매가능 아이템 개념

    public static int BattleFieldNodeOffset = 0;
    public static int GlobalActTime = (int)(100.0f * 1.0f);
    public static float DialogCloseTime = 5.0f;

    /// <summary>
    /// Ordered from BG_BACK at 2000 down to INTRO at -2000, with backgrounds positive, SKILL_EFFECT
    /// at 0 and UI and front layers negative.
    /// </summary>
    public enum Depth
    {
        BG_BACK = 2000,
        BG_DIST = 1800,
        SLOT = 1200,
        CHARACTER = 600,
        SKILL_EFFECT = 0,
        UIBUTTONS = -1600,
        BG_FRONT = -1900,
        INTRO = -2000,
    }

    public const int JobKnight = 10;
    public const int JobWarrior = 20;
    public const int JobThief = 30;
    public const int JobArcher = 40;
    public const int JobWizard = 50;
    public const int JobCleric = 60;

    public const int ItemGold = 1;
    public const int ItemSuperGodStone = 3;
    public const int ItemGodStone = 4;
    public const int ItemWood = 9001;

    public static float DefaultScreenWidth = 1280;
    public static float DefaultScreenHeight = 720;
    /// <summary>
    /// Computed once from the two fields above at type initialization: 1280 / 720 ≈ 1.778. InitData
    /// compares the device ratio against it.
    /// </summary>
    public static float DefaultScreenRatio = DefaultScreenWidth / DefaultScreenHeight;
    /// <summary>
    /// Zero until InitData fills them from the screen size.
    /// </summary>
    public static float UIActiveWidth = 0;
    public static float UIActiveHeight = 0;
    /// <summary>
    /// Both stay 1 until InitData; on a 1080-pixel-high screen they become 720/1080 ≈ 0.667 and
    /// 1080/720 = 1.5.
    /// </summary>
    public static float DefaultScreenPerScreen = 1;
    public static float ScreenPerDefaultScreen = 1;
    public static float PixelToUnit = 36;

    /// <summary>
    /// The zoom values are negative, so each Max is the less negative bound, for example -60
    /// against -100.
    /// </summary>
    public static float PerspectiveZoomSizeMax = -60f;
    public static float PerspectiveZoomSizeMin = -100f;
    public static float PerspectiveHolyTownZoomSizeMin = -150f;
    public static float DefaultZoomSize = -100f;
    public static float PerspectiveRaidZoomSizeMin = -200;
    public static float PerspectiveRaidZoomSizeMax = -150;

    public static float PartyCharacterScale = 0.8f;
    public static int BoostItemCount = 10;

    public static int RaidCorpsCount = 4;
    public static int InsDungeonNodeMax = 6;

    public static Vector3 EventMarkOffset = Vector3.up * 80f;

    public static int LevelCenterPositon = 13;
    public static int LevelLineNumber = 3;

    public static int MaxSkillNum = 3;
    public static int MaxEquipPartsNum = 3;

    public static int KailCharacterIndex = 25050011;

    /// <summary>
    /// Each mask below is 1 shifted by its layer number; changing a layer field without its mask
    /// leaves the pair out of step.
    /// </summary>
    public static int DefaultColliderLayerMask = (1 << 0);

    public static int CharacterLayer = 12; // 캐릭터
    public static int GeometryColliderLayer = 14;
    public static int GeometryColliderLayerMask = (1 << 14); // 지형(Terrain)

    public static int WorldNodeColliderLayer = 17; // 노드트리거 
    public static int WorldNodeColliderLayerMask = (1 << 17);

    public static int TownBuildingTriggerLayer = 18; // 타운건물 트리거
    public static int TownBuildingTriggerLayerMask = (1 << 18);

    public static int HolyTownSelectColliderLayer = 23; // 홀리타운 셀렉트 트리거
    public static int HolyTownSelectColliderLayerMask = (1 << 23);

    public static int ScrollAreaLayer = 30; // 스크롤 가능 영역 화장
    public static int ScrollAreaLayerMask = (1 << 30);

    public static int CameraColliderLayer = 26; // 카메라 충돌
    public static int CameraColliderLayerMask = (1 << 26);

    /// <summary>
    /// Unlike the other layers, this one has no mask field.
    /// </summary>
    public static int InvisibleLayer = 31; // 보이지 않는 레이어

    public static int EventUILayer = 25; // 이벤트가 불가능한 모든 UI
    public static int EventUILayerMask = (1 << 25);

    public static int TDUILayer = 19; // TD확인가능한 UI
    public static int TDUILayerMask = (1 << 19);

    public static int PinPointRenderQueue = 1000; // 핀포인트 렌더큐
    public static int DefaultCharacterRenderQueue = 3010; // 기본 캐릭터 렌더큐
    public static int PinPointCharacterRenderQueue = 4010; // 핀포인트 캐릭터 렌더큐
    public static int GeometryRenderQueue = 2000;

    public static int StartFieldIndex = 200;

    public static float TownGridSize = 2f;

    public static bool ShowCharacters = true;

    public static float ADVCharImageSize = 2048f;
    public static float ADVCharViewSize = 1024f;

    public static float DepthDiffBetRow = 0f;
    public static float DepthForEffect = 0f;

    /// <summary>
    /// Shared scratch values; any caller may overwrite them, so a value holds only right after the
    /// caller writes it.
    /// </summary>
    public static Vector3 RayStart = Vector3.zero;
    public static Vector3 RayDir = Vector3.down;
    public static RaycastHit HitInfo = new RaycastHit();
    public static Vector3 TmpVector = Vector3.zero;
    public static Vector3 TmpDir = Vector3.zero;
    public static Vector3 TmpScreenPos = Vector3.zero;
    public static Bounds CharBound = new Bounds(Vector3.zero, Vector3.one * 0.3f);

    public static string FieldGeometryShader = "TG/Environment/TG3DGeometry";
    public static string FieldGeometryAlphaBlendShader = "TG/Environment/TG3DGeometry_AlphaBlend";
    public static string FieldGeometryAlphaTestShader = "TG/Environment/TG3DGeometry_AlphaTest_Transparent";

    public static string TownGeometryShader = "TG/Environment/TG3DGeometry_NoSC";
    public static string TownGeometryAlphaBlendShader = "TG/Environment/TG3DGeometry_NoSC_AlphaBlend";
    public static string TownGeometryAlphaTestShader = "TG/Environment/TG3DGeometry_NoSC_AlphaTest_Transparent";

    public static string BattleGeometryShader = "TG/Environment/TG3DGeometry_NoSC";
    public static string BattleGeometryAlphaBlendShader = "TG/Environment/TG3DGeometry_NoSC_AlphaBlend";
    public static string BattleGeometryAlphaTestShader = "TG/Environment/TG3DGeometry_NoSC_AlphaTest_Transparent";

    public static string BattleGeometryHQConstructingShader = "TG/Environment/TG3DGeometry_HQ_Constructing";

    /// <summary>
    /// Shader property ids, all -1 until InitData resolves them with Shader.PropertyToID.
    /// </summary>
    public static int TintColorID = -1;
    public static int WaterColorID = -1;
    public static int MainTex_ST_ID = -1;
    public static int Param1 = -1;
    public static int BaseColor = -1;

    public static string GetMoveNodeFuncName
    {
        get
        {
            return "MoveToNode";
        }
    }

    public static Vector3 FieldCameraOffset = Vector3.up * 3f;

    public static string[] IdleNames = { "idle", "battle_idle", "counter", "defence", "shot_ex_casting" };

    public static bool IsRankForCommonSlot = false;

    #region BGM 
    public static int BGMHome = 401;
    public static int BGMLost = 100;
    public static int BGMVictory = 102;
    public static int BGMLogin = 103;
    public static int BGMHolyTown = 604; // 성소
    #endregion

    #region SE REG

    public static int TutorialNotify = 1067; // 튜토리얼 진행 알림 SE

    public static int SEScoutStart = 2120;          //정찰 진행중 사운드
    public static int SEScoutLightOut = 2121;       //정찰 빛메롱
    public static int SEScoutResult = 2123;         //정찰 결과보고
    public static int SEPrufySoundIndex = 1010;     //푸루피 상호작용

    public static int SEBattleSkillTouch = 1502;    //배틀스킬 클릭
    public static int SEPartySlotTouch = 2035;      //파티슬롯 클릭
    public static int SEHeroSlottouch = 2034;       //영웅슬롯 클릭
    public static int SEItemInvenTouch = 2030;      //아이템 인벤토리 클릭
    public static int SEPartyBtnTouch = 2032;       //파티관련 버튼 클릭

    public static int SEFieldNodeTouch = 2050;      //들판 노드 클릭시
    public static int SETownNodeTouch = 2060;       //타운 노드 클릭시

    public static int SEExpUpStart = 2111;          //체험업 진입 시작
    public static int SEExpUpEnd = 2114;            //체험업 진입 끝

    public static int SECharPromotingStart = 2131;  //캐릭터 승급 시작
    public static int SECharPromotingResult = 2133; //캐릭터 승급 결과 알림(어셈블)

    public static int SEDialogLetterAppear = 2510;  //대화창 글씨 등장시
    public static int SEStageStartSwordOut = 3023;  //스테이지시작연출 검
    public static int SEStageStartCheng = 3024;     //스테이지시작연출 챙

    public static int SERaidStartCount = 1083;
    public static int SERaidStart = 1084;
    #endregion

    [NonSerialized, HideInInspector]
    public static int WorldCamearaEventReceiveMask = 0;

    [NonSerialized, HideInInspector]
    public static int WorldCamearaCullingMask = 0;

    /// <summary>
    /// Weak references leave the camera component and widget free to be destroyed; Target then
    /// reads null.
    /// </summary>
    [NonSerialized, HideInInspector]
    public static System.WeakReference WorldCameara = new System.WeakReference(null);

    [NonSerialized, HideInInspector]
    private static System.WeakReference mWidgetCenter = new System.WeakReference(null);

    /// <summary>
    /// Null before InitData runs, when no object named Widget_Center exists, or after the object is
    /// collected.
    /// </summary>
    public static GameObject WidgetCenter
    {
        get
        {
            return (GameObject)mWidgetCenter.Target;
        }
    }

    public static void InitData()
    {
        // Uses the engine's Screen.height, while the ratio below uses NGUITools.screenSize.
        DefaultScreenPerScreen = DefaultScreenHeight / Screen.height;
        ScreenPerDefaultScreen = Screen.height / DefaultScreenHeight;

        Vector2 screenSize = NGUITools.screenSize;
        float screenRatio = screenSize.x / screenSize.y;
        // Only the dimension that is too wide or too tall grows. A 2400x1080 screen has a ratio of
        // about 2.222, giving a width of round(2.222 × 720) = 1600 and a height of 720. A 1024x768
        // screen has a ratio of about 1.333, giving a width of 1280 and a height of 1280 / 1.333 =
        // 960. A 16:9 screen keeps 1280x720.
        UIActiveWidth = DefaultScreenRatio < screenRatio ? Mathf.RoundToInt(screenRatio * DefaultScreenHeight) : DefaultScreenWidth;
        UIActiveHeight = DefaultScreenRatio > screenRatio ? Mathf.RoundToInt(DefaultScreenWidth / screenRatio) : DefaultScreenHeight;

        TintColorID = Shader.PropertyToID("_TintColor");
        WaterColorID = Shader.PropertyToID("_waterColor");
        MainTex_ST_ID = Shader.PropertyToID("_MainTex_ST");
        Param1 = Shader.PropertyToID("_Param1");
        BaseColor = Shader.PropertyToID("_BaseColor");

        // GameObject.Find only sees active objects, so the widget must be active when this runs.
        mWidgetCenter.Target = GameObject.Find("Widget_Center");
    }

    public static void ReleaseData()
    {
    }

    public static void ResetMainCamera()
    {
        // Without a tagged main camera, the cached camera and masks keep their earlier values.
        if (Camera.main == null)
        {
            return;
        }

        WorldCameara.Target = Camera.main.gameObject.GetComponent<UICamera>();
        // The mask must be captured while the camera still renders normally; if
        // ToggleMainRender(false) has already run, this would store 0 and a later restore would
        // stay blank.
        WorldCamearaCullingMask = Camera.main.cullingMask;

        if (WorldCameara.Target != null)
        {
            // Remembered before the override below so that the full receiver mask can be put back
            // later.
            WorldCamearaEventReceiveMask = ((UICamera)WorldCameara.Target).eventReceiverMask;
        }

        // While the event manager counts any enabled UI events, the camera only receives events on
        // the EventUILayer.
        if (TGEventManager.Instance && TGEventManager.Instance.EnableUIEventCnt > 0 && WorldCameara.Target as UICamera)
        {
            ((UICamera)WorldCameara.Target).eventReceiverMask = EventUILayerMask;
        }
    }

    public static void ToggleMainRender(bool InShow)
    {
        if (InShow)
        {
            if (Camera.main)
            {
                Camera.main.cullingMask = WorldCamearaCullingMask;
            }

            // On show, the animation pause is always lifted, even when no main camera exists.
            SkeletonAnimation.GlobalStopAni = false;
        }
        else
        {
            // On hide, the culling mask is zeroed and animation is paused only when a main camera
            // exists; otherwise nothing changes.
            if (Camera.main)
            {
                Camera.main.cullingMask = 0;

                SkeletonAnimation.GlobalStopAni = true;
            }
        }
    }

    public static string GetRemainTime(TimeSpan remainTime)
    {
        // Picks the coarsest unit that fits and fills that localized template's placeholders. For
        // example, 1 day 5 hours 10 minutes gives %D%=1 and %H%=5.
        if (remainTime.Ticks >= TimeSpan.TicksPerDay)
        {
            string Days = Localization.Get("RemainsDay");
            // The day count comes from total ticks, so spans of 31 days or more still show their
            // full day count, while %H% is only the 0–23 hour part.
            Days = Days.Replace("%D%", (remainTime.Ticks / TimeSpan.TicksPerDay).ToString());
            Days = Days.Replace("%H%", (remainTime.Hours).ToString());

            return Days;
        }
        else if (remainTime.Ticks >= TimeSpan.TicksPerHour)
        {
            string hours = Localization.Get("RemainsHour");
            // At this point the span is under a day, so Hours is the whole hour count; 2 h 15 m
            // gives %H%=2 and %M%=15.
            hours = hours.Replace("%H%", remainTime.Hours.ToString());
            hours = hours.Replace("%M%", remainTime.Minutes.ToString());
            return hours;
        }
        else if (remainTime.Ticks > 0)
        {
            // Any positive span under an hour comes here; 90 seconds gives %M%=1 and %S%=30, and a
            // span under one second shows 0 and 0.
            string minutes = Localization.Get("RemainsMinute");
            minutes = minutes.Replace("%M%", remainTime.Minutes.ToString());
            minutes = minutes.Replace("%S%", remainTime.Seconds.ToString());
            return minutes;
        }
        else
        {
            // Zero or negative spans show the end text.
            return Localization.Get("UIEnd");
        }
    }

    public static void SaveParty()
    {
        if (TGSceneManager.Instance != null)
        {
            // One encrypted string per party slot, MaxParty (5) in all.
            string[] encryptMembers = new string[TGGlobal.MaxParty];

            for (int i = 0; i < encryptMembers.Length; i++)
            {
                encryptMembers[i] = TGMasterInfos.Instance.EncryptMembers(i);

                // If any slot encrypts to null or empty, the whole save is dropped and nothing is
                // sent.
                if (string.IsNullOrEmpty(encryptMembers[i]))
                {
                    return;
                }
            }

            // OnRecvSaveParty is passed as the reply callback.
            TGWWW.Instance.RequestHttp(new TGPacketSaveParty(TGMasterInfos.Instance.CurrentParty, TGMasterInfos.Instance.CurrentRaidParty, encryptMembers), OnRecvSaveParty, false);
        }
    }

    private static void OnRecvSaveParty(bool Success, LitJson.JsonData Recv)
    {
        // The formation achievement counter rises by 1 on every reply, before the rarity check.
        TGAchievement.Instance.IncreaseValue(TGEnums.AchievementType.HeroFormation, 1);

        // Party characters are reset before the saved party info is read back.
        TGLoader.ResetPartyChars();

        var partyInfo = TGMasterInfos.Instance.GetCurrentPartyInfo(false);

        // Starts at int.MaxValue so that the first hero's rarity replaces it; if no member is
        // checked, it matches no case below.
        int lowerRank = int.MaxValue;

        for (int i = 0; i < partyInfo.PartyMembers.Length - 1; i++)
        {
            var hero = TGHeroes.Instance.GetHero(partyInfo.PartyMembers[i]);

            // An empty or unknown slot forces the minimum to 0, which no case below matches, so
            // that party earns no tier achievement.
            if (hero == null)
            {
                lowerRank = 0;
            }
            else if (lowerRank > hero.CharacterInfo.Table.Rarity)
            {
                lowerRank = hero.CharacterInfo.Table.Rarity;
            }
        }

        // Only the lowest rarity counts: members of rarity 5, 4 and 3 give 3 and raise only
        // PartyUpper3. Values other than 3, 4 and 5 raise nothing.
        switch (lowerRank)
        {
            case 3:
                {
                    TGAchievement.Instance.IncreaseValue(TGEnums.AchievementType.PartyUpper3, 1);
                }
                break;

            case 4:
                {
                    TGAchievement.Instance.IncreaseValue(TGEnums.AchievementType.PartyUpper4, 1);
                }
                break;

            case 5:
                {
                    TGAchievement.Instance.IncreaseValue(TGEnums.AchievementType.PartyUpper5, 1);
                }
                break;
        }
    }
}
