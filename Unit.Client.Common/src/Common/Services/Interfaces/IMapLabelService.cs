/*
 * Declares label drawing on a Xamarin.Forms map and positioning of a label list within a map
 * extent.
 */
using System.Collections.Generic;
using Unit.Common.Model.Map;
using Unit.Common.Model.Map.MapElements;

namespace Unit.Common.Services.Interfaces
{
    public interface IMapLabelService
    {
        void DrawLabels(Xamarin.Forms.Maps.Map Map);

        void CalculateLabelPosition(Xamarin.Forms.Maps.Map Map, MapExtent mapExtent, List<IMapLabel> labels);
    }
}
