/*
 * Shows the pre-battle information panel for one stage: its gold and experience rewards, its
 * difficulty, the action or battle point cost, the monsters it fields and the heroes and items it
 * can yield. A caller passes its own window plus a dungeon and stage index to ShowStage, which
 * fills everything through SetStage and opens the monster tab; the tab buttons then switch panes
 * through ActiveWnd. OnBack, OnHome and OnClose check the stored previous window and cancel the
 * current field event when it carries a TGFieldCharacter. The support and formation buttons hide
 * this panel behind a screen transition and open the next window with this one as its return
 * target.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TGUIWndEventDungeonInfo : TGWndBase
{
	//================================================================
	// variables
	//================================================================

	enum TabWndType
	{
		/// <summary>
		/// Monster and Item are the two tabs; ActiveWnd shows only the pane and tab mark matching
		/// the chosen value.
		/// </summary>
		Monster,
		Item
	}

	/// <summary>
	/// Root of the visible panel; its active state is what IsShown reports, and Hide, OnClose and
	/// Restore toggle it rather than the window object itself.
	/// </summary>
	private GameObject DungeonInfoRoot;

	/// <summary>
	/// Filled by SetStage from the stage table and read back by the cost, reward and grid code in
	/// the same call.
	/// </summary>
	[System.NonSerialized][HideInInspector]
	public TGStagesTable.Stage Stage;

	[System.NonSerialized][HideInInspector]
	public TGStageInfos.TGStageInfo stageInfo;

	/// <summary>
	/// Set by SetStage and read again later by Restore for the top bar title and by
	/// OnEnterSupportGo for the friend select window.
	/// </summary>
	[System.NonSerialized][HideInInspector]
	public int StageIndex;

	/// <summary>
	/// Used by SetStage to look up the dungeon whose AttachField decides which time event can halve
	/// the cost.
	/// </summary>
	[System.NonSerialized][HideInInspector]
	public int DungeonID;

	private UILabel LabelStageName;
	private UILabel LabelStamina;
	private UISprite SpriteStamina;
	private UILabel LabelDifficulty;
	private UILabel LabelLevel;
	private UILabel LabelBattle;

	private UIButton BtnBasicInfo;
	private UIButton BtnMonster;
	private UIButton BtnItem;
	private UIButton BtnFormationEdit;
	private UIButton BtnSupport;

	private GameObject BtnMonsterInfoMark;
	private GameObject BtnItemInfoMark;

	private UILabel GoldNum;
	private UILabel ExpNum;

	private Transform GrpMain;
	private UILabel DifficultyLevel;
	private UILabel NeedPointTitle;
	private UILabel NeedPointNum;
	private UILabel RewardItemName;


	private Transform WndBasicInfo;

	private Transform WndMonster;
	private GameObject TabMonster;
	/// <summary>
	/// Wrappers for the monster cards built by SetStage; the list is cleared together with the
	/// grid's children, so each call starts empty.
	/// </summary>
	private List<MonsterInfoPrefab> MonsterPrefabList = new List<MonsterInfoPrefab>();
	/// <summary>
	/// Template cloned once per monster by SetStage; MonsterInfoPrefab activates each clone.
	/// </summary>
	private GameObject DefaultMonsterPrefab;
	private UIGrid MonsterGrid;
	
	private Transform WndItem;
	private GameObject TabItem;
	private List<ItemInfoPrefab> ItemPrefabList = new List<ItemInfoPrefab>();
	private GameObject DefaultItemPrefab;
	private UIGrid ItemGrid;
	

	/// <summary>
	/// Window that opened this one; ShowStage must set it before OnBack, OnHome or OnClose run,
	/// since all three call GetComponent on it.
	/// </summary>
	private GameObject PrevWindow;

	/// <summary>
	/// Binds one cloned monster card: the constructor activates the clone, finds its child widgets
	/// by name and writes the name, icon, class and attribute sprites and the three stat strings,
	/// which the caller formats beforehand.
	/// </summary>
	public class MonsterInfoPrefab
	{
		private UILabel  lbl_Name;
		private UITexture spr_MainImg;
		private UISprite spr_ClassType;
		private UISprite spr_Attribute;
		private UILabel lbl_HPTitle;
		private UILabel lbl_HPNum;
		private UILabel lbl_ATKTitle;
		private UILabel lbl_ATKNum;
		private UILabel lbl_DEFTitle;
		private UILabel lbl_DEFNum;

		public MonsterInfoPrefab(GameObject Obj, string name, string mainimg, int classtype, TGEnums.AttrTypes attr, string hpnum, string atknum, string defnum)
		{
			Obj.gameObject.SetActive(true);
			lbl_Name = TGUtil.GetChild(Obj.transform, "lbl_text").GetComponent<UILabel>();
			spr_MainImg = TGUtil.GetChild(Obj.transform, "spr_MainImg").GetComponent<UITexture>();
			spr_Attribute = TGUtil.GetChild(Obj.transform, "Mon_job_back").GetComponent<UISprite>();
			spr_ClassType = TGUtil.GetChild(Obj.transform, "Mon_job_Icon").GetComponent<UISprite>();
			lbl_HPTitle = TGUtil.GetChild(Obj.transform, "lbl_text_HP").GetComponent<UILabel>();
			lbl_HPNum = TGUtil.GetChild(Obj.transform, "lbl_text_HPNum").GetComponent<UILabel>();
			lbl_ATKTitle = TGUtil.GetChild(Obj.transform, "lbl_text_ATK").GetComponent<UILabel>();
			lbl_ATKNum = TGUtil.GetChild(Obj.transform, "lbl_text_ATKNum").GetComponent<UILabel>();
			lbl_DEFTitle = TGUtil.GetChild(Obj.transform, "lbl_text_DEF").GetComponent<UILabel>();
			lbl_DEFNum = TGUtil.GetChild(Obj.transform, "lbl_text_DEFNum").GetComponent<UILabel>();

			string tempName = Localization.Get(name);
			
			// Cuts the localized name at the first '(' when that is not the first character, so
			// "Slime (Boss)" shows as "Slime "; a name starting with '(' or without one is kept
			// whole.
			lbl_Name.text = tempName.IndexOf("(") > 0 ? tempName.Substring(0, tempName.IndexOf("(")) : tempName;
			spr_MainImg.mainTexture = TGUtil.GetCharacterIconTexture(mainimg);
			spr_ClassType.spriteName = TGUtil.GetJobIcon(classtype);
			spr_Attribute.spriteName = TGUtil.GetAttrIcon(attr);

			lbl_HPTitle.text = Localization.Get("StatHP");
			lbl_HPNum.text = hpnum;
			lbl_ATKTitle.text = Localization.Get("StatAtk");
			lbl_ATKNum.text = atknum;
			lbl_DEFTitle.text = Localization.Get("StatDef");
			lbl_DEFNum.text = defnum;
		}
	}

	/// <summary>
	/// Binds one cloned reward card; SetStage passes an already localized name and description, and
	/// the rank sprite is chosen from the rarity.
	/// </summary>
	public class ItemInfoPrefab
	{
		private UILabel  lbl_Name;
		private UITexture spr_MainImg;
		private UILabel lbl_Desc;
		private UISprite sprRank;

		public ItemInfoPrefab(GameObject Obj, string name, Texture texture, string desc, int rarity)
		{
			Obj.gameObject.SetActive(true);
			lbl_Name = TGUtil.GetChild(Obj.transform, "lbl_text").GetComponent<UILabel>();
			spr_MainImg = TGUtil.GetChild(Obj.transform, "texImg").GetComponent<UITexture>();
			lbl_Desc = TGUtil.GetChild(Obj.transform, "lbl_Desc").GetComponent<UILabel>();
			sprRank = TGUtil.GetChild(Obj.transform, "sprRank").GetComponent<UISprite>();

			lbl_Name.text = name;
			spr_MainImg.mainTexture = texture;
			lbl_Desc.text = desc;
			sprRank.spriteName = TGUtil.GetRankIcon(rarity);
		}
	}

	//===========================================================
	// <T>optimize static instance.</T>
	//===========================================================
	private static WeakReference s_Instance = new WeakReference(null);
	/// <summary>
	/// Held through a WeakReference set in Awake, so Instance is null before any Awake and after
	/// this window has been garbage-collected.
	/// </summary>
	public static TGUIWndEventDungeonInfo Instance { get { return (TGUIWndEventDungeonInfo)s_Instance.Target; } }
	public bool IsShown
	{
		get { return DungeonInfoRoot.activeSelf; }
	}

	//================================================================
	// functions
	//================================================================
	private void Awake()
	{
		// optimize static instance.
		s_Instance.Target = this;

		DungeonInfoRoot = TGUtil.GetChild(transform, "root");
		// Forced active here, so IsShown is true right after the window loads.
		DungeonInfoRoot.SetActive(true);

		BtnMonster = TGUtil.GetChild(transform, "Btn_Tab_01").GetComponent<UIButton>();
		BtnItem = TGUtil.GetChild(transform, "Btn_Tab_02").GetComponent<UIButton>();
		BtnFormationEdit = TGUtil.GetChild(transform, "btn_FormationEdit").GetComponent<UIButton>();
		BtnSupport = TGUtil.GetChild(transform, "btn_Support").GetComponent<UIButton>();

		// EventDelegate.Set replaces any existing click handlers, so each button runs only the
		// handler wired here.
		EventDelegate.Set(BtnMonster.onClick, new EventDelegate.Callback( () => { ActiveWnd(TabWndType.Monster); } ));
		EventDelegate.Set(BtnItem.onClick, new EventDelegate.Callback( () => { ActiveWnd(TabWndType.Item); } ));
		EventDelegate.Set(BtnFormationEdit.onClick, new EventDelegate.Callback( () => { OnEnterFormationEdit(); } ));
		EventDelegate.Set(BtnSupport.onClick, new EventDelegate.Callback( () => { OnEnterSupport(); } ));

		// Highlight marks inside each tab button; ActiveWnd turns on only the one for the open
		// tab.
		BtnMonsterInfoMark = TGUtil.GetChild(BtnMonster.transform, "ItemBox_Tab");
		BtnItemInfoMark = TGUtil.GetChild(BtnItem.transform, "ItemBox_Tab");

		GrpMain = TGUtil.GetChild( transform, "Main" ).transform;
		DifficultyLevel = TGUtil.GetChild(GrpMain, "lbl_DifficultyLevel").GetComponent<UILabel>();
		NeedPointTitle = TGUtil.GetChild(GrpMain, "lbl_NeedPointTitle").GetComponent<UILabel>();
		NeedPointNum = TGUtil.GetChild(GrpMain, "lbl_NeedPointNum").GetComponent<UILabel>();
		GoldNum = TGUtil.GetChild(GrpMain, "lbl_GoldNum").GetComponent<UILabel>();
		ExpNum = TGUtil.GetChild(GrpMain, "lbl_ExpNum").GetComponent<UILabel>();

		WndMonster = TGUtil.GetChild( transform, "Wnd_01_Monster" ).transform;
		DefaultMonsterPrefab = TGUtil.GetChild(WndMonster, "DefaultPrefab_Monster_info");
		MonsterGrid = TGUtil.GetChild(WndMonster, "Grid").GetComponent<UIGrid>();

		WndItem = TGUtil.GetChild( transform, "Wnd_02_Item" ).transform;
		DefaultItemPrefab = TGUtil.GetChild(WndItem, "DefaultPrefab_Item_info");
		ItemGrid = TGUtil.GetChild(WndItem, "Grid").GetComponent<UIGrid>();
	}

	
	public override void OnBack()
	{
		// When the opener is a field character, cancels the field event at the player's current
		// field and node, then lets the base window handle going back.
		if (PrevWindow.GetComponent<TGFieldCharacter>() != null)
		{
			PrevWindow.GetComponent<TGFieldCharacter>().FieldEventCancel(TGFieldEventManager.Instance.GetFieldEventInfo(TGMasterLocationInfo.Instance.CurFieldIndex, TGMasterLocationInfo.Instance.CurFieldNodeIndex));
		}
		base.OnBack();
	}
	
	public override void OnHome()
	{
		// Same cancellation as OnBack, done before returning home.
		if (PrevWindow.GetComponent<TGFieldCharacter>() != null)
		{
			PrevWindow.GetComponent<TGFieldCharacter>().FieldEventCancel(TGFieldEventManager.Instance.GetFieldEventInfo(TGMasterLocationInfo.Instance.CurFieldIndex, TGMasterLocationInfo.Instance.CurFieldNodeIndex));
		}
		base.OnHome();
	}

	public override void Clear()
	{
		// Skips the base clearing when the quality selector reports enough memory, so the window's
		// content stays in place.
		if( TGQualitySelector.Instance.HasEnoughMem )
		{
			return;
		}
		base.Clear();
	}
	
	/// <summary>
	/// Unlike Hide, this also cancels the pending field event; it blanks the top sub bar, hides the
	/// root and stops scene effects, but does not call into the base window.
	/// </summary>
	public void OnClose()
	{
		if (PrevWindow.GetComponent<TGFieldCharacter>() != null)
		{
			PrevWindow.GetComponent<TGFieldCharacter>().FieldEventCancel(TGFieldEventManager.Instance.GetFieldEventInfo(TGMasterLocationInfo.Instance.CurFieldIndex, TGMasterLocationInfo.Instance.CurFieldNodeIndex));
		}

		TGUITopBar.Instance.UpdateSubBarResources( 
			false,
			string.Empty,
			string.Empty,
			string.Empty,
			TGUITopBar.SubType.Type1, 
			false, 
			false );
		
		DungeonInfoRoot.SetActive(false);
		TGSceneEffectManager.Instance.Stop();
	}

	/// <summary>
	/// Runs when returning to this window; ends the screen transition and rebuilds the top bar
	/// title from the StageIndex kept by SetStage, since Hide cleared it.
	/// </summary>
	public override void Restore()
	{
		TGScreenTransition.Instance.EndTransition();
		
		DungeonInfoRoot.SetActive(true);
		
		TGUITopBar.Instance.UpdateSubBarResources( 
			true,
			TGStagesTable.Instance.GetStageName(StageIndex),
			" ",
			string.Empty,
			TGUITopBar.SubType.Type1, 
			false, 
			false );
	}

	/// <summary>
	/// Hides only the root and resets the top bar, keeping the built grids and stage fields so
	/// Restore can show them again without calling SetStage.
	/// </summary>
	public override void Hide()
	{
		DungeonInfoRoot.SetActive(false);
		TGUITopBar.Instance.UpdateSubBarResources( 
			false,
			string.Empty,
			string.Empty,
			string.Empty,
			TGUITopBar.SubType.Type1, 
			false, 
			false );
		TGSceneEffectManager.Instance.Stop();
	}

	private void TextInit()
	{
		BtnFormationEdit.GetComponentInChildren<UILabel>().text = Localization.Get("UIEditteam");
		BtnSupport.GetComponentInChildren<UILabel>().text = Localization.Get("UIBattleReady");
	}

	/// <summary>
	/// Entry point for opening the panel. Follower requests are sent first, BaseShowRoutine clears
	/// the window and the top bar gets the stage title; then SetStage builds the content before the
	/// root is shown and the monster tab selected.
	/// </summary>
	public void ShowStage(GameObject InPrevWindow, int InDungeonID, int InStageID)
	{
		PrevWindow = InPrevWindow;

		TGUserManager.Instance.ReqOnGetFollowers();
		TGUserManager.Instance.ReqOnGetRecommenedFollows();

		// clear window with loading
		BaseShowRoutine();

		TGUITopBar.Instance.UpdateSubBarResources( 
			true,
			TGStagesTable.Instance.GetStageName(InStageID),
			" ",
			string.Empty,
			TGUITopBar.SubType.Type1, 
			false, 
			false );

		PrevWindow = InPrevWindow;

		TextInit();
		SetStage(InDungeonID, InStageID);

		DungeonInfoRoot.SetActive(true);
		// Runs after SetStage, so the collider update and scroll reset work on the grid that
		// SetStage just rebuilt.
		ActiveWnd(TabWndType.Monster);

		// Deferred by one tick through TGUtil, so the transition ends after this call returns and
		// the new content is active.
		TGUtil.CallFunctionAfterOneTick(CallEndTransition);
	}

	void CallEndTransition()
	{
		TGScreenTransition.Instance.EndTransition();
	}

	/// <summary>
	/// Fills every stage-dependent widget and rebuilds both grids from scratch; it can be called
	/// again for another stage because old cards are destroyed first.
	/// </summary>
	void SetStage( int InDungeonID, int InStageIndex )
	{
		DungeonID = InDungeonID;
		StageIndex = InStageIndex;

		Stage = TGStagesTable.Instance.GetStage(InStageIndex);
		stageInfo = TGStageInfos.Instance.GetStageInfo(InStageIndex);
		
		GoldNum.text = Stage.Gold.ToString();
		ExpNum.text = Stage.Exp.ToString();
		
		// A stage costs action points when APoint is positive, otherwise battle points; either
		// cost is halved, rounding up, when a matching time event is active. Example: APoint 7 in
		// a Normal dungeon with AttachField 200 and a Field1 AP event gives CeilToInt(3.5) = 4.
		if (Stage.APoint > 0)
		{
			int TempAPoint = Stage.APoint;
			NeedPointTitle.text = Localization.Get("UINeedAP");
			
			// Normal and Instance dungeons pick the event area from AttachField: 200 pairs with
			// Field1 or Instance1 and 400 with Field2 or Instance2; any other AttachField leaves
			// the cost unchanged.
			if (Stage.Type == TGEnums.DungeonTypes.Normal)
			{
				TGDungeonsTable.Dungeon Dungeon = TGDungeonsTable.Instance.GetDungeon(DungeonID);
				
				if (Dungeon.AttachField == 200 && TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Field1, TGEnums.TimeEventType.AP))
				{
					TempAPoint = Mathf.CeilToInt((float)TempAPoint * 0.5f);
				}
				else if (Dungeon.AttachField == 400 && TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Field2, TGEnums.TimeEventType.AP))
				{
					TempAPoint = Mathf.CeilToInt((float)TempAPoint * 0.5f);
				}
			}
			else if (Stage.Type == TGEnums.DungeonTypes.Instance)
			{
				TGDungeonsTable.Dungeon Dungeon = TGDungeonsTable.Instance.GetDungeon(DungeonID);
				
				if (Dungeon.AttachField == 200 && TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Instance1, TGEnums.TimeEventType.AP))
				{
					TempAPoint = Mathf.CeilToInt((float)TempAPoint * 0.5f);
				}
				else if (Dungeon.AttachField == 400 && TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Instance2, TGEnums.TimeEventType.AP))
				{
					TempAPoint = Mathf.CeilToInt((float)TempAPoint * 0.5f);
				}
			}
			else
			{
				// Other stage types ask TGMasterInfos which event area belongs to this stage
				// index.
				if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.Instance.GetTimeEventAreaType(Stage.Index), TGEnums.TimeEventType.AP)) 
				{
					TempAPoint = Mathf.CeilToInt((float)TempAPoint * 0.5f);
				}
			}
			
			NeedPointNum.text = TempAPoint.ToString();
		}
		else
		{
			// Mirrors the action point branch but checks BP events instead; a BPoint of 5 under an
			// active event becomes 3.
			int TempBPoint = Stage.BPoint;
			NeedPointTitle.text = Localization.Get("UINeedBP");

			if (Stage.Type == TGEnums.DungeonTypes.Normal)
			{
				TGDungeonsTable.Dungeon Dungeon = TGDungeonsTable.Instance.GetDungeon(DungeonID);
				
				if (Dungeon.AttachField == 200 && TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Field1, TGEnums.TimeEventType.BP))
				{
					TempBPoint = Mathf.CeilToInt((float)TempBPoint * 0.5f);
				}
				else if (Dungeon.AttachField == 400 && TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Field2, TGEnums.TimeEventType.BP))
				{
					TempBPoint = Mathf.CeilToInt((float)TempBPoint * 0.5f);
				}
			}
			else if (Stage.Type == TGEnums.DungeonTypes.Instance)
			{
				TGDungeonsTable.Dungeon Dungeon = TGDungeonsTable.Instance.GetDungeon(DungeonID);
				
				if (Dungeon.AttachField == 200 && TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Instance1, TGEnums.TimeEventType.BP))
				{
					TempBPoint = Mathf.CeilToInt((float)TempBPoint * 0.5f);
				}
				else if (Dungeon.AttachField == 400 && TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.TimeEventAreaType.Instance2, TGEnums.TimeEventType.BP))
				{
					TempBPoint = Mathf.CeilToInt((float)TempBPoint * 0.5f);
				}
			}
			else
			{
				if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.Instance.GetTimeEventAreaType(Stage.Index), TGEnums.TimeEventType.BP)) 
				{
					TempBPoint = Mathf.CeilToInt((float)TempBPoint * 0.5f);
				}
			}

			NeedPointNum.text = TempBPoint.ToString();
		}
		
		DifficultyLevel.text = Stage.Difficulty.ToString();
		
		// Old cards are destroyed and their wrappers dropped before rebuilding, so repeated calls
		// don't stack cards.
		NGUITools.DestroyChildren(MonsterGrid.transform);
		MonsterPrefabList.Clear();
		
		Dictionary<int, TGStagesTable.StageMonsterInfo> dicMonsters = TGStagesTable.Instance.GetMonsters(Stage.Index);
		Dictionary<int, TGStagesTable.StageMonsterInfo>.Enumerator itMonsters = dicMonsters.GetEnumerator();
		
		while (itMonsters.MoveNext())
		{	
			TGStagesTable.StageMonsterInfo CurMonsterInfo = itMonsters.Current.Value;
			TGCharprefabsTable.CharPrefab charprefab = CurMonsterInfo.CharInfo.CharacterPrefab;
			GameObject newMonster = GameObject.Instantiate(DefaultMonsterPrefab);
			newMonster.transform.parent = MonsterGrid.transform;
			newMonster.transform.localScale = Vector3.one;
			newMonster.transform.localPosition = Vector3.zero;
			
			// Each multiplier defaults to 1, and only the stat named by ColInfo.StatType, compared
			// against the enum member's name string, gets ColInfo.ADJ.
			float fAdjHP = 1.0f;
			float fAdjAtk = 1.0f;
			float fAdjDef = 1.0f;
			
			if (CurMonsterInfo.ColInfo.StatType == TGEnums.StatTypes.HP.ToString())
			{
				fAdjHP = CurMonsterInfo.ColInfo.ADJ;
			}
			else if (CurMonsterInfo.ColInfo.StatType == TGEnums.StatTypes.ATK.ToString())
			{
				fAdjAtk = CurMonsterInfo.ColInfo.ADJ;
			}
			else if (CurMonsterInfo.ColInfo.StatType == TGEnums.StatTypes.DEF.ToString())
			{
				fAdjDef = CurMonsterInfo.ColInfo.ADJ;
			}
			
			// Each shown stat is the base stat times AIAdj times its multiplier, truncated toward
			// zero; with HP 1000, AIAdj 1.2 and an HP ADJ of 1.5 the card shows 1800.
			MonsterPrefabList.Add( new MonsterInfoPrefab( newMonster,
			                                             CurMonsterInfo.CharInfo.Table.NameSID,
			                                             charprefab.IconSquare,
			                                             CurMonsterInfo.CharInfo.Table.Job,
			                                             CurMonsterInfo.CharInfo.Table.Stats.ATTR,
			                                             ((int)(CurMonsterInfo.CharInfo.HP * CurMonsterInfo.AIAdj * fAdjHP)).ToString(),
			                                             ((int)(CurMonsterInfo.CharInfo.ATK * CurMonsterInfo.AIAdj * fAdjAtk)).ToString(),
			                                             ((int)(CurMonsterInfo.CharInfo.DEF * CurMonsterInfo.AIAdj * fAdjDef)).ToString() ) );
		}
		// Lays out the new children now and also flags another reposition for the grid's next
		// update.
		MonsterGrid.Reposition();
		MonsterGrid.repositionNow = true;
		
		NGUITools.DestroyChildren(ItemGrid.transform);
		ItemPrefabList.Clear();
		
		// Hero rewards are added before lootable items, so they come first in the grid. Their
		// icons are resized to 110 after the card is bound, while items get 90.
		for( int i=0; i<Stage.Purifiables.Purifiables.Count; ++i )
		{
			TGCharsTable.Character Character = TGCharsTable.Instance.GetCharacter(Stage.Purifiables.Purifiables[i] );
			GameObject newItem = GameObject.Instantiate(DefaultItemPrefab);
			newItem.transform.parent = ItemGrid.transform;
			newItem.transform.localScale = Vector3.one;
			newItem.transform.localPosition = Vector3.zero;
			
			ItemPrefabList.Add(new ItemInfoPrefab( newItem, Localization.Get(Character.NameSID), TGUtil.GetCharacterIconTexture(Character), Localization.Get("UIDescGetHero"), Character.Rarity ));
			
			TGUtil.GetChild(newItem.transform, "texImg").GetComponent<UITexture>().width = 110;
			TGUtil.GetChild(newItem.transform, "texImg").GetComponent<UITexture>().height = 110;
		}
		
		for( int i=0; i<Stage.LootableItems.Items.Count; ++i )
		{
			TGItemsTable.Item item = TGItemsTable.Instance.GetItem(Stage.LootableItems.Items[i] );
			GameObject newItem = GameObject.Instantiate(DefaultItemPrefab);
			newItem.transform.parent = ItemGrid.transform;
			newItem.transform.localScale = Vector3.one;
			newItem.transform.localPosition = Vector3.zero;
			
			// Item descriptions come from the table's Desc as is, while hero cards use the
			// localized UIDescGetHero text.
			ItemPrefabList.Add(new ItemInfoPrefab( newItem, 
			                                      Localization.Get(item.NameSID), 
			                                      TGUtil.GetCommonItemIconTexture(item.Icon), 
			                                      item.Desc.ToString(), 
			                                      item.Rarity ));
			TGUtil.GetChild(newItem.transform, "texImg").GetComponent<UITexture>().width = 90;
			TGUtil.GetChild(newItem.transform, "texImg").GetComponent<UITexture>().height = 90;
		}
		
		ItemGrid.Reposition();
		ItemGrid.repositionNow = true;
	}

	/// <summary>
	/// Shows one pane and its tab mark and hides the other. For the shown pane it refreshes the
	/// grid's widget collider and resets the scroll view on the grid's parent, which must carry a
	/// UIScrollView.
	/// </summary>
	void ActiveWnd(TabWndType wndtype)
	{
		WndMonster.gameObject.SetActive(TabWndType.Monster == wndtype);
		WndItem.gameObject.SetActive(TabWndType.Item == wndtype);

		BtnMonsterInfoMark.SetActive(TabWndType.Monster == wndtype);
		BtnItemInfoMark.SetActive(TabWndType.Item == wndtype);

		if (TabWndType.Monster == wndtype)
		{
			NGUITools.UpdateWidgetCollider(MonsterGrid.gameObject);
			MonsterGrid.transform.parent.GetComponent<UIScrollView>().ResetPosition();
		}
		
		if (TabWndType.Item == wndtype)
		{
			NGUITools.UpdateWidgetCollider(ItemGrid.gameObject);
			ItemGrid.transform.parent.GetComponent<UIScrollView>().ResetPosition();
		}
	}

	/// <summary>
	/// Hands OnEnterSupportGo to the base window's scene transition as its callback.
	/// </summary>
	public void OnEnterSupport()
	{
		WndSceneTransitionStart(OnEnterSupportGo);
	}

	/// <summary>
	/// Picks the friend select mode from where the player is: a live TGField gives
	/// FieldEventSelect, and a dungeon field whose current tile has an InstanceIndex other than -1
	/// gives BattleSelect. Anything else gives EventSelect, and this window is passed as the one to
	/// return to.
	/// </summary>
	public void OnEnterSupportGo()
	{
		Hide();
		
		if (TGField.Instance != null)
		{
			TGWndOpenHelper.Instance.ShowFriendSelect(this.gameObject, TGWndBattleSupportSelect.FriendInfoMode.FieldEventSelect, StageIndex);
		}
		else if (TGMDungeonField.Instance && TGMasterLocationInfo.Instance.GetCurDungeonTile() != null &&
		         TGMasterLocationInfo.Instance.GetCurDungeonTile().InstanceIndex != -1)
		{
			TGWndOpenHelper.Instance.ShowFriendSelect(this.gameObject, TGWndBattleSupportSelect.FriendInfoMode.BattleSelect, StageIndex);
		}
		else
		{
			TGWndOpenHelper.Instance.ShowFriendSelect(this.gameObject, TGWndBattleSupportSelect.FriendInfoMode.EventSelect, StageIndex);
		}
	}

	/// <summary>
	/// Starts the screen transition directly with ShowMakeTeam as its callback, which hides this
	/// panel and opens team editing in Normal mode with this window as its return target.
	/// </summary>
	public void OnEnterFormationEdit()
	{
		TGScreenTransition.Instance.StartTransition(ShowMakeTeam);
	}

	void ShowMakeTeam()
	{
		Hide();
		TGWndOpenHelper.Instance.ShowMakeTeam(this.gameObject, TGWndMakeTeam.MakeTemMode.Normal);
	}
}
