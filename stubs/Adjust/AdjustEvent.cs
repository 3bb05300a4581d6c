// Stands in for com.adjust.sdk.AdjustEvent, an Adjust analytics event (a token and, for a
// purchase, its revenue). Events are recorded nowhere, so nothing is kept.
namespace com.adjust.sdk
{
	public class AdjustEvent
	{
		public AdjustEvent(string eventToken)
		{
		}

		public void setRevenue(double amount, string currency)
		{
		}
	}
}
