/*
 * Covers sign-in with a texted code against the in-process service, whose console log is where
 * CodeFor finds each code. The helpers drive the login page to the verification page, then type
 * the code. Stored reads a key from the JSON files in the phone's storage folder.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CalneLor.Tests
{
    [Collection("phone")]
    public class SignInTests
    {
        readonly Service service;
        public SignInTests(Service service) { this.service = service; }

        /// <summary>From the login page: types the number and asks for a code, which opens the verification page.</summary>
        internal static void AskForCode(PhoneHost phone, string mobile)
        {
            // The login page is ready once Jordan shows as selected; the mask text is the target
            // for typing the number.
            phone.WaitFor("\"Jordan\" (selected)");
            phone.Do("type XXXXXXXXX=" + mobile);
            phone.Do("tap Next");
            phone.WaitFor("[Verify]");
        }

        /// <summary>Signs in from the login page with the code the service texted.</summary>
        internal static void SignIn(PhoneHost phone, Service service, string mobile)
        {
            AskForCode(phone, mobile);
            phone.Do("type -   -   -   -   -=" + service.CodeFor(mobile));
            phone.Do("tap Verify");
        }

        /// <summary>A value the app keeps in Application.Properties (or in Preferences: preferences.json), null when absent.</summary>
        internal static string Stored(PhoneHost phone, string key, string file = "PropertyStore.forms") =>
            (string)JObject.Parse(File.ReadAllText(Path.Combine(phone.Storage, file)))[key];

        [Fact]
        public void AKnownNumberSignsInWithItsTextedCodeAndLandsOnHomeWithTheProfileStored()
        {
            var mobile = Service.NewMobile();
            service.Post<long>("ADD_Client_Info", new { ClientNameF = "Hala", ClientNameL = "Hala", Phone = mobile, Mail = mobile + "@example.com", BirthDate = new DateTime(1995, 3, 4), CountryID = 1, IsActive = true });
            using var phone = new PhoneHost();
            phone.WaitFor("\"Jordan\" (selected)");
            // Tapping United Arab Emirates changes the dialing prefix to +971 and selects it.
            Assert.Contains("\"+971\"", phone.Do("tap United Arab Emirates"));
            Assert.Contains("\"United Arab Emirates\" (selected)", phone.Screen);
            phone.Do("tap image ic_Phone");
            // The country popup lists Arabic names; choosing one closes it.
            Assert.Contains("\"الأردن\"", phone.WaitFor("-- popup --"));
            phone.Do("tap الإمارات");
            Assert.DoesNotContain("-- popup --", phone.WaitFor("[Next]"));

            // Next with no number alerts before any code is asked for.
            Assert.Contains("ALERT : Enter Mobile Number", phone.Do("tap Next"));
            phone.Do("answer OK");
            AskForCode(phone, mobile);
            // Verify with no code typed alerts.
            Assert.Contains("Enter Verification Code", phone.Do("tap Verify"));
            phone.Do("answer OK");
            var code = service.CodeFor(mobile);
            // The wrong code is 12345, or 54321 when 12345 is the real code, so it never matches.
            phone.Do("type -   -   -   -   -=" + (code == "12345" ? "54321" : "12345"));
            Assert.Contains("ALERT : Wrong Verfication Code", phone.Do("tap Verify"));
            phone.Do("answer OK");
            phone.Do("type -   -   -   -   -=" + code);
            phone.Do("tap Verify");
            phone.WaitFor("Hello Hala");
            Assert.Equal(mobile, (string)JObject.Parse(Stored(phone, "ClientInfo"))["Phone"]);
        }

        [Fact]
        public void ResendStaysDisabledUntilTheCountdownReachesZeroThenTextsANewCode()
        {
            var mobile = Service.NewMobile();
            int Texted() => ServiceState.Of(s => s.Verifications.FindAll(v => v.Mobile == mobile).Count);
            using var phone = new PhoneHost();
            AskForCode(phone, mobile);
            // After 100 seconds the countdown reads 10–29 seconds, Resend is still disabled, and
            // only one code has been sent.
            phone.Advance(TimeSpan.FromSeconds(100));
            Assert.Matches("\"00:00:[12][0-9]\"", phone.Screen);
            Assert.Contains("[Resend] (disabled)", phone.Do("tap Resend"));
            Assert.Equal(1, Texted());
            // Twenty more seconds bring the countdown to zero, and Resend then texts a second
            // code.
            phone.Advance(TimeSpan.FromSeconds(20));
            Assert.Contains("\"00:00:00\"", phone.Screen);
            Assert.Contains("ALERT  : Verification code sent to your mobile", phone.Do("tap Resend"));
            Assert.Equal(2, Texted());
            phone.Do("answer OK");
            phone.Do("type -   -   -   -   -=" + service.CodeFor(mobile));
            phone.Do("tap Verify");
            // This number was never registered, so a correct code leads to Sign up instead of
            // home.
            phone.WaitFor("[Sign up]");
        }
    }
}
