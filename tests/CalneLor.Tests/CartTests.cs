/*
 * Exercises the item details page and the cart page, checking both the screen text and the app's
 * in-memory order lists read by reflection: OderDObj holds cart lines and OderDAObj the chosen
 * option rows. The first test shows that a mandatory group blocks adding, and how a line is priced
 * from options and quantity. The second test changes quantities, deletes a line together with its
 * options, and sends a guest to sign-in at checkout.
 */
using System.Collections;
using Xunit;

namespace CalneLor.Tests
{
    [Collection("phone")]
    public class CartTests
    {
        readonly Service service;
        public CartTests(Service service) { this.service = service; }

        [Fact]
        public void ItemDetailsFoldGroupsRefuseAnEmptyMandatoryGroupAndPriceTheLineFromOptionsAndQuantity()
        {
            using var phone = service.SignedIn(out _);
            phone.Do("tap Pizza");
            phone.Do("tap Pepperoni Pizza");
            var screen = phone.WaitFor("\"Onion\"");
            Assert.Contains("\"8.00  JOD\"", screen);
            Assert.Contains("( ) radio", screen);
            Assert.Contains("[ ] check box", screen);
            Assert.DoesNotContain("Regular", phone.Do("tap ic_hide.png"));
            Assert.Contains("Regular", phone.Do("tap ic_hide.png"));

            Assert.Contains("ALERT : Select one Of Size [OK]", phone.Do("tap Add To Cart"));
            phone.Do("answer OK");
            // A refused add leaves OderDObj empty, so validation runs before anything is stored.
            Assert.Empty((ICollection)phone.Read("CalneLor.Utils", "OderDObj"));

            phone.Do("tap Large");
            phone.Do("tap Cheese");
            screen = phone.Do("tap ic_plussmall");
            // Large with Cheese prices one Pepperoni Pizza at 9.25; the stepper makes two, so the
            // line shows 2 × 9.25 = 18.50.
            Assert.Contains("\"9.25  JOD\"", screen);
            Assert.Contains("\"2 Items\"", screen);
            Assert.Contains("\"18.50  JOD\"", screen);
            phone.Do("type Special Request=well done");
            screen = phone.Do("tap Add To Cart");
            Assert.Contains("< Pizza", screen);
            Assert.Contains("\"18.50  JOD\"", screen);
            dynamic line = ((IList)phone.Read("CalneLor.Utils", "OderDObj"))[0];
            Assert.Equal("well done", (string)line.Note);
            // Two option rows, one for Large and one for Cheese, stay with the line.
            Assert.Equal(2, ((ICollection)phone.Read("CalneLor.Utils", "OderDAObj")).Count);

            // Reopening the same dish keeps quantity 2; adding it again with Regular replaces the
            // line, leaving one line, quantity 2 and one option row.
            phone.Do("tap Pepperoni Pizza");
            Assert.Contains("\"2 Items\"", phone.WaitFor("\"Onion\""));
            phone.Do("tap Regular");
            Assert.Contains("\"14.50  JOD\"", phone.Do("tap Add To Cart"));
            var lines = (IList)phone.Read("CalneLor.Utils", "OderDObj");
            Assert.Equal((1, 2, 1), (lines.Count, (int)((dynamic)lines[0]).Qty, ((ICollection)phone.Read("CalneLor.Utils", "OderDAObj")).Count));
        }

        [Fact]
        public void CartStepperChangesLineAndTotalDeleteTakesTheOptionsAlongAndAGuestCheckoutSignsIn()
        {
            using var phone = new PhoneHost();
            phone.WaitFor("\"Jordan\" (selected)");
            phone.Do("tap Skip");
            phone.WaitFor("Hello Guest");
            phone.Do("tap Margherita Pizza");
            foreach (var option in new[] { "Large", "Cheese", "Sauce", "Olives" }) phone.Do("tap " + option);
            phone.Do("tap Add To Cart");
            phone.Do("tap Lemon Mint");
            phone.Do("tap Add To Cart");

            var screen = phone.Do("tap cart");
            Assert.Contains("Extras - Olives", screen);
            Assert.Contains("\"8.25  JOD\"", screen);
            Assert.Contains("\"9.75  JOD\"", screen);
            // Large plus three extras cost 8.25, and Lemon Mint adds 1.50 for a 9.75 total; one
            // step up makes the pizza 16.50 and the total 18.00.
            screen = phone.Do("tap ic_plussmall");
            Assert.Contains("\"16.50  JOD\"", screen);
            Assert.Contains("\"18.00  JOD\"", screen);

            // NO keeps the line; YES removes it along with its option rows, leaving only Lemon
            // Mint's 1.50.
            Assert.Contains("ALERT : Delete item from Cart  Margherita Pizza ?  [YES] [NO]", phone.Do("tap ic_delete.png"));
            Assert.Contains("Margherita Pizza", phone.Do("answer NO"));
            phone.Do("tap ic_delete.png");
            screen = phone.Do("answer YES");
            Assert.DoesNotContain("Margherita Pizza", screen);
            Assert.Contains("\"1.50  JOD\"", screen);
            Assert.Empty((ICollection)phone.Read("CalneLor.Utils", "OderDAObj"));

            // A guest at checkout gets the sign-in page; back returns to the cart, and deleting
            // the last line shows the empty-cart message.
            Assert.Contains("[Next]", phone.Do("tap Checkout"));
            phone.Do("back");
            phone.Do("tap ic_delete.png");
            Assert.Contains("Looks like you haven't made your menu yet", phone.Do("answer YES"));
        }
    }
}
