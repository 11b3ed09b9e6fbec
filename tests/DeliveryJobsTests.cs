/*
 * Tests the plug-in's delivery jobs against an in-memory front. Order changes and cafe session
 * openings make the plug-in mark orders for auto-closing or auto-cancelling, and each worker's
 * Elapsed either marks orders by time or closes and cancels the marked ones. Each test builds a
 * TestTerminal, saves the rules it needs with Configure and adds orders with AddOrder. It then
 * reads the marks back through the front with CheckAutoClosing and CheckAutoCancelling, or reads
 * the orders' state with Current. Elapsed is called directly, so a test runs one pass of a worker.
 */
using System;
using System.Reactive.Linq;
using Plugin.App.Extensions.Order;
using Plugin.App.Workers;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.InMemory;
using Xunit;

namespace Plugin.Tests
{
    public class DeliveryJobsTests
    {
        /// <summary>
        /// Shorthands for the two order types AddOrder takes: a courier delivery and a pick-up by
        /// the client.
        /// </summary>
        private const OrderServiceTypes Courier = OrderServiceTypes.DeliveryByCourier;
        private const OrderServiceTypes PickUp = OrderServiceTypes.DeliveryByClient;

        [Fact]
        public void OrderChange_MarksAPaidCourierOrderGoingOnWayAndAPickUpOrderOnceAllCooked()
        {
            using (var terminal = new TestTerminal())
            {
                // The rules are saved before any order is added, so the plug-in already has them
                // when each AddOrder raises its first change.
                terminal.Configure(config =>
                {
                    config.DeliveryStatusCloseRule.IsActive = true;
                    config.DeliveryStatusCloseRule.IsClosingOnWayStatus = true;
                    config.SelfDeliveryStatusCloseRule.IsActive = true;
                    config.SelfDeliveryStatusCloseRule.IsClosingCookedStatus = true;
                });
                var courier = terminal.AddOrder(Courier, DeliveryStatus.Waiting);
                var pickUp = terminal.AddOrder(PickUp, DeliveryStatus.Waiting, OrderItemStatus.CookingStarted);
                Assert.False(courier.CheckAutoClosing(terminal.Front));
                Assert.False(pickUp.CheckAutoClosing(terminal.Front));

                // Each Change raises DeliveryOrderChanged. The courier order is now on its way and
                // the pick-up order's only item is cooked, so both meet their rule, and AddOrder
                // has left both paid.
                terminal.Front.Change(courier.Id, order => order.DeliveryStatus = DeliveryStatus.OnWay);
                terminal.Front.Change(pickUp.Id, order => order.Items = new[] { new OrderItem { Status = OrderItemStatus.CookingCompleted } });

                Assert.True(courier.CheckAutoClosing(terminal.Front));
                Assert.True(pickUp.CheckAutoClosing(terminal.Front));
            }
        }

        [Fact]
        public void OrderChange_LeavesUnpaidOrdersAndOrdersWhoseRuleIsOff()
        {
            using (var terminal = new TestTerminal())
            {
                terminal.Configure(config =>
                {
                    config.DeliveryStatusCloseRule.IsActive = true;
                    config.DeliveryStatusCloseRule.IsClosingOnWayStatus = true;
                });

                // Each order misses one condition. The first is on its way but has no payments.
                // The second is delivered while only the on-way status is set to close. The
                // pick-up order is cooked while no self-delivery rule is on.
                var unpaid = terminal.AddOrder(Courier, DeliveryStatus.OnWay, paid: false);
                var delivered = terminal.AddOrder(Courier, DeliveryStatus.Delivered);
                var cooked = terminal.AddOrder(PickUp, DeliveryStatus.Waiting, OrderItemStatus.CookingCompleted);

                Assert.False(unpaid.CheckAutoClosing(terminal.Front));
                Assert.False(delivered.CheckAutoClosing(terminal.Front));
                Assert.False(cooked.CheckAutoClosing(terminal.Front));
            }
        }

        [Fact]
        public void CafeSessionOpening_MarksByTheSessionRules_LeavesLaterOrders_MarksUnconfirmedOnesForCancelling()
        {
            using (var terminal = new TestTerminal())
            {
                // Only session rules are switched on here; every other rule keeps its default,
                // which SettingsTests shows is off.
                terminal.Configure(config =>
                {
                    config.DeliverySessionCloseRule.IsActive = true;
                    config.DeliverySessionCloseRule.IsClosingDeliveredStatus = true;
                    config.SelfDeliverySessionCloseRule.IsActive = true;
                    config.SelfDeliverySessionCloseRule.IsClosingConfrimedStatus = true;
                    config.DeliverySessionCancelCloseRule.IsActive = true;
                });
                var delivered = terminal.AddOrder(Courier, DeliveryStatus.Delivered);
                var confirmed = terminal.AddOrder(PickUp, DeliveryStatus.Waiting);
                var later = terminal.AddOrder(Courier, DeliveryStatus.Delivered);
                // AddOrder sets every order's expected delivery time five minutes back. This one
                // is moved an hour ahead, so it must stay unmarked at the session's opening even
                // though it is delivered.
                terminal.Front.Change(later.Id, order => order.ExpectedDeliverTime = DateTime.Now.AddHours(1));
                var unconfirmed = terminal.AddOrder(Courier, DeliveryStatus.Unconfirmed, paid: false);
                var unconfirmedLongAgo = terminal.AddOrder(Courier, DeliveryStatus.Unconfirmed, paid: false);
                // Of the two unconfirmed orders, only the one opened now is marked for cancelling;
                // the one given an open time two days back is left.
                terminal.Front.Change(unconfirmedLongAgo.Id, order => order.OpenTime = DateTime.Now.AddDays(-2));

                // The one session opening raises CafeSessionOpening, and all the asserts below
                // read marks set in response to it.
                terminal.Front.OpenCafeSession();

                Assert.True(delivered.CheckAutoClosing(terminal.Front));
                Assert.True(confirmed.CheckAutoClosing(terminal.Front));
                Assert.False(later.CheckAutoClosing(terminal.Front));
                Assert.True(unconfirmed.CheckAutoCancelling(terminal.Front));
                Assert.False(unconfirmedLongAgo.CheckAutoCancelling(terminal.Front));
            }
        }

        [Fact]
        public void TimeChangeWorker_MarksOrdersCookedLongerAgoThanTheDuration()
        {
            using (var terminal = new TestTerminal())
            {
                terminal.Configure(config =>
                {
                    config.DeliveryDurationCloseRule.IsActive = true;
                    config.DeliveryDurationCloseRule.Time = TimeSpan.FromMinutes(30);
                });
                // With a 30-minute duration, the order whose cooking finished an hour ago is past
                // it, while the one finished five minutes ago is not.
                var cookedLongAgo = terminal.AddOrder(Courier, DeliveryStatus.OnWay, OrderItemStatus.CookingCompleted);
                terminal.Front.Change(cookedLongAgo.Id, order => order.CookingFinishTime = DateTime.Now.AddHours(-1));
                var fresh = terminal.AddOrder(Courier, DeliveryStatus.OnWay, OrderItemStatus.CookingCompleted);
                terminal.Front.Change(fresh.Id, order => order.CookingFinishTime = DateTime.Now.AddMinutes(-5));

                terminal.Resolve<TimeChangeWorker>().Elapsed();

                Assert.True(cookedLongAgo.CheckAutoClosing(terminal.Front));
                Assert.False(fresh.CheckAutoClosing(terminal.Front));
            }
        }

        [Fact]
        public void TimeChangeWorker_AtTheRuleTimeMarksOrdersByStatus()
        {
            using (var terminal = new TestTerminal())
            {
                var onWay = terminal.AddOrder(Courier, DeliveryStatus.OnWay);
                var waiting = terminal.AddOrder(Courier, DeliveryStatus.Waiting);
                // The orders are added while every rule is still off, so any mark seen below comes
                // from Elapsed. The rule time is the current time of day, so the run just after
                // finds it reached.
                terminal.Configure(config =>
                {
                    config.DeliveryTimeCloseRule.IsActive = true;
                    config.DeliveryTimeCloseRule.IsClosingOnWayStatus = true;
                    config.DeliveryTimeCloseRule.Time = DateTime.Now.TimeOfDay;
                });

                terminal.Resolve<TimeChangeWorker>().Elapsed();

                Assert.True(onWay.CheckAutoClosing(terminal.Front));
                // The waiting order is left because this rule closes only the on-way status.
                Assert.False(waiting.CheckAutoClosing(terminal.Front));
            }
        }

        [Fact]
        public void DeliveryCloseWorker_ClosesMarkedCourierAndPickUpOrders()
        {
            using (var terminal = new TestTerminal())
            {
                var courier = terminal.AddOrder(Courier, DeliveryStatus.Waiting);
                var pickUp = terminal.AddOrder(PickUp, DeliveryStatus.Waiting, OrderItemStatus.CookingCompleted);
                // The orders are marked directly, with the credentials resolved from the plug-in's
                // container, so no rule needs to be on.
                courier.MarkAsAutoClosing(terminal.Front, terminal.Resolve<ICredentials>());
                pickUp.MarkAsAutoClosing(terminal.Front, terminal.Resolve<ICredentials>());

                terminal.Resolve<DeliveryCloseWorker>().Elapsed();

                // The courier order was waiting with no courier. Closing it sets the terminal's
                // current user as its courier, sets its actual delivery and close times, and sets
                // both of its statuses to Closed. Current reads each order anew by id for these
                // asserts.
                var closed = terminal.Current(courier);
                Assert.Equal(OrderStatus.Closed, closed.Status);
                Assert.Same(terminal.Front.CurrentUser, closed.Courier);
                Assert.NotNull(closed.ActualDeliverTime);
                Assert.Equal(DeliveryStatus.Closed, closed.DeliveryStatus);
                Assert.NotNull(closed.CloseTime);
                Assert.Equal(OrderStatus.Closed, terminal.Current(pickUp).Status);
            }
        }

        [Fact]
        public void DeliveryCloseWorker_GoesOnPastAnOrderClosedMeanwhile_AndLeavesAnOrderInUseForTheNextRun()
        {
            using (var terminal = new TestTerminal())
            {
                var first = terminal.AddOrder(Courier, DeliveryStatus.OnWay);
                var closedMeanwhile = terminal.AddOrder(Courier, DeliveryStatus.OnWay);
                var last = terminal.AddOrder(Courier, DeliveryStatus.OnWay);
                var inUse = terminal.AddOrder(Courier, DeliveryStatus.OnWay);
                // All four orders are marked first. The scenario needs the worker to reach the
                // first order before closedMeanwhile, and the front lists orders in the order they
                // were added.
                foreach (var order in new[] { first, closedMeanwhile, last, inUse })
                {
                    order.MarkAsAutoClosing(terminal.Front, terminal.Resolve<ICredentials>());
                }

                // While inUse is held, every Change of it throws EntityAlreadyInUseException until
                // SetInUse releases it.
                terminal.Front.SetInUse(inUse.Id, true);
                // Another terminal closes an order as soon as the worker has paid the first one.
                terminal.Front.DeliveryOrderChanged
                    .FirstAsync(change => change.Entity.Id == first.Id && change.Entity.Status == OrderStatus.Closed)
                    .Subscribe(_ => terminal.Front.Change(closedMeanwhile.Id, order => order.Status = OrderStatus.Closed));
                // FirstAsync passes on only the first matching change, so closedMeanwhile is
                // closed exactly once, during the worker's run, and its own change event does not
                // trigger the handler again.
                var worker = terminal.Resolve<DeliveryCloseWorker>();

                worker.Elapsed();

                // closedMeanwhile was closed without its delivery status changing, so it stays
                // OnWay. The worker still goes on to close the last order and leaves inUse new.
                Assert.Equal(DeliveryStatus.Closed, terminal.Current(first).DeliveryStatus);
                Assert.Equal(DeliveryStatus.OnWay, terminal.Current(closedMeanwhile).DeliveryStatus);
                Assert.Equal(DeliveryStatus.Closed, terminal.Current(last).DeliveryStatus);
                Assert.Equal(OrderStatus.New, terminal.Current(inUse).Status);

                // Once released, inUse is closed on the next run, so its mark outlived the failed
                // attempt.
                terminal.Front.SetInUse(inUse.Id, false);
                worker.Elapsed();

                Assert.Equal(DeliveryStatus.Closed, terminal.Current(inUse).DeliveryStatus);
            }
        }

        [Fact]
        public void DeliveryCancelWorker_CancelsAnUnconfirmedOrderMarkedForCancelling()
        {
            using (var terminal = new TestTerminal())
            {
                terminal.Configure(config => config.DeliverySessionCancelCloseRule.IsActive = true);
                var unconfirmed = terminal.AddOrder(Courier, DeliveryStatus.Unconfirmed, paid: false);
                // Opening the session marks the unconfirmed order under the session cancel rule.
                // The worker then cancels it with the one cancel cause the TestTerminal front has,
                // plus a fixed comment.
                terminal.Front.OpenCafeSession();

                terminal.Resolve<DeliveryCancelWorker>().Elapsed();

                var cancelled = terminal.Current(unconfirmed);
                Assert.Equal(DeliveryStatus.Cancelled, cancelled.DeliveryStatus);
                Assert.Equal(OrderStatus.Deleted, cancelled.Status);
                Assert.Equal("Отказ клиента", cancelled.CancelCause.Name);
                Assert.Equal("Отменён автоматически", cancelled.CancelComment);
            }
        }

        [Fact]
        public void TrySetExternalData_GivesUpWhileTheOrderStaysInUse()
        {
            using (var terminal = new TestTerminal())
            {
                var order = terminal.AddOrder(Courier, DeliveryStatus.OnWay);
                terminal.Front.SetInUse(order.Id, true);

                // MarkAsAutoClosing gives false rather than throwing when the front refuses the
                // edit, and no mark is left behind.
                Assert.False(order.MarkAsAutoClosing(terminal.Front, terminal.Resolve<ICredentials>()));
                Assert.False(order.CheckAutoClosing(terminal.Front));
            }
        }
    }
}
