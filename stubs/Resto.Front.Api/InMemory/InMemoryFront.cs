// Stand-in for the iikoFront host: one in-memory terminal that is both of the host's services. It keeps delivery
// orders, their external data, users, cancel causes and plug-in menu buttons, changes orders as the host would and
// raises the host's events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.InMemory
{
    public sealed class InMemoryFront : IOperationService, INotificationService
    {
        private readonly object _sync = new object();
        private readonly List<DeliveryOrder> _orders = new List<DeliveryOrder>();
        private readonly HashSet<Guid> _inUse = new HashSet<Guid>();
        private readonly Dictionary<string, Action<IViewManager>> _pluginsMenu = new Dictionary<string, Action<IViewManager>>();
        private readonly Subject<EntityChangedEventArgs<IDeliveryOrder>> _deliveryOrderChanged = new Subject<EntityChangedEventArgs<IDeliveryOrder>>();
        private readonly Subject<Unit> _cafeSessionOpening = new Subject<Unit>();
        private readonly Terminal _terminal = new Terminal();

        public List<User> Users { get; } = new List<User>();

        public List<DeliveryCancelCause> CancelCauses { get; } = new List<DeliveryCancelCause>();

        /// <summary>
        /// The user logged in at this terminal.
        /// </summary>
        public User CurrentUser { get; set; }

        public IEnumerable<string> PluginsMenuButtons
        {
            get { lock (_sync) return _pluginsMenu.Keys.ToList(); }
        }

        /// <summary>
        /// Whether anything subscribes to the host's events.
        /// </summary>
        public bool IsWatched => _deliveryOrderChanged.HasObservers || _cafeSessionOpening.HasObservers;

        public IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged => _deliveryOrderChanged;

        public IObservable<Unit> CafeSessionOpening => _cafeSessionOpening;

        public IDeliveryOrder AddDeliveryOrder(DeliveryOrder order)
        {
            lock (_sync)
            {
                _orders.Add(order);
            }

            return Change(order.Id, _ => { });
        }

        /// <summary>
        /// Changes an order as a cashier would at this terminal.
        /// </summary>
        public IDeliveryOrder Change(Guid orderId, Action<DeliveryOrder> change)
        {
            DeliveryOrder changed;
            lock (_sync)
            {
                var order = Find(orderId);
                if (_inUse.Contains(orderId))
                {
                    throw new EntityAlreadyInUseException($"Order {order.Number} is being edited on another terminal.");
                }

                change(order);
                changed = order.Copy();
            }

            _deliveryOrderChanged.OnNext(new EntityChangedEventArgs<IDeliveryOrder>(changed));
            return changed;
        }

        /// <summary>
        /// Holds an order open for editing on another terminal, or lets it go.
        /// </summary>
        public void SetInUse(Guid orderId, bool inUse)
        {
            lock (_sync)
            {
                if (inUse)
                {
                    _inUse.Add(orderId);
                }
                else
                {
                    _inUse.Remove(orderId);
                }
            }
        }

        public void OpenCafeSession()
        {
            _cafeSessionOpening.OnNext(Unit.Default);
        }

        /// <summary>
        /// Presses a button of the plug-ins menu; a permission popup is answered with the PIN given.
        /// </summary>
        public void ClickPluginsMenuButton(string caption, string pin)
        {
            Action<IViewManager> callback;
            lock (_sync)
            {
                callback = _pluginsMenu[caption];
            }

            callback(new ViewManager(this, pin));
        }

        public IReadOnlyList<IDeliveryOrder> GetDeliveryOrders(bool includeDeleted = true)
        {
            lock (_sync)
            {
                return _orders.Where(order => includeDeleted || order.Status != OrderStatus.Deleted).Select(order => order.Copy()).ToList();
            }
        }

        public IDeliveryOrder GetDeliveryOrderById(Guid id)
        {
            lock (_sync)
            {
                return Find(id).Copy();
            }
        }

        public IOrder GetOrderById(Guid id)
        {
            return GetDeliveryOrderById(id);
        }

        public IEditSession CreateEditSession()
        {
            return new EditSession();
        }

        public ISubmittedEntities SubmitChanges(IEditSession editSession, ICredentials credentials)
        {
            foreach (var (orderId, apply) in ((EditSession)editSession).Changes)
            {
                Change(orderId, apply);
            }

            return new SubmittedEntities();
        }

        /// <summary>
        /// This stub only checks the order's status and payment sum and then sets it Closed; it
        /// ignores the credentials and isPaymentLocal, whereas iikoFront itself processes the
        /// order's payments and checks the user's rights.
        /// </summary>
        public void PayOrder(IOrder order, bool isPaymentLocal, ICredentials credentials)
        {
            Change(order.Id, stored =>
            {
                if (stored.Status != OrderStatus.New)
                {
                    throw new PaymentActionFailedException($"Order {stored.Number} is already closed.");
                }

                if (stored.ProcessedPaymentsSum < stored.ResultSum)
                {
                    throw new PaymentActionFailedException($"Payments of order {stored.Number} do not cover its sum.");
                }

                stored.Status = OrderStatus.Closed;
            });
        }

        public IUser GetCurrentUser()
        {
            return CurrentUser;
        }

        public void ChangeDeliveryCourier(bool notifyCourier, IDeliveryOrder deliveryOrder, IUser courier, ICredentials credentials)
        {
            Change(deliveryOrder.Id, stored =>
            {
                Require(stored.DeliveryStatus < DeliveryStatus.Delivered, $"Delivery {stored.Number} is over: its courier stays.");
                stored.Courier = courier;
            });
        }

        public void SendDelivery(IDeliveryOrder deliveryOrder, ICredentials credentials)
        {
            Change(deliveryOrder.Id, stored =>
            {
                Require(stored.DeliveryStatus == DeliveryStatus.Waiting && stored.Courier != null, $"Delivery {stored.Number} is not waiting for its courier.");
                stored.DeliveryStatus = DeliveryStatus.OnWay;
            });
        }

        public IReadOnlyList<IDeliveryCancelCause> GetDeliveryCancelCauses()
        {
            return CancelCauses.ToList();
        }

        public void CancelNewDelivery(IDeliveryOrder deliveryOrder, IDeliveryCancelCause cancelCause, string comment, ICredentials credentials)
        {
            Change(deliveryOrder.Id, stored =>
            {
                Require(stored.DeliveryStatus == DeliveryStatus.Unconfirmed, $"Delivery {stored.Number} is confirmed already.");
                Require(cancelCause != null, "A cancel cause is required.");
                stored.DeliveryStatus = DeliveryStatus.Cancelled;
                stored.Status = OrderStatus.Deleted;
                stored.CancelCause = cancelCause;
                stored.CancelComment = comment;
            });
        }

        public string TryGetOrderExternalDataByKey(IOrder order, string key)
        {
            lock (_sync)
            {
                return Find(order.Id).ExternalData.TryGetValue(key, out var value) ? value : null;
            }
        }

        public ICredentials AuthenticateByPin(string pin)
        {
            return new Credentials(Users.FirstOrDefault(user => user.Pin == pin) ?? throw new EntityNotFoundException("No user has this PIN."));
        }

        public ITerminal GetHostTerminal()
        {
            return _terminal;
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<IViewManager> callback)
        {
            lock (_sync)
            {
                _pluginsMenu.Add(caption, callback);
            }

            return Disposable.Create(() =>
            {
                lock (_sync)
                {
                    _pluginsMenu.Remove(caption);
                }
            });
        }

        internal static void Require(bool condition, string message)
        {
            if (!condition)
            {
                throw new ConstraintViolationException(message);
            }
        }

        private DeliveryOrder Find(Guid id)
        {
            return _orders.FirstOrDefault(order => order.Id == id) ?? throw new EntityNotFoundException($"Order {id} is not found.");
        }

        private sealed class SubmittedEntities : ISubmittedEntities
        {
        }
    }
}
