/*
 * Drives one client's side of a raid, from finding a room to the battle's end, through a state
 * machine in RaidState. ReqRaidRoomInfo asks the community server, and its answer creates the
 * relay connection and registers every relay handler. Relay login then sends the enter request.
 * Once the client has entered, notices fill four parallel slot lists (RaidRoomUsers, CorpsDatas),
 * which the stat getters read by corps number. Ready and start requests lead to the IN_RAID state,
 * and ClearRoom returns everything to NONE and resets the relay connection. During battle, small
 * JSON messages go between clients through the relay. Loading-finish and chat messages are handled
 * here, and all others are passed to TGRaid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using RalnoNor;

/// <summary>
/// The raid session: finding a room through the community server, the room on the relay server
/// (its four slots, their parties, ready and start), and the messages the fighting clients relay
/// to each other during the battle. Slot i of the room is corps i of the battle.
/// Room flow: ReqRaidRoomInfo asks the community server for the room's relay server, the relay is
/// connected and the room entered; then the relay's notices keep RaidRoomUsers and CorpsDatas up
/// to date and the room window refreshed.
/// </summary>
public class TGRaidManager : MonoBehaviour
{
	/// <summary>
	/// Moves forward as NONE, TRY_REQ_ROOM_INFO, TRY_ENTER_RAID_ROOM, IN_RAID_ROOM,
	/// TRY_REQ_READY_RAID, TRY_REQ_START_RAID, IN_RAID. A refused ready or start drops back to
	/// IN_RAID_ROOM. TRY_LEAVE_RAID_ROOM waits for the relay's answer, and ClearRoom sets NONE from
	/// any state.
	/// </summary>
	public enum RaidStateEnum
	{
		NONE,
		TRY_REQ_ROOM_INFO,
		TRY_ENTER_RAID_ROOM,
		IN_RAID_ROOM,
		TRY_REQ_READY_RAID,
		TRY_REQ_START_RAID,
		IN_RAID,
		TRY_LEAVE_RAID_ROOM,
	}

	/// <summary>
	/// A room always has four slots, one per corps.
	/// </summary>
	public const int RaidRoomUserFixed = 4;

	/// <summary>
	/// The countdown the room shows between everyone's ready and the start.
	/// </summary>
	public const int RaidCountDownSec = 5;

	/// <summary>
	/// Awake fills the weak reference, and Instance stays null until that happens. Because the
	/// reference is weak, this static field alone does not keep the component from being collected.
	/// </summary>
	private static WeakReference s_Instance = new WeakReference(null);

	public static TGRaidManager Instance
	{
		get { return s_Instance.Target as TGRaidManager; }
	}

	[NonSerialized, HideInInspector] public int DungeonID = -1;
	[NonSerialized, HideInInspector] public int StageID = -1;
	/// <summary>
	/// CurRoomIndex is -1 outside a room. It is first set from the community answer and then from
	/// the relay's enter response.
	/// </summary>
	[NonSerialized, HideInInspector] public int CurRoomIndex = -1;
	/// <summary>
	/// RaidRoomSlotIdx defaults to 0, which equals HostIndex's default, so IsRaidRoomHost also
	/// checks the state.
	/// </summary>
	[NonSerialized, HideInInspector] public int RaidRoomSlotIdx = 0;
	[NonSerialized, HideInInspector] public bool IsPrivateRoom = false;
	[NonSerialized, HideInInspector] public RaidStateEnum RaidState = RaidStateEnum.NONE;
	/// <summary>
	/// Holds exactly four entries while in a room, with index equal to slot, and is empty
	/// otherwise. SetUser and the leave notice rely on that count.
	/// </summary>
	[NonSerialized, HideInInspector] public List<RaidRoomUserInfo> RaidRoomUsers = new List<RaidRoomUserInfo>();
	/// <summary>
	/// Parallel to RaidRoomUsers. An entry stays null until a party for that slot arrives, and
	/// GetBonusStat and GetGodStat return 0 for null entries.
	/// </summary>
	[NonSerialized, HideInInspector] public List<PartyInfo> CorpsDatas = new List<PartyInfo>();
	/// <summary>
	/// OnRelayPacket sets an entry only at an index the list already has, and ClearRoom empties it.
	/// </summary>
	[NonSerialized, HideInInspector] public List<bool> IsReady = new List<bool>();
	/// <summary>
	/// Indexed by slot and sized four. ClearRoom leaves it as it is, so values stay until another
	/// loading-finish message replaces them.
	/// </summary>
	[NonSerialized, HideInInspector] public int[] MaxUltiGauges = new int[RaidRoomUserFixed];
	/// <summary>
	/// Friends invited to the room, with when; the invite window lets an invitation lapse.
	/// </summary>
	[NonSerialized, HideInInspector] public Dictionary<long, DateTime> InvitedUserList = new Dictionary<long, DateTime>();
	/// <summary>
	/// OnNotiRaidStart resets these two flags and OnNotiRaidEnd sets them, so a new raid never
	/// shows an old result.
	/// </summary>
	[NonSerialized, HideInInspector] public bool IsGetRaidEnd = false;
	[NonSerialized, HideInInspector] public bool IsWin = false;
	/// <summary>
	/// Set when the relay refuses ready or start. A new ready request or a ready notice clears it.
	/// </summary>
	[NonSerialized, HideInInspector] public bool IsReadyError = false;
	/// <summary>
	/// The slot of a host who left the room, or -1; the room window clears it when shown.
	/// </summary>
	[NonSerialized, HideInInspector] public int MasterLeaveRoom = -1;

	/// <summary>
	/// HostIndex comes from the enter response and is replaced by newHostIndex on each leave
	/// notice.
	/// </summary>
	private int HostIndex = 0;
	private bool LeaveToPrevWindow = false;

	void Awake()
	{
		s_Instance.Target = this;
	}

	public bool IsRaidRoomHost
	{
		// Outside a room both slot and host are 0, so without the state test every idle client
		// would count as host.
		get { return RaidState != RaidStateEnum.NONE && RaidRoomSlotIdx == HostIndex; }
	}

	public bool HasMercenary
	{
		// Empty slots keep mercenaryIndex at 0, so only a slot with a bot makes this true.
		get { return RaidRoomUsers.Exists(delegate(RaidRoomUserInfo u) { return u.mercenaryIndex > 0; }); }
	}

	public void SetRaidStage(int InDungeonID, int InStageID)
	{
		DungeonID = InDungeonID;
		StageID = InStageID;
	}

	/// <summary>
	/// True while the dungeon is among the raid dungeons now open.
	/// </summary>
	public bool IsActiveRaidDungeon(int InDungeonID)
	{
		return TGEventDungeonManager.Instance.GetActiveEventDungeons(TGEnums.DungeonTypes.Raid).Exists(delegate(TGEventDungeonManager.EventDungeon d) { return d.DungeonIndex == InDungeonID; });
	}

	#region corps stats
	/// <summary>
	/// The altar bonus of the town of the corps' owner, as the holy town gives it to the player's
	/// own heroes: the altar level of the attribute and stat picks the value from the stats table.
	/// </summary>
	public int GetBonusStat(TGEnums.AttrTypes InAttrType, TGEnums.StatTypes InStatType, int InCorpsNum)
	{
		// Out-of-range numbers, a slot whose party has not arrived and a party without town data
		// all give 0.
		if (InCorpsNum < 0 || InCorpsNum >= CorpsDatas.Count || CorpsDatas[InCorpsNum] == null || CorpsDatas[InCorpsNum].townInfo == null)
		{
			return 0;
		}
		// StatIdx is the stat's position in AltarStatTypes, and Altar[StatIdx] is that altar's
		// level. Example: a stat at position 1 with altar level 3 returns Values[3] of stats-table
		// row 1, truncated to int.
		int[] Altar = GetAltarStats(CorpsDatas[InCorpsNum].townInfo, InAttrType);
		int StatIdx = Array.IndexOf(TGHolyTownManager.AltarStatTypes, InStatType);
		if (Altar == null || StatIdx < 0 || StatIdx >= Altar.Length)
		{
			return 0;
		}
		return (int)TGHolyTownStatsTable.Instance.GetHolyTownStat(StatIdx).Values[Altar[StatIdx]];
	}

	/// <summary>
	/// The leader skill of the hero in the temple of the corps' owner, as a fraction; none when
	/// that hero leads the corps itself.
	/// </summary>
	public float GetGodStat(TGEnums.AttrTypes InAttrType, TGEnums.StatTypes InStatType, int InCorpsNum)
	{
		if (InCorpsNum < 0 || InCorpsNum >= CorpsDatas.Count || CorpsDatas[InCorpsNum] == null || CorpsDatas[InCorpsNum].townInfo == null)
		{
			return 0f;
		}
		PartyInfo Corps = CorpsDatas[InCorpsNum];
		int TempleChar = Corps.townInfo.templeCharIndex;
		// LeaderCharacter is an index into heros. A templeCharIndex of 0, which GetServerPartyInfo
		// writes when there is no temple hero, gives no bonus.
		if (TempleChar <= 0 || Corps.heros[Corps.LeaderCharacter].characterindex == TempleChar)
		{
			return 0f;
		}
		TGCharsTable.Character Character = TGCharsTable.Instance.GetCharacter(TempleChar);
		if (Character == null)
		{
			return 0f;
		}
		return TGUtil.LeaderEffect(TGLeaderskillsTable.Instance.GetLeaderSkill(Character.Skills.LeaderSkill), InAttrType, InStatType);
	}

	private static int[] GetAltarStats(TownInfo InTown, TGEnums.AttrTypes InAttrType)
	{
		// Any attribute outside these five yields null, which makes GetBonusStat return 0.
		switch (InAttrType)
		{
			case TGEnums.AttrTypes.Dark: return InTown.darkAltarStats;
			case TGEnums.AttrTypes.Light: return InTown.lightAltarStats;
			case TGEnums.AttrTypes.Fire: return InTown.fireAltarStats;
			case TGEnums.AttrTypes.Aqua: return InTown.aquaAltarStats;
			case TGEnums.AttrTypes.Earth: return InTown.earthAltarStats;
		}
		return null;
	}

	/// <summary>
	/// The party as the relay server carries it: each member's hero with its equipment, the
	/// formation with its experience and the owner's town bonuses.
	/// </summary>
	public PartyInfo GetServerPartyInfo(TGMasterInfos.PartyInfo InParty)
	{
		PartyInfo Party = new PartyInfo();
		Party.LeaderCharacter = InParty.Leader;
		Party.formation = new FormationInfo();
		Party.formation.formation = InParty.PartyFormation;
		TGFormation.Formation Formation = TGFormation.Instance.GetFormation(InParty.PartyFormation);
		// An unknown formation is sent with 0 experience.
		Party.formation.exp = (Formation != null) ? Formation.Exp : 0;

		Party.heros = new HeroInfo[InParty.PartyMembers.Length];
		for (int i = 0; i < InParty.PartyMembers.Length; ++i)
		{
			// Each hero starts blank: no skills, zero transcend points and every item slot at
			// itemindex -1. A member that TGHeroes cannot find is sent in that blank form.
			HeroInfo Hero = new HeroInfo();
			Hero.skills = string.Empty;
			Hero.TPoint = new short[TGCharacterInfo.MaxTranscendType];
			Hero.items = new ItemInfo[TGGlobal.MaxEquipPartsNum];
			for (int j = 0; j < Hero.items.Length; ++j)
			{
				Hero.items[j] = new ItemInfo();
				Hero.items[j].itemindex = -1;
			}
			TGHeroes.TGHeroSlot Slot = TGHeroes.Instance.GetHero(InParty.PartyMembers[i]);
			if (Slot != null)
			{
				TGCharacterInfo Info = Slot.CharacterInfo;
				Hero.characterindex = Info.CharacterID;
				Hero.exp = Info.Exp;
				Hero.upgrade = Info.Upgrade;
				// Both copy loops stop at the shorter array, so a size mismatch drops the extra
				// entries.
				for (int j = 0; j < Hero.TPoint.Length && j < Info.TPoint.Length; ++j)
				{
					Hero.TPoint[j] = (short)Info.TPoint[j];
				}
				for (int j = 0; j < Hero.items.Length && j < Info.EquipItems.Length; ++j)
				{
					TGEquipments.TGEquipmentData Equip = (Info.EquipItems[j] != null) ? TGEquipments.Instance.GetItem(Info.EquipItems[j].ItemID) : null;
					if (Equip != null)
					{
						Hero.items[j] = GetItemInfo(Equip);
					}
				}
			}
			Party.heros[i] = Hero;
		}

		// The town data is always the local player's own. Without a town manager each altar is a
		// zero-filled array of MaxAltarStatCount.
		Party.townInfo = new TownInfo();
		TGHolyTownManager Town = TGHolyTownManager.Instance;
		Party.townInfo.darkAltarStats = (Town != null) ? Town.GetBonusAttrStat(TGEnums.AttrTypes.Dark) : new int[TGHolyTownManager.MaxAltarStatCount];
		Party.townInfo.lightAltarStats = (Town != null) ? Town.GetBonusAttrStat(TGEnums.AttrTypes.Light) : new int[TGHolyTownManager.MaxAltarStatCount];
		Party.townInfo.fireAltarStats = (Town != null) ? Town.GetBonusAttrStat(TGEnums.AttrTypes.Fire) : new int[TGHolyTownManager.MaxAltarStatCount];
		Party.townInfo.aquaAltarStats = (Town != null) ? Town.GetBonusAttrStat(TGEnums.AttrTypes.Aqua) : new int[TGHolyTownManager.MaxAltarStatCount];
		Party.townInfo.earthAltarStats = (Town != null) ? Town.GetBonusAttrStat(TGEnums.AttrTypes.Earth) : new int[TGHolyTownManager.MaxAltarStatCount];
		TGHeroes.TGHeroSlot Temple = (Town != null) ? TGHeroes.Instance.GetHero(Town.TempleCharID) : null;
		// 0 here means no temple hero, which GetGodStat treats as no bonus.
		Party.townInfo.templeCharIndex = (Temple != null) ? Temple.CharacterInfo.CharacterID : 0;
		return Party;
	}

	private static ItemInfo GetItemInfo(TGEquipments.TGEquipmentData InEquip)
	{
		// Copies two base values, two add values, seven options and seven option values. The
		// source arrays must be at least that long, and each short cast keeps only the low 16
		// bits.
		ItemInfo Item = new ItemInfo();
		Item.itemindex = InEquip.ItemIndex;
		Item.upgrade = InEquip.Upgrade;
		Item.exp = InEquip.Exp;
		Item.base0 = InEquip.BaseVariable[0];
		Item.base1 = InEquip.BaseVariable[1];
		Item.add_value0 = (short)InEquip.AddValue[0];
		Item.add_value1 = (short)InEquip.AddValue[1];
		Item.option0 = (short)InEquip.Options[0];
		Item.option1 = (short)InEquip.Options[1];
		Item.option2 = (short)InEquip.Options[2];
		Item.option3 = (short)InEquip.Options[3];
		Item.option4 = (short)InEquip.Options[4];
		Item.option5 = (short)InEquip.Options[5];
		Item.option6 = (short)InEquip.Options[6];
		Item.opt_value0 = (short)InEquip.OptValues[0];
		Item.opt_value1 = (short)InEquip.OptValues[1];
		Item.opt_value2 = (short)InEquip.OptValues[2];
		Item.opt_value3 = (short)InEquip.OptValues[3];
		Item.opt_value4 = (short)InEquip.OptValues[4];
		Item.opt_value5 = (short)InEquip.OptValues[5];
		Item.opt_value6 = (short)InEquip.OptValues[6];
		return Item;
	}
	#endregion

	#region room
	/// <summary>
	/// Asks the community server where room InRoomIndex of raid stage InRaidType lives (index 0
	/// makes a new room; InIsPrivate hides it from the room list) and then enters it. InIsInvited
	/// marks the way in through a friend's invitation, which needs nothing more here.
	/// </summary>
	public void ReqRaidRoomInfo(int InRoomIndex, int InRaidType, bool InIsPrivate, bool InIsInvited)
	{
		// Works only from NONE, so a second call while a room is being sought or entered does
		// nothing.
		if (RaidState != RaidStateEnum.NONE)
		{
			return;
		}
		RaidState = RaidStateEnum.TRY_REQ_ROOM_INFO;
		StageID = InRaidType;
		IsPrivateRoom = InIsPrivate;
		// The listener is registered before the send so the answer cannot arrive unhandled.
		TGTCPCommunity.Instance.SetListener(C2SPacketEnum.CMD_TGPacketS2CResRaidRoomInfo, OnResRaidRoomInfo);
		TGTCPCommunity.Instance.SendPacket((int)C2SPacketEnum.CMD_TGPacketC2SReqRaidRoomInfo, new TGPacketC2SReqRaidRoomInfo(InRoomIndex, InRaidType, InIsPrivate));
	}

	private void OnResRaidRoomInfo(object InPacket)
	{
		TGPacketS2CResRaidRoomInfo Res = InPacket as TGPacketS2CResRaidRoomInfo;
		// An answer that arrives after the state has moved on, for example after a leave, is
		// ignored.
		if (RaidState != RaidStateEnum.TRY_REQ_ROOM_INFO || Res == null)
		{
			return;
		}
		// NONE and OK both mean the room was found; any other code names the failure.
		if (Res.ErrCode != (int)ERR_CODE.NONE && Res.ErrCode != (int)ERR_CODE.OK)
		{
			RaidState = RaidStateEnum.NONE;
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, ((ERR_CODE)Res.ErrCode).ToString());
			return;
		}
		RaidState = RaidStateEnum.TRY_ENTER_RAID_ROOM;
		CurRoomIndex = Res.roomIndex;

		// Every relay handler is set before ConnectServer, so no notice sent right after login is
		// lost. Login success then triggers OnLoginRelay.
		TGTCPRelay Relay = GetRelay();
		Relay.OnLoginSuccess = OnLoginRelay;
		Relay.OnServerDisconnected = OnRelayDisconnected;
		Relay.SetListener(C2SPacketEnum.CMD_TGPacketL2CResEnterRaidRoom, OnResEnterRaidRoom);
		Relay.SetListener(C2SPacketEnum.CMD_TGPacketL2CNotiRaidRoomUserInfo, OnNotiRaidRoomUserInfo);
		Relay.SetListener(C2SPacketEnum.CMD_TGPacketL2CNotiUserEnterRaidRoom, OnNotiUserEnterRaidRoom);
		Relay.SetListener(C2SPacketEnum.CMD_TGPacketL2CNotiUserLeaveRaidRoom, OnNotiUserLeaveRaidRoom);
		Relay.SetListener(C2SPacketEnum.CMD_TGPacketL2CNotiPartyInfos, OnNotiPartyInfos);
		Relay.SetListener(C2SPacketEnum.CMD_TGPacketL2CResChangeParty, OnResChangeParty);
		Relay.SetListener(C2SPacketEnum.CMD_TGPacketL2CNotiChangeParty, OnNotiChangeParty);
		Relay.SetListener(C2SPacketEnum.CMD_TGPacketL2CResRaidStartReady, OnResRaidStartReady);
		Relay.SetListener(C2SPacketEnum.CMD_TGPacketL2CNotiRaidStartReady, OnNotiRaidStartReady);
		Relay.SetListener(C2SPacketEnum.CMD_TGPacketL2CResRaidStart, OnResRaidStart);
		Relay.SetListener(C2SPacketEnum.CMD_TGPacketL2CNotiRaidStart, OnNotiRaidStart);
		Relay.SetListener(C2SPacketEnum.CMD_TGPacketL2CNotiRaidEnd, OnNotiRaidEnd);
		Relay.SetListener(C2SPacketEnum.CMD_TGPacketL2CResLeaveRaidRoom, OnResLeaveRaidRoom);
		Relay.SetListener(C2SPacketEnum.CMD_TGPacketL2CRoomRemoved, OnRoomRemoved);
		Relay.SetListener(C2SPacketEnum.CMD_TGPacketL2CResAddMercenary, OnAddMercenary);
		Relay.SetListener(C2SPacketEnum.CMD_TGPacketL2CNotiAddMercenary, OnAddMercenary);
		Relay.SetListener(C2SPacketEnum.CMD_TGPacketC2CRelayPacket, OnRelayPacket);
		Relay.ServerIP = Res.relayHostname;
		Relay.ServerPort = Res.relayPort;
		Relay.ConnectServer();
	}

	private TGTCPRelay GetRelay()
	{
		// Adds the relay to this GameObject on first use. It then returns TGTCPRelay.Instance,
		// which the added component is expected to have set.
		if (TGTCPRelay.Instance == null)
		{
			gameObject.AddComponent<TGTCPRelay>();
		}
		return TGTCPRelay.Instance;
	}

	private void OnLoginRelay(object InPacket)
	{
		TGMasterInfos.PartyInfo Party = TGMasterInfos.Instance.GetCurrentPartyInfo(true);
		// Party.Leader indexes PartyMembers. If the leader hero is missing, the request carries 0
		// for its id and experience.
		TGHeroes.TGHeroSlot Leader = TGHeroes.Instance.GetHero(Party.PartyMembers[Party.Leader]);
		TGTCPRelay.Instance.SendPacket((int)C2SPacketEnum.CMD_TGPacketC2LReqEnterRaidRoom, new TGPacketC2LReqEnterRaidRoom(
			StageID,
			CurRoomIndex,
			TGMasterInfos.Instance.MasterExp,
			(Leader != null) ? Leader.CharacterInfo.CharacterID : 0,
			(Leader != null) ? Leader.CharacterInfo.Exp : 0,
			GetServerPartyInfo(Party)));
	}

	private void OnResEnterRaidRoom(object InPacket)
	{
		TGPacketL2CResEnterRaidRoom Res = (TGPacketL2CResEnterRaidRoom)InPacket;
		// A refused entry also resets the relay connection through ClearRoom.
		if (!Res.ret)
		{
			ClearRoom();
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, ERR_CODE.FALSE.ToString());
			return;
		}
		CurRoomIndex = Res.roomIndex;
		RaidRoomSlotIdx = Res.slotIndex;
		HostIndex = Res.hostIndex;
		RaidState = RaidStateEnum.IN_RAID_ROOM;
		// Rebuilds exactly four empty slots and four null corps, which the following notices then
		// fill by slot index.
		RaidRoomUsers.Clear();
		CorpsDatas.Clear();
		for (int i = 0; i < RaidRoomUserFixed; ++i)
		{
			RaidRoomUsers.Add(EmptyUser(i));
			CorpsDatas.Add(null);
		}
		if (TGWndRaidRoomList.Instance != null)
		{
			TGWndRaidRoomList.Instance.Hide();
		}
		TGWndOpenHelper.Instance.ShowRaidRoom(null);
	}

	private void OnNotiRaidRoomUserInfo(object InPacket)
	{
		TGPacketL2CNotiRaidRoomUserInfo Noti = (TGPacketL2CNotiRaidRoomUserInfo)InPacket;
		for (int i = 0; i < Noti.userInfos.Length; ++i)
		{
			// A user without a matching party entry keeps its previous corps, because SetUser
			// ignores a null party.
			SetUser(Noti.userInfos[i], (i < Noti.partyInfos.Length) ? Noti.partyInfos[i] : null);
		}
		RefreshRoom();
	}

	private void OnNotiUserEnterRaidRoom(object InPacket)
	{
		TGPacketL2CNotiUserEnterRaidRoom Noti = (TGPacketL2CNotiUserEnterRaidRoom)InPacket;
		SetUser(Noti.userInfo, Noti.partyInfo);
		RefreshRoom();
	}

	private void OnNotiUserLeaveRaidRoom(object InPacket)
	{
		TGPacketL2CNotiUserLeaveRaidRoom Noti = (TGPacketL2CNotiUserLeaveRaidRoom)InPacket;
		if (Noti.slotIndex < 0 || Noti.slotIndex >= RaidRoomUsers.Count)
		{
			return;
		}
		// The old HostIndex must be compared before newHostIndex replaces it, or a departing host
		// would go unnoticed.
		if (Noti.slotIndex == HostIndex)
		{
			MasterLeaveRoom = Noti.slotIndex;
		}
		// Only the user is emptied, and that slot's CorpsDatas entry stays as it was.
		RaidRoomUsers[Noti.slotIndex] = EmptyUser(Noti.slotIndex);
		HostIndex = Noti.newHostIndex;
		if (TGWndRaidRoom.Instance != null)
		{
			TGWndRaidRoom.Instance.LeaveUserBotBtnReset();
		}
		RefreshRoom();
	}

	private void OnNotiPartyInfos(object InPacket)
	{
		TGPacketL2CNotiPartyInfos Noti = (TGPacketL2CNotiPartyInfos)InPacket;
		// Bounded by CorpsDatas, so a notice that arrives before entry (count 0) stores nothing.
		for (int i = 0; i < Noti.partyInfos.Length && i < CorpsDatas.Count; ++i)
		{
			CorpsDatas[i] = Noti.partyInfos[i];
		}
		RefreshRoom();
	}

	private void OnResChangeParty(object InPacket)
	{
		// Party change answers reach only an open room window and are otherwise dropped.
		if (TGWndRaidRoom.Instance != null)
		{
			TGWndRaidRoom.Instance.OnResChangeParty((TGPacketL2CResChangeParty)InPacket);
		}
	}

	private void OnNotiChangeParty(object InPacket)
	{
		if (TGWndRaidRoom.Instance != null)
		{
			TGWndRaidRoom.Instance.OnNotiChangeParty((TGPacketL2CNotiChangeParty)InPacket);
		}
	}

	/// <summary>
	/// A bot fills the first empty slot.
	/// </summary>
	public void ReqAddMercenary()
	{
		// A slot is empty when it has neither a user uid nor a bot. Example: slots user, bot,
		// empty, empty give 2. A full room sends nothing.
		int Slot = RaidRoomUsers.FindIndex(delegate(RaidRoomUserInfo u) { return u.userUid == 0 && u.mercenaryIndex == 0; });
		if (Slot < 0)
		{
			return;
		}
		TGTCPRelay.Instance.SendPacket((int)C2SPacketEnum.CMD_TGPacketC2LReqAddMercenary, new TGPacketC2LReqAddMercenary(Slot));
	}

	private void OnAddMercenary(object InPacket)
	{
		// One handler serves both packet types. The "as" casts tell them apart, and either one
		// fills the bot's slot.
		TGPacketL2CNotiAddMercenary Noti = InPacket as TGPacketL2CNotiAddMercenary;
		if (Noti != null)
		{
			SetUser(Noti.roomUserInfo, Noti.p_partyInfo);
		}
		TGPacketL2CResAddMercenary Res = InPacket as TGPacketL2CResAddMercenary;
		if (Res != null)
		{
			SetUser(Res.roomUserInfo, Res.p_partyInfo);
		}
		RefreshRoom();
	}

	public void ReqInviteFriend(long InFriendUID)
	{
		// The invite time is recorded before sending. A repeat invite to the same friend replaces
		// the earlier time.
		InvitedUserList[InFriendUID] = TGUtil.CurTime();
		TGTCPCommunity.Instance.SendPacket((int)C2SPacketEnum.CMD_TGPacketC2SReqRaidInviteFriend, new TGPacketC2SReqRaidInviteFriend(InFriendUID, CurRoomIndex, StageID));
	}

	/// <summary>
	/// Everyone in the room gets the ready countdown; at its end the host starts the raid.
	/// </summary>
	public void ReqRaidReady()
	{
		// No state check is made here. Until the answer or notice arrives, the state is not
		// IN_RAID_ROOM, so RefreshRoom skips window refreshes.
		RaidState = RaidStateEnum.TRY_REQ_READY_RAID;
		IsReadyError = false;
		TGTCPRelay.Instance.SendPacket((int)C2SPacketEnum.CMD_TGPacketC2LReqRaidStartReady, new TGPacketC2LReqRaidStartReady(0));
	}

	private void OnResRaidStartReady(object InPacket)
	{
		TGPacketL2CResRaidStartReady Res = (TGPacketL2CResRaidStartReady)InPacket;
		// On a refusal the state returns to the room and the error flag is raised. A success
		// changes nothing until the ready notice arrives.
		if (!Res.ret)
		{
			RaidState = RaidStateEnum.IN_RAID_ROOM;
			IsReadyError = true;
		}
	}

	private void OnNotiRaidStartReady(object InPacket)
	{
		IsReadyError = false;
		if (TGWndRaidRoom.Instance != null)
		{
			TGWndRaidRoom.Instance.StartRaidReadyUI();
		}
	}

	public void ReqRaidStart()
	{
		RaidState = RaidStateEnum.TRY_REQ_START_RAID;
		TGTCPRelay.Instance.SendPacket((int)C2SPacketEnum.CMD_TGPacketC2LReqRaidStart, new TGPacketC2LReqRaidStart(0));
	}

	/// <summary>
	/// The host pays the entry points; a refused start returns everyone to the room.
	/// </summary>
	private void OnResRaidStart(object InPacket)
	{
		TGPacketL2CResRaidStart Res = (TGPacketL2CResRaidStart)InPacket;
		if (!Res.ret)
		{
			RaidState = RaidStateEnum.IN_RAID_ROOM;
			IsReadyError = true;
			return;
		}
		// The entry cost is applied locally from the answer. DateTime.Parse throws on text it
		// cannot read.
		TGMasterInfos.Instance.APoint = Res.apoint;
		TGMasterInfos.Instance.BPoint = Res.bpoint;
		TGMasterInfos.Instance.APointUpdateTime = DateTime.Parse(Res.apoint_update_time);
		TGMasterInfos.Instance.BPointUpdateTime = DateTime.Parse(Res.bpoint_update_time);
	}

	private void OnNotiRaidStart(object InPacket)
	{
		// This notice, not the start answer, is what moves the state to IN_RAID. The scene
		// transition runs as a coroutine on the scene manager's object.
		RaidState = RaidStateEnum.IN_RAID;
		IsGetRaidEnd = false;
		IsWin = false;
		TGSceneManager.Instance.StartCoroutine(TGSceneManager.Instance.StartSceneTransition(TGSceneManager.TGScene.TG_RAID));
	}

	public void ReqNoticeLoadingProgress(float InProgress)
	{
		TGTCPRelay.Instance.SendPacket((int)C2SPacketEnum.CMD_TGPacketC2LNotiLoadingProgress, new TGPacketC2LNotiLoadingProgress(InProgress));
	}

	public void ReqSendRaidEndBattle(bool InIsWin)
	{
		TGTCPRelay.Instance.SendPacket((int)C2SPacketEnum.CMD_TGPacketC2LNotiRaidEndBattle, new TGPacketC2LNotiRaidEndBattle(InIsWin));
	}

	private void OnNotiRaidEnd(object InPacket)
	{
		TGPacketL2CNotiRaidEnd Noti = (TGPacketL2CNotiRaidEnd)InPacket;
		IsWin = Noti.isClear;
		IsGetRaidEnd = true;
	}

	/// <summary>
	/// Leaves the room; RaidState is NONE again once the relay answers. InToPrevWindow (the room
	/// window's exit) then closes the room window, going home or back as that window chose.
	/// </summary>
	public void ReqLeaveRaidRoom(bool InToPrevWindow = false)
	{
		LeaveToPrevWindow = InToPrevWindow;
		// With no relay or a dropped connection, the leave finishes at once. OnResLeaveRaidRoom
		// does not read its packet, so null is accepted.
		if (TGTCPRelay.Instance == null || !TGTCPRelay.Instance.IsConnected())
		{
			OnResLeaveRaidRoom(null);
			return;
		}
		RaidState = RaidStateEnum.TRY_LEAVE_RAID_ROOM;
		TGTCPRelay.Instance.SendPacket((int)C2SPacketEnum.CMD_TGPacketC2LReqLeaveRaidRoom, new TGPacketC2LReqLeaveRaidRoom(0));
	}

	private void OnResLeaveRaidRoom(object InPacket)
	{
		// The room is cleared first. Only a leave from the room window then chooses, through
		// IsNeedToGoHome, between the home and back transitions.
		ClearRoom();
		if (LeaveToPrevWindow && TGWndRaidRoom.Instance != null)
		{
			LeaveToPrevWindow = false;
			if (TGWndRaidRoom.Instance.IsNeedToGoHome)
			{
				TGScreenTransition.Instance.StartTransition(TGUITopBar.Instance.OnHomeCallback);
			}
			else
			{
				TGScreenTransition.Instance.StartTransition(TGUITopBar.Instance.OnBackCallback);
			}
		}
	}

	private void OnRoomRemoved(object InPacket)
	{
		TGPacketL2CRoomRemoved Noti = (TGPacketL2CRoomRemoved)InPacket;
		// The state must be read before ClearRoom resets it. A removal during battle or while a
		// request is pending clears silently without a message.
		bool InRoom = RaidState == RaidStateEnum.IN_RAID_ROOM || RaidState == RaidStateEnum.TRY_REQ_READY_RAID;
		ClearRoom();
		if (InRoom && TGWndRaidRoom.Instance != null)
		{
			TGWndOpenHelper.Instance.ShowConfirmWnd(string.Empty, ((ERR_CODE)Noti.errCode).ToString(), TGUIMsg.MsgType.OK, delegate()
			{
				TGScreenTransition.Instance.StartTransition(TGUITopBar.Instance.OnBackCallback);
			});
		}
	}

	/// <summary>
	/// A lost connection ends a leave or a room entry still under way.
	/// </summary>
	private void OnRelayDisconnected(object InPacket)
	{
		// In any other state, for example IN_RAID_ROOM, a disconnect changes nothing here.
		if (RaidState == RaidStateEnum.TRY_LEAVE_RAID_ROOM)
		{
			OnResLeaveRaidRoom(null);
		}
		else if (RaidState == RaidStateEnum.TRY_ENTER_RAID_ROOM)
		{
			ClearRoom();
		}
	}

	/// <summary>
	/// Forgets the room and closes the relay connection, as when returning home.
	/// </summary>
	public void ResetRaidInfoAndDisconnect()
	{
		ClearRoom();
		// ClearRoom leaves invitations alone, so they survive leaving a room and are dropped only
		// here.
		InvitedUserList.Clear();
	}

	private void ClearRoom()
	{
		// DungeonID, StageID, IsPrivateRoom, MaxUltiGauges, MasterLeaveRoom and the battle flags
		// are not reset.
		RaidState = RaidStateEnum.NONE;
		CurRoomIndex = -1;
		RaidRoomSlotIdx = 0;
		HostIndex = 0;
		RaidRoomUsers.Clear();
		CorpsDatas.Clear();
		IsReady.Clear();
		if (TGTCPRelay.Instance != null)
		{
			TGTCPRelay.Instance.ResetConnection();
		}
	}

	private void SetUser(RaidRoomUserInfo InUser, PartyInfo InParty)
	{
		// A null user or an out-of-range slot is ignored, and so is every user while no room is
		// open, because the list is then empty.
		if (InUser == null || InUser.slotIndex < 0 || InUser.slotIndex >= RaidRoomUsers.Count)
		{
			return;
		}
		RaidRoomUsers[InUser.slotIndex] = InUser;
		if (InParty != null)
		{
			CorpsDatas[InUser.slotIndex] = InParty;
		}
	}

	private static RaidRoomUserInfo EmptyUser(int InSlot)
	{
		// Other fields keep their defaults. ReqAddMercenary and HasMercenary treat 0 in userUid
		// and mercenaryIndex as an empty slot.
		RaidRoomUserInfo User = new RaidRoomUserInfo();
		User.slotIndex = InSlot;
		User.userName = string.Empty;
		return User;
	}

	private void RefreshRoom()
	{
		// Refreshes only in IN_RAID_ROOM, so notices that arrive during ready, start or battle
		// update the data without redrawing.
		if (TGWndRaidRoom.Instance != null && RaidState == RaidStateEnum.IN_RAID_ROOM)
		{
			TGWndRaidRoom.Instance.Refresh();
		}
	}
	#endregion

	#region battle relay
	/// <summary>
	/// Messages between the raid's clients go through the relay as a code (TGRaidRelayPacketEnum)
	/// and a JSON text; TGRaid reads the battle ones back with the same keys.
	/// </summary>
	private void SendRelay(TGRaidRelayPacketEnum InCode, JsonWriter InJson)
	{
		// Without a relay the message is dropped.
		if (TGTCPRelay.Instance == null)
		{
			return;
		}
		TGTCPRelay.Instance.SendPacket((int)C2SPacketEnum.CMD_TGPacketC2CRelayPacket, new TGPacketC2CRelayPacket((int)InCode, InJson.ToString()));
	}

	private static JsonWriter Begin()
	{
		JsonWriter Json = new JsonWriter();
		Json.WriteObjectStart();
		return Json;
	}

	private static void Put(JsonWriter InJson, string InKey, object InValue)
	{
		InJson.WritePropertyName(InKey);
		// int is tested before float. A float is widened to double for the writer. Anything else,
		// including the slot positions, goes as ToString() text, and a null value throws.
		if (InValue is bool) InJson.Write((bool)InValue);
		else if (InValue is int) InJson.Write((int)InValue);
		else if (InValue is float) InJson.Write((double)(float)InValue);
		else InJson.Write(InValue.ToString());
	}

	private void Send(TGRaidRelayPacketEnum InCode, params object[] InPairs)
	{
		JsonWriter Json = Begin();
		// Arguments are read as key and value pairs, and a trailing odd argument is ignored.
		// Example: ("SlotIndex", 2, "MaxUltiGauge", 100) writes
		// {"SlotIndex":2,"MaxUltiGauge":100}. A key that is not a string throws.
		for (int i = 0; i + 1 < InPairs.Length; i += 2)
		{
			Put(Json, (string)InPairs[i], InPairs[i + 1]);
		}
		Json.WriteObjectEnd();
		SendRelay(InCode, Json);
	}

	public void ReqC2CSendRelayLoadingFinish(int InSlotIndex, int InFrameCount, int InMaxUltiGauge)
	{
		// OnRelayPacket reads SlotIndex and MaxUltiGauge back by these exact keys. FrameCount is
		// not read here.
		Send(TGRaidRelayPacketEnum.CMD_LoadingFinish, "SlotIndex", InSlotIndex, "FrameCount", InFrameCount, "MaxUltiGauge", InMaxUltiGauge);
	}

	public void ReqC2CSendRelaySyncActGuage(float InProcessTime)
	{
		Send(TGRaidRelayPacketEnum.CMD_SyncActGuage, "ProcessTime", InProcessTime);
	}

	public void ReqC2CSendRelayNotiUseSkill(TGSkillBase InSkill)
	{
		// The skill writes the whole JSON object itself, so this does not use Begin.
		JsonWriter Json = new JsonWriter();
		InSkill.SetSkillPacketData(Json);
		SendRelay(TGRaidRelayPacketEnum.CMD_NotiUseSkill, Json);
	}

	public void ReqC2CSendRelayReqUseUlti(TGSlotPosition InSlotPosition)
	{
		Send(TGRaidRelayPacketEnum.CMD_ReqUseUlti, "SlotPosition", InSlotPosition);
	}

	public void ReqC2CSendRelayReqNextPhase(int InCurrentPhase)
	{
		Send(TGRaidRelayPacketEnum.CMD_ReqNextPhase, "CurrentPhase", InCurrentPhase);
	}

	public void ReqC2CSendRelaySyncUltiGuage(int InCorpsNum, int InUltigauge)
	{
		Send(TGRaidRelayPacketEnum.CMD_SyncUltiGuage, "CorpsNum", InCorpsNum, "Ultigauge", InUltigauge);
	}

	public void ReqC2CSendRelayChangeAggro(TGSlotPosition InSlotPosition, int InTargetCorpsNum)
	{
		Send(TGRaidRelayPacketEnum.CMD_ChangeAggro, "SlotPosition", InSlotPosition, "TargetCorpsNum", InTargetCorpsNum);
	}

	public void ReqC2CSendRelaySyncHP(bool InIsFriendly, TGSlotPosition InSlotPosition, TGBattleCharacter InCaster, TGSkillBase InRelSkill, int InHP, bool InIsHeal, bool InIsCritical, int InAbsorb, bool InNeedDamageEffect, int InEffectIndex, int InSoundEffect, int InContEffectIndex, int InCasterCorpsNum)
	{
		// The first key keeps its In prefix, unlike the others, and readers must use it as
		// written. A missing caster sends INVALID_SLOT_IDX, and a missing skill sends -1.
		Send(TGRaidRelayPacketEnum.CMD_SyncHP,
			"InIsFriendly", InIsFriendly,
			"SlotPosition", InSlotPosition,
			"HP", InHP,
			"IsHeal", InIsHeal,
			"CasterSlotPosition", (InCaster != null) ? InCaster.SlotPosition : TGSlotPosition.INVALID_SLOT_IDX,
			"RelSkill", (InRelSkill != null) ? InRelSkill.SkillTable.Index : -1,
			"IsCritical", InIsCritical,
			"Absorb", InAbsorb,
			"NeedDamageEffect", InNeedDamageEffect,
			"EffectIndex", InEffectIndex,
			"SoundEffect", InSoundEffect,
			"ContEffectIndex", InContEffectIndex,
			"CasterCorpsNum", InCasterCorpsNum);
	}

	public void ReqC2CSendRelayRaidBuff(int InEffectIndex, TGSlotPosition InSlotPosition, TGSlotPosition InCasterSlotPosition, bool InIsOn)
	{
		Send(TGRaidRelayPacketEnum.CMD_RaidBuff, "EffectIndex", InEffectIndex, "SlotPosition", InSlotPosition, "IsOn", InIsOn, "CasterSlotPosition", InCasterSlotPosition);
	}

	public void ReqC2CSendRelaySetTarget(int InCorpsNum, TGSlotPosition InTargetPosition)
	{
		Send(TGRaidRelayPacketEnum.CMD_SetTarget, "CorpsNum", InCorpsNum, "TargetPosition", InTargetPosition);
	}

	public void ReqC2CSendRelayBattleTimeStop(float InStoppedRaidTime)
	{
		Send(TGRaidRelayPacketEnum.CMD_BattleTimeStop, "StoppedRaidTime", InStoppedRaidTime);
	}

	public void ReqC2CSendRelayBattleTimeStart(float InStoppedRaidTime)
	{
		Send(TGRaidRelayPacketEnum.CMD_BattleTimeStart, "StoppedRaidTime", InStoppedRaidTime);
	}

	public void ReqC2CSendRelayRaidChat(int InUserIndex, int InSelectPattern)
	{
		// OnRelayPacket reads both keys back to show the chat in the room window.
		Send(TGRaidRelayPacketEnum.CMD_RaidChat, "UserIndex", InUserIndex, "SelectPattern", InSelectPattern);
	}

	/// <summary>
	/// A partner's loading end and chat are kept here; the battle messages go to the raid.
	/// </summary>
	private void OnRelayPacket(object InPacket)
	{
		TGPacketC2CRelayPacket Packet = InPacket as TGPacketC2CRelayPacket;
		if (Packet == null)
		{
			return;
		}
		// reservedValue carries the TGRaidRelayPacketEnum code. The int casts on the JSON values
		// throw if a value is not an int.
		if (Packet.reservedValue == (int)TGRaidRelayPacketEnum.CMD_LoadingFinish)
		{
			JsonData Json = JsonMapper.ToObject(Packet.message);
			int Slot = (int)Json["SlotIndex"];
			// A slot outside IsReady is ignored, and its gauge is not stored either.
			if (Slot >= 0 && Slot < IsReady.Count)
			{
				IsReady[Slot] = true;
				MaxUltiGauges[Slot] = (int)Json["MaxUltiGauge"];
			}
		}
		else if (Packet.reservedValue == (int)TGRaidRelayPacketEnum.CMD_RaidChat)
		{
			JsonData Json = JsonMapper.ToObject(Packet.message);
			// Chat is shown only while the room window and its chat part exist, and is otherwise
			// dropped.
			if (TGWndRaidRoom.Instance != null && TGWndRaidRoom.Instance.RaidUIChat != null)
			{
				TGWndRaidRoom.Instance.RaidUIChat.OnRecv((int)Json["UserIndex"], (int)Json["SelectPattern"]);
			}
		}
		else if (TGRaid.raidInstance != null)
		{
			TGRaid.raidInstance.OnRelayPacket(Packet);
		}
	}
	#endregion
}
