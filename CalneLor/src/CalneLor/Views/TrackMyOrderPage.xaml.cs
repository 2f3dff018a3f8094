/*
 * Shows a popup listing the given orders and, for the tapped order, fetches its tracking statuses
 * from the server and fills three fixed status rows. The constructor binds the list and then
 * selects the first card. Each tap clears the highlight on the card stored in _lastElementSelected
 * and highlights the new one.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CalneLor.Resources;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace CalneLor.Views
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrackMyOrderPage : PopupPage
    {
        /// <summary>
        /// Remembers the highlighted card so the next tap can reset its indicator.
        /// </summary>
        StackLayout _lastElementSelected;

        public ObservableCollection<My_Order_H> LstTrackOrder { get; }
        public TrackMyOrderPage(ObservableCollection<My_Order_H> lstTrackOrder)
        {
            InitializeComponent();
            LstTrackOrder = lstTrackOrder;

            BindableLayout.SetItemsSource(stkReview, LstTrackOrder);
            // The handler is async void and is not awaited, so the constructor returns before the
            // fetch finishes. An empty list selects nothing.
            if (stkReview.Children.Count > 0)
                tapOrder_Tapped(stkReview.Children.ElementAt(0), null);

        }
        private async void tapOrder_Tapped(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;
                // Resetting the previous card before marking the new one keeps only one card in
                // the Selected state.
                if (_lastElementSelected != null)
                {
                    VisualStateManager.GoToState(_lastElementSelected.Children.ElementAt(1) as BoxView, "UnSelected");
                }
                // The sender must be a StackLayout whose second child is a BoxView. Otherwise the
                // cast throws and the catch block shows it.
                var orderCard = (StackLayout)sender;
                VisualStateManager.GoToState(orderCard.Children.ElementAt(1) as BoxView, "Selected");
                _lastElementSelected = orderCard;


                if (orderCard.BindingContext is My_Order_H objOrderHead)
                {
                    var lstStatus = await Utils.GetAsync<ObservableCollection<Order_StatusTracking>>($"{Constants.URL}/Get_OrderTracking_Status/{objOrderHead.OrderID}", "");

                    // If a status ID is absent from the response, its row keeps the values of the
                    // previously selected order.
                    var objSStatus1 = lstStatus.Where(t => t.StatusID == 1).FirstOrDefault();
                    if (objSStatus1 != null)
                    {
                        // An OrderID of 0 marks a stage not yet reached. For example, status 2
                        // with OrderID 0 gets opacity 0.5 and the text Pending.
                        grdStatus1.Opacity = objSStatus1.OrderID == 0 ? 0.5 : 1;
                        lblStatus1.Text = objSStatus1.StatusName;

                        lblDate1.Text = objSStatus1.OrderID == 0 ? AppResources.Pending : string.Format(AppResources.atFormat, objSStatus1.TransDate);
                    }

                    var objSStatus2 = lstStatus.Where(t => t.StatusID == 2).FirstOrDefault();
                    if (objSStatus2 != null)
                    {
                        grdStatus2.Opacity = objSStatus2.OrderID == 0 ? 0.5 : 1;
                        lblStatus2.Text = objSStatus2.StatusName;

                        lblDate2.Text = objSStatus2.OrderID == 0 ? AppResources.Pending : string.Format(AppResources.atFormat, objSStatus2.TransDate);
                    }

                    var objSStatus3 = lstStatus.Where(t => t.StatusID == 3).FirstOrDefault();
                    if (objSStatus3 != null)
                    {
                        grdStatus3.Opacity = objSStatus3.OrderID == 0 ? 0.5 : 1;
                        lblStatus3.Text = objSStatus3.StatusName;

                        lblDate3.Text = objSStatus3.OrderID == 0 ? AppResources.Pending : string.Format(AppResources.atFormat, objSStatus3.TransDate);
                    }
                }
            }
            catch (Exception ex)
            {
                // Network, parsing and cast failures all end here; the finally block still clears
                // IsBusy.
                await DisplayAlert("Err", ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
