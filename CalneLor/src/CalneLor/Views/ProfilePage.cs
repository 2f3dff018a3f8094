/*
 * Shows the signed-in client's profile (name, email, country and birth date) and lets the user
 * edit or delete it, with English text when App.lang is 1 and Arabic otherwise. The constructor
 * builds the controls and then calls LoadData. LoadData fills the fields from App._Client, loads
 * countries from the server and fills the year and month pickers. It then attaches the picker
 * handlers, so FillDay rebuilds the day list whenever both a year and a month are chosen. Saving
 * validates the form, posts a copy of the client and, on success, stores it in App._Client and app
 * properties before replacing the main page. Deleting asks for confirmation, then clears the
 * stored client and returns to the splash screen.
 */
namespace CalneLor.Views
{
	using Models;
	using System;
	using System.Collections.ObjectModel;
	using System.Globalization;
	using System.Linq;
	using System.Threading.Tasks;
	using Xamarin.Forms;

	public class ProfilePage : ContentPage
	{
		private Image imgBottom;
		private Label lblH2, lblUserName, lblEmail, lblBirthDate, lblCountry;
		private Button btnSave, btnDeleteProfile;
		private Entry txtUsername, txtEmail;
		private Picker pkCountry, pkYear, pkMonth, pkDay;

		/// <summary>
		/// Sends "LoadHome" through MessagingCenter and returns true, so the platform's own back
		/// navigation does not run and the message's subscriber decides what happens.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			MessagingCenter.Send<ContentPage>(this, "LoadHome");
			return true;
		}

		public ProfilePage()
		{
			imgBottom = new Image
			{
				Source = ImageSource.FromFile("img_logo.png"),
				HeightRequest = Utils.height * .25,
				Aspect = Aspect.AspectFill,
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			lblH2 = new Label { Padding = new Thickness(0, 0, 0, 20), HorizontalTextAlignment = TextAlignment.Center };
			btnSave = new Button { Text = (App.lang == 1) ? "Save" : "حفظ", VerticalOptions = LayoutOptions.EndAndExpand };
			btnDeleteProfile = new Button { Text = (App.lang == 1) ? "Delete My Account" : "حذف حسابي", VerticalOptions = LayoutOptions.EndAndExpand };
			lblUserName = new Label { Text = (App.lang == 1) ? "Name" : "الاسم" };
			txtUsername = new Entry { MaxLength = 200 };
			lblEmail = new Label { Text = (App.lang == 1) ? "Your email" : "بريدك الالكتروني" };
			txtEmail = new Entry { MaxLength = 100 };
			lblBirthDate = new Label { Text = (App.lang == 1) ? "Date of birth" : "تاريخ ميلادك" };

			lblCountry = new Label { Text = (App.lang == 1) ? "Select country" : "اختر الدولة" };
			pkCountry = new Picker { Title = "Country", ItemDisplayBinding = new Binding(((App.lang == 1) ? "NameF" : "NameL")) };

			pkYear = new Picker { Title = (App.lang == 1) ? "Year" : "السنة", WidthRequest = 80 };
			pkMonth = new Picker { Title = (App.lang == 1) ? "Month" : "الشهر", HorizontalOptions = LayoutOptions.FillAndExpand };
			pkDay = new Picker { Title = (App.lang == 1) ? "Day" : "اليوم", WidthRequest = 60 };

			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
			this.Title = (App.lang == 1) ? "My Profile" : "حسابي";

			var stUserName = new StackLayout { Children = { lblUserName, txtUsername }, Spacing = 0 };
			var stEmail = new StackLayout { Children = { lblEmail, txtEmail }, Spacing = 0 };
			var stDate = new StackLayout { Children = { lblBirthDate, new StackLayout { Children = { pkYear, pkMonth, pkDay }, Orientation = StackOrientation.Horizontal } }, Spacing = 0 };
			var stCountry = new StackLayout { Children = { lblCountry, pkCountry }, Spacing = 0 };

			btnSave.Clicked += BtnSave_Clicked;
			btnDeleteProfile.Clicked += BtnDeleteProfile_Clicked;
			var stack = new StackLayout() { Padding = new Thickness(20, 20, 20, 20), Spacing = 10, Children = { lblH2, stUserName, stEmail, stCountry, stDate, btnSave, btnDeleteProfile } };
			Content = new ScrollView() { Content = stack };

			// LoadData is async void, so the constructor returns before the server answers; name
			// and email appear at once, and the country, year and month pickers fill later.
			LoadData();
		}

		private async void BtnDeleteProfile_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (await DisplayAlert((App.lang == 1) ? "Do you want to permanently delete your account ?" : "هل تريد حذف حسابك بشكل دائم ?",
										(App.lang == 1) ? "your entire account will be removed from Greater Ixtavia Restaurant associated with this phone number" : "ستقوم بحذف حسابك بالكامل وستتم إزالته من مطاعم عمان الكبرى المرتبط برقم الهاتف هذا",
										(App.lang == 1) ? "Yes" : "نعم",
										(App.lang == 1) ? "No" : "لا"))
				{
					using (Acr.UserDialogs.UserDialogs.Instance.Loading(null, null, null))
					{
						// The account is identified only by ClientID; the returned number decides
						// below whether the local data is cleared.
						var result = await Utils.GetAsync<int>(
									string.Format(Constants.URL + "/Delete_ClientAccount/{0}", App._Client.ClientID), "");
						// A result of 0 or less is a refused delete; the account stays on the phone.
						if (result <= 0)
						{
							await DisplayAlert("DALTENOR", (App.lang == 1) ? "not completed" : "لم تتم العملية", "OK");
							return;
						}
						// The stored client is removed and saved before App._Client is set to
						// null. The 1.5 second delay runs while the loading dialog is still shown,
						// then the splash screen replaces the whole page stack.
						Application.Current.Properties.Remove("ClientInfo");
						await Application.Current.SavePropertiesAsync();
						App._Client = null;
						await Task.Delay(1500);
						Application.Current.MainPage = new SplahScreenPage();
					}
				}
			}
			catch (Exception ex) { await DisplayAlert("ERR", ex.Message, "OK"); }
		}

		private void PkMonth_SelectedIndexChanged(object sender, EventArgs e)
		{
			FillDay();
		}

		private void PkYear_SelectedIndexChanged(object sender, EventArgs e)
		{
			FillDay();
		}

		private void FillDay()
		{
			try
			{
				// Until both year and month are chosen, the day list is left as it was.
				if (pkMonth.SelectedIndex == -1 || pkYear.SelectedIndex == -1)
				{
					return;
				}

				pkDay.Items.Clear();
				// The month index is zero-based, hence the plus one. For example, year 2000 with
				// month index 1 (February) gives 29 days, so the picker holds "1" to "29".
				// Clearing the items also drops any chosen day, so changing the year or month
				// means picking the day again.
				int days = DateTime.DaysInMonth(Convert.ToInt32(pkYear.SelectedItem), pkMonth.SelectedIndex + 1);
				for (int i = 1; i <= days; i++)
					pkDay.Items.Add(i.ToString());
			}
			catch (Exception)
			{
			}
		}

		private async void LoadData()
		{
			if (App.lang == 1)
			{
				lblH2.Text = "The Profile is connected with mobile : " + App._Client.Phone.ToString();
			}
			else
			{
				lblH2.Text = "هذا الحساب مسجل لرقم الهاتف : " + App._Client.Phone.ToString();
			}

			txtUsername.Text = App._Client.ClientNameF;
			txtEmail.Text = App._Client.Mail;

			try
			{
				var countries = await Utils.GetAsync<ObservableCollection<Country>>(string.Format(Constants.URL + "/Get_Country"), "");
				pkCountry.ItemsSource = countries;
				// If no country matches App._Country, none is selected and saving is refused until
				// the user picks one.
				for (int i = 0; i < countries.Count; i++)
					if (countries[i].CountryID == App._Country.CountryID)
					{
						pkCountry.SelectedIndex = i; break;
					}

				// Years run newest first, from ten years before the current year down to ninety
				// years before it, which makes 81 entries.
				int start = DateTime.Now.Year - 10;
				int end = DateTime.Now.Year - 90;
				for (int i = start; i >= end; i--)
					pkYear.Items.Add(i.ToString());

				// Culture month names hold thirteen entries, the last empty for thirteen-month
				// calendars; that empty thirteenth one is left out of the month list.
				string[] monthsPicker = CultureInfo.GetCultureInfo(((App.lang == 1) ? "en" : "ar")).DateTimeFormat.MonthNames;
				foreach (var m in monthsPicker.Take(12))
					pkMonth.Items.Add(m);


				// The handlers are attached only after the lists are filled. Selecting the saved
				// month below then fires FillDay with a year already chosen, so the day list
				// exists before the saved day index is set.
				pkYear.SelectedIndexChanged += PkYear_SelectedIndexChanged;
				pkMonth.SelectedIndexChanged += PkMonth_SelectedIndexChanged;

				// Year items are compared as text. If the saved birth year is outside the listed
				// range, no year is selected, and the month and day stay empty.
				for (int i = 0; i < pkYear.Items.Count; i++)
					if (pkYear.Items[i] == App._Client.BirthDate.Year.ToString())
					{
						pkYear.SelectedIndex = i;
						break;
					}

				if (pkYear.SelectedIndex != -1)
				{
					pkMonth.SelectedIndex = App._Client.BirthDate.Month - 1;
					pkDay.SelectedIndex = App._Client.BirthDate.Day - 1;
				}
			}
			catch (Exception ex)
			{
				await DisplayAlert("ERR", ex.Message, "OK");
			}
		}

		private async void BtnSave_Clicked(object sender, EventArgs e)
		{
			// IsBusy blocks a second tap while a save is running. The finally block clears it on
			// every exit, including the validation returns.
			if (IsBusy)
				return;
			try
			{
				IsBusy = true;

				if (string.IsNullOrWhiteSpace(txtUsername.Text))
				{
					await DisplayAlert("Greater Ixtavia Restaurant", (App.lang == 1) ? "Enter Your Name" : "ادخل اسمك", "OK");
					return;
				}
				if (string.IsNullOrWhiteSpace(txtEmail.Text))
				{
					await DisplayAlert("Greater Ixtavia Restaurant", (App.lang == 1) ? "Enter Email Address" : "ادخل بريدك الالكتروني", "OK");
					return;
				}
				if (!System.Text.RegularExpressions.Regex.IsMatch(txtEmail.Text, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
				{
					await DisplayAlert("Greater Ixtavia Restaurant", (App.lang == 1) ? "Enter Valid Email" : "ادخل بريد الكتروني صحيح", "OK");
					return;
				}
				if (pkCountry.SelectedIndex == -1)
				{
					await DisplayAlert("Greater Ixtavia Restaurant", (App.lang == 1) ? "Select Country" : "اختر الدولة", "OK");
					return;
				}
				if (pkYear.SelectedIndex == -1 || pkMonth.SelectedIndex == -1 || pkDay.SelectedIndex == -1)
				{
					await DisplayAlert("Greater Ixtavia Restaurant", (App.lang == 1) ? "Select Date of Birth" : "اختر تاريخ ميلادك", "OK");
					return;
				}

				// A copy is filled, so a refused update leaves App._Client as it was.
				var cl = Newtonsoft.Json.JsonConvert.DeserializeObject<Client_Info>(Newtonsoft.Json.JsonConvert.SerializeObject(App._Client));
				cl.ClientNameF = txtUsername.Text;
				// The single name field is written to both name properties.
				cl.ClientNameL = txtUsername.Text;
				cl.Mail = string.IsNullOrWhiteSpace(txtEmail.Text) ? "" : txtEmail.Text;
				// FillDay lists only the days of the chosen month, so the day index plus one
				// always gives a valid date.
				cl.BirthDate = new DateTime(Convert.ToInt32(pkYear.SelectedItem), pkMonth.SelectedIndex + 1, pkDay.SelectedIndex + 1);
				cl.ClientID = App._Client.ClientID;
				cl.IsActive = App._Client.IsActive;
				cl.Point = App._Client.Point;
				cl.Password = "0";
				cl.CountryID = (pkCountry.SelectedItem as Country).CountryID;
				var res = await Utils.PostAsync<int>(Constants.URL + "/Update_Client_Info", cl, "", "");
				// Only -1 counts as a refused update here; any other result goes on to store the
				// client locally.
				if (res == -1)
				{
					await DisplayAlert("DALTENOR", (App.lang == 1) ? "not completed" : "لم تتم العملية", "OK");
					return;
				}
				App._Client = cl;
				App._Country = pkCountry.SelectedItem as Country;
				// The country ID is kept in Preferences under "CountryID", separately from the
				// serialized client that is saved in app properties.
				Xamarin.Essentials.Preferences.Set("CountryID", App._Country.CountryID);
				string clientInfo = Newtonsoft.Json.JsonConvert.SerializeObject(cl);
				Application.Current.Properties["ClientInfo"] = clientInfo;
				await Application.Current.SavePropertiesAsync();
				Application.Current.MainPage = new MainPage();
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
	}
}
