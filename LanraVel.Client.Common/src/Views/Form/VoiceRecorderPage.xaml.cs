/*
 * Drives a page that either records a new voice note for a form field or plays back and deletes an
 * existing one. The view model comes from a shared locator and is set up by the constructor that
 * chose the mode. A new recording is shown modally: Save finishes it and Cancel discards it. An
 * existing recording is pushed with a Delete toolbar button and a Back label on the cancel button.
 * Leaving the page stops playback and detaches the Delete handler.
 */
using System;
using LanraVel.Client.Common.Resources;
using static LanraVel.Client.Common.Tools.Messages.Message;
using static LanraVel.Client.Common.Tools.Messages.MessageHelper;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Common.Model.FormData;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoiceRecorderPage : SelvedexBasePage
    {

        public SelvedexObjectFieldModel ObservationField { get; set; }

        /// <summary>
        /// Read from the locator on every access, so all uses here reach whatever instance it
        /// currently holds.
        /// </summary>
        public VoiceRecorderViewModel ViewModel => CrossViewModelLocator.Instance.VoiceRecorderViewModel;
        public FormViewModel FormViewModel { get; private set; }

        private readonly ListItemValueModel _observationListItemValue;
        private ToolbarItem _deleteBtn;

        /// <summary>
        /// Both other constructors chain here, so the XAML controls such as CancelBtn exist before
        /// they are used.
        /// </summary>
        public VoiceRecorderPage(FormViewModel formViewModel)
        {
            InitializeComponent();
            FormViewModel = formViewModel;
        }

        public VoiceRecorderPage(SelvedexObjectFieldModel observationField, FormViewModel formViewModel) : this(formViewModel)
        {
            ObservationField = observationField;
            BindingContext = ViewModel;
            ViewModel.InitViewModel(observationField);
        }

        /// <summary>
        /// Opens an existing recording, so this constructor alone adds the Delete button and
        /// relabels cancel.
        /// </summary>
        public VoiceRecorderPage(ListItemValueModel observationListItemValue, FormViewModel formViewModel) : this(formViewModel)
        {
            _observationListItemValue = observationListItemValue;
            BindingContext = ViewModel;

            _deleteBtn = new ToolbarItem
            {
                Text = ResStrings.Delete_Btn
            };
            _deleteBtn.Clicked += DeleteClicked;
            ToolbarItems.Add(_deleteBtn);

            CancelBtn.Text = ResStrings.Back_Btn;
            ViewModel.InitViewModel(observationListItemValue);
        }

        private async void OnCancelClicked(object sender, EventArgs e)
        {
            // New mode means the page was shown modally and is closed with a modal pop; otherwise
            // the page was pushed.
            if (ViewModel.Mode == VoiceRecorderViewModel.RecorderMode.New)
            {
                ViewModel.CancelRecord();
                await Navigation.PopModalAsync();
            }
            else
            {
                ViewModel.StopPlaying();
                await Navigation.PopAsync();
            }
        }

        private void OnStopClicked(object sender, EventArgs e)
        {
            ViewModel.StopPlaying();
        }

        private async void OnSaveClicked(object sender, EventArgs e)
        {
            // The recording is stopped and awaited before the modal closes.
            await ViewModel.StopVoiceRecord();

            await Navigation.PopModalAsync();
        }
        private void OnPlayClicked(object sender, EventArgs e)
        {
            ViewModel.StartPlaying();
        }


        private void DeleteClicked(object sender, EventArgs e)
        {
            // DeleteVoice runs as the confirmation callback with the user's choice.
            NotificationMessageHelper.Send(new NotificationMessage(
                ResStrings.ConfirmDeleteVoice_Msg,
                ResStrings.ConfirmDelete_Ttl,
                ResStrings.Ok_Btn,
                ResStrings.Cancel_Btn,
                DeleteVoice));
        }

        private async void DeleteVoice(bool confirmDelete)
        {
            if (!confirmDelete) return;

            ViewModel.StopPlaying();
            // The deletion finishes before the page is popped.
            await FormViewModel.DeleteMediaItemAsync(_observationListItemValue);
            await Navigation.PopAsync();
        }

        protected override void OnDisappearing()
        {
            // Only the list-item constructor creates _deleteBtn, so it is null on the recording
            // path.
            if (_deleteBtn != null) _deleteBtn.Clicked -= DeleteClicked;
            if (ViewModel.IsPlayingSound)
            {
                ViewModel.StopPlaying();
            }

            base.OnDisappearing();
        }

    }
}
