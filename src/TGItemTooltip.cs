/*
 * Fills and shows an item tooltip from the items table. Awake caches labels and seven star sprites
 * by child name and hides the root. ShowItemInfo writes the item texts, lights one star per rarity
 * level and places the root at a clamped position.
 */
using UnityEngine;
using System.Collections.Generic;

class TGItemTooltip : MonoBehaviour
{
    const float MaxY = 300;
    const float MaxX = 466;

    public UnityEngine.GameObject MsgRoot;

    UILabel LabelName;
    UILabel LabelRange;
    UILabel LabelEffect;
    UILabel LabelDesc;

    List<GameObject> SpriteStars = new List<GameObject>();

    static TGItemTooltip s_Instance = null;
    public static TGItemTooltip Instance { get { return s_Instance; } }
    // Use this for initialization
    private void Awake()
    {
        s_Instance = this;

        LabelName = TGUtil.GetChild(transform, "lbl_Name").GetComponent<UILabel>();
        LabelRange = TGUtil.GetChild(transform, "lbl_ItemType").GetComponent<UILabel>();
        LabelEffect = TGUtil.GetChild(transform, "lbl_Effect").GetComponent<UILabel>();
        LabelDesc = TGUtil.GetChild(transform, "lbl_Desc").GetComponent<UILabel>();

        // Star children are named sprStar_1 through sprStar_7, so list index 0 holds star 1.
        for (int index = 0; index < 7 ; ++index )
        {
            SpriteStars.Add(TGUtil.GetChild(transform, "sprStar_" + (index + 1)));
        }

        MsgRoot.SetActive(false);
    }
    public void ShowItemInfo(Vector3 InPosition, int InItemIndex)
    {
        // Only upper bounds are applied, so x above 466 or y above 300 is pulled back while lower
        // values are kept.
        InPosition = new Vector3(Mathf.Min(InPosition.x, MaxX), Mathf.Min(InPosition.y, MaxY), InPosition.z);
        TGItemsTable.Item item = TGItemsTable.Instance.GetItem(InItemIndex);
        LabelName.text = item.NameSID;
        LabelRange.text = TGUtil.GetItemType(item.Type);
        LabelEffect.text = item.EffectDesc;
        LabelDesc.text = item.Desc;

        for (int index = 0; index < 7; ++index)
        {
            // Rarity 3 lights the first three stars; rarity 7 or more lights all seven, and 0 or
            // less lights none.
            if (index < item.Rarity)
            {
                SpriteStars[index].SetActive(true);
            }
            else
            {
                SpriteStars[index].SetActive(false);
            }
        }

        MsgRoot.transform.localPosition = InPosition;
        MsgRoot.SetActive(true);
    }

    public void Hide()
    {
        MsgRoot.SetActive(false);
    }

    void Init()
    {

    }
}
