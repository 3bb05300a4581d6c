/*
 * Holds quest and event state for the game as one MonoBehaviour, reached through the static
 * Instance property. Start builds per-type condition and actor buckets, then parses quest tables
 * from CSV and event-actor tables from XML into dictionaries keyed by quest index. Callers pass
 * condition parameters to PropagateConditionChanged, which finds registered conditions by type and
 * composed key. It splits the ones that pass into regular-quest, scenario and actor groups and
 * runs them in that order. Server JSON is merged by DecryptQuestInfos, which then restarts
 * UpdateRoutine; that loop drains deferred finished quests and reserved conditions, waiting for
 * the end of the frame between passes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class TGEventManager : MonoBehaviour
{
	#region Define

	/// <summary>
	/// Inspector entry pairing a table asset with the quest type given to every quest parsed from
	/// it. ResetData parses QuestAssets entries as CSV and EventActorAssets entries as XML,
	/// whatever the type.
	/// </summary>
	[System.Serializable]
	public class EventAsset
	{
		public TextAsset TextAsset = null;
		/// <summary>
		/// Any type other than Biography, SubQuest or Daily makes LoadCSVAsset store the quest in
		/// Senarios.
		/// </summary>
		public TGQuest.QuestType questType = TGQuest.QuestType.Senario;
	}

	// Reward View를 위한 퀘스트 정보
	public class QuestRewardInfo
	{
		/// <summary>
		/// QuestIndex is what AddCompleteQuest and RemoveCompleteQuest compare to find duplicate
		/// entries in QuestCompletes.
		/// </summary>
		public int QuestIndex;
		public TGQuest Quest;
		public TGQuest.QuestType Type;
		public int rewardItem = 0;
		public int Count = 0;

		/// <summary>
		/// key and value default to 0 and are stored as rewardItem and Count.
		/// </summary>
		public QuestRewardInfo(int index, TGQuest InQuest, TGQuest.QuestType type, int key = 0, int value = 0)
		{
			QuestIndex = index;
			Quest = InQuest;
			Type = type;
			rewardItem = key;
			Count = value;
		}

		/// <summary>
		/// Passed to ShowSubQuestComplete so the popup can tell a scenario completion from other
		/// quest types.
		/// </summary>
		public bool isSenario()
		{
			return Type == TGQuest.QuestType.Senario;
		}
	}

	#endregion Define

    #region Static

    // Senario가 호출이 안되서 오류날때 시스템적으로 방지하기 위해(기획에서 ChapterEnd를 호출 안하는 경우가 있음)
    public static int DefaultSenarioQuestIndex = 1000;

    /// <summary>
    /// Instance casts Target, which Awake sets. Before Awake runs, Instance returns null, and the
    /// weak reference alone does not keep the manager alive.
    /// </summary>
    private static System.WeakReference s_Instance = new System.WeakReference(null);

    #endregion Static

    // EventManger
    public UICamera MainUICamera;
    /// <summary>
    /// Captured in Awake from MainUICamera. It is restored when EnableUIEventCnt drops back to zero
    /// and again in Reset.
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
    public int MainUICameraMask;
    [System.NonSerialized]
    [HideInInspector]
    public bool NowEventPlaying = false;
    /// <summary>
    /// True while StartHandleFinishQuests runs; UpdateRoutine checks it so only one handling pass
    /// is started at a time.
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
    public bool InHandleFInishQuests = false;

    /// <summary>
    /// Its alpha is driven by FadeEffectRoutinePlay, which also shows or hides its GameObject.
    /// </summary>
    public UIPanel FadeEffectPanel;

    /// <summary>
    /// Every marker created by ReqCreateIndicator is parented under this transform.
    /// </summary>
    public GameObject IndicatorParent;

    public delegate void IndicatorObjectUpdated();
    /// <summary>
    /// Raised by ReqCreateIndicator after the new marker has been added to ActiveIndicatorObjects.
    /// </summary>
    public static IndicatorObjectUpdated OnIndicatorObjectUpdated;

    public delegate void CreateIndicatorCallback(TGEventElement eventElement, GameObject indicator);
    public delegate void IndicatorAdded(TGEventElementIndicator Indicator);
    /// <summary>
    /// Raised by AddActiveIndicator on every call, including when it replaces the indicator already
    /// stored for a quest.
    /// </summary>
    public static IndicatorAdded OnIndicatorAdded;

    public delegate void IndicatorRemoved(TGEventElementIndicator Indicator);
    /// <summary>
    /// Raised by RemoveActiveIndicator before the entry is removed, and only when the index was
    /// present.
    /// </summary>
    public static IndicatorRemoved OnIndicatorRemoved;

    public delegate void QuestUpdated(TGQuest quest);
    /// <summary>
    /// UpdateQuestInfo invokes this with null, so handlers must accept a null quest meaning that
    /// quest data in general changed.
    /// </summary>
    public static QuestUpdated OnQuestUpdated;

	/// <summary>
	/// Loaded on first use by DecryptQuestInfos. ReqCreateIndicator instantiates it, so markers can
	/// only be created after that method has run.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public GameObject QuestMarkerPrefab = null;

    [System.NonSerialized]
    [HideInInspector]
    public GameObject QuestNPCMarkerPrefab = null;

    [System.NonSerialized]
    [HideInInspector]
    public GameObject QuestShopMarkerPrefab = null;

    [System.NonSerialized]
    [HideInInspector]
    public TGQuest ReservedQuest = null;

    /// <summary>
    /// Nesting count for EnableEventUI and DisableEventUI. Only the steps from 0 to 1 and from 1 to
    /// 0 change camera masks.
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
    public int EnableUIEventCnt = 0;

    /// <summary>
    /// FadeEffectRoutinePlay is started by method name without arguments, so the FadeEffectRoutine
    /// overloads hand it delay, duration and direction through these fields.
    /// </summary>
    private float FadeDelay = 0.0f;
    private float FadeDuration = 0.0f;
    private bool FadeFadein = false;

	// 퀘스트 리스트 관련
	// 메인 진행 퀘스트
	[System.NonSerialized]
	[HideInInspector]
	public Dictionary<int, TGQuest> CurrentFinishQuests = new Dictionary<int, TGQuest>();

	/// <summary>
	/// Quests whose completion has already been propagated. StartHandleFinishQuests adds each quest
	/// once, and only then fires its FinishQuest condition.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public Dictionary<int, TGQuest> FinishedQuests = new Dictionary<int, TGQuest>();

	/// <summary>
	/// Checked by IsStartable and IsNowProgressing. Entries are removed when
	/// StartHandleFinishQuests, ResetQuest or DecryptDailyQuestInfos handle the quest.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public Dictionary<int, TGQuest> StartQuests = new Dictionary<int, TGQuest>();

	/// <summary>
	/// Keyed by quest Index. When two rows share an index, the quest parsed first is kept.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public Dictionary<int, TGQuest> Senarios = new Dictionary<int, TGQuest>();

	// 서브 퀘스트
	[System.NonSerialized]
	[HideInInspector]
	public Dictionary<int, TGQuest> SubQuests = new Dictionary<int, TGQuest>();
	/// <summary>
	/// Holds only sub quests whose TownIndex is not -1, grouped by town; the town count methods
	/// read it.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public Dictionary<int, List<TGQuest>> SubQuestsTownKey = new Dictionary<int, List<TGQuest>>();

	// 생애
	[System.NonSerialized]
	[HideInInspector]
	public Dictionary<int, TGQuest> Biographies = new Dictionary<int, TGQuest>();

    // 서브 퀘스트 (리뉴얼 이전 DailyQuest) 퀘스트
	[System.NonSerialized]
	[HideInInspector]
	public Dictionary<int, TGQuest> ActiveDailyQuests = new Dictionary<int, TGQuest>();
	/// <summary>
	/// Rebuilt from scratch each time DecryptDailyQuestInfos accepts a payload.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public Dictionary<int, List<TGQuest>> ActiveDailyQuestsTownKey = new Dictionary<int, List<TGQuest>>();

    //------------- New Daily Quest
    [System.NonSerialized]
    [HideInInspector]
    public Dictionary<int, TGQuest> DailyQuests = new Dictionary<int, TGQuest>();
    //-------------

	// EventActor 리스트
	private List<Dictionary<long, List<TGEventActor>>> Actors = new List<Dictionary<long, List<TGEventActor>>>();

	// Key = Event.Param.GetKey(), 발생될 수 있는 Condition 정리 (destroy, 클리어 모양) : 성능 향상을 위해
	private List<Dictionary<long, List<TGEventElementCondition>>> RegisteredConditions = new List<Dictionary<long, List<TGEventElementCondition>>>();

	// 현재 지형에 있는 인디케이터들
	[System.NonSerialized]
	[HideInInspector]
	public List<TGIndicatorObject> ActiveIndicatorObjects = new List<TGIndicatorObject>();

	// Quest에서 사용하는 테이블 리스트
	public List<EventAsset> QuestAssets = new List<EventAsset>();
	/// <summary>
	/// Parsed as XML, and only EventActor nodes are read from them.
	/// </summary>
	public List<EventAsset> EventActorAssets = new List<EventAsset>();

    // 현재 지형에서 활성화 시킨 인디케이터 리스트
    [System.NonSerialized]
    [HideInInspector]
    public Dictionary<int, TGEventElementIndicator> ActiveIndicators = new Dictionary<int, TGEventElementIndicator>();

    // Reserved Event.
    [System.NonSerialized]
    [HideInInspector]
    public List<ITGEventConditionParamBase> ReservedConditions = new List<ITGEventConditionParamBase>();

	// Reward View를 위한 퀘스트
    [System.NonSerialized]
    [HideInInspector]
	public List<QuestRewardInfo> QuestCompletes = new List<QuestRewardInfo> ();

    //----------------------------------------------------------------
    #region MonoBehaviour
    //----------------------------------------------------------------

    void Awake()
    {
        // Instance becomes valid here, so other objects must not read it before this Awake has
        // run.
        s_Instance.Target = this;

        // Runs in Awake so it happens before the table parsing that Start performs.
        TGEventElement.AddFactoryFunctions();

        // Saves the camera's starting receiver mask so the event-UI mode can be undone.
        MainUICameraMask = (int)MainUICamera.eventReceiverMask;
    }

    void Start()
    {
        // Runs in Start, after Awake has set the static instance that ResetData itself reads.
        ResetData();
    }

    #endregion MonoBehaviour

    // 메인, 서브, 전기명 관련된 함수
    #region Query
    public TGQuest GetSenario(int questIndex)
	{
		// Lookups return null for an unknown index; GetBiography, GetSubQuest and the daily
		// getters follow the same pattern on their own dictionaries.
		TGQuest quest = null;
		if (Senarios.TryGetValue(questIndex, out quest))
		{
			return quest;
		}
		
		return null;
	}

	public TGQuest GetBiography(int questIndex)
	{
		TGQuest quest = null;
		if (Biographies.TryGetValue(questIndex, out quest))
		{
			return quest;
		}
		
		return null;
	}

	public TGQuest GetSubQuest(int questIndex)
	{
		TGQuest quest = null;
		if (SubQuests.TryGetValue(questIndex, out quest))
		{
			return quest;
		}
		
		return null;
	}

    /// <summary>
    /// Searches every parsed daily quest. GetActiveDailyQuest searches only those activated by the
    /// last server payload.
    /// </summary>
    public TGQuest GetDailyQuest(int questIndex)
    {
		TGQuest quest = null;
        if(DailyQuests.TryGetValue(questIndex, out quest))
        {
            return quest;
        }

        return null;
    }

    public TGQuest GetActiveDailyQuest(int questIndex)
    {
		TGQuest quest = null;
        if(ActiveDailyQuests.TryGetValue(questIndex, out quest))
        {
            return quest;
        }

        return null;
    }

	/// <summary>
	/// Searches Senarios, then SubQuests, then Biographies; daily quests are not searched. An index
	/// present in several tables resolves to the scenario entry.
	/// </summary>
	public TGQuest GetQuest(int questIndex)
	{
		TGQuest quest = null;
		quest = GetSenario(questIndex);
		if (quest == null)
		{
			quest = GetSubQuest(questIndex);
		}

		if (quest == null)
		{
			quest = GetBiography(questIndex);
		}

		return quest;
	}

    /// <summary>
    /// An unknown index gives false, the same answer as an unfinished quest.
    /// </summary>
    public bool IsFinished(int questIndex)
    {
        TGQuest quest = GetQuest(questIndex);
		if (quest != null)
		{
			if (quest.IsFinished() == false)
            {
                return false;
            }

            return true;    
        }

        return false;
    }

    /// <summary>
    /// True only when the index is in none of the pending-finish, finished and started sets. An
    /// index unknown to every table therefore counts as startable.
    /// </summary>
    public bool IsStartable(int questIndex)
    {
        if(CurrentFinishQuests.ContainsKey(questIndex))
        {
            return false;
        }

        if(FinishedQuests.ContainsKey(questIndex))
        {
            return false;
        }

        if(StartQuests.ContainsKey(questIndex))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only StartQuests is consulted; the quest leaves it only when one of the handlers named on
    /// that field removes it.
    /// </summary>
    public bool IsNowProgressing(int questIndex)
    {
		if (StartQuests.ContainsKey(questIndex))
		{
			return true;
		}

        return false;
    }
    #endregion Query

    #region Event Processing
    /// <summary>
    /// Appends to the bucket lists, so it expects them empty. Start runs it on fresh lists, and
    /// Reset clears both lists before calling it.
    /// </summary>
    void ResetData()
    {
        // Buckets are indexed by (int) of the condition type, so every cast ConditionType must
        // fall below this count. Otherwise GetAvailableConditions and AddCondition index out of
        // range.
        for (int i = 0; i < 25; ++i)
		{
            RegisteredConditions.Add(new Dictionary<long, List<TGEventElementCondition>>());
        }

		// Actor buckets are indexed the same way by (int) of EventActorType.
		for (int i = 0; i < 12; ++i)
		{
            Actors.Add(new Dictionary<long, List<TGEventActor>>());
        }

		// The true argument routes quest tables to the CSV parser.
		for ( int i = 0; i < QuestAssets.Count; ++i )
		{
            LoadEventTableTextAsset(QuestAssets[i].TextAsset, QuestAssets[i].questType, true);
		}

		// The false argument routes actor tables to the XML parser.
		for ( int i = 0; i < EventActorAssets.Count; ++i )
		{
            LoadEventTableTextAsset(EventActorAssets[i].TextAsset, EventActorAssets[i].questType, false);
		}

        // ResetGame을 하면 전기명 관련 Indicator가 날라가기 때문에
        Instance.ActiveIndicatorObjects.Clear();
    }

    public bool IsEventUIEnable()
    {
        return EnableUIEventCnt > 0;
    }

    /// <summary>
    /// The first call switches the UI camera, and the world camera if present, to the event layer
    /// mask. Nested calls only count. Example: Enable, Enable, Disable leaves the count at 1 with
    /// the event mask still applied.
    /// </summary>
    public void EnableEventUI()
    {
        if (EnableUIEventCnt == 0)
        {
            MainUICamera.eventReceiverMask = TGGlobal.EventUILayerMask;

            // The world camera target may be absent. When present, it is cast to UICamera.
            if(TGGlobal.WorldCameara.Target != null)
            {
                UICamera cam = (UICamera)TGGlobal.WorldCameara.Target;
                cam.eventReceiverMask = TGGlobal.EventUILayerMask;
            }
        }

        ++EnableUIEventCnt;
    }

    /// <summary>
    /// Calls must pair with EnableEventUI, because the masks are restored only when the count lands
    /// exactly on zero.
    /// </summary>
    public void DisableEventUI()
    {
        --EnableUIEventCnt;
        
        if (EnableUIEventCnt == 0)
        {
            MainUICamera.eventReceiverMask = MainUICameraMask;

            if(TGGlobal.WorldCameara.Target != null)
            {
                UICamera cam = (UICamera)TGGlobal.WorldCameara.Target;
                // The world camera gets its own saved mask from TGGlobal, not MainUICameraMask.
                cam.eventReceiverMask = TGGlobal.WorldCamearaEventReceiveMask;
            }
        }
    }

	// Search 관련 함수
	#region Search
	// 발생 가능성 있는 조건 리스트 리턴
	public void GetAvailableConditions(ITGEventConditionParamBase param, ref List<TGEventElementCondition> availableConditions)
	{
		// Builds the lookup key from the fields that matter for the parameter's type, then fetches
		// the matching list from that type's bucket. For example, BattleStart composes stage and
		// battle index, while TownArrive composes the town index with 0. A type with no case keeps
		// key 0. On a miss TryGetValue sets the ref list to null. On a hit the caller gets the
		// registered list object itself.
		long key = 0;
		switch (param.type)
		{
			case TGEventElementCondition.ConditionType.StageStart:
			{
				// Each 'as' cast expects the parameter's runtime class to match its type field; a
				// mismatch yields null and the field read fails.
				TGEventConditionStageStart eventParam = param as TGEventConditionStageStart;
				key = TGEventElement.ComposeKey(eventParam.StageIndex, 0);
			}
			break;
			case TGEventElementCondition.ConditionType.StageEnd:
			{
				TGEventConditionStageEnd eventParam = param as TGEventConditionStageEnd;
				key = TGEventElement.ComposeKey(eventParam.StageIndex, 0);
			}
			break;
			case TGEventElementCondition.ConditionType.BattleStart:
			{
				TGEventConditionBattleStart eventParam = param as TGEventConditionBattleStart;
				key = TGEventElement.ComposeKey(eventParam.StageIndex, eventParam.BattleIndex);
			}
			break;
			case TGEventElementCondition.ConditionType.BattleEnd:
			{
				TGEventConditionBattleEnd eventParam = param as TGEventConditionBattleEnd;
				key = TGEventElement.ComposeKey(eventParam.StageIndex, eventParam.BattleIndex);
			}
			break;
			case TGEventElementCondition.ConditionType.BeforePlayDestroyAni:
			{
				TGEventConditionBeforePlayDestroyAni eventParam = param as TGEventConditionBeforePlayDestroyAni;
				// The slot's x and y coordinates form the key.
				key = TGEventElement.ComposeKey(eventParam.SlotPosition.x, eventParam.SlotPosition.y);
			}
			break;
			case TGEventElementCondition.ConditionType.TownArrive:
			{
				TGEventConditionTownArrive eventParam = param as TGEventConditionTownArrive;
				key = TGEventElement.ComposeKey(eventParam.TownIndex, 0);
			}
			break;
			case TGEventElementCondition.ConditionType.TownNodeArrive:
			{
				TGEventConditionTownNodeArrive eventParam = param as TGEventConditionTownNodeArrive;
				key = TGEventElement.ComposeKey(eventParam.TownIndex, eventParam.NodeIndex);
			}
			break;
			case TGEventElementCondition.ConditionType.TownBuildingArrive:
			{
				TGEventConditionTownBuildingArrive eventParam = param as TGEventConditionTownBuildingArrive;
				key = TGEventElement.ComposeKey(eventParam.TownIndex, eventParam.BuildingIndex);
			}
			break;
			case TGEventElementCondition.ConditionType.TryEnterTownBuilding:
			{
				TGEventConditionTryEnterTownBuilding eventParam = param as TGEventConditionTryEnterTownBuilding;
				key = TGEventElement.ComposeKey(eventParam.TownIndex, eventParam.BuildingIndex);
			}
			break;
			case TGEventElementCondition.ConditionType.TownBuildingLeave:
			{
				TGEventConditionTownBuildingLeave eventParam = param as TGEventConditionTownBuildingLeave;
				key = TGEventElement.ComposeKey(eventParam.TownIndex, eventParam.BuildingIndex);
			}
			break;
			case TGEventElementCondition.ConditionType.FieldNodeArrive:
			{
				TGEventConditionFieldNodeArrive eventParam = param as TGEventConditionFieldNodeArrive;
				key = TGEventElement.ComposeKey(eventParam.NodeIndex, 0);
			}
			break;
			case TGEventElementCondition.ConditionType.FieldNodeEnter:
			{
				TGEventConditionFieldNodeEnter eventParam = param as TGEventConditionFieldNodeEnter;
				key = TGEventElement.ComposeKey(eventParam.NodeIndex, 0);
			}
			break;
			case TGEventElementCondition.ConditionType.FieldNodeTouch:
			{
				TGEventConditionFieldNodeTouch eventParam = param as TGEventConditionFieldNodeTouch;
				key = TGEventElement.ComposeKey(eventParam.NodeIndex, 0);
			}
			break;
            case TGEventElementCondition.ConditionType.DungeonFieldNodeArrive:
            {
                TGEventConditionDungeonFieldNodeArrive eventParam = param as TGEventConditionDungeonFieldNodeArrive;
                key = TGEventElement.ComposeKey(eventParam.StageIndex, 0);
            }
            break;
			case TGEventElementCondition.ConditionType.FinishQuest:
			{
				TGEventFinishQuest eventParam = param as TGEventFinishQuest;
				// Keyed by QuestIndex1 alone, so registered FinishQuest conditions are found by
				// the finished quest's index.
				key = TGEventElement.ComposeKey(eventParam.QuestIndex1, 0);
			}
			break;
			case TGEventElementCondition.ConditionType.FinishProgress:
			{
				TGEventConditionFinishProgress eventParam = param as TGEventConditionFinishProgress;
				// Keyed by the quest and progress pair, so a progress change only reaches
				// conditions waiting on that exact step.
				key = TGEventElement.ComposeKey(eventParam.QuestIndex, eventParam.Progress);
			}
			break;
			case TGEventElementCondition.ConditionType.RequestFinishQuest:
			{
				TGEventRequestFinishQuest eventParam = param as TGEventRequestFinishQuest;
				key = TGEventElement.ComposeKey(eventParam.QuestIndex, 0);
			}
			break;

            case TGEventElementCondition.ConditionType.AllyDead:
            {
                TGEventConditionAllyDead eventParam = param as TGEventConditionAllyDead;
                key = TGEventElement.ComposeKey(eventParam.StageIndex, 0);
            }
            break;
            // 성채 퇴장
            case TGEventElementCondition.ConditionType.ExitTown:
            {
                TGEventConditionExitTown eventParam = param as TGEventConditionExitTown;
                key = TGEventElement.ComposeKey(eventParam.TownIndex, 0);
            }
            break;
            // 필드 로딩 완료
            case TGEventElementCondition.ConditionType.FieldLoaded:
            {
                TGEventConditionFieldLoaded eventParam = param as TGEventConditionFieldLoaded;
                key = TGEventElement.ComposeKey(eventParam.FieldIndex, 0);
            }
            break;
            // 던전 필드 로딩 완료
            case TGEventElementCondition.ConditionType.DungeonFieldLoaded:
            {
                TGEventConditionDungeonFieldLoaded eventParam = param as TGEventConditionDungeonFieldLoaded;
                key = TGEventElement.ComposeKey(eventParam.DungeonIndex, 0);
            }
            break;


        }

        // The type's integer value selects the bucket, the same indexing AddCondition uses.
        Dictionary<long, List<TGEventElementCondition>> conditions = RegisteredConditions[(int)param.type];
		conditions.TryGetValue(key, out availableConditions);
	}

	// 발생 할 수 있는 조건이 있는지 체크
	// ex) 현재 진행중인 퀘스트 중 지금 어떤 밴드 번호가 채워졌으면 클리어 애니를 보여줘야 하는지?
	// 이걸로 발동 가능한 컨디션을 가져와 해당 조건이 발생 할 수 있는 지 체크
	public bool CheckHaveActiveCondition(ITGEventConditionParamBase param)
	{
		// Read-only test: it stops at the first condition whose Check passes and changes no state.
		List<TGEventElementCondition> availableConditions = null;
		GetAvailableConditions(param, ref availableConditions);
		if (null != availableConditions && availableConditions.Count > 0)
		{
			TGEventElementCondition condition = null;
			for ( int i = 0; i < availableConditions.Count; ++i )
			{
				condition = availableConditions[i];
				if (condition.Check(param))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns a new list, empty when nothing passes. It neither marks conditions satisfied nor
	/// unregisters them.
	/// </summary>
	public List<TGEventElementCondition> GetRelActiveCondition(ITGEventConditionParamBase param)
	{
		List<TGEventElementCondition> availableConditions = null;
        List<TGEventElementCondition> returnConditions = new List<TGEventElementCondition>();
        GetAvailableConditions(param, ref availableConditions);
		if( availableConditions != null && availableConditions.Count > 0 )
		{
			TGEventElementCondition condition = null;
			for ( int i = 0; i < availableConditions.Count; ++i )
			{
				condition = availableConditions[i];
				if ( condition.Check(param) )
				{
					returnConditions.Add(condition);
				}
			}
		}

        return returnConditions;
	}

    /// <summary>
    /// Returns the live bucket, not a copy, so changes made through it affect lookups.
    /// </summary>
    public Dictionary<long, List<TGEventElementCondition>> GetRegisteredConditions(TGEventElementCondition.ConditionType InType)
    {
        return RegisteredConditions[(int)InType];
    }

    #endregion Search
    // Search 관련 함수

    // process 관련 함수
    #region Process

    public IEnumerator PropagateConditionChanged(ITGEventConditionParamBase param)
    {
		// Conditions whose quest is null are actor-side (biography or button) conditions and go to
		// their own group.
		List<TGEventElementCondition> availableConditions = null;
		GetAvailableConditions(param, ref availableConditions);
		if (null != availableConditions && availableConditions.Count > 0)
		{
			TGEventElementCondition tmpCondition = null;
			List<TGEventElementCondition> CanStartQuestCondition = new List<TGEventElementCondition> ();
			List<TGEventElementCondition> CanStartSenarioCondition = new List<TGEventElementCondition> ();
			List<TGEventElementCondition> CanStartEventActorCondition = new List<TGEventElementCondition> ();
			// All checks finish before any RemoveConditions call, so unregistering cannot disturb
			// iteration over the live bucket list.
			for ( int i = 0; i < availableConditions.Count; ++i )
			{
				tmpCondition = availableConditions[i];
				if (tmpCondition.Check(param))
				{
					if (tmpCondition.quest != null)
					{
						if (tmpCondition.quest.Type == TGQuest.QuestType.Senario)
						{
							CanStartSenarioCondition.Add (tmpCondition);
						}
						else
						{
							CanStartQuestCondition.Add (tmpCondition);
						}
					}
					else
					{
						CanStartEventActorCondition.Add (tmpCondition);
					}
				}
			}

            // 미리 이벤트 기반으로 사용한 Condition을 제거.
			for (int j = 0; j < CanStartQuestCondition.Count; ++j)
			{
				// Every passing condition is unregistered before any event runs. Because
				// ExcuteEvents yields, other propagations can run meanwhile and would otherwise
				// find these conditions still registered and fire them again.
				CanStartQuestCondition [j].RemoveConditions ();
			}

			for (int j = 0; j < CanStartSenarioCondition.Count; ++j)
			{
				CanStartSenarioCondition [j].RemoveConditions ();
			}

			for (int j = 0; j < CanStartEventActorCondition.Count; ++j)
			{
				CanStartEventActorCondition [j].RemoveConditions ();
            }

            // 퀘스트 컨디션을 먼저 발동한다. 해당 처리가 진행중이면 동시에 발동되지는 않는다. ( 조건 번복으로 퀘스트가 꼬일수 있기 때문에)
            if ( CanStartQuestCondition.Count > 0 )
			{
				// SkipEvent is true for the quest group when scenario conditions also fired.
				// Example: one quest and one scenario condition gives quest processing with
				// SkipEvent true, then scenario processing with false.
				yield return ExcuteEvents (CanStartQuestCondition, (CanStartSenarioCondition.Count > 0));
            }

            if( CanStartSenarioCondition.Count > 0 )
			{
				// Each yield waits for the earlier group to finish, so scenario handling never
				// overlaps quest handling.
				yield return ExcuteEvents (CanStartSenarioCondition, false);
            }

			if( CanStartEventActorCondition.Count > 0 )
            {
				// Actor conditions get SkipEvent whenever any quest or scenario fired, though the
				// flag only reaches quest.ProcessEvent.
				yield return ExcuteEvents (CanStartEventActorCondition, (CanStartSenarioCondition.Count + CanStartQuestCondition.Count > 0));
            }
		}
    }

    // set true condition
	IEnumerator ExcuteEvents(List<TGEventElementCondition> Conditions, bool SkipEvent)
    {
        // Handles conditions one at a time, each after the previous one finishes. A Start-layer
        // condition begins its quest. Any other quest condition first unregisters its siblings at
        // the same progress, then advances the quest. A questless condition runs its own event.
        TGEventElement NeedEventHandleCondition = null;
		for (int i = 0; i < Conditions.Count; i++)
        {
            // Marked satisfied before any processing, so the quest logic that runs next sees it as
            // met.
            Conditions[i].IsSatisfied = true;

			NeedEventHandleCondition = Conditions[i];
            if (NeedEventHandleCondition != null)
            {
                if (NeedEventHandleCondition != null)
                {
                    TGEventElementCondition curCondition = NeedEventHandleCondition as TGEventElementCondition;

                // 시작 퀘스트 이벤트
                    if (NeedEventHandleCondition.quest != null)
                    {
                        if (NeedEventHandleCondition.Layer == TGEventElement.ElementLayer.Start)
                        {
                            yield return NeedEventHandleCondition.quest.StartQuest(true);
                        }
                        else
                        {
                            // Stops alternative branches from firing. Example: if progress 3 waits
                            // on conditions A and B and A fired, B is unregistered here; A itself
                            // is skipped because PropagateConditionChanged already removed it.
                            List<TGEventElementCondition> NeedRemoveConditions = NeedEventHandleCondition.quest.FindCondition(curCondition.Progress);
                            for (int j = 0; j < NeedRemoveConditions.Count; ++j)
                            {
                                if (curCondition != NeedRemoveConditions[j])
                                {
                                    NeedRemoveConditions[j].RemoveConditions();
                                }
                            }

                            yield return NeedEventHandleCondition.quest.ProcessEvent(curCondition, SkipEvent);
                        }
                    }
				// 전기명 관련 이벤트 또는 버튼
                    else
                    {
						// Questless conditions carry their own event and run it directly.
						yield return curCondition.ProcessEvent();

						// 다른 조건에서 반복적으로 사용되어야 하는 Button 기반 컨디션
						if ( curCondition.DoNotRemove )
						{
							// PropagateConditionChanged unregistered this condition, so conditions
							// marked DoNotRemove are re-added under their key and can fire again.
							AddCondition(curCondition, curCondition.GetKey());
						}
                    }
                }
            }
        }
    }

    /// <summary>
    /// Started by name in DecryptQuestInfos so StopCoroutine with the same name can end the
    /// previous loop. Each pass handles pending finished quests first, then reserved conditions.
    /// </summary>
    private IEnumerator UpdateRoutine()
	{
		while( true )
		{
			// No new handling pass starts while one is running; quests finishing meanwhile wait in
			// CurrentFinishQuests.
			if ( InHandleFInishQuests == false && CurrentFinishQuests.Count > 0 )
			{
				// 현지 UI의 자료 업데이트 된 후
				yield return StartCoroutine(StartHandleFinishQuests());
			}

			// 예약된 이벤트 조건들을 발동
			List<ITGEventConditionParamBase> TmpReservedConditions = new List<ITGEventConditionParamBase>(ReservedConditions);
			// The list is cleared right after copying, so conditions reserved while this batch
			// runs wait for the next pass instead of joining this one.
			ReservedConditions.Clear();

			// Reserved conditions run in first-in order, each propagation finishing before the
			// next starts.
			while (TmpReservedConditions.Count > 0)
			{
				yield return StartCoroutine(PropagateConditionChanged(TmpReservedConditions[0]));

				TmpReservedConditions.RemoveAt(0);
			}

			yield return TGUtil.WaitForEndOfFrame;
		}
	}

    // 지연되어 있는 Finish Quest를 처리 한다. OnActive자료 업데이트 후, 등과 같은 이벤트 처리
	IEnumerator StartHandleFinishQuests()
    {
		// Set before the waits so UpdateRoutine cannot start a second pass during them.
		InHandleFInishQuests = true;

        yield return TGUtil.WaitForEndOfFrame;

        // 2프래임 쉬는 이유는 향상이 반영되는 시간이 1프래임 넘게 걸리기 때문이다.
        yield return TGUtil.WaitForEndOfFrame;

		// Snapshot and clear, so quests that finish during the propagations below are queued for a
		// later pass.
		Dictionary<int, TGQuest> TmpCurrentFinishQuests = new Dictionary<int, TGQuest>(CurrentFinishQuests);
		CurrentFinishQuests.Clear();
		foreach( KeyValuePair<int, TGQuest> quest in TmpCurrentFinishQuests )
		{
			// Every handled quest leaves StartQuests, including one already recorded as finished.
			StartQuests.Remove(quest.Value.Index);

			// Check Allready Finished Quests.
			if (!FinishedQuests.ContainsKey (quest.Value.Index))
			{
				// A quest already in FinishedQuests is dropped here, so its FinishQuest condition
				// fires only once until Reset or a daily refresh removes it.
				FinishedQuests.Add(quest.Value.Index, quest.Value);

				// The finish is propagated before the next quest is recorded, so follow-up
				// conditions see quests finish in snapshot order.
				yield return StartCoroutine(PropagateConditionChanged(TGEventFinishQuest.Create(quest.Value.Index, -1, -1)));
			}
		}

        // Actors and listeners are refreshed only when at least one quest was handled.
        if(TmpCurrentFinishQuests.Count > 0)
        {
		    UpdateQuestInfo();
        }

		TmpCurrentFinishQuests.Clear();

		InHandleFInishQuests = false;

	    yield break;
    }

	/// <summary>
	/// Idempotent: neither the quest's CurrentActiveConditions nor the bucket list gains a
	/// duplicate. The key must equal what GetAvailableConditions composes for this type, or the
	/// condition is never found.
	/// </summary>
	public void AddCondition(TGEventElementCondition condition, long key)
	{
		if (condition.quest != null && condition.quest.CurrentActiveConditions.Contains (condition) == false)
		{
			condition.quest.CurrentActiveConditions.Add (condition);
		}

		if (RegisteredConditions[(int)condition.type].ContainsKey(key) == false)
		{
			RegisteredConditions[(int)condition.type].Add(key, new List<TGEventElementCondition>());
		}
		if (RegisteredConditions[(int)condition.type][key].Contains(condition) == false)
		{
			RegisteredConditions[(int)condition.type][key].Add(condition);
		}
	}

	/// <summary>
	/// Does nothing for an unregistered condition; an emptied list stays in the dictionary under
	/// its key.
	/// </summary>
	public void RemoveCondition(TGEventElementCondition condition, long key)
    {
		if (condition.quest != null && condition.quest.CurrentActiveConditions.Contains (condition))
		{
			condition.quest.CurrentActiveConditions.Remove (condition);
		}

		if (RegisteredConditions[(int)condition.type].ContainsKey(key) && RegisteredConditions[(int)condition.type][key].Contains(condition))
		{
			RegisteredConditions[(int)condition.type][key].Remove(condition);
		}
	}
	#endregion Process 

	#endregion Event Processing

	// Event actor 관련 함수
	#region EventActor
	public void AddEventActor(TGEventActor eventActor)
	{
		// Several actors may share a type and key; they are appended in load order.
		if (!Actors[(int)eventActor.type].ContainsKey(eventActor.GetKey()))
		{
			Actors[(int)eventActor.type].Add(eventActor.GetKey(), new List<TGEventActor>());
		}

		Actors[(int)eventActor.type][eventActor.GetKey()].Add(eventActor);
	}

    /// <summary>
    /// Returns the live dictionary for the type, not a copy.
    /// </summary>
    public Dictionary<long, List<TGEventActor>> GetEventActors(TGEventActor.EventActorType type)
    {
		if (Actors.Count < (int)type) return null;

        return Actors[(int)type];
    }

    /// <summary>
    /// Returns the first actor registered under the key. Returns null when the type has no bucket
    /// or the key has no actors.
    /// </summary>
    public TGEventActor GetEventActor(TGEventActor.EventActorType type, long key)
    {
		if (Actors.Count <= (int)type) return null;

        if (Actors[(int)type].ContainsKey(key) && Actors[(int)type][key].Count > 0)
        {
            return Actors[(int)type][key][0];
        }

        return null;
    }
    #endregion EventActor

    #region Transfer
    // 초기화 함수
    public void Reset()
    {
        // Empties all quest and actor state, then ResetData parses every table again. New TGQuest
        // objects replace the old ones, so quest references held elsewhere no longer match these
        // dictionaries.
        RegisteredConditions.Clear();

        CurrentFinishQuests.Clear();
        FinishedQuests.Clear();
        StartQuests.Clear();

		Senarios.Clear ();
        Biographies.Clear();

		SubQuests.Clear ();
		SubQuestsTownKey.Clear ();

        DailyQuests.Clear();

        ActiveDailyQuests.Clear();
		ActiveDailyQuestsTownKey.Clear ();

        Actors.Clear();
        ActiveIndicators.Clear();
 
        // Forces the UI camera out of event mode; the world camera's mask is not touched here.
        EnableUIEventCnt = 0;
        MainUICamera.eventReceiverMask = MainUICameraMask;

		ResetData();
	}
    #endregion Transfer

	#region Load
	
	/// <summary>
	/// Waits for the asynchronous load into the permanent cache, then fetches the asset
	/// synchronously. The result is always parsed as XML.
	/// </summary>
	IEnumerator LoadEventTable(string filename, TGQuest.QuestType questType = TGQuest.QuestType.Senario)
	{
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Events/Scripts/" + filename, "txt", TGLoader.AssetType.PERMANENT, null, false));
		TextAsset xmlTextAsset = TGLoader.Load("Events/Scripts/" + filename, "txt") as TextAsset;
		LoadEventTableTextAsset(xmlTextAsset, questType, false);
	}

	void LoadEventTableTextAsset( TextAsset textAsset, TGQuest.QuestType questType = TGQuest.QuestType.Senario , bool isCSV = false )
	{
		if (isCSV)
		{
			LoadCSVAsset( textAsset, questType );
		}
		else
		{
			LoadXmlAsset( textAsset, questType );
		}
	}

	// CSV 기반 신규 포맷
	void LoadCSVAsset( TextAsset csvTextAsset, TGQuest.QuestType questType )
	{
		// Reads rows as a small state machine. A QuestIndex row opens a new current quest and
		// resets the chain. Status rows attach Active or Start conditions to that quest. Element
		// rows append to Elements in file order, linked through NextElement. Status and Element
		// rows need a preceding QuestIndex row, since they dereference parseQuest.
		ByteReader reader = new ByteReader(csvTextAsset);

		if (reader == null)
			return;

		TGQuest parseQuest = null;
		TGEventElement prev = null;

		for (; ; )
		{
			// Read unhashed (all values are strings)
			BetterList<string> values = reader.ReadCSV(false);

			// Unreadable or blank rows are skipped until the reader reports it can read no more.
			if (values == null)
			{
				if (reader.canRead == false) break;
				continue;
			}

			Dictionary<string, string> row = TGUtil.GetStrListToDict(values, false);
			string strQuestIndex = string.Empty;
			string strStatus = string.Empty;
			string strElement = string.Empty;

			// The row kind is chosen by the first key present, tried in the order Status,
			// QuestIndex, Element.
			if (row.TryGetValue("Status", out strStatus))
			{
				// Condition, Event
				if (strStatus.Equals("Active"))
				{
					TGEventElementCondition activeCondition = new TGEventElementCondition();

					activeCondition.Layer = TGEventElement.ElementLayer.Active;
					activeCondition.quest = parseQuest;
					activeCondition.parentType = TGEventElement.ParentType.Quest;
					activeCondition.ParseCSV(row);
					
					// Active and Start conditions are kept outside Elements and the NextElement
					// chain, so prev is left unchanged.
					parseQuest.ActiveConditions.Add(activeCondition);
				}
				else if (strStatus.Equals("Start"))
				{
					TGEventElementCondition startCondition = new TGEventElementCondition();

					startCondition.quest = parseQuest;
					startCondition.Layer = TGEventElement.ElementLayer.Start;
					startCondition.parentType = TGEventElement.ParentType.Quest;
					startCondition.ParseCSV(row);
					parseQuest.StartConditions.Add(startCondition);
				}
			}
			// 퀘스트
			else if (row.TryGetValue("QuestIndex", out strQuestIndex))
			{
				parseQuest = new TGQuest();
				prev = null;

				parseQuest.Type = questType;
				// The quest's own fields, including Index and TownIndex, come from this row.
				parseQuest.ParseCSV(row);

                if(questType == TGQuest.QuestType.Biography)
                {
					// On a duplicate index the first quest is kept. Rows that follow still attach
					// to the new quest object, which is not stored anywhere.
					if (!Biographies.ContainsKey(parseQuest.Index))
					{
						Biographies.Add(parseQuest.Index, parseQuest);
					}
                }
                else if(questType == TGQuest.QuestType.SubQuest)
                {
					if (!SubQuests.ContainsKey(parseQuest.Index))
					{
						SubQuests.Add(parseQuest.Index, parseQuest);

						// A TownIndex of -1 means the sub quest belongs to no town and is left out
						// of the town grouping.
						if (parseQuest.TownIndex != -1)
						{
							if (!SubQuestsTownKey.ContainsKey(parseQuest.TownIndex))
							{
								SubQuestsTownKey.Add(parseQuest.TownIndex, new List<TGQuest>());
							}

							SubQuestsTownKey[parseQuest.TownIndex].Add(parseQuest);
						}
					}
                }
                // 데일리 퀘스트
                else if(questType == TGQuest.QuestType.Daily)
                {
                    if(!DailyQuests.ContainsKey(parseQuest.Index))
                    {
                        DailyQuests.Add(parseQuest.Index, parseQuest);
                    }
                }
                else
                {
                    if(!Senarios.ContainsKey(parseQuest.Index))
                    {
                        Senarios.Add(parseQuest.Index, parseQuest);
                    }
                }
			}
			// 스크립트 요소
			else if (row.TryGetValue("Element", out strElement))
			{
				if (strElement.Equals("Condition"))
				{
					TGEventElementCondition newCondition = new TGEventElementCondition();

					newCondition.quest = parseQuest;
					newCondition.Layer = TGEventElement.ElementLayer.Process;
					newCondition.parentType = TGEventElement.ParentType.Quest;
					newCondition.ParseCSV(row);

					List<int> line = null;
					// ConditionLine maps a progress value to positions in Elements. Example:
					// conditions for progress 2 at positions 4 and 7 give ConditionLine[2] = {4,
					// 7}. LineIndex stores each condition's own position.
					if (parseQuest.ConditionLine.TryGetValue(newCondition.Progress, out line) == false)
					{
						line = new List<int>();
						parseQuest.ConditionLine.Add(newCondition.Progress, line);
					}

					newCondition.LineIndex = parseQuest.Elements.Count;
					line.Add(parseQuest.Elements.Count);
					parseQuest.Elements.Add(newCondition);

					// Friendship checks in biography quests are also collected as that quest's
					// start conditions.
					if (questType == TGQuest.QuestType.Biography &&
						newCondition.type == TGEventElementCondition.ConditionType.CheckFriendShip)
					{
						parseQuest.BiographyStartConditions.Add (newCondition);
					}

					// Links the previous element to this one, so elements run in file order.
					if (prev != null)
					{
						prev.NextElement = newCondition;
					}

					prev = newCondition;
				}

				else if (strElement.Equals("Event"))
				{
					TGEventElementEvent newEvent = new TGEventElementEvent();

					newEvent.quest = parseQuest;
					newEvent.Layer = TGEventElement.ElementLayer.Process;
					newEvent.parentType = TGEventElement.ParentType.Quest;
					newEvent.ParseCSV(row);
					// Events get no ConditionLine entry or LineIndex; only the NextElement chain
					// reaches them.
					parseQuest.Elements.Add(newEvent);

					if (prev != null)
					{
						prev.NextElement = newEvent;
					}

					prev = newEvent;
				}
			}
		}
	}

	// XML 기반 구 포맷
	void LoadXmlAsset( TextAsset xmlTextAsset, TGQuest.QuestType questType )
	{
		// Only EventActor children are read; other nodes are ignored. A missing document or root
		// element returns quietly.
		XmlDocument xmlQuestTable = TGXmlReader.loadXml(xmlTextAsset);

		if (xmlQuestTable == null || xmlQuestTable.DocumentElement == null)
			return;

		foreach (XmlNode node in xmlQuestTable.DocumentElement.ChildNodes)
		{
			// EventActor
			if (node.Name.Equals("EventActor"))
			{
				TGEventActor newEventActor = new TGEventActor();
				newEventActor.ParseXmlData(node);
				AddEventActor(newEventActor);
			}
		}
	}
#endregion Load

	#region Save & Load with Server
	/// <summary>
	/// Checks every scenario before any sub quest, each quest's check finishing before the next.
	/// Biographies and daily quests are not checked here.
	/// </summary>
	public IEnumerator CheckStartOrActiveQuestsUsingServerData()
	{
		Dictionary<int, TGQuest>.Enumerator enumrator = Senarios.GetEnumerator();
		while (enumrator.MoveNext())
		{
			yield return StartCoroutine(enumrator.Current.Value.CheckQuestStateUsingServerData());
		}

		enumrator = SubQuests.GetEnumerator();
		while (enumrator.MoveNext())
		{
			yield return StartCoroutine(enumrator.Current.Value.CheckQuestStateUsingServerData());
		}

		yield break;
	}

    // 서버로 부터 받은 데이터 통합하기
    // NOTICE: ★★ UI가 등장하는 시점보다 먼저 처리되어야 UI에 적용이 된다
    public IEnumerator DecryptQuestInfos(string InRecv)
	{
		// The marker prefab is loaded only once, before any quest state is applied.
		if (QuestMarkerPrefab == null)
		{
			yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/UIWiz_Quest_Marker", "prf", TGLoader.AssetType.PERMANENT, null, false));
			QuestMarkerPrefab = TGLoader.Load( "UI/UIWiz_Quest_Marker", "prf" ) as GameObject;
		}

        // Expects a JSON array whose entries carry integer questindex, progress and complete
        // fields.
        LitJson.JsonData JsonData = LitJson.JsonMapper.ToObject(InRecv);

        for (int i = 0; i < JsonData.Count; i++)
        {
            int questID = (int)JsonData[i]["questindex"];       // 퀘스트 번호
            int conditionID = (int)JsonData[i]["progress"];   // 진행 조건 ID
            int complete = (int)JsonData[i]["complete"];		// 퀘스트 완료 여부

            TGQuest quest = null;

            // NOTICE : senario 처리
            if (Senarios.TryGetValue(questID, out quest))
            {
				TGLogHandler.DebugLog("quest Name = " + quest.Name + ", conditionID = " + conditionID + ", complete = " + complete );

				// 마지막 진행도를 FINISH로 옮기자. complete == 1만으로는 안된다 다른 조건에서 완료되서 recv에 complete가 1로 올수 있기 때문
				if ( complete == 1 && quest.GetLastProgress() <= conditionID)
                {
                    // Example: with a last progress of 5, complete 1 and progress 3 leave the
                    // quest processing at condition 3, while complete 1 and progress 5 finish it.
                    quest.ChangeState(TGQuest.QuestState.Finished);
                }
                else
                {
                    // A negative progress is clamped to 0 before it is applied.
                    if (conditionID < 0 )
                    {
                        conditionID = 0;
                    }

                    quest.ChangeState(TGQuest.QuestState.Processs);
					quest.SetCurConditionUsingServerData(conditionID);
                }
            }

            // NOTICE : subquest 처리
            else if (SubQuests.TryGetValue(questID, out quest))
            {
                // Sub quests and biographies finish on the complete flag alone, without the
                // progress check used for scenarios.
                if (complete == 1)
                {
                    quest.ChangeState(TGQuest.QuestState.Finished);
                }
                else
                {
					if (conditionID < 0)
					{
						conditionID = 0;
					}

					quest.ChangeState(TGQuest.QuestState.Processs);
					quest.SetCurConditionUsingServerData(conditionID);
				}
            }

            // NOTICE : biography 처리
            else if (Biographies.TryGetValue(questID, out quest))
            {
                if (complete == 1)
                {
                    quest.ChangeState(TGQuest.QuestState.Finished);
                }
                else
                {
					if (conditionID < 0)
					{
						conditionID = 0;
					}

					quest.ChangeState(TGQuest.QuestState.Processs);
					quest.SetCurConditionUsingServerData(conditionID);
				}
            }
        }

		// Refreshes actors and listeners once, after every entry has been applied.
		UpdateQuestInfo();

		// NOTICE: Quest에서 사용하는 Task를 통합한 후 Senario Quest을 먼저 수행하도록 한다.
		yield return StartCoroutine(CheckStartOrActiveQuestsUsingServerData());

		// Restarting guarantees a single UpdateRoutine after each merge. The name-based stop only
		// affects coroutines started with the string overload.
		StopCoroutine ("UpdateRoutine");
		StartCoroutine ("UpdateRoutine");
    }

    /// <summary>
    /// Linear search of all daily quests for a matching questID, which DecryptDailyQuestInfos
    /// assigns.
    /// </summary>
    private bool FindDailyQuestByID(long ID)
    {
        foreach(var item in DailyQuests.Values)
        {
            if(item.questID == ID)
            {
                return true;
            }
        }

        return false;
    }
    // 서버로 부터 받은 데이터 통합하기 
	public void DecryptDailyQuestInfos(string InRecv)
	{
		// Works in three passes: reject the payload if any id is already assigned, tear down the
		// previous active daily quests, then rebuild the active set from the payload.
		LitJson.JsonData JsonData = LitJson.JsonMapper.ToObject(InRecv);

        for (int i = 0; i < JsonData.Count; i++)
        {
            long questID = (long)JsonData[i]["id"];       // 퀘스트 고유 ID

            // One already-known id returns before anything changes, so a payload is applied
            // entirely or not at all.
            if(FindDailyQuestByID(questID))
            {
                // 중복되는 메일이 요청된 경우로 처리하지 않는다.
                return;
            }
        }

        // Each previously active daily quest is unregistered and loses its indicator. It also
        // leaves the start and finish sets, so the same index can start again under new data.
        foreach (var item in ActiveDailyQuests.Values)
        {
            item.RemoveActiveConditions();
            RemoveActiveIndicator(item.Index);

            if (StartQuests.ContainsKey(item.Index))
            {
                StartQuests.Remove(item.Index);
            }

            if (FinishedQuests.ContainsKey(item.Index))
            {
                FinishedQuests.Remove(item.Index);
            }

            if (CurrentFinishQuests.ContainsKey(item.Index))
            {
                CurrentFinishQuests.Remove(item.Index);
            }
        }

        ActiveDailyQuestsTownKey.Clear();
        ActiveDailyQuests.Clear();

        for (int i = 0; i < JsonData.Count; i++)
        {
            long questID = (long)JsonData[i]["id"];     // 퀘스트 고유 ID
            int questIndex = (int)JsonData[i]["questindex"];       // 퀘스트 번호
            int conditionID = (int)JsonData[i]["progress"];   // 진행 조건 ID
            int complete = (int)JsonData[i]["complete"];		// 퀘스트 완료 여부

            TGQuest quest = null;

            if (DailyQuests.TryGetValue(questIndex, out quest))
            {
                quest.questID = questID;

				// Example: complete 1 gives Finished; complete 0 with progress 2 gives Processs;
				// complete 0 with progress -1 gives None.
				if (complete == 1)
				{
					quest.ChangeState(TGQuest.QuestState.Finished);
				}
				else if (conditionID >= 0)
				{
					quest.ChangeState(TGQuest.QuestState.Processs);
				}
				else
				{
					quest.ChangeState(TGQuest.QuestState.None);
				}

                // The server progress is passed as received, without the clamp to 0 used in
                // DecryptQuestInfos.
                quest.SetCurConditionUsingServerData(conditionID);

                // A questindex that appears twice in one payload keeps its first dictionary entry.
                if (!ActiveDailyQuests.ContainsKey(questIndex))
				{
					ActiveDailyQuests.Add (questIndex, quest);
				}

				if (quest.TownIndex != -1)
				{
					if (!ActiveDailyQuestsTownKey.ContainsKey(quest.TownIndex))
					{
						ActiveDailyQuestsTownKey.Add(quest.TownIndex, new List<TGQuest>());
					}

					ActiveDailyQuestsTownKey[quest.TownIndex].Add(quest);
				}
			}
		}
	}


	/// <summary>
	/// Notifies every loaded actor that has an interface, then raises OnQuestUpdated with null.
	/// </summary>
	public void UpdateQuestInfo()
	{
		foreach ( Dictionary<long, List<TGEventActor>> actorSet in Actors )
		{
			foreach ( KeyValuePair<long, List<TGEventActor>> actorList in actorSet )
			{
				for( int i=0; i<actorList.Value.Count; ++i )
				{
					TGEventActor actor = actorList.Value[i];

					if( actor != null && actor.EventActorInterface != null )
						actor.EventActorInterface.QuestInfoUpdated();
				}
			}
		}

        if(OnQuestUpdated != null)
        {
            OnQuestUpdated(null);
        }
    }
	#endregion Save & Load with Server

	// Sub퀘스트 수락 가능여부 판정을 하는 코드(누구에게나 말가능한 퀘스트(다음 진행 예정 대사 X0) 방지)
	public bool HasActiveSubQuest()
	{
		// Scans every registered condition in every bucket and returns on the first one owned by a
		// sub quest or daily quest. Cost grows with the total number of registered conditions.
		for (int i = 0; i < RegisteredConditions.Count; ++i)
		{
			Dictionary<long, List<TGEventElementCondition>>.Enumerator enumerator = RegisteredConditions[i].GetEnumerator();
			while (enumerator.MoveNext())
			{
				List<TGEventElementCondition> liConditions = enumerator.Current.Value;
				for (int j = 0; j < liConditions.Count; ++j)
				{
					if (liConditions[j].quest != null)
					{
						if (liConditions[j].quest.Type == TGQuest.QuestType.SubQuest || liConditions[j].quest.Type == TGQuest.QuestType.Daily )
						{
							return true;
						}
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Sets the quest to None and unregisters its conditions from every bucket, matching by quest
	/// Index rather than by reference. It then drops the quest from StartQuests.
	/// CurrentActiveConditions and FinishedQuests are left as they are.
	/// </summary>
	public void ResetQuest(TGQuest InQuest)
	{
		if (InQuest == null)
		{
			return;
		}

		InQuest.ChangeState(TGQuest.QuestState.None);

		for (int i = 0; i < RegisteredConditions.Count; ++i)
		{
			Dictionary<long, List<TGEventElementCondition>>.Enumerator enumerator = RegisteredConditions[i].GetEnumerator();
			while (enumerator.MoveNext())
			{
				List<TGEventElementCondition> liConditions = enumerator.Current.Value;
				List<int> RemoveIndex = new List<int>();
				for (int j = 0; j < liConditions.Count; ++j)
				{
					if (liConditions[j].quest != null && liConditions[j].quest.Index == InQuest.Index)
					{
						RemoveIndex.Add(j);
					}
				}

				// Removes from the highest index down so earlier indexes stay valid. Example: {1,
				// 3} removes position 3 first, then 1.
				for (int j = RemoveIndex.Count - 1; j >= 0; --j)
				{
					liConditions.RemoveAt(RemoveIndex[j]);
				}
			}
		}

        if (StartQuests.ContainsKey(InQuest.Index))
        {
            StartQuests.Remove(InQuest.Index);
        }
    }

    /// <summary>
    /// Keeps one indicator per quest index, with a later call replacing the earlier one.
    /// Indicator.quest must be non-null.
    /// </summary>
    public void AddActiveIndicator(TGEventElementIndicator Indicator)
    {
        if(ActiveIndicators.ContainsKey(Indicator.quest.Index))
        {
            ActiveIndicators[Indicator.quest.Index] = Indicator;
        }
        else
        {
            ActiveIndicators.Add(Indicator.quest.Index, Indicator);
        }

        if (OnIndicatorAdded != null)
        {
            OnIndicatorAdded(Indicator);
        }
    }

    public void RemoveActiveIndicator(int index)
    {
        if (ActiveIndicators.ContainsKey(index))
        {
            if (OnIndicatorRemoved != null)
            {
                OnIndicatorRemoved(ActiveIndicators[index]);
            }

            ActiveIndicators.Remove(index);
        }
    }

    /// <summary>
    /// Instantiates a fresh window on each call, and the caller owns the returned object.
    /// </summary>
    public GameObject CreateQuestRewarWnd()
    {
        GameObject newWnd = (GameObject)TGLoader.Load("UI/UIWnd_QuestReward", "prf");

        return Instantiate(newWnd);
    }

    /// <summary>
    /// Needs QuestMarkerPrefab, which DecryptQuestInfos loads. Sub quests and daily quests get a
    /// blue icon in place of the prefab's own. Each marker is tracked in ActiveIndicatorObjects,
    /// which ResetData clears.
    /// </summary>
    public GameObject ReqCreateIndicator(TGEventElement eventElement, TGIndicatorHandler baseNode = null)
    {
        GameObject newIndicator = null;

        newIndicator = Instantiate(QuestMarkerPrefab);

        // NOTICE: BaseNode 를 할당 받는 이유는 연속 퀘스트 Active를 하기 위해서는 노드를 할당받아야 하기 때문이다.
        newIndicator.GetComponent<TGIndicatorObject>().RelIndicatorHandler = baseNode;

        // Assigning parent keeps the world transform, so the local scale is reset to one to match
        // the parent's scale.
        newIndicator.transform.parent = IndicatorParent.transform;
        newIndicator.transform.localScale = Vector3.one;

        if (eventElement != null)
        {
			if (eventElement.quest != null)
			{
                if (eventElement.quest.Type == TGQuest.QuestType.SubQuest || eventElement.quest.Type == TGQuest.QuestType.Daily)
				{
					GameObject newIndicatorObject = TGUtil.GetChild(newIndicator.transform, "sprIcon");
					newIndicatorObject.GetComponent<UISprite>().spriteName = "UI_Icon_ExclamationMark_Blue";
				}
			}
        }

		newIndicator.GetComponent<TGIndicatorObject>().AddIndicatorElement(eventElement);
        ActiveIndicatorObjects.Add(newIndicator.GetComponent<TGIndicatorObject>());


        if (OnIndicatorObjectUpdated != null)
        {
            OnIndicatorObjectUpdated();
        }

        return newIndicator;
    }

	/// <summary>
	/// Missing Delay or Duration values default to 0. Stopping by name first cancels any fade in
	/// progress, so only the latest request drives the panel.
	/// </summary>
	public IEnumerator FadeEffectRoutine( TGEventValues values, bool fadein = false )
	{
		float delay = values.GetFloat("Delay", 0.0f);
		float duration = values.GetFloat("Duration", 0.0f);

        FadeDelay = delay;
        FadeDuration = duration;
        FadeFadein = fadein;

        StopCoroutine("FadeEffectRoutinePlay");
        yield return StartCoroutine("FadeEffectRoutinePlay");
	}

    /// <summary>
    /// Same as the overload above, with values passed directly.
    /// </summary>
    public IEnumerator FadeEffectRoutine(float delay, float duration, bool fadein = false)
    {
        FadeDelay = delay;
        FadeDuration = duration;
        FadeFadein = fadein;

        StopCoroutine("FadeEffectRoutinePlay");
        yield return StartCoroutine("FadeEffectRoutinePlay");
    }

    /// <summary>
    /// Fading in takes alpha from 1 to 0 and then hides the panel; fading out takes it from 0 to 1
    /// and leaves the panel shown. Example: duration 0.5 with fadein false starts at alpha 0 and
    /// tweens to 1 over half a second. A duration of 0 jumps straight to the end value.
    /// </summary>
    public IEnumerator FadeEffectRoutinePlay()
    {
        // Copied at start so a later FadeEffectRoutine call rewriting the fields cannot change
        // this run.
        float delay = FadeDelay;
        float duration = FadeDuration;
        bool fadein = FadeFadein;

        if (0.0f < delay)
        {
            yield return TGUtil.GetWaitForSeconds(delay);
        }

        // Disables any running tween first so it cannot fight the alpha set below.
        if (FadeEffectPanel.gameObject.GetComponent<TweenAlpha>())
        {
            FadeEffectPanel.gameObject.GetComponent<TweenAlpha>().enabled = false;
        }

        FadeEffectPanel.gameObject.SetActive(true);

        FadeEffectPanel.alpha = !fadein ? 0.0f : 1.0f;

        if (0.0f < duration)
        {
            TweenAlpha alpha = TweenAlpha.Begin(FadeEffectPanel.gameObject, duration, fadein ? 0.0f : 1.0f);
            // The tween follows the game's time scale rather than real time.
            alpha.ignoreTimeScale = false;
            yield return TGUtil.GetWaitForSeconds(duration);
        }
        else
        {
            FadeEffectPanel.alpha = fadein ? 0.0f : 1.0f;
        }

        if (fadein)
        {
            FadeEffectPanel.gameObject.SetActive(false);
        }
    }

    public void SetReservedQuest(TGQuest quest)
    {
        ReservedQuest = quest;
    }

	/// <summary>
	/// Counts finished sub quests in the town plus finished active daily quests there.
	/// </summary>
	public int GetFinishTownQuestCount( int InTownIndex )
	{
		int cnt = 0;

            if (SubQuestsTownKey.ContainsKey(InTownIndex))
            {
                for (int i = 0; i < SubQuestsTownKey[InTownIndex].Count; ++i)
                {
                    if (SubQuestsTownKey[InTownIndex][i].IsFinished())
                    {
                        ++cnt;
                    }
                }
            }

        if(ActiveDailyQuestsTownKey.ContainsKey(InTownIndex))
        {
            for(int i=0; i<ActiveDailyQuestsTownKey[InTownIndex].Count; ++i)
            {
                if(ActiveDailyQuestsTownKey[InTownIndex][i].IsFinished())
                {
                    ++cnt;
                }
            }
        }

		return cnt;
	}

    /// <summary>
    /// Returns Easy when the town is unknown or its attached field cannot use difficulty. Otherwise
    /// returns Hard when hard mode is usable, else Normal.
    /// </summary>
    private TGEnums.DungeonDifficulty GetTownDifficulty(int intownIndex)
    {
        TGTownsTable.Town data = TGTownsTable.Instance.GetTown(intownIndex);
        if (data != null)
        {
            // NOTICE: 이전에는 GlobalAndLocalDungeonLevel과 비교하여 하드모드인지 일반 모드인지 판정하였음.
            // 이는 그 기준을 로컬로 변경하기 위한 처리 필요 내용임.

            if (TGMasterInfos.CanUseDifficulty(data.AttachField) == false)
            {
                return TGEnums.DungeonDifficulty.Easy;
            }

            bool CanUseHard = TGMasterInfos.CanUseHardDifficulty(data.AttachField);

            if (CanUseHard)
            {
                return TGEnums.DungeonDifficulty.Hard;
            }
            else
            {
                return TGEnums.DungeonDifficulty.Normal;
            }
        }
        else
        {
            return TGEnums.DungeonDifficulty.Easy;
        }
    }

	/// <summary>
	/// Counts every startable sub quest in the town. Active daily quests count only when startable
	/// and when their Difficulty's integer value does not exceed that of the town's difficulty.
	/// </summary>
	public int GetTotalTownQuestCount( int InTownIndex )
	{
		int cnt = 0;

            if (SubQuestsTownKey.ContainsKey(InTownIndex))
            {
                for (int i = 0; i < SubQuestsTownKey[InTownIndex].Count; ++i)
                {
                    if (SubQuestsTownKey[InTownIndex][i].IsCanStart())
                    {
                        ++cnt;
                    }
                }
            }

        if(ActiveDailyQuestsTownKey.ContainsKey(InTownIndex))
        {
            int maxDificult = (int)GetTownDifficulty(InTownIndex);
            for (int i = 0; i < ActiveDailyQuestsTownKey[InTownIndex].Count; ++i)
            {
                if((int)ActiveDailyQuestsTownKey[InTownIndex][i].Difficulty <= maxDificult && ActiveDailyQuestsTownKey[InTownIndex][i].IsCanStart())
                {
                    ++cnt;
                }
            }
        }

		return cnt;
	}

	/// <summary>
	/// Example: 2 finished out of 5 counted gives "2/5".
	/// </summary>
	public string GetTownQuestCount( int InTownIndex )
	{
		int finish = GetFinishTownQuestCount( InTownIndex );

		return (finish.ToString() + "/" + GetTotalTownQuestCount( InTownIndex ).ToString());
	}

	// Quest 보상 창(VisualEffect, UIWnd_QuestReward)
	public IEnumerator AddCompleteQuest(QuestRewardInfo info)
	{
		// 이 퀘스트의 정보가 이미 들어있는지 확인한다. (경험치 상승 연출 등으로 ExperienceEnd 가 중첩으로 여러번 호출될수 있다.)
		if( QuestCompletes.Exists( i => i.QuestIndex == info.QuestIndex ) )
			yield break;

        // When a town or field scene has finished initializing, the popup is shown at once and
        // this waits until it closes. Otherwise the info is queued for ShowCompletePoopups. Either
        // way the quest is marked SUCCESS at the end.
        if(CanShowRewardNow())
        {
            TGWndOpenHelper.Instance.ShowSubQuestComplete(info.QuestIndex, info.isSenario());

            // Waits while the window does not exist yet or is still showing.
            while(TGWndSubQuestComplete.Instance == null || TGWndSubQuestComplete.Instance.IsShow())
            {
                yield return null;
            }
        }
        else
        {
            QuestCompletes.Add (info);
        }

        info.Quest.QuestResponse = TGQuest.QuestResponseEnum.SUCCESS;
    }

	/// <summary>
	/// Works from a snapshot and removes the front entry after each popup closes. Entries added
	/// meanwhile join the end of the queue and wait for a later call.
	/// </summary>
	public IEnumerator ShowCompletePoopups()
	{
		List<QuestRewardInfo> tmpRewards = new List<QuestRewardInfo>( QuestCompletes );
		for( int i=0; i<tmpRewards.Count; ++i)
        {
			TGWndOpenHelper.Instance.ShowSubQuestComplete(tmpRewards[i].QuestIndex, tmpRewards[i].isSenario() );

			while(TGWndSubQuestComplete.Instance == null || TGWndSubQuestComplete.Instance.IsShow())
            {
                yield return null;
            }

            QuestCompletes.RemoveAt(0);
        }
	}

    /// <summary>
    /// True when any one of the town, field or dungeon field instances exists and has finished
    /// initializing.
    /// </summary>
    bool CanShowRewardNow()
    {
        // NOTICE: 앱 첫 시작시, 성채로 진입할 경우 성채가 생성되고 필드로 진입해도 두 성이 하나의 씬안에서 작동하기 때문에
        // 두 성 모두 InitFinished가 true가 된다. 이는 게임 초반, 퀘스트 완료 보여줌 체크를 잘못하여 타운 클래스를 잡아다가
        // 퀘스트 완료 처리를 해버리는 문제가 발생하여 수정합니다.
        bool isSuccess = false;

        if(TGTown.Instance != null && TGTown.Instance.InitFinished)
        {
            isSuccess = true;
        }
        if(TGField.Instance != null && TGField.Instance.InitFinished)
        {
            isSuccess = true;
        }
        if(TGMDungeonField.Instance != null && TGMDungeonField.Instance.InitFinished)
        {
            isSuccess = true;
        }

        return isSuccess;
    }

	/// <summary>
	/// Removes every queued entry for that quest index.
	/// </summary>
	public void RemoveCompleteQuest(int index)
	{
		if( QuestCompletes.Exists( i => i.QuestIndex == index ) )
		{
			QuestCompletes.RemoveAll( i => i.QuestIndex == index );
		}
	}

	// EventManger
	public static TGEventManager Instance
	{
		// Null before Awake has run or once the manager has been destroyed and collected.
		get { return (TGEventManager)s_Instance.Target; }
	}
}
