/*
 * Checks that a guest is sent to the sign-in page for each client-only menu item and that Skip
 * returns to Our Branches. The client is created through the service first, so signing in from My
 * Profile uses an existing mobile. After signing in, the guest lands back on Our Branches, and the
 * profile shows that mobile.
 */
using System;
using Xunit;

namespace CalneLor.Tests
{
    [Collection("phone")]
    public class GuestTests
    {
        readonly Service service;
        public GuestTests(Service service) { this.service = service; }

        [Fact]
        public void AGuestIsSentToSignInForClientPagesAndComesBackWhereItWas()
        {
            var mobile = Service.NewMobile();
            service.Post<long>("ADD_Client_Info", new { ClientNameF = "Sami", ClientNameL = "Sami", Phone = mobile, Mail = mobile + "@example.com", BirthDate = new DateTime(1990, 1, 2), CountryID = 1, IsActive = true });
            using var phone = new PhoneHost();
            phone.WaitFor("\"Jordan\" (selected)");
            phone.Do("tap Skip");
            phone.WaitFor("Hello Guest");
            phone.Do("menu");
            phone.Do("tap Our Branches");
            phone.WaitFor("= Our Branches");
            foreach (var item in new[] { "My Orders", "Book a Table", "Loyalty Points", "My Profile", "Feedback" })
            {
                phone.Do("menu");
                phone.Do("tap " + item);
                // The [Next] button marks the sign-in page.
                Assert.Contains("[Next]", phone.WaitFor("\"Skip\""));
                phone.Do("tap Skip");
                phone.WaitFor("= Our Branches");
            }
            phone.Do("menu");
            phone.Do("tap My Profile");
            SignInTests.SignIn(phone, service, mobile);
            // After sign-in the app returns to the page it left, with no sign-in page showing.
            Assert.DoesNotContain("[Next]", phone.WaitFor("= Our Branches"));
            phone.Do("menu");
            phone.Do("tap My Profile");
            phone.WaitFor("The Profile is connected with mobile : " + mobile);
        }
    }
}
