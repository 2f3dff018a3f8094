/*
 * Checks where the app starts. Empty storage opens the login page. A stored signed-in client opens
 * home with the stored country's menu, or with country 1's menu when the preference is missing.
 * One storage folder is reused across restarts, and its JSON files are edited between hosts.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CalneLor.Tests
{
    [Collection("phone")]
    public class StartTests
    {
        readonly Service service;
        public StartTests(Service service) { this.service = service; }

        [Fact]
        public void FirstStartShowsTheLoginPageWithTheServiceCountriesAndJordanPreselected()
        {
            using var phone = new PhoneHost();
            var screen = phone.WaitFor("\"Jordan\" (selected)");
            Assert.Contains("\"United Arab Emirates\"", screen);
            Assert.Contains("\"+962\"", screen);
            Assert.Contains("[Next]", screen);
        }

        [Fact]
        public void TheSplashOpensHomeWithTheStoredCountryOrTheFirstAndLoginWithoutAName()
        {
            string storage;
            // The signed-in host is disposed at once, and only its storage folder is reused by the
            // restarts below.
            using (var signedIn = service.SignedIn(out _, "Nour")) storage = signedIn.Storage;
            var preferences = Path.Combine(storage, "preferences.json");
            PhoneHost Restart(string country)
            {
                if (country == null) File.Delete(preferences);
                else File.WriteAllText(preferences, new JObject { ["CountryID"] = country }.ToString());
                return new PhoneHost(storage);
            }
            using (var phone = Restart("2")) Assert.Contains("Chicken Shawarma", phone.WaitFor("Hello Nour"));
            // CountryID 99 gives the same Classic Burger home as the missing preference below.
            using (var phone = Restart("99")) Assert.Contains("Classic Burger", phone.WaitFor("Hello Nour"));
            using (var phone = Restart(null))
            {
                Assert.Contains("Classic Burger", phone.WaitFor("Hello Nour"));
                // With no preference file, the app writes CountryID 1 back to preferences.json.
                Assert.Equal("1", SignInTests.Stored(phone, "CountryID", "preferences.json"));
            }
            var properties = Path.Combine(storage, "PropertyStore.forms");
            var stored = JObject.Parse(File.ReadAllText(properties));
            // ClientInfo is stored as a JSON string inside the JSON file, so it is parsed, edited
            // and serialised again on its own.
            var info = JObject.Parse((string)stored["ClientInfo"]);
            info["ClientNameF"] = "";
            stored["ClientInfo"] = info.ToString();
            File.WriteAllText(properties, stored.ToString());
            // An empty first name makes the start skip home and show the login page without a
            // greeting.
            using (var phone = Restart("1")) Assert.DoesNotContain("Hello", phone.WaitFor("[Next]"));
        }
    }
}
