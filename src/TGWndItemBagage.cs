/*
 * A Unity window that lists bag items of one item type and lets the player sort them, sell up to
 * ten at once, use one consumable, or place items into two battle-item slots. Show and Restore
 * clear the selection and call Refresh. Refresh updates the top bar, can sort TGBagage.ItemDatas
 * in place, rebuilds SlotList through Initialize and isNewFilter, and turns buttons on or off for
 * the current mode. The list view pulls its rows through OnGetItemCount and OnUpdateItem, and each
 * slot calls OnSelectItem by name. Server requests go through TGWWW, and their response handlers
 * update the shared singletons and then call Refresh.
 */
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TGWndItemBagage : TGWndBase
{
	/// <summary>
	/// Awake stores the window here as a weak reference, so the static Instance does not keep a
	/// destroyed window alive; Instance returns null before Awake runs or after the object is
	/// collected.
	/// </summary>
	private static WeakReference s_Instance = new WeakReference(null);

	/// <summary>
	/// Upper bound shown in the "n / 10" selection counter; in sell mode OnSelectItem caps the
	/// selection at the same count of 10.
	/// </summary>
	private const int SelectMaxCount = 10;

	[NonSerialized]
	[HideInInspector]
	public GameObject EquipmentSelectRoot;

	private GameObject EquipmentSelectItemPrefab;

	public TGListView m_ListView;

	/// <summary>
	/// Rows currently shown, in display order; list view row index i maps directly to SlotList[i].
	/// Initialize rebuilds it on every Refresh.
	/// </summary>
	public List<TGBagage.TGItemData> SlotList = new List<TGBagage.TGItemData>();

	/// <summary>
	/// Meaning depends on mode: in sell mode it holds up to 10 ids to sell; in Using and
	/// BattleUsing mode it holds at most one id, replaced on each tap.
	/// </summary>
	private List<long> SelectedItemIDs = new List<long>();

	/// <summary>
	/// Ids whose slots are drawn disabled and that OnSelectItem ignores; Show and Restore clear it.
	/// </summary>
	private List<long> DisableList = new List<long>();

	/// <summary>
	/// Item type passed to Show. It drives the filter, the title, which sort setting is used and
	/// which layout Refresh builds; All means the Jewel, Token and GetOver types together.
	/// </summary>
	private TGEnums.ItemTypes SaveItemType;

	/// <summary>
	/// When false, Initialize reverses the filtered list after the bag's own sort; OnSortToggled
	/// flips it.
	/// </summary>
	private bool IsAscending = true;

	private UIButton BtnSortConfig;

	private GameObject ButtonPlus;

	/// <summary>
	/// Besides switching the layout, sell mode makes isNewFilter drop unsellable items, so entering
	/// or leaving it changes which rows exist.
	/// </summary>
	public bool IsSellMode;

	/// <summary>
	/// Set after a successful item use; OnBack and OnHome then request gift info once and reset it
	/// before leaving.
	/// </summary>
	private bool IsItemUsed;

	[NonSerialized]
	[HideInInspector]
	public bool IsSlotPrefabLoaded;

	private UILabel lblCountDesc;

	private UILabel lblEquipCnt;

	private UILabel lblSelectCnt;

	private UILabel lblSortMark;

	private UIButton BtnSort;

	private UIButton BtnInfoChange;

	private UIButton BtnSelectCancel;

	private UIButton BtnEquipSaleMode;

	private UIButton BtnEquipSaleModeQuit;

	private UIButton BtnEquipSaleBtn;

	private UIButton BtnFilterWeapon;

	private UIButton BtnFilterArmor;

	private UIButton BtnFilterPendant;

	[NonSerialized]
	[HideInInspector]
	public GameObject GrpUsingItem;

	private UIButton BtnEquipBattleItem;

	private UITexture TexItem1;

	private UITexture TexItem2;

	private UISprite SprItemTouch1;

	private UISprite SprItemTouch2;

	public static TGWndItemBagage Instance
	{
		get
		{
			return (TGWndItemBagage)TGWndItemBagage.s_Instance.Target;
		}
	}

	public bool IsShow()
	{
		return this.EquipmentSelectRoot.activeInHierarchy;
	}

	/// <summary>
	/// Child objects are found by name, so renamed hierarchy nodes break these lookups.
	/// EquipmentSelectRoot must be bound before Hide runs at the end, and the list view callbacks
	/// must be wired before any Refresh can run.
	/// </summary>
	private void Awake()
	{
		TGWndItemBagage.s_Instance.Target = this;
		this.EquipmentSelectRoot = TGUtil.GetChild(base.transform, "root");
		this.EquipmentSelectRoot.SetActive(false);
		this.BtnSortConfig = TGUtil.GetChild(base.transform, "btn_SortOption").GetComponent<UIButton>();
		EventDelegate.Set(this.BtnSortConfig.onClick, delegate
		{
			this.OnSortConfig();
		});
		this.EquipmentSelectItemPrefab = TGUtil.GetChild(base.transform, "UIWiz_ItemSlot");
		this.lblCountDesc = TGUtil.GetChild(base.transform, "lbl_CountDesc").GetComponent<UILabel>();
		this.lblEquipCnt = TGUtil.GetChild(TGUtil.GetChild(base.transform, "grp_Equip_Num").transform, "lbl_Text").GetComponent<UILabel>();
		this.lblSelectCnt = TGUtil.GetChild(base.transform, "grp_SaleNum").GetComponentInChildren<UILabel>();
		this.lblSortMark = TGUtil.GetChild(base.transform, "grp_SortDisplay").GetComponentInChildren<UILabel>();
		this.BtnSelectCancel = TGUtil.GetChild(base.transform, "btn_SelectCancel").GetComponent<UIButton>();
		// EventDelegate looks the handler up by method name, so renaming any handler bound this
		// way also means updating the string here.
		this.BtnSelectCancel.onClick.Add(new EventDelegate(this, "OnAllSelectCancel"));
		this.BtnEquipSaleMode = TGUtil.GetChild(base.transform, "btn_EquipSaleMode").GetComponent<UIButton>();
		this.BtnEquipSaleMode.onClick.Add(new EventDelegate(this, "OnSellMode"));
		this.BtnEquipSaleModeQuit = TGUtil.GetChild(base.transform, "btn_EquipSaleModeQuit").GetComponent<UIButton>();
		this.BtnEquipSaleModeQuit.onClick.Add(new EventDelegate(this, "OnSellModeQuit"));
		this.BtnEquipSaleBtn = TGUtil.GetChild(base.transform, "btn_EquipSale").GetComponent<UIButton>();
		this.BtnEquipSaleBtn.onClick.Add(new EventDelegate(this, "OnSell"));
		this.GrpUsingItem = TGUtil.GetChild(base.transform, "grp_UsingItem");
		this.BtnEquipBattleItem = TGUtil.GetChild(base.transform, "btn_EquipBattleItem").GetComponent<UIButton>();
		// The battle-item equip button is hidden here and no other code in this class turns it on.
		this.BtnEquipBattleItem.gameObject.SetActive(false);
		// Touching a slot's background assigns the current selection to that battle-item slot; the
		// handler names are string bindings that must match the methods below.
		EventDelegate onClick = new EventDelegate(this, "OnTouchBattieItem0");
		TGUtil.GetChild(TGUtil.GetChild(this.GrpUsingItem.transform, "Item0").transform, "BG").GetComponent<UIEventTrigger>().onClick.Add(onClick);
		EventDelegate onClick2 = new EventDelegate(this, "OnTouchBattieItem1");
		TGUtil.GetChild(TGUtil.GetChild(this.GrpUsingItem.transform, "Item1").transform, "BG").GetComponent<UIEventTrigger>().onClick.Add(onClick2);
		this.TexItem1 = TGUtil.GetChild(TGUtil.GetChild(this.GrpUsingItem.transform, "Item0").transform, "Icon").GetComponent<UITexture>();
		this.TexItem2 = TGUtil.GetChild(TGUtil.GetChild(this.GrpUsingItem.transform, "Item1").transform, "Icon").GetComponent<UITexture>();
		this.SprItemTouch1 = TGUtil.GetChild(TGUtil.GetChild(this.GrpUsingItem.transform, "Item0").transform, "Touch").GetComponent<UISprite>();
		this.SprItemTouch2 = TGUtil.GetChild(TGUtil.GetChild(this.GrpUsingItem.transform, "Item1").transform, "Touch").GetComponent<UISprite>();
		this.ButtonPlus = TGUtil.GetChild(TGUtil.GetChild(base.transform, "grp_Equip_Num").transform, "Button_plus");
		// The template slot object becomes the row prefab, and the two callbacks let the list view
		// ask this window for the row count and fill each row.
		this.m_ListView.m_pfItem = this.EquipmentSelectItemPrefab;
		this.m_ListView.OnUpdateItem = new Action<int, GameObject>(this.OnUpdateItem);
		this.m_ListView.OnGetItemCount = new Func<int>(this.OnGetItemCount);
		this.Hide();
	}

	private void OnDestroy()
	{
		this.m_ListView = null;
	}

	/// <summary>
	/// The gift info request fires at most once per use session because the flag is reset before
	/// the base navigation runs.
	/// </summary>
	public override void OnBack()
	{
		if (this.IsItemUsed)
		{
			TGPostGift.Instance.RequestGiftInfo();
			this.IsItemUsed = false;
		}
		base.OnBack();
	}

	public override void OnHome()
	{
		if (this.IsItemUsed)
		{
			TGPostGift.Instance.RequestGiftInfo();
			this.IsItemUsed = false;
		}
		base.OnHome();
	}

	private void OnClear()
	{
		this.SelectedItemIDs.Clear();
		this.RecoverPrevScene();
	}

	/// <summary>
	/// The touch sound plays even with nothing selected; only a non-empty selection starts the
	/// transition that closes the window.
	/// </summary>
	private void OnSelect()
	{
		TGSoundManager.Instance.PlaySound("FieldUI", TGGlobal.SEItemInvenTouch);
		if (this.SelectedItemIDs.Count == 0)
		{
			return;
		}
		TGScreenTransition.Instance.StartTransition(new TGScreenTransition.TransitionCallBack(this.SelectEquipment), false, false);
	}

	private void SelectEquipment()
	{
		this.RecoverPrevScene();
	}

	private void OnSellMode()
	{
		this.IsSellMode = true;
		this.Refresh(false);
	}

	private void OnSellModeQuit()
	{
		this.SelectedItemIDs.Clear();
		this.IsSellMode = false;
		this.Refresh(false);
	}

	/// <summary>
	/// Puts the selected item into battle slot 0. If slot 1 already holds that same id, slot 1 is
	/// cleared so one item never fills both slots; for example slots [A, B] with B selected become
	/// [B, 0]. With no selection, slot 0 is emptied. Both slots are sent, the local array already
	/// holds the new values, and the selection is cleared before the reply arrives.
	/// </summary>
	public void OnTouchBattieItem0()
	{
		if (this.SelectedItemIDs.Count > 0)
		{
			TGMasterInfos.Instance.BattleItems[0] = this.SelectedItemIDs[0];
			if (TGMasterInfos.Instance.BattleItems[1] == this.SelectedItemIDs[0])
			{
				TGMasterInfos.Instance.BattleItems[1] = 0L;
			}
		}
		else
		{
			TGMasterInfos.Instance.BattleItems[0] = 0L;
		}
		TGWWW.Instance.RequestHttp(new TGPacketEquipBattleItem(TGMasterInfos.Instance.BattleItems[0], TGMasterInfos.Instance.BattleItems[1]), new TGWWW.OnResponseDelegate(this.OnResponseEquipBattleItem), false);
		this.SelectedItemIDs.Clear();
	}

	/// <summary>
	/// Mirror of OnTouchBattieItem0 for slot 1: slot 0 is cleared if it holds the same id, and an
	/// empty selection empties slot 1.
	/// </summary>
	private void OnTouchBattieItem1()
	{
		if (this.SelectedItemIDs.Count > 0)
		{
			TGMasterInfos.Instance.BattleItems[1] = this.SelectedItemIDs[0];
			if (TGMasterInfos.Instance.BattleItems[0] == this.SelectedItemIDs[0])
			{
				TGMasterInfos.Instance.BattleItems[0] = 0L;
			}
		}
		else
		{
			TGMasterInfos.Instance.BattleItems[1] = 0L;
		}
		TGWWW.Instance.RequestHttp(new TGPacketEquipBattleItem(TGMasterInfos.Instance.BattleItems[0], TGMasterInfos.Instance.BattleItems[1]), new TGWWW.OnResponseDelegate(this.OnResponseEquipBattleItem), false);
		this.SelectedItemIDs.Clear();
	}

	/// <summary>
	/// Any reply whose cmd is not "error" overwrites both slots with the server's ids, so the
	/// server has the final say. The view is redrawn only in that case.
	/// </summary>
	private void OnResponseEquipBattleItem(bool Success, JsonData Recv)
	{
		if ((string)Recv["cmd"] != "error")
		{
			TGMasterInfos.Instance.BattleItems[0] = long.Parse(Recv["itemid1"].ToString());
			TGMasterInfos.Instance.BattleItems[1] = long.Parse(Recv["itemid2"].ToString());
			this.Refresh(false);
		}
	}

	/// <summary>
	/// Rebuilds SlotList from the bag in the bag's current order, reversed while IsAscending is
	/// false. Sorting happens on TGBagage.ItemDatas itself, so it has to run before this call to have
	/// any effect on what is shown.
	/// </summary>
	public void Initialize()
	{
		// The root is activated here as well, because OnChangeSort calls Initialize without going
		// through Show.
		this.EquipmentSelectRoot.SetActive(true);
		this.SlotList.Clear();
		for (int i = 0; i < TGBagage.Instance.ItemDatas.Count; i++)
		{
			TGBagage.TGItemData tGItemData = TGBagage.Instance.ItemDatas[i];
			if (this.isNewFilter(tGItemData.ItemTable))
			{
				this.SlotList.Add(TGBagage.Instance.ItemDatas[i]);
			}
		}
		if (!this.IsAscending)
		{
			this.SlotList.Reverse();
		}
	}

	/// <summary>
	/// Resets the state of one visit and passes true to Refresh, so the bag is re-sorted with the
	/// stored sort setting for this item type. The sell-mode button is set again after Refresh;
	/// BattleUsing, Using and Quest never offer selling.
	/// </summary>
	public void Show(GameObject InPrevWindow, TGEnums.ItemTypes ItemType)
	{
		base.Show();
		this.IsItemUsed = false;
		this.SaveItemType = ItemType;
		this.EquipmentSelectRoot.SetActive(true);
		this.SelectedItemIDs.Clear();
		this.DisableList.Clear();
		this.Refresh(true);
		if (ItemType == TGEnums.ItemTypes.BattleUsing || ItemType == TGEnums.ItemTypes.Using || ItemType == TGEnums.ItemTypes.Quest)
		{
			this.BtnEquipSaleMode.gameObject.SetActive(false);
		}
		else
		{
			this.BtnEquipSaleMode.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Unlike Show, this keeps the bag's current order (no re-sort) and leaves IsItemUsed
	/// untouched, so a pending gift refresh survives returning to this window.
	/// </summary>
	public override void Restore()
	{
		base.Restore();
		this.EquipmentSelectRoot.SetActive(true);
		this.SelectedItemIDs.Clear();
		this.DisableList.Clear();
		this.Refresh(false);
	}

	/// <summary>
	/// Clears the top bar's sub bar so the title does not remain after this window closes.
	/// </summary>
	public override void Hide()
	{
		base.Hide();
		TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false);
		this.EquipmentSelectRoot.SetActive(false);
	}

	/// <summary>
	/// Redraws the whole window. InResort only decides whether the bag is sorted first; the
	/// filtered list, counters and button states are rebuilt on every call.
	/// </summary>
	public void Refresh(bool InResort = false)
	{
		string itemWndTitleName = TGUtil.GetItemWndTitleName(this.SaveItemType);
		TGUITopBar instance = TGUITopBar.Instance;
		string inTitle = Localization.Get(itemWndTitleName);
		string strCrystalCount = Localization.Get(itemWndTitleName);
		string strJewelCount = string.Empty;
		// The sub bar uses type 0 for a single item type and type 2 for the All view.
		TGUITopBar.SubType inType = (TGUITopBar.SubType)((this.SaveItemType != TGEnums.ItemTypes.All) ? 0 : 2);
		instance.UpdateSubBarResources(true, inTitle, strCrystalCount, strJewelCount, inType, false, false);
		if (InResort)
		{
			if (this.SaveItemType == TGEnums.ItemTypes.BattleUsing || this.SaveItemType == TGEnums.ItemTypes.Using || this.SaveItemType == TGEnums.ItemTypes.Quest)
			{
				// BagageDataSort sorts the shared bag list in place through ref and returns the
				// text shown as the sort label. Consumable-like types use the using-item setting;
				// every other type uses the jewel setting.
				this.lblSortMark.text = TGSortPopup.BagageDataSort(ref TGBagage.Instance.ItemDatas, TGSettings.Instance.ItemBagageUsingItemSortType);
			}
			else
			{
				this.lblSortMark.text = TGSortPopup.BagageDataSort(ref TGBagage.Instance.ItemDatas, TGSettings.Instance.ItemBagageJewelSortType);
			}
		}
		// Must run after the sort above, because SlotList copies the bag's order at this point.
		this.Initialize();
		this.m_ListView.Refresh();
		TGUtil.GetChild(base.transform, "lbl_Empty").SetActive(this.SlotList.Count == 0);
		if (this.SaveItemType == TGEnums.ItemTypes.All)
		{
			string text = string.Empty;
			// The count turns red once it exceeds the storage limit, using NGUI color tags that
			// [-] closes; for example 52 items with a limit of 50 shows "[FF0000]52[-]/50". The
			// plus button for buying more space appears only in this All view.
			if (TGMasterInfos.Instance.MaterialStorageExceed < this.SlotList.Count)
			{
				text = "[FF0000]";
			}
			else
			{
				text = "[FFFFFF]";
			}
			this.lblEquipCnt.text = string.Format("{0}{1}[-]/{2}", text, this.SlotList.Count, TGMasterInfos.Instance.MaterialStorageExceed);
			this.ButtonPlus.SetActive(true);
		}
		else
		{
			this.lblEquipCnt.text = this.SlotList.Count.ToString();
			this.ButtonPlus.SetActive(false);
		}
		this.lblSelectCnt.text = this.SelectedItemIDs.Count.ToString() + " / " + SelectMaxCount;
		// The battle-item layout hides every selling control and shows the two slot icons instead.
		// A slot whose id is not found in the bag, including 0, shows no texture.
		if (this.SaveItemType == TGEnums.ItemTypes.BattleUsing)
		{
			this.lblSelectCnt.transform.parent.gameObject.SetActive(false);
			this.lblEquipCnt.transform.parent.gameObject.SetActive(true);
			this.BtnSelectCancel.gameObject.SetActive(false);
			this.BtnEquipSaleBtn.gameObject.SetActive(false);
			this.BtnEquipSaleModeQuit.gameObject.SetActive(false);
			this.BtnEquipSaleMode.gameObject.SetActive(false);
			this.GrpUsingItem.SetActive(true);
			if (TGBagage.Instance.GetItem(TGMasterInfos.Instance.BattleItems[0]) == null)
			{
				this.TexItem1.mainTexture = null;
			}
			else
			{
				this.TexItem1.mainTexture = TGUtil.GetCommonItemIconTexture(TGBagage.Instance.GetItem(TGMasterInfos.Instance.BattleItems[0]).ItemTable.Icon);
			}
			if (TGBagage.Instance.GetItem(TGMasterInfos.Instance.BattleItems[1]) == null)
			{
				this.TexItem2.mainTexture = null;
			}
			else
			{
				this.TexItem2.mainTexture = TGUtil.GetCommonItemIconTexture(TGBagage.Instance.GetItem(TGMasterInfos.Instance.BattleItems[1]).ItemTable.Icon);
			}
			// While an item is selected, both slot highlights are shown to signal that touching a
			// slot will assign it.
			if (this.SelectedItemIDs.Count > 0)
			{
				this.SprItemTouch1.gameObject.SetActive(true);
				this.SprItemTouch2.gameObject.SetActive(true);
			}
			else
			{
				this.SprItemTouch1.gameObject.SetActive(false);
				this.SprItemTouch2.gameObject.SetActive(false);
			}
		}
		else
		{
			this.lblSelectCnt.transform.parent.gameObject.SetActive(this.IsSellMode);
			this.lblEquipCnt.transform.parent.gameObject.SetActive(!this.IsSellMode);
			this.lblCountDesc.text = ((!this.IsSellMode) ? "UIHaveCount" : "UISelectCount");
			this.BtnSelectCancel.gameObject.SetActive(this.IsSellMode);
			// Cancel and Sell stay visible throughout sell mode but can only be pressed once
			// something is selected.
			this.BtnSelectCancel.isEnabled = (this.SelectedItemIDs.Count > 0);
			this.BtnEquipSaleBtn.gameObject.SetActive(this.IsSellMode);
			this.BtnEquipSaleBtn.isEnabled = (this.SelectedItemIDs.Count > 0);
			this.BtnEquipSaleModeQuit.gameObject.SetActive(this.IsSellMode);
			// BattleUsing never reaches this branch, so this check covers the remaining types that
			// cannot be sold.
			if (this.SaveItemType == TGEnums.ItemTypes.Using || this.SaveItemType == TGEnums.ItemTypes.Quest)
			{
				this.BtnEquipSaleMode.gameObject.SetActive(false);
			}
			else
			{
				this.BtnEquipSaleMode.gameObject.SetActive(!this.IsSellMode);
			}
			this.GrpUsingItem.SetActive(false);
		}
	}

	/// <summary>
	/// Called by the list view for each row it fills. The slot calls back OnSelectItem by name on
	/// this object, and it is given the row's selected and disabled state so highlights match
	/// SelectedItemIDs after each Refresh.
	/// </summary>
	public void OnUpdateItem(int index, GameObject go)
	{
		TGItemSelSlot component = go.GetComponent<TGItemSelSlot>();
		TGBagage.TGItemData tGItemData = this.SlotList[index];
		component.TargetObj = base.gameObject;
		component.TargetFunction = "OnSelectItem";
		component.SetItemInfo(tGItemData, this.SelectedItemIDs.Contains(tGItemData.ItemID), this.IsDisableID(tGItemData.ItemID), false, -1L);
	}

	public int OnGetItemCount()
	{
		return this.SlotList.Count;
	}

	private void RefreshSellMode()
	{
		int num = 0;
		for (int i = 0; i < this.SelectedItemIDs.Count; i++)
		{
			TGBagage.TGItemData item = TGBagage.Instance.GetItem(this.SelectedItemIDs[i]);
			num += item.ItemTable.priceSell;
		}
	}

	/// <summary>
	/// Opens the item shop's bag page behind a screen transition; the plus button that leads here
	/// is shown only in the All view.
	/// </summary>
	public void OnMaterialSlotPlus()
	{
		base.WndSceneTransitionStart(new TGScreenTransition.TransitionCallBack(this.OnShowItemShop));
	}

	private void OnShowItemShop()
	{
		this.Hide();
		TGWndOpenHelper.Instance.ShowItemShop(base.gameObject, TGWndItemShop.ItemShopEnum.Bagage);
	}

	/// <summary>
	/// The popup type and the setting passed in follow the same type grouping as Refresh, so the
	/// popup edits the same sort setting that Refresh and OnChangeSort read.
	/// </summary>
	public void OnSortConfig()
	{
		if (this.SaveItemType == TGEnums.ItemTypes.BattleUsing || this.SaveItemType == TGEnums.ItemTypes.Using || this.SaveItemType == TGEnums.ItemTypes.Quest)
		{
			TGWndOpenHelper.Instance.ShowSortPopup(base.gameObject, TGSortPopup.PopupType.TGWndBagageUsingItem, TGSettings.Instance.ItemBagageUsingItemSortType, TGSortPopup.SortBtnTotalType.Get);
		}
		else
		{
			TGWndOpenHelper.Instance.ShowSortPopup(base.gameObject, TGSortPopup.PopupType.TGWndItemBagageJewel, TGSettings.Instance.ItemBagageJewelSortType, TGSortPopup.SortBtnTotalType.Get);
		}
	}

	/// <summary>
	/// Re-sorts with the current setting and rebuilds the rows, then resets the list view instead
	/// of refreshing it. Counters and buttons are not redrawn here.
	/// </summary>
	public void OnChangeSort()
	{
		if (this.SaveItemType == TGEnums.ItemTypes.BattleUsing || this.SaveItemType == TGEnums.ItemTypes.Using || this.SaveItemType == TGEnums.ItemTypes.Quest)
		{
			this.lblSortMark.text = TGSortPopup.BagageDataSort(ref TGBagage.Instance.ItemDatas, TGSettings.Instance.ItemBagageUsingItemSortType);
		}
		else
		{
			this.lblSortMark.text = TGSortPopup.BagageDataSort(ref TGBagage.Instance.ItemDatas, TGSettings.Instance.ItemBagageJewelSortType);
		}
		this.Initialize();
		this.m_ListView.Reset();
		TGUtil.GetChild(base.transform, "lbl_Empty").SetActive(this.SlotList.Count == 0);
	}

	/// <summary>
	/// Passes false to Refresh, so no re-sort happens; only the reversal inside Initialize changes
	/// the order. For example bag order [A, B, C] displays as [C, B, A] after one toggle.
	/// </summary>
	public void OnSortToggled()
	{
		this.IsAscending = !this.IsAscending;
		this.Refresh(false);
	}

	/// <summary>
	/// Uses exactly one of the item OnSelectItem put into the selection in Using mode, together
	/// with its table index.
	/// </summary>
	private void UseOk()
	{
		TGWWW.Instance.RequestHttp(new TGPacketUseItem(this.SelectedItemIDs[0], TGBagage.Instance.GetItem(this.SelectedItemIDs[0]).ItemIndex, 1), new TGWWW.OnResponseDelegate(this.OnResponseUseItem), false);
	}

	/// <summary>
	/// Gathers everything gained into a dictionary from reward index to amount for the reward
	/// popup. It also applies the server's new state for heroes, user goods, boosts, bag and
	/// equipment, and then redraws.
	/// </summary>
	public void OnResponseUseItem(bool Success, JsonData Recv)
	{
		if (!Success)
		{
			return;
		}
		this.IsItemUsed = true;
		Dictionary<int, int> dictionary = new Dictionary<int, int>();
		if (Recv.HasValue("hero"))
		{
			JsonData jsonData = JsonMapper.ToObject((string)Recv["hero"]);
			for (int i = 0; i < jsonData.Count; i++)
			{
				// Must be checked before AddHero, because afterwards the hero would always be
				// found.
				bool isNewHero = TGHeroes.Instance.GetHero((long)jsonData[i]["hero_id"]) == null;
				TGHeroes.Instance.AddHero(jsonData[i]);
				int key = (int)jsonData[i]["characterindex"];
				if (!dictionary.ContainsKey(key))
				{
					dictionary.Add((int)jsonData[i]["characterindex"], 0);
				}
				// For a hero that was already owned, the character's entry is lowered by one. The
				// entry for the conversion item is also lowered; that item is looked up by the
				// base character's rarity, which is 1-based, so rarity 1 reads Raritys[0]. The
				// conversion entry is removed when it reaches zero.
				if (!isNewHero)
				{
					int key2 = (int)jsonData[i]["characterindex"];
					dictionary[key2] = dictionary[key2] - 1;
					TGCharsTable.Character character = TGCharsTable.Instance.GetCharacter((int)jsonData[i]["characterindex"]);
					if (character != null)
					{
						TGCharsTable.Character character2 = TGCharsTable.Instance.GetCharacter(character.Base);
						int convertItem = TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Reduction.Raritys[character2.Rarity - 1];
						if (dictionary.ContainsKey(convertItem))
						{
							dictionary[convertItem] = dictionary[convertItem] - 1;
							if (dictionary[convertItem] == 0)
							{
								dictionary.Remove(convertItem);
							}
						}
					}
				}
			}
		}
		if (Recv.HasValue("userinfo"))
		{
			JsonData jsonData2 = JsonMapper.ToObject((string)Recv["userinfo"]);
			// Only increases are shown, measured against the local values before UpdateUserGoods
			// overwrites them. For example local gold 100 and server gold 250 adds 150 under
			// CroneIndex.
			if ((int)jsonData2["gold"] > TGMasterInfos.Instance.MasterGold)
			{
				dictionary.Add(TGGlobal.CroneIndex, (int)jsonData2["gold"] - TGMasterInfos.Instance.MasterGold);
			}
			if ((int)jsonData2["supergodstone"] > TGMasterInfos.Instance.MasterFreeSuperGodStone)
			{
				dictionary.Add(3, (int)jsonData2["supergodstone"] - TGMasterInfos.Instance.MasterFreeSuperGodStone);
			}
			if ((int)jsonData2["godstone"] > TGMasterInfos.Instance.MasterGodStone)
			{
				dictionary.Add(4, (int)jsonData2["godstone"] - TGMasterInfos.Instance.MasterGodStone);
			}
			// The old point values are saved before being overwritten, so the result message can
			// show the values before and after.
			int aPoint = TGMasterInfos.Instance.APoint;
			int bPoint = TGMasterInfos.Instance.BPoint;
			TGMasterInfos.Instance.APoint = (int)jsonData2["apoint"];
			TGMasterInfos.Instance.BPoint = (int)jsonData2["bpoint"];
			// The before/after message appears only when the used item's table entry adds AP or BP
			// and the value actually rose.
			if (this.SelectedItemIDs.Count == 1)
			{
				int itemIndex = TGBagage.Instance.GetItem(this.SelectedItemIDs[0]).ItemIndex;
				TGItemsTable.Item item = TGItemsTable.Instance.GetItem(itemIndex);
				if (item != null)
				{
					if (item.UseType == TGEnums.ItemUseTypes.APpointADD || item.UseType == TGEnums.ItemUseTypes.APpointPercent)
					{
						if (aPoint < TGMasterInfos.Instance.APoint)
						{
							TGUIMsg.Instance.ShowMsg(string.Empty, string.Format(Localization.Get("UIMsgAPresultTEXT"), aPoint, TGMasterInfos.Instance.APoint), TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
						}
					}
					else if ((item.UseType == TGEnums.ItemUseTypes.BPpointADD || item.UseType == TGEnums.ItemUseTypes.BPpointPercent) && bPoint < TGMasterInfos.Instance.BPoint)
					{
						TGUIMsg.Instance.ShowMsg(string.Empty, string.Format(Localization.Get("UIMsgBPresultTEXT"), bPoint, TGMasterInfos.Instance.BPoint), TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
					}
				}
			}
			TGMasterInfos.Instance.APointUpdateTime = DateTime.Parse((string)jsonData2["apoint_update_time"]);
			TGMasterInfos.Instance.BPointUpdateTime = DateTime.Parse((string)jsonData2["bpoint_update_time"]);
			// Runs after every comparison above, since those comparisons read the old master
			// values.
			TGMasterInfos.Instance.UpdateUserGoods(jsonData2);
		}
		if (Recv.HasValue("boostitem"))
		{
			JsonData jsonData3 = JsonMapper.ToObject((string)Recv["boostitem"]);
			TGBoostItem.Instance.AddBoostItem((string)Recv["boostitem"]);
			TGWndOpenHelper.Instance.ShowGetBoostItem((int)jsonData3["itemindex"], Localization.Get("UIGainBuff"));
		}
		if (Recv.HasValue("item"))
		{
			// The bag is updated before the random-box scan below, which looks up the returned ids
			// with GetItem.
			TGBagage.Instance.AddItems((string)Recv["item"]);
		}
		if (Recv.HasValue("item_results") && Recv.HasValue("item_counts"))
		{
			JsonData jsonData4 = JsonMapper.ToObject((string)Recv["item_results"]);
			JsonData jsonData5 = JsonMapper.ToObject((string)Recv["item_counts"]);
			// Results and counts are paired by position only when both lists have the same length;
			// a reward index already in the dictionary keeps its earlier amount.
			if (jsonData4.Count == jsonData5.Count)
			{
				for (int j = 0; j < jsonData4.Count; j++)
				{
					if (!dictionary.ContainsKey((int)jsonData4[j]))
					{
						dictionary.Add((int)jsonData4[j], (int)jsonData5[j]);
					}
				}
			}
		}
		if (Recv.HasValue("equipitem"))
		{
			TGEquipments.Instance.AddItems((string)Recv["equipitem"]);
		}
		// Each equipment result counts as one, so repeated indexes add up; for example [7, 7, 9]
		// gives 7→2 and 9→1.
		if (Recv.HasValue("equipitem_results"))
		{
			JsonData jsonData6 = JsonMapper.ToObject((string)Recv["equipitem_results"]);
			for (int k = 0; k < jsonData6.Count; k++)
			{
				if (!dictionary.ContainsKey((int)jsonData6[k]))
				{
					dictionary.Add((int)jsonData6[k], 1);
				}
				else
				{
					int key5 = (int)jsonData6[k];
					dictionary[key5] = dictionary[key5] + 1;
				}
			}
		}
		if (dictionary.Count > 0)
		{
			// Passes the id of the last returned item whose use type is RandomBox, or -1 when
			// there is none, to the reward popup.
			long inBoxItemID = -1L;
			JsonData jsonData7 = JsonMapper.ToObject((string)Recv["item"]);
			for (int l = 0; l < jsonData7.Count; l++)
			{
				if (jsonData7[l].HasValue("item_id"))
				{
					if (TGBagage.Instance.GetItem((long)jsonData7[l]["item_id"]) != null)
					{
						if (TGBagage.Instance.GetItem((long)jsonData7[l]["item_id"]).ItemTable.UseType == TGEnums.ItemUseTypes.RandomBox)
						{
							inBoxItemID = (long)jsonData7[l]["item_id"];
						}
					}
				}
			}
			base.StartCoroutine(TGWndOpenHelper.Instance.ShowGetItems(dictionary, string.Empty, inBoxItemID));
		}
		this.Refresh(false);
	}

	/// <summary>
	/// What a tap does depends on the mode. A disabled id is ignored. In Using mode the item
	/// becomes the only selection and a use confirmation opens, with no redraw. BattleUsing keeps
	/// the single id and redraws so the slot highlights show. Sell mode toggles the id, up to 10.
	/// Otherwise the item's info opens.
	/// </summary>
	public void OnSelectItem(long InItemID)
	{
		if (this.DisableList.Contains(InItemID))
		{
			return;
		}
		if (this.SaveItemType == TGEnums.ItemTypes.Using)
		{
			this.SelectedItemIDs.Clear();
			this.SelectedItemIDs.Add(InItemID);
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, string.Format(Localization.Get("UIMsgUseItem"), Localization.Get(TGBagage.Instance.GetItem(InItemID).ItemTable.NameSID)), TGUIMsg.MsgType.OK_CANCEL, new TGUIMsg.OkDelegate(this.UseOk), null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
			return;
		}
		if (this.SaveItemType == TGEnums.ItemTypes.BattleUsing)
		{
			this.SelectedItemIDs.Clear();
			this.SelectedItemIDs.Add(InItemID);
		}
		else if (this.IsSellMode)
		{
			if (this.SelectedItemIDs.Contains(InItemID))
			{
				this.SelectedItemIDs.Remove(InItemID);
			}
			else if (this.SelectedItemIDs.Count < 10)
			{
				this.SelectedItemIDs.Add(InItemID);
			}
		}
		else
		{
			// Only slot objects that currently exist under the scroll list are searched; if none
			// matches, the code falls through to Refresh.
			for (int i = 0; i < this.m_ListView.m_scItemList.transform.childCount; i++)
			{
				TGItemSelSlot component = this.m_ListView.m_scItemList.transform.GetChild(i).GetComponent<TGItemSelSlot>();
				if (component.ItemData != null && component.ItemData.ItemID == InItemID)
				{
					this.m_ListView.m_scItemList.transform.GetChild(i).GetComponent<TGItemSelSlot>().ItemInfo();
					return;
				}
			}
		}
		this.Refresh(false);
	}

	/// <summary>
	/// Sell mode removes unsellable items first. A specific type must then match exactly, while All
	/// accepts only Jewel, Token and GetOver.
	/// </summary>
	private bool isNewFilter(TGItemsTable.Item InItem)
	{
		if (this.IsSellMode && !InItem.isSellable)
		{
			return false;
		}
		if (this.SaveItemType != TGEnums.ItemTypes.All)
		{
			return this.SaveItemType == InItem.Type;
		}
		return InItem.Type == TGEnums.ItemTypes.Jewel || InItem.Type == TGEnums.ItemTypes.Token || InItem.Type == TGEnums.ItemTypes.GetOver;
	}

	/// <summary>
	/// Leaving goes through OnBack, so a pending gift info request is still sent.
	/// </summary>
	public void RecoverPrevScene()
	{
		this.OnBack();
	}

	private bool IsDisableID(long InItemID)
	{
		return this.DisableList.Contains(InItemID);
	}

	/// <summary>
	/// Collects each distinct non-zero member id across all parties, from 0 to MaxParty-1; Contains
	/// skips ids that appear in more than one party.
	/// </summary>
	public List<long> GetUsedIDs()
	{
		List<long> list = new List<long>();
		for (int i = 0; i < TGGlobal.MaxParty; i++)
		{
			for (int j = 0; j < TGMasterInfos.Instance.GetMembers(i).Length; j++)
			{
				if (TGMasterInfos.Instance.GetMembers(i)[j] != 0L)
				{
					if (!list.Contains(TGMasterInfos.Instance.GetMembers(i)[j]))
					{
						list.Add(TGMasterInfos.Instance.GetMembers(i)[j]);
					}
				}
			}
		}
		return list;
	}

	private void OnAllSelectCancel()
	{
		this.SelectedItemIDs.Clear();
		this.Refresh(false);
	}

	/// <summary>
	/// A single unsellable item and a mix that contains one get different messages. Otherwise the
	/// total is the sum of priceSell times ItemCount; for example 5 items at 30 plus 1 item at 100
	/// gives 250.
	/// </summary>
	private void OnSell()
	{
		if (this.SelectedItemIDs.Count == 0)
		{
			return;
		}
		int num = 0;
		if (this.SelectedItemIDs.Count == 1 && !TGBagage.Instance.GetItem(this.SelectedItemIDs[0]).ItemTable.isSellable)
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, string.Format(Localization.Get("UIImpossibleSell"), this.SelectedItemIDs.Count, num), TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
			return;
		}
		for (int i = 0; i < this.SelectedItemIDs.Count; i++)
		{
			TGBagage.TGItemData item = TGBagage.Instance.GetItem(this.SelectedItemIDs[i]);
			if (!item.ItemTable.isSellable)
			{
				TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, string.Format(Localization.Get("UIImpossibleSellWith"), this.SelectedItemIDs.Count, num), TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
				return;
			}
			num += item.ItemTable.priceSell * item.ItemCount;
		}
		TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, string.Format(Localization.Get("UITextBagageItemSell"), this.SelectedItemIDs.Count, num), TGUIMsg.MsgType.OK_CANCEL, new TGUIMsg.OkDelegate(this.OnSellOk), null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
	}

	/// <summary>
	/// The selection is kept until the reply arrives and is cleared only on success.
	/// </summary>
	private void OnSellOk()
	{
		TGWWW.Instance.RequestHttp(new TGPacketSellItem(this.SelectedItemIDs.ToArray()), new TGWWW.OnResponseDelegate(this.OnResponseSell), false);
	}

	/// <summary>
	/// The gold gain must be computed before MasterGold is overwritten. The returned ids are then
	/// removed from the bag so the redraw no longer lists them.
	/// </summary>
	private void OnResponseSell(bool Success, JsonData Recv)
	{
		if ((bool)Recv["ret"])
		{
			this.SelectedItemIDs.Clear();
			Dictionary<int, int> dictionary = new Dictionary<int, int>();
			if ((int)Recv["gold"] > TGMasterInfos.Instance.MasterGold)
			{
				dictionary.Add(TGGlobal.CroneIndex, (int)Recv["gold"] - TGMasterInfos.Instance.MasterGold);
			}
			base.StartCoroutine(TGWndOpenHelper.Instance.ShowGetItems(dictionary, "UITextGetItem", -1L));
			TGMasterInfos.Instance.MasterGold = (int)Recv["gold"];
			JsonData jsonData = JsonMapper.ToObject((string)Recv["itemids"]);
			for (int i = 0; i < jsonData.Count; i++)
			{
				TGBagage.Instance.RemoveItem((long)jsonData[i]);
			}
			this.Refresh(false);
		}
	}

	private void OnSellAll()
	{
	}

	/// <summary>
	/// Gathers every equipment id that GetParty reports as being in no party (-1) and sends them
	/// all in one sell request, which uses the same response handler as a normal sale.
	/// </summary>
	private void OnReqSellAllItem()
	{
		List<long> list = new List<long>();
		for (int i = 0; i < TGEquipments.Instance.ItemDatas.Count; i++)
		{
			if (TGMasterInfos.Instance.GetParty(TGEquipments.Instance.ItemDatas[i].ItemID) == -1)
			{
				list.Add(TGEquipments.Instance.ItemDatas[i].ItemID);
			}
		}
		TGWWW.Instance.RequestHttp(new TGPacketSellItem(list.ToArray()), new TGWWW.OnResponseDelegate(this.OnResponseSell), false);
	}
}
