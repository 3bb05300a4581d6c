/*
 * Hero menu hub with four buttons: team building, hero list, promotion and limit exceed. Each
 * button first starts a screen transition. Its callback then hides this window and opens the
 * target window, passing this gameObject as the previous window. Show and Restore both rewrite the
 * top bar title, because Hide clears it.
 */
using UnityEngine;
using System.Collections.Generic;

public class TGWndHeroManage : TGWndBase
{
	public GameObject		Root;

	private static System.WeakReference		s_Instance = new System.WeakReference(null);
	public static TGWndHeroManage Instance { get { return (TGWndHeroManage)s_Instance.Target; } }

	void Awake () 
	{
		s_Instance.Target = this;

		Root		= TGUtil.GetChild(transform, "root").gameObject;

		// 편성하기
		TGUtil.GetChild(transform, "btn_MakeTeam").GetComponent<UIButton>().onClick.Add( new EventDelegate(this, "OnMakeTeam") );

		// 영웅 보기
		TGUtil.GetChild(transform, "btn_HeroSummary").GetComponent<UIButton>().onClick.Add( new EventDelegate(this, "OnHeroList") );

		// 승급하기
		TGUtil.GetChild(transform, "btn_HeroAdvancement").GetComponent<UIButton>().onClick.Add( new EventDelegate(this, "OnHeroPromote") );

		// 상한 해방하기
		TGUtil.GetChild(transform, "btn_HeroLimitExceeded").GetComponent<UIButton>().onClick.Add( new EventDelegate(this, "OnHeroLimitExceed") );
	}

	void ShowHeroList()
	{
		Hide();
		// The hero select window is opened with two empty ID lists and false.
		TGWndOpenHelper.Instance.ShowHeroSelect(gameObject, new List<long>(), new List<long>(), false);
	}

	void OnHeroList()
	{
		// The On* handlers only start the transition; the matching Show* method runs as its
		// callback.
		TGScreenTransition.Instance.StartTransition(new TGScreenTransition.TransitionCallBack(ShowHeroList), false);
	}

	void ShowHeroPromote()
	{
		Hide();
		TGWndOpenHelper.Instance.ShowHeroPromoteSelect(gameObject);
	}
	
	void OnHeroPromote()
	{
		TGScreenTransition.Instance.StartTransition(new TGScreenTransition.TransitionCallBack(ShowHeroPromote), false);
	}

	void ShowHeroLimitExceed()
	{
		Hide();
		TGWndOpenHelper.Instance.ShowHeroLimitExceedSelect(gameObject);
	}
	
	void OnHeroLimitExceed()
	{
		TGScreenTransition.Instance.StartTransition(new TGScreenTransition.TransitionCallBack(ShowHeroLimitExceed), false);
	}

	public void OnMakeTeam()
	{
		TGScreenTransition.Instance.StartTransition(new TGScreenTransition.TransitionCallBack(ShowMakeTeam), false);	
	}
	
	void ShowMakeTeam()
	{
		Hide();
		TGWndOpenHelper.Instance.ShowMakeTeam(gameObject, TGWndMakeTeam.MakeTemMode.Normal);
	}

	public void Show( GameObject InPrevWindow )
	{
		base.Show();
		Root.SetActive(true);
		Refresh();
	}

	public override void Hide()
	{
		base.Hide();
		TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false);
		Root.SetActive(false);
	}
	
	public override void Restore()
	{
		base.Restore();
		Root.SetActive(true);
		Refresh();
	}

	public void Refresh() 
	{
		// Update Top Menu Resources
		TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIHero"), Localization.Get("UIHero"), string.Empty, TGUITopBar.SubType.Type2, false, false);
	}
}
