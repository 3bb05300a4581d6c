/// <summary>
/// Four user states: NONE at 0, then three RAID states numbered 1 to 3.
/// </summary>
public enum USER_STATE
{
	NONE,
	RAID_WAITINGTEAM,
	RAID_MATCHINGQUE,
	RAID_ROOM
}
