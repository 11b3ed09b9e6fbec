/*
 * Decides, for a delivery order examined when a shift opens, whether to mark it for automatic
 * cancelling or automatic closing, based on the session rules in the plugin config. The two public
 * entry points branch on the order service type, self-delivery (DeliveryByClient) or courier
 * (DeliveryByCourier), and pass the order to private handlers that each require their rule's
 * IsActive flag first. Marking goes through MarkAsAutoCancelling or MarkAsAutoClosing with the
 * injected operation service and credentials, and no state is kept between calls. Cancel handling
 * runs for any order passed in, while close handling skips orders not yet due.
 */
using Plugin.App.Extensions.Order;
using Plugin.App.Interface;
using Plugin.App.Models.Config;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Serilog;
using System;
using System.Linq;

namespace Plugin.App.Services.BraratroFront
{
	public class CafeSessionService : ICafeSessionService
	{
		/// <summary>
		/// _operationService and _credentials are only forwarded to the marking extension methods.
		/// </summary>
		private readonly IOperationService _operationService;
		private readonly ICredentials _credentials;
		private readonly ILogger _logger;

		public CafeSessionService(IOperationService operationService,
			ICredentials credentials,
			ILogger logger)
		{
			_operationService = operationService;
			_credentials = credentials;
			_logger = logger;
		}

		/// <summary>
		/// The match is logged before any rule check, so a log entry does not mean the order was
		/// marked; order types other than the two delivery kinds get no handler.
		/// </summary>
		public void HandleOrderToCancelOnShiftOpening(IPluginConfig pluginConfig, IDeliveryOrder deliveryOrder)
		{
			if (deliveryOrder is null)
			{
				throw new ArgumentNullException(nameof(deliveryOrder));
			}

			_logger.Information("Найден подходящий для отмены заказ {Number} при открытии смены.", deliveryOrder.Number);

			if (deliveryOrder.OrderType.OrderServiceType == Resto.Front.Api.Data.Organization.OrderServiceTypes.DeliveryByClient)
			{
				SelfDeliveryOrderCancelHandle(pluginConfig, deliveryOrder);
			}
			else if (deliveryOrder.OrderType.OrderServiceType == Resto.Front.Api.Data.Organization.OrderServiceTypes.DeliveryByCourier)
			{
				CourierDeliveryOrderCancelHandle(pluginConfig, deliveryOrder);
			}
		}

		public void HandleOrderOnShiftOpening(IPluginConfig pluginConfig, IDeliveryOrder deliveryOrder)
		{
			if (deliveryOrder is null)
			{
				throw new ArgumentNullException(nameof(deliveryOrder));
			}

			// Orders still expected in the future are skipped, compared against local
			// DateTime.Now: at 17:30, an order expected at 18:00 returns here, while one expected
			// at 17:00 goes on.
			if (deliveryOrder.ExpectedDeliverTime > DateTime.Now)
			{
				return;
			}

			_logger.Information("Найден подходящий для закрытия заказ {Number} при открытии смены.", deliveryOrder.Number);

			if (deliveryOrder.OrderType.OrderServiceType == Resto.Front.Api.Data.Organization.OrderServiceTypes.DeliveryByClient)
			{
				SelfDeliveryOrderHandle(pluginConfig, deliveryOrder);
			}
			else if (deliveryOrder.OrderType.OrderServiceType == Resto.Front.Api.Data.Organization.OrderServiceTypes.DeliveryByCourier)
			{
				CourierDeliveryOrderHandle(pluginConfig, deliveryOrder);
			}
		}

		private void SelfDeliveryOrderCancelHandle(IPluginConfig pluginConfig,
			IDeliveryOrder deliveryOrder)
		{
			if (deliveryOrder is null)
			{
				throw new ArgumentNullException(nameof(deliveryOrder));
			}

			// pluginConfig and this rule are dereferenced directly, so a null for either throws
			// NullReferenceException.
			if (!pluginConfig.SelfDeliverySessionCancelCloseRule.IsActive)
			{
				return;
			}

			_logger.Information("Заказ {Number} помечен как заказ для отмены.", deliveryOrder.Number);
			deliveryOrder.MarkAsAutoCancelling(_operationService, _credentials);
		}

		private void CourierDeliveryOrderCancelHandle(IPluginConfig pluginConfig,
			IDeliveryOrder deliveryOrder)
		{
			if (deliveryOrder is null)
			{
				throw new ArgumentNullException(nameof(deliveryOrder));
			}

			// Same precondition as the self-delivery variant, here on
			// DeliverySessionCancelCloseRule.
			if (!pluginConfig.DeliverySessionCancelCloseRule.IsActive)
			{
				return;
			}

			_logger.Information("Заказ {Number} помечен как заказ для отмены.", deliveryOrder.Number);
			deliveryOrder.MarkAsAutoCancelling(_operationService, _credentials);
		}

		private void CourierDeliveryOrderHandle(IPluginConfig pluginConfig,
			IDeliveryOrder deliveryOrder)
		{
			if (deliveryOrder is null)
			{
				throw new ArgumentNullException(nameof(deliveryOrder));
			}

			if (!pluginConfig.DeliverySessionCloseRule.IsActive)
			{
				return;
			}

			// This uses enum ordering, so any status above Unconfirmed counts as confirmed, and
			// this check wins over the later ones. For example, an OnWay order with
			// IsClosingConfrimedStatus on but IsClosingOnWayStatus off is still closed.
			if (deliveryOrder.DeliveryStatus > DeliveryStatus.Unconfirmed && pluginConfig.DeliverySessionCloseRule.IsClosingConfrimedStatus)
			{
				_logger.Information("Заказ {Number} помечен как закрытый так как он подтвержденный.", deliveryOrder.Number);
				deliveryOrder.MarkAsAutoClosing(_operationService, _credentials);
				return;
			}

			// Reached only when the confirmed flag is off or the order is Unconfirmed; statuses
			// other than OnWay and Delivered stay open.
			if (deliveryOrder.DeliveryStatus == DeliveryStatus.OnWay)
			{
				if (!pluginConfig.DeliverySessionCloseRule.IsClosingOnWayStatus)
				{
					return;
				}

				_logger.Information("Заказ {Number} помечен как закрытый так как заказ в пути.", deliveryOrder.Number);
				deliveryOrder.MarkAsAutoClosing(_operationService, _credentials);
			}

			else if (deliveryOrder.DeliveryStatus == DeliveryStatus.Delivered)
			{
				if (!pluginConfig.DeliverySessionCloseRule.IsClosingDeliveredStatus)
				{
					return;
				}

				_logger.Information("Заказ {Number} помечен как закрытый так как заказ доставлен.", deliveryOrder.Number);
				deliveryOrder.MarkAsAutoClosing(_operationService, _credentials);
			}
		}

		private void SelfDeliveryOrderHandle(IPluginConfig pluginConfig,
			IDeliveryOrder deliveryOrder)
		{
			if (deliveryOrder is null)
			{
				throw new ArgumentNullException(nameof(deliveryOrder));
			}

			if (!pluginConfig.SelfDeliverySessionCloseRule.IsActive)
			{
				return;
			}

			// Unconfirmed orders are never closed by this rule; with IsClosingConfrimedStatus set,
			// every other status closes here before item statuses are examined.
			if (deliveryOrder.DeliveryStatus == DeliveryStatus.Unconfirmed)
			{
				return;
			}
			else if (pluginConfig.SelfDeliverySessionCloseRule.IsClosingConfrimedStatus)
			{
				_logger.Information("Заказ {Number} помечен как закрытый так как он подтвержденный.", deliveryOrder.Number);
				deliveryOrder.MarkAsAutoClosing(_operationService, _credentials);
				return;
			}

			// True only when every item is CookingStarted; with no items, Any is false, so both
			// values become true and the cooking branch, checked first, decides.
			var isFullCookingStarted = !deliveryOrder.Items.Any(productitem => productitem.Status != OrderItemStatus.CookingStarted);

			var isFullCookingCompleted = !deliveryOrder.Items.Any(productitem => productitem.Status != OrderItemStatus.CookingCompleted);

			// Orders with mixed item statuses match neither branch and stay open.
			if (isFullCookingStarted)
			{
				if (!pluginConfig.SelfDeliverySessionCloseRule.IsClosingCookingStatus)
				{
					return;
				}

				_logger.Information("Заказ {Number} помечен как закрытый так как заказ готовится.", deliveryOrder.Number);
				deliveryOrder.MarkAsAutoClosing(_operationService, _credentials);
			}

			else if (isFullCookingCompleted)
			{
				if (!pluginConfig.SelfDeliverySessionCloseRule.IsClosingCookedStatus)
				{
					return;
				}

				_logger.Information("Заказ {Number} помечен как закрытый так как заказ приготовлен.", deliveryOrder.Number);
				deliveryOrder.MarkAsAutoClosing(_operationService, _credentials);
			}
		}
	}
}
