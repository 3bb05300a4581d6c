/*
 * Keeps the field events received from the server in a two-level map from field index to node
 * index, and tells listeners through a static callback when the event at a position appears,
 * disappears or changes visibility. DecryptFieldEvent rebuilds the whole map, UpdateFieldEvent
 * merges new events through CreateFieldEvent, and DecryptFieldEventInfos only sets the cleared
 * flags of events already stored. Both loaders end by rebinding the field event actor. Update
 * expires events older than six minutes through DeleteFieldEvent, and IsShowFieldEvents gates both
 * the callbacks and GetFieldEventInfo.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

public class TGFieldEventManager : MonoBehaviour
{
    /// <summary>
    /// One event at one map node; FieldIndex and FieldNodeIndex start at -1 and are its storage
    /// keys, and IsAdded is false after the full reload but true for events merged by
    /// UpdateFieldEvent.
    /// </summary>
    public class FieldEventInfo
    {
        public long id;
        public int FieldIndex = -1;
        public int FieldNodeIndex = -1;
        public int EventType;
        public int EventStage;
        public DateTime StartTime;
        public bool IsCleared;
        public bool IsAdded;
        public bool IsMoving;
    };
    
    public enum FieldEventType
    {
        TREASURE,
        RAID_BOSS,
    };

    /// <summary>
    /// Raised with the field and node index of a changed position; a listener that reads it back
    /// through GetFieldEventInfo gets null once the event was removed or while events are hidden.
    /// </summary>
    public delegate void FieldEventInfoUpdated(int fieldIndex, int fieldNodeIndex);
    public static FieldEventInfoUpdated OnFieldEventInfoUpdated;


    //File Attack
    public long CurFileEventID = 0;
    public int CurEventStage = 0;


    // Event Actor
    private TGFieldEventManagerEventActor FieldEventManager;

    /// <summary>
    /// Outer key is the field index and inner key the node index, so each node holds at most one
    /// event; an inner dictionary can stay empty, as DecryptFieldEvent creates it before the stage
    /// check may skip the entry.
    /// </summary>
    private Dictionary<int, Dictionary<int, FieldEventInfo>> FieldEventInfos = new Dictionary<int, Dictionary<int, FieldEventInfo>>();

    private static TGFieldEventManager s_Instance = null;
    public bool IsShowFieldEvents = true;

    private void Awake()
    {
        s_Instance = this;
    }

    private void Start()
    {
    }
    
    /// <summary>
    /// Drops every event without raising OnFieldEventInfoUpdated, so listeners are not told about
    /// the removed positions.
    /// </summary>
    public void Reset()
    {
        FieldEventInfos.Clear();

        CurFileEventID = 0;
        CurEventStage = 0;
    }

    /// <summary>
    /// Only a change of visibility does work: it sets the flag first and then signals each
    /// uncleared event of the current field, so a listener calling GetFieldEventInfo meanwhile sees
    /// null when hiding and the event when showing. Same-state calls do nothing, and without a
    /// TGField the flag is only stored.
    /// </summary>
    public void ShowShowFieldEvents(bool show)
    {
        if (!TGField.Instance)
        {
            IsShowFieldEvents = show;
            return;
        }

        if (IsShowFieldEvents && show == false)
        {
            IsShowFieldEvents = show;

            foreach (KeyValuePair<int, Dictionary<int, FieldEventInfo>> fieldEventInfosInFields in FieldEventInfos)
            {
                if (fieldEventInfosInFields.Key != TGMasterLocationInfo.Instance.CurFieldIndex)
                    continue;

                foreach (KeyValuePair<int, FieldEventInfo> fieldEventInfo in fieldEventInfosInFields.Value)
                {
                    if (fieldEventInfo.Value == null)
                        continue;

                    if (fieldEventInfo.Value.IsCleared == false)
                    {
                        if (OnFieldEventInfoUpdated != null)
                            OnFieldEventInfoUpdated(fieldEventInfosInFields.Key, fieldEventInfo.Key);
                    }
                }
            }            
        }
        else if (IsShowFieldEvents == false)
        {
            if (show)
            {
                IsShowFieldEvents = show;

                foreach (KeyValuePair<int, Dictionary<int, FieldEventInfo>> fieldEventInfosInFields in FieldEventInfos)
                {
                    if (fieldEventInfosInFields.Key != TGMasterLocationInfo.Instance.CurFieldIndex)
                        continue;

                    foreach (KeyValuePair<int, FieldEventInfo> fieldEventInfo in fieldEventInfosInFields.Value)
                    {
                        if (fieldEventInfo.Value == null)
                            continue;

                        if (fieldEventInfo.Value.IsCleared == false)
                        {
                            if (OnFieldEventInfoUpdated != null)
                                OnFieldEventInfoUpdated(fieldEventInfosInFields.Key, fieldEventInfo.Key);
                        }
                    }
                }
            }            
        }
    }

    /// <summary>
    /// Looks up the field event actor at index 0, wraps it in a fresh TGFieldEventManagerEventActor
    /// linked both ways and lets it process at once; with no actor the previous wrapper is kept.
    /// </summary>
    private void ResetEventActor()
    {
        TGEventActor eventActor = TGEventManager.Instance.GetEventActor(TGEventActor.EventActorType.FieldEventManager, 0);
        if (eventActor != null)
        {
            FieldEventManager = new TGFieldEventManagerEventActor();
            FieldEventManager.EventActor = eventActor;
            eventActor.EventActorInterface = FieldEventManager;
            FieldEventManager.ProcessEventImmediately();
        }
    }

    /// <summary>
    /// Full reload that replaces every stored event; a node index repeated within the same field
    /// keeps the later event.
    /// </summary>
    public void DecryptFieldEvent(string InRecv)
    {
        FieldEventInfos.Clear();

        JsonData result = JsonMapper.ToObject(InRecv);
        for(int i = 0; i < result.Count; ++i)
        {
            JsonData data = result[i];
            FieldEventInfo eventInfo = new FieldEventInfo();
            eventInfo.id = (long)data["id"];
            eventInfo.FieldIndex = (int)data["field_index"];
            if(!FieldEventInfos.ContainsKey(eventInfo.FieldIndex))
            {
                FieldEventInfos.Add(eventInfo.FieldIndex, new Dictionary<int, FieldEventInfo>());
            }
            eventInfo.FieldNodeIndex = (int)data["field_node_index"];
            eventInfo.EventType = (int)data["eventtype"];
            eventInfo.EventStage = (int)data["stage"];
            if (TGStagesTable.Instance.GetStage(eventInfo.EventStage) == null)
                continue;
            // DateTime.Parse throws on unreadable text; such an exception leaves the entries read
            // so far in the map and skips ResetEventActor.
            eventInfo.StartTime = DateTime.Parse((string)data["spawntime"]);
            eventInfo.IsCleared = false;
            eventInfo.IsAdded = false;

            // Indexer assignment rather than Add, so a repeated node overwrites instead of
            // throwing; no callback is raised per event during the full reload.
            FieldEventInfos[eventInfo.FieldIndex][eventInfo.FieldNodeIndex] = eventInfo;
        }

        ResetEventActor();
    }

    /// <summary>
    /// Merges without clearing. For example, with spawntime 10:00 and TGUtil.CurTime() 10:07 the
    /// 7-minute age exceeds 6 and the entry is ignored, while an age of exactly 6 minutes is kept;
    /// surviving entries with a known stage go through CreateFieldEvent, which signals them.
    /// </summary>
    public void UpdateFieldEvent(string InRecv)
    {
        JsonData result = JsonMapper.ToObject(InRecv);
        for (int i = 0; i < result.Count; ++i)
        {
            JsonData data = result[i];
            FieldEventInfo eventInfo = new FieldEventInfo();
            eventInfo.id = (long)data["id"];
            eventInfo.FieldIndex = (int)data["field_index"];

            TimeSpan timeSpan = TGUtil.CurTime() - DateTime.Parse((string)data["spawntime"]);
            TimeSpan timeSpan_ = TimeSpan.FromMinutes(6);

            // 6분이 지난 이벤트라면 넘어감
            if (timeSpan > timeSpan_)
                continue;            

            if (!FieldEventInfos.ContainsKey(eventInfo.FieldIndex))
            {
                FieldEventInfos.Add(eventInfo.FieldIndex, new Dictionary<int, FieldEventInfo>());
            }

            // Duplicates are matched by id only within this field; a different id at an occupied
            // node is no duplicate and replaces that node's event in CreateFieldEvent.
            bool HasFieldEvent = false;
            foreach (KeyValuePair<int, FieldEventInfo> fieldEvent in FieldEventInfos[eventInfo.FieldIndex])
            {
                if (fieldEvent.Value.id == eventInfo.id)
                {
                    HasFieldEvent = true;
                    break;
                }
            }

            // 이미 추가되어있는 이벤트라면 넘어감
            if (HasFieldEvent)
                continue;

            eventInfo.FieldNodeIndex = (int)data["field_node_index"];
            eventInfo.EventType = (int)data["eventtype"];
            eventInfo.EventStage = (int)data["stage"];
            if (TGStagesTable.Instance.GetStage(eventInfo.EventStage) == null)
                continue;
            eventInfo.StartTime = DateTime.Parse((string)data["spawntime"]);
            eventInfo.IsCleared = false;
            eventInfo.IsAdded = false;

            // eventInfo only carries the parsed values; CreateFieldEvent builds its own object
            // with IsAdded set to true.
            CreateFieldEvent(eventInfo.id, eventInfo.FieldIndex, eventInfo.FieldNodeIndex, eventInfo.EventType, eventInfo.EventStage, eventInfo.StartTime);
        }

        ResetEventActor();
    }

    /// <summary>
    /// For each record, every stored event whose id equals field_event_id gets IsCleared from
    /// is_clear, where 1 means cleared and any other value not. Unmatched records change nothing
    /// and no callback is raised.
    /// </summary>
    public void DecryptFieldEventInfos(string InRecv)
    {
        JsonData result = JsonMapper.ToObject(InRecv);
        for (int i = 0; i < result.Count; ++i)
        {
            foreach (Dictionary<int, FieldEventInfo> fieldEvents in FieldEventInfos.Values)
            {
                foreach (FieldEventInfo value in fieldEvents.Values)
                {
                    if (value.id == (long)result[i]["field_event_id"])
                    {
                        value.IsCleared = (int)result[i]["is_clear"] == 1 ? true : false;
                    }
                }                
            }
        }
    }

    /// <summary>
    /// Removing an empty position is a no-op, yet the callback is still raised for it while events
    /// are shown.
    /// </summary>
    public void DeleteFieldEvent(int fieldIndex, int field_node_index)
    {
        if (FieldEventInfos.ContainsKey(fieldIndex))
        {
            if (FieldEventInfos[fieldIndex].ContainsKey(field_node_index))
                FieldEventInfos[fieldIndex].Remove(field_node_index);
        }

        if (OnFieldEventInfoUpdated != null)
        {
            if (!IsShowFieldEvents)
                return;

            OnFieldEventInfoUpdated(fieldIndex, field_node_index);
        }
               
    }

    /// <summary>
    /// An event already at the node is removed first through DeleteFieldEvent, which raises its own
    /// callback, so a replacement signals the node twice while shown. An unknown stage returns
    /// before the map is touched.
    /// </summary>
    private void CreateFieldEvent(long fieldeventid, int fieldIndex, int field_node_index, int eventtype, int stage, DateTime spawnTime)
    {
        FieldEventInfo info = new FieldEventInfo();
        info.id = fieldeventid;
        info.FieldIndex = fieldIndex;
        info.FieldNodeIndex = field_node_index;
        info.EventType = eventtype;
        info.EventStage = stage;
        if (TGStagesTable.Instance.GetStage(info.EventStage) == null)
            return;
        info.StartTime = spawnTime;
        info.IsCleared = false;
        info.IsAdded = true;

        if (!FieldEventInfos.ContainsKey(fieldIndex))
        {
            FieldEventInfos.Add(fieldIndex, new Dictionary<int, FieldEventInfo>());
        }
        if (FieldEventInfos[fieldIndex].ContainsKey(info.FieldNodeIndex)) 
        {
            DeleteFieldEvent(fieldIndex, info.FieldNodeIndex);
        }

        FieldEventInfos[fieldIndex].Add(info.FieldNodeIndex, info);

        if (OnFieldEventInfoUpdated != null)
        {
            if (!IsShowFieldEvents)
                return;

            OnFieldEventInfoUpdated(fieldIndex, field_node_index);
        }
    }



    void Update() 
    {
        foreach (Dictionary<int, FieldEventInfo> fieldEventInfosInFields in FieldEventInfos.Values)
        {
            foreach (FieldEventInfo fieldEventInfo in fieldEventInfosInFields.Values)
            {
                TimeSpan timeSpan = TGUtil.CurTime() - fieldEventInfo.StartTime;
                TimeSpan timeSpan_ = TimeSpan.FromMinutes(6);

                if (timeSpan > timeSpan_)
                {
                    // The break is needed because DeleteFieldEvent removes from the dictionary
                    // being enumerated, which would invalidate the inner enumerator; so at most
                    // one event per field expires per frame and the rest follow on later frames.
                    DeleteFieldEvent(fieldEventInfo.FieldIndex, fieldEventInfo.FieldNodeIndex);
                    break;
                }
            }       
        }    
    }


    /// <summary>
    /// Returns null both for an empty position and for any position while events are hidden, so
    /// callers cannot tell these apart.
    /// </summary>
    public FieldEventInfo GetFieldEventInfo(int fieldIndex, int field_node_index)
    {
        if (!IsShowFieldEvents)
            return null;

        if (FieldEventInfos.ContainsKey(fieldIndex))
        {
            if (FieldEventInfos[fieldIndex].ContainsKey(field_node_index))
            {
                return FieldEventInfos[fieldIndex][field_node_index];
            }                
        }

        return null;
    }

    public static TGFieldEventManager Instance
    {
        get
        {
            return s_Instance;
        }
    }
}
