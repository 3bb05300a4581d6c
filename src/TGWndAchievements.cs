/*
 * Drives a four-tab mission window (daily, weekly, achievement, event) built on NGUI. Awake
 * connects each TGListView to per-tab count and row callbacks. Refresh rebuilds sorted slot lists
 * from TGAchievement's runtime missions, shows the panel for CurrentType and redraws only that
 * tab's list view. Each row is a nested AchievementPrefab that binds one TGAchievementsTable row,
 * draws its progress through ProgressSet and claims its reward through a confirmation dialog and
 * an HTTP packet. A receive-all path sends one batch packet for every cleared, unclaimed mission
 * of the current tab; on success it marks them complete, animates the visible rows and refreshes
 * after a delay. The window and its rows share state through the static Instance, the public slot
 * lists and TGAchievement's per-type counters, which drive the tab badges and the receive-all
 * button.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System.Collections.Generic;

public class TGWndAchievements : TGWndBase
{
    /// <summary>
    /// Set in Awake and read through Instance. It is held in a WeakReference so this static field
    /// alone does not keep the window object reachable. AchievementPrefab reaches the window's slot
    /// lists and list views through it, so Awake must have run before any row claims a reward.
    /// </summary>
    private static System.WeakReference s_Instance = new System.WeakReference(null);

 //-------------------------------------------------------------
    private void Awake()
    {
        // Caches child objects and labels by name, installs the list view callbacks and tab
        // buttons, and hides the root. Every later method here uses these cached references.
        s_Instance.Target = this;

        Root = TGUtil.GetChild(transform, "root");
        WndDaily = TGUtil.GetChild(transform, "WndDaily");

        WndWeekly = TGUtil.GetChild(transform, "WndWeekly");

        WndAchievement = TGUtil.GetChild(transform, "WndAchievement");
        WndEvent = TGUtil.GetChild(transform, "WndEvent");

        AchievementNotice = TGUtil.GetChild(transform, "lbl_noti").GetComponent<UILabel>();
        // The notice starts with the daily text, which matches Daily, the initial value of
        // CurrentType.
        AchievementNotice.text = Localization.Get("UIAchievementsNoti");
        DefaultPrefab = TGUtil.GetChild(transform, "DefaultSlot");

        // The DefaultSlot child gets an AchievementPrefab at runtime. The OnUpdateItem callbacks
        // read that component from each row object they are handed.
        DefaultPrefab.AddComponent<AchievementPrefab>();

        // Each list view asks the window for its row count and asks it to fill a row at a given
        // index. Both callbacks of a pair read the same SlotList, so a count and its rows always
        // describe the same data.
        m_ListViewDaily.OnUpdateItem = OnUpdateItemDaily;
        m_ListViewDaily.OnGetItemCount = OnGetItemCountDaily;
        m_ListViewWeekly.OnUpdateItem = OnUpdateItemWeekly;
        m_ListViewWeekly.OnGetItemCount = OnGetItemCountWeekly;
        m_ListViewAchievement.OnUpdateItem = OnUpdateItemAchievement;
        m_ListViewAchievement.OnGetItemCount = OnGetItemCountAchievement;
        m_ListViewEvent.OnUpdateItem = OnUpdateItemEvent;
        m_ListViewEvent.OnGetItemCount = OnGetItemCountEvent;

        // Tab objects are named Tab_01 to Tab_04, and tab i stands for Missiontypes value i
        // because OnTab casts the index straight to the enum. When event missions are hidden, the
        // event tab object is switched off and its highlight sprite is not added, so TabButtons
        // holds one entry fewer. Refresh touches TabButtons[3] only when ShowEventMission is true.
        for (int i = 0; i < MissionTapCount; i++)
        {
            if (!TGAchievement.Instance.ShowEventMission && i == (int)TGEnums.Missiontypes.Event)
            {
                TGUtil.GetChild(transform, "Tab_0" + (i + 1)).SetActive(false);
                continue;
            }

            TabButtons.Add(TGUtil.GetChild(TGUtil.GetChild(transform, "Tab_0" + (i + 1)).transform, "ItemBox_Tab").GetComponent<UISprite>());
        }

        // A second pass binds each remaining tab's Btn_Tab_01 button to OnTab through an NGUI
        // EventDelegate resolved by method name, with the tab index as its single argument. For
        // example, the second tab calls OnTab(1).
        for (int i = 0; i < MissionTapCount; i++)
        {
            if (!TGAchievement.Instance.ShowEventMission && i == (int)TGEnums.Missiontypes.Event)
            {
                continue;
            }
            EventDelegate BtnClick = new EventDelegate(this, "OnTab");
            BtnClick.parameters[0] = new EventDelegate.Parameter(i);
            TGUtil.GetChild(TGUtil.GetChild(transform, "Tab_0" + (i + 1)).transform, "Btn_Tab_01").GetComponent<UIButton>().onClick.Add(BtnClick);
        }

        // The window starts hidden; Show or Restore turns Root on.
        Root.SetActive(false);
    }

    /// <summary>
    /// Rebuilds all four slot lists from TGAchievement's runtime dictionaries. It fills temporary
    /// lists first and copies them into the SlotList fields only at the end. Daily and weekly
    /// missions are all listed, achievement and event missions are filtered, and with isSort every
    /// list is put in display order.
    /// </summary>
    private void Initialize(bool isSort = false)
    {
        SlotListDaily.Clear();
        SlotListWeekly.Clear();
        SlotListAchievement.Clear();
        SlotListEvent.Clear();

        List<TGAchievement.DailyMission> DMissions = new List<TGAchievement.DailyMission>();
        List<TGAchievement.WeeklyMission> WMissions = new List<TGAchievement.WeeklyMission>();
        List<TGAchievement.Achievement> Missions = new List<TGAchievement.Achievement>();
        List<TGAchievement.Achievement> EventMissions = new List<TGAchievement.Achievement>();

        // Daily and weekly lists take every mission, including those whose reward was already
        // taken; the sort pushes those to the end.
        DMissions.AddRange(TGAchievement.Instance.DailyMissions.Values);
        WMissions.AddRange(TGAchievement.Instance.WeeklyMissions.Values);
        //업적
        foreach (TGAchievement.Achievement Data in TGAchievement.Instance.Achievements.Values)
        {
            // An achievement is listed only when it has no parent (ParentMission is -1) or its
            // parent is complete, and it is not complete itself. In a chain A, B, C where A is
            // complete and B is not, only B appears; C stays hidden until B is complete.
            int ParentMission = TGAchievementsTable.Instance.Achievements[Data.MissionID].ParentMission;
            if (ParentMission == -1 || TGAchievement.Instance.IsComplete(ParentMission))
            {
                if (!TGAchievement.Instance.IsComplete(Data.MissionID))
                {
                    Missions.Add(Data);
                }
            }
        }
 
        // Event missions pass through the same parent-and-completion filter, and only while
        // ShowEventMission is true; otherwise the event list stays empty.
        if (TGAchievement.Instance.ShowEventMission)
        {
            foreach (TGAchievement.Achievement Data in TGAchievement.Instance.EventMissions.Values)
            {
                int ParentMission = TGAchievementsTable.Instance.Achievements[Data.MissionID].ParentMission;
                if (ParentMission == -1 || TGAchievement.Instance.IsComplete(ParentMission))
                {
                    if (!TGAchievement.Instance.IsComplete(Data.MissionID))
                    {
                        EventMissions.Add(Data);
                    }
                }
            }
        }

        if (isSort)
        {
            // Ordering rules are checked in turn. Missions whose reward is not yet taken (Complete
            // false) come first. Among those, missions whose clear condition is met (isClearCheck)
            // come first. Then higher GetProgress comes first, since s2 is compared to s1, then
            // higher table Priority, then higher Index. For example, two unclaimed, uncleared
            // missions at progress 0.8 and 0.3 are ordered 0.8 then 0.3.
            DMissions.Sort((s1, s2)=>
            {
                if (!s1.Complete && s2.Complete) { return -1; }
                if (s1.Complete && !s2.Complete) { return 1; }
                if (TGAchievement.isClearCheck(TGAchievementsTable.Instance.Achievements[s1.MissionID]) && !TGAchievement.isClearCheck(TGAchievementsTable.Instance.Achievements[s2.MissionID])) { return -1; }
                if (!TGAchievement.isClearCheck(TGAchievementsTable.Instance.Achievements[s1.MissionID]) && TGAchievement.isClearCheck(TGAchievementsTable.Instance.Achievements[s2.MissionID])) { return 1; }
                if (GetProgress(TGAchievementsTable.Instance.Achievements[s2.MissionID]) != GetProgress(TGAchievementsTable.Instance.Achievements[s1.MissionID])) { return GetProgress(TGAchievementsTable.Instance.Achievements[s2.MissionID]).CompareTo(GetProgress(TGAchievementsTable.Instance.Achievements[s1.MissionID])); }
                if (TGAchievementsTable.Instance.Achievements[s2.MissionID].Priority != TGAchievementsTable.Instance.Achievements[s1.MissionID].Priority) { return TGAchievementsTable.Instance.Achievements[s2.MissionID].Priority.CompareTo(TGAchievementsTable.Instance.Achievements[s1.MissionID].Priority); }
                return TGAchievementsTable.Instance.Achievements[s2.MissionID].Index.CompareTo(TGAchievementsTable.Instance.Achievements[s1.MissionID].Index);
            });
            // Weekly missions use the same leading Complete rule and the same descending progress,
            // Priority and Index tie-breaks.
            WMissions.Sort((s1, s2) =>
            {
                if (!s1.Complete && s2.Complete) { return -1; }
                if (s1.Complete && !s2.Complete) { return 1; }
                if (TGAchievement.isClearCheck(TGAchievementsTable.Instance.Achievements[s1.MissionID]) && !TGAchievement.isClearCheck(TGAchievementsTable.Instance.Achievements[s2.MissionID])) { return -1; }
                if (GetProgress(TGAchievementsTable.Instance.Achievements[s2.MissionID]) != GetProgress(TGAchievementsTable.Instance.Achievements[s1.MissionID])) { return GetProgress(TGAchievementsTable.Instance.Achievements[s2.MissionID]).CompareTo(GetProgress(TGAchievementsTable.Instance.Achievements[s1.MissionID])); }
                if (TGAchievementsTable.Instance.Achievements[s2.MissionID].Priority != TGAchievementsTable.Instance.Achievements[s1.MissionID].Priority) { return TGAchievementsTable.Instance.Achievements[s2.MissionID].Priority.CompareTo(TGAchievementsTable.Instance.Achievements[s1.MissionID].Priority); }
                return TGAchievementsTable.Instance.Achievements[s2.MissionID].Index.CompareTo(TGAchievementsTable.Instance.Achievements[s1.MissionID].Index);
            });
            // Achievement and event lists use the same five-step ordering as daily missions.
            Missions.Sort((s1, s2) =>
                {
                    if (!s1.Complete && s2.Complete) { return -1; }
                    if (s1.Complete && !s2.Complete) { return 1; }
                    if (TGAchievement.isClearCheck(TGAchievementsTable.Instance.Achievements[s1.MissionID]) && !TGAchievement.isClearCheck(TGAchievementsTable.Instance.Achievements[s2.MissionID])) { return -1; }
                    if (!TGAchievement.isClearCheck(TGAchievementsTable.Instance.Achievements[s1.MissionID]) && TGAchievement.isClearCheck(TGAchievementsTable.Instance.Achievements[s2.MissionID])) { return 1; }
                    if (GetProgress(TGAchievementsTable.Instance.Achievements[s2.MissionID]) != GetProgress(TGAchievementsTable.Instance.Achievements[s1.MissionID])) { return GetProgress(TGAchievementsTable.Instance.Achievements[s2.MissionID]).CompareTo(GetProgress(TGAchievementsTable.Instance.Achievements[s1.MissionID])); }
                    if (TGAchievementsTable.Instance.Achievements[s2.MissionID].Priority != TGAchievementsTable.Instance.Achievements[s1.MissionID].Priority) { return TGAchievementsTable.Instance.Achievements[s2.MissionID].Priority.CompareTo(TGAchievementsTable.Instance.Achievements[s1.MissionID].Priority); }
                    return TGAchievementsTable.Instance.Achievements[s2.MissionID].Index.CompareTo(TGAchievementsTable.Instance.Achievements[s1.MissionID].Index);
                });
            EventMissions.Sort((s1, s2) =>
                {
                    if (!s1.Complete && s2.Complete) { return -1; }
                    if (s1.Complete && !s2.Complete) { return 1; }
                    if (TGAchievement.isClearCheck(TGAchievementsTable.Instance.Achievements[s1.MissionID]) && !TGAchievement.isClearCheck(TGAchievementsTable.Instance.Achievements[s2.MissionID])) { return -1; }
                    if (!TGAchievement.isClearCheck(TGAchievementsTable.Instance.Achievements[s1.MissionID]) && TGAchievement.isClearCheck(TGAchievementsTable.Instance.Achievements[s2.MissionID])) { return 1; }
                    if (GetProgress(TGAchievementsTable.Instance.Achievements[s2.MissionID]) != GetProgress(TGAchievementsTable.Instance.Achievements[s1.MissionID])) { return GetProgress(TGAchievementsTable.Instance.Achievements[s2.MissionID]).CompareTo(GetProgress(TGAchievementsTable.Instance.Achievements[s1.MissionID])); }     //progress 체크보다 클리어 체크를 우선 해주기 때문에 0이 있을수 있는거기 떄문에
                    if (TGAchievementsTable.Instance.Achievements[s2.MissionID].Priority != TGAchievementsTable.Instance.Achievements[s1.MissionID].Priority) { return TGAchievementsTable.Instance.Achievements[s2.MissionID].Priority.CompareTo(TGAchievementsTable.Instance.Achievements[s1.MissionID].Priority); }
                    return TGAchievementsTable.Instance.Achievements[s2.MissionID].Index.CompareTo(TGAchievementsTable.Instance.Achievements[s1.MissionID].Index);
                });

        }

        // Lists are copied in only after filtering and sorting, so the public slot lists hold the
        // final display order.
        SlotListDaily.AddRange(DMissions);
        SlotListWeekly.AddRange(WMissions);
        SlotListAchievement.AddRange(Missions);
        SlotListEvent.AddRange(EventMissions);
    }

    //-------------------------------------------------------------
    public void OnUpdateItemDaily(int index, GameObject go)
    {
        // Row filler for the daily list view. The list view passes the row index and the row's
        // GameObject; the index selects a runtime mission in SlotListDaily, its MissionID selects
        // the static table row, and the row's AchievementPrefab draws it. The index must be below
        // the count OnGetItemCountDaily reports.
        AchievementPrefab Prefab = go.GetComponent<AchievementPrefab>();
        TGAchievementsTable.Achievement Data = TGAchievementsTable.Instance.Achievements[SlotListDaily[index].MissionID];

        Prefab.SetPrefab(Data);
    }

    public void OnUpdateItemWeekly(int index, GameObject go)
    {
		// Same lookup for weekly rows, reading SlotListWeekly.
		AchievementPrefab Prefab = go.GetComponent<AchievementPrefab>();
        TGAchievementsTable.Achievement Data = TGAchievementsTable.Instance.Achievements[SlotListWeekly[index].MissionID];

        Prefab.SetPrefab(Data);
    }

    public void OnUpdateItemAchievement(int index, GameObject go)
    {
		// Same lookup for achievement rows, reading SlotListAchievement.
		AchievementPrefab Prefab = go.GetComponent<AchievementPrefab>();
        TGAchievementsTable.Achievement Data = TGAchievementsTable.Instance.Achievements[SlotListAchievement[index].MissionID];

        Prefab.SetPrefab(Data);
    }

    public void OnUpdateItemEvent(int index, GameObject go)
    {
		// Same lookup for event rows, reading SlotListEvent.
		AchievementPrefab Prefab = go.GetComponent<AchievementPrefab>();
        TGAchievementsTable.Achievement Data = TGAchievementsTable.Instance.Achievements[SlotListEvent[index].MissionID];

        Prefab.SetPrefab(Data);
    }

    //-------------------------------------------------------------
    public int OnGetItemCountDaily()
    {
        // Row count for the daily list view. It changes only when Initialize rebuilds
        // SlotListDaily; SlotListUpdate replaces entries without changing the count.
        return SlotListDaily.Count;
    }
    public int OnGetItemCountWeekly()
    {
        return SlotListWeekly.Count;
    }
    public int OnGetItemCountAchievement()
    {
        return SlotListAchievement.Count;
    }
    public int OnGetItemCountEvent()
    {
        return SlotListEvent.Count;
    }

    private void OnTab(int InIndex)
    {
        // The tab index is cast straight to Missiontypes, so the tab order must match the enum's
        // order.
        CurrentType = (TGEnums.Missiontypes)InIndex;
        // The notice is cleared first, so a tab without a case below (the achievement tab) shows
        // no text.
        AchievementNotice.text = string.Empty;

        switch (CurrentType)
        {
            case TGEnums.Missiontypes.Daily:
                AchievementNotice.text = Localization.Get("UIAchievementsNoti");
                break;
            case TGEnums.Missiontypes.Weekly:
                AchievementNotice.text = Localization.Get("UIAchievementsNoti2");
                break;
            case TGEnums.Missiontypes.Event:
                AchievementNotice.text = Localization.Get("UITapachievementsEventNotice");
                break;
        }

        // Switching tabs rebuilds and sorts the lists and redraws the newly selected tab.
        Refresh(true);
    }

    public void OnReceiveAll()
    {
		// Claims every reward of the current tab at once. It collects the IDs of missions whose
		// clear condition is met but whose reward is not taken, asks for confirmation and sends
		// one TGPacketCompleteAllMissions. When no mission qualifies, nothing happens and no
		// dialog is shown.
		List<long> ids = new List<long>();
        switch (CurrentType)
        {
        case TGEnums.Missiontypes.Daily:
            foreach (var mission in TGAchievement.Instance.DailyMissions.Values)
            {
                // Daily and weekly missions skip the parent check that applies to achievements and
                // events.
                TGAchievementsTable.Achievement data = TGAchievementsTable.Instance.GetAchievement(mission.MissionID);
                if (TGAchievement.isClearCheck(data) && !mission.Complete)
                    ids.Add(mission.MissionID);
            }
            if (ids.Count > 0)
            {
                string caption = string.Empty;
                string message = Localization.Get("UIGetAllAchievement");
                // Nothing is sent until the player confirms; declining leaves every mission
                // untouched.
                TGUIMsg.Instance.ShowMsg(caption, message, TGUIMsg.MsgType.YES_NO, () =>
                    {
                        // The wait ring stays up until OnResponseReceiveAll hides it.
                        TGWaitRing.Instance.Show(string.Empty, true);
						// The packet takes three ID arrays. Achievement and event IDs go in the
						// first, daily IDs in the second and weekly IDs in the third, with the
						// other two arrays empty. The lambda captures the ids list and reads it
						// only when the player confirms.
						TGWWW.Instance.RequestHttp(new TGPacketCompleteAllMissions(new long[0], ids.ToArray(), new long[0]), OnResponseReceiveAll, false);
                    },null,string.Empty,string.Empty,0,TGUIMsg.MoneyViewTpye.None,null);
            }
            break;
        case TGEnums.Missiontypes.Weekly:
            foreach (var mission in TGAchievement.Instance.WeeklyMissions.Values)
            {
                TGAchievementsTable.Achievement data = TGAchievementsTable.Instance.GetAchievement(mission.MissionID);
                if (TGAchievement.isClearCheck(data) && !mission.Complete)
                    ids.Add(mission.MissionID);
            }
            if (ids.Count > 0)
            {
                string caption = string.Empty;
                string message = Localization.Get("UIGetAllAchievement");
                TGUIMsg.Instance.ShowMsg(caption, message, TGUIMsg.MsgType.YES_NO, () =>
                    {
                        TGWaitRing.Instance.Show(string.Empty, true);
						TGWWW.Instance.RequestHttp(new TGPacketCompleteAllMissions(new long[0], new long[0], ids.ToArray()), OnResponseReceiveAll, false);
                    },null,string.Empty,string.Empty,0,TGUIMsg.MoneyViewTpye.None,null);
            }
            break;
        case TGEnums.Missiontypes.Achievement:
            foreach (var mission in TGAchievement.Instance.Achievements.Values)
            {
                // Only missions whose table Type matches the current tab are counted. A chained
                // mission qualifies only when it has no parent or its parent's clear condition is
                // met. OnResponseReceiveAll repeats this filter to decide which missions to mark,
                // so the two must stay in step.
                if (CurrentType != TGAchievementsTable.Instance.GetAchievement(mission.MissionID).Type)
                    continue;
                TGAchievementsTable.Achievement data = TGAchievementsTable.Instance.GetAchievement(mission.MissionID);
                if (TGAchievement.isClearCheck(data) && !mission.Complete)
                {
                    if (data.ParentMission == -1 || TGAchievement.isClearCheck(TGAchievementsTable.Instance.GetAchievement(data.ParentMission)))
                        ids.Add(mission.MissionID);
                }
            }
            if (ids.Count > 0)
            {
                string caption = string.Empty;
                string message = Localization.Get("UIGetAllAchievement");
                TGUIMsg.Instance.ShowMsg(caption, message, TGUIMsg.MsgType.YES_NO, () =>
                    {
                        TGWaitRing.Instance.Show(string.Empty, true);
						TGWWW.Instance.RequestHttp(new TGPacketCompleteAllMissions(ids.ToArray(), new long[0], new long[0]), OnResponseReceiveAll, false);
                    },null,string.Empty,string.Empty,0,TGUIMsg.MoneyViewTpye.None,null);
            }
            break;
        case TGEnums.Missiontypes.Event:
            foreach (var mission in TGAchievement.Instance.EventMissions.Values)
            {
                if (CurrentType != TGAchievementsTable.Instance.GetAchievement(mission.MissionID).Type)
                    continue;
                TGAchievementsTable.Achievement data = TGAchievementsTable.Instance.GetAchievement(mission.MissionID);
                if (TGAchievement.isClearCheck(data) && !mission.Complete)
                {
                    if (data.ParentMission == -1 || TGAchievement.isClearCheck(TGAchievementsTable.Instance.GetAchievement(data.ParentMission)))
                        ids.Add(mission.MissionID);
                }
            }
            if (ids.Count > 0)
            {
                string caption = string.Empty;
                string message = Localization.Get("UIGetAllAchievement");
                TGUIMsg.Instance.ShowMsg(caption, message, TGUIMsg.MsgType.YES_NO, () =>
                    {
                        TGWaitRing.Instance.Show(string.Empty, true);
						// Event IDs share the first array with achievement IDs.
						TGWWW.Instance.RequestHttp(new TGPacketCompleteAllMissions(ids.ToArray(), new long[0], new long[0]), OnResponseReceiveAll, false);
                    },null,string.Empty,string.Empty,0,TGUIMsg.MoneyViewTpye.None,null);
            }
            break;
        }
    }

    void OnResponseReceiveAll(bool Success, JsonData Recv)
    {
        // The wait ring shown before the request is hidden first, whatever the result. Only a true
        // ret field in the reply changes any state.
        TGWaitRing.Instance.Hide();
        if ((bool)Recv["ret"])
        {
            // For the current tab, every mission that matches OnReceiveAll's filter is marked
            // Complete locally. If a row for it currently exists under grp_ScrollList, that row
            // plays the claim animation; missions without a row pick up the new state on the next
            // refresh. The tab's counter is then set to 0, which hides its badge and disables
            // receive-all.
            switch (CurrentType)
            {
            case TGEnums.Missiontypes.Event:
                AchievementPrefab[] PrefabE = TGUtil.GetChild(WndEvent.transform, "grp_ScrollList").GetComponentsInChildren<AchievementPrefab>();
                foreach (var mission in TGAchievement.Instance.EventMissions.Values)
                {
                    if (CurrentType != TGAchievementsTable.Instance.GetAchievement(mission.MissionID).Type)
                        continue;
                    TGAchievementsTable.Achievement data = TGAchievementsTable.Instance.GetAchievement(mission.MissionID);
                    if (TGAchievement.isClearCheck(data) && !mission.Complete)
                    {
                        if (data.ParentMission == -1 || TGAchievement.isClearCheck(TGAchievementsTable.Instance.GetAchievement(data.ParentMission)))
                        {
                            mission.Complete = true;
                            for (int i = 0; i < PrefabE.Length; i++)
                            {
                                // Rows are matched by table Index; the first match plays the
                                // animation and the search stops.
                                if (PrefabE[i].Achieve.Index == data.Index)
                                {
                                    PrefabE[i].OnAllRewardPlayAni();
                                    break;
                                }
                            }
                        }
                    }
                }
                // The counter is zeroed outright instead of being lowered once per marked mission.
                TGAchievement.Instance.EventCnt = 0;
                break;
            case TGEnums.Missiontypes.Achievement:
                AchievementPrefab[] PrefabA = TGUtil.GetChild(WndAchievement.transform, "grp_ScrollList").GetComponentsInChildren<AchievementPrefab>();
                foreach (var mission in TGAchievement.Instance.Achievements.Values)
                {
                    if (CurrentType != TGAchievementsTable.Instance.GetAchievement(mission.MissionID).Type)
                        continue;
                    TGAchievementsTable.Achievement data = TGAchievementsTable.Instance.GetAchievement(mission.MissionID);
                    if (TGAchievement.isClearCheck(data) && !mission.Complete)
                    {
                        if (data.ParentMission == -1 || TGAchievement.isClearCheck(TGAchievementsTable.Instance.GetAchievement(data.ParentMission)))
                        {
                            mission.Complete = true;
                            for (int i = 0; i < PrefabA.Length; i++)
                            {
                                if (PrefabA[i].Achieve.Index == data.Index)
                                {
                                    PrefabA[i].OnAllRewardPlayAni();
                                    break;
                                }
                            }
                        }
                    }
                }
                TGAchievement.Instance.AchievementCnt = 0;
                break;
            case TGEnums.Missiontypes.Daily:
                AchievementPrefab[] PrefabD = TGUtil.GetChild(WndDaily.transform, "grp_ScrollList").GetComponentsInChildren<AchievementPrefab>();
                foreach (var mission in TGAchievement.Instance.DailyMissions.Values)
                {
                    TGAchievementsTable.Achievement data = TGAchievementsTable.Instance.GetAchievement(mission.MissionID);
                    if (TGAchievement.isClearCheck(data) && !mission.Complete)
                    {
                        mission.Complete = true;
                        for (int i = 0; i < PrefabD.Length; i++)
                        {
                            if (PrefabD[i].Achieve.Index == data.Index)
                            {
                                PrefabD[i].OnAllRewardPlayAni();
                                break;
                            }
                        }
                    }
                }
                TGAchievement.Instance.DailyCnt = 0;
                break;
            case TGEnums.Missiontypes.Weekly:
                AchievementPrefab[] PrefabW = TGUtil.GetChild(WndWeekly.transform, "grp_ScrollList").GetComponentsInChildren<AchievementPrefab>();
                foreach (var mission in TGAchievement.Instance.WeeklyMissions.Values)
                {
                    TGAchievementsTable.Achievement data = TGAchievementsTable.Instance.GetAchievement(mission.MissionID);
                    if (TGAchievement.isClearCheck(data) && !mission.Complete)
                    {
                        mission.Complete = true;
                        for (int i = 0; i < PrefabW.Length; i++)
                        {
                            if (PrefabW[i].Achieve.Index == data.Index)
                            {
                                PrefabW[i].OnAllRewardPlayAni();
                                break;
                            }
                        }
                    }
                }
                TGAchievement.Instance.WeeklyCnt = 0;
                break;
            }
            // The refresh waits 1.2 seconds so the row animations (a 0.8-second fade followed by a
            // 0.2-second scale) can finish before Refresh re-sorts and rebinds the rows.
            Invoke("OnAllRewardRefresh", 1.2f);
        }
    }

    void OnAllRewardRefresh()
    {
        // Lists are rebuilt so claimed missions move or drop out, and gift info is requested
        // again.
        Refresh(false);
        TGPostGift.Instance.RequestGiftInfo();
    }

    //-------------------------------------------------------------
    public void Show()
    {
        // Opens on the last selected tab, Daily at first, and sets the top bar title before
        // rebuilding the lists.
        base.Show();

        TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIAchievements"), string.Empty, string.Empty, TGUITopBar.SubType.Type2);
        Root.SetActive(true);
        Refresh(true);
    }

    public override void Hide()
    {
        // Returns the top bar to its Type1 layout with no title.
        base.Hide();
        Root.SetActive(false);
        TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1);
    }

    public override void Restore()
    {
        // Same visible result as Show, but called after base.Restore instead of base.Show.
        base.Restore();
        TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIAchievements"), string.Empty, string.Empty, TGUITopBar.SubType.Type2);
        Root.SetActive(true);
        Refresh(false);
    }
    //-------------------------------------------------------------
    void Refresh(bool isSort = false)
    {
        // Initialize is called with sorting on, so every refresh rebuilds and reorders all four
        // lists.
        Initialize(true);
        // Exactly one panel is active: the one for CurrentType.
        WndAchievement.SetActive(CurrentType == TGEnums.Missiontypes.Achievement);
        WndEvent.SetActive(CurrentType == TGEnums.Missiontypes.Event);
        WndDaily.SetActive(CurrentType == TGEnums.Missiontypes.Daily);
        WndWeekly.SetActive(CurrentType == TGEnums.Missiontypes.Weekly);

        // Each tab's highlight sprite shows only for the selected tab. TabButtons has a fourth
        // entry only when event missions are shown, which is why index 3 is guarded.
        TabButtons[0].gameObject.SetActive(WndDaily.activeSelf);
        TabButtons[1].gameObject.SetActive(WndWeekly.activeSelf);
        TabButtons[2].gameObject.SetActive(WndAchievement.activeSelf);

        if(TGAchievement.Instance.ShowEventMission)
            TabButtons[3].gameObject.SetActive(WndEvent.activeSelf);
            
        // Only the visible tab's list view is redrawn. The others redraw when their tab is
        // selected, because OnTab calls Refresh.
        switch (CurrentType)
        {
            case TGEnums.Missiontypes.Achievement:
                m_ListViewAchievement.Refresh();
                break;
            case TGEnums.Missiontypes.Daily:
                m_ListViewDaily.Refresh();
                break;
            case TGEnums.Missiontypes.Weekly:
                m_ListViewWeekly.Refresh();
                break;
            case TGEnums.Missiontypes.Event:
                m_ListViewEvent.Refresh();
                break;
        }

        // Badges and the receive-all button depend only on TGAchievement's counters, not on the
        // rebuilt lists.
        CntRefresh();
        SetReceiveAllBTN();
    }

    /// <summary>
    /// Shows a count badge on each tab whose TGAchievement counter is above zero, with text from
    /// TGUtil.NoticeText, and hides the badge for a counter of 0 or below. The counters are lowered
    /// in this file when rewards are claimed, one by one or all at once.
    /// </summary>
    private void CntRefresh()
    {
        GameObject Notice = null;
        Notice = TGUtil.GetChild(TGUtil.GetChild(transform, "Tab_01").transform, "notice").gameObject;
        if (TGAchievement.Instance.DailyCnt > 0)
        {
            Notice.SetActive(true);
            Notice.GetComponentInChildren<UILabel>().text = TGUtil.NoticeText(TGAchievement.Instance.DailyCnt);
        }
        else
            Notice.SetActive(false);

        Notice = TGUtil.GetChild(TGUtil.GetChild(transform, "Tab_02").transform, "notice").gameObject;
        if (TGAchievement.Instance.WeeklyCnt > 0)
        {
            Notice.SetActive(true);
            Notice.GetComponentInChildren<UILabel>().text = TGUtil.NoticeText(TGAchievement.Instance.WeeklyCnt);
        }
        else
            Notice.SetActive(false);

        Notice = TGUtil.GetChild(TGUtil.GetChild(transform, "Tab_03").transform, "notice").gameObject;
        if (TGAchievement.Instance.AchievementCnt > 0)
        {
            Notice.SetActive(true);
            Notice.GetComponentInChildren<UILabel>().text = TGUtil.NoticeText(TGAchievement.Instance.AchievementCnt);
        }
        else
            Notice.SetActive(false);

        Notice = TGUtil.GetChild(TGUtil.GetChild(transform, "Tab_04").transform, "notice").gameObject;
        if (TGAchievement.Instance.EventCnt > 0)
        {
            Notice.SetActive(true);
            Notice.GetComponentInChildren<UILabel>().text = TGUtil.NoticeText(TGAchievement.Instance.EventCnt);
        }
        else
            Notice.SetActive(false);
    }

    /// <summary>
    /// Enables btn_ReceiveAll only when the current tab's counter is above zero, so the button
    /// mirrors that tab's badge. OnReceiveAll still builds its own ID list from the missions
    /// themselves rather than from the counter.
    /// </summary>
    public void SetReceiveAllBTN()
    {
        //btn_ReceiveAll
        int Count = 0;
        switch(CurrentType)
        {
        case TGEnums.Missiontypes.Achievement:
            Count = TGAchievement.Instance.AchievementCnt;
            break;
        case TGEnums.Missiontypes.Event:
            Count = TGAchievement.Instance.EventCnt;
            break;
        case TGEnums.Missiontypes.Daily:
            Count = TGAchievement.Instance.DailyCnt;
            break;
        case TGEnums.Missiontypes.Weekly:
            Count = TGAchievement.Instance.WeeklyCnt;
            break;
        }

        TGUtil.GetChild(transform, "btn_ReceiveAll").GetComponent<UIButton>().isEnabled = (Count > 0);
    }

    //-------------------------------------------------------------
    private static void ProgressSet(TGAchievementsTable.Achievement Achieve, UILabel LblProgress, UISprite SprProgress, bool Force = false)
    {
		// Writes a current / target label and a fill ratio for one mission into the given label
		// and sprite. GetProgress computes the same ratio without the label for sorting, so the
		// two must change together. With Force, which is set when the row's clear mark is shown,
		// the fill is set to full after everything else.
		TGEnums.Missiontypes missionTable = Achieve.Type;
        switch (missionTable)
        {
            case TGEnums.Missiontypes.Event:
		 	case TGEnums.Missiontypes.Achievement:
				// Event and achievement missions are read by their Condition. Values holds that
				// condition's parameters, and their meaning differs per condition.
				var type = Achieve.Condition;
                switch (type)
                {
					case TGEnums.AchievementType.ScenarioClear:
						// A scenario condition is all or nothing: 1 / 1 once the quest in
						// Values[0] exists and is finished, otherwise 0 / 1.
						TGQuest quest = TGEventManager.Instance.GetQuest(Achieve.Values[0]);
						if(quest!=null && quest.IsFinished())
						{
							LblProgress.text = "1 / 1";
							SprProgress.fillAmount = 1.0f;
						}
						else
						{
							LblProgress.text = "0 / 1";
							SprProgress.fillAmount = 0.0f;
						}
						break;
					case TGEnums.AchievementType.StageClear:
			            {
			                // Counts the stages listed in Values, skipping entries of -1 or 0. For
			                // Values {101, 102, 0, -1} with only 101 cleared, the total is 2, the
			                // count is 1, the label reads 1 / 2 and the fill is 0.5.
			                int TotalCleatStageCount = 0;
			                int CurrCleatStageCount = 0;
							for(int i = 0; i < Achieve.Values.Count; i++)
							{
								if(Achieve.Values[i] == -1 || Achieve.Values[i] == 0)
									continue;

			                    TotalCleatStageCount++;
			                    if (TGStageInfos.Instance.IsClearStage(Achieve.Values[i]))
			                    {
			                        CurrCleatStageCount++;
			                    }
			                }
							LblProgress.text = CurrCleatStageCount.ToString() + " / " + TotalCleatStageCount.ToString();
			                SprProgress.fillAmount = (float)CurrCleatStageCount / (float)TotalCleatStageCount;
			            }
						break;
					default:
						{
			                // Any other condition compares the mission's runtime Value with
			                // Values[0], taken from the event or achievement dictionary according
			                // to Type. The label caps the count at the target, so Value 7 against
			                // 5 reads 5 / 5, while the fill gets the uncapped 7 / 5 = 1.4.
			                if (Achieve.Type == TGEnums.Missiontypes.Event)
			                {
			                    LblProgress.text = Mathf.Min(TGAchievement.Instance.EventMissions[Achieve.Index].Value, Achieve.Values[0]) + " / " + Achieve.Values[0];
			                    SprProgress.fillAmount = (float)TGAchievement.Instance.EventMissions[Achieve.Index].Value / (float)Achieve.Values[0];
			                }
			                else if (Achieve.Type == TGEnums.Missiontypes.Achievement)
			                {
			                    LblProgress.text = Mathf.Min(TGAchievement.Instance.Achievements[Achieve.Index].Value, Achieve.Values[0]) + " / " + Achieve.Values[0];
			                    SprProgress.fillAmount = (float)TGAchievement.Instance.Achievements[Achieve.Index].Value / (float)Achieve.Values[0];
			                }				
						}
					break;
					case TGEnums.AchievementType.ParticularRaidClear:
						{
							// Values[0] selects the raid whose clear count is read, and Values[1]
							// is the target; 3 clears against 5 gives 3 / 5 and 0.6.
							int TotalClearStageCount = TGStageInfos.Instance.GetRaidClearCount(Achieve.Values[0]);
							
							LblProgress.text = TotalClearStageCount.ToString() + " / " + Achieve.Values[1].ToString();
							SprProgress.fillAmount = (float)TotalClearStageCount / (float)Achieve.Values[1];
						}
						break;
					case TGEnums.AchievementType.ParticularHeroGain:
						// Met when the player owns the hero in Values[0].
						if (TGHeroes.Instance.HasOwnHero(Achieve.Values[0]))
						{
							LblProgress.text = "1 / 1";
							SprProgress.fillAmount = 1.0f;	
						}
						else
						{
							LblProgress.text = "0 / 1";
							SprProgress.fillAmount = 0.0f;	
						}
						break;
					case TGEnums.AchievementType.ParticularHeroPromote:
			            {
							// Looks up the player's hero by the base index in Values[0]. The
							// condition is met when the hero's current table Index is at least
							// Values[1] above that base. With base 5000, current index 5002 and
							// Values[1] of 2, the mission reads 1 / 1.
							TGHeroes.TGHeroSlot HeroSlot = TGHeroes.Instance.GetHeroByBaseIndex(Achieve.Values[0]);  //지난번 진화 되었었나 체크
							if(HeroSlot != null && HeroSlot.CharacterInfo.Table.Index - Achieve.Values[0] >= Achieve.Values[1])
							{
								LblProgress.text = "1 / 1";
								SprProgress.fillAmount = 1.0f;
							}
							else
							{
								LblProgress.text = "0 / 1";
								SprProgress.fillAmount = 0.0f;
							}
			            }
				    break;
					case TGEnums.AchievementType.HeroStory:
						{
							// Progress is the hero's cleared biography count over the number of
							// biography start conditions. Without the hero or its biography quest,
							// it reads 0 / 1.
							int nClearCount = 0;
							if (TGHeroes.Instance.GetHeroByBaseIndex(Achieve.Values[0]) != null && TGHeroes.Instance.GetHeroByBaseIndex(Achieve.Values[0]).BiographyQuest != null)
							{
								nClearCount = TGHeroes.Instance.GetHeroByBaseIndex(Achieve.Values[0]).ClearBiographyCount;

								LblProgress.text = nClearCount.ToString() + " / " + TGHeroes.Instance.GetHeroByBaseIndex(Achieve.Values[0]).BiographyQuest.BiographyStartConditions.Count.ToString();
			                    SprProgress.fillAmount = (float)nClearCount / (float)TGHeroes.Instance.GetHeroByBaseIndex(Achieve.Values[0]).BiographyQuest.BiographyStartConditions.Count;
							}
			                else
			                {
								LblProgress.text = "0 / 1";
								SprProgress.fillAmount = 0.0f;
			                }
						}
						break;
					case TGEnums.AchievementType.HeroStoryClear:
						{
							// Counts cleared biographies across all heroes against the target in
							// Values[0].
							LblProgress.text = TGHeroes.Instance.GetTotalClearBiographyCount().ToString() + " / " + Achieve.Values[0].ToString();
		                    SprProgress.fillAmount = (float)TGHeroes.Instance.GetTotalClearBiographyCount() / (float)Achieve.Values[0];
						}
						break;
					// Values[0] packs a dungeon and a difficulty. The last digit picks the clear
					// counter, and the value with its last digit zeroed is the dungeon reward key.
					// For Values[0] = 1234 the key is 1230, and digit 4 reads LegendClearCount
					// against Values[1]. A missing reward entry or a digit above 4 shows 0 /
					// Values[1].
					case TGEnums.AchievementType.ParticularDungeonClearCount:
						{
							//0 이지 1이지 2하긴 3어비스 4 레전드구분
							int DungeonIndex = (Achieve.Values[0]/10)*10;
							TGDungeonReward.DungeonReward Rewarddata = TGDungeonReward.Instance.GetDungeonReward(DungeonIndex);
							if(Rewarddata != null)
							{
								int ClearType = Achieve.Values[0]%10;
								if(ClearType == 0)
								{
									LblProgress.text = Rewarddata.EasyClearCount.ToString() + " / " + Achieve.Values[1].ToString();
				                    SprProgress.fillAmount = (float)Rewarddata.EasyClearCount / (float)Achieve.Values[1];
								}
								else if (ClearType == 1)
								{
									LblProgress.text = Rewarddata.NormalClearCount.ToString() + " / " + Achieve.Values[1].ToString();
				                    SprProgress.fillAmount = (float)Rewarddata.NormalClearCount/ (float)Achieve.Values[1];
								}
								else if (ClearType == 2)
								{
									LblProgress.text = Rewarddata.HardClearCount.ToString() + " / " + Achieve.Values[1].ToString();
				                    SprProgress.fillAmount = (float)Rewarddata.HardClearCount / (float)Achieve.Values[1];
								}
								else if (ClearType == 3)
								{
									LblProgress.text = Rewarddata.AbyssClearCount.ToString() + " / " + Achieve.Values[1].ToString();
				                    SprProgress.fillAmount = (float)Rewarddata.AbyssClearCount / (float)Achieve.Values[1];
								}
								else if (ClearType == 4)
								{
									LblProgress.text = Rewarddata.LegendClearCount.ToString() + " / " + Achieve.Values[1].ToString();
				                    SprProgress.fillAmount = (float)Rewarddata.LegendClearCount / (float)Achieve.Values[1];
								}							
								else
								{
									LblProgress.text = "0 / " + Achieve.Values[1].ToString();
				                    SprProgress.fillAmount = 0f;
								}
							}
							else
							{
								LblProgress.text = "0 / " + Achieve.Values[1].ToString();
								SprProgress.fillAmount = 0f;
							}
						}
						break;
					// Same packing, but the key is the value without its last digit, times 1000.
					// Values[0] = 1232 gives key 123000, and digit 2 reads HardClearCount against
					// Values[1].
					case TGEnums.AchievementType.InstanceDungeonClearCount:
						{
							//0 이지 1이지 2하긴
							int DungeonIndex = (Achieve.Values[0]/10)*1000;
							TGDungeonReward.DungeonReward Rewarddata = TGDungeonReward.Instance.GetDungeonReward(DungeonIndex);
							if(Rewarddata != null)
							{
								int ClearType = Achieve.Values[0]%10;
								if(ClearType == 0)
								{
									LblProgress.text = Rewarddata.EasyClearCount.ToString() + " / " + Achieve.Values[1].ToString();
				                    SprProgress.fillAmount = (float)Rewarddata.EasyClearCount / (float)Achieve.Values[1];
								}
								else if (ClearType == 1)
								{
									LblProgress.text = Rewarddata.NormalClearCount.ToString() + " / " + Achieve.Values[1].ToString();
				                    SprProgress.fillAmount = (float)Rewarddata.NormalClearCount / (float)Achieve.Values[1];
								}
								else if (ClearType == 2)
								{
									LblProgress.text = Rewarddata.HardClearCount.ToString() + " / " + Achieve.Values[1].ToString();
				                    SprProgress.fillAmount = (float)Rewarddata.HardClearCount / (float)Achieve.Values[1];
								}
								else if (ClearType == 3)
								{
									LblProgress.text = Rewarddata.AbyssClearCount.ToString() + " / " + Achieve.Values[1].ToString();
				                    SprProgress.fillAmount = (float)Rewarddata.AbyssClearCount / (float)Achieve.Values[1];
								}
								else if (ClearType == 4)
								{
									LblProgress.text = Rewarddata.LegendClearCount.ToString() + " / " + Achieve.Values[1].ToString();
				                    SprProgress.fillAmount = (float)Rewarddata.LegendClearCount / (float)Achieve.Values[1];
								}								
								else
								{
									LblProgress.text = "0 / " + Achieve.Values[1].ToString();
				                    SprProgress.fillAmount = 0f;
								}
							}
							else
							{
								LblProgress.text = "0 / " + Achieve.Values[1].ToString();
								SprProgress.fillAmount = 0f;
							}
						}
						break;
             	}
			break;
            case TGEnums.Missiontypes.Daily:
				{
                    // Daily missions other than the all-clear mission compare the runtime Value in
                    // DailyMissions with Values[0], capping the label as for achievements.
                    type = Achieve.Condition;
					if(type == TGEnums.AchievementType.DailyMissionClear)
					{
						// The daily all-clear mission counts the other daily missions, itself
						// excluded, whose clear condition is met and whose reward is taken. With
						// five other missions and three claimed, it reads 3 / 5 and fills 0.6.
						int CurrComplete = 0;
						int TotalCount = 0;
						foreach (var mission in TGAchievement.Instance.DailyMissions.Values)
		                {
							if(mission.MissionID == Achieve.Index)
								continue;
		                    if (TGAchievement.isClearCheck(TGAchievementsTable.Instance.GetAchievement(mission.MissionID)) && mission.Complete)
							{
								CurrComplete++;
							}
							TotalCount++;
		                }

						LblProgress.text = CurrComplete.ToString() + " / " + TotalCount.ToString();
                    	SprProgress.fillAmount = (float)CurrComplete / (float)TotalCount;
					}
					else
					{
	                	LblProgress.text = Mathf.Min(TGAchievement.Instance.DailyMissions[Achieve.Index].Value, Achieve.Values[0]) + " / " + Achieve.Values[0];
	                	SprProgress.fillAmount = (float)TGAchievement.Instance.DailyMissions[Achieve.Index].Value / (float)Achieve.Values[0];
					}
				}
            break;
            case TGEnums.Missiontypes.Weekly:
				{
                    type = Achieve.Condition;
					if(type == TGEnums.AchievementType.WeeklyMissionClear)
					{
						// The weekly all-clear mission counts the same way over weekly missions,
						// excluding itself.
						int CurrComplete = 0;
						int TotalCount = 0;
						foreach (var mission in TGAchievement.Instance.WeeklyMissions.Values)
		                {
							if(mission.MissionID == Achieve.Index)
								continue;
		                    if (TGAchievement.isClearCheck(TGAchievementsTable.Instance.GetAchievement(mission.MissionID)) && mission.Complete)
							{
								CurrComplete++;
							}
							TotalCount++;
		                }

						LblProgress.text = CurrComplete.ToString() + " / " + TotalCount.ToString();
                    	SprProgress.fillAmount = (float)CurrComplete / (float)TotalCount;
					}
					else
					{
	                	LblProgress.text = Mathf.Min(TGAchievement.Instance.WeeklyMissions[Achieve.Index].Value, Achieve.Values[0]) + " / " + Achieve.Values[0];
	                	SprProgress.fillAmount = (float)TGAchievement.Instance.WeeklyMissions[Achieve.Index].Value / (float)Achieve.Values[0];
					}
				}
            break;
        }
        // Force overrides only the fill; the label keeps the computed text.
        if (Force)
        {
            SprProgress.fillAmount = 1.0f;
        }
    }

	/// <summary>
	/// Returns the ratio ProgressSet draws, uncapped, for use as a sort key in Initialize. For
	/// example, 3 of 5 gives 0.6 and 7 of 5 gives 1.4. It reads the same runtime sources as
	/// ProgressSet, so both see the same data for a mission.
	/// </summary>
	public float GetProgress(TGAchievementsTable.Achievement Achieve)
	{
		TGEnums.Missiontypes missionTable = Achieve.Type;
		switch (missionTable)
		{
			case TGEnums.Missiontypes.Event:
			case TGEnums.Missiontypes.Achievement:
				var type = Achieve.Condition;
				switch (type)
				{
					case TGEnums.AchievementType.ScenarioClear:
						{
							TGQuest quest = TGEventManager.Instance.GetQuest(Achieve.Values[0]);
							if(quest!=null && quest.IsFinished())
								return 1.0f;
							else
								return 0.0f;
						}
					case TGEnums.AchievementType.StageClear:
						{
							int TotalCleatStageCount = 0;
							int CurrCleatStageCount = 0;
							for(int i = 0; i < Achieve.Values.Count; i++)
							{
								if(Achieve.Values[i] == -1 || Achieve.Values[i] == 0)
								continue;

								TotalCleatStageCount++;
								if (TGStageInfos.Instance.IsClearStage(Achieve.Values[i]))
								{
									CurrCleatStageCount++;
								}
							}

							return (float)CurrCleatStageCount / (float)TotalCleatStageCount;
						}
				default:
					{
						if (Achieve.Type == TGEnums.Missiontypes.Event)
						{
							// Conditions with an empty Values list return 0 instead of reading
							// Values[0].
							if (Achieve.Values.Count == 0)
								return 0f;
							return (float)TGAchievement.Instance.EventMissions[Achieve.Index].Value / (float)Achieve.Values[0];
						}
						else
						{
							if (Achieve.Values.Count == 0)
								return 0f;
							return (float)TGAchievement.Instance.Achievements[Achieve.Index].Value / (float)Achieve.Values[0];
						}		
					}
					case TGEnums.AchievementType.ParticularRaidClear:
						{
							int TotalClearStageCount = TGStageInfos.Instance.GetRaidClearCount(Achieve.Values[0]);
							return (float)TotalClearStageCount / (float)Achieve.Values[1];
						}
					case TGEnums.AchievementType.ParticularHeroGain:
						if (TGHeroes.Instance.HasOwnHero(Achieve.Values[0]))
						{	
							return 1.0f;
						}
						else
						{
							return 0.0f;	
						}
					case TGEnums.AchievementType.ParticularHeroPromote:
					{
						TGHeroes.TGHeroSlot HeroSlot = TGHeroes.Instance.GetHeroByBaseIndex(Achieve.Values[0]);  //지난번 진화 되었었나 체크
						if(HeroSlot != null && HeroSlot.CharacterInfo.Table.Index - Achieve.Values[0] >= Achieve.Values[1])
						{
							return 1.0f;
						}
						else
						{
							return 0.0f;
						}
					}
					case TGEnums.AchievementType.HeroStory:
						{
							int nClearCount = 0;
							if (TGHeroes.Instance.GetHeroByBaseIndex(Achieve.Values[0]) != null && TGHeroes.Instance.GetHeroByBaseIndex(Achieve.Values[0]).BiographyQuest != null)
							{
								nClearCount = TGHeroes.Instance.GetHeroByBaseIndex(Achieve.Values[0]).ClearBiographyCount;

			                    return (float)nClearCount / (float)TGHeroes.Instance.GetHeroByBaseIndex(Achieve.Values[0]).BiographyQuest.BiographyStartConditions.Count;
							}
			                else
			                {
								return 0f;
			                }
						}
					case TGEnums.AchievementType.HeroStoryClear:
						{
		                    return (float)TGHeroes.Instance.GetTotalClearBiographyCount() / (float)Achieve.Values[0];
						}
					case TGEnums.AchievementType.ParticularDungeonClearCount:
						{
							//0 이지 1이지 2하긴 3어비스 4 레전드구분
							int DungeonIndex = (Achieve.Values[0]/10)*10;
							TGDungeonReward.DungeonReward Rewarddata = TGDungeonReward.Instance.GetDungeonReward(DungeonIndex);
							if(Rewarddata != null)
							{
								int ClearType = Achieve.Values[0]%10;
								if(ClearType == 0)
								{
									return (float)Rewarddata.EasyClearCount / (float)Achieve.Values[1];
								}
								else if (ClearType == 1)
								{
									return (float)Rewarddata.NormalClearCount/ (float)Achieve.Values[1];
								}
								else if (ClearType == 2)
								{
									return (float)Rewarddata.HardClearCount / (float)Achieve.Values[1];
								}
								else if (ClearType == 3)
								{
									return (float)Rewarddata.AbyssClearCount / (float)Achieve.Values[1];
								}
								else if (ClearType == 4)
								{
									return (float)Rewarddata.LegendClearCount / (float)Achieve.Values[1];
								}							
								else
								{
									return 0f;
								}
							}
							else
							{
								return 0f;
							}
						}
					// This branch reads only difficulty digits 0 to 2; any other digit returns 0.
					case TGEnums.AchievementType.InstanceDungeonClearCount:
						{
							//0 이지 1이지 2하긴
							int DungeonIndex = (Achieve.Values[0]/10)*1000;
							TGDungeonReward.DungeonReward Rewarddata = TGDungeonReward.Instance.GetDungeonReward(DungeonIndex);
							if(Rewarddata != null)
							{
								int ClearType = Achieve.Values[0]%10;
								if(ClearType == 0)
								{
									return (float)Rewarddata.EasyClearCount / (float)Achieve.Values[1];
								}
								else if (ClearType == 1)
								{
									return (float)Rewarddata.NormalClearCount / (float)Achieve.Values[1];
								}
								else if (ClearType == 2)
								{
									return (float)Rewarddata.HardClearCount / (float)Achieve.Values[1];
								}
								else
								{
									return 0f;
								}
							}
							else
							{
								return 0f;
							}
						}
				}
			case TGEnums.Missiontypes.Daily:
				{
					type = Achieve.Condition;
					if(type == TGEnums.AchievementType.DailyMissionClear)
					{
						int CurrComplete = 0;
						int TotalCount = 0;
						foreach (var mission in TGAchievement.Instance.DailyMissions.Values)
						{
							if(mission.MissionID == Achieve.Index)
								continue;
							if (TGAchievement.isClearCheck(TGAchievementsTable.Instance.GetAchievement(mission.MissionID)) && mission.Complete)
							{
								CurrComplete++;
							}
							TotalCount++;
						}
						// The all-clear mission excludes itself from both counts, as in
						// ProgressSet.
						return (float)CurrComplete / (float)TotalCount;
					}
					else
					{
						return (float)TGAchievement.Instance.DailyMissions[Achieve.Index].Value / (float)Achieve.Values[0];
					}
				}
			case TGEnums.Missiontypes.Weekly:
				{
					type = Achieve.Condition;
					if(type == TGEnums.AchievementType.WeeklyMissionClear)
					{
						int CurrComplete = 0;
						int TotalCount = 0;
						foreach (var mission in TGAchievement.Instance.WeeklyMissions.Values)
						{
							if(mission.MissionID == Achieve.Index)
								continue;
							if (TGAchievement.isClearCheck(TGAchievementsTable.Instance.GetAchievement(mission.MissionID)) && mission.Complete)
							{
								CurrComplete++;
							}
							TotalCount++;
						}
						return (float)CurrComplete / (float)TotalCount;
					}
					else
					{
						return (float)TGAchievement.Instance.WeeklyMissions[Achieve.Index].Value / (float)Achieve.Values[0];
					}
				}
		}
		// Reached only for mission types not handled above.
		return 0;
	}

    /// <summary>
    /// Chooses the reward icon. Currency and token types use fixed item indexes from TGGlobal, Item
    /// uses the reward's own item ID and returns null if the item table has no such item, and Hero
    /// uses the character icon. None and any other type return null. A null icon changes the row's
    /// count text and blocks claiming in OnReward.
    /// </summary>
    public static UnityEngine.Texture GetIconTex(TGAchievementsTable.Achievement _Achieve)
    {
        switch (_Achieve.Reward.Type)
        {
            case TGEnums.MailType.Gold:
                return TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGGlobal.ItemGold).Icon);
            case TGEnums.MailType.SuperGodStone:
                return TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGGlobal.ItemSuperGodStone).Icon);
            case TGEnums.MailType.GodStone:
                return TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGGlobal.ItemGodStone).Icon);
            case TGEnums.MailType.Item:
                if (TGItemsTable.Instance.GetItem(_Achieve.Reward.ID) != null)
                    return TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(_Achieve.Reward.ID).Icon);
                else
                    return null;
            case TGEnums.MailType.Hero:
                return TGUtil.GetCharacterIconTexture(TGCharsTable.Instance.GetCharacter(_Achieve.Reward.ID));
            case TGEnums.MailType.DarkToken:
                return TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGGlobal.DarkTokenIndex).Icon);
            case TGEnums.MailType.LightToken:
                return TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGGlobal.LightTokenIndex).Icon);
            case TGEnums.MailType.FireToken:
                return TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGGlobal.FireTokenIndex).Icon);
            case TGEnums.MailType.AquaToken:
                return TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGGlobal.AquaTokenIndex).Icon);
            case TGEnums.MailType.EarthToken:
                return TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGGlobal.EarthTokenIndex).Icon);
            case TGEnums.MailType.None:
                return null;
            default:
                return null;
        }
    }

#region MissionSlotPrefab

    /// <summary>
    /// A single mission row. SetPrefab binds a table row and calls Refresh, which reads the runtime
    /// mission's clear state, draws progress and arms or disarms the reward button. Claiming goes
    /// through OnReward and OnRecvGetReward, after which the animation may move the row on to the
    /// next achievement in its chain.
    /// </summary>
    public class AchievementPrefab : MonoBehaviour
    {
        public TGAchievementsTable.Achievement Achieve;
		UITexture MainTex;
        UILabel Name;
        UILabel Desc;
        public UISprite Progress;
        UILabel ProgressLabel;        
        UIButton RewardBtn;
        GameObject ClearMark;
        UISprite ClearMarkImg;
        UISprite ClearMarkBg;
        UILabel Count;

        /// <summary>
        /// Index of the table row bound last. Refresh compares it with the current Index to detect
        /// that the row now shows a different mission and resets the clear-mark visuals.
        /// </summary>
        private int PrevIndex = -1;
        static EventDelegate.Callback bck = null;

        void Awake()
        {
            // Caches child widgets by name. The row object's own UIButton is the reward trigger,
            // and btn_Reward is a child inside it that Refresh shows or hides.
            MainTex = TGUtil.GetChild(transform, "TexIcon").GetComponent<UITexture>();            
            Name = TGUtil.GetChild(transform, "lbl_Name").GetComponent<UILabel>();
            Desc = TGUtil.GetChild(transform, "lbl_Desc").GetComponent<UILabel>();
            Progress = TGUtil.GetChild(transform, "spr_ProgressImg").GetComponent<UISprite>();
            ProgressLabel = TGUtil.GetChild(transform, "lbl_ProgressText").GetComponent<UILabel>();
            RewardBtn = GetComponent<UIButton>();
            ClearMark = TGUtil.GetChild(transform, "ClearMark");
            ClearMarkImg = TGUtil.GetChild(ClearMark.transform, "sprClearImg").GetComponent<UISprite>();
            ClearMarkBg = TGUtil.GetChild(ClearMark.transform, "sprClearBg").GetComponent<UISprite>();
            Count = TGUtil.GetChild(transform, "lbl_Count").GetComponent<UILabel>();
        }

        public void SetPrefab(TGAchievementsTable.Achievement _Achieve)
        {
            Achieve = _Achieve;
			// Hero rewards use a 150-pixel icon; all others use 120.
			MainTex.mainTexture = GetIconTex(Achieve);
			if (Achieve.Reward.Type == TGEnums.MailType.Hero)
			{
				MainTex.width = 150;
				MainTex.height = 150;
			}
			else
			{
				MainTex.width = 120;
				MainTex.height = 120;
			}
            Name.text = Achieve.NameSID;
            Desc.text = Achieve.Desc;
            // With an icon, the count label shows the reward count; without one, it shows the
            // reward type name followed by its ID.
            if (MainTex.mainTexture != null)
                Count.text = (Achieve.Reward.Count).ToString();
            else
                Count.text = Achieve.Reward.Type.ToString() + Achieve.Reward.ID.ToString();
            // Refresh runs before PrevIndex is updated so it can still tell whether the bound
            // mission changed.
            Refresh();
            PrevIndex = _Achieve.Index;
        }

        void Refresh()
        {
            // The clear mark shows when the runtime mission's reward is taken. Only the event case
            // checks the key first; an event mission absent from EventMissions shows no mark.
            switch (TGAchievementsTable.Instance.Achievements[Achieve.Index].Type)
            {
                case TGEnums.Missiontypes.Achievement:
                    ClearMark.SetActive(TGAchievement.Instance.Achievements[Achieve.Index].Complete);
                    break;
                case TGEnums.Missiontypes.Event:
                    if(TGAchievement.Instance.EventMissions.ContainsKey(Achieve.Index))
                        ClearMark.SetActive(TGAchievement.Instance.EventMissions[Achieve.Index].Complete);
                    else
                        ClearMark.SetActive(false);
                    break;
                case TGEnums.Missiontypes.Daily:
                    ClearMark.SetActive(TGAchievement.Instance.DailyMissions[Achieve.Index].Complete);
                    break;
                case TGEnums.Missiontypes.Weekly:
                    ClearMark.SetActive(TGAchievement.Instance.WeeklyMissions[Achieve.Index].Complete);
                    break;
            }
            // Passing the clear mark's state as Force fills the bar for claimed missions.
            ProgressSet(Achieve, ProgressLabel, Progress, ClearMark.activeSelf);
            RewardBtn.enabled = true;
            // EventDelegate.Set replaces any earlier handler, so a reused row never stacks click
            // handlers.
            EventDelegate.Set(RewardBtn.onClick, () =>
            {
                OnReward();
               
            });
            // The reward button is offered only when the clear condition is met and the reward is
            // not taken. Otherwise the click list is emptied and the button disabled, so tapping
            // the row does nothing.
            bool CheckClear = TGAchievement.isClearCheck(Achieve);
            GameObject RewardButton = TGUtil.GetChild(RewardBtn.transform, "btn_Reward");
            RewardButton.SetActive(CheckClear && !ClearMark.activeSelf);
            if (RewardButton.activeSelf == false)
            {
                RewardBtn.onClick.Clear();
                RewardBtn.enabled = false;
            }
            // When the row now shows a different mission, the clear mark's image and background
            // return to their resting look (normal scale, background alpha 0.4). This undoes any
            // animation state left from the previous mission.
            if (Achieve.Index != PrevIndex)
            {
                ClearMarkImg.gameObject.SetActive(true);
                ClearMarkImg.transform.localScale = Vector3.one;
                ClearMarkBg.gameObject.SetActive(true);
                ClearMarkBg.alpha = 0.4f;
            }
        }

        /// <summary>
        /// Plays after a single claim. The mark image is hidden and the background fades from 0 to
        /// 0.4 over 0.8 seconds; then the image shrinks from double size to normal over 0.2
        /// seconds, with a sound 0.1 seconds later. Nothing plays if the clear mark is not showing.
        /// </summary>
        void onRewardPlayAni()
        {
            ClearMarkImg.gameObject.SetActive(false);
            if (ClearMark.activeSelf)
            {
                ClearMarkBg.alpha = 0.0f;
                // TweenAlpha.Begin starts the fade and returns the tweener whose onFinished list
                // receives the next step.
                EventDelegate.Add(TweenAlpha.Begin(ClearMarkBg.gameObject, 0.8f, 0.4f).onFinished, () =>
                {
                    ClearMarkImg.transform.localScale = Vector3.one * 2.0f;
                    UITweener Tween = TweenScale.Begin(ClearMarkImg.gameObject, 0.2f, Vector3.one); Tween.method = UITweener.Method.EaseInOut;
                    ClearMarkImg.gameObject.SetActive(true);
                    Invoke("PlayRewardSound", 0.1f);
                    // Runs at the start of the scale step, so the all-clear row updates while this
                    // row is still animating.
                    ResetAllClearSlot();
                    EventDelegate.Add(Tween.onFinished, () =>
                    {
                        // Stopping by name first keeps a single ResetSlot running for this row; it
                        // may swap in the next achievement of the chain.
                        StopCoroutine("ResetSlot");
                        StartCoroutine("ResetSlot");
                    });
                });
            }
        }

        /// <summary>
        /// Same animation for receive-all, but it turns the clear mark on itself and neither
        /// refreshes the all-clear row nor advances chains; the window's delayed Refresh rebuilds
        /// the lists instead.
        /// </summary>
        public void OnAllRewardPlayAni()
        {
            ClearMark.SetActive(true);
            ClearMarkImg.gameObject.SetActive(false);
            ClearMarkBg.alpha = 0.0f;
            EventDelegate.Add(TweenAlpha.Begin(ClearMarkBg.gameObject, 0.8f, 0.4f).onFinished, () =>
            {
                ClearMarkImg.transform.localScale = Vector3.one * 2.0f;
                UITweener Tween = TweenScale.Begin(ClearMarkImg.gameObject, 0.2f, Vector3.one); Tween.method = UITweener.Method.EaseInOut;
                ClearMarkImg.gameObject.SetActive(true);
                Invoke("PlayAllRewardSound", 0.1f);
                EventDelegate.Add(Tween.onFinished, () =>
                {
                });
            });
        }

        /// <summary>
        /// The two sounds differ only in the second argument to PlaySound.
        /// </summary>
        void PlayRewardSound()
        {
            TGSoundManager.Instance.PlaySound(1082, true);
        }

        void PlayAllRewardSound()
        {
            TGSoundManager.Instance.PlaySound(1082,false);
        }

        /// <summary>
        /// Returns the Index of the first table row whose ParentMission is this mission, or -1 when
        /// no row names it as parent.
        /// </summary>
        int GetChildIndex(TGAchievementsTable.Achievement Achieve)
        {
            for (int i = 0; i < TGAchievementsTable.Instance.m_Achievements.Count; i++)
            {
                if (TGAchievementsTable.Instance.m_Achievements[i].ParentMission == Achieve.Index)
                {
                    return TGAchievementsTable.Instance.m_Achievements[i].Index;
                }
            }

            return -1;
        }

        //-------------------------------------------------------------
        int GetAllClearMissionIndex(TGAchievementsTable.Achievement Achieve)
        {
            // Finds the first all-clear mission that matches this row's type: DailyMissionClear
            // for daily rows and WeeklyMissionClear for weekly rows. Achievement and event rows
            // always get -1.
            for (int i = 0; i < TGAchievementsTable.Instance.m_Achievements.Count; i++)
            {
                if (Achieve.Type == TGEnums.Missiontypes.Daily && TGAchievementsTable.Instance.m_Achievements[i].Condition == TGEnums.AchievementType.DailyMissionClear)
                {
                    return TGAchievementsTable.Instance.m_Achievements[i].Index;
                }
                else if (Achieve.Type == TGEnums.Missiontypes.Weekly && TGAchievementsTable.Instance.m_Achievements[i].Condition == TGEnums.AchievementType.WeeklyMissionClear)
                {
                    return TGAchievementsTable.Instance.m_Achievements[i].Index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Advances a chained row. When this mission has a parent or a child, the child replaces it
        /// in the window's slot list at once, and 0.3 seconds later the row is rebound to show it.
        /// A mission with neither stays as it is.
        /// </summary>
        IEnumerator ResetSlot()
        {
            int ChildIndex = GetChildIndex(Achieve);
            TGAchievementsTable.Achievement nextAchieve = TGAchievementsTable.Instance.GetAchievement(ChildIndex);
            if (Achieve.ParentMission != -1 || (nextAchieve != null && nextAchieve.ParentMission == Achieve.Index))
            {
                if (nextAchieve != null)
                {
                    // The slot list points at the next mission before the wait, so any list view
                    // redraw during the 0.3 seconds already fills this index with the new mission.
                    SlotListUpdate(nextAchieve, Achieve);

                    yield return TGUtil.GetWaitForSeconds(0.3f);

                    SetPrefab(nextAchieve);
                }
            }
        }

        void ResetAllClearSlot()
        {
            // After a daily or weekly claim, the all-clear mission's progress has risen. Its
            // slot-list entry is reloaded from the runtime dictionary (SlotListUpdate with the
            // mission as both arguments), and the row showing it, if any, is rebound.
            int idx = GetAllClearMissionIndex(Achieve);
            TGAchievementsTable.Achievement Data = TGAchievementsTable.Instance.GetAchievement(idx);
            if (Data != null)
            {
                SlotListUpdate(Data, Data);
                if (Data.Type == TGEnums.Missiontypes.Daily && Data.Condition == TGEnums.AchievementType.DailyMissionClear)
                {
					// Searches the list view's item container children directly and skips any
					// without an AchievementPrefab; only the first row bound to the all-clear
					// mission is rebound.
					for (int i = 0; i < TGWndAchievements.Instance.m_ListViewDaily.m_scItemList.transform.childCount; ++i){
						var TempPrefab = TGWndAchievements.Instance.m_ListViewDaily.m_scItemList.transform.GetChild(i).GetComponent<AchievementPrefab>();
						if (TempPrefab == null)
							continue;
						if (idx == TempPrefab.Achieve.Index){
							TempPrefab.SetPrefab(Data);
							break;
						}
					}
                }
                else if (Data.Type == TGEnums.Missiontypes.Weekly && Data.Condition == TGEnums.AchievementType.WeeklyMissionClear)
                {
					for (int i = 0; i < TGWndAchievements.Instance.m_ListViewWeekly.m_scItemList.transform.childCount; ++i){
						var TempPrefab = TGWndAchievements.Instance.m_ListViewWeekly.m_scItemList.transform.GetChild(i).GetComponent<AchievementPrefab>();
						if (TempPrefab == null)
							continue;
						if (idx == TempPrefab.Achieve.Index){
							TempPrefab.SetPrefab(Data);
							break;
						}
					}
                }
            }
        }
        //-------------------------------------------------------------
        void SlotListUpdate(TGAchievementsTable.Achievement nextAchieve, TGAchievementsTable.Achievement CurAchieve)
        {
            // Replaces, in the current tab's slot list, the first entry whose MissionID equals
            // CurAchieve's index with the runtime mission for nextAchieve. The list is chosen by
            // the window's CurrentType, not by the mission's own type, and nextAchieve is looked
            // up in that type's runtime dictionary. Without a matching entry the list is left
            // unchanged.
            switch (TGWndAchievements.Instance.CurrentType)
            {
                case TGEnums.Missiontypes.Daily:
                    for (int i = 0; i < TGWndAchievements.Instance.SlotListDaily.Count; i++)
                    {
                        if (TGWndAchievements.Instance.SlotListDaily[i].MissionID == CurAchieve.Index)
                        {
                            TGWndAchievements.Instance.SlotListDaily[i] = TGAchievement.Instance.DailyMissions[nextAchieve.Index];
                            break;
                        }
                    }
                    break;
                case TGEnums.Missiontypes.Weekly:
                    for (int i = 0; i < TGWndAchievements.Instance.SlotListWeekly.Count; i++)
                    {
                        if (TGWndAchievements.Instance.SlotListWeekly[i].MissionID == CurAchieve.Index)
                        {
                            TGWndAchievements.Instance.SlotListWeekly[i] = TGAchievement.Instance.WeeklyMissions[nextAchieve.Index];
                            break;
                        }
                    } break;
                case TGEnums.Missiontypes.Achievement:
                    for (int i = 0; i < TGWndAchievements.Instance.SlotListAchievement.Count; i++)
                    {
                        if (TGWndAchievements.Instance.SlotListAchievement[i].MissionID == CurAchieve.Index)
                        {
                            TGWndAchievements.Instance.SlotListAchievement[i] = TGAchievement.Instance.Achievements[nextAchieve.Index];
                            break;
                        }
                    } break;
                case TGEnums.Missiontypes.Event:
                    for (int i = 0; i < TGWndAchievements.Instance.SlotListEvent.Count; i++)
                    {
                        if (TGWndAchievements.Instance.SlotListEvent[i].MissionID == CurAchieve.Index)
                        {
                            TGWndAchievements.Instance.SlotListEvent[i] = TGAchievement.Instance.EventMissions[nextAchieve.Index];
                            break;
                        }
                    } break;
            }
        }
        //-------------------------------------------------------------
        private void OnReward()
        {
            // Rows without a reward icon are not claimable here; the tap is ignored.
            if (MainTex.mainTexture == null)
            {
                return;
            }
            else
            {
                TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty,Localization.Get("UIGetAchievement"), TGUIMsg.MsgType.YES_NO, () =>
                    {
                        // Achievement and event claims use the same packet; daily and weekly each
                        // have their own. The reply goes to OnRecvGetReward on this row.
                        switch (Achieve.Type)
                        {
                            case TGEnums.Missiontypes.Achievement:
                                TGWWW.Instance.RequestHttp(new TGPacketCompleteMission(Achieve.Index), OnRecvGetReward, true);
                                break;
							case TGEnums.Missiontypes.Event:
								TGWWW.Instance.RequestHttp(new TGPacketCompleteMission(Achieve.Index), OnRecvGetReward, true);
								break;
                            case TGEnums.Missiontypes.Daily:
                                TGWWW.Instance.RequestHttp(new TGPacketCompleteDailyMission(Achieve.Index), OnRecvGetReward, true);
                                break;
                            case TGEnums.Missiontypes.Weekly:
                                TGWWW.Instance.RequestHttp(new TGPacketCompleteWeeklyMission(Achieve.Index), OnRecvGetReward, true);
                                break;
                        }
                    },null,string.Empty,string.Empty,0,TGUIMsg.MoneyViewTpye.None,null);
            }
        }

        private void OnRecvGetReward(bool Success, JsonData Recv)
        {
            // On success, the runtime mission is marked Complete and its type's counter is lowered
            // by one. The row then refreshes before the animation starts, which matters because
            // onRewardPlayAni plays only while the clear mark is showing. The window's badges and
            // receive-all button are updated last.
            bool bResult = (bool)Recv["ret"];
            if (bResult)
            {
                switch (TGAchievementsTable.Instance.Achievements[Achieve.Index].Type)
                {
                    case TGEnums.Missiontypes.Event:
                        TGAchievement.Instance.EventMissions[Achieve.Index].Complete = true;
                        TGAchievement.Instance.EventCnt--;
                        break;
                    case TGEnums.Missiontypes.Achievement:
                        TGAchievement.Instance.Achievements[Achieve.Index].Complete = true;
                        TGAchievement.Instance.AchievementCnt--;
                        break;
                    case TGEnums.Missiontypes.Daily:
                        TGAchievement.Instance.DailyMissions[Achieve.Index].Complete = true;
                        TGAchievement.Instance.DailyCnt--;
                        break;
                    case TGEnums.Missiontypes.Weekly:
                        TGAchievement.Instance.WeeklyMissions[Achieve.Index].Complete = true;
                        TGAchievement.Instance.WeeklyCnt--;
                        break;
                }
                Refresh();
                TGPostGift.Instance.RequestGiftInfo();
                onRewardPlayAni();
                TGWndAchievements.Instance.CntRefresh();
                TGWndAchievements.Instance.SetReceiveAllBTN();
            }
        }

#endregion
    }

    /// <summary>
    /// One tab per mission type used here: daily, weekly, achievement and event.
    /// </summary>
    const int MissionTapCount = 4;

    GameObject Root;
    GameObject DefaultPrefab;
    GameObject SlotPrefab;
    /// <summary>
    /// The tab shown when the window first opens; it persists between Show calls.
    /// </summary>
    TGEnums.Missiontypes CurrentType = TGEnums.Missiontypes.Daily;
    GameObject WndDaily;
    GameObject WndWeekly;
    GameObject WndAchievement;
    GameObject WndEvent;
    UILabel AchievementNotice;
    /// <summary>
    /// Public list views that Awake reads to install callbacks, so they must be assigned by the
    /// time Awake runs.
    /// </summary>
    public TGListView m_ListViewDaily;
    public TGListView m_ListViewWeekly;
    public TGListView m_ListViewAchievement;
    public TGListView m_ListViewEvent;

    /// <summary>
    /// Selected-state sprites of the tabs, in tab order, filled in Awake.
    /// </summary>
    List<UISprite> TabButtons = new List<UISprite>();
    public static TGWndAchievements Instance
    {
        // Returns null until Awake has run, and the weak reference can also return null once the
        // window object has been collected.
        get { return (TGWndAchievements)s_Instance.Target; }
    }

    /// <summary>
    /// Display lists the list views read. They are public because AchievementPrefab rewrites
    /// entries through Instance when a chained or all-clear mission changes. Initialize rebuilds
    /// them on every Refresh.
    /// </summary>
    public List<TGAchievement.DailyMission> SlotListDaily = new List<TGAchievement.DailyMission>();
    public List<TGAchievement.WeeklyMission> SlotListWeekly = new List<TGAchievement.WeeklyMission>();
    public List<TGAchievement.Achievement> SlotListAchievement = new List<TGAchievement.Achievement>();
    public List<TGAchievement.Achievement> SlotListEvent = new List<TGAchievement.Achievement>();

    //-------------------------------------------------------------
}
