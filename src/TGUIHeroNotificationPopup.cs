/*
 * Shows a notification popup for one hero, either with a caller-supplied title and message or with
 * a fixed or cleared status message. Each Show overload activates Root, stores the hero id and
 * text in fields, and restarts a coroutine by name. The coroutine looks up the hero and closes if
 * the hero, its table or its prefab is missing. Otherwise it fills the labels and the
 * illustration, then scales PopupRoot open. IsAnimFinished gates OnClose, which Awake wires to a
 * tap trigger under PopupRoot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGUIHeroNotificationPopup : MonoBehaviour
{
    /// <summary>
    /// Holds the last awakened popup without the static field keeping it alive, so Instance can
    /// return null.
    /// </summary>
    static private System.WeakReference s_Instance = new System.WeakReference(null);
    static public TGUIHeroNotificationPopup Instance { get { return (TGUIHeroNotificationPopup)s_Instance.Target; } }
    public GameObject Root;
    public GameObject PopupRoot;
    public GameObject EffectsRoot;
    /// <summary>
    /// Stays -1 until a Show overload sets it.
    /// </summary>
    long CharID = -1;
    string Title;
    string Message;
    bool IsFixed = false;
    /// <summary>
    /// While false, OnClose ignores taps so the opening tween can't be cut short.
    /// </summary>
    bool IsAnimFinished = false;
    UILabel lblTitle;

    void Awake()
    {
        s_Instance.Target = this;       
        // Binds OnClose by method name to the first UIEventTrigger under PopupRoot.
        this.PopupRoot.GetComponentInChildren<UIEventTrigger>().onClick.Add(new EventDelegate(this, "OnClose"));
        // The title label is searched from this object's transform, not from PopupRoot.
        lblTitle = TGUtil.GetChild(transform, "lbl_title").GetComponent<UILabel>();
    }

    public bool IsShow()
    {
        return Root.activeSelf;
    }

    public void Show(long InCharID, bool InisFixed)
    {
        Root.SetActive(true);
        CharID = InCharID;
        IsFixed = InisFixed;
        // Stopping by the same string ends a still-running copy, so a repeated Show restarts
        // cleanly instead of running two.
        StopCoroutine("HomeFixedPopup");
        StartCoroutine("HomeFixedPopup");
    }

    public void Show(long InCharID, string InTitle, string InMessage)
    {
        Root.SetActive(true);
        CharID = InCharID;
        Title = InTitle;
        Message = InMessage;
        StopCoroutine("MessagePopup");
        StartCoroutine("MessagePopup");
    }

    public IEnumerator MessagePopup()
    {
        // Set true first so the OnClose calls in the early exits below really hide Root.
        IsAnimFinished = true;
        TGHeroes.TGHeroSlot headlotslot = TGHeroes.Instance.GetHero(CharID);
        // The checks run in this order because each later one reads through CharacterInfo.
        if (headlotslot == null)
        {
            OnClose();
            yield break;
        }

        // table 데이터가 없으면 캐릭터도 없다고 판단
        if (headlotslot.CharacterInfo.Table == null)
        {
            OnClose();
            yield break;
        }

        if (headlotslot.CharacterInfo.CharacterPrefab == null)
        {
            OnClose();
            yield break;
        }

        lblTitle.text = Title;
        EffectsRoot.SetActive(false);
        IsAnimFinished = false;
        // Flattening Y to 0 lets the tween below grow the popup vertically to full size.
        PopupRoot.transform.localScale = new Vector3(1, 0, 1);

        // 캐릭터 일러스트
        TGUICharIllust charIllust = PopupRoot.GetComponentInChildren<TGUICharIllust>();
        TGUtil.SetIllustImage(charIllust, headlotslot.CharacterInfo.CharacterPrefab, TGADV.Facial.Normal, TGLoader.AssetType.VOLITILE, true);

        TGUtil.GetChild(PopupRoot.transform, "lblInfo").GetComponent<UILabel>().text = Message;
        TGUtil.GetChild(PopupRoot.transform, "lblInfo1").GetComponent<UILabel>().text = string.Empty;

        // 등장 애니메이션
        TweenScale tween = TweenScale.Begin(PopupRoot, 0.2f, Vector3.one);
        // The tween follows Time.timeScale, so it stalls while the game is paused.
        tween.ignoreTimeScale = false;
        tween.method = UITweener.Method.EaseOut;

        // Effects appear 0.1 s in, halfway through the 0.2 s tween, and taps are accepted after
        // another 0.1 s.
        yield return TGUtil.GetWaitForSeconds(0.1f);

        EffectsRoot.SetActive(true);

        yield return TGUtil.GetWaitForSeconds(0.1f);

        IsAnimFinished = true;
    }

    public IEnumerator HomeFixedPopup()
    {
        IsAnimFinished = true;
        TGHeroes.TGHeroSlot headlotslot = TGHeroes.Instance.GetHero(CharID);
        if (headlotslot == null)
        {
            OnClose();
            yield break;
        }

        // table 데이터가 없으면 캐릭터도 없다고 판단
        if (headlotslot.CharacterInfo.Table == null)
        {
            OnClose();
            yield break;
        }

        if (headlotslot.CharacterInfo.CharacterPrefab == null)
        {
            OnClose();
            yield break;
        }

        // The key itself is shown as the title, without a Localization.Get lookup.
        lblTitle.text = "UIHomeUIFixedHeroPopupTitle";
        EffectsRoot.SetActive(false);
        IsAnimFinished = false;
        PopupRoot.transform.localScale = new Vector3(1, 0, 1);

        // 캐릭터 일러스트
        TGUICharIllust charIllust = PopupRoot.GetComponentInChildren<TGUICharIllust>();
        TGUtil.SetIllustImage(charIllust, headlotslot.CharacterInfo.CharacterPrefab, TGADV.Facial.Normal, TGLoader.AssetType.VOLITILE, true);

        // IsFixed, set by the two-argument Show, picks which pair of messages is shown.
        if (IsFixed == true)
        {
            // 출정명령 완료 메세지
            TGUtil.GetChild(PopupRoot.transform, "lblInfo").GetComponent<UILabel>().text = Localization.Get("UIHomeUIFixedNotice");
            // The localized template takes the hero's localized name, passed through
            // TGUtil.ParseString, as its argument.
            TGUtil.GetChild(PopupRoot.transform, "lblInfo1").GetComponent<UILabel>().text = string.Format(Localization.Get("UIHomeUIFixedHeroSelect"), TGUtil.ParseString(Localization.Get(headlotslot.CharacterInfo.Table.NameSID)));
        }
        else
        {
            // 출정명령 해제 메세지
            TGUtil.GetChild(PopupRoot.transform, "lblInfo").GetComponent<UILabel>().text = Localization.Get("UIHomeUIClearSuc");
            TGUtil.GetChild(PopupRoot.transform, "lblInfo1").GetComponent<UILabel>().text = string.Format(Localization.Get("UIHomeUIFixedHeroNOT"), TGUtil.ParseString(Localization.Get(headlotslot.CharacterInfo.Table.NameSID)));
        }

        // 등장 애니메이션
        TweenScale tween = TweenScale.Begin(PopupRoot, 0.2f, Vector3.one);
        tween.ignoreTimeScale = false;
        tween.method = UITweener.Method.EaseOut;

        yield return TGUtil.GetWaitForSeconds(0.1f);

        // Unlike MessagePopup, no step between the waits turns EffectsRoot on, so it stays hidden
        // here.
        yield return TGUtil.GetWaitForSeconds(0.1f);

        IsAnimFinished = true;
    }

    public void OnClose()
    {
        // Taps only hide the popup once the opening animation has finished, so any call while it
        // is opening does nothing; the coroutines' early exits still close it.
        if (IsAnimFinished == true)
            Root.SetActive(false);
    }
}
