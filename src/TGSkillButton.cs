/*
 * Drives one battle skill button: its icon, a gray cooldown overlay, a remaining-turn label and,
 * for item skills, the item count. SetSkill binds a skill and sets the icon and overlay.
 * LateUpdate then refreshes the enabled flag, atlas, overlay and labels every frame from the
 * skill's state. The master character's first two skills are tied to BattleItems[0] and [1]:
 * tapping them only queues the skill in TGBattle.ReservedItemSkill while items remain, while other
 * skills are selected through ActiveButton. RequestUseItem and OnResponseUseItem spend one such
 * item on the server and resync the battle; holding shows the skill tooltip.
 */
using System.Collections;
using LitJson;
using UnityEngine;

public class TGSkillButton : MonoBehaviour {
    /// <summary>
    /// LateUpdate, OnTap and OnHold check this for null; ResetCoolTimeGauge and ActiveButton expect
    /// a skill to be bound.
    /// </summary>
    private TGSkillBase LinkedSkill;
    public int SkillIndex = -1;
    public bool IsEnabled = false;

    public UISprite SkillIcon;
    public UISprite SkillIconGray;
    public UILabel LabelRemainTurn;
    public UILabel LabelTurn;
    private UISprite SpriteFrame;
    private UILabel LabelRemainCount;
    private GameObject ActiveEffect;

    [System.NonSerialized, HideInInspector]
    public UIAtlas OriginalAtlas;
    [System.NonSerialized, HideInInspector]
    public UIAtlas GrayAtlas;

    public TGSkillBase GetLinkedSkill() {
        return LinkedSkill;
    }

    private void Start() {
        SpriteFrame = TGUtil.GetChild(transform, "sprColorFrame").GetComponent<UISprite>();
        ActiveEffect = TGUtil.GetChild(transform, "EF_SkillButton");
        // Handlers are bound by method name, so renaming OnTap or OnHold stops taps and holds from
        // reaching them.
        GetComponent<UIEventTrigger>().onClick.Add(new EventDelegate(this, "OnTap"));
        GetComponent<UIEventTrigger>().onHold.Add(new EventDelegate(this, "OnHold"));

        // The count label is optional; when LabelRemainCount is null the count text is never
        // written.
        if (TGUtil.GetChild(transform, "lblCount"))
            LabelRemainCount = TGUtil.GetChild(transform, "lblCount").GetComponent<UILabel>();
        else LabelRemainCount = null;
    }

    public void SetSkill(TGSkillBase InSkill, bool IsItem = false) {
        // Loaded on the first call only and then reused here and by LateUpdate.
        if (OriginalAtlas == null) {
            OriginalAtlas = (TGLoader.Load("UI/Atlases/UIAtlas_IconBattle", "prf") as GameObject).GetComponent<UIAtlas>();
            GrayAtlas = (TGLoader.Load("UI/Atlases/UIAtlas_IconBattleGray", "prf") as GameObject).GetComponent<UIAtlas>();
        }

        if (IsItem) {
            SkillIcon.atlas = OriginalAtlas;
            SkillIconGray.atlas = GrayAtlas;
        }
        else {
            SkillIcon.atlas = OriginalAtlas;
            SkillIconGray.atlas = GrayAtlas;
        }

        LinkedSkill = InSkill;

        if (LinkedSkill == null) {
            SkillIcon.spriteName = string.Empty;
            SkillIconGray.spriteName = string.Empty;
            LabelRemainTurn.text = string.Empty;

            return;
        }

        int SkillIconIdx = LinkedSkill.SkillTable.Icon;
        TGBattleiconsTable.BattleIcon IconInfo = TGBattleiconsTable.Instance.GetBattleIcon(SkillIconIdx);

        // For the master character's first two skills, the icon shows only while the linked battle
        // item is in the bag with a count above zero; otherwise the icon and turn label are
        // blanked.
        if (TGBattle.Instance.MasterCharacter.Skills.Contains(LinkedSkill)) {
            if (TGBattle.Instance.MasterCharacter.Skills[0] == LinkedSkill) {
                var item = TGBagage.Instance.GetItem(TGMasterInfos.Instance.BattleItems[0]);
                if (item == null || item.ItemCount <= 0) {
                    this.SkillIcon.spriteName = string.Empty;
                    SkillIconGray.spriteName = string.Empty;
                    LabelRemainTurn.text = string.Empty;
                }
                else {
                    if (IconInfo != null) {
                        this.SkillIcon.spriteName = IconInfo.Name;
                        SkillIconGray.spriteName = IconInfo.Name;
                    }
                    else {
                        this.SkillIcon.spriteName = string.Empty;
                        SkillIconGray.spriteName = string.Empty;
                    }
                }
            }

            if (TGBattle.Instance.MasterCharacter.Skills[1] == LinkedSkill) {
                var item = TGBagage.Instance.GetItem(TGMasterInfos.Instance.BattleItems[1]);
                if (item == null || item.ItemCount <= 0) {
                    this.SkillIcon.spriteName = string.Empty;
                    SkillIconGray.spriteName = string.Empty;
                    LabelRemainTurn.text = string.Empty;
                }
                else {
                    if (IconInfo != null) {
                        this.SkillIcon.spriteName = IconInfo.Name;
                        SkillIconGray.spriteName = IconInfo.Name;
                    }
                    else {
                        this.SkillIcon.spriteName = string.Empty;
                        SkillIconGray.spriteName = string.Empty;
                    }
                }
            }
        }
        else {
            if (IconInfo != null) {
                this.SkillIcon.spriteName = IconInfo.Name;
                SkillIconGray.spriteName = IconInfo.Name;
            }
            else {
                this.SkillIcon.spriteName = string.Empty;
                SkillIconGray.spriteName = string.Empty;
            }
        }


        // Turn 0 means no cooldown, so there is no overlay and the active effect is on.
        if (LinkedSkill.SkillTable.Turn == 0) {
            SkillIconGray.fillAmount = 0.0f;
            LabelRemainTurn.text = string.Empty;
            if (ActiveEffect)
                ActiveEffect.SetActive(true);
        }
        else {
            // Overlay = remaining turns / cooldown turns, with negative remaining counted as 0. 3
            // of 4 turns left gives 0.75; 0 left gives 0 and turns the effect on.
            float Percentage = (LinkedSkill.RemainTurn > 0 ? LinkedSkill.RemainTurn : 0) / (float)LinkedSkill.SkillTable.Turn;

            SkillIconGray.fillAmount = Percentage;

            if (LinkedSkill.RemainTurn <= 0) {
                LabelRemainTurn.text = string.Empty;
                if (ActiveEffect)
                    ActiveEffect.SetActive(true);
            }
            else {
                LabelRemainTurn.text = LinkedSkill.RemainTurn.ToString();
                if (ActiveEffect)
                    ActiveEffect.SetActive(false);
            }
        }

        // An unusable skill is covered fully whatever its turns, overriding the fill and effect
        // set just above.
        if (!LinkedSkill.IsUsable()) {
            SkillIconGray.fillAmount = 1.0f;
            LabelRemainTurn.text = string.Empty;
            if (ActiveEffect)
                ActiveEffect.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the icon of a skill looked up by table index, without touching LinkedSkill; index -1
    /// hides the icon.
    /// </summary>
    public void SetSkillState(int InSkillIndex, bool InEnabled) {
        SkillIndex = InSkillIndex;
        IsEnabled = InEnabled;

        if (InSkillIndex == -1) {
            SkillIcon.enabled = false;
        }
        else {
            SkillIcon.enabled = true;

            int SkillIconIdx = TGSkillsTable.Instance.GetSkill(InSkillIndex).Icon;
            TGBattleiconsTable.BattleIcon IconInfo = TGBattleiconsTable.Instance.GetBattleIcon(SkillIconIdx);

            if (IconInfo != null) {
                this.SkillIcon.spriteName = IconInfo.Name;
            }
            else {
                this.SkillIcon.spriteName = string.Empty;
            }
        }
    }

    /// <summary>
    /// For about half a second, each frame moves the fill from its current value toward the target
    /// by t = 0.5 - UpdateTime, which grows from 0 toward 0.5. Starting from fill 1.0 with target
    /// 0.5, t 0.25 gives 0.875. The line after the loop sets the exact target.
    /// </summary>
    private IEnumerator UpdateCoolTimeGauge(float InTargetPercent) {
        for (float UpdateTime = 0.5f; UpdateTime > 0.0f; UpdateTime -= Time.deltaTime) {
            yield return TGUtil.WaitForEndOfFrame;

            SkillIconGray.fillAmount = Mathf.Lerp(SkillIconGray.fillAmount, InTargetPercent, 0.5f - UpdateTime);
        }

        SkillIconGray.fillAmount = InTargetPercent;
    }

    public void ResetCoolTimeGauge() {
        if (LinkedSkill.SkillTable.Turn == 0)
            return;

        // RemainTurn 2 of Turn 4 animates the overlay to 0.5, while a just-started cooldown
        // (RemainTurn equal to Turn) jumps to full at once.
        float Percentage = LinkedSkill.RemainTurn / (float)LinkedSkill.SkillTable.Turn;

        if (LinkedSkill.RemainTurn == LinkedSkill.SkillTable.Turn) {
            // Only coroutines started by name can be stopped by name, which is why StartCoroutine
            // below also uses the string.
            StopCoroutine("UpdateCoolTimeGauge");
            SkillIconGray.fillAmount = 1.0f;
        }
        else {
            StopCoroutine("UpdateCoolTimeGauge");
            StartCoroutine("UpdateCoolTimeGauge", Percentage);
        }
    }

    /// <summary>
    /// Runs after every Update, so the button shows the skill state after that frame's battle
    /// logic. It recomputes IsEnabled and sets fillAmount to only 0 or 1 each time, replacing
    /// values set elsewhere.
    /// </summary>
    private void LateUpdate() {
        if (LinkedSkill == null) {
            IsEnabled = false;
            LabelRemainTurn.transform.parent.gameObject.SetActive(false);
            if (LabelRemainCount != null) {
                LabelRemainCount.text = string.Empty;
            }
            return;
        }

        if (LinkedSkill.Caster == null) {
            IsEnabled = false;
            LabelRemainTurn.transform.parent.gameObject.SetActive(false);    
            return;
        }

        // The item is matched by skill table index, not by reference; if both slots match, slot 1
        // wins because it is checked last.
        TGBagage.TGItemData item = null;
        if (TGBattle.Instance.MasterCharacter.Skills[0] != null && TGBattle.Instance.MasterCharacter.Skills[0].SkillTable.Index == this.LinkedSkill.SkillTable.Index)
        {
            item = TGBagage.Instance.GetItem(TGMasterInfos.Instance.BattleItems[0]);
        }
        if (TGBattle.Instance.MasterCharacter.Skills[1] != null && TGBattle.Instance.MasterCharacter.Skills[1].SkillTable.Index == this.LinkedSkill.SkillTable.Index)
        {
            item = TGBagage.Instance.GetItem(TGMasterInfos.Instance.BattleItems[1]);
        }

        if (item != null && LabelRemainCount != null)
        {
            // Shown as "x" plus the count, e.g. "x3".
            LabelRemainCount.text = "x" + item.ItemCount.ToString();
        }
        else if (LabelRemainCount != null)
        {
            LabelRemainCount.text = string.Empty;
        }

        if (LinkedSkill.IsUsable()) {
            IsEnabled = true;
            SkillIcon.atlas = OriginalAtlas;
            LabelRemainTurn.transform.parent.gameObject.SetActive(false);
            SkillIconGray.fillAmount = 0.0f;
        }
        else {
            IsEnabled = false;
            // Gray atlas and turn count appear only while turns remain; an unusable skill with no
            // turns left keeps its current atlas and just gets the full overlay.
            if (LinkedSkill.RemainTurn > 0) {
                SkillIcon.atlas = GrayAtlas;
                LabelRemainTurn.transform.parent.gameObject.SetActive(true);
                LabelRemainTurn.text = LinkedSkill.RemainTurn.ToString();
            }
            else {
                LabelRemainTurn.transform.parent.gameObject.SetActive(false);
            }
            SkillIconGray.fillAmount = 1.0f;
        }
    }

    public void ShowGuide() {  
    }

    public void OnReleased() {
    }

    public void Disable() {
    }

    /// <summary>
    /// On failure nothing changes. On success the returned item data is merged into the bag, the
    /// icon is blanked if that slot's item ran out, and a battle sync is sent.
    /// </summary>
    public void OnResponseUseItem(bool Success, JsonData Recv) {
        if (!Success)
            return;

        if (Recv.HasValue("item")) {
            TGBagage.Instance.AddItems(Recv["item"].ToString());
        }

        if (TGBattle.Instance.MasterCharacter.Skills[0] == this.LinkedSkill) {
            TGBagage.TGItemData item = TGBagage.Instance.GetItem(TGMasterInfos.Instance.BattleItems[0]);
            if (item == null || item.ItemCount <= 0) {
                this.SkillIcon.spriteName = string.Empty;
                SkillIconGray.spriteName = string.Empty;
                LabelRemainTurn.text = string.Empty;
            }
        }
        if (TGBattle.Instance.MasterCharacter.Skills[1] == this.LinkedSkill) {
            TGBagage.TGItemData item = TGBagage.Instance.GetItem(TGMasterInfos.Instance.BattleItems[1]);
            if (item == null || item.ItemCount <= 0) {
                this.SkillIcon.spriteName = string.Empty;
                SkillIconGray.spriteName = string.Empty;
                LabelRemainTurn.text = string.Empty;
            }
        }

        // 아이템 사용에 대해 SYNC 를 보냄
        TGBattle.SendBattleSync(null);
    }

    /// <summary>
    /// Asks the server to use one of the battle item tied to whichever of the first two master
    /// skills this button holds; OnResponseUseItem handles the reply.
    /// </summary>
    public void RequestUseItem() {
        if (TGBattle.Instance.MasterCharacter.Skills[0] == this.LinkedSkill) {
            // 패킷을 보낸다
            TGWWW.Instance.RequestHttp (new TGPacketUseItem(TGMasterInfos.Instance.BattleItems [0], TGBagage.Instance.GetItem(TGMasterInfos.Instance.BattleItems[0]).ItemIndex, 1), OnResponseUseItem);
        }

        if (TGBattle.Instance.MasterCharacter.Skills[1] == this.LinkedSkill) {
            TGWWW.Instance.RequestHttp (new TGPacketUseItem(TGMasterInfos.Instance.BattleItems [1], TGBagage.Instance.GetItem(TGMasterInfos.Instance.BattleItems[1]).ItemIndex, 1), OnResponseUseItem);
        }
    }

    /// <summary>
    /// The touch sound plays before any check, so rejected taps also make it.
    /// </summary>
    public void OnTap() {
        if (LinkedSkill == null)
            return;
        // button tap sound
        TGSoundManager.Instance.PlaySound("BattleUI", TGGlobal.SEBattleSkillTouch);

        if (TGBattle.Instance.MasterCharacter.Skills[0] == LinkedSkill) {
            var item = TGBagage.Instance.GetItem(TGMasterInfos.Instance.BattleItems[0]);
            // Queued at most once, and only while items remain and the skill is usable; item
            // skills return here without going through ActiveButton.
            if (item != null && item.ItemCount > 0 && LinkedSkill.IsUsable() && !TGBattle.Instance.ReservedItemSkill.Contains(LinkedSkill))
                TGBattle.Instance.ReservedItemSkill.Add(LinkedSkill);
            return;
        }

        if (TGBattle.Instance.MasterCharacter.Skills[1] == LinkedSkill) {
            var item = TGBagage.Instance.GetItem(TGMasterInfos.Instance.BattleItems[1]);
            if (item != null && item.ItemCount > 0 && LinkedSkill.IsUsable() && !TGBattle.Instance.ReservedItemSkill.Contains(LinkedSkill))
                TGBattle.Instance.ReservedItemSkill.Add(LinkedSkill);
            return;
        }

        // Brings IsEnabled up to date with the skill's current state before it is checked.
        LateUpdate();

        if (!IsEnabled)
            return;

        if (!LinkedSkill.IsUsable())
            return;

        // Tapping the already selected skill does nothing, so it is not canceled and selected
        // again.
        if (TGBattle.Instance.SelectedSkill == LinkedSkill)
            return;

        ActiveButton();
    }

    public void OnHold() {
        if (LinkedSkill == null)
            return;

        TGBattle.Instance.IsSkillInfoMode = true;
        TGBattle.Instance.InfoSkill = LinkedSkill;

        float x = 0;
        float y = 0;
        // Buttons in the panel's list are placed from the panel root plus the button; others use
        // only their own position with different offsets. In both cases x is then kept at -435 or
        // more.
        if (TGSkillButtonPanel.Instance.Buttons.Contains(this))
        {
            x = 365 + TGSkillButtonPanel.Instance.PanelRoot.transform.localPosition.x + this.transform.localPosition.x;
            y = 60 + TGSkillButtonPanel.Instance.PanelRoot.transform.localPosition.y + this.transform.localPosition.y;
        }
        else
        {
            x = 355 + this.transform.localPosition.x;
            y = 125 + this.transform.localPosition.y;
        }

        TGWndOpenHelper.Instance.ShowSkillTooltip(new Vector3(Mathf.Max(-435, x), y), LinkedSkill.SkillTable.Index, -1, -1);
    }

    /// <summary>
    /// Ignored when the caster is missing, dead or marked for death. A previous selection is
    /// flagged SkillCanceled before being replaced, and SkillChanged marks the new choice for
    /// TGBattle.
    /// </summary>
    public void ActiveButton() {
        if (LinkedSkill.Caster == null || LinkedSkill.Caster.IsDeath() || LinkedSkill.Caster.IsReservationDeath())
            return;

        if (TGBattle.Instance.SelectedSkill != null)
            TGBattle.Instance.SelectedSkill.SkillCanceled = true;

        TGBattle.Instance.SelectedSkill = LinkedSkill;
        TGBattle.Instance.SkillChanged = true;
        ShowGuide();

        // SkillIndex becomes 1 for the caster's second skill; for any other skill it keeps its
        // previous value.
        if (LinkedSkill.Caster.Skills.Count > 1 && LinkedSkill == LinkedSkill.Caster.Skills[1])
            SkillIndex = 1;
    }
}
