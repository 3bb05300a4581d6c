/*
 * Values start at 261, so AlreadyMember is 261, ReceivedWebViewClientError is 262 and
 * OnLoginScreen is 263.
 */
namespace TORVATRA.Unity.Api
{
	public enum TORVATRARegisterResultType
	{
		AlreadyMember = 261,
		ReceivedWebViewClientError,
		OnLoginScreen
	}
}
