/*
 * Runs the home screen of a Unity game. Awake binds the home UI's buttons by child-object name,
 * sends the field camera's output into a screen-sized render texture that is shown as the
 * background, and pins the LOD bias, which OnDestroy restores. Start loads prefabs, uses Refresh
 * to pick and show a party hero's illustration, builds a background quad for the current field,
 * waits for the loading screens to clear, and then runs the popup chain in order: event rewards,
 * login rewards, then friend-help god stones. Most button handlers start a screen transition that
 * opens another window, the badge methods recount their notice numbers, and the singleton is held
 * through a weak reference.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UITouchStartEvent = UIEventTrigger;
using DateTime = System.DateTime;
using TimeSpan = System.TimeSpan;

internal class TGUIHome : MonoBehaviour
{
    #region UI_Home
    /// <summary>
    /// Awake switches off only this object's Camera component; the GameObject itself stays active.
    /// </summary>
    public GameObject   HomeSceneCamera	= null;
    /// <summary>
    /// Found by name in Awake and not serialized. Its activeSelf is what IsActive reports and what
    /// TransitionToWorld checks before it leaves for the world.
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
    public GameObject   HomeRoot        = null;
    /// <summary>
    /// Easing curve used only for the shrink half of TouchAnimation; the tween back to full size
    /// uses the default curve.
    /// </summary>
    public AnimationCurve HeroAnim		= null;

    // UI Info
    private TGUICharIllust  HeroImage   = null;
    /// <summary>
    /// Speech bubble found under this object rather than under HomeRoot. ShowDialog fades it in and
    /// out, and Refresh hides it.
    /// </summary>
    private GameObject      HeroDialog  = null;
    private GameObject      QuestDialog = null;    
    
    // 버튼 변수들
    private GameObject      CurrentGroup    = null;
    /// <summary>
    /// Each button field is looked up by child name in Awake and gets its click handler there
    /// through an EventDelegate that names the method as a string, so the string must match a
    /// method of this class.
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
    public UIButton         BtnWorld        = null;
    [System.NonSerialized]
    [HideInInspector]
    public UIButton         BtnEventWorld   = null;
    [System.NonSerialized]
    [HideInInspector]
    public UIButton         BtnGift         = null;
    [System.NonSerialized]
    [HideInInspector]
    public UIButton         BtnRaid		    = null;
    [System.NonSerialized]
    [HideInInspector]
    public UIButton         BtnBiography    = null;
    [System.NonSerialized]
    [HideInInspector]
    public UIButton         BtnEvent        = null;
    [System.NonSerialized]
    [HideInInspector]
    public UIButton         BtnSubQuest     = null;

    // 버튼 변수2
    [System.NonSerialized]
    [HideInInspector]
    public UIButton         BtnHero         = null;
    [System.NonSerialized]
    [HideInInspector]
    public UIButton         BtnEquipment    = null;
    [System.NonSerialized]
    [HideInInspector]
    public UIButton         BtnGacha        = null;
    [System.NonSerialized]
    [HideInInspector]
    public UIButton         BtnShop         = null;
    [System.NonSerialized]
    [HideInInspector]
    public UIButton         BtnInventory    = null;
    [System.NonSerialized]
    [HideInInspector]
    public UIButton         BtnFriend       = null;
    [System.NonSerialized]
    [HideInInspector]
    public UIButton         BtnAchievement  = null;
    [System.NonSerialized]
    [HideInInspector]
    public UIButton         BtnOption       = null;

    // 버튼 변수3
    [System.NonSerialized]
    [HideInInspector]
    public UIButton         BtnScenario     = null;
    [System.NonSerialized]
    [HideInInspector]
    public UIButton         BtnHolyTown     = null;

    // 성역
    private GameObject      HolyTownLockIcon    = null;
    /// <summary>
    /// Countdown label on the holy-town button. UpdateHolyTowerInfo rewrites it every frame while
    /// it is active.
    /// </summary>
    private UILabel         LblHolyTower        = null;
    #endregion

    #region Chat
    UIButton                BtnChat             = null;
    #endregion

    #region SpecialShop
    UIButton                BtnEventItemShop    = null;
    #endregion

	#region 멤버 변수
    /// <summary>
    /// A weak reference, so the static accessor does not keep this component alive. Awake stores
    /// this object, and Instance casts the target back.
    /// </summary>
    private static System.WeakReference s_Instance = new System.WeakReference(null);
	private UILabel LabelGiftNum = null;

	private UISprite SpriteNewEquipment = null;
	private UISprite SpriteNewGacha = null;
	private UISprite SpriteNewFriend = null;
    private bool bDevSelectedType = false;
    private TGEnums.DungeonTypes eDevSelectedType;
    public  static bool bItemSearchMode = false;
    #endregion

    // 필드 오브젝트
    private GameObject      FieldObject         = null;
    private GameObject      FieldNodeSetObject  = null;

    // 필드 카메라와 텍스쳐
    public Camera           HomeFieldCamera     = null;
    /// <summary>
    /// UI texture that shows the render texture HomeFieldCamera draws into; Awake wires the two
    /// together.
    /// </summary>
    public UITexture        HomeBGTex           = null;

    // 히어로 정보
    private TGHeroes.TGHeroSlot HeroSlot  = null;

    // 로그인/도움 보상 관련
    private int LoginProcess = 0;
    /// <summary>
    /// God stones gained since the last known total. OnRecvHelpGodStone sets it to the new server
    /// total minus MasterGodStone, or to 0 when the reply fails.
    /// </summary>
    private int GetGodStoneCount = 0;

    // 배경 메시와 재질
    private Mesh            BGMesh              = null;
    /// <summary>
    /// Material built in LoadRelField from the environment background shader. This object destroys
    /// it in OnDestroy, as it does BGMesh.
    /// </summary>
    private Material        EnvBGMaterial       = null;
    /// <summary>
    /// The value QualitySettings.lodBias had before Awake forced it to 2.0. OnDestroy puts it back,
    /// because the setting is global and not tied to this scene.
    /// </summary>
    private float           OriLODBias          = 0.0f;

    // 홈에 출력 중인 캐릭터
    private TGCharacterInfo HomeCharacter       = null;

    // 이벤트 보상 수신 여부
    private bool            IsGetEventReward    = false;

    /// <summary>
    /// AWAKE
    /// </summary>
    private void Awake ()
    {
        // Registered before anything else, so other objects can reach this screen through Instance
        // from here on.
        s_Instance.Target = this;

        TGGlobal.ResetMainCamera();

        // A full-screen colour target with a 16-bit depth buffer. The field camera renders into it
        // and HomeBGTex shows it, so the 3D field appears as a UI background. OnDestroy detaches,
        // releases and destroys it.
        RenderTexture RT = new RenderTexture(Screen.width, Screen.height, 16, RenderTextureFormat.ARGB32);
        HomeFieldCamera.targetTexture = RT;
        HomeBGTex.mainTexture   = RT;

        HomeSceneCamera.GetComponent<Camera>().enabled      = false;

        #region UI Setting
        // Every lookup below hangs off this root and uses child names exactly as written, so
        // renaming an object in the prefab breaks the setup here.
        HomeRoot                = TGUtil.GetChild(transform, "UIWnd_Home");

        #region 버튼 정보
        GameObject buttonroot1  = TGUtil.GetChild(HomeRoot.transform, "center");

        BtnWorld                = TGUtil.GetChild(buttonroot1.transform, "btn5").GetComponent<UIButton>();
        // EventDelegate binds by target and method name, so renaming TransitionToWorld or any
        // other handler below also requires changing its string.
        BtnWorld.onClick.Add    ( new EventDelegate ( this, "TransitionToWorld" ) );

        BtnRaid                 = TGUtil.GetChild(buttonroot1.transform, "btn1").GetComponent<UIButton>();
        BtnRaid.onClick.Add     ( new EventDelegate ( this, "OnShowRaidUI" ) );

        // Sets the raid button's first locked or unlocked state. Only BtnRaid has to be assigned
        // before this call, which is why it comes right after the raid lookup.
        ResetRaidButton(null);

        BtnBiography            = TGUtil.GetChild(buttonroot1.transform, "btn2").GetComponent<UIButton>();
        BtnBiography.onClick.Add( new EventDelegate ( this, "OnShowBiographyUI" ) );

        BtnEvent                = TGUtil.GetChild(buttonroot1.transform, "btn3").GetComponent<UIButton>();
        BtnEvent.onClick.Add    ( new EventDelegate ( this, "OnShowEventDungeon" ) );

        BtnSubQuest             = TGUtil.GetChild(buttonroot1.transform, "btn4").GetComponent<UIButton>();
        BtnSubQuest.onClick.Add ( new EventDelegate ( this, "OnShowSubQuest" ) );

        BtnHolyTown             = TGUtil.GetChild(buttonroot1.transform, "btn6").GetComponent<UIButton>();
        BtnHolyTown.onClick.Add ( new EventDelegate ( this, "OnShowHolyTown") );
		// The countdown label and the lock icon are children of the holy-town button itself.
		LblHolyTower			= TGUtil.GetChild(BtnHolyTown.transform, "time").GetComponent<UILabel>();
		HolyTownLockIcon		= TGUtil.GetChild(BtnHolyTown.transform, "lockicon");

        #region 글로벌 버튼 (사이드)
        GameObject buttonroot2  = TGUtil.GetChild(HomeRoot.transform, "side");

        BtnGift                 = TGUtil.GetChild(buttonroot2.transform, "bnt1").GetComponent<UIButton>();
        BtnGift.onClick.Add     ( new EventDelegate ( this, "OnGift" ) );
        // Badges start hidden; GiftCntSet, AchievementsCntSet and ChatCntSet show them later once
        // their counts are known.
        TGUtil.GetChild(BtnGift.transform, "notice").SetActive(false);

        BtnAchievement          = TGUtil.GetChild(buttonroot2.transform, "bnt2").GetComponent<UIButton>();
        BtnAchievement.onClick.Add(new EventDelegate(this, "OnAchievements"));
        TGUtil.GetChild(BtnAchievement.transform, "notice").SetActive(false);

        BtnScenario             = TGUtil.GetChild(buttonroot2.transform, "bnt3").GetComponent<UIButton>();
        BtnScenario.onClick.Add (new EventDelegate(this, "OnScenario"));
        TGUtil.GetChild(BtnScenario.transform, "notice").SetActive(false);

        BtnChat                 = TGUtil.GetChild(buttonroot2.transform, "bnt5").GetComponent<UIButton>();
        BtnChat.onClick.Add     ( new EventDelegate ( this , "OnChat" ) );
        TGUtil.GetChild(BtnChat.transform, "notice").SetActive(false);
        #endregion

        #region 글로벌 버튼 (하단)
        // The child name is matched exactly as written, including its trailing space.
        GameObject buttonroot3  = TGUtil.GetChild(HomeRoot.transform, "bottom ");

        BtnFriend               = TGUtil.GetChild(buttonroot3.transform, "bnt1").GetComponent<UIButton>();
        BtnFriend.onClick.Add   ( new EventDelegate ( this, "OnFriend" ) );
        
        BtnHero                 = TGUtil.GetChild(buttonroot3.transform, "bnt2").GetComponent<UIButton>();
        BtnHero.onClick.Add     ( new EventDelegate ( this, "OnHero" ) );

        BtnEquipment            = TGUtil.GetChild(buttonroot3.transform, "bnt3").GetComponent<UIButton>();
        BtnEquipment.onClick.Add( new EventDelegate ( this, "OnEquipment" ) );

        BtnInventory            = TGUtil.GetChild(buttonroot3.transform, "bnt4").GetComponent<UIButton>();
        BtnInventory.onClick.Add( new EventDelegate ( this, "OnInventory") );

		BtnShop                 = TGUtil.GetChild(buttonroot3.transform, "bnt5").GetComponent<UIButton>();
		BtnShop.onClick.Add     ( new EventDelegate ( this, "OnShop" ) );

        BtnGacha                = TGUtil.GetChild(buttonroot3.transform, "bnt6").GetComponent<UIButton>();
        BtnGacha.onClick.Add    ( new EventDelegate ( this, "OnGacha" ) );

        BtnOption               = TGUtil.GetChild(buttonroot3.transform, "bnt7").GetComponent<UIButton>();
        BtnOption.onClick.Add   ( new EventDelegate ( this, "OnMenu" ) );
        #endregion

        #region 버튼
        // 대사창
        HeroDialog              = TGUtil.GetChild(transform, "spr_Dialog");
        HeroDialog.SetActive    (false);

        // 일러스트
        HeroImage               = TGUtil.GetChild(HomeRoot.transform, "sprMainCharacter").GetComponent<TGUICharIllust>();
        // Adds a touch trigger (UIEventTrigger, aliased at the top of the file) to the
        // illustration at runtime, so tapping the hero calls OnTouchHero.
        HeroImage.gameObject.AddComponent     <UITouchStartEvent>().onClick.Add   (new EventDelegate(this, "OnTouchHero"));
        
        #endregion

		// Removing before adding leaves exactly one subscription of ResetRaidButton for this
		// instance, so each raid event start or finish re-evaluates the button once. OnDestroy
		// removes both again.
		TGEventDungeonManager.Instance.OnEventStarted		-= ResetRaidButton;
		TGEventDungeonManager.Instance.OnEventFinished		-= ResetRaidButton;
		TGEventDungeonManager.Instance.OnEventStarted		+= ResetRaidButton;
		TGEventDungeonManager.Instance.OnEventFinished		+= ResetRaidButton;
        #endregion
        #endregion

        // LOD 바이어스를 2로 고정하고 원래 값은 보관
        OriLODBias = QualitySettings.lodBias;
        QualitySettings.lodBias = 2.0f;
    }

    private void OnOpenNotice()
    {
        // Opens the notice only when the home screen was entered straight from the start scene, so
        // coming home from other scenes does not repeat it.
        if (TGSceneManager.Instance.PrevScene == TGSceneManager.TGScene.TG_START)
        {
            TGBaseHandler<TGDMMHandler>.Instance.OpenTORVATRANotice(false, true);
        }
    }

    /// <summary>
    /// 소멸 다 해줌
    /// </summary>
    private void OnDestroy ()
    {
		// Unity's bool test on the manager is false once it has been destroyed, so unsubscribing
		// is skipped when the manager is already gone at teardown.
		if(TGEventDungeonManager.Instance)
		{
			TGEventDungeonManager.Instance.OnEventStarted -= ResetRaidButton;
			TGEventDungeonManager.Instance.OnEventFinished -= ResetRaidButton;
		}

        // Stops the coroutines started on this object, such as Start, Refresh, ShowDialog and the
        // reward routines. Coroutines started on TGLoader or TGSceneManager keep running.
        StopAllCoroutines();

        if (HomeFieldCamera && HomeFieldCamera.targetTexture)
        {
            // The camera's target is cleared before Release so the camera no longer points at a
            // released texture; then the asset itself is destroyed.
            RenderTexture rt = HomeFieldCamera.targetTexture;
            HomeFieldCamera.targetTexture = null;
            rt.Release();
            Destroy(rt);
        }

        if (BGMesh)
        {
            // DestroyImmediate is used because the mesh and material are runtime-created assets
            // that only this object holds.
            DestroyImmediate(BGMesh);
        }
        if (EnvBGMaterial)
        {
            DestroyImmediate(EnvBGMaterial);
        }

        QualitySettings.lodBias = OriLODBias;
    }

    #region Chat
    public void ChatBtnRefresh(bool isActive)
    {

    }
    #endregion

    /// <summary>
    /// 리소스를 불러오고 홈 화면을 띄운 뒤 보상 팝업을 처리한다.
    /// </summary>
    private IEnumerator Start()
    {
        // Start runs as a coroutine, so each yield below fixes the order of the home setup.
        // Resources are reset before the default BGM starts.
        TGSceneManager.Instance.ResetReources   ();

        TGSoundManager.Instance.PlayDefaultBGM          ();
        // Both prefabs load through TGLoader's own coroutine runner and are awaited, so they are
        // in memory before the home root is shown.
        yield return TGLoader.Instance.StartCoroutine   ( TGLoader.LoadAsync("UI/UI_HeroSlots_Square", "prf", TGLoader.AssetType.VOLITILE) );
        yield return TGLoader.Instance.StartCoroutine   ( TGLoader.LoadAsync("UI/UIWiz_TexWaitRing", "prf", TGLoader.AssetType.VOLITILE) );

        // Activating the root also recounts the achievement, biography and holy-town badges.
        HomeRootActive      ( true );
        TGUITopBar.Instance.Show();
        // Refresh chooses and fades in the hero. The transition is ended here as well because
        // Refresh can leave early, before its own EndTransition call.
        yield return StartCoroutine(Refresh());
        TGScreenTransition.Instance.EndTransition();

        // ----###튜토리얼은 눈물####------
        TGQuest quest = TGEventManager.Instance.GetQuest(TGEventManager.DefaultSenarioQuestIndex);
        // The scenario quest is replayed at once only in tutorial mode, while no quest procedure
        // or cinematic is running and the quest is unfinished. A ServerProgress of -1 leaves the
        // local TutorialProgress as it is; any other value overwrites it.
        if (TGLoader.Instance != null && TGLoader.Instance.IsTutorial &&
            !TGQuestProcedure.isRunning &&
            TGSceneManager.Instance.IsCinematicMode == false &&
            !quest.IsFinished() )
        {
            if ( quest.ServerProgress != -1)
                quest.TutorialProgress = quest.ServerProgress;
            quest.ProcessEventImmediately(true);
        }

        // The lock icon shows whenever the player may not enter the holy town.
        HolyTownLockIcon.SetActive(!TGSceneManager.Instance.CanGoHolyTown());
        HolyTownAniActive();
        RaidAniActive();
        LimitItemShopActive();

        // The field background is built before the loading screen is hidden.
        yield return StartCoroutine(LoadRelField());

        TGUIWndScrLoading.Instance.Hide();
        yield return new WaitForEndOfFrame();

        // Waits while the start-scene object still exists or the loading image is still up, so the
        // popups below never open underneath a loading screen.
        while (TGStart.Instance || TGUIWndScrLoading.Instance.ImgRoot.activeSelf)
        {
            yield return null;
        }

        yield return new WaitForEndOfFrame();
        // Popups run only if no quest procedure, raid-open sequence or back-home routine has taken
        // over; otherwise this visit skips them.
        if (TGQuestProcedure.isRunning == false &&
			TGQuestProcedure.isRaidOpenRunning == false &&
			TGSceneManager.Instance.HasBackHomeRoutine == false)
        {
            yield return StartCoroutine(HomeWndsRoutine());
        }

		// Event dungeon data is requested after the popups; the start and finish events it raises
		// feed ResetRaidButton.
		yield return StartCoroutine(TGEventDungeonManager.Instance.ReqEventDungeonsRoutine());

        // Cleared last, so HasBackHomeRoutine suppresses the popups only for the single home entry
        // that set it.
        TGSceneManager.Instance.HasBackHomeRoutine = false;
    }

    /// <summary>
    /// Each yield runs one procedure to its end before the next begins, so the event reward popups
    /// are closed before the login rewards are checked.
    /// </summary>
    public IEnumerator HomeWndsRoutine()
    {
        // 제왕이벤트(공지) 팝업
        OnOpenNotice();

        // 이벤트, 로그인, 도움 보상 순으로 출력
        yield return EventRewardProcedure();
        yield return LoginRewardProcedure();
        yield return GetHelpGodStoneProcedure();
    }

    /// <summary>
    /// 현재 필드에 맞는 배경 메시를 만든다.
    /// </summary>
    private IEnumerator LoadRelField()
    {
        // The current field decides which background set is used. Every call replaces the previous
        // mesh.
        TGFieldsTable.Field curField = TGFieldsTable.Instance.GetField(TGMasterLocationInfo.Instance.CurFieldIndex);

        if (BGMesh)
            DestroyImmediate(BGMesh);
        BGMesh = null;

        float fieldOfView   = HomeFieldCamera.fieldOfView;
        float aspectRatio   = (float)Screen.width / (float)Screen.height;
        // Despite its name, this is the full view height at distance farClipPlane − 2, computed as
        // 2·tan(fov/2)·d with HomeFieldCamera's FOV and Camera.main's far plane. With FOV 60 and a
        // far plane of 1000, that is 2·0.577·998 ≈ 1152.4; at 16:9, halfWidth ≈ 2048.7.
        float halfHeight    = 2.0f * Mathf.Tan(0.5f * fieldOfView * Mathf.Deg2Rad) * (Camera.main.farClipPlane - 2);
        float halfWidth     = halfHeight * aspectRatio;

        // The quad's centre sits at 90% of the far plane along local forward, for example 900 with
        // a far plane of 1000, which keeps it inside the clip range.
        Vector3 pivot       = Vector3.forward * (Camera.main.farClipPlane * 0.9f);

        // The time-of-day value is appended to the texture name, so there is one background image
        // per variant and time of day.
        TGEnvSystem.TimeOfDay todval    = TGEnvSystem.Instance.ResetTimeOfDay();
        
        // Background 넣기준비~
        TGEnvSystem.Instance.ResetWeather();
        GameObject BGMeshObject = new GameObject( "EnbBG" , typeof(MeshRenderer), typeof(MeshFilter) );
        BGMeshObject.transform.localPosition = Vector3.zero;
        BGMeshObject.transform.localRotation = Quaternion.identity;
        EnvBGMaterial    = new Material(TGLoader.FindShader("TG/Environment/TGEnvBGShader"));

        BGMeshObject.layer = TGGlobal.GeometryColliderLayer;

        // Field 200 picks one of two variants (integer Random.Range excludes the maximum, giving 0
        // or 1, formatted as 00 or 01). Every other field picks one of three from the other set.
        if (curField.Index == 200)
        {
            // 블랙펄 아일랜드
            int IslandNumber        = Random.Range(0, 2);
            string BGTexName        = "Textures/FieldBGs/Field_BlackPearlIsland/BP_" + IslandNumber.ToString("00") + "_" + todval;
            // The texture is loaded asynchronously and awaited, then fetched synchronously from
            // the loader by the same name.
            Coroutine routtex       = TGLoader.Instance.StartCoroutine( TGLoader.LoadAsync(BGTexName, "tex", TGLoader.AssetType.VOLITILE) );
            yield return routtex;
            EnvBGMaterial.mainTexture = TGLoader.Load(BGTexName, "tex") as Texture2D;
        }
        else
        {
            // 브루투아
            int VolcanoeNumber      = Random.Range(0, 3);
            string BGTexName        = "Textures/FieldBGs/Field_Brutua/BF_" + VolcanoeNumber.ToString("00") + "_" + todval;
            Coroutine routtex       = TGLoader.Instance.StartCoroutine( TGLoader.LoadAsync( BGTexName , "tex" , TGLoader.AssetType.VOLITILE ) );
            yield return routtex;
            EnvBGMaterial.mainTexture = TGLoader.Load(BGTexName, "tex") as Texture2D;
        }

        BGMeshObject.GetComponent<MeshRenderer>().sharedMaterial= EnvBGMaterial;
        BGMesh                                                  = new Mesh();

        #region Vertex 정보 설정
        Vector3[] vertices      = new Vector3[4];
        // The corners are 0 top-left, 1 bottom-left, 2 top-right and 3 bottom-right, each at 60%
        // of the computed extent plus 1 unit. In the example above, x = ±(0.6·2048.7 + 1) ≈
        // ±1230.2 and y = ±(0.6·1152.4 + 1) ≈ ±692.4.
        vertices[0]             =     pivot + new Vector3(-halfWidth * 0.6f - 1.0f,  halfHeight * 0.6f + 1.0f, 0);
        vertices[1]             =     pivot + new Vector3(-halfWidth * 0.6f - 1.0f, -halfHeight * 0.6f - 1.0f, 0);
        vertices[2]             =     pivot + new Vector3( halfWidth * 0.6f + 1.0f,  halfHeight * 0.6f + 1.0f, 0);
        vertices[3]             =     pivot + new Vector3( halfWidth * 0.6f + 1.0f, -halfHeight * 0.6f - 1.0f, 0);
        BGMesh.vertices         = vertices;
        #endregion
        #region UV 세팅
        Vector2[] uvinfo        = new Vector2[4];
        // The UVs cover the whole texture with v = 1 at the top corners, so the image is upright.
        uvinfo[0]               = new Vector2(0, 1);
        uvinfo[1]               = new Vector2(0, 0);
        uvinfo[2]               = new Vector2(1, 1);
        uvinfo[3]               = new Vector2(1, 0);
        BGMesh.uv               = uvinfo;
        #endregion
        #region Mesh 정보 설정
        // The winding 0-2-1 and 1-2-3 is clockwise seen from the camera side, which Unity treats
        // as front-facing, so the quad is visible to the field camera.
        int[] triangles         = new int[]{ 0, 2, 1
											, 1, 2, 3 };
        BGMesh.triangles        = triangles;
        #endregion
        
        BGMeshObject.GetComponent<MeshFilter>().sharedMesh  = BGMesh;

        // Placed under the same parent and at the same local pose as the field camera, so the
        // pivot offset runs along its view. The 0.9 scale shrinks x and y only and leaves the
        // depth at 900 in the example.
        BGMeshObject.transform.parent           = HomeFieldCamera.transform.parent;
        BGMeshObject.transform.localPosition    = HomeFieldCamera.transform.localPosition;
        BGMeshObject.transform.localRotation    = HomeFieldCamera.transform.localRotation;
        BGMeshObject.transform.localScale       = new Vector3(0.9f, 0.9f, 1.0f);
    }

    public void PlayBGM()
    {
        TGSoundManager.Instance.ChangeBGM(TGGlobal.BGMHome);
    }

    public bool IsActive()
    {
        return HomeRoot.activeSelf;
    }

    public void HomeRootActive(bool isActive)
    {
        // Badge counts are recomputed only when showing; hiding leaves them as they were. The
        // field objects, when present, follow the same active state.
        HomeRoot.SetActive(isActive);

        if (isActive)
        {
            AchievementsCntSet();
            ResetBiographyCount();
            ResetHollyTownCount();
        }
        
        if (FieldObject)
        {
            FieldObject.SetActive(isActive);
        }

        if (FieldNodeSetObject)
        {
            FieldNodeSetObject.SetActive(isActive);
        }
    }

    public void GiftCntSet(int Count)
    {
        GameObject noticeGo = TGUtil.GetChild(BtnGift.transform, "notice");
        // A count above zero shows the badge with TGUtil.NoticeText's text; zero or less hides it.
        if (Count > 0)
        {
            noticeGo.SetActive(true);
            UILabel label = noticeGo.GetComponentInChildren<UILabel>(true);
            label.text = TGUtil.NoticeText(Count);
        }
        else
        {
            noticeGo.SetActive(false);
        }
    }

    public void ChatCntSet(bool Count)
    {
        GameObject noticeGo = TGUtil.GetChild(BtnChat.transform, "notice");
        // Takes a flag, not a count: true shows the badge with NoticeTextEX's text and false hides
        // it.
        if (Count == true)
        {
            noticeGo.SetActive(true);
            UILabel label = noticeGo.GetComponentInChildren<UILabel>(true);
            label.text = TGUtil.NoticeTextEX(Count);
        }
        else
        {
            noticeGo.SetActive(false);
        }
    }

    private void ResetBiographyCount()
    {
        // Only exactly zero hides the badge. FindChild searches direct children only, so the
        // notice object must sit right under the button.
        int count = TGHeroes.Instance.GetAvailableBiographyCount();

        GameObject noticeGo = BtnBiography.transform.FindChild("notice").gameObject;
        if (count == 0)
        {
            noticeGo.SetActive(false);
        }
        else
        {
            noticeGo.SetActive(true);
            noticeGo.GetComponentInChildren<UILabel>().text = TGUtil.NoticeText(count);
        }
    }

    private void ResetHollyTownCount()
    {
        // Same badge rule as ResetBiographyCount, using the holy-town event count.
        int count = TGHolyTownManager.Instance.GetHollyTownEvent();

        GameObject noticeGo = BtnHolyTown.transform.FindChild("notice").gameObject;
        if (count == 0)
        {
            noticeGo.SetActive(false);
        }
        else
        {
            noticeGo.SetActive(true);
            noticeGo.GetComponentInChildren<UILabel>().text = TGUtil.NoticeText(count);
        }
    }

    private void ResetRaidButton(TGEventDungeonManager.EventDungeon InEventDungeon)
    {
        // Locks the button in three cases: raid access is not allowed, no raid event dungeon is
        // active, or the chosen dungeon is missing from the table. The event argument is never
        // read; the state is looked up again on every call.
        if(TGSceneManager.Instance.CanGoRaid() == false)
        {
            LockRaidButton();
            return;
        }

		List<TGEventDungeonManager.EventDungeon> sortedList = TGEventDungeonManager.Instance.GetActiveEventDungeons(TGEnums.DungeonTypes.Raid);
		if (sortedList.Count == 0)
		{
			LockRaidButton();
			return;
		}

        // Sorts descending by EndTime (rh compared with lh), so element 0 is the raid that ends
        // last. If raid B ends after raid A, B comes first.
        sortedList.Sort((TGEventDungeonManager.EventDungeon lh, TGEventDungeonManager.EventDungeon rh)=>
            {
                return rh.EndTime.CompareTo(lh.EndTime);
            });

        TGDungeonsTable.Dungeon dungeon = TGDungeonsTable.Instance.GetDungeon(sortedList[0].DungeonIndex);
        if(dungeon == null)
        {
            LockRaidButton();
            return;
        }

        // A RaidBtn_ child whose name contains the current RaidHomeButton is already the right
        // animation, so the method returns without changes. Other RaidBtn_ children are destroyed;
        // Destroy is deferred to the end of the frame, so childCount and the indices stay stable
        // during the loop.
        for(int childCount = 0 ; childCount < BtnRaid.transform.childCount ; ++childCount)
        {
            Transform child = BtnRaid.transform.GetChild(childCount);
            if(child.name.Contains("RaidBtn_"))
            {
                if (child.name.Contains(dungeon.RaidHomeButton))
                {
                    return;
                }
                Destroy(child.gameObject);
            }
        }

        TGUtil.GetChild(BtnRaid.transform, "lockicon").gameObject.SetActive(false);
        BtnRaid.GetComponent<BoxCollider>().enabled = true;
        // The prefab path comes from the dungeon's RaidHomeButton. If no prefab is found, the
        // button stays unlocked with no animation child.
        Object prefabObject = TGLoader.Load("UI/UI_new/HomeAni/" + dungeon.RaidHomeButton, "prf");
        if(prefabObject != null)
        {
            GameObject createGo = Instantiate(prefabObject) as GameObject;
            // The RaidBtn_ prefix is what the loops here and in LockRaidButton use to find this
            // child again.
            createGo.name = ("RaidBtn_" + dungeon.RaidHomeButton);
            createGo.transform.parent = BtnRaid.transform;
            createGo.transform.localScale = Vector3.one;
            createGo.transform.localPosition = Vector3.zero;

        }
    }

    private void LockRaidButton()
    {
        // The reverse of the unlock path: the lock icon goes on, the collider goes off so taps no
        // longer register, and every RaidBtn_ animation child is removed.
        TGUtil.GetChild(BtnRaid.transform, "lockicon").gameObject.SetActive(true);
        BtnRaid.GetComponent<BoxCollider>().enabled = false;

        for (int childCount = 0; childCount < BtnRaid.transform.childCount; ++childCount)
        {
            Transform child = BtnRaid.transform.GetChild(childCount);
            if (child.name.Contains("RaidBtn_"))
            {
                Destroy(child.gameObject);
            }
        }
    }

    public void AchievementsCntSet()
    {
        // The null test goes through Unity's operator because Instance is typed TGUIHome, so a
        // destroyed home screen skips all counting.
        if (Instance != null)
        {
            GameObject noticeGo = TGUtil.GetChild(BtnAchievement.transform, "notice");
            int badgeCount = 0;

            // The per-category counters on TGAchievement are zeroed and rebuilt here, so after
            // this call they add up to the badge total.
            TGAchievement.Instance.EventCnt = 0;
            TGAchievement.Instance.AchievementCnt = 0;
            TGAchievement.Instance.DailyCnt = 0;
            TGAchievement.Instance.WeeklyCnt = 0;

            foreach (TGAchievement.Achievement achieve in TGAchievement.Instance.Achievements.Values)
            {
                TGAchievementsTable.Achievement achievementTable = TGAchievementsTable.Instance.GetAchievement(achieve.MissionID);
                // An achievement counts when its condition is cleared but it is not yet complete,
                // and it either has no parent (-1) or its parent is also cleared. The daily and
                // weekly loops below skip the parent test.
                if (TGAchievement.isClearCheck(achievementTable) && !achieve.Complete)
                {
                    if (achievementTable.ParentMission == -1 || TGAchievement.isClearCheck(TGAchievementsTable.Instance.GetAchievement(achievementTable.ParentMission)))
                    {
                        badgeCount++;
						TGAchievement.Instance.AchievementCnt++;
                    }
                }
            }


            // Event missions count only while ShowEventMission is set.
            if (TGAchievement.Instance.ShowEventMission)
            {
                foreach (TGAchievement.Achievement achieve in TGAchievement.Instance.EventMissions.Values)
                {
                    TGAchievementsTable.Achievement achievementTable = TGAchievementsTable.Instance.GetAchievement(achieve.MissionID);
                    if (TGAchievement.isClearCheck(achievementTable) && !achieve.Complete)
                    {
                        if (achievementTable.ParentMission == -1 || TGAchievement.isClearCheck(TGAchievementsTable.Instance.GetAchievement(achievementTable.ParentMission)))
                        {
                            badgeCount++;
							TGAchievement.Instance.EventCnt++;
                        }
                    }
                }
            }

            foreach (TGAchievement.DailyMission achieve in TGAchievement.Instance.DailyMissions.Values)
            {
                TGAchievementsTable.Achievement achievementTable = TGAchievementsTable.Instance.GetAchievement(achieve.MissionID);
                if (TGAchievement.isClearCheck(achievementTable) && !achieve.Complete)
                {
                    badgeCount++;
					TGAchievement.Instance.DailyCnt++;
                }
            }

            foreach (TGAchievement.WeeklyMission achieve in TGAchievement.Instance.WeeklyMissions.Values)
            {
                TGAchievementsTable.Achievement achievementTable = TGAchievementsTable.Instance.GetAchievement(achieve.MissionID);
                if (TGAchievement.isClearCheck(achievementTable) && !achieve.Complete)
                {
                    badgeCount++;
					TGAchievement.Instance.WeeklyCnt++;
                }
            }

            // The badge shows the sum over all categories; for example, 2 achievements and 1 daily
            // mission give 3, formatted by NoticeText.
            if (badgeCount > 0)
            {
                noticeGo.SetActive(true);
                UILabel label = noticeGo.GetComponentInChildren<UILabel>(true);
                label.text = TGUtil.NoticeText(badgeCount);
            }
            else
            {
                noticeGo.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 선물 UI 출력
    /// </summary>
    private void OnGift()
    {
        TGWndOpenHelper.Instance.ShowGift(gameObject);
    }
    #region 도전과제
    /// <summary>
    /// 도전 과제 출력
    /// </summary>
    private void OnAchievements()
    {
        // Mission lists are fetched before the window opens, so it shows current daily and weekly
        // data.
        TGWWW.Instance.RequestHttp(new TGPacketGetMissions(), OnResponseGetMissions, true);
    }

    private void OnResponseGetMissions(bool Success, LitJson.JsonData InJsonData)
    {
        if (Success)
        {
            // Each list is replaced only if the reply carries it. A failed request opens nothing.
            if (InJsonData.HasValue("weeklymission"))
            {
                TGAchievement.Instance.SetWeeklyMissions((string)InJsonData["weeklymission"]);
            }
            if (InJsonData.HasValue("dailymission"))
            {
                TGAchievement.Instance.SetDailyMissions((string)InJsonData["dailymission"]);
            }

            TGScreenTransition.Instance.StartTransition(TGWndOpenHelper.Instance.ShowAchievements);
        }
    }
    #endregion


    /// <summary>
    /// 캐릭터가 터치 되었을 때
    /// </summary>
    private void TouchHeroProcedure(int normalindex)
    {
        // Stops a running dialog so only one bubble animates. Stopping by name works because
        // ShowDialog is always started by name.
        StopCoroutine    ( "ShowDialog" );

        TGHerodialogsTable.Dialog table = TGHerodialogsTable.Instance.GetDialog ( HomeCharacter.Table.Dialog );

        // Finds where the voice ID sits in the voices list and shows the touch line at the same
        // position. An unknown ID (FindIndex gives -1) falls back to the first line.
        int index       = table.voices.FindIndex(i => i == normalindex);
        if (index < 0)
        {
            index = 0;
        }
        string text     = table.Touchs[index];
        StartCoroutine  ( "ShowDialog", Localization.Get ( text ) );
    }

    /// <summary>
    /// 터치 애니메이션 우왕
    /// </summary>
    private IEnumerator TouchAnimation()
    {
        // Shrinks to 98% over 0.1 s using HeroAnim, then tweens back to full size.
        TweenScale.Begin(HeroImage.gameObject, 0.1f, new Vector3(0.98f, 0.98f, 0.98f)).animationCurve = HeroAnim;

        yield return TGUtil.GetWaitForSeconds(0.1f);

        TweenScale.Begin(HeroImage.gameObject, 0.1f, new Vector3(1.0f, 1.0f, 1.0f));
    }

    /// <summary>
    /// 캐릭터 일러스트가 클릭 될 때
    /// </summary>
    public void OnTouchHero()
    {
        StartCoroutine(TouchAnimation());

        // Integer Random.Range(0, 3) gives 0, 1 or 2 with equal chance. 0 plays one of the
        // character's own voices from range 3 to 7, 1 a friendship voice, and 2 a time-of-day
        // voice.
        int random = UnityEngine.Random.Range(0, 3);
        if (random == 0)
        {
            TouchMyVoice();
        }
        else
        {
            TouchVoice(random);
        }
    }

	private void TouchMyVoice ()
	{
		int i = TGSoundManager.Instance.GetRandomVoiceID(3, 7);
        TGSoundManager.Instance.PlayVoice(HomeCharacter.CharacterID, i);
	}

	private void TouchVoice ( int random)
	{
        if (random == 1)
        {
            // Takes the first condition whose Friendship threshold is above the hero's current
            // friendship, so list order decides the bracket. If no threshold is above it, nothing
            // plays.
            List<TGVoiceconditionTable.VoiceCondition.sFriendshipCondition> todückdies = TGVoiceconditionTable.Instance.MainVoiceCondition.FriendshipConditions;
            for (int i = 0; i < todückdies.Count; i++)
            {
                if (todückdies[i].Friendship > HeroSlot.CharacterInfo.FriendShip)
                {
                    int v = TGSoundManager.Instance.GetRandomVoiceID(todückdies[i].StartIndex, todückdies[i].EndIndex);
                    TGSoundManager.Instance.PlayVoice(HomeCharacter.CharacterID, v);
					break;
                }
            }
        }
        else if (random == 2)
        {
            List<TGVoiceconditionTable.VoiceCondition.sTimeCondition> timeconditions = TGVoiceconditionTable.Instance.MainVoiceCondition.TimeConditions;

            int i = 0;
            int v = 0;

            DateTime now = TGUtil.CurTime();
            for (; i < timeconditions.Count; i++)
            {
                // A window whose start hour is after its end hour wraps past midnight. With 22 to
                // 6, hours 22 and 23 pass the first test and hours 0 to 5 pass the second, while
                // hour 12 passes neither.
                if (timeconditions[i].StartDayTime > timeconditions[i].EndDayTime)
                {
                    // 밤 조건을 처리하기 위해서 종료 시간이 시작 시간보다 앞설 경우 특수처리한다.
                    if (timeconditions[i].StartDayTime <= now.Hour || timeconditions[i].EndDayTime > now.Hour)
                    {
                        v = TGSoundManager.Instance.GetRandomVoiceID(timeconditions[i].StartIndex, timeconditions[i].EndIndex);
                        break;
                    }
                }
                else if (timeconditions[i].StartDayTime <= now.Hour && timeconditions[i].EndDayTime > now.Hour)
                {
                    v = TGSoundManager.Instance.GetRandomVoiceID(timeconditions[i].StartIndex, timeconditions[i].EndIndex);
                    break;
                }
            }

            // If no window matches, v stays 0 and voice ID 0 is passed on.
            TGSoundManager.Instance.PlayVoice(HomeCharacter.CharacterID, v);
		}
	}

	/// <summary>
	/// 홈 화면이 다시 출력되면 호출되는 함수
	/// </summary>
	public void ShowHome()
	{
		Restore();
	}
    /// <summary>
    /// 복귀 함수 품
    /// </summary>
    public void Restore()
    {
        // Re-enters the home screen like Start but without loading or popups. An open TCP relay
        // connection is reset and closed.
        HomeRootActive(true);

        TGUITopBar.Instance.Show();
        
        StartCoroutine( Refresh() );
        
        if ( TGTCPRelay.Instance.IsConnected() )
        {
            TGRaidManager.Instance.ResetRaidInfoAndDisconnect ();
        }
    }

    public void OnBanner()
    {

    }

    /// <summary>
    /// 홈에 출력할 영웅을 고르고 일러스트를 갱신한다.
    /// </summary>
    private IEnumerator Refresh()
    {
        #region 히어로 세팅요!
        // Zero entries in PartyMembers are empty slots and are skipped.
        TGMasterInfos.PartyInfo curPartyInfo = TGMasterInfos.Instance.GetCurrentPartyInfo(false);
        List<long> MemberList = new List<long>();

		// 파티 멤버 목록을 모은다.
		if (curPartyInfo != null && curPartyInfo.PartyMembers != null)
		{
			for (int i = 0; i < curPartyInfo.PartyMembers.Length; i++)
			{
				if (curPartyInfo.PartyMembers[i] != 0)
				{
					MemberList.Add(curPartyInfo.PartyMembers[i]);
				}
			}
		}

        // With no party members, the routine ends before hero selection and before ending the
        // screen transition.
        if (MemberList.Count <= 0)
        {
            // 파티를 어처구니 없이 등록했다면?
            yield break;
        }

        #region 과연 원하는 영웅을 모실수 있을 것인가...오오오오오!!!!
        // 메인에 출력될 캐릭터를 가져오는 곳이다. 
        long HeroFixed = TGWndHeroSelect.GetUpdateHomeFixedHero();
        // A fixed hero ID of 0 means none was chosen, so a random party member is shown. Integer
        // Random.Range excludes Count, so every index it returns is valid.
        if (HeroFixed == 0)
        {
            HeroSlot        = TGHeroes.Instance.GetHero(MemberList[Random.Range(0, MemberList.Count)]);
        }
        else
        {
            HeroSlot        = TGHeroes.Instance.GetHero(HeroFixed);
        }

        // 배열이 비어있다면.... 첫번째 영웅을 뽑아오자.
        if (HeroSlot == null && TGHeroes.Instance.Heroes.Count > 0)
        {
            // If the chosen ID has no hero slot, the first owned hero is used.
            HeroSlot = TGHeroes.Instance.Heroes[0];
        }

        // 출력할 영웅이 없다면 ... 바로 빠져나오자.
        if (HeroSlot == null)
        {
            ExceptionLog.Log<TGUIHome>(ExceptionLog.LogType.OutofRange, this);
            yield break;
        }
        #endregion

        #region 컨텐츠 리프레쉬 요!
        // The illustration reloads only when the character object changed or the shown
        // illustration no longer matches the character's table index. Otherwise the image stays
        // and only the tail of this routine runs.
        if (HomeCharacter != HeroSlot.CharacterInfo ||
            (HomeCharacter != null && HomeCharacter.Table.Index != HeroImage.IDindex))
        {
            HomeCharacter                           = HeroSlot.CharacterInfo;

            TGCharprefabsTable.CharPrefab charprefab = TGCharprefabsTable.Instance.GetCharPrefab(HomeCharacter.Table.CharPrefab);
            TGCharprefabsTable.CharPrefab.sADV ADVTable    = charprefab.ADV;
            
            yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("ADV/Characters/" + ADVTable.Path, "tex", TGLoader.AssetType.VOLITILE));

            // Alpha is set to zero before the image is swapped, so the new art fades in over 0.5 s
            // regardless of time scale.
            HeroImage.alpha = 0.0f;
            TGUtil.SetIllustImage ( HeroImage, charprefab , TGADV.Facial.Normal , TGLoader.AssetType.VOLITILE , true );

            TweenAlpha.Begin(HeroImage.gameObject, 0.5f, 1f).ignoreTimeScale = true;
        }
        #endregion

        // Ends the transition, refreshes the top-bar resources and hides any dialog left over from
        // an earlier visit.
        TGScreenTransition.Instance.EndTransition   ();

        TGUITopBar.Instance.UpdateTopBarResources   ();
        
        HeroDialog.SetActive  ( false );
        StopCoroutine  ( "ShowDialog" );

        #endregion
    }

	#region MISC

    private IEnumerator ShowDialog(string InMsg)
    {
        // An empty message shows nothing.
        if( InMsg == string.Empty)
        {
            yield break;
        }

		GameObject LabelDialog			= TGUtil.GetChild ( HeroDialog.transform, "lbl_Text" );
		LabelDialog.GetComponent<UILabel>().text = InMsg;

		HeroDialog.SetActive ( true );
		HeroDialog.GetComponent<UISprite>().alpha = 0.0f;
		LabelDialog.GetComponent<UILabel>().alpha = 0.0f;

		// The fade-in takes 0.3 s while the 3 s hold is already running; then a 0.3 s fade-out and
		// hide follow, about 3.3 s in all. These tweens follow time scale, unlike the illustration
		// fade.
		TweenAlpha.Begin (	HeroDialog	, 0.3f, 1.0f ).ignoreTimeScale = false;
		TweenAlpha.Begin (	LabelDialog	, 0.3f, 1.0f ).ignoreTimeScale = false;

		yield return TGUtil.GetWaitForSeconds (	3.0f );

		TweenAlpha.Begin (	HeroDialog	, 0.3f, 0.0f ).ignoreTimeScale = false;
		TweenAlpha.Begin (	LabelDialog	, 0.3f, 0.0f ).ignoreTimeScale = false;
		
        yield return TGUtil.GetWaitForSeconds(0.3f);

        HeroDialog.SetActive	(false);
    }

    public void Hide()
    {
        // Hides the root and the top bar but leaves the field objects as they are;
        // HomeRootActive(false) toggles those as well.
        HomeRoot.SetActive              ( false );
        TGUITopBar.Instance.Hide        ();
    }

    private void OpenWorld()
    {
        Hide();
    }

    private void Update()
    {
        // The holy-tower countdown is refreshed every frame.
        UpdateHolyTowerInfo();
    }
    #endregion

    #region Press
    public void OnEdit()
    {
        // Most handlers in this region pass a window-opening method to StartTransition as a
        // callback instead of opening the window directly.
        TGScreenTransition.Instance.StartTransition(ShowMakeTeam);
    }   
    public void ShowMakeTeam()
    {
        TGWndHeroManage.Instance.Hide();
        TGWndOpenHelper.Instance.ShowMakeTeam(gameObject, TGWndMakeTeam.MakeTemMode.Normal);
    }

    public void OnHero()
    {
        TGScreenTransition.Instance.StartTransition(ShowHeroManage);
    }
    private void ShowHeroManage()
    {
        TGWndOpenHelper.Instance.ShowHeroManage(gameObject);
    }
    public void OnEquipment()
    {
        TGScreenTransition.Instance.StartTransition(ShowItemManageEquip);
    }
    private void ShowItemManageEquip()
    {
        TGWndOpenHelper.Instance.ShowItemManage(gameObject, TGWndItemManage.WndType.EquipMenu);
    }
    
	public void OnGacha()
	{
        TGMasterInfos.Instance.IsMercenaryCampGacha = false;
        // Clears IsMercenaryCampGacha first, then runs the scene change on TGSceneManager, whose
        // coroutine is not stopped when this home object is destroyed.
        TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_GACHA));
	}
    public void ShowGacha()
    {
        TGWndOpenHelper.Instance.ShowGacha(gameObject);
    }

	public void OnShop()
	{
        TGScreenTransition.Instance.StartTransition(ShowShop);
	}
	public void ShowShop()
	{
        TGWndOpenHelper.Instance.ShowShop(gameObject);
	}

	public void OnInventory()
	{
		TGScreenTransition.Instance.StartTransition(ShowItemManageBagage);
	}
	private void ShowItemManageBagage()
	{
		TGWndOpenHelper.Instance.ShowItemManage(gameObject, TGWndItemManage.WndType.BagageMenu);
	}
	
	private void OnFriend()
	{
		TGScreenTransition.Instance.StartTransition(ShowFrined);
	}
	private void ShowFrined()
	{
		TGWndOpenHelper.Instance.ShowFriendMenu();
	}

    #endregion

    #region Mode Change
    public void TransitionToWorld()
    {
        // Ignored while the home root is hidden.
        if (HomeRoot.activeSelf == false)
        {
            return;
        }

		TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.GotoWorld(true));
    }

    /// <summary>
    /// 레이드 버튼이 눌려졌을 때 출력되는 UI
    /// </summary>
    public void OnShowRaidUI()
    {
        // The lock icon's active state doubles as the raid lock flag, set by ResetRaidButton and
        // LockRaidButton.
        if(TGUtil.GetChild(BtnRaid.transform, "lockicon").gameObject.activeSelf)
        {
            return;
        }

        TGScreenTransition.Instance.StartTransition(TGWndOpenHelper.Instance.ShowRaidSelect);
    }

    public void OnShowBiographyUI()
    {
        TGScreenTransition.Instance.StartTransition(TGWndOpenHelper.Instance.ShowBiography);
    }

    public void OnShowEventDungeon()
    {
		TGScreenTransition.Instance.StartTransition(TGWndOpenHelper.Instance.ShowEventSelect);
    }

    public void OnShowSubQuest()
    {
        // Daily quest data is fetched and decrypted before the sub-quest window opens; if the
        // request fails, nothing opens.
        TGWWW.Instance.RequestHttp(new TGPacketGetDailyQuests(), OnResponseGetDailyQuests, true);
    }

	private void OnResponseGetDailyQuests (bool Success, LitJson.JsonData InJsonData)
	{
        if(Success)
        {
            if (InJsonData.HasValue("dailyquest"))
            {
                TGEventManager.Instance.DecryptDailyQuestInfos((string)InJsonData["dailyquest"]);
            }

            // The transition starts only after decryption, so the window reads the new quest data.
            TGScreenTransition.Instance.StartTransition(ShowSubQuest);
        }
	}

    private void ShowSubQuest()
    {
        TGWndOpenHelper.Instance.ShowSubQuestSelRegion(gameObject);
    }

    public void OnShowHolyTown()
    {
        StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_HOLYTOWN));
    }

    private void OnChat()
    {
        TGWndOpenHelper.Instance.ShowChat();
    }

    private void OnEventItemShop()
    {
		TGScreenTransition.Instance.StartTransition(() => { TGWndOpenHelper.Instance.ShowShopDetail(null, TGWndShopDetail.ShopType.EventItem); });
    }

    private void OnRecord()
    {

    }

    private void OnScenario()
    {
        TGWndOpenHelper.Instance.ShowScenario(gameObject);
    }

    private void OnMenu()
    {
		TGScreenTransition.Instance.StartTransition(ShowMenu);
    }
    private void ShowMenu()
    {
		TGWndOpenHelper.Instance.ShowMenu();
    }
    #endregion

    #region HolyTown
    void UpdateHolyTowerInfo()
    {
        // Runs only while the label is active. A missing holy tower hides the label, after which
        // this check skips all work until something shows the label again.
        if (LblHolyTower.gameObject.activeSelf)
        {
            TGHolyTownManager.HolyTownBuildingData curBuildingData = TGHolyTownManager.Instance.HolyTower;
            if (curBuildingData == null)
            {
                LblHolyTower.gameObject.SetActive(false);
                return;
            }

            // One production cycle lasts 1 / ProductionPerHour hours, so 15 minutes at 4 per hour.
            // With 10 minutes elapsed since ActionTime, the label shows 5 minutes left; at zero or
            // below it shows the UIUsable text as written.
            TimeSpan maxTime = TimeSpan.FromHours(1.0f / curBuildingData.Table.Production.ProductionPerHour);
            TimeSpan currentTime = TGUtil.CurTime() - curBuildingData.ActionTime;
            if ((maxTime - currentTime).Ticks > 0)
            {
                LblHolyTower.text = TGGlobal.GetRemainTime(maxTime - currentTime);
            }
            else
            {
                LblHolyTower.text = "UIUsable";
            }
        }

    }
    private void HolyTownAniActive()
    {
        // The button's tweens and fireworks run only while holy-town access is allowed.
        bool isHolytown = TGSceneManager.Instance.CanGoHolyTown();

        BtnHolyTown.GetComponentInChildren<TweenHeight>(true).enabled = isHolytown;
        BtnHolyTown.GetComponentInChildren<TweenWidth>().enabled = isHolytown;

        GameObject go = TGUtil.GetChild(BtnHolyTown.transform, "Fireworks");
        go.SetActive(isHolytown);
    }
    #endregion

    #region 기간 한정 상점 / 레이드
    public void LimitItemShopActive()
    {
        // Stops at the first limit-shop entry whose item is purchase-limited, has shop type 0 and
        // has not been bought up to MaxCount; for example, a count of 2 against a MaxCount of 3
        // qualifies.
        bool hasLimitItem = false;
        foreach (KeyValuePair<int, TGMasterInfos.cLimitShopInfo> limitInfo in TGMasterInfos.Instance.LimitShopInfo)
        {
            TGShopsTable.Item shopItem = TGShopsTable.Instance.GetItem(limitInfo.Value.index);
            if (shopItem.PurchaseLimit.isLimit && shopItem.ShopType == 0)
            {
                if (limitInfo.Value.count < limitInfo.Value.MaxCount)
                {
                    hasLimitItem = true;
                    break;
                }
            }
        }
    }

    private void RaidAniActive()
    {
        // The same tween toggle as the holy-town button, driven by raid access.
        bool isRaid = TGSceneManager.Instance.CanGoRaid();

        BtnRaid.GetComponentInChildren<TweenHeight>(true).enabled = isRaid;
        BtnRaid.GetComponentInChildren<TweenWidth>().enabled = isRaid;
    }
    #endregion

	#region 스페셜 이벤트
	private IEnumerator ShowEventReward ( LitJson.JsonData InJsonData )
	{
		// Shows one popup per event entry, in array order, each waiting for the previous one to
		// close.
		for ( var ga = 0; ga < InJsonData.Count; ga++ )
		{
			string Title = ( string )InJsonData[ga]["table"]["title"];
			string Msg = ( string )InJsonData[ga]["table"]["message"];
			List<string> Types = new List<string>();
			List<int> Values = new List<int>();
			List<int> Counts = new List<int>();

			// These loops have empty bodies and advance sp inside Add. They read reward1_type
			// through reward5_type, and likewise the values and counts, into three parallel lists
			// of five.
			for( int sp = 1 ; sp <= 5 ; Types.Add((string)InJsonData[ga]["table"]["reward" + (sp++).ToString() + "_type"]) ) ;
			for( int sp = 1 ; sp <= 5 ; Values.Add((int)InJsonData[ga]["table"]["reward" + (sp++).ToString() + "_value"]) );
			for( int sp = 1 ; sp <= 5 ; Counts.Add((int)InJsonData[ga]["table"]["reward" + (sp++).ToString() + "_count"]) );

			TGWndOpenHelper.Instance.ShowGuerrillaEvent ( Title, Msg, Types, Values, Counts );
			// Waits until the popup exists and has been closed; a null instance means it has not
			// been created yet.
			while (TGUIGuerrillaEvent.Instance == null  || TGUIGuerrillaEvent.Instance.IsActive() )
			{
				yield return new WaitForEndOfFrame();
			}
		}
        // Setting the flag releases the wait in EventRewardProcedure.
        IsGetEventReward = true;
	}

	private void OnResponseGetGuerrillaEvent ( bool Success, LitJson.JsonData RecvJsonData )
	{	
		if( gameObject == null ){
			return;
		}

		// A failed request, or a reply without "ret", takes the else branch.
		if( Success && (bool)RecvJsonData["ret"] )
		{
			// The events field is itself a JSON string, so it is parsed a second time into an
			// array.
			LitJson.JsonData GuerrillaEvent = LitJson.JsonMapper.ToObject ( (string)RecvJsonData["events"] );

			StartCoroutine ( ShowEventReward( GuerrillaEvent ) );
            // Gift info is requested again while the popups run.
            TGPostGift.Instance.RequestGiftInfo();
        }
        else
        {
            // With no popups to show, the flag is set at once so EventRewardProcedure can
            // continue.
            IsGetEventReward = true;
        }
	}
	#endregion

	#region 보상 프로세스

	public IEnumerator EventRewardProcedure ()
	{
		// The flag is reset first so a value left from an earlier visit cannot end the wait at
		// once. Either response path, or the end of ShowEventReward, sets it again.
		IsGetEventReward = false;
		OnCheckGuerrillaEvent ();
		while( !IsGetEventReward )
		{
			yield return new WaitForEndOfFrame ();
		}
	}
	
	private bool OnCheckGuerrillaEvent ()
	{
		// The result arrives only through OnResponseGetGuerrillaEvent; the returned value is
		// always false.
		TGWWW.Instance.RequestHttp ( new TGPacketGetGuerrillaEvent(), OnResponseGetGuerrillaEvent, true );
		return false;
	}

	/// <summary>
	/// Shows the reward.
	/// </summary>
	/// <param name="InPost">In post.</param>
	private void ShowReward( string InPost )
	{
		// Updates the stored login reward from the post string and, if that yields a reward, plays
		// the window's animation for its type.
		TGLoginReward.LoginReward reward = TGLoginReward.Instance.UpdateLoginReward ( InPost );		
		
		if ( reward != null )
		{	
			TGWndEventReward.Instance.OnClickAnimation ( reward.Type );
		}	
	}
	
	private void ShowNext( TGEnums.LoginEventType type )
	{
		// Advances the chain Start → Daily → Event. Each step moves the window on, then checks the
		// next kind: if that kind has a pending reward, its UI is created; otherwise the method
		// calls itself for the next kind. Event ends the chain, and nothing happens without the
		// reward window.
		if ( TGWndEventReward.Instance != null )
		{
			switch( type ) {
				case TGEnums.LoginEventType.Start: // 첫 로그인 보상
					TGWndEventReward.Instance.OnForceNext(type);
					if ( !OnCheckDailyReward () )
					{
						ShowNext( TGEnums.LoginEventType.Daily );
					}
					break;
				case TGEnums.LoginEventType.Daily: // 매일매일 보상
					TGWndEventReward.Instance.OnForceNext(type);
					if ( !OnCheckEventReward () )
					{
						ShowNext( TGEnums.LoginEventType.Event );
					}
					break;
				case TGEnums.LoginEventType.Event:  // 주간 로그인 보상
					TGWndEventReward.Instance.OnForceNext(type);
					break;
				default:
					break;
			}
		}
	}
	
	private void ErrorPopup()
	{
		if ( TGUIMsg.Instance != null )
		{
			TGUIMsg.Instance.ShowMsg ( string.Empty, Localization.Get ( "UIMsgloginrewardError" ), TGUIMsg.MsgType.OK );
		}
	}
	
	private void OnResponseLoginRewardStart ( bool Success, LitJson.JsonData RecvJsonData )
	{
		// LoginProcess records which step replied (1 for start, 2 for daily, 3 for event). The
		// branch follows the reply's ret flag: on success, gift info is refreshed and the reward
		// applied; on failure, an error shows and the chain advances. IsRewaded is cleared in both
		// cases.
		LoginProcess					= 1;
		if ( (bool)RecvJsonData["ret"] )
		{
			TGPostGift.Instance.RequestGiftInfo();
			ShowReward				 ( ( string )RecvJsonData["login_reward"] );
		}
		else
		{
			ErrorPopup();
			ShowNext ( TGEnums.LoginEventType.Start );
		}
		ReturnRewardState();
	}
	
	private void OnResponseLoginRewardDaily ( bool Success, LitJson.JsonData RecvJsonData )
	{
		// Same flow as the start handler, for the daily step.
		LoginProcess					= 2;
		if ( (bool)RecvJsonData["ret"] )
		{
			TGPostGift.Instance.RequestGiftInfo();
			ShowReward				 ( ( string )RecvJsonData["login_reward"] );
		}
		else
		{
			ErrorPopup();
			ShowNext ( TGEnums.LoginEventType.Daily );
		}
		ReturnRewardState();
	}
	
	private void OnResponseLoginRewardEvent ( bool Success, LitJson.JsonData RecvJsonData )
	{
		// Same flow as the start handler, for the event step; a failure here ends the chain.
		LoginProcess					= 3;
		if ( (bool)RecvJsonData["ret"] )
		{
			TGPostGift.Instance.RequestGiftInfo();
			ShowReward				 ( ( string )RecvJsonData["login_reward"] );
		}
		else
		{
			ErrorPopup();
			ShowNext ( TGEnums.LoginEventType.Event );
		}
		ReturnRewardState();
	}
	
	private void ReturnRewardState ()
	{
		if ( TGWndEventReward.Instance != null )
		{
			TGWndEventReward.Instance.IsRewaded = false;
		}
	}
	
	public IEnumerator LoginRewardProcedure()
	{
		// Stops at the first kind with a pending reward, whose check creates its window. The later
		// kinds are reached through ShowNext after that reward is handled. With nothing pending,
		// the reward window is cleared if it exists.
		if( OnCheckSecReward() ) yield break;  // 첫 로그인 보상 체크
		if( OnCheckDailyReward() ) yield break;// 매일 보상 체크
		if( OnCheckEventReward() ) yield break;// 주간 로그인 보상 체크
		if ( TGWndEventReward.Instance != null )
			TGWndEventReward.Instance.Clear();
	}
	
	private void CreateRewardUI ( TGEnums.LoginEventType type )
	{
        TGWndOpenHelper.Instance.ShowAttendanceReward(type);
	}

	/// <summary>
	/// 첫 방문자보상 보상 받기
	/// </summary>
	public void OnNetSecReward()
	{
		// Sends the ID of the stored reward of this type; the reply goes to the handler for the
		// same type.
		TGLoginReward.LoginReward reward = TGLoginReward.Instance.GetLoginRewardByType ( TGEnums.LoginEventType.Start );
		TGWWW.Instance.RequestHttp ( new TGPacketGetLoginReward ( reward.ID ), OnResponseLoginRewardStart, true );
	}
	
	/// <summary>
	/// 데일리 출석 보상 요청
	/// </summary>
	public void OnNetDailyReward()
	{
		TGLoginReward.LoginReward reward = TGLoginReward.Instance.GetLoginRewardByType ( TGEnums.LoginEventType.Daily );
		TGWWW.Instance.RequestHttp ( new TGPacketGetLoginReward ( reward.ID ), OnResponseLoginRewardDaily, true );
	}
	
	/// <summary>
	/// 이벤트 주간 보상 요청
	/// </summary>
	public void OnNetEventReward()
	{
		TGLoginReward.LoginReward reward = TGLoginReward.Instance.GetLoginRewardByType ( TGEnums.LoginEventType.Event );
		TGWWW.Instance.RequestHttp ( new TGPacketGetLoginReward ( reward.ID ), OnResponseLoginRewardEvent, true );
	}
	
	private bool OnCheckSecReward()
	{
		// A reward is pending when LastTime falls on a different calendar date from now. Day,
		// month and year are all compared, so the same day number in another month still counts as
		// new.
		DateTime currentTime 					= TGUtil.CurTime();
		TGLoginReward.LoginReward tempSecData	= TGLoginReward.Instance.GetLoginRewardByType ( TGEnums.LoginEventType.Start );

		if ( tempSecData != null )
		{
			// LoginProcess is reset to 0 whenever stored data of this type exists.
			LoginProcess							= 0;
			
			if ( tempSecData.LastTime.Day != currentTime.Day || tempSecData.LastTime.Month != currentTime.Month || tempSecData.LastTime.Year != currentTime.Year )
			{
				// No popup when the table entry is null or the reward day already equals the
				// table's reward count. With 7 rewards, day 7 means all have been claimed, while
				// day 3 shows the popup.
				TGLoginReward.LoginRewardTable table		= TGLoginReward.Instance.LoginRewardsDict[tempSecData.Type];
				if ( table == null )
				{
					return false;
				}

                if (table.Rewards.Count == TGWndEventReward.GetRewardDay(tempSecData.Reward))
				{
					return false;
				}

				CreateRewardUI ( TGEnums.LoginEventType.Start );
				return true;
			}
		}
		return false;
	}
	
	private bool OnCheckDailyReward()
	{
		// Same rule as OnCheckSecReward, applied to the daily attendance reward.
		DateTime currentTime 					= TGUtil.CurTime();
		TGLoginReward.LoginReward tempDailyData	= TGLoginReward.Instance.GetLoginRewardByType ( TGEnums.LoginEventType.Daily );
		if ( tempDailyData != null )
		{
			LoginProcess							= 0;
			
			if ( tempDailyData.LastTime.Day != currentTime.Day || tempDailyData.LastTime.Month != currentTime.Month || tempDailyData.LastTime.Year != currentTime.Year )
			{
				TGLoginReward.LoginRewardTable table		= TGLoginReward.Instance.LoginRewardsDict[tempDailyData.Type];
				if ( table == null )
				{
					return false;
				}
				
                if (table.Rewards.Count == TGWndEventReward.GetRewardDay(tempDailyData.Reward))
				{
					return false;
				}
				
				CreateRewardUI ( TGEnums.LoginEventType.Daily );
				return true;
			}
		}
		return false;
	}
	
	private bool OnCheckEventReward()
	{
		// Same rule as OnCheckSecReward, applied to the event reward.
		DateTime currentTime 					= TGUtil.CurTime();
		TGLoginReward.LoginReward tempEventData	= TGLoginReward.Instance.GetLoginRewardByType ( TGEnums.LoginEventType.Event );
		if ( tempEventData != null )
		{
			LoginProcess							= 0;
			
            if (tempEventData.LastTime.Day != currentTime.Day || tempEventData.LastTime.Month != currentTime.Month
                || tempEventData.LastTime.Year != currentTime.Year)
			{
				TGLoginReward.LoginRewardTable table		= TGLoginReward.Instance.LoginRewardsDict[tempEventData.Type];
				if ( table == null )
				{
					return false;
				}
				
                if (table.Rewards.Count == TGWndEventReward.GetRewardDay(tempEventData.Reward))
				{
					return false;
				}
				
				CreateRewardUI ( TGEnums.LoginEventType.Event );
				return true;
			}
		}
		return false;
	}
    #endregion

    #region 도움용 신성력 얻기 작업
    public IEnumerator GetHelpGodStoneProcedure()
    {
        // LoginProcess is shared with the login reward handlers, which set it to 1, 2 or 3. It is
        // reset here so the wait below ends only on this request's reply.
        LoginProcess = 0;
        TGWWW.Instance.RequestHttp(new TGPacketGetHelpGodStone(), OnRecvHelpGodStone, true);
        // Blocks until OnRecvHelpGodStone sets LoginProcess to 1. That callback sets it on every
        // reply, and a failed or empty reply leaves GetGodStoneCount at 0.
        while (LoginProcess == 0) { yield return null; }

        if (GetGodStoneCount > 0)
        {
            // For example, a server total of 150 against 120 stored gives 30. The message argument
            // is that count divided by the Summoned constant from the economy table.
            TGWndOpenHelper.Instance.ShowGetItem(4, GetGodStoneCount, Localization.Format("UIMsgHelFriend", GetGodStoneCount / TGEconomyconstsTable.Instance.MainConsts.GodStone.Getting.Summoned));
        }

		// Yields a single frame when the item window is missing or showing; it does not wait for
		// the window to close.
		if(TGUIWndGetItem.Instance == null || TGUIWndGetItem.Instance.IsShow())
			yield return null;	
    }

    private void OnRecvHelpGodStone(bool success, LitJson.JsonData Recv)
    {
        if (success && Recv.HasValue("godstone"))
        {
            int newValue = (int)Recv["godstone"];
            LoginProcess = 1;
            // The difference is taken before MasterGodStone is overwritten.
            GetGodStoneCount = newValue - TGMasterInfos.Instance.MasterGodStone;
            TGMasterInfos.Instance.MasterGodStone = newValue;

            TGMasterInfos.Instance.SetCurrentEvent((string)Recv["events"]);
        }
        else
        {
            GetGodStoneCount = 0;
            LoginProcess = 1;
        }
    }
    #endregion

    #region Released Property
    static public TGUIHome Instance
    {
        // Returns null once the weak reference has no target. Because the result is typed
        // TGUIHome, callers comparing it with null also get Unity's destroyed-object check.
        get { return (TGUIHome)s_Instance.Target; }
    }
    #endregion
}
