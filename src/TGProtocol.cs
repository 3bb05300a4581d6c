/*
 * Maps each packet of the community, raid room and relay traffic to a named int code. Each name is
 * bound at compile time to its C2SPacketEnum member, so the two lists cannot drift apart. A new
 * packet needs its enum member first, and then a line here. Most flows appear as a request, the
 * response to the sender and a notice to the others, named _REQ_, _RES_ and _NOTI_.
 */
namespace common
{
/// <summary>
/// Protocol IDs of the TCP packets (community, raid room and relay servers) as the int codes that
/// C2SPacketCoder switches on; each is the C2SPacketEnum value of the same packet.
/// </summary>
public class TGProtocol
{
	/// <summary>
	/// Holds nothing but const ints. C# copies const values into every assembly that reads them, so
	/// changing a C2SPacketEnum value needs those assemblies rebuilt as well. TGRaidManager passes
	/// C2SPacketEnum values straight to SetListener and SendPacket, and these constants carry the
	/// same numbers.
	/// </summary>
	public class ProtocolID
	{
		/// <summary>
		/// Entering a raid room: TGRaidManager sends the C2L request on the relay connection once
		/// relay login succeeds. The L2C response sets its slot and the host, and the two notices
		/// fill the four slots.
		/// </summary>
		public const int C2L_REQ_ENTER_RAID_ROOM = (int)C2SPacketEnum.CMD_TGPacketC2LReqEnterRaidRoom;
		public const int L2C_RES_ENTER_RAID_ROOM = (int)C2SPacketEnum.CMD_TGPacketL2CResEnterRaidRoom;
		public const int L2C_NOTI_USER_ENTER_RAID_ROOM = (int)C2SPacketEnum.CMD_TGPacketL2CNotiUserEnterRaidRoom;
		public const int L2C_NOTI_RAID_ROOM_USER_INFO = (int)C2SPacketEnum.CMD_TGPacketL2CNotiRaidRoomUserInfo;
		public const int C2L_NOTI_PARTY_INFO = (int)C2SPacketEnum.CMD_TGPacketC2LNotiPartyInfo;
		public const int L2C_NOTI_PARTY_INFOS = (int)C2SPacketEnum.CMD_TGPacketL2CNotiPartyInfos;
		/// <summary>
		/// Leaving goes through the request and its response. ROOM_REMOVED, whose packet carries
		/// one Int32 errCode, can arrive without a request and also clears the room.
		/// </summary>
		public const int C2L_REQ_LEAVE_RAID_ROOM = (int)C2SPacketEnum.CMD_TGPacketC2LReqLeaveRaidRoom;
		public const int L2C_ROOM_REMOVED = (int)C2SPacketEnum.CMD_TGPacketL2CRoomRemoved;
		public const int L2C_RES_LEAVE_RAID_ROOM = (int)C2SPacketEnum.CMD_TGPacketL2CResLeaveRaidRoom;
		public const int L2C_NOTI_USER_LEAVE_RAID_ROOM = (int)C2SPacketEnum.CMD_TGPacketL2CNotiUserLeaveRaidRoom;
		/// <summary>
		/// Channel, chat, login and user-state packets have no handler in TGRaidManager.
		/// </summary>
		public const int C2S_REQ_ENTER_CHANNEL = (int)C2SPacketEnum.CMD_TGPacketC2SReqEnterChannel;
		public const int S2C_RES_ENTER_CHANNEL = (int)C2SPacketEnum.CMD_TGPacketS2CResEnterChannel;
		public const int S2C_NOTI_ENTER_USER_INFO = (int)C2SPacketEnum.CMD_TGPacketS2CNotiEnterUserInfo;
		public const int S2C_NOTI_LEAVE_USER_INFO = (int)C2SPacketEnum.CMD_TGPacketS2CNotiLeaveUserInfo;
		public const int C2S_NOTI_MOVE_USER = (int)C2SPacketEnum.CMD_TGPacketC2SNotiMoveUser;
		public const int S2C_NOTI_MOVE_USER = (int)C2SPacketEnum.CMD_TGPacketS2CNotiMoveUser;
		public const int C2S_REQ_CHAT_NORMAL = (int)C2SPacketEnum.CMD_TGPacketC2SReqChatNormal;
		public const int S2C_RES_CHAT_NORMAL = (int)C2SPacketEnum.CMD_TGPacketS2CResChatNormal;
		public const int C2S_NOTI_CHAT_P2P = (int)C2SPacketEnum.CMD_TGPacketC2SNotiChatP2P;
		public const int S2C_NOTI_CHAT_P2P = (int)C2SPacketEnum.CMD_TGPacketS2CNotiChatP2P;
		public const int C2S_REQ_LOGIN_COMMUNITY = (int)C2SPacketEnum.CMD_TGPacketC2SReqLoginCommunity;
		public const int S2C_RES_LOGIN_COMMUNITY = (int)C2SPacketEnum.CMD_TGPacketS2CResLoginCommunity;
		public const int S2C_NOTI_USER_STATE = (int)C2SPacketEnum.CMD_TGPacketS2CNotiUserState;
		public const int S2C_SYSTEM_MESSAGE = (int)C2SPacketEnum.CMD_TGPacketS2CSystemMessage;
		/// <summary>
		/// TGRaidManager sends the room-info request and listens for its response on the community
		/// connection. The response names the relay host and port to connect to.
		/// </summary>
		public const int C2S_REQ_RAID_ROOM_INFO = (int)C2SPacketEnum.CMD_TGPacketC2SReqRaidRoomInfo;
		public const int S2C_RES_RAID_ROOM_INFO = (int)C2SPacketEnum.CMD_TGPacketS2CResRaidRoomInfo;
		public const int C2S_REQ_RAID_ROOM_LIST = (int)C2SPacketEnum.CMD_TGPacketC2SReqRaidRoomList;
		public const int S2C_RES_RAID_ROOM_LIST = (int)C2SPacketEnum.CMD_TGPacketS2CResRaidRoomList;
		/// <summary>
		/// TGRaidManager hands both the response and the notice to one handler, and either one
		/// fills the bot's slot.
		/// </summary>
		public const int C2L_REQ_ADD_MERCENARY = (int)C2SPacketEnum.CMD_TGPacketC2LReqAddMercenary;
		public const int L2C_RES_ADD_MERCENARY = (int)C2SPacketEnum.CMD_TGPacketL2CResAddMercenary;
		public const int L2C_NOTI_ADD_MERCENARY = (int)C2SPacketEnum.CMD_TGPacketL2CNotiAddMercenary;
		/// <summary>
		/// In this pair the S2C side is the request and the C2S side is the response, the reverse
		/// of the other pairs.
		/// </summary>
		public const int S2C_REQ_PING = (int)C2SPacketEnum.CMD_TGPacketS2CReqPing;
		public const int C2S_RES_PING = (int)C2SPacketEnum.CMD_TGPacketC2SResPing;
		public const int WEBSOCKET_CLOSE = (int)C2SPacketEnum.CMD_TGPacketWebSocketClose;
		public const int C2S_REQ_RAID_INVITE_FRIEND = (int)C2SPacketEnum.CMD_TGPacketC2SReqRaidInviteFriend;
		public const int S2C_RES_RAID_INVITE_FRIEND = (int)C2SPacketEnum.CMD_TGPacketS2CResRaidInviteFriend;
		public const int S2C_NOTI_RAID_INVITE_FRIEND = (int)C2SPacketEnum.CMD_TGPacketS2CNotiRaidInviteFriend;
		public const int C2L_REQ_LOGIN_RELAY_SERVER = (int)C2SPacketEnum.CMD_TGPacketC2LReqLoginRelayServer;
		public const int L2C_RES_LOGIN_RELAY_SERVER = (int)C2SPacketEnum.CMD_TGPacketL2CResLoginRelayServer;
		public const int L2C_NOTI_POOR_CONN = (int)C2SPacketEnum.CMD_TGPacketL2CNotiPoorConn;
		/// <summary>
		/// Ready comes before start. The ready notice begins every member's countdown UI, and only
		/// the start notice puts TGRaidManager into IN_RAID and loads the raid scene.
		/// </summary>
		public const int C2L_REQ_RAID_START_READY = (int)C2SPacketEnum.CMD_TGPacketC2LReqRaidStartReady;
		public const int L2C_RES_RAID_START_READY = (int)C2SPacketEnum.CMD_TGPacketL2CResRaidStartReady;
		public const int L2C_NOTI_RAID_START_READY = (int)C2SPacketEnum.CMD_TGPacketL2CNotiRaidStartReady;
		public const int C2L_REQ_RAID_START = (int)C2SPacketEnum.CMD_TGPacketC2LReqRaidStart;
		public const int L2C_RES_RAID_START = (int)C2SPacketEnum.CMD_TGPacketL2CResRaidStart;
		public const int L2C_NOTI_RAID_START = (int)C2SPacketEnum.CMD_TGPacketL2CNotiRaidStart;
		public const int C2L_NOTI_LOADING_PROGRESS = (int)C2SPacketEnum.CMD_TGPacketC2LNotiLoadingProgress;
		public const int L2C_NOTI_LOADING_PROGRESS = (int)C2SPacketEnum.CMD_TGPacketL2CNotiLoadingProgress;
		public const int C2L_REQ_RAID_LOADING_FINISH = (int)C2SPacketEnum.CMD_TGPacketC2LReqRaidLoadingFinish;
		public const int L2C_RES_RAID_LOADING_FINISH = (int)C2SPacketEnum.CMD_TGPacketL2CResRaidLoadingFinish;
		public const int C2L_NOTI_RAID_LOADING_FINISH = (int)C2SPacketEnum.CMD_TGPacketC2LNotiRaidLoadingFinish;
		/// <summary>
		/// The client reports its own battle result. The L2C end notice's isClear becomes
		/// TGRaidManager.IsWin.
		/// </summary>
		public const int C2L_NOTI_RAID_END_BATTLE = (int)C2SPacketEnum.CMD_TGPacketC2LNotiRaidEndBattle;
		public const int L2C_NOTI_RAID_END = (int)C2SPacketEnum.CMD_TGPacketL2CNotiRaidEnd;
		public const int C2L_REQ_CHANGE_PARTY = (int)C2SPacketEnum.CMD_TGPacketC2LReqChangeParty;
		public const int L2C_RES_CHANGE_PARTY = (int)C2SPacketEnum.CMD_TGPacketL2CResChangeParty;
		public const int L2C_NOTI_CHANGE_PARTY = (int)C2SPacketEnum.CMD_TGPacketL2CNotiChangeParty;
		public const int S2C_NOTI_FRIEND_STATUS = (int)C2SPacketEnum.CMD_TGPacketS2CNotiFriendStatus;
		/// <summary>
		/// A single code carries every client-to-client battle message. The packet's reservedValue
		/// holds a TGRaidRelayPacketEnum code and its message holds JSON text.
		/// </summary>
		public const int C2C_RELAY_PACKET = (int)C2SPacketEnum.CMD_TGPacketC2CRelayPacket;
	}
}
}
