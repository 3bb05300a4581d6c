/*
 * A narration text box that fades in and waits for a close tap. The event overload also records
 * whether more narration follows. OnClose first finishes the typing effect, then sets the flag
 * read by CanShowNext. When no narration follows, it hides the box and calls the stored close
 * delegate with null. The close button moves to the event UI layer while shown and back to the TD
 * UI layer on Hide.
 */
using UnityEngine;
using System;

public class TGUIConv_Narration : MonoBehaviour
{
	static WeakReference s_Instance = new WeakReference(null);
	public static TGUIConv_Narration Instance {
		get {
			return s_Instance.Target as TGUIConv_Narration;
		}
	}

	public GameObject MsgRoot;	
	public UILabel LabelMsg;
	public GameObject Closebutton;

	//Typing Effect
	TGLabelTextDirector TextDirector;

    public delegate void ButtonDelegate(object arg);
	ButtonDelegate CloseDelegate;

    bool HasNextNarration = false;

    bool IsCanShowNext = false;


	void Awake()
    {
		s_Instance.Target = this;

        TGLabelTextDirector[] tempTextDirector = GetComponentsInChildren<TGLabelTextDirector>(true);
        if (tempTextDirector.Length > 0)
        {
            TextDirector = tempTextDirector[0];
        }
	}
	
	public bool IsShow()
    {
		return MsgRoot.activeSelf;
	}

	public bool CanShowNext()
	{
		return IsCanShowNext;
	}
	
	public void ShowMsg(TGEventElementEvent eventElement, ButtonDelegate InCloseDelegate = null, bool hasNextNarration = false)
	{
		// 넥스트 표시
		HasNextNarration = hasNextNarration;
        IsCanShowNext = false;

		MsgRoot.SetActive(true);
        // A zero-length tween snaps alpha to 0, so the 0.2 s fade always starts from transparent.
        TweenAlpha.Begin(MsgRoot, 0.0f, 0.0f);
		TweenAlpha.Begin(MsgRoot, 0.2f, 1.0f);
		
		string cvMsg = Localization.Get(eventElement.GetString("StringIndex"));
		LabelMsg.text = TGUtil.ParseString(cvMsg);

		CloseDelegate = InCloseDelegate;

        Closebutton.layer = TGGlobal.EventUILayer;
        Closebutton.SetActive(true);
	}
	
	/// <summary>
	/// Leaves HasNextNarration and IsCanShowNext as they were. isRaid hides the close button, and
	/// isEvent false keeps the button's current layer.
	/// </summary>
	public void ShowMsg(string ReplacedString, ButtonDelegate InCloseDelegate = null, bool isEvent = true, bool isRaid = false)
	{
		MsgRoot.SetActive(true);
		TweenAlpha.Begin(MsgRoot, 0.0f, 0.0f);
		TweenAlpha.Begin(MsgRoot, 0.2f, 1.0f);
		
		LabelMsg.text = TGUtil.ParseString(Localization.Get(ReplacedString));

		CloseDelegate = InCloseDelegate;

        if (isEvent)
        {
            Closebutton.layer = TGGlobal.EventUILayer;
        }

        Closebutton.SetActive(isRaid ? false : true);
	}

	public void Hide()
	{
        IsCanShowNext = true;
		MsgRoot.SetActive(false);

        Closebutton.layer = TGGlobal.TDUILayer;
	}

	public void OnClose()
	{
		// 타이핑 진행 중이면
		if(TextDirector && TextDirector.IsInProgress) {
			TextDirector.SetTextForce();
			return;
		}

        IsCanShowNext = true;

		if(!HasNextNarration)
		{
			Hide();
			
			if(CloseDelegate != null)
			{
				// Called after Hide, with the box already closed.
				CloseDelegate(null);
			}
		}   
	}	
}
