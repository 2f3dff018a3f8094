using Xamarin.Forms;

namespace CalneLor
{
    public interface IToolbarItemBadgeService
    {
        /// <summary>
        /// Implemented per platform to draw value as a badge on the page's toolbar item.
        /// </summary>
        void SetBadge(Page page, ToolbarItem item, string value, Color backgroundColor, Color textColor);
    }
}
