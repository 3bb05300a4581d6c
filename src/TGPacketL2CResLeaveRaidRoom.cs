using System.IO;

/// <summary>
/// 레이드 룸 나가기 응답.
/// </summary>
public class TGPacketL2CResLeaveRaidRoom
{
	/// <summary>
	/// 요청 성공 여부.
	/// </summary>
	public bool ret;

	public TGPacketL2CResLeaveRaidRoom()
	{
		
	}

	public TGPacketL2CResLeaveRaidRoom (
		bool p_ret
		)
	{
		this.ret = p_ret;
	}

	/// <summary>
	/// Layout: one single-byte bool.
	/// </summary>
	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(this.ret);
	}

	public void StreamDecoding(BinaryReader src)
	{
		this.ret = src.ReadBoolean();
	}
}
