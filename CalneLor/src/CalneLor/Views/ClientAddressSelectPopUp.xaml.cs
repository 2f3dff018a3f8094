/*
 * Shows the current client's saved addresses, fetched from the server, in a popup that closes once
 * the user picks an address or asks to add one. Loading starts from the constructor. Each tap
 * handler is guarded by IsBusy, pops the popup first and then sends a MessagingCenter message,
 * "SelectNewAddres" with the chosen Client_Address or "AddNewAddres" with "1", so a subscriber
 * reacts after the popup is gone.
 */
namespace CalneLor.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Services;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientAddressSelectPopUp : PopupPage
    {
        private async System.Threading.Tasks.Task LoadDataAsync()
        {
            try
            {
                // The URL is Constants.URL plus "/Get_Client_Address/" and the client id; id 42
                // gives ".../Get_Client_Address/42". App._Client must already be set.
                var address_data = await Utils.GetAsync<List<Client_Address>>(string.Format(Constants.URL + "/Get_Client_Address/{0}", App._Client.ClientID.ToString()), "");
                this.lstVAddress.ItemsSource = address_data;
                
            }
            catch (Exception ex)
            {
                // Errors are shown to the user instead of being rethrown, so the list stays
                // unfilled.
                await this.DisplayAlert("ERR", ex.Message, "OK");
            }
            finally
            {
                GC.Collect();
            }
        }
        public ClientAddressSelectPopUp()
        {
            InitializeComponent();

            // Running the load through a Command lets the constructor start it without awaiting,
            // so the popup can appear before the data arrives.
            var cmd = new Command(async () =>
            {
                await this.LoadDataAsync();
            });
            cmd.Execute(null);
        }

        async void TapAddNewAddress_Tapped(object sender, EventArgs e)
        {
            // IsBusy drops taps that come while an earlier pop is still running, so only one
            // message is sent.
            if (this.IsBusy)
            {
                return;

            }
            try
            {

                this.IsBusy = true;

                await PopupNavigation.Instance.PopAsync(true);
                MessagingCenter.Send(this, "AddNewAddres", "1");

            }
            catch (Exception ex)
            {
                await this.DisplayAlert("Err", ex.Message, "OK");
            }
            finally
            {
                this.IsBusy = false;
                GC.Collect();
            }
        }

        async void lstVAddress_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsBusy)
            {
                return;
            }
            try
            {

                this.IsBusy = true;

                var select_adr = e.CurrentSelection.FirstOrDefault() as Client_Address;
                // A cleared selection yields null, and nothing is popped or sent.
                if (select_adr != null)
                {
                    await PopupNavigation.Instance.PopAsync(true);
                    MessagingCenter.Send(this, "SelectNewAddres", select_adr);
                }
            }
            catch (Exception ex)
            {
                await this.DisplayAlert("Err", ex.Message, "OK");
            }
            finally
            {
                this.IsBusy = false;
                GC.Collect();
            }
        }
    }
}
