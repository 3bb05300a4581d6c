/*
 * Defines a log record with a category, message and stack frames, a shared static list for
 * records, and static entry points for game messages and for Unity's own log callbacks.
 */
using System.Collections.Generic;
using UnityEngine;

public class TGLog
{
	public static List<TGLog> Logs = new List<TGLog>();

	public TGLog.LogType logType;

	public string message;

	public string[] stackFrames;


	public static void Log(object message, TGLog.LogType InlogType)
	{
	}

	public static void SystemLog(string logString, string stackTrace, UnityEngine.LogType type)
	{
	}

	/// <summary>
	/// Each value is a distinct power of two, so categories can be combined as bit flags.
	/// </summary>
	public enum LogType
	{
		Normal = 1,
		Warning = 2,
		Error = 4,
		Info = 8,
		Damage = 16,
		Packet = 32,
		Input = 64,
		Anim = 128,
		Data = 256,
		UI = 512,
		Current = 1024
	}
}
