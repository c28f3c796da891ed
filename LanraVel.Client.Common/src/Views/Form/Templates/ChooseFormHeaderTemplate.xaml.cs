/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseFormHeaderTemplate : ContentView
    {
        public ChooseFormHeaderTemplate()
        {
            // Builds the elements declared in the XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
