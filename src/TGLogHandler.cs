using UnityEngine;

/// <summary>
/// Debug output of the game: each message goes to the engine console and, tagged with its
/// TGLog.LogType, to TGLog.
/// </summary>
public class TGLogHandler
{
	public static void DebugLog(object message, TGLog.LogType InlogType = TGLog.LogType.Normal)
	{
		Debug.Log(message);
		TGLog.Log(message, InlogType);
	}

	public static void DebugWarning(object message)
	{
		Debug.LogWarning(message);
		TGLog.Log(message, TGLog.LogType.Warning);
	}

	public static void DebugError(object message)
	{
		Debug.LogError(message);
		TGLog.Log(message, TGLog.LogType.Error);
	}
}
