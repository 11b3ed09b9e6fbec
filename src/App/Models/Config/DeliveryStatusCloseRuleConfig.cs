/*
 * Courier status rule whose flags choose on-way or delivered closing.
 */
namespace Plugin.App.Models.Config
{
	public class DeliveryStatusCloseRuleConfig : BaseRuleConfig
	{
		public bool IsClosingOnWayStatus { get; set; }

		public bool IsClosingDeliveredStatus { get; set; }
	}
}
