/*
 * Shows a floating damage or heal number, and a critical-hit effect, over a UI panel. Awake must
 * run first: it copies font size, gradient and colour from the three template labels lbl_White,
 * lbl_Red and lbl_Blue, hides those templates, and creates the hidden critical effect as a child.
 * PlayNormal then styles lbl_Damage by damage type and starts the timed coroutines that animate
 * it. A static counter shared by every instance sets the panel depth, so each new hit draws above
 * the hits shown before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGHitNotify : MonoBehaviour
{
    static TGHitNotify()
    {
    }

    void Awake()
    {
        // The templates serve only as style sources; PlayNormal copies these cached values onto
        // lbl_Damage, so changing a template after Awake has no effect.
        this.NormalFontSize = TGUtil.GetChild(transform, "lbl_White").GetComponent<UILabel>().fontSize;
        this.NormalFontTop = TGUtil.GetChild(transform, "lbl_White").GetComponent<UILabel>().gradientTop;
        this.NormalFontBottom = TGUtil.GetChild(transform, "lbl_White").GetComponent<UILabel>().gradientBottom;
        this.NormalFontColor = TGUtil.GetChild(transform, "lbl_White").GetComponent<UILabel>().color;

        this.CriticalFontSize = TGUtil.GetChild(transform, "lbl_Red").GetComponent<UILabel>().fontSize;
        this.CriticalFontTop = TGUtil.GetChild(transform, "lbl_Red").GetComponent<UILabel>().gradientTop;
        this.CriticalFontBottom = TGUtil.GetChild(transform, "lbl_Red").GetComponent<UILabel>().gradientBottom;
        this.CriticalFontColor = TGUtil.GetChild(transform, "lbl_Red").GetComponent<UILabel>().color;

        this.HealFontSize = TGUtil.GetChild(transform, "lbl_Blue").GetComponent<UILabel>().fontSize;
        this.HealFontTop = TGUtil.GetChild(transform, "lbl_Blue").GetComponent<UILabel>().gradientTop;
        this.HealFontBottom = TGUtil.GetChild(transform, "lbl_Blue").GetComponent<UILabel>().gradientBottom;
        this.HealFontColor = TGUtil.GetChild(transform, "lbl_Blue").GetComponent<UILabel>().color;

        TGUtil.GetChild(transform, "lbl_White").SetActive(false);
        TGUtil.GetChild(transform, "lbl_Blue").SetActive(false);
        TGUtil.GetChild(transform, "lbl_Red").SetActive(false);

        GameObject gameObject = TGLoader.Load("UI/Battle/UI_Battle_Critical", "prf") as GameObject;
        this.CritObject = UnityEngine.Object.Instantiate(gameObject);
        this.CritObject.transform.parent = transform;
        // Places the effect 30 units below the panel origin, beneath the rising number.
        this.CritObject.transform.localPosition = new Vector3(0f, -30f, 0f);
        this.CritObject.transform.localScale = Vector3.one;
        this.CritObject.SetActive(false);
    }

    public void PlayNormal(TGDamageCalculator.DamageInfo damageInfo, TGEnums.AttrTypes Attr, int InAbsorb)
    {
        // Count is shared by all instances, so the third call on any notifier gets depth 3 and
        // draws above the first two.
        TGHitNotify.Count++;
        GetComponent<UIPanel>().depth = TGHitNotify.Count;

        UILabel damageLabel = TGUtil.GetChild(transform, "lbl_Damage").GetComponent<UILabel>();
        if (damageInfo.damageType == TGDamageCalculator.DamageInfo.DamageType.CRITICAL)
        {
            damageLabel.fontSize = this.CriticalFontSize;
            damageLabel.gradientTop = this.CriticalFontTop;
            damageLabel.gradientBottom = this.CriticalFontBottom;
            damageLabel.color = this.CriticalFontColor;
            // The critical effect starts here, before the check below, so it plays even when the
            // number animation is skipped.
            base.StartCoroutine(this.CriticalAnim());
        }
        else if (damageInfo.damageType == TGDamageCalculator.DamageInfo.DamageType.HEAL)
        {
            damageLabel.fontSize = this.HealFontSize;
            damageLabel.gradientTop = this.HealFontTop;
            damageLabel.gradientBottom = this.HealFontBottom;
            damageLabel.color = this.HealFontColor;
        }
        else
        {
            damageLabel.fontSize = this.NormalFontSize;
            damageLabel.gradientTop = this.NormalFontTop;
            damageLabel.gradientBottom = this.NormalFontBottom;
            damageLabel.color = this.NormalFontColor;
        }

        // Clears any previous number, so if the animation is skipped no old value stays visible.
        damageLabel.text = string.Empty;
        // Coroutines are started only on an active object and while the battle UI is not fading
        // out.
        if (this.gameObject.activeSelf && !TGBattle.Instance.IsUIFadeOut)
        {
            base.StartCoroutine(this.DamageNumAnim(damageInfo.damage, damageLabel, InAbsorb));
        }
    }

    /// <summary>
    /// Shows the critical effect for one second, then hides it again.
    /// </summary>
    IEnumerator CriticalAnim()
    {
        this.CritObject.SetActive(true);
        yield return TGUtil.GetWaitForSeconds(1f);
        this.CritObject.SetActive(false);
        yield break;
    }

    /// <summary>
    /// Starts the label at the origin at double scale and half alpha. Over 0.2 s it eases to normal
    /// scale and full alpha, and it holds until 0.5 s. Then over 0.5 s it fades out while rising to
    /// y = 130, so the whole animation lasts about one second.
    /// </summary>
    IEnumerator DamageNumAnim(int InDamage, UILabel InDamageLabel, int InAbsorb)
    {
        InDamageLabel.gameObject.transform.localPosition = Vector3.zero;
        InDamageLabel.transform.localScale = new Vector3(2f, 2f);
        InDamageLabel.alpha = 0.5f;
        InDamageLabel.text = InDamage.ToString();
        if (InAbsorb > 0)
        {
            // The localized format receives the damage as argument 0 and the absorbed amount as
            // argument 1, replacing the plain number.
            InDamageLabel.text = string.Format(Localization.Get("UITextShield"), InDamage, InAbsorb);
        }

        TweenScale.Begin(InDamageLabel.gameObject, 0.2f, Vector3.one);
        TweenAlpha.Begin(InDamageLabel.gameObject, 0.2f, 1f);
        yield return TGUtil.GetWaitForSeconds(0.5f);
        TweenAlpha.Begin(InDamageLabel.gameObject, 0.5f, 0f);
        TweenPosition.Begin(InDamageLabel.gameObject, 0.5f, new Vector3(0f, 130f, 0f));
        yield break;
    }

    private static int Count;

    /// <summary>
    /// The following twelve fields hold the style copied in Awake from each template label: white
    /// for normal hits, red for critical hits, blue for heals.
    /// </summary>
    int NormalFontSize;

    Color NormalFontTop;

    Color NormalFontBottom;

    Color NormalFontColor;

    int CriticalFontSize;

    Color CriticalFontTop;

    Color CriticalFontBottom;

    Color CriticalFontColor;

    int HealFontSize;

    Color HealFontTop;

    Color HealFontBottom;

    Color HealFontColor;

    GameObject CritObject;
}
