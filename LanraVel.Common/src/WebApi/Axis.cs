using System;
using System.Collections.ObjectModel;

namespace LanraVel.Common.WebApi
{
    /// <summary>
    /// An axis of the linear reference system with its reference points.
    /// </summary>
    public class Axis
    {
        public Guid Id { get; set; }
        public string Nummer { get; set; }
        public string Name { get; set; }
        public ObservableCollection<ReferencePoint> RefPoints { get; set; } = new ObservableCollection<ReferencePoint>();
    }
}
