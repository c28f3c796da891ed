/*
 * A Xamarin.Forms form field that previews one PDF attached to a form answer. The constructor
 * binds to the field model, reads the "orientation" extra parameter (default "portrait"), sets the
 * label and enabled state, then loads the document. OnSetPdfChanged repeats the orientation read
 * and the reload, but only when the given data field id matches this field. ActualizeDatas chooses
 * the file path and page from the field's first value, and OpenPreviewPdf copies that file into
 * memory before handing it to the preview control.
 */
using System;
using System.IO;
using System.Linq;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.FormFields.Base;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Tools;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields.Media.Pdf;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class UnitNestedPdfViewer : FormFieldControlBase
{
    private string _pdfOrientation;

    public UnitNestedPdfViewer(FormViewModel viewModel, SelvedexObjectFieldModel field) : base(viewModel)
    {
        this.InitializeComponent();
        this.Source = field;
        BindingContext = this.Source;

        // With no field model the control is left empty. OnSetPdfChanged reads Source without a
        // check, so it must not be called on such a control.
        if (this.Source == null)
            return;

        this.BindToViewModel();

        this.PdfOrientation = this.Source.FormFieldDefinition.ExtraParameter.GetParameterStringValue("orientation") ?? "portrait";

        this.Lbl.Text = this.Source.FormFieldDefinition.GetName(viewModel.CodeLanguage);

        this.PdfPreviewControl.IsEnabled = !this.Source.FormFieldDefinition.IsReadOnly;
        this.PdfPreviewControl.IsToolbarVisible = false;
        this.ActualizeDatas();

    }

    public async override void OnAppearing()
    {
        base.OnAppearing();
    }

    /// <summary>
    /// aperçu des PDF associés à la réponse de cette question
    /// </summary>
    internal void OnSetPdfChanged(Guid dataFieldId)
    {
        if (this.Source.Id != dataFieldId) return;

        this.PdfOrientation = this.Source.FormFieldDefinition.ExtraParameter.GetParameterStringValue("orientation") ?? "portrait";
        this.ActualizeDatas();
    }

    private void ActualizeDatas()
    {
        // With a formula, the file is resolved among the form definition's media and the page
        // comes from the value's number. Without one, the file comes from this field's media and
        // the page from the "pageNumber" parameter. For example, no formula and no "pageNumber"
        // parameter gives page 1.
        var isSign = this.Source.FormFieldDefinition.HasFormula();

        //aperçu pdf uniquement du 1er élément d'une question (on a ps de PDF multiple dans une question pr l'instant)
        var dataValue = this.Source.Values.FirstOrDefault();
        // An answer with no values shows nothing and leaves any previously loaded document in
        // place.
        if (dataValue != null)
        {
            var pdfFilePath = isSign ?
                                    ViewModel.GetMediaFilePathFormDefinition(this.Source.FormFieldDefinition.FormDefinitionId, dataValue.ValueStr) :
                                    ViewModel.GetMediaFilePath(this.Source.FormFieldDefinition.FormDefinitionId, this.Source.FormFieldDefinitionId, dataValue.ValueStr);

            var pageNumber = !isSign ? this.Source.FormFieldDefinition.ExtraParameter.GetParameterIntValue("pageNumber") ?? 1
                                     : (int?)dataValue.ValueNum ?? 1;

            this.OpenPreviewPdf(pdfFilePath, pageNumber);
        }
    }

    public void OpenPreviewPdf(string pdfFilePath, int pageNb)
    {
        try
        {
            using FileStream fileStream = File.Open(pdfFilePath, FileMode.Open);
            // The copy lets the using declaration close the file at the end of the try, while the
            // control reads from memory.
            MemoryStream materialStream = new MemoryStream();
            fileStream.CopyTo(materialStream);
            this.PdfPreviewControl.LoadDocument(materialStream);
            this.PdfPreviewControl.GoToPage(pageNb);
        }
        catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
        {
            // A missing file (or its missing field folder, before any media was downloaded) is
            // reported with its path so it can be traced; other IO errors propagate to the caller.
            AppCenterManager.Instance.Report("Pdf file problem " + ex.Message + " - @" + pdfFilePath, "OpenPreviewPdf");
        }
    }

    public string PdfOrientation
    {
        get { return this._pdfOrientation; }
        // PropertyChanged is raised on every set, even when the value is unchanged.
        set
        {
            this._pdfOrientation = value;
            this.OnPropertyChanged(nameof(this.PdfOrientation));
        }
    }
}
