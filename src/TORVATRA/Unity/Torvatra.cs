/*
 * A singleton MonoBehaviour that starts the SDK. The first instance to wake survives scene loads,
 * creates the OpenAuth and OlgId API objects, marks the SDK initialized and runs any queued
 * Initialized handlers; the static accessors throw until then. ReceiveTaskEvent parses JSON task
 * messages into TaskEventArgs and raises them to the listeners added through
 * RegisterTaskEventListener.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using LitJson;
using UnityEngine;
using TORVATRA.Unity.OlgId;

namespace TORVATRA.Unity
{
	public class Torvatra:MonoBehaviour
	{
		private static Torvatra _instance = null;
		
		private static Api.TorvatraOpenAuth _TorvatraOpenAuth;
		private static Api.TorvatraOlgId _TorvatraOlgId;
		private static Model.AccessToken _AccessToken;

		private static event TaskEventHandler _TaskEventListener;
		private static event EventHandler _Initialize = null;
		public static event EventHandler Initialized {
			add {
				// After initialization, a new handler is called at once with the instance and is
				// not stored; before that, handlers wait in a queue that Awake runs.
				if (isInitialized) {
					value(_instance, EventArgs.Empty);
				} else {
					Torvatra._Initialize += value;
				}
			}
			remove {
				Torvatra._Initialize -= value;
			}
		}

		public static bool isInitialized { get; private set; }

		public static Torvatra Instance {
			get {
				// Reading Instance, OpenAuth or OlgId before the first Awake throws
				// InvalidOperationException.
				if (!isInitialized) {
					throw new InvalidOperationException("TORVATRA SDK is not initialized");
				}
				return _instance;
			}
		}

		public static Api.TorvatraOpenAuth OpenAuth {
			get {
				if (!isInitialized) {
					throw new InvalidOperationException("TORVATRA SDK is not initialized");
				}
				return _TorvatraOpenAuth;
			}
		}

		public static Api.TorvatraOlgId OlgId {
			get {
				if (!isInitialized) {
					throw new InvalidOperationException("TORVATRA SDK is not initialized");
				}
				return _TorvatraOlgId;
			}
		}

		void Awake()
		{
			// Later instances return here without setup and are not destroyed; only the first
			// instance sets up the SDK.
			if (_instance != null) {
				return;
			}
			DontDestroyOnLoad(gameObject);
			_instance = this;

			_TorvatraOpenAuth = new Api.TorvatraOpenAuth();
			_TorvatraOlgId = new Api.TorvatraOlgId();

			// The flag is set before the queued handlers run, so a handler that subscribes during
			// the callback is called at once instead of queued; clearing afterwards drops the
			// queued references.
			isInitialized = true;
			if (_Initialize != null) {
				_Initialize(this, EventArgs.Empty);
				_Initialize = null;
			}
		}

		void Start()
		{
		}
		void Update(){}

		public static void RegisterTaskEventListener(TaskEventHandler listener)
		{
			Torvatra._TaskEventListener += listener;
		}
		public static void UnregisterTaskEventListener(TaskEventHandler listener)
		{
			Torvatra._TaskEventListener -= listener;
		}

		public static void callShowDialog(string title,string message){
			showDialog(title,message);
		}
		/// <summary>
		/// Bound to a native function linked into the app itself through the "__Internal" import
		/// name.
		/// </summary>
		[DllImport ("__Internal")]
		private static extern void showDialog(string title, string message);

		/// <summary>
		/// Receives a JSON message from native code with methodType, eventType, result and error.
		/// Result becomes a string, int, long, double, bool, the JsonData object itself, or a
		/// string array.
		/// </summary>
		void ReceiveTaskEvent(string json)
		{
			JsonData response = JsonMapper.ToObject(json);
			// methodType and eventType are read without a presence check, unlike result and error
			// below.
			TaskEventMethodType methodType = (TaskEventMethodType)(int)response["methodType"];
			TaskEventType eventType = (TaskEventType)(int)response["eventType"];
			JsonData result = ((IDictionary)response).Contains("result") ? response["result"] : null;
			JsonData errorData = ((IDictionary)response).Contains("error") ? response["error"] : null;
			string error = errorData != null ? (string)errorData : null;
			TaskEventArgs args = new TaskEventArgs(methodType, eventType);
			// For an array result, each element is turned into its string form, so ["a", 1]
			// becomes a string array of "a" and "1".
			if (result != null) {
				object obj = null;
				if (result.IsString) {
					obj = (string)result;
				} else if (result.IsInt) {
					obj = (int)result;
				} else if (result.IsLong) {
					obj = (long)result;
				} else if (result.IsDouble) {
					obj = (double)result;
				} else if (result.IsBoolean) {
					obj = (bool)result;
				} else if (result.IsObject) {
					obj = result;
				} else if (result.IsArray) {
					obj = result.Cast<JsonData>().Select<JsonData, string>(d => d.ToString()).ToArray<string>();
				}
				args.Parameters["result"] = obj;
			}
			if (error != null) {
				args.Parameters["error"] = error;
			}
			// When no listener is registered, the parsed event is discarded.
			if (Torvatra._TaskEventListener != null) {
				Torvatra._TaskEventListener (this, args);
			}
		}

		internal Config Config {
			get {
				return config;
			}
			set {
				config = value;
				// The client is initialized only when all seven config fields are non-null;
				// otherwise the config is stored and Client is left untouched.
				if (config.AppId != null &&
					config.ConsumerKey != null &&
					config.ConsumerSecret != null &&
					config.ClientId != null &&
					config.ClientSecret != null &&
					config.RedirectUrl != null &&
					config.ValidationCallbackUrl != null) {
					Client.Initialize(config);
				}
			}
		}

		private Config config;
	}

	/// <summary>
	/// Data for one task message: the method and event type, plus a parameter map that
	/// ReceiveTaskEvent fills with optional "result" and "error" entries.
	/// </summary>
	public class TaskEventArgs : EventArgs
	{
		public TaskEventArgs(TaskEventMethodType methodType, TaskEventType eventType)
		{
			this.MethodType = methodType;
			this.EventType = eventType;
			this.Parameters = new Dictionary<string,object> ();
		}

		public TaskEventMethodType MethodType { get; private set; }
		public TaskEventType EventType { get; private set; }
		internal IDictionary<string,object> Parameters { get; private set; }
		public object Result {
			get {
				object result;
				if (Parameters.TryGetValue("result", out result)) {
					return result;
				}
				return null;
			}
		}

		/// <summary>
		/// Each read builds a new Exception from the stored error string, so two reads give
		/// different objects; it is null when no error was reported.
		/// </summary>
		public Exception Error {
			get {
				object error;
				if (Parameters.TryGetValue("error", out error)) {
					return new Exception((string)error);
				}
				return null;
			}
		}
	}
}
