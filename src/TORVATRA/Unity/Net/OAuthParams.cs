/*
 * Groups a consumer key, a consumer secret and an AccessToken in one struct.
 */
namespace TORVATRA.Unity.Net
{
	public struct OAuthParams
	{
		public string consumerKey;

		public string consumerSecret;

		public AccessToken accessToken;
	}
}
