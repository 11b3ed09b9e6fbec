/*
 * Every minute, cancels the delivery orders that DeliveryOrderHelper selects for cancellation,
 * using a cancel cause found by its exact name, a fixed comment and the injected credentials. The
 * cause is looked up once at construction and again on each tick while it is still missing.
 * Failures are logged per order, so one bad order does not stop the rest.
 */
using System;
using System.Linq;
using Awesome.Worker.Base;
using Plugin.App.Helper;
using Plugin.Sdk.Attributes;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Plugin.Sdk.Interfaces;
using Serilog;

namespace Plugin.App.Workers
{
    [Precreation]
    public class DeliveryCancelWorker : BaseWorker, IWorker
    {
        private const string CancelComment = "Отменён автоматически";
        private const string CancelCauseName = "Отказ клиента";
        private readonly IOperationService _operationService;
        private readonly ICredentials _credentials;
        /// <summary>
        /// Stays null until a cancel cause with the matching name is found; once found, it is kept
        /// for the worker's lifetime.
        /// </summary>
        private IDeliveryCancelCause _cancelCause;


        public DeliveryCancelWorker(ILogger logger, IOperationService operationService, ICredentials credentials) : base("DeliveryCancelWorker", TimeSpan.FromMinutes(1), logger)
        {
            _operationService = operationService;
            _credentials = credentials;
            _cancelCause = _operationService.GetDeliveryCancelCauses().FirstOrDefault(x => x.Name == CancelCauseName);
            // Start runs only after the fields are set, so the first tick sees the services and
            // the result of the first lookup.
            Start();
        }

        public override void Elapsed()
        {
            if (_cancelCause == null)
            {
                // Repeats the lookup, because the cause list may not have contained the name at
                // construction.
                _cancelCause = _operationService.GetDeliveryCancelCauses().FirstOrDefault(x => x.Name == CancelCauseName);
            }
            
            DeliveryOrderHelper.GetCancellationDeliveryOrder(_operationService, Logger).ForEach(deliveryOrder =>
            {
                try
                {
                    _operationService.CancelNewDelivery(deliveryOrder, _cancelCause, CancelComment, _credentials);
                    Logger.Information("Order {OrderNumber}:{OrderId} cancelled successfully.", deliveryOrder.Number, deliveryOrder.Id);
                }
                catch (EntityNotFoundException e)
                {
                    Logger.Error(e, e.Message);
                }
                catch (EntityAlreadyInUseException)
                {
                    Logger.Information("Failed to cancel order {OrderNumber}:{OrderId} because it was being edited at the time of closing.", deliveryOrder.Number, deliveryOrder.Id);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed to cancel order {OrderNumber}:{OrderId}. Error: {ErrorMessage}.", deliveryOrder.Number, deliveryOrder.Id, ex.Message);
                }
            });
        }
    }
}
