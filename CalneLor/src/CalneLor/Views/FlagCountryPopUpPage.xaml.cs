/*
 * Shows a popup listing countries; picking one stores it as the app-wide country, replaces the
 * main page with a new navigation stack rooted at the login page, and then closes all popups. The
 * list comes in through the constructor and is bound only when the popup appears.
 */
using CalneLor.Models;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalneLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlagCountryPopUpPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        ObservableCollection<Country> _lstCountry;

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            using (Acr.UserDialogs.UserDialogs.Instance.Loading())
            {
                try
                {
                    // Binding happens inside a loading indicator, and any exception is shown as an
                    // alert instead of propagating.
                    cvFlag.ItemsSource = _lstCountry;
                }
                catch (Exception ex)
                {
                    await DisplayAlert("ERR", ex.Message, "OK");
                }
            }
        }

        public FlagCountryPopUpPage(ObservableCollection<Country> lstCountry)
        {
            InitializeComponent();
            _lstCountry = lstCountry;
        }

        async void cvFlag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // IsBusy blocks a second selection while the awaited popup close is still running;
            // finally clears it even after an error.
            if (IsBusy == true) return;
            try
            {
                IsBusy = true;
                var selectedCountry = e.CurrentSelection.FirstOrDefault() as Country;
                // An empty selection yields null, so nothing changes.
                if (selectedCountry != null)
                {
                    App._Country = selectedCountry;
                    Application.Current.MainPage = new NavigationPage(new NewLoginPage());
                    await PopupNavigation.Instance.PopAllAsync();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("ERR", ex.Message, "OK");
            }
            finally { IsBusy = false; }
        }
    }
}
