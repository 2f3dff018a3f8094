/*
 * Lists the signed-in client's orders, fetching them from the server each time the page appears,
 * and lets a button in each row flip that order's visibility flag. The back button is intercepted:
 * instead of navigating, the page sends a "LoadHome" message for whichever subscriber handles it.
 */
using CalneLor.Resources;
using System;
using Xamarin.Forms;

namespace CalneLor.Views
{
    public partial class NewMyOrderPage : ContentPage
    {
        protected override bool OnBackButtonPressed()
        {
            MessagingCenter.Send<ContentPage>(this, "LoadHome");
            // Returning true cancels the default back navigation.
            return true;
        }

        protected override async void OnAppearing()
        {
            // Skips a new load while an earlier one is still awaiting the server.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                base.OnAppearing();


                // With no client set, the list keeps its previous items.
                if (App._Client != null)
                {
                    var OrderList = await Utils.GetAsync<System.Collections.ObjectModel.ObservableCollection<My_Order_H>>
                        ($"{Constants.URL}/Get_Order_ClientID/{App._Client.ClientID}", "");

                    lstVMyOrder.ItemsSource = OrderList;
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

        public NewMyOrderPage()
        {
            InitializeComponent();
        }

        private void btnShowDetails_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The button's BindingContext is its row's order, so this reaches the order that
                // was tapped.
                var objO = (sender as View).BindingContext as My_Order_H;

                if (objO != null)
                {
                    objO.IsVisible = !objO.IsVisible;
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
