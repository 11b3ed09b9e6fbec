/*
 * Closes a delivery order outright, with no rule checks, by choosing the extension method that
 * fits its service type. CloseOrder is the single entry point: self-delivery orders
 * (DeliveryByClient) go to CloseAsSelfDelivery, which also receives the logger, and courier orders
 * (DeliveryByCourier) go to CloseAsCourierDelivery. The operation service and credentials are
 * injected once and reused for every call.
 */
using Plugin.App.Extensions;
using Plugin.App.Interface;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Serilog;

namespace Plugin.App.Services.BraratroFront
{
	public class DeliveryCloseService : IDeliveryCloseService
	{
		private readonly IOperationService _operationService;
		private readonly ICredentials _credentials;
		private readonly ILogger _logger;

		public DeliveryCloseService(IOperationService operationService,
			ICredentials credentials,
			ILogger logger)
		{
			_operationService = operationService;
			_credentials = credentials;
			_logger = logger;
		}

		/// <summary>
		/// Only the two delivery service types are closed and any other type is ignored; a null
		/// order throws when OrderType is read.
		/// </summary>
		public void CloseOrder(IDeliveryOrder deliveryOrder)
		{
			if (deliveryOrder.OrderType.OrderServiceType == Resto.Front.Api.Data.Organization.OrderServiceTypes.DeliveryByClient)
			{
				CloseSelfDeliveryOrder(deliveryOrder);
			}
			else if (deliveryOrder.OrderType.OrderServiceType == Resto.Front.Api.Data.Organization.OrderServiceTypes.DeliveryByCourier)
			{
				CloseCourierDeliveryOrder(deliveryOrder);
			}
		}

		private void CloseCourierDeliveryOrder(IDeliveryOrder deliveryOrder)
		{
			deliveryOrder.CloseAsCourierDelivery(_operationService, _credentials);
		}

		private void CloseSelfDeliveryOrder(IDeliveryOrder deliveryOrder)
		{
			deliveryOrder.CloseAsSelfDelivery(_operationService, _credentials, _logger);
		}
	}
}
