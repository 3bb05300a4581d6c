/*
 * Holds one event actor parsed from XML: its attribute values, its type and lookup key, an ordered
 * list of quest conditions and an optional default element. ParseXmlData fills these and must run
 * before either processing method. ProcessEvent is a coroutine that plays matching conditions
 * through the event manager, while ProcessEventImmediately applies the first match synchronously
 * and registers its child conditions. In both, the default element runs only when no condition
 * played. Values added later are pushed down to the default and every condition, and the attached
 * interface is told of the change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class TGEventActor : TGEventValues
{
	public enum EventActorType
	{
		TownNode,
		Camera,
		UI,
		FieldNode,
		Field,
		Town,
		Stage,
		EventFriend,
		TownBuilding,
		TownBuildingInside,
		FieldEventManager,
		EnvSystem,
		End,
	}

	/// <summary>
	/// Built once in the static constructor from every enum name before End, so an XML Type string
	/// must match a name exactly.
	/// </summary>
	private static Dictionary<string, EventActorType> Types;

	/// <summary>
	/// End stands for an unknown or missing type.
	/// </summary>
	public EventActorType type = EventActorType.End;
	public List<TGEventElementCondition> Conditions = new List<TGEventElementCondition>();
	public TGEventElement Default;

	public Dictionary<string, GameObject>	QuestObjects = new Dictionary<string, GameObject>();

	public TGEventActorInterface	EventActorInterface;

	private long Key;
	/// <summary>
	/// Set by ProcessEvent only; ProcessEventImmediately uses its own local flag.
	/// </summary>
	public bool EventPlayed = false;

	static TGEventActor()
	{
		Types = new Dictionary<string, EventActorType>();
		
		for(int i = 0; i < (int)EventActorType.End; ++i)
		{
			Types.Add(((EventActorType)i).ToString(), (EventActorType)i);
		}
	}

	public long GetKey()
	{
		return Key;
	}

	public IEnumerator ProcessEvent()
	{
		// Nothing runs while the manager reports an event already playing.
		if (TGEventManager.Instance.NowEventPlaying)
		{
			yield break;
		}

		EventPlayed = false;

		foreach (TGEventElementCondition condition in Conditions)
		{
			if (condition.type == TGEventElementCondition.ConditionType.QuestActivated)
			{
				TGQuest quest = TGEventManager.Instance.GetQuest(condition.GetInt("QuestIndex", -1)); 

				if (quest != null)
				{
					bool CanSubEventProcess = false;
					string compare = condition.GetString("Compare", string.Empty);
					if (string.Empty == compare) compare = "Equal"; // 지정안한 경우 Equal 타입으로 묶는다

					// Without ConditionIndex, Compare is ignored: a Start/End pair gives an
					// inclusive progress range (start 2 and end 4 pass progress 2 to 4), and with
					// no pair the condition passes outright.
					if (-1 == condition.GetInt("ConditionIndex", -1))
					{
						// ConditionIndexStart / ConditionIndexEnd를 검사한다
						if (-1 != condition.GetInt("ConditionIndexStart", -1) &&
							-1 != condition.GetInt("ConditionIndexEnd", -1))
						{
							if (quest.CurProgress >= condition.GetInt("ConditionIndexStart", -1) &&
								quest.CurProgress <= condition.GetInt("ConditionIndexEnd", -1)) 
							{
								CanSubEventProcess = true;
							}
						}
						else
						{
							// index 값이 없을경우 해당퀘스트 그냥 통과
							CanSubEventProcess = true;
						}
					}
					else if (compare.Equals("Equal") && quest.CheckIsActiveNow(condition.GetInt("ConditionIndex", -1)))
					{
						CanSubEventProcess = true;
					}
					else if (compare.Equals("Bigger") && quest.CheckIsBiggerThan(condition.GetInt("ConditionIndex", -1)))
					{
						CanSubEventProcess = true;
					}

					// No break follows, so every passing QuestActivated condition plays in turn,
					// each waited on before the next.
					if (CanSubEventProcess == true)
					{
						yield return TGEventManager.Instance.StartCoroutine(condition.ProcessEvent());
						EventPlayed = true;
					}
				}

				// Once any earlier condition has played, failing conditions after it are not
				// cleared.
				if (EventPlayed == false)
				{
					condition.RemoveAllConditions();
				}
			}
			else if(condition.type == TGEventElementCondition.ConditionType.FinishQuest)
			{
				TGQuest quest = TGEventManager.Instance.GetQuest(condition.GetInt("QuestIndex", -1));
				
				if(quest != null)
				{
					// Value false waits for a quest that is not Finished, and true for one that
					// is; the first match plays and ends the loop.
					bool QuestState = condition.GetBool("Value");
				    if(QuestState == false && quest.State != TGQuest.QuestState.Finished)
				    {
						yield return TGEventManager.Instance.StartCoroutine(condition.ProcessEvent());
						EventPlayed = true;
						break;
					}
					if(QuestState == true && quest.State == TGQuest.QuestState.Finished)
					{
						yield return TGEventManager.Instance.StartCoroutine(condition.ProcessEvent());
						EventPlayed = true;
						break;
					}
				}

				if (EventPlayed == false)
				{
					condition.RemoveAllConditions();
				}
			}
		}

		if (EventPlayed == false && Default != null)
		{
			yield return TGEventManager.Instance.StartCoroutine(Default.ProcessEvent());
		}
	}

	public void ProcessEventImmediately()
	{
		// Every condition is cleared before evaluation, so only the match chosen below ends with
		// AddChildConditions applied.
		for (int i = 0; i < Conditions.Count; ++i)
		{
			Conditions[i].RemoveAllConditions();
		}

		// A local flag, separate from the EventPlayed field, which this method leaves unchanged.
		bool EventPlayed = false;

		for (int i = 0; i < Conditions.Count; ++i)
		{
			TGEventElementCondition condition = Conditions[i];

			if (condition.type == TGEventElementCondition.ConditionType.QuestActivated)
			{
				int questKey = condition.GetInt("QuestIndex", -1);

				TGQuest quest = TGEventManager.Instance.GetQuest(questKey);

				if (quest != null)
				{
					string compare = condition.GetString("Compare", string.Empty);
					// With no Compare, only quests in StartQuests are checked, and progress is
					// compared directly: a Start/End range first, then exact equality with
					// ConditionIndex, and otherwise the condition passes.
					if(string.IsNullOrEmpty(compare))
					{
						TGQuest tmpQuest = null;
						if(TGEventManager.Instance.StartQuests.TryGetValue(questKey, out tmpQuest) == true)
						{
							int indexStart = condition.GetInt("ConditionIndexStart", -1);
							int indexEnd = condition.GetInt("ConditionIndexEnd", -1);
							
						    if(indexStart != -1 && indexEnd != -1)
						    {
								if(tmpQuest.CurProgress >= indexStart && tmpQuest.CurProgress <= indexEnd)
								{
						            // ConditionIndexStart / ConditionIndexEnd를 검사한다
									EventPlayed = true;
									condition.ProcessEventImmediately();

					                condition.AddChildConditions();
									// Each match runs its element, registers its children and
									// stops the loop, so the first matching condition in list
									// order wins.
									break;
								}
							}
							else if(condition.GetInt("ConditionIndex", -1) != -1)
							{
								if(tmpQuest.CurProgress == condition.GetInt("ConditionIndex", -1))
				                {
					                EventPlayed = true;
					                condition.ProcessEventImmediately();
					
					                condition.AddChildConditions();
									break;
						        }
							}
							else
							{
								EventPlayed = true;
								condition.ProcessEventImmediately();

					            condition.AddChildConditions();
								break;
							}
						}
					}
					else if (compare.Equals("Equal") && quest.CheckIsActiveNow(condition.GetInt("ConditionIndex", -1)))
					{
				        EventPlayed = true;
				        condition.ProcessEventImmediately();
					
				        condition.AddChildConditions();
						break;
					}
					else if (compare.Equals("Bigger") && quest.CheckIsBiggerThan(condition.GetInt("ConditionIndex", -1)))
					{
				        EventPlayed = true;
				        condition.ProcessEventImmediately();
					
				        condition.AddChildConditions();
						break;
					}

					// Reached on a non-match, including a quest absent from StartQuests.
					if (EventPlayed == false)
					{
						condition.RemoveAllConditions();
					}
				}
			}
			else if(condition.type == TGEventElementCondition.ConditionType.FinishQuest)
			{
				TGQuest quest = TGEventManager.Instance.GetQuest(condition.GetInt("QuestIndex", -1));
				
				if(quest != null)
				{
					bool QuestState = condition.GetBool("Value");
				    if(QuestState == false && quest.State != TGQuest.QuestState.Finished)
				    {
				        EventPlayed = true;
				        condition.ProcessEventImmediately();
					
				        condition.AddChildConditions();
						break;
					}
					if(QuestState == true && quest.State == TGQuest.QuestState.Finished)
					{
				        EventPlayed = true;
				        condition.ProcessEventImmediately();
					
				        condition.AddChildConditions();
						break;
					}
					
					condition.RemoveAllConditions();
				}
			}
		}

		if (EventPlayed == false && Default != null)
		{
			Default.ProcessEventImmediately();
			Default.AddChildConditions();
		}
	}

	public void RemoveConditions()
	{
		foreach (TGEventElementCondition condition in Conditions)
		{
			condition.RemoveAllConditions();
		}
	}

	public void AddQuestObject(string name, GameObject gameObject)
	{
		// Dictionary.Add throws if the name is already registered.
		QuestObjects.Add(name, gameObject);
	}

	public GameObject GetQuestObject(string name)
	{
		if (QuestObjects.ContainsKey(name))
		{
			return QuestObjects[name];
		}
		return null;
	}

	public void RemoveQuestObject(string name)
	{
		if (QuestObjects.ContainsKey(name))
		{
			// The object is destroyed as well as forgotten.
			GameObject.Destroy(QuestObjects[name]);
			QuestObjects.Remove(name);
		}
	}

	public void RemoveAllQuestObject()
	{
		foreach (KeyValuePair<string, GameObject> pair in QuestObjects)
		{
			GameObject.Destroy(pair.Value);
		}

		QuestObjects.Clear();
	}

	public void ParseXmlData(XmlNode CurNode)
	{
		for (int i = 0; i < CurNode.Attributes.Count; ++i)
		{
			XmlAttribute curAttribute = CurNode.Attributes[i];

			// Every XML attribute is stored as a value, so Type and the index fields below are
			// read back from these.
			Values.Add(curAttribute.Name, curAttribute.Value);
		}


		string typeString = GetString("Type", string.Empty);
		if (Types.ContainsKey(typeString))
		{
			type = Types[typeString];
		}
		else
		{
			type = EventActorType.End;
		}

		// The key packs the indices that identify the actor; TownNode with TownIndex 3 and
		// NodeIndex 7 gives (3 << 32) + 7 = 12884901895. Types with no branch keep the default key
		// 0.
		if (type == EventActorType.TownNode)
		{
			Key = TGEventActor.ComposeKey(GetInt("TownIndex", -1), GetInt("NodeIndex", -1));
		}
		else if (type == EventActorType.FieldNode)
		{
			Key = TGEventActor.ComposeKey(GetInt("NodeIndex", -1), 0);
		}
		else if (type == EventActorType.UI)
		{
			// UI and Camera actors key on the hash code of their name string.
			Key = TGEventActor.ComposeKey(GetString("UIName", string.Empty).GetHashCode(), 0);
		}
		else if (type == EventActorType.Camera)
		{
			Key = TGEventActor.ComposeKey(GetString("CameraName", string.Empty).GetHashCode(), 0);
		}
		else if (type == EventActorType.Town)
		{
			Key = TGEventActor.ComposeKey(GetInt("TownIndex", -1), 0);
		}
		else if (type == EventActorType.Field)
		{
			Key = TGEventActor.ComposeKey(GetInt("FieldIndex", -1), 0);
		}
		else if (type == EventActorType.Stage)
		{
			Key = TGEventActor.ComposeKey(GetInt("StageIndex", -1), 0);
		}
		else if (type == EventActorType.EventFriend)
		{
			Key = TGEventActor.ComposeKey(GetInt("CharIndex", -1), 0);
		}
		else if (type == EventActorType.TownBuilding)
		{
			Key = TGEventActor.ComposeKey(GetInt("TownIndex", -1), GetInt("BuildingIndex", -1));
		}
		else if (type == EventActorType.TownBuildingInside)
		{
			Key = TGEventActor.ComposeKey(GetInt("TownIndex", -1), GetInt("BuildingIndex", -1));
		}
		else if (type == EventActorType.FieldEventManager)
		{
			Key = 0;
		}
		else if (type == EventActorType.EnvSystem)
		{
			// Zero equals ComposeKey(0, 0), the key TGEnvSystem uses to find this actor type.
			Key = 0;
		}

		// 이벤트 액터안에서 각종 조건스크립트 및 이벤트를 파싱한다
		foreach (XmlNode childNode in CurNode.ChildNodes)
		{
			if (childNode.Name == "Condition")
			{
				TGEventElementCondition newCondition = new TGEventElementCondition();
				// Each element is linked to this actor and marked as parented by it before it
				// parses its own node.
				newCondition.eventActor = this;
				newCondition.parentType = TGEventElement.ParentType.EventActor;
				newCondition.ParseXml(childNode);
				Conditions.Add(newCondition);
			}
			else if (childNode.Name == "Default")
			{
				// A later Default node replaces an earlier one.
				Default = new TGEventElement();
				Default.eventActor = this;
				Default.parentType = TGEventElement.ParentType.EventActor;
				Default.ParseXml(childNode);
			}
		}
	}

	public override void AddValue(string key, string value)
	{
		// Pushes the value into the default and every condition, then tells the interface which
		// key changed.
		base.AddValue(key, value);

		if (Default != null) Default.AddValue(key, value);

		foreach (TGEventElementCondition eachCondition in Conditions)
		{
			eachCondition.AddValue(key, value);
		}

		if (EventActorInterface != null)
			EventActorInterface.OnValueChanged(key);
	}

	public static long ComposeKey(int param1, int param2 = 0)
	{
		// param1 fills the upper 32 bits and param2 is added to the lower; ComposeKey(1, 2) is
		// 4294967298.
		return ((long)param1 << 32) + param2;
	}
}
