/*
 * Runs the game's scripted tutorials as Unity coroutines on one MonoBehaviour. Most public entry
 * points call StopAllCoroutinesEX and then start a routine by name; Step1StopTutorial and
 * RaidOpenProcedure stop only their own routine. Each routine waits for scenes and windows, shows
 * the narrator overlay through ActiveNarrator, and walks numbered steps that share the static
 * TutoStep counter. StepEventCallback calls OnTutoGotoNext to add one, and a while(TutoStep == n)
 * loop waits for that. Quest stages are finished in ascending order through
 * quest.TutorialProgress, so a restarted routine skips stages already passed.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class TGQuestProcedure : MonoBehaviour
{
	/// <summary>
	/// Built in Awake from this object and the method name OnTutoGotoNext, so whenever it is
	/// invoked TutoStep rises by one. Every step loop in this class that receives it depends on
	/// that increment to exit.
	/// </summary>
	private EventDelegate StepEventCallback;
	/// <summary>
	/// Narrator overlay created by ActiveNarrator and reused across calls. Routines destroy it when
	/// they end, and the item gacha step also nulls it so the next ActiveNarrator(true)
	/// instantiates a fresh copy.
	/// </summary>
	private GameObject TutoWizet;
	/// <summary>
	/// Shared step counter for every routine. A routine sets it to the step it is about to show,
	/// hands StepEventCallback to the narrator, then spins in while(TutoStep == n) until the
	/// counter moves. Because it is public and static, code outside this class can also move a
	/// routine on.
	/// </summary>
	public static int TutoStep = 0;

	[System.NonSerialized][HideInInspector]
	public static bool isRunning = false;

	[System.NonSerialized][HideInInspector]
	public static bool isRaidOpenRunning = false;

	/// <summary>
	/// Last argument of the long SetTutoData overload. Most steps pass Click; only the skill-button
	/// hold step in the battle tutorial passes All.
	/// </summary>
	public enum TouchType : int
	{
		Click = 0,
		Hold = 1,
		All = 2,
	};

	/// <summary>
	/// Loaded from the TutorialSKIP preference in Awake and set by the town-entry choice dialog.
	/// When true, the battle tutorial only fills the ultimate gauge, and GachaFormationTutorial
	/// picks the shortened routine. That routine deletes the preference and clears this flag when
	/// it reaches progress 3000.
	/// </summary>
	public static bool isSKIP = false;

	#region Singleton
	/// <summary>
	/// Returns null until Awake has stored this component, and also once the weak reference no
	/// longer holds an object, so callers have to check it.
	/// </summary>
	public static 	TGQuestProcedure 	Instance { get { return s_Instance.Target as TGQuestProcedure; } }
	private static System.WeakReference s_Instance = new System.WeakReference(null);

	void Awake ()
	{
		s_Instance.Target = this;

		// EventDelegate binds by method name, so renaming OnTutoGotoNext would leave every step
		// loop in this class waiting forever.
		StepEventCallback = new EventDelegate(this, "OnTutoGotoNext");
		// Tutorial SKIP Check
		if (PlayerPrefs.HasKey("TutorialSKIP")) {
			// Boolean.Parse ignores case, so the "TRUE" and "FALSE" strings written by the
			// town-entry dialog read back as true and false. Any other stored text would make
			// Parse throw here.
			isSKIP = Boolean.Parse(PlayerPrefs.GetString("TutorialSKIP"));
		}
	}

	protected void Update ()
	{

		// Checked every frame. While the start screen object and the narrator both exist, any
		// running tutorial is cancelled and the overlay destroyed. A tutorial begun before a
		// return to the start screen therefore cannot keep running on top of it.
		if(TGStart.Instance && TGUIWizTutorialNarrator.Instance && TutoWizet != null){
			StopAllCoroutinesEX();
			if(TutoWizet != null){
				Destroy(TutoWizet);
			}
		}		
			
	}
	#endregion

	/// <summary>
	/// Clears both running flags and stops every coroutine started on this component, including
	/// RaidOpenProcedureRoutine and Step1StopTutorialRoutine. Coroutines started on TGEventManager,
	/// such as the condition finishers yielded on below, keep running.
	/// </summary>
	public void StopAllCoroutinesEX ()
	{
		isRunning = false;
		isRaidOpenRunning = false;

		StopAllCoroutines();
	}

	/// <summary>
	/// Target of StepEventCallback. Each call lets the current while(TutoStep == n) loop exit.
	/// </summary>
	private void OnTutoGotoNext ()
	{
		TutoStep ++;
	}

	/// <summary>
	/// Response-shaped variant that advances only when the request succeeded. A failed response
	/// leaves the step loop waiting.
	/// </summary>
	private void OnTutoGotoNextPacket (bool Success, JsonData Recv)
	{
		if(Success)
			TutoStep ++;
	}

	#region Tutorial
	/// <summary>
	/// Shows or hides the narrator overlay. With isActive true, it loads the prefab asynchronously
	/// if no narrator exists yet, instantiates it once under the UI camera, resets its data and
	/// covers the screen with a half-transparent block texture. isStartEffect adds an entrance of a
	/// 2 s pause, then staggered fades, about 2.9 s plus a few frames in all. The wait ring stays
	/// up for the whole call.
	/// </summary>
	private IEnumerator ActiveNarrator (bool isActive, bool isStartEffect = false)
	{
		TGWaitRing.Instance.Show(string.Empty, false);
		
		if(isActive)
		{
			if(TGUIWizTutorialNarrator.Instance == null) {
				// The async load is awaited only when no narrator instance exists, so the
				// synchronous Load below can then instantiate the prefab.
				yield return StartCoroutine(TGLoader.LoadAsync("UI/UIWiz_TutorialNarrator", "prf", TGLoader.AssetType.PERMANENT));
			}
			
			if(TutoWizet == null) {
				// Instantiated only when no copy is held, then given unit scale at the camera's
				// origin so its layout matches the UI root.
				TutoWizet = Instantiate(TGLoader.Load("UI/UIWiz_TutorialNarrator", "prf")) as GameObject;
				TutoWizet.transform.parent = TGSceneManager.Instance.UICamera.transform;
				TutoWizet.transform.localScale = Vector3.one;
				TutoWizet.transform.localPosition = Vector3.zero;
			}

			TGUIWizTutorialNarrator.Instance.InitTutoData();

			TGUIWizTutorialNarrator.Instance.AppearEffect.SetActive(isStartEffect);
			TGUIWizTutorialNarrator.Instance.TutoLabelBG.transform.gameObject.SetActive(false);
			TGUIWizTutorialNarrator.Instance.BlockTex.gameObject.SetActive(true);
			TGUIWizTutorialNarrator.Instance.BlockTex.alpha = 0.5f;
		}

		// With isActive false this block is all that runs. The overlay is deactivated, not
		// destroyed, so a later ActiveNarrator(true) can reactivate the same object.
		if(TGUIWizTutorialNarrator.Instance != null && TutoWizet != null)
		{
			TutoWizet.gameObject.SetActive(isActive);
		
			if(isStartEffect) 
			{

				// Centers the narrator and zeroes the alphas and hides the hand, so the tweens
				// below fade in from invisible.
				TGUIWizTutorialNarrator.Instance.SetNarratorPosition(Vector3.zero);
				TGUIWizTutorialNarrator.Instance.CharImg.alpha = 0;
				TGUIWizTutorialNarrator.Instance.TutoLabelBG.alpha = 0;
				TGUIWizTutorialNarrator.Instance.HandObject.SetActive(false);
				TGUIWizTutorialNarrator.Instance.label.alpha = 0;

				yield return TGUtil.GetWaitForSeconds(2.0f);
				yield return TGUtil.WaitForEndOfFrame;

				// TweenAlpha.Begin starts a fade and returns at once. The waits between calls
				// stagger the fades: character over 0.5 s, label 0.3 s later over 0.6 s,
				// background a frame after that, then 0.6 s for it to finish.
				TweenAlpha.Begin(TGUIWizTutorialNarrator.Instance.CharImg.gameObject, 0.5f, 1);
				yield return TGUtil.GetWaitForSeconds(0.3f);
				
				TweenAlpha.Begin(TGUIWizTutorialNarrator.Instance.label.gameObject, 0.6f, 1);
				yield return TGUtil.WaitForEndOfFrame;

				TweenAlpha.Begin(TGUIWizTutorialNarrator.Instance.TutoLabelBG.gameObject, 0.6f, 1);
				yield return TGUtil.WaitForEndOfFrame;
				yield return TGUtil.GetWaitForSeconds(0.6f);
				
			} 
			else
			{
				// Without the entrance effect, the character and label background are shown at
				// full opacity at once.
				TGUIWizTutorialNarrator.Instance.CharImg.alpha = 1;
				TGUIWizTutorialNarrator.Instance.TutoLabelBG.alpha = 1;
				TGUIWizTutorialNarrator.Instance.CharImg.alpha = 1;
			}
		}
		// Pairs with the Show at the top, on both the show and the hide paths.
		TGWaitRing.Instance.Hide();
	}


	public void TripStartTutorial (TGQuest quest)
	{
		// Cancels any running tutorial first, so a second call restarts TripStart instead of
		// running two copies side by side.
		StopAllCoroutinesEX();
		
		StartCoroutine("TripStart", quest);
	}

	private IEnumerator TripStart (TGQuest quest)
	{
		isRunning = true;

		// Without a loader in tutorial mode, the routine clears isRunning and ends; the other
		// routines open with the same check.
		if(TGLoader.Instance == null || !TGLoader.Instance.IsTutorial) {
			isRunning = false;
			yield break;
		}
		
		// Narration happens only from the home or start scene; from any other scene the routine
		// falls straight through to clearing isRunning.
		if(TGSceneManager.Instance.GetCurrentScene() == TGSceneManager.TGScene.TG_HOME ||TGSceneManager.Instance.GetCurrentScene() == TGSceneManager.TGScene.TG_START) {
			TGWaitRing.Instance.Show(string.Empty, false);
			
			// Waits for the home UI, the loading screen and any reward or item popup to be gone
			// before pointing, so no other window sits over the narrator.
			while(TGUIHome.Instance == null ||TGUIWndScrLoading.Instance.ImgRoot.activeSelf ) {
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			yield return TGUtil.WaitForEndOfFrame;

			while(TGWndEventReward.Instance && TGWndEventReward.Instance.isShow()) {
				yield return TGUtil.WaitForEndOfFrame;
			}

			while(TGUIWndGetItem.Instance && TGUIWndGetItem.Instance.IsShow()) {
				yield return TGUtil.WaitForEndOfFrame;
			}

			TGWaitRing.Instance.Hide();

			if(TGUIHome.Instance)
			{
				TutoStep = 0;
				yield return StartCoroutine(ActiveNarrator(true, true));

				// The offset (0,-10,0) is in narrator-local units. MultiplyVector turns it into a
				// world direction, so the hand sits 10 local units below the world button at any
				// overlay scale. StepEventCallback passed here is what raises TutoStep from 0 to 1
				// and ends the loop below.
				TGUIWizTutorialNarrator.Instance.SetTutoData(
					"UIMsgTutoTripStartfromHome",
					TGUIHome.Instance.BtnWorld.transform.position + TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,-10,0)),
					Vector3.zero, 100, StepEventCallback, null,
					TGUIWizTutorialNarrator.PointType.Hand, TGUIWizTutorialNarrator.Align.LeftTop,
					TouchType.Click);
				
				while(TutoStep == 0)
				{
					yield return TGUtil.GetWaitForSeconds(0);
				}

				yield return StartCoroutine(ActiveNarrator(false));

				// Mirrors a real press: the button is drawn pressed and TransitionToWorld is
				// called directly by the routine.
				TGUIHome.Instance.BtnWorld.state = UIButtonColor.State.Pressed;
				TGUIHome.Instance.TransitionToWorld();

				// Waits until TGUIHome.Instance evaluates as null, which keeps isRunning true
				// through the whole transition away from home.
				while(TGUIHome.Instance)
				{
					yield return TGUtil.GetWaitForSeconds(0);
				}
			}
			
		} 
		
		isRunning = false;
	}

	public void StartEnterWorldTutorial (TGQuest quest)
	{
		StopAllCoroutinesEX();
		
		StartCoroutine("StartEnterWorldTutorialRoutine", quest);
	}

	/// <summary>
	/// Introductory sequence of three narrator messages, then a tap on the world button. The wait
	/// ring is shown before the tutorial check.
	/// </summary>
	private IEnumerator StartEnterWorldTutorialRoutine (TGQuest quest)
	{
		isRunning = true;

		TGWaitRing.Instance.Show(string.Empty, false);
		
		if(TGLoader.Instance == null || !TGLoader.Instance.IsTutorial) {
			isRunning = false;
			yield break;
		}

		
		while(TGUIHome.Instance == null || TGUIWndScrLoading.Instance.ImgRoot.activeSelf) {
			yield return TGUtil.WaitForEndOfFrame;
		}
		
		yield return TGUtil.WaitForEndOfFrame;

		while(TGWndEventReward.Instance && TGWndEventReward.Instance.isShow()) {
			yield return TGUtil.WaitForEndOfFrame;
		}

		while(TGUIWndGetItem.Instance && TGUIWndGetItem.Instance.IsShow()) {
			yield return TGUtil.WaitForEndOfFrame;
		}
		
		TGWaitRing.Instance.Hide();
		
		yield return StartCoroutine(ActiveNarrator(true, true));

		TutoStep = 0;
		// The short overload takes only a message key and the callback. Each message moves
		// TutoStep one higher (0 to 1, 1 to 2, 2 to 3), which is why the loops test 0, 1 and 2 in
		// turn without resetting.
		TGUIWizTutorialNarrator.Instance.SetTutoData("UIMsgTutoIntroduce1", StepEventCallback);

		while(TutoStep == 0)
		{
			yield return null;
		}

		TGUIWizTutorialNarrator.Instance.SetTutoData("UIMsgTutoIntroduce2", StepEventCallback);
		
		while(TutoStep == 1)
		{
			yield return TGUtil.GetWaitForSeconds(0);
		}

		TGUIWizTutorialNarrator.Instance.SetTutoData("UIMsgTutoIntroduce3", StepEventCallback);

		while(TutoStep == 2)
		{
			yield return TGUtil.GetWaitForSeconds(0);
		}
		
		// Fourth step, again offset 10 local units below the world button; its tap moves TutoStep
		// from 3 to 4.
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoTouchPlease",
			TGUIHome.Instance.BtnWorld.transform.position + TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,-10,0)),
			Vector3.zero,
			100,
			StepEventCallback,
			null,
			TGUIWizTutorialNarrator.PointType.Hand, TGUIWizTutorialNarrator.Align.LeftTop,
			TouchType.Click);
		
		while(TutoStep == 3)
		{
			yield return TGUtil.GetWaitForSeconds(0);
		}
		
		yield return StartCoroutine(ActiveNarrator(false));

		TGUIHome.Instance.BtnWorld.state = UIButtonColor.State.Pressed;
		TGUIHome.Instance.TransitionToWorld();

		while(TGUIHome.Instance)
		{
			yield return TGUtil.GetWaitForSeconds(0);
		}

		// Unlike TripStart, this routine destroys the overlay once home has gone.
		if(TutoWizet != null){
			Destroy(TutoWizet);
		}
		
		isRunning = false;
	}
	
	public void StartEnterTownTutorial (TGQuest quest)
	{
		StopAllCoroutinesEX();
		
		StartCoroutine("StartEnterTownTutorialRoutine", quest);
	}
	
	/// <summary>
	/// Town-entry tutorial. It offers a skip choice, then moves the field camera to node 203,
	/// explains it and the quest button, and taps the node for the player.
	/// </summary>
	private IEnumerator StartEnterTownTutorialRoutine (TGQuest quest)
	{
		isRunning = true;

		if(TGLoader.Instance == null || !TGLoader.Instance.IsTutorial) {
			isRunning = false;
			yield break;
		}

		
		// TGStart.Instance uses Unity's object truth test. The routine waits for the start screen
		// object to be gone and the loading image hidden, then for the field and node manager to
		// finish initializing.
		while(TGStart.Instance || TGUIWndScrLoading.Instance.ImgRoot.activeSelf) {
			yield return TGUtil.WaitForEndOfFrame;
		}
		
		while(TGField.Instance == null || TGFieldNodeManager.Instance == null || !TGField.Instance.InitFinished) {
			yield return TGUtil.WaitForEndOfFrame;
		}

		// wait is captured by both dialog callbacks. ShowInstantMsg returns before the player
		// answers, so the coroutine polls this flag every frame.
		bool wait = true;
	    TGSettings.Instance.Reset();
		TGEventElementEvent eventElement = new TGEventElementEvent();
		eventElement.type = TGEventElementEvent.EventType.SelectDialog;

		TGWndOpenHelper.Instance.ShowInstantMsg(25050021,"UITutorialskip_Erin_1"
			,string.Empty
			,string.Empty
			,delegate() {
				// First callback keeps the tutorial. It stores FALSE so Awake reads isSKIP back as
				// false on the next launch, and reports a tagged event through TGUtil.Adjust.
				wait = false;
				PlayerPrefs.SetString("TutorialSKIP", "FALSE");
				isSKIP = false;
				TGWndOpenHelper.Instance.HideMsg();
				TGUtil.Adjust("0111_start_tutorial");

			} 
			,delegate() {
				// Second callback skips. Storing TRUE makes the battle and gacha routines take
				// their shortened paths, now and after a restart.
				wait = false;
				PlayerPrefs.SetString("TutorialSKIP", "TRUE");
				isSKIP = true;
				TGWndOpenHelper.Instance.HideMsg();
				TGUtil.Adjust("0110_skip_tutorial");
			});

		while(wait) {
			yield return null;
		}
		
		// On skip, one more message is shown with no callbacks, and the routine ends without the
		// camera move or any narration.
		if(isSKIP)
		{
			yield return TGUtil.WaitForEndOfFrame;
			TGWndOpenHelper.Instance.ShowInstantMsg(25050021,"UITutorialskip_Erin_3"
				,string.Empty
				,string.Empty
				,null , null);
			yield break;
		}

		
		TGWaitRing.Instance.Show(string.Empty, false);

		// If node 203 is absent, the routine hides the wait ring, clears isRunning and ends.
		TGFieldNode RaspiaNode = TGFieldNodeManager.Instance.GetNode(203);
		if(RaspiaNode == null) {
			TGWaitRing.Instance.Hide();
			isRunning = false;
			yield break;
		}
		
		// Moves the camera rig, the camera's parent, to the node over 1 s with ease-in-out.
		// ignoreTimeScale false ties the tween to game time, and the 1 s wait below matches its
		// length.
		UITweener tweener = TweenPosition.Begin(TGField.Instance.FieldCamera.transform.parent.gameObject, 1.0f, RaspiaNode.transform.position);
		tweener.method = UITweener.Method.EaseInOut;
		tweener.ignoreTimeScale = false;
		yield return TGUtil.GetWaitForSeconds(1.0f);

		TGWaitRing.Instance.Hide();
		
		yield return StartCoroutine(ActiveNarrator(true));
		

		// Converts the node's world position to the screen, maps it through the narrator transform
		// into UI world space, and adds 95 local units upward so the highlight sits above the
		// node.
		Vector3 UIPos = TGUtil.GetPosInScreen(RaspiaNode.transform.position);
		UIPos = TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyPoint(UIPos) 
			+ TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,95,0));
		
		// Both callback slots get StepEventCallback, so either one raises TutoStep. PointType.None
		// shows no pointer for this message.
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoTripStart1",
			UIPos,
			Vector3.zero, 150,
			StepEventCallback, 
			StepEventCallback,
			TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.LeftTop,
			TouchType.Click);
		
		// Reset after SetTutoData. No callback can run in between, because both lines execute
		// within the same coroutine step.
		TutoStep = 0;
		
		while(TutoStep == 0)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		// Forced to 1 instead of trusting the count. If both callbacks fired, TutoStep could
		// already be 2, and the step-1 loop below would be passed without a tap.
		TutoStep = 1;
		UIPos = TGUITopBar.Instance.BtnQuest.transform.localPosition;
		UIPos = TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyPoint(UIPos) 
			+ TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,0,0));
		
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoTripStart2",
			UIPos,
			Vector3.zero, 150,
			StepEventCallback, 
			null,
			TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop,
			TouchType.Click); 
		
		while(TutoStep == 1)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		// The routine taps the node itself, hides the narrator, and waits until the location info
		// reports that node as current.
		TGField.Instance.OnNodeTapped(RaspiaNode);
		yield return StartCoroutine(ActiveNarrator(false, false));
		
		while(TGMasterLocationInfo.Instance.CurFieldNodeIndex != RaspiaNode.nodeIndex) {
			yield return TGUtil.WaitForEndOfFrame;
		}
		
		yield return StartCoroutine(ActiveNarrator(true, false));

		if(TutoWizet != null){
			Destroy(TutoWizet);
		}
		
		isRunning = false;
	}

	/// <summary>
	/// Shared gate before home-screen steps. It waits a frame, then for the home UI and loading
	/// screen, then for the event reward and get-item popups, and last for the top bar to report no
	/// open windows.
	/// </summary>
	private IEnumerator EnterHomeCheck ()
	{
		yield return TGUtil.WaitForEndOfFrame;
		while(TGUIHome.Instance == null || TGUIWndScrLoading.Instance.ImgRoot.activeSelf) {
			yield return null;
		}
		
		yield return TGUtil.WaitForEndOfFrame;

		while(TGWndEventReward.Instance && TGWndEventReward.Instance.isShow()) {
			yield return null;
		}
		
		yield return TGUtil.WaitForEndOfFrame;

		while(TGUIWndGetItem.Instance && TGUIWndGetItem.Instance.IsShow()) {
			yield return null;
		}

		while(TGUITopBar.Instance.OpenedWnds.Count > 0) {
			yield return null;
		}
	}
	
	public void StartBattleTutorial (TGQuest quest)
	{
		// Settings are reset before other tutorials are stopped and the battle routine is started
		// by name.
		TGSettings.Instance.Reset();
		StopAllCoroutinesEX();
		
		StartCoroutine("StartBattleTutorialRoutine", quest);
	}
	
	private IEnumerator StartBattleTutorialRoutine (TGQuest quest)
	{
		isRunning = true;

		if(TGLoader.Instance == null || !TGLoader.Instance.IsTutorial) {
			isRunning = false;
			yield break;
		}
		
		// Waits for the battle singletons, then continues only for stage 8000; any other stage
		// ends the routine.
		while(TGBattle.Instance == null || TGBattleStageManager.Instance == null || TGBattleConst.Instance == null) {
			yield return TGUtil.WaitForEndOfFrame;
		}
		
		if(TGMasterLocationInfo.Instance.StageID != 8000) {
			isRunning = false;
			yield break;
		}
		// Turns off both auto settings and disables the second and third play buttons. The
		// auto-play lessons near the end re-enable those buttons.
		if(!isSKIP)
		{
			TGWaitRing.Instance.Show(string.Empty, false);
			TGSettings.Instance.IsSettingPlay = false;
			TGSettings.Instance.IsSettingAuto = false;
			
			TGBattleUI.Instance.BtnPlay2.isEnabled = false;
			TGBattleUI.Instance.BtnPlay3.isEnabled = false;
		}

		
		// Two-phase wait: first for the battle UI object to go inactive, then for it to be active
		// again with no event playing. The steps begin only after the UI has been hidden and
		// restored.
		while(TGBattleUI.Instance == null || TGBattleUI.Instance.gameObject.activeSelf) {
			yield return TGUtil.WaitForEndOfFrame;
		}
		
		while(!TGBattleUI.Instance.gameObject.activeSelf || TGEventManager.Instance.NowEventPlaying) {
			yield return TGUtil.WaitForEndOfFrame;
		}

		// Tutorial SKIP이면 SP게이지 채우고 종료		
		if(isSKIP)
		{
			// Skip path: sets both the gauge display and the battle's gauge value to the first
			// hero's ultimate cost, so the ultimate is usable at once, and ends without narration.
			TGUltiGauge.Instance.SetGauge(TGBattleHeroUIManager.Instance.HeroUIs[0].LinkedCharacter.UltiSkill.SkillTable.ConsumeUltiPoint);
			TGBattle.Instance.UltiGauge = TGBattleHeroUIManager.Instance.HeroUIs[0].LinkedCharacter.UltiSkill.SkillTable.ConsumeUltiPoint;
			TGWaitRing.Instance.Hide();
			yield break;
		}

		while(!TGBattleUI.Instance.BattleUIRoot.activeSelf)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
		
		// Waits for the skill buttons to be shown and the stage-start notice to be over before the
		// first lesson.
		while(!TGSkillButtonPanel.Instance.ButtonParent.gameObject.activeSelf || TGBattle.Instance.isStageStartNotify()) {
			yield return TGUtil.WaitForEndOfFrame;
		}
		
		// Battle steps start at 1. Each message below waits on the next number up to 18, with a
		// few forced resets where a tap must not shift the numbering.
		TutoStep = 1;

		yield return StartCoroutine(ActiveNarrator(true));

		// Moves the narrator 300 units left and 300 down from center.
		TGUIWizTutorialNarrator.Instance.SetNarratorPosition(Vector3.up * -300 + Vector3.right * -300);
		TGWaitRing.Instance.Hide();

		Vector3 UIPos = Vector3.zero;
		
		TGUtil.Adjust("0112_teach_manual_battle_start");

		
		UIPos = TGBattleUI.Instance.BtnPlay1.transform.position + TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,0,0));
		// This overload takes two sizes (60, 60) and no TouchType.
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoBattleButton1",
			UIPos,
			Vector3.zero, 60, 60,
			StepEventCallback, 
			StepEventCallback,
			TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.LeftBottom); 
		
		
		while(TutoStep == 1)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWaitRing.Instance.Show(string.Empty, false);
		
		while(!TGSkillButtonPanel.Instance.gameObject.activeSelf || !TGSkillButtonPanel.Instance.ButtonParent.gameObject.activeSelf) {
			yield return TGUtil.WaitForEndOfFrame;
		}
		
		yield return TGUtil.GetWaitForSeconds(0.3f);

		TGWaitRing.Instance.Hide();
		
		// (25,30,0) is a narrator-local offset turned into world space by MultiplyVector, so the
		// highlight sits 25 units right of and 30 above the first skill button at any overlay
		// scale.
		UIPos = TGSkillButtonPanel.Instance.Buttons[0].transform.position + TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(25,30,0));
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoBattleButton2",
			UIPos,
			Vector3.zero, 70,
			StepEventCallback, 
			StepEventCallback,
			TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.LeftTop,
			TouchType.Click); 
		
		while(TutoStep == 2)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
		
		TGUtil.Adjust("0113_push_skill_button_long");

		UIPos = TGSkillButtonPanel.Instance.Buttons[0].transform.position + TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,0,0));
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoBattleButton3",
			UIPos,
			Vector3.zero, 40, 
			StepEventCallback, 
			StepEventCallback,
			TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop,
			TouchType.All);

		while(TutoStep == 3)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		// Waits for enemy slots to exist, then opens the skill tooltip by calling OnHold on the
		// first skill button directly.
		while(TGBattleSlotManager.Instance.HostileSlots == null || TGBattleSlotManager.Instance.HostileSlots.Count == 0) {
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGSkillButtonPanel.Instance.Buttons[0].OnHold();

		while(TGSkillTooltip.Instance == null) {
			yield return TGUtil.WaitForEndOfFrame;
		}

		UIPos = TGSkillTooltip.Instance.MsgRoot.transform.position;
		// Empty message of size 0 placed over the tooltip. The step only takes one tap while the
		// tooltip is shown.
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			string.Empty,
			UIPos,
			Vector3.zero , 0,
			StepEventCallback, 
			StepEventCallback,
			TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.LeftTop,
			TouchType.Click
			); 
		
		while(TutoStep == 4)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
		// After the tooltip tap TutoStep is at least 5; it is put back to 4 so the next message
		// reuses 4. Trace: 4, tap, 5, wait 0.5 s, forced to 4, then step "Button4" waits on 4.
		yield return TGUtil.GetWaitForSeconds(0.5f);
		TutoStep = 4;
		TGSkillTooltip.Instance.Hide();

		// Finds child slot_0_0 of the slot manager, converts its world position to the screen,
		// then maps it through the narrator transform into UI space.
		UIPos = TGUtil.GetPosInScreen(TGUtil.GetChild(TGBattleSlotManager.Instance.gameObject.transform, "slot_0_0").transform.position);
		UIPos = TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyPoint(UIPos);

		// Vector3.one + Vector3.right * -200 gives (-199, 1, 1) for the third argument.
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoBattleButton4",
			UIPos,
			Vector3.one + Vector3.right * -200, 200,
			StepEventCallback, 
			StepEventCallback,
			TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.LeftBottom,
			TouchType.Click); 
		
		while(TutoStep == 4)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
		
		TGUtil.Adjust("0114_push_attack_button");

		UIPos = TGSkillButtonPanel.Instance.Buttons[0].transform.position + TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,0,0));
		// Only the first callback slot is set and an arrow is shown. After the tap, the routine
		// fires the skill itself with OnTap.
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoBattleButton5",
			UIPos,
			Vector3.zero, 40,
			StepEventCallback, 
			null,
			TGUIWizTutorialNarrator.PointType.Arrow,  TGUIWizTutorialNarrator.Align.LeftTop,
			TouchType.Click); 

		while(TutoStep == 5)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWaitRing.Instance.Show(string.Empty, false);

		// Taps the first skill for the player, hides the narrator, and allows 2.5 s for the attack
		// before the next lesson.
		TGSkillButtonPanel.Instance.Buttons[0].OnTap();
		yield return StartCoroutine(ActiveNarrator(false));
		yield return TGUtil.GetWaitForSeconds(2.5f);
		TGWaitRing.Instance.Hide();

		yield return StartCoroutine(ActiveNarrator(true));

		TGUtil.Adjust("0115_teach_sp");

		UIPos = TGUltiGauge.Instance.UltiRoot.transform.position + TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,5,0));
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoBattleButton6",
			UIPos,
			Vector3.zero, 50,500,
			StepEventCallback, 
			StepEventCallback,
			TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.LeftCener); 

		while(TutoStep == 6)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		UIPos = TGUtil.GetChild(TGBattleHeroUIManager.Instance.HeroUIs[0].transform, "Mask").transform.position + TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,30,0));
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoBattleButton7",
			UIPos,
			Vector3.zero, 40,
			StepEventCallback, 
			StepEventCallback,
			TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.LeftTop,
			TouchType.Click
			); 

		while(TutoStep == 7)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		yield return StartCoroutine(ActiveNarrator(false));

		TGWaitRing.Instance.Show(string.Empty, false);

		// Fills the ultimate gauge to the first hero's cost in both display and battle state. The
		// loop then holds until the battle value covers the caster's cost, before the player is
		// asked to use it.
		TGUltiGauge.Instance.SetGauge(TGBattleHeroUIManager.Instance.HeroUIs[0].LinkedCharacter.UltiSkill.SkillTable.ConsumeUltiPoint);
		TGBattle.Instance.UltiGauge = TGBattleHeroUIManager.Instance.HeroUIs[0].LinkedCharacter.UltiSkill.SkillTable.ConsumeUltiPoint;

		TGSkillBase ActiveSkill = TGBattleHeroUIManager.Instance.HeroUIs[0].LinkedCharacter.UltiSkill;
		while(ActiveSkill.Caster.UltiSkill.SkillTable.ConsumeUltiPoint > TGBattle.Instance.UltiGauge)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		yield return TGUtil.GetWaitForSeconds(0.5f);
		TGWaitRing.Instance.Hide();

		yield return StartCoroutine(ActiveNarrator(true));

		TGUtil.Adjust("0116_push_use_ulti");

		UIPos = TGUtil.GetChild(TGBattleHeroUIManager.Instance.HeroUIs[0].transform, "Mask").transform.position + TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,50,0));
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoBattleButton8",
			UIPos,
			Vector3.zero, 10,
			StepEventCallback, 
			null,
			TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftCener,
			TouchType.Click); 

		while(TutoStep == 8)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWaitRing.Instance.Show(string.Empty, false);

		// The ultimate is triggered by code. The routine then waits for the cut-in object to
		// exist, carry a TGUISkillCutIn and report IsEnd, and gives it 1.5 s more.
		TGBattleHeroUIManager.Instance.HeroUIs[0].OnUlti();

		yield return StartCoroutine(ActiveNarrator(false));

		while(TGBattle.Instance.SkillCutInObject == null || TGBattle.Instance.SkillCutInObject.GetComponent<TGUISkillCutIn>() == null) {
			yield return TGUtil.WaitForEndOfFrame;
		}

		while(!TGBattle.Instance.SkillCutInObject.GetComponent<TGUISkillCutIn>().IsEnd) {
			yield return TGUtil.WaitForEndOfFrame;
		}

		yield return TGUtil.GetWaitForSeconds(1.5f);
		
		TGWaitRing.Instance.Hide();
		
		while(!TGSkillButtonPanel.Instance.ButtonParent.gameObject.activeSelf) {
			yield return TGUtil.WaitForEndOfFrame;
		}

		// Waits for an event to start, then for it to end and the battle window root to close,
		// then for that root to reopen with skill buttons shown. The help button stays disabled
		// through the turn-order lessons.
		while(!TGEventManager.Instance.NowEventPlaying) {
			yield return TGUtil.WaitForEndOfFrame;
		}

		while(TGEventManager.Instance.NowEventPlaying || TGBattleUI.Instance.UIWndBattleRoot.activeSelf) {
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGBattleUI.Instance.HelpButton.isEnabled = false;
		while(!TGBattleUI.Instance.UIWndBattleRoot.activeSelf)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
		
		while(!TGSkillButtonPanel.Instance.ButtonParent.gameObject.activeSelf) {
			yield return TGUtil.WaitForEndOfFrame;
		}

		yield return TGUtil.GetWaitForSeconds(1.5f);
		
		yield return StartCoroutine(ActiveNarrator(true));
		// The skill panel is hidden while the turn-order lessons point at the info root.
		TGSkillButtonPanel.Instance.PanelRoot.SetActive(false);
		TGWaitRing.Instance.Hide();
		TGUtil.Adjust("0117_teach_use_drag_start");

		// Here the 0.4 offset is added in world units directly, not through MultiplyVector.
		UIPos = TGBattleTurnOrder.Instance.InfoRoot.transform.position + Vector3.right * 0.4f;
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoBattleButton9",
			UIPos,
			Vector3.zero, 520,190,
			StepEventCallback, 
			StepEventCallback,
			TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.RightBottom); 

		while(TutoStep == 9)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		UIPos = TGBattleTurnOrder.Instance.InfoRoot.transform.position + Vector3.right * 0.6f;
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoBattleButton10",
			UIPos,
			Vector3.zero, 120,160,
			StepEventCallback, 
			StepEventCallback,
			TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.RightBottom); 
		
		while(TutoStep == 10)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
	
		// Hides the panel and disables the colliders of the first two skill buttons, so they take
		// no taps during the drag lesson.
		TGSkillButtonPanel.Instance.PanelRoot.SetActive(false);
		TGSkillButtonPanel.Instance.Buttons[0].GetComponent<BoxCollider>().enabled = false;
		TGSkillButtonPanel.Instance.Buttons[1].GetComponent<BoxCollider>().enabled = false;

		UIPos = TGBattleTurnOrder.Instance.InfoRoot.transform.position + Vector3.right * 0.4f;
		// The drag step passes no callback. TutoStep is public and static, so the wait on 11 ends
		// only when code outside this method raises the counter.
		TGUIWizTutorialNarrator.Instance.SetTutoDataComboDragTuto(
			"UIMsgTutoBattleButton11",
			UIPos,
			Vector3.right * -470 + Vector3.up * -300,
			520,190,
			TGUIWizTutorialNarrator.Align.RightBottom); 
		TGUIWizTutorialNarrator.Instance.ArrowObj.SetActive(true);

		while(TutoStep == 11)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		yield return StartCoroutine(ActiveNarrator(false));
		TGUtil.Adjust("0119_teach_use_drag_end");

		TGUIWizTutorialNarrator.Instance.ArrowObj.SetActive(false);
		TGSkillButtonPanel.Instance.PanelRoot.SetActive(false);
		TGSkillButtonPanel.Instance.Buttons[0].GetComponent<BoxCollider>().enabled = false;
		TGSkillButtonPanel.Instance.Buttons[1].GetComponent<BoxCollider>().enabled = false;
		// isRunning is cleared here while narration continues below, so any check of isRunning
		// after this point sees no tutorial running.
		isRunning = false;
		
		TGWaitRing.Instance.Show(string.Empty, false);
		
		yield return TGUtil.GetWaitForSeconds(2.0f);
		
		// Jumps the counter to 13 after the 2 s pause; no loop in this routine waits on 12.
		TutoStep = 13;
		
		TGWaitRing.Instance.Hide();
		// Re-enables the help button and both skill-button colliders for the remaining lessons.
		TGBattleUI.Instance.HelpButton.isEnabled = true;
		TGSkillButtonPanel.Instance.Buttons[0].GetComponent<BoxCollider>().enabled = true;
		TGSkillButtonPanel.Instance.Buttons[1].GetComponent<BoxCollider>().enabled = true;

		yield return StartCoroutine(ActiveNarrator(true));

		TGUtil.Adjust("0120_teach_get_ex_sp");
		UIPos = TGUltiGauge.Instance.UltiRoot.transform.position + TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,5,0));
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoBattleButton13",
			UIPos,
			Vector3.zero, 50,520,
			StepEventCallback, 
			StepEventCallback,
			TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.LeftBottom); 
		
		while(TutoStep == 13)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGUtil.Adjust("0121_teach_auto_battle_start");
		UIPos = TGBattleUI.Instance.BtnPlay2.transform.position + TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,0,0));
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoBattleButton14",
			UIPos,
			Vector3.zero, 60, 60,
			StepEventCallback, 
			StepEventCallback,
			TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.LeftTop); 

		while(TutoStep == 14)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWaitRing.Instance.Show(string.Empty, false);

		while(!TGSkillButtonPanel.Instance.ButtonParent.gameObject.activeSelf) {
			yield return TGUtil.WaitForEndOfFrame;
		}

		yield return TGUtil.GetWaitForSeconds(0.3f);
		TGWaitRing.Instance.Hide();

		UIPos = TGSkillButtonPanel.Instance.Buttons[0].transform.position + TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(25,30,0));
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoBattleButton15",
			UIPos,
			Vector3.zero, 70,
			StepEventCallback, 
			StepEventCallback,
			TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.LeftTop,
			TouchType.Click); 

		while(TutoStep == 15)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		UIPos = TGUtil.GetChild(TGBattleHeroUIManager.Instance.HeroUIs[0].transform, "Mask").transform.position + TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,50,0));

		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoBattleButton16",
			UIPos,
			Vector3.zero, 0,
			StepEventCallback, 
			StepEventCallback,
			TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.LeftCener,
			TouchType.Click); 

		while(TutoStep == 16)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
		// After the step-16 tap, the counter is put back to 16, so the arrow message below waits
		// on the same number.
		TutoStep = 16;

		UIPos = TGBattleUI.Instance.BtnPlay2.transform.position + TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,0,0));
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoBattleButton00",
			UIPos,
			Vector3.zero, 60, 60,
			StepEventCallback, 
			null,
			TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop); 

		while(TutoStep == 16)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGUtil.Adjust("0122_teach_auto_battle_end");

		yield return StartCoroutine(ActiveNarrator(false, false));

		// The routine enables BtnPlay2 and starts that mode, then waits for the next event to
		// begin and end.
		TGBattleUI.Instance.BtnPlay2.isEnabled = true;
		TGBattleUI.Instance.OnPlay2();

		while(!TGEventManager.Instance.NowEventPlaying) {
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGWaitRing.Instance.Show(string.Empty, false);
		
		// Clears both auto settings again before the last lesson.
		TGSettings.Instance.IsSettingPlay = false;
		TGSettings.Instance.IsSettingAuto = false;

		while(TGEventManager.Instance.NowEventPlaying || TGBattleUI.Instance.UIWndBattleRoot.activeSelf) {
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGBattleUI.Instance.HelpButton.isEnabled = false;
		while(!TGBattleUI.Instance.UIWndBattleRoot.activeSelf)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
		
		while(!TGSkillButtonPanel.Instance.ButtonParent.gameObject.activeSelf) {
			yield return TGUtil.WaitForEndOfFrame;
		}

		yield return TGUtil.GetWaitForSeconds(2f);
		yield return StartCoroutine(ActiveNarrator(true));

		TGWaitRing.Instance.Hide();

		TGUtil.Adjust("0123_teach_ulti_auto_battle_start");

		// Set explicitly so the final two lessons, 17 and 18, start from a known value.
		TutoStep = 17;

		UIPos = TGBattleUI.Instance.BtnPlay3.transform.position + TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,0,0));
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoBattleButton17",
			UIPos,
			Vector3.zero, 60, 60,
			StepEventCallback, 
			StepEventCallback,
			TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.LeftTop); 
		
		while(TutoStep == 17)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoBattleButton18",
			Vector3.zero,
			Vector3.zero, 0, 
			StepEventCallback, 
			StepEventCallback,
			TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.MiddleCenter,
			TouchType.Click); 
		
		while(TutoStep == 18)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
		// As at step 16, the counter is put back to 18, so the arrow message waits on the same
		// number.
		TutoStep = 18;

		UIPos = TGBattleUI.Instance.BtnPlay3.transform.position + TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,0,0));
		TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoBattleButton00",
			UIPos,
			Vector3.zero, 60, 60,
			StepEventCallback, 
			null,
			TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop); 

		while(TutoStep == 18)
		{
			yield return TGUtil.WaitForEndOfFrame;
		}

		TGUtil.Adjust("0124_teach_ulti_auto_battle_end");
		// Enables BtnPlay3 and starts that mode, then hides and destroys the overlay.
		TGBattleUI.Instance.BtnPlay3.isEnabled = true;
		TGBattleUI.Instance.OnPlay3();
		
		yield return StartCoroutine(ActiveNarrator(false, false));
		if(TutoWizet != null){
			Destroy(TutoWizet);
		}
		
		isRunning = false;
	}

	
	public void GachaFormationTutorial (TGQuest quest)
	{
		StopAllCoroutinesEX();
		
		// Picks the shortened routine when the player chose to skip, otherwise the full guided
		// one. Both are started by name after other tutorials are stopped.
		if(isSKIP)
			StartCoroutine("GachaFormationTutorialSKIPRoutine", quest);
		else
			StartCoroutine("GachaFormationTutorialRoutine", quest);
	}

	/// <summary>
	/// True while the skip routine is driving a gacha screen it opened itself. It is reset once the
	/// gacha procedure has stopped playing and cleared IsSkipBackToPrevScene.
	/// </summary>
	public static bool TutoSkipGachaRoutine = false;
	private IEnumerator GachaFormationTutorialSKIPRoutine (TGQuest quest)
	{
		// Without a tutorial loader, stages 2910 to 2970 are finished in ascending order and
		// progress moves to 3000. FindCondition(...)[0] takes the first match, so each stage needs
		// at least one condition. The finishers run on TGEventManager, so stopping this component
		// does not cut one off midway.
		if(TGLoader.Instance == null || !TGLoader.Instance.IsTutorial) {
			isRunning = true;

			TGEventElementCondition RelCondition = null;
			quest.TutorialProgress = 2910;
			RelCondition = quest.FindCondition(quest.TutorialProgress)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));

			quest.TutorialProgress = 2920;
			RelCondition = quest.FindCondition(quest.TutorialProgress)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));

			quest.TutorialProgress = 2930;
			RelCondition = quest.FindCondition(quest.TutorialProgress)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));

			quest.TutorialProgress = 2940;
			RelCondition = quest.FindCondition(quest.TutorialProgress)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));

			quest.TutorialProgress = 2950;
			RelCondition = quest.FindCondition(quest.TutorialProgress)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));

			quest.TutorialProgress = 2960;
			RelCondition = quest.FindCondition(quest.TutorialProgress)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));

			quest.TutorialProgress = 2970;
			RelCondition = quest.FindCondition(quest.TutorialProgress)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 3000;
			yield return TGEventManager.Instance.StartCoroutine(quest.ChangeProgress(quest.TutorialProgress));

			isRunning = false;
			yield break;
		}

		isRunning = true;
		
		Vector3 UIPos = Vector3.zero;

		while(TGStart.Instance || TGUIWndScrLoading.Instance.ImgRoot.activeSelf) {
			yield return null;
		}

		// Progress below 2910 is raised to 2910 after one frame, so the stage checks below start
		// at the first stage.
		if(quest.TutorialProgress < 2910) {
			yield return null;
			quest.TutorialProgress = 2910;
		}

		// At stage 2910 in the field, waits for two narration messages to show and close. The
		// first inner loop covers the case where the first message is not yet visible.
		if(quest.TutorialProgress == 2910 && TGField.Instance)
		{

			// narration 1 done wait
			while(TGStart.Instance || TGUIWndScrLoading.Instance.ImgRoot.activeSelf) {
				yield return TGUtil.WaitForEndOfFrame;
			}

			while(TGUIConv_Narration.Instance == null) {
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			if(!TGUIConv_Narration.Instance.MsgRoot.activeSelf) {
				while(!TGUIConv_Narration.Instance.MsgRoot.activeSelf) {
					yield return TGUtil.WaitForEndOfFrame;
				}
			}
			
			while(TGUIConv_Narration.Instance.MsgRoot.activeSelf) {
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			while(!TGUIConv_Narration.Instance.MsgRoot.activeSelf) {
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			while(TGUIConv_Narration.Instance.MsgRoot.activeSelf) {
				yield return TGUtil.WaitForEndOfFrame;
			}
		}

		// If the hero gacha is already done, stage 2910 is finished without any UI and progress
		// moves to 2920.
		if(quest.TutorialProgress == 2910 && TGMasterInfos.Instance.isTutorialGacha) {
			isRunning = true;
			TGEventElementCondition RelCondition = quest.FindCondition(2910)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 2920;
		}

		if(quest.TutorialProgress == 2910) {

			TGUIWizTutorialNarrator.IsNullActive = true;
			isRunning = true;
			yield return StartCoroutine(ActiveNarrator(true, true));

			TutoStep = 1;

			TGUtil.Adjust("0130_hero_gacha_start");

			TGUIWizTutorialNarrator.Instance.SetTutoData("UITutorialskip_Erin_2", StepEventCallback);
			
			while(TutoStep == 1)
			{
				yield return null;
			}

			yield return StartCoroutine(ActiveNarrator(false));
			
			// When the free hero gacha is not done, the request is sent inside a screen
			// transition. OnResponseScoutFree then records the hero and moves to the gacha scene,
			// while the routine waits for the procedure to play and sets IsSkipBackToPrevScene on
			// it.
			if(!TGMasterInfos.Instance.isTutorialGacha) {
				TutoSkipGachaRoutine = true;
				TGScreenTransition.Instance.StartTransition(delegate() {
					TGWWW.Instance.RequestHttp(new TGScoutHero(5), new TGWWW.OnResponseDelegate(OnResponseScoutFree), true);
				});
				
				while(TGGachaProcedure.Instance == null || TGUIWndScrLoading.Instance.IsShow() || !TGGachaProcedure.Instance.IsPlaying) {
					yield return null;
				}
				TGGachaProcedure.Instance.IsSkipBackToPrevScene = true;

				TGUtil.Adjust("0131_hero_gacha_end");
			}
			
			TGEventElementCondition RelCondition = quest.FindCondition(2910)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 2920;

			TGWaitRing.Instance.Hide();
			
			while(TGGachaProcedure.Instance.IsPlaying || TGGachaProcedure.Instance.IsSkipBackToPrevScene) {
				yield return null;
			}
			TutoSkipGachaRoutine = false;

			TGUIWizTutorialNarrator.IsNullActive = false;
		}

		// Handles progress 2920 or 2930, since 2910 has been moved on above. It runs the item
		// gacha if not done, builds a team automatically at 2920, then finishes stages 2930 and
		// 2940 and jumps to 2950.
		if(quest.TutorialProgress <= 2930) {

			TGUtil.Adjust("0134_item_gacha_start");

			TGUIWizTutorialNarrator.IsNullActive = true;
			TGWaitRing.Instance.Show(string.Empty, false);

			if(!TGMasterInfos.Instance.isTutorialGachaItem) {
				TutoSkipGachaRoutine = true;
				TGScreenTransition.Instance.StartTransition(delegate() {
					TGWWW.Instance.RequestHttp(
						new TGPacketGachaItem(5), 
						new TGWWW.OnResponseDelegate(OnResponseItemFree),
						true);
				});
				
				while(TGGachaProcedure.Instance == null || TGUIWndScrLoading.Instance.IsShow() || !TGGachaProcedure.Instance.IsPlaying) {
					yield return null;
				}
				TGGachaProcedure.Instance.IsSkipBackToPrevScene = true;

				TGUtil.Adjust("0135_item_gacha_end");
			}
			
			TGEventElementCondition RelCondition;
			if(quest.TutorialProgress == 2920) {
				TGUIWizTutorialNarrator.IsNullActive = true;

				TGUtil.Adjust("0132_make_team_start");
				
				// Team building is done for the player with OnAutoMakeTeam, then saved before
				// stage 2920 is finished.
				TGWndMakeTeam.Instance.OnAutoMakeTeam();
				TGGlobal.SaveParty();

				TGUtil.Adjust("0133_make_team_end");
				
				RelCondition = quest.FindCondition(2920)[0];
				yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
				
				quest.TutorialProgress = 2930;
				TGUIWizTutorialNarrator.IsNullActive = false;
			}
			
			RelCondition = quest.FindCondition(2930)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			RelCondition = quest.FindCondition(2940)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			quest.TutorialProgress = 2950;

			while(TGGachaProcedure.Instance && (TGGachaProcedure.Instance.IsPlaying || TGGachaProcedure.Instance.IsSkipBackToPrevScene)) {
				yield return null;
			}	
			TutoSkipGachaRoutine = false;

			TGWaitRing.Instance.Hide();

			TGUIWizTutorialNarrator.IsNullActive = false;
		}

		// Reached only when progress started at exactly 2940, since the block above moves 2920 and
		// 2930 straight to 2950.
		if(quest.TutorialProgress == 2940) {
			TGEventElementCondition RelCondition = quest.FindCondition(2940)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 2950;
		}

		// Returns home if needed. With at least 1000 gold, it buys shop item 100 and waits until
		// BattleItems[0] is filled by the chain OnResponseBuyShopItem then
		// OnResponseEquipBattleItem. With less gold, the purchase is skipped and stage 2950 is
		// finished anyway.
		if(quest.TutorialProgress == 2950) {
			TGWaitRing.Instance.Show(string.Empty, false);
			
			if(TGUIHome.Instance == null) {
				TGScreenTransition.Instance.StartTransition(delegate() {
					TGUITopBar.Instance.OnHome();
				});
			}

			if(TGMasterInfos.Instance._MasterGold >= 1000) {
				TGUtil.Adjust("0138_buy_item_start");

				TGWWW.Instance.RequestHttp(new TGPacketBuyShopItem(100), new TGWWW.OnResponseDelegate(OnResponseBuyShopItem));
				while(TGMasterInfos.Instance.BattleItems[0] == 0) {
					yield return TGUtil.WaitForEndOfFrame;
				}
			
				TGUtil.Adjust("0139_buy_item_end");
			}

			TGEventElementCondition RelCondition = quest.FindCondition(2950)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			quest.TutorialProgress = 2960;
			TGWaitRing.Instance.Hide();			
		}

		if(quest.TutorialProgress == 2960) {
			TGWaitRing.Instance.Show(string.Empty, false);
			TGEventElementCondition RelCondition = quest.FindCondition(2960)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 2970;
			TGWaitRing.Instance.Hide();			
		}
		
		// Finishes the last stage and sets progress 3000. It then deletes the TutorialSKIP
		// preference and clears isSKIP, so the next launch no longer starts in skip mode.
		if(quest.TutorialProgress < 3000) {
			TGWaitRing.Instance.Show(string.Empty, false);
			
			TGEventElementCondition RelCondition = quest.FindCondition(2970)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			yield return TGEventManager.Instance.StartCoroutine(quest.ChangeProgress(3000));
			quest.TutorialProgress = 3000;

			if(PlayerPrefs.HasKey("TutorialSKIP")) {
				PlayerPrefs.DeleteKey("TutorialSKIP");
			}
			isSKIP = false;
			TGWaitRing.Instance.Hide();
		}

		TGWaitRing.Instance.Hide();
			
		// After home settles and its window queue has run, a battle item in slot 0 earns one more
		// pointer at the item skill button inside a manual battle.
		yield return StartCoroutine(EnterHomeCheck());
		
		yield return StartCoroutine(TGUIHome.Instance.HomeWndsRoutine());

		if(TGMasterInfos.Instance.BattleItems[0] > 0) {
			while(TGBattleUI.Instance == null) {
				yield return TGUtil.WaitForEndOfFrame;
			}

			TGSettings.Instance.IsSettingPlay = false;
			TGSettings.Instance.IsSettingAuto = false;

			// Set to 10 before OnPlay1, so the single callback-driven message below waits on 10.
			TutoStep = 10;

			TGBattleUI.Instance.OnPlay1();


			TGWaitRing.Instance.Show(string.Empty, false);
			
			// Waits for the stage-start notice to appear and the battle UI to show, then for the
			// notice to end with skill buttons visible.
			while(!TGBattle.Instance.isStageStartNotify()) {
				yield return TGUtil.WaitForEndOfFrame;
			}

			while(!TGBattleUI.Instance.BattleUIRoot.activeSelf)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}

			while(!TGSkillButtonPanel.Instance.ButtonParent.gameObject.activeSelf || TGBattle.Instance.isStageStartNotify()) {
				yield return TGUtil.WaitForEndOfFrame;
			}

			yield return StartCoroutine(ActiveNarrator(true));

			UIPos = TGItemSkillButtonPanel.Instance.Buttons[0].transform.position;
			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgShopBagage10",
				UIPos,
				Vector3.zero, 70,70,
				StepEventCallback, 
				StepEventCallback,
				TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.LeftTop); 

			TGWaitRing.Instance.Hide();

			while(TutoStep == 10)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			yield return StartCoroutine(ActiveNarrator(false));
		}

		isRunning = false;
	}

	/// <summary>
	/// Handles the free hero gacha response. On success with ret true, it marks IsHeroGacha and
	/// adds the hero from the JSON string in hero. If exchange_hero is present, it parses that
	/// nested JSON, keeps only its heroIndex in LastGachaInfos and transitions to the gacha scene.
	/// Failure or ret false changes nothing.
	/// </summary>
	private void OnResponseScoutFree (bool Success, JsonData Recv) {
		if(Success) {
			bool Result = (bool) Recv["ret"];
			if(Result) {
				TGMasterInfos.Instance.IsHeroGacha = true;
				if(Recv.HasValue("hero")) {
					TGHeroes.Instance.AddHero((string)Recv["hero"]);
				}
				
				if(Recv.HasValue("exchange_hero")) {
					JsonData ResultItemInfo = JsonMapper.ToObject((string)Recv["exchange_hero"]);
					TGMasterInfos.Instance.LastGachaInfos.Clear();
					TGMasterInfos.Instance.LastGachaInfos.Add((int)ResultItemInfo["heroIndex"]);
					TGScreenTransition.Instance.StartTransition(delegate() {
						TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_GACHA));
					});
				}
			}
		}
	}

	/// <summary>
	/// Item counterpart of the hero response. It clears IsHeroGacha, adds the equipment item, keeps
	/// only equipitem_result in LastGachaInfos and moves to the gacha scene. When ret is true it
	/// also updates goods from userinfo, without a presence check for that key.
	/// </summary>
	private void OnResponseItemFree (bool Success, JsonData Recv) {
		if(Success) {
			bool Result = (bool) Recv["ret"];
			if(Result) {
				TGMasterInfos.Instance.IsHeroGacha = false;
				if(Recv.HasValue("equipitem")) {
					TGEquipments.Instance.AddItem((string)Recv["equipitem"]);
				}
				
				if(Recv.HasValue("equipitem_result")) {
					int ResultItemInfo = (int) Recv["equipitem_result"];
					TGMasterInfos.Instance.LastGachaInfos.Clear();
					TGMasterInfos.Instance.LastGachaInfos.Add(ResultItemInfo);
					TGScreenTransition.Instance.StartTransition(delegate() {
						TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_GACHA));
					});
				}
				TGMasterInfos.Instance.UpdateUserGoods(JsonMapper.ToObject((string)Recv["userinfo"]));
			}
		}
	}

	public void OnResponseBuyShopItem (bool Success, JsonData Recv)
	{
		// Tests the cmd field instead of Success. When ret is true, it updates goods, adds the
		// bought items, and sends a second request to equip the first purchased item_id as a
		// battle item.
		if((string) Recv[ "cmd" ] != "error") {

			bool Result = (bool) Recv["ret"];
			if(Result) {
				TGMasterInfos.Instance.UpdateUserGoods(JsonMapper.ToObject((string)Recv["userinfo"]));

				if(Recv.HasValue("item")) {
					Dictionary<int, int> Results = TGBagage.Instance.AddItems((string)Recv["item"]);
					
					JsonData PurchasedItemInfo = JsonMapper.ToObject((string)Recv["item"]);
					
					// PurchasedItemInfo[0] is the first element of the parsed item list; its
					// item_id is cast to long for the equip packet.
					TGWWW.Instance.RequestHttp(new TGPacketEquipBattleItem((long)PurchasedItemInfo[0]["item_id"], 0), new TGWWW.OnResponseDelegate(OnResponseEquipBattleItem));

				}
			}
		}
	}

	private void OnResponseEquipBattleItem (bool Success, JsonData Recv)
	{
		if((string)Recv[ "cmd" ] != "error")
		{
			// Copies both equipped battle item ids from the response. Slot 0 becoming non-zero is
			// what ends the purchase wait in the skip routine.
			TGMasterInfos.Instance.BattleItems[0] = long.Parse(Recv["itemid1"].ToString());
			TGMasterInfos.Instance.BattleItems[1] = long.Parse(Recv["itemid2"].ToString());
		}
	}

	/// <summary>
	/// Full guided version of the gacha, team, equipment, shop and battle-item lessons. It works
	/// through stages 2910 to 2970 in order, and each stage is finished silently when the player
	/// has already done its action.
	/// </summary>
	private IEnumerator GachaFormationTutorialRoutine (TGQuest quest)
	{
		// 튜토리얼 스킵할 때 컨디션 변경
		if(TGLoader.Instance == null || !TGLoader.Instance.IsTutorial) {
			isRunning = true;
			
			TGEventElementCondition RelCondition = null;
			quest.TutorialProgress = 2910;
			RelCondition = quest.FindCondition(quest.TutorialProgress)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 2920;
			RelCondition = quest.FindCondition(quest.TutorialProgress)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 2930;
			RelCondition = quest.FindCondition(quest.TutorialProgress)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 2940;
			RelCondition = quest.FindCondition(quest.TutorialProgress)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 2950;
			RelCondition = quest.FindCondition(quest.TutorialProgress)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 2960;
			RelCondition = quest.FindCondition(quest.TutorialProgress)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 2970;
			RelCondition = quest.FindCondition(quest.TutorialProgress)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 3000;
			yield return TGEventManager.Instance.StartCoroutine(quest.ChangeProgress(quest.TutorialProgress));			
			
			isRunning = false;
			yield break;
		}
		
		Vector3 UIPos = Vector3.zero;
		
		while (TGStart.Instance || TGUIWndScrLoading.Instance.ImgRoot.activeSelf) {
			yield return null;
		}
	
		if(quest.TutorialProgress < 2910) {
			isRunning = true;
			yield return null;
			quest.TutorialProgress = 2910;
		}
		
		if(quest.TutorialProgress == 2910 && TGField.Instance)
		{
			isRunning = true;

			// narration 1 done wait
			while(TGStart.Instance || TGUIWndScrLoading.Instance.ImgRoot.activeSelf) {
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			while(TGUIConv_Narration.Instance == null) {
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			if(!TGUIConv_Narration.Instance.MsgRoot.activeSelf) {
				while(!TGUIConv_Narration.Instance.MsgRoot.activeSelf) {
					yield return TGUtil.WaitForEndOfFrame;
				}
			}
			
			while(TGUIConv_Narration.Instance.MsgRoot.activeSelf) {
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			while(!TGUIConv_Narration.Instance.MsgRoot.activeSelf) {
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			while(TGUIConv_Narration.Instance.MsgRoot.activeSelf) {
				yield return TGUtil.WaitForEndOfFrame;
			}

			// After the narration, points at the top-bar home button, then calls OnHome for the
			// player once step 1 is tapped.
			yield return StartCoroutine(ActiveNarrator(true));
			
			TutoStep = 1;
			
			UIPos = TGUITopBar.Instance.BtnHome.transform.localPosition;
			// The button's local position is mapped through the narrator's local-to-world matrix.
			// The added MultiplyVector of a zero vector contributes nothing.
			UIPos = TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyPoint(UIPos) 
				+ TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,0,0));
			
			

			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgTutoGachaFomation1", 
				UIPos, Vector3.zero,
				120,80,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop);
			
			while(TutoStep == 1)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			TGWaitRing.Instance.Show(string.Empty, false);
			
			yield return StartCoroutine(ActiveNarrator(false, false));
			TGUITopBar.Instance.OnHome();
			TGWaitRing.Instance.Hide();
		}
			
		if(quest.TutorialProgress == 2910 && TGMasterInfos.Instance.isTutorialGacha) {
			isRunning = true;
			TGEventElementCondition RelCondition = quest.FindCondition(2910)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 2920;
		}

		if(quest.TutorialProgress == 2910) {
			isRunning = true;
			
			TGUtil.Adjust("0130_hero_gacha_start");

			yield return StartCoroutine(EnterHomeCheck());
			
			TGWaitRing.Instance.Show(string.Empty, false);
			
			yield return StartCoroutine(ActiveNarrator(true));
			
			TGWaitRing.Instance.Hide();
			
			TutoStep = 2;

			// Sets TutoStep to 2 and points at the gacha button; its tap leads to OnGacha being
			// called by the routine.
			UIPos = TGUIHome.Instance.BtnGacha.transform.position;

			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgTutoGachaFomation2",
				UIPos,
				Vector3.zero, 60,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop,
				TouchType.Click); 
			
			while(TutoStep == 2)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			yield return StartCoroutine(ActiveNarrator(false));
			yield return TGUtil.WaitForEndOfFrame;
			yield return TGUtil.WaitForEndOfFrame;
			
			TGUIHome.Instance.OnGacha();

			yield return TGUtil.WaitForEndOfFrame;
			yield return TGUtil.WaitForEndOfFrame;

			while(TGWndGacha.Instance == null) {
				yield return TGUtil.WaitForEndOfFrame;
			}

			yield return TGUtil.WaitForEndOfFrame;
			yield return TGUtil.WaitForEndOfFrame;
			
			yield return StartCoroutine(ActiveNarrator(true));
			
			// Finds btn_Gacha_1 under grp_Gacha0 in the event list by object name, so renaming
			// those objects breaks this step.
			GameObject Btn1 = TGUtil.GetChild(TGUtil.GetChild(TGWndGacha.Instance.EventList.transform, "grp_Gacha0").transform, "btn_Gacha_1");
			UIPos = Btn1.transform.position;

			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgTutoGachaFomation3",
				UIPos,
				Vector3.zero, 400, 50,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop); 
			
			while(TutoStep == 3)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			TGWaitRing.Instance.Show(string.Empty, false);
			
			yield return StartCoroutine(ActiveNarrator(false));
			
			
			TGSoundManager.Instance.PlaySound("FieldUI", TGGlobal.SEItemInvenTouch);
			
			// The free scout starts inside a screen transition. The routine then finishes stage
			// 2910 and waits for the gacha window to show again with the procedure done.
			TGScreenTransition.Instance.StartTransition(delegate() {
				TGWndGacha.Instance.OnScoutFreeOK();
			});

			while(TGGachaProcedure.Instance == null || TGUIWndScrLoading.Instance.IsShow() || !TGGachaProcedure.Instance.IsPlaying) {
				yield return TGUtil.WaitForEndOfFrame;
			}

			TGUtil.Adjust("0131_hero_gacha_end");
			
			TGEventElementCondition RelCondition = quest.FindCondition(2910)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
		
		
			quest.TutorialProgress = 2920;
			
			TGWaitRing.Instance.Hide();

			while(TGWndGacha.Instance == null || !TGWndGacha.Instance.IsShow() || TGGachaProcedure.Instance.IsPlaying) {
				yield return TGUtil.WaitForEndOfFrame;
			}

			yield return TGUtil.WaitForEndOfFrame;
			yield return StartCoroutine(ActiveNarrator(true));
			
			UIPos = TGUITopBar.Instance.BtnHome.transform.localPosition;
			UIPos = TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyPoint(UIPos) 
				+ TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,0,0));

			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgTutoGachaFomation4", 
				UIPos, Vector3.zero,
				120,80,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop); 
			
			while(TutoStep == 4)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			yield return StartCoroutine(ActiveNarrator(false));
			TGWaitRing.Instance.Show(string.Empty, false);
			TGUITopBar.Instance.OnHome();
			TGWaitRing.Instance.Hide();

		}
		
		// Counts filled slots among the first MaxMember-1 party entries; with MaxMember 5, for
		// example, only indices 0 to 3 are checked. More than one filled slot counts as an
		// existing team and finishes stage 2920 without the lesson.
		int ischeckParty = 0;

		for(int i = 0; i < TGGlobal.MaxMember-1; i++)
		{
			if(TGMasterInfos.Instance.GetCurrentPartyInfo(false).PartyMembers[i] > 0)
			{
				ischeckParty ++;
			}
		}

		if(quest.TutorialProgress == 2920 && ischeckParty > 1) {
			isRunning = true;
			
			TGUIWizTutorialNarrator.IsNullActive = true;
			TGEventElementCondition RelCondition = quest.FindCondition(2920)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			TGUIWizTutorialNarrator.IsNullActive = false;

			quest.TutorialProgress = 2930;
		}
		
		if(quest.TutorialProgress == 2920) {
			isRunning = true;
			yield return StartCoroutine(EnterHomeCheck());
			yield return StartCoroutine(ActiveNarrator(true));

			TGUtil.Adjust("0132_make_team_start");
			
			TutoStep = 5;
			UIPos = TGUIHome.Instance.BtnHero.transform.position;
			
			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgTutoGachaFomation5", 
				UIPos, Vector3.zero,
				60,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.RightTop,
				TouchType.Click);
			
			while(TutoStep == 5)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			TGUIHome.Instance.OnHero();

			while(TGWndHeroManage.Instance == null)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			// The hero-button tap left TutoStep at 6; it is put back to 5 so the make-team button
			// step reuses 5, and its tap brings it to 6 for the slot step.
			TutoStep = 5;
			UIPos = TGUtil.GetChild(TGWndHeroManage.Instance.transform, "btn_MakeTeam").transform.position;
			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgTutoGachaFomation501", 
				UIPos, Vector3.zero,
				570, 60,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.MiddleTop
				);

			while(TutoStep == 5)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			TGUIHome.Instance.OnEdit();

			while(TGWndMakeTeam.Instance == null)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}

			UIPos = TGWndMakeTeam.Instance.PartyMembers[1].GrpHero.transform.position;
			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgTutoGachaFomation6", 
				UIPos+Vector3.up * -0.14f,
				Vector3.right * 1300,
				180,440,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftBottom
				); 

			while(TutoStep == 6)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			TGWndMakeTeam.Instance.OnClickedSlot(1);
			
			yield return StartCoroutine(ActiveNarrator(false));
			while(TGWndHeroSelect.Instance == null)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			yield return TGUtil.GetWaitForSeconds(0.3f);

			// Searches the hero list for an active portrait whose CharacterID is 25010011.
			TGHeroSlotPortrait Btn1 = null;
			for(int i=0; i<TGWndHeroSelect.Instance.m_ListView.m_scItemList.transform.childCount; i++)
			{
				TGHeroSlotPortrait tmpInfo = TGWndHeroSelect.Instance.m_ListView.m_scItemList.transform.GetChild(i).GetComponentInChildren<TGHeroSlotPortrait>();
				if(tmpInfo != null && tmpInfo.gameObject.activeSelf && tmpInfo.CharacterInfo != null && tmpInfo.CharacterInfo.CharacterID == 25010011)
				{
					Btn1 = tmpInfo;
					break;
				}
			}
			yield return StartCoroutine(ActiveNarrator(true));
			
			// If that hero is missing, the routine closes the hero select window when it is
			// current and jumps TutoStep to 8, skipping the portrait step.
			if(Btn1 == null)
			{
				if(TGUITopBar.Instance != null && TGUITopBar.Instance.GetCurWindow() == TGWndHeroSelect.Instance)
				{
					TGWndHeroSelect.Instance.OnBack();
				}
				TutoStep = 8;
			}
			else
			{
				// Both callback slots are set, so either raises TutoStep from 7 to 8; the routine
				// then clicks the portrait itself.
				UIPos = Btn1.transform.position;
				TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgTutoGachaFomation7", 
				UIPos+Vector3.up * -0.05f,
				Vector3.zero,
				155,180,
				StepEventCallback,
				StepEventCallback,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftBottom
				); 

				while(TutoStep == 7)
				{
					yield return TGUtil.WaitForEndOfFrame;
				}
				Btn1.OnClick();
			}

			yield return StartCoroutine(ActiveNarrator(false));

			// Waits for the make-team window to be active again and any screen transition to
			// finish.
			while(!TGWndMakeTeam.Instance.gameObject.activeSelf || TGScreenTransition.Instance.TransitionRoot.activeSelf)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}

			yield return StartCoroutine(ActiveNarrator(true));

			UIPos = TGWndMakeTeam.Instance.PartyMembers[1].GrpHero.transform.position;
			TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoGachaFomation8", 
			UIPos+Vector3.up * -0.136f,
			Vector3.right * 1200,
			0,
			StepEventCallback,
			null,
			TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.LeftBottom,
			TouchType.Click
			); 
			
			while(TutoStep == 8)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}

			UIPos = TGWndMakeTeam.Instance.BtnAutoMakeTeam.transform.position;
			TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgTutoGachaFomation9", 
			UIPos,
			Vector3.zero,
			130, 80,
			StepEventCallback,
			null,
			TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.LeftBottom
			); 
			
			while(TutoStep == 9)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}

			// The routine presses auto team for the player and saves the party, then finishes
			// stage 2920 with IsNullActive set around it.
			TGWndMakeTeam.Instance.OnAutoMakeTeam();

			TGUtil.Adjust("0133_make_team_end");

			TGGlobal.SaveParty();

			TGUIWizTutorialNarrator.IsNullActive = true;
			TGEventElementCondition RelCondition = quest.FindCondition(2920)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			TGUIWizTutorialNarrator.IsNullActive = false;
			
			quest.TutorialProgress = 2930;
			
		
			UIPos = TGUITopBar.Instance.BtnHome.transform.localPosition;
			UIPos = TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyPoint(UIPos) 
				+ TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,0,0));
			
			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgTutoGachaFomation10", 
				UIPos, Vector3.zero,
				120,80,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop); 
			
			while(TutoStep == 10)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			yield return StartCoroutine(ActiveNarrator(false));
			TGUITopBar.Instance.OnHome();
			
		}
		
		// Item gacha already done: stage 2930 is finished silently.
		if(quest.TutorialProgress == 2930 && TGMasterInfos.Instance.isTutorialGachaItem) {
			isRunning = true;
			TGEventElementCondition RelCondition = quest.FindCondition(2930)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 2940;
		}
		
		if(quest.TutorialProgress == 2930) {
			isRunning = true;
			yield return StartCoroutine(EnterHomeCheck());
			yield return StartCoroutine(ActiveNarrator(true));
			
			while(TGUITopBar.Instance.OpenedWnds.Count > 0) {
				yield return TGUtil.WaitForEndOfFrame;
			}

			TGUtil.Adjust("0134_item_gacha_start");

			TutoStep = 0;
			yield return StartCoroutine(ActiveNarrator(true));
			
			UIPos = TGUIHome.Instance.BtnGacha.transform.position;

			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgShopEquip0",
				UIPos + Vector3.up * -0.05f,
				Vector3.zero, 60, 
				StepEventCallback, 
				null, 
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftBottom,
				TouchType.Click ); 
			
			while(TutoStep == 0)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			yield return StartCoroutine(ActiveNarrator(false));
			
			yield return TGUtil.WaitForEndOfFrame;
			yield return TGUtil.WaitForEndOfFrame;
			
			TGUIHome.Instance.OnGacha();

			yield return TGUtil.WaitForEndOfFrame;
			yield return TGUtil.WaitForEndOfFrame;

			while(TGWndGacha.Instance == null) {
				yield return TGUtil.WaitForEndOfFrame;
			}

			yield return TGUtil.WaitForEndOfFrame;
			yield return TGUtil.WaitForEndOfFrame;
			
			yield return StartCoroutine(ActiveNarrator(true));
			
			UIPos = TGUtil.GetChild(TGWndGacha.Instance.transform, "btn_ItemGacha").transform.position;
			
			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgShopEquip1",
				UIPos + Vector3.up * -0.05f,
				Vector3.zero, 45,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftBottom,
				TouchType.Click); 
			
			while(TutoStep == 1)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			TGWndGacha.Instance.OnItem();
			GameObject Btn1 = TGUtil.GetChild(TGUtil.GetChild(TGWndGacha.Instance.ItemList.transform, "grp_Gacha0").transform, "btn_Gacha_1");
			UIPos = Btn1.transform.position;

			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgShopEquip2", 
				UIPos,
				Vector3.zero, 400, 50,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop); 
			
			while(TutoStep == 2)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}

			TGWaitRing.Instance.Show(string.Empty, false);
			
			// The overlay is destroyed and its reference nulled before the gacha transition, so
			// the next ActiveNarrator(true) instantiates a new one.
			if(TutoWizet != null){
				Destroy(TutoWizet);
				TutoWizet = null;
			}
			
			yield return null;
			
			TGScreenTransition.Instance.StartTransition(delegate() {
				TGWndGacha.Instance.OnItemFreeOK();
			});

			while(TGGachaProcedure.Instance == null || TGUIWndScrLoading.Instance.IsShow() || !TGGachaProcedure.Instance.IsPlaying) {
				yield return TGUtil.WaitForEndOfFrame;
			}

			TGUtil.Adjust("0135_item_gacha_end");
			
			TGEventElementCondition RelCondition = quest.FindCondition(2930)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
		
			quest.TutorialProgress = 2940;

			TGWaitRing.Instance.Hide();

			while(TGWndGacha.Instance == null || !TGWndGacha.Instance.IsShow() || TGGachaProcedure.Instance.IsPlaying) {
				yield return TGUtil.WaitForEndOfFrame;
			}

			yield return TGUtil.WaitForEndOfFrame;
			yield return StartCoroutine(ActiveNarrator(true));

			TGUtil.Adjust("0136_equip_item_gacha_start");
			
			UIPos = TGUITopBar.Instance.BtnHome.transform.localPosition;
			UIPos = TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyPoint(UIPos) 
				+ TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,0,0));

			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgShopEquip3", 
				UIPos, Vector3.zero,
				120,80,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop); 
			
			while(TutoStep == 3)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			yield return StartCoroutine(ActiveNarrator(false));
			TGUITopBar.Instance.OnHome();
		}

		// Any item in the first three equipment slots of the hero found by KailCharacterIndex
		// counts as already equipped, and stage 2940 is then finished without the lesson.
		TGCharacterInfo hero = TGHeroes.Instance.GetHeroByIndex(TGGlobal.KailCharacterIndex).CharacterInfo;
		bool ischeck = false;
		
		if(hero.EquipItems[0].ItemID > 0 || hero.EquipItems[1].ItemID > 0 || hero.EquipItems[2].ItemID > 0) 
		{
			ischeck = true;
		}

		if(quest.TutorialProgress == 2940) {
			if(ischeck) {
				isRunning = true;
				TGEventElementCondition RelCondition = quest.FindCondition(2940)[0];
				yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
				
				quest.TutorialProgress = 2950;
			}
		}

		if(quest.TutorialProgress == 2940) {
			isRunning = true;
			
			TGSettings.Instance.Reset();
			yield return StartCoroutine(EnterHomeCheck());
			yield return StartCoroutine(ActiveNarrator(true));
			
			TutoStep = 4;
			UIPos = TGUIHome.Instance.BtnEquipment.transform.position;
			
			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgShopEquip4", 
				UIPos, Vector3.zero,
				60,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftBottom,
				TouchType.Click); 
			
			while(TutoStep == 4)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			yield return StartCoroutine(ActiveNarrator(false));

			TGUIHome.Instance.OnEquipment();

			while(TGWndItemManage.Instance == null)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			yield return StartCoroutine(ActiveNarrator(true));
			
			UIPos = TGUtil.GetChild(TGWndItemManage.Instance.EquipMenuRoot.transform, "btn_Equipment").transform.position;

			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgShopEquip5", 
				UIPos,
				Vector3.zero,
				560, 80,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftBottom
				); 
			
			while(TutoStep == 5)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			yield return StartCoroutine(ActiveNarrator(false));
			
			TGWndItemManage.Instance.OnEquip();

			while(TGWndHeroSelect.Instance == null)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			yield return TGUtil.GetWaitForSeconds(0.3f);

			TGHeroSlotPortrait tmpInfo = null;
			int posi = 0;
			// Finds the hero's portrait by CharacterID and records its index. posi stays 0 both
			// when the match is the first child and when no child matches; tmpInfo ends as the
			// match or the last child checked.
			for(int i=0; i<TGWndHeroSelect.Instance.m_ListView.m_scItemList.transform.childCount; i++)
			{
				tmpInfo = TGWndHeroSelect.Instance.m_ListView.m_scItemList.transform.GetChild(i).GetComponent<TGHeroSlotPortrait>();
				if(tmpInfo.CharacterInfo.CharacterID == TGGlobal.KailCharacterIndex)
				{
					UIPos = tmpInfo.transform.position;
					posi = i;
					break;
				}
			}
			yield return StartCoroutine(ActiveNarrator(true));

			// For posi 0 the step takes a single callback and a 1000-unit right shift for the
			// third argument; other indices pass both callbacks and a shift of 1.
			if(posi == 0)
			{
				TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgShopEquip6", 
				UIPos+Vector3.up * -0.05f,
				Vector3.right * 1000,
				155,180,
				StepEventCallback,
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftBottom
				); 
			}
			else
			{
				TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgShopEquip6", 
				UIPos+Vector3.up * -0.05f,
				Vector3.right * 1,
				155,180,
				StepEventCallback,
				StepEventCallback,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftBottom
				); 
			}

			
			while(TutoStep == 6)
			{
				
				yield return TGUtil.WaitForEndOfFrame;
			}
			tmpInfo.OnClick();


			
			while(TGWndEquipItem.Instance == null)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}

			TGItemSelSlot tmpitem = null;
			// Takes the first entry of the equipment list as the item to select.
			tmpitem = TGWndEquipItem.Instance.m_ListView.m_scItemList.transform.GetChild(0).GetComponent<TGItemSelSlot>();
			UIPos = tmpitem.transform.position;
			
			TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgShopEquip7", 
			UIPos+Vector3.up * -0.05f,
			Vector3.zero,
			155,195,
			StepEventCallback,
			null,
			TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.RightBottom
			); 
			
			while(TutoStep == 7)
			{
				
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			// Selects the item for the player. A stats-panel message follows that either callback
			// can advance, then the equip button.
			tmpitem.OnSelected();
			
			UIPos = TGUtil.GetChild(TGUtil.GetChild(TGWndEquipItem.Instance.transform, "grp_StatInfo").transform, "sprBg2").transform.position;
			TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgShopEquip8", 
			UIPos,
			Vector3.zero,
			820,120,
			StepEventCallback,
			StepEventCallback,
			TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.LeftCener
			); 
			
			while(TutoStep == 8)
			{
				
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			UIPos = TGWndEquipItem.Instance.BtnEquipOk.transform.position;
			TGUIWizTutorialNarrator.Instance.SetTutoData(
			"UIMsgShopEquip9", 
			UIPos,
			Vector3.zero,
			100, 80,
			StepEventCallback,
			null,
			TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftBottom
			); 
			
			while(TutoStep == 9)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}

			TGUtil.Adjust("0137_equip_item_gacha_end");

			// The routine confirms the equip itself, then finishes stage 2940 and moves to 2950.
			TGWndEquipItem.Instance.OnEquipOK();
			TGEventElementCondition RelCondition = quest.FindCondition(2940)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 2950;
			
			UIPos = TGUITopBar.Instance.BtnHome.transform.localPosition;
			UIPos = TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyPoint(UIPos) 
				+ TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,0,0));
			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgTutoGachaFomation10",  
				UIPos, Vector3.zero,
				120,80,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop); 
			
			
			TGUtil.Adjust("0138_buy_item_start");

			while(TutoStep == 10)
			{
				
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			yield return StartCoroutine(ActiveNarrator(false));
			TGUITopBar.Instance.OnHome();
		}

		// With less than 1000 gold, the shop lesson is skipped and progress moves to 2960.
		if(quest.TutorialProgress == 2950 && TGMasterInfos.Instance._MasterGold < 1000) {
			TGEventElementCondition RelCondition = quest.FindCondition(2940)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 2960;
		}

		if(quest.TutorialProgress == 2950) {
			isRunning = true;
			yield return StartCoroutine(EnterHomeCheck());
			yield return StartCoroutine(ActiveNarrator(true));
			TutoStep = 1;
			
			UIPos = TGUIHome.Instance.BtnShop.transform.position;
			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgShopBagage1", 
				UIPos, Vector3.zero,
				60,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop,
				TouchType.Click); 
			
			while(TutoStep == 1)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			yield return StartCoroutine(ActiveNarrator(false));

			TGUIHome.Instance.OnShop();

			while(TGWndShop.Instance == null)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			yield return StartCoroutine(ActiveNarrator(true));
			
			UIPos = TGUtil.GetChild(TGWndShop.Instance.transform, "btn_BuyItem").transform.position;

			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgShopBagage2", 
				UIPos,
				Vector3.zero,
				560, 80,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop); 
				
			while(TutoStep == 2)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			yield return StartCoroutine(ActiveNarrator(false));
			TGScreenTransition.Instance.StartTransition(delegate() {
				TGWndShop.Instance.OnShowItemShop();
			});
		
			while(TGWndItemShop.Instance == null)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			yield return StartCoroutine(ActiveNarrator(true));
			
			yield return TGUtil.WaitForEndOfFrame;
			yield return TGUtil.WaitForEndOfFrame;
			yield return TGUtil.WaitForEndOfFrame;

			// Item0 position plus a narrator-local offset of 20 left and 24 down, mapped into
			// world space.
			UIPos = TGUtil.GetChild(TGWndItemShop.Instance.transform, "Item0").transform.position 
				+ TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(-20, -24, 0))
				;
			
			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgShopBagage3", 
				UIPos, 
				Vector3.up * 1100 + Vector3.right * 510, 
				850, 135, 
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.MiddleBottom
				); 
			
			while(TutoStep == 3)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			TGWaitRing.Instance.Show(string.Empty, false);
			yield return StartCoroutine(ActiveNarrator(false));
			
			// Buys shop item 100 directly through the item shop window's own response handler. The
			// routine then waits for the get-item window and finishes stage 2950.
			TGWWW.Instance.RequestHttp(
				new TGPacketBuyShopItem(100), 
				new TGWWW.OnResponseDelegate(TGWndItemShop.Instance.OnResponseBuyShopItem));
			
			TGUtil.Adjust("0139_buy_item_end");

			while(TGUIWndGetItem.Instance == null)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			TGEventElementCondition RelCondition = quest.FindCondition(2950)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 2960;
			
			// Waits for the get-item popup to close before pointing home.
			while(TGUIWndGetItem.Instance.Root.activeSelf)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			yield return StartCoroutine(ActiveNarrator(true));

			TGUtil.Adjust("0140_battle_item_start");

			TGWaitRing.Instance.Hide();
			
			UIPos = TGUITopBar.Instance.BtnHome.transform.localPosition;
			UIPos = TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyPoint(UIPos) 
				+ TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,0,0));

			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgShopBagage4", 
				UIPos, Vector3.zero,
				120,80,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop); 
			
			while(TutoStep == 4)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			yield return StartCoroutine(ActiveNarrator(false));
			TGUITopBar.Instance.OnHome();
		}
		
		// A battle item already in slot 0 finishes stage 2960 silently.
		if(quest.TutorialProgress == 2960 && TGMasterInfos.Instance.BattleItems[0] > 0) {
			isRunning = true;
			
			TGEventElementCondition RelCondition = quest.FindCondition(2960)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 2970;
		}

		if(quest.TutorialProgress == 2960) {
			isRunning = true;
			yield return StartCoroutine(EnterHomeCheck());
			
			yield return StartCoroutine(ActiveNarrator(true));
			
			TutoStep = 5;
			UIPos = TGUIHome.Instance.BtnInventory.transform.position;
			
			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgShopBagage5", 
				UIPos, Vector3.zero,
				60,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop,
				TouchType.Click); 
			
			while(TutoStep == 5)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			TGUIHome.Instance.OnInventory();
			
			while(TGWndItemManage.Instance == null)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			UIPos = TGUtil.GetChild(TGWndItemManage.Instance.InventoryMenuRoot.transform, "btn_BattleUsingItem").transform.position;

			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgShopBagage6", 
				UIPos,
				Vector3.zero,
				560, 80,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftCener
				); 
			
			while(TutoStep == 6)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			TGWndItemManage.Instance.OnBattleUsingItem();

			while(TGWndItemBagage.Instance == null)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			TGItemSelSlot Btn1 = null;
			TGItemSelSlot tmpInfo = null;
			// Finds the active bag slot whose ItemIndex is 100, the item bought in the shop step.
			for(int i = 0; i < TGWndItemBagage.Instance.m_ListView.m_scItemList.transform.childCount; i++)
			{
				tmpInfo = TGWndItemBagage.Instance.m_ListView.m_scItemList.transform.GetChild(i).GetComponent<TGItemSelSlot>();
				
				if(tmpInfo != null && tmpInfo.gameObject.activeSelf && tmpInfo.ItemData != null && tmpInfo.ItemData.ItemIndex == 100)
				{
					Btn1 = tmpInfo;
					break;
				}
				
			}
			
			UIPos = Btn1.transform.position;
			UIPos = UIPos + TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,-15,0));

			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgShopBagage7", 
				UIPos, Vector3.zero,
				150,200,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.RightBottom); 
			
			while(TutoStep == 7)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			while(TGWndItemBagage.Instance == null)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			Btn1.OnSelected();


			TGWaitRing.Instance.Show(string.Empty, false);

			yield return StartCoroutine(ActiveNarrator(false));
			yield return TGUtil.GetWaitForSeconds(0f);

			yield return StartCoroutine(ActiveNarrator(true));
			
			TGWaitRing.Instance.Hide();
			UIPos = TGUtil.GetChild(TGWndItemBagage.Instance.GrpUsingItem.transform, "Item0").transform.position;
			
			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgShopBagage8", 
				UIPos, Vector3.zero,
				120,120,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop
				); 
			
			while(TutoStep == 8)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			// Equips the item into slot 0 and waits for BattleItems[0] to become non-zero. Only
			// then are stage 2970 finished and progress set to 3000.
			TGWndItemBagage.Instance.OnTouchBattieItem0();

			while(TGMasterInfos.Instance.BattleItems[0] == 0)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}

			TGEventElementCondition RelCondition = quest.FindCondition(2970)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			yield return TGEventManager.Instance.StartCoroutine(quest.ChangeProgress(3000));
			quest.TutorialProgress = 3000;


			TGWaitRing.Instance.Show(string.Empty, false);

			yield return StartCoroutine(ActiveNarrator(true));
			
			TGWaitRing.Instance.Hide();
			UIPos = TGUITopBar.Instance.BtnHome.transform.localPosition;
			
			UIPos = TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyPoint(UIPos) 
				+ TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,0,0));
			
			TGUIWizTutorialNarrator.Instance.SetTutoData(
				"UIMsgShopBagage9", 
				UIPos, Vector3.zero,
				120,80,
				StepEventCallback, 
				null,
				TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop); 
			
			while(TutoStep == 9)
			{
				yield return TGUtil.WaitForEndOfFrame;
			}
			
			TGUtil.Adjust("0141_battle_item_end");

			TGWaitRing.Instance.Show(string.Empty, false);
			
			yield return StartCoroutine(ActiveNarrator(false));
			
			if(TutoWizet != null){
				Destroy(TutoWizet);
			}

			TGUITopBar.Instance.OnHome();
			TGWaitRing.Instance.Hide();
			

			yield return StartCoroutine(EnterHomeCheck());
		
			yield return StartCoroutine(TGUIHome.Instance.HomeWndsRoutine());

			// With the item equipped, waits for the battle UI, clears both auto settings and
			// starts manual play, then points at the first item skill button. Here TutoStep is set
			// to 10 after SetTutoData, the value the wait loop checks.
			if(TGMasterInfos.Instance.BattleItems[0] > 0) {
				while(TGBattleUI.Instance == null) {
					yield return TGUtil.WaitForEndOfFrame;
				}

				TGSettings.Instance.IsSettingPlay = false;
				TGSettings.Instance.IsSettingAuto = false;

				TGBattleUI.Instance.OnPlay1();


				TGWaitRing.Instance.Show(string.Empty, false);
				
				while(!TGBattle.Instance.isStageStartNotify()) {
					yield return TGUtil.WaitForEndOfFrame;
				}

				while(!TGBattleUI.Instance.BattleUIRoot.activeSelf)
				{
					yield return TGUtil.WaitForEndOfFrame;
				}

				while(!TGSkillButtonPanel.Instance.ButtonParent.gameObject.activeSelf || TGBattle.Instance.isStageStartNotify()) {
					yield return TGUtil.WaitForEndOfFrame;
				}

				yield return StartCoroutine(ActiveNarrator(true));

				UIPos = TGItemSkillButtonPanel.Instance.Buttons[0].transform.position;
				TGUIWizTutorialNarrator.Instance.SetTutoData(
					"UIMsgShopBagage10",
					UIPos,
					Vector3.zero, 70,70,
					StepEventCallback, 
					StepEventCallback,
					TGUIWizTutorialNarrator.PointType.None, TGUIWizTutorialNarrator.Align.LeftTop); 

				TGWaitRing.Instance.Hide();

				TutoStep = 10;

				while(TutoStep == 10)
				{
					yield return TGUtil.WaitForEndOfFrame;
				}
				yield return StartCoroutine(ActiveNarrator(false));
			}

			TGWaitRing.Instance.Hide();

		}

		// Any path that ended below 3000 finishes stage 2970 here and sets progress to 3000.
		if(quest.TutorialProgress < 3000) {
			TGEventElementCondition RelCondition = quest.FindCondition(2970)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
		
			quest.TutorialProgress = 3000;
			yield return TGEventManager.Instance.StartCoroutine(quest.ChangeProgress(quest.TutorialProgress));
		}
		
		if(TutoWizet != null){
			Destroy(TutoWizet);
		}

		isRunning = false;
	}

	public void HolyTownStartTutorial (TGQuest quest)
	{
		StopAllCoroutinesEX();
		
		StartCoroutine("HolyTownStart", quest);
	}	

	/// <summary>
	/// Holy town tutorial, guided only when exactly one building exists. It walks the player
	/// through building a support structure and finishing it at once, finishing stages 3510, 3520
	/// and 3530 along the way. When the player leaves a step early, it loops back.
	/// </summary>
	private IEnumerator HolyTownStart (TGQuest quest)
	{


		// 튜토리얼 스킵할 때 컨디션 변경
		if(TGLoader.Instance == null || !TGLoader.Instance.IsTutorial) {

			isRunning = true;
			
			TGEventElementCondition RelCondition = null;
			quest.TutorialProgress = 3510;
			RelCondition = quest.FindCondition(quest.TutorialProgress)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 3520;
			RelCondition = quest.FindCondition(quest.TutorialProgress)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			
			quest.TutorialProgress = 3530;
			RelCondition = quest.FindCondition(quest.TutorialProgress)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));

			quest.TutorialProgress = 3600;
			yield return TGEventManager.Instance.StartCoroutine(quest.ChangeProgress(quest.TutorialProgress));			
			
			isRunning = false;
			yield break;
		}
		isRunning = true;
		
		// Waits for the loading image to hide and building data to arrive. A count other than one
		// skips the guided part and goes straight to finishing the stages.
		while(TGUIWndScrLoading.Instance.ImgRoot.activeSelf || TGHolyTownManager.Instance.BuildingDatas.Count == 0) {
			yield return null;
		}
		
		if(TGHolyTownManager.Instance.BuildingDatas.Count == 1) {
			
			isRunning = true;
			
			if(quest.TutorialProgress < 3510) {
				
				isRunning = true;
				quest.TutorialProgress = 3510;
			}
			
			Vector3 UIPos = Vector3.zero;

			// Outside home and start, the routine waits for the battle to be gone and points at
			// the home button first.
			if(quest.TutorialProgress == 3510 && TGSceneManager.Instance.GetCurrentScene() != TGSceneManager.TGScene.TG_START && TGUIHome.Instance == null) {
				isRunning = true;
				while(TGBattle.Instance != null || TGUIWndScrLoading.Instance.ImgRoot.activeSelf) {
					yield return TGUtil.WaitForEndOfFrame;
				}
				
				yield return TGUtil.WaitForEndOfFrame;
				yield return TGUtil.WaitForEndOfFrame;

			
				yield return StartCoroutine(ActiveNarrator(true));

				TutoStep = 0;
				UIPos = TGUITopBar.Instance.BtnHome.transform.localPosition;
				UIPos = TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyPoint(UIPos) 
					+ TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,0,0));
				
				TGUIWizTutorialNarrator.Instance.SetTutoData(
					"UIMsgHolyTown0", 
					UIPos, Vector3.zero,
					120,80,
					StepEventCallback, 
					null,
					TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop); 
				
				while(TutoStep == 0)
				{
					yield return TGUtil.WaitForEndOfFrame;
				}

				yield return StartCoroutine(ActiveNarrator(false));
				
				TGWaitRing.Instance.Show(string.Empty, false);
				
				TGWaitRing.Instance.Hide();
				
				TGUITopBar.Instance.OnHome();
			}
			
			if(quest.TutorialProgress < 3530) {
				
				isRunning = true;
				yield return StartCoroutine(EnterHomeCheck());
				
				TGWaitRing.Instance.Show(string.Empty, false);
				
				yield return StartCoroutine(ActiveNarrator(true, true));
				
				TGWaitRing.Instance.Hide();
				
				TutoStep = 0;
				TGUIWizTutorialNarrator.Instance.SetTutoData(
					"UIMsgHolyTown0",
					TGUIHome.Instance.BtnHolyTown.transform.position + TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,-10,0)),
					Vector3.zero, 100, 
					StepEventCallback, 
					null, 
					TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop,
					TouchType.Click); 
				
				while(TutoStep == 0)
				{
					yield return TGUtil.GetWaitForSeconds(0);
				}

				yield return StartCoroutine(ActiveNarrator(false));

				TGUIHome.Instance.BtnHolyTown.state = UIButtonColor.State.Pressed;
				TGUIHome.Instance.OnShowHolyTown();
				
				while(TGHolyTownSystem.Instance == null || TGHolyTownUI.Instance == null)
				{
					yield return TGUtil.GetWaitForSeconds(0);
				}
				
				yield return StartCoroutine(ActiveNarrator(true));
				
				TutoStep = 1;
				
				TGUIWizTutorialNarrator.Instance.SetTutoData("UIMsgHolyTown1", StepEventCallback);
				while(TutoStep == 1)
				{
					yield return TGUtil.WaitForEndOfFrame;
				}
				
				GameObject bd = null;
				
				// Outer loop repeats the steps from the construction button through placement
				// while TutoStep is 6 or less. Leaving placement mode sets TutoStep back to 2 and
				// restarts the loop.
				while(TutoStep <= 6)
				{
					UIPos = TGHolyTownUI.Instance.BtnConstruction.transform.localPosition;
					UIPos = TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyPoint(UIPos) 
						+ TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,0,0));
					TGUIWizTutorialNarrator.Instance.SetTutoData(
						"UIMsgHolyTown2",  
						UIPos, Vector3.right * -200,
						60,
						StepEventCallback, 
						null,
						TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop,
						TouchType.Click);

					// If the construction window is already open, this step counts as done without
					// a tap.
					while(TutoStep == 2)
					{

						yield return TGUtil.WaitForEndOfFrame;
						
						if(TGUIWndHTConstruction.Instance != null && TGUIWndHTConstruction.Instance.RootObject)
						{
							TutoStep = 3;
							
						}
						
					}
					
					TGHolyTownUI.Instance.OnClickConstruction();

					if(TGUIWndHTConstruction.Instance == null) {
						yield return TGUtil.WaitForEndOfFrame;
					}
					
					UIPos = TGUtil.GetChild(TGUIWndHTConstruction.Instance.transform, "btn_SupportBd").transform.position;
					
					TGUIWizTutorialNarrator.Instance.SetTutoData(
						"UIMsgHolyTown3",  
						UIPos, Vector3.zero,
						500, 70, 
						StepEventCallback, 
						null,
						TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop
						); 
					
					while(TutoStep == 3)
					{
						yield return TGUtil.WaitForEndOfFrame;
					}
					
					TGUIWndHTConstruction.Instance.OnSelectSupport();
					
					UIPos = TGUIWndHTConstruction.Instance.TypeListRoot.transform.GetChild(0).transform.position 
						+ TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,30,0));
					
					TGUIWizTutorialNarrator.Instance.SetTutoData(
						"UIMsgHolyTown4", 
						UIPos, Vector3.zero,
						500, 130, 
						StepEventCallback, 
						null,
						TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop
						); 
					
					while(TutoStep == 4)
					{
						yield return TGUtil.WaitForEndOfFrame;
					}

					TGWaitRing.Instance.Show(string.Empty, true);

					// Stage 3510 is finished once the building type is chosen. The routine then
					// waits until GetItemCount(9001) is at least 2 and gold is at least 250 before
					// picking the first building.
					if(quest.TutorialProgress == 3510) {
						TGUIWizTutorialNarrator.IsNullActive = true;
						TGEventElementCondition RelCondition = quest.FindCondition(3510)[0];
						yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
						
						quest.TutorialProgress = 3520;
						TGUIWizTutorialNarrator.IsNullActive = false;
					}
					
					while(TGBagage.Instance.GetItemCount(9001) < 2 || TGMasterInfos.Instance._MasterGold < 250) {
						yield return TGUtil.WaitForEndOfFrame;
					}

					TGWaitRing.Instance.Hide();
					
					TGUIWndHTConstruction.Instance.OnClickBuildingConstruct(TGUIWndHTConstruction.Instance.CurBuildings[0].Index);
					UIPos = TGUIWndHTConstruction.Instance.ConstructionBtn.transform.position;
					
					TGUIWizTutorialNarrator.Instance.SetTutoData(
						"UIMsgHolyTown5", 
						UIPos, Vector3.right * -700 + Vector3.up*550,
						190, 30,
						StepEventCallback, 
						null,
						TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.RightCenter
						); 
					
					while(TutoStep == 5)
					{
						yield return TGUtil.WaitForEndOfFrame;
					}
					
					TGUIWndHTConstruction.Instance.OnConstructBuilding();
					
					while(TGHolyTownSystem.Instance.CurrentBuildingObject == null)
					{
						yield return TGUtil.WaitForEndOfFrame;
					}
					
					bd = TGHolyTownSystem.Instance.CurrentBuildingObject;

					TGUIWizTutorialNarrator.Instance.SetTutoData("UIMsgHolyTown6", Vector3.right * -450 + Vector3.up*490, TGUIWizTutorialNarrator.Align.RightCenter);

					// The placement message has no narrator callback. Instead, the OK button of
					// the confirm UI gets a handler that sets TutoStep to 7.
					EventDelegate.Add(TGUtil.GetChild(TGHolyTownUI.Instance.ConsConfirmUI.transform, "btn_OK").GetComponent<UIButton>().onClick, () => {
						TutoStep = 7;
					});
					
					// While placing, a missing holy town system ends the routine. A return to
					// ConstructMODE.Normal resets TutoStep to 2, so the outer loop starts over.
					while(TutoStep == 6)
					{
						yield return TGUtil.WaitForEndOfFrame;
						
						if(TGHolyTownSystem.Instance == null) {
							isRunning = false;
							yield break;
						}
						
						if(TGHolyTownSystem.Instance.IsConstructMode == TGHolyTownSystem.ConstructMODE.Normal)
						{
							TutoStep = 2;
						}
					}
				}
				
				
				// Second loop, for steps 7 and 8. It finishes stages 3520 and 3530, waits for the
				// new building's progress value to be non-zero, opens the building, and points at
				// the immediate-finish button.
				while(TutoStep <= 8)
				{
					// 3520에서 승인해
					if(quest.TutorialProgress == 3520) {
						TGUIWizTutorialNarrator.IsNullActive = true;
						TGEventElementCondition RelCondition = quest.FindCondition(3520)[0];
						yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
						
						TGUIWizTutorialNarrator.IsNullActive = false;
						RelCondition = quest.FindCondition(3530)[0];
						yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
						quest.TutorialProgress = 3530;
					}

					TGWaitRing.Instance.Show(string.Empty, true);

					
					yield return StartCoroutine(ActiveNarrator(false));
					while (bd.GetComponent<TGHolyTownBuilding>() == null) {
						yield return TGUtil.WaitForEndOfFrame;
					}
					
					while(bd.GetComponent<TGHolyTownBuilding>().BuildingInfoProgressValue == 0) {
						yield return TGUtil.WaitForEndOfFrame;
					}
					
					bd.GetComponent<TGHolyTownBuilding>().OnClicked();
					TGWaitRing.Instance.Hide();
					yield return StartCoroutine(ActiveNarrator(true));
					
					UIPos = TGUtil.GetChild(TGHolyTownUI.Instance.BottomMenuGrpType1.transform, "BottomMenu_immediFinish").transform.localPosition;
					
					// Places the pointer 300 narrator units below the button's mapped position.
					UIPos = TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyPoint(UIPos) 
						+ TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,-300,0))
						;
					
					TGUIWizTutorialNarrator.Instance.SetTutoData(
						"UIMsgHolyTown7", 
						UIPos, Vector3.zero,
						110, 20,
						StepEventCallback, 
						null,
						TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftBottom
						); 
					
					while(TutoStep == 7)
					{
						yield return TGUtil.WaitForEndOfFrame;
						
						// If the building is no longer constructing, or is constructing with
						// progress 0, the step jumps to 9 and the loop ends.
						if(bd.GetComponent<TGHolyTownBuilding>().HolyTownBuildingData.Action != TGHolyTownManager.ActionType.Constructing 
						   || (bd.GetComponent<TGHolyTownBuilding>().HolyTownBuildingData.Action == TGHolyTownManager.ActionType.Constructing 
						    && bd.GetComponent<TGHolyTownBuilding>().BuildingInfoProgressValue == 0))
						{
							TutoStep = 9;
						}
					}
					if(TutoStep == 8)
					{
						TGHolyTownUI.Instance.OnImmediFinish();
						
						while(TGUIWndUseStone.Instance == null)
						{
							yield return TGUtil.WaitForEndOfFrame;
						}
						
						UIPos = TGUtil.GetChild(TGUIWndUseStone.Instance.transform, "btn_Complete").transform.localPosition;
						
						UIPos = TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyPoint(UIPos) 
							+ TGUIWizTutorialNarrator.Instance.transform.localToWorldMatrix.MultiplyVector(new Vector3(0,0,0));
						
						TGUIWizTutorialNarrator.Instance.SetTutoData(
							"UIMsgHolyTown8", 
							UIPos, Vector3.up * 30,
							195, 30,
							StepEventCallback, 
							null,
							TGUIWizTutorialNarrator.PointType.Arrow, TGUIWizTutorialNarrator.Align.LeftTop
							); 
						
						while(TutoStep == 8)
						{
							yield return TGUtil.WaitForEndOfFrame;
							
							// In the use-stone step, completion or the build-complete popup moves
							// TutoStep to 9. Closing the use-stone window without finishing drops
							// it back to 7, so the loop shows the immediate-finish pointer again.
							if(bd.GetComponent<TGHolyTownBuilding>().BuildingInfoProgressValue <= 0 ||
							   (TGHolyTownUI.Instance.WndBuildComplete.PopupRoot != null && TGHolyTownUI.Instance.WndBuildComplete.PopupRoot.activeSelf))
							{
								TutoStep = 9;
							}
							else if(TGUIWndUseStone.Instance == null || !TGUIWndUseStone.Instance.isShow())
							{
								TutoStep = 7;
							}
						}
					}
				}
				
				TGWaitRing.Instance.Hide();
				TGUIWizTutorialNarrator.Instance.InitTutoData();
				TGUIWizTutorialNarrator.Instance.SetNarratorPosition(Vector3.right * 300);
				
				TGUIWizTutorialNarrator.Instance.SetTutoData("UIMsgHolyTown9", StepEventCallback);

				while(TutoStep == 9)
				{
					yield return TGUtil.WaitForEndOfFrame;
				}
				yield return StartCoroutine(ActiveNarrator(false));

				if(TutoWizet != null){
					Destroy(TutoWizet);
				}
			}
		}
		
		// Finishes whichever of stages 3510, 3520 and 3530 are still open, in order, then sets
		// 3600. Progress 3510 falls through all three ifs.
		if(quest.TutorialProgress < 3600) {
			TGEventElementCondition RelCondition;
			if(quest.TutorialProgress == 3510) {
				
				TGUIWizTutorialNarrator.IsNullActive = true;
				RelCondition = quest.FindCondition(3510)[0];
				yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
				
				quest.TutorialProgress = 3520;
				TGUIWizTutorialNarrator.IsNullActive = false;
			}
			
			if(quest.TutorialProgress == 3520) {
				TGUIWizTutorialNarrator.IsNullActive = true;

				RelCondition = quest.FindCondition(3520)[0];
				yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
				
				quest.TutorialProgress = 3530;
				TGUIWizTutorialNarrator.IsNullActive = false;

			}
			
			if(quest.TutorialProgress == 3530) {
				RelCondition = quest.FindCondition(3530)[0];
				yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
				
				quest.TutorialProgress = 3600;
			}
			
			quest.TutorialProgress = 3600;
			yield return TGEventManager.Instance.StartCoroutine(quest.ChangeProgress(quest.TutorialProgress));
			yield return StartCoroutine(ActiveNarrator(false));
			if(TutoWizet != null){
				Destroy(TutoWizet);
			}
		}
		
		isRunning = false;
		yield return StartCoroutine(ActiveNarrator(false));
		if(TutoWizet != null){
			Destroy(TutoWizet);
		}
		isRunning = false;
	}
	#endregion

	public void Step1StopTutorial (TGQuest quest)
	{
		// Stops only its own routine before restarting it, so other tutorials and the raid loop
		// keep running.
		StopCoroutine("Step1StopTutorialRoutine");
		StartCoroutine("Step1StopTutorialRoutine", quest);
	}
	
	private IEnumerator Step1StopTutorialRoutine (TGQuest quest)
	{
		// Relies on the scene enum order: waits until the current scene comes after TG_TUTORIAL.
		while(TGSceneManager.Instance.GetCurrentScene() <= TGSceneManager.TGScene.TG_TUTORIAL)
		{
			yield return null;
		}
		
		// When step 2 is already open, waits for CurProgress to reach 7010 and moves progress to
		// 7100 without narration.
		if(TGGlobal.isStep2Open) {
			
			isRunning = true;
			
			while(quest.CurProgress < 7010)
			{
				yield return null;
			}
			
			yield return TGEventManager.Instance.StartCoroutine(quest.ChangeProgress(7100));
			quest.TutorialProgress = 7100;

			// The home window queue runs only if home exists and isRunning is still set. A
			// StopAllCoroutinesEX from another tutorial would have cleared the flag.
			if(TGUIHome.Instance && isRunning)
				yield return StartCoroutine(TGUIHome.Instance.HomeWndsRoutine());
			
			isRunning = false;
			yield break;
		}
		
		// Progress below 7010 is raised to 7010 after one frame, so the narration branch below
		// runs.
		if(quest.TutorialProgress < 7010) {
			isRunning = true;

			yield return null;
			quest.TutorialProgress = 7010;
		}
		
		if(quest.TutorialProgress == 7010) {
			
			isRunning = true;
			
			yield return StartCoroutine(ActiveNarrator(true, true));
			
			TutoStep = 0;
			TGUIWizTutorialNarrator.Instance.SetTutoData("UIMsgStep1Stop0", StepEventCallback);
			
			while(TutoStep == 0)
			{
				yield return null;
			}

			TGEventElementCondition RelCondition = quest.FindCondition(7020)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			quest.TutorialProgress = 7030;
			
			yield return StartCoroutine(ActiveNarrator(false));
			if(TutoWizet != null){
				Destroy(TutoWizet);
			}
		}
		
		if(TGUIHome.Instance && isRunning)
			yield return StartCoroutine(TGUIHome.Instance.HomeWndsRoutine());
		
		isRunning = false;
	}
	
	public void Step2StopTutorial (TGQuest quest)
	{
		StopAllCoroutinesEX();
		StartCoroutine("Step2StopTutorialRoutine", quest);
	}
	
	private IEnumerator Step2StopTutorialRoutine (TGQuest quest)
	{
		// Waits for a scene after TG_TUTORIAL and ends at once when step 3 is open. Otherwise,
		// three messages are shown with TutoStep reset to 0 before each, then condition 16301 and
		// the quest finish are sent.
		while(TGSceneManager.Instance.GetCurrentScene() <= TGSceneManager.TGScene.TG_TUTORIAL) {
			yield return null;
		}
		
		if(TGGlobal.isStep3Open) {
			yield break;
		}
		
		if(quest.TutorialProgress < 16300) {
			isRunning = true;
			
			yield return null;
			quest.TutorialProgress = 16300;
		}
		
		if(quest.TutorialProgress == 16300) {
			isRunning = true;
			
			yield return StartCoroutine(ActiveNarrator(true, true));
			
			TutoStep = 0;
			TGUIWizTutorialNarrator.Instance.SetTutoData("UIMsgStep2Stop0", StepEventCallback);
			
			while(TutoStep == 0)
			{
				yield return null;
			}

			TutoStep = 0;
			TGUIWizTutorialNarrator.Instance.SetTutoData("UIMsgStep2Stop1", StepEventCallback);
			
			while(TutoStep == 0)
			{
				yield return null;
			}

			TutoStep = 0;
			TGUIWizTutorialNarrator.Instance.SetTutoData("UIMsgStep2Stop2", StepEventCallback);
			
			while(TutoStep == 0)
			{
				yield return null;
			}

			TGEventElementCondition RelCondition = quest.FindCondition(16301)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			quest.TutorialProgress = 16302;
			
			yield return StartCoroutine(ActiveNarrator(false));
			if(TutoWizet != null){
				Destroy(TutoWizet);
			}
			yield return TGEventManager.Instance.StartCoroutine(quest.SendFinishQuest());
		}else if(quest.TutorialProgress == 16301) {
			TGEventElementCondition RelCondition = quest.FindCondition(16301)[0];
			yield return TGEventManager.Instance.StartCoroutine(quest.OnConditionFinished(RelCondition));
			quest.TutorialProgress = 16302;

			yield return TGEventManager.Instance.StartCoroutine(quest.SendFinishQuest());
		}

		if(TGUIHome.Instance && isRunning)
			yield return StartCoroutine(TGUIHome.Instance.HomeWndsRoutine());
	
		isRunning = false;
	}

	public void RaidOpenProcedure (TGQuest quest)
	{
		// Restarts only its own named routine, so it can run next to another tutorial; a
		// StopAllCoroutinesEX call still stops it.
		StopCoroutine("RaidOpenProcedureRoutine");
		StartCoroutine("RaidOpenProcedureRoutine", quest);
	}

	public IEnumerator RaidOpenProcedureRoutine (TGQuest quest)
	{
		isRaidOpenRunning = true;
		// Polls every frame until the quest reports finished, and acts only on the home screen
		// after three frames and EnterHomeCheck. With no tutorial running and master level 10 or
		// more, it narrates three messages and sends the finish. If a tutorial is running at that
		// level, it sends the finish silently.
		while(true)
		{
			if(quest.IsFinished()) {
				break;
			}
			if(TGUIHome.Instance != null) {
				yield return null;
				yield return null;
				yield return null;

				yield return StartCoroutine(EnterHomeCheck());
				if(!isRunning) {
					if (TGUIHome.Instance != null && 10 <= TGMasterInfos.Instance.MasterLevel) {
						isRunning = true;
						yield return StartCoroutine(ActiveNarrator(true, true));
						
						TutoStep = 0;
						TGUIWizTutorialNarrator.Instance.SetTutoData("UIMsgRaidOpen1", StepEventCallback);
						while(TutoStep == 0)
						{
							yield return null;
						}
						
						TutoStep = 1;
						TGUIWizTutorialNarrator.Instance.SetTutoData("UIMsgRaidOpen2", StepEventCallback);
						while(TutoStep == 1)
						{
							yield return null;
						}
						
						TutoStep = 2;
						TGUIWizTutorialNarrator.Instance.SetTutoData("UIMsgRaidOpen3", StepEventCallback);
						while(TutoStep == 2)
						{
							yield return null;
						}
						
						yield return StartCoroutine(ActiveNarrator(false));
						
						yield return TGEventManager.Instance.StartCoroutine(quest.SendFinishQuest());
						
						if(TGUIHome.Instance && isRunning) {
							yield return StartCoroutine(TGUIHome.Instance.HomeWndsRoutine());
						}
					
						isRunning = false;
					} else if(TGUIHome.Instance != null && 10 > TGMasterInfos.Instance.MasterLevel && isRaidOpenRunning) {
						isRaidOpenRunning = false;
						yield return StartCoroutine(TGUIHome.Instance.HomeWndsRoutine());
					}
				} else {
					if(TGUIHome.Instance != null && 10 <= TGMasterInfos.Instance.MasterLevel) {
						yield return TGEventManager.Instance.StartCoroutine(quest.SendFinishQuest());
					}
				}
			}
			
			yield return null;
		}
		isRaidOpenRunning = false;
	}
}
