/*
 * Lets the user pick an area from all addresses of the current country. OnAppearing downloads the
 * addresses under a loading dialog and keeps them in lstAddress. The search bar filters that list
 * by both names without regard to case. Choosing a row sends the chosen Address_Info over
 * MessagingCenter under "AddressInfo" and then pops the page. IsBusy is checked by all three
 * handlers so that one does not start while another is running.
 */
using CalneLor;
using Acr.UserDialogs;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace CalneLor.Views
{
    public class PgSearchAddress : ContentPage
    {
        /// <summary>
        /// Unfiltered download; every search filters from it. It stays null until the first load
        /// succeeds.
        /// </summary>
        ObservableCollection<Address_Info> lstAddress;
        CollectionView lstVAddress;

        SearchBar srhAddress;
        protected override async void OnAppearing()
        {

            base.OnAppearing();
            // Skips a second load while one is already running.
            if (IsBusy)
            {
                return;
            }
            // Disposing the dialog at the end of the using block hides it, including after the
            // error alert.
            using (UserDialogs.Instance.Loading(""))
            {
                try
                {
                    IsBusy = true;
                    // The country id fills the {0} placeholder. For example, CountryID 3 requests
                    // URL + "/Get_All_Address_Info/3".
                    lstAddress = await Utils.GetAsync<ObservableCollection<Address_Info>>(string.Format(Constants.URL + "/Get_All_Address_Info/{0}", App._Country.CountryID), "");
                    lstVAddress.ItemsSource = lstAddress;
                }
                catch (Exception x)
                {
                    await DisplayAlert("ERR", x.Message, "OK");
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }
        public PgSearchAddress()
        {
            this.srhAddress = new SearchBar()
            {
                Placeholder = App.lang == 1 ? "Search ..." : "بحث ..."
            };
            Title = App.lang == 1 ? "Select Area" : "اختر المنطقة";


            // Typing before the first load finishes does nothing, because the handler returns
            // while lstAddress is null.
            srhAddress.TextChanged += SrhAddress_TextChanged;

            this.lstVAddress = new CollectionView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,

                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
               {

                   var lblName = new Label()
                   {
                       MinimumHeightRequest=40,
                       FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                   };

                   lblName.SetBinding(Label.TextProperty, App.lang == 1 ? "AddressNameF" : "AddressNameL");

                   var stack = new StackLayout
                   {
                       Padding = 10,
                       Orientation = StackOrientation.Horizontal,
                       HorizontalOptions = LayoutOptions.FillAndExpand,
                       Children =
                       {
                           lblName
                       }
                   };
                   return stack;
               })
            };
            lstVAddress.SelectionChanged += LstVAddress_SelectionChanged;

            Content = new StackLayout
            {
                Children = { srhAddress, lstVAddress }
            };

        }

        private async void LstVAddress_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsBusy)
            {
                return;
            }
            try
            {
                // Under single selection this holds at most one item. It is null when the
                // selection is cleared, so nothing is sent.
                var Obj = e.CurrentSelection.FirstOrDefault() as Address_Info;
                if (Obj == null)
                {
                    return;
                }


                // Receivers must subscribe with sender type PgSearchAddress, argument type
                // Address_Info and message "AddressInfo". The message goes out before the page is
                // popped.
                MessagingCenter.Send<PgSearchAddress, Address_Info>(this, "AddressInfo", Obj);
                await Navigation.PopAsync();
            }
            catch (Exception x)
            {
                await DisplayAlert("ERR", x.Message, "OK");
            }
            finally
            {
                IsBusy = false;
                GC.Collect();
            }
        }

        private async void SrhAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsBusy)
            {
                return;
            }
            try
            {

                if (lstAddress == null)
                {
                    return;
                }
                IsBusy = true;
                // Empty or whitespace text restores the full list.
                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                   // Both the names and the search text are uppercased, so "nor" matches "North
                   // Area". If either name of an item is null, ToUpper throws and the catch shows
                   // the alert.
                   lstVAddress.ItemsSource = lstAddress.Where(t => t.AddressNameF.ToUpper().Contains(e.NewTextValue.ToUpper()) || t.AddressNameL.ToUpper().Contains(e.NewTextValue.ToUpper()));
                }
                else
                {
                  lstVAddress.ItemsSource = lstAddress;
                }
            }
            catch (Exception x)
            {
                await DisplayAlert("ERR", x.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
