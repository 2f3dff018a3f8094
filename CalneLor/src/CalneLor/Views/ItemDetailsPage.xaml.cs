/*
 * Shows one menu item with its price, description and option groups, lets the user pick options
 * and a quantity, and writes the result into the shared cart lists in Utils. The constructor fills
 * the fixed fields, takes Qty from any cart line with the same ItemID, and starts LoadData.
 * LoadData fetches the item's class properties and builds one collapsible block per group: radio
 * buttons for mandatory groups, check boxes for the rest. Every selection handler marks the
 * matching Properties_DID entry in _ObjClassH and calls CalcItemPrice, which adds the checked
 * extras to the base price. AddToCart_Tapped reads the same _ObjClassH state to check mandatory
 * groups and build the Order_D line and its Order_D_Additional rows.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Collections.ObjectModel;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
namespace CalneLor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemDetailsPage : ContentPage
    {
        int _Qty;
        /// <summary>
        /// Set by the constructor and by the two-way stepper binding. Each set refreshes the bound
        /// view and recomputes the labels. The constructor sets it before LoadData has filled
        /// _ObjClassH, so the first recalculation shows only the base price times Qty.
        /// </summary>
        public int Qty
        {
            get
            {
                return _Qty;
            }
            set
            {
                _Qty = value;
                OnPropertyChanged("Qty");
                CalcItemPrice();
            }

        }
        /// <summary>
        /// lstH holds the option groups and lstD the options; an option belongs to the group with
        /// the same Properties_HID. Any exception, whether from the request or from building the
        /// controls, is shown in an alert, leaving any groups built so far on screen.
        /// </summary>
        async Task LoadData()
        {
            try
            {
                using (UserDialogs.Instance.Loading())
                {
                    _ObjClass = await Utils.GetAsync<Class_Properties>(string.Format(Constants.URL + "/Get_Class_Properties/{0}", _obj.ClassID), "");
                    _ObjClassH.Clear();
                    // The extras frame is shown only when the class has at least one group.
                    frdditional.IsVisible = _ObjClass.lstH.Count > 0;
                    foreach (var item in _ObjClass.lstH)
                    {
                        // Awaits a short delay before each group, so the method returns to its
                        // caller between groups while the loading dialog stays up.
                        await Task.Delay(1);

                        StackLayout stkItem = new StackLayout { Padding = 3 };
                        StackLayout stkHeader = new StackLayout { Orientation = StackOrientation.Horizontal };
                        StackLayout stkD = new StackLayout();
                        Label lbl = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold, Text = App.lang == 1 ? item.Properties_DescF : item.Properties_DescL };
                        ImageButton btnHide = new ImageButton { Source = ImageSource.FromFile("ic_hide.png") };
                        btnHide.WidthRequest = 30;
                        btnHide.HeightRequest = 30;
                        btnHide.BackgroundColor = Color.Transparent;
                        btnHide.HorizontalOptions = LayoutOptions.EndAndExpand;
                        // Collapses or expands this group's option list. The icon sits at 0
                        // degrees when the list is open and at 90 when it is closed.
                        btnHide.Clicked += async (s, e) =>
                        {
                            stkD.IsVisible = !stkD.IsVisible;
                            if (stkD.IsVisible)
                            {
                                await btnHide.RotateTo(0, 100, Easing.BounceIn);
                            }
                            else
                            {
                                await btnHide.RotateTo(90, 100, Easing.BounceIn);
                            }
                        };

                        stkHeader.Children.Add(lbl);
                        stkHeader.Children.Add(btnHide);

                        // One Properties collection per group holds the header data and its
                        // options. It is added to _ObjClassH in the same order as its block in
                        // stkAdditional.
                        Properties group = new Properties();
                        group.Properties_DescF = item.Properties_DescF;
                        group.Properties_DescL = item.Properties_DescL;
                        group.Properties_HID = item.Properties_HID;
                        group.Mandatory = item.Mandatory;
                        foreach (var p in _ObjClass.lstD.Where(t => t.Properties_HID == group.Properties_HID))
                        {
                            // Each option gets both a radio button and a check box, and only the
                            // one matching Mandatory is shown. The radio GroupName is the group's
                            // HID, so radios in one group exclude each other. ClassId on both
                            // carries the option's DID, which is how the handlers find the option
                            // in _ObjClassH.
                            RadioButton rd = new RadioButton { VerticalOptions = LayoutOptions.Center };
                            CheckBox chk = new CheckBox { VerticalOptions = LayoutOptions.Center };
                            rd.GroupName = group.Properties_HID.ToString();
                            rd.ClassId = p.Properties_DID.ToString();
                            chk.ClassId = p.Properties_DID.ToString();
                            // Empty for a zero extra price. For example, 1.5 with the symbol for
                            // the current language gives "(+1.5 symbol)".
                            Label lblPrice = new Label { VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, Text = p.Additional_Price == 0 ? "" : string.Format("(+{0} {1})", p.Additional_Price, App.lang == 1 ? App._Country.SymbolF : App._Country.SymbolL), HorizontalOptions = LayoutOptions.EndAndExpand, FontSize = 12, TextColor = Color.DimGray };

                            if (group.Mandatory)
                            {
                                chk.IsVisible = false;
                                rd.IsVisible = true;
                            }
                            else
                            {
                                chk.IsVisible = true;
                                rd.IsVisible = false;
                            }

                            Label lblName = new Label { VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, Text = App.lang == 1 ? p.PropertiesD_DescF : p.PropertiesD_DescL, FontSize = 12 };


                            StackLayout stkp = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 3 };
                            stkp.Children.Add(rd);
                            stkp.Children.Add(chk);
                            stkp.Children.Add(lblName);
                            stkp.Children.Add(lblPrice);
                            stkD.Children.Add(stkp);

                            // Tapping anywhere on the row selects the radio, which can't be
                            // cleared this way, or toggles the check box.
                            var tp = new TapGestureRecognizer();
                            tp.Tapped += (s, e) =>
                            {
                                if (rd.IsVisible)
                                {
                                    rd.IsChecked = true;
                                }
                                else
                                {
                                    if (chk.IsVisible)
                                    {
                                        chk.IsChecked = (!chk.IsChecked);
                                    }
                                }
                            };
                            stkp.GestureRecognizers.Add(tp);
                            // Runs when this radio is set and when it is cleared by another radio
                            // in its group. Both cases update the option's flags and the price.
                            // Only the set case toggles the list, so picking a choice in an open
                            // list collapses it. The group is in _ObjClassH by the time the user
                            // can tap.
                            rd.CheckedChanged += async (s, e) =>
                            {
                                for (int i = 0; i <= _ObjClassH.Count() - 1; i++)
                                {
                                    foreach (var x in _ObjClassH.ElementAt(i))
                                    {
                                        if (x.Properties_DID.ToString() == rd.ClassId)
                                        {
                                            if (e.Value)
                                            {
                                                stkD.IsVisible = !stkD.IsVisible;
                                                if (stkD.IsVisible)
                                                {
                                                    await btnHide.RotateTo(0, 100, Easing.BounceIn);
                                                }
                                                else
                                                {
                                                    await btnHide.RotateTo(90, 100, Easing.BounceIn);
                                                }
                                            }
                                            // Both flags are set, because CalcItemPrice and
                                            // AddToCart_Tapped count an option when either one is
                                            // true.
                                            _ObjClassH.ElementAt(i).ElementAt(_ObjClassH.ElementAt(i).IndexOf(x)).IsCheckedR = e.Value;
                                            _ObjClassH.ElementAt(i).ElementAt(_ObjClassH.ElementAt(i).IndexOf(x)).IsChecked = e.Value;
                                            CalcItemPrice();
                                            return;

                                        }
                                    }
                                }

                            };
                            chk.CheckedChanged += _Additional_CheckedChanged;

                            p.IsVisible = true;
                            group.Add(p);
                        }

                        stkItem.Children.Add(stkHeader);
                        stkItem.Children.Add(stkD);
                        stkAdditional.Children.Add(stkItem);
                        _ObjClassH.Add(group);
                    }
                }

            }
            catch (Exception ax)
            {
                await DisplayAlert("DALTENOR", ax.Message, "OK");
            };
        }
        /// <summary>
        /// Unit price is the sum of the checked options' Additional_Price plus the item's base
        /// price. For example, a base of 5.000 with extras of 1.000 and 0.500 and Qty 2 shows 6.500
        /// as the item price and 13.000 as the total. The Where filter uses the group's own HID,
        /// and options were only added to a group under that HID, so it keeps every option.
        /// Exceptions are swallowed, so the labels keep their previous text.
        /// </summary>
        private void CalcItemPrice()
        {
            try
            {
                var tot = decimal.Zero;
                foreach (var p in _ObjClassH)
                {
                    var ID = p.Properties_HID;
                    for (int index = 0; index < p.Where(t => t.Properties_HID == ID).Count(); ++index)
                    {
                        if (p.Where(t => t.Properties_HID == ID).ElementAt(index).IsChecked || p.Where(t => t.Properties_HID == ID).ElementAt(index).IsCheckedR)
                        { tot = tot + p.Where(t => t.Properties_HID == ID).ElementAt(index).Additional_Price; }

                    }
                }
                tot += _obj.ItemPrice;
                txtTotalItemCount.Text = string.Format(CalneLor.Resources.AppResources.Items, Qty);
                txtTotalItemPrice.Text = Utils.Price(Qty * tot);
                lblItemPrice.Text = Utils.Price(tot);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// The selection state shared by the radio and check box handlers, CalcItemPrice and
        /// AddToCart_Tapped.
        /// </summary>
        ObservableCollection<Properties> _ObjClassH = new ObservableCollection<Properties>();
        long OptionID = -1;
        string OptionName = "";
        /// <summary>
        /// The item passed to the constructor. It supplies ClassID, ItemID, the prices and the
        /// names.
        /// </summary>
        Item_Info _obj = null;
        Class_Properties _ObjClass = null;
        /// <summary>
        /// InitializeComponent has to run first, since the code after it sets the named controls
        /// and the Qty setter writes the total labels.
        /// </summary>
        public ItemDetailsPage(Item_Info i)
        {
            _obj = i;
            InitializeComponent();
            imgItem.Source = i.ImgSource;
            lblItemName.Text = i.BindItemName;
            Title = i.BindItemName;
            stpQty.BindingContext = this;
            // The stepper text is bound to Qty with this page as its binding context, so stepper
            // changes go through the Qty setter and recalculate the price.
            stpQty.SetBinding(Control.Stepper.TextProperty, "Qty", BindingMode.TwoWay);
            lblItemPrice.Text = Utils.Price(i.ItemPrice);
            // The old price is shown only when it is higher than the current price.
            lblOldPrice.IsVisible = _obj.ItemOldPrice > _obj.ItemPrice;
            lblOldPrice.Text = Utils.Price(_obj.ItemOldPrice);
            lblDescription.Text = i.BindDescription;
            // FirstOrDefault gives null when the item is not in the cart, and IndexOf then gives
            // -1, so Qty starts at 1. Otherwise it starts from the cart line's quantity.
            int index = Utils.OderDObj.IndexOf(Utils.OderDObj.Where(t => t.ItemID == i.ItemID)
                              .FirstOrDefault());
            if (index == -1)
            {
                Qty = 1;
            }
            else
            {
                Qty = Utils.OderDObj.ElementAt(index).Qty;
            }
            // Executing the command starts LoadData without awaiting it, so the constructor
            // returns while the data is still loading.
            Command cmd = new Command(async () => { await LoadData(); });
            cmd.Execute(null);
        }

        /// <summary>
        /// Checks that every mandatory group has a radio selection, then puts an Order_D line
        /// and one Order_D_Additional per checked option in the shared cart lists, and closes the
        /// page.
        /// </summary>
        private async void AddToCart_Tapped(object sender, EventArgs e)
        {
            if (IsBusy)
            {
                return;
            }
            try
            {
                using (var dlg = UserDialogs.Instance.Loading())
                {
                    // A mandatory group with no radio selected hides the loading dialog, shows a
                    // prompt in the current language and returns before the cart is touched. The
                    // check runs inside the per-option loop, so a group with no options is never
                    // checked.
                    foreach (var ox in _ObjClassH)
                    {
                        var ID = ox.Properties_HID;
                        for (int index = 0; index < ox.Where(t => t.Properties_HID == ID).Count(); ++index)
                        {

                            if (ox.Mandatory)
                            {
                                if (ox.Where(t => t.Properties_HID == ID).Where(t => t.IsCheckedR).Count() == 0)
                                {
                                    dlg.Hide();
                                    await DisplayAlert("", App.lang == 1 ? "Select one Of " + ox.Properties_DescF : 
                                        "اختر واحد من " + ox.Properties_DescL, "OK");
                                    return;
                                }
                            }
                        }

                    }


                    Order_D obj = new Order_D();
                    // A new line id is taken from App.OrderDID even when this line will replace an
                    // existing one.
                    App.OrderDID++;
                    obj.OrderDID = App.OrderDID;
                    decimal tot = new decimal();
                    string additionalD = "";
                    // Each selected option becomes an Order_D_Additional tied to the new OrderDID
                    // and is added to the cart at once. It also adds one "Group - Option" line to
                    // additionalD, for example "Size - Large" followed by a newline.
                    foreach (var t in _ObjClassH)
                    {
                        var ID = t.Properties_HID;
                        for (int index = 0; index < t.Where(y => y.Properties_HID == ID).Count(); ++index)
                        {

                            {
                                if (t.Where(y => y.Properties_HID == ID).ElementAt(index).IsChecked || t.Where(y => y.Properties_HID == ID).ElementAt(index).IsCheckedR)
                                {
                                    tot += t.Where(y => y.Properties_HID == ID).ElementAt(index).Additional_Price;
                                    Order_D_Additional o = new Order_D_Additional();
                                    o.OrderDID = obj.OrderDID;
                                    o.Properties_DID = t.Where(y => y.Properties_HID == ID).ElementAt(index).Properties_DID;
                                    o.Properties_HID = t.Where(y => y.Properties_HID == ID).ElementAt(index).Properties_HID;
                                    o.Additional_Price = t.Where(y => y.Properties_HID == ID).ElementAt(index).Additional_Price;
                                    o.ItemID = _obj.ItemID;
                                    additionalD = additionalD + (App.lang == 1 ? t.Properties_DescF : t.Properties_DescL) + " - ";
                                    additionalD += App.lang == 1 ? t.Where(y => y.Properties_HID == ID).ElementAt(index).PropertiesD_DescF : t.Where(y => y.Properties_HID == ID).ElementAt(index).PropertiesD_DescL;
                                    additionalD += System.Environment.NewLine;
                                    Utils.OderDAObj.Add(o);
                                }
                            }
                        }
                    }
                    tot += _obj.ItemPrice;
                    obj.ImgObj = _obj.ImgObj;
                    obj.ItemID = _obj.ItemID;
                    obj.ItemName = App.lang == 1 ? _obj.ItemNameF : _obj.ItemNameL;
                    // Both totals are the unit price times Qty, rounded to three decimals with
                    // halves away from zero. For example, 6.5 × 3 gives 19.500, and a product of
                    // 2.0005 gives 2.001. ItemSPrice keeps the unrounded unit price.
                    obj.ItemPriceWithoutTax = Math.Round(tot * Qty, 3, MidpointRounding.AwayFromZero);
                    obj.ItemPrice = Math.Round(tot * Qty, 3, MidpointRounding.AwayFromZero);
                    obj.ItemSPrice = tot;
                    obj.Qty = Qty;
                    obj.AdditionalName = additionalD;
                    // A blank or whitespace note is stored as an empty string.
                    obj.Note = string.IsNullOrWhiteSpace(txtNotes.Text) ? "" : txtNotes.Text;
                    // An item already in the cart (the page started from its quantity) has its
                    // line and that line's options replaced, in place; any other item is added.
                    var old = Utils.OderDObj.FirstOrDefault(t => t.ItemID == _obj.ItemID);
                    if (old == null)
                        Utils.OderDObj.Add(obj);
                    else
                    {
                        // ToList snapshots the matches so the list can be changed while looping.
                        // Only the old line's OrderDID is matched, so the rows just added under
                        // the new id stay.
                        foreach (var a in Utils.OderDAObj.Where(a => a.OrderDID == old.OrderDID).ToList())
                            Utils.OderDAObj.Remove(a);
                        Utils.OderDObj[Utils.OderDObj.IndexOf(old)] = obj;
                    }
                    // The page closes only after the cart lists are updated. A failure before this
                    // point leaves the page open and shows the error.
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ax)
            {
                await DisplayAlert("ERR", ax.Message, "OK");
            }
            finally
            {
                System.GC.Collect();
            }
        }

        /// <summary>
        /// Handles every extras check box. It finds the option whose DID equals the box's ClassId,
        /// sets both flags to the box state, recalculates and stops at the first match.
        /// </summary>
        private void _Additional_CheckedChanged(object s, CheckedChangedEventArgs e)
        {
            CheckBox chk = (CheckBox)s;
            for (int i = 0; i <= _ObjClassH.Count() - 1; i++)
            {
                for (int index = 0; index <= _ObjClassH.ElementAt(i).Count() - 1; index++)
                {


                    if (_ObjClassH.ElementAt(i).ElementAt(index).Properties_DID.ToString() == chk.ClassId)
                    {
                        _ObjClassH.ElementAt(i).ElementAt(index).IsCheckedR = e.Value;
                        _ObjClassH.ElementAt(i).ElementAt(index).IsChecked = e.Value;
                        CalcItemPrice();
                        return;
                    }
                }
            }
        }
    }

}
