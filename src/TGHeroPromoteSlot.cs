/*
 * Shows one hero as a promotion candidate with up to three required material slots: Awake caches
 * the widgets, SetInfo stores the hero and calls Refresh, and a click on the slot passes the
 * SpawnID to the promote window. Refresh fills the material slots in order, wires each to open the
 * item's detail, dims those the bag cannot cover, and builds one status line from promotability,
 * level and materials.
 */
using UnityEngine;

class TGHeroPromoteSlot : MonoBehaviour
{
    /// <summary>
    /// Widgets of one material slot, found under grp_MaterialItem0 to grp_MaterialItem2; ItemIndex
    /// records the item shown there.
    /// </summary>
    public class PromoteMaterial
    {
        public int ItemIndex;
        public GameObject Root;
        public UILabel    LblNum;
        public UITexture SprItemIcon;
        public UISprite SprRank;
        public UISprite SprDimmed;
		public GameObject iconOff;
    }

	PromoteMaterial[] PromoteMaterials = new PromoteMaterial[3];

    TGHeroes.TGHeroSlot     InventorySlot;
    GameObject HeroSlot;
    UISprite SprJob;
    UISprite SprAttribute;
    UILabel LblName;
    UISprite SprRank;
    UITexture TexHeroIcon;
    UILabel LblError;
    UILabel LblLevel;

    UILabel LabelUpgrade;

	void Awake()
    {
        HeroSlot = TGUtil.GetChild(transform, "HroSlot");
        SprJob = TGUtil.GetChild(HeroSlot.transform, "sprJob").GetComponent<UISprite>();
        SprAttribute = TGUtil.GetChild(HeroSlot.transform, "sprAttribute").GetComponent<UISprite>();
        SprRank = TGUtil.GetChild(HeroSlot.transform, "sprRank").GetComponent<UISprite>();
        TexHeroIcon = TGUtil.GetChild(HeroSlot.transform, "sprCharicon_Portrait").GetComponent<UITexture>();
        LblName = TGUtil.GetChild(transform, "lblHeroName").GetComponent<UILabel>();
        LblError = TGUtil.GetChild(transform, "lblErrorInfo").GetComponent<UILabel>();
        LblLevel = TGUtil.GetChild(transform, "lblLevel").GetComponent<UILabel>();
        LabelUpgrade = TGUtil.GetChild(transform, "lblUpgrade").GetComponent<UILabel>();

		for(int i=0;i<3;++i)
			PromoteMaterials[i] = new PromoteMaterial();

		for(int i=0;i<3;++i)
		{
            PromoteMaterials[i].Root = TGUtil.GetChild(transform, "grp_MaterialItem" + i.ToString());
            PromoteMaterials[i].LblNum = TGUtil.GetChild(TGUtil.GetChild(transform, "grp_MaterialItem" + i.ToString()).transform, "lblNum").GetComponent<UILabel>();
			PromoteMaterials[i].SprItemIcon = TGUtil.GetChild(TGUtil.GetChild(transform, "grp_MaterialItem" + i.ToString()).transform, "sprItemIcon2").GetComponent<UITexture>();
            PromoteMaterials[i].SprRank = TGUtil.GetChild(TGUtil.GetChild(transform, "grp_MaterialItem" + i.ToString()).transform, "sprRank").GetComponent<UISprite>();
            PromoteMaterials[i].SprDimmed = TGUtil.GetChild(TGUtil.GetChild(transform, "grp_MaterialItem" + i.ToString()).transform, "sprDimmed").GetComponent<UISprite>();
            PromoteMaterials[i].iconOff = TGUtil.GetChild(TGUtil.GetChild(transform, "grp_MaterialItem" + i.ToString()).transform, "sprDimmed_off");
        }
	}

    void OnClick()
    {
		TGWndHeroPromoteSelect.Instance.OnShowHeroPromote(InventorySlot.SpawnID);
	}
	
	public void SetInfo(TGHeroes.TGHeroSlot InInventorySlot)
    {
       	InventorySlot = InInventorySlot;
		Refresh();
	}
	
	public void Refresh()
    {
        SprJob.spriteName = TGUtil.GetJobIcon(InventorySlot.CharacterInfo.Table.Job);
        SprAttribute.spriteName = TGUtil.GetAttrIcon(InventorySlot.CharacterInfo.Attribute);
        LblName.text = InventorySlot.CharacterInfo.Table.NameSID;
        SprRank.spriteName = TGUtil.GetRankIcon(InventorySlot.CharacterInfo.Table.Rarity);
        TexHeroIcon.mainTexture = TGUtil.GetCharacterIconTexture(InventorySlot.CharacterInfo.CharacterPrefab);
        LblLevel.text = InventorySlot.CharacterInfo.LevelString;

        // Count is the next free material slot; required items missing from TGItemsTable are
        // skipped without using a slot, so filled slots stay packed from slot 0.
        int Count = 0;
		for(int i=0; i<InventorySlot.CharacterInfo.Table.Promoting.ReqItems.Items.Count; ++i)
		{
			TGItemsTable.Item ItemTable = TGItemsTable.Instance.GetItem(InventorySlot.CharacterInfo.Table.Promoting.ReqItems.Items[i].Value);
			if (ItemTable == null)
				continue;
			
			PromoteMaterials[Count].iconOff.gameObject.SetActive(false);
			PromoteMaterials[Count].ItemIndex = InventorySlot.CharacterInfo.Table.Promoting.ReqItems.Items[i].Value;
			PromoteMaterials[Count].Root.SetActive(true);
			PromoteMaterials[Count].LblNum.text = InventorySlot.CharacterInfo.Table.Promoting.ReqItems.Items[i].Count.ToString();
			PromoteMaterials[Count].SprItemIcon.mainTexture = TGLoader.Load("Textures/Item_Icon/" + ItemTable.Icon ,"tex") as Texture;
            PromoteMaterials[Count].SprRank.spriteName = TGUtil.GetRankIcon(ItemTable.Rarity);
			// ItemTable is declared inside the loop body, so each closure captures its own item,
			// and EventDelegate.Set replaces the previous handler, so repeated Refresh calls do
			// not stack clicks. The click hides the promote window inside a screen transition and
			// opens the bag item detail for that item.
			EventDelegate.Set(PromoteMaterials[Count].Root.GetComponent<UIButton>().onClick, delegate()
			{
				TGScreenTransition.Instance.StartTransition(delegate()
				{
					TGWndHeroPromoteSelect.Instance.Hide();
					TGWndOpenHelper.Instance.ShowBagageItemDetail(TGWndHeroPromoteSelect.Instance.gameObject, ItemTable);
				}, false, false);
			});
			
			// Dimmed when the bag holds fewer than the required count, e.g. owning 2 of a required
			// 5.
			if ( TGBagage.Instance.GetItemCount(ItemTable.Index)  < InventorySlot.CharacterInfo.Table.Promoting.ReqItems.Items[i].Count)
			{
				PromoteMaterials[Count].SprDimmed.gameObject.SetActive(true);
			}
			else
			{
				PromoteMaterials[Count].SprDimmed.gameObject.SetActive(false);
			}

	        Count++;
	    }
        // Unused slots show the off icon, are never dimmed and lose their click handler, so a slot
        // filled for an earlier hero with more materials does nothing when tapped.
        for (int i = Count; i < 3; ++i)
        {
			PromoteMaterials[i].iconOff.gameObject.SetActive(true);
			PromoteMaterials[i].SprDimmed.gameObject.SetActive(false);
			PromoteMaterials[i].Root.GetComponent<UIButton>().onClick.Clear();
        }

        LabelUpgrade.text = TGUtil.GetCharUpgradeString(InventorySlot.CharacterInfo);

        // Default text, kept only when no check below fails.
        LblError.text = Localization.Get("UITextAvailablePromote");

        if (!InventorySlot.CharacterInfo.Table.Promoting.isPromotable)
        {
            LblError.text = TGColors.StrNegative + Localization.Get("UIImpossiblePromote");
        }
        else
        {
            bool hasError = false;

            // The hero must have reached its table MaxLv to promote.
            if (InventorySlot.CharacterInfo.Level < InventorySlot.CharacterInfo.Table.MaxLv)
            {
                LblError.text = TGColors.StrNegative + string.Format(Localization.Get("UINeedMinLevel"), " Lv." + InventorySlot.CharacterInfo.Table.MaxLv.ToString());
                hasError = true;
            }

            // Uses HasItem over every required item, including ones the slot loop skipped, and
            // stops at the first shortfall. Without a level error it replaces the default text;
            // with one it appends after a comma, e.g. a hero at level 30 of MaxLv 40 missing one
            // material shows the level message, a comma and the material message, each in the
            // negative color.
            for (int i = 0; i < InventorySlot.CharacterInfo.Table.Promoting.ReqItems.Items.Count; ++i)
            {
                if (!TGBagage.Instance.HasItem(InventorySlot.CharacterInfo.Table.Promoting.ReqItems.Items[i].Value, InventorySlot.CharacterInfo.Table.Promoting.ReqItems.Items[i].Count))
                {
                    if (!hasError)
                        LblError.text = string.Empty;
                    if (LblError.text != string.Empty)
                        LblError.text += ", ";
                    LblError.text += TGColors.StrNegative + Localization.Get("UINeedMaterial");
                    break;
                }
            }
        }
    }
}
