/// <summary>
/// Numeric codes for client, server and relay messaging, kept as plain enums. PacketVariables holds
/// three size constants. C2SPacketEnum, RelayPacketCode and TGRaidRelayPacketEnum number the
/// message kinds. ERR_CODE numbers results, and the remaining enums number connection, room, user
/// and socket states. Many members have explicit values, so any code that casts stored or received
/// integers to these enums depends on those numbers staying fixed.
/// </summary>
public enum PacketVariables
{
	WEBSOCKET_HEADER_SIZE = 6,
	C2S_PKT_HDR_SIZE = 18,
	/// <summary>
	/// Two more than C2S_PKT_HDR_SIZE, at 20 against 18.
	/// </summary>
	RELAY_PKT_HDR_SIZE = 20
}

public enum RAID_ROOM_STATE
{
	NONE,
	START,
	END
}

public enum ERR_CODE
{
	/// <summary>
	/// Members are listed out of numeric order. The implicit members after NONE count up from 0, so
	/// OK is 1, FALSE is 2, RAID_ALREADY_IN_ROOM is 3 and RAID_MAKE_ROOM_INVALID_SCHEDULE is 5.
	/// </summary>
	RAID_LEAVE_ROOM_LONGLOADING = 3000,
	RAID_INVITE_USER_NOT_ONLINE = 2004,
	RAID_START_FAIL_READY = 2003,
	RAID_START_FAIL_FULL = 2002,
	RAID_START_FAIL_BP = 2001,
	RAID_START_FAIL_UNKNOWN = 2000,
	RAID_ROOM_BATTLE_END = 1001,
	RAID_ROOM_HOST_LEAVE = 1000,
	NONE = 0,
	OK,
	FALSE,
	RAID_ALREADY_IN_ROOM,
	RAID_MAKE_ROOM_FAIL,
	RAID_MAKE_ROOM_INVALID_SCHEDULE
}

public enum RelayPacketCode
{
	/// <summary>
	/// Relay codes go up in steps of 10, from 10 to 50.
	/// </summary>
	RELAY_PING = 10,
	RELAY_SQUARE_ACTION_CHARACTER = 20,
	RELAY_GAME_VEHICLE_TRANSFORM = 30,
	RELAY_GAME_VEHICLE_STATE = 40,
	RELAY_GAME_VEHICLE_SYNC = 50
}

public enum RELAY_STATE
{
	NONE,
	RELOGIN,
	INRAIDROOM
}

public enum C2SPacketEnum
{
	/// <summary>
	/// Codes are grouped in bands of hundreds and thousands, and a request and its response often
	/// take adjacent values: ReqLoginCommunity is 1000 and ResLoginCommunity is 1001, and
	/// ReqRaidStart is 3303 and ResRaidStart is 3304.
	/// </summary>
	CMD_NONE = 0,
	CMD_C2SPacketHeader = 100,
	CMD_SVCPacketHeader = 101,
	CMD_TGPacketS2CReqPing = 200,
	CMD_TGPacketC2SResPing = 201,
	CMD_TGPacketWebSocketClose = 202,
	CMD_TGPacketC2SReqLoginCommunity = 1000,
	CMD_TGPacketS2CResLoginCommunity = 1001,
	CMD_TGPacketS2CNotiUserState = 1002,
	CMD_TGPacketS2CSystemMessage = 1003,
	CMD_TGPacketC2SReqEnterChannel = 1100,
	CMD_TGPacketS2CResEnterChannel = 1101,
	CMD_TGPacketS2CNotiEnterUserInfo = 1102,
	CMD_TGPacketS2CNotiLeaveUserInfo = 1103,
	CMD_TGPacketC2SNotiMoveUser = 1104,
	CMD_TGPacketS2CNotiMoveUser = 1105,
	CMD_TGPacketC2SReqChatNormal = 1106,
	CMD_TGPacketS2CResChatNormal = 1107,
	CMD_TGPacketC2SNotiChatP2P = 1108,
	CMD_TGPacketS2CNotiChatP2P = 1109,
	CMD_TGPacketS2CNotiFriendStatus = 1200,
	CMD_TGPacketC2SReqRaidInviteFriend = 1500,
	CMD_TGPacketS2CResRaidInviteFriend = 1501,
	CMD_TGPacketS2CNotiRaidInviteFriend = 1502,
	CMD_TGPacketC2SReqRaidRoomInfo = 1600,
	CMD_TGPacketS2CResRaidRoomInfo = 1601,
	CMD_TGPacketC2SReqRaidRoomList = 1602,
	CMD_TGPacketS2CResRaidRoomList = 1603,
	CMD_TGPacketC2LReqLoginRelayServer = 3000,
	CMD_TGPacketL2CResLoginRelayServer = 3001,
	CMD_TGPacketL2CNotiPoorConn = 3002,
	CMD_TGPacketC2LReqEnterRaidRoom = 3100,
	CMD_TGPacketL2CResEnterRaidRoom = 3101,
	CMD_TGPacketL2CNotiUserEnterRaidRoom = 3102,
	CMD_TGPacketL2CNotiRaidRoomUserInfo = 3103,
	CMD_TGPacketC2LNotiPartyInfo = 3104,
	CMD_TGPacketL2CNotiPartyInfos = 3105,
	CMD_TGPacketC2LReqLeaveRaidRoom = 3106,
	CMD_TGPacketL2CRoomRemoved = 3107,
	CMD_TGPacketL2CResLeaveRaidRoom = 3108,
	CMD_TGPacketL2CNotiUserLeaveRaidRoom = 3109,
	CMD_TGPacketC2LReqChangeParty = 3200,
	CMD_TGPacketL2CResChangeParty = 3201,
	CMD_TGPacketL2CNotiChangeParty = 3202,
	CMD_TGPacketC2LReqRaidStartReady = 3300,
	CMD_TGPacketL2CResRaidStartReady = 3301,
	CMD_TGPacketL2CNotiRaidStartReady = 3302,
	CMD_TGPacketC2LReqRaidStart = 3303,
	CMD_TGPacketL2CResRaidStart = 3304,
	CMD_TGPacketL2CNotiRaidStart = 3305,
	CMD_TGPacketC2LNotiLoadingProgress = 3306,
	CMD_TGPacketL2CNotiLoadingProgress = 3307,
	CMD_TGPacketC2LReqRaidLoadingFinish = 3308,
	CMD_TGPacketL2CResRaidLoadingFinish = 3309,
	CMD_TGPacketC2LNotiRaidLoadingFinish = 3310,
	CMD_TGPacketC2LNotiRaidEndBattle = 3311,
	CMD_TGPacketL2CNotiRaidEnd = 3312,
	CMD_TGPacketC2CRelayPacket = 3400,
	CMD_TGPacketC2LReqAddMercenary = 4000,
	CMD_TGPacketL2CResAddMercenary = 4001,
	CMD_TGPacketL2CNotiAddMercenary = 4002,
	/// <summary>
	/// One above the highest command, 4002 + 1.
	/// </summary>
	CMD_MAX = 4003
}

public enum TGRaidRelayPacketEnum
{
	CMD_LoadingFinish,
	CMD_SyncActGuage,
	/// <summary>
	/// Implicit members count up from each explicit one, so CMD_ReqUseUlti is 101, CMD_SyncHP is
	/// 201, CMD_BattleTimeStart is 251 and CMD_SyncActGuage is 1.
	/// </summary>
	CMD_NotiUseSkill = 100,
	CMD_ReqUseUlti,
	CMD_ReqNextPhase,
	CMD_SyncUltiGuage,
	CMD_ChangeAggro = 200,
	CMD_SyncHP,
	CMD_RaidBuff,
	CMD_SetTarget,
	CMD_BattleTimeStop = 250,
	CMD_BattleTimeStart,
	CMD_RaidChat = 300
}

public enum ClientSocketCodes
{
	SUCCESS,
	/// <summary>
	/// SUCCESS is 0, so a default-initialized value reads as SUCCESS.
	/// </summary>
	ERROR = 1,
	NO_DATA = 2
}
