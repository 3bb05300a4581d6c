/*
 * A text-input popup: ShowInput fades the root in, shows a message and stores a callback, and
 * OnClose hands the typed text to that callback once the field is non-empty.
 */
using UnityEngine;

internal class TGUIInput : MonoBehaviour
{
	public delegate void InputDelegate(string value);

	/// <summary>
	/// Holds the component registered in Awake, so Instance returns null until Awake has run.
	/// </summary>
	private static System.WeakReference s_Instance = new System.WeakReference(null);

	public GameObject MsgRoot;
	public UILabel LabelMsg;
    public UIInput Input;
	public GameObject Closebutton;
	private InputDelegate CloseDelegate;

	private void Awake()
	{
		s_Instance.Target = this;
	}

	static public TGUIInput Instance
	{
		get
		{
			return (TGUIInput)s_Instance.Target;
		}
	}
	
	public void ShowInput(string message, InputDelegate InCloseDelegate = null)
	{
		MsgRoot.SetActive(true);
		// Snaps alpha to 0 first so the 0.2 s fade always starts from transparent, even when the
		// root was already visible.
		TweenAlpha.Begin(MsgRoot, 0.0f, 0.0f);
		TweenAlpha.Begin(MsgRoot, 0.2f, 1.0f);

		LabelMsg.text = message;

		SetButtons(InCloseDelegate);
	}


	public void SetButtons(InputDelegate InCloseDelegate = null)
	{
		CloseDelegate = InCloseDelegate;
		Closebutton.transform.parent.gameObject.layer = TGGlobal.EventUILayer;
		Closebutton.layer = TGGlobal.EventUILayer;
		Closebutton.transform.GetChild(0).gameObject.layer = TGGlobal.EventUILayer;
		Input.gameObject.layer = TGGlobal.EventUILayer;
	}

	public void Hide()
	{
		MsgRoot.SetActive(false);
	}

	public void OnClose()
	{
        if (Input.value.Length < 1)
            return;

		Hide();

		if(CloseDelegate != null)
			CloseDelegate(Input.value);
	}
}
