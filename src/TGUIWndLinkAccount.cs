/*
 * Lets a guest account tie itself to an external platform login or to a link code. The link-code
 * path asks the server for the current code and shows it. If there is none, it opens a two-field
 * popup to register one, and the input is validated locally before anything is sent. The platform
 * path starts an external login. Its callback stores the returned id and session key, asks the
 * server whether that id is taken and, after a yes/no confirmation, sends the link request. On
 * success it persists the new platform.
 */
using UnityEngine;

/// <summary>
/// Lets a guest account either link to a TORVATRA login or register a 6–12 character alphanumeric link
/// code.
/// </summary>
public class TGUIWndLinkAccount : TGWndBase
{
    /// <summary>
    /// These child objects are found by name in Awake, so the prefab must contain root,
    /// PasswordPopup and ViewLinkCode.
    /// </summary>
    private GameObject root;
    private GameObject PasswordPopup;
    private GameObject ViewLinkCode;

    private UIButton btnTORVATRALink;
    private UIButton btnLinkCode;

    /// <summary>
    /// Both start empty and are set by the login callback. The confirm lambda reads them when
    /// clicked, so it sends whatever the latest callback stored.
    /// </summary>
    private string olgid = string.Empty;
    private string sessionKey = string.Empty;
	private static System.WeakReference	s_Instance = new System.WeakReference(null);

	void Awake()
	{
		s_Instance.Target = this;

        root = TGUtil.GetChild(transform, "root");
        PasswordPopup = TGUtil.GetChild(transform, "PasswordPopup");
        ViewLinkCode = TGUtil.GetChild(transform, "ViewLinkCode");
        // Both popups start hidden and are only opened by server responses or the re-link button.
        PasswordPopup.SetActive(false);
        ViewLinkCode.SetActive(false);

        btnTORVATRALink = TGUtil.GetChild(transform, "btn_TORVATRALink").GetComponent<UIButton>();
        // EventDelegate.Set replaces any existing onClick handlers, so each button triggers only
        // the method bound here.
        EventDelegate.Set(btnTORVATRALink.onClick, () => { OnBTNDMMLink(); });
        btnLinkCode = TGUtil.GetChild(transform, "btn_LinkCode").GetComponent<UIButton>();
        EventDelegate.Set(btnLinkCode.onClick, () => { OnBTNLinkCode(); });

        UIButton btnRegistPassword = TGUtil.GetChild(PasswordPopup.transform, "Btn_Regist").GetComponent<UIButton>();
        EventDelegate.Set(btnRegistPassword.onClick, () => { OnRegistPassword(); });
        UIButton btnClosePasswordPOPUP = TGUtil.GetChild(PasswordPopup.transform, "Btn_Close").GetComponent<UIButton>();
        EventDelegate.Set(btnClosePasswordPOPUP.onClick, () => { OnClosePasswordPopup(); });
        UIButton btnCheckCode = TGUtil.GetChild(ViewLinkCode.transform, "Btn_OK").GetComponent<UIButton>();
        EventDelegate.Set(btnCheckCode.onClick, () => { OnCloseViewLinkCode(); });
        UIButton btnReLinkCode = TGUtil.GetChild(ViewLinkCode.transform, "Btn_ReLinkCode").GetComponent<UIButton>();
        EventDelegate.Set(btnReLinkCode.onClick, () => { OnReLinkCode(); });
    }


    public static TGUIWndLinkAccount Instance
    {
        get { return (TGUIWndLinkAccount)s_Instance.Target; }
    }

    public void Show()
    {
        // The base Show runs first, then the top bar is switched to the menu sub bar. Hide
        // reverses this, resetting the sub bar to Type1.
        base.Show();
        TGUITopBar.Instance.UpdateSubBarResources(true, "UIMenu", "UIMenu", string.Empty, TGUITopBar.SubType.Type2);
        root.SetActive(true);
    }

    public override void Hide()
    {
        root.SetActive(false);
        TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1);
    }

    void OnBTNDMMLink()
    {
        TGBaseHandler<TGDMMHandler>.Instance.TORVATRALogin(false);
    }

    void OnBTNLinkCode()
    {
        TGWWW.Instance.RequestHttp(new TGPacketGetGuestCurLinkCode(TGMasterInfos.Instance.UserID, TGMasterInfos.Instance.AuthKey), this.OnResponseGuestCurLinkCode, false);
    }
    
    void OnResponseGuestCurLinkCode(bool Success, LitJson.JsonData Recv)
    {
        // account_data arrives as a JSON string that must be parsed a second time. A stored
        // linkpassword is displayed. An absent or empty one opens the registration popup. When ret
        // is false, nothing happens.
        if ((bool)Recv["ret"] && Recv.HasValue("account_data"))
        {
            string resultCode = string.Empty;

            LitJson.JsonData resultJsonData = LitJson.JsonMapper.ToObject((string)Recv["account_data"]);

            if (resultJsonData.HasValue("linkpassword"))
                resultCode = (string)resultJsonData["linkpassword"];

            if (!string.IsNullOrEmpty(resultCode))
            {
                ViewLinkCode.SetActive(true);
                TGUtil.GetChild(ViewLinkCode.transform, "lblSearchInput").GetComponent<UILabel>().text = resultCode;
            }
            else
            { 
                OnShowPasswordPopup();
            }
        }
    }

    void OnShowPasswordPopup()
    {
        // Both fields are cleared on every open, and the warning message is shown alongside the
        // popup.
        TGUtil.GetChild(PasswordPopup.transform, "sprSearchInput").GetComponent<UIInput>().value = string.Empty;
        TGUtil.GetChild(PasswordPopup.transform, "sprSearchInput (1)").GetComponent<UIInput>().value = string.Empty;
        PasswordPopup.SetActive(true);
        TGUIMsg.Instance.ShowMsg(string.Empty, Localization.Get("UIRegistLinkCodeWarning"), TGUIMsg.MsgType.OK, null, null);
    }

    void OnRegistPassword()
    {
        string passwordU = TGUtil.GetChild(PasswordPopup.transform, "sprSearchInput").GetComponent<UIInput>().value;
        string passwordOK = TGUtil.GetChild(PasswordPopup.transform, "sprSearchInput (1)").GetComponent<UIInput>().value;

        // The checks run in order: match, length, no spaces, then character set. The first one
        // that fails shows its message and nothing is sent. For example, "abc 123" fails the space
        // check and "abc-123" fails the pattern.
        if (passwordU.Equals(passwordOK))
        {
            if (passwordU.Length >= 6 && passwordU.Length <= 12)
            {
                if (!passwordU.Contains(" "))
                {
                    string numReg = "0-9";
                    string engReg = "a-zA-Z";
                    // This builds ^[0-9a-zA-Z]*$, so together with the length check the code must
                    // be 6 to 12 ASCII letters or digits.
                    string inputRegularExpression = string.Format("^[{0}{1}]*$", numReg, engReg);
                    System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(inputRegularExpression, System.Text.RegularExpressions.RegexOptions.None);
                    if (!rgx.IsMatch(passwordU) || (passwordU.Contains("\"")) || (passwordU.Contains("\'")))
                    {
                        TGUIMsg.Instance.ShowMsg(string.Empty, Localization.Get("UINGWordFilter"), TGUIMsg.MsgType.OK, null, null);
                    }
                    else
                    {
                        TGWWW.Instance.RequestHttp(new TGPacketGuestLinkCode(TGMasterInfos.Instance.UserID, TGMasterInfos.Instance.AuthKey, passwordU), this.OnReponseRegistPassword, true);
                    }
                }
                else
                    TGUIMsg.Instance.ShowMsg(string.Empty, Localization.Get("UIPasswordNotEmpty"), TGUIMsg.MsgType.OK, null, null);
            }
            else
            {
                TGUIMsg.Instance.ShowMsg(string.Empty, Localization.Get("UIPasswordLenthWarning"), TGUIMsg.MsgType.OK, null, null);
            }
        }
        else
        {
            TGUIMsg.Instance.ShowMsg(string.Empty, Localization.Get("UIPasswordNotMatched"), TGUIMsg.MsgType.OK, null, null);
        }
    }

    void OnReponseRegistPassword(bool Success, LitJson.JsonData Recv)
    {       
        // On success, the password popup is replaced by the code view showing the server-generated
        // code. Any other reply leaves the popup open.
        if (Recv.HasValue("ret") && (bool)Recv["ret"] && Recv.HasValue("gen_code"))
        {
            string resultCode = (string)Recv["gen_code"];
            
            OnClosePasswordPopup();
            ViewLinkCode.SetActive(true);

            TGUtil.GetChild(ViewLinkCode.transform, "lblSearchInput").GetComponent<UILabel>().text = resultCode;
        }
    }

    /// <summary>
    /// Called back after a TORVATRA login. The olgid and session key are kept for the link request made
    /// after the user confirms.
    /// </summary>
    public void OnResponsTORVATRAAccount(LitJson.JsonData RecvJsonData, string InSessionKey)
    {
        olgid = TGBaseHandler<TGDMMHandler>.Instance.LOGIN_RESULT.OlgId;
        sessionKey = InSessionKey;
        TGWWW.Instance.RequestHttp(new TGPacketCheckTORVATRAAccount(olgid, 1), this.OnReponseCheckTORVATRAAccount, true);
    }

    void OnReponseCheckTORVATRAAccount(bool Success, LitJson.JsonData Recv)
    {
        // A reply without "exist" does nothing.
        if (Recv.HasValue("exist"))
        {
            bool result = (bool)Recv["exist"];
            // The link is offered only when the TORVATRA id is not already tied to an account. An
            // existing one just shows a message.
            if (!result)
            {
                TGUIMsg.Instance.ShowMsg(string.Empty, "UIDMMAccountWarning", TGUIMsg.MsgType.YES_NO, () =>
                {
                    TGWWW.Instance.RequestHttp(new TGPacketLinkTORVATRAAccount(olgid, sessionKey), this.OnReponseLinkTORVATRAAccount, true);
                }, null, string.Empty, string.Empty);
            }
            else
            {
                TGUIMsg.Instance.ShowMsg(string.Empty, "HaveMobileAccout", TGUIMsg.MsgType.OK, null, null);
            }
        }
    }

    void OnReponseLinkTORVATRAAccount(bool Success, LitJson.JsonData Recv)
    {
        // Only the already-used error shows a message. Other error strings are silently ignored.
        if (Recv.HasValue("error_string"))
        {
            if ((string)Recv["error_string"] == "TorvatraMobileAccountIsAlreadyUsed")
                TGUIMsg.Instance.ShowMsg(string.Empty, "HaveMobileAccout", TGUIMsg.MsgType.OK, null, null);
        }
        else
        {
            if (Recv.HasValue("accountdata"))
            {
                // On success the platform and ids are updated in memory and saved to PlayerPrefs,
                // so the next launch logs in through TORVATRA.
                TGMasterInfos.Instance.AccountPlatform = TGEnums.TGAccoutPlatform.TORVATRA;
                LitJson.JsonData json = LitJson.JsonMapper.ToObject((string)Recv["accountdata"]);
                // The returned account data is parsed from its JSON string, and its ids replace
                // the in-memory user ids.
                TGMasterInfos.Instance.UserUID = (long)json["uid"];
                TGMasterInfos.Instance.OlgID = (long)json["olgid"];
                PlayerPrefs.SetInt("TORVATRAType", (int)json["type"]);         
                PlayerPrefs.SetInt("Platform", (int)TGMasterInfos.Instance.AccountPlatform);
                TGUITopBar.Instance.CloseWndsToTarget<TGUIWndLinkAccount>();
                TGUIMsg.Instance.ShowMsg(string.Empty, "SuccessTORVATRAAccount", TGUIMsg.MsgType.OK, null, null);
            }
        }
    }

    void OnClosePasswordPopup()
    {
        PasswordPopup.SetActive(false);
    }

    void OnCloseViewLinkCode()
    {
        ViewLinkCode.SetActive(false);
    }


    void OnReLinkCode()
    {
        // Re-linking hides the displayed code and reopens the blank registration popup, so a new
        // code can be registered over the current one.
        ViewLinkCode.SetActive(false);
        OnShowPasswordPopup();
    }
}
