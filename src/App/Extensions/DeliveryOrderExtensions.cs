/*
 * Extension methods on delivery orders: read-only checks for payment and cooking progress, and two
 * routines that drive an order to closed through the operation service. The courier routine pays,
 * then assigns and sends the courier if needed, re-reading the order after each step so later
 * status checks see its current state. It finishes by submitting delivered and close-time changes
 * in one edit session. The self-delivery routine falls back through successively simpler closing
 * attempts, and fails only when all of them fail.
 */
using System;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Serilog;

namespace Plugin.App.Extensions
{
    public static class DeliveryOrderExtensions
    {
        /// <summary>
        /// Проверить оплачен ли заказ доставки
        /// </summary>
        /// <param name="deliveryOrder">DeliveryOrder</param>
        /// <returns>Оплачен ли заказ</returns>
        public static bool IsPaid(this IDeliveryOrder deliveryOrder)
        {
            // Paid means processed payments are at least the result sum, so overpayment counts:
            // 500 paid on a 480 order is true, and a zero-sum order with no payments is also true.
            return deliveryOrder.ProcessedPaymentsSum >= deliveryOrder.ResultSum;
        }

        /// <summary>
        /// Проверить начали ли готовить заказ
        /// </summary>
        /// <param name="deliveryOrder">DeliveryOrder</param>
        /// <returns>Начали ли готовить заказ</returns>
        public static bool IsFullCookingStarted(this IDeliveryOrder deliveryOrder)
        {
            // True only if every item is exactly CookingStarted; an item already CookingCompleted
            // makes it false, and an order with no items returns true.
            return !deliveryOrder.Items
                .Any(productitem => productitem.Status != OrderItemStatus.CookingStarted);
        }

        /// <summary>
        /// Проверить завершили ли готовить заказ
        /// </summary>
        /// <param name="deliveryOrder">DeliveryOrder</param>
        /// <returns>Завершили ли готовить заказ</returns>
        public static bool IsFullCookingCompleted(this IDeliveryOrder deliveryOrder)
        {
            // Same shape as the check above: every item must be CookingCompleted, and an empty
            // item list yields true.
            return !deliveryOrder.Items
                .Any(productitem => productitem.Status != OrderItemStatus.CookingCompleted);
        }

        /// <summary>
        /// Прошло ли заданное время после окончания приготовления заказа.
        /// </summary>
        /// <param name="deliveryOrder">Заказ.</param>
        /// <param name="duration">Продолжительность времени</param>
        /// <returns>Прошло ли заданное время после окончания приготовления.</returns>
        public static bool IsDurationAfterCookedObserved(this IDeliveryOrder deliveryOrder, TimeSpan duration)
        {
            // The null check comes first because subtracting a null finish time yields null; local
            // time is used. Example: finished at 12:00, now 12:20, duration 15 minutes gives 20 ≥
            // 15, so true.
            if (deliveryOrder.CookingFinishTime != null && DateTime.Now - deliveryOrder.CookingFinishTime >= duration)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Закрыть заказ с курьерской доставкой.
        /// </summary>
        /// <param name="deliveryOrder">Заказ.</param>
        /// <param name="operationService">The operation service.</param>
        /// <param name="credentials">The credentials.</param>
        public static void CloseAsCourierDelivery(
            this IDeliveryOrder deliveryOrder,
            IOperationService operationService,
            ICredentials credentials)
        {
            // PayOrder with the local-payment flag set; exceptions here and in every later step
            // propagate to the caller, since nothing in this method catches them.
            operationService.PayOrder(deliveryOrder, true, credentials);
            // Re-read after payment so the delivery status check below sees the order as it is
            // now, not the instance passed in.
            deliveryOrder = operationService.GetDeliveryOrderById(deliveryOrder.Id);
            // The edit session collects the delivered and close-time changes, which are applied
            // together by the single SubmitChanges at the end.
            var session = operationService.CreateEditSession();

            // A waiting order is first assigned the current user as courier and then sent,
            // re-reading after each call, so the OnWay check below can act in the same pass.
            if (deliveryOrder.DeliveryStatus == DeliveryStatus.Waiting)
            {
                var courier = operationService.GetCurrentUser();

                operationService.ChangeDeliveryCourier(false, deliveryOrder, courier, credentials);
                deliveryOrder = operationService.GetDeliveryOrderById(deliveryOrder.Id);

                operationService.SendDelivery(deliveryOrder, credentials);
                deliveryOrder = operationService.GetDeliveryOrderById(deliveryOrder.Id);
            }

            // Only an order on its way is marked delivered and gets the actual delivery time;
            // other statuses go straight to the close time.
            if (deliveryOrder.DeliveryStatus == DeliveryStatus.OnWay)
            {
                session.SetDeliveryDelivered(deliveryOrder);
                session.ChangeDeliveryActualDeliverTime(DateTime.Now, deliveryOrder);
            }

            session.SetDeliveryCloseTime(DateTime.Now, deliveryOrder);
            // This resolves to the IOperationService instance method, not the IEditSession
            // extension, so a ConstraintViolationException is not caught here.
            operationService.SubmitChanges(session, credentials);
        }

        /// <summary>
        /// Закрыть заказ с самовывозом при изменении
        /// </summary>
        /// <param name="deliveryOrder">Заказ.</param>
        /// <param name="operationService">The operation service.</param>
        /// <param name="credentials">The credentials.</param>
        /// <param name="logger">Логгер.</param>
        public static void CloseAsSelfDelivery(
            this IDeliveryOrder deliveryOrder,
            IOperationService operationService,
            ICredentials credentials,
            ILogger logger)
        {
            // Tries three ways to close, in order: local payment, non-local payment, then only
            // setting the close time; each failure is logged before the next attempt.
            try
            {
                operationService.PayOrder(deliveryOrder, true, credentials);
            }
            catch (Exception ex)
            {
                logger.Error(ex, ex.Message);
                try
                {
                    logger.Information("Попытка закрыть заказ через PayOrder isPaymentLocal - false");
                    // пробуем закрыть так
                    operationService.PayOrder(deliveryOrder, false, credentials);
                }
                catch (Exception e)
                {
                    logger.Error(e, e.Message);
                    logger.Information("Попытка закрыть заказ через SetDeliveryCloseTime");
                    // в крайнем случае
                    try
                    {
                        // Last fallback: sets the close time through an edit session without any
                        // payment call.
                        var session = operationService.CreateEditSession();
                        session.SetDeliveryCloseTime(DateTime.Now, deliveryOrder);
                        operationService.SubmitChanges(session, credentials);
                    }
                    catch (Exception exception)
                    {
                        // Only this third failure leaves the method; if either PayOrder call
                        // succeeds, the method returns normally.
                        logger.Error(exception, exception.Message);
                        throw exception;
                    }
                }
            }
        }
    }
}
