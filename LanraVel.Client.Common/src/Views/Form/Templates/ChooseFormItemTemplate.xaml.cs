/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.Templates
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class ChooseFormItemTemplate : ContentView
   {
      public ChooseFormItemTemplate()
      {
         // Builds the XAML-declared child elements; named elements stay null until this runs.
         InitializeComponent();
      }
   }
}
