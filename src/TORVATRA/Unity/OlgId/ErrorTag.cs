/*
 * None is -1, so default(ErrorTag) is 0, which names no member.
 */
namespace TORVATRA.Unity.OlgId
{
	internal enum ErrorTag
	{
		None = -1,
		AlreadyLoggedIn = 1,
		ProfileNotRegistered,
		RefreshTokenExpired
	}
}
