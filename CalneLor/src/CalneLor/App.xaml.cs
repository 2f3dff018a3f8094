/*
 * Sets up the app at launch: pins the light theme, picks English left-to-right or Arabic
 * right-to-left layout and resource culture from the stored language id, whitens the status bar
 * and opens the splash page. The static client and country properties hold app-wide values.
 */
using CalneLor.Helper;
using CalneLor.Models;
using CalneLor.Resources;
using CalneLor.Views;
using System;
using System.Drawing;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Point = Xamarin.Forms.Point;

namespace CalneLor
{
    public partial class App : Application
    {        
        public static Client_Info _Client { get; set; }
        public static Country _Country { get; internal set; }
       
        public App()
        {
            Application.Current.UserAppTheme = OSAppTheme.Light;
            InitializeComponent();

            
            // Saved properties persist across launches; with no stored LangID, lang keeps its
            // current value.
            if (Application.Current.Properties.ContainsKey("LangID"))
            {
                lang = Convert.ToInt32(Application.Current.Properties["LangID"]);

                if (lang == 1)
                {
                    DependencyService.Get<IPathManager>().SetLayoutLTR();
                    AppResources.Culture = new CultureInfo("en");
                }
                else
                {
                    AppResources.Culture = new CultureInfo("ar");
                    DependencyService.Get<IPathManager>().SetLayoutRTL();
                }
            }
            // Runs whether or not a value was stored: 1 gives English LTR, any other value, e.g.
            // 2, gives Arabic RTL.
            if (lang == 1)
            {
                DependencyService.Get<IPathManager>().SetLayoutLTR();
                AppResources.Culture = new CultureInfo("en");
            }
            else
            {
                AppResources.Culture = new CultureInfo("ar");
                DependencyService.Get<IPathManager>().SetLayoutRTL();
            }


            // The null-conditional call skips this when no IEnvironment implementation is
            // registered.
            DependencyService.Get<CustomControl.IEnvironment>()?.SetStatusBarColor
            (Xamarin.Forms.Color.White.ToSystemDrawingColor(), true);

            // Created after the culture is set, so the splash page's resource strings use the
            // chosen language.
            MainPage =  new SplahScreenPage();
        }

        protected override void OnStart()
        {
           
        }

        protected override void OnSleep()
        {

        }

        protected override void OnResume()
        {

        }

    }
}
