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
    }
}
