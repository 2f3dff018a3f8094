/*
 * Declares one member that takes a System.Drawing color and a tint flag.
 */
using System.Drawing;

namespace CalneLor.CustomControl
{
    public interface IEnvironment
    {
        void SetStatusBarColor(Color color, bool darkStatusBarTint);
    }
}
