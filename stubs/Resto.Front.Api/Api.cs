// Stand-in for the host's plug-in API (Resto.Front.Api, version 8): the members that the plug-in and its SDK call, no more.
using System;
using System.Collections.Generic;
using System.Reactive;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>
    /// Operations on the terminal's data.
    /// </summary>
    public interface IOperationService
    {
        IReadOnlyList<IDeliveryOrder> GetDeliveryOrders(bool includeDeleted = true);

        IDeliveryOrder GetDeliveryOrderById(Guid id);

        IOrder GetOrderById(Guid id);

        IEditSession CreateEditSession();

        ISubmittedEntities SubmitChanges(IEditSession editSession, ICredentials credentials);

        void PayOrder(IOrder order, bool isPaymentLocal, ICredentials credentials);

        IUser GetCurrentUser();

        void ChangeDeliveryCourier(bool notifyCourier, IDeliveryOrder deliveryOrder, IUser courier, ICredentials credentials);

        void SendDelivery(IDeliveryOrder deliveryOrder, ICredentials credentials);

        IReadOnlyList<IDeliveryCancelCause> GetDeliveryCancelCauses();

        void CancelNewDelivery(IDeliveryOrder deliveryOrder, IDeliveryCancelCause cancelCause, string comment, ICredentials credentials);

        /// <returns>The data stored under the key, or null.</returns>
        string TryGetOrderExternalDataByKey(IOrder order, string key);

        ICredentials AuthenticateByPin(string pin);

        ITerminal GetHostTerminal();

        /// <returns>Removes the button when disposed.</returns>
        IDisposable AddButtonToPluginsMenu(string caption, Action<IViewManager> callback);
    }

    /// <summary>
    /// The host's events.
    /// </summary>
    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged { get; }

        IObservable<Unit> CafeSessionOpening { get; }
    }

    /// <summary>
    /// The host's services, set by the host before it creates the plug-in.
    /// </summary>
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }

        public static INotificationService Notifications { get; set; }
    }

    public sealed class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity)
        {
            Entity = entity;
        }

        public T Entity { get; }
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>
    /// The licence module that the host checks before it creates the plug-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Closed,
        Deleted
    }

    public enum OrderItemStatus
    {
        Added,
        CookingStarted,
        CookingCompleted
    }

    public interface IOrderItem
    {
        OrderItemStatus Status { get; }
    }

    public interface IPaymentItem
    {
        object AdditionalData { get; }
    }

    public interface IOrderType
    {
        OrderServiceTypes OrderServiceType { get; }
    }

    public interface IOrder
    {
        Guid Id { get; }

        int Number { get; }

        OrderStatus Status { get; }

        IReadOnlyList<IOrderItem> Items { get; }

        decimal ResultSum { get; }

        decimal ProcessedPaymentsSum { get; }

        IReadOnlyList<IPaymentItem> Payments { get; }

        DateTime OpenTime { get; }

        DateTime? CookingFinishTime { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        DeliveryStatus DeliveryStatus { get; }

        IOrderType OrderType { get; }

        DateTime ExpectedDeliverTime { get; }
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public enum DeliveryStatus
    {
        Unconfirmed,
        Waiting,
        OnWay,
        Delivered,
        Closed,
        Cancelled
    }

    public interface IDeliveryCancelCause
    {
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public enum OrderServiceTypes
    {
        Common,
        DeliveryByCourier,
        DeliveryByClient
    }

    public interface ITerminal
    {
        Guid Id { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }

    public interface IUser
    {
    }
}

namespace Resto.Front.Api.Editors
{
    /// <summary>
    /// Changes collected for <see cref="IOperationService.SubmitChanges"/>.
    /// </summary>
    public interface IEditSession
    {
        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order);

        void SetDeliveryDelivered(IDeliveryOrder deliveryOrder);

        void ChangeDeliveryActualDeliverTime(DateTime actualDeliverTime, IDeliveryOrder deliveryOrder);

        void SetDeliveryCloseTime(DateTime closeTime, IDeliveryOrder deliveryOrder);
    }

    public interface ISubmittedEntities
    {
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class EntityAlreadyInUseException : Exception
    {
        public EntityAlreadyInUseException(string message) : base(message) { }
    }

    public class EntityModifiedException : Exception
    {
        public EntityModifiedException(string message) : base(message) { }
    }

    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message) { }
    }

    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message) { }
    }

    public class ConstraintViolationException : Exception
    {
        public ConstraintViolationException(string message) : base(message) { }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <returns>The credentials of a user who holds the permission, or null.</returns>
        ICredentials ShowCheckPermissionPopup(string permissionCode);
    }
}
