/*
 * Checks My Orders and order tracking against orders placed straight through the service for a new
 * client. Place posts a header and a single line, and returns the new order ID that the screens
 * show as ORD-<id>.
 */
using Xunit;

namespace CalneLor.Tests
{
    [Collection("phone")]
    public class OrderTests
    {
        readonly Service service;
        public OrderTests(Service service) { this.service = service; }

        /// <summary>
        /// Order type 2 is expected to show as Pickup, type 1 with its fee; the header amount is
        /// the price passed in.
        /// </summary>
        long Place(long client, int type, decimal fees, long item, int qty, decimal price) =>
            service.Post<long>("Add_ClientOrder", new
            {
                OderHObj = new { ClientID = client, OrderType = type, OrderAmount = price, OrderFees = fees },
                OderDObj = new[] { new { OrderDID = 1, ItemID = item, Qty = qty, ItemPrice = price } }
            });

        [Fact]
        public void MyOrdersListsThePlacedOrdersEachExpandingToItsLinesWithPickupInPlaceOfAFee()
        {
            using var phone = service.SignedIn(out var client);
            var pickup = Place(client, 2, 0, 101, 1, 4.5m);
            var delivery = Place(client, 1, 1.25m, 301, 2, 3m);
            phone.Do("menu");
            var screen = phone.Do("tap My Orders");
            Assert.Contains($"ID : ORD-{pickup}", screen);
            Assert.Contains($"ID : ORD-{delivery}", screen);
            Assert.Contains("\"Pickup\"", screen);
            // The delivery order shows 4.25 JOD: its amount of 3 plus the 1.25 fee.
            Assert.Contains("\"4.25  JOD\"", screen);
            Assert.DoesNotContain("2x Lemon Mint", screen);
            // Tapping one ic_hide expands only one order, so the delivery's line shows while the
            // pickup's burger line stays hidden.
            screen = phone.Do("tap ic_hide");
            Assert.Contains("\"2x Lemon Mint\"", screen);
            Assert.DoesNotContain("1x Classic Burger", screen);
        }

        [Fact]
        public void TrackingShowsTheOrdersInProgressTheFirstSelectedWithStagesNotReachedPending()
        {
            using var phone = service.SignedIn(out var client);
            // The track button is absent while the client has no orders in progress.
            Assert.DoesNotContain("Track Your Order", phone.Screen);
            var first = Place(client, 2, 0, 101, 1, 4.5m);
            var second = Place(client, 2, 0, 301, 1, 1.5m);
            // Going to the cart and back returns to home after the orders exist, where the track
            // button is expected.
            phone.Do("tap cart");
            phone.Do("back");
            var screen = phone.Do("tap Track Your Order");
            var popup = screen.Substring(screen.IndexOf("-- popup --"));
            Assert.Contains($"ORD-{second}\"", popup);
            var selected = popup.IndexOf("---- (selected)");
            // The selection marker falls between the second order's ID and the first's, so the
            // first order listed, the second placed, is the selected one.
            Assert.InRange(selected, popup.IndexOf($"ORD-{second}\""), popup.IndexOf($"ORD-{first}\""));
            Assert.Matches("\"Received\"\\s+\\d+\\s+\"at ", popup);
            // Stages the order has not reached are shown at 50% opacity.
            Assert.Contains("\"Preparing\" (50% opacity)", popup);
            Assert.Contains("\"Pendng\" (50% opacity)", popup);
        }
    }
}
