/*
 * Wraps a map layer model as a selectable menu entry, copying its layer name and its initial
 * selection state when the item is built. Later IsSelected changes go through the base model's Set
 * and are not written back to Source.
 */
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.Map;

namespace LanraVel.Client.Common.Views.Map
{
    public class MapMaterialMenuItem : NotifyPropertyChangedBaseModel
    {
        #region Fields

        public override bool EnablePropertyChanged { get; set; } = true;

        #endregion

        #region Properties

        public string Name
        {
            get;
            set;
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                Set(ref _isSelected, value);
            }
        }


        public MapLayerModel Source
        {
            get;
            set;
        }

        #endregion

        #region Constructor

        public MapMaterialMenuItem(MapLayerModel source)
        {
            // A null source fails here, since LayerName is read right away.
            Source = source;
            Name = source.LayerName;
            _isSelected = source.IsSelected;
        }

        #endregion
    }
}
