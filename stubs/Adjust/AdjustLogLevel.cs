// Stands in for com.adjust.sdk.AdjustLogLevel, the Adjust SDK's log levels (the one src/ names).
namespace com.adjust.sdk
{
	public enum AdjustLogLevel
	{
		Info
	}
}
