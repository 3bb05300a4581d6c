/*
 * Shows a pop-up announcing a newly opened biography for one hero. Show plays a sound, activates
 * Root and restarts ShowNewBiographyOpen by name. That coroutine fills in the illustration and
 * text, then scales the panel open. IsAnimFinished stays false while the panel opens, and OnClose
 * ignores requests until it turns true.
 */
using System;
using System.Collections;
using UnityEngine;

public class TGUIWndNewBiographyOpen : MonoBehaviour
{
	public GameObject Root;

	public GameObject PopupRoot;

	public GameObject EffectsRoot;

	private UILabel Title;

	private UILabel Info;

	private static WeakReference s_Instance = new WeakReference(null);

	private bool IsAnimFinished;

	private long CharID = -1L;

	public static TGUIWndNewBiographyOpen Instance
	{
		get
		{
			return (TGUIWndNewBiographyOpen)s_Instance.Target;
		}
	}

	private void Awake()
	{
		s_Instance.Target = this;
		Title = TGUtil.GetChild(base.transform, "lbl_title").GetComponent<UILabel>();
		Info = TGUtil.GetChild(base.transform, "lblInfo").GetComponent<UILabel>();
	}

	public bool IsShow()
	{
		return Root.activeSelf;
	}

	public void Show(long InCharID)
	{
		TGSoundManager.Instance.PlaySound(1066, true);
		Root.SetActive(true);
		CharID = InCharID;
		// Stopping the coroutine by name first keeps repeated Show calls from running two
		// animations at once. A name-based stop affects only coroutines started by name, as here.
		StopCoroutine("ShowNewBiographyOpen");
		StartCoroutine("ShowNewBiographyOpen");
	}

	public IEnumerator ShowNewBiographyOpen()
	{
		TGHeroes.TGHeroSlot heroSlot = TGHeroes.Instance.GetHero(CharID);
		// When the hero, its table or its prefab is missing, OnClose runs and hides the pop-up.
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
			// A Y scale of 0 collapses the panel, so the 0.2 second tween to Vector3.one opens it
			// vertically.
			PopupRoot.transform.localScale = new Vector3(1f, 0f, 1f);
			TGUICharIllust charIllust = PopupRoot.GetComponentInChildren<TGUICharIllust>();
			TGUtil.SetIllustImage(charIllust, heroSlot.CharacterInfo.CharacterPrefab, TGADV.Facial.Normal, TGLoader.AssetType.VOLITILE, true);
			// sb1 is a shared builder. It is emptied before the %CHAR:index% tag is written, then
			// passed to ParseTag and used as the description's format argument.
			TGUtil.sb1.Length = 0;
			TGUtil.sb1.Append("%CHAR:" + heroSlot.CharacterInfo.Table.Index + "%");
			TGUtil.ParseTag(TGUtil.sb1);
			Title.text = "UINewBiographyOpen";
			Info.text = string.Format(Localization.Get("UINewBiographyOpenDesc"), TGUtil.sb1);
			UITweener tweener = TweenScale.Begin(PopupRoot, 0.2f, Vector3.one);
			tweener.ignoreTimeScale = false;
			tweener.method =  UITweener.Method.EaseOut;
			// Effects appear 0.1 seconds in, and closing is allowed again after 0.2 seconds,
			// matching the tween length.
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
