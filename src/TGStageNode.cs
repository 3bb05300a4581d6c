/*
 * Drives one point on a stage's path: each node links forward through nextNodes, and
 * StartNodeProcedure runs the node's behavior by its NodeType. Battle nodes run turns until the
 * battle ends, advance stageManager.CurBattleIdx, then move the party on; path, start and wait
 * nodes only move the party. Movement works on shared TGBattle state. It rotates and positions
 * SlotRoot, appends target points to each ally's pathNodes, and starts or stops TGBattle's
 * "StartUpdateCharacterPosition" coroutine by name. CheckAllAllyMoveFinished then waits until
 * those lists are emptied. When the procedure finishes, stageManager.CurStageNode points at
 * nextNodes[0], so the next node's procedure can run.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// With ExecuteInEditMode, Awake, Start and OnDestroy also run in the editor, so AllNodes
/// registration and null pruning of nextNodes happen while editing too.
/// </summary>
[ExecuteInEditMode]
public class TGStageNode : MonoBehaviour
{
	/// <summary>
	/// PathNode and StartNode are handled alike: the movement code walks forward past them until it
	/// reaches a node of another type.
	/// </summary>
	public enum NodeType
	{
		BattleNode,
		PathNode,
		WaitNode,
		StartNode,
		RaidNode,
	};
	/// <summary>
	/// EnemyMove makes StartBattleNodeProcedure create and walk in the enemy party. EnemyStay and
	/// MoveTogether are handled by the private CreateAIParty during the previous node's transition.
	/// </summary>
	public enum eEnemyEnterType
	{
		EnemyStay,
		EnemyMove,
		MoveTogether,
		OneByOne,
	};
	public NodeType nodeType = NodeType.BattleNode;
	/// <summary>
	/// Easing curve for the camera's rotation and position tweens in the first-move branch of
	/// MoveToNextNode.
	/// </summary>
	public AnimationCurve CameraTransitionCurve;
	
	/// <summary>
	/// Registry shared by all nodes: Awake adds each node once and OnDestroy removes it.
	/// </summary>
	public static List<TGStageNode> AllNodes = new List<TGStageNode>();
	
	/// <summary>
	/// Only element 0 is followed. Each walk through PathNode/StartNode chains reads nextNodes[0],
	/// so every such node in a chain needs a successor.
	/// </summary>
	public List<TGStageNode> nextNodes = new List<TGStageNode>();

	/// <summary>
	/// When the node procedure starts, the Animator on this object is enabled after eventDelay
	/// seconds; Start keeps it disabled until then.
	/// </summary>
	public GameObject eventObject = null;
	public float eventDelay = 0;
	public Animator animator = null;

	#region 스테이지 빌더 데이터

	[HideInInspector]
	public eEnemyEnterType enemyEnterType = eEnemyEnterType.EnemyStay;
	/// <summary>
	/// Awake resets this to 45, and MoveToNextNode sets the target node's value to 45 before using
	/// it, so values set in the inspector do not take effect.
	/// </summary>
	public float cameraYAngle = 45.0f;
	/// <summary>
	/// Divides the slot root's travel time: with distance 20, MoveSpeed 10 and moveScale 2, the
	/// move takes 20 / (10 * 2) = 1 second.
	/// </summary>
	public float moveScale = 1.0f;

	/// <summary>
	/// Seconds a WaitNode pauses before moving to its next node.
	/// </summary>
	public float WaitDelay = 1.0f;
	
	/// <summary>
	/// Multiplies the camera tween duration: with a base time of 2 s and a scale of 1.5, the camera
	/// takes 3 s.
	/// </summary>
	public float CameraMoveScale = 1.0f;

	#endregion

	/// <summary>
	/// Full battle sequence: optional enemy entrance, zoom in, start notice, a turn loop until the
	/// battle is over, drops, UI cleanup and zoom out.
	/// </summary>
	IEnumerator StartBattleNodeProcedure()
	{
		TGBattleStageManager stageManager = TGBattleStageManager.Instance;
		TGBattle battle = TGBattle.Instance;

		TGLogHandler.DebugLog("BattleProcedure Start");

		// 적군 이동
		if (enemyEnterType == eEnemyEnterType.EnemyMove)
		{
			// Enemies are created AIPartyEnterDistance away and walk in during the cut scene.
			// Other enter types are created by the private CreateAIParty while the party moves.
			yield return TGBattle.Instance.StartCoroutine(TGBattle.Instance.CreateAIParty(TGBattleConst.Instance.AIPartyEnterDistance));

			yield return TGUtil.WaitForEndOfFrame;

			yield return StartCoroutine(battle.StartAIPartyEnterCutScene(TGBattleConst.Instance.AIPartyEnterDuration));
		}
		yield return TGUtil.WaitForEndOfFrame;
		
		// Zoom In
		yield return StartCoroutine(battle.ZoomIn(TGBattleConst.SlotCenterPosition + TGBattleConst.Instance.CameraOffset + TGBattle.Instance.SlotRoot.transform.localPosition));

		TGBattleHeroUIManager.Instance.ShowFriend();
		
		TGItemSkillButtonPanel.Instance.SetCharacter(TGBattle.Instance.MasterCharacter);

		// 배틀 시작 알림
		if (!battle.IsBattleOver() && TGBattleStartNotify.Instance)
		{
			// 협동전 모드가 아니면 => 첫번째 보스전은 웨이브 표시 안함
			if(TGBattle.Instance.IsAllyPartyDisabled() || stageManager.CurBattleIdx != 0 || !TGBattle.Instance.IsBossBattle(stageManager.CurBattleIdx))
				TGBattleStartNotify.Instance.ShowNotify(stageManager.CurBattleIdx + 1);
		}
		
		// The start notice is skipped only for wave 0 when it is a boss battle with the ally party
		// enabled. Otherwise it shows the 1-based wave, so CurBattleIdx 2 shows 3.
		TweenAlpha.Begin(battle.SlotRoot, 0.5f, 1.0f);

		yield return TGUtil.GetWaitForSeconds(TGBattleConst.Instance.BattleProcDelay_BattleStart);
		
		// Started by name so that StopCoroutine("UpdateSlotRoot") after the loop can end it.
		StartCoroutine("UpdateSlotRoot");
		
		// Battle
		while (true)
		{
			// The check runs before each turn, so a battle that is already over runs no turns.
			if (battle.IsBattleOver())
			{
				yield return TGUtil.GetWaitForSeconds(TGBattleConst.Instance.BattleProcDelay_BattleEnd);
				break;
			}

			yield return StartCoroutine(battle.TurnProcedure());
			// After every turn, each non-null skill of the master character has IsUsedHelp cleared
			// before the next turn starts.
			for (int i = 0; i < TGBattle.Instance.MasterCharacter.Skills.Count; i++) {
				if (TGBattle.Instance.MasterCharacter.Skills [i] != null) {
					TGBattle.Instance.MasterCharacter.Skills [i].IsUsedHelp = false;
				}
			}
			
			// 전투 턴 정보 클리어
			TGBattleTurnOrder.Instance.ClearCharactersOrder();
		}
		
		// Stops the rotation syncing as soon as the turn loop exits.
		StopCoroutine("UpdateSlotRoot");
		
		// 드랍 보상
		if (!TGBattle.Instance.IsAllyPartyDisabled() && TGBattle.Instance.BattleMode != TGBattle.BattleModeEnum.BM_ARENA)
		{
			// Drop effects are skipped in arena mode and when the ally party is disabled.
			yield return StartCoroutine(TGBattleDropManager.Instance.ShowDropEffect());
		}
		
		// 스킬창 스킬 버튼 초기화
		TGBattleHeroUIManager.Instance.HideFriend();
		
		TGItemSkillButtonPanel.Instance.ClearButtons();

		// 캐릭터 UI Hide
		foreach (TGBattleCharacter AFriend in TGBattle.Instance.m_allies[0].Values)
		{
			// Only ally group 0 is hidden here; every enemy is hidden in the next loop.
			AFriend.m_CharacterUI.Hide();
		}
		foreach (TGBattleCharacter AnEnemy in TGBattle.Instance.m_enemies.Values)
		{
			AnEnemy.m_CharacterUI.Hide();
		}
		
		// Zoom Out
		StartCoroutine(battle.ZoomOut(TGBattleConst.SlotCenterPosition + TGBattleConst.Instance.CameraOffset + TGBattle.Instance.SlotRoot.transform.localPosition));

		// The zoom out is started but not awaited, so the fade and cleanup run while the camera
		// moves.
		TweenAlpha.Begin(battle.SlotRoot, 0.5f, 0.0f);

		TGContinousEffectManager.Instance.ClearGroundEffect();

		TGBattle.Instance.ClearSummons();

		yield return null;
	}
	
	/// <summary>
	/// Never ends on its own. Each frame it copies this node's rotation onto SlotRoot until it is
	/// stopped by name.
	/// </summary>
	IEnumerator UpdateSlotRoot()
	{
		while(true)
		{
			TGBattle.Instance.SlotRoot.transform.rotation = this.transform.rotation;
			yield return TGUtil.WaitForEndOfFrame;
		}
	}

	/// <summary>
	/// Raid flow: no zoom or drops. The turn loop can also end when the raid manager reports the
	/// raid end.
	/// </summary>
	IEnumerator StartRaidNodeProcedure() // 점령전
	{
		TGBattle battle = TGBattle.Instance;

		TGLogHandler.DebugLog("BattleProcedure Start");

		TGBattleHeroUIManager.Instance.ShowFriend();
		yield return TGUtil.GetWaitForSeconds(1.0f);
		TGWndOpenHelper.Instance.HideNarration();
		TGBattle.Instance.ShowCharacterUI();
		yield return TGUtil.GetWaitForSeconds(TGBattleConst.Instance.BattleProcDelay_BattleStart);

		// realtimeSinceStartup is not affected by time scale, so the recorded start time ignores
		// slowdowns.
		TGRaid.raidInstance.RaidStartTime = Time.realtimeSinceStartup;
		
		if(TGRaid.raidInstance.NeedSendRaidPacket)
		{
			// The integer form of Random.Range excludes the upper bound, so the target is 0 to
			// RaidCorpsCount - 1.
			TGRaid.raidInstance.RaidBoss.SetTargetCoprsNum(UnityEngine.Random.Range(0, TGGlobal.RaidCorpsCount), true);
		}

		// Battle
		while (true)
		{
			if (battle.IsBattleOver() || TGRaidManager.Instance.IsGetRaidEnd)
			{
				yield return TGUtil.GetWaitForSeconds(TGBattleConst.Instance.BattleProcDelay_BattleEnd);
				break;
			}

			yield return StartCoroutine(battle.TurnProcedure());
		}

		TGBattleHeroUIManager.Instance.HideFriend();

		TGRaidUI.RaidInstance.HidePartyCondition();

		// Camera moves to 8 units above the usual battle focus point over 0.4 s.
		TGRaid.raidInstance.MoveCamera(TGBattleConst.SlotCenterPosition + TGBattleConst.Instance.CameraOffset + TGBattle.Instance.SlotRoot.transform.localPosition + new Vector3(0, 8.0f, 0), 0.4f);

		TweenAlpha.Begin(battle.SlotRoot, 0.5f, 0.0f);

		TGContinousEffectManager.Instance.ClearGroundEffect();

		TGBattle.Instance.ClearSummons();
	}

	IEnumerator StartPathNodeProcedure()
	{
		yield return null;
	}

	void Awake()
	{
		// Registers itself as the stage start; if several start nodes exist, the last one to run
		// Awake wins.
		if (nodeType == NodeType.StartNode)
			TGBattleStageManager.Instance.StartNode = this;

		if (!AllNodes.Contains(this))
			AllNodes.Add(this);

		cameraYAngle = 45.0f;

		// Iterates backward so RemoveAt does not shift entries that have not been checked yet.
		for ( int i =nextNodes.Count -1; i >=0; i-- )
		{
			if ( nextNodes[i] == null )
			{
				nextNodes.RemoveAt(i);
			}
		}

	}

	void OnDestroy()
	{
		if (AllNodes.Contains(this))
		{
			AllNodes.Remove(this);
		}
	}

	void Start()
	{
		if (eventObject)
		{
			// Keeps the event object's animation frozen until StartLinkedObjectEvent enables it.
			animator = eventObject.GetComponent<Animator>();
			if (animator) animator.enabled = false;
		}
	}

	/// <summary>
	/// Entry coroutine for a node. Each NodeType branch ends by handing CurStageNode to
	/// nextNodes[0].
	/// </summary>
	public IEnumerator StartNodeProcedure()
	{
		// Runs in parallel and is not awaited.
		StartCoroutine(StartLinkedObjectEvent(this));

		TGBattleStageManager stageManager = TGBattleStageManager.Instance;
		
		if (nodeType == NodeType.PathNode || nodeType == NodeType.StartNode)
		{
			yield return StartCoroutine(StartPathNodeProcedure());
			yield return StartCoroutine(MoveToNextNode());

		}
		else if (nodeType == NodeType.BattleNode)
		{
			// a. check adjust
			BattleStartAdjustCheck(stageManager.stage.Index, stageManager.CurBattleIdx);

			// The battle-start condition is awaited on the event manager's host before the battle
			// begins.
			yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(TGEventConditionBattleStart.Create(stageManager.stage.Index, stageManager.CurBattleIdx)));
			
			TGDungeonInfo.Instance.StartBattle(stageManager.CurBattleIdx);
			
			yield return StartCoroutine(StartBattleNodeProcedure());

			// b. check adjust
			BattleEndAdjustCheck(stageManager.stage.Index, stageManager.CurBattleIdx);

			// The battle-end event is skipped when the ally party is disabled.
			if(!TGBattle.Instance.IsAllyPartyDisabled())
				yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(TGEventConditionBattleEnd.Create(stageManager.stage.Index, stageManager.CurBattleIdx)));
			
			TGDungeonInfo.Instance.EndBattle(stageManager.CurBattleIdx);
			
			// Incremented before moving, so MoveToNextNode sees an index above 0 and uses the
			// screen-effect transition. After wave 0 the index is 1.
			stageManager.CurBattleIdx++;
			// Holds the transition until event playback has finished.
			while (TGEventManager.Instance.NowEventPlaying) {
				yield return TGUtil.WaitForEndOfFrame;
			}

			// No transition after the last battle of the stage.
			if (!TGBattle.Instance.IsStageOver())
			{
				yield return StartCoroutine(MoveToNextNode());


			}

			//마지막 배틀이 보스면 해당 배틀 종료 후에 스킵 되는 보스 BGM
		
			if(!TGBattle.Instance.IsAllyPartyDisabled() && stageManager.CurBattleIdx < TGBattleStageManager.Instance.stage.Battles.Battles.Count)
			{ 
				// Uses the already incremented index, so it checks the upcoming wave; the bounds
				// check above keeps it within Battles.
				if(TGBattle.Instance.IsBossBattle(stageManager.CurBattleIdx))
				{
					// UI BOSS 연출 & Boss BGM & SE
					yield return StartCoroutine(BossNotify());
				}
					
			}
			
			
		}
		else if (nodeType == NodeType.RaidNode)
		{
			yield return StartCoroutine(StartRaidNodeProcedure());
			// Raid waves also count, so the index advances here as well.
			stageManager.CurBattleIdx++;	// 점령전도 웨이브가 있다.
		}
		else if (nodeType == NodeType.WaitNode)
		{
			yield return TGUtil.GetWaitForSeconds(WaitDelay);
			yield return StartCoroutine(MoveToNextNode());
		}

		// A node with no successor leaves CurStageNode unchanged.
		if (nextNodes.Count > 0)
			stageManager.CurStageNode = nextNodes[0];

		yield return null;
	}


	/// <summary>
	/// Switches to boss music, then after 0.5 s shows the warning prefab under the battle UI for
	/// 2.5 s. The prefab's audio is set to the effect volume.
	/// </summary>
	IEnumerator BossNotify()
	{
		TGSoundManager.Instance.ChangeBGM(TGBattle.Instance.BossBGM);

		yield return TGUtil.GetWaitForSeconds(0.5f);
		TGSoundManager.Instance.PlaySound(1069,true);

		UnityEngine.GameObject battleResult = Instantiate(TGLoader.Load("UI/SpineUI/Boss_warning/Boss_warning", "prf")) as GameObject;
		battleResult.transform.parent = TGBattleUI.Instance.BattleUIRoot.transform;
		battleResult.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		battleResult.transform.localPosition = new Vector3(0, 0, -100);

		foreach(AudioSource ASource in battleResult.GetComponentsInChildren<AudioSource>())
		{
			ASource.volume = TGSoundManager.Instance.EffectVolume;
		}

		yield return new WaitForSeconds(2.5f);
		Destroy(battleResult);
	}

	/// <summary>
	/// Sends a fixed event name for specific stage and wave pairs; all other pairs send nothing.
	/// </summary>
	void BattleStartAdjustCheck(int StageIdx, int waveIdx)
	{
		//자유대륙 1-3케이브 wave[0]번 전투 시작 시 어드잡
		if (StageIdx.Equals(8000) && waveIdx.Equals(0))
		{
			TGUtil.Adjust("0158_1_battle_start");
		}
		//자유대륙 1-3케이브 wave[1]번 전투 시작 시 어드잡
		else if(StageIdx.Equals(8000) && waveIdx.Equals(1))
		{
			TGUtil.Adjust("0160_2_battle_start");
		}
		//자유대륙 1-3케이브 wave[2]번 전투 시작 시 어드잡
		else if(StageIdx.Equals(8000) && waveIdx.Equals(2))
		{
			TGUtil.Adjust("0162_3_battle_start");
		}
		//청룡성대륙 3-1유적 wave[0]번 전투 시작 시 어드잡
		else if(StageIdx.Equals(8101) && waveIdx.Equals(0))
		{
			TGUtil.Adjust("0175_1_battle_start");	
		}
		//청룡성대륙 3-1유적 wave[1]번 전투 시작 시 어드잡
		else if(StageIdx.Equals(8101) && waveIdx.Equals(1))
		{
			TGUtil.Adjust("0177_2_battle_start");	
		} 
		
	}

	/// <summary>
	/// Same pairs as BattleStartAdjustCheck, sending the matching end event name.
	/// </summary>
	void BattleEndAdjustCheck(int StageIdx, int waveIdx)
	{
		//자유대륙 1-3케이브 wave[0]번 전투 완료 시 어드잡
		if (StageIdx.Equals(8000) && waveIdx.Equals(0))
		{
			TGUtil.Adjust("0159_1_battle_end");
		}
		//자유대륙 1-3케이브 wave[1]번 전투 완료 시 어드잡
		else if(StageIdx.Equals(8000) && waveIdx.Equals(1))
		{
			TGUtil.Adjust("0161_2_battle_end");
		}
		//자유대륙 1-3케이브 wave[2]번 전투 완료 시 어드잡
		else if(StageIdx.Equals(8000) && waveIdx.Equals(2))
		{
			TGUtil.Adjust("0163_3_battle_end");	
		}
		//청룡성대륙 3-1유적 wave[0]번 전투 완료 시 어드잡
		else if(StageIdx.Equals(8101) && waveIdx.Equals(0))
		{
			TGUtil.Adjust("0176_1_battle_end");
		}
		//청룡성대륙 3-1유적 wave[1]번 전투 완료 시 어드잡
		else if(StageIdx.Equals(8101) && waveIdx.Equals(1))
		{
			TGUtil.Adjust("0178_2_battle_end");	
		}
	}

	/// <summary>
	/// When CurBattleIdx &gt; 0, the party changes place behind a screen effect. Otherwise (the
	/// first move) it travels along the path with tweens.
	/// </summary>
	public IEnumerator MoveToNextNode()
	{
		TGBattleStageManager stageManager = TGBattleStageManager.Instance;
		if (stageManager.CurBattleIdx > 0) {
			

			// Dissolve or RadialBlur
			Vector3 CurPosition = this.transform.position;
			Vector3 DestPosition = Vector3.zero;

			// The integer Random.Range gives 0 or 1. RadialBlurEffect gets its own handling, and
			// any other value takes the dissolve path.
			E_TGSceneEffectType effectType = (E_TGSceneEffectType)UnityEngine.Random.Range(0, 2);
			if (nextNodes.Count > 0)
			{
				DestPosition = nextNodes[0].transform.position;
				Vector3 dir = (DestPosition - CurPosition).normalized;
				// Targets lie beyond the next node: from (0,0,0) to (10,0,0) the direction is
				// (1,0,0), so SlotRoot is set at (110,0,0) and allies head that way.
				TGBattle.Instance.SlotRoot.transform.position = DestPosition + (dir * 100);
				// 위치 정보 마지막으로 옮겨지는 곳으로 지정
				foreach (KeyValuePair<TGSlotPosition, TGBattleCharacter> c in TGBattle.Instance.m_allies[0])
				{
					c.Value.pathNodes.Add(TGBattleSlotManager.Instance.GetSlotPos(c.Value.SlotPosition));
				}

				// With radial blur, allies move for only 0.3 s and their paths are cleared before
				// the effect plays.
				if (effectType == E_TGSceneEffectType.RadialBlurEffect)
				{
					// 캐릭터 움직임
					TGBattle.Instance.StartCoroutine("StartUpdateCharacterPosition");
					yield return TGUtil.GetWaitForSeconds(0.3f);					//대기 시간 0.3 sec
					TGBattle.Instance.StopCoroutine("StartUpdateCharacterPosition");
					foreach (KeyValuePair<TGSlotPosition, TGBattleCharacter> c in TGBattle.Instance.m_allies[0])
					{
						c.Value.pathNodes.Clear();
					}
				}
				else
				{
					// 캐릭터가 움직이는 도중에 화면효과 해제
					TGBattle.Instance.StartCoroutine("StartUpdateCharacterPosition");
				}
			}
			else
			{
				DestPosition = this.transform.position;
				// With no successor the party stays here, and this node's enemies are forced to
				// walk in.
				enemyEnterType = eEnemyEnterType.EnemyMove; // 보스는 무조건 이동
			}

			if (effectType == E_TGSceneEffectType.RadialBlurEffect)
				yield return TGSceneEffectManager.Instance.StartCoroutine(TGSceneEffectManager.Instance.StartRadialBlurEffectRoutine(0.7f));
			else
			{
				// With dissolve, allies keep moving through the 0.7 s effect and are stopped only
				// afterward.
				yield return TGSceneEffectManager.Instance.StartCoroutine(TGSceneEffectManager.Instance.StartDissolveEffectRoutine(0.7f));
				TGBattle.Instance.StopCoroutine("StartUpdateCharacterPosition");
				foreach (KeyValuePair<TGSlotPosition, TGBattleCharacter> c in TGBattle.Instance.m_allies[0])
				{
					c.Value.pathNodes.Clear();
				}
			}

			// 적 생성
			yield return StartCoroutine(CreateAIParty(true, 0.5f));

			// Enemies are created ahead before the effect is stopped, so they are in place when
			// the screen clears.
			TGSceneEffectManager.Instance.Stop();

			if (nextNodes.Count > 0)
			{
				// Allies snap to slots 5 units short of the destination and then walk the rest.
				// From (0,0,0) to (10,0,0), SlotRoot goes to (5,0,0) for the snap, then to
				// (10,0,0) for the targets.
				TGBattle.Instance.StartCoroutine("StartUpdateCharacterPosition");				// 강제 배틀위치 이동 동작 활성화
				TGBattle.Instance.BattleCamera.transform.parent.position = DestPosition + TGBattleConst.SlotCenterPosition + TGBattleConst.Instance.CameraOffset;
				Vector3 Dir = (DestPosition - this.transform.position).normalized;
				TGBattle.Instance.SlotRoot.transform.position = DestPosition - (Dir * 5f);		// 배틀 위치 0으로 이동해야할 곳의 임의 위치 설정
				// This loop covers every ally group, unlike the earlier loops, which use only
				// group 0.
				for (int i = 0; i < TGBattle.Instance.m_allies.Count; ++i)						// 위치 정보 강제 계산(캐릭터 순간이동 하듯이)
				{
					foreach (KeyValuePair<TGSlotPosition, TGBattleCharacter> c in TGBattle.Instance.m_allies[i])
					{
						c.Value.transform.position = TGBattleSlotManager.Instance.GetSlotPos(c.Value.SlotPosition);
					}
				}
				TGBattle.Instance.SlotRoot.transform.position = DestPosition;					// 배틀 위치 0번째와 일치시키기
				for (int i = 0; i < TGBattle.Instance.m_allies.Count; ++i)						// 위치 정보 마지막으로 옮겨지는 곳으로 지정
				{
					foreach (KeyValuePair<TGSlotPosition, TGBattleCharacter> c in TGBattle.Instance.m_allies[i])
					{
						c.Value.pathNodes.Add(TGBattleSlotManager.Instance.GetSlotPos(c.Value.SlotPosition));
					}
				}

				// 캐릭터 움직임
				yield return StartCoroutine(CheckAllAllyMoveFinished());
			}
		} else {
			// First move of the stage, with CurBattleIdx 0.
			if (nextNodes.Count > 0) {
				float angle = 0f;
				TGStageNode curNode = this;
				
				// 배틀 위치 0번째와 일치시키기
				Vector3 oriSlotPosition = curNode.transform.position;
				Quaternion oriSlotQuat = TGBattle.Instance.SlotRoot.transform.rotation;

				Vector3 curPosition = curNode.transform.position;
				Vector3 nextPosition = curNode.nextNodes[0].transform.position;

				//이사 시간 계산
				float calcDuration = Vector3.Distance(curPosition, nextPosition) / TGBattleConst.Instance.MoveSpeed;

				// && binds tighter than ||, so this runs when passedNode is empty or when this
				// node is neither a PathNode nor a StartNode.
				if (stageManager.passedNode.Count == 0 || nodeType != NodeType.PathNode && nodeType != NodeType.StartNode) {
					yield return TGUtil.GetWaitForSeconds(0.5f);					//대기 시간 0.5 sec

					do {
						// 회전 대각선 적용
						curPosition = curNode.transform.position;
						nextPosition = curNode.nextNodes[0].transform.position;

						Vector3 dir = (nextPosition - curPosition);
						dir.y = 0;
						dir.Normalize();
						// Atan2(-z, x) turns SlotRoot's local +X toward the direction of travel.
						// For example, dir (0,0,1) gives -90 degrees.
						angle = Mathf.Atan2(-dir.z, dir.x);
						Quaternion slotQuat = Quaternion.Euler(0, angle * Mathf.Rad2Deg, 0);
						TGBattle.Instance.SlotRoot.transform.rotation = slotQuat;
						TGBattle.Instance.SlotRoot.transform.position = nextPosition;
						// 위치 정보 마지막으로 옮겨지는 곳으로 지정
						foreach (TGBattleCharacter Character in TGBattle.Instance.m_allies[0].Values) {
							// One waypoint per slot is added at each node, so allies follow every
							// corner up to the first node of another type.
							Character.pathNodes.Add(TGBattleSlotManager.Instance.GetSlotPos(Character.SlotPosition));
						}

						curNode = curNode.nextNodes[0];
					} while (curNode.nodeType == NodeType.PathNode || curNode.nodeType == NodeType.StartNode);

					// 배틀 위치 0번째와 일치시키기
					TGBattle.Instance.SlotRoot.transform.position = oriSlotPosition;
					TGBattle.Instance.SlotRoot.transform.rotation = oriSlotQuat;

					curNode = this;
					curNode = curNode.nextNodes[0];
					while (curNode.nodeType == NodeType.PathNode || curNode.nodeType == NodeType.StartNode) {
						curNode = curNode.nextNodes[0];
					}

					// The camera targets the first node past the path chain, but calcDuration
					// covers only the first leg, scaled by CameraMoveScale.
					curNode.cameraYAngle = 45f;
					Vector3 CameraDir = TGBattle.Instance.BattleCamera.transform.parent.eulerAngles;
					Quaternion cameraQuat = Quaternion.Euler(CameraDir.x, curNode.cameraYAngle, TGBattle.Instance.BattleCamera.transform.parent.eulerAngles.z);
					UITweener tweener = TweenRotation.Begin(TGBattle.Instance.BattleCamera.transform.parent.gameObject, calcDuration * CameraMoveScale, cameraQuat);
					tweener.ignoreTimeScale = false;
					tweener.animationCurve = this.CameraTransitionCurve;
					tweener = TweenPosition.Begin(TGBattle.Instance.BattleCamera.transform.parent.gameObject, calcDuration * CameraMoveScale, curNode.transform.position + TGBattleConst.SlotCenterPosition + TGBattleConst.Instance.CameraOffset);
					((TweenPosition)tweener).worldSpace = true;
					tweener.ignoreTimeScale = false;
					tweener.animationCurve = this.CameraTransitionCurve;

					TGBattle.Instance.StartCoroutine("StartUpdateCharacterPosition");
				}

				// SlotRoot itself is tweened only to the immediate next node; when nextNodes[0] is
				// a path node, its own procedure continues the walk.
				curNode = this;
				
				// 회전 대각선 적용
				Vector3 CurPosition = curNode.transform.position;
				Vector3 NextPosition = curNode.nextNodes[0].transform.position;
				
				//이사 시간 계산
				calcDuration = Vector3.Distance(CurPosition, NextPosition) / (TGBattleConst.Instance.MoveSpeed * curNode.moveScale);
				
				Vector3 dir1 = (NextPosition - CurPosition);
				dir1.y = 0;
				dir1.Normalize();
				angle = Mathf.Atan2(-dir1.z, dir1.x);
				Quaternion quat = Quaternion.Euler(0, angle * Mathf.Rad2Deg, 0);
				UITweener tweener1 = TweenRotation.Begin(TGBattle.Instance.SlotRoot, calcDuration, quat);
				tweener1.ignoreTimeScale = false;
				tweener1 = TweenPosition.Begin(TGBattle.Instance.SlotRoot, calcDuration, NextPosition);
				tweener1.ignoreTimeScale = false;

				yield return TGUtil.GetWaitForSeconds(calcDuration);
				// Allies are waited for only when the next node is a stop point rather than a path
				// node.
				if (nextNodes[0].nodeType != NodeType.PathNode && nextNodes[0].nodeType != NodeType.StartNode) {
					yield return StartCoroutine(CheckAllAllyMoveFinished());
				}
			}
			else
			{
				enemyEnterType = eEnemyEnterType.EnemyMove;   // 보스는 무조건 이동
			}
		}
	}

	/// <summary>
	/// Checks once per frame until every group-0 ally's pathNodes list is empty, then stops the
	/// position update and plays the idle animation.
	/// </summary>
	IEnumerator CheckAllAllyMoveFinished()
	{
		while (true)
		{
			bool canProceed = true;
			foreach (TGBattleCharacter Character in TGBattle.Instance.m_allies[0].Values)
			{
				if (Character.pathNodes.Count > 0)
				{
					canProceed = false;
					break;
				}
			}

			if (canProceed)
				break;

			yield return TGUtil.WaitForEndOfFrame;
		}
		TGBattle.Instance.StopCoroutine("StartUpdateCharacterPosition");
		foreach (TGBattleCharacter Character in TGBattle.Instance.m_allies[0].Values)
		{
			Character.PlayAnimation(Character.GetIdleName(), true);
		}
	}

	IEnumerator StartLinkedObjectEvent(TGStageNode node)
	{
		// With a delay of 0 or less, the Animator is enabled in the first frame.
		if (node.eventDelay > 0)
		{
			yield return TGUtil.GetWaitForSeconds(node.eventDelay);
		}
		if (node.animator) node.animator.enabled = true;
		yield return null;
	}

	/// <summary>
	/// Temporarily turns SlotRoot toward the first BattleNode ahead, facing the leg from the node
	/// before it, creates enemies there, and then restores SlotRoot. With checkNextNode true, the
	/// search starts at nextNodes[0] instead of this node.
	/// </summary>
	private IEnumerator CreateAIParty(bool checkNextNode, float duration)
	{
		// 적군이 등장할 위치가 결정될때까지 진행방향을 추출해서 회전을 시킨다.
		TGStageNode firstBattle = this;
		TGStageNode beforeNode = this;
		Vector3 oriPosition = TGBattle.Instance.SlotRoot.transform.position;
		Quaternion oriRotation = TGBattle.Instance.SlotRoot.transform.rotation;
		if (nextNodes.Count > 0) {
			if (checkNextNode) {
				firstBattle = firstBattle.nextNodes [0];
			}
			while (firstBattle.nodeType != NodeType.BattleNode) {
				beforeNode = firstBattle;
				firstBattle = firstBattle.nextNodes [0];
			}
			Vector3 curPosition = beforeNode.transform.position;
			Vector3 nextPosition = firstBattle.transform.position;
			Vector3 dir = (nextPosition - curPosition);
			dir.y = 0;
			dir.Normalize();
			float angle = Mathf.Atan2(-dir.z, dir.x);
			Quaternion slotQuat = Quaternion.Euler(0, angle * Mathf.Rad2Deg, 0);
			TGBattle.Instance.SlotRoot.transform.rotation = slotQuat;
			TGBattle.Instance.SlotRoot.transform.position = firstBattle.transform.position;
		}
		// EnemyStay creates the party at distance 0. MoveTogether creates it at the enter distance
		// and starts the cut scene without waiting, only when nextNodes[0] is also MoveTogether.
		// Other types create nothing here.
		if (firstBattle.enemyEnterType == eEnemyEnterType.EnemyStay) {
			yield return TGBattle.Instance.StartCoroutine(TGBattle.Instance.CreateAIParty(0f));
		} else if (firstBattle.enemyEnterType == eEnemyEnterType.MoveTogether) {
			yield return TGBattle.Instance.StartCoroutine(TGBattle.Instance.CreateAIParty(TGBattleConst.Instance.AIPartyEnterDistance));
			yield return TGUtil.WaitForEndOfFrame;
			if (nextNodes [0].enemyEnterType == eEnemyEnterType.MoveTogether) {
				TGBattle.Instance.StartCoroutine(TGBattle.Instance.StartAIPartyEnterCutScene(duration));
			}
		}
		// Restores the position and rotation saved on entry, so the calling transition is
		// unaffected.
		TGBattle.Instance.SlotRoot.transform.rotation = oriRotation;
		TGBattle.Instance.SlotRoot.transform.position = oriPosition;
	}
}
