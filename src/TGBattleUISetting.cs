/*
 * Drives the in-battle settings panel. Awake finds the sliders and buttons under this object,
 * wires their handlers, seeds the sliders from TGSoundManager and hides the panel. ToggleSetting
 * shows the panel and sets every button group from the stored values in TGSettings and
 * TGQualitySelector. In each group the button for the current choice is disabled, so the disabled
 * button marks the selection. Handlers write the new choice to TGSettings, save prefs and refresh
 * their group; a quality change waits for a confirm window and then logs out.
 */
using UnityEngine;
using System.Collections;
using System;

public class TGBattleUISetting : MonoBehaviour
{
    /// <summary>
    /// Not set in this class, so it must be assigned from outside before Awake runs, because Awake
    /// ends by calling OnClose on it.
    /// </summary>
    public GameObject SettingRoot;

    UIScrollBar ScrollBgm;
    UIScrollBar ScrollEffect;
    UIScrollBar ScrollVoice;
    UIButton BtnFastest;
    UIButton BtnNormal;
    UIButton BtnFantastic;
    UIButton BtnAppearHPBar;
    UIButton BtnDisAppearHPBar;
    UIButton BtnBattleMT;
    UIButton BtnBattleHAT;
    UIButton BtnBattleAT;
    UIButton BtnSpeedNormal;
    UIButton BtnSpeedFast;
    UIButton BtnSpeedFastest;

    GameObject ADVBtnRoot;
    UIButton BtnADVSpeedNormal;
    UIButton BtnADVSpeedFast;
    UIButton BtnADVSpeedFastest;

    UIButton BtnBack;

    /// <summary>
    /// Weak reference so the static Instance accessor does not keep the component alive; Awake sets
    /// it.
    /// </summary>
    private static WeakReference s_Instance = new WeakReference(null);

    /// <summary>
    /// Quality chosen by the last quality button press. OnChangeQuality applies it only when the
    /// confirm window's OK callback runs.
    /// </summary>
    TGQualitySelector.QualityType CurSelQuality;

    private void Awake()
    {
        s_Instance.Target = this;

		// Turns the HP bar setting on every time this panel wakes, but does not save prefs.
		TGSettings.Instance.IsShowHPBarUI = true;

        this.ScrollBgm = TGUtil.GetChild(transform, "sprBgmBG").GetComponent<UIScrollBar>();
		this.ScrollBgm.onChange.Add(new EventDelegate(this, "OnChangeBgmVolumn"));

		this.ScrollEffect = TGUtil.GetChild(transform, "sprEffectBG").GetComponent<UIScrollBar>();
		this.ScrollEffect.onChange.Add(new EventDelegate(this, "OnChangeEffectVolumn"));

		this.ScrollVoice = TGUtil.GetChild(transform, "sprVoiceBG").GetComponent<UIScrollBar>();
		this.ScrollVoice.onChange.Add(new EventDelegate(this, "OnChangeVoiceVolumn"));

        // Sliders start from the sound manager's current volumes. After that, each slider's
        // onChange handler writes its value straight back to the manager.
        this.ScrollBgm.value = TGSoundManager.Instance.BGMVolume;
        this.ScrollEffect.value = TGSoundManager.Instance.EffectVolume;
        this.ScrollVoice.value = TGSoundManager.Instance.VoiceVolume;


        GameObject qualityroot = TGUtil.GetChild(transform, "QualityRoot");

        this.BtnFastest = TGUtil.GetChild(qualityroot.transform, "btnFastest").GetComponent<UIButton>();
        EventDelegate.Set(this.BtnFastest.onClick, () => OnFastest());

        this.BtnNormal = TGUtil.GetChild(qualityroot.transform, "btnNormal").GetComponent<UIButton>();
        EventDelegate.Set(this.BtnNormal.onClick, () => OnNormal());

        this.BtnFantastic = TGUtil.GetChild(qualityroot.transform, "btnFantastic").GetComponent<UIButton>();
        EventDelegate.Set(this.BtnFantastic.onClick, () => OnFantastic());

		this.BtnBattleMT = TGUtil.GetChild(transform, "btnBattleMT").GetComponent<UIButton>();
		EventDelegate.Set(this.BtnBattleMT.onClick, () => OnBattleTypeMT());

		this.BtnBattleHAT = TGUtil.GetChild(transform, "btnBattleHAT").GetComponent<UIButton>();
		EventDelegate.Set(this.BtnBattleHAT.onClick, () => OnBattleTypeHAT());

		this.BtnBattleAT = TGUtil.GetChild(transform, "btnBattleAT").GetComponent<UIButton>();
		EventDelegate.Set(this.BtnBattleAT.onClick, () => OnBattleTypeAT());


		this.BtnSpeedNormal = TGUtil.GetChild(transform, "btnNormalSpeed").GetComponent<UIButton>();
		EventDelegate.Set(this.BtnSpeedNormal.onClick, () => OnBattleNormalSpeed());

		this.BtnSpeedFast = TGUtil.GetChild(transform, "btnFastSpeed").GetComponent<UIButton>();
		EventDelegate.Set(this.BtnSpeedFast.onClick, () => OnBattleFastSpeed());

		this.BtnSpeedFastest = TGUtil.GetChild(transform, "btnFastestSpeed").GetComponent<UIButton>();
		EventDelegate.Set(this.BtnSpeedFastest.onClick, () => OnBattleFastestSpeed());

        // The ADV speed buttons sit under ADVRoot and pass 0, 1 or 2 to OnADVSpeed, which is the
        // same value stored in IsFastADV.
        this.ADVBtnRoot = TGUtil.GetChild(transform, "ADVRoot").gameObject;

        this.BtnADVSpeedNormal = TGUtil.GetChild(ADVBtnRoot.transform, "btnNormal").GetComponent<UIButton>();
        EventDelegate.Set(this.BtnADVSpeedNormal.onClick, () => OnADVSpeed(0));

        this.BtnADVSpeedFast = TGUtil.GetChild(ADVBtnRoot.transform, "btnFast").GetComponent<UIButton>();
        EventDelegate.Set(this.BtnADVSpeedFast.onClick, () => OnADVSpeed(1));

        this.BtnADVSpeedFastest = TGUtil.GetChild(ADVBtnRoot.transform, "btnSkip").GetComponent<UIButton>();
        EventDelegate.Set(this.BtnADVSpeedFastest.onClick, () => OnADVSpeed(2));


        this.BtnBack = TGUtil.GetChild(transform, "btn_Back").GetComponent<UIButton>();
        EventDelegate.Set(this.BtnBack.onClick, () => OnClose());

        // The panel starts hidden until ToggleSetting opens it.
        this.OnClose();
    }

    #region Public

    /// <summary>
    /// Only shows the panel; it never hides it. Each call re-reads the settings, so the button
    /// states pick up values changed elsewhere.
    /// </summary>
    public void ToggleSetting()
    {
        SettingRoot.SetActive(true);

        ResetQualityBtns();

        this.SetBattleType(true);
        this.SetBattleSpeed();

        // Re-applying the stored ADV speed also saves prefs again, because OnADVSpeed always calls
        // SavePrefs.
        this.OnADVSpeed(TGSettings.Instance.IsFastADV);

        // Raid battles disable the end-game button, and nothing in this class enables it again.
        if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
          TGUtil.GetChild(transform, "btnGameEnd").GetComponent<UIButton>().isEnabled = false;

    }

	/// <summary>
	/// Enables all three quality buttons, then disables the one that matches the current quality.
	/// Any other quality value leaves all three enabled.
	/// </summary>
	private void ResetQualityBtns()
	{
        this.BtnFastest.isEnabled = true;
        this.BtnNormal.isEnabled = true;
        this.BtnFantastic.isEnabled = true;

        if (TGQualitySelector.Instance.Quality == TGQualitySelector.QualityType.Fantastic)
		{
			this.BtnFantastic.isEnabled = false;
		}
        else if (TGQualitySelector.Instance.Quality == TGQualitySelector.QualityType.Normal)
		{
			this.BtnNormal.isEnabled = false;
		}
		else if (TGQualitySelector.Instance.Quality == TGQualitySelector.QualityType.Fastest) {
			this.BtnFastest.isEnabled = false;
		}
	}
    #endregion



    private void OnChangeBgmVolumn()
    {
		TGSoundManager.Instance.BGMVolume = this.ScrollBgm.value;
    }

	private void OnChangeEffectVolumn()
	{
		TGSoundManager.Instance.EffectVolume = this.ScrollEffect.value;
	}

	private void OnChangeVoiceVolumn()
	{
		TGSoundManager.Instance.VoiceVolume = this.ScrollVoice.value;
	}

    private void OnUpdateStringPackProgress(float progress)
    {
        TGWaitRing.Instance.SetText(Localization.Get ("UIMsgUpdateLocalizationData") + " " + ((int)(progress*100.0f)).ToString() + "%");
    }	

    /// <summary>
    /// Stores and saves val, then disables the matching button. For example, val 1 leaves Normal
    /// enabled, disables Fast and leaves Skip enabled. A value outside 0 to 2 leaves all three
    /// enabled.
    /// </summary>
    public void OnADVSpeed(int val)
    {
        TGSettings.Instance.IsFastADV = val;
        TGSettings.Instance.SavePrefs();

        this.BtnADVSpeedNormal.isEnabled = (val == 0) ? false : true;
        this.BtnADVSpeedFast.isEnabled = (val == 1) ? false : true;
        this.BtnADVSpeedFastest.isEnabled = (val == 2) ? false : true;
    }

	/// <summary>
	/// Only records the choice here; the quality changes in OnChangeQuality if the restart confirm
	/// window reports OK. Pressing another quality button before that replaces CurSelQuality.
	/// </summary>
	public void OnFantastic() {
		CurSelQuality = TGQualitySelector.QualityType.Fantastic;

		TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty,"UIMsgChangeSettingNeedRestart",TGUIMsg.MsgType.OK_CANCEL,OnChangeQuality,null,string.Empty,string.Empty,0,TGUIMsg.MoneyViewTpye.None,null);

	}

	public void OnFastest() {
		CurSelQuality = TGQualitySelector.QualityType.Fastest;

		TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty,"UIMsgChangeSettingNeedRestart",TGUIMsg.MsgType.OK_CANCEL,OnChangeQuality,null,string.Empty,string.Empty,0,TGUIMsg.MoneyViewTpye.None,null);
	}

	public void OnNormal() {
		CurSelQuality = TGQualitySelector.QualityType.Normal;

		TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty,"UIMsgChangeSettingNeedRestart",TGUIMsg.MsgType.OK_CANCEL,OnChangeQuality,null,string.Empty,string.Empty,0,TGUIMsg.MoneyViewTpye.None,null); 
	}

    /// <summary>
    /// The three battle types are kept in two flags: manual is Play false, half-auto is Play true
    /// with Auto false, and auto has both flags true.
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
	/// With init set, the type is derived from the two flags; otherwise the caller passes 0, 1 or
	/// 2. A call with init false and the default type -1 matches no case and leaves the buttons
	/// unchanged.
	/// </summary>
	void SetBattleType(bool init = false, int type = -1)
	{
		// In raids all three buttons are disabled and use their hover sprite as the disabled look,
		// and no settings are read.
		if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
		{
			this.BtnBattleMT.disabledSprite = this.BtnBattleMT.hoverSprite;
			this.BtnBattleHAT.disabledSprite = this.BtnBattleHAT.hoverSprite;
			this.BtnBattleAT.disabledSprite = this.BtnBattleAT.hoverSprite;

			this.BtnBattleMT.isEnabled = false;
			this.BtnBattleHAT.isEnabled = false;
			this.BtnBattleAT.isEnabled = false;

			return;
		}

		if (init)
		{
			if (TGSettings.Instance.IsSettingPlay == false)
			{
				// When Play is off, OnBattleTypeMT also clears Auto and saves, so a stored Play
				// false with Auto true becomes plain manual. It calls SetBattleType(false, 0)
				// itself before the switch below sets the same states again.
				this.OnBattleTypeMT();
				type = 0;
			}
			else if (TGSettings.Instance.IsSettingAuto == false)
			{
				type = 1;
			}
			else
			{
				type = 2;
			}
		}

		switch (type)
		{
			case 0:
				this.BtnBattleMT.isEnabled = false;
				this.BtnBattleHAT.isEnabled = true;
				this.BtnBattleAT.isEnabled = true;
				break;
			case 1:
				this.BtnBattleMT.isEnabled = true;
				this.BtnBattleHAT.isEnabled = false;
				this.BtnBattleAT.isEnabled = true;
				break;
			case 2:
				this.BtnBattleMT.isEnabled = true;
				this.BtnBattleHAT.isEnabled = true;
				this.BtnBattleAT.isEnabled = false;
				break;
		}
	}

    public void OnBattleNormalSpeed()
    {
    	TGSettings.Instance.IsFastBattle = 0;
        TGSettings.Instance.SavePrefs();
        this.SetBattleSpeed();
    }

	public void OnBattleFastSpeed() 
    {
        TGSettings.Instance.IsFastBattle = 1;
        TGSettings.Instance.SavePrefs();
		this.SetBattleSpeed();
    }

	public void OnBattleFastestSpeed()
    {
        // Fastest speed needs a master level of at least AccountLevel2. Below that a message is
        // shown and IsFastBattle stays unchanged.
        if (TGMasterInfos.Instance.MasterLevel >= TGBattleconstsTable.Instance.MainConsts.BattleSpeed.AccountLevel2)
        {
            TGSettings.Instance.IsFastBattle = 2;
            TGSettings.Instance.SavePrefs();
            this.SetBattleSpeed();
        }
		else
        {
            TGUIMsg.Instance.ShowMsg(string.Empty, "UIMsgNeedMaterLevel", TGUIMsg.MsgType.OK);
        }
    }

    /// <summary>
    /// Mirrors IsFastBattle onto the speed buttons and asks TGBattleUI, if one exists, to reset its
    /// battle speed. In raids it returns first, so neither step happens.
    /// </summary>
    void SetBattleSpeed()
    {
		if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
		{
			return;
		}
	
        switch (TGSettings.Instance.IsFastBattle)
        {
            case 0:
				this.BtnSpeedNormal.isEnabled = false;
				this.BtnSpeedFast.isEnabled = true;
				this.BtnSpeedFastest.isEnabled = true;
                break;
            case 1:
      			this.BtnSpeedNormal.isEnabled = true;
				this.BtnSpeedFast.isEnabled = false;
				this.BtnSpeedFastest.isEnabled = true;
                break;
            case 2:
            	this.BtnSpeedNormal.isEnabled = true;
				this.BtnSpeedFast.isEnabled = true;
				this.BtnSpeedFastest.isEnabled = false;
                break;

        }

        if (TGBattleUI.Instance != null)
            TGBattleUI.Instance.ResetBattleSpeed();
    }



    public void OnAppearHPBar()
    {
		this.BtnAppearHPBar.isEnabled = false;
		this.BtnDisAppearHPBar.isEnabled = true;
        
        TGSettings.Instance.IsShowHPBarUI = true;
        TGSettings.Instance.SavePrefs();
    }

    public void OnDisappearHPBar()
    {
		this.BtnAppearHPBar.isEnabled = true;
		this.BtnDisAppearHPBar.isEnabled = false;
        
        TGSettings.Instance.IsShowHPBarUI = false;
        TGSettings.Instance.SavePrefs();
    }

    #region Internal
    /// <summary>
    /// OK callback of the quality confirm window: applies CurSelQuality, refreshes the quality
    /// buttons, calls OnLogout(false) on the scene manager, then closes the panel.
    /// </summary>
    void OnChangeQuality()
    {
        TGQualitySelector.Instance.Quality = CurSelQuality;
        ResetQualityBtns();

        TGSceneManager.Instance.OnLogout(false);
        this.OnClose();
    }

    /// <summary>
    /// OK runs DoGameOver; cancel runs DoCancel, which has an empty body.
    /// </summary>
    public void OnBattleCancel()
    {
		TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty,"UIMsgBattleCancel",
                TGUIMsg.MsgType.OK_CANCEL, DoGameOver, DoCancel,string.Empty,string.Empty,0,TGUIMsg.MoneyViewTpye.None,null);
    }

    /// <summary>
    /// Arena and raid battles go straight to the first scene, and a raid also requests to leave its
    /// room. Other modes first report a lost stage through StageEndProcedure. In every case the
    /// panel closes at once, without waiting for these steps.
    /// </summary>
    public void DoGameOver()
    {
        if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_ARENA)
        {
            TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.GotoFirstScene());
        }
        else if (TGBattle.Instance.BattleMode == TGBattle.BattleModeEnum.BM_RAID)
        {
			TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.GotoFirstScene());
            TGRaidManager.Instance.ReqLeaveRaidRoom(false);
        }
        else
        {
           StartCoroutine(this.StageEndProcedure());
		}
        OnClose();

    }

	/// <summary>
	/// Marks the result as a loss, sends the stage end, then checks TGWWWPacketHandler every frame
	/// until its stage-end flag is set. Only then does it move to the world scene. The loop has no
	/// time limit.
	/// </summary>
	IEnumerator StageEndProcedure()
	{
        TGBattle.Instance.m_battleResult.m_win = false;

		TGBattle.Instance.SendStageEnd();

		while (TGWWWPacketHandler.Instance.getStageEnd == false)
			yield return TGUtil.WaitForEndOfFrame;

		TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.GotoWorld(false));
	}


    public void DoCancel()
    {
    }

    public void OnClose()
    {
        SettingRoot.SetActive(false);
    }
    #endregion

    /// <summary>
    /// Returns the component last registered in Awake. Returns null if none was registered or the
    /// weak reference has been collected.
    /// </summary>
    public static TGBattleUISetting Instance
    {
        get { return (TGBattleUISetting)s_Instance.Target; }
    }
}
