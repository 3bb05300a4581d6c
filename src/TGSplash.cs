/*
 * Plays a timed two-logo splash as a coroutine, then enables TGUpdate and switches to the login
 * music. Awake shows only the first logo over a black backdrop and keeps TGUpdate disabled. Start
 * fades that logo in and out around a voice line, then plays a sound at the effect volume unless
 * sound is disabled. It then swaps in the second background and logo animation and fades the
 * background out. The waits add up to roughly 8.3 seconds plus one frame.
 */
using System.Collections;
using UnityEngine;

public class TGSplash : MonoBehaviour
{
    public TGUpdate TGUpdate;

    public UITexture TORVATRALogo;
    public UITexture DMMBG;

    public GameObject ElrivexLogo;
    public Animator ElrivexLogoAni;
    public UITexture ElrivexBG;

    public AudioSource ElrivexCI;

    public TGSplashVoice SplashVoice;

    public bool SplashSkip;

    void Awake()
    {
        DMMBG.color = Color.black;
        ElrivexBG.color = Color.black;
        TORVATRALogo.gameObject.SetActive(true);
        DMMBG.gameObject.SetActive(true);
        ElrivexLogo.SetActive(false);
        ElrivexBG.gameObject.SetActive(false);
        // Stays off until Start's closing fade finishes, so nothing in TGUpdate runs during the
        // splash.
        TGUpdate.enabled = false;
    }

    IEnumerator Start()
    {
        TGQualitySelector.Instance.SetProperResolution();
        yield return TGUtil.GetWaitForSeconds(0.1f);
        // Begin's target alpha is overridden here; setting from to 0 gives a fade-in over 1
        // second.
        var alphaOne = TweenAlpha.Begin(TORVATRALogo.gameObject, 1f, 1f);
        alphaOne.from = 0;
        alphaOne.to = 1;

        yield return TGUtil.GetWaitForSeconds(0.6f);

        SplashVoice.PlaySplashVoice();
        yield return TGUtil.GetWaitForSeconds(1.7f);

        var alphaTwo = TweenAlpha.Begin(TORVATRALogo.gameObject, 1f, 1f);
        alphaTwo.from = 1;
        alphaTwo.to = 0;

        yield return TGUtil.GetWaitForSeconds(1f);

        // Set before the sound manager check, so the volume is ready whenever Play is reached.
        ElrivexCI.volume = CIVolume();
        if (TGSoundManager.Instance.IsDisableSound() == false)
        {
            ElrivexCI.Play();
        }

        ElrivexBG.gameObject.SetActive(true);

        // One frame passes after the Elrivex background turns on, before the first logo and its
        // backdrop are hidden, so there is no frame with neither showing.
        yield return TGUtil.WaitForEndOfFrame;

        TORVATRALogo.gameObject.SetActive(false);
        DMMBG.gameObject.SetActive(false);

        yield return TGUtil.GetWaitForSeconds(0.2f);

        ElrivexLogo.SetActive(true);
        ElrivexLogoAni.enabled = true;
        yield return TGUtil.GetWaitForSeconds(3.2f);
        var alphaFive = TweenAlpha.Begin(ElrivexBG.gameObject, 1f, 1f);
        alphaFive.from = 1;
        alphaFive.to = 0;

        yield return TGUtil.GetWaitForSeconds(1f);
        TGUpdate.enabled = true;
        yield return TGUtil.GetWaitForSeconds(0.5f);
        TGSoundManager.Instance.ChangeLoginBGM();
    }

    /// <summary>
    /// Reads the sound manager's effect volume, or the saved EffectVolume preference (default 0.2)
    /// when no manager instance exists.
    /// </summary>
    float CIVolume()
    {
        if (TGSoundManager.Instance != null)
        {
            return TGSoundManager.Instance.EffectVolume;
        }
        return PlayerPrefs.GetFloat("EffectVolume", 0.2f);
    }
}
