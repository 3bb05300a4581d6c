/*
 * Shows the details of one equipment item: its icon, category, rarity, name with level and stat
 * text, and, when the item is equipped, the owning hero's portrait, level, exp bar and one
 * selectable stat. Show records the item, its table index and the calling window, rebinds
 * Decompose and Sell to that window's own handlers, resets the shown stat, refreshes, and marks a
 * new item as viewed. Unequip asks for confirmation, sends an HTTP request and, on success,
 * updates the equipment and hero caches from the response, refreshes, and releases the item in the
 * equipment select window's disable list. Refresh also decides which buttons are enabled from the
 * previous window and from whether TGHolyTownSystem exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TGPopupEquipStatDetail : TGWndBase
{
	//--------------------------------------------------------------------------------------------
	// public members
	//--------------------------------------------------------------------------------------------
	[NonSerialized] [HideInInspector] public GameObject Root;
	
	//--------------------------------------------------------------------------------------------
	// private members
	//--------------------------------------------------------------------------------------------
	private GameObject PrevWindow;
	
	/// <summary>
	/// May be null; Refresh then looks up the table entry through EquipIndex, shows level 1 and
	/// leaves the stat labels empty.
	/// </summary>
	public TGEquipments.TGEquipmentData Equip;
	private int EquipIndex;
	
	// ui
	private UITexture	texEquipIcon; 
	private UISprite	sprEquipType;
	private UISprite	sprEquipRank;	
	private UILabel	lblEquipName;
	private UILabel	lblEquipJob;
	private UILabel	lblEquipStatDesc;
	private UILabel	lblEquipStatValue;
	
	private UILabel	lblEquipAddInfos;
	private UILabel	lblEquipAddInfosLv;
	
	private UILabel lblDesc;
	private UILabel lblHeroLv;
	private UILabel lblHeroEXPNum;
	private UILabel lblEXPNum;
	
	private UISprite sprHeroEXPSprite;

	private TGHeroSlotPortrait HeroPortrait;
	private UIButton BtnInfoChange;
	
	private UIButton		BtnDecompose;
	private UIButton		BtnSell;
	private UIButton		BtnUnEquip;
	
	private GameObject GrpHero;

	/// <summary>
	/// Chooses the stat shown under the hero portrait; NA shows the hero table's NameSID instead of
	/// a stat.
	/// </summary>
	private TGEnums.StatTypes CurrentStat;
	
	//--------------------------------------------------------------------------------------------
	// cache
	//--------------------------------------------------------------------------------------------
	private static WeakReference s_Instance = new WeakReference(null); 
	
	private void Awake()
	{
		s_Instance.Target = this;
		
		Root = TGUtil.GetChild(transform, "root");
		
		GameObject grpEquipItem = TGUtil.GetChild(transform, "grpItem");
		
		texEquipIcon = TGUtil.GetChild(grpEquipItem.transform, "texEquipIcon").GetComponent<UITexture>();
		sprEquipType = TGUtil.GetChild(grpEquipItem.transform, "sprEquipType").GetComponent<UISprite>();
		sprEquipRank = TGUtil.GetChild(grpEquipItem.transform, "sprEquipRank").GetComponent<UISprite>();
		
		lblEquipName = TGUtil.GetChild(transform, "lbl_ItemName").GetComponent<UILabel>();
		lblEquipJob = TGUtil.GetChild(transform, "lbl_EquipJob").GetComponent<UILabel>();
		lblEquipStatDesc = TGUtil.GetChild(transform, "lbl_EquipStatDesc").GetComponent<UILabel>();
		lblEquipStatValue = TGUtil.GetChild(transform, "lbl_EquipStatValue").GetComponent<UILabel>();
		
		lblEquipAddInfos = TGUtil.GetChild(transform, "lbl_EquipAddInfos").GetComponent<UILabel>();
		lblEquipAddInfosLv = TGUtil.GetChild(transform, "lbl_EquipAddInfosLv").GetComponent<UILabel>();
		
		//------------------------------------------------------------
		
		
		lblDesc = TGUtil.GetChild(transform, "lbl_MsgContent").GetComponent<UILabel>();
		
		GrpHero = TGUtil.GetChild(transform, "grp_Right");
		lblHeroLv = TGUtil.GetChild(transform, "lbl_HeroLevel").GetComponent<UILabel>();
		lblHeroEXPNum = TGUtil.GetChild(transform, "lbl_ExpNum").GetComponent<UILabel>();
		sprHeroEXPSprite = TGUtil.GetChild(transform, "Exp").GetComponent<UISprite>();
		
		HeroPortrait = TGUtil.GetChild(transform, "HeroSlots").GetComponent<TGHeroSlotPortrait>();
		
		BtnInfoChange = TGUtil.GetChild(transform, "btn_Information_Change").GetComponent<UIButton>();
		// Both handlers are bound by method name, so the strings must follow any rename of
		// OnInfoChange or OnUnEquip.
		BtnInfoChange.onClick.Add(new EventDelegate(this, "OnInfoChange"));
		BtnDecompose = TGUtil.GetChild(transform, "btn_DeCompose").GetComponent<UIButton>();
		BtnSell = TGUtil.GetChild(transform, "btn_Sell").GetComponent<UIButton>();
		BtnUnEquip = TGUtil.GetChild(transform, "btn_UnEquip").GetComponent<UIButton>();
		BtnUnEquip.onClick.Add(new EventDelegate(this, "OnUnEquip"));
	}
	
	/// <summary>
	/// Steps to the next stat each tap; reaching End wraps back to NA, so the hero name is shown
	/// again after the last stat.
	/// </summary>
	private void OnInfoChange()
	{
		CurrentStat++;
		if( CurrentStat >= TGEnums.StatTypes.End ) CurrentStat = TGEnums.StatTypes.NA;
		Refresh();
	}

	//--------------------------------------------------------------------------------------------
	// 장착해제 Action
	//--------------------------------------------------------------------------------------------
	private void OnUnEquip()
	{
		// Owner 0 means no hero wears the item, so no confirmation or request is made.
		if (Equip.Owner == 0)
			return;
        TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgUIUnEquip", TGUIMsg.MsgType.YES_NO, delegate()
		{
			// The button stays disabled while the request is in flight; OnResponseEquipItem
			// enables it again whether or not the request succeeded.
			BtnUnEquip.isEnabled = false;
			TGWWW.Instance.RequestHttp(new TGPacketUnEquipItem(Equip.Owner, Equip.ItemID), OnResponseEquipItem, true);
		});
	}
	
	//--------------------------------------------------------------------------------------------
	// 장착 / 장착해제 시에 서버 응답
	//--------------------------------------------------------------------------------------------
	private void OnResponseEquipItem(bool Success, LitJson.JsonData Recv)
	{
		// Re-enabled before the success check so a failed request does not leave the button stuck.
		BtnUnEquip.isEnabled = true;
		if (false == Success)
			return;
		
		// The deleted_item value is itself a JSON string, so it is parsed a second time before
		// item_id is read as a long.
		if (Recv.HasValue("deleted_item"))
		{
			LitJson.JsonData DeletedItem = LitJson.JsonMapper.ToObject((string)Recv["deleted_item"]);
			TGEquipments.Instance.RemoveItem((long)DeletedItem["item_id"]);
		}

		if (Recv.HasValue("hero"))
		{
			TGHeroes.Instance.UpgradeHero((string)Recv["hero"]);
		}
		
		if (Recv.HasValue("item"))
		{
			TGEquipments.Instance.UpdateItems((string)Recv["item"]);
		}
		
		// Refresh runs after the caches are updated so the labels, hero group and buttons use the
		// server's data.
		Refresh();

		// When the window below is the equipment select list, the item's ID leaves its
		// DisableList, so that list treats the item as available again.
		if(TGHolyTownUI.Instance != null )
		{
			if( TGUITopBar.Instance.GetPrevWindow() is TGWndEquipmentSelect )
			{
				if( TGUITopBar.Instance.GetPrevWindow().GetComponent<TGWndEquipmentSelect>().DisableList.Contains(Equip.ItemID) )
				{
				   	TGUITopBar.Instance.GetPrevWindow().GetComponent<TGWndEquipmentSelect>().DisableList.Remove(Equip.ItemID);
				}
			}
		}


		
	}
	//--------------------------------------------------------------------------------------------
	// EquipSelectWnd 를 보여줌.
	//--------------------------------------------------------------------------------------------
	private void ShowEquipList()
	{
		// Hides this popup first, then opens the equipment select window with this popup's object
		// as the previous window.
		Hide();
		TGWndOpenHelper.Instance.ShowEquipmentSelect(gameObject, null, null);
	}
	/// <summary>
	/// Defers ShowEquipList to the screen transition callback.
	/// </summary>
	private void OnEquipList()
	{
		TGScreenTransition.Instance.StartTransition(delegate() { ShowEquipList(); } );
	}
	

	//--------------------------------------------------------------------------------------------
	public void Show(GameObject InPrevWindow, TGEquipments.TGEquipmentData _Equip, int InItemIndex)
	{
		base.Show();
		
		Equip = _Equip;
		EquipIndex = InItemIndex;
		PrevWindow = InPrevWindow;
		
		// The popup is reused from several windows, so old handlers are cleared; without this a
		// click would also call the handlers of a window that opened it earlier.
		BtnDecompose.onClick.Clear();
		BtnSell.onClick.Clear();

		// The previous window is matched against three known windows; if none matches, Decompose
		// and Sell are left with no handler.
		if( TGWndEquipmentSelect.Instance != null && PrevWindow == TGWndEquipmentSelect.Instance.gameObject )
		{
			BtnDecompose.onClick.Add(new EventDelegate(TGWndEquipmentSelect.Instance, "OnDescomp"));
			BtnSell.onClick.Add(new EventDelegate(TGWndEquipmentSelect.Instance, "OnSell"));
		}
		else if( TGWndEquipItem.Instance != null && PrevWindow == TGWndEquipItem.Instance.gameObject )
		{	
			BtnDecompose.onClick.Add(new EventDelegate(TGWndEquipItem.Instance, "OnDescomp"));
			BtnSell.onClick.Add(new EventDelegate(TGWndEquipItem.Instance, "OnSell"));
		}	
		else if( TGWndHeroInfo.Instance != null && PrevWindow == TGWndHeroInfo.Instance.gameObject )
		{	
			BtnDecompose.onClick.Add(new EventDelegate(TGWndHeroInfo.Instance, "OnDescomp"));
			BtnSell.onClick.Add(new EventDelegate(TGWndHeroInfo.Instance, "OnSell"));
		}		


		Root.SetActive(true);
		
		// Each Show starts the stat readout from the hero name again.
		CurrentStat = TGEnums.StatTypes.NA;
		Refresh();
		 
		// Only new items are reported as viewed, and only after the labels are filled.
		if(Equip != null && Equip.IsNew) {
	        TGEquipments.Instance.SetViewItem((int)Equip.ItemID);
		}
	}
	
	public override void Hide()
	{
		base.Hide();
		Root.SetActive(false);

		// Clears the top bar sub-bar that Refresh set up.
		TGUITopBar.Instance.UpdateSubBarResources( false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false );
	}
	
	/// <summary>
	/// Needs a non-null table entry, either from Equip or from EquipIndex, and TGUITopBar.Instance,
	/// since these are used without checks.
	/// </summary>
	private void Refresh()
	{
		TGItemsTable.Item itemTable = null;
		if (Equip != null)
			itemTable = Equip.ItemTable;
		else
			itemTable = TGItemsTable.Instance.GetItem(EquipIndex);

		TGUITopBar.Instance.UpdateSubBarResources( true, Localization.Get("UIEquipInfo"), string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false );
		// The icon texture is loaded from the Textures/Item_Icon folder using the entry's Icon
		// name.
		texEquipIcon.mainTexture = TGLoader.Load("Textures/Item_Icon/" + itemTable.Icon, "tex") as Texture;
		sprEquipType.spriteName = TGUtil.GetItemCategoryIcon(itemTable.EquipCategory);
		sprEquipRank.spriteName = TGUtil.GetRankIcon(itemTable.Rarity);
		
		lblEquipJob.text = TGUtil.GetItemCategory(itemTable.EquipCategory);
		
		if (Equip != null)
			lblEquipName.text = Localization.Get(itemTable.NameSID) + " Lv. " + Equip.Level;
		else
			lblEquipName.text = Localization.Get(itemTable.NameSID) + " Lv. 1";
		
		if (Equip != null)
		{
			TGEquipments.TGEquipmentData Data = Equip;
			
			lblEquipStatDesc.text = TGUtil.GetEquipItemInfoString(Data, false);
			lblEquipStatValue.text = TGUtil.GetEquipItemValueString(Data, false);
			
			lblEquipAddInfos.text = TGUtil.GetEquipAddInfoString(Data, false);
			
			lblEquipAddInfosLv.text = string.Empty;
		}
		else
		{
			lblEquipStatDesc.text = string.Empty;
			lblEquipStatValue.text = string.Empty;
			
			lblEquipAddInfos.text = string.Empty;
			lblEquipAddInfosLv.text = string.Empty;
		}
		
		// An item counts as equipped only when its Owner is above zero.
		bool IsEquiped = false;
		if (Equip != null)
			IsEquiped = (Equip.Owner > 0);
		if (IsEquiped)
		{
			GrpHero.SetActive(true);
			TGCharacterInfo Hero = null;

			// When opened from hero info, that window's character data is used instead of looking
			// the owner up in the hero cache.
			if( TGUITopBar.Instance.GetPrevWindow() is TGWndHeroInfo )
			{
				Hero = TGUITopBar.Instance.GetPrevWindow().GetComponent<TGWndHeroInfo>().CharacterInfoData;
			}
			else
			{
				Hero = TGHeroes.Instance.GetHero(Equip.Owner).CharacterInfo;
			}
			
			HeroPortrait.SetInfo( Hero );
			
			lblHeroLv.text = Hero.LevelStringWithMax;
			
			lblHeroEXPNum.text = Hero.Exp.ToString();
			
			// Fill is the exp gained within the current level; for example Exp 150, ExpMin 100,
			// ExpMax 300 gives 50 / 200 = 0.25.
			sprHeroEXPSprite.fillAmount = (float)(Hero.Exp - Hero.ExpMin) / (float)(Hero.ExpMax - Hero.ExpMin);
			
			if (CurrentStat == TGEnums.StatTypes.NA) 
				HeroPortrait.GetLblStat().text = Hero.Table.NameSID;
			else
			 	HeroPortrait.GetLblStat().text = TGUtil.GetStatText(CurrentStat) + ": " + TGUtil.GetStatValueText(CurrentStat, Hero.GetStatForUI(CurrentStat));
		}
		else
		{
			GrpHero.SetActive(false);
		}
		
		// IsChangeInfo is true only when hero info is the previous window and its HeroID is zero
		// or less; it then disables Unequip, Decompose and Sell.
		bool IsChangeInfo = false;

		if( TGUITopBar.Instance.GetPrevWindow() is TGWndHeroInfo )
		{
			IsChangeInfo = ( TGUITopBar.Instance.GetPrevWindow().GetComponent<TGWndHeroInfo>().HeroID <= 0 );
		}

		BtnUnEquip.isEnabled = IsEquiped && !IsChangeInfo;
		// Decompose and Sell are enabled only while TGHolyTownSystem.Instance is null.
		BtnDecompose.isEnabled = ( TGHolyTownSystem.Instance == null )  && !IsChangeInfo;
		BtnSell.isEnabled = ( TGHolyTownSystem.Instance == null ) && !IsChangeInfo;
		
		// 아이템 설명
		lblDesc.text = itemTable.Desc;
		
		// These hero widgets are toggled one by one as well as through GrpHero, which is active
		// only when equipped.
		lblHeroLv.gameObject.SetActive(IsEquiped);
		lblHeroEXPNum.gameObject.SetActive(IsEquiped);
		sprHeroEXPSprite.gameObject.SetActive(IsEquiped);
		HeroPortrait.gameObject.SetActive(IsEquiped);
		BtnInfoChange.gameObject.SetActive(IsEquiped);
	}
	
	public override void Restore()
	{
		base.Restore();
		
		Root.SetActive(true);
		Refresh();
	}
	
	//--------------------------------------------------------------------------------------------
	public static TGPopupEquipStatDetail Instance
	{
		get
		{
			return s_Instance.Target as TGPopupEquipStatDetail;
		}
	}
}
