using System.IO;

/// <summary>
/// 레이드 룸 삭제 알림.
/// </summary>
public class TGPacketL2CRoomRemoved
{
	/// <summary>
	/// 삭제 사유 (ERR_CODE: RAID_ROOM_HOST_LEAVE, RAID_ROOM_BATTLE_END, RAID_LEAVE_ROOM_LONGLOADING).
	/// </summary>
	public int errCode;

	public TGPacketL2CRoomRemoved()
	{
		
	}

	public TGPacketL2CRoomRemoved (
		int p_errCode
		)
	{
		this.errCode = p_errCode;
	}

	/// <summary>
	/// Layout: one Int32.
	/// </summary>
	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(this.errCode);
	}

	public void StreamDecoding(BinaryReader src)
	{
		this.errCode = src.ReadInt32();
	}
}
