using Plugin.App.Models.Config;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interface
{
	/// <summary>
	/// Сервис обработки заказов доставки при изменении заказа.
	/// </summary>
	public interface IOrderChangeService
	{
		/// <summary>
		/// Пометить заказ с курьерской доставкой для закрытия по правилам статусов.
		/// </summary>
		void CourierDeliveryOrderHandle(IPluginConfig pluginConfig, IDeliveryOrder deliveryOrder);

		/// <summary>
		/// Пометить заказ с самовывозом для закрытия по правилам статусов.
		/// </summary>
		void SelfDeliveryOrderHandle(IPluginConfig pluginConfig, IDeliveryOrder deliveryOrder);
	}
}
