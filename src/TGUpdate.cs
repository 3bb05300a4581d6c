/*
 * Runs the startup update sequence. It checks the login server for maintenance and shows a caution
 * notice and terms the player must accept. It then fetches the asset version file, offers to
 * download missing bundles, preloads the listed assets and switches to the start scene. Start
 * chains these coroutines in a fixed order, and any step that fails sets IsUpdateFail so the steps
 * after it stop. A coroutine waits for the player by showing a dialog root and polling it until a
 * button handler hides it. Update turns the counters and sizes these coroutines write into the
 * progress gauge and status text, and it keeps handling the Escape key in later scenes because the
 * object survives scene loads.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using LitJson;
using com.adjust.sdk;

/// <summary>
/// Holds the update scene's UI references and all update state; other code reaches the live
/// component through Instance once Awake has run.
/// </summary>
public class TGUpdate : MonoBehaviour
{
    /// <summary>
    /// Parsed contents of the server's AssetVersion.xml. The field defaults copy TGGlobal, so a
    /// fresh instance matches the running client, but GenVersionDict clears ClientVersion and sets
    /// AssetVersion to -1 before parsing, so a file without those elements reads as a mismatch.
    /// </summary>
    public class VersionInfo
    {
        public string ServerVersion = TGGlobal.ServerVersion;
        public string ClientVersion = TGGlobal.ClientVersion;
        /// <summary>
        /// -1 means no AssetVersion element was read.
        /// </summary>
        public int AssetVersion = -1;
        public uint CRCCode = 0;
    }

    /// <summary>
    /// One row of the terms list read from the caution XML. Checked is the only field changed after
    /// parsing, by the check-box handlers; SpecialBusiness and Business are filled from the feed
    /// but not read in this class.
    /// </summary>
    public class TermsInfo
    {
        public string Desc;
        public string url;
        public bool Checked;
        public bool SpecialBusiness;
        public bool Business;
    }
    
    public UISlider DownloadGuage;
    public UILabel StateLabel;
    public UILabel CliInfoLabel;

    /// <summary>
    /// Dialog roots. Each coroutine that shows one of these waits by polling its activeSelf, so the
    /// button handler that hides the root is what lets that coroutine continue.
    /// </summary>
    public GameObject ConfirmRoot;
    public GameObject ConfirmRootAll;
    public GameObject ConfirmRootCaution;
    public GameObject ConfirmRootTerms;
    public GameObject ConfirmRootTermCancel;
    public GameObject ConfirmRootQuit;

    /// <summary>
    /// Starts as the client's own versions and is replaced by DownloadVersionFile;
    /// LoadVersionAndDownload compares its ClientVersion with TGGlobal.ClientVersion.
    /// </summary>
    private VersionInfo ServerVersions = new VersionInfo();

    /// <summary>
    /// Selects the Adjust environment, the page CheckVersionInfo opens and the hour shift in
    /// GetPeriodString; Awake copies it into TGGlobal.ServerType.
    /// </summary>
    public TGGlobal.TGServerType ServerType = TGGlobal.TGServerType.TOG_SERVER;
    /// <summary>
    /// Holds either a localization key or already composed text; Update passes whichever it holds
    /// through Localization.Get every frame until the scene changes.
    /// </summary>
    private string StatusString = string.Empty;
    /// <summary>
    /// Set by any failing step; Start and LoadVersionAndDownload test it after each awaited step
    /// and stop early.
    /// </summary>
    private bool IsUpdateFail = false;
    /// <summary>
    /// While true, Update shows per-asset progress. LoadGlobalAssets clears it around the strings
    /// table load so the label is left alone during that step.
    /// </summary>
    private bool isDownloadingAsset = false;
    /// <summary>
    /// Set by LoadInitScene; once true, Update stops writing the gauge and state label, which
    /// belong to the update scene.
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
    public bool IsSceneChanged = false;

    /// <summary>
    /// StartSceneName is the scene LoadInitScene opens; StartScenePath is the asset Start preloads
    /// and that the download check lists with a ".sce" suffix.
    /// </summary>
    public string StartSceneName = "TGInit";
    public string StartScenePath = "Scene/TGInit";
    /// <summary>
    /// Indexed by the Localization.SupportLanguage value, so the array order must follow that
    /// enum's order.
    /// </summary>
    public TextAsset[] UpdateSceneLocalizationAssets;

    [System.NonSerialized]
    [HideInInspector]
    public string DeviceName = string.Empty;
    
    /// <summary>
    /// Bytes still missing for the checked files. When above zero, Update shows download progress
    /// from the current request; at zero it shows a loading percentage based only on finished
    /// steps.
    /// </summary>
    private long DownloadSize = 0;
    /// <summary>
    /// Passed to DownloadAllFile and used in Update as the divisor of AllDownloadProgress, so the
    /// callback's values are read in the same units as this size.
    /// </summary>
    private long TotalDownloadSize = 0;
    /// <summary>
    /// Number of load steps finished in Start and LoadGlobalAssets; the numerator of the per-asset
    /// gauge.
    /// </summary>
    private int DownloadingAssetCount = 0;
    /// <summary>
    /// Total load steps, set in Awake; it has to equal the number of increments of
    /// DownloadingAssetCount or the gauge never reaches, or overshoots, 100%.
    /// </summary>
    private int GlobalAssetCount = 0;
    /// <summary>
    /// Set by OnConfirmAllOK. It selects the full download in LoadVersionAndDownload and the
    /// whole-download branch in Update, and is cleared once that download returns.
    /// </summary>
    private bool bDownloadAllFile = false;
    /// <summary>
    /// Latest value reported by DownloadAllFile's progress callback.
    /// </summary>
    private float AllDownloadProgress = 0.0f;
    
    /// <summary>
    /// Bundles loaded through LoadPackBundle with a final argument of false. These arrays also make
    /// up the file list given to CheckAndGetDownloadFileSize, so an entry added here is both
    /// size-checked and loaded, and it also changes GlobalAssetCount.
    /// </summary>
    string[] PackBundles = { "advscriptpack.txt.unity3d",
                             "effectstexpack.tex.unity3d",
                             "effectsmeshpack.msh.unity3d",
                             "effectsprfpack.prf.unity3d",
                             "ui.atlases.ui_new.ui_new_battletex.tex.unity3d",
                             "ui.atlases.uiatlas_hometex.tex.unity3d",
                             "charactericonpack.tex.unity3d",
                             "ui.atlases.uiatlas_iconbattletex.tex.unity3d",
                             "ui.atlases.ui_new.ui_new_maintex.tex.unity3d",
                             "ui.atlases.ui_new.ui_new_cmmontex.tex.unity3d",
                             "ui.battle.stagestartnotify.pack.unity3d",
                             "uiprfpack.prf.unity3d",
                             "soundeffectpack.adc.unity3d",
                             "scene.tghome.sce.unity3d" };
    string[] GlobalAssetBundles = { "TogData/Common/EventCharacter" };
    /// <summary>
    /// Loaded the same way as PackBundles but with a final argument of true.
    /// </summary>
    string[] DownloadPackBundles = { "scene.tggacha.sce.unity3d",
                                     "scene.tgholytown.sce.unity3d",
                                     "scene.tgstart.sce.unity3d" };
    /// <summary>
    /// Prefab asset paths loaded with the "prf" type and a final argument of true.
    /// </summary>
    string[] GlobalDownloadAssets = { "Character/Kairu/Kairu_L_1_B",
                                      "Character/Kairu/Kairu_L_1_F",
                                      "Character/Thina/Thina_F_1_B",
                                      "Character/Thina/Thina_F_1_F",
                                      "Character/Teo/Teo_D_1_B",
                                      "Character/Teo/Teo_D_1_F",
                                      "Character/Rufus/Rufus_A_1_B",
                                      "Character/Rufus/Rufus_A_1_F",
                                      "Character/Fred/Fred_E_1_B",
                                      "Character/Fred/Fred_E_1_F",
                                      "Character/Damned/Damned_D_1_B",
                                      "Character/Damned/Damned_D_1_F",
                                      "Character/Houzel/Houzel_A_1_B",
                                      "Character/Houzel/Houzel_A_1_F",
                                      "Character/Murdoch/Murdoch_A_1_B",
                                      "Character/Murdoch/Murdoch_A_1_F",
                                      "Character/SwordPirateHenchman/SwordPirateHenchman_A_1_B",
                                      "Character/SwordPirateHenchman/SwordPirateHenchman_A_1_F",
                                      "Models/Environment/Field/Field_BlackPearlIsland",
                                      "Models/Environment/Field/Field_BlackPearlIslandNodeSet",
                                      "Models/Environment/Town/Town_Raspia",
                                      "Models/Environment/Town/Town_RaspiaBurnning",
                                      "Models/Environment/Town/Town_RaspiaBurnning_After",
                                      "Models/Environment/Town/StageBg_SandBeach",
                                      "Models/Environment/Town/StageBg_SeaCliff"};

    /// <summary>
    /// Filled once by CheckCaution. Its order sets the row order, and its last entry is treated as
    /// the check-all row by ShowTermsWnds, OnCkechTermAll and ResetTermOKBtn.
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
    public List<TermsInfo> Terms = new List<TermsInfo>();
    private string CautionText = string.Empty;
    /// <summary>
    /// Row objects parallel to Terms: index i in this list shows Terms[i].
    /// </summary>
    private List<GameObject> TermListObjs = new List<GameObject>();

    /// <summary>
    /// ResetTermOKBtn swaps these onto the terms OK button to show whether it can be pressed.
    /// </summary>
    public Texture2D BtnNormalTex, BtnDisableTex;

    public Shader UpdateClipShader, TextClipShader;

    /// <summary>
    /// Result of the last terms dialog, set by OnTermOK or OnTermCancel just before they hide the
    /// dialog.
    /// </summary>
    private bool bAgreeTerm = false;

    /// <summary>
    /// Counted by ClickDEV. At ten or more, CheckServerStatus no longer quits after showing its
    /// maintenance or error notice, and the update flow goes on.
    /// </summary>
    private int checkDevCount = 0;

    public void ClickDEV()
    {
        checkDevCount += 1;
    }

    /// <summary>
    /// A weak reference, so the static accessor does not keep the component alive; Instance returns
    /// null until Awake sets the target.
    /// </summary>
    static private System.WeakReference s_Instance = new System.WeakReference(null);

    static public TGUpdate Instance { get { return (TGUpdate)s_Instance.Target; } }

    /// <summary>
    /// Configures analytics, publishes the instance, loads the update scene's language packs,
    /// computes GlobalAssetCount and fits the letterbox bars to the screen. Start depends on the
    /// loader URLs and labels set up here.
    /// </summary>
    void Awake()
    {
        Application.backgroundLoadingPriority = ThreadPriority.High;

        // Stays Sandbox unless the switch picks Production. Only TOG_SERVER does, so both test
        // server types and any other value remain on Sandbox.
        AdjustEnvironment adjustEnvironment = AdjustEnvironment.Sandbox;
        
        switch (ServerType)
        {
            case TGGlobal.TGServerType.TOG_SERVER:
                {
                    adjustEnvironment = AdjustEnvironment.Production;
                    break;
                }
            case TGGlobal.TGServerType.SINHORA_TEST:
                {
                    break;
                }
            case TGGlobal.TGServerType.SINHORA_STAGING:
                {
                    break;
                }
        }

        AdjustConfig adjustConfig = new AdjustConfig( "YOUR_ADJUST_APP_TOKEN", adjustEnvironment, false );
        adjustConfig.setLogLevel( AdjustLogLevel.Info );
        adjustConfig.setSendInBackground( false );
        adjustConfig.setEventBufferingEnabled( false );
        adjustConfig.setLaunchDeferredDeeplink( true );
        // Started here, before the confirm handlers call TGUtil.Adjust later in the flow.
        Adjust.start( adjustConfig );

        s_Instance.Target = this;
        
        // Until LoadInitScene turns UseGlobalLangPackOnly off again, lookups use only the packs
        // loaded here.
        LoadGlobalLocalizationPack();
        Localization.UseGlobalLangPackOnly = true;

        // The 3 covers the shader, the common strings table and the start scene, which are loaded
        // outside these arrays. With 14 + 1 + 3 + 25 entries, the total is 46.
        GlobalAssetCount = 3 + PackBundles.Length + GlobalAssetBundles.Length + DownloadPackBundles.Length + GlobalDownloadAssets.Length;
        Application.targetFrameRate = 60;

        TGGlobal.ServerType = this.ServerType;
        // Automatic localization is switched off because these labels receive composed text, such
        // as the version line below and the percentages from Update.
        StateLabel.mAutoSetLocalizedString = false;
        CliInfoLabel.mAutoSetLocalizedString = false;

        DownloadGuage.gameObject.SetActive(false);
        CliInfoLabel.text = "VERSION : " + TGGlobal.ClientVersion + "\nSERVER : " + this.ServerType.ToString();
        // Must be set before DownloadVersionFile builds its URL from
        // TGLoader.Instance.GetServerUrl().
        TGLoader.Instance.ServerURLs = RalnoNorInterface.GetDownloadUrl();

        // Letter Boxing
        GameObject upLetterboxObj = TGUtil.GetChild(this.transform, "letterboxUp");
        GameObject downLetterboxObj = TGUtil.GetChild(this.transform, "letterboxDown");
        GameObject leftLetterboxObj = TGUtil.GetChild(this.transform, "letterboxLeft");
        GameObject rightLetterboxObj = TGUtil.GetChild(this.transform, "letterboxRight");

        upLetterboxObj.SetActive(true);
        downLetterboxObj.SetActive(true);
        leftLetterboxObj.SetActive(true);
        rightLetterboxObj.SetActive(true);

        // All four bars are enabled first; the comparison below hides the ones not needed and
        // places the rest around the default aspect area.
        float nScreenRatio = ((float)Screen.width / (float)Screen.height);
        // A screen whose ratio matches the default within float epsilon needs no bars.
        if (Mathf.Abs(TGGlobal.DefaultScreenRatio - nScreenRatio) < Mathf.Epsilon)
        {
            upLetterboxObj.SetActive(false);
            downLetterboxObj.SetActive(false);
            leftLetterboxObj.SetActive(false);
            rightLetterboxObj.SetActive(false);
        }
        else if (nScreenRatio < TGGlobal.DefaultScreenRatio)
        {
            // For a screen narrower than the default, the top and bottom bars sit at y =
            // ±ratio/default. For example, with a default of 1.5 and a screen of 1.2, they sit at
            // ±0.8.
            upLetterboxObj.transform.localPosition = new Vector3(0, nScreenRatio / TGGlobal.DefaultScreenRatio, 0);
            downLetterboxObj.transform.localPosition = new Vector3(0, -nScreenRatio / TGGlobal.DefaultScreenRatio, 0);
            leftLetterboxObj.SetActive(false);
            rightLetterboxObj.SetActive(false);
        }
        else
        {
            // For a screen wider than the default, only the side bars are used, placed at x =
            // ±DefaultScreenRatio.
            upLetterboxObj.SetActive(false);
            downLetterboxObj.SetActive(false);
            leftLetterboxObj.transform.localPosition = new Vector3(-TGGlobal.DefaultScreenRatio, 0, 0);
            rightLetterboxObj.transform.localPosition = new Vector3(TGGlobal.DefaultScreenRatio, 0, 0);
        }

        DownloadGuage.value = 0;
    }

    /// <summary>
    /// Registers pack i under language i, so a missing trailing entry simply leaves that language
    /// without an update-scene pack.
    /// </summary>
    private void LoadGlobalLocalizationPack()
    {
        for (int i = 0; i < UpdateSceneLocalizationAssets.Length; i++)
        {
            Localization.LoadGlobalLocalizationPack((Localization.SupportLanguage)i, UpdateSceneLocalizationAssets[i]);
        }
    }

    /// <summary>
    /// Runs the whole update: version and download checks first, then shader, global assets and
    /// start scene loads, each counted in DownloadingAssetCount for the gauge. It then loads the
    /// start scene and clears the status text.
    /// </summary>
    IEnumerator Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Keeps this object through the LoadScene call in LoadInitScene, so Update's Escape
        // handling keeps working in later scenes.
        DontDestroyOnLoad(this);

        DeviceName = SystemInfo.graphicsDeviceName;
        // Must be set before LoadVersionAndDownload, because DownloadVersionFile puts it in the
        // version file URL.
        TGLoader.Instance.TextureType = ("ETC_RGB4");

        // Any failure in server status, caution, version or download checks ends the update here,
        // with the last dialog left on screen.
        yield return LoadVersionAndDownload();

        if (IsUpdateFail)
            yield break;

        DownloadGuage.gameObject.SetActive(true);

        isDownloadingAsset = true;
        // Counting restarts at zero; the shader load below is the first of the 46 steps in the
        // example in Awake.
        DownloadingAssetCount = 0;
        yield return TGLoader.Instance.LoadShader( null );
        DownloadingAssetCount++;
        yield return LoadGlobalAssets();

        // The start scene is the last step, bringing DownloadingAssetCount to GlobalAssetCount.
        yield return TGLoader.LoadAsync(StartScenePath, "sce", TGLoader.AssetType.PERMANENT, null, false);
        DownloadingAssetCount++;

        isDownloadingAsset = false;
        DownloadGuage.gameObject.SetActive(false);
        if (IsUpdateFail == false)
        {
            LoadInitScene();
            StatusString = string.Empty;
        }
    }

    /// <summary>
    /// Refreshes the progress gauge and status label while the update scene is active, then handles
    /// the Escape key in every scene.
    /// </summary>
    void Update()
    {
        if (IsSceneChanged == false)
        {
            if (bDownloadAllFile)
            {
                // Mathf.Max keeps the gauge from moving backwards. During a full download, its
                // value is the callback progress over TotalDownloadSize, shown to three decimals.
                DownloadGuage.value = Mathf.Max(DownloadGuage.value, AllDownloadProgress / TotalDownloadSize);
                StatusString = Localization.Get("UIMsgNowDownloading") + " : " + (DownloadGuage.value * 100).ToString("0.000") + "%";

                if (StateLabel)
                {
                    StateLabel.text = Localization.Get(StatusString);
                }
            }
            else if (isDownloadingAsset && DownloadGuage.gameObject.activeSelf)
            {
                // DownloadSize from the download check decides whether to show "downloading" with
                // live request progress or "loading" with step counts only.
                if (DownloadSize > 0)
                {
                    if (TGLoader.curWWW.Target != null)
                    {
                        // Adds the current request's 0–1 progress to the finished steps. For
                        // example, with 10 steps done and the request half finished, (10 + 0.5) /
                        // 46 ≈ 0.228, shown as 22.83%. The gauge is only updated while a request
                        // is tracked.
                        DownloadGuage.value = Mathf.Max(DownloadGuage.value, ((DownloadingAssetCount + ((UnityEngine.Experimental.Networking.UnityWebRequest)TGLoader.curWWW.Target).downloadProgress) / GlobalAssetCount));

                        StatusString = Localization.Get("UIMsgNowDownloading") + " : " + (DownloadGuage.value * 100).ToString("0.00") + "%";
                    }
                }
                else
                {
                    // Shows the step in progress as already finished. For example, with 0 steps
                    // done, (0 + 1) / 46 ≈ 2.17%.
                    DownloadGuage.value = Mathf.Max(DownloadGuage.value, ((DownloadingAssetCount + 1) / (float)GlobalAssetCount));
                    StatusString = Localization.Get("UIMsgNowLoading") + " : " + (DownloadGuage.value * 100).ToString("0.00") + "%";
                }
            }

            if (StateLabel)
            {
                StateLabel.text = Localization.Get(StatusString);
            }
        }

        // Escape does nothing while a loading screen, wait ring, message box or screen transition
        // is showing.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (TGUIWndScrLoading.Instance && TGUIWndScrLoading.Instance.IsShow())
                return;

            if (TGWaitRing.Instance && TGWaitRing.Instance.IsShow())
                return;

            if (TGUIMsg.Instance && TGUIMsg.Instance.IsShow())
            {
                return;
            }

            if (TGScreenTransition.Instance && TGScreenTransition.Instance.IsShow())
                return;

            // No top bar means the update scene's own UI is still in use, so its local quit dialog
            // is shown.
            if (TGUITopBar.Instance == null)
            {
                OnUpdateQuit();
            }
            else
            {
                TGWndBase wnd = TGUITopBar.Instance.GetCurWindow();

                if (wnd != null)
                {
                    // Back is blocked while a tutorial narrator exists or a quest procedure is
                    // running.
                    if ((TGUIWizTutorialNarrator.Instance != null) ||
                        TGQuestProcedure.isRunning == true)
                    {
                        return;
                    }

                    // When a message component exists, Back only acts if its root is hidden, so
                    // Escape never goes back behind an open message.
                    if (TGUIMsg.Instance)
                    {
                        if (TGUIMsg.Instance.MsgRoot.activeSelf == false)
                            wnd.OnBack();
                    }
                    else
                    {
                        wnd.OnBack();
                    }
                }
                else if (TGBattle.Instance)
                {
                    // In battle, Escape is ignored during a raid or while event UI is enabled.
                    if (TGRaid.raidInstance != null)
                    {
                        return;
                    }

                    if (TGEventManager.Instance.IsEventUIEnable())
                    {
                        return;
                    }

                    //LiveQuest の場合は戻れないようにする.
                    if (TGWndWin.Instance == null || TGWndWin.Instance.WinRoot.activeSelf == false)
                    {
                        // Confirming the dialog calls DoGameOver to end the battle; for Quest
                        // stages, Escape does nothing.
                        if (TGBattleStageManager.Instance.stage.Type != TGEnums.DungeonTypes.Quest)
                        {
                            TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty,"UIMsgBattleCancel", TGUIMsg.MsgType.OK_CANCEL, () =>
                            {
                                TGBattleUISetting.Instance.DoGameOver();
                            }, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
                        }
                    }
                }
                else
                {
                    // Outside windows and battles, Escape asks whether to quit the application;
                    // cancelling goes to OnExitGameCancel.
                    TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty,
                                              "UIMsgApplicationQuit",
                                              TGUIMsg.MsgType.OK_CANCEL,
                                              OnExitGameOK,
                                              OnExitGameCancel,
                                              string.Empty,
                                              string.Empty,
                                              99999,
                                              TGUIMsg.MoneyViewTpye.None,
                                              null);
                }
            }
        }
    }

    /// <summary>
    /// Shows the update scene's quit dialog. OK quits the application and No hides the dialog
    /// again.
    /// </summary>
    void OnUpdateQuit()
    {
        ConfirmRootQuit.SetActive(true);
        
        UIButton btnOK      = TGUtil.GetChild(ConfirmRootQuit.transform, "btnOK").GetComponent<UIButton>();
        UIButton btnCancel  = TGUtil.GetChild(ConfirmRootQuit.transform, "btnNo").GetComponent<UIButton>();

        // Listeners are cleared first, so repeated Escape presses do not stack duplicate handlers
        // on the same buttons.
        btnOK.onClick.Clear();
        btnCancel.onClick.Clear();
        
        EventDelegate.Add(btnOK.onClick, () =>
        {
            Application.Quit();
        });
        
        EventDelegate.Add(btnCancel.onClick, () =>
        {
            ConfirmRootQuit.SetActive(false);
        });
    }

    void OnExitGameOK()
    {
        Application.Quit();
    }

    void OnExitGameCancel()
    {
        // Restores normal time flow when the player declines to quit.
        Time.timeScale = 1;
    }

    /// <summary>
    /// Switches to the start scene. It sets IsSceneChanged so Update stops writing the update UI,
    /// and it lets Localization use more than the global packs again.
    /// </summary>
    void LoadInitScene()
    {
        SceneManager.LoadScene(StartSceneName);
        IsSceneChanged = true;
        Localization.UseGlobalLangPackOnly = false;
    }

    /// <summary>
    /// Runs the server status check, the caution and terms step, and the version file fetch in that
    /// order. It rejects a mismatched client version, then measures missing data and asks the
    /// player before downloading it.
    /// </summary>
    IEnumerator LoadVersionAndDownload()
    {
        yield return CheckServerStatus();

        if (IsUpdateFail)
            yield break;

        // CheckCaution does not set IsUpdateFail; it returns once the terms are accepted or were
        // already accepted on an earlier run.
        yield return CheckCaution();

        yield return DownloadVersionFile();

        if (IsUpdateFail == true)
        {
            yield break;
        }

        // A missing ClientVersion element also lands here, because GenVersionDict leaves it empty.
        // The dialog's OK opens an external page and the flow stays stopped, since IsUpdateFail is
        // already set.
        if (TGGlobal.ClientVersion.Equals(ServerVersions.ClientVersion) == false)
        {
            StatusString = "UIMsgInvalidClientVersion";
            IsUpdateFail = true;

            ConfirmRoot.SetActive(true);
            TGUtil.GetChild(ConfirmRoot.transform, "lblDownInfo").GetComponent<UILabel>().text = "UIMsgInvalidClientVersion";
            UIButton btnok = TGUtil.GetChild(ConfirmRoot.transform, "btnOK").GetComponent<UIButton>();
            btnok.onClick.Clear();

            EventDelegate.Add(btnok.onClick, () =>
            {
                CheckVersionInfo();
                ConfirmRoot.SetActive(false);
            });

            yield break;
        }
        
        // The same set of files Start loads, so the size check covers everything counted in
        // GlobalAssetCount.
        List<string> CheckFiles = new List<string>();
        CheckFiles.AddRange(PackBundles);
        CheckFiles.AddRange(GlobalAssetBundles);
        CheckFiles.AddRange(DownloadPackBundles);
        CheckFiles.AddRange(GlobalDownloadAssets);
        CheckFiles.Add(StartScenePath + ".sce");
        CheckFiles.Add("shaderpack.sha.unity3d");

        // The first run defaults to 1 and offers a full download through ConfirmRootAll; later
        // runs only offer the missing files.
        if (PlayerPrefs.GetInt("FirstDownload", 1) == 1)
        {
            DownloadSize = TGLoader.CheckAndGetDownloadFileSize(CheckFiles.ToArray());
            TotalDownloadSize = TGLoader.Instance.GetTotalDownloadSize();

            if (DownloadSize > 0)
            {
                // Converts bytes to megabytes for the message; for example, 5,242,880 bytes shows
                // as "5.00MB".
                float needDownloadMB = DownloadSize;
                needDownloadMB /= 1024.0f * 1024.0f;

                float totalDownloadMB = TotalDownloadSize;
                totalDownloadMB /= 1024.0f * 1024.0f;

                ConfirmRootAll.SetActive(true);
                TGUtil.GetChild(ConfirmRootAll.transform, "lblDownInfo").GetComponent<UILabel>().text = Localization.Format("UIMsgFirstDownload", needDownloadMB.ToString("0.00") + "MB", totalDownloadMB.ToString("0.00") + "MB");
                yield return ShowWndAnim(ConfirmRootAll);

                // Waits until OnConfirmOK or OnConfirmAllOK hides the dialog; only the latter sets
                // bDownloadAllFile.
                while (ConfirmRootAll.activeSelf)
                {
                    yield return null;
                }
                
                if (bDownloadAllFile)
                {
                    DownloadGuage.gameObject.SetActive(true);

                    // The callback stores progress for Update, which draws the gauge on the main
                    // thread each frame.
                    yield return TGLoader.Instance.DownloadAllFile(TotalDownloadSize,
                                                                  (float progress) => 
                                                                  {
                                                                    AllDownloadProgress = progress;    
                                                                  });

                    DownloadGuage.gameObject.SetActive(false);
                    DownloadGuage.value = 0;
                    bDownloadAllFile = false;
                }
            }
        }
        else
        {
            // On later runs, the dialog's OK only hides it; the missing files are then fetched
            // through the normal loads in Start.
            DownloadSize = TGLoader.CheckAndGetDownloadFileSize(CheckFiles.ToArray());

            if (DownloadSize > 0)
            {
                float needDownloadMB = DownloadSize;
                needDownloadMB /= 1024.0f * 1024.0f;
                ConfirmRoot.SetActive(true);
                TGUtil.GetChild(ConfirmRoot.transform, "lblDownInfo").GetComponent<UILabel>().text = Localization.Format("UIMsgNeedDownload", needDownloadMB.ToString("0.00") + "MB");
                yield return ShowWndAnim(ConfirmRoot);

                while (ConfirmRoot.activeSelf)
                {
                    yield return null;
                }
            }
        }

        // Set even when nothing needed downloading, so the full-download offer appears on one run
        // at most.
        PlayerPrefs.SetInt("FirstDownload", 0);
    }

    /// <summary>
    /// Opens the page for the current server type so the player can get a matching client; any
    /// other type opens nothing.
    /// </summary>
    void CheckVersionInfo()
    {
        if (ServerType == TGGlobal.TGServerType.SINHORA_TEST)
        {
            Application.OpenURL("http://cdn.example/cdn_sinhora_test/togfiles/download_apk.html");    
        }
        else if (ServerType == TGGlobal.TGServerType.SINHORA_STAGING)
        {
            Application.OpenURL("http://cdn.example/cnd_sinhora_staging/togfiles/download_apk.html");
        }
        else if (ServerType == TGGlobal.TGServerType.TOG_SERVER)
        {
            Application.OpenURL("market://details?id=com.torvatra.games.kamihora");
        }
    }

    /// <summary>
    /// Builds the maintenance period text substituted for %TIME%. DateTime.Parse throws
    /// FormatException on an unreadable time, which ends the calling coroutine.
    /// </summary>
    string GetPeriodString(string startdate, string enddate)
    {
        System.DateTime startDate = DateTime.Parse(startdate);
        System.DateTime endDate = DateTime.Parse(enddate);

        //サーバーは UTC になるので日本時間に
        if (ServerType == TGGlobal.TGServerType.TOG_SERVER)
        {
            startDate = startDate.AddHours(9);
            endDate = endDate.AddHours(9);
        }

        // Month, day and weekday all come from the shifted start time, so a shift past midnight
        // changes the day shown. For example, a 01:00 Monday start with a 03:00 end becomes "…月…日
        // (月) 10:00 ～ 12:00" on TOG_SERVER. Only the time of the end is shown, not its day.
        string ret = startDate.Month.ToString() + "月" + startDate.Day + "日 ";
        if (startDate.DayOfWeek == DayOfWeek.Monday)
            ret += "(月)";
        else if (startDate.DayOfWeek == DayOfWeek.Tuesday)
            ret += "(火)";
        else if( startDate.DayOfWeek == DayOfWeek.Wednesday)
            ret += "(水)";
        else if (startDate.DayOfWeek == DayOfWeek.Thursday)
            ret += "(木)";
        else if (startDate.DayOfWeek == DayOfWeek.Friday)
            ret += "(金)";
        else if (startDate.DayOfWeek == DayOfWeek.Saturday)
            ret += "(土)";
        else if (startDate.DayOfWeek == DayOfWeek.Sunday)
            ret += "(日)";

        ret += " " + startDate.ToString("HH") + ":" + startDate.ToString("mm");
        ret += " ～ ";
        ret += endDate.ToString("HH") + ":" + endDate.ToString("mm");

        return ret;
    }

    /// <summary>
    /// Posts a check_server command to the login server. If the server is not in maintenance, it
    /// returns at once. On a network error, a false "ret" or maintenance, it shows a notice, waits
    /// for the player and then quits unless checkDevCount has reached ten.
    /// </summary>
    IEnumerator CheckServerStatus()
    {
        JsonWriter json = new JsonWriter();
        json.WriteObjectStart();
        json.WritePropertyName("cmd");
        json.Write("check_server");
        json.WriteObjectEnd();

        // The request body is the JSON object {"cmd":"check_server"} encoded as UTF-8.
        byte[] Data = System.Text.Encoding.UTF8.GetBytes(json.ToString());

        using (WWW www = new WWW(RalnoNorInterface.GetLoginServerAddr(), Data))
        {
            yield return www;

            string message = string.Empty;

            // A network error and a refused request show the same localized server-off text.
            if (www.error != null)
            {
                message = Localization.Get("UIUpdateServerOff");
            }
            else
            {
                JsonData JsonData = JsonMapper.ToObject(www.text);
                if ((bool)JsonData["ret"] == false)
                {
                    message = Localization.Get("UIUpdateServerOff");
                }
                else
                {
                    // "server_info" holds JSON as a string, so it is parsed a second time.
                    JsonData ServerInfo = JsonMapper.ToObject((string)JsonData["server_info"]);
                    // Not in maintenance is the only path that skips both the notice and the quit
                    // check below.
                    if ((int)ServerInfo["is_maintenance"] == 0)
                    {
                        //こっち通る
                        yield break;
                    }

                    // Type 0 reads "scheduled", type 1 reads "emergency" and any other type reads
                    // "message". Each text has "<br>" turned into line breaks and "%TIME%"
                    // replaced by the period.
                    if ((int)ServerInfo["type"] == 0)
                    {
                        message = (string)ServerInfo["scheduled"];
                        message = message.Replace("<br>", "\n");
                        string period = GetPeriodString((string)ServerInfo["start_time"], (string)ServerInfo["end_time"]);
                        message = message.Replace("%TIME%", period);
                    }
                    else if ((int)ServerInfo["type"] == 1)
                    {
                        message = (string)ServerInfo["emergency"];
                        message = message.Replace("<br>", "\n");
                        string period = GetPeriodString((string)ServerInfo["start_time"], (string)ServerInfo["end_time"]);
                        message = message.Replace("%TIME%", period);
                    }
                    else
                    {
                        message = (string)ServerInfo["message"];
                        message = message.Replace("<br>", "\n");
                        string period = GetPeriodString((string)ServerInfo["start_time"], (string)ServerInfo["end_time"]);
                        message = message.Replace("%TIME%", period);
                    }
                }
            }

            // The label is filled after the pop-in animation has started; the coroutine then waits
            // for a button to hide the root.
            ConfirmRoot.SetActive(true);
            yield return ShowWndAnim(ConfirmRoot);

            TGUtil.GetChild(ConfirmRoot.transform, "lblDownInfo").GetComponent<UILabel>().text = message;

            while (ConfirmRoot.activeSelf)
            {
                yield return null;
            }
        }

        // IsUpdateFail is set as well, because Application.Quit does not stop this coroutine on
        // the spot and is ignored in the editor; the flag makes LoadVersionAndDownload stop.
        if (checkDevCount < 10)
        {
            Application.Quit();
            IsUpdateFail = true;
        }
    }
    
    /// <summary>
    /// Loads the caution text and terms list once, then, on a run where they were not yet accepted,
    /// shows the caution dialog followed by the terms dialog. Completion is stored in PlayerPrefs.
    /// </summary>
    IEnumerator CheckCaution()
    {
        while (true)
        {
            // The feed is fetched only while Terms is empty, so a second call reuses the parsed
            // list.
            if (Terms.Count == 0)
            {
                string checkUrl = RalnoNorInterface.GetCautionUrl();
                // The tick count makes each request URL different, so a copy cached by URL is not
                // reused.
                using (WWW CautionWWW = new WWW(checkUrl + "tog_caution.xml" + "?ts=" + System.DateTime.Now.Ticks.ToString()))
                {
                    yield return CautionWWW;

                    if (CautionWWW.error != null)
                    {
                        // A failed request retries immediately, without waiting, until one
                        // succeeds.
                        continue;
                    }

                    // Expects a root whose children are a "Terms" element holding "Term" entries
                    // (Desc, DetailUrl, SpecialBusiness, Business) and a "Caution" element. Names
                    // are compared case-sensitively and unknown elements are skipped.
                    XmlDocument xmlDoc = TGXmlReader.loadXml(CautionWWW.bytes);
                    foreach (XmlNode xmlElem in xmlDoc.DocumentElement.ChildNodes)
                    {
                        if (xmlElem.Name.Equals("Terms"))
                        {
                            foreach (XmlNode xmlTerm in xmlElem.ChildNodes)
                            {
                                if (xmlTerm.Name.Equals("Term"))
                                {
                                    TermsInfo newTermInfo = new TermsInfo();
                                    foreach (XmlNode xmlNode in xmlTerm.ChildNodes)
                                    {
                                        if (xmlNode.Name.Equals("Desc"))
                                        {
                                            newTermInfo.Desc = xmlNode.InnerText;
                                        }
                                        else if (xmlNode.Name.Equals("DetailUrl"))
                                        {
                                            newTermInfo.url = xmlNode.InnerText;
                                        }
                                        else if (xmlNode.Name.Equals("SpecialBusiness"))
                                        {
                                            newTermInfo.SpecialBusiness = XmlConvert.ToBoolean(xmlNode.InnerText);
                                        }
                                        else if (xmlNode.Name.Equals("Business"))
                                        {
                                            newTermInfo.Business = XmlConvert.ToBoolean(xmlNode.InnerText);
                                        }
                                    }
                                    Terms.Add(newTermInfo);
                                }
                            }
                        }
                        else if (xmlElem.Name.Equals("Caution"))
                        {
                            CautionText = xmlElem.InnerText;
                        }
                    }
                }
            }
            

            break;
        }

        // The feed is still read on later runs, but the dialogs are skipped.
        if (PlayerPrefs.GetInt("FinishCheckCaution", 0) == 1)
            yield break;

        ConfirmRootCaution.SetActive(true);
        ConfirmRootCaution.transform.FindChild("lblCautionInfo").GetComponent<UILabel>().mAutoSetLocalizedString = false;
        // Literal backslash-n sequences in the feed text become real line breaks.
        ConfirmRootCaution.transform.FindChild("lblCautionInfo").GetComponent<UILabel>().text = CautionText.Replace("\\n", "\n");
        // NGUI binds this delegate by method name, so renaming OnCloseConfirmRootCaution breaks
        // the button.
        ConfirmRootCaution.transform.FindChild("btnOK").GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "OnCloseConfirmRootCaution"));
        yield return ShowWndAnim(ConfirmRootCaution);

        while (ConfirmRootCaution.activeSelf)
        {
            yield return null;
        }

        yield return ShowTermsWnds();

        // Stored only after the terms are accepted; quitting before then shows both dialogs again
        // on the next run.
        PlayerPrefs.SetInt("FinishCheckCaution", 1);
    }

    void OnCloseConfirmRootCaution()
    {
        ConfirmRootCaution.SetActive(false);
    }

    /// <summary>
    /// Shows the terms dialog until the player accepts it. Each cancel shows a notice and then the
    /// dialog again with every box cleared.
    /// </summary>
    IEnumerator ShowTermsWnds()
    {
        while (true)
        {
            EventDelegate NewDelegate = null;
            UIGrid grid = TGUtil.GetChild(ConfirmRootTerms.transform, "Grid").GetComponent<UIGrid>();

            // Rows are built once: the template child "Term" becomes row 0 and clones fill the
            // rest, so TermListObjs ends up as long as Terms.
            if (TermListObjs.Count == 0)
            {
                GameObject baseTerm = TGUtil.GetChild(ConfirmRootTerms.transform, "Term");
                TermListObjs.Add(baseTerm);
                for (int i=1; i<Terms.Count; i++)
                {
                    GameObject newObj = GameObject.Instantiate(baseTerm);
                    newObj.transform.parent = grid.transform;
                    // Local scale is reset after reparenting because assigning transform.parent
                    // keeps world scale and would otherwise change local scale.
                    newObj.transform.localScale = new Vector3(1, 1, 1);
                    TermListObjs.Add(newObj);
                }
            }

            // Every pass clears the checkmarks and Checked flags, so a cancelled attempt starts
            // from an empty selection.
            for (int i = 0, Cnt = TermListObjs.Count; i < Cnt; ++i)
            {
                TermListObjs[i].transform.FindChild("lblDesc").GetComponent<UILabel>().mAutoSetLocalizedString = false;
                TermListObjs[i].transform.FindChild("lblDesc").GetComponent<UILabel>().text = Terms[i].Desc;
                TermListObjs[i].transform.FindChild("btnCheck").FindChild("srCheckBoxChecked").gameObject.SetActive(false);
                TermListObjs[i].transform.FindChild("btnCheck").GetComponent<UIButton>().NormalPressedAnim = false;
                Terms[i].Checked = false;

                // The last row acts as the check-all row: it has no detail button and its check
                // button toggles every row.
                if (i == Cnt - 1)
                {
                    TermListObjs[i].transform.FindChild("btnDetail").gameObject.SetActive(false);
                    NewDelegate = new EventDelegate(this, "OnCkechTermAll");
                    TermListObjs[i].transform.FindChild("btnCheck").GetComponent<UIButton>().onClick.Clear();
                    TermListObjs[i].transform.FindChild("btnCheck").GetComponent<UIButton>().onClick.Add(NewDelegate);
                }
                else
                {
                    TermListObjs[i].transform.FindChild("btnDetail").gameObject.SetActive(true);
                    TermListObjs[i].transform.FindChild("btnDetail").GetComponent<UIButton>().NormalPressedAnim = false;
                    NewDelegate = new EventDelegate(this, "OnOpenTermDetail");
                    // The URL and row index are stored as delegate parameters, which NGUI passes
                    // to OnOpenTermDetail and OnCkechTerm when the buttons are pressed.
                    NewDelegate.parameters[0] = new EventDelegate.Parameter(Terms[i].url);
                    TermListObjs[i].transform.FindChild("btnDetail").GetComponent<UIButton>().onClick.Clear();
                    TermListObjs[i].transform.FindChild("btnDetail").GetComponent<UIButton>().onClick.Add(NewDelegate);

                    NewDelegate = new EventDelegate(this, "OnCkechTerm");
                    NewDelegate.parameters[0] = new EventDelegate.Parameter(i);
                    TermListObjs[i].transform.FindChild("btnCheck").GetComponent<UIButton>().onClick.Clear();
                    TermListObjs[i].transform.FindChild("btnCheck").GetComponent<UIButton>().onClick.Add(NewDelegate);
                }            
            }

            // The OK and Cancel handlers are bound by name; they set bAgreeTerm and hide the
            // dialog, which ends the wait below.
            NewDelegate = new EventDelegate(this, "OnTermOK");
            TGUtil.GetChild(ConfirmRootTerms.transform, "btnOK").GetComponent<UIButton>().onClick.Clear();
            TGUtil.GetChild(ConfirmRootTerms.transform, "btnOK").GetComponent<UIButton>().onClick.Add(NewDelegate);
            NewDelegate = new EventDelegate(this, "OnTermCancel");
            TGUtil.GetChild(ConfirmRootTerms.transform, "btnCancel").GetComponent<UIButton>().onClick.Clear();
            TGUtil.GetChild(ConfirmRootTerms.transform, "btnCancel").GetComponent<UIButton>().onClick.Add(NewDelegate);

            grid.Reposition();
            ConfirmRootTerms.SetActive(true);
            // Starts with OK disabled, since every box has just been cleared.
            ResetTermOKBtn();
            yield return ShowWndAnim(ConfirmRootTerms);

            while (ConfirmRootTerms.activeSelf)
            {
                yield return null;
            }

            if (bAgreeTerm == true)
            {
                break;
            }
            else
            {
                // After a cancel, this notice must be closed before the terms dialog is shown
                // again.
                NewDelegate = new EventDelegate(this, "OnTermCancelOK");
                TGUtil.GetChild(ConfirmRootTermCancel.transform, "btnOK").GetComponent<UIButton>().onClick.Clear();
                TGUtil.GetChild(ConfirmRootTermCancel.transform, "btnOK").GetComponent<UIButton>().onClick.Add(NewDelegate);
                ConfirmRootTermCancel.SetActive(true);
                yield return ShowWndAnim(ConfirmRootTermCancel);

                while (ConfirmRootTermCancel.activeSelf)
                {
                    yield return null;
                }
            }
        }        
    }

    /// <summary>
    /// Toggles one row and its checkmark, then recomputes whether OK can be pressed.
    /// </summary>
    void OnCkechTerm(int index)
    {
        Terms[index].Checked = !Terms[index].Checked;
        if (Terms[index].Checked)
        {
            TermListObjs[index].transform.FindChild("btnCheck").FindChild("srCheckBoxChecked").gameObject.SetActive(true);
        }
        else
        {
            TermListObjs[index].transform.FindChild("btnCheck").FindChild("srCheckBoxChecked").gameObject.SetActive(false);
        }

        ResetTermOKBtn();
    }

    /// <summary>
    /// Toggles the check-all row and copies its new state to every other row. For example, with
    /// three terms, rows 0 and 1 both take row 2's new value.
    /// </summary>
    void OnCkechTermAll()
    {
        int index = Terms.Count - 1;
        Terms[index].Checked = !Terms[index].Checked;
        for (int i=0; i<TermListObjs.Count - 1; i++)
        {
            Terms[i].Checked = Terms[index].Checked ;
            if (Terms[i].Checked)
            {
                TermListObjs[i].transform.FindChild("btnCheck").FindChild("srCheckBoxChecked").gameObject.SetActive(true);
            }
            else
            {
                TermListObjs[i].transform.FindChild("btnCheck").FindChild("srCheckBoxChecked").gameObject.SetActive(false);
            }
        }

        if (Terms[index].Checked)
        {
            TermListObjs[index].transform.FindChild("btnCheck").FindChild("srCheckBoxChecked").gameObject.SetActive(true);
        }
        else
        {
            TermListObjs[index].transform.FindChild("btnCheck").FindChild("srCheckBoxChecked").gameObject.SetActive(false);
        }

        ResetTermOKBtn();
    }
    
    /// <summary>
    /// Enables OK only when every row except the check-all row is checked; the check-all row's own
    /// state does not matter. With a single term, the loop does not run and OK is enabled at once.
    /// </summary>
    void ResetTermOKBtn()
    {
        bool isAllClicked = true;
        for (int i=0; i<TermListObjs.Count - 1; i++)
        {
            if (Terms[i].Checked == false)
            {
                isAllClicked = false;
                break;
            }
        }

        if (isAllClicked)
        {
            TGUtil.GetChild(ConfirmRootTerms.transform, "btnOK").GetComponent<UITexture>().mainTexture = BtnNormalTex;
            TGUtil.GetChild(ConfirmRootTerms.transform, "btnOK").GetComponent<UIButton>().isEnabled = true;
        }
        else
        {
            TGUtil.GetChild(ConfirmRootTerms.transform, "btnOK").GetComponent<UITexture>().mainTexture = BtnDisableTex;
            TGUtil.GetChild(ConfirmRootTerms.transform, "btnOK").GetComponent<UIButton>().isEnabled = false;
        }
    }

    /// <summary>
    /// Asks the Android activity to open the term's detail URL through a static
    /// LaunchCaution(activity, url) Java method; this needs the Android player.
    /// </summary>
    public void OnOpenTermDetail(string url)
    {
        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaClass TGAndroid = new AndroidJavaClass("com.torvatra.games.kamihora.TGMainActivity");
        TGAndroid.CallStatic("LaunchCaution", currentActivity, url);
    }

    void OnTermOK()
    {
        ConfirmRootTerms.SetActive(false);
        bAgreeTerm = true;
    }

    void OnTermCancel()
    {
        ConfirmRootTerms.SetActive(false);
        bAgreeTerm = false;
    }

    void OnTermCancelOK()
    {
        ConfirmRootTermCancel.SetActive(false);
    }
    
    /// <summary>
    /// Downloads AssetVersion.xml for the current build target and texture type, parses it into
    /// ServerVersions and passes its asset version and CRC to TGLoader.LoadRelData.
    /// </summary>
    IEnumerator DownloadVersionFile()
    {
        StatusString = "UIMsgCheckUpdateFiles";
        // URL shape: server URL / BuildTarget / TextureType / AssetVersion.xml, plus a tick-count
        // query so a URL-cached copy is not reused.
        using (WWW ServerVersionWWW = new WWW(TGLoader.Instance.GetServerUrl() + '/' + TGLoader.Instance.BuildTarget + '/' + TGLoader.Instance.TextureType + '/' + "AssetVersion.xml" + "?ts=" + System.DateTime.Now.Ticks.ToString()))
        {
            yield return ServerVersionWWW;

            // On failure, only the status key and IsUpdateFail are set; LoadVersionAndDownload
            // stops on the flag.
            if (System.Object.ReferenceEquals(ServerVersionWWW.error, null) == false)
            {
                StatusString = "UIMsgVersionIsNotExist";
                IsUpdateFail = true;
                yield break;
            }
            ServerVersions = GenVersionDict(ServerVersionWWW.bytes);
            yield return TGLoader.Instance.LoadRelData(ServerVersions.AssetVersion, ServerVersions.CRCCode);
        }
    }

    /// <summary>
    /// Reads the root's ClientVersion, ServerVersion and AssetVersion children from their
    /// attributes. An absent ServerVersion keeps the TGGlobal default, and a non-numeric Version or
    /// CRCCode makes int.Parse or uint.Parse throw.
    /// </summary>
    VersionInfo GenVersionDict(byte[] data)
    {
        VersionInfo ret = new VersionInfo();

        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(data);
        XmlReader xmlReader = XmlReader.Create(memoryStream);

        var xDoc = new XmlDocument();
        xDoc.Load(xmlReader);

        // Cleared so that a file without ClientVersion fails the client version comparison rather
        // than matching by default.
        ret.ClientVersion = string.Empty;
        ret.AssetVersion = -1;

        foreach (XmlNode xElem in xDoc.DocumentElement.ChildNodes)
        {
            if (xElem.Name.Equals("ClientVersion"))
            {
                if (xElem.Attributes["Version"].Value != null)
                {
                    ret.ClientVersion = xElem.Attributes["Version"].Value;
                }
            }
            else if (xElem.Name.Equals("ServerVersion"))
            {
                if (xElem.Attributes["Version"].Value != null)
                {
                    ret.ServerVersion = xElem.Attributes["Version"].Value;
                }
            }
            else if (xElem.Name.Equals("AssetVersion"))
            {
                if (xElem.Attributes["Version"].Value != null)
                {
                    ret.AssetVersion = int.Parse(xElem.Attributes["Version"].Value);
                }

                if (xElem.Attributes["CRCCode"].Value != null)
                {
                    ret.CRCCode = uint.Parse(xElem.Attributes["CRCCode"].Value);
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Loads the common strings table for the current language, then every entry of the four asset
    /// arrays in order, adding one to DownloadingAssetCount after each load.
    /// </summary>
    public IEnumerator LoadGlobalAssets()
    {
        isDownloadingAsset = false;
        // The path includes the language name, for example "Table/Strings/<language>/common".
        yield return TGLoader.LoadAsync("Table/Strings/" + Localization.GetCurLanguage().ToString() + "/common", "txt", TGLoader.AssetType.PERMANENT, null, false);
        DownloadingAssetCount++;
        StatusString = string.Empty;
        isDownloadingAsset = true;

        for (int i = 0; i < PackBundles.Length; i++)
        {
            yield return TGLoader.Instance.LoadPackBundle(PackBundles[i], null, false);
            DownloadingAssetCount += 1;
        }

        for (int i = 0; i < GlobalAssetBundles.Length; i++)
        {
            yield return TGLoader.LoadAsync(GlobalAssetBundles[i], "prf", TGLoader.AssetType.PERMANENT, null, false);
            DownloadingAssetCount += 1;
        }

        // These two groups differ from the first two only in the final true argument to the
        // loader.
        for (int i = 0; i < DownloadPackBundles.Length; i++)
        {
            yield return TGLoader.Instance.LoadPackBundle(DownloadPackBundles[i], null, true);
            DownloadingAssetCount += 1;
        }

        for(int i=0; i<GlobalDownloadAssets.Length; i++)
        {
            yield return TGLoader.LoadAsync(GlobalDownloadAssets[i], "prf", TGLoader.AssetType.PERMANENT, null, true);
            DownloadingAssetCount += 1;
        }
    }   

    /// <summary>
    /// Bound to OK on both download dialogs. Hiding both roots ends whichever wait loop is running,
    /// and the analytics event is sent only while the first-download flag is still set.
    /// </summary>
    public void OnConfirmOK()
    {
        if (PlayerPrefs.GetInt("FirstDownload", 1) == 1)
        {
            TGUtil.Adjust("0003_download_only_need_start");
        }

        bDownloadAllFile = false;
        ConfirmRoot.SetActive(false);
        ConfirmRootAll.SetActive(false);
    }

    /// <summary>
    /// Chooses the full download; LoadVersionAndDownload sees the flag once the dialog is hidden.
    /// </summary>
    public void OnConfirmAllOK()
    {
        TGUtil.Adjust("0001_download_all_start");

        bDownloadAllFile = true;
        ConfirmRoot.SetActive(false);
        ConfirmRootAll.SetActive(false);
    }

    /// <summary>
    /// A zero-length tween snaps the window to zero scale, then it grows to 110% over 0.1 s and
    /// settles to full size. The coroutine returns as the settle tween starts, about 0.1 s in.
    /// </summary>
    IEnumerator ShowWndAnim(GameObject WndObj)
    {
        TweenScale.Begin(WndObj, 0.0f, Vector3.zero);
        TweenScale.Begin(WndObj, 0.1f, Vector3.one * 1.1f);
        yield return TGUtil.GetWaitForSeconds(0.1f);
        TweenScale.Begin(WndObj, 0.1f, Vector3.one);
    }

}
