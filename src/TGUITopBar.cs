/*
 * Builds and drives the game's top bar, which has four variants: a home bar, a sub bar shown over
 * opened windows, an in-game bar, and a holy-town bar. Awake creates the title root, instantiates
 * the top-menu prefab under it, and has GatherUIs cache every widget and bind its clicks, then
 * sets IsInitFinished so Update and LateUpdate start working. Each frame, Update turns the
 * master's AP and BP into gauge targets and countdown text and fills the boost icons; LateUpdate
 * eases the gauges of whichever root is active and copies the values to the others. OpenedWnds is
 * a stack of weak window references that the Back, Home and close methods pop, hide, clear and
 * restore. RootActive and UpdateSubBarResources decide which root is visible, and a coroutine
 * rotates the raid token shown every five seconds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

class TGUITopBar : MonoBehaviour
{
    /// <summary>
    /// Created in Awake as the parent of MenuRoot. Hide, Show, IsActive and SpecialActive toggle
    /// it, and FadeIn and FadeOut slide its position.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public GameObject TitleRoot = null;
    /// <summary>
    /// Instance of the top-menu prefab. Its panel depth is -200 while the sub bar is off and 3000
    /// while UpdateSubBarResources shows the sub bar, so the bar draws behind or above other
    /// panels.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public GameObject MenuRoot = null;
    /// <summary>
    /// The methods here keep at most one of MainRoot, SubRoot, GameRoot and HolyRoot active at a
    /// time. RootActive picks one by scene, and LateUpdate animates the gauges of the first active
    /// root it finds.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public GameObject MainRoot = null;
    [NonSerialized]
    [HideInInspector]
    public GameObject SubRoot = null;
    [NonSerialized]
    [HideInInspector]
    public GameObject GameRoot = null;
    [NonSerialized]
    [HideInInspector]
    public GameObject HolyRoot = null;
    /// <summary>
    /// Stage clear gauge. SetClearGage enables it only inside a massive dungeon field that has a
    /// table, and HideWorldMap turns it off.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public GameObject ClearGage = null;
    /// <summary>
    /// Written only by ResetTopBarTitle, which clears it first for each scene.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public UILabel LabelGameDgNameTitle = null;
    UIButton BtnDifficulty = null;
    /// <summary>
    /// Visible only while some active indicator carries a scenario quest (see OnIndicatorUpdated).
    /// Clicking it runs OnAutoQuest.
    /// </summary>
    public UIButton BtnQuest = null;

    // Main
    UILabel LabelUserID = null;
    UILabel LabelLevel = null;
    /// <summary>
    /// Declared as the base sprite type and found with GetComponentInChildren, so any sprite kind
    /// under "gauge" works. Only fillAmount is used.
    /// </summary>
    UIBasicSprite SpriteExpGauge = null;
    [NonSerialized]
    [HideInInspector]
    public UISprite SpriteAPGauge = null;
    UILabel LabelAP = null;
    UILabel LabelAPTime = null;
    [NonSerialized]
    [HideInInspector]
    public UISprite SpriteBPGauge = null;
    UILabel LabelBP = null;
    UILabel LabelBPTime = null;
    UILabel LabelCrone = null;
    UILabel LabelSuperGodStone = null;
    UILabel LabelGodStone = null;

    // Main Token
    UILabel LabelMainRaidToken = null;
    /// <summary>
    /// Icon of the raid-token slot on the home bar. RefreshToken compares its sprite name with
    /// GetCurTokenIConName to detect a token change.
    /// </summary>
    UISprite SprMainRaidToken = null;
    /// <summary>
    /// Drop-down group that lists all five token counts. It starts hidden, the Raid button toggles
    /// it, and its background closes it.
    /// </summary>
    GameObject MainGrpRaidToken = null;


    UIButton BtnMail = null;
    UIButton BtnNotice = null;
    UIButton BtnItem = null;
    UISprite SpriteMailNew = null;

    /// <summary>
    /// Set only at the end of GatherUIs. Update and LateUpdate do nothing until it is true, because
    /// they write to the cached widgets.
    /// </summary>
    bool IsInitFinished = false;
    /// <summary>
    /// Fraction of the current level's experience. UpdateTopBarResources and UpdateSubBarResources
    /// compute it, and LateUpdate sets or eases the experience gauges toward it.
    /// </summary>
    float UserEXP = 0.0f;
    /// <summary>
    /// APGauge and BPGauge are target fill ratios that Update recomputes each frame. LateUpdate
    /// moves the gauge sprites toward them at one full bar per second.
    /// </summary>
    float APGauge = 0.0f;
    float BPGauge = 0.0f;

    // Sub
    UILabel LblTitle = null;
    UILabel LblName = null;
    UILabel LblLevel = null;
    UILabel LblPageInfo = null;
    UILabel LblPageInfo2 = null;
    UILabel LblCashStone = null;
    UILabel LblFreeStone = null;
    UILabel LblGold = null;

    // Sub Raid Token
    UILabel LblSubRaidToken = null;
    UISprite SprSubRaidToken = null;

    // In Game Top Bar Label
    UISprite InGameSpriteAPGauge = null;
    UISprite InGameSpriteBPGauge = null;
    UILabel InGameLabelAP = null;
    UILabel InGameLabelBP = null;
    UILabel InGameLabelAPTime = null;
    UILabel InGameLabelBPTime = null;
    UIButton InGameBtnChat = null;

    // Sub Gague
    UISprite SubSpriteAPGauge;
    UISprite SubSpriteBPGauge;
    /// <summary>
    /// Second gauge layer on the sub bar. SetSubGaugeUse copies the current fill into it or zeroes
    /// it.
    /// </summary>
    UISprite SubSpriteAPGaugeUse;
    UISprite SubSpriteBPGaugeUse;
    UILabel SubLabelAP;
    UILabel SubLabelBP;
    UILabel SubLabelAPTime;
    UILabel SubLabelBPTime;

    // Sub PageInfo
    GameObject PageInfoActive;
    /// <summary>
    /// PageInfoActive, PageInfo2Active and PopupActive are toggled in UpdateSubBarResources.
    /// PageInfo2Active is shown only when the first page-info group is hidden.
    /// </summary>
    GameObject PageInfo2Active;
    GameObject PopupActive;

    // NextExp
    UISprite SubSpriteExpGauge;
    /// <summary>
    /// Written by SetNextEXP with the experience still needed for the next level.
    /// </summary>
    UILabel SubNextExp;
    /// <summary>
    /// SubType1 through SubType4 are layout groups of the sub bar. UpdateSubBarResources activates
    /// them by the SubType it receives.
    /// </summary>
    GameObject SubType1 = null;
    GameObject SubType2 = null;
    GameObject SubType3 = null;
    GameObject SubType4 = null;

    // Sub Raid Token
    GameObject SubGrpRaidToken = null;

    // Holy Town
    UILabel HolyLabelUserID = null;
    UILabel HolyLabelPopulation = null;
    UILabel HolyLabelLevel = null;

    UISprite HolySprExp;

    UILabel HolyLblCashStone;
    UILabel HolyLblFreeStone;
    UILabel HolyLblGold;

    UILabel HolyLblUpgradeHero;
    UILabel HolyLblUpgradeEquip;

    UILabel HolyLblNextExp;

    [NonSerialized]
    [HideInInspector]
    public UIButton BtnBack = null;
    [NonSerialized]
    [HideInInspector]
    public UIButton BtnHome = null;

    TGBannerMgr BannerMgr = null;
    [NonSerialized]
    [HideInInspector]
    public TGUISystemMessage SystemMsg = null;

    /// <summary>
    /// Tooltip shown for two seconds by ShowBoostProcedure. Show hides it.
    /// </summary>
    GameObject BoostTooltip = null;

    /// <summary>
    /// Re-entry guard for CloseWndsToTarget. It is set when the transition starts and cleared when
    /// the callback runs, so further requests in between are ignored.
    /// </summary>
    bool NowCloseWndsToTarget = false;

    // Token
    int TokenValue = 0;
    /// <summary>
    /// AutoChangeTokenValue cycles 0 to 4 every five seconds. TokenValue holds the 0 to 4 index
    /// fixed by SetTokenValue. CurTokenAutoChange uses the first in auto mode and the second
    /// otherwise.
    /// </summary>
    int AutoChangeTokenValue = 0;
    /// <summary>
    /// Passed in by UpdateSubBarResources and forced true by RootActive whenever the home root is
    /// active.
    /// </summary>
    bool isAutoTokenMode = false;

    TopMode Mode;
    /// <summary>
    /// Set by SpecialActive.
    /// </summary>
    public bool isSpecialActive;
    /// <summary>
    /// Set by SetClearGage to true only when every counted achievement of the current field is
    /// cleared.
    /// </summary>
    public bool IsClearStage;

    /// <summary>
    /// Token shown in the raid slot of the home and sub bars. GetCurToken and GetCurTokenIConName
    /// switch on it.
    /// </summary>
    TGEnums.ShopItemType CurToken = TGEnums.ShopItemType.DarkToken;
    /// <summary>
    /// Five labels indexed by a token index minus DarkTokenIndex. ShowGrpToken writes slots 0 to 4
    /// as dark, light, fire, aqua, earth, so the TGGlobal indexes must give exactly those offsets,
    /// or the counts land on the wrong labels or fall outside the array.
    /// </summary>
    UILabel[] MainTokenLabels = new UILabel[5];
    UILabel[] SubTokenLabels = new UILabel[5];

    // Boost
    List<UISprite> BoostList = new List<UISprite>();

    List<string> InfoStrings = new List<string>();
    /// <summary>
    /// Events shown in the first boost icons of BoostList, in the same order. Update rebuilds it
    /// each frame, so a slot index below its Count names an event and any higher slot names a boost
    /// item.
    /// </summary>
    List<TGMasterInfos.CurrentEvent> CurEvents = new List<TGMasterInfos.CurrentEvent>();

    /// <summary>
    /// Window stack whose last entry is the current window. The entries are weak, so a Target can
    /// be null; the navigation methods skip or drop such entries.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public List<System.WeakReference> OpenedWnds = new List<System.WeakReference>();

    public enum TopMode
    {
        Home = 0,
        Sub  = 1,
        Game = 2,
    }

    /// <summary>
    /// Selects the sub-bar layout. The values map to the SubType1 through SubType4 groups in
    /// UpdateSubBarResources.
    /// </summary>
    public enum SubType
    {
        Type1 = 0,
        Type2 = 1,
        Type3 = 2,
        Type4 = 3,
    }

    /// <summary>
    /// Weak reference to the most recently awoken bar. Instance casts its Target, so it yields null
    /// before any Awake or once the object is collected.
    /// </summary>
    private static System.WeakReference s_Instance = new System.WeakReference(null);

    public static TGUITopBar Instance
    {
        get
        {
            return (TGUITopBar)s_Instance.Target;
        }
    }

    void Awake()
    {
        // Registers this bar as Instance before anything else, so handlers reached during setup
        // can already use it.
        s_Instance.Target = this;

        TitleRoot = new GameObject("Root");
        // MenuRoot must be parented under this object before GatherUIs runs, because GatherUIs
        // looks up the bar's children by name from this transform.
        TitleRoot.transform.parent = transform;
        TitleRoot.transform.localPosition = Vector3.zero;
        TitleRoot.transform.localScale = Vector3.one;

        MenuRoot = Instantiate(TGLoader.Load("UI/UI_new/UIWiz_TopMenu", "prf")) as GameObject;
        MenuRoot.transform.parent = TitleRoot.transform;
        MenuRoot.transform.localPosition = Vector3.zero;
        MenuRoot.transform.localScale = Vector3.one;
        // Starts the menu behind other panels. UpdateSubBarResources raises the depth to 3000
        // while the sub bar is active.
        MenuRoot.GetComponent<UIPanel>().depth = -200;

        GatherUIs();

        // Holy Town Data Update 이벤트 추가
        TGHolyTownManager.OnDataUpdated -= this.OnHTDataUpdated;
        TGHolyTownManager.OnDataUpdated += this.OnHTDataUpdated;

        TGEventManager.OnQuestUpdated -= this.OnQuestUpdated;
        TGEventManager.OnQuestUpdated += this.OnQuestUpdated;


        TGEventManager.OnIndicatorObjectUpdated -= this.OnIndicatorUpdated;
        TGEventManager.OnIndicatorObjectUpdated += this.OnIndicatorUpdated;
    }

    void OnDestroy()
    {
        // The events are static, so they would keep calling this bar after it is destroyed unless
        // it unsubscribes here.
        TGHolyTownManager.OnDataUpdated -= this.OnHTDataUpdated;
        TGEventManager.OnQuestUpdated -= this.OnQuestUpdated;
        TGEventManager.OnIndicatorObjectUpdated -= this.OnIndicatorUpdated;
    }

    void OnIndicatorUpdated()
    {
        // Stops at the first non-null indicator that has a scenario quest. An empty list or no
        // match hides BtnQuest.
        bool isEnachneActive = false;
        for(int i = 0; i < TGEventManager.Instance.ActiveIndicatorObjects.Count; i++)
        {
            TGIndicatorObject indicator = TGEventManager.Instance.ActiveIndicatorObjects[i];
            if(indicator != null)
            {
                if(indicator.HasSenarioQuest())
                {
                    isEnachneActive = true;
                    break;
                }
            }
        }
        
        if (isEnachneActive)
        {
            if (BtnQuest)
                BtnQuest.gameObject.SetActive(true);
        }
        else
        {
            if (BtnQuest)
                BtnQuest.gameObject.SetActive(false);
        }
    }

    void OnQuestUpdated(TGQuest quest)
    {
        // The quest argument is ignored; any quest change only re-evaluates the Back and Home
        // buttons. GatherUIs calls this with null.
        ResetTopBtns();
    }

    public void ResetTopBtns()
    {
        // When home is not reachable, Home is disabled and Back is enabled only while a window is
        // open. When home is reachable, both are enabled.
        if (TGSceneManager.Instance.CanGoHome() == false)
        {
            BtnHome.isEnabled = false;
            if (GetCurWindow() != null)
            {
                BtnBack.isEnabled = true;
            }
            else
            {
                BtnBack.isEnabled = false;
            }
        }
        else
        {
            BtnHome.isEnabled = true;
            BtnBack.isEnabled = true;
        }
    }


    void GatherUIs()
    {
        // Order matters here: roots are found first, then buttons, then labels. Update and
        // LateUpdate stay idle until IsInitFinished is set at the end.
        TitleRoot.SetActive(true);

        MainRoot = TGUtil.GetChild(this.transform, "Top_Main");
        SubRoot = TGUtil.GetChild(this.transform, "Top_Sub");
        GameRoot = TGUtil.GetChild(this.transform, "Top_Game");
        HolyRoot = TGUtil.GetChild(this.transform, "Top_HolyTown");
        ClearGage = TGUtil.GetChild(this.transform, "ClearGage");

        // The bar starts in its home layout: only MainRoot is visible.
        MainRoot.SetActive(true);
        SubRoot.SetActive(false);
        GameRoot.SetActive(false);
        HolyRoot.SetActive(false);
        ClearGage.SetActive(false);

        BtnBack = TGUtil.GetChild(TitleRoot.transform, "btn_Back").GetComponent<UIButton>();
        // The handlers are bound by method name, so renaming OnBack, OnHome or the other
        // string-bound methods breaks the click without a compile error.
        BtnBack.onClick.Add(new EventDelegate(this, "OnBack"));

        BtnHome = TGUtil.GetChild(TitleRoot.transform, "btn_Home").GetComponent<UIButton>();
        BtnHome.onClick.Add(new EventDelegate(this, "OnHome"));

        BtnBack.gameObject.SetActive(true);
        BtnHome.gameObject.SetActive(true);

        // 프로필
        GameObject profileObj = TGUtil.GetChild(MainRoot.transform, "profile");

        LabelUserID = TGUtil.GetChild(profileObj.transform, "name").GetComponentInChildren<UILabel>();
        LabelLevel = TGUtil.GetChild(profileObj.transform, "lv").GetComponentInChildren<UILabel>();
        SpriteExpGauge = TGUtil.GetChild(profileObj.transform, "gauge").GetComponentInChildren<UIBasicSprite>();

        GameObject apObj = TGUtil.GetChild(profileObj.transform, "ap");
        SpriteAPGauge = TGUtil.GetChild(apObj.transform, "gauge").GetComponent<UISprite>();
        LabelAP = TGUtil.GetChild(apObj.transform, "text").GetComponent<UILabel>();
        LabelAPTime = TGUtil.GetChild(apObj.transform, "time").GetComponent<UILabel>();
        // Every countdown label gets this flag cleared. Update writes raw mm:ss text into these
        // labels every frame.
        LabelAPTime.mAutoSetLocalizedString = false;

        GameObject bpObj = TGUtil.GetChild(profileObj.transform, "bp");
        SpriteBPGauge = TGUtil.GetChild(bpObj.transform, "gauge").GetComponent<UISprite>();
        LabelBP = TGUtil.GetChild(bpObj.transform, "text").GetComponent<UILabel>();
        LabelBPTime = TGUtil.GetChild(bpObj.transform, "time").GetComponent<UILabel>();
        LabelBPTime.mAutoSetLocalizedString = false;

        GameObject resourceObj = TGUtil.GetChild(MainRoot.transform, "top");
        LabelCrone = TGUtil.GetChild(TGUtil.GetChild(resourceObj.transform, "gold").transform, "text").GetComponent<UILabel>();
        LabelSuperGodStone = TGUtil.GetChild(TGUtil.GetChild(resourceObj.transform, "cash").transform, "text").GetComponent<UILabel>();
        LabelGodStone = TGUtil.GetChild(TGUtil.GetChild(resourceObj.transform, "free").transform, "text").GetComponent<UILabel>();
        LabelMainRaidToken = TGUtil.GetChild(TGUtil.GetChild(resourceObj.transform, "Raid").transform, "text").GetComponent<UILabel>();
        SprMainRaidToken = TGUtil.GetChild(TGUtil.GetChild(resourceObj.transform, "Raid").transform, "icon").GetComponent<UISprite>();

        // Raid Token
        MainGrpRaidToken = TGUtil.GetChild(resourceObj.transform, "RaidToken");
        MainGrpRaidToken.SetActive(false);

        // Subtracting DarkTokenIndex puts the dark token in slot 0 and the others after it,
        // matching the order ShowGrpToken writes.
        MainTokenLabels[TGGlobal.DarkTokenIndex - TGGlobal.DarkTokenIndex] = TGUtil.GetChild(resourceObj.transform, "Raid_DT").GetComponentInChildren<UILabel>();
        MainTokenLabels[TGGlobal.LightTokenIndex - TGGlobal.DarkTokenIndex] = TGUtil.GetChild(resourceObj.transform, "Raid_LT").GetComponentInChildren<UILabel>();
        MainTokenLabels[TGGlobal.FireTokenIndex - TGGlobal.DarkTokenIndex] = TGUtil.GetChild(resourceObj.transform, "Raid_FT").GetComponentInChildren<UILabel>();
        MainTokenLabels[TGGlobal.AquaTokenIndex - TGGlobal.DarkTokenIndex] = TGUtil.GetChild(resourceObj.transform, "Raid_AT").GetComponentInChildren<UILabel>();
        MainTokenLabels[TGGlobal.EarthTokenIndex - TGGlobal.DarkTokenIndex] = TGUtil.GetChild(resourceObj.transform, "Raid_ET").GetComponentInChildren<UILabel>();

        BoxCollider raidCol = TGUtil.GetChild(TGUtil.GetChild(resourceObj.transform, "Raid").transform, "btn").GetComponent<BoxCollider>();
        // The collider is re-centered and resized in code, so any edit to this button's collider
        // in the prefab is overwritten at startup.
        raidCol.center = new Vector3(-55, 0f, 0f);
        raidCol.size = new Vector3(150f, 35f, 0f);

        // EventDelegate.Set replaces the existing handlers. The Raid button toggles the token list
        // and refreshes its counts when it opens.
        EventDelegate.Set(TGUtil.GetChild(TGUtil.GetChild(resourceObj.transform, "Raid").transform, "btn").GetComponent<UIButton>().onClick, () =>
        {
            ShowGrpToken(!MainGrpRaidToken.activeSelf, MainGrpRaidToken);
        });

        EventDelegate.Set(TGUtil.GetChild(MainGrpRaidToken.transform, "grpBG").GetComponent<UIButton>().onClick, () =>
        {
            ShowGrpToken(false, MainGrpRaidToken);
        }); 
        

        TGUtil.GetChild(LabelSuperGodStone.parent.transform, "btn").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnPurchaseCash"));
        TGUtil.GetChild(LabelAP.parent.transform, "btn").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnPurchaseAP"));
        TGUtil.GetChild(LabelBP.parent.transform, "btn").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnPurchaseBP"));
        TGUtil.GetChild(MainRoot.transform, "BannerMgr").GetComponent<TGBannerMgr>();

        // Game In Bar
        LabelGameDgNameTitle = TGUtil.GetChild(GameRoot.transform, "lbl_Title_Dungeon").GetComponent<UILabel>();

        BtnDifficulty = TGUtil.GetChild(GameRoot.transform, "btn_Difficulty").GetComponent<UIButton>();
        BtnDifficulty.onClick.Add(new EventDelegate(this, "OnDifficulty"));

        BtnQuest = TGUtil.GetChild(GameRoot.transform, "btn_Quest").GetComponent<UIButton>();
        BtnQuest.onClick.Add(new EventDelegate(this, "OnAutoQuest"));

        InGameSpriteAPGauge = TGUtil.GetChild(TGUtil.GetChild(GameRoot.transform, "Game_Assets_AP").transform, "AP_gage").GetComponent<UISprite>();
        InGameLabelAP = TGUtil.GetChild(TGUtil.GetChild(GameRoot.transform, "Game_Assets_AP").transform, "lbl_Content").GetComponent<UILabel>();
        InGameLabelAPTime = TGUtil.GetChild(TGUtil.GetChild(GameRoot.transform, "Game_Assets_AP").transform, "lbl_APTime").GetComponent<UILabel>();
        InGameLabelAPTime.mAutoSetLocalizedString = false;

        InGameSpriteBPGauge = TGUtil.GetChild(TGUtil.GetChild(GameRoot.transform, "Game_Assets_BP").transform, "BP_gage").GetComponent<UISprite>();
        InGameLabelBP = TGUtil.GetChild(TGUtil.GetChild(GameRoot.transform, "Game_Assets_BP").transform, "lbl_Content").GetComponent<UILabel>();
        InGameLabelBPTime = TGUtil.GetChild(TGUtil.GetChild(GameRoot.transform, "Game_Assets_BP").transform, "lbl_BPTime").GetComponent<UILabel>();
        InGameLabelBPTime.mAutoSetLocalizedString = false;

        InGameBtnChat = TGUtil.GetChild(GameRoot.transform, "bnt_chatting").GetComponent<UIButton>();
        InGameBtnChat.onClick.Add(new EventDelegate(this, "OnChatting"));
        // Hidden at start. RootActive shows it in the in-game bar once the default scenario quest
        // passes the chat check.
        InGameBtnChat.gameObject.SetActive(false);

        TGUtil.GetChild(GameRoot.transform, "btn_Edit").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnWorldMap"));
        TGUtil.GetChild(InGameLabelAP.parent.transform, "Game_btn_AP_Charge").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnPurchaseAP"));
        TGUtil.GetChild(InGameLabelBP.parent.transform, "Game_btn_BP_Charge").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnPurchaseBP"));

        // Holy Town
        HolyLabelUserID = TGUtil.GetChild(HolyRoot.transform, "grp_Name").GetComponentInChildren<UILabel>();
        HolyLabelPopulation = TGUtil.GetChild(HolyRoot.transform, "grp_Population").GetComponentInChildren<UILabel>();
        HolyLabelLevel = TGUtil.GetChild(HolyRoot.transform, "lbl_LvNum").GetComponent<UILabel>();

        HolySprExp = TGUtil.GetChild(TGUtil.GetChild(HolyRoot.transform, "grp_Exp").transform, "sprExp").GetComponent<UISprite>();

        HolyLblCashStone = TGUtil.GetChild(HolyRoot.transform, "AssetsMandole_Pay").GetComponentInChildren<UILabel>();
        TGUtil.GetChild(HolyLblCashStone.parent.transform, "btn_Cash_Charge").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnPurchaseCash"));

        HolyLblFreeStone = TGUtil.GetChild(HolyRoot.transform, "AssetsFp").GetComponentInChildren<UILabel>();
        HolyLblGold = TGUtil.GetChild(HolyRoot.transform, "AssetsCrone").GetComponentInChildren<UILabel>();

        HolyLblUpgradeHero = TGUtil.GetChild(TGUtil.GetChild(HolyRoot.transform, "grp_Hero").transform, "lbl_Content").GetComponent<UILabel>();
        HolyLblUpgradeEquip = TGUtil.GetChild(TGUtil.GetChild(HolyRoot.transform, "grp_Weapon").transform, "lbl_Content").GetComponent<UILabel>();

        // This overload of GetChild takes a path of two names, grp_Exp and then lbl_nextExp.
        HolyLblNextExp = TGUtil.GetChild(HolyRoot.transform, "grp_Exp", "lbl_nextExp").GetComponent<UILabel>();

        // Sub Bar
        LblTitle = TGUtil.GetChild(SubRoot.transform, "lbl_TitleHeroManage").GetComponent<UILabel>();

        LblName = TGUtil.GetChild(TGUtil.GetChild(SubRoot.transform, "grp_Name").transform, "lbl_Content").GetComponent<UILabel>();
        LblLevel = TGUtil.GetChild(SubRoot.transform, "lbl_LvNum").GetComponent<UILabel>();

        LblPageInfo = TGUtil.GetChild(SubRoot.transform, "lbl_MenuUseInfo").GetComponent<UILabel>();
        LblPageInfo2 = TGUtil.GetChild(SubRoot.transform, "lbl_MenuUseInfo2").GetComponent<UILabel>();

        // Gage
        SubSpriteAPGauge = TGUtil.GetChild(TGUtil.GetChild(SubRoot.transform, "Assets_AP").transform, "AP_gage").GetComponent<UISprite>();
        SubSpriteAPGaugeUse = TGUtil.GetChild(TGUtil.GetChild(SubRoot.transform, "Assets_AP").transform, "AP_gageUse").GetComponent<UISprite>();
        SubLabelAP = TGUtil.GetChild(TGUtil.GetChild(SubRoot.transform, "Assets_AP").transform, "lbl_Content").GetComponent<UILabel>();
        SubLabelAPTime = TGUtil.GetChild(TGUtil.GetChild(SubRoot.transform, "Assets_AP").transform, "lbl_APTime").GetComponent<UILabel>();
        SubLabelAPTime.mAutoSetLocalizedString = false;

        SubSpriteBPGauge = TGUtil.GetChild(TGUtil.GetChild(SubRoot.transform, "Assets_BP").transform, "BP_gage").GetComponent<UISprite>();
        SubSpriteBPGaugeUse = TGUtil.GetChild(TGUtil.GetChild(SubRoot.transform, "Assets_BP").transform, "BP_gageUse").GetComponent<UISprite>();
        SubLabelBP = TGUtil.GetChild(TGUtil.GetChild(SubRoot.transform, "Assets_BP").transform, "lbl_Content").GetComponent<UILabel>();
        SubLabelBPTime = TGUtil.GetChild(TGUtil.GetChild(SubRoot.transform, "Assets_BP").transform, "lbl_BPTime").GetComponent<UILabel>();
        SubLabelBPTime.mAutoSetLocalizedString = false;
        // Zeroes the sub-bar gauge layers at startup.
        SetSubGaugeUse(false);

        LblCashStone = TGUtil.GetChild(TGUtil.GetChild(SubRoot.transform, "AssetsMandole_Pay").transform, "lbl_Content").GetComponent<UILabel>();
        LblFreeStone = TGUtil.GetChild(TGUtil.GetChild(SubRoot.transform, "AssetsMandole_Free").transform, "lbl_Content").GetComponent<UILabel>();
        LblGold = TGUtil.GetChild(TGUtil.GetChild(SubRoot.transform, "AssetsMandole_Gold").transform, "lbl_Content").GetComponent<UILabel>();

        LblSubRaidToken = TGUtil.GetChild(TGUtil.GetChild(SubRoot.transform, "AssetsMandole_RT").transform, "lbl_Content").GetComponent<UILabel>();
        SprSubRaidToken = TGUtil.GetChild(TGUtil.GetChild(SubRoot.transform, "AssetsMandole_RT").transform, "sprIcon").GetComponent<UISprite>();

        SubGrpRaidToken = TGUtil.GetChild(SubRoot.transform, "RaidToken");
        SubGrpRaidToken.SetActive(false);

        SubTokenLabels[TGGlobal.DarkTokenIndex - TGGlobal.DarkTokenIndex] = TGUtil.GetChild(SubRoot.transform, "Raid_DT").GetComponentInChildren<UILabel>();
        SubTokenLabels[TGGlobal.LightTokenIndex - TGGlobal.DarkTokenIndex] = TGUtil.GetChild(SubRoot.transform, "Raid_LT").GetComponentInChildren<UILabel>();
        SubTokenLabels[TGGlobal.FireTokenIndex - TGGlobal.DarkTokenIndex] = TGUtil.GetChild(SubRoot.transform, "Raid_FT").GetComponentInChildren<UILabel>();
        SubTokenLabels[TGGlobal.AquaTokenIndex - TGGlobal.DarkTokenIndex] = TGUtil.GetChild(SubRoot.transform, "Raid_AT").GetComponentInChildren<UILabel>();
        SubTokenLabels[TGGlobal.EarthTokenIndex - TGGlobal.DarkTokenIndex] = TGUtil.GetChild(SubRoot.transform, "Raid_ET").GetComponentInChildren<UILabel>();

        BoxCollider SubraidCol = TGUtil.GetChild(TGUtil.GetChild(SubRoot.transform, "AssetsMandole_RT").transform, "btn").GetComponent<BoxCollider>();
        // The sub-bar collider is re-sized in code, the same way as the home bar's Raid collider.
        SubraidCol.center = new Vector3(-90, 0f, 0f);
        SubraidCol.size = new Vector3(220f, 35f, 0f);

        EventDelegate.Set(TGUtil.GetChild(TGUtil.GetChild(SubRoot.transform, "AssetsMandole_RT").transform, "btn").GetComponent<UIButton>().onClick, () =>
        {
            ShowGrpToken(!SubGrpRaidToken.activeSelf, SubGrpRaidToken);
        });

        EventDelegate.Set(TGUtil.GetChild(SubGrpRaidToken.transform, "grpBG").GetComponent<UIButton>().onClick, () =>
        {
            ShowGrpToken(false, SubGrpRaidToken);
        }); 
        

        PageInfoActive = TGUtil.GetChild(SubRoot.transform, "PageInfoActive");
        PageInfo2Active = TGUtil.GetChild(SubRoot.transform, "PageInfo2Active");

        PopupActive = TGUtil.GetChild(SubRoot.transform, "PopupActive");

        TGUtil.GetChild(SubRoot.transform, "Assets_AP").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnPurchaseAP"));
        TGUtil.GetChild(SubRoot.transform, "Assets_BP").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnPurchaseBP"));
        TGUtil.GetChild(this.transform, "btn_ClearStage").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnStageProcessing"));

        // Cash
        EventDelegate.Set(TGUtil.GetChild(SubRoot.transform, "AssetsMandole_Pay").transform.GetComponent<UIButton>().onClick, delegate() { });

        // NextExp
        SubSpriteExpGauge = TGUtil.GetChild(TGUtil.GetChild(SubRoot.transform, "grp_Exp").transform, "sprExp").GetComponent<UISprite>();
        SubNextExp = TGUtil.GetChild(SubRoot.transform, "grp_Exp", "lbl_nextExp").GetComponent<UILabel>();

        SubType1 = TGUtil.GetChild(SubRoot.transform, "Type1");
        SubType2 = TGUtil.GetChild(SubRoot.transform, "Type2");
        SubType3 = TGUtil.GetChild(SubRoot.transform, "Type3");
        SubType4 = TGUtil.GetChild(SubRoot.transform, "Type4");

        // All four layout groups start active. UpdateSubBarResources narrows them when the sub bar
        // is shown.
        SubType1.SetActive(true);
        SubType2.SetActive(true);
        SubType3.SetActive(true);
        SubType4.SetActive(true);

        // 초기값 설정
        SpriteExpGauge.fillAmount = 0f;
        SubSpriteExpGauge.fillAmount = 0f;
        SpriteAPGauge.fillAmount = 0f;
        SpriteBPGauge.fillAmount = 0f;
        SubSpriteAPGauge.fillAmount = 0f;
        SubSpriteBPGauge.fillAmount = 0f;

        // The chained assignment clears all three countdown labels for AP and then for BP.
        SubLabelAPTime.text = LabelAPTime.text = InGameLabelAPTime.text = string.Empty;
        SubLabelBPTime.text = LabelBPTime.text = InGameLabelBPTime.text = string.Empty;

        // Placeholder text only; ResetDifficultyBtn overwrites it with the current difficulty.
        BtnDifficulty.GetComponentInChildren<UILabel>().text = TGEnums.DungeonDifficulty.Easy.ToString();
        int index = 0;
        // Each icon "Icon0" up to BoostItemCount-1 gets a delegate that passes its own slot index.
        // For example, Icon2 calls OnShowBoost(2), which ShowBoostProcedure maps to an event or a
        // boost item.
        for(index = 0; index < TGGlobal.BoostItemCount; ++index)
        {
            BoostList.Add(TGUtil.GetChild(this.transform, "Icon" + index.ToString()).GetComponent<UISprite>());
            EventDelegate eventDelegate = new EventDelegate(this, "OnShowBoost");
            eventDelegate.parameters[0] = new EventDelegate.Parameter(index);
            BoostList[index].GetComponent<UIEventTrigger>().onClick.Add(eventDelegate);
        }

        BoostTooltip = TGUtil.GetChild(this.transform, "BoostInfo");
        BoostTooltip.SetActive(false);

        SystemMsg = TGUtil.GetChild(this.transform, "SystemMessage").GetComponent<TGUISystemMessage>();
        // The system message is set up here explicitly, as part of the bar's own setup.
        SystemMsg.OnAwake();

        IsInitFinished = true;

        // Runs both handlers once so the Back, Home and Quest buttons match the state at startup,
        // before any event fires.
        OnQuestUpdated(null);
        OnIndicatorUpdated();
    }

    void OnDifficulty()
    {
        // The cycle is Easy → Normal → Hard → Easy. From Normal it goes to Hard only if Hard is
        // unlocked for the current field, else back to Easy. The += 1 steps assume Easy, Normal
        // and Hard are consecutive enum values.
        if(TGMasterInfos.CanUseDifficulty(-1) == false)
            return;

        TGEnums.DungeonDifficulty curDifficulty = TGMasterInfos.GetCurrentDifficulty(TGMasterLocationInfo.Instance.CurFieldIndex);

        if(curDifficulty == TGEnums.DungeonDifficulty.Hard)
        {
            curDifficulty = TGEnums.DungeonDifficulty.Easy;
        }
        else if(curDifficulty == TGEnums.DungeonDifficulty.Normal)
        {
            bool canUseHardDift = TGMasterInfos.CanUseHardDifficulty(TGMasterLocationInfo.Instance.CurFieldIndex);
            if (canUseHardDift)
                curDifficulty += 1;
            else
                curDifficulty = TGEnums.DungeonDifficulty.Easy;

        }
        else
            curDifficulty += 1;
        TGMasterInfos.SetDifficulty(TGMasterLocationInfo.Instance.CurFieldIndex, curDifficulty);
        // The button label is refreshed for the current scene after the new difficulty is saved.
        ResetDifficultyBtn(TGSceneManager.Instance.GetCurrentScene());

        // The clear gauge counts stages for the chosen difficulty, so it is rebuilt whenever a
        // massive dungeon field is loaded.
        if(TGMDungeonField.Instance != null)
        {
            SetClearGage();
        }

    }

    void OnAutoQuest()
    {
        // Uses the same search as OnIndicatorUpdated, so the quest button clicks the same
        // indicator whose presence made it visible.
        for (int i = 0; i < TGEventManager.Instance.ActiveIndicatorObjects.Count; i++)
        {
            TGIndicatorObject indicator = TGEventManager.Instance.ActiveIndicatorObjects[i];
            if (indicator != null)
            {
                if (indicator.HasSenarioQuest())
                {
                    indicator.OnClicked();
                    break;
                }
            }
        }        
    }

    public void ResetDifficultyBtn( TGSceneManager.TGScene InScene)
    {
        // With difficulty unusable, the button is hidden and disabled in every scene. Otherwise it
        // is shown only in field and dungeon field scenes, and in massive dungeon fields only on a
        // tile whose InstanceIndex is -1.
        if(TGMasterInfos.CanUseDifficulty(-1) == false)
        {
            if(BtnDifficulty != null)
            {
                BtnDifficulty.gameObject.SetActive(false);
                BtnDifficulty.isEnabled = false;
            }
            return;
        }

        // Passing true includes inactive children, so the label updates even while the button is
        // hidden.
        BtnDifficulty.GetComponentInChildren<UILabel>(true).text = TGMasterInfos.GetCurrentDifficulty(-1).ToString();

        if (InScene == TGSceneManager.TGScene.TG_MASSIVEDUNGEONFIELD)
        {
            TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile curTile = TGMasterLocationInfo.Instance.GetCurDungeonTile();
            if (curTile == null || curTile.InstanceIndex != -1)
            {
                BtnDifficulty.gameObject.SetActive(false);
                BtnDifficulty.isEnabled = false;
            }
            else
            {
                BtnDifficulty.gameObject.SetActive(true);
                BtnDifficulty.isEnabled = true;
            }
        }
        else if (InScene == TGSceneManager.TGScene.TG_DUNGEONFIELD)
        {
            BtnDifficulty.gameObject.SetActive(true);
            BtnDifficulty.isEnabled = true;
        }
        else if (InScene == TGSceneManager.TGScene.TG_FIELD)
        {
            BtnDifficulty.gameObject.SetActive(true);
            BtnDifficulty.isEnabled = true;
        }
        else
        {
            BtnDifficulty.gameObject.SetActive(false);
            BtnDifficulty.isEnabled = false;
        }
    }

    void OnShop(TGWndShopDetail.ShopType Type)
    {
        // Returns early if the party check fails. Otherwise it acts when the top window is not a
        // shop detail, or when the open shop detail shows another type. Either way, only an
        // existing shop detail with a Root is retargeted to Type and refreshed.
        if (TGUtil.PartyCheckOnPopup() == false)
        {
            return;
        }

        if((GetCurWindow() != null && GetCurWindow().GetComponent<TGWndShopDetail>() == null) ||
           TGWndShopDetail.Instance != null && TGWndShopDetail.Instance.GetItemType() != Type)
        {
            if (TGWndShopDetail.Instance != null && TGWndShopDetail.Instance.Root != null)
            {
                TGWndShopDetail.Instance.BuyItemType = Type;
                TGWndShopDetail.Instance.Refresh(false);
            }
        }
    }

    public void SpecialActive(bool isActive)
    {
        // Active shows the title root with Back and hides Home. Inactive hides the whole title
        // root, which hides both buttons with it.
        isSpecialActive = isActive;

        TitleRoot.SetActive(isActive);
        BtnBack.gameObject.SetActive(isActive);
        BtnHome.gameObject.SetActive(!isActive);
    }

    public void GoShopStone()
    {
        // The current window is hidden but stays in OpenedWnds, so it can be restored when the
        // shop closes.
        if (GetCurWindow())
        {
            GetCurWindow().Hide();
        }
        TGWndOpenHelper.Instance.ShowShopDetail(gameObject, TGWndShopDetail.ShopType.Cash);
    }

    void OnPurchaseCashOK()
    {
        // The response is handled by OnResponsePurchaseCash.
        TGWWW.Instance.RequestHttp(new TGPacketBuyShopItem(1), OnResponsePurchaseCash, true);
    }

    void OnResponsePurchaseCash(bool Success, LitJson.JsonData Recv)
    {
        // Recv["ret"] tells whether the purchase succeeded. "userinfo" is a JSON string that is
        // parsed and applied to the master's goods before Refresh.
        bool IsSuccess = (bool)Recv["ret"];
        if (IsSuccess == true)
        {
            TGMasterInfos.Instance.UpdateUserGoods(LitJson.JsonMapper.ToObject((string)Recv["userinfo"]));
            Refresh();
        }
    }

    public void OnPurchaseCash()
    {
    }

    void OnResponsePurchaseGold(bool Success, LitJson.JsonData Recv)
    {
        bool IsSuccess = (bool)Recv["ret"];
        if (IsSuccess == true)
        {
            TGMasterInfos.Instance.UpdateUserGoods(LitJson.JsonMapper.ToObject((string)Recv["userinfo"]));
            Refresh();
        }
    }

    public void OnPurchaseGold()
    {
        // Opens the general shop with no preset.
        TGWndOpenHelper.Instance.ShowShop(null);
    }

    public void OnPurchaseAPOK()
    {
        // The recharge is sent only if the paid-stone balance covers the AP charge cost from the
        // economy table. Otherwise the player gets a message asking for more stones.
        if (TGMasterInfos.Instance.MasterSuperGodStone < TGEconomyconstsTable.Instance.MainConsts.APCharge.SuperGodStone)
        {
            TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get("UIMsgChargeStone"), TGUIMsg.MsgType.OK, null, null);
            return;
        }

        TGWWW.Instance.RequestHttp(new TGPacketRechargeAPoint(), OnResponsePurchaseAP);
    }

    void OnResponsePurchaseAP(bool Success, LitJson.JsonData Recv)
    {
        // Success is the transport result and "ret" is the server result. Both must be true before
        // the user info is applied.
        if (Success)
        {
            bool IsSuccess = (bool)Recv["ret"];
            if (IsSuccess == true)
            {
                TGMasterInfos.Instance.UpdateUserGoods(LitJson.JsonMapper.ToObject((string)Recv["userinfo"]));
                // The "userinfo" string is parsed again to read apoint and apoint_update_time.
                // Storing the update time makes the countdown in Update restart from the server's
                // value.
                TGMasterInfos.Instance.APoint = (int)LitJson.JsonMapper.ToObject(Recv["userinfo"].ToString())["apoint"];
                TGMasterInfos.Instance.APointUpdateTime = DateTime.Parse((string)LitJson.JsonMapper.ToObject(Recv["userinfo"].ToString())["apoint_update_time"]);
                Refresh();
            }
        }
        else
        {
            // On a failed request, the server's error_string is shown if the response has one.
            if (Recv != null)
            {
                if (Recv.HasValue("error_string"))
                {
                    TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, (string)Recv["error_string"], TGUIMsg.MsgType.OK, null, null);
                }
            }
        }
    }

    public void OnPurchaseAP()
    {
        // At or above the maximum, only a message is shown. Otherwise a three-choice dialog opens:
        // its first callback opens a yes/no confirm that calls OnPurchaseAPOK, and its second
        // callback opens the AP shop popup.
        if (TGMasterInfos.Instance.APoint >= TGMasterInfos.Instance.MaxAPoint)
        {
            TGUIMsg.Instance.ShowMsg(string.Empty, Localization.Get("UIMsgAlreadyMaxAPoint"), TGUIMsg.MsgType.OK, null, null);
            return;
        }

        TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Format("UIapRecoverinfo", TGEconomyconstsTable.Instance.MainConsts.APCharge.SuperGodStone), TGUIMsg.MsgType.YES_NO_CANCEL,
			        delegate
			        {
				        TGUIMsg.Instance.ShowMsg(string.Empty, Localization.Format("UIMsgChargeAP", TGEconomyconstsTable.Instance.MainConsts.APCharge.SuperGodStone), TGUIMsg.MsgType.YES_NO,
					        delegate
					        {
						        OnPurchaseAPOK();
					        }, null);
			        },
			        delegate
			        {
                        TGWndOpenHelper.Instance.ShowAPBPShop(TGUIAPChargePopup.ChargeType.AP);
			        }
		    );
    }

    void OnResponsePurchaseBP(bool Success, LitJson.JsonData Recv)
    {
        // Same flow as OnResponsePurchaseAP, using the bpoint fields.
        if (Success)
        {
            bool IsSuccess = (bool)Recv["ret"];
            if (IsSuccess == true)
            {
                TGMasterInfos.Instance.UpdateUserGoods(LitJson.JsonMapper.ToObject((string)Recv["userinfo"]));
                TGMasterInfos.Instance.BPoint = (int)LitJson.JsonMapper.ToObject(Recv["userinfo"].ToString())["bpoint"];
                TGMasterInfos.Instance.BPointUpdateTime = DateTime.Parse((string)LitJson.JsonMapper.ToObject(Recv["userinfo"].ToString())["bpoint_update_time"]);
                Refresh();
            }
        }
        else
        {
            if (Recv != null)
            {
                if (Recv.HasValue("error_string"))
                {
                    TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, (string)Recv["error_string"], TGUIMsg.MsgType.OK, null, null);
                }
            }
        }
    }

    public void OnPurchaseBPOK()
    {
        // Same stone check as OnPurchaseAPOK, against the BP charge cost.
        if (TGMasterInfos.Instance.MasterSuperGodStone < TGEconomyconstsTable.Instance.MainConsts.BPCharge.SuperGodStone)
        {
            TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get("UIMsgChargeStone"), TGUIMsg.MsgType.OK, null, null);
            return;
        }

        TGWWW.Instance.RequestHttp(new TGPacketRechargeBPoint(), OnResponsePurchaseBP);
    }

    public void OnPurchaseBP()
    {
        // Same dialog chain as OnPurchaseAP, using the BP keys, cost and shop type.
        if (TGMasterInfos.Instance.BPoint >= TGMasterInfos.Instance.MaxBPoint)
        {
            TGUIMsg.Instance.ShowMsg(string.Empty, Localization.Get("UIMsgAlreadyMaxBPoint"), TGUIMsg.MsgType.OK, null, null);
            return;
        }

        TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Format("UIbpRecoverinfo", TGEconomyconstsTable.Instance.MainConsts.BPCharge.SuperGodStone), TGUIMsg.MsgType.YES_NO_CANCEL,
			        delegate
			        {
				        TGUIMsg.Instance.ShowMsg(string.Empty, Localization.Format("UIMsgChargeBP", TGEconomyconstsTable.Instance.MainConsts.BPCharge.SuperGodStone), TGUIMsg.MsgType.YES_NO,
					        delegate
					        {
						        OnPurchaseBPOK();
					        }, null);
			        },
			        delegate
			        {
                        TGWndOpenHelper.Instance.ShowAPBPShop(TGUIAPChargePopup.ChargeType.BP);
			        }
		    );
    }

    public bool IsActive()
    {
        // Reports only the title root's own active flag, not whether its parents are active.
        return TitleRoot.activeSelf;
    }

    public void Restore()
    {
        TitleRoot.SetActive(true);
        Refresh();
        
        // Ends a running screen transition after the bar is shown again.
        TGScreenTransition.Instance.EndTransition();
    }

    void Refresh()
    {
    }

    public TGWndBase GetPrevWindow()
    {
        // Second entry from the top. It returns null with fewer than two entries, and it can also
        // be null when that window was collected.
        if (OpenedWnds.Count < 2)
            return null;

        return (TGWndBase)OpenedWnds[OpenedWnds.Count - 2].Target;
    }

    public TGWndBase GetCurWindow()
    {
        // Top entry, or null when the stack is empty or its window was collected.
        if(OpenedWnds.Count < 1)
            return null;

        return (TGWndBase)OpenedWnds[OpenedWnds.Count - 1].Target;
    }

    public void CloseWndsToTarget<WndType>() where WndType : TGWndBase
    {
        // The closing happens in the callback, after the screen transition starts. The flag blocks
        // a second request until then.
        if(NowCloseWndsToTarget)
            return;

        NowCloseWndsToTarget = true;
        TGScreenTransition.Instance.StartTransition(CloseWndsToTargetCallback<WndType>);
    }

    public void CloseWndsToTargetCallback<WndType>() where WndType : TGWndBase
    {
        // Walks from the top down. Each live, closable window is hidden, cleared and removed. The
        // walk stops after removing the first window of WndType, or before a window that cannot
        // close, which stays on the stack. Dead entries are removed. For example, stack [A,
        // B:WndType, C, D] ends as [A].
        NowCloseWndsToTarget = false;
        for ( int i = OpenedWnds.Count - 1 ; i >= 0 ; --i)
        {
            if (OpenedWnds[i].Target != null)
            {
                if(((TGWndBase)OpenedWnds[i].Target).IsCanClose())
                {
                    ((TGWndBase)OpenedWnds[i].Target).Hide();
                    ((TGWndBase)OpenedWnds[i].Target).Clear();
                    if (((TGWndBase)OpenedWnds[i].Target) as WndType != null)
                    {
                        OpenedWnds.RemoveAt(i);
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
            OpenedWnds.RemoveAt(i);
        }

        // Restores the topmost live window left and drops dead entries above it. If every
        // remaining window is a popup, the sub bar is turned off and home is restored, or the main
        // scene render is turned back on.
        while (OpenedWnds.Count > 0)
        {
            System.WeakReference wndRef = OpenedWnds[OpenedWnds.Count - 1];
            if (wndRef.Target != null)
            {
                ((TGWndBase)wndRef.Target).Restore();
                bool allPopup = true;
                for (int i = 0 ; i < OpenedWnds.Count ; ++i)
                {
                    if (OpenedWnds[i].Target != null && ((TGWndBase)OpenedWnds[i].Target).IsPopup == false)
                    {
                        allPopup = false;
                        break;
                    }
                }
                if (allPopup == true)
                {
                    if (TGUIHome.Instance)
                    {
                        // IsPopup is true here, so UpdateSubBarResources skips its "windows still
                        // open" guard and hides the sub bar.
                        UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, SubType.Type1, true);

                        TGUIHome.Instance.Restore();
                    }
                    else
                    {
                        UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, SubType.Type1, true, false);
                        TGGlobal.ToggleMainRender(true);
                    }
                }
                return;
            }
            OpenedWnds.RemoveAt(OpenedWnds.Count - 1);
        }

        // Only reached when the stack ends up empty: the buttons are reset and home or the main
        // scene is shown again.
        ResetTopBtns();

        if (TGUIHome.Instance)
        {
            TGUIHome.Instance.Restore();
        }
        else
        {
            TGGlobal.ToggleMainRender(true);
            TGScreenTransition.Instance.EndTransition();
        }
    }

    /// <summary>
    /// 창을 파괴하지 않고 UI화면 목록에서 제외시켜준다.
    /// 단순 인벤토리의 정보만 지우기 때문에 창을 파괴하려면 별도의 명령이 필요하다.
    /// </summary>
    public void DeleteFromOpenWnds(TGWndBase wnd)
    {
        // Removes the first matching entry from the top and clears that window without destroying
        // it. On a match the method returns at once. The scene root is re-activated only when no
        // entry matched and the stack is empty.
        for (int i = OpenedWnds.Count - 1 ; i >= 0 ; --i)
        {
            if (OpenedWnds[i].Target as UnityEngine.Object == wnd)
            {
                ((TGWndBase)OpenedWnds[i].Target).Clear();
                OpenedWnds.RemoveAt(i);
                return;
            }
        }

        if (OpenedWnds.Count == 0)
        {
            RootActive(true, TGSceneManager.Instance.GetCurrentScene());
        }
    }

    void OnWorldMap()
    {
        // The edit button of the in-game bar opens the world map.
        TGWndOpenHelper.Instance.ShowWorldMapUI();
    }

    void OnBack()
    {
        // With no windows open, Back takes the first matching exit in this order: dungeon field,
        // massive dungeon (after a confirm), town, friend holy town entered from home, friend holy
        // town entered from the massive dungeon. If none applies and home is reachable, it goes
        // home. With windows open, the top window handles Back.
        if (OpenedWnds.Count == 0)
        {
            if(TGDungeonField.Instance)
            {
                TGDungeonField.Instance.OnDungeonFieldExit();
            }
            else if(TGMDungeonField.Instance)
            {
                TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgCheckExitInstance", TGUIMsg.MsgType.YES_NO,
			        delegate
			        {
                        TGMDungeonField.Instance.OnMDungeonFieldExit();
			        }, null);
            }
            else if(TGTown.Instance)
            {
                TGTown.Instance.OnBackTown(TGEnums.TownGateDir.END);
            }
            else if (TGHolyTownSystem.Instance != null && TGHolyTownManager.Instance.IsFriendTown() && TGSceneManager.Instance.PrevScene == TGSceneManager.TGScene.TG_HOME)
            {
                TGScreenTransition.Instance.StartTransition(TGSceneManager.Instance.ComebackFriendUI, true, false);
            }
            else if (TGHolyTownSystem.Instance != null && TGHolyTownManager.Instance.IsFriendTown() && TGSceneManager.Instance.PrevScene == TGSceneManager.TGScene.TG_MASSIVEDUNGEONFIELD)
            {
                TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.GotoWorld(true));
            }
            else if (TGSceneManager.Instance.CanGoHome())
            {
                // 맨위에 있을 때 뒤로 가기를 누르면 - 일단 홈으로 보낸다.
                TGScreenTransition.Instance.StartTransition(Instance.OnHomeCallback);
            }
        }
        else
        {
            GetCurWindow().OnBack();
        }
    }

    public void OnBackCallback()
    {
        // Pops the top entry whether or not its window can close, then hides and clears it.
        if(OpenedWnds.Count <= 0)
            return;

        System.WeakReference wndRef = OpenedWnds[OpenedWnds.Count - 1];
        OpenedWnds.RemoveAt(OpenedWnds.Count - 1);
        ((TGWndBase)wndRef.Target).Hide();
        ((TGWndBase)wndRef.Target).Clear();

        // Restores the next live window, dropping dead entries. If all remaining windows are
        // popups, the main scene render is re-enabled.
        while(OpenedWnds.Count > 0)
        {
            wndRef = OpenedWnds[OpenedWnds.Count - 1];
            if (wndRef.Target != null)
            {
                ((TGWndBase)wndRef.Target).Restore();
                bool allPopup = true;
                for (int i = 0 ; i < OpenedWnds.Count ; ++i)
                {
                    if (OpenedWnds[i].Target != null && ((TGWndBase)OpenedWnds[i].Target).IsPopup == false)
                    {
                        allPopup = false;
                        break;
                    }
                }
                if (allPopup == true)
                {
                    TGGlobal.ToggleMainRender(true);
                }
                return;
            }
            OpenedWnds.RemoveAt(OpenedWnds.Count - 1);
        }

        // Empty stack: same ending as CloseWndsToTargetCallback.
        ResetTopBtns();

        if (TGUIHome.Instance)
        {
            TGUIHome.Instance.Restore();
        }
        else
        {
            TGGlobal.ToggleMainRender(true);
            TGScreenTransition.Instance.EndTransition();
        }
    }

    public void OnHome()
    {
        // With no windows open, it transitions straight to OnHomeCallback. Otherwise the top
        // window decides, and nothing happens if that window was collected.
        if (OpenedWnds.Count == 0)
        {
            TGScreenTransition.Instance.StartTransition(Instance.OnHomeCallback);
        }
        else
        {
            System.WeakReference wndRef = OpenedWnds[OpenedWnds.Count - 1];
            if (wndRef.Target != null)
            {
                ((TGWndBase)wndRef.Target).OnHome();
            }
        }
    }

    public virtual void OnHomeCallback()
    {
        // Closes from the top until it reaches a window that cannot close. That window and
        // everything below it stay, and the top one is restored.
        for (int i = OpenedWnds.Count - 1 ; i >= 0 ; --i)
        {
            if (OpenedWnds[i].Target != null)
            {
                if (((TGWndBase)OpenedWnds[i].Target).IsCanClose())
                {
                    ((TGWndBase)OpenedWnds[i].Target).Hide();
                    ((TGWndBase)OpenedWnds[i].Target).Clear();
                }
                else
                {
                    break;
                }
            }
            OpenedWnds.RemoveAt(i);
        }

        if (OpenedWnds.Count > 0)
        {
            System.WeakReference wndRef = OpenedWnds[OpenedWnds.Count - 1];
            ((TGWndBase)wndRef.Target).Restore();
            bool allPopup = true;
            for (int i = 0 ; i < OpenedWnds.Count ; ++i)
            {
                if (OpenedWnds[i].Target != null && ((TGWndBase)OpenedWnds[i].Target).IsPopup == false)
                {
                    allPopup = false;
                    break;
                }
            }
            if (allPopup == true)
            {
                TGGlobal.ToggleMainRender(true);
            }
            return;
        }

        // The stack is empty at this point. Hiding the sub bar with IsPopup false passes the guard
        // in UpdateSubBarResources because no windows remain.
        OpenedWnds.Clear();

        UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, SubType.Type1, false);

        if (TGUIHome.Instance)
        {
            TGUIHome.Instance.Restore();
        }
        else if (TGSceneManager.Instance.CanGoHome())
        {
            // Without a home UI in this scene, it loads the home scene if going home is allowed.
            StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_HOME));
        }
    }

    public void RestoreWnd()
    {
        if (GetCurWindow())
        {
            GetCurWindow().Restore();
        }
    }

    public void HideAllWnds()
    {
        // Hides every live window but leaves them all in OpenedWnds.
        for (int i = OpenedWnds.Count - 1 ; i >= 0 ; --i)
        {
            if (OpenedWnds[i].Target != null)
            {
                ((TGWndBase)OpenedWnds[i].Target).Hide();
            }
        }
    }

    public void CloseAllWnds()
    {
        // Same closing loop as OnHomeCallback, but it only re-enables the main render instead of
        // going home.
        for (int i = OpenedWnds.Count - 1 ; i >= 0 ; --i)
        {
            if (OpenedWnds[i].Target != null)
            {
                if (((TGWndBase)OpenedWnds[i].Target).IsCanClose())
                {
                    ((TGWndBase)OpenedWnds[i].Target).Hide();
                    ((TGWndBase)OpenedWnds[i].Target).Clear();
                }
                else
                {
                    break;
                }
            }
            OpenedWnds.RemoveAt(i);
        }

        if (OpenedWnds.Count > 0)
        {
            System.WeakReference wndRef = OpenedWnds[OpenedWnds.Count - 1];
            ((TGWndBase)wndRef.Target).Restore();
            bool allPopup = true;
            for (int i = 0 ; i < OpenedWnds.Count ; ++i)
            {
                if (OpenedWnds[i].Target != null && ((TGWndBase)OpenedWnds[i].Target).IsPopup == false)
                {
                    allPopup = false;
                    break;
                }
            }
            if (allPopup == true)
            {
                TGGlobal.ToggleMainRender(true);
            }
            return;
        }

        TGGlobal.ToggleMainRender(true);
    }

    public void HideWorldMap()
    {
        // Hides the in-game edit button, the quest button and the clear gauge.
        TGUtil.GetChild(GameRoot.transform, "btn_Edit").SetActive(false);
        BtnQuest.gameObject.SetActive(false);
        ClearGage.SetActive(false);
    }

    public void ShowWorldMap()
    {
        TGUtil.GetChild(GameRoot.transform, "btn_Edit").SetActive(true);

        // Here the quest button is shown whenever any indicator is active, without the
        // scenario-quest check that OnIndicatorUpdated applies on its next call.
        BtnQuest.gameObject.SetActive(true && TGEventManager.Instance.ActiveIndicatorObjects.Count > 0);

        SetClearGage();
    }

    public void Hide()
    {
        if (TitleRoot)
        {
            TitleRoot.SetActive(false);
        }
    }


    public void Show()
    {
        // Any open boost tooltip is closed before the bar is shown.
        if(BoostTooltip != null)
            BoostTooltip.SetActive(false);

        if (TitleRoot == null)
        {
            ShowRoutine();
        }
        else
        {
            TitleRoot.SetActive(true);
        }
    }

    /// <summary>
    /// 다른 씬의 프로시저로 넘어 갈 때, 문제가 있으면 수정 확인 요청
    /// </summary>
    void ShowRoutine()
    {
        UpdateTopBarResources();
        TitleRoot.SetActive(true);
    }

    public void FadeInProcedure()
    {
        // Coroutines started by name can be stopped by name, so a running fade is stopped before a
        // new one starts.
        StopCoroutine("FadeIn");
        StartCoroutine("FadeIn");
    }

    public void FadeOutProcedure()
    {
        StopCoroutine("FadeOut");
        StartCoroutine("FadeOut");
    }

    public IEnumerator FadeIn()
    {
        // The holy-town and normal branches do the same thing: slide TitleRoot back to the origin
        // and fade the edit button and system-message panel in over 0.3 s. ignoreTimeScale is
        // false, so the tweens follow the game's time scale.
        if (TitleRoot)
        {
            if (TGHolyTownSystem.Instance)
            {
                if (TitleRoot)
                {
                    TweenPosition Hometween = TweenPosition.Begin(TitleRoot, 0.3f, Vector3.zero);
                    Hometween.ignoreTimeScale = false;
                }

                if (GameRoot)
                {
                    GameObject BtnEdit = TGUtil.GetChild(GameRoot.transform, "btn_Edit");
                    if (BtnEdit)
                    {
                        TweenAlpha BtnEditTween = TweenAlpha.Begin(BtnEdit, 0.3f, 1f);
                        BtnEditTween.ignoreTimeScale = false;
                    }
                }
            }         
            else
            {
                if (TitleRoot)
                {
                    TweenPosition Hometween = TweenPosition.Begin(TitleRoot, 0.3f, Vector3.zero);
                    Hometween.ignoreTimeScale = false;
                }

                if (GameRoot)
                {
                    GameObject BtnEdit = TGUtil.GetChild(GameRoot.transform, "btn_Edit");
                    if (BtnEdit)
                    {
                        TweenAlpha BtnEditTween = TweenAlpha.Begin(BtnEdit, 0.3f, 1f);
                        BtnEditTween.ignoreTimeScale = false;
                    }
                }

            }
            if (TGUISystemMessage.Instance)
            {
                if (TGUISystemMessage.Instance.PanelRoot)
                {
                    TweenAlpha TopAlpha = TweenAlpha.Begin(TGUISystemMessage.Instance.PanelRoot, 0.3f, 1f);
                    TopAlpha.ignoreTimeScale = false;
                }
            }
            // Waits for the tween length, so callers that yield on this coroutine resume once the
            // fade ends.
            yield return TGUtil.GetWaitForSeconds(0.3f);
        }
        yield break;
    }

    public IEnumerator FadeOut()
    {
        if (TitleRoot)
        {
            // Slides TitleRoot up by 600 in holy town and by 400 elsewhere, and fades the edit
            // button and system panel out over 0.3 s.
            if (TGHolyTownSystem.Instance)
            {
                TweenPosition HomeTween = TweenPosition.Begin(TitleRoot, 0.3f, new Vector3(0f, 600f, 0f));
                HomeTween.ignoreTimeScale = false;

                TweenAlpha BtnEditTween = TweenAlpha.Begin(TGUtil.GetChild(GameRoot.transform, "btn_Edit"), 0.3f, 0f);
                BtnEditTween.ignoreTimeScale = false;
            }
            else
            {
                TweenPosition HomeTween = TweenPosition.Begin(TitleRoot, 0.3f, new Vector3(0f, 400f, 0f));
                HomeTween.ignoreTimeScale = false;

                TweenAlpha BtnEditTween = TweenAlpha.Begin(TGUtil.GetChild(GameRoot.transform, "btn_Edit"), 0.3f, 0f);
                BtnEditTween.ignoreTimeScale = false;

            }

            if (TGUISystemMessage.Instance)
            {
                TweenAlpha TopAlpha = TweenAlpha.Begin(TGUISystemMessage.Instance.PanelRoot, 0.3f, 0f);
                TopAlpha.ignoreTimeScale = false;
            }
            yield return TGUtil.GetWaitForSeconds(0.3f);
        }
        yield break;
    }

    void Update()
    {
        if (IsInitFinished == false || TGMasterInfos.Instance == null)
            return;

        // The casts make these float divisions. A maximum of 0 gives Infinity or NaN instead of an
        // exception.
        APGauge = (float)TGMasterInfos.Instance.APoint / TGMasterInfos.Instance.MaxAPoint;
        BPGauge = (float)TGMasterInfos.Instance.BPoint / (float)TGMasterInfos.Instance.MaxBPoint;

        System.DateTime curTime = TGUtil.CurTime();

        // One regeneration interval, Stamina.Min minutes long. The countdown is the last update
        // time plus one interval minus now. For example, with a 5-minute interval and 3 m 20 s
        // since the update, it shows "01:40".
        TimeSpan timeOneMinute = System.TimeSpan.FromTicks(TGEconomyconstsTable.Instance.MainConsts.Stamina.Min * TimeSpan.TicksPerMinute);
        if (TGMasterInfos.Instance.APoint >= TGMasterInfos.Instance.MaxAPoint)
        {
            LabelAPTime.text = string.Empty;
        }
        else
        {
            TimeSpan APleftTime = new TimeSpan(TGMasterInfos.Instance.APointUpdateTime.Ticks + timeOneMinute.Ticks - curTime.Ticks);
            // TimeSpan.Minutes is the 0 to 59 component, so any hours are not shown.
            LabelAPTime.text = APleftTime.Minutes.ToString("00") + ":" + APleftTime.Seconds.ToString("00");
        }
        LabelBP.text = TGMasterInfos.Instance.BPoint.ToString() + "/" + TGMasterInfos.Instance.MaxBPoint.ToString();
        if (TGMasterInfos.Instance.BPoint >= TGMasterInfos.Instance.MaxBPoint)
        {
            LabelBPTime.text = string.Empty;
        }
        else
        {
            TimeSpan BPleftTime = new TimeSpan(TGMasterInfos.Instance.BPointUpdateTime.Ticks + timeOneMinute.Ticks - curTime.Ticks);
            LabelBPTime.text = BPleftTime.Minutes.ToString("00") + ":" + BPleftTime.Seconds.ToString("00");
        }

        // The home-bar countdown text is copied to the sub and in-game labels, so all three show
        // the same time.
        SubLabelAPTime.text = InGameLabelAPTime.text = LabelAPTime.text;
        SubLabelBPTime.text = InGameLabelBPTime.text = LabelBPTime.text;

        // Event icons fill slots from 0, then boost items fill the remaining slots in order, and
        // unused slots are hidden. For example, with 5 slots, 2 iconed events and 1 boost item,
        // slots 0–1 are events, slot 2 is the item and slots 3–4 are hidden. The number of iconed
        // events must not exceed BoostList.Count, because boostIndex indexes it unchecked.
        int boostIndex = 0;
        List<TGMasterInfos.CurrentEvent> item = TGMasterInfos.Instance.GetActiveEvents();
        CurEvents.Clear();
        for(int i = 0; i < item.Count; ++i)
        {
            // Events without an icon take no slot and are left out of CurEvents, so slot indexes
            // stay aligned with CurEvents.
            if(TGUtil.GetEventIcon(item[i].Type) == string.Empty)
                continue;

            if (!BoostList[boostIndex].gameObject.activeSelf)
                BoostList[boostIndex].gameObject.SetActive(true);

            BoostList[boostIndex].spriteName = TGUtil.GetEventIcon(item[i].Type);
            boostIndex++;
            CurEvents.Add(item[i]); // BoostListIcon 위치를 CurEvents에 저장하여 Tooltip 출력.
        }

        for (int i = boostIndex; i < BoostList.Count; ++i) 
        {
            if (i - boostIndex < TGBoostItem.Instance.BoostItems.Count)
            {
                if (!BoostList[i].gameObject.activeSelf)
                    BoostList[i].gameObject.SetActive(true);

                BoostList[i].spriteName = TGBoostitemsTable.Instance.GetBoostItem(TGBoostItem.Instance.BoostItems[i - boostIndex].Index).Icon;
            }
            else
            {
                // 개수 부족
                if (BoostList[i].gameObject.activeSelf)
                    BoostList[i].gameObject.SetActive(false);
            }
        }
    }

    void LateUpdate()
    {
        if (IsInitFinished == false || TGMasterInfos.Instance == null)
            return;

        // Only the first active root is animated. Its gauges move at one full bar per second;
        // going from 0.2 to 0.8 takes 0.6 s. The values are then copied to the other roots so
        // switching roots does not make the gauges jump.
        if (MainRoot != null && MainRoot.activeSelf)
        {
            // On the home bar the experience gauge jumps straight to the target instead of easing
            // toward it.
            SpriteExpGauge.fillAmount = UserEXP;
            SpriteAPGauge.fillAmount = Mathf.MoveTowards(SpriteAPGauge.fillAmount, APGauge, Time.deltaTime * 1f);
            SpriteBPGauge.fillAmount = Mathf.MoveTowards(SpriteBPGauge.fillAmount, BPGauge, Time.deltaTime * 1f);
            SubSpriteExpGauge.fillAmount = SpriteExpGauge.fillAmount;
            SubSpriteAPGauge.fillAmount = SpriteAPGauge.fillAmount;
            SubSpriteBPGauge.fillAmount = SpriteBPGauge.fillAmount;
            InGameSpriteAPGauge.fillAmount = SpriteAPGauge.fillAmount;
            InGameSpriteBPGauge.fillAmount = SpriteBPGauge.fillAmount;

            SetAPText(LabelAP);
            SetBPText(LabelBP);
        }
        else if (SubRoot != null && SubRoot.activeSelf)
        {
            // 0일 때 스탯창 렙업했을 시 게이지바 차오르는 효과를 바로 보여주기 위함
            if (SubSpriteExpGauge.fillAmount > UserEXP)
            {
                SubSpriteExpGauge.fillAmount = 0;
            }

            SubSpriteExpGauge.fillAmount = Mathf.MoveTowards(SubSpriteExpGauge.fillAmount, UserEXP, Time.deltaTime * 1f);
            SubSpriteAPGauge.fillAmount = Mathf.MoveTowards(SubSpriteAPGauge.fillAmount, APGauge, Time.deltaTime * 1f);
            SubSpriteBPGauge.fillAmount = Mathf.MoveTowards(SubSpriteBPGauge.fillAmount, BPGauge, Time.deltaTime * 1f);

            SubLabelBP.text = TGMasterInfos.Instance.BPoint.ToString() + "/" + TGMasterInfos.Instance.MaxBPoint.ToString();

            SetAPText(SubLabelAP);
            SetBPText(SubLabelBP);

            SpriteExpGauge.fillAmount = SubSpriteExpGauge.fillAmount;
            SpriteAPGauge.fillAmount = SubSpriteAPGauge.fillAmount;
            SpriteBPGauge.fillAmount = SubSpriteBPGauge.fillAmount;
            InGameSpriteAPGauge.fillAmount = SubSpriteAPGauge.fillAmount;
            InGameSpriteBPGauge.fillAmount = SubSpriteBPGauge.fillAmount;
        }
        else if (GameRoot != null && GameRoot.activeSelf)
        {
            InGameSpriteAPGauge.fillAmount = Mathf.MoveTowards(InGameSpriteAPGauge.fillAmount, APGauge, Time.deltaTime * 1f);
            InGameSpriteBPGauge.fillAmount = Mathf.MoveTowards(InGameSpriteBPGauge.fillAmount, BPGauge, Time.deltaTime * 1f);

            InGameLabelBP.text = TGMasterInfos.Instance.BPoint.ToString() + "/" + TGMasterInfos.Instance.MaxBPoint.ToString();

            SetAPText(InGameLabelAP);
            SetBPText(InGameLabelBP);
            
            SubSpriteAPGauge.fillAmount = InGameSpriteAPGauge.fillAmount;
            SubSpriteBPGauge.fillAmount = InGameSpriteBPGauge.fillAmount;
            SpriteAPGauge.fillAmount = InGameSpriteAPGauge.fillAmount;
            SpriteBPGauge.fillAmount = InGameSpriteBPGauge.fillAmount;
        }
        else if (HolyRoot != null && HolyRoot.activeSelf)
        {
            // Same restart-from-empty rule as the sub bar, for the holy-town experience gauge.
            if(HolySprExp.fillAmount > UserEXP)
            {
                HolySprExp.fillAmount = 0;
            }

            HolySprExp.fillAmount = Mathf.MoveTowards(HolySprExp.fillAmount, UserEXP, Time.deltaTime * 1f);
        }
    }

    public void UpdateTopBarResources()
    {
        // Does nothing until GatherUIs has run and the master has a level of at least 1.
        if (LabelUserID == null || TGMasterInfos.Instance == null)
            return;

        int masterLevel = TGMasterInfos.Instance.MasterLevel;
        if (masterLevel <= 0)
            return;

        LabelUserID.text = TGMasterInfos.Instance.NickName;
        LabelLevel.text = masterLevel.ToString();
        // Experience ratio = MasterExp / (ExpMax − ExpMin + 1) of the current level. For example,
        // a range of 100..199 with MasterExp 50 gives 50 / 100 = 0.5.
        UserEXP = (float)TGMasterInfos.Instance.MasterExp / (TGMasterTable.Instance.Masters[masterLevel].ExpMax - TGMasterTable.Instance.Masters[masterLevel].ExpMin + 1);
        APGauge = (float)TGMasterInfos.Instance.APoint / TGMasterInfos.Instance.MaxAPoint;
        LabelCrone.text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterGold);
        LabelSuperGodStone.text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterSuperGodStone);
        LabelGodStone.text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterGodStone);
        // The raid slot shows the count and icon of CurToken, so it matches what RefreshToken last
        // displayed.
        LabelMainRaidToken.text = TGUtil.GetThousandComma(GetCurToken());
        SprMainRaidToken.spriteName = GetCurTokenIConName();

        LblCashStone.text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterSuperGodStone);
        LblFreeStone.text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterGodStone);
        LblGold.text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterGold);
        LblSubRaidToken.text = TGUtil.GetThousandComma(GetCurToken());
        SprSubRaidToken.spriteName = GetCurTokenIConName();

        HolyLblCashStone.text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterSuperGodStone);
        HolyLblFreeStone.text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterGodStone);
        HolyLblGold.text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterGold);

        SetAPText(LabelAP);
        SetBPText(LabelBP);
    }

    void SetAPText(UILabel label)
    {
        string color = "FFFFFF";
        // The value is wrapped in a color tag that closes with [-], and a different color is used
        // when AP is above its maximum. For example, AP 12 of 10 renders as "[color]12[-]/10".
        if(TGMasterInfos.Instance.MaxAPoint < TGMasterInfos.Instance.APoint)
        {
            color = "4ffdff";
        }

        label.text = string.Format("[{0}]{1}[-]/{2}", color, TGMasterInfos.Instance.APoint.ToString(), TGMasterInfos.Instance.MaxAPoint.ToString());
    }

    void SetBPText(UILabel label)
    {
        // Same markup as SetAPText, with its own color for BP above the maximum.
        string color = "FFFFFF";
        if (TGMasterInfos.Instance.MaxBPoint < TGMasterInfos.Instance.BPoint)
        {
            color = "fff94f";
        }

        label.text = string.Format("[{0}]{1}[-]/{2}", color, TGMasterInfos.Instance.BPoint.ToString(), TGMasterInfos.Instance.MaxBPoint.ToString());
    }

    public void HideAllTopMenus()
    {
        // Hides all four roots and both navigation buttons; RootActive or HolyTownBarShow shows
        // them again.
        MainRoot.SetActive(false);
        GameRoot.SetActive(false);
        SubRoot.SetActive(false);
        HolyRoot.SetActive(false);

        BtnBack.gameObject.SetActive(false);
        BtnHome.gameObject.SetActive(false);
    }

    public void UpdateSubBarResources(bool isActive, string Title = "", string PageInfo = "", string PageInfo2 = "", SubType type = SubType.Type1, bool IsPopup = false ,bool RaidTokenAutoMode = false)
    {
        // A request to turn the sub bar off is ignored while non-popup windows remain open, so
        // closing one window does not drop the bar another window still uses.
        bool bIsActive = false;
        if (isActive == false && OpenedWnds.Count > 0 && IsPopup == false)
        {
            bIsActive = true;
        }

        if(bIsActive)
            return;

        // Sets whether CurTokenAutoChange rotates through all tokens or holds TokenValue.
        isAutoTokenMode = RaidTokenAutoMode;

        // The scene roots are shown unless this call activates the sub bar for a non-popup window;
        // only then does RootActive switch to the sub root.
        RootActive(isActive == false ? true : (IsPopup ? true : false), TGSceneManager.TGScene.TG_INIT);

        if (isActive)
        {
            // The item shop and raid room change the Type4 layout: both keep the name and exp
            // groups and hide Type1, but only the item shop also keeps Type1 unshifted.
            bool bIgnoreType = GetCurWindow() is TGWndItemShop;
            bool bIgnoreType2 = GetCurWindow() is TGWndRaidRoom;

            int masterLevel = TGMasterInfos.Instance.MasterLevel;

            //Type1 = 기본  2 = HUD 숨김  3 = (날씨 / 솥 / 강화 / 인벤 / 빌딩Upgrade / TC / 퀘스트리워드 /교회 / Party 편성에서만 나옴 ) 4 = (상점에 게이지바, 토큰 정보 안 보이도록.
            SubType1.SetActive(((type == SubType.Type1) || (type == SubType.Type4 && (bIgnoreType == false && bIgnoreType2 == false))) && IsPopup == false);
            SubType2.SetActive(type == SubType.Type2 && IsPopup == false);
            SubType3.SetActive(type == SubType.Type3 && IsPopup == false);
            SubType4.SetActive(type == SubType.Type4 && IsPopup == false);
            // In Type4, Type1 is shifted 740 to the left, except under the item shop.
            SubType1.transform.localPosition = (type == SubType.Type4 && bIgnoreType == false) ? Vector3.right * -740 : Vector3.zero;
            TGUtil.GetChild(SubRoot.transform, "grp_Exp").SetActive(((type == SubType.Type4 && bIgnoreType == false && bIgnoreType2 == false) ? false : true));
            TGUtil.GetChild(SubRoot.transform, "grp_NameBG").SetActive(((type == SubType.Type4 && bIgnoreType == false && bIgnoreType2 == false) ? false : true));
            TGUtil.GetChild(SubRoot.transform, "grp_Name").SetActive(((type == SubType.Type4 && bIgnoreType == false && bIgnoreType2 == false) ? false : true));

            PopupActive.SetActive(PageInfo != string.Empty && IsPopup == false);
            PageInfoActive.SetActive(PageInfo != string.Empty && IsPopup == false);
            PageInfo2Active.SetActive(PageInfoActive.activeSelf == false && PageInfo2 != string.Empty && IsPopup == false);

            // Raises the menu panel above the opened window while the sub bar shows.
            MenuRoot.GetComponent<UIPanel>().depth = 3000;

            // Both real and escaped newlines and returns are removed, so the title stays on one
            // line.
            LblTitle.text = Localization.Get(Title).Replace("\n", string.Empty).Replace("\\n", string.Empty).Replace("\r", string.Empty).Replace("\\r", string.Empty);

            InfoStrings.Clear();
            // Page info split on '$'. More than one piece starts UpdatePageInfo to rotate them;
            // for example, "A$B" shows A, then B, five seconds each. A single piece stops any
            // rotation and is shown as is.
            if (PageInfo.Split('$').Length > 1)
            {
                for (int i = 0; i < PageInfo.Split('$').Length; i++)
                {
                    InfoStrings.Add(PageInfo.Split('$')[i]);
                }

                LblPageInfo.alpha = 1f;
                LblPageInfo.text = string.Empty;

                StopCoroutine("UpdatePageInfo");
                StartCoroutine("UpdatePageInfo");
            }
            else
            {
                StopCoroutine("UpdatePageInfo");
                LblPageInfo.alpha = 1f;
                LblPageInfo.text = PageInfo;
            }

            LblPageInfo2.text = PageInfo2;

            LblName.text = TGMasterInfos.Instance.NickName;
            LblLevel.text = Localization.Get("UIRankLevel") + TGMasterInfos.Instance.MasterLevel.ToString();
            LblCashStone.text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterSuperGodStone);
            LblFreeStone.text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterGodStone);
            LblGold.text = TGUtil.GetThousandComma(TGMasterInfos.Instance._MasterGold);
            
            // Sets the sub experience gauge and the target directly, so the sub bar opens already
            // filled to the right level.
            UserEXP = (float)TGMasterInfos.Instance.MasterExp / (TGMasterTable.Instance.Masters[masterLevel].ExpMax - TGMasterTable.Instance.Masters[masterLevel].ExpMin + 1);
            SubSpriteExpGauge.fillAmount = (float)TGMasterInfos.Instance.MasterExp / (TGMasterTable.Instance.Masters[masterLevel].ExpMax - TGMasterTable.Instance.Masters[masterLevel].ExpMin + 1);
            SetNextEXP(SubNextExp);
        }
        else
        {
            // Turning the sub bar off puts the menu panel back behind everything and hides the sub
            // root.
            MenuRoot.GetComponent<UIPanel>().depth = -200;
            SubRoot.SetActive(false);
        }
    }

    IEnumerator UpdatePageInfo()
    {
        // Each piece fades in over 0.3 s and stays for 5 s. SubRoot is checked only after a full
        // pass through the list, so the last cycle finishes before the loop ends.
        while (SubRoot.activeSelf)
        {
            for (int i = 0; i < InfoStrings.Count; i++)
            {
                LblPageInfo.alpha = 0;
                TweenAlpha LblPageInfoTween = TweenAlpha.Begin(LblPageInfo.gameObject, 0.3f, 1f);
                LblPageInfo.text = InfoStrings[i].ToString();
                yield return TGUtil.GetWaitForSeconds(5f);
            }
        }
    }

    public void SetNextEXP(UILabel label)
    {
        // Shows the next level's ExpMin minus the total experience; for example, 500 − 430 gives
        // "Next : 70". At the last level, the current level's ExpMax is used instead.
        if (TGMasterTable.Instance.Masters.ContainsKey(TGMasterInfos.Instance.MasterLevel + 1))
        {
            label.text = "Next : " + (TGMasterTable.Instance.Masters[TGMasterInfos.Instance.MasterLevel + 1].ExpMin - TGMasterInfos.Instance.MasterTotalExp).ToString();
        }
        else
        {
            label.text = "Next : " + (TGMasterTable.Instance.Masters[TGMasterInfos.Instance.MasterLevel].ExpMax - TGMasterInfos.Instance.MasterTotalExp).ToString();
        }
    }

    public void ForceMenuRootState()
    {
        // Puts the menu panel back behind other panels without touching the roots.
        MenuRoot.GetComponent<UIPanel>().depth = -200;
    }

    public void ShowGrpToken(bool isActive, GameObject GrpRaidToken = null)
    {
        // With no group passed, both the home and sub token lists are set. Counts are refreshed in
        // all ten labels only when showing.
        if (GrpRaidToken == null)
        {
            MainGrpRaidToken.SetActive(isActive);
            SubGrpRaidToken.SetActive(isActive);
        }
        else
        {
            GrpRaidToken.SetActive(isActive);
        }

        if (isActive)
        {
            MainTokenLabels[0].text = TGUtil.GetThousandComma(TGMasterInfos.Instance._MasterDT);
            MainTokenLabels[1].text = TGUtil.GetThousandComma(TGMasterInfos.Instance._MasterLT);
            MainTokenLabels[2].text = TGUtil.GetThousandComma(TGMasterInfos.Instance._MasterFT);
            MainTokenLabels[3].text = TGUtil.GetThousandComma(TGMasterInfos.Instance._MasterAT);
            MainTokenLabels[4].text = TGUtil.GetThousandComma(TGMasterInfos.Instance._MasterET);

            SubTokenLabels[0].text = TGUtil.GetThousandComma(TGMasterInfos.Instance._MasterDT);
            SubTokenLabels[1].text = TGUtil.GetThousandComma(TGMasterInfos.Instance._MasterLT);
            SubTokenLabels[2].text = TGUtil.GetThousandComma(TGMasterInfos.Instance._MasterFT);
            SubTokenLabels[3].text = TGUtil.GetThousandComma(TGMasterInfos.Instance._MasterAT);
            SubTokenLabels[4].text = TGUtil.GetThousandComma(TGMasterInfos.Instance._MasterET);
        }
    }

    // 자동 변경되는 토큰
    public int GetCurToken()
    {
        // Returns the master's count for CurToken, or 0 for any other value.
        switch (CurToken)
        {
            case TGEnums.ShopItemType.DarkToken:
                return TGMasterInfos.Instance._MasterDT;
            
            case TGEnums.ShopItemType.LightToken:
                return TGMasterInfos.Instance._MasterLT;
            
            case TGEnums.ShopItemType.FireToken:
                return TGMasterInfos.Instance._MasterFT;

            case TGEnums.ShopItemType.AquaToken:
                return TGMasterInfos.Instance._MasterAT;

            case TGEnums.ShopItemType.EarthToken:
                return TGMasterInfos.Instance._MasterET;

            default:
                return 0;
        }
    }

    public string GetCurTokenIConName()
    {
        // Returns an empty string for any other token. RefreshToken compares this name with the
        // slot sprites to detect a change.
        switch (CurToken)
        {
            case TGEnums.ShopItemType.DarkToken:
                return "UI_Top_c_4";

            case TGEnums.ShopItemType.LightToken:
                return "UI_Top_c_5";

            case TGEnums.ShopItemType.EarthToken:
                return "UI_Top_c_6";

            case TGEnums.ShopItemType.FireToken:
                return "UI_Top_c_7";

            case TGEnums.ShopItemType.AquaToken:
                return "UI_Top_c_8";
                

            default:
                return string.Empty;
        }
    }

    void OnEnable()
    {
        // The rotation runs only while the bar is enabled; it stops on disable and starts fresh
        // when re-enabled.
        StartCoroutine("CurTokenAutoChange");
    }

    void OnDisable()
    {
        StopCoroutine("CurTokenAutoChange");
    }

    public void SetTokenValue(TGEnums.ShopItemType tokentype)
    {
        // Maps the token to its 0 to 4 index. A type outside the five tokens leaves TokenValue
        // unchanged but still becomes CurToken. The slots refresh at once instead of waiting for
        // the next five-second tick.
        switch (tokentype)
        {
            case TGEnums.ShopItemType.DarkToken:
                TokenValue = TGGlobal.DarkTokenIndex - TGGlobal.DarkTokenIndex;
                break;

            case TGEnums.ShopItemType.LightToken:
                TokenValue = TGGlobal.LightTokenIndex - TGGlobal.DarkTokenIndex;
                break;

            case TGEnums.ShopItemType.FireToken:
                TokenValue = TGGlobal.FireTokenIndex - TGGlobal.DarkTokenIndex;
                break;

            case TGEnums.ShopItemType.AquaToken:
                TokenValue = TGGlobal.AquaTokenIndex - TGGlobal.DarkTokenIndex;
                break;

            case TGEnums.ShopItemType.EarthToken:
                TokenValue = TGGlobal.EarthTokenIndex - TGGlobal.DarkTokenIndex;
                break;

            default:
                break;
        }

        CurToken = tokentype;
        RefreshToken();
    }

    public void SetTokenValue(TGEnums.AttrTypes tokentype)
    {
        // Attribute version of SetTokenValue. An unmatched attribute leaves both CurToken and
        // TokenValue unchanged.
        switch (tokentype)
        {
            case TGEnums.AttrTypes.Dark:
                CurToken = TGEnums.ShopItemType.DarkToken;
                TokenValue = TGGlobal.DarkTokenIndex - TGGlobal.DarkTokenIndex;
                break;

            case TGEnums.AttrTypes.Light:
                CurToken = TGEnums.ShopItemType.LightToken;
                TokenValue = TGGlobal.LightTokenIndex - TGGlobal.DarkTokenIndex;
                break;

            case TGEnums.AttrTypes.Fire:
                CurToken = TGEnums.ShopItemType.FireToken;
                TokenValue = TGGlobal.FireTokenIndex - TGGlobal.DarkTokenIndex;
                break;

            case TGEnums.AttrTypes.Aqua:
                CurToken = TGEnums.ShopItemType.AquaToken;
                TokenValue = TGGlobal.AquaTokenIndex - TGGlobal.DarkTokenIndex;
                break;

            case TGEnums.AttrTypes.Earth:
                CurToken = TGEnums.ShopItemType.EarthToken;
                TokenValue = TGGlobal.EarthTokenIndex - TGGlobal.DarkTokenIndex;
                break;

            default:
                break;
        }
        RefreshToken();
    }

    IEnumerator CurTokenAutoChange()
    {
        while (true)
        {
            // Every five seconds the auto index advances and wraps after the last label (4 becomes
            // 0). It advances even when auto mode is off, and then the fixed TokenValue decides
            // CurToken.
            yield return TGUtil.GetWaitForSeconds(5f);
            if (AutoChangeTokenValue < MainTokenLabels.Length - 1)
                ++AutoChangeTokenValue;
            else
                AutoChangeTokenValue = 0;

            switch (isAutoTokenMode ? AutoChangeTokenValue : TokenValue)
            {
                case 0:
                    CurToken = TGEnums.ShopItemType.DarkToken;
                    break;
                
                case 1:
                    CurToken = TGEnums.ShopItemType.LightToken;
                    break;
                
                case 2:
                    CurToken = TGEnums.ShopItemType.FireToken;
                    break;

                case 3:
                    CurToken = TGEnums.ShopItemType.AquaToken;
                    break;
                
                case 4:
                    CurToken = TGEnums.ShopItemType.EarthToken;
                    break;
            }            
            RefreshToken();
        }
    }

    void RefreshToken()
    {
        // Resource Bar 갱신
        if (SprMainRaidToken.spriteName != GetCurTokenIConName())
        {
            if (LabelMainRaidToken.gameObject.activeSelf)
            {
                LabelMainRaidToken.transform.parent.transform.localScale = Vector3.one * 0.93f;
                TweenScale.Begin(LabelMainRaidToken.transform.parent.gameObject, 0.2f, Vector3.one);
            }

            LabelMainRaidToken.text = TGUtil.GetThousandComma(GetCurToken());
            SprMainRaidToken.spriteName = GetCurTokenIConName();
        }

        // SubBar Resource Bar 갱신
        if (SprSubRaidToken.spriteName != GetCurTokenIConName())
        {
            // Same check for the sub bar, with a smaller pop from 0.96.
            if (LblSubRaidToken.gameObject.activeSelf)
            {
                LblSubRaidToken.transform.parent.transform.localScale = Vector3.one * 0.96f;
                TweenScale.Begin(LblSubRaidToken.transform.parent.gameObject, 0.2f, Vector3.one);
            }
            
            LblSubRaidToken.text = TGUtil.GetThousandComma(GetCurToken());
            SprSubRaidToken.spriteName = GetCurTokenIConName();
        }
    }

    /// <summary>
    /// 다른씬(월드맵->홀리타운 포탈)에 있다가 홀리타운으로 넘어올 때 HolyTownSystem만 들어 있는 오브젝트 SetActive(true) 명령어 어디로 빠졌는지 알 수 없어서 대처하기 위함.
    /// </summary>
    public void HolyTownBarShow()
    {
        // Shows only the holy root and the holy UI. In a friend's town, level holds the friend's
        // experience and masterexp the level derived from it; the player's resource and upgrade
        // groups are hidden and the population shows the friend's counts. In the player's own
        // town, those groups are shown and filled.
        MainRoot.SetActive(false);
        GameRoot.SetActive(false);
        SubRoot.SetActive(false);
        HolyRoot.SetActive(true);

        TGHolyTownUI.Instance.gameObject.SetActive(true);
        if (TGHolyTownManager.Instance.IsFriendTown())
        {
            int level = TGHolyTownManager.Instance.CurFriendExp;
            int masterexp = TGMasterInfos.Instance.GetLevelFromExp(level);
          HolyLabelUserID.text = TGHolyTownManager.Instance.CurFriendNick;
          HolyLabelLevel.text = Localization.Get("UIRankLevel") + masterexp.ToString();
          HolySprExp.fillAmount = (float)TGHolyTownManager.Instance.CurFriendExp / (TGMasterTable.Instance.Masters[masterexp].ExpMax - TGMasterTable.Instance.Masters[masterexp].ExpMin + 1);

          HolyLblCashStone.transform.parent.gameObject.SetActive(false);
          HolyLblFreeStone.transform.parent.gameObject.SetActive(false);
          HolyLblGold.transform.parent.gameObject.SetActive(false);
          HolyLblUpgradeHero.transform.parent.gameObject.SetActive(false);
          HolyLblUpgradeEquip.transform.parent.gameObject.SetActive(false);

          HolyLabelPopulation.text = Localization.Get("UIHolyPopulation") + " : " + TGHolyTownManager.Instance.FriendWorkingPopulation + "/" + TGHolyTownManager.Instance.FriendTotalPopulation;
          HolyLblNextExp.text = string.Empty;
        }
        else
        {
          int masterLevel = TGMasterInfos.Instance.MasterLevel;
          HolyLabelUserID.text = TGMasterInfos.Instance.NickName;
          HolyLabelLevel.text = Localization.Get("UIRankLevel") + TGMasterInfos.Instance.MasterLevel.ToString();

          HolyLblCashStone.transform.parent.gameObject.SetActive(true);
          HolyLblFreeStone.transform.parent.gameObject.SetActive(true);
          HolyLblGold.transform.parent.gameObject.SetActive(true);
          HolyLblUpgradeHero.transform.parent.gameObject.SetActive(true);
          HolyLblUpgradeEquip.transform.parent.gameObject.SetActive(true);

          HolySprExp.fillAmount = (float)TGMasterInfos.Instance.MasterExp / (TGMasterTable.Instance.Masters[masterLevel].ExpMax - TGMasterTable.Instance.Masters[masterLevel].ExpMin + 1);

          HolyLabelPopulation.text = Localization.Get("UIHolyPopulation");
          HolyLblCashStone.text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterSuperGodStone);
          HolyLblFreeStone.text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterGodStone);
          HolyLblGold.text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterGold);

          SetHolyTraningHero();
          SetHolyEnchantItem();
          SetHolyPopulation();
          SetNextEXP(HolyLblNextExp);
        }
    }

    void OnHTDataUpdated()
    {
        // Raised by the holy-town manager through the subscription made in Awake; it refreshes the
        // player's holy-town labels.
        SetHolyTraningHero();
        SetHolyEnchantItem();
        SetHolyPopulation();
        SetNextEXP(HolyLblNextExp);
    }

    // Hide / Skip 처리시 사용됩니다.
    public void RootActive(bool isActive, TGSceneManager.TGScene InScene = TGSceneManager.TGScene.TG_INIT)
    {
        // TG_INIT means "use the current scene". Home shows MainRoot, holy town shows HolyRoot,
        // and every other scene shows GameRoot. Passing false shows only the sub root.
        if (InScene == TGSceneManager.TGScene.TG_INIT)
            InScene = TGSceneManager.Instance.GetCurrentScene();

        ResetDifficultyBtn(InScene);

        if (isActive)
        {
            MainRoot.SetActive( (InScene == TGSceneManager.TGScene.TG_HOME) );
            GameRoot.SetActive( (InScene != TGSceneManager.TGScene.TG_HOME) && (InScene != TGSceneManager.TGScene.TG_HOLYTOWN) );
            
            HolyRoot.SetActive(InScene == TGSceneManager.TGScene.TG_HOLYTOWN);
            SubRoot.SetActive(false);

            ResetTopBarTitle(InScene);
            if (InScene == TGSceneManager.TGScene.TG_TOWN)
            {
                ForceMenuRootState();
            }

            if (GameRoot.activeSelf)
            {
                // The chat button is shown only if the default scenario quest exists and passes
                // the chat check. This method never hides it again.
                TGQuest quest = TGEventManager.Instance.GetQuest(TGEventManager.DefaultSenarioQuestIndex);
                if (quest != null && quest.CheckIsBiggerThan(TGGlobal.IsChatActive))
                {
                    TGUtil.GetChild(GameRoot.transform, "bnt_chatting").SetActive(true);
                }
            }
        }
        else
        {
            MainRoot.SetActive(false);
            GameRoot.SetActive(false);
            HolyRoot.SetActive(false);
            SubRoot.SetActive(true);
        }

        // The holy UI and the home UI follow their roots, Back and Home are hidden on the home
        // bar, and home forces automatic token rotation.
        if(TGHolyTownUI.Instance)
        {
            TGHolyTownUI.Instance.gameObject.SetActive( HolyRoot.activeSelf );
        }

        if (TGUIHome.Instance)
        {
            TGUIHome.Instance.HomeRootActive(MainRoot.activeSelf);
        }
        BackHomeBtnActive();
        SystemMsg.SetPanelPosition(InScene);

        if (MainRoot.activeSelf)
        {
            isAutoTokenMode = true;
        }

        if (GameRoot.activeSelf)
        {
            ChatCntSet(TGUIWndChat.noticeCnt);
        }
    }

    public void SetClearGage()
    {
        // Shown first, then hidden again on each early exit: no location info, inside an instance
        // dungeon, not in a massive dungeon field, or no table.
        ClearGage.SetActive(true);

        if (TGMasterLocationInfo.Instance == null || TGMasterLocationInfo.Instance.IsInInsDungeon == true)
        {
            ClearGage.SetActive(false);
            return;
        }

        if (TGMDungeonField.Instance == null)
        {
            ClearGage.SetActive(false);
            return;
        }
        IsClearStage = false;

        TGMassivedungeonfieldsTable.MassiveDungeonField table = TGMDungeonField.Instance.MassiveDungeonFieldTable;
        if (table == null)
        {
            ClearGage.SetActive(false);
            return;
        }

        int TotalCnt = 0;
        int ClearCnt = 0;
        // Counts only tiles whose InstanceIndex is -1. Each stage node adds 3 to the total and its
        // set achievement bits to the clear count. For example, four stages with 3, 3, 2 and 0
        // bits give 8/12, a fill of about 0.67.
        for (int i = 0; i < table.DungeonTiles.Count; i++)
        {
            if (table.DungeonTiles[i].InstanceIndex != -1)
                continue;

            TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile DungeonTile = table.DungeonTiles[i];
            for (int j = 0; j < DungeonTile.Nodes.Nodes.Count; j++)
            {
                if (DungeonTile.Nodes.Nodes[j].Type == TGEnums.NodeType.Stage)
                {
                    // The stage is looked up for the current difficulty, which is why OnDifficulty
                    // calls this again.
                    int stageindex = TGStagesTable.Instance.GetDiffStage(DungeonTile.Nodes.Nodes[j].Value, TGMasterInfos.GetCurrentDifficulty()).Index;
                    TGStageInfos.TGStageInfo stageinfo = TGStageInfos.Instance.GetStageInfo(stageindex);

                    if(stageinfo != null)
                        ClearCnt += GetAchivementCount(stageinfo.Achivement);

                    TotalCnt += 3;
                }
            }
        }

        if (ClearCnt == TotalCnt && TotalCnt != 0)
        {
            IsClearStage = true;
            TGDungeonsTable.Dungeon dungeon = TGDungeonsTable.Instance.GetDungeon(TGMasterLocationInfo.Instance.DungeonID);
            // One bit per difficulty; difficulty 2 gives mask 4. On a full clear, the button stays
            // enabled only when no reward record for this dungeon has that bit.
            int bitFlag = (1 << (int)TGMasterInfos.GetCurrentDifficulty());
            TGDungeonReward.DungeonReward item = TGDungeonReward.Instance.DungeonRewards.Find(delegate(TGDungeonReward.DungeonReward i)
            {
                return i.DungeonID == dungeon.Index && (i.Reward & bitFlag) != 0;
            });
            
            TGUtil.GetChild(ClearGage.transform, "btn_ClearStage").GetComponent<UIButton>().isEnabled = (item == null);
        }
        else
            TGUtil.GetChild(ClearGage.transform, "btn_ClearStage").GetComponent<UIButton>().isEnabled = true;

        UISprite gage = TGUtil.GetChild(ClearGage.transform, "spr_gage").GetComponent<UISprite>();
        if (gage != null)
            gage.fillAmount = (TotalCnt != 0) ? (float)ClearCnt / (float)TotalCnt : 0.0f;

        UILabel labelCnt = TGUtil.GetChild(ClearGage.transform, "lbl_Contents").GetComponent<UILabel>();
        if (labelCnt != null)
            labelCnt.text = string.Format("{0}/{1}", ClearCnt, TotalCnt);
    }

    int GetAchivementCount(System.Collections.BitArray achivement)
    {
        // Number of true bits; an empty BitArray gives 0.
        int cnt = 0;
        for (int i = 0; i < achivement.Count; i++)
        {
            if (achivement[i])
                cnt++;
        }

        return cnt;
    }

    public void OnStageProcessing()
    {
        if(TGWndOpenHelper.Instance != null)
        {
            TGDungeonsTable.Dungeon dungeon = TGDungeonsTable.Instance.GetDungeon(TGMasterLocationInfo.Instance.DungeonID);
            TGEnums.DungeonDifficulty dif = TGMasterInfos.GetCurrentDifficulty();

            // The reward entry is picked by the difficulty's enum value. The window is told
            // whether a record with that difficulty's bit already exists for this dungeon.
            TGDungeonsTable.Dungeon.sReward item = dungeon.Rewards[(int)dif];
            int bitFlag = (1 << (int)dif);
            TGDungeonReward.DungeonReward item2 = TGDungeonReward.Instance.DungeonRewards.Find(delegate(TGDungeonReward.DungeonReward i)
            {
                return i.DungeonID == dungeon.Index && (i.Reward & bitFlag) != 0;
            });
            TGWndOpenHelper.Instance.ShowStageRewardWnd(item.Value, item.Count, false, (item2 != null));
        }
    }

    public void ChatCntSet(bool Count)
    {
        // Shows the notice badge with text from NoticeTextEX only when the flag is true.
        GameObject notice = TGUtil.GetChild(InGameBtnChat.transform, "notice");
        if (Count)
        {
            notice.SetActive(true);
            notice.GetComponentInChildren<UILabel>(true).text = TGUtil.NoticeTextEX(Count);
        }
        else
        {
            notice.SetActive(false);
        }
    }

    public void ResetTopBarTitle( TGSceneManager.TGScene InScene)
    {
        // Cleared first, so scenes without a branch below show an empty title.
        LabelGameDgNameTitle.text = string.Empty;

        if (InScene == TGSceneManager.TGScene.TG_DUNGEONFIELD)
        {
            if (TGMasterLocationInfo.Instance.CurDungeon != null)
            {
                LabelGameDgNameTitle.text = TGMasterLocationInfo.Instance.CurDungeon.NameSID;
            }
        }
        else if (InScene == TGSceneManager.TGScene.TG_MASSIVEDUNGEONFIELD)
        {
            TGMassivedungeonfieldsTable.MassiveDungeonField.sDungeonTile DungeonTile = TGMasterLocationInfo.Instance.GetCurDungeonTile();
            if (DungeonTile != null)
            {
                // Only the tile name goes through Localization here; the other branches assign
                // NameSID as is.
                LabelGameDgNameTitle.text = Localization.Get(DungeonTile.NameSID);
            }
            else if (TGMasterLocationInfo.Instance.CurDungeon != null)
            {
                LabelGameDgNameTitle.text = TGMasterLocationInfo.Instance.CurDungeon.NameSID;
            }
        }
        else if (InScene == TGSceneManager.TGScene.TG_FIELD)
        {
            if (TGFieldsTable.Instance.GetField(TGMasterLocationInfo.Instance.CurFieldIndex) != null)
            {
                LabelGameDgNameTitle.text = TGFieldsTable.Instance.GetField(TGMasterLocationInfo.Instance.CurFieldIndex).NameSID;
            }
        }
        else if (InScene == TGSceneManager.TGScene.TG_TOWN)
        {
            if (TGMasterLocationInfo.Instance.CurTown != null)
            {
                // In town, TGTown sets the title itself when it exists.
                if(TGTown.Instance)
                {
                    TGTown.Instance.ResetTownTitle();
                }
                else
                {
                    LabelGameDgNameTitle.text = TGMasterLocationInfo.Instance.CurTown.NameSID;
                }
            }
        }
        else if (InScene == TGSceneManager.TGScene.TG_HOLYTOWN)
        {
            LabelGameDgNameTitle.text = "UIHolyTown";
        }
    }

    public void SetSubGaugeUse(bool ActiveOn)
    {
        // Passing true freezes the current sub-gauge fills in the second layer; passing false
        // empties it.
        if (ActiveOn == true)
        {
            SubSpriteAPGaugeUse.fillAmount = SubSpriteAPGauge.fillAmount;
            SubSpriteBPGaugeUse.fillAmount = SubSpriteBPGauge.fillAmount;
        }
        else
        {
            SubSpriteAPGaugeUse.fillAmount = 0;
            SubSpriteBPGaugeUse.fillAmount = 0;
        }
    }

    void BackHomeBtnActive()
    {
        // Back and Home are hidden on the home bar and shown on every other root.
        BtnBack.gameObject.SetActive(!MainRoot.activeSelf);

        BtnHome.gameObject.SetActive(!MainRoot.activeSelf);
    }

    public void SetHolyPopulation()
    {
        string NegativeCheck = string.Empty;
        // When the working population exceeds the total, the number is prefixed with the negative
        // color and closed by [-]; for example, 12/10 shows 12 in that color.
        if (TGHolyTownManager.Instance.WorkingPopulation > TGHolyTownManager.Instance.TotalPopulation)
            NegativeCheck = TGColors.StrNegative;

        HolyLabelPopulation.text = Localization.Get("UIHolyPopulation") + " : " +NegativeCheck + TGHolyTownManager.Instance.WorkingPopulation + "[-]" + "/" + TGHolyTownManager.Instance.TotalPopulation;
    }

    public void SetHolyTraningHero()
    {
        // Shows current and total heroes in training as "current / total" after the localized
        // caption.
        HolyLblUpgradeHero.text = Localization.Get("UIHolyUpHero") + " " + TGHolyTownManager.Instance.CurrentTrainingHero + " / " + TGHolyTownManager.Instance.TotalTrainingHero;
    }

    public void SetHolyEnchantItem()
    {
        // Shows current and total items being enchanted in the same format.
        HolyLblUpgradeEquip.text = Localization.Get("UIHolyUpEquip") + " " + TGHolyTownManager.Instance.CurrentEnchantItem + " / " + TGHolyTownManager.Instance.TotalEnchantItem;
    }

    IEnumerator ShowBoostProcedure(int InIndex)
    {
        string desc = string.Empty;
        TimeSpan RemainDay = TimeSpan.Zero;
        // Slots below CurEvents.Count show an event. Higher slots show boost item InIndex −
        // CurEvents.Count; with two events, slot 3 shows boost item 1. Time left is zero once the
        // end has passed.
        if (InIndex < CurEvents.Count)
        {
            desc = CurEvents[InIndex].Desc;
            if (CurEvents[InIndex].EndTime > TGUtil.CurTime())
            {
                RemainDay = CurEvents[InIndex].EndTime - TGUtil.CurTime();
            }
        }
        else
        {
            int boostIndex = InIndex - CurEvents.Count;
            TGBoostitemsTable.BoostItem Item = TGBoostitemsTable.Instance.GetBoostItem(TGBoostItem.Instance.BoostItems[boostIndex].Index);
            desc = Item.EffectDesc;
            if (TGBoostItem.Instance.BoostItems[boostIndex].DeadTime > TGUtil.CurTime())
            {
                RemainDay = TGBoostItem.Instance.BoostItems[boostIndex].DeadTime - TGUtil.CurTime();
            }
        }
        
        BoostTooltip.SetActive(true);
        UILabel label = TGUtil.GetChild(BoostTooltip.transform, "lbl_Content").GetComponent<UILabel>();
        if (label != null)
        {
            // The label resizes to fit its text, and the tooltip background is then set to the
            // label's width.
            label.overflowMethod = UILabel.Overflow.ResizeFreely;
            label.text = Localization.Get(desc) + " (" + TGGlobal.GetRemainTime(RemainDay) + ")";
        }
        BoostTooltip.GetComponentInChildren<UISprite>().width = label.width;
        // Scaled time, so the tooltip stays up longer while the game is slowed or paused.
        yield return new WaitForSeconds(2f);
        BoostTooltip.SetActive(false);
    }

    void OnShowBoost(int InIndex)
    {
        // Restarting by name replaces any open tooltip and cancels the hide still pending for it.
        StopCoroutine("ShowBoostProcedure");
        StartCoroutine("ShowBoostProcedure", InIndex);
    }

    void OnMail()
    {
    }

    void OnNoti()
    {
    }

    void OnChatting()
    {
        // The in-game chat button opens the chat window.
        TGWndOpenHelper.Instance.ShowChat();
    }
}
