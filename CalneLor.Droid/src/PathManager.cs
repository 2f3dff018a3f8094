using Android.Views;
using Xamarin.Forms;

[assembly: Dependency(typeof(CalneLor.Droid.PathManager))]
namespace CalneLor.Droid
{
    /// <summary>
    /// Lays the whole window out right to left for Arabic and left to right for English.
    /// </summary>
    public class PathManager : IPathManager
    {
        public void SetLayoutRTL()
        {
            Xamarin.Essentials.Platform.CurrentActivity.Window.DecorView.LayoutDirection = LayoutDirection.Rtl;
        }

        public void SetLayoutLTR()
        {
            Xamarin.Essentials.Platform.CurrentActivity.Window.DecorView.LayoutDirection = LayoutDirection.Ltr;
        }
    }
}
