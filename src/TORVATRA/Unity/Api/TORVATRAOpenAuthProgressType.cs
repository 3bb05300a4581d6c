/*
 * Five progress stages numbered 0 to 4: None is zero and GetRefreshToken comes last at 4.
 */
namespace TORVATRA.Unity.Api
{
	public enum TORVATRAOpenAuthProgressType
	{
		TORVATRAOpenAuthProgressTypeNone,
		TORVATRAOpenAuthProgressTypeGetPermissionCode,
		TORVATRAOpenAuthProgressTypeGetAccessToken,
		TORVATRAOpenAuthProgressTypeGetAccessTokenExchange,
		TORVATRAOpenAuthProgressTypeGetRefreshToken
	}
}
