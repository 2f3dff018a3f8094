using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace CalneLor.Droid
{
    /// <summary>
    /// A count drawn as a round badge over a toolbar icon; nothing is drawn for "0".
    /// </summary>
    public class BadgeDrawable : Drawable
    {
        readonly Paint badgePaint;
        readonly Paint textPaint;
        string count = "";

        public BadgeDrawable(Context context, Color backgroundColor, Color textColor)
        {
            badgePaint = new Paint { Color = backgroundColor };
            textPaint = new Paint { Color = textColor, TextSize = 10 * context.Resources.DisplayMetrics.Density };
        }

        public void SetCount(string value)
        {
            count = value == "0" ? "" : value;
        }

        public override void Draw(Canvas canvas)
        {
            if (string.IsNullOrEmpty(count))
                return;
            var radius = textPaint.TextSize;
            canvas.DrawCircle(radius, radius, radius, badgePaint);
            canvas.DrawText(count, radius, radius + textPaint.TextSize / 3, textPaint);
        }

        /// <summary>
        /// Puts a badge with text over the menu item's icon, in place of any badge it had.
        /// </summary>
        public static void SetBadgeText(Context context, IMenuItem menuItem, string text, Color backgroundColor, Color textColor)
        {
            if (menuItem?.Icon == null)
                return;
            var icon = menuItem.Icon is LayerDrawable layers && layers.GetDrawable(layers.NumberOfLayers - 1) is BadgeDrawable ? layers.GetDrawable(0) : menuItem.Icon;
            var badge = new BadgeDrawable(context, backgroundColor, textColor);
            badge.SetCount(text);
            menuItem.SetIcon(new LayerDrawable(new Drawable[] { icon, badge }));
        }
    }
}
