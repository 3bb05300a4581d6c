/*
 * Drives the party-editing window. It shows the members of one party from TGMasterInfos in
 * per-slot widgets and lets the player pick, swap, clear or auto-fill heroes, choose a leader, and
 * switch between the parties of normal or raid mode. Awake binds every button and slot to a
 * handler. Slot taps branch on the clear and leader mode flags, and other actions hide this window
 * and open another through TGWndOpenHelper after a screen transition, with Restore redrawing on
 * return. Edits are written straight into the party info objects, and Refresh then redraws
 * everything from that data, using SlotSaveID to remember which hero each slot showed so it can
 * animate illustration swaps. PartyNum is re-read from CurrentParty or CurrentRaidParty in
 * Refresh, SetHero and ShowRouine, so the mode decides which party an edit touches, and Clear
 * persists the data through TGGlobal.SaveParty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TGLeaderSkill = TGLeaderskillsTable.LeaderSkill;

public class TGWndMakeTeam : TGWndBase
{
    /// <summary>
    /// Held weakly so this static field does not by itself keep the window object from being
    /// garbage-collected; Awake sets the target and Instance reads it back.
    /// </summary>
    private static System.WeakReference s_Instance = new System.WeakReference(null);

    [System.NonSerialized]
    [UnityEngine.HideInInspector]
    public UnityEngine.GameObject Root;
    private UIButton BtnBack;
    private UIButton BtnHome;
    private UIButton BtnFormationSelect;
    public UIButton BtnAutoMakeTeam;
    private UIButton BtnToggleInfo;
    private UIButton BtnToggleClearModeOn;
    private UIButton BtnToggleClearModeOff;
    private UIButton BtnSelectTeam;
    private UIButton BtnChangeLeader;
    private UIButton BtnEquipUsingItem;

    private UnityEngine.GameObject objFade;

    private UILabel LblHeroBox;
    private UILabel LblFormationEffect;
    private UILabel LblLeaderEffect;
    private UILabel LblFriendEffect;

    [UnityEngine.HideInInspector]
    public int SelectedSlot;
    /// <summary>
    /// IsLeaderMode makes the next slot tap assign the leader, IsClearMode makes taps empty slots,
    /// and IsInfoMode shows each hero's stat panel.
    /// </summary>
    private bool IsLeaderMode;
    private bool IsClearMode;
    private bool IsInfoMode;

    /// <summary>
    /// Set by Show. Normal edits TGMasterInfos.CurrentParty and RaidTeam edits CurrentRaidParty.
    /// The same choice becomes the true/false raid flag passed to PartyCheckOnPopup, the
    /// hero-select window and the effect lookups.
    /// </summary>
    [System.NonSerialized]
    [UnityEngine.HideInInspector]
    public MakeTemMode CurrentMode;

    public enum MakeTemMode
    {
        Normal,
        RaidTeam
    }

    /// <summary>
    /// Widget references for one hero slot, filled from the slot's child objects in Awake and
    /// rewritten by Refresh and HeroActive.
    /// </summary>
    public class PartyMember
    {
        public UnityEngine.GameObject GrpHero;
        public UnityEngine.GameObject GrpTouch;
        public UnityEngine.GameObject GrpLeader;
        public UnityEngine.GameObject GrpInfo;
        public UISprite SprJob;
        public UISprite SprAttr;
        public UILabel LblLevel;
        public TGUICharIllust TexHero;
        public UISprite SprRank;
        public UILabel LblHeroInfoDesc;
        public UILabel LblHeroInfoStat;
        public UILabel LblHeroName;
        public UILabel LblUpgrade;
        public UnityEngine.GameObject FormationIcon;
        public UnityEngine.GameObject SprDisable;

        public UISprite FormationBG;
    };

    /// <summary>
    /// One button per party index. Tapping button i calls SetCurrentParty(i), and Refresh swaps its
    /// sprite between the on and off name with suffix i + 1.
    /// </summary>
    private UIButton[] BtnMultiFormation = new UIButton[TGGlobal.MaxParty];
    /// <summary>
    /// Indexed by party slot, so entry i shows PartyInfo.PartyMembers[i]; the length is
    /// TGGlobal.MaxMember - 1.
    /// </summary>
    public PartyMember[] PartyMembers = new PartyMember[TGGlobal.MaxMember - 1];

    private TGEnums.StatTypes CurrentStat = TGEnums.StatTypes.HP;
    /// <summary>
    /// Index of the party being edited, used with GetPartyInfo and GetMembers. Because Refresh,
    /// SetHero and ShowRouine re-read it from TGMasterInfos, assigning it alone does not switch
    /// parties for long.
    /// </summary>
    private int PartyNum = 0;
    /// <summary>
    /// Spawn ID each slot displayed at the last Refresh, 0 for an empty slot. Refresh compares it
    /// with the party data to decide whether to set or animate the illustration, and OnHold opens
    /// hero info only when it is above 0.
    /// </summary>
    private long[] SlotSaveID = new long[5];

    /// <summary>
    /// Finds every widget by child name, so the names used here must match the window's hierarchy.
    /// It has to run before any handler or Refresh, since they all use these references.
    /// </summary>
    private void Awake()
    {
        // Registered first so Instance resolves as soon as the object wakes.
        s_Instance.Target = this;
        Root = TGUtil.GetChild(transform, "root");

        BtnFormationSelect = TGUtil.GetChild(transform, "btn_Formation_Change").GetComponent<UIButton>();
        BtnFormationSelect.onClick.Add(new EventDelegate(this, "OnFormationSelect"));

        BtnAutoMakeTeam = TGUtil.GetChild(transform, "btn_Auto_Organization").GetComponent<UIButton>();
        BtnAutoMakeTeam.onClick.Add(new EventDelegate(this, "OnAutoMakeTeam"));

        BtnToggleInfo = TGUtil.GetChild(transform, "btn_Infomation_Change").GetComponent<UIButton>();
        BtnToggleInfo.onClick.Add(new EventDelegate(this, "OnToggleInfo"));

        BtnToggleClearModeOn = TGUtil.GetChild(transform, "btn_Formation_Clear").GetComponent<UIButton>();
        BtnToggleClearModeOn.onClick.Add(new EventDelegate(this, "OnAllClearHero"));

        BtnToggleClearModeOff = TGUtil.GetChild(transform, "btn_Formation_Clear_Off").GetComponent<UIButton>();
        BtnToggleClearModeOff.onClick.Add(new EventDelegate(this, "OnToggleClearMode"));

        BtnSelectTeam = TGUtil.GetChild(transform, "btn_Formation_SelectParty").GetComponent<UIButton>();
        BtnSelectTeam.onClick.Add(new EventDelegate(this, "OnSelectTeam"));

        BtnChangeLeader = TGUtil.GetChild(transform, "btn_Change_Leader").GetComponent<UIButton>();
        BtnChangeLeader.onClick.Add(new EventDelegate(this, "OnChangeLeader"));

        BtnEquipUsingItem = TGUtil.GetChild(transform, "btn_Equip_UsingItem").GetComponent<UIButton>();
        BtnEquipUsingItem.onClick.Add(new EventDelegate(this, "OnEquipUsingItem"));

        objFade = TGUtil.GetChild(transform, "Fade");

        LblFormationEffect = TGUtil.GetChild(transform, "lbl_Formation_Effect").GetComponent<UILabel>();
        LblLeaderEffect = TGUtil.GetChild(transform, "lbl_Leader_Effect").GetComponent<UILabel>();
        LblFriendEffect = TGUtil.GetChild(transform, "lbl_Friend_Effect").GetComponent<UILabel>();

        // Each slot object is named UI_VerticalHero_Slot plus its index under HeroRoot; for
        // example, slot 0 is UI_VerticalHero_Slot0.
        for (int i = 0; i < (TGGlobal.MaxMember - 1); ++i)
        {
            PartyMembers[i] = new PartyMember();

            var slotObj = TGUtil.GetChild(TGUtil.GetChild(transform, "HeroRoot").transform, "UI_VerticalHero_Slot" + i.ToString());

            // Adds the trigger only when missing, so a trigger already on the slot keeps its own
            // settings and is not duplicated.
            if (slotObj.GetComponent<UIEventTrigger>() == null)
            {
                slotObj.AddComponent<UIEventTrigger>();
            }

            // The slot index is bound as the delegate's first parameter, so OnClickedSlot and
            // OnHold receive i without needing one handler per slot.
            var eventDel = new EventDelegate(this, "OnClickedSlot");
            eventDel.parameters[0] = new EventDelegate.Parameter(i);

            slotObj.GetComponent<UIEventTrigger>().onClick.Add(eventDel);

            var eventDel1 = new EventDelegate(this, "OnHold");
            eventDel1.parameters[0] = new EventDelegate.Parameter(i);

            slotObj.GetComponent<UIEventTrigger>().onHold.Add(eventDel1);

            PartyMembers[i].GrpHero = TGUtil.GetChild(slotObj.transform, "Hero");
            PartyMembers[i].GrpTouch = TGUtil.GetChild(slotObj.transform, "spr_Touch");
            PartyMembers[i].GrpLeader = TGUtil.GetChild(slotObj.transform, "grpLeader");
            PartyMembers[i].GrpInfo = TGUtil.GetChild(slotObj.transform, "grp_Info");
            PartyMembers[i].SprJob = TGUtil.GetChild(slotObj.transform, "spr_IconJob").GetComponent<UISprite>();
            PartyMembers[i].SprAttr = TGUtil.GetChild(slotObj.transform, "spr_Attri").GetComponent<UISprite>();
            PartyMembers[i].LblLevel = TGUtil.GetChild(slotObj.transform, "lbl_HeroLv").GetComponent<UILabel>();
            PartyMembers[i].TexHero = TGUtil.GetChild(slotObj.transform, "spr_HeroImage").GetComponent<TGUICharIllust>();
            PartyMembers[i].SprRank = TGUtil.GetChild(slotObj.transform, "spr_Rank").GetComponent<UISprite>();
            PartyMembers[i].LblHeroInfoDesc = TGUtil.GetChild(slotObj.transform, "lbl_HeroDesc1").GetComponent<UILabel>();
            PartyMembers[i].LblHeroInfoStat = TGUtil.GetChild(slotObj.transform, "lbl_HeroDesc2").GetComponent<UILabel>();
            PartyMembers[i].LblHeroName = TGUtil.GetChild(slotObj.transform, "lbl_HeroName").GetComponent<UILabel>();
            PartyMembers[i].LblUpgrade = TGUtil.GetChild(slotObj.transform, "lbl_Upgrade").GetComponent<UILabel>();
            PartyMembers[i].FormationIcon = TGUtil.GetChild(slotObj.transform, "formation_pos");
            PartyMembers[i].SprDisable = TGUtil.GetChild(slotObj.transform, "spr_formation_not_match");
            PartyMembers[i].FormationBG = TGUtil.GetChild(slotObj.transform, "spr_formationback").GetComponent<UISprite>();
        }

        // Party buttons are taken by child order under the formation object: child i becomes the
        // button for party i.
        var formationCollection = TGUtil.GetChild(transform, "formation");
        for (int i = 0; i < TGGlobal.MaxParty; i++)
        {
            // Copies the loop variable. A C# for loop shares one i across iterations, so a lambda
            // capturing i directly would see its final value, MaxParty, on every button.
            int index = i;
            BtnMultiFormation[i] = formationCollection.transform.GetChild(i).GetComponent<UIButton>();

            // EventDelegate.Set replaces whatever onClick held instead of adding to it.
            EventDelegate.Set(BtnMultiFormation[i].onClick, delegate () {
                SetCurrentParty(index);
            });
        }
    }

    /// <summary>
    /// Handles a slot tap in one of three ways, checked in this order: clear mode empties the slot,
    /// leader mode makes it the leader, and otherwise hero selection opens for it. Clear mode wins
    /// when both flags are set.
    /// </summary>
    public void OnClickedSlot(int InSlotIndex)
    {
        if (IsClearMode)
        {
            // Tapping an already empty slot in clear mode does nothing, and no redraw runs.
            if (TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers[InSlotIndex] == 0) return;

            // Leader -1 stands for no leader. Refresh then finds no leader skill, and
            // OnAutoMakeTeam assigns one again.
            if (InSlotIndex == TGMasterInfos.Instance.GetPartyInfo(PartyNum).Leader)
                TGMasterInfos.Instance.GetPartyInfo(PartyNum).Leader = -1;

            TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers[InSlotIndex] = 0L;
            // Zeroing the saved ID too makes Refresh treat the slot as freshly empty and stops
            // OnHold from opening info for the removed hero.
            SlotSaveID[InSlotIndex] = 0L;
            Refresh();
        }
        else if (IsLeaderMode)
        {
            // Refresh turns GrpTouch on only for slots with no hero, so an empty slot cannot be
            // made leader.
            if (PartyMembers[InSlotIndex].GrpTouch.activeSelf == true)
                return;

            TGMasterInfos.Instance.GetPartyInfo(PartyNum).Leader = InSlotIndex;
            // Leader mode ends after one pick, before Refresh, so the top bar text and fade return
            // to their normal state.
            IsLeaderMode = false;
            Refresh();
            // Plays the status voice for party PartyNum's leader, after the new leader index has
            // been stored.
            TGSoundManager.Instance.PlayVoice(TGSoundManager.Instance.GetLeaderHeroID(PartyNum), (int)TGSoundManager.VoiceTypes.Status);
        }
        else
        {
            // Stored before the transition, because GoHeroSelectCallback and later SetHero read
            // it.
            SelectedSlot = InSlotIndex;
            TGScreenTransition.Instance.StartTransition(new TGScreenTransition.TransitionCallBack(GoHeroSelectCallback), false);
        }
    }

    /// <summary>
    /// Called back by the screen transition. It hides this window and opens hero selection with two
    /// lists: heroes whose job fits the selected slot's formation cell, and spawn IDs already in
    /// the party.
    /// </summary>
    private void GoHeroSelectCallback()
    {
        Hide();

        List<long> exceptlist = new List<long>();
        List<long> validlist = new List<long>();

        var current = TGMasterInfos.Instance.GetPartyInfo(PartyNum);
        var formation = TGFormationsTable.Instance.GetFormation(current.PartyFormation);

        int slotMark = 0;
        // Maps the slot to a cell of the formation grid, three columns wide: the row is mark / 3
        // and the column mark % 3, so mark 5 is row 1, column 2.
        slotMark = current.GetSlotIndex(SelectedSlot);

        for (int i = 0; i < TGHeroes.Instance.Heroes.Count; i++)
        {
            if (TGHeroes.Instance.Heroes[i].CharacterInfo.IsAvailableBattle(formation.Rows[slotMark / 3].Cols[slotMark % 3].Job))
            {
                validlist.Add(TGHeroes.Instance.Heroes[i].SpawnID);
            }
        }

        // Every filled slot, the selected one included, goes into the except list; 0 marks an
        // empty slot and is skipped.
        for (int i = 0; i < current.PartyMembers.Length; ++i)
        {
            if (current.PartyMembers[i] != 0L)
            {
                exceptlist.Add(current.PartyMembers[i]);
            }
        }

        // The last argument is true for raid mode.
        TGWndOpenHelper.Instance.ShowHeroSelect(gameObject, exceptlist, validlist, CurrentMode == MakeTemMode.Normal ? false : true);
    }

    private void GoHeroInfo()
    {
        WndSceneTransitionStart(new TGScreenTransition.TransitionCallBack(GoHeroInfoCallback));
    }

    /// <summary>
    /// Hides this window and opens hero info for the spawn ID in SelectedSlot of party PartyNum.
    /// </summary>
    private void GoHeroInfoCallback()
    {
        Hide();
        TGWndOpenHelper.Instance.ShowHeroInfo(this.gameObject, TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers[SelectedSlot]);
    }

    /// <summary>
    /// A long press opens hero info only for a slot whose hero was drawn at the last Refresh
    /// (SlotSaveID above 0); holds on empty slots are ignored.
    /// </summary>
    private void OnHold(int InSlotIndex)
    {
        if (SlotSaveID[InSlotIndex] > 0)
        {
            SelectedSlot = InSlotIndex;
            WndSceneTransitionStart(new TGScreenTransition.TransitionCallBack(GoHeroInfoCallback));
        }
    }

    public void OnFormationSelect()
    {
        WndSceneTransitionStart(new TGScreenTransition.TransitionCallBack(OnFormationSelectCallback));
    }

    /// <summary>
    /// Hides this window and opens formation selection for party PartyNum.
    /// </summary>
    private void OnFormationSelectCallback()
    {
        Hide();
        TGWndOpenHelper.Instance.ShowFormationSelect(gameObject, PartyNum);
    }

    /// <summary>
    /// Returns the spawn ID of the first hero in TGHeroes order that is not in party PartyNum and
    /// can fight in the given job, or 0 if none qualifies. Which hero comes first depends on the
    /// sort OnAutoMakeTeam applies just before calling it.
    /// </summary>
    private long GetBestMember(TGEnums.CharFormationTypes InFormationType)
    {
        for (int i = 0; i < TGHeroes.Instance.Heroes.Count; i++)
        {
            if (TGHeroes.Instance.Heroes[i].IsPartyMember(PartyNum)) { continue; }

            if (TGHeroes.Instance.Heroes[i].CharacterInfo.IsAvailableBattle(InFormationType))
            {
                return TGHeroes.Instance.Heroes[i].SpawnID;
            }
        }
        return 0L;
    }

    /// <summary>
    /// Same walk as GetBestMember without the job test: the first hero not already in party
    /// PartyNum, or 0 when every hero is in it or the list is empty.
    /// </summary>
    private long GetMember()
    {
        for (int i = 0; i < TGHeroes.Instance.Heroes.Count; i++)
        {
            if (TGHeroes.Instance.Heroes[i].IsPartyMember(PartyNum)) { continue; }

            return TGHeroes.Instance.Heroes[i].SpawnID;
        }
        return 0L;
    }

    /// <summary>
    /// Rebuilds the current party. It empties the member slots, sorts heroes by rarity, places
    /// job-matching heroes in their formation cells, fills gaps left by that pass with any free
    /// hero, and then makes sure a leader is set.
    /// </summary>
    public void OnAutoMakeTeam()
    {
        // Ignored while a screen transition is showing, so the party is not rewritten while the
        // window is changing.
        if (TGScreenTransition.Instance != null && TGScreenTransition.Instance.IsShow())
            return;

        var current = TGMasterInfos.Instance.GetPartyInfo(PartyNum);
        var formation = TGFormationsTable.Instance.GetFormation(current.PartyFormation);

        //초기화
        current.PartyMembers[0] = 0L;
        current.PartyMembers[1] = 0L;
        current.PartyMembers[2] = 0L;
        current.PartyMembers[3] = 0L;
        current.PartyMembers[4] = 0L;

        // SortRarity depends on the user's sort-direction setting, so the setting is forced to
        // false for this sort and the user's choice is put back right after.
        var tmpSortType = TGSettings.Instance.FilterHeroSortisUpAsc;
        TGSettings.Instance.FilterHeroSortisUpAsc = false;
        TGHeroes.Instance.SortRarity(PartyNum);
        TGSettings.Instance.FilterHeroSortisUpAsc = tmpSortType;

        // First pass: each slot asks GetBestMember for the job of its formation cell, row
        // GetSlotIndex(i) / 3 and column GetSlotIndex(i) % 3. A result of 0 means no free hero
        // fits, and the second pass handles that slot.
        for (int i = 0; i < current.PartyMembers.Length - 1; i++)
        {
            //포지션에 맞는 직업 영웅 배치
            current.PartyMembers[i] = GetBestMember(formation.Rows[current.GetSlotIndex(i) / 3].Cols[current.GetSlotIndex(i) % 3].Job);
        }

        // The second pass only touches slots still at 0, so job-matched picks are kept.
        for (int i = 0; i < current.PartyMembers.Length - 1; i++)
        {
            //포지션 상관없이 비어있는 파티원 채우기
            if (current.PartyMembers[i] == 0L)
            {
                current.PartyMembers[i] = GetMember();
            }
        }

        // Loading illustrations and redrawing run in a coroutine, so the slots redraw only after
        // the images have loaded.
        StartCoroutine(RefreshIllust(PartyNum));

        //리더가 없을때
        if (current.Leader == -1 || current.PartyMembers[current.Leader] == 0L)
        {
            // Falls back to slot 0 when there is no leader or the leader's slot came out empty.
            current.Leader = 0;
        }
    }

    /// <summary>
    /// Loads the illustration images of party InPartyNum through TGLoader and then redraws the
    /// window. The tutorial narrator flag is read before the wait, so if it was true at the start,
    /// no Refresh happens even if it changes during loading.
    /// </summary>
    IEnumerator RefreshIllust(int InPartyNum)
    {
        bool isCheck = TGUIWizTutorialNarrator.IsNullActive;

        // Yielding the coroutine started on TGLoader waits for it to finish, while the load itself
        // runs on TGLoader's object.
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadPartyIllustImgs(InPartyNum));

        if (isCheck == false)
            Refresh();
    }

    /// <summary>
    /// Asks for confirmation first. The clearing lives in the delegate handed to ShowConfirmWnd,
    /// not in this method.
    /// </summary>
    void OnAllClearHero()
    {
        if (TGScreenTransition.Instance != null && TGScreenTransition.Instance.IsShow())
            return;

        TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgConfirmCancelAllHero", TGUIMsg.MsgType.YES_NO, delegate ()
        {
            // Clears the party's first SlotSaveID.Length member entries and the matching saved
            // IDs, then redraws.
            for (int i = 0; i < SlotSaveID.Length; ++i)
            {
                SlotSaveID[i] = 0L;
                TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers[i] = 0L;
            }

            Refresh();
        });
    }

    /// <summary>
    /// Flips clear mode; Refresh then swaps the on/off clear buttons and shows or hides the fade.
    /// </summary>
    void OnToggleClearMode()
    {
        IsClearMode = !IsClearMode;
        Refresh();
    }

    /// <summary>
    /// Leaves the window only when PartyCheckOnPopup returns true for this mode.
    /// </summary>
    void OnSelectTeam()
    {
        if (TGUtil.PartyCheckOnPopup(CurrentMode == MakeTemMode.Normal ? false : true))
            OnBack();
    }

    /// <summary>
    /// Leader mode can only be toggled while the party has at least one member with a spawn ID
    /// above 0; an empty party shows the NeedPartyMember message instead.
    /// </summary>
    void OnChangeLeader()
    {
        bool isPartyMemberExist = false;

        for (int i = 0; i < TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers.Length; i++)
        {
            if (TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers[i] > 0L)
            {
                isPartyMemberExist = true;
                break;
            }
        }

        if (isPartyMemberExist)
        {
            IsLeaderMode = !IsLeaderMode;
            Refresh();
        }
        else
        {
            TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get("NeedPartyMember"));
        }
    }

    void OnEquipUsingItem()
    {
        WndSceneTransitionStart(new TGScreenTransition.TransitionCallBack(OnEquipUsingItemCallback));
    }

    /// <summary>
    /// Hides this window and opens the inventory picker for BattleUsing items.
    /// </summary>
    private void OnEquipUsingItemCallback()
    {
        Hide();
        TGWndOpenHelper.Instance.ShowInventorySelect(gameObject, TGEnums.ItemTypes.BattleUsing);
    }

    /// <summary>
    /// Toggles the per-slot stat panels; Refresh shows GrpInfo and relabels the info button from
    /// this flag.
    /// </summary>
    void OnToggleInfo()
    {
        IsInfoMode = !IsInfoMode;
        Refresh();
    }

    /// <summary>
    /// Puts the hero picked in hero selection into SelectedSlot of the current party. Picking the
    /// hero already in that slot removes it and goes back; picking a hero that sits in another slot
    /// swaps the two.
    /// </summary>
    public void SetHero(long InHeroID)
    {
        bool isPartyMemberExist = false;
        int changeIndex = -1;

        // Re-reads the party index for the mode, so the edit lands in the party currently set in
        // TGMasterInfos.
        if (CurrentMode == MakeTemMode.Normal)
            PartyNum = TGMasterInfos.Instance.CurrentParty;
        else
            PartyNum = TGMasterInfos.Instance.CurrentRaidParty;

        // If the slot already holds this hero, the slot is emptied and OnBack runs, which leaves
        // only if PartyCheckOnPopup passes.
        if (TGMasterInfos.Instance.GetMembers(PartyNum)[SelectedSlot] == InHeroID)
        {
            TGMasterInfos.Instance.GetMembers(PartyNum)[SelectedSlot] = 0L;
            OnBack();
            return;
        }

        // One pass records whether any slot holds a hero and the last slot already holding
        // InHeroID.
        for (int i = 0; i < TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers.Length; i++)
        {
            if (TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers[i] > 0L)
                isPartyMemberExist = true;

            if (TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers[i] == InHeroID)
                changeIndex = i;
        }

        // When the party was empty, the first hero placed becomes the leader.
        if (isPartyMemberExist == false)
            TGMasterInfos.Instance.GetPartyInfo(PartyNum).Leader = SelectedSlot;

        // Swap: the hero's old slot receives whatever the selected slot held, possibly 0. With
        // members starting [11, 22, 0] and SelectedSlot 1, picking 11 gives [22, 11, 0]; with
        // SelectedSlot 2 it gives [0, 22, 11].
        if (changeIndex != -1)
            TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers[changeIndex] = TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers[SelectedSlot];

        TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers[SelectedSlot] = InHeroID;
    }

    /// <summary>
    /// Opens the window in the given mode. Leader mode is cleared first, and ShowRouine is stopped
    /// before being restarted, so a second call does not leave two show routines running at once.
    /// </summary>
    public void Show(UnityEngine.GameObject InPrevWindow, MakeTemMode newMode)
    {
        IsLeaderMode = false;
        CurrentMode = newMode;

        StopCoroutine("ShowRouine");
        StartCoroutine("ShowRouine", InPrevWindow);
    }

    /// <summary>
    /// Chooses the party for the mode and sets button visibility, then waits until the party's
    /// illustrations are loaded and drawn. Only after that does it run the base show and activate
    /// Root.
    /// </summary>
    IEnumerator ShowRouine(UnityEngine.GameObject InPrevWindow)
    {
        if (CurrentMode == MakeTemMode.Normal)
        {
            PartyNum = TGMasterInfos.Instance.CurrentParty;
            BtnSelectTeam.gameObject.SetActive(false);
            BtnEquipUsingItem.gameObject.SetActive(true);
            BtnToggleClearModeOn.gameObject.SetActive(true);
        }
        else
        {
            PartyNum = TGMasterInfos.Instance.CurrentRaidParty;
            BtnSelectTeam.gameObject.SetActive(false);
            BtnEquipUsingItem.gameObject.SetActive(true);
            BtnToggleClearModeOn.gameObject.SetActive(true);
        }

        yield return StartCoroutine(RefreshIllust(PartyNum));

        BaseShowRoutine();
        Root.SetActive(true);
        CurrentStat = TGEnums.StatTypes.HP;
    }

    /// <summary>
    /// Also turns off the top-bar sub area and the leader and clear modes, so the window reopens in
    /// normal tapping mode; IsInfoMode is kept.
    /// </summary>
    public override void Hide()
    {
        base.Hide();
        TGUITopBar.Instance.UpdateSubBarResources(false);
        Root.SetActive(false);
        IsLeaderMode = false;
        IsClearMode = false;
    }

    /// <summary>
    /// Saves the party data through TGGlobal.SaveParty.
    /// </summary>
    public override void Clear()
    {
        TGGlobal.SaveParty();
    }

    /// <summary>
    /// Restarts RestoreRouine by name so repeated restores do not overlap.
    /// </summary>
    public override void Restore()
    {
        StopCoroutine("RestoreRouine");
        StartCoroutine("RestoreRouine");
    }

    /// <summary>
    /// Reloads illustrations and redraws for the stored PartyNum before calling BaseRestoreRoutine
    /// and activating Root, so edits made in another window appear on return.
    /// </summary>
    IEnumerator RestoreRouine()
    {
        yield return StartCoroutine(RefreshIllust(PartyNum));

        BaseRestoreRoutine();
        Root.SetActive(true);
    }

    /// <summary>
    /// Places the slot's formation marker from the slot's cell in the formation grid. The cell mark
    /// gives a point on a 9-unit grid, x = mark % 3 * 9 - 9 and y = 9 - mark / 3 * 9, which is then
    /// rotated by -45 degrees. Mark 0 at (-9, 9) lands at about (0, 12.7), mark 4 at (0, 0), and
    /// mark 2 at (9, 9) at about (12.7, 0).
    /// </summary>
    void SetFormation(UnityEngine.GameObject SlotObj, int index)
    {
        // A missing slot object is ignored.
        if (SlotObj == null) return;

        int mark = 0;

        var partyInfo = TGMasterInfos.Instance.GetPartyInfo(PartyNum);

        mark = partyInfo.GetSlotIndex(index);

        UnityEngine.Vector2 temp = new UnityEngine.Vector2(mark % 3 * 9 - 9, mark / 3 * -9 + 9);
        UnityEngine.Vector2 rotatedTemp = UnityEngine.Vector2.zero;
        // Standard 2D rotation: x' = cos*x - sin*y and y' = sin*x + cos*y.
        float sin = UnityEngine.Mathf.Sin(-45.0f * Mathf.Deg2Rad);
        float cos = UnityEngine.Mathf.Cos(-45.0f * Mathf.Deg2Rad);

        rotatedTemp.x = cos * temp.x - sin * temp.y;
        rotatedTemp.y = sin * temp.x + cos * temp.y;

        // The marker is the spr_formation_pos child of the object passed in.
        TGUtil.GetChild(SlotObj.transform, "spr_formation_pos").transform.localPosition = rotatedTemp;
    }

    /// <summary>
    /// Home, back and close are all gated on PartyCheckOnPopup for the current mode, so the window
    /// stays open while that check fails.
    /// </summary>
    public override void OnHome()
    {
        if (TGUtil.PartyCheckOnPopup(CurrentMode == MakeTemMode.Normal ? false : true))
            base.OnHome();
    }

    public override void OnBack()
    {
        if (TGUtil.PartyCheckOnPopup(CurrentMode == MakeTemMode.Normal ? false : true))
        {
            base.OnBack();
        }
    }

    /// <summary>
    /// Uses the same check as OnBack and OnHome, so a close request follows the same rule.
    /// </summary>
    public override bool IsCanClose()
    {
        return TGUtil.PartyCheckOnPopup(CurrentMode == MakeTemMode.Normal ? false : true);
    }

    /// <summary>
    /// Redraws the whole window from TGMasterInfos: top bar, clear buttons, formation and leader
    /// effect labels, every slot and the party buttons. isSetHero names a spawn ID whose slot plays
    /// the slide animation; 0 leaves that choice to the saved-ID comparison.
    /// </summary>
    private void Refresh(long isSetHero = 0L)
    {
        // Normal mode uses sub-bar Type1, raid mode Type3.
        TGUITopBar.SubType topType = CurrentMode == MakeTemMode.Normal ? TGUITopBar.SubType.Type1 : TGUITopBar.SubType.Type3;

        // Leader mode's hint text takes precedence over clear mode's, and the general editing hint
        // shows when neither mode is on.
        if (IsLeaderMode)
            TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIEditteam"), Localization.Get("UIChangeLeaderInfo"), string.Empty, topType);
        else if (IsClearMode)
            TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIEditteam"), Localization.Get("UIClearMemberInfo"), string.Empty, topType);
        else
            TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIEditteam"), Localization.Get("UIEditTeamInfo"), string.Empty, topType);

        // The clear on/off buttons are swapped only in normal mode; raid mode leaves them as
        // ShowRouine set them.
        if (CurrentMode == MakeTemMode.Normal)
        {
            if (IsClearMode)
            {
                BtnToggleClearModeOn.gameObject.SetActive(false);
                BtnToggleClearModeOff.gameObject.SetActive(true);
            }
            else
            {
                BtnToggleClearModeOn.gameObject.SetActive(true);
                BtnToggleClearModeOff.gameObject.SetActive(false);
            }
            PartyNum = TGMasterInfos.Instance.CurrentParty;
        }
        else
        {
            PartyNum = TGMasterInfos.Instance.CurrentRaidParty;
        }

        var partyInfo = TGMasterInfos.Instance.GetPartyInfo(PartyNum);
        var partyFormation = TGFormationsTable.Instance.GetFormation(partyInfo.PartyFormation);
        var formation = TGFormation.Instance.GetFormation(partyInfo.PartyFormation);

        // Effect strength is interpolated by formation level with t = Level / (MaxLevel - 1),
        // which Mathf.Lerp clamps to 0..1. With MaxLevel 5 and Level 2, t is 0.5, so Min 0.1 and
        // Max 0.3 give 0.2, shown as 20.
        var value1 = Mathf.Lerp(partyFormation.Effects[0].MinValue, partyFormation.Effects[0].MaxValue, (float)formation.Level / (float)(formation.MaxLevel - 1));
        // A formation with a single effect passes 0 as the second format argument.
        var value2 = partyFormation.Effects.Count <= 1 ? 0 : Mathf.Lerp(partyFormation.Effects[1].MinValue, partyFormation.Effects[1].MaxValue, (float)formation.Level / (float)(formation.MaxLevel - 1));
        // The text uses NGUI colour tags, where [-] ends the colour started by [55AAFF]; both
        // values are multiplied by 100 and truncated to int.
        LblFormationEffect.text = "[55AAFF]" + Localization.Get(partyFormation.NameSID) + "[-] : " + string.Format(Localization.Get(partyFormation.StatDesc), (int)(value1 * 100), (int)(value2 * 100));

        // The not-applied note is appended when the party info reports its formation effect as
        // inactive.
        if (!partyInfo.IsActiveFormationEffect)
        {
            LblFormationEffect.text += "[ff8800](" + Localization.Get("UINotApplyEffect") + ")";
        }

        LblFriendEffect.gameObject.SetActive(false);

        // The fade overlay is shown while a slot tap means something other than hero selection,
        // that is, in leader or clear mode.
        if (IsLeaderMode || IsClearMode)
            objFade.SetActive(true);
        else
            objFade.SetActive(false);

        // The leader is found in a separate first pass because every slot's stat totals need the
        // leader skill, including slots that come before the leader.
        TGCharacterInfo LeaderInfo = null;

        for (int i = 0; i < TGGlobal.MaxMember - 1; ++i)
        {
            long PartyMemberSpawnID = TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers[i];

            TGHeroes.TGHeroSlot hero = TGHeroes.Instance.GetHero(PartyMemberSpawnID);

            if (hero == null) { continue; }

            // Only a slot holding an existing hero can supply the leader, so an empty leader slot
            // or Leader -1 leaves LeaderInfo null.
            if (i == partyInfo.Leader)
            {
                LeaderInfo = hero.CharacterInfo;
            }
        }

        for (int i = 0; i < TGGlobal.MaxMember - 1; ++i)
        {
            long PartyMemberSpawnID = 0L;

            if (CurrentMode == MakeTemMode.Normal)
                PartyMemberSpawnID= TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers[i];
            else
                PartyMemberSpawnID = TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers[i];

            TGHeroes.TGHeroSlot hero = TGHeroes.Instance.GetHero(PartyMemberSpawnID);

            // Empty or unknown spawn ID: the slot is reset to its tap-to-add look and its saved ID
            // cleared.
            if (hero == null)
            {
                PartyMembers[i].GrpTouch.SetActive(true);
                PartyMembers[i].SprJob.spriteName = string.Empty;
                PartyMembers[i].SprAttr.spriteName = string.Empty;
                PartyMembers[i].GrpLeader.SetActive(false);
                PartyMembers[i].GrpInfo.SetActive(false);
                PartyMembers[i].LblLevel.text = string.Empty;
                PartyMembers[i].TexHero.mainTexture = null;
                PartyMembers[i].SprRank.spriteName = string.Empty;
                PartyMembers[i].LblHeroInfoDesc.text = string.Empty;
                PartyMembers[i].LblHeroInfoStat.text = string.Empty;
                PartyMembers[i].SprDisable.SetActive(false);
                SetFormation(PartyMembers[i].FormationIcon, i);
                // Clearing it makes the next hero placed here count as new for the animation.
                SlotSaveID[i] = 0L;
            }
            else
            {
                // A slot that was already showing a hero (GrpTouch off, saved ID above 0) and now
                // has a different hero or illustration plays the slide swap, which also sets the
                // new image.
                if (!PartyMembers[i].GrpTouch.activeSelf && SlotSaveID[i] > 0 &&
                    (SlotSaveID[i] != PartyMemberSpawnID || PartyMembers[i].TexHero.IDindex != hero.CharacterInfo.CharacterID))
                {
                    StartCoroutine(ChangeHeroIllust(PartyMembers[i].TexHero, hero.CharacterInfo.CharacterPrefab));
                    SlotSaveID[i] = PartyMemberSpawnID;
                }
                else
                {
                    // Otherwise the image is set directly whenever the hero or illustration
                    // changed.
                    if(SlotSaveID[i] != PartyMemberSpawnID || PartyMembers[i].TexHero.IDindex != hero.CharacterInfo.CharacterID)
                    {
                        TGUtil.SetIllustImage(PartyMembers[i].TexHero, hero.CharacterInfo.CharacterPrefab);
                    }

                    // The slide still plays when isSetHero names this hero, when no hero was named
                    // and the hero or image changed, or when the slot had no saved ID. The last
                    // argument marks a hero that differs from the saved one as new, which hides
                    // the outgoing copy.
                    if (isSetHero == PartyMemberSpawnID ||
                        (isSetHero == 0 && (SlotSaveID[i] != PartyMemberSpawnID || PartyMembers[i].TexHero.IDindex != hero.CharacterInfo.CharacterID)) ||
                        SlotSaveID[i] == 0)
                    {
                        StartCoroutine(ChangeHeroIllust(PartyMembers[i].TexHero, hero.CharacterInfo.CharacterPrefab, SlotSaveID[i] != PartyMemberSpawnID));
                    }

                    // Saved only after the comparisons above, so they see the previous value.
                    SlotSaveID[i] = PartyMemberSpawnID;
                }

                PartyMembers[i].GrpTouch.SetActive(false);
                PartyMembers[i].SprJob.spriteName = TGUtil.GetJobIcon(hero.CharacterInfo.Table.Job);
                PartyMembers[i].SprAttr.spriteName = TGUtil.GetAttrIcon(hero.CharacterInfo.Attribute);

                if (i == partyInfo.Leader)
                {
                    PartyMembers[i].GrpLeader.SetActive(true);
                }
                else
                {
                    PartyMembers[i].GrpLeader.SetActive(false);
                }

                if (IsInfoMode)
                    PartyMembers[i].GrpInfo.SetActive(true);
                else
                    PartyMembers[i].GrpInfo.SetActive(false);

                // Checks the hero's job against its formation cell with the same row and column
                // mapping as GoHeroSelectCallback; a mismatch shows SprDisable and switches the
                // formation background sprite.
                if (hero.CharacterInfo.IsAvailableBattle(partyFormation.Rows[partyInfo.GetSlotIndex(i) / 3].Cols[partyInfo.GetSlotIndex(i) % 3].Job))
                {
                    PartyMembers[i].SprDisable.SetActive(false);
                    PartyMembers[i].FormationBG.spriteName = "UI_Icon_collar_6";
                }
                else
                {
                    PartyMembers[i].SprDisable.SetActive(true);
                    PartyMembers[i].FormationBG.spriteName = "UI_Icon_collar_7";
                }

                PartyMembers[i].LblLevel.text = hero.CharacterInfo.LevelString;
                PartyMembers[i].SprRank.spriteName = TGUtil.GetRankIcon(hero.CharacterInfo.Table.Rarity);
                PartyMembers[i].LblHeroName.text = hero.CharacterInfo.Table.NameSID;
                PartyMembers[i].LblUpgrade.text = TGUtil.GetCharUpgradeString(hero.CharacterInfo);
                PartyMembers[i].LblHeroInfoDesc.text = string.Empty;
                PartyMembers[i].LblHeroInfoStat.text = string.Empty;

                // Stays null without a leader, and TGUtil.LeaderEffect then receives the null.
                TGLeaderSkill LeaderSkillInfo = null;

                if (LeaderInfo != null)
                {
                    LeaderSkillInfo = TGLeaderskillsTable.Instance.GetLeaderSkill(LeaderInfo.Table.Skills.LeaderSkill);
                }

                // Walks the stat types from ATK through CRITBonus, which assumes they sit next to each
                // other in the enum. Bonuses are fractions: the two CRIT stats add the bonus sum
                // times 100 as points, while other stats add base times the sum. For example, base
                // 1000 with a 0.1 bonus shows 1100.
                for (int k = (int)TGEnums.StatTypes.ATK; k <= (int)TGEnums.StatTypes.CRITBonus; ++k)
                {
                    // God, leader, formation and passive bonuses are looked up per stat; the god
                    // and formation lookups also take the raid flag.
                    float GodEffect = TGHolyTownManager.Instance.GetGodStat(hero.CharacterInfo.Table.Stats.ATTR, (TGEnums.StatTypes)k, CurrentMode == MakeTemMode.Normal ? false : true);

                    float LeaderEffect = TGUtil.LeaderEffect(LeaderSkillInfo, hero.CharacterInfo.Table.Stats.ATTR, (TGEnums.StatTypes)k);
                    float FormationEffect = TGUtil.FormationEffect(partyFormation.Index, (TGEnums.StatTypes)k, partyInfo.GetSlotIndex(i), CurrentMode == MakeTemMode.Normal ? false : true);
                    float PassiveEffect = hero.CharacterInfo.GetPassiveBonus((TGEnums.StatTypes)k);

                    // The line switches to the [88ff44] colour tag when the leader, formation or
                    // god bonus is positive; a passive bonus alone keeps [ffffff].
                    string colorString = "[ffffff]";
                    if (LeaderEffect > 0.0f || FormationEffect > 0.0f || GodEffect > 0.0f)
                        colorString = "[88ff44]";

                    PartyMembers[i].LblHeroInfoDesc.text += (k == 1 ? string.Empty : "\n") + colorString + TGUtil.GetStatText((TGEnums.StatTypes)k);

                    // With base 10 and bonuses of 0.05 and 0.1, the line shows 10 + round(15) =
                    // 25.
                    if (k == (int)TGEnums.StatTypes.CRIT || k == (int)TGEnums.StatTypes.CRITBonus)
                    {
                        PartyMembers[i].LblHeroInfoStat.text += (k == 1 ? string.Empty : "\n") + colorString + TGUtil.GetStatValueText((TGEnums.StatTypes)k,
                            hero.CharacterInfo.GetBaseStat((TGEnums.StatTypes)k) +
                            Mathf.RoundToInt(100.0f * GodEffect + 100.0f * LeaderEffect + 100.0f * FormationEffect + 100.0f * PassiveEffect));
                    }
                    else
                    {
                        // With base 500, a 0.1 leader bonus and a 0.05 formation bonus, this adds
                        // round(75) and shows 575.
                        float tempStat = hero.CharacterInfo.GetBaseStat((TGEnums.StatTypes)k);

                        PartyMembers[i].LblHeroInfoStat.text += (k == 1 ? string.Empty : "\n") + colorString + TGUtil.GetStatValueText((TGEnums.StatTypes)k,
                            hero.CharacterInfo.GetBaseStat((TGEnums.StatTypes)k) +
                            Mathf.RoundToInt(tempStat * GodEffect + tempStat * LeaderEffect + tempStat * FormationEffect + tempStat * PassiveEffect));
                    }
                }

                if (IsInfoMode)
                    BtnToggleInfo.GetComponentInChildren<UILabel>().text = Localization.Get("UICloseInfo");
                else
                    BtnToggleInfo.GetComponentInChildren<UILabel>().text = Localization.Get("UIChangeInfo");

                SetFormation(PartyMembers[i].FormationIcon, i);
            }

            if (PartyMemberSpawnID != 0L)
            {
                HeroActive(true, i);
            }
            else
                HeroActive(false, i);
        }

        // Formats up to two leader effect values as whole percentages; a Value of 0.15 fills its
        // placeholder with 15. With no leader or no matching leader skill entry, the label is
        // emptied.
        if (LeaderInfo != null)
        {
            TGLeaderSkill LeaderSkillInfo = TGLeaderskillsTable.Instance.GetLeaderSkill(LeaderInfo.Table.Skills.LeaderSkill);

            if (LeaderSkillInfo != null)
            {
                if (LeaderSkillInfo.Effects.Count > 1)
                    LblLeaderEffect.text = "[22FF22]" + Localization.Get(LeaderSkillInfo.NameSID) + "[-] : " + string.Format(Localization.Get(LeaderSkillInfo.Desc), (int)(LeaderSkillInfo.Effects[0].Value * 100), (int)(LeaderSkillInfo.Effects[1].Value * 100));
                else if (LeaderSkillInfo.Effects.Count > 0)
                    LblLeaderEffect.text = "[22FF22]" + Localization.Get(LeaderSkillInfo.NameSID) + "[-] : " + string.Format(Localization.Get(LeaderSkillInfo.Desc), (int)(LeaderSkillInfo.Effects[0].Value * 100));
                else
                    LblLeaderEffect.text = "[22FF22]" + Localization.Get(LeaderSkillInfo.NameSID) + "[-] : " + Localization.Get(LeaderSkillInfo.Desc);
            }
            else
            {
                LblLeaderEffect.text = string.Empty;
            }
        }
        else
        {
            LblLeaderEffect.text = string.Empty;
        }

        // Marks the selected party's button: party i counts as selected when CurrentParty equals i
        // in normal mode, or CurrentRaidParty in raid mode. Party 0 uses sprite suffix 1.
        for (int i = 0; i < TGGlobal.MaxParty; i++)
        {
            bool isCurrentParty = CurrentMode == MakeTemMode.Normal ? (TGMasterInfos.Instance.CurrentParty == i) : (TGMasterInfos.Instance.CurrentRaidParty == i);

            if (isCurrentParty == true)
            {
                BtnMultiFormation[i].normalSprite = "UI_bnt_Character_formation_on_" + (i + 1);
            }
            else
            {
                BtnMultiFormation[i].normalSprite = "UI_bnt_Character_formation_off_" + (i + 1);
            }
        }
    }

    /// <summary>
    /// Shows or hides the hero parts of a slot; Refresh calls it with true when the slot's spawn ID
    /// is nonzero.
    /// </summary>
    public void HeroActive(bool state, int index)
    {
        UnityEngine.GameObject go = PartyMembers[index].GrpHero;
        UnityEngine.GameObject formPos = TGUtil.GetChild(go.transform, "formation_pos");

        if (state)
        {
            TGUtil.GetChild(go.transform, "grp_HeroImage").SetActive(true);
            TGUtil.GetChild(go.transform, "RankPanel").SetActive(true);
            TGUtil.GetChild(go.transform, "spr_formation_pos").SetActive(true);
            TGUtil.GetChild(go.transform, "spr_formation").SetActive(true);
        }
        else
        {
            // The empty state also hides the formation mismatch mark and resets the background and
            // attribute sprites.
            TGUtil.GetChild(go.transform, "grp_HeroImage").SetActive(false);
            TGUtil.GetChild(go.transform, "RankPanel").SetActive(true);
            TGUtil.GetChild(go.transform, "spr_formation_not_match").SetActive(false);
            TGUtil.GetChild(go.transform, "spr_formation").SetActive(false);
            TGUtil.GetChild(go.transform, "spr_formation_pos").SetActive(false);
            PartyMembers[index].FormationBG.spriteName = "UI_Icon_collar_7";
            PartyMembers[index].SprAttr.spriteName = "UI_Icon_collar_7";
        }
    }

    /// <summary>
    /// Slides the old illustration out and the new one in. A copy keeps the old image at the
    /// current spot, while the real illustration gets the new image and is moved 1024 units right,
    /// since subtracting Vector3.left adds to x. The copy springs 1024 left; after a short wait,
    /// the real one springs 1024 left back to its start and the copy another 1024 left.
    /// </summary>
    IEnumerator ChangeHeroIllust(TGUICharIllust illust, TGCharprefabsTable.CharPrefab prefab, bool isnew = false)
    {
        // The existing spring is stopped so it does not fight the position changes below.
        var spr = illust.GetComponent<SpringPosition>();

        if (spr != null)
            spr.enabled = false;

        // The copy's image comes from illust.GetPrefab(), read before SetIllustImage gives the
        // real illustration the new prefab.
        UnityEngine.GameObject TmpObj = UnityEngine.Object.Instantiate(illust.gameObject);
        TmpObj.GetComponent<TGUICharIllust>().SetIllustImg(TGADV.Facial.Normal, illust.GetPrefab());
        TmpObj.transform.parent = illust.transform.parent;
        TmpObj.transform.localScale = illust.transform.localScale;
        TmpObj.transform.localPosition = illust.transform.localPosition;

        illust.ResetPosition();

        TGUtil.SetIllustImage(illust, prefab);

        // For a new hero the outgoing copy is hidden, so only the slide-in is seen.
        TmpObj.SetActive(!isnew);
        illust.transform.localPosition -= UnityEngine.Vector3.left * 1024;

        // Strength 0.08 makes this first move slow; the later springs with strength 15.0 move
        // fast.
        SpringPosition.Begin(TmpObj, TmpObj.transform.localPosition + UnityEngine.Vector3.left * 1024, 0.08f);

        // The value passed to TGUtil.GetWaitForSeconds is 0.2 for a replaced hero and 0.13 for a
        // new one.
        yield return TGUtil.GetWaitForSeconds(!isnew ? 0.2f : 0.13f);

        SpringPosition.Begin(illust.gameObject, illust.transform.localPosition + UnityEngine.Vector3.left * 1024, 15.0f).onFinished = delegate() {};
        SpringPosition.Begin(TmpObj, TmpObj.transform.localPosition + UnityEngine.Vector3.left * 1024, 15.0f);

        // The copy is destroyed 1 second after this point.
        UnityEngine.Object.Destroy(TmpObj, 1.0f);
    }

    /// <summary>
    /// Switches the edited party when a party button is tapped, but only after PartyCheckOnPopup
    /// passes for the current mode. The index is written to CurrentParty or CurrentRaidParty by
    /// mode, and PartyNum follows it, so Refresh reads the same party.
    /// </summary>
    void SetCurrentParty(int index)
    {
        if (TGUtil.PartyCheckOnPopup(CurrentMode == MakeTemMode.Normal ? false : true))
        {
            if (CurrentMode == MakeTemMode.Normal)
            {
                TGMasterInfos.Instance.CurrentParty = index;
            }
            else
            {
                TGMasterInfos.Instance.CurrentRaidParty = index;
            }

            PartyNum = index;

            // The redraw happens after the new party's illustrations load.
            StartCoroutine(RefreshIllust(PartyNum));

            // A second check, given the new index and false, decides whether TGGlobal.SaveParty
            // runs.
            if (TGUtil.PartyCheckOnPopup(CurrentMode == MakeTemMode.Normal ? false : true, index, false))
            {
                TGGlobal.SaveParty();
            }
        }
    }

    /// <summary>
    /// Returns the live window, or null before Awake has run or after the object has been
    /// collected.
    /// </summary>
    public static TGWndMakeTeam Instance
    {
        get
        {
            return s_Instance.Target as TGWndMakeTeam;
        }
    }
}
