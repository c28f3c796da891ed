/*
 * Pairs a shared map shape model with its Android summary marker and the native polygons and
 * polylines drawn for it.
 */
using System.Collections.Generic;
using Unit.Client.Droid.Maps.Markers;
using Unit.Common.Model.Map.MapElements;

namespace Unit.Client.Droid.Maps
{
    public class MapShape_droid
    {
        #region Properties

        public IMapShape MapShape { get; set; } = null;

        //----------------------------------

        public SummaryMarker Marker { get; set; } = null;

        //----------------------------------

        public List<UnitPolygon_droid> Polygons { get; } = new List<UnitPolygon_droid>();

        /// <summary>
        /// Both lists are get-only and created with the object, so they are never null and callers
        /// fill them in place rather than replacing them.
        /// </summary>
        public List<UnitPolyline_droid> Polylines { get; } = new List<UnitPolyline_droid>();

        #endregion


        #region Constructor

        public MapShape_droid(IMapShape mapObject)
        {
            MapShape = mapObject;
        }

        #endregion
    }
}
