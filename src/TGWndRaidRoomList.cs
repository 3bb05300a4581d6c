using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The open rooms of the chosen raid stage, as the community server lists them: a row per room
/// with its number, host and how many of the four slots are taken. A row joins its room; the
/// buttons make a new room, open or private, or ask for the list again.
/// </summary>
public class TGWndRaidRoomList : TGWndBase
{
	public TGListView m_ListView;

	private GameObject Root;

	private List<RalnoNor.RaidRoomDigestInfo> SlotList = new List<RalnoNor.RaidRoomDigestInfo>();

	private static WeakReference s_Instance = new WeakReference(null);

	public static TGWndRaidRoomList Instance
	{
		get { return (TGWndRaidRoomList)s_Instance.Target; }
	}

	private void Awake()
	{
		s_Instance.Target = this;
		Root = TGUtil.GetChild(transform, "root");
		Root.SetActive(false);

		m_ListView.OnUpdateItem = OnUpdateItem;
		m_ListView.OnGetItemCount = OnGetItemCount;

		EventDelegate.Set(TGUtil.GetChild(transform, "btn_MakeRoom").GetComponent<UIButton>().onClick, () => { OnMakeRoom(false); });
		EventDelegate.Set(TGUtil.GetChild(transform, "btn_MakePrivateRoom").GetComponent<UIButton>().onClick, () => { OnMakeRoom(true); });
		EventDelegate.Set(TGUtil.GetChild(transform, "btn_Refresh").GetComponent<UIButton>().onClick, () => { ReqRoomList(); });
	}

	public bool IsShow()
	{
		return Root.activeSelf;
	}

	public void Show(GameObject InPrevWindow)
	{
		base.Show();
		Root.SetActive(true);
		TGUITopBar.Instance.UpdateSubBarResources(true, TGStagesTable.Instance.GetStage(TGRaidManager.Instance.StageID).NameSID, "UIWndRaidRoomListDesc", string.Empty, TGUITopBar.SubType.Type1, false, false);
		ReqRoomList();
	}

	public override void Restore()
	{
		base.Restore();
		Root.SetActive(true);
		ReqRoomList();
	}

	public override void Hide()
	{
		base.Hide();
		TGUITopBar.Instance.UpdateSubBarResources(false, string.Empty, string.Empty, string.Empty, TGUITopBar.SubType.Type1, false, false);
		Root.SetActive(false);
	}

	private void ReqRoomList()
	{
		TGTCPCommunity.Instance.SetListener(C2SPacketEnum.CMD_TGPacketS2CResRaidRoomList, OnResRoomList);
		TGTCPCommunity.Instance.SendPacket((int)C2SPacketEnum.CMD_TGPacketC2SReqRaidRoomList, new TGPacketC2SReqRaidRoomList(TGRaidManager.Instance.StageID));
	}

	/// <summary>
	/// A list for another stage (an answer to an earlier request) is ignored.
	/// </summary>
	private void OnResRoomList(object InPacket)
	{
		TGPacketS2CResRaidRoomList Res = (TGPacketS2CResRaidRoomList)InPacket;
		if (Res.raidType != TGRaidManager.Instance.StageID || !IsShow())
		{
			return;
		}
		SlotList.Clear();
		SlotList.AddRange(Res.roomInfos);
		m_ListView.Reset();
		TGUtil.GetChild(transform, "lbl_Empty").SetActive(SlotList.Count == 0);
	}

	public void OnUpdateItem(int index, GameObject go)
	{
		RalnoNor.RaidRoomDigestInfo room = SlotList[index];
		int userCount = 0;
		string hostName = string.Empty;
		for (int i = 0; i < room.roomUsers.Length; i++)
		{
			if (room.roomUsers[i].userUID == 0 && room.roomUsers[i].mercenaryIndex == 0)
			{
				continue;
			}
			userCount++;
			if (room.roomUsers[i].userUID == room.masterUid)
			{
				hostName = room.roomUsers[i].userName;
			}
		}
		TGUtil.GetChild(go.transform, "lblRoomNum").GetComponent<UILabel>().text = room.roomIndex.ToString();
		TGUtil.GetChild(go.transform, "lblMaster").GetComponent<UILabel>().text = hostName;
		TGUtil.GetChild(go.transform, "lblUserCount").GetComponent<UILabel>().text = userCount + "/" + TGRaidManager.RaidRoomUserFixed;
		int roomIndex = room.roomIndex;
		EventDelegate.Set(go.GetComponentInChildren<UIButton>().onClick, () => { OnJoinRoom(roomIndex); });
	}

	public int OnGetItemCount()
	{
		return SlotList.Count;
	}

	private void OnJoinRoom(int InRoomIndex)
	{
		TGRaidManager.Instance.ReqRaidRoomInfo(InRoomIndex, TGRaidManager.Instance.StageID, false, false);
	}

	/// <summary>
	/// Room index 0 asks the server for a new room.
	/// </summary>
	private void OnMakeRoom(bool InIsPrivate)
	{
		TGRaidManager.Instance.ReqRaidRoomInfo(0, TGRaidManager.Instance.StageID, InIsPrivate, false);
	}
}
