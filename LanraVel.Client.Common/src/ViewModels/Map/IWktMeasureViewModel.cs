/*
 * Contract for the measuring view model: its events tell the map to start, place, undo or end
 * point placement and to clear shapes, and the On... methods let the map report cleared shapes,
 * updated elements and clicks back.
 */
using System;
using System.Collections.Generic;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map.Shapes;

namespace LanraVel.Client.Common.ViewModels.Map
{
    /// <summary>
    /// View model of the map measurement tool, as seen by the map control.
    /// </summary>
    public interface IWktMeasureViewModel
    {
        event EventHandler<bool> StartPlaceNewPositions;

        event EventHandler PlaceNewPosition;

        event EventHandler UndoLastPlacedPosition;

        event EventHandler<bool> EndPlaceNewPositions;

        event EventHandler ClearEditionShapes;

        List<UnitPoint> DrawingPositions { get; set; }

        bool IsSelectedPointAtExtremity { get; set; }

        bool IsCreatingNewShape { get; set; }

        void OnEditionShapesCleared();

        void OnMapElementsUpdated(List<IMapShape> mapShapes);

        void OnMapClicked();
    }
}
