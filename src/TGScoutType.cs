/// <summary>
/// Hero scout kinds sent as scout_type: Mandole pays super god stones, Rua god stones, BlackPearl
/// and Brutua are the regional pools and Car is the free draw. The first four match
/// TGEnums.ScoutType; the free draw takes 4, which that enum leaves unassigned.
/// </summary>
public static class TGScoutType
{
	public const int Mandole = 0;
	public const int Rua = 1;
	public const int BlackPearl = 2;
	public const int Brutua = 3;
	public const int Car = 4;
}
