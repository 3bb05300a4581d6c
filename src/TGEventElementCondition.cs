/*
 * Represents one condition of a quest or event actor, and checks it in two ways. Check matches an
 * incoming condition event against this element's stored values, and CheckIsSatisfied tests the
 * current quest and location state. ParseCSV or ParseXml first fills the values and turns the
 * "Type" string into a ConditionType through the static Types map. Then SetKey builds the lookup
 * key, and CheckAndAddListenerCondition may queue events for states already reached and register
 * the element with TGEventManager. Both checks read the shared TGEventManager and
 * TGMasterLocationInfo singletons.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;


public class TGEventElementCondition : TGEventElement
{
	/// <summary>
	/// Values run without gaps from 0, so End doubles as the count the static constructor loops to
	/// and as the fallback type for unrecognised strings.
	/// </summary>
	public enum ConditionType
	{
		StageStart = 0,
		StageEnd = 1,
		BattleStart = 2,
		BattleEnd = 3,
		TownArrive = 4,
		TownNodeArrive = 5,
		TownBuildingArrive = 6,
		TryEnterTownBuilding = 7,
		TownBuildingLeave = 8,
		FieldNodeArrive = 9,
		FieldNodeEnter = 10,
		FieldNodeTouch = 11,
		DungeonFieldNodeArrive = 12,
		ExitTown = 13,
		FinishQuest = 14,
		FinishProgress = 15,
		QuestActivated = 16,
		RequestFinishQuest = 17,
		AllyDead = 18,
		BeforePlayDestroyAni = 19,
		FieldLoaded = 20,
		DungeonFieldLoaded = 21,
		CheckValue = 22,
		CheckFriendShip = 23,
		Wait = 24,
		End = 25,
	}

	public ConditionType type;
	/// <summary>
	/// Overwritten from the "Progress" value in ParseCSV.
	/// </summary>
	public int Progress = -1;
	public int LineIndex = -1;
	/// <summary>
	/// Cleared back to false by Reset.
	/// </summary>
	public bool IsSatisfied;

	//true면 루트 엘리먼트로 처리되었을 때에도 삭제되지 않는다.
	public bool DoNotRemove;
	
	/// <summary>
	/// Maps each enum name to its value, for example "TownArrive" to TownArrive, with the default
	/// case-sensitive string comparison.
	/// </summary>
	static Dictionary<string, ConditionType> Types = new Dictionary<string, ConditionType>();

	static TGEventElementCondition()
	{
		// The loop stops before End, so the string "End" is not a key; it still resolves to End
		// through the parse fallback.
		for (int i = 0; i < (int)ConditionType.End; ++i)
			Types.Add(((ConditionType)i).ToString(), (ConditionType)i);
	}

	/// <summary>
	/// Compares fields of the fired event with this element's values and returns true only on a
	/// match. param is cast with 'as' to the class for this type, so the caller must pass the
	/// matching class or the field access throws. FinishQuest and CheckValue ignore param, and
	/// types with no case return false.
	/// </summary>
	public bool Check(ITGEventConditionParamBase param)
	{
		switch(type)
		{
			case ConditionType.StageStart:
				{
					var condition = param as TGEventConditionStageStart;
					if (condition.StageIndex == GetInt("StageIndex"))
						return true;
				}
				break;

			case ConditionType.StageEnd:
				{
					var condition = param as TGEventConditionStageEnd;
					if (condition.StageIndex == GetInt("StageIndex"))
						return true;
				}
				break;

			case ConditionType.BattleStart:
				{
					var condition = param as TGEventConditionBattleStart;
					if (condition.StageIndex == GetInt("StageIndex") && condition.BattleIndex == GetInt("BattleIndex"))
						return true;
				}
				break;

			case ConditionType.BattleEnd:
				{
					var condition = param as TGEventConditionBattleEnd;
					if (condition.StageIndex == GetInt("StageIndex") && condition.BattleIndex == GetInt("BattleIndex"))
						return true;
				}
				break;

			case ConditionType.BeforePlayDestroyAni:
				{
					var condition = param as TGEventConditionBeforePlayDestroyAni;
					if (condition.SlotPosition.Equals(GetSlotPosition("SlotPosition")))
						return true;
				}
				break;

			case ConditionType.TownArrive:
				{
					var condition = param as TGEventConditionTownArrive;
					if (condition.TownIndex == GetInt("TownIndex"))
						return true;
				}
				break;

			case ConditionType.TownNodeArrive:
				{
					var condition = param as TGEventConditionTownNodeArrive;
					if (condition.TownIndex == GetInt("TownIndex") && condition.NodeIndex == GetInt("NodeIndex"))
						return true;
				}
				break;

			case ConditionType.TownBuildingArrive:
				{
					var condition = param as TGEventConditionTownBuildingArrive;
					if (condition.TownIndex == GetInt("TownIndex") && condition.BuildingIndex == GetInt("BuildingIndex"))
						return true;
				}
				break;

			case ConditionType.TryEnterTownBuilding:
				{
					var condition = param as TGEventConditionTryEnterTownBuilding;
					if (condition.TownIndex == GetInt("TownIndex") && condition.BuildingIndex == GetInt("BuildingIndex"))
						return true;
				}
				break;

			case ConditionType.TownBuildingLeave:
				{
					var condition = param as TGEventConditionTownBuildingLeave;
					if (condition.TownIndex == GetInt("TownIndex") && condition.BuildingIndex == GetInt("BuildingIndex"))
						return true;
				}
				break;

			case ConditionType.FieldNodeArrive:
				{
					var condition = param as TGEventConditionFieldNodeArrive;
					if (condition.NodeIndex == GetInt("NodeIndex"))
						return true;
				}
				break;

			case ConditionType.FieldNodeEnter:
				{
					var condition = param as TGEventConditionFieldNodeEnter;
					if (condition.NodeIndex == GetInt("NodeIndex"))
						return true;
				}
				break;

			case ConditionType.FieldNodeTouch:
				{
					var condition = param as TGEventConditionFieldNodeTouch;
					// The actor's NodeIndex, or -1 when there is no actor, is passed as GetInt's
					// second argument; SetKey builds the key from the same expression.
					if (condition.NodeIndex == GetInt("NodeIndex", this.eventActor == null ? -1 : this.eventActor.GetInt("NodeIndex")))
						return true;
				}
				break;

			case ConditionType.DungeonFieldNodeArrive:
				{
					var condition = param as TGEventConditionDungeonFieldNodeArrive;
					if (condition.StageIndex == GetInt("StageIndex"))
						return true;
				}
				break;

			case ConditionType.FinishQuest:
				{
					// Walks up to three quest slots: QuestIndex (or QuestIndex1 when it gives -1),
					// then QuestIndex2 and QuestIndex3, stopping at the first -1. Example:
					// QuestIndex1=5, QuestIndex2=7, QuestIndex3=-1, Value=true returns true only
					// if quests 5 and 7 both exist and are finished.
					var iIndex = 0;
					int iQuestIndex;
					TGQuest quest;

					do
					{
						iQuestIndex = -1;
						if (iIndex == 0)
						{
							iQuestIndex = GetInt("QuestIndex");
							if (iQuestIndex == -1)
								iQuestIndex = GetInt("QuestIndex1");
						}
						else
						{
							iQuestIndex = GetInt("QuestIndex" + (iIndex + 1).ToString());
						}

						if (iQuestIndex == -1)
						{
							break;
						}
						else
						{
							quest = TGEventManager.Instance.GetQuest(iQuestIndex);
							if (quest == null)
								return false;

							if (GetBool("Value") != quest.IsFinished())
								return false;
						}
						++iIndex;
					} while (iIndex < 3);
					return true;
				}

			case ConditionType.FinishProgress:
				{
					var condition = param as TGEventConditionFinishProgress;
					if (condition.QuestIndex == GetInt("TargetQuestIndex") && condition.Progress == GetInt("Progress"))
						return true;
				}
				break;

			case ConditionType.RequestFinishQuest:
				{
					var condition = param as TGEventRequestFinishQuest;
					// Matches against the owning quest's own index, not a stored value, so this
					// type needs quest to be set.
					if (condition.QuestIndex == this.quest.Index)
						return true;
				}
				break;

			case ConditionType.AllyDead:
				{
					var condition = param as TGEventConditionAllyDead;
					if (condition.StageIndex == this.GetInt("StageIndex"))
						return true;
				}
				break;

			case ConditionType.ExitTown:
				{
					var condition = param as TGEventConditionExitTown;
					if(condition.TownIndex == this.GetInt("TownIndex"))
						return true;
				}
				break;

			case ConditionType.FieldLoaded:
				{
					var condition = param as TGEventConditionFieldLoaded;
					if (condition.FieldIndex == this.GetInt("FieldIndex"))
						return true;
				}
				break;

			case ConditionType.DungeonFieldLoaded:
				{
					var condition = param as TGEventConditionDungeonFieldLoaded;
					if (condition.DungeonIndex == this.GetInt("DungeonIndex"))
						return true;
				}
				break;

			case ConditionType.CheckValue:
				{
					// With only Key set, true if the quest's Values contain the key named by Key.
					// With Value also set, the quest's string is compared first, then the actor's.
					// Example: Key="door", Value="open" passes if either returns "open" for
					// "door".
					if (Values.ContainsKey("Key"))
					{
						if (Values.ContainsKey("Value") == false)
						{
							if (quest.Values.ContainsKey(GetString("Key")))
								return true;
						}
						else
						{
							if (this.quest != null && this.quest.GetString(GetString("Key")) == GetString("Value"))
								return true;
							else if (this.eventActor != null && this.eventActor.GetString(GetString("Key")) == GetString("Value"))
								return true;
						}
					}
				}
				break;
		}

		return false;
	}

	/// <summary>
	/// Polls current state instead of waiting for an event; types without a case here cannot be
	/// polled and report false.
	/// </summary>
	public bool CheckIsSatisfied()
	{
		//여기서 처리 불가능한 if문은 return false 로 처리
		TGQuest tempQuest = null;
		switch(type)
		{
			case ConditionType.QuestActivated:
				// True only when the quest exists and reports the given condition index as active
				// now.
				int iQuestIndex = GetInt("QuestIndex");
				int iQuestConditionIndex = GetInt("ConditionIndex");

				tempQuest = TGEventManager.Instance.GetQuest(iQuestIndex);
				if (tempQuest == null)
					return false;

				if (tempQuest.CheckIsActiveNow(iQuestConditionIndex))
					return true;
				break;

			case ConditionType.FinishQuest:
				int iIndex = 0;
				int iQuestIndex2;

				do
				{
					iQuestIndex2 = -1;
					if (iIndex == 0)
					{
						iQuestIndex2 = GetInt("QuestIndex");
						if (iQuestIndex2 == -1)
							iQuestIndex2 = GetInt("QuestIndex1");
					}
					else
					{
						iQuestIndex2 = GetInt("QuestIndex" + (iIndex + 1).ToString());
					}

					if (iQuestIndex2 == -1)
					{
						++iIndex;
						break;
					}
					else
					{
						tempQuest = TGEventManager.Instance.GetQuest(iQuestIndex2);
						if (tempQuest == null)
							return false;

						if (GetBool("Value") != tempQuest.IsFinished())
							return false;
					}

					++iIndex;
				} while (iIndex < 3);
				return true;

			case ConditionType.FinishProgress:
				tempQuest = TGEventManager.Instance.GetQuest(GetInt("TargetQuestIndex"));
				if (tempQuest == null)
					return false;

				// The comparisons are strict. Example: Progress=3 and an unfinished quest at
				// CurProgress 3 passes neither branch, so the result is false for both Value
				// settings.
				if (GetBool("Value"))
				{
					if (tempQuest.IsFinished() || tempQuest.CurProgress > GetInt("Progress"))
						return true;
				}

				if (GetBool("Value") == false)
				{
					if (!tempQuest.IsFinished() && tempQuest.CurProgress < GetInt("Progress"))
						return true;
				}
				break;

			case ConditionType.TownArrive:
				int iTownIndex = GetInt("TownIndex");

				// The town index is compared with the current field node index, so towns are
				// identified by their field node index.
				if (TGMasterLocationInfo.Instance.IsInTown && TGMasterLocationInfo.Instance.CurFieldNodeIndex == iTownIndex)
					return true;
				break;

			case ConditionType.FieldNodeArrive:
				int iNodeIndex = GetInt("NodeIndex");

				// A field node only counts outside towns and dungeon fields; the same index inside
				// a town does not satisfy it.
				if (TGMasterLocationInfo.Instance.IsInTown == false && TGMasterLocationInfo.Instance.IsInDungeonField == false && TGMasterLocationInfo.Instance.CurFieldNodeIndex == iNodeIndex)
					return true;
				break;

			case ConditionType.DungeonFieldNodeArrive:
				int iStageIndex = GetInt("StageIndex");

				if (TGMasterLocationInfo.Instance.IsInDungeonField && TGMasterLocationInfo.Instance.CurStage == iStageIndex)
					return true;
				break;
		}
		return false;
	}

	/// <summary>
	/// The type must be resolved before SetKey and CheckAndAddListenerCondition, because both
	/// switch on it.
	/// </summary>
	public override void ParseCSV(Dictionary<string, string> elementsDict)
	{
		base.ParseCSV(elementsDict);

		var strType = GetString("Type");
		// TryGetValue leaves type at its default, StageStart, when the lookup fails. Without the
		// explicit reassignment to End, an unknown type would behave as StageStart.
		if (Types.TryGetValue(strType, out type) == false)
			type = ConditionType.End;

		Progress = GetInt("Progress");

		// Accepts the alternative columns FieldNodeIndex and TownNodeIndex, copied only when the
		// main names are absent, so Check and SetKey read one pair of names.
		if (type == ConditionType.TownNodeArrive)
		{
			if (HasValue("TownIndex") == false)
				AddValue("TownIndex", GetString("FieldNodeIndex"));

			if (HasValue("NodeIndex") == false)
				AddValue("NodeIndex", GetString("TownNodeIndex"));
		}

		// Key is composed from the final values before CheckAndAddListenerCondition registers the
		// element under GetKey().
		SetKey();
		CheckAndAddListenerCondition(true);
	}

	public override void ParseXml(XmlNode QuestElementXmlNode)
	{
		base.ParseXml(QuestElementXmlNode);
		var strType = GetString("Type");
		if (Types.ContainsKey(strType))
		{
			type = Types[strType];
		}
		else
		{
			type = ConditionType.End;
		}

		// Read only from XML; ParseCSV does not set it.
		DoNotRemove = GetBool("DoNotRemove");

		SetKey();
		CheckAndAddListenerCondition(true);
	}

	public override void Reset()
	{
		base.Reset();
		IsSatisfied = false;
	}

	/// <summary>
	/// Builds the key from the same values Check compares, padding single-value types with 0.
	/// Example: BattleStart with StageIndex 2 and BattleIndex 4 gives ComposeKey(2, 4). CheckValue,
	/// Wait, CheckFriendShip and End leave Key unchanged.
	/// </summary>
	public override void SetKey()
	{
		switch (type)
		{
			case ConditionType.StageStart:
				Key = ComposeKey(GetInt("StageIndex"), 0);
				break;

			case ConditionType.StageEnd:
				Key = ComposeKey(GetInt("StageIndex"), 0);
				break;

			case ConditionType.BattleStart:
				Key = ComposeKey(GetInt("StageIndex"), GetInt("BattleIndex"));
				break;

			case ConditionType.BattleEnd:
				Key = ComposeKey(GetInt("StageIndex"), GetInt("BattleIndex"));
				break;

			case ConditionType.BeforePlayDestroyAni:
				var position = GetSlotPosition("SlotPosition");
				// The key uses the slot position's x and y as its two parts.
				Key = ComposeKey(position.x, position.y);
				break;

			case ConditionType.TownArrive:
				Key = ComposeKey(GetInt("TownIndex"), 0);
				break;

			case ConditionType.TownNodeArrive:
				Key = ComposeKey(GetInt("TownIndex"), GetInt("NodeIndex"));
				break;

			case ConditionType.TownBuildingArrive:
				Key = ComposeKey(GetInt("TownIndex"), GetInt("BuildingIndex"));
				break;

			case ConditionType.TryEnterTownBuilding:
				Key = ComposeKey(GetInt("TownIndex"), GetInt("BuildingIndex"));
				break;

			case ConditionType.TownBuildingLeave:
				Key = ComposeKey(GetInt("TownIndex"), GetInt("BuildingIndex"));
				break;

			case ConditionType.FieldNodeArrive:
				Key = ComposeKey(GetInt("NodeIndex"), 0);
				break;

			case ConditionType.FieldNodeEnter:
				Key = ComposeKey(GetInt("NodeIndex"), 0);
				break;

			case ConditionType.FieldNodeTouch:
				Key = ComposeKey(GetInt("NodeIndex", this.eventActor == null ? -1 : this.eventActor.GetInt("NodeIndex")), 0);
				break;

			case ConditionType.DungeonFieldNodeArrive:
				Key = ComposeKey(GetInt("StageIndex"), 0);
				break;

			case ConditionType.FinishQuest:
				// Only the first quest slot goes into the key; slots 2 and 3 are checked in Check
				// and CheckIsSatisfied.
				var iQuestIndex = GetInt("QuestIndex");
				if (iQuestIndex == -1)
				{
					Key = ComposeKey(GetInt("QuestIndex1"), 0);
				}
				else
				{
					Key = ComposeKey(iQuestIndex, 0);
				}
				break;

			case ConditionType.FinishProgress:
				Key = ComposeKey(GetInt("TargetQuestIndex"), GetInt("Progress"));
				break;

			case ConditionType.QuestActivated:
				Key = ComposeKey(GetInt("QuestIndex"), GetInt("ConditionIndex"));
				break;

			case ConditionType.RequestFinishQuest:
				// Reads quest.Index directly, so RequestFinishQuest requires an owning quest.
				Key = ComposeKey(this.quest.Index, 0);
				break;

			case ConditionType.AllyDead:
				Key = ComposeKey(GetInt("StageIndex"), 0);
				break;

			case ConditionType.ExitTown:
				Key = ComposeKey(GetInt("TownIndex"), 0);
				break;

			case ConditionType.FieldLoaded:
				Key = ComposeKey(GetInt("FieldIndex"), 0);
				break;
			
			case ConditionType.DungeonFieldLoaded:
				Key = ComposeKey(GetInt("DungeonIndex"), 0);
				break;
		}
	}

	/// <summary>
	/// Decides whether to register with the event manager now. CheckValue and Wait never register.
	/// A quest-owned element registers when the quest state fits its layer: Ready with Start, or
	/// Processs with Process or EndCondition. An actor-owned element with a parent registers only
	/// on calls with IsInit false, never during parsing.
	/// </summary>
	public void CheckAndAddListenerCondition(bool IsInit = false)
	{
		if (type == ConditionType.CheckValue || type == ConditionType.Wait)
			return;

		bool bIsStartNow = false;
		if (this.quest != null)
		{
			if (this.quest.State == TGQuest.QuestState.Ready && this.Layer == ElementLayer.Start)
				bIsStartNow = true;
			else if (this.quest.State == TGQuest.QuestState.Processs && this.Layer == ElementLayer.Process)
				bIsStartNow = true;
			else if (this.quest.State == TGQuest.QuestState.Processs && this.Layer == ElementLayer.EndCondition)
				bIsStartNow = true;
		}
		else if (this.eventActor != null && this.ParentElement != null)
		{
			if (IsInit == false)
				bIsStartNow = true;
		}

		// For Process-layer quest conditions whose target state is already current, a matching
		// event is added to ReservedConditions, so an arrival or load that happened before
		// activation can still satisfy it. This runs whether or not the element registers below.
		if (Layer == ElementLayer.Process && this.quest != null)
		{
			if (type == ConditionType.FieldLoaded)
			{
				if (TGFieldNodeManager.Instance != null && TGField.Instance != null && TGField.Instance.FieldLoadedPropagated && TGMasterLocationInfo.Instance.CurFieldIndex == GetInt("FieldIndex"))
				{
					TGEventManager.Instance.ReservedConditions.Add(TGEventConditionFieldLoaded.Create(TGMasterLocationInfo.Instance.CurFieldIndex));
				}
			}
			else if (type == ConditionType.FieldNodeArrive)
			{
				if (TGFieldNodeManager.Instance != null && TGField.Instance != null && TGMasterLocationInfo.Instance.IsInTown == false && TGMasterLocationInfo.Instance.IsInDungeonField == false && TGField.Instance.FieldNodeArrivePropagated && TGMasterLocationInfo.Instance.CurFieldNodeIndex == GetInt("NodeIndex"))
				{
					TGEventManager.Instance.ReservedConditions.Add(TGEventConditionFieldNodeArrive.Create(TGMasterLocationInfo.Instance.CurFieldNodeIndex));
				}
			}
			else if (type == ConditionType.DungeonFieldLoaded)
			{
				// The current DungeonID is compared with the stored DungeonIndex.
				if (TGDungeonField.Instance != null && TGMasterLocationInfo.Instance.DungeonID == GetInt("DungeonIndex"))
				{
					TGEventManager.Instance.ReservedConditions.Add(TGEventConditionDungeonFieldLoaded.Create(TGMasterLocationInfo.Instance.DungeonID));
				}
			}
			else if (type == ConditionType.DungeonFieldNodeArrive)
			{
				// The match and the reserved event both use CurStage, which is what Check
				// compares for this type.
				if (TGMasterLocationInfo.Instance.IsInDungeonField && TGMasterLocationInfo.Instance.CurStage == GetInt("StageIndex"))
				{
					TGEventManager.Instance.ReservedConditions.Add(TGEventConditionDungeonFieldNodeArrive.Create(TGMasterLocationInfo.Instance.CurStage));
				}
			}
			else if (type == ConditionType.TownArrive)
			{
				// Town arrival is queued only after the town has finished initialising, again
				// matching the town through CurFieldNodeIndex.
				if (TGTown.Instance != null && TGTownNodeManager.Instance != null && TGTown.Instance.InitFinished && TGMasterLocationInfo.Instance.CurFieldNodeIndex == GetInt("TownIndex"))
				{
					TGEventManager.Instance.ReservedConditions.Add(TGEventConditionTownArrive.Create(TGMasterLocationInfo.Instance.CurFieldNodeIndex));
				}
			}
		}

		if (bIsStartNow)
		{
			//시작과 진행은 반드시 물어봐야 하는 조건들이 아니면 이벤트조건이 먼저로 처리해버리는 경우가 존재한다.
			if (this.quest != null && this.quest.Type == TGQuest.QuestType.Biography)
				if (type == ConditionType.CheckFriendShip)
					return;

			// Registration passes the element with the key that SetKey composed.
			TGEventManager.Instance.AddCondition(this, GetKey());
		}
	}
}
