/*
 * Carries one slot index for an add-mercenary request and moves it to and from a binary stream as
 * a single 32-bit integer.
 */
using System;
using System.IO;

public class TGPacketC2LReqAddMercenary
{
    public int slotIndex = 0;

    public TGPacketC2LReqAddMercenary()
    {
    }

    public TGPacketC2LReqAddMercenary(int p_slotIndex)
    {
        slotIndex = p_slotIndex;
    }

    public TGPacketC2LReqAddMercenary(TGPacketC2LReqAddMercenary p_TGPacketC2LReqAddMercenary)
    {
        slotIndex = p_TGPacketC2LReqAddMercenary.slotIndex;
    }

    public object Clone()
    {
        return this.MemberwiseClone();
    }

    public void StreamEncoding(BinaryWriter output)
    {
        // Writes exactly four bytes, so StreamDecoding must read one Int32 at the same stream
        // position to stay aligned.
        output.Write((Int32)slotIndex);
    }

    public void StreamDecoding(BinaryReader src)
    {
        slotIndex = src.ReadInt32();
    }
}
