/*
 * Runs a multi-player raid battle on top of TGBattle. OnAwake and SetRaidCamera set up a per-seat
 * rotating camera. LoadAndSetValues, Loading and CreateCharacters then load the stage, every
 * corps' heroes and the boss party. StageProcedure drives the match through a ready handshake, the
 * node loop, the end request and the result screens. Only the client for which NeedControlBattle
 * is true runs TurnProcedure and phase changes. It broadcasts gauges, phases, action time and
 * skill results, and OnRelayPacket replays those messages on the other clients. Shared state such
 * as UltiGauges, StackDamages, ReservedTargets, the phase index and the TGRaidManager ready list
 * must stay in step across clients.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using static TGEnums;
using RalnoNor;
using UnityEngine;

internal class TGRaid : TGBattle
{
	/// <summary>
	/// Reasons for pausing the raid clock; each value is used as a bit position in
	/// ToggleRaidTimeValue.
	/// </summary>
	public enum ToggleRaidTimeType
	{
		POOR_CONNECTION,
		USE_ULTI
	}

	[NonSerialized]
	[HideInInspector]
	public int OriGold;

	[NonSerialized]
	[HideInInspector]
	public int OriSpirit;

	[NonSerialized]
	[HideInInspector]
	public int OriStone;

	private bool CameraOptShowAllParty;

	[NonSerialized]
	[HideInInspector]
	public bool OnDuringBattle;

	/// <summary>
	/// Pivot object inserted above the battle camera so the whole view can be turned to match the
	/// local player's seat.
	/// </summary>
	private GameObject RotationCamera;

	[NonSerialized]
	[HideInInspector]
	public TGBossadjsTable.BossAdj RaidBossAdj;

	[NonSerialized]
	[HideInInspector]
	public TGBattleCharacter RaidBoss;

	[NonSerialized]
	[HideInInspector]
	public int CurrentPhase;

	public Transform RaidAggressive;

	[HideInInspector]
	public bool isRaidStart;

	/// <summary>
	/// Yaw in degrees for RotationCamera. It stays 0 for seat 0, because SetCameraRotation assigns
	/// it only for seats 1 to 3.
	/// </summary>
	private int rotation;

	[NonSerialized]
	[HideInInspector]
	public float RaidStartTime;

	/// <summary>
	/// Bit set of active ToggleRaidTimeType flags. Any non-zero value makes OnUpdate add to
	/// StoppedRaidTime.
	/// </summary>
	private int ToggleRaidTimeValue;

	[NonSerialized]
	[HideInInspector]
	public string RaidGetItem = string.Empty;

	[NonSerialized]
	[HideInInspector]
	public string RaidGetChar = string.Empty;

	/// <summary>
	/// Accumulated damage dealt to non-friendly characters, one entry per corps. LoadAndSetValues
	/// resets it to RaidCorpsCount zeros, and relay code 201 and the rank methods index it by corps
	/// number.
	/// </summary>
	[NonSerialized]
	[HideInInspector]
	public List<int> StackDamages = new List<int>();

	/// <summary>
	/// Camera local z at normal zoom; CloseDown divides it by closeUpValue.
	/// </summary>
	private float RaidZoomInZ = -200f;

	/// <summary>
	/// Camera local z used by CloseUp, also divided by closeUpValue.
	/// </summary>
	private float RaidCloseUpZ = -140f;

	private float CameraXOffset = 11f;

	/// <summary>
	/// Seconds the raid clock has been paused. It is subtracted from real elapsed time when
	/// TurnProcedure checks the time-based final phase.
	/// </summary>
	public float StoppedRaidTime { get; private set; }

	/// <summary>
	/// Weak handle, so the static accessor does not keep a destroyed raid alive; raidInstance then
	/// yields null.
	/// </summary>
	protected static WeakReference s_raidInstance = new WeakReference(null);

	[NonSerialized]
	[HideInInspector]
	public int[] UltiGauges = new int[TGGlobal.RaidCorpsCount];

	[NonSerialized]
	[HideInInspector]
	public TGBattleCharacter[] ReservedTargets = new TGBattleCharacter[TGGlobal.RaidCorpsCount];

	public static TGRaid raidInstance
	{
		get
		{
			return (TGRaid)s_raidInstance.Target;
		}
	}

	/// <summary>
	/// Stores a corps' ultimate gauge clamped into 0..MaxUltiGauges[InCorpsNum]; for example, with
	/// a max of 100 an input of 130 is stored as 100 and -5 as 0. The controlling client then
	/// relays the argument as passed, and other clients update the on-screen gauge only when the
	/// corps is their own seat.
	/// </summary>
	public void SetUltiGauge(int InCorpsNum, int InUltigauge)
	{
		UltiGauges[InCorpsNum] = InUltigauge;
		UltiGauges[InCorpsNum] = Mathf.Min(TGRaidManager.Instance.MaxUltiGauges[InCorpsNum], Mathf.Max(0, UltiGauges[InCorpsNum]));
		// The controlling client owns every gauge, so it broadcasts changes instead of touching
		// its own UI here.
		if (NeedControlBattle)
		{
			if (NeedSendRaidPacket)
			{
				TGRaidManager.Instance.ReqC2CSendRelaySyncUltiGuage(InCorpsNum, InUltigauge);
			}
		}
		else if (InCorpsNum == TGRaidManager.Instance.RaidRoomSlotIdx)
		{
			base.UltiGauge = InUltigauge;
			TGUltiGauge.Instance.SetGauge(base.UltiGauge);
		}
	}

	/// <summary>
	/// Registers the static instance before base.OnAwake, so raidInstance already resolves while
	/// the base setup runs.
	/// </summary>
	public override void OnAwake()
	{
		s_raidInstance.Target = this;
		base.BattleMode = BattleModeEnum.BM_RAID;
		base.OnAwake();
		for (int i = 0; i < UltiGauges.Length; i++)
		{
			UltiGauges[i] = 0;
		}
		// The aggro indicator starts hidden and is shown only by SetAggressivePosition.
		RaidAggressive.gameObject.SetActive(false);
		SetRaidCamera();
		// Lowers the skinned bone count and the texture LOD cap for the raid. DoDestroy restores 3
		// and 0, so the two methods must stay paired.
		Spine.SkinnedMeshAttachment.SkinnedBoneCount = 1;
		TGQualitySelector.Instance.SetMaxTexLOD(2);
	}

	public override void DoDestroy()
	{
		base.DoDestroy();
		Spine.SkinnedMeshAttachment.SkinnedBoneCount = 3;
		TGQualitySelector.Instance.SetMaxTexLOD(0);
	}

	/// <summary>
	/// Perspective camera with a narrow field of view; its local z is later moved by CloseUp and
	/// CloseDown while x keeps CameraXOffset.
	/// </summary>
	public override void SetCamera()
	{
		BattleCamera.orthographic = false;
		BattleCamera.fieldOfView = 10f;
		BattleCamera.farClipPlane = 400f;
		BattleCamera.nearClipPlane = 100f;
		BattleCamera.transform.localRotation = Quaternion.identity;
		BattleCamera.transform.localPosition = new Vector3(CameraXOffset, 0f, RaidZoomInZ);
	}

	/// <summary>
	/// Calls UpdateSprite on every ally in every corps, so sprites follow a change in camera
	/// orientation.
	/// </summary>
	private void CameraUpdated()
	{
		for (int i = 0; i < m_allies.Count; i++)
		{
			Dictionary<TGSlotPosition, TGBattleCharacter>.Enumerator allyEnumerator = m_allies[i].GetEnumerator();
			while (allyEnumerator.MoveNext())
			{
				allyEnumerator.Current.Value.UpdateSprite();
			}
		}
	}

	/// <summary>
	/// Reparents the child named BattleCamera under a new RotationCamera at this object's origin.
	/// Rotating that pivot then turns the view to the local seat. Afterwards the camera's parent is
	/// the pivot, which MoveCamera, CloseUp and Loading move.
	/// </summary>
	private void SetRaidCamera()
	{
		RotationCamera = new GameObject("RotationCamera");
		RotationCamera.transform.parent = base.transform;
		RotationCamera.transform.localPosition = Vector3.zero;
		RotationCamera.transform.localScale = Vector3.one;
		TGUtil.GetChild(base.transform, "BattleCamera").transform.SetParent(RotationCamera.transform);
		SetCameraRotation(TGRaidManager.Instance.RaidRoomSlotIdx);
		CameraUpdated();
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		// Time is counted only while at least one pause flag is set, and unscaled time is used so
		// slow motion does not shrink the pause.
		if (ToggleRaidTimeValue > 0)
		{
			StoppedRaidTime += Time.unscaledDeltaTime;
		}
	}

	/// <summary>
	/// Maps seat index to yaw: 1 to 90, 2 to 270, 3 to 180. Any other index keeps the previous
	/// rotation value, so seat 0 stays at 0.
	/// </summary>
	private void SetCameraRotation(int slotIndex)
	{
		switch (slotIndex)
		{
		case 1:
			rotation = 90;
			break;
		case 2:
			rotation = 270;
			break;
		case 3:
			rotation = 180;
			break;
		}
		RotationCamera.transform.localRotation = Quaternion.Euler(new Vector3(0f, rotation, 0f));
	}

	/// <summary>
	/// Re-applies the stored seat yaw, for example after something else has overwritten the pivot's
	/// rotation.
	/// </summary>
	public void SetRotation()
	{
		RotationCamera.transform.localRotation = Quaternion.Euler(new Vector3(0f, rotation, 0f));
	}

	public Vector3 GetDefaultCameraPos()
	{
		return new Vector3(-10.8f, -1.9f, 16.2f);
	}

	/// <summary>
	/// Flips between a raised view centred on all party slots (8 units above slot centre plus
	/// offsets) and the fixed default position, tweening over ZoomOutTime.
	/// </summary>
	public void ToggleCamera()
	{
		CameraOptShowAllParty = !CameraOptShowAllParty;
		if (CameraOptShowAllParty)
		{
			MoveCamera(TGBattleConst.SlotCenterPosition + TGBattleConst.Instance.CameraOffset + TGBattle.Instance.SlotRoot.transform.localPosition + new Vector3(0f, 8f, 0f), TGBattleConst.Instance.ZoomOutTime);
		}
		else
		{
			MoveCamera(raidInstance.GetDefaultCameraPos(), TGBattleConst.Instance.ZoomOutTime);
		}
	}

	/// <summary>
	/// Prepares a fresh raid: zeroes StackDamages for every corps, picks the stage by StageID and
	/// runs Loading. Base effects are preloaded only after Loading finishes.
	/// </summary>
	public override IEnumerator LoadAndSetValues()
	{
		StackDamages.Clear();
		for (int j = 0; j < TGGlobal.RaidCorpsCount; j++)
		{
			StackDamages.Add(0);
		}
		TGBattleStageManager.Instance.stage = TGStagesTable.Instance.GetStage(TGMasterLocationInfo.Instance.StageID);
		yield return TGUtil.WaitForEndOfFrame;
		yield return StartCoroutine(Loading());
		PreLoadBaseEffects();
		yield return TGUtil.WaitForEndOfFrame;
	}

	public override IEnumerator OnIntroAnimStart()
	{
		yield break;
	}

	/// <summary>
	/// Snaps the camera to the default position with a zero-length tween once the intro ends.
	/// </summary>
	public override IEnumerator OnIntroAnimEnd()
	{
		MoveCamera(GetDefaultCameraPos(), 0f);
		yield break;
	}

	public override TGBattleCharacter GetReservedTarget(int CorpsNum)
	{
		return ReservedTargets[CorpsNum];
	}

	public override void SetReservedTarget(int CorpsNum, TGBattleCharacter target)
	{
		ReservedTargets[CorpsNum] = target;
	}

	/// <summary>
	/// Clears a corps' reservation. The target marker effect is destroyed only when the corps is
	/// the local seat, because only that seat's marker is shown.
	/// </summary>
	public override void RemoveReservedTarget(int CorpsNum)
	{
		SetReservedTarget(CorpsNum, null);
		if (CorpsNum == TGRaidManager.Instance.RaidRoomSlotIdx)
		{
			if (TargetEffect != null)
			{
				UnityEngine.Object.Destroy(TargetEffect);
			}
			TargetEffect = null;
		}
	}

	/// <summary>
	/// Loads the stage, slot colliders and the character and UI prefabs, reporting progress both to
	/// the loading bar and to the raid room. It then places slots and camera at the stage node,
	/// runs any stage event, finds the boss adjustment and creates both parties. RaidBossAdj must
	/// be set before CreateAIParty, because LoadingAIResources reads it to preload phase summons.
	/// </summary>
	public override IEnumerator Loading()
	{
		PreLoadRoot = new GameObject("PreLoadObjects");
		TGUtil.ResetGlobalShaderProp(Color.white);
		yield return StartCoroutine(TGBattleStageManager.Instance.InitDungeon());
		TGUIWndScrLoading.Instance.SetProgress(0.4f);
		TGRaidManager.Instance.ReqNoticeLoadingProgress(0.3f);
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Battle/BattleSlot", "prf"));
		GameObject SlotPrefab = TGLoader.Load("TogData/Battle/BattleSlot", "prf") as GameObject;
		TGBattleSlotManager.Instance.AddSlotColliders(SlotPrefab, SlotRoot);
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Battle/BattleCharacter", "prf"));
		CharacterPrefab = TGLoader.Load("TogData/Battle/BattleCharacter", "prf") as GameObject;
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/Battle/UIWiz_BattleCharacterUI", "prf"));
		CharacterUIPrefab = TGLoader.Load("UI/Battle/UIWiz_BattleCharacterUI", "prf") as GameObject;
		TGUIWndScrLoading.Instance.SetProgress(0.61f);
		TGRaidManager.Instance.ReqNoticeLoadingProgress(0.5f);
		SlotRoot.transform.position = TGBattleStageManager.Instance.GetCurrentStagePos();
		// Moves the camera's parent pivot to the stage position plus the camera offset and keeps
		// its x/z tilt while taking the stage node's yaw.
		BattleCamera.transform.parent.position = TGBattleStageManager.Instance.GetCurrentStagePos() + TGBattleConst.Instance.CameraOffset;
		Quaternion curRotation = BattleCamera.transform.parent.localRotation;
		BattleCamera.transform.parent.localRotation = Quaternion.Euler(curRotation.eulerAngles.x, TGBattleStageManager.Instance.CurStageNode.cameraYAngle, curRotation.eulerAngles.z);
		PartyFormation = TGFormationsTable.Instance.GetFormation(TGMasterInfos.Instance.GetPartyInfo(TGMasterInfos.Instance.CurrentRaidParty).PartyFormation);
		TGLogHandler.DebugLog("DungenProcedure Start");
		// Slots start fully transparent.
		TweenAlpha.Begin(SlotRoot, 0f, 0f);
		IsSetForceAuto = false;
		IsForceAuto = false;
		TGEventActor eventActor = TGEventManager.Instance.GetEventActor(TGEventActor.EventActorType.Stage, TGEventActor.ComposeKey(TGMasterLocationInfo.Instance.StageID, 0));
		if (eventActor != null)
		{
			StageEventActor = new TGStageEventActor();
			StageEventActor.EventActor = eventActor;
			eventActor.EventActorInterface = StageEventActor;
			yield return StartCoroutine(eventActor.ProcessEvent());
		}
		TGBattleStageManager stageManager = TGBattleStageManager.Instance;
		// Looks for a positive character id with a BossAdj index in the current battle's AI grid.
		// The break leaves only the column loop, so a match in a later row replaces one found in
		// an earlier row.
		for (int row = 0; row < stageManager.stage.Battles.Battles[stageManager.CurBattleIdx].AIParty.Rows.Count; row++)
		{
			for (int col = 0; col < stageManager.stage.Battles.Battles[stageManager.CurBattleIdx].AIParty.Rows[row].Cols.Count; col++)
			{
				TGStagesTable.Stage.sBattles.sBattle.sAIParty.sRow.sCol colData = stageManager.stage.Battles.Battles[stageManager.CurBattleIdx].AIParty.Rows[row].Cols[col];
				int charID = colData.Value;
				if ((charID > 0) && colData.BossAdj != -1)
				{
					RaidBossAdj = TGBossadjsTable.Instance.GetBossAdj(colData.BossAdj);
					break;
				}
			}
		}
		yield return StartCoroutine(CreateCharacters(true));
		yield return StartCoroutine(TGBattle.Instance.CreateAIParty(0f));
		yield return TGUtil.WaitForEndOfFrame;
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/Battle/StageStartNotify/StageStartNotify", "prf"));
		StageStartNotify = UnityEngine.Object.Instantiate(TGLoader.Load("UI/Battle/StageStartNotify/StageStartNotify", "prf")) as GameObject;
		StageStartNotify.SetActive(false);
		TGBattleHeroUIManager.Instance.Initialize();
	}

	/// <summary>
	/// Spawns the heroes of every corps. Each corps uses its own formation, falling back to
	/// DefaultSingleFormation, and its heroes go into the slots of that corps' battle location.
	/// </summary>
	public override IEnumerator CreateCharacters(bool needPreloadObjects)
	{
		TGRaidManager RaidManager = TGRaidManager.Instance;
		for (int corpsNum = 0; corpsNum < TGGlobal.RaidCorpsCount; corpsNum++)
		{
			// Chooses back-facing assets by seat. Seat 0 uses them for even corps, seat 3 for odd
			// corps, seat 1 for every corps except 2 and 3, and seat 2 only for corps 2 and 3.
			bool isUseBackAsset = false;
			if (TGRaidManager.Instance.RaidRoomSlotIdx == 0)
			{
				isUseBackAsset = corpsNum % 2 == 0;
			}
			else if (TGRaidManager.Instance.RaidRoomSlotIdx == 1)
			{
				if (corpsNum == 2 || corpsNum == 3)
				{
					isUseBackAsset = false;
				}
				else
				{
					isUseBackAsset = true;
				}
			}
			else if (TGRaidManager.Instance.RaidRoomSlotIdx == 2)
			{
				if (corpsNum == 2 || corpsNum == 3)
				{
					isUseBackAsset = true;
				}
				else
				{
					isUseBackAsset = false;
				}
			}
			else if (TGRaidManager.Instance.RaidRoomSlotIdx == 3)
			{
				isUseBackAsset = corpsNum % 2 == 1;
			}
			if (TGSceneManager.Instance != null)
			{
				RalnoNor.PartyInfo partyInfo = RaidManager.CorpsDatas[corpsNum];
				TGFormationsTable.Formation formation = TGFormationsTable.Instance.GetFormation(partyInfo.formation.formation);
				if (formation == null)
				{
					formation = TGFormationsTable.Instance.GetFormation(TGGlobal.DefaultSingleFormation);
				}
				int memberIndex = 0;
				for (int i = 0; i < formation.Rows.Count; i++)
				{
					for (int j = 0; j < formation.Rows[i].Cols.Count; j++)
					{
						// Progress restarts at 0.61 for each corps and rises 0.03 per formation
						// cell; for example, memberIndex 3 shows 0.70.
						TGUIWndScrLoading.Instance.SetProgress(0.61f + (float)memberIndex * 0.03f);
						yield return TGUtil.WaitForEndOfFrame;
						// Empty or friend cells do not consume a hero entry, so memberIndex counts
						// only playable cells, including heroes whose index is -1.
						if (formation.Rows[i].Cols[j].Job == CharFormationTypes.None || formation.Rows[i].Cols[j].IsFriend)
						{
							continue;
						}
						if (partyInfo.heros[memberIndex].characterindex != -1)
						{
							TGCharsTable.Character charTable = TGCharsTable.Instance.GetCharacter(partyInfo.heros[memberIndex].characterindex);
							if (charTable == null)
							{
								continue;
							}
							TGCharprefabsTable.CharPrefab CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(charTable.CharPrefab);
							yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadCharacterData(CharPrefabTable, true, isUseBackAsset));
							// The slot index is row * PartyColNum + column inside this corps'
							// location.
							TGBattleCharacter character = CreateOtherCorpsNum(TGBattleSlotManager.Instance.GetSlotByIndex((TGSlotPosition.BattleLocation)corpsNum, i * TGGlobal.PartyColNum + j), new TGCharacterInfo(partyInfo.heros[memberIndex], corpsNum), corpsNum);
							if ((bool)character)
							{
								yield return character.LoadMorphData();
							}
						}
						memberIndex++;
					}
				}
			}
		}
		TGRaidManager.Instance.ReqNoticeLoadingProgress(0.8f);
		yield break;
	}

	/// <summary>
	/// Instantiates a friendly battle character for the given corps and slot, builds its sprite,
	/// skills and UI, and registers it with the slot manager and m_allies[corpsNum].
	/// </summary>
	public TGBattleCharacter CreateOtherCorpsNum(TGSlotPosition slotIdx, TGCharacterInfo charInfo, int corpsNum)
	{
		TGBattleCharacter character = UnityEngine.Object.Instantiate(CharacterPrefab).GetComponent<TGBattleCharacter>();
		character.IsFriendly = true;
		character._SlotPosition = slotIdx;
		character.CorpsNum = corpsNum;
		character.SetCharInfo(charInfo);
		character.CharacterTable = TGCharsTable.Instance.GetCharacter(charInfo.CharacterID);
		character.CreateSprite(true);
		character.CreateSkills();
		GameObject characterUIObject = UnityEngine.Object.Instantiate(CharacterUIPrefab);
		characterUIObject.transform.localScale = Vector3.one;
		character.m_CharacterUI = characterUIObject.GetComponent<TGBattleCharacterUI>();
		character.m_CharacterUI.gameObject.transform.parent = TGBattleUI.Instance.BattleUIRoot.transform;
		character.m_CharacterUI.gameObject.transform.localScale = Vector3.one;
		// Parks the UI far to the side until the character UI positions it.
		character.m_CharacterUI.gameObject.transform.localPosition = new Vector3(10000f, 0f, 0f);
		character.m_CharacterUI.SetCharacterInfo(character, false);
		character.transform.parent = TGBattle.Instance.CharacterRoot.transform;
		Vector3 slotPos = TGBattleSlotManager.Instance.GetSlotPos(character._SlotPosition);
		character.Position = slotPos;
		// Pads m_allies with empty dictionaries so m_allies[corpsNum] exists even when corps are
		// created out of order.
		for (int i = m_allies.Count; i <= corpsNum; i++)
		{
			m_allies.Add(new Dictionary<TGSlotPosition, TGBattleCharacter>());
		}
		// Dictionary.Add throws if the slot already holds a character in this corps.
		m_allies[corpsNum].Add(slotIdx, character);
		TGBattleSlotManager.Instance.SetLinkedCharacter(character._SlotPosition, character);
		character.PreLoadEffect(PreLoadRoot);
		return character;
	}

	/// <summary>
	/// Spawns the summons listed for a boss phase, copying each summon cell into a stage cell so
	/// CreateNPC can consume it. It does nothing once the boss is gone or marked for death.
	/// </summary>
	public IEnumerator CreatePhaseAIParty(int InPhase)
	{
		if (RaidBoss == null || RaidBoss.IsReservationDeath() || RaidBoss.IsDeath())
		{
			yield break;
		}
		TGBattleStageManager stageManager = TGBattleStageManager.Instance;
		int count = 0;
		for (int row = 0; row < RaidBoss.BossAdj.Phases[InPhase].SummonAIParty.Rows.Count; row++)
		{
			for (int col = 0; col < RaidBoss.BossAdj.Phases[InPhase].SummonAIParty.Rows[row].Cols.Count; col++)
			{
				TGBossadjsTable.BossAdj.sPhase.sSummonAIParty.sRow.sCol tempColData = RaidBoss.BossAdj.Phases[InPhase].SummonAIParty.Rows[row].Cols[col];
				TGStagesTable.Stage.sBattles.sBattle.sAIParty.sRow.sCol colData = new TGStagesTable.Stage.sBattles.sBattle.sAIParty.sRow.sCol();
				colData.ADJ = tempColData.ADJ;
				colData.Lv = tempColData.Lv;
				colData.Puri = tempColData.Puri;
				colData.StatType = tempColData.StatType;
				colData.Value = tempColData.Value;
				int charID = colData.Value;
				if (charID <= 0)
				{
					continue;
				}
				TGCharsTable.Character charTable = TGCharsTable.Instance.GetCharacter(charID);
				if (charTable == null)
				{
					continue;
				}
				int GrowthType = charTable.GrowthType;
				// Grid cell (col, row) maps around EnemyCenter with an offset of (col-1, row-1);
				// the top-left cell (0,0) lands at (-1,-1).
				TGSlotPosition AIPos = TGSlotPosition.EnemyCenter + new TGSlotPosition(col - 1, row - 1);
				// Summon level is relative to the stage level and clamped to at least 1; for
				// example, Lv -3 on a level-2 stage gives -1, which becomes 1. The level then
				// picks Lvs[level-1].ExpMin.
				int npcLevel = colData.Lv + stageManager.stage.Lv;
				if (npcLevel < 1)
				{
					npcLevel = 1;
				}
				// A summon replaces whatever occupies its slot; the old character's ForceDestroy
				// coroutine is started but not awaited.
				if (m_enemies.ContainsKey(AIPos) && m_enemies[AIPos] != null)
				{
					StartCoroutine(m_enemies[AIPos].ForceDestroy());
				}
				TGBattleCharacter character = CreateNPC(AIPos, charID, TGCharexpsTable.Instance.GetExpTable(GrowthType).Lvs[npcLevel - 1].ExpMin, -1, 0f, true, colData);
				// Any spawned character carrying a BossAdj becomes the tracked raid boss.
				if (character.BossAdj != null)
				{
					RaidBoss = character;
				}
				yield return character.LoadMorphData();
				count++;
			}
		}
	}

	/// <summary>
	/// Loads the base AI resources for the current battle. When the boss uses phases, it also loads
	/// every summon of every phase, with its skill effects and hit sounds, so a phase change does
	/// not stall on loading.
	/// </summary>
	public override IEnumerator LoadingAIResources(int curBattleIndex)
	{
		TGBattleStageManager stageManager = TGBattleStageManager.Instance;
		yield return StartCoroutine(LoadingAIResourcesBase(stageManager.CurBattleIdx));
		if (RaidBossAdj == null || !RaidBossAdj.UsePhase)
		{
			yield break;
		}
		List<TGCharsTable.Character> Npc = new List<TGCharsTable.Character>();
		for (int i = 0; i < RaidBossAdj.Phases.Count; i++)
		{
			for (int row = 0; row < RaidBossAdj.Phases[i].SummonAIParty.Rows.Count; row++)
			{
				for (int col = 0; col < RaidBossAdj.Phases[i].SummonAIParty.Rows[row].Cols.Count; col++)
				{
					int charID = RaidBossAdj.Phases[i].SummonAIParty.Rows[row].Cols[col].Value;
					// -1 marks an empty summon cell; characters already in LoadedAIPartyObject are
					// skipped as well.
					if (charID == -1)
					{
						continue;
					}
					GameObject InstanceObject;
					if (LoadedAIPartyObject.TryGetValue(charID, out InstanceObject))
					{
						continue;
					}
					TGCharsTable.Character CharacterTable = TGCharsTable.Instance.GetCharacter(charID);
					if (CharacterTable == null)
					{
						continue;
					}
					TGCharprefabsTable.CharPrefab CharacterPrefab = TGCharprefabsTable.Instance.GetCharPrefab(CharacterTable.CharPrefab);
					if (CharacterTable == null)
					{
						continue;
					}
					if (CharacterPrefab == null)
					{
						continue;
					}
					Npc.Add(CharacterTable);
					bool needCheckFB = false;
					yield return StartCoroutine(TGLoader.LoadCharacterData(CharacterPrefab, needCheckFB, false));
					for (int j = 0; j < CharacterTable.Skills.Actives.Count; j++)
					{
						TGSkillsTable.Skill Skill = TGSkillsTable.Instance.GetSkill(CharacterTable.Skills.Actives[j].Skill.Value);
						if (Skill != null)
						{
							TGLoader.PreLoadEffect(Skill.Effects.Hit, PreLoadRoot);
							TGLoader.PreLoadEffect(Skill.Effects.Critical, PreLoadRoot);
							TGLoader.PreLoadEffect(Skill.Effects.Recv, PreLoadRoot);
							TGLoader.PreLoadEffect(Skill.Effects.Weapon, PreLoadRoot);
							TGLoader.PreLoadEffect(Skill.Effects.Caster, PreLoadRoot);
							TGLoader.PreLoadEffect(Skill.Effects.CasterCenter, PreLoadRoot);
							TGLoader.PreLoadEffect(Skill.Effects.MeleeAttack.Impact, PreLoadRoot);
							TGLoader.PreLoadEffect(Skill.Effects.MeleeAttack.Swing, PreLoadRoot);
							TGLoader.PreLoadEffect(Skill.Effects.RangeAttack.Projectile, PreLoadRoot);
							TGLoader.PreLoadEffect(Skill.Effects.RangeAttack.EachTargetBeforeFly, PreLoadRoot);
							TGLoader.PreLoadEffect(Skill.Effects.Cast.EachTargetAfterInvoke, PreLoadRoot);
							TGLoader.PreLoadEffect(Skill.Effects.Cast.CenterTargetStartSkill, PreLoadRoot);
							TGLoader.Instance.StartCoroutine(TGSoundManager.Instance.PreLoadSound("Sound/SoundEffects/" + TGUtil.GetSoundResource(Skill.SoundEffects.Hit)));
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Creates the stage's AI party after preloading its resources. Unlike phase summons, the level
	/// here is taken directly from the cell (minimum 1), and the cell's BossAdj index is passed to
	/// CreateNPC.
	/// </summary>
	public override IEnumerator CreateAIParty(float moveDistance)
	{
		TGBattleStageManager stageManager = TGBattleStageManager.Instance;
		yield return StartCoroutine(LoadingAIResources(stageManager.CurBattleIdx));
		m_enemies.Clear();
		int count = 0;
		for (int row = 0; row < stageManager.stage.Battles.Battles[stageManager.CurBattleIdx].AIParty.Rows.Count; row++)
		{
			for (int col = 0; col < stageManager.stage.Battles.Battles[stageManager.CurBattleIdx].AIParty.Rows[row].Cols.Count; col++)
			{
				TGStagesTable.Stage.sBattles.sBattle.sAIParty.sRow.sCol colData = stageManager.stage.Battles.Battles[stageManager.CurBattleIdx].AIParty.Rows[row].Cols[col];
				int charID = colData.Value;
				if (charID <= 0)
				{
					continue;
				}
				TGCharsTable.Character charTable = TGCharsTable.Instance.GetCharacter(charID);
				if (charTable == null)
				{
					continue;
				}
				int GrowthType = charTable.GrowthType;
				TGSlotPosition AIPos = TGSlotPosition.EnemyCenter + new TGSlotPosition(col - 1, row - 1);
				int npcLevel = colData.Lv;
				if (npcLevel < 1)
				{
					npcLevel = 1;
				}
				TGBattleCharacter character = CreateNPC(AIPos, charID, TGCharexpsTable.Instance.GetExpTable(GrowthType).Lvs[npcLevel - 1].ExpMin, colData.BossAdj, moveDistance, true, colData);
				if (character.BossAdj != null)
				{
					RaidBoss = character;
				}
				yield return character.LoadMorphData();
				count++;
			}
		}
	}

	/// <summary>
	/// Whole raid lifecycle. It reports full loading and waits until every occupied seat is ready,
	/// then starts the intro and repeats the stage node procedure until the stage is over or the
	/// server has answered the raid end. Afterwards it settles the outcome, waits for the raid end
	/// and stage end responses, shows results, leaves the room and returns to the world.
	/// </summary>
	public override IEnumerator StageProcedure(TGStagesTable.Stage InStage)
	{
		TGBattleStageManager.Instance.HideExterior();
		TGRaidUI.RaidInstance.RaidLoadingProgress.Show();
		TGWndOpenHelper.Instance.ShowNarrationMsg("UIMsgRaidWaituserReady", null, true, true);
		// Waits for the narration window to exist before the ready handshake, so the waiting
		// message is visible.
		while (TGUIConv_Narration.Instance == null)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
		TGRaidManager.Instance.ReqNoticeLoadingProgress(1f);
		raidInstance.SendReadyPacket();
		while (!raidInstance.IsAllReady())
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
		TGRaidUI.RaidInstance.RaidLoadingProgress.Hide();
		TGWndOpenHelper.Instance.HideNarration();
		OnDuringBattle = true;
		yield return TGUtil.GetWaitForSeconds(0.2f);
		StartCoroutine(IntroProcedure());
		while (true)
		{
			yield return StartCoroutine(TGBattleStageManager.Instance.CurStageNode.StartNodeProcedure());
			if (IsStageOver() || TGRaidManager.Instance.IsGetRaidEnd)
			{
				break;
			}
		}
		OnDuringBattle = false;
		TGWndOpenHelper.Instance.HideNarration();
		isRaidStart = false;
		// The local outcome depends only on whether the ally party is disabled. It is replaced by
		// TGRaidManager.IsWin once the server replies.
		if (IsAllyPartyDisabled(-1))
		{
			m_battleResult.m_win = false;
		}
		else
		{
			m_battleResult.m_win = true;
			TGSoundManager.Instance.ChangeBGM(102);
			PlayWinAnim();
		}
		if ((bool)TGOverlayEffectManager.Instance)
		{
			TGOverlayEffectManager.Instance.RemoveAll();
		}
		bool SendReqRaidEnd = false;
		if (TGBattle.Instance.NeedControlBattle)
		{
			SendReqRaidEnd = true;
			TGRaidManager.Instance.ReqSendRaidEndBattle(m_battleResult.m_win);
		}
		yield return TGUtil.GetWaitForSeconds(1f);
		// If NeedControlBattle turns true while waiting, the end request is still sent, and only
		// once thanks to SendReqRaidEnd.
		while (!TGRaidManager.Instance.IsGetRaidEnd)
		{
			if (TGBattle.Instance.NeedControlBattle && !SendReqRaidEnd)
			{
				SendReqRaidEnd = true;
				TGRaidManager.Instance.ReqSendRaidEndBattle(m_battleResult.m_win);
			}
			yield return TGUtil.WaitForEndOfFrame;
		}
		m_battleResult.m_win = TGRaidManager.Instance.IsWin;
		SendRaidEnd();
		// SendRaidEnd clears getStageEnd first, so this waits for the fresh raid end response.
		while (!TGWWWPacketHandler.Instance.getStageEnd)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
		yield return StartCoroutine(PlayResult());
		TGRaidManager.Instance.ReqLeaveRaidRoom(false);
		// Leaving is complete once RaidState returns to 0.
		while (TGRaidManager.Instance.RaidState != 0)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
		TGMasterLocationInfo.Instance.DungeonID = TGMasterLocationInfo.Instance.CurFieldNodeIndex;
		yield return TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.GotoWorld(false));
	}

	/// <summary>
	/// Builds the three achievement bits and sends the raid end request with stage id, packed bits,
	/// win flag and rank. Bit 0 means a win, bit 1 an ultimate used, bit 2 no ally died, and bits 1
	/// and 2 are set only on a win. BeforeAchivements keeps a copy taken before the new bits are
	/// set.
	/// </summary>
	private void SendRaidEnd()
	{
		TGWWWPacketHandler.Instance.getStageEnd = false;
		BitArray bitArray = new BitArray(3);
		TGStageInfos.TGStageInfo stageInfo = TGStageInfos.Instance.GetStageInfo(TGMasterLocationInfo.Instance.StageID);
		if (stageInfo != null)
		{
			bitArray = stageInfo.Achivement;
		}
		else
		{
			bitArray = new BitArray(3);
		}
		BeforeAchivements = new BitArray(bitArray);
		if (m_battleResult.m_win)
		{
			bitArray.Set(0, true);
			if (m_battleResult.m_useUltiSkill)
			{
				bitArray.Set(1, true);
			}
			if (!m_battleResult.m_allyDied)
			{
				bitArray.Set(2, true);
			}
		}
		// BitArray.CopyTo packs bit n into the integer's bit n; for example, a win with no ally
		// death packs to 1 + 4 = 5, sent as a byte.
		int[] array = new int[1];
		bitArray.CopyTo(array, 0);
		TGStageInfos.Instance.SetAchivement(TGMasterLocationInfo.Instance.StageID, bitArray);
		TGWWW.Instance.RequestHttp(new TGPacketRaidEnd(TGRaidManager.Instance.StageID, (byte)array[0], TGRaidManager.Instance.IsWin, GetRaidRank()), TGWWWPacketHandler.Instance.OnResponseRaidEnd, false);
	}

	/// <summary>
	/// On a win it waits 5 seconds, shows the win banner for BattleResultTime and then the reward
	/// window, except on Dev stages. On a loss it switches music and shows the loss banner for
	/// BattleResultTime plus 1.5 seconds.
	/// </summary>
	public override IEnumerator PlayResult()
	{
		if (m_battleResult.m_win)
		{
			yield return TGUtil.GetWaitForSeconds(5f);
			GameObject battleResult = UnityEngine.Object.Instantiate(TGLoader.Load("UI/Battle/StageEndNotify/StageEndNotify_Win", "prf")) as GameObject;
			battleResult.transform.parent = TGBattleUI.Instance.BattleUIRoot.transform;
			battleResult.transform.localScale = new Vector3(1f, 1f, 1f);
			battleResult.transform.localPosition = new Vector3(0f, 0f, -100f);
			foreach (AudioSource ASource in battleResult.GetComponentsInChildren<AudioSource>())
			{
				ASource.volume = TGSoundManager.Instance.EffectVolume;
			}
			yield return TGUtil.GetWaitForSeconds(TGBattleConst.Instance.BattleResultTime);
			UnityEngine.Object.Destroy(battleResult);
			if (TGBattleStageManager.Instance.stage.Type != TGEnums.DungeonTypes.Dev)
			{
				GameObject WinWnd = UnityEngine.Object.Instantiate(TGLoader.Load("UI/UI_new/Battle/UIWnd_Win", "prf")) as GameObject;
				WinWnd.transform.parent = TGBattleUI.Instance.BattleUIRoot.transform;
				WinWnd.transform.localScale = Vector3.one;
				WinWnd.transform.localPosition = Vector3.zero;
				// The elapsed time shown is real time since StartTime.
				TGWndWin.Instance.SetWinInfo(TGRewardInfo.Instance.Items, TGRewardInfo.Instance.DestGold + TGRewardInfo.Instance.GetStageGold(), TGRewardInfo.Instance.DestSuperGodStone + TGRewardInfo.Instance.GetStageSuperGodStone(), TGRewardInfo.Instance.DarkToken, TGRewardInfo.Instance.LightToken, TGRewardInfo.Instance.FireToken, TGRewardInfo.Instance.AquaToken, TGRewardInfo.Instance.EarthToken, Time.realtimeSinceStartup - StartTime);
				TGWndWin.Instance.WinRoot.SetActive(true);
				yield return StartCoroutine(TGWndWin.Instance.WinProcedure());
			}
		}
		else
		{
			TGSoundManager.Instance.ChangeBGM(100);
			GameObject battleResult = UnityEngine.Object.Instantiate(TGLoader.Load("UI/Battle/StageEndNotify/StageEndNotify_Lost", "prf")) as GameObject;
			battleResult.transform.parent = TGBattleUI.Instance.transform;
			battleResult.transform.localScale = new Vector3(1f, 1f, 1f);
			battleResult.transform.localPosition = new Vector3(0f, 0f, -100f);
			foreach (AudioSource ASource in battleResult.GetComponentsInChildren<AudioSource>())
			{
				ASource.volume = TGSoundManager.Instance.EffectVolume;
			}
			yield return TGUtil.GetWaitForSeconds(TGBattleConst.Instance.BattleResultTime + 1.5f);
		}
	}

	/// <summary>
	/// Tweens the camera's parent pivot to a position with ease in and out; the tween runs on
	/// scaled time.
	/// </summary>
	public void MoveCamera(Vector3 InPosition, float time)
	{
		UITweener tweener = TweenPosition.Begin(BattleCamera.transform.parent.gameObject, time, InPosition);
		tweener.ignoreTimeScale = false;
		tweener.method = UITweener.Method.EaseInOut;
	}

	/// <summary>
	/// Moves the pivot toward a mix of the slot root and the target, and zooms the camera. With
	/// PosMixValue 0.3 the weight is 0.12 on InPosition and 0.88 on the slot root. Camera z becomes
	/// RaidCloseUpZ / closeUpValue, so a closeUpValue of 2 gives -70.
	/// </summary>
	public override IEnumerator CloseUp(Vector3 InPosition, float duration = 0.5f, float closeUpValue = 1f, float PosMixValue = 0.3f)
	{
		Vector3 Dest = SlotRoot.transform.localPosition * (1f - PosMixValue * 0.4f) + InPosition * PosMixValue * 0.4f;
		TweenPosition tweener = TweenPosition.Begin(BattleCamera.transform.parent.gameObject, duration, Dest);
		tweener.ignoreTimeScale = false;
		tweener.animationCurve = TGBattleConst.Instance.ZoomInCurve;
		tweener = TweenPosition.Begin(BattleCamera.gameObject, duration, new Vector3(CameraXOffset, 0f, RaidCloseUpZ * (1f / closeUpValue)));
		tweener.ignoreTimeScale = false;
		tweener.animationCurve = TGBattleConst.Instance.ZoomInCurve;
		yield break;
	}

	/// <summary>
	/// Returns the pivot straight to InPosition and the camera z to RaidZoomInZ / closeUpValue,
	/// which is -200 at the default value.
	/// </summary>
	public override IEnumerator CloseDown(Vector3 InPosition, float duration = 0.5f, float closeUpValue = 1f)
	{
		Vector3 Dest = InPosition;
		TweenPosition tweener = TweenPosition.Begin(BattleCamera.transform.parent.gameObject, duration, Dest);
		tweener.ignoreTimeScale = false;
		tweener.animationCurve = TGBattleConst.Instance.ZoomInCurve;
		tweener = TweenPosition.Begin(BattleCamera.gameObject, duration, new Vector3(CameraXOffset, 0f, RaidZoomInZ * (1f / closeUpValue)));
		tweener.ignoreTimeScale = false;
		tweener.animationCurve = TGBattleConst.Instance.ZoomInCurve;
		yield break;
	}

	/// <summary>
	/// Enters a boss phase. It resets the ready list for every corps, lets the controlling client
	/// broadcast the phase, and swaps the boss skills for the phase set. It then spawns summons
	/// with their effect, plays the phase start animation, effect and sound, and marks this seat
	/// ready. It waits until all occupied seats are ready plus 2 seconds. Non-controlling clients
	/// reach it through relay code 102.
	/// </summary>
	private IEnumerator PhaseRoutine(int InCurrentPhase)
	{
		if (RaidBoss == null || RaidBoss.IsReservationDeath() || RaidBoss.IsDeath())
		{
			yield break;
		}
		CurrentPhase = InCurrentPhase;
		// The list is rebuilt with one entry per corps so IsAllReady can index every seat.
		TGRaidManager.Instance.IsReady.Clear();
		for (int k = 0; k < TGGlobal.RaidCorpsCount; k++)
		{
			TGRaidManager.Instance.IsReady.Add(false);
		}
		if (TGBattle.Instance.NeedControlBattle)
		{
			TGRaidManager.Instance.ReqC2CSendRelayReqNextPhase(CurrentPhase);
		}
		RaidBoss.Skills.Clear();
		RaidBoss.CreatePhaseSkill(CurrentPhase);
		yield return StartCoroutine(CreatePhaseAIParty(CurrentPhase));
		// Plays the phase summon effect on every enemy other than the boss, unless the effect
		// index is -1.
		Dictionary<TGSlotPosition, TGBattleCharacter>.ValueCollection.Enumerator enemyEnumerator = m_enemies.Values.GetEnumerator();
		while (enemyEnumerator.MoveNext())
		{
			TGBattleCharacter ACharacter = enemyEnumerator.Current;
			if (ACharacter != RaidBoss && RaidBoss.BossAdj.Phases[CurrentPhase].SummonEffect != -1)
			{
				TGBattleSlotManager.Instance.PlayEffect(ACharacter.SlotPosition, "Effect/" + TGEffectsTable.Instance.GetEffectResource(RaidBoss.BossAdj.Phases[CurrentPhase].SummonEffect), Vector3.zero, RaidBoss.BossAdj.Phases[CurrentPhase].SummonEffect);
			}
		}
		RaidBoss.PlayAnimation(RaidBoss.BossAdj.Phases[CurrentPhase].PhaseStart.Ani, false);
		if (RaidBoss.BossAdj.Phases[CurrentPhase].PhaseStart.ContEffect != -1)
		{
			TGContinousEffectManager.Instance.AddContEffect(RaidBoss.BossAdj.Phases[CurrentPhase].PhaseStart.ContEffect, RaidBoss, RaidBoss, false, false);
		}
		if (RaidBoss.BossAdj.Phases[CurrentPhase].PhaseStart.Sound != -1)
		{
			TGSoundManager.Instance.PlayBattleSound(RaidBoss.BossAdj.Phases[CurrentPhase].PhaseStart.Sound);
		}
		TGRaidManager.Instance.ReqC2CSendRelayLoadingFinish(TGRaidManager.Instance.RaidRoomSlotIdx, Time.frameCount, TGMasterInfos.Instance.MaxUltiGuage);
		TGRaidManager.Instance.IsReady[TGRaidManager.Instance.RaidRoomSlotIdx] = true;
		while (!raidInstance.IsAllReady())
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
		yield return new WaitForSeconds(2f);
	}

	/// <summary>
	/// Sets or clears the bit for the given reason. For example, with both reasons on the value is
	/// 3, and clearing USE_ULTI leaves 1, so the clock stays paused.
	/// </summary>
	public void ToggleRaidTime(ToggleRaidTimeType type, bool on)
	{
		if (on)
		{
			ToggleRaidTimeValue |= 1 << ((int)type & 31);
		}
		else
		{
			ToggleRaidTimeValue &= ~(1 << ((int)type & 31));
		}
	}

	/// <summary>
	/// Authoritative action-time loop, run only on the controlling client; other clients follow
	/// through relay packets. Each pass collects the living characters, checks boss phase triggers,
	/// advances time to the next actor and broadcasts it. A queued ultimate or the actor's best
	/// skill then runs, until one side is disabled or nobody is alive.
	/// </summary>
	public override IEnumerator TurnProcedure()
	{
		if (!NeedControlBattle)
		{
			yield break;
		}
		List<TGBattleCharacter> BattleCharacters = new List<TGBattleCharacter>();
		for (int i = 0; i < m_allies.Count; i++)
		{
			Dictionary<TGSlotPosition, TGBattleCharacter>.ValueCollection.Enumerator allyEnumerator = m_allies[i].Values.GetEnumerator();
			while (allyEnumerator.MoveNext())
			{
				TGBattleCharacter Ally = allyEnumerator.Current;
				// ReservedHP starts equal to HP; it predicts HP after pending skill results and is
				// resynced when turns switch sides.
				Ally.ReservedHP = Ally.HP;
			}
		}
		Dictionary<TGSlotPosition, TGBattleCharacter>.ValueCollection.Enumerator enemyEnumerator = m_enemies.Values.GetEnumerator();
		while (enemyEnumerator.MoveNext())
		{
			TGBattleCharacter Enemy = enemyEnumerator.Current;
			Enemy.ReservedHP = Enemy.HP;
		}
		while (true)
		{
			BattleCharacters.Clear();
			for (int j = 0; j < m_allies.Count; j++)
			{
				Dictionary<TGSlotPosition, TGBattleCharacter>.ValueCollection.Enumerator aliveAllyEnumerator = m_allies[j].Values.GetEnumerator();
				while (aliveAllyEnumerator.MoveNext())
				{
					if (aliveAllyEnumerator.Current.IsReservationDeath() || aliveAllyEnumerator.Current.IsDeath())
					{
						continue;
					}
					BattleCharacters.Add(aliveAllyEnumerator.Current);
				}
			}
			Dictionary<TGSlotPosition, TGBattleCharacter>.ValueCollection.Enumerator aliveEnemyEnumerator = m_enemies.Values.GetEnumerator();
			while (aliveEnemyEnumerator.MoveNext())
			{
				if (aliveEnemyEnumerator.Current.IsReservationDeath() || aliveEnemyEnumerator.Current.IsDeath())
				{
					continue;
				}
				BattleCharacters.Add(aliveEnemyEnumerator.Current);
			}
			CurrentCharacter = null;
			CurrentSkill = null;
			// Phase checks run only while the boss has phases and is not yet in its last phase.
			if ((bool)RaidBoss && RaidBoss.BossAdj != null && RaidBoss.BossAdj.Phases.Count > 0 && CurrentPhase != RaidBoss.BossAdj.Phases.Count - 1)
			{
				// The last phase is time-based: raid time is real elapsed time minus
				// StoppedRaidTime. For example, a start at 100 s, now 450 s and 20 s stopped gives
				// 330, which passes a ConditionTime of 300. Queued skills finish before the phase
				// starts.
				if ((bool)RaidBoss && RaidBoss.BossAdj.Phases[RaidBoss.BossAdj.Phases.Count - 1].ConditionTime < Time.realtimeSinceStartup - RaidStartTime - raidInstance.StoppedRaidTime)
				{
					while (CurrentSkillQueue.Count > 0)
					{
						yield return new WaitForEndOfFrame();
					}
					yield return StartCoroutine(PhaseRoutine(RaidBoss.BossAdj.Phases.Count - 1));
				}
				else if ((bool)RaidBoss && CurrentPhase + 1 < RaidBoss.BossAdj.Phases.Count && (RaidBoss.BossAdj.Phases[CurrentPhase + 1].ConditionHP > (float)RaidBoss.HP / (float)RaidBoss.MAXHP && CurrentPhase + 1 != RaidBoss.BossAdj.Phases.Count - 1))
				{
					while (CurrentSkillQueue.Count > 0)
					{
						yield return new WaitForEndOfFrame();
					}
					yield return StartCoroutine(PhaseRoutine(CurrentPhase + 1));
				}
			}
			if (BattleCharacters.Count == 0)
			{
				break;
			}
			// Picks the character with the least time to act, RemainActionTime / ACT, and advances
			// everyone by that time. For example, A with 100/10 = 10 and B with 60/3 = 20: A acts,
			// ProcessTime is 10, and B drops to 60 - 30 = 30. Ties keep the earlier character.
			int curCharIdx = 0;
			float smallestTime = float.MaxValue;
			for (int i = 0; i < BattleCharacters.Count; i++)
			{
				float curCharTime = BattleCharacters[i].RemainActionTime / BattleCharacters[i].ACT;
				if (smallestTime > curCharTime)
				{
					smallestTime = curCharTime;
					curCharIdx = i;
				}
			}
			TGBattleCharacter curChar = BattleCharacters[curCharIdx];
			float ProcessTime = 0f;
			if (BattleCharacters.Count > 0 && curChar.RemainActionTime > 0f)
			{
				ProcessTime = curChar.RemainActionTime / curChar.ACT;
			}
			for (int i = 0; i < BattleCharacters.Count; i++)
			{
				BattleCharacters[i].RemainActionTime -= ProcessTime * BattleCharacters[i].ACT;
			}
			curChar.RemainActionTime = 0f;
			// Broadcasts the advanced time so other clients apply the same subtraction (relay code
			// 1).
			if (base.BattleMode == BattleModeEnum.BM_RAID && TGBattle.Instance.NeedControlBattle)
			{
				TGRaidManager.Instance.ReqC2CSendRelaySyncActGuage(ProcessTime);
			}
			// Handles only the first living character whose time has run out; the break at the end
			// of the loop stops after it. It first waits for its own skills, for the last actor's
			// ultimate, and for the last actor's skills when the same character or the other side
			// acts.
			for (int bci = 0; bci < BattleCharacters.Count; bci++)
			{
				TGBattleCharacter ACharacter = BattleCharacters[bci];
				if (ACharacter.IsReservationDeath() || ACharacter.IsDeath() || !(ACharacter.RemainActionTime <= Mathf.Epsilon))
				{
					continue;
				}
				while (true)
				{
					bool IsWait = false;
					if (ACharacter.UltiSkill != null && ACharacter.UltiSkill.IsSkillOn)
					{
						IsWait = true;
					}
					for (int l = 0; l < ACharacter.Skills.Count; l++)
					{
						if (ACharacter.Skills[l].IsSkillOn)
						{
							IsWait = true;
						}
					}
					if (!IsWait)
					{
						break;
					}
					yield return TGUtil.WaitForEndOfFrame;
				}
				while (LastCharacter != null)
				{
					bool IsWait = false;
					if (LastCharacter.UltiSkill != null && LastCharacter.UltiSkill.IsSkillOn)
					{
						IsWait = true;
					}
					if (IsWait)
					{
						yield return TGUtil.WaitForEndOfFrame;
						continue;
					}
					break;
				}
				while (ACharacter == LastCharacter)
				{
					bool IsWait = false;
					if (LastCharacter.UltiSkill != null && LastCharacter.UltiSkill.IsSkillOn)
					{
						IsWait = true;
					}
					for (int l = 0; l < LastCharacter.Skills.Count; l++)
					{
						if (LastCharacter.Skills[l].IsSkillOn)
						{
							IsWait = true;
						}
					}
					if (IsWait)
					{
						yield return TGUtil.WaitForEndOfFrame;
						continue;
					}
					break;
				}
				// On a side switch, HP predictions are reset to actual HP once the previous side's
				// skills have finished.
				while (ACharacter != null && LastCharacter != null && ACharacter.IsFriendly != LastCharacter.IsFriendly)
				{
					bool IsWait = false;
					if (LastCharacter.UltiSkill != null && LastCharacter.UltiSkill.IsSkillOn)
					{
						IsWait = true;
					}
					for (int l = 0; l < LastCharacter.Skills.Count; l++)
					{
						if (LastCharacter.Skills[l].IsSkillOn)
						{
							IsWait = true;
						}
					}
					if (IsWait)
					{
						yield return TGUtil.WaitForEndOfFrame;
						continue;
					}
					for (int j = 0; j < m_allies.Count; j++)
					{
						Dictionary<TGSlotPosition, TGBattleCharacter>.ValueCollection.Enumerator allyHPEnumerator = m_allies[j].Values.GetEnumerator();
						while (allyHPEnumerator.MoveNext())
						{
							TGBattleCharacter Ally = allyHPEnumerator.Current;
							Ally.ReservedHP = Ally.HP;
						}
					}
					Dictionary<TGSlotPosition, TGBattleCharacter>.ValueCollection.Enumerator enemyHPEnumerator = m_enemies.Values.GetEnumerator();
					while (enemyHPEnumerator.MoveNext())
					{
						TGBattleCharacter Enemy = enemyHPEnumerator.Current;
						Enemy.ReservedHP = Enemy.HP;
					}
					break;
				}
				CurrentCharacter = ACharacter;
				bool IsSkillAvailable = false;
				for (int k = 0; k < ACharacter.Skills.Count; k++)
				{
					if (ACharacter.Skills[k].IsUsable())
					{
						IsSkillAvailable = true;
						break;
					}
				}
				// LastCharacter is updated only when the actor has a usable skill, so the
				// side-switch waits follow real actions.
				if (IsSkillAvailable)
				{
					LastCharacter = CurrentCharacter;
				}
				break;
			}
			// Stage events pause the loop; the pass repeats each frame until the event ends.
			if (TGEventManager.Instance.NowEventPlaying)
			{
				yield return TGUtil.WaitForEndOfFrame;
				continue;
			}
			if (IsAllyPartyDisabled(-1))
			{
				Retreat = true;
				break;
			}
			if (IsEnemyPartyDisabled())
			{
				break;
			}
			// While a side is only marked for defeat, the loop waits for the deaths to resolve
			// instead of acting.
			if (IsEnemyPartyReservedDisabled() || IsAllyPartyReservedDisabled(-1))
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			else if (ReservedUltiSkill.Count != 0)
			{
				while (true)
				{
					bool IsWait = false;
					for (int j = 0; j < ReservedUltiSkill[0].Caster.Skills.Count; j++)
					{
						if (ReservedUltiSkill[0].Caster.Skills[j].IsSkillOn)
						{
							IsWait = true;
						}
					}
					if (!IsWait)
					{
						break;
					}
					yield return TGUtil.WaitForEndOfFrame;
				}
				while (LastCharacter != null && ReservedUltiSkill[0].Caster.IsFriendly != LastCharacter.IsFriendly)
				{
					bool IsWait = false;
					if (LastCharacter.UltiSkill != null && LastCharacter.UltiSkill.IsSkillOn)
					{
						IsWait = true;
					}
					for (int i = 0; i < LastCharacter.Skills.Count; i++)
					{
						if (LastCharacter.Skills[i].IsSkillOn)
						{
							IsWait = true;
						}
					}
					if (IsWait)
					{
						yield return TGUtil.WaitForEndOfFrame;
						continue;
					}
					for (int i = 0; i < m_allies.Count; i++)
					{
						Dictionary<TGSlotPosition, TGBattleCharacter>.ValueCollection.Enumerator ultiAllyEnumerator = m_allies[i].Values.GetEnumerator();
						while (ultiAllyEnumerator.MoveNext())
						{
							TGBattleCharacter Ally = ultiAllyEnumerator.Current;
							Ally.ReservedHP = Ally.HP;
						}
					}
					Dictionary<TGSlotPosition, TGBattleCharacter>.ValueCollection.Enumerator ultiEnemyEnumerator = m_enemies.Values.GetEnumerator();
					while (ultiEnemyEnumerator.MoveNext())
					{
						TGBattleCharacter Enemy = ultiEnemyEnumerator.Current;
						Enemy.ReservedHP = Enemy.HP;
					}
					break;
				}
				while (true)
				{
					bool IsWait = false;
					Dictionary<TGSlotPosition, TGBattleCharacter> EnemyTeam;
					// Waits until the team the caster will hit has no skill running. Enemy casters
					// aim at the ally corps in TargetCorpsNum, and an empty corps first makes the
					// caster pick a new one.
					if (ReservedUltiSkill[0].Caster.IsFriendly)
					{
						EnemyTeam = m_enemies;
					}
					else
					{
						Dictionary<TGSlotPosition, TGBattleCharacter> targetTeam = m_allies[ReservedUltiSkill[0].Caster.TargetCorpsNum];
						if (targetTeam.Count == 0)
						{
							ReservedUltiSkill[0].Caster.ResetTargetCorps();
							targetTeam = m_allies[ReservedUltiSkill[0].Caster.TargetCorpsNum];
						}
						EnemyTeam = targetTeam;
					}
					Dictionary<TGSlotPosition, TGBattleCharacter>.ValueCollection.Enumerator teamEnumerator = EnemyTeam.Values.GetEnumerator();
					while (teamEnumerator.MoveNext())
					{
						TGBattleCharacter ACharacter = teamEnumerator.Current;
						if (ACharacter.UltiSkill != null && ACharacter.UltiSkill.IsSkillOn)
						{
							IsWait = true;
						}
						for (int i = 0; i < ACharacter.Skills.Count; i++)
						{
							if (ACharacter.Skills[i].IsSkillOn)
							{
								IsWait = true;
							}
						}
					}
					if (!IsWait)
					{
						break;
					}
					yield return TGUtil.WaitForEndOfFrame;
				}
				// A caster that is gone, cannot act or is dying loses its queued ultimate. An
				// ultimate with no valid slots stays queued and is retried next pass.
				if (ReservedUltiSkill[0] == null || ReservedUltiSkill[0].Caster == null || !ReservedUltiSkill[0].Caster.IsCanAct() || ReservedUltiSkill[0].Caster.IsReservationDeath() || ReservedUltiSkill[0].Caster.IsDeath())
				{
					ReservedUltiSkill.RemoveAt(0);
				}
				else
				{
					ReservedUltiSkill[0].CalcAvailableSlots();
					if (ReservedUltiSkill[0].AvailableSlots.Count <= 0)
					{
						yield return TGUtil.WaitForEndOfFrame;
					}
					else
					{
						CurrentCharacter = ReservedUltiSkill[0].Caster;
						LastCharacter = CurrentCharacter;
						yield return StartCoroutine(ReservedUltiSkill[0].AutoTarget());
						yield return StartCoroutine(SkillProcedure(ReservedUltiSkill[0], 0, null, true));
						ReservedUltiSkill[0].Used();
						ReservedUltiSkill.RemoveAt(0);
					}
				}
			}
			else if (!(CurrentCharacter == null) && !CurrentCharacter.IsDeath() && !CurrentCharacter.IsReservationDeath())
			{
				if (CurrentCharacter != null)
				{
					bool IsUsable = false;
					for (int i = 0; i < CurrentCharacter.Skills.Count; i++)
					{
						if (CurrentCharacter.Skills[i].IsUsable())
						{
							IsUsable = true;
							break;
						}
					}
					// A character with no usable skill waits AttackTerm and ends its turn.
					if (!IsUsable)
					{
						yield return TGUtil.GetWaitForSeconds(TGBattleConst.Instance.AttackTerm);
						CurrentCharacter.TurnEnd();
						continue;
					}
					if (IsAllyPartyDisabled(-1))
					{
						Retreat = true;
						break;
					}
					if (IsEnemyPartyDisabled())
					{
						break;
					}
					if (IsEnemyPartyReservedDisabled() || IsAllyPartyReservedDisabled(-1))
					{
						yield return TGUtil.WaitForEndOfFrame;
						continue;
					}
					if (CurrentCharacter == null || CurrentCharacter.IsDeath() || CurrentCharacter.IsReservationDeath())
					{
						continue;
					}
					if (!IsPlay)
					{
						continue;
					}
					// Chaos forces the first skill; otherwise the character picks its best skill.
					if (CurrentCharacter.GetContEffectByType(ContEffTypes.Chaos) != null)
					{
						CurrentSkill = CurrentCharacter.Skills[0];
					}
					else if (IsPlay || !CurrentCharacter.IsFriendly)
					{
						CurrentSkill = CurrentCharacter.GetBestSkill();
					}
					if (CurrentSkill == null)
					{
						continue;
					}
					// A newly queued ultimate or item skill preempts this action; the loop
					// restarts to serve it.
					if (ReservedUltiSkill.Count != 0)
					{
						continue;
					}
					if (ReservedItemSkill.Count != 0)
					{
						continue;
					}
					SelectedSkill = null;
					yield return StartCoroutine(CurrentSkill.AutoTarget());
					// Ultimates and chaos skills are awaited. Other skills start and run
					// alongside, with a 0.2 s stagger before the turn ends.
					if (CurrentSkill.IsUltiSkill || CurrentSkill.Caster.GetContEffectByType(ContEffTypes.Chaos) != null)
					{
						yield return StartCoroutine(SkillProcedure(CurrentSkill, 0, null, true));
					}
					else
					{
						StartCoroutine(SkillProcedure(CurrentSkill, 0, null, true));
						yield return TGUtil.GetWaitForSeconds(0.2f);
					}
					CurrentSkill.Used();
					if (CurrentCharacter != null)
					{
						CurrentCharacter.TurnEnd();
					}
					CurrentCharacter = null;
				}
				yield return TGUtil.WaitForEndOfFrame;
			}
			else
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
		}
		// Clears turn state before the end-of-turn delay.
		if (CurrentCharacter != null)
		{
			CurrentCharacter = null;
		}
		if (CurrentSkill != null)
		{
			SelectedSkill = null;
			CurrentSkill = null;
		}
		yield return TGUtil.GetWaitForSeconds(TGBattleConst.Instance.BattleProcDelay_TurnEnd);
	}

	/// <summary>
	/// Applies one relay message from another client. Any message during battle clears the
	/// poor-connection pause and hides narration. Then reservedValue selects the handler, and each
	/// handler returns early when fields, slots or characters are missing.
	/// </summary>
	public void OnRelayPacket(object C2CRelayPacketData)
	{
		TGPacketC2CRelayPacket C2CPacketOnRelayData = (TGPacketC2CRelayPacket)C2CRelayPacketData;
		if (C2CPacketOnRelayData == null)
		{
			return;
		}
		if (OnDuringBattle)
		{
			ToggleRaidTime(ToggleRaidTimeType.POOR_CONNECTION, false);
			TGWndOpenHelper.Instance.HideNarration();
		}
		// Code 1: applies the controlling client's ProcessTime to every character not dead,
		// mirroring the time advance in TurnProcedure.
		if (C2CPacketOnRelayData.reservedValue == 1)
		{
			JsonData jsonData = JsonMapper.ToObject(C2CPacketOnRelayData.message);
			if (!jsonData.HasValue("ProcessTime"))
			{
				return;
			}
			List<TGBattleCharacter> AliveCharacterList = new List<TGBattleCharacter>();
			for (int j = 0; j < m_allies.Count; j++)
			{
				foreach (KeyValuePair<TGSlotPosition, TGBattleCharacter> ally in m_allies[j])
				{
					if (!ally.Value.IsDeath())
					{
						AliveCharacterList.Add(ally.Value);
					}
				}
			}
			foreach (KeyValuePair<TGSlotPosition, TGBattleCharacter> enemy in m_enemies)
			{
				if (!enemy.Value.IsDeath())
				{
					AliveCharacterList.Add(enemy.Value);
				}
			}
			float ProcessTime = (float)jsonData["ProcessTime"];
			for (int i = 0; i < AliveCharacterList.Count; i++)
			{
				AliveCharacterList[i].RemainActionTime -= AliveCharacterList[i].ACT * ProcessTime;
			}
		}
		else if (C2CPacketOnRelayData.reservedValue == 100)
		{
			if (TGBattle.Instance.NeedControlBattle)
			{
				return;
			}
			JsonData jsonData = JsonMapper.ToObject(C2CPacketOnRelayData.message);
			TGSkillBase skill = null;
			TGBattleSlot casterSlot = null;
			TGSlotPosition casterPosition = new TGSlotPosition((string)jsonData["CasterPosition"]);
			casterSlot = TGBattleSlotManager.Instance.GetSlot(casterPosition);
			if (casterSlot == null || casterSlot.LinkedCharacter == null)
			{
				return;
			}
			skill = casterSlot.LinkedCharacter.GetSkill((int)jsonData["SkillIndex"]);
			if (skill == null)
			{
				return;
			}
			skill.TargetSlots.Clear();
			JsonData targetSlotsData = jsonData["TargetSlots"];
			for (int i = 0; i < targetSlotsData.Count; i++)
			{
				skill.TargetSlots.Add(new TGSlotPosition((string)targetSlotsData[i]["TargetSlot"]));
			}
			skill.DamageInfos.Clear();
			JsonData calculatedValuesData = jsonData["CalculatedValues"];
			for (int j = 0; j < calculatedValuesData.Count; j++)
			{
				TGSkillBase.CalculatedValue calculatedValue = new TGSkillBase.CalculatedValue(calculatedValuesData[j]);
				if (calculatedValue.IsHeal)
				{
					TGBattleSlot healSlot = TGBattleSlotManager.Instance.GetSlot(calculatedValue.Target);
					if ((bool)healSlot && (bool)healSlot.LinkedCharacter)
					{
						healSlot.LinkedCharacter.ReservedHP += calculatedValue.Value;
					}
					continue;
				}
				TGBattleSlot damageSlot = TGBattleSlotManager.Instance.GetSlot(calculatedValue.Target);
				if ((bool)damageSlot && (bool)damageSlot.LinkedCharacter)
				{
					damageSlot.LinkedCharacter.ReservedHP -= calculatedValue.DamageInfo.damage;
				}
				skill.DamageInfos.Add(calculatedValue.DamageInfo.DamageIndex, calculatedValue.DamageInfo);
				// When an enemy casts, the corps that owns the damaged slot becomes the skill's
				// target corps; the last damage entry wins.
				if ((bool)casterSlot && (bool)casterSlot.LinkedCharacter && !casterSlot.LinkedCharacter.IsFriendly)
				{
					skill.TargetCorpsNum = (int)TGSlotPosition.GetBattlePosition(calculatedValue.Target);
				}
			}
			List<List<TGSlotPosition>> applySlots = new List<List<TGSlotPosition>>();
			JsonData applySlotsData = jsonData["ApplySlots"];
			for (int k = 0; k < applySlotsData.Count; k++)
			{
				applySlots.Add(new List<TGSlotPosition>());
				JsonData applySlotData = applySlotsData[k]["ApplySlot"];
				for (int l = 0; l < applySlotData.Count; l++)
				{
					applySlots[k].Add(new TGSlotPosition((string)applySlotData[l]["Slot"]));
				}
			}
			if (skill.TargetCorpsNum >= 0 && skill.TargetCorpsNum < TGGlobal.RaidCorpsCount)
			{
				skill.Caster.SetTargetCoprsNum(skill.TargetCorpsNum, false);
			}
			skill.SetApplySlots(applySlots);
			StartCoroutine(SkillProcedure(skill, 0, null, false));
			skill.Used();
		}
		else if (C2CPacketOnRelayData.reservedValue == 202)
		{
			JsonData jsonData = JsonMapper.ToObject(C2CPacketOnRelayData.message);
			if (!jsonData.HasValue("EffectIndex") || !jsonData.HasValue("SlotPosition") || !jsonData.HasValue("IsOn") || !jsonData.HasValue("CasterSlotPosition"))
			{
				return;
			}
			TGSlotPosition slotPosition = new TGSlotPosition((string)jsonData["SlotPosition"]);
			TGBattleSlot slot = TGBattleSlotManager.Instance.GetSlot(slotPosition);
			if (slot == null || slot.LinkedCharacter == null)
			{
				return;
			}
			TGSlotPosition casterPosition = new TGSlotPosition((string)jsonData["CasterSlotPosition"]);
			TGBattleSlot casterSlot = TGBattleSlotManager.Instance.GetSlot(casterPosition);
			if ((bool)jsonData["IsOn"])
			{
				if (casterSlot == null || casterSlot.LinkedCharacter == null)
				{
					TGContinousEffectManager.Instance.AddContEffect((int)jsonData["EffectIndex"], slot.LinkedCharacter, slot.LinkedCharacter, false, true);
				}
				else
				{
					TGContinousEffectManager.Instance.AddContEffect((int)jsonData["EffectIndex"], casterSlot.LinkedCharacter, slot.LinkedCharacter, false, true);
				}
			}
			else
			{
				TGContinousEffectManager.Instance.RemoveContEffect(slot.LinkedCharacter, (int)jsonData["EffectIndex"]);
			}
		}
		else if (C2CPacketOnRelayData.reservedValue == 203)
		{
			JsonData jsonData = JsonMapper.ToObject(C2CPacketOnRelayData.message);
			if (!jsonData.HasValue("CorpsNum") || !jsonData.HasValue("TargetPosition"))
			{
				return;
			}
			int corpsNum = (int)jsonData["CorpsNum"];
			if (corpsNum < 0 || corpsNum >= ReservedTargets.Length)
			{
				return;
			}
			TGSlotPosition targetPosition = new TGSlotPosition((string)jsonData["TargetPosition"]);
			TGBattleSlot targetSlot = TGBattleSlotManager.Instance.GetSlot(targetPosition);
			if (targetSlot == null || targetSlot.LinkedCharacter == null)
			{
				return;
			}
			SetReservedTarget(corpsNum, targetSlot.LinkedCharacter);
		}
		else if (C2CPacketOnRelayData.reservedValue == 101)
		{
			if (!TGBattle.Instance.NeedControlBattle)
			{
				return;
			}
			JsonData jsonData = JsonMapper.ToObject(C2CPacketOnRelayData.message);
			if (!jsonData.HasValue("SlotPosition"))
			{
				return;
			}
			TGSlotPosition slotPosition = new TGSlotPosition((string)jsonData["SlotPosition"]);
			TGBattleSlot slot = TGBattleSlotManager.Instance.GetSlot(slotPosition);
			if (slot == null || slot.LinkedCharacter == null)
			{
				return;
			}
			if (!slot.LinkedCharacter.IsUltiEnable(true))
			{
				return;
			}
			if (!ReservedUltiSkill.Contains(slot.LinkedCharacter.UltiSkill))
			{
				SetUltiGauge(slot.LinkedCharacter.CorpsNum, UltiGauges[slot.LinkedCharacter.CorpsNum] - slot.LinkedCharacter.UltiSkill.SkillTable.ConsumeUltiPoint);
				ReservedUltiSkill.Add(slot.LinkedCharacter.UltiSkill);
			}
		}
		else if (C2CPacketOnRelayData.reservedValue == 200)
		{
			JsonData jsonData = JsonMapper.ToObject(C2CPacketOnRelayData.message);
			if (!jsonData.HasValue("SlotPosition") || !jsonData.HasValue("TargetCorpsNum"))
			{
				return;
			}
			TGSlotPosition slotPosition = new TGSlotPosition((string)jsonData["SlotPosition"]);
			TGBattleSlot slot = TGBattleSlotManager.Instance.GetSlot(slotPosition);
			int targetCorpsNum = (int)jsonData["TargetCorpsNum"];
			if (targetCorpsNum < 0 || targetCorpsNum >= TGGlobal.RaidCorpsCount)
			{
				return;
			}
			if ((bool)slot && (bool)slot.LinkedCharacter)
			{
				slot.LinkedCharacter.SetTargetCoprsNum(targetCorpsNum, true);
			}
		}
		else if (C2CPacketOnRelayData.reservedValue == 201)
		{
			JsonData jsonData = JsonMapper.ToObject(C2CPacketOnRelayData.message);
			if (!jsonData.HasValue("InIsFriendly") || !jsonData.HasValue("SlotPosition") || !jsonData.HasValue("HP") || !jsonData.HasValue("IsHeal") || !jsonData.HasValue("CasterSlotPosition") || !jsonData.HasValue("RelSkill") || !jsonData.HasValue("IsCritical") || !jsonData.HasValue("Absorb") || !jsonData.HasValue("NeedDamageEffect") || !jsonData.HasValue("EffectIndex") || !jsonData.HasValue("SoundEffect") || !jsonData.HasValue("ContEffectIndex") || !jsonData.HasValue("CasterCorpsNum"))
			{
				return;
			}
			int hp = (int)jsonData["HP"];
			int casterCorpsNum = (int)jsonData["CasterCorpsNum"];
			TGSlotPosition slotPosition = new TGSlotPosition((string)jsonData["SlotPosition"]);
			TGBattleCharacter target = null;
			TGBattleSlot slot = null;
			slot = TGBattleSlotManager.Instance.GetSlot(slotPosition);
			if (slot == null || slot.LinkedCharacter == null)
			{
				return;
			}
			target = slot.LinkedCharacter;
			if (target == null)
			{
				return;
			}
			int hpLoss = target.HP - hp;
			target.SyncRaidCharacterHP(hp);
			TGSlotPosition casterPosition = new TGSlotPosition((string)jsonData["CasterSlotPosition"]);
			TGBattleCharacter caster = null;
			TGBattleSlot casterSlot = null;
			casterSlot = TGBattleSlotManager.Instance.GetSlot(casterPosition);
			if (casterSlot != null && casterSlot.LinkedCharacter != null)
			{
				caster = casterSlot.LinkedCharacter;
			}
			// Without NeedDamageEffect only the HP changes, and no numbers, sounds or stack damage
			// are recorded.
			if (!(bool)jsonData["NeedDamageEffect"])
			{
				return;
			}
			if ((bool)jsonData["IsHeal"])
			{
				target.CreateHealNumEffect(-hpLoss);
			}
			else
			{
				List<TGContinousEffect> contEffectList = target.GetContEffectList();
				TGContinousEffect contEffect = null;
				for (int i = 0; i < contEffectList.Count; i++)
				{
					if (contEffectList[i].EffectTable.Index == (int)jsonData["EffectIndex"])
					{
						contEffect = contEffectList[i];
						break;
					}
				}
				TGDamageCalculator.DamageInfo damageInfo = new TGDamageCalculator.DamageInfo();
				if ((bool)jsonData["IsCritical"])
				{
					if (contEffect != null)
					{
						contEffect.PlayEffect(target.transform.position, contEffect.EffectTable.Effects.Critical);
						target.PlayAnimation(contEffect.EffectTable.ApplyingAni);
						TGSoundManager.Instance.PlayBattleSound(contEffect.EffectTable.SoundEffects.Critical);
					}
					damageInfo.damageType = TGDamageCalculator.DamageInfo.DamageType.CRITICAL;
				}
				else
				{
					if (contEffect != null)
					{
						contEffect.PlayEffect(target.transform.position, contEffect.EffectTable.Effects.Hit);
						target.PlayAnimation(contEffect.EffectTable.ApplyingAni);
						TGSoundManager.Instance.PlayBattleSound(contEffect.EffectTable.SoundEffects.Hit);
					}
					damageInfo.damageType = TGDamageCalculator.DamageInfo.DamageType.NORMAL;
				}
				damageInfo.damage = hpLoss;
				// Damage to non-friendly targets is credited to the caster's corps, clamped so the
				// total never goes below 0.
				if (casterCorpsNum >= 0 && casterCorpsNum < TGGlobal.RaidCorpsCount && !target.IsFriendly)
				{
					StackDamages[casterCorpsNum] += hpLoss;
					StackDamages[casterCorpsNum] = Math.Max(StackDamages[casterCorpsNum], 0);
				}
				if (hp != 0)
				{
					target.PlayAnimation("hit");
				}
				target.CreateDamageNumEffect(damageInfo, AttrTypes.Aqua, (int)jsonData["Absorb"]);
			}
			if ((int)jsonData["SoundEffect"] != -1)
			{
				TGSoundManager.Instance.PlayBattleSound((int)jsonData["SoundEffect"]);
			}
			if ((int)jsonData["EffectIndex"] == -1)
			{
				return;
			}
			// Finds the skill that produced the effect. The ultimate wins over a normal skill with
			// the same index. Base hit and critical effects attach to bone Bip01; others use the
			// effect's own attach bone.
			TGSkillBase relSkill = null;
			if ((bool)caster)
			{
				for (int j = 0; j < caster.Skills.Count; j++)
				{
					if (caster.Skills[j].SkillTable.Index == (int)jsonData["RelSkill"])
					{
						relSkill = caster.Skills[j];
						break;
					}
				}
				if (caster.UltiSkill != null && caster.UltiSkill.SkillTable.Index == (int)jsonData["RelSkill"])
				{
					relSkill = caster.UltiSkill;
				}
				if (relSkill != null)
				{
					if ((int)jsonData["EffectIndex"] == relSkill.SkillTable.Effects.BaseCritical || (int)jsonData["EffectIndex"] == relSkill.SkillTable.Effects.BaseHit)
					{
						relSkill.PlaySkillEffect(TGBattle.Instance.CharacterRoot.transform, target.transform.localPosition + target.GetBonePosition("Bip01"), caster.CharacterTable.Stats.ATTR, relSkill.IsMeleeSkill(), (int)jsonData["EffectIndex"], target);
					}
					else
					{
						relSkill.PlaySkillEffect(TGBattle.Instance.CharacterRoot.transform, target.transform.localPosition + target.GetBonePosition(TGEffectsTable.Instance.GetEffect((int)jsonData["EffectIndex"]).AttatchingTo), caster.CharacterTable.Stats.ATTR, relSkill.IsMeleeSkill(), (int)jsonData["EffectIndex"], target);
					}
				}
			}
		}
		else if (C2CPacketOnRelayData.reservedValue == 102)
		{
			JsonData jsonData = JsonMapper.ToObject(C2CPacketOnRelayData.message);
			if (!jsonData.HasValue("CurrentPhase"))
			{
				return;
			}
			int phase = (int)jsonData["CurrentPhase"];
			if (phase < 0 || ((bool)RaidBoss && RaidBoss.BossAdj != null && phase >= RaidBoss.BossAdj.Phases.Count))
			{
				return;
			}
			CurrentPhase = phase;
			if (!TGBattle.Instance.NeedControlBattle)
			{
				StartCoroutine(PhaseRoutine(CurrentPhase));
			}
		}
		else if (C2CPacketOnRelayData.reservedValue == 250)
		{
			JsonData jsonData = JsonMapper.ToObject(C2CPacketOnRelayData.message);
			if (jsonData.HasValue("StoppedRaidTime"))
			{
				StoppedRaidTime = Mathf.Min(StoppedRaidTime, (float)jsonData["StoppedRaidTime"]);
				ToggleRaidTime(ToggleRaidTimeType.USE_ULTI, true);
			}
		}
		else if (C2CPacketOnRelayData.reservedValue == 251)
		{
			JsonData jsonData = JsonMapper.ToObject(C2CPacketOnRelayData.message);
			if (jsonData.HasValue("StoppedRaidTime"))
			{
				StoppedRaidTime = Mathf.Min(StoppedRaidTime, (float)jsonData["StoppedRaidTime"]);
				ToggleRaidTime(ToggleRaidTimeType.USE_ULTI, false);
			}
		}
		else if (C2CPacketOnRelayData.reservedValue == 103)
		{
			JsonData jsonData = JsonMapper.ToObject(C2CPacketOnRelayData.message);
			if (jsonData.HasValue("CorpsNum") && jsonData.HasValue("Ultigauge"))
			{
				int corpsNum = (int)jsonData["CorpsNum"];
				if (corpsNum >= 0 && corpsNum < UltiGauges.Length && corpsNum < TGRaidManager.Instance.MaxUltiGauges.Length)
				{
					SetUltiGauge(corpsNum, (int)jsonData["Ultigauge"]);
				}
			}
		}
	}

	/// <summary>
	/// Marks this seat ready after loading. It records the local max gauge and gives mercenary
	/// seats the global GaugeMax, then broadcasts the finish and sets this seat's ready flag.
	/// </summary>
	public void SendReadyPacket()
	{
		TGRaidManager.Instance.MaxUltiGauges[TGRaidManager.Instance.RaidRoomSlotIdx] = TGMasterInfos.Instance.MaxUltiGuage;
		for (int i = 0; i < TGRaidManager.Instance.RaidRoomUsers.Count; i++)
		{
			if (TGRaidManager.Instance.RaidRoomUsers[i].mercenaryIndex > 0)
			{
				TGRaidManager.Instance.MaxUltiGauges[i] = TGBattleconstsTable.Instance.MainConsts.UltimateSkill.GaugeMax;
			}
		}
		TGRaidManager.Instance.ReqC2CSendRelayLoadingFinish(TGRaidManager.Instance.RaidRoomSlotIdx, Time.frameCount, TGMasterInfos.Instance.MaxUltiGuage);
		TGRaidManager.Instance.IsReady[TGRaidManager.Instance.RaidRoomSlotIdx] = true;
	}

	/// <summary>
	/// Ready means every seat with a user uid is flagged ready; seats whose uid is 0 count as empty
	/// and are skipped.
	/// </summary>
	public bool IsAllReady()
	{
		for (int i = 0; i < TGGlobal.RaidCorpsCount; i++)
		{
			if (!TGRaidManager.Instance.IsReady[i] && TGRaidManager.Instance.RaidRoomUsers[i].userUid != 0L)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Rank is 1 plus the number of other corps with strictly more stacked damage, so ties do not
	/// lower it. With damages [500, 800, 300, 800] and seat 0, the rank is 3.
	/// </summary>
	public int GetRaidRank()
	{
		int result = 1;
		int raidRoomSlotIdx = TGRaidManager.Instance.RaidRoomSlotIdx;
		for (int i = 0; i < StackDamages.Count; i++)
		{
			if (i != raidRoomSlotIdx && StackDamages[i] > StackDamages[raidRoomSlotIdx])
			{
				result++;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the first corps with the strictly highest positive damage, or 0 when no damage is
	/// above 0; [500, 800, 300, 800] gives 1.
	/// </summary>
	public int GetRaidDamageTopIndex()
	{
		int result = 0;
		int topDamage = 0;
		for (int i = 0; i < StackDamages.Count; i++)
		{
			if (StackDamages[i] > topDamage)
			{
				topDamage = StackDamages[i];
				result = i;
			}
		}
		return result;
	}

	public void SetRaidAggressiveColor(bool isred)
	{
		RaidAggressive.gameObject.SetActive(false);
	}

	/// <summary>
	/// Restarts the aggro indicator. Stopping by name ends the previous run so only one animation
	/// moves the marker.
	/// </summary>
	public void ChangeRaidAggressive(int corpsNum)
	{
		RaidAggressive.gameObject.SetActive(false);
		StopCoroutine("SetAggressivePosition");
		StartCoroutine("SetAggressivePosition", corpsNum);
	}

	/// <summary>
	/// Shows the marker for about three seconds, 3 units from the corps' aggressive slot toward
	/// boss slot (0,0). Its screen position is recomputed every frame so it follows camera moves.
	/// </summary>
	private IEnumerator SetAggressivePosition(int corpsNum)
	{
		RaidAggressive.gameObject.SetActive(true);
		TGSlotPosition slot = TGSlotPosition.PartyAggressivePositions[corpsNum];
		TGSlotPosition boss = new TGSlotPosition(0, 0);
		Vector3 dir = (TGBattleSlotManager.Instance.GetSlotPos(boss) - TGBattleSlotManager.Instance.GetSlotPos(slot)).normalized;
		float time = 0f;
		while (true)
		{
			RaidAggressive.transform.localPosition = TGUtil.GetPosInScreen(TGBattleSlotManager.Instance.GetSlotPos(slot) + dir * 3f);
			yield return TGUtil.WaitForEndOfFrame;
			time += Time.deltaTime;
			if (time > 3f)
			{
				break;
			}
		}
		RaidAggressive.gameObject.SetActive(false);
	}
}
