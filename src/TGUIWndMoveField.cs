/*
 * Runs the field-travel window in two layers: a world map of field buttons, and under FieldMaps
 * one detail map per field, named Field_ plus its index. Awake binds world buttons to
 * OnFieldClicked with their FieldIndex. It binds each detail-map button to its own dungeon or town
 * item and records the button's position in dicMapinfo. Whether WorldMap is active decides the
 * current layer: OnFieldClicked switches to a detail map, OnBack switches back or leaves, and
 * Refresh updates only what is visible. WarpToTown asks for confirmation, OnMoveTownConfirm writes
 * the shared location info and sends a move packet, and OnMoveTown turns a successful reply into a
 * town scene change.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

internal class TGUIWndMoveField : TGWndBase
{
	[NonSerialized]
	[HideInInspector]
	public GameObject WorldMap;

	[NonSerialized]
	[HideInInspector]
	public GameObject FieldMaps;

	/// <summary>
	/// Dungeon FieldIndex and town Index values share this one dictionary. Add throws on a repeated
	/// key, so every index across all detail maps must be distinct.
	/// </summary>
	public Dictionary<int, UnityEngine.Vector3> dicMapinfo = new Dictionary<int, UnityEngine.Vector3>();

	private static WeakReference s_Instance = new WeakReference(null);

	/// <summary>
	/// Holds the destination between the confirm dialog and the server reply. Only a successful
	/// OnMoveTown clears it.
	/// </summary>
	private TGTownsTable.Town DestTownTable;

	private TGDungeonsTable.Dungeon DestDungeonTable;

	/// <summary>
	/// This is the open detail map. It is null on the world layer, and OnBack expects it to be set
	/// whenever WorldMap is inactive.
	/// </summary>
	private GameObject CurFiledDetailMap;

	private GameObject CurPosObj;

	public static TGUIWndMoveField Instance
	{
		get
		{
			return (TGUIWndMoveField)s_Instance.Target;
		}
	}

	private void Awake()
	{
		s_Instance.Target = this;
		WorldMap = TGUtil.GetChild(base.transform, "World");
		FieldMaps = TGUtil.GetChild(base.transform, "FieldMaps");
		CurPosObj = TGUtil.GetChild(base.transform, "Pos");
		// Passing true includes inactive buttons, so fields hidden at load still get a handler.
		UIButton[] componentsInChildren = WorldMap.GetComponentsInChildren<UIButton>(true);
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			// OnFieldClicked is bound by name with the item's FieldIndex as its argument, so it
			// must keep that name and its int parameter.
			EventDelegate item = new EventDelegate(this, "OnFieldClicked");
			item.parameters[0] = new EventDelegate.Parameter(componentsInChildren[i].GetComponent<TGUIMoveFieldItem>().FieldIndex);
			componentsInChildren[i].onClick.Add(item);
		}
		UIButton[] FieldMapsButtons = FieldMaps.GetComponentsInChildren<UIButton>(true);
		for (int j = 0; j < FieldMapsButtons.Length; j++)
		{
			// The copy gives each lambda its own index. A for-loop variable is shared across
			// iterations, so capturing j would make every button use its final value,
			// FieldMapsButtons.Length.
			int index = j;
			// A button holding both item types is treated as a dungeon. A button with neither gets
			// no handler and no map entry.
			if (FieldMapsButtons[index].GetComponent<TGUIMoveDungeonItem>() != null)
			{
				dicMapinfo.Add(FieldMapsButtons[index].GetComponent<TGUIMoveDungeonItem>().FieldIndex, FieldMapsButtons[index].transform.localPosition);
				EventDelegate.Set(FieldMapsButtons[index].onClick, delegate
				{
					FieldMapsButtons[index].GetComponent<TGUIMoveDungeonItem>().OnClicked();
				});
			}
			else if (FieldMapsButtons[index].GetComponent<TGUIMoveFieldTownItem>() != null)
			{
				dicMapinfo.Add(FieldMapsButtons[index].GetComponent<TGUIMoveFieldTownItem>().Index, FieldMapsButtons[index].transform.localPosition);
				EventDelegate.Set(FieldMapsButtons[index].onClick, delegate
				{
					FieldMapsButtons[index].GetComponent<TGUIMoveFieldTownItem>().OnClicked();
				});
			}
		}
	}

	public void OnFieldClicked(int InFieldIndex)
	{
		// The lookup name is Field_ plus the index, so index 3 opens Field_3.
		CurFiledDetailMap = GetFieldMap(InFieldIndex);
		CurFiledDetailMap.SetActive(true);
		WorldMap.SetActive(false);
		Refresh();
	}

	public GameObject GetFieldMap(int InFieldIndex)
	{
		return TGUtil.GetChild(FieldMaps.transform, "Field_" + InFieldIndex);
	}

	public new void Show(GameObject InPrevWindow)
	{
		WorldMap.SetActive(false);
		// Clearing the detail map and activating WorldMap makes every Show start on the world
		// layer.
		CurFiledDetailMap = null;
		WorldMap.SetActive(true);
		base.Show();
		Refresh();
	}

	public override void Restore()
	{
		base.Restore();
		Refresh();
	}

	public override void OnBack()
	{
		// An inactive world map means a detail map is open. Back then closes that map instead of
		// leaving the window.
		if (!WorldMap.activeSelf)
		{
			CurFiledDetailMap.SetActive(false);
			WorldMap.SetActive(true);
			Refresh();
		}
		else
		{
			base.OnBack();
		}
	}

	public override void OnHome()
	{
		CurFiledDetailMap = null;
		base.OnHome();
	}

	public override void Hide()
	{
		base.Hide();
		// The window destroys itself, and ShowWorldMap undoes the HideWorldMap call made by
		// Refresh.
		Destroy(base.gameObject);
		TGUITopBar.Instance.ShowWorldMap();
	}

	public void Refresh()
	{
		TGUITopBar.Instance.HideWorldMap();
		TGUITopBar.Instance.RootActive(true, TGSceneManager.TGScene.TG_INIT);
		// The marker is shown only when a world item matches the current field. It stays off on a
		// detail map or when no item matches.
		CurPosObj.SetActive(false);
		if (WorldMap.activeSelf)
		{
			TGUIMoveFieldItem[] componentsInChildren = WorldMap.GetComponentsInChildren<TGUIMoveFieldItem>(true);
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				componentsInChildren[i].Refresh();
				if (componentsInChildren[i].FieldIndex == TGMasterLocationInfo.Instance.CurFieldIndex)
				{
					CurPosObj.SetActive(true);
					// The marker sits 35 units above the item: an item at (100, 40, 0) puts it at
					// (100, 75, 0).
					CurPosObj.transform.localPosition = componentsInChildren[i].transform.localPosition + UnityEngine.Vector3.up * 35f;
				}
			}
		}
		// Unity's bool test on an Object treats a destroyed map the same as null.
		if (CurFiledDetailMap && CurFiledDetailMap.activeSelf)
		{
			TGUIMoveFieldTownItem[] componentsInChildren2 = CurFiledDetailMap.GetComponentsInChildren<TGUIMoveFieldTownItem>(true);
			for (int j = 0; j < componentsInChildren2.Length; j++)
			{
				componentsInChildren2[j].Refresh();
			}
		}
		if (CurFiledDetailMap && CurFiledDetailMap.activeSelf)
		{
			TGUIMoveDungeonItem[] componentsInChildren3 = CurFiledDetailMap.GetComponentsInChildren<TGUIMoveDungeonItem>(true);
			for (int k = 0; k < componentsInChildren3.Length; k++)
			{
				componentsInChildren3[k].Refresh();
			}
		}
	}

	public void WarpToTown(int TownIndex)
	{
		DestTownTable = TGTownsTable.Instance.GetTown(TownIndex);
		// An unknown town index shows nothing. The dialog's OK calls OnMoveTownConfirm.
		if (DestTownTable != null)
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd("UIRelocate", string.Format(Localization.Get("UICheckMoveTown"), Localization.Get(DestTownTable.NameSID)), TGUIMsg.MsgType.OK_CANCEL, OnMoveTownConfirm, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
		}
	}

	public void OnMoveTownConfirm()
	{
		// Picking the town the player is already in just goes back through the top bar, with no
		// move packet.
		if (TGMasterLocationInfo.Instance.IsInTown && TGMasterLocationInfo.Instance.CurFieldNodeIndex == DestTownTable.Index)
		{
			TGUITopBar.Instance.OnBackCallback();
		}
		else
		{
			// The current location is saved, then the destination is written before sending, and
			// written again in OnMoveTown once the server agrees.
			TGMasterLocationInfo.Instance.SaveCurLocationInfo();
			TGMasterLocationInfo.Instance.CurFieldIndex = DestTownTable.AttachField;
			TGMasterLocationInfo.Instance.CurFieldNodeIndex = DestTownTable.Index;
			TGMasterLocationInfo.Instance.IsInTown = true;
			TGMasterLocationInfo.Instance.IsInDungeonField = false;
			TGMasterLocationInfo.Instance.SendMovePacket(OnMoveTown);
			TGMasterLocationInfo.Instance.ResetLocationInfo();
		}
	}

	public void WarpToDungeon(int DungeonIndex)
	{
		DestDungeonTable = TGDungeonsTable.Instance.GetDungeon(DungeonIndex);
		if (DestDungeonTable != null)
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd("UIRelocate", string.Format(Localization.Get("UICheckMoveDungeon"), Localization.Get(DestDungeonTable.NameSID)), TGUIMsg.MsgType.OK_CANCEL, OnMoveFieldConfirm, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
		}
	}

	public void OnMoveFieldConfirm()
	{
	}

	public void OnMoveTown(bool Success, JsonData Recv)
	{
		// The explicit cast needs ret to be a JSON boolean. A failed request or a ret of false
		// shows the fail message and keeps DestTownTable.
		if (Success && (bool)Recv["ret"])
		{
			TGMasterLocationInfo.Instance.CurFieldIndex = DestTownTable.AttachField;
			TGMasterLocationInfo.Instance.CurFieldNodeIndex = DestTownTable.Index;
			TGMasterLocationInfo.Instance.IsInTown = true;
			TGMasterLocationInfo.Instance.IsInDungeonField = false;
			DestTownTable = null;
			TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_TOWN));
		}
		else
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgTownMoveFail", TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
		}
	}

	public void OnMoveDungeon(bool Success, JsonData Recv)
	{
		if (Success && (bool)Recv["ret"])
		{
			TGMasterLocationInfo.Instance.CurFieldNodeIndex = DestDungeonTable.Index;
			TGMasterLocationInfo.Instance.IsInTown = false;
			TGMasterLocationInfo.Instance.IsInDungeonField = true;
			TGDungeonsTable.Dungeon dungeon = TGDungeonsTable.Instance.GetDungeon(DestDungeonTable.Index);
			// An AttachField of -1 updates the node and flags but starts no transition and sends
			// no packet.
			if (dungeon != null && dungeon.AttachField != -1)
			{
				TGMasterLocationInfo.Instance.CurFieldIndex = dungeon.AttachField;
				TGScreenTransition.Instance.StartTransition(null, false, false);
				// A second move packet carries the attached field. The world loads only if this
				// packet succeeds, and a failure does nothing further.
				TGMasterLocationInfo.Instance.SendMovePacket(delegate(bool PacketSuccess, JsonData PacketRecv)
				{
					if (PacketSuccess)
					{
						DestDungeonTable = null;
						StartCoroutine(TGSceneManager.Instance.GotoWorld(true));
					}
				});
			}
		}
		else
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, "UIMsgTownMoveFail", TGUIMsg.MsgType.OK, null, null, string.Empty, string.Empty, 0, TGUIMsg.MoneyViewTpye.None, null);
		}
	}
}
