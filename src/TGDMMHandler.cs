/*
 * Sets up the login client for the server environment in TGUpdate.Instance.ServerType, then runs
 * login and hands the returned session key to the account requests. It also opens notice, event,
 * contact and help web pages through TGWebPageHandler. The notice and event pages can be hidden
 * for the rest of the day: TORVATRAPopupType records which page was opened last, SetLimitToday
 * stamps today's date under that page's PlayerPrefs key, and WasOpend compares the stamp with
 * today. popUps is a queue of openers. InitPopup fills it and NextPopup works through it.
 * SessionKey and _LOGIN_RESULT are set by login and read by the later account and event-page
 * calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TORVATRA.Unity;
using TORVATRA.Unity.OlgId;
using UniRx;
using UnityEngine.UI;
using LitJson;

public class TGDMMHandler : TGBaseHandler<TGDMMHandler>
{
    /// <summary>
    /// PlayerPrefs keys holding a year_month_day stamp; WasOpend treats a stamp equal to today as
    /// "do not show again today".
    /// </summary>
    readonly string TORVATRA_NOTICE_PLAYERPREFAB_KEY = "TORVATRA_NOTICE";
    readonly string TORVATRA_EVENT_PLAYERPREFAB_KEY = "TORVATRA_EVENT";

    readonly string TORVATRA_KAMIHORA_NOTICE_URL = "http://203.0.113.10/Mobile/";
    
    readonly string TORVATRA_SANDBOX_NOTICE_URL = "http://203.0.113.11/Mobile/";
    

    readonly string TORVATRA_SINHORA_TEST_EVENT_URL = "http://game-server.example/WebGLBuild/sinhora_test/Event/eventroot.html";

    /// <summary>
    /// Only this callback status is treated as a successful login in TORVATRALogin; any other code
    /// is shown to the user as an error.
    /// </summary>
    readonly int TORVATRA_SUCCESS_CODE = 200;

	/// <summary>
	/// Wraps a popup opener so the queue can hold openers with different parameter lists behind one
	/// bool "force" signature.
	/// </summary>
	class TORVATRADelegate
	{
		public delegate void PopupDelegate(bool force);
		public PopupDelegate Popup;

		public TORVATRADelegate(PopupDelegate _popup)
		{
			Popup = _popup;
		}
	}

	enum PopupType
	{
		None,
		Notice,
		Event,
	}

	/// <summary>
	/// Kind of page opened most recently, read by SetLimitToday to choose which key to stamp; None
	/// makes SetLimitToday do nothing.
	/// </summary>
	PopupType TORVATRAPopupType = PopupType.None;
	LoginResult _LOGIN_RESULT;
    
	public LoginResult LOGIN_RESULT
	{
		get { return _LOGIN_RESULT; }
	}

    /// <summary>
    /// Empty until a login response contains session_key; it is then sent with account requests and
    /// appended to the event page query.
    /// </summary>
    string SessionKey = string.Empty;

	/// <summary>
	/// Ordered popup queue; index 0 is the current entry, and NextPopup removes it before opening
	/// the next.
	/// </summary>
	List<TORVATRADelegate> popUps = new List<TORVATRADelegate>();

	protected override void Init()
	{
		// Rebuilds the popup queue before the client is configured, so Init always starts with a
		// fresh queue.
		InitPopup();

		// Server types not matched below leave this empty, and that empty value is passed as
		// ValidationCallbackUrl.
		string callbackUrl = string.Empty;
        if ((TGUpdate.Instance.ServerType == TGGlobal.TGServerType.NARO_SERVER) || (TGUpdate.Instance.ServerType == TGGlobal.TGServerType.TOG_SERVER))
        {
            callbackUrl = "http://tog.game-server.example/auth_mobile/";
        }
        else if (TGUpdate.Instance.ServerType == TGGlobal.TGServerType.SINHORA_TEST)
        {
            callbackUrl = "http://203.0.113.12:10100/auth_mobile/";
        }
        else if (TGUpdate.Instance.ServerType == TGGlobal.TGServerType.KAMIHORA_SERVER)
        {
            callbackUrl = "http://sinhora-pub.example:10001/auth_mobile";
        }
        else if (TGUpdate.Instance.ServerType == TGGlobal.TGServerType.SINHORA_STAGING)
        {
            callbackUrl = "http://203.0.113.13:10100/auth_mobile";
        }
        
        // KAMIHORA_SERVER gets the production config and SINHORA_STAGING the staging config; every
        // other server type, including NARO, TOG and SINHORA_TEST, falls through to the develop
        // config.
        if(TGUpdate.Instance.ServerType == TGGlobal.TGServerType.KAMIHORA_SERVER)
        {
            Config configKamihora;
            {
                var config = new Config
                {
                    AppId = "PRODUCTION_APP_ID",
                    ConsumerKey = "PRODUCTION_CONSUMER_KEY",
                    ConsumerSecret = "PRODUCTION_CONSUMER_SECRET",
                    ClientId = "PRODUCTION_CLIENT_ID",
                    ClientSecret = "PRODUCTION_CLIENT_SECRET",
                    RedirectUrl = "dmmqrshinkounohorizon://auth",
                    ValidationCallbackUrl = callbackUrl,
                    IsSandbox = false,
                    Environment = TORVATRA.Unity.OlgId.Environment.Production,
                    OAuthSignaturePublicKey = null
                };

                configKamihora = config;
            }
            Client.Initialize(configKamihora);
        }
        else if (TGUpdate.Instance.ServerType == TGGlobal.TGServerType.SINHORA_STAGING)
        {
            Config configSinhoraStaging;
            {
                var config = new Config
                {
                    AppId = "STAGING_APP_ID",
                    ConsumerKey = "STAGING_CONSUMER_KEY",
                    ConsumerSecret = "STAGING_CONSUMER_SECRET",
                    ClientId = "SANDBOX_CLIENT_ID",
                    ClientSecret = "SANDBOX_CLIENT_SECRET",
                    RedirectUrl = "dmmqrshinkounohorizon://auth",
                    ValidationCallbackUrl = callbackUrl,
                    IsSandbox = true,
                    Environment = TORVATRA.Unity.OlgId.Environment.Staging,
                    OAuthSignaturePublicKey = null
                };

                configSinhoraStaging = config;
            }
            Client.Initialize(configSinhoraStaging);
        }
        else //Sinhora 서버
        {
            Config configSinhoraDev;
            {
                var config = new Config
                {
                    AppId = "DEVELOP_APP_ID",
                    ConsumerKey = "DEVELOP_CONSUMER_KEY",
                    ConsumerSecret = "DEVELOP_CONSUMER_SECRET",
                    ClientId = "SANDBOX_CLIENT_ID",
                    ClientSecret = "SANDBOX_CLIENT_SECRET",
                    RedirectUrl = "dmmqrshinkounohorizon://auth",
                    ValidationCallbackUrl = callbackUrl,
                    IsSandbox = true,
                    Environment = TORVATRA.Unity.OlgId.Environment.Develop,
                    OAuthSignaturePublicKey = null
                };

                configSinhoraDev = config;
            }
            Client.Initialize(configSinhoraDev);
        }
    }

    protected override AccessType GetAccessType()
    {
        return AccessType.TORVATRA;
    }

	public void InitPopup()
	{
		// Clearing first keeps repeated calls from stacking duplicate entries.
		popUps.Clear();

		// A lambda is needed because OpenTORVATRANotice takes two parameters; it fixes
		// showDayCheck at its default of true.
		TORVATRADelegate noticePopup = new TORVATRADelegate(force => OpenTORVATRANotice(force));
		popUps.Add(noticePopup);

		// The event entry is queued after the notice entry, and only when the master info allows
		// event popups.
		if (TGMasterInfos.Instance.IsShowEventPopup)
		{
			TORVATRADelegate eventPopup = new TORVATRADelegate(OpenTORVATRAEventPopup);
			popUps.Add(eventPopup);
		}
	}

    public void TORVATRALogin(bool isAuto = true)
    {
		// The wait ring stays up until the Finally below runs, which happens whether login
		// succeeds or fails.
		TGWaitRing.Instance.Show();

        Dictionary<string, string> customOlgQuery = new Dictionary<string, string>
        {
            { "key 1", "value 1" }
        };

        // An exception matched by an earlier CatchIgnore is logged and turned into an empty
        // completion, so later handlers and Subscribe never see it; Subscribe runs only when a
        // result arrives.
        Client.Login(customOlgQuery)
            .Finally(() =>
            {
                TGWaitRing.Instance.Hide();
            })
            .CatchIgnore((OlgIdCancelledException error) =>
            {
                Debug.LogWarning("ログイン 失敗");

                Debug.LogWarning("キャンセルされました");

                Debug.Log("\n");
            })
            .CatchIgnore((OlgIdException error) =>
            {
                Debug.LogError("ログイン 失敗");

                Debug.LogErrorFormat("Cancelled: {0}", error.Cancelled);
                Debug.LogErrorFormat("Error Code: {0}", error.ErrorCode);
                Debug.LogErrorFormat("Error Message: {0}", error.Message);

                Debug.LogException(error);

                Debug.Log("\n");
            })
            .CatchIgnore((Exception error) =>
            {
                Debug.LogError("ログイン 失敗");

                Debug.LogErrorFormat("Error Message: {0}", error.Message);

                Debug.LogException(error);

                Debug.Log("\n");
            })
            .Subscribe(result =>
            {
                // Stored before any checks, because OnResponseAutoTORVATRAAccount later reads
                // OlgId from it.
                _LOGIN_RESULT = result;
                if (result.CallbackStatusCode == TORVATRA_SUCCESS_CODE)
                {
                    JsonData jsonData = JsonMapper.ToObject(result.CallbackResponseBody);
                    if (jsonData.HasValue("session_key"))
                    {
                        SessionKey = (string)jsonData["session_key"];
                        // isAuto picks the response handler: automatic login goes straight on to
                        // validation, while manual login forwards the account data to the link
                        // screens.
                        if (isAuto)
                        {
                            TGWWW.Instance.RequestHttp(new TGPacketGetTORVATRAAccount(result.OlgId, SessionKey), OnResponseAutoTORVATRAAccount);
                        }
                        else
                        {
                            TGWWW.Instance.RequestHttp(new TGPacketGetTORVATRAAccount(result.OlgId, SessionKey), OnResponseTORVATRAAccount);
                        }
                    }
                    else
                    {
                        // A 200 response without session_key shows the raw body to the user and
                        // makes no account request.
                        TGUIMsg.Instance.ShowMsg(string.Empty, result.CallbackResponseBody, TGUIMsg.MsgType.OK);
                    }
                }
                else
                {
                    TGUIMsg.Instance.ShowMsg(string.Empty, "TORVATRA Login Error Code : " + result.CallbackStatusCode, TGUIMsg.MsgType.OK);
                }
            });
    }

	public void TORVATRALogout()
	{
		// Every outcome of logout is ignored; the chain only subscribes so that the logout runs.
		Client.Logout()
			.Finally(() =>
			{
			})
			.CatchIgnore((OlgIdCancelledException error) =>
			{
			})
			.CatchIgnore((OlgIdException error) =>
			{
			})
			.CatchIgnore((Exception error) =>
			{
			})
			.Subscribe(result =>
			{
			});
	}

    /// <summary>
    /// Forwards the account data and current SessionKey to whichever link screens exist; both are
    /// notified when both exist. The Success flag is not checked.
    /// </summary>
    void OnResponseTORVATRAAccount(bool Success, JsonData RecvJsonData)
    {
		if(TGDMMLink.Instance != null)
		{
			TGDMMLink.Instance.OnResponsTORVATRAAccount(RecvJsonData, SessionKey);
		}

        if( TGUIWndLinkAccount.Instance != null )
        {
            TGUIWndLinkAccount.Instance.OnResponsTORVATRAAccount(RecvJsonData, SessionKey);
        }
    }

    /// <summary>
    /// Ignores the response content and, only when TGDMMLink exists, marks a nickname as present
    /// and sends a validation request. PlayerPrefs.GetInt returns 0 when "TORVATRAType" was never
    /// saved.
    /// </summary>
    void OnResponseAutoTORVATRAAccount(bool Success, JsonData RecvJsonData)
	{
		if(TGDMMLink.Instance != null)
		{
            TGDMMLink.Instance.HasNickName = true;

            TGWWW.Instance.RequestHttp(new TGPacketValidateTORVATRAAccount(_LOGIN_RESULT.OlgId, SessionKey, string.Empty, PlayerPrefs.GetInt("TORVATRAType"), (int)TGUtil.GetDevicePlatform()), TGDMMLink.Instance.OnResponseValidateTORVATRAAccount);
		}
    }

	public void OpenTORVATRANotice(bool isForce = false, bool showDayCheck = true)
	{
		// Forcing skips the once-per-day check, so the page opens even if it was dismissed today.
		if (!isForce)
		{
			//팝업을 못보게 하는 저장된 키값이 있으면, 종료
			if (WasOpend(TORVATRA_NOTICE_PLAYERPREFAB_KEY))
			{
                Debug.Log("return");
				return;
			}
		}

		// The sandbox address is the default, and only KAMIHORA_SERVER switches to the other one.
		// A missing TGUpdate instance keeps the default.
		string url = TORVATRA_SANDBOX_NOTICE_URL;

		if (TGUpdate.Instance != null && TGUpdate.Instance.ServerType == TGGlobal.TGServerType.KAMIHORA_SERVER)
		{
			url = TORVATRA_KAMIHORA_NOTICE_URL;
		}

		if (TGWebPageHandler.Instance != null)
		{
			// The type is set only when a page is actually opened, so SetLimitToday stamps the key
			// of the page that was shown.
			TORVATRAPopupType = PopupType.Notice;
			TGWebPageHandler.Instance.OpenUrl(url, showDayCheck);
		}
	}

	public void OpenContact()
	{
		if (TGWebPageHandler.Instance != null)
		{
			// Marks the contact page as Notice, so a later SetLimitToday would stamp the notice
			// key.
			TORVATRAPopupType = PopupType.Notice;
			TGWebPageHandler.Instance.OpenUrl("https://guide-netgame.torvatra.com/kamihora.jp/inquiry?view=web-view", false);
		}
	}

	public void OpenHelp()
	{
		// OpenHelp leaves TORVATRAPopupType unchanged, so SetLimitToday afterwards stamps the key
		// of whichever page was opened before.
		if (TGWebPageHandler.Instance != null)
		{
			var url = "https://guide-netgame.torvatra.com/kamihora.jp/faq/list/?view=web-view";
			TGWebPageHandler.Instance.OpenUrl(url, false);
		}
	}

	public void OpenTORVATRAEventPopup(bool isForce = false)
	{
		if (!isForce)
		{
			//팝업을 못보게 하는 저장된 키값이 있으면, 종료
			if (WasOpend(TORVATRA_EVENT_PLAYERPREFAB_KEY))
			{
                Debug.Log("return");
                return;
			}
		}

		//이벤트 URL
		string url = TORVATRA_SINHORA_TEST_EVENT_URL;

		if (TGUpdate.Instance != null && TGUpdate.Instance.ServerType == TGGlobal.TGServerType.KAMIHORA_SERVER)
		{
			url = TORVATRA_SINHORA_TEST_EVENT_URL;
		}

		// The query depends on the account platform: TORVATRA accounts send olgid and this
		// handler's SessionKey, guests send uid and the master-info session key. Any other
		// platform gets no query. The nickname is escaped, and token is a random float in [0, 1].
		if (TGMasterInfos.Instance.AccountPlatform == TGEnums.TGAccoutPlatform.TORVATRA)
		{
			url += "?token=" + UnityEngine.Random.Range(0, 1.0f) + "&olgid=" + TGMasterInfos.Instance.OlgID + "&dmmsessionkey=" + SessionKey + "&nick=" + Uri.EscapeDataString(TGMasterInfos.Instance.NickName) + "&baseurl=http://game-server.example/WebGLBuild/sinhora_test&account=torvatra";
		}
		else if (TGMasterInfos.Instance.AccountPlatform == TGEnums.TGAccoutPlatform.GUEST)
		{
			url += "?token=" + UnityEngine.Random.Range(0, 1.0f) + "&uid=" + TGMasterInfos.Instance.UserUID + "&sessionkey=" + TGMasterInfos.Instance.SessionKey + "&nick=" + Uri.EscapeDataString(TGMasterInfos.Instance.NickName) + "&baseurl=http://game-server.example/WebGLBuild/sinhora_test&account=guest";
		}

		if (TGWebPageHandler.Instance != null)
		{
			TORVATRAPopupType = PopupType.Event;
			// The event page always opens with the day-check option enabled.
			TGWebPageHandler.Instance.OpenUrl(url, true);
		}
	}

	public void SetLimitToday(string args)
	{
		string prefabKey = string.Empty;
		if (TORVATRAPopupType == PopupType.Notice)
		{
			prefabKey = TORVATRA_NOTICE_PLAYERPREFAB_KEY;
		}
		else if (TORVATRAPopupType == PopupType.Event)
		{
			prefabKey = TORVATRA_EVENT_PLAYERPREFAB_KEY;
		}
		else
		{
			return;
		}

		// Month and day are written without zero padding, for example year_5_3; WasOpend parses
		// them back as integers.
		PlayerPrefs.SetString(prefabKey, string.Format("{0}_{1}_{2}", TGUtil.CurTime().Year, TGUtil.CurTime().Month, TGUtil.CurTime().Day));
		PlayerPrefs.Save();
	}

	public bool WasOpend(string key)
	{
		// No stamp, or an empty one, means the page has not been dismissed.
		if (string.IsNullOrEmpty(PlayerPrefs.GetString(key)))
		{
			return false;
		}

		string[] strs = PlayerPrefs.GetString(key).Split('_');

		// Missing parts count as 0, which never matches a real month or day, so a stamp with fewer
		// than three parts reads as not opened today.
		int year = strs.Length <= 0 ? 0 : int.Parse(strs[0]);
		int month = strs.Length <= 1 ? 0 : int.Parse(strs[1]);
		int day = strs.Length <= 2 ? 0 : int.Parse(strs[2]);

		// Any mismatch in year, month or day means the stamp is from another day and the page may
		// show again.
		if (year != TGUtil.CurTime().Year || month != TGUtil.CurTime().Month || day != TGUtil.CurTime().Day)
		{
			return false;
		}

		return true;
	}

	public void NextPopup()
	{
		// An empty queue returns here, so RemoveAt is never called on it.
		if (popUps.Count == 0)
		{
			return;
		}

		// The front entry is removed without being opened. After InitPopup, the first call drops
		// the notice entry and opens the event entry with force false, so the event entry still
		// respects its daily stamp.
		popUps.RemoveAt(0);

		if (popUps.Count > 0)
		{
			popUps[0].Popup(false);
		}
	}
}
