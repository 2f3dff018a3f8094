/*
 * Drives the app's language switch on the simulated phone and checks both the screen and what is
 * persisted. One test switches a signed-in client's menu language to Arabic and back. It checks
 * the layout direction, the greeting, a static value read from the app and the LangID kept in the
 * property file. The other test picks Arabic on the login page, then starts new phone runs on the
 * same storage folder to show the choice outlives a restart.
 */
using Xunit;

namespace CalneLor.Tests
{
    [Collection("phone")]
    public class LanguageTests
    {
        readonly Service service;
        public LanguageTests(Service service) { this.service = service; }

        [Fact]
        public void TheLanguagePageSwitchesToArabicRightToLeftAndBack()
        {
            using var phone = service.SignedIn(out _, "Lina");
            phone.Do("menu");
            phone.Do("tap Language");
            phone.Do("tap العربية");
            var screen = phone.WaitFor("مرحبا Lina");
            Assert.Contains("layout right-to-left", screen);
            Assert.Contains("الأصناف!", screen);
            // The app's static "lang" property, read on the phone's main thread, is 2 after
            // choosing Arabic; the stored LangID follows as the string "2", and becomes "1" again
            // for English.
            Assert.Equal(2, phone.Read("CalneLor.App", "lang"));
            Assert.Equal("2", SignInTests.Stored(phone, "LangID"));
            phone.Do("menu");
            phone.Do("tap اللغة");
            phone.Do("tap English");
            screen = phone.WaitFor("Hello Lina");
            Assert.Contains("layout left-to-right", screen);
            Assert.Contains("Category!", screen);
            Assert.Equal("1", SignInTests.Stored(phone, "LangID"));
        }

        [Fact]
        public void TheLoginPageChoiceIsSavedAndRestoredAfterARestart()
        {
            string storage;
            using (var phone = new PhoneHost())
            {
                storage = phone.Storage;
                // A fresh storage folder opens on the login page with Jordan selected; its path is
                // kept so the later runs start from the files this run writes.
                phone.WaitFor("\"Jordan\" (selected)");
                phone.Do("tap العربيه");
                Assert.Contains("layout right-to-left", phone.WaitFor("\"الأردن\" (selected)"));
            }
            // A new PhoneHost loads the app afresh, so only the storage folder can carry the
            // Arabic choice into this run.
            using (var phone = new PhoneHost(storage))
            {
                var screen = phone.WaitFor("\"الأردن\" (selected)");
                Assert.Contains("layout right-to-left", screen);
                Assert.Contains("[التالي]", screen);
                phone.Do("tap English");
                Assert.Contains("layout left-to-right", phone.WaitFor("\"Jordan\" (selected)"));
            }
            // A third run on the same folder shows that the switch back to English was saved as
            // well.
            using (var phone = new PhoneHost(storage))
                Assert.Contains("[Next]", phone.WaitFor("\"Jordan\" (selected)"));
        }
    }
}
