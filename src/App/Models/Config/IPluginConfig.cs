/*
 * Gives read-only access to eight rule settings, a courier and a self-delivery one for each of
 * session close, time close, status close and session cancel; the order-handling services receive
 * it with each delivery order.
 */
namespace Plugin.App.Models.Config
{
	/// <summary>
	/// Правила автоматического закрытия и отмены заказов доставки.
	/// </summary>
	public interface IPluginConfig
	{
		DeliverySessionCloseRuleConfig DeliverySessionCloseRule { get; }
		DeliveryTimeCloseRuleConfig DeliveryTimeCloseRule { get; }
		DeliveryStatusCloseRuleConfig DeliveryStatusCloseRule { get; }
		DeliverySessionCancelRuleConfig DeliverySessionCancelCloseRule { get; }
		SelfDeliverySessionCloseRuleConfig SelfDeliverySessionCloseRule { get; }
		SelfDeliveryTimeCloseRuleConfig SelfDeliveryTimeCloseRule { get; }
		SelfDeliveryStatusCloseRuleConfig SelfDeliveryStatusCloseRule { get; }
		SelfDeliverySessionCancelRuleConfig SelfDeliverySessionCancelCloseRule { get; }
	}
}
