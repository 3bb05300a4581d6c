/*
 * Runs a town scene in Unity: it loads the town model, building interiors and lightmaps, spawns
 * the player's main and party characters, NPCs and other users' characters, and then handles
 * movement, building transitions, quest indicators and leaving the town. Start (or WarpTownRoutine
 * on a warp) calls LoadGlobalResources, then InitTown, then StartTown; each step fills the loading
 * bar. Most state lives in the dictionaries on this component and in TGMasterLocationInfo, which
 * holds a composed long town node index that pairs a building index (0 is outdoors) with a grid
 * position. NeedCallDisableEventUI records that the event UI was enabled and still has to be
 * disabled, either by the matching transition or by OnDestroy.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

class TGTown : MonoBehaviour
{
    /// <summary>
    /// Target held by the tapped object. OnNodeTapped, ResetTartgetNode and the building
    /// transitions clear it to null.
    /// </summary>
    public static WeakReference TargetObject = new WeakReference(null);

    /// <summary>
    /// Held weakly, so this static does not by itself keep the component from being collected.
    /// Awake sets it, and Instance casts it back, giving null before Awake has run.
    /// </summary>
    private static WeakReference s_Instance = new WeakReference(null);
    public static TGTown Instance { get { return (TGTown)s_Instance.Target; } }

    /// <summary>
    /// Enables the event UI as soon as the component wakes. The flag set after it makes OnDestroy
    /// disable the UI again if StartTown never reaches its own DisableEventUI call. The quality
    /// handler added here is removed in ReleaseTown.
    /// </summary>
    private void Awake()
    {
        s_Instance.Target = this;
        TGGlobal.ResetMainCamera();
        TGGlobal.ToggleMainRender(false);
        TGQualitySelector.OnChangeQualityDelegate += ApplyQuality;
        TGEventManager.Instance.EnableEventUI();
        NeedCallDisableEventUI = true;
    }

    [HideInInspector]
    [NonSerialized]
    public GameObject TownObject;

    [HideInInspector]
    [NonSerialized]
    public GameObject TownNodeObject;

    [HideInInspector]
    [NonSerialized]
    public TGTownCharacter MainCharacter;

    /// <summary>
    /// Other users' characters, keyed by UserUID. CreateUser adds to it, and RemoveUser and
    /// WarpTownRoutine remove from it.
    /// </summary>
    [HideInInspector]
    [NonSerialized]
    public Dictionary<long, TGTownCharacter> UserCharacters = new Dictionary<long, TGTownCharacter>();

    /// <summary>
    /// NPC characters keyed by the NodeIndex of the town node that owns them. CreateNPC refuses a
    /// second NPC for a node already in this map.
    /// </summary>
    [HideInInspector]
    [NonSerialized]
    public Dictionary<int, TGTownCharacter> NPCCharacters = new Dictionary<int, TGTownCharacter>();

    /// <summary>
    /// Buildings that have a row in the buildings table, keyed by BuildingIndex. LoadTownInsides
    /// clears and refills it.
    /// </summary>
    [HideInInspector]
    [NonSerialized]
    public Dictionary<int, TGTownBuilding> TownBuildings = new Dictionary<int, TGTownBuilding>();

    /// <summary>
    /// Building interiors keyed by building index. GetGridPos, CalcGridsOnWay, OnBackTown and
    /// others look here whenever an index is not found in TownBuildings.
    /// </summary>
    [HideInInspector]
    [NonSerialized]
    public Dictionary<int, TGTownBuildingInside> LinkedTownBuildings = new Dictionary<int, TGTownBuildingInside>();

    /// <summary>
    /// Maps each quest indicator to the town node that displays it, so OnQuestIndicatorRemoved can
    /// ask that node to destroy it. ResetIndicators skips indicators already present.
    /// </summary>
    private Dictionary<TGEventElementIndicator, TGTownNode> Indicators = new Dictionary<TGEventElementIndicator, TGTownNode>();

    [HideInInspector]
    [NonSerialized]
    public List<TGTownCharacter> PartyCharacters = new List<TGTownCharacter>();

    /// <summary>
    /// Set only at the very end of StartTown. Until then UserMove ignores all town movement
    /// notices.
    /// </summary>
    [HideInInspector]
    [NonSerialized]
    public bool InitFinished = false;

    //카메라 세팅
    public Camera TownCamera;

    //캐릭터를 동적로드하기위한 프리팹
    private GameObject CharacterPrefab;

    /// <summary>
    /// Table row for the current field node, read in InitTown. When it is null, LoadTown loads
    /// nothing.
    /// </summary>
    private TGTownsTable.Town CurTown;
    private TGTownEventActor TownEventActor = null;

    /// <summary>
    /// Prefab name actually loaded, which is the town's Prefab unless the event actor's
    /// "PrefabChange" value overrides it. ApplyTOD also builds the lightmap folder path from it.
    /// </summary>
    [HideInInspector]
    [NonSerialized]
    private string CurPrefabName = string.Empty;

    /// <summary>
    /// Indicator object shown for quests that lead out of the town. LateUpdate pins it to a gate or
    /// to the screen edge.
    /// </summary>
    private GameObject ExitIndicator;

    public GameObject TownTouchPointPrefab;
    [HideInInspector]
    [NonSerialized]
    public GameObject TownTouchPoint;

    [HideInInspector]
    [NonSerialized]
    public GameObject TownConst;

    /// <summary>
    /// Bounds of all colliders in the town model, used by ResetCameraBounds whenever the character
    /// is outdoors or no interior matches.
    /// </summary>
    Bounds TownObjectBounds = new Bounds();

    [HideInInspector]
    [NonSerialized]
    public bool BlockMove = false;

    [HideInInspector]
    [NonSerialized]
    private TGLightMapDataHandler lightMapHandler;

    /// <summary>
    /// True while the event UI is enabled by this component and still has to be disabled.
    /// StartEnterBuildingEffectRoutine refuses to start while it is set.
    /// </summary>
    [HideInInspector]
    [NonSerialized]
    public bool NeedCallDisableEventUI = false;

    /// <summary>
    /// Invoked after a building transition with the new building index, where 0 means the character
    /// is back outdoors.
    /// </summary>
    public BuildingChangedDelegate OnBuildingChanged;
    public delegate void BuildingChangedDelegate(int BuildingIndex);


    //타운씬 시작 이펙트
    public void SetCamera()
    {
        // Puts the camera at its pre-intro pose: perspective, narrow field of view, and pulled
        // back and off to the side in local space. TownStartEffectRoutine later tweens it from
        // here to the zoom position.
        TownCamera.orthographic = false;
        TownCamera.fieldOfView = 20;
        TownCamera.farClipPlane = 300;
        TownCamera.nearClipPlane = 10;
        TownCamera.transform.localPosition = new Vector3(-30, 0, -185);

        // Without drag, the camera aims at the draggable rig's transform. With drag, it aims at
        // the main character plus the field offset, and the parent rig moves to that point after
        // clamping by CalculateConstrain. The drag branch therefore needs MainCharacter to exist.
        if (!TGDraggableCamera.Instance.DragEnable)
            TownCamera.transform.forward = TGDraggableCamera.Instance.Trans.position - TownCamera.transform.position;
        else
        {
            TownCamera.transform.forward = MainCharacter.transform.position + TGGlobal.FieldCameraOffset - TownCamera.transform.position;
            TownCamera.transform.parent.position = TGDraggableCamera.Instance.CalculateConstrain(MainCharacter.transform.position + TGGlobal.FieldCameraOffset);
        }
        
        // Fixed tilt and yaw of the camera rig. It is applied after aiming, so the forward set
        // above is computed against the rig's previous rotation.
        TownCamera.transform.parent.localRotation = Quaternion.Euler(30, 135, 0);
    }

    public IEnumerator TownStartEffectRoutine()
    {
        // The draggable camera component is disabled during the intro, so its own update does not
        // fight the tween. It is re-enabled at the end.
        TownCamera.GetComponent<TGDraggableCamera>().enabled = false;
        TGDraggableCamera.Instance.ForceSetDestPos(false);
        TGDraggableCamera.Instance.ConstrainToBounds();
        TownCamera.transform.forward = TGDraggableCamera.Instance.Trans.position - TownCamera.transform.position;

        yield return TGUtil.GetWaitForSeconds(0.2f);
        // Moves the camera's local position to (0, 0, ZoomValue) over 0.8 seconds. Automatic
        // updates are turned off, so this loop steps the tween itself and re-aims the camera in
        // the same frame, after each step.
        var tweener = TweenPosition.Begin(TownCamera.gameObject, 0.8f, new Vector3(0, 0, TGSceneManager.Instance.ZoomValue));
        tweener.UseUpdateFunction = false;

        tweener.method = UITweener.Method.EaseInOut;
        // Runs for as long as the tweener component stays active and enabled. Each pass advances
        // the tween, clamps the rig to bounds and points the camera back at the rig.
        while (tweener.isActiveAndEnabled)
        {
            tweener.UpdateFunction();
            TGDraggableCamera.Instance.ForceSetDestPos(false);
            TGDraggableCamera.Instance.ConstrainToBounds();
            TownCamera.transform.forward = TGDraggableCamera.Instance.Trans.position - TownCamera.transform.position;
            yield return null;
        }

        // Removes the temporary tweener component, so the next intro run starts with a fresh one.
        GameObject.Destroy(tweener);

        TownCamera.transform.localRotation = Quaternion.Euler(0, 0, 0);
        TownCamera.GetComponent<TGDraggableCamera>().enabled = true;
    }

    /// <summary>
    /// Jumps straight to the end state of TownStartEffectRoutine. StartTown uses it when a
    /// town-arrive event condition is active, so the event does not have to wait for the animation.
    /// </summary>
    public void TownStartEffectForce()
    {
        TownCamera.transform.localRotation = Quaternion.Euler(0, 0, 0);
        TownCamera.transform.localPosition = new Vector3(0, 0, TGSceneManager.Instance.ZoomValue);
    }

    /// <summary>
    /// Loads the assets shared by every town in a fixed order. The loading bar advances from 0.01
    /// to 0.08 as each load completes, and InitTown later reads two of these assets synchronously
    /// through TGLoader.Load.
    /// </summary>
    public IEnumerator LoadGlobalResources()
    {
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/UI_HeroSlots_Square", "prf"));
        TGUIWndScrLoading.Instance.SetProgress(0.01f);

        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Town/TownConst", "prf"));
        TGUIWndScrLoading.Instance.SetProgress(0.03f);

        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Town/TownCharacter", "prf"));
        TGUIWndScrLoading.Instance.SetProgress(0.05f);

        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/World/UIWiz_FieldCharacter", "prf"));
        TGUIWndScrLoading.Instance.SetProgress(0.06f);

        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("TogData/Common/F_O_Arrow_Blue", "prf"));
        TGUIWndScrLoading.Instance.SetProgress(0.08f);
    }

    private IEnumerator InitTown()
    {
        TGUtil.ResetGlobalShaderProp(Color.white);

        // The touch-point marker is created only once, and inactive. After a warp the existing
        // instance is kept.
        if ((TownTouchPoint == null) && (TownTouchPointPrefab != null))
        {
            TownTouchPoint = Instantiate(TownTouchPointPrefab);
            TownTouchPoint.SetActive(false);
        }

        // TownConst is also created only once. After a warp the existing instance survives,
        // because WarpTownRoutine does not destroy it.
        if (TownConst == null)
        {
            GameObject TownConstPrefab = TGLoader.Load("TogData/Town/TownConst", "prf") as GameObject;
            if (TownConstPrefab != null)
            {
                TownConst = Instantiate(TownConstPrefab);
            }
        }

        CharacterPrefab = TGLoader.Load("TogData/Town/TownCharacter", "prf") as GameObject;
        TGUIWndScrLoading.Instance.SetProgress(0.09f);

        // Adds the drag behaviour to the town camera when it lacks one. A missing camera is
        // logged, and loading goes on anyway.
        if (TownCamera != null && TownCamera.GetComponent<TGDraggableCamera>() == null)
            TownCamera.gameObject.AddComponent<TGDraggableCamera>();
        else if (TownCamera == null)
            ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);

        // With no location info there is nothing to load, so InitTown ends here. Start then
        // carries on with an empty town.
        if (TGMasterLocationInfo.Instance == null)
            yield break;

        CurTown = TGTownsTable.Instance.GetTown(TGMasterLocationInfo.Instance.CurFieldNodeIndex);
        TGUIWndScrLoading.Instance.SetProgress(0.13f);

        // Looks up the town event actor keyed on the current field node. Both keys are registered
        // with empty values before the actor processes its events, so LoadTown and PlayBGM can
        // read "PrefabChange" and "ChangeBGM" even when no event sets them.
        TGEventActor eventActor = TGEventManager.Instance.GetEventActor(TGEventActor.EventActorType.Town
            , TGEventActor.ComposeKey(TGMasterLocationInfo.Instance.CurFieldNodeIndex));
        if (eventActor != null)
        {
            TownEventActor = new TGTownEventActor();
            TownEventActor.EventActor = eventActor;

            eventActor.AddValue("PrefabChange", string.Empty);
            eventActor.AddValue("ChangeBGM", string.Empty);

            eventActor.EventActorInterface = TownEventActor;
            eventActor.ProcessEventImmediately();
        }

        TGSoundManager.Instance.PlayDefaultBGM();
        TGUIWndScrLoading.Instance.SetProgress(0.14f);

        // The town model has to exist before the start position is computed, because TownBuildings
        // is filled inside LoadTown.
        yield return StartCoroutine(LoadTown());

        ApplyQuality();

        List<int> GridsOnWay = new List<int>();
        int startPos = -1;

        // Picks the grid cell the character should enter at. Building 0 (outdoors) uses the town's
        // start cell. A building or linked interior uses the grid of its END gate, and an unknown
        // building index falls back to the outdoor start cell.
        int CurBuildingIndex = TGMasterLocationInfo.Instance.CurTownBuildingIndex;
        if (CurBuildingIndex == 0)
        {
            startPos = TGTownNodeManager.Instance.GetStartComposedPos();
        }
        else
        {
            TGTownBuilding CurTownBuilding = null;
            TGTownBuildingInside CurTownBuildingInside = null;
            if (TownBuildings.TryGetValue(CurBuildingIndex, out CurTownBuilding))
            {
                int[] gateGrid = CurTownBuilding.GetGateGrid(TGEnums.TownGateDir.END);
                startPos = TGNavGridHelper.ComposePos(gateGrid[0], gateGrid[1]);
            }
            else if (LinkedTownBuildings.TryGetValue(CurBuildingIndex, out CurTownBuildingInside))
            {
                int[] gateGrid = CurTownBuildingInside.GetGateGrid(TGEnums.TownGateDir.END);
                startPos = TGNavGridHelper.ComposePos(gateGrid[0], gateGrid[1]);
            }
            else
            {
                startPos = TGTownNodeManager.Instance.GetStartComposedPos();
            }
        }

        // When the saved grid cell differs from the entry cell, the saved position is checked by
        // finding a path from it to the entry cell. If there is no saved node (-1), the path is
        // empty, or the path does not end at the entry cell, the saved node becomes (building 0,
        // entry cell).
        if (startPos != TGMasterLocationInfo.Instance.CurTownGridIndex)
        {
            CalcGridsOnWay(startPos, TGMasterLocationInfo.Instance.CurTownNodeIndex, ref GridsOnWay);
            if (TGMasterLocationInfo.Instance.CurTownNodeIndex == -1 || GridsOnWay.Count == 0 || GridsOnWay[GridsOnWay.Count - 1] != startPos)
                TGMasterLocationInfo.Instance.CurTownNodeIndex = TGMasterLocationInfo.ComposeTownNodeIndex(0, startPos);
        }

        //캐릭터설정
        yield return StartCoroutine(CreateCharacter());

        // Other users are spawned as separate coroutines and not awaited, so loading does not wait
        // for their character data.
        CreateUsers();

        //포인트 라이트 세팅
        if (TGEnvSystem.Instance != null)
        {
            // Environment effects are turned off while the main character starts inside a building
            // and on while it starts outdoors. The building transitions toggle them the same way.
            if (MainCharacter.BuildingIndex != 0)
                TGEnvSystem.Instance.ToggleEffect(false);
            else
                TGEnvSystem.Instance.ToggleEffect(true);
        }
    }

    private IEnumerator Start()
    {
        // Start runs the full startup in order: resources, town initialisation, loading bar to
        // 100%, one frame, title, hide loading, then StartTown. Only after these does it handle a
        // reserved quest.
        TGSceneManager.Instance.ResetReources();

        yield return LoadGlobalResources();

        yield return StartCoroutine(InitTown());
        TGUIWndScrLoading.Instance.SetProgress(1);

        yield return TGUtil.WaitForEndOfFrame;

        ResetTownTitle();

        TGUIWndScrLoading.Instance.Hide();

        yield return StartCoroutine(StartTown(true));

        // Clears the entry direction once the town has started, so a later scene load does not
        // reuse it.
        TGMasterLocationInfo.Instance.TownEnterDir = TGEnums.TownGateDir.END;

        //타운에 입장할 때 퀘스트 연계가 있는경우 바로 타운에 배치된 연계 NPC의 위치로 마우스 전환
        if (TGEventManager.Instance.ReservedQuest != null)
        {
            // Handles a quest reserved for town entry. If the quest is in progress, the town node
            // whose NodeIndex equals the quest's "Owner" value is tapped, which sends the
            // character toward that NPC. Otherwise the quest is started and awaited. Either way
            // the reservation is cleared afterwards.
            if (TGEventManager.Instance.ReservedQuest.IsProgressing())
            {
                int OwnerIndex = TGEventManager.Instance.ReservedQuest.GetInt("Owner");
                if (OwnerIndex != -1)
                {
                    foreach (var item in TGTownNodeManager.Instance.mTownNodes)
                    {
                        if (item.Value.NodeIndex == OwnerIndex)
                        {
                            item.Value.OnSlotTap();
                            break;
                        }
                    }
                }
                TGEventManager.Instance.ReservedQuest = null;
            }
            else
            {
                yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.ReservedQuest.StartQuest(true));
                TGEventManager.Instance.ReservedQuest = null;
            }
        }
    }

    /// <summary>
    /// Finishes entering the town, both on first load and after a warp. It hooks events, fixes the
    /// start position, sets up the camera, plays or skips the intro, closes the event UI, shows
    /// completion popups, fires the town-arrive condition, and finally sets InitFinished.
    /// </summary>
    private IEnumerator StartTown(bool needCheckPrevScene)
    {
        // Started without waiting. ResetIndicators itself waits two frames before it adds the
        // indicators.
        StartCoroutine(ResetIndicators());

        // Each handler is removed before it is added, so calling StartTown again after a warp
        // leaves exactly one subscription of each.
        TGEventManager.OnIndicatorAdded -= OnQuestIndicatorAdded;
        TGEventManager.OnIndicatorRemoved -= OnQuestIndicatorRemoved;
        TGSceneManager.OnSceneChangeStart -= OnSceneChangeStart;
        TGEventManager.OnIndicatorAdded += OnQuestIndicatorAdded;
        TGEventManager.OnIndicatorRemoved += OnQuestIndicatorRemoved;
        TGSceneManager.OnSceneChangeStart += OnSceneChangeStart;

        // 처음 입장했고 퀘스트원격이동으로 넘어온 게 아닌 경우에는 처음 위치에서 시작
        if (TGSceneManager.Instance.PrevScene == TGSceneManager.TGScene.TG_FIELD && needCheckPrevScene
            && !TGMasterLocationInfo.Instance.SetTownPosFromQuest)
        {
            TGMasterLocationInfo.Instance.CurTownNodeIndex = TGTownNodeManager.Instance.GetStartComposedPos();
        }
        TGMasterLocationInfo.Instance.SetTownPosFromQuest = false;

        ResetCameraBounds();

        SetCamera();

        //카메라 설정
        TGDraggableCamera.Instance.SetDestPos(MainCharacter.transform.position + TGGlobal.FieldCameraOffset);

        // With an active town-arrive event waiting, the camera jumps to its final pose. Otherwise
        // the animated intro plays, and StartTown waits for it to finish.
        if (TGEventManager.Instance.CheckHaveActiveCondition(TGEventConditionTownArrive.Create(TGMasterLocationInfo.Instance.CurFieldNodeIndex)))
            TownStartEffectForce();
        else
            yield return StartCoroutine(TownStartEffectRoutine());

        //이벤트 UI제거
        TGEventManager.Instance.DisableEventUI();
        // Cleared together with the DisableEventUI call, so OnDestroy will not disable the event
        // UI a second time.
        NeedCallDisableEventUI = false;

        yield return TGEventManager.Instance.ShowCompletePoopups();

        yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(
            TGEventConditionTownArrive.Create(TGMasterLocationInfo.Instance.CurFieldNodeIndex)));

        ShowTownStartEffect();

        InitFinished = true;
    }

    public TGTownsTable.Town GetCurrentTown()
    {
        return CurTown;
    }

    public void ShowTownStartEffect()
    {
    }

    public void ApplyQuality()
    {
    }

    /// <summary>
    /// Maps the town model's load progress from 0 to 1 onto the 0.14 to 0.35 span of the loading
    /// bar. For example, 0.5 gives 0.14 + 0.105 = 0.245.
    /// </summary>
    private void TownLoadCallback(float progress)
    {
        TGUIWndScrLoading.Instance.SetProgress(0.14f + 0.21f * progress);
    }

    /// <summary>
    /// Maps progress from 0 to 1 onto 0.35 to 0.48 of the loading bar.
    /// </summary>
    private void TownNodeSetLoadCallback(float progress)
    {
        TGUIWndScrLoading.Instance.SetProgress(0.35f + 0.13f * progress);
    }

    private IEnumerator LoadTown()
    {
        if (CurTown == null)
            yield break;

        // The event actor's "PrefabChange" value replaces the table prefab only when it is
        // non-empty.
        CurPrefabName = CurTown.Prefab;
        if (TownEventActor != null && TownEventActor.EventActor != null)
        {
            string PrefabChange = TownEventActor.EventActor.GetString("PrefabChange");
            if (!PrefabChange.Equals(string.Empty))
                CurPrefabName = PrefabChange;
        }

        GameObject TownObjectPrefab = null;
        // First loads the model asynchronously as a volatile asset while reporting progress
        // through TownLoadCallback. Then it fetches the same path through the synchronous Load to
        // get the GameObject.
        yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Models/Environment/Town/" + CurPrefabName, "prf"
            , TGLoader.AssetType.VOLITILE, TownLoadCallback));
        TownObjectPrefab = TGLoader.Load("Models/Environment/Town/" + CurPrefabName, "prf") as GameObject;
        TGUIWndScrLoading.Instance.SetProgress(0.35f);

        if (TownObjectPrefab != null)
        {
            TownObject = Instantiate(TownObjectPrefab);
            // The light map handler may be null. ApplyTOD checks it before use.
            lightMapHandler = TownObject.GetComponent<TGLightMapDataHandler>();

            // The model is parented under the "3DRoot" child at local origin when that child
            // exists. Without it, the model stays where Instantiate placed it.
            if (TGUtil.GetChild(transform, "3DRoot") != null)
            {
                TownObject.transform.parent = TGUtil.GetChild(transform, "3DRoot").transform;
                TownObject.transform.localPosition = Vector3.zero;
            }

            //카메라 제약범위 설정
            Collider[] colliders = TownObject.GetComponentsInChildren<Collider>();
            if (colliders != null)
            {
                // Bounds over every collider in the model. CalcBoundsAndSetDragObject also hands
                // the colliders to the draggable camera, and the result becomes the outdoor camera
                // limit.
                Bounds Bounds = TGDraggableCamera.CalcBoundsAndSetDragObject(colliders);
                TownObjectBounds = Bounds;
            }
        }

        // Interiors have to be loaded before ApplyTOD, which reads TownBuildings to light the
        // first interior.
        yield return TGLoader.Instance.StartCoroutine(LoadTownInsides());

        //LightMapping 및 TOD
        yield return StartCoroutine(ApplyTOD());

        TGUIWndScrLoading.Instance.SetProgress(0.5f);
    }

    /// <summary>
    /// Rebuilds TownBuildings from the TGTownBuilding components under the town model. Buildings
    /// without a table row are skipped, and slotIdx counts only the accepted ones. With three
    /// buildings where the second has no row, the first and third load with slots 0 and 1.
    /// Dictionary.Add throws if two buildings share a BuildingIndex. This needs TownObject to be
    /// set.
    /// </summary>
    public IEnumerator LoadTownInsides()
    {
        TownBuildings.Clear();
        LinkedTownBuildings.Clear();

        int slotIdx = 0;
        TGTownBuilding[] NewTownBuildings = TownObject.GetComponentsInChildren<TGTownBuilding>();

        for (int i = 0; i < NewTownBuildings.Length; i++)
        {
            TGTownbuildingsTable.TownBuilding buildingTable
                = TGTownbuildingsTable.Instance.GetTownBuilding(NewTownBuildings[i].BuildingIndex);
            if (buildingTable == null)
                continue;

            TownBuildings.Add(NewTownBuildings[i].BuildingIndex, NewTownBuildings[i]);
            NewTownBuildings[i].RelTable = buildingTable;

            yield return StartCoroutine(NewTownBuildings[i].LoadTownObj(slotIdx));
            ++slotIdx;
        }
    }

    public IEnumerator ApplyTOD()
    {
        // Resets time of day and uses the result as a folder name. A handler that uses time of day
        // loads LightMapTextureCnt textures from
        // ".../Towns/<prefab>/<time>/Lightmap-<i>_comp_light" before applying them. Otherwise the
        // time folder is left out.
        TGEnvSystem.TimeOfDay curTime = TGEnvSystem.Instance.ResetTimeOfDay();
        string path = "Textures/LightMaps/Towns/" + CurPrefabName;

        if (lightMapHandler && lightMapHandler.UseTimeOfDay)
        {
            TGEnvSystem.Instance.ResetWeather();
            for (int i = 0; i < TGLightMapDataHandler.LightMapTextureCnt; i++)
            {
                string lightmapPath = path + "/" + curTime + "/Lightmap-" + i + "_comp_light";
                yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync(lightmapPath, "tex"));
            }

            TGLightMapDataHandler.ApplyLightMap(path + "/" + curTime);
            TGEnvSystem.Instance.PopulateTOD();
        }
        else
        {
            for (int i = 0; i < TGLightMapDataHandler.LightMapTextureCnt; i++)
            {
                string lightmapPath = path + "/" + "Lightmap-" + i + "_comp_light";
                yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync(lightmapPath, "tex"));
            }

            TGLightMapDataHandler.ApplyLightMap(path);

            // Without time of day, weather is reset only when the handler asks for it, and the
            // handler's light colour is applied after the lightmaps.
            if (lightMapHandler)
            {
                if (lightMapHandler.UseWeather)
                {
                    TGEnvSystem.Instance.ResetWeather();
                }
                lightMapHandler.SetLightColor();
            }
        }

        // Only the first building that the dictionary's enumerator yields gets its interior
        // lightmaps applied here, followed by each non-null linked interior of that same building.
        // This only happens when that building has an interior.
        if (TownBuildings.Count > 0)
        {
            var enumerator = TownBuildings.GetEnumerator();
            enumerator.MoveNext();
            if (enumerator.Current.Value.RelTownBuildingInside != null)
            {
                yield return StartCoroutine(enumerator.Current.Value.RelTownBuildingInside.GetComponent<TGLightMapDataHandler>().ApplyInsideLightMap(curTime));

                for (int i = 0; i < enumerator.Current.Value.LinkedTownBuildingInside.Length; ++i)
                {
                    if (enumerator.Current.Value.LinkedTownBuildingInside[i])
                        yield return StartCoroutine(enumerator.Current.Value.LinkedTownBuildingInside[i].GetComponent<TGLightMapDataHandler>().ApplyInsideLightMap(curTime));
                }
            }
        }
    }

    /// <summary>
    /// Picks the background music. A valid "ChangeBGM" index from the town event actor wins.
    /// Otherwise the town table's BGM is used if the BGM table knows it, and if neither applies
    /// nothing changes.
    /// </summary>
    public void PlayBGM()
	{
		if (TGBgmsTable.Instance == null)
			return;

		if (TownEventActor != null)
		{
			int BGMIndex = -1;
			if (TownEventActor.EventActor != null)
				BGMIndex = TownEventActor.EventActor.GetInt("ChangeBGM");
			if (BGMIndex != -1 && TGBgmsTable.Instance.GetBGM(BGMIndex) != null)
			{
				TGSoundManager.Instance.ChangeBGM(TGBgmsTable.Instance.GetBGM(BGMIndex).Index);
				return;
			}			
		}
		
		if (CurTown != null && TGBgmsTable.Instance.GetBGM(CurTown.BGM) != null)
		{
			//필드 BGM으로 지정
			TGSoundManager.Instance.ChangeBGM(TGBgmsTable.Instance.GetBGM(CurTown.BGM).Index);
		}
	}

	public void SetCameraPos(Vector3 position)
	{
		TGDraggableCamera.Instance.SetDestPos(position);
	}

	/// <summary>
	/// Tears down on scene unload: disposes the event actor, removes effects and event
	/// subscriptions through ReleaseTown, disables the event UI if a transition left it enabled,
	/// and drops the character references. The character objects themselves are not destroyed here.
	/// </summary>
	private void OnDestroy()
	{
		if (TownEventActor != null)
		{
			TownEventActor.OnDestroy();
			TownEventActor = null;
		}
		ReleaseTown();

		if (NeedCallDisableEventUI)
			TGEventManager.Instance.DisableEventUI();

		PartyCharacters.Clear();
		NPCCharacters.Clear();
		UserCharacters.Clear();

		MainCharacter = null;

		Indicators.Clear();
	}

	/// <summary>
	/// Shared by OnDestroy and WarpTownRoutine. It removes the exit indicator and overlay effects
	/// and removes every static event handler this component added, so a warp can subscribe them
	/// again cleanly.
	/// </summary>
	private void ReleaseTown()
	{
		if (ExitIndicator)
		{
			Destroy(ExitIndicator);
			ExitIndicator = null;
		}

		//타운 이펙트 제거
		if (TGOverlayEffectManager.Instance)
			TGOverlayEffectManager.Instance.RemoveAll();

		TGQualitySelector.OnChangeQualityDelegate -= ApplyQuality;
		TGEventManager.OnIndicatorAdded -= OnQuestIndicatorAdded;
		TGEventManager.OnIndicatorRemoved -= OnQuestIndicatorRemoved;
		TGSceneManager.OnSceneChangeStart -= OnSceneChangeStart;
	}

	/// <summary>
	/// Stops the main character in place as soon as any scene change begins.
	/// </summary>
	private void OnSceneChangeStart(TGSceneManager.TGScene InScene)
	{
		if (MainCharacter)
			MainCharacter.StopMove();
	}

	/// <summary>
	/// Spawns the main character at the saved building and grid cell with the saved rotation, using
	/// the default hero's character row. Its prefab data has to finish loading before the sprite is
	/// created. Party members are created after it, because they copy its position.
	/// </summary>
	public IEnumerator CreateCharacter()
	{
        MainCharacter = Instantiate(CharacterPrefab).GetComponent<TGTownCharacter>();
        MainCharacter.transform.parent = transform.FindChild("3DRoot");
        MainCharacter.BuildingIndex = TGMasterLocationInfo.Instance.CurTownBuildingIndex;
        MainCharacter.transform.position = GetGridPos(TGMasterLocationInfo.Instance.CurTownBuildingIndex, TGMasterLocationInfo.Instance.CurTownGridIndex);
		MainCharacter.transform.localScale = TGTownConst.Instance.CharacterScale;
		
		MainCharacter.characterType = TGTownCharacter.CharacterType.MAIN_CHARACTER;
		MainCharacter._Location = TGMasterLocationInfo.Instance.CurTownGridIndex;
		MainCharacter.Rotation = TGMasterLocationInfo.Instance.CurRotation;
        MainCharacter.CharacterTable = TGCharsTable.Instance.GetCharacter(TGHeroes.Instance.GetHero(TGMasterInfos.Instance.DefaultcharacterIndex).CharacterInfo.CharacterID);

		// Prefab 읽기
        TGCharprefabsTable.CharPrefab CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(MainCharacter.CharacterTable.CharPrefab);
		yield return StartCoroutine(TGLoader.LoadCharacterData(CharPrefabTable, false, false));

		// Sprite 읽기
		MainCharacter.CreateSprite();

		MainCharacter.UpdateSprite();
		MainCharacter.StartCharacterBase();

		TGUIWndScrLoading.Instance.SetProgress(0.6f);

        yield return StartCoroutine(ResetPartyCharacters());
    }

    /// <summary>
    /// Destroys any existing party characters and creates one for each current member with a
    /// positive id that is not the default hero. The main character is excluded this way. Each
    /// member is awaited in turn.
    /// </summary>
    public IEnumerator ResetPartyCharacters()
    {
        for (int i = 0; i < PartyCharacters.Count; i++)
        {
            Destroy(PartyCharacters[i].gameObject);
        }
        PartyCharacters.Clear();

        long[] members = TGMasterInfos.Instance.GetCurrentMembers(false);
        for (int i = 0; i < members.Length; i++)
        {
            if (members[i] > 0 && members[i] != TGMasterInfos.Instance.DefaultcharacterIndex)
            {
                TGUIWndScrLoading.Instance.SetProgress(0.6f + 0.2f * i);
                yield return StartCoroutine(CreatePartyCharacter(members[i]));
            }
        }
    }

    /// <summary>
    /// Builds one party character that takes its building, grid cell, scale and rotation from the
    /// main character. A missing CharacterPrefab is logged and nothing is created. A hero id that
    /// is not found still gets a character, but without loading its prefab data.
    /// </summary>
    public IEnumerator CreatePartyCharacter(long inventoryID)
    {
		if (CharacterPrefab == null)
		{
			ExceptionLog.Log(ExceptionLog.LogType.NullRef, this);
			yield break;
		}

        TGTownCharacter PartyCharacter = Instantiate(CharacterPrefab).GetComponent<TGTownCharacter>();
		if (PartyCharacter != null)
		{
			if (TGUtil.GetChild(transform, "3DRoot") != null)
			{
				PartyCharacter.transform.parent = TGUtil.GetChild(transform, "3DRoot").transform;
			}

			if (MainCharacter != null)
			{
				PartyCharacter.transform.position = MainCharacter.transform.localPosition;
                PartyCharacter.BuildingIndex = MainCharacter.BuildingIndex;
				PartyCharacter._Location = MainCharacter._Location;
				PartyCharacter.transform.localScale = TGTownConst.Instance.CharacterScale;
				PartyCharacter.characterType = TGTownCharacter.CharacterType.PARTY_CHARS;
				PartyCharacter.Rotation = MainCharacter.Rotation;
			}

			if (TGHeroes.Instance.GetHero(inventoryID) != null)
            {
                PartyCharacter.CharacterTable = TGCharsTable.Instance.GetCharacter(TGHeroes.Instance.GetHero(inventoryID).CharacterInfo.CharacterID);
				TGCharprefabsTable.CharPrefab CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(PartyCharacter.CharacterTable.CharPrefab);

				//해당 캐릭터의 프리팹을 캐릭터에 셋팅
				if (CharPrefabTable != null)
				{
					yield return StartCoroutine(TGLoader.LoadCharacterData(CharPrefabTable, false, false));
				}
			}

			PartyCharacter.CreateSprite();
			PartyCharacter.UpdateSprite();
			PartyCharacter.StartCharacterBase();
			PartyCharacters.Add(PartyCharacter);
		}
    }

	/// <summary>
	/// Creates the NPC for a town node and records it both on the node and in NPCCharacters. It
	/// returns null when that node already has an NPC. The optional offset goes to GetGridPos with
	/// its NPC check turned off, so the node's placeable rules do not apply.
	/// </summary>
	public TGTownCharacter CreateNPC(TGTownNode npcNode, Vector3 NPCOffset)
	{
		if (NPCCharacters.ContainsKey(npcNode.NodeIndex))
			return null;

        int gridpos = TGNavGridHelper.ComposePos(npcNode.GridPos[0], npcNode.GridPos[1]);

		TGTownCharacter tmpCharacter = Instantiate(CharacterPrefab).GetComponent<TGTownCharacter>();
        tmpCharacter.transform.parent = transform.FindChild("3DRoot");
        tmpCharacter.BuildingIndex = npcNode.BuildingIndex;
        tmpCharacter._Location = gridpos;
        tmpCharacter.transform.position = GetGridPos(npcNode.BuildingIndex, gridpos, false, NPCOffset);
        tmpCharacter.RelTownNode = npcNode;
        tmpCharacter.transform.localScale = TGTownConst.Instance.CharacterScale;
        tmpCharacter.characterType = TGTownCharacter.CharacterType.NPC_CHARACTER;
		tmpCharacter.Forward = npcNode.transform.forward;
        tmpCharacter.NPCTable = TGNpcsTable.Instance.GetNPC(npcNode.NodeIndex);
        npcNode.NPCCharacter = tmpCharacter;
		
		
		NPCCharacters.Add(npcNode.NodeIndex, tmpCharacter);

		tmpCharacter.CreateSprite();
		tmpCharacter.UpdateSprite();
		tmpCharacter.StartCharacterBase();

        return tmpCharacter;
	}

	public TGTownCharacter CreateNPC(TGTownNode npcNode)
	{
		return CreateNPC(npcNode, Vector3.zero);
	}

	/// <summary>
	/// Destroys only the main character's object. The MainCharacter reference is left as it is.
	/// </summary>
	public void DestroyCharacter()
	{
		Destroy(MainCharacter.gameObject);
	}

	/// <summary>
	/// Spawns every move-synced user whose location data has arrived. Users whose data has not
	/// arrived yet are skipped, and UserMove can add them later.
	/// </summary>
	private void CreateUsers()
	{
		foreach (KeyValuePair<long, TGUserData> pair in TGUserManager.Instance.GetMoveSyncChars())
		{
			TGUserData userData = pair.Value;

			if (!userData.getUserLocationData)
				continue;

			StartCoroutine(CreateUser(userData));
		}
	}

	/// <summary>
	/// Adds one other user's character when characters are shown, the user is not already present,
	/// and the dictionary holds no more than five entries. The user must also be in this town. An
	/// unreachable stored location is replaced by the town's start cell before the character is
	/// placed.
	/// </summary>
	private IEnumerator CreateUser(TGUserData userdata)
	{
		if (!TGGlobal.ShowCharacters)
			yield break;

		if (UserCharacters.ContainsKey(userdata.UserUID) || UserCharacters.Count > 5)
			yield break;

		if (userdata.fieldlocation == TGMasterLocationInfo.Instance.CurFieldNodeIndex && userdata.isTown)
		{
			TGTownCharacter userCharacter = Instantiate(CharacterPrefab).GetComponent<TGTownCharacter>();
			userCharacter.transform.parent = transform.FindChild("3DRoot");
			userCharacter.transform.localScale = TGTownConst.Instance.CharacterScale;
            userCharacter.CharacterTable = TGCharsTable.Instance.GetCharacter(userdata.DefaultCharacter);
			userCharacter.characterType = TGTownCharacter.CharacterType.FRIEND_CHARACTER;
			userCharacter.FriendData = userdata;
			userCharacter.Rotation = userdata.rotation;

            // 위치정보 컨펌
            List<int> GridsOnWay = new List<int>();
            // The stored location counts as valid only if a path from it to the outdoor start cell
            // exists and ends there. Otherwise the user's townLocation is overwritten with the
            // start cell.
            if (!Instance.CalcGridsOnWay(TGTownNodeManager.Instance.GetStartComposedPos(), userdata.townLocation, ref GridsOnWay)
                || GridsOnWay.Count == 0 || GridsOnWay[GridsOnWay.Count - 1] != TGTownNodeManager.Instance.GetStartComposedPos())
            {
                userdata.townLocation = TGTownNodeManager.Instance.GetStartComposedPos();
            }

            // Splits the composed location into building index and grid cell, which places the
            // character inside a building when the index is not 0.
            userCharacter.BuildingIndex = TGMasterLocationInfo.GetTownBuildingIndex(userdata.townLocation);
            userCharacter._Location = TGMasterLocationInfo.GetTownGridIndex(userdata.townLocation);
            userCharacter.transform.localPosition = GetGridPos(userCharacter.BuildingIndex, userCharacter._Location);

			// Registered before the prefab data finishes loading. A second notice for the same
			// user during that wait is then refused by the ContainsKey check.
			UserCharacters.Add(userdata.UserUID, userCharacter);

			//캐릭터 데이터(리소스, 폰트등..)
            if (userCharacter.CharacterTable != null)
			{
                TGCharprefabsTable.CharPrefab CharPrefabTable = TGCharprefabsTable.Instance.GetCharPrefab(userCharacter.CharacterTable.CharPrefab);

				//해당 캐릭터의 프리팹을 캐릭터에 셋팅
				yield return StartCoroutine(TGLoader.LoadCharacterData(CharPrefabTable, false, false));
			}

			if (userCharacter == null)
				yield break;

			userCharacter.CreateSprite();
			userCharacter.UpdateSprite();
			userCharacter.StartCharacterBase();
		}
	}

	/// <summary>
	/// Started by string name on purpose: StopPartyChars stops it through StopCoroutine with the
	/// same name, which Unity supports only for coroutines started that way.
	/// </summary>
	public void ResetPartyDest()
	{
		StartCoroutine("ResetPartyDestRoutine");
	}

	/// <summary>
	/// Sends each party member to the main character's goal cell as it was when the routine
	/// started. Members leave 0.2 seconds apart, so with three members the last starts moving after
	/// 0.6 seconds.
	/// </summary>
	private IEnumerator ResetPartyDestRoutine()
	{
		int curGoal = MainCharacter.GoalLocation;
		for (int i = 0; i < PartyCharacters.Count; i++)
		{
			yield return TGUtil.GetWaitForSeconds(0.2f);
            PartyCharacters[i].BuildingIndex = MainCharacter.BuildingIndex;
            PartyCharacters[i].Location = curGoal;
        }
	}
    
    /// <summary>
    /// Unpacks a composed grid position into x and y and forwards to the full overload, with no
    /// preset neighbouring cell.
    /// </summary>
    public Vector3 GetGridPos(int buildingIndex, int gridpos, bool needCheckNPC = true, Vector3 Offset = default(Vector3))
    {
        int[] pos = TGNavGridHelper.DecomposePos(gridpos);
        return GetGridPos(buildingIndex, pos[0], pos[1], needCheckNPC, -1, Offset);
    }

    /// <summary>
    /// Returns the world position of a grid cell outdoors (building 0) or inside a building or
    /// linked interior, and Vector3.zero for an unknown building. With needCheckNPC set, a node on
    /// that cell changes the result, as the branches below describe.
    /// </summary>
    public Vector3 GetGridPos(int buildingIndex, int x, int y, bool needCheckNPC = true, int beforeGridPos = -1, Vector3 Offset = default(Vector3))
    {
        long TownNodeIndex = TGMasterLocationInfo.ComposeTownNodeIndex(buildingIndex, TGNavGridHelper.ComposePos(x, y));
        if (buildingIndex != 0)
        {
            TGTownBuilding tmpBuilding = null;
            TGTownBuildingInside linkedTargetTownInside = null;
            if (!TownBuildings.TryGetValue(buildingIndex, out tmpBuilding) && !LinkedTownBuildings.TryGetValue(buildingIndex, out linkedTargetTownInside))
                return Vector3.zero;

            TGTownNode node = null;
            // Inside a building, a node with an NPC offset uses the building's own grid position
            // plus Offset. A PLACEABLE node without an offset returns the position of a
            // neighbouring cell instead of its own.
            if (needCheckNPC && TGTownNodeManager.Instance.mTownNodes.TryGetValue(TownNodeIndex, out node))
            {
                if (node.NPCOffset.sqrMagnitude > Mathf.Epsilon)
                {
                    if (tmpBuilding)
                        return tmpBuilding.GetGridPos(x, y, Offset);
                    else
                        return linkedTargetTownInside.GetGridPos(x, y, Offset);
                }
                else
                {
                    if (node.nodeType == TGTownNode.NodeType.PLACEABLE)
                    {
                        // The neighbouring cell comes from the cell's nav-grid byte, checked in
                        // the order 4, 1, 8, 2, where each bit picks x-1, y+1, x+1 or y-1
                        // respectively. The byte is read at index x + y * width. For example, cell
                        // (3, 2) in a grid 10 wide reads entry 23.
                        if (beforeGridPos == -1)
                        {
                            byte CurNavGrid = 0;
                            if (tmpBuilding)
                                CurNavGrid = tmpBuilding.RelTownBuildingInside.CurNavGrid.NavGridDatas[x + y * tmpBuilding.RelTownBuildingInside.GridCount[0]];
                            else
                                CurNavGrid = linkedTargetTownInside.CurNavGrid.NavGridDatas[x + y * linkedTargetTownInside.GridCount[0]];

                            if ((CurNavGrid & 4) > 0)
                                beforeGridPos = TGNavGridHelper.ComposePos(x - 1, y);
                            else if ((CurNavGrid & 1) > 0)
                                beforeGridPos = TGNavGridHelper.ComposePos(x, y + 1);
                            else if ((CurNavGrid & 8) > 0)
                                beforeGridPos = TGNavGridHelper.ComposePos(x + 1, y);
                            else if ((CurNavGrid & 2) > 0)
                                beforeGridPos = TGNavGridHelper.ComposePos(x, y - 1);
                        }

                        int[] beforePos = TGNavGridHelper.DecomposePos(beforeGridPos);

                        Vector3 cur = Vector3.zero;
                        if (tmpBuilding)
                            cur = tmpBuilding.GetGridPos(beforePos[0], beforePos[1], Vector3.zero);
                        else
                            cur = linkedTargetTownInside.GetGridPos(beforePos[0], beforePos[1], Vector3.zero);

                        return cur;
                    }
                }
            }

            // Any other case inside a building (no matching node, a non-placeable node, or the
            // check turned off) gives the plain cell position with Offset.
            if (tmpBuilding)
                return tmpBuilding.GetGridPos(x, y, Offset);
            return linkedTargetTownInside.GetGridPos(x, y, Offset);
        }
        else
        {
            TGTownNode node = null;
            if (needCheckNPC && TGTownNodeManager.Instance.mTownNodes.TryGetValue(TownNodeIndex, out node))
            {
                // Outdoors, only a PLACEABLE node changes the result. With an NPC offset it
                // returns the cell plus Offset. Without one, it returns a point 20% of the way
                // from the neighbouring cell toward this cell.
                if (node.nodeType == TGTownNode.NodeType.PLACEABLE)
				{
					if (node.NPCOffset.sqrMagnitude > Mathf.Epsilon)
					{
						return TGTownNodeManager.Instance.GetGridPos(x, y, Offset);
					}
					else
					{
						if (beforeGridPos == -1)
						{
							byte CurNavGrid = TGTownNodeManager.Instance.CurNavGrid.NavGridDatas[x + y * TGTownNodeManager.Instance.GridCount[0]];
							if ((CurNavGrid & 4) > 0)
								beforeGridPos = TGNavGridHelper.ComposePos(x - 1, y);
							else if ((CurNavGrid & 1) > 0)
								beforeGridPos = TGNavGridHelper.ComposePos(x, y + 1);
							else if ((CurNavGrid & 8) > 0)
								beforeGridPos = TGNavGridHelper.ComposePos(x + 1, y);
							else if ((CurNavGrid & 2) > 0)
								beforeGridPos = TGNavGridHelper.ComposePos(x, y - 1);
						}

						int[] beforePos = TGNavGridHelper.DecomposePos(beforeGridPos);
						
						Vector3 cur = TGTownNodeManager.Instance.GetGridPos(x, y, Vector3.zero);
						Vector3 before = TGTownNodeManager.Instance.GetGridPos(beforePos[0], beforePos[1], Vector3.zero);

						// Example: with the neighbour at (0, 0, 0) and this cell at (10, 0, 0),
						// the result is (2, 0, 0).
						return (cur - before) * 0.2f + before;
					}
				}
            }
            return TGTownNodeManager.Instance.GetGridPos(x, y, Offset);
        }
    }


    /// <summary>
    /// The back action. Outdoors it leaves the town through ExitTown. Inside a building, standing
    /// in the exit gate area either leaves the building, when no linked interior lies in the stored
    /// direction, or falls through. In that case the character walks to the END gate of the current
    /// interior.
    /// </summary>
    public void OnBackTown(TGEnums.TownGateDir gateDir = TGEnums.TownGateDir.END)
    {
        if (MainCharacter.BuildingIndex != 0)
        {
            if (MainCharacter.IsInExitGateArea)
            {
                TGTownBuilding tmpBuilding = null;
                TGTownBuildingInside tmpBuildingInside = null;
                if (!TownBuildings.TryGetValue(MainCharacter.BuildingIndex, out tmpBuilding))
                {
                    // For a linked interior, the direction is flipped through GetLinkDir and the
                    // owning building is used, so the stored direction matches how that building
                    // indexes its linked tables.
                    if (!LinkedTownBuildings.TryGetValue(MainCharacter.BuildingIndex, out tmpBuildingInside))
                        return;

                    tmpBuilding = tmpBuildingInside.RelTownBuilding;
                    TGMasterLocationInfo.Instance.TownBuildingDir = TGUtil.GetLinkDir(TGMasterLocationInfo.Instance.TownBuildingDir);
				}

				TGTownbuildingsTable.TownBuilding LinkedBuildingTable = tmpBuilding.LinkedTable[(int)TGMasterLocationInfo.Instance.TownBuildingDir];
				TGTownBuildingInside LinkedTownInside = tmpBuilding.LinkedTownBuildingInside[(int)TGMasterLocationInfo.Instance.TownBuildingDir];
				if (LinkedTownInside == null)
				{
					OnExitBuilding(MainCharacter);
					return;
				}
            }

            TGTownBuilding CurrentBuilding = null;
            TGTownBuildingInside CurrentBuildingInside = null;
            // An index missing from both maps gets the character out of the building at once, with
            // no walking.
            if (!TownBuildings.TryGetValue(MainCharacter.BuildingIndex, out CurrentBuilding) && !LinkedTownBuildings.TryGetValue(MainCharacter.BuildingIndex, out CurrentBuildingInside))
            {
                OnExitBuilding(MainCharacter);
                return;
            }
            if (CurrentBuilding)
            {
                int[] tmpCurPos = CurrentBuilding.RelTownBuildingInside.GetGateGrid(TGEnums.TownGateDir.END);
                MainCharacter.Location = TGNavGridHelper.ComposePos(tmpCurPos[0], tmpCurPos[1]);
            }
            else
            {
                int[] tmpCurPos = CurrentBuildingInside.GetGateGrid(TGEnums.TownGateDir.END);
                MainCharacter.Location = TGNavGridHelper.ComposePos(tmpCurPos[0], tmpCurPos[1]);
            }
        }
        else
        {
            ExitTown(gateDir);
        }
    }

    /// <summary>
    /// Starts the exit coroutine: inside the exit gate area it requests leaving the town, and
    /// elsewhere it walks the character toward a gate.
    /// </summary>
    public void ExitTown(TGEnums.TownGateDir gateDir = TGEnums.TownGateDir.END)
    {
        StartCoroutine(ExitTownRoutine(gateDir));
    }

    /// <summary>
    /// Enters a dungeon only when the main character stands in a dungeon gate area whose dungeon
    /// links to this town and no enter-field request is pending. Only massive dungeons send the
    /// move packet here. For others, only DungeonID is stored.
    /// </summary>
    public void EnterDungeon()
    {
        if (MainCharacter == null)
            return;
        if (!MainCharacter.IsInDungeonGateArea)
            return;

        TGDungeonsTable.Dungeon DungeonTable = TGDungeonsTable.Instance.GetDungeon(MainCharacter.RelGateArea.RelDungeonIndex);
        if (DungeonTable == null || DungeonTable.LinkTown != GetCurrentTown().Index)
            return;

        if (TGWWWPacketHandler.Instance.ReqEnterFieldNode)
            return;

        TGMasterLocationInfo.Instance.DungeonID = DungeonTable.Index;

        if (DungeonTable.isMassive)
        {
            TGMasterLocationInfo.Instance.IsInDungeonField = true;
            TGMasterLocationInfo.Instance.CurFieldNodeIndex = TGMasterLocationInfo.Instance.DungeonID;
            TGMasterLocationInfo.Instance.CurDungeonFieldNodeIndex = -1;
            TGMasterLocationInfo.Instance.SendMovePacket(new TGWWW.OnResponseDelegate(TGWWWPacketHandler.Instance.OnReceiveEnterDungeonPacket));
        }
    }

    /// <summary>
    /// Sends the leave-town move packet without any gate or event checks. IsInTown and
    /// CurTownNodeIndex hold their leaving values only during SendMovePacket and are restored right
    /// after. The real change happens in OnReceiveExitTownPacket if the server agrees.
    /// </summary>
    public void ForceExitTown()
    {
        TGMasterLocationInfo.Instance.IsInTown = false;
        long originTownNode = TGMasterLocationInfo.Instance.CurTownNodeIndex;
        TGMasterLocationInfo.Instance.CurTownNodeIndex = -1;
        TGMasterLocationInfo.Instance.SendMovePacket(new TGWWW.OnResponseDelegate(OnReceiveExitTownPacket));
        TGMasterLocationInfo.Instance.CurTownNodeIndex = originTownNode;
        TGMasterLocationInfo.Instance.IsInTown = true;
    }

    private IEnumerator ExitTownRoutine(TGEnums.TownGateDir gateDir = TGEnums.TownGateDir.END)
    {
        // Inside the exit gate area it leaves, unless a request is already pending. An active
        // exit-town event condition runs the event instead of leaving. Outside the area it walks
        // to a gate: the closest one for END, otherwise the requested gate's grid cell, with the
        // camera set to follow.
        if (MainCharacter.IsInExitGateArea)
        {
            if (TGWWWPacketHandler.Instance.ReqExitTown)
                yield break;

            if (TGEventManager.Instance.CheckHaveActiveCondition(TGEventConditionExitTown.Create(TGMasterLocationInfo.Instance.CurFieldNodeIndex)))
                yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(
                    TGEventConditionExitTown.Create(TGMasterLocationInfo.Instance.CurFieldNodeIndex)));
            else
            {
                // Set before sending, so repeated taps are ignored until OnReceiveExitTownPacket
                // clears the flag.
                TGWWWPacketHandler.Instance.ReqExitTown = true;

                TGMasterLocationInfo.Instance.IsInTown = false;
                long originTownNode = TGMasterLocationInfo.Instance.CurTownNodeIndex;
                TGMasterLocationInfo.Instance.CurTownNodeIndex = -1;
                TGMasterLocationInfo.Instance.SendMovePacket(new TGWWW.OnResponseDelegate(OnReceiveExitTownPacket));
                TGMasterLocationInfo.Instance.CurTownNodeIndex = originTownNode;
                TGMasterLocationInfo.Instance.IsInTown = true;
            }
        }
        else
        {
            TGDraggableCamera.Instance.SetNeedFollow(true);

            if (gateDir == TGEnums.TownGateDir.END)
                MainCharacter.Location = TGTownNodeManager.Instance.GetClosestGatePos(MainCharacter.transform.position);
            else
            {
                int[] gridpos = TGTownNodeManager.Instance.mGateAreas[(int)gateDir].RelGridPos;
                MainCharacter.Location = TGNavGridHelper.ComposePos(gridpos[0], gridpos[1]);
            }
        }
    }

    /// <summary>
    /// The pending flag is cleared whatever the outcome. Only a successful reply with a true "ret"
    /// switches to the field scene, and nothing happens if the field scene is already current.
    /// </summary>
    private void OnReceiveExitTownPacket(bool Success, LitJson.JsonData Recv)
	{		
		TGWWWPacketHandler.Instance.ReqExitTown = false;

		if (Success)
		{
			if ((bool)Recv["ret"])
			{
				if (TGSceneManager.Instance.GetCurrentScene() == TGSceneManager.TGScene.TG_FIELD)
                    return;

				TGMasterLocationInfo.Instance.IsInTown = false;
				TGMasterLocationInfo.Instance.CurTownNodeIndex = -1;
                TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_FIELD));
			}
		}
    }

    /// <summary>
    /// A tap on a different cell moves the character there. A tap on the cell it already stands on
    /// acts as a gate action, leaving the building or town or entering a dungeon depending on the
    /// area. Taps are ignored while an exit request is pending.
    /// </summary>
    public void OnNodeTapped(int GridPos) //Town
    {
        if (TGWWWPacketHandler.Instance.ReqExitTown)
            return;

        TargetObject.Target = null;

        ResetTartgetNode(null);

        if (MainCharacter.Location != GridPos)
        {
            MainCharacter.Location = GridPos;
        }
        else if (MainCharacter.IsInExitGateArea)
        {
            OnBackTown();
        }
        else if (MainCharacter.IsInDungeonGateArea)
        {
            EnterDungeon();
        }
    }

    /// <summary>
    /// Moves the highlight from the old target's NPC to the new one. The old overlay is removed
    /// before the main character's target is reset, and a null target just clears it.
    /// </summary>
    public void ResetTartgetNode(TGTownNode TargetNode)
    {
        TargetObject.Target = null;
        
        if (MainCharacter.TargetTownNode && MainCharacter.TargetTownNode.NPCCharacter)
        {
            TGOverlayEffectManager.Instance.RemoveOverlayEffect(MainCharacter.TargetTownNode.NPCCharacter.gameObject);
        }

        MainCharacter.ResetTargetNode();

        MainCharacter.TargetTownNode = TargetNode;

        if (TargetNode && TargetNode.NPCCharacter)
        {
            TGOverlayEffectManager.Instance.AddOverlayEffect(MainCharacter.TargetTownNode.NPCCharacter.gameObject, new Color(0.5f, 0.7f, 0.5f, 0.5f));
        }
    }

    /// <summary>
    /// Dims the town for an overlay: the global ambient fades over 0.5 seconds, and NPCs, other
    /// users and the main character fade through colour properties. Their UI, the main character's
    /// effect and the node indicators are hidden. FadeIn reverses each step.
    /// </summary>
    public void FadeOut()
    {
        StartCoroutine(StartFadeOutTown());
        foreach (var pair in NPCCharacters)
        {
            var character = pair.Value;
            character.AddColorProp(TGColorPropKey.Keys.Reducting, new Color(0.2f, 0.2f, 0.2f, 0f), false, 0.5f);
        }
        foreach (var pair in UserCharacters)
        {
            var character = pair.Value;
            character.AddColorProp(TGColorPropKey.Keys.Reducting, new Color(0.2f, 0.2f, 0.2f, 0f), false, 0.5f);
            character.CharacterUI.SetActive(false);
        }
        MainCharacter.AddColorProp(TGColorPropKey.Keys.Reducting, new Color(1, 1, 1, 0), false, 0.5f);
        HideIndicators();
        MainCharacter.CharacterUI.SetActive(false);
        MainCharacter.MainCharacterEffect.SetActive(false);
    }

    public void FadeIn()
    {
        StartCoroutine(StartFadeInTown());
        foreach (var pair in NPCCharacters)
        {
            var character = pair.Value;
            character.AddColorProp(TGColorPropKey.Keys.Reducting, new Color(1f, 1f, 1f, 1f), false, 0.5f);
        }
        foreach (var pair in UserCharacters)
        {
            var character = pair.Value;
            character.AddColorProp(TGColorPropKey.Keys.Reducting, new Color(1f, 1f, 1f, 1f), false, 0.5f);
            character.CharacterUI.SetActive(true);
        }
        MainCharacter.AddColorProp(TGColorPropKey.Keys.Reducting, new Color(1, 1, 1, 1), false, 0.5f);
        ShowIndicators();
        MainCharacter.CharacterUI.SetActive(true);
        MainCharacter.MainCharacterEffect.SetActive(true);
    }

	/// <summary>
	/// When InOnyMyChar is true, only the main character and its UI are shown or hidden. Otherwise
	/// NPCs and other users are included.
	/// </summary>
	public void ToggleTownCharacters(bool InShow, bool InOnyMyChar)
	{
		if (!InOnyMyChar)
		{
			foreach (TGTownCharacter TownChar in NPCCharacters.Values)
			{
				TownChar.gameObject.SetActive(InShow);
				TownChar.CharacterUI.SetActive(InShow);
			}
			foreach (TGTownCharacter TownChar in UserCharacters.Values)
			{
				TownChar.gameObject.SetActive(InShow);
				TownChar.CharacterUI.SetActive(InShow);
			}
		}

		MainCharacter.gameObject.SetActive(InShow);
		MainCharacter.CharacterUI.SetActive(InShow);
	}

	/// <summary>
	/// Lowers the "SubAmbientColor" RGB linearly from 1 to 0.5 over 0.5 seconds of frame time,
	/// clamping the last step. For example, at 0.25 seconds the value is 1 - 0.5 * 0.5 = 0.75.
	/// </summary>
	public IEnumerator StartFadeOutTown()
    {
        float processedTime = 0f;

        while (processedTime < 0.5f)
        {
            processedTime += Time.deltaTime;
            if (processedTime > 0.5f)
                processedTime = 0.5f;

            Shader.SetGlobalColor("SubAmbientColor", new Color(1 - 0.5f * processedTime*2, 1 - 0.5f * processedTime * 2, 1 - 0.5f * processedTime * 2, 1));
            yield return TGUtil.WaitForEndOfFrame;
        }
    }

	/// <summary>
	/// Raises "SubAmbientColor" from 0.5 to 1 over 0.5 seconds, the reverse of StartFadeOutTown. At
	/// 0.25 seconds it is 0.75.
	/// </summary>
	public IEnumerator StartFadeInTown()
    {
        float processedTime = 0f;

        while (processedTime < 0.5f)
        {
            processedTime += Time.deltaTime;
            if (processedTime > 0.5f)
                processedTime = 0.5f;

			Shader.SetGlobalColor("SubAmbientColor", new Color(0.5f + 0.5f * processedTime*2, 0.5f + 0.5f * processedTime * 2, 0.5f + 0.5f * processedTime * 2, 1));

			yield return TGUtil.WaitForEndOfFrame;
        }
    }

    /// <summary>
    /// Applies a server move notice for another user. A move into a different building teleports
    /// the character, while a move within the same building sets Location so the character walks
    /// there. An unknown user is created from the move-sync data, and a notice for a user outside
    /// the town removes that user.
    /// </summary>
    public void UserMove(TGPacketS2CNotiMoveUser notiMoveUser)
    {
		if (notiMoveUser.isTown)
        {
            if (!InitFinished)
                return;

            if (UserCharacters.ContainsKey(notiMoveUser.uid))
            {
                TGTownCharacter tmpCharacter = UserCharacters[notiMoveUser.uid];
                int BuildingIndex = TGMasterLocationInfo.GetTownBuildingIndex(notiMoveUser.townLocation);
                if (tmpCharacter.BuildingIndex != BuildingIndex)
                {
                    tmpCharacter.BuildingIndex = BuildingIndex;
                    tmpCharacter._Location = TGMasterLocationInfo.GetTownGridIndex(notiMoveUser.townLocation);
                    tmpCharacter.transform.position = GetGridPos(tmpCharacter.BuildingIndex, tmpCharacter._Location);
                }
                else
                {
                    tmpCharacter.Location = TGMasterLocationInfo.GetTownGridIndex(notiMoveUser.townLocation);
                }
            }
            else
            {
                TGUserData UserData = null;
                if (TGUserManager.Instance.GetMoveSyncChars().TryGetValue(notiMoveUser.uid, out UserData))
                    StartCoroutine(CreateUser(UserData));
            }
        }
        else
        {
            RemoveUser(notiMoveUser.uid);
        }
    }

    public void RemoveUser(long userUID)
    {
        TGTownCharacter character = null;
        if (UserCharacters.TryGetValue(userUID, out character))
        {
            UserCharacters.Remove(userUID);
            Destroy(character.gameObject);
        }
    }

    /// <summary>
    /// Waits two frames, then registers every active quest indicator not yet tracked, as if it had
    /// just been added.
    /// </summary>
    private IEnumerator ResetIndicators()
    {
        yield return TGUtil.WaitForEndOfFrame;
        yield return TGUtil.WaitForEndOfFrame;
        foreach (KeyValuePair<int, TGEventElementIndicator> pair in TGEventManager.Instance.ActiveIndicators)
        {
            TGEventElementIndicator Indicator = pair.Value;

            if (!Indicators.ContainsKey(Indicator))
            {
                OnQuestIndicatorAdded(Indicator);
            }
        }
    }

    /// <summary>
    /// Handles an indicator belonging to another field node. If that node is a town or dungeon
    /// attached to the current field, the exit indicator is created or extended when the quest
    /// difficulty matches, and destroyed otherwise. If not attached, the element is only removed
    /// from the exit indicator. Separately, a "TownNodeIndex" value puts the indicator on the node
    /// with that NodeIndex.
    /// </summary>
    private void OnQuestIndicatorAdded(TGEventElementIndicator Indicator)
    {
        int InFieldIndex = Indicator.GetInt("FieldNodeIndex", -1);
        if (InFieldIndex != TGMasterLocationInfo.Instance.CurFieldNodeIndex)
        {
            TGTownsTable.Town Town = TGTownsTable.Instance.GetTown(InFieldIndex);
            bool returnFieldIndex = false;
            if (Town != null)
            {
                if (Town.AttachField == TGMasterLocationInfo.Instance.CurFieldIndex)
                    returnFieldIndex = true;
            }
            else
            {
                TGDungeonsTable.Dungeon dungeon = TGDungeonsTable.Instance.GetDungeon(InFieldIndex);
                if (dungeon != null && dungeon.AttachField == TGMasterLocationInfo.Instance.CurFieldIndex)
                    returnFieldIndex = true;
            }

            if (returnFieldIndex)
            {
                if (Indicator.quest.Difficulty == TGMasterInfos.GetCurrentDifficulty())
                {
                    if (ExitIndicator == null)
                    {
                        ExitIndicator = TGEventManager.Instance.ReqCreateIndicator(Indicator);
                    }
                    else
                    {
                        ExitIndicator.GetComponent<TGIndicatorObject>().AddIndicatorElement(Indicator);
                        if (TGEventManager.OnIndicatorObjectUpdated != null)
                            TGEventManager.OnIndicatorObjectUpdated();
                    }

                    ExitIndicator.transform.localScale = Vector3.one;
                    ExitIndicator.transform.localPosition = Vector3.zero;
                }
                else if (ExitIndicator != null)
                {
                    Destroy(ExitIndicator);
                    ExitIndicator = null;
                }
            }
            else
            {
                if (ExitIndicator)
                    ExitIndicator.GetComponent<TGIndicatorObject>().RemoveIndicatorElement(Indicator);
            }
        }

        int InNodeIndex = Indicator.GetInt("TownNodeIndex", -1);
        if (InNodeIndex != -1)
        {
            TGTownNode tmpNode = null;
            // A linear search by NodeIndex, since mTownNodes is keyed by the composed long index
            // and not by NodeIndex.
            foreach (var item in TGTownNodeManager.Instance.mTownNodes)
            {
                if (item.Value.NodeIndex == InNodeIndex)
                {
                    tmpNode = item.Value;
                    break;
                }
            }
            if (tmpNode)
            {
                tmpNode.CreateIndicator(Indicator);
                if (!Indicators.ContainsKey(Indicator))
                    Indicators.Add(Indicator, tmpNode);
            }
        }
    }

    /// <summary>
    /// Removes the indicator from the node that showed it and from the exit indicator, if either
    /// holds it.
    /// </summary>
    private void OnQuestIndicatorRemoved(TGEventElementIndicator Indicator)
    {
        if (Indicators.ContainsKey(Indicator))
        {
            Indicators[Indicator].DestroyIndicator(Indicator);
            Indicators.Remove(Indicator);
        }
        if (ExitIndicator)
        {
            ExitIndicator.GetComponent<TGIndicatorObject>().RemoveIndicatorElement(Indicator);
        }
    }
    private void OnSelQuestIndexUpdated()
    {
        StartCoroutine(ResetIndicators());
    }

    /// <summary>
    /// Each frame, places the exit indicator on screen. Inside a building it sits 5 units above the
    /// END gate. Outdoors it sits 150 pixels above the indicator's gate, above a dungeon gate
    /// matching the current element's field node, or above the main gate. A point outside the
    /// ellipse is pulled onto it and the arrow turned to point outward.
    /// </summary>
    void LateUpdate()
    {
        if (ExitIndicator && TGTownNodeManager.Instance.mGateAreas.Count > 0 && TGTownNodeManager.Instance.mGateAreas[0] != null)
        {
            GameObject arrow = TGUtil.GetChild(ExitIndicator.transform, "sprArrow");
            if (arrow == null)
                return;

            Vector3 indicatorPos = Vector3.zero;

            if (MainCharacter.BuildingIndex != 0)
            {
                TGTownBuilding tmpBuilding = null;
                TGTownBuildingInside tmpBuildingInside = null;
                // Unknown building index: the indicator is hidden until the character is somewhere
                // that can be resolved.
                if (!TownBuildings.TryGetValue(MainCharacter.BuildingIndex, out tmpBuilding) && !LinkedTownBuildings.TryGetValue(MainCharacter.BuildingIndex, out tmpBuildingInside))
                {
                    if (ExitIndicator.activeSelf)
                        ExitIndicator.SetActive(false);
                    return;
                }

                if (tmpBuildingInside)
                    indicatorPos = TGUtil.GetPosInScreen(tmpBuildingInside.GetGateNodePos(TGEnums.TownGateDir.END) + new Vector3(0, 5, 0));
                else
                    indicatorPos = TGUtil.GetPosInScreen(tmpBuilding.RelTownBuildingInside.GetGateNodePos(TGEnums.TownGateDir.END) + new Vector3(0, 5, 0));
            }
            else
            {
                TGEnums.TownGateDir dir = ExitIndicator.GetComponent<TGIndicatorObject>().GetRelGateDir();

                if (dir == TGEnums.TownGateDir.END)
                {
                    bool dungeonIndex = false;
                    if (ExitIndicator.GetComponent<TGIndicatorObject>().RelEventElements.Count > 0)
                    {
                        int DungeonIndex = ExitIndicator.GetComponent<TGIndicatorObject>().GetCurElement().GetInt("FieldNodeIndex");
                        for (int i = 0; i < TGTownNodeManager.Instance.mDungeonGateAreas.Count; i++)
                        {
                            if (TGTownNodeManager.Instance.mDungeonGateAreas[i].RelDungeonIndex == DungeonIndex)
                            {
                                dungeonIndex = true;
                                indicatorPos = TGUtil.GetPosInScreen(TGTownNodeManager.Instance.mDungeonGateAreas[i].transform.position) + new Vector3(0, 150, 0);
                                break;
                            }
                        }
                    }
                    if (!dungeonIndex)
                        indicatorPos = TGUtil.GetPosInScreen(TGTownNodeManager.Instance.MainGateArea.transform.position) + new Vector3(0, 150, 0);
                }
                else
                {
                    indicatorPos = TGUtil.GetPosInScreen(TGTownNodeManager.Instance.mGateAreas[(int)dir].transform.position) + new Vector3(0, 150, 0);
                }
            }

            if (!ExitIndicator.activeSelf)
                ExitIndicator.SetActive(true);

            // minX and minY reduce to 0.8 and 0.4 of DefaultScreenHeight and act as the ellipse's
            // horizontal and vertical semi-axes. sminX holds minY squared, and sminY holds minX
            // squared.
            float ratio = (float)Screen.height / TGGlobal.DefaultScreenHeight;
            float minX = Screen.height / ratio * 0.8f;
            float minY = Screen.height / ratio * 0.4f;
            float sminX = minY * minY;
            float sminY = minX * minX;

            // A point lies outside when x²/minX² + y²/minY² > 1. Scaling by len moves it onto the
            // ellipse along the same ray. For example, with semi-axes 800 and 400, the point
            // (1600, 0) gives len = 800 * 400 / (400 * 1600) = 0.5, so the result is (800, 0).
            if (indicatorPos.x * indicatorPos.x / sminY + indicatorPos.y * indicatorPos.y / sminX > 1f)
            {
                float len = minX * minY / Mathf.Sqrt(sminY * indicatorPos.y * indicatorPos.y + sminX * indicatorPos.x * indicatorPos.x);
                indicatorPos.x = len * indicatorPos.x;
                indicatorPos.y = len * indicatorPos.y;

                Vector3 dir = indicatorPos.normalized;
                float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                // The arrow's rotation is the ray angle plus 90 degrees. Inside the ellipse the
                // arrow has no rotation.
                arrow.transform.localRotation = Quaternion.Euler(0, 0, angle + 90);
            }
            else
            {
                arrow.transform.localRotation = Quaternion.identity;
            }
            ExitIndicator.transform.localPosition = indicatorPos;
        }
    }

    public void HideIndicators()
    {
        foreach (var Indicator in Indicators)
        {
            Indicator.Value.HideIndicator();
        }
    }

    public void ShowIndicators()
    {
        foreach (var Indicator in Indicators)
        {
            Indicator.Value.ShowIndicator();
        }
    }

    /// <summary>
    /// Only the main character triggers a building entry, and only for buildings in TownBuildings.
    /// An active try-enter event condition for the building runs that event instead of the entry
    /// effect.
    /// </summary>
    public void OnEnterBuilding(TGTownCharacter character, int BuildingIndex)
    {
        if (character.characterType == TGTownCharacter.CharacterType.MAIN_CHARACTER)
        {
            TGTownBuilding tmpBuilding = null;
            if (!TownBuildings.TryGetValue(BuildingIndex, out tmpBuilding))
                return;

            if (TGEventManager.Instance.CheckHaveActiveCondition(
                TGEventConditionTryEnterTownBuilding.Create(TGMasterLocationInfo.Instance.CurFieldNodeIndex, tmpBuilding.BuildingIndex)))
            {
                TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(
                    TGEventConditionTryEnterTownBuilding.Create(TGMasterLocationInfo.Instance.CurFieldNodeIndex, tmpBuilding.BuildingIndex)));
            }
            else
            {
                StartCoroutine(StartEnterBuildingEffectRoutine(character, tmpBuilding));
            }
        }
    }

    /// <summary>
    /// Resolves the building the main character is leaving. For a linked interior it uses the
    /// owning building and flips the stored gate direction through GetLinkDir, then plays the exit
    /// effect. An unknown index does nothing.
    /// </summary>
    public void OnExitBuilding(TGTownCharacter character)
    {
        if (character.characterType == TGTownCharacter.CharacterType.MAIN_CHARACTER)
        {
            TGTownBuilding tmpBuilding = null;
            TGTownBuildingInside tmpBuildingInside = null;
            if (!TownBuildings.TryGetValue(character.BuildingIndex, out tmpBuilding))
            {
                if (!LinkedTownBuildings.TryGetValue(character.BuildingIndex, out tmpBuildingInside))
                    return;

                tmpBuilding = tmpBuildingInside.RelTownBuilding;
                TGMasterLocationInfo.Instance.TownBuildingDir = TGUtil.GetLinkDir(TGMasterLocationInfo.Instance.TownBuildingDir);
            }

            StartCoroutine(StartExitBuildingEffectRoutine(character, tmpBuilding));
        }
    }

    /// <summary>
    /// Moves the main character into a building behind a radial blur. The stored direction is the
    /// gate whose grid cell matches the character's Location, or END if none matches. The routine
    /// places and stops the character, sends the move packet, resets camera bounds, recreates NPCs
    /// for every node and updates the title before closing the event UI and firing the arrive
    /// condition.
    /// </summary>
    public IEnumerator StartEnterBuildingEffectRoutine(TGTownCharacter character, TGTownBuilding TargetBuilding)
    {
        // Refuses to run while another transition or startup holds the event UI.
        if (NeedCallDisableEventUI)
            yield break;

        TGEnvSystem.Instance.ToggleEffect(false);

        TGMasterLocationInfo.Instance.TownBuildingDir = TGEnums.TownGateDir.END;
        for (int i = 0; i < TargetBuilding.BuildingGateInfos.Length; ++i)
        {
            int tmpCurPos = TGNavGridHelper.ComposePos(TargetBuilding.BuildingGateInfos[i].GateGrid[0], TargetBuilding.BuildingGateInfos[i].GateGrid[1]);
            if (tmpCurPos == character.Location)
            {
                TGMasterLocationInfo.Instance.TownBuildingDir = TargetBuilding.BuildingGateInfos[i].Dir;
                break;
            }
        }
        NeedCallDisableEventUI = true;
        TGEventManager.Instance.EnableEventUI();

        yield return StartCoroutine(TGSceneEffectManager.Instance.StartRadialBlurEffectRoutine(0.4f));

        character.BuildingIndex = TargetBuilding.BuildingIndex;
        character.transform.position = TargetBuilding.GetGateNodePos(TGMasterLocationInfo.Instance.TownBuildingDir);
		character.StickToGround();
        int[] gridPos = TargetBuilding.GetGateGrid(TGMasterLocationInfo.Instance.TownBuildingDir);
        character._Location = TGNavGridHelper.ComposePos(gridPos[0], gridPos[1]);
        // The character faces opposite to the gate node's direction, that is, into the building.
        character.Forward = TargetBuilding.GetGateNodeDir(TGMasterLocationInfo.Instance.TownBuildingDir) * -1f;
        character.StopMove();
        StopPartyChars();

        TGMasterLocationInfo.Instance.SetCurTownNodeIndex(character.BuildingIndex, TGNavGridHelper.ComposePos(gridPos[0], gridPos[1]));
        TGMasterLocationInfo.Instance.CurRotation = (byte)character.Rotation;
        TGMasterLocationInfo.Instance.SendMovePacket(null);

        TargetObject.Target = null;
        ResetCameraBounds();
        if (TGDraggableCamera.Instance.DragEnable)
            TGDraggableCamera.Instance.ForceSetPos(character.transform.position + TGGlobal.FieldCameraOffset, false);

        if (OnBuildingChanged != null)
            OnBuildingChanged(TargetBuilding.BuildingIndex);

        // Iterates a copy of the node map, so changes made to mTownNodes during the yields do not
        // break the enumeration.
        Dictionary<long, TGTownNode> townNodes = new Dictionary<long, TGTownNode>(TGTownNodeManager.Instance.mTownNodes);
        foreach (var townNodePair in townNodes)
        {
            yield return StartCoroutine(townNodePair.Value.CreateNPC());
        }

        ResetTownTitle();

        TGSceneEffectManager.Instance.Stop();

        TGEventManager.Instance.DisableEventUI();
        NeedCallDisableEventUI = false;

        if (TGEventManager.Instance.CheckHaveActiveCondition(TGEventConditionTownBuildingArrive.Create(
            TGMasterLocationInfo.Instance.CurFieldNodeIndex, TargetBuilding.BuildingIndex)))
        {
            yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(
                TGEventConditionTownBuildingArrive.Create(TGMasterLocationInfo.Instance.CurFieldNodeIndex, TargetBuilding.BuildingIndex)));
        }
    }

    /// <summary>
    /// Plays the exit transition for the building whose gate was used. With no linked table and no
    /// linked interior in the stored direction, the character goes outdoors to that gate's cell.
    /// Otherwise it moves between the building and its linked interior.
    /// </summary>
    public IEnumerator StartExitBuildingEffectRoutine(TGTownCharacter character, TGTownBuilding CurrentBuilding)
    {
        TGEnvSystem.Instance.ToggleEffect(true);
        TGEventManager.Instance.EnableEventUI();

        yield return StartCoroutine(TGSceneEffectManager.Instance.StartRadialBlurEffectRoutine(0.4f));

        TGTownbuildingsTable.TownBuilding linkedBuildingTable = CurrentBuilding.LinkedTable[(int)TGMasterLocationInfo.Instance.TownBuildingDir];
        TGTownBuildingInside linkedTownInside = CurrentBuilding.LinkedTownBuildingInside[(int)TGMasterLocationInfo.Instance.TownBuildingDir];

        if (linkedBuildingTable == null && linkedTownInside == null) //밖으로 나감
        {
            TGTownBuilding.BuildingGateInfo tmpGateInfo = CurrentBuilding.GetBuildingGateInfo(TGMasterLocationInfo.Instance.TownBuildingDir);

            // Outdoor placement uses GetGridPos for building 0, and the facing points away from
            // the building's centre.
            MainCharacter.transform.position = Instance.GetGridPos(0, tmpGateInfo.GateGrid[0], tmpGateInfo.GateGrid[1]);
            MainCharacter.Forward = MainCharacter.transform.position - CurrentBuilding.transform.position;
			MainCharacter.StickToGround();
            MainCharacter._Location = TGNavGridHelper.ComposePos(tmpGateInfo.GateGrid[0], tmpGateInfo.GateGrid[1]);
            MainCharacter.StopMove();
            StopPartyChars();

            TGMasterLocationInfo.Instance.SetCurTownNodeIndex(0, TGNavGridHelper.ComposePos(tmpGateInfo.GateGrid[0], tmpGateInfo.GateGrid[1]));
            TGMasterLocationInfo.Instance.CurRotation = (byte)character.Rotation;
            TGMasterLocationInfo.Instance.SendMovePacket(null);

            TargetObject.Target = null;

            character.BuildingIndex = 0;

            if (OnBuildingChanged != null)
                OnBuildingChanged(0);

            Dictionary<long, TGTownNode> townNodes = new Dictionary<long, TGTownNode>(TGTownNodeManager.Instance.mTownNodes);
            foreach (var townNodePair in townNodes)
            {
                yield return StartCoroutine(townNodePair.Value.CreateNPC());
            }

            ResetCameraBounds();
            if (TGDraggableCamera.Instance.DragEnable)
                TGDraggableCamera.Instance.ForceSetPos(character.transform.position + TGGlobal.FieldCameraOffset, false);

            ResetTownTitle();

            TGSceneEffectManager.Instance.Stop();

            TGEventManager.Instance.DisableEventUI();

            if (TGEventManager.Instance.CheckHaveActiveCondition(TGEventConditionTownBuildingLeave.Create(
                TGMasterLocationInfo.Instance.CurFieldNodeIndex, CurrentBuilding.BuildingIndex)))
            {
                yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(
                    TGEventConditionTownBuildingLeave.Create(TGMasterLocationInfo.Instance.CurFieldNodeIndex, CurrentBuilding.BuildingIndex)));
            }
        }
        else
        {
            TGTownBuildingInside relTownInside = null;
            TGEnums.TownGateDir tmpDir = TGEnums.TownGateDir.END;
            int tmpTargetBuildingIndex = -1;
            // When the character is not yet in the linked building, it moves into that linked
            // interior at its END gate. When it already is in that linked building, it returns to
            // the current building's own interior at the stored direction's gate.
            if (character.BuildingIndex != linkedBuildingTable.Index)
            {
                tmpTargetBuildingIndex = linkedBuildingTable.Index;
                relTownInside = CurrentBuilding.LinkedTownBuildingInside[(int)TGMasterLocationInfo.Instance.TownBuildingDir];
                tmpDir = TGEnums.TownGateDir.END;
            }
            else
            {
                tmpDir = TGMasterLocationInfo.Instance.TownBuildingDir;
                tmpTargetBuildingIndex = CurrentBuilding.BuildingIndex;
                relTownInside = CurrentBuilding.RelTownBuildingInside;
            }

            character.BuildingIndex = tmpTargetBuildingIndex;
            character.transform.position = relTownInside.GetGateNodePos(tmpDir);
			character.StickToGround();
            int[] tmpCurPos = relTownInside.GetGateGrid(tmpDir);
            character._Location = TGNavGridHelper.ComposePos(tmpCurPos[0], tmpCurPos[1]);
            character.Forward = relTownInside.GetGateNodeDir(tmpDir) * -1f;
            character.StopMove();
            StopPartyChars();

            TGMasterLocationInfo.Instance.SetCurTownNodeIndex(character.BuildingIndex, TGNavGridHelper.ComposePos(tmpCurPos[0], tmpCurPos[1]));
            TGMasterLocationInfo.Instance.CurRotation = (byte)character.Rotation;
            TGMasterLocationInfo.Instance.SendMovePacket(null);

            TargetObject.Target = null;

            ResetCameraBounds();
            if (TGDraggableCamera.Instance.DragEnable)
                TGDraggableCamera.Instance.ForceSetPos(character.transform.position + TGGlobal.FieldCameraOffset, false);

            if (OnBuildingChanged != null)
                OnBuildingChanged(tmpTargetBuildingIndex);

            Dictionary<long, TGTownNode> townNodes = new Dictionary<long, TGTownNode>(TGTownNodeManager.Instance.mTownNodes);
            foreach (var townNodePair in townNodes)
            {
                yield return StartCoroutine(townNodePair.Value.CreateNPC());
            }

            ResetTownTitle();

            TGSceneEffectManager.Instance.Stop();

            TGEventManager.Instance.DisableEventUI();
            NeedCallDisableEventUI = false;

            if (TGEventManager.Instance.CheckHaveActiveCondition(TGEventConditionTownBuildingArrive.Create(
                TGMasterLocationInfo.Instance.CurFieldNodeIndex, tmpTargetBuildingIndex)))
            {
                yield return TGEventManager.Instance.StartCoroutine(TGEventManager.Instance.PropagateConditionChanged(
                    TGEventConditionTownBuildingArrive.Create(TGMasterLocationInfo.Instance.CurFieldNodeIndex, tmpTargetBuildingIndex)));
            }
        }
    }

    /// <summary>
    /// Finds a path between a composed location and a destination cell with the nav grid of
    /// whichever area the location's building index names. Outdoors (0) it uses the node manager, a
    /// building uses its interior, and a linked interior uses itself. It returns false for an
    /// unknown building index. The path goes into GridsOnWay.
    /// </summary>
    public bool CalcGridsOnWay(int dest, long current, ref List<int> GridsOnWay)//캐릭터 이동경로에 대한 패킷을 보내기 위함(Town)
    {
        int tmpBuildingIndex = TGMasterLocationInfo.GetTownBuildingIndex(current);
        if (tmpBuildingIndex == 0)
        {
            return TGTownNodeManager.Instance.CalcGridsOnWay(dest, TGMasterLocationInfo.GetTownGridIndex(current), ref GridsOnWay);
        }

        TGTownBuilding tmpBuilding = null;
        TGTownBuildingInside tmpBuildingInside = null;
        if (!TownBuildings.TryGetValue(tmpBuildingIndex, out tmpBuilding) && !LinkedTownBuildings.TryGetValue(tmpBuildingIndex, out tmpBuildingInside))
        {
            return false;
        }

        if (tmpBuilding)
            return tmpBuilding.RelTownBuildingInside.CalcGridsOnWay(dest, TGMasterLocationInfo.GetTownGridIndex(current), ref GridsOnWay);
        else
            return tmpBuildingInside.CalcGridsOnWay(dest, TGMasterLocationInfo.GetTownGridIndex(current), ref GridsOnWay);
    }

    /// <summary>
    /// Returns the nav-grid helper for a building index, using the same lookup order as
    /// CalcGridsOnWay, or null when the index is unknown.
    /// </summary>
    public TGNavGridHelper GetRelNavGridHelper(int BuildingIndex)
    {
        if (BuildingIndex == 0)
            return TGTownNodeManager.Instance;

        TGTownBuilding tmpBuilding = null;
        TGTownBuildingInside tmpBuildingInside = null;
        if (!TownBuildings.TryGetValue(BuildingIndex, out tmpBuilding) && !LinkedTownBuildings.TryGetValue(BuildingIndex, out tmpBuildingInside))
        {
            return null;
        }

        if (tmpBuilding)
            return tmpBuilding.RelTownBuildingInside;
        else
            return tmpBuildingInside;
    }

    /// <summary>
    /// Limits camera dragging to the current area: the town model's bounds outdoors, a building's
    /// bounds, a linked interior's scroll bounds, or the town bounds as a fallback.
    /// </summary>
    public void ResetCameraBounds()
    {
        int curBuildingIndex = TGMasterLocationInfo.Instance.CurTownBuildingIndex;
        if (curBuildingIndex == 0)
            TGDraggableCamera.Instance.SetBounds(TownObjectBounds);
        else
        {
            TGTownBuilding tmpBuilding = null;
            if (TownBuildings.TryGetValue(curBuildingIndex, out tmpBuilding))
                TGDraggableCamera.Instance.SetBounds(tmpBuilding.GetBounds());
            else
            {
                TGTownBuildingInside tmpInside = null;
                if (LinkedTownBuildings.TryGetValue(MainCharacter.BuildingIndex, out tmpInside))
                    TGDraggableCamera.Instance.SetBounds(tmpInside.ScrollBounds);
                else
                    TGDraggableCamera.Instance.SetBounds(TownObjectBounds);
            }
        }
    }

    /// <summary>
    /// Cancels the staggered party move and snaps every party member onto the main character's goal
    /// cell and position, stopped and made invisible. The building transitions call it after moving
    /// the main character.
    /// </summary>
    public void StopPartyChars()
    {
        StopCoroutine("ResetPartyDestRoutine");

        for (int i = 0; i < PartyCharacters.Count; i++)
        {
            PartyCharacters[i].BuildingIndex = MainCharacter.BuildingIndex;
            PartyCharacters[i]._Location = MainCharacter.GoalLocation;
            PartyCharacters[i].StopMove();
            PartyCharacters[i].transform.position = MainCharacter.transform.position;
            PartyCharacters[i].SetInvisible(true);
        }
    }

    /// <summary>
    /// Shows the building's name when the main character's building index has a table row, and the
    /// town's name otherwise, including outdoors at index 0.
    /// </summary>
    public void ResetTownTitle()
    {
        TGTownbuildingsTable.TownBuilding tmpBuilding = TGTownbuildingsTable.Instance.GetTownBuilding(MainCharacter.BuildingIndex);
        
        if (tmpBuilding == null)
            TGUITopBar.Instance.LabelGameDgNameTitle.text = TGMasterLocationInfo.Instance.CurTown.NameSID;
        else
            TGUITopBar.Instance.LabelGameDgNameTitle.text = tmpBuilding.NameSID;
    }

    public void WarpTown(int InFromFieldIndex, int InToFieldIndex)
    {
        StartCoroutine(WarpTownRoutine(InFromFieldIndex, InToFieldIndex));
    }

    /// <summary>
    /// Reloads the town in place. It shows the loading screen, destroys all characters, nodes and
    /// the town model, releases subscriptions and resources, and then runs the same load path as
    /// Start. StartTown is passed false, so the start cell is not forced on the way in from the
    /// field.
    /// </summary>
    private IEnumerator WarpTownRoutine(int InFromFieldIndex, int InToFieldIndex)
    {
        // Holds the event UI for the whole warp. StartTown clears it again once the new town has
        // started.
        NeedCallDisableEventUI = true;
        TGEventManager.Instance.EnableEventUI();

        TweenPosition cameraTween = TownCamera.transform.parent.GetComponent<TweenPosition>();
        if (cameraTween)
            cameraTween.enabled = false;

        TGSceneManager.Instance.HideMainUI();
        yield return StartCoroutine(TGUIWndScrLoading.Instance.Show(TGSceneManager.Instance.GetCurrentScene()));
        TGUIWndScrLoading.Instance.SetProgress(0);
        TGGlobal.ToggleMainRender(false);

        foreach (TGTownCharacter userCharacter in UserCharacters.Values)
        {
            Destroy(userCharacter.gameObject);
        }
        UserCharacters.Clear();

        foreach (TGTownCharacter npcCharacter in NPCCharacters.Values)
        {
            Destroy(npcCharacter.gameObject);
        }
        NPCCharacters.Clear();

        TGTownNodeManager.Instance.mTownNodes.Clear();
        Indicators.Clear();

        Destroy(MainCharacter.gameObject);
        MainCharacter = null;

        ReleaseTown();

        Destroy(TownObject);
        TownObject = null;
        Destroy(TownNodeObject);
        TownNodeObject = null;

        // Resources are released twice, with frames in between, so objects destroyed above are
        // gone before the second pass and the reload.
        TGSceneManager.Instance.ResetReources();
        yield return TGUtil.WaitForEndOfFrame;
        yield return TGUtil.WaitForEndOfFrame;
        TGSceneManager.Instance.ResetReources();
        yield return TGUtil.WaitForEndOfFrame;

        yield return LoadGlobalResources();
        yield return StartCoroutine(InitTown());
        yield return StartCoroutine(StartTown(false));

        TGUITopBar.Instance.ResetTopBarTitle(TGSceneManager.Instance.GetCurrentScene());
        TGUIWndScrLoading.Instance.Hide();
        TGSceneManager.Instance.ShowMainUI();
    }
}
