/*
 * Turns packet objects into byte arrays. Every static method follows one pipeline: it wraps a new
 * MemoryStream in a BinaryWriter that uses the default UTF-8 encoding, and the given object writes
 * its own fields through StreamEncoding. The writer is then flushed, and a copy of exactly the
 * written bytes is returned. The byte layout comes from each type's StreamEncoding alone; no type
 * id, length, option flags, compression or CRC is added, so framing the result is up to the
 * caller. No state is shared between calls, and no call order is required.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Sealed, so the set of encoders cannot be extended by subclassing; a new packet type needs a new
/// static method here.
/// </summary>
public sealed class C2SPacketEncoder
{
    /// <summary>
    /// Creating an instance is not needed, since each encoder is static and reads no instance
    /// fields.
    /// </summary>
    public C2SPacketEncoder()
    {
    }
    /// <summary>
    /// Serializes a C2SPacketHeader on its own; the result holds only the header's fields, and
    /// joining it with any body bytes is up to the caller.
    /// </summary>
    public static byte[] EncodeC2SPacketHeader(C2SPacketHeader pktBody)
    {
        byte[] array;
        // The using block disposes the stream on every exit; if StreamEncoding throws, the
        // exception leaves this method and no partial array is returned.
        using (MemoryStream memoryStream = new MemoryStream())
        {
            // The writer uses little-endian byte order and UTF-8 strings, and the reading side has
            // to match both.
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            // Pushes anything the writer still holds into the stream; copying before the flush
            // could leave trailing bytes out.
            binaryWriter.Flush();
            // ToArray copies only the first Length bytes, not the stream's larger internal buffer,
            // and the copy stays valid after the stream is disposed.
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// Mirrors the C2S header encoder for SVCPacketHeader; nothing in the output marks which of the
    /// two header types produced it.
    /// </summary>
    public static byte[] EncodeSVCPacketHeader(SVCPacketHeader pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// Each call allocates a new array, so the caller may keep or change it without touching
    /// pktBody or later results.
    /// </summary>
    public static byte[] EncodeTGPacketS2CReqPing(TGPacketS2CReqPing pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// Worked example: if StreamEncoding writes an Int32 of 1, the result is the four bytes 01 00
    /// 00 00, lowest byte first.
    /// </summary>
    public static byte[] EncodeTGPacketC2SResPing(TGPacketC2SResPing pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// If StreamEncoding writes nothing, the result is an empty array of length 0, not null.
    /// </summary>
    public static byte[] EncodeTGPacketWebSocketClose(TGPacketWebSocketClose pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// If StreamEncoding writes a string with BinaryWriter.Write(string), "abc" becomes 03 61 62
    /// 63: a 7-bit encoded byte-count prefix, then the UTF-8 bytes.
    /// </summary>
    public static byte[] EncodeTGPacketC2SReqLoginCommunity(TGPacketC2SReqLoginCommunity pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A string prefix grows past one byte above 127: a 200-byte string is prefixed C8 01, the low
    /// seven bits with the high bit set, then the rest.
    /// </summary>
    public static byte[] EncodeTGPacketS2CResLoginCommunity(TGPacketS2CResLoginCommunity pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// The MemoryStream grows as needed, so this method sets no upper limit on the encoded size.
    /// </summary>
    public static byte[] EncodeTGPacketS2CNotiUserState(TGPacketS2CNotiUserState pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A bool written through the writer takes one byte, 01 for true and 00 for false.
    /// </summary>
    public static byte[] EncodeTGPacketS2CSystemMessage(TGPacketS2CSystemMessage pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A UInt16 of 0x1234 comes out as 34 12, since BinaryWriter writes the low byte first.
    /// </summary>
    public static byte[] EncodeTGPacketC2SReqEnterChannel(TGPacketC2SReqEnterChannel pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A float takes four IEEE 754 bytes in little-endian order; 1.0f is 00 00 80 3F.
    /// </summary>
    public static byte[] EncodeTGPacketS2CResEnterChannel(TGPacketS2CResEnterChannel pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// An Int64 takes eight bytes; 258 becomes 02 01 followed by six zero bytes.
    /// </summary>
    public static byte[] EncodeTGPacketS2CNotiEnterUserInfo(TGPacketS2CNotiEnterUserInfo pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// Write(byte[]) adds no length prefix, so if StreamEncoding writes a raw array, the reader
    /// must learn its length another way, such as from a count written before it.
    /// </summary>
    public static byte[] EncodeTGPacketS2CNotiLeaveUserInfo(TGPacketS2CNotiLeaveUserInfo pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// The writer and stream are locals created per call, so calls on different objects share no
    /// buffer.
    /// </summary>
    public static byte[] EncodeTGPacketC2SNotiMoveUser(TGPacketC2SNotiMoveUser pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// Field order in the result is exactly the order StreamEncoding writes them; a decoder has to
    /// read them back in that same order.
    /// </summary>
    public static byte[] EncodeTGPacketS2CNotiMoveUser(TGPacketS2CNotiMoveUser pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A string prefix counts UTF-8 bytes, not characters: "é" is written as 02 C3 A9.
    /// </summary>
    public static byte[] EncodeTGPacketC2SReqChatNormal(TGPacketC2SReqChatNormal pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// An empty string still costs one byte, the 00 length prefix.
    /// </summary>
    public static byte[] EncodeTGPacketS2CResChatNormal(TGPacketS2CResChatNormal pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A double takes eight bytes; 1.0 is 00 00 00 00 00 00 F0 3F.
    /// </summary>
    public static byte[] EncodeTGPacketC2SNotiChatP2P(TGPacketC2SNotiChatP2P pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// BinaryWriter.Write(string) throws ArgumentNullException for a null string, so a null string
    /// written inside StreamEncoding surfaces from this call as that exception.
    /// </summary>
    public static byte[] EncodeTGPacketS2CNotiChatP2P(TGPacketS2CNotiChatP2P pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// Negative numbers use two's complement: an Int32 of -1 is FF FF FF FF.
    /// </summary>
    public static byte[] EncodeTGPacketS2CNotiFriendStatus(TGPacketS2CNotiFriendStatus pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A single byte or sbyte is written as-is, one byte with no padding.
    /// </summary>
    public static byte[] EncodeTGPacketC2SReqRaidInviteFriend(TGPacketC2SReqRaidInviteFriend pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// Worked size: if StreamEncoding writes an Int32, a UInt16 and a bool, the result is 4 + 2 + 1
    /// = 7 bytes.
    /// </summary>
    public static byte[] EncodeTGPacketS2CResRaidInviteFriend(TGPacketS2CResRaidInviteFriend pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// The bytes are the plain serialized form; none of the compression, encryption or CRC options
    /// named in PacketConstant is applied here.
    /// </summary>
    public static byte[] EncodeTGPacketS2CNotiRaidInviteFriend(TGPacketS2CNotiRaidInviteFriend pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// ToArray copies from offset 0 up to Length, whatever the stream's current position is when
    /// StreamEncoding returns.
    /// </summary>
    public static byte[] EncodeTGPacketC2SReqRaidRoomInfo(TGPacketC2SReqRaidRoomInfo pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// An Int16 of -2 is written as FE FF.
    /// </summary>
    public static byte[] EncodeTGPacketS2CResRaidRoomInfo(TGPacketS2CResRaidRoomInfo pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A UInt32 of 0x01020304 comes out reversed as 04 03 02 01.
    /// </summary>
    public static byte[] EncodeTGPacketC2SReqRaidRoomList(TGPacketC2SReqRaidRoomList pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// If StreamEncoding writes a count and then the items, three Int32 items after an Int32 count
    /// make 4 + 3 × 4 = 16 bytes.
    /// </summary>
    public static byte[] EncodeTGPacketS2CResRaidRoomList(TGPacketS2CResRaidRoomList pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A char written alone is UTF-8 encoded without a prefix; 'A' becomes the single byte 41.
    /// </summary>
    public static byte[] EncodeTGPacketC2LReqLoginRelayServer(TGPacketC2LReqLoginRelayServer pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A 300-byte string gets the two-byte prefix AC 02: 300 mod 128 = 44 is 0x2C, the continuation
    /// bit makes it AC, and 300 / 128 = 2.
    /// </summary>
    public static byte[] EncodeTGPacketL2CResLoginRelayServer(TGPacketL2CResLoginRelayServer pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A UInt16 of 65535 is FF FF; unsigned types get no sign handling.
    /// </summary>
    public static byte[] EncodeTGPacketL2CNotiPoorConn(TGPacketL2CNotiPoorConn pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// An Int32 of 256 is 00 01 00 00, with the set bit landing in the second byte.
    /// </summary>
    public static byte[] EncodeTGPacketC2LReqEnterRaidRoom(TGPacketC2LReqEnterRaidRoom pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// The smallest Int32, -2147483648, is 00 00 00 80, where only the top bit of the last byte is
    /// set.
    /// </summary>
    public static byte[] EncodeTGPacketL2CResEnterRaidRoom(TGPacketL2CResEnterRaidRoom pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A float of 0.5f is written as 00 00 00 3F.
    /// </summary>
    public static byte[] EncodeTGPacketL2CNotiUserEnterRaidRoom(TGPacketL2CNotiUserEnterRaidRoom pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A string of exactly 127 bytes still fits a one-byte prefix, 7F; at 128 bytes the prefix
    /// becomes 80 01.
    /// </summary>
    public static byte[] EncodeTGPacketL2CNotiRaidRoomUserInfo(TGPacketL2CNotiRaidRoomUserInfo pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// Encoding the same object twice gives two separate arrays; their contents match only if
    /// StreamEncoding writes the same values both times.
    /// </summary>
    public static byte[] EncodeTGPacketC2LNotiPartyInfo(TGPacketC2LNotiPartyInfo pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A byte of 255 is written as FF; a UInt64 of 1 is 01 followed by seven zero bytes.
    /// </summary>
    public static byte[] EncodeTGPacketL2CNotiPartyInfos(TGPacketL2CNotiPartyInfos pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// The result has to be read back with little-endian order and the same UTF-8 string rule, as
    /// BinaryReader does with its default encoding.
    /// </summary>
    public static byte[] EncodeTGPacketC2LReqLeaveRaidRoom(TGPacketC2LReqLeaveRaidRoom pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A decimal written through the writer takes sixteen bytes.
    /// </summary>
    public static byte[] EncodeTGPacketL2CRoomRemoved(TGPacketL2CRoomRemoved pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// Write(char[]) writes the UTF-8 bytes of the chars with no count, unlike Write(string).
    /// </summary>
    public static byte[] EncodeTGPacketL2CResLeaveRaidRoom(TGPacketL2CResLeaveRaidRoom pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// Because all field writing happens inside StreamEncoding, changing that method's write order
    /// changes the bytes this method returns.
    /// </summary>
    public static byte[] EncodeTGPacketL2CNotiUserLeaveRaidRoom(TGPacketL2CNotiUserLeaveRaidRoom pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// An object that writes one Int64 and the string "hi" gives 8 + 1 + 2 = 11 bytes.
    /// </summary>
    public static byte[] EncodeTGPacketC2LReqChangeParty(TGPacketC2LReqChangeParty pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A UInt32 of 4294967295 is FF FF FF FF, the same bytes as an Int32 of -1; only the type the
    /// reader chooses tells them apart.
    /// </summary>
    public static byte[] EncodeTGPacketL2CResChangeParty(TGPacketL2CResChangeParty pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// Spare capacity in the growing stream never reaches the result, because ToArray trims to
    /// Length.
    /// </summary>
    public static byte[] EncodeTGPacketL2CNotiChangeParty(TGPacketL2CNotiChangeParty pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A bool of false is 00, and the two-character string "ok" is 02 6F 6B.
    /// </summary>
    public static byte[] EncodeTGPacketC2LReqRaidStartReady(TGPacketC2LReqRaidStartReady pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// An Int16 of 1 is 01 00, two bytes, half the size of the same value written as an Int32.
    /// </summary>
    public static byte[] EncodeTGPacketL2CResRaidStartReady(TGPacketL2CResRaidStartReady pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A double of 0.5 is 00 00 00 00 00 00 E0 3F.
    /// </summary>
    public static byte[] EncodeTGPacketL2CNotiRaidStartReady(TGPacketL2CNotiRaidStartReady pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// An Int32 of 1000 is E8 03 00 00.
    /// </summary>
    public static byte[] EncodeTGPacketC2LReqRaidStart(TGPacketC2LReqRaidStart pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A UInt16 of 256 is written as 00 01.
    /// </summary>
    public static byte[] EncodeTGPacketL2CResRaidStart(TGPacketL2CResRaidStart pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A float of -1.0f is 00 00 80 BF; the sign sits in the top bit of the last byte.
    /// </summary>
    public static byte[] EncodeTGPacketL2CNotiRaidStart(TGPacketL2CNotiRaidStart pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A float of 0.25f is written as 00 00 80 3E.
    /// </summary>
    public static byte[] EncodeTGPacketC2LNotiLoadingProgress(TGPacketC2LNotiLoadingProgress pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// An Int64 of -1 is eight FF bytes.
    /// </summary>
    public static byte[] EncodeTGPacketL2CNotiLoadingProgress(TGPacketL2CNotiLoadingProgress pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// An Int32 of 65536 is 00 00 01 00.
    /// </summary>
    public static byte[] EncodeTGPacketC2LReqRaidLoadingFinish(TGPacketC2LReqRaidLoadingFinish pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// The string "€" is three UTF-8 bytes, so it is written as 03 E2 82 AC.
    /// </summary>
    public static byte[] EncodeTGPacketL2CResRaidLoadingFinish(TGPacketL2CResRaidLoadingFinish pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A string of 16384 bytes needs a three-byte prefix, 80 80 01, since its length spans three
    /// 7-bit groups.
    /// </summary>
    public static byte[] EncodeTGPacketC2LNotiRaidLoadingFinish(TGPacketC2LNotiRaidLoadingFinish pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A UInt16 of 1 followed by a byte of 2 gives 01 00 02, three bytes with no alignment padding.
    /// </summary>
    public static byte[] EncodeTGPacketC2LNotiRaidEndBattle(TGPacketC2LNotiRaidEndBattle pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// A double of 2.0 is 00 00 00 00 00 00 00 40.
    /// </summary>
    public static byte[] EncodeTGPacketL2CNotiRaidEnd(TGPacketL2CNotiRaidEnd pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }
    /// <summary>
    /// If StreamEncoding writes an already encoded byte array with Write(byte[]), those bytes pass
    /// through unchanged, after whatever fields it wrote first.
    /// </summary>
    public static byte[] EncodeTGPacketC2CRelayPacket(TGPacketC2CRelayPacket pktBody)
    {
        byte[] array;
        using (MemoryStream memoryStream = new MemoryStream())
        {
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            pktBody.StreamEncoding(binaryWriter);
            binaryWriter.Flush();
            array = memoryStream.ToArray();
        }
        return array;
    }

	/// <summary>
	/// Same pipeline in a different layout; the writer is still flushed before ToArray, so the copy
	/// includes every byte written.
	/// </summary>
	public static byte[] EncodeTGPacketC2LReqAddMercenary (TGPacketC2LReqAddMercenary pktBody) 
	{
		byte[] result;
		using (MemoryStream memoryStream = new MemoryStream()) {
			BinaryWriter binaryWriter = new BinaryWriter (memoryStream);
			pktBody.StreamEncoding (binaryWriter);
			binaryWriter.Flush ();
			result = memoryStream.ToArray ();
		}
		return result;
	}

	/// <summary>
	/// An Int32 of 2 written after a bool of true gives 01 02 00 00 00, five bytes.
	/// </summary>
	public static byte[] EncodeTGPacketL2CResAddMercenary (TGPacketL2CResAddMercenary pktBody) 
	{
		byte[] result;
		using (MemoryStream memoryStream = new MemoryStream ()) {
			BinaryWriter binaryWriter = new BinaryWriter (memoryStream);
			pktBody.StreamEncoding (binaryWriter);
			binaryWriter.Flush ();
			result = memoryStream.ToArray ();
		}
		return result;
	}

	/// <summary>
	/// An Int32 of 16 alone is 10 00 00 00; with a bool written before it, the result is one byte
	/// longer.
	/// </summary>
	public static byte[] EncodeTGPacketL2CNotiAddMercenary (TGPacketL2CNotiAddMercenary pktBody) 
	{
		byte[] result;
		using (MemoryStream memoryStream = new MemoryStream ()) {
			BinaryWriter binaryWriter = new BinaryWriter (memoryStream);
			pktBody.StreamEncoding (binaryWriter);
			binaryWriter.Flush ();
			result = memoryStream.ToArray ();
		}
		return result;
	}

}
