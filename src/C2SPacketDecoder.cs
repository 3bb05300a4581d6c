/*
 * Turns a received byte array into a filled packet object, with one static method per packet type.
 * Each method builds a new instance of its type and wraps the whole array in a read-only
 * MemoryStream. It puts a BinaryReader over that stream and hands the reader to the instance's
 * StreamDecoding, which does all the field parsing. The stream is disposed before the filled
 * instance is returned. The class keeps no state, so the only order a call needs is that decoding
 * finishes inside StreamDecoding before the stream closes. Nothing here looks at the bytes to
 * choose a method; the caller picks which type the buffer holds.
 */
using System.IO;

/// <summary>
/// Sealed, with no fields and no instance members. Every method follows the same steps: construct,
/// wrap, decode, dispose. A mismatch between the chosen method and the bytes is not detected here,
/// because the wrong type's StreamDecoding simply reads the bytes with its own layout.
/// </summary>
public sealed class C2SPacketDecoder {

		/// <summary>
		/// The whole of bodyBuffer, from offset 0 to its Length, becomes the stream, so this layout
		/// is read from the first byte. A caller holding a larger receive buffer with these bytes
		/// in the middle has to copy out just that range before calling.
		/// </summary>
		public static C2SPacketHeader DecodeC2SPacketHeader(byte[] bodyBuffer) {
				// A fresh object on each call, so returned packets are never shared between calls
				// and the caller owns the result.
				C2SPacketHeader cpacket = new C2SPacketHeader();
				// bodyBuffer.Length is evaluated before MemoryStream sees the array, so a null
				// buffer raises NullReferenceException here rather than ArgumentNullException.
				// Passing false makes the stream read-only, so any write through it throws
				// NotSupportedException. The stream reads the caller's array in place, so that
				// array must not be changed by another thread while this call runs.
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						// Not disposed on its own; the using block closing the stream is what ends
						// its use. It reads multi-byte numbers little-endian, so the bytes 01 00
						// 00 00 read with ReadInt32 give 1. It reads strings as UTF-8, the default
						// for this constructor.
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						// Must run inside the using block, because once the stream is disposed any
						// further read throws ObjectDisposedException. A read past the end of
						// bodyBuffer throws EndOfStreamException, and nothing here catches it. A
						// truncated buffer therefore makes the whole call fail instead of
						// returning a half-filled packet.
						cpacket.StreamDecoding(binaryReader);
				}
				// Bytes left after StreamDecoding stops are ignored, since the stream position is
				// never compared with its length. For example, a 10-byte buffer given to a type
				// that reads 8 bytes decodes without complaint, and the last 2 bytes are dropped.
				return cpacket;
		}

		/// <summary>
		/// Same steps as the method above, for SVCPacketHeader. Each of the two header decoders
		/// reads only the bytes it is given and returns its own type, so the caller chooses which
		/// header layout applies.
		/// </summary>
		public static SVCPacketHeader DecodeSVCPacketHeader(byte[] bodyBuffer) {
				SVCPacketHeader cpacket = new SVCPacketHeader();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		/// <summary>
		/// An empty array becomes a zero-length stream without error. Whether decoding then
		/// succeeds depends only on whether this type's StreamDecoding reads anything, because the
		/// first read of any value would throw EndOfStreamException.
		/// </summary>
		public static TGPacketS2CReqPing DecodeTGPacketS2CReqPing(byte[] bodyBuffer) {
				TGPacketS2CReqPing cpacket = new TGPacketS2CReqPing();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		/// <summary>
		/// Only the constructed type differs between methods. The stream arguments 0 and
		/// bodyBuffer.Length are the same in every method and together cover the full array, so the
		/// MemoryStream constructor never rejects them for range.
		/// </summary>
		public static TGPacketC2SResPing DecodeTGPacketC2SResPing(byte[] bodyBuffer) {
				TGPacketC2SResPing cpacket = new TGPacketC2SResPing();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		/// <summary>
		/// An exception thrown by StreamDecoding leaves this method only after the using block has
		/// disposed the stream, so a failed decode never leaves an open stream behind.
		/// </summary>
		public static TGPacketWebSocketClose DecodeTGPacketWebSocketClose(byte[] bodyBuffer) {
				TGPacketWebSocketClose cpacket = new TGPacketWebSocketClose();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		/// <summary>
		/// Any value StreamDecoding returns is discarded; the result is whatever it wrote into the
		/// instance built on the line before. That is why the same reference that was constructed
		/// is the one returned.
		/// </summary>
		public static TGPacketC2SReqLoginCommunity DecodeTGPacketC2SReqLoginCommunity(byte[] bodyBuffer) {
				TGPacketC2SReqLoginCommunity cpacket = new TGPacketC2SReqLoginCommunity();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		/// <summary>
		/// Decoding the same bytes twice gives two independent objects, because each call builds
		/// its own instance, stream and reader.
		/// </summary>
		public static TGPacketS2CResLoginCommunity DecodeTGPacketS2CResLoginCommunity(byte[] bodyBuffer) {
				TGPacketS2CResLoginCommunity cpacket = new TGPacketS2CResLoginCommunity();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketS2CNotiUserState DecodeTGPacketS2CNotiUserState(byte[] bodyBuffer) {
				TGPacketS2CNotiUserState cpacket = new TGPacketS2CNotiUserState();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		/// <summary>
		/// If StreamDecoding reads a string with ReadString, each string is preceded by a
		/// 7-bit-encoded length. For example, a byte 05 followed by five bytes yields a string
		/// decoded from those five UTF-8 bytes, and a length larger than the bytes left throws
		/// EndOfStreamException.
		/// </summary>
		public static TGPacketS2CSystemMessage DecodeTGPacketS2CSystemMessage(byte[] bodyBuffer) {
				TGPacketS2CSystemMessage cpacket = new TGPacketS2CSystemMessage();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketC2SReqEnterChannel DecodeTGPacketC2SReqEnterChannel(byte[] bodyBuffer) {
				TGPacketC2SReqEnterChannel cpacket = new TGPacketC2SReqEnterChannel();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketS2CResEnterChannel DecodeTGPacketS2CResEnterChannel(byte[] bodyBuffer) {
				TGPacketS2CResEnterChannel cpacket = new TGPacketS2CResEnterChannel();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		/// <summary>
		/// ReadBytes, unlike the fixed-size reads, returns a shorter array instead of throwing when
		/// the buffer ends early. Asking for 16 bytes with 4 left gives a 4-byte array, so a type
		/// that reads this way can decode a short buffer without failing.
		/// </summary>
		public static TGPacketS2CNotiEnterUserInfo DecodeTGPacketS2CNotiEnterUserInfo(byte[] bodyBuffer) {
				TGPacketS2CNotiEnterUserInfo cpacket = new TGPacketS2CNotiEnterUserInfo();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketS2CNotiLeaveUserInfo DecodeTGPacketS2CNotiLeaveUserInfo(byte[] bodyBuffer) {
				TGPacketS2CNotiLeaveUserInfo cpacket = new TGPacketS2CNotiLeaveUserInfo();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketC2SNotiMoveUser DecodeTGPacketC2SNotiMoveUser(byte[] bodyBuffer) {
				TGPacketC2SNotiMoveUser cpacket = new TGPacketC2SNotiMoveUser();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketS2CNotiMoveUser DecodeTGPacketS2CNotiMoveUser(byte[] bodyBuffer) {
				TGPacketS2CNotiMoveUser cpacket = new TGPacketS2CNotiMoveUser();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		/// <summary>
		/// ReadBoolean consumes one byte and treats any nonzero value as true, so a byte 02 decodes
		/// as true, the same as 01.
		/// </summary>
		public static TGPacketC2SReqChatNormal DecodeTGPacketC2SReqChatNormal(byte[] bodyBuffer) {
				TGPacketC2SReqChatNormal cpacket = new TGPacketC2SReqChatNormal();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketS2CResChatNormal DecodeTGPacketS2CResChatNormal(byte[] bodyBuffer) {
				TGPacketS2CResChatNormal cpacket = new TGPacketS2CResChatNormal();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketC2SNotiChatP2P DecodeTGPacketC2SNotiChatP2P(byte[] bodyBuffer) {
				TGPacketC2SNotiChatP2P cpacket = new TGPacketC2SNotiChatP2P();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketS2CNotiChatP2P DecodeTGPacketS2CNotiChatP2P(byte[] bodyBuffer) {
				TGPacketS2CNotiChatP2P cpacket = new TGPacketS2CNotiChatP2P();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		/// <summary>
		/// The class has no fields, so concurrent calls on different buffers share nothing through
		/// this class. Any interference can come only from what a type's StreamDecoding itself
		/// touches.
		/// </summary>
		public static TGPacketS2CNotiFriendStatus DecodeTGPacketS2CNotiFriendStatus(byte[] bodyBuffer) {
				TGPacketS2CNotiFriendStatus cpacket = new TGPacketS2CNotiFriendStatus();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketC2SReqRaidInviteFriend DecodeTGPacketC2SReqRaidInviteFriend(byte[] bodyBuffer) {
				TGPacketC2SReqRaidInviteFriend cpacket = new TGPacketC2SReqRaidInviteFriend();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketS2CResRaidInviteFriend DecodeTGPacketS2CResRaidInviteFriend(byte[] bodyBuffer) {
				TGPacketS2CResRaidInviteFriend cpacket = new TGPacketS2CResRaidInviteFriend();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketS2CNotiRaidInviteFriend DecodeTGPacketS2CNotiRaidInviteFriend(byte[] bodyBuffer) {
				TGPacketS2CNotiRaidInviteFriend cpacket = new TGPacketS2CNotiRaidInviteFriend();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketC2SReqRaidRoomInfo DecodeTGPacketC2SReqRaidRoomInfo(byte[] bodyBuffer) {
				TGPacketC2SReqRaidRoomInfo cpacket = new TGPacketC2SReqRaidRoomInfo();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		/// <summary>
		/// Each fixed-size read advances the stream by its width: 4 bytes for ReadInt32 and
		/// ReadSingle, 8 for ReadInt64 and ReadDouble. A 7-byte buffer met by ReadInt64 throws
		/// EndOfStreamException rather than reading a partial value.
		/// </summary>
		public static TGPacketS2CResRaidRoomInfo DecodeTGPacketS2CResRaidRoomInfo(byte[] bodyBuffer) {
				TGPacketS2CResRaidRoomInfo cpacket = new TGPacketS2CResRaidRoomInfo();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketC2SReqRaidRoomList DecodeTGPacketC2SReqRaidRoomList(byte[] bodyBuffer) {
				TGPacketC2SReqRaidRoomList cpacket = new TGPacketC2SReqRaidRoomList();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketS2CResRaidRoomList DecodeTGPacketS2CResRaidRoomList(byte[] bodyBuffer) {
				TGPacketS2CResRaidRoomList cpacket = new TGPacketS2CResRaidRoomList();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketC2LReqLoginRelayServer DecodeTGPacketC2LReqLoginRelayServer(byte[] bodyBuffer) {
				TGPacketC2LReqLoginRelayServer cpacket = new TGPacketC2LReqLoginRelayServer();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketL2CResLoginRelayServer DecodeTGPacketL2CResLoginRelayServer(byte[] bodyBuffer) {
				TGPacketL2CResLoginRelayServer cpacket = new TGPacketL2CResLoginRelayServer();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		/// <summary>
		/// The stream position starts at 0 for every call, because the stream is created here. No
		/// earlier read on another buffer can shift where this type begins parsing.
		/// </summary>
		public static TGPacketL2CNotiPoorConn DecodeTGPacketL2CNotiPoorConn(byte[] bodyBuffer) {
				TGPacketL2CNotiPoorConn cpacket = new TGPacketL2CNotiPoorConn();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketC2LReqEnterRaidRoom DecodeTGPacketC2LReqEnterRaidRoom(byte[] bodyBuffer) {
				TGPacketC2LReqEnterRaidRoom cpacket = new TGPacketC2LReqEnterRaidRoom();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketL2CResEnterRaidRoom DecodeTGPacketL2CResEnterRaidRoom(byte[] bodyBuffer) {
				TGPacketL2CResEnterRaidRoom cpacket = new TGPacketL2CResEnterRaidRoom();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketL2CNotiUserEnterRaidRoom DecodeTGPacketL2CNotiUserEnterRaidRoom(byte[] bodyBuffer) {
				TGPacketL2CNotiUserEnterRaidRoom cpacket = new TGPacketL2CNotiUserEnterRaidRoom();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketL2CNotiRaidRoomUserInfo DecodeTGPacketL2CNotiRaidRoomUserInfo(byte[] bodyBuffer) {
				TGPacketL2CNotiRaidRoomUserInfo cpacket = new TGPacketL2CNotiRaidRoomUserInfo();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketC2LNotiPartyInfo DecodeTGPacketC2LNotiPartyInfo(byte[] bodyBuffer) {
				TGPacketC2LNotiPartyInfo cpacket = new TGPacketC2LNotiPartyInfo();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		/// <summary>
		/// The reader sees only this array. Any framing before these bytes, such as a separate
		/// header, must already have been removed by the caller; otherwise this type parses that
		/// framing as its own fields.
		/// </summary>
		public static TGPacketL2CNotiPartyInfos DecodeTGPacketL2CNotiPartyInfos(byte[] bodyBuffer) {
				TGPacketL2CNotiPartyInfos cpacket = new TGPacketL2CNotiPartyInfos();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketC2LReqLeaveRaidRoom DecodeTGPacketC2LReqLeaveRaidRoom(byte[] bodyBuffer) {
				TGPacketC2LReqLeaveRaidRoom cpacket = new TGPacketC2LReqLeaveRaidRoom();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketL2CRoomRemoved DecodeTGPacketL2CRoomRemoved(byte[] bodyBuffer) {
				TGPacketL2CRoomRemoved cpacket = new TGPacketL2CRoomRemoved();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketL2CResLeaveRaidRoom DecodeTGPacketL2CResLeaveRaidRoom(byte[] bodyBuffer) {
				TGPacketL2CResLeaveRaidRoom cpacket = new TGPacketL2CResLeaveRaidRoom();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketL2CNotiUserLeaveRaidRoom DecodeTGPacketL2CNotiUserLeaveRaidRoom(byte[] bodyBuffer) {
				TGPacketL2CNotiUserLeaveRaidRoom cpacket = new TGPacketL2CNotiUserLeaveRaidRoom();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketC2LReqChangeParty DecodeTGPacketC2LReqChangeParty(byte[] bodyBuffer) {
				TGPacketC2LReqChangeParty cpacket = new TGPacketC2LReqChangeParty();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketL2CResChangeParty DecodeTGPacketL2CResChangeParty(byte[] bodyBuffer) {
				TGPacketL2CResChangeParty cpacket = new TGPacketL2CResChangeParty();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		/// <summary>
		/// A packet type whose StreamDecoding reads no fields returns a default-constructed
		/// instance for any buffer, including an empty one, because no read ever reaches the end.
		/// </summary>
		public static TGPacketL2CNotiChangeParty DecodeTGPacketL2CNotiChangeParty(byte[] bodyBuffer) {
				TGPacketL2CNotiChangeParty cpacket = new TGPacketL2CNotiChangeParty();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketC2LReqRaidStartReady DecodeTGPacketC2LReqRaidStartReady(byte[] bodyBuffer) {
				TGPacketC2LReqRaidStartReady cpacket = new TGPacketC2LReqRaidStartReady();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketL2CResRaidStartReady DecodeTGPacketL2CResRaidStartReady(byte[] bodyBuffer) {
				TGPacketL2CResRaidStartReady cpacket = new TGPacketL2CResRaidStartReady();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketL2CNotiRaidStartReady DecodeTGPacketL2CNotiRaidStartReady(byte[] bodyBuffer) {
				TGPacketL2CNotiRaidStartReady cpacket = new TGPacketL2CNotiRaidStartReady();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketC2LReqRaidStart DecodeTGPacketC2LReqRaidStart(byte[] bodyBuffer) {
				TGPacketC2LReqRaidStart cpacket = new TGPacketC2LReqRaidStart();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketL2CResRaidStart DecodeTGPacketL2CResRaidStart(byte[] bodyBuffer) {
				TGPacketL2CResRaidStart cpacket = new TGPacketL2CResRaidStart();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		/// <summary>
		/// The using block guarantees the stream is disposed on both the normal path and the
		/// exception path. Returning cpacket after the block is valid only because decoding has
		/// already finished by then.
		/// </summary>
		public static TGPacketL2CNotiRaidStart DecodeTGPacketL2CNotiRaidStart(byte[] bodyBuffer) {
				TGPacketL2CNotiRaidStart cpacket = new TGPacketL2CNotiRaidStart();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketC2LNotiLoadingProgress DecodeTGPacketC2LNotiLoadingProgress(byte[] bodyBuffer) {
				TGPacketC2LNotiLoadingProgress cpacket = new TGPacketC2LNotiLoadingProgress();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketL2CNotiLoadingProgress DecodeTGPacketL2CNotiLoadingProgress(byte[] bodyBuffer) {
				TGPacketL2CNotiLoadingProgress cpacket = new TGPacketL2CNotiLoadingProgress();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketC2LReqRaidLoadingFinish DecodeTGPacketC2LReqRaidLoadingFinish(byte[] bodyBuffer) {
				TGPacketC2LReqRaidLoadingFinish cpacket = new TGPacketC2LReqRaidLoadingFinish();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketL2CResRaidLoadingFinish DecodeTGPacketL2CResRaidLoadingFinish(byte[] bodyBuffer) {
				TGPacketL2CResRaidLoadingFinish cpacket = new TGPacketL2CResRaidLoadingFinish();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketC2LNotiRaidLoadingFinish DecodeTGPacketC2LNotiRaidLoadingFinish(byte[] bodyBuffer) {
				TGPacketC2LNotiRaidLoadingFinish cpacket = new TGPacketC2LNotiRaidLoadingFinish();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		/// <summary>
		/// Reading strings with ReadChars also decodes UTF-8. Characters outside the single-byte
		/// range take several bytes each, so a count of characters does not equal a count of bytes
		/// consumed.
		/// </summary>
		public static TGPacketC2LNotiRaidEndBattle DecodeTGPacketC2LNotiRaidEndBattle(byte[] bodyBuffer) {
				TGPacketC2LNotiRaidEndBattle cpacket = new TGPacketC2LNotiRaidEndBattle();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketL2CNotiRaidEnd DecodeTGPacketL2CNotiRaidEnd(byte[] bodyBuffer) {
				TGPacketL2CNotiRaidEnd cpacket = new TGPacketL2CNotiRaidEnd();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketC2CRelayPacket DecodeTGPacketC2CRelayPacket(byte[] bodyBuffer) {
				TGPacketC2CRelayPacket cpacket = new TGPacketC2CRelayPacket();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		/// <summary>
		/// Nothing in this class maps bytes to a method. Adding a packet type needs one more method
		/// of this shape, and the code that chooses which decoder to call must be given the new one
		/// too.
		/// </summary>
		public static TGPacketC2LReqAddMercenary DecodeTGPacketC2LReqAddMercenary(byte[] bodyBuffer) {
				TGPacketC2LReqAddMercenary cpacket = new TGPacketC2LReqAddMercenary();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		public static TGPacketL2CResAddMercenary DecodeTGPacketL2CResAddMercenary(byte[] bodyBuffer) {
				TGPacketL2CResAddMercenary cpacket = new TGPacketL2CResAddMercenary();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

		/// <summary>
		/// Like every method above, this returns a new instance filled only by its own
		/// StreamDecoding. A malformed buffer surfaces as an exception from the reader, not as a
		/// null return.
		/// </summary>
		public static TGPacketL2CNotiAddMercenary DecodeTGPacketL2CNotiAddMercenary(byte[] bodyBuffer) {
				TGPacketL2CNotiAddMercenary cpacket = new TGPacketL2CNotiAddMercenary();
				using (Stream memoryStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false)) {
						BinaryReader binaryReader = new BinaryReader(memoryStream);
						cpacket.StreamDecoding(binaryReader);
				}
				return cpacket;
		}

}
