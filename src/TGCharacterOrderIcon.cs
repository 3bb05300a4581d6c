/*
 * Drives one card in the battle turn-order strip. SetCharacter takes the card's position plus its
 * combo and bridge state. It fills in the portrait, side colours and the target, redo, bridge and
 * combo markers, keeps a randomly chosen combo bonus label steady across calls, and sets layer
 * depths from the position. Clicking an enemy card makes it reserved target 0, and drag events go
 * to TGBattleTurnOrder when a UIDragDropItem is attached. Update greys the portrait while the
 * character cannot act.
 */
using UnityEngine;

class TGCharacterOrderIcon : MonoBehaviour
{
    /// <summary>
    /// The character shown on this card. It is compared with the incoming one to decide whether to
    /// reload the icon and pick the combo bonus again.
    /// </summary>
    TGBattleCharacter LinkedCharacter;

    //Status
    UITexture CharIcon;
    UISprite CardBG;
    UISprite CardTop;
    UISprite CardBot;
    UISprite SprCombo;
    UISprite SprEffect;
    UISprite SprBridge;
    UISprite SprTarget;
    UIRenderer RedoEffect;
    UISprite BridgeSprite;
    UIRenderer BridgeEffect;
    UILabel LblDebug;

    public bool IsBridge = false;
    public bool IsCombo = false;
    public int ComboCount = 0;
    /// <summary>
    /// Index into the bonus list for the clamped combo count. It is picked at random and kept until
    /// IsResetCombo reports a change.
    /// </summary>
    public int ComboBonusIndex = 0;

    void Awake()
    {
        CharIcon = TGUtil.GetChild(transform, "HeroIcon").GetComponent<UITexture>();
        CardBG = TGUtil.GetChild(transform, "BG").GetComponent<UISprite>();
        CardTop = TGUtil.GetChild(transform, "BGtop_1").GetComponent<UISprite>();
        CardBot = TGUtil.GetChild(transform, "BGtop").GetComponent<UISprite>();
        SprCombo = TGUtil.GetChild(transform, "LblCombo").GetComponent<UISprite>();
        SprEffect = TGUtil.GetChild(transform, "LblComboEffect").GetComponent<UISprite>();
        SprBridge = TGUtil.GetChild(transform, "LblBridge").GetComponent<UISprite>();
        SprTarget = TGUtil.GetChild(transform, "LblSelect").GetComponent<UISprite>();
        RedoEffect = TGUtil.GetChild(transform, "Redo_Eff").GetComponent<UIRenderer>();
        BridgeSprite = TGUtil.GetChild(transform, "LblEffect_1").GetComponent<UISprite>();
        BridgeEffect = TGUtil.GetChild(transform, "Bridge_Eff").GetComponent<UIRenderer>();
        LblDebug = TGUtil.GetChild(transform, "LblDebug").GetComponent<UILabel>();
        // The debug label starts hidden, and nothing in this class shows it.
        LblDebug.gameObject.SetActive(false);
    }

    /// <summary>
    /// Compares the incoming state with what the previous SetCharacter call stored. A new
    /// character, a combo starting on this card, or a different combo count each return true, so
    /// the bonus is picked again.
    /// </summary>
    private bool IsResetCombo(TGBattleCharacter InCharacter, int InIndex, bool InIsCombo, int InComboCount)
    {
        if (LinkedCharacter != InCharacter)
        {
            return true;
        }

        if (IsCombo == false)
        {
            if (InIsCombo == true)
            {
                return true;
            }
        }

        if (ComboCount != InComboCount)
        {
            return true;
        }

        return false;
    }

    public void SetCharacter(TGBattleCharacter InCharacter, int InIndex, bool InIsCombo, int InComboCount, bool InIsStartCombo, bool InIsBridge)
    {
        if (LinkedCharacter != InCharacter)
        {
            LinkedCharacter = InCharacter;
            // The portrait texture is reloaded only when the character changes.
            CharIcon.mainTexture = TGUtil.GetCharacterIconTexture(LinkedCharacter.CharacterPrefab.IconSquare);
        }

        // The target marker shows when this card's character is reserved target 0. ResetTarget
        // repeats this check on its own.
        if (LinkedCharacter == TGBattle.Instance.GetReservedTarget(0))
        {
            SprTarget.gameObject.SetActive(true);
        }
        else
        {
            SprTarget.gameObject.SetActive(false);
        }

        IsBridge = InIsBridge;

        // The redo effect appears only on the first card, index 0, and only for a character
        // flagged IsReAttack.
        if (InCharacter.IsReAttack && InIndex == 0)
        {
            RedoEffect.gameObject.SetActive(true);
        }
        else
        {
            RedoEffect.gameObject.SetActive(false);
        }

        //Combo
        if (InIsCombo == true && InComboCount > 0 && IsResetCombo(InCharacter, InIndex, InIsCombo, InComboCount) == true)
        {
            //ComboBonusIndex
            ComboBonusIndex = Random.Range(0, TGCombobonusTable.Instance.GetComboBonus(Mathf.Clamp(InComboCount, 1, 7)).Bonuss.Count);
        }

        // Stored after the reset check, so the next call compares against this call's values.
        IsCombo = InIsCombo;
        ComboCount = InComboCount;

        if (InCharacter.IsFriendly == true)
        {
            CardTop.spriteName = "UI_Battle_Turn_01";
            CardBot.spriteName = "UI_Battle_Turn_01";
            CardBG.spriteName = "UI_Battle_Turn_01_1";
        }
        else
        {
            CardTop.spriteName = "UI_Battle_Turn_02";
            CardBot.spriteName = "UI_Battle_Turn_02";
            CardBG.spriteName = "UI_Battle_Turn_02_1";
        }

        //Bridge
        if (IsBridge == true)
        {
            SprBridge.gameObject.SetActive(true);
        }
        else
        {
            SprBridge.gameObject.SetActive(false);
        }

        // A starting combo shows only the start label. A continuing combo also shows the bonus
        // label picked by ComboBonusIndex.
        if (InIsStartCombo == true)
        {
            SprCombo.gameObject.SetActive(true);
            SprCombo.spriteName = "UI_Battle_combo_font_3";
            SprEffect.gameObject.SetActive(false);
        }
        else if (InIsCombo == true)
        {
            SprCombo.gameObject.SetActive(true);
            SprCombo.spriteName = "UI_Battle_combo_font_4";

            SprEffect.gameObject.SetActive(true);
            // Clamped to 1 to 7 the same way as when ComboBonusIndex was picked, so the index
            // matches this list.
            TGCombobonusTable.ComboBonus Bonus = TGCombobonusTable.Instance.GetComboBonus(Mathf.Clamp(ComboCount, 1, 7));
            if (Bonus != null)
            {
                TGCombobonusTable.ComboBonus.sBonus CurrentSelectedBonus = Bonus.Bonuss[ComboBonusIndex];
                // NA hides the bonus label. SP values 1 to 3 each pick a sprite, and any other SP
                // value keeps the previous sprite name.
                switch(CurrentSelectedBonus.Type)
                {
                    case TGEnums.ComboBonusType.NA:
                        SprEffect.spriteName = string.Empty;
                        SprEffect.gameObject.SetActive(false);
                        break;

                    case TGEnums.ComboBonusType.SP:
                        if (CurrentSelectedBonus.Value == 1)
                        {
                            SprEffect.spriteName = "UI_Battle_combo_font_6";
                        }
                        else if (CurrentSelectedBonus.Value == 2)
                        {
                            SprEffect.spriteName = "UI_Battle_combo_font_7";
                        }
                        else if (CurrentSelectedBonus.Value == 3)
                        {
                            SprEffect.spriteName = "UI_Battle_combo_font_8";
                        }
                        break;

                    case TGEnums.ComboBonusType.Redo:
                        SprEffect.spriteName = "UI_Battle_combo_font_9";
                        break;

                    case TGEnums.ComboBonusType.CoolReset:
                        SprEffect.spriteName = "UI_Battle_combo_font_10";
                        break;
                }
            }
        }
        else
        {
            SprCombo.gameObject.SetActive(false);
            SprEffect.gameObject.SetActive(false);
        }

        // Update repeats this greying every frame, so the portrait follows the character's state
        // between SetCharacter calls.
        if (LinkedCharacter != null && LinkedCharacter.IsCanAct() == false)
        {
            CharIcon.color = Color.gray;
        }
        else
        {
            CharIcon.color = new Color(1.0f,1.0f,1.0f,1.0f);
        }

        // Depths stack by position with a base of 120 - 20 * InIndex. Index 0 spans 119 to 128 and
        // index 1 spans 99 to 108, so earlier cards draw above later ones and each card's layers
        // stay inside their own band.
        LblDebug.depth = 100 + (10 - (InIndex * 10)) * 2 + 8;
        BridgeSprite.depth = 100 + (10 - (InIndex * 10)) * 2 + 7;
        BridgeEffect.depth = 100 + (10 - (InIndex * 10)) * 2 + 6;
        RedoEffect.depth = 100 + (10 - (InIndex * 10)) * 2 + 5;
        SprEffect.depth = 100 + (10 - (InIndex * 10)) * 2 + 4;
        SprCombo.depth = 100 + (10 - (InIndex * 10)) * 2 + 3;
        CardTop.depth = 100 + (10 - (InIndex * 10)) * 2 + 2;
        CardBot.depth = 100 + (10 - (InIndex * 10)) * 2 + 2;
        SprTarget.depth = 100 + (10 - (InIndex * 10)) * 2 + 1;
        SprBridge.depth = 100 + (10 - (InIndex * 10)) * 2 + 1;
        CharIcon.depth = 100 + (10 - (InIndex * 10)) * 2;
        CardBG.depth = 100 + (10 - (InIndex * 10)) * 2 - 1;
    }

    // 타겟 클릭
    void OnClick()
    {
        // Only enemy cards respond. Slot 0 is cleared before it is set, the character is told it
        // is reserved, and TGBattleTurnOrder is asked to reset its targets.
        if (LinkedCharacter != null && LinkedCharacter.IsFriendly == false) 
        {
            TGBattle.Instance.RemoveReservedTarget(0);
            TGBattle.Instance.SetReservedTarget(0, LinkedCharacter);
            LinkedCharacter.SetReservedTarget();

            TGBattleTurnOrder.Instance.ResetTarget();
        }
    }

    void OnDragEnd() 
    {
        // The drag handlers do nothing unless this card has a UIDragDropItem.
        if (GetComponent<UIDragDropItem>() == null) 
        {
            return;
        }
        TGSoundManager.Instance.PlayBattleSound(TGSoundEnums.TGBattleSoundEvent.UI_Battle_Combo_Con_Click);
        // The turn order receives the card's local position where the drag ended.
        TGBattleTurnOrder.Instance.OnDragEnd(this.transform.localPosition);
    }

    void OnDrag(Vector2 delta) 
    {
        if (GetComponent<UIDragDropItem>() == null) 
        {
            return;
        }

        TGBattleTurnOrder.Instance.OnDrag(this.transform.localPosition);
    }

    void OnDragStart() 
    {
        if (GetComponent<UIDragDropItem>() == null) 
        {
            return;
        }
        // Shrinks the card to 0.8 scale over 0.3 seconds. Setting ignoreTimeScale to false makes
        // the tween follow the game's time scale.
        TweenScale.Begin(this.gameObject, 0.3f, Vector3.one * 0.8f).ignoreTimeScale = false;

        TGBattleTurnOrder.Instance.OnDragStart();
    }

    public void ResetTarget()
    {
        if (TGBattle.Instance.GetReservedTarget(0) == LinkedCharacter)
        {
            SprTarget.gameObject.SetActive(true);
        }
        else
        {
            SprTarget.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (LinkedCharacter == null)
        {
            return;
        }
        if (LinkedCharacter.IsCanAct() == false)
        {
            CharIcon.color = Color.gray;
        }
        else
        {
            CharIcon.color = new Color(1.0f,1.0f,1.0f,1.0f);
        }
    }
}
