using System.IO;

/// <summary>
/// 레이드 전투 종료 알림: the client tells the relay server whether its battle was won.
/// </summary>
public class TGPacketC2LNotiRaidEndBattle
{
	/// <summary>
	/// 승리 여부.
	/// </summary>
	public bool isWin;

	public TGPacketC2LNotiRaidEndBattle()
	{
		
	}

	public TGPacketC2LNotiRaidEndBattle (
		bool p_isWin
		)
	{
		this.isWin = p_isWin;
	}

	/// <summary>
	/// Layout: one single-byte bool.
	/// </summary>
	public void StreamEncoding(BinaryWriter output)
	{
		output.Write(this.isWin);
	}

	public void StreamDecoding(BinaryReader src)
	{
		this.isWin = src.ReadBoolean();
	}
}
