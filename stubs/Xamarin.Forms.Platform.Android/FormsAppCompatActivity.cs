// Stand-in for Xamarin.Forms' Android platform (no Android here): the activity that runs a
// Xamarin.Forms application without a screen. It shows the main page, flyout details, navigation
// and modal pages with their Appearing and Disappearing, keeps the alerts and action sheets that wait
// for the user, fills the toolbar's menu with the current page's toolbar items and hands the back
// button to the pages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.AppCompat.App;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        readonly List<Page> modals = new List<Page>();
        Page menuPage;
        List<ToolbarItem> menuItems = new List<ToolbarItem>();

        public static int ToolbarResource { get; set; }

        public Application FormsApplication { get; private set; }
        public AndroidX.AppCompat.Widget.Toolbar Toolbar { get; private set; }
        /// <summary>Alerts (AlertArguments) and action sheets (ActionSheetArguments) on screen, oldest first.</summary>
        public List<object> Dialogs { get; } = new List<object>();
        public IReadOnlyList<Page> ModalStack => modals;
        /// <summary>Page changes made by the navigation renderers, oldest first.</summary>
        public List<string> Transitions { get; } = new List<string>();

        protected void LoadApplication(Application application)
        {
            FormsApplication = application;
            var root = new global::Android.Views.ViewGroup(this);
            SetContentView(root);
            Toolbar = (AndroidX.AppCompat.Widget.Toolbar)LayoutInflater.Inflate(ToolbarResource, root);
            application.NavigationProxy.Inner = new ModalNavigation(this);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Dialogs.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Dialogs.Add(args));
            application.DescendantAdded += (s, e) => Platform.Attach(e.Element, this);
            application.PropertyChanging += (s, e) =>
            {
                if (e.PropertyName != nameof(Application.MainPage) || application.MainPage == null) return;
                foreach (var modal in modals.AsEnumerable().Reverse()) ((IPageController)modal).SendDisappearing();
                modals.Clear();
                ((IPageController)application.MainPage).SendDisappearing();
            };
            application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Show(application.MainPage); };
            PopupNavigation.Instance.Pushing += (s, page) => Platform.Attach(page, this);
            Show(application.MainPage);
            application.SendStart();
        }

        internal void Show(Page page)
        {
            Platform.Attach(page, this);
            UpdateToolbar();
            ((IPageController)page).SendAppearing();
        }

        /// <summary>The page on top: the last modal page or the main page, down through flyout details and navigation stacks.</summary>
        public Page CurrentPage
        {
            get
            {
                var page = modals.LastOrDefault() ?? FormsApplication.MainPage;
                while (true)
                {
                    if (page is FlyoutPage flyout) page = flyout.Detail;
                    else if (page is NavigationPage navigation) page = navigation.CurrentPage;
                    else return page;
                }
            }
        }

        /// <summary>Puts the toolbar items of the page shown (the current one by default) in the toolbar's menu when the page or its items change.</summary>
        public void UpdateToolbar(Page shown = null)
        {
            var page = shown ?? CurrentPage;
            Toolbar.Title = page?.Title;
            if (page == menuPage && page.ToolbarItems.SequenceEqual(menuItems)) return;
            menuPage = page;
            menuItems = page?.ToolbarItems.ToList() ?? new List<ToolbarItem>();
            Toolbar.Menu.Clear();
            foreach (var item in menuItems)
                Toolbar.Menu.Add(item.Text).SetIcon(new IconDrawable((item.IconImageSource as FileImageSource)?.File));
        }

        /// <summary>The back button: the top modal page, else the main page, may keep it; else the activity ends.</summary>
        public override void OnBackPressed()
        {
            var modal = modals.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed()) FormsApplication.NavigationProxy.PopModalAsync();
                return;
            }
            if (FormsApplication.MainPage?.SendBackButtonPressed() != true) base.OnBackPressed();
        }

        sealed class IconDrawable : Drawable
        {
            public IconDrawable(string file) { File = file; }
            public string File { get; }
            public override void Draw(Canvas canvas) { }
        }

        sealed class ModalNavigation : INavigation
        {
            readonly FormsAppCompatActivity activity;
            public ModalNavigation(FormsAppCompatActivity activity) { this.activity = activity; }

            Page Top => activity.modals.LastOrDefault() ?? activity.FormsApplication.MainPage;
            public IReadOnlyList<Page> ModalStack => activity.modals;
            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);
            public Task PushModalAsync(Page page, bool animated)
            {
                var below = Top;
                activity.modals.Add(page);
                ((IPageController)below).SendDisappearing();
                activity.Show(page);
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);
            public Task<Page> PopModalAsync(bool animated)
            {
                var page = activity.modals.Last();
                activity.modals.Remove(page);
                ((IPageController)page).SendDisappearing();
                activity.UpdateToolbar();
                ((IPageController)Top).SendAppearing();
                return Task.FromResult(page);
            }

            static Exception NotSupportedGlobally() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            public void InsertPageBefore(Page page, Page before) => throw NotSupportedGlobally();
            public Task<Page> PopAsync() => throw NotSupportedGlobally();
            public Task<Page> PopAsync(bool animated) => throw NotSupportedGlobally();
            public Task PopToRootAsync() => throw NotSupportedGlobally();
            public Task PopToRootAsync(bool animated) => throw NotSupportedGlobally();
            public Task PushAsync(Page page) => throw NotSupportedGlobally();
            public Task PushAsync(Page page, bool animated) => throw NotSupportedGlobally();
            public void RemovePage(Page page) => throw NotSupportedGlobally();
        }
    }
}
