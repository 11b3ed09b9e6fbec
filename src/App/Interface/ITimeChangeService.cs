using Plugin.App.Models.Config;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interface
{
	/// <summary>
	/// Сервис обработки заказов доставки при наступлении заданного времени.
	/// </summary>
	public interface ITimeChangeService
	{
		/// <summary>
		/// Пометить заказ с курьерской доставкой для закрытия по правилам времени.
		/// </summary>
		void CourierDeliveryOrderHandle(IPluginConfig pluginConfig, IDeliveryOrder deliveryOrder);

		/// <summary>
		/// Пометить заказ с самовывозом для закрытия по правилам времени.
		/// </summary>
		void SelfDeliveryOrderHandle(IPluginConfig pluginConfig, IDeliveryOrder deliveryOrder);
	}
}
