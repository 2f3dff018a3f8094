/*
 * Shows a language picker whose Arabic and English buttons slide in from opposite sides when the
 * page appears. Tapping a button sets App.lang (1 for English, 2 for Arabic) and saves it as
 * "LangID" in the application properties. It then sets the resource culture, switches layout
 * direction through the IPathManager dependency service, and replaces the app's main page.
 * Pressing back sends a "LoadHome" message instead of navigating back.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using CalneLor.Resources;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;

namespace CalneLor.Views
{
    public class LanguagePage : ContentPage
    {
        private Image imgBottom;
        private Label lblH2;
        private Button btnAr;
        private Button btnEn;

        protected override bool OnBackButtonPressed()
        {
            MessagingCenter.Send<ContentPage>(this, "LoadHome");
            // Returning true consumes the back press, so the default back navigation does not run.
            return true;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Both buttons move from the offsets set in the constructor (-600 and 600) back to 0
            // over 1000 ms, running at the same time.
            await Task.WhenAll(btnAr.TranslateTo(0, 0, 1000), btnEn.TranslateTo(0, 0, 1000));
        }
        public LanguagePage()
        {
            imgBottom = new Image() { Source = ImageSource.FromFile("img_logo.png"), HeightRequest = (Utils.height * 0.32), Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.EndAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            lblH2 = new Label() { Text = $"Select Your Language{System.Environment.NewLine}اختر اللغة المناسبة لك", HorizontalOptions = LayoutOptions.CenterAndExpand, Padding = new Thickness(0, 0, 0, 20) };
            btnAr = new Button() { Text = "العربية" };
            btnEn = new Button() { Text = "English" };
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            // Only the value 1 gives the English title; any other value, including 2, gives the
            // Arabic one.
            Title = App.lang == 1 ? "Language" : "اللغة";
            btnAr.Clicked += BtnAr_Clicked;
            btnEn.Clicked += BtnEn_Clicked;
            var stkTitle = new StackLayout { Padding = new Thickness(20, 20, 20, 20), Spacing = 30, Children = { lblH2 } };
            var stkButtons = new StackLayout { Padding = new Thickness(20), Spacing = 30, VerticalOptions = LayoutOptions.CenterAndExpand, Children = { btnAr, btnEn } };
            var main = new StackLayout { Children = { stkTitle, stkButtons, imgBottom } };
            Content = main;
            // Buttons start off-screen to the left and right so that OnAppearing can slide them
            // into place.
            btnAr.TranslationX = -600;
            btnEn.TranslationX = 600;
        }

        private async void BtnEn_Clicked(object sender, EventArgs e)
        {
            App.lang = 1;
            Application.Current.Properties["LangID"] = App.lang.ToString();
            // The choice is saved before the main page is replaced.
            await Application.Current.SavePropertiesAsync();
            AppResources.Culture = new CultureInfo("en");
            DependencyService.Get<IPathManager>().SetLayoutLTR();
            // The new MainPage is created only after the culture and layout direction have been
            // set.
            Application.Current.MainPage = new MainPage();
        }

        private async void BtnAr_Clicked(object sender, EventArgs e)
        {
            App.lang = 2;
            Application.Current.Properties["LangID"] = App.lang.ToString();
            await Application.Current.SavePropertiesAsync();
            AppResources.Culture = new CultureInfo("ar");
            DependencyService.Get<IPathManager>().SetLayoutRTL();
            Application.Current.MainPage = new MainPage();
        }
    }
}
