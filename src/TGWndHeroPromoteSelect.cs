/*
 * Lists the heroes that can be promoted and lets the player pick one. Awake wires the sort button,
 * loads the list item prefab and hooks the list view to SlotList through OnGetItemCount and
 * OnUpdateItem, then hides the window. Show and Restore call Refresh. Refresh updates the sub bar,
 * sorts when asked and rebuilds SlotList from TGHeroes, skipping filtered and non-promotable
 * heroes, before refreshing the list view. Picking a hero or the slot-plus button starts a scene
 * transition whose callback hides this window and opens the promote window or the item shop.
 */
using System.Collections.Generic;
using UnityEngine;

public class TGWndHeroPromoteSelect : TGWndBase
{
    public TGListView m_ListView;

    /// <summary>
    /// Weak reference, so Instance returns null until Awake has run.
    /// </summary>
    private static System.WeakReference s_Instance = new System.WeakReference(null);
    private GameObject HeroPromoteListPrefab;

    [System.NonSerialized]
    [HideInInspector]
    public GameObject Root;

    private UILabel lblEmptyText;
    private UILabel lblCnt;
    private UILabel lblSortInfo;
    private UIButton BtnSortConfig;

    /// <summary>
    /// Data source for the list view, rebuilt by Initialize on every Refresh or sort change;
    /// OnUpdateItem indexes into it directly.
    /// </summary>
    public List<TGHeroes.TGHeroSlot> SlotList = new List<TGHeroes.TGHeroSlot>();
    /// <summary>
    /// -1 means no hero is selected; OnShowHeroPromote sets it so the transition callback can pass
    /// it on.
    /// </summary>
    private long SelectedHeroID = -1;

	//---------------------------------------------------------------------------------
	//
	private void Awake()
	{
		s_Instance.Target = this;

        Root = TGUtil.GetChild(transform, "root");

        // SortDisplay
        BtnSortConfig = TGUtil.GetChild(transform, "btn_SortOption").GetComponent<UIButton>();
        EventDelegate.Set(BtnSortConfig.onClick, delegate()
        {
            OnSortConfig();
        });
        lblSortInfo = TGUtil.GetChild(transform, "grp_SortDisplay").GetComponentInChildren<UILabel>();

        lblEmptyText = TGUtil.GetChild(gameObject.transform, "lbl_Empty").GetComponent<UILabel>();
        lblCnt = TGUtil.GetChild(gameObject.transform, "grp_Hero_Num").GetComponentInChildren<UILabel>();

		// UIListView 아이템으로 쓰일 프리팹 로드
		HeroPromoteListPrefab = TGLoader.Load("UI/UI_new/UIWiz_HeroSlots_Advancement", "prf") as GameObject;

		m_ListView.m_pfItem = HeroPromoteListPrefab;
		// The list view pulls its item count and item contents through these two callbacks, both
		// reading SlotList.
		m_ListView.OnUpdateItem = OnUpdateItem;
		m_ListView.OnGetItemCount = OnGetItemCount;

		// Starts hidden; Hide also clears the top sub bar.
		Hide();
	}

    private void OnDestroy()
    {
        m_ListView = null;
    }

    //---------------------------------------------------------------------------------
    //
    public void Show(GameObject InPrevWindow)
	{
        TGSettings.Instance.EnterWndHero();

        base.Show();
        Root.SetActive(true);

        Refresh(true);
        // Reset after Refresh, so a selection left from an earlier visit does not carry over.
        SelectedHeroID = -1;
    }

    //---------------------------------------------------------------------------------
    //
    public override void Restore()
    {
        base.Restore();
        Root.SetActive(true);
        Refresh(true);
    }

    //---------------------------------------------------------------------------------
    //
    public override void Hide()
	{
        base.Hide();
        // Clears the sub bar title and text that Refresh sets.
        TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, false);
        Root.SetActive(false);
    }

    //---------------------------------------------------------------------------------
    //
    void Initialize()
    {
        // Cleared first, so the list holds only current heroes in the order of
        // TGHeroes.Instance.Heroes.
        SlotList.Clear();

        for (int i = 0; i < TGHeroes.Instance.Heroes.Count; ++i)
        {
            if (TGHeroes.Instance.IsFiltered(TGHeroes.Instance.Heroes[i]))
            {
                continue;
            }

            // Heroes whose table entry is not promotable never reach the list.
            if (TGHeroes.Instance.Heroes[i].CharacterInfo.Table.Promoting.isPromotable == false)
            {
                continue;
            }

            SlotList.Add(TGHeroes.Instance.Heroes[i]);
        }
    }

    //-----------------------------------------------------------------------------------
    public void OnShowHeroPromote(long InHeroID)
    {
        SelectedHeroID = InHeroID;

        // The window is hidden and the promote window opened only once the transition calls back.
        WndSceneTransitionStart(ShowHeroPromoteCallback);
    }

    //-----------------------------------------------------------------------------------
    private void ShowHeroPromoteCallback()
    {
        Hide();

        TGWndOpenHelper.Instance.ShowHeroPromoteNew(gameObject, SelectedHeroID);
    }

    //---------------------------------------------------------------------------------
    //
    void Refresh(bool isSort = false)
    {
        TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UITextPromote"), Localization.Get("UITextSelectHeroForPromotion"), string.Empty, TGUITopBar.SubType.Type2, false);

        // Sorting runs only when asked; Show and Restore both ask.
        if( isSort == true )
        {
            lblSortInfo.text = TGSortPopup.HerosSort(TGMasterInfos.Instance.CurrentParty, TGSettings.Instance.HeroPromoteSelectSortType, TGSortPopup.PopupType.TGWndHeroPromoteSelect);
        }

        Initialize();
        // Runs after Initialize, so the count callback sees the rebuilt list.
        m_ListView.Refresh();

        // With zero promotable heroes only the empty text shows.
        lblEmptyText.gameObject.SetActive(SlotList.Count == 0);

        // Shows the count of every entry in TGHeroes.Instance.Heroes, including heroes filtered
        // out or not promotable, so it can exceed the number of list rows.
        lblCnt.text = TGHeroes.Instance.Heroes.Count.ToString();
    }

    //---------------------------------------------------------------------------------
    //
    public void OnUpdateItem(int index, GameObject go)
    {
        TGHeroPromoteSlot TGHeroPromoteSlot = go.GetComponent<TGHeroPromoteSlot>();
        // The list view passes indexes from 0 to OnGetItemCount minus one, which stay valid only
        // while SlotList is not rebuilt in between.
        TGHeroes.TGHeroSlot HeroSlot = SlotList[index];
        TGHeroPromoteSlot.SetInfo(HeroSlot);
    }

    //---------------------------------------------------------------------------------
    //
    public int OnGetItemCount()
    {
        return SlotList.Count;
    }

    //---------------------------------------------------------------------------------
    //
    public void OnSortConfig()
    {
        TGWndOpenHelper.Instance.ShowSortPopup(gameObject, TGSortPopup.PopupType.TGWndHeroPromoteSelect, TGSettings.Instance.HeroPromoteSelectSortType, TGSortPopup.SortBtnTotalType.Get);
    }

    //---------------------------------------------------------------------------------
    //
    public void OnChangeSort()
    {
        lblSortInfo.text = TGSortPopup.HerosSort(TGMasterInfos.Instance.CurrentParty, TGSettings.Instance.HeroPromoteSelectSortType, TGSortPopup.PopupType.TGWndHeroPromoteSelect);
        
        Initialize();
        // Reset is used here instead of Refresh; the sub bar and the hero count label are not
        // updated on a sort change.
        m_ListView.Reset();
        lblEmptyText.gameObject.SetActive(SlotList.Count == 0);
    }

    //---------------------------------------------------------------------------------
    //
    public void OnHeroSlotPlus()
    {
        // Same transition pattern as hero selection, ending in the item shop.
        WndSceneTransitionStart(OnShowItemShop);
    }

    //-----------------------------------------------------------------------------------
    private void OnShowItemShop()
    {
        Hide();

        // Opens the shop on the Bagage category, with this window as the previous window.
        TGWndOpenHelper.Instance.ShowItemShop(gameObject, TGWndItemShop.ItemShopEnum.Bagage);
    }

    //---------------------------------------------------------------------------------
    //
    public static TGWndHeroPromoteSelect Instance { get { return s_Instance.Target as TGWndHeroPromoteSelect; } }
}
