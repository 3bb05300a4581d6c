using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a draw in the gacha scene: the summon circle (GachaEffectRoot, whose TGGachaEffectCtl
/// animation calls the phase methods below), then the cards. One hero shows as a card per result
/// (TGUIWndScoutResult, Next for the next), ten heroes and items show together (TGUIWndGacha10).
/// The results are TGMasterInfos.LastGachaInfos, hero or item indexes as IsHeroGacha says. When
/// the cards are closed it goes back to the gacha window, or to the scene the draw came from when
/// the tutorial (IsSkipBackToPrevScene) or the mercenary camp asked for it.
/// </summary>
public class TGGachaProcedure : MonoBehaviour
{
	public GameObject GachaEffectRoot;
	public GameObject Symbol;
	public GameObject CenterLights;
	public GameObject Compass;
	public TGUIWndScoutResult ScoutResult;
	public TGUIWndGacha10 Gacha10;
	public TGWndHeroPromoteResult HeroInfo;

	/// <summary>
	/// How long the circle plays before the cards show, when its animation does not show them
	/// first.
	/// </summary>
	public float EffectTime = 3f;

	[NonSerialized, HideInInspector] public bool IsPlaying = false;
	[NonSerialized, HideInInspector] public bool IsSkipBackToPrevScene = false;

	private int CardIndex = 0;
	private bool CardsShown = false;

	private static WeakReference s_Instance = new WeakReference(null);

	public static TGGachaProcedure Instance
	{
		get { return s_Instance.Target as TGGachaProcedure; }
	}

	public List<int> LastGachaInfos
	{
		get { return TGMasterInfos.Instance.LastGachaInfos; }
	}

	void Awake()
	{
		s_Instance.Target = this;
		GachaEffectRoot.SetActive(false);
	}

	/// <summary>
	/// A scene entered with results waiting was entered to show them; otherwise it opens on the
	/// gacha window.
	/// </summary>
	void Start()
	{
		if (LastGachaInfos.Count > 0)
		{
			PlayGacha();
		}
		else
		{
			TGWndOpenHelper.Instance.ShowGacha(null);
		}
	}

	public bool IsShow()
	{
		return IsPlaying;
	}

	public void PlayGacha()
	{
		IsPlaying = true;
		CardsShown = false;
		CardIndex = 0;
		Symbol.SetActive(false);
		CenterLights.SetActive(true);
		Compass.SetActive(true);
		GachaEffectRoot.SetActive(true);
		StopCoroutine("EffectRoutine");
		StartCoroutine("EffectRoutine");
	}

	private IEnumerator EffectRoutine()
	{
		yield return TGUtil.GetWaitForSeconds(EffectTime);
		OnShowCards();
	}

	public void ShowSymbolAni()
	{
		Symbol.SetActive(true);
	}

	public void HideCenterLights()
	{
		CenterLights.SetActive(false);
	}

	public void StartFadeOut()
	{
		Compass.SetActive(false);
	}

	/// <summary>
	/// Shows the results once per draw, whichever comes first: the circle's animation or the end of
	/// EffectTime.
	/// </summary>
	public void OnShowCards()
	{
		if (!IsPlaying || CardsShown)
		{
			return;
		}
		CardsShown = true;
		if (!TGMasterInfos.Instance.IsHeroGacha)
		{
			Gacha10.SetGachaItem();
		}
		else if (LastGachaInfos.Count > 1)
		{
			Gacha10.SetGachaHero();
		}
		else
		{
			ShowCard();
		}
	}

	/// <summary>
	/// The card after the one just closed, or the end of the draw after the last.
	/// </summary>
	public void OnEndCard()
	{
		CardIndex++;
		if (CardIndex < LastGachaInfos.Count)
		{
			ShowCard();
		}
		else
		{
			BackToPrevScene();
		}
	}

	/// <summary>
	/// A hero already held before the draw (its repeats counted as transcend points) shows the
	/// transcend mark rather than the new one.
	/// </summary>
	private void ShowCard()
	{
		int CharIndex = LastGachaInfos[CardIndex];
		TGHeroes.TGHeroSlot Slot = TGHeroes.Instance.GetHeroByBaseIndex(CharIndex);
		bool IsNew = Slot == null || !Slot.CharacterInfo.Table.OverlapItem || Slot.CharacterInfo.TranscendPoint < 1;
		ScoutResult.SetScout(CharIndex, IsNew);
	}

	public void BackToPrevScene()
	{
		StopCoroutine("EffectRoutine");
		IsPlaying = false;
		CardsShown = false;
		GachaEffectRoot.SetActive(false);
		ScoutResult.Hide();
		Gacha10.Hide();
		LastGachaInfos.Clear();

		if (IsSkipBackToPrevScene || TGMasterInfos.Instance.IsMercenaryCampGacha)
		{
			IsSkipBackToPrevScene = false;
			TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.Instance.PrevScene));
			return;
		}
		TGUITopBar.Instance.Show();
		TGWndOpenHelper.Instance.ShowGacha(null);
	}
}
