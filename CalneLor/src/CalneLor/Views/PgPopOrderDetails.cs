/*
 * Shows a read-only list of order detail lines supplied by the caller. Each row has the item name
 * in the language picked by App.lang, the price followed by the country's currency symbol, and the
 * quantity inside a small rounded frame. The list is bound once in the constructor. A List<T>
 * raises no change notifications, so items the caller adds or removes later will not appear until
 * the ItemsSource is reset. The list sits inside two nested frames and is centred on the page.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace CalneLor.Views
{
    public class PgPopOrderDetails : ContentPage

    {
        /// <summary>
        /// Holds the caller's list by reference. It is also the ItemsSource, so the same instance
        /// feeds the rows.
        /// </summary>
        List<Order_D_Rate> _lstOrderD;
        public PgPopOrderDetails( List<Order_D_Rate> lstOrderD)
        {

            _lstOrderD = lstOrderD;

            // SelectionMode None keeps taps from highlighting rows. HasUnevenRows lets each cell
            // take the height of its two-line content rather than a fixed row height.
            var listView = new ListView
            {
                SelectionMode = ListViewSelectionMode.None,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,

                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    var lblItemName = new Label
                    {

                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        TextColor = Color.Black,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    // App.lang is read each time a cell is created, not once per page. A language
                    // change while the page is open would therefore affect only rows built after
                    // it.
                    lblItemName.SetBinding(Label.TextProperty, App.lang == 1 ? "ItemNameF" : "ItemNameL");

                    var lblItemPrice = new Label
                    {

                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalTextAlignment = TextAlignment.Start,
                        TextColor = Color.Black,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    // The string format appends the symbol after the number. For example,
                    // ItemPrice 12.5 with symbol "X" displays "12.5 X". App.lang == 1 picks
                    // SymbolF; any other value picks SymbolL.
                    lblItemPrice.SetBinding(Label.TextProperty, "ItemPrice", BindingMode.Default, null, "{0} " + (App.lang == 1 ? App._Country.SymbolF : App._Country.SymbolL));

                    var lblItemQty = new Label
                    {

                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        TextColor = Color.Black,
                        BackgroundColor = Color.Transparent,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.CenterAndExpand

                    };
                    // Qty is shown as is, with no format string.
                    lblItemQty.SetBinding(Label.TextProperty, "Qty");

                    // The horizontal row puts name and price stacked on the start side and the
                    // framed quantity pushed to the end side.
                    var stackInfo = new StackLayout
                    {
                        Margin = 3,
                        IsClippedToBounds = true,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                             new StackLayout
                             {
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                Orientation = StackOrientation.Vertical,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                Spacing = 10,
                                Children = {
                                    lblItemName,lblItemPrice
                                }
                            },
                             new StackLayout
                             {
                                Padding = 10,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                Orientation = StackOrientation.Vertical,
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                                Spacing = 0,
                                Children = {
                                      new Frame { Padding= 5,VerticalOptions= LayoutOptions.CenterAndExpand,Margin=0 , CornerRadius = 10,   HorizontalOptions = LayoutOptions.CenterAndExpand,
                                                  Content = lblItemQty
                                                }
                                     }
                             }


                        }
                    };
                    // ListView templates must return a Cell, so the row layout is wrapped in a
                    // ViewCell.
                    return new ViewCell { View = stackInfo };
                })
            };
            listView.ItemsSource = _lstOrderD;

            // The inner frame pads the list by 15 and clips it, so rows cannot draw past the
            // rounded edge.
            Frame frview = new Frame
            {
                IsClippedToBounds = true,
                Padding = 15,

                Content = new StackLayout
                {
                    Children = { listView }
                }
            };

            // The outer frame centres the padded list horizontally on the page.
            this.Content = new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Content = frview

            };




        }

    }
}
