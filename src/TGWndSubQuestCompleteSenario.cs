/*
 * Shows a read-only pop-up for a scenario quest step and closes it with either of its two buttons.
 * Show scales the panel in and picks the first condition at the quest's current progress that
 * carries a reward. Refresh then fills the quest name, detail text, condition description and
 * reward from that condition. If no condition qualifies, the window closes straight away.
 */
using UnityEngine;
using System.Collections.Generic;

public class TGWndSubQuestCompleteSenario : TGWndBase
{
    #region Ref

    public GameObject Root;
    GameObject PopupRoot;

    UIButton btnOk;
    UIButton btnClose;

    UILabel lblLocalName;
    UILabel lblLocalText;

    UILabel lblDifficulty;

    UITexture RewardIcon;
    UILabel lblRewardCount;
    UILabel lblRewardName;
    UILabel lblQestDesc;

    #endregion

    /// <summary>
    /// Refresh reads only this field and dereferences it without a check, so Show must have set it
    /// first.
    /// </summary>
    TGEventElementCondition RelCondition;

    void Awake()
    {
        s_Instance.Target = this;

        PopupRoot = TGUtil.GetChild(this.transform, "PopupRoot");

        btnOk = TGUtil.GetChild(Root.transform, "btnok").GetComponent<UIButton>();
        btnClose = TGUtil.GetChild(Root.transform, "POPUP_Btn_Close").GetComponent<UIButton>();
        lblLocalName = TGUtil.GetChild(Root.transform, "lblTownName").GetComponent<UILabel>();
        lblLocalText = TGUtil.GetChild(Root.transform, "lblQuestName").GetComponent<UILabel>();
        lblDifficulty = TGUtil.GetChild(Root.transform, "lblDifficulty").GetComponent<UILabel>();
        RewardIcon = TGUtil.GetChild(Root.transform, "Reward", "sprRewardIcon").GetComponent<UITexture>();
        lblRewardCount = TGUtil.GetChild(Root.transform, "Reward", "lblCount").GetComponent<UILabel>();
        lblRewardName = TGUtil.GetChild(Root.transform, "Reward", "lblRewardName").GetComponent<UILabel>();
        lblQestDesc = TGUtil.GetChild(Root.transform, "lblQuestDesc").GetComponent<UILabel>();

        EventDelegate.Set(btnOk.onClick, () =>
        {
            OnClose();
        });

        EventDelegate.Set(btnClose.onClick, () =>
        {
            OnClose();
        });

        IsPopup = true;
    }
    int QuestIndex = -1;
    public void Show(int questIndex)
    {
        QuestIndex = questIndex;
        Root.SetActive(true);

        // Same 0.2-second ease-out pop-in as the other quest window; it follows Time.timeScale.
        PopupRoot.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
        UITweener tweener = TweenScale.Begin(PopupRoot, 0.2f, Vector3.one);
        tweener.ignoreTimeScale = false;
        tweener.method = UITweener.Method.EaseOut;

        TGQuest relquest = TGEventManager.Instance.GetQuest(questIndex);
        List<TGEventElementCondition> nowCond = relquest.FindCondition(relquest.CurProgress);

        if (nowCond.Count < 1)
        {
            OnClose();
            return;
        }

        // Cleared first so that a choice from an earlier Show does not carry over. Conditions
        // whose reward count is zero or less are skipped, and the loop stops at the first one
        // above zero.
        RelCondition = null;
        for (int i = 0; i < nowCond.Count;i++ )
        {
            int item_id = 0;
            int item_count = 0;
            relquest.GetConditionReward(ref item_id, ref item_count, nowCond[i]);

            if (item_count > 0)
            {
                RelCondition = nowCond[i];
                break;
            }
        }

        // No condition with a reward means nothing to show, so the window closes.
        if (RelCondition == null)
        {
            OnClose();
            return;
        }

        btnOk.gameObject.SetActive(true);

        Refresh();
    }

    public void Refresh()
    {
        // Unlike the other window, this one leaves the difficulty blank and puts the quest's
        // DescDetail in the quest-name label.
        TGQuest relquest = RelCondition.quest;

        if(relquest == null)
        {
            return;
        }

        {
            int item_id = 0;
            int item_count = 0;
            relquest.GetConditionReward(ref item_id, ref item_count, RelCondition);

            if (item_id == -1)
            {
                RewardIcon.mainTexture = null;
                lblRewardCount.text = string.Empty;
                lblRewardName.text = string.Empty;
            }
            else
            {
                TGItemsTable.Item targetItemTable = TGItemsTable.Instance.GetItem(item_id);
                RewardIcon.mainTexture = TGUtil.GetCommonItemIconTexture(targetItemTable.Icon);
                // The count label stays empty below 1; a count of 2 shows "X2". Show already skips
                // counts below 1, so the blank case appears only when Refresh is called again
                // after the reward has changed.
                lblRewardCount.text = item_count >= 1 ? "X" + item_count.ToString() : string.Empty;
                lblRewardName.text = Localization.Get(targetItemTable.NameSID);
            }

            lblLocalName.text = Localization.Get(relquest.Name);
            lblLocalText.text = Localization.Get(relquest.DescDetail);
            lblDifficulty.text = string.Empty;
            lblQestDesc.text = Localization.Get(RelCondition.GetString("Desc", string.Empty));
        }
    }

    public bool IsShow()
    {
        return Root.activeSelf;
    }

    public override void Hide()
    {
        Root.SetActive(false);
    }

    void OnClose()
    {
        // Resetting the index does not clear RelCondition, so a later Refresh without a new Show
        // still uses the old condition.
        QuestIndex = -1;
        Hide();
    }
    #region Singleton

    /// <summary>
    /// Returns null until Awake has run; the weak reference does not keep the window alive.
    /// </summary>
    static public TGWndSubQuestCompleteSenario Instance
    {
        get
        {
            return (TGWndSubQuestCompleteSenario)s_Instance.Target;
        }
    }
    static System.WeakReference s_Instance = new System.WeakReference(null);

    #endregion
}
