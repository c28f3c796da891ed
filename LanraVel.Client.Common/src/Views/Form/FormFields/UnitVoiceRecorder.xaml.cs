/*
 * A form field control that shows one button for adding voice recordings and a scrollable list of
 * the field's existing recordings. The constructor binds to the field model and sizes the button,
 * the circle and the scroll area from the field's configured height. It also subscribes to the
 * field's value collection, so any change rebuilds the list. Executing AddVoiceRecord makes sure
 * microphone permission is granted, then opens the recorder page modally. Dispose removes the
 * subscription.
 */
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.FormFields.Base;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Tools;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitVoiceRecorder : FormFieldControlBase
    {
        public Command AddVoiceRecord { get; set; }

        public UnitVoiceRecorder(FormViewModel viewModel, SelvedexObjectFieldModel field) : base(viewModel)
        {
            AddVoiceRecord = new Command(OnAddVoiceExecuted);

            InitializeComponent();
            Source = field;
            BindingContext = Source;

            // With no field, sizing, the label and the list refresh are all skipped.
            if (Source == null)
                return;

            BindToViewModel();
            // With the default of 50, the button is 54 wide, the circle is 50, the symbol is 30
            // and the scroll area is 140 high (140.5 truncated).
            var height = Source.FormFieldDefinition.ExtraParameter.GetHeight() ?? 50;

            GridBtnTakeVoice.WidthRequest = (int)(height * 1.09);
            VoiceTap.CircleSize = height;
            VoiceTap.SymbolSize = (int)((double)height * 0.6);
            ScrollVoiceRecords.HeightRequest = (int)(height * 2.81);

            Lbl.Text = Source.FormFieldDefinition.GetName(viewModel.CodeLanguage);

            Source.Values.CollectionChanged += RefreshItems;
            // Fills the list initially; the handler ignores its arguments, so passing nulls is
            // fine.
            RefreshItems(null, null);
        }

        public override void Dispose()
        {
            if (Source != null)
            {
                // Stops the field's collection from rebuilding this control's list after disposal.
                Source.Values.CollectionChanged -= RefreshItems;
            }

            base.Dispose();
        }

        private async void OnAddVoiceExecuted(object sender)
        {

            var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.Microphone>();

            // Permission is requested only when it is not already granted; if it is still not
            // granted, the recorder page is not opened.
            if (status != Xamarin.Essentials.PermissionStatus.Granted)
            {
                status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.Microphone>();
            }

            if (status == Xamarin.Essentials.PermissionStatus.Granted)
            {
                await Navigation.PushModalAsync(new NavigationPage(new VoiceRecorderPage(this.Source, ViewModel)));
            }
        }

        private void RefreshItems(object o, System.Collections.Specialized.NotifyCollectionChangedEventArgs s)
        {
            // Every item is rebuilt from scratch in Order sequence, whatever kind of change was
            // raised.
            StackVoiceRecords.Children.Clear();

            if (Source == null)
                return;
            foreach (var v in Source.Values.OrderBy(v => v.Order))
            {
                StackVoiceRecords.Children.Add(new UnitVoiceRecorderItem(v, ViewModel));
            }

            // The scroll area is hidden while there are no recordings.
            var visible = StackVoiceRecords.Children.Count > 0;

            ScrollVoiceRecords.IsVisible = visible;
        }
    }
}
