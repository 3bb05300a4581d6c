/*
 * Models one node of an event tree read from XML. The root and each nested Condition, Event or
 * Indicator node are created through a static name-to-type factory and inherit their parent's
 * actor, quest, layer and parent type. ProcessEvent runs the event children in order, handing each
 * its following sibling, then registers child conditions through CheckAndAddListenerCondition.
 * Other methods walk the tree to collect events, unregister conditions, reset processed flags and
 * push values down to descendants. They also replay state from server data by descending through
 * the first satisfied condition at each level. AddFactoryFunctions must run before ParseXml, or
 * every child node is skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGEventElement : TGEventValues
{
    /// <summary>
    /// If ElementLayer Start, It's parentElement must one of TGQuest or TGEventActor
    /// </summary>

    public enum ElementLayer
    {
        Active = 0,
        Start,
        StartEvents,
        Process,
        EndCondition,
        EndEvent,
    }

    /// <summary>
    /// TGEvent has two key values : index and type.
    /// So We need to indicate parent type
    /// </summary>
    public enum ParentType
    {
        EventActor = 0,
        Quest,
    }
    /// <summary>
    /// Read from the Index value at the end of ParseXml; stays -1 when absent.
    /// </summary>
    public int Index = -1;

    public ElementLayer Layer;
    public ParentType parentType;

    public TGQuest quest;
    public TGEventActor eventActor;
    /// <summary>
    /// Set once ProcessEvent has run its events; cleared across the subtree by Reset.
    /// </summary>
    public bool EventProcessed = false;

    /// <summary>
    /// Assigned by the parent's ParseXml; a root element keeps null.
    /// </summary>
    public TGEventElement ParentElement;
    public List<TGEventElement> ChildElements = new List<TGEventElement>();
    public TGEventElement NextElement;

    public long Key;

    public long GetKey()
    {
        return Key;
    }

    public virtual void SetKey()
    {
        // The base key is always 0; subclasses can override this.
        Key = 0;
    }

    #region Event_Process
    public IEnumerator OnValueChanged()
    {
        // Only direct children that are CheckValue conditions are tested, each with a fresh
        // CheckValue parameter. The first that passes has its events run and the scan stops, so at
        // most one fires per call.
        foreach (TGEventElement element in ChildElements)
        {
            var conditionElement = element as TGEventElementCondition;
            if (conditionElement != null)
            {
                ITGEventConditionParamBase conditionParam = new ITGEventConditionParamBase();
                conditionParam.type = TGEventElementCondition.ConditionType.CheckValue;
                if (conditionElement.type == TGEventElementCondition.ConditionType.CheckValue)
                {
                    if (conditionElement.Check(conditionParam))
                    {
                        yield return TGEventManager.Instance.StartCoroutine(conditionElement.ProcessEvent());
                        yield break;
                    }
                }
            }
        }
    }

    public void ProcessEventImmediately()
    {
        // Fires each direct event child without waiting and without descending into grandchildren.
        foreach (var element in ChildElements)
        {
            var eventElement = element as TGEventElementEvent;
            if (eventElement != null)
            {
                eventElement.ExecuteImmediately();
            }
        }
    }

    public IEnumerator ProcessEvent()
    {
        // Battle speed is restored for the event and reset at the end; the event UI and
        // NowEventPlaying are switched on and off between those two points.
        if (TGBattleUI.Instance)
        {
            TGBattleUI.Instance.RestoreBattleSpeed();
        }

        TGEventManager.Instance.EnableEventUI();
        TGEventManager.Instance.NowEventPlaying = true;

        bool eventPlayed = false;
        for (int i = 0; i < ChildElements.Count; i++)
        {
            TGEventElement element = ChildElements[i];
            var eventElement = element as TGEventElementEvent;
            if (eventElement != null)
            {
                eventPlayed = true;
                // UseYieldReturn defaults to true, making the loop wait for this event. When false
                // the event is started and the loop moves on at once, so later events overlap it
                // and the cleanup below can run before it finishes.
                if (eventElement.GetBool("UseYieldReturn", true) == true)
                {
                    // Each event receives the following sibling, whatever its type, or null when
                    // it is last.
                    yield return
                        TGEventManager.Instance.StartCoroutine(eventElement.Execute(ChildElements.Count <= i + 1
                            ? null
                            : (ChildElements[i + 1] != null ? ChildElements[i + 1] : null)));
                }
                else
                {
                    TGEventManager.Instance.StartCoroutine(eventElement.Execute(ChildElements.Count <= i + 1
                        ? null
                        : (ChildElements[i + 1] != null ? ChildElements[i + 1] : null)));
                }
            }
        }

        // A condition with no event children can delegate: for TownNodeArrive with a TownIndex,
        // the town-node event actor keyed by TownIndex and NodeIndex runs its own ProcessEvent.
        if (eventPlayed == false)
        {
            TGEventElementCondition thisCondition = this as TGEventElementCondition;
            if (thisCondition != null)
            {
                TGEventActor eventActor = null;
                if (thisCondition.type ==
                    TGEventElementCondition.ConditionType.TownNodeArrive)
                {
                    if (GetInt("TownIndex", -1) != -1)
                    {
                        eventActor = TGEventManager.Instance.GetEventActor(TGEventActor.EventActorType.TownNode,
                            TGEventActor.ComposeKey(GetInt("TownIndex", -1), GetInt("NodeIndex", -1)));
                    }
                }

                TGLogHandler.DebugLog("eventActor = " + eventActor);

                if (eventActor != null)
                {
                    TGLogHandler.DebugLog("eventActor Key = " + eventActor.GetKey());
                }

                if (eventActor != null)
                {
                    yield return TGEventManager.Instance.StartCoroutine(eventActor.ProcessEvent());
                }
            }
        }

        // Marked processed before CheckConditionProcess registers the child conditions.
        EventProcessed = true;
        yield return TGEventManager.Instance.StartCoroutine(CheckConditionProcess());

        TGEventManager.Instance.DisableEventUI();
        TGEventManager.Instance.NowEventPlaying = false;

        if (TGBattleUI.Instance)
        {
            TGBattleUI.Instance.ResetBattleSpeed();
        }
    }
    #endregion
    #region Condition
    private IEnumerator CheckConditionProcess()
    {
        // Under a quest, a non-condition element flagged DoNotRemove skips registering its child
        // conditions. Conditions always register theirs, as does every element under an event
        // actor.
        if (parentType == TGEventElement.ParentType.Quest)
        {
            if (this is TGEventElementCondition)
            {
                AddChildConditions();
            }
            else if (GetBool("DoNotRemove", false) == false)
            {
                AddChildConditions();
            }
        }
        else if (parentType == TGEventElement.ParentType.EventActor)
        {
            AddChildConditions();
        }
        // All work happens before the first yield, so the registration is already done when
        // StartCoroutine returns.
        yield break;
    }

    #region FindEvents
    public void FindChildEvents(TGEventElementEvent.EventType InEventType, List<TGEventElementEvent> Events)
    {
        // Pre-order depth-first: this element is checked first, then each child subtree. Matches
        // are appended to the caller's list, which is never cleared here.
        if ((this is TGEventElementEvent) &&
            ((TGEventElementEvent)this).type == InEventType)
        {
            Events.Add((TGEventElementEvent)this);
        }

        for (int i = 0; i < ChildElements.Count; i++)
        {
            ChildElements[i].FindChildEvents(InEventType, Events);
        }
    }
    #endregion

    #region AddConditions
    public void AddChildConditions()
    {
        // Only direct children register, with false passed through; deeper conditions are
        // registered when their own parent processes.
        foreach (var element in ChildElements)
        {
            if (element is TGEventElementCondition)
            {
                (element as TGEventElementCondition).CheckAndAddListenerCondition(false);
            }
        }
    }
    #endregion

    # region RemoveConditions
    public void RemoveConditions()
    {
        // Unregisters only this element, keyed by GetKey; its descendants keep their
        // registrations.
        if (this is TGEventElementCondition)
        {
            TGEventElementCondition condition = (this as TGEventElementCondition);
            TGEventManager.Instance.RemoveCondition(condition, condition.GetKey());
        }
    }

    public void RemoveAllConditions()
    {
        // Unregisters this element and every condition in its subtree.
        if (this is TGEventElementCondition)
        {
            TGEventElementCondition condition = (this as TGEventElementCondition);
            TGEventManager.Instance.RemoveCondition(condition, condition.GetKey());
        }
        for (int i = 0; i < ChildElements.Count; i++)
        {
            ChildElements[i].RemoveAllConditions();
        }
    }
    #endregion

    #region CheckConditionSatisfation
    public bool CheckAllConditionSatisfied()
    {
        // Reads the cached IsSatisfied of direct child conditions only; an element with no
        // condition children counts as satisfied.
        for (int i = 0; i < ChildElements.Count; i++)
        {
            TGEventElement element = ChildElements[i];
            TGEventElementCondition condition = element as TGEventElementCondition;
            if (condition != null)
            {
                if (condition.IsSatisfied == false)
                {
                    return false;
                }
            }
        }
        return true;
    }

    public bool CheckAllConditionSatisfiedForce()
    {
        for (int i = 0; i < ChildElements.Count; i++)
        {
            TGEventElement element = ChildElements[i];
            TGEventElementCondition condition = element as TGEventElementCondition;
            if (condition != null)
            {
                // Re-evaluates each condition instead of trusting the cache, and stops at the
                // first false, so later conditions are not evaluated.
                if (condition.CheckIsSatisfied() == false)
                {
                    return false;
                }
            }
        }
        return true;
    }
    #endregion
    #endregion Condition

    #region ElementInit
    /// <summary>
    /// Static and shared by every element: maps XML node names to element types.
    /// </summary>
    public static Dictionary<String, System.Type> ElementFactory = new Dictionary<string, Type>();
    #endregion

    #region PUBLIC_FUNCTION
    public virtual void Reset()
    {
        // Clears processed flags across the subtree; registered conditions are left as they are.
        EventProcessed = false;

        for (int i = 0; i < ChildElements.Count; i++)
        {
            ChildElements[i].Reset();
        }
    }

    #region Xml
    public override void ParseXml(System.Xml.XmlNode CurNode)
    {
        // Base parsing runs first. Then each child XML node whose name is registered becomes a
        // child element, and unknown names are skipped.
        base.ParseXml(CurNode);
        foreach (System.Xml.XmlNode pTemp in CurNode)
        {
            TGEventElement newElement = CreateElement(pTemp.Name);
            if (newElement == null) continue;

            // Context is copied before the child parses, so grandchildren inherit the same actor,
            // quest, layer and parent type.
            newElement.ParentElement = this;
            newElement.eventActor = eventActor;
            newElement.quest = quest;
            newElement.Layer = Layer;
            newElement.parentType = parentType;
            newElement.ParseXml(pTemp);

            ChildElements.Add(newElement);
        }

        // Index is read after the children, from this element's own values.
        Index = GetInt("Index", -1);
    }
    #endregion

    #region Values
    public override void AddValue(string key, string value)
    {
        // Overwrites or adds the value here, then pushes it into every descendant, replacing any
        // value they held under the same key.
        if (Values.ContainsKey(key) == true)
        {
            Values[key] = value;
        }
        else
        {
            Values.Add(key, value);
        }

        foreach (TGEventElement el in ChildElements)
        {
            el.AddValue(key, value);
        }
    }
    #endregion

    #region CheckCondition
    public IEnumerator CheckConditionStateUsingServerData()
    {
        // Immediate events fire before any condition is examined.
        ProcessEventImmediately();

        TGEventElementCondition ProsessedCondition = null;
        for (int i = 0; i < ChildElements.Count; i++)
        {
            TGEventElement childElement = ChildElements[i];
            var childConditionElement = childElement as TGEventElementCondition;

            if (childConditionElement != null)
            {
                // Only these condition types are re-checked: quest activated, finish quest, finish
                // progress, and the town, field and dungeon-field arrival types.
                if (childConditionElement.type == TGEventElementCondition.ConditionType.QuestActivated ||
                    childConditionElement.type == TGEventElementCondition.ConditionType.FinishQuest ||
                    childConditionElement.type ==
                    TGEventElementCondition.ConditionType.FinishProgress ||
                    childConditionElement.type == TGEventElementCondition.ConditionType.TownArrive ||
                    childConditionElement.type ==
                    TGEventElementCondition.ConditionType.FieldNodeArrive ||
                    childConditionElement.type ==
                    TGEventElementCondition.ConditionType.DungeonFieldNodeArrive)
                {
                    bool bIsConditionMatched = childConditionElement.CheckIsSatisfied();

                    if (bIsConditionMatched)
                        ProsessedCondition = childConditionElement;
                }
            }

            // The first match ends the scan. This subtree's registrations are removed, the match
            // is marked satisfied, its child conditions are registered, and the same replay
            // continues inside it. Removal must come first, because RemoveAllConditions covers the
            // match's children and would drop the new registrations.
            if (ProsessedCondition != null)
            {
                RemoveAllConditions();
                ProsessedCondition.IsSatisfied = true;
                ProsessedCondition.AddChildConditions();
                yield return
                    TGEventManager.Instance.StartCoroutine(
                        ProsessedCondition.CheckConditionStateUsingServerData());
                break;
            }
        }
    }
    #endregion
    #region ElementInit
    public static void AddType(String name, System.Type elementType)
    {
        TGLogHandler.DebugLog("AddType name = " + name);

        // The first registration of a name wins; later ones are ignored.
        if (ElementFactory.ContainsKey(name) == false)
        {
            ElementFactory.Add(name, elementType);
        }
    }
    public static TGEventElement CreateElement(string name)
    {
        if (ElementFactory.ContainsKey(name) == true)
        {
            // Builds an instance with the registered type's parameterless constructor; an
            // unregistered name gives null.
            return (TGEventElement)Activator.CreateInstance(ElementFactory[name]);
        }
        return null;
    }
    public static void AddFactoryFunctions()
    {
        AddType("Condition", System.Type.GetType("TGEventElementCondition"));
        AddType("Event", System.Type.GetType("TGEventElementEvent"));
        AddType("Indicator", System.Type.GetType("TGEventElementIndicator"));
    }
    #endregion
    #endregion

    public static long ComposeKey(int param1, int param2)
    {
        // param1 fills the high 32 bits and param2 is added below it: (2, 5) gives 2 × 4294967296
        // + 5 = 8589934597.
        return ((((long)param1) << 32) + param2);
    }
}
