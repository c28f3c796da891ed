/*
 * Shows one list item as a tappable voice-recorder entry and opens a recorder page for that item
 * when tapped.
 */
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Common.Model.FormData;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UnitVoiceRecorderItem : ContentView
	{
		ListItemValueModel Source;
		FormViewModel _viewModel;
		public UnitVoiceRecorderItem(ListItemValueModel source, FormViewModel viewModel)
		{
			InitializeComponent();
			Source = source;
			// XAML bindings resolve against the item model; the form view model is only passed on
			// to the recorder page.
			BindingContext = Source;
			this._viewModel = viewModel;
		}

		async void VoiceRecordItemTapped(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new VoiceRecorderPage(Source,_viewModel));
		}

	}
}
