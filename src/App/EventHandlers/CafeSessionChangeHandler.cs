/*
 * Reacts to the cafe session opening notification by sweeping the current delivery orders and
 * handing them to the cafe session service. The constructor subscribes to the notification stream
 * and keeps the subscription in a composite disposable, which Dispose releases. On each
 * notification, paid orders that are neither closed nor deleted and not yet flagged for
 * auto-closing go to the shift-opening handler. When the configuration enables session cancelling,
 * unconfirmed delivery orders opened within the last day are also passed to the cancellation
 * handler.
 */
using System;
using System.Reactive.Disposables;
using Plugin.App.Helper;
using Plugin.App.Interface;
using Plugin.App.Models.Config;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App.EventHandlers
{
    /// <summary>
    ///     Обработчик событий, связанных со сменой открытия кафе.
    /// </summary>
    /// <seealso cref="IEventsHandler" />
    /// <seealso cref="IDisposable" />
    [Precreation]
    public class CafeSessionChangeHandler :
        IEventsHandler,
        IDisposable
    {
        private readonly ICafeSessionService _cafeSessionService;

        /// <summary>
        /// Holds the subscription made in the constructor; disposing it stops any further handling
        /// of session openings.
        /// </summary>
        private readonly IDisposable _subscriptions;
        private readonly ILogger _logger;
        private readonly INotificationService _notificationService;

        private readonly IOperationService _operationService;
        private readonly RemoteConfigurationService<PluginConfig> _pluginConfigurationService;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CafeSessionChangeHandler"/>.
        /// </summary>
        /// <param name="operationService">OperationService.</param>
        /// <param name="logger">Логгер.</param>
        /// <param name="notificationService">NotificationService.</param>
        /// <param name="pluginConfigurationService">Конфигурация.</param>
        /// <param name="cafeSessionService">Сервис cмены кафе.</param>
        public CafeSessionChangeHandler(
          IOperationService operationService,
          ILogger logger,
          INotificationService notificationService,
          RemoteConfigurationService<PluginConfig> pluginConfigurationService,
          ICafeSessionService cafeSessionService)
        {
            _pluginConfigurationService = pluginConfigurationService;
            _operationService = operationService;
            _cafeSessionService = cafeSessionService;
            _notificationService = notificationService;
            _logger = logger;

            var compositeDisposable = new CompositeDisposable();

            // The notification payload is ignored: each session opening triggers a full re-scan of
            // delivery orders rather than acting on the event data.
            compositeDisposable.Add(_notificationService.CafeSessionOpening.Subscribe(item =>
            {
                CafeSessionHandle();
            }));

     
            _subscriptions = compositeDisposable;
        }

        /// <summary>
        /// Both passes run inside one try block, so an exception from any order aborts the rest of
        /// that run and is only logged; the next session opening starts over from scratch.
        /// </summary>
        private void CafeSessionHandle()
        {
            try
            {
                // Configuration is read once per run, and the same instance is passed to every
                // handler call in both passes.
                var pluginConfig = _pluginConfigurationService.Get();

                // The helper keeps orders whose status is neither Deleted nor Closed, whose
                // processed payments cover the result sum, and whose AutoClosingData external data
                // is absent or false.
                var notClosedAndNotMarkedDeliveryOrders =
                    DeliveryOrderHelper.GetNotClosedAndNotMarkedDeliveryOrders(_operationService, _logger);


                notClosedAndNotMarkedDeliveryOrders.ForEach(item =>
                {
                    _cafeSessionService.HandleOrderOnShiftOpening(pluginConfig, item);
                });

                // The cancel pass depends only on this flag; with it off, unconfirmed orders are
                // left untouched.
                if (pluginConfig.IsSessionCancelEnabled)
                {
                    // Selects orders with delivery status Unconfirmed whose OpenTime is no earlier
                    // than now minus 24 hours; at 09:00, an order opened at 10:00 the previous day
                    // qualifies, while one opened at 08:30 does not.
                    var notConfirmedDeliveryOrder = DeliveryOrderHelper.GetYesterdayUnconfrimedDeliveryOrders(_operationService, _logger);
                    notConfirmedDeliveryOrder.ForEach(item =>
                    {
                        _cafeSessionService.HandleOrderToCancelOnShiftOpening(pluginConfig, item);
                    });
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, exception.Message);
            }
        }

        /// <summary>
        /// Освободить неуправляемые ресурсы и освободить память, занятую управляемыми объектами
        /// </summary>
        public void Dispose()
        {
            // Releases the subscription; SuppressFinalize then keeps the finalizer from running
            // for this instance.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Освободить неуправляемые ресурсы и освободить память, занятую управляемыми объектами
        /// </summary>
        /// <param name="disposing">Освобождать ли память</param>
        private void Dispose(bool disposing)
        {
            // The finalizer path returns here, so only an explicit Dispose touches the
            // subscription object.
            if (!disposing)
            {
                return;
            }

            _subscriptions?.Dispose();
        }

        /// <summary>
        /// Освободить неуправляемые ресурсы
        /// </summary>
        ~CafeSessionChangeHandler()
        {
            Dispose(false);
        }
    }
}
