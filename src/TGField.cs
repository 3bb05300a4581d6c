/*
 * Runs the world-field scene. Start loads shared assets, the field model and its node set, and the
 * lightmaps, advancing the loading bar in fixed bands. It then builds the main, party and
 * other-user characters, plays an entry camera move and propagates the field-loaded and
 * node-arrive conditions. Awake stores this component in a static weak reference that backs
 * Instance. Once Start finishes it subscribes to event, indicator and scene-change callbacks
 * (OnDestroy removes them) and polls field events every ten seconds. Node taps, town and dungeon
 * entry, other users' move notices and difficulty changes come in through public methods that
 * update characters and send move packets.
 */
using UnityEngine;
using LitJson;
using System.Collections;
using System.Collections.Generic;

internal class TGField : MonoBehaviour
{
	/// <summary>
	/// Duration in seconds of the camera zoom tween in FieldStartEffectRoutine.
	/// </summary>
	private const float FieldStartEffectTime = 0.8f;

	/// <summary>
	/// Instantiated in Start under the "3DRoot" child at local origin. It stays null if the field
	/// prefab was not found, and ApplyQuality then does nothing.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public GameObject FieldObject;
	/// <summary>
	/// Instance of the field's "NodeSet" prefab, made in Start only when that prefab is found.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public GameObject FieldNodeObject;

	/// <summary>
	/// Set in the inspector. Awake adds a TGDraggableCamera to it if missing. SetCamera and
	/// FieldStartEffectRoutine move it relative to its parent rig.
	/// </summary>
	public Camera FieldCamera;

	/// <summary>
	/// Fetched in Start after LoadGlobalResources has loaded it. The main, party, user and
	/// node-display characters are all instantiated from it, so every creator here must run after
	/// that fetch.
	/// </summary>
	GameObject CharacterPrefab;

	/// <summary>
	/// Created by CreateCharacter. SetCamera, MoveCharToGateDir, OnNodeTapped and the party
	/// routines read it, so they depend on CreateCharacter having run.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public TGFieldCharacter MainCharacter;

	/// <summary>
	/// Bridge to this field's event actor. It is not a component, so Start and OnDestroy call its
	/// OnDestroy explicitly before dropping it.
	/// </summary>
	private TGFieldEventActor FieldEventActor;
	
	/// <summary>
	/// Other players' characters keyed by user UID. CreateUser skips a UID already present, and
	/// RemoveUser destroys the object and drops the entry.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public Dictionary<long, TGFieldCharacter> UserCharacters = new Dictionary<long, TGFieldCharacter>();
	/// <summary>
	/// At most one display character per node index. CreateNodeDispCharacters replaces any existing
	/// entry for the same node.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public Dictionary<int, TGFieldCharacter> NodeDispCharacters = new Dictionary<int, TGFieldCharacter>();
	/// <summary>
	/// Party members other than the default character, rebuilt from scratch by
	/// ResetPartyCharacters.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public List<TGFieldCharacter> PartyCharacters = new List<TGFieldCharacter>();

	/// <summary>
	/// Maps each indicator shown to the node showing it, so OnQuestIndicatorRemoved can call
	/// DestroyIndicator on that same node.
	/// </summary>
	private Dictionary<TGEventElementIndicator, TGFieldNode> Indicators = new Dictionary<TGEventElementIndicator, TGFieldNode>();
	/// <summary>
	/// Table row for TGMasterLocationInfo.CurFieldIndex, chosen first in Start with a fallback to
	/// the start field. Its Prefab name builds the model, node set and lightmap paths.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public TGFieldsTable.Field CurFieldTable;
	/// <summary>
	/// Ship prefab named by CurFieldTable.Ship, fetched in Start after LoadGlobalResources loaded
	/// it.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public GameObject FieldShipPrefab;


	/// <summary>
	/// Set near the end of Start after both condition propagations. Until then UserMove ignores
	/// users that have no character yet.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public bool InitFinished = false;

	/// <summary>
	/// Taken from the instantiated field model. A null value makes ApplyTOD take the plain, non
	/// time-of-day lightmap path.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	private TGLightMapDataHandler lightMapHandler;

	/// <summary>
	/// Weak, so the static Instance accessor does not by itself keep this component reachable. Only
	/// Awake assigns it.
	/// </summary>
	private static System.WeakReference s_Instance = new System.WeakReference(null);

	/// <summary>
	/// Registers this as Instance before Start runs and turns off the main render. It makes sure
	/// the drag camera exists, because Start and FieldStartEffectRoutine use
	/// TGDraggableCamera.Instance. It enables the event UI and sets NeedCallDisableEventUI, so
	/// OnDestroy can disable the UI if loading never reaches the DisableEventUI call in Start.
	/// </summary>
	void Awake() 
	{
		s_Instance.Target = this;

		TGGlobal.ResetMainCamera();
		TGGlobal.ToggleMainRender(false);

		if(FieldCamera.GetComponent<TGDraggableCamera>() == null)
		{
			FieldCamera.gameObject.AddComponent<TGDraggableCamera>();
		}

		TGQualitySelector.OnChangeQualityDelegate += ApplyQuality;

		NeedCallDisableEventUI = true;

		TGEventManager.Instance.EnableEventUI();
	}

	/// <summary>
	/// Removes every handler that Awake and Start add. In C#, removing a handler that was never
	/// added does nothing, so this teardown is fine even if Start was cut short.
	/// </summary>
	void OnDestroy()
	{
		if(FieldEventActor != null)
		{
			FieldEventActor.OnDestroy();
			FieldEventActor = null;
		}

		TGQualitySelector.OnChangeQualityDelegate -= ApplyQuality;

		TGEventManager.OnIndicatorAdded -= OnQuestIndicatorAdded;
		TGEventManager.OnIndicatorRemoved -= OnQuestIndicatorRemoved;
		TGFieldEventManager.OnFieldEventInfoUpdated -= OnFieldEventInfoUpdated;
		TGSceneManager.OnSceneChangeStart -= OnSceneChangeStart;

		PartyCharacters.Clear();
		NodeDispCharacters.Clear();
		UserCharacters.Clear();
		
		// Unity's bool conversion is false for both null and a destroyed character.
		if(MainCharacter)
		{
			MainCharacter.StopMove();
			MainCharacter = null;
		}

		// True only while this component has enabled the event UI and not yet disabled it, so
		// enable and disable stay paired.
		if(NeedCallDisableEventUI)
		{
			TGEventManager.Instance.DisableEventUI();
			NeedCallDisableEventUI = false;
		}
	}
	
	/// <summary>
	/// Subscribed at the end of Start. It halts the main character the moment a scene change
	/// begins.
	/// </summary>
	void OnSceneChangeStart(TGSceneManager.TGScene newScene)
	{
		if(MainCharacter)
		{
			MainCharacter.StopMove();
		}
	}
	
	/// <summary>
	/// Loads shared prefabs and textures one at a time, each awaited before the next, and moves the
	/// bar from 0.01 to 0.09. Start calls it before fetching these assets with TGLoader.Load.
	/// CurFieldTable must already be set, because the ship prefab path comes from it.
	/// </summary>
	public IEnumerator LoadGlobalResources()
	{
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/World/UIWiz_FieldNodeLabel", "prf", TGLoader.AssetType.VOLITILE, null));
		TGUIWndScrLoading.Instance.SetProgress(0.01f);
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/World/UIWiz_FieldCharacter", "prf", TGLoader.AssetType.VOLITILE, null));
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/UI_HeroSlots_Square", "prf", TGLoader.AssetType.VOLITILE, null));
		TGUIWndScrLoading.Instance.SetProgress(0.03f);
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Field/FieldObj_Prison", "prf", TGLoader.AssetType.VOLITILE, null));
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Field/FieldConst", "prf", TGLoader.AssetType.VOLITILE, null));
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync(CurFieldTable.Ship.ShipPrefab, "prf", TGLoader.AssetType.VOLITILE, null));
		TGUIWndScrLoading.Instance.SetProgress(0.05f);
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Field/FieldCharacter", "prf", TGLoader.AssetType.VOLITILE, null));
		TGUIWndScrLoading.Instance.SetProgress(0.07f);
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Common/F_O_SteppingStone_SC", "prf", TGLoader.AssetType.VOLITILE, null));
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Textures/FieldObjs/textures/Tex_F_O_SteppingStone_clear", "tex", TGLoader.AssetType.VOLITILE, null));
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Textures/FieldObjs/textures/Tex_F_O_SteppingStone_field_village", "tex", TGLoader.AssetType.VOLITILE, null));
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Textures/FieldObjs/textures/Tex_F_O_SteppingStone_impossible", "tex", TGLoader.AssetType.VOLITILE, null));
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Textures/FieldObjs/textures/Tex_F_O_SteppingStone_Possible", "tex", TGLoader.AssetType.VOLITILE, null));
		TGUIWndScrLoading.Instance.SetProgress(0.09f);
	}
	
	/// <summary>
	/// Sets a perspective camera and places it at one of three preset local offsets chosen at
	/// random. It aims the camera at the main character plus TGGlobal.FieldCameraOffset, then tilts
	/// the parent rig to 30/45 degrees.
	/// </summary>
	public void SetCamera() 
	{
		FieldCamera.orthographic = false;
		FieldCamera.fieldOfView = 20f;
		FieldCamera.farClipPlane = 300f;
		FieldCamera.nearClipPlane = 10f;
		
		// Integer Random.Range excludes the upper bound, so randnum is 0, 1 or 2 and each preset
		// has equal odds.
		int randnum = Random.Range(0,3);
		
		if( randnum == 0)
		{
			FieldCamera.transform.localPosition = new Vector3(0f, 20f, - 150f); ;
		}
		else if( randnum == 1 )
		{
			FieldCamera.transform.localPosition = new Vector3(30f, 0f, -150f); ;
		}
		else
		{
			FieldCamera.transform.localPosition = new Vector3(-30f, 0f, -150f); ;
		}
		
		// Aims using world positions read before the parent rotation on the next line is applied.
		// FieldStartEffectRoutine later re-aims each frame or resets the local rotation.
		FieldCamera.transform.forward = MainCharacter.transform.position +  TGGlobal.FieldCameraOffset -  FieldCamera.transform.position;
		
		FieldCamera.transform.parent.localRotation = Quaternion.Euler(30f,45f,0f);
	}
	
	/// <summary>
	/// With froce true, snaps the camera to its zoomed local pose at once. Otherwise it disables
	/// dragging, aims at the clamped drag target, waits 0.2 s, then tweens the local position to
	/// (0,0,ZoomValue) over FieldStartEffectTime. It steps the tween by hand each frame so the drag
	/// target can be re-clamped and the camera re-aimed in the same frame. At the end it zeroes the
	/// local rotation and re-enables dragging.
	/// </summary>
	public IEnumerator FieldStartEffectRoutine(bool froce) 
	{
		if (froce)
		{
			FieldCamera.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
			FieldCamera.transform.localPosition = new Vector3(0f, 0f, TGSceneManager.Instance.ZoomValue);
		}
		else
		{
			// Dragging is off during the sweep so input cannot fight the tween.
			FieldCamera.GetComponent<TGDraggableCamera>().enabled = false;
			TGDraggableCamera.Instance.ForceSetDestPos();
			TGDraggableCamera.Instance.ConstrainToBounds();
			
			FieldCamera.transform.forward = TGDraggableCamera.Instance.Trans.position - FieldCamera.transform.position;
			
			yield return TGUtil.GetWaitForSeconds(0.2f);
			
			UITweener tweener = TweenPosition.Begin(FieldCamera.gameObject, FieldStartEffectTime, new Vector3(0f, 0f, TGSceneManager.Instance.ZoomValue));
			// The loop below calls UpdateFunction itself, so the tween step and the re-aim happen
			// together once per frame.
			tweener.UseUpdateFunction = false;
			tweener.method = UITweener.Method.EaseInOut;
			
			// Runs until the tweener is no longer active and enabled.
			while( tweener.isActiveAndEnabled )
			{
				tweener.UpdateFunction();
				TGDraggableCamera.Instance.ForceSetDestPos();
				TGDraggableCamera.Instance.ConstrainToBounds();
				
				FieldCamera.transform.forward = TGDraggableCamera.Instance.Trans.position - FieldCamera.transform.position;
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			// Removes the tweener component that TweenPosition.Begin put on the camera.
			Destroy(tweener);
			
			FieldCamera.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
			FieldCamera.GetComponent<TGDraggableCamera>().enabled = true;
		}
	}

	/// <summary>
	/// True while this component has enabled the event UI and still owes a DisableEventUI call.
	/// Awake and StartChangeDifficulty set it; Start, StartChangeDifficulty and OnDestroy clear it.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public bool NeedCallDisableEventUI = false;

	/// <summary>
	/// Set once the field-loaded condition propagation in Start completes.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public bool FieldLoadedPropagated = false;
	/// <summary>
	/// Set once the node-arrive propagation for the main character's node completes.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public bool FieldNodeArrivePropagated = false;

	/// <summary>
	/// Maps field model load progress 0..1 onto the bar's 0.25..0.40 band. For example, 0.5 gives
	/// 0.25 + 0.075 = 0.325.
	/// </summary>
	void FieldLoading(float progress)
	{
		TGUIWndScrLoading.Instance.SetProgress(0.25f + 0.15f * progress);
	}
	
	/// <summary>
	/// Maps node set load progress 0..1 onto 0.40..0.65. For example, 0.5 gives 0.4 + 0.125 =
	/// 0.525.
	/// </summary>
	void FieldNodeSetLoading(float progress)
	{
		TGUIWndScrLoading.Instance.SetProgress(0.4f + 0.25f * progress);
	}
	
	/// <summary>
	/// The order matters. Field table, shared assets, field model, node set, quality and time of
	/// day come first, then the event actor and node index check. After those come the main and
	/// party characters, other users and camera placement. Then the loading screen hides, a move
	/// packet goes out, the node manager is initialised, the entry effect plays and the conditions
	/// are propagated. Subscriptions, indicators and polling come last. Later steps read
	/// MainCharacter, the bounds set from the field colliders and CurFieldTable, so they cannot
	/// move earlier.
	/// </summary>
	IEnumerator Start() 
	{
		TGSceneManager.Instance.ResetReources();
		
		// If the saved field index has no table row, the index is reset to
		// TGGlobal.StartFieldIndex and looked up again.
		CurFieldTable = TGFieldsTable.Instance.GetField(TGMasterLocationInfo.Instance.CurFieldIndex);
		if (CurFieldTable == null)
		{
			TGMasterLocationInfo.Instance.CurFieldIndex = TGGlobal.StartFieldIndex;
			CurFieldTable = TGFieldsTable.Instance.GetField(TGMasterLocationInfo.Instance.CurFieldIndex);
		}
		
		yield return StartCoroutine(LoadGlobalResources());
		
		// Fetched with Load only after LoadGlobalResources awaited its async load.
		CharacterPrefab = TGLoader.Load("TogData/Field/FieldCharacter", "prf") as GameObject;

		GameObject FieldConstPrefab = (GameObject)TGLoader.Load("TogData/Field/FieldConst", "prf");
		
		// Instantiated once per field load; the instance is not kept in a field.
		Instantiate (FieldConstPrefab);
		TGUIWndScrLoading.Instance.SetProgress(0.10f);
		// CurFieldTable already had the start-field fallback applied above, so it is set here and
		// in LoadGlobalResources.
		FieldShipPrefab = TGLoader.Load(CurFieldTable.Ship.ShipPrefab, "prf") as GameObject;
		TGUIWndScrLoading.Instance.SetProgress(0.12f);
		
		TGSoundManager.Instance.PlayDefaultBGM(); 
		
		TGUIWndScrLoading.Instance.SetProgress(0.17f);
		
		GameObject FieldObjectPrefab = null;
		
		// Awaits the async load with FieldLoading reporting progress, then fetches the prefab with
		// Load. If the result is null, the whole model setup below is skipped.
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Models/Environment/Field/" + CurFieldTable.Prefab, "prf", TGLoader.AssetType.VOLITILE, FieldLoading));
		FieldObjectPrefab = TGLoader.Load("Models/Environment/Field/" + CurFieldTable.Prefab, "prf") as GameObject;
		
		TGUIWndScrLoading.Instance.SetProgress(0.4f);
		if(FieldObjectPrefab != null)
		{
			FieldObject = Instantiate(FieldObjectPrefab);
			lightMapHandler = FieldObject.GetComponent<TGLightMapDataHandler>();
			FieldObject.transform.parent = this.transform.FindChild("3DRoot");
			FieldObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			
			// Drag bounds come from every collider in the field model and are handed to the drag
			// camera before any camera placement.
			Collider[] colliders = FieldObject.GetComponentsInChildren<Collider>();
			Bounds Bounds = TGDraggableCamera.CalcBoundsAndSetDragObject(colliders);
			TGDraggableCamera.Instance.SetBounds(Bounds);

			Transform CameraOverlay = FieldObject.transform.FindChild("CameraOverlay");
			Transform CameraEffectRoot = GameObject.Find("CameraEffectRoot").transform;

			if(CameraOverlay)
			{
				// The children are copied into a list first. Reparenting takes each child out of
				// CameraOverlay, which would shift the indices if GetChild were used inside the
				// moving loop.
				int ChildCount = CameraOverlay.childCount;
				List<Transform> children = new List<Transform>();

				for(int ChildIndex = 0; ChildIndex < ChildCount ; ++ChildIndex)
				{
					Transform ChildObject = CameraOverlay.GetChild(ChildIndex);
					children.Add(ChildObject);
				}

				for(int ChildIndex = 0; ChildIndex < children.Count ; ++ChildIndex)
				{
					Transform ChildObject = children[ChildIndex];
					ChildObject.parent = CameraEffectRoot;
					ChildObject.localPosition = new Vector3(1.0f, 1.0f, 1.0f);
				}
			}

			// The model's "HomeCameras" child, if any, is turned off in the field.
			GameObject HomeCameras = TGUtil.GetChild(FieldObject.transform, "HomeCameras");
			if(HomeCameras)
			{
				HomeCameras.SetActive(false);
			}
		}

		// Same load-then-fetch pattern for "<Prefab>NodeSet", reusing the FieldObjectPrefab
		// variable.
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Models/Environment/Field/" + CurFieldTable.Prefab + "NodeSet", "prf", TGLoader.AssetType.VOLITILE, FieldNodeSetLoading));
		FieldObjectPrefab = TGLoader.Load("Models/Environment/Field/" + CurFieldTable.Prefab + "NodeSet", "prf") as GameObject;
		TGUIWndScrLoading.Instance.SetProgress(0.65f);
		if(FieldObjectPrefab != null)
		{
			FieldNodeObject = Instantiate(FieldObjectPrefab);
			FieldNodeObject.transform.parent = this.transform.FindChild("3DRoot");
			FieldNodeObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		}
		
		// Runs once now that the field model exists. Later quality changes arrive through the
		// delegate subscribed in Awake.
		ApplyQuality();
		
		TGUtil.ResetGlobalShaderProp(Color.white);
		
		yield return StartCoroutine(ApplyTOD());
		
		// Drops any previous actor bridge before a new one is built.
		if(FieldEventActor != null)
		{
			FieldEventActor.OnDestroy();
			FieldEventActor = null;
		}
		
		// Looked up by the current field index composed with 0. When an actor exists, it and the
		// bridge are linked both ways and its event is processed immediately.
		TGEventActor eventActor = TGEventManager.Instance.GetEventActor(TGEventActor.EventActorType.Field, TGEventActor.ComposeKey(TGMasterLocationInfo.Instance.CurFieldIndex, 0));
		if(eventActor != null)
		{
			FieldEventActor = new TGFieldEventActor();
			FieldEventActor.EventActor = eventActor;
			eventActor.EventActorInterface = FieldEventActor;
			eventActor.ProcessEventImmediately();
		}
		
		// Falls back to the node manager's start node when the saved node index does not exist,
		// before CreateCharacter places the main character there.
		if (TGFieldNodeManager.Instance.GetNode(TGMasterLocationInfo.Instance.CurFieldNodeIndex) == null)
		{
			TGMasterLocationInfo.Instance.CurFieldNodeIndex = TGFieldNodeManager.Instance.StartNodeIndex;
		}
		
		// Also builds the party, since CreateCharacter ends with ResetPartyCharacters.
		yield return StartCoroutine(CreateCharacter());
		
		//캐릭터 생성
		yield return StartCoroutine(CreateUsers());
		
		// Camera placement needs MainCharacter, so it follows character creation. The rig position
		// is clamped to the bounds set from the field colliders.
		SetCamera();
		FieldCamera.transform.parent.position = TGDraggableCamera.Instance.CalculateConstrain(MainCharacter.transform.position + TGGlobal.FieldCameraOffset);
		
		TGDraggableCamera.Instance.SetDestPos(MainCharacter.transform.position + TGGlobal.FieldCameraOffset);
		
		// The main character's node index was validated above, so this lookup matches a real node.
		TGFieldNode fieldNode = TGFieldNodeManager.Instance.GetNode(MainCharacter.Location);
		fieldNode.CalcIsConquered();
		TGUIWndScrLoading.Instance.SetProgress(1.0f);
		yield return TGUtil.WaitForEndOfFrame;
		TGUIWndScrLoading.Instance.Hide();
		
		// Reports the current location with no response handler.
		TGMasterLocationInfo.Instance.SendMovePacket(null);
		
		TGFieldNodeManager.Instance.InitFieldNodeManager();
		
		// If an active condition waits on this field loading, the party and main character snap to
		// the gate side and the camera jumps into place. Otherwise the character walks while the
		// camera sweeps. MoveCharToGateDir is not awaited and runs alongside the camera routine.
		if(TGEventManager.Instance.CheckHaveActiveCondition(TGEventConditionFieldLoaded.Create(TGMasterLocationInfo.Instance.CurFieldIndex)))
		{
			StartCoroutine(MoveCharToGateDir(true));
			yield return StartCoroutine(Instance.FieldStartEffectRoutine(true));
		}
		else
		{
			StartCoroutine(MoveCharToGateDir(false));
			yield return StartCoroutine(Instance.FieldStartEffectRoutine(false));
		}
		
		// The event UI enabled in Awake is turned off once the entry effect ends. The flag is
		// cleared so OnDestroy will not disable it again.
		TGEventManager.Instance.DisableEventUI();
		NeedCallDisableEventUI = false;
		
		yield return TGEventManager.Instance.ShowCompletePoopups();
		// Runs after the completion popups. FieldLoadedPropagated becomes true only after the
		// whole propagation finishes.
		yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(TGEventConditionFieldLoaded.Create(TGMasterLocationInfo.Instance.CurFieldIndex)));
		FieldLoadedPropagated = true;
		
		//field loaded하자마자 그 필드 위에 노드에 있는 조건에 의해 실행될 이벤트가 있으면 이 줄에서 실행됨.
		yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(TGEventConditionFieldNodeArrive.Create(Instance.MainCharacter.Location)));
		FieldNodeArrivePropagated = true;
		
		// From here UserMove may create characters for users it did not know.
		Instance.InitFinished = true;
		
		// Each handler is removed before it is added, which keeps a single registration per
		// handler on this instance.
		TGFieldEventManager.OnFieldEventInfoUpdated -= OnFieldEventInfoUpdated;
		TGFieldEventManager.OnFieldEventInfoUpdated += OnFieldEventInfoUpdated;
		
		TGEventManager.OnIndicatorAdded -= OnQuestIndicatorAdded;
		TGEventManager.OnIndicatorRemoved -= OnQuestIndicatorRemoved;
		
		TGEventManager.OnIndicatorAdded += OnQuestIndicatorAdded;
		TGEventManager.OnIndicatorRemoved += OnQuestIndicatorRemoved;
		
		TGSceneManager.OnSceneChangeStart -= OnSceneChangeStart;
		TGSceneManager.OnSceneChangeStart += OnSceneChangeStart;

		// Picks up indicators that were already active before the subscription above, skipping
		// ones already tracked.
		ResetIndicators();
		
		// Started last so the first request goes out after setup is done.
		StartCoroutine(FieldEventUpdate());
	}

	/// <summary>
	/// Sends a field event request every 10 seconds. The loop checks TGField.Instance with Unity's
	/// overloaded comparison, which treats a destroyed component as null.
	/// </summary>
	private IEnumerator FieldEventUpdate()
	{
		while( TGField.Instance != null )
		{
			TGWWW.Instance.RequestHttp(new TGPacketGetFieldEvent(), OnResponseGetFieldEvent, false);
			
			yield return new WaitForSeconds(10.0f);
		}
	}

	
	/// <summary>
	/// Ignores failed requests and responses whose "ret" is false. When a "field_events" string is
	/// present, it is handed to TGFieldEventManager.
	/// </summary>
	public void OnResponseGetFieldEvent(bool Success, JsonData Recv)
	{
		if(Success == false)
			return;
		
		if((bool)Recv["ret"] == false)
			return;
		
		if(Recv.HasValue("field_events") == true)
			TGFieldEventManager.Instance.UpdateFieldEvent((string)Recv["field_events"]);
	}

	/// <summary>
	/// Acts only when the main character stands on a TownNode. With exit direction END it picks the
	/// first linked node. Otherwise it maps the exit gate to an axis and picks the non-null link
	/// whose direction from the town has the largest dot product with it. For example, EAST maps to
	/// Vector3.back, so a link straight along -z (dot 1) beats one along +x (dot 0). Party and main
	/// character then go to a point 2 units from the town toward that node.
	/// </summary>
	IEnumerator MoveCharToGateDir(bool froce)
	{
		//마을에서 나오면 게이트 방향으로...
		TGFieldNode fieldNode = TGFieldNodeManager.Instance.GetNode(MainCharacter.Location);
		if (fieldNode.nodeType == TGFieldNode.NodeType.TownNode)
		{
			TGFieldNode ProperNode = null;
			// Starting at float.MinValue makes the first non-null link win over the empty start.
			float bestDot = float.MinValue;
			Vector3 outdir = Vector3.zero;
			if (TGMasterLocationInfo.Instance.TownExitDir == TGEnums.TownGateDir.END)
			{
				ProperNode = fieldNode.linkedNodes[0] as TGFieldNode;
			}
			else
			{
				if (TGMasterLocationInfo.Instance.TownExitDir == TGEnums.TownGateDir.EAST)
				{
					outdir = Vector3.back;
				}
				else if (TGMasterLocationInfo.Instance.TownExitDir == TGEnums.TownGateDir.WEST)
				{
					outdir = Vector3.forward;
				}
				else if (TGMasterLocationInfo.Instance.TownExitDir == TGEnums.TownGateDir.SOUTH)
				{
					outdir = Vector3.left;
				}
				else if (TGMasterLocationInfo.Instance.TownExitDir == TGEnums.TownGateDir.NORTH)
				{
					outdir = Vector3.right;
				}

				for(int i = 0; i < fieldNode.linkedNodes.Count; i++)
				{
					TGFieldNode linkNode = fieldNode.linkedNodes[i] as TGFieldNode;

					if(linkNode == null)
						continue;

					Vector3 nodedir = (linkNode.transform.position - fieldNode.transform.position).normalized;
					float curDot = Vector3.Dot(nodedir, outdir);

					if(bestDot < curDot)
					{
						ProperNode = linkNode;
						bestDot   = curDot;
					}
				}
			}

			// The offset uses the full 3D direction. For example, a town at (0,0,0) and a node at
			// (10,0,0) give destPos (2,0,0).
			Vector3 destPos = fieldNode.transform.position + (ProperNode.transform.position - fieldNode.transform.position).normalized * 2f;

			for (int i = 0; i < PartyCharacters.Count; i++)
			{
				PartyCharacters[i].transform.position = destPos;
				PartyCharacters[i].StickToGround();
			}
			// Waits one frame after placing the party before moving the main character.
			yield return null;

			if (froce)
			{
				MainCharacter.transform.position = destPos;
				MainCharacter.StickToGround();
			}
			else
			{
				MainCharacter.PlayAnimation("move");
				while(true)
				{
					// startPos is re-read every frame, so path is the remaining horizontal
					// distance. The walk stops once that is under sqrt(0.05), about 0.22, and
					// snaps to the end when a step covers the remainder. For example, 0.3 left
					// (0.09 squared) and a 0.5 step (0.25 squared) give 0.09 <= 0.25, so it snaps.
					Vector3 startPos = MainCharacter.transform.position;
					Vector3 endPos = destPos;
					
					Vector3 path = endPos - startPos;
					path.y = 0.0f;
					
					if(path.sqrMagnitude < 0.05f)
					{
						MainCharacter.PlayAnimation("idle", true);
						break;
					}
					
					Vector3 dir = path;
					dir.y = 0.0f;
					dir.Normalize();
					
					MainCharacter.Forward = dir;
					
					// The step is MoveSpeed * MoveScale * deltaTime along a flattened direction,
					// so only x and z change. StickToGround runs after each step.
					MainCharacter.transform.position = MainCharacter.transform.position + dir * TGFieldConst.Instance.MoveSpeed * TGFieldConst.Instance.MoveScale * Time.deltaTime;
					
					Vector3 currentToStart = MainCharacter.transform.position - startPos;
					currentToStart.y = 0.0f;
					
					if(path.sqrMagnitude < 0.05f || path.sqrMagnitude <= currentToStart.sqrMagnitude)
					{
						MainCharacter.transform.position = endPos;
						MainCharacter.StickToGround();
						MainCharacter.PlayAnimation("idle", true);
						break;
					}
					
					MainCharacter.StickToGround();
					
					yield return null;
				}
			}
		}
	}
	
	/// <summary>
	/// Looks up the BGM row for the field's BGM id and switches to its Index.
	/// </summary>
	public void PlayBGM()
	{
		TGSoundManager.Instance.ChangeBGM(TGBgmsTable.Instance.GetBGM(CurFieldTable.BGM).Index);
	}
	
	/// <summary>
	/// Resets the time of day. If the model's handler uses time of day, it resets weather and loads
	/// LightMapTextureCnt textures from "&lt;Prefab&gt;/&lt;time&gt;/Lightmap-i_comp_light", then
	/// applies and populates TOD. Otherwise it loads from the "&lt;Prefab&gt;" folder itself,
	/// applies, and may reset weather and set the light color. Fog follows curTime in both
	/// branches.
	/// </summary>
	public IEnumerator ApplyTOD()
	{
		TGEnvSystem.TimeOfDay curTime = TGEnvSystem.Instance.ResetTimeOfDay();
		
		if( lightMapHandler && lightMapHandler.UseTimeOfDay == true )
		{
			TGEnvSystem.Instance.ResetWeather();
			
			for(int i = 0; i < TGLightMapDataHandler.LightMapTextureCnt; ++i)
			{	
				// Spreads the bar over 0.65..0.70. For example, with 4 textures, i = 2 gives 0.65
				// + 2 * 0.05 / 4 = 0.675.
				TGUIWndScrLoading.Instance.SetProgress(0.65f + i * 0.05f / TGLightMapDataHandler.LightMapTextureCnt);
				
				yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Textures/LightMaps/Fields/" + CurFieldTable.Prefab + "/" + curTime.ToString() + "/Lightmap-" + i.ToString() + "_comp_light", "tex", TGLoader.AssetType.VOLITILE, null));
			}
			
			TGLightMapDataHandler.ApplyLightMap("Textures/LightMaps/Fields/" + CurFieldTable.Prefab + "/" + curTime.ToString());
			
			TGEnvSystem.Instance.PopulateTOD();
		}
		else
		{
			for(int i = 0 ; i < TGLightMapDataHandler.LightMapTextureCnt; ++i)
			{	
				TGUIWndScrLoading.Instance.SetProgress(0.65f + i * 0.05f/ TGLightMapDataHandler.LightMapTextureCnt);
				yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Textures/LightMaps/Fields/" + CurFieldTable.Prefab + "/Lightmap-" + i.ToString() + "_comp_light", "tex", TGLoader.AssetType.VOLITILE, null));
			}
			
			TGLightMapDataHandler.ApplyLightMap("Textures/LightMaps/Fields/" + CurFieldTable.Prefab);
			if( lightMapHandler )
			{
				if( lightMapHandler.UseWeather == true )
				{
					TGEnvSystem.Instance.ResetWeather();
				}

				lightMapHandler.SetLightColor();
			}
		}
		
		TGSightOfField.Instance.SetFogColor(curTime);
	}
	
	/// <summary>
	/// Does nothing until the field model exists and a node manager is present; then forwards to
	/// each non-null node.
	/// </summary>
	public void ApplyQuality()
	{
		if(FieldObject && TGFieldNodeManager.Instance)
		{
			List<TGFieldNode> NodeList = TGFieldNodeManager.Instance.FieldNodeList;
			
			for(int i = 0; i < NodeList.Count; i++)
			{
				if(NodeList[i] != null)
					NodeList[i].ApplyQuality();
			}  
		}
	}

	/// <summary>
	/// Only moves the drag camera's destination; the rig is not placed at once.
	/// </summary>
	public void SetCameraPos(Vector3 position)
	{
		TGDraggableCamera.Instance.SetDestPos(position);
	}

	/// <summary>
	/// Instantiates the main character at the current node under "3DRoot" and takes its table row
	/// from the default hero's character ID. It waits for that prefab's data to load, then builds
	/// the sprite before SetPort. It finishes by rebuilding the party, which copies the main
	/// character's place.
	/// </summary>
	public IEnumerator CreateCharacter()
	{
		MainCharacter= Instantiate(CharacterPrefab).GetComponent<TGFieldCharacter>();
		MainCharacter.transform.parent = this.transform.FindChild("3DRoot");
		MainCharacter.transform.localPosition = GetNodePosition(TGMasterLocationInfo.Instance.CurFieldNodeIndex);
		MainCharacter.transform.localScale = TGFieldConst.Instance.CharacterScale;
		MainCharacter.characterType = TGFieldCharacter.CharacterType.MAIN_CHARACTER;
		MainCharacter._Location = TGMasterLocationInfo.Instance.CurFieldNodeIndex;
		MainCharacter.Rotation = TGMasterLocationInfo.Instance.CurRotation;

		MainCharacter.CharacterTable = TGCharsTable.Instance.GetCharacter(TGHeroes.Instance.GetHero(TGMasterInfos.Instance.DefaultcharacterIndex).CharacterInfo.CharacterID);
		
		TGCharprefabsTable.CharPrefab CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(MainCharacter.CharacterTable.CharPrefab);
		
		yield return StartCoroutine(TGLoader.LoadCharacterData(CharPrefabTable, false, false));
		
		MainCharacter.CreateSprite();
		MainCharacter.UpdateSprite();
		MainCharacter.StartCharacterBase();
		TGUIWndScrLoading.Instance.SetProgress(0.7f);
		MainCharacter.SetPort();
		yield return StartCoroutine(ResetPartyCharacters());
	}

	/// <summary>
	/// Destroys any existing party objects, then creates one member at a time from the current
	/// member list. Progress is 0.7 + i * 0.2, so index 1 reports 0.9.
	/// </summary>
	public IEnumerator ResetPartyCharacters()
	{
		for (int i = 0; i < PartyCharacters.Count; i++)
		{
			Destroy(PartyCharacters[i].gameObject);
		}
		PartyCharacters.Clear();
		long[] members = TGMasterInfos.Instance.GetCurrentMembers();
		for (int i = 0; i < members.Length; i++)
		{
			// Skips empty slots (0 or below) and the default character, which is already the main
			// character.
			if (members[i] > 0 && members[i] != TGMasterInfos.Instance.DefaultcharacterIndex)
			{
				TGUIWndScrLoading.Instance.SetProgress(.7f + i*.2f);
				yield return StartCoroutine(CreatePartyCharacter(members[i]));
			}
		}
	}

	/// <summary>
	/// Copies the main character's local position, location and rotation. The member joins
	/// PartyCharacters only after its data has loaded.
	/// </summary>
	public IEnumerator CreatePartyCharacter(long inventoryID)
	{
		TGFieldCharacter PartyCharacter = Instantiate(CharacterPrefab).GetComponent<TGFieldCharacter>();
		PartyCharacter.transform.parent = this.transform.FindChild("3DRoot");
		PartyCharacter.transform.localPosition = MainCharacter.transform.localPosition;
		PartyCharacter._Location = MainCharacter._Location;
		PartyCharacter.transform.localScale = TGFieldConst.Instance.CharacterScale;
		PartyCharacter.characterType = TGFieldCharacter.CharacterType.PARTY_CHARS;
		PartyCharacter.Rotation = MainCharacter.Rotation;

		PartyCharacter.CharacterTable = TGCharsTable.Instance.GetCharacter(TGHeroes.Instance.GetHero(inventoryID).CharacterInfo.CharacterID);
		
		TGCharprefabsTable.CharPrefab CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(PartyCharacter.CharacterTable.CharPrefab);
		
		yield return StartCoroutine(TGLoader.LoadCharacterData(CharPrefabTable, false, false));
		
		PartyCharacter.CreateSprite();
		PartyCharacter.UpdateSprite();
		PartyCharacter.StartCharacterBase();
		
		PartyCharacters.Add(PartyCharacter);
	}

	/// <summary>
	/// The MainCharacter field still refers to the destroyed object after this.
	/// </summary>
	public void DestroyCharacter()
	{
		Destroy(MainCharacter.gameObject);
	}
	
	/// <summary>
	/// Values are copied into a list first. Each CreateUser call yields, and enumerating the
	/// dictionary itself across those yields would throw if it changed meanwhile. Users without
	/// location data are skipped.
	/// </summary>
	IEnumerator CreateUsers()
	{
		List<TGUserData> users = new List<TGUserData>();
		
		foreach(var user in TGUserManager.Instance.GetMoveSyncChars())
		{
			users.Add(user.Value);
		}
		
		for(int i = 0; i < users.Count; ++i)
		{
			if (users[i] == null)
				continue;
			
			if (!users[i].getUserLocationData)
				continue;
			
			yield return StartCoroutine(CreateUser(users[i]));
		}
	}
	
	/// <summary>
	/// Exits early when characters are hidden, the UID already has a character, or the user is in
	/// another field, a town or a dungeon. An unknown node index is replaced by the start node in
	/// userdata itself.
	/// </summary>
	IEnumerator CreateUser(TGUserData userdata)
	{
		if (userdata == null)
			yield break;
		
		if (TGGlobal.ShowCharacters == false)
			yield break;
		
		if (UserCharacters.ContainsKey(userdata.UserUID))
			yield break;
		
		if (userdata.fieldIndex != TGMasterLocationInfo.Instance.CurFieldIndex
			|| userdata.isTown 
			|| userdata.isDungeon)
		{
			yield break;
		}
		
		TGFieldCharacter userCharacter = Instantiate(CharacterPrefab).GetComponent<TGFieldCharacter>();
		
		if (TGFieldNodeManager.Instance.GetNode(userdata.fieldlocation) == null)
			userdata.fieldlocation = TGFieldNodeManager.Instance.StartNodeIndex;
		
		userCharacter.FriendData = userdata;
		userCharacter.characterType = TGFieldCharacter.CharacterType.FRIEND_CHARACTER;
		userCharacter._Location = userdata.fieldlocation;
		userCharacter.transform.parent = this.transform.FindChild("3DRoot");
		userCharacter.transform.localPosition = GetNodePosition(userdata.fieldlocation);
		userCharacter.transform.localScale = TGFieldConst.Instance.CharacterScale;
		userCharacter.Rotation = userdata.rotation;
		
		// Registered before the data load yields, so a second call for the same UID during the
		// load exits at the ContainsKey check.
		UserCharacters.Add(userdata.UserUID, userCharacter);
		
		userCharacter.CharacterTable = TGCharsTable.Instance.GetCharacter(userdata.DefaultCharacter);
		if ( userCharacter.CharacterTable != null )
		{
			TGCharprefabsTable.CharPrefab CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(userCharacter.CharacterTable.CharPrefab);
			yield return StartCoroutine(TGLoader.LoadCharacterData(CharPrefabTable, false, false));
		}

		// Unity's comparison is true here if the character was destroyed during the load, for
		// example by RemoveUser.
		if(userCharacter == null)
			yield break;

		userCharacter.CreateSprite();
		userCharacter.UpdateSprite();

		userCharacter.StartCharacterBase();

	}
	
	/// <summary>
	/// Raid nodes get a RAIDMOB character and other nodes a FIELDEVENT one. The node's world
	/// position is used as the local position under "3DRoot". Rotation is random among 0, 1 and 2,
	/// because integer Random.Range excludes 3.
	/// </summary>
	public TGFieldCharacter CreateNodeDispCharacters(TGFieldNode InFieldNode, TGCharsTable.Character InCharacterTable, TGFieldEventManager.FieldEventInfo InFieldEventInfo)
	{
		TGFieldCharacter NodeDispCharacter = Instantiate(CharacterPrefab).GetComponent<TGFieldCharacter>();
		if (InFieldNode.nodeType == TGFieldNode.NodeType.RaidNode)
			NodeDispCharacter.characterType = TGFieldCharacter.CharacterType.RAIDMOB_CHARACTER;
		else
			NodeDispCharacter.characterType = TGFieldCharacter.CharacterType.FIELDEVENT_CHARACTER;
		NodeDispCharacter._Location = InFieldNode.nodeIndex;
		NodeDispCharacter.transform.parent = this.transform.FindChild("3DRoot");
		NodeDispCharacter.transform.localPosition = InFieldNode.transform.position;
		NodeDispCharacter.transform.localScale = TGFieldConst.Instance.CharacterScale;
		NodeDispCharacter.CharacterTable = InCharacterTable;
		NodeDispCharacter.LinkedEvent =  InFieldEventInfo;
		NodeDispCharacter.Rotation = UnityEngine.Random.Range(0, 3);
		
		// An older character on the same node is told NeedDestroyFieldEventChar(false) and removed
		// first, so Add below does not throw on a duplicate key.
		if (NodeDispCharacters.ContainsKey(InFieldNode.nodeIndex) == true)
		{
			NodeDispCharacters[InFieldNode.nodeIndex].NeedDestroyFieldEventChar(false);
			NodeDispCharacters.Remove(InFieldNode.nodeIndex);
		}
		
		NodeDispCharacters.Add(InFieldNode.nodeIndex, NodeDispCharacter);
		
		NodeDispCharacter.CreateSprite();
		NodeDispCharacter.UpdateSprite();
		
		NodeDispCharacter.StartCharacterBase();
		
		return NodeDispCharacter;
	}

	public void ResetPartyDest()
	{
		// Started by name so that StopPartyChars can stop it with the matching string form.
		StartCoroutine("ResetPartyDestRoutine");
	}
	
	/// <summary>
	/// Halts the staggered routine and puts each member on the main character's position and goal
	/// node, stopped and hidden.
	/// </summary>
	public void StopPartyChars()
	{
		StopCoroutine("ResetPartyDestRoutine");
		for (int i = 0; i < PartyCharacters.Count; i++)
		{
			PartyCharacters[i]._Location = MainCharacter.GoalLocation;
			PartyCharacters[i].StopMove();
			PartyCharacters[i].transform.position = MainCharacter.transform.position;
			PartyCharacters[i].SetInvisible(true);
		}
	}
	
	/// <summary>
	/// Captures the goal and main position once, then sends one member every 0.2 s. Three members
	/// move at 0.2, 0.4 and 0.6 s, all toward the goal captured at the start.
	/// </summary>
	public IEnumerator ResetPartyDestRoutine()
	{
		int curGoal = MainCharacter.GoalLocation;
		Vector3 MainCharPosition = MainCharacter.transform.position;
		for (int i = 0; i < PartyCharacters.Count; i++)
		{
			yield return TGUtil.GetWaitForSeconds(0.2f);
			
			PartyCharacters[i].transform.position = MainCharPosition;
			PartyCharacters[i].Location = curGoal;
		}
	}

	//Interface
	public Vector3 GetNodePosition(int nodeIndex)
	{
		// Returns Vector3.zero when the index has no node.
		TGFieldNode FieldNode = TGFieldNodeManager.Instance.GetNode(nodeIndex);
		
		if (FieldNode)
			return FieldNode.transform.position;
		else
			return Vector3.zero;
	}

	public void OnSlotTouched()
	{

	}

	public void OnSlotRelease()
	{
	}

	public void OnNodeTouched(TGFieldNode node)
	{		
	}

	/// <summary>
	/// Ignored during a scene change or while an enter request is pending. A tap on the main
	/// character's own node while it is idle shows the entry button. Any other tap, including on
	/// its node while it is moving, sets Location to the tapped node.
	/// </summary>
	public void OnNodeTapped(TGFieldNode node)
	{
		if(TGSceneManager.Instance.NowChangingScene) 
			return;
		
		if(TGWWWPacketHandler.Instance.ReqEnterFieldNode)
			return;
			
		if (node.nodeIndex == MainCharacter.Location && !MainCharacter.IsMoving)
		{
			TGWorldUI.Instance.ShowEntryButton(node);
		}
		else
		{
			MainCharacter.Location = node.nodeIndex;
		}
	}

	/// <summary>
	/// ReqEnterFieldNode is the shared guard that OnNodeTapped and OnEnterDungeon also check. It is
	/// set before the routine starts, so repeated calls return at once.
	/// </summary>
	public void OnEnterTown(int InTownIndex)
	{
		if(TGWWWPacketHandler.Instance.ReqEnterFieldNode)
			return;

		TGWWWPacketHandler.Instance.ReqEnterFieldNode = true;
		StartCoroutine( OnEnterTownRoutine( InTownIndex ) );
	}

	/// <summary>
	/// If the main character is more than sqrt(0.5), about 0.71, from its node, it first walks
	/// there with the event UI enabled, using the same step and snap rules as MoveCharToGateDir. It
	/// then records the entry gate and the town location and sends a move packet whose response is
	/// handled by OnReceiveEnterTownPacket.
	/// </summary>
	private IEnumerator OnEnterTownRoutine( int InTownIndex )
	{
		TGFieldNode fieldNode = TGFieldNodeManager.Instance.GetNode(MainCharacter.Location);
		if((MainCharacter.transform.position - fieldNode.transform.position).sqrMagnitude > 0.5f)
		{
			TGEventManager.Instance.EnableEventUI();

			Vector3 destPos = fieldNode.transform.position;
			
			yield return null;
			
			MainCharacter.PlayAnimation("move");
			while (true)
			{	
				Vector3 startPos = MainCharacter.transform.position;
				Vector3 endPos = destPos;
				
				Vector3 path = endPos - startPos;
				path.y = 0.0f;
				
				if(path.sqrMagnitude < 0.05f)
				{
					MainCharacter.PlayAnimation("idle", true);
					break;
				}
				
				Vector3 dir = path;
				dir.y = 0.0f;
				dir.Normalize();
				
				MainCharacter.Forward = dir;
				
				MainCharacter.transform.position = MainCharacter.transform.position + dir * TGFieldConst.Instance.MoveSpeed * TGFieldConst.Instance.MoveScale * Time.deltaTime;
				
				Vector3 currentToStart = MainCharacter.transform.position - startPos;
				currentToStart.y = 0.0f;
				
				if(path.sqrMagnitude < 0.05f || path.sqrMagnitude <= currentToStart.sqrMagnitude)
				{
					MainCharacter.transform.position = endPos;
					MainCharacter.StickToGround();
					MainCharacter.PlayAnimation("idle", true);
					break;
				}
				
				MainCharacter.StickToGround();
				
				yield return null;
			}

			TGEventManager.Instance.DisableEventUI();
		}

		TGWWWPacketHandler.Instance.ReqEnterFieldNode = true;

		// Rotation 0 becomes WEST, 1 NORTH, 2 EAST and 3 SOUTH. Any other value leaves
		// TownEnterDir as it was.
		if (MainCharacter.Rotation == 0)
			TGMasterLocationInfo.Instance.TownEnterDir = TGEnums.TownGateDir.WEST;
		else if (MainCharacter.Rotation == 1)
			TGMasterLocationInfo.Instance.TownEnterDir = TGEnums.TownGateDir.NORTH;
		else if (MainCharacter.Rotation == 2)
			TGMasterLocationInfo.Instance.TownEnterDir = TGEnums.TownGateDir.EAST;
		else if (MainCharacter.Rotation == 3)
			TGMasterLocationInfo.Instance.TownEnterDir = TGEnums.TownGateDir.SOUTH;
		TGMasterLocationInfo.Instance.CurFieldNodeIndex = InTownIndex;
		TGMasterLocationInfo.Instance.CurTownNodeIndex = -1;
		TGMasterLocationInfo.Instance.IsInTown = true;
		TGMasterLocationInfo.Instance.CurRotation = (byte)this.MainCharacter.Rotation;
		
		TGMasterLocationInfo.Instance.SendMovePacket(new TGWWW.OnResponseDelegate(TGWWWPacketHandler.Instance.OnReceiveEnterTownPacket));
	}

	/// <summary>
	/// The dungeon ID is the current field node index. Both branches send a move packet handled by
	/// OnReceiveEnterDungeonPacket and differ only in the starting inner node.
	/// </summary>
	public void OnEnterDungeon(int InTownIndex)
	{
		if(TGWWWPacketHandler.Instance.ReqEnterFieldNode)
			return;

		TGWWWPacketHandler.Instance.ReqEnterFieldNode = true;	
		
		TGMasterLocationInfo.Instance.DungeonID = TGMasterLocationInfo.Instance.CurFieldNodeIndex;
		TGMasterLocationInfo.Instance.IsInDungeonField = true;
		
		TGDungeonsTable.Dungeon DungeonInfo = TGDungeonsTable.Instance.GetDungeon(TGMasterLocationInfo.Instance.DungeonID);
		if(DungeonInfo == null)
		{
			ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
			return;
		}
		
		//大型的地城会有地城内部的节点画面。
		if(DungeonInfo.isMassive == true)
		{
			TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = -1;
			
			TGMasterLocationInfo.Instance.SendMovePacket(new TGWWW.OnResponseDelegate(TGWWWPacketHandler.Instance.OnReceiveEnterDungeonPacket));
		}
		else
		{
			TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = TGDungeonFieldNode.GateNodeIndex;
			TGMasterLocationInfo.Instance.SendMovePacket(new TGWWW.OnResponseDelegate(TGWWWPacketHandler.Instance.OnReceiveEnterDungeonPacket));
		}
	}

	/// <summary>
	/// Adds every active indicator that is not yet tracked, through the same path as the added
	/// event.
	/// </summary>
	private void ResetIndicators()
	{
		foreach(var indicator in TGEventManager.Instance.ActiveIndicators)
		{
			TGEventElementIndicator Indicator = indicator.Value;
			if (!Indicators.ContainsKey(Indicator))
				OnQuestIndicatorAdded(Indicator);
		}
	}

	/// <summary>
	/// Used after a difficulty change. It runs the placement logic for every active indicator,
	/// tracked or not, so marks for the new difficulty are created and mismatched nodes lose their
	/// EventMark. It stops entirely if no node manager exists.
	/// </summary>
	private void ResetIndicatorsObj()
	{
		foreach(var indicator in TGEventManager.Instance.ActiveIndicators)
		{
			TGEventElementIndicator Indicator = indicator.Value;
				if (Indicator != null)
				{
					if(TGFieldNodeManager.Instance == null)
						return;

					TGFieldNode FieldNode = TGFieldNodeManager.Instance.GetNode(Indicator.GetInt("FieldNodeIndex", -1));
					if (FieldNode == null)
					{
						TGDungeonsTable.Dungeon dungeonElem = TGDungeonsTable.Instance.GetDungeon(Indicator.GetInt("FieldNodeIndex", -1));
						if (dungeonElem != null && dungeonElem.LinkTown != -1)
							FieldNode = TGFieldNodeManager.Instance.GetNode(dungeonElem.LinkTown);
					}

					if(FieldNode)
					{
						if(Indicator.quest.Difficulty == TGMasterInfos.GetCurrentDifficulty())
						{
							FieldNode.CreateIndicator(Indicator);
							if (!Indicators.ContainsKey(Indicator))
								Indicators.Add(Indicator, FieldNode);
						}
						else
						{
							if(FieldNode.EventMark != null)
							{
								Destroy(FieldNode.EventMark);
								FieldNode.EventMark = null;
							}
						}
					}
				}
			}
	}

	/// <summary>
	/// Resolves "FieldNodeIndex" (default -1) to a node. If there is none, it treats the index as a
	/// dungeon ID and uses that dungeon's LinkTown, where -1 means no town. It creates the mark
	/// only when the quest difficulty matches the current one; otherwise it destroys the node's
	/// EventMark.
	/// </summary>
	void OnQuestIndicatorAdded(TGEventElementIndicator Indicator)
	{
		if(TGFieldNodeManager.Instance == null)
			return;

		TGFieldNode FieldNode = TGFieldNodeManager.Instance.GetNode(Indicator.GetInt("FieldNodeIndex", -1));
		if(FieldNode == null)
		{
			TGDungeonsTable.Dungeon dungeonElem = TGDungeonsTable.Instance.GetDungeon(Indicator.GetInt("FieldNodeIndex", -1));
			if(dungeonElem != null && dungeonElem.LinkTown != -1)
				FieldNode = TGFieldNodeManager.Instance.GetNode(dungeonElem.LinkTown);
		}

		if(FieldNode)
		{
			if(Indicator.quest.Difficulty == TGMasterInfos.GetCurrentDifficulty())
			{
				FieldNode.CreateIndicator(Indicator);
				if (!Indicators.ContainsKey(Indicator))
					Indicators.Add(Indicator, FieldNode);
			}
			else
			{
				if(FieldNode.EventMark != null)
				{
					Destroy(FieldNode.EventMark);
					FieldNode.EventMark = null;
				}
			}
		}
	}

	/// <summary>
	/// Only indicators this field tracked are destroyed, on the node that showed them.
	/// </summary>
	void OnQuestIndicatorRemoved(TGEventElementIndicator Indicator)
	{
		if (Indicators.ContainsKey(Indicator))
		{
			Indicators[Indicator].DestroyIndicator(Indicator);
			Indicators.Remove(Indicator);
		}
	}

	/// <summary>
	/// For a known user, leaving this field or entering a town or dungeon removes the character;
	/// otherwise its Location is set. An unknown user is created only when characters are shown,
	/// Start has finished, the user is not in a town or dungeon and the user is in the move-sync
	/// list. CreateUser then checks the field index.
	/// </summary>
	public void UserMove(TGPacketS2CNotiMoveUser notiMoveUser)
	{
		if(UserCharacters.ContainsKey(notiMoveUser.uid))
		{
			TGFieldCharacter userChar = UserCharacters[notiMoveUser.uid];
			if (notiMoveUser.fieldIndex != TGMasterLocationInfo.Instance.CurFieldIndex
				|| notiMoveUser.isTown ||  notiMoveUser.isDungeon)
			{
				RemoveUser(notiMoveUser.uid);
			}
			else
			{
				userChar.Location = notiMoveUser.fieldLocation;
			}
		}
		else
		{
			if(TGGlobal.ShowCharacters == false)
				return;
			if (InitFinished == false)
				return;
			if (notiMoveUser.isTown || notiMoveUser.isDungeon)
				return;
			
			TGUserData userdata = null;
			if (TGUserManager.Instance.GetMoveSyncChars().TryGetValue(notiMoveUser.uid, out userdata))
				StartCoroutine(CreateUser(userdata));
		}
	}

	/// <summary>
	/// Does nothing for an unknown UID.
	/// </summary>
	public void RemoveUser(long userUID)
	{
		TGFieldCharacter userChar = null;
		if (UserCharacters.TryGetValue(userUID, out userChar))
		{
			UserCharacters.Remove(userUID);
			Destroy(userChar.gameObject);
		}
	}

	public void OnFieldEventInfoUpdated(int fieldIndex ,int fieldNodeIndex)
	{
        //현재 가려는 욕심에 의해 마을은 이제 본인이 위치하지 않아도 disappear 이벤트가 발생되게 한다.
        if( TGMasterLocationInfo.Instance.CurFieldIndex != fieldIndex )
		    return;
		
		// The node's update coroutine runs on this component.
		TGFieldNode FieldNode = TGFieldNodeManager.Instance.GetNode(fieldNodeIndex);
		
		if(FieldNode)
			StartCoroutine(FieldNode.UpdateFieldEventInfo());
	}

	public void OnDiffiCultyChanged(TGEnums.DungeonDifficulty InDifficulty)
	{
		StartCoroutine(StartChangeDifficulty(InDifficulty));
	}

	/// <summary>
	/// Sets the flag before enabling the event UI, so OnDestroy can balance it if the object goes
	/// away mid-dissolve. It waits for the dissolve, resets road info and stops the effect. It then
	/// disables the UI and rebuilds indicator marks for the new difficulty.
	/// </summary>
	IEnumerator StartChangeDifficulty(TGEnums.DungeonDifficulty InDifficulty)
	{
		NeedCallDisableEventUI = true;
		TGEventManager.Instance.EnableEventUI();
		yield return StartCoroutine(TGSceneEffectManager.Instance.StartDissolveEffectRoutine());

		TGFieldNodeManager.Instance.ResetRoadInfos();
		TGSceneEffectManager.Instance.Stop();

		TGEventManager.Instance.DisableEventUI();

		ResetIndicatorsObj();

		NeedCallDisableEventUI = false;
	}

	public static TGField Instance
	{
		get
		{
			// Null before any field's Awake; otherwise the field whose Awake ran last.
			return (TGField)s_Instance.Target;
		}
	}
}
