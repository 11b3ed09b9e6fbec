/*
 * Courier shift-opening close rule; its flags choose which statuses close.
 */
namespace Plugin.App.Models.Config
{
	public class DeliverySessionCloseRuleConfig : BaseRuleConfig
	{
		public bool IsClosingOnWayStatus { get; set; }

		public bool IsClosingDeliveredStatus { get; set; }
		public bool IsClosingConfrimedStatus { get; set; }
	}
}
