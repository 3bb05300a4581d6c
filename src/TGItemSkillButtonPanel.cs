/*
 * Manages a battle panel of skill buttons. SetCharacter clears the buttons, then shows one button
 * for each of the character's skills and hides the rest; SetSkill clears them and puts a single
 * skill on the first button. ClearButtons hides the panel, empties every button and hides the
 * skill tooltip. The same weak static reference pattern exposes the last awakened instance as
 * Instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class TGItemSkillButtonPanel : MonoBehaviour
{
    public void ClearButtons()
    {
        this.IsShow = false;
        this.PanelRoot.SetActive(false);

        for (int i = 0; i < this.Buttons.Count; i++)
        {
            // Each button is emptied with a null skill, so no earlier skill stays on it.
            this.Buttons[i].SetSkill(null, false);
        }

        TGWndOpenHelper.Instance.HideSkillTooltip();
    }

    public void SetSkill(TGSkillBase InSkill)
    {
        this.ClearButtons();
        this.PanelRoot.SetActive(true);

        // Buttons must not be empty, because only the first button receives the skill here.
        TGSkillButton component = this.Buttons[0].GetComponent<TGSkillButton>();
        component.SetSkill(InSkill, true);
        if (!this.Buttons.Contains(component))
            this.Buttons.Add(component);
        this.IsShow = true;
    }

    public void SetCharacter(TGBattleCharacter InCharacter)
    {
        this.ClearButtons();
        // ClearButtons has already hidden the panel, so a null character leaves it hidden.
        if (null == InCharacter)
        {
            this.PanelRoot.SetActive(false);
            return;
        }

        this.PanelRoot.SetActive(true);

        for (int i = 0; i < Buttons.Count; i++)
        {
            // With four buttons and two skills, buttons 0 and 1 are shown and 2 and 3 are hidden;
            // skills beyond the button count are not shown.
            if (i < InCharacter.Skills.Count)
            {
                this.Buttons[i].gameObject.SetActive(true);
                TGSkillBase InSkill = InCharacter.Skills[i];
                TGSkillButton component = this.Buttons[i].GetComponent<TGSkillButton>();
                component.SetSkill(InSkill, false);
            }
            else
            {
                this.Buttons[i].gameObject.SetActive(false);
            }
        }
    }

    public void EnableButtons()
    {
        foreach (TGSkillButton skillButton in this.Buttons)
        {
            skillButton.IsEnabled = true;
        }
    }

    public void DisableButtons()
    {
        foreach (TGSkillButton skillButton in this.Buttons)
        {
            skillButton.IsEnabled = false;
        }
    }

    void Awake()
    {
        s_Instance.Target = this;
    }

    public static TGItemSkillButtonPanel Instance
    {
        get
        {
            return s_Instance.Target as TGItemSkillButtonPanel;
        }
    }

    protected static WeakReference s_Instance = new WeakReference(null);

    public GameObject PanelRoot;

    public Transform ButtonParent;

    [NonSerialized]
    [HideInInspector]
    public bool IsShow;

    public List<TGSkillButton> Buttons = new List<TGSkillButton>();

    public int SkillBtnGap = 152;
}
