/*
 * Places labels over a map. CalculateLabelPosition reads the current extent's deltas and turns
 * their product into a collision box width rounded to hundreds.
 */
using System.Collections.Generic;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map;
using Unit.Common.Services.Interfaces;
using System;

namespace Unit.Common.Services
{
    public class MapLabelService : IMapLabelService
    {
        #region Private Constants
        private const int DEFAULT_LABEL_WIDTH = 60;
        private const int LABEL_HEIGHT = 5;
        private const double LABEL_LIMIT = 0.2;
        #endregion

        #region Constructor
        public MapLabelService()
        {
        }
        #endregion

        #region Public Functions
        public void DrawLabels(Xamarin.Forms.Maps.Map Map)
        {
        }
        #endregion

        #region Private Functions
        private void DrawLabel(Xamarin.Forms.Maps.Map Map)
        {
        }

        /// <summary>
        /// Calculate the label position
        /// </summary>
        public void CalculateLabelPosition(Xamarin.Forms.Maps.Map Map, MapExtent mapExtent, List<IMapLabel> labels)
        {
            double XDelta, YDelta;

            XDelta = mapExtent.Xdelta;
            YDelta = mapExtent.YDelta;
            
            //Calculate the collision box width
            int BoxWidth = (int)Math.Round(XDelta * YDelta / 300 * LABEL_LIMIT / 100) * 100;

            int i = labels.Count;
        }
        #endregion
    }
}
