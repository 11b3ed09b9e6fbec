using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.App.Extensions;
using Plugin.App.Extensions.Order;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Helper
{
    /// <summary>
    ///     Помощник для получения заказов доставки.
    /// </summary>
    public class DeliveryOrderHelper
    {
        /// <summary>
        ///     Получить заказ доставки для отмены.
        /// </summary>
        /// <param name="operationService">The operation service.</param>
        /// <param name="logger">Логгер выгрузки.</param>
        /// <returns>
        ///     Заказ доставки для отмены.
        /// </returns>
        public static List<IDeliveryOrder> GetCancellationDeliveryOrder(IOperationService operationService,
            ILogger logger)
        {
            // On any failure these methods log the error and return null, not an empty list, so
            // callers must check for null.
            try
            {
                // ToList runs inside the try, so exceptions raised during lazy filtering are
                // caught here too. The status filter runs first, so external data is read only for
                // unconfirmed orders.
                return operationService.GetDeliveryOrders()
                    .Where(item => item.DeliveryStatus == DeliveryStatus.Unconfirmed)
                    .Where(item => item.CheckAutoCancelling(operationService))
                    .ToList();
            }
            catch (Exception ex)
            {
                logger.Error(ex, ex.Message);
                return null;
            }
        }

        /// <summary>
        ///     Получить незакрытые заказы доставки.
        /// </summary>
        /// <param name="operationService">The operation service.</param>
        /// <param name="logger">Логгер выгрузки.</param>
        /// <returns>
        ///     Незакрытые заказы доставки.
        /// </returns>
        public static List<IDeliveryOrder> GetNotClosedDeliveryOrder(IOperationService operationService, ILogger logger)
        {
            try
            {
                // Together with GetNotClosedAndNotMarkedDeliveryOrders, this splits paid orders
                // that are neither deleted nor closed by their auto-closing mark. The status
                // checks run before the external-data read.
                return operationService.GetDeliveryOrders()
                    .Where(item => item.Status != OrderStatus.Deleted)
                    .Where(item => item.Status != OrderStatus.Closed)
                    .Where(item => item.IsPaid())
                    .Where(item => item.CheckAutoClosing(operationService))
                    .ToList();
            }
            catch (Exception ex)
            {
                logger.Error(ex, ex.Message);
                return null;
            }
        }

        /// <summary>
        ///     Все незакрытые заказы доставки не помеченные для закрытия.
        /// </summary>
        /// <param name="operationService">The operation service.</param>
        /// <param name="logger">Логгер выгрузки.</param>
        /// <returns>
        ///     Все незакрытые заказы доставки.
        /// </returns>
        public static List<IDeliveryOrder> GetNotClosedAndNotMarkedDeliveryOrders(IOperationService operationService, ILogger logger)
        {
            try
            {
                // These are the same filters with the mark negated, so orders that have no stored
                // mark end up here.
                return operationService.GetDeliveryOrders()
                    .Where(item => item.Status != OrderStatus.Deleted)
                    .Where(item => item.Status != OrderStatus.Closed)
                    .Where(item => item.IsPaid())
                    .Where(item => !item.CheckAutoClosing(operationService))
                    .ToList();
            }
            catch (Exception ex)
            {
                logger.Error(ex, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Все незакрытые заказы доставки не подтверждённые еще со вчерашнего дня.
        /// </summary>
        /// <param name="operationService">The operation service.</param>
        /// <param name="logger">Логгер выгрузки.</param>
        /// <returns>
        ///     Все незакрытые заказы доставки не подтверждённые еще со вчерашнего дня
        /// </returns>
        public static List<IDeliveryOrder> GetYesterdayUnconfrimedDeliveryOrders(IOperationService operationService, ILogger logger)
        {
            try
            {
                // Keeps orders opened within the last 24 hours by local time. At 10:00 today, an
                // order opened yesterday at 11:00 is kept and one opened yesterday at 09:00 is
                // not.
                return operationService.GetDeliveryOrders()
                    .Where(item => item.DeliveryStatus == DeliveryStatus.Unconfirmed)
                    .Where(item => item.OpenTime >= DateTime.Now - TimeSpan.FromDays(1))
                    .ToList();
            }
            catch (Exception ex)
            {
                logger.Error(ex, ex.Message);
                return null;
            }
        }
    }
}
