/*
 * Shows a popup for a shop item obtained. Show plays a sound and starts ShowGetItem, which fills
 * title, name and icon from the shop table and scales PopupRoot open before turning on effects;
 * while the tutorial narrator is active, the popup is skipped. OnClose hides Root at any time.
 */
using UnityEngine;
using System.Collections;

public class TGUIWndGetExceedItem : MonoBehaviour 
{
	public GameObject Root;
	public GameObject EffectsRoot;
	public GameObject PopupRoot;
	
	private int ItemIndex;
	private string Title = string.Empty;

	private static System.WeakReference s_Instance = new System.WeakReference(null);
	
	void Awake()
	{
		s_Instance.Target = this;

		// Starts hidden until Show decides whether to display it.
		Root.SetActive(false);
	}

	public void Show(int InItemIndex, string InTitle)
	{
		TGSoundManager.Instance.PlaySound(1063, true);

		ItemIndex 		= InItemIndex;
		Title 			= InTitle;
		
		StopCoroutine("ShowGetItem");
		// With the narrator active, Root stays hidden and the coroutine is not started, so this
		// item gets no popup.
		if (TGUIWizTutorialNarrator.Instance == null || TGUIWizTutorialNarrator.Instance.gameObject.activeSelf == false) {
			Root.SetActive(true);
			StartCoroutine("ShowGetItem");
		} else {
			Root.SetActive(false);
		}
	}
	
	public IEnumerator ShowGetItem()
	{
		EffectsRoot.SetActive(false);
		
		// 처음 Scale 1, 0, 1로 해둔다
		PopupRoot.transform.localScale = new Vector3(1f, 0f, 1f);
		
		// Matches by Index in the shop table's m_Items; Find returns null when no entry matches.
		TGShopsTable.Item ItemTable	= TGShopsTable.Instance.m_Items.Find((TGShopsTable.Item i) => i.Index == ItemIndex);
		
		TGUtil.GetChild(PopupRoot.transform, "lbl_title").GetComponent<UILabel>().text							= Title;
		TGUtil.GetChild(PopupRoot.transform, "lbl_name").GetComponent<UILabel>().text							= ItemTable.NameSID;

		TGUtil.GetChild(PopupRoot.transform, "sprIcon").GetComponent<UITexture>().mainTexture					= TGUtil.GetCommonItemIconTexture(ItemTable.Icon);
		
		// PopupRoot을 대상으로 스케일 연출하고 EaseOut 으로 변경한다
		UITweener tweener 		= TweenScale.Begin(PopupRoot, 0.2f, Vector3.one);
		tweener.ignoreTimeScale = false;
		tweener.method 			= UITweener.Method.EaseOut;
		
		// Effects appear halfway through the 0.2 second scale tween.
		yield return TGUtil.GetWaitForSeconds(0.1f);
		
		EffectsRoot.SetActive(true);
		
		yield return TGUtil.GetWaitForSeconds(0.1f);
	}

	public void OnClose()
	{
		// No finished flag here, so closing also works during the animation.
		Root.SetActive(false);
	}
	
	public static TGUIWndGetExceedItem Instance
	{
		get { return (TGUIWndGetExceedItem)s_Instance.Target; }
	}
}
