/*
 * Creates the Xamarin.Forms navigation shell and loads its compiled XAML layout on construction.
 */
using LanraVel.Client.Common.Views.About;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            // Builds the markup-defined content; elements named in XAML stay null until this runs.
            InitializeComponent();
        }
    }
}
