/*
 * Constructs the map page, whose layout comes from its XAML, compiled at build time because of the
 * XamlCompilation attribute.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LanraVel.Client.Common.Views.Controls;
using Unit.Common.Model.Map.MapObjects;
using LanraVel.Client.Common.ViewModels;

namespace LanraVel.Client.Common.Views.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage : SelvedexBasePage, ISelvedexPage
    {
        public MapPage()
        {
            // Builds the XAML-defined elements, so code must not touch named elements before this
            // call.
            InitializeComponent();
        }
    }
}
