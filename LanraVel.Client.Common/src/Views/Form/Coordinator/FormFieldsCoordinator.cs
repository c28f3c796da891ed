using System;
using System.Collections.Generic;
using System.Linq;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Views.Form.FormFields;
using LanraVel.Client.Common.Views.Form.FormFields.Interfaces;
using LanraVel.Client.Common.Views.Form.FormFields.Map;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.WebApi;
using Unit.Common.Enum;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map.Coordinates;

namespace LanraVel.Client.Common.Views.Form.Coordinator
{
    /// <summary>
    /// One registry per selvedex object, keyed by its id; each entry holds the checkbox radio groups
    /// and the Bezugspunkt controls of that object's form.
    /// </summary>
    public class FormFieldsCoordinator : SingletonBase<FormFieldsCoordinator>, ISingletonManageable
    {
        private Dictionary<Guid, FormFieldContainer> _globalRegistry = new Dictionary<Guid, FormFieldContainer>();
        private bool _isProcessingValues;
        
        /// <summary>
        /// Get and Create (if needed and asked)
        /// </summary>
        private FormFieldContainer GetControlsContainer(Guid selvedexObjectId, bool createIfNotExists = false)
        {
            _globalRegistry.TryGetValue(selvedexObjectId, out var container);
            if (container == null && createIfNotExists)
            {
                container = new FormFieldContainer();
                _globalRegistry.Add(selvedexObjectId, container); // add de container to respective SelvedexObjectRegistry
            }

            return container;
        }

        /// <summary>
        /// Drops every registered control of the object; an unknown id is a no-op.
        /// </summary>
        public void Clear(Guid selvedexObjectId)
        {
            var container = GetControlsContainer(selvedexObjectId,
                false); // not created if not exist, since we want to clear it ...
            if (container != null)
            {
                container.Clear(); // clear radiobutton coordination and bezugspunkt controls registry for the form field group
                _globalRegistry.Remove(selvedexObjectId); // remove de container from the coordinator
            }
        }

        /// <summary>
        /// FormFieldsCoordinator can manage different kinds of form field type. So ControlsContainer is a Generic shoot for each type collection
        /// But it can be specialized by adding specific Register method with its specific 2 params signature
        /// </summary>
        /// <param name="fieldView">RadioButton or Bezugspunkt</param>
        /// <param name="field">field definition of the form field</param>
        public void Register(IFormFieldControl fieldView, SelvedexObjectFieldModel field)
        {
            var container = GetControlsContainer(field.SelvedexObjectId, true); // get and create if not exist

            switch (field.FormFieldDefinition.FieldType)
            {
                case FormFieldType.Checkbox:
                    // A checkbox field only joins a radio group when its view is a UnitCheckbox
                    // and its definition has a parent; the parent id is the group key.
                    if (!(fieldView is UnitCheckbox checkboxView))
                        return;
                    
                    if (!field.FormFieldDefinition.ParentId.HasValue)
                        return;

                    var radiobuttonGroupId = field.FormFieldDefinition.ParentId.Value;
                    if (!container.RadioButtons.ContainsKey(radiobuttonGroupId))
                        container.RadioButtons.Add(radiobuttonGroupId, new List<UnitCheckbox>());

                    container.RadioButtons[radiobuttonGroupId].Add(checkboxView);
                    
                    break;
                
                case FormFieldType.Bezugspunkt:
                    // The cast throws if a Bezugspunkt field comes with a view of another type.
                    container.Bezugspunkts.Add((UnitBezugspunkt)fieldView);
                    break;
            }
        }

        /// <summary>
        /// This function must be called by map09 tool or by any control which allow a user to chose in the map an axis to
        /// locate a "bezugpunkt"
        /// </summary>
        public async void GeolocatedAxisSelected(SelvedexObjectFieldModel field, Axis axis)
        {
            if (axis == null)
                return;

            // The axis id comes from the first value's external item id; a field with no values or
            // no external id leaves every Bezugspunkt untouched.
            var axisId = field.Values.Select(f => f.ValueExternalItemId).FirstOrDefault();
            if (!axisId.HasValue)
                return;

            // Created by Register; if nothing was registered for this object the container is null
            // here.
            var container = GetControlsContainer(field.SelvedexObjectId);
            if (container == null)
                return;

            // Find the bp field group which concerns the axis only
            foreach (var bpControl in container.Bezugspunkts.Where(bpCtl =>
                bpCtl.Source?.Bezugspunkt?.GetGeolocatedAxisId() == axisId))
            {
                var bpSource = bpControl.Source.Bezugspunkt;

                bpSource.AxisId = axisId;

                // Bezugspunkt localization
                if (bpSource.CoordinateX.HasValue && bpSource.CoordinateY.HasValue)
                {
                    //Transform coordinates
                    // WGS84 to swiss
                    UnitPoint newPoint = MapCoordinatesHelper.ConvertCoordinates(
                        new UnitPoint(bpSource.CoordinateX.Value,
                            bpSource.CoordinateY.Value), Epsg.Wgs84, Epsg.CH1903Plus);

                    // From Swiss to Meter relative to axis
                    LinearPoint linearPoint = await ApiService.GetFor<IInfKubaRbbsApi>()
                        .TransformXyToLinearPointAsync(newPoint.Longitude, newPoint.Latitude, axisId.Value);

                    // A null result keeps the previous reference point and meters instead of
                    // clearing them.
                    if (linearPoint != null)
                    {
                        // U, V and W are the meter values relative to the returned reference point
                        // on the axis.
                        bpSource.ExternId = linearPoint.RefPoint.Id;
                        bpSource.Nummer = linearPoint.RefPoint.Name;
                        bpSource.MeterU = linearPoint.U;
                        bpSource.MeterV = linearPoint.V;
                        bpSource.MeterW = linearPoint.W;
                    }
                }
                
                bpControl.LoadAxisReferencePoints(axis.RefPoints);
                // The Bezugspunkt object is changed in place, so no setter fires; this
                // notification makes the bindings read it again.
                bpSource.Field.NotifyPropertyChanged(nameof(bpSource.Field.Bezugspunkt)); // force bindings
            }
        }

        /// <summary>
        /// This function must be called when a checkbox value is changed. 
        /// It will automatically manage the "radio button" behavior between multiple checkboxes that belong to a same radio group.
        /// </summary>
        public void HasCheckBoxChanged(UnitCheckbox checkBox)
        {
            var field = checkBox.Source;
            if (field == null)
                return;

            // Unchecking the other boxes below raises this handler again for each of them; the
            // flag stops that re-entry.
            if (_isProcessingValues) // prevent recursive
                return;

            // Changes are ignored until the tab is set up, so values loaded while the tab
            // initializes never uncheck each other.
            if (checkBox.TabId == Guid.Empty)
                return;
            
            if(!FormCoordinator.Instance.IsTabInitializationDone(field.SelvedexObjectId, checkBox.TabId))
                return;
            
            // Only checkboxes with a parent group act as radio buttons; a field of type
            // RadioButton is skipped.
            if (field.FormFieldDefinition.FieldType == FormFieldType.RadioButton || !field.FormFieldDefinition.ParentId.HasValue)
                return;

            _isProcessingValues = true;
            try
            {
                var radioGroupId = field.FormFieldDefinition.ParentId.Value;

                // The indexer throws if the group was never registered; it never yields null for
                // an existing key.
                var radioButtons = GetControlsContainer(field.SelvedexObjectId).RadioButtons[radioGroupId];
                if (radioButtons == null)
                    return;

                // if checkbox is checked, uncheck all other checkboxes
                if (field.ValueBl.HasValue && field.ValueBl.Value)
                {
                    // Materialized with ToList so that setting ValueBl, which can raise handlers,
                    // does not run while the query is being enumerated.
                    foreach (var r in radioButtons.Where(r => r.Source != null && r.Source.FormFieldDefinitionId != field.FormFieldDefinitionId &&
                                                              r.Source.ValueBl.HasValue && r.Source.ValueBl.Value).ToList())
                    {
                        r.Source.ValueBl = false;
                    }
                }
            }
            finally
            {
                // Reset in finally so an exception does not leave every later checkbox change
                // ignored.
                _isProcessingValues = false;
            }
        }
        
        private class FormFieldContainer
        {
            public void Clear()
            {
                RadioButtons.Clear();
                Bezugspunkts.Clear();
            }

            /// <summary>
            /// Handle all radiobuttons which belong to one or many RadioButton groups.
            /// It keeps track of checkbox group which define a RadioButton group. A radio group manage multiple checkboxes.
            /// key is groupGuid
            /// </summary>
            public Dictionary<Guid, List<UnitCheckbox>> RadioButtons { get; } =
                new Dictionary<Guid, List<UnitCheckbox>>();

            public List<UnitBezugspunkt> Bezugspunkts { get; } = new List<UnitBezugspunkt>();
        }
    }
}
