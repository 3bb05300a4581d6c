/*
 * Shows the results of a multi-draw as a row of cards, one GachaPrefab per entry in mGachaList,
 * where card i shows TGGachaProcedure.Instance.LastGachaInfos[i]. Awake builds the wrappers, hides
 * every card child and hides the window. SetGachaHero or SetGachaItem then clears all card panels,
 * shows the window and starts a coroutine that reveals the cards one at a time. In the hero flow,
 * duplicates that turn into items are collected in mChangeItemPrefabs during the first pass and
 * are flipped to their item panel only after every hero card is shown. Clicking a kept hero card
 * opens that hero's info through OnHeroInfo.
 */
using System.Collections.Generic;
using UnityEngine;

public class TGUIWndGacha10 : MonoBehaviour
{
    /// <summary>
    /// Card roots in result order; results past the end of this array are never shown, and cards
    /// past the end of the results stay hidden.
    /// </summary>
    public GameObject[] mGachaList;
    public UIButton btClose;
    
    private List<GachaPrefab> mGachaPrefabs;
    /// <summary>
    /// Cards whose hero is shown first and then replaced by an item; HeroAnimation rebuilds this
    /// list on each run.
    /// </summary>
    private List<GachaPrefab> mChangeItemPrefabs;

    private UILabel lblTitle;

    void Awake()
    {
        mGachaPrefabs = new List<GachaPrefab>();

        EventDelegate.Set(btClose.onClick, delegate
        {
            OnClose();
        });

        // Every direct child of each card is hidden here, so no panel can appear until a reveal
        // method turns on its own panel.
        for(int i = 0; i < mGachaList.Length; ++i)
        {
            mGachaPrefabs.Add( new GachaPrefab(mGachaList[i]) );

            for(int ii = 0; ii < mGachaList[i].transform.childCount; ++ii)
            {
                mGachaList[i].transform.GetChild(ii).gameObject.SetActive(false);
            } // for
        }

        lblTitle = TGUtil.GetChild( transform, "lbl_title" ).GetComponent<UILabel>();
        lblTitle.text = string.Empty;

        // The window starts hidden and only becomes visible through SetGachaHero or SetGachaItem.
        Hide();
    } // Awake

    public void SetGachaHero()
    {
        // With no procedure instance the method returns before changing anything, so the window
        // stays hidden.
        if ( null == TGGachaProcedure.Instance )
        {
            return;
        }

        lblTitle.text = Localization.Get( "UIGachaDetailInfo" );

        // Clears the panels left over from a previous draw, because each reveal turns on only the
        // cards that have a result.
        SetDisableCards();

        gameObject.SetActive(true);

        // The window is activated before this call because Unity cannot start a coroutine on an
        // inactive GameObject.
        StartCoroutine( HeroAnimation() );
    } // SetGachaHero

    public void SetGachaItem()
    {
        if ( null == TGGachaProcedure.Instance )
        {
            return;
        }

        lblTitle.text = string.Empty;

        SetDisableCards();

        gameObject.SetActive(true);

        StartCoroutine( ItemEquipAnimation() );
    } // SetGachaItem

    void SetDisableCards()
    {
        for(int i = 0; i < mGachaPrefabs.Count; ++i)
        {
            mGachaPrefabs[i].HeroSlot.SetActive(false);
            mGachaPrefabs[i].ItemSlot.SetActive(false);
            mGachaPrefabs[i].ItemEquip.SetActive(false);
        } // for
    } // SetDisableCards

    System.Collections.IEnumerator HeroAnimation()
    {
		mChangeItemPrefabs = new List<GachaPrefab>();

        // First pass: each card that has a result is shown as a hero, with 0.1 s between cards,
        // and the coroutine decides whether the card keeps the hero or later turns into an item.
        for(int i = 0; i < mGachaPrefabs.Count; ++i)
        {
			bool isSame = false;

            if ( TGGachaProcedure.Instance.LastGachaInfos.Count > i )
            {
    			if ( null != TGHeroes.Instance)
    			{
    				TGHeroes.TGHeroSlot slot = TGHeroes.Instance.GetHeroByBaseIndex(TGGachaProcedure.Instance.LastGachaInfos[i]);
    				// A card can only be converted when a hero slot is found for this result and
    				// the character's table has OverlapItem set.
    				if ( null != slot && slot.CharacterInfo.Table.OverlapItem )
    				{
    					List<int> sameIndexs = GetSameHeros( TGGachaProcedure.Instance.LastGachaInfos[i] );
						// Example: the results are [5,7,5] and hero 5 has TranscendPoint 1, so
						// sameIndexs is [0,2]. Because 2 > 1, card 0 keeps the hero and card 2 is
						// converted. With TranscendPoint 2, the count is not greater than that, so
						// both cards are converted.
						if(sameIndexs.Count > slot.CharacterInfo.TranscendPoint)
						{
							if(sameIndexs[0] != i)
							{
								isSame = true;
								mChangeItemPrefabs.Add(mGachaPrefabs[i]);
							}
						}
						else
						{
							isSame = true;
							mChangeItemPrefabs.Add(mGachaPrefabs[i]);
						}
    				}
    			}

				// Converted cards get no index and no handler here, so only kept heroes are wired
				// to OnHeroInfo.
				if(isSame == false)
				{
	                mGachaPrefabs[i].SetButtonIndex(i);
	                // The event is cleared before the handler is added, so drawing again with the
	                // same card does not stack a second OnHeroInfo call.
	                mGachaPrefabs[i].ButtonEvent = null;
	                mGachaPrefabs[i].ButtonEvent += (OnHeroInfo);
				}
			
	            // Every card with a result is shown as a hero first, including the ones queued for
	            // conversion.
	            mGachaPrefabs[i].SetHero( TGGachaProcedure.Instance.LastGachaInfos[i] );

                yield return TGUtil.GetWaitForSeconds(0.1f);
            }
        } // for

        // Second pass: after a short pause, the queued cards switch from their hero panel to the
        // item panel in order.
        yield return TGUtil.GetWaitForSeconds(0.3f);

		for(int i = 0; i < mChangeItemPrefabs.Count; i++)
		{
			mChangeItemPrefabs[i].SetItem();
			yield return TGUtil.GetWaitForSeconds(0.1f);
		}
        
    } // HeroAnimation

	/// <summary>
	/// Returns, in ascending order, the position of every result equal to index. For example,
	/// results [5,7,5] and index 5 give [0,2]. When index is taken from the results, the list is
	/// never empty, and its first entry is the earliest copy.
	/// </summary>
	List<int> GetSameHeros(int index)
	{
		List<int> indexList = new List<int>();
		for(int i=0; i<TGGachaProcedure.Instance.LastGachaInfos.Count; ++i)
		{
			if(index == TGGachaProcedure.Instance.LastGachaInfos[i])
			{
				indexList.Add(i);
			}
		}
		return indexList;
	}

    /// <summary>
    /// The equipment flow shows each card with a result through SetEquip, 0.1 s apart; it does no
    /// duplicate handling and wires no click handler.
    /// </summary>
    System.Collections.IEnumerator ItemEquipAnimation()
    {
        for(int i = 0; i < mGachaPrefabs.Count; ++i)
        {
            if ( TGGachaProcedure.Instance.LastGachaInfos.Count > i )
            {
                mGachaPrefabs[i].SetEquip( TGGachaProcedure.Instance.LastGachaInfos[i] );

                yield return TGUtil.GetWaitForSeconds(0.1f);
            }
        } // for
    } // ItemEquipAnimation

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// index is a card position, and the shown result at that position is the character index
    /// handed to the hero info view, with this window as the first argument.
    /// </summary>
    public void OnHeroInfo(int index)
    {
        if ( null != TGGachaProcedure.Instance )
        {
            int charIndex = TGGachaProcedure.Instance.LastGachaInfos[index];

            TGGachaProcedure.Instance.HeroInfo.Show(gameObject, charIndex);
        }
    } // OnHeroInfo

    public void OnClose()
    {
        // The window is hidden before control goes back to the procedure, which leaves the
        // previous scene.
        Hide();

		TGGachaProcedure.Instance.BackToPrevScene();
    } // OnClose

    /// <summary>
    /// Wraps one card object: three panels (hero, hero-piece item, equipment), their widgets, and
    /// the index and delegate used for clicks.
    /// </summary>
    public class GachaPrefab
    {
        public delegate void GachaButtonEvent(int index);
        public GachaButtonEvent ButtonEvent;

        public GameObject HeroSlot;
        public GameObject ItemSlot;
        public GameObject ItemEquip;

        public UITexture heroPortrait;
        public UISprite heroAttr;
        public UISprite heroJop;
        public UISprite heroRank;
        public UILabel heroLevel;
        public UILabel heroName;

        public UITexture itemIcon;
        public UISprite itemRank;
        public UILabel itemCount;
        public UILabel itemName;

        public UITexture equipIcon;
        public UISprite equipRank;
        public UISprite equipType;
        public UILabel equipCount;
        public UILabel equipName;

        /// <summary>
        /// ButtonIndex is shared by both click paths; whichever of SetButtonIndex or
        /// SetItemEquipButtonIndex ran last decides the index sent on click.
        /// </summary>
        public int ButtonIndex;
        /// <summary>
        /// Stays -1 until SetHero runs; SetItem reads it to find the hero it converts.
        /// </summary>
        public int CharIndex = -1;
        public int EquipIndex = -1;

        /// <summary>
        /// Looks up the three panels and each widget by child name under the given card; every name
        /// must exist, because each result is used right away.
        /// </summary>
        public GachaPrefab(GameObject obj)
        {
            HeroSlot = TGUtil.GetChild( obj.transform, "UIWiz_HeroSlots" );
            ItemSlot = TGUtil.GetChild( obj.transform, "UIWiz_ItemSlot" );
            ItemEquip = TGUtil.GetChild( obj.transform, "UIWiz_ItemEquip" );

            heroPortrait = TGUtil.GetChild( HeroSlot.transform, "sprCharicon_Portrait" ).GetComponent<UITexture>();
            heroAttr = TGUtil.GetChild( HeroSlot.transform, "sprAttr" ).GetComponent<UISprite>();
            heroJop = TGUtil.GetChild( HeroSlot.transform, "sprJob" ).GetComponent<UISprite>();
            heroRank = TGUtil.GetChild( HeroSlot.transform, "sprRank" ).GetComponent<UISprite>();
            heroLevel = TGUtil.GetChild( HeroSlot.transform, "lblLevel" ).GetComponent<UILabel>();
            heroName = TGUtil.GetChild( HeroSlot.transform, "lblStat" ).GetComponent<UILabel>();

            itemIcon = TGUtil.GetChild( ItemSlot.transform, "texIcon" ).GetComponent<UITexture>();
            itemRank = TGUtil.GetChild( ItemSlot.transform, "sprRank" ).GetComponent<UISprite>();
            itemCount = TGUtil.GetChild( ItemSlot.transform, "lblOwner" ).GetComponent<UILabel>();
            itemName = TGUtil.GetChild( ItemSlot.transform, "lblStat" ).GetComponent<UILabel>();

            equipIcon = TGUtil.GetChild(ItemEquip.transform, "texIcon").GetComponent<UITexture>();
            equipRank = TGUtil.GetChild(ItemEquip.transform, "sprRank").GetComponent<UISprite>();
            equipType = TGUtil.GetChild(ItemEquip.transform, "IconType").GetComponent<UISprite>();
            equipCount = TGUtil.GetChild(ItemEquip.transform, "lblOwner").GetComponent<UILabel>();
            equipName = TGUtil.GetChild(ItemEquip.transform, "lblStat").GetComponent<UILabel>();
        } // GachaPrefab

        /// <summary>
        /// Hides the other two panels, fills the hero widgets when the character is found, then
        /// pops the hero panel in. If the character is missing, the panel still pops in with its
        /// old contents.
        /// </summary>
        public void SetHero(int charIndex)
        {
            CharIndex = charIndex;
            ItemSlot.SetActive(false);
            ItemEquip.SetActive(false);

            TGCharsTable.Character character = TGCharsTable.Instance.GetCharacter( charIndex );
            if ( null != character )
            {
                TGCharprefabsTable.CharPrefab charPrefab = TGCharprefabsTable.Instance.GetCharPrefab( charIndex );
                if ( null != charPrefab )
                {
                    heroPortrait.mainTexture = TGUtil.GetCharacterIconTexture( charPrefab );                    
                }

                heroAttr.spriteName = TGUtil.GetAttrIcon( character.Stats.ATTR );
                heroJop.spriteName = TGUtil.GetJobIcon( character.Stats.Job );
                heroRank.spriteName = TGUtil.GetRankIcon( character.Rarity );
                // The level label is cleared because the draw result shows no level.
                heroLevel.text = string.Empty;
                heroName.text = Localization.Get( character.NameSID );
            }
            
            HeroSlot.GetComponent<UIButton>().NeedSetOriScale = false;
            HeroSlot.GetComponent<UIButton>().OriScale = Vector3.one;
            // The panel starts at five times its size and shrinks to normal scale over 0.1 s; the
            // button's OriScale is set to that same final scale of one.
            HeroSlot.transform.localScale = (Vector3.one) * 5;
            TweenScale.Begin(HeroSlot, 0.1f, new Vector3(1f, 1f, 1f));              
            HeroSlot.SetActive(true);
        } // SetHero

        /// <summary>
        /// Must run after SetHero on the same card, since it depends on the CharIndex that SetHero
        /// stored.
        /// </summary>
        public void SetItem()
        {
            HeroSlot.SetActive(false);
            ItemEquip.SetActive(false);

			if(CharIndex == -1) //영웅을 못 얻었다면 조각아이템도 없음
			{
				ItemSlot.SetActive(false);
				return;
			}
			
			TGCharsTable.Character character = TGCharsTable.Instance.GetCharacter( CharIndex );
			if(character == null)
			{
				ItemSlot.SetActive(false);
				return;
			}
			
			// The item comes from a table indexed by rarity minus one: a rarity 3 hero uses
			// Raritys[2].
			int itemIndex = TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Reduction.Raritys[character.Rarity - 1];

			TGItemsTable.Item item = TGItemsTable.Instance.GetItem(itemIndex);
            if ( null != item )
            {
				if ( null != TGLoader.Instance) 
				{
					// The icon texture is only replaced when the loader exists; otherwise the icon
					// from the last use stays.
					itemIcon.mainTexture = TGLoader.Load("Textures/Item_Icon/" + item.Icon, "tex") as Texture;
				}
				
                itemRank.spriteName = TGUtil.GetRankIcon( item.Rarity );
                itemCount.text = "X1";
                itemName.text = Localization.Get( item.NameSID );
            }

            // X scale starts at 0 and grows to 1 over 0.1 s, so the item panel widens from a
            // vertical line.
            ItemSlot.transform.localScale = new Vector3(0, 1f, 1f);
            TweenScale.Begin(ItemSlot, 0.1f, new Vector3(1f, 1f, 1f));
            ItemSlot.SetActive(true);
            TGSoundManager.Instance.PlaySound( 1061, true );
        } // SetItem

        /// <summary>
        /// Stores the equipment index, hides the other panels and pops the equipment panel in from
        /// five times its size; the widgets are filled only when the item is found.
        /// </summary>
        public void SetEquip(int equipIndex)
        {
            EquipIndex = equipIndex;
            HeroSlot.SetActive(false);
            ItemSlot.SetActive(false);

            TGItemsTable.Item item = TGItemsTable.Instance.GetItem(equipIndex);
            if (item != null)
            {
				if ( null != TGLoader.Instance) 
				{
					equipIcon.mainTexture = TGLoader.Load("Textures/Item_Icon/" + item.Icon, "tex") as Texture;
				}
				
                equipRank.spriteName = TGUtil.GetRankIcon(item.Rarity);
                equipType.spriteName = TGUtil.GetItemCategoryIcon(item.EquipCategory);
                equipCount.text = "X1";
                equipName.text = Localization.Get(item.NameSID);
            }

            ItemEquip.transform.localScale = (Vector3.one) * 5;
            TweenScale.Begin(ItemEquip, 0.1f, new Vector3(1f, 1f, 1f));
            ItemEquip.SetActive(true);
        } // SetEquip
        
        /// <summary>
        /// EventDelegate.Set replaces the button's existing onClick listeners, so calling this
        /// again does not add a second click call.
        /// </summary>
        public void SetButtonIndex(int index)
        {
            ButtonIndex = index;

            UIButton buttonHero = HeroSlot.GetComponent<UIButton>();
            if ( null != buttonHero )
            {
                EventDelegate.Set(buttonHero.onClick, delegate
                {
                    ClickedHero();
                });
            }
        } // SetButtonIndex

        public void ClickedHero()
        {
            if ( null != ButtonEvent )
            {
                ButtonEvent(ButtonIndex);
            }
        } // ClickedHero

        /// <summary>
        /// Same as SetButtonIndex, but for the equipment panel's button; both panels fire the same
        /// ButtonEvent.
        /// </summary>
        public void SetItemEquipButtonIndex(int index)
        {
            ButtonIndex = index;

            UIButton buttonItem = ItemEquip.GetComponent<UIButton>();
            if ( null != buttonItem )
            {
                EventDelegate.Set(buttonItem.onClick, delegate
                {
                    ClickedItemEquip();
                });
            }
        } // SetItemEquipButtonIndex

        public void ClickedItemEquip()
        {
            if ( null != ButtonEvent )
            {
                ButtonEvent(ButtonIndex);
            }
        } // ClickedItemEquip
    } // class GachaPrefab

} // class TGUIWndGacha10
