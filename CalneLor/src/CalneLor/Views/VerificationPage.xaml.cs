/*
 * Code-entry page built in code: the constructor lays out a PIN entry, Verify and Resend buttons
 * and a countdown label, then starts a one-second timer that counts down from two minutes and
 * enables Resend at zero. Verify posts the code with the id given to the constructor; on a result
 * of 1 it loads the client by App._phone and either opens RegisterPage or saves the client and
 * leaves for the main app. Resend asks the server for a new code. All three handlers share the
 * page's IsBusy flag, so a tap while another handler runs does nothing.
 */
using Acr.UserDialogs;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace CalneLor.Views
{
    public class VerificationPage : ContentPage
    {
        Label lblH;
        ImageButton imgBack;
        Image imgBottom;
        Entry txtPIN;
        Button BtnVerify;
        Button BtnResend;
        Label lblTimer;
        /// <summary>
        /// hour, mins and counter hold the remaining time, counter being seconds; only StartTimer's
        /// callbacks change them.
        /// </summary>
        int hour;
        int mins;
        int counter;
        int _VerificationID;
        /// <summary>
        /// Device.StartTimer repeats the callback every second until it returns false. Each tick
        /// queues a main-thread decrement that borrows like a clock: seconds below 0 wrap to 59 and
        /// take a minute, minutes below 0 wrap to 59 and take an hour. Starting from 00:02:00, the
        /// first tick shows 00:01:59.
        /// </summary>
        public void StartTimer()
        {
            Device.StartTimer(new TimeSpan(0, 0, 1), () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    counter--;
                    if (counter < 0)
                    {
                        counter = 59;
                        mins--;
                        if (mins < 0)
                        {
                            mins = 59;
                            hour--;
                            // A negative hour pins the display at 00:00:00 instead of wrapping
                            // further.
                            if (hour < 0)
                            {
                                hour = 00;
                                mins = 00;
                                counter = 0;
                            }
                        }
                    }
                    // The "00" format pads each part to two digits, so 1 minute 5 seconds shows
                    // 00:01:05.
                    lblTimer.Text = string.Format("{0:00}:{1:00}:{2:00}", hour, mins, counter);
                });
                // Once all three reach zero, Resend is enabled on the main thread and returning
                // false ends the timer.
                if (hour == 00 && mins == 00 && counter == 00)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BtnResend.IsEnabled = true;
                    });
                    return false;
                }
                return true;
            });
        }
        /// <summary>
        /// The verification id is sent back, as ClientID, with the code when verifying.
        /// </summary>
        public VerificationPage(int VerificationID)
        {
            // App.lang == 1 selects the English text throughout the page; any other value selects
            // the Arabic text.
            lblH = new Label()
            {
                Text = App.lang == 1 ? "Verification !" : "التحقق !",
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

            imgBack = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 30,
                WidthRequest = 30,
                Source = ImageSource.FromFile("ic_arrow_back.png"),
            };
            imgBottom = new Image()
            {
                Source = ImageSource.FromFile("img_logo.png"),
                HeightRequest = Utils.height * 0.25,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // MaxLength 5 matches the five-digit code and keeps any parsed value within int range.
            txtPIN = new Entry
            {
                Placeholder = "-   -   -   -   -",
                MaxLength = 5,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Numeric
               
            };
            BtnVerify = new Button()
            {
                Text = App.lang == 1 ? "Verify" : "تحقق",
            };
            // Resend starts disabled; only the countdown reaching zero enables it.
            BtnResend = new Button()
            {
                IsEnabled = false,
                Text = App.lang == 1 ? "Resend" : "اعادة ارسال",
            };
            lblTimer = new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
            };
            // Two minutes on the countdown; hour and counter start at their default 0.
            mins = 2;
            // With the navigation bar hidden, imgBack is the on-screen way back.
            NavigationPage.SetHasNavigationBar(this, false);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
            _VerificationID = VerificationID;
            imgBack.Clicked += ImgBack_Clicked;

            // The timer starts before Content is assigned, which works because lblTimer and
            // BtnResend already exist and the first tick fires only after one second.
            StartTimer();
            BtnVerify.Clicked += BtnVerify_Clicked;
            BtnResend.Clicked += BtnResend_Clicked;
            Content = new StackLayout
            {
                Children = {
                            new StackLayout
                            {
                                Padding = new Thickness(20, 20, 20, 20),
                                Spacing = 15,
                                Children =
                                {
                                    imgBack,
                                    lblH,
                                    new StackLayout
                    {
                        Children = {
                        new Label{
                            Text = App.lang==1?"Verification":"التحقق",
                                HorizontalOptions=LayoutOptions.Center,
                                VerticalTextAlignment=TextAlignment.Center,
                                VerticalOptions=LayoutOptions.Center,
                                TextColor=Color.Black
                        },
                        new Label{
                            Text = App.lang==1?"Code Was Sent To your Mobile":"تم ارسال رمز التحقق الى هاتفك",
                            HorizontalOptions=LayoutOptions.Center,
                                VerticalTextAlignment=TextAlignment.Center,
                                VerticalOptions=LayoutOptions.Center,
                                TextColor=Color.Black
                        },
                        txtPIN,
                        new Label{
                            Text =  App.lang==1?"Enter 5-Digits Code":"ادخل رمز التحقق المكون من 5 خانات",
                            HorizontalOptions=LayoutOptions.Center,
                                VerticalTextAlignment=TextAlignment.Center,
                                VerticalOptions=LayoutOptions.Center,
                        }
                    },
                    Spacing = 3
                    },

                        new StackLayout
                        {
                            VerticalOptions= LayoutOptions.EndAndExpand,
                            Spacing = 15,
                            Padding = 10,
                            Children ={
                            BtnVerify,
                            lblTimer,
                            BtnResend
                           }
                        }
                                }
                            },
                            imgBottom
                    }
            };

        }

        private async void BtnResend_Clicked(object sender, EventArgs e)
        {
            // IsBusy is shared with the Verify and back handlers, so a resend tap while either
            // runs is ignored.
            if (IsBusy)
            {
                return;
            }
            else
            {
                try
                {
                    IsBusy = true;
                    // The loading overlay is disposed when the using block ends, before the
                    // confirmation alert; the returned int is not inspected, so only an exception
                    // counts as failure.
                    using (UserDialogs.Instance.Loading())
                    {
                        // App._phone and App._Country are read, not set, here, so they must
                        // already be filled; a null App._Country throws, and the catch shows it.
                        var newPINRequest = new Client_Verification()
                        {
                            Mobile = App._phone,
                            CountryID = App._Country.CountryID
                        };
                        await Utils.PostAsync<int>(Constants.URL + "/Add_Client_Verification", newPINRequest, "", "");
                    }
                    await DisplayAlert(" ", App.lang == 1 ? "Verification code sent to your mobile" : "تم اعادة ارسال رمز التفعيل الى هاتفك", "OK");
                }
                catch (Exception er)
                {
                    // A failure is shown and no success message; finally still clears IsBusy.
                    await DisplayAlert("ERR", er.Message, "OK");
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }
        private async void ImgBack_Clicked(object sender, EventArgs e)
        {
            if (IsBusy)
            {
                return;
            }
            else
            {
                try
                {
                    IsBusy = true;
                    await Navigation.PopAsync();
                }
                catch (Exception err)
                {
                    await DisplayAlert("ERR", err.Message, "OK");
                }
                finally
                {
                    IsBusy = false;
                    // Requests a full garbage collection after leaving the page; being in finally,
                    // it also runs after an error.
                    GC.Collect();
                }
            }
        }
        private async void BtnVerify_Clicked(object sender, EventArgs e)
        {
            if (IsBusy)
            {
                return;
            }
            else
            {
                try
                {
                    IsBusy = true;

                    // Empty or whitespace input returns before any request; that return still
                    // passes through finally, which clears IsBusy.
                    if (string.IsNullOrWhiteSpace(txtPIN.Text))
                    {
                        await DisplayAlert("Sample Diner", App.lang==1?"Enter Verification Code":"ادخل رمز التحقق", "OK");
                        return;
                    }
                    using (var dlg = UserDialogs.Instance.Loading())
                    {
                        // The code goes as an integer, so leading zeros are dropped, e.g. "01234"
                        // is sent as 1234; text that is not an integer makes Convert.ToInt32
                        // throw, and the catch shows its message.
                        var requestPin = new Client_Verification()
                        {
                            ClientID = _VerificationID,
                            VerficationCode = Convert.ToInt32(txtPIN.Text)
                        };

                        int r = await Utils.PostAsync<int>(Constants.URL + "/Update_Client_Verification", requestPin, "", "");
                        // Only a result of 1 counts as a match; any other value is treated as a
                        // wrong code.
                        if (r == 1)
                        {
                            // The lookup URL ends in /Get_Client_Info/{App._phone}/0.
                            Client_Info c = await Utils.GetAsync<Client_Info>(string.Format(Constants.URL + "/Get_Client_Info/{0}/{1}", App._phone, 0)
                                                         , "");
                            if (c == null)
                            {
                                await Navigation.PushAsync(new RegisterPage());
                            }
                            else
                            {
                                // The client is kept as App._Client and as JSON under the
                                // "ClientInfo" property, and the country id goes into Preferences;
                                // SavePropertiesAsync writes the properties to storage so they
                                // survive a restart.
                                App._Client = c;
                                var _serializedObject = Newtonsoft.Json.JsonConvert.SerializeObject(c, Utils._serializerSettings);
                                Application.Current.Properties["ClientInfo"] = _serializedObject;
                                Preferences.Set("CountryID", App._Country.CountryID);
                                await Application.Current.SavePropertiesAsync();
                                // When a modal page is open, popping the top one returns to
                                // whatever opened it; otherwise MainPage replaces the app root,
                                // dropping this navigation stack.
                                if (Navigation.ModalStack.Count > 0)
                                {
                                    await Navigation.PopModalAsync();
                                }
                                else
                                {
                                    App.Current.MainPage = new MainPage();
                                }
                            }
                        }
                        else
                        {
                            // Hidden by hand because the using block would dispose the overlay
                            // only after the awaited alert closes.
                            dlg.Hide();
                           await DisplayAlert("", App.lang == 1 ? "Wrong Verfication Code" : "رمز التحقق خاطئ", "OK");
                        }
                    }

                }
                catch (Exception err)
                {
                    await DisplayAlert("ERR", err.Message, "OK");
                }
                finally
                {
                    // Runs on every exit path, including the empty-code return and navigation, so
                    // the page accepts taps again.
                    IsBusy = false;
                    GC.Collect();
                }
            }
        }
    }
}
