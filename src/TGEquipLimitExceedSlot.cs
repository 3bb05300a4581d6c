/*
 * Shows one equipment's limit-exceed state in a slot: its icon and name, the material the next
 * break needs (dimmed when the bag holds too few), the level cap before and after, the breaks left
 * and a status message. Awake caches the child widgets by name. SetInfo stores the data and calls
 * Refresh, which does nothing until Awake has found the TGItemSelSlot. Clicking the slot or the
 * material icon passes an item ID to the TGWndEquipLimitExceedSelect singleton.
 */
using UnityEngine;

class TGEquipLimitExceedSlot:MonoBehaviour
{
    //NGUI Parts
    GameObject[] NeedIcon = new GameObject[2];

    /// <summary>
    /// Set only by SetInfo; Refresh and both click handlers read it.
    /// </summary>
    TGEquipments.TGEquipmentData EquipData;
    TGItemSelSlot EquipSlot;
    UILabel LblName;
    UILabel LblError;
    UILabel LblLimitExceedEffect;
    UILabel LblLimitExceedRemainCount;

    void Awake()
    {
        EquipSlot = this.transform.GetComponentInChildren<TGItemSelSlot>();
        LblName = TGUtil.GetChild(this.transform, "lblHeroName").GetComponent<UILabel>();
        LblError = TGUtil.GetChild(this.transform, "lblErrorInfo").GetComponent<UILabel>();
        // Only NeedIcon[0] carries a material; Refresh always hides NeedIcon[1].
        NeedIcon[0] = TGUtil.GetChild(this.transform, "NeedIcon0");
        NeedIcon[1] = TGUtil.GetChild(this.transform, "NeedIcon1");

        LblLimitExceedEffect   = TGUtil.GetChild(this.transform, "lblLimitExceededEffect").GetComponent<UILabel>();
        LblLimitExceedRemainCount = TGUtil.GetChild(this.transform, "lblResidualNum").GetComponent<UILabel>();
    }

    void OnClick()
    {
        TGWndEquipLimitExceedSelect.Instance.OnShowEquipLimitExceed(EquipData.ItemID);
    }

    public void SetInfo(TGEquipments.TGEquipmentData Data)
    {
        EquipData = Data;
        Refresh();
    }

    public void Refresh()
    {
        if (EquipSlot == null)
            return;

        EquipSlot.SetEquipmentInfo(EquipData, false, false, false, -1);

        LblName.text = Localization.Get(EquipData.ItemTable.NameSID);

        TGItemsTable.Item itemTable = TGItemsTable.Instance.GetItem(EquipData.ItemTable.Upgrade.ReqItems.Value);
        // Need Icon 
        NeedIcon[0].GetComponentInChildren<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(itemTable.Icon);
        // The overlay is shown when the bag lacks Count of the required item. The branch below
        // reads this active state to pick its message, so this step must run first.
        TGUtil.GetChild(NeedIcon[0].transform, "sprDimmed").SetActive(!TGBagage.Instance.HasItem(EquipData.ItemTable.Upgrade.ReqItems.Value, EquipData.ItemTable.Upgrade.ReqItems.Count));
        NeedIcon[0].GetComponentInChildren<UILabel>().text = EquipData.ItemTable.Upgrade.ReqItems.Count.ToString();

        TGUtil.GetChild(NeedIcon[0].transform, "sprRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(itemTable.Rarity);

        // Set replaces the click list instead of adding to it, so repeated Refresh calls leave one
        // handler. The handler reads EquipData when clicked, not when it is set up.
        EventDelegate.Set(NeedIcon[0].GetComponent<UIButton>().onClick, delegate { TGWndEquipLimitExceedSelect.Instance.OnShowMaterial(EquipData.ItemTable.Upgrade.ReqItems.Value); });

        NeedIcon[1].SetActive(false);

        int nextInc =0;
        // No breaks remain once Upgrade reaches MaxCount: MaxCount 5 and Upgrade 5 give 0, which
        // takes the max-level branch.
        if (TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.MaxCount - EquipData.Upgrade <= 0)
        {
            NeedIcon[0].SetActive(false);

            // The cap is 30 plus LevelUp per break: Upgrade 2 and LevelUp 5 give Lv.40.
            nextInc = EquipData.Upgrade * TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.LevelUp + 30;
            LblLimitExceedEffect.text = Localization.Get("UIMaxLevel") + " (Lv." + nextInc + ")";

            LblError.text = TGColors.StrNegative + Localization.Get("UILimitExceedNO");
            LblLimitExceedRemainCount.text = string.Format(Localization.Get("UILeaveCount"), (TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.MaxCount - EquipData.Upgrade).ToString());
        }
        else {
            NeedIcon[0].SetActive(true);
            int currentLv = EquipData.Upgrade * TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.LevelUp + 30;
            // The next cap adds one more LevelUp step: Upgrade 2 and LevelUp 5 show 40 ▶ 45.
            int nextLv = EquipData.Upgrade * TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.LevelUp + 30 + TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.LevelUp;
            LblLimitExceedEffect.text = Localization.Get("UIMaxLevelUP") + " (" + TGUtil.GetLevelString(currentLv) + " ▶ " + TGUtil.GetLevelString(nextLv) + ")";

            // Uses the overlay state set above, so the message matches whether the material is
            // held.
            if (TGUtil.GetChild(NeedIcon[0].transform, "sprDimmed").activeSelf)
            {
                LblError.text = TGColors.StrNegative + Localization.Get("UINeedMaterialLimit");
            }
            else
            {
                LblError.text = TGColors.StrPositive + Localization.Get("UILimitExceedOK");
            }
            LblLimitExceedRemainCount.text = string.Format(Localization.Get("UILeaveCount"), (TGEconomyconstsTable.Instance.MainConsts.ItemGetOver.MaxCount - EquipData.Upgrade).ToString());
        }
    }


}
