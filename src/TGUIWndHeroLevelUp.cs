/*
 * Shows how much experience a hero has gained. Show turns Root on, hides EffectsRoot, stores the
 * hero slot and the gain, then restarts the ShowHero coroutine. ShowHero fills the portrait, title
 * and next-level text. Each frame for ExpGetDur seconds it steps a displayed value from Exp minus
 * the gain up to Exp, updating the level label and the gauge for whichever level that value falls
 * in. OnClose hides Root only after the animation has finished.
 */
using UnityEngine;
using System.Collections;

public class TGUIWndHeroLevelUp : MonoBehaviour
{
	public GameObject Root;
	public GameObject PopupRoot;
	public GameObject EffectsRoot;

	public float ExpGetDur = 1.0f;
	public AnimationCurve ExpGetCurve;

	private TGHeroes.TGHeroSlot HeroData;
	private TGHeroSlotPortrait PortraitSlot;
	private int GainExp;
	private bool IsAnimFinished;

	private static System.WeakReference	s_Instance = new System.WeakReference(null);

	void Awake()
	{
		s_Instance.Target = this;
		// Looked up by child name on Awake, and the inspector value of EffectsRoot is replaced
		// with the "EffectRoot" child.
		this.PortraitSlot = TGUtil.GetChild(transform, "UIWiz_HeroSlots").GetComponent<TGHeroSlotPortrait>();
		this.EffectsRoot = TGUtil.GetChild(transform, "EffectRoot");
	}

	public bool IsShow()
	{
		return this.Root.activeSelf;
	}

	public void Show(TGHeroes.TGHeroSlot InHeroData, int InGainExp, bool showLevelUpAni)
	{
		this.Root.SetActive(true);
		this.EffectsRoot.SetActive(false);

		this.HeroData = InHeroData;
		this.GainExp = InGainExp;
		this.StopCoroutine("ShowHero");
		this.StartCoroutine("ShowHero", showLevelUpAni);
	}

	public IEnumerator ShowHero(bool showLevelUpAni)
	{
		this.IsAnimFinished = false;
		TGHeroes.TGHeroSlot ASlot = this.HeroData;

		this.PortraitSlot.SetInfo(ASlot.CharacterInfo);

		TGUtil.GetChild(this.PopupRoot.transform, "lbl_title").GetComponent<UILabel>().text = "UIExpGet";

		// At max level the next-level text is blank. Otherwise it is ExpMax - Exp + 1; for
		// example, ExpMax 99 and Exp 90 give "Next : 10".
		if(ASlot.CharacterInfo.Level == ASlot.CharacterInfo.MaxLevel)
			TGUtil.GetChild(this.PopupRoot.transform, "lbl_nextExp").GetComponent<UILabel>().text = string.Empty;
		else TGUtil.GetChild(this.PopupRoot.transform, "lbl_nextExp").GetComponent<UILabel>().text = "Next : " + (ASlot.CharacterInfo.ExpMax - ASlot.CharacterInfo.Exp + 1);

		UILabel lvLabel = TGUtil.GetChild(this.PopupRoot.transform, "llbLevel").GetComponent<UILabel>();
		UISprite lvExpGuage = TGUtil.GetChild(this.PopupRoot.transform, "lvExpGuage").GetComponent<UISprite>();

		// The gain is written into the hero's CharacterInfo, and the start point is derived from
		// it. For example, Exp 250 with a gain of 100 animates from 150 to 250.
		ASlot.CharacterInfo.CurrentGetExp = this.GainExp;

		int startExp = ASlot.CharacterInfo.Exp - ASlot.CharacterInfo.CurrentGetExp;
		int endExp = ASlot.CharacterInfo.Exp;

		TGUtil.GetChild(PopupRoot.transform, "Opts").GetComponent<UILabel>().text = Localization.Get("UIGainExp") + " " + TGColors.StrSky + this.GainExp.ToString();
		this.EffectsRoot.SetActive (true);

		float processedTime = 0.0f;
		// If ExpGetDur is 0 or less, the loop never runs and the level label and gauge keep their
		// previous contents.
		while (processedTime < ExpGetDur)
		{
			processedTime += Time.deltaTime;
			processedTime = Mathf.Min(processedTime, ExpGetDur);
			// Interpolation is linear in processedTime / ExpGetDur, so the end value is reached
			// when the duration elapses. ExpGetCurve is not applied.
			int curExp = (int)(startExp + (endExp - startExp) * (processedTime / ExpGetDur));

            int curLv = ASlot.CharacterInfo.GetLevelFromExp(curExp);

			lvLabel.text = ASlot.CharacterInfo.GetLevelString(curExp, false);
            
			TGCharexpsTable.ExpTable.sLv level = ASlot.CharacterInfo.GetLevelData(curLv);
			// The fill is the fraction through the current level's range. For example, ExpMin 100,
			// ExpMax 200 and curExp 150 give 0.5.
			lvExpGuage.fillAmount = (float)(curExp - level.ExpMin) / (float)(level.ExpMax - level.ExpMin);
			yield return TGUtil.WaitForEndOfFrame;
		}

		this.IsAnimFinished = true;
	}

	public void OnClose()
	{
		if (this.IsAnimFinished == true)
		{
			this.Root.SetActive(false);
		}
	}

	public static TGUIWndHeroLevelUp Instance
	{
		get
		{
			return (TGUIWndHeroLevelUp)s_Instance.Target;
		}
	}
}
