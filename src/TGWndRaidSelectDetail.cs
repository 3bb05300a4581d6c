/*
 * Shows the stages of the raid manager's current dungeon in one reused widget of five difficulty
 * slots and, when one is picked, makes it the raid's stage and opens the raid info window. Show
 * and Restore activate the root and call Refresh. Each visible slot's button calls OnRaidSelected
 * with its stage index, which is kept in StageID until the screen transition's callback hides this
 * window, sets the stage and saves a difficulty number in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The stages of the chosen raid dungeon, one slot per difficulty; picking one makes it the raid's
/// stage, remembers its difficulty for the dungeon and opens the raid info window.
/// </summary>
public class TGWndRaidSelectDetail : TGWndBase
{
	public GameObject RaidSlot;
	private GameObject Root;
	/// <summary>
	/// Made from RaidSlot on the first Refresh that finds stages and reused after that, so each
	/// slot's handlers must be replaced rather than added.
	/// </summary>
	private GameObject raidWidget = null;

	private int StageID;

	private static System.WeakReference s_Instance = new System.WeakReference(null);

	public static TGWndRaidSelectDetail Instance
	{
		get { return (TGWndRaidSelectDetail)TGWndRaidSelectDetail.s_Instance.Target; }
	}

	private void Awake()
	{
		s_Instance.Target = this;
		Root = TGUtil.GetChild(this.transform, "root");
		Root.SetActive(false);
	}

	public bool IsShow()
	{
		return Root.activeSelf;
	}

	public void Show(GameObject InPrevWindow)
	{
		base.Show();
		Root.SetActive(true);
		Refresh();
	}

	public override void Restore()
	{
		base.Restore();
		Root.SetActive(true);
		Refresh();
	}

	public override void Hide()
	{
		base.Hide();
		TGUITopBar.Instance.UpdateSubBarResources(false, "", "", "", TGUITopBar.SubType.Type1, false, false);
		Root.SetActive(false);
	}

	/// <summary>
	/// The slots easy to legend take the dungeon's stages in list order; slots without a stage stay
	/// hidden.
	/// </summary>
	private void Refresh()
	{
		TGUITopBar.Instance.UpdateSubBarResources(true, "TGWndRaidSelectDetail", "UIWndRaidSelectDetailDesc", "", TGUITopBar.SubType.Type1, false, false);

		List<TGStagesTable.Stage> stageList = TGStagesTable.Instance.GetStages(TGRaidManager.Instance.DungeonID, TGEnums.DungeonDifficulty.All);
		// A null or empty list shows the empty label and returns before any widget is made or
		// changed.
		bool empty = stageList == null || stageList.Count == 0;
		TGUtil.GetChild(this.transform, "lbl_Empty").SetActive(empty);
		if (empty)
		{
			return;
		}

		if (raidWidget == null)
		{
			raidWidget = GameObject.Instantiate(RaidSlot);
		}
		// Setting parent keeps the world position and scale, so both are reset to put the widget
		// at the origin of RaidRoot.
		raidWidget.transform.parent = TGUtil.GetChild(Root.transform, "RaidRoot").transform;
		raidWidget.transform.localPosition = Vector3.zero;
		raidWidget.transform.localScale = Vector3.one;

		string[] slotNames = { "easy", "normal", "hard", "abyss", "legend" };
		for (int i = 0; i < slotNames.Length; i++)
		{
			GameObject slot = TGUtil.GetChild(raidWidget.transform, slotNames[i]);
			// With three stages, easy, normal and hard are filled while abyss and legend are
			// hidden; stages past the fifth get no slot.
			slot.SetActive(i < stageList.Count);
			if (i < stageList.Count)
			{
				SetRaidStep(slot, stageList[i]);
			}
		}
	}

	private void SetRaidStep(GameObject obj, TGStagesTable.Stage stage)
	{
		EventDelegate eDelegate = new EventDelegate(this, "OnRaidSelected");
		eDelegate.parameters[0] = new EventDelegate.Parameter(stage.Index);
		// Cleared first because the widget is reused, so handlers from an earlier Refresh would
		// otherwise stay.
		obj.GetComponentInChildren<UIButton>().onClick.Clear();
		obj.GetComponentInChildren<UIButton>().onClick.Add(eDelegate);

		TGUtil.GetChild(obj.transform, "lbl_difficulty").GetComponent<UILabel>().text = stage.Difficulty.ToString();
		TGUtil.GetChild(obj.transform, "lblDungeonName").GetComponent<UILabel>().text = Localization.Get(stage.NameSID);
		if (stage.APoint > 0)
		{
			TGUtil.GetChild(obj.transform, "lbl_use_point").GetComponent<UILabel>().text = Localization.Get("UINeedAP") + " " + stage.APoint.ToString();
		}
		else
		{
			TGUtil.GetChild(obj.transform, "lbl_use_point").GetComponent<UILabel>().text = Localization.Get("UINeedBP") + " " + stage.BPoint.ToString();
		}
		obj.GetComponentInChildren<UITexture>().mainTexture = TGLoader.Load("Textures/Dungeon_Banner/" + TGDungeonsTable.Instance.GetDungeon(TGRaidManager.Instance.DungeonID).Banner, "tex") as Texture2D;
	}

	public void OnRaidSelected(int stageIndex)
	{
		StageID = stageIndex;
		WndSceneTransitionStart(new TGScreenTransition.TransitionCallBack(OnRaidSelectedCallback));
	}

	/// <summary>
	/// The raid info window picks its stage by the difficulty remembered for the dungeon, numbered
	/// as its buttons are (1 easy, 2 hero, 3 abyss, 4 legend).
	/// </summary>
	private void OnRaidSelectedCallback()
	{
		Hide();
		TGStagesTable.Stage stage = TGStagesTable.Instance.GetStage(StageID);
		TGRaidManager.Instance.SetRaidStage(TGRaidManager.Instance.DungeonID, StageID);
		// The difficulty's place in the array plus one: Abyss gives 2 + 1 = 3, while a difficulty
		// not in the array, such as All, gives -1 + 1 = 0, so nothing is saved.
		int diffNum = Array.IndexOf(new TGEnums.DungeonDifficulty[] { TGEnums.DungeonDifficulty.Easy, TGEnums.DungeonDifficulty.Hero, TGEnums.DungeonDifficulty.Abyss, TGEnums.DungeonDifficulty.Legend }, stage.Difficulty) + 1;
		if (diffNum > 0)
		{
			// The key is the prefix plus the dungeon ID; dungeon 7 gives RaidDiff7.
			PlayerPrefs.SetInt("RaidDiff" + TGRaidManager.Instance.DungeonID, diffNum);
		}
		TGWndOpenHelper.Instance.ShowRaidInfo();
	}
}
