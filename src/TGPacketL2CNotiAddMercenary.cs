/*
 * Holds a slot index plus room-user and party data for an add-mercenary notification, and writes
 * or reads them in a fixed order: an Int32, then the room user info, then the party info. The copy
 * constructor builds new nested objects, while Clone shares them.
 */
using System;
using System.IO;
using RalnoNor;

public class TGPacketL2CNotiAddMercenary
{
    public int slotIndex = 0;
    public RaidRoomUserInfo roomUserInfo = null;
    public PartyInfo p_partyInfo = null;

    public TGPacketL2CNotiAddMercenary()
    {
    }

    public TGPacketL2CNotiAddMercenary(int p_slotIndex,
                                       RaidRoomUserInfo p_roomUserInfo,
                                       PartyInfo p_p_partyInfo)
    {
        slotIndex = p_slotIndex;
        // Builds a separate RaidRoomUserInfo through its copy constructor, so later changes to the
        // argument don't reach this packet.
        roomUserInfo = new RaidRoomUserInfo(p_roomUserInfo);
        p_partyInfo = new PartyInfo(p_p_partyInfo);
    }

    public TGPacketL2CNotiAddMercenary(TGPacketL2CNotiAddMercenary p_TGPacketL2CNotiAddMercenary)
    {
        slotIndex = p_TGPacketL2CNotiAddMercenary.slotIndex;
        roomUserInfo = new RaidRoomUserInfo(p_TGPacketL2CNotiAddMercenary.roomUserInfo);
        p_partyInfo = new PartyInfo(p_TGPacketL2CNotiAddMercenary.p_partyInfo);
    }

    public object Clone()
    {
        // MemberwiseClone copies the references only, so the clone shares roomUserInfo and
        // p_partyInfo with this object. Use the copy constructor for independent nested data.
        return this.MemberwiseClone();
    }

    public void StreamEncoding(BinaryWriter output)
    {
        output.Write((Int32)slotIndex);
        // A null member is replaced with a default instance, which is kept in the field. The
        // stream therefore always has a body for it, and this object is changed by encoding.
        if (roomUserInfo == null)
        {
            roomUserInfo = new RaidRoomUserInfo();
        }

        roomUserInfo.StreamEncoding(output);

        if (p_partyInfo == null)
        {
            p_partyInfo = new PartyInfo();
        }

        p_partyInfo.StreamEncoding(output);
    }

    public void StreamDecoding(BinaryReader src)
    {
        slotIndex = src.ReadInt32();

        // New nested objects are created on every decode, and they are read in the same order they
        // were encoded.
        roomUserInfo = new RaidRoomUserInfo();
        roomUserInfo.StreamDecoding(src);

        p_partyInfo = new PartyInfo();
        p_partyInfo.StreamDecoding(src);
    }
}
