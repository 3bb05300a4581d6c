using System.IO;
using System.Text;

/// <summary>
/// 레이드방 입장 요청 응답.
/// </summary>
public class TGPacketL2CResEnterRaidRoom
{
	/// <summary>
	/// 요청 성공 여부.
	/// </summary>
	public bool ret;
	/// <summary>
	/// 방 인덱스.
	/// </summary>
	public int roomIndex;
	/// <summary>
	/// 슬롯 인덱스.
	/// </summary>
	public int slotIndex;
	/// <summary>
	/// 방장 슬롯 인덱스.
	/// </summary>
	public int hostIndex;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CResEnterRaidRoom"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketL2CResEnterRaidRoom()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CResEnterRaidRoom"/> class.
	/// </summary>
	/// <param name="p_ret">요청 성공 여부.</param>
	/// <param name="p_roomIndex">방 인덱스.</param>
	/// <param name="p_slotIndex">슬롯 인덱스.</param>
	/// <param name="p_hostIndex">방장 슬롯 인덱스.</param>
	public TGPacketL2CResEnterRaidRoom (
		bool p_ret
		,int p_roomIndex
		,int p_slotIndex
		,int p_hostIndex
		)
	{
		// Only value types, so the fields are stored directly.
		this.ret = p_ret;
		this.roomIndex = p_roomIndex;
		this.slotIndex = p_slotIndex;
		this.hostIndex = p_hostIndex;
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CResEnterRaidRoom"/> class.
	/// </summary>
	/// <param name="p_TGPacketL2CResEnterRaidRoom">Instance.</param>
	public TGPacketL2CResEnterRaidRoom (TGPacketL2CResEnterRaidRoom p_TGPacketL2CResEnterRaidRoom)
	{
		this.ret = p_TGPacketL2CResEnterRaidRoom.ret;
		this.roomIndex = p_TGPacketL2CResEnterRaidRoom.roomIndex;
		this.slotIndex = p_TGPacketL2CResEnterRaidRoom.slotIndex;
		this.hostIndex = p_TGPacketL2CResEnterRaidRoom.hostIndex;
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketL2CResEnterRaidRoom"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		// All fields are value types, so the shallow clone is a full copy.
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketL2CResEnterRaidRoom"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		// Layout: bool (1 byte), then three Int32s, 13 bytes in total. ret is a single byte, so
		// every Int32 after it starts at an odd offset. A peer parsing by fixed offsets must
		// account for that.
		output.Write(this.ret);
		output.Write(this.roomIndex);
		output.Write(this.slotIndex);
		output.Write(this.hostIndex);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketL2CResEnterRaidRoom"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		// ReadBoolean reads one byte and treats any nonzero value as true. The three Int32 reads
		// must follow in the encoding order.
		this.ret = src.ReadBoolean();
		this.roomIndex = src.ReadInt32();
		this.slotIndex = src.ReadInt32();
		this.hostIndex = src.ReadInt32();
	}
}
/// <summary>
/// 유저 레이드방 입장 알림.
/// </summary>
public class TGPacketL2CNotiUserEnterRaidRoom
{
	/// <summary>
	/// 유저 기본 정보.
	/// </summary>
	public RalnoNor.RaidRoomUserInfo userInfo;
	/// <summary>
	/// 파티 정보.
	/// </summary>
	public RalnoNor.PartyInfo partyInfo;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiUserEnterRaidRoom"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketL2CNotiUserEnterRaidRoom()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiUserEnterRaidRoom"/> class.
	/// </summary>
	/// <param name="p_userInfo">유저 기본 정보.</param>
	/// <param name="p_partyInfo">파티 정보.</param>
	public TGPacketL2CNotiUserEnterRaidRoom (
		RalnoNor.RaidRoomUserInfo p_userInfo
		,RalnoNor.PartyInfo p_partyInfo
		)
	{
		// Both parts are copied through their copy constructors, so the packet owns its own
		// instances. Null arguments are not checked here.
		this.userInfo = new RalnoNor.RaidRoomUserInfo(p_userInfo);
		this.partyInfo = new RalnoNor.PartyInfo(p_partyInfo);
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiUserEnterRaidRoom"/> class.
	/// </summary>
	/// <param name="p_TGPacketL2CNotiUserEnterRaidRoom">Instance.</param>
	public TGPacketL2CNotiUserEnterRaidRoom (TGPacketL2CNotiUserEnterRaidRoom p_TGPacketL2CNotiUserEnterRaidRoom)
	{
		// Deep-copies both members of the source using the same copy constructors.
		this.userInfo = new RalnoNor.RaidRoomUserInfo(p_TGPacketL2CNotiUserEnterRaidRoom.userInfo);
		this.partyInfo = new RalnoNor.PartyInfo(p_TGPacketL2CNotiUserEnterRaidRoom.partyInfo);
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketL2CNotiUserEnterRaidRoom"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		// Shallow clone: userInfo and partyInfo are shared with the original.
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketL2CNotiUserEnterRaidRoom"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		// The user block is written before the party block, and the decoder reads in the same
		// order. A null member is encoded as a default instance and stays assigned afterwards.
		if(this.userInfo == null)
		{
			this.userInfo = new RalnoNor.RaidRoomUserInfo();
		}
		this.userInfo.StreamEncoding(output);
		if(this.partyInfo == null)
		{
			this.partyInfo = new RalnoNor.PartyInfo();
		}
		this.partyInfo.StreamEncoding(output);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketL2CNotiUserEnterRaidRoom"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		// Both members are always replaced by freshly decoded instances, in the order user then
		// party.
		this.userInfo = new RalnoNor.RaidRoomUserInfo();
		this.userInfo.StreamDecoding(src);
		this.partyInfo = new RalnoNor.PartyInfo();
		this.partyInfo.StreamDecoding(src);
	}
}
/// <summary>
/// 방 내부 유저 정보 알림.
/// </summary>
public class TGPacketL2CNotiRaidRoomUserInfo
{
	/// <summary>
	/// 유저 정보.
	/// </summary>
	public RalnoNor.RaidRoomUserInfo[] userInfos;
	/// <summary>
	/// 유저 파티 정보.
	/// </summary>
	public RalnoNor.PartyInfo[] partyInfos;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiRaidRoomUserInfo"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketL2CNotiRaidRoomUserInfo()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiRaidRoomUserInfo"/> class.
	/// </summary>
	/// <param name="p_userInfos">유저 정보.</param>
	/// <param name="p_partyInfos">유저 파티 정보.</param>
	public TGPacketL2CNotiRaidRoomUserInfo (
		RalnoNor.RaidRoomUserInfo[] p_userInfos
		,RalnoNor.PartyInfo[] p_partyInfos
		)
	{
		// Both arrays must be non-null, since .Length is read without a check. Each element is
		// copied into a new array, so the packet does not share the caller's array or elements.
		this.userInfos = new RalnoNor.RaidRoomUserInfo[p_userInfos.Length];
		for(int i = 0; i < p_userInfos.Length; ++i)
		{
			this.userInfos[i] = new RalnoNor.RaidRoomUserInfo(p_userInfos[i]);
		}
		// The two array lengths are taken independently. Nothing here requires partyInfos to have
		// as many entries as userInfos.
		this.partyInfos = new RalnoNor.PartyInfo[p_partyInfos.Length];
		for(int i = 0; i < p_partyInfos.Length; ++i)
		{
			this.partyInfos[i] = new RalnoNor.PartyInfo(p_partyInfos[i]);
		}
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiRaidRoomUserInfo"/> class.
	/// </summary>
	/// <param name="p_TGPacketL2CNotiRaidRoomUserInfo">Instance.</param>
	public TGPacketL2CNotiRaidRoomUserInfo (TGPacketL2CNotiRaidRoomUserInfo p_TGPacketL2CNotiRaidRoomUserInfo)
	{
		// Requires both arrays on the source to be non-null. The elements are deep-copied.
		this.userInfos = new RalnoNor.RaidRoomUserInfo[p_TGPacketL2CNotiRaidRoomUserInfo.userInfos.Length];
		for(int i = 0; i < p_TGPacketL2CNotiRaidRoomUserInfo.userInfos.Length; ++i)
		{
			this.userInfos[i] = new RalnoNor.RaidRoomUserInfo(p_TGPacketL2CNotiRaidRoomUserInfo.userInfos[i]);
		}
		this.partyInfos = new RalnoNor.PartyInfo[p_TGPacketL2CNotiRaidRoomUserInfo.partyInfos.Length];
		for(int i = 0; i < p_TGPacketL2CNotiRaidRoomUserInfo.partyInfos.Length; ++i)
		{
			this.partyInfos[i] = new RalnoNor.PartyInfo(p_TGPacketL2CNotiRaidRoomUserInfo.partyInfos[i]);
		}
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketL2CNotiRaidRoomUserInfo"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		// Shallow clone: the clone shares both arrays with the original, so element assignment
		// through one is visible through the other.
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketL2CNotiRaidRoomUserInfo"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		// Layout: Int32 user count, each user block, then Int32 party count, each party block.
		// Each count immediately precedes its own elements. A null array throws
		// NullReferenceException, so both arrays must be set before encoding, even if empty.
		output.Write(this.userInfos.Length);
		for(int i = 0; i < this.userInfos.Length; ++i)
		{
			// Null slots are filled with default instances in the packet's own array, which keeps
			// the count and the number of blocks written equal.
			if(this.userInfos[i] == null)
			{
				this.userInfos[i] = new RalnoNor.RaidRoomUserInfo();
			}
			this.userInfos[i].StreamEncoding(output);
		}
		// The party count is written after all user blocks. Moving it would break the decoder,
		// which reads the users first.
		output.Write(this.partyInfos.Length);
		for(int i = 0; i < this.partyInfos.Length; ++i)
		{
			if(this.partyInfos[i] == null)
			{
				this.partyInfos[i] = new RalnoNor.PartyInfo();
			}
			this.partyInfos[i].StreamEncoding(output);
		}
	}
	/// <summary>
	/// Decode a <see cref="TGPacketL2CNotiRaidRoomUserInfo"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		// The count is checked against the remaining byte count, not against element sizes. It
		// therefore bounds the allocation only loosely, and a short stream can still fail inside
		// an element decode.
		int numuserInfo = ReadLength(src);
		// A count of 0 yields an empty array, not null, so a decoded packet can always be
		// re-encoded.
		this.userInfos = new RalnoNor.RaidRoomUserInfo[numuserInfo];
		for(int i = 0; i < this.userInfos.Length; ++i)
			{
				this.userInfos[i] = new RalnoNor.RaidRoomUserInfo();
				this.userInfos[i].StreamDecoding(src);
			}
			// The second count is read only after every user element has been consumed, so a wrong
			// user count misaligns everything after it.
			int numpartyInfo = ReadLength(src);
			this.partyInfos = new RalnoNor.PartyInfo[numpartyInfo];
			for(int i = 0; i < this.partyInfos.Length; ++i)
			{
				this.partyInfos[i] = new RalnoNor.PartyInfo();
				this.partyInfos[i].StreamDecoding(src);
			}
	}
	/// <summary>
	/// Same length check as the other packets: a negative value always throws, and on a seekable
	/// stream so does a value beyond the bytes left after the prefix. On a non-seekable stream only
	/// the sign is checked.
	/// </summary>
	private static int ReadLength(BinaryReader src)
	{
		int length = src.ReadInt32();
		Stream stream = src.BaseStream;
		if(length < 0 || (stream.CanSeek && length > stream.Length - stream.Position))
		{
			throw new EndOfStreamException();
		}
		return length;
	}
}
/// <summary>
/// 레이드 룸 나가기 알림.
/// </summary>
public class TGPacketL2CNotiUserLeaveRaidRoom
{
	/// <summary>
	/// 슬롯 인덱스.
	/// </summary>
	public int slotIndex;
	/// <summary>
	/// 바뀐 방장 슬롯 인덱스.
	/// </summary>
	public int newHostIndex;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiUserLeaveRaidRoom"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketL2CNotiUserLeaveRaidRoom()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiUserLeaveRaidRoom"/> class.
	/// </summary>
	/// <param name="p_slotIndex">슬롯 인덱스.</param>
	/// <param name="p_newHostIndex">바뀐 방장 슬롯 인덱스.</param>
	public TGPacketL2CNotiUserLeaveRaidRoom (
		int p_slotIndex
		,int p_newHostIndex
		)
	{
		// newHostIndex is carried alongside the leaving slot, so the receiver can update the host
		// in the same message.
		this.slotIndex = p_slotIndex;
		this.newHostIndex = p_newHostIndex;
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiUserLeaveRaidRoom"/> class.
	/// </summary>
	/// <param name="p_TGPacketL2CNotiUserLeaveRaidRoom">Instance.</param>
	public TGPacketL2CNotiUserLeaveRaidRoom (TGPacketL2CNotiUserLeaveRaidRoom p_TGPacketL2CNotiUserLeaveRaidRoom)
	{
		this.slotIndex = p_TGPacketL2CNotiUserLeaveRaidRoom.slotIndex;
		this.newHostIndex = p_TGPacketL2CNotiUserLeaveRaidRoom.newHostIndex;
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketL2CNotiUserLeaveRaidRoom"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketL2CNotiUserLeaveRaidRoom"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		// Layout: two Int32s, leaving slot then new host slot, 8 bytes. Swapping them on one side
		// silently swaps their meaning.
		output.Write(this.slotIndex);
		output.Write(this.newHostIndex);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketL2CNotiUserLeaveRaidRoom"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		this.slotIndex = src.ReadInt32();
		this.newHostIndex = src.ReadInt32();
	}
}
/// <summary>
/// 디폴트 캐릭터, 파티 변경 응답.
/// </summary>
public class TGPacketL2CResChangeParty
{
	/// <summary>
	/// 요청 성공 여부.
	/// </summary>
	public bool ret;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CResChangeParty"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketL2CResChangeParty()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CResChangeParty"/> class.
	/// </summary>
	/// <param name="p_ret">요청 성공 여부.</param>
	public TGPacketL2CResChangeParty (
		bool p_ret
		)
	{
		// Single bool. On the wire this packet is exactly 1 byte.
		this.ret = p_ret;
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CResChangeParty"/> class.
	/// </summary>
	/// <param name="p_TGPacketL2CResChangeParty">Instance.</param>
	public TGPacketL2CResChangeParty (TGPacketL2CResChangeParty p_TGPacketL2CResChangeParty)
	{
		this.ret = p_TGPacketL2CResChangeParty.ret;
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketL2CResChangeParty"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketL2CResChangeParty"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(this.ret);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketL2CResChangeParty"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		// Any nonzero byte reads as true.
		this.ret = src.ReadBoolean();
	}
}
/// <summary>
/// 유저 디폴트 캐릭터, 파티 변경 알림.
/// </summary>
public class TGPacketL2CNotiChangeParty
{
	/// <summary>
	/// 슬롯 인덱스.
	/// </summary>
	public int slotIndex;
	/// <summary>
	/// 디폴트 캐릭터 아이디.
	/// </summary>
	public int defaultCharacter;
	/// <summary>
	/// 파티 정보.
	/// </summary>
	public RalnoNor.PartyInfo partyInfo;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiChangeParty"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketL2CNotiChangeParty()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiChangeParty"/> class.
	/// </summary>
	/// <param name="p_slotIndex">슬롯 인덱스.</param>
	/// <param name="p_defaultCharacter">디폴트 캐릭터 아이디.</param>
	/// <param name="p_partyInfo">파티 정보.</param>
	public TGPacketL2CNotiChangeParty (
		int p_slotIndex
		,int p_defaultCharacter
		,RalnoNor.PartyInfo p_partyInfo
		)
	{
		// The party is stored as a copy made by the PartyInfo copy constructor.
		this.slotIndex = p_slotIndex;
		this.defaultCharacter = p_defaultCharacter;
		this.partyInfo = new RalnoNor.PartyInfo(p_partyInfo);
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiChangeParty"/> class.
	/// </summary>
	/// <param name="p_TGPacketL2CNotiChangeParty">Instance.</param>
	public TGPacketL2CNotiChangeParty (TGPacketL2CNotiChangeParty p_TGPacketL2CNotiChangeParty)
	{
		this.slotIndex = p_TGPacketL2CNotiChangeParty.slotIndex;
		this.defaultCharacter = p_TGPacketL2CNotiChangeParty.defaultCharacter;
		this.partyInfo = new RalnoNor.PartyInfo(p_TGPacketL2CNotiChangeParty.partyInfo);
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketL2CNotiChangeParty"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		// Shallow clone: the PartyInfo is shared.
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketL2CNotiChangeParty"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		// Layout: Int32 slot, Int32 default character, then PartyInfo. The two ints must keep this
		// order on both sides, since both are plain Int32s and a swap would go undetected.
		output.Write(this.slotIndex);
		output.Write(this.defaultCharacter);
		// A null party is encoded as a default one and kept on the packet.
		if(this.partyInfo == null)
		{
			this.partyInfo = new RalnoNor.PartyInfo();
		}
		this.partyInfo.StreamEncoding(output);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketL2CNotiChangeParty"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		this.slotIndex = src.ReadInt32();
		this.defaultCharacter = src.ReadInt32();
		// Always installs a newly decoded PartyInfo.
		this.partyInfo = new RalnoNor.PartyInfo();
		this.partyInfo.StreamDecoding(src);
	}
}
/// <summary>
/// 파티 변경 알림.
/// </summary>
public class TGPacketL2CNotiPartyInfos
{
	/// <summary>
	/// 파티 정보.
	/// </summary>
	public RalnoNor.PartyInfo[] partyInfos;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiPartyInfos"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketL2CNotiPartyInfos()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiPartyInfos"/> class.
	/// </summary>
	/// <param name="p_partyInfos">파티 정보.</param>
	public TGPacketL2CNotiPartyInfos (
		RalnoNor.PartyInfo[] p_partyInfos
		)
	{
		// p_partyInfos must be non-null. Each element is copied into a new array owned by this
		// packet.
		this.partyInfos = new RalnoNor.PartyInfo[p_partyInfos.Length];
		for(int i = 0; i < p_partyInfos.Length; ++i)
		{
			this.partyInfos[i] = new RalnoNor.PartyInfo(p_partyInfos[i]);
		}
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiPartyInfos"/> class.
	/// </summary>
	/// <param name="p_TGPacketL2CNotiPartyInfos">Instance.</param>
	public TGPacketL2CNotiPartyInfos (TGPacketL2CNotiPartyInfos p_TGPacketL2CNotiPartyInfos)
	{
		// The source array must be non-null. The elements are deep-copied.
		this.partyInfos = new RalnoNor.PartyInfo[p_TGPacketL2CNotiPartyInfos.partyInfos.Length];
		for(int i = 0; i < p_TGPacketL2CNotiPartyInfos.partyInfos.Length; ++i)
		{
			this.partyInfos[i] = new RalnoNor.PartyInfo(p_TGPacketL2CNotiPartyInfos.partyInfos[i]);
		}
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketL2CNotiPartyInfos"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		// Shallow clone: the array itself is shared with the original.
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketL2CNotiPartyInfos"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		// Layout: Int32 element count, then that many PartyInfo blocks. A null array throws here,
		// so set an empty array rather than null when there is nothing to send.
		output.Write(this.partyInfos.Length);
		for(int i = 0; i < this.partyInfos.Length; ++i)
		{
			// Null elements become default instances in place, so the written count always matches
			// the blocks that follow.
			if(this.partyInfos[i] == null)
			{
				this.partyInfos[i] = new RalnoNor.PartyInfo();
			}
			this.partyInfos[i].StreamEncoding(output);
		}
	}
	/// <summary>
	/// Decode a <see cref="TGPacketL2CNotiPartyInfos"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		// The count is validated before the array is allocated. A count of 0 produces an empty
		// array.
		int numpartyInfo = ReadLength(src);
		this.partyInfos = new RalnoNor.PartyInfo[numpartyInfo];
		for(int i = 0; i < this.partyInfos.Length; ++i)
		{
			this.partyInfos[i] = new RalnoNor.PartyInfo();
			this.partyInfos[i].StreamDecoding(src);
		}
	}
	/// <summary>
	/// Rejects a negative length. On a seekable stream it also rejects a length larger than the
	/// bytes remaining after the prefix.
	/// </summary>
	private static int ReadLength(BinaryReader src)
	{
		int length = src.ReadInt32();
		Stream stream = src.BaseStream;
		if(length < 0 || (stream.CanSeek && length > stream.Length - stream.Position))
		{
			throw new EndOfStreamException();
		}
		return length;
	}
}
/// <summary>
/// 레이드 시작 준비 응답.
/// </summary>
public class TGPacketL2CResRaidStartReady
{
	/// <summary>
	/// 요청 성공 여부.
	/// </summary>
	public bool ret;
	/// <summary>
	/// 실패시 에러 코드.
	/// </summary>
	public int errCode;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CResRaidStartReady"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketL2CResRaidStartReady()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CResRaidStartReady"/> class.
	/// </summary>
	/// <param name="p_ret">요청 성공 여부.</param>
	/// <param name="p_errCode">실패시 에러 코드.</param>
	public TGPacketL2CResRaidStartReady (
		bool p_ret
		,int p_errCode
		)
	{
		// errCode is meaningful only when ret is false, according to its own documentation. It is
		// always sent regardless.
		this.ret = p_ret;
		this.errCode = p_errCode;
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CResRaidStartReady"/> class.
	/// </summary>
	/// <param name="p_TGPacketL2CResRaidStartReady">Instance.</param>
	public TGPacketL2CResRaidStartReady (TGPacketL2CResRaidStartReady p_TGPacketL2CResRaidStartReady)
	{
		this.ret = p_TGPacketL2CResRaidStartReady.ret;
		this.errCode = p_TGPacketL2CResRaidStartReady.errCode;
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketL2CResRaidStartReady"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketL2CResRaidStartReady"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		// Layout: bool (1 byte) then Int32, 5 bytes. Both fields are written whether or not the
		// request succeeded.
		output.Write(this.ret);
		output.Write(this.errCode);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketL2CResRaidStartReady"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		// Reads in the same order as the encoder.
		this.ret = src.ReadBoolean();
		this.errCode = src.ReadInt32();
	}
}
/// <summary>
/// 레이드 시작 준비 알림.
/// </summary>
public class TGPacketL2CNotiRaidStartReady
{
	/// <summary>
	/// 예약 필드.
	/// </summary>
	public int reservedValue;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiRaidStartReady"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketL2CNotiRaidStartReady()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiRaidStartReady"/> class.
	/// </summary>
	/// <param name="p_reservedValue">예약 필드.</param>
	public TGPacketL2CNotiRaidStartReady (
		int p_reservedValue
		)
	{
		this.reservedValue = p_reservedValue;
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiRaidStartReady"/> class.
	/// </summary>
	/// <param name="p_TGPacketL2CNotiRaidStartReady">Instance.</param>
	public TGPacketL2CNotiRaidStartReady (TGPacketL2CNotiRaidStartReady p_TGPacketL2CNotiRaidStartReady)
	{
		this.reservedValue = p_TGPacketL2CNotiRaidStartReady.reservedValue;
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketL2CNotiRaidStartReady"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketL2CNotiRaidStartReady"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(this.reservedValue);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketL2CNotiRaidStartReady"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		// Reads the single reserved Int32.
		this.reservedValue = src.ReadInt32();
	}
}
/// <summary>
/// 레이드 시작 응답.
/// </summary>
public class TGPacketL2CResRaidStart
{
	/// <summary>
	/// 요청 성공 여부.
	/// </summary>
	public bool ret;
	/// <summary>
	/// A팀 포인트.
	/// </summary>
	public int apoint;
	/// <summary>
	/// B팀 포인트.
	/// </summary>
	public int bpoint;
	/// <summary>
	/// A팀 포인트 갱신 시간
	/// </summary>
	public string apoint_update_time;
	/// <summary>
	/// B팀 포인트 갱신 시간
	/// </summary>
	public string bpoint_update_time;
	/// <summary>
	/// 실패시 에러 코드.
	/// </summary>
	public int errCode;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CResRaidStart"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketL2CResRaidStart()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CResRaidStart"/> class.
	/// </summary>
	/// <param name="p_ret">요청 성공 여부.</param>
	/// <param name="p_apoint">A팀 포인트.</param>
	/// <param name="p_bpoint">B팀 포인트.</param>
	/// <param name="p_apoint_update_time">A팀 포인트 갱신 시간
	/// .</param>
	/// <param name="p_bpoint_update_time">B팀 포인트 갱신 시간
	/// .</param>
	/// <param name="p_errCode">실패시 에러 코드.</param>
	public TGPacketL2CResRaidStart (
		bool p_ret
		,int p_apoint
		,int p_bpoint
		,string p_apoint_update_time
		,string p_bpoint_update_time
		,int p_errCode
		)
	{
		// The time fields are stored as given, including null. Null is turned into an empty string
		// only at encode time.
		this.ret = p_ret;
		this.apoint = p_apoint;
		this.bpoint = p_bpoint;
		this.apoint_update_time = p_apoint_update_time;
		this.bpoint_update_time = p_bpoint_update_time;
		this.errCode = p_errCode;
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CResRaidStart"/> class.
	/// </summary>
	/// <param name="p_TGPacketL2CResRaidStart">Instance.</param>
	public TGPacketL2CResRaidStart (TGPacketL2CResRaidStart p_TGPacketL2CResRaidStart)
	{
		this.ret = p_TGPacketL2CResRaidStart.ret;
		this.apoint = p_TGPacketL2CResRaidStart.apoint;
		this.bpoint = p_TGPacketL2CResRaidStart.bpoint;
		this.apoint_update_time = p_TGPacketL2CResRaidStart.apoint_update_time;
		this.bpoint_update_time = p_TGPacketL2CResRaidStart.bpoint_update_time;
		this.errCode = p_TGPacketL2CResRaidStart.errCode;
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketL2CResRaidStart"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		// Shallow clone. Strings are immutable, so the copy behaves as independent.
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketL2CResRaidStart"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		// Layout: bool, Int32 apoint, Int32 bpoint, then two length-prefixed UTF-8 strings, then
		// errCode as the last field. errCode comes after the variable-length strings, so its
		// offset depends on their byte lengths and it can only be found by decoding the whole
		// packet in order.
		output.Write(this.ret);
		output.Write(this.apoint);
		output.Write(this.bpoint);
		// A null time is sent as a count of 0. The empty string stays on the packet, so null does
		// not survive a round trip.
		if(this.apoint_update_time == null)
		{
			this.apoint_update_time = string.Empty;
		}
		// The prefix is the UTF-8 byte count. For ASCII text it equals the character count, for
		// example 19 bytes for a 19-character timestamp, but the two differ once non-ASCII
		// characters appear.
		byte[] apoint_update_timeBytes = System.Text.Encoding.UTF8.GetBytes(this.apoint_update_time);
		output.Write(apoint_update_timeBytes.Length);
		output.Write(apoint_update_timeBytes);
		// The same null-to-empty rule applies to the B-team time.
		if(this.bpoint_update_time == null)
		{
			this.bpoint_update_time = string.Empty;
		}
		byte[] bpoint_update_timeBytes = System.Text.Encoding.UTF8.GetBytes(this.bpoint_update_time);
		output.Write(bpoint_update_timeBytes.Length);
		output.Write(bpoint_update_timeBytes);
		output.Write(this.errCode);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketL2CResRaidStart"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		this.ret = src.ReadBoolean();
		this.apoint = src.ReadInt32();
		this.bpoint = src.ReadInt32();
		// Each string's length is validated separately before its buffer is allocated, so an
		// oversized prefix throws EndOfStreamException.
		int T_MAX_MEG_SIZE_apoint_update_time = ReadLength(src);
		byte[] apoint_update_timeBytes = src.ReadBytes(T_MAX_MEG_SIZE_apoint_update_time);
		this.apoint_update_time = System.Text.Encoding.UTF8.GetString(apoint_update_timeBytes);
		// The B-team length prefix starts right after the A-team bytes. A wrong A-team length
		// misaligns this read and every field after it.
		int T_MAX_MEG_SIZE_bpoint_update_time = ReadLength(src);
		byte[] bpoint_update_timeBytes = src.ReadBytes(T_MAX_MEG_SIZE_bpoint_update_time);
		this.bpoint_update_time = System.Text.Encoding.UTF8.GetString(bpoint_update_timeBytes);
		// errCode is read last, after both strings, mirroring its position in the encoder.
		this.errCode = src.ReadInt32();
	}
	/// <summary>
	/// Length check shared by both strings. A negative value always throws. On a seekable stream, a
	/// value larger than the remaining bytes also throws. Non-seekable streams get only the sign
	/// check.
	/// </summary>
	private static int ReadLength(BinaryReader src)
	{
		int length = src.ReadInt32();
		Stream stream = src.BaseStream;
		if(length < 0 || (stream.CanSeek && length > stream.Length - stream.Position))
		{
			throw new EndOfStreamException();
		}
		return length;
	}
}
/// <summary>
/// 레이드 시작 알림.
/// </summary>
public class TGPacketL2CNotiRaidStart
{
	/// <summary>
	/// 예약 필드.
	/// </summary>
	public int reservedValue;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiRaidStart"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketL2CNotiRaidStart()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiRaidStart"/> class.
	/// </summary>
	/// <param name="p_reservedValue">예약 필드.</param>
	public TGPacketL2CNotiRaidStart (
		int p_reservedValue
		)
	{
		this.reservedValue = p_reservedValue;
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiRaidStart"/> class.
	/// </summary>
	/// <param name="p_TGPacketL2CNotiRaidStart">Instance.</param>
	public TGPacketL2CNotiRaidStart (TGPacketL2CNotiRaidStart p_TGPacketL2CNotiRaidStart)
	{
		this.reservedValue = p_TGPacketL2CNotiRaidStart.reservedValue;
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketL2CNotiRaidStart"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketL2CNotiRaidStart"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(this.reservedValue);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketL2CNotiRaidStart"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		// Reads the single reserved Int32.
		this.reservedValue = src.ReadInt32();
	}
}
/// <summary>
/// 레이드 로딩 진행도 정보.
/// </summary>
public class TGPacketL2CNotiLoadingProgress
{
	/// <summary>
	/// 슬롯 인덱스.
	/// </summary>
	public int slotIndex;
	/// <summary>
	/// 진행도 정보.
	/// </summary>
	public float progress;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiLoadingProgress"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketL2CNotiLoadingProgress()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiLoadingProgress"/> class.
	/// </summary>
	/// <param name="p_slotIndex">슬롯 인덱스.</param>
	/// <param name="p_progress">진행도 정보.</param>
	public TGPacketL2CNotiLoadingProgress (
		int p_slotIndex
		,float p_progress
		)
	{
		// Stored as given. Nothing here checks the slot index or the progress range.
		this.slotIndex = p_slotIndex;
		this.progress = p_progress;
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiLoadingProgress"/> class.
	/// </summary>
	/// <param name="p_TGPacketL2CNotiLoadingProgress">Instance.</param>
	public TGPacketL2CNotiLoadingProgress (TGPacketL2CNotiLoadingProgress p_TGPacketL2CNotiLoadingProgress)
	{
		this.slotIndex = p_TGPacketL2CNotiLoadingProgress.slotIndex;
		this.progress = p_TGPacketL2CNotiLoadingProgress.progress;
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketL2CNotiLoadingProgress"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketL2CNotiLoadingProgress"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		// Layout: Int32 slot then float progress, 8 bytes. The float must be read with ReadSingle.
		output.Write(this.slotIndex);
		output.Write(this.progress);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketL2CNotiLoadingProgress"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		// The order must match the encoder: the slot first, then the 4-byte float.
		this.slotIndex = src.ReadInt32();
		this.progress = src.ReadSingle();
	}
}
/// <summary>
/// 레이드 로딩 완수.
/// </summary>
public class TGPacketL2CResRaidLoadingFinish
{
	/// <summary>
	/// 예약 필드.
	/// </summary>
	public int reservedValue;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CResRaidLoadingFinish"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketL2CResRaidLoadingFinish()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CResRaidLoadingFinish"/> class.
	/// </summary>
	/// <param name="p_reservedValue">예약 필드.</param>
	public TGPacketL2CResRaidLoadingFinish (
		int p_reservedValue
		)
	{
		this.reservedValue = p_reservedValue;
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CResRaidLoadingFinish"/> class.
	/// </summary>
	/// <param name="p_TGPacketL2CResRaidLoadingFinish">Instance.</param>
	public TGPacketL2CResRaidLoadingFinish (TGPacketL2CResRaidLoadingFinish p_TGPacketL2CResRaidLoadingFinish)
	{
		this.reservedValue = p_TGPacketL2CResRaidLoadingFinish.reservedValue;
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketL2CResRaidLoadingFinish"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketL2CResRaidLoadingFinish"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(this.reservedValue);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketL2CResRaidLoadingFinish"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		// Reads the single reserved Int32.
		this.reservedValue = src.ReadInt32();
	}
}
/// <summary>
/// 레이드 종료 알림.
/// </summary>
public class TGPacketL2CNotiRaidEnd
{
	/// <summary>
	/// 클리어 결과.
	/// </summary>
	public bool ret;
	/// <summary>
	/// 클리어 여부.
	/// </summary>
	public bool isClear;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiRaidEnd"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketL2CNotiRaidEnd()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiRaidEnd"/> class.
	/// </summary>
	/// <param name="p_ret">클리어 결과.</param>
	/// <param name="p_isClear">클리어 여부.</param>
	public TGPacketL2CNotiRaidEnd (
		bool p_ret
		,bool p_isClear
		)
	{
		// The two flags are independent. Nothing here links ret to isClear.
		this.ret = p_ret;
		this.isClear = p_isClear;
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketL2CNotiRaidEnd"/> class.
	/// </summary>
	/// <param name="p_TGPacketL2CNotiRaidEnd">Instance.</param>
	public TGPacketL2CNotiRaidEnd (TGPacketL2CNotiRaidEnd p_TGPacketL2CNotiRaidEnd)
	{
		this.ret = p_TGPacketL2CNotiRaidEnd.ret;
		this.isClear = p_TGPacketL2CNotiRaidEnd.isClear;
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketL2CNotiRaidEnd"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketL2CNotiRaidEnd"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		// Layout: two single-byte bools, ret then isClear, 2 bytes in total. Swapping the order
		// would swap their meaning with no error.
		output.Write(this.ret);
		output.Write(this.isClear);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketL2CNotiRaidEnd"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		// Each flag reads as true for any nonzero byte.
		this.ret = src.ReadBoolean();
		this.isClear = src.ReadBoolean();
	}
}
