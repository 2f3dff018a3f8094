// Stand-in for Firebase Cloud Messaging (push and sign-in services are not rebuilt): when the app
// starts it, the push service hands each of the app's messaging services a new token on the main
// thread, as it does for a fresh install. No message is ever pushed.
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Firebase.Messaging;

namespace Firebase
{
    public class FirebaseApp
    {
        public static FirebaseApp InitializeApp(Context context)
        {
            var token = Guid.NewGuid().ToString("N");
            foreach (var type in context.GetType().Assembly.GetTypes().Where(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var service = (FirebaseMessagingService)Activator.CreateInstance(type);
                new Handler(Looper.MainLooper).Post(() => service.OnNewToken(token));
            }
            return new FirebaseApp();
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService
    {
        public virtual void OnNewToken(string token) { }
    }
}
