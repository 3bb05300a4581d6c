/*
 * Response record with a status code, an rc integer, a body string and a header dictionary, which
 * is null when unset.
 */
using System.Collections.Generic;

namespace TORVATRA.Unity.Net
{
	public struct MakeRequestResult
	{
		public int statusCode;

		public int rc;

		public string body;

		public Dictionary<string, string> headers;
	}
}
