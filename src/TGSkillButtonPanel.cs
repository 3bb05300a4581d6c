/*
 * Holds the row of skill buttons for one character and places it at that character's hero UI
 * position. SetCharacter clears every button, binds skill i to button i and hides buttons that
 * have no skill. Instance reads a weak reference set in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

internal class TGSkillButtonPanel : MonoBehaviour {
    private static System.WeakReference s_Instance = new System.WeakReference(null);

    public GameObject PanelRoot;
    public Transform ButtonParent;
    public List<TGSkillButton> Buttons = new List<TGSkillButton>();
    public int SkillBtnGap = -152;

    /// <summary>
    /// SetCharacter calls this first, so no skill from the previous character stays bound.
    /// </summary>
    public void ClearButtons() {
        PanelRoot.SetActive(false);

        for (int i = 0; i < Buttons.Count; ++i) {
            Buttons[i].SetSkill(null);
        }

        TGWndOpenHelper.Instance.HideSkillTooltip();
    }

    public void SetCharacter(TGBattleCharacter InCharacter) {
        ClearButtons();

        PanelRoot.SetActive(true);

        for (int i = 0; i < Buttons.Count; ++i) {
            if (i < InCharacter.Skills.Count) {
                Buttons[i].gameObject.SetActive(true);
                TGSkillBase Skill = InCharacter.Skills[i];
                TGSkillButton SkillButton = Buttons[i].GetComponent<TGSkillButton>();
                SkillButton.SetSkill(Skill);
            }
            else {
                Buttons[i].gameObject.SetActive(false);
            }
        }

        Vector3 HeroUIPos = TGBattleHeroUIManager.Instance.GetHeroUIPos(InCharacter);
        // Only x follows the hero's UI position; y and z are zero.
        PanelRoot.transform.localPosition = new Vector3(HeroUIPos.x, 0, 0);
    }

    /// <summary>
    /// Activates every button bound to this skill; a skill bound to no button does nothing.
    /// </summary>
    public void SetSkill(TGSkillBase InSkill) {
        foreach (TGSkillButton SkillButton in Buttons) {
            if (SkillButton.GetLinkedSkill() == InSkill)
                SkillButton.ActiveButton();
        }
    }

    /// <summary>
    /// TGSkillButton.LateUpdate recomputes IsEnabled every frame, so this flag holds only until the
    /// next LateUpdate.
    /// </summary>
    public void EnableButtons() {
        foreach (TGSkillButton SkillButton in Buttons)
            SkillButton.IsEnabled = true;
    }

    public void DisableButtons() {
        foreach (TGSkillButton SkillButton in Buttons)
            SkillButton.IsEnabled = false;
    }

    private void Awake() {
        s_Instance.Target = this;
    }

    public static TGSkillButtonPanel Instance {
        get {
            return (TGSkillButtonPanel)s_Instance.Target;
        }
    }
}
