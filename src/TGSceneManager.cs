using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// Scene controller: knows the current and previous scene, runs every transition (listeners of
/// OnSceneChangeStart first, then the loading screen, then the engine's SceneManager.LoadScene of
/// the scene's name) and holds what lives across scenes (the UI camera and main UI, the camera
/// zoom, the cinematic flag). It sits in the init scene, which shows the title (TG_START), and
/// survives scene loads.
/// </summary>
public class TGSceneManager : MonoBehaviour
{
	/// <summary>
	/// The game's scenes. The order counts: the scenes up to TG_TUTORIAL come before the game
	/// proper (TGQuestProcedure waits for a scene past TG_TUTORIAL).
	/// </summary>
	public enum TGScene
	{
		TG_INIT,
		TG_START,
		TG_TUTORIAL,
		TG_HOME,
		TG_TOWN,
		TG_FIELD,
		TG_DUNGEONFIELD,
		TG_MASSIVEDUNGEONFIELD,
		TG_BATTLE,
		TG_RAID,
		TG_ARENA,
		TG_GACHA,
		TG_HOLYTOWN,
	}

	public delegate void SceneChangeCallback(TGScene InScene);

	/// <summary>
	/// Told the scene a transition goes to, before it starts.
	/// </summary>
	public static event SceneChangeCallback OnSceneChangeStart;

	static TGSceneManager s_Instance;

	public static TGSceneManager Instance
	{
		get { return s_Instance; }
	}

	Camera m_UICamera;

	/// <summary>
	/// The UI camera: the camera under this object unless one is set.
	/// </summary>
	public Camera UICamera
	{
		get
		{
			if (m_UICamera == null)
				m_UICamera = GetComponentInChildren<Camera>(true);
			return m_UICamera;
		}
		set { m_UICamera = value; }
	}

	public GameObject MainUI;

	[System.NonSerialized] public TGScene PrevScene = TGScene.TG_INIT;
	[System.NonSerialized] public bool NowChangingScene;
	[System.NonSerialized] public bool IsCinematicMode;
	[System.NonSerialized] public bool HasBackHomeRoutine;
	/// <summary>
	/// Camera distance of the world scenes: the player's last zoom (TGDraggableCamera keeps it in
	/// PlayerPrefs), at first the middle of the zoom range.
	/// </summary>
	[System.NonSerialized] public float ZoomValue;

	// The init scene that holds this object shows the title.
	TGScene CurrentScene = TGScene.TG_START;
	TGScene ReservationScene = TGScene.TG_START;

	void Awake()
	{
		s_Instance = this;
		DontDestroyOnLoad(gameObject);

		ZoomValue = PlayerPrefs.GetFloat("ZoomValue", (TGGlobal.PerspectiveZoomSizeMin + TGGlobal.PerspectiveZoomSizeMax) / 2f);
	}

	void OnDestroy()
	{
		if (s_Instance == this)
			s_Instance = null;
	}

	public TGScene GetCurrentScene()
	{
		return CurrentScene;
	}

	/// <summary>
	/// The scene a transition under way goes to; the current scene when none is under way.
	/// </summary>
	public TGScene GetReservationScene()
	{
		return ReservationScene;
	}

	/// <summary>
	/// Engine scene name of a scene: TG_MASSIVEDUNGEONFIELD is "TGMDungeonField", the others
	/// "TG" and their name, e.g. "TGHolyTown".
	/// </summary>
	public static string GetSceneName(TGScene InScene)
	{
		switch (InScene)
		{
			case TGScene.TG_INIT: return "TGInit";
			case TGScene.TG_START: return "TGStart";
			case TGScene.TG_TUTORIAL: return "TGTutorial";
			case TGScene.TG_HOME: return "TGHome";
			case TGScene.TG_TOWN: return "TGTown";
			case TGScene.TG_FIELD: return "TGField";
			case TGScene.TG_DUNGEONFIELD: return "TGDungeonField";
			case TGScene.TG_MASSIVEDUNGEONFIELD: return "TGMDungeonField";
			case TGScene.TG_BATTLE: return "TGBattle";
			case TGScene.TG_RAID: return "TGRaid";
			case TGScene.TG_ARENA: return "TGArena";
			case TGScene.TG_GACHA: return "TGGacha";
			default: return "TGHolyTown";
		}
	}

	/// <summary>
	/// Goes to InScene. A transition already under way wins: this one is dropped. The transition
	/// runs on this object, so it finishes when the object that started it goes with the old
	/// scene.
	/// </summary>
	public IEnumerator StartSceneTransition(TGScene InScene)
	{
		yield return StartCoroutine(SceneTransitionRoutine(InScene));
	}

	IEnumerator SceneTransitionRoutine(TGScene InScene)
	{
		if (NowChangingScene)
			yield break;

		NowChangingScene = true;
		ReservationScene = InScene;

		if (OnSceneChangeStart != null)
			OnSceneChangeStart(InScene);

		HideMainUI();
		if (TGUIWndScrLoading.Instance != null)
			yield return StartCoroutine(TGUIWndScrLoading.Instance.Show(InScene));

		PrevScene = CurrentScene;
		CurrentScene = InScene;

		ResetReources();
		SceneManager.LoadScene(GetSceneName(InScene));

		// The engine loads the scene at the end of this frame.
		yield return null;

		NowChangingScene = false;
		ShowMainUI();
	}

	/// <summary>
	/// The first scene after sign-in: home.
	/// </summary>
	public IEnumerator GotoFirstScene()
	{
		yield return StartCoroutine(StartSceneTransition(TGScene.TG_HOME));
	}

	/// <summary>
	/// Back to where the player stands in the world: the dungeon (massive or not) it is in, else
	/// its town, else its field. With InFromFriendTown the visit of a friend's holy town ends
	/// first.
	/// </summary>
	public IEnumerator GotoWorld(bool InFromFriendTown = false)
	{
		if (InFromFriendTown && TGHolyTownManager.Instance != null && TGHolyTownManager.Instance.IsFriendTown())
			TGHolyTownManager.Instance.ResetFriendTownInfo();

		TGScene scene = TGScene.TG_FIELD;
		if (TGMasterLocationInfo.Instance.IsInDungeonField)
		{
			TGDungeonsTable.Dungeon dungeon = TGDungeonsTable.Instance.GetDungeon(TGMasterLocationInfo.Instance.DungeonID);
			scene = (dungeon != null && dungeon.isMassive) ? TGScene.TG_MASSIVEDUNGEONFIELD : TGScene.TG_DUNGEONFIELD;
		}
		else if (TGMasterLocationInfo.Instance.IsInTown)
		{
			scene = TGScene.TG_TOWN;
		}

		yield return StartCoroutine(StartSceneTransition(scene));
	}

	/// <summary>
	/// Leaves a friend's holy town for home (a screen transition callback).
	/// </summary>
	public void ComebackFriendUI()
	{
		if (TGHolyTownManager.Instance != null)
			TGHolyTownManager.Instance.ResetFriendTownInfo();

		StartCoroutine(StartSceneTransition(TGScene.TG_HOME));
	}

	/// <summary>
	/// Ends the session and starts the game over from the init scene: this object, which holds
	/// the game's managers, goes with it. InByUser: the player asked for it (else the server or a
	/// setting did).
	/// </summary>
	public void OnLogout(bool InByUser = false)
	{
		OnSceneChangeStart = null;
		NowChangingScene = false;
		CurrentScene = TGScene.TG_INIT;
		ReservationScene = TGScene.TG_INIT;

		Destroy(gameObject);
		SceneManager.LoadScene(GetSceneName(TGScene.TG_INIT));
	}

	public bool CanGoHome()
	{
		return NowChangingScene == false && IsCinematicMode == false;
	}

	/// <summary>
	/// Raids open at master level TGGlobal.RaidOpenLevel.
	/// </summary>
	public bool CanGoRaid()
	{
		return TGMasterInfos.Instance.MasterLevel >= TGGlobal.RaidOpenLevel;
	}

	/// <summary>
	/// The holy town opens when the main scenario quest reaches TGGlobal.IsHolyTownActive.
	/// </summary>
	public bool CanGoHolyTown()
	{
		TGQuest quest = TGEventManager.Instance.GetQuest(TGEventManager.DefaultSenarioQuestIndex);
		return quest != null && quest.CheckIsBiggerThan(TGGlobal.IsHolyTownActive);
	}

	/// <summary>
	/// Drops the assets the scene before loaded for itself.
	/// </summary>
	public void ResetReources()
	{
		TGLoader.UnloadVolitile();
	}

	public void ShowMainUI()
	{
		if (MainUI != null)
			MainUI.SetActive(true);
	}

	public void HideMainUI()
	{
		if (MainUI != null)
			MainUI.SetActive(false);
	}

	/// <summary>
	/// Puts InObject under the UI camera, keeping its local position, rotation and scale.
	/// </summary>
	public void AttachToUICamera(GameObject InObject)
	{
		if (InObject == null || UICamera == null)
			return;

		Vector3 position = InObject.transform.localPosition;
		Quaternion rotation = InObject.transform.localRotation;
		Vector3 scale = InObject.transform.localScale;

		InObject.transform.parent = UICamera.transform;
		InObject.transform.localPosition = position;
		InObject.transform.localRotation = rotation;
		InObject.transform.localScale = scale;
	}
}
