/*
 * Lists the heroes that have a biography quest and do not match the biography job or attribute
 * filter, shown through a list view. Refresh(true) rebuilds the list and resets the view, while
 * Refresh(false) keeps the list and only redraws rows. Show and OnChangeSort rebuild the list;
 * Restore only redraws. Tapping a slot opens the detail window for that hero's spawn ID.
 */
using UnityEngine;
using System.Collections.Generic;

public class TGWndBiography : TGWndBase
{
    GameObject Root;
    UILabel lblEmptyText;
    UILabel lblSortMark;
    UILabel LblHeroCnt;
    UIButton SortConfigBtn;
    public TGListView m_ListView;
    
    List<TGHeroes.TGHeroSlot> BiographyHeroes = new List<TGHeroes.TGHeroSlot>();

    /// <summary>
    /// Compared with each row's SpawnID in OnUpdateItem to pass the row's flag. Refresh sets it
    /// back to -1 every time.
    /// </summary>
    long CurClearID = -1;

    #region static
    static System.WeakReference s_Instance = new System.WeakReference(null);        
    void Awake()
    {
        s_Instance.Target = this;

        Root = TGUtil.GetChild(this.transform, "root");

        lblSortMark = TGUtil.GetChild(this.transform, "grp_SortDisplay").GetComponentInChildren<UILabel>();
        lblEmptyText = TGUtil.GetChild(base.gameObject.transform, "lbl_Empty").GetComponent<UILabel>();
        LblHeroCnt = TGUtil.GetChild(this.transform, "grp_Hero_Num").GetComponentInChildren<UILabel>();
        SortConfigBtn = TGUtil.GetChild(base.gameObject.transform, "btn_SortOption").GetComponent<UIButton>();
        EventDelegate.Set(SortConfigBtn.onClick, delegate()
            {
                OnSortConfig();
            });

        m_ListView.OnUpdateItem = OnUpdateItem;
        m_ListView.OnGetItemCount = OnGetItemCount;

        // The window starts hidden, with its root inactive and the top bar's sub-bar cleared,
        // until Show is called.
        this.Hide();
	}

	void OnDestroy()
	{
		m_ListView = null;
	}
    #endregion

    public void OnUpdateItem(int index, GameObject go)
    {
        TGBiographySlot Slot = go.GetComponent<TGBiographySlot>();
        Slot.SetInfo(BiographyHeroes[index], CurClearID == BiographyHeroes[index].SpawnID);
    }
    
    void Initialize()
    {
        BiographyHeroes.Clear();

        for (int i = 0; i < TGHeroes.Instance.Heroes.Count; ++i)
        {
            TGHeroes.TGHeroSlot Hero = TGHeroes.Instance.Heroes[i];
            if (Hero.BiographyQuest == null)
                continue;

			// A hero is dropped if either the job filter or the attribute filter matches, and kept
			// only when neither does.
			var isOk = !(TGSortPopup.IsJobFilter(TGHeroes.Instance.Heroes[i].CharacterInfo.Table.Job, TGSortPopup.PopupType.TGWndBiography) ||
				TGSortPopup.IsAttributeFilter(TGHeroes.Instance.Heroes[i].CharacterInfo.Attribute, TGSortPopup.PopupType.TGWndBiography));
			
			if (isOk)
				BiographyHeroes.Add(Hero);
        }
    }
    
    public int OnGetItemCount()
    {
        return BiographyHeroes.Count;
    }

    public void Show(GameObject InPrevWindow)
    {
        TGSettings.Instance.EnterWndHero();
        Show();
        
        Root.SetActive(true);

        // Show always rebuilds the list, because the hero roster or the filters may have changed
        // since the last visit.
        Refresh(true);
    }

    public override void Restore()
    {
        base.Restore();

        Root.SetActive(true);

        Refresh(false);
    }

    public override void Hide()
    {
        base.Hide();
        TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1);

        Root.SetActive(false);
    }

    public bool IsShow()
    {
        if (Root.activeSelf)
            return true;
        else
            return false;
    }

    public void OnSortConfig()
    {
        TGWndOpenHelper.Instance.ShowSortPopup(gameObject, TGSortPopup.PopupType.TGWndBiography, TGSettings.Instance.BioGraphySortType, TGSortPopup.SortBtnTotalType.Rarity);
    }

    public void OnChangeSort( )
    {
        Refresh( true );
    }

    public void ShowBiographyDetail( TGBiographySlot Slot )
    {
        TGWndOpenHelper.Instance.ShowBiographyDetail(Slot.InventorySlot.SpawnID);
    }

    void Refresh(bool isSort = false)
    {
        TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIBiography"), Localization.Get("UITextSelectHeroForBiography"), string.Empty, TGUITopBar.SubType.Type2);
        CurClearID = -1;
        // The sort label text comes from TGSortPopup.HerosSort, using the saved biography sort
        // type.
        lblSortMark.text = TGSortPopup.HerosSort(TGMasterInfos.Instance.CurrentParty, TGSettings.Instance.BioGraphySortType, TGSortPopup.PopupType.TGWndBiography, true);

        if (isSort)
            Initialize();

        if (isSort == true)
        {
            m_ListView.Reset();
        }
        else
        {
            m_ListView.Refresh();
        }
        
        // Shows the total hero count, not the filtered count: 30 heroes with 5 listed still shows
        // 30.
        LblHeroCnt.text = TGHeroes.Instance.Heroes.Count.ToString();
        lblEmptyText.gameObject.SetActive(BiographyHeroes.Count == 0);
    }

    public static TGWndBiography Instance { get { return (TGWndBiography)s_Instance.Target; } }
}
