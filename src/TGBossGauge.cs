/*
 * Shows a boss's name and HP bar, and mirrors the boss's continuous effects onto a fixed set of
 * indicator slots. ShowBossGauge must run first, because Update, RefreshHP and SetHP all read
 * Boss. SetHP animates the bar toward a new HP by restarting the RefreshHP coroutine. Update
 * refreshes the indicators every frame while a boss is set, even after HideBossGauge.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

class TGBossGauge : MonoBehaviour
{
    public GameObject InfoRoot;

    TGBattleCharacter Boss;
    List<TGBuffIndicator> BuffIndicators = new List<TGBuffIndicator>();

    public UILabel LabelName;
    public UISprite SpriteHPGauge;

    #region Singleton
    private static System.WeakReference s_Instance = new System.WeakReference(null);
    void Awake()
    {
        s_Instance.Target = this;

        InfoRoot.SetActive(false);

        // The slots are the children of ContEffIcons, in hierarchy order.
        for (int i = 0; i < TGUtil.GetChild(transform, "ContEffIcons").transform.childCount; ++i)
            BuffIndicators.Add(TGUtil.GetChild(transform, "ContEffIcons").transform.GetChild(i).GetComponent<TGBuffIndicator>());
    }
    #endregion

    public void ShowBossGauge(TGBattleCharacter InBoss, int InHP)
    {
        Boss = InBoss;
        LabelName.text = Boss.CharacterTable.NameSID;
        SpriteHPGauge.fillAmount = (float)InHP / (float)Boss.MAXHP;
        InfoRoot.SetActive(true);
    }

    public void HideBossGauge()
    {
        InfoRoot.SetActive(false);
    }

    void Update()
    {
        if (Boss != null)
        {
            List<TGContinousEffect> PassiveBuffs = Boss.GetContEffectList();
            for (int i = 0; i < BuffIndicators.Count; ++i)
            {
                // Slot i shows effect i. Spare slots are cleared, and effects beyond the slot
                // count are not shown.
                if (i >= PassiveBuffs.Count)
                {
                    BuffIndicators[i].SetBuff(null);
                }
                else
                {
                    BuffIndicators[i].SetBuff(PassiveBuffs[i]);
                }
            }
        }
    }

    IEnumerator RefreshHP(int InDest)
    {
        float AccumTime = 0.0f;
        // Starts from the HP the bar shows now, so a new target set mid-animation continues from
        // the current fill.
        int CurrentHP = (int)(SpriteHPGauge.fillAmount * Boss.MAXHP);

        while (AccumTime < 0.5f)
        {
            // AccumTime * 2 maps 0.5 seconds onto 0 to 1. Going from 1000 to 400 with a max of
            // 1000, at 0.25 s UpdateHP is 700 and the fill is 0.7.
            int UpdateHP = (int)Mathf.Lerp(CurrentHP, InDest, AccumTime * 2.0f);
            SpriteHPGauge.fillAmount = (float)UpdateHP / (float)Boss.MAXHP;
            AccumTime += Time.deltaTime;
            yield return TGUtil.WaitForEndOfFrame;
        }

        SpriteHPGauge.fillAmount = (float)InDest / (float)Boss.MAXHP;
    }

    public void SetHP(int InDest)
    {
        // Stopping by name before starting keeps a single animation running; both calls must use
        // the string form.
        StopCoroutine("RefreshHP");
        StartCoroutine("RefreshHP", InDest);
    }

    public static TGBossGauge Instance
    {
        get { return (TGBossGauge)s_Instance.Target; }
    }
}
