/*
 * Shows the item categories for the current country as a grid of image and title cards, then opens
 * the item page for a tapped category. The constructor builds the list and its card template, then
 * starts LoadData without awaiting it. LoadData fills the shared _LstCategory field. The selection
 * handler passes that same list, plus the tapped item's position in it, to the next page. Both
 * paths use the page's IsBusy flag as a simple guard, so a tap that arrives while a load is
 * running is ignored.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;

namespace CalneLor.Views
{
    public class CategoryPage : ContentPage
    {
        /// <summary>
        /// Filled only by LoadData. The selection handler reads it, so it is null until the first
        /// request succeeds.
        /// </summary>
        private ObservableCollection<Item_Category> _LstCategory;
        private CollectionView lstVCategory;

        /// <summary>
        /// Fetches categories, binds them, then registers the push token; a failed request is
        /// shown in an alert and leaves the list as it was.
        /// </summary>
        private async Task LoadData()
        {
            // A second call made while a load is in progress returns at once instead of starting
            // another request.
            if (IsBusy) { return; }

            try
            {
                IsBusy = true;


                // The country ID is appended to the path. For example, CountryID 5 requests
                // Constants.URL + "/Get_Item_Category/5".
                _LstCategory = await Utils.GetAsync<ObservableCollection<Item_Category>>(string.Format(Constants.URL + "/Get_Item_Category/{0}", App._Country.CountryID), "");

                lstVCategory.ItemsSource = _LstCategory;

                // The offset is animated to zero over 1000 ms, and the token step waits for this
                // to finish.
                await lstVCategory.TranslateTo(0, 0, 1000, Easing.SinInOut);

                // The token is sent only when a client is set and a token was saved earlier. If
                // this post fails, the categories stay bound and only the alert appears.
                if (App._Client != null && Application.Current.Properties.ContainsKey("Fcmtocken"))
                {
                    var FCMToken = Application.Current.Properties["Fcmtocken"].ToString();
                    var Device_Platform = Xamarin.Essentials.DeviceInfo.Platform.ToString();
                    // The current token is saved as the old token before the server is told about
                    // it.
                    Application.Current.Properties["OldFcmtocken"] = FCMToken;
                    await Application.Current.SavePropertiesAsync();
                    Client_Token token = new Client_Token();
                    token.ClientID = App._Client.ClientID;
                    token.FcmTokens = FCMToken;
                    token.DevicePlatform = Device_Platform;
                    await Utils.PostAsync<long>(Constants.URL + "/Update_FCMToken", token, "", "");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("ERR", ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
                GC.Collect();
            }
        }

        public CategoryPage()
        {
            lstVCategory = new CollectionView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,

                SelectionMode = SelectionMode.Single,
                Margin = 5,
                ItemTemplate = new DataTemplate(() =>
                {
                    var imgSource = new Image
                    {
                        HeightRequest = 100,
                        WidthRequest = 100,
                        Aspect = Aspect.AspectFill,
                    };
                    // Each card binds to the image and name properties of its own Item_Category.
                    imgSource.SetBinding(Image.SourceProperty, "ImgSource");

                    var lblTitle = new Label
                    {
                        TextColor = Color.Black,
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                    };
                    // The name property is chosen by language when each card is built, so English
                    // shows CategoryNameF and any other language shows CategoryNameL.
                    lblTitle.SetBinding(Label.TextProperty, App.lang == (int)Utils.Lang.English ? "CategoryNameF" : "CategoryNameL");

                    var inlayout = new StackLayout
                    {
                        Margin = 3,
                        IsClippedToBounds = true,
                        Orientation = StackOrientation.Vertical,
                        Children = {
                         imgSource,
                             lblTitle,
                         },
                    };

                    var ctnt = new Frame
                    {
                        BackgroundColor = Color.White,
                        BorderColor = Color.White,
                        HasShadow = true,
                        Margin = 5,
                        Padding = 0,
                        IsClippedToBounds = true,
                        Content = inlayout
                    };

                    return new StackLayout
                    {
                        Children = {
                        ctnt,
                    }
                    };
                })
            };

            On<iOS>().SetUseSafeArea(true);

            Title = App.lang == (int)Utils.Lang.English ? "Greater Ixtavia Restaurant" : "مطعم بستان النخيل";
            // Right-to-left is used only when App.lang equals 2. Any other value keeps
            // left-to-right.
            FlowDirection = App.lang == 2 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            lstVCategory.SelectionChanged += LstVCategory_SelectionChanged;

            var layout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { lstVCategory }
            };
            Content = layout;

            Command LoadItems = new Command(async () =>
                   {
                        await LoadData();
                   });
            // Execute does not wait for the load, so the page appears with an empty list that
            // fills once the request returns.
            LoadItems.Execute(null);
        }

        /// <summary>
        /// Opens ItemNewPage for the tapped category and always clears the selection afterwards, so
        /// the same card can be tapped again.
        /// </summary>
        private async void LstVCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsBusy) { return; }

            try
            {
                IsBusy = true;
                var myCategory = e.CurrentSelection.FirstOrDefault() as Item_Category;

                // A clear or empty selection ends here, but the finally block still resets IsBusy.
                if (myCategory == null)
                {
                    return;
                }

                // The position in the loaded list tells the next page which category to start on.
                // For example, tapping the third card passes 2.
                var indxC = _LstCategory.IndexOf(myCategory);

                await Navigation.PushAsync(new ItemNewPage(indxC, _LstCategory, 0));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Err", ex.Message, "OK");
            }
            finally
            {
                // Clearing the selection fires SelectionChanged again. IsBusy is still true at
                // that point, so that nested call returns at the guard before the flag is reset.
                lstVCategory.SelectedItem = null;
                IsBusy = false;
                GC.Collect();
            }
        }
    }
}
