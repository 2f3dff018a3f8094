/*
 * Builds a code-only page that shows the signed-in client's points history and a points summary,
 * with text and layout direction chosen from App.lang. The constructor creates the controls, keeps
 * the list and the summary labels in fields, and then starts LoadData without waiting for it.
 * LoadData fetches every point record for App._Client.ClientID, puts the non-redeem records in the
 * list, and writes the redeemed, expired, purchased and balance totals into the labels and the
 * Point field. ReloadData runs the same load again.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace CalneLor.Views
{
	public class PointsPage : ContentPage
	{
		/// <summary>
		/// Stays -1 until a load succeeds; after that it holds the computed balance.
		/// </summary>
		long Point = -1;
		CollectionView lstReg;
		Label lblMypoint = new Label() { FontAttributes = FontAttributes.Bold, Text = " " };
		Label lblExpiredNum = new Label() { Text = " ", HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
		Label lblOrderNum = new Label() { Text = "0", HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
		Label lblRedemmedNum = new Label() { Text = "0", HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

		async System.Threading.Tasks.Task LoadData()
		{
			try
			{
				// The loading indicator is disposed when the using block ends, even on an
				// exception, so the error alert below appears after the indicator is gone.
				using (UserDialogs.Instance.Loading())
				{
					// Requests Constants.URL followed by "/Get_Client_Point/" and the client ID,
					// and deserializes the reply into a list of Client_Point.
					List<Client_Point> lstPoint = await Utils.GetAsync<List<Client_Point>>(string.Format(Constants.URL + "/Get_Client_Point/{0}", App._Client.ClientID));

					// Redeem records are left out of the list, so it shows purchase and other
					// entries, expired ones included, each with a "+" prefix from the item
					// template.
					lstReg.ItemsSource = lstPoint.Where(t => t.PointTypeID != ((int)REWARD_TYPE.REWARD_REDEEM).ToString());

					// PointTypeID is text, so it is compared with the enum's numeric value turned
					// into a string.
					var RedeemedPoint = lstPoint.Where(r => r.PointTypeID == ((int)REWARD_TYPE.REWARD_REDEEM).ToString()).Sum(r => r.Points);
					// Expiry is checked against local device time at load, so an entry drops into
					// Expired only on a later reload. Only purchase records, the ones the balance
					// adds, are counted as expired.
					var ExpiredPoints = lstPoint.Where(r => r.ExpiryDate < DateTime.Now && r.PointTypeID == ((int)REWARD_TYPE.REWARD_PURCHASED).ToString()).Sum(r => r.Points);
					// The order total counts every purchase record, expired or not. Expired points
					// are therefore subtracted once in the balance and are not dropped here as
					// well.
					var OrderTotal = (lstPoint.Where(r => r.PointTypeID == ((int)REWARD_TYPE.REWARD_PURCHASED).ToString()).Sum(r => r.Points));
					// Balance is purchased points minus redeemed and expired points, e.g. 500 -
					// (120 + 80) = 300.
					var MyPoint = OrderTotal - (RedeemedPoint + ExpiredPoints);
					lblRedemmedNum.Text = RedeemedPoint.ToString();
					lblExpiredNum.Text = ExpiredPoints.ToString();
					lblOrderNum.Text = OrderTotal.ToString();
					lblMypoint.Text = MyPoint.ToString();

					// Stores the balance as a long.
					Point = Convert.ToInt64(MyPoint);
				}
			}
			catch (Exception ex) { await DisplayAlert("DALTENOR", ex.Message, "OK"); }
		}

		public PointsPage()
		{
			// Keeps the content inside the iOS safe area, clear of the notch and home indicator.
			On<iOS>().SetUseSafeArea(true);

			// An App.lang value of 1 selects English text and left-to-right layout. Any other
			// value selects Arabic and right-to-left.
			Title = App.lang == 1 ? "My Point" : "نقاطي";
			FlowDirection = App.lang == 1 ? FlowDirection.LeftToRight : FlowDirection.RightToLeft;
			Image img = new Image() { WidthRequest = 100, HeightRequest = 100, Source = "img_logo.png" };
			Label lblT = new Label() { Text = "0", HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
			var lst = new CollectionView
			{
				SelectionMode = SelectionMode.None,
				ItemTemplate = new DataTemplate(() =>
				{
					Label lblExpiryDate = new Label();
					Label lblDate = new Label();
					Label lblTotal = new Label() { FontAttributes = FontAttributes.Bold };

					// Each row binds to the record's TS, ExpiryDate and Points. The {0:d} format
					// prints the short date of the current culture.
					lblDate.SetBinding(Label.TextProperty, "TS", stringFormat: App.lang == 1 ? "Date {0:d}" : "التاريخ {0:d}");
					lblExpiryDate.SetBinding(Label.TextProperty, "ExpiryDate", stringFormat: App.lang == 1 ? "Expiry date {0:d}" : "تاريخ الانتهاء {0:d}");
					lblTotal.SetBinding(Label.TextProperty, "Points", stringFormat: "+ {0}");

					return new StackLayout
					{
						Margin = 5,
						Orientation = StackOrientation.Vertical,
						Children = {
							lblTotal,
							lblDate,
							lblExpiryDate,
						}
					};
				})
			};
			// Kept in a field so LoadData can set the list's ItemsSource later.
			this.lstReg = lst;

			var GrandTotalPoint = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Horizontal,
				Children = {new Label(
                    ) { Text = App.lang==1 ? "My Point" : "نقاطي", FontAttributes = FontAttributes.Bold,
                         HorizontalTextAlignment = TextAlignment.Center,
                         VerticalTextAlignment = TextAlignment.Center,
                         VerticalOptions = LayoutOptions.Center,
                         HorizontalOptions = LayoutOptions.CenterAndExpand,
                    },lblMypoint}
			};
			var InfoStackRedeemed = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Children = { new Label() { Text = App.lang == 1 ? "Redeemed" : "مستبدلات", HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center }, lblRedemmedNum } };
			var InfoStackOrders = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Children = { new Label() { Text = App.lang == 1 ? "Orders" : "طلباتي", HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center }, lblOrderNum } };
			var InfoStackExpired = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Children = { new Label() { Text = App.lang == 1 ? "Expired" : "منتهي", HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center }, lblExpiredNum } };

			// From top to bottom: the logo with the balance, then the redeemed, orders and expired
			// counts split by thin gray dividers, then the records list.
			var layout = new StackLayout
			{
				Padding = 5,
                 
				Children = {
					 new StackLayout()
					 {
                          Padding = 3,
						  Orientation= StackOrientation.Vertical,
						  HorizontalOptions = LayoutOptions.FillAndExpand,
						 Children = {img,GrandTotalPoint}}, 
					 new StackLayout 
					 {
						 Orientation = StackOrientation.Horizontal , Margin=5, Padding = 10,	HorizontalOptions = LayoutOptions.FillAndExpand,
						 Children = {
							InfoStackRedeemed,
							new BoxView { VerticalOptions = LayoutOptions.FillAndExpand, WidthRequest = 1, BackgroundColor = Color.Gray },
							InfoStackOrders,
							new BoxView { VerticalOptions = LayoutOptions.FillAndExpand, WidthRequest = 1, BackgroundColor = Color.Gray },
							InfoStackExpired}},
					lst
				}
			};

			Content = layout;

			// Starts the first load from the constructor without awaiting it, so the page is built
			// at once and the labels fill in when the request finishes.
			var lcmd = new Command(async () => await LoadData()); lcmd.Execute(null);
		}

		/// <summary>
		/// Marked async void so it can be called without awaiting. Errors are already caught and
		/// shown inside LoadData.
		/// </summary>
		private async void ReloadData()
		{
			await LoadData();
		}
	}
}
