// Stand-in for Rg.Plugins.Popup (not served by the registry): popup pages stacked over the app's
// page. A pushed popup belongs to the application, appears, and stays on top until popped; the
// back button closes the top one. The phone's platform shows the stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(Context context) { }

        /// <summary>
        /// Gives the back button to the top popup: it closes unless the page keeps it. With no
        /// popup the activity's own handler runs.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = Services.PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (!top.SendBackButtonPressed())
                Services.PopupNavigation.Instance.PopAsync();
            return true;
        }
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }

    public class MoveAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public Animations.MoveAnimation Animation { get; set; }

        /// <summary>A popup does not keep the back button: it closes.</summary>
        protected override bool OnBackButtonPressed() => false;
    }
}

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<Pages.PopupPage> PopupStack { get; }
        /// <summary>Raised before a pushed popup appears, so the platform can take it in.</summary>
        event EventHandler<Pages.PopupPage> Pushing;
        Task PushAsync(Pages.PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new Navigation();

        sealed class Navigation : IPopupNavigation
        {
            readonly List<Pages.PopupPage> stack = new List<Pages.PopupPage>();
            public IReadOnlyList<Pages.PopupPage> PopupStack => stack;
            public event EventHandler<Pages.PopupPage> Pushing;

            public Task PushAsync(Pages.PopupPage page, bool animate = true)
            {
                if (stack.Contains(page))
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                page.Parent = Application.Current;
                Pushing?.Invoke(this, page);
                stack.Add(page);
                ((IPageController)page).SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                if (stack.Count == 0)
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                Remove(stack[stack.Count - 1]);
                return Task.CompletedTask;
            }

            public Task PopAllAsync(bool animate = true)
            {
                while (stack.Count > 0) Remove(stack[stack.Count - 1]);
                return Task.CompletedTask;
            }

            void Remove(Pages.PopupPage page)
            {
                stack.Remove(page);
                ((IPageController)page).SendDisappearing();
                page.Parent = null;
            }
        }
    }
}
