/*
 * Runs the town scene. Start loads, in this order, the UI, character prefabs, building prefabs and
 * placed buildings, the shadow map, the area overlays, the lightmaps and the characters, moving
 * the loading bar as it goes; OnDestroy and ClearData tear the same objects down. Placing a
 * building is a small mode machine. OnConstruction or MoveConstruction attaches a building to the
 * cursor, and drag, zoom and rotate calls snap it to grid cells through AdjustPos.
 * ReqConstructingBuilding or ReqMoveBuilding then sends the snapped cell to the manager, whose
 * callback commits the change or rolls it back. Paired helpers convert world positions to cells
 * and back on a grid centred at the origin, where the manager's cell indices are 1-based. A render
 * texture holds a top-down shadow fill that is redrawn whenever buildings change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGHolyTownSystem : MonoBehaviour
{
	/// <summary>
	/// Placement mode. Normal means nothing follows the cursor. Construct means a new, unsaved
	/// building is being placed. Move means an existing building has been lifted off its grid
	/// cells.
	/// </summary>
	public enum ConstructMODE : int
	{
		Normal,
		Construct,
		Move,
	}

	/// <summary>
	/// Divisor used by NumberToTextTable. With the level capped at 25, it gives suffix indices 0 to
	/// 5, which match the six town hall prefab variants that LoadBuildings preloads.
	/// </summary>
	const int BuildingLvStep = 5;//5레벨 단위로 건물 이미지 변경

	public Camera HolyTownSceneCamera;
	public Camera HQCamera;
	/// <summary>
	/// This camera renders the scene with a fill replacement shader into ShadowTex. The vertices of
	/// ShadowMapObject's mesh are projected through the same camera to get their shadow UVs.
	/// </summary>
	public Camera ShadowMapRenderer;
	public GameObject ShadowMapObject;
	
	[NonSerializedAttribute]
	[HideInInspector]
	public ConstructMODE IsConstructMode;
	[NonSerializedAttribute]
	[HideInInspector]
	public int NowConstructingSelectedIndex = -1;
	[NonSerializedAttribute]
	[HideInInspector]
	public TGHolytownbuildingsTable.HolyTownBuilding CurBuildingInfo;
	
	[NonSerializedAttribute]
	[HideInInspector]
	public GameObject DrawOpenAreaObjRoot;
	[NonSerializedAttribute]
	[HideInInspector]
	public GameObject[] DrawOpenAreaObj;
	
	[NonSerializedAttribute]
	[HideInInspector]
	public GameObject AddAreaRoot;
	
	/// <summary>
	/// A 512x512 target for ShadowMapRenderer. The value 512 is also used as the divisor when the
	/// shadow UVs are computed.
	/// </summary>
	RenderTexture ShadowTex;
	/// <summary>
	/// Set once the shadow receiver mesh has its uv3 and its materials have the texture, so that
	/// setup runs once per instance.
	/// </summary>
	bool ShadowUVSet;

	[NonSerializedAttribute]
	[HideInInspector]
	public GameObject CurrentBuildingObject;
	[NonSerializedAttribute]
	[HideInInspector]
	public Dictionary<long, GameObject> BuildingDatas = new Dictionary<long, GameObject>();// key : building id
	[NonSerializedAttribute]
	[HideInInspector]
	public Bounds RelBound = new Bounds();
	[NonSerializedAttribute]
	[HideInInspector]
	public Renderer[] RelRenderers; // renderers of selected building

	/// <summary>
	/// One overlay quad reused between placements. It is parented to the current building, scaled
	/// to its footprint, and visible only while placement is blocked.
	/// </summary>
	GameObject GridMesh = null;
	/// <summary>
	/// CancelConstruction restores this in Move mode.
	/// </summary>
	Vector3 MoveBuildOriPos = Vector3.zero;//빌딩 이동 명령시 원래의 위치
	Vector3 MoveBuildOriRot = Vector3.zero;//빌딩 이동 명령시 원래의 로테이션
	bool UseStone = false;//건설시 사용할 재화 종류 (false면 코인)
	/// <summary>
	/// Number of table entries whose prefabs have finished loading. OnLoadBuildingCallback adds the
	/// progress of the current load to it.
	/// </summary>
	int LoadedBuildingCount = 0;//로드된 건물 수

	/// <summary>
	/// Registers this object as Instance first, so later calls in the same frame can reach it. It
	/// sets the Spine skinned bone count to 1, and OnDestroy puts it back to 3.
	/// </summary>
	void Awake()
	{
		s_Instance.Target = this;
		HolyTownSceneCamera.enabled = false;

		TGGlobal.ResetMainCamera();
		TGGlobal.ToggleMainRender(false);
		TGUtil.ResetGlobalShaderProp(Color.white);

		// This only allocates the texture object. Update performs the GPU creation and the first
		// shadow render.
		CreateShadowTex();

		Spine.SkinnedMeshAttachment.SkinnedBoneCount = 1;
		TGQualitySelector.Instance.SetMaxTexLOD(2);
	}

	void CreateShadowTex()
	{
		// Prefers half-float channels and falls back to 8 bits per channel when that format is
		// unsupported. Both targets have a 16-bit depth buffer.
		if( SystemInfo.SupportsRenderTextureFormat( RenderTextureFormat.ARGBHalf ))
			ShadowTex = new RenderTexture(512, 512, 16, RenderTextureFormat.ARGBHalf);
		else
			ShadowTex = new RenderTexture(512, 512, 16, RenderTextureFormat.ARGB32);
	}

	/// <summary>
	/// Unity does not create a RenderTexture's GPU storage until Create is called or the texture is
	/// first used, and the contents can later be lost. Either way IsCreated is false, so the
	/// texture is recreated here and the shadow map is drawn again.
	/// </summary>
	void Update()
	{
		if(ShadowTex && !ShadowTex.IsCreated())
		{
			ShadowTex.Release();
			ShadowTex.Create();
			RenderShadowMap();
		}
	}

	public void PlayBGM()
	{
		TGSoundManager.Instance.ChangeBGM(TGGlobal.BGMHolyTown);
	}

	public static TGHolyTownSystem Instance
	{
		// Returns whatever the weak reference currently holds. The weak reference does not keep
		// this component alive on its own.
		get { return (TGHolyTownSystem)s_Instance.Target; }
	}
    private static WeakReference s_Instance = new WeakReference(null);

	/// <summary>
	/// Releases the shadow texture and unloads global resources, including the ground mesh prefab
	/// that LoadBuildings loaded as global. It then restores the bone count and clears the scene
	/// data.
	/// </summary>
	public void OnDestroy()
	{
		if(ShadowTex)
		{
			ShadowTex.Release();
		}	

		TGLoader.UnloadGlobalResources();
		
		ShadowTex = null;
		Spine.SkinnedMeshAttachment.SkinnedBoneCount = 3;

		ClearData();
	}

	/// <summary>
	/// Frees the area overlay meshes, building and character objects, any placement in progress,
	/// and the friend town state.
	/// </summary>
	public void ClearData()
	{
		//영토 загрузка중 destroy되는 경우 resource가 unload 되지 않는걸 방지
		if(DrawOpenAreaObj != null){
			for(int i = 0; i < DrawOpenAreaObj.Length; i++){
				if(DrawOpenAreaObj[i] != null){
					// Reading MeshFilter.mesh returns the mesh that CreateAreaGrid assigned, which
					// was built with new Mesh. It is detached and then destroyed at once.
					MeshFilter mf = DrawOpenAreaObj[i].GetComponent<MeshFilter>();
					if(mf && mf.mesh){
						Mesh m = mf.mesh;
						mf.mesh = null;
						DestroyImmediate(m);
					}
				}
			}
		}
		foreach (KeyValuePair<long, GameObject> bd in BuildingDatas)
		{
			Destroy(bd.Value);
		}

		BuildingDatas.Clear();
		// Runs after the building objects are destroyed. In Construct mode it destroys the unsaved
		// building, and it always ends in Normal mode.
		CancelConstruction();

		if(TGHTCharacterMGR.Instance){
			foreach (KeyValuePair<long, TGHTCharacter> ch in TGHTCharacterMGR.Instance.ListCharacters)
			{
				if (ch.Value != null)
				{
					Destroy(ch.Value.gameObject);
				}
			}	
		}
		TGHTCharacterMGR.Instance.ListCharacters.Clear();
		//왕국 나갈때 Friend 맵 정보 삭제하기
		TGHolyTownManager.Instance.FriendHeroes.Clear();
		TGHolyTownManager.Instance.ResetFriendTownInfo();
	}

	public IEnumerator Start()
	{
		// The grid is validated and the main UI loaded before the longer LoadData coroutine
		// starts.
		TGHolyTownManager.Instance.ValidateGrid();
		TGHolyTownUI.Instance.LoadMainUIs();

		yield return LoadData();
	}

	public IEnumerator LoadData()
	{
		// Need UI
		yield return TGLoader.Instance.StartCoroutine(TGHolyTownUI.Instance.LoadNeedUIs());

		// loading progress
		TGUIWndScrLoading.Instance.SetProgress(0.37f);

		// Makes sure the main camera has a TGDraggableCamera before LoadBuildings sets drag bounds
		// through TGDraggableCamera.Instance.
		if(Camera.main.GetComponent<TGDraggableCamera>() == null)
		{
			Camera.main.gameObject.AddComponent<TGDraggableCamera>();
		}

		TGHTCharacterMGR.Instance.ListCharacters.Clear();
		yield return TGHTCharacterMGR.Instance.InitCharacterPrefab();

		PlayBGM();

		// Buildings are loaded before the shadow map is rendered, so the first shadow render
		// includes them.
		yield return StartCoroutine(LoadBuildings());

		RenderShadowMap();

		// AddAreaRoot has to be found here because AreaGridRefresh, further down, walks its
		// children.
		AddAreaRoot = TGUtil.GetChild(transform, "HT_Ground_Add").gameObject;
		// Runs after the ground and buildings exist, so the downward raycasts for each area hit
		// loaded colliders.
		CreateAreaGrid();

		yield return StartCoroutine(ApplyTOD());
		yield return TGUtil.WaitForEndOfFrame;

		TGUITopBar.Instance.HolyTownBarShow();
		yield return TGHTCharacterMGR.Instance.LoadChars(OnLoadCharCallback);

		// 건설 가능한지 출력 초기화
		SetCurBuildInfo(ConstructMODE.Normal, -1, null);

		SetCamera();
		AreaGridRefresh();

		Spine.SkinnedMeshAttachment.SkinnedBoneCount = 1;

		TGUIWndScrLoading.Instance.Hide();
	}

	/// <summary>
	/// Chooses the time of day. If the town's lightmap handler uses time of day, it loads
	/// LightMapTextureCnt textures from that time's subfolder; otherwise it loads them from the
	/// base folder. ApplyLightMap runs only after every texture load has finished.
	/// </summary>
	public IEnumerator ApplyTOD()
	{
		TGEnvSystem.TimeOfDay curTime = TGEnvSystem.Instance.ResetTimeOfDay();
		//여기에 홀리타운만의 라이트맵핸들러가 붙어있음
		TGLightMapDataHandler lightMapHandler = GetComponentInChildren<TGLightMapDataHandler>();

		if(lightMapHandler && lightMapHandler.UseTimeOfDay)
		{
			TGEnvSystem.Instance.ResetWeather();

			for(int i=0; i<TGLightMapDataHandler.LightMapTextureCnt; ++i)
			{
				// The string form of curTime names the subfolder, and i picks the texture within
				// that folder.
				yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Textures/LightMaps/HolyTown/HolyTown/"+curTime+"/Lightmap-" + i + "_comp_light", "tex"));
			}
		
			TGLightMapDataHandler.ApplyLightMap("Textures/LightMaps/HolyTown/HolyTown/"+curTime);
			TGEnvSystem.Instance.PopulateTOD();
		}
		else
		{
			for(int i=0; i<TGLightMapDataHandler.LightMapTextureCnt; ++i)
			{
				yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Textures/LightMaps/HolyTown/HolyTown/Lightmap-" + i + "_comp_light", "tex"));
			}

			TGLightMapDataHandler.ApplyLightMap("Textures/LightMaps/HolyTown/HolyTown");
			
			if(lightMapHandler)
			{
				if(lightMapHandler.UseWeather)
					TGEnvSystem.Instance.ResetWeather();
				
				lightMapHandler.SetLightColor();
			}
		}
	}

	/// <summary>
	/// Only local z is set, as the zoom distance. RotateLeft and RotateRight turn the camera's
	/// parent instead.
	/// </summary>
	static void SetCamera()
	{
		Camera.main.transform.localPosition = new Vector3(0, 0, TGGlobal.DefaultZoomSize);
	}

	void OnLoadGroundCallback(float progress)
	{
		// Maps loader progress 0..1 onto the loading bar range 0.07 to 0.40.
		TGUIWndScrLoading.Instance.SetProgress(0.07f + progress * 0.33f);
	}

	void OnLoadCharCallback(float progress)
	{
		// Maps character progress 0..1 onto 0.8 to 1.0, the final part of the bar.
		TGUIWndScrLoading.Instance.SetProgress(0.8f + progress * 0.2f);
	}

	void OnLoadBuildingCallback(float progress)
	{
		// Spreads buildings over 0.4 to 0.8. With 10 table entries, 3 already loaded and the
		// current one half done, the bar reads 0.4 + 3.5 * 0.4 / 10 = 0.54.
		TGUIWndScrLoading.Instance.SetProgress(0.4f + (progress + LoadedBuildingCount) * 0.4f / TGHolytownbuildingsTable.Instance.HolyTownBuildings.Count);
	}
	
	/// <summary>
	/// BuildingLvStep에 설정해둔 레벨 스텝으로 텍스쳐 이름 변환을 저장함
	/// </summary>
	/// <param name="lv"></param>
	/// <returns></returns>
	private static string NumberToTextTable(int lv)
	{
		//startIdx = 65 ('A') 부터
		if (lv > 25)
			lv = 25;

		int lvStep = BuildingLvStep;
		// Integer division picks the suffix. Level 4 gives 0 and an empty suffix; level 12 gives 2
		// and "_C"; level 30 is capped to 25, which gives 5 and "_F". Negative levels also give an
		// empty suffix.
		int idx = lv / lvStep;
		string lvCharStr = idx == 0 ? string.Empty : string.Format("_{0}", (char)('A' + idx));

		return lvCharStr;
	}

	/// <summary>
	/// Preloads every table entry's prefab as VOLITILE, then instantiates the placed buildings from
	/// the friend or own data. Each one is placed on the grid and registered, and finally the
	/// camera drag bounds are fitted around the town.
	/// </summary>
	public IEnumerator LoadBuildings()
	{
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadGlobalResource("Models/HolyTown/HTObj_GroundMesh", "prf"));

		//Building prefab load
		Dictionary<int, TGHolytownbuildingsTable.HolyTownBuilding>.ValueCollection.Enumerator enumeratorTable = TGHolytownbuildingsTable.Instance.HolyTownBuildings.Values.GetEnumerator();

		while (enumeratorTable.MoveNext())
		{
			// The town hall needs all six level variants, because NumberToTextTable can select any
			// of them from the building's level.
			if(enumeratorTable.Current.Index == TGHolytownconstTable.Instance.MainConsts.TownHallIndex)
			{
				yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Models/HolyTown/" + enumeratorTable.Current.Prefab, "prf", TGLoader.AssetType.VOLITILE, OnLoadBuildingCallback));
				yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Models/HolyTown/" + enumeratorTable.Current.Prefab + "_B", "prf", TGLoader.AssetType.VOLITILE, OnLoadBuildingCallback));
				yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Models/HolyTown/" + enumeratorTable.Current.Prefab + "_C", "prf", TGLoader.AssetType.VOLITILE, OnLoadBuildingCallback));
				yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Models/HolyTown/" + enumeratorTable.Current.Prefab + "_D", "prf", TGLoader.AssetType.VOLITILE, OnLoadBuildingCallback));
				yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Models/HolyTown/" + enumeratorTable.Current.Prefab + "_E", "prf", TGLoader.AssetType.VOLITILE, OnLoadBuildingCallback));
				yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Models/HolyTown/" + enumeratorTable.Current.Prefab + "_F", "prf", TGLoader.AssetType.VOLITILE, OnLoadBuildingCallback));
			}
			else
			{
				yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("Models/HolyTown/" + enumeratorTable.Current.Prefab, "prf", TGLoader.AssetType.VOLITILE, OnLoadBuildingCallback));
			}
			LoadedBuildingCount++;
		}

		//건물 생성
		Dictionary<long, TGHolyTownManager.HolyTownBuildingData>.Enumerator enumeratorbd = new Dictionary<long, TGHolyTownManager.HolyTownBuildingData>.Enumerator ();

		// Visiting a friend's town shows that town's buildings. Otherwise the player's own
		// buildings are shown.
		if(TGHolyTownManager.Instance.IsFriendTown())
		{
			enumeratorbd = TGHolyTownManager.Instance.FriendBuildingDatas.GetEnumerator();
		}
		else
		{
			enumeratorbd = TGHolyTownManager.Instance.BuildingDatas.GetEnumerator();
		}

		while (enumeratorbd.MoveNext())
		{
			TGHolytownbuildingsTable.HolyTownBuilding HTBuildingInfo = TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(enumeratorbd.Current.Value.Index);
			GameObject BuildingObject = null;
			if(HTBuildingInfo.Index == TGHolytownconstTable.Instance.MainConsts.TownHallIndex)
			{
				//Lv 에 따라서 텍스쳐,메쉬가 바껴야함
				BuildingObject = Instantiate(TGLoader.Load("Models/HolyTown/" + HTBuildingInfo.Prefab + NumberToTextTable(enumeratorbd.Current.Value.Level), "prf")) as GameObject;
			}
			else
			{
				BuildingObject = Instantiate(TGLoader.Load("Models/HolyTown/" + HTBuildingInfo.Prefab, "prf")) as GameObject;
			}
			// XPos and YPos are 1-based cell indices, and GetBuildingPos subtracts one from each.
			BuildingObject.transform.position = GetBuildingPos(enumeratorbd.Current.Value.XPos, enumeratorbd.Current.Value.YPos, HTBuildingInfo, enumeratorbd.Current.Value.Rotation);
			// Rotation counts quarter turns, so a value of 3 becomes a yaw of 270 degrees.
			BuildingObject.transform.localRotation = Quaternion.Euler(0, enumeratorbd.Current.Value.Rotation * 90, 0);

			AddBuilding(enumeratorbd.Current.Value, BuildingObject);
		}

		// The drag bounds come from every collider under 3DRoot, so the camera is kept over the
		// loaded town.
		Collider[] colliders = TGUtil.GetChild(transform, "3DRoot").GetComponentsInChildren<Collider>();
		TGDraggableCamera.Instance.SetBounds(TGDraggableCamera.CalcBoundsAndSetDragObject(colliders));
	}

	/// <summary>
	/// Single place where the placement mode changes. It stores the mode, index, table row and
	/// object, tells the UI, and shows the open-area overlay in Construct and Move modes.
	/// </summary>
	public void SetCurBuildInfo(ConstructMODE InIsConstructMode, int InNowConstructingSelectedIndex, GameObject InCurrentBuildingObject)
	{
		IsConstructMode = InIsConstructMode;
		NowConstructingSelectedIndex = InNowConstructingSelectedIndex;
		CurBuildingInfo = TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(InNowConstructingSelectedIndex);
		CurrentBuildingObject = InCurrentBuildingObject;

		TGHolyTownUI.Instance.OnConsModeChanged();

		DrawOpenArea(IsConstructMode != ConstructMODE.Normal);

		// The world node mask is re-enabled only when returning to Normal. OnConstruction and
		// MoveConstruction switch it off while a building follows the cursor.
		if(IsConstructMode == ConstructMODE.Normal)
			UICamera.ToggleReceiveMask(true, TGGlobal.WorldNodeColliderLayerMask);
	}

	public void SetCurCharacterInfo()
	{
		TGHolyTownUI.Instance.OnConsModeChanged();
	}

	/// <summary>
	/// Returns null when the building id is not registered in BuildingDatas.
	/// </summary>
	public GameObject GetBuildingObject(long InBuildingID)
	{
		GameObject BuildingObject = null;
		if (BuildingDatas.TryGetValue(InBuildingID, out BuildingObject))
		{
			return BuildingObject;
		}

		return null;
	}

	/// <summary>
	/// Cancels any earlier placement, then instantiates the chosen prefab, gives it the red grid
	/// overlay and the constructing shader, and snaps it to the ground at the screen centre.
	/// </summary>
	public void OnConstruction(int InBuildingIndex, bool InUseStone)
	{
		CancelConstruction();

		UseStone = InUseStone;

		TGHolytownbuildingsTable.HolyTownBuilding HTBuildingInfo = TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(InBuildingIndex);
		
		SetCurBuildInfo(ConstructMODE.Construct, InBuildingIndex, Instantiate(TGLoader.Load("Models/HolyTown/" + HTBuildingInfo.Prefab, "prf")) as GameObject);
		
		GenGridMesh();
		SelectObjectRender(CurrentBuildingObject, TGGlobal.BattleGeometryHQConstructingShader);

		// The building is parked high above the town. It stays there if the camera ray below hits
		// no ground.
		CurrentBuildingObject.transform.position = Vector3.up * 100;
		CurrentBuildingObject.AddComponent<TGHolyTownBuilding>();

		Collider[] colliders = CurrentBuildingObject.GetComponentsInChildren<Collider>();
		// The building uses the selection collider layer while it is being placed.
		// OnConstructingBuilding moves it to the world node layer once the server confirms.
		TGUtil.SetLayerRecursively(CurrentBuildingObject, TGGlobal.HolyTownSelectColliderLayer);
		
		// Each collider without a TGDragCameraObject receives one. Colliders that already have one
		// are left as they are.
		for (int j = 0; j < colliders.Length; ++j)
		{
			if(!colliders[j].GetComponent<TGDragCameraObject>())
			{
				colliders[j].gameObject.AddComponent<TGDragCameraObject>();
			}
		}

		UICamera.ToggleReceiveMask(false, TGGlobal.WorldNodeColliderLayerMask);

		// Casts a ray from the camera along its view direction, up to 200 units, to find the
		// ground point at the screen centre.
		if(Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out TGGlobal.HitInfo, 200.0f, TGGlobal.GeometryColliderLayerMask))
		{
			AdjustPos(TGGlobal.HitInfo.point, Mathf.RoundToInt((CurrentBuildingObject.transform.localEulerAngles.y / 90.0f)));
		}
	}
	
	/// <summary>
	/// Lifts an existing building so it can be placed again. The original transform is stored for
	/// CancelConstruction, and the building's own cells are freed so its current footprint does not
	/// block placement.
	/// </summary>
	public void MoveConstruction(TGHolyTownBuilding InBuilding)
	{
		CancelConstruction();

		SetCurBuildInfo(ConstructMODE.Move, InBuilding.HolyTownBuildingData.Index, InBuilding.gameObject);

		MoveBuildOriPos = CurrentBuildingObject.transform.position;
		MoveBuildOriRot = CurrentBuildingObject.transform.localEulerAngles;

		GenGridMesh();
		SelectObjectRender(CurrentBuildingObject, TGGlobal.BattleGeometryHQConstructingShader);
		
		// An odd rotation swaps the footprint's width and height. For example, a 2x3 building at
		// cell (5,7) with rotation 1 clears a 3x2 block starting at 0-based cell (4,6).
		if(InBuilding.HolyTownBuildingData.Rotation % 2 == 1)
			TGHolyTownManager.Instance.FillGridData(InBuilding.HolyTownBuildingData.XPos - 1, InBuilding.HolyTownBuildingData.YPos - 1, InBuilding.HolyTownBuildingData.Table.BuildInfo.BuildScaleY, InBuilding.HolyTownBuildingData.Table.BuildInfo.BuildScaleX, false);
		else
			TGHolyTownManager.Instance.FillGridData(InBuilding.HolyTownBuildingData.XPos - 1, InBuilding.HolyTownBuildingData.YPos - 1, InBuilding.HolyTownBuildingData.Table.BuildInfo.BuildScaleX, InBuilding.HolyTownBuildingData.Table.BuildInfo.BuildScaleY, false);
		
		TGUtil.SetLayerRecursively(CurrentBuildingObject, TGGlobal.HolyTownSelectColliderLayer);
		UICamera.ToggleReceiveMask(false, TGGlobal.WorldNodeColliderLayerMask);
		if(Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out TGGlobal.HitInfo, 200.0f, TGGlobal.GeometryColliderLayerMask))
		{
			int rotate = Mathf.RoundToInt(((InBuilding.transform.localRotation.eulerAngles.y / 90)));
			// Re-snaps from the building's current position rather than the hit point, so the
			// building stays where it is when lifted.
			AdjustPos(CurrentBuildingObject.transform.position, rotate);
		}
	}

	/// <summary>
	/// Sets ChangeShader on materials that use one of the three geometry shaders, and grows
	/// RelBound from every mesh renderer. It then writes _BoundArea as the object position x and y
	/// plus the inverted bound sizes.
	/// </summary>
	public void SelectObjectRender(GameObject SelObj, string ChangeShader)
	{
		// Renderer.materials returns per-renderer material instances, so these shader changes
		// affect only this building.
		RelRenderers = SelObj.GetComponentsInChildren<MeshRenderer>();
		RelBound = new Bounds();
		for(int i = 0; i < RelRenderers.Length; i++)
		{
			for(int j = 0; j < RelRenderers[i].materials.Length; j++)
			{
				if(RelRenderers[i].materials[j].shader.name.Equals(TGGlobal.BattleGeometryHQConstructingShader) || RelRenderers[i].materials[j].shader.name.Equals(TGGlobal.FieldGeometryShader) || RelRenderers[i].materials[j].shader.name.Equals(TGGlobal.TownGeometryShader))
				{
					RelRenderers[i].materials[j].shader = TGLoader.FindShader(ChangeShader);
				}
			}
			RelBound.Encapsulate(RelRenderers[i].bounds);
		}

		for(int i = 0; i < RelRenderers.Length; i++)
		{
			for(int j = 0; j < RelRenderers[i].materials.Length; j++)
			{
				RelRenderers[i].materials[j].SetVector("_BoundArea", new Vector4(SelObj.transform.position.x, SelObj.transform.position.y, 1.0f / RelBound.size.x, 1.0f / RelBound.size.y));
			}
		}
	}

	/// <summary>
	/// A null building is ignored. Otherwise the upgrade window opens and the current selection is
	/// cleared.
	/// </summary>
	public void BuildUpgrade(TGHolyTownBuilding InBuilding)
	{
		if(InBuilding == null)
		{
			return;
		}

		TGWndOpenHelper.Instance.ShowHTBuildingUpgrade(InBuilding.HolyTownBuildingData.BuildingID);
	
		EmptyClick();
	}

	public void BuildSelectCancel()
	{
	}

	public void BuildRotate()
	{
		// Adds a quarter turn and wraps the result, so a yaw of 270 becomes 0.
		CurrentBuildingObject.transform.localEulerAngles = new Vector3(0, (CurrentBuildingObject.transform.eulerAngles.y + 90) % 360, 0);

		int rotate = Mathf.RoundToInt(CurrentBuildingObject.transform.localRotation.eulerAngles.y / 90);
		// Snaps again because an odd rotation swaps the footprint axes and can move the clamped
		// position.
		AdjustPos(CurrentBuildingObject.transform.position, rotate);
	}

	/// <summary>
	/// Clears the selection in either case. IsRemoved destroys and unregisters the object;
	/// otherwise the object is kept and its state is reset.
	/// </summary>
	public void RemoveBuilding(long InBuildingID, bool IsRemoved)
	{
		GameObject BuildingObject = null;
		if (BuildingDatas.TryGetValue(InBuildingID, out BuildingObject))
		{
			TGHolyTownUI.Instance.TempCurrentBuildingObject = null;
			SetCurBuildInfo(ConstructMODE.Normal, -1, null);

			if(IsRemoved)
			{
				Destroy(BuildingObject);
				BuildingDatas.Remove(InBuildingID);
				// Destroy takes effect at the end of the frame, so the shadow redraw waits one
				// tick for the removed building to be gone.
				TGUtil.CallFunctionAfterOneTick(RenderShadowMap);
			}
			else
			{
				// 캐릭터들이 걸어다닐수있도록 collider정보 setting.
				BuildingObject.GetComponent<TGHolyTownBuilding>().ResetState();
				BuildingObject.GetComponent<TGHolyTownBuilding>().ResetActionState();
			}
		}
	}

	public void BuildOK(TGHolyTownBuilding InBuilding)
	{
	}

	/// <summary>
	/// Turns the camera's parent a quarter turn while keeping its 30-degree pitch. Hero sprites are
	/// refreshed for the new view, and a building being placed is snapped again.
	/// </summary>
	public void RotateLeft()
	{
		Camera.main.transform.parent.localRotation = Quaternion.Euler(30, Camera.main.transform.parent.localRotation.eulerAngles.y - 90, 0);

		GetComponent<TGHTCharacterMGR>().HeroesUpdateSprite();

		if(CurrentBuildingObject)
		{
			int rotate = Mathf.RoundToInt(CurrentBuildingObject.transform.localRotation.eulerAngles.y / 90);
			AdjustPos(CurrentBuildingObject.transform.position, rotate);
		}
	}

	/// <summary>
	/// Mirrors RotateLeft in the other direction.
	/// </summary>
	public void RotateRight()
	{
		Camera.main.transform.parent.localRotation = Quaternion.Euler(30, Camera.main.transform.parent.localRotation.eulerAngles.y + 90, 0);

		GetComponent<TGHTCharacterMGR>().HeroesUpdateSprite();

		if(CurrentBuildingObject)
		{
			int rotate = Mathf.RoundToInt(CurrentBuildingObject.transform.localRotation.eulerAngles.y / 90);
			AdjustPos(CurrentBuildingObject.transform.position, rotate);
		}
	}

	/// <summary>
	/// The first call builds a quad one cell wide, with its own copy of the material, drawn one
	/// queue after geometry. Later calls only reparent it and rescale it to the new footprint.
	/// </summary>
	void GenGridMesh()
	{
		if (CurrentBuildingObject == null) return;

		if(GridMesh)
		{
			GridMesh.transform.parent = CurrentBuildingObject.transform;
			GridMesh.transform.localPosition = Vector3.up * 0.2f;
			GridMesh.transform.localRotation = Quaternion.identity;
			// The scale is set in the building's local space, so rotating the building also
			// rotates the overlay with its footprint.
			GridMesh.transform.localScale = new Vector3(CurBuildingInfo.BuildInfo.BuildScaleX, 1, CurBuildingInfo.BuildInfo.BuildScaleY);
		}
		else
		{
			UnityEngine.Object plane = TGLoader.Load("Models/HolyTown/HTObj_GroundMesh", "prf");
			GridMesh = Instantiate(plane) as GameObject;
			GridMesh.transform.parent = CurrentBuildingObject.transform;
			GridMesh.transform.localPosition = Vector3.up * 0.2f;
			GridMesh.transform.localRotation = Quaternion.identity;
			GridMesh.transform.localScale = new Vector3(CurBuildingInfo.BuildInfo.BuildScaleX, 1, CurBuildingInfo.BuildInfo.BuildScaleY);
			Mesh m = new Mesh();
		
			m.name = "GridMesh";

			m.vertices = new Vector3[] { new Vector3(-TGGlobal.TownGridSize * 0.5f, 0.01f, -TGGlobal.TownGridSize * 0.5f), 
										 new Vector3(TGGlobal.TownGridSize * 0.5f, 0.01f, -TGGlobal.TownGridSize * 0.5f), 
										 new Vector3(TGGlobal.TownGridSize * 0.5f, 0.01f, TGGlobal.TownGridSize * 0.5f), 
										 new Vector3(-TGGlobal.TownGridSize * 0.5f, 0.01f, TGGlobal.TownGridSize * 0.5f)
									   };
		
			m.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
			m.triangles = new int[] { 0, 2, 1, 0, 3, 2 };
			GridMesh.GetComponent<MeshFilter>().mesh = m;
			GridMesh.GetComponent<MeshRenderer>().material = new Material(GridMesh.GetComponent<MeshRenderer>().sharedMaterial);
			GridMesh.GetComponent<MeshRenderer>().material.renderQueue = TGGlobal.GeometryRenderQueue + 1;
		}
	}

	/// <summary>
	/// In Construct mode it destroys the unsaved building. In Move mode it restores the stored
	/// transform, shader and layer, and fills the cells again from the building's unchanged data.
	/// Either way it ends in Normal mode.
	/// </summary>
	public void CancelConstruction()
	{
		if (CurrentBuildingObject)
		{
			if(GridMesh)
			{
				if(GridMesh.GetComponent<MeshFilter>().mesh)
				{
					// The grid quad was built with new Mesh, so it is destroyed at once rather
					// than left for unloading.
					DestroyImmediate(GridMesh.GetComponent<MeshFilter>().mesh);
					GridMesh.GetComponent<MeshFilter>().mesh = null;
				}
				Destroy(GridMesh);
				GridMesh = null;
			}

			if(IsConstructMode == ConstructMODE.Construct)
			{
				Destroy(CurrentBuildingObject);
				CurrentBuildingObject = null;
			}
			else if(IsConstructMode == ConstructMODE.Move)
			{
				// TempCurrentBuildingObject is the building that was selected for the move. Its
				// data still holds the cells it had before the move.
				TGHolyTownManager.HolyTownBuildingData buildingData = TGHolyTownUI.Instance.TempCurrentBuildingObject.HolyTownBuildingData;
				
				CurrentBuildingObject.transform.position = MoveBuildOriPos;
				CurrentBuildingObject.transform.eulerAngles = MoveBuildOriRot;
				SelectObjectRender(CurrentBuildingObject, TGGlobal.TownGeometryShader);

				TGUtil.SetLayerRecursively(CurrentBuildingObject, TGGlobal.WorldNodeColliderLayer);

				if(buildingData.Rotation % 2 == 1)
					TGHolyTownManager.Instance.FillGridData(buildingData.XPos - 1, buildingData.YPos - 1, buildingData.Table.BuildInfo.BuildScaleY, buildingData.Table.BuildInfo.BuildScaleX, true);
				else
					TGHolyTownManager.Instance.FillGridData(buildingData.XPos - 1, buildingData.YPos - 1, buildingData.Table.BuildInfo.BuildScaleX, buildingData.Table.BuildInfo.BuildScaleY, true);
			}

			if(gameObject != null)
			{
				// The redraw waits one tick so that objects passed to Destroy above are gone
				// first.
				TGUtil.CallFunctionAfterOneTick(RenderShadowMap);
			}

			RelRenderers = null;
		}

		SetCurBuildInfo(ConstructMODE.Normal, -1, null);
	}

	/// <summary>
	/// Attaches or reuses the TGHolyTownBuilding component, binds the data to it, and registers the
	/// object by building id. Dictionary.Add throws on a duplicate id, so callers must remove any
	/// old entry first.
	/// </summary>
	void AddBuilding(TGHolyTownManager.HolyTownBuildingData data, GameObject BuildingObject)
	{
		if(BuildingObject.GetComponent<TGHolyTownBuilding>() == null)
		{
			BuildingObject.AddComponent<TGHolyTownBuilding>();
		}
		TGHolyTownBuilding building = BuildingObject.GetComponent<TGHolyTownBuilding>();

		building.HolyTownBuildingData = data;
		BuildingDatas.Add(data.BuildingID, BuildingObject);

		//캐릭터 충돌을 위해..
		building.ResetState();
		building.ResetActionState();
	}

	/// <summary>
	/// GetBuildingGridPos returns 0-based cells, and adding 1 converts them to the 1-based cells
	/// the manager expects. Rotation is sent as quarter turns, and the result arrives in
	/// OnConstructingBuilding.
	/// </summary>
	public void ReqConstructingBuilding()
	{
		TGHolytownbuildingsTable.HolyTownBuilding HTBuildingInfo = TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(NowConstructingSelectedIndex);
		
		int [] Pos = GetBuildingGridPos(CurrentBuildingObject.transform.position, HTBuildingInfo, Mathf.RoundToInt(CurrentBuildingObject.transform.localEulerAngles.y / 90.0f));
		
		TGHolyTownManager.Instance.ReqConstructingBuilding(NowConstructingSelectedIndex, Pos[0] + 1, Pos[1] + 1, Mathf.RoundToInt(CurrentBuildingObject.transform.localEulerAngles.y / 90.0f), UseStone, OnConstructingBuilding);
	}

	/// <summary>
	/// Same conversion as construction, but keyed by the building id. The result arrives in
	/// OnMoveBuilding.
	/// </summary>
	public void ReqMoveBuilding()
	{
		TGHolytownbuildingsTable.HolyTownBuilding HTBuildingInfo = TGHolytownbuildingsTable.Instance.GetHolyTownBuilding(NowConstructingSelectedIndex);
		int [] Pos = GetBuildingGridPos(CurrentBuildingObject.transform.position, HTBuildingInfo, Mathf.RoundToInt(CurrentBuildingObject.transform.localEulerAngles.y / 90.0f ));
		
		TGHolyTownManager.Instance.ReqTGPacketMoveBuilding(CurrentBuildingObject.GetComponent<TGHolyTownBuilding>().HolyTownBuildingData.BuildingID, Pos[0] + 1, Pos[1] + 1, Mathf.RoundToInt(CurrentBuildingObject.transform.localEulerAngles.y / 90.0f), OnMoveBuilding);
	}

	//================= Event ==============
	public void Drag(Vector2 mergedDeltas)
	{
		// In Construct or Move mode, the building follows UICamera's last world hit position while
		// dragging.
		if (IsConstructMode != ConstructMODE.Normal)
		{
			int rotate = Mathf.RoundToInt((CurrentBuildingObject.transform.eulerAngles.y / 90.0f));

			AdjustPos(UICamera.lastWorldPosition, rotate);
		}
	}

	public void Press(bool isPressed)
	{
	}

	/// <summary>
	/// Computes the snapped position for the current rotation without moving the building.
	/// </summary>
	public void Scroll()
	{
		if (IsConstructMode != ConstructMODE.Normal)
		{
			int rotate = Mathf.RoundToInt((CurrentBuildingObject.transform.eulerAngles.y / 90.0f));

			GetAdjustPos(UICamera.lastWorldPosition, CurBuildingInfo, rotate);
		}
	}

	public void OnZoom()
	{
		if (IsConstructMode != ConstructMODE.Normal)
		{
			int rotate = Mathf.RoundToInt((CurrentBuildingObject.transform.eulerAngles.y / 90.0f));

			// Casts from 10 units behind the building along the view direction to find the ground
			// under it after a zoom. If nothing is hit, it re-snaps in place.
			if(Physics.Raycast(CurrentBuildingObject.transform.position - Camera.main.transform.forward * 10, Camera.main.transform.forward, out TGGlobal.HitInfo, 100.0f, TGGlobal.GeometryColliderLayerMask))
			{
				AdjustPos(TGGlobal.HitInfo.point, rotate);
			}
			else
			{
				AdjustPos(CurrentBuildingObject.transform.position, rotate);
			}
		}
	}

	/// <summary>
	/// Restores the normal shader on the selected building and removes the character highlight
	/// before clearing those references. The order matters because the references are needed to
	/// undo the visuals.
	/// </summary>
	public void EmptyClick()
	{
		if(TGHolyTownUI.Instance.TempCurrentBuildingObject != null)
		{
			Instance.SelectObjectRender(TGHolyTownUI.Instance.TempCurrentBuildingObject.gameObject, TGGlobal.TownGeometryShader);
		}

		if(TGHolyTownUI.Instance.TempCurrentCharactergObject != null)
		{
			TGOverlayEffectManager.Instance.RemoveOverlayEffect(TGHolyTownUI.Instance.TempCurrentCharactergObject.gameObject);
		}

		if(TGHolyTownUI.Instance.TempCurrentBuildingObject != null)
		{
			TGHolyTownUI.Instance.TempCurrentBuildingObject = null;
			SetCurBuildInfo(ConstructMODE.Normal, -1, null);
		}

		if(TGHolyTownUI.Instance.TempCurrentCharactergObject != null)
		{
			TGHolyTownUI.Instance.TempCurrentCharactergObject = null;

			SetCurCharacterInfo();
		}
	}
	//============ Place ===========
	public void AdjustPos(Vector3 curWorldPos, int rotate)
	{
		
		// Snaps the position to the grid and then applies it, which also updates the overlay, the
		// UI and the shadow.
		SetCurBuildingPos(GetAdjustPos(curWorldPos, CurBuildingInfo, rotate), rotate);
	}
	/// <summary>
	/// Moves from the footprint centre to its corner, rounds to a cell, clamps so the footprint
	/// stays inside the grid, and returns the centre again. With a cell size of 2 and an unrotated
	/// 3x2 building, input x 10.4 becomes 7.4, then cell 4, then 8, then x 11.
	/// </summary>
	private Vector3 GetAdjustPos(Vector3 curWorldPos, TGHolytownbuildingsTable.HolyTownBuilding HTBuildingInfo, int rotate)
	{
		Vector3 LUOffset = Vector3.zero;

		if(rotate % 2 == 1)
			LUOffset = new Vector3(HTBuildingInfo.BuildInfo.BuildScaleY * 0.5f * TGGlobal.TownGridSize, 0, HTBuildingInfo.BuildInfo.BuildScaleX * 0.5f * TGGlobal.TownGridSize);
		else
			LUOffset = new Vector3(HTBuildingInfo.BuildInfo.BuildScaleX * 0.5f * TGGlobal.TownGridSize, 0, HTBuildingInfo.BuildInfo.BuildScaleY * 0.5f * TGGlobal.TownGridSize);
		
		curWorldPos -= LUOffset;
		
		int [] TempArray = new int [2] { Mathf.RoundToInt(curWorldPos.x / TGGlobal.TownGridSize), 
			 Mathf.RoundToInt(curWorldPos.z / TGGlobal.TownGridSize) };
		
		int ArrayX = rotate % 2 != 1 ? HTBuildingInfo.BuildInfo.BuildScaleX : HTBuildingInfo.BuildInfo.BuildScaleY;
		int ArrayY = rotate % 2 != 1 ? HTBuildingInfo.BuildInfo.BuildScaleY : HTBuildingInfo.BuildInfo.BuildScaleX;

		// The lowest allowed cell is -N/2 and the highest is N/2 minus the footprint width, so the
		// far edge never passes the grid.
		TempArray[0] = Mathf.Max(-TGHolyTownManager.HolyTownGridSize / 2, Mathf.Min(TempArray[0], TGHolyTownManager.HolyTownGridSize / 2 - ArrayX));
		TempArray[1] = Mathf.Max(-TGHolyTownManager.HolyTownGridSize / 2, Mathf.Min(TempArray[1], TGHolyTownManager.HolyTownGridSize / 2 - ArrayY));
		
		curWorldPos = new Vector3(TempArray[0] * TGGlobal.TownGridSize, 0.1f, TempArray[1] * TGGlobal.TownGridSize);

		return curWorldPos + LUOffset;
	}

	/// <summary>
	/// Converts a 1-based cell to the world position of the footprint centre and drops it onto the
	/// ground by raycast. With cell size 2, a 40-cell grid, GridX 21 and width 3: (20 + 1.5) * 2 -
	/// 40 = 3.
	/// </summary>
	public Vector3 GetBuildingPos(int GridX, int GridY, TGHolytownbuildingsTable.HolyTownBuilding HTBuildingInfo, int rotate)
	{
		Vector3 LUOffset = Vector3.zero;

		if(rotate % 2 == 1)
			LUOffset = new Vector3((GridX - 1 + HTBuildingInfo.BuildInfo.BuildScaleY * 0.5f) * TGGlobal.TownGridSize - TGGlobal.TownGridSize * TGHolyTownManager.HolyTownGridSize * 0.5f, 0, (GridY - 1 + HTBuildingInfo.BuildInfo.BuildScaleX * 0.5f) * TGGlobal.TownGridSize - TGGlobal.TownGridSize * TGHolyTownManager.HolyTownGridSize * 0.5f);
		else
			LUOffset = new Vector3((GridX - 1 + HTBuildingInfo.BuildInfo.BuildScaleX * 0.5f) * TGGlobal.TownGridSize - TGGlobal.TownGridSize * TGHolyTownManager.HolyTownGridSize * 0.5f, 0, (GridY - 1 + HTBuildingInfo.BuildInfo.BuildScaleY * 0.5f) * TGGlobal.TownGridSize - TGGlobal.TownGridSize * TGHolyTownManager.HolyTownGridSize * 0.5f);
		
		if(Physics.Raycast(LUOffset + Vector3.up * 100, Vector3.down, out TGGlobal.HitInfo, 200.0f, TGGlobal.GeometryColliderLayerMask))
		{
			LUOffset = TGGlobal.HitInfo.point;
		}

		// Keeps the building at least 0.1 high, the same height GetAdjustPos uses.
		if(LUOffset.y < 0.1f) LUOffset = new Vector3(LUOffset.x,0.1f,LUOffset.z);

		return LUOffset;
	}

	public Vector3 GetTrainingNodePos(TGHolyTownBuilding trainingbd, int InNodeIndex)
	{
		return trainingbd.transform.GetChild(InNodeIndex).position;
	}

	public Vector3 GetTempleNodePos(TGHolyTownBuilding Inbd)
	{
		return Inbd.transform.FindChild("Temple_Node").position;
	}
	
	/// <summary>
	/// Inverse of GetBuildingPos, but it returns 0-based cells. Continuing the same example, x 3
	/// minus 3 plus 40 gives 40; dividing by 2 gives cell 20, which the callers send as 21.
	/// </summary>
	public int [] GetBuildingGridPos(Vector3 curWorldPos, TGHolytownbuildingsTable.HolyTownBuilding HTBuildingInfo, int Rotate)
	{
		if(Rotate % 2 == 1)
		{
			Vector3 LUOffset = new Vector3(HTBuildingInfo.BuildInfo.BuildScaleY * 0.5f * TGGlobal.TownGridSize, 0, HTBuildingInfo.BuildInfo.BuildScaleX * 0.5f * TGGlobal.TownGridSize);
			curWorldPos -= LUOffset;
		}
		else
		{
			Vector3 LUOffset = new Vector3(HTBuildingInfo.BuildInfo.BuildScaleX * 0.5f * TGGlobal.TownGridSize, 0, HTBuildingInfo.BuildInfo.BuildScaleY * 0.5f * TGGlobal.TownGridSize);
			curWorldPos -= LUOffset;
			
		}
		
		curWorldPos += new Vector3(TGGlobal.TownGridSize * TGHolyTownManager.HolyTownGridSize * 0.5f, 0, TGGlobal.TownGridSize * TGHolyTownManager.HolyTownGridSize * 0.5f);
		
		int[] returnInt = new int []{ Mathf.RoundToInt(curWorldPos.x / TGGlobal.TownGridSize), Mathf.RoundToInt(curWorldPos.z / TGGlobal.TownGridSize) };
		return returnInt;
	}

	/// <summary>
	/// Returns the ground point at the centre of a single 0-based cell. Unlike GetBuildingPos, it
	/// does not enforce a minimum height.
	/// </summary>
	public Vector3 GetHeroesPos(int GridX, int GridY)
	{
		Vector3 LUOffset = Vector3.zero;

		LUOffset = new Vector3((GridX - TGHolyTownManager.HolyTownGridSize * 0.5f ) * TGGlobal.TownGridSize + TGGlobal.TownGridSize * 0.5f, 0, (GridY - TGHolyTownManager.HolyTownGridSize * 0.5f) * TGGlobal.TownGridSize + TGGlobal.TownGridSize * 0.5f);
		
		if(Physics.Raycast(LUOffset + Vector3.up * 100, Vector3.down, out TGGlobal.HitInfo, 200.0f, TGGlobal.GeometryColliderLayerMask))
		{
			LUOffset = TGGlobal.HitInfo.point;
		}
		
		return LUOffset;
	}
	
	public int [] GetHeroesGridPos(Vector3 curWorldPos)
	{
			// Shifts by half the grid minus half a cell, so that cell centres round to whole
			// indices.
			curWorldPos += new Vector3(TGGlobal.TownGridSize * TGHolyTownManager.HolyTownGridSize * 0.5f - TGGlobal.TownGridSize * 0.5f, 0, TGGlobal.TownGridSize * TGHolyTownManager.HolyTownGridSize * 0.5f - TGGlobal.TownGridSize * 0.5f);

			// Both indices are clamped to 0..N-1, so positions off the grid map to edge cells.
			return new int [] { Mathf.Clamp(Mathf.RoundToInt( curWorldPos.x / TGGlobal.TownGridSize ),0,TGHolyTownManager.HolyTownGridSize-1), Mathf.Clamp(Mathf.RoundToInt(curWorldPos.z / TGGlobal.TownGridSize),0,TGHolyTownManager.HolyTownGridSize -1) };
	}
	
	/// <summary>
	/// Walks from the current cell in one random direction from Dirs until it has taken up to the
	/// random step limit, reaches the grid edge, or meets a blocked cell. Dirs must not be empty.
	/// The last free cell reached is returned.
	/// </summary>
	public int [] GetRandomDestPos(int curX, int curY, List<Vector2> Dirs)
	{
		// Random.Range with integers excludes the maximum, so the step limit is 0 to 11.
		int MaxCount = UnityEngine.Random.Range(0,12);
		Vector2 selectedDir = Dirs[UnityEngine.Random.Range(0, Dirs.Count)];
		int [] TempPos = new int [2] { curX, curY };
		int CurCount = 0;
		while(true)
		{
			// Direction components are truncated to int before being added.
			int [] LastSearchedPos = new int [2] { TempPos[0] + (int)selectedDir.x, TempPos[1] + (int)selectedDir.y };
			
			bool bCheck = false;
			if(LastSearchedPos[0] < 0)
				bCheck = true;
			if(LastSearchedPos[0] >= TGHolyTownManager.HolyTownGridSize)
				bCheck = true;
			if(LastSearchedPos[1] < 0)
				bCheck = true;
			if(LastSearchedPos[1] >= TGHolyTownManager.HolyTownGridSize)
				bCheck = true;
			
			//이동 영역(이동또는 건설중)을 체크
			if(bCheck)
				break;
			// In the friend or own grid, a true cell ends the walk.
			if(TGHolyTownManager.Instance.IsFriendTown())
			{
				if(TGHolyTownManager.Instance.FriendGrids[LastSearchedPos[0]][LastSearchedPos[1]])
					break;
			}
			else
			{
				if(TGHolyTownManager.Instance.CurGrids[LastSearchedPos[0]][LastSearchedPos[1]])
					break;
			}
			
			
			TempPos = LastSearchedPos;
			CurCount++;
			// The limit is checked only after a step, so a limit of 0 still moves one cell when
			// that cell is free.
			if(CurCount >= MaxCount)
			{
				break;
			}
			else
			{
				continue;
			}
		}
		return TempPos;
	}

	/// <summary>
	/// Moves the building and updates _BoundArea on the materials that have that property. It
	/// recomputes the current bounds to anchor the confirm UI above the roof, checks whether the
	/// cells are legal, tints the overlay red when they are not, and redraws the shadow.
	/// RelRenderers must already have been set by SelectObjectRender.
	/// </summary>
	void SetCurBuildingPos(Vector3 pos, int rotate)
	{
		if (CurrentBuildingObject)
		{
			CurrentBuildingObject.transform.position = pos;

			Bounds Bound = new Bounds(Vector3.zero, Vector3.zero);

			for(int i = 0; i < RelRenderers.Length; i++)
			{
				for(int j = 0; j < RelRenderers[i].materials.Length; j++)
				{
					if(RelRenderers[i].materials[j].HasProperty("_BoundArea"))
						RelRenderers[i].materials[j].SetVector("_BoundArea", new Vector4(pos.x, pos.y, 1.0f / RelBound.size.x, 1.0f / RelBound.size.y));
				}
				Bound.Encapsulate(RelRenderers[i].bounds);
			}
			
			TGHolyTownBuilding curBuilding = CurrentBuildingObject.GetComponent<TGHolyTownBuilding>();

			int[] TempPos = GetBuildingGridPos(pos, CurBuildingInfo, rotate);
			bool bConstruct = TGHolyTownManager.Instance.IsCanConstruct(TempPos[0], TempPos[1], CurBuildingInfo, rotate);

			TGHolyTownUI.Instance.UpdateConsConfirmUI(CurBuildingInfo, CurrentBuildingObject.transform.position + Vector3.up * Bound.size.y, CurrentBuildingObject, Bound, bConstruct);

			if(GridMesh)
			{
				if(bConstruct)
				{
					// The overlay is hidden when placement is valid and shown with the negative
					// tint when the cells are blocked.
					GridMesh.SetActive(false);
				}
				else
				{
					GridMesh.SetActive(true);
					GridMesh.GetComponent<MeshRenderer>().material.SetColor("_TintColor", TGColors.Instance.Negative);
				}
			}
			
			RenderShadowMap();
		}
	}

	/// <summary>
	/// On success, returns the new building to the world layer and the town shader, registers it
	/// with the server data, and releases the overlay. On failure, CancelConstruction destroys the
	/// unsaved building.
	/// </summary>
	void OnConstructingBuilding(bool success, TGHolyTownManager.HolyTownBuildingData buildingData)
	{
		if(success)
		{
			if(CurrentBuildingObject)
			{
				TGUtil.SetLayerRecursively(CurrentBuildingObject, TGGlobal.WorldNodeColliderLayer);
				
				for(int i = 0; i < RelRenderers.Length; i++)
				{
					for(int j = 0; j < RelRenderers[i].materials.Length; j++)
					{
						if(RelRenderers[i].materials[j].shader.name.Equals(TGGlobal.BattleGeometryHQConstructingShader))
						{
							RelRenderers[i].materials[j].shader = TGLoader.FindShader(TGGlobal.TownGeometryShader);
						}
					}
				}
				
				AddBuilding(buildingData, CurrentBuildingObject.gameObject);
				
				CurrentBuildingObject = null;

				if(GridMesh)
				{
					GridMesh.GetComponent<MeshFilter>().mesh = null;
					Destroy(GridMesh);
					GridMesh = null;
				}
				RelRenderers = null;
			}

			SetCurBuildInfo(ConstructMODE.Normal, -1, null);

			RenderShadowMap();
		}
		else
		{
			CancelConstruction();
		}
	}

	/// <summary>
	/// On success, the selected building's data supplies the cells that are marked occupied, and
	/// the placement state is released. A failure is not handled here.
	/// </summary>
	void OnMoveBuilding(bool indSuccess, TGHolyTownManager.HolyTownBuildingData inOutBuildingData)
	{
		if(indSuccess)
		{
			TGUtil.SetLayerRecursively(CurrentBuildingObject, TGGlobal.WorldNodeColliderLayer);
			
			TGHolyTownBuilding holytownBuilding = TGHolyTownUI.Instance.TempCurrentBuildingObject.GetComponent<TGHolyTownBuilding>();
			
			// The parameter is overwritten with the building object's own data, so the occupied
			// cells come from that object's XPos, YPos and Rotation.
			inOutBuildingData =  holytownBuilding.HolyTownBuildingData;
			TGHolyTownUI.Instance.TempCurrentBuildingObject = null;
			
			SetCurBuildInfo(ConstructMODE.Normal, -1, null);
			
			for(int i = 0; i < RelRenderers.Length; i++)
			{
				for(int j = 0; j < RelRenderers[i].materials.Length; j++)
				{
					if(RelRenderers[i].materials[j].shader.name.Equals(TGGlobal.BattleGeometryHQConstructingShader))
					{
						RelRenderers[i].materials[j].shader = TGLoader.FindShader(TGGlobal.TownGeometryShader);
					}
				}
			}			
			
			if(inOutBuildingData.Rotation % 2 == 1)
				TGHolyTownManager.Instance.FillGridData(inOutBuildingData.XPos - 1, inOutBuildingData.YPos - 1, inOutBuildingData.Table.BuildInfo.BuildScaleY, inOutBuildingData.Table.BuildInfo.BuildScaleX, true);
			else
				TGHolyTownManager.Instance.FillGridData(inOutBuildingData.XPos - 1, inOutBuildingData.YPos - 1, inOutBuildingData.Table.BuildInfo.BuildScaleX, inOutBuildingData.Table.BuildInfo.BuildScaleY, true);
			
			CurrentBuildingObject = null;
			
			if(GridMesh)
			{
				GridMesh.GetComponent<MeshFilter>().mesh = null;
				Destroy(GridMesh);
				GridMesh = null;
			}
			
			RelRenderers = null;

			RenderShadowMap();
		}
	}

	/// <summary>
	/// Unknown building ids are ignored.
	/// </summary>
	public void OnStartUpgrade(long BuildingID)
	{
		GameObject BuildingObject = null;
		if (BuildingDatas.TryGetValue(BuildingID, out BuildingObject))
		{
			TGHolyTownBuilding curBuilding = BuildingObject.GetComponent<TGHolyTownBuilding>();
			curBuilding.ResetState();
		}
	}

	/// <summary>
	/// A town hall upgrade swaps in the prefab for its new level at the same transform, and moves
	/// the UI selection to the new object. If the new level opens an area, the completion window
	/// waits for AreaOpenRoutine. Otherwise, and for every other building, the window is shown at
	/// once.
	/// </summary>
	public void BuildingUpgraded(TGHolyTownManager.HolyTownBuildingData data)
	{
		if(data != null && data.Index == TGHolytownconstTable.Instance.MainConsts.TownHallIndex)
		{
			if(BuildingDatas.ContainsKey(data.BuildingID))
			{
				//Lv 에 따라서 텍스쳐,메쉬가 바껴야함
				GameObject BuildingObject = Instantiate(TGLoader.Load("Models/HolyTown/" + data.Table.Prefab + NumberToTextTable(data.Level), "prf")) as GameObject;
				BuildingObject.transform.position = BuildingDatas[data.BuildingID].transform.position;
				BuildingObject.transform.localRotation = BuildingDatas[data.BuildingID].transform.localRotation;
				// 기존 건물에 달려있던 ui의 참조를 새로운 건물에 연결해준다.
				GameObject oldBuildingObject = BuildingDatas[data.BuildingID];
				// The old entry is removed first because AddBuilding uses Dictionary.Add, which
				// rejects a duplicate id.
				BuildingDatas.Remove(data.BuildingID);
				
				AddBuilding(data, BuildingObject);
				// 현재 선택한 건물일 경우(정확히 Panel인 경우 == MainHUD가 아님)
				if( TGHolyTownUI.Instance.TempCurrentBuildingObject != null && 
					TGHolyTownUI.Instance.TempCurrentBuildingObject.gameObject == oldBuildingObject)
				{
					// 새로운 건물에 연결시켜준다.
					TGHolyTownUI.Instance.TempCurrentBuildingObject = BuildingObject.GetComponent<TGHolyTownBuilding>();
				}
				
				// The old object is destroyed only after the selection check, which compares
				// against it.
				Destroy(oldBuildingObject);
			}

			for(int Idx = 0; Idx < TGHolytownconstTable.Instance.MainConsts.AreaInfos.AreaInfos.Count; Idx++)
			{
				if(data.Level == TGHolytownconstTable.Instance.MainConsts.AreaInfos.AreaInfos[Idx].Level)
				{
					StartCoroutine(AreaOpenRoutine(data, TGHolytownconstTable.Instance.MainConsts.AreaInfos.AreaInfos[Idx]));
					// Returning here leaves the completion window to AreaOpenRoutine.
					return;
				}
			}
		}
		TGHolyTownUI.Instance.WndBuildComplete.ShowWnd(data);
	}

	//============ Area ============
	void CreateAreaGrid()
	{
		DrawOpenAreaObjRoot = new GameObject();
		DrawOpenAreaObjRoot.name = "DrawOpenAreaObjRoot";
		DrawOpenAreaObj = new GameObject[TGHolytownconstTable.Instance.MainConsts.AreaInfos.AreaInfos.Count];
		for(int Idx = 0; Idx < TGHolytownconstTable.Instance.MainConsts.AreaInfos.AreaInfos.Count; Idx++)
		{
			TGHolytownconstTable.Consts.sAreaInfos.sAreaInfo AreaInfo = TGHolytownconstTable.Instance.MainConsts.AreaInfos.AreaInfos[Idx];
			GameObject DrawOpenArea = GetHTObjGroundMesh(AreaInfo.Size);
			float xOffset = 0.0f;
			float yOffset = 0.0f;
				
			xOffset = 0.03f;
			yOffset = 0.03f;
			
			Vector3 pos = new Vector3((AreaInfo.StartPoint.x - 1 + AreaInfo.Size.x * 0.5f) * TGGlobal.TownGridSize - TGGlobal.TownGridSize * TGHolyTownManager.HolyTownGridSize * 0.5f, 0, (AreaInfo.StartPoint.y - 1 + AreaInfo.Size.y * 0.5f) * TGGlobal.TownGridSize - TGGlobal.TownGridSize * TGHolyTownManager.HolyTownGridSize * 0.5f);
			if(Physics.Raycast(pos + Vector3.up * 100, Vector3.down, out TGGlobal.HitInfo, 200.0f, TGGlobal.GeometryColliderLayerMask))
			{
				pos = TGGlobal.HitInfo.point;
			}
						
			DrawOpenArea.transform.localPosition = pos;
			DrawOpenArea.transform.localRotation = Quaternion.identity;
			DrawOpenArea.transform.localScale = new Vector3(AreaInfo.Size.x + xOffset, 0.2f, AreaInfo.Size.y + yOffset);
			// The texture tiling equals the scale, so the grid texture repeats once per cell.
			DrawOpenArea.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(DrawOpenArea.transform.localScale.x, DrawOpenArea.transform.localScale.z);
			DrawOpenArea.GetComponent<MeshRenderer>().material.mainTextureOffset = new Vector2(0, -yOffset);
			DrawOpenArea.transform.parent = DrawOpenAreaObjRoot.transform;
			DrawOpenAreaObj[Idx] = DrawOpenArea;
		}
		DrawOpenAreaObjRoot.SetActive(false);
	}
	//주어진 사이즈에 해당하는 HTObj_GroundMesh를 생성합니다
	GameObject GetHTObjGroundMesh(Vector2 size)
	{
		GameObject plane = Instantiate(TGLoader.Load("Models/HolyTown/HTObj_GroundMesh", "prf")) as GameObject;
		Mesh m = new Mesh();
		
		m.name = "GridMesh";
		
		m.vertices = new Vector3[] { new Vector3(-TGGlobal.TownGridSize * 0.5f, 0.01f, -TGGlobal.TownGridSize * 0.5f), 
			new Vector3(TGGlobal.TownGridSize * 0.5f, 0.01f, -TGGlobal.TownGridSize * 0.5f), 
			new Vector3(TGGlobal.TownGridSize * 0.5f, 0.01f, TGGlobal.TownGridSize * 0.5f), 
			new Vector3(-TGGlobal.TownGridSize * 0.5f, 0.01f, TGGlobal.TownGridSize * 0.5f)
		};
		
		m.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
		m.triangles = new int[] { 0, 2, 1, 0, 3, 2 };
		plane.GetComponent<MeshFilter>().mesh = m;
		plane.GetComponent<MeshRenderer>().material = new Material(plane.GetComponent<MeshRenderer>().sharedMaterial);
		plane.GetComponent<MeshRenderer>().material.SetColor("_TintColor", TGColors.Instance.HTGrid);
		plane.GetComponent<MeshRenderer>().material.SetVector("_MainTex_ST", new Vector4(size.x, size.y, 0f, 0f) );
		plane.GetComponent<MeshRenderer>().material.renderQueue = TGGlobal.GeometryRenderQueue + 1;
		return plane;
	}
	
	/// <summary>
	/// Requires CreateAreaGrid to have run, and does nothing while the component is inactive. An
	/// area is shown once the town hall level reaches the area's level; for example, an area at
	/// level 5 stays hidden at town hall level 4.
	/// </summary>
	public void DrawOpenArea(bool isActive)
	{
		if(isActiveAndEnabled)
		{
			if(isActive == true)
			{
				DrawOpenAreaObjRoot.SetActive(true);
				for(int Idx = 0; Idx < TGHolytownconstTable.Instance.MainConsts.AreaInfos.AreaInfos.Count; Idx++)
				{
					TGHolytownconstTable.Consts.sAreaInfos.sAreaInfo AreaInfo = TGHolytownconstTable.Instance.MainConsts.AreaInfos.AreaInfos[Idx];
					if(TGHolyTownManager.Instance.IsFriendTown())
					{
						DrawOpenAreaObj[Idx].SetActive(AreaInfo.Level <= TGHolyTownManager.Instance.GetTownHallLevelFriend());
					}
					else
					{
						DrawOpenAreaObj[Idx].SetActive(AreaInfo.Level <= TGHolyTownManager.Instance.GetTownHallLevel());
					}
				}
			}
			else
			{
				DrawOpenAreaObjRoot.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Shows the children for areas that are still locked, the reverse of DrawOpenArea. AreaInfos
	/// must have at least childCount + 1 entries.
	/// </summary>
	public void AreaGridRefresh()
	{
		for(int Idx = 0; Idx < AddAreaRoot.transform.childCount; Idx++)
		{
			TGHolytownconstTable.Consts.sAreaInfos.sAreaInfo AreaInfo = TGHolytownconstTable.Instance.MainConsts.AreaInfos.AreaInfos[Idx + 1];
			if(TGHolyTownManager.Instance.IsFriendTown())
			{
				AddAreaRoot.transform.GetChild(Idx).gameObject.SetActive(AreaInfo.Level > TGHolyTownManager.Instance.GetTownHallLevelFriend());
			}
			else
			{
				AddAreaRoot.transform.GetChild(Idx).gameObject.SetActive(AreaInfo.Level > TGHolyTownManager.Instance.GetTownHallLevel());
			}
		}
	}

	/// <summary>
	/// Blocks input, moves the camera rig to the area centre over 1 second, waits 0.8 seconds, and
	/// blinks a temporary area quad for about 2 seconds. It then frees the quad, unblocks input and
	/// shows the completion window.
	/// </summary>
	IEnumerator AreaOpenRoutine(TGHolyTownManager.HolyTownBuildingData data, TGHolytownconstTable.Consts.sAreaInfos.sAreaInfo AreaInfo)
	{
		TGEventManager.Instance.EnableEventUI();
		
		Vector3 pos = new Vector3((AreaInfo.StartPoint.x - 1 + AreaInfo.Size.x * 0.5f) * TGGlobal.TownGridSize - TGGlobal.TownGridSize * TGHolyTownManager.HolyTownGridSize * 0.5f, 0, (AreaInfo.StartPoint.y - 1 + AreaInfo.Size.y * 0.5f) * TGGlobal.TownGridSize- TGGlobal.TownGridSize * TGHolyTownManager.HolyTownGridSize * 0.5f);
		if(Physics.Raycast(pos + Vector3.up * 100, Vector3.down, out TGGlobal.HitInfo, 200.0f, TGGlobal.GeometryColliderLayerMask))
		{
			pos = TGGlobal.HitInfo.point;
		}
				
		UITweener tweener = TweenPosition.Begin(Camera.main.transform.parent.gameObject, 1.0f, pos);
		tweener.ignoreTimeScale = false;
		tweener.method = UITweener.Method.EaseInOut;
		
		yield return TGUtil.GetWaitForSeconds( 0.8f );

		GameObject AreaMesh = Instantiate(TGLoader.Load("Models/HolyTown/HTObj_GroundMesh", "prf")) as GameObject;
		AreaMesh.transform.localPosition = pos;
		AreaMesh.transform.localRotation = Quaternion.identity;
		AreaMesh.transform.localScale = new Vector3(AreaInfo.Size.x, 1, AreaInfo.Size.y);
		Mesh m = new Mesh();
		
		m.name = "GridMesh";
		
		m.vertices = new Vector3[] { new Vector3(-TGGlobal.TownGridSize * 0.5f, 0.01f, -TGGlobal.TownGridSize * 0.5f), 
			new Vector3(TGGlobal.TownGridSize * 0.5f, 0.01f, -TGGlobal.TownGridSize * 0.5f), 
			new Vector3(TGGlobal.TownGridSize * 0.5f, 0.01f, TGGlobal.TownGridSize * 0.5f), 
			new Vector3(-TGGlobal.TownGridSize * 0.5f, 0.01f, TGGlobal.TownGridSize * 0.5f)
		};
		
		m.triangles = new int[] { 0, 2, 1, 0, 3, 2 };
		AreaMesh.GetComponent<MeshFilter>().mesh = m;
		
		float processTime = 0.0f;
		while(processTime <= 2.0f)
		{
			// This ramps from 0 to just under 0.5 every half second, so the blink runs about four
			// times. At t = 0.3, the tint is Positive scaled by 0.6.
			float blinkValue = processTime % 0.5f;
			
			AreaMesh.GetComponent<MeshRenderer>().sharedMaterial.SetColor("_TintColor", TGColors.Instance.Positive * blinkValue * 2);
			
			processTime += Time.deltaTime;
			yield return null;
		}
		
		AreaMesh.GetComponent<MeshFilter>().mesh = null;
		if(m)
		{
			DestroyImmediate(m);
			m = null;
		}

		Destroy(AreaMesh);

		TGEventManager.Instance.DisableEventUI();
		
		TGHolyTownUI.Instance.WndBuildComplete.ShowWnd(data);
	}

	//============= Shadow =============
	void RenderShadowMap()
	{
		// Unity's overloaded null check makes delayed calls do nothing once this component has
		// been destroyed.
		if(this != null)
		{
			ShadowMapRenderer.targetTexture = ShadowTex;
			ShadowMapRenderer.RenderWithShader(TGLoader.FindShader("TG/Effect/TGHTShadowFillShader"), "RenderType");

			if(!ShadowUVSet && ShadowMapObject != null && ShadowMapObject.GetComponent<MeshFilter>() != null)
			{
				MeshFilter mf = ShadowMapObject.GetComponent<MeshFilter>();
				// Reading MeshFilter.mesh gives this renderer its own mesh instance, so writing
				// uv3 does not change the shared asset.
				Mesh mesh = mf.mesh;
				Vector3[] vertices = mesh.vertices;
				Vector2[] uvs = new Vector2[vertices.Length];

				for(int i = 0; i < uvs.Length; i++)
				{
					Vector3 v = vertices[i];
					v = ShadowMapObject.transform.localToWorldMatrix.MultiplyPoint(v);
					// Screen pixels are divided by the 512 texture size to get 0..1 coordinates.
					// For example, pixel (256,128) becomes (0.5, 0.25), and the conversion to
					// Vector2 drops the depth value.
					uvs[i] = ShadowMapRenderer.WorldToScreenPoint(v) / 512;
				}
				
				mesh.uv3 = uvs;
				ShadowMapObject.GetComponent<MeshFilter>().mesh = mesh;
				mesh = null;

				MeshRenderer mr = ShadowMapObject.GetComponent<MeshRenderer>();
				for(int i = 0; i < mr.sharedMaterials.Length; i++)
				{
					if(mr.sharedMaterials[i] && mr.sharedMaterials[i].shader.name.Equals("TG/Environment/TG3DGeometry_NoSC_FakeShadow"))
					{
						mr.sharedMaterials[i].SetTexture("_ShadowTex", ShadowTex);
					}
				}
				
				ShadowUVSet = true;
			}
		}
	}
}
