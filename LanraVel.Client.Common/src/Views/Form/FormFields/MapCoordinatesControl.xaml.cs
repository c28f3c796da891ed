/*
 * Shows a form field's location as formatted coordinates and offers commands to show it on the
 * map, navigate to it, or edit its geometry in a modal WKT editor. The constructor binds the
 * control to the field model, subscribes to its property changes and computes the display text.
 * Each later change to the field's ValueStr recomputes that text. Coordinates are read from the
 * owning object and converted into the form's EPSG system, or into one chosen from the field's
 * formula, before formatting. Dispose removes the subscription.
 */
using System;
using System.ComponentModel;
using System.Linq;
using LanraVel.Client.Common.Models.Map.WktEdition;
using LanraVel.Client.Common.Resources;
using static LanraVel.Client.Common.Tools.Messages.Message;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.FormFields.Base;
using LanraVel.Client.Common.Views.Map;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Tools;
using Unit.Client.Common.Map;
using Unit.Common.Enum;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map;
using Unit.Common.Tools.Map.Coordinates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MapCoordinatesControl : FormFieldControlBase
	{
		private string _coordinatesText;

		public Command DisplayOnMapCommand { get; set; }
		public Command EditCommand { get; set; }
		public Command NavigateToCommand { get; set; }

		public MapCoordinatesControl(FormViewModel viewModel, SelvedexObjectFieldModel field) : base(viewModel)
		{
			DisplayOnMapCommand = new Command(ExecuteDisplayOnMap, CanExecuteDisplayOnMap);
			EditCommand = new Command(ExecuteEditCmd, CanExecuteEditCmd);
			NavigateToCommand = new Command(ExecuteNavigateTo, CanExecuteNavigateTo);

			InitializeComponent();

			Source = field;
			BindingContext = Source;

			RefreshCoordinatesText();

			// Update label when field is updated
			Source.PropertyChanged += Source_PropertyChanged;

			// A required but empty field replaces the label text with the required marker. This
			// happens only here at construction and is not reapplied when the value changes later.
			if (Source.FormFieldDefinition.IsRequired && string.IsNullOrEmpty(Source.ValueStr))
			{
				LblValue.Text = ResStrings.Required_Lbl;
			}
		}

		public string CoordinatesText
		{
			get => _coordinatesText;
			set
			{
				_coordinatesText = value;
				OnPropertyChanged(nameof(CoordinatesText));
			}
		}

		public override void Dispose()
		{
			if (Source != null)
			{
				Source.PropertyChanged -= Source_PropertyChanged;
			}
			base.Dispose();
		}

		private void RefreshCoordinatesText()
		{
			if (Source == null)
			{
				return;
			}

			var epsg = Source.SelvedexObject.FormDefinition.WktEpsgSystem;
			var coords = Source.SelvedexObject.GetCoordinates();
			// A longitude or latitude of exactly zero counts as not located, so a point on the
			// equator or the prime meridian shows the not-yet-located label.
			if (coords != null && coords.Longitude != 0 && coords.Latitude != 0)
			{
				// A formula naming one of the projection functions overrides the form's EPSG
				// system. The checks run in the order LV95, CH1903, Lambert93, so if several
				// appear, the first one found wins.
				if (Source.FormFieldDefinition.HasFormula())
				{
					if (Source.FormFieldDefinition.FormulaDefinition.Contains(FormulaFunctions.GetLv95Coords.ToString()))
						epsg = Epsg.Lv95;
					else if (Source.FormFieldDefinition.FormulaDefinition.Contains(FormulaFunctions.GetCh1903Coords.ToString()))
						epsg = Epsg.Ch1903;
					else if (Source.FormFieldDefinition.FormulaDefinition.Contains(FormulaFunctions.GetLambert93Coords.ToString()))
						epsg = Epsg.Lambert93;
				}

				// Any other EPSG value, including Null and Wgs84, leaves coords unconverted.
				switch (epsg)
				{
					case Epsg.Lv95:
						coords = Lv95CoordinatesHelper.Wgs84ToLv95(coords.Longitude, coords.Latitude);
						break;
					case Epsg.Lambert93:
						coords = Lambert93CoordinatesHelper.Wgs84ToLambert93(coords.Longitude, coords.Latitude);
						break;
					case Epsg.Ch1903:
						coords = Lv03_95CoordinatesHelper.Wgs84ToLv03(coords.Longitude, coords.Latitude);
						break;
				}

				// Null is formatted as Wgs84 because the switch left the coordinates unconverted
				// in that case.
				CoordinatesText = coords.CoordinatesToString(epsg == Epsg.Null ? Epsg.Wgs84 : epsg, true);
			}
			else
			{
				CoordinatesText = ResStrings.NotYetLocated_Lbl;
			}
		}

		private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only ValueStr changes trigger a refresh; other field property changes are ignored.
			if (e.PropertyName == nameof(Source.ValueStr))
			{
				RefreshCoordinatesText();
			}
		}

		private bool CanExecuteDisplayOnMap()
		{
			bool val = !string.IsNullOrEmpty(Source.ValueStr);

			return val;
		}

		private void ExecuteDisplayOnMap()
		{
			// The form view model's command does the work, and this control only decides when it
			// is available.
			ViewModel.DisplayOnMapCommand.Execute(null);
		}

		private bool CanExecuteEditCmd()
		{
			var val = !Source.FormFieldDefinition.IsReadOnly;

			return val;
		}

		private void ExecuteEditCmd()
		{
			// When a value already exists, the user must confirm before the editor opens, and
			// answering no does nothing. An empty value opens the editor at once.
			if (!string.IsNullOrEmpty(Source.ValueStr))
			{
				Tools.Messages.MessageHelper.NotificationMessageHelper.Send(new NotificationMessage(ResStrings.ConfirmEditCoordinatesAction_Msg, ResStrings.Coordinates_Lbl, ResStrings.Yes, ResStrings.No,
					userConfirm =>
					{
						if (userConfirm) PushWktEditorPage();
					}));
			}
			else
			{
				PushWktEditorPage();
			}
		}

		private async void PushWktEditorPage()
		{
			var shapes = ViewModel.Source.GetShapes();

			// The editor gets the shapes of the whole object, not just this field. Its extent fits
			// the object's existing shapes, or else falls back to the main map view's current
			// extent.
			var wktEditionInput = new WktEditionInput()
			{
				ObjectId = ViewModel.Source.Id,
				ObjectFieldServerId = Source.Id,
				DefaultMapExtent = ViewModel.Source.HasCoordinates ? ViewModel.Source.GetShapeCoordinatesList().ToMapExtent() : CrossViewModelLocator.Instance.MapViewModel.MapExtent,
				Wkt = WktConverter.GetWkt(shapes),
				ChangeTrackerPopupTtl = ResStrings.WktEditorCancel_Discard_Ttl,
				CanDeleteGeometries = false,
				Callback = ViewModel.OnObjectPlacementValidated
			};

			// The edited geometry comes back through Callback on the view model, not from this
			// call.
			await Navigation.PushModalAsync(new MapWktEditorPage(wktEditionInput));
		}

		private bool CanExecuteNavigateTo()
		{
			// This uses the same rule as displaying on the map: it is enabled only while the field
			// has a value.
			bool val = !string.IsNullOrEmpty(Source.ValueStr);

			return val;
		}

		private void ExecuteNavigateTo()
		{
			ViewModel.NavigateToCommand.Execute(null);
		}
	}
}
