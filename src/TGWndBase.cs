/*
 * Base for windows. Show calls BaseShowRoutine, which records the window in the top bar's
 * open-window list, resets the top buttons, can end the screen transition, releases the
 * press-progress slot, and turns off the main render for non-popup windows when no home UI exists.
 * Restore only ends the transition. OnBack and OnHome start a transition that runs the top bar's
 * matching callback.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

/// <summary>
/// 모든 Window들은 이 기본형을 따른다.
/// </summary>
public class TGWndBase : MonoBehaviour
{
    /// <summary>
    /// Must be set before Show runs, because BaseShowRoutine reads it to decide whether to turn off
    /// the main render.
    /// </summary>
    [HideInInspector, System.NonSerialized]
    public bool IsPopup = false;

    public virtual void Show()
    {
        BaseShowRoutine();
    }

    /// <summary>
    /// Subclasses that keep the transition running pass false.
    /// </summary>
    protected void BaseShowRoutine( bool endTransition = true )
    {
        TGUITopBar.Instance.OpenedWnds.Add(new WeakReference(this));
        TGUITopBar.Instance.ResetTopBtns();
        if(endTransition)
            TGScreenTransition.Instance.EndTransition(); //화면전환 연출 종료.
        TGPressProgressbar.Instance.OnReleaseSlot();

        // 홈 UI가 없고 팝업이 아닐 경우에는 MainRender(탑 전체 이미지 Cam)을 끈다.
        if (TGUIHome.Instance == null && IsPopup == false)
        {
            TGGlobal.ToggleMainRender(false);
        }
    }

    public virtual bool IsCanClose()
    {
        return true;
    }

    public virtual void Hide()
    {
    }

    /// <summary>
    /// Destroys the whole window object, not just its root child.
    /// </summary>
    public virtual void Clear()
    {
        GameObject.Destroy(gameObject);
    }

    public virtual void Restore()
    {
        BaseRestoreRoutine();
    }

    protected void BaseRestoreRoutine()
    {
        TGScreenTransition.Instance.EndTransition();
    }


    protected void WndSceneTransitionStart( TGScreenTransition.TransitionCallBack callback )
    {
        TGScreenTransition.Instance.StartTransition(callback);
    }

    public virtual void OnBack()
    {
        TGScreenTransition.Instance.StartTransition(TGUITopBar.Instance.OnBackCallback);
    }

    public virtual void OnHome()
    {
        TGScreenTransition.Instance.StartTransition(TGUITopBar.Instance.OnHomeCallback);
    }
}
