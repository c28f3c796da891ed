/*
 * Abstract ContentPage base with an empty constructor, for pages to derive from.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views
{
    public abstract class SelvedexBasePage : ContentPage
    {
        public SelvedexBasePage ()
        {
        }
    }
}
