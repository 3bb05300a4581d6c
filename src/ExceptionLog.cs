/// <summary>
/// Static logging entry points taking a LogType category, optionally with a typed target.
/// </summary>
public class ExceptionLog
{
	public static void Log<T>(ExceptionLog.LogType type, T target)
	{
	}

	public static void Log(ExceptionLog.LogType type)
	{
	}

	public enum LogType
	{
		NullRef,
		OutofRange,
		OutofSync
	}
}
