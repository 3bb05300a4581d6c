/*
 * Sells or breaks down the equipment items the player has selected, using confirmation popups and
 * HTTP requests. SelectedItemIDs is the shared state. OnSell and OnDescomp fill or read it, their
 * OK callbacks check the owner and rarity, and then a packet of those IDs is sent. The response
 * handlers remove the items, update gold or bag contents, clear the selection and call the Refresh
 * and ListRefresh overrides. OnForceDescomp runs the breakdown flow without the material-storage
 * check, and its response also requests gift info.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using LitJson;

public class TGWndEquipmentBase : TGWndBase
{
	[NonSerialized, HideInInspector]
	public TGEnums.StatTypes CurrentStat;

	/// <summary>
	/// Lambdas given to the confirm windows read this list when the button is clicked, so any
	/// change between the prompt and the click changes what is sent.
	/// </summary>
	[NonSerialized, HideInInspector]
	public List<long> SelectedItemIDs = new List<long>();
	[NonSerialized, HideInInspector]
	public List<long> DisableList = new List<long>();
	[NonSerialized, HideInInspector]
	public TGEnums.EquipItemPartTypes Filter = TGEnums.EquipItemPartTypes.NA;

	protected List<TGEnums.EquipItemCategory> ProperEquipments = new List<TGEnums.EquipItemCategory>();
	
	GameObject GrpBtn1;

	/// <summary>
	/// Set by OnForceDescomp. It skips the storage-limit check in OnDescomp and is read again in
	/// OnResponseDescomp to request gift info.
	/// </summary>
	bool IsForceDescomp = false;

	/// <summary>
	/// True only while OnForceDescomp is inside its OnDescomp call, so a direct OnDescomp call can
	/// tell it must clear a leftover IsForceDescomp.
	/// </summary>
	bool IsForceDescompCall = false;

	/// <summary>
	/// Rarity ceiling stored by OnSellAll and read later by OnReqSellAllItem when the player
	/// answers YES.
	/// </summary>
	int Rarity = 0;

	/// <summary>
	/// Forwards to the virtual OnAwake so subclasses get a startup hook without declaring their own
	/// Awake.
	/// </summary>
	void Awake()
	{
		OnAwake();
	}

	public virtual void OnAwake() 
	{

	}
	
	public void OnBtnInfoChange()
	{
		// Input is ignored while a screen transition is showing.
		if( ( TGScreenTransition.Instance != null ) && TGScreenTransition.Instance.IsShow() )
			return;
		
		CurrentStat++;
		
		// Stepping past the last value before End wraps back to NA.
		if( CurrentStat >= TGEnums.StatTypes.End )
			CurrentStat = TGEnums.StatTypes.NA;
		
		this.Refresh();
		this.ListRefresh();
	}

	public void OnSell()
	{
		// While the equipment detail popup is open, its single item replaces the whole selection.
		if( ( TGPopupEquipStatDetail.Instance != null ) && TGPopupEquipStatDetail.Instance.Root.activeSelf )
		{
			this.SelectedItemIDs.Clear();
			this.SelectedItemIDs.Add( TGPopupEquipStatDetail.Instance.Equip.ItemID );

			// Items listed in ReinforceItems cannot be sold; only the message is shown.
			if( TGHolyTownManager.Instance.ReinforceItems.Contains( this.SelectedItemIDs[0] ) )
			{
				TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, "UIMsgDisableSellItem"
														, TGUIMsg.MsgType.OK );
				
				return;
			}
		}

		if( this.SelectedItemIDs.Count == 0 )
			return;

		// Sums priceSell over the selection, so items priced 100 and 250 show a count of 2 and a
		// total of 350.
		int TotalValue = 0;
		for( int i = 0; i < this.SelectedItemIDs.Count; ++i )
		{
			TGEquipments.TGEquipmentData Item = TGEquipments.Instance.GetItem( this.SelectedItemIDs[i] );
			TotalValue += Item.ItemTable.priceSell;
		}

		TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, string.Format( Localization.Get("UITextItemSell")+"\n"+Localization.Get("UITextItemSellSub")
						, this.SelectedItemIDs.Count.ToString(), TotalValue.ToString() )
						, TGUIMsg.MsgType.OK_CANCEL, OnSellOk );
	}

	/// <summary>
	/// Runs in two passes. Any owned item (Owner not 0) blocks the sale before the rarity check
	/// runs. An item of rarity 3 or higher asks again, and only that second OK sends the packet.
	/// </summary>
	void OnSellOk()
	{
		for( int i = 0; i < this.SelectedItemIDs.Count; ++i )
		{
			if( TGEquipments.Instance.GetItem( this.SelectedItemIDs[i] ).Owner != 0 )
			{
				TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, TGColors.StrNegative+Localization.Get("UITextItemWarningOwner")
														, TGUIMsg.MsgType.OK, ()=>{return;} );
				
				return;
			}
		}

		for( int i = 0; i < this.SelectedItemIDs.Count; ++i )
		{
			if( TGEquipments.Instance.GetItem( this.SelectedItemIDs[i] ).ItemTable.Rarity >= 3 )
			{
				TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, TGColors.StrNegative+Localization.Get("UITextItemWarningRarity")
														, TGUIMsg.MsgType.OK_CANCEL
														, ()=>
														{
															TGWWW.Instance.RequestHttp( new TGPacketSellEquipItem(
															this.SelectedItemIDs.ToArray()), OnResponseSell );
														} );

				return;
			}
		}

		TGWWW.Instance.RequestHttp( new TGPacketSellEquipItem(
									this.SelectedItemIDs.ToArray()), OnResponseSell );
	}

	void OnResponseSell(bool Success, JsonData Recv)
	{
		// Only "ret" is checked here; the Success argument is not read.
		if( (bool)Recv["ret"] )
		{
			this.SelectedItemIDs.Clear();

			// The gain is the new gold minus the stored gold, so it must be worked out before the
			// next line overwrites it. For example, 1000 stored and 1350 received shows 350.
			TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty
													, string.Format( Localization.Get("UIFinishSell"), TGColors.StrPositive
														, (int)Recv["gold"] - TGMasterInfos.Instance.MasterGold )
													, TGUIMsg.MsgType.OK );
			
			TGMasterInfos.Instance.MasterGold = (int)Recv["gold"];
			
			// "itemids" arrives as a JSON string and is parsed into an array of item IDs to remove
			// locally.
			JsonData SellItems = JsonMapper.ToObject( (string)Recv["itemids"] );

			for( int i = 0; i < SellItems.Count; ++i )
				TGEquipments.Instance.RemoveItem( (long)SellItems[i] );
			
			// When selling came from the detail popup, the current window is backed out instead of
			// refreshing the list.
			if( ( TGPopupEquipStatDetail.Instance != null ) && TGPopupEquipStatDetail.Instance.Root.activeSelf )
			{
				TGUITopBar.Instance.GetCurWindow().OnBack();
				
				return;
			}
			
			this.Refresh();
			this.ListRefresh();
		}
	}

	/// <summary>
	/// The first selected item sets the rarity ceiling for a bulk sale. A missing item, or one
	/// whose ID GetParty places in a party, stops it with a message.
	/// </summary>
	void OnSellAll()
	{
		if( this.SelectedItemIDs.Count == 0 )
			return;

		TGEquipments.TGEquipmentData Item = TGEquipments.Instance.GetItem( this.SelectedItemIDs[0] );

		if( Item == null )
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, "UIMsgSelectCharFirst",
									TGUIMsg.MsgType.OK );
			
			return;
		}
		
		if( TGMasterInfos.Instance.GetParty( this.SelectedItemIDs[0] ) != -1 )
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, "UIMsgDisableSellHero",
									TGUIMsg.MsgType.OK );
			
			return;
		}
		
		this.Rarity = Item.ItemTable.Rarity;

		string CheckMsg = Localization.Get( "UIMsgCheckSellHeroAll" );
		CheckMsg = CheckMsg.Replace( "%N%", this.Rarity.ToString() );
		
		TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, CheckMsg
									, TGUIMsg.MsgType.YES_NO, OnReqSellAllItem );
	}

	/// <summary>
	/// Collects every item not in a party whose rarity is at or below the stored ceiling. A ceiling
	/// of 2 takes rarity 1 and 2 items and skips rarity 3.
	/// </summary>
	void OnReqSellAllItem()
	{
		List<long> ItemIDs = new List<long>();
		
		for( int i = 0; i < TGEquipments.Instance.ItemDatas.Count; ++i )
		{
			if( TGMasterInfos.Instance.GetParty( TGEquipments.Instance.ItemDatas[i].ItemID ) != -1 )
				continue;
			
			if( TGEquipments.Instance.ItemDatas[i].ItemTable.Rarity > this.Rarity )
				continue;
			
			ItemIDs.Add( TGEquipments.Instance.ItemDatas[i].ItemID );
		}
		
		TGWWW.Instance.RequestHttp( new TGPacketSellEquipItem(
									ItemIDs.ToArray()), OnResponseSell );
	}

	/// <summary>
	/// Order matters: IsForceDescomp stays true after this returns so the response handler can see
	/// it, while IsForceDescompCall is cleared at once.
	/// </summary>
	public void OnForceDescomp()
	{
		this.IsForceDescomp = true;
		this.IsForceDescompCall = true;
		this.OnDescomp();
		this.IsForceDescompCall = false;
	}
	
	public void OnDescomp()
	{
		if( !this.IsForceDescompCall )
			this.IsForceDescomp = false;

		// Storage counts as full once the material count reaches MaterialStorageExceed; the extend
		// window is shown instead of breaking down.
		if( !this.IsForceDescomp && ( TGMasterInfos.Instance.MaterialStorageExceed <= TGBagage.Instance.GetMaterialItemCount() ) )
		{
			TGWndOpenHelper.Instance.ShowExtendWnd( null, "UIExtendMaterialTown", 3 );
			
			return;
		}

		if( ( TGPopupEquipStatDetail.Instance != null ) && TGPopupEquipStatDetail.Instance.Root.activeSelf )
		{
			this.SelectedItemIDs.Clear();
			this.SelectedItemIDs.Add( TGPopupEquipStatDetail.Instance.Equip.ItemID );

			if( TGHolyTownManager.Instance.ReinforceItems.Contains( this.SelectedItemIDs[0] ) )
			{
				TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, "UIMsgDisableSellItem"
														, TGUIMsg.MsgType.OK );
				
				return;
			}
		}

		if( this.SelectedItemIDs.Count == 0 )
			return;

		// Builds the preview by adding up each loot entry's meanCount under its localized name
		// across all selected items. Two items that each yield 3 of the same material show it once
		// with 6.
		var ItemInfos = new StringBuilder("\n");

		var ItemList = new System.Collections.Generic.Dictionary<string, int>();
		
		for( int j = 0; j < this.SelectedItemIDs.Count; ++j )
		{
			TGLootsTable.Loot Lootdata = TGLootsTable.Instance.GetLoot( TGEquipments.Instance.GetItem( this.SelectedItemIDs[j] ).ItemTable.Decompose );
			
			for( int i = 0; i < Lootdata.Item.ItemSets.Count; ++i )
			{
				for( int k = 0; k < Lootdata.Item.ItemSets[i].ItemInfos.Count; ++k )
				{
					string ItemName = Localization.Get( TGItemsTable.Instance.GetItem( Lootdata.Item.ItemSets[i].ItemInfos[k].Value).NameSID );

					if( ItemList.ContainsKey( ItemName ) )
					{
						ItemList[ ItemName ] = ItemList[ ItemName ] + Lootdata.Item.ItemSets[i].ItemInfos[k].meanCount;
					}
					else
					{
						ItemList.Add( ItemName, Lootdata.Item.ItemSets[i].ItemInfos[k].meanCount );
					}
				}
			}
		}
		
		// Entries are appended in dictionary enumeration order, each followed by the localized
		// count suffix.
		foreach( var Item in ItemList )
		{
			ItemInfos.Append( Item.Key+" "+Item.Value+Localization.Get("UICount")+"  " );
		}
		
		TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, string.Format( Localization.Get("UITextItmeDecomp")+"\n"
															+Localization.Get("UITextItmeDecompSub")
														, this.SelectedItemIDs.Count.ToString(), ItemInfos.ToString() )
														, TGUIMsg.MsgType.OK_CANCEL, OnDescompOk );
	}
	
	/// <summary>
	/// One pass where the first flagged item decides. An owned item shows a warning and stops. A
	/// rarity 3 or higher item asks again and sends only on OK.
	/// </summary>
	void OnDescompOk()
	{
		bool IsWarning = false;

		for( int i = 0; i < this.SelectedItemIDs.Count; ++i )
		{
			if( TGEquipments.Instance.GetItem( this.SelectedItemIDs[i] ).Owner != 0 )
			{
				IsWarning = true;

				TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, TGColors.StrNegative+Localization.Get("UITextItemWarningOwner")
														, TGUIMsg.MsgType.OK, ()=>{return;} );
				
				return;
			}
			else if( TGEquipments.Instance.GetItem( this.SelectedItemIDs[i] ).ItemTable.Rarity >= 3 )
			{
				IsWarning = true;
				
				TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, TGColors.StrNegative+Localization.Get("UITextItemWarningRarity")
														, TGUIMsg.MsgType.OK_CANCEL
														, ()=>
														{
															TGWWW.Instance.RequestHttp( new TGPacketDecomposeEquipItem(
															this.SelectedItemIDs.ToArray()), OnResponseDescomp );
														}, ()=>{return;} );
				
				return;
			}
		}

		if( !IsWarning )
			TGWWW.Instance.RequestHttp( new TGPacketDecomposeEquipItem(
										this.SelectedItemIDs.ToArray()), OnResponseDescomp );
	}
	
	/// <summary>
	/// A true "ret" is required before anything happens. Success then chooses between the reward
	/// popup and the failure message.
	/// </summary>
	void OnResponseDescomp(bool Success, JsonData Recv)
	{
		if( (bool)Recv["ret"] )
		{
			this.SelectedItemIDs.Clear();

			if( Recv.HasValue( "deleted_items" ) )
			{
				// "deleted_items" is a JSON string of objects, each carrying an "item_id".
				JsonData DestroyedItems = JsonMapper.ToObject( (string)Recv["deleted_items"] );
	
				for( int i = 0; i < DestroyedItems.Count; ++i )
					TGEquipments.Instance.RemoveItem( (long)DestroyedItems[i]["item_id"] );
			}
			
			if( Recv.HasValue( "items" ) )
				TGBagage.Instance.AddItems( (string)Recv["items"] );
			
			// result_item_array_field_name : "item_results"
			// result_count_array_field_name : "item_counts"
			Dictionary<int,int> ResultList = new Dictionary<int, int>();
			// Result IDs and counts are paired by index, and only when both arrays have the same
			// length; otherwise an empty result map is shown.
			if( Recv.HasValue( "item_results" ) && Recv.HasValue( "item_counts" ) )
			{
				JsonData SendItemResultDatas = JsonMapper.ToObject( (string)Recv["item_results"] );
				JsonData SendItemResultCounts = JsonMapper.ToObject( (string)Recv["item_counts"] );
				if( SendItemResultDatas.Count == SendItemResultCounts.Count )
				{
					for( int i=0; i<SendItemResultDatas.Count; ++i )
						ResultList.Add((int)SendItemResultDatas[i], (int)SendItemResultCounts[i]);
				}
			}
			if (Success)
			{
				TGWndOpenHelper.Instance.StartCoroutine( TGWndOpenHelper.Instance.ShowGetItems(ResultList, "UITextGetItem", -1) );
			}
			else
			{
				TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, "UITextEquipDecomposeFail"
														, TGUIMsg.MsgType.OK );
			}

			// From the detail popup the window backs out and returns early, so the
			// forced-breakdown gift request is repeated in both branches.
			if( TGUITopBar.Instance.GetCurWindow() is TGPopupEquipStatDetail )
			{
				TGUITopBar.Instance.GetCurWindow().OnBack();

				if( this.IsForceDescomp )
				{
					this.IsForceDescomp = false;
					TGPostGift.Instance.RequestGiftInfo();
				}
				
				return;
			}
			
			this.Refresh();
			this.ListRefresh();

			if( this.IsForceDescomp )
			{
				this.IsForceDescomp = false;
				TGPostGift.Instance.RequestGiftInfo();
			}
		}
	}

	/// <summary>
	/// Empty by default; subclasses override these to redraw their lists.
	/// </summary>
	public virtual void BtnsNameReset( UILabel _btnlbl, bool isCheck = false ) {}
	public virtual void Refresh( bool InResort = false, bool SelectChanged = false ) {}
	public virtual void ListRefresh() {}
}
