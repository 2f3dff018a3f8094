/*
 * Walks a signed-in client's profile page. It checks the prefilled fields and the alerts for an
 * empty name and an email already in use. A saved change must reach both the service and the
 * phone's storage. Account deletion is tried twice: it fails while the service lacks the client
 * and succeeds once the client is put back.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace CalneLor.Tests
{
    [Collection("phone")]
    public class ProfileTests
    {
        readonly Service service;
        public ProfileTests(Service service) { this.service = service; }

        [Fact]
        public void TheProfileIsCheckedSavedToServiceAndPhoneAndTheAccountDeleted()
        {
            using var phone = service.SignedIn(out var clientId, "Maya");
            // SignedIn generates the mobile number, so it is read back from the stored ClientInfo.
            var mobile = (string)JObject.Parse(SignInTests.Stored(phone, "ClientInfo"))["Phone"];
            phone.Do("menu");
            phone.Do("tap My Profile");
            var screen = phone.WaitFor("The Profile is connected with mobile : " + mobile);
            Assert.Contains("entry \"Maya\"", screen);
            Assert.Contains("picker Country: Jordan", screen);
            // SignedIn's birth date of 1990-05-01 shows as Day 1, May and 1990; the screen is
            // waited on until the year picker shows 1990.
            Assert.Contains("picker Day: 1 {", phone.WaitFor("picker Year: 1990"));
            Assert.Contains("picker Month: May", phone.Screen);

            // Clearing the name makes Save alert; after OK, the new name goes into whichever field
            // has focus.
            phone.Do("type entry \"Maya\"=");
            Assert.Contains("Enter Your Name", phone.Do("tap Save"));
            phone.Do("answer OK");
            phone.Do("type (focused)=Maya K");
            // Another client registered here takes this email, so saving with it reports not
            // completed.
            var taken = Service.NewMobile() + "@example.com";
            service.Post<long>("ADD_Client_Info", new { ClientNameF = "X", Phone = Service.NewMobile(), Mail = taken, CountryID = 1 });
            phone.Do("type @example.com=" + taken);
            Assert.Contains("ALERT DALTENOR: not completed", phone.Do("tap Save"));
            phone.Do("answer OK");
            phone.Do("type @example.com=maya.k@example.com");
            phone.Do("pick Country=United Arab Emirates");
            phone.Do("tap Save");
            Assert.Contains("Chicken Shawarma", phone.WaitFor("Hello Maya K"));
            Assert.Equal("maya.k@example.com", (string)service.Get<JObject>($"Get_Client_Info/{mobile}/0")["Mail"]);
            Assert.Equal("Maya K", (string)JObject.Parse(SignInTests.Stored(phone, "ClientInfo"))["ClientNameF"]);
            // Choosing United Arab Emirates stores CountryID "2" in preferences.json.
            Assert.Equal("2", SignInTests.Stored(phone, "CountryID", "preferences.json"));

            phone.Do("menu");
            phone.Do("tap My Profile");
            // The client is taken out of the service state so deletion fails, and the phone keeps
            // its ClientInfo; the same record is put back before the second try.
            var account = ServiceState.Of(s => { var c = s.Clients.Find(x => x.ClientID == clientId); s.Clients.Remove(c); return c; });
            phone.Do("tap Delete My Account");
            Assert.Contains("ALERT DALTENOR: not completed", phone.Do("answer Yes"));
            phone.Do("answer OK");
            Assert.NotNull(SignInTests.Stored(phone, "ClientInfo"));
            ServiceState.Of(s => { s.Clients.Add(account); return 0; });
            Assert.Contains("[Yes] [No]", phone.Do("tap Delete My Account"));
            phone.Do("answer Yes");
            // After a successful deletion the app returns to the login page, ClientInfo is gone
            // from storage, and the service returns null for the number.
            phone.WaitFor("\"Jordan\" (selected)");
            Assert.Null(SignInTests.Stored(phone, "ClientInfo"));
            Assert.Equal(JTokenType.Null, service.Get<JToken>($"Get_Client_Info/{mobile}/0").Type);
        }
    }
}
