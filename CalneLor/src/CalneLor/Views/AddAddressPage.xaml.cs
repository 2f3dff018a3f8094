/*
 * Builds a bilingual form in code for a new delivery address and posts it to the web API. The
 * constructor picks each text by App.lang (1 for English, otherwise Arabic), prefills contact and
 * phone from App._Client, and subscribes to "AddressInfo" messages from PgSearchAddress. Focusing
 * the area entry opens that search page; the chosen area's name comes back into the entry and its
 * id into the entry's ClassId. Saving checks the required fields in order, builds a Client_Address
 * with the area id and the GPS values from the constructor's Location, posts it, sends
 * "AddedAddress" and pops the page. IsBusy keeps the handlers from overlapping.
 */
using Acr.UserDialogs;
using System;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CalneLor.Views
{
    public class AddAddressPage : ContentPage
    {
        Label lblAddrs1, lblAddrs2, lblArea, lblStreet, lblBulding, lblFlat, lblFloor, lblNickname, lblContact, lblMobile, lblFreeAddress, lblNote, lblGps;
        Entry txtArea, txtStreet, txtBuilding, txtFlat, txtFloor, txtNickname, txtContact, txtMobile, txtFreeAddress;
        Button btnSave;
        CheckBox swDef, swGps;

        /// <summary>
        /// These coordinates are sent on save as Gps_X and Gps_Y; -1 stands for none, and that is
        /// what is sent when the page is opened with a null Location.
        /// </summary>
        double Longitude, Latitude;

        public AddAddressPage(Location location)
        {
            lblAddrs1 = new Label() { HorizontalOptions = LayoutOptions.FillAndExpand };
            lblAddrs2 = new Label() { HorizontalOptions = LayoutOptions.FillAndExpand };

            // Every caption below follows the same rule: App.lang 1 shows English and any other
            // value shows Arabic.
            lblArea = new Label() { Text = App.lang == 1 ? "Area *" : "المنطقة *" };
            txtArea = new Entry() { Placeholder = App.lang == 1 ? "Select Area" : "اختر المنطقة" };

            lblStreet = new Label() { Text = App.lang == 1 ? "Street *" : "الشارع *" };

            lblBulding = new Label() { Text = App.lang == 1 ? "Building *" : "المبنى *" };
            txtBuilding = new Entry() { Placeholder = App.lang == 1 ? "Eg. '64B' '55' " : "مثل 55 او 44A", MaxLength = 40 };

            lblFlat = new Label() { Text = App.lang == 1 ? "Flat" : "الشقة" };
            txtFlat = new Entry() { Placeholder = App.lang == 1 ? "Eg. '5B' '9' " : "مثل 9 او 5", MaxLength = 40 };

            lblFloor = new Label() { Text = App.lang == 1 ? "Floor" : "الطابق" };
            txtFloor = new Entry() { Placeholder = App.lang == 1 ? "Eg. '1' '2' " : "مثل 2 او 1", MaxLength = 40 };

            txtStreet = new Entry() { Placeholder = App.lang == 1 ? "Eg. 'A street' '55 street' " : "مثل 'شارع س'", MaxLength = 80 };
            lblNickname = new Label() { Text = App.lang == 1 ? "Delivery Location name *" : "اسم عنوان التوصيل *" };
            txtNickname = new Entry() { Placeholder = App.lang == 1 ? "Eg. 'Home' 'Work'" : " مثل 'المنزل' 'العمل'", MaxLength = 60 };

            lblContact = new Label() { Text = App.lang == 1 ? "Contact Name *" : "اسم التواصل" };
            txtContact = new Entry();

            lblMobile = new Label() { Text = App.lang == 1 ? "Phone No *" : "رقم الهاتف *" };
            // Sets a telephone keyboard and allows at most 11 typed characters.
            txtMobile = new Entry() { Keyboard = Keyboard.Telephone, MaxLength = 11 };

            lblFreeAddress = new Label() { Text = App.lang == 1 ? "Direction" : "تنبيه التوصيل" };
            txtFreeAddress = new Entry() { Placeholder = App.lang == 1 ? "Add Direction for delivery" : "تفاصيل اخرى للتوصيل", MaxLength = 200 };

            // The width is 65% of Utils.width, for example 260 when Utils.width is 400; it is 0 if
            // Utils.width was never set.
            lblNote = new Label() { Text = App.lang == 1 ? "Set as default address ?" : "ضبط كعنوان افتراضي ؟", WidthRequest = Utils.width * 0.65 };
            swDef = new CheckBox();

            lblGps = new Label() { Text = App.lang == 1 ? "Get your location ?" : "التقاط احداثيات موقعك الحالي ؟", WidthRequest = Utils.width * 0.65 };
            swGps = new CheckBox() { IsChecked = true };

            btnSave = new Button() { Text = App.lang == 1 ? "Save address" : "حفظ العنوان", VerticalOptions = LayoutOptions.EndAndExpand };

            Longitude = Latitude = -1;
            // Keeps the page content inside the iOS safe area, clear of the notch and the home
            // indicator.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            Title = App.lang == 1 ? "New address" : "عنوان جديد";

            // Focusing the area entry opens the area search page instead of relying on typing.
            txtArea.Focused += TxtRegion_Focused;
            // Contact and phone start from App._Client, so App._Client must be set before this
            // page is built or these lines throw.
            txtContact.Text = App._Client.ClientNameF;
            txtMobile.Text = App._Client.Phone;

            // messaging system to communicate with other page
           MessagingCenter.Subscribe<PgSearchAddress, Address_Info>(this, "AddressInfo", async (s, e) => {
                // A message that arrives while the page is busy, such as during a save, is
                // dropped.
                if (IsBusy)
                    return;
                try
                {
                    IsBusy = true;
                    // The entry shows the name for the current language: AddressNameF when
                    // App.lang is 1 and AddressNameL otherwise.
                    txtArea.Text = App.lang == 1 ? e.AddressNameF : e.AddressNameL;
                    // The area id travels as a string in ClassId, and BtnSave_Clicked turns it
                    // back into AddressID, for example "12" into 12.
                    txtArea.ClassId = e.AddressID.ToString();
                }
                catch (Exception ex)
                {
                    await DisplayAlert("ERR", ex.Message, "Cancel");
                }
                finally { IsBusy = false; }
            });

            // group row of street bulding flat and floor + add this group to its row and column
            var grd = new Grid() { ColumnSpacing = 0 ,RowSpacing=0};
            // Four auto-height rows hold two label-over-entry pairs: Street and Building side by
            // side in rows 0 and 1, and Flat and Floor in rows 2 and 3.
            grd.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grd.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grd.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grd.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            // Children.Add takes the column first and then the row, so the first number picks the
            // column.
            grd.Children.Add(lblStreet, 0, 0);
            grd.Children.Add(txtStreet, 0, 1);

            grd.Children.Add(lblBulding, 1, 0);
            grd.Children.Add(txtBuilding, 1, 1);

            grd.Children.Add(lblFlat, 0, 2);
            grd.Children.Add(txtFlat, 0, 3);

            grd.Children.Add(lblFloor, 1, 2);
            grd.Children.Add(txtFloor, 1, 3);

            // group label and text stackLayout
            var vsContactName = new StackLayout() { Children = { lblContact, txtContact }, Spacing=0 };

            var vsMobile = new StackLayout() { Children = { lblMobile, txtMobile }, Spacing = 0 };

            var vsHome = new StackLayout() { Children = { lblFreeAddress, txtFreeAddress }, Spacing = 0 };

            var vsName = new StackLayout() { Children = { lblNickname, txtNickname }, Spacing = 0 };
            var vsArea = new StackLayout() { Children = { lblArea, txtArea}, Spacing = 0 };

            var vsNote = new StackLayout() { Orientation = StackOrientation.Horizontal, Children ={ lblNote, swDef } };

            var vsGps = new StackLayout() { Orientation = StackOrientation.Horizontal, Children = { lblGps, swGps } };

            btnSave.Clicked += BtnSave_Clicked;

            // The ScrollView lets the form scroll when it is taller than the screen.
            var vsr = new ScrollView()
            {
                Content = new StackLayout() // define layout 
                {
                    Padding = 5,
                    Spacing=3,
                    Children = {
                        new Label() { Text = App.lang == 1 ? "Drop pin in map to get your delivery location" : "قم بإسقاط الدبوس في الخريطة للحصول على موقع التسليم الخاص بك" },
                        vsArea,
                        grd,
                        vsName,
                        vsHome,
                        btnSave
                    }
                }
            };

            Content = vsr;

            // A null Location keeps the -1 defaults set above; otherwise the given coordinates are
            // kept for the save.
            if (location != null)
            {
                Longitude = location.Longitude;
                Latitude = location.Latitude;
            }
        }


        // open page to select area by user
        async void TxtRegion_Focused(object sender, FocusEventArgs e)
        {
            // Nothing opens while the page is busy, such as during a save.
            if (IsBusy)
                return;
            try
            {
                // The area picked on the search page comes back through the "AddressInfo"
                // subscription set up in the constructor.
                await Navigation.PushAsync(new PgSearchAddress());
            }
            catch (Exception ex) { await DisplayAlert("ERR", ex.Message, "OK"); }
            finally { IsBusy = false; }
        }

        async void BtnSave_Clicked(object sender, EventArgs e)
        {
            // IsBusy blocks a second tap while a save runs; every early return below still passes
            // through finally, which clears IsBusy.
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                // The checks run in order and stop at the first blank or whitespace-only field,
                // showing an alert for that field.
                if (string.IsNullOrWhiteSpace(txtArea.Text))
                {
                    await DisplayAlert("Northside Eatery", App.lang == 1 ? "Select Area" : "اختر المنطقة", "OK");
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtStreet.Text))
                {
                    await DisplayAlert("Northside Eatery", App.lang == 1 ? "Enter street" : "ادخل الشارع", "OK");
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtBuilding.Text))
                {
                    await DisplayAlert("Northside Eatery", App.lang == 1 ? "Enter bulding" : "ادخل المبنى", "OK");
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtContact.Text))
                {
                    await DisplayAlert("Northside Eatery", App.lang == 1 ? "Enter Contact Name" : "أدخل اسم التواصل", "OK");
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtMobile.Text))
                {
                    await DisplayAlert("Northside Eatery", App.lang == 1 ? "Enter Phone Number" : "أدخل رقم الهاتف", "OK");
                    return;
                }
                
                if (string.IsNullOrWhiteSpace(txtNickname.Text))
                {
                    await DisplayAlert("Northside Eatery", App.lang == 1 ? "Enter Delivey Locaation Name" : "أدخل اسم عنوان التوصيل", "OK");
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtMobile.Text))
                {
                    await DisplayAlert("Northside Eatery", App.lang == 1 ? "Enter Phone Number" : "أدخل رقم الهاتف", "OK");
                    return;
                }
                // The loading dialog closes when the using block ends, including on an exception,
                // before the catch shows the error.
                using (UserDialogs.Instance.Loading(""))
                {
                    var add = new Client_Address();
                    // Convert.ToInt32 reads the id that the subscription stored in ClassId; a null
                    // ClassId gives 0.
                    add.AddressID = Convert.ToInt32(txtArea.ClassId);
                    // lblAddrs1 and lblAddrs2 are private and are never given text in this class,
                    // so Area comes out as an empty string.
                    add.Area = (string.IsNullOrWhiteSpace(lblAddrs1.Text) ? "" : lblAddrs1.Text) + (string.IsNullOrWhiteSpace(lblAddrs2.Text) ? "" : lblAddrs2.Text);
                    add.ContactName = txtContact.Text;
                    add.AddressName = txtNickname.Text;
                    add.ClientID = App._Client.ClientID;
                    add.AddressText = txtFreeAddress.Text;
                    add.Phone1 = txtMobile.Text;
                    // Every address saved from this page is posted with IsDefault set to true.
                    add.IsDefault = true;
                    // Blank optional fields are sent as empty strings instead of null; Building
                    // and Street are already required by the checks above.
                    add.Flat = string.IsNullOrWhiteSpace(txtFlat.Text) ? "" : txtFlat.Text;
                    add.Floor = string.IsNullOrWhiteSpace(txtFloor.Text) ? "" : txtFloor.Text;
                    add.Building = string.IsNullOrWhiteSpace(txtBuilding.Text) ? "" : txtBuilding.Text;
                    add.Street = string.IsNullOrWhiteSpace(txtStreet.Text) ? "" : txtStreet.Text;
                    // Invariant culture, so the decimal separator is always a point, e.g. "31.95",
                    // whatever the phone's settings.
                    add.Gps_X = Longitude.ToString(CultureInfo.InvariantCulture);
                    // Latitude goes to Gps_Y in the same invariant form as Longitude.
                    add.Gps_Y = Latitude.ToString(CultureInfo.InvariantCulture);

                    // The long result is ignored; a non-success status throws with the server's
                    // body as the message, the catch shows it, and the page stays open.
                    await Utils.PostAsync<long>(Utils._WebApi + "/ADD_Client_Address", add);
                    // This message is sent with no payload after a successful post and before the
                    // page is popped, so subscribers learn that a new address exists.
                    MessagingCenter.Send(this, "AddedAddress");
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex) { await DisplayAlert("ERR", ex.Message, "OK"); } finally { IsBusy = false; GC.Collect(); }
        }
    }
}
