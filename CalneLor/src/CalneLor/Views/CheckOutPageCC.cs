/*
 * Builds a checkout screen in code that collects the order method, timing, address or branch,
 * payment method, promo code and voucher, and writes them into the shared order held in Utils
 * before submitting it. LoadData fetches vouchers, client addresses and branches from endpoints
 * under Constants.URL, picks a starting address and calls CalcOrder. The voucher, promo,
 * order-method and address handlers also call CalcOrder, which rebuilds amounts, discounts and
 * fees on Utils.OderH and in the summary labels. The page's IsBusy flag is shared by the loader
 * and most handlers as a reentrancy guard, so a guarded handler fired while another guarded one
 * runs returns without acting. Address choices and additions reach the page through
 * MessagingCenter messages. BtnPlaceOrder_Clicked validates the choices and checks the branch's
 * opening hours, then either posts the order directly or opens a payment session and moves to the
 * card page.
 */
using CalneLor.Control;
using CalneLor.Models;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using CalneLor.Resources;
namespace CalneLor.Views
{
    public class CheckOutPageCC : ContentPage
    {
        /// <summary>
        /// These numeric values are what BtnPlaceOrder_Clicked stores in Utils.OderH.OrderType:
        /// Delivery is 1, and PickUp, which has no explicit value, becomes 2.
        /// </summary>
        public enum OrderMethod
        {
            Delivery = 1,
            PickUp

        };
        StackLayout stkSelectAddress;
        /// <summary>
        /// Address that the delivery fee and branch come from. It is set by LoadData or by the
        /// popup's SelectNewAddres message and may stay null, in which case placement refuses a
        /// delivery order.
        /// </summary>
        Client_Address _Client_Address;
        /// <summary>
        /// Promo from the last successful lookup; BtnPromoCode_Clicked clears it at the start of
        /// each submission that has text.
        /// </summary>
        PromoCode_info _PromoCode;
        /// <summary>
        /// Voucher picked in pkVoucher; while set, CalcOrder applies it in place of any promo.
        /// </summary>
        Voucher_info _Voucher;
        Label lblAddressName, lblStreetName;
        Picker pkVoucher;
        Entry txtpromoCode;
        Button btnPromoCode;
        Label lblCash, lblCreditOnDelivery, lblCredit;
        RadioButton rdCash;
        RadioButton rdCredit;
        RadioButton rdCreditOnDelivery;

        Label lblAsap, lblLater;
        RadioButton rdAsap, rdLater;

        ImageButton btnAddAddress;
        Image imgTime, imgDate;
        Label lblPickUp, lblDelivery;
        RadioButton chkDelivery, chkPickup;
        TimePicker pkTime;
        Picker pkBranch;
        Button btnPlaceOrder;
        /// <summary>
        /// These are the two possible contents of frAddressOrBranch: the delivery handler swaps in
        /// stkAddress and the pickup handler swaps in stkBranch.
        /// </summary>
        StackLayout stkAddress, stkBranch;
        Frame frAddressOrBranch;
        Label txtVoucherDiscount, txtPromoDiscount, txtItemAmt, txtDeliveryAmt, txtTotalAmt;
        /// <summary>
        /// The promo and voucher rows start hidden and CalcOrder shows them once a discount
        /// applies; the pickup handler hides the delivery row and the delivery handler shows it
        /// again.
        /// </summary>
        StackLayout stkDeliveryAmt, stkPromoDiscount, stkVoucherDiscount;
        /// <summary>
        /// Wraps LoadData so the constructor and the AddedAddress message can start a reload
        /// without awaiting it.
        /// </summary>
        Command LoadCommand;
        /// <summary>
        /// Loads this client's vouchers and addresses and the branches for the current country,
        /// then recalculates totals. IsBusy is set before the first await, so guarded handlers
        /// fired during the requests return early. Any failure shows the exception message and
        /// leaves the remaining controls as they were.
        /// </summary>
        private async System.Threading.Tasks.Task LoadData()
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                using (UserDialogs.Instance.Loading(""))
                {
                    var lstVoucher = await Utils.GetAsync<List<Voucher_info>>(Constants.URL + "/Get_Voucher_infoByClient/" + App._Client.ClientID.ToString());
                    pkVoucher.ItemsSource = lstVoucher;

                    var lstAddress = await Utils.GetAsync<List<Client_Address>>(Constants.URL + "/Get_Client_Address/" + App._Client.ClientID.ToString());
                    // Takes the only address when there is exactly one; otherwise takes the first
                    // one marked IsDefault. For example, [A, B(default), C] yields B, and [A]
                    // yields A even when A is not default. The field is not cleared first, so on a
                    // reload where no address is default, the previously chosen address stays.
                    for (int i = 0; i < lstAddress.Count; i++)
                    {
                        if (lstAddress.Count == 1)
                        {
                            _Client_Address = lstAddress[i];
                            break;
                        }
                        if (lstAddress.ElementAt(i).IsDefault)
                        {
                            _Client_Address = lstAddress[i];
                            break;
                        }


                    }
                    if (_Client_Address != null)
                    {
                        lblAddressName.Text = _Client_Address.BindAddressName;
                        lblStreetName.Text = _Client_Address.BindStreetName;
                    }
                    else
                        lblAddressName.Text = App.lang == 1 ? "Select or add address" : "اختر او اضف عنوان";

                    // Branches are listed for App._Country, the same object whose flags enable the
                    // payment and method buttons.
                    var lstBranch = await Utils.GetAsync<List<Branch>>(Constants.URL + "/Get_BranchByCountry/" + App._Country.CountryID);
                    pkBranch.ItemsSource = lstBranch;

                    // This runs after the address is settled because CalcOrder takes the delivery
                    // fee and branch from it.
                    CalcOrder();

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
        /// <summary>
        /// Builds every control and the layout and wires the handlers. Only after that does it
        /// check delivery and start loading. Checking delivery raises ChkDelivery_CheckedChanged,
        /// which uses frAddressOrBranch, stkAddress and the amount rows, so these must exist by
        /// then.
        /// </summary>
        public CheckOutPageCC()
        {
            stkSelectAddress = new StackLayout { Padding = 3, Orientation = StackOrientation.Horizontal };
            lblAddressName = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = 13, FontAttributes = FontAttributes.Bold, MaxLines = 1 };
            lblStreetName = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = 13, MaxLines = 1 };

            // The display text binds to VoucherNameF when App.lang is 1 and to VoucherNameL
            // otherwise, the same language switch every label on the page uses.
            pkVoucher = new Picker { HorizontalOptions = LayoutOptions.FillAndExpand, Title = App.lang == 1 ? "Select Voucher" : "اختر القسيمة", ItemDisplayBinding = new Binding(App.lang == 1 ? "VoucherNameF" : "VoucherNameL") };
            txtpromoCode = new Entry { Placeholder = App.lang == 1 ? "Promo Code" : "الرمز الترويجي", HorizontalOptions = LayoutOptions.FillAndExpand };
            btnPromoCode = new Button { Text = App.lang == 1 ? "Submit" : "تأكيد", Padding = new Thickness(7, 0, 7, 0), FontAttributes = FontAttributes.None, VerticalOptions = LayoutOptions.Center };

            lblCash = new Label { Text = App.lang == 1 ? "Cash on delivery" : "الدفع عند الاستلام", FontSize = 15, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            lblCreditOnDelivery = new Label { Text = App.lang == 1 ? "Credit Card on delivery" : "بطاقة ائتمانية عند التوصيل", FontSize = 15, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            lblCredit = new Label { Text = App.lang == 1 ? "Credit Card" : "بطاقة ائتمانية", FontSize = 15, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };

            // Each payment button is enabled by the matching flag on App._Country, and its row
            // further down is hidden by the same flag. The shared GroupName P makes the three
            // buttons mutually exclusive.
            rdCash = new RadioButton { HorizontalOptions = LayoutOptions.End, GroupName = "P", IsEnabled = App._Country.HasCash };
            rdCredit = new RadioButton { HorizontalOptions = LayoutOptions.End, GroupName = "P", IsEnabled = App._Country.HasCredit };
            rdCreditOnDelivery = new RadioButton { HorizontalOptions = LayoutOptions.End, GroupName = "P", IsEnabled = App._Country.HasCreditOnDelivery };

            lblAsap = new Label { Text = App.lang == 1 ? "Now" : "الان", FontSize = 13, VerticalOptions = LayoutOptions.Center };
            lblLater = new Label { Text = App.lang == 1 ? "Later" : "اختر الوقت", FontSize = 13, VerticalOptions = LayoutOptions.Center };


            // Now starts checked, so an order keeps DeliveryType 1 unless Later is chosen.
            rdAsap = new RadioButton { GroupName = "1", IsChecked = true };
            rdLater = new RadioButton { GroupName = "1" };

            btnAddAddress = new ImageButton { Source = "ic_addlocation.png", WidthRequest = 25, HeightRequest = 25, HorizontalOptions = LayoutOptions.EndAndExpand, BackgroundColor = Color.Transparent };
            imgTime = new Image { Source = "ic_time.png", WidthRequest = 25, HeightRequest = 25 };
            imgDate = new Image { Source = "ic_date.png", WidthRequest = 25, HeightRequest = 25 };
            lblPickUp = new Label { Text = App.lang == 1 ? "Pick Up" : "استلام", FontSize = 13, VerticalOptions = LayoutOptions.Center };
            lblDelivery = new Label { Text = App.lang == 1 ? "Delivery" : "توصيل", FontSize = 13, VerticalOptions = LayoutOptions.Center };

            // Delivery and pickup share group 2, so checking one unchecks the other; each handler
            // acts only when its own button becomes checked.
            chkDelivery = new RadioButton { GroupName = "2" };
            chkPickup = new RadioButton { GroupName = "2", IsEnabled = App._Country.HasPickup };
            // Hidden until Later is chosen; at placement its Time is added to today's date.
            pkTime = new TimePicker { HorizontalOptions = LayoutOptions.FillAndExpand, IsVisible = false };
            pkBranch = new Picker { ItemDisplayBinding = new Binding(App.lang == 1 ? "BranchNameF" : "BranchNameL"), Title = App.lang == 1 ? "Branches" : "الفرع" };
            btnPlaceOrder = new Button { Text = App.lang == 1 ? "Place Order" : "اعتماد الطلب", VerticalOptions = LayoutOptions.End };

            txtVoucherDiscount = new Label { Text = "100", FontAttributes = FontAttributes.Bold };
            txtPromoDiscount = new Label { Text = "100", FontAttributes = FontAttributes.Bold };
            txtItemAmt = new Label { Text = "100", FontAttributes = FontAttributes.Bold };
            txtDeliveryAmt = new Label { Text = "---", FontAttributes = FontAttributes.Bold };
            txtTotalAmt = new Label { Text = "10.00", FontAttributes = FontAttributes.Bold };

            // Keeps the iOS layout inside the safe area.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            // Reloads addresses and totals when an AddAddressPage sends AddedAddress.
            MessagingCenter.Subscribe<AddAddressPage>(this, "AddedAddress", (sender) =>
            {
                LoadCommand.Execute(null);
            });

            Title = App.lang == 1 ? "Checkout" : "الطلب";
            // The handlers are wired before chkDelivery is checked further down, so that check
            // runs the delivery handler.
            pkVoucher.SelectedIndexChanged += PkVoucher_SelectedIndexChanged;
            rdLater.CheckedChanged += RdLater_CheckedChanged;
            rdAsap.CheckedChanged += RdAsap_CheckedChanged;
            chkDelivery.CheckedChanged += ChkDelivery_CheckedChanged;
            chkPickup.CheckedChanged += ChkPickup_CheckedChanged;
            btnPlaceOrder.Clicked += BtnPlaceOrder_Clicked;
            btnPromoCode.Clicked += BtnPromoCode_Clicked;

            var stkTotalAmt = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Children = {
                   new Label{ HorizontalOptions=LayoutOptions.FillAndExpand ,Text= App.lang == 1 ? "Total Amount" : "المبلغ الاجمالي" },
                    txtTotalAmt
               }
            };

            stkDeliveryAmt = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Children = {
                   new Label{ HorizontalOptions=LayoutOptions.FillAndExpand,Text=App.lang == 1 ? "Delivery Charges" : "قيمة التوصيل"},
                    txtDeliveryAmt
               }
            };


            stkPromoDiscount = new StackLayout
            {
                IsVisible = false,
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Children = {
                   new Label{ HorizontalOptions=LayoutOptions.FillAndExpand,Text= App.lang == 1 ? "Promo Code Discount" : "خصم الرمز الترويجي" },
                    txtPromoDiscount
               }
            };
            stkVoucherDiscount = new StackLayout
            {
                IsVisible = false,
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Children = {
                   new Label{ HorizontalOptions=LayoutOptions.FillAndExpand,Text= App.lang == 1 ? "Voucher Discount" : "خصم القسيمة" },
                    txtVoucherDiscount
               }
            };
            stkDeliveryAmt = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Children = {
                   new Label{ HorizontalOptions=LayoutOptions.FillAndExpand,Text= App.lang == 1 ? "Delivery Charges" : "قيمة التوصيل" },
                    txtDeliveryAmt
               }
            };

            var stkItemAmt = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Children = {
                   new Label{ HorizontalOptions=LayoutOptions.FillAndExpand,Text= App.lang == 1 ? "Order Amount" : "قيمة الطلب" },
                    txtItemAmt
               }
            };


            // Summary order is items, delivery, voucher, promo, then total; CalcOrder rewrites the
            // value labels inside these rows.
            var stockAmt = new StackLayout
            {
                Spacing = 5,
                Children = {
                    stkItemAmt,
                    stkDeliveryAmt,
                    stkVoucherDiscount,
                    stkPromoDiscount,
                    stkTotalAmt
                }
            };
            var frAmount = new Frame { IsClippedToBounds = true, Padding = 5, VerticalOptions = LayoutOptions.EndAndExpand, CornerRadius = 5, Content = stockAmt };

            var stkDeliverySelect = new StackLayout
            {
                WidthRequest = 140,
                Orientation = StackOrientation.Horizontal,
                Spacing = 3,
                Children = {
                    chkDelivery,lblDelivery
                }
            };

            var stkPickUpSelect = new StackLayout
            {
                WidthRequest = 140,
                Orientation = StackOrientation.Horizontal,
                Spacing = 3,
                Children = {
                    chkPickup,lblPickUp
                }
            };
            var stkSelect = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = {
                    stkDeliverySelect,
                    stkPickUpSelect
                }
            };
            StackLayout stkOrderMethod = new StackLayout
            {
                Margin = 3,
                Spacing=3,
                Children = { new Label { Text = App.lang == 1 ? "Order Methods" : "خيارات الطلب", FontAttributes = FontAttributes.Bold }, stkSelect }
            };


            StackLayout stkAsap = new StackLayout
            {
                WidthRequest = 140,
                Orientation = StackOrientation.Horizontal,
                Spacing = 3,
                Children = {
                    rdAsap,lblAsap
                }
            };

            StackLayout stkLater = new StackLayout
            {
                WidthRequest = 140,
                Orientation = StackOrientation.Horizontal,
                Spacing = 3,
                Children = {
                    rdLater,lblLater
                }
            };

            var stkDeliveryType = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = {
                    stkAsap,
                    stkLater
                }
            };
            StackLayout stkDateTime = new StackLayout
            {
                Margin = 3,
                Spacing=3,
                Children = { new Label { Text = App.lang == 1 ? "Date & Time" : "التاريخ والوقت", FontAttributes = FontAttributes.Bold }, stkDeliveryType, pkTime }
            };


            StackLayout stkCash = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 3,
                Children = {
                    lblCash,rdCash
                }
            };
            StackLayout stkCreditOnDelivery = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 3,
                Children = {
                    lblCreditOnDelivery,rdCreditOnDelivery
                }
            };

            StackLayout stkCredit = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 3,
                Children = {
                    lblCredit,rdCredit
                }
            };
            // Each payment row is hidden when the country lacks that method, matching the
            // IsEnabled flags on its radio button.
            StackLayout stkPaymentSelect = new StackLayout
            {
                Spacing = 10,
                Children = {
                    new IFrame{Content =stkCash,IsVisible=App._Country.HasCash},
                    new IFrame{Content =stkCreditOnDelivery,IsVisible=App._Country.HasCreditOnDelivery },
                    new IFrame{Content =stkCredit,IsVisible=App._Country.HasCredit }
                }
            };
            StackLayout stkPaymentMethod = new StackLayout
            {
                Margin = 3,
                Spacing=3,
                Children = { new Label { Text = App.lang == 1 ? "Payment Method" : "طريقة الدفع", FontAttributes = FontAttributes.Bold }, stkPaymentSelect }
            };

            StackLayout stkPromocode = new StackLayout
            {
                Margin = 3,
                Spacing=3,
                Children = { new Label { Text = App.lang == 1 ? "Promotion Code" : "الرمز الترويجي", FontAttributes = FontAttributes.Bold }, new StackLayout { Orientation = StackOrientation.Horizontal, Children = { txtpromoCode, btnPromoCode } } }
            };
            var frPromo = new Frame { IsClippedToBounds = true, Padding = 5, CornerRadius = 5, Content = stkPromocode };
            var frVoucher = new Frame
            {
                IsClippedToBounds = true,
                Padding = 5,
                CornerRadius = 5,
                Content = new StackLayout {
                    Margin = 3,
                    Spacing=3,
                    Children = { new Label {Text = App.lang == 1 ? "Voucher" : "القسائم", FontAttributes = FontAttributes.Bold}, pkVoucher } } };
            var frOrderMethod = new Frame
            {
                IsClippedToBounds = true,
                Padding = 5,
                CornerRadius = 5,

                Content = stkOrderMethod
            };
            var frDateAndTime = new Frame
            {
                IsClippedToBounds = true,
                Padding = 5,
                CornerRadius = 5,

                Content = stkDateTime
            };
            var frPaymentMethod = new Frame
            {
                IsClippedToBounds = true,
                Padding = 5,
                CornerRadius = 5,
                Content = stkPaymentMethod
            };

            stkBranch = new StackLayout
            {
                Margin = 3,
                Spacing=3,
                Children = {
                    new Label { Text = App.lang == 1 ? "Select Branch" : "اختر الفرع", FontAttributes = FontAttributes.Bold }, pkBranch } };

            var frBannerAddAddress = new Frame
            {
                CornerRadius = 5,
                Padding = 5,
                HasShadow = false,
                BorderColor = Color.Gray,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { btnAddAddress, new Label { Text = App.lang == 1 ? "Add Address" : "إضافة عنوان" } }
                }
            };
            // The tap handlers are called directly with null arguments; neither handler reads its
            // sender or event arguments.
            frBannerAddAddress.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => TapAddAddress_Tapped(null, null)) });
            StackLayout stkAddressInfo = new StackLayout { Children = { lblAddressName, lblStreetName } };
            var frAddressInfo = new Frame
            {
                CornerRadius = 5,
                Padding = new Thickness(10, 2),
                HasShadow = false,
                BorderColor = Color.Gray,
                BackgroundColor = Color.FromHex("#F9F9F9"),
                Content = stkAddressInfo
            };


            // Tapping the current address opens the selection popup, which answers through the
            // SelectNewAddres and AddNewAddres messages.
            frAddressInfo.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => TapChangeAddress_Tapped(null, null)) });
            stkAddress = new StackLayout
            {
                Margin = 3,
                Spacing=3,
                Children = { new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal, Children = { new Label { Text = App.lang == 1 ? "Select Address" : "اختر العنوان", FontAttributes = FontAttributes.Bold }, frBannerAddAddress } }, frAddressInfo } };
            // Kept hidden until a delivery or pickup button is checked, because it has no content
            // before then.
            frAddressOrBranch = new Frame { IsVisible = false, IsClippedToBounds = true, Padding = 5, CornerRadius = 5 };
            // Delivery is preselected only when the country offers it. If HasDelivery is false, no
            // method starts checked and placement asks the user to choose one.
            chkDelivery.IsEnabled = App._Country.HasDelivery;
            chkDelivery.IsChecked = App._Country.HasDelivery;
            var scroll = new ScrollView();


            // Sections appear top to bottom: method, time, address or branch, payment, promo,
            // voucher, amounts, then the place-order button.
            scroll.Content = new StackLayout
            {
                Padding = 5,
                Spacing = 5,
                Children = { frOrderMethod, frDateAndTime, frAddressOrBranch, frPaymentMethod,
                    frPromo,frVoucher,frAmount,btnPlaceOrder
                }
            };
            Content = scroll;

            // Started without awaiting, so the constructor returns while the requests are still
            // running.
            LoadCommand = new Command(async () => await LoadData());
            LoadCommand.Execute(null);

            // A request from the popup to add a new address runs the same geolocation flow as the
            // Add Address banner.
            MessagingCenter.Subscribe<ClientAddressSelectPopUp, string>(this, "AddNewAddres", async (sender, arg) =>
             {
                 try
                 {
                     TapAddAddress_Tapped(null, null);
                 }
                 catch (Exception ex)
                 {

                     await DisplayAlert("err", ex.Message, "OK");
                 }
             });
            // A selection from the popup replaces the current address, possibly with null, and
            // recalculates because the fee and branch depend on it.
            MessagingCenter.Subscribe<ClientAddressSelectPopUp, Client_Address>(this, "SelectNewAddres", async (sender, arg) =>
            {

                try
                {
                    _Client_Address = arg;
                    if (_Client_Address != null)
                    {
                        lblAddressName.Text = _Client_Address.BindAddressName;
                        lblStreetName.Text = _Client_Address.BindStreetName;
                    }
                    else
                        lblAddressName.Text = App.lang == 1 ? "Select or add address" : "اختر او اضف عنوان";
                    CalcOrder();
                }
                catch (Exception ex)
                {

                    await DisplayAlert("err", ex.Message, "OK");
                }
            });
        }



        /// <summary>
        /// Recomputes the order header and the summary labels from Utils.OderDObj and the current
        /// promo, voucher, method and address. A voucher wins over a promo: when both are set, the
        /// promo's ID and discount are zeroed and its row is hidden. Discount type 1 divides
        /// DiscountAmount by 100 and multiplies by the item total; type 2 uses DiscountAmount as a
        /// fixed amount; any other type leaves the discount at zero.
        /// </summary>
        void CalcOrder()
        {

            // Every figure is rebuilt from the cart and the current selections on each call, so
            // the discount and fee fields and the promo row are reset first; otherwise a promo or
            // voucher dropped since the last call would stay on the order header.
            Utils.OderH.OrderAmount = Utils.OderDObj.Sum(t => t.ItemPrice);
            Utils.OderH.OrderFees = 0;
            Utils.OderH.PromoID = 0;
            Utils.OderH.PromoDiscount = 0;
            Utils.OderH.VoucherDiscount = 0;
            Utils.OderH.VoucherID = 0;

            stkPromoDiscount.IsVisible = false;
            if (_PromoCode != null)
            {
                stkPromoDiscount.IsVisible = true;
                Utils.OderH.PromoID = _PromoCode.PromoID;
                switch (_PromoCode.DiscountType)
                {
                    // Type 1 is scaled by the item total before any fee.
                    case 1: Utils.OderH.PromoDiscount = (_PromoCode.DiscountAmount / 100) * Utils.OderDObj.Sum(t => t.ItemPrice);
                        txtPromoDiscount.Text = Utils.Price(Utils.OderH.PromoDiscount);
                        break;
                    case 2: Utils.OderH.PromoDiscount = _PromoCode.DiscountAmount;
                        txtPromoDiscount.Text = Utils.Price(Utils.OderH.PromoDiscount);
                        break;
                    default:
                        break;
                }

            }
            // This runs after the promo block, so the voucher's reset of the promo fields
            // overrides whatever that block set.
            if (_Voucher != null)
            {
                stkPromoDiscount.IsVisible = false;
                Utils.OderH.PromoID = 0;
                Utils.OderH.PromoDiscount = 0;
                stkVoucherDiscount.IsVisible = true;
                Utils.OderH.VoucherID = _Voucher.VoucherID;
                switch (_Voucher.DiscountType)
                {
                    case 1:
                        Utils.OderH.VoucherDiscount = (_Voucher.DiscountAmount / 100) * Utils.OderDObj.Sum(t => t.ItemPrice);
                        txtVoucherDiscount.Text = Utils.Price(Utils.OderH.VoucherDiscount);
                        break;
                    case 2:
                        Utils.OderH.VoucherDiscount = _Voucher.DiscountAmount;
                        txtVoucherDiscount.Text = Utils.Price(Utils.OderH.VoucherDiscount);
                        break;
                    default:
                        break;
                }

            }
            if (chkDelivery.IsChecked)
            {
                // Without an address the fee stays at the zero set above and BranchID is left
                // unchanged.
                if (_Client_Address != null)
                {
                    decimal fees = 0;
                    // The free-delivery check uses the discounted item total. For example, items
                    // of 60 minus a voucher of 10 give 50: with a Free_Order_Amt of 50 the fee is
                    // 0, and with 55 the address's DeliveryFees applies.
                    var theAmount = (Utils.OderH.OrderAmount - (Utils.OderH.VoucherDiscount + Utils.OderH.PromoDiscount));
                    var freeAmount = _Client_Address.Free_Order_Amt;
                    if (theAmount >= freeAmount)
                        fees = 0;
                    else
                        fees = _Client_Address.DeliveryFees;


                    Utils.OderH.OrderFees = fees;
                    Utils.OderH.BranchID = _Client_Address.BranchID;
                }
            }
            else
                if (pkBranch.SelectedIndex > -1)
            {
                // Pickup carries no fee and takes BranchID from the chosen branch. With no branch
                // chosen, the header keeps its previous BranchID.
                Utils.OderH.OrderFees = 0;
                Utils.OderH.BranchID = (pkBranch.SelectedItem as Branch).BranchID;
            }


            txtItemAmt.Text = Utils.Price(Utils.OderH.OrderAmount);
            txtDeliveryAmt.Text = Utils.Price(Utils.OderH.OrderFees);
            // The discounted amount is clamped at zero before fees are added, so discounts can
            // never eat into the delivery fee. For example, items of 40 with a promo of 50 give
            // -10, which is shown as 0; adding a fee of 5 makes a total of 5.
            var amount = Utils.OderH.OrderAmount - ((Utils.OderH.PromoDiscount) + (Utils.OderH.VoucherDiscount));
            txtTotalAmt.Text = Utils.Price((amount < 0 ? 0 : amount) + Utils.OderH.OrderFees);
        }
        /// <summary>
        /// Selecting a voucher stores it and recalculates. An index of -1 returns without clearing
        /// _Voucher, so a chosen voucher stays applied.
        /// </summary>
        async void PkVoucher_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;

                if (pkVoucher.SelectedIndex == -1)
                {
                    return;
                }
                _Voucher = pkVoucher.SelectedItem as Voucher_info;
                CalcOrder();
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
        /// <summary>
        /// Empty or whitespace input returns before anything changes, so any promo already applied
        /// is kept. Otherwise the current promo is dropped and totals are recalculated before
        /// validation, so an invalid or unknown code leaves the order with no promo.
        /// </summary>
        async void BtnPromoCode_Clicked(object sender, EventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                if (string.IsNullOrWhiteSpace(txtpromoCode.Text))
                    return;
                _PromoCode = null;
                CalcOrder();
                // The pattern is anchored only at the start, so it checks just that the first
                // character is an ASCII letter or digit; the rest of the text is not tested.
                Regex r = new Regex("^[a-zA-Z0-9]");
                if (!r.IsMatch(txtpromoCode.Text))
                {
                    await DisplayAlert(" ", App.lang == 1 ? "Enter valid promo code" : "الرمز الترويجي غير صحيح", "OK");
                    return;
                }
                // The code is escaped as one URL path segment, followed by the client ID. An empty
                // result is treated as a wrong code and clears the entry.
                var lstPromo = await Utils.GetAsync<List<PromoCode_info>>(Constants.URL + "/Get_PromoCode_info/" + Uri.EscapeDataString(txtpromoCode.Text) + "/" + App._Client.ClientID);
                if (lstPromo.Count == 0)
                {
                    await DisplayAlert(" ", App.lang == 1 ? "Wrong promo code" : "الرمز الترويجي غير صحيح", "OK");
                    txtpromoCode.Text = "";
                    return;
                }
                // Only the first returned promo is used.
                _PromoCode = lstPromo.FirstOrDefault();
                CalcOrder();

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
        /// <summary>
        /// Not guarded by IsBusy; it only toggles the time picker, and the picked time is read at
        /// placement.
        /// </summary>
        void RdAsap_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            pkTime.IsVisible = false;
        }
        void RdLater_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            pkTime.IsVisible = true;
        }
        /// <summary>
        /// Tests whether the time of day of datetime falls in the window from start to end,
        /// inclusive at both ends. A window that crosses midnight, such as start 22:00 and end
        /// 02:00, accepts 23:30, 22:00 and 01:00 but rejects 12:00. When start equals end, both
        /// parts of the inverse test cannot hold at once, so every time passes.
        /// </summary>
        bool TimeBetween(DateTime datetime, TimeSpan start, TimeSpan end)
        {
            // convert datetime to a TimeSpan
            TimeSpan now = datetime.TimeOfDay;
            // see if start comes before end
            if (start < end)
                return start <= now && now <= end;
            // start is after end, so do the inverse comparison
            return !(end < now && now < start);
        }
        /// <summary>
        /// Validates the choices and fills the shared order header. Orders falling outside the
        /// branch's first opening window are rejected. Otherwise it either posts the order or opens
        /// a card payment. Each early return happens inside the using block, so the loading dialog
        /// is disposed with it.
        /// </summary>
        async void BtnPlaceOrder_Clicked(object sender, EventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                using (IProgressDialog dlg = UserDialogs.Instance.Loading(""))
                {

                    int branchID = -1;
                    long clientAddressID = -1;
                    int OrderType = -1;

                    // The checks run in this order and stop at the first failure, each with its
                    // own prompt in the current language.
                    if (chkPickup.IsChecked == false && chkDelivery.IsChecked == false)
                    {
                        await DisplayAlert("Olive Grove Kitchen", App.lang == 1 ? "Select Order Options" : "اختر نوع الطلب", "OK");
                        return;
                    }
                    if (chkPickup.IsChecked == true && pkBranch.SelectedIndex == -1)
                    {
                        await DisplayAlert("Olive Grove Kitchen", App.lang == 1 ? "Select Branch" : "اختر الفرع", "OK");
                        return;
                    }

                    if (chkDelivery.IsChecked == true && _Client_Address == null)
                    {
                        await DisplayAlert("Olive Grove Kitchen", App.lang == 1 ? "Select Address" : "اختر العنوان", "OK");
                        return;
                    }
                    if (!rdCash.IsChecked && !rdCredit.IsChecked && !rdCreditOnDelivery.IsChecked)
                    {
                        await DisplayAlert("Olive Grove Kitchen", App.lang == 1 ? "Select Payment Method" : "اختر طريقة الدفع", "OK");
                        return;
                    }


                    // Pickup maps to OrderMethod.PickUp and anything else to OrderMethod.Delivery.
                    OrderType = chkPickup.IsChecked ? (int)OrderMethod.PickUp : (int)OrderMethod.Delivery;
                    // Delivery takes the address and that address's branch. Pickup keeps
                    // clientAddressID at -1 and uses the picked branch, which the checks above
                    // guarantee exists.
                    if (OrderType == (int)OrderMethod.Delivery)
                    {
                        clientAddressID = _Client_Address.ClientAddressID;
                        branchID = _Client_Address.BranchID;
                    }
                    else
                    {
                        branchID = (pkBranch.SelectedItem as Branch).BranchID;
                    }

                    // Recalculated so the amounts reflect the latest selections; the header's
                    // identity and timing fields are then filled from the validated choices.
                    CalcOrder();
                    Utils.OderH.BranchID = branchID;
                    Utils.OderH.ClientAddressID = clientAddressID;
                    Utils.OderH.ClientID = App._Client.ClientID;
                    // Now is DeliveryType 1 with the current time. Later switches to type 2 with
                    // today's date plus the picker's time, even if that time has already passed
                    // today.
                    Utils.OderH.DeliveryDate = DateTime.Now;
                    Utils.OderH.DeliveryType = 1;

                    if (rdLater.IsChecked)
                    {
                        Utils.OderH.DeliveryType = 2;
                        var dt = DateTime.Now;
                        Utils.OderH.DeliveryDate = new DateTime(dt.Year, dt.Month, dt.Day).Add(pkTime.Time);
                    }

                    Utils.OderH.Notes = "";
                    Utils.OderH.OrderDate = DateTime.Now;
                    Utils.OderH.OrderType = OrderType;
                    Utils.OderH.StatusID = 1;

                    // Only the first open-hour entry is used, and only the time-of-day parts of
                    // its From and To values. With no entries the hours check is skipped. The
                    // check applies to DeliveryDate, so a Later order is tested at its chosen
                    // time.
                    var lstOpenHour = await Utils.GetAsync<List<BranchOpenHour>>(Constants.URL + "/Get_BranchOpenHour/" + Utils.OderH.BranchID);
                    if (lstOpenHour.Count > 0)
                    {
                        var tmpFromTime = lstOpenHour.ElementAt(0).FromOpenHour;
                        var tmpToTime = lstOpenHour.ElementAt(0).ToOpenHour;

                        var cnvFromTime = lstOpenHour.ElementAt(0).FromOpenHour.TimeOfDay;
                        var cnvToTime = lstOpenHour.ElementAt(0).ToOpenHour.TimeOfDay;
                        if (!TimeBetween(Utils.OderH.DeliveryDate, cnvFromTime, cnvToTime))
                        {
                            // The loading dialog is hidden before the closed-hours alert, and the
                            // method returns without placing anything.
                            dlg.Hide();
                            var ar = "عذرا لا يمكن استقبال طلبك, وقت استقبال الطلبات من" + " " + tmpFromTime.ToString("hh:mm tt") + "إلى" + " " + tmpToTime.ToString("hh:mm tt");
                            var eng = "Sorry, we can’t take your order, We receiving  order from " + tmpFromTime.ToString("hh:mm tt") + " to " + tmpToTime.ToString("hh:mm tt");
                            await DisplayAlert("Olive Grove Kitchen", App.lang == 1 ? eng : ar, "OK");
                            return;

                        }

                    }

                    // A rush-hour entry only shows its description in the current language;
                    // placement carries on after the alert.
                    var lstRushHour = await Utils.GetAsync<List<RushHour>>(Constants.URL + "/Get_RushHour");
                    if (lstRushHour.Count > 0)
                    {
                        await DisplayAlert("Olive Grove Kitchen", App.lang == 1 ? lstRushHour[0].DescriptionF : lstRushHour[0].DescriptionL, "OK");
                    }




                    // The same clamped total that CalcOrder displays: discounts floor at zero,
                    // then fees are added.
                    var amount = Utils.OderH.OrderAmount - ((Utils.OderH.PromoDiscount) + (Utils.OderH.VoucherDiscount));
                    var amountT = (amount < 0 ? 0 : amount) + Utils.OderH.OrderFees;
                    // A total of zero takes this branch whichever payment is checked, and is saved
                    // as type 1 only when cash is checked, otherwise as 3. A positive total takes
                    // this branch only for cash or card on delivery.
                    if ((rdCreditOnDelivery.IsChecked && amountT > 0) || (rdCash.IsChecked && amountT > 0 || amountT == 0))
                    {

                        Utils.OderH.PaymentType = rdCash.IsChecked ? 1 : 3; //1.cash 2.CC 3.CC on delivery
                        Utils.OderH.PaymentID = 0;
                        Order_Post orderPost = new Order_Post();
                        orderPost.OderHObj = Utils.OderH;
                        orderPost.OderDObj = Utils.OderDObj;
                        orderPost.OderDAObj = Utils.OderDAObj;
                        // The returned value is not read. The cart lists are cleared and the
                        // header replaced only after the post returns, so a post that throws is
                        // caught below with the cart intact.
                        await Utils.PostAsync<long>(Constants.URL + "/Add_ClientOrder", orderPost);
                        Utils.OderDObj.Clear();
                        Utils.OderDAObj.Clear();
                        Utils.OderH = new Order_H();
                        await Navigation.PushAsync(new CheckOutCompletePage());
                    }
                    else
                      if (rdCredit.IsChecked && amountT > 0)
                    {



                        Utils.OderH.PaymentType = 2; //1.cash 2.CC 3.CC on delivery
                        Utils.OderH.PaymentID = 0;
                        // Pickup orders have no address, so a placeholder address with PICKUP in
                        // its text fields fills the payment request.
                        var address = _Client_Address;
                        if (address == null)
                        {
                            address = new Client_Address();
                            address.AddressText = "PICKUP";
                            address.AddressNameF = "PICKUP";
                            address.Street = "PICKUP";
                        }

                        // The request carries the clamped total plus client and country details;
                        // Area reuses the address name.
                        ApiPaymentRequest apiPayment = new ApiPaymentRequest();
                        apiPayment.ClientID = App._Client.ClientID;
                        apiPayment.Amount = amountT;
                        apiPayment.AddressText = address.AddressText;
                        apiPayment.Street = address.Street;
                        apiPayment.AddressName = address.AddressNameF;
                        apiPayment.Area = address.AddressNameF;
                        apiPayment.email = App._Client.Mail;
                        apiPayment.ClientName = App._Client.ClientNameL;
                        apiPayment.Short_CountryName = App._Country.Short_CountryName;
                        apiPayment.SymbolF = App._Country.SymbolF;
                        // The response supplies paymentIDRes and PaymentID, which are copied onto
                        // the request before it goes to the card page. On this path the cart and
                        // header are left in place.
                        var r = await Utils.PostAsync<ApiPaymentRequest>($"{Constants.URL}/OpenPayment", apiPayment);
                        apiPayment.paymentIDRes = r.paymentIDRes;
                        apiPayment.PaymentID = r.PaymentID;



                        await Navigation.PushAsync(new CreditCardPage(apiPayment));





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
        /// <summary>
        /// Recalculates totals under the IsBusy guard, reporting any failure in an alert.
        /// </summary>
        async void PkAddress_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                CalcOrder();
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
        /// <summary>
        /// Opens the address selection popup; its result arrives later through MessagingCenter, not
        /// through this await.
        /// </summary>
        async void TapChangeAddress_Tapped(object sender, EventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                await PopupNavigation.Instance.PushAsync(new ClientAddressSelectPopUp());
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
        /// <summary>
        /// Requests a medium-accuracy position and opens the add-address page with it. Failures are
        /// recorded in errChk and xEx inside the inner try and reported afterwards: 1 when location
        /// is unsupported, 2 when it is switched off, 3 for anything else. A value of 0 means the
        /// page was opened.
        /// </summary>
        async void TapAddAddress_Tapped(object sender, EventArgs e)
        {
            if (IsBusy)
                return;

            try
            {

                IsBusy = true;
                using (UserDialogs.Instance.Loading())
                {

                    int errChk = 0;
                    Exception xEx = null;
                    try
                    {
                        // The token and the request timeout are both 20 seconds, so either one can
                        // end the wait.
                        var cts = new System.Threading.CancellationTokenSource(20 * 1000);
                        var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(20)), cts.Token);
                        await Navigation.PushAsync(new AddAddressPage(location));
                    }
                    catch (FeatureNotSupportedException fnsEx)
                    {
                        xEx = fnsEx;
                        errChk = 1;
                    }
                    catch (FeatureNotEnabledException fneEx)
                    {
                        xEx = fneEx;
                        errChk = 2;
                    }
                    catch (Exception ex)
                    {
                        xEx = ex;
                        errChk = 3;
                    }




                    // Alerts are shown after the inner try has finished, still under the loading
                    // dialog's using block.
                    switch (errChk)
                    {
                        case 1:
                            await DisplayAlert("Olive Grove Kitchen", AppResources.m_SorryCan_tgetlocationfromyourdevice_, "OK");
                            break;
                        case 2:
                            await DisplayAlert("Olive Grove Kitchen", AppResources.m_KindlyEnableLocationonyourdevice_, "OK");
                            break;
                        case 3:
                            await DisplayAlert("ERR", xEx.Message, "OK");
                            break;
                        default:
                            break;
                    }

                }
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


        /// <summary>
        /// Shows the branch picker, hides the delivery row and recalculates with no fee. Unchecking
        /// is ignored because checking delivery runs its own handler.
        /// </summary>
        async void ChkPickup_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                if (e.Value)
                {
                    frAddressOrBranch.Content = stkBranch;
                    frAddressOrBranch.IsVisible = true;
                    stkDeliveryAmt.IsVisible = false;
                    CalcOrder();
                }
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
        /// <summary>
        /// Shows the address block and the delivery row, then recalculates so the current address's
        /// fee and branch apply.
        /// </summary>
        async void ChkDelivery_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                if (e.Value)
                {
                    frAddressOrBranch.Content = stkAddress;
                    frAddressOrBranch.IsVisible = true;
                    stkDeliveryAmt.IsVisible = true;

                    CalcOrder();

                }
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


    }

}
