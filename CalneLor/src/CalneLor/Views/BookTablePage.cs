/*
 * Shows a table-booking form for a branch and submits the booking to the server. The constructor
 * builds every control in English or Arabic, lays them out in two frames above a Book button, and
 * wires the handlers. OnAppearing fetches the branches of the current country into the branch
 * picker. Choosing a branch fills the location and opening-hours labels. The plus and minus
 * buttons change the people count, and Book checks the chosen date and time, posts a Booking_Info
 * and then sends a "LoadHome" message. The IsBusy flag makes a handler return early while another
 * operation has set it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using DateTime = System.DateTime;
using TimePicker = Xamarin.Forms.TimePicker;

namespace CalneLor.Views
{
    public class BookTablePage : ContentPage
    {
        /// <summary>
        /// These two buttons change the people count shown by lblPeople; their handlers are wired
        /// in the constructor.
        /// </summary>
        ImageButton MinusBtn;
        ImageButton PlusBtn;

        /// <summary>
        /// Holds the Branch objects loaded in OnAppearing. Its selection drives the location and
        /// hours labels and is read by BtnBook_Clicked.
        /// </summary>
        private Picker PkBranch;
        private Label lblSmokingArea;
        private CheckBox swSmokingArea;
        private Label lblOpenTime;
        private Label lblLocationBranch;
        private Label lblHowNMany;
        private Label lblDiningTime;
        private Label lblPickerDate;
        private TimePicker TimePicker;
        private DatePicker DatePicker;
        private Button btnBook;
        /// <summary>
        /// Keeps the people count twice: ClassId is read by the plus and minus handlers, and Text
        /// is read when booking. Both are always written together, so they stay equal.
        /// </summary>
        private Label lblPeople;
        private Entry txtNote;
        /// <summary>
        /// Returning true stops the default back navigation. Instead, a "LoadHome" message is sent
        /// with this page as sender, and navigation is left to whatever subscribes to it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            MessagingCenter.Send<ContentPage>(this, "LoadHome");
            return true;
        }

        /// <summary>
        /// Runs each time the page is shown, so the branch list is fetched again and the picker's
        /// ItemsSource is replaced. Replacing it clears the selection, and the selection handler
        /// then blanks the labels.
        /// </summary>
        protected override async void OnAppearing()
        {
            // Skips a new load while one is still in flight or another handler has set IsBusy.
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                base.OnAppearing();
                // The URL is Constants.URL plus the CountryID of App._Country. The result is typed
                // as a list of Branch.
                List<Branch> br = await Utils.GetAsync<List<Branch>>($"{Constants.URL}/Get_BranchByCountry/{ App._Country.CountryID}", "");
                PkBranch.ItemsSource = br;
            }
            catch (Exception ex)
            {
                // A failed fetch shows only the exception message, and the picker keeps whatever
                // items it had before.
                await DisplayAlert("ERR", ex.Message, "OK");
            }
            finally
            {
                // Resetting IsBusy in finally means a failed load does not block later loads or
                // button presses.
                IsBusy = false;
                System.GC.Collect();
            }
        }

        /// <summary>
        /// When App.lang is 1 every text is in English, and any other value gives the Arabic text.
        /// The language is fixed when the page is built. No data is loaded here; the branches
        /// arrive in OnAppearing.
        /// </summary>
        public BookTablePage()
        {
            MinusBtn = new ImageButton() { BackgroundColor = Color.Transparent, Source = ImageSource.FromFile("ic_minus.png"), Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, WidthRequest = 35, HeightRequest = 35 };
            PlusBtn = new ImageButton() { BackgroundColor = Color.Transparent, Source = ImageSource.FromFile("ic_plus.png"), Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, WidthRequest = 35, HeightRequest = 35 };
            // ItemDisplayBinding decides which Branch property the picker shows, BranchNameF for
            // English and BranchNameL otherwise.
            PkBranch = new Picker
            {
                Title = App.lang == 1 ? "Select Branch" : "اختر الفرع",
                ItemDisplayBinding = new Binding(App.lang == 1 ? "BranchNameF" : "BranchNameL")
            };

            lblSmokingArea = new Label
            {
                Text = App.lang == 1 ? "Smoking Area" : "منطقة تدخين",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            swSmokingArea = new CheckBox()
            {
                HorizontalOptions = LayoutOptions.Start,

            };

            lblOpenTime = new Label
            {
                Text = "                 ",
            };
            lblLocationBranch = new Label { };
            lblHowNMany = new Label() { Text = App.lang == 1 ? "How Many People ?" : "عدد الاشخاص المدعوين ؟" };

            lblDiningTime = new Label() { Text = App.lang == 1 ? "Dining Time" : "وقت الحجز" };

            lblPickerDate = new Label() { Text = App.lang == 1 ? "Pick a Date" : "تاريخ الحجز" };

            TimePicker = new TimePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            DatePicker = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            btnBook = new Button
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.FromHex("#7A1219"),
                TextColor = Color.White,
                Text = App.lang == 1 ? "Book" : "حجز",
                Margin = 10,
            };

            // The count starts at 1 in both Text and ClassId, which is also the lowest value the
            // minus button allows.
            lblPeople = new Label() { Text = "1", HorizontalOptions = LayoutOptions.Start, ClassId = "1" };

            txtNote = new Entry { MaxLength = 200, Placeholder = App.lang == 1 ? "Notes ..." : "ملاحظات ..." };


            // Keeps the content inside the iOS safe area so it is not drawn under the status bar
            // or screen cut-outs.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
            Title = App.lang == 1 ? "Book a table" : "حجز طاولة";


            // The branch section stacks the picker above a row with a location icon and
            // lblLocationBranch.
            var Branch_Stack = new StackLayout
            {
                Spacing = 10,
                Children = {
                        PkBranch,
                        new StackLayout{Orientation=StackOrientation.Horizontal, Children={ new Image{Source="ic_Location.png", WidthRequest=20, HeightRequest=20},lblLocationBranch} },
                }
            };
            var CountBtn_Stack = new StackLayout { HorizontalOptions = LayoutOptions.EndAndExpand, Orientation = StackOrientation.Horizontal, Spacing = 10, Children = { MinusBtn, PlusBtn } };
            var Counter_Stack = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { lblPeople, new Label() { Text = App.lang == 1 ? "People" : "اشخاص", Padding = 1 }, CountBtn_Stack } };
            var pktime_Stack = new StackLayout() { Children = { TimePicker, new Image() { Source = "ic_clock.png", WidthRequest = 20, HeightRequest = 20, HorizontalOptions = LayoutOptions.End } } };
            var pkdate_Stack = new StackLayout() { Children = { DatePicker, new Image() { Source = "ic_clock.png", WidthRequest = 20, HeightRequest = 20, HorizontalOptions = LayoutOptions.End } } };
            var Smoking_Stack = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { swSmokingArea, lblSmokingArea } };

            // The first frame shows the branch picker, a thin separator, and the opening hours
            // next to a clock icon.
            var frmBranch = new Frame() { Padding = 5, Margin = 5 };
            frmBranch.Content = new StackLayout
            {
                Children =
                        {
                            Branch_Stack,
                            new BoxView { HorizontalOptions=LayoutOptions.FillAndExpand,HeightRequest=1,BackgroundColor=Color.LightGray,Margin=new Thickness(10,0,10,0) },
                            new StackLayout{Orientation=StackOrientation.Horizontal, Children={ new Image{Source="ic_clock.png", WidthRequest=20, HeightRequest=20},lblOpenTime} }
                        }
            };

            // The second frame stacks the people counter, time, date, smoking checkbox and note,
            // with one-pixel grey lines between them.
            var frmBooking = new Frame() { Padding = 5, Margin = 5 };
            frmBooking.Content = new StackLayout
            {
                Children = {
                                    lblHowNMany,
                                   Counter_Stack,
                                                       new BoxView { HorizontalOptions=LayoutOptions.FillAndExpand,HeightRequest=1,BackgroundColor=Color.LightGray,Margin=new Thickness(10,0,10,0) },
                                                       lblDiningTime,
                                                       pktime_Stack,
                                                       new BoxView { HorizontalOptions=LayoutOptions.FillAndExpand,HeightRequest=1,BackgroundColor=Color.LightGray ,Margin=new Thickness(10,0,10,0) },
                                                       lblPickerDate,
                                                       pkdate_Stack,
                                                       new BoxView { HorizontalOptions=LayoutOptions.FillAndExpand,HeightRequest=1,BackgroundColor=Color.LightGray ,Margin=new Thickness(10,0,10,0) },
                                                       Smoking_Stack,
                                                       new BoxView { HorizontalOptions=LayoutOptions.FillAndExpand,HeightRequest=1,BackgroundColor=Color.LightGray  ,Margin=new Thickness(10,0,10,0)},
                                                       txtNote
                                }
            };





            // Handlers are attached only after every control they touch has been created.
            PlusBtn.Clicked += PlusBtn_Clicked;
            MinusBtn.Clicked += MinusBtn_Clicked;

            btnBook.Clicked += BtnBook_Clicked;

            // Shows the chosen branch's name and its hours formatted as "hh:mm tt". For example, a
            // branch open 12:00 to 23:00 shows "12:00 PM To 11:00 PM" in English under an AM/PM
            // culture.
            PkBranch.SelectedIndexChanged += (sender, e) =>
            {
                // Any exception here is caught with no action, so the labels keep their previous
                // text.
                try
                {

                    // With no selection (the list was replaced) the labels are cleared.
                    var br = (PkBranch?.SelectedItem as Branch);
                    if (br == null) { lblLocationBranch.Text = lblOpenTime.Text = ""; return; }

                    lblLocationBranch.Text = App.lang == 1 ? br.BranchNameF : br.BranchNameL;
                    lblOpenTime.Text = $"{br.FromOpenHour.ToString("hh:mm tt")} {(App.lang == 1 ? "To" : "الى")} {br.ToOpenHour.ToString("hh:mm tt")}";
                }
                catch (Exception ex)
                {
                }
            };

            // The scroll view lets both frames and the button be reached on short screens.
            var svmain = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                        {
                            frmBranch,
                            frmBooking,
                            btnBook,
                        }
                }

            };
            Content = svmain;


        }

        /// <summary>
        /// Decrements only while the count is above 1, so it never drops below 1. For example, 3
        /// becomes 2, while 1 stays 1.
        /// </summary>
        private async void MinusBtn_Clicked(object sender, EventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                // Parses ClassId, not Text; both hold the same number.
                var cnt = Convert.ToInt32(lblPeople.ClassId);
                if (cnt > 1)
                {
                    cnt--;
                    string s = Convert.ToString(cnt);
                    lblPeople.ClassId = s;
                    lblPeople.Text = s;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("DALTENOR", ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
                System.GC.Collect();
            }
        }

        /// <summary>
        /// Increments with no upper limit; for example, "4" becomes "5".
        /// </summary>
        private async void PlusBtn_Clicked(object sender, EventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                string s = Convert.ToString(Convert.ToInt32(lblPeople.ClassId) + 1);
                lblPeople.ClassId = s;
                lblPeople.Text = s;
            }
            catch (Exception ex)
            {
                await DisplayAlert("DALTENOR", ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
                System.GC.Collect();
            }
        }

        /// <summary>
        /// Steps run in order: require a branch, check the date and time, fill the booking, post
        /// it, show two alerts, then go home. Returning early at any check sends nothing.
        /// </summary>
        private async void BtnBook_Clicked(object sender, EventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                // SelectedIndex is -1 when nothing is chosen, including right after OnAppearing
                // replaces the list.
                if (PkBranch.SelectedIndex == -1)
                {
                    await DisplayAlert("Cedar Grill House"
                        , App.lang == 1 ? "Select Branch" : "اختر الفرع"
                        , "OK");
                    return;
                }

                var BR = (PkBranch.SelectedItem as Branch);

                var Book = new Booking_Info();
                // Bookings are accepted from opening time up to 30 minutes before closing, with
                // the end excluded, and never in the past. For a branch open 12:00 to 23:00, 22:29
                // is accepted, while 22:30 and 11:59 are refused; a branch closing after midnight,
                // 18:00 to 02:00, takes 18:00 to 01:29. BookingDate is set first, but nothing is
                // sent when the check fails.
                Book.BookingDate = DatePicker.Date.Date.Add(TimePicker.Time);
                // AddMinutes works on the full DateTime, so a closing time of 00:15 wraps to
                // 23:45. With 18:00 opening, that gives the plain range 18:00 to 23:44.
                TimeSpan open = BR.FromOpenHour.TimeOfDay, last = BR.ToOpenHour.AddMinutes(-30).TimeOfDay;
                // Outside opening hours?
                if (!(open <= last ? TimePicker.Time >= open && TimePicker.Time < last : TimePicker.Time >= open || TimePicker.Time < last) || Book.BookingDate < DateTime.Now)
                {
                    await DisplayAlert("Cedar Grill House"
                                      , App.lang == 1 ? "Enter Valid date and time" : "ادخل تاريخ ووقت صحيحين"
                                      , "OK");
                    return;
                }

                // The remaining fields are filled only after validation passes.
                Book.BranchID = BR.BranchID;
                // Requires App._Client to be set; if it is null, the exception is caught and its
                // message is shown.
                Book.ClientID = App._Client.ClientID;

                Book.IsSmoking = swSmokingArea.IsChecked;

                // Reads Text, which always equals ClassId.
                Book.SeatCount = Convert.ToInt32(lblPeople.Text);

                // The note is stored in TransUserName, and a blank or whitespace-only note becomes
                // an empty string.
                Book.TransUserName = string.IsNullOrWhiteSpace(txtNote.Text) ? "" : txtNote.Text;

                // The returned long is discarded. If the post throws, the catch shows the message
                // and the success alerts and navigation are skipped.
                await Utils.PostAsync<long>(Constants.URL + "/ADD_Booking_Info", Book, "", "");


                await DisplayAlert("Cedar Grill House"
                        , App.lang == 1 ? "Kindly note that bookin will be canceled after half an hour in case of delay" : "يرجى العلم بانه يتم الغاء الحجز بعد نصف ساعة بحالة التاخر"
                        , "OK");



                await DisplayAlert("Cedar Grill House"
                        , App.lang == 1 ? "Operation Complete" : "تمت العملية بنجاح"
                        , "OK");

                // Sent only after both alerts are dismissed, the same way the back button sends
                // it.
                MessagingCenter.Send<ContentPage>(this, "LoadHome");
            }
            catch (Exception ex)
            {
                // Any failure during validation or posting is shown with the exception message.
                await DisplayAlert("DALTENOR", ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
                System.GC.Collect();
            }
        }


        /// <summary>
        /// Sets the same two labels as the lambda wired in the constructor but has no null check. A
        /// missing selection throws on br, and the exception is caught with no action.
        /// </summary>
        private void PkBranch_SelectionChanged(object sender, EventArgs e)
        {
            try
            {

                var br = (PkBranch?.SelectedItem as Branch);

                lblLocationBranch.Text = App.lang == 1 ? br.BranchNameF : br.BranchNameL;
                lblOpenTime.Text = br.FromOpenHour.ToString("hh:mm tt") + " " + (App.lang == 1 ? "To" : "الى") + " " + br.ToOpenHour.ToString("hh:mm tt");

            }
            catch (Exception ex)
            {
            }
        }
    }
}
