/*
 * A list slot in the biography window that shows one hero's biography progress: job, name, rank,
 * portrait, attribute, level, friendship bar and percent, clear stars, and a status label with an
 * overlay. Awake finds the child widgets by name once, including five star entries. SetInfo stores
 * the hero slot and calls Refresh, which rewrites the identity widgets only when the slot
 * reference changed and always redraws level, friendship, stars and status. A click or an
 * OnStartBiography message opens the TGWndBiography detail view for this slot.
 */
using UnityEngine;

public class TGBiographySlot : MonoBehaviour
{
    [System.NonSerialized]
    [HideInInspector]
    public TGHeroes.TGHeroSlot InventorySlot;

    public class FriendshipStar
    {
        public GameObject Root;
        public UISprite SprStar;
    }

    private UISprite     SprJob;
    private UILabel      LblName;
    private UISprite	 SprRank;
    private UISprite	 UIAttribute;
    private UITexture    TexHeroIcon;
    private UILabel      LblError;
    private UILabel      LblLevel;
    private UISprite	 SprFriendship;
    private UILabel		 LblFriendship;

    /// <summary>
    /// Star1 to Star5 from the hierarchy; Refresh indexes it up to TGGlobal.MaxBiography, so that
    /// value must not exceed the array length.
    /// </summary>
    private FriendshipStar[]	Stars = new FriendshipStar[5];
    private GameObject			DisableObj;

    void Awake()
    {
        SprJob				= TGUtil.GetChild(transform, "sprJob").GetComponent<UISprite>();
        LblName				= TGUtil.GetChild(transform, "lblHeroName").GetComponent<UILabel>();
        // The rank sprite is optional: without it SprRank stays null and Refresh skips the rank
        // icon.
        if(TGUtil.GetChild(transform, "sprRank") != null)
            SprRank				= TGUtil.GetChild(transform, "sprRank").GetComponent<UISprite>();
        TexHeroIcon			= TGUtil.GetChild(transform, "sprCharicon_Portrait").GetComponent<UITexture>();
        LblError			= TGUtil.GetChild(transform, "lblErrorInfo").GetComponent<UILabel>();
        LblLevel			= TGUtil.GetChild(transform, "lblLevel").GetComponent<UILabel>();
        UIAttribute			= TGUtil.GetChild(transform, "sprAttribute").GetComponent<UISprite>();
        SprFriendship		= TGUtil.GetChild(transform, "sprFriendship").GetComponent<UISprite>();
        LblFriendship		= TGUtil.GetChild(transform, "lblFriendshipNum").GetComponent<UILabel>();
        DisableObj			= TGUtil.GetChild(transform, "sprDisable");

        for(int i = 0 ; i < Stars.Length ; i++)
        {
            Stars[i]			= new FriendshipStar();
            // Child names are 1-based, so index 0 reads "Star1".
            Stars[i].Root		= TGUtil.GetChild(transform, "Star"+(i+1));
            Stars[i].SprStar	= TGUtil.GetChild(Stars[i].Root.transform, "Star_Inside").GetComponent<UISprite>();
        }
    }

    void OnClick()
    {
        TGWndBiography.Instance.ShowBiographyDetail(this);
    }

    void OnStartBiography()
    {
        TGWndBiography.Instance.ShowBiographyDetail(this);
    }

    public void SetInfo(TGHeroes.TGHeroSlot InInventorySlot, bool needShowClearEffect)
    {
        bool InHeroChanged = false;
        // Reference comparison: passing the same slot object again counts as unchanged. The first
        // call with any non-null slot counts as changed because the field starts null.
        if (InventorySlot != InInventorySlot)
        {
            InHeroChanged = true;
        }

        InventorySlot = InInventorySlot;
        Refresh(needShowClearEffect, InHeroChanged);
    }

    public void Refresh(bool needShowClearEffect, bool InHeroChanged)
    {
        if (InHeroChanged)
        {
            SprJob.spriteName            = TGUtil.GetJobIcon(InventorySlot.CharacterInfo.Table.Job);
            LblName.text                 = InventorySlot.CharacterInfo.Table.NameSID;
            if (SprRank != null)
                SprRank.spriteName       = TGUtil.GetRankIcon(InventorySlot.CharacterInfo.Table.Rarity);
            TexHeroIcon.mainTexture      = TGUtil.GetCharacterIconTexture(InventorySlot.CharacterInfo.CharacterPrefab);
            this.UIAttribute.spriteName  = TGUtil.GetAttrIcon(InventorySlot.CharacterInfo.Attribute);
        }

        LblLevel.text			         = InventorySlot.CharacterInfo.LevelString;
        // Bar fill is FriendShip / Max as floats, e.g. 45 / 60 = 0.75.
        this.SprFriendship.fillAmount	 = ((float)this.InventorySlot.CharacterInfo.FriendShip) / ((float)TGEconomyconstsTable.Instance.MainConsts.Friendship.Max);
        // Integer percent truncates, e.g. 59 * 100 / 60 = 98. Only the label is capped at 100; the
        // uncapped per is what the friendship condition below compares against.
        int per = InventorySlot.CharacterInfo.FriendShip*100/TGEconomyconstsTable.Instance.MainConsts.Friendship.Max;
        this.LblFriendship.text			 = Mathf.Min(100, per) + "%";
        TGQuest                quest     = InventorySlot.BiographyQuest;
        TGEventElementCondition condition= InventorySlot.ClosestCondition;
        int ClearBiographyCount          = InventorySlot.ClearBiographyCount;

        {
            int i = 0;
            for( ; i<TGGlobal.MaxBiography ; i++)
            {
                // The inner sprite of star i is shown once at least i+1 biographies are cleared,
                // e.g. a count of 2 lights Star1 and Star2.
                if (ClearBiographyCount > i)
                {
                    Stars[i].SprStar.gameObject.SetActive(true);
                }
                else
                {
                    Stars[i].SprStar.gameObject.SetActive(false);
                }
            }
        }

        for (int i = 0 ; i < TGGlobal.MaxBiography ; i++)
        {
            // The whole star is shown only for as many start conditions as the quest has, e.g. 3
            // conditions hide Star4 and Star5.
            if (quest.BiographyStartConditions.Count > i)
            {
                Stars[i].Root.SetActive(true);
            }
            else
            {
                Stars[i].Root.SetActive(false);
            }
        }

        // After the star roots are toggled, the grid is re-laid out so it matches the new set of
        // active stars.
        TGUtil.GetChild(transform,"Stars").GetComponent<UIGrid>().Reposition();

        this.LblError.text = string.Empty;

        // With no pending condition, or a finished quest, the slot shows the finished text, hides
        // the overlay and stops.
        if (condition == null || quest.IsFinished())
        {
            this.LblError.text = "UITextBiographyFinished";
            this.DisableObj.SetActive(false);
            return;
        }

        // A missing "FriendShip" key yields -1, which never blocks. Otherwise it is compared with
        // the integer percent, e.g. a requirement of 80 with per 75 shows the need-friendship text
        // filled with the condition's raw string value.
        if (condition.GetInt("FriendShip", -1) > per)
        {
            this.LblError.text = string.Format(Localization.Get("UITextBiographyNeedFriendship"), condition.GetString("FriendShip", string.Empty).ToString());
            this.DisableObj.SetActive(false);
            return;
        }
        
        // When every check passes, the overlay is shown with the possible-text label and the error
        // label stays empty.
        this.DisableObj.GetComponentInChildren<UILabel>().text = "UITextBiographyPossible";
        this.DisableObj.SetActive(true);
        this.LblError.text = string.Empty;
    }
}
