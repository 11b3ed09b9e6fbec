// Stand-in for the iikoFront host: the in-memory front's orders, users and the rest of its state.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.InMemory
{
    public sealed class DeliveryOrder : IDeliveryOrder
    {
        public Guid Id { get; } = Guid.NewGuid();

        public int Number { get; set; }

        public OrderStatus Status { get; set; }

        public DeliveryStatus DeliveryStatus { get; set; }

        public IOrderType OrderType { get; set; }

        public IReadOnlyList<IOrderItem> Items { get; set; } = new IOrderItem[0];

        public decimal ResultSum { get; set; }

        public IReadOnlyList<IPaymentItem> Payments { get; set; } = new IPaymentItem[0];

        public decimal ProcessedPaymentsSum => Payments.OfType<PaymentItem>().Sum(payment => payment.Sum);

        public DateTime OpenTime { get; set; } = DateTime.Now;

        public DateTime ExpectedDeliverTime { get; set; }

        public DateTime? CookingFinishTime { get; set; }

        public IUser Courier { get; set; }

        public DateTime? ActualDeliverTime { get; set; }

        public DateTime? CloseTime { get; set; }

        public IDeliveryCancelCause CancelCause { get; set; }

        public string CancelComment { get; set; }

        internal Dictionary<string, string> ExternalData { get; } = new Dictionary<string, string>();

        internal DeliveryOrder Copy()
        {
            return (DeliveryOrder)MemberwiseClone();
        }
    }

    public sealed class OrderType : IOrderType
    {
        public OrderType(OrderServiceTypes orderServiceType)
        {
            OrderServiceType = orderServiceType;
        }

        public OrderServiceTypes OrderServiceType { get; }
    }

    public sealed class OrderItem : IOrderItem
    {
        public OrderItemStatus Status { get; set; }
    }

    public sealed class PaymentItem : IPaymentItem
    {
        public decimal Sum { get; set; }

        public object AdditionalData { get; set; }
    }

    public sealed class DeliveryCancelCause : IDeliveryCancelCause
    {
        public string Name { get; set; }
    }

    public sealed class User : IUser
    {
        public string Name { get; set; }

        public string Pin { get; set; }

        public ISet<string> Permissions { get; } = new HashSet<string>();
    }

    public sealed class Credentials : ICredentials
    {
        public Credentials(User user)
        {
            User = user;
        }

        public User User { get; }
    }

    internal sealed class Terminal : ITerminal
    {
        public Guid Id { get; } = Guid.NewGuid();
    }

    /// <summary>
    /// The changes of an edit session, applied to the orders in turn when it is submitted.
    /// </summary>
    internal sealed class EditSession : IEditSession
    {
        public List<(Guid OrderId, Action<DeliveryOrder> Apply)> Changes { get; } = new List<(Guid, Action<DeliveryOrder>)>();

        public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order)
        {
            Changes.Add((order.Id, stored => stored.ExternalData[key] = value));
        }

        public void SetDeliveryDelivered(IDeliveryOrder deliveryOrder)
        {
            Changes.Add((deliveryOrder.Id, stored =>
            {
                InMemoryFront.Require(stored.DeliveryStatus == DeliveryStatus.OnWay, $"Delivery {stored.Number} is not on its way.");
                stored.DeliveryStatus = DeliveryStatus.Delivered;
            }));
        }

        public void ChangeDeliveryActualDeliverTime(DateTime actualDeliverTime, IDeliveryOrder deliveryOrder)
        {
            Changes.Add((deliveryOrder.Id, stored => stored.ActualDeliverTime = actualDeliverTime));
        }

        public void SetDeliveryCloseTime(DateTime closeTime, IDeliveryOrder deliveryOrder)
        {
            Changes.Add((deliveryOrder.Id, stored =>
            {
                InMemoryFront.Require(stored.OrderType.OrderServiceType != OrderServiceTypes.DeliveryByCourier || stored.DeliveryStatus == DeliveryStatus.Delivered,
                    $"Delivery {stored.Number} is not delivered yet.");
                stored.CloseTime = closeTime;
                stored.DeliveryStatus = DeliveryStatus.Closed;
            }));
        }
    }

    /// <summary>
    /// The permission popup: the user who enters the PIN given is checked.
    /// </summary>
    public sealed class ViewManager : IViewManager
    {
        private readonly InMemoryFront _front;
        private readonly string _pin;

        public ViewManager(InMemoryFront front, string pin)
        {
            _front = front;
            _pin = pin;
        }

        public ICredentials ShowCheckPermissionPopup(string permissionCode)
        {
            var user = _front.Users.FirstOrDefault(item => item.Pin == _pin && item.Permissions.Contains(permissionCode));
            return user == null ? null : new Credentials(user);
        }
    }
}
