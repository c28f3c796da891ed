/*
 * Base model that raises PropertyChanged and, when tracking is on, marks itself changed and stamps
 * ChangeDateOffset. Property setters call Set, which ignores equal values and otherwise raises the
 * event with tracking requested. The overload without a flag raises the event but leaves the
 * change state alone. Nothing is raised while EnablePropertyChanged is false, and
 * ActivateTrackChanges turns both flags on. The flags are excluded from JSON.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using Unit.Common.Tools;

namespace LanraVel.Common.Framework.Model
{
    public abstract class NotifyPropertyChangedBaseModel : BaseModel, INotifyPropertyChanged
    {
        [JsonIgnore]
        public abstract bool EnablePropertyChanged { get; set; }

        [JsonIgnore]
        public virtual bool HasChanged { get; set; }
        [JsonIgnore]
        public virtual bool TrackChanges { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void NotifyPropertyChanged(bool trackChanges, [CallerMemberName] string propertyName = null)
        {
            if (EnablePropertyChanged)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

                // Change state is updated only when both the instance's TrackChanges and the
                // caller's flag are true.
                if (TrackChanges && trackChanges)
                {
                    HasChanged = true;
                    ChangeDateOffset = DateTimeOffsetExtension.TruncateMicroseconds(System.DateTimeOffset.Now);
                }
            }
        }

        public virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            NotifyPropertyChanged(false, propertyName);
        }

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses the default comparer, so a reference type without custom equality counts as
            // changed unless the very same instance is assigned.
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            NotifyPropertyChanged(true, propertyName);
            return true;
        }

        public virtual void ActivateTrackChanges()
        {
            TrackChanges = true;
            EnablePropertyChanged = true;
        }
    }
}
