/*
 * Shows the items of one category on a page whose category strip, stkReview, is bound to the
 * category list passed in, so each strip cell's index matches its category's index. LoadData
 * fetches every item once into _LstItems. Tapping a cell highlights it and filters the item list
 * by that category. When an ItemID is passed in, loading also selects that item's category and
 * opens its details page. The page's IsBusy flag is the guard shared by the handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;
using Acr.UserDialogs;
using CalneLor.Resources;

namespace CalneLor.Views
{
    public partial class ItemNewPage : ContentPage
    {
        /// <summary>
        /// Categories shown in the strip; its order defines the cell indexes used below.
        /// </summary>
        ObservableCollection<Item_Category> _lstCategory;
        long _ItemID;
        Int32 _SelectedIndx;
        /// <summary>
        /// The category cell currently highlighted, kept so its highlight can be cleared on the
        /// next tap.
        /// </summary>
        StackLayout _lastElementSelected;
        ObservableCollection<Item_Info> _LstItems;
        public ItemNewPage(Int32 SelectedIndx,ObservableCollection<Item_Category> lstCategory,long ItemID = 0)
        {
            InitializeComponent();
            _ItemID = ItemID;
            _SelectedIndx = SelectedIndx;
            // Language 2 is laid out right to left; language 1 uses CategoryNameF for titles and
            // any other value uses CategoryNameL.
            FlowDirection = App.lang == 2 ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            _lstCategory = lstCategory;
            BindableLayout.SetItemsSource(stkReview, _lstCategory);
            // ElementAt throws if SelectedIndx is outside the category list.
            Title = (App.lang == 1 ? _lstCategory.ElementAt(SelectedIndx).CategoryNameF : _lstCategory.ElementAt(SelectedIndx).CategoryNameL);


            // Wrapping the load in a Command lets the constructor start the asynchronous load
            // without awaiting it.
            var _LoadData = new Command( async() => {
                await LoadData();
            });
            _LoadData.Execute(null);
        }
        async Task LoadData()
        {
            try
            {
                using (UserDialogs.Instance.Loading())
                {
                    // The full item list for all categories is loaded here; category switches
                    // later filter it locally.
                    _LstItems = await Utils.GetAsync<ObservableCollection<Item_Info>>(string.Format(Constants.URL + "/Get_Item_Info"), "");
                    if (_ItemID != 0)
                    {
                        Item_Info i = _LstItems.Where(t => t.ItemID == _ItemID).FirstOrDefault();
                        if (i != null)
                        {
                            long Categoryid = i.CategoryID;
                            // If no category has this item's CategoryID, IndexOf returns -1 and
                            // ElementAt below throws, which the catch turns into an alert.
                            var indx = _lstCategory.IndexOf(_lstCategory.Where(t => t.CategoryID == Categoryid).FirstOrDefault());
                           
                            // Called directly with the cell as sender, so the category is selected
                            // just as if the user had tapped it.
                            TapGestureRecognizer_Tapped(stkReview.Children.ElementAt(indx), null);
                            await Navigation.PushAsync(new ItemDetailsPage(i));
                           
                        }
                        else
                            TapGestureRecognizer_Tapped(stkReview.Children.ElementAt(_SelectedIndx), null);
                    }
                    else
                        TapGestureRecognizer_Tapped(stkReview.Children.ElementAt(_SelectedIndx), null);
                    
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Contoso", ex.Message, "OK");
            }
        }
        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                if (_lastElementSelected != null)
                {
                    // The second child of each cell is the BoxView that shows the selection state.
                    VisualStateManager.GoToState(_lastElementSelected.Children.ElementAt(1) as BoxView, "UnSelected");
                }


                var cell = (StackLayout)sender;

                VisualStateManager.GoToState(cell.Children.ElementAt(1) as BoxView, "Selected");
                _lastElementSelected = cell;

                // This block is queued on the main thread, so the finally below resets IsBusy
                // before the title, list and scroll are updated.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {

                        // The cell's position among the strip's children is its index in
                        // _lstCategory, since the strip is bound to that list.
                        var indx = stkReview.Children.IndexOf(cell);
                        Title = (App.lang == 1 ? _lstCategory.ElementAt(indx).CategoryNameF : _lstCategory.ElementAt(indx).CategoryNameL);
                        lstVItem.ItemsSource = _LstItems.Where(r => r.CategoryID == _lstCategory.ElementAt(indx).CategoryID);
                        // Centers the tapped cell in the horizontal category scroller.
                        await scrollCategory.ScrollToAsync(cell, ScrollToPosition.Center, true);
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("ERR", ex.Message, "OK");
                    }

                });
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
        async void lstVItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                // Only the first selected item is used.
                var i = e.CurrentSelection.FirstOrDefault() as Item_Info;
                if (i == null)
                    return;

                await Navigation.PushAsync(new ItemDetailsPage(i));
                // Clearing the selection lets the same item be opened again; the resulting
                // selection change returns early because IsBusy is still true.
                lstVItem.SelectedItem = null;
              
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

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // The label shows the summed quantity, while the badge below shows the number of
                // order lines; lines with Qty 3 and 1 give 4 here and a badge of 2.
                txtItemCount.Text = string.Format(AppResources.Items,Utils.OderDObj.Sum(t => t.Qty));
                txtItemPrice.Text = Utils.Price(Utils.OderDObj.Sum(t => t.ItemPrice));

                var itemCount = Utils.OderDObj.Count();
                // Short delays before the toolbar badge is set, with the cart found by its ClassId
                // "Cart".
                await Task.Delay(50);
                if (this.ToolbarItems.Count > 0)
                {
                    var r = this.ToolbarItems.Where(t => t.ClassId == "Cart").FirstOrDefault();
                    if (r != null)
                    {
                        await Task.Delay(150);
                        DependencyService.Get<IToolbarItemBadgeService>().SetBadge(this, r, string.Format("{0}", itemCount), Color.FromHex("#761B17"), Color.White);
                    }

                }
            }
            catch (Exception ex)
            {

            }
            finally
            {
                GC.Collect();
            }
          

        }

        /// <summary>
        /// Toolbar route to the cart page, guarded by IsBusy against repeated taps.
        /// </summary>
        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
              

              

                await Navigation.PushAsync(new CartPage());

              
            }
            catch (Exception ex)
            {
              
             
            }
            finally
            {
                IsBusy = false;
                GC.Collect();
            }
        }

      
        /// <summary>
        /// Second route to the cart page from a tap gesture, with the same guard.
        /// </summary>
        async void GoToCart_Tapped(object sender, EventArgs e)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
              

             

                await Navigation.PushAsync(new CartPage());

            }
            catch (Exception ex)
            {
               
            }
            finally
            {
                IsBusy = false;
                GC.Collect();
            }
        }


      
    }
 
}
