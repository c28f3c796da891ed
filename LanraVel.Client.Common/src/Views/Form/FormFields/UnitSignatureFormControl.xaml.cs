/*
 * Shows a form field's recorded signatures as tappable thumbnails in a scroll area and opens a
 * modal recorder page to add one. The constructor sizes the layout from a height parameter, then
 * subscribes RefreshItems to the field's value collection so thumbnails are rebuilt on every
 * change. Dispose removes that subscription. RenderMiniatures lets outside code request a rebuild,
 * which happens only when the given id is empty or belongs to this field.
 */
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Tools;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitSignatureFormControl
    {
        public UnitSignatureFormControl(FormViewModel viewModel, SelvedexObjectFieldModel field) : base(viewModel)
        {
            InitializeComponent();
            Source = field;
            BindingContext = Source;
            // With no field, the control is left unsized and unsubscribed, and each later method
            // returns early on the same null check.
            if (Source == null)
            {
                return;
            }

            // Size defaults to 70 when the parameter gives no height, e.g. width round(76.3)=76,
            // fonts 70 and 35, scroll height round(196.7)=197.
            int size = ExtraParameterHelper.GetHeight(Source.FormFieldDefinition.ExtraParameter) ?? 70;

            GridForSignature.WidthRequest = Math.Round(size * 1.09);
            LblForNewSig.FontSize = size;
            LblForExistSig.FontSize = size * 0.5;
            ScrollSignatures.HeightRequest = Math.Round(size * 2.81);

            Lbl.Text = Source.FormFieldDefinition.GetName(viewModel.CodeLanguage);

            Source.Values.CollectionChanged += RefreshItems;
            // Renders the initial thumbnails; RefreshItems ignores both arguments.
            RefreshItems(null, null);
        }

        public override void Dispose()
        {
            if (Source != null)
            {
                Source.Values.CollectionChanged -= RefreshItems;
            }

            base.Dispose();
        }

        private async void AddSignatureRecord(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NavigationPage(new SignatureRecorderPage(ViewModel, Source)));
        }

        public void RenderMiniatures(Guid dataFieldId)
        {
            if (Source == null)
            {
                return;
            }

            // optimisation: si pas l'item recherché, on n'affiche pas (si Guid.Empty est passé on affiche tout)
            if (dataFieldId != Guid.Empty && Source.Values.All(v => v.Id != dataFieldId))
            {
                return;
            }

            RefreshItems(null, null);
        }

        public void RefreshItems(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (Source == null)
            {
                return;
            }

            // Rebuilds every thumbnail from scratch rather than applying the change event's delta.
            StackSignatures.Children.Clear();
            foreach (ListItemValueModel item in Source.Values)
            {
                Image image = new Image
                {
                    Aspect = Aspect.AspectFit,
                    Source = new FileImageSource { File = ViewModel.GetMediaItemFilePath(item) }
                };
                image.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () => await OpenPhoto(item, $"{Lbl.Text} ({item.Order + 1}/{Source.Values.Count})"))
                });

                StackSignatures.Children.Add(image);
            }
            bool isVisible = StackSignatures.Children.Count > 0;

            ScrollSignatures.IsVisible = isVisible;
            // Single-select fields become disabled once a signature exists; multi-select fields
            // follow the view model's state.
            IsEnabled = ViewModel.IsEnabled && (Source.FormFieldDefinition.LstIsMultiSelect || !isVisible);
        }

        private async Task OpenPhoto(ListItemValueModel photoItemValue, string title)
        {
            PhotoViewerPage preview = new PhotoViewerPage(photoItemValue, ViewModel)
            {
                BackgroundColor = Color.White,
                Title = title
            };
            await this.Navigation.PushAsync(new NavigationPage(preview), true);
        }
    }
}
