/*
 * Plays scripted scenes from a CSV text asset. Each row whose Command column names a known element
 * class becomes a TGADVElement, and a coroutine executes the list in order while the elements call
 * back into this component to change backgrounds, character illustrations, dialog, narration,
 * choices, input and emoticons. PlayADVCoroutine is the entry point: on first use it instantiates
 * the UI prefab and GatherUIs caches its widgets and wires button callbacks, then Reset, script
 * loading, asset loading and playback follow in that order. Button handlers forward clicks to the
 * element being executed, and act only while isPlaying is true. Skipping, auto-advance,
 * breakpoints and line jumps steer the flow through the shared NeedSkip, isAutoDialog, BreakPoint
 * and TargetLine fields, and a log of shown lines is built as text appears.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TGADVSystem : MonoBehaviour {

	public const int CharDepth = 5;
	public const int BGDepth = 0;

	//######################
	//Static Variables
	//######################
	private static WeakReference s_Instance = new WeakReference(null);

	/// <summary>
	/// Returns the component registered by the most recent Awake. The WeakReference does not keep
	/// it alive, so the result is null before any Awake or after the object has been collected.
	/// </summary>
	public static TGADVSystem Instance {
		get{
			return (TGADVSystem)s_Instance.Target;
		}
	}

	/// <summary>
	/// True from the start of PlayADVRoutine until Reset; the click, skip, auto and log handlers do
	/// nothing while it is false.
	/// </summary>
	public bool isPlaying{
		get{
			return _isPlaying;
		}
	}
	//######################
	//Valiables
	//######################

	//ADV object
	[System.NonSerialized]
	[HideInInspector]
	public Transform ADVObject;

	//Background image
	//0 : next image
	//1 : current image
	[System.NonSerialized]
	[HideInInspector]
	public UITexture[] BGSprite;

	[System.NonSerialized]
	[HideInInspector]
	public UITexture OverlayEffect;

	/// <summary>
	/// Three character illustration slots. Methods that take a slot from scripts use 1-based
	/// numbers (pos - 1 indexes here), while SetFrameInStartPos uses 0-based indices.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public TGUICharIllust[] CharSprites;
	[System.NonSerialized]
	[HideInInspector]
	public TGUICharIllust[] CharSpritesMove;

	/// <summary>
	/// Parent transform of each illustration, so moving it carries the illustration and its
	/// emoticon root together.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public Transform[] CharTweenAnimObject;

	[System.NonSerialized]
	[HideInInspector]
	public string[] TweenPosTextureName;

	//Narrator image
	private UISprite NarratorBG;

	//Narrator text
	private UILabel NarratorLabel;

	//Dialog message
	private UILabel MessageLabel;

	/// <summary>
	/// Animates MessageLabel's text; its OnAnimFinished event drives OnDialogTextAnimFinished, and
	/// closing the log forces its text to finish.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public TGLabelTextDirector MessageLabelTextDirector;

	//ADV UI
	public GameObject ADVRoot;

	[System.NonSerialized]
	[HideInInspector]
	public GameObject DialogRoot;
	[System.NonSerialized]
	[HideInInspector]
	public GameObject SelButtonssRoot;
	[System.NonSerialized]
	[HideInInspector]
	public GameObject InputRoot;
	[System.NonSerialized]
	[HideInInspector]
	public GameObject NarrationRoot;		
	/// <summary>
	/// True while the dialog panel is meant to be shown: set by SetDialog and HideWndDialogLog,
	/// cleared by SetNarration, the input dialog and CloseDialogs.
	/// </summary>
	public bool DialogRootActive = false;

	private UIEventTrigger DialogCloseBtn;
	private UIButton DialogLogCloseBtn;

	/// <summary>
	/// These parents are hidden while the log window is open and shown again by HideWndDialogLog.
	/// </summary>
	public Transform DialogRootParent;
	public Transform NarrationRootParent;

	//Log
	[System.NonSerialized]
	[HideInInspector]
	public GameObject DialogLogWnd;

	//Selectable
	private UIButton[] SelButtons;
	private UILabel[] SelButtonLabels;

	//Controllers
	private UIButton SkipButton;
	private UIButton StopButton;
	private UIButton LogButton;
	/// <summary>
	/// Written only through StopBtnLabelSet, which keeps the Auto/Stop button label in step;
	/// AutoRoutine keeps running while it is true.
	/// </summary>
	private bool isAutoDialog;
	/// <summary>
	/// Copied from the isLast argument of SetDialog or SetNarration. While true, a finished dialog
	/// text shows DialogMark instead of notifying the element, and AutoRoutine does not advance.
	/// </summary>
	private bool isLastDialog;

	//Narration
	private UILabel NarrationLabel;

	[System.NonSerialized]
	[HideInInspector]
	public TGLabelTextDirector NarrationLabelTextDirector;	
	private UIEventTrigger NarrationClose;

	//Input
	private UIInput Input;
	private UILabel InputMsg;
	private UILabel InputTitle;
	private UIButton InputOKButton;

	/// <summary>
	/// Full-screen panel faded by FadeEffectRoutine, which reaches it through Instance.
	/// </summary>
	public UIPanel ADVToolFadeEffectPanel;

	//Object
	[System.NonSerialized]
	[HideInInspector]
	public UISprite[] Emoticons;

	[System.NonSerialized]
	[HideInInspector]
	public GameObject[] EmoticonRoots;

	//Data Controll
	[System.NonSerialized]
	[HideInInspector]
	public bool NeedSkip = false;
	[System.NonSerialized]
	[HideInInspector]
	public int TargetLine = -1;

	public int SelButtonGap = 90;

	[System.NonSerialized]
	[HideInInspector]
	public GameObject PointingHand;

	[System.NonSerialized]
	[HideInInspector]
	public TGCharprefabsTable.CharPrefab[] CharTables;
	[System.NonSerialized]
	[HideInInspector]
	public Vector3[] CharPosList;
	[System.NonSerialized]
	[HideInInspector]
	public Vector3[] CharPosListMoveOnly;

	/// <summary>
	/// Last facial applied per slot, so SetDialog reloads an illustration only when the facial
	/// changes.
	/// </summary>
	protected TGADV.Facial[] CharFacials;
	/// <summary>
	/// Script-given name per slot. Dialog and bounce commands that name a speaker instead of giving
	/// a slot number are matched against these.
	/// </summary>
	protected string[] NarratorNames;
	/// <summary>
	/// 1-based slots of the speakers of the most recent SetDialog call.
	/// </summary>
	public int[] CurNarratorNum;

	[System.NonSerialized]
	[HideInInspector]
	public bool currentbg = true;

	//Elements
	[System.NonSerialized]
	[HideInInspector]
	public List<TGADVElement> ADVElements = new List<TGADVElement>();
	/// <summary>
	/// Element currently executing; click callbacks reach it only if its runtime type matches the
	/// panel clicked.
	/// </summary>
	private TGADVElement CurADVElement = null;
	protected bool _isPlaying = false;

	/// <summary>
	/// Cleared at the start of each run; if true at the end and restoreBGM was requested, the
	/// default BGM is played.
	/// </summary>
	public bool IsBGMChanged = false;

	/// <summary>
	/// Toggled by OnToggleVoice; PlaySound and PlayVoice do nothing while it is false.
	/// </summary>
	private bool EnableVoice = true;

	//Emoticon prefab list
	public List<GameObject> SkDataTables;

	public Transform LogsGridRoot;
	public GameObject DefaultLogPrefabObj;
	/// <summary>
	/// One row of the dialog log. Consecutive lines from the same narrator are merged into one
	/// entry by appending to Message.
	/// </summary>
	public class LogPrefab
	{
		public int Index;
		public string NarratorName;
		public string Message;
		public LogPrefab(int Index,string NarratorName, string Message)
		{
			this.Index = Index;
			this.NarratorName = NarratorName;
			this.Message = Message;
		} 
	}
	/// <summary>
	/// Keyed by LogsIndex, which counts up from 0 without gaps during a run, so ShowWndDialogLog
	/// can read keys 0 through Count - 1 in order.
	/// </summary>
	private Dictionary<int,LogPrefab> DialogLogs = new Dictionary<int, LogPrefab>();
	private int LogsIndex = 0;
	/// <summary>
	/// "#" marks narration, so a dialog line after narration starts a new log entry unless its
	/// narrator name is also "#".
	/// </summary>
	private string LogsLastNarrator = string.Empty;

	/// <summary>
	/// Shown when the text of the last dialog line finishes animating.
	/// </summary>
	public GameObject DialogMark;

	[System.NonSerialized]
	[HideInInspector]
	public readonly float DialogWaitTime = 1f;
	[System.NonSerialized]
	[HideInInspector]
	public readonly float NarrationWaitTime = 3f;

	/// <summary>
	/// Parts of the narrator name plate, resized and placed in SetDialog to fit the printed name.
	/// </summary>
	public UISprite narratorbg;
	public UISprite narratorbg1;
	public UISprite narratorbg2;
	public UISprite narratorbg3;
	public UISprite narratorbg4;
	public UISprite narratorbg5;

	/// <summary>
	/// Script name of the current run, used to pick the event strings reported at start, skip and
	/// end.
	/// </summary>
	private string InName = string.Empty;

	public delegate void InputDelegate(string inputvalue);
	private InputDelegate CurInputDelegate;
	private int InputMinLimit;
	/// <summary>
	/// Number of elements started in this run; compared with BreakPoint.
	/// </summary>
	private int CurSceneIndex = 0;
	/// <summary>
	/// The first BreakPoint elements of a run are started without waiting for them to finish.
	/// </summary>
	private int BreakPoint = 0;
	/// <summary>
	/// Seconds since auto mode last advanced or since dialog text finished; reset by SetNarration,
	/// by OnDialogTextAnimFinished in auto mode and by AutoRoutine.
	/// </summary>
	private float AutoProcessedTime = 0f;
	#region UnityEvent
	/// <summary>
	/// Registers the singleton, then fills SkDataTables with one emoticon prefab per TGADV.Emotion
	/// value. Loading is asynchronous through TGLoader when its instance exists and synchronous
	/// otherwise. SetEmoticon indexes the list by (int)EmotionType, which matches this order when
	/// the enum values run 0, 1, 2 and so on.
	/// </summary>
	public virtual void Awake()
	{
		s_Instance.Target = this;
		if (TGLoader.Instance) {
			StartCoroutine(InitEmoticonTableAsset());
		} else {
			InitEmoticonTable();
		}
	}
	#endregion
	#region private Methods
	/// <summary>
	/// Runs once per instantiated UI prefab, right after PlayADVCoroutine creates it. It finds
	/// children by name, caches their components, subscribes the text director, registers button
	/// callbacks and hides the log and dialog panels. Every later method assumes these fields are
	/// filled, so the names looked up here must match the prefab's objects.
	/// </summary>
	protected void GatherUIs()
	{
		if(ADVObject == null)return;
		
		BGSprite = new UITexture[2];
		for(int i = 0 ; i < BGSprite.Length; i++)
		{
			BGSprite[i] = TGUtil.GetChild(ADVObject,"sprADVbg" + (i+1)).GetComponent<UITexture>();
		}
		OverlayEffect = TGUtil.GetChild(ADVObject, "OverlaySprite").GetComponent<UITexture>();
		
		TweenPosTextureName = new string[3];
		CharSprites = new TGUICharIllust[3];
		CharTweenAnimObject = new Transform[3];
		for (int i = 0; i < CharSprites.Length; i++) {
			CharSprites [i] = TGUtil.GetChild (ADVObject, "charIllust" + (i + 1).ToString ()).GetComponentInChildren<TGUICharIllust> ();
			// Tweens target this parent, so the illustration keeps its own local offset inside it.
			CharTweenAnimObject [i] = CharSprites [i].transform.parent;
		}
		NarratorBG = TGUtil.GetChild(ADVObject, "narratorbg").GetComponent<UISprite>();
		NarratorLabel = TGUtil.GetChild(ADVObject, "narrator").GetComponent<UILabel>();
		MessageLabel = TGUtil.GetChild(ADVObject, "message").GetComponent<UILabel>();
		MessageLabelTextDirector = TGUtil.GetChild (ADVObject, "message").GetComponent<TGLabelTextDirector> ();
		// Subscribed once per prefab instance, so each finished dialog text animation calls
		// OnDialogTextAnimFinished once.
		MessageLabelTextDirector.OnAnimFinished += OnDialogTextAnimFinished;
		NarratorBG.gameObject.SetActive(false);
		NarratorLabel.text = string.Empty;
		MessageLabel.text = string.Empty;
		
		
		ADVRoot = TGUtil.GetChild(ADVObject, "root").gameObject;

		DialogRootParent = TGUtil.GetChild (ADVObject, "dialogRootParent").transform;
		DialogRoot = TGUtil.GetChild(DialogRootParent, "dialogRoot").gameObject;
		SelButtonssRoot = TGUtil.GetChild(ADVObject, "btns").gameObject;
		InputRoot = TGUtil.GetChild(ADVObject, "Input").gameObject;

		NarrationRootParent = TGUtil.GetChild (ADVObject, "narrationRootParent").transform;
		NarrationRoot = TGUtil.GetChild(NarrationRootParent, "narrationRoot").gameObject;

		DialogCloseBtn = TGUtil.GetChild(ADVObject, "messagebg2").GetComponent<UIEventTrigger>();
		DialogLogWnd = TGUtil.GetChild(ADVRoot.transform, "grp_LogPopup").gameObject;
		DialogLogCloseBtn = TGUtil.GetChild (DialogLogWnd.transform, "btnClose").GetComponent<UIButton> ();
		LogsGridRoot = TGUtil.GetChild(DialogLogWnd.transform, "Grid").transform;
		DefaultLogPrefabObj = TGUtil.GetChild(DialogLogWnd.transform, "grp_Dialog").gameObject;
		TGUtil.GetChild (DefaultLogPrefabObj.transform, "lbl_Name").GetComponent<UILabel> ().text = string.Empty;
		TGUtil.GetChild (DefaultLogPrefabObj.transform, "lbl_Text").GetComponent<UILabel> ().text = string.Empty;

		// Solid black underlay made from the built-in white texture tinted black, behind both
		// background slots.
		UITexture BACK = TGUtil.GetChild(ADVObject, "sprADVbgBACK").GetComponent<UITexture>();
		BACK.mainTexture = Texture2D.whiteTexture;
		BACK.color = Color.black;

		DialogMark = TGUtil.GetChild(ADVObject, "btnDialog_Mark").gameObject;

		DialogLogWnd.gameObject.SetActive(false);
		DialogRoot.SetActive(false);

		
		SelButtons = new UIButton[3];
		for(int i = 0 ; i < SelButtons.Length; i++)
		{
			SelButtons[i] = TGUtil.GetChild(ADVObject, "btnSel" + (i + 1).ToString()).GetComponent<UIButton>();
		}
		SelButtonLabels = new UILabel[3];
		for(int i = 0 ; i < SelButtonLabels.Length; i++)
		{
			SelButtonLabels[i] = TGUtil.GetChild(SelButtons[i].transform, "lblSelBtn").GetComponent<UILabel>();
		}
		
		SkipButton = TGUtil.GetChild(DialogRoot.transform, "btnSkip").GetComponent<UIButton>();
		StopButton = TGUtil.GetChild(DialogRoot.transform, "btnStop").GetComponent<UIButton>();
		LogButton = TGUtil.GetChild(DialogRoot.transform, "btnLog").GetComponent<UIButton>();
		
		NarrationLabel = TGUtil.GetChild(NarrationRoot.transform, "lblConv").GetComponent<UILabel>();
		NarrationLabelTextDirector = NarrationLabel.GetComponent<TGLabelTextDirector>();
		NarrationClose = TGUtil.GetChild(NarrationRoot.transform, "bg").GetComponent<UIEventTrigger>();

		Input = TGUtil.GetChild(InputRoot.transform, "Input_Name").GetComponent<UIInput>();
		InputMsg = TGUtil.GetChild(InputRoot.transform, "Label").GetComponent<UILabel>();
		InputTitle = TGUtil.GetChild(InputRoot.transform, "lblMsg").GetComponent<UILabel>();
		InputOKButton = TGUtil.GetChild(InputRoot.transform, "btnOK").GetComponent<UIButton>();

		narratorbg = TGUtil.GetChild(DialogRoot.transform, "narratorbg").GetComponent<UISprite>();
		narratorbg1 = TGUtil.GetChild(DialogRoot.transform, "narratorbg1").GetComponent<UISprite>();
		narratorbg2 = TGUtil.GetChild(DialogRoot.transform, "narratorbg2").GetComponent<UISprite>();
		narratorbg3 = TGUtil.GetChild(DialogRoot.transform, "narratorbg3").GetComponent<UISprite>();
		narratorbg4 = TGUtil.GetChild(DialogRoot.transform, "narratorbg4").GetComponent<UISprite>();
		narratorbg5 = TGUtil.GetChild(DialogRoot.transform, "narratorbg5").GetComponent<UISprite>();

		//대화 이모티콘 적용시 이모티콘 부모 연결
		EmoticonRoots = new GameObject[3];
		
		for(int i = 0 ; i < 3; i++)
		{	
			// Emoticon instances from SetEmoticon are parented here per slot, and SetCharImage
			// destroys them when a slot is emptied.
			EmoticonRoots[i] = TGUtil.GetChild(CharSprites[i].transform,"NewEmoticonParent");
		}

		CharTables = new TGCharprefabsTable.CharPrefab[CharSprites.Length];
		CharFacials = new TGADV.Facial[CharSprites.Length];
		CharPosList = new Vector3[CharSprites.Length];
		CharPosListMoveOnly = new Vector3[7];
		NarratorNames = new string[CharSprites.Length];
		for(int i = 0 ; i < CharSprites.Length; i++)
		{
			CharSprites[i].pivot = UIWidget.Pivot.Top;
		}

		for(int i = 0 ; i < SelButtons.Length; i++)
		{
			// Each button calls OnSelect by name with its own object name as the argument, for
			// example "btnSel2", which OnSelect turns back into index 1.
			EventDelegate OnSelButton = new EventDelegate(this, "OnSelect");
			OnSelButton.parameters[0] = new EventDelegate.Parameter(SelButtons[i].gameObject.name);
			SelButtons[i].onClick.Add(OnSelButton);
		}
		
		DialogCloseBtn.onClick.Add(new EventDelegate(this, "OnClickMessageBox"));
		SkipButton.onClick.Add(new EventDelegate(this, "OnSkip"));
		StopButton.onClick.Add(new EventDelegate(this, "OnToggleStop"));
		LogButton.onClick.Add(new EventDelegate(this, "OnLog"));

		InputOKButton.onClick.Add(new EventDelegate(this, "OnInputEnd"));
		NarrationClose.onClick.Add(new EventDelegate(this, "OnClickNarrationBox"));

		DialogLogCloseBtn.onClick.Add(new EventDelegate(this, "OnCloseDialogLog"));
		
		// With W as DefaultScreenWidth, the seven x values are -0.75W, -W/3, -0.25W, 0, 0.25W, W/3
		// and 0.75W. Indices 1, 3 and 5 match the three-slot layout, 2 and 4 the two-slot layout,
		// and 0 and 6 lie beyond the screen edges. For example, W = 1280 gives -960, about -426.7,
		// -320, 0, 320, about 426.7 and 960.
		CharPosListMoveOnly[0] = new Vector3(TGGlobal.DefaultScreenWidth * -0.25f + TGGlobal.DefaultScreenWidth * 0.5f * -1, TGGlobal.UIActiveHeight * 0.5f, 0f);
		CharPosListMoveOnly[1] = new Vector3(TGGlobal.DefaultScreenWidth * -0.5f + TGGlobal.DefaultScreenWidth * (1f/6f) * 1, TGGlobal.UIActiveHeight * 0.5f, 0f);
		CharPosListMoveOnly[2] = new Vector3(TGGlobal.DefaultScreenWidth * -0.25f + TGGlobal.DefaultScreenWidth * 0.5f * 0, TGGlobal.UIActiveHeight * 0.5f, 0f);
		CharPosListMoveOnly[3] = new Vector3(TGGlobal.DefaultScreenWidth * -0.5f + TGGlobal.DefaultScreenWidth * (1f/6f) * 3, TGGlobal.UIActiveHeight * 0.5f, 0f);
		CharPosListMoveOnly[4] = new Vector3(TGGlobal.DefaultScreenWidth * -0.25f + TGGlobal.DefaultScreenWidth * 0.5f * 1, TGGlobal.UIActiveHeight * 0.5f, 0f);
		CharPosListMoveOnly[5] = new Vector3(TGGlobal.DefaultScreenWidth * -0.5f + TGGlobal.DefaultScreenWidth * (1f/6f) * 5, TGGlobal.UIActiveHeight * 0.5f, 0f);
		CharPosListMoveOnly[6] = new Vector3(TGGlobal.DefaultScreenWidth * -0.25f + TGGlobal.DefaultScreenWidth * 0.5f * 2, TGGlobal.UIActiveHeight * 0.5f, 0f);
		PointingHand = TGUtil.GetChild(ADVObject, "PointingHand");
	}

	#endregion
	#region Public Methods
	//Play
	public IEnumerator PlayADVCoroutine(string name,bool restoreBGM = true)
	{
		// The UI prefab is loaded and instantiated under the UI root camera only on the first
		// call; later calls reuse ADVObject and do not run GatherUIs again.
		if(ADVObject == null)
		{
			yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync ("ui/UIWnd_ADV","prf",TGLoader.AssetType.PERMANENT,null));
			ADVObject = Instantiate(TGLoader.Load("ui/UIWnd_ADV" ,"prf") as GameObject).transform;
			ADVObject.parent = TGWndOpenHelper.Instance.UIRootCamera.transform;
			ADVObject.localScale = Vector3.one;
			ADVObject.localPosition = Vector3.zero;	
			GatherUIs();
		}
		// Clears state left by any previous run before the new script loads.
		Reset();

		if (TGWndScenario.Instance != null && TGWndScenario.Instance.Root.activeSelf) {
			TGWndScenario.Instance.WaitADVLoadEnd ();
		}

		// The script asset must be loaded asynchronously first, because LoadADV reads it with a
		// synchronous Load.
		yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync ("ADV/Scripts/" + name, "txt",TGLoader.AssetType.VOLITILE));
		LoadADV(name);
		InName = name;
		yield return StartCoroutine(LoadADVAssets());
		// Flags the last dialog, choice or narration element, so that it shows DialogMark instead
		// of advancing.
		GetLastDialogIndex();
		// PlayADVRoutine is started by name so that any earlier run of it can be stopped here
		// before the new one begins.
		StopCoroutine("PlayADVRoutine");
		ADVStartAdjustCheck(this.InName);
		yield return StartCoroutine("PlayADVRoutine",restoreBGM);
		// Reached only after PlayADVRoutine finishes, whether it ran to the end or was skipped.
		ADVEndAdjustCheck(this.InName);
	}

	/// <summary>
	/// Shows the wait ring, loads assets for each element that reports needing them one after
	/// another in list order, then hides the ring.
	/// </summary>
	protected IEnumerator LoadADVAssets()
	{
		if(TGWaitRing.Instance){
			TGWaitRing.Instance.Show(string.Empty, true);
		}
		for(int i = 0 ; i < ADVElements.Count; i ++){
			if(ADVElements[i].NeedLoadAsset()){
				yield return StartCoroutine(ADVElements[i].LoadAsset());
			}
		}
		if(TGWaitRing.Instance){
			TGWaitRing.Instance.Hide();
		}
	}

	/// <summary>
	/// Reports a fixed event string through TGUtil.Adjust for certain script names; other names
	/// report nothing.
	/// </summary>
	private void ADVStartAdjustCheck(string name)
	{
		if(name.Equals("mainquest_chapter01_1001b") == true)
		{
			TGUtil.Adjust("0108_start_adventure_adv_start");
		}
		else if(name.Equals("mainquest_chapter01_1001a") == true)
		{
			TGUtil.Adjust("0100_play_zadius_adv_start");
		}
		else if(name.Equals("mainquest_chapter01_1021")== true)
		{
			TGUtil.Adjust("0151_comm_with_murdoch");
		}
		else if(name.Equals("mainquest_chapter01_1031")== true)
		{
			TGUtil.Adjust("0152_comm_with_tina");
		}
		else if(name.Equals("mainquest_chapter01_1032")== true)
		{
			TGUtil.Adjust("0153_comm_with_fred");
		}
		else if(name.Equals("mainquest_chapter01_1033")== true)
		{
			TGUtil.Adjust("0154_comm_with_teo");
		}
		else if(name.Equals("mainquest_chapter01_1034")== true)
		{
			TGUtil.Adjust("0155_comm_with_rufus");
		}
		else if(name.Equals("mainquest_chapter01_1061")== true)
		{
			TGUtil.Adjust("0166_comm_with_murdoch");
		}
		else if(name.Equals("mainquest_chapter01_1071")== true)
		{
			TGUtil.Adjust("0169_raspia_exit_adv_start");
		}
		else if(name.Equals("mainquest_chapter01_1075c")== true)
		{
			TGUtil.Adjust("0179_murdoch_die_adv_start");
		}
	}

	/// <summary>
	/// Called from OnSkip only on the first skip request of a run.
	/// </summary>
	private void ADVSkipAdjustCheck(string name)
	{
		if(name.Equals("mainquest_chapter01_1001b") == true)
		{
			TGUtil.Adjust("0109_start_adventure_adv_skip");
		}
		else if(name.Equals("mainquest_chapter01_1001a") == true)
		{
			TGUtil.Adjust("0101_play_zadius_adv_skip");
		}
		else if(name.Equals("mainquest_chapter01_1075c")== true)
		{
			TGUtil.Adjust("0180_murdoch_die_adv_skip");
		}
	}

	/// <summary>
	/// Called after playback ends, for skipped runs as well.
	/// </summary>
	private void ADVEndAdjustCheck(string name)
	{
		if(name.Equals("mainquest_chapter01_1001b") == true)
		{
			TGUtil.Adjust("0109_start_adventure_adv_end");
		}
		else if(name.Equals("mainquest_chapter01_1001a") == true)
		{
			TGUtil.Adjust("0101_play_zadius_adv_start");
		}
		else if(name.Equals("mainquest_chapter01_1071")== true)
		{
			TGUtil.Adjust("0170_raspia_exit_adv_end");
		}
		else if(name.Equals("mainquest_chapter01_1075c")== true)
		{
			TGUtil.Adjust("0181_murdoch_die_adv_end");
		}
	}

	//Breakpoint
	public void SetBreakPoint(int n)
	{
		// Sets how many elements from the start of a run are started without waiting;
		// PlayADVRoutine sets it back to 0 when it ends.
		BreakPoint = n;
	}

	/// <summary>
	/// Walks ADVElements in order. It waits for each element whose Wait is set and starts the
	/// others without waiting, so they run alongside later elements. Afterwards it force-completes
	/// everything if skipped, releases element resources, resets the UI, and restores effects and
	/// BGM.
	/// </summary>
	IEnumerator PlayADVRoutine(bool restoreBGM = true)
	{
		NeedSkip = false;
		IsBGMChanged = false;
		CurSceneIndex = 0;
		// The blur is started only outside the home UI, and the matching Stop below uses the same
		// condition.
		if(TGSceneEffectManager.Instance && TGUIHome.Instance == null){
			TGSceneEffectManager.Instance.StartBlurEffect(true);
		}
		_isPlaying = true;
		if(ADVRoot)ADVRoot.SetActive(true);

		// An explicit enumerator is used so a line jump can move or replace it inside the loop.
		List<TGADVElement>.Enumerator enumrator = ADVElements.GetEnumerator();
		while (enumrator.MoveNext ()) {

			//For break point
			if (TargetLine != -1) {
				if (TargetLine > enumrator.Current.Line) {
					while (enumrator.MoveNext ()) {
						if (enumrator.Current.Line == TargetLine) {
							break;
						}
					}
				} else {
					enumrator = ADVElements.GetEnumerator ();
					while (enumrator.MoveNext ()) {
						if (enumrator.Current.Line == TargetLine) {
							break;
						}
					}
				}
				TargetLine = -1;
			}
			
			CurADVElement = enumrator.Current;
			// Elements before the breakpoint have Wait forced to false, and the element's own
			// field is overwritten. For example, with BreakPoint 3, elements 0, 1 and 2 start
			// without waiting and the fourth keeps its scripted Wait.
			CurADVElement.Wait = (CurSceneIndex++ >= BreakPoint) && CurADVElement.Wait;
			if (!object.ReferenceEquals (CurADVElement, null)) {
				if (CurADVElement.Wait) {
					yield return StartCoroutine (CurADVElement.Execute ());
				} else {
					StartCoroutine (CurADVElement.Execute ());
				}
			}

			// A skip ends the loop after the element now in progress has been started or has
			// finished.
			if (NeedSkip)
				break;
		}
		// After a skip, every element, including those already run, is force-executed so that its
		// end state is applied; each element's resources are cleared in either case.
		enumrator = ADVElements.GetEnumerator ();
		while (enumrator.MoveNext ()) {
			if (NeedSkip) {
				enumrator.Current.ForceExcute ();
			}
			enumrator.Current.ClearResource ();
		}
	
		Reset ();
		if(TGSceneEffectManager.Instance && TGUIHome.Instance == null){
			TGSceneEffectManager.Instance.Stop();
		}
		if (TGUIHome.Instance) {
			TGEventManager.Instance.FadeEffectPanel.gameObject.SetActive (false);
		}
		if(TGSceneManager.Instance){
			TGSceneManager.Instance.ResetReources();
		}
		if(IsBGMChanged == true)
		{
			if(restoreBGM)
			{
				TGSoundManager.Instance.PlayDefaultBGM();
			}
		}
		// Breakpoints apply to a single run.
		SetBreakPoint (0);
	}
	//ADV LOADER
	public virtual void LoadADV(string name)
	{
		// The list is cleared first, so a missing asset leaves no elements. Each CSV row becomes a
		// key/value dictionary, and its Command value X selects the class named "TGADV" + X +
		// "Element" by reflection: "Dialog", for example, yields TGADVDialogElement. Rows without
		// Command, or whose class is not found, are skipped.
		Clear ();
		TextAsset tempasest = TGLoader.Load("ADV/Scripts/" + name, "txt") as TextAsset;
		if (tempasest == null) {
			return;
		}
		
		ByteReader reader = new ByteReader(tempasest);
		if (reader == null) {
			return;
		}
		while (true) {
			BetterList<string> values = reader.ReadCSV();
			if (values == null) {
				break;
			}
			Dictionary<string, string> tempvalues 
				= TGUtil.GetStrListToDict (values, false);
			string type;
			if (tempvalues.TryGetValue ("Command", out type)) {
				// Type.GetType with an unqualified name searches only the calling assembly and
				// mscorlib, so element classes must be in the same assembly as this one.
				Type tempadvelementtype = Type.GetType ("TGADV" + type + "Element");
				if (tempadvelementtype == null) {
					continue;
				}
				
				TGADVElement tempadvelement
				= (TGADVElement)Activator.CreateInstance (tempadvelementtype);
				tempadvelement.Load (tempvalues);
				// ParentSystem is assigned after Load, so Load cannot reach this component through
				// it.
				tempadvelement.ParentSystem = this;
				ADVElements.Add (tempadvelement);

			}
		}
	}
	
	public void Clear()
	{
		ADVElements.Clear();
	}

	/// <summary>
	/// Returns the clip started on the "ADVSound" channel, or null when voice is off.
	/// </summary>
	public AudioClip PlaySound(int soundIndex)
	{
		if (EnableVoice) {
			return TGSoundManager.Instance.PlaySound("ADVSound", soundIndex);
		} else
			return null;
	}

	public void PlayVoice(int soundIndex)
	{
		if (EnableVoice) {
			TGSoundManager.Instance.PlaySound("ADVVoice", soundIndex);
		}
	}

	/// <summary>
	/// Places the three slots, with W as DefaultScreenWidth. Split1 puts all three at the centre.
	/// Split2 puts slots 1 and 2 at -W/4 and +W/4 and slot 3 at the centre. Any other layout
	/// spreads them at -W/3, 0 and +W/3; for i = 0 that is -0.5W + W/6 = -W/3.
	/// </summary>
	public void SetLayOut(TGADV.Layout layout)
	{
		if (layout == TGADV.Layout.Split1) {
			for(int i = 0 ; i < 3; i ++){
				CharPosList[i] = new Vector3(0f, TGGlobal.UIActiveHeight * 0.5f, 0f);
			}
		} else if (layout == TGADV.Layout.Split2) {
			for(int i = 0 ; i < 2; i ++)
			{
				CharPosList[i] = new Vector3(TGGlobal.DefaultScreenWidth * -0.25f + TGGlobal.DefaultScreenWidth * 0.5f * i, TGGlobal.UIActiveHeight * 0.5f, 0f);
			}
			CharPosList[2] = new Vector3(0f, TGGlobal.UIActiveHeight * 0.5f, 0f);
		} else {
			for (int i = 0; i < 3; i ++) {
				CharPosList[i] = new Vector3(TGGlobal.DefaultScreenWidth * -0.5f+ TGGlobal.DefaultScreenWidth * (1f / 6f) * (i * 2 + 1), TGGlobal.UIActiveHeight * 0.5f, 0f);
			}
		}

		// SetCharacter is then called with id -1 for every slot; when neither table holds -1, each
		// slot is emptied, and its name is cleared in any case.
		for(int i = 1; i <=3 ;i ++){
			SetCharacter(-1, i, TGADV.Facial.Normal,string.Empty);
		}
	}

	/// <summary>
	/// pos is 1-based. The name is stored first. The prefab comes from the character table, or else
	/// from the NPC table, through the record's CharPrefab. With neither, the slot gets a null
	/// prefab, SetIllustImage is called with it, and SetCharImage then resets the slot.
	/// </summary>
	public void SetCharacter(int characterid, int pos, TGADV.Facial Facial,string NarratorName)
	{
		NarratorNames[pos - 1] = NarratorName;
		if (TGCharsTable.Instance.GetCharacter (characterid) != null) {
			CharTables [pos - 1] = 
					TGCharprefabsTable.Instance.GetCharPrefab (
						TGCharsTable.Instance.GetCharacter (characterid).CharPrefab
					);
		} else if (TGNpcsTable.Instance.GetNPC (characterid) != null) {
			CharTables [pos - 1] = 
					TGCharprefabsTable.Instance.GetCharPrefab (
							TGNpcsTable.Instance.GetNPC (characterid).CharPrefab
					);
		} else {
			CharTables [pos - 1] = null;
			TGUtil.SetIllustImage (CharSprites [pos - 1], CharTables [pos - 1], Facial,TGLoader.AssetType.VOLITILE, true); 
		}

		SetCharImage (pos, Facial);
	}

	/// <summary>
	/// A pos of 0 or less is ignored. The facial is recorded even for an empty slot, and an empty
	/// slot has its illustration reset and its emoticons destroyed.
	/// </summary>
	private void SetCharImage(int pos, TGADV.Facial Facial)
	{	
		if(pos <= 0)return;
		CharFacials[pos - 1] = Facial;
		TGCharprefabsTable.CharPrefab targetchar = CharTables[pos - 1];
		if (targetchar != null) {
			CharSprites [pos - 1].enabled = true;
			TGUtil.SetIllustImage (CharSprites [pos - 1],  targetchar, Facial, TGLoader.AssetType.VOLITILE);
		} else {
			CharSprites[pos-1].Reset();
			NGUITools.DestroyChildren (EmoticonRoots [pos - 1].transform);
		}
	}
	
	/// <summary>
	/// Shows the narration panel and hides the dialog-related ones, then adds a log entry under the
	/// "#" narrator.
	/// </summary>
	public void SetNarration(string message, bool isLast = false)
	{
		NarrationRoot.SetActive(true);
		DialogRootActive = false;
		PointingHand.SetActive(false);
		SelButtonssRoot.SetActive(false);
		InputRoot.SetActive(false);
		isLastDialog = isLast;
		
		string tempstring = TGUtil.ParseString (Localization.Get (message.Trim ()));
		// Script text carries line breaks as the two-character sequences backslash-r and
		// backslash-n; they become real control characters here.
		tempstring = tempstring.Replace("\\r", "\r").Replace("\\n", "\n");
		NarrationLabel.text = TGUtil.ParseString (tempstring);

		//LOG
		LogsLastNarrator = "#";
		// Each narration gets its own log entry, with its message prefixed by a colour tag.
		DialogLogs.Add(LogsIndex, new LogPrefab(LogsIndex, "#", TGUtil.ParseString("[AAAAAA]" + Localization.Get(tempstring))));
		LogsIndex++;
		// Restarts the auto-advance timer for the new narration.
		AutoProcessedTime = 0f;
	}
	
	/// <summary>
	/// Shows one dialog line and works out who speaks. Speakers come from narrator (1-based slots)
	/// or, when that is null or empty, from matching narratorName against NarratorNames. Voices
	/// play for speakers with a prefab, the name plate is sized to the name, the log is updated,
	/// speaker facials change, and each slot is spotlit in or out, one frame per slot. From the
	/// voice loop on, narrator is indexed, so it must be non-null by then; entries of 0 or less are
	/// skipped.
	/// </summary>
	public IEnumerator SetDialog(int[] narrator, string narratorName, string message, TGADV.Facial Facial, 
	                             int soundIndex, string voiceFile, TGADV.LayoutDir LayoutDir = TGADV.LayoutDir.Left, TGADV.NarratorNameOnOff NarratorNameOnOff = TGADV.NarratorNameOnOff.ON, bool isLast = false)
	{
		PlayVoice(soundIndex);
		DialogRoot.SetActive(true);
		DialogRootActive = true;
		NarrationRoot.SetActive(false);
		SelButtonssRoot.SetActive(false);
		InputRoot.SetActive(false);
		
		float duration = 0.3f;
		
		isLastDialog = isLast;
		string tempstring = Localization.Get (message.Trim ());
		tempstring = tempstring.Replace("\\r", "\r").Replace("\\n", "\n");
		
		MessageLabel.text = TGUtil.ParseString (tempstring);
		if (narrator == null 
			|| narrator.Length == 0) {
			if (string.IsNullOrEmpty (narratorName) == false) {
				for(int i = 0 ; i < NarratorNames.Length ; i ++){
					// Every slot is compared, so if two slots share the name, the later slot wins.
					if(narratorName.Equals(NarratorNames[i])){
						narrator = new int[1]{i + 1};
					}
				}
			}
		}

		for (int i = 0 ; i < narrator.Length ; i ++) {
			if (narrator [i] <= 0) {
				continue;
			}
			if (CharTables [narrator [i] - 1] != null) {
				// voiceFile is parsed as an integer unless it is empty or "OFF", and played with
				// the speaker's prefab Index.
				if(!voiceFile.Equals(string.Empty) && !voiceFile.Equals("OFF")){
					TGSoundManager.Instance.PlayVoice(CharTables [narrator [i] - 1].Index,int.Parse (voiceFile));
				}
			}
		}

		//가장 처음 화자 이름을 찾는다
		if (string.IsNullOrEmpty (narratorName)) {
			// With no name given, one is built from each speaker's NameSID in the character table,
			// or else the NPC table, joined with commas. If a speaker's prefab Index is in neither
			// table, the whole name becomes empty, which hides the name plate.
			for(int i = 0 ; i < narrator.Length ; i ++){
				if (narrator [i] <= 0) {
					continue;
				}
				if(i > 0){
					narratorName += ",";
				}
				if (CharTables [narrator [i] - 1] != null) {
					if (TGCharsTable.Instance.GetCharacter (CharTables [narrator [i] - 1].Index) != null) {
						narratorName += TGCharsTable.Instance.GetCharacter (CharTables [narrator [i] - 1].Index).NameSID;
					} else if (TGNpcsTable.Instance.GetNPC (CharTables [narrator [i] - 1].Index) != null) {
						narratorName += TGNpcsTable.Instance.GetNPC (CharTables [narrator [i] - 1].Index).NameSID;
					}else{
						narratorName = string.Empty;
					}
				}
			}
			
		}else if(narratorName.Contains("%CHAR:"))
		{
			// Names with a %CHAR: token are parsed; if the result has [c]…[/c] tags, the text
			// between them is matched to a slot. For example, "[c]Name[/c]" becomes ",Name," after
			// the replacements and splits into "", "Name" and "", so element 1, "Name", is
			// compared with NarratorNames.
			narratorName = TGUtil.ParseString (narratorName);
			for(int i = 0 ; i < NarratorNames.Length ; i ++){
				string parsedstring = string.Empty;
				if(narratorName.Contains("[c]")){
					parsedstring = narratorName.Replace("[c]",",").Replace("[/c]",",").Split(new char[]{','})[1];
				}else{
					parsedstring = narratorName;
				}

				if(parsedstring.Equals(NarratorNames[i])){ 
						narrator = new int[1]{i + 1};
				}
			}
		}
		
		switch (LayoutDir) {
		case TGADV.LayoutDir.Left:
			MessageLabel.pivot = UIWidget.Pivot.TopLeft;
			break;
		case TGADV.LayoutDir.Right:
			MessageLabel.pivot = UIWidget.Pivot.TopRight;
			break;
		case TGADV.LayoutDir.Center:
			MessageLabel.pivot = UIWidget.Pivot.Top;
			break;
		}
		
		NarratorLabel.text = narratorName;
		if (narratorName == string.Empty ||
			NarratorNameOnOff == TGADV.NarratorNameOnOff.OFF) {
			NarratorBG.gameObject.SetActive (false);
		} else {

			// The plate is sized from the printed name width. For a printed width of 200,
			// narratorbg becomes 354 wide, narratorbg1 and narratorbg2 350, narratorbg4 sits at x
			// 299 and narratorbg5 at x 177.
			narratorbg.width = (int)NarratorLabel.printedSize.x + 154;
			narratorbg1.width = (int)NarratorLabel.printedSize.x + 150;
			narratorbg2.width = (int)NarratorLabel.printedSize.x + 150 ;

			narratorbg3.transform.localPosition = new Vector3(5, -30, 0);
			narratorbg4.transform.localPosition = new Vector3(narratorbg.width - 55, -30, 0);
			narratorbg5.transform.localPosition = new Vector3(narratorbg.width * 0.5f, -28, 0);

			NarratorBG.gameObject.SetActive(true);
		}

		//Add Logs
		if(DialogLogs.Count == 0 || LogsLastNarrator != narratorName){
			LogsLastNarrator = narratorName;
			DialogLogs.Add(LogsIndex, new LogPrefab(LogsIndex, TGUtil.ParseString(narratorName), TGUtil.ParseString( tempstring)));
			LogsIndex ++;
		}else{
			LogPrefab outPrefab = null;
			DialogLogs.TryGetValue(LogsIndex - 1, out outPrefab);
			outPrefab.Message += "\n" + TGUtil.ParseString( tempstring);
		}
		
		//Sprite
		if(narrator.Length != 0){
			for(int i = 0 ; i < narrator.Length ; i ++){
				if(narrator[i] - 1 < 0)continue;
				// The illustration is reloaded only when the facial differs from the one last
				// applied and the slot has a prefab.
				if(CharFacials[narrator[i]-1] != Facial){
					if(CharTables[narrator[i] - 1] != null){
						SetCharImage(narrator[i], Facial);
					}
				}
			}
		}

		CurNarratorNum = narrator;
		// Speakers are spotlit in and all other slots out over 0.3 seconds. The method yields one
		// frame per slot, so it completes over three frames.
		for(int i = 0 ; i < CharSprites.Length; i ++)
		{
			bool isNarrator = false;
			for(int j = 0 ; j < narrator.Length ; j ++)
			{
				if(narrator[j] - 1 == i){
					isNarrator = true;
				}
			}
			
			if(isNarrator == true)
			{
				if(CharSprites[i])
					CharSprites[i].SetSpotlightIn(duration);
			}else{
				if(CharSprites[i])
					CharSprites[i].SetSpotlightOut(duration,i);
			}
			yield return TGUtil.WaitForEndOfFrame;
		}
	}
	
	public void SetSelectDialog(int[] narrator, string narratorName, string message, TGADV.Facial Facial, string[] answers,
	                            int soundIndex, string VoiceFile)
	{
		// SetDialog is started without waiting, so the choice buttons below are laid out while it
		// runs.
		StartCoroutine (SetDialog (narrator, narratorName, message, Facial,  soundIndex,
		                          VoiceFile, TGADV.LayoutDir.Left, TGADV.NarratorNameOnOff.ON));
		SelButtonssRoot.SetActive(true);

		int tempselmaxlenidx = 0;
		// Button i is shown only for a non-empty answer i, and hidden buttons keep their index,
		// which OnSelect accounts for. The y position is answers.Length * gap * 0.5 - i * gap *
		// 1.5: with gap 90 and three answers, the buttons sit at 135, 0 and -135.
		for(int i = 0 ; i < SelButtons.Length ; i ++){
			if(answers.Length > i){
				if(!string.IsNullOrEmpty(answers[i])){
					SelButtons[i].gameObject.SetActive(true);
					SelButtonLabels[i].text = answers[i];
					SelButtons[i].transform.localPosition = new Vector3(0, answers.Length * SelButtonGap * 0.5f - i * SelButtonGap * 1.5f, 0);

					// Tracks the visible label with the widest printed text.
					if(SelButtonLabels[tempselmaxlenidx].printedSize.x < SelButtonLabels[i].printedSize.x){
						tempselmaxlenidx = i;	
					}
					
				}else{
					SelButtons[i].gameObject.SetActive(false);
				}
				
			}else{
				SelButtons[i].gameObject.SetActive(false);
			}
		}

		// All visible buttons get the same width: the widest label plus 120.
		for(int i = 0 ; i < SelButtons.Length ; i ++){
			if(answers.Length > i){
				if(!string.IsNullOrEmpty(answers[i])){
					SelButtons[i].GetComponent<UISprite>().width =
						(int)SelButtonLabels[tempselmaxlenidx].printedSize.x + 120;
				}
			}
		}

	}
	
	/// <summary>
	/// Shows only the input panel. maxCharLimit is enforced by the field during typing, while
	/// minCharLimit is checked in OnInputEnd, which also hands the text to InputDelegate.
	/// </summary>
	public void SetInputDialog(string title, string message, string defaultInput, int minCharLimit, int maxCharLimit, InputDelegate InputDelegate)
	{
		NarrationRoot.SetActive(false);
		DialogRootActive = false;
		PointingHand.SetActive(false);
		SelButtonssRoot.SetActive(false);
		InputRoot.SetActive(true);
		
		InputTitle.text = TGUtil.ParseString (Localization.Get (title.Trim ()));
		InputMsg.text = TGUtil.ParseString (Localization.Get (message.Trim ()));
		Input.value = defaultInput;
		Input.characterLimit = maxCharLimit;
		InputMinLimit = minCharLimit;
		CurInputDelegate = InputDelegate;
	}
	
	public void SetInputDialog (string ComentMessage)
	{

	}
	
	/// <summary>
	/// Resolves targets by name the way SetDialog does and shows the joined name. It then starts a
	/// ping-pong bounce tween on each targeted slot's illustration, aimed 20 units below its
	/// current position.
	/// </summary>
	public void SetInputDialog(int[] target, string targetName, TGADV.CharFadeInOutType type, float duration)
	{
		if(target.Length == 0 && string.IsNullOrEmpty(targetName) == false){
			for(int i = 0 ; i < NarratorNames.Length ; i ++){
				if(targetName.Equals(NarratorNames[i])){
					target = new int[1]{i + 1};
				}
			}
		}

		if(string.IsNullOrEmpty(targetName)){
			for(int i = 0 ; i < target.Length; i ++){
				if(i > 0){
					targetName += ",";
				}
				// Names are joined with commas from NarratorNames, for slots that hold a prefab.
				if (CharTables[target[i] - 1] != null) {
					targetName += NarratorNames [target [i] - 1];
				}
			}
		}else if(targetName.Contains("%CHAR:")) {
			targetName = TGUtil.ParseString (targetName);
		}

		NarratorLabel.text = targetName;

		for(int i = 0 ; i < CharSprites.Length; i ++)
		{
			bool isNarrator = false;
			for(int j = 0 ; j < target.Length ; j ++)
			{
				if(target[j] - 1 == i){
					isNarrator = true;
				}
			}

			if(isNarrator == true)
			{
				Vector3 charpos = new Vector3(CharSprites[i].transform.localPosition.x,CharSprites[i].transform.localPosition.y - 20f, 0);
				// Each bounce cycle lasts one second and the ping-pong style keeps repeating it.
				SetCharFadeIn(CharSprites[i].gameObject,1f,1f,charpos,UITweener.Style.PingPong,UITweener.Method.BounceIn);
			}
		}
	}

	/// <summary>
	/// Starts a position tween on go towards pos over cycletime seconds with the given style and
	/// method, and returns it so the caller can adjust it.
	/// </summary>
	public UITweener SetCharFadeIn(GameObject go, float duration, float cycletime, Vector3 pos, 
	                               UITweener.Style style = UITweener.Style.Once, UITweener.Method method = UITweener.Method.Linear, AnimationCurve curve = null)
	{

		UITweener result = TweenPosition.Begin (go, cycletime, pos);
		result.ignoreTimeScale = false;
		result.style = style;
		result.method = method;
		if (object.ReferenceEquals (curve, null)) {
			// The default curve has keys (0,0) and (1,1) with slope 1 at both ends, which is a
			// straight line, so progress is linear unless a curve is passed.
			result.animationCurve = new AnimationCurve (
				new Keyframe (0f, 0f, 0f, 1f),
				new Keyframe (1f, 1f, 1f, 0f));
		} else {
			result.animationCurve = curve;
		}
		return result;
	}

	public UITweener SetEmotionTest(GameObject go, float cycletime, Vector3 pos, UITweener.Style style = UITweener.Style.Once, 
	                               UITweener.Method method = UITweener.Method.Linear, TGADV.Emotion emotion = TGADV.Emotion.Chaos) {
		
		UITweener result = null;
		
		return result;
	}

	/// <summary>
	/// Swaps between the two background slots. The slot not currently enabled receives the new
	/// image, is drawn above the other and slides in; the old slot is then disabled and loses its
	/// texture. After Reset both are disabled, so index 0 counts as current and index 1 receives
	/// the first background.
	/// </summary>
	public IEnumerator SetBG(int bgindex, TGADV.ChangeBGDir BGDir, float Duration)
	{
		int currentIDX = BGSprite[1].enabled == true ? 1 : 0;
		int newIDX = currentIDX == 1 ? 0 : 1;
         
		if (currentIDX == 0) {
			currentbg = true;
		} else {
			currentbg = false;
		}

		BGSprite[newIDX].enabled = true;
		BGSprite[newIDX].depth = 1;
		BGSprite[currentIDX].depth = 0;

		TGAdvbgsTable.BG advbg = TGAdvbgsTable.Instance.GetBG (bgindex);
		// A missing table entry, like a missing texture below, gives a black fill instead, and the
		// old slot is hidden after one frame.
		if (advbg == null) {
			BGSprite[newIDX].transform.localPosition = Vector3.zero;
			BGSprite[newIDX].mainTexture = Texture2D.whiteTexture;
			BGSprite[newIDX].color = Color.black;
			yield return TGUtil.WaitForEndOfFrame;
			BGSprite[currentIDX].enabled = false;
			BGSprite[currentIDX].mainTexture = null;
			yield break;
		}

		if (TGLoader.Instance) {
			yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("ADV/ADVbgs/" + advbg.Filename,"tex",TGLoader.AssetType.PERMANENT));
		}

		UnityEngine.Object TexObject = TGLoader.Load("ADV/ADVbgs/" + advbg.Filename,"tex");

		if (TexObject == null) {
			BGSprite[newIDX].transform.localPosition = Vector3.zero;
			BGSprite[newIDX].mainTexture = Texture2D.whiteTexture;
			BGSprite[newIDX].color = Color.black;
			yield return TGUtil.WaitForEndOfFrame;
			BGSprite[currentIDX].enabled = false;
			BGSprite[currentIDX].mainTexture = null;
			yield break;
		}

		BGSprite[newIDX].mainTexture = TexObject as Texture2D;
		BGSprite[newIDX].color = Color.white;
		if (BGSprite[newIDX].enabled) {
			// Left slides the new image in from +Screen.width and Right from -Screen.width; any
			// other direction places it at the centre. All of them move to the centre over
			// Duration with ease-in.
			if (BGDir == TGADV.ChangeBGDir.Left) {
				BGSprite [newIDX].transform.localPosition = new Vector3 (Screen.width, 0f, 0f);
			} else if (BGDir == TGADV.ChangeBGDir.Right) {
				BGSprite [newIDX].transform.localPosition = new Vector3 (-Screen.width, 0f, 0f);
			} else{
				BGSprite [newIDX].transform.localPosition = new Vector3 (0f, 0f, 0f);
			}			
			TweenPosition tempbgspritetween = TweenPosition.Begin (BGSprite[newIDX].gameObject, Duration, Vector3.zero);
			tempbgspritetween.method = UITweener.Method.EaseIn;

		} else {
			BGSprite[newIDX].transform.localPosition = Vector3.zero;
		}
		
		// Waits out the slide. On a skip the method returns at once, which leaves both slots
		// enabled until Reset clears them.
		if (Duration > 0f) {
			float processedTime = 0f;
			while (processedTime < Duration) {
				processedTime += Time.deltaTime;
				if (NeedSkip) {
					yield break;
				}
				yield return TGUtil.WaitForEndOfFrame;
			}
		}
		BGSprite[currentIDX].enabled = false;
		BGSprite[currentIDX].mainTexture = null;
	}

	//Emoticon
	public GameObject SetEmoticon(TGADV.Emotion EmotionType,int Narrator)
	{
		// Returns null when the emotion has no prefab, the slot number is below 1 or the slot is
		// empty. Otherwise an emoticon is instantiated under the slot's emoticon root and placed
		// from the ADV character's coordinates, and the root, not the instance, is returned.
		if(SkDataTables[(int)EmotionType] == null)return null;
		if (Narrator < 1) {
			return null;
		}
		if(CharTables[Narrator - 1] == null){
			return null;
		}
		// Converts coordinates in illustration-image pixels to view units.
		float scale = TGGlobal.ADVCharViewSize / TGGlobal.ADVCharImageSize;
		//Update Position
		TGCharprefabsTable.CharPrefab charprefab = CharTables [Narrator - 1];
		TGAdvcharsTable.ADVCharacter advchar = null;
		if (charprefab != null) {
			advchar = TGAdvcharsTable.Instance.GetADVCharacter (charprefab.ADVCharacter);
		} else {
			TGNpcsTable.NPC target = TGNpcsTable.Instance.GetNPC (CharTables [Narrator - 1].Index);
			if (target != null) {
				charprefab = TGCharprefabsTable.Instance.GetCharPrefab (target.CharPrefab);
				advchar = TGAdvcharsTable.Instance.GetADVCharacter (charprefab.ADVCharacter);
			}
		}
		GameObject go = GameObject.Instantiate(SkDataTables [(int)EmotionType]);
		go.transform.parent = EmoticonRoots[Narrator - 1].transform;

		// x is the emoticon point relative to the dialog UI point, and y is flipped. For example,
		// with Emoticon at (300, 100), DialogUI.X at 250 and scale 0.5, the position is (25, -50).
		go.transform.localPosition = 
			new Vector3((advchar.Coods.Emoticon.X - advchar.Coods.DialogUI.X) * scale,
			-advchar.Coods.Emoticon.Y * scale, 0f);
		
		go.transform.localScale = new Vector3(1f, 1f, 1f);
		return  EmoticonRoots [Narrator - 1].gameObject;
	}
	
	/// <summary>
	/// Synchronous fill, used when no TGLoader instance exists. If a load gives no GameObject, null
	/// is added, and SetEmoticon treats that as no prefab.
	/// </summary>
	private void InitEmoticonTable() {
		
		foreach(TGADV.Emotion enumtype in System.Enum.GetValues(typeof(TGADV.Emotion))) {
			
			GameObject go = TGLoader.Load("UI/Emoticon/Spine/ADVEmoticon_" + enumtype.ToString(),"prf") as GameObject;
			
			SkDataTables.Add(go);

		}
	}

	public void SetADVAnimation()
	{
	}

	/// <summary>
	/// Loads the emoticon prefabs asynchronously, one at a time, so the list fills over several
	/// frames.
	/// </summary>
	private IEnumerator InitEmoticonTableAsset()
	{
		foreach(TGADV.Emotion enumtype in System.Enum.GetValues(typeof(TGADV.Emotion))) {
			yield return TGLoader.Instance.StartCoroutine(TGLoader.LoadAsync("UI/Emoticon/Spine/ADVEmoticon_" + enumtype.ToString(),"prf",TGLoader.AssetType.PERMANENT));
			GameObject Obj = TGLoader.Load("UI/Emoticon/Spine/ADVEmoticon_" + enumtype.ToString(),"prf") as GameObject;
			SkDataTables.Add(Obj);
		}
	}
	
	private void EnablePlayUI(bool Enable)
	{
		if (SkipButton.gameObject.activeSelf != Enable) {
			SkipButton.gameObject.SetActive(Enable);
		}
		if (StopButton.gameObject.activeSelf != Enable) {
			StopButton.gameObject.SetActive(Enable);
		}
		if (LogButton.gameObject.activeSelf != Enable) {
			LogButton.gameObject.SetActive(Enable);
		}
	}

	/// <summary>
	/// Rebuilds the log window. It turns auto mode off, destroys old rows, hides the dialog and
	/// narration panels and waits a frame. Then it clones DefaultLogPrefabObj for each entry in key
	/// order, one per frame.
	/// </summary>
	private IEnumerator ShowWndDialogLog()
	{
		StopBtnLabelSet (false);

		NGUITools.DestroyChildren (LogsGridRoot.transform);

		DialogRootParent.gameObject.SetActive(false);
		NarrationRootParent.gameObject.SetActive(false);
		TGUtil.GetChild (PointingHand.transform, "GameObject").SetActive(false);
		bool isNarration = false;
		yield return null;
		int orogridheight = 0;
		for(int i = 0 ; i < DialogLogs.Count; i ++){
			GameObject gosample = GameObject.Instantiate(DefaultLogPrefabObj);
			UILabel lblname = TGUtil.GetChild(gosample.transform,"lbl_Name").GetComponent<UILabel>();
			UILabel lblmessage = TGUtil.GetChild(gosample.transform,"lbl_Text").GetComponent<UILabel>();
			// The label grows to fit its text here so its height can be measured, and is clamped
			// again once placed.
			lblmessage.overflowMethod = UILabel.Overflow.ResizeHeight;
			lblmessage.width = 880;
			if(DialogLogs[i].NarratorName.Equals("#") 
				|| DialogLogs[i].NarratorName.Equals(string.Empty)){
				lblname.text = string.Empty;
				TGUtil.GetChild(gosample.transform,"spr_Namebg").SetActive(false);
				// Narration rows have no name and no name background.
				isNarration = true;
			}else{
				lblname.text = DialogLogs[i].NarratorName;
			}
			lblmessage.text = DialogLogs[i].Message;

			gosample.transform.parent = LogsGridRoot.transform;
			gosample.transform.localScale = Vector3.one;

			lblmessage.overflowMethod = UILabel.Overflow.ClampContent;

			// Rows stack downwards: each adds its label height plus 100, and a narration row adds
			// a further 100 - fontSize / 2. For example, a 60-high dialog row puts the next row at
			// -160, while a 60-high narration row with font size 24 puts it at -248.
			gosample.transform.localPosition = new Vector3(0,orogridheight * -1f,0f);
			orogridheight += lblmessage.height + 100;
			// The grid's collider is enabled only once the content is taller than the panel.
			LogsGridRoot.GetComponent<BoxCollider>().enabled = 
				orogridheight > LogsGridRoot.parent.GetComponent<UIPanel>().height;
			
			gosample.SetActive(true);

			if(isNarration)
			{
				isNarration = false;
				orogridheight += 100 - lblmessage.fontSize/2;
			}
			yield return null;
		}
		yield return TGUtil.WaitForEndOfFrame;
		// The window is shown only after all rows exist, and the scroll view is reset a frame
		// later so it measures the finished grid.
		DialogLogWnd.gameObject.SetActive(true);
		yield return TGUtil.WaitForEndOfFrame;
		LogsGridRoot.transform.parent.GetComponent<UIScrollView> ().ResetPosition ();
	}

	/// <summary>
	/// Closing the log also forces the current message text to finish.
	/// </summary>
	void OnCloseDialogLog()
	{
		HideWndDialogLog ();
		MessageLabelTextDirector.SetTextForce ();
	}

	/// <summary>
	/// Undoes the hiding done by ShowWndDialogLog and marks the dialog panel active.
	/// </summary>
	void HideWndDialogLog()
	{
		DialogLogWnd.gameObject.SetActive(false);
		DialogRootParent.gameObject.SetActive(true);
		DialogRootActive = true;
		NarrationRootParent.gameObject.SetActive(true);
		TGUtil.GetChild (PointingHand.transform, "GameObject").SetActive(true);
	}

	/// <summary>
	/// Returns everything to the idle state: stops play, empties the log, slots, names and
	/// backgrounds, turns auto mode off and hides all panels. It relies on GatherUIs having run.
	/// HideWndDialogLog sets DialogRootActive to true and CloseDialogs afterwards sets it back to
	/// false, so their order matters.
	/// </summary>
	public void Reset()
	{

		_isPlaying = false;
		for(int i = 0 ; i < CharSprites.Length ;i ++){
			CharSprites[i].Reset();
		}
		LogsIndex = 0;
		LogsLastNarrator = string.Empty;
		DialogLogs.Clear ();
		// Turning auto mode off ends AutoRoutine at its next loop check.
		StopBtnLabelSet (false);
		HideWndDialogLog ();
		NarratorBG.gameObject.SetActive(false);
		NarratorLabel.text = string.Empty;
		MessageLabel.text = string.Empty;
		DialogRoot.SetActive(false);
		currentbg = true;
		for(int i = 0 ; i < BGSprite.Length ;i ++){
			BGSprite[i].enabled = false;
			BGSprite[i].mainTexture = null;
		}
		for(int i = 0 ; i < NarratorNames.Length ; i ++){
			NarratorNames[i] = string.Empty;
		}

		for(int i = 0 ; i < CharTables.Length ; i ++){
			CharTables[i] = null;
		}

		for(int i = 0 ; i < EmoticonRoots.Length; i ++ ){
			EmoticonRoots[i].gameObject.SetActive(true);
		}

		//Reset Char Position
		for(int i = 0 ; i < 3 ; i ++){
			// The same three-column positions as SetLayOut's default case.
			CharPosList[i] = new Vector3(TGGlobal.DefaultScreenWidth * -0.5f+ TGGlobal.DefaultScreenWidth * (1f / 6f) * (i * 2 + 1), TGGlobal.UIActiveHeight * 0.5f, 0f);
		}

		if(ADVRoot)ADVRoot.SetActive(false);
		OverlayEffect.enabled = false;
		CloseDialogs();
		EnablePlayUI( true );
	}
	
	/// <summary>
	/// Hides the narration, choice and input panels, the pointing hand and DialogMark; the dialog
	/// panel itself stays as it is.
	/// </summary>
	public void CloseDialogs()
	{
		NarrationRoot.SetActive(false);
		DialogRootActive = false;
		PointingHand.SetActive(false);
		SelButtonssRoot.SetActive(false);
		InputRoot.SetActive(false);
		DialogMark.SetActive(false);
	}
	
	/// <summary>
	/// Acts only while a dialog element runs. The element is told its text finished unless this is
	/// the last line, in which case DialogMark appears. In auto mode the wait timer restarts, so
	/// the delay counts from the end of the text.
	/// </summary>
	public void OnDialogTextAnimFinished()
	{
		if (CurADVElement is TGADVDialogElement)
		{
			if (!isLastDialog) {
				(CurADVElement as TGADVDialogElement).OnDialogTextAnimFinished ();
			} else {
				DialogMark.SetActive(true);
			}
			if(isAutoDialog){
				AutoProcessedTime = 0f;
			}
		}
	}

	/// <summary>
	/// Advances dialog or narration once the wait time passes, for as long as auto mode is on.
	/// IsFastADV * 0.8 seconds are added, so a value of 1 makes dialog wait over 1.8 seconds and
	/// narration over 3.8. Nothing advances on the last line or while a voice plays. The timer is
	/// reset only on an advance, so the advance comes as soon as the voice stops.
	/// </summary>
	IEnumerator AutoRoutine()
	{
		AutoProcessedTime = 0f;
		float FastModeAddTime = 0f;
		if(TGSettings.Instance != null){
			FastModeAddTime += (float)TGSettings.Instance.IsFastADV * 0.8f;
		}
		
		while(isAutoDialog){
			if((PointingHand.activeSelf && AutoProcessedTime > DialogWaitTime + FastModeAddTime)
			   || (NarrationRoot.activeSelf && AutoProcessedTime > NarrationWaitTime + FastModeAddTime)){
				if(isLastDialog == false){
					if(TGSoundManager.Instance.VoiceSound == null 
				   	|| TGSoundManager.Instance.VoiceSound.isPlaying == false)
					{
						if (NarrationRoot.activeSelf) {
							OnClickNarrationBox();
						}else{
							OnClickMessageBox();
						}
						AutoProcessedTime = 0f;
					}
				}
			}
			yield return null;
			AutoProcessedTime += Time.deltaTime;
		}
	}
	
	public void OnClickMessageBox()
	{
		if (CurADVElement is TGADVDialogElement && isPlaying)
			(CurADVElement as TGADVDialogElement).OnMessageBoxClicked();
	}

	public void OnClickNarrationBox()
	{
		if (CurADVElement is TGADVNarrationElement && isPlaying)
			(CurADVElement as TGADVNarrationElement).OnClickNarrationBox();
	}
	
	public void OnSelect(string name)
	{
		// Button names end in their 1-based number, so "btnSel3" gives index 2.
		int selectid = int.Parse(name.Replace("btnSel","")) - 1;
		string Answer = string.Empty;
		TGADVSelectDialogElement temp = CurADVElement as TGADVSelectDialogElement;
		// Empty answers get no button, so a button past one holds the next answer.
		if(string.IsNullOrEmpty(temp.Answer1))
			selectid++;
		if(selectid >= 1 && string.IsNullOrEmpty(temp.Answer2))
			selectid++;
		// For example, with Answer1 empty and Answer2 set, index 0 becomes 1 and Answer2 is taken;
		// with both empty, index 0 becomes 2.
		switch(selectid){
		case 0:
			Answer = temp.Answer1;
			break;
		case 1:
			Answer = temp.Answer2;
			break;
		case 2:
			Answer = temp.Answer3;
			break;
		}
		if (!object.ReferenceEquals (temp, null)) {
			temp.OnSelect (selectid);
			LogPrefab log = null;
			DialogLogs.TryGetValue(LogsIndex - 1, out log);
			// The chosen answer is appended to the latest log entry, after a blank line and a
			// colour prefix.
			log.Message += "\n\n" + TGColors.StrSky + TGUtil.ParseString(Answer);
		}
	}

	/// <summary>
	/// The skip event is reported only on the first request, because NeedSkip is cleared at the
	/// start of each run.
	/// </summary>
	public void OnSkip()
	{
		if (isPlaying) {
			if(NeedSkip == false)
				ADVSkipAdjustCheck(this.InName);
			NeedSkip = true;
		}
	}
	
	/// <summary>
	/// Toggles auto mode. Turning it on stops any running AutoRoutine first, so only one runs and
	/// its timer starts from zero.
	/// </summary>
	public void OnToggleStop()
	{
		if (isPlaying) {
			if(!isAutoDialog){
				StopBtnLabelSet(true);
				StopCoroutine("AutoRoutine");
				StartCoroutine("AutoRoutine");
			}else{
				StopBtnLabelSet(false);
				StopCoroutine("AutoRoutine");
			}

		}
	}

	/// <summary>
	/// The label names the action the button now offers: "Stop" while auto mode is on, "Auto" while
	/// it is off.
	/// </summary>
	void StopBtnLabelSet(bool setValue)
	{
		UILabel tempText = StopButton.GetComponentInChildren<UILabel>();
		isAutoDialog = setValue;
		if(isAutoDialog){
			tempText.text = "Stop";
		}else{
			tempText.text = "Auto";
		}
	}

	/// <summary>
	/// Scans from the end for the last dialog, choice or narration element, sets its isLastDialog
	/// and returns its index, or Count if there is none. Types are compared exactly, so subclasses
	/// are not matched.
	/// </summary>
	protected int GetLastDialogIndex()
	{
		for (int i = ADVElements.Count - 1; i >= 0; --i) {
			if (ADVElements [i].GetType() == Type.GetType("TGADVDialogElement")) {
				(ADVElements[i] as TGADVDialogElement).isLastDialog = true;
				return i;
			} else if (ADVElements [i].GetType() == Type.GetType("TGADVSelectDialogElement")) {
				(ADVElements[i] as TGADVSelectDialogElement).isLastDialog = true;
				return i;
			} else if (ADVElements [i].GetType() == Type.GetType("TGADVNarrationElement")) {
				(ADVElements[i] as TGADVNarrationElement).isLastDialog = true;
				return i;
			}
		}
		return ADVElements.Count;
	}

	/// <summary>
	/// Starts at the element last started (index CurSceneIndex - 1, or 0 before any) and looks for
	/// the next choice element, leaving out the final element. The match is flagged as last and its
	/// index returned, or Count if none is found.
	/// </summary>
	protected int GetNextSelectDialogIndex()
	{
		int idx = CurSceneIndex <= 0 ? CurSceneIndex : CurSceneIndex - 1;
		for(int i = idx ; i < ADVElements.Count -1; ++i)
		{
			if(ADVElements[i].GetType() == Type.GetType("TGADVSelectDialogElement"))
			{
				(ADVElements[i] as TGADVSelectDialogElement).isLastDialog = true;
				return i;
			}
		}
		return ADVElements.Count;
	}

	/// <summary>
	/// Restarted by name, so a second press while the rows are being built starts the build again.
	/// </summary>
	public void OnLog()
	{
		if (isPlaying) {
			StopCoroutine("ShowWndDialogLog");
			StartCoroutine("ShowWndDialogLog");
		}
	}
	
	
	/// <summary>
	/// Turning voice off also stops whatever is playing on the "ADVVoice" channel.
	/// </summary>
	public void OnToggleVoice()
	{
		EnableVoice = !EnableVoice;
		if (!EnableVoice) {
			TGSoundManager.Instance.StopSound("ADVVoice");
		}
	}
	
	public void OnInputEnd(){
		// Text shorter than the minimum is ignored and the panel stays open; for example, with a
		// minimum of 2, "A" is rejected.
		if(Input.value.Length < InputMinLimit){
			return ;
		}
		InputRoot.SetActive(false);
		if (CurInputDelegate != null)
			CurInputDelegate.Invoke(Input.value);
	}

	/// <summary>
	/// pos is a 0-based slot index here. The slot's parent is placed 100 units left or right of its
	/// resting x at half the active UI height, or at rest for None and Opacity; any other direction
	/// leaves it where it is.
	/// </summary>
	public void SetFrameInStartPos(int pos, TGADV.CharFrameInDir frameInDir)
	{
		if(frameInDir == TGADV.CharFrameInDir.Left){
			CharTweenAnimObject[pos].localPosition = new Vector3(CharPosList[pos].x - 100f, TGGlobal.UIActiveHeight * 0.5f ,0f);
		} else if (frameInDir == TGADV.CharFrameInDir.Right) {
			CharTweenAnimObject[pos].localPosition = new Vector3(CharPosList[pos].x + 100f, TGGlobal.UIActiveHeight * 0.5f ,0f);
		} else if (frameInDir == TGADV.CharFrameInDir.None || frameInDir == TGADV.CharFrameInDir.Opacity) {
			CharTweenAnimObject[pos].localPosition = CharPosList[pos];
		}
	}

	public Color EmoticonColorConverter(Color32 CharImgColor)
	{
		Color32 result = (Color32)Color.white;
		// Each channel is doubled to brighten the emoticon to match a dimmed character. The clamp
		// keeps the value within the byte range.
		result.r = (byte)Mathf.Clamp(CharImgColor.r * 2f, 0f, 255f);
		result.g = (byte)Mathf.Clamp(CharImgColor.g * 2f, 0f, 255f);
		result.b = (byte)Mathf.Clamp(CharImgColor.b * 2f, 0f, 255f);
		// For example, (100, 200, 50) becomes (200, 255, 100), and alpha is kept.
		result.a = CharImgColor.a;

		return TGColors.ConvertColor(result.r,result.g, result.b, result.a);
	}


	/// <summary>
	/// Replaces value with a new array of newlength entries, copied from the old one and padded
	/// with zeros: {2} with length 3 gives {2, 0, 0}, and {1, 2, 3} with length 1 gives {1}. Only
	/// lengths 1 to 3 change the array.
	/// </summary>
	public void newLength(ref int[] value, int newlength)
	{
		int[] newvalue = new int[3];
		for (int i = 0 ; i < value.Length ; i ++) {
			newvalue [i] = value[i];
		}
		switch (newlength) {
		case 1:
			value = new int[] {newvalue[0]};
			break;
		case 2:
			value = new int[] {newvalue[0], newvalue[1]};
			break;
		case 3:
			value = new int[] {newvalue[0], newvalue[1], newvalue[2]};
			break;
		}
	}

	public void CallADVToolFadeEffect(float delay, float duration, bool fadein = false)
	{
		StartCoroutine (FadeEffectRoutine (delay, duration, fadein));
	}

	/// <summary>
	/// With fadein true, the panel fades from opaque to clear and is then hidden; with fadein
	/// false, it fades from clear to opaque and stays shown. With a duration of 0 the end alpha is
	/// set at once. The panel is reached through Instance.
	/// </summary>
	public IEnumerator FadeEffectRoutine(float delay, float duration ,bool fadein = false)
	{
		if (delay > 0f) {
			yield return TGUtil.GetWaitForSeconds(delay);
		}
		Instance.ADVToolFadeEffectPanel.gameObject.SetActive (true);
		Instance.ADVToolFadeEffectPanel.alpha = fadein ? 1f : 0f;
		if (duration > 0f) {
			TweenAlpha Tween = TweenAlpha.Begin(Instance.ADVToolFadeEffectPanel.gameObject,duration , fadein ? 0f : 1f);
			// After a fade in, the panel is hidden when the tween finishes, so it does not stay on
			// screen after the fade.
			EventDelegate.Set(Tween.onFinished,delegate() {
				if (fadein) {
					Instance.ADVToolFadeEffectPanel.gameObject.SetActive(false);
				}
			});
			yield return TGUtil.GetWaitForSeconds(duration);
			
		}else{
			Instance.ADVToolFadeEffectPanel.alpha = fadein ? 0f : 1f;
		}
		// Hidden again here for the zero-duration case, where no tween and no onFinished callback
		// run.
		if (fadein) {
			Instance.ADVToolFadeEffectPanel.gameObject.SetActive(false);
		}
	}
	#endregion
}
