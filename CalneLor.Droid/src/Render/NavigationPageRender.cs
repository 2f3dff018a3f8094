/*
 * Turns off transition animation for push, pop and pop-to-root on Android NavigationPages. Each
 * override ignores the caller's animated flag and calls the base renderer with false.
 */
using Android.Content;
using CalneLor.Droid.Render;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(NavigationPage), typeof(NavigationPageRender))]
namespace CalneLor.Droid.Render
{
    public class NavigationPageRender : NavigationPageRenderer
    {
        public NavigationPageRender(Context context) : base(context) { }

        protected override Task<bool> OnPushAsync(Xamarin.Forms.Page view, bool animated)
        {
            // Passing false makes the new page appear at once, even when PushAsync asked for
            // animation.
            return base.OnPushAsync(view, false);
        }
        protected override Task<bool> OnPopViewAsync(Xamarin.Forms.Page page, bool animated)
        {
            return base.OnPopViewAsync(page, false);
        }
        protected override Task<bool> OnPopToRootAsync(Xamarin.Forms.Page page, bool animated)
        {
            return base.OnPopToRootAsync(page, false);           
        }
    }
}
