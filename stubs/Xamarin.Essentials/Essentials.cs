// Stand-in for Xamarin.Essentials: the served 1.8.1 throws NotImplementedInReferenceAssemblyException
// off a device. Preferences are kept in a file in the app's storage; MainThread is the phone's main
// looper; Launcher, Browser, PhoneDialer and Map start the device's apps through an intent, which
// the phone's screen shows; Geolocation is the device's GPS: the location in CALNELOR_LOCATION
// ("latitude,longitude"), FeatureNotEnabledException when none is set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle) { CurrentActivity = activity; }

        internal static Task Start(string action, string uri)
        {
            CurrentActivity.StartActivity(new Intent(action, Android.Net.Uri.Parse(uri)));
            return Task.CompletedTask;
        }
    }

    public static class Preferences
    {
        static readonly object gate = new object();

        static string File => Path.Combine(Platform.CurrentActivity.FilesDir.AbsolutePath, "preferences.json");

        static Dictionary<string, string> Load() =>
            System.IO.File.Exists(File) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, string>();

        public static bool ContainsKey(string key) { lock (gate) return Load().ContainsKey(key); }

        public static int Get(string key, int defaultValue)
        {
            lock (gate) return Load().TryGetValue(key, out var value) ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void Set(string key, int value)
        {
            lock (gate)
            {
                var all = Load();
                all[key] = value.ToString(CultureInfo.InvariantCulture);
                System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(all));
            }
        }
    }

    public static class MainThread
    {
        /// <summary>
        /// Always posts to the main looper, even when called on the main thread, where
        /// Xamarin.Essentials runs the action at once.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action) => new Handler(Looper.MainLooper).Post(action);
    }

    public struct DevicePlatform
    {
        readonly string name;
        DevicePlatform(string name) { this.name = name; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public override string ToString() => name;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public static class Launcher
    {
        /// <summary>
        /// Gives true without checking that any app can take the address, unlike
        /// Xamarin.Essentials, which gives false when none can.
        /// </summary>
        public static async Task<bool> TryOpenAsync(string uri)
        {
            await Platform.Start(Intent.ActionView, uri);
            return true;
        }
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        /// <summary>
        /// The launch mode is ignored: every address goes to a view intent, where
        /// Xamarin.Essentials opens SystemPreferred in a custom tab.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => Platform.Start(Intent.ActionView, uri);
    }

    public static class PhoneDialer
    {
        /// <summary>
        /// A null or blank number is not checked here, where Xamarin.Essentials throws
        /// ArgumentNullException for it.
        /// </summary>
        public static void Open(string number) => Platform.Start(Intent.ActionDial, "tel:" + number);
    }

    public class Location
    {
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public enum NavigationMode { None, Default, Driving, Walking }

    public class MapLaunchOptions
    {
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        /// <summary>Opens the map app at the place, with directions there when a way of travel is asked for.</summary>
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            var at = string.Format(CultureInfo.InvariantCulture, "{0},{1}", location.Latitude, location.Longitude);
            var mode = options.NavigationMode == NavigationMode.Driving ? "&mode=d" : options.NavigationMode == NavigationMode.Walking ? "&mode=w" : "";
            return Platform.Start(Intent.ActionView, $"geo:{at}?q={at}{mode}");
        }
    }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { DesiredAccuracy = accuracy; Timeout = timeout; }
        public GeolocationAccuracy DesiredAccuracy { get; }
        public TimeSpan Timeout { get; }
    }

    public static class Geolocation
    {
        /// <summary>
        /// The request's accuracy and timeout and the cancellation token are ignored.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            var setting = Environment.GetEnvironmentVariable("CALNELOR_LOCATION");
            if (string.IsNullOrWhiteSpace(setting))
                throw new FeatureNotEnabledException("Location services are not enabled on the device.");
            var parts = setting.Split(',');
            return Task.FromResult(new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message) { }
    }
}
