/*
 * Lists the towns that offer sub quests as buttons the player picks from. Refresh collects the
 * distinct towns named by sub quests, keeps those whose opening quest has met its condition and
 * that have at least one town quest, then fills a pool of slots cloned from one template with an
 * icon for the current time of day, the name, the quest count and a click handler. Choosing a town
 * saves its index, runs a screen transition, then hides this window and opens the quest list for
 * that town.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TGWndSubQuestSelRegion : TGWndBase
{
	public static TGWndSubQuestSelRegion Instance
	{
		get
		{
			return (TGWndSubQuestSelRegion)TGWndSubQuestSelRegion.s_Instance.Target;
		}
	}

	/// <summary>
	/// The template button is the pool's first slot; clones are parented beside it so they share
	/// its grid, and the root stays hidden until Show.
	/// </summary>
	private void Awake()
	{
		TGWndSubQuestSelRegion.s_Instance.Target = this;
		this.Root = TGUtil.GetChild(base.transform, "root");
		base.gameObject.AddComponent<TGUIArrowController>().ScrollView = TGUtil.GetChild(base.transform, "RegionsRoot").GetComponent<UIScrollView>();
		this.GridRoot = TGUtil.GetChild(base.transform, "GridRoot").GetComponent<UIGrid>();
		this.LblEmpty = TGUtil.GetChild(base.transform, "lbl_Empty").GetComponent<UILabel>();
		this.DefaultObject = TGUtil.GetChild(base.transform, "Wiz_RegionButton");
		this.SlotObject.Add(this.DefaultObject);
		this.Root.SetActive(false);
	}

	public void Show(GameObject InPrevWindow)
	{
		base.Show();
		this.Root.SetActive(true);
		this.Refresh();
	}

	public override void Restore()
	{
		base.Restore();
		this.Root.SetActive(true);
		this.Refresh();
	}

	public override void Hide()
	{
		base.Hide();
		TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false);
		this.Root.SetActive(false);
	}

	private void Refresh()
	{
		TGUITopBar.Instance.UpdateSubBarResources(true, Localization.Get("UISubQuest"), string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false);
		// The set keeps each town once, and quests without a TownIndex (-1) are skipped.
		HashSet<int> townIndices = new HashSet<int>();
		using (Dictionary<int, TGQuest>.Enumerator enumerator = TGEventManager.Instance.SubQuests.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				int townIndex = enumerator.Current.Value.GetInt("TownIndex", -1);
				if (townIndex != -1)
				{
					if (!townIndices.Contains(townIndex))
					{
						townIndices.Add(townIndex);
					}
				}
			}
		}
		List<int> openTowns = new List<int>();
		using (HashSet<int>.Enumerator enumerator2 = townIndices.GetEnumerator())
		{
			while (enumerator2.MoveNext())
			{
				TGTownsTable.Town town = TGTownsTable.Instance.GetTown(enumerator2.Current);
				if (town != null)
				{
					TGQuest quest = TGEventManager.Instance.GetQuest(town.TownOpenQuest.QuestID);
					// A town is listed only if its opening quest exists, has passed the opening
					// condition, and the town has at least one quest.
					if (quest != null && quest.CheckIsBiggerThan(town.TownOpenQuest.QuestCondition) && TGEventManager.Instance.GetTotalTownQuestCount(town.Index) > 0)
					{
						openTowns.Add(enumerator2.Current);
					}
				}
			}
		}
		// The pool only grows: all slots are hidden, then the template is cloned until there is
		// one per town. For example, a pool of 1 with 3 towns clones 2; a later refresh with 2
		// towns leaves the third slot hidden.
		for (int i = 0; i < this.SlotObject.Count; i++)
		{
			this.SlotObject[i].SetActive(false);
		}
		for (int i = this.SlotObject.Count; i < openTowns.Count; i++)
		{
			GameObject slot = UnityEngine.Object.Instantiate<GameObject>(this.DefaultObject);
			slot.transform.parent = this.DefaultObject.transform.parent;
			slot.transform.localScale = Vector3.one;
			this.SlotObject.Add(slot);
		}
		if (openTowns.Count > 0)
		{
			this.LblEmpty.enabled = false;
		}
		else
		{
			this.LblEmpty.enabled = true;
		}
		TGEnvSystem.TimeOfDay timeOfDay = TGEnvSystem.Instance.GetTimeOfDay();
		for (int i = 0; i < openTowns.Count; i++)
		{
			TGTownsTable.Town slotTown = TGTownsTable.Instance.GetTown(openTowns[i]);
			this.SlotObject[i].SetActive(true);
			// The time of day, cast to int, indexes the town's background images, so Imgs must
			// follow the enum's order.
			TGAdvbgsTable.BG bg = TGAdvbgsTable.Instance.GetBG(slotTown.BG.Imgs[(int)timeOfDay]);
			if (bg != null)
			{
				TGUtil.SetTexToUITexture(TGUtil.GetChild(this.SlotObject[i].transform, "sprIcon").GetComponent<UITexture>(), "ADV/ADVbgs/" + bg.IconImg);
			}
			else
			{
				TGUtil.GetChild(this.SlotObject[i].transform, "sprIcon").GetComponent<UITexture>().mainTexture = null;
			}
			TGUtil.GetChild(this.SlotObject[i].transform, "lblName").GetComponent<UILabel>().text = slotTown.NameSID;
			TGUtil.GetChild(this.SlotObject[i].transform, "lblCount").GetComponent<UILabel>().text = TGEventManager.Instance.GetTownQuestCount(slotTown.Index);
			UIButton button = TGUtil.GetChild(this.SlotObject[i].transform, "Button").GetComponent<UIButton>();
			// The town index travels as the delegate's parameter into OnTownSelected, and clearing
			// first keeps one handler on reused slots.
			EventDelegate onSelect = new EventDelegate(this, "OnTownSelected");
			onSelect.parameters[0] = new EventDelegate.Parameter(openTowns[i]);
			button.onClick.Clear();
			button.onClick.Add(onSelect);
		}
		TGUtil.GetChild(base.transform, "ArrowRootLeftUp").SetActive(false);
		// The down-right arrow appears when the towns outnumber the single template slot by more
		// than 4; for example, 6 towns gives 5, so the arrow shows.
		TGUtil.GetChild(base.transform, "ArrowRootRightDown").SetActive(openTowns.Count - 1 > 4);
	}

	private void OnTownSelected(int InTownIndex)
	{
		this.SelectedTownIndex = InTownIndex;
		base.WndSceneTransitionStart(new TGScreenTransition.TransitionCallBack(this.OnShowQuestList));
	}

	/// <summary>
	/// Runs when the transition calls back, after which the quest list opens filtered to the saved
	/// town.
	/// </summary>
	private void OnShowQuestList()
	{
		this.Hide();
		TGWndOpenHelper.Instance.ShowSubQuest(null, false, -1, this.SelectedTownIndex);
	}

	private GameObject Root;

	private UIGrid GridRoot;

	private UILabel LblEmpty;

	private GameObject DefaultObject;

	private List<GameObject> SlotObject = new List<GameObject>();

	private int SelectedTownIndex = -1;

	private static WeakReference s_Instance = new WeakReference(null);
}
