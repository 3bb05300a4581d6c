/// <summary>
/// Race indices of the Race column of TGCharsTable that the code names (11 is the race whose
/// heroes show the god image in TGWndHeroInfo).
/// </summary>
public static class eCharacterRace
{
	public const int GodsAngel = 11;
}
