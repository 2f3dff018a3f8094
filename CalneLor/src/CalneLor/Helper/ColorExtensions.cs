namespace CalneLor.Helper
{
    public static class ColorExtensions
    {
        /// <summary>
        /// The same colour as a System.Drawing.Color, each channel scaled from 0-1 to 0-255.
        /// </summary>
        public static System.Drawing.Color ToSystemDrawingColor(this Xamarin.Forms.Color color)
        {
            return System.Drawing.Color.FromArgb((int)(color.A * 255), (int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255));
        }
    }
}
