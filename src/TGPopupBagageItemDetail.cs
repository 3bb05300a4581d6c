/*
 * Shows the details of one bag item taken from an item table entry: its name, description, sell
 * price, effect text, how many are owned, and its slot icon. Show stores the entry, or keeps the
 * previous one when given null, then activates the root and calls Refresh, which fills every label
 * and puts a titled sub-bar in the top bar. Hide clears the new flag on the first bag entry for
 * that item and clears the top bar sub-bar again. The search button plays a screen transition
 * whose callback hides this popup and opens the bag item search window for the same item.
 */
using System;
using UnityEngine;

public class TGPopupBagageItemDetail : TGWndBase
{
	//--------------------------------------------------------------------------------------------
	// public members
	//--------------------------------------------------------------------------------------------
	[NonSerialized] [HideInInspector] public GameObject Root;
	
	//--------------------------------------------------------------------------------------------
	// private members
	//--------------------------------------------------------------------------------------------
	private TGItemsTable.Item ItemTable;

	private UILabel lblItemName;
	private UILabel lblMsgTitle;
	private UILabel lblMsgContent;

	private UILabel lblSellTitle;
	private UILabel lblSellNum;

	private UILabel lblItemTypeTitle;
	private UILabel lblItemTypeContent;

	private UILabel lblHaveCntTitle;
	private UILabel lblHaveCntContent;

	private UIButton btnSearch;

	private TGItemSelSlot ItemSlot;
	
	//--------------------------------------------------------------------------------------------
	// cache
	//--------------------------------------------------------------------------------------------
	private static WeakReference s_Instance = new WeakReference(null); 

	/// <summary>
	/// Every widget is found by child name, so these strings must match the prefab hierarchy
	/// exactly as written here.
	/// </summary>
	private void Awake()
	{
		// The weak reference lets Instance return this popup while it lives without keeping it
		// from being collected.
		s_Instance.Target = this;

		Root = TGUtil.GetChild(transform, "root");

		lblItemName = TGUtil.GetChild(transform, "lbl_ItemName").GetComponent<UILabel>();
		lblMsgTitle = TGUtil.GetChild(transform, "lbl_MsgTitle").GetComponent<UILabel>();
		lblMsgContent = TGUtil.GetChild(transform, "lbl_MsgContent").GetComponent<UILabel>();

		lblSellTitle = TGUtil.GetChild(transform, "lbl_SellTItle").GetComponent<UILabel>();
		lblSellNum = TGUtil.GetChild(transform, "lbl_sellNum").GetComponent<UILabel>();

		lblItemTypeTitle = TGUtil.GetChild(transform, "lbl_ItemTypeTilte").GetComponent<UILabel>();
		lblItemTypeContent = TGUtil.GetChild(transform, "lbl_ItemTypeContent").GetComponent<UILabel>();

		lblHaveCntTitle = TGUtil.GetChild(transform, "lbl_HaveCntTitle").GetComponent<UILabel>();
		lblHaveCntContent = TGUtil.GetChild(transform, "lbl_HaveCntContent").GetComponent<UILabel>();

		btnSearch = TGUtil.GetChild(transform, "btn_ItemSearch").GetComponent<UIButton>();
		// NGUI resolves the handler by its method name, so renaming OnSearch also requires
		// changing this string.
		btnSearch.onClick.Add(new EventDelegate(this, "OnSearch"));

		ItemSlot = TGUtil.GetChild(transform, "ItemSlot").GetComponent<TGItemSelSlot>();
		
		// NGUI takes touches through colliders, so turning this one off keeps the item slot from
		// reacting to taps inside the popup.
		ItemSlot.gameObject.GetComponent<BoxCollider>().enabled = false;
	}

	public void OnSearch()
	{
		// The window switch is deferred to the transition callback rather than done at once.
		WndSceneTransitionStart( new TGScreenTransition.TransitionCallBack( OnShowBaggageItemSearch) );
	}

	public void OnShowBaggageItemSearch()
	{
		// Hiding first clears the new flag and the top bar sub-bar before the search window opens.
		Hide ();
		TGWndOpenHelper.Instance.ShowBagageItemSearchl(gameObject,ItemTable);
	}

	public override void Hide ()
	{
		base.Hide();

		//전 상점에서 호출했다가 인벤토리로 다시 돌아왔다면 new 를 false로 시켜준다.
		if ( TGBagage.Instance != null )
		{
			// Relies on ItemTable having been set by an earlier Show; the scan stops at the first
			// bag entry with the same index, whether or not that entry was new.
			for ( int i=0; i<TGBagage.Instance.ItemDatas.Count ;++i )
			{
				if( TGBagage.Instance.ItemDatas[i].ItemIndex == ItemTable.Index )
				{
					if( TGBagage.Instance.ItemDatas[i].IsNew ) TGBagage.Instance.ItemDatas[i].IsNew = false;
					break;
				}
			}
		}
		
		//상단 갯수 정보 복구시켜줘야함.
		if( TGUITopBar.Instance != null ) TGUITopBar.Instance.UpdateSubBarResources( false , string.Empty , string.Empty , string.Empty , TGUITopBar.SubType.Type1 , false , false );

		// Hide also clears the top bar sub-bar before this point, so the popup and its title go
		// away together.
		Root.SetActive( false );
	}

	public void Show(GameObject InPrevWindow, TGItemsTable.Item InItemTable = null)
	{
		base.Show ();
		// A null argument reuses the item from the previous Show, so the popup can be shown again
		// without passing the item.
		if( InItemTable != null ) ItemTable = InItemTable;
		Root.SetActive( true );
		Refresh();

	}

	/// <summary>
	/// Restore shows the same ItemTable again without re-reading any argument.
	/// </summary>
	public override void Restore()
	{
		base.Restore();

		Root.SetActive(true);
		Refresh();
	}
	
	
	/// <summary>
	/// Needs ItemTable, TGUITopBar.Instance and TGBagage.Instance to be set, since none of them is
	/// checked for null here.
	/// </summary>
	private void Refresh()
	{
		//상단 UI갯수 정보 갱신.
		TGUITopBar.Instance.UpdateSubBarResources( true , Localization.Get("UIItemBag") , string.Empty , string.Empty , TGUITopBar.SubType.Type1 , false , false );

		lblItemName.text = Localization.Get(ItemTable.NameSID);
		lblMsgTitle.text = "UIDiscriptio";
		lblMsgContent.text = Localization.Get(ItemTable.Desc);

		lblSellTitle.text = "UISellPrice";
		lblSellNum.text = Localization.Get(ItemTable.priceSell.ToString());

		lblItemTypeTitle.text = "UIItemType";
		lblItemTypeContent.text = ItemTable.EffectDesc;

		lblHaveCntTitle.text = "UIHaveCount";
		// The owned count is read from the bag on every refresh, so it reflects changes made while
		// the popup was closed.
		lblHaveCntContent.text = TGBagage.Instance.GetItemCount(ItemTable.Index).ToString();

		btnSearch.GetComponentInChildren<UILabel>().text = "UIItemSearch";
		ItemSlot.SetInfoByTable(ItemTable);
	}

	//--------------------------------------------------------------------------------------------
	public static TGPopupBagageItemDetail Instance
	{
		// Returns null before Awake has run or once the popup has been collected.
		get
		{
			return s_Instance.Target as TGPopupBagageItemDetail;
		}
	}
}
