/// <summary>
/// How a raid boss phase picks the corps it attacks; the values follow TGEnums.RaidAgroType, from
/// which callers cast.
/// </summary>
public enum JALRIRIO_AGGRO_TYPE
{
	NORMAL,
	SEQUENTIAL,
	RANDOM,
}
