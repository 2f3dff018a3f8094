/*
 * Shows a client's loyalty point balance and the voucher list, and lets the client redeem a
 * voucher or open the points history. The constructor builds the layout and then starts LoadData.
 * LoadData fetches the client's point rows and the vouchers, works out the balance into _Point,
 * and fills the two labels and the list. The selection handler checks a tapped voucher against
 * that cached _Point, posts the redemption after the client confirms, and sends LoadHome. The
 * history button pushes PointsPage, and both handlers share the page's IsBusy flag so their
 * actions don't overlap.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace CalneLor.Views
{
    public class RedeemPage : ContentPage
    {
        Button btnHistory;
        CollectionView lstVPoint;
        /// <summary>
        /// Holds the balance from the latest LoadData as a whole number. It stays 0 until the first
        /// load finishes, so until then any voucher with a positive cost is refused.
        /// </summary>
        long _Point = 0;
        Label lblNeed;
        Label lblPoint;

        /// <summary>
        /// Returning true consumes the back press, so the default pop doesn't happen and only the
        /// LoadHome message is sent.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            MessagingCenter.Send(this as ContentPage, "LoadHome");
            return true;
        }
        private async Task LoadData()
        {
            try
            {
                // The loading dialog stays up until the using block is left, by the return or by
                // an exception, so it is gone before the catch shows its alert.
                using (UserDialogs.Instance.Loading())
                {
                    var _Client_Point = await Utils.GetAsync<List<Client_Point>>($"{Constants.URL}/Get_Client_Point/{App._Client.ClientID}", "");

                    decimal _Adjustment = _Client_Point.Where(r => r.PointTypeID == ((int)Utils.TypePoint.Adjustment).ToString()).Sum(r => r.Points);
                    // Only Point-type rows whose ExpiryDate is before the local current time count
                    // as expired. Adjustment rows are subtracted whatever their date.
                    decimal ExPoint = _Client_Point.Where(r => r.ExpiryDate < DateTime.Now  && r.PointTypeID == ((int)Utils.TypePoint.Point).ToString()).Sum(r => r.Points);
                    // Balance is the Point-type total minus adjustments and minus the expired
                    // Point-type rows. For example, 500 earned, 100 adjusted and 50 expired gives
                    // 350.
                    decimal _MyPoint = _Client_Point.Where(r => r.PointTypeID == ((int)Utils.TypePoint.Point).ToString()).Sum(r => r.Points) - (_Adjustment + ExPoint);

                    // Convert.ToInt64 rounds the decimal to the nearest whole number, with halves
                    // going to the even neighbour, so 350.5 becomes 350.
                    _Point = Convert.ToInt64(_MyPoint);
                    lblPoint.Text = App.lang == 1 ? "My Point : " + _Point.ToString() : "نقاطي : " + _Point.ToString();

                    string strPoint = "";

                    var _Voucher_info = await Utils.GetAsync<List<Voucher_info>>(Constants.URL + "/Get_Voucher_info", "");
                    // Vouchers are walked from most to least expensive. The first one the balance
                    // covers sets the message and ends the loop, and each voucher it can't cover
                    // overwrites the message with its shortfall. With vouchers of 1000, 500 and
                    // 200 and a balance of 350, the loop passes 1000 and 500 and stops at 200 with
                    // a redeem message. With 100 points all three fail, and the text ends as 100
                    // points away from the 200 voucher. An empty list leaves the text empty.
                    foreach (var item in _Voucher_info.OrderByDescending(t => t.PointAmount))
                    {
                        if (this._Point >= item.PointAmount)
                        {
                            strPoint = App.lang == 1 ? "You can redeem your points with : " + item.VoucherNameF : "يمكنك استبدال نقاطك ب " + item.VoucherNameL;
                            break;
                        }
                        else
                        {
                            strPoint = App.lang == 1 ? "You are {0} points away from your next voucher: " + item.VoucherNameF : "أنت على بعد {0} نقطة من قسيمتك التالية " + item.VoucherNameL;
                            strPoint = string.Format(strPoint, item.PointAmount - this._Point);
                        }
                    }
                    lblNeed.Text = strPoint;

                    // The list shows vouchers in the order the server returned them, not the
                    // descending order used above.
                    lstVPoint.ItemsSource = _Voucher_info;

                    return;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("DALTENOR", ex.Message, "OK");
            }
        }


        public RedeemPage()
        {
            btnHistory = new Button { Text = App.lang == 1 ? "My Point" : "نقاطي", VerticalOptions = LayoutOptions.EndAndExpand };

            // Each item is built in code. The icon button and the name label share the grid's
            // first cell, with the button pushed to the end over the name, and the cost sits in
            // the second row. The lblPoint inside the template is a local and doesn't touch the
            // page's field.
            lstVPoint = new CollectionView { SelectionMode = SelectionMode.Single, ItemTemplate = new DataTemplate(() =>
            {
                var btn = new ImageButton
                {
                    WidthRequest =  35,
                    HeightRequest = 35,
                    Source = ImageSource.FromFile("ic_voucher"),
                    HorizontalOptions =LayoutOptions.EndAndExpand,
                    BackgroundColor = Color.Transparent,
                    Margin = 0
                };
                var lblName = new Label {Padding = new Thickness(7.0, 0.0, 7.0, 0.0), BackgroundColor = Color.FromHex("#F6F2D7"), FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)), VerticalTextAlignment = TextAlignment.Center };
                lblName.SetBinding(Label.TextProperty, App.lang == 1 ? "VoucherNameF" : "VoucherNameL");
                var lblPoint = new Label { Padding = new Thickness(7.0, 20.0, 7.0, 20.0), VerticalOptions = LayoutOptions.CenterAndExpand };
                lblPoint.SetBinding(Label.TextProperty, "PointAmount", stringFormat: App.lang == 1 ? "{0} Points to redeem" : "{0} نقطة لاستبدالها");

                Grid grid = new Grid { IsClippedToBounds = true, RowSpacing = 0 };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(lblName, 0, 0);
                grid.Children.Add(btn, 0, 0);
                grid.Children.Add(lblPoint, 0, 1);

                var frame = new Frame { Margin = new Thickness(2, 7, 2, 7), Padding = 0, IsClippedToBounds = true, Content = grid, CornerRadius = 5f };

                return new StackLayout { Padding = 0, Children = { frame } };
            }) };

            On<iOS>().SetUseSafeArea(true);

            Title = App.lang == 1 ? "Loyalty points" : "نقاط الولاء";
            FlowDirection = App.lang == 1 ? FlowDirection.LeftToRight : FlowDirection.RightToLeft;

            lstVPoint.SelectionChanged += LstVPoint_SelectionChanged;

            lblPoint = new Label { FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)), FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.FillAndExpand };
            lblPoint.HorizontalTextAlignment = TextAlignment.Center;
            lblNeed = new Label();
            btnHistory.Clicked += BtnHistory_Clicked;
            var stack = new StackLayout { Spacing = 7, Padding = 5, Children = { lblPoint, lblNeed, lstVPoint, btnHistory } };

            Content = stack;

            // The load starts only after lblPoint, lblNeed and lstVPoint exist, because LoadData
            // writes to all three. The command runs LoadData without awaiting it in the
            // constructor, and LoadData catches its own errors.
            Command command = new Command(async () =>
            {
                await LoadData();
            }
            );
            command.Execute(null);
        }

        async void BtnHistory_Clicked(object sender, EventArgs e)
        {
            // IsBusy is shared with the voucher handler, so history navigation is skipped while a
            // redemption is in progress, and a second tap is skipped while the page is pushed.
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                await Navigation.PushAsync(new PointsPage());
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
        async void LstVPoint_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // With single selection mode, the first item of CurrentSelection is the tapped
                // voucher. When the selection has just been cleared it is null, and nothing
                // happens.
                var selectedVoucher = e.CurrentSelection.FirstOrDefault() as Voucher_info;

                if (selectedVoucher != null)
                {
                    // The check uses the cached balance from the last load, not a fresh server
                    // value. Returning here still runs the finally block.
                    if (selectedVoucher.PointAmount > _Point)
                    {
                        await DisplayAlert(" ", App.lang == 1 ? "Your points value is less than the required value" : "نقاطك لاتكفي لاستبدال القسيمة", "OK");
                        return;
                    }

                    var answer = await DisplayAlert("Are u sure ?", "Redeem " + selectedVoucher.PointAmount.ToString() + " with " + selectedVoucher.VoucherNameF + " ?", "Yes", "No");
                    if (answer)
                    {
                        Voucher_client _Voucher_client = new Voucher_client
                        {
                            ClientID = App._Client.ClientID,
                            PointAmount = selectedVoucher.PointAmount,
                            VoucherID = selectedVoucher.VoucherID,
                        };
                        // If the post throws, LoadHome is not sent and the catch shows the error.
                        await Utils.PostAsync<long>(Constants.URL + "/Add_Voucher_client", _Voucher_client, "", "");
                        // After the redemption post completes, the page closes and returns home,
                        // as its back button does (it is the root of its navigation page).
                        MessagingCenter.Send(this as ContentPage, "LoadHome");
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("ERR", ex.Message, "OK");
            }
            finally
            {
                // Clearing the selection lets the same voucher be tapped again. It raises
                // SelectionChanged once more with nothing selected, and that call returns at the
                // guard because IsBusy is still true. So this reset must stay before IsBusy is
                // cleared.
                lstVPoint.SelectedItem = null;
                IsBusy = false;
            }
        }
    }
}
