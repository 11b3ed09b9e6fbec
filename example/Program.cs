// The start: does the host's part and no more. An in-memory front with a few delivery orders; its loader is asked to
// start the plug-in's Plugin.EntryPoint; what the loader answers is printed.
using System;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.InMemory;

namespace Example
{
    internal static class Program
    {
        private static void Main()
        {
            var front = new InMemoryFront();
            front.Users.Add(new User { Name = "Cashier", Pin = "1000" });
            front.CurrentUser = front.Users[0];
            front.AddDeliveryOrder(new DeliveryOrder
            {
                Number = 1,
                OrderType = new OrderType(OrderServiceTypes.DeliveryByCourier),
                DeliveryStatus = DeliveryStatus.OnWay,
                ResultSum = 700,
                Payments = new[] { new PaymentItem { Sum = 700 } }
            });
            front.AddDeliveryOrder(new DeliveryOrder
            {
                Number = 2,
                OrderType = new OrderType(OrderServiceTypes.DeliveryByClient),
                DeliveryStatus = DeliveryStatus.Waiting,
                ResultSum = 350
            });

            Console.WriteLine(new PluginLoader(front).Load(typeof(Plugin.EntryPoint)));
        }
    }
}
