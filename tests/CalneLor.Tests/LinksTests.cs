/*
 * Checks screens whose data comes from the service, and links that leave the app. These are the
 * notification list, the branch list with its map link, and the login-page and side-menu links. A
 * link counts as followed when the phone reports another app opened with an Android intent action
 * and URI. After each link, back returns to the app before the next tap.
 */
using Xunit;

namespace CalneLor.Tests
{
    [Collection("phone")]
    public class LinksTests
    {
        readonly Service service;
        public LinksTests(Service service) { this.service = service; }

        /// <summary>
        /// Prefix the phone shows when a tap hands off to another app; each check appends the
        /// intent action and the URI.
        /// </summary>
        const string Opened = "OTHER APP opened: android.intent.action.";

        [Fact]
        public void NotificationsListTheServiceNotifications()
        {
            using var phone = service.SignedIn(out _);
            phone.Do("menu");
            phone.Do("tap Notifications");
            var screen = phone.WaitFor("\"Our new Pepperoni Pizza is here!\"");
            Assert.Contains("\"Sweifieh branch is now open until 2 AM.\"", screen);
            Assert.Contains("\"Earn 10 points for every dinar you spend.\"", screen);
        }

        [Fact]
        public void BranchesOpenTheMapAndTheLoginAndMenuLinksOpenTheirApps()
        {
            // A phone with no one signed in: the terms link is tried from the login page, then
            // Skip enters the app without signing in.
            using var phone = new PhoneHost();
            phone.WaitFor("\"Jordan\" (selected)");
            Assert.Contains(Opened + "VIEW https://portal.example/TermsAndCondition.html", phone.Do("tap View terms"));
            phone.Do("back");
            phone.Do("tap Skip");
            phone.Do("menu");
            phone.Do("tap Our Branches");
            var screen = phone.WaitFor("\"Amman, Sweifieh, Wakalat Street\"");
            Assert.Contains("\"Abdoun Branch\"", screen);
            Assert.Contains("\"Amman, Abdoun, Cairo Street\"", screen);
            // Branch navigation opens a geo URI that uses the branch coordinates both as location
            // and as query.
            Assert.Contains(Opened + "VIEW geo:31.944,35.883?q=31.944,35.883&mode=d", phone.Do("tap ic_branchnav.png"));
            phone.Do("back");
            phone.Do("menu");
            // Pairs each tapped menu label with the action and URI it must open; back after each
            // one returns to the app so the menu can be reopened.
            foreach (var (link, opened) in new[] { ("ic_call.png", "DIAL tel:96260000000"), ("ic_instagram.png", "VIEW https://www.instagram.com/examplerestaurant/"),
                ("ic_facebook.png", "VIEW https://m.facebook.com/ExampleRestaurant/"), ("Terms And Condition", "VIEW https://restaurant.example/TermsAndCondition.html") })
            {
                Assert.Contains(Opened + opened, phone.Do("tap " + link));
                phone.Do("back");
            }
            Assert.Contains(Opened + "VIEW http://developer.example/", phone.Do("tap Developed By DALTENOR"));
            phone.Do("back");
            phone.Do("menu");
            // Once the language is Arabic, the branch list shows the Arabic names and addresses.
            phone.Do("tap Language");
            phone.Do("tap العربية");
            phone.Do("menu");
            phone.Do("tap فروعنا");
            Assert.Contains("\"عمان، عبدون، شارع القاهرة\"", phone.WaitFor("\"فرع عبدون\""));
        }
    }
}
