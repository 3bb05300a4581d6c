// Stands in for the sign-in SDK's TORVATRA.Unity.Net.CoreApi, the signed request to the
// sign-in service that src/TORVATRA/Unity/OlgId/Client.cs makes. The sign-in service is not
// rebuilt: no one is signed in, so every request fails through the observable's error path.
using System;
using System.Collections.Generic;
using TORVATRA.Unity.OlgId;
using UniRx;

namespace TORVATRA.Unity.Net
{
	public static class CoreApi
	{
		public static UniRx.IObservable<MakeRequestResult> PostMakeRequestAsObservable(
			string url, string callbackUrl, Dictionary<string, string> postData, Dictionary<string, string> headers,
			OAuthKind oauthKind, OAuthParams oauthParams, string exploitId, Config config)
		{
			return Observable.Throw<MakeRequestResult>(new InvalidOperationException("not signed in"));
		}
	}
}
