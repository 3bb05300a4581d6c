using System.IO;
using System.Text;

/// <summary>
/// 레이드방 입장 요청.
/// </summary>
public class TGPacketC2LReqEnterRaidRoom
{
	/// <summary>
	/// 레이드 타입.
	/// </summary>
	public int raidType;
	/// <summary>
	/// 입장할 룸 인덱스.
	/// </summary>
	public int roomIndex;
	/// <summary>
	/// 사용자 마스터 경험치.
	/// </summary>
	public int masterExp;
	/// <summary>
	/// 디폴트 캐릭터 아이디.
	/// </summary>
	public int defaultCharacter;
	/// <summary>
	/// 디폴트 캐릭터 경험치.
	/// </summary>
	public int defaultCharExp;
	/// <summary>
	/// 파티 정보.
	/// </summary>
	public RalnoNor.PartyInfo partyInfo;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LReqEnterRaidRoom"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketC2LReqEnterRaidRoom()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LReqEnterRaidRoom"/> class.
	/// </summary>
	/// <param name="p_raidType">레이드 타입.</param>
	/// <param name="p_roomIndex">입장할 룸 인덱스.</param>
	/// <param name="p_masterExp">사용자 마스터 경험치.</param>
	/// <param name="p_defaultCharacter">디폴트 캐릭터 아이디.</param>
	/// <param name="p_defaultCharExp">디폴트 캐릭터 경험치.</param>
	/// <param name="p_partyInfo">파티 정보.</param>
	public TGPacketC2LReqEnterRaidRoom (
		int p_raidType
		,int p_roomIndex
		,int p_masterExp
		,int p_defaultCharacter
		,int p_defaultCharExp
		,RalnoNor.PartyInfo p_partyInfo
		)
	{
		// Plain int fields are copied by value. The party is passed to the PartyInfo copy
		// constructor, so later edits to the caller's object do not reach this packet.
		this.raidType = p_raidType;
		this.roomIndex = p_roomIndex;
		this.masterExp = p_masterExp;
		this.defaultCharacter = p_defaultCharacter;
		this.defaultCharExp = p_defaultCharExp;
		// Nothing here checks p_partyInfo for null. The behaviour on null is whatever the
		// PartyInfo copy constructor does.
		this.partyInfo = new RalnoNor.PartyInfo(p_partyInfo);
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LReqEnterRaidRoom"/> class.
	/// </summary>
	/// <param name="p_TGPacketC2LReqEnterRaidRoom">Instance.</param>
	public TGPacketC2LReqEnterRaidRoom (TGPacketC2LReqEnterRaidRoom p_TGPacketC2LReqEnterRaidRoom)
	{
		// Copies the source field by field. The party gets its own PartyInfo instance, unlike
		// Clone below.
		this.raidType = p_TGPacketC2LReqEnterRaidRoom.raidType;
		this.roomIndex = p_TGPacketC2LReqEnterRaidRoom.roomIndex;
		this.masterExp = p_TGPacketC2LReqEnterRaidRoom.masterExp;
		this.defaultCharacter = p_TGPacketC2LReqEnterRaidRoom.defaultCharacter;
		this.defaultCharExp = p_TGPacketC2LReqEnterRaidRoom.defaultCharExp;
		// The source's partyInfo goes through the PartyInfo copy constructor. This constructor
		// adds no null check of its own.
		this.partyInfo = new RalnoNor.PartyInfo(p_TGPacketC2LReqEnterRaidRoom.partyInfo);
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketC2LReqEnterRaidRoom"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		// MemberwiseClone is shallow. The clone shares the same PartyInfo object, so changing the
		// party through either instance changes both. Use the copy constructor when an independent
		// party is needed.
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketC2LReqEnterRaidRoom"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		// Wire layout: five Int32 values, 20 bytes in little-endian order, then the PartyInfo
		// encoding. StreamDecoding reads in exactly this order, and the peer must too. Reordering
		// or inserting a field here without the same change on every reader shifts every later
		// value.
		output.Write(this.raidType);
		output.Write(this.roomIndex);
		output.Write(this.masterExp);
		output.Write(this.defaultCharacter);
		output.Write(this.defaultCharExp);
		// A null party is replaced on the packet itself before writing, so encoding has the side
		// effect of leaving partyInfo non-null. The peer then always finds a party block instead
		// of a missing one.
		if(this.partyInfo == null)
		{
			this.partyInfo = new RalnoNor.PartyInfo();
		}
		this.partyInfo.StreamEncoding(output);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketC2LReqEnterRaidRoom"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		// Reads must mirror the write order in StreamEncoding field for field. A short stream
		// makes ReadInt32 throw EndOfStreamException partway through, leaving earlier fields
		// already overwritten.
		this.raidType = src.ReadInt32();
		this.roomIndex = src.ReadInt32();
		this.masterExp = src.ReadInt32();
		this.defaultCharacter = src.ReadInt32();
		this.defaultCharExp = src.ReadInt32();
		// A fresh PartyInfo is always allocated, so any party object held before decoding is
		// replaced rather than updated in place.
		this.partyInfo = new RalnoNor.PartyInfo();
		this.partyInfo.StreamDecoding(src);
	}
}
/// <summary>
/// 레이드 룸 나가기 요청.
/// </summary>
public class TGPacketC2LReqLeaveRaidRoom
{
	/// <summary>
	/// 예약 필드.
	/// </summary>
	public int reservedValue;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LReqLeaveRaidRoom"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketC2LReqLeaveRaidRoom()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LReqLeaveRaidRoom"/> class.
	/// </summary>
	/// <param name="p_reservedValue">예약 필드.</param>
	public TGPacketC2LReqLeaveRaidRoom (
		int p_reservedValue
		)
	{
		// The reserved value still takes 4 bytes on the wire, so the packet is never empty.
		this.reservedValue = p_reservedValue;
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LReqLeaveRaidRoom"/> class.
	/// </summary>
	/// <param name="p_TGPacketC2LReqLeaveRaidRoom">Instance.</param>
	public TGPacketC2LReqLeaveRaidRoom (TGPacketC2LReqLeaveRaidRoom p_TGPacketC2LReqLeaveRaidRoom)
	{
		this.reservedValue = p_TGPacketC2LReqLeaveRaidRoom.reservedValue;
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketC2LReqLeaveRaidRoom"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		// Only a value-type field, so the shallow clone is a full copy here.
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketC2LReqLeaveRaidRoom"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		// Always exactly 4 bytes. The reader expects them even if the value is unused.
		output.Write(this.reservedValue);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketC2LReqLeaveRaidRoom"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		this.reservedValue = src.ReadInt32();
	}
}
/// <summary>
/// 디폴트 캐릭터, 파티 변경 요청.
/// </summary>
public class TGPacketC2LReqChangeParty
{
	/// <summary>
	/// 디폴트 캐릭터 아이디.
	/// </summary>
	public int defaultCharacter;
	/// <summary>
	/// 파티 정보.
	/// </summary>
	public RalnoNor.PartyInfo partyInfo;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LReqChangeParty"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketC2LReqChangeParty()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LReqChangeParty"/> class.
	/// </summary>
	/// <param name="p_defaultCharacter">디폴트 캐릭터 아이디.</param>
	/// <param name="p_partyInfo">파티 정보.</param>
	public TGPacketC2LReqChangeParty (
		int p_defaultCharacter
		,RalnoNor.PartyInfo p_partyInfo
		)
	{
		// The party is copied through the PartyInfo copy constructor. The packet does not share
		// the caller's object.
		this.defaultCharacter = p_defaultCharacter;
		this.partyInfo = new RalnoNor.PartyInfo(p_partyInfo);
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LReqChangeParty"/> class.
	/// </summary>
	/// <param name="p_TGPacketC2LReqChangeParty">Instance.</param>
	public TGPacketC2LReqChangeParty (TGPacketC2LReqChangeParty p_TGPacketC2LReqChangeParty)
	{
		this.defaultCharacter = p_TGPacketC2LReqChangeParty.defaultCharacter;
		this.partyInfo = new RalnoNor.PartyInfo(p_TGPacketC2LReqChangeParty.partyInfo);
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketC2LReqChangeParty"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		// Shallow clone: partyInfo is shared with the original.
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketC2LReqChangeParty"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		// Layout: Int32 default character (4 bytes), then the PartyInfo block. StreamDecoding
		// depends on this order.
		output.Write(this.defaultCharacter);
		// A missing party is written as a default PartyInfo, and that default stays assigned to
		// the packet afterwards.
		if(this.partyInfo == null)
		{
			this.partyInfo = new RalnoNor.PartyInfo();
		}
		this.partyInfo.StreamEncoding(output);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketC2LReqChangeParty"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		this.defaultCharacter = src.ReadInt32();
		// Always replaces partyInfo with a newly decoded instance.
		this.partyInfo = new RalnoNor.PartyInfo();
		this.partyInfo.StreamDecoding(src);
	}
}
/// <summary>
/// 파티 정보 변경 요청.
/// </summary>
public class TGPacketC2LNotiPartyInfo
{
	/// <summary>
	/// 파티 정보.
	/// </summary>
	public RalnoNor.PartyInfo partyInfo;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LNotiPartyInfo"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketC2LNotiPartyInfo()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LNotiPartyInfo"/> class.
	/// </summary>
	/// <param name="p_partyInfo">파티 정보.</param>
	public TGPacketC2LNotiPartyInfo (
		RalnoNor.PartyInfo p_partyInfo
		)
	{
		// The stored party is a copy made by the PartyInfo copy constructor.
		this.partyInfo = new RalnoNor.PartyInfo(p_partyInfo);
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LNotiPartyInfo"/> class.
	/// </summary>
	/// <param name="p_TGPacketC2LNotiPartyInfo">Instance.</param>
	public TGPacketC2LNotiPartyInfo (TGPacketC2LNotiPartyInfo p_TGPacketC2LNotiPartyInfo)
	{
		this.partyInfo = new RalnoNor.PartyInfo(p_TGPacketC2LNotiPartyInfo.partyInfo);
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketC2LNotiPartyInfo"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		// Shallow clone: the PartyInfo reference is shared.
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketC2LNotiPartyInfo"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		// The whole payload is the PartyInfo block. A null party is encoded as a default one and
		// kept on the packet.
		if(this.partyInfo == null)
		{
			this.partyInfo = new RalnoNor.PartyInfo();
		}
		this.partyInfo.StreamEncoding(output);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketC2LNotiPartyInfo"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		// A new PartyInfo is decoded from the stream. The previous reference is dropped.
		this.partyInfo = new RalnoNor.PartyInfo();
		this.partyInfo.StreamDecoding(src);
	}
}
/// <summary>
/// 레이드 시작 준비 요청.
/// </summary>
public class TGPacketC2LReqRaidStartReady
{
	/// <summary>
	/// 예약 필드.
	/// </summary>
	public int reservedValue;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LReqRaidStartReady"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketC2LReqRaidStartReady()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LReqRaidStartReady"/> class.
	/// </summary>
	/// <param name="p_reservedValue">예약 필드.</param>
	public TGPacketC2LReqRaidStartReady (
		int p_reservedValue
		)
	{
		// Only the reserved Int32 is carried. The type of the packet is what conveys the request.
		this.reservedValue = p_reservedValue;
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LReqRaidStartReady"/> class.
	/// </summary>
	/// <param name="p_TGPacketC2LReqRaidStartReady">Instance.</param>
	public TGPacketC2LReqRaidStartReady (TGPacketC2LReqRaidStartReady p_TGPacketC2LReqRaidStartReady)
	{
		this.reservedValue = p_TGPacketC2LReqRaidStartReady.reservedValue;
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketC2LReqRaidStartReady"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketC2LReqRaidStartReady"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(this.reservedValue);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketC2LReqRaidStartReady"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		// Reads the 4 bytes written by StreamEncoding.
		this.reservedValue = src.ReadInt32();
	}
}
/// <summary>
/// 레이드 시작 요청.
/// </summary>
public class TGPacketC2LReqRaidStart
{
	/// <summary>
	/// 예약 필드.
	/// </summary>
	public int reservedValue;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LReqRaidStart"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketC2LReqRaidStart()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LReqRaidStart"/> class.
	/// </summary>
	/// <param name="p_reservedValue">예약 필드.</param>
	public TGPacketC2LReqRaidStart (
		int p_reservedValue
		)
	{
		// Only the reserved Int32 is carried. The packet type conveys the start request.
		this.reservedValue = p_reservedValue;
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LReqRaidStart"/> class.
	/// </summary>
	/// <param name="p_TGPacketC2LReqRaidStart">Instance.</param>
	public TGPacketC2LReqRaidStart (TGPacketC2LReqRaidStart p_TGPacketC2LReqRaidStart)
	{
		this.reservedValue = p_TGPacketC2LReqRaidStart.reservedValue;
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketC2LReqRaidStart"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketC2LReqRaidStart"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(this.reservedValue);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketC2LReqRaidStart"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		// Reads the 4 bytes written by StreamEncoding.
		this.reservedValue = src.ReadInt32();
	}
}
/// <summary>
/// 레이드 로딩 진행도 정보.
/// </summary>
public class TGPacketC2LNotiLoadingProgress
{
	/// <summary>
	/// 진행도 정보.
	/// </summary>
	public float progress;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LNotiLoadingProgress"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketC2LNotiLoadingProgress()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LNotiLoadingProgress"/> class.
	/// </summary>
	/// <param name="p_progress">진행도 정보.</param>
	public TGPacketC2LNotiLoadingProgress (
		float p_progress
		)
	{
		// Stored as given. Nothing here clamps the value to a range.
		this.progress = p_progress;
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LNotiLoadingProgress"/> class.
	/// </summary>
	/// <param name="p_TGPacketC2LNotiLoadingProgress">Instance.</param>
	public TGPacketC2LNotiLoadingProgress (TGPacketC2LNotiLoadingProgress p_TGPacketC2LNotiLoadingProgress)
	{
		this.progress = p_TGPacketC2LNotiLoadingProgress.progress;
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketC2LNotiLoadingProgress"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketC2LNotiLoadingProgress"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		// BinaryWriter writes a float as 4 bytes in IEEE 754 single format. The reader must use
		// ReadSingle, not ReadInt32, even though the size matches.
		output.Write(this.progress);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketC2LNotiLoadingProgress"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		// Must stay ReadSingle to match the float write. NaN or out-of-range values pass through
		// unchanged.
		this.progress = src.ReadSingle();
	}
}
/// <summary>
/// 레이드 로딩 완수.
/// </summary>
public class TGPacketC2LReqRaidLoadingFinish
{
	/// <summary>
	/// 예약 필드.
	/// </summary>
	public int reservedValue;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LReqRaidLoadingFinish"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketC2LReqRaidLoadingFinish()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LReqRaidLoadingFinish"/> class.
	/// </summary>
	/// <param name="p_reservedValue">예약 필드.</param>
	public TGPacketC2LReqRaidLoadingFinish (
		int p_reservedValue
		)
	{
		// Same wire shape as the Noti variant that follows: a single Int32. Only the packet type
		// tells them apart.
		this.reservedValue = p_reservedValue;
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LReqRaidLoadingFinish"/> class.
	/// </summary>
	/// <param name="p_TGPacketC2LReqRaidLoadingFinish">Instance.</param>
	public TGPacketC2LReqRaidLoadingFinish (TGPacketC2LReqRaidLoadingFinish p_TGPacketC2LReqRaidLoadingFinish)
	{
		this.reservedValue = p_TGPacketC2LReqRaidLoadingFinish.reservedValue;
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketC2LReqRaidLoadingFinish"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketC2LReqRaidLoadingFinish"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(this.reservedValue);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketC2LReqRaidLoadingFinish"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		// Reads the single reserved Int32.
		this.reservedValue = src.ReadInt32();
	}
}
/// <summary>
/// 레이드 로딩 완수.
/// </summary>
public class TGPacketC2LNotiRaidLoadingFinish
{
	/// <summary>
	/// 예약 필드.
	/// </summary>
	public int reservedValue;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LNotiRaidLoadingFinish"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketC2LNotiRaidLoadingFinish()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LNotiRaidLoadingFinish"/> class.
	/// </summary>
	/// <param name="p_reservedValue">예약 필드.</param>
	public TGPacketC2LNotiRaidLoadingFinish (
		int p_reservedValue
		)
	{
		this.reservedValue = p_reservedValue;
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2LNotiRaidLoadingFinish"/> class.
	/// </summary>
	/// <param name="p_TGPacketC2LNotiRaidLoadingFinish">Instance.</param>
	public TGPacketC2LNotiRaidLoadingFinish (TGPacketC2LNotiRaidLoadingFinish p_TGPacketC2LNotiRaidLoadingFinish)
	{
		this.reservedValue = p_TGPacketC2LNotiRaidLoadingFinish.reservedValue;
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketC2LNotiRaidLoadingFinish"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketC2LNotiRaidLoadingFinish"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(this.reservedValue);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketC2LNotiRaidLoadingFinish"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		// Reads the single reserved Int32.
		this.reservedValue = src.ReadInt32();
	}
}
/// <summary>
/// 레이드 에코룸 릴레이 전송.
/// </summary>
public class TGPacketC2CRelayPacket
{
	/// <summary>
	/// 예약 필드.
	/// </summary>
	public int reservedValue;
	/// <summary>
	/// 전송 메시지.
	/// </summary>
	public string message;
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2CRelayPacket"/> class.
	/// Default Constructor.
	/// </summary>
	public TGPacketC2CRelayPacket()
	{
		
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2CRelayPacket"/> class.
	/// </summary>
	/// <param name="p_reservedValue">예약 필드.</param>
	/// <param name="p_message">전송 메시지.</param>
	public TGPacketC2CRelayPacket (
		int p_reservedValue
		,string p_message
		)
	{
		// The string is stored by reference. Strings are immutable, so sharing it carries no
		// aliasing risk.
		this.reservedValue = p_reservedValue;
		this.message = p_message;
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="TGPacketC2CRelayPacket"/> class.
	/// </summary>
	/// <param name="p_TGPacketC2CRelayPacket">Instance.</param>
	public TGPacketC2CRelayPacket (TGPacketC2CRelayPacket p_TGPacketC2CRelayPacket)
	{
		this.reservedValue = p_TGPacketC2CRelayPacket.reservedValue;
		this.message = p_TGPacketC2CRelayPacket.message;
	}
	/// <summary>
	/// Returns a new <see cref="TGPacketC2CRelayPacket"/> that is a duplicate of this instance.
	/// </summary>
	public object Clone()
	{
		// Shallow clone. Both fields are immutable or value types, so the copy behaves as
		// independent.
		return this.MemberwiseClone();
	}
	/// <summary>
	/// Encode this <see cref="TGPacketC2CRelayPacket"/> to a byte array.
	/// </summary>
	/// <param name="output">A valid <see cref="BinaryWriter"/>.</param>
	public void StreamEncoding(BinaryWriter output)
	{
		// Layout: Int32 reserved, Int32 byte count, then the raw UTF-8 bytes. This is not
		// BinaryWriter.Write(string), which uses a 7-bit variable-length prefix, so a peer must
		// read a plain 4-byte count.
		output.Write(this.reservedValue);
		// Null is sent as an empty string, a count of 0 with no bytes. The field stays empty after
		// encoding, so a null message never survives a round trip.
		if(this.message == null)
		{
			this.message = string.Empty;
		}
		// The prefix counts bytes, not characters. For example, "가" is 1 char but 3 UTF-8 bytes,
		// so the prefix is 3. Using message.Length here would cut off multi-byte text on decode.
		byte[] messageBytes = System.Text.Encoding.UTF8.GetBytes(this.message);
		output.Write(messageBytes.Length);
		output.Write(messageBytes);
	}
	/// <summary>
	/// Decode a <see cref="TGPacketC2CRelayPacket"/> from a byte array.
	/// </summary>
	/// <param name="src">A valid <see cref="BinaryReader"/>.</param>
	public void StreamDecoding(BinaryReader src)
	{
		this.reservedValue = src.ReadInt32();
		// The count is validated before allocation, so a negative or oversized prefix throws
		// instead of allocating a huge buffer.
		int T_MAX_MEG_SIZE = ReadLength(src);
		// A count of 0 gives an empty array, which decodes to an empty string.
		byte[] messageBytes = src.ReadBytes(T_MAX_MEG_SIZE);
		// Decodes exactly the bytes read above. Invalid UTF-8 sequences are replaced rather
		// than thrown on by Encoding.UTF8.
		this.message = System.Text.Encoding.UTF8.GetString(messageBytes);
	}
	/// <summary>
	/// Reads an Int32 length prefix and rejects values that cannot be satisfied. A negative value
	/// always throws. On a seekable stream, a value larger than the bytes left also throws: with
	/// Length 100 and Position 96 after the prefix, a length of 5 throws and 4 passes. On a
	/// non-seekable stream only the sign is checked.
	/// </summary>
	private static int ReadLength(BinaryReader src)
	{
		int length = src.ReadInt32();
		Stream stream = src.BaseStream;
		// Position is taken after the prefix has been read, so the comparison is against the
		// payload bytes that remain, not counting the 4-byte prefix itself.
		if(length < 0 || (stream.CanSeek && length > stream.Length - stream.Position))
		{
			// EndOfStreamException matches what BinaryReader throws on a short read, so callers
			// see one exception type for truncated input.
			throw new EndOfStreamException();
		}
		return length;
	}
}
