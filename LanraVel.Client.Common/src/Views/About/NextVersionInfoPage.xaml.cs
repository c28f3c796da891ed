/*
 * Code-behind for a content page that only builds its XAML layout and, unlike the other About
 * pages, sets no binding context.
 */
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.About;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.About
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NextVersionInfoPage : ContentPage
    {
        public NextVersionInfoPage()
        {
            InitializeComponent();
        }

        private void ContactUsClicked(object sender, EventArgs e)
        {
        }
    }
}
