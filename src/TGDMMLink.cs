/*
 * Drives the UI for linking the game to a TORVATRA account. Awake registers the singleton and
 * wires the popup buttons. The connect popup leads either to a TORVATRA login or to a link-code
 * entry popup. Account data then fills a popup with one button each for types 0 and 1, and a click
 * sends a validation request whose response stores session and user data in TGMasterInfos and
 * starts the game login. HasNickName is set before each request and overwritten by the response.
 */
using UnityEngine;
using System;
using LitJson;
using static TGEnums;
using TORVATRA.Unity;
using System.Collections.Generic;

///
/// TORVATRA 연동 UI Handler
///
public class TGDMMLink : MonoBehaviour
{
  #region Standard
  #region singleton
  /// <summary>
  /// Holding the instance weakly lets Instance return null once the object is collected; if several
  /// instances wake, the last one wins.
  /// </summary>
  static WeakReference s_Instance = new WeakReference(null);
  void Awake()
  {
    // Registered before the buttons are wired, so Instance is usable from Awake onward.
    s_Instance.Target = this;

    InitTORVATRAAccountButtons();
  }

  public static TGDMMLink Instance
  {
    get { return (TGDMMLink)s_Instance.Target; }
  }
  #endregion
  #endregion

  public void InitTORVATRAAccountButtons()
  {
    var linkButton = TGUtil.GetChild(transform, "btn_dmmlink").GetComponent<UIButton>();
    // Starts the link button off-screen at the same x of -1000 that HideLinkButton uses;
    // OnActiveLinkBtn slides it in to -530.
    linkButton.transform.localPosition = new Vector3(-1000, -318, 0);
    // EventDelegate.Set replaces any existing handlers, so calling this method again does not
    // stack duplicate callbacks.
    EventDelegate.Set(linkButton.onClick, () => { this.OnOpenConnectPopup(); });

    var torvatraLoginButton = TGUtil.GetChild(transform, "btn_torvatra").GetComponent<UIButton>();
    EventDelegate.Set(torvatraLoginButton.onClick, () => { this.OnLoginTORVATRAAccount(); });

    var btnStartLinkCode = TGUtil.GetChild(transform, "btn_linkcode").GetComponent<UIButton>();
    EventDelegate.Set(btnStartLinkCode.onClick, () => { this.OnStartLinkCode(); });

    var btnLoginLinkCode = TGUtil.GetChild(transform, "btn_loginlinkcode").GetComponent<UIButton>();
    EventDelegate.Set(btnLoginLinkCode.onClick, () => { this.OnLoginLinkCode(); });

    // The two-name GetChild form reaches a close button nested inside a specific popup; each of
    // the three popups gets its own.
    var closeConnectPopup = TGUtil.GetChild(transform, "TORVATRAConnectPopup", "btn_close").GetComponent<UIButton>();
    EventDelegate.Set(closeConnectPopup.onClick, () => { this.OnCloseConnectPopup(); });

    var closeAccountPopup = TGUtil.GetChild(transform, "TORVATRAAccountPopup", "btn_close").GetComponent<UIButton>();
    EventDelegate.Set(closeAccountPopup.onClick, () => { this.OnCloseAccountPopup(); });

    var closeLinkCodePopup = TGUtil.GetChild(transform, "TORVATRAInputLinkCodePopup", "btn_close").GetComponent<UIButton>();
    EventDelegate.Set(closeLinkCodePopup.onClick, () => { this.OnCloseLinkCodePopup(); });
  }

  public void HideLinkButton()
  {
    // Slides the button back to the off-screen x of -1000 over 0.3 seconds.
    TweenPosition.Begin(TGUtil.GetChild(transform, "btn_dmmlink"), 0.3f, new Vector3(-1000, -318, 0));   
  }

  public void OnActiveLinkBtn()
  {
    TweenPosition.Begin(TGUtil.GetChild(transform, "btn_dmmlink"), 0.3f, new Vector3(-530, -318, 0));
  }

  void OnOpenConnectPopup()
  {
    TGUtil.GetChild(transform, "TORVATRAConnectPopup").SetActive(true);
  }

  void OnLoginTORVATRAAccount()
  {
    TGDMMHandler.Instance.TORVATRALogin(false);
  }

  void OnStartLinkCode()
  {
    // Swaps popups so only the link-code input is visible.
    TGUtil.GetChild(transform, "TORVATRAConnectPopup").SetActive(false);
    TGUtil.GetChild(transform, "TORVATRAInputLinkCodePopup").SetActive(true);
  }

  void OnCloseConnectPopup()
  {
    TGUtil.GetChild(transform, "TORVATRAConnectPopup").SetActive(false);
  }

  /// <summary>
  /// Expects "dmmaccountsdata" to hold JSON text for an array of accounts; sessionKey is captured
  /// by each button's click handler for the later validation request. Without that key it only
  /// logs.
  /// </summary>
  public void OnResponsTORVATRAAccount(JsonData RecvJsonData, string sessionKey)
  {
    if (RecvJsonData.HasValue("dmmaccountsdata"))
    {
      var accounts = TGUtil.GetChild(transform, "TORVATRAAccountPopup");
      if (accounts == null)
      {
        return;
      }

      // Closing the connect popup leaves the account popup as the only one shown.
      accounts.SetActive(true);
      OnCloseConnectPopup();
      var pcLoginButton = TGUtil.GetChild(accounts.transform, "btn_pcdata").GetComponent<UIButton>();
      var mobileLoginButton = TGUtil.GetChild(accounts.transform, "btn_mobiledata").GetComponent<UIButton>();

      // The stored value is read as text and parsed again as its own JSON array.
      var RecvTORVATRAAccountsData = JsonMapper.ToObject(RecvJsonData["dmmaccountsdata"].ToString());
      var type = new List<int>();
      for (int i = 0; i < RecvTORVATRAAccountsData.Count; i++)
      {
        // Entries missing "type" or "userinfo" are not recorded in the type list, so they are
        // treated below as if that account type were absent.
        if (!RecvTORVATRAAccountsData[i].HasValue("type") || !RecvTORVATRAAccountsData[i].HasValue("userinfo"))
        {
          continue;
        }

        // Every readable type is recorded, but only 0 and 1 affect a button; a later duplicate
        // entry of the same type overwrites the earlier label and handler.
        var cur_type = (int)RecvTORVATRAAccountsData[i]["type"];
        type.Add(cur_type);

        if (cur_type == 0)
        {
          // Copied into a local because the for-loop variable i is shared across iterations; a
          // closure reading RecvTORVATRAAccountsData[i] would see its final value.
          JsonData torvatraData = RecvTORVATRAAccountsData[i];
          // The label shows the level derived from the account's "exp" via the master data, not
          // the raw exp.
          TGUtil.GetChild(accounts.transform, "btn_pcdata", "Info").GetComponent<UILabel>().text = "Rank : " + TGMasterInfos.Instance.GetLevelFromExp((int)RecvTORVATRAAccountsData[i]["userinfo"]["exp"]);
          EventDelegate.Set(pcLoginButton.onClick, () => { this.OnLoginPCData(true, sessionKey, torvatraData); });
        }
        else if (cur_type == 1)
        {
          JsonData torvatraData = RecvTORVATRAAccountsData[i];
          TGUtil.GetChild(accounts.transform, "btn_mobiledata", "Info").GetComponent<UILabel>().text = "Rank : " + TGMasterInfos.Instance.GetLevelFromExp((int)RecvTORVATRAAccountsData[i]["userinfo"]["exp"]);
          EventDelegate.Set(mobileLoginButton.onClick, () => { this.OnLoginMobileData(true, sessionKey, torvatraData); });
        }
      }

      // For each of types 0 and 1 that did not appear, the button shows "UINotData" and loses its
      // click handlers. Only the type 0 button is also greyed out.
      for (int i = 0; i < 2; i++)
      {
        var exist = type.Exists(rhs => rhs == i);

        if (exist)
        {
          continue;
        }
        else
        {
          if (i == 0)
          {
            TGUtil.GetChild(accounts.transform, "btn_pcdata", "Info").GetComponent<UILabel>().text = "UINotData";
            TGUtil.GetChild(accounts.transform, "btn_pcdata", "btn_bg").GetComponent<UISprite>().color = Color.gray;
            pcLoginButton.onClick.Clear();
          }
          else if (i == 1)
          {
            TGUtil.GetChild(accounts.transform, "btn_mobiledata", "Info").GetComponent<UILabel>().text = "UINotData";
            mobileLoginButton.onClick.Clear();
          }
          continue;
        }
      }
    }
    else
    {
      Debug.Log("Fail");
    }
  }



  /// <summary>
  /// Sends validation with the account's olgid, the captured session key, an empty string, type 0
  /// and the device platform. HasNickName is set optimistically and corrected by the response.
  /// </summary>
  void OnLoginPCData(bool isData, string sessionKey, JsonData json)
  {
    if (isData == true)
    {
      if (json.HasValue("olgid"))
      {
        HasNickName = true;
        TGWWW.Instance.RequestHttp(new TGPacketValidateTORVATRAAccount(((int)json["olgid"]).ToString(), sessionKey, string.Empty, 0, (int)TGUtil.GetDevicePlatform()), OnResponseValidateTORVATRAAccount, true);
      }
      else
        Debug.Log("Not HAS OLGID");
    }
  }

  /// <summary>
  /// Same request with type 1. With isData false it instead uses the handler's stored login result:
  /// its OlgId plus the "session_key" parsed from the callback body, and only if that key exists.
  /// </summary>
  void OnLoginMobileData(bool isData, string sessionKey, JsonData json)
  {
    if (isData == true)
    {
      if (json.HasValue("olgid"))
      {
        HasNickName = true;
        TGWWW.Instance.RequestHttp(new TGPacketValidateTORVATRAAccount(((int)json["olgid"]).ToString(), sessionKey, string.Empty, 1, (int)TGUtil.GetDevicePlatform()), OnResponseValidateTORVATRAAccount, true);
      }
      else
        Debug.Log("Not HAS OLGID");
    }
    else
    {
      var loginResult = TGDMMHandler.Instance.LOGIN_RESULT;
      JsonData result = JsonMapper.ToObject(loginResult.CallbackResponseBody);

      if (result.HasValue("session_key"))
      {
        HasNickName = false;
        TGWWW.Instance.RequestHttp(new TGPacketValidateTORVATRAAccount(TGDMMHandler.Instance.LOGIN_RESULT.OlgId, (string)result["session_key"], string.Empty, 1, (int)TGUtil.GetDevicePlatform()), OnResponseValidateTORVATRAAccount, true);
      }
    }
  }

  /// <summary>
  /// On a transport failure the "ret" field is never read, because the || short-circuits. The error
  /// branch then reacts only when "error_string" is present.
  /// </summary>
  public void OnResponseValidateTORVATRAAccount(bool Success, JsonData RecvJsonData)
  {
    if (Success == false || (bool)RecvJsonData["ret"] == false)
    {
      // A server-side rejection wipes all PlayerPrefs, including the stored "TORVATRAType" and
      // "Platform".
      if (Success == true && (bool)RecvJsonData["ret"] == false)
      {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
      }

      if (RecvJsonData.HasValue("error_string"))
      {
        // An unknown-account error wipes PlayerPrefs here as well; "preregist" and "maintenance"
        // show a confirm window that quits the app, and any other error string shows the
        // end-service popup.
        if ((string)RecvJsonData["error_string"] == "UIMsgAccountNotExist")
        {
          PlayerPrefs.DeleteAll();
          PlayerPrefs.Save();
        }
        else if ((string)RecvJsonData["error_string"] == "preregist")
        {
          TGWndOpenHelper.Instance.ShowConfirmWnd("UIWarrning", "UIMsgErrCheckServer", TGUIMsg.MsgType.OK, () => { Application.Quit(); }); 
        }
        else if ((string)RecvJsonData["error_string"] == "maintenance")
        {
          var maintenanceMessageKey = "UIMsgErrCheckServer";
          // A server-sent "maintenance_msg" replaces the default message key.
          if (RecvJsonData.HasValue("maintenance_msg"))
          {
            maintenanceMessageKey = (string)RecvJsonData["maintenance_msg"];
          }
          TGWndOpenHelper.Instance.ShowConfirmWnd("UIWarrning", maintenanceMessageKey, TGUIMsg.MsgType.OK, () => { Application.Quit(); }); 
        }
        else
          TGStart.Instance.DoEndServicePopup();
      }
    }
    else
    {
      TGMasterInfos.Instance.SessionKey = (string)RecvJsonData["session_key"];
      TGMasterInfos.Instance.AccountPlatform = TGAccoutPlatform.TORVATRA;

      // Both fields hold JSON text, so each is parsed into its own object.
      JsonData user = JsonMapper.ToObject((string)RecvJsonData["account_data"]);
      JsonData torvatra = JsonMapper.ToObject((string)RecvJsonData["torvatra_data"]);
      // "iscreated" equal to 1 means a character exists; only then is the game login sent and the
      // popups hidden, otherwise the UI stays as it is.
      HasNickName = ((int)user["iscreated"] == 1) ? true : false;

      TGMasterInfos.Instance.UserID = (string)user["exposeid"];
      TGMasterInfos.Instance.AuthKey = (string)user["authkey"];
      TGMasterInfos.Instance.UserUID = (long)torvatra["uid"];
      TGMasterInfos.Instance.OlgID = (long)torvatra["olgid"];

      // Saving the account type and platform lets a later launch tell how this account was linked.
      PlayerPrefs.SetInt("TORVATRAType", (int)RecvJsonData["type"]);
      PlayerPrefs.SetInt("Platform", (int)TGMasterInfos.Instance.AccountPlatform);
      if (HasNickName == true)
      {
        TGWWW.Instance.RequestHttp(new TGPacketLogin(), TGStart.Instance.OnResponseLogin, true);

        HideLinkButton();
        OnCloseAccountPopup();
      }
    }
  }

  void OnCloseAccountPopup()
  {
    TGUtil.GetChild(transform, "TORVATRAAccountPopup").SetActive(false);
  }

  void OnLoginLinkCode()
  {
    string password = TGUtil.GetChild(transform, "TORVATRAInputLinkCodePopup", "input_password").GetComponent<UIInput>().value;
    string code = TGUtil.GetChild(transform, "TORVATRAInputLinkCodePopup", "input_code").GetComponent<UIInput>().value;
    // Device info is sent as "model,os", for example the model and OS strings joined by one comma.
    var deviceInfo = SystemInfo.deviceModel + "," + SystemInfo.operatingSystem;
    TGWWW.Instance.RequestHttp(new TGPacketValidateGuestAccountUsingLinkCode(password, code, deviceInfo), OnResponseLoginLinkCode, true);
  }

  void OnResponseLoginLinkCode(bool Success, JsonData Recv)
  {
    // If TGStart is not available the response is dropped and the popup stays open.
    if (TGStart.Instance != null)
    {
      TGStart.Instance.OnResponseCheckAccout(Success, Recv);

      // The popup closes only when the request succeeds and "ret" is true.
      if (Success == true && (bool)Recv["ret"] == true)
        OnCloseLinkCodePopup();
    }
  }

  void OnCloseLinkCodePopup()
  {
    TGUtil.GetChild(transform, "TORVATRAInputLinkCodePopup").SetActive(false);
  }

  /// <summary>
  /// Kept out of Unity serialization and the inspector, so the flag starts false on every load and
  /// exists only at runtime.
  /// </summary>
  [NonSerialized]
  [HideInInspector]
  public bool HasNickName = false;
}
