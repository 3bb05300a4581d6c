/*
 * Drives two clickable hero portrait widgets for hero lists. TGHeroSlotPortrait finds its child
 * widgets by name in Awake. SetInfo then stores a hero slot's state flags and its membership in
 * the current normal or raid party, and Refresh redraws the icon, the overlays and the markers
 * from that stored state. A click on it can do one of three things: remove the hero from the party
 * in clear-toggle mode, hand the hero to TGWndHeroSelect, or call TargetFunction on TargetObject
 * via SendMessage with HeroID. TGHeroSlotSquare is a smaller variant that reports a caller-chosen
 * ReturnIndex instead of a hero ID. In both classes Awake must have run before SetInfo or Refresh,
 * because drawing goes through the widget references it caches.
 */
using System;
using UnityEngine;

public class TGHeroSlotPortrait : MonoBehaviour
{
    /// <summary>
    /// Holds the slot's SpawnID, or -1 when the portrait was filled from a bare character info;
    /// OnClick both sends it and compares it against party members.
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
    public long HeroID;
    TGHeroes.TGHeroSlot Slot;
    [System.NonSerialized]
    [HideInInspector]
    public TGCharacterInfo CharacterInfo;
    UITexture TexIcon;
    UISprite SpriteRank;
    UISprite SpriteJob;
    UISprite SpriteAttr;
    UISprite SpriteReaderMark;
    UISprite SpritePositive;
    UISprite SpriteSelected;
    UISprite SpriteDisabled;
    UILabel LabelLevel;
    UILabel LabelStat;
    UILabel LabelUpgrade;
    GameObject PartyJoined;
    UISprite SpriteNew;
    UILabel SpriteTranscend;
    GameObject HomeUIFixed;
    bool IsSelected;
    bool IsPositive;
    [System.NonSerialized]
    [HideInInspector]
    public bool IsDisabled;
    bool IsFiltered;
    bool IsRaidParty;
    /// <summary>
    /// -1 means there is no party context, and Refresh then checks the leader mark against the
    /// default character index instead of a party leader.
    /// </summary>
    int PartyNum = -1;

    /// <summary>
    /// Name of the method SendMessage calls on TargetObject when an enabled portrait is clicked;
    /// leaving it empty turns the callback off.
    /// </summary>
    [HideInInspector]
    public string TargetFunction = string.Empty;

    [HideInInspector]
    public GameObject TargetObject;

    bool IsJoined;

    GameObject GroupFilter;

    /// <summary>
    /// Children looked up without a null check must exist, or GetComponent throws here; the guarded
    /// ones stay null when absent, and Refresh skips them.
    /// </summary>
    private void Awake()
    {
        if (GetComponent<UIButton>() != null)
        {
            GetComponent<UIButton>().NormalPressedAnim = false;
        }

        TexIcon = TGUtil.GetChild(this.transform, "sprCharicon_Portrait").GetComponent<UITexture>();
        SpriteRank = TGUtil.GetChild(this.transform, "sprRank").GetComponent<UISprite>();
        SpriteJob = TGUtil.GetChild(this.transform, "sprJob").GetComponent<UISprite>();
        if(TGUtil.GetChild(this.transform, "sprRederMark") != null)
        {
            SpriteReaderMark = TGUtil.GetChild(this.transform, "sprRederMark").GetComponent<UISprite>();
        }
        SpritePositive = TGUtil.GetChild(this.transform, "sprPositive").GetComponent<UISprite>();
        SpriteSelected = TGUtil.GetChild(this.transform, "sprSelected").GetComponent<UISprite>();
        SpriteDisabled = TGUtil.GetChild(this.transform, "sprUnableSelect").GetComponent<UISprite>();
        if(TGUtil.GetChild(this.transform, "sprAttr") != null)
        {
            SpriteAttr = TGUtil.GetChild(this.transform, "sprAttr").GetComponent<UISprite>();
        }
        if (TGUtil.GetChild(this.transform, "lblLevel") != null)
        {
            LabelLevel = TGUtil.GetChild(this.transform, "lblLevel").GetComponent<UILabel>();
        }
        if (TGUtil.GetChild(this.transform, "lblStat") != null)
        {
            LabelStat = TGUtil.GetChild(this.transform, "lblStat").GetComponent<UILabel>();
        }

        // These are kept as plain GameObjects; Refresh null-checks GroupFilter and HomeUIFixed
        // before toggling them.
        GroupFilter = TGUtil.GetChild(this.transform, "lblFilter");
        PartyJoined = TGUtil.GetChild(this.transform, "sprBG2");
        SpriteNew = TGUtil.GetChild(this.transform, "sprNew").GetComponent<UISprite>();
        SpriteTranscend = TGUtil.GetChild(this.transform, "sprTranscend").GetComponent<UILabel>();
        HomeUIFixed = TGUtil.GetChild(this.transform, "HomeFixed");

        if (TGUtil.GetChild(this.transform, "lblUpgrade") != null)
        {
            LabelUpgrade = TGUtil.GetChild(this.transform, "lblUpgrade").GetComponent<UILabel>();
        }
    }

    public void OnClick()
    {
        // A disabled or filtered portrait never fires the TargetFunction callback and always
        // returns after this block.
        if (IsDisabled || IsFiltered)
        {
            if (TGWndHeroSelect.Instance != null && TGWndHeroSelect.Instance.IsClearToggle == true)
            {
                // Party info is fetched again on every pass, and each entry equal to HeroID is
                // zeroed, so duplicates are all cleared; for example, members [12, 0, 12] with
                // HeroID 12 become [0, 0, 0].
                for (int i = 0; i < TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers.Length; i++)
                {
                    if (HeroID == TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers[i])
                    {
                        TGMasterInfos.Instance.GetPartyInfo(PartyNum).PartyMembers[i] = 0;
                    }
                }

                // Clearing membership also re-enables the portrait, so the next click takes the
                // normal path below.
                IsJoined = false;
                IsDisabled = false;
                Refresh();
            }
            else
            {
                // Outside clear-toggle mode, a disabled hero is passed on only when the window
                // before this one is the team-making window.
                TGWndBase PrevWindow = TGUITopBar.Instance.GetPrevWindow();

                if (PrevWindow is TGWndMakeTeam)
                {
                    TGWndHeroSelect.Instance.OnSelectCharacter(HeroID);
                }
            }

            return;
        }

        // An enabled portrait clicked in clear-toggle mode only shows a message; it cannot be
        // selected until that mode ends.
        if (TGWndHeroSelect.Instance != null && TGWndHeroSelect.Instance.IsClearToggle == true)
        {
            TGUIMsg.Instance.ShowMsg(string.Empty, "UINotClearMemberInfo", TGUIMsg.MsgType.OK);
            return;
        }

        if (TargetObject != null && TargetFunction != string.Empty)
        {
            TargetObject.SendMessage(TargetFunction, HeroID);
        }

        return;
    }

    /// <summary>
    /// A null slot returns at once and leaves every earlier value in place.
    /// </summary>
    public void SetInfo(TGHeroes.TGHeroSlot InSlot, bool InIsPositive, bool InIsDisabled, bool InIsSelected, bool InIsFiltered, bool InIsRaidParty, TGSortPopup.SortBtnTotalType InSortType = TGSortPopup.SortBtnTotalType.NA)
    {
        if (InSlot == null)
        {
            return;
        }

        HeroID = InSlot.SpawnID;
        Slot = InSlot;
        IsPositive = InIsPositive;
        IsSelected = InIsSelected;
        IsDisabled = InIsDisabled;
        IsFiltered = InIsFiltered;
        IsRaidParty = InIsRaidParty;
        // Raid portraits follow the current raid party and all others the current normal party,
        // and that choice drives the leader and joined markers.
        PartyNum = !InIsRaidParty ? TGMasterInfos.Instance.CurrentParty : TGMasterInfos.Instance.CurrentRaidParty;
        // Membership is computed only here, so a later party change shows only after another
        // SetInfo call or a clear-toggle click.
        IsJoined = TGMasterInfos.Instance.IsPartyMember(PartyNum, InSlot.SpawnID);

        CharacterInfo = Slot.CharacterInfo;
        Refresh();
    }

    /// <summary>
    /// Resets the ID, the slot and the party to "none", so Refresh hides the new and transcend
    /// markers; IsPositive, IsRaidParty and IsJoined keep their previous values.
    /// </summary>
    public void SetInfo(TGCharacterInfo InCharacterInfo)
    {
        HeroID = -1;
        Slot = null;
        IsSelected = false;
        IsDisabled = false;
        IsFiltered = false;
        PartyNum = -1;

        CharacterInfo = InCharacterInfo;
        Refresh();
    }

    /// <summary>
    /// Remembers the last table row drawn so the icon, rank, job and attribute sprites are reloaded
    /// only when the character changes.
    /// </summary>
    TGCharsTable.Character LastCharTable = null;

    /// <summary>
    /// CharacterInfo must already be set, because its CharacterID is used for the table lookup
    /// below.
    /// </summary>
    public void Refresh()
    {
        TGCharsTable.Character Table = TGCharsTable.Instance.GetCharacter(CharacterInfo.CharacterID);

        // For example, refreshing the same hero twice loads the icon texture only once, while
        // switching to a different character index loads it again.
        if (LastCharTable == null || LastCharTable.Index != Table.Index)
        {
            LastCharTable = Table;

            if (TexIcon != null)
            {
                TexIcon.mainTexture = TGUtil.GetCharacterIconTexture(CharacterInfo.CharacterPrefab);
            }

            if (SpriteRank != null)
            {
                SpriteRank.spriteName = TGUtil.GetRankIcon(Table.Rarity);
            }

            if (SpriteJob != null)
            {
                SpriteJob.spriteName = TGUtil.GetJobIcon(Table.Job);
            }

            if (SpriteAttr != null)
            {
                SpriteAttr.spriteName = TGUtil.GetAttrIcon(Table.Stats.ATTR);
            }
        }

        if (LabelLevel != null)
        {
            LabelLevel.text = CharacterInfo.LevelString;
        }

        SetStatLabel();

        if (IsDisabled == true)
        {
            SpriteDisabled.gameObject.SetActive(true);
        }
        else
        {
            SpriteDisabled.gameObject.SetActive(false);
        }

        if (IsPositive == true)
        {
            SpritePositive.gameObject.SetActive(true);
        }
        else
        {
            SpritePositive.gameObject.SetActive(false);
        }

        if (IsSelected == true)
        {
            SpriteSelected.gameObject.SetActive(true);
        }
        else
        {
            SpriteSelected.gameObject.SetActive(false);
        }

        // Without a party, the leader mark compares HeroID with the default raid or normal
        // character index; with a party, it uses the member found at the party's Leader position.
        if (SpriteReaderMark != null && PartyNum == -1)
        {
            if (IsRaidParty == false ? TGMasterInfos.Instance.DefaultcharacterIndex == HeroID : TGMasterInfos.Instance.DefaultRaidcharacterIndex == HeroID)
            {
                SpriteReaderMark.gameObject.SetActive(true);
            }
            else
            {
                SpriteReaderMark.gameObject.SetActive(false);
            }
        }
        else if (SpriteReaderMark != null)
        {
            // Leader is used as an index into the member list returned by GetMembers for the same
            // party.
            if (TGMasterInfos.Instance.GetMembers(PartyNum)[TGMasterInfos.Instance.GetPartyInfo(PartyNum).Leader] == HeroID)
            {
                SpriteReaderMark.gameObject.SetActive(true);
            }
            else
            {
                SpriteReaderMark.gameObject.SetActive(false);
            }
        }

        if (GroupFilter)
        {
            if (IsFiltered == true)
            {
                GroupFilter.SetActive(true);
            }
            else
            {
                GroupFilter.SetActive(false);
            }
        }

        if (IsJoined == true)
        {
            PartyJoined.SetActive(true);
        }
        else
        {
            PartyJoined.SetActive(false);
        }

        // The new marker can appear only on slot-based portraits.
        if (Slot != null && Slot.New == true)
        {
            SpriteNew.gameObject.SetActive(true);
        }
        else
        {
            SpriteNew.gameObject.SetActive(false);
        }

        // Shown when some transcend points are unspent; for example, 5 earned and 3 used leaves 2,
        // so the marker appears.
        if ((Slot != null) && ((CharacterInfo.TranscendPoint - CharacterInfo.UsedTranscendPoint) > 0))
        {
            SpriteTranscend.gameObject.SetActive(true);
        }
        else
        {
            SpriteTranscend.gameObject.SetActive(false);
        }

        // Compares against a static ID on TGWndHeroSelect, so every portrait agrees on which
        // single hero carries this marker.
        if (HomeUIFixed != null)
            HomeUIFixed.gameObject.SetActive(TGWndHeroSelect.HomeFixedHeroID == HeroID);

        if (LabelUpgrade != null)
            LabelUpgrade.text = TGUtil.GetCharUpgradeString(CharacterInfo);
    }

    public UILabel GetLblStat()
    {
        return LabelStat;
    }

    /// <summary>
    /// With NA the label shows the character's NameSID; for any other stat it shows the stat text,
    /// ": ", and the formatted value from GetStatForUI.
    /// </summary>
    public void SetStatLabel(TGEnums.StatTypes CurrentStat = TGEnums.StatTypes.NA)
    {
        if (LabelStat != null && CharacterInfo != null)
        {
            if (CurrentStat == TGEnums.StatTypes.NA)
            {
                LabelStat.text = CharacterInfo.Table.NameSID;
            }
            else
            {
                LabelStat.text = TGUtil.GetStatText(CurrentStat) + ": " + TGUtil.GetStatValueText(CurrentStat, CharacterInfo.GetStatForUI(CurrentStat));
            }
        }
    }

    /// <summary>
    /// This toggle is overwritten by the next Refresh, which sets the marker again from
    /// HomeFixedHeroID.
    /// </summary>
    public void SetFixedSet(bool isActive)
    {
        HomeUIFixed.SetActive(isActive);
    }
}

/// <summary>
/// A compact square portrait that sends a caller-chosen ReturnIndex instead of a hero ID when
/// clicked.
/// </summary>
public class TGHeroSlotSquare : MonoBehaviour
{
    UISprite FrameNormal;
    UITexture CharIcon;
    UISprite JobIcon;
    UILabel LabelLevel;
    UISprite SpriteRank;

    [System.NonSerialized]
    [HideInInspector]
    public TGCharacterInfo CharacterInfo;

    [System.NonSerialized]
    [HideInInspector]
    public GameObject TargetObject;

    [System.NonSerialized]
    [HideInInspector]
    public string TargetFunction = string.Empty;

    /// <summary>
    /// The value sent to TargetFunction on click, chosen by the caller in SetInfo.
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
    public long ReturnIndex;

    GameObject SpriteSelected;
    GameObject SpriteDisabled;

    [System.NonSerialized]
    [HideInInspector]
    public bool IsDisabled;

    bool IsSelected;

    /// <summary>
    /// Every child here is required, and the effect mark is hidden once here; this class never
    /// turns it back on.
    /// </summary>
    private void Awake()
    {
        SpriteRank = TGUtil.GetChild(this.transform, "sprRank").GetComponent<UISprite>();
        FrameNormal = TGUtil.GetChild(this.transform, "sprPortraitFrame").GetComponent<UISprite>();
        LabelLevel = TGUtil.GetChild(this.transform, "lblLevel").GetComponent<UILabel>();
        CharIcon = TGUtil.GetChild(this.transform, "sprHeroImage").GetComponent<UITexture>();
        JobIcon = TGUtil.GetChild(this.transform, "sprJob").GetComponent<UISprite>();
        SpriteSelected = TGUtil.GetChild(this.transform, "sprSelected");
        SpriteDisabled = TGUtil.GetChild(this.transform, "sprUnableSelect");

        TGUtil.GetChild(this.transform, "sprEffectMark").SetActive(false);
    }

    public void OnClick()
    {
        // Disabled squares ignore clicks, so no log entry and no callback happen.
        if (IsDisabled == true)
        {
            return;
        }

        TGLogHandler.DebugLog("Selected : " + ReturnIndex.ToString(), TGLog.LogType.UI);

        if (TargetFunction != string.Empty && TargetObject != null)
        {
            TargetObject.SendMessage(TargetFunction, ReturnIndex);
        }
    }

    public void SetInfo(TGCharacterInfo InCharInfo, long InReturnIndex, string InCondition = "")
    {
        // Shows the square as enabled and unselected.
        SetInfo(InCharInfo, false, false, InReturnIndex, InCondition);
        Refresh();
    }

    public void SetInfo(TGCharacterInfo InCharacterInfo, bool InIsDisabled, bool InIsSelected, long InReturnIndex, string InCondition = "")
    {
        CharacterInfo = InCharacterInfo;
        ReturnIndex = InReturnIndex;
        IsDisabled = InIsDisabled;
        IsSelected = InIsSelected;
        Refresh();
    }

    public void Refresh()
    {
        // With no info or table the method returns early and the previous drawing stays on screen.
        if (CharacterInfo == null || CharacterInfo.Table == null)
        {
            return;
        }

        CharIcon.gameObject.SetActive(true);
        CharIcon.mainTexture = TGUtil.GetCharacterIconTexture(CharacterInfo.CharacterPrefab);
        // Shows only the central half of the texture on each axis, so the image is zoomed in twice
        // toward its middle.
        CharIcon.uvRect = new Rect(0.25f, 0.25f, 0.5f, 0.5f);
        JobIcon.spriteName = TGUtil.GetJobIcon(CharacterInfo.Table.Job);
        LabelLevel.text = CharacterInfo.Level.ToString();

        if (SpriteDisabled != null)
        {
            if (IsDisabled == true)
            {
                SpriteDisabled.SetActive(true);
            }
            else
            {
                SpriteDisabled.SetActive(false);
            }
        }

        if (SpriteSelected != null)
        {
            if (IsSelected == true)
            {
                SpriteSelected.SetActive(true);
            }
            else
            {
                SpriteSelected.SetActive(false);
            }
        }

        // The frame follows the attribute and the rank icon follows the rarity, both read from the
        // character's table row.
        FrameNormal.spriteName = TGUtil.GetPortraitFrame(CharacterInfo.Table.Stats.ATTR);
        SpriteRank.spriteName = TGUtil.GetRankIcon(CharacterInfo.Table.Rarity);
    }
}
