/*
 * Runs checkout from cart to placed order and checks the outcome both on screen and through the
 * service API. Orders lists a client's orders, and AddAddress stores a default address directly.
 * The tests cover delivery to a new address, pickup hours and a rush-hour notice, promo and
 * voucher arithmetic, a zero total that skips card payment, and a card page that places the order
 * only once the gateway marks it paid. Environment variables and the last opened store's rush
 * hours are changed only inside try blocks and reset in finally.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CalneLor.Tests
{
    [Collection("phone")]
    public class CheckoutTests
    {
        readonly Service service;
        public CheckoutTests(Service service) { this.service = service; }

        /// <summary>Adds a dish from home with the options tapped, then opens the cart.</summary>
        static void Order(PhoneHost phone, string dish, params string[] options)
        {
            phone.Do("tap " + dish);
            foreach (var option in options) phone.Do("tap " + option);
            phone.Do("tap Add To Cart");
            phone.Do("tap cart");
        }

        /// <summary>
        /// Reads orders straight from the service, so assertions see what was placed rather than
        /// what the screens show.
        /// </summary>
        JArray Orders(long client) => service.Get<JArray>($"Get_Order_ClientID/{client}");

        /// <summary>
        /// IsDefault is true, and checkout opens with this address already selected.
        /// </summary>
        void AddAddress(long client, int area, string name, string street) =>
            service.Post<long>("ADD_Client_Address", new { ClientID = client, AddressID = area, AddressName = name, Street = street, Building = "5", ContactName = "Rana", Phone1 = "0790000000", IsDefault = true });

        [Fact]
        public void DeliveryToAnAddedOrChosenAddressIsPlacedByCashAndTheCompletePageGoesHome()
        {
            using var phone = service.SignedIn(out var client);
            AddAddress(client, 1, "Office", "Zahran St");
            Order(phone, "Classic Burger", "Regular");
            var screen = phone.Do("tap Checkout");
            Assert.Contains("\"Abdoun - Zahran St - 5\"", screen);
            Assert.Contains("\"5.50  JOD\"", screen);
            Assert.DoesNotContain("time 00:00", screen);

            phone.Do("tap Abdoun - Zahran St - 5");
            // Without a location, adding an address stops at an alert; setting CALNELOR_LOCATION
            // lets the map page open, and the variable is cleared right after.
            Assert.Contains("ALERT Olive Grove Kitchen: Kindly Enable Location on your device. [OK]", phone.Do("tap Add New Address"));
            phone.Do("answer OK");
            Environment.SetEnvironmentVariable("CALNELOR_LOCATION", "31.95,35.91");
            try { Assert.Contains("< New address", phone.Do("tap Add Address")); }
            finally { Environment.SetEnvironmentVariable("CALNELOR_LOCATION", null); }
            // Save checks the fields in a fixed order (area, street, building, then location
            // name), and each missing field gets its own alert.
            Assert.Contains("ALERT Northside Eatery: Select Area [OK]", phone.Do("tap Save address"));
            phone.Do("answer OK");
            phone.Do("tap Select Area");
            // Searching "am" filters the area list, which drops Abdoun.
            screen = phone.Do("type Search ...=am");
            Assert.DoesNotContain("Abdoun", screen);
            phone.Do("tap Jabal Amman");
            Assert.Contains("ALERT Northside Eatery: Enter street [OK]", phone.Do("tap Save address"));
            phone.Do("answer OK");
            phone.Do("type Eg. 'A street' '55 street'=Rainbow St");
            Assert.Contains("ALERT Northside Eatery: Enter bulding [OK]", phone.Do("tap Save address"));
            phone.Do("answer OK");
            phone.Do("type Eg. '64B' '55'=12");
            Assert.Contains("ALERT Northside Eatery: Enter Delivey Locaation Name [OK]", phone.Do("tap Save address"));
            phone.Do("answer OK");
            phone.Do("type Eg. 'Home' 'Work'=Home");
            screen = phone.Do("tap Save address");
            Assert.Contains("\"Jabal Amman - Rainbow St - 12\"", screen);
            // The total moves from 5.50 to 5.75 only because the area changes; the first location
            // figure, 31.95, is stored in Gps_Y.
            Assert.Contains("\"5.75  JOD\"", screen);
            var added = service.Get<JArray>($"Get_Client_Address/{client}").Single(a => (string)a["AddressName"] == "Home");
            Assert.Equal("31.95", (string)added["Gps_Y"]);

            phone.Do("tap Jabal Amman - Rainbow St - 12");
            Assert.Contains("\"Abdoun - Zahran St - 5\"", phone.Do("tap Office"));
            phone.Do("check Later");
            phone.Do("pick time=12:00");
            // Place Order needs a payment method even with an address and a later time chosen;
            // paying cash places the order with the Abdoun address's fee of 1 and empties the
            // cart.
            Assert.Contains("Select Payment Method [OK]", phone.Do("tap Place Order"));
            phone.Do("answer OK");
            phone.Do("check Cash on delivery");
            Assert.Contains("Order Success", phone.Do("tap Place Order"));
            var order = Orders(client).Single();
            Assert.Equal(1m, (decimal)order["OrderFees"]);
            Assert.Empty((ICollection)phone.Read("CalneLor.Utils", "OderDObj"));
            screen = phone.Do("tap Go To Home");
            Assert.Contains("Hello Rana", screen);
            Assert.Contains("Track Your Order", screen);
        }

        [Fact]
        public void PickupNeedsABranchIsRefusedOutsideHoursThatCrossMidnightAndTellsOfARushHour()
        {
            using var phone = service.SignedIn(out var client);
            Order(phone, "Lemon Mint");
            phone.Do("tap Checkout");
            phone.Do("check Pick Up");
            Assert.Contains("ALERT Olive Grove Kitchen: Select Branch [OK]", phone.Do("tap Place Order"));
            phone.Do("answer OK");
            phone.Do("pick Branches=Sweifieh");
            phone.Do("check Credit Card on delivery");
            phone.Do("check Later");
            // Sweifieh opens 06:00 PM and closes 02:00 AM, so 10:00 is before opening and 02:30 is
            // after the close past midnight; 01:00 is then accepted.
            foreach (var outside in new[] { "10:00", "02:30" })
            {
                phone.Do("pick time=" + outside);
                Assert.Contains("Sorry, we can’t take your order", phone.Do("tap Place Order"));
                phone.Do("answer OK");
            }
            phone.Do("pick time=01:00");
            // A rush hour on the last opened store makes Place Order show its message first, and
            // the order is placed only after OK; the list is cleared in finally.
            var rushHours = CalneLor.Server.Store.Open[^1].Data.RushHours;
            rushHours.Add(new CalneLor.Server.RushHour("ضغط", "Busy hour: your order may take longer"));
            try { Assert.Contains("ALERT Olive Grove Kitchen: Busy hour: your order may take longer [OK]", phone.Do("tap Place Order")); }
            finally { rushHours.Clear(); }
            Assert.Contains("Order Success", phone.Do("answer OK"));
            var order = Orders(client).Single();
            // Pickup is stored as order type 2, with the drink's 1.50 as the amount.
            Assert.Equal(2, (int)order["OrderType"]);
            Assert.Equal(1.5m, (decimal)order["OrderAmount"]);
        }

        [Fact]
        public void TotalsTakeEachPromoTypeLetAVoucherReplaceItGiveFreeDeliveryAfterDiscountsAndFloorBeforeTheFee()
        {
            using var phone = service.SignedIn(out var client);
            AddAddress(client, 2, "Home", "Rainbow St");
            // A prior order of 10 and voucher 1 are given to the client through the service, so
            // Select Voucher later offers "10% off".
            service.Post<long>("Add_ClientOrder", new { OderHObj = new { ClientID = client, OrderAmount = 10m } });
            service.Post<long>("Add_Voucher_client", new { VoucherID = 1, ClientID = client });
            Order(phone, "Lemon Mint");
            phone.Do("tap Checkout");
            // An empty code raises no alert; the total is Lemon Mint's 1.50 plus the area's 1.25
            // fee, which gives 2.75.
            var screen = phone.Do("tap Submit");
            Assert.DoesNotContain("ALERT", screen);
            Assert.Contains("\"2.75  JOD\"", screen);
            phone.Do("type Promo Code=#2");
            Assert.Contains("Enter valid promo code", phone.Do("tap Submit"));
            phone.Do("answer OK");
            phone.Do("type Promo Code=NOPE");
            Assert.Contains("Wrong promo code", phone.Do("tap Submit"));
            phone.Do("answer OK");
            phone.Do("type Promo Code=MINUS2");
            screen = phone.Do("tap Submit");
            Assert.Contains("Promo Code Discount", screen);
            // MINUS2 takes 2 off 1.50, which floors the items at 0 before the fee is added, so the
            // total is the 1.25 fee alone and that amount appears twice.
            Assert.Equal(2, Regex.Matches(screen, "\"1.25  JOD\"").Count);

            phone.Do("back");
            phone.Do("back");
            Order(phone, "Margherita Pizza", "Large", "ic_plussmall");
            screen = phone.Do("tap Checkout");
            // Two Large Margheritas make 16.50, which earns free delivery, so the fee shows 0.
            Assert.Contains("\"0  JOD\"", screen);
            Assert.Contains("\"16.50  JOD\"", screen);
            phone.Do("type Promo Code=SAVE10");
            // SAVE10 takes 1.65 and leaves 14.85, below the free-delivery level, so the 1.25 fee
            // returns: 16.10; MINUS2 instead gives 14.50 + 1.25 = 15.75.
            Assert.Contains("\"16.10  JOD\"", phone.Do("tap Submit"));
            phone.Do("type Promo Code=MINUS2");
            Assert.Contains("\"15.75  JOD\"", phone.Do("tap Submit"));
            // Choosing the voucher drops the promo code, and its 1.65 discount gives 16.10 again.
            screen = phone.Do("pick Select Voucher=10% off");
            Assert.DoesNotContain("Promo Code Discount", screen);
            Assert.Contains("\"1.65  JOD\"", screen);
            Assert.Contains("\"16.10  JOD\"", screen);
        }

        [Fact]
        public void AZeroTotalTakesTheDirectPathEvenWithTheCardChosen()
        {
            using var phone = service.SignedIn(out var client);
            Order(phone, "Lemon Mint");
            phone.Do("tap Checkout");
            phone.Do("check Pick Up");
            phone.Do("pick Branches=Abdoun");
            phone.Do("check Later");
            phone.Do("pick time=12:00");
            phone.Do("check Credit Card");
            phone.Do("type Promo Code=MINUS2");
            // With pickup there is no fee, so MINUS2 brings 1.50 down to 0; the order is then
            // placed directly, with no payment page, although Credit Card is checked.
            Assert.Contains("\"0  JOD\"", phone.Do("tap Submit"));
            var screen = phone.Do("tap Place Order");
            Assert.Contains("Order Success", screen);
            Assert.DoesNotContain("web page", screen);
            Assert.Single(Orders(client));
        }

        [Fact]
        public void TheCardPageAnswersUnpaidAndGoesBackAndPlacesTheOrderOncePaid()
        {
            using var phone = service.SignedIn(out var client);
            Order(phone, "Lemon Mint");
            phone.Do("tap Checkout");
            phone.Do("check Pick Up");
            phone.Do("pick Branches=Abdoun");
            phone.Do("check Later");
            phone.Do("pick time=12:00");
            phone.Do("check Credit Card");
            // With the card chosen, Place Order shows the payment page, whose text carries the
            // client name and the amount.
            Assert.Contains(";Rana;1.50", phone.Do("tap Place Order"));
            // Following Pay before payment raises an alert, returns to checkout and places no
            // order.
            Assert.Contains("ALERT Contoso Diner: Payment Not Completed [OK]", phone.Do("follow Pay"));
            Assert.Contains("< Checkout", phone.Do("answer OK"));
            Assert.Empty(Orders(client));

            // The payment id is read from the new page and marked paid on the gateway, so
            // following Pay then places the order and empties the cart.
            var payment = Regex.Match(phone.Do("tap Place Order"), @"Payment=(\w+);").Groups[1].Value;
            CalneLor.Server.PaymentGateway.MarkPaid(payment);
            Assert.Contains("Order Success", phone.Do("follow Pay"));
            Assert.Single(Orders(client));
            Assert.Empty((ICollection)phone.Read("CalneLor.Utils", "OderDObj"));
        }
    }
}
