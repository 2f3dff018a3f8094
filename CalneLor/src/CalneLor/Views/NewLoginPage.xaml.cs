/*
 * Drives a login screen that fetches a country list from the server, highlights the country whose
 * short name matches the code returned by `Utils.GetUserCountryByIpAsync` (or the first country),
 * and shows that country's phone code. `tabCountry_Tapped` stores the chosen country in
 * `App._Country`, and `btnNext_Clicked` later reads it to post the mobile number for verification.
 * After posting, it opens `VerificationPage` with the id the server returns. Most handlers share
 * the page's `IsBusy` flag, so only one runs at a time. The language toggle saves the choice,
 * switches culture and layout direction, and rebuilds this page.
 */
using System;
using CalneLor.Models;
using System.Linq;
using System.Collections.ObjectModel;
using CalneLor.Resources;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Acr.UserDialogs;
using Xamarin.Forms;
using System.Net.Sockets;
using Xamarin.Forms.PancakeView;
using System.Globalization;

namespace CalneLor.Views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class NewLoginPage : ContentPage
    {
        /// <summary>
        /// Filled by `LoadData` and passed to the flag popup; it stays null until the fetch
        /// completes.
        /// </summary>
        ObservableCollection<Country> lstCountry;
        /// <summary>
        /// Remembers the highlighted tile so the next selection can reset it to the "Normal" state.
        /// </summary>
        PancakeView _lastElementSelected;
        /// <summary>
        /// The label inside `_lastElementSelected`, reset together with it.
        /// </summary>
        Label _lastlblSelected;

        private async Task LoadData()
        {
            using (UserDialogs.Instance.Loading())
            {
                try
                {
                    lstCountry = await Utils.GetAsync<ObservableCollection<Country>>($"{Constants.URL}/Get_Country", "");
                    BindableLayout.SetItemsSource(stkCountry, lstCountry);
                    var country_code = await Utils.GetUserCountryByIpAsync();
                    // If no country matches, `FirstOrDefault` gives null and `IndexOf(null)` gives
                    // -1. For example, a match at position 3 gives i = 3 and selects
                    // `stkCountry.Children[3]`. This relies on the bindable layout's children
                    // being in the same order as `lstCountry`.
                    int i = lstCountry.IndexOf(lstCountry.Where(t => t.Short_CountryName == country_code).FirstOrDefault());
                    if (i >= 0)
                    {
                        // Animate changing the VisualState to Selected
                        tabCountry_Tapped(stkCountry.Children[i] as PancakeView, null);
                    }
                    else if (lstCountry.Count > 0)
                    {
                        // `LoadData` never sets `IsBusy`, so these direct calls pass the handler's
                        // guard. They are not awaited because the handler is `async void`.
                        tabCountry_Tapped(stkCountry.Children[0] as PancakeView, null);
                    }
                    // Hides the country picker when the server returned no countries.
                    grdCountry.IsVisible = lstCountry.Count > 0;

                }
                catch (Exception ex)
                {
                    // Any failure in fetching or selecting is shown as an alert rather than
                    // escaping the `Command`.
                    await DisplayAlert("ERR", ex.Message, "OK");
                }
            }
        }
        public NewLoginPage()
        {
            InitializeComponent();
            // A constructor cannot await, so `LoadData` runs through a `Command`. `Execute` starts
            // it and returns before the data arrives.
            var cmd = new Command(async () =>
            {
                await LoadData();


            });
            cmd.Execute(null);

        }

        private async void TapCountry_Tapped(object sender, EventArgs e)
        {
            // Ignores the tap while another handler holds `IsBusy`; the `finally` block clears it.
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new FlagCountryPopUpPage(lstCountry), true);
            }
            catch (Exception ex)
            {
                await DisplayAlert("ERR", ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void btnNext_Clicked(object sender, EventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;


                if (string.IsNullOrWhiteSpace(txtMobile.Text))
                {
                    // When `App.lang` is 1 the English message is used; any other value shows the
                    // Arabic one.
                    await DisplayAlert("", App.lang == 1 ? "Enter Mobile Number" : "ادخل رقم هاتفك", "OK");
                    // Returning here still runs the `finally` block, so `IsBusy` is reset.
                    return;
                }
                var phone = txtMobile.Text;
                using (UserDialogs.Instance.Loading())
                {
                    App._phone = phone;
                    Client_Verification client_Verification = new Client_Verification()
                    {
                        Mobile = phone,
                        CountryID = App._Country.CountryID
                    };
                    // Posts the number with the selected country's id; the `int` result becomes
                    // the id given to `VerificationPage`.
                    var VerificationID = await Utils.PostAsync<int>($"{Constants.URL}/Add_Client_Verification", client_Verification, "", "");
                    await Navigation.PushAsync(new VerificationPage(VerificationID));
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("ERR", ex.Message, "OK");
            }
            finally
            {
                GC.Collect();
                IsBusy = false;
            }
        }

        private async void lblSkip_Tapped(object sender, EventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                // If this page was shown modally, it is closed; otherwise the app root is replaced
                // with `MainPage`.
                if (Navigation.ModalStack.Count > 0)
                    await Navigation.PopModalAsync();
                else
                    Application.Current.MainPage = new MainPage();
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

        private async void tapLang_Tapped(object sender, EventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                // Toggles between 1 and 2; any value other than 1 switches to 1.
                if (App.lang == 1)
                {
                    App.lang = 2;
                    // Saved as a string under "LangID" so the choice survives restarts.
                    Application.Current.Properties["LangID"] = App.lang.ToString();
                    await Application.Current.SavePropertiesAsync();
                    AppResources.Culture = new CultureInfo("ar");
                    DependencyService.Get<IPathManager>().SetLayoutRTL();
                }
                else
                {

                    App.lang = 1;
                    Application.Current.Properties["LangID"] = App.lang.ToString();
                    await Application.Current.SavePropertiesAsync();
                    AppResources.Culture = new CultureInfo("en");
                    DependencyService.Get<IPathManager>().SetLayoutLTR();
                }
                // A fresh page is built so its resources are read again under the new culture and
                // layout direction.
                Application.Current.MainPage = new NavigationPage(new NewLoginPage());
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

        private async void tapTerms_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Failures opening the browser are swallowed without any message.
                await Browser.OpenAsync("https://portal.example/TermsAndCondition.html", BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
            }
        }

        private async void tabCountry_Tapped(object sender, EventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;

                // Null on the first selection, so there is nothing to reset.
                if (_lastElementSelected != null)
                {
                    VisualStateManager.GoToState(_lastElementSelected, "Normal");
                    VisualStateManager.GoToState(_lastlblSelected, "Normal");
                }

                var box = (PancakeView)sender;
                // `Content` is cast with `as`, which yields null when it is not a `Label`.
                var pancakelblView = (box.Content as Label);

                VisualStateManager.GoToState(box, "Selected");
                VisualStateManager.GoToState(pancakelblView, "Selected");

                _lastElementSelected = box;
                _lastlblSelected = pancakelblView;

                // Look for the specific item in the list to which the button was bound.
                App._Country = (sender as PancakeView).BindingContext as Country;
                // Takes the country from the tapped tile's `BindingContext` and shows its dialing
                // prefix beside the number entry.
                lblPhoneCode.Text = App._Country.PhoneCode;

                // Persists the chosen `CountryID` in `Preferences`.
                Preferences.Set("CountryID", App._Country.CountryID);
            }
            catch (Exception ex)
            {
                await DisplayAlert("ERR", ex.Message, "OK");
            }
            finally
            {
                GC.Collect();
                IsBusy = false;

            }
        }
    }
}
