/*
 * Checks the loyalty page's balance, voucher messages and point history against the points records
 * of the in-process service. Orders are placed through the service API. Records are aged by
 * editing the service state directly under its lock. Then the page is opened, and its balance and
 * totals are compared with what those records imply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CalneLor.Tests
{
    [Collection("phone")]
    public class LoyaltyTests
    {
        readonly Service service;
        public LoyaltyTests(Service service) { this.service = service; }

        /// <summary>An order of the client's, placed with the service: 10 points per whole unit.</summary>
        void Order(long clientId, decimal amount) => service.Post<long>("Add_ClientOrder", new { OderHObj = new { ClientID = clientId, OrderAmount = amount } });

        /// <summary>The client's first record of a type (1 the registration gift, 2 an order) as it stands a year on: expired.</summary>
        static void Expire(long clientId, string type) =>
            ServiceState.Of(s => { s.Points.First(p => p.ClientID == clientId && p.PointTypeID == type).ExpiryDate = DateTime.Now.AddDays(-1); return 0; });

        /// <summary>
        /// Opens the loyalty page from the menu and waits until the given balance shows; it returns
        /// the same phone so calls can be chained.
        /// </summary>
        static PhoneHost OpenLoyalty(PhoneHost phone, string balance)
        {
            phone.Do("menu");
            phone.Do("tap Loyalty Points");
            phone.WaitFor($"\"My Point : {balance}\"");
            return phone;
        }

        /// <summary>
        /// Finds the quoted label followed by a number and then a quoted value, and returns that
        /// value's text; with no match it returns an empty string.
        /// </summary>
        static string Total(string screen, string name) => Regex.Match(screen, $"\"{name}\"\\s+\\d+\\s+\"([^\"]*)\"").Groups[1].Value;

        [Fact]
        public void AVoucherWithinTheBalanceIsRedeemedAndMyPointListsTheHistoryWithItsTotals()
        {
            using var phone = service.SignedIn(out var clientId);
            // 13.5 gives 130 points (13 whole units × 10); redeeming the 100-point voucher leaves
            // 30.
            Order(clientId, 13.5m);
            OpenLoyalty(phone, "130");
            phone.Do("tap 10% off");
            phone.WaitFor("ALERT Are u sure ?: Redeem 100 with 10% off ? [Yes] [No]");
            phone.Do("answer Yes");
            phone.WaitFor("Hello Rana");
            // The redemption is kept by the service as a type "7" record of 100 points.
            Assert.Contains(("7", 100m), service.Get<List<Point>>($"Get_Client_Point/{clientId}").Select(p => (p.PointTypeID, p.Points)));
            OpenLoyalty(phone, "30");
            phone.Do("tap My Point");
            var screen = phone.WaitFor("\"+ 130.0\"");
            Assert.Contains("\"+ 50.0\"", screen);
            // The history lists the order's 130 and the registration gift's 50, but the redemption
            // is not shown as a gain.
            Assert.DoesNotContain("\"+ 100.0\"", screen);
            // Totals: orders 130 less redeemed 100 gives My Point 30, with nothing expired.
            Assert.Equal(("30.0", "100.0", "130.0", "0"), (Total(screen, "My Point"), Total(screen, "Redeemed"), Total(screen, "Orders"), Total(screen, "Expired")));
        }

        [Fact]
        public void TheBalanceIsOrderPointsLessRedeemedAndExpiredAndTheMessageNamesTheDearestVoucherItCovers()
        {
            using var phone = service.SignedIn(out var clientId);
            OpenLoyalty(phone, "0");
            // With a zero balance, the message names the distance to the cheapest voucher: 100
            // points to 10% off.
            phone.WaitFor("\"You are 100 points away from your next voucher: 10% off\"");
            // Orders of 10 and 40 give 100 and 400 points; the voucher takes 100, and expiring the
            // first order record takes 100 more, so 500 − 100 − 100 = 300; the expired gift is not
            // subtracted.
            Order(clientId, 10m);
            Order(clientId, 40m);
            service.Post<long>("Add_Voucher_client", new { ClientID = clientId, VoucherID = 1, PointAmount = 100 });
            Expire(clientId, "1");
            Expire(clientId, "2");
            OpenLoyalty(phone, "300");
            phone.WaitFor("\"You can redeem your points with : 2 JOD off\"");
        }

        [Fact]
        public void AVoucherCostingMoreThanTheBalanceIsRefused()
        {
            using var phone = service.SignedIn(out var clientId);
            Order(clientId, 13.5m);
            OpenLoyalty(phone, "130");
            // 2 JOD off costs more than the 130 held, so it is refused; the balance stays at 130
            // and no type "7" record is made.
            Assert.Contains("ALERT  : Your points value is less than the required value [OK]", phone.Do("tap 2 JOD off"));
            phone.Do("answer OK");
            Assert.Contains("\"My Point : 130\"", phone.Screen);
            Assert.DoesNotContain(service.Get<List<Point>>($"Get_Client_Point/{clientId}"), p => p.PointTypeID == "7");
        }

        [Fact]
        public void MyPointCountsAnExpiredOrderRecordAsExpiredAndTakesItFromTheBalanceButNotAnExpiredGift()
        {
            using var phone = service.SignedIn(out var clientId);
            // Orders of 13.5 and 5 give 130 and 50 points; expiring the first order leaves 50,
            // with orders 180 and expired 130, while the expired gift counts in neither.
            Order(clientId, 13.5m);
            Order(clientId, 5m);
            Expire(clientId, "1");
            Expire(clientId, "2");
            OpenLoyalty(phone, "50");
            phone.Do("tap My Point");
            var screen = phone.WaitFor("\"+ 130.0\"");
            Assert.Contains("\"+ 50.0\"", screen);
            Assert.Equal(("50.0", "0", "180.0", "130.0"), (Total(screen, "My Point"), Total(screen, "Redeemed"), Total(screen, "Orders"), Total(screen, "Expired")));
        }

        /// <summary>
        /// Only the two fields the tests read from Get_Client_Point's JSON.
        /// </summary>
        class Point { public string PointTypeID; public decimal Points; }
    }
}
