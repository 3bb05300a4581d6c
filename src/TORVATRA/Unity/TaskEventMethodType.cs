/*
 * Values run from 257 at AccessToken to 265 at Logout, then OlgId jumps to 272.
 */
namespace TORVATRA.Unity
{
	public enum TaskEventMethodType
	{
		AccessToken = 257,
		ClearCookie,
		CheckCookie,
		Login,
		RefreshToken,
		SessionId,
		MemberPage,
		Register,
		Logout,
		OlgId = 272
	}
}
