/*
 * Self-delivery shift-opening close rule; its flags choose which states close.
 */
namespace Plugin.App.Models.Config
{
	public class SelfDeliverySessionCloseRuleConfig : BaseRuleConfig
	{
		public bool IsClosingCookingStatus { get; set; }

		public bool IsClosingCookedStatus { get; set; }
		public bool IsClosingConfrimedStatus { get; set; }
	}
}
