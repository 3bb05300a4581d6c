/*
 * Serializable record of token strings and integer time fields; nonce can only be written, and
 * writing null keeps the previous value.
 */
using System;
namespace TORVATRA.Unity.Model
{
	[Serializable]
	public class AccessToken
	{
		public string accessToken;
		public string refreshToken;
		public int expiresIn;
		public string idToken;
		public string scope;
		public string iss;
		public string userId;
		public string aud;
		public  int exp;
		public int iat;

		private string _nonce;

		public string nonce {
			set {
				if (value != null) {
					this._nonce = value;
				}
			}
		}
	}
}
