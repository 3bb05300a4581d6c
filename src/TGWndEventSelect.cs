/*
 * Lists the currently active event dungeons as slots in a grid and updates each slot's remaining
 * time every second. Refresh destroys the old slots and rebuilds them through ResetDungeons, which
 * also restarts the timer coroutine. Each slot's button carries its dungeon index as the first
 * parameter of its one click delegate; TimeUpdateRoutine reads the index back from there to look
 * up the end time. Choosing a slot starts a screen transition, and its callback stores the index
 * in DungeonID and opens the detail window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class TGWndEventSelect : TGWndBase
{
	public GameObject EventSlot;

	private GameObject Root;

	private UIGrid GridRoot;

	private GameObject EmptyLabel;

	private List<GameObject> EventSlots = new List<GameObject>();

	/// <summary>
	/// Holds the dungeon chosen in OnEventSelected until the transition callback copies it into
	/// DungeonID; it is -1 before any choice.
	/// </summary>
	private int SelectedDungeonIndex = -1;

	private static WeakReference s_Instance = new WeakReference(null);

	public static TGWndEventSelect Instance
	{
		get
		{
			return (TGWndEventSelect)TGWndEventSelect.s_Instance.Target;
		}
	}

	private void Awake()
	{
		TGWndEventSelect.s_Instance.Target = this;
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

	private void Refresh()
	{
		TGUITopBar.Instance.UpdateSubBarResources(true, "TGWndEventSelect", "UIWndEventSelectDesc", string.Empty, TGUITopBar.SubType.Type1, false, false);
		for (int i = 0; i < this.EventSlots.Count; i++)
		{
			this.EventSlots[i].SetActive(false);
			// Destroy takes effect at the end of the frame, so the slots are also deactivated here
			// at once.
			UnityEngine.Object.Destroy(this.EventSlots[i]);
		}
		this.EventSlots.Clear();
		// Detaching removes the old slots from the grid before it is destroyed, so Reposition
		// below lays out only the new slots.
		this.GridRoot.transform.DetachChildren();
		this.ResetDungeons();
	}

	private void ResetDungeons()
	{
		// Stopping by name only stops a coroutine that was started by name, which is why both
		// calls use the string form; this keeps a single timer loop running.
		base.StopCoroutine("TimeUpdateRoutine");
		base.StartCoroutine("TimeUpdateRoutine");
		// Tracks dungeon indices already added, so a dungeon returned more than once gets only one
		// slot.
		HashSet<int> hashSet = new HashSet<int>();
		List<TGEventDungeonManager.EventDungeon> activeEventDungeons = TGEventDungeonManager.Instance.GetActiveEventDungeons(TGEnums.DungeonTypes.Event);
		for (int i = 0; i < activeEventDungeons.Count; i++)
		{
			if (!hashSet.Contains(activeEventDungeons[i].DungeonIndex))
			{
				hashSet.Add(activeEventDungeons[i].DungeonIndex);
				TGDungeonsTable.Dungeon dungeon = TGDungeonsTable.Instance.GetDungeon(activeEventDungeons[i].DungeonIndex);
				TGDungeonscheduleTable.Schedule schedule = TGDungeonscheduleTable.Instance.GetSchedule(activeEventDungeons[i].RelScheduleIndex);
				GameObject gameObject = null;
				gameObject = UnityEngine.Object.Instantiate<GameObject>(this.EventSlot);
				this.EventSlots.Add(gameObject);
				EventDelegate eventDelegate = new EventDelegate(this, "OnEventSelected");
				// TimeUpdateRoutine depends on this being parameter 0 of the only delegate, which
				// is why onClick is cleared first.
				eventDelegate.parameters[0] = new EventDelegate.Parameter(activeEventDungeons[i].DungeonIndex);
				gameObject.GetComponentInChildren<UIButton>().onClick.Clear();
				gameObject.GetComponentInChildren<UIButton>().onClick.Add(eventDelegate);
				// A missing schedule, or one with the Event SID, gets the event label; any SID
				// that is not Event, Daily or Monthly gets the time-attack label.
				if (schedule == null || schedule.DungeonSID == TGEnums.DungeonSID.Event.ToString())
				{
					TGUtil.GetChild(gameObject.transform, "FlagText").GetComponent<UILabel>().text = "UIEventDungeon";
				}
				else if (schedule.DungeonSID == TGEnums.DungeonSID.Daily.ToString())
				{
					TGUtil.GetChild(gameObject.transform, "FlagText").GetComponent<UILabel>().text = "UIDayBattle";
				}
				else if (schedule.DungeonSID == TGEnums.DungeonSID.Monthly.ToString())
				{
					TGUtil.GetChild(gameObject.transform, "FlagText").GetComponent<UILabel>().text = "UIMonBattle";
				}
				else
				{
					TGUtil.GetChild(gameObject.transform, "FlagText").GetComponent<UILabel>().text = "UITimeAttack";
				}
				TGUtil.GetChild(gameObject.transform, "Boss").GetComponent<UITexture>().mainTexture = TGLoader.Load("Textures/Dungeon_Banner/" + TGDungeonsTable.Instance.GetDungeon(activeEventDungeons[i].DungeonIndex).Banner, "tex") as Texture2D;
				TGUtil.GetChild(gameObject.transform, "lblDungeonName").GetComponent<UILabel>().text = TGDungeonsTable.Instance.GetDungeon(activeEventDungeons[i].DungeonIndex).NameSID;
				TGUtil.GetChild(gameObject.transform, "lblDungeonName (1)").GetComponent<UILabel>().text = TGDungeonsTable.Instance.GetDungeon(activeEventDungeons[i].DungeonIndex).NameSID;
				// The first time label is set here; TimeUpdateRoutine then refreshes it every
				// second.
				TimeSpan timeSpan = activeEventDungeons[i].EndTime - TGUtil.CurTime();
				TGUtil.GetChild(gameObject.transform, "lblRemainTime").GetComponent<UILabel>().text = TGGlobal.GetRemainTime(timeSpan);
				gameObject.transform.parent = this.GridRoot.transform;
				gameObject.transform.localScale = Vector3.one;
			}
		}
		this.GridRoot.Reposition();
	}

	public void OnEventSelected(int dungeonIndex)
	{
		this.SelectedDungeonIndex = dungeonIndex;
		base.WndSceneTransitionStart(new TGScreenTransition.TransitionCallBack(this.OnEventSelectedCallback));
	}

	private void OnEventSelectedCallback()
	{
		this.Hide();
		// DungeonID is set before the detail window opens, so that window can read the chosen
		// dungeon from it.
		this.DungeonID = this.SelectedDungeonIndex;
		TGWndOpenHelper.Instance.ShowEventSelectDetail(base.gameObject);
	}

	public int DungeonID;

	private void OnRecvEventDungeons(bool success, JsonData Recv)
	{
		if (success)
		{
			this.ResetDungeons();
		}
	}

	private IEnumerator TimeUpdateRoutine()
	{
		for (;;)
		{
			bool hasRemovedSlot = false;
			// Walks backward so that RemoveAt does not shift slots that have not yet been visited.
			for (int i = this.EventSlots.Count - 1; i >= 0; i--)
			{
				int dungeonIndex = (int)this.EventSlots[i].GetComponentInChildren<UIButton>().onClick[0].parameters[0].value;
				TGEventDungeonManager.EventDungeon eventDungeon = TGEventDungeonManager.Instance.GetEventDungeon(dungeonIndex);
				TimeSpan remainTime = eventDungeon.EndTime - TGUtil.CurTime();
				TGUtil.GetChild(this.EventSlots[i].transform, "lblRemainTime").GetComponent<UILabel>().text = TGGlobal.GetRemainTime(remainTime);
				// A slot whose end time has passed is destroyed and dropped from the list, and the
				// grid is laid out again after the pass.
				if (remainTime.Ticks < 0L)
				{
					UnityEngine.Object.Destroy(this.EventSlots[i]);
					this.EventSlots.RemoveAt(i);
					hasRemovedSlot = true;
				}
			}
			if (hasRemovedSlot)
			{
				this.GridRoot.Reposition();
			}
			yield return TGUtil.GetWaitForSeconds(1f);
		}
	}
}
