/*
 * Lists equipment that can still be limit-exceeded and shows owned counts for six fixed material
 * items. Refresh sorts the TGEquipments data when asked and rebuilds SlotList through Initialize.
 * It then drives the list view through OnGetItemCount and OnUpdateItem, which both read SlotList.
 * Picking an equipment or a material stores its ID in a field and starts a scene transition; the
 * transition callback hides this window and opens the limit-exceed window or the item detail. The
 * sort button opens a sort popup, and OnChangeSort re-sorts and rebuilds the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class TGWndEquipLimitExceedSelect : TGWndBase
{
    private static System.WeakReference s_Instance = new System.WeakReference(null);
    public static TGWndEquipLimitExceedSelect Instance
    {
        get { return (TGWndEquipLimitExceedSelect)s_Instance.Target; }
    }

    // ------------------------------------------------------------------------
    //LimitExceedMaterial Class
    class LimitExceedMaterial
    {
        public UITexture sprIcon;
        public UILabel lblCount;
    }

    [HideInInspector][System.NonSerialized] public GameObject Root;

    //LimitExceed원재료 및 구슬
    private LimitExceedMaterial[] Materials = new LimitExceedMaterial[6];

    //SortButton
    private UIButton BtnSortConfig;
    private UILabel lblSortMark;

    //강화 리스트
    public TGListView m_ListView;

    // 장비 리스트, 선택된 장비
    public List<TGEquipments.TGEquipmentData> SlotList = new List<TGEquipments.TGEquipmentData>();
    private long SelectedEquipID = -1;

    private UILabel lblEmptyText;
    //---------------------------

    private List<TGItemsTable.Item> MaterialsType = new List<TGItemsTable.Item>();


    // ------------------------------------------------------------------------
    private void Awake()
    {
        s_Instance.Target = this;

        Root = TGUtil.GetChild(transform, "root");

        //강화 필터/정렬
        BtnSortConfig = TGUtil.GetChild(transform, "btn_SortOption").GetComponent<UIButton>();
        EventDelegate.Set(BtnSortConfig.onClick, () => { OnSortConfig(); });

        lblSortMark = TGUtil.GetChild(transform, "grp_SortDisplay").GetComponentInChildren<UILabel>();

        lblEmptyText = TGUtil.GetChild(transform, "lbl_Empty").GetComponent<UILabel>();


        // 원석 리스트
        MaterialsType.Add(TGItemsTable.Instance.GetItem(9001));
        MaterialsType.Add(TGItemsTable.Instance.GetItem(9002));
        MaterialsType.Add(TGItemsTable.Instance.GetItem(9003));
        MaterialsType.Add(TGItemsTable.Instance.GetItem(9004));
        MaterialsType.Add(TGItemsTable.Instance.GetItem(9005));
        MaterialsType.Add(TGItemsTable.Instance.GetItem(9006));

        // 원석 객체
        for (int i = 0; i < MaterialsType.Count; i++)
        {
            
            // Materials has six slots, so MaterialsType must hold no more than six entries; index
            // i uses the objects named "sprIcon" + i.
            Materials[i]            = new LimitExceedMaterial();
            Materials[i].sprIcon    = TGUtil.GetChild(transform, "sprIcon" + i).GetComponent<UITexture>();
            Materials[i].lblCount   = TGUtil.GetChild(TGUtil.GetChild(transform, "sprIcon" + i).transform, "lbl_Text").GetComponent<UILabel>();
        }

        //--------------------------------
        m_ListView.OnUpdateItem = OnUpdateItem;
        // The list view asks for the row count and fills each row through these callbacks, so both
        // must read the same SlotList.
        m_ListView.OnGetItemCount = OnGetItemCount;

        //hide
        Hide();
    }
    private void OnDestroy()
    {
        m_ListView = null;
    }

    /// <summary>
    /// Show sorts before building the list, while Restore keeps the current order; SelectedEquipID
    /// is cleared only after Refresh.
    /// </summary>
    public void Show(GameObject InPrevWindow)
    {
        TGSettings.Instance.EnterWndEquip();

        base.Show();
        Root.SetActive(true);
        Refresh(true);
        SelectedEquipID = -1;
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
        // Passing false clears the top bar's sub bar that Refresh filled.
        TGUITopBar.Instance.UpdateSubBarResources( false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false);
        Root.SetActive( false );
    }

    // ------------------------------------------------------------------------
    private void Initialize()
    {
        // SlotList keeps the order of ItemDatas, so it is sorted only by sorting ItemDatas before
        // this call. Items excluded by the sort popup's part filter are left out, and so are items
        // whose Upgrade has reached MaxCount.
        SlotList.Clear();

        //인벤토리에 있는 전체 아이템 필터설정에 따라 리스트 만들기.
        for (int i = 0; i < TGEquipments.Instance.ItemDatas.Count; i++)
        {
            if (TGSortPopup.IsEquipFilter(TGEquipments.Instance.ItemDatas[i].ItemTable.EquipPart, TGEnums.EquipItemPartTypes.NA) == false
                && TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.MaxCount > TGEquipments.Instance.ItemDatas[i].Upgrade)
                SlotList.Add(TGEquipments.Instance.ItemDatas[i]);
        }
    }

    public void OnShowMaterial(int itemid)
    {
        // The ID is kept in a field because the transition callback takes no arguments.
        materialid = itemid;

        WndSceneTransitionStart(ShowMaterialCallback);
    }

    int     materialid = 0;
    private void ShowMaterialCallback()
    {
        Hide();
        TGWndOpenHelper.Instance.ShowBagageItemDetail(Instance.gameObject, TGItemsTable.Instance.GetItem(materialid));
    }

    public void OnShowEquipLimitExceed(long InEquipID)
    {
        // Stored for ShowEquipLimitExceedCallback, which hands it to the limit-exceed window after
        // the transition.
        SelectedEquipID = InEquipID;

        WndSceneTransitionStart(ShowEquipLimitExceedCallback);
    }

    private void ShowEquipLimitExceedCallback()
    {
        Hide();

        //선택한 장비, 장비돌파 화면으로 이동
        TGWndOpenHelper.Instance.ShowEquipLimitExceed(gameObject, SelectedEquipID);
    }


    //---------------------
    //sortButton Events
    public void OnSortConfig()
    {
        TGWndOpenHelper.Instance.ShowSortPopup(gameObject, TGSortPopup.PopupType.TGWndEquipLimitExceedSelect, TGSettings.Instance.EquipLimitExceedSelectSortType, TGSortPopup.SortBtnTotalType.Level);
    }

    /// <summary>
    /// Called after the sort setting changes: sorts ItemDatas in place, rebuilds SlotList, and
    /// resets the list view's slot positions instead of only refreshing it.
    /// </summary>
    public void OnChangeSort()
    {
        //정렬을 바꿔준다.
        lblSortMark.text = TGSortPopup.EquipDataSort(ref TGEquipments.Instance.ItemDatas, TGSettings.Instance.EquipLimitExceedSelectSortType);

        //바뀐 정렬타입에 따라 리스트를 다시 만들어준다.
        Initialize();

        //리스트뷰를 리셋한다. - 슬롯들의 포지션만 초기화 해준다.
        m_ListView.Reset();

        //비어있다면 텍스트 처리
        lblEmptyText.gameObject.SetActive(SlotList.Count == 0);
    }
    //---------------------

    private void Refresh(bool isSort = false)
    {

        var description = Localization.Get("UIEquipLimitExcSelectDesc");


        TGUITopBar.Instance.UpdateSubBarResources( true,
            Localization.Get("UIEquipLimitExcSelect"), 
            description,
            string.Empty, 
            TGUITopBar.SubType.Type2,
            false,
            false);

        
        //정렬
        if(isSort)
            lblSortMark.text = TGSortPopup.EquipDataSort(ref TGEquipments.Instance.ItemDatas, TGSettings.Instance.EquipLimitExceedSelectSortType);

        Initialize();
        m_ListView.Refresh();

        for (int i = 0; i < MaterialsType.Count; i++)
        {
            Materials[i].sprIcon.mainTexture = TGUtil.GetCommonItemIconTexture(MaterialsType[i].Icon);
            // Counts are read from the bag on every Refresh, so they are current again after
            // Restore.
            Materials[i].lblCount.text      = TGBagage.Instance.GetItemCount(MaterialsType[i].Index) + Localization.Get("UICount");
        }

        lblEmptyText.gameObject.SetActive(SlotList.Count == 0);
    }




    // ------------------------------------------------------------------------
    //리스트뷰
    public void OnUpdateItem(int index, GameObject go)
    {
        //장비 정보
        var slot = go.GetComponent<TGEquipLimitExceedSlot>();
        // index is a position in SlotList and stays valid while it is below the value
        // OnGetItemCount returned.
        slot.SetInfo(SlotList[index]);
    }

    public int OnGetItemCount()
    {
        return SlotList.Count;
    }
}
