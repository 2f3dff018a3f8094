/*
 * Drives a home screen that fetches categories, promotion banners and recommended items for the
 * current country, shows a greeting and a cart badge, and routes taps to item, cart and
 * order-tracking pages. The constructor starts both loads. LoadData fills the lists and only then
 * creates the five-second timer that advances the banner carousel, and OnAppearing and
 * OnDisappearing restart and stop that timer. The page-level IsBusy flag is shared by LoadData and
 * every tap handler, so input is ignored while any of them runs. Order tracking reloads on each
 * appearance for signed-in clients and shows its frame only when orders exist.
 */
using CalneLor.Resources;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalneLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewCategoryPage : ContentPage
    {

        /// <summary>
        /// Category list from the last load. The category, see-all and banner handlers pass it to
        /// ItemNewPage, so it is null until LoadData has fetched it.
        /// </summary>
        private ObservableCollection<Item_Category> _LstCategory;
        private System.Timers.Timer timer;
        private int BannerCount;
        /// <summary>
        /// Orders from the last tracking load, handed unchanged to the tracking popup. It stays
        /// null for guests.
        /// </summary>
        private ObservableCollection<My_Order_H> lstTrackOrder;
        /// <summary>
        /// Kept as a field so OnAppearing can rerun the same tracking load.
        /// </summary>
        private Command LoadTrackCommand;
        public NewCategoryPage()
        {
            InitializeComponent();
            // Executing a Command lets the constructor start async work without awaiting it, so
            // the constructor returns before any data arrives.
            var loadItemsCommand = new Command(async () => await LoadData());
            loadItemsCommand.Execute(null);

            // OnAppearing executes this same command, so a tracking load starts here and again on
            // every appearance, and two loads can overlap.
            LoadTrackCommand = new Command(async () => await LoadOrderTrackingData());
            LoadTrackCommand.Execute(null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            try
            {
                // The timer is null until LoadData succeeds. Stopping it keeps the carousel from
                // advancing while the page is hidden, and OnAppearing restarts it.
                if (timer != null && timer.Enabled)
                {
                    timer.Stop();
                }
            }
            catch (Exception ex)
            {
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Refreshes tracking each time the page is shown. It is not awaited, so the rest
                // of this method continues at once.
                LoadTrackCommand.Execute(null);
                await ScrolV.ScrollToAsync(0, 0, true);
                // The badge text is the number of entries in Utils.OderDObj, so three entries show
                // "3". Only a toolbar item whose ClassId is "Cart" gets the badge.
                var count = Utils.OderDObj.Count();
                if (this.ToolbarItems.Count > 0)
                {
                    var item = this.ToolbarItems.FirstOrDefault(r => r.ClassId == "Cart");
                    if (item != null)
                    {
                        DependencyService.Get<IToolbarItemBadgeService>().SetBadge(this, item, $"{count}", Color.FromHex("#761B17"), Color.White);
                    }
                }
                try
                {
                    if (timer != null)
                    {
                        if (!timer.Enabled)
                        {
                            timer.Start();
                        }
                    }
                }
                catch (Exception ex)
                {
                }
                // Repeats the greeting set in LoadData, so a sign-in or sign-out made while the
                // page was away shows on return. A lang value of 1 selects the English label.
                if (App._Client != null)
                {
                    lblName.Text = App._Client.ClientNameF;
                }
                else
                {
                    lblName.Text = App.lang == 1 ? "Guest" : "زائر";
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                GC.Collect();
            }
        }


        async Task LoadData()
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                // The three requests run one after another, each keyed by the country id. A
                // failure in any of them jumps to the alert and skips creating the timer.
                _LstCategory = await Utils.GetAsync<ObservableCollection<Item_Category>>($"{Constants.URL}/Get_Item_Category/{App._Country.CountryID}");
                var LstPromtion = await Utils.GetAsync<ObservableCollection<Promotion_Banner>>($"{Constants.URL}/Get_Promotion_Banner/{App._Country.CountryID}");
                this.lstVBanner.ItemsSource = LstPromtion;
                // The timer wraps the carousel back to the first banner after BannerCount.
                BannerCount = LstPromtion.Count();
                var lstRecommended = await Utils.GetAsync<ObservableCollection<Item_Info>>($"{Constants.URL}/Get_Recommended_Item/{App._Country.CountryID}");
                lstVv.ItemsSource = _LstCategory;
                lstRec.ItemsSource = lstRecommended;
                // Animates the banner view back to its untranslated position over 1000 ms.
                await lstVBanner.TranslateTo(0, 0, 1000, Easing.SinInOut);
                // Runs only for a signed-in client with a stored token. The current token is
                // copied to "OldFcmtocken" and saved before it is posted with the client id and
                // platform name.
                if (App._Client != null && Application.Current.Properties.ContainsKey("Fcmtocken"))
                {
                    string FCMToken = Application.Current.Properties["Fcmtocken"].ToString();
                    var Device_Platform = DeviceInfo.Platform.ToString();
                    Application.Current.Properties["OldFcmtocken"] = FCMToken;
                    await Application.Current.SavePropertiesAsync();
                    var Obj = new Client_Token();
                    Obj.ClientID = App._Client.ClientID;
                    Obj.FcmTokens = FCMToken;
                    Obj.DevicePlatform = Device_Platform;
                    await Utils.PostAsync<long>(Constants.URL + "/Update_FCMToken", Obj);
                }


                if (App._Client != null)
                {
                    lblName.Text = App._Client.ClientNameF;
                }
                else
                {
                    lblName.Text = App.lang == 1 ? "Guest" : "زائر";
                }
                // The timer is only created after a successful load, so BannerCount is already set
                // when the first tick arrives. Before that, OnAppearing and OnDisappearing see a
                // null timer and skip it.
                timer = new System.Timers.Timer();
                timer.Interval = 5000;
                timer.Elapsed += Timer_Elapsed;
                timer.Start();
            }
            catch (Exception ex)
            {
                await DisplayAlert("ERR", ex.Message, "Cancel");
            }
            finally
            {
                // Cleared on success, on failure and on early return, so later taps are accepted
                // again.
                IsBusy = false;
                GC.Collect();
            }
        }

        async Task LoadOrderTrackingData()
        {
            try
            {
                // Guests make no request, which leaves lstTrackOrder and frTrackOrder's visibility
                // unchanged.
                if (App._Client != null)
                {
                    lstTrackOrder = await Utils.GetAsync<ObservableCollection<My_Order_H>>($"{Constants.URL}/Get_OrderTracking/{App._Client.ClientID}");
                    frTrackOrder.IsVisible = lstTrackOrder.Count > 0;
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("ERR", ex.Message, "Cancel");
            }
        }

        /// <summary>
        /// Elapsed fires off the UI thread, so Position is changed only inside
        /// BeginInvokeOnMainThread.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // BannerCount is the number of banners from the last load. At the last index
                        // (BannerCount - 1) the carousel wraps back to 0. With 4 banners, positions
                        // run 0,1,2,3 and then 0 again.
                        if (lstVBanner.Position == BannerCount - 1)
                        {
                            lstVBanner.Position = 0;
                        }
                        else
                        {
                            lstVBanner.Position += 1;
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                });
            }
            catch (Exception ex)
            {

            }

        }
        private async void lstVv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                // Takes the first selected category. Its index in the shared list is passed along
                // with that same list, so ItemNewPage gets the tapped position.
                var obj = e.CurrentSelection.FirstOrDefault() as Item_Category;
                if (obj == null)
                    return;
                var p = _LstCategory.IndexOf(obj);
                await Navigation.PushAsync(new ItemNewPage(p, _LstCategory, 0));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Err", ex.Message, "OK");
            }
            finally
            {
                // Clearing the selection lets the same category be picked again. Any change event
                // this raises finds IsBusy set or an empty selection, and returns.
                lstVv.SelectedItem = null;
                IsBusy = false;
                GC.Collect();
            }
        }
        private async void lblSeeAll_Tapped(object sender, EventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                // Opens at category index 0 with the full list.
                await Navigation.PushAsync(new ItemNewPage(0, _LstCategory, 0));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Err", ex.Message, "OK");
            }
            finally
            {
                lstVv.SelectedItem = null;
                IsBusy = false;
                GC.Collect();
            }
        }
        private async void lstRec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                var obj = e.CurrentSelection.FirstOrDefault() as Item_Info;
                if (obj == null)
                    return;

                await Navigation.PushAsync(new ItemDetailsPage(obj));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Err", ex.Message, "OK");
            }
            finally
            {
                lstRec.SelectedItem = null;
                IsBusy = false;
                GC.Collect();
            }
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                // Failures here are swallowed with no alert.
                await Navigation.PushAsync(new CartPage());
            }
            catch (Exception ex)
            {

            }
            finally
            {
                IsBusy = false;
                GC.Collect();
            }
        }

        private async void tapAdv_Tapped(object sender, EventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                // The banner comes from the tapped view's BindingContext. A banner whose ItemID is
                // 0 is accepted but opens nothing.
                var Obj = (sender as Xamarin.Forms.View).BindingContext as Promotion_Banner;
                if (Obj == null)
                    return;

                if (Obj.ItemID != 0)
                {
                    // Unlike the other ItemNewPage calls, this one passes the banner's ItemID as
                    // the third argument instead of 0.
                    await Navigation.PushAsync(new ItemNewPage(0, _LstCategory, Obj.ItemID));
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Err", ex.Message, "OK");
            }
            finally
            {
                lstVv.SelectedItem = null;
                IsBusy = false;
                GC.Collect();
            }
        }

        private async void tapTrackOrder_Tapped(object sender, EventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                // Shown as an Rg popup over this page rather than pushed onto the navigation
                // stack.
                await PopupNavigation.Instance.PushAsync(new TrackMyOrderPage(lstTrackOrder));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Err", ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
                GC.Collect();
            }
        }
    }
}
