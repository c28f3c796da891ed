/*
 * Base for view models driven by a menu graph whose nodes are keyed by an enum. The derived class
 * builds the graph in LoadMenuGraph, which the base constructor calls. MenuActionExecute moves
 * through the graph and reports the new node, and two helpers check whether the drawn shapes can
 * be accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unit.Client.Common.Map.Control;
using Unit.Common.Framework.Graph;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map;

namespace LanraVel.Client.Common.ViewModels.Map
{
    public abstract class WktBaseViewModel<TMenuEnum> : BaseViewModel where TMenuEnum : Enum
    {
        protected bool _isLoaded { get; set; }
        protected Graph<TMenuEnum> _graph { get; set; }

        public List<IMapShape> MapElements { get; set; } = new List<IMapShape>();

        public WktBaseViewModel()
        {
            // Runs before any derived constructor body, so LoadMenuGraph cannot rely on fields
            // that constructor sets.
            LoadMenuGraph();
        }

        protected abstract void LoadMenuGraph();


        /// <summary>
        /// Passes the action's ToString() to MoveTo. OnMenuChanged fires, with a null sender, only
        /// when the move succeeds and silency is false.
        /// </summary>
        public async Task MenuActionExecute<TAction>( TAction action, bool silency = false, bool force = false )
        {
            if ( await _graph.MoveTo( action!.ToString(), silency, force ) )
            {
                if ( !silency )
                {
                    OnMenuChanged?.Invoke( null, _graph.GetCurrentNode() );
                }
            }
        }

        public event EventHandler<TMenuEnum> OnMenuChanged;

        protected bool CheckMapElementsValids()
        {
            // Flattens each element into its shapes and rejects the set if any geopath shape is
            // not valid. Other shapes always pass.
            return MapElements.SelectMany( MapShapeHelper.GetShapes ).All( shape => ( shape is not IGeopathMapElement geopathMap ) || geopathMap.IsValid() );
        }

        /// <summary>
        /// False whenever creation mode is off. Selection passes with any number of points, a line
        /// needs at least 2 and an area at least 3.
        /// </summary>
        protected bool CheckIsCreatingNewShapeValid( bool isCreatingModeActivated, MapInteractionMode interactionMode, List<UnitPoint> drawingPositions )
        {
            if ( isCreatingModeActivated )
            {
                if ( ( interactionMode == MapInteractionMode.Selection ) ||
                     ( interactionMode == MapInteractionMode.LineCreation && drawingPositions.Count() >= 2 ) ||
                     ( interactionMode == MapInteractionMode.AreaCreation && drawingPositions.Count() >= 3 ) )
                {
                    return true;
                }
            }
            return false;
        }
    }
}
