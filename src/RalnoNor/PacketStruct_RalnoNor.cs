/*
 * Defines plain data classes for network packets and the binary wire format each one uses. Every
 * class has public fields, a default, field-by-field and copy constructor, a shallow Clone, and a
 * StreamEncoding/StreamDecoding pair over BinaryWriter/BinaryReader. Composite types delegate to
 * their parts: PartyInfo drives FormationInfo, HeroInfo (which drives ItemInfo) and TownInfo, and
 * RaidRoomDigestInfo drives RaidRoomUserInfoDigest. Strings go out as an Int32 UTF-8 byte count
 * plus the bytes, and arrays as an Int32 element count plus the elements, with no tags or padding.
 * The headers and TG message classes follow the closing namespace brace, so they are in the global
 * namespace.
 */
using System.Text;
using System.IO;

namespace RalnoNor
{
// Packet Data Types
public class FriendStatus
{
	/// <summary>
	/// Wire form is the 8-byte userUid followed by a 1-byte bool, 9 bytes in all, read back in the
	/// same order.
	/// </summary>
	public long userUid;
	public bool isOnline;

	public FriendStatus()
	{
	}

	public FriendStatus(
			long p_userUid
			, bool p_isOnline
			)
	{
		userUid = p_userUid;
		isOnline = p_isOnline;
	}

	public FriendStatus(FriendStatus p_FriendStatus)
	{
		userUid = p_FriendStatus.userUid;
		isOnline = p_FriendStatus.isOnline;
	}

	public object Clone()
	{
		// MemberwiseClone copies field values only, so for classes holding arrays or nested
		// objects the clone shares them. Here both fields are value types, so the clone is
		// independent.
		return MemberwiseClone();
	}

	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(userUid);
		output.Write(isOnline);
	}

	public void StreamDecoding(BinaryReader src)
	{
		// BinaryReader throws EndOfStreamException if fewer than the 9 needed bytes remain.
		userUid = src.ReadInt64();
		isOnline = src.ReadBoolean();
	}
}

public class RaidRoomUserInfoDigest
{
	/// <summary>
	/// Wire form is 8-byte userUID, Int32 name byte count, the name bytes, then four Int32 fields.
	/// For example, the name "Ab" gives 8 + 4 + 2 + 16 = 30 bytes.
	/// </summary>
	public long userUID;
	public string userName;
	public int masterExp;
	public int defaultHero;
	public int heroExp;
	public int mercenaryIndex;

	public RaidRoomUserInfoDigest()
	{
	}

	public RaidRoomUserInfoDigest(
			long p_userUID
			, string p_userName
			, int p_masterExp
			, int p_defaultHero
			, int p_heroExp
			, int p_mercenaryIndex
			)
	{
		userUID = p_userUID;
		userName = p_userName;
		masterExp = p_masterExp;
		defaultHero = p_defaultHero;
		heroExp = p_heroExp;
		mercenaryIndex = p_mercenaryIndex;
	}

	public RaidRoomUserInfoDigest(RaidRoomUserInfoDigest p_RaidRoomUserInfoDigest)
	{
		userUID = p_RaidRoomUserInfoDigest.userUID;
		userName = p_RaidRoomUserInfoDigest.userName;
		masterExp = p_RaidRoomUserInfoDigest.masterExp;
		defaultHero = p_RaidRoomUserInfoDigest.defaultHero;
		heroExp = p_RaidRoomUserInfoDigest.heroExp;
		mercenaryIndex = p_RaidRoomUserInfoDigest.mercenaryIndex;
	}

	public object Clone()
	{
		return MemberwiseClone();
	}

	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(userUID);
		// userName: string type is mandatory
		if(userName == null)
		{
			// The empty string is stored back into the field, so encoding changes the object: a
			// null userName is "" afterwards, and the peer decodes "" in both cases.
			userName = string.Empty;
		}
		// The prefix is the UTF-8 byte count, not the character count: "é" is one character but
		// writes a length of 2. It is a raw Int32, unlike BinaryWriter.Write(string) with its
		// 7-bit encoded prefix, so the reader must pair ReadInt32 with ReadBytes.
		byte[] userNameBytes = System.Text.Encoding.UTF8.GetBytes(userName);
		output.Write(userNameBytes.Length);
		output.Write(userNameBytes);
		output.Write(masterExp);
		output.Write(defaultHero);
		output.Write(heroExp);
		output.Write(mercenaryIndex);
	}

	public void StreamDecoding(BinaryReader src)
	{
		userUID = src.ReadInt64();
		int userNameBytesLength = src.ReadInt32();
		// Rejects a negative length. On a seekable stream it also rejects one longer than the
		// bytes left. Example: Length 100, Position 90, length 20 gives 20 > 10, so
		// EndOfStreamException is thrown before any buffer is allocated. On a non-seekable stream
		// only the sign is checked.
		if(userNameBytesLength < 0 || (src.BaseStream.CanSeek && userNameBytesLength > src.BaseStream.Length - src.BaseStream.Position))
		{
			throw new EndOfStreamException();
		}
		// The bytes read here are passed straight to GetString.
		byte[] userNameBytes = src.ReadBytes(userNameBytesLength);
		userName = System.Text.Encoding.UTF8.GetString(userNameBytes);

		masterExp = src.ReadInt32();
		defaultHero = src.ReadInt32();
		heroExp = src.ReadInt32();
		mercenaryIndex = src.ReadInt32();
	}
}

public class RaidRoomDigestInfo
{
	public int roomIndex;
	public long masterUid;
	public RaidRoomUserInfoDigest[] roomUsers;
	public string createdTime;

	public RaidRoomDigestInfo()
	{
	}

	public RaidRoomDigestInfo(
			int p_roomIndex
			, long p_masterUid
			, RaidRoomUserInfoDigest[] p_roomUsers
			, string p_createdTime
			)
	{
		roomIndex = p_roomIndex;
		masterUid = p_masterUid;
		// Each user is deep-copied through the copy constructor, which dereferences its argument.
		// So p_roomUsers and every element in it must be non-null.
		roomUsers = new RaidRoomUserInfoDigest[p_roomUsers.Length];
		for(int i = 0; i < p_roomUsers.Length; i++)
		{
			roomUsers[i] = new RaidRoomUserInfoDigest(p_roomUsers[i]);
		}
		createdTime = p_createdTime;
	}

	public RaidRoomDigestInfo(RaidRoomDigestInfo p_RaidRoomDigestInfo)
	{
		roomIndex = p_RaidRoomDigestInfo.roomIndex;
		masterUid = p_RaidRoomDigestInfo.masterUid;
		// The copy constructor rebuilds the array and its elements, unlike Clone. The source
		// roomUsers must be non-null with no null slots.
		roomUsers = new RaidRoomUserInfoDigest[p_RaidRoomDigestInfo.roomUsers.Length];
		for(int i = 0; i < p_RaidRoomDigestInfo.roomUsers.Length; i++)
		{
			roomUsers[i] = new RaidRoomUserInfoDigest(p_RaidRoomDigestInfo.roomUsers[i]);
		}
		createdTime = p_RaidRoomDigestInfo.createdTime;
	}

	public object Clone()
	{
		// Shallow: the clone and the original share one roomUsers array, so editing an element
		// through either is seen by both. Use the copy constructor for an independent copy.
		return MemberwiseClone();
	}

	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(roomIndex);
		output.Write(masterUid);
		// The count is written first, and the loop then writes exactly that many elements.
		output.Write(roomUsers.Length);
		for(int i = 0; i < roomUsers.Length; i++)
		{
			if(roomUsers[i] == null)
			{
				// A null slot is replaced in place by a default digest so the written count still
				// matches the elements. That slot encodes as 28 zero bytes: UID 0, name length 0,
				// and four zero Int32s.
				roomUsers[i] = new RalnoNor.RaidRoomUserInfoDigest();
			}
			roomUsers[i].StreamEncoding(output);
		}
		// createdTime: string type is mandatory
		if(createdTime == null)
		{
			createdTime = string.Empty;
		}
		byte[] createdTimeBytes = System.Text.Encoding.UTF8.GetBytes(createdTime);
		output.Write(createdTimeBytes.Length);
		output.Write(createdTimeBytes);
	}

	public void StreamDecoding(BinaryReader src)
	{
		roomIndex = src.ReadInt32();
		masterUid = src.ReadInt64();
		int roomUsersCount = src.ReadInt32();
		// For object arrays the bound is the raw remaining byte count, not divided by an element
		// size, so it only rules out counts above one element per remaining byte. Example: with 50
		// bytes left, a count of 40 passes. Later reads still throw EndOfStreamException when the
		// data runs out.
		if(roomUsersCount < 0 || (src.BaseStream.CanSeek && roomUsersCount > src.BaseStream.Length - src.BaseStream.Position))
		{
			throw new EndOfStreamException();
		}
		// The array is replaced wholesale, so any previous roomUsers content is dropped. Each
		// element is a fresh object filled by its own StreamDecoding.
		roomUsers = new RaidRoomUserInfoDigest[roomUsersCount];
		for(int i = 0; i < roomUsers.Length; i++)
		{
			roomUsers[i] = new RalnoNor.RaidRoomUserInfoDigest();
			roomUsers[i].StreamDecoding(src);
		}
		// The createdTime string follows all user records, so its length prefix is only found
		// after every digest has been consumed.
		int createdTimeBytesLength = src.ReadInt32();
		if(createdTimeBytesLength < 0 || (src.BaseStream.CanSeek && createdTimeBytesLength > src.BaseStream.Length - src.BaseStream.Position))
		{
			throw new EndOfStreamException();
		}
		byte[] createdTimeBytes = src.ReadBytes(createdTimeBytesLength);
		createdTime = System.Text.Encoding.UTF8.GetString(createdTimeBytes);
	}
}

public class RaidRoomUserInfo
{
	/// <summary>
	/// Same shape as RaidRoomUserInfoDigest but with a leading Int32 slotIndex, so it is 32 + name
	/// bytes long. The two types are not interchangeable on the wire.
	/// </summary>
	public int slotIndex;
	public long userUid;
	public string userName;
	public int masterExp;
	public int defaultCharacter;
	public int heroExp;
	public int mercenaryIndex;

	public RaidRoomUserInfo()
	{
	}

	public RaidRoomUserInfo(
			int p_slotIndex
			, long p_userUid
			, string p_userName
			, int p_masterExp
			, int p_defaultCharacter
			, int p_heroExp
			, int p_mercenaryIndex
			)
	{
		slotIndex = p_slotIndex;
		userUid = p_userUid;
		userName = p_userName;
		masterExp = p_masterExp;
		defaultCharacter = p_defaultCharacter;
		heroExp = p_heroExp;
		mercenaryIndex = p_mercenaryIndex;
	}

	public RaidRoomUserInfo(RaidRoomUserInfo p_RaidRoomUserInfo)
	{
		slotIndex = p_RaidRoomUserInfo.slotIndex;
		userUid = p_RaidRoomUserInfo.userUid;
		userName = p_RaidRoomUserInfo.userName;
		masterExp = p_RaidRoomUserInfo.masterExp;
		defaultCharacter = p_RaidRoomUserInfo.defaultCharacter;
		heroExp = p_RaidRoomUserInfo.heroExp;
		mercenaryIndex = p_RaidRoomUserInfo.mercenaryIndex;
	}

	public object Clone()
	{
		return MemberwiseClone();
	}

	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(slotIndex);
		output.Write(userUid);
		// userName: string type is mandatory
		if(userName == null)
		{
			// As in the other string fields, null is replaced in the object itself before
			// encoding.
			userName = string.Empty;
		}
		byte[] userNameBytes = System.Text.Encoding.UTF8.GetBytes(userName);
		output.Write(userNameBytes.Length);
		output.Write(userNameBytes);
		output.Write(masterExp);
		output.Write(defaultCharacter);
		output.Write(heroExp);
		output.Write(mercenaryIndex);
	}

	public void StreamDecoding(BinaryReader src)
	{
		slotIndex = src.ReadInt32();
		userUid = src.ReadInt64();
		int userNameBytesLength = src.ReadInt32();
		// Same bound as the other string lengths: no negative value, and on seekable streams no
		// more than the bytes remaining.
		if(userNameBytesLength < 0 || (src.BaseStream.CanSeek && userNameBytesLength > src.BaseStream.Length - src.BaseStream.Position))
		{
			throw new EndOfStreamException();
		}
		byte[] userNameBytes = src.ReadBytes(userNameBytesLength);
		userName = System.Text.Encoding.UTF8.GetString(userNameBytes);

		masterExp = src.ReadInt32();
		defaultCharacter = src.ReadInt32();
		heroExp = src.ReadInt32();
		mercenaryIndex = src.ReadInt32();
	}
}

public class PartyInfo
{
	/// <summary>
	/// Wire order is LeaderCharacter, the formation record, the hero count and hero records, then
	/// the town record.
	/// </summary>
	public int		LeaderCharacter;
	public FormationInfo	formation;
	public HeroInfo[]	heros;
	public TownInfo		townInfo;

	public PartyInfo()
	{
	}

	public PartyInfo(
			int p_LeaderCharacter
			, FormationInfo p_formation
			, HeroInfo[] p_heros
			, TownInfo p_townInfo
			)
	{
		LeaderCharacter = p_LeaderCharacter;
		// The constructor deep-copies formation, each hero and townInfo through their copy
		// constructors. All arguments and all hero elements must be non-null.
		formation = new FormationInfo(p_formation);
		heros = new HeroInfo[p_heros.Length];
		for(int i = 0; i < p_heros.Length; i++)
		{
			heros[i] = new HeroInfo(p_heros[i]);
		}
		townInfo = new TownInfo(p_townInfo);
	}

	public PartyInfo(PartyInfo p_PartyInfo)
	{
		LeaderCharacter = p_PartyInfo.LeaderCharacter;
		formation = new FormationInfo(p_PartyInfo.formation);
		heros = new HeroInfo[p_PartyInfo.heros.Length];
		for(int i = 0; i < p_PartyInfo.heros.Length; i++)
		{
			heros[i] = new HeroInfo(p_PartyInfo.heros[i]);
		}
		townInfo = new TownInfo(p_PartyInfo.townInfo);
	}

	public object Clone()
	{
		// Shallow: the clone shares formation, heros and townInfo with the original.
		return MemberwiseClone();
	}

	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(LeaderCharacter);
		if(formation == null)
		{
			// Missing nested objects are created and kept in the field, so the stream always
			// carries them. A default FormationInfo writes 8 zero bytes.
			formation = new FormationInfo();
		}
		formation.StreamEncoding(output);
		output.Write(heros.Length);
		for(int i = 0; i < heros.Length; i++)
		{
			if(heros[i] == null)
			{
				// A null hero slot is filled with a default HeroInfo before encoding, keeping the
				// written count consistent with the records that follow.
				heros[i] = new HeroInfo();
			}
			heros[i].StreamEncoding(output);
		}
		if(townInfo == null)
		{
			townInfo = new RalnoNor.TownInfo();
		}
		townInfo.StreamEncoding(output);
	}

	public void StreamDecoding(BinaryReader src)
	{
		LeaderCharacter = src.ReadInt32();
		// Decoding mirrors the encode order exactly and always builds new nested objects rather
		// than reusing the current ones.
		formation = new FormationInfo();
		formation.StreamDecoding(src);
		int herosCount = src.ReadInt32();
		// Coarse bound of one hero per remaining byte on seekable streams. Each HeroInfo's own
		// reads still fail at end of stream.
		if(herosCount < 0 || (src.BaseStream.CanSeek && herosCount > src.BaseStream.Length - src.BaseStream.Position))
		{
			throw new EndOfStreamException();
		}
		heros = new HeroInfo[herosCount];
		for(int i = 0; i < heros.Length; i++)
		{
			heros[i] = new HeroInfo();
			heros[i].StreamDecoding(src);
		}
		townInfo = new RalnoNor.TownInfo();
		townInfo.StreamDecoding(src);
	}
}

public class HeroInfo
{
	/// <summary>
	/// Wire form is three Int32s, then skills as length-prefixed UTF-8, TPoint as count plus 2-byte
	/// shorts, and items as count plus 52-byte ItemInfo records.
	/// </summary>
	public int characterindex;
	public int exp;
	public int upgrade;
	public string skills;
	public short[] TPoint;
	public ItemInfo[] items;

	public HeroInfo()
	{
	}

	public HeroInfo(
			int p_characterindex
			, int p_exp
			, int p_upgrade
			, string p_skills
			, short[] p_TPoint
			, ItemInfo[] p_items
			)
	{
		characterindex = p_characterindex;
		exp = p_exp;
		upgrade = p_upgrade;
		skills = p_skills;
		// TPoint is copied element by element, so the new hero does not share the caller's array.
		// p_TPoint and p_items must be non-null.
		TPoint = new short[p_TPoint.Length];
		for(int i = 0; i < p_TPoint.Length; i++)
		{
			TPoint[i] = p_TPoint[i];
		}
		items = new ItemInfo[p_items.Length];
		for(int i = 0; i < p_items.Length; i++)
		{
			items[i] = new ItemInfo(p_items[i]);
		}
	}

	public HeroInfo(HeroInfo p_HeroInfo)
	{
		characterindex = p_HeroInfo.characterindex;
		exp = p_HeroInfo.exp;
		upgrade = p_HeroInfo.upgrade;
		skills = p_HeroInfo.skills;
		// Same deep copy as the field constructor. The source's TPoint and items must be non-null,
		// and so must each item.
		TPoint = new short[p_HeroInfo.TPoint.Length];
		for(int i = 0; i < p_HeroInfo.TPoint.Length; i++)
		{
			TPoint[i] = p_HeroInfo.TPoint[i];
		}
		items = new ItemInfo[p_HeroInfo.items.Length];
		for(int i = 0; i < p_HeroInfo.items.Length; i++)
		{
			items[i] = new ItemInfo(p_HeroInfo.items[i]);
		}
	}

	public object Clone()
	{
		// Shallow: TPoint and items arrays are shared with the original.
		return MemberwiseClone();
	}

	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(characterindex);
		output.Write(exp);
		output.Write(upgrade);
		// skills: string type is mandatory
		if(skills == null)
		{
			skills = string.Empty;
		}
		byte[] skillsBytes = System.Text.Encoding.UTF8.GetBytes(skills);
		output.Write(skillsBytes.Length);
		output.Write(skillsBytes);
		// Each short is 2 bytes after the 4-byte count. For example, 3 points take 4 + 6 = 10
		// bytes.
		output.Write(TPoint.Length);
		for(int i = 0; i < TPoint.Length; i++)
		{
			output.Write(TPoint[i]);
		}
		output.Write(items.Length);
		for(int i = 0; i < items.Length; i++)
		{
			if(items[i] == null)
			{
				items[i] = new RalnoNor.ItemInfo();
			}
			items[i].StreamEncoding(output);
		}
	}

	public void StreamDecoding(BinaryReader src)
	{
		characterindex = src.ReadInt32();
		exp = src.ReadInt32();
		upgrade = src.ReadInt32();
		int skillsBytesLength = src.ReadInt32();
		if(skillsBytesLength < 0 || (src.BaseStream.CanSeek && skillsBytesLength > src.BaseStream.Length - src.BaseStream.Position))
		{
			throw new EndOfStreamException();
		}
		byte[] skillsBytes = src.ReadBytes(skillsBytesLength);
		skills = System.Text.Encoding.UTF8.GetString(skillsBytes);

		int TPointCount = src.ReadInt32();
		// The remaining bytes are divided by 2 because each short is 2 bytes, using integer
		// division. With 7 bytes left at most 3 points pass, and a count of 4 throws.
		if(TPointCount < 0 || (src.BaseStream.CanSeek && TPointCount > (src.BaseStream.Length - src.BaseStream.Position) / 2))
		{
			throw new EndOfStreamException();
		}
		TPoint = new short[TPointCount];
		for(int i = 0; i < TPoint.Length; i++)
		{
			TPoint[i] = src.ReadInt16();
		}
		int itemsCount = src.ReadInt32();
		// Unlike TPoint, this bound is not divided by the 52-byte item size, so it only limits the
		// count to the remaining byte total.
		if(itemsCount < 0 || (src.BaseStream.CanSeek && itemsCount > src.BaseStream.Length - src.BaseStream.Position))
		{
			throw new EndOfStreamException();
		}
		items = new ItemInfo[itemsCount];
		for(int i = 0; i < items.Length; i++)
		{
			items[i] = new RalnoNor.ItemInfo();
			items[i].StreamDecoding(src);
		}
	}
}

public class ItemInfo
{
	/// <summary>
	/// Fixed 52-byte record: three Int32s (12), two float-plus-short pairs (12), and fourteen
	/// shorts (28). There is no length prefix or tag, so changing any field's type or order breaks
	/// the format on both sides.
	/// </summary>
	public int itemindex;
	public int upgrade;
	public int exp;
	public float base0;
	public short add_value0;
	public float base1;
	public short add_value1;
	public short option0;
	public short opt_value0;
	public short option1;
	public short opt_value1;
	public short option2;
	public short opt_value2;
	public short option3;
	public short opt_value3;
	public short option4;
	public short opt_value4;
	public short option5;
	public short opt_value5;
	public short option6;
	public short opt_value6;

	public ItemInfo()
	{
	}

	public ItemInfo(
			int p_itemindex
			, int p_upgrade
			, int p_exp
			, float p_base0
			, short p_add_value0
			, float p_base1
			, short p_add_value1
			, short p_option0
			, short p_opt_value0
			, short p_option1
			, short p_opt_value1
			, short p_option2
			, short p_opt_value2
			, short p_option3
			, short p_opt_value3
			, short p_option4
			, short p_opt_value4
			, short p_option5
			, short p_opt_value5
			, short p_option6
			, short p_opt_value6
			)
	{
		itemindex = p_itemindex;
		upgrade = p_upgrade;
		exp = p_exp;
		base0 = p_base0;
		add_value0 = p_add_value0;
		base1 = p_base1;
		add_value1 = p_add_value1;
		option0 = p_option0;
		opt_value0 = p_opt_value0;
		option1 = p_option1;
		opt_value1 = p_opt_value1;
		option2 = p_option2;
		opt_value2 = p_opt_value2;
		option3 = p_option3;
		opt_value3 = p_opt_value3;
		option4 = p_option4;
		opt_value4 = p_opt_value4;
		option5 = p_option5;
		opt_value5 = p_opt_value5;
		option6 = p_option6;
		opt_value6 = p_opt_value6;
	}

	public ItemInfo(ItemInfo p_ItemInfo)
	{
		itemindex = p_ItemInfo.itemindex;
		upgrade = p_ItemInfo.upgrade;
		exp = p_ItemInfo.exp;
		base0 = p_ItemInfo.base0;
		add_value0 = p_ItemInfo.add_value0;
		base1 = p_ItemInfo.base1;
		add_value1 = p_ItemInfo.add_value1;
		option0 = p_ItemInfo.option0;
		opt_value0 = p_ItemInfo.opt_value0;
		option1 = p_ItemInfo.option1;
		opt_value1 = p_ItemInfo.opt_value1;
		option2 = p_ItemInfo.option2;
		opt_value2 = p_ItemInfo.opt_value2;
		option3 = p_ItemInfo.option3;
		opt_value3 = p_ItemInfo.opt_value3;
		option4 = p_ItemInfo.option4;
		opt_value4 = p_ItemInfo.opt_value4;
		option5 = p_ItemInfo.option5;
		opt_value5 = p_ItemInfo.opt_value5;
		option6 = p_ItemInfo.option6;
		opt_value6 = p_ItemInfo.opt_value6;
	}

	public object Clone()
	{
		// All fields are value types, so the clone is fully independent of the original.
		return MemberwiseClone();
	}

	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(itemindex);
		output.Write(upgrade);
		output.Write(exp);
		// Write(float) emits a 4-byte IEEE single and Write(short) emits 2 bytes, which is how the
		// 52-byte total arises.
		output.Write(base0);
		output.Write(add_value0);
		output.Write(base1);
		output.Write(add_value1);
		output.Write(option0);
		output.Write(opt_value0);
		output.Write(option1);
		output.Write(opt_value1);
		output.Write(option2);
		output.Write(opt_value2);
		output.Write(option3);
		output.Write(opt_value3);
		output.Write(option4);
		output.Write(opt_value4);
		output.Write(option5);
		output.Write(opt_value5);
		output.Write(option6);
		output.Write(opt_value6);
	}

	public void StreamDecoding(BinaryReader src)
	{
		// Reads must match the write order and types one for one. Reading base0 with ReadInt32
		// instead of ReadSingle would consume the same 4 bytes but produce a wrong value, with no
		// error.
		itemindex = src.ReadInt32();
		upgrade = src.ReadInt32();
		exp = src.ReadInt32();
		base0 = src.ReadSingle();
		add_value0 = src.ReadInt16();
		base1 = src.ReadSingle();
		add_value1 = src.ReadInt16();
		option0 = src.ReadInt16();
		opt_value0 = src.ReadInt16();
		option1 = src.ReadInt16();
		opt_value1 = src.ReadInt16();
		option2 = src.ReadInt16();
		opt_value2 = src.ReadInt16();
		option3 = src.ReadInt16();
		opt_value3 = src.ReadInt16();
		option4 = src.ReadInt16();
		opt_value4 = src.ReadInt16();
		option5 = src.ReadInt16();
		opt_value5 = src.ReadInt16();
		option6 = src.ReadInt16();
		opt_value6 = src.ReadInt16();
	}
}

public class FormationInfo
{
	/// <summary>
	/// Two Int32s, 8 bytes on the wire.
	/// </summary>
	public int formation;
	public int exp;

	public FormationInfo()
	{
	}

	public FormationInfo(
			int p_formation
			, int p_exp
			)
	{
		formation = p_formation;
		exp = p_exp;
	}

	public FormationInfo(FormationInfo p_FormationInfo)
	{
		formation = p_FormationInfo.formation;
		exp = p_FormationInfo.exp;
	}

	public object Clone()
	{
		return MemberwiseClone();
	}

	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(formation);
		output.Write(exp);
	}

	public void StreamDecoding(BinaryReader src)
	{
		formation = src.ReadInt32();
		exp = src.ReadInt32();
	}
}


public class TownInfo
{
	/// <summary>
	/// Wire form is five count-prefixed Int32 arrays, in dark, light, fire, aqua, earth order, then
	/// templeCharIndex.
	/// </summary>
	public int[] darkAltarStats;
	public int[] lightAltarStats;
	public int[] fireAltarStats;
	public int[] aquaAltarStats;
	public int[] earthAltarStats;
	public int templeCharIndex;

	public TownInfo()
	{
	}

	public TownInfo(
			int[] p_darkAltarStats
			,int[] p_lightAltarStats
			,int[] p_fireAltarStats
			,int[] p_aquaAltarStats
			,int[] p_earthAltarStats
			,int p_templeCharIndex
			)
	{
		// Each array is copied into a new one, so the caller's arrays are not shared. All five
		// arguments must be non-null.
		darkAltarStats = new int[p_darkAltarStats.Length];
		for(int i = 0; i < p_darkAltarStats.Length; i++)
		{
			darkAltarStats[i] = p_darkAltarStats[i];
		}
		lightAltarStats = new int[p_lightAltarStats.Length];
		for(int i = 0; i < p_lightAltarStats.Length; i++)
		{
			lightAltarStats[i] = p_lightAltarStats[i];
		}
		fireAltarStats = new int[p_fireAltarStats.Length];
		for(int i = 0; i < p_fireAltarStats.Length; i++)
		{
			fireAltarStats[i] = p_fireAltarStats[i];
		}
		aquaAltarStats = new int[p_aquaAltarStats.Length];
		for(int i = 0; i < p_aquaAltarStats.Length; i++)
		{
			aquaAltarStats[i] = p_aquaAltarStats[i];
		}
		earthAltarStats = new int[p_earthAltarStats.Length];
		for(int i = 0; i < p_earthAltarStats.Length; i++)
		{
			earthAltarStats[i] = p_earthAltarStats[i];
		}
		templeCharIndex = p_templeCharIndex;
	}

	public TownInfo(TownInfo p_TownInfo)
	{
		// The copy constructor reads every array's Length, so all five arrays in the source must
		// be non-null.
		darkAltarStats = new int[p_TownInfo.darkAltarStats.Length];
		for(int i = 0; i < p_TownInfo.darkAltarStats.Length; i++)
		{
			darkAltarStats[i] = p_TownInfo.darkAltarStats[i];
		}
		lightAltarStats = new int[p_TownInfo.lightAltarStats.Length];
		for(int i = 0; i < p_TownInfo.lightAltarStats.Length; i++)
		{
			lightAltarStats[i] = p_TownInfo.lightAltarStats[i];
		}
		fireAltarStats = new int[p_TownInfo.fireAltarStats.Length];
		for(int i = 0; i < p_TownInfo.fireAltarStats.Length; i++)
		{
			fireAltarStats[i] = p_TownInfo.fireAltarStats[i];
		}
		aquaAltarStats = new int[p_TownInfo.aquaAltarStats.Length];
		for(int i = 0; i < p_TownInfo.aquaAltarStats.Length; i++)
		{
			aquaAltarStats[i] = p_TownInfo.aquaAltarStats[i];
		}
		earthAltarStats = new int[p_TownInfo.earthAltarStats.Length];
		for(int i = 0; i < p_TownInfo.earthAltarStats.Length; i++)
		{
			earthAltarStats[i] = p_TownInfo.earthAltarStats[i];
		}
		templeCharIndex = p_TownInfo.templeCharIndex;
	}

	public object Clone()
	{
		// Shallow: the five arrays are shared between the clone and the original.
		return MemberwiseClone();
	}

	public void StreamEncoding(BinaryWriter output)
	{
		// Example: darkAltarStats {1, 2} with the other four empty gives (4 + 8) + 4 × 4 + 4 = 32
		// bytes.
		output.Write(darkAltarStats.Length);
		for(int i = 0; i < darkAltarStats.Length; i++)
		{
			output.Write(darkAltarStats[i]);
		}
		output.Write(lightAltarStats.Length);
		for(int i = 0; i < lightAltarStats.Length; i++)
		{
			output.Write(lightAltarStats[i]);
		}
		output.Write(fireAltarStats.Length);
		for(int i = 0; i < fireAltarStats.Length; i++)
		{
			output.Write(fireAltarStats[i]);
		}
		output.Write(aquaAltarStats.Length);
		for(int i = 0; i < aquaAltarStats.Length; i++)
		{
			output.Write(aquaAltarStats[i]);
		}
		output.Write(earthAltarStats.Length);
		for(int i = 0; i < earthAltarStats.Length; i++)
		{
			output.Write(earthAltarStats[i]);
		}
		output.Write(templeCharIndex);
	}

	public void StreamDecoding(BinaryReader src)
	{
		int darkAltarStatsCount = src.ReadInt32();
		// The remaining bytes are divided by 4 since each element is an Int32. With 10 bytes left
		// at most 2 pass, and a count of 3 throws EndOfStreamException.
		if(darkAltarStatsCount < 0 || (src.BaseStream.CanSeek && darkAltarStatsCount > (src.BaseStream.Length - src.BaseStream.Position) / 4))
		{
			throw new EndOfStreamException();
		}
		darkAltarStats = new int[darkAltarStatsCount];
		for(int i = 0; i < darkAltarStats.Length; i++)
		{
			darkAltarStats[i] = src.ReadInt32();
		}
		int lightAltarStatsCount = src.ReadInt32();
		if(lightAltarStatsCount < 0 || (src.BaseStream.CanSeek && lightAltarStatsCount > (src.BaseStream.Length - src.BaseStream.Position) / 4))
		{
			throw new EndOfStreamException();
		}
		lightAltarStats = new int[lightAltarStatsCount];
		for(int i = 0; i < lightAltarStats.Length; i++)
		{
			lightAltarStats[i] = src.ReadInt32();
		}
		int fireAltarStatsCount = src.ReadInt32();
		if(fireAltarStatsCount < 0 || (src.BaseStream.CanSeek && fireAltarStatsCount > (src.BaseStream.Length - src.BaseStream.Position) / 4))
		{
			throw new EndOfStreamException();
		}
		fireAltarStats = new int[fireAltarStatsCount];
		for(int i = 0; i < fireAltarStats.Length; i++)
		{
			fireAltarStats[i] = src.ReadInt32();
		}
		int aquaAltarStatsCount = src.ReadInt32();
		if(aquaAltarStatsCount < 0 || (src.BaseStream.CanSeek && aquaAltarStatsCount > (src.BaseStream.Length - src.BaseStream.Position) / 4))
		{
			throw new EndOfStreamException();
		}
		aquaAltarStats = new int[aquaAltarStatsCount];
		for(int i = 0; i < aquaAltarStats.Length; i++)
		{
			aquaAltarStats[i] = src.ReadInt32();
		}
		int earthAltarStatsCount = src.ReadInt32();
		if(earthAltarStatsCount < 0 || (src.BaseStream.CanSeek && earthAltarStatsCount > (src.BaseStream.Length - src.BaseStream.Position) / 4))
		{
			throw new EndOfStreamException();
		}
		earthAltarStats = new int[earthAltarStatsCount];
		for(int i = 0; i < earthAltarStats.Length; i++)
		{
			earthAltarStats[i] = src.ReadInt32();
		}
		// templeCharIndex comes after all five arrays, so it is only reached once every array has
		// been read.
		templeCharIndex = src.ReadInt32();
	}
}

} // namespace RalnoNor
// Packet Header for Client to Server
public class C2SPacketHeader
{
	/// <summary>
	/// A compile-time constant taken from C2SPacketEnum. It is not an instance field and is never
	/// written to or read from the stream.
	/// </summary>
	public const int ProtocolID = (int)C2SPacketEnum.CMD_C2SPacketHeader;
	/// <summary>
	/// Header layout is mCode, mTargetID and mBodySize as Int32s, a 2-byte ushort mOption, and a
	/// 4-byte mCRC: 18 bytes, with no padding between fields.
	/// </summary>
	public int mCode;
	public int mTargetID;
	public int mBodySize;
	public ushort mOption;
	public uint mCRC;

	public C2SPacketHeader()
	{
	}

	public C2SPacketHeader(
			int p_mCode
			, int p_mTargetID
			, int p_mBodySize
			, ushort p_mOption
			, uint p_mCRC
			)
	{
		mCode = p_mCode;
		mTargetID = p_mTargetID;
		mBodySize = p_mBodySize;
		mOption = p_mOption;
		mCRC = p_mCRC;
	}

	public C2SPacketHeader(C2SPacketHeader p_C2SPacketHeader)
	{
		mCode = p_C2SPacketHeader.mCode;
		mTargetID = p_C2SPacketHeader.mTargetID;
		mBodySize = p_C2SPacketHeader.mBodySize;
		mOption = p_C2SPacketHeader.mOption;
		mCRC = p_C2SPacketHeader.mCRC;
	}

	public object Clone()
	{
		return MemberwiseClone();
	}

	public void StreamEncoding(BinaryWriter output)
	{
		// Only the five instance fields are written, in declaration order, which StreamDecoding
		// must follow.
		output.Write(mCode);
		output.Write(mTargetID);
		output.Write(mBodySize);
		output.Write(mOption);
		output.Write(mCRC);
	}

	public void StreamDecoding(BinaryReader src)
	{
		mCode = src.ReadInt32();
		mTargetID = src.ReadInt32();
		mBodySize = src.ReadInt32();
		mOption = src.ReadUInt16();
		// mCRC is stored as read. Nothing in this method compares it with any body data.
		mCRC = src.ReadUInt32();
	}
}


// Packet Header for Server to Client
public class SVCPacketHeader
{
	/// <summary>
	/// Like the client header, this constant comes from C2SPacketEnum and is not serialized.
	/// </summary>
	public const int ProtocolID = (int)C2SPacketEnum.CMD_SVCPacketHeader;
	/// <summary>
	/// Two Int16 fields make a 4-byte header. Being signed, bodyLength ranges from −32768 to 32767.
	/// </summary>
	public short code;
	public short bodyLength;

	public SVCPacketHeader()
	{
	}

	public SVCPacketHeader(
			short p_code
			, short p_bodyLength
			)
	{
		code = p_code;
		bodyLength = p_bodyLength;
	}

	public SVCPacketHeader(SVCPacketHeader p_SVCPacketHeader)
	{
		code = p_SVCPacketHeader.code;
		bodyLength = p_SVCPacketHeader.bodyLength;
	}

	public object Clone()
	{
		return MemberwiseClone();
	}

	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(code);
		output.Write(bodyLength);
	}

	public void StreamDecoding(BinaryReader src)
	{
		code = src.ReadInt16();
		bodyLength = src.ReadInt16();
	}
}

// TGPacket Structures
public class TGPacketS2CReqPing
{
	/// <summary>
	/// A single Int32, 4 bytes on the wire.
	/// </summary>
	public int pingCount;

	public TGPacketS2CReqPing()
	{
	}

	public TGPacketS2CReqPing(
			int p_pingCount
			)
	{
		pingCount = p_pingCount;
	}

	public TGPacketS2CReqPing(TGPacketS2CReqPing p_TGPacketS2CReqPing)
	{
		pingCount = p_TGPacketS2CReqPing.pingCount;
	}

	public object Clone()
	{
		return MemberwiseClone();
	}

	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(pingCount);
	}

	public void StreamDecoding(BinaryReader src)
	{
		pingCount = src.ReadInt32();
	}
}



public class TGPacketC2SResPing
{
	/// <summary>
	/// Same 4-byte layout as TGPacketS2CReqPing, so the body bytes alone do not distinguish the
	/// two.
	/// </summary>
	public int pingCount;

	public TGPacketC2SResPing()
	{
	}

	public TGPacketC2SResPing(
			int p_pingCount
			)
	{
		pingCount = p_pingCount;
	}

	public TGPacketC2SResPing(TGPacketC2SResPing p_TGPacketC2SResPing)
	{
		pingCount = p_TGPacketC2SResPing.pingCount;
	}

	public object Clone()
	{
		return MemberwiseClone();
	}

	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(pingCount);
	}

	public void StreamDecoding(BinaryReader src)
	{
		pingCount = src.ReadInt32();
	}
}



public class TGPacketWebSocketClose
{
	/// <summary>
	/// One Int32, 4 bytes, encoded and decoded like the ping packets.
	/// </summary>
	public int reservedValue;

	public TGPacketWebSocketClose()
	{
	}

	public TGPacketWebSocketClose(
			int p_reservedValue
			)
	{
		reservedValue = p_reservedValue;
	}

	public TGPacketWebSocketClose(TGPacketWebSocketClose p_TGPacketWebSocketClose)
	{
		reservedValue = p_TGPacketWebSocketClose.reservedValue;
	}

	public object Clone()
	{
		return MemberwiseClone();
	}

	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(reservedValue);
	}

	public void StreamDecoding(BinaryReader src)
	{
		reservedValue = src.ReadInt32();
	}
}



// Request to log in to the community server
public class TGPacketC2SReqLoginCommunity
{
	/// <summary>
	/// Wire form is 8-byte userUid, Int32 nickname byte count, nickname bytes, then Int32
	/// selectedHero: 16 + name bytes.
	/// </summary>
	public long userUid;
	public string nickname;
	public int selectedHero;

	public TGPacketC2SReqLoginCommunity()
	{
	}

	public TGPacketC2SReqLoginCommunity(
			long p_userUid
			, string p_nickname
			, int p_selectedHero
			)
	{
		userUid = p_userUid;
		nickname = p_nickname;
		selectedHero = p_selectedHero;
	}

	public TGPacketC2SReqLoginCommunity(TGPacketC2SReqLoginCommunity p_TGPacketC2SReqLoginCommunity)
	{
		userUid = p_TGPacketC2SReqLoginCommunity.userUid;
		nickname = p_TGPacketC2SReqLoginCommunity.nickname;
		selectedHero = p_TGPacketC2SReqLoginCommunity.selectedHero;
	}

	public object Clone()
	{
		return MemberwiseClone();
	}

	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(userUid);
		// nickname: string type is mandatory
		if(nickname == null)
		{
			// The field itself is set to "", so a null nickname does not survive encoding.
			nickname = string.Empty;
		}
		byte[] nicknameBytes = System.Text.Encoding.UTF8.GetBytes(nickname);
		output.Write(nicknameBytes.Length);
		output.Write(nicknameBytes);
		output.Write(selectedHero);
	}

	public void StreamDecoding(BinaryReader src)
	{
		userUid = src.ReadInt64();
		int nicknameBytesLength = src.ReadInt32();
		// The length must be non-negative and, on a seekable stream, fit in the bytes left.
		// Otherwise decoding stops with EndOfStreamException before selectedHero is read.
		if(nicknameBytesLength < 0 || (src.BaseStream.CanSeek && nicknameBytesLength > src.BaseStream.Length - src.BaseStream.Position))
		{
			throw new EndOfStreamException();
		}
		byte[] nicknameBytes = src.ReadBytes(nicknameBytesLength);
		nickname = System.Text.Encoding.UTF8.GetString(nicknameBytes);
		
		selectedHero = src.ReadInt32();
	}
}



// Response to the community login request
public class TGPacketS2CResLoginCommunity
{
	/// <summary>
	/// Wire form is bool, Int32, bool, 6 bytes. On decode, ReadBoolean turns any non-zero byte into
	/// true.
	/// </summary>
	public bool ret;
	public int commServerId;
	public bool isReconnect;

	public TGPacketS2CResLoginCommunity()
	{
	}

	public TGPacketS2CResLoginCommunity(
			bool p_ret
			, int p_commServerId
			, bool p_isReconnect
			)
	{
		ret = p_ret;
		commServerId = p_commServerId;
		isReconnect = p_isReconnect;
	}

	public TGPacketS2CResLoginCommunity(TGPacketS2CResLoginCommunity p_TGPacketS2CResLoginCommunity)
	{
		ret = p_TGPacketS2CResLoginCommunity.ret;
		commServerId = p_TGPacketS2CResLoginCommunity.commServerId;
		isReconnect = p_TGPacketS2CResLoginCommunity.isReconnect;
	}

	public object Clone()
	{
		return MemberwiseClone();
	}

	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(ret);
		output.Write(commServerId);
		output.Write(isReconnect);
	}

	public void StreamDecoding(BinaryReader src)
	{
		ret = src.ReadBoolean();
		commServerId = src.ReadInt32();
		isReconnect = src.ReadBoolean();
	}
}



// Notification User State
public class TGPacketS2CNotiUserState
{
	/// <summary>
	/// One Int32, 4 bytes. No state codes are defined here, so the value is passed through
	/// unchanged.
	/// </summary>
	public int stateCode;

	public TGPacketS2CNotiUserState()
	{
	}

	public TGPacketS2CNotiUserState(
			int p_stateCode
			)
	{
		stateCode = p_stateCode;
	}

	public TGPacketS2CNotiUserState(TGPacketS2CNotiUserState p_TGPacketS2CNotiUserState)
	{
		stateCode = p_TGPacketS2CNotiUserState.stateCode;
	}

	public object Clone()
	{
		return MemberwiseClone();
	}

	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(stateCode);
	}

	public void StreamDecoding(BinaryReader src)
	{
		stateCode = src.ReadInt32();
	}
}
