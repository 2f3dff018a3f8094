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
            using (var guest = new PhoneHost())
            {
                guest.WaitFor("\"Jordan\" (selected)");
                guest.Do("tap Skip");
                guest.WaitFor("Hello Guest");
            }
            using var phone = service.SignedIn(out _);
            var screen = phone.Screen;
            foreach (var text in new[] { "\"Burgers\"", "\"Pizza\"", "\"Drinks\"", "\"Classic Burger\"", "\"Margherita Pizza\"", "\"Lemon Mint\"" })
                Assert.Contains(text, screen);
            Assert.DoesNotContain("Chicken Burger", screen);
            Assert.DoesNotContain("Track Your Order", screen);

            phone.WaitFor("carousel 2/3", 8);
            phone.Do("scroll carousel=3");
            phone.WaitFor("carousel 1/3", 8);

            phone.Do("tap Lemon Mint");
            phone.Do("tap Add To Cart");
            phone.Do("tap Margherita Pizza");
            phone.Do("tap Regular");
            phone.Do("tap Add To Cart");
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
            Assert.Contains("< Burgers", phone.Do("tap See All"));
            phone.Do("back");

            phone.WaitFor("carousel 2/3", 16);
            Assert.Contains("< Pepperoni Pizza", phone.Do("tap carousel"));
            phone.Do("tap Large");
            screen = phone.Do("tap Add To Cart");
            Assert.Contains("< Pizza", screen);
            Assert.Contains("\"1 Items\"", screen);
            Assert.Contains("\"8.75  JOD\"", screen);
            Assert.Contains("\"Pepperoni Pizza\"", phone.Do("tap Go to cart"));
            phone.Do("back");
            Assert.Contains("< My Cart", phone.Do("tap cart"));
        }
    }
}
