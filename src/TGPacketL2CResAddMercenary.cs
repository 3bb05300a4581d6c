/*
 * Holds the response to an add-mercenary request, with the same fields and stream layout as the
 * matching notification: a 32-bit slot index, then room user info, then party info.
 */
using System;
using System.IO;
using RalnoNor;

public class TGPacketL2CResAddMercenary
{
    public int slotIndex = 0;
    public RaidRoomUserInfo roomUserInfo = null;
    public PartyInfo p_partyInfo = null;

    public TGPacketL2CResAddMercenary()
    {
    }

    public TGPacketL2CResAddMercenary(int p_slotIndex,
                                      RaidRoomUserInfo p_roomUserInfo,
                                      PartyInfo p_p_partyInfo)
    {
        slotIndex = p_slotIndex;
        // Copies through the nested copy constructors, so this packet does not alias the caller's
        // objects.
        roomUserInfo = new RaidRoomUserInfo(p_roomUserInfo);
        p_partyInfo = new PartyInfo(p_p_partyInfo);
    }

    public TGPacketL2CResAddMercenary(TGPacketL2CResAddMercenary p_TGPacketL2CResAddMercenary)
    {
        slotIndex = p_TGPacketL2CResAddMercenary.slotIndex;
        roomUserInfo = new RaidRoomUserInfo(p_TGPacketL2CResAddMercenary.roomUserInfo);
        p_partyInfo = new PartyInfo(p_TGPacketL2CResAddMercenary.p_partyInfo);
    }

    public object Clone()
    {
        // Clone is shallow, so both copies point at the same nested objects.
        return this.MemberwiseClone();
    }

    public void StreamEncoding(BinaryWriter output)
    {
        output.Write((Int32)slotIndex);
        // Fills a null member with a default object and keeps it, so encoding never skips a field
        // and the layout stays fixed.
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

        // Any earlier nested objects are replaced, not reused. Reading must follow the write
        // order, or every field after the slot index is misread.
        roomUserInfo = new RaidRoomUserInfo();
        roomUserInfo.StreamDecoding(src);

        p_partyInfo = new PartyInfo();
        p_partyInfo.StreamDecoding(src);
    }
}
