using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interface
{
	/// <summary>
	/// Сервис закрытия заказов доставки.
	/// </summary>
	public interface IDeliveryCloseService
	{
		/// <summary>
		/// Закрыть заказ доставки.
		/// </summary>
		void CloseOrder(IDeliveryOrder deliveryOrder);
	}
}
