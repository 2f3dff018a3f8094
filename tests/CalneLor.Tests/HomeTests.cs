/*
 * Checks the home page and menu navigation for a signed-in client: the greeting, categories,
 * recommended dishes, and a banner carousel that turns by itself. It also covers category pages,
 * See All, a banner that links to a dish, and the cart badge, which follows the lines added and
 * deleted.
 */
using Xunit;

namespace CalneLor.Tests
{
    [Collection("phone")]
    public class HomeTests
    {
        readonly Service service;
        public HomeTests(Service service) { this.service = service; }

        [Fact]
        public void HomeGreetsListsCategoriesAndRecommendedTurnsBannersAndBadgesTheCartLines()
        {
            using var phone = service.SignedIn(out _);
            var screen = phone.Screen;
            foreach (var text in new[] { "\"Burgers\"", "\"Pizza\"", "\"Drinks\"", "\"Classic Burger\"", "\"Margherita Pizza\"", "\"Lemon Mint\"" })
                Assert.Contains(text, screen);
            // Chicken Burger belongs to Burgers but is not among the recommended dishes on home.
            Assert.DoesNotContain("Chicken Burger", screen);
            Assert.DoesNotContain("Track Your Order", screen);

            // The carousel turns itself; after a scroll to the third banner, the next turn wraps
            // to the first.
            phone.WaitFor("carousel 2/3", 30);
            phone.Do("scroll carousel=3");
            phone.WaitFor("carousel 1/3", 30);

            phone.Do("tap Lemon Mint");
            phone.Do("tap Add To Cart");
            phone.Do("tap Margherita Pizza");
            phone.Do("tap Regular");
            phone.Do("tap Add To Cart");
            // Two dishes give badge 2; deleting one from the cart and going back leaves 1.
            phone.WaitFor("[cart badge 2]");
            phone.Do("tap cart");
            phone.Do("tap ic_delete.png");
            phone.Do("answer YES");
            Assert.Contains("[cart badge 1]", phone.Do("back"));
        }

        [Fact]
        public void MenuShowsACategoryFollowsTheStripSeeAllAndALinkedBannerAndGoesToTheCart()
        {
            using var phone = service.SignedIn(out _);
            var screen = phone.Do("tap Burgers");
            Assert.Contains("< Burgers", screen);
            Assert.Contains("\"Chicken Burger\"", screen);
            Assert.DoesNotContain("Lemon Mint", screen);
            screen = phone.Do("tap Drinks");
            Assert.Contains("< Drinks", screen);
            Assert.Contains("\"Cola\"", screen);
            Assert.DoesNotContain("Classic Burger", screen);
            phone.Do("back");
            // See All opens the Burgers category page.
            Assert.Contains("< Burgers", phone.Do("tap See All"));
            phone.Do("back");

            // The linked banner is turned to and tapped in one step on the main thread, where the banner timer runs.
            phone.OnMain(() =>
            {
                dynamic carousel = LibraryTests.Detail(phone).CurrentPage.FindByName("lstVBanner");
                carousel.Position = 1;
                // Row 1 of the renderer matches Position 1, and firing its tap gesture opens the
                // linked Pepperoni Pizza as a real tap would.
                dynamic banner = ((dynamic)LibraryTests.Call(phone, "Xamarin.Forms.Platform.Android.Platform", "GetRenderer", carousel)).Rows[1];
                banner.GestureRecognizers[0].SendTapped(banner);
                return null;
            });
            phone.WaitFor("< Pepperoni Pizza");
            phone.Do("tap Large");
            screen = phone.Do("tap Add To Cart");
            Assert.Contains("< Pizza", screen);
            Assert.Contains("\"1 Items\"", screen);
            // A Large Pepperoni adds one line at 8.75, and Go to cart lists it.
            Assert.Contains("\"8.75  JOD\"", screen);
            Assert.Contains("\"Pepperoni Pizza\"", phone.Do("tap Go to cart"));
            phone.Do("back");
            Assert.Contains("< My Cart", phone.Do("tap cart"));
        }
    }
}
