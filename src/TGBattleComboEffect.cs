/*
 * Shows a combo counter popup for 2 s, with a bonus sprite chosen from the combo bonus type.
 * ShowCombo stores the count and bonus and restarts ShowRoutine. It ignores counts lower than the
 * last one shown until Reset lowers the floor to -1. Hide and Show blank or restore every child
 * widget's colour, and OnDisable hides the popup root.
 */
using System.Collections;
using UnityEngine;

class TGBattleComboEffect : MonoBehaviour
{
    GameObject Root;
    UILabel LblComboCount;
    UISprite SprEffect; 

    int ComboCount;
    TGCombobonusTable.ComboBonus.sBonus Bonus;

    bool OnShow;

    /// <summary>
    /// A weak reference keeps the static field from holding the component alive. Awake stores the
    /// latest instance, and Instance returns null before then.
    /// </summary>
    static System.WeakReference s_Instance = new System.WeakReference(null); 

    void Awake()
    {
        // Singleton Rule
        s_Instance.Target = this;

        Root = TGUtil.GetChild(transform, "root");
        LblComboCount = TGUtil.GetChild(transform, "BGtop_1").GetComponent<UILabel>();
        SprEffect = TGUtil.GetChild(transform, "BG").GetComponent<UISprite>();
        Root.SetActive(false);

    }

    /// <summary>
    /// Unity stops coroutines on disable, so hiding here keeps an interrupted ShowRoutine from
    /// leaving the popup visible after re-enabling.
    /// </summary>
    void OnDisable()
    {
        Root.SetActive(false);
    }

    public void Hide()
    {
        // Includes inactive children. Show later sets each colour to plain white, not to any
        // earlier tint.
        UIWidget[] widgetList = GetComponentsInChildren<UIWidget>(true);
        foreach(UIWidget widget in widgetList)
        {
            widget.color =new Color(0.0f, 0.0f, 0.0f, 0.0f);
        }
    }

    public void Show()
    {
        UIWidget[] widgetList = GetComponentsInChildren<UIWidget>(true);
        foreach (UIWidget widget in widgetList)
        {
            widget.color = Color.white;
        }
    }

    IEnumerator ShowRoutine()
    {
        OnShow = true;
        Root.SetActive(true);
        LblComboCount.text = ComboCount.ToString();

        // NA hides the bonus sprite and the other three listed types each pick a font sprite. A
        // type not listed keeps the sprite state from the previous show.
        switch (Bonus.Type)
        {
            case TGEnums.ComboBonusType.NA :
                SprEffect.gameObject.SetActive(false);
                break;
            case TGEnums.ComboBonusType.SP :
                SprEffect.gameObject.SetActive(true);
                SprEffect.spriteName = "UI_Battle_combo_font_2";
                break;
            case TGEnums.ComboBonusType.Redo :
                SprEffect.gameObject.SetActive(true);
                SprEffect.spriteName = "UI_Battle_combo_font_0";
                break;
            case TGEnums.ComboBonusType.CoolReset :
                SprEffect.gameObject.SetActive(true);
                SprEffect.spriteName = "UI_Battle_combo_font_1";
                break;
        }

        yield return new WaitForSeconds(2.0f);
        Root.SetActive(false);
        OnShow = false;

        yield break;
    }

    public void Reset()
    {
        ComboCount = -1;
    }

    public void ShowCombo(int InComboCount, TGCombobonusTable.ComboBonus.sBonus InBonus)
    {
        // Lower counts are dropped and equal ones restart the popup; e.g. after 5, a 4 is ignored
        // and another 5 shows again. Before any Reset the floor is 0.
        if (InComboCount < ComboCount)
            return;

        ComboCount = InComboCount;
        Bonus = InBonus;

        // Stopping by name before starting restarts the 2 s timer, so only one routine runs at a
        // time.
        StopCoroutine("ShowRoutine");
        StartCoroutine("ShowRoutine");
    }

    public static TGBattleComboEffect Instance
    {
        get
        {
            return (TGBattleComboEffect)s_Instance.Target; 
        }
    }
}
