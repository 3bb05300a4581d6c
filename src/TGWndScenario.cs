/*
 * Scenario replay window with two levels. The main list shows quests in progress or finished, and
 * the sub list shows a chosen quest's PlayADV elements. Each list is a TGListView fed by count and
 * update callbacks. CurWnd picks the level, and Refresh rebuilds the matching slot list through
 * Initialize before resetting its view. A main slot click calls EnterSubMenu, a sub slot click
 * starts PlayADV, and OnBack returns from sub to main or closes the window.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using System.Collections;

public class TGWndScenario : TGWndBase
{
	public GameObject Root;

	public GameObject MainWndRoot;
	public GameObject SubWndRoot;

	public UIScrollView MainWndScrollView;
	public UIScrollView SubWndScrollView;

	public GameObject MainSlotDefault;
	public GameObject SubSlotDefault;

	TGQuest SelectedQuest;

	public List<TGQuest> SlotList = new List<TGQuest>();
	public List<TGEventElement> SlotListSub = new List<TGEventElement>();


	/// <summary>
	/// Maps each ADV name to its scenario table index. It is built once in Awake and used both to
	/// filter sub entries and to label sub slots.
	/// </summary>
	private Dictionary<string, int> m_FilesDic = new Dictionary<string, int>();

	GameObject VirtualBG;

	public TGListView m_ListViewMain;
	public TGListView m_ListViewSub;

	public bool PlayingADV = false;

	MainSlotPrefab SubTitleSlot;

	ScenariocurWnd CurWnd;

	private enum ScenariocurWnd
	{
		MainMenu = 0,
		SubMenu
	}
	
	/// <summary>
	/// Weak reference set in Awake. Instance is null before that or once the window object has been
	/// collected.
	/// </summary>
	static System.WeakReference s_Instance = new System.WeakReference(null);

	public static TGWndScenario Instance
	{
		get { return (TGWndScenario)s_Instance.Target; }
	}
	
	private void Awake()
	{
		TGWndScenario.s_Instance.Target = this;

		Root = TGUtil.GetChild( this.transform, "root");

		MainWndScrollView = TGUtil.GetChild( this.transform, "MainScrollView").GetComponent<UIScrollView>();
		MainWndRoot = MainWndScrollView.transform.parent.gameObject;
		MainSlotDefault = TGUtil.GetChild( this.transform, "MainSlotDefault");
		MainSlotDefault.AddComponent<MainSlotPrefab>();


		SubWndScrollView = TGUtil.GetChild( this.transform, "SubScrollView").GetComponent<UIScrollView>();
		SubWndRoot = SubWndScrollView.transform.parent.gameObject;
		SubSlotDefault = TGUtil.GetChild( this.transform, "SubSlotDefault");
		SubSlotDefault.AddComponent<SubSlotPrefab>();
		// The header slot of the sub list shows the chosen quest, and clicking it goes back to the
		// main list.
		SubTitleSlot = TGUtil.GetChild( this.transform, "SubTitleSlot").AddComponent<MainSlotPrefab>();

		VirtualBG = TGUtil.GetChild( this.transform, "VirtualBG");

		EventDelegate.Set( SubTitleSlot.transform.GetComponent<UIButton>().onClick, () => {
			
			TGWndScenario.Instance.OnBack();
		});

		
		foreach(var file in TGScenarioTable.Instance.m_ADVFiles)
		{
			// Dictionary.Add throws if two table entries share an ADV name.
			m_FilesDic.Add(file.ADV.ToString(), file.Index);
		}

		//--------------------------
		// Create ListView
		//--------------------------
		
		// 리스트뷰 이벤트 연결
		m_ListViewMain.OnUpdateItem = OnUpdateItemMain;
		m_ListViewMain.OnGetItemCount = OnGetItemCountMain;

		m_ListViewSub.OnUpdateItem = OnUpdateItemSub;
		m_ListViewSub.OnGetItemCount = OnGetItemCountSub;
	}


	/// <summary>
	/// PlayingADV blocks a second playback and also makes OnBack ignore input until the scenario
	/// ends.
	/// </summary>
	IEnumerator PlayADV(string advname)
	{
		if(PlayingADV == true){
			yield break;
		}

		PlayingADV = true;

		TGScreenTransition.Instance.StartTransition();

		TGUITopBar.Instance.TitleRoot.SetActive(false);
		
		TGEventManager.Instance.EnableEventUI();

		VirtualBG.SetActive(true);
		// Waits for the scenario coroutine, which runs on TGEventManager, before restoring the
		// title bar and hiding the event UI.
		yield return TGEventManager.Instance.StartCoroutine( TGADVSystem.Instance.PlayADVCoroutine( advname, true) );
		VirtualBG.SetActive(false);
		
		TGUITopBar.Instance.TitleRoot.SetActive(true);
		TGEventManager.Instance.DisableEventUI();
		TGEventManager.Instance.FadeEffectPanel.gameObject.SetActive(false);	

		PlayingADV = false;
	}

	public void WaitADVLoadEnd()
	{
		TGScreenTransition.Instance.EndTransition();
	}


	/// <summary>
	/// Always opens at the main level, whatever level was showing before.
	/// </summary>
	public void Show(GameObject InPrevWindow)
	{
		base.Show();
		
		this.Root.SetActive(true);
		CurWnd = ScenariocurWnd.MainMenu;
		this.Refresh(true);
	}
	
	public override void Hide()
	{
		base.Hide();
		
		TGUITopBar.Instance.UpdateSubBarResources( false , string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1);
		this.Root.SetActive(false);
	}

	/// <summary>
	/// Keeps CurWnd, so restoring returns to whichever level was last shown.
	/// </summary>
	public override void Restore()
	{
		base.Restore();
		
		this.Root.SetActive(true);
		this.Refresh();
	}


	public void Refresh(bool isRefresh = false)
	{

		TGUITopBar.Instance.UpdateSubBarResources(true , Localization.Get("UISenario"), Localization.Get("UISenario"), string.Empty, TGUITopBar.SubType.Type2);
		VirtualBG.SetActive(false);

		switch(CurWnd)
		{
		case ScenariocurWnd.MainMenu:
			MainWndRoot.gameObject.SetActive(true);
			SubWndRoot.gameObject.SetActive(false);

			Initialize();
			m_ListViewMain.Reset();
			break;
			
		case ScenariocurWnd.SubMenu:
			MainWndRoot.gameObject.SetActive(false);
			SubWndRoot.gameObject.SetActive(true);

			Initialize();
			m_ListViewSub.Reset();
			// Scrolling is forced on only when there are more than three sub entries.
			if(SlotListSub.Count >3)
				m_ListViewSub.ForceScrollEnabled(true);
			break;
		}
	}

	public void EnterSubMenu(MainSlotPrefab slot, TGQuest selquest)
	{
		CurWnd = ScenariocurWnd.SubMenu;
		// Copies the clicked slot's title text and background sprite into the header.
		SubTitleSlot.CopySlot( TGUtil.GetChild( this.transform, "SubTitleSlot").gameObject , slot);
		SelectedQuest = selquest;

		this.Refresh();
	}


	void Initialize()
	{
		SlotList.Clear();
		SlotListSub.Clear();

		if(CurWnd == ScenariocurWnd.MainMenu)
		{

			foreach(var SenarioPair in TGEventManager.Instance.Senarios.Values)
			{
				TGQuest quest = TGEventManager.Instance.GetQuest(SenarioPair.Index);

				// Only quests that are in progress or finished are listed.
				if(quest.IsProgressing() || quest.IsFinished())
				{
					SlotList.Add(SenarioPair);
				}
			}
		}

		else if(CurWnd == ScenariocurWnd.SubMenu)
		{
		
			// Walks elements in order and stops at the first one whose Progress the quest fails
			// CheckIsBigger on, so every later element is hidden. Elements with an unknown ADV
			// name, an empty localized name, or a Type other than PlayADV are skipped.
			for(int i=0; i<SelectedQuest.Elements.Count; i++)
			{
				int Progress= SelectedQuest.Elements[i].GetInt("Progress", -1);
				string advname = SelectedQuest.Elements[i].GetString("ADVName", string.Empty);

				if(SelectedQuest.CheckIsBigger(Progress) == false)
				{
					break;
				}

				if(Instance.m_FilesDic.ContainsKey(advname) == false)
				{
					continue;
				}

				string ADVName = TGScenarioTable.Instance.GetADVFile( Instance.m_FilesDic[advname] ).NameSID;

				if(string.IsNullOrEmpty( Localization.Get(ADVName) ) == true)
				{
					continue;
				}

				if(SelectedQuest.Elements[i].GetString("Type",string.Empty).Equals("PlayADV"))
				{
					SlotListSub.Add(SelectedQuest.Elements[i]);	
				}
			}
		}
	}

	// 리스트뷰 이벤트 함수
	public void OnUpdateItemMain(int index, GameObject go)
	{
		MainSlotPrefab SlotPrefab = go.GetComponent<MainSlotPrefab>();
		SlotPrefab.SetInfo(go,SlotList[index]);
	}
	public void OnUpdateItemSub(int index, GameObject go)
	{
		SubSlotPrefab SlotPrefab = go.GetComponent<SubSlotPrefab>();
		SlotPrefab.SetInfo(go,SlotListSub[index]);
	}
	// 리스트뷰 이벤트 함수
	public int OnGetItemCountMain()
	{
		return SlotList.Count;
	}
	public int OnGetItemCountSub()
	{
		return SlotListSub.Count;
	}

	public override void OnBack()
	{
		// Back is ignored while a scenario is on screen or still playing.
		if(TGADVSystem.Instance != null && TGADVSystem.Instance.ADVRoot != null &&
		   TGADVSystem.Instance.ADVRoot.activeSelf == true)
		{
			return;
		}

		if(PlayingADV == true)
		{
			return;
		}
		
		if(CurWnd == ScenariocurWnd.MainMenu)
		{
			// 01. 상태값을 처리.
			base.OnBack();

			return;
		}

		// From the sub level, back returns to the main list instead of closing the window.
		CurWnd = ScenariocurWnd.MainMenu;

		this.Refresh();

	}



	public class MainSlotPrefab : MonoBehaviour
	{
		public GameObject gameObject;
		public UISprite SlotBG;
		public UILabel TitleName;
		
		public void CopySlot(GameObject gameObject , MainSlotPrefab Copy) 
		{
			SlotBG = TGUtil.GetChild(gameObject.transform, "BG").GetComponent<UISprite>();
			TitleName = TGUtil.GetChild(gameObject.transform, "Label").GetComponent<UILabel>();
			TitleName.text = Copy.TitleName.text;
			SlotBG.spriteName  = Copy.SlotBG.spriteName ;
		}


		public void SetInfo(GameObject gameObject, TGQuest quest)
		{
			SlotBG = TGUtil.GetChild(gameObject.transform, "BG").GetComponent<UISprite>();
			TitleName = TGUtil.GetChild(gameObject.transform, "Label").GetComponent<UILabel>();
			
			if(quest!=null)
			{
				TitleName.text = quest.Name;
				// Integer division picks the background, so quest Index 3005 gives "UI_Scene_03".
				SlotBG.spriteName = "UI_Scene_0"+(quest.Index /1000).ToString();
				gameObject.GetComponent<UIButton>().normalSprite = SlotBG.spriteName;

				// EventDelegate.Set replaces earlier handlers, so a reused slot object calls only
				// its latest quest.
				EventDelegate.Set( gameObject.GetComponent<UIButton>().onClick, () => {
					TGWndScenario.Instance.EnterSubMenu (this, quest);
				});
			}
		}
	}

	public class SubSlotPrefab : MonoBehaviour
	{
		UILabel TitleName;

		public void SetInfo(GameObject gameObject, TGEventElement element)
		{
			TitleName = TGUtil.GetChild(gameObject.transform, "lbl_Text").GetComponent<UILabel>();
			// Indexing m_FilesDic throws for a name it lacks; Initialize only adds elements whose
			// ADV name is present.
			TitleName.text = Localization.Get( TGScenarioTable.Instance.GetADVFile( TGWndScenario.Instance.m_FilesDic[element.GetString("ADVName",string.Empty)] ).NameSID );
		
			EventDelegate.Set( gameObject.GetComponent<UIButton>().onClick, () => {
				TGWndScenario.Instance.StartCoroutine( TGWndScenario.Instance.PlayADV(element.GetString("ADVName",string.Empty)));
			});
		}
	}

}
