/*
 * Extends the field base for fields that hold other fields in a Grid. Callers can gather every
 * nested field and ask whether any of them has a value. GetAllFields flattens the grid tree, and
 * HasAnyChildValue scans that flat list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.FormFields.Interfaces;
using LanraVel.Client.Common.Views.Form.FormFields.List;
using LanraVel.Common.Model.Enums;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Form.FormFields.Base
{
    public abstract class FormFieldsContainerBase : FormFieldControlBase, IFormFieldsContainer
    {
        protected FormFieldsContainerBase(){}
        protected FormFieldsContainerBase(FormViewModel viewModel): base(viewModel){}

        public abstract Grid GridContainer { get; }
        public abstract void AddControls(List<IFormFieldControl> children);
        
        
        public List<IFormFieldControl> GetAllFields()
        {
            // Children of the grid that don't implement IFormFieldControl are skipped.
            var fieldControls = GridContainer.Children.OfType<IFormFieldControl>().ToList();
            
            // Loops over a snapshot, since the list grows inside the loop. The result lists direct
            // children first, then each container's descendants. Containers stay in the result
            // too.
            foreach (var container in fieldControls.OfType<IFormFieldsContainer>().ToList())
            {
                fieldControls.AddRange(container.GetAllFields());
            }
            return fieldControls;
        }

        /// <summary>
        /// Check whether container has any child fields with value
        /// </summary>
        /// <param name="frfIds">childe filter to be used when checking. Null If do not want to filter</param>
        public bool HasAnyChildValue(List<Guid> frfIds = null)
        {
            
            foreach (var fc in GetAllFields())
            {
                // Exact type match, so subclasses of DynamicFieldsContainer are still checked.
                // Every other field must have a Source.
                if (fc.GetType() == typeof(DynamicFieldsContainer)) continue;
                if (fc.Source.FormFieldDefinition.FieldType == FormFieldType.Dynamic)continue;
                // An empty list filters out every field, so the result is false. With ids {A},
                // where A has no value and B has one, the result is also false.
                if (frfIds != null && !frfIds.Contains(fc.Source.FormFieldDefinitionId)) continue;
                if (fc.Source.HasValue)
                { 
                    return true;
                }
            }

            return false;
        }
    }
}
