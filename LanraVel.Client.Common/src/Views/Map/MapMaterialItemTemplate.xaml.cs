/*
 * Code-behind for a XAML-compiled content view; the constructor builds its layout from the markup
 * through InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapMaterialItemTemplate : ContentView
    {
        #region Constructor

        public MapMaterialItemTemplate()
        {
            InitializeComponent();
        }

        #endregion
    }
}
