/*
 * Checks that home registers the signed-in client's push token: it waits up to 10 seconds for the
 * service to hold one, then requires exactly one, equal to the Fcmtocken stored on the phone.
 */
using System.Linq;
using Xunit;

namespace CalneLor.Tests
{
    [Collection("phone")]
    public class PushTokenTests
    {
        readonly Service service;
        public PushTokenTests(Service service) { this.service = service; }

        [Fact]
        public void HomeRegistersThePushTokenOfASignedInClientWithTheService()
        {
            using var phone = service.SignedIn(out var clientId);
            // SpinUntil just returns false on timeout; the Single assert below then fails if no
            // token arrived.
            System.Threading.SpinWait.SpinUntil(() => ServiceState.Of(s => s.Tokens.Any(t => t.ClientID == clientId)), 10000);
            var token = SignInTests.Stored(phone, "Fcmtocken");
            Assert.False(string.IsNullOrEmpty(token));
            var held = ServiceState.Of(s => s.Tokens.Where(t => t.ClientID == clientId).ToList());
            Assert.Equal(token, Assert.Single(held).FcmTokens);
        }
    }
}
