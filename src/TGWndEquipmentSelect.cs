/*
 * Shows the player's equipment as a scrolling list that works either as a picker for another
 * window or as a multi-select for selling and breaking down items. Show stores the caller's
 * callback, the IDs to lock out and a part filter, then calls Refresh. Refresh sorts the shared
 * item data when asked, Initialize copies the filtered items into SlotList, and the list view
 * pulls its rows through OnGetItemCount and OnUpdateItem. Taps come back to OnSelectItem, which
 * either hands one ID to the callback or toggles it in SelectedItemIDs, capped at SelectMaxCount.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TGWndEquipmentSelect : TGWndEquipmentBase
{
	[NonSerialized]
	[HideInInspector]
	public GameObject EquipmentSelectRoot = null;
	/// <summary>
	/// Loaded once in OnAwake and handed to the list view as the row template.
	/// </summary>
	GameObject EquipmentSelectItemPrefab = null;
	public TGListView m_ListView;

	[NonSerialized]
	[HideInInspector]
	public TGEnums.StatTypes eCurStat = TGEnums.StatTypes.NA;

	public List<TGEquipments.TGEquipmentData> SlotList = new List<TGEquipments.TGEquipmentData>();
	/// <summary>
	/// Sort direction; when false, Initialize reverses SlotList after filtering, so a change only
	/// shows on the next Initialize.
	/// </summary>
	bool IsAscending = true;

	/// <summary>
	/// Part filter passed to Show; Initialize drops each item for which TGSortPopup.IsEquipFilter
	/// returns true against it.
	/// </summary>
	TGEnums.EquipItemPartTypes TmpFilter = TGEnums.EquipItemPartTypes.NA;

	[NonSerialized]
	[HideInInspector]
	public bool IsSlotPrefabLoaded = false;

	/// <summary>
	/// Sell and decompose modes are set by separate buttons, but each mode's entry button is hidden
	/// while either mode is on, so this window's UI turns on only one at a time.
	/// </summary>
	public bool isSellMode = false;
	public bool isDescompMode = false;

	UILabel lblCountDesc = null;
	UILabel lblEquipCnt = null;
	UILabel lblSelectCnt = null;
	UILabel lblSortMark = null;
	UIButton BtnSort = null;
	UIButton BtnSortChange = null;
	UIButton BtnInfoChange = null;
	UIButton BtnSelectCancel = null;
	UIButton BtnEquipSaleBtn = null;
	UIButton BtnDescompBtn = null;
	UIButton BtnEquipSaleMode = null;
	UIButton BtnDescompMode = null;

	UIButton BtnEquipSaleModeQuit = null;
	UIButton BtnDescompModeQuit = null;
	UIButton BtnFilterWeapon = null;
	UIButton BtnFilterArmor = null;
	UIButton BtnFilterPendant = null;

	UILabel lblEmptyText = null;
	UIButton BtnSlotPlus = null;

	/// <summary>
	/// Cap on SelectedItemIDs in sell and decompose mode; the counter reads e.g. "3/10".
	/// </summary>
	const int SelectMaxCount = 10;

	/// <summary>
	/// Set by Show; when non-null, a tap outside the modes passes the item ID here and then goes
	/// back.
	/// </summary>
	OnSelectDelegate OnSelectCallback = null;

	/// <summary>
	/// Held weakly so the static Instance does not keep a destroyed window alive; Instance yields
	/// null before OnAwake runs or after the object is collected.
	/// </summary>
	static WeakReference s_Instance = new WeakReference(null);

	public delegate void OnSelectDelegate(long selecID);

	//-----------------------------------------------------------------
	public bool IsShow()
	{
		// Throws if called before OnAwake has looked up the root.
		return EquipmentSelectRoot.activeInHierarchy;
	}

	public override void OnAwake()
	{
		s_Instance.Target = this;
		base.OnAwake();
		// Every later method uses the children found here, so OnAwake must run before Show,
		// Refresh or Hide.
		EquipmentSelectRoot = TGUtil.GetChild(transform, "root");
		EquipmentSelectRoot.SetActive(false);
		EquipmentSelectItemPrefab = TGLoader.Load("UI/UI_new/UIWiz_ItemEquip", "prf") as GameObject;
		lblCountDesc = TGUtil.GetChild(transform, "lbl_CountDesc").GetComponent<UILabel>();
		lblEquipCnt = TGUtil.GetChild(TGUtil.GetChild(transform, "grp_Equip_Num").transform, "lbl_Text").GetComponent<UILabel>();
		lblSelectCnt = TGUtil.GetChild(transform, "grp_SaleNum").GetComponentInChildren<UILabel>();
		lblSortMark = TGUtil.GetChild(transform, "grp_SortDisplay").GetComponentInChildren<UILabel>();
		BtnSelectCancel = TGUtil.GetChild(transform, "btn_SelectCancel").GetComponent<UIButton>();
		BtnSelectCancel.onClick.Add(new EventDelegate(this, "OnAllSelectCancel"));
		BtnEquipSaleBtn = TGUtil.GetChild(transform, "btn_EquipSale").GetComponent<UIButton>();
		BtnEquipSaleBtn.onClick.Add(new EventDelegate(this, "OnSell"));
		BtnDescompBtn = TGUtil.GetChild(transform, "btn_EquipDecomp").GetComponent<UIButton>();
		BtnDescompBtn.onClick.Add(new EventDelegate(this, "OnDescomp"));
		BtnEquipSaleMode = TGUtil.GetChild(transform, "btn_EquipSaleMode").GetComponent<UIButton>();
		BtnEquipSaleMode.onClick.Add(new EventDelegate(this, "OnSellMode"));
		BtnDescompMode = TGUtil.GetChild(transform, "btn_EquipDecompMode").GetComponent<UIButton>();
		BtnDescompMode.onClick.Add(new EventDelegate(this, "OnDescompMode"));
		BtnEquipSaleModeQuit = TGUtil.GetChild(transform, "btn_EquipSaleModeQuit").GetComponent<UIButton>();
		BtnEquipSaleModeQuit.onClick.Add(new EventDelegate(this, "OnSellModeQuit"));
		BtnDescompModeQuit = TGUtil.GetChild(transform, "btn_EquipDecompModeQuit").GetComponent<UIButton>();
		BtnDescompModeQuit.onClick.Add(new EventDelegate(this, "OnDescompModeQuit"));
		lblEmptyText = TGUtil.GetChild(transform, "lbl_Empty").GetComponent<UILabel>();

		BtnSortChange = TGUtil.GetChild(transform, "btn_SortOption").GetComponent<UIButton>();
		BtnSortChange.onClick.Add(new EventDelegate(this, "OnSortConfig"));
		BtnInfoChange = TGUtil.GetChild(transform, "btn_Information_Change").GetComponent<UIButton>();
		EventDelegate.Set(BtnInfoChange.onClick, () => OnBtnInfoChange());

		BtnSlotPlus = TGUtil.GetChild(transform, "Button_plus").GetComponent<UIButton>();

		// The list view builds rows from this prefab and asks this window for the row count and
		// for each row's contents.
		m_ListView.m_pfItem = EquipmentSelectItemPrefab;
		m_ListView.OnUpdateItem = OnUpdateItem;
		m_ListView.OnGetItemCount = OnGetItemCount;
	}

	//-----------------------------------------------------------------
    void OnDestroy()
    {
        m_ListView = null;
    }

	//--------------------------------------------------------------------
	public override void Clear()
	{

	}

	//-----------------------------------------------------------------
	void OnClear()
	{
		// The selection is emptied before hiding so that the next Show starts with nothing picked.
		SelectedItemIDs.Clear();
		Hide();
		RecoverPrevScene();
	}

	//---------------------------
	// 장착하기
	//---------------------------
	void OnSelect()
	{
		if (SelectedItemIDs.Count == 0)
			return;

		// Does nothing with an empty selection; otherwise the transition calls SelectEquipment,
		// which hides the window and goes back.
		TGScreenTransition.Instance.StartTransition(SelectEquipment);
	}

	//---------------------------
	// 선택 완료
	//---------------------------
	void SelectEquipment()
	{
		Hide();
		RecoverPrevScene();
	}

	//---------------------------
	// 장비 정보
	//---------------------------
	void OnItemInfo()
	{
		if (SelectedItemIDs.Count == 0)
			return;

		ShowItemInfo();
	}

	//---------------------------
	// 판매모드
	//---------------------------
	void OnSellMode()
	{
		// The slot-expansion button stays hidden while a mode is active and comes back when the
		// mode is quit.
		BtnSlotPlus.gameObject.SetActive(false);
		isSellMode = true;
		Refresh();
	}

	//---------------------------
	// 판매모드 종료
	//---------------------------
	void OnSellModeQuit()
	{
		BtnSlotPlus.gameObject.SetActive(true);
		// Leaving a mode drops every pick, so the next mode starts from 0/10.
		SelectedItemIDs.Clear();
		isSellMode = false;
		Refresh();
	}

	//---------------------------
	// 분해모드
	//---------------------------
	void OnDescompMode()
	{
		BtnSlotPlus.gameObject.SetActive(false);
		isDescompMode = true;
		Refresh();
	}

	//---------------------------
	// 분해모드 종료
	//---------------------------
	void OnDescompModeQuit()
	{
		BtnSlotPlus.gameObject.SetActive(true);
		SelectedItemIDs.Clear();
		isDescompMode = false;
		Refresh();
	}

	//-----------------------------------------------
	// 정렬기준 변경 버튼 클릭
	//-----------------------------------------------
	public void OnSortConfig()
	{
		// Opens the sort popup with the saved sort type; OnChangeSort later reads the chosen type
		// back from TGSettings.
		TGWndOpenHelper.Instance.ShowSortPopup(gameObject, TGSortPopup.PopupType.TGWndEquipmentSelect, TGSettings.Instance.EquipmentSelectSortType, TGSortPopup.SortBtnTotalType.Level);
	}

	//---------------------------
	// 장비 정보
	//---------------------------
	void ShowItemInfo()
	{

	}

	//---------------------------
	// 초기화
	//---------------------------
	public void Initialize()
	{
		// SlotList is rebuilt from scratch in ItemDatas order, so any sort must already be applied
		// to ItemDatas before this runs.
		EquipmentSelectRoot.SetActive(true);
		SlotList.Clear();

		for (int i = 0; i < TGEquipments.Instance.ItemDatas.Count; ++i)
		{
			// An item is kept only when IsEquipFilter returns false for its part and TmpFilter.
			if (!TGSortPopup.IsEquipFilter(TGEquipments.Instance.ItemDatas[i].ItemTable.EquipPart, TmpFilter))
			{
				SlotList.Add(TGEquipments.Instance.ItemDatas[i]);
			}
		}

		// Descending order comes from reversing the filtered list; e.g. items A, B, C become C, B,
		// A.
		if (!IsAscending)
			SlotList.Reverse();
	}

	//---------------------------
	// 프리팹 로드 & 보여주기
	//---------------------------
	public void Show(GameObject InPrevWindow, List<long> InDisableList, OnSelectDelegate InOnSelectCallback = null, TGEnums.EquipItemPartTypes _TmpFilter = TGEnums.EquipItemPartTypes.NA)
	{	
		TGSettings.Instance.EnterWndEquip();
		base.Show();

		EquipmentSelectRoot.SetActive(true);

		SelectedItemIDs.Clear();
		// The caller's list is copied, so later changes to it do not alter which IDs this window
		// locks.
		DisableList.Clear();

		if (InDisableList != null)
			DisableList = new List<long>(InDisableList);

		CurrentStat = TGEnums.StatTypes.NA;
		TmpFilter = _TmpFilter;

		ProperEquipments.Clear();

		BtnSlotPlus.gameObject.SetActive(true);
		isDescompMode = false;
		isSellMode = false;
		// Selling and decomposing are offered only when no IDs are locked; with any locked ID,
		// both mode buttons are disabled.
		BtnEquipSaleMode.isEnabled = DisableList.Count == 0;
		BtnDescompMode.isEnabled = DisableList.Count == 0;

		OnSelectCallback = InOnSelectCallback;
		// Forces a resort and a list view reset so the new filter and sort take effect.
		Refresh(true);
	}

	//---------------------------
	// 숨기기
	//---------------------------
	public override void Hide()
	{
		base.Hide();

		// Hides the top bar's sub bar again, undoing what Refresh set.
		TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1);

		EquipmentSelectRoot.SetActive(false);
	}

	//-----------------------------------------------------------------
	public override void Restore()
	{
		base.Restore();
		// Keeps the selection and modes as they were and reapplies the filter without resorting.
		CurrentStat = TGEnums.StatTypes.NA;
		EquipmentSelectRoot.SetActive(true);
		Refresh();
	}

	//-----------------------------------------------------------------
	public override void Refresh(bool InResort = false, bool SelectChanged = false)
	{
		TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIEquipPossession"), Localization.Get("UIEquipPossession"), string.Empty, TGUITopBar.SubType.Type3);

		string temp = string.Empty;
		// The count turns red once the item count passes EquipStorageExceed; e.g. 105 items with a
		// limit of 100 give "[FF0000]105[-]/100", where [-] ends the NGUI colour.
		if (TGMasterInfos.Instance.EquipStorageExceed < TGEquipments.Instance.ItemDatas.Count)
		{
			temp = "[FF0000]";
		}
		else
		{
			temp = "[FFFFFF]";
		}

		lblEquipCnt.text = string.Format("{0}{1}[-]/{2}", temp, TGEquipments.Instance.ItemDatas.Count, TGMasterInfos.Instance.EquipStorageExceed);
		lblSelectCnt.text = SelectedItemIDs.Count + "/" + SelectMaxCount;

		if (InResort)
		{
			// Sorts the shared ItemDatas in place and shows the label text the sort returns; this
			// must come before Initialize, which copies items in ItemDatas order.
			lblSortMark.text = TGSortPopup.EquipDataSort(ref TGEquipments.Instance.ItemDatas, TGSettings.Instance.EquipmentSelectSortType);
		}

		Initialize();
		if (InResort)
		{
			m_ListView.Reset();
		}
		else
		{
			m_ListView.Refresh();
		}

		lblEmptyText.gameObject.SetActive(SlotList.Count == 0);

		BtnInfoChange.isEnabled = !(SlotList.Count == 0);
		BtnSortChange.isEnabled = true;

		// In either mode, the selection counter replaces the owned-item counter, and the
		// cancel-all button takes the place of the info-change button.
		lblSelectCnt.transform.parent.gameObject.SetActive(isSellMode || isDescompMode);
		lblEquipCnt.transform.gameObject.SetActive(!(isSellMode || isDescompMode));
		lblCountDesc.text = (!isSellMode && !isDescompMode) ? "UIHaveCount" : "UISelectCount";

		BtnSelectCancel.gameObject.SetActive(isSellMode || isDescompMode);
		// The cancel-all, sell and decompose buttons stay disabled until at least one item is
		// picked.
		BtnSelectCancel.isEnabled = (SelectedItemIDs.Count > 0);
		BtnInfoChange.gameObject.SetActive(!BtnSelectCancel.gameObject.activeSelf);

		BtnEquipSaleBtn.gameObject.SetActive(isSellMode);
		BtnEquipSaleBtn.isEnabled = SelectedItemIDs.Count > 0;
		BtnEquipSaleModeQuit.gameObject.SetActive(isSellMode);
		BtnEquipSaleMode.gameObject.SetActive(!isSellMode && !isDescompMode);

		BtnDescompBtn.gameObject.SetActive(isDescompMode);
		BtnDescompBtn.isEnabled = SelectedItemIDs.Count > 0;
		BtnDescompModeQuit.gameObject.SetActive(isDescompMode);
		BtnDescompMode.gameObject.SetActive(!isDescompMode && !isSellMode);
	}

	//---------------------------
	// 정렬 팝업
	//---------------------------
	void OnSortPopup()
	{
	}

	//-----------------------------------------------------------------
	public void OnChangeSort()
	{
		// Only the HP, Atk, Def and Act sort types change CurrentStat; any other type leaves it as
		// it was.
		if (TGSettings.Instance.EquipmentSelectSortType == TGSortPopup.SortBtnTotalType.HP)
		{
			CurrentStat = TGEnums.StatTypes.HP;
		}
		else if (TGSettings.Instance.EquipmentSelectSortType == TGSortPopup.SortBtnTotalType.Atk)
		{
			CurrentStat = TGEnums.StatTypes.ATK;
		}
		else if (TGSettings.Instance.EquipmentSelectSortType == TGSortPopup.SortBtnTotalType.Def)
		{
			CurrentStat = TGEnums.StatTypes.DEF;
		}
		else if (TGSettings.Instance.EquipmentSelectSortType == TGSortPopup.SortBtnTotalType.Act)
		{
			CurrentStat = TGEnums.StatTypes.ACT;
		}

		lblSortMark.text = TGSortPopup.EquipDataSort(ref TGEquipments.Instance.ItemDatas, TGSettings.Instance.EquipmentSelectSortType);

		// Rebuilds the rows after sorting but, unlike Refresh, leaves the counters and mode
		// buttons as they are.
		Initialize();
		m_ListView.Reset();
		lblEmptyText.gameObject.SetActive(SlotList.Count == 0);
	}

	public void OnSortToggled()
	{
		// Refresh(true) re-sorts, and Initialize then reverses the list if the new value is false.
		IsAscending = !IsAscending;
		Refresh(true);
	}

	public void OnEquipSlotPlus()
	{
		// The transition calls OnShowItemShop, which hides this window and opens the item shop on
		// its Bagage tab.
		WndSceneTransitionStart(OnShowItemShop);
	}

	void OnShowItemShop()
	{
		Hide();
		TGWndOpenHelper.Instance.ShowItemShop(gameObject, TGWndItemShop.ItemShopEnum.Bagage);
	}

	//-----------------------------------------------------------------
	public void OnSelectItem(long InItemID)
	{
		// Taps on locked IDs are ignored in every mode.
		if (DisableList.Contains(InItemID))
			return;

		if (isSellMode || isDescompMode)
		{
			// Items in TGHolyTownManager's ReinforceItems cannot be picked for sale or breakdown;
			// the player gets a message and the selection stays unchanged.
			if (TGHolyTownManager.Instance.ReinforceItems.Contains(InItemID) == true)
			{
				TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty,
													   "UIMsgDisableSellItem", 
													   TGUIMsg.MsgType.OK, null, null,  string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None);
				return;
			}
		}

		if (isSellMode || isDescompMode)
		{
			if (SelectedItemIDs.Contains(InItemID))            // contains해서 True면
			{
				SelectedItemIDs.Remove(InItemID);                // InItemID를 선택리스트에서 뺀다.
			}
			else
			{
				// At the cap, a new item is silently not added, but SetSelectedItemInfo still runs
				// and redraws its slot as unselected.
				if (SelectedItemIDs.Count < SelectMaxCount)       // InItemID가 선택리스트안에 없으면(False면) && SelectedItemIDs.Count 갯수만큼..
				{
					SelectedItemIDs.Add(InItemID);				 // InItemID를 선택리스트에 Add.
				}
			}

			SetSelectedItemInfo(InItemID);
		}
		else
		{
			// Picker use: the ID goes to the caller, then the window goes back.
			if (OnSelectCallback != null)
			{
				OnSelectCallback(InItemID);
				OnBack();
			}
			else
			{
				// 정보 보기.
				for (int i = 0; i < m_ListView.m_scItemList.transform.childCount; ++i)
				{
					// With no callback, the tapped item's info is shown; only slots that currently
					// exist as children of the list view are searched, and the first match wins.
					TGItemSelSlot temp = m_ListView.m_scItemList.transform.GetChild(i).GetComponentInChildren<TGItemSelSlot>();
					if (temp.EquipmentData != null && temp.EquipmentData.ItemID == InItemID)
					{
						// 정보 보여주기.
						m_ListView.m_scItemList.transform.GetChild(i).GetComponentInChildren<TGItemSelSlot>().ItemInfo();
						break;
					}
				}
			}
		}
	}



	//-----------------------------------------------------------------
	// 선택
	//-----------------------------------------------------------------
	public void SetSelectedItemInfo(long InItemID)
	{
		// Only the row showing this ID is redrawn; if no current child shows it, only the counter
		// and buttons update.
		for (int i = 0; i < m_ListView.m_scItemList.transform.childCount; ++i)
		{
			TGItemSelSlot temp = m_ListView.m_scItemList.transform.GetChild(i).GetComponentInChildren<TGItemSelSlot>();
			if (temp.EquipmentData != null && temp.EquipmentData.ItemID == InItemID)
			{
				temp.SetEquipmentInfo(temp.EquipmentData, SelectedItemIDs.Contains(temp.EquipmentData.ItemID), IsDisableID(temp.EquipmentData.ItemID), false, -1);
				break;
			}
		}

		lblSelectCnt.text = SelectedItemIDs.Count + "/" + SelectMaxCount;
		BtnEquipSaleBtn.isEnabled = (SelectedItemIDs.Count == 0 ? false : true);
		BtnDescompBtn.isEnabled = (SelectedItemIDs.Count == 0 ? false : true);
		BtnSelectCancel.isEnabled = (SelectedItemIDs.Count == 0 ? false : true);
	}

	//-----------------------------------------------------------------
	public void RecoverPrevScene()
	{
		OnBack();
	}

	//-----------------------------------------------------------------
	bool IsDisableID(long InItemID)
	{
		return DisableList.Contains(InItemID);
	}

	//-----------------------------------------------------------------
	public List<long> GetUsedIDs()
	{
		List<long> listReturns = new List<long>();
		// Collects each nonzero member ID across all parties once; e.g. parties {5,0,5} and {7}
		// give [5,7].
		for (int i = 0; i < TGGlobal.MaxParty; ++i)
		{
			for (int j = 0; j < TGMasterInfos.Instance.GetMembers(i).Length; ++j)
			{
				if (TGMasterInfos.Instance.GetMembers(i)[j] == 0)
					continue;

				if (!listReturns.Contains(TGMasterInfos.Instance.GetMembers(i)[j]))
				{
					listReturns.Add(TGMasterInfos.Instance.GetMembers(i)[j]);
				}
			}
		}
		return listReturns;
	}

	//----------------------------------------------------------------
	void OnAllSelectCancel()
	{
		// The copy is taken before clearing so that each former pick can be redrawn;
		// SetSelectedItemInfo then draws it as unselected because SelectedItemIDs is already
		// empty.
		List<long> temp = new List<long>(SelectedItemIDs);

		SelectedItemIDs.Clear();

		for (int i = 0; i < temp.Count; ++i)
			SetSelectedItemInfo(temp[i]);

		Refresh();
	}

	#region	List View System
	//-----------------------------------------------------------------
	// 슬롯 생성 & 업데이트
	//-----------------------------------------------------------------
	public void OnUpdateItem(int index, GameObject go)
	{
		TGItemSelSlot ss = go.GetComponent<TGItemSelSlot>();

		// Points the row back at this window's OnSelectItem by name, so a tap on the row comes
		// back through that method.
		ss.TargetObj = gameObject;
		ss.TargetFunction = "OnSelectItem";

		// The index comes from the list view, which takes its range from OnGetItemCount, so it
		// stays within SlotList as long as SlotList is not rebuilt between the two calls.
		TGEquipments.TGEquipmentData EquipmentData = SlotList[index];

		ss.SetEquipmentInfo(EquipmentData, SelectedItemIDs.Contains(EquipmentData.ItemID), IsDisableID(EquipmentData.ItemID), false, -1);
	}

	//-----------------------------------------------------------------
	// 슬롯 갯수
	//-----------------------------------------------------------------
	public int OnGetItemCount()
	{
		return SlotList.Count;
	}

	public static TGWndEquipmentSelect Instance { get { return s_Instance.Target as TGWndEquipmentSelect; } }

	//-----------------------------------------------------------------
	public override void ListRefresh()
	{

	}


	#endregion
}
