/*
 * A marker that shows one or more event elements, either for a handler or on its own. It picks a
 * main, sub or paired sprite from what it holds and destroys itself when it holds nothing.
 * Elements arrive and leave through AddIndicatorElement and RemoveIndicatorElement, and each of
 * these reruns Reset. A click is routed by the type of the linked handler, and a marker with no
 * handler moves the town character toward a gate or a dungeon entrance. On destruction it leaves
 * the manager's active list and notifies listeners.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 인디케이터 오브젝트.
/// </summary>
public class TGIndicatorObject : MonoBehaviour 
{
	[System.NonSerialized] 
	[HideInInspector] 
	public TGIndicatorHandler RelIndicatorHandler = null;

	private GameObject MainQuest;
	private GameObject SubQuest;
	private GameObject PairQuest;
	private UISprite SprLine;
	[System.NonSerialized] 
	[HideInInspector] 
	public List<TGEventElement> RelEventElements = new List<TGEventElement>();

	void Awake()
	{
		// The children are looked up by name here, and the other methods assume they exist. The
		// line starts hidden.
		MainQuest = TGUtil.GetChild(transform, "sprMain");
		SubQuest = TGUtil.GetChild(transform, "sprSub");
		PairQuest = TGUtil.GetChild(transform, "sprPair");
		SprLine = TGUtil.GetChild(transform, "sprLine").GetComponent<UISprite>();
		ToggleLine(false);
	}

	void OnDestroy()
	{
		if (TGEventManager.Instance == null)
			return;
		
		// Removes only the first matching entry, then tells listeners that the set of markers
		// changed.
		for(int i = 0; i < TGEventManager.Instance.ActiveIndicatorObjects.Count; i++)
		{
			if(TGEventManager.Instance.ActiveIndicatorObjects[i] == this)
			{
				TGEventManager.Instance.ActiveIndicatorObjects.RemoveAt(i);
				break;
			}
		}

		if (TGEventManager.OnIndicatorObjectUpdated != null)
			TGEventManager.OnIndicatorObjectUpdated();
	}

	public void ToggleLine(bool enable)
	{
		SprLine.enabled = enable;
	}

	public void SetLineLength(int length)
	{
		// The first 50 units are not drawn, so a length of 120 gives height 70 and a length of 30
		// clamps to 0.
		length -= 50;
		if (length < 0) length = 0;
		SprLine.height = length;
	}

	public TGQuest GetRelQuest()
	{
		if(RelEventElements.Count == 0)
			return null;
		return RelEventElements[0].quest;
	}

	public bool HasSenarioQuest()
	{
		for(int i = 0; i < RelEventElements.Count; i++)
		{
			if(RelEventElements[i].quest != null)
			{
				if( RelEventElements[i].quest.Type == TGQuest.QuestType.Senario)
					return true;
			}
		}
		return false;
	}

	public TGEventElement GetCurElement()
	{
		if(RelEventElements.Count == 0) return null;
		// Prefers the first element whose quest is a Senario quest and otherwise returns the first
		// element. For [sub, senario] it returns the second.
		for(int i = 0; i < RelEventElements.Count; i++)
		{
			if( RelEventElements[i].quest != null )
			{
				if( RelEventElements[i].quest.Type == TGQuest.QuestType.Senario)
					return RelEventElements[i];
			}
		}
		return RelEventElements[0];
	}

	public void AddIndicatorElement(TGEventElement element)
	{
		RelEventElements.Add(element);
		
		Reset();
	}

	public void RemoveIndicatorElement(TGEventElement element)
	{
		RelEventElements.Remove(element);

		Reset();
	}

	void Reset()
	{
		// Two or more elements show the pair sprite at panel depth -1900. One Senario element
		// shows the main sprite at -1900, and one other element shows the sub sprite at -2000.
		// With no elements, the marker destroys itself.
		if (RelEventElements.Count > 1)
		{
			if (GetComponentInChildren<UIPanel>())
				GetComponentInChildren<UIPanel>().depth = -1900;
			MainQuest.SetActive(false);
			SubQuest.SetActive(false);
			PairQuest.SetActive(true);
		}
		else if (RelEventElements.Count > 0)
		{
			if (RelEventElements[0].quest.Type == TGQuest.QuestType.Senario)
			{
				if (GetComponentInChildren<UIPanel>())
					GetComponentInChildren<UIPanel>().depth = -1900;
				MainQuest.SetActive(true);
				SubQuest.SetActive(false);
				PairQuest.SetActive(false);
			}
			else
			{
				if (GetComponentInChildren<UIPanel>())
					GetComponentInChildren<UIPanel>().depth = -2000;
				MainQuest.SetActive(false);
				SubQuest.SetActive(true);
				PairQuest.SetActive(false);
			}
		}
		else
		{
			Destroy(gameObject);
		}
	}

	public void QuestClicked()
	{
		OnClicked();
	}

	public void OnClicked()
	{
		if(RelIndicatorHandler as TGFieldNode)
		{
			(RelIndicatorHandler as TGFieldNode).OnSlotTap();
		}
		else if(RelIndicatorHandler as TGTownBuilding)
		{
			(RelIndicatorHandler as TGTownBuilding).OnSlotTap();
		}
		else if(RelIndicatorHandler as TGTownNode)
		{
			// If the character is already in the node's building, the node is tapped directly.
			// Otherwise the character is routed through the building, or through the inside space
			// linked to it.
			if ( TGTown.Instance.MainCharacter.BuildingIndex == ( RelIndicatorHandler as TGTownNode ).BuildingIndex )
			{
				(RelIndicatorHandler as TGTownNode).OnSlotTap();
			}
			else
			{
				TGTownBuilding RelTownBuilding = null;
				TGTownBuildingInside RelTownBuildingInside;
				if( TGTown.Instance.TownBuildings.TryGetValue( ( RelIndicatorHandler as TGTownNode ).BuildingIndex , out RelTownBuilding ) )
				{
					// BuildingIndex 0 means outside any building, so the building itself is
					// tapped. From inside another building, the character returns to town instead.
					if( TGTown.Instance.MainCharacter.BuildingIndex == 0 )
						RelTownBuilding.OnSlotTap();
					else if ( TGTown.Instance )
						TGTown.Instance.OnBackTown(TGEnums.TownGateDir.END);
				}
				else if ( TGTown.Instance.LinkedTownBuildings.TryGetValue( ( RelIndicatorHandler as TGTownNode ).BuildingIndex , out RelTownBuildingInside ) )
				{
					if( TGTown.Instance.MainCharacter.BuildingIndex == 0 )
						RelTownBuildingInside.RelTownBuilding.OnSlotTap();
					else 
					{
						// From inside a building, this searches that building's LinkedTable for
						// the target; the table index doubles as the gate direction.
						TGTown.Instance.TownBuildings.TryGetValue( TGTown.Instance.MainCharacter.BuildingIndex , out RelTownBuilding );
						if( RelTownBuilding )
						{
							bool FindGate = false;
							for( int i = 0 ; i < RelTownBuilding.LinkedTable.Length ; ++i )
							{
								if( RelTownBuilding.LinkedTable[i] != null && RelTownBuilding.LinkedTable[i].Index == (RelIndicatorHandler as TGTownNode).BuildingIndex )
								{
									FindGate = true;
									int[] Gate = RelTownBuilding.RelTownBuildingInside.GetGateGrid((TGEnums.TownGateDir)i);
									// Places the character on that gate's grid cell.
									TGTown.Instance.MainCharacter.Location = TGNavGridHelper.ComposePos( Gate[0] , Gate[1]); 
									break;
								}
							}

							// If no gate links to the target, the character falls back to
							// returning to town.
							if( FindGate == false && TGTown.Instance )
								TGTown.Instance.OnBackTown(TGEnums.TownGateDir.END);
						}
						else if( TGTown.Instance )
							TGTown.Instance.OnBackTown(TGEnums.TownGateDir.END);
					}
				}
				else if( ( RelIndicatorHandler as TGTownNode ).BuildingIndex == 0 && TGTown.Instance )
					TGTown.Instance.OnBackTown(TGEnums.TownGateDir.END);

			}
		}
		else if(RelIndicatorHandler as TGDungeonFieldNode)
		{
			(RelIndicatorHandler as TGDungeonFieldNode).OnSlotTap();
		}
		else if(RelIndicatorHandler as TGMDungeonFieldNode)
		{
			(RelIndicatorHandler as TGMDungeonFieldNode).OnSlotTap();
		}
		else if (TGTown.Instance)
		{
			// 타운 지형 맵 -> 던전필드맵 이동
			// 지형맵에서 던지 필드맵으로 바로 이동하고 싶을 때
			// TownGate1~2에 바로가기를 누르면 그 해당 던전입구에 바로 캐릭터를 옮겨준 뒤에 이동

			bool bAssistTeleport = false;
			TGEnums.TownGateDir eRelTownGate = GetRelGateDir();

			// Only when the character is outside, no gate is configured and there is at least one
			// element, this looks on the current map for a dungeon entrance matching the element's
			// FieldNodeIndex and moves the character onto it.
			if (TGTown.Instance.MainCharacter.BuildingIndex == 0 && 
				eRelTownGate == TGEnums.TownGateDir.END && RelEventElements.Count > 0)
			{
				int DungeonIndex = GetCurElement().GetInt("FieldNodeIndex");
				for (int i = 0; i < TGTownNodeManager.Instance.mDungeonGateAreas.Count; i++)
				{
					// 현재 타운 지형맵에 이 던전에 대한 진입로가 있을 경우라면
					if (TGTownNodeManager.Instance.mDungeonGateAreas[i].RelDungeonIndex == DungeonIndex)
					{
						bAssistTeleport = true;

						// 캐릭터 이동시킨 후 OnBackTown 진행시켜서 던전 진입시키기
						int[] DungeonGate = TGTownNodeManager.Instance.mDungeonGateAreas[i].RelGridPos;
						TGTown.Instance.MainCharacter.Location = TGNavGridHelper.ComposePos(DungeonGate[0], DungeonGate[1]);
						break;
					}
				}
			}
			
			// After a teleport, OnBackTown is not called here. Otherwise the character leaves
			// through the gate from GetRelGateDir, or through END when none matched.
			if ( !bAssistTeleport )
			{
				TGTown.Instance.OnBackTown(eRelTownGate);
			}
		}
	}

	public TGEnums.TownGateDir GetRelGateDir()
	{
		// Gates are resolved only for markers that have no handler, and only while a town exists.
		if ( TGTown.Instance == null || RelIndicatorHandler != null )
			return TGEnums.TownGateDir.END;
		
		for ( int i = 0 ; i < RelEventElements.Count ; i++ )
		{
			TGEventElementIndicator RelEventElementIndicator = RelEventElements[i] as TGEventElementIndicator;
			if ( RelEventElementIndicator == null ) continue;
			// Checks the pairs TownGate1/GateDir1 through TownGate5/GateDir5. The first pair whose
			// TownGate value equals the current field node index wins, and its GateDir text is
			// parsed as an enum name, which throws if it names no member.
			for( int GateCount = 0 ; GateCount < 5 ; GateCount++ )
			{
				if ( RelEventElementIndicator.HasValue("TownGate" + (GateCount+1).ToString() ))
				{
					if ( RelEventElementIndicator.HasValue("GateDir" + (GateCount+1).ToString()) )
					{
						if ( TGMasterLocationInfo.Instance.CurFieldNodeIndex == 
						    RelEventElementIndicator.GetInt("TownGate" + (GateCount+1).ToString()))
							return (TGEnums.TownGateDir)System.Enum.Parse( typeof(TGEnums.TownGateDir) , RelEventElementIndicator.GetString("GateDir" + (GateCount+1).ToString()) );	
					}
				}
			}
		}

		return TGEnums.TownGateDir.END;
	}
}
