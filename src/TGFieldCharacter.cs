/*
 * Drives a character on the field map: it builds a name label by character type, turns the sprite
 * to match the camera, snaps the character to the ground and walks it from node to node.
 * MoveToNode is a coroutine that gets a node path from the current Location to _GoalLocation and
 * cuts unreachable stretches for the main and party characters. It then steps through each node's
 * sampled way positions frame by frame, carrying leftover distance from one step to the next. The
 * main character reports goals and arrivals to TGMasterLocationInfo and moves the party on and off
 * ships. At an uncleared event node it runs FieldEventProcedure, which waits until FieldEventOK or
 * FieldEventCancel sets EndEventProcedure, and the party characters pause while that flag is
 * false. Field-event characters get a prison object and remove themselves through
 * NeedDestroyFieldEventChar, waiting for any move in progress to end first.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using System.Xml.Serialization;

using System.IO;

[AddComponentMenu( "TG/Field/FieldCharacter" )]
public class TGFieldCharacter : TGCharacterBase
{
	/// <summary>
	/// Start, CreateSprite, StickToGround and MoveToNode all branch on this value to pick the
	/// label, scale, camera following and path handling.
	/// </summary>
	public enum CharacterType
	{
		MAIN_CHARACTER = 0,
		NPC_CHARACTER,
		FRIEND_CHARACTER,
		RAIDMOB_CHARACTER,
		FIELDEVENT_CHARACTER,
		PARTY_CHARS,
	}

	/// <summary>
	/// Remaining path: index 0 is the next node to walk to and the last entry is the goal.
	/// MoveToNode removes the head on each arrival and compares the last entry with a new path's
	/// last entry to tell whether the destination changed.
	/// </summary>
	public List<TGBaseNode> ReservedNodes = new List<TGBaseNode>();

	public CharacterType characterType = CharacterType.MAIN_CHARACTER;

	public TGUserData FriendData;

	public TGFieldEventManager.FieldEventInfo LinkedEvent;

	public GameObject CharacterUI;
	[System.NonSerialized]
	[HideInInspector]
	public GameObject Prison;

	public Vector3 _Forward = new Vector3(-1f, 0f, -1f);
	/// <summary>
	/// The setter calls UpdateSprite, so every assignment, including the per-frame one in
	/// MoveToNode, picks the sprite facing again.
	/// </summary>
	public Vector3 Forward
	{
		get { return _Forward; }
		set { _Forward = value; UpdateSprite(); }
	}
	/// <summary>
	/// Converts Forward to a byte direction measured from Vector3.back and back again; the setter
	/// goes through Forward, so the sprite is updated too.
	/// </summary>
	public int Rotation
	{
		get { return TGUtil.GetByteDir(Vector3.back, Forward); }
		set { Forward = TGUtil.GetForward(Vector3.back, value); }
	}

	/// <summary>
	/// False while an event confirmation window is pending. FieldEventProcedure loops until it
	/// turns true, and party characters in MoveToNode hold still while the main character's flag is
	/// false.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public bool EndEventProcedure = true;

	/// <summary>
	/// Filled only for the two table indices checked in ResetFieldEventCharacterPos; entry 0 is
	/// where the character appears and entry 1 is where it walks before being destroyed.
	/// </summary>
	List<int> NearTartgetNodes = null;

	/// <summary>
	/// If this is true when Start runs, the new label is hidden until OnCharResourceLoaded clears
	/// it and shows the label again.
	/// </summary>
	bool IsNowLoading = false;
	void Start()
	{
		// With goal and location equal, a MoveToNode call has nothing to walk until some code
		// changes the goal.
		_GoalLocation = _Location;

		// UI 생성.
		if (CharacterType.FIELDEVENT_CHARACTER == characterType)
		{
			// The event character's label shows the linked event stage's name in a red tint, with
			// the user label hidden; it is then placed by ResetFieldEventCharacterPos.
			GameObject CharacterUIPrf = TGLoader.Load("UI/World/UIWiz_FieldCharacter", "prf") as GameObject;
			CharacterUI = GameObject.Instantiate(CharacterUIPrf);
			CharacterUI.transform.parent = TGGlobal.WidgetCenter.transform;
			CharacterUI.transform.localScale = new Vector3(1f, 1f, 1f);
			CharacterUI.transform.FindChild("lblField_User").gameObject.SetActive(false);
			UILabel FriendUILabel = CharacterUI.transform.FindChild("lblField_Char").gameObject.GetComponent<UILabel>();
			FriendUILabel.text = TGStagesTable.Instance.GetStage(LinkedEvent.EventStage).NameSID;
			FriendUILabel.color = new Color(1.0f, 0.4f, 0.3f, 1.0f);
			ResetFieldEventCharacterPos();
		}
		else if (CharacterType.RAIDMOB_CHARACTER == characterType)
		{
			// Raid mobs show their own table name in an orange tint.
			GameObject CharacterUIPrf = TGLoader.Load("UI/World/UIWiz_FieldCharacter", "prf") as GameObject;
			CharacterUI = GameObject.Instantiate(CharacterUIPrf);
			CharacterUI.transform.parent = TGGlobal.WidgetCenter.transform;
			CharacterUI.transform.localScale = new Vector3(1f, 1f, 1f);
			CharacterUI.transform.FindChild("lblField_User").gameObject.SetActive(false);
			UILabel FriendUILabel = CharacterUI.transform.FindChild("lblField_Char").gameObject.GetComponent<UILabel>();
			FriendUILabel.text = CharacterTable.NameSID;
			FriendUILabel.color = new Color(1.0f, 0.8f, 0.4f, 1.0f);
		}
		else if (CharacterType.MAIN_CHARACTER == characterType)
		{
			// The main character uses the other label slot and shows the player's nickname.
			GameObject CharacterUIPrf = TGLoader.Load("UI/World/UIWiz_FieldCharacter", "prf") as GameObject;
			CharacterUI = GameObject.Instantiate(CharacterUIPrf);
			CharacterUI.transform.parent = TGGlobal.WidgetCenter.transform;
			CharacterUI.transform.localScale = new Vector3(1f, 1f, 1f);
			CharacterUI.transform.FindChild("lblField_Char").gameObject.SetActive(false);
			UILabel FriendUILabel = CharacterUI.transform.FindChild("lblField_User").gameObject.GetComponent<UILabel>();
			FriendUILabel.text = TGMasterInfos.Instance.NickName;
		}

		if (IsNowLoading)
			CharacterUI.SetActive(false);
		if (CharacterType.RAIDMOB_CHARACTER == characterType)
		{
			// Raid mobs wander near their node for as long as the object lives.
			StartCoroutine(RoamingRaidMob());
		}

	}
	/// <summary>
	/// On a port node the main character boards the vehicle and the character itself is hidden.
	/// </summary>
	public void SetPort()
	{
		if (characterType == CharacterType.MAIN_CHARACTER)
		{
			TGFieldNode node = TGFieldNodeManager.Instance.GetNode(_Location);

			if (node != null && node.IsPort == true)
			{
				RideVehicle(true);

				SetInvisible(true);
			}
		}
	}
	void OnDestroy()
	{
		DestroyChar();
	}
	/// <summary>
	/// The label is parented under the widget center, not under this object, so it must be
	/// destroyed separately.
	/// </summary>
	void DestroyChar()
	{
		OnDestroyCharacterBase();
		if (CharacterUI)
			GameObject.Destroy(CharacterUI);
	}
	/// <summary>
	/// Called once resources are ready: refreshes the sprite, shows the shadow and label, and snaps
	/// the character to the ground.
	/// </summary>
	public void OnCharResourceLoaded()
	{
		UpdateSprite();

		CharacterShadow.SetActive(true);

		IsNowLoading = false;
		if (CharacterUI)
			CharacterUI.SetActive(true);

		StickToGround();
	}
	/// <summary>
	/// Scale is 1, 0.5 for raid mobs, or the global party scale for party characters, applied
	/// uniformly from the prefab's FieldScale.x. For example, FieldScale.x 2 on a raid mob gives 1.
	/// While riding, the handler goes to OriCharResource with the unscaled size and the character
	/// stays hidden.
	/// </summary>
	public void CreateSprite()	// 스프라이트 생성
	{
		if (CharacterPrefab == null)
			return;

		Vector3 FieldCharScale = Vector3.one;
		if (CharacterType.RAIDMOB_CHARACTER == characterType)
		{
			FieldCharScale *= 0.5f;
		}
		else if (CharacterType.PARTY_CHARS == characterType)
		{
			FieldCharScale = Vector3.one * TGGlobal.PartyCharacterScale;
		}

		if (RideObject)
		{
			OriCharResource = TGCharResourceHandler.CreateCharResourceHandler(this, CharacterPrefab, new Vector3(CharacterPrefab.Pivots.FieldScale.x, CharacterPrefab.Pivots.FieldScale.x, CharacterPrefab.Pivots.FieldScale.x));
			SetInvisible(true);
		}
		else
		{
			CharResource = TGCharResourceHandler.CreateCharResourceHandler(this, CharacterPrefab, new Vector3(CharacterPrefab.Pivots.FieldScale.x * FieldCharScale.x, CharacterPrefab.Pivots.FieldScale.x * FieldCharScale.x, CharacterPrefab.Pivots.FieldScale.x * FieldCharScale.x));
		}

		StickToGround();
		ResetShadow(FieldCharScale);

		// Party characters start hidden; MoveToNode shows them only while they walk.
		if (CharacterType.PARTY_CHARS == characterType)
		{
			SetInvisible(true);
		}



	}
	/// <summary>
	/// Takes the angle between Forward and the flattened forward of the camera's parent and uses
	/// the sign of the cross product to stretch it to 0–360. For example, Forward (1,0,0) and
	/// camera (0,0,1) give 90°, the cross product's y is −1, so 270° is passed on.
	/// </summary>
	public void UpdateSprite()	// 스프라이트 업데이트
	{

		Vector3 FriendDir = Forward;
		FriendDir.Normalize();
		Vector3 Dir = Camera.main.transform.parent.forward;
		Dir.y = 0f;
		Dir.Normalize();
		float Angle = Vector3.Angle(Forward, Dir);

		Vector3 Cross = Vector3.Cross(Forward, Dir);
		if (Cross.y < 0f)
			Angle = 360f - Angle;

		ResetSprite(Forward, Dir, Angle);

	}
	/// <summary>
	/// Casts a ray from 5 units above the character straight down for 100 units against the
	/// geometry and default layers, and places the character at the hit plus CharacterOffset. With
	/// no hit the position is left as it was. The ray fields are shared statics on TGGlobal.
	/// </summary>
	public void StickToGround()
	{
		TGGlobal.RayStart = transform.position;
		TGGlobal.RayDir = -Vector3.up;
		TGGlobal.RayStart.y += 5f;

		if (Physics.Raycast(TGGlobal.RayStart, TGGlobal.RayDir, out TGGlobal.HitInfo, 100f, TGGlobal.GeometryColliderLayerMask | TGGlobal.DefaultColliderLayerMask))
		{
			transform.position = TGGlobal.HitInfo.point + TGFieldConst.Instance.CharacterOffset;
		}

		// Only the main character pulls the camera along.
		if (CharacterType.MAIN_CHARACTER == characterType)
			TGField.Instance.SetCameraPos(transform.position + TGGlobal.FieldCameraOffset);
	}
	/// <summary>
	/// The player confirmed the event: this releases the wait, marks the event cleared, opens
	/// friend selection for the current stage, and stops any movement by resetting the goal and
	/// stopping the move coroutine.
	/// </summary>
	public void FieldEventOK( TGFieldEventManager.FieldEventInfo InFieldEventInfo )
	{
		EndEventProcedure = true;
		InFieldEventInfo.IsCleared = true;
		
		TGWndOpenHelper.Instance.ShowFriendSelect(gameObject, TGWndBattleSupportSelect.FriendInfoMode.FieldEventSelect, TGMasterLocationInfo.Instance.StageID );
		
		_GoalLocation = _Location;
		StopCoroutine(TGGlobal.GetMoveNodeFuncName);
	}
	/// <summary>
	/// Releases the wait in FieldEventProcedure and stops the scene effect that the procedure
	/// started.
	/// </summary>
	public void FieldEventCancel( TGFieldEventManager.FieldEventInfo InFieldEventInfo )
	{
		EndEventProcedure = true;
		
		TGSceneEffectManager.Instance.Stop();
	}
	
	/// <summary>
	/// Skipped when a window is already open. Otherwise it sets the camera to follow, waits 0.2 s,
	/// starts the blur, opens the event dungeon info through a screen transition, and then waits
	/// frame by frame for EndEventProcedure.
	/// </summary>
	IEnumerator FieldEventProcedure(TGFieldEventManager.FieldEventInfo InFieldEventInfo)
	{
		if (TGUITopBar.Instance.GetCurWindow() == null)		// 창이 열려있으면 이벤트 스킵.
		{
			EndEventProcedure = false;		// 이벤트 확인창이 열리고 있는 중.

			// 카메라 줌 인.
			TGDraggableCamera.Instance.SetNeedFollow(true);
			yield return TGUtil.GetWaitForSeconds(0.2f);
			TGSceneEffectManager.Instance.StartBlurEffect(false);


			TGScreenTransition.Instance.StartTransition(() => { TGWndOpenHelper.Instance.ShowEventDungeonInfo(gameObject, InFieldEventInfo.EventStage, InFieldEventInfo.EventStage); }, false, false);

			// 스테이지 이벤트 확인 창이 User의 최종 결정에 따라 닫히기 전까지 NextNode 로 가지 않는다.
			// 현재 노드에서 스테이지로 진행하던가, 진행하지 않았다면 이동을 시작 하던가 등은 이벤트 확인 창의 처리 후
			while (EndEventProcedure == false)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
		}
	}
	
	public IEnumerator MoveToNode()
	{
		// isMoving stays true until the coroutine ends; CheckFieldEventNeedToDestroy polls it.
		isMoving = true;
		Vector3 CurPos = transform.position;
		CurPos.y = 0f;

		TGFieldNode TargetNode = TGFieldNodeManager.Instance.GetNode(_GoalLocation);
		if (TargetNode == null)
		{
			isMoving = false;
			yield break;
		}

		Vector3 NodePos = TargetNode.transform.position;
		NodePos.y = 0f;

		Vector3 NodeVec = CurPos - NodePos;
		// A goal closer than 0.1 units on the horizontal plane counts as already reached.
		if (NodeVec.magnitude < 0.1f)
		{
			isMoving = false;
			yield break;
		}

		// 파티 캐릭터들은 보여짐, SetInvisible(true) 하면 안보임... 이동할땐 보여짐...
		if (characterType == CharacterType.PARTY_CHARS)
		{
			SetInvisible(false);
		}


		int curLocation = Location;
		List<TGBaseNode> tmpReservedNodes = new List<TGBaseNode>();
		TGBaseNode startNode = TGFieldNodeManager.Instance.GetNode(curLocation);
		// The path comes from the start node's way info. If it is null, the rebuild below is
		// skipped and the walk uses whatever ReservedNodes already holds.
		tmpReservedNodes = startNode.GetComponent<TGNodeWayInfoAdd>().GetGoalWay(TargetNode);

		if( tmpReservedNodes != null )
		{
			if(( characterType == CharacterType.MAIN_CHARACTER )
			|| ( characterType == CharacterType.PARTY_CHARS ))
			{
				// From the first unreachable node onward, every node is queued for removal, so the
				// walk stops short of the first blocked node.
				List<TGFieldNode> needToRemovePath = new List<TGFieldNode>();

				bool hasForceBlockNode = false;
				for( int i = 0; i < tmpReservedNodes.Count; ++i )
				{
					TGFieldNode filedNode = tmpReservedNodes[i]as TGFieldNode;
					if( filedNode.IsReachable == false )
					{
						if( filedNode.mIsSetForceReachable == true )
						{
							hasForceBlockNode = true;
						}
						needToRemovePath.Add(filedNode);
					}

					// Field에서는 자동길찾기 못가는 길이 있다.
					if( needToRemovePath.Count > 0 )
					{
						needToRemovePath.Add(filedNode);
					}
				}

				for( int i = 0; i < needToRemovePath.Count; ++i )
				{
					tmpReservedNodes.Remove(needToRemovePath[i]);
				}

				// A blocked node flagged as force-reachable makes CalcNodesOnWay recompute the
				// path from target to start. Trailing route and event nodes are then trimmed so
				// the path ends on a real stop. The recomputed list is used whether or not the
				// call succeeds.
				if( hasForceBlockNode == true )
				{

					List<TGBaseNode> tmp2ReservedNodes = new List<TGBaseNode>();

					if( TGFieldNodeManager.Instance.CalcNodesOnWay(TargetNode, startNode, ref tmp2ReservedNodes, true) == true )
					{
						for( ; ; )
						{
							if( tmp2ReservedNodes.Count > 0 )
							{
								TGFieldNode lastNode = tmp2ReservedNodes[tmp2ReservedNodes.Count-1]as TGFieldNode;
								if( lastNode.nodeType == TGFieldNode.NodeType.RouteNode
									|| lastNode.nodeType == TGFieldNode.NodeType.EventNode )
								{
									tmp2ReservedNodes.RemoveAt(tmp2ReservedNodes.Count-1);
									continue;
								}
							}

							break;
						}

						tmpReservedNodes = tmp2ReservedNodes;
					}
					else
					{
						tmpReservedNodes = tmp2ReservedNodes;
					}
				}
			}

			if( characterType == CharacterType.MAIN_CHARACTER )
			{
				// A non-empty path ending at a different node than the current reservation
				// replaces it. The new goal and the facing of the last segment are sent to the
				// server, and then CurFieldNodeIndex is set back to the current location, so only
				// the packet carries the goal.
				if( tmpReservedNodes.Count > 0
					&& ( ReservedNodes.Count == 0
						|| ( ReservedNodes[ReservedNodes.Count-1] != tmpReservedNodes[tmpReservedNodes.Count-1] ) ) )
				{
					_GoalLocation = tmpReservedNodes[tmpReservedNodes.Count-1].nodeIndex;
					ReservedNodes = tmpReservedNodes;
					int NewRotation = Rotation;

					Vector3 Dir = Vector3.right;
					if( ReservedNodes.Count > 1 )
						Dir = ReservedNodes[ReservedNodes.Count-1].transform.position - ReservedNodes[ReservedNodes.Count-2].transform.position;
					else
						Dir = ReservedNodes[ 0].transform.position - transform.position;

					NewRotation = TGUtil.GetByteDir(Vector3.back, Dir);

					TGMasterLocationInfo.Instance.CurRotation = (byte)NewRotation;
					TGMasterLocationInfo.Instance.CurFieldNodeIndex = _GoalLocation;
					TGMasterLocationInfo.Instance.SendMovePacket( null );

					TGMasterLocationInfo.Instance.CurFieldNodeIndex = _Location;
				}
				else
				{
					// Same destination: the old reservation is kept and the goal is sent again;
					// with nothing reserved, the character stays put.
					if( ReservedNodes.Count > 0 )
					{
						_GoalLocation = ReservedNodes[ReservedNodes.Count-1].nodeIndex;
						TGMasterLocationInfo.Instance.CurFieldNodeIndex = _GoalLocation;
						TGMasterLocationInfo.Instance.SendMovePacket( null );

						TGMasterLocationInfo.Instance.CurFieldNodeIndex = _Location;
					}
					else
					{
						_GoalLocation = _Location;
					}
				}


				if( VehicleObject == null )
				{
					// On foot, the party gets new destinations so it follows.
					TGField.Instance.ResetPartyDest();
				}
			}
			else
			{
				ReservedNodes = tmpReservedNodes;


				// 일부러 겹쳐서 예상외의 위치에 노드가 연다. 현상을 막기 위한
				// 연결순서를 보정 한다.
				if (characterType != CharacterType.FIELDEVENT_CHARACTER)
				{
					Vector3 currentToTarget = (ReservedNodes[0].transform.position - transform.position);
					Vector3 currentNodeToTarget = ReservedNodes[0].transform.position - (TGFieldNodeManager.Instance.GetNode(_Location)).transform.position;
					if( Vector3.Dot( currentToTarget.normalized, currentNodeToTarget.normalized ) < 0.7f )
						ReservedNodes.Insert( 0, TGFieldNodeManager.Instance.GetNode(_Location) );
				}
			}

		}


		// The nearest-sample search runs only for the first segment, so a character that stopped
		// partway resumes from the closest sample and not from the segment start.
		bool isFirstMove = true;

		if (ReservedNodes.Count > 0)
		{
			//---------------------------------------------------------------------------
			// 잔여량 이동
			float remainMoveLen = 0f;

			//---------------------------------------------------------------------------
			while( ReservedNodes.Count > 0 )
			{
				//---------------------------------------------------------------------------
				// 섬과 대륙의 이동 조정.
				TGFieldNode curNode = TGFieldNodeManager.Instance.GetNode(_Location);
				TGFieldNode nextNode = ReservedNodes[0]as TGFieldNode;

				// Port to port means travel by ship. Party characters hide, and everyone else
				// idles for one frame, boards and faces the next node.
				if (curNode.IsPort && nextNode.IsPort)
				{
					if( characterType == CharacterType.PARTY_CHARS)
					{
						SetInvisible(true);
					}
					else
					{
						bool check = false;
						if (VehicleObject == null)
						{
							check = true;
						}

						PlayAnimation("idle", true);
						yield return null;
	
						RideVehicle(true);
	
						// 이동하는 쌩뚱맞는 Dir 를 방지한다.
						Vector3 shipDir = nextNode.transform.position - transform.position;
						shipDir.y = 0f;
						Forward = shipDir.normalized;
	
						// 메인 캐릭터만 파티 캐릭터 처리한다.
						if (check && (characterType == CharacterType.MAIN_CHARACTER))
						{
							yield return TGUtil.GetWaitForSeconds(0.2f * TGField.Instance.PartyCharacters.Count + 0.2f);
							TGField.Instance.StopPartyChars();
							for (int i = 0; i < TGField.Instance.PartyCharacters.Count; ++i)
							{
								TGField.Instance.PartyCharacters[i].SetInvisible(true);
								TGField.Instance.PartyCharacters[i]._Location = Location;
								TGField.Instance.PartyCharacters[i].StopMove();
							}
						}
					}
				}
				else if( characterType == CharacterType.PARTY_CHARS)
				{
					SetInvisible(false);
				}
				else if (RideObject)
				{
					RideVehicle(false);

					if (characterType == CharacterType.MAIN_CHARACTER)
					{
						PlayAnimation("move", true, TGFieldConst.Instance.MoveScale);

						for (int i = 0; i < TGField.Instance.PartyCharacters.Count; ++i)
						{
							TGField.Instance.PartyCharacters[i]._Location = Location;
							TGField.Instance.PartyCharacters[i].transform.position = transform.position;
							TGField.Instance.PartyCharacters[i].StopMove();
						}
						TGField.Instance.ResetPartyDest();
					}
				}

				if (!IsPlayingAnimation("move"))
					PlayAnimation("move", true, TGFieldConst.Instance.MoveScale);

				
				//---------------------------------------------------------------------------
				// 길 정보 ( 가로로 요철 or 세로로 요철 tgnode 등의 )
				TGBaseNodeWayEditor.NodeWayInfo wayInfo = TGBaseNodeWayEditor.Instance.GetNodeWayInfo(TGFieldNodeManager.Instance.GetNode(_Location), ReservedNodes[0]as TGFieldNode);

				// 없다면, 현 노드의 위치와 다음 노드의 위치에서 길 찾기.
				if (wayInfo == null || wayInfo.SamplePositions.Count < 2)
				{

					wayInfo = new TGBaseNodeWayEditor.NodeWayInfo();
					wayInfo.StartNode = TGFieldNodeManager.Instance.GetNode(_Location);
					wayInfo.DestNode = ReservedNodes[0]as TGFieldNode;

					wayInfo.SamplePositions.Add(wayInfo.StartNode.transform.position);
					wayInfo.SamplePositions.Add(wayInfo.DestNode.transform.position);
				}

				//---------------------------------------------------------------

				//---------------------------------------------------------------
				// 역주행 체크
				bool isReverseWay = (wayInfo.StartNode.nodeIndex == ReservedNodes[0].nodeIndex);

				int findCurNodeInSample = 1;
				if (isReverseWay == true)
				{
					findCurNodeInSample = wayInfo.SamplePositions.Count - 2;
				}

				//----------------------------------------------------------------------
				// Move To Node 길 샘플 포지션에서 가장 가까운 놈 찾기		-> 잘라진 선분 사이.
				// 맨 처음 한번만 찾음.
				if (isFirstMove == true)
				{
					// Compares full 3D distances to every sample and starts at the closest one.
					float closestLength = float.MaxValue;

					Vector3 pathLen;
					for (int i = 0; i < wayInfo.SamplePositions.Count; ++i)
					{
						pathLen = (wayInfo.SamplePositions[i] - transform.position);

						if (closestLength > pathLen.magnitude)
						{
							closestLength = pathLen.magnitude;
							findCurNodeInSample = i;
						}
					}

					isFirstMove = false;
				}

				//---------------------------------------------------------------------------
				while( true )
				{

					// Both loops check this so that party characters freeze mid-path while the
					// main character's event window is open.
					if (characterType == CharacterType.PARTY_CHARS && TGField.Instance.MainCharacter.EndEventProcedure == false)
					{
						yield return TGUtil.WaitForEndOfFrame;
						continue;
					}

					//---------------------------------------------------------------------------
					while( true )
					{
						if (characterType == CharacterType.PARTY_CHARS && TGField.Instance.MainCharacter.EndEventProcedure == false)
						{
							yield return TGUtil.WaitForEndOfFrame;
							continue;
						}

						//---------------------------------------------------------------------------
						Vector3 startPos = transform.position;
						Vector3 endPos = wayInfo.SamplePositions[findCurNodeInSample];
						Vector3 path = endPos - startPos;
						path.y = 0f;

						// A squared distance of 0.05 is about 0.22 units.
						if (path.sqrMagnitude < 0.05f) //드디어 현재 노드 위치에 도착.. 여기에 도착하면 다음 노드를 찾고 현재 위치 지정하기 위한 while 문이 끝나고, 새로운 노드를 찾는 로직으로 넘어가서 현재 노드값만 바뀜. 위치가 정확하게 되었으므로 캐릭터의 위치값이 널뛰기하지 않음.(예전에는 여기는 0.1이였다. 현재 길리스트의 노드 끝위치에 도달하지 않았는데도, 다음 노드로 캐릭터가 옮겨지면서 위치가 달라졌었다.)
							break;

						//------------------------------------------------------------------------
						Vector3 dir = path;
						dir.y = 0f;
						dir.Normalize();
						Forward = dir;

						//------------------------------------------------------------------------
						// 이동
						if (VehicleObject)
						{
							// Step length is MoveSpeed × MoveScale × deltaTime (40 units/s with
							// the defaults, so 0.8 units at 0.02 s), times ship speed when riding.
							// A carried remainder replaces that step once.
							transform.position = (remainMoveLen != 0f ? transform.position + remainMoveLen * dir : transform.position + dir * TGFieldConst.Instance.MoveSpeed * TGFieldConst.Instance.MoveScale * Time.deltaTime * TGField.Instance.CurFieldTable.Ship.ShipSpeed);
						}
						else
						{
							transform.position = (remainMoveLen != 0f ? transform.position + remainMoveLen * dir : transform.position + dir * TGFieldConst.Instance.MoveSpeed * TGFieldConst.Instance.MoveScale * Time.deltaTime);
						}
						remainMoveLen = 0f;

					//------------------------------------------------------------------------
					// 원거리 체크
						Vector3 currentToStart = transform.position - startPos;
						currentToStart.y = 0f;

						// 현재 이동 위치와 시작지점의 길이가, 도착할 지점보다 멀리? 그렇다면 무조건 도착 했으므로 도착함(?)
						// 이동속도 조정에 의함. 잔여량을 다시 분배해서 한번 이동에 도착지점을 못찍을 수 있느냐.. 그에 대한답
						if (path.sqrMagnitude < 0.05f || path.sqrMagnitude <= currentToStart.sqrMagnitude)
						{
							// 잔여량 계산
							Vector3 endToCurrent = endPos - transform.position;
							endToCurrent.y = 0f;
							remainMoveLen = endToCurrent.magnitude;

							transform.position = endPos;

							break;
						}

						//------------------------------------------------------------------------
						// 다음 프레임으로 이동.
						StickToGround();
						yield return null;
					}

					//---------------------------------------------------------------------------
					if (isReverseWay)
					{
						--findCurNodeInSample;
					}
					else
					{
						++findCurNodeInSample;
					}

					// Past either end of the samples, this node-to-node segment is done.
					if (findCurNodeInSample < 0 || findCurNodeInSample > wayInfo.SamplePositions.Count - 1)
						break;						// 해당 길이 따라 이동 끝.

				}	// ------------

				_Location = ReservedNodes[0].nodeIndex;
				ReservedNodes.RemoveAt(0);

				if (characterType == CharacterType.MAIN_CHARACTER)
				{
					TGMasterLocationInfo.Instance.CurFieldNodeIndex = _Location;

					// An active node-arrival condition stops the walk here. The goal becomes this
					// node, the party is reset, the position is sent, and the coroutine ends after
					// the condition has been propagated.
					if (TGEventManager.Instance.CheckHaveActiveCondition(TGEventConditionFieldNodeArrive.Create(_Location)))
					{
						isMoving = false;
						_GoalLocation = _Location;

						if (VehicleObject == null)
						{
							TGField.Instance.ResetPartyDest();
						}

						TGMasterLocationInfo.Instance.SendMovePacket(null);

						PlayAnimation("idle", true);

						yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(TGEventConditionFieldNodeArrive.Create(_Location)));

						yield break;
					}

				}
			} //while

			//---------------------------------------------------------------------------
			// 메인 캐릭터가 이동하지 않는다.
			RideVehicle(false);

			PlayAnimation("idle", true);
			if (characterType == CharacterType.MAIN_CHARACTER)
			{
				TGFieldEventManager.FieldEventInfo FieldEventInfo = TGFieldEventManager.Instance.GetFieldEventInfo(TGMasterLocationInfo.Instance.CurFieldIndex, _Location);
				if (FieldEventInfo != null)
				{
					// Uncleared event: the position is sent first, the procedure runs only when no
					// window is open, and then the goal index is reported again.
					if (FieldEventInfo.IsCleared == false)
					{
						TGMasterLocationInfo.Instance.SendMovePacket( null );
						PlayAnimation("idle", true);


						// 몬스터 조우 확인 창이 열려있다면 이벤트 진행하지 않음.
						// 몹을 조우하면 이벤트의 결정을 기다리지 않고 스킵.
						if (TGUITopBar.Instance.GetCurWindow() == null)		// 창이 열려있으면 이벤트 스킵.
						{
							yield return StartCoroutine(FieldEventProcedure(FieldEventInfo));
						}

						TGMasterLocationInfo.Instance.CurFieldNodeIndex = _GoalLocation;
						TGMasterLocationInfo.Instance.SendMovePacket(null);
					}
				}
				else
				{
					// 현재 이동한 Node에 진입점이 존재하는지 확인.
					TGMasterLocationInfo.Instance.CurFieldNodeIndex = _GoalLocation;
					var eNodeType = TGFieldNodeManager.Instance.GetNode(TGMasterLocationInfo.Instance.CurFieldNodeIndex).nodeType;
					if (eNodeType == TGFieldNode.NodeType.DungeonNode || eNodeType == TGFieldNode.NodeType.FishingNode || eNodeType == TGFieldNode.NodeType.TownNode)
					{
						TGWorldUI.Instance.ShowEntryButton(TGFieldNodeManager.Instance.GetNode(_GoalLocation));
					}
				}
			}
		}

		// Party characters are visible only during a walk.
		if (characterType == CharacterType.PARTY_CHARS)
		{
			SetInvisible(true);
		}
		isMoving = false;
	}
	public override void RideVehicle( bool ride = true )
	{
		base.RideVehicle( ride );
	}
	/// <summary>
	/// Places the label at the screen position of the head bone plus the prefab's UI offset,
	/// rounded to whole units on x and y. Types created without a label skip this.
	/// </summary>
	public override void LateUpdate()
	{
		base.LateUpdate();

		if (CharacterUI && CharacterTable != null)
		{
			Vector3 OffsetPos = new Vector3(CharacterPrefab.Pivots.UIOffset.x, CharacterPrefab.Pivots.UIOffset.y, 0f);
			Vector3 Pos = TGUtil.GetPosInScreen(transform.position + GetBonePosition("Head") + OffsetPos);
			Pos.x = Mathf.Round(Pos.x);
			Pos.y = Mathf.Round(Pos.y);
			CharacterUI.transform.localPosition = Pos;
		}
	}
	void OnResponseFieldMove( bool Success, LitJson.JsonData Recv )
	{
		bool Ret = (bool)Recv["ret"];
		if( Success == false
		|| Ret == false )
		{
		}
	}

	/// <summary>
	/// Waits 2 s, then loops for the object's life. Each round picks a whole-degree heading and a
	/// distance between half and all of RaidMobRoamingRange (5–10 units by default) from the node
	/// position, not from the current spot, so the mob stays near its node.
	/// </summary>
	IEnumerator RoamingRaidMob()
	{
		yield return TGUtil.GetWaitForSeconds(2);

		Vector3 CurPosition = TGField.Instance.GetNodePosition(Location);

		bool isRun = true;
		while (isRun)
		{
			float towardAngle = UnityEngine.Random.Range(0, 360) * Mathf.Deg2Rad;
			Vector3 CurPosition2Next = new Vector3(Mathf.Cos(towardAngle), 0, -Mathf.Sin(towardAngle));
			Vector3 newDest = CurPosition + CurPosition2Next * UnityEngine.Random.Range(TGFieldConst.Instance.RaidMobRoamingRange * 0.5f, TGFieldConst.Instance.RaidMobRoamingRange);
			Forward = (newDest - transform.position).normalized;                            // 일단 도착지 방향으로 슥~ 하고 돌림.
			yield return TGUtil.GetWaitForSeconds(0.4f);

            PlayAnimation("move", true);
            // Tween time is distance over MoveSpeed; for example, 10 units at 20 gives 0.5 s. The
            // wait adds 0.1 s so the tween can finish before idling.
            float moveTime = (transform.position - newDest).magnitude / TGFieldConst.Instance.MoveSpeed;			// 도착예정시간.
			TweenPosition.Begin(gameObject, moveTime, newDest);												// 도착시간까지 트윈되면서 최종 지점으로 이동.
			yield return TGUtil.GetWaitForSeconds(moveTime + 0.1f);

            PlayAnimation("idle", true);
			yield return TGUtil.GetWaitForSeconds(2);
		}
	}

	/// <summary>
	/// For the two checked table indices, gathers nearby town or dungeon nodes of the goal node;
	/// other characters keep NearTartgetNodes null. A newly added event plays the arrival, and
	/// otherwise the prison appears at once without animation.
	/// </summary>
	void ResetFieldEventCharacterPos()
	{
		int goalNodeID = _GoalLocation;
		TGFieldNode goalNode = TGFieldNodeManager.Instance.GetNode(goalNodeID);

		if (CharacterTable.Index == 10010011)
		{
			NearTartgetNodes = goalNode.GetNearNodesByType(TGFieldNode.NodeType.TownNode);
		}
		else if (CharacterTable.Index == 10150011)
		{
			NearTartgetNodes = goalNode.GetNearNodesByType(TGFieldNode.NodeType.DungeonNode);
		}
		// 앞뒤로 가능한 던전, 마을노드 찾기.

		if (LinkedEvent.IsAdded)
		{
			StartCoroutine(StartAddFieldEventAni());
		}
		else
		{
			SpawnPrison(false);
		}
	}

	IEnumerator StartAddFieldEventAni()
	{
		// 노드가 있으면 앞에서 찾은 마을입구나 던전에 붙어있게.
		if (NearTartgetNodes == null)
		{
			int TempGoalLocation = _GoalLocation;
			transform.position = TGField.Instance.GetNodePosition(TempGoalLocation);
			_Location = TempGoalLocation;
		}
		else
		{
			// Otherwise it appears on the first nearby node and is then given the original goal
			// through the Location property. LinkedEvent.IsMoving stays true until idle plays.
			LinkedEvent.IsMoving = true;

			int TempGoalLocation = _GoalLocation;
			transform.position = TGField.Instance.GetNodePosition(NearTartgetNodes[0]);
			_Location = NearTartgetNodes[0];
			_GoalLocation = Location;
			Location = TempGoalLocation;
		}

		LinkedEvent.IsAdded = false;

		// Idle playing is taken as the end of the arrival; the prison then appears with its
		// animation.
		while (!IsPlayingAnimation("idle"))
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		LinkedEvent.IsMoving = false;
		SpawnPrison(true);
	}
	/// <summary>
	/// Returns without a prison if the prefab does not load. The prison is placed at the
	/// character's current position.
	/// </summary>
	void SpawnPrison(bool needShowAni)
	{
		GameObject obj = TGLoader.Load("TogData/Field/FieldObj_Prison", "prf") as GameObject;
		if (null == obj)
			return;

		Prison = GameObject.Instantiate(obj);
		Prison.transform.position = transform.position;
		if (needShowAni)
		{
			TGFieldObjPrison FieldObjPrison = Prison.GetComponent<TGFieldObjPrison>();
			FieldObjPrison.AnimComp.Play("F_O_Prison_appear");
			FieldObjPrison.AniEffect.SetActive(true);
		}
	}
	/// <summary>
	/// The prison is always removed, and a cleared event destroys the character at once. For the
	/// two checked table indices, an active object that is not force-removed walks to
	/// NearTartgetNodes[1] and is destroyed after the move. With fewer than 2 nearby nodes it is
	/// destroyed immediately.
	/// </summary>
	public void NeedDestroyFieldEventChar(bool removeForce = false)
	{
		if (Prison)
			GameObject.Destroy(Prison);

		if (LinkedEvent.IsCleared)
		{
			GameObject.Destroy(gameObject);
			return;
		}

		if (removeForce == false &&
			(CharacterTable.Index == 10010011 || CharacterTable.Index == 10150011) &&
			gameObject.activeSelf == true)
		{
			if (NearTartgetNodes == null || NearTartgetNodes.Count < 2)     // 이것이 null 일수 없음.
				GameObject.Destroy(gameObject);
			else
			{
				Location = NearTartgetNodes[1];
				StartCoroutine(CheckFieldEventNeedToDestroy());
			}
		}
		else
		{
			GameObject.Destroy(gameObject);
		}
	}
	// 마을이나 던전으로 이동중일때 occupation 프레임에 가서 index가 바뀌어버릴수 있으니
	// 이동이 완료되었을떄 파괴해야함.

	IEnumerator CheckFieldEventNeedToDestroy()
	{
		while (isMoving == true)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
		GameObject.Destroy(gameObject);
	}
}
