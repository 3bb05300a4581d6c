/*
 * A notice window whose Show opens the base window and sets the top bar's sub-bar with the
 * UIWndNotice key.
 */
using UnityEngine;

public class TGUINotice : TGWndBase
{
	/// <summary>
	/// Instance returns null until Awake has run.
	/// </summary>
	private static System.WeakReference s_Instance = new System.WeakReference(null);
	
	private void Awake()
	{
		s_Instance.Target = this;
	}
	
	static public TGUINotice Instance
	{
		get
		{
			return (TGUINotice)s_Instance.Target;
		}
	}
	
	public void Show()
	{
		base.Show();

		TGUITopBar.Instance.UpdateSubBarResources(true, "UIWndNotice", "UIWndNotice", "", TGUITopBar.SubType.Type2, false, false);
	}
	
	public override void Hide()
	{
	}
}
