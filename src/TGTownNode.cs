/*
 * Each town node snaps itself onto the nav grid and the geometry beneath it. It registers in the
 * node manager's mTownNodes under a key built from BuildingIndex and its composed cell, hooks up
 * an event actor when the event manager has one, and spawns its NPC in a coroutine. A tap goes
 * through OnSlotTap to the town and then to CheckNodeAction, which runs node events once the main
 * character stands on the node's cell. Roaming moves the NPC around its home cell and moves the
 * dictionary key along with it, so mTownNodes also serves as an occupancy map that other roaming
 * NPCs avoid. LateUpdate keeps the event mark on screen, and OnDestroy undoes every registration.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 타운 노드 정보
/// </summary>
public class TGTownNode : TGIndicatorHandler
{
	public enum NodeType
	{
		NPCNode = 0,
		EventNode = 1,
		PLACEABLE = 2,
	}

	public NodeType nodeType;
	/// <summary>
	/// Number of cells added to the home cell on each axis when roaming; zero or less turns roaming
	/// off. With 2, offsets run 0 to 2, so the NPC wanders a 3x3 block on the positive side of its
	/// home cell.
	/// </summary>
	public int RoamingRange;
	private Collider RelCollider;
	[System.NonSerialized] [HideInInspector] public TGTownCharacter NPCCharacter;
	[System.NonSerialized] [HideInInspector] public TGTownNodeEventActor TownNodeEventActor;
	[System.NonSerialized] [HideInInspector] public TGNpcsTable.NPC NPCTable;
	[System.NonSerialized] [HideInInspector] public int BuildingIndex;
	/// <summary>
	/// Current cell of the node, changed while roaming; the dictionary key is always rebuilt from
	/// it, so it must match the key that was last added.
	/// </summary>
	public int[] GridPos = new int[2];
	/// <summary>
	/// Used to look up the NPC table, TGTown.NPCCharacters and event keys; -1 means no NPC is
	/// spawned.
	/// </summary>
	public int NodeIndex = -1;
	public Vector3 NPCOffset = Vector3.zero;
	public float MoveSpeed = 4.0f;
	/// <summary>
	/// Home cell captured in Start; roaming offsets are measured from it, and the NPC returns here
	/// when it has drifted off.
	/// </summary>
	private int[] OriGridPos = new int[2];
	/// <summary>
	/// Captured in Start and handed to the tap animation as the values to restore.
	/// </summary>
	private Vector3 oriScale = Vector3.one;
	private Vector3 oriPos = Vector3.one;

	void Start()
	{
		// Both values are taken before the height snap below changes the position.
		oriScale = transform.localScale;
		oriPos = transform.localPosition;
		if (TGTown.Instance)
		{
			TGNavGridHelper NavGridHelper = TGTown.Instance.GetRelNavGridHelper(BuildingIndex);
			//2개의 위치치를 Grid Pos로 바꿔준다.
			int[] Ret = NavGridHelper.GetGridPosFromWorld(transform.position);

			GridPos[0] = Ret[0];
			GridPos[1] = Ret[1];

			//y축 위치는 무조건 Collider에 딱 붙게셋팅함.
			Vector3 Origin = transform.position;	//origin;
			// The ray starts 2 units above the node and reaches 60 units down. When it hits
			// nothing, Origin keeps the raised height and the node is moved up by 2.
			Origin.y += 2.0f;
			if (Physics.Raycast(Origin, Vector3.down, out TGGlobal.HitInfo, 60.0f, TGGlobal.GeometryColliderLayerMask))
			{
				Origin = TGGlobal.HitInfo.point;
			}
			transform.position = Origin;

			// The home cell comes from the grid position worked out before the snap.
			OriGridPos[0] = GridPos[0];
			OriGridPos[1] = GridPos[1];

		}

        //EventActor붙이기.
        TGEventActor NewEventActor = TGEventManager.Instance.GetEventActor(TGEventActor.EventActorType.TownNode, TGEventActor.ComposeKey(TGMasterLocationInfo.Instance.CurFieldNodeIndex, NodeIndex));
        // The actor is keyed by the current field node and NodeIndex. Both links are set before
        // ProcessEventImmediately so the event can reach this node right away.
        if (NewEventActor != null)
        {
            TownNodeEventActor = new TGTownNodeEventActor();
            TownNodeEventActor.TownNode = this;
            NewEventActor.EventActorInterface = TownNodeEventActor;
            TownNodeEventActor.EventActor = NewEventActor;
            NewEventActor.ProcessEventImmediately();
        }

		//타운이니깐 BuildingIndex 때문에 수정해줌.
		long TownNodeKey = TGMasterLocationInfo.ComposeTownNodeIndex(BuildingIndex, TGNavGridHelper.ComposePos(GridPos[0], GridPos[1]));
		// On a key clash the node registered first keeps the entry.
		if (!TGTownNodeManager.Instance.mTownNodes.ContainsKey(TownNodeKey))
		{
			TGTownNodeManager.Instance.mTownNodes.Add(TownNodeKey, this);
		}

		RelCollider = GetComponent<Collider>();
		// Only nodes with a collider receive taps.
		if (RelCollider)
		{
			AttachTouchMessage();
		}

		//캐릭터 만든다.
		StartCoroutine(CreateNPC());
	}

	/// <summary>
	/// The event actor is detached first, so the event system no longer calls into a node that is
	/// being destroyed. After that, the NPC and its overlay effect go, then the occupancy key, then
	/// the building-change subscription.
	/// </summary>
	public override void OnDestroy()
	{
		base.OnDestroy();
		if(TownNodeEventActor != null)
		{
			TownNodeEventActor.EventActor.EventActorInterface = null;
            TownNodeEventActor.EventActor.RemoveConditions();
            TownNodeEventActor = null;
		}

		if(NPCCharacter)
		{
			if (TGOverlayEffectManager.Instance)
			{
				TGOverlayEffectManager.Instance.RemoveOverlayEffect(NPCCharacter.gameObject);
			}

			if(TGTown.Instance != null && TGTown.Instance.NPCCharacters.ContainsKey(NodeIndex))
			{
				TGTown.Instance.NPCCharacters.Remove(NodeIndex);
			}
			Destroy(NPCCharacter.gameObject);
			NPCCharacter = null;
		}

		// GridPos follows roaming, so this rebuilds the key the node last added.
		long Key = TGMasterLocationInfo.ComposeTownNodeIndex(BuildingIndex, TGNavGridHelper.ComposePos(GridPos[0], GridPos[1]));
		if(TGTownNodeManager.Instance != null && TGTownNodeManager.Instance.mTownNodes.ContainsKey(Key))
		{
			TGTownNodeManager.Instance.mTownNodes.Remove(Key);
		}

		if (TGTown.Instance) TGTown.Instance.OnBuildingChanged -= OnBuildingChanged;
	}

	#region Indicator Relative
	public override void CreateIndicator(TGEventElementIndicator Indicator)
	{
		// Indicators flagged ShowInTown false are dropped; a missing flag counts as true.
		if(!Indicator.GetBool("ShowInTown", true))
		{
			return;
		}

		base.CreateIndicator(Indicator);
	}
	#endregion

	#region NPC Relative

	public IEnumerator CreateNPC()
	{
		// The NPC is only built for the building the player is in now; the check is skipped when
		// there is no location info.
		if(TGMasterLocationInfo.Instance != null && BuildingIndex != TGMasterLocationInfo.Instance.CurTownBuildingIndex)
			yield break;

		if (nodeType == NodeType.NPCNode && NodeIndex != -1)
		{
			NPCTable = TGNpcsTable.Instance.GetNPC(NodeIndex);
			if (NPCTable == null) yield break;

			if (NPCCharacter == null)
			{
				TGCharprefabsTable.CharPrefab CharacterPrefab = TGCharprefabsTable.Instance.GetCharPrefab(NPCTable.CharPrefab);
				if (CharacterPrefab == null) yield break;

				// Character data must finish loading before the town can instantiate the NPC.
				yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadCharacterData(CharacterPrefab, false, false));

				NPCCharacter = TGTown.Instance.CreateNPC(this, NPCOffset);
				if (NPCCharacter == null)
					yield break;

				NPCCharacter.transform.localScale = new Vector3(NPCCharacter.transform.localScale.x * CharacterPrefab.Pivots.Scale.x,
					NPCCharacter.transform.localScale.y * CharacterPrefab.Pivots.Scale.y, NPCCharacter.transform.localScale.z * CharacterPrefab.Pivots.Scale.x);

				StartNPCRoaming();

				// Removing before adding keeps exactly one subscription, even if this runs more
				// than once.
				TGTown.Instance.OnBuildingChanged -= OnBuildingChanged;
				TGTown.Instance.OnBuildingChanged += OnBuildingChanged;
			}

			// The player may have changed building while the data was loading, so visibility is
			// checked again here.
			if (TGMasterLocationInfo.Instance.CurTownBuildingIndex != BuildingIndex)
			{
				NPCCharacter.SetInvisible(true);
			}
		}
	}

	/// <summary>
	/// The NPC is shown only while the building on display is this node's building.
	/// </summary>
	void OnBuildingChanged(int ShowBuildingIndex)
	{
		if (NPCCharacter)
		{
			if (BuildingIndex == ShowBuildingIndex)
			{
				NPCCharacter.SetInvisible(false);
			}
			else
			{
				NPCCharacter.SetInvisible(true);
			}
		}
	}
	#endregion

	/// <summary>
	/// The mark is moved only on frames where the camera transform's hasChanged flag is set. If the
	/// player is inside another building, it points at the gate linked to this node's building. If
	/// the player is outside (building 0), it sits above this node's building. Otherwise it sits
	/// above the NPC's head, the collider or the node itself.
	/// </summary>
	void LateUpdate()
	{
		if (Camera.main.transform.hasChanged)
		{
			if (EventMark == null)
				return;

			if (TGMasterLocationInfo.Instance.CurTownBuildingIndex != BuildingIndex)
			{
				if (TGMasterLocationInfo.Instance.CurTownBuildingIndex != 0)
				{
					TGTownBuilding TownBuilding = null;
					TGTownBuildingInside LinkedTownBuilding = null;
					// If the player's current building is in neither dictionary, the mark is
					// hidden.
					if(!TGTown.Instance.TownBuildings.TryGetValue(TGMasterLocationInfo.Instance.CurTownBuildingIndex, out TownBuilding) &&
						!TGTown.Instance.LinkedTownBuildings.TryGetValue(TGMasterLocationInfo.Instance.CurTownBuildingIndex, out LinkedTownBuilding))
					{
						if(EventMark.activeSelf) EventMark.SetActive(false);
						return;
					}

					if (TownBuilding)
					{
						bool IsLinkedBuilding = false;
						// The slot index of LinkedTable is cast to a gate direction, so the mark
						// points at the gate that leads toward this node's building.
						for (int i = 0; i < TownBuilding.LinkedTable.Length; i++)
						{
							if (TownBuilding.LinkedTable[i] != null && TownBuilding.LinkedTable[i].Index == BuildingIndex)
							{
								IsLinkedBuilding = true;
								TGGlobal.TmpVector = TGUtil.GetPosInScreen(TownBuilding.RelTownBuildingInside.GetGateNodePos((TGEnums.TownGateDir)i) + new Vector3(0, 5.0f, 0));
								break;
							}
						}

						//임시로 처리. 화살표 방향 용으로 중앙 위치를 잡는다. 그래도 방향 안 맞으면 입구.
						if(!IsLinkedBuilding)
						{
							TGGlobal.TmpVector = TGUtil.GetPosInScreen(TownBuilding.RelTownBuildingInside.GetGateNodePos(TGEnums.TownGateDir.END) + new Vector3(0, 5.0f, 0));
						}
					}
					else if (LinkedTownBuilding)
					{
						TGGlobal.TmpVector = TGUtil.GetPosInScreen(LinkedTownBuilding.GetGateNodePos(TGEnums.TownGateDir.END) + new Vector3(0, 5.0f, 0));
					}
				}
				else
				{
					TGTownBuilding TownBuilding = null;
					TGTownBuildingInside LinkedTownBuilding = null;
					if (!TGTown.Instance.TownBuildings.TryGetValue(BuildingIndex, out TownBuilding))
					{
						if(!TGTown.Instance.LinkedTownBuildings.TryGetValue(BuildingIndex, out LinkedTownBuilding))
						{
							if (EventMark.activeSelf) EventMark.SetActive(false);
							return;
						}
						else
						{
							// A linked inside-building resolves to its outer building. The else
							// branch below covers the case where that link is null.
							TownBuilding = LinkedTownBuilding.RelTownBuilding;
						}
					}
					//타운 밖에 있으면, townbuilding 위치를 잡는다.
					if (TownBuilding)
						TGGlobal.TmpVector = TGUtil.GetPosInScreen(TownBuilding.transform.position + new Vector3(0, 10.0f, 0));
					else
						TGGlobal.TmpVector = TGUtil.GetPosInScreen(LinkedTownBuilding.transform.position + new Vector3(0, 10.0f, 0));
				}
			}
			else if (NPCCharacter)
			{
				Vector3 Offset = new Vector3(NPCCharacter.CharacterPrefab.Pivots.UIOffset.x, NPCCharacter.CharacterPrefab.Pivots.UIOffset.y, 0);
				TGGlobal.TmpVector = TGUtil.GetPosInScreen(NPCCharacter.transform.position + NPCCharacter.GetBonePosition("Head") + Offset) + TGGlobal.EventMarkOffset;
			}
			else if (RelCollider != null)
			{
				TGGlobal.TmpVector = TGUtil.GetPosInScreen(RelCollider.bounds.center) + new Vector3(0.0f, 50.0f, 0.0f);
			}
			else
			{
				TGGlobal.TmpVector = TGUtil.GetPosInScreen(transform.position) + new Vector3(0.0f, 150.0f, 0.0f);
			}

			if (!EventMark.activeSelf) EventMark.SetActive(true);

			// The ellipse test treats the screen vector as centred on the origin. With
			// Screen.height 720 and Scale 1, the semi-axes are 576 and 288. The point (1000, 0)
			// gives 1000²/576² ≈ 3 > 1, so it lies outside; SqrLen = 288·1000 = 288000 and Contant
			// = 576·288/288000 = 0.576, which pulls x in to 576, the edge of the ellipse.
			float Scale = TGGlobal.ScreenPerDefaultScreen;
			float Width = Screen.height / Scale * 0.8f;
			float Height = Screen.height / Scale * 0.4f;
			float Height2 = Height * Height;
			float Width2 = Width * Width;
			float SqrLen = Mathf.Sqrt((Width2 * TGGlobal.TmpVector.y * TGGlobal.TmpVector.y) + (Height2 * TGGlobal.TmpVector.x * TGGlobal.TmpVector.x));
			float Contant = (Width * Height) / SqrLen;

			if (TGGlobal.TmpVector.x * TGGlobal.TmpVector.x / Width2 + TGGlobal.TmpVector.y * TGGlobal.TmpVector.y / Height2 > 1.0f)
			{
				TGGlobal.TmpVector.x = Contant * TGGlobal.TmpVector.x;
				TGGlobal.TmpVector.y = Contant * TGGlobal.TmpVector.y;

				TGGlobal.TmpDir = TGGlobal.TmpVector.normalized;
				float Angle = Mathf.Atan2(TGGlobal.TmpDir.y, TGGlobal.TmpDir.x) * Mathf.Rad2Deg;
				Transform ArrowTransform = TGUtil.GetChild(EventMark.transform, "sprArrow").transform;
				ArrowTransform.localRotation = Quaternion.Euler(0.0f, 0.0f, Angle + 90.0f);
			}
			else
			{
				Transform ArrowTransform = TGUtil.GetChild(EventMark.transform, "sprArrow").transform;
				ArrowTransform.localRotation = Quaternion.identity;
			}


			EventMark.transform.localPosition = TGGlobal.TmpVector;
		}
	}

	/// <summary>
	/// An active arrive condition for this field node and NodeIndex takes priority over the actor's
	/// own event. The NPC stops roaming and turns toward the main character first.
	/// </summary>
	IEnumerator HandleNodeAction()
	{
		if (NPCCharacter)
		{
			StopNPCRoaming();
			NPCCharacter.Forward = TGTown.Instance.MainCharacter.transform.position - NPCCharacter.transform.position;
		}

		//특정 노드에 도착했을 때 발생하는 이벤트.
		if (TGEventManager.Instance.CheckHaveActiveCondition(TGEventConditionTownNodeArrive.Create(TGMasterLocationInfo.Instance.CurFieldNodeIndex, NodeIndex)))
		{
			HideIndicator();
			//해당 Node에 도착해서 이벤트 종료 Noti를 보낸다.
			yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(TGEventConditionTownNodeArrive.Create(TGMasterLocationInfo.Instance.CurFieldNodeIndex, NodeIndex)));
		}
        else if(TownNodeEventActor != null)
        {
            yield return TGEventManager.Instance.StartCoroutine(TownNodeEventActor.ProcessEvent());
        }
	}

	/// <summary>
	/// The coroutines are started by name so they can also be stopped by name. A restart first
	/// cancels any pending reset and any roam that is already running.
	/// </summary>
	public void StartNPCRoaming()
	{
		if (RoamingRange > 0 && NPCCharacter)
		{
			StopCoroutine("ResetNPCPos");
			StopCoroutine("RoamingNPCRoutine");
			StartCoroutine("RoamingNPCRoutine");
		}
	}

	public void StopNPCRoaming()
	{
		if (NPCCharacter)
		{
			StopCoroutine("RoamingNPCRoutine");
			StartCoroutine("ResetNPCPos");
		}
	}

	IEnumerator ResetNPCPos()
	{
		if (RoamingRange > 0)
		{
			// Sending the NPC to GridPos leaves it on the cell its dictionary key already holds.
			NPCCharacter.Location = TGNavGridHelper.ComposePos(GridPos[0], GridPos[1]);
		}

		yield break;
	}

	/// <summary>
	/// It waits two frames and a second before the first move. Each pass either sends the NPC home,
	/// if it has drifted, or picks a random offset. Integer Random.Range excludes its upper bound,
	/// which is why 1 is added to RoamingRange.
	/// </summary>
	IEnumerator RoamingNPCRoutine()
	{
		yield return TGUtil.WaitForEndOfFrame;
		yield return TGUtil.WaitForEndOfFrame;
		yield return TGUtil.GetWaitForSeconds(1.0f);

		while (true)
		{
			if (NPCCharacter == null) yield break;

			//자기 원위치가 아니면 원위치로 돌아가고 멈춘다.
			int DestPos = -1;
			if (OriGridPos[0] != GridPos[0] || OriGridPos[1] != GridPos[1])
			{
				DestPos = TGNavGridHelper.ComposePos(OriGridPos[0], OriGridPos[1]);
			}
			else
			{
				int RandomX = UnityEngine.Random.Range(0, RoamingRange + 1);
				int RandomY = UnityEngine.Random.Range(0, RoamingRange + 1);
				DestPos = TGNavGridHelper.ComposePos(OriGridPos[0] + RandomX, OriGridPos[1] + RandomY);
			}

			if(NPCCharacter == null) yield break;
			if (!NPCCharacter.gameObject.activeSelf)
			{
				yield return TGUtil.WaitForEndOfFrame;
				continue;
			}
			//체크해서 노드가 있으면 다시 Pass.
			long NodeKeyCheck = TGMasterLocationInfo.ComposeTownNodeIndex(BuildingIndex, DestPos);
			// Occupied targets are skipped. This includes the node's own home cell, so an offset
			// of (0,0) is simply retried on the next frame.
			if(TGTownNodeManager.Instance.mTownNodes.ContainsKey(NodeKeyCheck))
			{
				yield return TGUtil.WaitForEndOfFrame;
				continue;
			}

			//명령을 설정하고.
			NPCCharacter.Location = DestPos;
			yield return TGUtil.WaitForEndOfFrame;

			if (NPCCharacter == null) yield break;
			//기존 노드 키 지우고, 새로운 노드 키 추가한다.
			float WaitTime = UnityEngine.Random.Range(RoamingRange, RoamingRange + 2) + 4.0f;
			//이동이 끝났을 때까지 기다린다.
			while (true)
			{
				// The cell is read from the node manager's grid, whatever BuildingIndex is.
				int[] tmpGridPos = TGTownNodeManager.Instance.GetGridPosFromWorld(NPCCharacter.transform.position);
				int curGridPos = TGNavGridHelper.ComposePos(GridPos[0], GridPos[1]);
				int DestGridPos = TGNavGridHelper.ComposePos(tmpGridPos[0], tmpGridPos[1]);
				if (curGridPos != DestGridPos)
				{
					//이전에 있는 자리보다 큰 곳에 있다는 의미니깐, 삭제 후 삽입.
					long NewNodeKey = TGMasterLocationInfo.ComposeTownNodeIndex(BuildingIndex, DestGridPos);
					long curKey = TGMasterLocationInfo.ComposeTownNodeIndex(BuildingIndex, curGridPos);
					if (TGTownNodeManager.Instance.mTownNodes.ContainsKey(NewNodeKey))
					{
						// When the next cell is taken the NPC is sent back to its current cell;
						// the loop repeats after waiting a frame.
						NPCCharacter.Location = curGridPos;
						yield return TGUtil.WaitForEndOfFrame;
						if (NPCCharacter == null) yield break;
						continue;
					}
					else
					{
						// The old key is swapped for the new one, so this node holds exactly one
						// entry, and it matches GridPos. When the new cell is taken, the continue
						// above also skips the GridPos update.
						if (TGTownNodeManager.Instance.mTownNodes.ContainsKey(curKey))
						{
							TGTownNodeManager.Instance.mTownNodes.Remove(curKey);
						}

						TGTownNodeManager.Instance.mTownNodes.Add(NewNodeKey, this);
					}
				}

				GridPos[0] = tmpGridPos[0];
				GridPos[1] = tmpGridPos[1];


				//위치와 상관없이, Idle 상태면 멈춘다.
				transform.position = NPCCharacter.transform.position;
				// The node's transform follows the NPC, so taps and the mark move with it.
				// Reaching idle is what ends the wait for the move.
				if (NPCCharacter.IsPlayingAnimation("idle"))
				{
					break;
				}
				yield return TGUtil.WaitForEndOfFrame;

				if (NPCCharacter == null) yield break;
			}
			yield return TGUtil.GetWaitForSeconds(WaitTime);
		}
	}

	/// <summary>
	/// Components are added only when absent, so repeated calls add nothing twice. A tap calls
	/// OnSlotTap by name on this object.
	/// </summary>
	public void AttachTouchMessage()
	{
		if (gameObject.GetComponent<TGDragCameraObject>() == null)
		{
			gameObject.AddComponent<TGDragCameraObject>();
		}

		if (gameObject.GetComponent<TGTouchMessage>() == null)
		{
			TGTouchMessage TC = gameObject.AddComponent<TGTouchMessage>();
			TC.TabNodeRadius = TGTownConst.Instance.TabNodeRadius;
			TC.target = gameObject;
			TC.trigger = TGTouchMessage.Trigger.OnTap;
			TC.functionName = "OnSlotTap";
		}
	}

	/// <summary>
	/// The town is told the tapped cell first. A greeting voice plays only for NPCs that are not
	/// the NPC of a started quest and have no active indicator pointing at this NodeIndex.
	/// </summary>
	public void OnSlotTap()
	{
		//NodeManager에서 하는 것보다 Setting 한다.
		TGTown.Instance.OnNodeTapped(TGNavGridHelper.ComposePos(GridPos[0], GridPos[1]));

		if (NPCCharacter)
		{
			//퀘스트 가능하거나 진행 중인 얘들도 NPC 인사 처리를 하지 말아야 한다
			bool IsQuestNPC = false;
			foreach(TGQuest EachQuest in TGEventManager.Instance.StartQuests.Values)
			{
				if(EachQuest.NPCIndex == NPCCharacter.NPCTable.Index)
				{
					IsQuestNPC = true;
					break;
				}
			}

			if(!IsQuestNPC)
			{
				foreach(TGEventElementIndicator EachIndicator in TGEventManager.Instance.ActiveIndicators.Values)
				{
					if(EachIndicator.GetInt("NodeIndex", -1) == NodeIndex)
					{
						IsQuestNPC = true;
						break;
					}
				}
			}

			if (!IsQuestNPC)
			{
				int NewVoiceID = TGSoundManager.Instance.GetRandomVoiceID(42, 44);
				int VoicePass = NPCCharacter.NPCTable.VoicePass;
				string VoiceFile = NPCCharacter.NPCTable.VoiceFile;
				// ToString("000") pads to three digits: VoicePass 7 with VoiceFile "abc" gives
				// "007_abc/S007_F1_" followed by the padded voice ID.
				string SoundPath = string.Format("{0}_{1}/S{2}_F1_{3}", VoicePass.ToString("000"), VoiceFile, VoicePass.ToString("000"), NewVoiceID.ToString("000"));

				TGSoundManager.Instance.PlayVoice(SoundPath, NewVoiceID);
			}

			//랜덤하게 이동할 때는 노드를 무조건 선택해도 캐릭 멈출 수 있게 한다.
			StopNPCRoaming();
		}

		TGTown.Instance.ResetTartgetNode(this);
		CheckNodeAction();
	}

	/// <summary>
	/// The action runs only when the main character stands on this cell with no reserved grids
	/// left. Otherwise, event nodes without an NPC play the tap animation.
	/// </summary>
	public void CheckNodeAction()
	{
		if (TGTown.Instance.MainCharacter.Location == TGNavGridHelper.ComposePos(GridPos[0], GridPos[1]) &&
			TGTown.Instance.MainCharacter.ReservedGrids.Count == 0)
		{
			TGDraggableCamera.Instance.SetNeedFollow(false);
			TGTown.Instance.MainCharacter.NeedResetCamera();

			StartCoroutine(HandleNodeAction());
		}
		else if (NPCCharacter == null && nodeType == NodeType.EventNode)
		{
			//걸어서 이동하는 상태라도 이벤트 노드를 선택했으면 이 노드에 연출을 보여준다.
			StopCoroutine("StartTapAni");
			StartCoroutine("StartTapAni");
		}
	}

	/// <summary>
	/// The collider is switched off while the animation plays, so a tap cannot start it again
	/// midway.
	/// </summary>
	IEnumerator StartTapAni()
	{
		RelCollider.enabled = false;
		yield return TGUtil.ObjectTapAni(transform, oriScale, oriPos);
		RelCollider.enabled = true;
	}
}
