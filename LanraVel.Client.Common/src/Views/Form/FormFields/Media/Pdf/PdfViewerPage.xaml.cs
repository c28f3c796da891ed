/*
 * Shows a local PDF file in the viewer control with the annotation toolbar item hidden, optionally
 * opening at a given page. The constructor opens the file stream and keeps it, and OnDisappearing
 * unloads the viewer and then disposes that stream. Load failures are reported and leave the
 * viewer empty.
 */
using Syncfusion.SfPdfViewer.XForms;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanraVel.Client.Common.Domain.Manager;
using Object = System.Object;

namespace LanraVel.Client.Common.Views.Form.FormFields.Media.Pdf
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfViewerPage
    {
        private readonly int _defaultBookmarkId;

        private readonly int _defaultPage;

        private readonly string _pdfFilePath;

        private Stream _pdfStream;

        public PdfViewerPage(string pdfPath, int defaultPage, int defaultBookmarkId)
        {
            InitializeComponent();

            _defaultBookmarkId = defaultBookmarkId;
            _pdfFilePath = pdfPath;
            _defaultPage = defaultPage;

            PdfViewerControl.Toolbar.SetToolbarItemVisibility("annotation", false);

            try
            {
                // A null, empty or missing path returns early, leaving _pdfStream null.
                if (string.IsNullOrEmpty(_pdfFilePath) || !File.Exists(_pdfFilePath))
                {
                    return;
                }

                var stream = File.Open(_pdfFilePath, FileMode.Open);
                _pdfStream = stream;
                PdfViewerControl.LoadDocument(stream);
                
                // Values of 1 or less skip navigation.
                if (_defaultPage > 1)
                {
                    PdfViewerControl.GoToPage(_defaultPage);
                }
            }
            catch (Exception ex)
            {
                AppCenterManager.Instance.Report(ex);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            try
            {
                // Unloading first lets the viewer release the stream before it is disposed; any
                // error here is ignored so disposal still runs.
                PdfViewerControl.Unload();
            }
            catch
            {
                // ignored
            }

            _pdfStream?.Dispose();
            _pdfStream = null;
        }
    }
}
