/*
 * Shows a fading logo, then picks the app's first real page from what is stored on the device.
 * OnAppearing applies a saved language and reads the profile that the sign-up page stores under
 * "ClientInfo". It opens MainPage when a named profile exists, and otherwise the login page inside
 * a NavigationPage. Before MainPage it sets App._Country from the web service's country list,
 * using the saved id or falling back to the first entry. Any exception shows an alert and still
 * ends on the login page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CalneLor.Helper;
using CalneLor.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace CalneLor.Views
{
    public class SplahScreenPage : ContentPage
    {
        Image imgSplash;


        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // About four seconds pass before any routing: a 2.5-second fade up from zero
                // opacity, then a 1.5-second pause.
                await imgSplash.FadeTo(1, 2500);
                await Task.Delay(1500);
                IsBusy = true;

                if (Application.Current.Properties.ContainsKey("LangID"))
                    App.lang = Convert.ToInt32(Application.Current.Properties["LangID"]);

                if (Application.Current.Properties.ContainsKey("ClientInfo"))
                {
                    App._Client = JsonConvert.DeserializeObject<Client_Info>(Application.Current.Properties["ClientInfo"].ToString(), Utils._serializerSettings);
                    // The name is read before the null test, so a null profile throws here and
                    // lands in the catch, which tells of the error and also opens the login page.
                    if (string.IsNullOrWhiteSpace(App._Client.ClientNameF) || App._Client == null)
                    {
                        Application.Current.MainPage = new NavigationPage(new NewLoginPage());
                        return;
                    }
                    if (Preferences.ContainsKey("CountryID"))
                    {
                        // When the saved id matches no country in the fetched list, the first
                        // country is used instead.
                        int ID = Preferences.Get("CountryID", 0);
                        var _Country = await Utils.GetAsync<ObservableCollection<Country>>(string.Format(Constants.URL + "/Get_Country"));

                        App._Country = _Country.Where(t => t.CountryID == ID).FirstOrDefault();
                        if (App._Country == null)
                            App._Country = _Country.FirstOrDefault();
                    }
                    else
                    {
                        var _Country = await Utils.GetAsync<ObservableCollection<Country>>(string.Format(Constants.URL + "/Get_Country"));
                        App._Country = _Country.FirstOrDefault();
                        // The choice made on this first run is saved so that later starts find it
                        // under the same key.
                        Preferences.Set("CountryID", App._Country.CountryID);
                    }

                    Application.Current.MainPage = new MainPage();
                }
                else
                {
                    Application.Current.MainPage = new NavigationPage(new NewLoginPage());
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("ERR", ex.Message, "OK");
                Application.Current.MainPage = new NavigationPage(new NewLoginPage());
            }
        }
        public SplahScreenPage()
        {
            On<iOS>().SetUseSafeArea(true);
            BackgroundColor = Color.White;
            // Starts fully transparent so the fade in OnAppearing can bring it in; width and
            // height are both half of Utils.height, keeping the logo's box square.
            imgSplash = new Image
            {
                Opacity = 0,
                Source = ImageSource.FromFile("img_logo.png"),
                HeightRequest = Utils.height * .5,
                WidthRequest = Utils.height * .5,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var imgVisa = new Image
            {
                WidthRequest = 55,
                HeightRequest = 55,
                Source = "card_visa",
            };
            var imgMaster = new Image
            {
                WidthRequest = 55,
                HeightRequest = 55,
                Source = "card_master",
            };
            var StackVisa = new StackLayout
            {
                Children = { imgVisa, imgMaster },
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };
            var stack = new StackLayout
            {
                Children = { imgSplash, StackVisa }
            };
            Content = stack;

        }
    }

}
