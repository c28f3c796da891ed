/*
 * Shows one PDF page as a miniature for a form list item, inside the PDF viewer declared in the
 * XAML. The constructor reads the field definition's extra parameters to choose preview mode and
 * viewer height, and loads the given page only in preview mode with a non-empty path. Taps on the
 * button and on the viewer both raise ItemTapped with the same Source item, so the owner handles
 * them alike. OnAppearing hides the viewer toolbar each time the host calls it.
 */
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Tools;
using System;
using System.IO;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Services;

namespace LanraVel.Client.Common.Views.Form.FormFields.Media.Pdf
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitPdfMiniatureItem : ContentView
    {
        #region DependencyProperty
        /// <summary>
        /// Bindable so the XAML can bind to it; it is null until set.
        /// </summary>
        public static readonly BindableProperty NumberProperty =
            BindableProperty.Create(nameof(Number), typeof(string), typeof(UnitPdfMiniatureItem), null);

        /// <summary>
        /// Holds 64 when no value has been set.
        /// </summary>
        public static readonly BindableProperty IconFontSizeProperty =
            BindableProperty.Create(nameof(IconFontSize), typeof(int), typeof(UnitPdfMiniatureItem), 64);

        /// <summary>
        /// Defaults to true, matching the constructor's fallback when the extra parameter is
        /// absent.
        /// </summary>
        public static readonly BindableProperty IsPreviewModeProperty =
            BindableProperty.Create(nameof(IsPreviewMode), typeof(bool), typeof(UnitPdfMiniatureItem), true);

        public string Number
        {
            get
            {
                return (string)GetValue(NumberProperty);
            }
            set
            {
                SetValue(NumberProperty, value);
            }
        }

        public int IconFontSize
        {
            get
            {
                return (int)GetValue(IconFontSizeProperty);
            }
            set
            {
                SetValue(IconFontSizeProperty, value);
            }
        }

        public bool IsPreviewMode
        {
            get
            {
                return (bool)GetValue(IsPreviewModeProperty);
            }
            set
            {
                SetValue(IsPreviewModeProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// Invoked with this view as sender and Source as argument; while it is null, taps do
        /// nothing.
        /// </summary>
        public EventHandler<ListItemValueModel> ItemTapped { get; set; }

        public ListItemValueModel Source { get; }

        public UnitPdfMiniatureItem(ListItemValueModel source, string pdfPath ,int pageNb, bool hideToolbarVisible = false)
        {
            Source = source;

            // The named viewer control exists only after this call, so the lines that configure it
            // must stay below it.
            InitializeComponent();

            // A missing "previewMode" parameter gives null and falls back to true; a missing
            // "height" likewise falls back to 180.
            var ispreviewmode = ExtraParameterHelper.GetParameterBoolValue(Source.FormFieldDefinition.ExtraParameter, "previewMode") ?? true;
            PdfPreviewControl.HeightRequest = ExtraParameterHelper.GetParameterIntValue(Source.FormFieldDefinition.ExtraParameter, "height") ?? 180;
            // Read-only fields get a disabled viewer.
            PdfPreviewControl.IsEnabled = !Source.FormFieldDefinition.IsReadOnly;

            // The flag can only hide the toolbar; false leaves the viewer's own setting unchanged.
            if (hideToolbarVisible)
            {
                PdfPreviewControl.IsToolbarVisible = false;
            }

            IsPreviewMode = ispreviewmode;
            if (ispreviewmode)
            {
                // Outside preview mode, or with an empty path, no document is loaded.
                if(!string.IsNullOrEmpty(pdfPath))
                    OpenPreviewPdf(pdfPath, pageNb);
            }

        }

        private void BtnTapped(object sender, EventArgs e)
        {
            ItemTapped?.Invoke(this, Source);
        }

        private void PdfPreviewTapped(object sender, TouchInteractionEventArgs e)
        {
            ItemTapped?.Invoke(this, Source);
        }

        public void OnAppearing()
        {
            PdfPreviewControl.IsToolbarVisible = false;
        }

        public void OnDisappearing()
        {
            
        }

        /// <summary>
        /// pageNb is passed to GoToPage as given.
        /// </summary>
        public void OpenPreviewPdf(string pdfFilePath, int pageNb)
        {
            try
            {
                // A missing file returns without any report.
                if (!File.Exists(pdfFilePath))
                {
                    return;
                }
                using (FileStream inputStream = File.Open(pdfFilePath, FileMode.Open))
                {
                    // The file is copied into a MemoryStream, and that copy, not the file stream
                    // closed at the end of the using block, is what the viewer receives.
                    var stream = new MemoryStream();
                    inputStream.CopyTo(stream);
                    PdfPreviewControl.LoadDocument(stream);

                    PdfPreviewControl.GoToPage(pageNb);
                }
            }
            catch (FileNotFoundException ex)
            {
                // Only a FileNotFoundException, such as the file disappearing between the check
                // and the open, is reported with its path; other exceptions reach the caller.
                SingletonBase<AppCenterManager>.Instance.Report("Pdf file problem " + ex.Message + " - @" + pdfFilePath, nameof(OpenPreviewPdf)); 
            }
        }


    }
}
