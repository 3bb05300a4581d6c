/*
 * Displays one win reward as a character icon or an item icon with a count; IsChar and IsItem
 * report whichever icon is active.
 */
using UnityEngine;

public class TGWinRewardItem : MonoBehaviour
{
    public int CharIndex = -1;
    public int ItemIndex = -1;

    UITexture IconCharacter;
    UISprite IconItem;
    UILabel LabelCount;

    public bool IsChar()
    {
        return IconCharacter.gameObject.activeInHierarchy;
    }

    public bool IsItem()
    {
        return IconItem.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Finds the child widgets by name; the Set methods rely on them, so Awake must have run first.
    /// </summary>
    void Awake()
    {
        IconCharacter = TGUtil.GetChild(transform, "sprChar").GetComponent<UITexture>();
        IconItem = TGUtil.GetChild(transform, "sprItem").GetComponent<UISprite>();
        LabelCount = TGUtil.GetChild(transform, "lblCount").GetComponent<UILabel>();
    }

    public void SetCharacter(int InIndex)
    {
        CharIndex = InIndex;

        IconCharacter.mainTexture = TGUtil.GetCharacterIconTexture(TGCharsTable.Instance.GetCharacter(InIndex));
        // Shows only the centre half of the texture in each direction.
        IconCharacter.uvRect = new Rect(0.25f, 0.25f, 0.5f, 0.5f);

        LabelCount.text = string.Empty;
        IconItem.gameObject.SetActive(false);
    }

    public void SetItem(int InIndex, int InCount)
    {
        ItemIndex = InIndex;

        IconItem.spriteName = TGItemsTable.Instance.GetItem(InIndex).Icon;
        LabelCount.text = InCount.ToString();

        //장비의 경우 카운트를 표시안나오게..
        if (TGItemsTable.Instance.GetItem(InIndex).Type == TGEnums.ItemTypes.Equipment)
        {
            LabelCount.text = string.Empty;
        }

        // Only the character icon is hidden; the item icon's own visibility is left as it was.
        IconCharacter.gameObject.SetActive(false);
    }

}
