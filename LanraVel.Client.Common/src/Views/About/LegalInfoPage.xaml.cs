/*
 * Displays a legal-information PDF that is embedded in the app assembly, using a viewer bound to a
 * shared view model. The stream is read again each time the page appears. Any load failure is
 * reported and then shown to the user as an alert.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.About;
using LanraVel.Common.Framework.Manager;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.About
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LegalInfoPage
    {
        public LegalInfoViewModel ViewModel => CrossViewModelLocator.Instance.LegalInfoViewModel;

        public LegalInfoPage()
        {
            InitializeComponent();
            BindingContext = ViewModel;
            PdfViewerControl.Toolbar.SetToolbarItemVisibility("annotation", false);
        }

        /// <summary>
        /// This method is async void, so no caller can observe an exception from it; the catch
        /// block therefore reports the error and shows an alert instead.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    await Task.Delay(500);
                }
                var stream = typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream( "LanraVel.Client.Common.Resources.LegalInfos.pdf");
                PdfViewerControl.InputFileStream = stream;
            }
            catch (Exception ex)
            {
                SingletonBase<AppCenterManager>.Instance.Report(ex, null, "OnAppearing");
                await DisplayAlert("Error loading PDF file", "There was an error loading the PDF file", "Ok");
            }
        }
    }
}
