/*
 * Disposable scope that suspends notifications on a model. By default it switches
 * EnablePropertyChanged off. With blockOnlyChangeState it switches only TrackChanges off, so
 * events still fire without marking the model changed. Dispose restores the saved value and then
 * drops the model reference.
 */
using System;

namespace LanraVel.Common.Framework.Model
{
  /// <summary>
  /// Block the NotifyPropertyChanged
  /// </summary>
  public class PropertyChangedLocker : IDisposable
    {
        private NotifyPropertyChangedBaseModel _model;
        private readonly bool _blockOnlyChangeState;
        private readonly bool _initalEnablePropertyChangedValue;
        private readonly bool _initalTrackChangesValue;

        /// <summary>
        /// Initialize a new instance
        /// </summary>
        public PropertyChangedLocker(NotifyPropertyChangedBaseModel model, bool blockOnlyChangeState = false)
        {
            _model = model;
            _blockOnlyChangeState = blockOnlyChangeState;
            _initalEnablePropertyChangedValue = _model.EnablePropertyChanged;
            _initalTrackChangesValue = _model.TrackChanges;

            if (_blockOnlyChangeState)
            {
                _model.TrackChanges = false;
            }
            else
            {
                _model.EnablePropertyChanged = false;
            }
        }

        /// <summary>
        /// Free all datas
        /// </summary>
        public void Dispose()
        {
            if (_blockOnlyChangeState)
            {
                _model.TrackChanges = _initalTrackChangesValue;
            }
            else if(_initalEnablePropertyChangedValue)
            {
                // Only true is restored: if the flag was false on entry, the false set in the
                // constructor already equals the saved value.
                _model.EnablePropertyChanged = true;
            }

            _model = null;
        }
    }
}
