/*
 * Shows the stages of the dungeon chosen in TGWndEventSelect, one panel per difficulty slot. Show
 * and Restore activate the root and call Refresh. Refresh fetches the stage list, creates the
 * RaidSlot widget once, hides all five difficulty panels, then fills and reveals one panel per
 * stage in list order through SetEventStep. Each panel's button calls OnRaidSelected with its
 * stage index, which stores StageID and starts a screen transition whose callback hides this
 * window and opens the dungeon info window.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class TGWndEventSelectDetail : TGWndBase
{
	public GameObject RaidSlot;
	private GameObject Root;
	private GameObject raidWidget = null;

	private int StageID;

	/// <summary>
	/// Holds the last awakened window without keeping it alive; Instance casts its Target, so it is
	/// null before any Awake has run.
	/// </summary>
	private static System.WeakReference s_Instance = new System.WeakReference(null);

	private void Awake()
	{ 
		s_Instance.Target = this;

		Root = TGUtil.GetChild(this.transform, "root");
		// The window starts hidden; IsShow reports this root's active state.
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
		// Clears the top-bar sub bar that Refresh sets up.
		TGUITopBar.Instance.UpdateSubBarResources(false, "", "", "", TGUITopBar.SubType.Type1, false, false);
		Root.SetActive(false);
	}


	private void Refresh()
	{
		TGUITopBar.Instance.UpdateSubBarResources(true, "TGWndEventSelectDetail", "UIWndEventSelectDetailDesc", "", TGUITopBar.SubType.Type1, false, false);

		List<TGStagesTable.Stage> stageList = TGStagesTable.Instance.GetStages(TGWndEventSelect.Instance.DungeonID, TGEnums.DungeonDifficulty.All);

		// A null or empty list shows lbl_Empty and returns early, leaving any previously built
		// widget untouched.
		if (stageList == null){
			TGUtil.GetChild(this.transform, "lbl_Empty").SetActive(true);
			return;
		}else{
			TGUtil.GetChild(this.transform, "lbl_Empty").SetActive(false);
		}
		
		if (stageList.Count == 0){
			TGUtil.GetChild(this.transform, "lbl_Empty").SetActive(true);
			return;
		}

		GameObject raidRoot = TGUtil.GetChild (Root.transform, "RaidRoot");
		
		// The widget is created only on the first successful refresh, then reused; it is
		// reparented and reset to the raid root's origin and unit scale on every call.
		if (raidWidget == null) {
			raidWidget = GameObject.Instantiate(RaidSlot);
		}
		raidWidget.transform.parent = raidRoot.transform;
		raidWidget.transform.localPosition = Vector3.zero;
		raidWidget.transform.localScale = Vector3.one;

		// All panels are hidden first, so a shorter list than the last refresh leaves no stale
		// panels visible.
		GameObject easyRoot = TGUtil.GetChild (raidWidget.transform, "easy");
		easyRoot.SetActive(false);
		GameObject normalRoot = TGUtil.GetChild (raidWidget.transform, "normal");
		normalRoot.SetActive(false);
		GameObject hardRoot = TGUtil.GetChild (raidWidget.transform, "hard");
		hardRoot.SetActive(false);
		GameObject abyssRoot = TGUtil.GetChild (raidWidget.transform, "abyss");
		abyssRoot.SetActive(false);
		GameObject legendRoot = TGUtil.GetChild (raidWidget.transform, "legend");
		legendRoot.SetActive(false);

		// List position picks the slot: 0 easy, 1 normal, 2 hard, 3 abyss, 4 legend; stages past
		// the fifth are ignored, so three stages show easy, normal and hard only.
		for (int i = 0 ; i < stageList.Count; i++) {
			if(i == 0){
				SetEventStep(easyRoot,stageList[i]);
				easyRoot.SetActive(true);
			}else if(i == 1){
				SetEventStep(normalRoot,stageList[i]);
				normalRoot.SetActive(true);
			}else if(i == 2){
				SetEventStep(hardRoot,stageList[i]);
				hardRoot.SetActive(true);
			}else if(i == 3){
				SetEventStep(abyssRoot,stageList[i]);
				abyssRoot.SetActive(true);
			}else if(i == 4){
				SetEventStep(legendRoot,stageList[i]);
				legendRoot.SetActive(true);
			}
		}
	}

	private void SetEventStep(GameObject obj,TGStagesTable.Stage stage)
	{
		EventDelegate eDelete;
		// The delegate calls OnRaidSelected by name with stage.Index bound as its only argument;
		// onClick is cleared first because the reused widget would otherwise stack handlers.
		eDelete = new EventDelegate(this, "OnRaidSelected");	
		eDelete.parameters[0] = new EventDelegate.Parameter(stage.Index);
		obj.GetComponentInChildren<UIButton>().onClick.Clear();
		obj.GetComponentInChildren<UIButton>().onClick.Add(eDelete);

		TGStageInfos.TGStageInfo tgStageInfo = TGStageInfos.Instance.GetStageInfo(stage.Index);
		// With no stage info all three stars get the unearned sprite; otherwise one star per
		// Achivement entry, earned or not.
		if (tgStageInfo == null) {
			for(int i = 0; i < 3; i ++)
			{
				TGUtil.GetChild (obj.transform, "Star"+(i+1).ToString(), "Star_Inside" ).GetComponent<UISprite> ().spriteName =  "UI_Icon_achievement_2";
			}
		} else {
			for(int i = 0; i < tgStageInfo.Achivement.Count; i++)
			{
				if(tgStageInfo.Achivement[i]){
					TGUtil.GetChild (obj.transform, "Star"+(i+1).ToString(), "Star_Inside" ).GetComponent<UISprite> ().spriteName =  "UI_Icon_achievement_1";
				}else{
					TGUtil.GetChild (obj.transform, "Star"+(i+1).ToString(), "Star_Inside" ).GetComponent<UISprite> ().spriteName =  "UI_Icon_achievement_2";
				}
			}
		}

		TGUtil.GetChild (obj.transform, "lbl_difficulty").GetComponent<UILabel> ().text = stage.Difficulty.ToString ();
		TGUtil.GetChild (obj.transform, "lblDungeonName").GetComponent<UILabel> ().text = Localization.Get(stage.NameSID);
		TGUtil.GetChild (obj.transform, "lblDungeonName (1)").GetComponent<UILabel> ().text = Localization.Get(stage.NameSID);

		// AP cost is shown when positive, else BP; a matching time event halves it rounding up, so
		// 5 becomes 3.
		if (stage.APoint > 0) {
			int point = stage.APoint;
			if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.Instance.GetTimeEventAreaType(stage.Index), TGEnums.TimeEventType.AP))
				point = Mathf.CeilToInt(point * 0.5f);
			
			TGUtil.GetChild (obj.transform, "lbl_use_point").GetComponent<UILabel> ().text = Localization.Get ("UINeedAP") + " " + point.ToString ();
		} else {
			int point = stage.BPoint;
			if (TGMasterInfos.Instance.HasEventAreaType(TGMasterInfos.Instance.GetTimeEventAreaType(stage.Index), TGEnums.TimeEventType.BP))
				point = Mathf.CeilToInt(point * 0.5f);

			TGUtil.GetChild (obj.transform, "lbl_use_point").GetComponent<UILabel> ().text = Localization.Get ("UINeedBP") + " " + point.ToString ();
		}
		obj.GetComponentInChildren<UITexture> ().mainTexture = TGLoader.Load ("Textures/Dungeon_Banner/" + TGDungeonsTable.Instance.GetDungeon (TGWndEventSelect.Instance.DungeonID).Banner, "tex") as Texture2D;
		
	}

	public void OnRaidSelected(int stageIndex)
	{
		StageID = stageIndex;
		
		// The transition runs OnRaidSelectedCallback when it finishes, which reads the StageID
		// stored here.
		WndSceneTransitionStart(new TGScreenTransition.TransitionCallBack(OnRaidSelectedCallback));
	}
	
	private void OnRaidSelectedCallback()
	{
		Hide();
		TGWndOpenHelper.Instance.ShowEventDungeonInfo(gameObject, TGWndEventSelect.Instance.DungeonID, StageID);
	}

	public static TGWndEventSelectDetail Instance
	{
		get { return (TGWndEventSelectDetail)TGWndEventSelectDetail.s_Instance.Target;}
	}

}
