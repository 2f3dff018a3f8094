/*
 * Builds a sign-up form that collects a name, an email, a country and a birth date, checks them,
 * posts a new client to the web service and stores the result on the device. The constructor lays
 * out the controls and fills the year and month pickers. It then starts LoadData without awaiting
 * it, so the country list arrives after the page is built. Picking a year or month rebuilds the
 * day list through FillDay. LoadData and BtnSave_Clicked share the page's IsBusy flag, so a tap on
 * the button while countries are still loading is ignored, and the saved profile is what the
 * splash page reads on its next start.
 */
using CalneLor.Models;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CalneLor.Helper;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace CalneLor.Views
{
    public class RegisterPage : ContentPage
    {
        /// <summary>
        /// Holds the country list last fetched by LoadData; the same collection is set as the
        /// country picker's ItemsSource.
        /// </summary>
        ObservableCollection<Country> _LstCountry;
        Image imgBottom;
        Label lblH, lblUserName, lblEmail, lblCountry, lblBirthDate;
        Button btnSave;
        Entry txtUsername, txtEmail;
        Picker pkCountry, pkYear, pkMonth, pkDay;
        /// <summary>
        /// Fills the country picker from the web service and preselects App._Country. IsBusy stops
        /// a second run while one is pending. Any failure, such as a network error or a null list,
        /// is shown in an alert and leaves the picker empty.
        /// </summary>
        private async Task LoadData()
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                _LstCountry = await Utils.GetAsync<ObservableCollection<Country>>(string.Format(Constants.URL + "/Get_Country"));
                pkCountry.ItemsSource = _LstCountry;
                // Linear search for App._Country's id; if no entry matches, the picker stays with
                // no selection and the user must pick one.
                for (var i = 0; i < _LstCountry.Count; i++)
                {
                    if (_LstCountry[i].CountryID == App._Country.CountryID)
                    {
                        pkCountry.SelectedIndex = i;
                        break;
                    }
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
        public RegisterPage()
        {
            imgBottom = new Image
            {
                Source = ImageSource.FromFile("img_logo.png"),
                HeightRequest = Utils.height * .25,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Each label text is English when App.lang is 1 and Arabic otherwise; the
            // FlowDirection set below also turns the layout right-to-left in the second case.
            lblH = new Label { Text = App.lang == 1 ? "Sign up" : "تسجيل", FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) };
            btnSave = new Button { Text = App.lang == 1 ? "Sign up" : "تسجيل", VerticalOptions = LayoutOptions.EndAndExpand };
            lblUserName = new Label { Text = App.lang == 1 ? "Your name *" : "ادخل اسمك *" };
            txtUsername = new Entry { Placeholder = App.lang == 1 ? "Eg 'xxxxxx'" : "مثال ' س س س س س'" };
            lblEmail = new Label { Text = App.lang == 1 ? "Your email" : "بريدك الالكتروني" };
            lblCountry = new Label { Text = App.lang == 1 ? "select Country" : "الدولة" };
            txtEmail = new Entry { Placeholder = "xx@yourdomain.com", Keyboard = Keyboard.Email };
            // Each item shows its NameL property, and SelectedItem is a Country object, which the
            // save handler casts back to read its id.
            pkCountry = new Picker { Title = "Country*", ItemDisplayBinding = new Binding("NameL") };
            lblBirthDate = new Label { Text = App.lang == 1 ? "Date of birth" : "تاريخ ميلادك" };
            pkYear = new Picker { Title = App.lang == 1 ? "Year" : "السنة", WidthRequest = 80 };
            pkMonth = new Picker { Title = App.lang == 1 ? "Month" : "الشهر", HorizontalOptions = LayoutOptions.FillAndExpand };
            pkDay = new Picker { Title = App.lang == 1 ? "Day" : "اليوم", WidthRequest = 60 };
            On<iOS>().SetUseSafeArea(true);
            NavigationPage.SetHasNavigationBar(this, false);
            FlowDirection = App.lang == 1 ? FlowDirection.LeftToRight : FlowDirection.RightToLeft;


            // Years run newest first, from ten to ninety years before the current year, which
            // gives 81 entries because both ends are included.
            var latest = DateTime.Now.Year - 10;
            var start = DateTime.Now.Year - 90;
            for (var i = latest; i >= start; i--)
                pkYear.Items.Add(i.ToString());
            // Month names come from the culture that matches App.lang, so they show in the page's
            // language, while index 0 still stands for January in either culture.
            var cul = CultureInfo.GetCultureInfo(App.lang == 1 ? "en" : "ar");
            // MonthNames has 13 entries, the last one empty; the picker takes the first 12.
            string[] monthNames = cul.DateTimeFormat.MonthNames;
            foreach (var m in monthNames.Take(12))
                pkMonth.Items.Add(m);
            pkYear.SelectedIndexChanged += PkYear_SelectedIndexChanged;
            pkMonth.SelectedIndexChanged += PkMonth_SelectedIndexChanged;
            // Starts LoadData without awaiting it, so the constructor goes on building the layout
            // while the request is pending.
            new Command(async () => await LoadData()).Execute(null);
            StackLayout slName = new StackLayout
            {
                Children = { lblUserName, txtUsername },
                Spacing = 0
            };
            StackLayout slccountry = new StackLayout
            {
                Children = { lblCountry, pkCountry },
                Spacing = 0
            };
            StackLayout slEmail = new StackLayout
            {
                Children = { lblEmail, txtEmail },
                Spacing = 0
            };
            StackLayout slbirthdate = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { pkYear, pkMonth, pkDay }
            };
            StackLayout slbirth = new StackLayout
            {
                Children = { lblBirthDate, slbirthdate },
                Spacing = 0
            };
            btnSave.Clicked += BtnSave_Clicked;
            StackLayout stack = new StackLayout
            {
                Children =
                {
                    lblH,slName, slEmail,slccountry, slbirth, btnSave
                },
                Padding = new Thickness(20, 20, 20, 20),
                Spacing = 15
            };
            StackLayout full = new StackLayout
            {
                Children = { stack, imgBottom }
            };
            Content = full;

        }

        private void PkMonth_SelectedIndexChanged(object sender, EventArgs e)
        {
            FillDay();
        }

        private void PkYear_SelectedIndexChanged(object sender, EventArgs e)
        {
            FillDay();
        }
        /// <summary>
        /// Does nothing until both a year and a month are chosen. Month index 0 is January, so in a
        /// leap year index 1 gives DaysInMonth 29 and items "1" to "29". Any exception, such as a
        /// year text that fails to convert, is caught and ignored.
        /// </summary>
        private void FillDay()
        {
            try
            {
                if (pkMonth.SelectedIndex == -1 || pkYear.SelectedIndex == -1)
                    return;
                pkDay.Items.Clear();
                var year = Convert.ToInt32(pkYear.SelectedItem);
                var days = DateTime.DaysInMonth(year, pkMonth.SelectedIndex + 1);
                for (var i = 1; i <= days; i++)
                    pkDay.Items.Add(i.ToString());
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Checks run in a fixed order: name, email present, email format, country, then all three
        /// date pickers. The first gap stops the handler with an alert, and the finally block
        /// clears IsBusy on those early returns as well.
        /// </summary>
        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                if (string.IsNullOrWhiteSpace(txtUsername.Text))
                {
                    await DisplayAlert("Example Eatery", App.lang == 1 ? "Enter Your Name" : "ادخل اسمك", "OK");
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtEmail.Text))
                {
                    await DisplayAlert("Example Eatery", App.lang == 1 ? "Enter Email Address" : "ادخل بريدك الالكتروني", "OK");
                    return;
                }
                if (!System.Text.RegularExpressions.Regex.IsMatch(txtEmail.Text, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    await DisplayAlert("Example Eatery", App.lang == 1 ? "Enter Valid Email" : "ادخل بريد الكتروني صحيح", "OK");
                    return;
                }
                if (pkCountry.SelectedIndex == -1)
                {
                    await DisplayAlert("Example Eatery", App.lang == 1 ? "Select Country" : "اختر الدولة", "OK");
                    return;
                }
                if (pkYear.SelectedIndex == -1 || pkMonth.SelectedIndex == -1 || pkDay.SelectedIndex == -1)
                {
                    await DisplayAlert("Example Eatery", App.lang == 1 ? "Select Date of Birth" : "اختر تاريخ ميلادك", "OK");
                    return;
                }
                // The loading dialog stays up for the whole block, covering the post, the local
                // save and the navigation.
                using (UserDialogs.Instance.Loading())
                {
                    Client_Info obj = new Client_Info();
                    obj.ClientNameF = txtUsername.Text;
                    obj.ClientNameL = txtUsername.Text;
                    obj.IsActive = true;
                    obj.Mail = string.IsNullOrWhiteSpace(txtEmail.Text) ? "" : txtEmail.Text;
                    obj.Password = "0";
                    obj.Phone = App._phone;
                    // Day items start at "1", so the day index plus one is the day number; the
                    // month list holds twelve entries in calendar order, so its index plus one is
                    // the month.
                    obj.BirthDate = new DateTime(Convert.ToInt32(pkYear.SelectedItem), pkMonth.SelectedIndex + 1, pkDay.SelectedIndex + 1);
                    obj.CountryID = (pkCountry.SelectedItem as Country).CountryID;
                    // The service's reply is the new client's id, which is set on the object
                    // before it becomes App._Client.
                    obj.ClientID = await Utils.PostAsync<int>(Constants.URL + "/ADD_Client_Info", obj);
                    App._Client = obj;
                    // Serialized with Utils._serializerSettings, the same settings the splash page
                    // uses to read "ClientInfo" back.
                    var serializedObject = JsonConvert.SerializeObject(obj, Utils._serializerSettings);

                    Application.Current.Properties["ClientInfo"] = serializedObject;
                    // The stored country id is taken from App._Country, which the splash page
                    // looks up again on start.
                    Preferences.Set("CountryID", App._Country.CountryID);
                    await Application.Current.SavePropertiesAsync();

                    // A page shown modally is popped back to its caller; otherwise MainPage
                    // replaces the application's root page.
                    if (Navigation.ModalStack.Count > 0)
                        await Navigation.PopModalAsync();
                    else

                        Application.Current.MainPage = new MainPage();
                }
            }
            catch (Exception eX)
            {
                // A failure of the post or the save shows the message and leaves the form as
                // filled, so the user can tap again.
                await DisplayAlert("ERR", eX.Message, "OK");

            }
            finally
            {
                IsBusy = false;
            }

        }
    }
}
