/*
 * Runs one scripted step of a quest or event-actor script. Each instance holds a parsed row of
 * key/value settings and a step kind, and performs that kind either as a coroutine or at once.
 * ParseCSV or ParseXml let the base class fill the settings, then map the Type string to an
 * EventType through the static Types table, falling back to End. Execute is the coroutine path; a
 * caller yields on it and passes the following element, so dialog and narration steps can tell the
 * UI whether another line follows. ExecuteImmediately applies a subset of the kinds with no
 * waiting. Both read settings through the inherited getters and act on the owning quest when it is
 * set, otherwise on eventActor.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;

/// <summary>
/// Inherits the keyed settings, the quest and eventActor owners and ParentElement from
/// TGEventElement. The fields below add the step kind and the state of the one move request that
/// LoadField or LoadTown can have in flight.
/// </summary>
public class TGEventElementEvent : TGEventElement
{
    /// <summary>
    /// Step kinds, matched by their exact enum names in the Type column. End is also the fallback
    /// for an unknown or missing name. Execute has no case for TweenColor, AddFriend, FollowParty
    /// or End, so those steps finish there without doing anything; AddFriend and FollowParty act in
    /// ExecuteImmediately instead.
    /// </summary>
    public enum EventType
    {
        Delay,
        Dialog,
        SelectDialog,
        Balloon,
        Narration,
        SetActive,
        FadeIn,
        FadeOut,
        SetBattleForceAuto,

        ClearAllAlly,
        ClearAllEnemy,
        EventCharToBattleChar,
        LoadEventCharacter,
        LoadPrefab,
        ReleasePrefab,
        TweenColor,
        MoveToNode,
        ObjectMove,
        Zoom,
        StartMovie,
        EndMovie,
        PlayAnim,

        ActiveObject,
        ShowCharacters,
        LoadField,
        LoadTown,
        ChangeRot,
        SetValue,
        StartProgress,
        GotoProgress,
        ChangeBgm,
        PlaySoundEffect,
        PlaySoundVoice,
        ReqFieldMove,
        PlayADV,
        PlayCinematic,
        AddFriend,
        FollowParty,
        ShowQuestReward,
        StartStage,
        WarpFieldNode,
        ChangeSubAmbientColor,
        ChangeTimeOfDay,
        ChangeWeather,
        CallFunction,
        ToggleDefaultBGM,

        End
    }

    /// <summary>
    /// Set by ParseCSV or ParseXml and read by Execute and ExecuteImmediately. Other elements also
    /// read it when this element is handed to their Execute as nextElement, to decide whether a
    /// dialog or narration continues.
    /// </summary>
    public TGEventElementEvent.EventType type;

    /// <summary>
    /// Per-instance handshake flag for the move request. LoadField and LoadTown clear it before
    /// sending, OnGetMovePacket sets it on any answer, and the coroutine polls it once per frame,
    /// so the script cannot pass the request until an answer arrives.
    /// </summary>
    private bool getMovePacket = false;
    /// <summary>
    /// Result of the latest move answer. It is read only after getMovePacket has turned true, so
    /// its starting value never decides a scene change on its own.
    /// </summary>
    private bool movePacketOK = false;

    /// <summary>
    /// Maps each enum name to its value so parsing is one dictionary lookup. Keys come from
    /// ToString, so a Type string must match the enum name exactly, including case: "Dialog"
    /// parses, "dialog" becomes End. A kind added to the enum but not to this table would also
    /// parse as End.
    /// </summary>
    static private Dictionary<string, EventType> Types = new Dictionary<string, EventType>()
    {
        { EventType.Delay.ToString(), EventType.Delay },
        { EventType.Dialog.ToString(), EventType.Dialog },
        { EventType.SelectDialog.ToString(), EventType.SelectDialog },
        { EventType.Balloon.ToString(), EventType.Balloon},
        { EventType.Narration.ToString(), EventType.Narration},
        { EventType.SetActive.ToString(), EventType.SetActive},
        { EventType.FadeIn.ToString(), EventType.FadeIn},
        { EventType.FadeOut.ToString(), EventType.FadeOut},
        { EventType.SetBattleForceAuto.ToString(), EventType.SetBattleForceAuto},

        { EventType.ClearAllAlly.ToString(), EventType.ClearAllAlly },
        { EventType.ClearAllEnemy.ToString(), EventType.ClearAllEnemy },
        { EventType.EventCharToBattleChar.ToString(), EventType.EventCharToBattleChar },
        { EventType.LoadEventCharacter.ToString(), EventType.LoadEventCharacter },
        { EventType.LoadPrefab.ToString(), EventType.LoadPrefab},
        { EventType.ReleasePrefab.ToString(), EventType.ReleasePrefab},
        { EventType.TweenColor.ToString(), EventType.TweenColor },
        { EventType.MoveToNode.ToString(), EventType.MoveToNode },
        { EventType.ObjectMove.ToString(), EventType.ObjectMove},
        { EventType.Zoom.ToString(), EventType.Zoom },
        { EventType.StartMovie.ToString(), EventType.StartMovie },
        { EventType.EndMovie.ToString(), EventType.EndMovie },
        { EventType.PlayAnim.ToString(), EventType.PlayAnim },

        { EventType.ActiveObject.ToString(), EventType.ActiveObject},
        { EventType.ShowCharacters.ToString(), EventType.ShowCharacters},
        { EventType.LoadField.ToString(), EventType.LoadField},
        { EventType.LoadTown.ToString(), EventType.LoadTown},
        { EventType.ChangeRot.ToString(), EventType.ChangeRot},
        { EventType.SetValue.ToString(), EventType.SetValue},
        { EventType.StartProgress.ToString(), EventType.StartProgress},
        { EventType.GotoProgress.ToString(), EventType.GotoProgress},
        { EventType.ChangeBgm.ToString(), EventType.ChangeBgm},
        { EventType.PlaySoundEffect.ToString(), EventType.PlaySoundEffect},
        { EventType.PlaySoundVoice.ToString(), EventType.PlaySoundVoice},
        { EventType.ReqFieldMove.ToString(), EventType.ReqFieldMove},
        { EventType.PlayADV.ToString(), EventType.PlayADV},
        { EventType.PlayCinematic.ToString(), EventType.PlayCinematic},
        { EventType.AddFriend.ToString(), EventType.AddFriend},
        { EventType.FollowParty.ToString(), EventType.FollowParty},
        { EventType.ShowQuestReward.ToString(), EventType.ShowQuestReward},
        { EventType.StartStage.ToString(), EventType.StartStage},
        { EventType.WarpFieldNode.ToString(), EventType.WarpFieldNode},
        { EventType.ChangeSubAmbientColor.ToString(), EventType.ChangeSubAmbientColor},
        { EventType.ChangeTimeOfDay.ToString(), EventType.ChangeTimeOfDay},
        { EventType.ChangeWeather.ToString(), EventType.ChangeWeather},
        { EventType.CallFunction.ToString(), EventType.CallFunction},
        { EventType.ToggleDefaultBGM.ToString(), EventType.ToggleDefaultBGM},

        { EventType.End.ToString(), EventType.End }
    };

    public override void SetKey() { }

    public override void Reset()
    {
        base.Reset();
    }

    #region ReadFile
    /// <summary>
    /// The base call comes first because GetString reads the values it fills in. A row without a
    /// Type column yields the empty string, which is not a key in Types, so the step becomes End.
    /// </summary>
    public override void ParseCSV(Dictionary<string, string> elementsDict)
    {
        base.ParseCSV(elementsDict);

        string TypeStr = GetString("Type", string.Empty);
        if (Types.TryGetValue(TypeStr, out type) == false)
        {
            // 기본적으로 END 시킨다
            type = EventType.End;
        }
    }

    /// <summary>
    /// Same mapping as ParseCSV, written with ContainsKey and the indexer instead of TryGetValue;
    /// any given Type string ends up with the same kind either way.
    /// </summary>
    public override void ParseXml(XmlNode QuestElementXmlNode)
    {
        base.ParseXml(QuestElementXmlNode);

        string TypeStr = GetString("Type", string.Empty);
        if (Types.ContainsKey(TypeStr))
            type = Types[TypeStr];
        else
            type = EventType.End;
    }
    #endregion

    #region Quest
    /// <summary>
    /// Coroutine that performs one step. The caller yields on it, so every yield return inside
    /// holds the whole script until that wait ends, while work started through StartCoroutine
    /// without a yield runs on beside the script. nextElement may be null at the end of a script
    /// and is inspected only by Dialog, SelectDialog and Narration. Kinds without a case fall out
    /// of the switch and the coroutine ends on its first step.
    /// </summary>
    public IEnumerator Execute(TGEventElement nextElement)
    {
        switch (type)
        {
            // Pauses the script for Duration, handed to the shared wait helper; a missing Duration
            // reads as 0.
            case EventType.Delay:
                {
                    float Duration = GetFloat("Duration", 0);
                    yield return TGUtil.GetWaitForSeconds(Duration);
                }
                break;

            case EventType.Dialog:
                {
                    // True when the following element is also a Dialog or SelectDialog, so ShowMsg
                    // is told another line follows. A Narration or a non-event element next gives
                    // false, as does a null nextElement.
                    bool hasNextDialog = false;
                    if (nextElement != null && nextElement is TGEventElementEvent)
                    {
                        if (((nextElement as TGEventElementEvent).type == TGEventElementEvent.EventType.Dialog) ||
                           ((nextElement as TGEventElementEvent).type == TGEventElementEvent.EventType.SelectDialog))
                        {
                            hasNextDialog = true;
                        }
                    }

                    // Set false before ShowMsg so a plain line is shown with the close button
                    // allowed, in contrast to SelectDialog, which raises the flag for its choices.
                    TGWndOpenHelper.Instance.NoCloseButton = false;
                    // No choice callbacks are passed for a plain line. The wait that follows polls
                    // once per frame until the conversation window exists and CanShowNext reports
                    // true.
                    TGWndOpenHelper.Instance.ShowMsg(this, null, hasNextDialog);

                    // 메세지가 끝나길 대기한다.
                    while (TGUIConv.Instance == null
                               || TGUIConv.Instance.CanShowNext() == false)
                        yield return TGUtil.WaitForEndOfFrame;
                }
                break;

            case EventType.SelectDialog:
                {
                    // Same rule as Dialog: only a following Dialog or SelectDialog makes the
                    // window expect another line.
                    bool hasNextDialog = false;
                    if (nextElement != null && nextElement is TGEventElementEvent)
                    {
                        if (((nextElement as TGEventElementEvent).type == TGEventElementEvent.EventType.Dialog) ||
                           ((nextElement as TGEventElementEvent).type == TGEventElementEvent.EventType.SelectDialog))
                        {
                            hasNextDialog = true;
                        }
                    }

                    // Builds up to three choices from Param1 to Param3 and their matching
                    // Param1Value to Param3Value keys. A pair is skipped when either text is
                    // empty, so with Param1 and Param3 set and Param2 missing two choices are
                    // made. Each choice carries ParamN, the OnButtonSelect handler and
                    // ParamNValue; OnButtonSelect later stores the value it receives under this
                    // element's Key.
                    List<TGUIConv.ConvDlgCallback> Callbacks = new List<TGUIConv.ConvDlgCallback>();
                    // Runs for i = 1, 2 and 3 inclusive; a Param4 column is never read.
                    for (int i = 1; i <= 3; i++)
                    {
                        if (!string.IsNullOrEmpty(GetString("Param" + i, string.Empty))
                           && (!string.IsNullOrEmpty(GetString("Param" + i + "Value", string.Empty))))
                        {
                            Callbacks.Add(new TGUIConv.ConvDlgCallback(
                                                                      GetString("Param" + i, string.Empty),
                                                                      OnButtonSelect,
                                                                      GetString("Param" + i + "Value", string.Empty)));
                        }
                    }

                    // NoCloseButton is raised only for the time the choice window is open; after
                    // the wait it is cleared again on both the helper and the conversation
                    // instance.
                    TGWndOpenHelper.Instance.NoCloseButton = true;
                    TGWndOpenHelper.Instance.ShowMsg(this, Callbacks, hasNextDialog);

                    // 메세지가 끝나길 대기한다.
                    while (TGUIConv.Instance == null
                               || TGUIConv.Instance.CanShowNext() == false)
                        yield return TGUtil.WaitForEndOfFrame;

                    // Both flags are cleared after the wait so a later Dialog starts from the
                    // default. TGUIConv.Instance is non-null here because the loop above exits
                    // only once that instance exists.
                    TGWndOpenHelper.Instance.NoCloseButton = false;
                    TGUIConv.Instance.NoCloseButton = false;

                    // When eventActor is set, the parent element's OnValueChanged coroutine runs
                    // to its end before this step finishes; without an actor the step ends right
                    // after the window is released.
                    if (eventActor != null) yield return ParentElement.OnValueChanged();
                }
                break;

            // The speaker is looked up in priority order: a named event object from the quest,
            // else from the event actor; otherwise, during a battle, the character linked to the
            // SlotPosition slot. A non-empty EventObjectName wins even when its lookup returns
            // null, so SlotPosition is then not tried.
            case EventType.Balloon:
                {
                    // 말풍선 Position
                    string EventObjectName = GetString("EventObjectName", string.Empty);
                    string SlotPosition = GetString("SlotPosition", string.Empty);
                    GameObject eventCharObject = null;

                    if (!string.IsNullOrEmpty(EventObjectName))
                    {
                        if (quest != null)
                        {
                            eventCharObject = quest.GetQuestObject(EventObjectName);
                        }
                        else if (eventActor != null)
                        {
                            eventCharObject = eventActor.GetQuestObject(EventObjectName);
                        }
                    }
                    else if (!string.IsNullOrEmpty(SlotPosition) && TGBattle.Instance)
                    {
                        // GetSlotPosition parses the same SlotPosition key that was checked as a
                        // string just above.
                        TGBattleSlot slot = TGBattleSlotManager.Instance.GetSlot(GetSlotPosition("SlotPosition"));
                        if (slot && slot.LinkedCharacter)
                        {
                            eventCharObject = slot.LinkedCharacter.gameObject;
                        }
                    }

                    string narratorName = string.Empty;
                    TGCharResourceHandler CharResource = null;
                    // With a found character, the name and resources both come from it. Without
                    // one, CharTable is tried before NPCTable and only the name is taken, leaving
                    // CharResource null; if both lookups return null the name stays empty.
                    if (eventCharObject != null)
                    {
                        TGCharacterBase charBase = eventCharObject.GetComponent<TGCharacterBase>();
                        if (charBase != null)
                        {
                            CharResource = charBase.CharResource;
                            narratorName = charBase.CharacterTable.NameSID;
                        }
                    }
                    else
                    {
                        // A -1 default is passed to the table lookups unchanged when a column is
                        // absent; the null checks below decide which name, if any, is used.
                        int CharTableIdx = GetInt("CharTable", -1);
                        int NPCTableIdx = GetInt("NPCTable", -1);

                        TGCharsTable.Character CharTable = TGCharsTable.Instance.GetCharacter(CharTableIdx);
                        TGNpcsTable.NPC NPCTable = TGNpcsTable.Instance.GetNPC(NPCTableIdx);

                        if (CharTable != null)
                        {
                            narratorName = CharTable.NameSID;
                        }
                        else if (NPCTable != null)
                        {
                            narratorName = NPCTable.NameSID;
                        }
                    }

                    // StringIndex is passed through as text. The wait that follows checks once per
                    // frame, via yield return null, until the balloon instance exists and reports
                    // that it is no longer shown.
                    TGWndOpenHelper.Instance.ShowConvBalloon(CharResource, narratorName, GetString("StringIndex", string.Empty));

                    // 메세지가 끝나길 대기한다.
                    while (TGUIConv_Balloon.Instance == null
                               || TGUIConv_Balloon.Instance.IsShow())
                        yield return null;
                }
                break;

            case EventType.Narration:
                {
                    // Only a following Narration counts here; a Dialog or SelectDialog after a
                    // narration gives false, so the narration window is told no more lines follow.
                    bool hasNextNarration = false;
                    if (nextElement != null && nextElement is TGEventElementEvent)
                    {
                        if ((nextElement as TGEventElementEvent).type == TGEventElementEvent.EventType.Narration)
                        {
                            hasNextNarration = true;
                        }
                    }

                    // Narration has its own window and callback list, and this case does not touch
                    // NoCloseButton. The wait polls until the narration instance exists and
                    // CanShowNext is true.
                    TGWndOpenHelper.Instance.ShowNarrationMsg(this, null, hasNextNarration);

                    // 메세지가 끝나길 대기한다.
                    while (TGUIConv_Narration.Instance == null
                               || TGUIConv_Narration.Instance.CanShowNext() == false)
                        yield return TGUtil.WaitForEndOfFrame;
                }
                break;

            case EventType.SetActive:
                {
                    // Toggles the owning actor through its interface; Value defaults to false, so
                    // a step without Value hides the actor. Steps with no actor, or an actor
                    // without an interface, do nothing.
                    if (eventActor != null && eventActor != null && eventActor.EventActorInterface != null)
                        eventActor.EventActorInterface.SetActive(GetBool("Value", false));
                }
                break;

            case EventType.FadeIn:
                {
                    // The fade runs detached when there is nothing to wait for, meaning Duration
                    // and Delay both read exactly 0, or when Wait is false; otherwise the script
                    // holds until FadeEffectRoutine ends. Example: Duration 0.5, Delay 0 and no
                    // Wait column give Wait true, so the script waits for the fade.
                    float Duration = GetFloat("Duration", 0);
                    float Delay = GetFloat("Delay", 0);

                    if ((Duration == 0 && Delay == 0) || GetBool("Wait", true) == false)
                    {
                        TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.FadeEffectRoutine(this, true));
                    }
                    else
                        yield return TGEventManager.Instance.FadeEffectRoutine(this, true);
                }
                break;

            case EventType.FadeOut:
                {
                    // Delay is not read in this case, so only Duration exactly 0 or Wait false
                    // detaches the fade; a FadeOut with Duration 0 and a Delay still runs
                    // detached.
                    float Duration = GetFloat("Duration", 0);

                    if ((Duration == 0) || GetBool("Wait", true) == false)
                    {
                        TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.FadeEffectRoutine(this, false));
                    }
                    else
                        yield return TGEventManager.Instance.FadeEffectRoutine(this, false);
                }
                break;

            case EventType.SetBattleForceAuto:
                {
                    // Sets both the request flag and the current force-auto flag on the active
                    // battle; with no battle the step does nothing. ExecuteImmediately does the
                    // same thing.
                    if (TGBattle.Instance)
                    {
                        TGBattle.Instance.IsSetForceAuto = true;
                        TGBattle.Instance.IsForceAuto = true;
                    }
                }
                break;

            case EventType.ClearAllAlly:
                if (TGBattle.Instance)
                {
                    // m_allies holds one slot dictionary per party. Each is copied before walking
                    // it, so RemoveChar can change the original without invalidating the
                    // enumerator in use, since a Dictionary throws when changed during
                    // enumeration.
                    for (int chidx = 0; chidx < TGBattle.Instance.m_allies.Count; chidx++)
                    {
                        Dictionary<TGSlotPosition, TGBattleCharacter> allychars =
                            new Dictionary<TGSlotPosition, TGBattleCharacter>(TGBattle.Instance.m_allies[chidx]);

                        Dictionary<TGSlotPosition, TGBattleCharacter>.Enumerator iter = allychars.GetEnumerator();
                        while (iter.MoveNext())
                        {
                            if (iter.Current.Value != null)
                            {
                                // Each character is removed from the battle before being
                                // destroyed; empty slots holding null are skipped.
                                TGBattle.Instance.RemoveChar(iter.Current.Value);
                                iter.Current.Value.DestroyCharacter();
                            }
                        }
                    }

                    // UseMyParties is set false after the sweep, even when no ally was found.
                    TGBattle.Instance.UseMyParties = false;
                }
                break;

            case EventType.ClearAllEnemy:
                if (TGBattle.Instance)
                {
                    // m_enemies is a single slot dictionary, copied for the same reason as the
                    // ally dictionaries above.
                    Dictionary<TGSlotPosition, TGBattleCharacter> enemychars =
                        new Dictionary<TGSlotPosition, TGBattleCharacter>(TGBattle.Instance.m_enemies);

                    Dictionary<TGSlotPosition, TGBattleCharacter>.Enumerator iter = enemychars.GetEnumerator();
                    while (iter.MoveNext())
                    {
                        if (iter.Current.Value != null)
                        {
                            TGBattle.Instance.RemoveChar(iter.Current.Value);
                            iter.Current.Value.DestroyCharacter();
                        }
                    }

                    // UseAIParties is set false after the sweep, even when no enemy was found.
                    TGBattle.Instance.UseAIParties = false;
                }
                break;

            case EventType.EventCharToBattleChar:
                {
                    // Converts a named event character into a battle character, then removes the
                    // name from the owner's object list. A battle must be active, because
                    // TGBattle.Instance is dereferenced once the event character is found. The
                    // quest is preferred over the actor for both lookup and removal.
                    string EventObjectName = GetString("EventObjectName", string.Empty);

                    GameObject EventCharObject = null;
                    if (quest != null)
                    {
                        EventCharObject = quest.GetQuestObject(EventObjectName);
                    }
                    else if (eventActor != null)
                    {
                        EventCharObject = eventActor.GetQuestObject(EventObjectName);
                    }

                    if (EventCharObject != null)
                    {
                        TGEventCharacter eventChar = EventCharObject.GetComponent<TGEventCharacter>();
                        if (eventChar != null)
                        {
                            // The script waits for the battle to finish building the battle
                            // character from this event character and this element's settings.
                            yield return TGBattle.Instance.OnEventCharToBattleChar(eventChar, this);
                        }
                    }

                    // RemoveQuestObject is called with the name even when the lookup or the
                    // component check failed above.
                    if (quest != null)
                    {
                        quest.RemoveQuestObject(EventObjectName);
                    }
                    else if (eventActor != null)
                    {
                        eventActor.RemoveQuestObject(EventObjectName);
                    }
                }
                break;

            case EventType.LoadEventCharacter:
                {
                    if (TGBattle.Instance)
                    {
                        // In battle the SlotPosition text selects how the slot is chosen; when no
                        // slot results, the character is spawned freely like outside battle.
                        bool hasSlotPosition = false;
                        TGSlotPosition SlotPosition = new TGSlotPosition();

                        // "empty" walks Party1 slots from index 0 up to MaxSlots - 1 and stops at
                        // the first slot with no linked character; with slots 0 and 1 filled,
                        // index 2 is chosen. If every slot is occupied the loop ends on the last
                        // slot with hasSlotPosition still true, so the character is created there.
                        // With MaxSlots 0, hasSlotPosition stays false.
                        if (GetString("SlotPosition", string.Empty).Equals("empty"))
                        {
                            for (int Idx = 0; Idx < TGGlobal.MaxSlots; Idx++)
                            {
                                SlotPosition = TGBattleSlotManager.Instance.GetSlotByIndex(TGSlotPosition.BattleLocation.Party1, Idx);
                                TGBattleSlot BattleSlot = TGBattleSlotManager.Instance.GetSlot(SlotPosition);

                                hasSlotPosition = true;
                                if (BattleSlot.LinkedCharacter == null)
                                    break;
                            }
                        }
                        else if (GetString("SlotPosition", string.Empty).Equals("friend"))
                        {
                            // "friend" takes the friend slot index of the current party's
                            // formation within Party1 and removes any character already linked
                            // there before the new one is created in its place.
                            TGMasterInfos.PartyInfo partyInfo = TGMasterInfos.Instance.GetCurrentPartyInfo();
                            int curFormation = partyInfo.PartyFormation;

                            int friendslot = TGFormationsTable.Instance.GetFriendSlot(curFormation);
                            SlotPosition = TGBattleSlotManager.Instance.GetSlotByIndex(TGSlotPosition.BattleLocation.Party1, friendslot);
                            TGBattleSlot BattleSlot = TGBattleSlotManager.Instance.GetSlot(SlotPosition);
                            if (BattleSlot.LinkedCharacter != null)
                            {
                                TGBattle.Instance.RemoveChar(BattleSlot.LinkedCharacter);
                            }

                            hasSlotPosition = true;
                        }
                        else if (HasValue("SlotPosition"))
                        {
                            // Any other SlotPosition value that is present is parsed as a concrete
                            // slot by GetSlotPosition.
                            SlotPosition = GetSlotPosition("SlotPosition");
                            hasSlotPosition = true;
                        }

                        if (hasSlotPosition)
                        {
                            // CharTable defaults to -1 and is passed on as is; the script waits
                            // for the battle's creation coroutine.
                            yield return TGBattle.Instance.CreateEventCharacter(SlotPosition, GetInt("CharTable", -1), this);
                        }
                        else
                        {
                            // Without a slot the shared event character prefab is instantiated,
                            // given this element as its settings, put on the Character layer and
                            // registered and placed by AddEventObject. The loop then waits until
                            // the character has its CharResource, or until it is destroyed, since
                            // a destroyed component compares false.
                            GameObject EventObj = GameObject.Instantiate(TGLoader.Load("TogData/Common/EventCharacter", "prf")) as GameObject;

                            TGEventCharacter eventCharacter = EventObj.GetComponent<TGEventCharacter>();
                            eventCharacter.EventValues = this;
                            EventObj.layer = LayerMask.NameToLayer("Character");
                            yield return AddEventObject(EventObj);

                            while (eventCharacter && eventCharacter.CharResource == null)
                                yield return null;
                        }
                    }
                    else
                    {
                        // Outside a battle this prefab path is taken in every case, so
                        // SlotPosition has no effect on where the character is created here.
                        GameObject EventObj = GameObject.Instantiate(TGLoader.Load("TogData/Common/EventCharacter", "prf")) as GameObject;

                        TGEventCharacter eventCharacter = EventObj.GetComponent<TGEventCharacter>();
                        eventCharacter.EventValues = this;
                        EventObj.layer = LayerMask.NameToLayer("Character");
                        yield return AddEventObject(EventObj);

                        while (eventCharacter && eventCharacter.CharResource == null)
                            yield return null;
                    }
                }
                break;

            case EventType.LoadPrefab:
                {
                    // Awaits LoadAsync on the loader before calling the synchronous Load with the
                    // same name and kind "prf". If Load still returns null no object is created
                    // and the step ends without an error.
                    string PrefabName = GetString("PrefabName", string.Empty);

                    yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync(PrefabName, "prf"));

                    GameObject EventPrefab = TGLoader.Load(PrefabName, "prf") as GameObject;
                    if (EventPrefab != null)
                    {
                        GameObject EventObj = GameObject.Instantiate(EventPrefab);

                        // The new instance is registered under EventObjectName and placed by
                        // AddEventObject, which reads the same element's position settings.
                        yield return AddEventObject(EventObj);
                    }
                }
                break;

            case EventType.ReleasePrefab:
                {
                    // Removes the object registered under EventObjectName from the quest, else
                    // from the actor; nothing is loaded or instantiated here.
                    string EventObjectName = GetString("EventObjectName", string.Empty);

                    if (quest != null)
                    {
                        quest.RemoveQuestObject(EventObjectName);
                    }
                    else if (eventActor != null)
                    {
                        eventActor.RemoveQuestObject(EventObjectName);
                    }
                }
                break;

            case EventType.MoveToNode:
                {
                    // Sets the main character's Location to NodeIndex, then waits per frame. The
                    // wait differs by scene: the field waits for the ReservedNodes queue to empty,
                    // the town waits until IsMoving clears. In any other scene the step does
                    // nothing.
                    if (TGSceneManager.Instance.GetCurrentScene() == TGSceneManager.TGScene.TG_FIELD)
                    {
                        TGField.Instance.MainCharacter.Location = GetInt("NodeIndex", -1);
                        while (TGField.Instance.MainCharacter.ReservedNodes.Count > 0)
                            yield return TGUtil.WaitForEndOfFrame;
                    }
                    else if (TGSceneManager.Instance.GetCurrentScene() == TGSceneManager.TGScene.TG_TOWN)
                    {
                        TGTown.Instance.MainCharacter.Location = GetInt("NodeIndex", -1);
                        while (TGTown.Instance.MainCharacter.IsMoving)
                            yield return TGUtil.WaitForEndOfFrame;
                    }
                }
                break;

            case EventType.ObjectMove:
                {
                    // Runs the movement on the event manager and waits for it; whether ObjectMove
                    // itself holds until the move ends depends on its own Wait settings.
                    yield return TGEventManager.Instance.StartCoroutine(ObjectMove());
                }
                break;

            case EventType.Zoom:
                {
                    float ZoomValue = GetFloat("Value", 0);
                    float Duration = GetFloat("Duration", 0);
                    // Curve must name a UITweener.Method member and defaults to Linear; Enum.Parse
                    // throws on any other name.
                    UITweener.Method Method = (UITweener.Method)Enum.Parse(typeof(UITweener.Method), GetString("Curve", "Linear"));

                    // The main camera is tweened to the position (0, 0, Value - 100); Value 40
                    // moves it to z -60, and a missing Value moves it to z -100. The tween follows
                    // game time because ignoreTimeScale is false.
                    UITweener tweener = TweenPosition.Begin(Camera.main.gameObject, Duration, new Vector3(0, 0, ZoomValue - 100));
                    tweener.ignoreTimeScale = false;
                    tweener.method = Method;

                    // Wait defaults to false in this case; with it true the script sleeps for
                    // Duration instead of watching the tween itself.
                    if (GetBool("Wait", false))
                        yield return TGUtil.GetWaitForSeconds(Duration);
                }
                break;

            case EventType.StartMovie:
                {
                    // Wait defaults to true; with false the UI transition runs detached on the
                    // event manager and the script continues at once.
                    if (GetBool("Wait", true) == true)
                        yield return StartMovie();
                    else
                        TGEventManager.Instance.StartCoroutine(StartMovie());
                }
                break;

            case EventType.EndMovie:
                {
                    // EndMovie is always awaited, so the script holds through its 0.3 second pause
                    // outside battle.
                    yield return EndMovie();
                }
                break;

            case EventType.PlayAnim:
                {
                    // Target priority: EventObjectName from the quest or the actor, then
                    // ObjectName found through FindObject, optionally under ParentObjectName, then
                    // the battle slot. If none is found the step ends at once.
                    string ObjectName = GetString("ObjectName", string.Empty);
                    string EventObjectName = GetString("EventObjectName", string.Empty);
                    string AniName = GetString("AniName", string.Empty);
                    string ParentObjectName = GetString("ParentObjectName", string.Empty);
                    string SlotPosition = GetString("SlotPosition", string.Empty);
                    bool IsLoop = GetBool("IsLoop", false);

                    GameObject animObject = null;
                    if (!string.IsNullOrEmpty(EventObjectName))
                    {
                        if (quest != null)
                        {
                            animObject = quest.GetQuestObject(EventObjectName);
                        }
                        else if (eventActor != null)
                        {
                            animObject = eventActor.GetQuestObject(EventObjectName);
                        }
                    }
                    else if (!string.IsNullOrEmpty(ObjectName))
                    {
                        animObject = FindObject(ObjectName, ParentObjectName);
                    }
                    else if (!string.IsNullOrEmpty(SlotPosition) && TGBattle.Instance)
                    {
                        TGBattleSlot slot = TGBattleSlotManager.Instance.GetSlot(GetSlotPosition("SlotPosition"));
                        if (slot && slot.LinkedCharacter)
                        {
                            animObject = slot.LinkedCharacter.gameObject;
                        }
                    }


                    if (animObject == null)
                        yield break;

                    // The player is chosen in order: an event character searched in children, a
                    // battle character on the object itself, an Animator in children, then a
                    // legacy Animation. Each path honours Wait, which defaults to true.
                    TGEventCharacter eventCharacter = animObject.GetComponentInChildren<TGEventCharacter>();
                    if (eventCharacter)
                    {
                        eventCharacter.PlayAnimation(AniName, IsLoop);

                        if (GetBool("Wait", true))
                        {
                            // Waits once per frame while the event character still reports AniName
                            // as playing.
                            while (eventCharacter.IsPlayingAnimation(AniName))
                                yield return TGUtil.WaitForEndOfFrame;
                        }
                    }
                    else
                    {
                        TGBattleCharacter battleCharacter = animObject.GetComponent<TGBattleCharacter>();
                        if (battleCharacter != null)
                        {
                            battleCharacter.PlayAnimation(AniName, IsLoop);

                            if (GetBool("Wait", true))
                            {
                                // Waits once per frame while the battle character still reports
                                // AniName as playing.
                                while (battleCharacter.IsPlayingAnimation(AniName))
                                    yield return TGUtil.WaitForEndOfFrame;
                            }
                        }
                        else
                        {
                            Animator animator = animObject.GetComponentInChildren<Animator>();
                            if (animator)
                            {
                                // The Animator is enabled before playing, and the state is
                                // restarted on layer 0 at normalized time 0. The wait ends when
                                // normalizedTime reaches 1, which is one full pass of the clip
                                // even for a looping state.
                                animator.enabled = true;
                                animator.Play(AniName, 0, 0.0f);
                                if (GetBool("Wait", true))
                                {
                                    while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
                                        yield return TGUtil.WaitForEndOfFrame;
                                }
                            }
                            else
                            {
                                // Last fallback: the object needs a legacy Animation in its
                                // children with a clip named AniName, and the wait is that clip's
                                // length in seconds.
                                Animation animation = animObject.GetComponentInChildren<Animation>();
                                animation.Play(AniName);
                                if (GetBool("Wait", true))
                                {
                                    yield return TGUtil.GetWaitForSeconds(animation.GetClip(AniName).length);
                                }
                            }
                        }
                    }

                }
                break;

            case EventType.ActiveObject:
                {
                    // There are three ways to name the target: EventActorType with EventActorName
                    // toggles an event actor through its interface; EventObjectName takes a quest
                    // object; ObjectName uses FindObject. The actor path leaves ActiveObject null,
                    // so the block after these branches runs only for the other two.
                    string ObjectName = GetString("ObjectName", string.Empty);
                    string ParentObjectName = GetString("ParentObjectName", string.Empty);

                    string EventObjectName = GetString("EventObjectName", string.Empty);
                    string EventActorTypeStr = GetString("EventActorType", string.Empty);
                    string EventActorName = GetString("EventActorName", string.Empty);

                    GameObject ActiveObject = null;
                    if (!string.IsNullOrEmpty(EventActorTypeStr))
                    {
                        TGEventActor.EventActorType EventActorType = TGEventActor.EventActorType.End;
                        // The type is found by comparing the text with the names of enum values 0
                        // to 11, stopping at the first match; no match leaves End and the step
                        // does nothing.
                        for (int EndIdx = 0; EndIdx < 12; EndIdx++)
                        {
                            if (EventActorTypeStr == ((TGEventActor.EventActorType)EndIdx).ToString())
                            {
                                EventActorType = (TGEventActor.EventActorType)EndIdx;
                                break;
                            }
                        }

                        if (EventActorType == TGEventActor.EventActorType.End)
                        {
                            ActiveObject = null;
                        }
                        else
                        {
                            // The actor key is built by ComposeKey from the string hash of
                            // EventActorName and 0; this key has to match the one the manager used
                            // when the actor was stored.
                            long Key = ComposeKey(EventActorName.GetHashCode(), 0);

                            TGEventActor curEventActor = TGEventManager.Instance.GetEventActor(EventActorType, Key);
                            if (curEventActor.EventActorInterface != null)
                            {
                                curEventActor.EventActorInterface.SetActive(GetBool("Value", false));
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(EventObjectName))
                    {
                        // This path reads from the quest alone, so it needs a quest-owned element.
                        ActiveObject = quest.GetQuestObject(EventObjectName);
                    }
                    else if (!string.IsNullOrEmpty(ObjectName))
                    {
                        ActiveObject = FindObject(ObjectName, ParentObjectName);
                    }

                    if (ActiveObject)
                    {
                        ActiveObject.SetActive(GetBool("Value", false));
                        // When a quest hides a named scene object, the object is recorded in
                        // DeactivateByEvents so FindObject can still return it later, because
                        // GameObject.Find does not see inactive objects; showing it again drops
                        // the record. Objects named through EventObjectName leave ObjectName empty
                        // and are not recorded.
                        if (ObjectName != string.Empty && quest != null)
                        {
                            if (GetBool("Value", false) == false)
                            {
                                if (quest.DeactivateByEvents.ContainsKey(ObjectName) == false)
                                    quest.DeactivateByEvents.Add(ObjectName, ActiveObject);
                            }
                            else
                            {
                                if (quest.DeactivateByEvents.ContainsKey(ObjectName))
                                    quest.DeactivateByEvents.Remove(ObjectName);
                            }
                        }
                    }
                }
                break;

            case EventType.ShowCharacters:
                {
                    // An empty CharType means All. The global ShowCharacters flag is set whatever
                    // the scene, and a CharType other than All or MainCharacter changes only that
                    // flag. The field is checked before the town when both exist.
                    bool bShow = GetBool("Value", false);
                    string CharType = GetString("CharType", string.Empty);
                    if (string.IsNullOrEmpty(CharType))
                        CharType = "All";

                    TGGlobal.ShowCharacters = bShow;

                    if (TGField.Instance)
                    {
                        if (CharType.Equals("All"))
                        {
                            if (TGField.Instance.MainCharacter)
                            {
                                TGField.Instance.MainCharacter.gameObject.SetActive(bShow);
                                TGField.Instance.MainCharacter.CharacterUI.SetActive(bShow);
                            }

                            // Every other user character in the field is toggled together with its
                            // CharacterUI.
                            foreach (KeyValuePair<long, TGFieldCharacter> iter in TGField.Instance.UserCharacters)
                            {
                                iter.Value.gameObject.SetActive(bShow);
                                iter.Value.CharacterUI.SetActive(bShow);
                            }

                            // Node-display characters may also carry a Prison object and a
                            // CharacterUI; each of those is toggled only when present.
                            foreach (KeyValuePair<int, TGFieldCharacter> iter in TGField.Instance.NodeDispCharacters)
                            {
                                iter.Value.gameObject.SetActive(bShow);
                                if (iter.Value.Prison)
                                    iter.Value.Prison.SetActive(bShow);
                                if (iter.Value.CharacterUI)
                                    iter.Value.CharacterUI.SetActive(bShow);
                            }
                        }
                        else if (CharType.Equals("MainCharacter"))
                        {
                            // MainCharacter toggles the main character's object alone; its
                            // CharacterUI keeps its current state.
                            TGField.Instance.MainCharacter.gameObject.SetActive(bShow);
                        }
                    }
                    else if (TGTown.Instance)
                    {
                        if (CharType.Equals("All"))
                        {
                            if (TGTown.Instance.MainCharacter)
                            {
                                TGTown.Instance.MainCharacter.gameObject.SetActive(bShow);
                                TGTown.Instance.MainCharacter.CharacterUI.SetActive(bShow);
                            }

                            // In the town, user characters' UI is toggled only when present, and
                            // NPC characters follow in the next loop.
                            foreach (KeyValuePair<long, TGTownCharacter> iter in TGTown.Instance.UserCharacters)
                            {
                                iter.Value.gameObject.SetActive(bShow);
                                if (iter.Value.CharacterUI)
                                    iter.Value.CharacterUI.SetActive(bShow);
                            }

                            foreach (KeyValuePair<int, TGTownCharacter> iter in TGTown.Instance.NPCCharacters)
                            {
                                iter.Value.gameObject.SetActive(bShow);
                                if (iter.Value.CharacterUI)
                                    iter.Value.CharacterUI.SetActive(bShow);
                            }
                        }
                        else if (CharType.Equals("MainCharacter"))
                        {
                            TGTown.Instance.MainCharacter.gameObject.SetActive(bShow);
                        }
                    }
                }
                break;

            case EventType.LoadField:
                {
                    // Acts only when a town exists; elsewhere the step ends without moving. The
                    // destination field and node are written into the location info before
                    // SendMovePacket is called on that same instance, and IsInTown is cleared for
                    // the field.
                    int FieldIndex = GetInt("FieldIndex", -1);
                    int UserPos = GetInt("UserPos", -1);

                    if (TGTown.Instance)
                    {
                        TGMasterLocationInfo.Instance.CurFieldIndex = FieldIndex;
                        TGMasterLocationInfo.Instance.CurFieldNodeIndex = UserPos;
                        TGMasterLocationInfo.Instance.IsInTown = false;

                        // The flag is reset before sending. OnGetMovePacket sets it on any
                        // answer; the scene changes only when the move succeeded.
                        getMovePacket = false;
                        TGMasterLocationInfo.Instance.SendMovePacket(OnGetMovePacket);

                        while (!getMovePacket)
                        {
                            yield return TGUtil.WaitForEndOfFrame;
                        }
                        if (!movePacketOK)
                            yield break;

                        // The scene transition runs detached on the scene manager, and
                        // onReqChangeSceneOnBattle is set right after it starts.
                        TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_FIELD));

                        TGMasterLocationInfo.Instance.onReqChangeSceneOnBattle = true;
                    }
                }
                break;

            case EventType.LoadTown:
                {
                    // This case runs whatever the current scene is. TownGridPos gives two grid
                    // coordinates, which ComposePos combines before ComposeTownNodeIndex wraps
                    // them with 0 as its first argument; TownIndex is stored as the field node
                    // index.
                    int FieldIndex = GetInt("FieldIndex", -1);
                    int TownIndex = GetInt("TownIndex", -1);
                    int[] TownGridPos = GetTownGridPos("TownGridPos");

                    TGMasterLocationInfo.Instance.CurFieldIndex = FieldIndex;
                    TGMasterLocationInfo.Instance.CurFieldNodeIndex = TownIndex;
                    TGMasterLocationInfo.Instance.CurTownNodeIndex = TGMasterLocationInfo.ComposeTownNodeIndex(
                        0, TGNavGridHelper.ComposePos(TownGridPos[0], TownGridPos[1]));
                    TGMasterLocationInfo.Instance.IsInTown = true;
                    TGMasterLocationInfo.Instance.SetTownPosFromQuest = true;

                    // Same handshake as LoadField: reset the flag, send, poll once per frame, and
                    // end the step without a transition if the answer failed.
                    getMovePacket = false;
                    TGMasterLocationInfo.Instance.SendMovePacket(OnGetMovePacket);

                    while (!getMovePacket)
                    {
                        yield return TGUtil.WaitForEndOfFrame;
                    }
                    if (!movePacketOK)
                        yield break;

                    TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_TOWN));
                }
                break;

            case EventType.ChangeRot:
                {
                    // EventObjectName takes priority; otherwise ObjectName goes through FindObject
                    // with no parent.
                    string ObjectName = GetString("ObjectName", string.Empty);
                    string EventObjectName = GetString("EventObjectName", string.Empty);

                    GameObject t_gameObject = null;
                    if (EventObjectName != string.Empty)
                    {
                        if (quest != null)
                        {
                            t_gameObject = quest.GetQuestObject(EventObjectName);
                        }
                        else if (eventActor != null)
                        {
                            t_gameObject = eventActor.GetQuestObject(EventObjectName);
                        }
                    }
                    else
                    {
                        t_gameObject = FindObject(ObjectName);
                    }

                    if (t_gameObject)
                    {
                        if (t_gameObject.GetComponent<TGEventCharacter>())
                        {
                            TGEventCharacter eventCharacter = t_gameObject.GetComponent<TGEventCharacter>();
                            // An event character takes Rot as a count of quarter turns, truncated:
                            // Rot 180 gives Rotation 2, Rot 135 gives 1, and a missing Rot gives
                            // 0.
                            eventCharacter.Rotation = (int)(GetFloat("Rot", 0) / 90);
                        }
                        else
                        {
                            // Any other object gets Rot as its local Y angle in degrees, keeping
                            // its current local X and Z angles.
                            Quaternion OriRot = t_gameObject.transform.localRotation;
                            t_gameObject.transform.localRotation = Quaternion.Euler(OriRot.eulerAngles.x,
                                                                                         GetFloat("Rot", 0),
                                                                                         OriRot.eulerAngles.z);
                        }
                    }
                }
                break;

            case EventType.SetValue:
                {
                    // With TargetActorType set, Key and Value go to another actor found by type
                    // and the integer TargetActorKey; otherwise they go to this element's quest,
                    // then to its actor. TargetActorKey defaults to -1 and is widened to long for
                    // the lookup.
                    string TargetActorTypeStr = GetString("TargetActorType", string.Empty);
                    int TargetActorKey = GetInt("TargetActorKey", -1);
                    if (TargetActorTypeStr != string.Empty)
                    {
                        TGEventActor.EventActorType curType = TGEventActor.EventActorType.End;
                        // This scan over values 0 to 11 has no break, so it keeps going after a
                        // match; the last matching index is kept.
                        for (int EndIdx = 0; EndIdx < 12; EndIdx++)
                        {
                            if (((TGEventActor.EventActorType)EndIdx).ToString() == TargetActorTypeStr)
                            {
                                curType = (TGEventActor.EventActorType)EndIdx;
                            }
                        }

                        if (curType != TGEventActor.EventActorType.End)
                        {
                            TGEventActor TmpEventActor = TGEventManager.Instance.GetEventActor(curType, (long)TargetActorKey);
                            if (TmpEventActor != null)
                                TmpEventActor.AddValue(GetString("Key", string.Empty), GetString("Value", string.Empty));
                        }
                    }
                    else if (quest != null)
                    {
                        quest.AddValue(GetString("Key", string.Empty), GetString("Value", string.Empty));
                    }
                    else if (eventActor != null)
                    {
                        eventActor.AddValue(GetString("Key", string.Empty), GetString("Value", string.Empty));
                    }
                }
                break;

            case EventType.StartProgress:
                {
                    // A quest-owned step starts ProgressIndex on its own quest. An actor-owned
                    // step looks up QuestIndex and starts the progress only when that quest is
                    // already progressing.
                    if (quest != null)
                        yield return quest.StartProgress(GetInt("ProgressIndex", -1));
                    else if (eventActor != null)
                    {
                        TGQuest tmpQuest = TGEventManager.Instance.GetQuest(GetInt("QuestIndex", -1));
                        if (tmpQuest.IsProgressing())
                            yield return tmpQuest.StartProgress(GetInt("ProgressIndex", -1));
                    }
                }
                break;

            case EventType.GotoProgress:
                {
                    // Same owner split as StartProgress, but ChangeProgress is called instead.
                    if (quest != null)
                        yield return quest.ChangeProgress(GetInt("ProgressIndex", -1));
                    else if (eventActor != null)
                    {
                        TGQuest tmpQuest = TGEventManager.Instance.GetQuest(GetInt("QuestIndex", -1));
                        if (tmpQuest.IsProgressing())
                            yield return tmpQuest.ChangeProgress(GetInt("ProgressIndex", -1));
                    }
                }
                break;

            case EventType.ChangeBgm:
                {
                    // A BGMIndex of -1, or a missing value, switches back to the default music
                    // instead of changing tracks.
                    int BGMIndex = GetInt("BGMIndex", -1);
                    if (BGMIndex != -1)
                        TGSoundManager.Instance.ChangeBGM(BGMIndex);
                    else
                        TGSoundManager.Instance.PlayDefaultBGM();
                }
                break;

            case EventType.PlaySoundEffect:
                {
                    // A missing SoundIndex skips the whole step, delay included. A positive
                    // SoundDelay holds the script before the sound plays, so it also delays every
                    // later step; the sound is played under the "Quest" group.
                    int SoundIndex = GetInt("SoundIndex", -1);
                    if (SoundIndex != -1)
                    {
                        float SoundDelay = GetFloat("SoundDelay", 0);

                        if (SoundDelay > 0)
                        {
                            yield return TGUtil.GetWaitForSeconds(SoundDelay);
                        }

                        TGSoundManager.Instance.PlaySound("Quest", SoundIndex);
                    }
                }
                break;

            case EventType.PlaySoundVoice:
                {
                    // Both CharacterIndex and VoiceIndex must be set, or the step is skipped,
                    // delay included; SoundDelay behaves as for PlaySoundEffect.
                    int ChracterIndex = GetInt("CharacterIndex", -1);
                    int VoiceIndex = GetInt("VoiceIndex", -1);
                    if (ChracterIndex != -1 && VoiceIndex != -1)
                    {
                        float SoundDelay = GetFloat("SoundDelay", 0);

                        if (SoundDelay > 0)
                        {
                            yield return TGUtil.GetWaitForSeconds(SoundDelay);
                        }

                        TGSoundManager.Instance.PlayVoice(ChracterIndex, VoiceIndex);
                    }
                }
                break;

            case EventType.CallFunction:
                {
                    // Class is resolved with Type.GetType and the first loaded object of that type
                    // is looked up. With Wait, Method is started by name as a coroutine with the
                    // quest as argument and the script waits for it; without Wait, SendMessage
                    // calls it at once with the quest. If no MonoBehaviour is found, the step does
                    // nothing.
                    string ClassType = GetString("Class", string.Empty);
                    string Method = GetString("Method", string.Empty);
                    bool NeedWait = GetBool("Wait", false);

                    UnityEngine.Object targetObject = GameObject.FindObjectOfType(System.Type.GetType(ClassType));
                    if (targetObject as MonoBehaviour)
                    {
                        if (NeedWait)
                        {
                            yield return (targetObject as MonoBehaviour).StartCoroutine(Method, quest);
                        }
                        else
                        {
                            (targetObject as MonoBehaviour).SendMessage(Method, quest);
                        }
                    }
                }
                break;

            case EventType.ReqFieldMove:
                {
                    // Raises the handler's ReqFieldMove flag, sends a field move from the current
                    // field to DestField and DestFieldNode, and waits once per frame until the
                    // response handler lowers the flag. Here the request is sent even when
                    // DestField equals the current field.
                    int DestField = GetInt("DestFieldIndex", -1);
                    int DestFieldNode = GetInt("DestFieldNodeIndex", -1);

                    TGWWWPacketHandler.Instance.ReqFieldMove = true;
                    TGWWW.Instance.RequestHttp(new TGPacketFieldMove(TGMasterLocationInfo.Instance.CurFieldIndex, DestField, DestFieldNode), TGWWWPacketHandler.Instance.OnResponseFieldMove, false);

                    while (TGWWWPacketHandler.Instance.ReqFieldMove)
                    {
                        yield return TGUtil.WaitForEndOfFrame;
                    }
                }
                break;

            case EventType.PlayADV:
                {
                    // RestoreBGM defaults to true and is passed to the ADV player; the script
                    // waits for the whole ADV coroutine, run on the event manager.
                    yield return TGEventManager.Instance.StartCoroutine(TGADVSystem.Instance.PlayADVCoroutine(GetString("ADVName", string.Empty), GetBool("RestoreBGM", true)));
                }
                break;

            case EventType.PlayCinematic:
                {
                    string CinematicFilename = GetString("CinematicFilename", string.Empty);
                    // The script waits until the cinematic named by CinematicFilename has finished
                    // playing.
                    yield return TGEventManager.Instance.StartCoroutine(TGCinematicManager.Instance.PlayCinematicRoutine(CinematicFilename));
                }
                break;

            case EventType.StartStage:
                {
                    // A stage start is sent when no request is pending or when no battle info
                    // exists; it is skipped only when both a request is pending and battle info is
                    // present. The stage and dungeon IDs are stored on the location info and
                    // passed as the first two packet arguments, with -1 and 3 as the rest.
                    if (TGWWWPacketHandler.Instance.ReqStageStart == false || TGStageInfos.Instance.HasBattleInfo() == false)
                    {
                        TGWWWPacketHandler.Instance.ReqStageStart = true;
                        TGMasterLocationInfo.Instance.StageID = GetInt("StageIndex", -1);
                        TGMasterLocationInfo.Instance.DungeonID = GetInt("DungeonIndex", -1);

                        // The current event friend is cleared before the request is sent.
                        TGUserManager.Instance.CurrentEventFriend = null;
                        TGWWW.Instance.RequestHttp(new TGPacketStageStart(TGMasterLocationInfo.Instance.StageID, TGMasterLocationInfo.Instance.DungeonID, -1,
                                                                            3), TGWWWPacketHandler.Instance.OnResponseStageStart, false);

                        while (TGWWWPacketHandler.Instance.ReqStageStart)
                        {
                            yield return TGUtil.WaitForEndOfFrame;
                        }

                        // Set once the response handler has lowered ReqStageStart, after the wait
                        // above.
                        TGMasterLocationInfo.Instance.onReqChangeSceneOnBattle = true;
                    }
                }
                break;
            case EventType.WarpFieldNode:
                {
                    // Only rewrites the stored field node index; no movement and no packet happen
                    // in this step.
                    int NodeIndex = GetInt("NodeIndex", -1);
                    TGMasterLocationInfo.Instance.CurFieldNodeIndex = NodeIndex;
                }
                break;
            case EventType.ChangeSubAmbientColor:
                {
                    // With Duration above 0, the global shader color starts at StartColor and is
                    // lerped toward SubAmbientColor by elapsed time over Duration once per frame.
                    // With Duration 2 and 0.5 seconds elapsed, the blend factor is 0.25.
                    float Duration = GetFloat("Duration", 0f);
                    Color newColor = GetColor("SubAmbientColor");
                    Color StartColor = GetColor("StartColor");

                    if (Duration > 0)
                    {
                        Shader.SetGlobalColor("SubAmbientColor", StartColor);

                        // Time.deltaTime is added after each frame's yield, so the first frame
                        // uses factor 0 and shows StartColor.
                        for (float processedTime = 0; processedTime < Duration; processedTime += Time.deltaTime)
                        {
                            Shader.SetGlobalColor("SubAmbientColor", Color.Lerp(StartColor, newColor, (processedTime / Duration)));
                            yield return TGUtil.WaitForEndOfFrame;
                        }
                        // The target is set exactly after the loop, since the last frame in the
                        // loop stops short of factor 1.
                        Shader.SetGlobalColor("SubAmbientColor", newColor);
                    }
                    else
                    {
                        // A zero or negative Duration sets the target at once and ignores
                        // StartColor.
                        Shader.SetGlobalColor("SubAmbientColor", newColor);
                    }
                }
                break;

            case EventType.ChangeTimeOfDay:
                {
                    // Value is compared with the names of TimeOfDay values 0, 1 and 2; a match
                    // sets that time of day, and anything else, empty included, clears it.
                    string newTOD = GetString("Value", string.Empty);

                    bool IsSet = false;
                    for (int i = 0; i <= 2; i++)
                    {
                        if (((TGEnvSystem.TimeOfDay)i).ToString().Equals(newTOD))
                        {
                            TGEnvSystem.Instance.SetTOD((TGEnvSystem.TimeOfDay)i);
                            IsSet = true;
                            break;
                        }
                    }

                    if (IsSet == false)
                    {
                        TGEnvSystem.Instance.ClearTOD();
                    }
                }
                break;

            case EventType.ChangeWeather:
                {
                    // Same rule for Weather values 0, 1 and 2: a match sets the weather, any other
                    // text clears it.
                    string newWeather = GetString("Value", string.Empty);

                    bool IsSet = false;
                    for (int i = 0; i <= 2; i++)
                    {
                        if (((TGEnvSystem.Weather)i).ToString().Equals(newWeather))
                        {
                            TGEnvSystem.Instance.SetWeather((TGEnvSystem.Weather)i);
                            IsSet = true;
                            break;
                        }
                    }

                    if (IsSet == false)
                    {
                        TGEnvSystem.Instance.ClearWeather();
                    }
                }
                break;

            case EventType.ToggleDefaultBGM:
                {
                    // IsOn defaults to false, so a step without IsOn turns the default music off.
                    TGSoundManager.Instance.DegaultBGMOn = GetBool("IsOn", false);
                }
                break;
            case EventType.ShowQuestReward:
                {
                    // Acts for quest-owned steps alone: shows the completion window for this
                    // quest, then waits once per frame until the window instance exists and is no
                    // longer shown. Actor-owned steps do nothing.
                    if (quest != null)
                    {
                        TGWndOpenHelper.Instance.ShowSubQuestComplete(quest.Index, true);
                        while (TGWndSubQuestCompleteSenario.Instance == null || TGWndSubQuestCompleteSenario.Instance.IsShow())
                            yield return null;
                    }
                }
                break;

        }
    }

    /// <summary>
    /// Enters cinematic mode. In battle the battle UI fades out. Elsewhere the world UI and top bar
    /// fade out at the same time, and after 0.3 seconds the movie bars are shown. The indicators
    /// are hidden in both cases, outside battle only after that wait.
    /// </summary>
    IEnumerator StartMovie()
    {
        TGSceneManager.Instance.IsCinematicMode = true;
        if (TGBattle.Instance)
        {
            TGBattle.Instance.FadeOutUI();
        }
        else
        {
            TGWorldUI.Instance.StartCoroutine(TGWorldUI.Instance.FadeOut());
            TGUITopBar.Instance.StartCoroutine(TGUITopBar.Instance.FadeOut());
            yield return TGUtil.GetWaitForSeconds(0.3f);
            TGUIMovieBar.Instance.StartCoroutine(TGUIMovieBar.Instance.Show());
        }
        TGEventManager.Instance.IndicatorParent.SetActive(false);
    }

    /// <summary>
    /// Reverse of StartMovie: outside battle the movie bars go first, and after 0.3 seconds the
    /// world UI and top bar fade back in. The indicators come back in both cases, outside battle
    /// only after that wait.
    /// </summary>
    IEnumerator EndMovie()
    {
        TGSceneManager.Instance.IsCinematicMode = false;
        if (TGBattle.Instance)
        {
            TGBattle.Instance.FadeInUI();
        }
        else
        {
            TGUIMovieBar.Instance.StartCoroutine(TGUIMovieBar.Instance.Hide());
            yield return TGUtil.GetWaitForSeconds(0.3f);
            TGWorldUI.Instance.StartCoroutine(TGWorldUI.Instance.FadeIn());
            TGUITopBar.Instance.StartCoroutine(TGUITopBar.Instance.FadeIn());
        }
        TGEventManager.Instance.IndicatorParent.SetActive(true);
    }

    /// <summary>
    /// Picks the object to move, then one movement mode from the first settings present:
    /// TownNodePos in a town, FieldNodePos in a field, FollowObject, a FromNode and ToNode pair,
    /// otherwise a direct move to a point. Each mode applies Wait on its own.
    /// </summary>
    IEnumerator ObjectMove()
    {
        string ObjectName = GetString("ObjectName", string.Empty);
        string EventObjectName = GetString("EventObjectName", string.Empty);

        GameObject NeedMoveObject = null;
        if (!string.IsNullOrEmpty(ObjectName))
        {
            // MainCharacter is a reserved ObjectName meaning the field's main character, or the
            // town's when no field exists.
            if (ObjectName.Equals("MainCharacter"))
            {
                if (TGField.Instance)
                {
                    NeedMoveObject = TGField.Instance.MainCharacter.gameObject;
                }
                else if (TGTown.Instance)
                {
                    NeedMoveObject = TGTown.Instance.MainCharacter.gameObject;
                }
            }
            else
            {
                NeedMoveObject = FindObject(ObjectName);
            }
        }
        else if (!string.IsNullOrEmpty(EventObjectName))
        {
            if (quest != null)
            {
                NeedMoveObject = quest.GetQuestObject(EventObjectName);
            }
            if (eventActor != null)
            {
                NeedMoveObject = eventActor.GetQuestObject(EventObjectName);
            }
        }

        if (NeedMoveObject != null)
        {
            string FollowObjectName = GetString("FollowObject", string.Empty);
            string ToObjectName = GetString("ToObject", string.Empty);
            string FromNodeName = GetString("FromNode", string.Empty);
            string ToNodeName = GetString("ToNode", string.Empty);
            string TownNodePos = GetString("TownNodePos", string.Empty);
            string FieldNodePos = GetString("FieldNodePos", string.Empty);
            float Duration = GetFloat("Duration", 0);

            // Wait defaults to false in this town mode, while the field and later modes default it
            // to true. An event character follows the grid path at MoveSpeed and may be destroyed
            // after the move; a town character is sent by assigning its composed Location; any
            // other object is tweened to the grid cell's position.
            if (TownNodePos != string.Empty && TGTown.Instance)
            {
                // TownNodePos holds two grid coordinates, used as column and row for every target
                // kind below.
                int[] GridPos = GetTownGridPos("TownNodePos");
                TGEventCharacter EventCharacter = NeedMoveObject.GetComponent<TGEventCharacter>();
                if (EventCharacter)
                {
                    if (GetBool("Wait", false))
                    {
                        yield return TGEventManager.Instance.StartCoroutine(EventCharacter.FollowNode(GridPos[0], GridPos[1],
                            GetFloat("MoveSpeed", 0), GetBool("DestroyAfterMove", false)));
                    }
                    else
                    {
                        TGEventManager.Instance.StartCoroutine(EventCharacter.FollowNode(GridPos[0], GridPos[1],
                            GetFloat("MoveSpeed", 0), GetBool("DestroyAfterMove", false)));
                    }
                }
                else
                {
                    TGTownCharacter TownCharacter = NeedMoveObject.GetComponent<TGTownCharacter>();
                    if (TownCharacter)
                    {
                        TownCharacter.Location = TGNavGridHelper.ComposePos(GridPos[0], GridPos[1]);
                        if (GetBool("Wait", false))
                        {
                            while (TownCharacter.IsMoving)
                            {
                                yield return TGUtil.WaitForEndOfFrame;
                            }
                        }
                    }
                    else
                    {
                        Vector3 GridPosition = TGTownNodeManager.Instance.GetGridPos(GridPos[0], GridPos[1]);
                        // The tween follows game time; EaseOut is the only curve name this mode
                        // reads, and any other Curve keeps the tween's default.
                        UITweener tweener = TweenPosition.Begin(NeedMoveObject, Duration, GridPosition);
                        tweener.ignoreTimeScale = false;
                        if (GetString("Curve", string.Empty).Equals("EaseOut"))
                        {
                            tweener.method = UITweener.Method.EaseOut;
                        }

                        // For a plain object, Wait here holds for a single frame.
                        if (GetBool("Wait", false))
                            yield return TGUtil.WaitForEndOfFrame;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(FieldNodePos) && TGField.Instance)
            {
                // FieldNodePos and FieldDestNodePos are read as node indices; for an event
                // character they are the start and end given to FollowNode. Other objects tween in
                // world space straight to the FieldNodePos node over Duration, and
                // FieldDestNodePos is not used for them.
                int NodeIndex = GetInt("FieldNodePos", -1);
                int DestNodeIndex = GetInt("FieldDestNodePos", -1);
                TGEventCharacter EventCharacter = NeedMoveObject.GetComponent<TGEventCharacter>();
                if (EventCharacter)
                {
                    if (GetBool("Wait", true))
                    {
                        yield return TGEventManager.Instance.StartCoroutine(EventCharacter.FollowNode(NodeIndex, DestNodeIndex,
                            GetFloat("MoveSpeed", 0), GetBool("DestroyAfterMove", false)));
                    }
                    else
                    {
                        TGEventManager.Instance.StartCoroutine(EventCharacter.FollowNode(NodeIndex, DestNodeIndex,
                            GetFloat("MoveSpeed", 0), GetBool("DestroyAfterMove", false)));
                    }
                }
                else
                {
                    if (TGFieldNodeManager.Instance)
                        TweenPosition.Begin(NeedMoveObject, Duration, TGFieldNodeManager.Instance.GetNode(NodeIndex).transform.position).worldSpace = true;

                    // Wait sleeps for Duration even when no field node manager exists and no tween
                    // was started.
                    if (GetBool("Wait", true))
                        yield return TGUtil.GetWaitForSeconds(Duration);
                }

            }
            else if (!string.IsNullOrEmpty(FollowObjectName))
            {
                // FollowObject mode copies FollowObject's position onto the moved object every
                // frame, detached, until it coincides with ToObject; Wait is not read in this
                // mode, and nothing starts unless both objects are found.
                GameObject FollowObject = FindObject(FollowObjectName);
                GameObject ToObject = FindObject(ToObjectName);
                if (FollowObject != null && ToObject != null)
                {
                    TGEventManager.Instance.StartCoroutine(FollowObjectRoutine(NeedMoveObject, FollowObject, ToObject));
                }
            }
            else if (FromNodeName != string.Empty && ToNodeName != string.Empty)
            {
                // Walks a chain of event nodes from FromNode to ToNode at MoveSpeed; with Wait,
                // the default, the script holds until the last leg ends.
                GameObject FromNodeObject = FindObject(FromNodeName);
                GameObject ToNodeObject = FindObject(ToNodeName);
                if (GetBool("Wait", true))
                {
                    yield return TGEventManager.Instance.StartCoroutine(NodeFollowRoutine(NeedMoveObject, FromNodeObject, ToNodeObject,
                        GetFloat("MoveSpeed", 0)));
                }
                else
                {
                    TGEventManager.Instance.StartCoroutine(NodeFollowRoutine(NeedMoveObject, FromNodeObject, ToNodeObject,
                        GetFloat("MoveSpeed", 0)));
                }
            }
            else
            {
                // Destination priority: the battle slot's position, then a quest object named
                // ToEventObject, then a scene object named ToObject, otherwise the DestPos vector.
                // When a named destination is not found, DestPos is kept.
                float MoveSpeed = GetFloat("MoveSpeed", 0);
                string ToEventObjectName = GetString("ToEventObject", string.Empty);
                string SlotPositionStr = GetString("SlotPosition", string.Empty);
                bool WorldPos = GetBool("WorldPos", false);

                Vector3 DestPos = GetVector3("DestPos");

                if (SlotPositionStr != string.Empty && TGBattle.Instance)
                {
                    TGSlotPosition slotPosition = GetSlotPosition("SlotPosition");
                    DestPos = TGBattleSlotManager.Instance.GetSlotPos(slotPosition);
                }
                else if (ToEventObjectName != string.Empty)
                {
                    // ToEventObject is looked up on the quest alone, so this branch needs a
                    // quest-owned element.
                    GameObject DestEventCharacter = quest.GetQuestObject(ToEventObjectName);
                    if (DestEventCharacter)
                    {
                        DestPos = DestEventCharacter.transform.position;
                    }
                }
                else if (ToObjectName != string.Empty)
                {
                    GameObject DestObject = FindObject(ToObjectName);
                    if (DestObject)
                    {
                        DestPos = DestObject.transform.position;
                    }
                }

                // An event character moves itself to DestPos over Duration, with its move
                // animation unless MoveAni is false.
                TGEventCharacter EventCharacter = NeedMoveObject.GetComponent<TGEventCharacter>();
                if (EventCharacter)
                {
                    if (GetBool("Wait", true))
                        yield return TGEventManager.Instance.StartCoroutine(EventCharacter.Move(DestPos, Duration, GetBool("MoveAni", true)));
                    else
                        TGEventManager.Instance.StartCoroutine(EventCharacter.Move(DestPos, Duration, GetBool("MoveAni", true)));
                }
                else
                {
                    // With no Duration, MoveSpeed turns distance into time: 10 units at speed 5
                    // gives a 2 second tween. With neither set, the object jumps straight to
                    // DestPos.
                    if (Duration == 0)
                    {
                        if (MoveSpeed != 0)
                        {
                            Duration = (DestPos - NeedMoveObject.transform.position).magnitude / MoveSpeed;
                            TweenPosition tweener = TweenPosition.Begin(NeedMoveObject, Duration, DestPos, WorldPos);
                            tweener.ignoreTimeScale = false;
                        }
                        else
                        {
                            NeedMoveObject.transform.position = DestPos;
                        }
                    }
                    else
                    {
                        // WorldPos decides whether DestPos is read as a world or a local position;
                        // it defaults to local.
                        TweenPosition tweener = TweenPosition.Begin(NeedMoveObject, Duration, DestPos, WorldPos);
                        tweener.ignoreTimeScale = false;
                    }

                    // The wait uses the Duration computed above, which stays 0 after a jump.
                    if (GetBool("Wait", true))
                        yield return TGUtil.GetWaitForSeconds(Duration);
                }
            }
        }
    }
    /// <summary>
    /// Registers EventObj under EventObjectName with the quest, else with the actor, then places
    /// it. Position priority: battle slot, TargetObject's position, the town grid cell from
    /// TownNodePos, the field node from FieldNodePos, otherwise the Pos vector. Parent, Scale and
    /// LocalPos are applied after that. The coroutine yields nothing, so it finishes within the
    /// same frame it starts.
    /// </summary>
    public IEnumerator AddEventObject(GameObject EventObj)
    {
        string EventObjectName = GetString("EventObjectName", string.Empty);
        string TargetObjectName = GetString("TargetObject", string.Empty);
        string SlotPositionStr = GetString("SlotPosition", string.Empty);
        string TownNodePosStr = GetString("TownNodePos", string.Empty);
        string FieldNodePosStr = GetString("FieldNodePos", string.Empty);

        Vector3 Pos = GetVector3("Pos");

        GameObject TargetObject = null;

        if (quest != null)
        {
            quest.AddQuestObject(EventObjectName, EventObj);
        }
        else if (eventActor != null)
        {
            eventActor.AddQuestObject(EventObjectName, EventObj);
        }

        if (SlotPositionStr != string.Empty && TGBattle.Instance)
        {
            TGSlotPosition slotPosition = GetSlotPosition("SlotPosition");
            Pos = TGBattleSlotManager.Instance.GetSlotPos(slotPosition);
        }
        else if (TargetObjectName != string.Empty)
        {
            TargetObject = FindObject(TargetObjectName);
            if (TargetObject)
            {
                Pos = TargetObject.transform.position;
            }
        }
        else if (TownNodePosStr != string.Empty && TGTown.Instance)
        {
            // TownNodePos is split on commas and its first two parts parsed as integers, so "3,7"
            // gives grid 3 and 7; int.Parse throws on text that is not a number.
            string[] gridposStr = GetString("TownNodePos", string.Empty).Split(',');
            int[] gridpos = new int[] { int.Parse(gridposStr[0]), int.Parse(gridposStr[1]) };
            Pos = TGTownNodeManager.Instance.GetGridPos(gridpos[0], gridpos[1]);
        }
        else if (FieldNodePosStr != string.Empty && TGField.Instance)
        {
            // FieldNodePos is read as an integer node index in the field node manager.
            Pos = TGFieldNodeManager.Instance.GetNode(GetInt("FieldNodePos", -1)).transform.position;
        }

        Vector3 Scale = Vector3.one;
        GameObject parentObject = null;

        string parent = GetString("Parent", string.Empty);

        // UICamera is a reserved Parent name for the scene manager's UI camera; any other
        // non-empty name goes through FindObject, and a parent that is not found leaves the object
        // unparented.
        if (parent.Equals("UICamera"))
        {
            parentObject = TGSceneManager.Instance.UICamera.gameObject;
        }
        else if (!string.IsNullOrEmpty(parent))
        {
            parentObject = FindObject(parent);
        }

        // Without a Scale value the object is set to scale 1, 1, 1; the scale is applied after
        // reparenting, so it is relative to the new parent.
        if (Values.ContainsKey("Scale"))
        {
            Scale = GetVector3("Scale");
        }
        if (parentObject)
        {
            EventObj.transform.parent = parentObject.transform;
        }

        EventObj.transform.localScale = Scale;
        // LocalPos, when present, replaces the computed world position entirely and is relative to
        // the parent; otherwise Pos is applied as a world position after parenting.
        if (Values.ContainsKey("LocalPos") == true)
        {
            EventObj.transform.localPosition = GetVector3("LocalPos");
        }
        else
        {
            EventObj.transform.position = Pos;
        }

        yield break;
    }

    /// <summary>
    /// Ends once the moved object is within Mathf.Epsilon of ToObject. Since the object copies
    /// FollowObject's position each frame, that happens when FollowObject reaches ToObject.
    /// </summary>
    IEnumerator FollowObjectRoutine(GameObject NeedMoveObject, GameObject FollowObject, GameObject ToObject)
    {
        while ((NeedMoveObject.transform.position - ToObject.transform.position).magnitude > Mathf.Epsilon)
        {
            NeedMoveObject.transform.position = FollowObject.transform.position;
            yield return TGUtil.WaitForEndOfFrame;
        }
    }

    /// <summary>
    /// Walks NextNode links from the start node, tweening each leg at MoveSpeed and waiting out its
    /// duration; a 6 unit leg at speed 3 takes 2 seconds. The loop ends when curNode is EndNode, so
    /// EndNode must be reachable by following NextNode from the start.
    /// </summary>
    IEnumerator NodeFollowRoutine(GameObject NeedMoveObject, GameObject StartObject, GameObject EndObject, float MoveSpeed)
    {
        TGEventNode StartNode = StartObject.GetComponent<TGEventNode>();
        TGEventNode EndNode = EndObject.GetComponent<TGEventNode>();

        TGEventNode curNode = StartNode;

        while (curNode != EndNode)
        {
            Vector3 DestPos = curNode.NextNode.transform.position;
            Vector3 Path = (DestPos - curNode.transform.position);
            float Duration = Path.magnitude / MoveSpeed;

            UITweener tweener = TweenPosition.Begin(NeedMoveObject, Duration, DestPos);
            tweener.ignoreTimeScale = false;

            TGEventCharacter EventCharacter = NeedMoveObject.GetComponent<TGEventCharacter>();
            if (EventCharacter)
            {
                // Facing comes from the flat direction: its angle to +X, replaced by 360 minus
                // that angle when the cross product's y is positive, then truncated to quarter
                // turns. Moving along +X gives 0, along -Z gives 90 and Rotation 1, along -X gives
                // 2, and along +Z gives 270 and Rotation 3.
                Path.y = 0;
                Path.Normalize();
                float Angle = Vector3.Angle(Path, new Vector3(1, 0, 0));
                if (Vector3.Cross(Path, new Vector3(1, 0, 0)).y > 0)
                {
                    Angle = 360 - Angle;
                }

                EventCharacter.Rotation = (int)(Angle / 90);
            }
            // The wait matches the tween's duration, so the next leg starts when this one ends.
            yield return TGUtil.GetWaitForSeconds(Duration);

            curNode = curNode.NextNode;
        }
    }

    /// <summary>
    /// Changes the main camera's field of view linearly over Duration: 60 to 40 over 2 seconds is
    /// -10 per second. Time is added before each update, and the final assignment lands exactly on
    /// Value.
    /// </summary>
    IEnumerator ChangeCameraSizeRoutine(float Value, float Duration)
    {
        float StartSize = Camera.main.fieldOfView;
        float speed = (Value - StartSize) / Duration;

        float processedTime = 0;
        while (processedTime < Duration)
        {
            processedTime += Time.deltaTime;
            Camera.main.fieldOfView = StartSize + (speed * processedTime);
            yield return TGUtil.WaitForEndOfFrame;
        }

        Camera.main.fieldOfView = Value;
    }
    #endregion

    /// <summary>
    /// Applies a step with no waiting, for the kinds handled below; other kinds do nothing here.
    /// Work that is a coroutine, such as event character creation, AddEventObject and
    /// ChangeProgress, is started detached on the event manager and the method returns at once.
    /// </summary>
    public void ExecuteImmediately()
    {
        if (type == EventType.StartStage)
        {
            // Both conditions must hold here: no pending request and no battle info. Nothing is
            // awaited, and CurrentEventFriend and onReqChangeSceneOnBattle are left as they are.
            if (TGWWWPacketHandler.Instance.ReqStageStart == false && TGStageInfos.Instance.HasBattleInfo() == false)
            {
                TGWWWPacketHandler.Instance.ReqStageStart = true;
                TGMasterLocationInfo.Instance.StageID = GetInt("StageIndex", -1);
                TGMasterLocationInfo.Instance.DungeonID = GetInt("DungeonIndex", -1);
                TGWWW.Instance.RequestHttp(new TGPacketStageStart(TGMasterLocationInfo.Instance.StageID, TGMasterLocationInfo.Instance.DungeonID, -1,
                    3), TGWWWPacketHandler.Instance.OnResponseStageStart, false);
            }
        }
        else if (type == EventType.ReqFieldMove)
        {
            int DestField = GetInt("DestFieldIndex", -1);
            int DestFieldNode = GetInt("DestFieldNodeIndex", -1);

            // The request is skipped when the destination field is already the current field, and
            // nothing waits for the answer.
            if (TGMasterLocationInfo.Instance.CurFieldIndex != DestField)
            {
                TGWWWPacketHandler.Instance.ReqFieldMove = true;
                TGWWW.Instance.RequestHttp(new TGPacketFieldMove(TGMasterLocationInfo.Instance.CurFieldIndex, DestField, DestFieldNode), TGWWWPacketHandler.Instance.OnResponseFieldMove, false);
            }
        }
        else if (type == EventType.SetValue)
        {
            // This SetValue ignores TargetActorType and writes to the quest, else the actor.
            if (quest != null)
            {
                quest.AddValue(GetString("Key", string.Empty), GetString("Value", string.Empty));
            }
            else if (eventActor != null)
            {
                eventActor.AddValue(GetString("Key", string.Empty), GetString("Value", string.Empty));
            }
        }
        else if (type == EventType.SetBattleForceAuto)
        {
            if (TGBattle.Instance)
            {
                TGBattle.Instance.IsSetForceAuto = true;
                TGBattle.Instance.IsForceAuto = true;
            }
        }
        else if (type == EventType.ClearAllAlly)
        {
            if (TGBattle.Instance)
            {
                for (int chidx = 0; chidx < TGBattle.Instance.m_allies.Count; chidx++)
                {
                    // Unlike Execute, this does not destroy the characters.
                    Dictionary<TGSlotPosition, TGBattleCharacter> allychars =
                        new Dictionary<TGSlotPosition, TGBattleCharacter>(TGBattle.Instance.m_allies[chidx]);
                    Dictionary<TGSlotPosition, TGBattleCharacter>.Enumerator iter = allychars.GetEnumerator();
                    while (iter.MoveNext())
                    {
                        if (iter.Current.Value != null)
                        {
                            TGBattle.Instance.RemoveChar(iter.Current.Value);
                        }
                    }
                }

                TGBattle.Instance.UseMyParties = false;
            }
        }
        else if (type == EventType.ClearAllEnemy)
        {
            if (TGBattle.Instance)
            {
                Dictionary<TGSlotPosition, TGBattleCharacter> enemychars =
                    new Dictionary<TGSlotPosition, TGBattleCharacter>(TGBattle.Instance.m_enemies);
                Dictionary<TGSlotPosition, TGBattleCharacter>.Enumerator iter = enemychars.GetEnumerator();
                while (iter.MoveNext())
                {
                    if (iter.Current.Value != null)
                    {
                        TGBattle.Instance.RemoveChar(iter.Current.Value);
                    }
                }

                TGBattle.Instance.UseAIParties = false;
            }
        }
        else if (type == EventType.ToggleDefaultBGM)
        {
            TGSoundManager.Instance.DegaultBGMOn = GetBool("IsOn", false);
        }
        else if (type == EventType.LoadEventCharacter)
        {
            // Needs both an active battle and a slot manager; outside battle nothing is created,
            // whereas Execute spawns a free event character there.
            if (TGBattle.Instance)
            {
                if (TGBattleSlotManager.Instance)
                {
                    bool hasSlotPosition = false;
                    TGSlotPosition SlotPosition = new TGSlotPosition();

                    if (GetString("SlotPosition", string.Empty).Equals("empty"))
                    {
                        for (int Idx = 0; Idx < TGGlobal.MaxSlots; Idx++)
                        {
                            SlotPosition = TGBattleSlotManager.Instance.GetSlotByIndex(TGSlotPosition.BattleLocation.Party1, Idx);

                            TGBattleSlot BattleSlot = TGBattleSlotManager.Instance.GetSlot(SlotPosition);

                            // 지정된 슬롯 포지션 정보가 타입이 아닌 "empty" "friend" 인 경우에 빈 슬롯을 찾아서 리턴
                            hasSlotPosition = true;
                            if (BattleSlot.LinkedCharacter == null)
                                break;
                        }
                    }
                    else if (GetString("SlotPosition", string.Empty).Equals("friend"))
                    {
                        TGMasterInfos.PartyInfo partyInfo = TGMasterInfos.Instance.GetCurrentPartyInfo();
                        int curFormation = partyInfo.PartyFormation;

                        // 파티포메이션에 있는 파티원 슬롯
                        int friendslot = TGFormationsTable.Instance.GetFriendSlot(curFormation);
                        SlotPosition = TGBattleSlotManager.Instance.GetSlotByIndex(TGSlotPosition.BattleLocation.Party1, friendslot);
                        TGBattleSlot BattleSlot = TGBattleSlotManager.Instance.GetSlot(SlotPosition);
                        if (BattleSlot.LinkedCharacter != null)
                        {
                            TGBattle.Instance.RemoveChar(BattleSlot.LinkedCharacter);
                        }

                        hasSlotPosition = true;
                    }
                    else if (HasValue("SlotPosition"))
                    {
                        SlotPosition = GetSlotPosition("SlotPosition");
                        hasSlotPosition = true;
                    }

                    if (hasSlotPosition)
                    {
                        // The battle starts creating the character on the event manager, and the
                        // method returns before it is done.
                        TGEventManager.Instance.StartCoroutine(TGBattle.Instance.CreateEventCharacter(SlotPosition, GetInt("CharTable", -1), this));
                    }
                    else
                    {
                        // Same free event character setup as in Execute, but there is no wait for
                        // its CharResource to load.
                        GameObject EventObj = GameObject.Instantiate(TGLoader.Load("TogData/Common/EventCharacter", "prf")) as GameObject;

                        TGEventCharacter eventCharacter = EventObj.GetComponent<TGEventCharacter>();
                        eventCharacter.EventValues = this;
                        EventObj.layer = LayerMask.NameToLayer("Character");
                        TGEventManager.Instance.StartCoroutine(AddEventObject(EventObj));
                    }
                }
            }
        }
        else if (type == EventType.AddFriend)
        {
            // CharIndex is read from the event actor's settings and Level from this element, so
            // eventActor must be set.
            TGUserManager.Instance.AddEventFriends(eventActor.GetInt("CharIndex", -1), GetInt("Level", -1));
        }
        else if (type == EventType.FollowParty)
        {
            // CharIndex is read from the event actor's settings, so eventActor must be set.
            TGUserManager.Instance.AddFollowParty(eventActor.GetInt("CharIndex", -1));
        }
        else if (type == EventType.CallFunction)
        {
            string ClassType = GetString("Class", string.Empty);
            string Method = GetString("Method", string.Empty);
            // Without NeedForceShow nothing is called here. With it, Method is sent with
            // SendMessage even when the step's Wait is set, since nothing here can wait for a
            // coroutine.
            bool NeedForceShow = GetBool("NeedForceShow", false);

            if (!NeedForceShow)
                return;

            UnityEngine.Object targetObject = GameObject.FindObjectOfType(System.Type.GetType(ClassType));
            if (targetObject as MonoBehaviour)
            {
                (targetObject as MonoBehaviour).SendMessage(Method, quest);
            }
        }
        else if (type == EventType.ChangeTimeOfDay)
        {
            // Same TimeOfDay matching as in Execute: names of values 0 to 2 set it, anything else
            // clears it.
            string newTOD = GetString("Value", string.Empty);

            bool IsSet = false;
            for (int i = 0; i <= 2; i++)
            {
                if (((TGEnvSystem.TimeOfDay)i).ToString().Equals(newTOD))
                {
                    TGEnvSystem.Instance.SetTOD((TGEnvSystem.TimeOfDay)i);
                    IsSet = true;
                    break;
                }
            }

            if (IsSet == false)
            {
                TGEnvSystem.Instance.ClearTOD();
            }
        }
        else if (type == EventType.ChangeWeather)
        {
            // Same Weather matching as in Execute: names of values 0 to 2 set it, anything else
            // clears it.
            string newWeather = GetString("Value", string.Empty);

            bool IsSet = false;
            for (int i = 0; i <= 2; i++)
            {
                if (((TGEnvSystem.Weather)i).ToString().Equals(newWeather))
                {
                    TGEnvSystem.Instance.SetWeather((TGEnvSystem.Weather)i);
                    IsSet = true;
                    break;
                }
            }

            if (IsSet == false)
            {
                TGEnvSystem.Instance.ClearWeather();
            }
        }
        else if (type == EventType.GotoProgress)
        {
            // Acts for quest-owned steps alone; the progress change runs detached on the event
            // manager.
            if (quest != null)
                TGEventManager.Instance.StartCoroutine(quest.ChangeProgress(GetInt("ProgressIndex", -1)));
        }
    }

    /// <summary>
    /// Searches in order: objects recorded in DeactivateByEvents by ActiveObject, then the scene,
    /// optionally as a child of ParentObject, then the actor's quest objects. A recorded name
    /// returns at once, even if the object has since been destroyed. If ParentObject is given but
    /// not found, the whole scene is searched by name instead.
    /// </summary>
    GameObject FindObject(string name, string ParentObject = null)
    {
        GameObject targetObject = null;

        if (quest != null)
        {
            if (quest.DeactivateByEvents.ContainsKey(name))
            {
                targetObject = quest.DeactivateByEvents[name];
                return targetObject;
            }
        }

        if (string.IsNullOrEmpty(ParentObject))
        {
            targetObject = GameObject.Find(name);
        }
        else
        {
            GameObject parentObject = GameObject.Find(ParentObject);
            if (ReferenceEquals(ParentObject, null) || ReferenceEquals(parentObject, null))
            {
                targetObject = GameObject.Find(name);
            }
            else
            {
                // Looks for the named child under the parent's transform through the shared helper
                // rather than by a scene-wide search.
                targetObject = TGUtil.GetChild(parentObject.transform, name);
            }
        }

        // The actor's own objects are tried last, when the scene search found nothing.
        if (targetObject == null && eventActor != null)
        {
            targetObject = eventActor.GetQuestObject(name);
        }

        return targetObject;
    }

    /// <summary>
    /// Invoked by a choice from SelectDialog with the ParamNValue it was built with. The argument's
    /// ToString is stored under this element's Key on the quest, or on the actor when there is no
    /// quest.
    /// </summary>
    public void OnButtonSelect(object arg)
    {
        if (quest != null)
            quest.AddValue(GetString("Key", string.Empty), arg.ToString());
        else
            eventActor.AddValue(GetString("Key", string.Empty), arg.ToString());
    }

    /// <summary>
    /// Stores typed input under this element's Key on the quest; unlike OnButtonSelect, there is no
    /// actor fallback.
    /// </summary>
    public void OnInputEnd(string inputValue)
    {
        quest.AddValue(GetString("Key", string.Empty), inputValue);
    }

    private void OnNickChanged(bool Success, LitJson.JsonData Recv)
    {
        if (Success)
        {
        }
    }

    /// <summary>
    /// Any answer ends the LoadField and LoadTown waits; movePacketOK tells them whether the move
    /// succeeded.
    /// </summary>
    private void OnGetMovePacket(bool Success, LitJson.JsonData Recv)
    {
        movePacketOK = Success;
        getMovePacket = true;
    }
}
