/// <summary>
/// TCP packet codes that code sends by name; each is the C2SPacketEnum value of the packet.
/// </summary>
public class TGPacketEnums
{
	public class eType
	{
		public const int P_C2SNotiMoveUser = (int)C2SPacketEnum.CMD_TGPacketC2SNotiMoveUser;
	}
}
