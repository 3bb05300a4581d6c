/*
 * Runs a scrolling system-message ticker for raid event dungeons and mirrors each message into the
 * chat list. OnAwake subscribes to the event-dungeon manager. For raid dungeons, when the master
 * level is at least 10, each handler stores a localized text under a fixed ID and schedules its
 * removal. MsgList keys texts by ID, so posting an ID again replaces rather than duplicates. While
 * enabled, MsgProcedure cycles through MsgList, sliding one cloned label at a time across the
 * panel, and ObjectList tracks those labels so a removal can cut one short.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

internal class TGUISystemMessage : MonoBehaviour
{
    /// <summary>
    /// Values are the keys of MsgList and ObjectList, and each member's name via ToString() is also
    /// its localization key, so renaming a member changes which text is looked up.
    /// </summary>
    public enum SystemMsgID : int
    {
        SysNone = 0,
        SysMessage = 1000,

        // SysEventDungeon
        SysRaidStartNoti = 100000,
        SysRaidStart = 100001,
        SysRaidING = 100011,

        SysRaidEndNoti = 100002,
        SysRaidEnd = 100003,
        SysRaidPoorConn = 100010,
    }
    // Instance
    private static TGUISystemMessage s_Instance = null;
    /// <summary>
    /// Found lazily with FindObjectOfType the first time it is read, and Init runs only on that
    /// first find; it stays null while no such object exists in the scene.
    /// </summary>
    public static TGUISystemMessage Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType(typeof(TGUISystemMessage)) as TGUISystemMessage;

                if (s_Instance != null)
                    s_Instance.Init();
            }
            return s_Instance;

        }
    }

    [System.NonSerialized]
    [HideInInspector]
    public GameObject PanelRoot;

    UILabel LabelPrefab = null;
    /// <summary>
    /// Maps a message ID to the label currently scrolling for it; a message can sit in MsgList with
    /// no label yet.
    /// </summary>
    Dictionary<long, GameObject> ObjectList = new Dictionary<long, GameObject>();
    Dictionary<long, string> MsgList = new Dictionary<long, string>();

    /// <summary>
    /// 1-based position in MsgList of the next message to scroll; MsgRoutine wraps it back to 1.
    /// </summary>
    int curText = 1;

    private void Init()
    {

    }

    public void OnAwake()
    {		
        // Activating the object runs OnEnable, which starts MsgProcedure.
        gameObject.SetActive(true);

		PanelRoot = TGUtil.GetChild(transform, "Panel");
		LabelPrefab = TGUtil.GetChild(transform, "Label").GetComponent<UILabel>();
        LabelPrefab.text = string.Empty;
        LabelPrefab.gameObject.SetActive(false);

		PanelRoot.gameObject.SetActive(false);

        // Removing before adding keeps exactly one subscription per event even if OnAwake is
        // called again.
        TGEventDungeonManager.Instance.OnEventStarted -= OnEventStarted;
        TGEventDungeonManager.Instance.OnEventFinished -= OnEventFinished;
        TGEventDungeonManager.Instance.OnEventWillActive -= OnEventWillActive;
        TGEventDungeonManager.Instance.OnEventWillInactive -= OnEventWillInactive;
        TGEventDungeonManager.Instance.OnEventStarted += OnEventStarted;
        TGEventDungeonManager.Instance.OnEventFinished += OnEventFinished;
        TGEventDungeonManager.Instance.OnEventWillActive += OnEventWillActive;
        TGEventDungeonManager.Instance.OnEventWillInactive += OnEventWillInactive;
    }

    private void OnDestroy()
    {
        // Checked first since the manager may already be destroyed during teardown.
        if (TGEventDungeonManager.Instance)
        {
            TGEventDungeonManager.Instance.OnEventStarted -= OnEventStarted;
            TGEventDungeonManager.Instance.OnEventFinished -= OnEventFinished;
            TGEventDungeonManager.Instance.OnEventWillActive -= OnEventWillActive;
            TGEventDungeonManager.Instance.OnEventWillInactive -= OnEventWillInactive;
        }
    }
    
    private void OnEventStarted(TGEventDungeonManager.EventDungeon InEventDungeon)
    {
        TGDungeonsTable.Dungeon dungeon = TGDungeonsTable.Instance.GetDungeon(InEventDungeon.DungeonIndex);
        if (dungeon != null && dungeon.Type == TGEnums.DungeonTypes.Raid && TGMasterInfos.Instance.MasterLevel >= 10)
        {
            // No format arguments are passed, so the localized text must contain no {n}
            // placeholder or string.Format throws.
            AddMsg((long)SystemMsgID.SysRaidStart, Localization.Get(dungeon.NameSID) + " " + string.Format(Localization.Get(SystemMsgID.SysRaidStart.ToString()), new string[]{}));
            // The removal coroutine runs on TGSceneManager, not on this object, so it still fires
            // if this component is disabled, since disabling stops only this component's own
            // coroutines.
            TGSceneManager.Instance.StartCoroutine(DelayRemoveMsg((long)SystemMsgID.SysRaidStart, 30.0f));
        }
    }

    private void OnEventFinished(TGEventDungeonManager.EventDungeon InEventDungeon)
    {
        TGDungeonsTable.Dungeon dungeon = TGDungeonsTable.Instance.GetDungeon(InEventDungeon.DungeonIndex);
        if (dungeon != null && dungeon.Type == TGEnums.DungeonTypes.Raid && TGMasterInfos.Instance.MasterLevel >= 10)
        {
            // The end notice is dropped before the end message is posted so both do not scroll
            // together; the end message clears after 10 seconds instead of 30.
            RemoveMsg((long)SystemMsgID.SysRaidEndNoti);
            AddMsg((long)SystemMsgID.SysRaidEnd, Localization.Get(dungeon.NameSID) + " " + string.Format(Localization.Get(SystemMsgID.SysRaidEnd.ToString()), new string[] { }));
            TGSceneManager.Instance.StartCoroutine(DelayRemoveMsg((long)SystemMsgID.SysRaidEnd, 10.0f));
        }
    }

    private void OnEventWillActive(TGEventDungeonManager.EventDungeon InEventDungeon)
    {
        TGDungeonsTable.Dungeon dungeon = TGDungeonsTable.Instance.GetDungeon(InEventDungeon.DungeonIndex);
        if (dungeon != null && dungeon.Type == TGEnums.DungeonTypes.Raid && TGMasterInfos.Instance.MasterLevel >= 10)
        {
            System.TimeSpan span = InEventDungeon.StartTime - TGUtil.CurTime();
            // TotalMinutes is rounded down to whole minutes: 1h05m gives 65, and anything under a
            // minute gives 0, which posts nothing.
            int min = (int)span.TotalMinutes;

            if (min > 0)
            {
                // The whole-minute count is format argument 0, so a 65-minute wait fills {0} with
                // 65.
                AddMsg((long)SystemMsgID.SysRaidStartNoti, Localization.Get(dungeon.NameSID) + " " + string.Format(Localization.Get(SystemMsgID.SysRaidStartNoti.ToString()), min));
                TGSceneManager.Instance.StartCoroutine(DelayRemoveMsg((long)SystemMsgID.SysRaidStartNoti, 30.0f));
            }            
        }
    }

    private void OnEventWillInactive(TGEventDungeonManager.EventDungeon InEventDungeon)
    {
        TGDungeonsTable.Dungeon dungeon = TGDungeonsTable.Instance.GetDungeon(InEventDungeon.DungeonIndex);
        if (dungeon != null && dungeon.Type == TGEnums.DungeonTypes.Raid && TGMasterInfos.Instance.MasterLevel >= 10)
        {
            System.TimeSpan span = InEventDungeon.EndTime - TGUtil.CurTime();
            int min = (int)span.TotalMinutes;

            if (min > 0)
            {
                // The start message is dropped when the end notice goes up.
                RemoveMsg((long)SystemMsgID.SysRaidStart);
                AddMsg((long)SystemMsgID.SysRaidEndNoti, Localization.Get(dungeon.NameSID) + " " + string.Format(Localization.Get(SystemMsgID.SysRaidEndNoti.ToString()), min));
                TGSceneManager.Instance.StartCoroutine(DelayRemoveMsg((long)SystemMsgID.SysRaidEndNoti, 30.0f));
            }           
        }
    }

    /// <summary>
    /// Removal goes by ID only, so it also removes a newer text that replaced the original under
    /// the same ID.
    /// </summary>
    public IEnumerator DelayRemoveMsg(long msgID, float duration = 30.0f)
    {
        yield return TGUtil.GetWaitForSeconds(duration);
        RemoveMsg(msgID);
    }

    public void SetPanelPosition(TGSceneManager.TGScene InScene)
    {
        if (InScene == TGSceneManager.TGScene.TG_HOME)
        {
            // The panel shows only when no top-bar windows are open; each scene group gets its own
            // fixed panel position, and any other scene hides the panel.
            PanelRoot.gameObject.SetActive(TGUITopBar.Instance.OpenedWnds.Count == 0);
            PanelRoot.transform.localPosition = new Vector3(0, 275, 0);
        }
        else if (InScene == TGSceneManager.TGScene.TG_FIELD ||
                InScene == TGSceneManager.TGScene.TG_DUNGEONFIELD ||
                InScene == TGSceneManager.TGScene.TG_MASSIVEDUNGEONFIELD ||
                InScene == TGSceneManager.TGScene.TG_TOWN)
        {
            PanelRoot.gameObject.SetActive(TGUITopBar.Instance.OpenedWnds.Count == 0);
			PanelRoot.transform.localPosition = new Vector3(0, 260, 0);
        }
		else if (InScene == TGSceneManager.TGScene.TG_HOLYTOWN)
		{
			PanelRoot.gameObject.SetActive(TGUITopBar.Instance.OpenedWnds.Count == 0);
			PanelRoot.transform.localPosition = new Vector3(110, 285, 0);
		}
        else
        {
            PanelRoot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A new ID is stored and posted to chat; the same ID with the same text is ignored; the same
    /// ID with new text is posted again and overwrites the stored text. The chat post is skipped
    /// when no chat window exists, but the message is still stored.
    /// </summary>
    public void AddMsg(long id, string InStr)
    {
        if (MsgList.ContainsKey(id) == false)
        {
            if (TGUIWndChat.Instance)
            {
                TGUIWndChat.Instance.ChatList.Add(TGMasterInfos.Instance.UserUID, "System", InStr, TGEnums.ChatType.System, TGUIWndChat.Instance.ChatRoot.activeSelf);
            }
            MsgList.Add(id, InStr);
        }        
        else if(MsgList[id] != InStr)
        {
            if (TGUIWndChat.Instance)
            {
                TGUIWndChat.Instance.ChatList.Add(TGMasterInfos.Instance.UserUID, "System", InStr, TGEnums.ChatType.System, TGUIWndChat.Instance.ChatRoot.activeSelf);
            }
            MsgList[id] = InStr;
        }
    }

    /// <summary>
    /// An unknown ID does nothing; a scrolling label for the ID is destroyed at once, which also
    /// ends the MsgRoutine waiting on it.
    /// </summary>
    public void RemoveMsg(long id)
    {
        if (MsgList.ContainsKey(id))
        {
            MsgList.Remove(id);
        }

        if (ObjectList.ContainsKey(id))
        {
            Destroy(ObjectList[id]);
            ObjectList.Remove(id);
        }
    }

    void OnEnable()
    {
        // Started by name so OnDisable can stop it with StopCoroutine using the same string.
        StartCoroutine("MsgProcedure");
    }

    void OnDisable()
    {
        StopCoroutine("MsgProcedure");
        // Labels are destroyed but MsgList is kept, so the messages scroll again when the object
        // is re-enabled.
        AllClear();
    }

    private void AllClear()
    {
        foreach (KeyValuePair<long, GameObject> pair in ObjectList)
        {
            Destroy(pair.Value);
        }

        ObjectList.Clear();
    }

    IEnumerator MsgProcedure()
    {
        while (true)
        {
            // While messages exist, it waits for one full MsgRoutine pass; otherwise it hides the
            // panel and checks again next frame.
            if (PanelRoot && MsgList.Count > 0)
            {
                yield return StartCoroutine(MsgRoutine());
            }
            else
            {
                if (PanelRoot)
                {
                    PanelRoot.gameObject.SetActive(false);
                }

                yield return null;
            }					
        }
    }

    IEnumerator MsgRoutine()
    {
        if (MsgList.Count == 0 || TGUITopBar.Instance.OpenedWnds.Count > 0)
        {
			if (PanelRoot)
            {
                PanelRoot.gameObject.SetActive(false);
            }

            yield break;
        }

        GameObject NewObject = GameObject.Instantiate(LabelPrefab.gameObject);
		NewObject.transform.parent = PanelRoot.transform;
        NewObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        var e = MsgList.GetEnumerator();

        // Picks the curText-th entry in dictionary enumeration order. With 3 messages, successive
        // passes show entries 1, 2 and 3, then curText 4 exceeds the count and wraps to 1; it also
        // wraps when removals shrink the list.
        if (curText > MsgList.Count)
        {
            curText = 1;
        }

        for (int i = 0; i < curText; ++i)
        {
            e.MoveNext();
        }

        curText += 1;

        NewObject.GetComponent<UILabel>().text = e.Current.Value;

		// The label starts 1.2 widths to the right and slides to 1.2 widths to the left over 8
		// seconds, so a 500-unit-wide label moves from x 600 to x -600.
		NewObject.transform.localPosition = new Vector3(NewObject.GetComponent<UILabel>().printedSize.x * 1.2f, 0.0f, 0.0f );
		TweenPosition tween = TweenPosition.Begin( 
			NewObject, 
            8.0f, 
            new Vector3(-NewObject.GetComponent<UILabel>().printedSize.x * 1.2f, 0.0f, 0.0f) );


        // With ignoreTimeScale false the scroll follows Time.timeScale and halts when it is 0.
        tween.ignoreTimeScale = false;
        // The callback reads the enumerator captured in this pass to find the ID, drops its
        // ObjectList entry and destroys the label.
        EventDelegate.Set(tween.onFinished, delegate 
        { 
            ObjectList.Remove(e.Current.Key);
            Destroy(NewObject);
        });
        NewObject.gameObject.SetActive(true);
        NewObject.transform.parent.gameObject.SetActive(true);

        // Stored by ID so RemoveMsg can destroy the label early.
        if (ObjectList.ContainsKey(e.Current.Key) == false)
        {
            ObjectList.Add(e.Current.Key, NewObject);
        }
        else
        {
            ObjectList[e.Current.Key] = NewObject;
        }

        // A destroyed Unity object tests false, so this waits until the label is gone through the
        // tween's end, RemoveMsg or AllClear.
        while (NewObject)
        {
            yield return null;
        }
    }
}
