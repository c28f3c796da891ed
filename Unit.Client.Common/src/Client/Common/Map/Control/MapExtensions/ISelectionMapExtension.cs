/*
 * The part of the map that the WKT editor extension uses: its shapes, its selection, its centre
 * and its move events. UnitMapControl implements it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Unit.Common.Model.Map;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map.Shapes;
using Xamarin.Forms.Maps;

namespace Unit.Client.Common.Map.Control.MapExtensions
{
    /// <summary>
    /// The map as the WKT editor extension sees it: its shapes, its selection and its centre.
    /// </summary>
    public interface ISelectionMapExtension
    {
        /// <summary>
        /// Raised with the visible extent once the camera settles.
        /// </summary>
        event EventHandler<MapExtent> MapMoved;

        MapInteractionMode InteractionMode { get; set; }

        Position VisibleCenter { get; set; }

        ObservableCollection<IMapShape> MapShapes { get; }

        IMapShape SelectedMapShape { get; }

        void SelectMapShape(IMapShape mapShape);

        void DeselectMapShape();

        void InvokeMapShapesUpdated(List<IMapShape> mapShapes);

        void InvokeObjectSelected(IMapShape mapShape);

        /// <summary>
        /// Marks the shape as selected and asks the wrapper to draw it that way.
        /// </summary>
        void InvokeMapSelecting(IMapShape mapShape);

        /// <summary>
        /// Keeps the current span unless zoomToPosition is true.
        /// </summary>
        void MoveTo(UnitPoint position, bool zoomToPosition = false);

        void UpdateMapShapes(List<IMapShape> mapShapesToAdd = null, List<IMapShape> mapShapesToRemove = null);
    }
}
