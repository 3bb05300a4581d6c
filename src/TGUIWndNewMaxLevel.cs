/*
 * Shows a pop-up announcing that a hero has reached a new max level, using the same flow as the
 * biography pop-up. Show activates Root and restarts the coroutine by name. The coroutine fills in
 * the illustration and description, then scales the panel open. OnClose hides Root only once
 * IsAnimFinished is true, and the coroutine holds it false for about 0.2 seconds while the panel
 * opens.
 */
using System;
using System.Collections;
using UnityEngine;

public class TGUIWndNewMaxLevel : MonoBehaviour
{
	public GameObject Root;

	public GameObject PopupRoot;

	public GameObject EffectsRoot;

	private static WeakReference s_Instance = new WeakReference(null);

	private bool IsAnimFinished;

	private long CharID = -1L;

	public static TGUIWndNewMaxLevel Instance
	{
		get
		{
			return (TGUIWndNewMaxLevel)s_Instance.Target;
		}
	}

	private void Awake()
	{
		s_Instance.Target = this;
	}

	public bool IsShow()
	{
		return Root.activeSelf;
	}

	public void Show(long InCharID)
	{
		Root.SetActive(true);
		CharID = InCharID;
		// The coroutine in this class is named ShowNewBiographyOpen, and both strings must match
		// that name exactly.
		StopCoroutine("ShowNewBiographyOpen");
		StartCoroutine("ShowNewBiographyOpen");
	}

	public IEnumerator ShowNewBiographyOpen()
	{
		TGHeroes.TGHeroSlot heroSlot = TGHeroes.Instance.GetHero(CharID);
		// If the data is missing, OnClose hides Root.
		IsAnimFinished = true;
		if (heroSlot == null)
		{
			OnClose();
		}
		else if (heroSlot.CharacterInfo.Table == null)
		{
			OnClose();
		}
		else if (heroSlot.CharacterInfo.CharacterPrefab == null)
		{
			OnClose();
		}
		else
		{
			EffectsRoot.SetActive(false);
			IsAnimFinished = false;
			// A zero Y scale lets the tween below open the panel vertically over 0.2 seconds.
			PopupRoot.transform.localScale = new Vector3(1f, 0f, 1f);
			TGUICharIllust charIllust = PopupRoot.GetComponentInChildren<TGUICharIllust>();
			TGUtil.SetIllustImage(charIllust, heroSlot.CharacterInfo.CharacterPrefab, TGADV.Facial.Normal, TGLoader.AssetType.VOLITILE, true);
			// The shared sb1 builder is cleared before the hero tag is built for the description.
			TGUtil.sb1.Length = 0;
			TGUtil.sb1.Append("%CHAR:" + heroSlot.CharacterInfo.Table.Index + "%");
			TGUtil.ParseTag(TGUtil.sb1);
			// The info label is looked up under PopupRoot on every run rather than cached in
			// Awake.
			TGUtil.GetChild(PopupRoot.transform, "lblInfo").GetComponent<UILabel>().text = string.Format(Localization.Get("UINewMaxLevelDesc"), TGUtil.sb1);
			UITweener tweener = TweenScale.Begin(PopupRoot, 0.2f, Vector3.one);
			tweener.ignoreTimeScale = false;
			tweener.method = UITweener.Method.EaseOut;
			yield return TGUtil.GetWaitForSeconds(0.1f);
			EffectsRoot.SetActive(true);
			yield return TGUtil.GetWaitForSeconds(0.1f);
			IsAnimFinished = true;
		}
	}

	public void OnClose()
	{
		if (IsAnimFinished)
		{
			Root.SetActive(false);
		}
	}
}
