/*
 * Carries the arguments for a geometry editing session, including starting WKT text, and returns
 * the result through the input's Callback. The output is seeded from the input, so the object,
 * field and creation context it belongs to travel with the result.
 */
using System;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Context;
using Unit.Common.Model.Map;

namespace LanraVel.Client.Common.Models.Map.WktEdition
{
    public class WktEditionInput
    {
        public Guid? ObjectId { get; set; }
        public MapExtent DefaultMapExtent { get; set; }
        public bool IsReadOnly { get; set; }
        public Func<WktEditionOutput, Task> Callback { get; set; }
        public string ChangeTrackerPopupTtl;
        public bool CanSaveOnCancelPopup = true;
        public bool CanDeleteGeometries = true;
        public Guid? ObjectFieldServerId { get; set; }
        public ObjectCreationContext ObjectCreationContext { get; set; }
        public string Wkt { get; set; } = string.Empty;
    }

    public class WktEditionOutput
    {
        public Guid? ObjectId { get; set; }
        public bool DiscardChanges { get; set; }
        public bool IsReadOnly { get; set; }
        public string Wkt { get; set; }
        public Guid? ObjectFieldServerId { get; set; }
        public ObjectCreationContext ObjectCreationContext { get; set; }

        /// <summary>
        /// Copies only the identity, read-only and context values. Wkt stays null and
        /// DiscardChanges false until the caller sets them.
        /// </summary>
        public WktEditionOutput(WktEditionInput wktEditionInput)
        {
            ObjectId = wktEditionInput.ObjectId;
            IsReadOnly = wktEditionInput.IsReadOnly;
            ObjectFieldServerId = wktEditionInput.ObjectFieldServerId;
            ObjectCreationContext = wktEditionInput.ObjectCreationContext;
        }
    }
}
