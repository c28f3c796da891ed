/*
 * A form field view for a Bezugspunkt that shows the point's coordinates as LV95 text and lets the
 * user place it on the map. The constructor binds the view to the field model, subscribes to its
 * PropertyChanged and fills the label and coordinate text, and Dispose removes that subscription.
 * Every property change on the field recomputes CoordinatesText, which raises its own notification
 * for the bindings. The nested converter does the same WGS84-to-LV95 formatting for bindings that
 * pass a BezugspunktModel.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition.List;
using LanraVel.Common.WebApi;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map.Coordinates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitBezugspunkt
    {
        public UnitBezugspunkt(FormViewModel viewModel, SelvedexObjectFieldModel field)
            : base(viewModel)
        {
            Source = field;
            // The binding context is set before InitializeComponent, so the XAML bindings resolve
            // against the field model from the start.
            BindingContext = Source;

            // Set Databindings for CONTROL to ViewModel
            BindToViewModel();

            // Setting up event subscriptions for source:
            Source.PropertyChanged += Source_PropertyChanged;
            InitializeComponent();

            // LlbBpNumber is created by InitializeComponent, so this line must come after it.
            LlbBpNumber.Text = string.Format(ResStrings.Bezugspunkt_Lbl, field.FormFieldDefinition.GetName(viewModel.CodeLanguage));

            Source.FormFieldDefinition.List = new ListModel();
            // Fills the text once, because no PropertyChanged has fired yet.
            RefreshCoordinatesText();
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            // Guards the unsubscribe in case Source was never set.
            if (Source != null)
            {
                // Remove event subscriptions for source:
                Source.PropertyChanged -= Source_PropertyChanged;
            }

            base.Dispose();
        }

        /// <summary>
        /// Called if source changed so that we can refresh our controls
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Source_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The property name is not checked, so any change on the field recomputes the text.
            RefreshCoordinatesText();
        }

        /// <summary>
        /// Converts the Coordinates to a string in LV95 for display
        /// </summary>   
        private void RefreshCoordinatesText()
        {
            // convert to LV95
            var result = string.Empty;

            // If Bezugspunkt is null or has no coordinates, coord is null and the text stays
            // empty.
            UnitPoint coord = Source.Bezugspunkt?.GetCoordinates();
            if (coord != null)
            {
                // The stored WGS84 point is passed longitude first, then latitude, before
                // formatting as LV95.
                result = MapCoordinatesHelper.CoordinatesToString(Lv95CoordinatesHelper.Wgs84ToLv95(coord.Longitude, coord.Latitude), Unit.Common.Enum.Epsg.Lv95, false);
            }

            CoordinatesText = result;
        }

        private string _coordinatesText;

        public string CoordinatesText
        {
            get => _coordinatesText;

            set
            {
                _coordinatesText = value;
                // The change is raised on every set, even when the value is the same.
                OnPropertyChanged();
            }
        }

        private void GetBpOnMapClicked(object sender, System.EventArgs e)
        {
            ViewModel.PlaceBezugspunkt(Source.Bezugspunkt);
        }

        public void LoadAxisReferencePoints(ObservableCollection<ReferencePoint> refPoints)
        {
        }

        public class BpCoordinatesConverter : IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
            {
                var result = string.Empty;

                // Get Source
                if (value is not BezugspunktModel source)
                {
                    // A null value also fails the type test, so null shows this text rather than
                    // an empty string.
                    return "wrong type";
                }

                UnitPoint coord = source?.GetCoordinates();
                if (coord != null)
                {
                    result = MapCoordinatesHelper.CoordinatesToString(Lv95CoordinatesHelper.Wgs84ToLv95(coord.Longitude, coord.Latitude), Unit.Common.Enum.Epsg.Lv95, false);
                }

                return result;
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
            {
                // The converter only works one way, from model to text.
                throw new System.NotSupportedException();
            }
        }
    }
}
