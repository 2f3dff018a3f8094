using Android.Views;
using Xamarin.Forms;

[assembly: Dependency(typeof(CalneLor.Droid.EnvironmentService))]
namespace CalneLor.Droid
{
    /// <summary>
    /// Colours the status bar; dark icons are asked for on light colours.
    /// </summary>
    public class EnvironmentService : CustomControl.IEnvironment
    {
        public void SetStatusBarColor(System.Drawing.Color color, bool darkStatusBarTint)
        {
            var window = Xamarin.Essentials.Platform.CurrentActivity.Window;
            window.SetStatusBarColor(Android.Graphics.Color.Argb(color.A, color.R, color.G, color.B));
            window.DecorView.SystemUiVisibility = darkStatusBarTint ? (StatusBarVisibility)SystemUiFlags.LightStatusBar : StatusBarVisibility.Visible;
        }
    }
}
