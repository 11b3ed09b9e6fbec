/*
 * Every 40 seconds, closes each delivery order that DeliveryOrderHelper reports as not closed by
 * handing it to IDeliveryCloseService. Each order has its own try, so a failure is logged and the
 * loop moves on to the next order. An order that stays unclosed can be picked up again on the next
 * tick. Payment failures whose message says the order is already done are logged as a warning
 * instead of an error.
 */
using System;
using System.Linq;
using Awesome.Worker.Base;
using Plugin.App.Helper;
using Plugin.Sdk.Attributes;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using Plugin.App.Interface;
using Plugin.Sdk.Interfaces;
using Serilog;

namespace Plugin.App.Workers
{
    [Precreation]
    public class DeliveryCloseWorker : BaseWorker, IWorker
    {
        private readonly IDeliveryCloseService _deliveryCloseService;
        private readonly IOperationService _operationService;


        public DeliveryCloseWorker(ILogger logger, IOperationService operationService, IDeliveryCloseService deliveryCloseService) : base("DeliveryCloseWorker",
            TimeSpan.FromSeconds(40), logger)
        {
            _deliveryCloseService = deliveryCloseService;
            _operationService = operationService;
            Start();
        }
        public override void Elapsed()
        {
            DeliveryOrderHelper.GetNotClosedDeliveryOrder(_operationService, Logger).ForEach(deliveryOrder =>
            {
                try
                {
                    // Logs the payments and the runtime type name of the first payment's
                    // additional data; the null-conditional chain yields null when there are no
                    // payments or no additional data.
                    Logger.Information("Началась попытка закрыть заказ {Num}:{Id}. Платежи в заказе: {@Payments}, First AdditionalDataType:{AdditionalDataType}", 
                        deliveryOrder.Number, deliveryOrder.Id, deliveryOrder.Payments, deliveryOrder.Payments?.FirstOrDefault()?.AdditionalData?.GetType().Name);
                    _deliveryCloseService.CloseOrder(deliveryOrder);
                    Logger.Information("Order {OrderNumber}:{OrderId} closed successfully.", deliveryOrder.Number, deliveryOrder.Id);
                }
                catch (EntityNotFoundException e)
                {
                    Logger.Error(e, e.Message);
                }
                catch (EntityAlreadyInUseException)
                {
                    Logger.Information("Failed to close order {OrderNumber}:{OrderId} because it was being edited at the time of closing.", deliveryOrder.Number, deliveryOrder.Id);
                }
                catch (PaymentActionFailedException ex)
                {
                    // The lowercased message is searched for either of two substrings; for
                    // example, "Order ALREADY closed" becomes a warning, while any other payment
                    // failure is logged as an error.
                    if (ex.Message.ToLower().Contains("уже") || ex.Message.ToLower().Contains("already"))
                    {
                        Logger.Warning("Order {OrderNumber}:{OrderId} already closed.", deliveryOrder.Number, deliveryOrder.Id);
                    }
                    else
                    { 
                        Logger.Error(ex, "Failed to close order {OrderNumber}:{OrderId}. Error: {ErrorMessage}.", deliveryOrder.Number, deliveryOrder.Id, ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    // This catch-all keeps an unexpected error on one order from aborting ForEach
                    // for the remaining orders.
                    Logger.Error(ex, "Failed to close order {OrderNumber}:{OrderId}. Error: {ErrorMessage}.", deliveryOrder.Number, deliveryOrder.Id, ex.Message);
                }
            });
        }
    }
}
