/*
 * Parameter objects that describe an event that just happened, such as a stage, battle, town,
 * field node or quest event, each tagged with a ConditionType. Every class keeps one private
 * static instance, and its static Create overwrites that instance's fields and returns it, so each
 * call hands back the same object rather than a new one. A caller must read or pass on the result
 * before the next Create of the same class, because a later call changes the values seen through
 * earlier references. The subclass constructors run once to build that instance and fix its type,
 * and integer fields start at -1 until Create sets them.
 */
using UnityEngine;

/// <summary>
/// Base parameter that carries only the condition type; each subclass sets type in its own
/// constructor, so its shared instance is tagged once and keeps that tag.
/// </summary>
public class ITGEventConditionParamBase
{
	public TGEventElementCondition.ConditionType type;

	/// <summary>
	/// This shared instance belongs to the base class alone and is separate from the sInstance
	/// field of every subclass.
	/// </summary>
	private static ITGEventConditionParamBase sInstance = new ITGEventConditionParamBase();
	/// <summary>
	/// Sets type on the single shared base object and returns it. For example, Create(StageStart)
	/// followed by Create(BattleEnd) returns the same object twice, and both references then report
	/// BattleEnd.
	/// </summary>
	public static ITGEventConditionParamBase Create( TGEventElementCondition.ConditionType Intype )
	{
		sInstance.type = Intype;
		return sInstance;
	}
}

// 월드 스테이지 시작 컨디션
public class TGEventConditionStageStart : ITGEventConditionParamBase
{
	public int StageIndex = -1;


	/// <summary>
	/// Private, so instances come only from the static field below. The constructor body runs after
	/// the field initializer, so the -1 default is replaced by the argument.
	/// </summary>
	private TGEventConditionStageStart(int _StageIndex)
    {
		type = TGEventElementCondition.ConditionType.StageStart;

        StageIndex = _StageIndex;
    }

	/// <summary>
	/// Built once with -1 when the class is first used; after that, Create reuses it and never
	/// allocates.
	/// </summary>
	private static TGEventConditionStageStart sInstance = 
		new TGEventConditionStageStart( -1 );
    /// <summary>
    /// Overwrites StageIndex and returns the shared object. After a = Create(3) and b = Create(7),
    /// a and b are the same object and a.StageIndex reads 7.
    /// </summary>
    public static TGEventConditionStageStart Create(int _StageIndex)
    {
        sInstance.StageIndex = _StageIndex;
        
        return sInstance;
    }
}

// 월드 스테이지 종료 컨디션
public class TGEventConditionStageEnd : ITGEventConditionParamBase
{
    public int StageIndex = -1;


    /// <summary>
    /// The constructor fixes type as StageEnd, and later Create calls never touch it.
    /// </summary>
    private TGEventConditionStageEnd(int _StageIndex)
    {
        type = TGEventElementCondition.ConditionType.StageEnd;

        StageIndex = _StageIndex;
    }

	private static TGEventConditionStageEnd sInstance = 
		new TGEventConditionStageEnd( -1 );
    /// <summary>
    /// Works like the stage-start Create but on its own shared object, so a start and an end
    /// parameter can be held at the same time without one overwriting the other.
    /// </summary>
    public static TGEventConditionStageEnd Create(int _StageIndex)
    {
        sInstance.StageIndex = _StageIndex;
        
        return sInstance;
    }
}

// 배틀 시작 컨디션
public class TGEventConditionBattleStart : ITGEventConditionParamBase
{
    public int StageIndex = -1;			// 스테이지 정보는 반드시 명시되어야 한다.
    public int BattleIndex = -1;		// 특정 배틀에 대한 기대하에만 동작시킨다.


    private TGEventConditionBattleStart(int _StageIndex, int _BattleIndex)
    {
        type = TGEventElementCondition.ConditionType.BattleStart;

        StageIndex = _StageIndex;
        BattleIndex = _BattleIndex;
    }

	private static TGEventConditionBattleStart sInstance = 
		new TGEventConditionBattleStart( -1, -1 );
    /// <summary>
    /// Both indexes are written on every call, so no value from an earlier call carries over. For
    /// example, Create(2, 5) followed by Create(2, -1) leaves BattleIndex at -1.
    /// </summary>
    public static TGEventConditionBattleStart Create(int _StageIndex, int _BattleIndex)
    {
        sInstance.StageIndex = _StageIndex;
        sInstance.BattleIndex = _BattleIndex;

        return sInstance;
    }
}

// 배틀 종료 컨디션
public class TGEventConditionBattleEnd : ITGEventConditionParamBase
{
    public int StageIndex = -1;			// 스테이지 정보는 반드시 명시되어야 한다.
    public int BattleIndex = -1;		// 특정 배틀에 대한 기대하에만 동작시킨다.


    private TGEventConditionBattleEnd(int _StageIndex, int _BattleIndex)
    {
        type = TGEventElementCondition.ConditionType.BattleEnd;

        StageIndex = _StageIndex;
        BattleIndex = _BattleIndex;
    }

	private static TGEventConditionBattleEnd sInstance = 
		new TGEventConditionBattleEnd( -1, -1 );
    /// <summary>
    /// Mirrors the battle-start Create, but on a separate shared object tagged BattleEnd.
    /// </summary>
    public static TGEventConditionBattleEnd Create(int _StageIndex, int _BattleIndex)
    {
        sInstance.StageIndex = _StageIndex;
        sInstance.BattleIndex = _BattleIndex;

        return sInstance;
    }
}

// 파괴 직전 컨디션 : 이 컨디션일 경우엔 이벤트 하나씩 처리해야 한다.
public class TGEventConditionBeforePlayDestroyAni : ITGEventConditionParamBase
{
    /// <summary>
    /// Starts as a fresh TGSlotPosition and is then replaced by the constructor and by every Create
    /// with the value passed in.
    /// </summary>
    public TGSlotPosition SlotPosition = new TGSlotPosition();


    private TGEventConditionBeforePlayDestroyAni(TGSlotPosition _SlotPosition)
    {
        type = TGEventElementCondition.ConditionType.BeforePlayDestroyAni;

        SlotPosition = _SlotPosition;
    }

	private static TGEventConditionBeforePlayDestroyAni sInstance = 
		new TGEventConditionBeforePlayDestroyAni( new TGSlotPosition() );
    /// <summary>
    /// Stores the caller's slot position as given, without checking what it contains.
    /// </summary>
    public static TGEventConditionBeforePlayDestroyAni Create(TGSlotPosition _SlotPosition)
    {
        sInstance.SlotPosition = _SlotPosition;
        
        return sInstance;
    }
}

// 타운 입장 컨디션
public class TGEventConditionTownArrive : ITGEventConditionParamBase
{
    public int TownIndex = -1;			// 입장한 타운 인덱스 : 이 타운인 경우 판단.


    /// <summary>
    /// Unlike most of these classes, the constructor is public, so code can build its own separate
    /// instance that later Create calls will not overwrite.
    /// </summary>
    public TGEventConditionTownArrive(int _TownIndex)
    {
        type = TGEventElementCondition.ConditionType.TownArrive;

        TownIndex = _TownIndex;
    }

	private static TGEventConditionTownArrive sInstance = 
		new TGEventConditionTownArrive( -1 );
    /// <summary>
    /// Still returns the shared instance, not any object built through the public constructor.
    /// </summary>
    public static TGEventConditionTownArrive Create(int _TownIndex)
    {
        sInstance.TownIndex = _TownIndex;
        
        return sInstance;
    }
}

// 타운 노드 도착 컨디션
public class TGEventConditionTownNodeArrive : ITGEventConditionParamBase
{
    public int TownIndex = -1;			// 타운 정보는 반드시 명시되어야 한다.
    public int NodeIndex = -1;			// 특정 노드에 대한 기대하에만 동작시킨다.


    private TGEventConditionTownNodeArrive(int _TownIndex, int _NodeIndex)
    {
        type = TGEventElementCondition.ConditionType.TownNodeArrive;

        TownIndex = _TownIndex;
        NodeIndex = _NodeIndex;
    }

	private static TGEventConditionTownNodeArrive sInstance = 
		new TGEventConditionTownNodeArrive( -1, -1 );
    /// <summary>
    /// Sets town and node together. A caller that means only the town must pass the node
    /// explicitly, because neither parameter has a default.
    /// </summary>
    public static TGEventConditionTownNodeArrive Create(int _TownIndex, int _NodeIndex)
    {
        sInstance.TownIndex = _TownIndex;
        sInstance.NodeIndex = _NodeIndex;

        return sInstance;
    }
}

// 타운 건물 도착 컨디션
public class TGEventConditionTownBuildingArrive : ITGEventConditionParamBase
{
    public int TownIndex = -1;			// 타운 정보는 반드시 명시되어야 한다.
    public int BuildingIndex = -1;			// 특정 건물에 대한 기대하에만 동작시킨다.


    private TGEventConditionTownBuildingArrive(int _TownIndex, int _BuildingIndex)
    {
        type = TGEventElementCondition.ConditionType.TownBuildingArrive;

        TownIndex = _TownIndex;
        BuildingIndex = _BuildingIndex;
    }

	private static TGEventConditionTownBuildingArrive sInstance = 
		new TGEventConditionTownBuildingArrive( -1, -1 );
    /// <summary>
    /// Same two-index layout as node arrival, but with BuildingIndex in place of NodeIndex, on its
    /// own shared object.
    /// </summary>
    public static TGEventConditionTownBuildingArrive Create(int _TownIndex, int _BuildingIndex)
    {
        sInstance.TownIndex = _TownIndex;
        sInstance.BuildingIndex = _BuildingIndex;
        
        return sInstance;
    }
}

// 타운 건물 Enter 시도 컨디션
public class TGEventConditionTryEnterTownBuilding : ITGEventConditionParamBase
{
    public int TownIndex = -1;			// 타운 정보는 반드시 명시되어야 한다.
    public int BuildingIndex = -1;			// 특정 건물에 대한 기대하에만 동작시킨다.
    
    
    private TGEventConditionTryEnterTownBuilding(int _TownIndex, int _BuildingIndex)
    {
        type = TGEventElementCondition.ConditionType.TryEnterTownBuilding;
        
        TownIndex = _TownIndex;
        BuildingIndex = _BuildingIndex;
    }
    
	private static TGEventConditionTryEnterTownBuilding sInstance = 
		new TGEventConditionTryEnterTownBuilding( -1, -1 );
    /// <summary>
    /// Shares the town and building layout with arrival and leave. Tagging it TryEnterTownBuilding
    /// lets a reader of type tell an entry attempt apart from an arrival.
    /// </summary>
    public static TGEventConditionTryEnterTownBuilding Create(int _TownIndex, int _BuildingIndex)
    {
        sInstance.TownIndex = _TownIndex;
        sInstance.BuildingIndex = _BuildingIndex;
        
        return sInstance;
    }
}

// 타운 건물 Leave 컨디션
public class TGEventConditionTownBuildingLeave : ITGEventConditionParamBase
{
    public int TownIndex = -1;			// 타운 정보는 반드시 명시되어야 한다.
    public int BuildingIndex = -1;			// 특정 건물에 대한 기대하에만 동작시킨다.


    private TGEventConditionTownBuildingLeave(int _TownIndex, int _BuildingIndex)
    {
        type = TGEventElementCondition.ConditionType.TownBuildingLeave;

        TownIndex = _TownIndex;
        BuildingIndex = _BuildingIndex;
    }

	private static TGEventConditionTownBuildingLeave sInstance = 
		new TGEventConditionTownBuildingLeave( -1, -1 );
    /// <summary>
    /// Writes both indexes on the shared leave object and returns it; type stays TownBuildingLeave.
    /// </summary>
    public static TGEventConditionTownBuildingLeave Create(int _TownIndex, int _BuildingIndex)
    {
        sInstance.TownIndex = _TownIndex;
        sInstance.BuildingIndex = _BuildingIndex;
        
        return sInstance;
    }
}

// 야외노드 도착 컨디션
public class TGEventConditionFieldNodeArrive : ITGEventConditionParamBase
{
    public int NodeIndex = -1;			// 특정 노드에 대한 기대하에만 동작시킨다.


    private TGEventConditionFieldNodeArrive(int _NodeIndex)
    {
        type = TGEventElementCondition.ConditionType.FieldNodeArrive;

        NodeIndex = _NodeIndex;
    }

	private static TGEventConditionFieldNodeArrive sInstance = 
		new TGEventConditionFieldNodeArrive( -1);
    /// <summary>
    /// Takes only a node index; no town or stage index is stored for field nodes.
    /// </summary>
    public static TGEventConditionFieldNodeArrive Create(int _NodeIndex)
    {
        sInstance.NodeIndex = _NodeIndex;
        
        return sInstance;
    }
}

// 야외노드 진입 컨디션
public class TGEventConditionFieldNodeEnter : ITGEventConditionParamBase
{
    public int NodeIndex = -1;			// 특정 노드에 대한 기대하에만 동작시킨다.


    private TGEventConditionFieldNodeEnter(int _NodeIndex)
    {
        type = TGEventElementCondition.ConditionType.FieldNodeEnter;

        NodeIndex = _NodeIndex;
    }

	private static TGEventConditionFieldNodeEnter sInstance = 
		new TGEventConditionFieldNodeEnter( -1 );
    /// <summary>
    /// Each field-node class has its own shared instance, so an arrive, an enter and a touch
    /// parameter can coexist even with the same NodeIndex.
    /// </summary>
    public static TGEventConditionFieldNodeEnter Create(int _NodeIndex)
    {
        sInstance.NodeIndex = _NodeIndex;
        
        return sInstance;
    }
}

// 야외노드 터치 컨디션
public class TGEventConditionFieldNodeTouch : ITGEventConditionParamBase
{
    public int NodeIndex = -1;			// 특정 노드에 대한 기대하에만 동작시킨다.


    private TGEventConditionFieldNodeTouch(int _NodeIndex)
    {
        type = TGEventElementCondition.ConditionType.FieldNodeTouch;

        NodeIndex = _NodeIndex;
    }

	private static TGEventConditionFieldNodeTouch sInstance = 
		new TGEventConditionFieldNodeTouch( -1);
    /// <summary>
    /// Writes NodeIndex on the shared touch object and returns it, replacing the value from any
    /// earlier call.
    /// </summary>
    public static TGEventConditionFieldNodeTouch Create(int _NodeIndex)
    {
        sInstance.NodeIndex = _NodeIndex;
        
        return sInstance;
    }
}

// 던젼 야외 노드 진입 컨디션
public class TGEventConditionDungeonFieldNodeArrive : ITGEventConditionParamBase
{
    public int StageIndex = -1;			// 특정 노드에 대한 기대하에만 동작시킨다.


    private TGEventConditionDungeonFieldNodeArrive(int _StageIndex)
    {
        type = TGEventElementCondition.ConditionType.DungeonFieldNodeArrive;

        StageIndex = _StageIndex;
    }

	private static TGEventConditionDungeonFieldNodeArrive sInstance = 
		new TGEventConditionDungeonFieldNodeArrive( -1 );
    /// <summary>
    /// The condition concerns a dungeon field node, but the value it stores is a stage index.
    /// </summary>
    public static TGEventConditionDungeonFieldNodeArrive Create(int _StageIndex)
    {
        sInstance.StageIndex = _StageIndex;
        
        return sInstance;
    }
}

// 타운 Exit 시도 컨디션
public class TGEventConditionExitTown : ITGEventConditionParamBase
{
    public int TownIndex = -1;			// 타운 정보는 반드시 명시되어야 한다.


    private TGEventConditionExitTown(int _TownIndex)
    {
        type = TGEventElementCondition.ConditionType.ExitTown;
        
        TownIndex = _TownIndex;
    }
    
	private static TGEventConditionExitTown sInstance = 
		new TGEventConditionExitTown( -1 );
    /// <summary>
    /// Only the town index is stored; type stays ExitTown on the shared object.
    /// </summary>
    public static TGEventConditionExitTown Create(int _TownIndex)
    {
        sInstance.TownIndex = _TownIndex;
        
        return sInstance;
    }
}

// 퀘스트 완료 컨디션
public class TGEventFinishQuest : ITGEventConditionParamBase
{
    public int QuestIndex1 = -1;
    public int QuestIndex2 = -1;
    public int QuestIndex3 = -1;


    /// <summary>
    /// The second and third quest indexes are optional and default to -1.
    /// </summary>
    private TGEventFinishQuest(int _QuestIndex1, int _QuestIndex2 = -1, int _QuestIndex3 = -1)
    {
        type = TGEventElementCondition.ConditionType.FinishQuest;

        QuestIndex1 = _QuestIndex1;
        QuestIndex2 = _QuestIndex2;
        QuestIndex3 = _QuestIndex3;
    }

	private static TGEventFinishQuest sInstance = 
		new TGEventFinishQuest( -1, -1, -1 );
    /// <summary>
    /// Every call writes all three indexes, so an omitted argument resets that slot. For example,
    /// Create(4, 9) followed by Create(6) leaves QuestIndex1 at 6, QuestIndex2 at -1 and
    /// QuestIndex3 at -1.
    /// </summary>
    public static TGEventFinishQuest Create(int _QuestIndex1, int _QuestIndex2 = -1, int _QuestIndex3 = -1)
    {
        sInstance.QuestIndex1 = _QuestIndex1;
        sInstance.QuestIndex2 = _QuestIndex2;
        sInstance.QuestIndex3 = _QuestIndex3;
        
        return sInstance;
    }
}

// 퀘스트 진행 컨디션
public class TGEventConditionFinishProgress : ITGEventConditionParamBase
{
    public int QuestIndex = -1;
    public int Progress = -1;


    private TGEventConditionFinishProgress(int _QuestIndex, int _Progress)
    {
        type = TGEventElementCondition.ConditionType.FinishProgress;

        QuestIndex = _QuestIndex;
        Progress = _Progress;
    }

	private static TGEventConditionFinishProgress sInstance = 
		new TGEventConditionFinishProgress( -1, -1 );
    /// <summary>
    /// Writes only QuestIndex. Progress is not a parameter, so it keeps whatever value the shared
    /// instance already holds, which is -1 from construction.
    /// </summary>
    public static TGEventConditionFinishProgress Create(int _QuestIndex)
    {
        sInstance.QuestIndex = _QuestIndex;
        
        return sInstance;
    }
}

// 퀘스트 활성화 컨디션
public class TGEventQuestActivated : ITGEventConditionParamBase
{
    public int QuestIndex = -1;
    public int ConditionIndex = -1;				// 묵시적정의 quest 일 경우는 발동할 INDEX를 정의함.


    private TGEventQuestActivated(int _QuestIndex, int _ConditionIndex)
    {
        type = TGEventElementCondition.ConditionType.QuestActivated;

        QuestIndex = _QuestIndex;
        ConditionIndex = _ConditionIndex;
    }

	private static TGEventQuestActivated sInstance = 
		new TGEventQuestActivated( -1, -1 );
    /// <summary>
    /// Both the quest index and ConditionIndex are overwritten on each call.
    /// </summary>
    public static TGEventQuestActivated Create(int _QuestIndex, int _ConditionIndex)
    {
        sInstance.QuestIndex = _QuestIndex;
        sInstance.ConditionIndex = _ConditionIndex;
        
        return sInstance;
    }
}

// 퀘스트 완료 요청 컨디션
public class TGEventRequestFinishQuest : ITGEventConditionParamBase
{
    public int QuestIndex = -1;


    private TGEventRequestFinishQuest(int _QuestIndex)
    {
        type = TGEventElementCondition.ConditionType.RequestFinishQuest;

        QuestIndex = _QuestIndex;
    }

	private static TGEventRequestFinishQuest sInstance = 
		new TGEventRequestFinishQuest( -1 );
    /// <summary>
    /// Writes QuestIndex on the shared request object and returns it.
    /// </summary>
    public static TGEventRequestFinishQuest Create(int _QuestIndex)
    {
        sInstance.QuestIndex = _QuestIndex;
        
        return sInstance;
    }
}

// 모든 아군 Dead 컨디션
public class TGEventConditionAllyDead : ITGEventConditionParamBase
{
    public int StageIndex = -1;


    private TGEventConditionAllyDead(int _StageIndex)
    {
        type = TGEventElementCondition.ConditionType.AllyDead;

        StageIndex = _StageIndex;
    }

	private static TGEventConditionAllyDead sInstance = 
		new TGEventConditionAllyDead(-1  );
    /// <summary>
    /// Only the stage index is stored with this condition.
    /// </summary>
    public static TGEventConditionAllyDead Create(int _StageIndex)
    {
        sInstance.StageIndex = _StageIndex;
        
        return sInstance;
    }
}

// Field Loaded 컨디션
public class TGEventConditionFieldLoaded : ITGEventConditionParamBase
{
    public int FieldIndex = -1;			// 특정 Field에 대한 기대하에만 동작시킨다.
    

    /// <summary>
    /// Public constructor, like TownArrive's, so a separately owned instance can be made as well.
    /// </summary>
    public TGEventConditionFieldLoaded(int _FieldIndex)
    {
        type = TGEventElementCondition.ConditionType.FieldLoaded;

        FieldIndex = _FieldIndex;
    }

	private static TGEventConditionFieldLoaded sInstance = 
		new TGEventConditionFieldLoaded( -1 );
    public static TGEventConditionFieldLoaded Create(int _FieldIndex)
    {
        sInstance.FieldIndex = _FieldIndex;
        
        return sInstance;
    }
}

// Dungeon Loaded 컨디션
public class TGEventConditionDungeonFieldLoaded : ITGEventConditionParamBase
{
    public int DungeonIndex = -1;			// 특정 Dungeon에 대한 기대하에만 동작시킨다.
    
    
    /// <summary>
    /// Also public; building an instance through it leaves the shared one untouched.
    /// </summary>
    public TGEventConditionDungeonFieldLoaded(int _DungeonIndex)
    {
        type = TGEventElementCondition.ConditionType.DungeonFieldLoaded;
        
        DungeonIndex = _DungeonIndex;
    }

	private static TGEventConditionDungeonFieldLoaded sInstance = 
		new TGEventConditionDungeonFieldLoaded( -1 );
    /// <summary>
    /// Overwrites DungeonIndex on the shared instance and returns it.
    /// </summary>
    public static TGEventConditionDungeonFieldLoaded Create(int _DungeonIndex)
    {
        sInstance.DungeonIndex = _DungeonIndex;
        
        return sInstance;
    }
}
