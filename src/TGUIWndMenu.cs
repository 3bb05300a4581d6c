/*
 * Builds and runs the in-game menu window. Awake caches the fixed buttons and binds each one to a
 * handler. InitButton clones the title button into one entry per term except the last, then adds
 * notice, help and contact entries and re-lays out the grid. Show and Restore both call InitButton
 * again, but clones are made only while TermsAndHelp is empty, so later calls only refresh
 * visibility and layout. Most fixed buttons start a screen transition whose callback hides the
 * menu before opening the target window. The title button asks for confirmation before logging
 * out.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class TGUIWndMenu : TGWndBase
{
	/// <summary>
	/// Instance reads this reference's Target, so Instance is null until Awake has stored the
	/// window.
	/// </summary>
	private static WeakReference s_Instance = new WeakReference(null);

	private GameObject root;

	private UIGrid buttonsGrid;

	private UIButton btnNotice;

	private UIButton btnSetting;

	private UIButton btnPushNAccount;

	private UIButton btnLinkAccount;

	private UIButton btnGoTitle;

	/// <summary>
	/// Holds the buttons cloned by InitButton. An empty list is the only sign that the clones have
	/// not been made yet.
	/// </summary>
	private List<UIButton> TermsAndHelp = new List<UIButton>();

	public static TGUIWndMenu Instance
	{
		get
		{
			return (TGUIWndMenu)s_Instance.Target;
		}
	}

	private void Awake()
	{
		s_Instance.Target = this;
		root = TGUtil.GetChild(base.transform, "root");
		buttonsGrid = TGUtil.GetChild(base.transform, "Buttons").GetComponent<UIGrid>();
		btnNotice = TGUtil.GetChild(base.transform, "btn_Notice").GetComponent<UIButton>();
		// EventDelegate.Set replaces whatever onClick held with this one handler.
		EventDelegate.Set(btnNotice.onClick, delegate
		{
			OnNotice();
		});
		btnSetting = TGUtil.GetChild(base.transform, "btn_Setting").GetComponent<UIButton>();
		EventDelegate.Set(btnSetting.onClick, delegate
		{
			OnSetting();
		});
		btnPushNAccount = TGUtil.GetChild(base.transform, "btn_PushNAccount").GetComponent<UIButton>();
		EventDelegate.Set(btnPushNAccount.onClick, delegate
		{
			OnPushNAccount();
		});
		btnLinkAccount = TGUtil.GetChild(base.transform, "btn_LinkAccount").GetComponent<UIButton>();
		EventDelegate.Set(btnLinkAccount.onClick, delegate
		{
			OnLinkAccount();
		});
		btnGoTitle = TGUtil.GetChild(base.transform, "btn_GoTitle").GetComponent<UIButton>();
		EventDelegate.Set(btnGoTitle.onClick, delegate
		{
			OnGoTitle();
		});
		// Both start hidden. InitButton, called next, turns btnPushNAccount back on, while
		// btnNotice stays off.
		btnPushNAccount.gameObject.SetActive(false);
		btnNotice.gameObject.SetActive(false);
		InitButton();
	}

	private void InitButton()
	{
		// Guest accounts are the only ones that see this button. It is re-checked on every
		// InitButton call, so it hides once the account is no longer a guest.
		btnLinkAccount.gameObject.SetActive(TGMasterInfos.Instance.AccountPlatform == TGEnums.TGAccoutPlatform.GUEST);
		btnGoTitle.gameObject.SetActive(true);
		btnPushNAccount.gameObject.SetActive(true);
		if (TermsAndHelp.Count == 0)
		{
			EventDelegate item = null;
			// The loop stops at Count - 1, so the last term gets no button. With 3 terms it makes
			// 2 buttons, and with 0 or 1 terms it makes none.
			for (int i = 0; i < TGUpdate.Instance.Terms.Count - 1; i++)
			{
				GameObject termButton = UnityEngine.Object.Instantiate(btnGoTitle.gameObject);
				// Parenting the clone to btnGoTitle's parent puts it in the same grid. localScale
				// is reset because setting transform.parent keeps the world scale.
				termButton.transform.parent = btnGoTitle.transform.parent;
				termButton.transform.localScale = UnityEngine.Vector3.one;
				termButton.transform.FindChild("lbl_text").GetComponent<UILabel>().text = TGUpdate.Instance.Terms[i].Desc;
				// Clearing onClick drops any handler the copy brought from btnGoTitle, so the
				// clone runs only the delegate added below.
				termButton.GetComponent<UIButton>().onClick.Clear();
				// The delegate binds OnOpenTermDetail on TGUpdate by name and fills its first
				// parameter with this term's url.
				item = new EventDelegate(TGUpdate.Instance, "OnOpenTermDetail");
				item.parameters[0] = new EventDelegate.Parameter(TGUpdate.Instance.Terms[i].url);
				termButton.GetComponent<UIButton>().onClick.Add(item);
				TermsAndHelp.Add(termButton.GetComponent<UIButton>());
			}
			GameObject noticeButton = UnityEngine.Object.Instantiate(btnGoTitle.gameObject);
			noticeButton.transform.parent = btnGoTitle.transform.parent;
			noticeButton.transform.localScale = UnityEngine.Vector3.one;
			noticeButton.transform.FindChild("lbl_text").GetComponent<UILabel>().text = "UINotice";
			noticeButton.GetComponent<UIButton>().onClick.Clear();
			// These handlers are bound only by their name string, so renaming OnOpenNotice,
			// OnOpenHelp or OnOpenContact breaks the buttons even though nothing calls them
			// directly.
			item = new EventDelegate(this, "OnOpenNotice");
			noticeButton.GetComponent<UIButton>().onClick.Add(item);
			TermsAndHelp.Add(noticeButton.GetComponent<UIButton>());
			GameObject helpButton = UnityEngine.Object.Instantiate(btnGoTitle.gameObject);
			helpButton.transform.parent = btnGoTitle.transform.parent;
			helpButton.transform.localScale = UnityEngine.Vector3.one;
			helpButton.transform.FindChild("lbl_text").GetComponent<UILabel>().text = "UIMenuHelp";
			helpButton.GetComponent<UIButton>().onClick.Clear();
			item = new EventDelegate(this, "OnOpenHelp");
			helpButton.GetComponent<UIButton>().onClick.Add(item);
			TermsAndHelp.Add(helpButton.GetComponent<UIButton>());
			GameObject contactButton = UnityEngine.Object.Instantiate(btnGoTitle.gameObject);
			contactButton.transform.parent = btnGoTitle.transform.parent;
			contactButton.transform.localScale = UnityEngine.Vector3.one;
			contactButton.transform.FindChild("lbl_text").GetComponent<UILabel>().text = "UIMenuContactUs";
			contactButton.GetComponent<UIButton>().onClick.Clear();
			item = new EventDelegate(this, "OnOpenContact");
			contactButton.GetComponent<UIButton>().onClick.Add(item);
			TermsAndHelp.Add(contactButton.GetComponent<UIButton>());
		}
		// The scroll view is found among the children of the grid's parent. It is reset and the
		// grid repositioned on every call, because guest visibility and new clones change the
		// rows.
		buttonsGrid.transform.parent.GetComponentInChildren<UIScrollView>().ResetPosition();
		buttonsGrid.Reposition();
	}

	private void OnOpenNotice()
	{
		TGBaseHandler<TGDMMHandler>.Instance.OpenTORVATRANotice(true, false);
	}

	private void OnOpenHelp()
	{
		TGBaseHandler<TGDMMHandler>.Instance.OpenHelp();
	}

	private void OnOpenContact()
	{
		TGBaseHandler<TGDMMHandler>.Instance.OpenContact();
	}

	/// <summary>
	/// new hides the base Show rather than overriding it. A caller holding a TGWndBase reference
	/// runs the base Show and skips InitButton and the top-bar update.
	/// </summary>
	public new void Show()
	{
		base.Show();
		InitButton();
		TGUITopBar.Instance.UpdateSubBarResources(true, "UIMenu", "UIMenu", string.Empty, TGUITopBar.SubType.Type2, false, false);
		root.SetActive(true);
	}

	/// <summary>
	/// Hide switches off only root and resets the top bar. The window and its clones in
	/// TermsAndHelp stay for the next Show or Restore.
	/// </summary>
	public override void Hide()
	{
		root.SetActive(false);
		TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false);
	}

	public override void Restore()
	{
		// Restore repeats Show's steps after the base restore, so a window returned to matches the
		// current account state.
		base.Restore();
		InitButton();
		TGUITopBar.Instance.UpdateSubBarResources(true, "UIMenu", "UIMenu", string.Empty, TGUITopBar.SubType.Type2, false, false);
		root.SetActive(true);
	}

	private void OnNotice()
	{
		// StartTransition receives ShowNotice as its callback. The menu is hidden and the next
		// window opened there, not here; the three handlers below work the same way.
		TGScreenTransition.Instance.StartTransition(ShowNotice, false, false);
	}

	private void OnSetting()
	{
		TGScreenTransition.Instance.StartTransition(ShowSetting, false, false);
	}

	private void OnPushNAccount()
	{
		TGScreenTransition.Instance.StartTransition(ShowPushNAccount, false, false);
	}

	private void OnLinkAccount()
	{
		TGScreenTransition.Instance.StartTransition(ShowLinkAccount, false, false);
	}

	private void OnGoTitle()
	{
		// Logout happens only in the OK callback. Cancel passes null and leaves the menu open.
		TGUIMsg.Instance.ShowMsg(string.Empty, "UIMsgMainTitleMove", TGUIMsg.MsgType.OK_CANCEL, delegate
		{
			TGSceneManager.Instance.OnLogout(true);
		}, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
	}

	private void ShowNotice()
	{
		// Hide runs first so the menu's top-bar settings are cleared before the next window opens.
		Hide();
		TGWndOpenHelper.Instance.ShowNotice();
	}

	private void ShowSetting()
	{
		Hide();
		TGWndOpenHelper.Instance.ShowGameSet();
	}

	private void ShowPushNAccount()
	{
		Hide();
		TGWndOpenHelper.Instance.ShowPushNAccount();
	}

	private void ShowLinkAccount()
	{
		Hide();
		TGWndOpenHelper.Instance.ShowLinkAccount();
	}
}
