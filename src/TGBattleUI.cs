/*
 * Builds and runs the battle screen's UI. Awake finds child widgets by name under
 * UIWnd_Battle/root, hooks up the button callbacks, and shows or hides the chat controls depending
 * on whether the battle is a raid. Battle speed is a three-state setting (0, 1, 2) kept in
 * TGSettings: OnToggleFastBattle cycles it within what the master level allows and saves it, and
 * ResetBattleSpeed applies the matching time scale under the "BattleSetting" key. The play-mode
 * buttons write the IsSettingPlay/IsSettingAuto pair. Update repaints those buttons every frame
 * and refills the boost icon row, active events first and boost items after, which is the same
 * order the click tooltip uses to look up its text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class TGBattleUI : MonoBehaviour
{
    public GameObject BattleUIRoot;

    public GameObject UIWndBattleRoot;

    // Using - Old
    [System.NonSerialized, HideInInspector]
    public UIButton PlayButton;
    [System.NonSerialized, HideInInspector]
    public UILabel LabelEnemyName;
    [System.NonSerialized, HideInInspector]
    public UIButton BtnSetting;
    [System.NonSerialized, HideInInspector]
    public UIButton AttachButton;
    [System.NonSerialized, HideInInspector]
    public UIButton HelpButton;
    [System.NonSerialized, HideInInspector]
    public UIButton BtnPlay1;
    [System.NonSerialized, HideInInspector]
    public UIButton BtnPlay2;
    [System.NonSerialized, HideInInspector]
    public UIButton BtnPlay3;

    public TGGetUltiPoint UltiEffectRoot;

    protected GameObject BoostTooltip;
    protected List<UISprite> BoostList = new List<UISprite>();

    /// <summary>
    /// Events that received an icon in the last Update, in slot order. ShowBoostProcedure compares
    /// a slot index against this count to tell event slots from boost-item slots, so it matches
    /// what Update last drew.
    /// </summary>
    List<TGMasterInfos.CurrentEvent> CurEvents = new List<TGMasterInfos.CurrentEvent>();

    // Using
    static WeakReference s_Instance = new WeakReference(null);


    public virtual void Awake()
    {
        // A WeakReference does not keep its target alive, so the static Instance does not by
        // itself hold this component in memory.
        s_Instance.Target = this;

        // Every later button lookup is relative to this root, so it has to be resolved first.
        UIWndBattleRoot = TGUtil.GetChild(TGUtil.GetChild(transform, "UIWnd_Battle").transform, "root");

        // Setting
        BtnSetting = TGUtil.GetChild(UIWndBattleRoot.transform, "btn_Setting").GetComponent<UIButton>();
        BtnSetting.onClick.Add(new EventDelegate(this, "OnSetting"));

        BtnPlay1 = TGUtil.GetChild(UIWndBattleRoot.transform, "btn_Play1").GetComponent<UIButton>();
        BtnPlay1.onClick.Add(new EventDelegate(this, "OnPlay1"));

        BtnPlay2 = TGUtil.GetChild(UIWndBattleRoot.transform, "btn_Play2").GetComponent<UIButton>();
        BtnPlay2.onClick.Add(new EventDelegate(this, "OnPlay2"));

        BtnPlay3 = TGUtil.GetChild(UIWndBattleRoot.transform, "btn_Play3").GetComponent<UIButton>();
        BtnPlay3.onClick.Add(new EventDelegate(this, "OnPlay3"));

        //btn_Speed 버튼을 바꾸려니 원활하지 못해서 Attach버튼 하나를 숨기고 그 버튼을 이 용도로 사용하도록 함
        AttachButton = TGUtil.GetChild(UIWndBattleRoot.transform, "btn_Attach").GetComponent<UIButton>();
        AttachButton.onClick.Add(new EventDelegate(this, "OnToggleFastBattle"));

        // 레이드가 아닐 때 채팅 버튼 없애기
        if (TGBattle.Instance.BattleMode != TGBattle.BattleModeEnum.BM_RAID)
        {
            // Outside raids the chat button starts hidden. It is shown, and only then given its
            // OnChat handler, when the default scenario quest exists and
            // CheckIsBiggerThan(TGGlobal.IsChatActive) returns true.
            TGUtil.GetChild(UIWndBattleRoot.transform, "btn_chatting").gameObject.SetActive(false);
            TGUtil.GetChild(AttachButton.transform, "EF_SkillButton").gameObject.SetActive(false);
            TGQuest QuestTuto = TGEventManager.Instance.GetQuest(TGEventManager.DefaultSenarioQuestIndex);

            if (QuestTuto != null && QuestTuto.CheckIsBiggerThan(TGGlobal.IsChatActive))
            {
                TGUtil.GetChild(UIWndBattleRoot.transform, "btn_chatting").gameObject.SetActive(true);
                UIButton BtnChatting = TGUtil.GetChild(UIWndBattleRoot.transform, "btn_chatting").GetComponent<UIButton>();
                BtnChatting.onClick.Add(new EventDelegate(this, "OnChat"));
            }

            TGUtil.GetChild(transform, "Chat_backParent").SetActive(false);
            TGUtil.GetChild(transform, "ChatIcon_back").SetActive(false);
        }
        else
        {
            TGUtil.GetChild(transform, "Chat_backParent").SetActive(true);
            TGUtil.GetChild(transform, "ChatIcon_back").SetActive(true);
        }

        // help popup이 중복되던 이슈 수정(에디터 Awake시점에 Setting으로 생성되서 있었음)
        HelpButton = TGUtil.GetChild(UIWndBattleRoot.transform, "btn_Help").GetComponent<UIButton>();
        // NGUI's Set replaces the handlers already on the list, unlike the Add calls above. The
        // lambda passes false, so each click flips the popup.
        EventDelegate.Set(HelpButton.onClick, () =>
        {
            OnToggleHelp(false);
        });
        // HelpPopup must be assigned before the OnToggleHelp(true) call at the end of Awake, which
        // reads it.
        HelpPopup = TGUtil.GetChild(UIWndBattleRoot.transform, "HelpWnd").GetComponent<TGContEffectsUIMgr>();

        // 속도
        ResetBattleSpeed();

        // HPBar
        gameObject.AddComponent<TGBattleHeroUIManager>();

        // BoostItem
        for (int i = 0; i < TGGlobal.BoostItemCount; ++i)
        {
            // Slots are named Icon0 to IconN-1. Each one gets its own OnShowBoost delegate with
            // its index bound as the parameter, so clicking slot 2 calls OnShowBoost(2). All slots
            // start hidden until Update fills them.
            BoostList.Add(TGUtil.GetChild(transform, "Icon" + i.ToString()).GetComponent<UISprite>());

            EventDelegate OnBoostIcon = new EventDelegate(this, "OnShowBoost");
            OnBoostIcon.parameters[0] = new EventDelegate.Parameter(i);
            BoostList[i].GetComponent<UIEventTrigger>().onClick.Add(OnBoostIcon);
            BoostList[i].gameObject.SetActive(false);
        }

        BoostTooltip = TGUtil.GetChild(transform, "BoostInfo");
        BoostTooltip.SetActive(false);

        // effect
        UltiEffectRoot = TGUtil.GetChild(UIWndBattleRoot.transform, "UltiPointEffectRoot").GetComponent<TGGetUltiPoint>();
        
        // help popup이 중복되던 이슈 수정
        OnToggleHelp(true);
    }

    /// <summary>
    /// Whether the help popup is open. OnToggleHelp sets it, and the popup's active state and the
    /// button's On marker follow it.
    /// </summary>
    bool isHelp;
    public TGContEffectsUIMgr HelpPopup;

    void Start()
    {
        // Called only here, so the speed button's enabled look reflects the master level when the
        // battle starts.
        AttachButtonRefresh();
       
        ChatCntSet(TGUIWndChat.noticeCnt);
    }

    void OnDestroy()
    {
        // Removes both named time scales so neither stays in effect after this UI is destroyed.
        TGTimeManager.RemoveTimeScale("BattleSetting");
        TGTimeManager.RemoveTimeScale("SkillCutInProcedure");
    }

    void OnSetting()
    {
        TGBattleUISetting.Instance.ToggleSetting();
    }

    public void OnAuto()
    {
        TGSettings.Instance.IsSettingAuto = !TGSettings.Instance.IsSettingAuto;
        TGSettings.Instance.SavePrefs();
    }

    public void OnToggleFastBattle()
    {
        // At or above AccountLevel2 (or when isSKIP is set) the setting cycles 0→1→2→0. From
        // AccountLevel up to AccountLevel2 it cycles 0→1→0, and a stored 2 goes to 0. Below
        // AccountLevel nothing changes, but the setting is still saved and reapplied.
        if (TGMasterInfos.Instance.MasterLevel >= TGBattleconstsTable.Instance.MainConsts.BattleSpeed.AccountLevel2 || TGQuestProcedure.isSKIP)
        {
            if(0 == TGSettings.Instance.IsFastBattle)
            {
                TGSettings.Instance.IsFastBattle = 1;
            }
            else if(1 == TGSettings.Instance.IsFastBattle)
            {
                TGSettings.Instance.IsFastBattle = 2;
            }
            else
            {
                TGSettings.Instance.IsFastBattle = 0;
            }
        }
        else if (TGMasterInfos.Instance.MasterLevel >= TGBattleconstsTable.Instance.MainConsts.BattleSpeed.AccountLevel  || TGQuestProcedure.isSKIP)
        {
            if(2 == TGSettings.Instance.IsFastBattle)
            {
                TGSettings.Instance.IsFastBattle = 0;
            }
            else if(0 == TGSettings.Instance.IsFastBattle)
            {
                TGSettings.Instance.IsFastBattle = 1;
            }
            else
            {
                TGSettings.Instance.IsFastBattle = 0;
            }
        }

        TGSettings.Instance.SavePrefs();
        ResetBattleSpeed();
    }


    // 일반 -> 빠름 -> 빠름B-> 일반
    public void ResetBattleSpeed()
    {
        // 레이드는 설정값 무시
        if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
        {
            // In raids the speed is always Normal whatever the setting, and the button icon is
            // left as it is.
            TGTimeManager.AddTimeScale("BattleSetting", TGBattleconstsTable.Instance.MainConsts.BattleSpeed.Normal);
            return;
        }

        if (TGSettings.Instance.IsFastBattle == 1)
        {
            // Every branch uses the "BattleSetting" key, so RestoreBattleSpeed and OnDestroy can
            // remove it by name. Icons 05, 06 and 07 stand for settings 0, 1 and 2.
            TGTimeManager.AddTimeScale("BattleSetting", TGBattleconstsTable.Instance.MainConsts.BattleSpeed.Fast);
            TGUtil.GetChild(AttachButton.transform, "BG").GetComponent<UISprite>().spriteName = "UI_Battle_CircleIcon_06";
        }
        else if(TGSettings.Instance.IsFastBattle == 2)
        {
            TGTimeManager.AddTimeScale("BattleSetting", TGBattleconstsTable.Instance.MainConsts.BattleSpeed.Fast2);
            TGUtil.GetChild(AttachButton.transform, "BG").GetComponent<UISprite>().spriteName = "UI_Battle_CircleIcon_07";
        }
        else
        {
            TGTimeManager.AddTimeScale("BattleSetting", TGBattleconstsTable.Instance.MainConsts.BattleSpeed.Normal);
            TGUtil.GetChild(AttachButton.transform, "BG").GetComponent<UISprite>().spriteName = "UI_Battle_CircleIcon_05";
        }
    }

    public void RestoreBattleSpeed()
    {
        TGTimeManager.RemoveTimeScale("BattleSetting");
    }

    public void OnToggleHelp(bool Init = false)
    {
        // Init true forces the popup closed. Otherwise the state flips: a closed popup opens on
        // the first click and closes on the second.
        isHelp = Init == false ? !isHelp : false;

        HelpPopup.gameObject.SetActive(isHelp);

        // The On marker copies the popup's active state so the button shows whether help is open.
        TGUtil.GetChild(HelpButton.transform, "On").SetActive(HelpPopup.gameObject.activeSelf);
    }


    public void OnPlay1()
    {
        TGSettings.Instance.IsSettingPlay = false;
        TGSettings.Instance.IsSettingAuto = false;

        if (TGSettings.Instance.IsSettingPlay == false)
        {
            // Play1 is manual turn order (Play false, Auto false), so the characters are reordered
            // to TGBattle's BattleCharacterOrder by a coroutine run on this component.
            StartCoroutine(TGBattleTurnOrder.Instance.SetCharacterOrder(TGBattle.Instance.BattleCharacterOrder));
        }

        TGSettings.Instance.SavePrefs();
    }

    public void OnPlay2()
    {
        TGSettings.Instance.IsSettingPlay = true;
        TGSettings.Instance.IsSettingAuto = false;

        // Play2 (Play true, Auto false) and Play3 (both true) clear the skill panel's buttons when
        // selected.
        TGSkillButtonPanel.Instance.ClearButtons();

        TGSettings.Instance.SavePrefs();
}

    public void OnPlay3()
    {
        TGSettings.Instance.IsSettingPlay = true;
        TGSettings.Instance.IsSettingAuto = true;

        TGSkillButtonPanel.Instance.ClearButtons();

        TGSettings.Instance.SavePrefs();
    }

    /// <summary>
    /// Cycles the pair (Play, Auto) as (false,false)→(true,false)→(true,true)→(false,false). The
    /// unlisted (false,true) falls into the last branch and resets to (false,false).
    /// </summary>
    public void OnPlay()
    {
        // 멀티 플레이 방식 전환
        if (TGSettings.Instance.IsSettingPlay == false && TGSettings.Instance.IsSettingAuto == false)
        {
            TGSettings.Instance.IsSettingPlay = true;
        }
        else if (TGSettings.Instance.IsSettingPlay == true && TGSettings.Instance.IsSettingAuto == false)
        {
            TGSettings.Instance.IsSettingAuto = true;
        }
        else
        {
            TGSettings.Instance.IsSettingPlay = false;
            TGSettings.Instance.IsSettingAuto = false;
        }

        // 일반 턴오더 방식이면 특별 대상 지정하던 것 없앰
        if (TGSettings.Instance.IsSettingPlay == false && TGBattle.Instance.GetReservedTarget(0) != null)
        {
            TGBattle.Instance.RemoveReservedTarget(0);
        }

        TGSettings.Instance.SavePrefs();
    }


    /// <summary>
    /// Slot indices follow the order Update uses. For example, with 2 iconed events, slot 1 reads
    /// CurEvents[1] and slot 3 reads BoostItems[1]. RemainDay stays zero once the end time has
    /// passed.
    /// </summary>
    IEnumerator ShowBoostProcedure(int InIndex)
    {
        String desc = String.Empty;
        TimeSpan RemainDay = TimeSpan.Zero;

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
            // ResizeFreely lets the label grow to fit the text, and the tooltip background then
            // copies the label's width.
            label.overflowMethod = UILabel.Overflow.ResizeFreely;
            label.text = Localization.Get(desc) + " (" + TGGlobal.GetRemainTime(RemainDay) + ")";
        }
		BoostTooltip.GetComponent<UISprite>().width = label.width;

        yield return new WaitForSeconds(2.0f);

        BoostTooltip.SetActive(false);
    }

    void OnShowBoost(int InIndex)
    {
        // Coroutines started by string name can be stopped by that name. A new click therefore
        // cancels the earlier tooltip's timer before the two-second timer starts again.
        StopCoroutine("ShowBoostProcedure");
        StartCoroutine("ShowBoostProcedure", InIndex);
    }

    void AttachButtonRefresh()
    {
        // Below AccountLevel the speed button is disabled, its On marker is hidden and it gets the
        // 08 background. Otherwise it is enabled with the 03 background.
        if (TGMasterInfos.Instance.MasterLevel < TGBattleconstsTable.Instance.MainConsts.BattleSpeed.AccountLevel)
        {
            TGUtil.GetChild(AttachButton.transform, "On").SetActive(false);
            AttachButton.isEnabled = false;
            TGUtil.GetChild(AttachButton.transform, "BackBG").GetComponent<UISprite>().spriteName = "UI_Battle_CircleIcon_08";
        }
        else
        {
            TGUtil.GetChild(AttachButton.transform, "On").SetActive(true);
            AttachButton.isEnabled = true;
            TGUtil.GetChild(AttachButton.transform, "BackBG").GetComponent<UISprite>().spriteName = "UI_Battle_CircleIcon_03";
        }
    }

    void Update()
    {   

        // Clamps the setting to the master level unless isSKIP is set. Below AccountLevel any 1 or
        // 2 becomes 0, and from AccountLevel up to AccountLevel2 a 2 becomes 1. For example, level
        // between the two thresholds with setting 2 gives setting 1.
        if(false == TGQuestProcedure.isSKIP)
        {
            if (TGMasterInfos.Instance.MasterLevel < TGBattleconstsTable.Instance.MainConsts.BattleSpeed.AccountLevel)
            {
                // 켜져 있으면(빠른전투/아주빠른전투) 저장값은 그대로 두고 바뀐 값 기준으로 버튼의 상태를 변경한다.
                if (TGSettings.Instance.IsFastBattle >= 1)
                {
                    TGSettings.Instance.IsFastBattle = 0;
                }
            }
            else if (TGMasterInfos.Instance.MasterLevel < TGBattleconstsTable.Instance.MainConsts.BattleSpeed.AccountLevel2)
            {
                if (TGSettings.Instance.IsFastBattle >= 2)
                    TGSettings.Instance.IsFastBattle = 1;
            }
        }
       

        // The selected play-mode button is drawn white and the other two at alpha 0.01, so they
        // are nearly invisible but still present.
        if (TGSettings.Instance.IsSettingPlay == true)
        {
            if (TGSettings.Instance.IsSettingAuto == true)
            {
                BtnPlay1.GetComponent<UISprite>().color = new Color(1, 1, 1, 0.01f);
                BtnPlay2.GetComponent<UISprite>().color = new Color(1, 1, 1, 0.01f);
                BtnPlay3.GetComponent<UISprite>().color = Color.white;
            }
            else
            {
                BtnPlay1.GetComponent<UISprite>().color = new Color(1, 1, 1, 0.01f);
                BtnPlay2.GetComponent<UISprite>().color = Color.white;
                BtnPlay3.GetComponent<UISprite>().color = new Color(1, 1, 1, 0.01f);
            }
        }
        else
        {
            BtnPlay1.GetComponent<UISprite>().color = Color.white;
            BtnPlay2.GetComponent<UISprite>().color = new Color(1, 1, 1, 0.01f);
            BtnPlay3.GetComponent<UISprite>().color = new Color(1, 1, 1, 0.01f);
        }

        TGDungeonsTable.Dungeon RefDungeon = TGDungeonsTable.Instance.GetDungeon(TGMasterLocationInfo.Instance.DungeonID);

        int SlotCount = 0;

        List<TGMasterInfos.CurrentEvent> CurEvent = TGMasterInfos.Instance.GetActiveEvents();

        CurEvents.Clear();
        // Events whose icon is an empty string are skipped and take no slot. Each remaining event
        // fills the next slot and is appended to CurEvents, keeping slot numbers and tooltip
        // lookups in step.
        for (int i = 0; i < CurEvent.Count; ++i)
        {
            if (TGUtil.GetEventIcon(CurEvent[i].Type) == string.Empty)
            {
                continue;
            }

            if (!BoostList[SlotCount].gameObject.activeSelf)
            {
                BoostList[SlotCount].gameObject.SetActive(true);
            }
            BoostList[SlotCount].spriteName = TGUtil.GetEventIcon(CurEvent[i].Type);
            ++SlotCount;
            CurEvents.Add(CurEvent[i]);
        }

        // Slots left after the events take boost items in order, and the rest are hidden. For
        // example, with 4 slots, 1 event and 2 boost items: slot 0 shows the event, slots 1-2 show
        // the items, and slot 3 is hidden.
        for (int i = SlotCount; i < BoostList.Count; ++i)
        {
            if (i - SlotCount < TGBoostItem.Instance.BoostItems.Count)
            {
                if (!BoostList[i].gameObject.activeSelf)
                {
                    BoostList[i].gameObject.SetActive(true);
                }
                BoostList[i].spriteName = TGBoostitemsTable.Instance.GetBoostItem(TGBoostItem.Instance.BoostItems[i - SlotCount].Index).Icon;
            }
            else if (BoostList[i].gameObject.activeSelf)
            {
                BoostList[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// When Count is true the notice badge is shown and its label set from TGUtil.NoticeTextEX.
    /// Passing true to GetComponentInChildren lets it find the label even while inactive.
    /// </summary>
    public void ChatCntSet(Boolean Count)
    {
        GameObject NoticeObj = TGUtil.GetChild(TGUtil.GetChild(UIWndBattleRoot.transform, "btn_chatting").transform, "notice");

        if (Count == true)
        {
            NoticeObj.SetActive(true);
            NoticeObj.GetComponentInChildren<UILabel>(true).text = TGUtil.NoticeTextEX(Count);
        }
        else
        {
            NoticeObj.SetActive(false);
        }
    }

    void OnChat()
    {
        TGWndOpenHelper.Instance.ShowChat();

    }
    /// <summary>
    /// Returns null before any Awake has run, or once the last assigned instance has been
    /// collected.
    /// </summary>
    public static TGBattleUI Instance
    {
        get
        {
            return s_Instance.Target as TGBattleUI;
        }
    }
}
