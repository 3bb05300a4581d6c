/*
 * Runs a loading-screen overlay that shows a random character, a background chosen by scene,
 * rotating localized tips and a progress bar. Show is a coroutine that can be cut short. Each call
 * to Show and each call to Hide increments ShowToken, and a running Show stops at its next check
 * once its captured token no longer matches. Hide turns main rendering back on and, when the image
 * root is visible, fades it out through HideRoutine. Update copies the loader's current
 * web-request progress into a download gauge and re-arms the start animation whenever that
 * animation becomes active again.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using UnityEngine.Experimental.Networking;


class TGUIWndScrLoading : MonoBehaviour
{
    public GameObject ImgRoot = null;
    public GameObject BlockRoot = null;
    public SkeletonAnimation StartAnimation;

    TGUICharIllust SpriteChar = null;
    UISprite SpriteRank = null;
    UISprite SpriteJob = null;
    UISprite SpriteAttr = null;
    UILabel LabelName = null;
    UILabel LabelTip = null;
    UILabel LoadingProgressLabel = null;
    UISlider LoadingProgressSprite = null;
    GameObject RootLoadingProgress = null;
    GameObject GrpStart = null;
    GameObject GrpNormal = null;
    GameObject GrpGacha = null;
    GameObject GrpRaid = null;
    GameObject TipBar = null;

    GameObject loadingPanel;
    UISprite downloadGuage;
    List<TGCharsTable.Character> InfoList = new List<TGCharsTable.Character>();
    List<string> RandomTipText = new List<string>();
    /// <summary>
    /// Held through a WeakReference, so the static Instance accessor alone does not keep this
    /// component reachable; Instance returns null once the target is gone.
    /// </summary>
    static private System.WeakReference s_Instance = new System.WeakReference(null);
    /// <summary>
    /// Edge flag for the start animation: it is cleared while the animation object is inactive and
    /// set on the first active frame, so StopAni is reset once per activation.
    /// </summary>
    bool IsDone = false;
    /// <summary>
    /// Generation counter compared against the token captured by Show after each of its yields.
    /// </summary>
    int ShowToken = 0;

    void Awake()
    {
        s_Instance.Target = this;
    }

    public bool IsShow()
    {
        return BlockRoot.activeSelf;
    }

    void Start()
    {
        ImgRoot.SetActive(false);
        BlockRoot.SetActive(false);

        // Only characters whose prefab entry exists and has Loading set become candidates for the
        // loading illustration.
        foreach (var i in TGCharsTable.Instance.Characters.Values)
        {
            TGCharprefabsTable.CharPrefab charPrefab = TGCharprefabsTable.Instance.GetCharPrefab(i.CharPrefab);
            if (charPrefab == null || charPrefab.Loading == false)
            {
                continue;
            }
            InfoList.Add(i);
        }

        SpriteRank = TGUtil.GetChild(transform, "sprRank").GetComponent<UISprite>();
        SpriteChar = TGUtil.GetChild(transform, "sprCharacter").GetComponent<TGUICharIllust>();
        SpriteJob = TGUtil.GetChild(transform, "sprIcon_HeroJob").GetComponent<UISprite>();
        SpriteAttr = TGUtil.GetChild(transform, "sprIcon_Simbol").GetComponent<UISprite>();
        LabelName = TGUtil.GetChild(transform, "lblName").GetComponent<UILabel>();
        // The tip text sits on a child of lblTIP, so the label is searched for among the children.
        LabelTip = TGUtil.GetChild(transform, "lblTIP").GetComponentInChildren<UILabel>();
        loadingPanel = TGUtil.GetChild(transform, "downloading");
        downloadGuage = TGUtil.GetChild(loadingPanel.transform, "guage").GetComponent<UISprite>();

        RootLoadingProgress = TGUtil.GetChild(transform, "grp_Loading");
        LoadingProgressLabel = TGUtil.GetChild(RootLoadingProgress.transform, "lblLoadingProgress").GetComponent<UILabel>();
        LoadingProgressSprite = RootLoadingProgress.GetComponent<UISlider>();
        GrpStart = TGUtil.GetChild(transform, "StartBG");
        GrpNormal = TGUtil.GetChild(transform, "Normal");
        GrpGacha = TGUtil.GetChild(transform, "GachaBG");
        GrpRaid = TGUtil.GetChild(transform, "RaidLoading");
        TipBar = TGUtil.GetChild(transform, "Tip_Bar");

        // When a start-animation loop completes, Complete sets StopAni; Update clears it again the
        // next time the animation object becomes active.
        StartAnimation.state.Complete += new Spine.AnimationState.CompleteDelegate(Complete);
        loadingPanel.SetActive(false);
    }

    private void Complete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        StartAnimation.StopAni = true;
    }

    void Update()
    {
        if (GrpRaid.activeSelf || GrpNormal.activeSelf)
        {
            // The gauge shows only while a download is flagged and the loader's weakly held
            // request still exists; that target is read as a UnityWebRequest.
            if (TGLoader.Instance.bDownload && TGLoader.curWWW.Target != null)
            {
                if (!loadingPanel.activeSelf)
                {
                    loadingPanel.gameObject.SetActive(true);
                    downloadGuage.fillAmount = 0;
                }
                downloadGuage.fillAmount = ((UnityWebRequest)TGLoader.curWWW.Target).downloadProgress;
            }
            else
            {
                if (loadingPanel.activeSelf)
                    loadingPanel.gameObject.SetActive(false);
            }
        }

        if (StartAnimation != null)
        {
            // While the object is inactive, IsDone is reset, so the next activation restarts the
            // animation exactly once.
            if (StartAnimation.gameObject.activeInHierarchy == false)
            {
                IsDone = false;
                return;
            }
            else
            {
                if (IsDone == false)
                {
                    IsDone = true;
                    StartAnimation.StopAni = false;
                }
            }
        }
    }

    public IEnumerator Show(TGSceneManager.TGScene InCurrentScene)
    {
        // The character is picked up front and its icons and name are filled in for every scene,
        // even though the illustration loads only in the default branch.
        int CharIndex = Random.Range(0, InfoList.Count);
        // A later Show or Hide increments ShowToken, so this run abandons itself at the next
        // comparison without touching the UI further.
        int token = ++ShowToken;
        loadingPanel.SetActive(false);
        BlockRoot.SetActive(true);
        // Clearing the texture keeps the previous character from appearing while the new
        // illustration loads.
        SpriteChar.mainTexture = null;
        TipBar.SetActive(false);
        if (InCurrentScene == TGSceneManager.TGScene.TG_GACHA)
        {
            GrpGacha.SetActive(true);
            GrpStart.SetActive(false);
            GrpNormal.SetActive(false);
            GrpRaid.SetActive(false);
        }
        else if (InCurrentScene == TGSceneManager.TGScene.TG_START)
        {
            GrpGacha.SetActive(false);
            GrpStart.SetActive(true);
            GrpNormal.SetActive(false);
            GrpRaid.SetActive(false);
        }
        else if (InCurrentScene == TGSceneManager.TGScene.TG_RAID)
        {
            // The raid background uses the boss image of the stage currently held by the raid
            // manager.
            TGStagesTable.Stage curStage = TGStagesTable.Instance.GetStage(TGRaidManager.Instance.StageID);
            GrpRaid.GetComponent<UITexture>().mainTexture = TGUtil.GetBossIconTexture(curStage.BossBGADV);

            GrpGacha.SetActive(false);
            GrpStart.SetActive(false);
            GrpNormal.SetActive(false);
            GrpRaid.SetActive(true);
        }
        else
        {
            TGCharprefabsTable.CharPrefab CharPrefabInfo = TGCharprefabsTable.Instance.GetCharPrefab(InfoList[CharIndex].CharPrefab);
            // The illustration loads on TGLoader's coroutine host, and Show waits for it before
            // switching to the normal group.
            yield return TGLoader.Instance.StartCoroutine(TGUtil.SetIllustImageRoutine(SpriteChar, CharPrefabInfo, TGADV.Facial.Normal, TGLoader.AssetType.LOADINGIMG, true));
            if (token != ShowToken)
                yield break;

            GrpGacha.SetActive(false);
            GrpStart.SetActive(false);
            GrpNormal.SetActive(true);
            GrpRaid.SetActive(false);
        }
        TipBar.SetActive(true);
        ImgRoot.SetActive(true);

        string animName = "idle";
        animName += UnityEngine.Random.Range(1, 3).ToString();

        SpriteRank.spriteName = TGUtil.GetRankIcon(InfoList[CharIndex].Rarity);
        SpriteJob.spriteName = TGUtil.GetJobIcon(InfoList[CharIndex].Job);
        SpriteAttr.spriteName = TGUtil.GetAttrIcon(InfoList[CharIndex].Stats.ATTR);
        LabelName.text = InfoList[CharIndex].NameSID;

        // TipRoutine is stopped and restarted by name; the string form of StopCoroutine only
        // affects coroutines started with the string overload.
        StopCoroutine("TipRoutine");
        StartCoroutine("TipRoutine");

        // The panel starts fully transparent with the bar at zero, and the bar stays hidden until
        // the first SetProgress call.
        ImgRoot.GetComponent<UIPanel>().alpha = 0.0f;
        LoadingProgressLabel.text = "0%";
        LoadingProgressSprite.value = 0.0f;

        RootLoadingProgress.SetActive(false);

        // A 0.1-second fade-in scaled by Time.timeScale. After the wait the alpha is forced to 1,
        // so the final state does not depend on where the tween stopped.
        TweenAlpha.Begin(ImgRoot, 0.1f, 1.0f).ignoreTimeScale = false;
        yield return TGUtil.GetWaitForSeconds(0.1f);
        if (token != ShowToken)
            yield break;

        ImgRoot.GetComponent<UIPanel>().alpha = 1.0f;
        yield return TGUtil.GetWaitForSeconds(0.1f);
        if (token != ShowToken)
            yield break;

        // An open screen transition is ended unless it is force-locked, and Show waits frame by
        // frame until it reports hidden.
        if (TGScreenTransition.Instance.IsShow())
        {
            if (TGScreenTransition.Instance.IsForceLock() == false)
            {
                TGScreenTransition.Instance.EndTransition(null, false, false);
                while (true)
                {
                    if (TGScreenTransition.Instance.IsShow())
                        yield return null;
                    else
                        break;
                }
            }
        }

        if (token != ShowToken)
            yield break;
        // Main rendering is disabled only after the overlay covers the screen; Hide turns it back
        // on.
        TGGlobal.ToggleMainRender(false);
    }

    public void Hide()
    {
        TipBar.SetActive(false);
        // Invalidates any Show still in progress.
        ShowToken++;
        TGGlobal.ToggleMainRender(true);

        // If Show never activated the image root, for example when Hide came during the
        // illustration load, the blocker is simply dropped with no fade.
        if (ImgRoot.activeSelf == false)
        {
            BlockRoot.SetActive(false);
            return;
        }

        TGLoader.MoveAssetToVolitile(TGLoader.AssetType.LOADINGIMG);
        StopCoroutine("HideRoutine");
        StartCoroutine("HideRoutine");
    }

    public void SetProgress(float progress)
    {
        if (RootLoadingProgress.activeSelf == false)
        {
            RootLoadingProgress.SetActive(true);
        }

        // The bar never moves backward: input below the current value is ignored before clamping.
        // With a current value of 0.4, an input of 0.3 is ignored; 1.5 clamps to 1 and shows
        // "100%"; 0.999 truncates to "99%".
        if (progress < LoadingProgressSprite.value)
            return;

        progress = Mathf.Clamp(progress, 0.0f, 1.0f);
        LoadingProgressLabel.text = ((int)(progress * 100.0f)).ToString() + "%";
        LoadingProgressSprite.value = progress;
    }

    IEnumerator HideRoutine()
    {
        // The bar is filled before a 0.1-second pause and a 0.2-second fade. The normal and raid
        // groups stay as they are, because the next Show sets all four groups.
        SetProgress(1.0f);

        yield return TGUtil.GetWaitForSeconds(0.1f);

        TweenAlpha.Begin(ImgRoot, 0.2f, 0.0f).ignoreTimeScale = false;
        yield return TGUtil.GetWaitForSeconds(0.2f);

        BlockRoot.SetActive(false);
        ImgRoot.SetActive(false);
        GrpStart.SetActive(false);
        GrpGacha.SetActive(false);
    }

    /// <summary>
    /// Refills the tip pool from the table. Because TipRoutine removes each tip once it is shown,
    /// every tip appears once before the pool is refilled.
    /// </summary>
    void RefreshRandomText()
    {
        for (int i = 0; i < TGLoading_tipTable.Instance.m_Loadingtips.Count; i++)
        {
            RandomTipText.Add(TGLoading_tipTable.Instance.m_Loadingtips[i].TEXT);
        }
    }

    IEnumerator TipRoutine()
    {
        if (RandomTipText.Count == 0)
            RefreshRandomText();

        int RandomIndex = UnityEngine.Random.Range(0, RandomTipText.Count);

        LabelTip.text = Localization.Get(RandomTipText[RandomIndex]);
        RandomTipText.RemoveAt(RandomIndex);

        yield return TGUtil.GetWaitForSeconds(5.0f);

        if (ImgRoot && ImgRoot.activeSelf)
        {
            // Yielding the nested enumerator runs it as a sub-coroutine, so the tip changes every
            // five seconds while the image root is active. Stopping "TipRoutine" by name ends the
            // whole chain.
            yield return TipRoutine();
        }
    }

    /// <summary>
    /// Returns the component registered in Awake, or null when none is alive.
    /// </summary>
    static public TGUIWndScrLoading Instance { get { return (TGUIWndScrLoading)s_Instance.Target; } }
}
