/*
 * Holds the choices gathered while a new object is being created: the chosen form definition and
 * mandant, an optional point, polygon or polyline, and an optional parent field with its sub-form
 * link. CompleteNewObjectCreationContext records the form and mandant and drops the point when the
 * form is not geolocated. When the object comes from a parent field, it also picks the sub-form
 * link that matches the chosen form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition;
using Unit.Common.Model;
using Unit.Common.Model.Map.Shapes;

namespace LanraVel.Client.Common.Domain.Context
{
    public class ObjectCreationContext
    {
        /// <summary>
        /// Set once per instance to a fresh Guid; there is no setter, so it never changes
        /// afterwards.
        /// </summary>
        public Guid ContextId { get; } = Guid.NewGuid();

        public Guid? SelectedFormDefId { get; set; }

        public Guid? SelectedMandantId { get; set; }

        public IList<FormMandantModel> PossibleForms { get; set; } = new List<FormMandantModel>();

        public UnitPoint Coordinates { get; set; }

        public UnitPolygon Polygon { get; set; }

        public UnitPolyline Polyline { get; set; }

        public SelvedexObjectModel ChildObject { get; set; }

        public SelvedexObjectFieldModel ParentObjectField { get; set; }

        public SubFormLinkModel ChoosenSubFormLinkModel { get; set; }


        public ObjectCreationContext()
        {
        }

        public void CompleteNewObjectCreationContext(FormDefinitionModel formDefinition, Guid mandantId)
        {
            // Forwards the definition's Id and IsGeolocated flag to the overload below.
            CompleteNewObjectCreationContext(formDefinition.Id, mandantId, formDefinition.IsGeolocated);
        }

        public void CompleteNewObjectCreationContext(Guid formDefinitionId, Guid mandantId, bool isGeolocated = false)
        {
            SelectedFormDefId = formDefinitionId;
            SelectedMandantId = mandantId;
            if (!isGeolocated)
            {
                // Only the point is cleared here; Polygon and Polyline keep their values.
                Coordinates = null;
            }

            if (ParentObjectField != null)
            {
                // SingleOrDefault leaves null when no link has the chosen SubFormId and throws if
                // two or more links match it.
                ChoosenSubFormLinkModel =
                    ParentObjectField.FormFieldDefinition.SubFormLinks.SingleOrDefault(l => l.SubFormId == SelectedFormDefId);
            }
        }
    }
}
