/*
 * Defines message classes that are turned into and out of a byte stream with BinaryWriter and
 * BinaryReader. Each class holds public fields. StreamEncoding writes them in declaration order
 * with fixed little-endian widths, and StreamDecoding must read them back in exactly the same
 * order and widths, because nothing on the wire marks where one field ends. Strings are sent as a
 * four-byte UTF-8 byte count followed by those bytes. Arrays are sent as a four-byte element count
 * followed by each element's own StreamEncoding output. Every class also offers an empty
 * constructor for decoding into, a field constructor, a copy constructor and a shallow Clone.
 */
using System.IO;
using System.Text;
using System.Net.Sockets;

/// <summary>
/// Carries a single channel id. Its wire form is exactly two bytes because the field is a short,
/// while the response class below carries a channel id as a four-byte int.
/// </summary>
public class TGPacketC2SReqEnterChannel
{
	public	short	channelId;

	public TGPacketC2SReqEnterChannel()
	{
	}

	public TGPacketC2SReqEnterChannel(short p_channelId)
	{
		channelId = p_channelId;
	}
	public TGPacketC2SReqEnterChannel(TGPacketC2SReqEnterChannel p_TGPacketC2SReqEnterChannel)
	{
		channelId = p_TGPacketC2SReqEnterChannel.channelId;
	}
	
	/// <summary>
	/// MemberwiseClone returns a shallow copy typed as object, so callers must cast it. Here the
	/// only field is a value type, so the copy shares nothing with the original.
	/// </summary>
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	/// <summary>
	/// Writes the short as two little-endian bytes. StreamDecoding reads it back with ReadInt16 so
	/// that both sides consume the same width.
	/// </summary>
	public void StreamEncoding( BinaryWriter output )
	{
		output.Write(channelId);
	}
	public void StreamDecoding( BinaryReader src )
	{
		channelId = src.ReadInt16();
	}
};

/// <summary>
/// Holds a result flag, a channel id, an address string and a port. The encoded size is 13 bytes (1
/// + 4 + 4 + 4) plus the UTF-8 byte length of ipAddress.
/// </summary>
public class TGPacketS2CResEnterChannel
{
	public	bool	ret;
	public	int	channelId;
	public	string	ipAddress;
	public	int	port;

	public TGPacketS2CResEnterChannel()
	{
	}

	public TGPacketS2CResEnterChannel(bool p_ret, int p_channelId, string p_ipAddress, int p_port)
	{
		ret = p_ret;
		channelId = p_channelId;
		ipAddress = p_ipAddress;
		port = p_port;
	}
	public TGPacketS2CResEnterChannel(TGPacketS2CResEnterChannel p_TGPacketS2CResEnterChannel)
	{
		ret = p_TGPacketS2CResEnterChannel.ret;
		channelId = p_TGPacketS2CResEnterChannel.channelId;
		ipAddress = p_TGPacketS2CResEnterChannel.ipAddress;
		port = p_TGPacketS2CResEnterChannel.port;
	}
	
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	/// <summary>
	/// Wire order is ret, channelId, length-prefixed ipAddress, then port. StreamDecoding reads in
	/// the same order, so reordering here without the same change there misreads every later field.
	/// </summary>
	public void StreamEncoding( BinaryWriter output )
	{
		output.Write(ret);
		output.Write(channelId);
		// A null ipAddress is replaced by the empty string in the field itself, so encoding leaves
		// the object holding "" rather than null. The wire then carries a zero prefix and no
		// string bytes.
		if (ipAddress == null) {
			ipAddress = string.Empty;
		}
		byte[] temp_ipAddress = Encoding.UTF8.GetBytes(ipAddress);
		// The prefix counts UTF-8 bytes, not characters. For example, "é" has string length 1 but
		// produces a prefix of 2.
		output.Write((int)temp_ipAddress.Length);
		output.Write(temp_ipAddress);
		output.Write(port);
	}
	public void StreamDecoding( BinaryReader src )
	{
		ret = src.ReadBoolean();
		channelId = src.ReadInt32();
        // The size must be non-negative and, on a seekable stream, no larger than the bytes left.
        // For example, Length 20, Position 12 and a prefix of 10 gives 10 > 8, so
        // EndOfStreamException is thrown before any buffer is allocated.
        int data_size_ipAddress = src.ReadInt32();
        if (data_size_ipAddress < 0 || (src.BaseStream.CanSeek && data_size_ipAddress > src.BaseStream.Length - src.BaseStream.Position)) {
            throw new EndOfStreamException();
        }
        // ReadBytes keeps reading until the count is met or the stream ends.
        byte[] data_array_ipAddress = src.ReadBytes( data_size_ipAddress );
        // A zero-length array decodes to the empty string, so a null that was sent as "" comes
        // back as "", not null.
        ipAddress = Encoding.UTF8.GetString(data_array_ipAddress); 
		// port follows the variable-length string, so it is read correctly only if the prefix
		// matched the number of bytes actually written.
		port = src.ReadInt32();
	}
};

/// <summary>
/// Layout is uid (8 bytes), nickname prefix (4) and bytes, clientId (4, unsigned) and selectedHero
/// (8). That is 24 bytes plus the nickname's UTF-8 size; for example, "Kim" gives 27.
/// </summary>
public class TGPacketS2CNotiEnterUserInfo
{
	public	long	uid;
	public	string	nickname;
	public	uint	clientId;
	public	long	selectedHero;

	public TGPacketS2CNotiEnterUserInfo()
	{
	}

	public TGPacketS2CNotiEnterUserInfo(long p_uid, string p_nickname, uint p_clientId, long p_selectedHero)
	{
		uid = p_uid;
		nickname = p_nickname;
		clientId = p_clientId;
		selectedHero = p_selectedHero;
	}
	public TGPacketS2CNotiEnterUserInfo(TGPacketS2CNotiEnterUserInfo p_TGPacketS2CNotiEnterUserInfo)
	{
		uid = p_TGPacketS2CNotiEnterUserInfo.uid;
		nickname = p_TGPacketS2CNotiEnterUserInfo.nickname;
		clientId = p_TGPacketS2CNotiEnterUserInfo.clientId;
		selectedHero = p_TGPacketS2CNotiEnterUserInfo.selectedHero;
	}
	
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	public void StreamEncoding( BinaryWriter output )
	{
		output.Write(uid);
		// Same null-to-empty substitution as the other string fields. It changes the stored
		// nickname as a side effect of encoding.
		if (nickname == null) {
			nickname = string.Empty;
		}
		byte[] temp_nickname = Encoding.UTF8.GetBytes(nickname);
		output.Write((int)temp_nickname.Length);
		output.Write(temp_nickname);
		output.Write(clientId);
		output.Write(selectedHero);
	}
	public void StreamDecoding( BinaryReader src )
	{
		uid = src.ReadInt64();
        int data_size_nickname = src.ReadInt32();
        // A negative prefix always throws. The upper bound is checked only when the stream can
        // seek, since Length and Position are used for it.
        if (data_size_nickname < 0 || (src.BaseStream.CanSeek && data_size_nickname > src.BaseStream.Length - src.BaseStream.Position)) {
            throw new EndOfStreamException();
        }
        byte[] data_array_nickname = src.ReadBytes( data_size_nickname );
        nickname = Encoding.UTF8.GetString(data_array_nickname); 
		// ReadUInt32 matches the uint that BinaryWriter wrote. ReadInt32 would consume the same
		// four bytes, but values above int.MaxValue would come out negative.
		clientId = src.ReadUInt32();
		selectedHero = src.ReadInt64();
	}
};

/// <summary>
/// Fixed 12-byte message: uid as 8 bytes, then clientId as 4 unsigned bytes. With no
/// variable-length fields, decoding needs no bounds checks.
/// </summary>
public class TGPacketS2CNotiLeaveUserInfo
{
	public	long	uid;
	public	uint	clientId;

	public TGPacketS2CNotiLeaveUserInfo()
	{
	}

	public TGPacketS2CNotiLeaveUserInfo(long p_uid, uint p_clientId)
	{
		uid = p_uid;
		clientId = p_clientId;
	}
	public TGPacketS2CNotiLeaveUserInfo(TGPacketS2CNotiLeaveUserInfo p_TGPacketS2CNotiLeaveUserInfo)
	{
		uid = p_TGPacketS2CNotiLeaveUserInfo.uid;
		clientId = p_TGPacketS2CNotiLeaveUserInfo.clientId;
	}
	
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	public void StreamEncoding( BinaryWriter output )
	{
		output.Write(uid);
		output.Write(clientId);
	}
	public void StreamDecoding( BinaryReader src )
	{
		uid = src.ReadInt64();
		clientId = src.ReadUInt32();
	}
};

/// <summary>
/// Holds nine fixed-size fields. The encoded form is always 35 bytes (8+1+4+4+1+8+1+4+4). The class
/// below uses the identical field list and order.
/// </summary>
public class TGPacketC2SNotiMoveUser
{
	public	long	uid;
	public	byte	rotation;
	public	int	fieldIndex;
	public	int	fieldLocation;
	public	bool	isTown;
	public	long	townLocation;
	public	bool	isDungeon;
	public	int	dungeonLocation;
	public	int	defaultCharacter;

	public TGPacketC2SNotiMoveUser()
	{
	}

	public TGPacketC2SNotiMoveUser(long p_uid, byte p_rotation, int p_fieldIndex, int p_fieldLocation, bool p_isTown, long p_townLocation, bool p_isDungeon, int p_dungeonLocation, int p_defaultCharacter)
	{
		uid = p_uid;
		rotation = p_rotation;
		fieldIndex = p_fieldIndex;
		fieldLocation = p_fieldLocation;
		isTown = p_isTown;
		townLocation = p_townLocation;
		isDungeon = p_isDungeon;
		dungeonLocation = p_dungeonLocation;
		defaultCharacter = p_defaultCharacter;
	}
	public TGPacketC2SNotiMoveUser(TGPacketC2SNotiMoveUser p_TGPacketC2SNotiMoveUser)
	{
		uid = p_TGPacketC2SNotiMoveUser.uid;
		rotation = p_TGPacketC2SNotiMoveUser.rotation;
		fieldIndex = p_TGPacketC2SNotiMoveUser.fieldIndex;
		fieldLocation = p_TGPacketC2SNotiMoveUser.fieldLocation;
		isTown = p_TGPacketC2SNotiMoveUser.isTown;
		townLocation = p_TGPacketC2SNotiMoveUser.townLocation;
		isDungeon = p_TGPacketC2SNotiMoveUser.isDungeon;
		dungeonLocation = p_TGPacketC2SNotiMoveUser.dungeonLocation;
		defaultCharacter = p_TGPacketC2SNotiMoveUser.defaultCharacter;
	}
	
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	public void StreamEncoding( BinaryWriter output )
	{
		output.Write(uid);
		// rotation is a single byte, so it spans 0 to 255 on the wire. BinaryWriter adds no
		// padding, so the next int starts right after it.
		output.Write(rotation);
		output.Write(fieldIndex);
		output.Write(fieldLocation);
		// Each bool is written as one byte, 1 for true and 0 for false. The location field after
		// each flag is written whether the flag is set or not.
		output.Write(isTown);
		output.Write(townLocation);
		output.Write(isDungeon);
		output.Write(dungeonLocation);
		output.Write(defaultCharacter);
	}
	/// <summary>
	/// Reads the nine fields in the exact widths StreamEncoding wrote them. For example, swapping
	/// townLocation (8 bytes) with dungeonLocation (4 bytes) would shift every field after them.
	/// </summary>
	public void StreamDecoding( BinaryReader src )
	{
		uid = src.ReadInt64();
		rotation = src.ReadByte();
		fieldIndex = src.ReadInt32();
		fieldLocation = src.ReadInt32();
		isTown = src.ReadBoolean();
		townLocation = src.ReadInt64();
		isDungeon = src.ReadBoolean();
		dungeonLocation = src.ReadInt32();
		defaultCharacter = src.ReadInt32();
	}
};

/// <summary>
/// Has the same 35-byte layout and constructor parameters as the class above. A decoded instance of
/// that class can therefore be rebuilt here field for field and re-encoded to identical bytes.
/// </summary>
public class TGPacketS2CNotiMoveUser
{
	public	long	uid;
	public	byte	rotation;
	public	int	fieldIndex;
	public	int	fieldLocation;
	public	bool	isTown;
	public	long	townLocation;
	public	bool	isDungeon;
	public	int	dungeonLocation;
	public	int	defaultCharacter;

	public TGPacketS2CNotiMoveUser()
	{
	}

	public TGPacketS2CNotiMoveUser(long p_uid, byte p_rotation, int p_fieldIndex, int p_fieldLocation, bool p_isTown, long p_townLocation, bool p_isDungeon, int p_dungeonLocation, int p_defaultCharacter)
	{
		uid = p_uid;
		rotation = p_rotation;
		fieldIndex = p_fieldIndex;
		fieldLocation = p_fieldLocation;
		isTown = p_isTown;
		townLocation = p_townLocation;
		isDungeon = p_isDungeon;
		dungeonLocation = p_dungeonLocation;
		defaultCharacter = p_defaultCharacter;
	}
	public TGPacketS2CNotiMoveUser(TGPacketS2CNotiMoveUser p_TGPacketS2CNotiMoveUser)
	{
		uid = p_TGPacketS2CNotiMoveUser.uid;
		rotation = p_TGPacketS2CNotiMoveUser.rotation;
		fieldIndex = p_TGPacketS2CNotiMoveUser.fieldIndex;
		fieldLocation = p_TGPacketS2CNotiMoveUser.fieldLocation;
		isTown = p_TGPacketS2CNotiMoveUser.isTown;
		townLocation = p_TGPacketS2CNotiMoveUser.townLocation;
		isDungeon = p_TGPacketS2CNotiMoveUser.isDungeon;
		dungeonLocation = p_TGPacketS2CNotiMoveUser.dungeonLocation;
		defaultCharacter = p_TGPacketS2CNotiMoveUser.defaultCharacter;
	}
	
	/// <summary>
	/// Shallow copy. Every field is a value type, so the clone is fully independent of the
	/// original.
	/// </summary>
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	public void StreamEncoding( BinaryWriter output )
	{
		output.Write(uid);
		output.Write(rotation);
		output.Write(fieldIndex);
		output.Write(fieldLocation);
		output.Write(isTown);
		output.Write(townLocation);
		output.Write(isDungeon);
		output.Write(dungeonLocation);
		output.Write(defaultCharacter);
	}
	public void StreamDecoding( BinaryReader src )
	{
		uid = src.ReadInt64();
		rotation = src.ReadByte();
		fieldIndex = src.ReadInt32();
		fieldLocation = src.ReadInt32();
		isTown = src.ReadBoolean();
		townLocation = src.ReadInt64();
		isDungeon = src.ReadBoolean();
		dungeonLocation = src.ReadInt32();
		defaultCharacter = src.ReadInt32();
	}
};

/// <summary>
/// A four-byte type followed by length-prefixed UTF-8 text. For example, type 1 with "hi" encodes
/// to 4 + 4 + 2 = 10 bytes.
/// </summary>
public class TGPacketC2SReqChatNormal
{
	public	int	type;
	public	string	InText;

	public TGPacketC2SReqChatNormal()
	{
	}

	public TGPacketC2SReqChatNormal(int p_type, string p_InText)
	{
		type = p_type;
		InText = p_InText;
	}
	public TGPacketC2SReqChatNormal(TGPacketC2SReqChatNormal p_TGPacketC2SReqChatNormal)
	{
		type = p_TGPacketC2SReqChatNormal.type;
		InText = p_TGPacketC2SReqChatNormal.InText;
	}
	
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	public void StreamEncoding( BinaryWriter output )
	{
		output.Write(type);
		// A null InText is stored back as "", so the object no longer holds null after it has been
		// encoded once.
		if (InText == null) {
			InText = string.Empty;
		}
		byte[] temp_InText = Encoding.UTF8.GetBytes(InText);
		output.Write((int)temp_InText.Length);
		output.Write(temp_InText);
	}
	public void StreamDecoding( BinaryReader src )
	{
		type = src.ReadInt32();
        int data_size_InText = src.ReadInt32();
        // Rejects a negative size, or one past the end of a seekable stream, before ReadBytes
        // allocates a buffer of that size.
        if (data_size_InText < 0 || (src.BaseStream.CanSeek && data_size_InText > src.BaseStream.Length - src.BaseStream.Position)) {
            throw new EndOfStreamException();
        }
        byte[] data_array_InText = src.ReadBytes( data_size_InText );
        InText = Encoding.UTF8.GetString(data_array_InText); 
	}
};

/// <summary>
/// Carries two strings in a row, each with its own prefix. The nickname's bytes must be consumed
/// exactly before the InText prefix can be found.
/// </summary>
public class TGPacketS2CResChatNormal
{
	public	int	type;
	public	long	userID;
	public	string	nickname;
	public	string	InText;

	public TGPacketS2CResChatNormal()
	{
	}

	public TGPacketS2CResChatNormal(int p_type, long p_userID, string p_nickname, string p_InText)
	{
		type = p_type;
		userID = p_userID;
		nickname = p_nickname;
		InText = p_InText;
	}
	public TGPacketS2CResChatNormal(TGPacketS2CResChatNormal p_TGPacketS2CResChatNormal)
	{
		type = p_TGPacketS2CResChatNormal.type;
		userID = p_TGPacketS2CResChatNormal.userID;
		nickname = p_TGPacketS2CResChatNormal.nickname;
		InText = p_TGPacketS2CResChatNormal.InText;
	}
	
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	public void StreamEncoding( BinaryWriter output )
	{
		output.Write(type);
		output.Write(userID);
		if (nickname == null) {
			nickname = string.Empty;
		}
		byte[] temp_nickname = Encoding.UTF8.GetBytes(nickname);
		output.Write((int)temp_nickname.Length);
		output.Write(temp_nickname);
		// Each string is null-checked separately, so a null nickname with non-null text still
		// encodes both fields.
		if (InText == null) {
			InText = string.Empty;
		}
		byte[] temp_InText = Encoding.UTF8.GetBytes(InText);
		output.Write((int)temp_InText.Length);
		output.Write(temp_InText);
	}
	public void StreamDecoding( BinaryReader src )
	{
		type = src.ReadInt32();
		userID = src.ReadInt64();
        // Guards the first string. A bad nickname size throws before the InText prefix is ever
        // read.
        int data_size_nickname = src.ReadInt32();
        if (data_size_nickname < 0 || (src.BaseStream.CanSeek && data_size_nickname > src.BaseStream.Length - src.BaseStream.Position)) {
            throw new EndOfStreamException();
        }
        byte[] data_array_nickname = src.ReadBytes( data_size_nickname );
        nickname = Encoding.UTF8.GetString(data_array_nickname); 
        int data_size_InText = src.ReadInt32();
        if (data_size_InText < 0 || (src.BaseStream.CanSeek && data_size_InText > src.BaseStream.Length - src.BaseStream.Position)) {
            throw new EndOfStreamException();
        }
        byte[] data_array_InText = src.ReadBytes( data_size_InText );
        InText = Encoding.UTF8.GetString(data_array_InText); 
	}
};

/// <summary>
/// A target uid followed by length-prefixed text. Only the text is variable-length, so its size
/// plus 12 gives the encoded size.
/// </summary>
public class TGPacketC2SNotiChatP2P
{
	public	long	touid;
	public	string	InText;

	public TGPacketC2SNotiChatP2P()
	{
	}

	public TGPacketC2SNotiChatP2P(long p_touid, string p_InText)
	{
		touid = p_touid;
		InText = p_InText;
	}
	public TGPacketC2SNotiChatP2P(TGPacketC2SNotiChatP2P p_TGPacketC2SNotiChatP2P)
	{
		touid = p_TGPacketC2SNotiChatP2P.touid;
		InText = p_TGPacketC2SNotiChatP2P.InText;
	}
	
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	public void StreamEncoding( BinaryWriter output )
	{
		output.Write(touid);
		if (InText == null) {
			InText = string.Empty;
		}
		byte[] temp_InText = Encoding.UTF8.GetBytes(InText);
		output.Write((int)temp_InText.Length);
		output.Write(temp_InText);
	}
	public void StreamDecoding( BinaryReader src )
	{
		touid = src.ReadInt64();
        int data_size_InText = src.ReadInt32();
        // Same bound check as the other strings. Length minus Position is the number of bytes
        // still unread in the stream.
        if (data_size_InText < 0 || (src.BaseStream.CanSeek && data_size_InText > src.BaseStream.Length - src.BaseStream.Position)) {
            throw new EndOfStreamException();
        }
        byte[] data_array_InText = src.ReadBytes( data_size_InText );
        InText = Encoding.UTF8.GetString(data_array_InText); 
	}
};

/// <summary>
/// Sender uid, then two independent length-prefixed strings: the sender's nickname and the text.
/// </summary>
public class TGPacketS2CNotiChatP2P
{
	public	long	fromuid;
	public	string	fromNickName;
	public	string	InText;

	public TGPacketS2CNotiChatP2P()
	{
	}

	public TGPacketS2CNotiChatP2P(long p_fromuid, string p_fromNickName, string p_InText)
	{
		fromuid = p_fromuid;
		fromNickName = p_fromNickName;
		InText = p_InText;
	}
	public TGPacketS2CNotiChatP2P(TGPacketS2CNotiChatP2P p_TGPacketS2CNotiChatP2P)
	{
		fromuid = p_TGPacketS2CNotiChatP2P.fromuid;
		fromNickName = p_TGPacketS2CNotiChatP2P.fromNickName;
		InText = p_TGPacketS2CNotiChatP2P.InText;
	}
	
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	public void StreamEncoding( BinaryWriter output )
	{
		output.Write(fromuid);
		// For example, a null fromNickName with "ok" as InText encodes as 8 + 4 + 0 + 4 + 2 = 18
		// bytes. The first prefix is 0 and no bytes follow it.
		if (fromNickName == null) {
			fromNickName = string.Empty;
		}
		byte[] temp_fromNickName = Encoding.UTF8.GetBytes(fromNickName);
		output.Write((int)temp_fromNickName.Length);
		output.Write(temp_fromNickName);
		if (InText == null) {
			InText = string.Empty;
		}
		byte[] temp_InText = Encoding.UTF8.GetBytes(InText);
		output.Write((int)temp_InText.Length);
		output.Write(temp_InText);
	}
	public void StreamDecoding( BinaryReader src )
	{
		fromuid = src.ReadInt64();
        int data_size_fromNickName = src.ReadInt32();
        if (data_size_fromNickName < 0 || (src.BaseStream.CanSeek && data_size_fromNickName > src.BaseStream.Length - src.BaseStream.Position)) {
            throw new EndOfStreamException();
        }
        byte[] data_array_fromNickName = src.ReadBytes( data_size_fromNickName );
        fromNickName = Encoding.UTF8.GetString(data_array_fromNickName); 
        int data_size_InText = src.ReadInt32();
        if (data_size_InText < 0 || (src.BaseStream.CanSeek && data_size_InText > src.BaseStream.Length - src.BaseStream.Position)) {
            throw new EndOfStreamException();
        }
        byte[] data_array_InText = src.ReadBytes( data_size_InText );
        InText = Encoding.UTF8.GetString(data_array_InText); 
	}
};

/// <summary>
/// Holds an array of RalnoNor.FriendStatus. Each element's bytes come from that type's own
/// StreamEncoding and StreamDecoding; this class only adds a four-byte count in front of them.
/// </summary>
public class TGPacketS2CNotiFriendStatus
{
	public	RalnoNor.FriendStatus[]	friendStatus;

	public TGPacketS2CNotiFriendStatus()
	{
	}

	/// <summary>
	/// Copies each element through the FriendStatus copy constructor, so the packet doesn't share
	/// element objects with the caller's array. p_friendStatus must be non-null because its Length
	/// is read.
	/// </summary>
	public TGPacketS2CNotiFriendStatus(RalnoNor.FriendStatus[] p_friendStatus)
	{
		friendStatus = new RalnoNor.FriendStatus[p_friendStatus.Length];
		for (int i = 0; i < p_friendStatus.Length; i++) {
			friendStatus[i] = new RalnoNor.FriendStatus(p_friendStatus[i]);
		}
	}
	/// <summary>
	/// Copies the source array element by element in the same way. The source's friendStatus must
	/// be non-null.
	/// </summary>
	public TGPacketS2CNotiFriendStatus(TGPacketS2CNotiFriendStatus p_TGPacketS2CNotiFriendStatus)
	{
		friendStatus = new RalnoNor.FriendStatus[p_TGPacketS2CNotiFriendStatus.friendStatus.Length];
		for (int i = 0; i < p_TGPacketS2CNotiFriendStatus.friendStatus.Length; i++) {
			friendStatus[i] = new RalnoNor.FriendStatus(p_TGPacketS2CNotiFriendStatus.friendStatus[i]);
		}
	}
	
	/// <summary>
	/// Unlike the copy constructor, MemberwiseClone copies only the array reference. The clone and
	/// the original share one array and its FriendStatus objects, so a change made through one is
	/// seen through the other.
	/// </summary>
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	/// <summary>
	/// friendStatus must be non-null because its Length is written first. An empty array writes
	/// only the count 0.
	/// </summary>
	public void StreamEncoding( BinaryWriter output )
	{
		output.Write((int)friendStatus.Length);
		for (int i = 0; i < friendStatus.Length; i++) {
			// A null slot is filled in place with a default FriendStatus, so each counted element
			// writes its bytes and the count matches what follows. The array held by this packet
			// is modified as a result.
			if (friendStatus[i] == null) {
				friendStatus[i] = new RalnoNor.FriendStatus();
			}
			friendStatus[i].StreamEncoding(output);
		}
	}
	public void StreamDecoding( BinaryReader src )
	{
		int count_friendStatus = src.ReadInt32();
		// A negative count always throws. On a seekable stream, a count larger than the bytes left
		// also throws; for example, 1000 with 40 bytes remaining fails before the array is
		// allocated.
		if (count_friendStatus < 0 || (src.BaseStream.CanSeek && count_friendStatus > src.BaseStream.Length - src.BaseStream.Position)) {
			throw new EndOfStreamException();
		}
		friendStatus = new RalnoNor.FriendStatus[count_friendStatus];
		for (int i = 0; i < friendStatus.Length; i++) {
			// Each element is created fresh and then filled from the stream, so the decoded array
			// has no null entries.
			friendStatus[i] = new RalnoNor.FriendStatus();
			friendStatus[i].StreamDecoding(src);
		}
	}
};

/// <summary>
/// Fixed 16 bytes: friendUid (8), then roomIndex and raidType (4 each).
/// </summary>
public class TGPacketC2SReqRaidInviteFriend
{
	public	long	friendUid;
	public	int	roomIndex;
	public	int	raidType;

	public TGPacketC2SReqRaidInviteFriend()
	{
	}

	public TGPacketC2SReqRaidInviteFriend(long p_friendUid, int p_roomIndex, int p_raidType)
	{
		friendUid = p_friendUid;
		roomIndex = p_roomIndex;
		raidType = p_raidType;
	}
	public TGPacketC2SReqRaidInviteFriend(TGPacketC2SReqRaidInviteFriend p_TGPacketC2SReqRaidInviteFriend)
	{
		friendUid = p_TGPacketC2SReqRaidInviteFriend.friendUid;
		roomIndex = p_TGPacketC2SReqRaidInviteFriend.roomIndex;
		raidType = p_TGPacketC2SReqRaidInviteFriend.raidType;
	}
	
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	public void StreamEncoding( BinaryWriter output )
	{
		output.Write(friendUid);
		output.Write(roomIndex);
		output.Write(raidType);
	}
	public void StreamDecoding( BinaryReader src )
	{
		friendUid = src.ReadInt64();
		roomIndex = src.ReadInt32();
		raidType = src.ReadInt32();
	}
};

/// <summary>
/// Fixed 9 bytes: an 8-byte uid followed by retCode as one byte.
/// </summary>
public class TGPacketS2CResRaidInviteFriend
{
	public	long	friendUid;
	public	bool	retCode;

	public TGPacketS2CResRaidInviteFriend()
	{
	}

	public TGPacketS2CResRaidInviteFriend(long p_friendUid, bool p_retCode)
	{
		friendUid = p_friendUid;
		retCode = p_retCode;
	}
	public TGPacketS2CResRaidInviteFriend(TGPacketS2CResRaidInviteFriend p_TGPacketS2CResRaidInviteFriend)
	{
		friendUid = p_TGPacketS2CResRaidInviteFriend.friendUid;
		retCode = p_TGPacketS2CResRaidInviteFriend.retCode;
	}
	
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	public void StreamEncoding( BinaryWriter output )
	{
		output.Write(friendUid);
		output.Write(retCode);
	}
	public void StreamDecoding( BinaryReader src )
	{
		friendUid = src.ReadInt64();
		retCode = src.ReadBoolean();
	}
};

/// <summary>
/// senderNick is the only variable-length field. It sits between senderUid and the three ints, so
/// those ints are located only after the nickname bytes are consumed.
/// </summary>
public class TGPacketS2CNotiRaidInviteFriend
{
	public	long	senderUid;
	public	string	senderNick;
	public	int	senderChar;
	public	int	roomIndex;
	public	int	raidType;

	public TGPacketS2CNotiRaidInviteFriend()
	{
	}

	public TGPacketS2CNotiRaidInviteFriend(long p_senderUid, string p_senderNick, int p_senderChar, int p_roomIndex, int p_raidType)
	{
		senderUid = p_senderUid;
		senderNick = p_senderNick;
		senderChar = p_senderChar;
		roomIndex = p_roomIndex;
		raidType = p_raidType;
	}
	public TGPacketS2CNotiRaidInviteFriend(TGPacketS2CNotiRaidInviteFriend p_TGPacketS2CNotiRaidInviteFriend)
	{
		senderUid = p_TGPacketS2CNotiRaidInviteFriend.senderUid;
		senderNick = p_TGPacketS2CNotiRaidInviteFriend.senderNick;
		senderChar = p_TGPacketS2CNotiRaidInviteFriend.senderChar;
		roomIndex = p_TGPacketS2CNotiRaidInviteFriend.roomIndex;
		raidType = p_TGPacketS2CNotiRaidInviteFriend.raidType;
	}
	
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	/// <summary>
	/// Encoded size is 8 + 4 + nickname bytes + 12. For example, "Ann" gives 27 bytes.
	/// </summary>
	public void StreamEncoding( BinaryWriter output )
	{
		output.Write(senderUid);
		if (senderNick == null) {
			senderNick = string.Empty;
		}
		byte[] temp_senderNick = Encoding.UTF8.GetBytes(senderNick);
		output.Write((int)temp_senderNick.Length);
		output.Write(temp_senderNick);
		output.Write(senderChar);
		output.Write(roomIndex);
		output.Write(raidType);
	}
	public void StreamDecoding( BinaryReader src )
	{
		senderUid = src.ReadInt64();
        int data_size_senderNick = src.ReadInt32();
        if (data_size_senderNick < 0 || (src.BaseStream.CanSeek && data_size_senderNick > src.BaseStream.Length - src.BaseStream.Position)) {
            throw new EndOfStreamException();
        }
        byte[] data_array_senderNick = src.ReadBytes( data_size_senderNick );
        senderNick = Encoding.UTF8.GetString(data_array_senderNick); 
		senderChar = src.ReadInt32();
		roomIndex = src.ReadInt32();
		raidType = src.ReadInt32();
	}
};

/// <summary>
/// Fixed 9 bytes: two four-byte ints, then isHide as one byte.
/// </summary>
public class TGPacketC2SReqRaidRoomInfo
{
	public	int	roomIndex;
	public	int	raidType;
	public	bool	isHide;

	public TGPacketC2SReqRaidRoomInfo()
	{
	}

	public TGPacketC2SReqRaidRoomInfo(int p_roomIndex, int p_raidType, bool p_isHide)
	{
		roomIndex = p_roomIndex;
		raidType = p_raidType;
		isHide = p_isHide;
	}
	public TGPacketC2SReqRaidRoomInfo(TGPacketC2SReqRaidRoomInfo p_TGPacketC2SReqRaidRoomInfo)
	{
		roomIndex = p_TGPacketC2SReqRaidRoomInfo.roomIndex;
		raidType = p_TGPacketC2SReqRaidRoomInfo.raidType;
		isHide = p_TGPacketC2SReqRaidRoomInfo.isHide;
	}
	
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	public void StreamEncoding( BinaryWriter output )
	{
		output.Write(roomIndex);
		output.Write(raidType);
		output.Write(isHide);
	}
	public void StreamDecoding( BinaryReader src )
	{
		roomIndex = src.ReadInt32();
		raidType = src.ReadInt32();
		isHide = src.ReadBoolean();
	}
};

/// <summary>
/// The message starts with the variable-length relayHostname, so its prefix is the very first four
/// bytes. For example, "relay" gives 4 + 5 + 12 = 21 bytes.
/// </summary>
public class TGPacketS2CResRaidRoomInfo
{
	public	string	relayHostname;
	public	int	relayPort;
	public	int	roomIndex;
	public	int	ErrCode;

	public TGPacketS2CResRaidRoomInfo()
	{
	}

	public TGPacketS2CResRaidRoomInfo(string p_relayHostname, int p_relayPort, int p_roomIndex, int p_ErrCode)
	{
		relayHostname = p_relayHostname;
		relayPort = p_relayPort;
		roomIndex = p_roomIndex;
		ErrCode = p_ErrCode;
	}
	public TGPacketS2CResRaidRoomInfo(TGPacketS2CResRaidRoomInfo p_TGPacketS2CResRaidRoomInfo)
	{
		relayHostname = p_TGPacketS2CResRaidRoomInfo.relayHostname;
		relayPort = p_TGPacketS2CResRaidRoomInfo.relayPort;
		roomIndex = p_TGPacketS2CResRaidRoomInfo.roomIndex;
		ErrCode = p_TGPacketS2CResRaidRoomInfo.ErrCode;
	}
	
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	public void StreamEncoding( BinaryWriter output )
	{
		if (relayHostname == null) {
			relayHostname = string.Empty;
		}
		byte[] temp_relayHostname = Encoding.UTF8.GetBytes(relayHostname);
		output.Write((int)temp_relayHostname.Length);
		output.Write(temp_relayHostname);
		output.Write(relayPort);
		output.Write(roomIndex);
		output.Write(ErrCode);
	}
	public void StreamDecoding( BinaryReader src )
	{
        // The first read of the message. A negative or oversized prefix throws before the three
        // trailing ints are touched.
        int data_size_relayHostname = src.ReadInt32();
        if (data_size_relayHostname < 0 || (src.BaseStream.CanSeek && data_size_relayHostname > src.BaseStream.Length - src.BaseStream.Position)) {
            throw new EndOfStreamException();
        }
        byte[] data_array_relayHostname = src.ReadBytes( data_size_relayHostname );
        relayHostname = Encoding.UTF8.GetString(data_array_relayHostname); 
		relayPort = src.ReadInt32();
		roomIndex = src.ReadInt32();
		ErrCode = src.ReadInt32();
	}
};

/// <summary>
/// A single four-byte int, so the encoded message is always 4 bytes.
/// </summary>
public class TGPacketC2SReqRaidRoomList
{
	public	int	raidType;

	public TGPacketC2SReqRaidRoomList()
	{
	}

	public TGPacketC2SReqRaidRoomList(int p_raidType)
	{
		raidType = p_raidType;
	}
	public TGPacketC2SReqRaidRoomList(TGPacketC2SReqRaidRoomList p_TGPacketC2SReqRaidRoomList)
	{
		raidType = p_TGPacketC2SReqRaidRoomList.raidType;
	}
	
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	public void StreamEncoding( BinaryWriter output )
	{
		output.Write(raidType);
	}
	public void StreamDecoding( BinaryReader src )
	{
		raidType = src.ReadInt32();
	}
};

/// <summary>
/// Holds raidType, listCount and an array of RalnoNor.RaidRoomDigestInfo. Each element encodes
/// itself after a four-byte count.
/// </summary>
public class TGPacketS2CResRaidRoomList
{
	public	int	raidType;
	/// <summary>
	/// listCount is encoded as its own int, separate from the array count written after it.
	/// Decoding keeps listCount as read and sizes roomInfos only from the second count, so the two
	/// values can differ.
	/// </summary>
	public	int	listCount;
	public	RalnoNor.RaidRoomDigestInfo[]	roomInfos;

	public TGPacketS2CResRaidRoomList()
	{
	}

	/// <summary>
	/// Copies each element through RaidRoomDigestInfo's copy constructor. p_roomInfos must be
	/// non-null.
	/// </summary>
	public TGPacketS2CResRaidRoomList(int p_raidType, int p_listCount, RalnoNor.RaidRoomDigestInfo[] p_roomInfos)
	{
		raidType = p_raidType;
		listCount = p_listCount;
		roomInfos = new RalnoNor.RaidRoomDigestInfo[p_roomInfos.Length];
		for (int i = 0; i < p_roomInfos.Length; i++) {
			roomInfos[i] = new RalnoNor.RaidRoomDigestInfo(p_roomInfos[i]);
		}
	}
	public TGPacketS2CResRaidRoomList(TGPacketS2CResRaidRoomList p_TGPacketS2CResRaidRoomList)
	{
		raidType = p_TGPacketS2CResRaidRoomList.raidType;
		listCount = p_TGPacketS2CResRaidRoomList.listCount;
		roomInfos = new RalnoNor.RaidRoomDigestInfo[p_TGPacketS2CResRaidRoomList.roomInfos.Length];
		for (int i = 0; i < p_TGPacketS2CResRaidRoomList.roomInfos.Length; i++) {
			roomInfos[i] = new RalnoNor.RaidRoomDigestInfo(p_TGPacketS2CResRaidRoomList.roomInfos[i]);
		}
	}
	
	/// <summary>
	/// Shallow copy. The clone shares the roomInfos array and its elements with the original.
	/// </summary>
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	public void StreamEncoding( BinaryWriter output )
	{
		output.Write(raidType);
		output.Write(listCount);
		// Wire order is raidType, listCount, the array count, then each element. roomInfos must be
		// non-null at this point.
		output.Write((int)roomInfos.Length);
		for (int i = 0; i < roomInfos.Length; i++) {
			// A null element is replaced in place with a default instance, so the count written
			// above matches the elements that follow.
			if (roomInfos[i] == null) {
				roomInfos[i] = new RalnoNor.RaidRoomDigestInfo();
			}
			roomInfos[i].StreamEncoding(output);
		}
	}
	public void StreamDecoding( BinaryReader src )
	{
		raidType = src.ReadInt32();
		listCount = src.ReadInt32();
		int count_roomInfos = src.ReadInt32();
		// A negative count, or one past the end of a seekable stream, throws before the array is
		// allocated.
		if (count_roomInfos < 0 || (src.BaseStream.CanSeek && count_roomInfos > src.BaseStream.Length - src.BaseStream.Position)) {
			throw new EndOfStreamException();
		}
		roomInfos = new RalnoNor.RaidRoomDigestInfo[count_roomInfos];
		for (int i = 0; i < roomInfos.Length; i++) {
			roomInfos[i] = new RalnoNor.RaidRoomDigestInfo();
			roomInfos[i].StreamDecoding(src);
		}
	}
};

/// <summary>
/// A uid, a length-prefixed nickname and a four-byte server id. The server id is found only after
/// the nickname bytes are read.
/// </summary>
public class TGPacketC2LReqLoginRelayServer
{
	public	long	userUid;
	public	string	userNick;
	public	int	commServerId;

	public TGPacketC2LReqLoginRelayServer()
	{
	}

	public TGPacketC2LReqLoginRelayServer(long p_userUid, string p_userNick, int p_commServerId)
	{
		userUid = p_userUid;
		userNick = p_userNick;
		commServerId = p_commServerId;
	}
	public TGPacketC2LReqLoginRelayServer(TGPacketC2LReqLoginRelayServer p_TGPacketC2LReqLoginRelayServer)
	{
		userUid = p_TGPacketC2LReqLoginRelayServer.userUid;
		userNick = p_TGPacketC2LReqLoginRelayServer.userNick;
		commServerId = p_TGPacketC2LReqLoginRelayServer.commServerId;
	}
	
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	public void StreamEncoding( BinaryWriter output )
	{
		output.Write(userUid);
		// A null userNick becomes "" in the field itself, so the encoded nickname is a zero prefix
		// with no bytes.
		if (userNick == null) {
			userNick = string.Empty;
		}
		byte[] temp_userNick = Encoding.UTF8.GetBytes(userNick);
		output.Write((int)temp_userNick.Length);
		output.Write(temp_userNick);
		output.Write(commServerId);
	}
	public void StreamDecoding( BinaryReader src )
	{
		userUid = src.ReadInt64();
        int data_size_userNick = src.ReadInt32();
        if (data_size_userNick < 0 || (src.BaseStream.CanSeek && data_size_userNick > src.BaseStream.Length - src.BaseStream.Position)) {
            throw new EndOfStreamException();
        }
        byte[] data_array_userNick = src.ReadBytes( data_size_userNick );
        userNick = Encoding.UTF8.GetString(data_array_userNick); 
		commServerId = src.ReadInt32();
	}
};

/// <summary>
/// Fixed 8 bytes: status then prevRoom, both four-byte ints.
/// </summary>
public class TGPacketL2CResLoginRelayServer
{
	public	int	status;
	public	int	prevRoom;

	public TGPacketL2CResLoginRelayServer()
	{
	}

	public TGPacketL2CResLoginRelayServer(int p_status, int p_prevRoom)
	{
		status = p_status;
		prevRoom = p_prevRoom;
	}
	public TGPacketL2CResLoginRelayServer(TGPacketL2CResLoginRelayServer p_TGPacketL2CResLoginRelayServer)
	{
		status = p_TGPacketL2CResLoginRelayServer.status;
		prevRoom = p_TGPacketL2CResLoginRelayServer.prevRoom;
	}
	
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	public void StreamEncoding( BinaryWriter output )
	{
		output.Write(status);
		output.Write(prevRoom);
	}
	public void StreamDecoding( BinaryReader src )
	{
		status = src.ReadInt32();
		prevRoom = src.ReadInt32();
	}
};

/// <summary>
/// A single four-byte slotIndex, written and read as one Int32.
/// </summary>
public class TGPacketL2CNotiPoorConn
{
	public	int	slotIndex;

	public TGPacketL2CNotiPoorConn()
	{
	}

	public TGPacketL2CNotiPoorConn(int p_slotIndex)
	{
		slotIndex = p_slotIndex;
	}
	public TGPacketL2CNotiPoorConn(TGPacketL2CNotiPoorConn p_TGPacketL2CNotiPoorConn)
	{
		slotIndex = p_TGPacketL2CNotiPoorConn.slotIndex;
	}
	
	public object Clone()
    {
        return this.MemberwiseClone();
    }

	public void StreamEncoding( BinaryWriter output )
	{
		output.Write(slotIndex);
	}
	public void StreamDecoding( BinaryReader src )
	{
		slotIndex = src.ReadInt32();
	}
};
