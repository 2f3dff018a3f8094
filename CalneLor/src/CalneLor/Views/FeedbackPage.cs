/*
 * Builds, in code, a feedback form with a title entry, a description editor, a save button and a
 * camera toolbar item. The camera item lets the user take or pick one photo, which is kept as a
 * base64 string in _Image. Save checks that both text fields are filled, then posts a complaint
 * record for the current client carrying the text and that string. It then sends the "LoadHome"
 * message, which is also what the back button does. The handlers share the page's fields and use
 * IsBusy to coordinate.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.IO;
using Xamarin.Forms;

namespace CalneLor.Views
{
    public class FeedbackPage : ContentPage
    {
        /// <summary>
        /// Copies the stream in 16 KB chunks until Read returns 0, so a 40 KB stream takes reads of
        /// 16, 16 and 8 KB, then a final read of 0.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Holds the base64 text of the last chosen photo, or stays empty when there is none, and a
        /// new photo replaces the old one.
        /// </summary>
        string _Image;
        protected override bool OnBackButtonPressed()
        {
            MessagingCenter.Send<ContentPage>(this, "LoadHome");
            // Returning true marks the back press as handled, so the platform does not pop the
            // page, and whatever receives "LoadHome" decides where to go.
            return true;
        }
        ToolbarItem bCamera;
        public FeedbackPage()
        {
            _Image = "";
            bCamera = new ToolbarItem() { Text = "", IconImageSource = "ic_camera", Order = ToolbarItemOrder.Primary };
            lblTitle = new Label { Text = App.lang == 1? "Feedback title *" : "عنوان الملاحظة *" };
            txtTitle = new Entry { Placeholder = App.lang == 1 ? "Title" : "العنوان" };
            lblDesc = new Label { Text = App.lang == 1 ? "Feedback description *" : "تفاصيل الملاحظة *" };
            txtDescription = new Editor { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Placeholder = App.lang == 1 ? "Description" : "التفاصيل" };
            btnSave = new Button() { Text = App.lang == 1 ? "Save" : "حفظ", VerticalOptions = LayoutOptions.EndAndExpand };
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            Title = App.lang == 1 ? "Feedback" : "التغذية الراجعة";
            ToolbarItems.Add(bCamera);
            bCamera.Clicked += BCamera_Clicked;

            var stkTitle = new StackLayout { Spacing = 0, Children = { lblTitle, txtTitle } };

            var stkDescription = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, Spacing = 0, Children = { lblDesc, txtDescription } };

            var stkFeedback = new StackLayout { Spacing = 15, Children = { stkTitle, stkDescription } };
            var frmFeedback = new Frame { VerticalOptions = LayoutOptions.FillAndExpand, Padding = 5, CornerRadius = 5, Content = stkFeedback };
            btnSave.Clicked += BtnSave_Clicked;

            Content = new StackLayout { Padding = 5, Spacing = 10, Children = { frmFeedback, btnSave } };
        }

        private async void BCamera_Clicked(object sender, EventArgs e)
        {
            // Stops a second tap from opening another sheet while a photo is still being taken or
            // picked.
            if (IsBusy) return;

            try
            {
                // The sheet returns the text of the tapped button, so the checks below must use
                // the same localized strings. Cancel or dismissing the sheet matches neither
                // branch, and nothing changes.
                string action = await DisplayActionSheet(App.lang == 1 ? "Choose Method" : "اختر", App.lang == 1 ? "Cancel" : "الغاء", null, App.lang == 1 ? "Camera" : "الكاميرا", App.lang == 1 ? "Gallary" : "الاستوديو");

                if (action == (App.lang == 1 ? "Camera" : "الكاميرا"))
                {
                    using (Acr.UserDialogs.UserDialogs.Instance.Loading())
                    {
                        // IsBusy is set only once a method is chosen and is reset in finally on
                        // every path, including the early returns below.
                        IsBusy = true;
                        if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                        {
                            await DisplayAlert("No Camera", ":( No camera avaialble.", "OK");
                            return;
                        }
                        var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            Directory = "Sample",
                            Name = "test.jpg"
                        });
                        // A null file means the user cancelled, so _Image keeps its previous
                        // value.
                        if (file == null)
                            return;
                        // The whole file is read into memory and base64 grows it by a third, so a
                        // 3 MB photo becomes a 4 MB string.
                        _Image = Convert.ToBase64String(File.ReadAllBytes(file.Path));
                    }
                }

                else if (action == (App.lang == 1 ? "Gallary" : "الاستوديو"))
                {
                    using (Acr.UserDialogs.UserDialogs.Instance.Loading())
                    {
                        IsBusy = true;
                        if (!CrossMedia.Current.IsPickPhotoSupported)
                        {
                            await DisplayAlert(App.lang == 1 ? "Photos Not Supported" : "الصور غير مدعومة", App.lang == 1 ? ":( Permission not granted to photos." : "الصلاحية معطلة", App.lang == 1 ? "OK" : "موافق");
                            return;
                        }
                        // PhotoSize.Medium asks the plugin to scale the picked photo down, while
                        // the camera branch sets no size.
                        var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                        {
                            PhotoSize = PhotoSize.Medium,
                        });
                        if (file == null)
                            return;
                        _Image = Convert.ToBase64String(File.ReadAllBytes(file.Path));
                    }
                }
            }
            catch (Exception v)
            {
                await DisplayAlert("OK", v.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Text that is only whitespace counts as empty here, as it does for the
                // description.
                if (string.IsNullOrWhiteSpace(txtTitle.Text) == true)
                {
                    await DisplayAlert("", App.lang == 1 ? "Enter title" : "ادخل العنوان", "OK");
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtDescription.Text) == true)
                {
                    await DisplayAlert("", App.lang == 1 ? "Enter Description" : "ادخل الوصف", "OK");
                    return;
                }
                using (Acr.UserDialogs.UserDialogs.Instance.Loading())
                {
                    // OrderID 0 means the feedback is not tied to an order, and Image is an empty
                    // string when no photo was chosen.
                    Complaint_Trans feedBack = new Complaint_Trans() { ClientID = App._Client.ClientID, ComplaintTitle = txtTitle.Text, ComplaintDesc = txtDescription.Text, OrderID = 0, Image = _Image };
                    // The returned value is ignored, and if the post throws, the catch shows the
                    // error without thanking the user or sending "LoadHome".
                    await Utils.PostAsync<long>(Constants.URL + "/ADD_Complaint_Trans", feedBack);
                }
                await DisplayAlert("", App.lang == 1 ? "Thank you for your feedback" : "شكرا لك لتقديم ملاحظاتك", "OK");
                // The form is not cleared here, so the entered text and _Image remain on this page
                // instance.
                MessagingCenter.Send<ContentPage>(this, "LoadHome");
            }
            catch (Exception exc)
            {
                await DisplayAlert("ERR", exc.Message, "OK");
            }
        }
        Label lblTitle, lblDesc;
        private Entry txtTitle;
        private Editor txtDescription;
        private Button btnSave;
    }
}
