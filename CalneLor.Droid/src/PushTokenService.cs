using Firebase.Messaging;

namespace CalneLor.Droid
{
    /// <summary>
    /// Keeps the token the push service hands out under "Fcmtocken", where the home page reads it
    /// to register the signed-in client's device.
    /// </summary>
    public class PushTokenService : FirebaseMessagingService
    {
        public override async void OnNewToken(string token)
        {
            Xamarin.Forms.Application.Current.Properties["Fcmtocken"] = token;
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }
    }
}
