/*
 * Two-way contract for editing WKT map shapes. Its events announce editing steps: the edition
 * shapes changed, a point was deleted or deselected, a segment was deselected or split, modifying
 * or placing positions started or ended, the last placement was undone, and shapes were cleared.
 * The On… methods take in map input such as the selected shape, the pin index, segment selection,
 * cleared or updated shapes and map clicks. DrawingPositions and the state flags hold the shared
 * editing state.
 */
using System;
using System.Collections.Generic;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map.Shapes;

namespace LanraVel.Client.Common.ViewModels.Map
{
    /// <summary>
    /// Common view model for all components relating to the edition of WKT map shapes.
    /// </summary>
	public interface IWktEditorViewModel
	{
        event EventHandler<List<IMapShape>> EditionShapesChanged;

        event EventHandler DeleteSelectedPoint;

        event EventHandler DeselectPosition;

        event EventHandler DeselectSegment;

        event EventHandler SplitSelectedSegment;

        event EventHandler StartModifySelectedPosition;

        event EventHandler<bool> EndModifySelectedPosition;

        event EventHandler<bool> StartPlaceNewPositions;

        event EventHandler PlaceNewPosition;

        event EventHandler UndoLastPlacedPosition;

        event EventHandler<bool> EndPlaceNewPositions;

        event EventHandler ClearEditionShapes;

        event EventHandler ClearDrawingShape;

        List<UnitPoint> DrawingPositions { get; set; }

        bool IsSelectedPointAtExtremity { get; set; }

        bool IsCreatingNewShape { get; set; }

        bool IsPlacingPoints { get; set; }


        void OnSelectedMapShapeChanged(IMapShape mapShape);

        /// <summary>
        /// The selected position is identified by its pin index, not by a coordinate.
        /// </summary>
        void OnSelectedPositionChanged(int pinIndex);

        void OnSegmentSelected();

        void OnEditionShapesCleared();

        void OnMapElementsUpdated(List<IMapShape> mapShapes);

        void OnMapClicked();
    }
}
