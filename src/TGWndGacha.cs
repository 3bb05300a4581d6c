/*
 * Runs the gacha screen. Awake finds four tab groups and their pull buttons by child name, binds
 * each button to a handler by method name, writes the cost from the economy table onto it, then
 * hides the root. Each pull handler checks the stone balance, and for item pools the equipment
 * storage room, then shows a confirm box. The OK callback sends an HTTP request through TGWWW. The
 * matching response handler adds heroes, items or equipment to their stores, updates the player's
 * goods, raises an achievement counter and opens a result window through a screen transition. All
 * request paths share the sendReqGacha flag, so only one pull is in flight at a time and OnBack is
 * refused while it is set.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using LitJson;

public class TGWndGacha : TGWndBase
{
	/// <summary>
	/// Container that Show, Restore and Hide switch on and off as a whole; IsShow reports its
	/// active state.
	/// </summary>
	private GameObject Root;
	private GameObject PrevWindow;
	
	/// <summary>
	/// The four tab groups. OnEvent, OnHero, OnLocal and OnItem keep exactly one of them active.
	/// They are filled by child name in Awake at runtime.
	/// </summary>
	[NonSerialized, HideInInspector]
	public GameObject EventList;
	[NonSerialized, HideInInspector]
	public GameObject HeroList;
	[NonSerialized, HideInInspector]
	public GameObject LocalList;
	[NonSerialized, HideInInspector]
	public GameObject ItemList;
	
	// Gacha notice popup window
	private GameObject GachaNoticePopup;

	// EventGacha
	private UIButton EventGacha1;
	private UIButton EventGacha10;
	private UIButton EventGachaINFO;
	
	// HeroGacha0
	private UIButton HeroList1Gacha1;
	private UIButton HeroList1Gacha10;
	private UIButton HeroList1GachaINFO;

	// HeroGacha1
	private UIButton HeroList2Gacha1;
	private UIButton HeroList2Gacha10;
	private UIButton HeroList2GachaINFO;

	// LocalGacha0
	private UIButton LocalList1Gacha1;
	private UIButton LocalList1Gacha10;
	private UIButton LocalList1GachaINFO;
	
	// LocalGacha1
	private UIButton LocalList2Gacha1;
	private UIButton LocalList2Gacha10;
	private UIButton LocalList2GachaINFO;

	// ItemGacha0
	private UIButton ItemList1Gacha1;
	private UIButton ItemList1Gacha10;
	private UIButton ItemList1GachaINFO;

	// ItemGacha1
	private UIButton ItemList2Gacha1;
	private UIButton ItemList2Gacha10;
	private UIButton ItemList2GachaINFO;

	/// <summary>
	/// Set just before each pull request is sent. Every OK callback returns at once while it is
	/// set, and OnBack ignores the press. Response handlers or their transition callbacks clear it.
	/// </summary>
	private bool sendReqGacha;
	/// <summary>
	/// Set only by OnForceItemGacha. It makes the next item-pull handler skip its storage check
	/// once, and that handler resets it to false before going on.
	/// </summary>
	private bool IsForceItemGacha = false;
	/// <summary>
	/// The item-pull handler entered last. It is stored before the storage check so
	/// OnForceItemGacha can replay the same pull after the extend window.
	/// </summary>
	private Action forceAction = null;

	/// <summary>
	/// The static accessor holds this window only through a weak reference. Instance is null before
	/// Awake has run or once the target is gone.
	/// </summary>
	private static WeakReference s_Instance = new WeakReference( null );	
	public static TGWndGacha Instance
	{
		get
		{
			return (TGWndGacha)s_Instance.Target;
		}
	}
	
	/// <summary>
	/// Every lookup here is by child name, and every EventDelegate names its handler as a string.
	/// Prefab child names, handler names and these strings must stay in step.
	/// </summary>
	void Awake()
	{
		s_Instance.Target = this;

		Root = TGUtil.GetChild( this.transform, "root" );
		
		UIButton OpenBTN = TGUtil.GetChild( this.transform, "btn_EventGacha" ).GetComponent<UIButton>();
		OpenBTN.onClick.Add( new EventDelegate( this, "OnEvent" ) );
		
		OpenBTN = TGUtil.GetChild( this.transform, "btn_HeroGacha" ).GetComponent<UIButton>();
		OpenBTN.onClick.Add( new EventDelegate( this, "OnHero" ) );
		
		OpenBTN = TGUtil.GetChild( this.transform, "btn_LocalGacha" ).GetComponent<UIButton>();
		OpenBTN.onClick.Add( new EventDelegate( this, "OnLocal" ) );
		
		OpenBTN = TGUtil.GetChild( this.transform, "btn_ItemGacha" ).GetComponent<UIButton>();
		OpenBTN.onClick.Add( new EventDelegate( this, "OnItem" ) );

		// Gacha notice popup window
		GachaNoticePopup = TGUtil.GetChild(this.transform, "GachaNoticePopup");
		// The notice popup starts hidden. OnShowGachaNotice opens it, and OnCloseGachaNotice or
		// OnBack closes it.
		GachaNoticePopup.SetActive(false);

		EventList = TGUtil.GetChild( this.transform, "grp_Event_List" );
		HeroList = TGUtil.GetChild( this.transform, "grp_Hero_List" );
		LocalList = TGUtil.GetChild( this.transform, "grp_Hero_Local" );
		ItemList = TGUtil.GetChild( this.transform, "grp_Item_List" );

		// Each pool group holds a one-pull, a ten-pull and an info button under grp_Gacha0 or
		// grp_Gacha1. The event tab uses only grp_Gacha0.
		EventGacha1 = TGUtil.GetChild( TGUtil.GetChild( EventList.transform, "grp_Gacha0" ).transform, "btn_Gacha_1" ).GetComponent<UIButton> ();
		EventGacha10 = TGUtil.GetChild( TGUtil.GetChild( EventList.transform, "grp_Gacha0" ).transform, "btn_Gacha_10" ).GetComponent<UIButton> ();
		EventGachaINFO = TGUtil.GetChild( TGUtil.GetChild( EventList.transform, "grp_Gacha0" ).transform, "btn_GachaInfo" ).GetComponent<UIButton> ();

		HeroList1Gacha1 = TGUtil.GetChild( TGUtil.GetChild( HeroList.transform, "grp_Gacha0" ).transform, "btn_Gacha_1" ).GetComponent<UIButton>();
		HeroList1Gacha10 = TGUtil.GetChild( TGUtil.GetChild( HeroList.transform, "grp_Gacha0" ).transform, "btn_Gacha_10" ).GetComponent<UIButton>();
		HeroList1GachaINFO = TGUtil.GetChild( TGUtil.GetChild( HeroList.transform, "grp_Gacha0" ).transform, "btn_GachaInfo" ).GetComponent<UIButton>();
		
		HeroList2Gacha1 = TGUtil.GetChild( TGUtil.GetChild( HeroList.transform, "grp_Gacha1" ).transform, "btn_Gacha_1" ).GetComponent<UIButton>();
		HeroList2Gacha10 = TGUtil.GetChild( TGUtil.GetChild( HeroList.transform, "grp_Gacha1" ).transform, "btn_Gacha_10" ).GetComponent<UIButton>();
		HeroList2GachaINFO = TGUtil.GetChild( TGUtil.GetChild( HeroList.transform, "grp_Gacha1" ).transform, "btn_GachaInfo" ).GetComponent<UIButton>();
		
		LocalList1Gacha1 = TGUtil.GetChild( TGUtil.GetChild( LocalList.transform, "grp_Gacha0" ).transform, "btn_Gacha_1" ).GetComponent<UIButton>();
		LocalList1Gacha10 = TGUtil.GetChild( TGUtil.GetChild( LocalList.transform, "grp_Gacha0" ).transform, "btn_Gacha_10" ).GetComponent<UIButton>();
		LocalList1GachaINFO = TGUtil.GetChild( TGUtil.GetChild( LocalList.transform, "grp_Gacha0" ).transform, "btn_GachaInfo" ).GetComponent<UIButton>();
		
		LocalList2Gacha1 = TGUtil.GetChild( TGUtil.GetChild( LocalList.transform, "grp_Gacha1" ).transform, "btn_Gacha_1" ).GetComponent<UIButton>();
		LocalList2Gacha10 = TGUtil.GetChild( TGUtil.GetChild( LocalList.transform, "grp_Gacha1" ).transform, "btn_Gacha_10" ).GetComponent<UIButton>();
		LocalList2GachaINFO = TGUtil.GetChild( TGUtil.GetChild( LocalList.transform, "grp_Gacha1" ).transform, "btn_GachaInfo" ).GetComponent<UIButton>();
		
		ItemList1Gacha1 = TGUtil.GetChild( TGUtil.GetChild( ItemList.transform, "grp_Gacha0" ).transform, "btn_Gacha_1" ).GetComponent<UIButton>();
		ItemList1Gacha10 = TGUtil.GetChild( TGUtil.GetChild( ItemList.transform, "grp_Gacha0" ).transform, "btn_Gacha_10" ).GetComponent<UIButton>();
		ItemList1GachaINFO = TGUtil.GetChild( TGUtil.GetChild( ItemList.transform, "grp_Gacha0" ).transform, "btn_GachaInfo" ).GetComponent<UIButton>();
		
		ItemList2Gacha1 = TGUtil.GetChild( TGUtil.GetChild( ItemList.transform, "grp_Gacha1" ).transform, "btn_Gacha_1" ).GetComponent<UIButton>();
		ItemList2Gacha10 = TGUtil.GetChild( TGUtil.GetChild( ItemList.transform, "grp_Gacha1" ).transform, "btn_Gacha_10" ).GetComponent<UIButton>();
		ItemList2GachaINFO = TGUtil.GetChild( TGUtil.GetChild( ItemList.transform, "grp_Gacha1" ).transform, "btn_GachaInfo" ).GetComponent<UIButton>();

		// The event tab's buttons call the same handlers as the first hero pool. An event pull
		// therefore sends the Mandole scout request, and its info button shows the Mandole info.
		EventGacha1.onClick.Add( new EventDelegate( this, "OnHeroGacha0Gacha1" ) );
		// Price labels are written only here, from MainConsts.Scout. Refresh does not rewrite
		// them, so they keep the values read when Awake ran.
		TGUtil.GetChild( EventGacha1.transform, "lbl_TextNum" ).GetComponent<UILabel>().text = TGEconomyconstsTable.Instance.MainConsts.Scout.SuperGodStone.ToString();
		
		EventGacha10.onClick.Add( new EventDelegate( this, "OnHeroGacha0Gacha10" ) );
		TGUtil.GetChild( EventGacha10.transform, "lbl_TextNum" ).GetComponent<UILabel>().text = TGEconomyconstsTable.Instance.MainConsts.Scout.TenSuperGodStone.ToString();
		
		EventGachaINFO.onClick.Add( new EventDelegate( this, "OnHeroGacha0GachaInfo" ) );

		HeroList1Gacha1.onClick.Add( new EventDelegate( this, "OnHeroGacha0Gacha1" ) );
		TGUtil.GetChild( HeroList1Gacha1.transform, "lbl_TextNum" ).GetComponent<UILabel>().text = TGEconomyconstsTable.Instance.MainConsts.Scout.SuperGodStone.ToString();
		
		HeroList1Gacha10.onClick.Add( new EventDelegate( this, "OnHeroGacha0Gacha10" ) );
		TGUtil.GetChild( HeroList1Gacha10.transform, "lbl_TextNum" ).GetComponent<UILabel>().text = TGEconomyconstsTable.Instance.MainConsts.Scout.TenSuperGodStone.ToString();
		
		HeroList1GachaINFO.onClick.Add( new EventDelegate( this, "OnHeroGacha0GachaInfo" ) );
		
		HeroList2Gacha1.onClick.Add( new EventDelegate( this, "OnHeroGacha1Gacha1" ) );
		TGUtil.GetChild( HeroList2Gacha1.transform, "lbl_TextNum" ).GetComponent<UILabel>().text = TGEconomyconstsTable.Instance.MainConsts.Scout.GodStone.ToString();
		
		HeroList2Gacha10.onClick.Add( new EventDelegate( this, "OnHeroGacha1Gacha10" ) );
		TGUtil.GetChild( HeroList2Gacha10.transform, "lbl_TextNum" ).GetComponent<UILabel>().text = TGEconomyconstsTable.Instance.MainConsts.Scout.TenGodStone.ToString();
		
		HeroList2GachaINFO.onClick.Add( new EventDelegate( this, "OnHeroGacha1GachaInfo" ) );

		// The local pools use the Scout super-god-stone prices and the Mandole confirm texts.
		// Their OK callbacks send the BlackPearl and Brutua scout types.
		LocalList1Gacha1.onClick.Add( new EventDelegate( this, "OnLocalGacha0Gacha1" ) );
		TGUtil.GetChild( LocalList1Gacha1.transform, "lbl_TextNum" ).GetComponent<UILabel>().text = TGEconomyconstsTable.Instance.MainConsts.Scout.SuperGodStone.ToString();
		
		LocalList1Gacha10.onClick.Add( new EventDelegate( this, "OnLocalGacha0Gacha10" ) );
		TGUtil.GetChild( LocalList1Gacha10.transform, "lbl_TextNum" ).GetComponent<UILabel>().text = TGEconomyconstsTable.Instance.MainConsts.Scout.TenSuperGodStone.ToString();
		
		LocalList1GachaINFO.onClick.Add( new EventDelegate( this, "OnLocalGacha0GachaInfo" ) );
		
		LocalList2Gacha1.onClick.Add( new EventDelegate( this, "OnLocalGacha1Gacha1" ) );
		TGUtil.GetChild( LocalList2Gacha1.transform, "lbl_TextNum" ).GetComponent<UILabel>().text = TGEconomyconstsTable.Instance.MainConsts.Scout.SuperGodStone.ToString();
		
		LocalList2Gacha10.onClick.Add( new EventDelegate( this, "OnLocalGacha1Gacha10" ) );
		TGUtil.GetChild( LocalList2Gacha10.transform, "lbl_TextNum" ).GetComponent<UILabel>().text = TGEconomyconstsTable.Instance.MainConsts.Scout.TenSuperGodStone.ToString();
		
		LocalList2GachaINFO.onClick.Add( new EventDelegate( this, "OnLocalGacha1GachaInfo" ) );

		// Item pool labels read MainConsts.ItemGacha instead of MainConsts.Scout.
		ItemList1Gacha1.onClick.Add( new EventDelegate( this, "OnItemGacha0Gacha1" ) );
		TGUtil.GetChild( ItemList1Gacha1.transform, "lbl_TextNum" ).GetComponent<UILabel>().text = TGEconomyconstsTable.Instance.MainConsts.ItemGacha.SuperGodStone.ToString();
		
		ItemList1Gacha10.onClick.Add( new EventDelegate( this, "OnItemGacha0Gacha10" ) );
		TGUtil.GetChild( ItemList1Gacha10.transform, "lbl_TextNum" ).GetComponent<UILabel>().text = TGEconomyconstsTable.Instance.MainConsts.ItemGacha.TenSuperGodStone.ToString();
		
		ItemList1GachaINFO.onClick.Add( new EventDelegate( this, "OnItemGacha0GachaInfo" ) );
		
		ItemList2Gacha1.onClick.Add( new EventDelegate( this, "OnItemGacha1Gacha1" ) );
		TGUtil.GetChild( ItemList2Gacha1.transform, "lbl_TextNum" ).GetComponent<UILabel>().text = TGEconomyconstsTable.Instance.MainConsts.ItemGacha.GodStone.ToString();
		
		ItemList2Gacha10.onClick.Add( new EventDelegate( this, "OnItemGacha1Gacha10" ) );
		TGUtil.GetChild( ItemList2Gacha10.transform, "lbl_TextNum" ).GetComponent<UILabel>().text = TGEconomyconstsTable.Instance.MainConsts.ItemGacha.TenGodStone.ToString();
		
		ItemList2GachaINFO.onClick.Add( new EventDelegate( this, "OnItemGacha1GachaInfo" ) );

		// Gacha notice popup window
		UIButton OpenGachaNoticeBTN = TGUtil.GetChild(this.transform, "btn_GachaNotice").GetComponent<UIButton>();
		OpenGachaNoticeBTN.onClick.Add(new EventDelegate(this, "OnShowGachaNotice"));

		// Selects the event tab as the default before the root is hidden. Show calls OnEvent again
		// each time it opens the window.
		OnEvent();

		Root.SetActive( false );
	}

	// Shop
	void OnPurchaseCashOK()
	{
		// Buys shop entry 1. The trailing true is passed to RequestHttp, as in every request in
		// this class.
		TGWWW.Instance.RequestHttp(new TGPacketBuyShopItem(1), OnResponsePurchaseCash, true );
	}
	
	/// <summary>
	/// Reads ret without looking at Success. When ret is true, the nested userinfo string is
	/// parsed, handed to the goods store, and the top bar is refreshed.
	/// </summary>
	void OnResponsePurchaseCash( bool Success, JsonData Recv )
	{
		bool ret = (bool)Recv[ "ret" ];
		if( ret )
		{
			TGMasterInfos.Instance.UpdateUserGoods( JsonMapper.ToObject( Recv[ "userinfo" ].ToString() ) );
			
			Refresh();
		}
	}

	/// <summary>
	/// Opens an OK/cancel box with shop entry 1's dialog text. Only OK leads on to
	/// OnPurchaseCashOK.
	/// </summary>
	public void OnPurchaseCash()
	{
		TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, TGShopsTable.Instance.GetItem(1).Dialog, TGUIMsg.MsgType.OK_CANCEL, OnPurchaseCashOK );
	}

	/// <summary>
	/// Single pull from the first hero pool, also bound to the event tab. If MasterSuperGodStone is
	/// below the one-pull price, the charge message is shown with OK only and nothing is sent.
	/// Otherwise the confirm box quotes the price, and OK calls OnScoutMandoleOK.
	/// </summary>
	public void OnHeroGacha0Gacha1()
	{
		if( TGMasterInfos.Instance.MasterSuperGodStone < TGEconomyconstsTable.Instance.MainConsts.Scout.SuperGodStone )
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, Localization.Get( "UIMsgChargeStone" ), TGUIMsg.MsgType.OK );
			return;
		}
		
		TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, string.Format( Localization.Get( "UITextScoutMandole" ), TGEconomyconstsTable.Instance.MainConsts.Scout.SuperGodStone ), TGUIMsg.MsgType.OK_CANCEL, OnScoutMandoleOK );
	}
	
	/// <summary>
	/// Guard shared by every OK callback. A second tap while a request is pending returns without
	/// sending. The flag is set before RequestHttp so that the response handler can clear it.
	/// </summary>
	public void OnScoutMandoleOK()
	{
		if( sendReqGacha )
			return;
		
		sendReqGacha = true;

		TGWWW.Instance.RequestHttp(new TGScoutHero(TGScoutType.Mandole), OnResponseScoutMandole, true );
	}
	
	/// <summary>
	/// Free hero scout with type Car, answered by OnResponseScoutFree. No button bound in Awake
	/// calls it.
	/// </summary>
	public void OnScoutFreeOK()
	{
		if( sendReqGacha )
			return;
		
		sendReqGacha = true;
		
		TGWWW.Instance.RequestHttp(new TGScoutHero(TGScoutType.Car), OnResponseScoutFree, true );
	}

	/// <summary>
	/// Free item pull with type Car, answered by OnResponseItemFree. Like OnScoutFreeOK, no button
	/// bound in Awake calls it.
	/// </summary>
	public void OnItemFreeOK()
	{
		if( sendReqGacha )
			return;
		
		sendReqGacha = true;
		
		TGWWW.Instance.RequestHttp(new TGPacketGachaItem(TGItemScoutType.Car), OnResponseItemFree, true );
	}

	/// <summary>
	/// Handles single scouts for Mandole, BlackPearl and Brutua, which all route here. A hero
	/// string goes to TGHeroes and an item string to TGBagage when present. A failed call or ret
	/// false clears sendReqGacha at once. After a successful reply the flag is cleared only inside
	/// the exchange_hero transition callback. All three scout types count toward
	/// HeroSuperGodStoneGacha.
	/// </summary>
	void OnResponseScoutMandole( bool Success, JsonData Recv )
	{
		if( Success )
		{
			bool ret = (bool)Recv[ "ret" ];
			if( ret )
			{
				if( Recv.HasValue("hero" ) )
				{
					TGHeroes.Instance.AddHero( (string)Recv["hero"] );
				}

				if( Recv.HasValue("exchange_hero" ) )
				{
					// exchange_hero arrives as a JSON string inside the reply, so it is parsed a
					// second time to read heroIndex.
					JsonData NewChar = JsonMapper.ToObject( (string)Recv["exchange_hero"] );
					// The lambda captures NewChar and clears sendReqGacha. Pulls and OnBack stay
					// blocked until the transition invokes it.
					TGScreenTransition.Instance.StartTransition( () => {
						TGWndOpenHelper.Instance.ShowScoutResult( this.gameObject, (int)NewChar["heroIndex"] );
						sendReqGacha = false;
					}, false, false );
				}

				if( Recv.HasValue("item" ) )
				{
					TGBagage.Instance.AddItem( (string)Recv["item"] );
				}
				
				// userinfo is also a nested JSON string. After UpdateUserGoods, MasterGodStone is
				// set again directly from its godstone field. Among the handlers here, only this
				// one takes that extra step.
				JsonData resource_infos = JsonMapper.ToObject( (string)Recv["userinfo"] );
				TGMasterInfos.Instance.UpdateUserGoods( resource_infos );
				TGMasterInfos.Instance.MasterGodStone = (int)resource_infos[ "godstone" ];
				
				TGAchievement.Instance.IncreaseValue( TGEnums.AchievementType.HeroSuperGodStoneGacha, 1 );

				Refresh();
			}
			else
			{
				sendReqGacha = false;
			}
		}
		else
		{
			sendReqGacha = false;
		}
	}

	/// <summary>
	/// Free-scout reply. Hero and exchange handling match the paid single scout, but it reads no
	/// userinfo, adds no item and counts no achievement.
	/// </summary>
	void OnResponseScoutFree( bool Success, JsonData Recv )
	{
		if( Success )
		{
			bool ret = (bool)Recv[ "ret" ];
			if( ret )
			{
				if( Recv.HasValue("hero" ) )
				{
					TGHeroes.Instance.AddHero( (string)Recv["hero"] );
				}

				if( Recv.HasValue("exchange_hero" ) )
				{
					JsonData NewChar = JsonMapper.ToObject( (string)Recv["exchange_hero"] );
					TGScreenTransition.Instance.StartTransition( () => {
						TGWndOpenHelper.Instance.ShowScoutResult( this.gameObject, (int)NewChar["heroIndex"] );
						sendReqGacha = false;
					}, false, false );
				}
				
				Refresh();
			}
			else
			{
				sendReqGacha = false;
			}
		}
		else
		{
			sendReqGacha = false;
		}
	}

	/// <summary>
	/// A ten-pull needs ten times the one-pull price. With a one-pull price of 300, the player
	/// needs at least 3000 super god stones, and the confirm text quotes 3000.
	/// </summary>
	public void OnHeroGacha0Gacha10()
	{
		if( TGMasterInfos.Instance.MasterSuperGodStone < TGEconomyconstsTable.Instance.MainConsts.Scout.SuperGodStone*10 )
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, Localization.Get( "UIMsgChargeStone" ), TGUIMsg.MsgType.OK );
			return;
		}
		
		TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, string.Format( Localization.Get( "UITextScoutMandole10" ), TGEconomyconstsTable.Instance.MainConsts.Scout.SuperGodStone*10 ), TGUIMsg.MsgType.OK_CANCEL, OnScoutMandole10OK );
	}
	
	/// <summary>
	/// Ten-pull requests use TGTenScoutHero instead of TGScoutHero and are answered by
	/// OnResponseScout10Mandole.
	/// </summary>
	public void OnScoutMandole10OK()
	{
		if( sendReqGacha )
			return;
		
		sendReqGacha = true;
		
		TGWWW.Instance.RequestHttp(new TGTenScoutHero(TGScoutType.Mandole), OnResponseScout10Mandole, true );
	}

	/// <summary>
	/// Handles ten-pull scouts for Mandole, BlackPearl and Brutua. Heroes and items arrive as batch
	/// strings. exchange_heros is parsed into an array, and each element's heroIndex is copied into
	/// ResultList in order. For example, elements with indexes 12, 4 and 12 give [12, 4, 12] for
	/// ShowScoutResult10. On success the flag is cleared only in that transition callback, and the
	/// achievement counter rises by 10 per request.
	/// </summary>
	void OnResponseScout10Mandole( bool Success, JsonData Recv )
	{
		if( Success )
		{
			bool ret = (bool)Recv[ "ret" ];
			if( ret )
			{
				if( Recv.HasValue("heros" ) )
				{
					TGHeroes.Instance.AddHeroes( (string)Recv["heros"] );
				}

				if( Recv.HasValue("items" ) )
				{
					TGBagage.Instance.AddItems( (string)Recv["items"] );
				}

				if( Recv.HasValue("exchange_heros" ) )
				{
					JsonData NewChars = JsonMapper.ToObject( (string)Recv["exchange_heros"] );
					List<int> ResultList = new List<int>();
					for( int i=0; i<NewChars.Count; i++ )
					{
						ResultList.Add( (int)NewChars[i]["heroIndex"] );
					}
					TGScreenTransition.Instance.StartTransition( () => {
						TGWndOpenHelper.Instance.ShowScoutResult10( this.gameObject, ResultList );
						sendReqGacha = false;
					}, false, false );
				}

				// Unlike the single-scout handler, this one does not also set MasterGodStone from
				// userinfo.
				TGMasterInfos.Instance.UpdateUserGoods( JsonMapper.ToObject( (string)Recv["userinfo"] ) );
				
				TGAchievement.Instance.IncreaseValue( TGEnums.AchievementType.HeroSuperGodStoneGacha, 10 );
				
				Refresh();
			}
			else
			{
				sendReqGacha = false;
			}
		}
		else
		{
			sendReqGacha = false;
		}
	}

	/// <summary>
	/// Second hero pool. It is paid from MasterGodStone at Scout.GodStone, shows the seal charge
	/// message when short, and its OK sends scout type Rua.
	/// </summary>
	void OnHeroGacha1Gacha1()
	{
		if( TGMasterInfos.Instance.MasterGodStone < TGEconomyconstsTable.Instance.MainConsts.Scout.GodStone )
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, Localization.Get( "UIMsgChargeSeal" ), TGUIMsg.MsgType.OK );
			return;
		}
		
		TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, string.Format( Localization.Get( "UITextScoutSeal" ), TGEconomyconstsTable.Instance.MainConsts.Scout.GodStone ), TGUIMsg.MsgType.OK_CANCEL, OnScoutSealOK );
	}
	
	void OnScoutSealOK()
	{
		if( sendReqGacha )
			return;
		
		sendReqGacha = true;

		TGWWW.Instance.RequestHttp(new TGScoutHero(TGScoutType.Rua), OnResponseScoutSeal, true );
	}

	/// <summary>
	/// Same flow as OnResponseScoutMandole, but it counts HeroGodStoneGacha and does not set
	/// MasterGodStone after updating goods.
	/// </summary>
	void OnResponseScoutSeal( bool Success, JsonData Recv )
	{
		if( Success )
		{
			bool ret = (bool)Recv[ "ret" ];
			if( ret )
			{
				if( Recv.HasValue("hero" ) )
				{
					TGHeroes.Instance.AddHero( (string)Recv["hero"] );
				}

				if( Recv.HasValue("exchange_hero" ) )
				{
					JsonData NewChar = JsonMapper.ToObject( (string)Recv["exchange_hero"] );
					TGScreenTransition.Instance.StartTransition( () => {
						TGWndOpenHelper.Instance.ShowScoutResult( this.gameObject, (int)NewChar["heroIndex"] );
						sendReqGacha = false;
					}, false, false );
				}

				if( Recv.HasValue("item" ) )
				{
					TGBagage.Instance.AddItem( (string)Recv["item"] );
				}
				
				JsonData resource_infos = JsonMapper.ToObject( (string)Recv["userinfo"] );
				TGMasterInfos.Instance.UpdateUserGoods( resource_infos );
				
				TGAchievement.Instance.IncreaseValue( TGEnums.AchievementType.HeroGodStoneGacha, 1 );

				Refresh();
			}
			else
			{
				sendReqGacha = false;
			}
		}
		else
		{
			sendReqGacha = false;
		}
	}

	/// <summary>
	/// Ten-pull god-stone scout. The required balance is Scout.GodStone times ten, so a price of
	/// 100 needs 1000.
	/// </summary>
	void OnHeroGacha1Gacha10()
	{
		if( TGMasterInfos.Instance.MasterGodStone < TGEconomyconstsTable.Instance.MainConsts.Scout.GodStone*10 )
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, Localization.Get( "UIMsgChargeSeal" ), TGUIMsg.MsgType.OK );
			return;
		}
		
		TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, string.Format( Localization.Get( "UITextScoutSeal10" ), TGEconomyconstsTable.Instance.MainConsts.Scout.GodStone*10 ), TGUIMsg.MsgType.OK_CANCEL, OnScoutSeal10OK );
	}
	
	public void OnScoutSeal10OK()
	{
		if( sendReqGacha )
			return;
		
		sendReqGacha = true;
		
		TGWWW.Instance.RequestHttp(new TGTenScoutHero(TGScoutType.Rua), OnResponseScout10Seal, true );
	}
	
	/// <summary>
	/// Mirror of OnResponseScout10Mandole for the Rua pool, raising HeroGodStoneGacha by 10.
	/// </summary>
	void OnResponseScout10Seal( bool Success, JsonData Recv )
	{
		if( Success )
		{
			bool ret = (bool)Recv[ "ret" ];
			if( ret )
			{
				if( Recv.HasValue("heros" ) )
				{
					TGHeroes.Instance.AddHeroes( (string)Recv["heros"] );
				}

				if( Recv.HasValue("items" ) )
				{
					TGBagage.Instance.AddItems( (string)Recv["items"] );
				}

				if( Recv.HasValue("exchange_heros" ) )
				{
					JsonData NewChars = JsonMapper.ToObject( (string)Recv["exchange_heros"] );
					List<int> ResultList = new List<int>();
					for( int i=0; i<NewChars.Count; i++ )
					{
						ResultList.Add( (int)NewChars[i]["heroIndex"] );
					}
					TGScreenTransition.Instance.StartTransition( () => {
						TGWndOpenHelper.Instance.ShowScoutResult10( this.gameObject, ResultList );
						sendReqGacha = false;
					}, false, false );
				}

				TGMasterInfos.Instance.UpdateUserGoods( JsonMapper.ToObject( (string)Recv["userinfo"] ) );
				
				TGAchievement.Instance.IncreaseValue( TGEnums.AchievementType.HeroGodStoneGacha, 10 );
				
				Refresh();
			}
			else
			{
				sendReqGacha = false;
			}
		}
		else
		{
			sendReqGacha = false;
		}
	}

	/// <summary>
	/// First local pool. It uses the same balance check and confirm text as the first hero pool,
	/// but OK sends BlackPearl. Its reply goes to OnResponseScoutMandole and counts as a
	/// super-god-stone hero gacha.
	/// </summary>
	public void OnLocalGacha0Gacha1()
	{
		if( TGMasterInfos.Instance.MasterSuperGodStone < TGEconomyconstsTable.Instance.MainConsts.Scout.SuperGodStone )
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, Localization.Get( "UIMsgChargeStone" ), TGUIMsg.MsgType.OK );
			return;
		}
		
		TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, string.Format( Localization.Get( "UITextScoutMandole" ), TGEconomyconstsTable.Instance.MainConsts.Scout.SuperGodStone ), TGUIMsg.MsgType.OK_CANCEL, OnScoutBlackPearlOK );
	}
	
	public void OnScoutBlackPearlOK()
	{
		if( sendReqGacha )
			return;
		
		sendReqGacha = true;
		
		TGWWW.Instance.RequestHttp(new TGScoutHero(TGScoutType.BlackPearl), OnResponseScoutMandole, true );
	}

	public void OnLocalGacha0Gacha10()
	{
		if( TGMasterInfos.Instance.MasterSuperGodStone < TGEconomyconstsTable.Instance.MainConsts.Scout.SuperGodStone*10 )
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, Localization.Get( "UIMsgChargeStone" ), TGUIMsg.MsgType.OK );
			return;
		}
		
		TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, string.Format( Localization.Get( "UITextScoutMandole10" ), TGEconomyconstsTable.Instance.MainConsts.Scout.SuperGodStone*10 ), TGUIMsg.MsgType.OK_CANCEL, OnScoutBlackPearl10OK );
	}
	
	public void OnScoutBlackPearl10OK()
	{
		if( sendReqGacha )
			return;
		
		sendReqGacha = true;
		
		TGWWW.Instance.RequestHttp(new TGTenScoutHero(TGScoutType.BlackPearl), OnResponseScout10Mandole, true );
	}

	/// <summary>
	/// Second local pool. It is also priced in super god stones and confirmed with the Mandole
	/// text, and OK sends Brutua.
	/// </summary>
	void OnLocalGacha1Gacha1()
	{
		if( TGMasterInfos.Instance.MasterSuperGodStone < TGEconomyconstsTable.Instance.MainConsts.Scout.SuperGodStone )
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, Localization.Get( "UIMsgChargeStone" ), TGUIMsg.MsgType.OK );
			return;
		}
		
		TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, string.Format( Localization.Get( "UITextScoutMandole" ), TGEconomyconstsTable.Instance.MainConsts.Scout.SuperGodStone ), TGUIMsg.MsgType.OK_CANCEL, OnScoutBrutuaOK );
	}

	public void OnScoutBrutuaOK()
	{
		if( sendReqGacha )
			return;

		sendReqGacha = true;
		
		TGWWW.Instance.RequestHttp(new TGScoutHero(TGScoutType.Brutua), OnResponseScoutMandole, true );
	}

	void OnLocalGacha1Gacha10()
	{
		if( TGMasterInfos.Instance.MasterSuperGodStone < TGEconomyconstsTable.Instance.MainConsts.Scout.SuperGodStone*10 )
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, Localization.Get( "UIMsgChargeStone" ), TGUIMsg.MsgType.OK );
			return;
		}
		
		TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, string.Format( Localization.Get( "UITextScoutMandole10" ), TGEconomyconstsTable.Instance.MainConsts.Scout.SuperGodStone*10 ), TGUIMsg.MsgType.OK_CANCEL, OnScoutBrutua10OK );
	}

	public void OnScoutBrutua10OK()
	{
		if( sendReqGacha )
			return;
		
		sendReqGacha = true;

		TGWWW.Instance.RequestHttp(new TGTenScoutHero(TGScoutType.Brutua), OnResponseScout10Mandole, true );
	}


	//-----------------아이템

	void OnResponseItemSeal( bool Success, JsonData Recv )
	{
		// Single god-stone item pull reply. An item string goes to TGBagage.AddItems and an
		// equipment string to TGEquipments. The result window opens only for equipitem_result, an
		// int passed to ShowItemResult. When item is present, a transition with an empty callback
		// is also started. sendReqGacha is cleared here after processing, whatever ret was, rather
		// than in a transition callback.
		if( Success )
		{
			bool ret = (bool)Recv[ "ret" ];
			if( ret )
			{
				if( Recv.HasValue("item" ) )
				{
					TGBagage.Instance.AddItems( (string)Recv["item"] );
					TGScreenTransition.Instance.StartTransition( () => {
					}, false, false );
				}

				if( Recv.HasValue("equipitem" ) )
				{
					TGEquipments.Instance.AddItem( (string)Recv["equipitem"] );
				}
				
				if( Recv.HasValue("equipitem_result" ) )
				{
					int NewInven = (int)Recv["equipitem_result"];
					TGScreenTransition.Instance.StartTransition( () => {
						TGWndOpenHelper.Instance.ShowItemResult( this.gameObject, NewInven );
					}, false, false );
				}

				JsonData resource_infos = JsonMapper.ToObject( (string)Recv["userinfo"] );
				TGMasterInfos.Instance.UpdateUserGoods( resource_infos );
				
				TGAchievement.Instance.IncreaseValue( TGEnums.AchievementType.ItemGodStoneGacha, 1 );
			}
			sendReqGacha = false;
		}
		else
		{
			sendReqGacha = false;
		}
	}

	/// <summary>
	/// Ten god-stone item pulls. item is parsed, stored, and its first element goes to
	/// ShowItemResult10. If equipitem_results is present, a second transition passes the whole
	/// reply to ShowItemResult10, so one reply can start both. The flag is cleared here whatever
	/// ret was.
	/// </summary>
	void OnResponseItemSeal10( bool Success, JsonData Recv )
	{
		if( Success )
		{
			bool ret = (bool)Recv[ "ret" ];
			if( ret )
			{
				if( Recv.HasValue("item" ) )
				{
					JsonData NewInven = JsonMapper.ToObject( (string)Recv["item"] );
					TGBagage.Instance.AddItems( (string)Recv["item"] );
					TGScreenTransition.Instance.StartTransition( () => {
						TGWndOpenHelper.Instance.ShowItemResult10( this.gameObject, NewInven[0] );
					}, false, false );
				}

				if( Recv.HasValue("equipitems" ) )
				{
					TGEquipments.Instance.AddItems( (string)Recv["equipitems"] );
				}
				
				if( Recv.HasValue("equipitem_results" ) )
				{
					TGScreenTransition.Instance.StartTransition( () => {
						TGWndOpenHelper.Instance.ShowItemResult10( this.gameObject, Recv );
					}, false, false );
				}

				JsonData resource_infos = JsonMapper.ToObject( (string)Recv["userinfo"] );
				TGMasterInfos.Instance.UpdateUserGoods( resource_infos );
				
				TGAchievement.Instance.IncreaseValue( TGEnums.AchievementType.ItemGodStoneGacha, 10 );
			}
			sendReqGacha = false;
		}
		else
		{
			sendReqGacha = false;
		}
	}

	/// <summary>
	/// OK callback for the single god-stone item pull, sending TGItemScoutType.Rua.
	/// </summary>
	void OnItemSealOK()
	{
		if( sendReqGacha )
			return;
		
		sendReqGacha = true;
		
		TGWWW.Instance.RequestHttp(new TGPacketGachaItem(TGItemScoutType.Rua), OnResponseItemSeal, true );
	}

	void OnItemSeal10OK()
	{
		if( sendReqGacha )
			return;
		
		sendReqGacha = true;

		TGWWW.Instance.RequestHttp(new TGPacketTenGachaItem(TGItemScoutType.Rua), OnResponseItemSeal10, true );
	}

	/// <summary>
	/// Item pull entry point. It stores itself in forceAction, then, unless forced, needs room for
	/// one more piece of equipment. With EquipStorageExceed 100 and 100 items held, 100 &lt; 101
	/// opens the extend window and stops. With 99 held, 100 &lt; 100 is false and the pull goes on.
	/// A forced call skips the check once and resets IsForceItemGacha. The balance check against
	/// ItemGacha.GodStone comes after.
	/// </summary>
	void OnItemGacha1Gacha1()
	{
		forceAction = OnItemGacha1Gacha1;
		if (IsForceItemGacha == false)
		{
			if (TGMasterInfos.Instance.EquipStorageExceed < TGEquipments.Instance.ItemDatas.Count + 1)
			{
				TGWndOpenHelper.Instance.ShowExtendWnd(this, "UIExtendEquipGacha", TGUIFullGuidance.ExceedType.Equip);
				return;
			}
		}
		else
		{
			IsForceItemGacha = false;
		}

		if( TGMasterInfos.Instance.MasterGodStone < TGEconomyconstsTable.Instance.MainConsts.ItemGacha.GodStone )
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, Localization.Get( "UIMsgChargeSeal" ), TGUIMsg.MsgType.OK );
			return;
		}
		
		TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, string.Format( Localization.Get( "UITextItemSeal" ), TGEconomyconstsTable.Instance.MainConsts.ItemGacha.GodStone ), TGUIMsg.MsgType.OK_CANCEL, OnItemSealOK );
	}

	/// <summary>
	/// Like the single pull, but it needs room for ten. EquipStorageExceed 100 with 95 items held
	/// gives 100 &lt; 105, so the extend window opens.
	/// </summary>
	void OnItemGacha1Gacha10()
	{
		forceAction = OnItemGacha1Gacha10;
		if (IsForceItemGacha == false)
		{
			if (TGMasterInfos.Instance.EquipStorageExceed < TGEquipments.Instance.ItemDatas.Count + 10)
			{
				TGWndOpenHelper.Instance.ShowExtendWnd(this, "UIExtendEquipGacha", TGUIFullGuidance.ExceedType.Equip);
				return;
			}
		}
		else
		{
			IsForceItemGacha = false;
		}

		if( TGMasterInfos.Instance.MasterGodStone < TGEconomyconstsTable.Instance.MainConsts.ItemGacha.GodStone*10 )
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, Localization.Get( "UIMsgChargeSeal" ), TGUIMsg.MsgType.OK );
			return;
		}
		
		TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, string.Format( Localization.Get( "UITextItemSeal" ), TGEconomyconstsTable.Instance.MainConsts.ItemGacha.GodStone*10 ), TGUIMsg.MsgType.OK_CANCEL, OnItemSeal10OK );
	}


	/// <summary>
	/// Single super-god-stone item pull reply. It takes the same steps as OnResponseItemSeal but
	/// counts ItemSuperGodStoneGacha.
	/// </summary>
	void OnResponseItemMandole( bool Success, JsonData Recv )
	{
		if( Success )
		{
			bool ret = (bool)Recv[ "ret" ];
			if( ret )
			{
				if( Recv.HasValue("item" ) )
				{
					TGBagage.Instance.AddItems( (string)Recv["item"] );
					TGScreenTransition.Instance.StartTransition( () => {
					}, false, false );
				}
				
				if( Recv.HasValue("equipitem" ) )
				{
					TGEquipments.Instance.AddItem( (string)Recv["equipitem"] );
				}
				
				if( Recv.HasValue("equipitem_result" ) )
				{
					int NewInven = (int)Recv["equipitem_result"];
					TGScreenTransition.Instance.StartTransition( () => {
						TGWndOpenHelper.Instance.ShowItemResult( this.gameObject, NewInven );
					}, false, false );
				}

				JsonData resource_infos = JsonMapper.ToObject( (string)Recv["userinfo"] );
				TGMasterInfos.Instance.UpdateUserGoods( resource_infos );
				
				TGAchievement.Instance.IncreaseValue( TGEnums.AchievementType.ItemSuperGodStoneGacha, 1 );
			}
			sendReqGacha = false;
		}
		else
		{
			sendReqGacha = false;
		}
	}
	
	/// <summary>
	/// Ten super-god-stone item pulls. It reads items and equipitems, then always starts one
	/// transition that hands the whole reply to ShowItemResult10, whatever keys the reply holds.
	/// </summary>
	void OnResponseItemMandole10( bool Success, JsonData Recv )
	{
		if( Success )
		{
			bool ret = (bool)Recv[ "ret" ];
			if( ret )
			{
				if( Recv.HasValue("items" ) )
				{
					TGBagage.Instance.AddItems( (string)Recv["items"] );
				}

				if( Recv.HasValue("equipitems" ) )
				{
					TGEquipments.Instance.AddItems( (string)Recv["equipitems"] );
				}
				
				TGScreenTransition.Instance.StartTransition( () => {
					TGWndOpenHelper.Instance.ShowItemResult10( this.gameObject, Recv );
				}, false, false );

				JsonData resource_infos = JsonMapper.ToObject( (string)Recv["userinfo"] );
				TGMasterInfos.Instance.UpdateUserGoods( resource_infos );
				
				TGAchievement.Instance.IncreaseValue( TGEnums.AchievementType.ItemSuperGodStoneGacha, 10 );
			}
			sendReqGacha = false;
		}
		else
		{
			sendReqGacha = false;
		}
	}

	/// <summary>
	/// Free item pull reply. Only equipment is added and shown, goods are updated, and no
	/// achievement is counted.
	/// </summary>
	void OnResponseItemFree( bool Success, JsonData Recv )
	{
		if( Success )
		{
			bool ret = (bool)Recv[ "ret" ];
			if( ret )
			{
				if( Recv.HasValue("equipitem" ) )
				{
					TGEquipments.Instance.AddItem( (string)Recv["equipitem"] );
				}
				
				if( Recv.HasValue("equipitem_result" ) )
				{
					int NewInven = (int)Recv["equipitem_result"];
					TGScreenTransition.Instance.StartTransition( () => {
						TGWndOpenHelper.Instance.ShowItemResult( this.gameObject, NewInven );
					}, false, false );
				}

				JsonData resource_infos = JsonMapper.ToObject( (string)Recv["userinfo"] );
				TGMasterInfos.Instance.UpdateUserGoods( resource_infos );
			}
			sendReqGacha = false;
		}
		else
		{
			sendReqGacha = false;
		}
	}
	
	/// <summary>
	/// OK callback for the single super-god-stone item pull, sending TGItemScoutType.Mandole.
	/// </summary>
	void OnItemMandoleOK()
	{
		if( sendReqGacha )
			return;
		
		sendReqGacha = true;
		
		TGWWW.Instance.RequestHttp(new TGPacketGachaItem(TGItemScoutType.Mandole), OnResponseItemMandole, true );
	}

	void OnItemMandole10OK()
	{
		if( sendReqGacha )
			return;
		
		sendReqGacha = true;
		
		TGWWW.Instance.RequestHttp(new TGPacketTenGachaItem(TGItemScoutType.Mandole), OnResponseItemMandole10, true );
	}

	/// <summary>
	/// First item pool. Storage and forcing logic match OnItemGacha1Gacha1, but it is paid from
	/// MasterSuperGodStone at ItemGacha.SuperGodStone.
	/// </summary>
	void OnItemGacha0Gacha1()
	{
		forceAction = OnItemGacha0Gacha1;
		if (IsForceItemGacha == false)
		{
			if (TGMasterInfos.Instance.EquipStorageExceed < TGEquipments.Instance.ItemDatas.Count + 1)
			{
				TGWndOpenHelper.Instance.ShowExtendWnd(this, "UIExtendEquipGacha", TGUIFullGuidance.ExceedType.Equip);
				return;
			}
		}
		else
		{
			IsForceItemGacha = false;
		}

		if( TGMasterInfos.Instance.MasterSuperGodStone < TGEconomyconstsTable.Instance.MainConsts.ItemGacha.SuperGodStone )
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, Localization.Get( "UIMsgChargeStone" ), TGUIMsg.MsgType.OK );
			return;
		}
		
		TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, string.Format( Localization.Get( "UITextItemMandole" ), TGEconomyconstsTable.Instance.MainConsts.ItemGacha.SuperGodStone ), TGUIMsg.MsgType.OK_CANCEL, OnItemMandoleOK );
	}
	
	/// <summary>
	/// Ten-pull version. It needs storage room for ten and ten times the one-pull super-god-stone
	/// price.
	/// </summary>
	void OnItemGacha0Gacha10()
	{
		forceAction = OnItemGacha0Gacha10;
		if (IsForceItemGacha == false)
		{
			if (TGMasterInfos.Instance.EquipStorageExceed < TGEquipments.Instance.ItemDatas.Count + 10)
			{
				TGWndOpenHelper.Instance.ShowExtendWnd(this, "UIExtendEquipGacha", TGUIFullGuidance.ExceedType.Equip);
				return;
			}
		}
		else
		{
			IsForceItemGacha = false;
		}

		if( TGMasterInfos.Instance.MasterSuperGodStone < TGEconomyconstsTable.Instance.MainConsts.ItemGacha.SuperGodStone * 10)
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, Localization.Get( "UIMsgChargeStone" ), TGUIMsg.MsgType.OK, null );
			return;
		}

		TGWndOpenHelper.Instance.ShowConfirmWnd( string.Empty, string.Format( Localization.Get( "UITextItemMandole" ), TGEconomyconstsTable.Instance.MainConsts.ItemGacha.SuperGodStone*10 ), TGUIMsg.MsgType.OK_CANCEL, OnItemMandole10OK );
	}

	// Gacha notice popup window
	void OnShowGachaNotice()
	{
		// Shows the popup and fills the first UILabel found under it with entry 1 of the notice
		// table.
		GachaNoticePopup.SetActive(true);

		GachaNoticePopup.GetComponentInChildren<UILabel>().text = TGGachanoticeTable.Instance.m_gachanotices[1].TEXT;
	}

	// Gacha notice popup window
	public void OnCloseGachaNotice()
	{
		GachaNoticePopup.SetActive(false);
	}
	
	/// <summary>
	/// After the base class restores the window, this re-activates the root and refreshes the top
	/// bar. Unlike Show, it keeps the current tab.
	/// </summary>
	public override void Restore()
	{
		base.Restore();

		Root.SetActive( true );
		
		Refresh();
	}

	public override void Clear()
	{
		// When TGQualitySelector reports enough memory, the base Clear is skipped entirely.
		if( TGQualitySelector.Instance.HasEnoughMem )	return;

		base.Clear();
	}
	
	public bool IsShow()
	{
		return Root.activeSelf;
	}
	
	/// <summary>
	/// InPrevWindow is not stored. Each Show resets to the event tab and refreshes the top bar.
	/// </summary>
	public void Show( GameObject InPrevWindow )
	{
		base.Show();
		
		Root.SetActive( true );
		
		OnEvent();
		Refresh();
	}
	
	/// <summary>
	/// Turns off the top bar's sub-bar resources before hiding the root.
	/// </summary>
	public override void Hide()
	{
		base.Hide();
		
		TGUITopBar.Instance.UpdateSubBarResources( false );

		Root.SetActive( false );
	}
	
	/// <summary>
	/// Always writes the event tab's title key, whichever tab is active. OnHero, OnLocal and OnItem
	/// set their own keys when chosen.
	/// </summary>
	void Refresh()
	{
		TGUITopBar.Instance.UpdateSubBarResources(true, "UIWndGacha", "UIWndGachaEvent", string.Empty, TGUITopBar.SubType.Type2);
	}
	
	/// <summary>
	/// Back is ignored while a pull is pending or TGGachaProcedure is shown. An open notice popup
	/// is closed first and consumes the press; only otherwise does the window go home.
	/// </summary>
	public override void OnBack()
	{
		if (sendReqGacha || TGGachaProcedure.Instance.IsShow() )	return;

		// Gacha notice popup window
		if (true == GachaNoticePopup.activeSelf)
		{
			GachaNoticePopup.SetActive(false);
			return;
		}

		OnHome();
	}
	
	/// <summary>
	/// Each tab method sets the top bar title key and activates exactly one of the four groups.
	/// </summary>
	public void OnEvent()
	{
		TGUITopBar.Instance.UpdateSubBarResources(true, "UIWndGacha", "UIWndGachaEvent", string.Empty, TGUITopBar.SubType.Type2);
		
		EventList.SetActive( true );
		HeroList.SetActive( false );
		LocalList.SetActive( false );
		ItemList.SetActive( false );
	}

	public void OnHero()
	{
		TGUITopBar.Instance.UpdateSubBarResources(true, "UIWndGacha", "UIwndGachaHero", string.Empty, TGUITopBar.SubType.Type2);
		
		EventList.SetActive( false );
		HeroList.SetActive( true );
		LocalList.SetActive( false );
		ItemList.SetActive( false );
	}

	public void OnLocal()
	{
		TGUITopBar.Instance.UpdateSubBarResources(true, "UIWndGacha", "UIwndGachaLocal", string.Empty, TGUITopBar.SubType.Type2);
		
		EventList.SetActive( false );
		HeroList.SetActive( false );
		LocalList.SetActive( true );
		ItemList.SetActive( false );
	}

	public void OnItem()
	{
		TGUITopBar.Instance.UpdateSubBarResources(true, "UIWndGacha", "UIWndGachaItem", string.Empty, TGUITopBar.SubType.Type2);
		
		EventList.SetActive( false );
		HeroList.SetActive( false );
		LocalList.SetActive( false );
		ItemList.SetActive( true );
	}
	
	/// <summary>
	/// Hero pool info passes an int cast of TGEnums.ScoutType with true. The item pool info methods
	/// below pass TGItemScoutType with false.
	/// </summary>
	public void OnHeroGacha0GachaInfo()
	{
		TGWndOpenHelper.Instance.ShowGachaInfo( (int)TGEnums.ScoutType.Mandole, true );
	}

	/// <summary>
	/// The second hero pool's info uses ScoutType.Seal, while its pull requests use
	/// TGScoutType.Rua.
	/// </summary>
	public void OnHeroGacha1GachaInfo()
	{
		TGWndOpenHelper.Instance.ShowGachaInfo( (int)TGEnums.ScoutType.Seal, true );
	}

	public void OnLocalGacha0GachaInfo()
	{
		TGWndOpenHelper.Instance.ShowGachaInfo( (int)TGEnums.ScoutType.BlackPearl, true );
	}

	public void OnLocalGacha1GachaInfo()
	{
		TGWndOpenHelper.Instance.ShowGachaInfo( (int)TGEnums.ScoutType.Brutua, true );
	}

	public void OnItemGacha0GachaInfo()
	{
		TGWndOpenHelper.Instance.ShowGachaInfo( TGItemScoutType.Mandole, false );
	}
	
	public void OnItemGacha1GachaInfo()
	{
		TGWndOpenHelper.Instance.ShowGachaInfo( TGItemScoutType.Rua, false );
	}

	/// <summary>
	/// Replays the last item-pull handler with the storage check skipped once; this window is the
	/// object handed to ShowExtendWnd. It does nothing until some item-pull handler has stored
	/// itself in forceAction.
	/// </summary>
	public void OnForceItemGacha()
	{
		if (forceAction != null)
		{
			IsForceItemGacha = true;
			forceAction();
		}
	}
}
