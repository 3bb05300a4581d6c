/*
 * Routes a protocol ID to the decoder or encoder for that packet type, so callers handle every
 * packet body through two entry points keyed by cmd. Decode hands the raw body bytes to the
 * matching C2SPacketDecoder method and returns the result as a plain object. Encode casts the
 * given object to the packet class for that ID and passes it to the matching C2SPacketEncoder
 * method. Both switches list the same IDs in the same order, and both return null for an ID they
 * lack, so a new packet type must get a case in both or it cannot round-trip.
 */
using System;
using UnityEngine;
using common;
using RalnoNor;

/// <summary>
/// Has no fields, and both members are static, so no instance or call order is needed. One cmd
/// value picks the same packet type in both directions.
/// </summary>
public sealed class C2SPacketCoder
{
    /// <summary>
    /// Gets its result by looking up cmd and delegating. The body is passed on unchanged, and the
    /// caller casts the returned object to the class for that cmd. For example, cmd equal to
    /// C2L_REQ_ADD_MERCENARY returns whatever DecodeTGPacketC2LReqAddMercenary builds from
    /// bodyBuffer. What a null or too-short buffer does is left to each decoder.
    /// </summary>
    public static object Decode(int cmd,
                                         Byte[] bodyBuffer)
    {
        // Each case returns directly, and C# allows no fall-through, so the cases can be reordered
        // without changing behaviour. Only the integer value of cmd matters, not which prefix its
        // constant name carries.
        switch (cmd)
        {
            // The REQ, RES and NOTI constants sharing a stem are distinct IDs with separate
            // decoders. A body must therefore be decoded with exactly the ID it was sent under, or
            // it is read with another packet's layout.
            case TGProtocol.ProtocolID.C2L_REQ_ENTER_RAID_ROOM:
                return C2SPacketDecoder.DecodeTGPacketC2LReqEnterRaidRoom(bodyBuffer);
            case TGProtocol.ProtocolID.L2C_RES_ENTER_RAID_ROOM:
                return C2SPacketDecoder.DecodeTGPacketL2CResEnterRaidRoom(bodyBuffer);
            case TGProtocol.ProtocolID.L2C_NOTI_USER_ENTER_RAID_ROOM:
                return C2SPacketDecoder.DecodeTGPacketL2CNotiUserEnterRaidRoom(bodyBuffer);
            case TGProtocol.ProtocolID.L2C_NOTI_RAID_ROOM_USER_INFO:
                return C2SPacketDecoder.DecodeTGPacketL2CNotiRaidRoomUserInfo(bodyBuffer);
            // C2L_NOTI_PARTY_INFO and L2C_NOTI_PARTY_INFOS differ only by a trailing S but map to
            // different decoders, so confusing the two constants decodes the wrong layout.
            case TGProtocol.ProtocolID.C2L_NOTI_PARTY_INFO:
                return C2SPacketDecoder.DecodeTGPacketC2LNotiPartyInfo(bodyBuffer);
            case TGProtocol.ProtocolID.L2C_NOTI_PARTY_INFOS:
                return C2SPacketDecoder.DecodeTGPacketL2CNotiPartyInfos(bodyBuffer);
            case TGProtocol.ProtocolID.C2L_REQ_LEAVE_RAID_ROOM:
                return C2SPacketDecoder.DecodeTGPacketC2LReqLeaveRaidRoom(bodyBuffer);
            // L2C_ROOM_REMOVED sits among the leave cases but has its own ID and decoder, separate
            // from L2C_RES_LEAVE_RAID_ROOM.
            case TGProtocol.ProtocolID.L2C_ROOM_REMOVED:
                return C2SPacketDecoder.DecodeTGPacketL2CRoomRemoved(bodyBuffer);
            case TGProtocol.ProtocolID.L2C_RES_LEAVE_RAID_ROOM:
                return C2SPacketDecoder.DecodeTGPacketL2CResLeaveRaidRoom(bodyBuffer);
            case TGProtocol.ProtocolID.L2C_NOTI_USER_LEAVE_RAID_ROOM:
                return C2SPacketDecoder.DecodeTGPacketL2CNotiUserLeaveRaidRoom(bodyBuffer);
            // From here the C2S and S2C constants mix freely with the C2L and L2C ones above. The
            // switch treats them alike as long as no two share a value, which the compiler
            // enforces for case labels.
            case TGProtocol.ProtocolID.C2S_REQ_ENTER_CHANNEL:
                return C2SPacketDecoder.DecodeTGPacketC2SReqEnterChannel(bodyBuffer);
            case TGProtocol.ProtocolID.S2C_RES_ENTER_CHANNEL:
                return C2SPacketDecoder.DecodeTGPacketS2CResEnterChannel(bodyBuffer);
            case TGProtocol.ProtocolID.S2C_NOTI_ENTER_USER_INFO:
                return C2SPacketDecoder.DecodeTGPacketS2CNotiEnterUserInfo(bodyBuffer);
            case TGProtocol.ProtocolID.S2C_NOTI_LEAVE_USER_INFO:
                return C2SPacketDecoder.DecodeTGPacketS2CNotiLeaveUserInfo(bodyBuffer);
            case TGProtocol.ProtocolID.C2S_NOTI_MOVE_USER:
                return C2SPacketDecoder.DecodeTGPacketC2SNotiMoveUser(bodyBuffer);
            case TGProtocol.ProtocolID.S2C_NOTI_MOVE_USER:
                return C2SPacketDecoder.DecodeTGPacketS2CNotiMoveUser(bodyBuffer);
            // Chat requests and responses each have their own ID, and the C2S and S2C P2P variants
            // are likewise split, so each direction keeps its own body layout.
            case TGProtocol.ProtocolID.C2S_REQ_CHAT_NORMAL:
                return C2SPacketDecoder.DecodeTGPacketC2SReqChatNormal(bodyBuffer);
            case TGProtocol.ProtocolID.S2C_RES_CHAT_NORMAL:
                return C2SPacketDecoder.DecodeTGPacketS2CResChatNormal(bodyBuffer);
            case TGProtocol.ProtocolID.C2S_NOTI_CHAT_P2P:
                return C2SPacketDecoder.DecodeTGPacketC2SNotiChatP2P(bodyBuffer);
            case TGProtocol.ProtocolID.S2C_NOTI_CHAT_P2P:
                return C2SPacketDecoder.DecodeTGPacketS2CNotiChatP2P(bodyBuffer);
            case TGProtocol.ProtocolID.C2S_REQ_LOGIN_COMMUNITY:
                return C2SPacketDecoder.DecodeTGPacketC2SReqLoginCommunity(bodyBuffer);
            case TGProtocol.ProtocolID.S2C_RES_LOGIN_COMMUNITY:
                return C2SPacketDecoder.DecodeTGPacketS2CResLoginCommunity(bodyBuffer);
            case TGProtocol.ProtocolID.S2C_NOTI_USER_STATE:
                return C2SPacketDecoder.DecodeTGPacketS2CNotiUserState(bodyBuffer);
            case TGProtocol.ProtocolID.S2C_SYSTEM_MESSAGE:
                return C2SPacketDecoder.DecodeTGPacketS2CSystemMessage(bodyBuffer);
            // The info and list queries for raid rooms are four separate IDs. A list response is
            // not decoded through the info decoder, even though the names are close.
            case TGProtocol.ProtocolID.C2S_REQ_RAID_ROOM_INFO:
                return C2SPacketDecoder.DecodeTGPacketC2SReqRaidRoomInfo(bodyBuffer);
            case TGProtocol.ProtocolID.S2C_RES_RAID_ROOM_INFO:
                return C2SPacketDecoder.DecodeTGPacketS2CResRaidRoomInfo(bodyBuffer);
            case TGProtocol.ProtocolID.C2S_REQ_RAID_ROOM_LIST:
                return C2SPacketDecoder.DecodeTGPacketC2SReqRaidRoomList(bodyBuffer);
            case TGProtocol.ProtocolID.S2C_RES_RAID_ROOM_LIST:
                return C2SPacketDecoder.DecodeTGPacketS2CResRaidRoomList(bodyBuffer);
            // The three ADD_MERCENARY IDs decode into TGPacketC2LReqAddMercenary,
            // TGPacketL2CResAddMercenary and TGPacketL2CNotiAddMercenary. The request carries only
            // a slot index, while the response and notification carry more fields.
            case TGProtocol.ProtocolID.C2L_REQ_ADD_MERCENARY:
                return C2SPacketDecoder.DecodeTGPacketC2LReqAddMercenary(bodyBuffer);
            case TGProtocol.ProtocolID.L2C_RES_ADD_MERCENARY:
                return C2SPacketDecoder.DecodeTGPacketL2CResAddMercenary(bodyBuffer);
            case TGProtocol.ProtocolID.L2C_NOTI_ADD_MERCENARY:
                return C2SPacketDecoder.DecodeTGPacketL2CNotiAddMercenary(bodyBuffer);
            // This label comes from SVCPacketHeader rather than TGProtocol. C# requires a case
            // label to be a compile-time constant distinct from every other label, so its value
            // cannot equal any TGProtocol ID here without a build error.
            case SVCPacketHeader.ProtocolID:
                return C2SPacketDecoder.DecodeSVCPacketHeader(bodyBuffer);
            // The ping request carries the S2C prefix and its response the C2S prefix, the reverse
            // of most request/response pairs above. Each still maps to its own decoder.
            case TGProtocol.ProtocolID.S2C_REQ_PING:
                return C2SPacketDecoder.DecodeTGPacketS2CReqPing(bodyBuffer);
            case TGProtocol.ProtocolID.C2S_RES_PING:
                return C2SPacketDecoder.DecodeTGPacketC2SResPing(bodyBuffer);
            // WEBSOCKET_CLOSE is decoded into a packet object like any other ID, so a close notice
            // reaches the caller through the same return path.
            case TGProtocol.ProtocolID.WEBSOCKET_CLOSE:
                return C2SPacketDecoder.DecodeTGPacketWebSocketClose(bodyBuffer);
            case TGProtocol.ProtocolID.C2S_REQ_RAID_INVITE_FRIEND:
                return C2SPacketDecoder.DecodeTGPacketC2SReqRaidInviteFriend(bodyBuffer);
            case TGProtocol.ProtocolID.S2C_RES_RAID_INVITE_FRIEND:
                return C2SPacketDecoder.DecodeTGPacketS2CResRaidInviteFriend(bodyBuffer);
            case TGProtocol.ProtocolID.S2C_NOTI_RAID_INVITE_FRIEND:
                return C2SPacketDecoder.DecodeTGPacketS2CNotiRaidInviteFriend(bodyBuffer);
            // The relay-server login pair and L2C_NOTI_POOR_CONN are routed like the others, by
            // their values alone.
            case TGProtocol.ProtocolID.C2L_REQ_LOGIN_RELAY_SERVER:
                return C2SPacketDecoder.DecodeTGPacketC2LReqLoginRelayServer(bodyBuffer);
            case TGProtocol.ProtocolID.L2C_RES_LOGIN_RELAY_SERVER:
                return C2SPacketDecoder.DecodeTGPacketL2CResLoginRelayServer(bodyBuffer);
            case TGProtocol.ProtocolID.L2C_NOTI_POOR_CONN:
                return C2SPacketDecoder.DecodeTGPacketL2CNotiPoorConn(bodyBuffer);
            // Start-ready and start each have REQ, RES and NOTI IDs, making six distinct labels
            // that must all stay unique.
            case TGProtocol.ProtocolID.C2L_REQ_RAID_START_READY:
                return C2SPacketDecoder.DecodeTGPacketC2LReqRaidStartReady(bodyBuffer);
            case TGProtocol.ProtocolID.L2C_RES_RAID_START_READY:
                return C2SPacketDecoder.DecodeTGPacketL2CResRaidStartReady(bodyBuffer);
            case TGProtocol.ProtocolID.L2C_NOTI_RAID_START_READY:
                return C2SPacketDecoder.DecodeTGPacketL2CNotiRaidStartReady(bodyBuffer);
            case TGProtocol.ProtocolID.C2L_REQ_RAID_START:
                return C2SPacketDecoder.DecodeTGPacketC2LReqRaidStart(bodyBuffer);
            case TGProtocol.ProtocolID.L2C_RES_RAID_START:
                return C2SPacketDecoder.DecodeTGPacketL2CResRaidStart(bodyBuffer);
            case TGProtocol.ProtocolID.L2C_NOTI_RAID_START:
                return C2SPacketDecoder.DecodeTGPacketL2CNotiRaidStart(bodyBuffer);
            case TGProtocol.ProtocolID.C2L_NOTI_LOADING_PROGRESS:
                return C2SPacketDecoder.DecodeTGPacketC2LNotiLoadingProgress(bodyBuffer);
            case TGProtocol.ProtocolID.L2C_NOTI_LOADING_PROGRESS:
                return C2SPacketDecoder.DecodeTGPacketL2CNotiLoadingProgress(bodyBuffer);
            // Loading finish has a C2L NOTI but an L2C RES and no L2C NOTI. Only the IDs listed
            // here are recognised; any other variant falls to default.
            case TGProtocol.ProtocolID.C2L_REQ_RAID_LOADING_FINISH:
                return C2SPacketDecoder.DecodeTGPacketC2LReqRaidLoadingFinish(bodyBuffer);
            case TGProtocol.ProtocolID.L2C_RES_RAID_LOADING_FINISH:
                return C2SPacketDecoder.DecodeTGPacketL2CResRaidLoadingFinish(bodyBuffer);
            case TGProtocol.ProtocolID.C2L_NOTI_RAID_LOADING_FINISH:
                return C2SPacketDecoder.DecodeTGPacketC2LNotiRaidLoadingFinish(bodyBuffer);
            case TGProtocol.ProtocolID.C2L_NOTI_RAID_END_BATTLE:
                return C2SPacketDecoder.DecodeTGPacketC2LNotiRaidEndBattle(bodyBuffer);
            case TGProtocol.ProtocolID.L2C_NOTI_RAID_END:
                return C2SPacketDecoder.DecodeTGPacketL2CNotiRaidEnd(bodyBuffer);
            // The same constant-label rule as for SVCPacketHeader applies.
            // C2SPacketHeader.ProtocolID must differ from SVCPacketHeader.ProtocolID and from
            // every TGProtocol ID used above.
            case C2SPacketHeader.ProtocolID:
                return C2SPacketDecoder.DecodeC2SPacketHeader(bodyBuffer);
            case TGProtocol.ProtocolID.C2L_REQ_CHANGE_PARTY:
                return C2SPacketDecoder.DecodeTGPacketC2LReqChangeParty(bodyBuffer);
            case TGProtocol.ProtocolID.L2C_RES_CHANGE_PARTY:
                return C2SPacketDecoder.DecodeTGPacketL2CResChangeParty(bodyBuffer);
            case TGProtocol.ProtocolID.L2C_NOTI_CHANGE_PARTY:
                return C2SPacketDecoder.DecodeTGPacketL2CNotiChangeParty(bodyBuffer);
            case TGProtocol.ProtocolID.S2C_NOTI_FRIEND_STATUS:
                return C2SPacketDecoder.DecodeTGPacketS2CNotiFriendStatus(bodyBuffer);
            // C2C_RELAY_PACKET is the last recognised ID, and values after it in the table fall to
            // default.
            case TGProtocol.ProtocolID.C2C_RELAY_PACKET:
                return C2SPacketDecoder.DecodeTGPacketC2CRelayPacket(bodyBuffer);
                
            // Returns null rather than throwing for an unlisted cmd, including an ID that exists
            // in TGProtocol but has no case here. Callers must check for null before casting.
            default:
                return null;
                
        }
    }

    // 클래스를 serialize한다.
    public static byte[] Encode(int cmd,
                                         object packetClass)
    {
        // Mirrors Decode case for case. The cast inside each case ties the ID to one class, and a
        // non-matching object throws InvalidCastException. A null packetClass passes the cast as
        // null and reaches the encoder unchanged.
        switch (cmd)
        {
            // Passing an object whose class does not match cmd fails here, not inside the encoder.
            // For example, cmd C2L_REQ_ENTER_RAID_ROOM with a TGPacketL2CResEnterRaidRoom throws
            // at the cast.
            case TGProtocol.ProtocolID.C2L_REQ_ENTER_RAID_ROOM:
                return C2SPacketEncoder.EncodeTGPacketC2LReqEnterRaidRoom((TGPacketC2LReqEnterRaidRoom)packetClass);
            case TGProtocol.ProtocolID.L2C_RES_ENTER_RAID_ROOM:
                return C2SPacketEncoder.EncodeTGPacketL2CResEnterRaidRoom((TGPacketL2CResEnterRaidRoom)packetClass);
            case TGProtocol.ProtocolID.L2C_NOTI_USER_ENTER_RAID_ROOM:
                return C2SPacketEncoder.EncodeTGPacketL2CNotiUserEnterRaidRoom((TGPacketL2CNotiUserEnterRaidRoom)packetClass);
            case TGProtocol.ProtocolID.L2C_NOTI_RAID_ROOM_USER_INFO:
                return C2SPacketEncoder.EncodeTGPacketL2CNotiRaidRoomUserInfo((TGPacketL2CNotiRaidRoomUserInfo)packetClass);
            case TGProtocol.ProtocolID.C2L_NOTI_PARTY_INFO:
                return C2SPacketEncoder.EncodeTGPacketC2LNotiPartyInfo((TGPacketC2LNotiPartyInfo)packetClass);
            case TGProtocol.ProtocolID.L2C_NOTI_PARTY_INFOS:
                return C2SPacketEncoder.EncodeTGPacketL2CNotiPartyInfos((TGPacketL2CNotiPartyInfos)packetClass);
            case TGProtocol.ProtocolID.C2L_REQ_LEAVE_RAID_ROOM:
                return C2SPacketEncoder.EncodeTGPacketC2LReqLeaveRaidRoom((TGPacketC2LReqLeaveRaidRoom)packetClass);
            case TGProtocol.ProtocolID.L2C_ROOM_REMOVED:
                return C2SPacketEncoder.EncodeTGPacketL2CRoomRemoved((TGPacketL2CRoomRemoved)packetClass);
            case TGProtocol.ProtocolID.L2C_RES_LEAVE_RAID_ROOM:
                return C2SPacketEncoder.EncodeTGPacketL2CResLeaveRaidRoom((TGPacketL2CResLeaveRaidRoom)packetClass);
            case TGProtocol.ProtocolID.L2C_NOTI_USER_LEAVE_RAID_ROOM:
                return C2SPacketEncoder.EncodeTGPacketL2CNotiUserLeaveRaidRoom((TGPacketL2CNotiUserLeaveRaidRoom)packetClass);
            case TGProtocol.ProtocolID.C2S_REQ_ENTER_CHANNEL:
                return C2SPacketEncoder.EncodeTGPacketC2SReqEnterChannel((TGPacketC2SReqEnterChannel)packetClass);
            case TGProtocol.ProtocolID.S2C_RES_ENTER_CHANNEL:
                return C2SPacketEncoder.EncodeTGPacketS2CResEnterChannel((TGPacketS2CResEnterChannel)packetClass);
            case TGProtocol.ProtocolID.S2C_NOTI_ENTER_USER_INFO:
                return C2SPacketEncoder.EncodeTGPacketS2CNotiEnterUserInfo((TGPacketS2CNotiEnterUserInfo)packetClass);
            case TGProtocol.ProtocolID.S2C_NOTI_LEAVE_USER_INFO:
                return C2SPacketEncoder.EncodeTGPacketS2CNotiLeaveUserInfo((TGPacketS2CNotiLeaveUserInfo)packetClass);
            // Each C2S and S2C move-user case casts to its own class, so the two directions cannot
            // share one object even if their fields match.
            case TGProtocol.ProtocolID.C2S_NOTI_MOVE_USER:
                return C2SPacketEncoder.EncodeTGPacketC2SNotiMoveUser((TGPacketC2SNotiMoveUser)packetClass);
            case TGProtocol.ProtocolID.S2C_NOTI_MOVE_USER:
                return C2SPacketEncoder.EncodeTGPacketS2CNotiMoveUser((TGPacketS2CNotiMoveUser)packetClass);
            case TGProtocol.ProtocolID.C2S_REQ_CHAT_NORMAL:
                return C2SPacketEncoder.EncodeTGPacketC2SReqChatNormal((TGPacketC2SReqChatNormal)packetClass);
            case TGProtocol.ProtocolID.S2C_RES_CHAT_NORMAL:
                return C2SPacketEncoder.EncodeTGPacketS2CResChatNormal((TGPacketS2CResChatNormal)packetClass);
            case TGProtocol.ProtocolID.C2S_NOTI_CHAT_P2P:
                return C2SPacketEncoder.EncodeTGPacketC2SNotiChatP2P((TGPacketC2SNotiChatP2P)packetClass);
            case TGProtocol.ProtocolID.S2C_NOTI_CHAT_P2P:
                return C2SPacketEncoder.EncodeTGPacketS2CNotiChatP2P((TGPacketS2CNotiChatP2P)packetClass);
            case TGProtocol.ProtocolID.C2S_REQ_LOGIN_COMMUNITY:
                return C2SPacketEncoder.EncodeTGPacketC2SReqLoginCommunity((TGPacketC2SReqLoginCommunity)packetClass);
            case TGProtocol.ProtocolID.S2C_RES_LOGIN_COMMUNITY:
                return C2SPacketEncoder.EncodeTGPacketS2CResLoginCommunity((TGPacketS2CResLoginCommunity)packetClass);
            case TGProtocol.ProtocolID.S2C_NOTI_USER_STATE:
                return C2SPacketEncoder.EncodeTGPacketS2CNotiUserState((TGPacketS2CNotiUserState)packetClass);
            case TGProtocol.ProtocolID.S2C_SYSTEM_MESSAGE:
                return C2SPacketEncoder.EncodeTGPacketS2CSystemMessage((TGPacketS2CSystemMessage)packetClass);
            case TGProtocol.ProtocolID.C2S_REQ_RAID_ROOM_INFO:
                return C2SPacketEncoder.EncodeTGPacketC2SReqRaidRoomInfo((TGPacketC2SReqRaidRoomInfo)packetClass);
            case TGProtocol.ProtocolID.S2C_RES_RAID_ROOM_INFO:
                return C2SPacketEncoder.EncodeTGPacketS2CResRaidRoomInfo((TGPacketS2CResRaidRoomInfo)packetClass);
            case TGProtocol.ProtocolID.C2S_REQ_RAID_ROOM_LIST:
                return C2SPacketEncoder.EncodeTGPacketC2SReqRaidRoomList((TGPacketC2SReqRaidRoomList)packetClass);
            case TGProtocol.ProtocolID.S2C_RES_RAID_ROOM_LIST:
                return C2SPacketEncoder.EncodeTGPacketS2CResRaidRoomList((TGPacketS2CResRaidRoomList)packetClass);
            // The request cast yields a TGPacketC2LReqAddMercenary, whose StreamEncoding writes
            // one Int32. The response and notification casts target classes that write a slot
            // index followed by two nested structures.
            case TGProtocol.ProtocolID.C2L_REQ_ADD_MERCENARY:
                return C2SPacketEncoder.EncodeTGPacketC2LReqAddMercenary((TGPacketC2LReqAddMercenary)packetClass);
            case TGProtocol.ProtocolID.L2C_RES_ADD_MERCENARY:
                return C2SPacketEncoder.EncodeTGPacketL2CResAddMercenary((TGPacketL2CResAddMercenary)packetClass);
            case TGProtocol.ProtocolID.L2C_NOTI_ADD_MERCENARY:
                return C2SPacketEncoder.EncodeTGPacketL2CNotiAddMercenary((TGPacketL2CNotiAddMercenary)packetClass);
            // The object must be an SVCPacketHeader instance, cast here under the same constant
            // label used in Decode.
            case SVCPacketHeader.ProtocolID:
                return C2SPacketEncoder.EncodeSVCPacketHeader((SVCPacketHeader)packetClass);
            case TGProtocol.ProtocolID.S2C_REQ_PING:
                return C2SPacketEncoder.EncodeTGPacketS2CReqPing((TGPacketS2CReqPing)packetClass);
            case TGProtocol.ProtocolID.C2S_RES_PING:
                return C2SPacketEncoder.EncodeTGPacketC2SResPing((TGPacketC2SResPing)packetClass);
            // A close packet is serialized like any other, so a TGPacketWebSocketClose must be
            // supplied with this ID.
            case TGProtocol.ProtocolID.WEBSOCKET_CLOSE:
                return C2SPacketEncoder.EncodeTGPacketWebSocketClose((TGPacketWebSocketClose)packetClass);
            case TGProtocol.ProtocolID.C2S_REQ_RAID_INVITE_FRIEND:
                return C2SPacketEncoder.EncodeTGPacketC2SReqRaidInviteFriend((TGPacketC2SReqRaidInviteFriend)packetClass);
            case TGProtocol.ProtocolID.S2C_RES_RAID_INVITE_FRIEND:
                return C2SPacketEncoder.EncodeTGPacketS2CResRaidInviteFriend((TGPacketS2CResRaidInviteFriend)packetClass);
            case TGProtocol.ProtocolID.S2C_NOTI_RAID_INVITE_FRIEND:
                return C2SPacketEncoder.EncodeTGPacketS2CNotiRaidInviteFriend((TGPacketS2CNotiRaidInviteFriend)packetClass);
            case TGProtocol.ProtocolID.C2L_REQ_LOGIN_RELAY_SERVER:
                return C2SPacketEncoder.EncodeTGPacketC2LReqLoginRelayServer((TGPacketC2LReqLoginRelayServer)packetClass);
            case TGProtocol.ProtocolID.L2C_RES_LOGIN_RELAY_SERVER:
                return C2SPacketEncoder.EncodeTGPacketL2CResLoginRelayServer((TGPacketL2CResLoginRelayServer)packetClass);
            case TGProtocol.ProtocolID.L2C_NOTI_POOR_CONN:
                return C2SPacketEncoder.EncodeTGPacketL2CNotiPoorConn((TGPacketL2CNotiPoorConn)packetClass);
            case TGProtocol.ProtocolID.C2L_REQ_RAID_START_READY:
                return C2SPacketEncoder.EncodeTGPacketC2LReqRaidStartReady((TGPacketC2LReqRaidStartReady)packetClass);
            case TGProtocol.ProtocolID.L2C_RES_RAID_START_READY:
                return C2SPacketEncoder.EncodeTGPacketL2CResRaidStartReady((TGPacketL2CResRaidStartReady)packetClass);
            case TGProtocol.ProtocolID.L2C_NOTI_RAID_START_READY:
                return C2SPacketEncoder.EncodeTGPacketL2CNotiRaidStartReady((TGPacketL2CNotiRaidStartReady)packetClass);
            case TGProtocol.ProtocolID.C2L_REQ_RAID_START:
                return C2SPacketEncoder.EncodeTGPacketC2LReqRaidStart((TGPacketC2LReqRaidStart)packetClass);
            case TGProtocol.ProtocolID.L2C_RES_RAID_START:
                return C2SPacketEncoder.EncodeTGPacketL2CResRaidStart((TGPacketL2CResRaidStart)packetClass);
            case TGProtocol.ProtocolID.L2C_NOTI_RAID_START:
                return C2SPacketEncoder.EncodeTGPacketL2CNotiRaidStart((TGPacketL2CNotiRaidStart)packetClass);
            case TGProtocol.ProtocolID.C2L_NOTI_LOADING_PROGRESS:
                return C2SPacketEncoder.EncodeTGPacketC2LNotiLoadingProgress((TGPacketC2LNotiLoadingProgress)packetClass);
            case TGProtocol.ProtocolID.L2C_NOTI_LOADING_PROGRESS:
                return C2SPacketEncoder.EncodeTGPacketL2CNotiLoadingProgress((TGPacketL2CNotiLoadingProgress)packetClass);
            case TGProtocol.ProtocolID.C2L_REQ_RAID_LOADING_FINISH:
                return C2SPacketEncoder.EncodeTGPacketC2LReqRaidLoadingFinish((TGPacketC2LReqRaidLoadingFinish)packetClass);
            case TGProtocol.ProtocolID.L2C_RES_RAID_LOADING_FINISH:
                return C2SPacketEncoder.EncodeTGPacketL2CResRaidLoadingFinish((TGPacketL2CResRaidLoadingFinish)packetClass);
            case TGProtocol.ProtocolID.C2L_NOTI_RAID_LOADING_FINISH:
                return C2SPacketEncoder.EncodeTGPacketC2LNotiRaidLoadingFinish((TGPacketC2LNotiRaidLoadingFinish)packetClass);
            case TGProtocol.ProtocolID.C2L_NOTI_RAID_END_BATTLE:
                return C2SPacketEncoder.EncodeTGPacketC2LNotiRaidEndBattle((TGPacketC2LNotiRaidEndBattle)packetClass);
            case TGProtocol.ProtocolID.L2C_NOTI_RAID_END:
                return C2SPacketEncoder.EncodeTGPacketL2CNotiRaidEnd((TGPacketL2CNotiRaidEnd)packetClass);
            // The object must be a C2SPacketHeader instance, the counterpart of the Decode case
            // for the same constant.
            case C2SPacketHeader.ProtocolID:
                return C2SPacketEncoder.EncodeC2SPacketHeader((C2SPacketHeader)packetClass);
            case TGProtocol.ProtocolID.C2L_REQ_CHANGE_PARTY:
                return C2SPacketEncoder.EncodeTGPacketC2LReqChangeParty((TGPacketC2LReqChangeParty)packetClass);
            case TGProtocol.ProtocolID.L2C_RES_CHANGE_PARTY:
                return C2SPacketEncoder.EncodeTGPacketL2CResChangeParty((TGPacketL2CResChangeParty)packetClass);
            case TGProtocol.ProtocolID.L2C_NOTI_CHANGE_PARTY:
                return C2SPacketEncoder.EncodeTGPacketL2CNotiChangeParty((TGPacketL2CNotiChangeParty)packetClass);
            case TGProtocol.ProtocolID.S2C_NOTI_FRIEND_STATUS:
                return C2SPacketEncoder.EncodeTGPacketS2CNotiFriendStatus((TGPacketS2CNotiFriendStatus)packetClass);
            // The relay packet must be a TGPacketC2CRelayPacket instance to pass this cast.
            case TGProtocol.ProtocolID.C2C_RELAY_PACKET:
                return C2SPacketEncoder.EncodeTGPacketC2CRelayPacket((TGPacketC2CRelayPacket)packetClass);
                
            // An unlisted cmd yields null instead of bytes, so a caller that writes the result
            // straight to a stream must check it first.
            default:
                return null;
                
            }
    }
}
