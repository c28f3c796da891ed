/*
 * Loads a PDF user manual into PdfStream and raises OnPdfLoaded when it succeeds. Setting
 * FormIdsQuery, which Shell navigation does from the FormIds query parameter, starts the load.
 * With a form id the manual comes from that form's media directory, chosen by language with
 * fallbacks; without one an embedded guide is picked by language and platform. Any exception
 * inside the loading block is shown in an alert and the event is not raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Helpers;
using Xamarin.Forms;

namespace LanraVel.Client.Common.ViewModels.About {
    [QueryProperty(nameof(Title), "PageTitle")]
    [QueryProperty(nameof(FormIdsQuery), "FormIds")]
    public class UserGuideViewModel : BaseViewModel {
        private string _formIdsQuery;
        protected readonly IFileAccessService _fileAccessService;

        private string _userGuidUri;
        private Stream _pdfStream;
        private string _title = ResStrings.UserGuidePage_Ttl;
        private Guid? _formIdUserGuide;

        public string Title {
            get => _title;
            set => Set(ref _title, value);
        }

        public string FormIdsQuery {
            get => _formIdsQuery;
            set {
                // The backing field is set without change notification, and every assignment
                // reloads the PDF.
                _formIdsQuery = value;
                LoadPdf();
            }
        }

        public string UserGuideUri {
            get => _userGuidUri;
            set => Set(ref _userGuidUri, value);
        }

        public Stream PdfStream {
            get => _pdfStream;
            set => Set(ref _pdfStream, value);
        }

        public Guid? FormIdUserGuide {
            get => _formIdUserGuide;
            set => Set(ref _formIdUserGuide, value);
        }

        public event EventHandler OnPdfLoaded;

        public UserGuideViewModel(IFileAccessService fileAccessService) {
            _fileAccessService = fileAccessService;
        }

        public async void LoadPdf() {
            // The previous stream is closed before a new one replaces it.
            if (PdfStream != null) {
                PdfStream.Close();
            }

            // Ids are comma-separated and only the first is used; an empty query yields Guid.Empty
            // and selects the embedded guide.
            var formIds = string.IsNullOrEmpty(FormIdsQuery) ? new List<Guid>() : FormIdsQuery.Split(',').Select(qId => new Guid(qId)).ToList();
            var formId = formIds.FirstOrDefault();
            try {
                if (formId != Guid.Empty) {
                    var pdfPath = "";
                    // For "FR" this tries userManual_FR.pdf, then userManual_EN.pdf, then
                    // userManual.pdf; if none exists File.Open throws and the catch below shows
                    // the alert.
                    switch (CodeLanguage.ToLower()) {
                        case "de":
                            pdfPath = GetMediaFilePathFormDefinition(formId, "userManual_DE.pdf");
                            break;
                        case "fr":
                            pdfPath = GetMediaFilePathFormDefinition(formId, "userManual_FR.pdf");
                            break;
                        case "it":
                            pdfPath = GetMediaFilePathFormDefinition(formId, "userManual_IT.pdf");
                            break;
                        default:
                            pdfPath = GetMediaFilePathFormDefinition(formId, "userManual_EN.pdf");
                            break;
                    }

                    if (!File.Exists(pdfPath)) {
                        pdfPath = GetMediaFilePathFormDefinition(formId, "userManual_EN.pdf");
                    }

                    if (!File.Exists(pdfPath)) {
                        pdfPath = GetMediaFilePathFormDefinition(formId, "userManual.pdf");
                    }

                    PdfStream = File.Open(pdfPath, FileMode.Open);
                } else {
                    // User manual
                    var langSuffix = "en";
                    // The embedded guide covers only de, fr and en, so Italian falls back to
                    // English here; any platform other than Android uses the iOS file, and German
                    // on Android gives UserGuide_de_droid.pdf.
                    var codeLanguage = CodeLanguage.ToLower();
                    if (codeLanguage == "de") {
                        langSuffix = "de";
                    } else if (codeLanguage == "fr") {
                        langSuffix = "fr";
                    }

                    var osSuffix = "iOS";
                    if (Device.RuntimePlatform == "Android") {
                        osSuffix = "droid";
                    }
                    UserGuideUri = $"UserGuide_{langSuffix}_{osSuffix}.pdf";
                    // GetManifestResourceStream returns null for a missing resource instead of
                    // throwing, so in that case OnPdfLoaded still fires with a null stream.
                    PdfStream = typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream($"LanraVel.Client.Common.Resources.{UserGuideUri}");
                }
            } catch (Exception e) {
                await DialogHelper.DisplayAlert("User manual not found", e.Message, ResStrings.Ok_Btn);
                return;
            }

            OnPdfLoaded?.Invoke(this, EventArgs.Empty);
        }

        public string GetMediaFilePathFormDefinition(Guid formId, string filename) {
            return Path.Combine(_fileAccessService.GetMediaDirectoryPathFormDefinition(formId), filename);
        }
    }
}
