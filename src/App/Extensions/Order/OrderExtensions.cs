using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Extensions.Order
{
    /// <summary>
    /// Расширения <see cref="IOrder"/>.
    /// </summary>
    public static class OrderExtensions
    {
        /// <summary>
        /// Получить текущую версию заказа.
        /// </summary>
        /// <param name="order">Заказ, версия которого получается.</param>
        /// <param name="operationService">The operation service.</param>
        /// <returns>Заказ с последней версией.</returns>
        public static IOrder GetCurrentVersion(this IOrder order, IOperationService operationService)
        {
            // Always re-reads the order from the service. A null order sends the default id rather
            // than failing here.
            return operationService.GetOrderById(order?.Id ?? default);
        }
    }
}
