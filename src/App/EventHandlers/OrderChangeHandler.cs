/*
 * Watches delivery order change notifications and routes paid, still-open orders to the order
 * change service by delivery type. The constructor subscribes to the change stream, projecting
 * each notification to its order entity, and stores the subscription for Dispose to release. For
 * each changed order the handler drops closed, deleted, underpaid and already auto-closing orders,
 * logs the match, reads the plugin configuration and calls the self-delivery or courier handler.
 * Orders of any other service type pass through without action, and errors, including a null
 * order, are logged and not rethrown.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Plugin.App.Extensions;
using Plugin.App.Extensions.Order;
using Plugin.App.Interface;
using Plugin.App.Models.Config;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Serilog;

namespace Plugin.App.EventHandlers
{
    /// <summary>
    ///     Обработчик событий, связанных с заказами.
    /// </summary>
    /// <seealso cref="IEventsHandler" />
    /// <seealso cref="IDisposable" />
    [Precreation]
    public class OrderChangeHandler :
        IEventsHandler,
        IDisposable
    {
        private readonly ICredentials _credentials;
        /// <summary>
        /// Disposed in Dispose(true) to end the subscription to delivery order changes.
        /// </summary>
        private readonly IDisposable _subscriptions;
        private readonly IOperationService _operationService;
        private readonly Serilog.ILogger _logger;
        private readonly IOrderChangeService _orderChangeService;
        private readonly INotificationService _notificationService;
        private readonly RemoteConfigurationService<PluginConfig> _pluginConfigurationService;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="OrderChangeHandler"/>.
        /// </summary>
        /// <param name="notificationService">Сервис нотификации.</param>
        /// <param name="operationService">Сервис операций.</param>
        /// <param name="orderChangeService">Сервис обработки изменения заказа.</param>
        /// <param name="logger">Логгер.</param>
        /// <param name="credentials">Выполняющий пользователь.</param>
        /// <param name="pluginConfigurationService">Конфигурация.</param>
        public OrderChangeHandler(
            INotificationService notificationService,
            IOperationService operationService,
            IOrderChangeService orderChangeService,
            ILogger logger,
            ICredentials credentials,
            RemoteConfigurationService<PluginConfig> pluginConfigurationService)
        {
            _notificationService = notificationService;
            _operationService = operationService;
            _logger = logger;
            _pluginConfigurationService = pluginConfigurationService;
            _orderChangeService = orderChangeService;
            _credentials = credentials;

            var compositeDisposable = new CompositeDisposable();

            // Only the Entity of each notification reaches the handler; any other notification
            // data is discarded by this Select.
            compositeDisposable.Add(_notificationService.DeliveryOrderChanged
                .Select(item => item.Entity)
                    .Subscribe(DeliveryOrderHandle));

            _subscriptions = compositeDisposable;
        }

        /// <summary>
        /// Because of the auto-closing check below, once an order's AutoClosingData flag is set,
        /// later change events for that order do nothing here.
        /// </summary>
        private void DeliveryOrderHandle(Resto.Front.Api.Data.Orders.IDeliveryOrder deliveryOrder)
        {
            try
            {
                // The thrown exception is caught by this method's own catch, so a null entity ends
                // up as a logged error and not as an exception in the subscriber callback.
                if (deliveryOrder == null)
                {
                    throw new ArgumentNullException(nameof(deliveryOrder));
                }

                // Any one condition skips the order. IsPaid compares processed payments with the
                // result sum: a 1200 order with 1000 paid is skipped, while 1200 or more paid lets
                // it continue. CheckAutoClosing reads the order's AutoClosingData external data
                // and treats a missing entry as false.
                if (deliveryOrder.Status == Resto.Front.Api.Data.Orders.OrderStatus.Closed
                    || deliveryOrder.Status == Resto.Front.Api.Data.Orders.OrderStatus.Deleted
                    || !deliveryOrder.IsPaid()
                    || deliveryOrder.CheckAutoClosing(_operationService))
                {
                    return;
                }

                // The order number fills both the {Number} and {OrderNumber} placeholders; the
                // status and type enums are logged as strings.
                _logger.Information(
                    "Найден подходящий заказ {Number} при изменении.\n" +
                    "Заказ доставки {OrderNumber}:{OrderId} был изменен.\n" +
                    "  Сумма заказа {ResultSum}. " +
                    "Cумма покрытая проведенными платежами {PaymentsSum}\n" +
                    "  Статус заказа: {Status}\n" +
                    "  Статус доставки: {DeliveryStatus}\n" +
                    "  Тип заказа: {OrderServiceType}",
                    deliveryOrder.Number, deliveryOrder.Number, deliveryOrder.Id,
                    deliveryOrder.ResultSum, deliveryOrder.ProcessedPaymentsSum,
                    deliveryOrder.Status.ToString(),
                    deliveryOrder.DeliveryStatus.ToString(),
                    deliveryOrder.OrderType.OrderServiceType.ToString()
                );

                // Read per event and only after the filters, so skipped orders never fetch
                // configuration.
                var pluginConfig = _pluginConfigurationService.Get();

                // Dispatch is by OrderServiceType: DeliveryByClient goes to the self-delivery
                // handler and DeliveryByCourier to the courier handler; no other value has a
                // branch.
                if (deliveryOrder.OrderType.OrderServiceType == OrderServiceTypes.DeliveryByClient)
                {
                    _orderChangeService.SelfDeliveryOrderHandle(pluginConfig, deliveryOrder);
                }
                else if (deliveryOrder.OrderType.OrderServiceType == OrderServiceTypes.DeliveryByCourier)
                {
                    _orderChangeService.CourierDeliveryOrderHandle(pluginConfig, deliveryOrder);
                }
            }
            catch (Exception exception)
            {
                // Logged through the static Serilog Log rather than the injected _logger, so
                // output follows the global logger's setup; the exception is not rethrown out of
                // the callback.
                Log.Error(exception, exception.Message);
            }
        }

        /// <summary>
        /// Освободить неуправляемые ресурсы и освободить память, занятую управляемыми объектами
        /// </summary>
        public void Dispose()
        {
            // Ends the subscription; SuppressFinalize then skips the finalizer, which does nothing
            // beyond calling Dispose(false).
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Освободить неуправляемые ресурсы и освободить память, занятую управляемыми объектами
        /// </summary>
        /// <param name="disposing">Освобождать ли память</param>
        private void Dispose(bool disposing)
        {
            // The finalizer path returns here without touching the subscription.
            if (!disposing)
            {
                return;
            }

            _subscriptions?.Dispose();
        }

        /// <summary>
        /// Освободить неуправляемые ресурсы
        /// </summary>
        ~OrderChangeHandler()
        {
            Dispose(false);
        }
    }
}
