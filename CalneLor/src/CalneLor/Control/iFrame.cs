/*
 * A Frame preset with corner radius 5, gray border, no shadow and a light gray fill, for reuse
 * across views.
 */
using Xamarin.Forms;

namespace CalneLor.Control
{
    public class IFrame : Frame
    {
        public IFrame()
        {

            this.CornerRadius = 5;
            this.Padding = new Thickness(10, 5);
            this.HasShadow = false;
            this.BorderColor = Color.Gray;

            this.BackgroundColor = Color.FromHex("#F9F9F9");
        }
    }
}
