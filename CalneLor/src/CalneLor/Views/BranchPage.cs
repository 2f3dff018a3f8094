/*
 * Shows the branches of the user's current country as a list of cards, each with the branch name
 * and address and a button that opens the device's map app with driving directions to that branch.
 * The constructor builds the list template and then starts LoadData, which fetches the branches
 * from the web service and sets them as the list's items. Each card's button receives its branch
 * through the binding context, which is how the click handler finds the coordinates. The page's
 * IsBusy flag is shared by both paths.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

using Acr.UserDialogs;
using Newtonsoft.Json;
using Xamarin.CommunityToolkit;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Essentials;

namespace CalneLor.Views
{
	public class BranchPage : ContentPage
	{
		/// <summary>
		/// Item source is replaced wholesale by LoadData; the template below binds each row to one
		/// Branch.
		/// </summary>
		CollectionView lstVBranch;

		//==============================================================================================================
		protected override bool OnBackButtonPressed()
		{
			// Asks the home screen to reload through the message bus and returns true, so the
			// platform's default back navigation is suppressed.
			MessagingCenter.Send<ContentPage>(this, "LoadHome");
			return true;
		}
		//==============================================================================================================
		public BranchPage()
		{
			this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
			// A lang value of 1 selects English; any other value falls back to Arabic, and the
			// bindings below follow the same choice.
			Title = App.lang == 1 ? "Our Branches" : "فروعنا";
			lstVBranch = new CollectionView
			{
				SelectionMode									= SelectionMode.None,
				Margin											= 5,
				ItemTemplate = new DataTemplate(() => {
					ImageButton imgNavigation = new ImageButton
					{
						WidthRequest							= 40,
						HeightRequest							= 40,
						Source									= ImageSource.FromFile("ic_branchnav.png"),
						HorizontalOptions						= LayoutOptions.End,
						VerticalOptions							= LayoutOptions.CenterAndExpand,
						BackgroundColor							= Color.Transparent,
					};
					// The button inherits the row's binding context, so the handler can read the
					// Branch from the sender instead of needing selection.
					imgNavigation.Clicked						+= ImgNavigation_Clicked;

					Label lblBranchName = new Label
					{
						FontSize							= Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
					};
					lblBranchName.SetBinding(Label.TextProperty, App.lang == 1 ? "BranchNameF" : "BranchNameL");

					Label lblAddress = new Label
					{
						FontSize							= Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					};
					lblAddress.SetBinding(Label.TextProperty, App.lang == 1 ? "Address2" : "Address1");

					StackLayout stkInfo = new StackLayout
					{
						HorizontalOptions					= LayoutOptions.FillAndExpand,
						Spacing								= 7,
						Children							= { lblBranchName, lblAddress },
					};

					StackLayout stkRow = new StackLayout
					{
						Padding								= 5,
						Orientation							= StackOrientation.Horizontal,
						Children							= {stkInfo, imgNavigation},
					};

					Frame frmBranch = new Frame
					{
						Margin								= new Thickness(0, 2, 0, 2),
						Padding								= 2,
						IsClippedToBounds					= true,
						Content								= stkRow,
						CornerRadius						= 5,
					};

					StackLayout stkItem = new StackLayout
					{
						Children							= { frmBranch },
						Padding								= 3,
					};

					return stkItem;
				}),
			};

			Content = new StackLayout { Children = { lstVBranch } };

			// Execute starts the async load without awaiting it, so the constructor returns at
			// once and the list fills in when the request completes.
			Command cmd = new Command(async () =>
			{
				await LoadData();
			});
			cmd.Execute(null);
		}
		//==============================================================================================================
		private async Task LoadData()
		{
			// Prevents overlapping loads; IsBusy is cleared in finally, even after an error.
			if (IsBusy)
				return;

			try
			{
				IsBusy												= true;

				// Disposing the dialog when the block ends hides the loading indicator, whether or
				// not the request throws.
				using (var dialog = UserDialogs.Instance.Loading("", null, null, true, null))
				{
					var lstBranch								= await Utils.GetAsync<List<Branch>>(string.Format(Constants.URL + "/Get_BranchByCountry/{0}", App._Country.CountryID), "");
					lstVBranch.ItemsSource						= lstBranch;
				}
			}
			catch (Exception e)
			{
				await DisplayAlert("ERR", e.Message, "OK");
			}
			finally
			{
				GC.Collect();
				IsBusy												= false;
			}
		}
		//==============================================================================================================
		async void ImgNavigation_Clicked(object sender, EventArgs e)
		{
			// Ignores taps while a load is in progress.
			if (IsBusy)
				return;

			try
			{
				var branch										= ((ImageButton)sender).BindingContext as Branch;
				if (branch != null)
				{
					// Invariant culture makes a value such as "24.71" parse with a dot as the
					// decimal separator regardless of the device's locale, such as an Arabic one.
					Location location							= new Location(Convert.ToDouble(branch.Latitude, CultureInfo.InvariantCulture), Convert.ToDouble(branch.Longitude, CultureInfo.InvariantCulture));
					MapLaunchOptions options					= new MapLaunchOptions { NavigationMode = NavigationMode.Driving };

					await Map.OpenAsync(location, options);
				}
			}
			catch (Exception ex)
			{
				await DisplayAlert("ERR", ex.Message, "OK");
			}
			finally
			{
				IsBusy													= false;
			}
		}
		//==============================================================================================================
	}
	//==================================================================================================================
}
