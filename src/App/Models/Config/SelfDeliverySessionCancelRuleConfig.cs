/*
 * Self-delivery cancel rule, carrying only the inherited IsActive flag.
 */
namespace Plugin.App.Models.Config
{
	public class SelfDeliverySessionCancelRuleConfig : BaseRuleConfig
	{
	}
}
