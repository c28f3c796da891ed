/*
 * Shows a user-guide PDF that a shared view model supplies. The page binds to that view model and
 * hides the viewer's annotation item. It loads the document whenever the view model raises its
 * loaded event.
 */
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.About;
using Syncfusion.SfPdfViewer.XForms;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.About
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserGuidePage : ContentPage
    {
        public UserGuideViewModel ViewModel => CrossViewModelLocator.Instance.UserGuideViewModel;
        public UserGuidePage()
        {
            InitializeComponent();
            BindingContext = ViewModel;
            PdfViewerControl.Toolbar.SetToolbarItemVisibility("annotation", false);
            // Because the handler is attached here, a stream published before this page is
            // constructed is never loaded into the viewer.
            ViewModel.OnPdfLoaded += ViewModel_OnPdfLoaded;
        }
        private void ViewModel_OnPdfLoaded(object sender, EventArgs e)
        {
            PdfViewerControl.LoadDocument(ViewModel.PdfStream);
        }
    }
}
