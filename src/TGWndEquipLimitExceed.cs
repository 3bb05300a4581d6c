/*
 * Shows one equipment item's limit-exceed screen: the item slot, a current and a next-step stat
 * panel, the single required material with its owned count, and an upgrade button. The button is
 * enabled only when enough material is owned and the upgrade cap is not reached. Show stores the
 * target equipment ID, and Refresh rebuilds the whole screen from TGEquipments, TGBagage and the
 * item tables by that ID. Pressing the first button sends an upgrade packet; the response updates
 * bag, equipment and achievement data, shows a short result display and refreshes. Tapping the
 * material icon hides this window and opens the material's detail view after a scene transition.
 */
using UnityEngine;
using System.Collections;

public class TGWndEquipLimitExceed : TGWndBase
{
	private const int MaxEquipStatCnt = 4;

	/// <summary>
	/// Weak reference, so the static accessor does not keep the window object alive; Instance
	/// returns null until Awake has stored a target.
	/// </summary>
	private static System.WeakReference	s_Instance = new System.WeakReference( null );
	public static		TGWndEquipLimitExceed		Instance
	{
		get { return ( TGWndEquipLimitExceed )s_Instance.Target; }
	}
	
	public GameObject Root;
    /// <summary>
    /// ID of the equipment being upgraded; set by Show and read by Refresh, ShowMaterialCallBack
    /// and the upgrade request.
    /// </summary>
    private long EquipID = 0;
    
	//슬롯관련
	private UIButton BtnLimitExceed1;
	private UIButton BtnLimitExceed2;

    public TGItemSelSlot EquipSlot;
    
	
    public class PromoteMaterial 
        {
		    public GameObject MaterialRoot;
		    public UILabel MaterialCount;
		    public UITexture MaterialIcon;
		    public UISprite MaterialRank;
	    }
	
    public class LimitExceedButton
    {
        public GameObject ButtonRoot;
        public UILabel LblButton;
        public UILabel LblButtonError;
        public UITexture SprButton;
    }

	/// <summary>
	/// Both arrays get two entries in Awake, but Refresh only fills index 0 and hides index 1.
	/// </summary>
	private PromoteMaterial[] Materials		= new PromoteMaterial[2];
    private LimitExceedButton[] Buttons = new LimitExceedButton[2];

	private	UILabel				LimitExceedMessage;

	private void    Awake()
	{
        // Registered first so that Instance already resolves for any code reached from the rest of
        // Awake.
        s_Instance.Target = this;

		//--------------------------------
		Root					= TGUtil.GetChild(transform, "root");

		//승급 버튼
		BtnLimitExceed1			= TGUtil.GetChild(transform, "btn_NeedsNum1").GetComponent< UIButton >();
		BtnLimitExceed1.onClick.Add( new EventDelegate(this, "OnLimitExceed1") );

		BtnLimitExceed2			= TGUtil.GetChild(transform, "btn_NeedsNum2").GetComponent< UIButton >();
        
        //장비 객체
        EquipSlot   = TGUtil.GetChild(transform, "UIWiz_ItemEquip").GetComponent<TGItemSelSlot>();


		//재료 객체
		for (int i = 0; i < 2; ++i)			//재료 개수
		{
			Materials[i]					= new PromoteMaterial();
			Materials[i].MaterialRoot	    = TGUtil.GetChild(transform, "grpOwnItem" + (i + 1));				//재료 정보
			Materials[i].MaterialCount		= TGUtil.GetChild(Materials[i].MaterialRoot.transform, "lblNum").GetComponent< UILabel >();				//재료 보유 개수
			Materials[i].MaterialIcon		= TGUtil.GetChild(Materials[i].MaterialRoot.transform, "sprItemIcon2").GetComponent< UITexture >();
			Materials[i].MaterialRank		= TGUtil.GetChild(Materials[i].MaterialRoot.transform, "sprRank").GetComponent< UISprite >();
		}

		//버튼 객체
		for (int i = 0; i < 2; ++i)	
		{
            Buttons[i] = new LimitExceedButton();
            Buttons[i].ButtonRoot = TGUtil.GetChild(transform, "btn_NeedsNum" + (i + 1));
            Buttons[i].LblButton = TGUtil.GetChild(Buttons[i].ButtonRoot.transform, "lbl_Text").GetComponent<UILabel>();				//버튼 텍스트
            Buttons[i].LblButtonError = TGUtil.GetChild(Buttons[i].ButtonRoot.transform, "lbl_TextUILimitExceedNO").GetComponent<UILabel>();                //버튼 텍스트
            Buttons[i].SprButton		= TGUtil.GetChild(Buttons[i].ButtonRoot.transform, "sprIcon").GetComponent< UITexture >();			//버튼 재료의 ICON
		}

        LimitExceedMessage		= TGUtil.GetChild(transform, "lbl_Msg").GetComponent< UILabel >();			//업그레이드 설명

        //hide
        Hide();
    }

    /// <summary>
    /// EquipID must be stored before Refresh, because Refresh looks the item up by it.
    /// </summary>
    public void Show( GameObject InPrevWindow, long InTargetID )
    {
        EquipID = InTargetID;

        Root.SetActive( true );
        Refresh();

        base.Show();
    }

    /// <summary>
    /// Runs when coming back to this window, so Refresh reloads material counts and stats from the
    /// current data.
    /// </summary>
    public override void Restore()
    {
        base.Restore();
        Root.SetActive( true );
        Refresh();
    }

    public override void Hide()
    {
        base.Hide();
        Root.SetActive( false );
    }

    private void Refresh()
    {
        TGUITopBar.Instance.UpdateSubBarResources( true,
			Localization.Get("UIEquipLimitExceed"), 
			string.Empty,
			string.Empty, 
			TGUITopBar.SubType.Type1,
			false,
			false);

        // The same item data feeds the slot and both stat panels; grp_Before shows the present
        // state and grp_After previews one more upgrade step.
        TGEquipments.TGEquipmentData ItemT = TGEquipments.Instance.GetItem(EquipID);
        EquipSlot.SetEquipmentInfo(ItemT, false, false, false);
        StatInfoSet(ItemT, "grp_Before");
        StatInfoSet(ItemT, "grp_After", false);

		// 필요 재료 설정
		int NeedLimitMaterialIndex1 = 0;
        //오너 아이템 개수
		int NeedLimitMatOwnCount1 = 0;
		//필요 재료 개수
		int NeedLimitMatReqCount = 0;

        
        Materials[0].MaterialRoot.SetActive(true);
        // Only one required material is used: its item index comes from ReqItems.Value, and the
        // needed amount comes from ReqItems.Count below.
        NeedLimitMaterialIndex1 = ItemT.ItemTable.Upgrade.ReqItems.Value;

        NeedLimitMatOwnCount1 = TGBagage.Instance.GetItemCount(NeedLimitMaterialIndex1);		//오너 재료 AssetNumber
        Materials[0].MaterialCount.text = NeedLimitMatOwnCount1.ToString() + Localization.Get("UICount");						//개수 출력
        Materials[0].MaterialIcon.mainTexture = TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(NeedLimitMaterialIndex1).Icon);		//재료 아이콘 갱신
        Materials[0].MaterialRank.spriteName = TGUtil.GetRankIcon(TGItemsTable.Instance.GetItem(NeedLimitMaterialIndex1).Rarity);		//재료 Rank 갱신

        //재료 ICON 연결
        EventDelegate.Set(Materials[0].MaterialRoot.GetComponent<UIButton>().onClick, () => { WndSceneTransitionStart(ShowMaterialCallBack); });



		//버튼 표시
        Buttons[0].ButtonRoot.SetActive(true);
		NeedLimitMatReqCount = ItemT.ItemTable.Upgrade.ReqItems.Count;
        Buttons[0].LblButton.text = Localization.Get("UINeedMatCount") + " : " +  NeedLimitMatReqCount + Localization.Get("UICount");
        Buttons[0].SprButton.mainTexture = TGUtil.GetCommonItemIconTexture(TGItemsTable.Instance.GetItem(ItemT.ItemTable.Upgrade.ReqItems.Value).Icon);
        Buttons[0].SprButton.gameObject.SetActive(true);
		
        Materials[1].MaterialRoot.SetActive(false);
        Buttons[1].ButtonRoot.SetActive(false);        

        // Moves the button label's parent to x = 0 while keeping its current y.
        Buttons[0].LblButton.transform.parent.localPosition = new Vector3(0, Buttons[0].LblButton.parent.transform.localPosition.y, 0);
        
        // The disabled state is set first as the default; the owned-count check below enables only
        // the first button, and the cap check after it can override both results.
        LimitExceedMessage.text = TGColors.StrNegative + Localization.Get("UILimitExceedNO");
        BtnLimitExceed1.isEnabled = false;
        BtnLimitExceed2.isEnabled = false;

        Buttons[0].LblButton.gameObject.SetActive(true);
        Buttons[0].LblButtonError.gameObject.SetActive(false);

        // Example: owning 3 with 5 required keeps the material dimmed and the button disabled;
        // owning 5 or more undims it and enables the first button.
        if (NeedLimitMatOwnCount1 >= NeedLimitMatReqCount)
        {
            TGUtil.GetChild(Materials[0].MaterialRoot.transform, "sprDimmed").SetActive(false);

            LimitExceedMessage.text = TGColors.StrPositive + Localization.Get("UILimitExceedOK");
            BtnLimitExceed1.isEnabled = true;
        }
        else
        {
			TGUtil.GetChild(Materials[0].MaterialRoot.transform, "sprDimmed").SetActive(true);

			LimitExceedMessage.text = TGColors.StrNegative + Localization.Get("UINeedMaterialLimit");
        }

        // True once Upgrade has reached MaxCount: with MaxCount 5 and Upgrade 5, 5 - 5 - 1 = -1.
        // The after panel is then blanked and both buttons are disabled, whatever the material
        // check above decided.
        if ((TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.MaxCount - ItemT.Upgrade) - 1 < 0)
        {
            TGUtil.GetChild(transform, "grp_After", "Texts").SetActive(false);

            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_TotalLv").GetComponent<UILabel>().text = "";
            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_TotalLvNum").GetComponent<UILabel>().text = "";
            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lbl_LimitNum").GetComponent<UILabel>().text = TGColors.StrNegative + Localization.Get("UILimitExceedNO");

            Buttons[0].LblButton.text = "UILimitExceedNO";		//버튼 텍스트
            Buttons[1].LblButton.text = "UILimitExceedNO";

            LimitExceedMessage.text = TGColors.StrNegative + Localization.Get("UILimitExceedNO");
            Buttons[0].SprButton.gameObject.SetActive(false);

            BtnLimitExceed1.isEnabled = false;
            BtnLimitExceed2.isEnabled = false;

            TGUtil.GetChild(TGUtil.GetChild(transform, "grp_After").transform, "lblItemStat").GetComponent<UILabel>().text = "";

            //하단 버튼
            Buttons[0].LblButton.gameObject.SetActive(false);
            Buttons[0].LblButtonError.gameObject.SetActive(true);
        }
    }

	/// <summary>
	/// Runs after the transition started from the material icon; it hides this window and opens the
	/// detail of the same material Refresh shows, passing this window's object as the one to come
	/// back to.
	/// </summary>
	private void ShowMaterialCallBack()
	{
		Hide();

		// 아이템
		TGEquipments.TGEquipmentData	ItemT	= TGEquipments.Instance.GetItem( EquipID );
		TGWndOpenHelper.Instance.ShowBagageItemDetail( Instance.gameObject, TGItemsTable.Instance.GetItem( ItemT.ItemTable.Upgrade.ReqItems.Value ) );
	}

	/// <summary>
	/// Fills the stat group named ParentName. With isBefore true it shows the current and maximum
	/// level; with false it previews the next step on a new copy of the data, so ItemT's own
	/// Upgrade value is not changed.
	/// </summary>
	private void StatInfoSet(TGEquipments.TGEquipmentData ItemT, string ParentName, bool isBefore = true)
	{
		int maxlevelup = TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.LevelUp;
		int maxcount = TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.MaxCount;

		int oldLevel = ItemT.Level;
		int oldOver = ItemT.Upgrade;
		// Maximum level grows by LevelUp per step from a base of 30: with LevelUp 10 and Upgrade
		// 2, the before panel shows 50 and the after panel 60.
		int maxLevel = oldOver * maxlevelup + 30;

		TGEquipments.TGEquipmentData	tempItemT = new TGEquipments.TGEquipmentData(ItemT);

		if(isBefore == false)
		{
			// Clamped to MaxCount, so the preview step never goes past the cap.
			tempItemT.Upgrade = Mathf.Clamp(ItemT.Upgrade + 1, 0, maxcount);
			maxLevel = maxLevel + maxlevelup;
		}

		TGUtil.GetChild(transform, ParentName, "Texts").SetActive(true);

		if(isBefore)
		{
			TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_NowLv").GetComponent<UILabel>().text = Localization.Get("UIPresent") + " LV";					//현재 레벨
			TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_NowLvNum").GetComponent<UILabel>().text = oldLevel.ToString();
		}

		TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_TotalLv").GetComponent<UILabel>().text = Localization.Get("UIMaximum") + " LV";					//최대 레벨
		TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_TotalLvNum").GetComponent<UILabel>().text = (isBefore ? "" : TGColors.StrPositive) + maxLevel.ToString();

		UILabel lblitemval = TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lblItemStat").GetComponent<UILabel>();
		// The text helpers receive the original ItemT, not the preview copy, together with
		// !isBefore.
		lblitemval.text = TGUtil.GetEquipItemValueString(ItemT, !isBefore);

		UILabel lblitemInfo = TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lblStatinfo").GetComponent<UILabel>();
		lblitemInfo.text = TGUtil.GetEquipItemInfoString(ItemT, !isBefore);

		UILabel lblAdditem = TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lblAddStat").GetComponent<UILabel>();
		lblAdditem.text = TGUtil.GetEquipAddInfoString(ItemT, !isBefore);

		// Remaining steps are counted on the preview copy: with MaxCount 5 and Upgrade 3, the
		// before panel shows 2 left and the after panel 1; once the count reaches 5 the limit
		// message is shown instead.
		if(TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.MaxCount <= tempItemT.Upgrade)
		{
			TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_LimitNum").GetComponent<UILabel>().text = TGColors.StrNegative +  Localization.Get("UILimitExceedNO");
		}
		else
		{
			TGUtil.GetChild(TGUtil.GetChild(transform, ParentName).transform, "lbl_LimitNum").GetComponent<UILabel>().text = TGColors.StrSky + Localization.Get("UILeaveLimitExcCnt") + "\n" + (maxcount - tempItemT.Upgrade).ToString() + Localization.Get("UICycle");			//남은 한계돌파 Cycle
		}
    }

	//---------------------------------------------------------------
	private void OnLimitExceed1()
	{
		// Taps during a screen transition are ignored, so no request is sent while windows are
		// switching.
		if( TGScreenTransition.Instance != null && TGScreenTransition.Instance.IsShow() )
		{
			return;
		}
		
		TGWWW.Instance.RequestHttp( new TGPacketUpgradeEquipItem( EquipID ), OnResponseLimitExceed1, false );
        // The wait ring shown here is hidden on every response path, either directly or at the end
        // of ShowResultProcedure.
        TGWaitRing.Instance.Show(string.Empty, false);
    }
	

	
	private void OnResponseLimitExceed1( bool Success, LitJson.JsonData RecvJsonData )
	{
		// A failed request and an error command both skip to hiding the wait ring with no local
		// data change.
		if( Success == true && ( string )RecvJsonData[ "cmd" ] != "error" )
		{
			// A false ret leaves bag and equipment data untouched and only hides the wait ring.
			bool	ret	= ( bool )RecvJsonData[ "ret" ];
			if( ret == true )
			{
				// 재료 삭제
                TGBagage.Instance.RemoveItems((string)RecvJsonData["deleted_items"]);
				// 성공. 아이템 갱신 (승급시도 성공)
                TGBagage.Instance.UpdateItems((string)RecvJsonData["updated_items"]);

				/// 장비 갱신
                TGEquipments.Instance.UpgradeEquip((string)RecvJsonData["equipitem"]);

				// Bag and equipment data have already been updated from the response here, before
				// Refresh reads them again after the result display.
				TGAchievement.Instance.IncreaseValue( TGEnums.AchievementType.ItemUpgrade, 1 );
				
                // Unity's bool operator on this is false once the window is destroyed; in that
                // case, or when the window is inactive, no coroutine can run, so the wait ring is
                // hidden directly.
                if (this && isActiveAndEnabled)
					StartCoroutine( ShowResultProcedure(2 ));
				else
					TGWaitRing.Instance.Hide();
			}
			else
			{
				TGWaitRing.Instance.Hide();
			}
		}
		else
		{
			// 실패
			TGWaitRing.Instance.Hide();
		}
	}
	
	/// <summary>
	/// Shows ResultRoot for 1.8 seconds, then hides the wait ring and refreshes so the screen
	/// reflects the upgraded equipment and the new material counts.
	/// </summary>
	IEnumerator ShowResultProcedure( int useItem)
	{
		TGUtil.GetChild(transform, "ResultRoot").gameObject.SetActive( true );
		
		yield return TGUtil.GetWaitForSeconds( 1.8f );
		
		TGUtil.GetChild(transform, "ResultRoot").gameObject.SetActive( false );

		TGWaitRing.Instance.Hide();

		/// 갱신
		Refresh();
	}
}
