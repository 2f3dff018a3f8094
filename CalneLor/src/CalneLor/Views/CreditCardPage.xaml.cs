/*
 * Sends a prepared payment request to a hosted payment page in a web view and watches its
 * navigations for a completion address. Once that address appears, the server is asked whether the
 * payment went through. A confirmed payment posts the order held in the shared Utils cart fields,
 * clears those fields and opens the check-out completion page. Any other result shows a message
 * and goes back to the previous page.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalneLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreditCardPage : ContentPage
    {
        Models.ApiPaymentRequest _paymentRequest;
        public Models.PaymentResponse PaymentResponse { get; }
        public CreditCardPage(Models.ApiPaymentRequest paymentRequest)
        {
            InitializeComponent();
            _paymentRequest = paymentRequest;

            // Because the relative path starts with a slash, Uri keeps only the scheme and host of
            // Constants.URL and drops any path it has. The payment ID, client name and amount
            // follow, separated by semicolons, with the amount always given two decimals (12.5
            // becomes 12.50).
            string strUrl = new Uri(new Uri(Constants.URL), "/ApiPay/Payment?Payment=").AbsoluteUri + paymentRequest.paymentIDRes +  ";" + paymentRequest.ClientName + ";" + paymentRequest.Amount.ToString("0.00");

            WebVCard.Source = new UrlWebViewSource { Url = strUrl };
        }

        void WebVCard_Navigated(object sender, WebNavigatedEventArgs e)
        {
        }

        async void WebVCard_Navigating(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                // Every navigation passes through here, but work starts only when the URL contains
                // this text, which marks the end of the hosted payment flow.
                if (e.Url.Contains("Complete_url"))
                {
                    
                    WebVCard.IsVisible = false;
                    // Unsubscribing before the first await stops later navigations from checking
                    // the payment and posting the order a second time.
                    WebVCard.Navigating -= WebVCard_Navigating;

                    // The check uses the reply ID (paymentIDRes), not PaymentID, together with the
                    // client ID, and only a result of 1 counts as paid.
                    int CheckStatus = await Utils.GetAsync<int>(string.Format(Constants.URL + "/CheckPayment/{0}/{1}", _paymentRequest.paymentIDRes, _paymentRequest.ClientID));
                    if (CheckStatus == 1)
                    {
                        Utils.OderH.PaymentID = _paymentRequest.PaymentID;
                        Order_Post posting = new Order_Post();
                        posting.OderHObj = Utils.OderH; posting.OderDObj = Utils.OderDObj; posting.OderDAObj = Utils.OderDAObj;

                        // The cart is cleared only after this post returns; if it throws, the
                        // catch shows the error and the cart is kept.
                        await Utils.PostAsync<long>(Constants.URL + "/Add_ClientOrder", posting);
                        Utils.OderDObj.Clear(); Utils.OderDAObj.Clear(); Utils.OderH = new Order_H();
                        await Navigation.PushAsync(new CheckOutCompletePage());
                    }
                    else
                    {
                        await DisplayAlert("Contoso Diner", App.lang == 1 ? "Payment Not Completed" : "لم تكتمل عملية الدفع", "OK");
                        await Navigation.PopAsync();
                    }
                }
            }
            catch (Exception exc)
            {
                await DisplayAlert("Err", exc.Message, "OK");
            }
        }
    }
}
