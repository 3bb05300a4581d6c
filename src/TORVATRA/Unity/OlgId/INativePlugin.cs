/*
 * Contract for a platform plugin that handles login, registration and access tokens. Eight
 * operations return UniRx observables of ResultMessage or GetOlgIdResultMessage, so callers get
 * their outcome by subscribing. The other six are synchronous queries returning bools, a nullable
 * expiry date, a string and a consumer message.
 */
using System;
using System.Collections.Generic;

namespace TORVATRA.Unity.OlgId
{
	internal interface INativePlugin
	{
		UniRx.IObservable<ResultMessage> Login();

		UniRx.IObservable<ResultMessage> Logout();

		UniRx.IObservable<ResultMessage> RegisterUser();

		UniRx.IObservable<ResultMessage> RegisterProfile();

		UniRx.IObservable<ResultMessage> PublishInternalSession();

		UniRx.IObservable<GetOlgIdResultMessage> GetOlgId(Dictionary<string, string> postData);

		UniRx.IObservable<ResultMessage> UpdateAccessToken();

		UniRx.IObservable<ResultMessage> ExpandAccessTokenExpirationDate();

		bool IsLoggedIn();

		bool IsAccessTokenExpired();

		bool IsAccessTokenUpdatable();

		DateTime? GetAccessTokenExpirationDate();

		string GetExploitId();

		OAuthConsumerMessage GetOAuthConsumer();
	}
}
