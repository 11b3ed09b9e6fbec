using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;

namespace Plugin.App.Extensions.Order
{
    /// <summary>
    /// Расширения <see cref="IDeliveryOrder"/>.
    /// </summary>
    public static class DeliveryOrderAutoClosingDataExtensions
    {
        /// <summary>
        /// These keys are stored on the order itself. Renaming one leaves marks written under the
        /// old name unread, so those orders read as unmarked.
        /// </summary>
        private const string AutoClosingDataKey = "AutoClosingData";
        private const string AutoCancellingDataKey = "AutoCancellingData";
        /// <summary>
        /// Пометить заказ как отменяемый.
        /// </summary>
        /// <param name="order">Заказ.</param>
        /// <param name="operationService">The operation service.</param>
        /// <param name="credentials">The credentials.</param>
        /// <returns>Успешность записи внешних данных.</returns>
        public static bool MarkAsAutoCancelling(this IDeliveryOrder order, IOperationService operationService, ICredentials credentials)
        {
            // Only true is ever written, and no method in this class clears the mark.
            return order.TrySetExternalData<bool?>(AutoCancellingDataKey, true, operationService, credentials);
        }

        /// <summary>
        /// Проверить, подлежит ли заказ автоматической отмене.
        /// </summary>
        /// <param name="order">Заказ.</param>
        /// <param name="operationService">The operation service.</param>
        /// <returns>Заказ подлежит автоматической отмене.</returns>
        public static bool CheckAutoCancelling(this IDeliveryOrder order, IOperationService operationService)
        {
            // A missing key deserializes to a null Data, which maps to false, so an unmarked order
            // is never reported for auto-cancelling.
            return order.GetExternalData<bool?>(operationService, AutoCancellingDataKey) ?? false;
        }

        /// <summary>
        /// Пометить заказ как закрываемый.
        /// </summary>
        /// <param name="order">Заказ.</param>
        /// <param name="operationService">The operation service.</param>
        /// <param name="credentials">The credentials.</param>
        /// <returns>Успешность записи внешних данных.</returns>
        public static bool MarkAsAutoClosing(this IDeliveryOrder order, IOperationService operationService, ICredentials credentials)
        {
            return order.TrySetExternalData<bool?>(AutoClosingDataKey, true, operationService, credentials);
        }

        /// <summary>
        /// Проверить, подлежит ли заказ автоматическому закрытию.
        /// </summary>
        /// <param name="order">Заказ.</param>
        /// <param name="operationService">The operation service.</param>
        /// <returns>Заказ подлежит автоматическому закрытию.</returns>
        public static bool CheckAutoClosing(this IDeliveryOrder order, IOperationService operationService)
        {
            // Same rule as auto-cancelling: absent data reads as false.
            return order.GetExternalData<bool?>(operationService, AutoClosingDataKey) ?? false;
        }
    }
}
