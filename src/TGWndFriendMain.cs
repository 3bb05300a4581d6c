/*
 * Runs a friend hub window whose three buttons each start a screen transition that hides it and
 * opens the follow, follower or recommendation friend window. Show issues the follower and
 * recommended-follow requests and then redraws. Restore only redraws, from the user manager's
 * current counts. Awake has to run first, since it finds every child object the other methods use.
 */
using UnityEngine;

public class TGWndFriendMain : TGWndBase
{
	/// <summary>
	/// Held weakly so the static Instance does not keep the window alive. It is set only in Awake.
	/// </summary>
	private static System.WeakReference	s_Instance	= new System.WeakReference(null);

	private UIButton	btn_Follow;
	private UIButton	btn_Follower;
	private UIButton	btn_Friendsearch;

	private UILabel		lblFollowCnt;
	private UILabel		lblFollowerCnt;

	public static TGWndFriendMain Instance		{ get { return	(TGWndFriendMain)s_Instance.Target; } }

	public GameObject Root;

	void	Awake()
	{
		s_Instance.Target = this;

		Root				= TGUtil.GetChild(transform, "root");
		
		btn_Follow			= TGUtil.GetChild(transform, "btn_Follow").GetComponent<UIButton>();
		// The handler is bound by method name, so renaming OnFriendFollow would silently break the
		// click.
		btn_Follow.onClick.Add(new EventDelegate(this, "OnFriendFollow"));

		btn_Follower		= TGUtil.GetChild(transform, "btn_Follower").GetComponent<UIButton>();
		btn_Follower.onClick.Add(new EventDelegate(this, "OnFriendFollower"));

		btn_Friendsearch	= TGUtil.GetChild(transform, "btn_Friendsearch").GetComponent<UIButton>();
		btn_Friendsearch.onClick.Add(new EventDelegate(this, "OnFriendSearch"));

		// Both buttons use the same child name, so each search is scoped to its own button.
		lblFollowCnt		= TGUtil.GetChild(btn_Follow.transform, "lbl_Text (2)").GetComponent<UILabel>();
		lblFollowerCnt		= TGUtil.GetChild(btn_Follower.transform, "lbl_Text (2)").GetComponent<UILabel>();

		lblFollowCnt.text = string.Empty;
		lblFollowerCnt.text = string.Empty;
	}

	public void OnFriendFollow()
	{
		TGScreenTransition.Instance.StartTransition(
			delegate()
		{
			// The swap runs inside the transition callback, not at click time.
			Hide();

			TGWndOpenHelper.Instance.ShowFriend(TGUIWndFriendMgr.FriendWndType.WndFollow);
		}, false, false
			);
	}

	public void OnFriendFollower()
	{
		TGScreenTransition.Instance.StartTransition(
			delegate()
		{
			Hide();

			TGWndOpenHelper.Instance.ShowFriend(TGUIWndFriendMgr.FriendWndType.WndFollower);
		}, false, false
			);
	}

	public void OnFriendSearch()
	{
		TGScreenTransition.Instance.StartTransition(
			delegate()
		{
			Hide();

			TGWndOpenHelper.Instance.ShowFriend(TGUIWndFriendMgr.FriendWndType.WndFriendRecommend);
		}, false, false
			);
	}

	public void Show()
	{
		base.Show();

		Root.SetActive(true);

		TGUserManager.Instance.ReqOnGetFollowers(null);
		TGUserManager.Instance.ReqOnGetRecommenedFollows(null);

		Refresh();
	}

	public override	void Hide()
	{
		// Turns the sub bar off with empty texts before the root is deactivated.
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
		TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UIFriendTitle"), Localization.Get("UIFriendTitle"), string.Empty, TGUITopBar.SubType.Type2, false, false);

		int iFollowCnt = 0, iFollowerCnt = 0;
		TGUserManager.Instance.UpdateFollowFollowerCnt(out iFollowCnt, out iFollowerCnt);

		// Shows the current count against the master limit, for example 3 and 50 give "3 / 50".
		lblFollowCnt.text = iFollowCnt.ToString() + " / " + TGMasterInfos.Instance.MaxFollowCount;
		lblFollowerCnt.text = iFollowerCnt.ToString() + " / " + TGMasterInfos.Instance.MaxFollowerCount;
	}
}
