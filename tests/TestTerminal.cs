/*
 * Gives each test a fresh front and a plug-in started on it, with helpers to resolve the plug-in's
 * services, save rules, add delivery orders and read them back. The plug-in reaches the front
 * through the static PluginContext, so the assembly attribute turns off parallel test runs.
 */
using System;
using Autofac;
using Plugin.App.Models.Config;
using Plugin.App.Services;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.InMemory;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
    /// <summary>
    /// The host's part, behind its licence check: an in-memory front with the plug-in's user, and the plug-in created
    /// on it as the host creates it.
    /// </summary>
    internal sealed class TestTerminal : IDisposable
    {
        public const string AdminPin = "9000";
        public const string CashierPin = "1000";
        private int _number;

        /// <summary>
        /// PluginContext is set before EntryPoint is created, as PluginLoader does after its
        /// licence check, so the plug-in finds the front when it starts.
        /// </summary>
        public TestTerminal(InMemoryFront front = null)
        {
            Front = front ?? NewFront();
            PluginContext.Operations = Front;
            PluginContext.Notifications = Front;
            Plugin = new EntryPoint();
        }

        public InMemoryFront Front { get; }

        public EntryPoint Plugin { get; }

        public RemoteConfigurationService<PluginConfig> Configuration => Resolve<RemoteConfigurationService<PluginConfig>>();

        public T Resolve<T>()
        {
            return Plugin.Container.Resolve<T>();
        }

        public void Configure(Action<PluginConfig> change)
        {
            var config = Configuration.Get();
            change(config);
            Configuration.Save(config);
        }

        /// <summary>
        /// Each order gets the next number and a ResultSum of 500, covered by its one payment of
        /// 500 unless paid is false. Its expected delivery time is set five minutes back.
        /// </summary>
        public IDeliveryOrder AddOrder(OrderServiceTypes type, DeliveryStatus status, OrderItemStatus items = OrderItemStatus.Added, bool paid = true)
        {
            return Front.AddDeliveryOrder(new DeliveryOrder
            {
                Number = ++_number,
                OrderType = new OrderType(type),
                DeliveryStatus = status,
                Items = new[] { new OrderItem { Status = items } },
                ResultSum = 500,
                Payments = paid ? new[] { new PaymentItem { Sum = 500 } } : new PaymentItem[0],
                ExpectedDeliverTime = DateTime.Now.AddMinutes(-5)
            });
        }

        public DeliveryOrder Current(IDeliveryOrder order)
        {
            return (DeliveryOrder)Front.GetDeliveryOrderById(order.Id);
        }

        public void Dispose()
        {
            Plugin.Dispose();
        }

        private static InMemoryFront NewFront()
        {
            var front = new InMemoryFront();
            // The first user has the PIN from the plug-in's GeneralConstantsService;
            // AuthenticateByPin throws for any PIN that no user has.
            front.Users.Add(new User { Name = "BraraTro", Pin = new GeneralConstantsService().BraratroUserPin });
            front.Users.Add(new User { Name = "Cashier", Pin = CashierPin });
            front.Users.Add(new User { Name = "Admin", Pin = AdminPin, Permissions = { "B_ADM" } });
            // The cashier is the current user, and the close worker makes this user the courier of
            // any courier order that has none.
            front.CurrentUser = front.Users[1];
            front.CancelCauses.Add(new DeliveryCancelCause { Name = "Отказ клиента" });
            return front;
        }
    }
}
