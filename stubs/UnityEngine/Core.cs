// Stands in for the Unity engine: Time (advanced by EngineHost.Frame), Debug (to the console),
// Application, the script attributes, PlayerPrefs (kept in a file), SceneManager.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get; internal set; }
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		static float levelLoadTime;

		internal static void BeginFrame(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			deltaTime = Mathf.Min(dt, maximumDeltaTime) * timeScale;
			time += deltaTime;
			unscaledTime += dt;
			realtimeSinceStartup += dt;
			timeSinceLevelLoad = time - levelLoadTime;
		}

		internal static void LevelLoaded() { levelLoadTime = time; timeSinceLevelLoad = 0f; }

		internal static void Reset()
		{
			deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = timeSinceLevelLoad = fixedTime = levelLoadTime = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}

	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		static void Write(LogType type, string text)
		{
			string line = (type == LogType.Log ? "" : type + ": ") + text;
			if (type == LogType.Log) Console.Out.WriteLine(line); else Console.Error.WriteLine(line);
		}

		public static void Log(object message) { Write(LogType.Log, message?.ToString() ?? "Null"); }
		public static void LogWarning(object message) { Write(LogType.Warning, message?.ToString() ?? "Null"); }
		public static void LogError(object message) { Write(LogType.Error, message?.ToString() ?? "Null"); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception?.ToString() ?? "Null"); }
	}

	// ---- script attributes: markers only ----

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type type;
		public RequireComponent(Type requiredComponent) { type = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class TooltipAttribute : Attribute
	{
		public readonly string tooltip;
		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
	}

	// ---- PlayerPrefs: key/value pairs kept in a file under EngineHost.DataFolder ----

	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		const string FileName = "PlayerPrefs.txt";

		static string FilePath { get { return Path.Combine(EngineHost.DataFolder ?? ".", FileName); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, string>();
				if (File.Exists(FilePath))
				{
					// one pair a line: escaped key, tab, type letter and value
					foreach (string line in File.ReadAllLines(FilePath))
					{
						int tab = line.IndexOf('\t');
						if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
					}
				}
				return values;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					char c = s[++i];
					sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
				}
				else sb.Append(s[i]);
			}
			return sb.ToString();
		}

		internal static void Unload() { values = null; }

		public static void Save()
		{
			if (values == null) return;
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> p in values) lines.Add(Escape(p.Key) + "\t" + Escape(p.Value));
			File.WriteAllLines(FilePath, lines);
		}

		/// <summary>
		/// Each set writes the whole file at once in this stub, while Unity keeps changes in memory
		/// until Save or a normal quit.
		/// </summary>
		static void Set(string key, string typed) { Values[key] = typed; Save(); }
		static string Get(string key, char type)
		{
			string v;
			return Values.TryGetValue(key, out v) && v.Length > 0 && v[0] == type ? v.Substring(1) : null;
		}

		public static void SetInt(string key, int value) { Set(key, "i" + value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, "f" + value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "s" + value); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { string v = Get(key, 'i'); return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
		public static float GetFloat(string key, float defaultValue) { string v = Get(key, 'f'); return v != null ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, 's') ?? defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		// the scene's set-up, registered by the host, runs at the end of the frame
		public static void LoadScene(string sceneName) { EngineHost.RequestScene(sceneName); }
	}
}

namespace UnityEngine
{
	public enum ThreadPriority
	{
		BelowNormal = 1,
		High = 4
	}

	public static class Application
	{
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
		public static bool isQuitting { get; private set; }

		// the player stops: the host's loop reads isQuitting
		public static void Quit() { isQuitting = true; Debug.Log("Application.Quit"); }
		// no browser here: the address is only shown
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
	}
}
