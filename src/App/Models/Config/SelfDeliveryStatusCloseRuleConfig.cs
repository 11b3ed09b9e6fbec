/*
 * Self-delivery status rule whose flags choose cooking or cooked closing.
 */
namespace Plugin.App.Models.Config
{
	public class SelfDeliveryStatusCloseRuleConfig : BaseRuleConfig
	{
		public bool IsClosingCookingStatus { get; set; }

		public bool IsClosingCookedStatus { get; set; }
	}
}
