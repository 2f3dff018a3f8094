/*
 * Gives Android Frames with HasShadow set an elevated look and, on Android 9 (API 28) or later,
 * gray shadows. The assembly attribute registers this renderer for Frame.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using CalneLor.Droid.Render;

[assembly: ExportRenderer(typeof(Frame), typeof(MyFrameRender))]
namespace CalneLor.Droid.Render
{
    public class MyFrameRender : FrameRenderer
    {
        public MyFrameRender(Context context) : base(context)
        

        { }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Frame> e)
        {
            base.OnElementChanged(e);
            Frame view = e.NewElement;
            // NewElement is null when the renderer is detached from its element, so there is
            // nothing to style.
            if (view == null)
            {
                return;
            }

            if (view.HasShadow)
            {


                this.Elevation = 20.0f;
                this.TranslationZ = 2.0f;
                // Android keeps Z as Elevation plus TranslationZ, so this call sets TranslationZ
                // back to 0 and Z stays at 20.
                this.SetZ(20.0f);

                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.P)
                {
                    this.SetOutlineAmbientShadowColor(Android.Graphics.Color.Gray);
                    this.SetOutlineSpotShadowColor(Android.Graphics.Color.Gray);
                }
            }
            
        }
    }
}
