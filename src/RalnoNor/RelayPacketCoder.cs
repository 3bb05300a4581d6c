/*
 * Converts relay packet headers and bodies to and from little-endian byte arrays, using
 * BinaryWriter to encode and BinaryReader to decode. A header is five 32-bit integers. EncodeBody
 * and DecodeBody take a packet code and hand the work to one coder per body type. Every encoder
 * and its decoder must write and read the same fields in the same order, because the bytes carry
 * no field markers and a mismatch shifts every later value. Chat is the only body of variable
 * length: it puts a byte count in front of each UTF-8 string. The classes at the end only hold
 * fields, and the decoders fill them through their full constructors.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace RalnoNor
{
    /// <summary>
    /// Has no state: every coder is static, so encoding and decoding never need an instance from
    /// the public constructor.
    /// </summary>
    public sealed class RelayPacketCoder
    {
        public RelayPacketCoder()
        {

        }

        // 패킷 헤더를 바이트 배열로 변환
        static public byte[] EncodeHeader(RelayPacketHeader pktHeader)
        {
            // Writes the five ints in declaration order, 4 bytes each, into a fixed 20-byte array.
            // DecodeHeader reads them back in this exact order, so changing the order on one side
            // only would swap fields.
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream);
            
            writer.Write(pktHeader.userUID);
            writer.Write(pktHeader.roomNum);
            writer.Write(pktHeader.packetCode);
            writer.Write(pktHeader.targetUserUID);
			writer.Write(pktHeader.bodySize);
            // Flushes so that ToArray sees every byte written to the stream.
            writer.Flush();

            return memoryStream.ToArray();
        }

        // 바이트 배열에서 패킷 헤더로 디코딩
        static public RelayPacketHeader DecodeHeader(byte[] headerBuffer)
        {
            // Reads five Int32 values from offset 0. A buffer shorter than 20 bytes throws
            // EndOfStreamException, and bytes after the 20th are ignored, so the header must start
            // at the front of the buffer.
            Stream inputStream = new MemoryStream(headerBuffer, 0, headerBuffer.Length, false);
            BinaryReader inputBinaryReader = new BinaryReader(inputStream);

            int p_userUID = inputBinaryReader.ReadInt32();
            int p_roomNum = inputBinaryReader.ReadInt32();
            int p_code = inputBinaryReader.ReadInt32();
            int p_targetUserUID = inputBinaryReader.ReadInt32();
            int p_bodySize = inputBinaryReader.ReadInt32();

            RelayPacketHeader pktHeader = new RelayPacketHeader(
                p_userUID,
                p_roomNum,
                p_code,
                p_targetUserUID,
				p_bodySize
                );

            return pktHeader;
        }

        // 패킷 바디를 바이트 배열로 변환 
        static public byte[] EncodeBody(int code, System.Object pktBody)
        {
            // The code picks the body type: 10 is ping, 30 is transform, 40 is state and 50 is
            // sync. pktBody is cast to the matching class, so an object of the wrong class throws
            // InvalidCastException. A null body passes the cast but throws once its fields are
            // read.
            switch (code)
            {
                case 10: return EncodeC2CPing((PktC2CPing)pktBody);
                case 30: return EncodeC2CGameVehicleTransform((PktC2CGameVehicleTransform)pktBody);
                case 40: return EncodeC2CGameVehicleState((PktC2CGameVehicleState)pktBody);
                case 50: return EncodeC2CGameVehicleSync((PktC2CGameVehicleSync)pktBody);
            }
            // Any other code returns null rather than throwing, so callers must handle a null
            // array.
            return null;
        }

        // 바이트 배열로부터 패킷 바디로 디코딩
        static public System.Object DecodeBody(int code, byte[] bodyBuffer)
        {
            // Only codes 30, 40 and 50 are decoded here. Code 10 and every other code return null
            // without reading the buffer.
            switch (code)
            {
                case 30: return DecodeC2CGameVehicleTransform(bodyBuffer);
                case 40: return DecodeC2CGameVehicleState(bodyBuffer);
                case 50: return DecodeC2CGameVehicleSync(bodyBuffer);
            }
            return null;
        }

        /// <summary>
        /// Fixed 20-byte layout: the two shorts (4), the Distance and Steer floats (8), the
        /// LapCount byte (1), the three bools at one byte each (3), then the FromID int (4).
        /// </summary>
        static public byte[] EncodeC2CGameVehicleState(PktC2CGameVehicleState pktBody)
        {
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream);
            writer.Write(pktBody.AnimID_V);
            writer.Write(pktBody.AnimID_C);
            writer.Write(pktBody.Distance);
            writer.Write(pktBody.Steer);
            writer.Write(pktBody.LapCount);
            writer.Write(pktBody.OnBoostState);
            writer.Write(pktBody.OnSlipStream);
            writer.Write(pktBody.OnNitroFx);
            writer.Write(pktBody.FromID);
            writer.Flush();
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Reads the 20-byte layout in the encoder's order. A shorter buffer throws
        /// EndOfStreamException partway through, and ReadBoolean treats any nonzero byte as true.
        /// </summary>
        static public PktC2CGameVehicleState DecodeC2CGameVehicleState(byte[] bodyBuffer)
        {
            Stream inputStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false);
            BinaryReader inputReader = new BinaryReader(inputStream);
            short iAnimID_V = inputReader.ReadInt16();
            short iAnimID_C = inputReader.ReadInt16();
            float iDistance = inputReader.ReadSingle();
            float iSteer = inputReader.ReadSingle();
            byte iLapCount = inputReader.ReadByte();
            bool iOnBoost = inputReader.ReadBoolean();
            bool iOnSlipstream = inputReader.ReadBoolean();
            bool bOnNitroFx = inputReader.ReadBoolean();
            int iFromID = inputReader.ReadInt32();
            PktC2CGameVehicleState res = new PktC2CGameVehicleState(iAnimID_V, iAnimID_C, iDistance, iSteer, iLapCount, iOnBoost, iOnSlipstream,bOnNitroFx, iFromID);
            return res;
        }

        /// <summary>
        /// Fixed 76-byte layout: 18 floats at 4 bytes each (72), covering time, send rate,
        /// position, the four rotation components, velocity, acceleration and the AVel components,
        /// then FromID (4).
        /// </summary>
        static public byte[] EncodeC2CGameVehicleTransform(PktC2CGameVehicleTransform pktBody)
        {
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream);
            writer.Write(pktBody.Time);
            writer.Write(pktBody.SendRate);
            writer.Write(pktBody.PosX);
            writer.Write(pktBody.PosY);
            writer.Write(pktBody.PosZ);
            writer.Write(pktBody.RotationX);
            writer.Write(pktBody.RotationY);
            writer.Write(pktBody.RotationZ);
            writer.Write(pktBody.RotationW);
            writer.Write(pktBody.VelX);
            writer.Write(pktBody.VelY);
            writer.Write(pktBody.VelZ);
            writer.Write(pktBody.AccX);
            writer.Write(pktBody.AccY);
            writer.Write(pktBody.AccZ);
            writer.Write(pktBody.AVelX);
            writer.Write(pktBody.AVelY);
            writer.Write(pktBody.AVelZ);
            writer.Write(pktBody.FromID);
            writer.Flush();
            return memoryStream.ToArray();
        }
        /// <summary>
        /// Mirrors the encoder with 18 ReadSingle calls and one ReadInt32. The constructor
        /// arguments follow the same order, and since every float reads alike, swapping two of them
        /// would go unnoticed.
        /// </summary>
        static public PktC2CGameVehicleTransform DecodeC2CGameVehicleTransform(byte[] bodyBuffer)
        {
            Stream inputStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false);
            BinaryReader inputReader = new BinaryReader(inputStream);
            float iTime = inputReader.ReadSingle();
            float iSendRate = inputReader.ReadSingle();
            float iPosX = inputReader.ReadSingle();
            float iPosY = inputReader.ReadSingle();
            float iPosZ = inputReader.ReadSingle();
            float iRotationX = inputReader.ReadSingle();
            float iRotationY = inputReader.ReadSingle();
            float iRotationZ = inputReader.ReadSingle();
            float iRotationW = inputReader.ReadSingle();
            float iVelX = inputReader.ReadSingle();
            float iVelY = inputReader.ReadSingle();
            float iVelZ = inputReader.ReadSingle();
            float iAccX = inputReader.ReadSingle();
            float iAccY = inputReader.ReadSingle();
            float iAccZ = inputReader.ReadSingle();
            float iAVelX = inputReader.ReadSingle();
            float iAVelY = inputReader.ReadSingle();
            float iAVelZ = inputReader.ReadSingle();
            int iFromID = inputReader.ReadInt32();

            // The arguments are passed in read order, which is also the constructor's parameter
            // order.
            PktC2CGameVehicleTransform res = new PktC2CGameVehicleTransform(
                iTime, iSendRate,
                iPosX, iPosY, iPosZ,
                iRotationX, iRotationY, iRotationZ, iRotationW,
                iVelX, iVelY, iVelZ,
                iAccX, iAccY, iAccZ,
                iAVelX, iAVelY, iAVelZ,
                iFromID);
            return res;
        }

        /// <summary>
        /// Variable layout: sendIndex int, recvIndex int, chat type byte, then for the chat text
        /// and again for the sender name a 4-byte count of UTF-8 bytes followed by those bytes.
        /// Example: text "hi" and name "ab" give 4+4+1+4+2+4+2 = 21 bytes. A null string makes
        /// Encoding.UTF8.GetBytes throw ArgumentNullException.
        /// </summary>
        static public byte[] EncodeC2CChat(PktC2CChat pktBody)
        {
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream);
            writer.Write(pktBody.mSendIndex);
            writer.Write(pktBody.mRecvIndex);
            writer.Write(pktBody.mChattype);
            byte[] bChat = Encoding.UTF8.GetBytes(pktBody.mChat);
            // This is a byte count, not a character count; they differ for multi-byte UTF-8
            // characters, and the decoder reads by bytes.
            writer.Write(bChat.Length); //문자열 크기
            // Write(byte[]) adds no length of its own, which is why the count is written first.
            writer.Write(bChat);  //문자열 데이터

            byte[] bName = Encoding.UTF8.GetBytes(pktBody.mSenderName);
            writer.Write(bName.Length); //문자열 크기
            writer.Write(bName);  //문자열 데이터

            writer.Flush();
            return memoryStream.ToArray();
        }
        /// <summary>
        /// Reads the fields in the encoder's order. Each string is rebuilt from exactly its counted
        /// bytes, so the decoder never looks for a terminator.
        /// </summary>
        static public PktC2CChat DecodeC2CChat(byte[] bodyBuffer)
        {
            Stream inputStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false);
            BinaryReader inputReader = new BinaryReader(inputStream);
            int sendIndex = inputReader.ReadInt32();
            int recvIndex = inputReader.ReadInt32();
            byte chattype = inputReader.ReadByte();
            int numChat = inputReader.ReadInt32();
            // Counts of zero or less, or larger than the bytes still unread, throw
            // EndOfStreamException before the array is allocated. The chat text must therefore be
            // non-empty to decode.
            if (numChat <= 0 || numChat > inputStream.Length - inputStream.Position) throw new EndOfStreamException();
            byte[] bChat = new byte[numChat];
            // MemoryStream.Read returns the smaller of the count requested and the bytes
            // remaining, and the check above guarantees numChat bytes remain, so the array is
            // filled completely.
            inputReader.Read(bChat, 0, numChat);
            string chat = Encoding.UTF8.GetString(bChat);

            int numName = inputReader.ReadInt32();
            // The same rule applies to the sender name, measured from the position just after the
            // chat bytes.
            if (numName <= 0 || numName > inputStream.Length - inputStream.Position) throw new EndOfStreamException();
            byte[] bName = new byte[numName];
            inputReader.Read(bName, 0, numName);
            string name = Encoding.UTF8.GetString(bName);

            return new PktC2CChat(sendIndex, recvIndex, chattype, chat, name);
        }
        /// <summary>
        /// The body is the single reserved int, 4 bytes.
        /// </summary>
        static public byte[] EncodeC2CPing(PktC2CPing pktBody)
        {
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream);
            writer.Write(pktBody.reserved);
            writer.Flush();
            return memoryStream.ToArray();
        }
        /// <summary>
        /// Reads only the first 4 bytes; shorter input throws EndOfStreamException.
        /// </summary>
        static public PktC2CPing DecodeC2CPing(byte[] bodyBuffer)
        {
            Stream inputStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false);
            BinaryReader inputReader = new BinaryReader(inputStream);
            int iReserved = inputReader.ReadInt32();
            return new PktC2CPing(iReserved);
        }

        /// <summary>
        /// Fixed 92-byte layout: the 18 transform floats (72), then the state fields without FromID
        /// (2+2+4+4+1+1+1+1 = 16), then a single FromID (4), for 72 + 16 + 4 = 92.
        /// </summary>
        static public byte[] EncodeC2CGameVehicleSync(PktC2CGameVehicleSync pktBody)
        {
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream);

            writer.Write(pktBody.Time);
            writer.Write(pktBody.SendRate);
            writer.Write(pktBody.PosX);
            writer.Write(pktBody.PosY);
            writer.Write(pktBody.PosZ);
            writer.Write(pktBody.RotationX);
            writer.Write(pktBody.RotationY);
            writer.Write(pktBody.RotationZ);
            writer.Write(pktBody.RotationW);
            writer.Write(pktBody.VelX);
            writer.Write(pktBody.VelY);
            writer.Write(pktBody.VelZ);
            writer.Write(pktBody.AccX);
            writer.Write(pktBody.AccY);
            writer.Write(pktBody.AccZ);
            writer.Write(pktBody.AVelX);
            writer.Write(pktBody.AVelY);
            writer.Write(pktBody.AVelZ);
            writer.Write(pktBody.AnimID_V);
            writer.Write(pktBody.AnimID_C);
            writer.Write(pktBody.Distance);
            writer.Write(pktBody.Steer);
            writer.Write(pktBody.LapCount);
            writer.Write(pktBody.OnBoostState);
            writer.Write(pktBody.OnSlipStream);
            writer.Write(pktBody.OnNitroFx);
            writer.Write(pktBody.FromID);
            writer.Flush();
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Reads the 92 bytes in the encoder's order. A buffer sized for a state body (20 bytes) or
        /// a transform body (76 bytes) runs out and throws EndOfStreamException, so the code given
        /// to DecodeBody must match the bytes.
        /// </summary>
        static public PktC2CGameVehicleSync DecodeC2CGameVehicleSync(byte[] bodyBuffer)
        {
            Stream inputStream = new MemoryStream(bodyBuffer, 0, bodyBuffer.Length, false);
            BinaryReader inputReader = new BinaryReader(inputStream);
            float iTime = inputReader.ReadSingle();
            float iSendRate = inputReader.ReadSingle();
            float iPosX = inputReader.ReadSingle();
            float iPosY = inputReader.ReadSingle();
            float iPosZ = inputReader.ReadSingle();
            float iRotationX = inputReader.ReadSingle();
            float iRotationY = inputReader.ReadSingle();
            float iRotationZ = inputReader.ReadSingle();
            float iRotationW = inputReader.ReadSingle();
            float iVelX = inputReader.ReadSingle();
            float iVelY = inputReader.ReadSingle();
            float iVelZ = inputReader.ReadSingle();
            float iAccX = inputReader.ReadSingle();
            float iAccY = inputReader.ReadSingle();
            float iAccZ = inputReader.ReadSingle();
            float iAVelX = inputReader.ReadSingle();
            float iAVelY = inputReader.ReadSingle();
            float iAVelZ = inputReader.ReadSingle();
            short iAnimID_V = inputReader.ReadInt16();
            short iAnimID_C = inputReader.ReadInt16();
            float iDistance = inputReader.ReadSingle();
            float iSteer = inputReader.ReadSingle();
            byte iLapCount = inputReader.ReadByte();
            bool iOnBoost = inputReader.ReadBoolean();
            bool iOnSlipstream = inputReader.ReadBoolean();
            bool bOnNitroFx = inputReader.ReadBoolean();
            int iFromID = inputReader.ReadInt32();

            PktC2CGameVehicleSync res = new PktC2CGameVehicleSync(
                iTime, iSendRate,
                iPosX, iPosY, iPosZ,
                iRotationX, iRotationY, iRotationZ, iRotationW,
                iVelX, iVelY, iVelZ,
                iAccX, iAccY, iAccZ,
                iAVelX, iAVelY, iAVelZ,
                iAnimID_V, iAnimID_C,iDistance, iSteer, iLapCount, iOnBoost, iOnSlipstream, bOnNitroFx,
                iFromID);
            return res;
        }
    }
}

/// <summary>
/// Holds the five header ints. EncodeHeader writes them in the order declared here, which is also
/// the constructor's parameter order.
/// </summary>
public class RelayPacketHeader
{
    public int userUID;             // 유저 UID
    public int roomNum;             // 룸 번호
    public int packetCode;          // 패킷 코드
    public int targetUserUID;       // 패킷의 타겟 유저 UID
    public int bodySize;            // 패킷 몸체의 크기(Bytes)

    public RelayPacketHeader(
        int p_userUID,
        int p_roomNum,
        int p_code,
        int p_targetUserUID,
		int p_bodySize
        )
    {
        userUID = p_userUID;
        roomNum = p_roomNum;
        packetCode = p_code;
        targetUserUID = p_targetUserUID;
        bodySize = p_bodySize;
    }
}

/// <summary>
/// Chat body. The parameterless constructor leaves both strings null, so they must be set before
/// EncodeC2CChat, which throws on null.
/// </summary>
public class PktC2CChat
{
    public int mSendIndex;
    public int mRecvIndex;
    public byte mChattype;
    public string mChat;
    public string mSenderName;
    public PktC2CChat() {
    }
    public PktC2CChat(
    int sendIndex,
    int recvIndex,
    byte chattype,
    string chat,
    string senderName) {
        mSendIndex = sendIndex;
        mRecvIndex = recvIndex;
        mChattype = chattype;
        mChat = chat;
        mSenderName = senderName;
    }
};


/// <summary>
/// Ping body carrying one int; DecodeC2CPing builds it through the one-argument constructor.
/// </summary>
public class PktC2CPing
{
    public int reserved;
    public PktC2CPing() { }
    public PktC2CPing(
        int p_reserved)
    {
        reserved = p_reserved;
    }
};


/// <summary>
/// Transform body. Its fields are declared in the same order its coder pair writes and reads them.
/// </summary>
public class PktC2CGameVehicleTransform
{
    public float Time;
    public float SendRate;
    public float PosX;
    public float PosY;
    public float PosZ;
    public float RotationX;
    public float RotationY;
    public float RotationZ;
    public float RotationW;
    public float VelX;
    public float VelY;
    public float VelZ;
    public float AccX;
    public float AccY;
    public float AccZ;
    public float AVelX;
    public float AVelY;
    public float AVelZ;
    public int FromID;
    public PktC2CGameVehicleTransform() { }
    public PktC2CGameVehicleTransform(
        float InTime,
        float InSendRate,
        float InPosX, float InPosY, float InPosZ,
        float InRotX, float InRotY, float InRotZ, float InRotW,
        float InVelX, float InVelY, float InVelZ,
        float InAccX, float InAccY, float InAccZ,
        float InAVelX, float InAVelY, float InAVelZ,
        int InFromID)
    {
        Time = InTime;
        SendRate = InSendRate;
        PosX = InPosX;
        PosY = InPosY;
        PosZ = InPosZ;
        RotationX = InRotX;
        RotationY = InRotY;
        RotationZ = InRotZ;
        RotationW = InRotW;
        VelX = InVelX;
        VelY = InVelY;
        VelZ = InVelZ;
        AccX = InAccX;
        AccY = InAccY;
        AccZ = InAccZ;
        AVelX = InAVelX;
        AVelY = InAVelY;
        AVelZ = InAVelZ;
        FromID = InFromID;
    }
};

/// <summary>
/// State body. Its declaration order matches the wire order of its coder pair, including the three
/// bools at one byte each.
/// </summary>
public class PktC2CGameVehicleState
{
    public short AnimID_V;
    public short AnimID_C;
    public float Distance;
    public float Steer;
    public byte LapCount;
    public bool OnBoostState;
    public bool OnSlipStream;
    public bool OnNitroFx;
    public int FromID;

    public PktC2CGameVehicleState(){}
    public PktC2CGameVehicleState(
        short InAnimVehicle,
        short InAnimCharacter,
        float InDistance,
        float InSteer,
        byte InLapCount,
        bool InBoost,
        bool InSlipstream,
        bool InNitroEffect,
        int InFromID
        ){
            AnimID_V = InAnimVehicle;
            AnimID_C = InAnimCharacter;
            Distance = InDistance;
            Steer = InSteer;
            LapCount = InLapCount;
            OnBoostState = InBoost;
            OnSlipStream = InSlipstream;
            OnNitroFx = InNitroEffect;
            FromID = InFromID;
    }
};

/// <summary>
/// Sync body: every transform field followed by every state field, with one FromID shared at the
/// end. The declaration order equals the wire order.
/// </summary>
public class PktC2CGameVehicleSync
{
    public float Time;
    public float SendRate;
    public float PosX;
    public float PosY;
    public float PosZ;
    public float RotationX;
    public float RotationY;
    public float RotationZ;
    public float RotationW;
    public float VelX;
    public float VelY;
    public float VelZ;
    public float AccX;
    public float AccY;
    public float AccZ;
    public float AVelX;
    public float AVelY;
    public float AVelZ;
    public short AnimID_V;
    public short AnimID_C;
    public float Distance;
    public float Steer;
    public byte LapCount;
    public bool OnBoostState;
    public bool OnSlipStream;
    public bool OnNitroFx;
    public int FromID;

    public PktC2CGameVehicleSync() { }
    public PktC2CGameVehicleSync(
        float InTime,
        float InSendRate,
        float InPosX, float InPosY, float InPosZ,
        float InRotX, float InRotY, float InRotZ, float InRotW,
        float InVelX, float InVelY, float InVelZ,
        float InAccX, float InAccY, float InAccZ,
        float InAVelX, float InAVelY, float InAVelZ,
        short InAnimVehicle, short InAnimCharacter,
        float InDistance,
        float InSteer,
        byte InLapCount,
        bool InBoost,
        bool InSlipstream,
        bool InNitroEffect,
        int InFromID)
    {
        Time = InTime;
        SendRate = InSendRate;
        PosX = InPosX;
        PosY = InPosY;
        PosZ = InPosZ;
        RotationX = InRotX;
        RotationY = InRotY;
        RotationZ = InRotZ;
        RotationW = InRotW;
        VelX = InVelX;
        VelY = InVelY;
        VelZ = InVelZ;
        AccX = InAccX;
        AccY = InAccY;
        AccZ = InAccZ;
        AVelX = InAVelX;
        AVelY = InAVelY;
        AVelZ = InAVelZ;
        AnimID_V = InAnimVehicle;
        AnimID_C = InAnimCharacter;
        Distance = InDistance;
        Steer = InSteer;
        LapCount = InLapCount;
        OnBoostState = InBoost;
        OnSlipStream = InSlipstream;
        OnNitroFx = InNitroEffect;
        FromID = InFromID;
    }
}
