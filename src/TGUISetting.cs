/*
 * Settings window that seeds its controls from the sound, quality and settings singletons and
 * writes each change straight back. Awake finds every child control once and binds its handlers.
 * Show refreshes the button rows, where the button for the current option is disabled and the
 * others stay enabled. Volume sliders write to the sound manager as they move, and the
 * battle-type, battle-speed and ADV-speed buttons save prefs at once. Quality buttons open an
 * OK/Cancel dialog whose OK applies the choice and logs out through the scene manager.
 */
using UnityEngine;

public class TGUISetting : TGWndBase
{
    /// <summary>
    /// Held weakly so the static does not keep a destroyed window alive; Instance returns null
    /// before the first Awake or once the window has been collected.
    /// </summary>
    static private System.WeakReference s_Instance = new System.WeakReference(null);

	private void Awake()
	{
		s_Instance.Target = this;

		root = TGUtil.GetChild(transform,"root");

        ScrollBgm = TGUtil.GetChild(transform, "sprBgmBG").GetComponent<UIScrollBar>();
        // This EventDelegate constructor binds by method name, so the string must match the
        // handler's name exactly or the slider stops updating the volume.
        ScrollBgm.onChange.Add(new EventDelegate(this, "OnChangeBgmVolumn"));
        ScrollEffect = TGUtil.GetChild(transform, "sprEffectBG").GetComponent<UIScrollBar>();
        ScrollEffect.onChange.Add(new EventDelegate(this, "OnChangeEffectVolumn"));
		ScrollVoice = TGUtil.GetChild(transform,"sprVoiceBG").GetComponent<UIScrollBar>();
		ScrollVoice.onChange.Add(new EventDelegate(this,"OnChangeVoiceVolumn"));

		// The sliders are seeded after their handlers are attached, so setting a value here may
		// run the handler, which only writes the same volume back.
		ScrollBgm.value = TGSoundManager.Instance.BGMVolume;
		ScrollEffect.value = TGSoundManager.Instance.EffectVolume;
        ScrollVoice.value = TGSoundManager.Instance.VoiceVolume;

        BtnFastest = TGUtil.GetChild(transform, "btnFastest").GetComponent<UIButton>();
        // EventDelegate.Set replaces any existing onClick entries instead of appending, so running
        // this setup again would not stack handlers.
        EventDelegate.Set(BtnFastest.onClick, delegate { OnFastest();  });

        BtnNormal = TGUtil.GetChild(transform, "btnNormal").GetComponent<UIButton>();
        EventDelegate.Set(BtnNormal.onClick, delegate { OnNormal(); });

        BtnFantastic = TGUtil.GetChild(transform, "btnFantastic").GetComponent<UIButton>();
        EventDelegate.Set(BtnFantastic.onClick, delegate { OnFantastic(); });

        BtnBattleMT = TGUtil.GetChild(transform, "btnBattleMT").GetComponent<UIButton>();
        EventDelegate.Set(BtnBattleMT.onClick, delegate { OnBattleTypeMT(); });

        BtnBattleHAT = TGUtil.GetChild(transform, "btnBattleHAT").GetComponent<UIButton>();
        EventDelegate.Set(BtnBattleHAT.onClick, delegate { OnBattleTypeHAT(); });

        BtnBattleAT = TGUtil.GetChild(transform, "btnBattleAT").GetComponent<UIButton>();
        EventDelegate.Set(BtnBattleAT.onClick, delegate { OnBattleTypeAT(); });

        BtnSpeedNormal = TGUtil.GetChild(transform, "btnNormalSpeed").GetComponent<UIButton>();
        EventDelegate.Set(BtnSpeedNormal.onClick, delegate { OnBattleNormalSpeed(); });

        BtnSpeedFast = TGUtil.GetChild(transform, "btnFastSpeed").GetComponent<UIButton>();
        EventDelegate.Set(BtnSpeedFast.onClick, delegate { OnBattleFastSpeed(); });

        BtnSpeedFastest = TGUtil.GetChild(transform, "btnFastestSpeed").GetComponent<UIButton>();
        EventDelegate.Set(BtnSpeedFastest.onClick, delegate { OnBattleFastestSpeed(); });
        
        ADVBtnRoot = TGUtil.GetChild(transform, "ADVRoot").gameObject;
        BtnADVSpeedNormal = TGUtil.GetChild(ADVBtnRoot.transform, "btnNormal").GetComponent<UIButton>();
        // The 0, 1 and 2 passed here are the values stored in TGSettings.IsFastADV, and OnADVSpeed
        // maps them back to these three buttons in the same order.
        EventDelegate.Set(BtnADVSpeedNormal.onClick, delegate { OnADVSpeed(0); });
        BtnADVSpeedFast = TGUtil.GetChild(ADVBtnRoot.transform, "btnFast").GetComponent<UIButton>();
        EventDelegate.Set(BtnADVSpeedFast.onClick, delegate { OnADVSpeed(1); });
        BtnADVSpeedFastest = TGUtil.GetChild(ADVBtnRoot.transform, "btnSkip").GetComponent<UIButton>();
        EventDelegate.Set(BtnADVSpeedFastest.onClick, delegate { OnADVSpeed(2); });

		LblID = TGUtil.GetChild(transform, "lblID").GetComponent<UILabel>();
		// The ID is shown upper-cased, and that upper-cased text is what the click handler copies
		// to the clipboard.
		LblID.text = TGMasterInfos.Instance.UserID.ToUpper();
		// The label's parent gets a collider and a runtime UIButton so the whole row takes clicks;
		// without the collider the button would receive none.
		NGUITools.AddWidgetCollider (LblID.parent.gameObject);
		UIButton button;
		button = LblID.parent.gameObject.AddComponent<UIButton>();
		EventDelegate.Set(button.onClick, delegate { NGUITools.clipboard = LblID.text;TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgClipboardCopy", TGUIMsg.MsgType.OK);});
		LblAuthKey = TGUtil.GetChild(transform, "lblAuthKey").GetComponent<UILabel>();
		LblAuthKey.text = TGMasterInfos.Instance.AuthKey.ToUpper();
		NGUITools.AddWidgetCollider (LblAuthKey.parent.gameObject);
		button = LblAuthKey.parent.gameObject.AddComponent<UIButton>();
		EventDelegate.Set(button.onClick, delegate { NGUITools.clipboard = LblAuthKey.text;TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgClipboardCopy", TGUIMsg.MsgType.OK);});

		authKey = TGUtil.GetChild(transform, "AuthKey");
		// The auth key block starts hidden even though its label was filled above.
		authKey.SetActive(false);
	}

	public void Show()
	{
		base.Show();
		root.SetActive(true);
        
        TGUITopBar.Instance.UpdateSubBarResources(true, "UIGameSet", "UIGameSet");

        ResetQualityBtns();
        SetBattleType(true);
        SetBattleSpeed();

        // Reuses the click handler to refresh the ADV row, which also saves prefs again with the
        // unchanged value.
        OnADVSpeed(TGSettings.Instance.IsFastADV);
	}

    public override void Hide()
    {
		root.SetActive(false);
    }
    /// <summary>
    /// Re-enables all three quality buttons, then disables one by the current quality: VeryLow
    /// disables BtnFantastic, Normal disables BtnNormal and Fastest disables BtnFastest; any other
    /// quality leaves all three enabled.
    /// </summary>
    void ResetQualityBtns()
    {
        BtnFastest.isEnabled = true;
        BtnNormal.isEnabled = true;
        BtnFantastic.isEnabled = true;

        if (TGQualitySelector.Instance.Quality == TGQualitySelector.QualityType.VeryLow)
        {
            BtnFantastic.isEnabled = false;
        }
        else if (TGQualitySelector.Instance.Quality == TGQualitySelector.QualityType.Normal)
        {
            BtnNormal.isEnabled = false;
        }
        else if (TGQualitySelector.Instance.Quality == TGQualitySelector.QualityType.Fastest)
        {
            BtnFastest.isEnabled = false;
        }
    }
    void OnChangeBgmVolumn()
    {
        TGSoundManager.Instance.BGMVolume = ScrollBgm.value;
    }
    void OnChangeEffectVolumn()
    {
        TGSoundManager.Instance.EffectVolume = ScrollEffect.value;
    }
    void OnChangeVoiceVolumn()
    {
        TGSoundManager.Instance.VoiceVolume = ScrollVoice.value;
    }
    public void OnClose()
    {
    }

    void OnUpdateStringPackProgress(float progress)
    {
        // Progress is a fraction: 0.375 becomes (int)37.5 = 37 and shows as "37%".
        TGWaitRing.Instance.SetText(Localization.Get("UIMsgUpdateLocalizationData") + " " + ((int)(progress * 100)).ToString() + "%");
    }
	/// <summary>
	/// Saves immediately and disables the button for val (0, 1 or 2); any other value is still
	/// saved but leaves all three buttons enabled.
	/// </summary>
	public void OnADVSpeed(int val)
	{
        TGSettings.Instance.IsFastADV = val;
        TGSettings.Instance.SavePrefs();
        BtnADVSpeedNormal.isEnabled = val == 0 ? false : true;
        BtnADVSpeedFast.isEnabled = val == 1 ? false : true;
        BtnADVSpeedFastest.isEnabled = val == 2 ? false : true;
	}
	public void OnFantastic()
    {
        // The choice is parked in CurSelQuality because the dialog callback takes no arguments;
        // Cancel leaves the quality as it was, and the next quality click overwrites the pending
        // value.
        CurSelQuality = TGQualitySelector.QualityType.Fantastic;
        TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgChangeSettingNeedRestart", TGUIMsg.MsgType.OK_CANCEL, OnChangeQuality);
	}
	public void OnFastest()
    {
        CurSelQuality = TGQualitySelector.QualityType.Fastest;
		TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgChangeSettingNeedRestart", TGUIMsg.MsgType.OK_CANCEL, OnChangeQuality);
	}
	public void OnNormal()
    {
        CurSelQuality = TGQualitySelector.QualityType.Normal;
        TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgChangeSettingNeedRestart", TGUIMsg.MsgType.OK_CANCEL, OnChangeQuality);
	}

    /// <summary>
    /// MT, HAT and AT store the Play/Auto pairs (false,false), (true,false) and (true,true);
    /// SetBattleType reads these back as types 0, 1 and 2.
    /// </summary>
    public void OnBattleTypeMT()
    {
        TGSettings.Instance.IsSettingPlay = false;
        TGSettings.Instance.IsSettingAuto = false;
        TGSettings.Instance.SavePrefs();
        SetBattleType(false, 0);
    }

    public void OnBattleTypeHAT()
    {
        TGSettings.Instance.IsSettingPlay = true;
        TGSettings.Instance.IsSettingAuto = false;
        TGSettings.Instance.SavePrefs();
        SetBattleType(false, 1);
    }

    public void OnBattleTypeAT()
    {
        TGSettings.Instance.IsSettingPlay = true;
        TGSettings.Instance.IsSettingAuto = true;
        TGSettings.Instance.SavePrefs();
        SetBattleType(false, 2);
    }

    /// <summary>
    /// With init, the type comes from the saved flags. When Play is false it goes through
    /// OnBattleTypeMT, which forces Auto to false, saves and sets the buttons, and the switch then
    /// sets them again for type 0. With init false and the default -1, no button changes.
    /// </summary>
    private void SetBattleType(bool init = false, int type = -1)
    {
        if (init == true)
        {
            if (TGSettings.Instance.IsSettingPlay == false)
            {
                OnBattleTypeMT();
                type = 0;
            }
            else
            {
                if (TGSettings.Instance.IsSettingAuto == false)
                {
                    type = 1;
                }
                else
                {
                    type = 2;
                }
            }
        }

        switch (type)
        {
            case 0:
                BtnBattleMT.isEnabled = false;
                BtnBattleHAT.isEnabled = true;
                BtnBattleAT.isEnabled = true;
                break;
            case 1:
                BtnBattleMT.isEnabled = true;
                BtnBattleHAT.isEnabled = false;
                BtnBattleAT.isEnabled = true;
                break;
            case 2:
                BtnBattleMT.isEnabled = true;
                BtnBattleHAT.isEnabled = true;
                BtnBattleAT.isEnabled = false;
                break;
        }
    }

    public void OnBattleNormalSpeed()
    {
        TGSettings.Instance. IsFastBattle = 0;
        TGSettings.Instance.SavePrefs();
        SetBattleSpeed();
    }

    public void OnBattleFastSpeed()
    {
        TGSettings.Instance.IsFastBattle = 1;
        TGSettings.Instance.SavePrefs();
        SetBattleSpeed();
    }

    public void OnBattleFastestSpeed()
    {
        // The fastest battle speed needs the master level to reach the threshold from the battle
        // constants table; below it the setting stays unchanged and only a message is shown.
        if (TGMasterInfos.Instance.MasterLevel >= TGBattleconstsTable.Instance.MainConsts.BattleSpeed.AccountLevel2)
        {
            TGSettings.Instance.IsFastBattle = 2;
            TGSettings.Instance.SavePrefs();
            SetBattleSpeed();
        }
        else
        {
            TGUIMsg.Instance.ShowMsg(string.Empty, "UIMsgNeedMaterLevel", TGUIMsg.MsgType.OK);
        }
    }

    /// <summary>
    /// Reads IsFastBattle back instead of taking a parameter, so Show can use it too; values
    /// outside 0 to 2 leave the buttons as they were.
    /// </summary>
    private void SetBattleSpeed()
    {
        switch (TGSettings.Instance.IsFastBattle)
        {
            case 0:
                BtnSpeedNormal.isEnabled = false;
                BtnSpeedFast.isEnabled = true;
                BtnSpeedFastest.isEnabled = true;
                break;
            case 1:
                BtnSpeedNormal.isEnabled = true;
                BtnSpeedFast.isEnabled = false;
                BtnSpeedFastest.isEnabled = true;
                break;
            case 2:
                BtnSpeedNormal.isEnabled = true;
                BtnSpeedFast.isEnabled = true;
                BtnSpeedFastest.isEnabled = false;
                break;
        }
    }

    /// <summary>
    /// Runs only after OK in the quality dialog: it applies CurSelQuality, refreshes the buttons,
    /// calls SetBattleInfo(false), then hands off to the scene manager's logout with false.
    /// </summary>
    private void OnChangeQuality()
    {
        TGQualitySelector.Instance.Quality = CurSelQuality;
        ResetQualityBtns();
        TGStageInfos.Instance.SetBattleInfo(false);
        TGSceneManager.Instance.OnLogout(false);
        OnClose();
    }

    public void OnLogout()
    {
        TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgConfirmLogout", TGUIMsg.MsgType.OK_CANCEL, OnConfirmLogout);
    }

    private void OnConfirmLogout()
    {
		// The stored UserID is cleared and written out with PlayerPrefs.Save before the scene
		// manager's logout runs.
		PlayerPrefs.SetString("UserID",string.Empty);
		PlayerPrefs.Save();
		TGSceneManager.Instance.OnLogout(true);
		OnClose();
    }

	private void OnAccountTORVATRA()
	{
		// The login is requested only when the handler singleton exists; otherwise the call does
		// nothing.
		if (TGBaseHandler<TGDMMHandler>.Instance != null)
		{
            TGBaseHandler<TGDMMHandler>.Instance.TORVATRALogin(true);
		}
	}

	private void OnAccountTwitter()
	{
		Debug.Log ("twitter");
	}

	private void OnAccountFacebook()
	{
		Debug.Log ("facebook");
	}

	private GameObject root;
	private GameObject authKey;
	
	private UIScrollBar ScrollBgm;
	private UIScrollBar ScrollEffect;
	private UIScrollBar ScrollVoice;
	
	private UILabel LblID;
	private UILabel LblAuthKey;
	
	private UIButton BtnFastest;
	private UIButton BtnNormal;
	private UIButton BtnFantastic;
    
    private UIButton BtnBattleMT;
    private UIButton BtnBattleHAT;
    private UIButton BtnBattleAT;

    private UIButton BtnSpeedNormal;
    private UIButton BtnSpeedFast;
    private UIButton BtnSpeedFastest;

    private GameObject ADVBtnRoot;
    private UIButton BtnADVSpeedNormal;
    private UIButton BtnADVSpeedFast;
    private UIButton BtnADVSpeedFastest;

    /// <summary>
    /// Quality picked by a button while its confirm dialog is open; OnChangeQuality reads it.
    /// </summary>
    private TGQualitySelector.QualityType CurSelQuality;

    public static TGUISetting Instance
    {
        // Casting a null Target yields null, so callers must check the result before use.
        get { return (TGUISetting)s_Instance.Target; }
    }
}
