/*
 * Builds a vertical stack of dynamic field groups for a form, with one nested container per
 * dynamic field. Rendering follows a fixed order: BeginRendering empties the list, AddNewExpander
 * creates a UnitGroup or UnitExpanderControl by field type and makes it current,
 * AddToCurrentExpander fills that current container, and CloseRendering adds each stored container
 * to the stack's children. Appearance events and field lookups are forwarded to every stored
 * container.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.FormFields.Interfaces;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition.Layout;

namespace LanraVel.Client.Common.Views.Form.FormFields.List
{
    public class DynamicFieldsContainer : StackLayout, IFormFieldsContainer
    {
        public Guid TabId { get; set; }
        public SelvedexObjectFieldModel Source { get; set; }
        public LayoutFieldModel FieldLayout { get; set; }
        public FormViewModel FormViewModel { get; }
        /// <summary>
        /// Holds containers in creation order, which sets both the order of Children after
        /// CloseRendering and the order of GetAllFields results.
        /// </summary>
        private List<IFormFieldsContainer> _containers = new List<IFormFieldsContainer>();
        /// <summary>
        /// Holds the container most recently created by AddNewExpander, so AddToCurrentExpander
        /// always fills the latest one.
        /// </summary>
        private IFormFieldsContainer _currentContainer;

        public DynamicFieldsContainer(FormViewModel formViewModel)
        {
            this.FormViewModel = formViewModel;
            Orientation = StackOrientation.Vertical;
        }

        public void OnAppearing()
        {
            foreach (var c in _containers)
            {
                c.OnAppearing();
            }
        }

        public void OnDisappearing()
        {
            foreach (var c in _containers)
            {
                c.OnDisappearing();
            }
        }

        public void Dispose()
        {
            _containers.Clear();
        }

        /// <summary>
        /// Any field type other than UnitGroup or UnitExpander throws before anything is stored, so
        /// the list and the current container stay unchanged.
        /// </summary>
        public void AddNewExpander(DynamicFieldModel dynamicField, FormViewModel formViewModel)
        {
            switch (dynamicField.FieldDefinition.FieldType)
            {
                case FormFieldType.UnitGroup:
                    _currentContainer = new UnitGroup(formViewModel, dynamicField);
                    break;

                case FormFieldType.UnitExpander:
                    _currentContainer = new UnitExpanderControl(formViewModel, dynamicField);
                    break;

                default:
                    throw new NotSupportedException(
                        $"Field type {dynamicField.FieldDefinition} not supported as dynamic field on FieldDefId {dynamicField.FieldDefinitionId}");
            }

            _containers.Add(_currentContainer);
        }

        public void AddToCurrentExpander(List<IFormFieldControl> controls)
        {
            // The current container is null only until the first AddNewExpander call.
            if (_currentContainer == null)
            {
                throw new NotSupportedException("Call AddExpander before calling AddToCurrentExpander");
            }
            _currentContainer.AddControls(controls);
        }

        /// <summary>
        /// Always throws, because controls are added only through the nested containers.
        /// </summary>
        public void AddControls(List<IFormFieldControl> children)
        {
            throw new NotImplementedException("Use AddNewExpander and AddToCurrentExpander methods");
        }

        /// <summary>
        /// Concatenates each container's fields; for example, containers holding 2 and 3 fields
        /// give a list of 5, with the first container's fields first.
        /// </summary>
        public List<IFormFieldControl> GetAllFields()
        {
            var result = new List<IFormFieldControl>();

            foreach (IFormFieldsContainer formFieldsContainer in _containers)
            {
                result.AddRange(formFieldsContainer.GetAllFields());
            }

            return result;
        }

        public void BeginRendering()
        {
            _containers.Clear();
        }

        public void CloseRendering()
        {
            // The cast requires every stored container to be a View, or it throws
            // InvalidCastException.
            _containers.ForEach(c => this.Children.Add((View)c));
        }
    }
}
