/*
 * Sets the status bar color, with a flag for a dark tint.
 */
using Xamarin.Forms;

namespace LanraVel.Client.Common.Tools.Helpers
{
    public interface IEnvironment
    {
        void SetStatusBarColor(Color color, bool darkStatusBarTint);
    }
}
