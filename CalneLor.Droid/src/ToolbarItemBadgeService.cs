/*
 * Puts a badge on a toolbar item in the current Android activity, as the IToolbarItemBadgeService
 * dependency. It finds the activity's toolbar and matches the item to a menu entry by its index in
 * the page's ToolbarItems. It then passes the text and colors to BadgeDrawable.SetBadgeText.
 */
using Android.Graphics.Drawables;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using AndroidX.AppCompat.Widget;
using Android.Views;
using Xamarin.Essentials;
using System;
using Xamarin.Forms;

[assembly: Dependency(typeof(CalneLor.Droid.ToolbarItemBadgeService))]
namespace CalneLor.Droid
{
    public class ToolbarItemBadgeService : IToolbarItemBadgeService
    {
        public void SetBadge(Page page, ToolbarItem item, string value, Color backgroundColor, Color textColor)
        {
            // Android views may only be changed on the UI thread, so SetBadge can return before
            // the badge is set.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                var appToolbar = Xamarin.Essentials.Platform.CurrentActivity.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
                if (appToolbar != null && !string.IsNullOrEmpty(value))
                {
                    var toolBarItemIndex = page.ToolbarItems.IndexOf(item);
                    if (appToolbar.Menu.Size() > toolBarItemIndex)
                    {
                        var menuItemView = appToolbar.Menu.GetItem(toolBarItemIndex);
                        BadgeDrawable.SetBadgeText(Xamarin.Essentials.Platform.CurrentActivity, menuItemView, value, backgroundColor.ToAndroid(), textColor.ToAndroid());
                    }
                }
            });
        }
    }
}
