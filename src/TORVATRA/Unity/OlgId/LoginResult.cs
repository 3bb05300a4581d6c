/*
 * OlgId string plus the status code and response body from a callback.
 */
namespace TORVATRA.Unity.OlgId
{
	public struct LoginResult
	{
		public string OlgId;

		public int CallbackStatusCode;

		public string CallbackResponseBody;
	}
}
