/*
 * Lists the heroes that can still go past their upgrade limit and shows how many of each
 * limit-exceed material item the player owns. Initialize fills SlotList from TGHeroes, and the
 * list view reads SlotList back through OnGetItemCount and OnUpdateItem, so SlotList must be
 * rebuilt before every list Refresh or Reset. Show, Restore and OnChangeSort all run that rebuild.
 * Picking a hero stores its ID, and the limit-exceed window for that ID opens only after a screen
 * transition has finished.
 */
using UnityEngine;
using System.Collections.Generic;

public class TGWndHeroLimitExceedSelect : TGWndBase
{
	private GameObject				HeroPromoteListPrefab;

	[System.NonSerialized]
	[HideInInspector]
	public GameObject				Root;

	public TGListView				m_ListView;
	public TGSortPopup				SortPopup;
	private UIButton				BtnSortConfig;
	private UILabel					lblSortInfo;
	private UILabel					lblEmptyText;
	public List<TGHeroes.TGHeroSlot>	SlotList = new List<TGHeroes.TGHeroSlot>();
	/// <summary>
	/// Stays -1 until OnShowHeroLimitExceed stores a hero; Show puts it back to -1 after
	/// refreshing.
	/// </summary>
	private long					SelectedHeroID = -1;
	/// <summary>
	/// Five fixed slots, tied in Awake to children "sprIcon0" through "sprIcon4".
	/// </summary>
	private LimitExceedMaterial[]	Materials = new LimitExceedMaterial[5];

	private class LimitExceedMaterial
	{
		public UITexture			sprIcon;
		public UILabel				lblCount;
	}

	/// <summary>
	/// The static accessor keeps only a weak reference, so it does not keep the window alive, and
	/// Instance can return null before Awake runs.
	/// </summary>
	private static System.WeakReference		s_Instance = new System.WeakReference(null);
	public static TGWndHeroLimitExceedSelect Instance { get { return (TGWndHeroLimitExceedSelect)s_Instance.Target; } }

	void Awake () 
	{
		s_Instance.Target = this;

		Root				= TGUtil.GetChild(transform, "root").gameObject;

		// 정렬 버튼
		BtnSortConfig		= TGUtil.GetChild(transform, "btn_SortOption").GetComponent<UIButton>();
		EventDelegate.Set( BtnSortConfig.onClick, delegate() { OnSortConfig(); } );

		lblSortInfo			= TGUtil.GetChild(transform, "grp_SortDisplay").GetComponentInChildren<UILabel>();
		lblEmptyText		= TGUtil.GetChild(transform, "lbl_Empty").GetComponent<UILabel>();

		HeroPromoteListPrefab	= TGLoader.Load("UI/UI_new/UIWiz_HeroSlots_Limit", "prf") as GameObject;

		// 재료
		for( int i = 0; i < Materials.Length; i++ )
		{
			Materials[i]			= new LimitExceedMaterial();
			Materials[i].sprIcon	= TGUtil.GetChild(transform, "sprIcon" + i).GetComponent<UITexture>();
			Materials[i].lblCount	= TGUtil.GetChild(TGUtil.GetChild(transform, "sprIcon" + i).transform, "lbl_Text").GetComponent<UILabel>();
		}

		// The list view asks OnGetItemCount for its size and OnUpdateItem for each row's contents,
		// so both read SlotList.
		m_ListView.m_pfItem			= HeroPromoteListPrefab;
		m_ListView.OnUpdateItem		= OnUpdateItem;
		m_ListView.OnGetItemCount	= OnGetItemCount;

		// The window starts hidden, and Hide also clears the top sub bar.
		Hide();
	}

	void OnDestroy()
	{
		m_ListView = null;
	}

	public void Show( GameObject InPrevWindow )
	{
		TGSettings.Instance.EnterWndHero();
		base.Show();
		Root.SetActive(true);
		Refresh(true);
		SelectedHeroID = -1;
	}

	public override void Restore()
	{
		base.Restore();
		Root.SetActive(true);
		// Restore passes false, so the sort label keeps its last text instead of being worked out
		// again.
		Refresh(false);
	}

	public override void Hide()
	{
		base.Hide();
		TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false);
		Root.SetActive(false);
	}

	void Initialize()
	{
		SlotList.Clear();
		for( int i = 0; i < TGHeroes.Instance.Heroes.Count; i++ )
		{
			// A hero is kept only if it is not filtered and its Upgrade is below
			// CharGetOver.MaxCount; with MaxCount 5, a hero at Upgrade 4 is listed and one at
			// Upgrade 5 is not.
			if( !TGHeroes.Instance.IsFiltered(TGHeroes.Instance.Heroes[i]) && TGEconomyconstsTable.Instance.MainConsts.CharGetOver.MaxCount > TGHeroes.Instance.Heroes[i].CharacterInfo.Upgrade )
			{
				SlotList.Add(TGHeroes.Instance.Heroes[i]);
			}
		}
	}

	public void OnShowHeroLimitExceed( long InHeroID )
	{
		SelectedHeroID = InHeroID;
		// Hide and the opening of the next window run in the callback, after the transition has
		// played.
		WndSceneTransitionStart(new TGScreenTransition.TransitionCallBack(ShowHeroLimitExceedCallback));
	}

	void ShowHeroLimitExceedCallback()
	{
		Hide();
		TGWndOpenHelper.Instance.ShowHeroLimitExceed(gameObject, SelectedHeroID);
	}

	public void OnSortConfig()
	{
		TGWndOpenHelper.Instance.ShowSortPopup(gameObject, TGSortPopup.PopupType.TGWndHeroLimitExceedSelect, TGSettings.Instance.HeroLimitExceedSelectSortType, TGSortPopup.SortBtnTotalType.Get);
	}

	public void OnChangeSort()
	{
		// The label text comes from HerosSort; SlotList is then rebuilt in
		// TGHeroes.Instance.Heroes order and the list view is Reset rather than refreshed.
		lblSortInfo.text = TGSortPopup.HerosSort(TGMasterInfos.Instance.CurrentParty, TGSettings.Instance.HeroLimitExceedSelectSortType, TGSortPopup.PopupType.TGWndHeroLimitExceedSelect, false);
		Initialize();
		m_ListView.Reset();
		lblEmptyText.gameObject.SetActive(SlotList.Count == 0);
	}

	private void Refresh( bool isSort = false )
	{
		// Update Top Menu Resources
		TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIHeroLimitExcSelect"), Localization.Get("UIHeroLimitExcSelectDesc"), string.Empty, TGUITopBar.SubType.Type2, false, false);

		// 재료 보유 수량
		int lastIndex = TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Reduction.Raritys.Count - 1;
		for( int i = 0; i < Materials.Length; i++ )
		{
			if( lastIndex - i < 1 )
			{
				Materials[i].sprIcon.gameObject.SetActive(false);
			}
			else
			{
				Materials[i].sprIcon.mainTexture	= TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Reduction.Raritys[lastIndex - i]).Icon);
				Materials[i].lblCount.text			= TGBagage.Instance.GetItemCount(TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Reduction.Raritys[lastIndex - i]).ToString() + Localization.Get("UICount");
			}
		}

		if( isSort )
		{
			lblSortInfo.text = TGSortPopup.HerosSort(TGMasterInfos.Instance.CurrentParty, TGSettings.Instance.HeroLimitExceedSelectSortType, TGSortPopup.PopupType.TGWndHeroLimitExceedSelect, false);
		}

		Initialize();
		m_ListView.Refresh();
		// The empty-list text appears only when no hero passed the filter in Initialize.
		lblEmptyText.gameObject.SetActive(SlotList.Count == 0);
	}

	public void OnUpdateItem( int index, GameObject go )
	{
		TGHeroLimitExceedSlot Slot		= go.GetComponent<TGHeroLimitExceedSlot>();
		TGHeroes.TGHeroSlot HeroSlot	= SlotList[index];
		Slot.SetInfo(HeroSlot);
	}

	public int OnGetItemCount()
	{
		return SlotList.Count;
	}
}
