/*
 * Drives one slot in item, equipment, shop and hero lists. It shows an icon, a count or level,
 * rank, type and several state markers, and it forwards clicks to a target window. Init runs once:
 * it caches child widgets by name and wires the UIEventTrigger so that a click calls OnSelected
 * and a hold calls OnHold. Each Set method fills ItemTableData, the ids and the selected, disabled
 * and proper flags, then calls SetUI, which draws the slot from those fields. OnSelected applies
 * the sell and decompose limits before it sends TargetFunction with ReturnIndex to TargetObj.
 * Update hides the slot's child root while the slot sits outside a vertical band.
 */
using System;
using UnityEngine;
using static TGEnums;

public class TGItemSelSlot : MonoBehaviour
{
	/// <summary>
	/// Recorded by each Set method: the item and equipment setters mark ITEMSELECT, and the table
	/// and hero setters mark ITEMSHOP.
	/// </summary>
	public enum ParentWndTypeEnum
	{
		ITEMSELECT,
		ITEMSHOP,
	}

    // texture
	[NonSerialized][HideInInspector]
	private UITexture	texCharImg;			// 영웅 시트 이미지

	private UISprite sprForgeImg;			// 대장간 이동 이미지

	/// <summary>
	/// Name of the method that OnSelected calls on TargetObj through SendMessage; when it is empty,
	/// clicks do nothing.
	/// </summary>
	[NonSerialized][HideInInspector]
    public string TargetFunction = string.Empty;
	[NonSerialized][HideInInspector]
    public GameObject TargetObj;
	/// <summary>
	/// The value sent with TargetFunction; the item and equipment setters set it to ItemID when
	/// they are given -1.
	/// </summary>
	[NonSerialized][HideInInspector]
    public long ReturnIndex;

    /// <summary>
    /// The slot's first child, which Update switches off to hide the visuals while the slot object
    /// itself stays active.
    /// </summary>
    private UnityEngine.GameObject ChildRoot;

    private UITexture ItemIcon;

    private UILabel LblWear;
    private UILabel ItemCount;
    private UILabel LblStat;

    private UnityEngine.GameObject ReInfoce;

	private UISprite Selected;
    private UISprite Proper;
    private UISprite NotAllowed;
    private UISprite SpriteRank;
    private UISprite TypeIcon;
    private UISprite SprNew;

	private long ItemID;
	private int ItemIndex;

	[NonSerialized][HideInInspector]
    public TGBagage.TGItemData ItemData;

	[NonSerialized][HideInInspector]
    public TGEquipments.TGEquipmentData EquipmentData;

    private TGCharsTable.Character HeroTable;
    public TGItemsTable.Item ItemTableData;
    /// <summary>
    /// The last table row whose icon was loaded; SetUI reloads the texture only when the row index
    /// changes.
    /// </summary>
    private TGItemsTable.Item LastItemTableData;

	/// <summary>
	/// The owner whose portrait is loaded into texCharImg; -1 means none yet, and SetEquipmentInfo
	/// reloads the portrait only when the owner differs.
	/// </summary>
	private long LastOwner = -1;		// 마지막 장비를들고있는 사람.

	/// <summary>
	/// When true, Update keeps ChildRoot shown wherever the slot is positioned.
	/// </summary>
	[NonSerialized][HideInInspector]
    public bool DontNeedToDeactive;
	[NonSerialized][HideInInspector]
    public bool IsSelected;
	[NonSerialized][HideInInspector]
    public bool IsProper;
	[NonSerialized][HideInInspector]
    public bool IsDisable;

    private ParentWndTypeEnum ParentWndType;

	/// <summary>
	/// Guards Init so that the widget lookups and event wiring happen only once per component.
	/// </summary>
	private bool	Initialize;

    void Awake()
    {
        Init();
    }

    /// <summary>
    /// 아이템 선택
    /// </summary>
    public void OnSelected()
    {
        // Disabled slots and slots without a target function ignore clicks.
        if (IsDisable)
            return;

        if (TargetFunction == string.Empty)
            return;

	    // 아이템 팔기시 
		if(TGWndItemBagage.Instance && TGWndItemBagage.Instance.EquipmentSelectRoot.activeSelf && TGWndItemBagage.Instance.IsSellMode)
		{
			// 팔수없는 아이템은 선택이 안된다는 경고창
		    if(ItemTableData.isSellable == false)
		    {
				// In the bag window's sell mode, a non-sellable item only raises the warning
				// dialog, and the target is not messaged.
				TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, string.Format(Localization.Get("UIImpossibleSell")), TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None);
				return;
		    }
			
		}
		
		if(TGWndEquipmentSelect.Instance && TGWndEquipmentSelect.Instance.EquipmentSelectRoot.activeSelf)
		{
			if(TGWndEquipmentSelect.Instance.isSellMode || TGWndEquipmentSelect.Instance.isDescompMode)
			{
				// While the equipment window is selling or decomposing, equipment held by a hero
				// (Owner above 0) cannot be picked.
				if(EquipmentData.Owner > 0)
				{
					TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, string.Format(Localization.Get("UITextItemWarningOwnerSelect")), TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None);
					return;					
				}
			}
		}

		// Passes ReturnIndex as the SendMessage argument.
		if(TargetObj)
            TargetObj.SendMessage(TargetFunction, ReturnIndex);
    }

    /// <summary>
    /// 로비에서는 길게 누르면 아이템 정보 표시
    /// </summary>
    public void OnHold()
    {
        // Opens the item details through a screen transition that calls GoItemInfo; ItemInfo does
        // the same for callers outside the hold gesture.
        if(TargetObj)
            TGScreenTransition.Instance.StartTransition(GoItemInfo, false, false);
    }

    public void ItemInfo()
    {
        if (TargetObj)
            TGScreenTransition.Instance.StartTransition(GoItemInfo, false, false);
    }

    private void GoItemInfo()
    {
        if (TargetObj)
        {
            // Hides the window that owns this slot before the detail window opens over it.
            TargetObj.GetComponent<TGWndBase>().Hide();

            if (ItemTableData.Type == ItemTypes.Equipment)
            {
                // When the id is not in TGEquipments, the detail window gets index 0 instead of
                // the table index.
                if (TGEquipments.Instance.GetItem(ItemID) == null)
                {
                    TGWndOpenHelper.Instance.ShowItemStatDetail(TargetObj, TGEquipments.Instance.GetItem(ItemID), 0);    
                }
                else
                {
                    TGWndOpenHelper.Instance.ShowItemStatDetail(TargetObj, TGEquipments.Instance.GetItem(ItemID), ItemTableData.Index);    
                }
                
            }
            else
            {
                TGWndOpenHelper.Instance.ShowBagageItemDetail(TargetObj, TGItemsTable.Instance.GetItem(ItemTableData.Index));
            }
        }

        // Runs even without a target, so the hold progress bar is released whenever the transition
        // calls back.
        TGPressProgressbar.Instance.OnReleaseSlot();
    }

    /// <summary>
    /// 초기화
    /// </summary>
    private void Init()
    {
        if (Initialize)
            return;
        Initialize = true;

        // Expects the slot to have at least one child, which becomes ChildRoot.
        ChildRoot = transform.GetChild(0).gameObject;

        if (gameObject.GetComponent<UIEventTrigger>() == null)
            gameObject.AddComponent<UIEventTrigger>();

        // Clearing the click, press and release lists before adding keeps OnSelected from being
        // registered more than once on a trigger that already existed.
        gameObject.GetComponent<UIEventTrigger>().onClick.Clear();
        gameObject.GetComponent<UIEventTrigger>().onPress.Clear();
        gameObject.GetComponent<UIEventTrigger>().onRelease.Clear();

        gameObject.GetComponent<UIEventTrigger>().onClick.Add(new EventDelegate(this, "OnSelected"));

        EventDelegate EvProgPress = new EventDelegate(this, "OnHold");

        gameObject.GetComponent<UIEventTrigger>().onHold.Add(EvProgPress);
		
        // The portrait, forge icon, proper marker, wearing label and stat label are optional and
        // stay null when their child is absent; the other children are looked up without a check.
        if(TGUtil.GetChild(transform, "sprCharicon_Portrait") != null)
            texCharImg   = TGUtil.GetChild(transform, "sprCharicon_Portrait").GetComponent<UITexture>();
        
        if(TGUtil.GetChild(transform, "sprCharicon_Workshop") != null)
            sprForgeImg   = TGUtil.GetChild(transform, "sprCharicon_Workshop").GetComponent<UISprite>();
        
        ItemIcon  = TGUtil.GetChild(transform, "texIcon").GetComponent<UITexture>();
        ItemCount = TGUtil.GetChild(transform, "lblOwner").GetComponent<UILabel>();

        Selected  = TGUtil.GetChild(transform, "sprSelected").GetComponent<UISprite>();
        Proper = TGUtil.GetChild(transform, "sprProper") == null ? null : TGUtil.GetChild(transform, "sprProper").GetComponent<UISprite>();
        NotAllowed = TGUtil.GetChild(transform, "Disable").GetComponent<UISprite>();

        TypeIcon = TGUtil.GetChild(transform, "IconType").GetComponent<UISprite>();
        SpriteRank = TGUtil.GetChild(transform, "sprRank").GetComponent<UISprite>();

        SprNew = TGUtil.GetChild(transform, "sprNew").GetComponent<UISprite>();

        if(TGUtil.GetChild(transform, "lblWearing") != null)
            LblWear   = TGUtil.GetChild(transform, "lblWearing").GetComponent<UILabel>();

        if(TGUtil.GetChild(transform, "lblStat") != null)
            LblStat   = TGUtil.GetChild(transform, "lblStat").GetComponent<UILabel>();        
    }

    /// <summary>
    /// 아이템 슬롯 정보 갱신
    /// </summary>
    public void SetItemInfo(TGBagage.TGItemData InItemData, bool InIsSelected,  bool InIsDisable, bool InIsProper = false, long InReturnIndex = -1)
    {
        Init();
        ParentWndType       = ParentWndTypeEnum.ITEMSELECT;
        ItemData            = InItemData;
        ItemTableData       = TGItemsTable.Instance.GetItem(InItemData.ItemIndex);
		ItemID              = InItemData.ItemID;
		ItemIndex           = InItemData.ItemIndex;
        // -1 means no explicit return value, so ReturnIndex becomes ItemID: an item with id 5012
        // reports 5012 when it is clicked.
        if (InReturnIndex == -1)
            ReturnIndex = ItemID;
        else
            ReturnIndex = InReturnIndex;
        ItemCount.text      = InItemData.ItemCount.ToString();
        IsSelected          = InIsSelected;
        IsDisable           = InIsDisable;
        IsProper            = InIsProper;

        // The new badge follows the bag's current entry for this id, not the data that was passed
        // in.
        if (TGBagage.Instance.GetItem(ItemID).IsNew)
            SprNew.gameObject.SetActive(true);
        else
            SprNew.gameObject.SetActive(false);
        SetUI();
    }

    /// <summary>
    /// 장비 슬롯 정보 갱신
    /// </summary>
    public void SetEquipmentInfo(TGEquipments.TGEquipmentData InEquipmentData, bool InIsSelected,  bool InIsDisable, bool InIsProper = false, long InReturnIndex = -1)
    {
        // Equipment that is null, or that is no longer in TGEquipments, leaves the slot as it was.
        if (InEquipmentData == null || TGEquipments.Instance.GetItem(InEquipmentData.ItemID) == null)
            return;

        Init();
        ParentWndType       = ParentWndTypeEnum.ITEMSELECT;
        EquipmentData       = InEquipmentData;
        ItemTableData       = TGItemsTable.Instance.GetItem(InEquipmentData.ItemIndex);
		ItemID              = InEquipmentData.ItemID;
		ItemIndex           = InEquipmentData.ItemIndex;

        // Tracks whether the owner portrait or the forge icon is shown, which decides whether
        // their shared parent is visible.
        bool bUseParentObject = false;
        
        // 장비를 가진 영웅이 있을경우
		if (texCharImg)
		{

			if ((int)InEquipmentData.Owner > 0)
			{
				// Loads the owner's icon texture only when the owner has changed since the last
				// call.
				if (LastOwner == -1 || LastOwner != InEquipmentData.Owner)
				{
					LastOwner = InEquipmentData.Owner;

					TGHeroes.TGHeroSlot pHero = TGHeroes.Instance.GetHero(InEquipmentData.Owner);

					texCharImg.mainTexture = TGUtil.GetCharacterIconTexture(pHero.CharacterInfo.CharacterPrefab);
				}

                texCharImg.transform.gameObject.SetActive(true);

                if (sprForgeImg)              
                    sprForgeImg.transform.gameObject.SetActive(false);

                bUseParentObject = true;
			}
			else
                texCharImg.transform.gameObject.SetActive(false);
		}

        if(sprForgeImg)
        {
            // Equipment in the town's reinforce list shows the forge icon for its equip part in
            // place of the owner portrait.
            if(TGHolyTownManager.Instance.ReinforceItems.Contains(InEquipmentData.ItemID))
            {
                string pForgeIcon = TGUtil.GetForgeIconName(InEquipmentData.ItemTable.EquipPart);
                bUseParentObject = true;

                sprForgeImg.transform.gameObject.SetActive(true);
                texCharImg.transform.gameObject.SetActive(false);

                sprForgeImg.spriteName = pForgeIcon;
            }
            else
            {
                sprForgeImg.transform.gameObject.SetActive(false);
            }
        }

		// Hides the shared parent when neither the portrait nor the forge icon is in use.
		if (texCharImg)
			texCharImg.transform.parent.gameObject.SetActive(bUseParentObject);
        
        if (InReturnIndex == -1)
            ReturnIndex = ItemID;
        else
            ReturnIndex = InReturnIndex;
        IsSelected          = InIsSelected;
        IsDisable           = InIsDisable;
        IsProper            = InIsProper;

        if (EquipmentData.IsNew)
            SprNew.gameObject.SetActive(true);
        else
            SprNew.gameObject.SetActive(false);
        SetUI();
    }

    /// <summary>
    /// 아이템 테이블 정보로 슬롯 정보 갱신
    /// </summary>
    public void SetInfoByTable(TGItemsTable.Item InItemData, bool InIsSelected = false,  bool InIsDisable = false, bool InIsProper = false, long InReturnIndex = -1, string count = "" )
    {
        Init();
        ParentWndType       = ParentWndTypeEnum.ITEMSHOP;
        // Table-only slots have no bag entry and an id of 0, and ReturnIndex is taken as given, -1
        // included.
        ItemData            = null;
        ItemTableData       = InItemData;
        ItemID              = 0L;
        ReturnIndex         = InReturnIndex;
        // A count of "3" shows as "X3"; a null or empty count leaves the label blank.
        ItemCount.text      = !string.IsNullOrEmpty(count) ? "X" + count : string.Empty;
        IsSelected          = InIsSelected;
        IsDisable           = InIsDisable;
        IsProper            = InIsProper;
        SetUI();
    }

    /// <summary>
    /// 영웅 테이블 정보로 슬롯 정보 갱신
    /// </summary>
    public void SetCharacter(TGCharsTable.Character InCharacter)
    {
        Init();
        ParentWndType       = ParentWndTypeEnum.ITEMSHOP;
        ItemData            = null;
        HeroTable           = InCharacter;
        // Clearing ItemTableData sends SetUI down its hero branch.
        ItemTableData       = null;
        ItemID              = 0L;
        ReturnIndex         = -1;
        ItemCount.text      = string.Empty;
        IsSelected          = false;
        IsDisable           = false;
        IsProper            = false;
        SetUI();
    }

    /// <summary>
    /// 슬롯 UI 갱신
    /// </summary>
    private void SetUI()
    {
		// Turns the slot back on, since it may have been hidden before being reused.
		base.gameObject.SetActive(true);

        // Hero slots load the character's square icon and blank every item marker except the rank,
        // then skip the item drawing below.
        if (ItemTableData == null)
        {
            if(HeroTable != null)
            {
                ItemIcon.mainTexture = TGLoader.Load("Textures/Character_Icon/Character_Icon_Square/" + TGCharprefabsTable.Instance.GetCharPrefab(HeroTable.CharPrefab).IconSquare, "tex") as Texture;
                ItemIcon = TGUtil.GetChild(transform, "texIcon").GetComponent<UITexture>();
                ItemCount.text = string.Empty;
                Selected.spriteName = string.Empty;
                NotAllowed.spriteName = string.Empty;
                TypeIcon.spriteName = string.Empty;
                SpriteRank.spriteName = TGUtil.GetRankIcon(HeroTable.Rarity);
                SprNew.spriteName = string.Empty;            
            }
            return;
        }

        // Skips reloading the icon texture when the same table row is shown again.
        if (LastItemTableData == null || LastItemTableData.Index != ItemTableData.Index)
        {
            LastItemTableData = ItemTableData;
            ItemIcon.mainTexture = TGLoader.Load("Textures/Item_Icon/" + ItemTableData.Icon, "tex") as Texture;
        }

        if(IsSelected)
            Selected.gameObject.SetActive(true);
        else
            Selected.gameObject.SetActive(false);

        if(Proper != null)
        {
			if(IsProper)
				Proper.gameObject.SetActive(true);
			else
				Proper.gameObject.SetActive(false);
        }

        if (IsDisable)
			NotAllowed.gameObject.SetActive(true);
		else
			NotAllowed.gameObject.SetActive(false);

		if (LblWear != null)
			LblWear.gameObject.SetActive(false);

        if (SpriteRank != null)
            SpriteRank.gameObject.SetActive(true);

        // The equip-item window is checked first; when neither window is active, the stat stays NA
        // and the label shows the item name.
        TGEnums.StatTypes pStatType = TGEnums.StatTypes.NA;
        if (TGWndEquipItem.Instance != null && TGWndEquipItem.Instance.EquipmentSelectRoot.activeSelf)
            pStatType = TGWndEquipItem.Instance.CurrentStat;
        else if (TGWndEquipmentSelect.Instance != null && TGWndEquipmentSelect.Instance.EquipmentSelectRoot.activeSelf)
            pStatType = TGWndEquipmentSelect.Instance.CurrentStat;
        UpdateStatInfo(pStatType);



        switch (ItemTableData.Type)
        {
            case ItemTypes.Equipment:
                if (EquipmentData != null)
                {
                    // Equipment slots show the level string in the count label instead of a count.
                    ItemCount.text = EquipmentData.LevelString;
                }
                // 타입
                TypeIcon.gameObject.SetActive(true);
                TypeIcon.spriteName = TGUtil.GetItemCategoryIcon(ItemTableData.EquipCategory);

                if (SpriteRank != null)
                {
                    SpriteRank.spriteName = TGUtil.GetRankIcon(ItemTableData.Rarity);
                }

                if (LblWear != null)
                {
                    // The wearing label appears only for equipment that has an owner.
                    if (EquipmentData != null && EquipmentData.Owner != 0L)
                        LblWear.gameObject.SetActive(true);
                    else
                        LblWear.gameObject.SetActive(false);

                }
                break;
            case ItemTypes.BattleUsing:
                // Battle items hide the rank object while still setting its sprite.
                TGUtil.GetChild(transform, "sprRank").SetActive(false);
				
				if(SpriteRank != null)
					SpriteRank.spriteName = TGUtil.GetRankIcon(ItemTableData.Rarity);
				
                TypeIcon.gameObject.SetActive(false);

				if(LblWear != null)
					LblWear.gameObject.SetActive(false);
				else if(TGUtil.GetChild(transform, "lblWearing") != null)
					TGUtil.GetChild(transform, "lblWearing").SetActive(false);
                // Marks the item as worn when ReturnIndex matches any equipped battle-item entry;
                // the wearing label was hidden just above, so items with no match stay unmarked.
                for(int i=0; i<TGMasterInfos.Instance.BattleItems.Length; i++)
                {
                    if(TGMasterInfos.Instance.BattleItems[i] == ReturnIndex)
                    {
						if(LblWear != null)
							LblWear.gameObject.SetActive(true);
						else if(TGUtil.GetChild(transform, "lblWearing") != null)
							TGUtil.GetChild(transform, "lblWearing").SetActive(true);
                        break;
                    }
                }
                break;
            default:
				// Other item types show their rank and no type icon.
				if(SpriteRank != null)
					SpriteRank.spriteName = TGUtil.GetRankIcon(ItemTableData.Rarity);
				
                TypeIcon.gameObject.SetActive(false);
                break;
        }
    }

    public void UpdateStatInfo(TGEnums.StatTypes CurrentStat)
    {
        // With no stat selected, the label shows the item's name key; otherwise it shows the
        // stat's text, ": " and the equipment's total for that stat.
        if(LblStat != null && CurrentStat == StatTypes.NA)
        {
            LblStat.text = ItemTableData.NameSID;
        }
        else if(LblStat != null )
        {
            LblStat.text = TGUtil.GetStatText(CurrentStat) + ": " + EquipmentData.GetTotal(CurrentStat);
        }
    }

    void Update()
    {
        // While the transform is flagged as changed, ChildRoot is shown only when world y is
        // within -2 to 2: a y of 2.5 hides it, and a y of 1.9 shows it.
        if (transform.hasChanged && !DontNeedToDeactive)
        {
            if (transform.position.y < -2)
            {
                // Calls SetActive only when the state actually changes, so unchanged frames do no
                // extra work.
                if (ChildRoot.activeSelf)
                    ChildRoot.SetActive(false);
            }
            else if (transform.position.y > 2)
            {
                if (ChildRoot.activeSelf)
                    ChildRoot.SetActive(false);
            }
            else
            {
                if (!ChildRoot.activeSelf)
                    ChildRoot.SetActive(true);
            }
        }
        else if (DontNeedToDeactive)
        {
            if (!ChildRoot.activeSelf)
                ChildRoot.SetActive(true);
        }
    }
}
