/*
 * Promotion screen for the single hero in HeroID. Refresh reads that hero's table row and fills
 * the screen: the gold cost, up to three promotion stages (table indices that share the tens
 * digit), up to three required materials, and a status message. The upgrade button is enabled only
 * when the hero is promotable, at max level, owns every material and has enough gold. OnUpgrade
 * sends a promote request. The response updates gold, the hero and the bag, stores the resulting
 * hero ID, and then a transition opens the result window with that hero's table index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class TGWndHeroPromote : TGWndBase
{
	//! 캐릭터 리소스 크기
	const float						CharacterReosurceSize = 0.027f;

	public GameObject				PromotionRoot;
	private long					HeroID;
	UIButton						BtnUpgrade;
	UILabel							NeedGold;
	UILabel							OwnGold;
	/// <summary>
	/// Three stage slots, tied to "grpHero0" through "grpHero2".
	/// </summary>
	HeroStep[]						HeroSteps = new HeroStep[3];
	PromoteMaterial[]				Materials = new PromoteMaterial[3];
	UILabel							PromoteMessage;
	/// <summary>
	/// Set from the promote response and read by OnGetPromoteResult once the transition finishes.
	/// </summary>
	private long                    NewHeroID = -1;

	public class HeroStep
	{
		public GameObject			StepRoot;
		public UISprite				sprRank;
		public TGCommonSlot			spineHero;
	}

	public class PromoteMaterial
	{
		public GameObject			MaterialRoot;
		public UILabel				MaterialCount;
		public UITexture			MaterialIcon;
		public UISprite				MaterialRank;
		public GameObject            sprDimmed;
	}

	static System.WeakReference		s_Instance = new System.WeakReference(null);
	public static TGWndHeroPromote Instance { get { return (TGWndHeroPromote)s_Instance.Target; } }

	void Awake () 
	{
		s_Instance.Target = this;

		// 오브젝트 가져오기
		PromotionRoot		= TGUtil.GetChild(transform, "root").gameObject;

		// 승급 버튼
		BtnUpgrade			= TGUtil.GetChild(transform, "btn_Upgrade").GetComponent<UIButton>();
		BtnUpgrade.onClick.Add( new EventDelegate(this, "OnUpgrade") );

		// 필요한 골드
		NeedGold			= TGUtil.GetChild(transform, "lbl_NeedsGoldNum").GetComponent<UILabel>();

		// 가지고 있는 골드
		OwnGold				= TGUtil.GetChild(transform, "lbl_OwnGoldNum").GetComponent<UILabel>();

		// 승급할 영웅
		for( int i = 0; i < HeroSteps.Length; i++ )
		{
			HeroSteps[i] = new HeroStep();
			HeroSteps[i].StepRoot			= TGUtil.GetChild(transform, "grpHero" + i).gameObject;
			HeroSteps[i].sprRank			= TGUtil.GetChild(HeroSteps[i].StepRoot.transform, "sprRank").GetComponent<UISprite>();
			HeroSteps[i].spineHero 			= TGUtil.GetChild(HeroSteps[i].StepRoot.transform, "spineHero").GetComponent<TGCommonSlot>();
		}

		// 재료
		for( int i = 0; i < Materials.Length; i++ )
		{
			Materials[i]					= new PromoteMaterial();
			Materials[i].MaterialRoot		= TGUtil.GetChild(transform, "grp_Material" + i).gameObject;
			Materials[i].MaterialCount		= TGUtil.GetChild(Materials[i].MaterialRoot.transform, "lblNum").GetComponent<UILabel>();
			Materials[i].MaterialIcon		= TGUtil.GetChild(Materials[i].MaterialRoot.transform, "spr_Icon").GetComponent<UITexture>();
			Materials[i].MaterialRank		= TGUtil.GetChild(Materials[i].MaterialRoot.transform, "sprRank").GetComponent<UISprite>();
			// "sprDimmed_off" is turned on when the player owns too few of the item, while
			// "sprDimmed" covers a slot that holds no material at all.
			Materials[i].sprDimmed          = TGUtil.GetChild(Materials[i].MaterialRoot.transform, "sprDimmed_off");
		}
		
		// 승급 불가 메세지
		PromoteMessage		= TGUtil.GetChild(transform, "lbl_Msg").GetComponent<UILabel>();

		Hide();
	}

	public void Show( GameObject InPrevWindow, long InTargetID )
	{
		base.Show();
		HeroID = InTargetID;
		PromotionRoot.SetActive(true);
		Refresh();
	}

	public override void Restore()
	{	
		base.Restore();
		PromotionRoot.SetActive(true);
		Refresh();
	}
	
	public override void Hide()
	{
		base.Hide();
		TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false);
		PromotionRoot.SetActive(false);
	}

	public override void OnBack()
	{
		//! 승급 결과가 켜져 있을땐 백 버튼을 막아준다.
		if( TGWndHeroPromoteResult.Instance && TGWndHeroPromoteResult.Instance.IsShow() )
			return;

		base.OnBack();
	}
	private void Refresh() 
	{
		// Update Top Menu Resources
		TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UITextPromote"), string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false);


		// 필요한 골드
		NeedGold.text = TGUtil.GetThousandComma(TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Table.Promoting.PromoteCharge);

		// 가지고 있는 골드
		OwnGold.text = TGUtil.GetThousandComma(TGMasterInfos.Instance.MasterGold);



		// 승급할 영웅
		int number = 3;
		for( int i = 0; i < 3; i++ )
		{
			int HeroTableId = TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Table.Index;
			// For table index 42 the base is 40, so stages 0, 1 and 2 are 41, 42 and 43; if 41 is
			// not promotable, number becomes 1.
			HeroTableId = (HeroTableId / 10) * 10 + i + 1;

			if( i != 0 && !TGCharsTable.Instance.GetCharacter(HeroTableId - 1).Promoting.isPromotable )
			{
				number = i;
				break;
			}
		}

		for( int i = 0; i < number; i++ )
		{
			int HeroTableId		= TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Table.Index;
			HeroTableId			= (HeroTableId / 10) * 10 + i + 1;
			// Only the shown stages are loaded, and each stage loads in its own coroutine.
			StartCoroutine(LoadHero(HeroTableId, i));
		}

		// grpHero0 is never switched here; only the later stages and their arrows follow number.
		if( number == 1 )
		{
			TGUtil.GetChild(transform, "grpHero1").SetActive(false);
			TGUtil.GetChild(transform, "sprArrowRight1").SetActive(false);
			TGUtil.GetChild(transform, "grpHero2").SetActive(false);
			TGUtil.GetChild(transform, "sprArrowRight2").SetActive(false);
		}
		else if( number == 2 )
		{
			TGUtil.GetChild(transform, "grpHero1").SetActive(true);
			TGUtil.GetChild(transform, "sprArrowRight1").SetActive(true);
			TGUtil.GetChild(transform, "grpHero2").SetActive(false);
			TGUtil.GetChild(transform, "sprArrowRight2").SetActive(false);
		}
		else
		{
			TGUtil.GetChild(transform, "grpHero1").SetActive(true);
			TGUtil.GetChild(transform, "sprArrowRight1").SetActive(true);
			TGUtil.GetChild(transform, "grpHero2").SetActive(true);
			TGUtil.GetChild(transform, "sprArrowRight2").SetActive(true);
		}




		// 승급 재료
		TGCharsTable.Character Char		= TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Table;

		// index counts only materials whose item exists in the items table, so a skipped entry
		// takes up no slot.
		int index = 0;
		for( int i = 0; i < Char.Promoting.ReqItems.Items.Count; i++ )
		{
			TGItemsTable.Item ItemTable = TGItemsTable.Instance.GetItem(Char.Promoting.ReqItems.Items[i].Value);
			if(ItemTable == null)
				continue;

			TGUtil.GetChild(Materials[index].MaterialRoot.transform, "sprDimmed").SetActive(false);
			Materials[index].MaterialIcon.mainTexture	= TGUtil.GetCommonItemIconTexture(ItemTable.Icon);
			Materials[index].MaterialRank.spriteName	= TGUtil.GetRankIcon(ItemTable.Rarity);
			Materials[index].MaterialCount.text			= Char.Promoting.ReqItems.Items[i].Count.ToString();
			Materials[index].sprDimmed.SetActive(!TGBagage.Instance.HasItem(Char.Promoting.ReqItems.Items[i].Value, Char.Promoting.ReqItems.Items[i].Count));
			// Set replaces any earlier click handler, so repeated refreshes don't pile up
			// handlers; each handler captures that pass's own ItemTable.
			EventDelegate.Set( Materials[index].MaterialRoot.GetComponent<UIButton>().onClick, delegate() 
			{  
				WndSceneTransitionStart(new TGScreenTransition.TransitionCallBack( delegate()
				{
					Hide();
					TGWndOpenHelper.Instance.ShowBagageItemDetail(Instance.gameObject, ItemTable);
				}));
			});
			index++;
		}

		// Slots left over after the materials are dimmed and lose their click handler.
		for( int i = index; i < Materials.Length; i++ )
		{
			TGUtil.GetChild(Materials[i].MaterialRoot.transform, "sprDimmed").SetActive(true);
			Materials[i].MaterialRoot.GetComponent<UIButton>().onClick.Clear();
		}

		// 승급 불가 메세지
		PromoteMessage.text = string.Empty;
		// Message order: "not promotable" stands alone; otherwise the level and material shortages
		// are joined by ", "; gold is checked only when no message has been written yet.
		if(!TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Table.Promoting.isPromotable)
		{
			PromoteMessage.text = TGColors.StrNegative + Localization.Get("UIImpossiblePromote");
		}
		else
		{
			// 레벨 부족
			if(TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Level < TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Table.MaxLv)
			{
				PromoteMessage.text = TGColors.StrNegative + string.Format(Localization.Get("UINeedMinLevel"), " Lv." + TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Table.MaxLv.ToString());
			}

			// 재료 부족
			for( int i = 0 ; i < Char.Promoting.ReqItems.Items.Count; i++ )
			{
				if(!TGBagage.Instance.HasItem(Char.Promoting.ReqItems.Items[i].Value, Char.Promoting.ReqItems.Items[i].Count))
				{
					if(PromoteMessage.text != string.Empty)
					{
						PromoteMessage.text += ", ";
					}
					PromoteMessage.text += TGColors.StrNegative + Localization.Get("UINeedMaterial");
					// A material shortage is reported only once, however many items are short.
					break;
				}
			}
		}

		// 골드 부족
		if(PromoteMessage.text == string.Empty)
		{
			if(TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Table.Promoting.PromoteCharge > TGMasterInfos.Instance.MasterGold)
			{
				PromoteMessage.text = TGColors.StrNegative + Localization.Get("UILackGold");
				BtnUpgrade.isEnabled = false;
			}
			else
			{
				PromoteMessage.text = TGColors.StrPositive + Localization.Get("UIPossiblePromote");
				BtnUpgrade.isEnabled = true;
			}
		}
		else
		{
			BtnUpgrade.isEnabled = false;
		}
	}

	IEnumerator LoadHero( int HeroIndex, int i )
	{
		HeroSteps[i].sprRank.spriteName	= TGUtil.GetRankIcon(TGCharsTable.Instance.GetCharacter(HeroIndex).Rarity);
		// The second argument is true for stages above the hero's current table index. The scale
		// is set only after SetCharacter finishes, because it needs CharacterObject.
		yield return StartCoroutine(HeroSteps[i].spineHero.SetCharacter(new TGCharacterInfo(HeroIndex, 0, 0, 0, 0, 0, 0, 0, 0, null, true), (HeroIndex > TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Table.Index)));

		// 리소스 사이즈 업데이트
		TGCharprefabsTable.CharPrefab CharacterPrefab		= TGHeroes.Instance.GetHero(HeroID).CharacterInfo.CharacterPrefab;
		GameObject CharRoot									= TGUtil.GetChild(HeroSteps[i].spineHero.CharacterObject.transform ,"root");
		// Every stage is scaled using the current hero's prefab pivots, not those of the stage
		// being shown.
		CharRoot.transform.localScale						= new Vector3(CharacterReosurceSize * CharacterPrefab.Pivots.Scale.x, CharacterReosurceSize * CharacterPrefab.Pivots.Scale.y, CharacterReosurceSize);
	}

	void OnUpgrade()
	{
		// Taps are ignored during a transition, and gold is checked again here; the wait ring
		// stays up until the response hides it.
		if (TGScreenTransition.Instance != null && TGScreenTransition.Instance.IsShow()) { return; }

		if(TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Table.Promoting.PromoteCharge > TGMasterInfos.Instance.MasterGold)
		{
			return;
		}

		TGWWW.Instance.RequestHttp(new TGPacketPromoting(HeroID, TGHeroes.Instance.GetHero(HeroID).CharacterInfo.Table.Index),OnResponsePromoting);
		TGWaitRing.Instance.Show();
	}

	void OnResponsePromoting( bool Success, JsonData RecvJsonData )
	{
		if( Success )
		{
			// A reply with the "error" command only hides the wait ring.
			if((string)RecvJsonData["cmd"] == "error")
			{
				TGWaitRing.Instance.Hide();
				return;
			}

			bool ret = (bool)RecvJsonData["ret"];
			if( ret == true )
			{
				TGMasterInfos.Instance.MasterGold	= (int)RecvJsonData["gold"];
					
				// 영웅 리스트에 등록
				JsonData	PromoteHeroJsonData	= JsonMapper.ToObject((string)RecvJsonData["hero"]);
                TGHeroes.Instance.UpdateHero((string)RecvJsonData["hero"]);
				
				// 아이템 추가/삭제
				TGBagage.Instance.UpdateItems((string)RecvJsonData["update_item"]);	// 먼저 추가를 해서 삭제될 경우에 빈 슬롯이 맨뒤로 가지 않도록 한다.
				TGBagage.Instance.RemoveItems((string)RecvJsonData["delete_item"]);

				NewHeroID = (long)PromoteHeroJsonData["hero_id"];

				TGScreenTransition.Instance.StartTransition(new TGScreenTransition.TransitionCallBack(OnGetPromoteResult), false);
				TGAchievement.Instance.IncreaseValue(TGEnums.AchievementType.HeroPromote, 1);
			}
		}
		// Reached on every path, including a false ret, which leaves the screen as it was; on
		// success the transition has already been started.
		TGWaitRing.Instance.Hide();
	}

	void OnGetPromoteResult()
	{
		Hide();

		// The result window gets the table index of the promoted hero, looked up by NewHeroID.
		TGWndOpenHelper.Instance.ShowHeroPromoteResult(gameObject, TGHeroes.Instance.GetHero(NewHeroID).CharacterInfo.Table.Index);
	}
}
