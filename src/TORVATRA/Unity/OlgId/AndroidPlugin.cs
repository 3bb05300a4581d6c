/*
 * Bridges OlgId calls to a Java object on Android and turns its replies into UniRx observables.
 * Initialize builds a game object that carries this component, creates the Java object from the
 * config and that object's name, and stores the single instance that Instance hands out.
 * Asynchronous calls register a Subject under a fresh id in subjects and pass that id first to the
 * Java method. OnResult or OnGetOlgIdResult later parse the JSON reply, find the subject by its
 * subjectId and finish it. Synchronous queries call the Java object directly and return its value.
 */
using System;
using System.Linq;
using UnityEngine;

namespace TORVATRA.Unity.OlgId
{
    using UniRx;
    class AndroidPlugin : MonoBehaviour, INativePlugin
    {
        static AndroidPlugin instance;

        AndroidJavaObject javaObject;
        /// <summary>
        /// Filled by the first GetOAuthConsumer call and returned unchanged after that.
        /// </summary>
        OAuthConsumerMessage oauthConsumerCache;
        /// <summary>
        /// Pending calls keyed by subjectId. Values are Subject&lt;TResult&gt; stored as object so
        /// one map serves both result types. An entry is removed when its reply arrives or when the
        /// Java call throws.
        /// </summary>
        System.Collections.Generic.Dictionary<string, object> subjects = new System.Collections.Generic.Dictionary<string, object>();

        AndroidPlugin() {}

        public IObservable<ResultMessage> Login()
        {
            return CallNativeMethodAsObservable<ResultMessage>("login");
        }

        public IObservable<ResultMessage> Logout()
        {
            return CallNativeMethodAsObservable<ResultMessage>("logout");
        }

        public IObservable<ResultMessage> RegisterUser()
        {
            return CallNativeMethodAsObservable<ResultMessage>("registerUser");
        }

        public IObservable<ResultMessage> RegisterProfile()
        {
            return CallNativeMethodAsObservable<ResultMessage>("registerProfile");
        }

        public IObservable<ResultMessage> PublishInternalSession()
        {
            return CallNativeMethodAsObservable<ResultMessage>("publishInternalSession");
        }

        public IObservable<GetOlgIdResultMessage> GetOlgId(System.Collections.Generic.Dictionary<string, string> postData)
        {
            // postData goes over as one JSON string; a null postData passes a null string instead.
            return CallNativeMethodAsObservable<GetOlgIdResultMessage>("getOlgId",
                postData != null? LitJson.JsonMapper.ToJson(postData) : default(string));
        }

        public IObservable<ResultMessage> UpdateAccessToken()
        {
            return CallNativeMethodAsObservable<ResultMessage>("updateAccessToken");
        }

        public IObservable<ResultMessage> ExpandAccessTokenExpirationDate()
        {
            return CallNativeMethodAsObservable<ResultMessage>("expandAccessTokenExpirationDate");
        }

        public bool IsLoggedIn()
        {
            return javaObject.Call<bool>("isLoggedIn");
        }

        public bool IsAccessTokenExpired()
        {
            return javaObject.Call<bool>("isAccessTokenExpired");
        }

        public bool IsAccessTokenUpdatable()
        {
            return javaObject.Call<bool>("isAccessTokenUpdatable");
        }

        public DateTime? GetAccessTokenExpirationDate()
        {
            // A null reply means no date and yields an empty DateTime?. Other text is parsed by
            // DateTime.Parse under the current culture, which throws on text it cannot read.
            var text = javaObject.Call<string>("getAccessTokenExpirationDate");
            return text != null ? DateTime.Parse(text) : new DateTime?();
        }

        public string GetExploitId()
        {
            return javaObject.Call<string>("getExploitId");
        }

        public OAuthConsumerMessage GetOAuthConsumer()
        {
            if (oauthConsumerCache != null) {
                return oauthConsumerCache;
            }
            var text = javaObject.Call<string>("getOAuthConsumerAsJson");
            return oauthConsumerCache = LitJson.JsonMapper.ToObject<OAuthConsumerMessage>(text);
        }

        internal static AndroidPlugin Instance
        {
            get {
                // Unity's overloaded null check also reports a destroyed component or game object,
                // so a plugin that was never initialized and one that was destroyed both throw
                // here.
                if (instance == null || instance.gameObject == null) {
                    throw new InvalidOperationException(typeof(AndroidPlugin).FullName + " has been destroyed or not initialized");
                }
                return instance;
            }
        }

        internal static void Initialize(Config config)
        {
            var gameObject = new GameObject(typeof(AndroidPlugin).FullName);
            // Keeps the plugin's game object through scene loads so the stored instance stays
            // valid.
            DontDestroyOnLoad(gameObject);
            var instance = gameObject.AddComponent<AndroidPlugin>();
            // The game object's name comes first among the constructor arguments, ahead of the
            // config values. IsSandbox picks the "sandbox" or "release" mode string.
            instance.javaObject = new AndroidJavaObject(
                "com.torvatra.unity.olgid.AndroidPlugin",
                gameObject.name,
                config.AppId,
                config.ConsumerKey,
                config.ConsumerSecret,
                config.ClientId,
                config.ClientSecret,
                config.OAuthSignaturePublicKey,
                config.RedirectUrl,
                config.ValidationCallbackUrl,
                config.Environment,
                !config.IsSandbox ? "release" : "sandbox");
            AndroidPlugin.instance = instance;
        }

        /// <summary>
        /// The two handlers differ only in the message type they parse, so each reply must arrive
        /// through the handler that matches the TResult its call was made with.
        /// </summary>
        void OnResult(string jsonFromAndroid)
        {
            OnNativeResult<ResultMessage>(jsonFromAndroid);
        }

        void OnGetOlgIdResult(string jsonFromAndroid)
        {
            OnNativeResult<GetOlgIdResultMessage>(jsonFromAndroid);
        }

        IObservable<TResult> CallNativeMethodAsObservable<TResult>(
            string nativeMethodName, params object[] args)
            where TResult : ResultMessage
        {
            // Defer makes each subscription build a new Subject and start a new native call, so
            // subscribing twice calls Java twice.
            return Observable.Defer(() => {
                var subject = new Subject<TResult>();
                // Registration and the Java call are scheduled on Unity's main thread through
                // Scheduler.MainThread.
                Observable.Start(() => {
                    // Format "N" gives 32 hex digits without hyphens.
                    var subjectId = Guid.NewGuid().ToString("N");
                    subjects.Add(subjectId, subject);
                    try {
                        // The id is put in front of the arguments: getOlgId receives (id, json),
                        // and a call with no args receives just (id).
                        javaObject.Call(nativeMethodName, new object[] {subjectId}.Concat(args).ToArray());
                    } catch (Exception ex) {
                        // After a throwing call no reply will match, so the entry is dropped and
                        // the error goes straight to the subscriber.
                        subjects.Remove(subjectId);
                        subject.OnError(ex);
                    }
                }, Scheduler.MainThread).Subscribe();
                return subject.AsObservable();
            });
        }

        void OnNativeResult<TResult>(string jsonFromAndroid)
            where TResult : ResultMessage
        {
            var message = LitJson.JsonMapper.ToObject<TResult>(jsonFromAndroid);

            // A reply whose subjectId is unknown is ignored, for example a second reply for an id
            // that was already handled.
            if (!subjects.ContainsKey(message.subjectId)) {
                return;
            }

            var subject = subjects[message.subjectId] as Subject<TResult>;
            // The entry is removed before signalling, so each id finishes its subject at most
            // once.
            subjects.Remove(message.subjectId);

            // Success emits the message once and completes. Any other kind becomes an error built
            // by ExceptionFactory.
            if (message.resultKind == ResultKind.Succeeded) {
                subject.OnNext(message);
                subject.OnCompleted();
            } else {
                subject.OnError(ExceptionFactory.Create(message));
            }
        }
    }
}
