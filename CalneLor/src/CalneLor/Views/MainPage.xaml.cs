/*
 * Builds the app's flyout shell: a side menu of localized entries whose taps replace the Detail
 * area with a fresh NavigationPage, plus buttons that hand off to the browser, social apps and the
 * phone dialer. The constructor picks label text, flow direction and menu titles from App.lang
 * once, so the language must already be set when this page is created. While App._Client is null,
 * entries that need a signed-in user push a modal login page instead. A "LoadHome" message from
 * any ContentPage resets Detail to the category page and closes the flyout.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using CalneLor.Views;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CalneLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : FlyoutPage
    {
        /// <summary>
        /// Bound to navigationList; the tap handler dispatches on each entry's Id, not on its list
        /// position or TargetType, so Ids must keep matching the switch cases.
        /// </summary>
        List<MasterPageItem> menuItems;
        Loyality Points;

        public MainPage()
        {

            this.InitializeComponent();
            // A lang of 1 gives English; any other value gives the Arabic text.
            lblTerms.Text = App.lang == 1 ? "Terms And Condition" : "الشروط والاحكام";

            // Subscribed with this page as subscriber, so the handler runs for "LoadHome" sent by
            // any ContentPage and builds a new category page each time.
            MessagingCenter.Subscribe<ContentPage>(this, "LoadHome", async sender =>
            {
                this.Detail = new NavigationPage(new NewCategoryPage());
                if (Device.RuntimePlatform == Device.Android)
                {
                    // On Android a 100 ms pause comes between swapping Detail and hiding the
                    // flyout; other platforms hide it at once.
                    await Task.Delay(100);
                }
                IsPresented = false;
            });

            // Only lang 2 turns on right-to-left, so a lang of 3 would show Arabic titles laid out
            // left to right.
            FlowDirection = App.lang == 2 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            NavigationPage.SetHasNavigationBar(this, false);
            // Popover makes the menu overlay Detail, and IsPresented = false is what dismisses it
            // in the handlers.
            FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover;
            Points = new Loyality();

            menuItems = new List<MasterPageItem>
            {
                new MasterPageItem {Id = 1, TargetType= typeof(NewCategoryPage), Title = App.lang == 1 ? "Home" : "الرئيسية", Icon="ic_home.png"},
                new MasterPageItem {Id = 2, TargetType= typeof(NewMyOrderPage) , Title = App.lang == 1 ? "My Orders" : "طلباتي", Icon="ic_myorders.png"},
                new MasterPageItem {Id = 3, TargetType= typeof(BookTablePage), Title = App.lang == 1 ? "Book a Table" : "حجز طاولة", Icon="ic_booktable.png"},
                new MasterPageItem {Id = 4, TargetType= typeof(RedeemPage), Title = App.lang == 1 ? "Loyalty Points" : "نقاط الولاء", Icon="ic_reward.png"},

                new MasterPageItem {Id = 5, TargetType= typeof(NotificationPage), Title = App.lang == 1 ? "Notifications" : "التنبيهات", Icon="ic_notifications.png", IsSwitch=false},
                new MasterPageItem {Id = 6, TargetType= typeof(ProfilePage), Title= App.lang == 1 ? "My Profile" : "حسابي", Icon="ic_myprofile.png"},
                new MasterPageItem {Id = 7, TargetType= typeof(LanguagePage), Title= App.lang == 1 ? "Language" : "اللغة", Icon="ic_language.png"},
                 new MasterPageItem {Id = 8, TargetType= typeof(FeedbackPage), Title= App.lang == 1 ? "Feedback" : "الاقتراحات", Icon="ic_feedback.png"},
                 new MasterPageItem {Id = 9, TargetType= typeof(BranchPage), Title= App.lang == 1 ? "Our Branches" : "فروعنا", Icon="ic_branch.png"},
                  new MasterPageItem {Id = 10, TargetType= typeof(BranchPage), Title= App.lang == 1 ? "Developed By DALTENOR" : "تطوير شركة DALTENOR", Icon="ic_development.png"},
            };

            navigationList.ItemsSource = menuItems;

        }
        /// <summary>
        /// Maps the tapped entry's Id to an action. Most Ids swap Detail, some first require a
        /// signed-in client, and Id 10 opens a website. The finally block runs after every path,
        /// including the early returns, so the flyout always closes and the selection is cleared.
        /// </summary>
        private async void navigationList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // A tapped item that is not a MasterPageItem becomes null here and ends the
                // handler, though finally still closes the flyout.
                var item = e.Item as MasterPageItem;

                if (item == null)
                    return;

                switch (item.Id)
                {
                    case 1: //This is Category Page
                        this.Detail = new NavigationPage(new NewCategoryPage());
                        break;
                    case 2:
                        // With no client, the login page is pushed modally and Detail is left
                        // unchanged; the return still passes through finally, so the flyout closes
                        // behind the modal.
                        if (App._Client == null)
                        {
                            await Navigation.PushModalAsync(new NavigationPage(new NewLoginPage()));
                            return;
                        }
                        this.Detail = new NavigationPage(new NewMyOrderPage());
                        break;

                    case 3: //This is BookTable Page
                        if (App._Client == null)
                        {
                            await Navigation.PushModalAsync(new NavigationPage(new NewLoginPage()));
                            return;
                        }
                        this.Detail = new NavigationPage(new BookTablePage());
                        break;

                    case 4: //This is Rewards/Loyality Page
                        if (App._Client == null)
                        {
                            await Navigation.PushModalAsync(new NavigationPage(new NewLoginPage()));
                            return;
                        }
                        this.Detail = new NavigationPage(new RedeemPage());
                        break;

                    // Notifications, language and branches open without a signed-in client.
                    case 5: //This is Notification_Page
                        this.Detail = new NavigationPage(new NotificationPage());
                        break;

                    case 6: //This is My Profile Page
                        if (App._Client == null)
                        {
                            await Navigation.PushModalAsync(new NavigationPage(new NewLoginPage()));
                            return;
                        }
                        this.Detail = new NavigationPage(new ProfilePage());
                        break;

                    case 7: //This is Language Page
                        this.Detail = new NavigationPage(new LanguagePage());
                        break;

                    case 8: //This is Feedback Page
                        if (App._Client == null)
                        {
                            await Navigation.PushModalAsync(new NavigationPage(new NewLoginPage()));
                            return;
                        }
                        this.Detail = new NavigationPage(new FeedbackPage());
                        break;

                    case 9: //This is Branch Page
                        this.Detail = new NavigationPage(new BranchPage());
                        break;

                    case 10: //This opens the developer's website
                        // TryOpenAsync returns false instead of opening when nothing can handle
                        // the URI; that result is not checked.
                        await Launcher.TryOpenAsync("http://developer.example/");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from building a page or navigating is shown to the user with its
                // message rather than propagating out of the async void handler.
                await DisplayAlert("Err", ex.Message, "OK");
            }
            finally
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    await Task.Delay(100);
                }

                IsPresented = false;
                // Clearing the selection removes the highlight so no entry looks current after the
                // flyout closes.
                navigationList.SelectedItem = null;
            }
        }

        /// <summary>
        /// Each link handler hands off to an external app and discards any exception, so a failed
        /// launch leaves the page as it was.
        /// </summary>
        private async void FacebookImageButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Launcher.TryOpenAsync("https://m.facebook.com/ExampleRestaurant/");
            }
            catch (Exception)
            {

            }

        }

        private async void InstaImageButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Launcher.TryOpenAsync("https://www.instagram.com/examplerestaurant/");
            }
            catch (Exception)
            {

            }
        }

        private void CallImageButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // PhoneDialer.Open throws when the device cannot dial; that exception is discarded
                // here.
                PhoneDialer.Open("96260000000");
            }
            catch (Exception)
            {

            }
        }

        private async void tapTerms_Tapped(object sender, EventArgs e)
        {
            try
            {
                // SystemPreferred opens the page in the platform's in-app browser where available
                // instead of leaving the app.
                await Browser.OpenAsync("https://restaurant.example/TermsAndCondition.html", BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {

            }
        }
    }

}
