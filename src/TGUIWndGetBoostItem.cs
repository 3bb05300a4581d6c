/*
 * Shows a popup for a received boost item. Show turns on Root, plays a sound, stores the index and
 * title and restarts ShowGetItem, which fills the labels and icon from the boost item table, opens
 * Root from a flat scale, then turns on the effects. OnClose hides Root only once the coroutine
 * has set IsAnimFinished, so taps during the opening animation do nothing.
 */
using UnityEngine;
using System.Collections;

public class TGUIWndGetBoostItem : MonoBehaviour 
{
	public GameObject Root;
	public GameObject PopupRoot;
	public GameObject EffectsRoot;
	
	private int ItemIndex = -1;
	private string Title = string.Empty;
	
	private static System.WeakReference s_Instance = new System.WeakReference(null);
	
	/// <summary>
	/// False from the start of each ShowGetItem until its last step, which blocks OnClose.
	/// </summary>
	private bool IsAnimFinished	= false;
	
	void Awake()
	{
		s_Instance.Target = this;
	}

	// 활성화 여부 루트를 이용한다
	public bool IsShow()
	{
		return Root.activeSelf;
	}

	public void Show(int InItemIndex, string InTitle)
	{
		Root.SetActive(true);

		TGSoundManager.Instance.PlaySound(1070, true);

		ItemIndex 					= InItemIndex;
		Title 						= InTitle;
		
		// Stopped by name so a repeated Show restarts the animation instead of running two copies;
		// the string form matches the string StartCoroutine.
		StopCoroutine("ShowGetItem");
		StartCoroutine("ShowGetItem");
	}
	
	public IEnumerator ShowGetItem()
	{
		EffectsRoot.SetActive(false);

		IsAnimFinished				= false;

		TGBoostitemsTable.BoostItem BoostItem = TGBoostitemsTable.Instance.GetBoostItem(ItemIndex);

		TGUtil.GetChild(transform, "lbl_title").GetComponent<UILabel>().text						= Title;
		TGUtil.GetChild(transform, "sprRank").gameObject.SetActive(false);

		TGUtil.GetChild(transform, "lblStat").GetComponent<UILabel>().text							= BoostItem.NameSID;
		TGUtil.GetChild(TGUtil.GetChild(transform, "UIWiz_ItemSlot").transform, "texIcon").GetComponent<UISprite>().spriteName			= BoostItem.Icon;

		// 처음 Scale 1, 0, 1로 해둔다
		Root.transform.localScale = new Vector3(1f, 0f, 1f);

		// Root 을 대상으로 스케일 연출하고 EaseOut 으로 변경한다
		UITweener tweener 		= TweenScale.Begin(Root, 0.2f, Vector3.one);
		// With ignoreTimeScale off the tween follows Time.timeScale.
		tweener.ignoreTimeScale = false;
		tweener.method 			= UITweener.Method.EaseOut;
		
		// Effects switch on halfway through the 0.2 second tween, and closing is allowed once it
		// ends.
		yield return TGUtil.GetWaitForSeconds(0.1f);
		
		EffectsRoot.SetActive(true);

		yield return TGUtil.GetWaitForSeconds(0.1f);
		
		IsAnimFinished				= true;
	}

	public void OnClose()
	{
		if(IsAnimFinished)
		{
			Root.SetActive(false);
		}
	}
	
	public static TGUIWndGetBoostItem Instance
	{
		get { return (TGUIWndGetBoostItem)s_Instance.Target; }
	}
}
