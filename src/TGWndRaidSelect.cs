/*
 * Shows one slot per active raid dungeon under a grid and, when one is picked, hands that dungeon
 * to the raid manager and opens the raid info window. Show and Restore both activate the root and
 * call Refresh, which destroys the earlier slots and builds new ones from the RaidSlot template. A
 * slot's button calls OnRaidSelected, which stores the dungeon index and starts a screen
 * transition; the transition's callback hides this window, sets the manager's DungeonID and opens
 * the info window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists the raid dungeons now open, one slot each with its banner and the time left; picking one
/// makes it the raid's dungeon and opens its raid info window.
/// </summary>
public class TGWndRaidSelect : TGWndBase
{
	public GameObject RaidSlot;

	private GameObject Root;

	private UIGrid GridRoot;

	private GameObject EmptyLabel;

	private List<GameObject> RaidSlots = new List<GameObject>();

	/// <summary>
	/// Holds the picked dungeon from the click until the transition callback reads it; it is -1
	/// until the first pick.
	/// </summary>
	private int SelectedDungeonIndex = -1;

	private static WeakReference s_Instance = new WeakReference(null);

	public static TGWndRaidSelect Instance
	{
		get
		{
			return (TGWndRaidSelect)TGWndRaidSelect.s_Instance.Target;
		}
	}

	private void Awake()
	{
		TGWndRaidSelect.s_Instance.Target = this;
		this.Root = TGUtil.GetChild(base.transform, "root");
		this.EmptyLabel = TGUtil.GetChild(base.transform, "lbl_Empty");
		this.GridRoot = TGUtil.GetChild(base.transform, "GridRoot").GetComponent<UIGrid>();
		this.EmptyLabel.SetActive(false);
		this.Root.SetActive(false);
	}

	public bool IsShow()
	{
		return this.Root.activeSelf;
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

	/// <summary>
	/// Rebuilds the slots: one per open raid dungeon, even when several schedules open the same one.
	/// </summary>
	private void Refresh()
	{
		TGUITopBar.Instance.UpdateSubBarResources(true, "TGWndRaidSelect", "UIWndRaidSelectDesc", string.Empty, TGUITopBar.SubType.Type1, false, false);
		// Destroy takes effect only at the end of the frame, so the old slots are also deactivated
		// and the grid's children detached, leaving only the new slots for Reposition below.
		for (int i = 0; i < this.RaidSlots.Count; i++)
		{
			this.RaidSlots[i].SetActive(false);
			UnityEngine.Object.Destroy(this.RaidSlots[i]);
		}
		this.RaidSlots.Clear();
		this.GridRoot.transform.DetachChildren();

		HashSet<int> shown = new HashSet<int>();
		List<TGEventDungeonManager.EventDungeon> raids = TGEventDungeonManager.Instance.GetActiveEventDungeons(TGEnums.DungeonTypes.Raid);
		for (int i = 0; i < raids.Count; i++)
		{
			if (!shown.Add(raids[i].DungeonIndex))
			{
				continue;
			}
			TGDungeonsTable.Dungeon dungeon = TGDungeonsTable.Instance.GetDungeon(raids[i].DungeonIndex);
			GameObject slot = UnityEngine.Object.Instantiate<GameObject>(this.RaidSlot);
			slot.SetActive(true);
			this.RaidSlots.Add(slot);
			// The button finds OnRaidSelected by its name and passes the dungeon index as its one
			// argument, so renaming that method or changing its parameters breaks every slot.
			EventDelegate eventDelegate = new EventDelegate(this, "OnRaidSelected");
			eventDelegate.parameters[0] = new EventDelegate.Parameter(raids[i].DungeonIndex);
			slot.GetComponentInChildren<UIButton>().onClick.Clear();
			slot.GetComponentInChildren<UIButton>().onClick.Add(eventDelegate);
			TGUtil.GetChild(slot.transform, "Boss").GetComponent<UITexture>().mainTexture = TGLoader.Load("Textures/Dungeon_Banner/" + dungeon.Banner, "tex") as Texture2D;
			TGUtil.GetChild(slot.transform, "lblDungeonName").GetComponent<UILabel>().text = dungeon.NameSID;
			// Time left is the end time less now: with an EndTime of 5000 and a CurTime of 3800,
			// GetRemainTime gets 1200.
			TGUtil.GetChild(slot.transform, "lblRemainTime").GetComponent<UILabel>().text = TGGlobal.GetRemainTime(raids[i].EndTime - TGUtil.CurTime());
			// Setting parent keeps the world scale, so the local scale is set back to one to match
			// the grid.
			slot.transform.parent = this.GridRoot.transform;
			slot.transform.localScale = Vector3.one;
		}
		this.EmptyLabel.SetActive(this.RaidSlots.Count == 0);
		this.GridRoot.Reposition();
	}

	public void OnRaidSelected(int dungeonIndex)
	{
		this.SelectedDungeonIndex = dungeonIndex;
		base.WndSceneTransitionStart(new TGScreenTransition.TransitionCallBack(this.OnRaidSelectedCallback));
	}

	private void OnRaidSelectedCallback()
	{
		this.Hide();
		TGRaidManager.Instance.DungeonID = this.SelectedDungeonIndex;
		TGWndOpenHelper.Instance.ShowRaidInfo();
	}
}
