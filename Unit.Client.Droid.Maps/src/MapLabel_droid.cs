/*
 * Pairs a shared map label model with the Android label marker that displays it; the constructor
 * sets only the model, so Marker stays null until assigned.
 */
using Unit.Client.Droid.Maps.Markers;
using Unit.Common.Model.Map.MapElements;


namespace Unit.Client.Droid.Maps
{
    public class MapLabel_droid
    {
        #region Properties

        public IMapLabel MapLabel { get; set; } = null;

        public LabelMarker_droid Marker { get; set; } = null;

        #endregion


        #region Constructor

        public MapLabel_droid(IMapLabel mapLabel)
        {
            MapLabel = mapLabel;
        }

        #endregion
    }
}
