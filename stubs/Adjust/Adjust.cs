// Stands in for com.adjust.sdk.Adjust, the Adjust analytics SDK's entry point. Analytics are
// not rebuilt: starting the SDK and tracking an event record nothing.
namespace com.adjust.sdk
{
	public static class Adjust
	{
		public static void start(AdjustConfig adjustConfig)
		{
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
		}
	}
}
