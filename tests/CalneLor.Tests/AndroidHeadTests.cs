/*
 * Checks the Android-specific presentation of a signed-in session by reading the rendered screen
 * text. It expects a white status bar with dark icons, raised frames, unanimated pushes and pops,
 * and a cart badge after one dish is added. It also expects the layout to switch to right-to-left
 * once Arabic is chosen from the menu.
 */
using Xunit;

namespace CalneLor.Tests
{
    [Collection("phone")]
    public class AndroidHeadTests
    {
        readonly Service service;
        public AndroidHeadTests(Service service) { this.service = service; }

        [Fact]
        public void TheAndroidClassesRaiseFramesSkipAnimationsBadgeTheCartAndSetStatusBarAndLayoutDirection()
        {
            using var phone = service.SignedIn(out _);
            var screen = phone.Screen;
            Assert.Contains("status bar #FFFFFFFF dark icons | layout left-to-right", screen);
            Assert.Matches("frames: [1-9]\\d* raised \\(z 20\\)", screen);
            Assert.Contains("toolbar [cart]", screen);
            Assert.Contains("last navigation: push to ItemDetailsPage, not animated", phone.Do("tap Lemon Mint"));
            phone.Do("tap Add To Cart");
            screen = phone.WaitFor("toolbar [cart badge 1]");
            Assert.Contains("last navigation: pop to NewCategoryPage, not animated", screen);
            phone.Do("menu");
            phone.Do("tap Language");
            Assert.Contains("status bar #FFFFFFFF dark icons | layout right-to-left", phone.Do("tap العربية"));
        }
    }
}
