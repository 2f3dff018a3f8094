/*
 * Shows a full-screen confirmation after an order, with an image, a success message, a thank-you
 * line and a Home button. The navigation bar is hidden. Both the Home button and the hardware back
 * button pop the whole stack back to the root page, so the user cannot step back into the checkout
 * pages.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalneLor.Views
{
	public class CheckOutCompletePage : ContentPage
	{
        private Image imgDone;
        private Label lblSuccess;
        private Label lblThank;
        private Button btnHome;

        /// <summary>
        /// Returning true stops the default single-page back navigation. Instead, a pop to the root
        /// page is queued on the main thread.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () => {
                await Navigation.PopToRootAsync();
            });
            return true;
        }
        public CheckOutCompletePage()
		{
            imgDone = new Image(){ VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Source = ImageSource.FromFile("ic_orderdone.png"), WidthRequest = 100, HeightRequest = 100};
            lblSuccess = new Label()
            {
                Text = App.lang == (int)Utils.Lang.English  ? "Order Success" : "تم عمل طلبك بنجاح", VerticalTextAlignment = TextAlignment.Center,HorizontalTextAlignment = TextAlignment.Center,FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };

            // The left-to-right mark (U+200E) keeps the name that follows in left-to-right order
            // when the page uses right-to-left layout.
            lblThank = new Label() { Text = "Thank you for your order from \u200EGreater Ixtavia Restaurant", VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black };

            btnHome = new Button()
            {
                Text = App.lang == (int)Utils.Lang.English  ? "Go To Home" : "الذهاب الى الصفحة الرئيسية"
            };

            NavigationPage.SetHasNavigationBar(this,false);
            // The colour comes from the NavigationPrimary resource, so the label follows any
            // change to that resource while the page is shown.
            lblSuccess.SetDynamicResource(Label.TextColorProperty, "NavigationPrimary");

            btnHome.Clicked += BtnHome_Clicked;

			Content = new StackLayout { Padding = 10,Spacing = 35,
                Children =
                {
                    new StackLayout{Padding = new Thickness(0,100,0,0), Spacing = 10, Children = { imgDone,lblSuccess}},
                    lblThank,btnHome
                }
            };
        }

        private async void BtnHome_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopToRootAsync();
        }
    }
}
