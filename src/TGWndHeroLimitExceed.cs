/*
 * Shows the promotion screen for one hero chosen by ID. It lays out the hero's spine model, icons,
 * before and after stats, the owned promotion materials and up to two promote buttons, and it
 * sends an upgrade request when a button is clicked. Show stores HeroID and calls Refresh, which
 * reads hero, bag and economy-table data to decide how many materials and buttons appear and which
 * are enabled. Each button click sends TGPacketUpgradeHero with option 1 or 0. A successful reply
 * updates hero and bag data, plays a short result sequence, then calls Refresh again.
 * LimitExceedIng stays set from the click until the reply path ends, and it blocks OnBack in that
 * span.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Resources;
using System.Linq;
using LitJson;

/// <summary>
/// A TGWndBase window. Show takes the hero ID, and Restore, Hide and OnBack override the base so
/// PromotionRoot and the top bar follow the window's visibility.
/// </summary>
public class TGWndHeroLimitExceed : TGWndBase
{
    // 캐릭터 스파인 표시 리소스 사이즈
    const float CharacterReosurceSize = 0.027f;
    private const int MaxEquipStatCnt = 4;

    /// <summary>
    /// Holds the widgets of one owned-material slot. Awake fills index 0 from grpOwnItem1 and index
    /// 1 from grpOwnItem2.
    /// </summary>
    public class PromoteMaterial
    {
        public UnityEngine.GameObject MaterialRoot;
        public UILabel MaterialCount;
        public UITexture MaterialIcon;
        public UISprite MaterialRank;
    }

    /// <summary>
    /// Holds the widgets of one promote button. Index 0 is btn_NeedsNum1, the same object as
    /// BtnLimitExceed1 (option 1), and index 1 is btn_NeedsNum2, the same object as BtnLimitExceed2
    /// (option 0).
    /// </summary>
    public class LimitExceedButton
    {
        public UnityEngine.GameObject ButtonRoot;
        public UILabel LblButton;
        public UILabel LblButtonError;
        public UITexture SprButton;
    }

    // UI Objects
    public GameObject PromotionRoot;
    /// <summary>
    /// ID of the hero being promoted, set by Show. Refresh, LoadHero and both click handlers look
    /// the hero up by it each time, so they see hero data replaced by a reply.
    /// </summary>
    long HeroID;
    UIButton BtnLimitExceed1;
    UIButton BtnLimitExceed2;
    public TGCommonSlot spineHero;
    UISprite sprRank;
    UISprite sprJob;
    UISprite sprAttribute;
    UILabel lblHeroName;
    UILabel lblOr;

    /// <summary>
    /// Local position of grp_After's lbl_LimitNum as laid out in the prefab. It is captured in
    /// Awake before Refresh can move the label, and StatInfoSet puts the label back here on each
    /// refresh.
    /// </summary>
    Vector3 OriPos = Vector3.zero;

    // Materials
    PromoteMaterial[] Materials = new PromoteMaterial[2];

    // Hero Promote Result
    bool LimitExceedIng;
    UILabel LimitExceedMessage;
    LimitExceedButton[] Buttons = new LimitExceedButton[2];

    // Instance
    static System.WeakReference s_Instance = new System.WeakReference(null);
    /// <summary>
    /// The instance is held through a WeakReference set in Awake, so this returns null once the
    /// window object has been collected. The material click handlers use it to pass this window as
    /// the previous window.
    /// </summary>
    public static TGWndHeroLimitExceed Instance { get { return (TGWndHeroLimitExceed)s_Instance.Target; } }

    /// <summary>
    /// Looks up every widget by child name once, wires the two button clicks, then hides the
    /// window. OriPos must be read here, before any Refresh, because the exhausted case moves that
    /// label to zero.
    /// </summary>
    void Awake()
    {
        s_Instance.Target = this;

        PromotionRoot = TGUtil.GetChild(transform, "root");

        BtnLimitExceed1 = TGUtil.GetChild(transform, "btn_NeedsNum1").GetComponent<UIButton>();
        BtnLimitExceed1.onClick.Add(new EventDelegate(this, "OnLimitExceed1"));

        BtnLimitExceed2 = TGUtil.GetChild(transform, "btn_NeedsNum2").GetComponent<UIButton>();
        BtnLimitExceed2.onClick.Add(new EventDelegate(this, "OnLimitExceed2"));

        spineHero = TGUtil.GetChild(transform, "spineHero").GetComponent<TGCommonSlot>();
        sprRank = ((TGUtil.GetChild(spineHero.transform.parent as Transform, "sprRank")) as GameObject).GetComponent<UISprite>();
        sprJob = ((TGUtil.GetChild(spineHero.transform.parent as Transform, "sprJob")) as GameObject).GetComponent<UISprite>();
        sprAttribute = ((TGUtil.GetChild(spineHero.transform.parent as Transform, "sprAttribute")) as GameObject).GetComponent<UISprite>();
        lblHeroName = TGUtil.GetChild(transform, "lbl_HeroName").GetComponent<UILabel>();
        lblOr = TGUtil.GetChild(transform, "lbl_or").GetComponent<UILabel>();

        OriPos = TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_LimitNum").transform.localPosition;

        // Promote Materials //어떠한 이유로 인하여 Hard Coding.
        for (int i = 0; i < 2; ++i)
        {
            Materials[i] = new PromoteMaterial();
            Materials[i].MaterialRoot = TGUtil.GetChild(transform, "grpOwnItem" + (i + 1).ToString());
            Materials[i].MaterialCount = TGUtil.GetChild(Materials[i].MaterialRoot.transform, "lblNum").GetComponent<UILabel>();
            Materials[i].MaterialIcon = TGUtil.GetChild(Materials[i].MaterialRoot.transform, "sprItemIcon2").GetComponent<UITexture>();
            Materials[i].MaterialRank = TGUtil.GetChild(Materials[i].MaterialRoot.transform, "sprRank").GetComponent<UISprite>();
        }

        // Buttons
        for (int i = 0; i < 2; ++i)
        {
            Buttons[i] = new LimitExceedButton();
            Buttons[i].ButtonRoot = TGUtil.GetChild(transform, "btn_NeedsNum" + (i + 1).ToString());
            Buttons[i].LblButton = TGUtil.GetChild(Buttons[i].ButtonRoot.transform, "lbl_Text").GetComponent<UILabel>();
            Buttons[i].LblButtonError = TGUtil.GetChild(Buttons[i].ButtonRoot.transform, "lbl_TextUILimitExceedNO").GetComponent<UILabel>();
            Buttons[i].SprButton = TGUtil.GetChild(Buttons[i].ButtonRoot.transform, "sprIcon").GetComponent<UITexture>();
        }

        LimitExceedMessage = TGUtil.GetChild(transform, "lbl_Msg").GetComponent<UILabel>();

        // The window starts hidden; Show makes it visible.
        Hide();
    }

    /// <summary>
    /// While a promote request or its result sequence is running, the back action is dropped, so
    /// the window stays open until a reply handler or ShowResultProcedure clears the flag.
    /// </summary>
    public override void OnBack()
    {
        // 연출 중에는 뒤로가기 무시
        if (LimitExceedIng == true)
            return;

        base.OnBack();
    }

    /// <summary>
    /// InPrevWindow is not read here. The window is opened for InTargetID, any flag left from an
    /// earlier request is cleared, and the view is rebuilt.
    /// </summary>
    public void Show(GameObject InPrevWindow, long InTargetID)
    {
        base.Show();

        HeroID = InTargetID;

        LimitExceedIng = false;
        PromotionRoot.SetActive(true);

        Refresh();
    }

    /// <summary>
    /// Keeps the HeroID from the last Show and rebuilds the view from current data.
    /// </summary>
    public override void Restore()
    {
        base.Restore();

        PromotionRoot.SetActive(true);

        Refresh();
    }

    /// <summary>
    /// Turns off the top bar's sub-bar resources that Refresh turned on with the screen title, then
    /// deactivates the content root.
    /// </summary>
    public override void Hide()
    {
        base.Hide();

        TGUITopBar.Instance.UpdateSubBarResources(false);
        PromotionRoot.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the whole view from current hero, bag and table data. Order matters: StatInfoSet
    /// runs for both groups first, then the exhausted branch may blank grp_After and move its
    /// lbl_LimitNum, which StatInfoSet would undo if it ran later. Both buttons are disabled and
    /// the failure text is set before the early return, so an exhausted hero leaves both buttons
    /// off.
    /// </summary>
    private void Refresh()
    {
        TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UILimitExceed"));

        int CharIndex = TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Table.Index;

        // The spine model loads over later frames, and the icon and label writes below do not wait
        // for it.
        StartCoroutine(LoadHero(CharIndex));

        sprRank.spriteName = TGUtil.GetRankIcon(TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Table.Rarity);
        sprJob.spriteName = TGUtil.GetJobIcon(TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Table.Job);
        sprAttribute.spriteName = TGUtil.GetAttrIcon(TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Attribute);
        lblHeroName.text = Localization.Get(TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Table.NameSID);

        TGHeroes.TGHeroSlot heroSlot = TGHeroes.Instance.GetHero(HeroID);

        // 보유 스테이터스
        StatInfoSet(heroSlot, "grp_Before", true);

        // 진급 후 스테이터스
        StatInfoSet(heroSlot, "grp_After", false);

        // 최대 진출 회수 
        if (TGEconomyconstsTable.Instance.MainConsts.CharGetOver.MaxCount - heroSlot.CharacterInfo.Upgrade - 1 < 0)
        {
            // Upgrade has reached the maximum. With MaxCount 5 and Upgrade 5 the test gives 5 - 5
            // - 1 = -1, so the after column is blanked and shows only the no-more text. Upgrade 4
            // gives 0, which still allows one more promotion.
            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_NowLv").GetComponent<UILabel>().text = string.Empty;
            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_TotalLv").GetComponent<UILabel>().text = string.Empty;
            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_HP").GetComponent<UILabel>().text = string.Empty;
            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_ATK").GetComponent<UILabel>().text = string.Empty;
            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_DEF").GetComponent<UILabel>().text = string.Empty;
            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_ACT").GetComponent<UILabel>().text = string.Empty;
            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_CRIT").GetComponent<UILabel>().text = string.Empty;

            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_NowLvNum").GetComponent<UILabel>().text = string.Empty;
            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_TotalLvNum").GetComponent<UILabel>().text = string.Empty;
            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_HPNum").GetComponent<UILabel>().text = string.Empty;
            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_ATKNum").GetComponent<UILabel>().text = string.Empty;
            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_DEFNum").GetComponent<UILabel>().text = string.Empty;
            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_ACTNum").GetComponent<UILabel>().text = string.Empty;
            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_CRITNum").GetComponent<UILabel>().text = string.Empty;

            // Moves the label to the group's origin while the other labels are empty. StatInfoSet
            // restores OriPos on the next refresh.
            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_LimitNum").transform.localPosition = Vector3.zero;
            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_LimitNum").GetComponent<UILabel>().text = TGColors.StrNegative + Localization.Get("UILimitExceedNO");
            // Each button swaps its icon and cost text for an error label; the else branch
            // restores them.
            Buttons[0].SprButton.gameObject.SetActive(false);
            Buttons[1].SprButton.gameObject.SetActive(false);
            Buttons[0].LblButton.gameObject.SetActive(false);
            Buttons[1].LblButton.gameObject.SetActive(false);
            Buttons[0].LblButtonError.gameObject.SetActive(true);
            Buttons[1].LblButtonError.gameObject.SetActive(true);
        }
        else
        {
            Buttons[0].SprButton.gameObject.SetActive(true);
            Buttons[1].SprButton.gameObject.SetActive(true);
            Buttons[0].LblButton.gameObject.SetActive(true);
            Buttons[1].LblButton.gameObject.SetActive(true);
            Buttons[0].LblButtonError.gameObject.SetActive(false);
            Buttons[1].LblButtonError.gameObject.SetActive(false);
        }

        TGCharsTable.Character charTable = TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Table;

        // One-based tier index into Reduction.Raritys. Rarity 5 with table Index 1003 gives 5 - 3
        // + 1 = 3, so Raritys[2] feeds button 2 and Raritys[1] feeds button 1. Rarity 3 with Index
        // 1002 gives 2, which shows one material only. The value must be at least 1 for
        // Raritys[nRarityIndex - 1] to be in range.
        int nRarityIndex = charTable.Rarity - charTable.Index % 10 + 1;
        int nItemCount = 0;

        // Materials[1] and button 2 always use the tier at nRarityIndex - 1, with Resource.Equal
        // as the cost.
        nItemCount = TGBagage.Instance.GetItemCount(TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Reduction.Raritys[nRarityIndex - 1]);
        TGItemsTable.Item ItemData = TGItemsTable.Instance.GetItem(TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Reduction.Raritys[nRarityIndex - 1]);

        // 내가 보유하고 있는 아이템
        Materials[1].MaterialRoot.SetActive(true);
        Materials[1].MaterialIcon.mainTexture = TGUtil.GetCommonItemIconTexture(ItemData.Icon);
        Materials[1].MaterialRank.spriteName = TGUtil.GetRankIcon(nRarityIndex);
        Materials[1].MaterialCount.text = nItemCount.ToString() + Localization.Get("UICount");
        {
            // EventDelegate.Set replaces the handler from an earlier Refresh, so repeated
            // refreshes do not stack clicks. The closure keeps this refresh's ItemData. A click
            // hides this window after the scene transition and opens that item's detail with this
            // window as the one to return to.
            EventDelegate.Set(Materials[1].MaterialRoot.GetComponent<UIButton>().onClick, delegate()
            {
                WndSceneTransitionStart(delegate()
                {
                    Hide();
                    TGWndOpenHelper.Instance.ShowBagageItemDetail(Instance.gameObject, TGItemsTable.Instance.GetItem(ItemData.Index));
                });
            });
        }

        // 1 단계 이상되는 스타는
        if (nRarityIndex > 2)
        {
            // With nRarityIndex above 2 a second, lower-tier material is offered. Materials[0]
            // shows Raritys[nRarityIndex - 2] with rank icon nRarityIndex - 1, and Materials[1]
            // shifts from x -388 to -341 to make room.
            Materials[1].MaterialRoot.transform.localPosition = new Vector3(-341.0f, -130.0f, 0f);

            Materials[0].MaterialRoot.SetActive(true);

            int nItemCountTmp = 0;
            nItemCountTmp = TGBagage.Instance.GetItemCount(TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Reduction.Raritys[nRarityIndex - 2]);
            TGItemsTable.Item ItemData2 = TGItemsTable.Instance.GetItem(TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Reduction.Raritys[nRarityIndex - 2]);

            Materials[0].MaterialRoot.SetActive(true);
            Materials[0].MaterialIcon.mainTexture = TGUtil.GetCommonItemIconTexture(ItemData2.Icon);
            Materials[0].MaterialRank.spriteName = TGUtil.GetRankIcon(nRarityIndex - 1);
            Materials[0].MaterialCount.text = nItemCountTmp.ToString() + Localization.Get("UICount");
            {
                EventDelegate.Set(Materials[0].MaterialRoot.GetComponent<UIButton>().onClick, delegate()
                {
                    WndSceneTransitionStart(delegate()
                    {
                        Hide();
                        TGWndOpenHelper.Instance.ShowBagageItemDetail(Instance.gameObject, TGItemsTable.Instance.GetItem(ItemData2.Index));
                    });
                });
            }

            lblOr.gameObject.SetActive(true);
        }
        else
        {
            // With one material only, Materials[1] sits at x -388 and Materials[0] is hidden.
            Materials[1].MaterialRoot.transform.localPosition = new Vector3(-388.0f, -130.0f, 0f);
            Materials[0].MaterialRoot.SetActive(false);
        }

        // Defaults before any check: the failure message and both buttons off. If promotion is
        // exhausted, the method returns right after and leaves this state.
        LimitExceedMessage.text = TGColors.StrNegative + Localization.Get("UILimitExceedNO");
        BtnLimitExceed1.isEnabled = false;
        BtnLimitExceed2.isEnabled = false;

        if (TGEconomyconstsTable.Instance.MainConsts.CharGetOver.MaxCount - heroSlot.CharacterInfo.Upgrade - 1 < 0)
            return;

        //Button
        Buttons[1].LblButton.text = Localization.Get("UINeedMatCount") + " : " + TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Resource.Equal + Localization.Get("UICount");

        // Button 2 shows the cost Resource.Equal and the icon of the same item counted in
        // Materials[1].
        Buttons[1].SprButton.mainTexture = TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Reduction.Raritys[nRarityIndex - 1]).Icon);

        if (nRarityIndex > 2)
        {
            lblOr.gameObject.SetActive(true);
            // With two buttons, button 2 moves to x 260 and button 1 shows the lower tier's item
            // with Resource.Under as its cost. With one button, button 2 is centered at x 0.
            Buttons[1].ButtonRoot.transform.localPosition = new Vector3(260.0f, -295.0f, 0f);

            Buttons[0].ButtonRoot.SetActive(true);
            Buttons[0].LblButton.text = Localization.Get("UINeedMatCount") + " : " + TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Resource.Under + Localization.Get("UICount");
            Buttons[0].SprButton.mainTexture = TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Reduction.Raritys[nRarityIndex - 2]).Icon);
        }
        else
        {
            Buttons[1].ButtonRoot.transform.localPosition = new Vector3(0.0f, -295.0f, 0f);
            lblOr.gameObject.SetActive(false);
            Buttons[0].ButtonRoot.SetActive(false);
        }

        // Set when at least one option is affordable. It picks the message below, not which button
        // is enabled.
        bool bMaterialSetted = false;
        // Button 2 is enabled when the bag holds at least Resource.Equal of the tier item. With
        // Equal 3, a count of 3 enables it and clears the dim overlay, while 2 dims the slot and
        // leaves the button off.
        if (TGBagage.Instance.GetItemCount(TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Reduction.Raritys[nRarityIndex - 1]) >= TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Resource.Equal)
        {
            TGUtil.GetChild(Materials[1].MaterialRoot.transform, "sprDimmed").SetActive(false);
            BtnLimitExceed2.isEnabled = true;
            bMaterialSetted = true;
        }
        else
        {
            (TGUtil.GetChild(Materials[1].MaterialRoot.transform, "sprDimmed") as GameObject).SetActive(true);
            BtnLimitExceed2.isEnabled = false;
        }

        // This test uses "nRarityIndex > 2", the same as the layout above, so button 1 is enabled
        // only when its root and material slot are shown.
        if (nRarityIndex > 2 && TGBagage.Instance.GetItemCount(TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Reduction.Raritys[nRarityIndex - 2]) >= TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Resource.Under)
        {
            (TGUtil.GetChild(Materials[0].MaterialRoot.transform, "sprDimmed") as GameObject).SetActive(false);
            BtnLimitExceed1.isEnabled = true;
            bMaterialSetted = true;
        }
        else
        {
            (TGUtil.GetChild(Materials[0].MaterialRoot.transform, "sprDimmed") as GameObject).SetActive(true);
            BtnLimitExceed1.isEnabled = false;
        }

        // The positive message shows if either button was enabled, and the need-material message
        // shows if neither was.
        if (bMaterialSetted == true)
        {
            LimitExceedMessage.text = TGColors.StrPositive + Localization.Get("UILimitExceedOK");
        }
        else
        {
            LimitExceedMessage.text = TGColors.StrNegative + Localization.Get("UINeedMaterialLimit");
        }
    }

    /// <summary>
    /// Sets the slot's character from a new TGCharacterInfo built from the table index with zeroed
    /// values, then scales the model's root child once SetCharacter has finished. The scale is
    /// 0.027 times the prefab pivot scale on x and y, and plain 0.027 on z, so a pivot scale of (2,
    /// 1) gives (0.054, 0.027, 0.027). The scaling must follow the yield because it reads
    /// CharacterObject, which SetCharacter provides.
    /// </summary>
    IEnumerator LoadHero(int HeroIndex)
    {
        yield return StartCoroutine(spineHero.SetCharacter(new TGCharacterInfo(HeroIndex, 0, 0, 0L, 0L, 0L, 0, 0L, 0, (int[])null, true), HeroIndex > TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Table.Index));

        TGCharprefabsTable.CharPrefab CharacterPrefab = TGHeroes.Instance.GetHero(HeroID).CharacterInfo.CharacterPrefab;
        GameObject CharRoot = TGUtil.GetChild(spineHero.CharacterObject.transform, "root");
        CharRoot.transform.localScale = new Vector3(CharacterReosurceSize * CharacterPrefab.Pivots.Scale.x
                                                     , CharacterReosurceSize * CharacterPrefab.Pivots.Scale.y
                                                     , CharacterReosurceSize);
    }

    /// <summary>
    /// Fills one stat group, grp_Before or grp_After, from a copy of the hero's info, so raising
    /// Upgrade for the preview leaves the live slot untouched. Each number is compared with the
    /// live slot's value and gets the positive colour prefix only when the copy's value is higher.
    /// In the before group the two values are the same, so none is coloured.
    /// </summary>
    private void StatInfoSet(TGHeroes.TGHeroSlot Slot, string ParentName, bool isBefore = true)
    {
        int nMaxUpgrade = TGEconomyconstsTable.Instance.MainConsts.CharGetOver.MaxCount;
        TGCharacterInfo CharacterInfo = new TGCharacterInfo(Slot.CharacterInfo);

        // 진급 이후 정보를 보는 경우
        if (isBefore == false)
        {
            // Upgrade is raised by one only while it is below MaxCount, so the preview never goes
            // past the maximum.
            if(CharacterInfo.Upgrade < nMaxUpgrade)
                CharacterInfo.Upgrade = Slot.CharacterInfo.Upgrade + 1;  
        }

        // Undoes the move to zero that Refresh applies to grp_After's label when promotion is
        // exhausted.
        TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_LimitNum").transform.localPosition = OriPos;

        TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_NowLv").GetComponent<UILabel>().text = Localization.Get("UIPresent") + " LV";
        TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_TotalLv").GetComponent<UILabel>().text = Localization.Get("UIMaximum") + " LV";

        TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_HP").GetComponent<UILabel>().text = "StatHP";
        TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_ATK").GetComponent<UILabel>().text = "StatAtk";
        TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_DEF").GetComponent<UILabel>().text = "StatDef";
        TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_ACT").GetComponent<UILabel>().text = "StatAct";
        TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_CRIT").GetComponent<UILabel>().text = "StatCrit";

        TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_NowLvNum").GetComponent<UILabel>().text = CharacterInfo.Level.ToString();
        TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_TotalLvNum").GetComponent<UILabel>().text = (CharacterInfo.MaxLevel > Slot.CharacterInfo.MaxLevel ? TGColors.StrPositive : string.Empty) + CharacterInfo.MaxLevel.ToString();
        TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_HPNum").GetComponent<UILabel>().text = (CharacterInfo.HP > Slot.CharacterInfo.HP ? TGColors.StrPositive : string.Empty) + CharacterInfo.HP.ToString();
        TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_ATKNum").GetComponent<UILabel>().text = (CharacterInfo.ATK > Slot.CharacterInfo.ATK ? TGColors.StrPositive : string.Empty) + CharacterInfo.ATK.ToString();
        TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_DEFNum").GetComponent<UILabel>().text = (CharacterInfo.DEF > Slot.CharacterInfo.DEF ? TGColors.StrPositive : string.Empty) + CharacterInfo.DEF.ToString();
        TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_ACTNum").GetComponent<UILabel>().text = (CharacterInfo.ACT > Slot.CharacterInfo.ACT ? TGColors.StrPositive : string.Empty) + CharacterInfo.ACT.ToString();
        TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_CRITNum").GetComponent<UILabel>().text = (CharacterInfo.CRIT > Slot.CharacterInfo.CRIT ? TGColors.StrPositive : string.Empty) + CharacterInfo.CRIT.ToString() + "%";
        // Remaining promotions, clamped to 0..MaxCount. With MaxCount 5 and Upgrade 3, the before
        // group shows 2 and the after group, whose copy has Upgrade 4, shows 1.
        TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_LimitNum").GetComponent<UILabel>().text = TGColors.StrSky + Localization.Get("UILeaveLimitExcCnt") + "\n" + Mathf.Clamp((nMaxUpgrade - CharacterInfo.Upgrade), 0, nMaxUpgrade) + Localization.Get("UICycle");
    }

    /// <summary>
    /// Sends the promote request with option 1, the choice that Refresh sets up on this button with
    /// Raritys[nRarityIndex - 2] and Resource.Under. It does nothing while a screen transition is
    /// showing. Otherwise it sets LimitExceedIng, disables the button so a second click cannot send
    /// another request, and shows a wait ring that stays until the reply path hides it.
    /// </summary>
    void OnLimitExceed1()
    {
        if (TGScreenTransition.Instance != null && TGScreenTransition.Instance.IsShow())
            return;

        LimitExceedIng = true;
        BtnLimitExceed1.isEnabled = false;


        TGCharsTable.Character charTable = TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Table;
        int nRarityIndex = charTable.Rarity - charTable.Index % 10 + 1;

        TGWWW.Instance.RequestHttp(new TGPacketUpgradeHero(HeroID, 1), OnResponseLimitExceed1, false);
        TGWaitRing.Instance.Show(string.Empty, false);
    }

    /// <summary>
    /// Handles the reply for option 1. Hero and bag data are updated and the achievement is counted
    /// only on a transport success whose cmd is not "error" and whose ret is true. Every other path
    /// clears LimitExceedIng and hides the wait ring at once.
    /// </summary>
    void OnResponseLimitExceed1(bool Success, JsonData RecvJsonData)
    {
        if (Success == true && (string)RecvJsonData["cmd"] != "error")
        {
            bool isSucceed = (bool)RecvJsonData["ret"];
            if (isSucceed == true)
            {
                TGHeroes.Instance.UpdateHero((string)RecvJsonData["hero"]);
                TGBagage.Instance.RemoveItems((string)RecvJsonData["deleted_items"]);
                TGBagage.Instance.UpdateItems((string)RecvJsonData["updated_items"]);

                // 업적 체크
                TGAchievement.Instance.IncreaseValue(TGEnums.AchievementType.HeroUpgrade, 1);

                // 결과 연출
                if (this != null && isActiveAndEnabled)
                    StartCoroutine(ShowResultProcedure(1));
                else
                {
                    // The window was destroyed or deactivated before the reply arrived, and a
                    // coroutine cannot be started on it. The flag and wait ring are therefore
                    // cleared here instead of at the end of ShowResultProcedure.
                    LimitExceedIng = false;
                    TGWaitRing.Instance.Hide();
                }
            }
            else
            {
                LimitExceedIng = false;
                TGWaitRing.Instance.Hide();
            }
        }
        else
        {
            LimitExceedIng = false;
            TGWaitRing.Instance.Hide();
        }
    }

    /// <summary>
    /// Plays the success sequence: it shows ResultRoot if present, waits 0.3 seconds, switches the
    /// hero's spine to the "win" animation, waits 1.5 seconds more, then hides ResultRoot. The flag
    /// and wait ring stay set for the whole 1.8 seconds, so back is ignored until Refresh redraws
    /// from the updated hero and bag data.
    /// </summary>
    IEnumerator ShowResultProcedure(int useItem)
    {
        GameObject resultRoot = TGUtil.GetChild(transform, "ResultRoot");
        if (resultRoot != null)
        {
            resultRoot.SetActive(true);
        }

        yield return TGUtil.GetWaitForSeconds(0.3f);

        // 영웅 win
        if (spineHero != null)
        {
            SkeletonAnimation sAni = spineHero.GetComponentInChildren<SkeletonAnimation>();
            if (sAni != null)
            {
                sAni.AnimationName = "win";
            }
        }

        yield return TGUtil.GetWaitForSeconds(1.5f);

        if(resultRoot != null)
        {
            resultRoot.SetActive(false);
        }


        LimitExceedIng = false;

        TGWaitRing.Instance.Hide();

        Refresh();
    }

    /// <summary>
    /// Same flow as OnLimitExceed1, with option 0: the Raritys[nRarityIndex - 1] and Resource.Equal
    /// choice shown on button 2.
    /// </summary>
    void OnLimitExceed2()
    {
        if (TGScreenTransition.Instance != null && TGScreenTransition.Instance.IsShow())
            return;

        LimitExceedIng = true;
        BtnLimitExceed2.isEnabled = false;

        // 진급하려는 영웅

        TGCharsTable.Character charTable = TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Table;
        int nRarityIndex = charTable.Rarity - charTable.Index % 10 + 1;

        TGWWW.Instance.RequestHttp(new TGPacketUpgradeHero(HeroID, 0), OnResponseLimitExceed2, false);
        TGWaitRing.Instance.Show(string.Empty, false);
    }

    /// <summary>
    /// Mirrors OnResponseLimitExceed1. The only difference is the argument passed to
    /// ShowResultProcedure.
    /// </summary>
    void OnResponseLimitExceed2(bool Success, JsonData RecvJsonData)
    {
        if (Success == true && (string)RecvJsonData["cmd"] != "error")
        {
            bool isSucceed = (bool)RecvJsonData["ret"];
            if (isSucceed == true)
            {
                TGHeroes.Instance.UpdateHero((string)RecvJsonData["hero"]);
                TGBagage.Instance.RemoveItems((string)RecvJsonData["deleted_items"]);
                TGBagage.Instance.UpdateItems((string)RecvJsonData["updated_items"]);

                // 업적 체크
                TGAchievement.Instance.IncreaseValue(TGEnums.AchievementType.HeroUpgrade, 1);

                // 결과 연출
                if (this != null && isActiveAndEnabled)
                    StartCoroutine(ShowResultProcedure(2));
                else
                {
                    // Same fallback as in the option 1 handler: no coroutine can run on an
                    // inactive or destroyed window, so the flag and wait ring are cleared here.
                    LimitExceedIng = false;
                    TGWaitRing.Instance.Hide();
                }
            }
            else
            {
                LimitExceedIng = false;
                TGWaitRing.Instance.Hide();
            }
        }
        else
        {
            LimitExceedIng = false;
            TGWaitRing.Instance.Hide();
        }
    }
}
