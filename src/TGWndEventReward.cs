/*
 * Builds and drives the login-reward popups for three kinds of login event (Start, Daily and
 * Event), using the reward tables in TGLoginReward. Awake registers the weak singleton and fills
 * all three popups once through InitReward, and Show or Refresh later makes one of them visible
 * with a vertical grow tween. When a reward is claimed, OnClickAnimation stamps the day's GetImg,
 * then ShowGetItem runs on a timer and opens the received-item window. LoginProcedure then waits
 * for that window to close before handing control back to TGUIHome.LoginRewardProcedure. The
 * rewardtype and Reward fields carry the chosen event between these calls, so OnClickAnimation
 * must run before ShowGetItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGWndEventReward : TGWndBase
{
	public GameObject SecLoginPopup;

	public GameObject AttendanceLoginPopup;

	public GameObject EventLoginPopup;

	/// <summary>
	/// Set once OnNext has sent a reward request, so later OnNext calls do nothing; it is never
	/// cleared here.
	/// </summary>
	public bool IsRewaded;

	private GameObject root;

	private TGEnums.LoginEventType rewardtype = TGEnums.LoginEventType.Daily;

	private TGLoginReward.LoginReward Reward;

	/// <summary>
	/// Weak reference, so Instance returns null once the window object has been collected rather
	/// than keeping it alive.
	/// </summary>
	private static WeakReference s_Instance = new WeakReference(null);

	public static TGWndEventReward Instance
	{
		get
		{
			return (TGWndEventReward)TGWndEventReward.s_Instance.Target;
		}
	}

	private void Awake()
	{
		TGWndEventReward.s_Instance.Target = this;
		this.root = TGUtil.GetChild(base.transform, "root");
		this.InitReward();
	}

	/// <summary>
	/// Fills all three popups from the current reward state; the Daily and Event sections work out
	/// which slot is which from the last character of each slot's name.
	/// </summary>
	private void InitReward()
	{
		TGLoginReward.LoginReward loginReward = TGLoginReward.Instance.LoginRewards.Find((TGLoginReward.LoginReward i) => i.Type == TGEnums.LoginEventType.Start);
		if (loginReward != null)
		{
			TGUtil.GetChild(this.SecLoginPopup.transform, "GetImg").gameObject.SetActive(false);
			TGLoginReward.LoginRewardTable loginRewardTable = TGLoginReward.Instance.LoginRewardsDict[TGEnums.LoginEventType.Start];
			// The Start popup shows the reward at index GetRewardDay(Reward), the entry after the
			// highest marked day (0b011 gives 2, the third reward); the bound check keeps that
			// index inside the table.
			if (loginRewardTable != null && TGWndEventReward.GetRewardDay(loginReward.Reward) < loginRewardTable.Rewards.Count)
			{
				int rewardDay = TGWndEventReward.GetRewardDay(loginReward.Reward);
				int iD = loginRewardTable.Rewards[rewardDay].Value;
				string text = string.Empty;
				if (loginRewardTable.Rewards[rewardDay].RewardType == TGEnums.LoginRewardType.Char)
				{
					TGCharsTable.Character character = TGCharsTable.Instance.GetCharacter(iD);
					text = TGCharprefabsTable.Instance.GetCharPrefab(character.CharPrefab).IconSquare;
					TGUtil.GetChild(this.SecLoginPopup.transform, "lblStat").GetComponent<UILabel>().text = Localization.Get(character.NameSID);
					TGUtil.GetChild(this.SecLoginPopup.transform, "sprRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(character.Rarity);
					TGUtil.GetChild(this.SecLoginPopup.transform, "texIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCharacterIconTexture(text);
					this.SetHeroSize(TGUtil.GetChild(this.SecLoginPopup.transform, "texIcon").GetComponent<UITexture>());
				}
				else
				{
					TGItemsTable.Item item = TGItemsTable.Instance.m_Items.Find((TGItemsTable.Item i) => i.Index == iD);
					text = item.Icon;
					TGUtil.GetChild(this.SecLoginPopup.transform, "lblStat").GetComponent<UILabel>().text = Localization.Get(item.NameSID);
					TGUtil.GetChild(this.SecLoginPopup.transform, "sprRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(item.Rarity);
					TGUtil.GetChild(this.SecLoginPopup.transform, "texIcon").GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(text);
					this.SetItemSize(TGUtil.GetChild(this.SecLoginPopup.transform, "texIcon").GetComponent<UITexture>());
				}
				// The count label reads "x" followed by the amount, for example "x5".
				TGUtil.GetChild(this.SecLoginPopup.transform, "lblOwner").GetComponent<UILabel>().text = "x" + loginRewardTable.Rewards[rewardDay].Count;
			}
		}
		TGLoginReward.LoginReward loginReward2 = TGLoginReward.Instance.LoginRewards.Find((TGLoginReward.LoginReward i) => i.Type == TGEnums.LoginEventType.Daily);
		if (loginReward2 != null)
		{
			TGLoginReward.LoginRewardTable loginRewardTable2 = TGLoginReward.Instance.LoginRewardsDict[TGEnums.LoginEventType.Daily];
			if (loginRewardTable2 != null)
			{
				List<GameObject> children = TGUtil.GetChildren(this.AttendanceLoginPopup.transform, "GetImg");
				for (int i = 0; i < children.Count; i++)
				{
					// The parent of each GetImg is a day slot whose name ends in its day digit,
					// for example "ItemBox3" gives 3; only the final character is read, so this
					// supports days 1 to 9.
					int day = int.Parse(children[i].transform.parent.name.Substring(children[i].transform.parent.name.Length - 1));
					// Every day up to the highest set bit shows as claimed: a Reward of 0b101
					// gives 3, so days 1, 2 and 3 show their GetImg.
					children[i].SetActive(TGWndEventReward.GetRewardDay(loginReward2.Reward) >= day);
				}
				List<GameObject> children2 = TGUtil.GetChildren(this.AttendanceLoginPopup.transform, "texIcon");
				for (int j = 0; j < children2.Count; j++)
				{
					// The texIcon sits two levels below the day slot, so its grandparent's name
					// supplies the day.
					int day = int.Parse(children2[j].transform.parent.parent.name.Substring(children2[j].transform.parent.parent.name.Length - 1));
					// Days are 1-based while the table is 0-based, so day 1 reads Rewards[0].
					int iD2 = loginRewardTable2.Rewards[day - 1].Value;
					string text2 = string.Empty;
					if (loginRewardTable2.Rewards[day - 1].RewardType == TGEnums.LoginRewardType.Char)
					{
						TGCharsTable.Character character2 = TGCharsTable.Instance.GetCharacter(iD2);
						text2 = TGCharprefabsTable.Instance.GetCharPrefab(character2.CharPrefab).IconSquare;
						TGUtil.GetChild(children2[j].transform.parent.parent, "lblStat").GetComponent<UILabel>().text = Localization.Get(character2.NameSID);
						TGUtil.GetChild(children2[j].transform.parent.parent, "sprRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(character2.Rarity);
						children2[j].GetComponent<UITexture>().mainTexture = TGUtil.GetCharacterIconTexture(text2);
						this.SetHeroSize(children2[j].GetComponent<UITexture>());
					}
					else
					{
						TGItemsTable.Item item2 = TGItemsTable.Instance.m_Items.Find((TGItemsTable.Item i) => i.Index == iD2);
						text2 = item2.Icon;
						TGUtil.GetChild(children2[j].transform.parent.parent, "lblStat").GetComponent<UILabel>().text = Localization.Get(item2.NameSID);
						TGUtil.GetChild(children2[j].transform.parent.parent, "sprRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(item2.Rarity);
						children2[j].GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(text2);
						this.SetItemSize(children2[j].GetComponent<UITexture>());
					}
					TGUtil.GetChild(children2[j].transform.parent.parent, "Label").GetComponent<UILabel>().text = string.Format("{0} {1}", day, Localization.Get("Day"));
				}
				List<GameObject> children3 = TGUtil.GetChildren(this.AttendanceLoginPopup.transform, "lblOwner");
				for (int k = 0; k < children3.Count; k++)
				{
					// The lblOwner sits three levels below the day slot, so its
					// great-grandparent's name supplies the day.
					int day = int.Parse(children3[k].transform.parent.parent.parent.name.Substring(children3[k].transform.parent.parent.parent.name.Length - 1));
					int count = loginRewardTable2.Rewards[day - 1].Count;
					children3[k].GetComponent<UILabel>().text = "x" + count;
				}
			}
		}
		TGLoginReward.LoginReward loginReward3 = TGLoginReward.Instance.LoginRewards.Find((TGLoginReward.LoginReward i) => i.Type == TGEnums.LoginEventType.Event);
		if (loginReward3 != null)
		{
			TGLoginReward.LoginRewardTable loginRewardTable3 = TGLoginReward.Instance.LoginRewardsDict[TGEnums.LoginEventType.Event];
			if (loginRewardTable3 != null)
			{
				List<GameObject> children4 = TGUtil.GetChildren(this.EventLoginPopup.transform, "GetImg");
				for (int l = 0; l < children4.Count; l++)
				{
					int day = int.Parse(children4[l].transform.parent.name.Substring(children4[l].transform.parent.name.Length - 1));
					children4[l].SetActive(TGWndEventReward.GetRewardDay(loginReward3.Reward) >= day);
				}
				List<GameObject> children5 = TGUtil.GetChildren(this.EventLoginPopup.transform, "texIcon");
				for (int m = 0; m < children5.Count; m++)
				{
					int day = int.Parse(children5[m].transform.parent.parent.name.Substring(children5[m].transform.parent.parent.name.Length - 1));
					int iD3 = loginRewardTable3.Rewards[day - 1].Value;
					string text3 = string.Empty;
					if (loginRewardTable3.Rewards[day - 1].RewardType == TGEnums.LoginRewardType.Char)
					{
						TGCharsTable.Character character3 = TGCharsTable.Instance.GetCharacter(iD3);
						text3 = TGCharprefabsTable.Instance.GetCharPrefab(character3.CharPrefab).IconSquare;
						TGUtil.GetChild(children5[m].transform.parent.parent, "lblStat").GetComponent<UILabel>().text = Localization.Get(character3.NameSID);
						TGUtil.GetChild(children5[m].transform.parent.parent, "sprRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(character3.Rarity);
						children5[m].GetComponent<UITexture>().mainTexture = TGUtil.GetCharacterIconTexture(text3);
						this.SetHeroSize(children5[m].GetComponent<UITexture>());
					}
					else
					{
						TGItemsTable.Item item3 = TGItemsTable.Instance.m_Items.Find((TGItemsTable.Item j) => j.Index == iD3);
						text3 = item3.Icon;
						TGUtil.GetChild(children5[m].transform.parent.parent, "lblStat").GetComponent<UILabel>().text = Localization.Get(item3.NameSID);
						TGUtil.GetChild(children5[m].transform.parent.parent, "sprRank").GetComponent<UISprite>().spriteName = TGUtil.GetRankIcon(item3.Rarity);
						children5[m].GetComponent<UITexture>().mainTexture = TGUtil.GetCommonItemIconTexture(text3);
						this.SetItemSize(children5[m].GetComponent<UITexture>());
					}
					TGUtil.GetChild(children5[m].transform.parent.parent, "Label").GetComponent<UILabel>().text = string.Format("{0} {1}", day, Localization.Get("Day"));
				}
				List<GameObject> children6 = TGUtil.GetChildren(this.EventLoginPopup.transform, "lblOwner");
				for (int n = 0; n < children6.Count; n++)
				{
					int day = int.Parse(children6[n].transform.parent.parent.parent.name.Substring(children6[n].transform.parent.parent.parent.name.Length - 1));
					int count2 = loginRewardTable3.Rewards[day - 1].Count;
					children6[n].GetComponent<UILabel>().text = "x" + count2;
				}
				UILabel periodLabel = TGUtil.GetChild(this.EventLoginPopup.transform, "term1").GetComponent<UILabel>();
				// The event period label joins the start and end values with "~".
				periodLabel.text = loginRewardTable3.Period.M_Start.ToString() + "~" + loginRewardTable3.Period.End.ToString();
			}
		}
	}

	/// <summary>
	/// Character icons are drawn at 170x170 and item icons at 140x140 (SetItemSize).
	/// </summary>
	private void SetHeroSize(UITexture texture)
	{
		texture.width = 170;
		texture.height = 170;
	}

	private void SetItemSize(UITexture texture)
	{
		texture.width = 140;
		texture.height = 140;
	}

	/// <summary>
	/// Stores the event type so that later Refresh, ShowGetItem and OnNext calls act on the same
	/// popup.
	/// </summary>
	public void Show(TGEnums.LoginEventType type)
	{
		this.rewardtype = type;
		this.root.SetActive(true);
		this.Refresh();
	}

	public void Refresh()
	{
		switch (this.rewardtype)
		{
		case TGEnums.LoginEventType.Start:
			this.SecLoginPopup.SetActive(true);
			this.AttendanceLoginPopup.SetActive(false);
			this.EventLoginPopup.SetActive(false);
			// The chosen popup starts with zero Y scale, and RefreshAnimation then grows it to
			// full size, so it opens vertically.
			this.SecLoginPopup.transform.localScale = new Vector3(1f, 0f, 1f);
			base.StartCoroutine(this.RefreshAnimation(this.SecLoginPopup));
			break;
		case TGEnums.LoginEventType.Daily:
			this.SecLoginPopup.SetActive(false);
			this.AttendanceLoginPopup.SetActive(true);
			this.EventLoginPopup.SetActive(false);
			this.AttendanceLoginPopup.transform.localScale = new Vector3(1f, 0f, 1f);
			base.StartCoroutine(this.RefreshAnimation(this.AttendanceLoginPopup));
			break;
		case TGEnums.LoginEventType.Event:
			this.SecLoginPopup.SetActive(false);
			this.AttendanceLoginPopup.SetActive(false);
			this.EventLoginPopup.SetActive(true);
			this.EventLoginPopup.transform.localScale = new Vector3(1f, 0f, 1f);
			base.StartCoroutine(this.RefreshAnimation(this.EventLoginPopup));
			break;
		}
	}

	private IEnumerator RefreshAnimation(GameObject obj)
	{
		// Waits 0.1s before starting the 0.2s tween to unit scale.
		yield return TGUtil.GetWaitForSeconds(0.1f);
		TweenScale.Begin(obj, 0.2f, Vector3.one);
		yield break;
	}

	public void OnForceNext(TGEnums.LoginEventType type)
	{
		TGEnums.LoginEventType loginEventType = type;
		switch (loginEventType)
		{
		case TGEnums.LoginEventType.Start:
			this.SecLoginPopup.SetActive(false);
			break;
		case TGEnums.LoginEventType.Daily:
			this.AttendanceLoginPopup.SetActive(false);
			break;
		case TGEnums.LoginEventType.Event:
			// Event has no popup toggle of its own here; it clears the whole window through the
			// base Clear instead.
			this.Clear();
			break;
		}
	}

	public void OnClickAnimation(TGEnums.LoginEventType type)
	{
		this.rewardtype = type;
		// Caches the matching reward for ShowGetItem; if no reward of this type exists, the window
		// clears and nothing is shown.
		this.Reward = TGLoginReward.Instance.LoginRewards.Find((TGLoginReward.LoginReward i) => i.Type == type);
		GameObject gameObject = null;
		if (this.Reward == null)
		{
			this.Clear();
			return;
		}
		switch (type)
		{
		case TGEnums.LoginEventType.Start:
			gameObject = TGUtil.GetChild(base.transform, "SecLoggingPOPUP", "GetImg").gameObject;
			this.ClearAnimation(gameObject);
			break;
		case TGEnums.LoginEventType.Daily:
		{
			// The slot is found as "ItemBox" followed by the reward day, for example "ItemBox3"; a
			// missing slot clears the window rather than playing an animation.
			GameObject child = TGUtil.GetChild(base.transform, "AttendancePOPUP", string.Format("ItemBox{0}", TGWndEventReward.GetRewardDay(this.Reward.Reward)));
			if (child == null)
			{
				this.Clear();
				return;
			}
			gameObject = TGUtil.GetChild(child.transform, "GetImg").gameObject;
			this.ClearAnimation(gameObject);
			break;
		}
		case TGEnums.LoginEventType.Event:
		{
			GameObject child2 = TGUtil.GetChild(base.transform, "EventLoggingPOPUP", string.Format("ItemBox{0}", TGWndEventReward.GetRewardDay(this.Reward.Reward)));
			if (child2 == null)
			{
				this.Clear();
				return;
			}
			gameObject = TGUtil.GetChild(child2.transform, "GetImg").gameObject;
			this.ClearAnimation(gameObject);
			break;
		}
		}
	}

	private void ClearAnimation(GameObject obj)
	{
		// The stamp starts at 5x scale and shrinks to 1x over 0.3s.
		obj.transform.localScale = new Vector3(5f, 5f, 5f);
		obj.SetActive(true);
		TweenScale.Begin(obj, 0.3f, new Vector3(1f, 1f, 1f));
		// ShowGetItem is invoked by name after the same 0.3s, so the item window opens just as the
		// stamp lands.
		base.Invoke("ShowGetItem", 0.3f);
	}

	private void ShowGetItem()
	{
		TGLoginReward.LoginRewardTable loginRewardTable = TGLoginReward.Instance.LoginRewardsDict[this.rewardtype];
		if (loginRewardTable == null)
		{
			return;
		}
		// Uses the Reward cached by OnClickAnimation; this index points at the highest marked day
		// itself (0b100 gives 3, index 2), while the Start popup showed the following entry.
		TGLoginReward.LoginRewardTable.sReward sReward = loginRewardTable.Rewards[TGWndEventReward.GetRewardDay(this.Reward.Reward) - 1];
		if (sReward != null)
		{
			int num = 0;
			if (sReward.RewardType == TGEnums.LoginRewardType.Char)
			{
				num = sReward.Value;
				TGWndOpenHelper.Instance.ShowGetItem(num, sReward.Count, "UITextGetHero", true, false, -1L, true);
				base.StartCoroutine(this.LoginProcedure());
			}
			else
			{
				switch (sReward.RewardType)
				{
				case TGEnums.LoginRewardType.Item:
					num = sReward.Value;
					break;
				case TGEnums.LoginRewardType.Gold:
					// Gold, GodStone and SuperGodStone rewards show fixed item indices instead of
					// the table's Value; Item uses Value directly.
					num = TGGlobal.CroneIndex;
					break;
				case TGEnums.LoginRewardType.GodStone:
					num = 4;
					break;
				case TGEnums.LoginRewardType.SuperGodStone:
					num = 3;
					break;
				}
				TGWndOpenHelper.Instance.ShowGetItem(num, sReward.Count, "UITextGetItem", false, false, -1L, true);
				base.StartCoroutine(this.LoginProcedure());
			}
		}
		else
		{
			TGUIHome.Instance.StartCoroutine(TGUIHome.Instance.LoginRewardProcedure());
		}
	}

	/// <summary>
	/// Returns the bit length of a non-negative mask, that is, the position of its highest set bit
	/// counted from 1. For example, 0 gives 0, 1 gives 1, 0b100 gives 3 and 0b111 gives 3.
	/// </summary>
	public static int GetRewardDay(int binaryday)
	{
		int mask = binaryday;
		int day = 0;
		while (mask != 0)
		{
			// Each shift drops one bit, so the loop runs once per bit up to the highest set one.
			mask >>= 1;
			day++;
		}
		return day;
	}

	private IEnumerator LoginProcedure()
	{
		// Polls every frame until the get-item window exists, has finished animating and is no
		// longer shown, so the next login step never overlaps it.
		while (!(TGUIWndGetItem.Instance != null) || !TGUIWndGetItem.Instance.IsAnimFinished || TGUIWndGetItem.Instance.IsShow())
		{
			yield return TGUtil.WaitForEndOfFrame;
		}
		TGUIHome.Instance.StartCoroutine(TGUIHome.Instance.LoginRewardProcedure());
		yield break;
	}

	public void OnNext()
	{
		if (this.IsRewaded)
		{
			return;
		}
		this.IsRewaded = true;
		// Only one of the Start, Daily and Event network calls is made, chosen by the type stored
		// from Show or OnClickAnimation.
		switch (this.rewardtype)
		{
		case TGEnums.LoginEventType.Start:
			TGUIHome.Instance.OnNetSecReward();
			break;
		case TGEnums.LoginEventType.Daily:
			TGUIHome.Instance.OnNetDailyReward();
			break;
		case TGEnums.LoginEventType.Event:
			TGUIHome.Instance.OnNetEventReward();
			break;
		}
	}

	public bool isShow()
	{
		// True only while this component is active and enabled and its root is active.
		return base.isActiveAndEnabled && this.root.activeSelf;
	}
}
