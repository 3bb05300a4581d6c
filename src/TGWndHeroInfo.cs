/*
 * Drives the hero detail window: a header with the character illustration or an animated model,
 * plus four tabs for stats and skills, equipment, transcend points and story. Awake caches every
 * widget by child name and binds buttons to methods by name. Show records the hero ID or friend
 * data and calls Refresh, which re-reads the character and redraws the header and all four tabs. A
 * HeroID of 0 marks a character outside the player's own list: data then comes from
 * CharacterInfoData, and the equipment, evolution, limit-exceed and transcend actions return
 * early. Transcend and point-reset requests go to the server, and their responses update TGHeroes
 * before Refresh runs again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// Derives from TGWndEquipmentBase, whose Show, Hide, Restore, OnBack and ProperEquipments list are
/// used below; the live window is reachable through the static Instance property set in Awake.
/// </summary>
public class TGWndHeroInfo : TGWndEquipmentBase
{
	/// <summary>
	/// Widget references for the header and the action buttons shared by all tabs; every field is
	/// filled in Awake.
	/// </summary>
	public class WndMainInfo
	{
		public UILabel lbl_Name;
		public UILabel lbl_Author;
		public UILabel lbl_Voice;
		public UILabel lbl_FriendNick;
		public UILabel lbl_Upgrade;
		public UISprite sprJob;
		public UISprite sprAttribute;
		public TGUICharIllust TexHero;
		public TGCommonSlot ResourcesSlot;
		public UISprite sprRank;
		public UIButton btn_Voice;
		public UIButton btn_Preview;
		public UIButton btn_Resources;
		public UIButton btn_Equip;
		public UIButton btn_Evolution;
		public UIButton btn_Through;
		public UIButton btn_TownGO;
		public UIButton btn_Follow;

		public GameObject HeroAllImagePopup;
	}
	
	/// <summary>
	/// References for the stats-and-skills tab. Of its arrays, only SKillSlot is filled in Awake
	/// (one SkillPrefabNEW on each of Icon0 to Icon2), and its length bounds how many skill slots
	/// TabBasicWndInfo can fill.
	/// </summary>
	public class WndBasicInfo
	{
		public GameObject Root;
		public UIButton TabBtn;
		public GameObject TabBtnOn;

		public SkillSlot LeaderSkill;
		public GameObject SkillSlotRoot;

		public UILabel Info_lbl_StatTitle;
		public UILabel Info_lbl_Job;
		public UILabel Info_lbl_Attribute;

		public UILabel Info_lbl_Hp;
		public UILabel Info_lbl_HpNum;

		public UILabel Info_lbl_ATK;
		public UILabel Info_lbl_ATKNum;
		public UILabel Info_lbl_DEF;
		public UILabel Info_lbl_DEFNum;
		
		public UILabel Info_lbl_ACT;
		public UILabel Info_lbl_ACTNum;

		public UILabel Info_lbl_CRITChance;
		public UILabel Info_lbl_CRITChanceNum;
		public UILabel Info_lbl_CRIT;
		public UILabel Info_lbl_CRITNum;
		
		public UILabel Info_lbl_DPEN;
		public UILabel Info_lbl_DPENNum;
		
		public UILabel Info_lbl_DAA;
		public UILabel Info_lbl_DAANum;

		public UILabel Info_lbl_DAR;
		public UILabel Info_lbl_DARNum;

		public UILabel Skill_lbl_OwnSkill;
		public GameObject SkillSelectImgObj;

		public UILabel Exp_lbl_Level;
		public UILabel Exp_lbl_Exp;
		public UILabel Exp_lbl_ExpNum;
		public UISprite Exp_progress;
		
		public UISprite Info_spr_Friendship;
		public UILabel Info_lbl_FriendshipNum;
		public GameObject GodImgObj;
		
		public SkillPrefabNEW[] SKillSlot = new SkillPrefabNEW[3];
		public SkillSlot[] Skill_SkillSlot_Skill = new SkillSlot[3];
		public UILabel[] SkillName_New = new UILabel[2];
		public UILabel[] SkillDesc_New = new UILabel[2];
	}
	
	/// <summary>
	/// Equipment tab; EquipSlots is rebuilt on every TabEquipWndInfo call, one EquipPrefab per slot
	/// object named UI_HeroInfo_Item_Slot followed by the slot index.
	/// </summary>
	public class WndItem
	{
		public GameObject Root;
		public UIButton TabBtn;
		public GameObject TabBtnOn;
		public UIGrid Grid;
		public GameObject DefaultPrefab;
		
		public EquipPrefab[] EquipSlots = new EquipPrefab[3];
	}
	
	public class WndStory
	{
		public GameObject Root;
		public UIButton TabBtn;
		public GameObject TabBtnOn;
		public UILabel lblTitle;
		public UILabel lblContent;
		public UILabel lblStory;
	}

	/// <summary>
	/// Frame, icon and level label of one transcend skill; used for the five selectable frames and
	/// for the enlarged copy of the selected one.
	/// </summary>
	public class TranscendSkill
	{
		public UISprite Frame;
		public UISprite SprIcon;
		public UILabel LblLevel;
	}

	/// <summary>
	/// Transcend tab. Index i of TSkills matches index i of the character's TPoint and
	/// Table.Transcend.Skills arrays, and SelectedSkill indexes all three.
	/// </summary>
	public class WndTranscend
	{
		public GameObject Root;
		public UIButton TabBtn;
		public GameObject TabBtnOn;
		public UILabel LblNum;

		public UILabel LblTranscendPoint;
		public UISprite SprTExp;
		public UILabel LblTExp;
		
		public UILabel LblOverlapPt;
		public UILabel LblExpPt;
		public UIButton BtnResetPoint;

		public GameObject GrpNotAvailable;
		public TranscendSkill[] TSkills = new TranscendSkill[5];
		public TranscendSkill CurrentSkill = new TranscendSkill();
		
		public UILabel LblInfo;
		public UILabel LblCurrentLevel;
		public UILabel LblCurrentStat;
		public UILabel LblNextLevel;
		public UILabel LblNextStat;
		public UIButton BtnTranscend;
		public UILabel LblNeedPoint;
	}
	
	public class SkillSlot
	{
		public GameObject gameObject;
		public UISprite sprSkillIcon;
		public UISprite sprIconType;
		public UISprite sprIconBlock;
		public UILabel lblLevel;
		public UILabel lblName;
	}
	
	/// <summary>
	/// Wraps one equipment slot object, filling its labels and icons and rebinding its click and
	/// hold handlers; a new wrapper is made for each slot on every refresh while the GameObject
	/// itself is reused.
	/// </summary>
	public class EquipPrefab
	{
		public GameObject gameObject;
		public long ID;
		public TGEnums.EquipItemPartTypes EquipType;
		public UISprite Type;
		public UISprite Grade;
		public UITexture Icon;
		public UILabel Level;
		public UILabel Name;
		public UILabel Stat;
		public UILabel BonusStat;
		public UILabel Passive;
		
		/// <summary>
		/// ID 0 marks an empty slot: the grade sprite is still set from the argument (callers pass
		/// an empty string), and InType chooses a placeholder icon instead of the item texture.
		/// </summary>
		public EquipPrefab(GameObject gameObject, long ID, TGEnums.EquipItemCategory InCategory, 
		                   TGEnums.EquipItemPartTypes InType, string Grade, string Icon, string Level, 
		                   string Name, string Stat, string BonusStat, string Passive)
		{
			this.gameObject = gameObject;
			this.ID = ID;
			this.Type = TGUtil.GetChild(this.gameObject.transform, "sprIconType").GetComponent<UISprite>();
			this.Grade = TGUtil.GetChild(this.gameObject.transform, "sprRank").GetComponent<UISprite>();
			this.Icon = TGUtil.GetChild(this.gameObject.transform, "texItem").GetComponent<UITexture>();
			this.Level = TGUtil.GetChild(this.gameObject.transform, "lbl_Level").GetComponent<UILabel>();
			this.Name = TGUtil.GetChild(this.gameObject.transform, "lbl_ItemName").GetComponent<UILabel>();
			this.Stat = TGUtil.GetChild(this.gameObject.transform, "lbl_ItemEffect").GetComponent<UILabel>();
			this.BonusStat = TGUtil.GetChild(this.gameObject.transform, "lbl_ItemEffectBonus").GetComponent<UILabel>();
			this.Passive = TGUtil.GetChild(this.gameObject.transform, "lbl_PassiveDesc").GetComponent<UILabel>();
			
			this.Grade.spriteName = Grade;
			if(ID != 0)
			{
				// For an equipped item the texture path is the item table's icon name appended to
				// the icon folder, and the type sprite comes from the item category.
				this.Icon.mainTexture = TGLoader.Load("Textures/Item_Icon/" + Icon, "tex") as Texture;
				this.Type.spriteName = TGUtil.GetItemCategoryIcon(InCategory);
			}
			else
			{
				string iconName = string.Empty;
				// Pendant and Ring share one placeholder; any other part type leaves iconName
				// empty, so only the folder path is passed to the loader.
				if(InType == TGEnums.EquipItemPartTypes.Weapon)
					iconName = "UI_Icon_Weapon";
				else if(InType == TGEnums.EquipItemPartTypes.Armor)
					iconName = "UI_Icon_Armor";
				else if(InType == TGEnums.EquipItemPartTypes.Pendant || InType == TGEnums.EquipItemPartTypes.Ring)
					iconName = "UI_Icon_Ring";

				this.Icon.mainTexture = TGLoader.Load("Textures/Item_Icon/" + iconName, "tex") as Texture;
				this.Type.spriteName = "";
			}
			
			this.EquipType = InType;
			this.Level.text = Level;
			this.Name.text = Name;
			this.Stat.text = Stat;
			
			this.BonusStat.text = BonusStat;
			// The divider above the bonus line is shown only when there is bonus text, so an empty
			// string hides it.
			TGUtil.GetChild(gameObject.transform, "Line_BG (3)").SetActive(BonusStat != string.Empty);
			TGUtil.GetChild(gameObject.transform, "sprLock").SetActive(false);
			
			this.Passive.text = Passive;
			
			// The GameObject outlives each EquipPrefab, so an existing trigger has its lists
			// cleared; without this every Refresh would add another click and hold handler and one
			// tap would fire several times.
			if(gameObject.GetComponent<UIEventTrigger>() == null)
				gameObject.AddComponent<UIEventTrigger>();
			else
			{
				gameObject.GetComponent<UIEventTrigger>().onClick.Clear();
				gameObject.GetComponent<UIEventTrigger>().onHold.Clear();
			}
			
			// The handler is resolved by method name on the window instance, so renaming
			// OnClickSlot breaks the binding without a compile error. The click passes the slot's
			// part type, which OnClickSlot stores as the equipment filter.
			EventDelegate onClickDelegate = new EventDelegate(TGWndHeroInfo.Instance, "OnClickSlot");
			onClickDelegate.parameters[0] = new EventDelegate.Parameter(InType);			
			gameObject.GetComponent<UIEventTrigger>().onClick.Add(onClickDelegate);
			
			// Hold passes this wrapper, so OnHold can read the slot's ID and EquipType.
			EventDelegate onHoldDelegate = new EventDelegate(TGWndHeroInfo.Instance, "OnHold");
			onHoldDelegate.parameters[0] = new EventDelegate.Parameter(this);
			gameObject.GetComponent<UIEventTrigger>().onHold.Add(onHoldDelegate);
			
			// The collider is switched on so the slot receives touches for both triggers.
			gameObject.GetComponent<BoxCollider>().enabled = true;
		}
	}
	
	/// <summary>
	/// Fills a skill entry's sprites and labels from the strings given at construction, finding
	/// each widget by child name.
	/// </summary>
	public class SkillPrefab
	{
		public GameObject gameObject;
		public int Index;
		public UISprite Type;
		public UISprite Block;
		public UISprite Icon;
		public UILabel Level;
		public UILabel Name;
		public UILabel SkillTypeName;
		public UILabel Descript;
		
		public SkillPrefab(GameObject gameObject, int Index, string Type, string Block, string Icon, string Level, string Name, string SkillTypeName, string Descript)
		{
			this.gameObject = gameObject;
			this.Index = Index;
			this.Type = TGUtil.GetChild(this.gameObject.transform, "sprIconType").GetComponent<UISprite>();
			this.Block = TGUtil.GetChild(this.gameObject.transform, "sprIconBlock").GetComponent<UISprite>();
			this.Icon = TGUtil.GetChild(this.gameObject.transform, "grp_Skill").GetComponent<UISprite>();
			this.Level = TGUtil.GetChild(this.gameObject.transform, "lbl_Level").GetComponent<UILabel>();
			this.Name = TGUtil.GetChild(this.gameObject.transform, "lbl_SkillName").GetComponent<UILabel>();
			this.SkillTypeName = TGUtil.GetChild(this.gameObject.transform, "lbl_Type").GetComponent<UILabel>();
			this.Descript = TGUtil.GetChild(this.gameObject.transform, "lbl_SkillEffect").GetComponent<UILabel>();
			
			this.Type.spriteName = Type;
			this.Block.spriteName = Block;
			this.Icon.spriteName = Icon;
			this.Level.text = Level;
			this.Name.text = Name;
			this.SkillTypeName.text = SkillTypeName;
			this.Descript.text = Descript;
		}
	}
	
	/// <summary>
	/// Component added to each basic-tab skill icon in Awake; it keeps the skill or leader skill
	/// index so a click can show that entry's details.
	/// </summary>
	public class SkillPrefabNEW : MonoBehaviour
	{
		public int IDindex;
		public UISprite Icon;
		
		public UISprite Type;
		public UISprite Block;
		
		public void SetInfo(int InIDindex, string InIcon, string InType, string InBlock)
		{
			// Activates the slot first, because TabBasicWndInfo hides slots it does not fill;
			// child sprites are looked up again on each call.
			gameObject.SetActive(true);
			
			IDindex = InIDindex;
			Type = TGUtil.GetChild(gameObject.transform, "sprIconType").GetComponent<UISprite>();
			Block = TGUtil.GetChild(gameObject.transform, "sprIconBlock").GetComponent<UISprite>();
			Icon = TGUtil.GetChild(gameObject.transform, "sprIcon").GetComponent<UISprite>();
			
			Icon.spriteName = InIcon;
			
			// A null type marks a leader skill entry, for which TabBasicWndInfo passes null for
			// both strings, and hides the type and block badges.
			if(InType != null)
			{
				Type.gameObject.SetActive(true);
				Block.gameObject.SetActive(true);
				Type.spriteName = InType;
				Block.spriteName = InBlock;
			}
			else
			{
				Type.gameObject.SetActive(false);
				Block.gameObject.SetActive(false);
			}
			
			// Set replaces the click list instead of adding to it, so calling SetInfo on every
			// Refresh leaves a single handler; the lambda reads IDindex at click time and so uses
			// the latest index.
			EventDelegate.Set(gameObject.GetComponent<UIButton>().onClick, ()=>
			                  {
				TGWndHeroInfo.Instance.OnClickSkillSlot(IDindex);
			});
		}
	}
	
	/// <summary>
	/// Name and Desc are localization keys resolved here, each with a color prefix; Condition is
	/// shown as given, after the negative color string.
	/// </summary>
	public class PassivePrefab
	{
		public GameObject gameObject;
		public int Index;
		public UILabel Name;
		public UILabel Desc;
		public UILabel Condition;
		
		public PassivePrefab(GameObject gameObject, int Index, string Name, string Desc, string Condition)
		{
			this.gameObject = gameObject;
			this.Index = Index;
			this.Name = TGUtil.GetChild(this.gameObject.transform, "lbl_PassivelName").GetComponent<UILabel>();
			this.Desc = TGUtil.GetChild(this.gameObject.transform, "lbl_PassiveDesc").GetComponent<UILabel>();
			this.Condition = TGUtil.GetChild(this.gameObject.transform, "lbl_UnLockCondition").GetComponent<UILabel>();
			
			this.Name.text = TGColors.StrPositive + Localization.Get(Name);
			this.Desc.text = Localization.Get(Desc);
			this.Condition.text = TGColors.StrNegative + Condition;
		}
	}
	
	// Common---------------------------------------------------
	private const float CharacterReosurceSize = 0.027f;
	
	/// <summary>
	/// Parent of the tab contents, tab buttons and action buttons; HeroRoot below holds the header
	/// labels and illustration.
	/// </summary>
	private GameObject Root;
	private GameObject HeroRoot;
	
	/// <summary>
	/// Character shown when HeroID is 0; Show also sets it for own heroes, and OnVoice and the
	/// model display read it in both cases.
	/// </summary>
	public TGCharacterInfo CharacterInfoData = null;
	/// <summary>
	/// Non-null only when opened with friend data; it drives the town and follow buttons, the
	/// nickname label and which prefab the model uses.
	/// </summary>
	private TGUserData FriendInfoData = null;
	/// <summary>
	/// Methods here choose between CharacterInfoData (for 0) and the TGHeroes entry by this value,
	/// and the equipment, evolution, limit-exceed and transcend actions return early on 0.
	/// </summary>
	public long HeroID = 0;

	/// <summary>
	/// Slot that was held; GoItemInfo reads PressBtn on the HeroID 0 path and pressID otherwise.
	/// </summary>
	private EquipPrefab PressBtn;
	private long pressID;

	/// <summary>
	/// Equipment part filter carried to GoEquip across the screen transition; NA means none
	/// pending, and GoEquip resets it to NA after use.
	/// </summary>
	private TGEnums.EquipItemPartTypes TmpFilter = TGEnums.EquipItemPartTypes.NA;

	private WndMainInfo MainInfo = new WndMainInfo();
	private WndBasicInfo BasicInfo = new WndBasicInfo();
	private WndItem ItemInfo = new WndItem();
	private WndTranscend TranscendInfo = new WndTranscend();
	private WndStory StoryInfo = new WndStory();
	
	private UILabel SkillEmpty;
	
	/// <summary>
	/// Index 0 to 4 into TranscendInfo.TSkills and the character's transcend arrays; reset to 0 in
	/// Show and changed only by OnSkillSelected.
	/// </summary>
	private int SelectedSkill = 0;

	/// <summary>
	/// True while a model animation is running; OnTouchHero ignores taps until
	/// OnBattleIdleAnimation clears it.
	/// </summary>
	private bool touched = false;
	
	public long Get_HeroID()
	{
		return HeroID;
	}
	
	/// <summary>
	/// Registers the weak instance first, so TGWndHeroInfo.Instance, which slot handlers use as
	/// their delegate target, resolves to this window. Every lookup below is by child name under
	/// the window, root or grpHero, so the prefab's child names must match these strings.
	/// </summary>
	private void Awake()
	{
		mInstance.Target = this;
		Root = TGUtil.GetChild(this.transform, "root");
		HeroRoot = TGUtil.GetChild(this.transform, "grpHero");
		
		this.MainInfo.lbl_Name = TGUtil.GetChild(HeroRoot.transform, "lbl_Name").GetComponent<UILabel>();
		this.MainInfo.lbl_Author = TGUtil.GetChild(HeroRoot.transform, "lbl_Author").GetComponent<UILabel>();
		this.MainInfo.lbl_Voice = TGUtil.GetChild(HeroRoot.transform, "lbl_Voice").GetComponent<UILabel>();
		this.MainInfo.lbl_FriendNick = TGUtil.GetChild(HeroRoot.transform, "FriendNickNameLabel").GetComponent<UILabel>();
		this.MainInfo.lbl_Upgrade = TGUtil.GetChild(HeroRoot.transform, "lbl_Upgrade").GetComponent<UILabel>();
		this.MainInfo.sprJob = TGUtil.GetChild(this.transform, "sprJob").GetComponent<UISprite>();
		this.MainInfo.sprAttribute = TGUtil.GetChild(this.transform, "sprAttribute").GetComponent<UISprite>();
		this.MainInfo.TexHero = TGUtil.GetChild(HeroRoot.transform, "texHero").GetComponent<TGUICharIllust>();
		this.MainInfo.sprRank = TGUtil.GetChild(HeroRoot.transform, "sprRank").GetComponent<UISprite>();
		this.MainInfo.ResourcesSlot = TGUtil.GetChild(HeroRoot.transform, "ResourcesSlot").GetComponent<TGCommonSlot>();
		
		// Buttons bind by method name string, so each string must match the name of one of the
		// private handlers below.
		this.MainInfo.btn_Voice = TGUtil.GetChild(Root.transform, "btn_Voice").GetComponent<UIButton>();
		this.MainInfo.btn_Voice.onClick.Add(new EventDelegate(this, "OnVoice"));
		this.MainInfo.btn_Preview = TGUtil.GetChild(Root.transform, "btn_Preview").GetComponent<UIButton>();
		this.MainInfo.btn_Preview.onClick.Add(new EventDelegate(this, "OnPreview"));
		this.MainInfo.btn_Resources = TGUtil.GetChild(Root.transform, "btn_Resources").GetComponent<UIButton>();
		this.MainInfo.btn_Resources.onClick.Add(new EventDelegate(this, "OnResources"));
		
		this.MainInfo.btn_Equip = TGUtil.GetChild(Root.transform, "btn_Equip").GetComponent<UIButton>();
		this.MainInfo.btn_Equip.onClick.Add(new EventDelegate(this, "OnEquip"));
		this.MainInfo.btn_Evolution = TGUtil.GetChild(Root.transform, "btn_Evolution").GetComponent<UIButton>();
		this.MainInfo.btn_Evolution.onClick.Add(new EventDelegate(this, "OnEvolution"));
		this.MainInfo.btn_Through = TGUtil.GetChild(Root.transform, "btn_BreakThrough").GetComponent<UIButton>();
		this.MainInfo.btn_Through.onClick.Add(new EventDelegate(this, "OnThrough"));
		this.MainInfo.btn_TownGO = TGUtil.GetChild(Root.transform, "btn_TownGO").GetComponent<UIButton>();
		this.MainInfo.btn_TownGO.onClick.Add(new EventDelegate(this, "OnTownGo"));
		this.MainInfo.btn_Follow = TGUtil.GetChild(Root.transform, "btn_Follow").GetComponent<UIButton>();
		this.MainInfo.btn_Follow.onClick.Add(new EventDelegate(this, "OnFollow"));
		
		this.MainInfo.HeroAllImagePopup = TGUtil.GetChild(Root.transform, "grp_HeroAllImagePopup");
		// Tapping the full-image popup itself closes it through OnPreviewClose.
		this.MainInfo.HeroAllImagePopup.GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnPreviewClose"));
		
		//-------------------------
		this.BasicInfo.Root = TGUtil.GetChild( Root.transform, "grp_BasicInfo" );
		this.BasicInfo.TabBtn = TGUtil.GetChild( Root.transform, "btn_Tab_1_off" ).GetComponent<UIButton>();
		this.BasicInfo.TabBtnOn = TGUtil.GetChild( Root.transform, "btn_Tab_1" );
		this.BasicInfo.Info_lbl_StatTitle = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_StatTitle" ).GetComponent<UILabel>();
		this.BasicInfo.Info_lbl_Job = TGUtil.GetChild( HeroRoot.transform, "lbl_Job" ).GetComponent<UILabel>();
		this.BasicInfo.Info_lbl_Attribute = TGUtil.GetChild( HeroRoot.transform, "lbl_Attribute" ).GetComponent<UILabel>();
		
		this.BasicInfo.Info_lbl_Hp = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_Hp" ).GetComponent<UILabel>();
		this.BasicInfo.Info_lbl_HpNum = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_HpNum" ).GetComponent<UILabel>();
		
		this.BasicInfo.Info_lbl_ATK = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_ATK" ).GetComponent<UILabel>();
		this.BasicInfo.Info_lbl_ATKNum = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_ATKNum" ).GetComponent<UILabel>();
		this.BasicInfo.Info_lbl_DEF = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_DEF" ).GetComponent<UILabel>();
		this.BasicInfo.Info_lbl_DEFNum = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_DEFNum" ).GetComponent<UILabel>();
		
		this.BasicInfo.Info_lbl_ACT = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_ACT" ).GetComponent<UILabel>();
		this.BasicInfo.Info_lbl_ACTNum = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_ACTNum" ).GetComponent<UILabel>();

		this.BasicInfo.Info_lbl_CRITChance = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_CRITChance" ).GetComponent<UILabel>();
		this.BasicInfo.Info_lbl_CRITChanceNum = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_CRITChanceNum" ).GetComponent<UILabel>();
		this.BasicInfo.Info_lbl_CRIT = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_CRIT" ).GetComponent<UILabel>();
		this.BasicInfo.Info_lbl_CRITNum = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_CRITNum" ).GetComponent<UILabel>();
		
		this.BasicInfo.Info_lbl_DPEN = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_DPEN" ).GetComponent<UILabel>();
		this.BasicInfo.Info_lbl_DPENNum = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_DPENNum" ).GetComponent<UILabel>();

		this.BasicInfo.Info_lbl_DAA = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_DAA" ).GetComponent<UILabel>();
		this.BasicInfo.Info_lbl_DAANum = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_DAANum" ).GetComponent<UILabel>();

		this.BasicInfo.Info_lbl_DAR = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_DAR" ).GetComponent<UILabel>();
		this.BasicInfo.Info_lbl_DARNum = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_DARNum" ).GetComponent<UILabel>();
		
		this.BasicInfo.GodImgObj = TGUtil.GetChild(Root.transform, "sprGOD");
		
		this.BasicInfo.SkillSelectImgObj = TGUtil.GetChild( this.BasicInfo.Root.transform, "sprSelectFrame" );	
		
		//Skill
		this.BasicInfo.SkillSlotRoot = TGUtil.GetChild( this.BasicInfo.Root.transform, "NewSkillgrp" );
		
		// Adds SkillPrefabNEW at runtime to Icon0, Icon1 and Icon2, one per array entry.
		for(int i = 0; i < this.BasicInfo.SKillSlot.Length; ++i)
		{
			this.BasicInfo.SKillSlot[i] = TGUtil.GetChild(this.BasicInfo.SkillSlotRoot.transform, "Icon"+i).AddComponent<SkillPrefabNEW>();
		}
		
		this.BasicInfo.Exp_lbl_Level = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_HeroLevel" ).GetComponent<UILabel>();
		this.BasicInfo.Exp_lbl_Exp = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_Exp" ).GetComponent<UILabel>();
		this.BasicInfo.Exp_lbl_ExpNum = TGUtil.GetChild( this.BasicInfo.Root.transform, "lbl_ExpNum" ).GetComponent<UILabel>();
		this.BasicInfo.Exp_progress = TGUtil.GetChild( this.BasicInfo.Root.transform, "grpExp" ).GetComponent<UISprite>();
		
		this.BasicInfo.Info_spr_Friendship = TGUtil.GetChild( this.BasicInfo.Root.transform, "sprFriendship" ).GetComponent<UISprite>();
		this.BasicInfo.Info_lbl_FriendshipNum = TGUtil.GetChild( this.BasicInfo.Root.transform, "lblFriendshipNum" ).GetComponent<UILabel>();
		
		Root.SetActive( true );
		
		//-------------------------
		this.ItemInfo.Root = TGUtil.GetChild( Root.transform, "grp_ItemInfo" );
		this.ItemInfo.TabBtn = TGUtil.GetChild( Root.transform, "btn_Tab_2_off" ).GetComponent<UIButton>();
		this.ItemInfo.TabBtnOn = TGUtil.GetChild( Root.transform, "btn_Tab_2" );
		
		this.ItemInfo.Grid = TGUtil.GetChild(this.ItemInfo.Root.transform, "Grid").GetComponent<UIGrid>();
		ItemInfo.DefaultPrefab = TGUtil.GetChild(ItemInfo.Root.transform, "UI_HeroInfo_Item_Slot");
		
		//-------------------------
		this.TranscendInfo.Root = TGUtil.GetChild( Root.transform, "grp_TranscendInfo" );
		this.TranscendInfo.TabBtn = TGUtil.GetChild( Root.transform, "btn_Tab_3_off" ).GetComponent<UIButton>();
		this.TranscendInfo.TabBtnOn = TGUtil.GetChild( Root.transform, "btn_Tab_3" );
		this.TranscendInfo.LblNum = TGUtil.GetChild(this.TranscendInfo.TabBtn.transform, "lbl_Num").GetComponent<UILabel>();
		this.TranscendInfo.LblTranscendPoint = TGUtil.GetChild(this.TranscendInfo.Root.transform, "lblRemainPointNum").GetComponent<UILabel>();
		this.TranscendInfo.SprTExp = TGUtil.GetChild(TGUtil.GetChild(this.TranscendInfo.Root.transform, "grp_EXP").transform, "grpExp").GetComponent<UISprite>();
		this.TranscendInfo.LblTExp = TGUtil.GetChild(TGUtil.GetChild(this.TranscendInfo.Root.transform, "grp_EXP").transform, "lbl_ExpNum").GetComponent<UILabel>();
		this.TranscendInfo.GrpNotAvailable = TGUtil.GetChild(this.TranscendInfo.Root.transform, "grpNotAvailable");
		// These lookups go through a parent group first because child names such as lblPointNum
		// and lbl_ExpNum repeat under several groups.
		this.TranscendInfo.LblOverlapPt = TGUtil.GetChild(TGUtil.GetChild(this.TranscendInfo.Root.transform, "grpOverlap").transform, "lblPointNum").GetComponent<UILabel>();
		this.TranscendInfo.LblExpPt = TGUtil.GetChild(TGUtil.GetChild(this.TranscendInfo.Root.transform, "grpTranscend").transform, "lblPointNum").GetComponent<UILabel>();
		this.TranscendInfo.BtnResetPoint = TGUtil.GetChild(this.TranscendInfo.Root.transform, "btn_Rotate").GetComponent<UIButton>();
		this.TranscendInfo.BtnResetPoint.onClick.Add(new EventDelegate(this, "OnResetPoint"));
		
		// Each of the five frames gets a UIEventTrigger whose click calls OnSkillSelected with its
		// loop index, so frame order matches TPoint order.
		for(int i = 0; i < this.TranscendInfo.TSkills.Length; ++i)
		{
			this.TranscendInfo.TSkills[i] = new TranscendSkill();
			this.TranscendInfo.TSkills[i].Frame = TGUtil.GetChild(TGUtil.GetChild(this.TranscendInfo.Root.transform, "grpSkillInfo").transform, "Skill" + i).GetComponent<UISprite>();
			this.TranscendInfo.TSkills[i].SprIcon = TGUtil.GetChild(this.TranscendInfo.TSkills[i].Frame.transform, "Icon").GetComponent<UISprite>();
			this.TranscendInfo.TSkills[i].LblLevel = TGUtil.GetChild(this.TranscendInfo.TSkills[i].Frame.transform, "lblPoint").GetComponent<UILabel>();
			
			EventDelegate skillDelegate = new EventDelegate(this, "OnSkillSelected");
			skillDelegate.parameters[0] = new EventDelegate.Parameter(i);
			this.TranscendInfo.TSkills[i].Frame.gameObject.AddComponent<UIEventTrigger>().onClick.Add(skillDelegate);
		}

		// Enlarged copy of the selected skill, filled in TabTranscendInfo from
		// TSkills[SelectedSkill].
		this.TranscendInfo.CurrentSkill.Frame = TGUtil.GetChild(TGUtil.GetChild(this.TranscendInfo.Root.transform, "grpSkillDetailInfo").transform, "Skill").GetComponent<UISprite>();
		this.TranscendInfo.CurrentSkill.SprIcon = TGUtil.GetChild(this.TranscendInfo.CurrentSkill.Frame.transform, "Icon").GetComponent<UISprite>();
		this.TranscendInfo.CurrentSkill.LblLevel = TGUtil.GetChild(this.TranscendInfo.CurrentSkill.Frame.transform, "lblPoint").GetComponent<UILabel>();
		
		this.TranscendInfo.LblInfo = TGUtil.GetChild(TGUtil.GetChild(this.TranscendInfo.Root.transform, "grpInfo").transform, "InfoDesc").GetComponent<UILabel>();
		this.TranscendInfo.LblCurrentLevel = TGUtil.GetChild(TGUtil.GetChild(this.TranscendInfo.Root.transform, "grpCurrent").transform, "lblPoint").GetComponent<UILabel>();
		this.TranscendInfo.LblCurrentStat = TGUtil.GetChild(TGUtil.GetChild(this.TranscendInfo.Root.transform, "grpCurrent").transform, "lblPointNum").GetComponent<UILabel>();
		this.TranscendInfo.LblNextLevel = TGUtil.GetChild(TGUtil.GetChild(this.TranscendInfo.Root.transform, "grpNext").transform, "lblPoint").GetComponent<UILabel>();
		this.TranscendInfo.LblNextStat = TGUtil.GetChild(TGUtil.GetChild(this.TranscendInfo.Root.transform, "grpNext").transform, "lblPointNum").GetComponent<UILabel>();
		this.TranscendInfo.BtnTranscend = TGUtil.GetChild(TGUtil.GetChild(this.TranscendInfo.Root.transform, "grpSkillDetailInfo").transform, "btn_Transcend").GetComponent<UIButton>();
		this.TranscendInfo.LblNeedPoint = TGUtil.GetChild(this.TranscendInfo.BtnTranscend.transform, "lblPoint").GetComponent<UILabel>();
		this.TranscendInfo.BtnTranscend.onClick.Add(new EventDelegate(this, "OnTranscend"));
		
		//-------------------------
		this.StoryInfo.Root = TGUtil.GetChild( Root.transform, "grp_StoryInfo" );
		this.StoryInfo.TabBtn = TGUtil.GetChild( Root.transform, "btn_Tab_4_off" ).GetComponent<UIButton>();
		this.StoryInfo.TabBtnOn = TGUtil.GetChild( Root.transform, "btn_Tab_4" );
		
		EventDelegate OnTapdelegate;
		
		// Each tab button passes its own content root to OnTap, which compares by reference to
		// decide which tab to show.
		OnTapdelegate = new EventDelegate(this, "OnTap");
		OnTapdelegate.parameters[0] = new EventDelegate.Parameter(this.BasicInfo.Root);
		this.BasicInfo.TabBtn.onClick.Add(OnTapdelegate);
		
		OnTapdelegate = new EventDelegate(this, "OnTap");
		OnTapdelegate.parameters[0] = new EventDelegate.Parameter(this.ItemInfo.Root);
		this.ItemInfo.TabBtn.onClick.Add(OnTapdelegate);
		
		OnTapdelegate = new EventDelegate(this, "OnTap");
		OnTapdelegate.parameters[0] = new EventDelegate.Parameter(this.TranscendInfo.Root);
		this.TranscendInfo.TabBtn.onClick.Add(OnTapdelegate);
		
		OnTapdelegate = new EventDelegate(this, "OnTap");
		OnTapdelegate.parameters[0] = new EventDelegate.Parameter(this.StoryInfo.Root);
		this.StoryInfo.TabBtn.onClick.Add(OnTapdelegate);
		this.StoryInfo.lblStory = TGUtil.GetChild( Root.transform, "lbl_Story" ).GetComponent<UILabel>();
		this.StoryInfo.lblTitle = TGUtil.GetChild( Root.transform, "lbl_Title" ).GetComponent<UILabel>();
	}
	
	/// <summary>
	/// Returns null before any Awake has run; the static field holds only a weak reference, so it
	/// does not by itself keep the window object from being collected.
	/// </summary>
	public static TGWndHeroInfo Instance
	{
		get
		{
			return (TGWndHeroInfo)mInstance.Target;
		}
	}
	static private System.WeakReference mInstance = new System.WeakReference(null);
	
	private void SetSkillInfo(TGCharacterInfo CharacterInfo)
	{
	}	
	
	/// <summary>
	/// The leader skill icon wins over the skill icon; an icon of -1 or one missing from
	/// TGBattleiconsTable falls through, and when neither gives an icon the sprite is hidden.
	/// </summary>
	private void SetSkillIcon( UISprite sprite, TGLeaderskillsTable.LeaderSkill leaderskill = null, TGSkillsTable.Skill skill = null )
	{
		if(leaderskill != null && leaderskill.Icon != -1 && TGBattleiconsTable.Instance.GetBattleIcon(leaderskill.Icon) != null)
		{
			sprite.gameObject.SetActive(true);
			sprite.spriteName = TGBattleiconsTable.Instance.GetBattleIcon(leaderskill.Icon).Name;
			return;
		}
		
		if(skill != null && skill.Icon != -1 && TGBattleiconsTable.Instance.GetBattleIcon(skill.Icon) != null)
		{
			sprite.gameObject.SetActive(true);
			sprite.spriteName = TGBattleiconsTable.Instance.GetBattleIcon(skill.Icon).Name;
			return;
		}
		
		sprite.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Called from a transcend frame click; Refresh(false) keeps the current tab and redraws the
	/// detail panel for the new index.
	/// </summary>
	private void OnSkillSelected(int InIndex)
	{
		SelectedSkill = InIndex;
		Refresh(false);
	}
	
	/// <summary>
	/// Looks up the selected skill's stat type, then the point cost of going from its current
	/// TPoint level to the next. Example: TranscendPoint 10 and UsedTranscendPoint 7 leave 3
	/// remaining; with NeedPoint 5 the OK message is shown and nothing is sent.
	/// </summary>
	private void OnTranscend()
	{
		if( HeroID == 0 )
		{
			return;
		}
		
		TGCharacterInfo BaseCharacterInfo = null;
		
		BaseCharacterInfo = TGHeroes.Instance.GetHero(HeroID).CharacterInfo;
		
		int SkillType = BaseCharacterInfo.Table.Transcend.Skills[SelectedSkill];
		int NeedPoint = TGTranscendstatsTable.Instance.TranscendStats[SkillType].Levels[BaseCharacterInfo.TPoint[SelectedSkill]].NeedPoint;
		
		if( BaseCharacterInfo.TranscendPoint - BaseCharacterInfo.UsedTranscendPoint == 0 ||
		    BaseCharacterInfo.TranscendPoint - BaseCharacterInfo.UsedTranscendPoint < NeedPoint )
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd("", Localization.Get("UITranscendNotRemainPoint"), TGUIMsg.MsgType.OK,null,null);
			return;
		}
		
		// On YES the request carries the selected slot index rather than the stat type; the prompt
		// shows the stat's localized description above the cost question.
		TGWndOpenHelper.Instance.ShowConfirmWnd("", Localization.Get(TGTranscendstatsTable.Instance.TranscendStats[SkillType].Desc) + "\n" + Localization.Get("UITranscendUsePoint"), TGUIMsg.MsgType.YES_NO, ()=>{
			
			TGWWW.Instance.RequestHttp(new TGPacketTranscendHero(HeroID, SelectedSkill), OnResponseTranscend);
		},null);
	}
	
	/// <summary>
	/// Acts only when the transport succeeded, cmd is not error and ret is true; in any other case
	/// nothing happens and the window keeps its old values. On success the hero JSON string
	/// replaces the cached hero before Refresh redraws.
	/// </summary>
	private void OnResponseTranscend(bool Success, JsonData RecvJsonData)
	{
		if( Success )
		{
			if( (string)RecvJsonData["cmd"] != "error" )
			{
				bool ret = (bool)RecvJsonData["ret"];
				if( ret )
				{
					TGHeroes.Instance.UpdateHero((string)RecvJsonData["hero"]);
					
					Refresh(false);
				}
			}
		}
	}
	
	
	/// <summary>
	/// Checks in order that the super god stone balance covers the configured reset cost and that
	/// some points were spent; only then does the OK_CANCEL dialog, formatted with the cost and
	/// showing the SuperGodStone balance view, lead to DoResetPoint.
	/// </summary>
	private void OnResetPoint()
	{
		if( HeroID == 0 )
		{
			return;
		}
		
		if( TGMasterInfos.Instance.MasterSuperGodStone < TGEconomyconstsTable.Instance.MainConsts.Transcend.Reset )
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd("", Localization.Get("UIMsgChargeStone"), TGUIMsg.MsgType.OK,null,null);
			return;
		}
		
		TGCharacterInfo BaseCharacterInfo = null;
		
		BaseCharacterInfo = TGHeroes.Instance.GetHero(HeroID).CharacterInfo;
		
		if( BaseCharacterInfo.UsedTranscendPoint == 0)
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd("", Localization.Get("UITranscendPointNotReset"), TGUIMsg.MsgType.OK,null,null);
			return;
		}
		
		TGWndOpenHelper.Instance.ShowConfirmWnd("", String.Format(Localization.Get("UIMsgResetTranscendPoint"), TGEconomyconstsTable.Instance.MainConsts.Transcend.Reset), TGUIMsg.MsgType.OK_CANCEL, 
		                                        DoResetPoint, null, 
		                                        "", "", 0, TGUIMsg.MoneyViewTpye.SuperGodStone);
	}
	
	private void DoResetPoint()
	{
		TGWWW.Instance.RequestHttp(new TGPacketResetTranscendPoint(HeroID), OnResponseOnResetPoint);
	}
	
	/// <summary>
	/// Same success gate as the transcend response; user goods are updated from the nested userinfo
	/// JSON string before the hero, so stone count and points are both current when Refresh runs.
	/// </summary>
	private void OnResponseOnResetPoint(bool Success, JsonData RecvJsonData)
	{
		if( Success )
		{
			if( (string)RecvJsonData["cmd"] != "error" )
			{
				bool ret = (bool)RecvJsonData["ret"];
				if( ret )
				{
					TGMasterInfos.Instance.UpdateUserGoods(JsonMapper.ToObject((string)RecvJsonData["userinfo"]));
					
					TGHeroes.Instance.UpdateHero((string)RecvJsonData["hero"]);
					
					Refresh(false);
				}
			}
		}
	}

	/// <summary>
	/// The back key closes the full-image popup first; only with the popup closed does it leave the
	/// window.
	/// </summary>
	public override void OnBack ()
	{
		if(MainInfo.HeroAllImagePopup.activeSelf == false)
			base.OnBack ();
		else
			OnPreviewClose();
	}
	
	/// <summary>
	/// Resets SelectedSkill and picks the data source: friend data supplies CharacterInfoData,
	/// otherwise it is read from TGHeroes by HeroID.
	/// </summary>
	public void Show( GameObject InPrevWindow, long InHeroID, TGUserData InFriendData = null)
	{
		base.Show();
		
		HeroID = InHeroID;

		SelectedSkill = 0;

		if(InFriendData != null)
		{
			FriendInfoData = InFriendData;
			CharacterInfoData = InFriendData.CharacterInfo;
		}
		else
		{
			FriendInfoData = null;
			CharacterInfoData = TGHeroes.Instance.GetHero(HeroID).CharacterInfo;
		}

		// Equipment, evolution and limit-exceed buttons appear only for own heroes; town and
		// follow only for friend data that is not an event character.
		this.MainInfo.btn_Equip.gameObject.SetActive(HeroID != 0);
		this.MainInfo.btn_Evolution.gameObject.SetActive(HeroID != 0);
		this.MainInfo.btn_Through.gameObject.SetActive(HeroID != 0);
		this.MainInfo.btn_TownGO.gameObject.SetActive(InFriendData != null && InFriendData.EventCharacter == false);
		this.MainInfo.btn_Follow.gameObject.SetActive(InFriendData != null && InFriendData.EventCharacter == false);

		TGQuest quest = TGEventManager.Instance.GetQuest(TGEventManager.DefaultSenarioQuestIndex);
		// Town visit is enabled once the default scenario quest is finished or its ServerProgress
		// reaches 3500; by De Morgan the expression equals IsFinished() || ServerProgress >= 3500.
		this.MainInfo.btn_TownGO.isEnabled = (!(!quest.IsFinished() && quest.ServerProgress < 3500));

		// With friend data the transcend values are shown without either action button.
		this.TranscendInfo.BtnResetPoint.gameObject.SetActive(InFriendData == null);
		this.TranscendInfo.BtnTranscend.gameObject.SetActive(InFriendData == null);
		
		// All four tab buttons are put back at their parent's origin on each Show.
		this.BasicInfo.TabBtn.transform.localPosition = Vector3.zero;
		this.ItemInfo.TabBtn.transform.localPosition = Vector3.zero;
		this.TranscendInfo.TabBtn.transform.localPosition = Vector3.zero;
		this.StoryInfo.TabBtn.transform.localPosition = Vector3.zero;
	
		// Clears the base class's equipment list, then Refresh(true) also switches to the basic
		// tab.
		ProperEquipments.Clear();
		Root.SetActive(true);
		Refresh(true);
	}
	
	/// <summary>
	/// Changes only the ID; nothing redraws until the next Refresh, Show or Restore.
	/// </summary>
	public void SetHeroID(long InHeroID)
	{
		HeroID = InHeroID;
	}
	
	/// <summary>
	/// Used when coming back from another window: Root is re-enabled, since Hide turned it off, and
	/// the current tab is kept because isShow is false.
	/// </summary>
	public override void Restore()
	{
		base.Restore ();
		Root.SetActive( true );

		Refresh( false );
	}
	
	/// <summary>
	/// Clears the sub bar, then clears New on the first hero whose CharacterID matches the shown
	/// character, so that hero is no longer marked new after being viewed.
	/// </summary>
	public override void Hide ()
	{
		base.Hide ();
		
		TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1);
		for( int i = 0; i < TGHeroes.Instance.Heroes.Count; ++i )
		{
			if( CharacterInfoData.CharacterID == TGHeroes.Instance.Heroes[i].CharacterInfo.CharacterID )
			{
				TGHeroes.Instance.Heroes[i].New = false;
				break;
			}
		}
		
		Root.SetActive( false );
	}
	
	/// <summary>
	/// Re-reads the character on every call, from TGHeroes for own heroes, so server updates
	/// applied through UpdateHero appear. All four tabs are filled whichever is visible, so
	/// switching tabs needs no reload, and OnResources(true) returns the header to the
	/// illustration.
	/// </summary>
	public override void Refresh( bool isShow = false, bool SelectChanged = false)
	{
		TGUITopBar.Instance.UpdateSubBarResources(true, "UIHeroInfoDetail", string.Empty, string.Empty, TGUITopBar.SubType.Type1);
		
		TGCharacterInfo CharacterInfo = null;
		
		if(HeroID == 0)
		{
			CharacterInfo = this.CharacterInfoData;
		}
		else
		{
			CharacterInfo = TGHeroes.Instance.GetHero(HeroID).CharacterInfo;
		}

		this.MainInfo.sprJob.spriteName = TGUtil.GetJobIcon(CharacterInfo.Table.Job);
		this.MainInfo.sprAttribute.spriteName = TGUtil.GetAttrIcon(CharacterInfo.Table.Stats.ATTR);
		this.MainInfo.sprRank.spriteName = TGUtil.GetRankIcon(CharacterInfo.Table.Rarity);
		
		TGUtil.SetIllustImage(MainInfo.TexHero, CharacterInfo.CharacterPrefab, TGADV.Facial.Normal, TGLoader.AssetType.VOLITILE, true);
		this.MainInfo.lbl_Name.text = CharacterInfo.Name;
		this.MainInfo.lbl_FriendNick.text = (FriendInfoData != null && FriendInfoData.EventCharacter == false) ? FriendInfoData.nickName : string.Empty;
		this.MainInfo.lbl_Upgrade.text = TGUtil.GetCharUpgradeString(CharacterInfo);
		
		OnResources(true);
		
		if(isShow)
		{
			OnTap(this.BasicInfo.Root);
		}
		
		// The transcend tab badge shows remaining points only when above zero; 10 earned and 7
		// used shows 3.
		if( CharacterInfo.TranscendPoint - CharacterInfo.UsedTranscendPoint > 0 )
		{
			TranscendInfo.LblNum.gameObject.SetActive(true);
			TranscendInfo.LblNum.text = TGUtil.NoticeText( CharacterInfo.TranscendPoint - CharacterInfo.UsedTranscendPoint );
		}
		else
		{
			TranscendInfo.LblNum.gameObject.SetActive(false);
		}
		
		TabBasicWndInfo();
		TabEquipWndInfo();
		TabTranscendInfo();
		TabStoryWndInfo();
		
		FollowBtnRefresh();
	}

	private void TabBasicWndInfo()
	{
		TGCharacterInfo CharacterInfo = null;
		
		if(HeroID == 0)
		{
			CharacterInfo = CharacterInfoData;
		}
		else
		{
			CharacterInfo = TGHeroes.Instance.GetHero(HeroID).CharacterInfo;
		}
		
		this.BasicInfo.Info_lbl_Attribute.text = TGUtil.GetAttributeText(CharacterInfo.Attribute);
		
		this.BasicInfo.Info_lbl_Job.text = TGJobsTable.Instance.GetJob(CharacterInfo.Table.Job).NameSID;
		this.BasicInfo.Exp_lbl_Level.text = CharacterInfo.LevelStringWithMax;
		this.BasicInfo.GodImgObj.SetActive(CharacterInfo.Table.Race == 11);
		
		//stats		
		this.BasicInfo.Info_lbl_ATK.text = TGUtil.GetStatText(TGEnums.StatTypes.ATK);
		this.BasicInfo.Info_lbl_DEF.text = TGUtil.GetStatText(TGEnums.StatTypes.DEF);
		this.BasicInfo.Info_lbl_Hp.text = TGUtil.GetStatText(TGEnums.StatTypes.HP);
		this.BasicInfo.Info_lbl_ACT.text = TGUtil.GetStatText(TGEnums.StatTypes.ACT);
		this.BasicInfo.Info_lbl_CRITChance.text = TGUtil.GetStatText(TGEnums.StatTypes.CRITBonus);
		this.BasicInfo.Info_lbl_CRIT.text = TGUtil.GetStatText(TGEnums.StatTypes.CRIT);
		this.BasicInfo.Info_lbl_DPEN.text = TGUtil.GetStatText(TGEnums.StatTypes.DPEN);
		this.BasicInfo.Info_lbl_DAA.text = TGUtil.GetStatText(TGEnums.StatTypes.DAA);
		this.BasicInfo.Info_lbl_DAR.text = TGUtil.GetStatText(TGEnums.StatTypes.DAR);
		
		this.BasicInfo.Info_lbl_ATKNum.text = TGUtil.GetStatValueText( TGEnums.StatTypes.ATK, CharacterInfo.GetStatForUI( TGEnums.StatTypes.ATK ) ); 
		this.BasicInfo.Info_lbl_DEFNum.text = TGUtil.GetStatValueText( TGEnums.StatTypes.DEF, CharacterInfo.GetStatForUI( TGEnums.StatTypes.DEF ) );
		this.BasicInfo.Info_lbl_HpNum.text = TGUtil.GetStatValueText( TGEnums.StatTypes.HP, CharacterInfo.GetStatForUI( TGEnums.StatTypes.HP )  );
		this.BasicInfo.Info_lbl_ACTNum.text = TGUtil.GetStatValueText( TGEnums.StatTypes.ACT, CharacterInfo.GetStatForUI( TGEnums.StatTypes.ACT )  );
		this.BasicInfo.Info_lbl_DPENNum.text = TGUtil.GetStatValueText( TGEnums.StatTypes.DPEN, CharacterInfo.GetStatForUI( TGEnums.StatTypes.DPEN )  );
		this.BasicInfo.Info_lbl_CRITChanceNum.text = TGUtil.GetStatValueText( TGEnums.StatTypes.CRITBonus, CharacterInfo.GetStatForUI( TGEnums.StatTypes.CRITBonus )  );
		this.BasicInfo.Info_lbl_CRITNum.text = TGUtil.GetStatValueText( TGEnums.StatTypes.CRIT, CharacterInfo.GetStatForUI( TGEnums.StatTypes.CRIT )  ); 
		this.BasicInfo.Info_lbl_DAANum.text = TGUtil.GetStatValueText( TGEnums.StatTypes.DAA, CharacterInfo.GetStatForUI( TGEnums.StatTypes.DAA )  );
		this.BasicInfo.Info_lbl_DARNum.text = TGUtil.GetStatValueText( TGEnums.StatTypes.DAR, CharacterInfo.GetStatForUI( TGEnums.StatTypes.DAR )  );
		
		//skill
		int SkillSlotIndex = 0;
		
		//ULTIM
		TGSkillsTable.Skill skill = TGSkillsTable.Instance.GetSkill(CharacterInfo.Table.Skills.Ultimate.Skill.Value);
		// The ultimate fills the first slot and is also selected for the detail panel, so each
		// Refresh resets the shown skill details to the ultimate.
		if(skill != null)
		{
			OnClickSkillSlot(skill.Index);
			this.BasicInfo.SKillSlot[SkillSlotIndex++].SetInfo(skill.Index, TGBattleiconsTable.Instance.GetBattleIcon(skill.Icon).Name, 
			                                                           TGUtil.GetSkillTypeIcon(skill), TGUtil.GetSkillRangeIcon(skill));
		}		
		
		//Active 2
		TGSkillsTable.Skill skill1 = TGSkillsTable.Instance.GetSkill(CharacterInfo.Table.Skills.Actives[1].Skill.Value);
		// Of the active skills, only the entry at index 1 is placed in a slot.
		if(skill1 != null)
		{
			this.BasicInfo.SKillSlot[SkillSlotIndex].SetInfo(skill1.Index, TGBattleiconsTable.Instance.GetBattleIcon(skill1.Icon).Name, 
			                                                 TGUtil.GetSkillTypeIcon(skill1), TGUtil.GetSkillRangeIcon(skill1));
			SkillSlotIndex++;
		}
		
		// The leader skill passes its own Index and null type strings, so SetInfo hides its
		// badges, and a click reaches the leader-skill branch of OnClickSkillSlot when the skill
		// table has no entry for that ID.
		TGLeaderskillsTable.LeaderSkill leaderskill = TGLeaderskillsTable.Instance.GetLeaderSkill(CharacterInfo.Table.Skills.LeaderSkill);
		if(leaderskill != null)
		{
			this.BasicInfo.SKillSlot[SkillSlotIndex].SetInfo(leaderskill.Index, TGBattleiconsTable.Instance.GetBattleIcon(leaderskill.Icon).Name,
			                                                 null, null);
			SkillSlotIndex++;
		}
		
		// Slots past the filled ones are hidden; with no leader skill, two slots are filled and
		// slot 2 is hidden.
		for(int i = SkillSlotIndex; i < this.BasicInfo.SKillSlot.Length; ++i)
		{
			this.BasicInfo.SKillSlot[i].gameObject.SetActive(false);
		}
		
		//Exp(level)
		int Level = CharacterInfo.Level;
		int Exp = CharacterInfo.Exp;
		int ExpMin = CharacterInfo.ExpMin;
		int ExpMax = CharacterInfo.ExpMax;
		// The remaining amount is ExpMax - ExpMin - (Exp - ExpMin), which equals ExpMax - Exp.
		// With ExpMin 100, ExpMax 300 and Exp 150 the label reads " : 150" and the bar fill is 50
		// / 200 = 0.25.
		this.BasicInfo.Exp_lbl_ExpNum.text = " : " + ( ExpMax - ExpMin - (Exp - ExpMin )).ToString();
		this.BasicInfo.Exp_progress.fillAmount = (float)(Exp - ExpMin ) / (float)( ExpMax - ExpMin ) ;
		
		// At max level the bar is emptied and the remaining text becomes MAX, overriding the
		// values just set.
		if( Level == CharacterInfo.MaxLevel )
		{
			this.BasicInfo.Exp_progress.fillAmount = 0;
			this.BasicInfo.Exp_lbl_ExpNum.text = "MAX";
		}
		
		// The fill is the raw ratio to the configured maximum, while the label uses integer math
		// capped at 100. With a maximum of 1000, 250 points gives 0.25 and 25%; 1200 points passes
		// a fill ratio of 1.2 but a label of 100%.
		this.BasicInfo.Info_spr_Friendship.fillAmount = (float)(CharacterInfo.FriendShip) / TGEconomyconstsTable.Instance.MainConsts.Friendship.Max;
		this.BasicInfo.Info_lbl_FriendshipNum.text = Mathf.Min( 100, CharacterInfo.FriendShip * 100 / TGEconomyconstsTable.Instance.MainConsts.Friendship.Max ).ToString() + "%";
	}
	
	//equipment tab
	private void TabEquipWndInfo()
	{
		// Builds one EquipPrefab per slot. HeroID 0 reads FriendEquipItems, keyed by ItemIndex
		// into TGItemsTable; own heroes read EquipItems and the player's TGEquipments by ItemID.
		// Slot i is paired with passive i of the character table throughout.
		TGCharacterInfo CharacterInfo = null;
		
		if( HeroID == 0 )
		{
			CharacterInfo = CharacterInfoData;
			
			for( int i = 0; i < CharacterInfo.FriendEquipItems.Length; ++i )
			{
				// A friend slot counts as filled only when its entry exists and has a non-zero
				// ItemIndex.
				if( CharacterInfo.FriendEquipItems[i] != null && CharacterInfo.FriendEquipItems[i].ItemIndex != 0)
				{
					TGItemsTable.Item item = TGItemsTable.Instance.GetItem(CharacterInfo.FriendEquipItems[i].ItemIndex);
					TGPassiveskillsTable.Passive Passive = TGPassiveskillsTable.Instance.GetPassive(CharacterInfo.Table.Skills.Passives[i].Skill.Value);
					
					// Passive text is empty when the item's category differs from passive i's
					// EquipCondition; otherwise it is gray when the item level is below
					// EquipLvCondotion and in the equip text color if not. A requirement of 10
					// with an item at level 7 gives gray text.
					ItemInfo.EquipSlots[i] = new EquipPrefab(TGUtil.GetChild(this.ItemInfo.Root.transform, "UI_HeroInfo_Item_Slot" + i), 
					                                         CharacterInfo.FriendEquipItems[i].ItemID, 
																						item.EquipCategory, 
					                                         item.EquipPart, 
					                                         TGUtil.GetRankIcon( item.Rarity ), 
					                                         item.Icon,
					                                         CharacterInfo.FriendEquipItems[i].LevelString, 
					                                         item.NameSID, 
					                                         Localization.Get(EquipStat(CharacterInfo.FriendEquipItems[i])), 
					                                         (item.EquipCategory != CharacterInfo.Table.Skills.Passives[i].Skill.EquipCondition) ? string.Empty : 
					                                         ((CharacterInfo.Table.Skills.Passives[i].Skill.EquipLvCondotion > CharacterInfo.FriendEquipItems[i].Level) ? TGColors.StrGray : TGColors.StrEquipText) + 
					                                         Localization.Get(Passive.DescSID),
					                                          string.Format(Localization.Get("UIHeroInfoPassiveInfo"+i), Localization.Get("UIHEROLevel")+" "+ CharacterInfo.Table.Skills.Passives[i].Skill.EquipLvCondotion.ToString(),
					                                         TGUtil.GetItemCategory(CharacterInfo.Table.Skills.Passives[i].Skill.EquipCondition),
					                                         Localization.Get(Passive.DescSID)));
				}
				else
				{
					TGPassiveskillsTable.Passive Passive = TGPassiveskillsTable.Instance.GetPassive(CharacterInfo.Table.Skills.Passives[i].Skill.Value);
					// Empty slot: the slot index is cast to both category and part type, which
					// chooses the placeholder icon in EquipPrefab, and every display string is
					// empty. The unlock line, built from the per-slot key UIHeroInfoPassiveInfo
					// plus i, is still filled.
					ItemInfo.EquipSlots[i] = new EquipPrefab(TGUtil.GetChild(this.ItemInfo.Root.transform, "UI_HeroInfo_Item_Slot" + i), 
					                                         CharacterInfo.EquipItems[i].ItemID, 
					                                         (TGEnums.EquipItemCategory)i, 
					                                         (TGEnums.EquipItemPartTypes)i, 
					                                         string.Empty, 
					                                         string.Empty, 
					                                         string.Empty, 
					                                         string.Empty, 
					                                         string.Empty, 
					                                         string.Empty,
					                                         string.Format(Localization.Get("UIHeroInfoPassiveInfo"+i), Localization.Get("UIHEROLevel")+" "+ CharacterInfo.Table.Skills.Passives[i].Skill.EquipLvCondotion.ToString(),
					                                         TGUtil.GetItemCategory(CharacterInfo.Table.Skills.Passives[i].Skill.EquipCondition),
					                                         Localization.Get(Passive.DescSID)));
				}
			}
		}
		else
		{
			CharacterInfo = TGHeroes.Instance.GetHero( HeroID ).CharacterInfo;
			
			for( int i = 0; i < CharacterInfo.EquipItems.Length; ++i )
			{
				
				// An own hero's slot is filled when its ItemID is non-zero, and the item data then
				// comes from the player's equipment store.
				if( CharacterInfo.EquipItems[i].ItemID != 0 )
				{
					TGEquipments.TGEquipmentData item = TGEquipments.Instance.GetItem(CharacterInfo.EquipItems[i].ItemID);
					TGPassiveskillsTable.Passive Passive = TGPassiveskillsTable.Instance.GetPassive(CharacterInfo.Table.Skills.Passives[i].Skill.Value);
					
					ItemInfo.EquipSlots[i] = new EquipPrefab(TGUtil.GetChild(this.ItemInfo.Root.transform, "UI_HeroInfo_Item_Slot" + i), 
					                                         CharacterInfo.EquipItems[i].ItemID, 
					                                         item.ItemTable.EquipCategory, 
					                                         item.ItemTable.EquipPart, 
					                                         TGUtil.GetRankIcon(item.ItemTable.Rarity), 
					                                         item.ItemTable.Icon, 
					                                         item.LevelString, 
					                                         item.ItemTable.NameSID, 
					                                         Localization.Get(EquipStat(item)), 
					                                         (item.ItemTable.EquipCategory != CharacterInfo.Table.Skills.Passives[i].Skill.EquipCondition) ? string.Empty :
					                                         ((CharacterInfo.Table.Skills.Passives[i].Skill.EquipLvCondotion > item.Level) ? TGColors.StrGray : TGColors.StrEquipText) + 
					                                         Localization.Get(Passive.DescSID),
					                                         string.Format(Localization.Get("UIHeroInfoPassiveInfo"+i), 
					                                         Localization.Get("UIHEROLevel") + " " + CharacterInfo.Table.Skills.Passives[i].Skill.EquipLvCondotion.ToString(),
					                                         TGUtil.GetItemCategory(CharacterInfo.Table.Skills.Passives[i].Skill.EquipCondition),
					                                         Localization.Get(Passive.DescSID)));
				}
				else
				{
					TGPassiveskillsTable.Passive Passive = TGPassiveskillsTable.Instance.GetPassive(CharacterInfo.Table.Skills.Passives[i].Skill.Value);
					ItemInfo.EquipSlots[i] = new EquipPrefab(TGUtil.GetChild(this.ItemInfo.Root.transform, "UI_HeroInfo_Item_Slot" + i), 
					                                         CharacterInfo.EquipItems[i].ItemID, 
					                                         (TGEnums.EquipItemCategory)i, 
					                                         (TGEnums.EquipItemPartTypes)i, string.Empty, 
					                                         string.Empty, string.Empty, 
					                                         string.Empty, string.Empty, string.Empty,
					                                         string.Format(Localization.Get("UIHeroInfoPassiveInfo"+i), 
					                                         Localization.Get("UIHEROLevel")+" "+ CharacterInfo.Table.Skills.Passives[i].Skill.EquipLvCondotion.ToString(),
					                                         TGUtil.GetItemCategory(CharacterInfo.Table.Skills.Passives[i].Skill.EquipCondition),
					                                         Localization.Get(Passive.DescSID)));
				}
			}
		}
		
		// Asks the grid to lay its children out again after the slots were rebuilt.
		this.ItemInfo.Grid.repositionNow = true;
	}
	
	/// <summary>
	/// Walks stat type values 1 through 11 and lists only stats whose base value is positive,
	/// adding the bonus to it; base ATK 100 with add 20 gives one line of the ATK caption, " +" and
	/// the formatted 120. Every line ends with a newline, the last included.
	/// </summary>
	private string EquipStat(TGEquipments.TGEquipmentData _EquipedItem)
	{
		string _EquipedItemStat = string.Empty;
		
		for( int i=1; i< 12; i++)
		{
			if( _EquipedItem.GetBase((TGEnums.StatTypes)i) > 0 )
			{
				int StatValue = _EquipedItem.GetBase((TGEnums.StatTypes)i) + _EquipedItem.GetAdd((TGEnums.StatTypes)i);
				_EquipedItemStat += Localization.Get(TGUtil.GetStatText((TGEnums.StatTypes)i).ToString()) + " +" + TGUtil.GetStatValueText((TGEnums.StatTypes)i, StatValue) + "\n";
			}
		}
		return _EquipedItemStat;
	}

	/// <summary>
	/// Fills the transcend tab for SelectedSkill; the point label reads remaining over total, such
	/// as "3 / 10". A stat's Levels are indexed by point level, so at level L the current row reads
	/// Levels[L] and the next row Levels[L + 1], shown only while L + 1 is at most MaxLevel.
	/// </summary>
	private void TabTranscendInfo()
	{
		TGCharacterInfo CharacterInfo = null;
		
		if(HeroID == 0)
		{
			CharacterInfo = CharacterInfoData;
		}
		else
		{
			CharacterInfo = TGHeroes.Instance.GetHero(HeroID).CharacterInfo;
		}
		
		// Set Transcend Point
		TranscendInfo.LblTranscendPoint.text = (CharacterInfo.TranscendPoint - CharacterInfo.UsedTranscendPoint).ToString() + " / " + CharacterInfo.TranscendPoint.ToString();
		
		// Set Exp
		int Level = CharacterInfo.TranscendLevel;
		// Exp is long, so the remaining value below is computed as long; the math otherwise
		// matches the hero level bar.
		long Exp = CharacterInfo.TExp;
		int ExpMin = CharacterInfo.TExpMin;
		int ExpMax = CharacterInfo.TExpMax;
		TranscendInfo.LblTExp.text = " : " + ( ExpMax - ExpMin - ( Exp - ExpMin ) ).ToString();
		TranscendInfo.SprTExp.fillAmount = (float)( Exp - ExpMin ) / (float)( ExpMax - ExpMin ) ;
		
		if( Level == CharacterInfo.TranscendMaxLevel )
		{
			TranscendInfo.SprTExp.fillAmount = 0;
			TranscendInfo.LblTExp.text = "MAX";
		}
		
		// Set Overlap & Transcend Point
		TranscendInfo.LblOverlapPt.text = CharacterInfo.Overlap.ToString();
		TranscendInfo.LblExpPt.text = CharacterInfo.TranscendLevel.ToString();
		
		// Set Not Available
		if( CharacterInfo.IsCanGetTranscendExp() ||
		    CharacterInfo.Table.Transcend.Type == TGEnums.TranscendType.LuckOnly )
		{
			// The not-available overlay is hidden when the character can gain transcend experience
			// or its transcend type is LuckOnly.
			TranscendInfo.GrpNotAvailable.SetActive( false );
		}
		else
		{
			TranscendInfo.GrpNotAvailable.SetActive( true );
		}
		
		if( CharacterInfo.Table.Transcend.Type == TGEnums.TranscendType.LuckOnly )
		{
			// LuckOnly hides the experience bar and the transcend point group and keeps the
			// overlap count.
			TGUtil.GetChild( TranscendInfo.Root.transform, "grp_EXP" ).SetActive( false );
			TGUtil.GetChild( TranscendInfo.Root.transform, "grpTranscend" ).SetActive( false );
		}
		else
		{
			TGUtil.GetChild( TranscendInfo.Root.transform, "grp_EXP" ).SetActive( true );
			TGUtil.GetChild( TranscendInfo.Root.transform, "grpTranscend" ).SetActive( true );
		}
		
		// Set Skill Information
		for( int i = 0; i < TranscendInfo.TSkills.Length; ++i )
		{
			// LuckOnly heroes use only the first transcend skill, and the other frames are hidden.
			// SelectedSkill is reset in Show and otherwise set only through a frame's click
			// handler, so it stays within the visible ones.
			if( CharacterInfo.Table.Transcend.Type == TGEnums.TranscendType.LuckOnly &&
			    i > 0 )
			{
				TranscendInfo.TSkills[i].Frame.gameObject.SetActive( false );
			}
			else
			{
				TranscendInfo.TSkills[i].Frame.gameObject.SetActive( true );
				TranscendInfo.TSkills[i].LblLevel.text = CharacterInfo.TPoint[i].ToString();
				TranscendInfo.TSkills[i].SprIcon.spriteName = TGTranscendstatsTable.Instance.TranscendStats[CharacterInfo.Table.Transcend.Skills[i]].Icon;
			}
		}
		
		// The enlarged copy mirrors the selected frame's sprite, icon and level text set in the
		// loop above, so it must run after that loop.
		TranscendInfo.CurrentSkill.Frame.spriteName = TranscendInfo.TSkills[SelectedSkill].Frame.spriteName;
		TranscendInfo.CurrentSkill.SprIcon.spriteName = TranscendInfo.TSkills[SelectedSkill].SprIcon.spriteName;
		TranscendInfo.CurrentSkill.LblLevel.text = TranscendInfo.TSkills[SelectedSkill].LblLevel.text;
		
		int SkillType = CharacterInfo.Table.Transcend.Skills[SelectedSkill];
		TranscendInfo.LblInfo.text = TGTranscendstatsTable.Instance.TranscendStats[SkillType].Desc;
		
		
		// Set Current Upgrade Status
		TranscendInfo.LblCurrentLevel.text = Localization.Get("UIHEROLevel") + " " + CharacterInfo.TPoint[SelectedSkill];
		
		// The stat type comes from the stat table entry for the selected slot and labels both the
		// current and next rows.
		TGEnums.StatTypes StatType = TGTranscendstatsTable.Instance.TranscendStats[SkillType].Stat;
		TranscendInfo.LblCurrentStat.text = TGUtil.GetStatText(StatType) + " +" + TGUtil.GetStatValueText(StatType, TGTranscendstatsTable.Instance.TranscendStats[SkillType].Levels[CharacterInfo.TPoint[SelectedSkill]].Value);
		
		// Max-level test: with MaxLevel 5, TPoint 5 gives 5 < 6, so the next rows are blank;
		// TPoint 4 shows level 5 with Levels[5].
		if( TGTranscendstatsTable.Instance.TranscendStats[SkillType].MaxLevel < CharacterInfo.TPoint[SelectedSkill] + 1 )
		{
			TranscendInfo.LblNextLevel.text = string.Empty;
			TranscendInfo.LblNextStat.text = string.Empty;
		}
		else
		{
			TranscendInfo.LblNextLevel.text = Localization.Get("UIHEROLevel") + " " + (CharacterInfo.TPoint[SelectedSkill] + 1);
			TranscendInfo.LblNextStat.text = TGUtil.GetStatText(StatType) + " +" + 
				TGUtil.GetStatValueText(StatType, TGTranscendstatsTable.Instance.TranscendStats[SkillType].Levels[CharacterInfo.TPoint[SelectedSkill] + 1].Value);
		}
		
		// Cleared first, because the short-points branch writes a color tag and the cost is then
		// appended with +=.
		TranscendInfo.LblNeedPoint.text = string.Empty;
		
		if( TGTranscendstatsTable.Instance.TranscendStats[SkillType].MaxLevel < CharacterInfo.TPoint[SelectedSkill] + 1 )
		{
			TranscendInfo.LblNeedPoint.text = "Max";
			TranscendInfo.BtnTranscend.isEnabled = false;
		}
		else
		{
			TranscendInfo.BtnTranscend.isEnabled = true;
			int NeedPoint = TGTranscendstatsTable.Instance.TranscendStats[SkillType].Levels[CharacterInfo.TPoint[SelectedSkill]].NeedPoint;
			
			// With too few remaining points the button is disabled and the cost gets the NGUI
			// color tag prefix; 3 remaining against a cost of 5 shows a colored "5pt".
			if( CharacterInfo.TranscendPoint - CharacterInfo.UsedTranscendPoint < NeedPoint )
			{
				TranscendInfo.BtnTranscend.isEnabled = false;
				TranscendInfo.LblNeedPoint.text = "[ff5511]";
			}
			
			TranscendInfo.LblNeedPoint.text += NeedPoint.ToString() + "pt";
		}
	}

	private void TabStoryWndInfo()
	{
		TGCharacterInfo CharacterInfo = null;

		if(HeroID == 0)
		{
			CharacterInfo = CharacterInfoData;
		}
		else
		{
			CharacterInfo = TGHeroes.Instance.GetHero(HeroID).CharacterInfo;
		}

		// Title and story take the table's NameSID and Desc as they are.
		this.StoryInfo.lblTitle.text = CharacterInfo.Table.NameSID;
		this.StoryInfo.lblStory.text = CharacterInfo.Table.Desc;
	}
	
	private void OnVoice()
	{
		// Plays a voice chosen by GetRandomVoiceID(3, 7) for CharacterInfoData's character, which
		// Show sets for both own and friend heroes.
		TGSoundManager.Instance.PlayVoice(this.CharacterInfoData.CharacterID, TGSoundManager.Instance.GetRandomVoiceID(3, 7));
	}
	
	private void OnPreview()
	{
		// Stopping by name before starting makes a second click restart the popup load rather than
		// run two at once; this works because the coroutine is started by string.
		StopCoroutine("ShowPreview");
		StartCoroutine("ShowPreview");
	}
	
	/// <summary>
	/// Shows the wait ring while the full illustration loads into the popup, then hides the top bar
	/// and the model slot; without a TGUICharIllust in the popup only the ring is shown and hidden.
	/// </summary>
	private IEnumerator ShowPreview()
	{
		TGWaitRing.Instance.Show(string.Empty, true);
		TGUICharIllust illust = MainInfo.HeroAllImagePopup.GetComponentInChildren<TGUICharIllust>();
		if(illust != null)
		{
			yield return TGUtil.SetIllustImageRoutine(illust, 
				MainInfo.TexHero.GetPrefab(), TGADV.Facial.Normal, TGLoader.AssetType.VOLITILE, true);
			TGUITopBar.Instance.Hide();
			MainInfo.HeroAllImagePopup.SetActive(true);
			MainInfo.ResourcesSlot.gameObject.SetActive(false);
		}
		TGWaitRing.Instance.Hide();
	}
	
	/// <summary>
	/// The model slot comes back only when the illustration is hidden, meaning model mode was
	/// active before the preview opened.
	/// </summary>
	private void OnPreviewClose()
	{
		MainInfo.HeroAllImagePopup.SetActive(false);
		TGUITopBar.Instance.Show();
		if(MainInfo.TexHero.gameObject.activeSelf == false)
			MainInfo.ResourcesSlot.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// onpop true, as Refresh passes, always takes the illustration branch; a button click passes
	/// false and toggles between illustration and model.
	/// </summary>
	private void OnResources(bool onpop = false)
	{
		StartCoroutine(OnResourcesRoutine(onpop));
	}
	
	/// <summary>
	/// Model branch: hides the illustration, waits for the slot to load the character from
	/// CharacterInfoData, then scales it, adds the touch collider and starts an animation; the wait
	/// ring covers both branches.
	/// </summary>
	private IEnumerator OnResourcesRoutine(bool onpop)
	{
		TGWaitRing.Instance.Show(string.Empty, true);
		
		if(MainInfo.TexHero.gameObject.activeSelf && !onpop)
		{
			MainInfo.TexHero.gameObject.SetActive(false);
			MainInfo.ResourcesSlot.gameObject.SetActive(true);

			yield return TGLoader.Instance.StartCoroutine(MainInfo.ResourcesSlot.SetCharacter(CharacterInfoData, false));

			TGCharprefabsTable.CharPrefab CharacterPrefab = null;
			
			// The prefab comes from TGHeroes for own heroes and from the friend data otherwise;
			// only its pivot scale is read.
			if(FriendInfoData == null)
				CharacterPrefab = TGHeroes.Instance.GetHero(HeroID).CharacterInfo.CharacterPrefab;
			else
				CharacterPrefab = FriendInfoData.CharacterInfo.CharacterPrefab;

			GameObject CharRoot = TGUtil.GetChild(MainInfo.ResourcesSlot.transform, "root");			
			// Scale is the constant times the prefab's pivot scale on x and y and the constant
			// alone on z; pivot scale (2, 1) gives (0.054, 0.027, 0.027).
			CharRoot.transform.localScale = new Vector3(TGWndHeroInfo.CharacterReosurceSize * CharacterPrefab.Pivots.Scale.x, 
			                                            CharacterReosurceSize * CharacterPrefab.Pivots.Scale.y, 
			                                            TGWndHeroInfo.CharacterReosurceSize);
			
			SetTouchHero();
			
			// touched is set before the first animation so taps during it are ignored.
			touched = true;
			OnPlayRandomAnimation();
		}
		else
		{
			MainInfo.TexHero.gameObject.SetActive(true);
			MainInfo.ResourcesSlot.gameObject.SetActive(false);
		}
		TGWaitRing.Instance.Hide();
	}
	
	/// <summary>
	/// The capsule collider and UIButtonMessage are added only once; later calls find the collider
	/// and keep the existing setup, so OnTouchHero is bound a single time.
	/// </summary>
	private void SetTouchHero()
	{
		CapsuleCollider collider = TGUtil.GetChild(MainInfo.ResourcesSlot.transform, "root").GetComponent<CapsuleCollider>();
		if(collider == null)
		{
			collider = TGUtil.GetChild(MainInfo.ResourcesSlot.transform, "root").AddComponent<CapsuleCollider>();
			collider.radius = 100;
			collider.height = 400;
			collider.center = new Vector3(0, 120, 0);
			UIButtonMessage message = collider.gameObject.AddComponent<UIButtonMessage>();
			message.target = this.gameObject;
			message.functionName = "OnTouchHero";
		}
	}
	
	/// <summary>
	/// Ends every animation cycle: returns to a looping battle_idle and clears touched so the next
	/// tap can start another.
	/// </summary>
	private void OnBattleIdleAnimation()
	{
		SkeletonAnimation anim = TGUtil.GetChild(MainInfo.ResourcesSlot.transform, "root").GetComponent<SkeletonAnimation>();
		anim.loop = true;
		anim.AnimationName = "battle_idle";
		touched = false;
	}
	
	/// <summary>
	/// Names the random animation picks from; only move loops, the rest play once.
	/// </summary>
	private string[] animationNames = {
		"move", "skill1", "skill2", "win", "attack"
	};
	
	private string preAnimationName = string.Empty;
	
	/// <summary>
	/// First play: Random.Range(0, 5) on ints yields 0 to 4, so move has a 1 in 5 chance and
	/// OnOnceAnimation's 1 in 4 pick gives each other name 1 in 5 as well. Later plays exclude the
	/// previous name and pick evenly among the other four.
	/// </summary>
	private void OnPlayRandomAnimation()
	{
		if(preAnimationName == string.Empty)
		{
			int random = UnityEngine.Random.Range(0, 5);
			if(random == 0) OnLoopAnimation();
			else OnOnceAnimation();
		}
		else
		{
			List<string> tempPickableNames = new List<string>();
			
			for (int i = 0; i < animationNames.Length; i++)
			{
				if (!animationNames[i].Equals(preAnimationName))
				{
					tempPickableNames.Add(animationNames[i]);
				}
			}
			
			int index = UnityEngine.Random.Range(0, tempPickableNames.Count);
			string animationName = tempPickableNames[index];
			
			if(animationName.Equals("move"))
			{
				OnLoopAnimation();
			}
			else
			{
				OnOnceAnimation(animationName);
			}
		}
	}
	
	/// <summary>
	/// A looping animation has no completion event to end it, so Invoke switches to battle_idle
	/// after 2 seconds.
	/// </summary>
	private void OnLoopAnimation()
	{
		SkeletonAnimation anim = TGUtil.GetChild(MainInfo.ResourcesSlot.transform, "root").GetComponent<SkeletonAnimation>();
		anim.loop = true;
		anim.AnimationName = "move";
		preAnimationName = anim.AnimationName;
		Invoke("OnBattleIdleAnimation", 2.0f);
	}
	
	private void OnOnceAnimation()
	{
		// Range(0, 4) yields 0 to 3, one value per single-play name.
		int random = UnityEngine.Random.Range(0, 4);
		switch(random)
		{
		case 0:
			OnOnceAnimation("skill1");
			break;
		case 1:
			OnOnceAnimation("skill2");
			break;
		case 2:
			OnOnceAnimation("win");
			break;
		case 3:
			OnOnceAnimation("attack");
			break;
		}
	}

	/// <summary>
	/// Subscribes to Complete for this one play; AnimationCompleteEvent removes the handler again,
	/// so handlers do not pile up across plays.
	/// </summary>
	private void OnOnceAnimation(string name)
	{
		SkeletonAnimation anim = TGUtil.GetChild(MainInfo.ResourcesSlot.transform, "root").GetComponent<SkeletonAnimation>();
		anim.loop = false;
		anim.AnimationName = name;
		preAnimationName = name;
		anim.state.Complete += AnimationCompleteEvent;
	}
	
	private void AnimationCompleteEvent(Spine.AnimationState state, int trackIndex, int loopCount)
	{		
		SkeletonAnimation anim = TGUtil.GetChild(MainInfo.ResourcesSlot.transform, "root").GetComponent<SkeletonAnimation>();
		anim.state.Complete -= AnimationCompleteEvent;
		OnBattleIdleAnimation();
	}
	
	/// <summary>
	/// Called through UIButtonMessage on the model collider; ignored while the illustration is
	/// shown or an animation is still running.
	/// </summary>
	public void OnTouchHero()
	{
		if(MainInfo.TexHero.gameObject.activeSelf == true)
		{
			return;
		}

		if(touched == false)
		{
			touched = true;
			SkeletonAnimation anim = TGUtil.GetChild(MainInfo.ResourcesSlot.transform, "root").GetComponent<SkeletonAnimation>();
			anim.loop = true;
			anim.AnimationName = "idle";
			OnPlayRandomAnimation();
		}
	}

	/// <summary>
	/// Own heroes only; the All filter makes GoEquip pass all three passive categories.
	/// </summary>
	private void OnEquip()
	{
		if( this.HeroID == 0 )
		{
			return;
		}

		this.TmpFilter = TGEnums.EquipItemPartTypes.All;
		TGScreenTransition.Instance.StartTransition(GoEquip);
	}
	
	private void OnEvolution()
	{
		if( HeroID == 0 )
		{
			return;
		}
		
		TGScreenTransition.Instance.StartTransition(GoWndEvolution);
	}
	
	private void OnThrough()
	{
		if( HeroID == 0 )
		{
			return;
		}
		
		TGScreenTransition.Instance.StartTransition(GoWndThrough);
	}

	private void OnTownGo()
	{
		// The button is shown only with friend data, which supplies the UserUID read inside the
		// transition callback.
		TGScreenTransition.Instance.StartTransition(()=>{
			TGUserManager.Instance.ReqFriendTownInfo(FriendInfoData.UserUID);
		});
	}

	private void OnFollow()
	{
		if(this.FriendInfoData != null)
		{
			// HelperType Follow or 0 counts as already followed, so the button unfollows; any
			// other value follows.
			if(this.FriendInfoData.HelperType == TGEnums.TGHelperType.Follow || (int)this.FriendInfoData.HelperType == 0)
			{
				UnFollow(this.FriendInfoData);
			}
			else
			{
				Follow(this.FriendInfoData);
			}
		}
	}
	
	/// <summary>
	/// Fetches the current follow counts and sends the request only while below MaxFollowCount; a
	/// limit of 30 with 30 follows shows the limit message instead. The callback refreshes the
	/// button whatever the Success value.
	/// </summary>
	public void Follow(TGUserData userdata)
	{
		int myFollowCount = 0;
		int myFollowerCount = 0;
		TGUserManager.Instance.UpdateFollowFollowerCnt(out myFollowCount, out myFollowerCount);
		
		if(TGMasterInfos.Instance.MaxFollowCount > myFollowCount)
		{
			TGUserManager.Instance.ReqOnFollow(userdata.UserUID, (bool Success, TGUserData _userdata)=>{FollowBtnRefresh();});
		}
		else
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, Localization.Get("UIFriendLimitFollow"), TGUIMsg.MsgType.OK, null, null);
		}
	}
	
	public void UnFollow(TGUserData userdata)
	{
		TGUserManager.Instance.ReqOnUnFollow(userdata.UserUID, (bool Success, TGUserData _userdata)=>{FollowBtnRefresh();});
	}
	
	/// <summary>
	/// Uses the same followed test as OnFollow and writes the key string into the button label;
	/// without friend data the label is left as it is.
	/// </summary>
	public void FollowBtnRefresh()
	{
		if(this.FriendInfoData != null)
		{
			if(this.FriendInfoData.HelperType == TGEnums.TGHelperType.Follow || (int)this.FriendInfoData.HelperType == 0)
			{
				this.MainInfo.btn_Follow.GetComponentInChildren<UILabel>().text = "UIFriendFollowCancel2";
			}
			else
			{
				this.MainInfo.btn_Follow.GetComponentInChildren<UILabel>().text = "UIFriendFollow";
			}
		}
	}
	
	/// <summary>
	/// Runs after the screen transition. Weapon maps to passive 0's EquipCondition, Armor to 1,
	/// Pendant to 2 and All to all three; any other value, NA and Ring included, leaves the list
	/// empty. TmpFilter is reset afterwards so the next entry starts with no filter.
	/// </summary>
	private void GoEquip()
	{
		if( HeroID == 0 )
		{
			return;
		}
		
		// This window hides itself before the next one opens, with this GameObject passed as the
		// previous window.
		Hide();
		
		List<TGEnums.EquipItemCategory> FilterCategories = new List<TGEnums.EquipItemCategory>();
		
		if( this.TmpFilter == TGEnums.EquipItemPartTypes.Weapon )
		{
			FilterCategories.Add( CharacterInfoData.Table.Skills.Passives[0].Skill.EquipCondition );
		}
		else if( this.TmpFilter == TGEnums.EquipItemPartTypes.Armor )
		{
			FilterCategories.Add( CharacterInfoData.Table.Skills.Passives[1].Skill.EquipCondition );
		}
		else if( this.TmpFilter == TGEnums.EquipItemPartTypes.Pendant )
		{
			FilterCategories.Add( CharacterInfoData.Table.Skills.Passives[2].Skill.EquipCondition );
		}
		else if( this.TmpFilter == TGEnums.EquipItemPartTypes.All )
		{
			FilterCategories.Add( CharacterInfoData.Table.Skills.Passives[0].Skill.EquipCondition );
			FilterCategories.Add( CharacterInfoData.Table.Skills.Passives[1].Skill.EquipCondition );
			FilterCategories.Add( CharacterInfoData.Table.Skills.Passives[2].Skill.EquipCondition );
		}
		
		
		TGWndOpenHelper.Instance.ShowEquipItemNew(this.gameObject, HeroID, FilterCategories, this.TmpFilter);

		this.TmpFilter = TGEnums.EquipItemPartTypes.NA;
	}

	private void GoWndEvolution()
	{
		if( HeroID == 0 )
		{
			return;
		}
		
		Hide();
		TGWndOpenHelper.Instance.ShowHeroPromoteNew(this.gameObject, HeroID);
	}
	
	private void GoWndThrough()
	{
		if( HeroID == 0 )
		{
			return;
		}
		
		Hide();
		TGWndOpenHelper.Instance.ShowHeroLimitExceed(gameObject, HeroID);
	}
	
	private void OnTapDEV(GameObject _obj)
	{
		// Shows an OK dialog with the UIPrefaring text; the argument is not read.
		TGWndOpenHelper.Instance.ShowConfirmWnd("", Localization.Get("UIPrefaring"), TGUIMsg.MsgType.OK, null, null);
	}
	
	/// <summary>
	/// Only the root passed in stays active; its tab button is disabled and its on-state image
	/// shown, and the other three tabs get the reverse.
	/// </summary>
	private void OnTap(GameObject _obj)
	{
		this.BasicInfo.Root.SetActive(_obj == this.BasicInfo.Root);
		this.BasicInfo.TabBtn.isEnabled = _obj != this.BasicInfo.Root;
		this.BasicInfo.TabBtnOn.SetActive(_obj == this.BasicInfo.Root);
		
		this.ItemInfo.Root.SetActive(_obj == this.ItemInfo.Root);
		this.ItemInfo.TabBtn.isEnabled = _obj != this.ItemInfo.Root;
		this.ItemInfo.TabBtnOn.SetActive(_obj == this.ItemInfo.Root);
		
		this.TranscendInfo.Root.SetActive(_obj == this.TranscendInfo.Root);
		this.TranscendInfo.TabBtn.isEnabled = _obj != this.TranscendInfo.Root;
		this.TranscendInfo.TabBtnOn.SetActive(_obj == this.TranscendInfo.Root);
		
		this.StoryInfo.Root.SetActive(_obj == this.StoryInfo.Root);
		this.StoryInfo.TabBtn.isEnabled = _obj != this.StoryInfo.Root;
		this.StoryInfo.TabBtnOn.SetActive(_obj == this.StoryInfo.Root);
		
		// Repeats the transcend button rule from TabTranscendInfo: disabled at max level or when
		// remaining points are below the next cost.
		if( this.TranscendInfo.Root.activeSelf )
		{
			TGCharacterInfo CharacterInfo = null;
			
			if(HeroID == 0)
			{
				CharacterInfo = CharacterInfoData;
			}
			else
			{
				CharacterInfo = TGHeroes.Instance.GetHero(HeroID).CharacterInfo;
			}
			
			int SkillType = CharacterInfo.Table.Transcend.Skills[SelectedSkill];
			
			if( TGTranscendstatsTable.Instance.TranscendStats[SkillType].MaxLevel < CharacterInfo.TPoint[SelectedSkill] + 1 )
			{
				TranscendInfo.BtnTranscend.isEnabled = false;
			}
			else
			{
				TranscendInfo.BtnTranscend.isEnabled = true;
				int NeedPoint = TGTranscendstatsTable.Instance.TranscendStats[SkillType].Levels[CharacterInfo.TPoint[SelectedSkill]].NeedPoint;
				
				if( CharacterInfo.TranscendPoint - CharacterInfo.UsedTranscendPoint < NeedPoint )
				{
					TranscendInfo.BtnTranscend.isEnabled = false;
				}
			}
		}
		
		ItemInfo.Grid.repositionNow = true;
	}
	
	#region Equipment
		
	/// <summary>
	/// Bound by name from each EquipPrefab; stores the slot's part type so GoEquip opens the
	/// equipment list filtered to it.
	/// </summary>
	private void OnClickSlot(TGEnums.EquipItemPartTypes _TmpFilter)
	{
		if( HeroID == 0 )
		{
			return;
		}
		
		this.TmpFilter = _TmpFilter;
		
		TGScreenTransition.Instance.StartTransition(GoEquip);
	}
	
	private void OnHold(EquipPrefab Btn, TGEnums.EquipItemPartTypes InType)
	{
		// Empty slots (ID 0) are ignored. PressBtn and pressID are kept for GoItemInfo, which runs
		// after the transition.
		if( Btn == null || Btn.ID == 0 )
		{
			return;
		}

		this.PressBtn = Btn;
		this.pressID = this.PressBtn.ID;
		TGScreenTransition.Instance.StartTransition(GoItemInfo);
	}
	
	/// <summary>
	/// IDs are tried in the skill table first, and an ID not found there is read as a leader skill.
	/// Skill text shows ratios as percentages: Intensity.Calc 1.5 gives 150, LinkEffect.PowerUp 1.2
	/// gives 20 and ContEffect.prob 0.3 gives 30.
	/// </summary>
	public void OnClickSkillSlot(int ID)
	{
		TGSkillsTable.Skill skill = TGSkillsTable.Instance.GetSkill(ID);

		if(skill != null)
		{
			GameObject grp3 = TGUtil.GetChild(BasicInfo.Root.transform, "grp_3");
			
			TGUtil.GetChild(grp3.transform, "Name").GetComponent<UILabel>().text = skill.NameSID;
			TGUtil.GetChild(grp3.transform, "Desc").GetComponent<UILabel>().text = string.Format(Localization.Get(skill.Desc), Mathf.RoundToInt(skill.Intensity.Calc * 100));
			TGUtil.GetChild(grp3.transform, "DescSub").GetComponent<UILabel>().text = string.Format(Localization.Get(skill.EffectDesc), Mathf.RoundToInt((skill.LinkEffect.PowerUp - 1f)*100), Mathf.RoundToInt(skill.ContEffect.prob * 100));
			TGUtil.GetChild(grp3.transform, "Turn").GetComponent<UILabel>().text = string.Format(Localization.Get("HeroInfoCoolTiem"), skill.Turn);
		}
		else
		{
			TGLeaderskillsTable.LeaderSkill leaderskill = TGLeaderskillsTable.Instance.GetLeaderSkill(ID);
			
			GameObject grp3 = TGUtil.GetChild(BasicInfo.Root.transform, "grp_3");
			
			TGUtil.GetChild(grp3.transform, "Name").GetComponent<UILabel>().text = leaderskill.NameSID;
			// Leader skill descriptions take as many percent arguments as there are effects, up to
			// two; with no effects the raw Desc is shown without localization.
			if(leaderskill.Effects.Count > 1)
				TGUtil.GetChild(grp3.transform, "Desc").GetComponent<UILabel>().text = string.Format(Localization.Get(leaderskill.Desc), Mathf.RoundToInt(leaderskill.Effects[0].Value * 100), Mathf.RoundToInt(leaderskill.Effects[1].Value * 100));
			else if(leaderskill.Effects.Count > 0)
				TGUtil.GetChild(grp3.transform, "Desc").GetComponent<UILabel>().text = string.Format(Localization.Get(leaderskill.Desc), Mathf.RoundToInt(leaderskill.Effects[0].Value * 100));
			else
				TGUtil.GetChild(grp3.transform, "Desc").GetComponent<UILabel>().text = leaderskill.Desc;
				
			TGUtil.GetChild(grp3.transform, "DescSub").GetComponent<UILabel>().text = string.Empty;
			TGUtil.GetChild(grp3.transform, "Turn").GetComponent<UILabel>().text = string.Empty;
		}
	}
	
	/// <summary>
	/// With friend data the detail comes from FriendEquipItems at the held slot's part type,
	/// clamped down to TGGlobal.MaxEquipPartsNum; own heroes look the item up by pressID in
	/// TGEquipments.
	/// </summary>
	private void GoItemInfo()
	{
		Hide();
		
		if( HeroID == 0 )
		{
			int EquipTypeInt = (int)this.PressBtn.EquipType <= TGGlobal.MaxEquipPartsNum ? (int)this.PressBtn.EquipType : TGGlobal.MaxEquipPartsNum;
			TGWndOpenHelper.Instance.ShowItemStatDetail(gameObject, CharacterInfoData.FriendEquipItems[EquipTypeInt], 0);
		}
		else
		{
			TGWndOpenHelper.Instance.ShowItemStatDetail(gameObject, TGEquipments.Instance.GetItem(this.pressID), 0);
		}
		
	}
	
	#endregion
	
}
