// Stands in for com.adjust.sdk.AdjustConfig, the Adjust SDK's start settings, which
// src/TGUpdate.cs fills in. Nothing is sent, so the settings are not kept.
namespace com.adjust.sdk
{
	public class AdjustConfig
	{
		public AdjustConfig(string appToken, AdjustEnvironment environment, bool allowSuppressLogLevel)
		{
		}

		public void setLogLevel(AdjustLogLevel logLevel)
		{
		}

		public void setSendInBackground(bool sendInBackground)
		{
		}

		public void setEventBufferingEnabled(bool eventBufferingEnabled)
		{
		}

		public void setLaunchDeferredDeeplink(bool launchDeferredDeeplink)
		{
		}
	}
}
