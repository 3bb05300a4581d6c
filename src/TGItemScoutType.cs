/// <summary>
/// Item gacha kinds sent as gacha_type: Mandole and Rua are the paid pools (the info window maps 0
/// and 1 to item gachas 1 and 2) and Car is the free draw.
/// </summary>
public static class TGItemScoutType
{
	public const int Mandole = 0;
	public const int Rua = 1;
	public const int Car = 2;
}
