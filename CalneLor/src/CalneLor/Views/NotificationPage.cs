/*
 * Shows a vertical, single-selection list of items fetched from a remote endpoint, with a title
 * and row labels in one of two languages chosen by App.lang. The constructor builds the list and
 * its row template once. OnAppearing fills the list each time the page appears, but only while the
 * page is on top of its navigation stack. The back button does not pop the page; it broadcasts
 * "LoadHome" instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalneLor;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace CalneLor.Views
{
    public class NotificationPage : ContentPage
    {
        CollectionView lstVPromo ;
         

        /// <summary>
        /// Returning true consumes the back press, so this page is never popped here; whatever
        /// subscribes to "LoadHome" decides where to go.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            MessagingCenter.Send<ContentPage>(this, "LoadHome");
            return true;
        }


        protected override async void OnAppearing()
        {
            // When the page is not the top of its navigation stack, the method returns without
            // fetching and the list keeps its current items.
            if (Navigation.NavigationStack.LastOrDefault() != this)
            {
                return;
            }

            try
            {

                // The response is read as a list of Branch, which matches the
                // BranchNameF/BranchNameL bindings in the row template.
                var lstPromo = await Utils.GetAsync<List<Branch>>(string.Format(Constants.URL + "/Get_Promo"), "");
                lstVPromo.ItemsSource = lstPromo;
            }
            catch (Exception x)
            {
                // On any failure the error text is shown, and ItemsSource keeps its previous
                // value.
                await DisplayAlert("ERR", x.Message, "OK");
            }



        }
        public NotificationPage()
        {

            lstVPromo = new CollectionView
            {
                ItemsLayout = LinearItemsLayout.Vertical,

                SelectionMode = SelectionMode.Single,

                ItemTemplate = new DataTemplate(() =>
                {
                    var lblName = new Label();
                    // App.lang == 1 binds the F-suffixed name; any other value binds the
                    // L-suffixed one. The title below uses the same rule.
                    lblName.SetBinding(Label.TextProperty, App.lang == 1 ? "BranchNameF" : "BranchNameL");
                    var stkInfo = new StackLayout() { Spacing = 8, VerticalOptions = LayoutOptions.StartAndExpand, Children = { lblName } };

                    var stackBase = new StackLayout
                    {
                        Padding = 10,
                        Spacing = 20,
                        Children = { stkInfo },
                    };

                    var framebase = new Frame
                    {
                        Margin = 5,
                        CornerRadius =5,
                        Content = stackBase

                    };

                    return new StackLayout
                    {
                        Padding = 0,
                        Children = {framebase}
                    };

                })

            };

            // On iOS, content is kept inside the safe area, clear of the notch and the home
            // indicator.
            On<iOS>().SetUseSafeArea(true);
            Title = App.lang == 1 ? "Notifications" : "التنبيهات";


            Content = new StackLayout
            {
                Children = { lstVPromo }
            };

        }

    }
}
