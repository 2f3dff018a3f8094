/*
 * Declares two parameterless calls that switch the layout between right-to-left and left-to-right.
 */
using Rg.Plugins.Popup.Animations;

namespace CalneLor
{
    public interface IPathManager
    {


        void SetLayoutRTL();

        void SetLayoutLTR();
    }
}
