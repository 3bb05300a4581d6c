/*
 * Public entry point that initializes the Android plugin once and composes its calls into login,
 * logout and signed-request flows. Initialize must run first: NativePlugin throws until it has,
 * and every flow reaches the plugin through it. Login chains native steps so that an existing
 * session is reused or refreshed before a session is published and the OlgId is fetched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TORVATRA.Unity.OlgId
{
    using UniRx;
    public static class Client
    {
        static Config config;
        static bool initialized;

        public static void Initialize(Config config)
        {
            // A second call only logs a warning. Its config is ignored and the first one stays in
            // use.
            if (initialized) {
                Debug.LogWarning(typeof(Client).FullName + " has been already initialized");
                return;
            }
            // A null or empty Environment falls back to Production.
            if (string.IsNullOrEmpty(config.Environment)) {
                config.Environment = Environment.Production;
            }
            AndroidPlugin.Initialize(config);
            Client.config = config;
            initialized = true;
        }

        public static IObservable<LoginResult> Login(Dictionary<string, string> postData = null)
        {
            // On AlreadyLoggedIn, an expired token is updated and its expiration extended, with a
            // logout and fresh login if the refresh token has expired; an unexpired token counts
            // as a successful login. A session is then published and the OlgId fetched, and a
            // ProfileNotRegistered error triggers RegisterProfile and one more GetOlgId. Other
            // errors, cancellation included, reach the subscriber.
            return NativePlugin.Login()
                .Catch<ResultMessage, AlreadyLoggedInException>(ex =>
                    NativePlugin.IsAccessTokenExpired()
                    ? NativePlugin.UpdateAccessToken()
                        .SelectMany(_ => NativePlugin.ExpandAccessTokenExpirationDate())
                        .Catch<ResultMessage, RefreshTokenExpiredException>(_ =>
                            NativePlugin.Logout().SelectMany(__ =>
                                NativePlugin.Login()))
                    : Observable.Return(new ResultMessage {
                        resultKind = ResultKind.Succeeded,
                    }))
                .SelectMany(_ => NativePlugin.PublishInternalSession())
                .SelectMany(_ =>
                    NativePlugin.GetOlgId(postData)
                        .Catch<GetOlgIdResultMessage, ProfileNotRegisteredException>(ex =>
                            NativePlugin.RegisterProfile()
                                .SelectMany(__ =>
                                    NativePlugin.GetOlgId(postData))))
                .Select(x => new LoginResult {
                    OlgId = x.olgId,
                    CallbackStatusCode = x.callbackStatusCode,
                    CallbackResponseBody = x.callbackResponseBody,
                });
        }

        public static IObservable<LogoutResult> Logout()
        {
            return NativePlugin.Logout()
                .Select(x => default(LogoutResult));
        }

        public static IObservable<MakeRequestResult> PostMakeRequest(
            string callbackUrl, Dictionary<string, string> postData)
        {
            // The check runs when the method is called, not on subscription, and a logged-out
            // state returns an error observable.
            if (!NativePlugin.IsLoggedIn()) {
                return Observable.Throw<MakeRequestResult>(
                    new InvalidOperationException("must be logged in"));
            }
            // Two-legged OAuth signs with the consumer key and secret from Config, and the
            // plugin's exploit id is sent along.
            var oauthParams = default(Net.OAuthParams);
            oauthParams.consumerKey = Config.ConsumerKey;
            oauthParams.consumerSecret = Config.ConsumerSecret;
            // Each attempt is cut off after 30 seconds, and a timeout or other error resubscribes
            // through Retry(3). Results are delivered on the main thread.
            return Net.CoreApi.PostMakeRequestAsObservable(
                    string.Empty, callbackUrl, postData, null,
                    Net.OAuthKind.TwoLegged, oauthParams,
                    NativePlugin.GetExploitId(), Config)
                .Timeout(TimeSpan.FromSeconds(30))
                .Retry(3)
                .Select(x => new MakeRequestResult(x))
                .ObserveOnMainThread();
        }

        public static Config Config
        {
            get { return config; }
        }

        internal static INativePlugin NativePlugin
        {
            // Always returns the Android plugin, and the Instance getter throws if it was
            // destroyed.
            get {
                if (!initialized) {
                    throw new InvalidOperationException(typeof(Client).FullName + " is not initialized");
                }
                return AndroidPlugin.Instance;
            }
        }
    }
}
