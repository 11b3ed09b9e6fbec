/*
 * Courier cancel rule, carrying only the inherited IsActive flag.
 */
namespace Plugin.App.Models.Config
{
	public class DeliverySessionCancelRuleConfig : BaseRuleConfig
	{
	}
}
