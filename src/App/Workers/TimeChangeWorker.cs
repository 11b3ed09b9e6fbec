/*
 * Every 10 seconds, applies four auto-close rules from the plugin config to paid delivery orders
 * that are not yet flagged for auto-closing. Courier orders (DeliveryByCourier) and self-delivery
 * orders (DeliveryByClient) each have a duration rule and a clock-time rule. Duration rules flag
 * an order through MarkAsAutoClosing once IsDurationAfterCookedObserved reports that the
 * configured time has passed. Time rules pass every matching order to ITimeChangeService when the
 * current hour and minute equal the configured time. The config is read once per tick, and all
 * rules compare against the same captured clock value.
 */
using System;
using System.Linq;
using Awesome.Worker.Base;
using Plugin.App.Extensions.Order;
using Resto.Front.Api;
using Serilog;
using Plugin.App.Extensions;
using Plugin.App.Interface;
using Plugin.App.Models.Config;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;

namespace Plugin.App.Workers
{
    [Precreation]
    public class TimeChangeWorker : BaseWorker, IWorker
    {
        private readonly IOperationService _operationService;
        private readonly ILogger _logger;
        private readonly ITimeChangeService _timeChangeService;
        private readonly RemoteConfigurationService<PluginConfig> _pluginConfigurationService;
        private readonly ICredentials _credentials;


        public TimeChangeWorker(IOperationService operationService, ITimeChangeService timeChangeService,
            ILogger logger, ICredentials credentials, RemoteConfigurationService<PluginConfig> pluginConfigurationService) : base("TimeChangeWorker", TimeSpan.FromSeconds(10), logger)
        {
            _logger = logger;
            _operationService = operationService;
            _pluginConfigurationService = pluginConfigurationService;
            _credentials = credentials;
            _timeChangeService = timeChangeService;
            Start();
        }

        public override void Elapsed()
        {
            PluginConfig pluginConfig;
            try
            {
                // A NullReferenceException here is taken to mean the configuration has not loaded
                // yet, so the tick is skipped with an information log and the next tick tries
                // again.
                pluginConfig = _pluginConfigurationService.Get();
            }
            catch (NullReferenceException e)
            {
                _logger.Information("{WorkerName} не был выполнен, т.к. сервис конфигурации еще не был корректно подргужен: {ErrMsg}",
                    nameof(TimeChangeWorker), e.Message);
                return;
            }
            // Captured once so that every rule in this tick is judged against the same moment.
            var timeNow = DateTime.Now;
            if (pluginConfig.DeliveryDurationCloseRule.IsActive)
            {
                // Keeps courier orders whose status sorts before Closed in the enum, that are paid
                // and that are not already flagged for auto-closing; each rule fetches the order
                // list afresh rather than sharing one list.
                _operationService.GetDeliveryOrders(false)
                    .Where(item => item.OrderType.OrderServiceType == OrderServiceTypes.DeliveryByCourier)
                    .Where(item => item.Status < Resto.Front.Api.Data.Orders.OrderStatus.Closed)
                    .Where(item => item.IsPaid())
                    .Where(item => !item.CheckAutoClosing(_operationService))
                    .ToList()
                    .ForEach(item =>
                    {
                        if (item.IsDurationAfterCookedObserved(pluginConfig.DeliveryDurationCloseRule.Time))
                        {
                            _logger.Information("Найден подходящий заказ {Number} для закрытия через промежуток времени {Time}.", item.Number, pluginConfig.DeliveryDurationCloseRule.Time);
                            item.MarkAsAutoClosing(_operationService, _credentials);
                        }
                    });
            }

            // Fires only during the minute whose hour and minute equal the configured Time; for
            // example, Time 21:30 matches ticks from 21:30:00 to 21:30:59, which is about six
            // ticks at a 10-second period, and the days and seconds of Time are ignored.
            if (pluginConfig.DeliveryTimeCloseRule.IsActive)
            {
                int hours = pluginConfig.DeliveryTimeCloseRule.Time.Hours;
                int minutes = pluginConfig.DeliveryTimeCloseRule.Time.Minutes;
                if (timeNow.Hour == hours && timeNow.Minute == minutes)
                {
                    // Unlike the duration rule, this filter uses != Closed, so statuses that sort
                    // after Closed also pass.
                    _operationService.GetDeliveryOrders(false)
                        .Where(item => item.OrderType.OrderServiceType == OrderServiceTypes.DeliveryByCourier)
                        .Where(item => item.Status != Resto.Front.Api.Data.Orders.OrderStatus.Closed)
                        .Where(item => item.IsPaid())
                        .Where(item => !item.CheckAutoClosing(_operationService))
                        .ToList()
                        .ForEach(item =>
                        {
                            _logger.Information("Найден подходящий заказ {Number} для закрытия по времени {Time}.", item.Number, pluginConfig.DeliveryTimeCloseRule.Time);
                            // An order handled on one tick can pass the filters again on the next
                            // tick of the same minute unless the handling changes its status, its
                            // paid state or what CheckAutoClosing reports.
                            _timeChangeService.CourierDeliveryOrderHandle(pluginConfig, item);
                        });
                }
            }

            // Same as the courier duration rule, but for DeliveryByClient orders and the
            // SelfDeliveryDurationCloseRule time.
            if (pluginConfig.SelfDeliveryDurationCloseRule.IsActive)
            {
                _operationService.GetDeliveryOrders(false)
                    .Where(item => item.OrderType.OrderServiceType == OrderServiceTypes.DeliveryByClient)
                    .Where(item => item.Status < Resto.Front.Api.Data.Orders.OrderStatus.Closed)
                    .Where(item => item.IsPaid())
                    .Where(item => !item.CheckAutoClosing(_operationService))
                    .ToList()
                    .ForEach(item =>
                    {
                        if (item.IsDurationAfterCookedObserved(pluginConfig.SelfDeliveryDurationCloseRule.Time))
                        {
                            _logger.Information("Найден подходящий заказ {Number} для закрытия через промежуток времени {Time}.", item.Number, pluginConfig.SelfDeliveryDurationCloseRule.Time);
                            item.MarkAsAutoClosing(_operationService, _credentials);
                        }
                    });
            }

            // Self-delivery counterpart of the courier time rule, matched on hour and minute in
            // the same way and handled by SelfDeliveryOrderHandle.
            if (pluginConfig.SelfDeliveryTimeCloseRule.IsActive)
            {
                int hours = pluginConfig.SelfDeliveryTimeCloseRule.Time.Hours;
                int minutes = pluginConfig.SelfDeliveryTimeCloseRule.Time.Minutes;
                if (timeNow.Hour == hours && timeNow.Minute == minutes)
                {
                    _operationService.GetDeliveryOrders(false)
                        .Where(item => item.OrderType.OrderServiceType == OrderServiceTypes.DeliveryByClient)
                        .Where(item => item.Status != Resto.Front.Api.Data.Orders.OrderStatus.Closed)
                        .Where(item => item.IsPaid())
                        .Where(item => !item.CheckAutoClosing(_operationService))
                        .ToList()
                        .ForEach(item =>
                        {
                            _logger.Information("Найден подходящий заказ {Number} для закрытия по времени {Time}.", item.Number, pluginConfig.SelfDeliveryTimeCloseRule.Time);
                            _timeChangeService.SelfDeliveryOrderHandle(pluginConfig, item);
                        });
                }
            }
        }

        /// <summary>
        /// Standard dispose pattern: the explicit call releases through the base with disposing
        /// true and suppresses the finalizer, while the finalizer releases with disposing false.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        ~TimeChangeWorker()
        {
            Dispose(false);
        }
    }
}
