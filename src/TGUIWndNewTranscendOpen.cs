/*
 * Shows a pop-up about a hero unlocking transcendence, with the same flow as the other hero
 * pop-ups. Show activates Root and restarts ShowNewTranscendOpen by name. That coroutine fills in
 * the illustration, the cached Title and Info labels, and scales the panel open. OnClose hides
 * Root only after IsAnimFinished turns true at the end of the roughly 0.2 second opening.
 */
using System;
using System.Collections;
using UnityEngine;

public class TGUIWndNewTranscendOpen : MonoBehaviour
{
	public GameObject Root;

	public GameObject PopupRoot;

	public GameObject EffectsRoot;

	private UILabel Title;

	private UILabel Info;

	private static WeakReference s_Instance = new WeakReference(null);

	private bool IsAnimFinished;

	private long CharID = -1L;

	public static TGUIWndNewTranscendOpen Instance
	{
		get
		{
			return (TGUIWndNewTranscendOpen)s_Instance.Target;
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
		Root.SetActive(true);
		CharID = InCharID;
		// Stopping by name first keeps repeated Show calls from overlapping. Both strings must
		// match the coroutine's name exactly.
		StopCoroutine("ShowNewTranscendOpen");
		StartCoroutine("ShowNewTranscendOpen");
	}

	public IEnumerator ShowNewTranscendOpen()
	{
		TGHeroes.TGHeroSlot heroSlot = TGHeroes.Instance.GetHero(CharID);
		// Missing data calls OnClose, which hides the pop-up.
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
			// A Y scale of 0 collapses the panel so the tween grows it to full size over 0.2
			// seconds.
			PopupRoot.transform.localScale = new Vector3(1f, 0f, 1f);
			TGUICharIllust charIllust = PopupRoot.GetComponentInChildren<TGUICharIllust>();
			TGUtil.SetIllustImage(charIllust, heroSlot.CharacterInfo.CharacterPrefab, TGADV.Facial.Normal, TGLoader.AssetType.VOLITILE, true);
			// The shared sb1 builder is cleared before the %CHAR:index% tag is built and passed to
			// ParseTag.
			TGUtil.sb1.Length = 0;
			TGUtil.sb1.Append("%CHAR:" + heroSlot.CharacterInfo.Table.Index + "%");
			TGUtil.ParseTag(TGUtil.sb1);
			Title.text = "UINewMaxLevel";
			Info.text = string.Format(Localization.Get("UINewMaxLevelDesc"), TGUtil.sb1);
			UITweener tweener = TweenScale.Begin(PopupRoot, 0.2f, Vector3.one);
			tweener.ignoreTimeScale = false;
			tweener.method = UITweener.Method.EaseOut;
			// Effects turn on 0.1 seconds in, and closing is allowed once both 0.1 second waits
			// have passed.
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
