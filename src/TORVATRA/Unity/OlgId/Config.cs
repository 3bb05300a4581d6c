/*
 * Setup values kept as public fields, plus the IsSandbox bool. Environment alone is internal, so
 * code outside this assembly cannot read or set it.
 */
using System;

namespace TORVATRA.Unity.OlgId
{
	public struct Config
	{
		public string AppId;

		public string ConsumerKey;

		public string ConsumerSecret;

		public string ClientId;

		public string ClientSecret;

		public string OAuthSignaturePublicKey;

		public string RedirectUrl;

		public string ValidationCallbackUrl;

		public bool IsSandbox;

		internal string Environment;
	}
}
