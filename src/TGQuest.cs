/*
 * Drives one quest as an ordered script of event and condition elements, and talks to the game
 * server at each step. StartQuest, OnConditionFinished, SendFinishQuest and the progress-back
 * methods each send one HTTP request. Each then polls QuestResponse every frame until
 * OnQuestResult, or the reward popup coroutine it launches, sets SUCCESS or FAIL, so that field
 * acts as a one-request handshake shared by all of them. Progress is a number carried by condition
 * elements, and ConditionLine maps each number to the element indices of its conditions.
 * ProcessEvent and ProcessEventImmediately run the events after one group up to the next condition
 * group, whose listeners OnProgressChanged then registers. When Elements runs out, the quest sends
 * its finish request and becomes Finished, and any rewards in responses are shown and applied
 * before the waiting coroutine resumes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using static TGEnums;

/// <summary>
/// Quest data is read from a CSV row through the base class's ParseCSV, GetInt, GetString and
/// HasValue, together with the runtime progress state and the coroutines that advance it.
/// Coroutines that start other coroutines do so through TGEventManager.Instance.StartCoroutine.
/// </summary>
public class TGQuest : TGEventValues
{
    public enum QuestResponseEnum // 퀘스트 패킷 응답 상태
    {
        /// <summary>
        /// Default before any request. Nothing in this class sets it back, so after the first
        /// request the field holds the latest response state.
        /// </summary>
        NOT_YET,
        /// <summary>
        /// Set just before a request is sent. Every wait loop here polls until OnQuestResult or
        /// ShowRewardPopup replaces it.
        /// </summary>
        WAIT_PACKET,
        SUCCESS,
        /// <summary>
        /// Set by OnQuestResult when a request fails. OnProgressChanged reacts to it by offering a
        /// logout.
        /// </summary>
        FAIL
    }

    public enum QuestState // 퀘스트 진행 상태
    {
        None,
        Start,
        Processs,
        Finished,
        /// <summary>
        /// NotTaken and Ready share None's value, so every State check here treats a quest in
        /// either state exactly like None, including StartQuest's guard.
        /// </summary>
        NotTaken = None,
        Ready = None
    }

    public enum QuestType  // 퀘스트 종류
    {
        Senario,
        SubQuest,
        Biography,
        Transport,
        Daily
    }

    /// <summary>
    /// Read from the "Owner" column in ParseCSV, and -1 when that column is absent.
    /// </summary>
    public int     NPCIndex         = -1;  // 해당 퀘스트를 지급하는 NPC 인덱스

    /// <summary>
    /// Last progress number reported by the server. OnQuestResult stores it from the "quest" JSON,
    /// and SetCurConditionUsingServerData stores it after clamping. OnQuestResult uses it as a
    /// ConditionLine key to look ahead to the next condition group.
    /// </summary>
    public int     ServerProgress   = -1;  // 서버에 등록된 상태값
    /// <summary>
    /// Read from "QuestIndex". It identifies the quest in every non-daily packet, as the key in the
    /// event manager's StartQuests, FinishedQuests and CurrentFinishQuests, and when removing
    /// indicators.
    /// </summary>
    public int     Index            = -1;  // 서버의 DB에서 지정된 index

    /// <summary>
    /// Read from the "TownIndex" column in ParseCSV, and -1 when that column is absent.
    /// </summary>
    public int     TownIndex        = -1;

    // 퀘스트 유형
    public QuestType                    Type = QuestType.Senario;

    // 시나리오, 전직이면 스테이지 단계이고, 그 외의 퀘스트는 쓰이지 않는 값
    public TGEnums.DungeonDifficulty    Difficulty;

    /// <summary>
    /// Sent instead of Index in the daily begin, progress, progress-back and end packets.
    /// </summary>
    public long     questID  = -1;  // 일일 퀘스트의 경우 json의 해당 퀘스트를 구분하는 식별값


    // 퀘스트 현 진행상태 (진행 안됨, 시작됨, 진행중, 종료됨)
    public QuestState       State = QuestState.None;

    // 퀘스트 이름
    public string           Name = string.Empty;

    // 퀘스트 설명
    public string           Desc = string.Empty;
    /// <summary>
    /// Localized from the "DescDetail" column in ParseCSV.
    /// </summary>
    public string           DescDetail = string.Empty;

    // true :   조건이 완료될 때 진행 상황을 서버에 전송함
    // false :  서버에 전송하지 않음
    public bool             NeedUpdateQuest = true;

    // 이 퀘스트의 요청 상태 (기다리는중, 성공, 실패)
    [NonSerialized]
    [HideInInspector]
    public QuestResponseEnum QuestResponse = QuestResponseEnum.NOT_YET;

    // key : 조건의 번호, value : 번호에 관련된 조건들의 elements의 인덱스번호
    public Dictionary<int, List<int>> ConditionLine = new Dictionary<int, List<int>>();

    // Script 엘리먼트들
    public List<TGEventElement> Elements = new List<TGEventElement>();

    // 퀘스트 실행을 위한 조건들 컨테이너
    public List<TGEventElementCondition> ActiveConditions = new List<TGEventElementCondition>();

    // 퀘스트 시작을 위한 조건들 컨테이너
    public List<TGEventElementCondition> StartConditions = new List<TGEventElementCondition>();

        // 현재 진행중인 Element
    public List<TGEventElement> CurrentActiveConditions = new List<TGEventElement>();

    // 퀘스트에서 생성되는 오브젝트들, 퀘스트가 끝날 때 삭제해야 한다
    public Dictionary<string, GameObject> QuestObjects = new Dictionary<string, GameObject>();

    // 디스에이블 처리할 것들         
    public Dictionary<string, GameObject> DeactivateByEvents = new Dictionary<string, GameObject>();

    // 튜토리얼 진행 저장값
    public int              TutorialProgress    = -1;
    /// <summary>
    /// Progress number of the current condition group, and -1 before the script has run. It is the
    /// ConditionLine key that GetDesc, the CheckIs methods and ProcessEventImmediately look up.
    /// Most writers set TutorialProgress to the same value, but ProcessEvent sets only this one.
    /// </summary>
    public int              CurProgress         = -1;

    // 전기 강제진행시 사용되는 조건
    public List<TGEventElementCondition> BiographyStartConditions = new List<TGEventElementCondition>();


    ///////////////////////////////////////////
    //
    // 퀘스트 진행 메소드
    //
    ///////////////////////////////////////////
    private static StringBuilder stringBuilder = new StringBuilder();

    // 퀘스트 설명을 반환
    // 설명이 조건으로 결정되는 경우 현재 상태에 따라 조건을 반환, 그렇지 않은 경우 기본 설명을 반환
    public string GetDesc()
    {
        // FindCondition returns an empty list when CurProgress has no group, for example -1 before
        // the quest starts, so the plain Desc is returned then.
        List<TGEventElementCondition> conditions = FindCondition(CurProgress);

        if (conditions.Count == 0)
            return Desc;

        // Only the first condition of the group is consulted. Its "Desc" value is returned as
        // stored, with Desc passed as the default.
        return conditions[0].GetString("Desc", Desc);
    }

    // 퀘스트를 시작할 수 있는지 판단
    public bool IsCanStart()
    {
        // An empty ActiveConditions list yields true. The first unsatisfied condition ends the
        // scan.
        for (int i = 0; i < ActiveConditions.Count; i++)
        {
            if (ActiveConditions[i].CheckIsSatisfied() == false)
                return false;
        }

        return true;
    }


    /// <summary>
    /// Builds a one-line localized hint for a condition's target. Types without a case return an
    /// empty string. A handled type whose table lookup finds nothing falls out of the switch and
    /// returns null, so empty and null mean different things.
    /// </summary>
    private string GetConditionInfo( TGEventElementCondition condition )
    {
        switch (condition.type)
        {
            // 조건 종류에 대한 특수처리 작성시 여기에 작성
            // 대표 텍스트로 사용할 수 없다면 기존의 csv 파일에 작성하면 된다.
            case TGEventElementCondition.ConditionType.RequestFinishQuest:  // 퀘스트 보고
                // The builder is static and shared by all quests, so each case truncates it before
                // appending.
                stringBuilder.Length = 0;
                stringBuilder.Append(Localization.Get("UIFinish"));
                stringBuilder.Append(" : ");
                // The NPC comes from the quest's own "Owner" value, not from the condition.
                TGNpcsTable.NPC npc = TGNpcsTable.Instance.GetNPC(condition.quest.GetInt("Owner", -1));
                stringBuilder.Append(string.Format(Localization.Get("UICommWithDest"), Localization.Get(npc.NameSID)));
                return stringBuilder.ToString();

            case TGEventElementCondition.ConditionType.StageEnd:  //스테이지 클리어 
                stringBuilder.Length = 0;
                stringBuilder.Append(TGStagesTable.Instance.GetStageName(condition.GetInt("StageIndex", -1))); //해당 스테이지 이름
                stringBuilder.Append(" ");
                stringBuilder.Append(Localization.Get("UIConquer"));
                return stringBuilder.ToString();

            case TGEventElementCondition.ConditionType.FieldNodeArrive: //이동 후 해당 지점에 도착.
            case TGEventElementCondition.ConditionType.FieldNodeEnter:
                // The same NodeIndex is looked up as both a dungeon and a town. When both exist,
                // the dungeon name wins.
                TGDungeonsTable.Dungeon dungeon = TGDungeonsTable.Instance.GetDungeon(condition.GetInt("NodeIndex", -1));
                TGTownsTable.Town town = TGTownsTable.Instance.GetTown(condition.GetInt("NodeIndex", -1));
                if (dungeon != null || town != null)
                {
                    stringBuilder.Length = 0;
                    stringBuilder.Append(Localization.Get("UIDestination"));
                    stringBuilder.Append(" : ");
                    if (dungeon != null)
                        stringBuilder.Append(Localization.Get(dungeon.NameSID));
                    else if (town != null)
                        stringBuilder.Append(Localization.Get(town.NameSID));


                    return stringBuilder.ToString();
                }
                break;
            case TGEventElementCondition.ConditionType.DungeonFieldNodeArrive:  //던전 내 일정지점 도착.
                
                //던전 이름
                int stageIndex = condition.GetInt("StageIndex", -1);
                // The stage row is read for its dungeon here and again below for the stage's own
                // name, giving "UIDestination : dungeon - stage".
                int dungeonIndex = TGStagesTable.Instance.GetStage(stageIndex).Dungeon;
                TGDungeonsTable.Dungeon dungeon2 = TGDungeonsTable.Instance.GetDungeon(dungeonIndex);

                //지점 이름 
                TGStagesTable.Stage stage = TGStagesTable.Instance.GetStage(stageIndex);
                if (dungeon2 != null && stage != null)
                {
                    stringBuilder.Length = 0;
                    stringBuilder.Append(Localization.Get("UIDestination"));
                    stringBuilder.Append(" : ");
                    stringBuilder.Append(Localization.Get(dungeon2.NameSID));
                    stringBuilder.Append(" - ");
                    stringBuilder.Append(Localization.Get(stage.NameSID));

                    return stringBuilder.ToString();
                }

                break;
            case TGEventElementCondition.ConditionType.TownArrive: //마을. 해당 마을 입구에 도착
                // Reuses the town variable declared in the field-node section, since all sections
                // of a switch share one scope.
                town = TGTownsTable.Instance.GetTown(condition.GetInt("TownIndex", -1));
                if (town != null)
                {
                    stringBuilder.Length = 0;
                    stringBuilder.Append(Localization.Get("UIDestination"));
                    stringBuilder.Append(" : ");
                    stringBuilder.Append(Localization.Get(town.NameSID));

                    return stringBuilder.ToString();
                }
                break;
            case TGEventElementCondition.ConditionType.TownNodeArrive: //말 걸기. 지점(or npc) 도달 
                // For this type, NodeIndex is read as an NPC index.
                TGNpcsTable.NPC npc2 = TGNpcsTable.Instance.GetNPC(condition.GetInt("NodeIndex", -1));
                if (npc2 != null)
                {
                    stringBuilder.Length = 0;
                    stringBuilder.Append(Localization.Get("UICommunication"));
                    stringBuilder.Append(" : ");
                    stringBuilder.Append(Localization.Get(npc2.NameSID));
                    return stringBuilder.ToString();
                }
                break;
            default:
                return string.Empty;
        }

        // Reached only by handled cases whose lookups returned nothing.
        return null;
    }

       /// <summary>
       /// Static flag shared by all quests. StartQuest sets it to true before sending the begin
       /// request, and nothing in this class resets it.
       /// </summary>
       public static bool StQuest { get; set; } //시작된 퀘스트


    public IEnumerator StartQuest(bool needCallProcessEvent = true)
    {
        // Only a quest in None (or an alias of None) can start. A quest whose Index is already in
        // FinishedQuests is ignored.
        if (State != QuestState.None)
            yield break;

        if (TGEventManager.Instance.FinishedQuests.ContainsKey(Index) == true)
            yield break;

        // Waits out any request still in flight for this quest, since the shared QuestResponse can
        // track only one at a time.
        while (QuestResponse == QuestResponseEnum.WAIT_PACKET)
        {
            yield return TGUtil.WaitForEndOfFrame;
        }

        StQuest = true;
        // Claims the handshake before sending. OnQuestResult will replace this value with SUCCESS
        // or FAIL.
        QuestResponse = QuestResponseEnum.WAIT_PACKET;

        // Daily quests are identified by questID, all others by Index.
        if (Type == QuestType.Daily)
            TGWWW.Instance.RequestHttp(new TGPacketDailyQuestBegin(questID), OnQuestResult);
        else
        TGWWW.Instance.RequestHttp(new TGPacketQuestBegin(Index), OnQuestResult);

        while (QuestResponse == QuestResponseEnum.WAIT_PACKET)
        {
            yield return TGUtil.WaitForEndOfFrame;
        }

        // On FAIL the state stays None, so a later call can try to start the quest again.
        if (QuestResponse == QuestResponseEnum.SUCCESS)
        {
            // Entering Processs removes the start-condition listeners and registers the quest in
            // StartQuests before any script runs.
            ChangeState(QuestState.Processs);
            if (needCallProcessEvent)
            {
                // ProcessEvent with a null condition starts at element 0 and runs events until the
                // first condition group, where it registers that group's listeners.
                yield return TGEventManager.Instance.StartCoroutine(ProcessEvent(null, false));
                TGEventManager.Instance.UpdateQuestInfo();
            }
        }
    }

    /// <summary>
    /// Rebuilds this quest's indicators for one progress value. The old indicator is always
    /// removed; new ones are added only when the quest is not finished and NewProgress has a group
    /// in ConditionLine. Passing -1 therefore normally just clears them.
    /// </summary>
    public void ResetIndicator(int NewProgress)
    {
        TGEventManager.Instance.RemoveActiveIndicator(Index);

        List<int> relElemetns = null;
        
        if (!IsFinished() && ConditionLine.TryGetValue(NewProgress, out relElemetns) == true)
        {
            for (int i = 0; i < relElemetns.Count; ++i)
            {
                // Each condition in the group opts in through ShowIndicator. One indicator is
                // built per opted-in condition from that condition's raw CSV values.
                bool newShowValue = Elements[relElemetns[i]].GetBool("ShowIndicator", false);

                if (newShowValue == true)
                {
                    TGEventElementIndicator newIndicator = new TGEventElementIndicator();
                    newIndicator.quest = this;
                    newIndicator.ParseCSV(Elements[relElemetns[i]].Values);
                    TGEventManager.Instance.AddActiveIndicator(newIndicator);
                }
            }
        }
    }

    /// <summary>
    /// True only when the quest is exactly at that progress. Unlike the two methods below, a
    /// finished quest gets no special case here.
    /// </summary>
    public bool CheckIsActiveNow(int conditionIndex)
    {
        return CurProgress == conditionIndex;
    }

    /// <summary>
    /// Inclusive comparison: with CurProgress 300, an argument of 300 gives true and 301 gives
    /// false. A finished quest passes every value.
    /// </summary>
    public bool CheckIsBiggerThan(int conditionIndex)
    {
        if (IsFinished())
            return true;

        return (CurProgress >= conditionIndex);
    }

    /// <summary>
    /// Strict comparison: with CurProgress 300, an argument of 300 gives false and 299 gives true.
    /// A finished quest passes every value.
    /// </summary>
    public bool CheckIsBigger(int conditionIndex)
    {
        if (IsFinished())
            return true;

        return (CurProgress > conditionIndex);
    }

    /// <summary>
    /// Applies the side effects of entering a state once; repeating the current state does nothing.
    /// Start has no side effects here.
    /// </summary>
    public void ChangeState(QuestState newState)
    {
        if (State == newState)
            return;

        // State is assigned before the side effects run, so ResetIndicator below already sees
        // IsFinished return true.
        State = newState;

        if (newState == QuestState.Processs)
        {
            for (int i = 0; i < StartConditions.Count; i++)
            {
                // Once the quest is running or done, its start conditions are withdrawn from the
                // event manager under their own keys.
                TGEventManager.Instance.RemoveCondition(StartConditions[i], StartConditions[i].GetKey());
            }

            // The ContainsKey guard keeps Dictionary.Add from throwing when the same quest is
            // marked running twice.
            if (TGEventManager.Instance.StartQuests.ContainsKey(Index) == false)
                TGEventManager.Instance.StartQuests.Add(Index, this);

            TGEventManager.Instance.UpdateQuestInfo();
        }
        else if (newState == QuestState.Finished)
        {
            for (int i = 0; i < StartConditions.Count; i++)
            {
                TGEventManager.Instance.RemoveCondition(StartConditions[i], StartConditions[i].GetKey());
            }

            if (TGEventManager.Instance.CurrentFinishQuests.ContainsKey(Index) == false)
                TGEventManager.Instance.CurrentFinishQuests.Add(Index, this);

            // State is already Finished at this point, so this removes the indicator without
            // adding any.
            ResetIndicator(-1);
        }

        else if (newState == QuestState.None) //자동취소된 퀘스트
        {
            // Automatic cancellation: both progress counters return to -1 so a later run begins
            // from element 0. The indicators are then rebuilt for -1, which normally only clears
            // them.
            TutorialProgress = -1;
            CurProgress = -1;
            ResetIndicator(CurProgress);
        }
    }

    /// <summary>
    /// Reports a satisfied condition's progress to the server. The request goes out only while the
    /// quest is in Processs and NeedUpdateQuest is true; otherwise nothing is sent.
    /// </summary>
    public IEnumerator OnConditionFinished(TGEventElementCondition condition)
    {
        if (State == QuestState.Processs && NeedUpdateQuest == true)
        {
            while (QuestResponse == QuestResponseEnum.WAIT_PACKET)
            {
                yield return TGUtil.WaitForEndOfFrame;
            }

            QuestResponse = QuestResponseEnum.WAIT_PACKET;
            // The packet carries the owning quest's identifier and the condition's Progress, which
            // is the step just completed.
            if (Type == QuestType.Daily)
                TGWWW.Instance.RequestHttp(new TGPacketDailyQuestProgress(condition.quest.questID, condition.Progress, false), OnQuestResult);
            else
            TGWWW.Instance.RequestHttp(new TGPacketQuestProgress(condition.quest.Index, condition.Progress, false), OnQuestResult);

            while (QuestResponse == QuestResponseEnum.WAIT_PACKET)
            {
                yield return TGUtil.WaitForEndOfFrame;
            }
        }

        // UpdateQuestInfo runs whenever QuestResponse reads SUCCESS here, whether that value came
        // from this request or an earlier one.
        if (QuestResponse == QuestResponseEnum.SUCCESS)
            TGEventManager.Instance.UpdateQuestInfo();
    }

    /// <summary>
    /// Fills the quest from a CSV row after the base class stores the raw values. The text columns
    /// hold localization keys, which are resolved here.
    /// </summary>
    public override void ParseCSV(Dictionary<string, string> elementsDict)
    {
        base.ParseCSV(elementsDict);

        Index = GetInt("QuestIndex", -1);
        Name = Localization.Get(GetString("Name", string.Empty));
        Desc = Localization.Get(GetString("Desc", string.Empty));
        DescDetail = Localization.Get(GetString("DescDetail", string.Empty));

        NPCIndex = GetInt("Owner", -1);
        TownIndex = GetInt("TownIndex", -1);

        // Difficulty is parsed by enum name only when the column exists; otherwise it keeps its
        // default. Enum.Parse throws ArgumentException for a name that is not a DungeonDifficulty
        // member.
        if (HasValue("Difficulty") == true)
            Difficulty = (DungeonDifficulty)Enum.Parse(typeof(DungeonDifficulty), GetString("Difficulty", string.Empty));
    }

    /// <summary>
    /// Reconciles a quest that has not started with loaded game data. It may auto-start the default
    /// scenario quest, or start a quest whose start conditions are all met, and then fast-forwards
    /// the script with ProcessEventImmediately. Quests that are not in None are left alone.
    /// </summary>
    public IEnumerator CheckQuestStateUsingServerData()
    {
        // 퀘스트 시작 단계는 프로그레스값이 0이기 때문에 만일 서버가 가지고 온 값이 0이면 무시하고 아래의 순서를 거치면 됨.
        if (State == QuestState.None)
        {
            // 시작 조건이 없는 경우 자동으로 퀘스트를 시작시키지만 클라이언트 퀘스트인덱스 3000번대의 경우 또 시작되면 중복이 발생하므로 아래와 같이 기본 시나리오 퀘스트일때만 시작시키도록 함.
            bool allStartDataSatisfied = false;

            // With no start conditions, only the default scenario quest auto-starts. Passing false
            // skips ProcessEvent so that the synchronous fast-forward below runs instead.
            if (StartConditions.Count == 0 && Index == TGEventManager.DefaultSenarioQuestIndex)
            {
                yield return TGEventManager.Instance.StartCoroutine(StartQuest(false));
            }
            else if (StartConditions.Count > 0 && State == QuestState.None)
            {
                // The flag starts true and any unmet condition clears it. The loop does not stop
                // early, so every met condition still gets IsSatisfied set.
                allStartDataSatisfied = true;

                TGEventElementCondition conditionElement = null;

                for (int i = 0; i < StartConditions.Count; ++i)
                {
                    TGEventElement eventElement = StartConditions[i];
                    conditionElement = eventElement as TGEventElementCondition;

                    if (conditionElement != null)
                    {
                        // 시작 조건이 충족되면 퀘스트를 진행 상태로 바꾼다.
                        if (conditionElement.CheckIsSatisfied() == true)
                        {
                            conditionElement.IsSatisfied = true;
                        }
                        else
                        {
                            // 부족한 시작 조건이 있기 때문에 체크를 중지하지 않음!
                            allStartDataSatisfied = false;
                        }
                    }
                }
            }

            // Processs here means the auto-start above succeeded, so the script is replayed
            // without coroutines.
            if (Elements != null && State == QuestState.Processs)
            {
                ProcessEventImmediately();
            }
            else if (allStartDataSatisfied == true)
            {
                // 시작조건을 모두 삭제
                for (int i = 0; i < StartConditions.Count; ++i)
                {
                    // All start conditions are met, so their listeners are removed before the
                    // begin request is sent.
                    StartConditions[i].RemoveConditions();
                }

                // Yielding the nested iterator runs StartQuest to completion inside this
                // coroutine. ProcessEventImmediately then runs whether or not the begin request
                // succeeded.
                yield return StartQuest(false);
                ProcessEventImmediately();
            }
        }
    }

    /// <summary>
    /// Advances the script synchronously from the current progress. Events after the current group
    /// run through ExecuteImmediately, and the next condition goes to OnProgressChanged to become
    /// current; if no condition follows, the finish request is sent instead. With isTutorial, the
    /// method continues only when a CallFunction event sits between the current tutorial step and
    /// the next condition.
    /// </summary>
    public void ProcessEventImmediately(bool isTutorial = false)
    {
        bool isSkip = isTutorial;
        bool isNotNpc = false;

        if (isSkip)
        {
            // On the first tutorial call, both counters become 0 and isSkip stays true on every
            // path of the scan, so the method returns after this block without running anything.
            if (TutorialProgress == -1)
            {
                CurProgress = 0;
                TutorialProgress = 0;
                for (int i = 0; true; i++)
                {
                    if (Elements[i] is TGEventElementEvent)
                    {
                        if ((Elements[i] as TGEventElementEvent).type == TGEventElementEvent.EventType.CallFunction)
                        {
                            isSkip = true; //스킵할지 여부
                            isNotNpc = true;//NPC 필요없는 종류
                            break;
                        }
                        continue;
                    }
                    if (Elements[i] is TGEventElementCondition)
                        break;
                }
            }
            else
            {
                // For later tutorial steps, the scan begins just after the last condition of the
                // TutorialProgress group. A CallFunction event before the next condition clears
                // isSkip and sets isNotNpc; without one, the method returns.
                if (ConditionLine.ContainsKey(TutorialProgress) == false)
                    return;

                // Example: ConditionLine[100] = [3, 4] gives nextIndex 5.
                int nextIndex = ConditionLine[TutorialProgress][ConditionLine[TutorialProgress].Count - 1] + 1;
                for (int i = nextIndex; Elements.Count > i; i++)
                {
                    if (Elements[i] is TGEventElementEvent)
                    {
                        if ((Elements[i] as TGEventElementEvent).type == TGEventElementEvent.EventType.CallFunction)
                        {
                            isSkip = false;//스킵할지 여부
                            isNotNpc = true;//NPC 필요없는 종류
                            break;
                        }
                        continue;
                    }
                    if (Elements[i] is TGEventElementCondition)
                        break;
                }
            }
        }

        if (isSkip)
            return;

        // Not yet started: both counters become 0, every event before the first condition runs
        // immediately, and that first condition goes to OnProgressChanged. OnProgressChanged sets
        // the counters to its Progress and registers its listeners.
        if (CurProgress == -1)
        {
            CurProgress = 0;
            TutorialProgress = 0;

            for (int i = 0; true; ++i)
            {
                if (Elements[i] is TGEventElementEvent)
                {
                    (Elements[i] as TGEventElementEvent).ExecuteImmediately();
                    continue;
                }

                if (Elements[i] is TGEventElementCondition)
                {
                    // Started as a separate coroutine, so this method returns without waiting for
                    // it.
                    TGEventManager.Instance.StartCoroutine( OnProgressChanged(null, Elements[i] as TGEventElementCondition));
                    break;
                }
            }
        }
        else
        {
            // If the current progress has no condition group, nothing changes.
            if (ConditionLine.ContainsKey(CurProgress) == false)
                return;

            int nextIndex = 0;

            // In the tutorial path, the scan starts after the TutorialProgress group instead of
            // the CurProgress group.
            if (isNotNpc)
            {
                nextIndex = ConditionLine[TutorialProgress][ConditionLine[TutorialProgress].Count - 1] + 1;
            }
            else
            {
                nextIndex = ConditionLine[CurProgress][ConditionLine[CurProgress].Count - 1] + 1;
            }

            int tmpNextIndex = nextIndex;
            // A GotoProgress event before the next condition marks the segment as a jump. None of
            // the segment's events then run here, the GotoProgress included, and only the next
            // condition is activated.
            bool IsNextCondition = false;
            for (int i = tmpNextIndex; Elements.Count > i; i++)
            {
                if (Elements[i] is TGEventElementEvent)
                {
                    if ((Elements[i] as TGEventElementEvent).type == TGEventElementEvent.EventType.GotoProgress)
                    {
                        IsNextCondition = true;
                        break;
                    }
                    continue;
                }
                if (Elements[i] is TGEventElementCondition)
                    break;
            }

            // Example: ConditionLine[100] = [3, 4], Elements[5] is an event and Elements[6] is a
            // condition with Progress 200. With CurProgress 100, Elements[5] runs and then 200
            // becomes current. If Elements ends before another condition, the finish request is
            // sent instead.
            for (int i = nextIndex; true; ++i)
            {
                if (Elements.Count <= i)
                {
                    TGEventManager.Instance.StartCoroutine( SendFinishQuest() );
                    break;
                }

                if (Elements[i] is TGEventElementEvent)
                {
                    if (IsNextCondition == false)
                        (Elements[i] as TGEventElementEvent).ExecuteImmediately();
                    continue;
                }

                if (Elements[i] is TGEventElementCondition)
                {
                    TGEventManager.Instance.StartCoroutine( OnProgressChanged(null, Elements[i] as TGEventElementCondition));
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Sends the finish request, waits for it, then marks the quest Finished whatever the response
    /// was. Unlike StartQuest, it claims QuestResponse without first waiting for an earlier pending
    /// request.
    /// </summary>
    public IEnumerator SendFinishQuest()
    {
        QuestResponse = QuestResponseEnum.WAIT_PACKET;

        if (Type == QuestType.Daily)
        {
            TGWWW.Instance.RequestHttp(new TGPacketDailyQuestEnd(questID), OnQuestResult);
            // The daily achievement counter rises by 1 when the end request is sent, before its
            // response arrives.
            TGAchievement.Instance.IncreaseValue(TGEnums.AchievementType.DailyQuestComplete, 1);
        }
        else
            TGWWW.Instance.RequestHttp(new TGPacketQuestEnd(Index), OnQuestResult);
        
        while (QuestResponse == QuestResponseEnum.WAIT_PACKET)
        {
            yield return TGUtil.WaitForEndOfFrame;
        }

        ChangeState(QuestState.Finished);
    }

    // 관련 이벤트 처리
    public IEnumerator ProcessEvent(TGEventElementCondition condition, bool SkipEvent)
    {
        // Runs the script segment after a satisfied condition, or from element 0 when condition is
        // null. It executes and awaits each event until the next condition group becomes current,
        // or until Elements runs out and the quest finishes. The satisfied condition's Progress
        // becomes CurProgress first, and the jump check in the loop relies on that.
        if (condition != null)
            CurProgress = condition.Progress;

        // 튜토리얼 진행 단계 기록
        QuestAdjustCheck(CurProgress);


        if (TGBattleUI.Instance)
            TGBattleUI.Instance.RestoreBattleSpeed();

        // Start index is the condition's "Goto" element if set, else the element after the
        // condition, and 0 for a null condition. Example: a condition at LineIndex 7 without Goto
        // starts at 8.
        int index = condition == null ? -1 : condition.GetInt("Goto", -1); //조건의 goto 위치부터 event를 실행시킴.

        if (index == -1)
            index = condition == null ? 0 : condition.LineIndex + 1;

        TGEventManager.Instance.EnableEventUI();
        // Cleared after the loop on every way out of it, including when OnProgressChanged stops on
        // a failed report.
        TGEventManager.Instance.NowEventPlaying = true;
        bool bHasExecuteableEvent = false;

        while (true)
        {
            // End of script: the satisfied condition is reported through OnProgressChanged with no
            // new condition, any pending request is awaited, and then the finish request is sent.
            if (index >= Elements.Count)  //이 퀘스트 끝?
            {
                TGEventManager.Instance.DisableEventUI();
                yield return OnProgressChanged(condition, null);

                while (QuestResponse == QuestResponseEnum.WAIT_PACKET)
                {
                    yield return TGUtil.WaitForEndOfFrame;
                }

                yield return SendFinishQuest(); //퀘스트 완료 패킷 전송
                break;
            }

            if (Elements[index] is TGEventElementEvent) //이벤트인 경우
            {
                if (!SkipEvent)
                {
                    // Each event receives the element after it, or null when it is the last
                    // element.
                    yield return (Elements[index] as TGEventElementEvent).Execute(Elements.Count <= (index + 1) ? null : Elements[index + 1]);
                }
                else
                {
                    // With SkipEvent, events are not executed at all. Only the fact that one
                    // existed is kept, for the skip message below.
                    bHasExecuteableEvent = true;
                }

                // Outside biographies, an event that changed CurProgress away from the satisfied
                // condition's Progress ends this run, without reporting and without activating
                // another group.
                if (Type != QuestType.Biography)
                {
                    if (condition != null && CurProgress != condition.Progress)
                    {
                        TGEventManager.Instance.DisableEventUI();
                        break;
                    }
                }

                ++index;
            }
            else if (Elements[index] is TGEventElementCondition)//컨디션인 경우 CurProgress를 바꾸면서 서버에게 "여기까지 도달했어요"라고 보고하는 거 
            {
                TGEventManager.Instance.DisableEventUI();
                // The satisfied condition is reported and the found condition's group becomes
                // current. The loop stops here, so later events wait until that group is
                // satisfied.
                yield return OnProgressChanged(condition, Elements[index] as TGEventElementCondition); //퀘스트 진행도에 따라 조건에 맞는 거 찾아서 실행/서버에게 보고.
                break;
            }
        }

        // Once any narration already on screen closes, shows one message naming the skipped quest,
        // with a daily tag for daily quests, and waits for it to close. The second loop also waits
        // while no narration instance exists yet.
        if (SkipEvent)
        {
            if (bHasExecuteableEvent)
            {
                TGEventManager.Instance.EnableEventUI();

                while (TGUIConv_Narration.Instance && TGUIConv_Narration.Instance.IsShow())
                {
                     yield return TGUtil.WaitForEndOfFrame;
                }

                string skipMsg = string.Format(Localization.Get("UIQuestSkipped"), Type == QuestType.Daily ? "(" + Localization.Get("UIDaily") + ")" : string.Empty, Name);
                TGWndOpenHelper.Instance.ShowNarrationMsg(skipMsg, null);
               
                while (TGUIConv_Narration.Instance == null || TGUIConv_Narration.Instance.IsShow() == true)
                {
                    yield return TGUtil.WaitForEndOfFrame;
                }

                TGEventManager.Instance.DisableEventUI();
            }
        }

        TGEventManager.Instance.NowEventPlaying = false;

        if (TGBattleUI.Instance)
            TGBattleUI.Instance.ResetBattleSpeed();
    }

    /// <summary>
    /// Moves progress to newCondition's group and reports the finished condition. The counters
    /// change before the report; if the report fails, the player is offered a logout and the new
    /// group's listeners and indicators are not set up. A null condition skips the report, and a
    /// null newCondition skips the move and the listener setup.
    /// </summary>
    private IEnumerator OnProgressChanged(TGEventElementCondition condition, TGEventElementCondition newCondition)
    {
        if (newCondition != null)
        {
            TutorialProgress = newCondition.Progress;
            CurProgress = newCondition.Progress;
        }

        if (condition != null)
        {
            // Runs as its own coroutine on the event manager and is awaited before the response is
            // checked.
            yield return TGEventManager.Instance.StartCoroutine(OnConditionFinished(condition));

            if (QuestResponse == QuestResponseEnum.FAIL)
            {
                TGWndOpenHelper.Instance.ShowConfirmWnd("", "UIMsgInvalidVersion", TGUIMsg.MsgType.OK,
                () => TGSceneManager.Instance.OnLogout(), null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None);

                yield break;
            }
        }

        if (newCondition != null)
        {
            List<TGEventElementCondition> Conditions = FindCondition(newCondition.Progress);

            for (int i = 0; i < Conditions.Count; i++)
            {
                // Every condition that shares the new progress number gets its listener
                // registered.
                Conditions[i].CheckAndAddListenerCondition();
            }

            // Indicators are rebuilt for the new progress.
            ResetIndicator(CurProgress);
        }
    }

    /// <summary>
    /// Jumps the quest to newProgress: tells the server through a progress-back packet, swaps the
    /// condition listeners to the new group, then replays the events after that group's first
    /// condition. newProgress must be a ConditionLine key; otherwise the packet carries 0 and
    /// conditions[0] below throws ArgumentOutOfRangeException.
    /// </summary>
    public IEnumerator StartProgress(int newProgress)
    {
        QuestResponse = QuestResponseEnum.WAIT_PACKET;

        List<int> RelConditions = null;
        int ServerProgressID = 0;
        // The server receives the progress of the nearest earlier condition with a different
        // number. Example: with conditions at element 0 (Progress 100) and elements 2 and 3
        // (Progress 200), FindPrevCondition(200, 2) returns 100. With no earlier condition it
        // returns -1.
        if (ConditionLine.TryGetValue(newProgress, out RelConditions) == true)
            ServerProgressID = FindPrevCondition(newProgress, RelConditions[0]);

        if (Type == QuestType.Daily)
            TGWWW.Instance.RequestHttp(new TGPacketDailyQuestProgressBack(questID, ServerProgressID), OnQuestResult);
        else
        TGWWW.Instance.RequestHttp(new TGPacketQuestProgressBack(Index, ServerProgressID), OnQuestResult);

        while (QuestResponse == QuestResponseEnum.WAIT_PACKET)
        {
            yield return TGUtil.WaitForEndOfFrame;
        }

        // Listeners of the current group are removed before the counters move, so the old group's
        // conditions are no longer registered after the jump.
        List<TGEventElementCondition> conditions = FindCondition(CurProgress);
        for (int i = 0; i < conditions.Count; ++i)
        {
            conditions[i].RemoveConditions();
        }

        TutorialProgress = newProgress;
        CurProgress = newProgress;

        conditions = FindCondition(CurProgress);

        yield return TGEventManager.Instance.StartCoroutine(OnProgressChanged(null, conditions[0]));
        // Runs as a nested iterator, so StartProgress completes only after the replayed segment
        // ends.
        yield return ProcessEvent(conditions[0], false);
    }

    /// <summary>
    /// Sends the same request and swaps listeners like StartProgress, but replays no events; the
    /// quest just waits at newProgress's group. The same ConditionLine precondition applies.
    /// </summary>
    public IEnumerator ChangeProgress(int newProgress)
    {
        QuestResponse = QuestResponseEnum.WAIT_PACKET;

        List<int> RelConditions = null;
        int ServerProgressID = 0;
        if (ConditionLine.TryGetValue(newProgress, out RelConditions) == true)
            ServerProgressID = FindPrevCondition(newProgress, RelConditions[0]);

        if (Type == QuestType.Daily)
            TGWWW.Instance.RequestHttp(new TGPacketDailyQuestProgressBack(questID, ServerProgressID), OnQuestResult);
        else
        TGWWW.Instance.RequestHttp(new TGPacketQuestProgressBack(Index, ServerProgressID), OnQuestResult);

        while (QuestResponse == QuestResponseEnum.WAIT_PACKET)
        {
            yield return TGUtil.WaitForEndOfFrame;
        }

        List<TGEventElementCondition> conditions = FindCondition(CurProgress);
        for (int i = 0; i < conditions.Count; ++i)
        {
            conditions[i].RemoveConditions();
        }

        TutorialProgress = newProgress;
        CurProgress = newProgress;

        conditions = FindCondition(CurProgress);

        yield return TGEventManager.Instance.StartCoroutine(OnProgressChanged(null, conditions[0]));
    }

    /// <summary>
    /// Restores progress from the server's value after loading. Example: if the last condition in
    /// Elements has Progress 900 and the server sends 1000, 900 is used.
    /// </summary>
    public void SetCurConditionUsingServerData(int progressID)
    {
        // 서버에게 받은 값으로 현재 조건을 지정한다.
        if (progressID > GetLastProgress())
        {
            progressID = GetLastProgress();
        }

        ServerProgress = progressID;

        // All start and active condition listeners are removed first, so the listening conditions
        // afterwards come from what ProcessEventImmediately activates.
        RemoveActiveConditions();

        List<int> relConditions = null;
        if (ConditionLine.TryGetValue(progressID, out relConditions) == true)
        {
            TutorialProgress = progressID;
            CurProgress = progressID;
            // ProcessEventImmediately runs the events after this group and makes the next
            // condition current, or sends the finish request if none follows.
            ProcessEventImmediately();
        }
        else if (progressID == 0)
        {
            // A server value of 0 with no group means the script has not run, so it replays from
            // element 0. Any other value without a group leaves the counters unchanged.
            TutorialProgress = -1;
            CurProgress = -1;
            ProcessEventImmediately();
        }
    }
    
    /// <summary>
    /// Withdraws the listeners of ActiveConditions and StartConditions. CurrentActiveConditions is
    /// not touched.
    /// </summary>
    public void RemoveActiveConditions()
    {
        for (int i = 0; i < ActiveConditions.Count; ++i)
        {
            ActiveConditions[i].RemoveConditions();
        }

        for (int i = 0; i < StartConditions.Count; ++i)
        {
            StartConditions[i].RemoveConditions();
        }
    }

    // InProgressID : 현재 상황 (찾으려는 다음 조건이 아님)
    public int FindNextCondition(int InProgressID, int indexInElement)
    {
        // Scans forward from indexInElement and returns the progress of the first condition whose
        // number differs from InProgressID, or -1 when none remains. Conditions sharing
        // InProgressID are skipped, so the result is the next group, not a sibling.
        for (int i = indexInElement; i < Elements.Count; ++i)
        {
            if (Elements[i] is TGEventElementCondition && (Elements[i] as TGEventElementCondition).Progress != InProgressID)
                return (Elements[i] as TGEventElementCondition).Progress;
        }

        return -1;
    }

    
    /// <summary>
    /// 마지막 조건의 진행값을 반환
    /// </summary>
    /// <returns></returns>
    public int GetLastProgress()
    {
        int nMaxProgressID = -1;

        // Returns the progress of the last condition in element order, not the largest number, and
        // -1 when Elements has no conditions.
        for (int i = Elements.Count - 1; i >= 0; --i)
        {
            if (Elements[i] is TGEventElementCondition)
            {
                return (Elements[i] as TGEventElementCondition).Progress;
            }
        }

        return nMaxProgressID;
    }

    // InProgressID : 현재 상황 (찾으려는 이전 조건이 아님)
    public int FindPrevCondition(int InProgressID, int indexInElement)
    {
        // Mirror of FindNextCondition that walks backwards; indexInElement itself is checked
        // first.
        for (int i = indexInElement; i >= 0; --i)
        {
            if (Elements[i] is TGEventElementCondition && (Elements[i] as TGEventElementCondition).Progress != InProgressID)
                return (Elements[i] as TGEventElementCondition).Progress;
        }

        return -1;
    }

    // 해당 진행 상황에 맞는 조건을 반환
    public List<TGEventElementCondition> FindCondition( int InProgressID ) // InProgressID : 현재 상황 (찾으려는 이전 조건이 아님)
    {
        // A fresh list is built on every call. A progress without a group yields an empty list.
        List<TGEventElementCondition> result = new List<TGEventElementCondition>();

        List<int> conditionIndexs = null;
        if (ConditionLine.TryGetValue(InProgressID, out conditionIndexs) == true)
        {
            for (int i = 0; i < conditionIndexs.Count; ++i)
            {
                // Entries are cast with as, so a ConditionLine index pointing at a non-condition
                // element becomes null in the list.
                result.Add(Elements[conditionIndexs[i]] as TGEventElementCondition);
            }
        }

        return result;
    }

    public bool IsFinished()
    {
        if (QuestState.Finished == State)
            return true;

        return false;
    }

    public bool IsProgressing()
    {
        // Delegates to the event manager, which decides by Index.
        return TGEventManager.Instance.IsNowProgressing(Index);
    }

    public void AddQuestObject(string name, GameObject gameObject)
    {
        // Dictionary.Add throws ArgumentException when the name is already registered, so each
        // object needs a unique name.
        QuestObjects.Add(name, gameObject);
    }

    public GameObject GetQuestObject( string name )
    {
        if (QuestObjects.ContainsKey(name))
            return QuestObjects[name];

        return null;
    }

    public void RemoveQuestObject(string name)
    {
        if (QuestObjects.ContainsKey(name))
        {
            // The GameObject is destroyed as well as removed from the map; a name that is not
            // registered is ignored.
            GameObject.Destroy(QuestObjects[name]);
            QuestObjects.Remove(name);
        }
    }

    public void RemoveAllQuestObject()
    {
        // Destroys every tracked object, then clears the map after the loop, since a dictionary
        // cannot be modified while it is enumerated.
        foreach (KeyValuePair<string, GameObject> pair in QuestObjects)
        {
            GameObject.Destroy(pair.Value);
        }

        QuestObjects.Clear();
    }

    // 서버에서 온 퀘스트 요청 응답 처리
    void OnQuestResult(bool Success, LitJson.JsonData Recv)
    {
        // Callback for every quest request. A successful response carrying reward keys hands
        // completion to ShowRewardPopup, which sets SUCCESS only after its popups close, so the
        // waiting coroutine resumes after the player has seen the rewards.
        if (Success == true)
        {
            if (Recv.HasValue("heros") || Recv.HasValue("items") || Recv.HasValue("equipitems") || Recv.HasValue("del_items") || Recv.HasValue("userinfo") || Recv.HasValue("item_results"))
            {
                TGEventManager.Instance.StartCoroutine(ShowRewardPopup(Recv));
            }
            else
            {
                QuestResponse = QuestResponseEnum.SUCCESS;
            }

            if (Recv.HasValue("quest"))
            {
                // The "quest" value is itself a JSON string and is parsed a second time to read
                // the server's progress.
                LitJson.JsonData QuestInfo = LitJson.JsonMapper.ToObject((string)Recv["quest"]);
                ServerProgress = (int)QuestInfo["progress"];
            }

            // For sub and daily quests, checks the condition group that follows the server's
            // progress. If that group is a single TownNodeArrive condition with no further
            // condition group after it, the quest is queued through the event manager's
            // AddCompleteQuest with zero amounts.
            if (Type == QuestType.SubQuest || Type == QuestType.Daily) //  Daily일일퀘스트
            {
                if (ConditionLine.ContainsKey(ServerProgress) == false || ConditionLine[ServerProgress].Count < 1)
                    return;

                // Example: ServerProgress 100 with ConditionLine[100] = [3, 4] starts the search
                // at element 5 and takes the first condition found.
                int eventIndex = ConditionLine[ServerProgress][ConditionLine[ServerProgress].Count - 1] + 1;
                int nextConditionProgressValue = 0;
                while (eventIndex < Elements.Count)
                {
                    if ((Elements[eventIndex] is TGEventElementCondition) == false)
                    {
                        eventIndex += 1;
                    }
                    else
                    {
                        nextConditionProgressValue = (Elements[eventIndex] as TGEventElementCondition).Progress;
                        break;
                    }
                }

                // Returns both when no condition follows the group and when the next condition is
                // numbered 0.
                if (nextConditionProgressValue == 0)
                    return;

                List<TGEventElementCondition> conditions = FindCondition(nextConditionProgressValue);

                if ( conditions.Count == 1 && conditions[0].type == TGEventElementCondition.ConditionType.TownNodeArrive && FindNextCondition(nextConditionProgressValue, eventIndex) == -1 )
                    TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.AddCompleteQuest(new TGEventManager.QuestRewardInfo(Index, this, Type, 0, 0)));
            }
        }
        else
        {
            QuestResponse = QuestResponseEnum.FAIL;
        }
    }

    /// <summary>
    /// Collects rewards from the response into item index and count pairs, then shows one get-item
    /// window per pair and one narration per new hero, waiting for each to close. Afterwards it
    /// applies items, equipment, deletions, heroes and user goods to the player data, and finally
    /// releases the waiting request.
    /// </summary>
    private IEnumerator ShowRewardPopup(LitJson.JsonData Recv)
    {
        Dictionary<int, int> GetItems = new Dictionary<int, int>();

        if (Recv.HasValue("item_results") && Recv.HasValue("item_counts"))
        {
            LitJson.JsonData JsonData = LitJson.JsonMapper.ToObject((string)Recv["item_results"]);
            LitJson.JsonData JsonDataCount = LitJson.JsonMapper.ToObject((string)Recv["item_counts"]);

            // The two arrays are paired by position and ignored unless their lengths match.
            // Example: results [10, 10] with counts [2, 3] give item 10 a count of 5.
            if (JsonData.Count == JsonDataCount.Count)
            {
                for (int i = 0; i < JsonData.Count; i++)
                {
                    if (GetItems.ContainsKey((int)JsonData[i]) == false)
                    {
                        GetItems.Add((int)JsonData[i], 0);
                    }

                    GetItems[(int)JsonData[i]] += (int)JsonDataCount[i];
                }
            }
        }

        if (Recv.HasValue("equipitems"))
        {
            LitJson.JsonData JsonData = LitJson.JsonMapper.ToObject((string)Recv["equipitems"]);

            for (int i = 0; i < JsonData.Count; i++)
            {
                if (GetItems.ContainsKey((int)JsonData[i]["itemindex"]) == false)
                {
                    GetItems.Add((int)JsonData[i]["itemindex"], 0);
                }

                // Each equipment entry counts as one of its itemindex.
                GetItems[(int)JsonData[i]["itemindex"]] += 1;
            }
        }

        if (Recv.HasValue("userinfo"))
        {
            LitJson.JsonData UserInfo = LitJson.JsonMapper.ToObject((string)Recv["userinfo"]);

            // Currency rewards are the increase over the amounts currently held. Held amounts are
            // updated only later through UpdateUserGoods, so the difference can still be measured
            // here. Example: held gold 500 and response gold 800 give 300 under
            // TGGlobal.CroneIndex.
            if ((int)UserInfo["gold"] > TGMasterInfos.Instance.MasterGold)
            {
                GetItems.Add(TGGlobal.CroneIndex, ((int)UserInfo["gold"] - TGMasterInfos.Instance.MasterGold));
            }

            if ((int)UserInfo["supergodstone"] > TGMasterInfos.Instance.MasterFreeSuperGodStone)
            {
                GetItems.Add(3, ((int)UserInfo["supergodstone"] - TGMasterInfos.Instance.MasterFreeSuperGodStone));
            }

            if ((int)UserInfo["godstone"] > TGMasterInfos.Instance.MasterGodStone)
            {
                GetItems.Add(4, ((int)UserInfo["godstone"] - TGMasterInfos.Instance.MasterGodStone));
            }
        }

        foreach (KeyValuePair<int, int> item in GetItems)
        {
            if (Type == QuestType.Biography)
            {
                // Biography quests open the window with "SenarioEnd"; all other types use
                // "QuestEnd".
                TGWndOpenHelper.Instance.ShowGetItem(item.Key, item.Value, "SenarioEnd", false, false);
            }
            else
            {
                TGWndOpenHelper.Instance.ShowGetItem(item.Key, item.Value, "QuestEnd", false, false);
            }

            // Waits until the window exists and is hidden again before the next one opens.
            while (!TGUIWndGetItem.Instance || TGUIWndGetItem.Instance.IsShow())
            {
                yield return TGUtil.WaitForEndOfFrame;                
            }
        }

        if (Recv.HasValue("heros"))
        {
            LitJson.JsonData JsonData = LitJson.JsonMapper.ToObject((string)Recv["heros"]);

            for (int i = 0; i < JsonData.Count; i++)
            {
                TGCharsTable.Character CharTableData = TGCharsTable.Instance.GetCharacter((int)JsonData[i]["characterindex"]);
                TGWndOpenHelper.Instance.ShowNarrationMsg(Localization.Get(CharTableData.NameSID) + Localization.Get("UIMsgGetCharacter"), null, false);

                // Each hero's narration must close, detected by MsgRoot becoming inactive, before
                // the next one is shown.
                while (TGUIConv_Narration.Instance == null || TGUIConv_Narration.Instance.MsgRoot.activeSelf)
                {
                    yield return TGUtil.WaitForEndOfFrame;
                }
            }
        }

        // Player data is updated only after every popup has been dismissed.
        if (Recv.HasValue("items"))
        {
            TGBagage.Instance.AddItems((string)Recv["items"]);
        }

        if (Recv.HasValue("equipitems"))
        {
            TGEquipments.Instance.AddItems((string)Recv["equipitems"]);
        }

        if (Recv.HasValue("del_items"))
        {
            LitJson.JsonData Items = LitJson.JsonMapper.ToObject((string)Recv["del_items"]);

            for (int i = 0; i < Items.Count; i++)
            {
                TGBagage.Instance.RemoveItem((int)Items[i]);
            }
        }

        if (Recv.HasValue("heros"))
        {
            TGHeroes.Instance.AddHeroes((string)Recv["heros"]);
        }

        if (Recv.HasValue("userinfo"))
        {
            TGMasterInfos.Instance.UpdateUserGoods(LitJson.JsonMapper.ToObject((string)Recv["userinfo"]));
        }

        // Releases the coroutine waiting in a request loop.
        QuestResponse = QuestResponseEnum.SUCCESS;
    }

    /// <summary>
    /// Reports the reward of the last condition in Elements. The values stay -1 and 0 when there is
    /// no condition or it has no reward key.
    /// </summary>
    public void GetRewarItemInfo(out int InItemIndex, out int InItemCount)
    {
        InItemIndex = -1;
        InItemCount = 0;

        for (int i = Elements.Count - 1; i >= 0; --i)
        {
            TGEventElementCondition tmpCondition = Elements[i] as TGEventElementCondition;
            if (tmpCondition != null)
            {
                GetConditionReward(ref InItemIndex, ref InItemCount, tmpCondition);
                break;
            }
        }
    }

    /// <summary>
    /// Keys are checked in a fixed priority (SuperGodStone, Gold, GodStone, then Item), and only
    /// the first one present is used. With none present, the ref values are left unchanged.
    /// </summary>
    public void GetConditionReward(ref int InItemIndex, ref int InItemCount, TGEventElementCondition tmpCondition)
    {
        if (tmpCondition.HasValue("SuperGodStone"))
        {
            InItemIndex = 3;
            InItemCount = tmpCondition.GetInt("SuperGodStone", -1);
        }
        else if (tmpCondition.HasValue("Gold"))
        {
            InItemIndex = 1;
            InItemCount = tmpCondition.GetInt("Gold", -1);
        }
        else if (tmpCondition.HasValue("GodStone"))
        {
            InItemIndex = 4;
            InItemCount = tmpCondition.GetInt("GodStone", -1);
        }
        else if (tmpCondition.HasValue("Item"))
        {
            string itemData = tmpCondition.GetString("Item", string.Empty);
            // Item holds either a bare index or "index,count". Example: "1201,5" gives index 1201
            // and count 5; "1201" gives 1201 and 1.
            string[] datas = itemData.Split(new char[] { ',' });
            if (datas.Length < 2)
            {
                InItemIndex = tmpCondition.GetInt("Item", -1);
                InItemCount = 1;
            }
            else
            {
                InItemIndex = -1;
                InItemCount = 0;
                // int.TryParse writes 0 to its out value on failure, so an unparsable part becomes
                // 0 rather than the -1 set above.
                int.TryParse(datas[0], out InItemIndex);
                int.TryParse(datas[1], out InItemCount);
            }
        }
    }

    /// <summary> 
    /// 튜토리얼 진행 단계 기록
    /// </summary>
    /// <param name="progress"></param>
    private void QuestAdjustCheck(int progress)
    {
        // Only these progress values trigger a TGUtil.Adjust call with a fixed label; any other
        // value does nothing. ProcessEvent calls this once per run with CurProgress.
        if (progress.Equals(400))
        {
            TGUtil.Adjust("0152_comm_with_host");
        }
        else if (progress.Equals(900))
        {
            TGUtil.Adjust("0156_exittown");
        }
        else if (progress.Equals(1000))
        {
            TGUtil.Adjust("0157_1_stage_start");
        }
        else if (progress.Equals(2400))
        {
            TGUtil.Adjust("0165_comm_with_host");
        }
        else if (progress.Equals(2520))
        {
            TGUtil.Adjust("0171_enter_burn_raspia");
        }
        else if (progress.Equals(2530))
        {
            TGUtil.Adjust("0172_exit_burn_raspia");
        }
        else if (progress.Equals(2700))
        {
            TGUtil.Adjust("0173_2_stage_loading_start");
        }
    }
}
