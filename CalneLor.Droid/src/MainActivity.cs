/*
 * Starts the app: sets the toolbar layout before the base OnCreate, initialises the libraries,
 * saves the screen size to Utils in device-independent units, then loads the shared App; the back
 * button reaches an open popup first and falls back to the default only when no popup takes it.
 */
using Android.App;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace CalneLor.Droid
{
    [Activity(Label = "CalneLor", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Acr.UserDialogs.UserDialogs.Init(this);
            Rg.Plugins.Popup.Popup.Init(this);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Firebase.FirebaseApp.InitializeApp(this);

            // The pages size their images by the screen in device-independent units.
            var metrics = Resources.DisplayMetrics;
            // E.g. 1080 pixels at density 2.625 gives 411, because the int cast drops the .43.
            Utils.width = (int)(metrics.WidthPixels / metrics.Density);
            Utils.height = (int)(metrics.HeightPixels / metrics.Density);

            LoadApplication(new App());
        }

        /// <summary>
        /// An open popup takes the back button first.
        /// </summary>
        public override void OnBackPressed()
        {
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }
    }
}
