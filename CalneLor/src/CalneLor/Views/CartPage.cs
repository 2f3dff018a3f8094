/*
 * Shows the shopping cart held in the shared list Utils.OderDObj, with each line's picture, name,
 * quantity stepper, price, extras and a delete button, plus a total and a checkout button. The
 * constructor builds every control once and picks either an empty-cart screen or the list layout,
 * depending on whether the cart has lines at that moment. OnAppearing rebinds the list and
 * recomputes the total each time the page is shown. The total is also recomputed when an Order_D
 * sends "CalcSum" and after each delete. Deleting a line also removes its entries from
 * Utils.OderDAObj. The page's IsBusy flag makes appearing and checkout ignore re-entry while one
 * is running.
 */
using CalneLor.Control;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace CalneLor.Views

{
    public class CartPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor but only placed on screen when the cart had lines at
        /// construction time; OnAppearing still sets its source either way.
        /// </summary>
        CollectionView lstView;
        Button btnCheckOut;
        /// <summary>
        /// Starts as "-- " plus the currency symbol and is replaced by the formatted sum once the
        /// page appears or a line changes.
        /// </summary>
        Label lblTotalAmount;
        /// <summary>
        /// Reused both inside the empty-cart stack and, after the last delete, as the page's entire
        /// content.
        /// </summary>
        Label lblNoItem;

        /// <summary>
        /// Re-reads the shared cart on every appearance, so lines added on other pages show here
        /// without rebuilding the page.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (IsBusy)
                return;
            try
            {
                IsBusy = true;
                lstView.ItemsSource = Utils.OderDObj;
                // The total is the plain sum of each line's ItemPrice, formatted by Utils.Price;
                // for example, lines of 3 and 4.5 pass 7.5.
                lblTotalAmount.Text = Utils.Price(Utils.OderDObj.Sum(r => r.ItemPrice));
            }
            catch (Exception ex)
            {
                await DisplayAlert("DALTENOR", ex.Message, "OK");
            }
            finally
            {
                GC.Collect();
                IsBusy = false;
            }
        }

        public CartPage()
        {
            // App.lang equal to 1 selects English text; any other value selects Arabic, and the
            // same test is used for every caption on the page.
            btnCheckOut = new Button { Text = App.lang == 1 ? "Checkout" : "اطلب" };

            lblTotalAmount = new Label { Text = "-- " + (App.lang == 1 ? App._Country.SymbolF : App._Country.SymbolL), HorizontalOptions = LayoutOptions.EndAndExpand, FontAttributes = FontAttributes.Bold };
            lblNoItem = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = App.lang == 1 ? "Looks like you haven't made your menu yet" : "يبدو أنك لم تعد قائمتك بعد",
                Padding = 20
            };

            On<iOS>().SetUseSafeArea(true);
            Title = App.lang == 1 ? "My Cart" : "سلة الطعام";

            // Any Order_D can post "CalcSum" to make this page recompute its total, for example
            // after a quantity change; the string argument is ignored.
            MessagingCenter.Subscribe<Order_D, string>(this, "CalcSum", (sender, arg) =>
            {
                lblTotalAmount.Text = Utils.Price(Utils.OderDObj.Sum(r => r.ItemPrice));
            });

            // Builds one visual row per cart line; the bindings resolve against an Order_D, which
            // the delete handler relies on when it casts the row's binding context.
            var dataTemplate = new DataTemplate(() =>
            {
                var img = new Image
                {
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 90,
                    WidthRequest = 90,
                    Margin = 0
                };

                img.SetBinding(Image.SourceProperty, "ImgSource");

                var lblItemName = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,

                };
                lblItemName.SetBinding(Label.TextProperty, "ItemName");

                var lblPrice = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                lblPrice.SetBinding(Label.TextProperty, "TtlPrice");

                var lblAdditionalName = new Label
                {
                    Padding = 2,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                lblAdditionalName.SetBinding(Label.TextProperty, "AdditionalName");

                // The extras line is hidden when its bound text is empty or whitespace, and shown
                // again when a reused row gets a dish with extras.
                lblAdditionalName.BindingContextChanged += (s, e) =>
                {
                    lblAdditionalName.IsVisible = !string.IsNullOrWhiteSpace(lblAdditionalName.Text);
                };

                var stepper = new CalneLor.Control.Stepper { HorizontalOptions = LayoutOptions.StartAndExpand };
                // Two-way, so changing the stepper writes the new quantity back into the bound
                // line object.
                stepper.SetBinding(CalneLor.Control.Stepper.TextProperty, "Qty", BindingMode.TwoWay);

                var frmStep = new Frame { Padding = 1, CornerRadius = 20, Content = stepper, IsClippedToBounds = false, HorizontalOptions = LayoutOptions.StartAndExpand, HasShadow = true };

                var btnDelete = new ImageButton
                {
                    HorizontalOptions = LayoutOptions.End,
                    Source = "ic_delete.png",
                    HeightRequest = 20,
                    WidthRequest = 20,
                    BackgroundColor = Color.Transparent
                };



                // Each row's handler captures this page, so it can change the page's total and
                // content directly.
                btnDelete.Clicked += async (s, e) =>
                {
                    // Ignores taps unless this page is the top of the navigation stack, so a tap
                    // that reaches it after navigating away does nothing.
                    if (this.Navigation.NavigationStack.LastOrDefault() != this) //fix issue of move to back without hiding clicked popup
                        return;
                    if (IsBusy)
                        return;
                    try
                    {
                        var det = btnDelete.BindingContext as Order_D;
                        if (det != null)
                        {
                            bool rslt = await DisplayAlert("", (App.lang == 1 ? "Delete item from Cart " : " الغاء المادة من السلة") +" "+det.ItemName + " ? ", "YES", "NO");
                            if (rslt)
                            {
                                // Makes up to four attempts at removal. A failing attempt is
                                // retried, and only the fourth failure is rethrown so the outer
                                // handler shows it. If the line is no longer in the list, IndexOf
                                // gives -1 and RemoveAt throws on every attempt. The loop of
                                // matching removals from OderDAObj runs before RemoveAt in each
                                // attempt.
                                for (int i = 0; i < 4; i++)
                                {
                                    try
                                    {
                                        int inx = Utils.OderDObj.IndexOf(det);
                                        // Iterates over a ToList copy because items are removed
                                        // from OderDAObj inside the loop; removing while iterating
                                        // the live collection would throw.
                                        foreach (var item in Utils.OderDAObj.ToList())
                                        {
                                            if (item.OrderDID == det.OrderDID)
                                                Utils.OderDAObj.Remove(item);
                                        }
                                        Utils.OderDObj.RemoveAt(inx);

                                        lblTotalAmount.Text = Utils.Price(Utils.OderDObj.Sum(r => r.ItemPrice));

                                        break;
                                    }
                                    catch (Exception ex)
                                    {
                                        if (i == 3)
                                            throw new Exception(ex.Message);
                                    }
                                }
                            }

                            // After the last line is gone, the whole page shows only the message
                            // label, without the list, total or checkout button.
                            if (Utils.OderDObj.Count() == 0)
                            {
                                Content = lblNoItem;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("ERR", ex.Message, "OK");
                    }
                    finally { IsBusy = false; }
                };

                var stDelete = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 5, Orientation = StackOrientation.Horizontal, Children = { frmStep, lblPrice, btnDelete } };

                var stName = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Children = { lblItemName, stDelete } };

                var frmimg = new Frame { IsClippedToBounds = true, Padding = 0, Margin = 2, CornerRadius = 5, Content = img };


                var stReg = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { frmimg, stName } };
                var stDetail = new StackLayout { Spacing = 3, Padding = 5, Children = { stReg, lblAdditionalName } };
                return new StackLayout { Padding = 0, Children = { stDetail } };
            });
            // Rows are not selectable; each row is changed only through its stepper and delete
            // button.
            lstView = new CollectionView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BindingContext = this,
                SelectionMode = SelectionMode.None,
                ItemTemplate = dataTemplate
            };

            StackLayout sumStack = new StackLayout
            {
                Padding = 15,
                Children =
                     {
                         new StackLayout
                         {
                             Orientation = StackOrientation.Horizontal,
                             Children = {new Label{Text=App.lang==1?"Total Amount":"المبلغ الاجمالي",HorizontalOptions=LayoutOptions.StartAndExpand,FontAttributes=FontAttributes.Bold}, lblTotalAmount }
                         }
                     }
            };

            btnCheckOut.Clicked += BtnCheckOut_Clicked;

            // This choice is made only here, so a cart that is empty when the page is built keeps
            // the empty screen even if lines are added later.
            if (Utils.OderDObj.Count() == 0)
            {
                StackLayout stlNoItem = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Padding = 5,
                    Spacing = 10,
                    Children =
                    {
                         new Image{WidthRequest=150,HeightRequest=150,Source = "ic_emptycart"},
                         lblNoItem
                    }
                };
                Content = stlNoItem;
            }
            else
            {
                StackLayout stl = new StackLayout
                {
                    Padding = 5,
                    Spacing = 10,
                    Children = { lstView, sumStack, btnCheckOut }
                };
                Content = stl;
            }
        }

        private async void BtnCheckOut_Clicked(object sender, EventArgs e)
        {
            if (IsBusy)
                return;
            try
            {
                IsBusy = true;

                // With no signed-in client, opens the login page modally inside its own navigation
                // bar; otherwise pushes the checkout page onto the current stack.
                if (App._Client == null)
                {
                    await Navigation.PushModalAsync(new NavigationPage(new NewLoginPage()));
                }
                else
                    await Navigation.PushAsync(new CheckOutPageCC());
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                // IsBusy is cleared after the navigation await finishes, so another tap is
                // accepted only once the pushed page has been shown.
                IsBusy = false;
                GC.Collect();
            }
        }
    }
}
