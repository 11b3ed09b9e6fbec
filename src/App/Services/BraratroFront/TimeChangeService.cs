/*
 * Marks orders for automatic closing under the time rules, using the same status and item-state
 * branching as the status rules. Neither method reads the time rules' IsActive flag or their Time
 * value; only the per-state flags gate closing. Courier orders close when OnWay or Delivered with
 * the matching flag on, and self-delivery orders close when fully cooking or fully cooked with the
 * matching flag on. The injected operation service and credentials are passed unchanged to
 * MarkAsAutoClosing.
 */
using Plugin.App.Extensions;
using Plugin.App.Extensions.Order;
using Plugin.App.Interface;
using Plugin.App.Models.Config;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Serilog;
using System;

namespace Plugin.App.Services.BraratroFront
{
	public class TimeChangeService : ITimeChangeService
	{
		private readonly IOperationService _operationService;
		private readonly ICredentials _credentials;
		private readonly ILogger _logger;

		public TimeChangeService(IOperationService operationService,
			ICredentials credentials,
			ILogger logger)
		{
			_operationService = operationService;
			_credentials = credentials;
			_logger = logger;
		}

		public void CourierDeliveryOrderHandle(IPluginConfig pluginConfig, IDeliveryOrder deliveryOrder)
		{
			if (deliveryOrder is null)
			{
				throw new ArgumentNullException(nameof(deliveryOrder));
			}

			// Every status other than OnWay or Delivered falls through without marking, whatever
			// the flags are set to.
			if (deliveryOrder.DeliveryStatus == DeliveryStatus.OnWay)
			{
				if (!pluginConfig.DeliveryTimeCloseRule.IsClosingOnWayStatus)
				{
					return;
				}

				_logger.Information("Заказ {Number} помечен как закрытый так как заказ в пути.", deliveryOrder.Number);
				deliveryOrder.MarkAsAutoClosing(_operationService, _credentials);
			}

			else if (deliveryOrder.DeliveryStatus == DeliveryStatus.Delivered)
			{
				if (!pluginConfig.DeliveryTimeCloseRule.IsClosingDeliveredStatus)
				{
					return;
				}

				_logger.Information("Заказ {Number} помечен как закрытый так как заказ доставлен.", deliveryOrder.Number);
				deliveryOrder.MarkAsAutoClosing(_operationService, _credentials);
			}
		}

		public void SelfDeliveryOrderHandle(IPluginConfig pluginConfig, IDeliveryOrder deliveryOrder)
		{
			if (deliveryOrder is null)
			{
				throw new ArgumentNullException(nameof(deliveryOrder));
			}

			// Started is checked before completed, so an order passing both tests is governed only
			// by IsClosingCookingStatus.
			if (deliveryOrder.IsFullCookingStarted())
			{
				if (!pluginConfig.SelfDeliveryTimeCloseRule.IsClosingCookingStatus)
				{
					return;
				}

				_logger.Information("Заказ {Number} помечен как закрытый так как заказ готовится.", deliveryOrder.Number);
				deliveryOrder.MarkAsAutoClosing(_operationService, _credentials);
			}

			else if (deliveryOrder.IsFullCookingCompleted())
			{
				if (!pluginConfig.SelfDeliveryTimeCloseRule.IsClosingCookedStatus)
				{
					return;
				}

				_logger.Information("Заказ {Number} помечен как закрытый так как заказ приготовлен.", deliveryOrder.Number);
				deliveryOrder.MarkAsAutoClosing(_operationService, _credentials);
			}
		}
	}
}
