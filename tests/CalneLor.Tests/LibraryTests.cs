/*
 * Exercises app code both through taps and by direct calls: the quantity stepper, pages reached
 * without the app's navigation, value converters, an animation helper, and the alert shown when
 * the service cannot be reached. The helpers look a type up by name across the assemblies of the
 * phone's own load context. Objects and static calls therefore use the copies the running app
 * loaded, not any copy in the test process. Construction and navigation are wrapped in OnMain so
 * they run on the phone's main thread.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Xunit;

namespace CalneLor.Tests
{
    [Collection("phone")]
    public class LibraryTests
    {
        readonly Service service;
        public LibraryTests(Service service) { this.service = service; }

        /// <summary>A new object of one of the app's (or Xamarin.Forms') classes, as loaded in the phone's process.</summary>
        static dynamic New(PhoneHost phone, string type, params object[] args) =>
            Activator.CreateInstance(phone.Context.Assemblies.Select(a => a.GetType(type)).First(t => t != null), args);

        /// <summary>
        /// Invokes a public static method by name on the first assembly in the phone's context that
        /// defines the type; the target is null, so only static methods work, and property getters
        /// are reached by their get_ name, as Detail does.
        /// </summary>
        internal static object Call(PhoneHost phone, string type, string method, params object[] args) =>
            phone.Context.Assemblies.Select(a => a.GetType(type)).First(t => t != null).GetMethod(method).Invoke(null, args);

        /// <summary>
        /// The Detail of the current application's MainPage, bound dynamically; the tests push
        /// pages onto it as the app's own navigation would.
        /// </summary>
        internal static dynamic Detail(PhoneHost phone) => ((dynamic)Call(phone, "Xamarin.Forms.Application", "get_Current")).MainPage.Detail;

        [Fact]
        public void TheStepperKeepsItsQuantityBothWaysAndTheCheckoutShowsItsIFrames()
        {
            using var phone = service.SignedIn(out _);
            phone.Do("tap Lemon Mint");
            // One plus tap from the starting quantity of 1 gives 2 items; at 1.50 JOD each, the
            // price reads 3.00 JOD.
            var screen = phone.Do("tap ic_plussmall");
            Assert.Contains("\"2 Items\"", screen);
            Assert.Contains("\"3.00  JOD\"", screen);
            phone.Do("tap Add To Cart");
            phone.Do("tap cart");
            // The cart keeps the quantity of 2 chosen on the item page; one more plus makes 3, and
            // the total becomes 3 × 1.50 = 4.50 JOD.
            Assert.Matches("\\[icon ic_minussmall\\]\\s+\\d+\\s+\"2\"", phone.WaitFor("My Cart"));
            Assert.Matches("\"3\"[^*]+\"Total Amount\"\\s+\\d+\\s+\"4.50  JOD\"", phone.Do("tap ic_plussmall"));
            screen = phone.Do("tap Checkout");
            // The checkout must show one raised frame at z 20 and at least three flat ones; the
            // alternation matches 3–9 or any number of two or more digits.
            Assert.Matches("frames: \\d+ raised \\(z 20\\), ([3-9]|\\d\\d+) flat", screen);
            Assert.Contains("\"Credit Card on delivery\"", screen);
        }

        [Fact]
        public void TheStepperNeverGoesBelowOne()
        {
            using var phone = service.SignedIn(out _);
            phone.Do("tap Lemon Mint");
            // Minus at 1 leaves 1; then plus and two minuses go 1 → 2 → 1 → 1, and the price stays
            // at one unit's 1.50 JOD.
            Assert.Contains("\"1 Items\"", phone.Do("tap ic_minussmall"));
            phone.Do("tap ic_plussmall");
            phone.Do("tap ic_minussmall");
            var screen = phone.Do("tap ic_minussmall");
            Assert.Contains("\"1 Items\"", screen);
            Assert.Contains("\"1.50  JOD\"", screen);
        }

        [Fact]
        public void TheScreensNoPageOpensShowWhatTheyAreGiven()
        {
            using var phone = service.SignedIn(out _);
            // CategoryPage is created from the phone's assembly on the main thread and pushed
            // straight onto the detail navigation.
            phone.OnMain(() => Detail(phone).PushAsync(New(phone, "CalneLor.Views.CategoryPage")));
            var screen = phone.WaitFor("\"Drinks\"");
            Assert.Contains("< Greater Ixtavia Restaurant", screen);
            Assert.Contains("\"Burgers\"", screen);
            // Tapping a category on this page pushes ItemNewPage.
            Assert.Contains("push to ItemNewPage", phone.Do("tap Pizza"));
            phone.OnMain(() => Detail(phone).PushAsync(New(phone, "CalneLor.Views.MapPage")));
            Assert.Contains("\"Welcome to Xamarin.Forms!\"", phone.WaitFor("push to MapPage"));
            phone.OnMain(() =>
            {
                // The line type exists only in the phone's context, so the List<T> for the page's
                // constructor is built by reflection over the line's runtime type.
                dynamic line = New(phone, "Order_D_Rate");
                (line.ItemNameF, line.ItemPrice, line.Qty) = ("Classic Burger", 4.5m, 3);
                var lines = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(((object)line).GetType()));
                lines.Add(line);
                return Detail(phone).PushAsync(New(phone, "CalneLor.Views.PgPopOrderDetails", lines));
            });
            screen = phone.WaitFor("push to PgPopOrderDetails");
            // The line shows its name, its price as "4.5 JOD" and its quantity 3.
            Assert.Matches("\"Classic Burger\"\\s+\\d+\\s+\"4.5 JOD\"\\s+\\d+\\s+\"3\"", screen);
        }

        [Fact]
        public async System.Threading.Tasks.Task TheCategoryPageTellsOfARequestThatFails()
        {
            // A second service on a free port, started only so the phone can sign in against it
            // and then stopped.
            var offline = CalneLor.Server.ServiceHost.Build(new[] { "--urls", "http://127.0.0.1:0" });
            // ServiceState.Of works on the last entry of Store.Open; this drops that last entry
            // under the same lock, right after the second host is built.
            lock (CalneLor.Server.Store.Open) CalneLor.Server.Store.Open.RemoveAt(CalneLor.Server.Store.Open.Count - 1);
            await offline.StartAsync();
            // The URL variable points at the offline host only while SignedIn creates the phone;
            // finally restores the shared service's URL even if sign-in throws, so later tests are
            // unaffected.
            Environment.SetEnvironmentVariable("CALNELOR_SERVICE_URL", offline.Urls.First() + "/Service1.svc");
            PhoneHost phone;
            try { phone = service.SignedIn(out _); }
            finally { Environment.SetEnvironmentVariable("CALNELOR_SERVICE_URL", service.Url); }
            using (phone)
            {
                // Stopping the host after sign-in leaves its port closed, so the category page's
                // request is refused and the app raises an error alert.
                await offline.StopAsync();
                phone.OnMain(() => Detail(phone).PushAsync(New(phone, "CalneLor.Views.CategoryPage")));
                Assert.Contains("ALERT ERR: Connection refused", phone.WaitFor("ALERT ERR"));
            }
        }

        [Fact]
        public void TheConvertersGiveTheirOutputs()
        {
            using var phone = service.SignedIn(out _);
            // Builds a new converter of the named class on the main thread and calls Convert with
            // the invariant culture; color results become hex strings so they compare as text.
            object Convert(string converter, object value) => phone.OnMain(() =>
            {
                var result = New(phone, "CalneLor." + converter).Convert(value, typeof(object), null, CultureInfo.InvariantCulture);
                return converter.EndsWith("ColorConverter") ? result.ToHex() : result;
            });
            Assert.Equal(new object[] { "#FF761B17", "#FFFFFFFF", "#FF2BD089", "#FFFFFFFF" },
                new[] { Convert("BorderColorConverter", true), Convert("BorderColorConverter", false), Convert("BackgroundColorConverter", true), Convert("BackgroundColorConverter", false) });
            // OpicityConverter gives 0.5 for true and "true", and 1 for false and null.
            Assert.Equal(new object[] { 0.5, 0.5, 1d, 1d }, new object[] { true, "true", false, null }.Select(v => Convert("OpicityConverter", v)));
            // PriceConverter appends the dinar sign to the value; null gives the sign alone.
            Assert.Equal(new object[] { "4.5د.أ", "د.أ" }, new object[] { 4.5m, null }.Select(v => Convert("PriceConverter", v)));
            // PointTypeConverter accepts string, int or long: 1, 2 and 3 map to gift names, while
            // 7 and null give an empty string.
            Assert.Equal(new object[] { "Registration Gifts", "Order Gifts", "Check In Gifts", "", "" },
                new object[] { "1", 2, 3L, "7", null }.Select(v => Convert("PointTypeConverter", v)));
        }

        [Fact]
        public void AnimateMovesAViewOfThePageAndBringsItBack()
        {
            using var phone = service.SignedIn(out _);
            // The current page's content is the animated view; each Run calls a static helper on
            // it, advances the phone's clock 2 seconds, requires the returned task to be done,
            // then reads translation and rotation.
            dynamic view = phone.OnMain(() => Detail(phone).CurrentPage.Content);
            (double, double, double) Run(string helper, params object[] args)
            {
                var task = (System.Threading.Tasks.Task)phone.OnMain(() => Call(phone, "LorreLor.Models.Animate", helper, new object[] { view }.Concat(args).ToArray()));
                phone.Advance(TimeSpan.FromSeconds(2));
                Assert.True(task.IsCompleted, helper);
                return ((double, double, double))phone.OnMain(() => ((double)view.TranslationX, (double)view.TranslationY, (double)view.Rotation));
            }
            // Offsets accumulate across runs: right 30 gives X 30, left 10 gives 20, up 5 gives Y
            // −5, down 15 gives Y 10; vibration ends where it began, and the ball animation ends
            // rotated 360.
            Assert.Equal((30d, 0d, 0d), Run("ToRt", 30));
            Assert.Equal((20d, 0d, 0d), Run("ToLf", 10));
            Assert.Equal((20d, -5d, 0d), Run("ToUp", 5));
            Assert.Equal((20d, 10d, 0d), Run("ToDn", 15));
            Assert.Equal((20d, 10d, 0d), Run("VibrationAnimate"));
            Assert.Equal((20d, 10d, 360d), Run("BallAnimate"));
        }
    }
}
