/*
 * Drives a stage-detail window that shows one stage's cost, rewards, star achievements, monsters
 * and lootable items, and leads on to team editing or support selection. ShowStage is the entry
 * point: it shows the window, fills every widget through SetStage, and opens the basic-info tab.
 * SetStage reads the stage tables and the player's saved stage record, then rebuilds the monster
 * and item grids from hidden template objects through the nested MonsterInfoPrefab and
 * ItemInfoPrefab wrappers. Awake must run first, because every widget reference used later is
 * looked up there by child name. Hide, Restore and OnClose toggle the same root object and keep
 * the top bar's stage title in step with it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TGUIWndStageInfo : TGWndBase 
{
	/// <summary>
	/// Root of the visible content; IsShown, Hide, Restore and OnClose all read or toggle it.
	/// </summary>
	GameObject DungeonInfoRoot;

	[NonSerialized]
	[HideInInspector]
	public GameObject OkButton;
	GameObject BackButton;

	/// <summary>
	/// Stage index from the last SetStage call; Restore and OnEnterSupportGo reuse it after the
	/// window comes back or hands off.
	/// </summary>
	int StageIndex;

	UILabel LabelStageName;
	UILabel LabelStamina;
	UISprite SpriteStamina;
	UILabel LabelDifficulty;
	UILabel LabelLevel;
	UILabel LabelBattle;

	UIButton BtnBasicInfo;
	UIButton BtnMonster;
	UIButton BtnItem;
	UIButton BtnFormationEdit;
	UIButton BtnSupport;
	GameObject BtnBasicInfoMark;
	GameObject BtnMonsterInfoMark;
	GameObject BtnItemInfoMark;

	Transform GrpMain;
	UILabel DifficultyLevel;
	UILabel NeedPointTitle;
	UILabel NeedPointNum;
	UILabel GoldNum;
	UILabel ExpNum;
	TGItemSelSlot RewardItem;
	UISprite SpecialGetImg;
	UILabel RewardItemName;

	Transform WndBasicInfo;
	/// <summary>
	/// The five arrays below each hold three entries, one per star achievement or clear reward,
	/// filled in matching order in Awake.
	/// </summary>
	UISprite[] Stars;
	UILabel[] StarsDesc;
	TGItemSelSlot[] RewardItems;
	UILabel[] RewardItemsName;
	UISprite[] GetImg;

	Transform WndMonster;
	GameObject TabMonster;
	/// <summary>
	/// Template objects cloned once per grid row in SetStage.
	/// </summary>
	GameObject DefaultMonsterPrefab;
	UIGrid MonsterGrid;

	Transform WndItem;
	GameObject TabItem;
	GameObject DefaultItemPrefab;
	UIGrid ItemGrid;

	GameObject PrevWindow;

	/// <summary>
	/// Wrappers for the rows currently in each grid; SetStage clears them together with the grid
	/// children so the two stay in step.
	/// </summary>
	List<MonsterInfoPrefab> MonsterPrefabList = new List<MonsterInfoPrefab>();
	List<ItemInfoPrefab> ItemPrefabList = new List<ItemInfoPrefab>();

	/// <summary>
	/// A weak reference, so the static Instance does not keep the window alive; Instance returns
	/// null before Awake or after the object is collected.
	/// </summary>
	static System.WeakReference s_Instance = new System.WeakReference (null);
	
	public bool IsShown 
	{ 
		get 
		{ 
			return DungeonInfoRoot.activeSelf;
		} 
	}
	
	/// <summary>
	/// Registers the instance and caches every widget by its child name, so a renamed child in the
	/// scene hierarchy breaks this lookup.
	/// </summary>
	void Awake()
	{
		s_Instance.Target = this;
		
		DungeonInfoRoot     = TGUtil.GetChild(transform, "root");
		DungeonInfoRoot.SetActive(true);

		BtnBasicInfo		= TGUtil.GetChild(transform, "Btn_Tab_01").GetComponent<UIButton>();
		BtnMonster			= TGUtil.GetChild(transform, "Btn_Tab_02").GetComponent<UIButton>();
		BtnItem				= TGUtil.GetChild(transform, "Btn_Tab_03").GetComponent<UIButton>();
		BtnFormationEdit	= TGUtil.GetChild(transform, "btn_FormationEdit").GetComponent<UIButton>();
		BtnSupport			= TGUtil.GetChild(transform, "btn_Support").GetComponent<UIButton>();
		BtnBasicInfoMark	= TGUtil.GetChild(BtnBasicInfo.transform, "ItemBox_Tab");
		BtnMonsterInfoMark	= TGUtil.GetChild(BtnMonster.transform, "ItemBox_Tab");
		BtnItemInfoMark		= TGUtil.GetChild(BtnItem.transform, "ItemBox_Tab");

		// Each tab button calls ActiveWnd with its own tab; the last two buttons start a screen
		// transition away from this window.
		EventDelegate.Set (BtnBasicInfo.onClick, 
			                delegate()
							{
								ActiveWnd(TabWndType.BasicInfo);
							} );
		EventDelegate.Set (BtnMonster.onClick, 
			                delegate()
							{
								ActiveWnd(TabWndType.Monster);
							} );
		EventDelegate.Set (BtnItem.onClick, 
			                delegate()
							{
								ActiveWnd(TabWndType.Item);
							} );
		EventDelegate.Set (BtnFormationEdit.onClick, 
			                delegate()
							{
								OnEnterFormationEdit();
							} );
		EventDelegate.Set (BtnSupport.onClick, 
							delegate()
							{
								OnEnterSupport();
							} );

		GrpMain = TGUtil.GetChild(transform, "Main").transform;
		DifficultyLevel		= TGUtil.GetChild(GrpMain, "lbl_DifficultyLevel").GetComponent<UILabel>();
		NeedPointTitle		= TGUtil.GetChild(GrpMain, "lbl_NeedPointTitle").GetComponent<UILabel>();
		NeedPointNum		= TGUtil.GetChild(GrpMain, "lbl_NeedPointNum").GetComponent<UILabel>();
		GoldNum				= TGUtil.GetChild(GrpMain, "lbl_GoldNum").GetComponent<UILabel>();
		ExpNum				= TGUtil.GetChild(GrpMain, "lbl_ExpNum").GetComponent<UILabel>();
		RewardItem			= TGUtil.GetChild(GrpMain, "RewardItemRoot").GetComponentInChildren<TGItemSelSlot>();
		// Points the reward slots back at this window's game object.
		RewardItem.TargetObj= gameObject;
		SpecialGetImg		= TGUtil.GetChild(GrpMain, "GetImg").GetComponent<UISprite>();
		RewardItemName		= TGUtil.GetChild(RewardItem.transform, "lblStat").GetComponent<UILabel>();

		WndBasicInfo        = TGUtil.GetChild(transform, "Wnd_01_BasicINFO").transform;

		Stars               = new UISprite[3];
		GetImg				= new UISprite[3];
		StarsDesc           = new UILabel[3];
		RewardItems         = new TGItemSelSlot[3];
		RewardItemsName     = new UILabel[3];

		// Children are named with suffixes 1 to 3, so index i looks up name i+1; the name label
		// and got-mark are siblings of the slot under its parent.
		for( int i=0; i<3; ++i )
		{
			Stars[i]			= TGUtil.GetChild(WndBasicInfo.transform, "Star" + (i+1).ToString()).GetComponent<UISprite>();
			StarsDesc[i]		= TGUtil.GetChild(WndBasicInfo.transform, "lbl_StarsDesc" + (i+1).ToString()).GetComponentInChildren<UILabel>();
			RewardItems[i]		= TGUtil.GetChild(WndBasicInfo.transform, "RewardItems" + (i+1).ToString()).GetComponentInChildren<TGItemSelSlot>();
			RewardItems[i].TargetObj	= gameObject;
			RewardItemsName[i]	= TGUtil.GetChild(RewardItems[i].transform.parent.transform, "lblStat").GetComponent<UILabel>();
			GetImg[i]			= TGUtil.GetChild(RewardItems[i].transform.parent.transform, "GetImg").GetComponent<UISprite>();
		}

		WndMonster          = TGUtil.GetChild(transform, "Wnd_02_Monster").transform;
		DefaultMonsterPrefab= TGUtil.GetChild(WndMonster, "DefaultPrefab_Monster_info");
		MonsterGrid         = TGUtil.GetChild(WndMonster, "Grid").GetComponent<UIGrid>();

		WndItem             = TGUtil.GetChild(transform, "Wnd_03_Item").transform;
		DefaultItemPrefab   = TGUtil.GetChild(WndItem, "DefaultPrefab_Item_info");
		ItemGrid            = TGUtil.GetChild(WndItem, "Grid").GetComponent<UIGrid>();

		// Closes a reward-item window if one is already alive when this window is created.
		if( TGUIWndStageRewardItem.Instance != null)
		{
			TGUIWndStageRewardItem.Instance.OnClose();
		}
	}

	public override void OnHome()
	{
		base.OnHome();
	}

	/// <summary>
	/// Clears the top bar's stage title before hiding the root and stops scene effects, the same
	/// steps as Hide in a different order.
	/// </summary>
	public void OnClose()
	{
		TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false);
        DungeonInfoRoot.SetActive(false);
		TGSceneEffectManager.Instance.Stop();
	}

	/// <summary>
	/// Skips the base cleanup when the quality selector reports enough memory.
	/// </summary>
	public override void Clear()
	{
		if( TGQualitySelector.Instance.HasEnoughMem == true )
		{
			return;
		}
		
		base.Clear();
	}

	/// <summary>
	/// Brings the window back after another window used Hide; the top bar title comes from
	/// StageIndex, so SetStage must have run before.
	/// </summary>
	public override void Restore()
	{
		TGScreenTransition.Instance.EndTransition(null, false, false);
		DungeonInfoRoot.SetActive(true);

		TGUITopBar.Instance.UpdateSubBarResources(true, TGStagesTable.Instance.GetStageName(StageIndex), " ", string.Empty, TGUITopBar.SubType.Type1, false, false);
	}

	public override void Hide()
	{
		DungeonInfoRoot.SetActive(false);

		TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false);
		TGSceneEffectManager.Instance.Stop();
	}

	void TextInit ()
	{
		BtnFormationEdit.GetComponentInChildren<UILabel> ().text = Localization.Get ("UIEditteam");
		BtnSupport.GetComponentInChildren<UILabel> ().text = Localization.Get ("UIBattleReady");
	}

	/// <summary>
	/// Entry point: ends any running transition, asks the user manager for followers and
	/// recommended follows with no callback, shows the window, then fills it and opens the
	/// basic-info tab.
	/// </summary>
	public void ShowStage(GameObject InPrevWindow, int InDungeonID, int InStageID)
	{
		TGScreenTransition.Instance.EndTransition(null, false, false);

		PrevWindow = InPrevWindow;

		TGUserManager.Instance.ReqOnGetFollowers(null);
		TGUserManager.Instance.ReqOnGetRecommenedFollows(null);

		// PrevWindow and the transition end are set again after Show, before TextInit and SetStage
		// fill the widgets.
		Show ();

		PrevWindow = InPrevWindow;
		TGScreenTransition.Instance.EndTransition(null, false, false);
		TextInit ();

		SetStage ( InDungeonID, InStageID );
		DungeonInfoRoot.SetActive(true);

		ActiveWnd(TabWndType.BasicInfo);
	}

	/// <summary>
	/// Fills every panel from the stage table entry and the player's record for this stage;
	/// player_info may be null when no record exists, which the reward and star code handles.
	/// </summary>
	void SetStage(int InDungeonID, int InStageIndex)
	{
		StageIndex					= InStageIndex;

		TGStagesTable.Stage stage_info		= TGStagesTable.Instance.GetStage ( InStageIndex );
		TGStageInfos.TGStageInfo player_info= TGStageInfos.Instance.GetStageInfo ( InStageIndex );

		TGUITopBar.Instance.UpdateSubBarResources(true, TGStagesTable.Instance.GetStageName(StageIndex), " ", string.Empty, TGUITopBar.SubType.Type1, false, false);

		// A stage with a positive APoint shows its AP cost; every other stage shows BPoint under
		// the BP title instead.
		if( stage_info.APoint > 0 )
		{
			NeedPointTitle.text = Localization.Get ("UINeedAP");
			
			int need_point = stage_info.APoint;
			
			TGDungeonsTable.Dungeon dungeon_info = TGDungeonsTable.Instance.GetDungeon ( InDungeonID );
			if( dungeon_info != null )
			{
				// AttachField 200 is checked against the Field1 AP event and 400 against Field2;
				// any other value, or a missing dungeon, keeps the full cost.
				if( dungeon_info.AttachField == 200 )
				{
					if( TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Field1, TGEnums.TimeEventType.AP) == true )
					{
						// Halved and rounded up, so a cost of 5 becomes 3 (2.5 ceiled) and 1 stays
						// 1.
						need_point = Mathf.CeilToInt((float)need_point * 0.5f);
					}
				}
				else if( dungeon_info.AttachField == 400 )
				{
					if( TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Field2, TGEnums.TimeEventType.AP) == true )
					{
						need_point = Mathf.CeilToInt((float)need_point * 0.5f);
					}
				}
			}

			NeedPointNum.text = need_point.ToString ();
		}
		else
		{
			// Same halving rule as the AP branch, but checked against the BP event type.
			int need_point = stage_info.BPoint;
			
			TGDungeonsTable.Dungeon dungeon_info = TGDungeonsTable.Instance.GetDungeon ( InDungeonID );
			if( dungeon_info != null )
			{
				if( dungeon_info.AttachField == 200 )
				{
					if( TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Field1, TGEnums.TimeEventType.BP) == true )
					{
						need_point = Mathf.CeilToInt((float)need_point * 0.5f);
					}
				}
				else if( dungeon_info.AttachField == 400 )
				{
					if( TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Field2, TGEnums.TimeEventType.BP) == true )
					{
						need_point = Mathf.CeilToInt((float)need_point * 0.5f);
					}
				}
			}
			
			NeedPointTitle.text = Localization.Get ("UINeedBP");
			NeedPointNum.text = need_point.ToString ();
		}
		DifficultyLevel.text= stage_info.Difficulty.ToString ();
		GoldNum.text        = "" + stage_info.Gold.ToString ();
		ExpNum.text         = stage_info.Exp.ToString ();

		//////////////////////////////////////////////////////////////////////////
		// 스페셜 전리품을 표시한다. 
		//////////////////////////////////////////////////////////////////////////
		bool is_have_special = false;
		// is_have_special stays false when there is no special loot, its type is unknown, or the
		// table lookup fails; the block after this hides the slot in all those cases.
		if( stage_info.SpecialLoot != null )
		{
			// A Hero reward is shown as a character; every other type is turned into an item entry
			// before display.
			if( stage_info.SpecialLoot.Type == TGEnums.LoginRewardType.Hero )
			{
				TGCharsTable.Character char_info = TGCharsTable.Instance.GetCharacter( stage_info.SpecialLoot.Value );
				if( char_info != null )
				{
					is_have_special = true;

					RewardItem.transform.parent.gameObject.SetActive(true);
					RewardItem.SetCharacter( char_info );
					RewardItemName.text = Localization.Get ( char_info.NameSID );
					SpecialGetImg.gameObject.SetActive( player_info != null && player_info.IsGetReward );
				}
			}
			else
			{
				TGItemsTable.Item			item_info	= null;
				if( stage_info.SpecialLoot.Type == TGEnums.LoginRewardType.Item )
				{
					item_info = TGItemsTable.Instance.GetItem ( stage_info.SpecialLoot.Value );
				}
				else if( stage_info.SpecialLoot.Type == TGEnums.LoginRewardType.Gold )
				{
					// Gold, SuperGodStone and GodStone rewards are drawn as the fixed item entries
					// 1, 3 and 4, ignoring SpecialLoot.Value.
					item_info = TGItemsTable.Instance.GetItem ( 1 );
				}
				else if( stage_info.SpecialLoot.Type == TGEnums.LoginRewardType.SuperGodStone )
				{
					item_info = TGItemsTable.Instance.GetItem ( 3 );
				}
				else if( stage_info.SpecialLoot.Type == TGEnums.LoginRewardType.GodStone )
				{
					item_info = TGItemsTable.Instance.GetItem ( 4 );
				}
				
				if( item_info != null )
				{
					is_have_special = true;
					RewardItem.transform.parent.gameObject.SetActive(true);
					// The count text is shown only when Count is above zero; otherwise the slot
					// shows no number.
					RewardItem.SetInfoByTable(item_info, false
						                         , false, false, 0
						                         , stage_info.SpecialLoot.Count > 0 ? stage_info.SpecialLoot.Count.ToString() : string.Empty );
					RewardItemName.text = Localization.Get ( item_info.NameSID );
					// The got-mark needs both a player record and a claimed reward.
					SpecialGetImg.gameObject.SetActive( player_info != null && player_info.IsGetReward );
				}
			}
		}
		if( is_have_special == false )
		{
			RewardItem.transform.parent.gameObject.SetActive(false);
			RewardItemName.text = string.Empty;
			SpecialGetImg.gameObject.SetActive(false);
		}
		// Fills the three clear-reward slots with the same type mapping as the special loot; a
		// slot whose lookup gives nothing is neither filled nor hidden, so it keeps its earlier
		// state.
		for( int i=0; i<3; ++i )
		{
			if( stage_info.ClearLoots[i].Type == TGEnums.LoginRewardType.Hero )
			{
				TGCharsTable.Character char_info = TGCharsTable.Instance.GetCharacter( stage_info.ClearLoots[i].Value );
				if( char_info != null )
				{
					RewardItems[i].SetCharacter( char_info );
					RewardItemsName[i].text = Localization.Get ( char_info.NameSID );
					RewardItems[i].gameObject.SetActive(true);
					RewardItemsName[i].gameObject.SetActive(true);
				}
			}
			else
			{
				TGItemsTable.Item			item_info	= null;
				if( stage_info.ClearLoots[i].Type == TGEnums.LoginRewardType.Item )
				{
					item_info = TGItemsTable.Instance.GetItem ( stage_info.ClearLoots[i].Value );
				}
				else if( stage_info.ClearLoots[i].Type == TGEnums.LoginRewardType.Gold )
				{
					item_info = TGItemsTable.Instance.GetItem ( 1 );
				}
				else if( stage_info.ClearLoots[i].Type == TGEnums.LoginRewardType.SuperGodStone )
				{
					item_info = TGItemsTable.Instance.GetItem ( 3 );
				}
				else if( stage_info.ClearLoots[i].Type == TGEnums.LoginRewardType.GodStone )
				{
					item_info = TGItemsTable.Instance.GetItem ( 4 );
				}
				
				if( item_info != null )
				{
					// This assignment comes after the special-loot visibility check, so it has no
					// effect on that slot.
					is_have_special = true;
					RewardItems[i].SetInfoByTable(item_info, false
					                             , false, false, 0
					                             , stage_info.ClearLoots[i].Count > 0 ? stage_info.ClearLoots[i].Count.ToString() : string.Empty );
					RewardItemsName[i].text = Localization.Get ( item_info.NameSID );
					RewardItems[i].gameObject.SetActive(true);
					RewardItemsName[i].gameObject.SetActive(true);
				}
			}
		}

		// Old rows are destroyed and their wrappers dropped before rebuilding, so showing a second
		// stage does not append to the first one's list.
		NGUITools.DestroyChildren ( MonsterGrid.transform );
		MonsterPrefabList.Clear();
		
		Dictionary<int, TGStagesTable.StageMonsterInfo> monsters = TGStagesTable.Instance.GetMonsters ( stage_info.Index );
		Dictionary<int, TGStagesTable.StageMonsterInfo>.Enumerator enumerator = monsters.GetEnumerator ();
		while( enumerator.MoveNext () == true )
		{
			TGStagesTable.StageMonsterInfo monster_info = enumerator.Current.Value;
			
			// Each row is a clone of the template, parented to the grid with unit scale and zero
			// local position; the grid lays the rows out after the loop.
			TGCharprefabsTable.CharPrefab char_prefab = monster_info.CharInfo.CharacterPrefab;
			
			GameObject go = Instantiate ( DefaultMonsterPrefab ).gameObject;
			go.transform.parent	= MonsterGrid.transform;
			go.transform.localScale	= Vector3.one;
			go.transform.localPosition 	= Vector3.zero;
			
			// Multipliers default to 1; at most one of them takes ColInfo.ADJ, chosen by comparing
			// StatType to the enum member's name as a string.
			float hp_add	= 1.0f;
			float atk_add	= 1.0f;
			float def_add	= 1.0f;
			
			if( monster_info.ColInfo.StatType == TGEnums.StatTypes.HP.ToString () )
			{
				hp_add	= monster_info.ColInfo.ADJ;
			}
			else if( monster_info.ColInfo.StatType == TGEnums.StatTypes.ATK.ToString () )
			{
				atk_add	= monster_info.ColInfo.ADJ;
			}
			else if( monster_info.ColInfo.StatType == TGEnums.StatTypes.DEF.ToString () )
			{
				def_add	= monster_info.ColInfo.ADJ;
			}
			
			// Each shown stat is base value times AIAdj times its multiplier, cut to an integer;
			// for example HP 1000, AIAdj 1.2 and ADJ 1.5 gives 1800, while ATK with multiplier 1
			// at 500 gives 600.
			MonsterPrefabList.Add ( new MonsterInfoPrefab ( go
			                                          , monster_info.CharInfo.Table.NameSID
			                                          , char_prefab.IconSquare
			                                          , monster_info.CharInfo.Table.Job
			                                          , monster_info.CharInfo.Table.Stats.ATTR
			                                          , ((int)((float)(monster_info.CharInfo.HP)*monster_info.AIAdj*hp_add)).ToString()
			                                          , ((int)((float)(monster_info.CharInfo.ATK)*monster_info.AIAdj*atk_add)).ToString()
			                                          , ((int)((float)(monster_info.CharInfo.DEF)*monster_info.AIAdj*def_add)).ToString() ) );
		}
		
		// Reposition lays out the rows now, and repositionNow asks the grid to lay out again on
		// its next update.
		MonsterGrid.Reposition ();
		MonsterGrid.repositionNow = true;
		
		NGUITools.DestroyChildren ( ItemGrid.transform );
		ItemPrefabList.Clear();
		
		// Purifiable characters are added first, then lootable items, so characters always lead
		// the item grid; character icons are sized 110 and item icons 90.
		for (int i = 0; i < stage_info.Purifiables.Purifiables.Count; i++) 
		{
			TGCharsTable.Character			char_info	= TGCharsTable.Instance.GetCharacter ( stage_info.Purifiables.Purifiables[i] );

			GameObject go = Instantiate ( DefaultItemPrefab ).gameObject;
			go.transform.parent	= ItemGrid.transform;
			go.transform.localScale	= Vector3.one;
			go.transform.localPosition 	= Vector3.zero;

			ItemPrefabList.Add ( new ItemInfoPrefab( go
			                                        , Localization.Get ( char_info.NameSID )
			                                        , TGUtil.GetCharacterIconTexture(char_info)
			                                        , Localization.Get("UIDescGetHero")
			                                        , char_info.Rarity ) );
			TGUtil.GetChild (go.transform, "texImg").GetComponent<UITexture>().width = 110;
			TGUtil.GetChild (go.transform, "texImg").GetComponent<UITexture>().height= 110;
		}
		
		for (int i = 0; i < stage_info.LootableItems.Items.Count; i++) 
		{
			TGItemsTable.Item				item_info	= TGItemsTable.Instance.GetItem ( stage_info.LootableItems.Items[i] );
			
			GameObject go = Instantiate ( DefaultItemPrefab ).gameObject;
			go.transform.parent	= ItemGrid.transform;
			go.transform.localScale	= Vector3.one;
			go.transform.localPosition 	= Vector3.zero;
			
			ItemPrefabList.Add ( new ItemInfoPrefab( go
			                                        , Localization.Get ( item_info.NameSID )
			                                        , TGUtil.GetCommonItemIconTexture(item_info.Icon)
			                                        , item_info.Desc.ToString()
			                                        , item_info.Rarity ) );
			TGUtil.GetChild (go.transform, "texImg").GetComponent<UITexture>().width = 90;
			TGUtil.GetChild (go.transform, "texImg").GetComponent<UITexture>().height= 90;
		}

		ItemGrid.Reposition ();
		ItemGrid.repositionNow = true;
		
		// Without a player record all three stars read as not achieved; otherwise the first three
		// bits of the saved achievement array are used.
		BitArray bits = null;
		if( player_info == null )
		{
			bits = new BitArray(3);
			bits.SetAll (false);
		}
		else
		{
			bits = player_info.Achivement;
		}
		
		for (int i = 0; i < 3; i++) 
		{
			// A set bit shows the achieved sprite and the got-mark; a clear bit shows the other
			// sprite and hides the mark.
			if( bits[i] == true )
			{
				Stars[i].spriteName = "UI_Icon_achievement_1";
				GetImg[i].gameObject.SetActive(true);
			}
			else
			{
				Stars[i].spriteName = "UI_Icon_achievement_2";
				GetImg[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Used only by ActiveWnd to pick which panel and tab mark are visible.
	/// </summary>
	enum TabWndType
	{
		BasicInfo	= 0,
		Monster,
		Item
	}

	/// <summary>
	/// Turns on exactly one panel and one tab mark, the pair that matches wndtype, and turns the
	/// other two off.
	/// </summary>
	void ActiveWnd( TabWndType wndtype )
	{
		WndBasicInfo.gameObject.SetActive( TabWndType.BasicInfo == wndtype);
		WndMonster.gameObject.SetActive( TabWndType.Monster == wndtype );
		WndItem.gameObject.SetActive( TabWndType.Item == wndtype );

		BtnBasicInfoMark.SetActive( TabWndType.BasicInfo == wndtype );
		BtnMonsterInfoMark.SetActive( TabWndType.Monster == wndtype );
		BtnItemInfoMark.SetActive( TabWndType.Item == wndtype );


		// The Monster and Item tabs refresh the grid's collider and reset the scroll view, which
		// must be a component on the grid's parent object.
		if( wndtype == TabWndType.Monster )
		{
			NGUITools.UpdateWidgetCollider(MonsterGrid.gameObject);
			MonsterGrid.transform.parent.GetComponent<UIScrollView>().ResetPosition();
		}
		if( wndtype == TabWndType.Item )
		{
			NGUITools.UpdateWidgetCollider(ItemGrid.gameObject);
			ItemGrid.transform.parent.GetComponent<UIScrollView>().ResetPosition();
		}
	}

	// Go to the battle support select window
	public void OnEnterSupport()
	{
		// The transition calls OnEnterSupportGo when it finishes, and that method leaves this
		// window.
		WndSceneTransitionStart(new TGScreenTransition.TransitionCallBack(OnEnterSupportGo));
	}
	public void OnEnterSupportGo()
	{
		Hide();
		// Passes StageIndex on, along with this game object as the window that opened the friend
		// selection.
		TGWndOpenHelper.Instance.ShowFriendSelect(this.gameObject, TGWndBattleSupportSelect.FriendInfoMode.BattleSelect, StageIndex);
	}

	// Formation cultivate scene go button handler
	public void OnEnterFormationEdit()
	{
		// Same pattern as OnEnterSupport: after the transition, ShowMakeTeam hides this window and
		// opens the team editor.
		WndSceneTransitionStart(new TGScreenTransition.TransitionCallBack(ShowMakeTeam));
	}

    private void ShowMakeTeam()
    {
        Hide();
        TGWndOpenHelper.Instance.ShowMakeTeam(this.gameObject, TGWndMakeTeam.MakeTemMode.Normal);
    }
	
	public static TGUIWndStageInfo Instance { get { return (TGUIWndStageInfo)s_Instance.Target; } }
	
	/// <summary>
	/// Binds one monster row: the constructor activates the cloned object, finds its widgets by
	/// child name and writes the name, icons and stat text once.
	/// </summary>
	public class MonsterInfoPrefab
	{
		public MonsterInfoPrefab( GameObject Obj
		                          , string name
		                          , string mainimg
		                          , int classtype
		                          , TGEnums.AttrTypes attr
		                          , string hpnum
		                          , string atknum
		                          , string defnum
		                          )
		{
			Obj.gameObject.SetActive(true);
			lbl_Name = TGUtil.GetChild(Obj.transform, "lbl_text").GetComponent<UILabel> ();
			spr_MainImg = TGUtil.GetChild(Obj.transform, "spr_MainImg").GetComponent<UITexture> ();
			spr_Attribute = TGUtil.GetChild(Obj.transform, "Mon_job_back").GetComponent<UISprite> ();
			spr_ClassType = TGUtil.GetChild(Obj.transform, "Mon_job_Icon").GetComponent<UISprite> ();
			lbl_HPTitle = TGUtil.GetChild(Obj.transform, "lbl_text_HP").GetComponent<UILabel> ();
			lbl_HPNum = TGUtil.GetChild(Obj.transform, "lbl_text_HPNum").GetComponent<UILabel> ();
			lbl_ATKTitle = TGUtil.GetChild(Obj.transform, "lbl_text_ATK").GetComponent<UILabel> ();
			lbl_ATKNum = TGUtil.GetChild(Obj.transform, "lbl_text_ATKNum").GetComponent<UILabel> ();
			lbl_DEFTitle = TGUtil.GetChild(Obj.transform, "lbl_text_DEF").GetComponent<UILabel> ();
			lbl_DEFNum = TGUtil.GetChild(Obj.transform, "lbl_text_DEFNum").GetComponent<UILabel> ();

			string name_str = Localization.Get( name );
			// Cuts the localized name at its first '(' when that bracket is not the first
			// character, so "Goblin (Elite)" becomes "Goblin " with a trailing space; a name with
			// no bracket, or one starting with '(', is kept whole.
			lbl_Name.text = name_str.IndexOf ("(") > 0 ? name_str.Substring(0, name_str.IndexOf ("(") ) : name_str;
			spr_MainImg.mainTexture = TGUtil.GetCharacterIconTexture ( mainimg );
			spr_ClassType.spriteName = TGUtil.GetJobIcon( classtype );
			spr_Attribute.spriteName = TGUtil.GetAttrIcon( attr );
			lbl_HPTitle.text = Localization.Get ("StatHP");
			lbl_HPNum.text = hpnum;
			lbl_ATKTitle.text = Localization.Get ("StatAtk");
			lbl_ATKNum.text = atknum;
			lbl_DEFTitle.text = Localization.Get ("StatDef");
			lbl_DEFNum.text = defnum;
		}
		
		UILabel lbl_Name;
		UITexture spr_MainImg;
		UISprite spr_ClassType;
		UISprite spr_Attribute;
		UILabel lbl_HPTitle;
		UILabel lbl_HPNum;
		UILabel lbl_ATKTitle;
		UILabel lbl_ATKNum;
		UILabel lbl_DEFTitle;
		UILabel lbl_DEFNum;
	};
	
/// <summary>
/// Binds one item-grid row the same way; the caller passes an already localized name and a ready
/// texture, and sizes the image after construction.
/// </summary>
public class ItemInfoPrefab
	{
		public ItemInfoPrefab( GameObject Obj
			                  , string name
			                  , Texture texture
			                  , string desc
			                  , int rarity
		                  )
		{
			Obj.gameObject.SetActive(true);
			lbl_Name = TGUtil.GetChild(Obj.transform, "lbl_text").GetComponent<UILabel> ();
			spr_MainImg = TGUtil.GetChild(Obj.transform, "texImg").GetComponent<UITexture> ();
			lbl_Desc = TGUtil.GetChild(Obj.transform, "lbl_Desc").GetComponent<UILabel> ();
			sprRank = TGUtil.GetChild(Obj.transform, "sprRank").GetComponent<UISprite>();

			lbl_Name.text = name;
			spr_MainImg.mainTexture = texture;
			lbl_Desc.text = desc;
			// Rarity picks the rank frame sprite through TGUtil.GetRankIcon.
			sprRank.spriteName = TGUtil.GetRankIcon(rarity);
		}
		
		UILabel lbl_Name;
		UITexture spr_MainImg;
		UILabel lbl_Desc;
		UISprite sprRank;
	};
}
