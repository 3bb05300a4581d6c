/*
 * Fades a full-screen panel in and out over a fixed time, in scaled or unscaled time, and runs a
 * callback once each fade finishes. StartTransition and EndTransition stop both fade coroutines by
 * name before starting their own, so only one fade runs at a time. A lock set by StartTransition
 * makes all later start and end calls do nothing until EndTransition is called with its lock flag
 * set. Awake registers the component as the static Instance that callers use.
 */
using System.Collections;
using UnityEngine;

public class TGScreenTransition : MonoBehaviour
{
    public delegate void TransitionCallBack();

    /// <summary>
    /// Scaled-time fade length, waited out through TGUtil.GetWaitForSeconds, so it stretches or
    /// stops with Time.timeScale.
    /// </summary>
    private const float TransitionTime = 0.15f;
    /// <summary>
    /// Unscaled fade length, counted with Time.unscaledDeltaTime, so the fade still finishes while
    /// the game is paused with timeScale 0.
    /// </summary>
    private const float RealTimeTransitionTime = 0.5f;

    //Instance
    private static System.WeakReference s_Instance = new System.WeakReference(null);
    public GameObject TransitionRoot = null;
    /// <summary>
    /// Set by StartTransition(…, InForceLock: true); while it is true, StartTransition is skipped
    /// and EndTransition runs only if called with InForceLock true.
    /// </summary>
    private bool ForceLock = false;
    /// <summary>
    /// Set by each Start/End call just before its coroutine starts, and read by that coroutine to
    /// pick the timing branch.
    /// </summary>
    private bool useRealTime = false;

    //초기화
    private void Awake()
    {
        s_Instance.Target = this;
    }

    //Dummy Event
    private void DummyFunc()
    {
    }

    //Show 하나?
    public bool IsShow()
    {
        return TransitionRoot.activeSelf;
    }

    public bool IsForceLock()
    {
        return ForceLock;
    }

    //Transition From
    private IEnumerator TransitionFrom(TransitionCallBack InCallBack)
    {
        TransitionRoot.gameObject.SetActive(true);
        TransitionRoot.GetComponent<UIPanel>().alpha = 0.0f;
        // Depth 8999 puts this panel above NGUI panels with a lower depth, so the fade covers the
        // screen.
        TransitionRoot.GetComponent<UIPanel>().depth = 8999;

        if (useRealTime)
        {
            // ignoreTimeScale matches the unscaled wait loop below, so the tween and the wait end
            // together.
            TweenAlpha.Begin(TransitionRoot, RealTimeTransitionTime, 1.0f).ignoreTimeScale = true;

            float processedTime = 0.0f;

            while (processedTime < RealTimeTransitionTime)
            {
                processedTime += Time.unscaledDeltaTime;
                yield return null;
            }
        }
        else
        {
            TweenAlpha.Begin(TransitionRoot, TransitionTime, 1.0f).ignoreTimeScale = false;
            yield return TGUtil.GetWaitForSeconds(TransitionTime);
        }

        // StartTransition already replaces a null callback with DummyFunc, so this check only
        // matters when the coroutine is started some other way.
        if (InCallBack != null)
            InCallBack.Invoke();
    }

    //Transition From Call
    public void StartTransition(TransitionCallBack InCallBack = null, bool InForceLock = false, bool InUseRealTime = false)
    {
        // A call made while locked is dropped, and its callback never runs.
        if (!ForceLock)
        {
            ForceLock = InForceLock;
            if (InCallBack == null)
                InCallBack = DummyFunc;
            useRealTime = InUseRealTime;
            // Both coroutines are stopped first, so an unfinished fade-out cannot later deactivate
            // the root that this fade-in has just shown.
            StopCoroutine("TransitionFrom");
            StopCoroutine("TransitionEnd");
            StartCoroutine("TransitionFrom", InCallBack);
        }
    }

    //Transition End
    public IEnumerator TransitionEnd(TransitionCallBack InCallBack)
    {
        // Restarting from full opacity gives an even fade-out even when a fade-in was cut off
        // midway.
        TransitionRoot.GetComponent<UIPanel>().alpha = 1.0f;

        if (useRealTime)
        {
            TweenAlpha.Begin(TransitionRoot, RealTimeTransitionTime, 0.0f).ignoreTimeScale = true;

            float processedTime = 0.0f;

            while (processedTime < RealTimeTransitionTime)
            {
                processedTime += Time.unscaledDeltaTime;
                yield return null;
            }
        }
        else
        {
            TweenAlpha.Begin(TransitionRoot, TransitionTime, 0.0f).ignoreTimeScale = false;
            yield return TGUtil.GetWaitForSeconds(TransitionTime);
        }

        // Deactivating only after the fade makes IsShow return false only after the screen is
        // fully visible again.
        TransitionRoot.gameObject.SetActive(false);
        if (InCallBack != null)
            InCallBack.Invoke();
    }

    //Transition End Call
    public void EndTransition(TransitionCallBack InCallBack = null, bool InForceLock = false, bool InUseRealTime = false)
    {
        // Example: StartTransition(cb, true) sets the lock, so EndTransition() is ignored, while
        // EndTransition(cb, true) clears the lock here and fades out.
        if (InForceLock)   //강제락을 걸때는 바로풀어주고..
            ForceLock = false;

        if (!ForceLock)
        {
            ForceLock = false;

            if (InCallBack == null)
                InCallBack = DummyFunc;
            useRealTime = InUseRealTime;
            StopCoroutine("TransitionFrom");
            StopCoroutine("TransitionEnd");
            StartCoroutine("TransitionEnd", InCallBack);
        }
    }

    //Get/Set
    public static TGScreenTransition Instance
    {
        // Null until some instance has run Awake.
        get { return s_Instance.Target as TGScreenTransition; }
    }
}
