/*
 * Shows one hero as a limit exceed candidate: Awake caches the child widgets by name, SetInfo
 * stores the hero and calls Refresh, which fills the portrait, level and upgrade labels and states
 * whether another limit exceed is possible, and a click hands the hero's SpawnID to the limit
 * exceed window. Refresh reads the stored slot, so it needs SetInfo to have run first.
 */
using UnityEngine;

class TGHeroLimitExceedSlot : MonoBehaviour
{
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

    UILabel LblLimitExceedEffect;
    UILabel LblLimitExceedRemainCount;

	/// <summary>
	/// Icon widgets are looked up under the HroSlot child, the labels directly under this object.
	/// </summary>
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

        LblLimitExceedEffect = TGUtil.GetChild(transform, "lblLimitExceededEffect").GetComponent<UILabel>();
        LblLimitExceedRemainCount = TGUtil.GetChild(transform, "lblResidualNum").GetComponent<UILabel>();
	}

    void OnClick()
    {
		TGWndHeroLimitExceedSelect.Instance.OnShowHeroLimitExceed(InventorySlot.SpawnID);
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
        LblError.text = string.Empty;
        // This value is overwritten right below: an Upgrade of 0 shows nothing, any other shows a
        // plus sign and the number, e.g. 3 gives "+3".
        LabelUpgrade.text = TGUtil.GetCharUpgradeString(InventorySlot.CharacterInfo);

		if (InventorySlot.CharacterInfo.Upgrade == 0)
			LabelUpgrade.text = string.Empty;
		else
			LabelUpgrade.text = "+" + InventorySlot.CharacterInfo.Upgrade;

		// At the cap the slot reports that no further limit exceed is possible, and the remaining
		// count shows 0 because MaxCount minus Upgrade is zero there.
		if (InventorySlot.CharacterInfo.Upgrade == TGEconomyconstsTable.Instance.MainConsts.CharGetOver.MaxCount)
        {
            LblLimitExceedEffect.text = Localization.Get("UIMaxLevel") + TGUtil.GetLevelString(InventorySlot.CharacterInfo.MaxLevel);

            LblError.text = TGColors.StrNegative + Localization.Get("UILimitExceedNO");
            LblLimitExceedRemainCount.text = string.Format(Localization.Get("UILeaveCount"), (TGEconomyconstsTable.Instance.MainConsts.CharGetOver.MaxCount - InventorySlot.CharacterInfo.Upgrade).ToString());
        }
        else
        {
			TGCharsTable.Character character = InventorySlot.CharacterInfo.Table;
			// Derived from the rarity and the last digit of the table index: e.g. Rarity 4 and
			// Index 1032 give 4 - 2 + 1 = 3, so the material check below reads Raritys[2] and
			// Raritys[1].
			int activedLimit = character.Rarity - (character.Index % 10) + 1;
			// Previews one step: the current max level, then that level plus 5.
			LblLimitExceedEffect.text = Localization.Get("UIMaxLevelUP") + " (" + TGUtil.GetLevelString(InventorySlot.CharacterInfo.MaxLevel) + " ▶ " + TGUtil.GetLevelString(InventorySlot.CharacterInfo.MaxLevel + 5) + ")";

			// Materials are only reported missing when both the same-rarity count is below Equal
			// and the one-lower-rarity count is below Under; with activedLimit of 2 or less, no
			// lower rarity is checked, as the limit exceed window offers it only above 2.
			if ((TGBagage.Instance.GetItemCount (TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Reduction.Raritys [activedLimit - 1]) < TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Resource.Equal) && ((activedLimit <= 2) || (TGBagage.Instance.GetItemCount (TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Reduction.Raritys [activedLimit - 2]) < TGEconomyconstsTable.Instance.MainConsts.CharGetOver.Resource.Under))) {
				LblError.text = TGColors.StrNegative + Localization.Get("UINeedMaterialLimit");
			} else {
				LblError.text = TGColors.StrPositive + Localization.Get("UILimitExceedOK");
			}

            // Remaining steps, e.g. MaxCount 5 and Upgrade 2 give 3.
            LblLimitExceedRemainCount.text = string.Format(Localization.Get("UILeaveCount"), (TGEconomyconstsTable.Instance.MainConsts.CharGetOver.MaxCount - InventorySlot.CharacterInfo.Upgrade).ToString());
        }
    }
}
