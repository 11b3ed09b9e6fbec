using Plugin.App.Models.Config;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interface
{
	/// <summary>
	/// Сервис обработки заказов доставки при открытии смены кафе.
	/// </summary>
	public interface ICafeSessionService
	{
		/// <summary>
		/// Пометить заказ для отмены по правилам отмены при открытии смены.
		/// </summary>
		void HandleOrderToCancelOnShiftOpening(IPluginConfig pluginConfig, IDeliveryOrder deliveryOrder);

		/// <summary>
		/// Пометить заказ для закрытия по правилам закрытия при открытии смены.
		/// </summary>
		void HandleOrderOnShiftOpening(IPluginConfig pluginConfig, IDeliveryOrder deliveryOrder);
	}
}
