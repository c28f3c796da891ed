/*
 * Reads the ExtraParameter text of a field definition through ExtraParameterHelper into typed
 * properties for colors, a wizard code, clipboard copying and workflow checks. The constructor
 * that takes a field does all the reading in one pass. The color, wizard and clipboard properties
 * are get-only, so they are fixed once construction ends, while the workflow properties keep
 * setters and can still be changed later. FormFieldDefinitionModel starts with an empty instance
 * built by the parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanraVel.Common.Tools;

namespace LanraVel.Common.Model.FormDefinition.ExtraParameters
{
    /// <summary>
    /// This class handles the special parameters of the element
    /// </summary>
    public class ExtraParametersModel
    {

        /// <summary>
        /// Leaves every property at its default: null strings and Guids, an empty target list and
        /// the zero value of ClipboardAction.
        /// </summary>
        public ExtraParametersModel()
        {

        }

        public ExtraParametersModel(FormFieldDefinitionModel sourceField)
        {
            TextColor = ExtraParameterHelper.GetParameterStringValue(sourceField.ExtraParameter, "textColor");
            BackgroundColor = ExtraParameterHelper.GetParameterStringValue(sourceField.ExtraParameter, "backgroundColor");

            WizardCode = ExtraParameterHelper.GetParameterStringValue(sourceField.ExtraParameter, "wizardCode");

            //Copy to clipboard
            var clipboardActionStr = ExtraParameterHelper.GetParameterStringValue(sourceField.ExtraParameter, "clipboardAction");
            // Targets are read only when a clipboard action is present. Without an action,
            // ClipboardAction keeps its default and the target list stays empty.
            if (clipboardActionStr != null)
            {
                // Compares the parameter with the enum names ignoring case, so lower-case text
                // still matches a mixed-case name. If no name matches, item is null and Enum.Parse
                // throws.
                var item = Enum.GetNames(typeof(ClipboardAction)).SingleOrDefault(c => c.ToLower() == clipboardActionStr.ToLower());
                ClipboardAction = (ClipboardAction)Enum.Parse(typeof(ClipboardAction), item);

                var targetGuidList = ExtraParameterHelper.GetParameterStringValue(sourceField.ExtraParameter, "clipboardTargets");
                if (targetGuidList != null)
                {
                    // Targets are Guid texts separated by semicolons, and each segment becomes one
                    // Guid, so two Guids joined by ';' give a list of two. Any segment that is not
                    // valid Guid text makes new Guid throw.
                    ClipboardFieldsTarget = targetGuidList.Split(';').Select(t => new Guid(t)).ToList();
                }
            }

            //Workflow
            WorkflowDataCheck_ActivationFieldId = ExtraParameterHelper.GetParameterGuidValue(sourceField.ExtraParameter, "WorkflowDataCheck_ActivationField");
            // Read as a Guid, like the activation field, so the activation value is an identifier
            // rather than free text.
            WorkflowDataCheck_ActivationValue = ExtraParameterHelper.GetParameterGuidValue(sourceField.ExtraParameter, "WorkflowDataCheck_ActivationValue");

            WorkflowRequiredFieldId = ExtraParameterHelper.GetParameterGuidValue(sourceField.ExtraParameter, "workflowRequiredFieldId");
            WorkflowErrorTitle = ExtraParameterHelper.GetParameterStringValue(sourceField.ExtraParameter, "WorkflowErrorTitle");
            WorkflowErrorMessage = ExtraParameterHelper.GetParameterStringValue(sourceField.ExtraParameter, "WorkflowErrorMessage");

            WorkflowWarningCountEmpty_SubformFieldId = ExtraParameterHelper.GetParameterGuidValue(sourceField.ExtraParameter, "WorkflowWarningCountEmpty_SubformFieldId");
            WorkflowWarningCountEmpty_Title = ExtraParameterHelper.GetParameterStringValue(sourceField.ExtraParameter, "WorkflowWarningCountEmpty_Title");
            WorkflowWarningCountEmpty_Message = ExtraParameterHelper.GetParameterStringValue(sourceField.ExtraParameter, "WorkflowWarningCountEmpty_Message");
        }

        public string TextColor { get; }
        public string BackgroundColor { get; }

        /// <summary>
        /// Starts empty and is replaced only in the constructor, when clipboardTargets is present.
        /// </summary>
        public List<Guid> ClipboardFieldsTarget { get; } = new List<Guid>();

        public string WizardCode { get; }

        public ClipboardAction ClipboardAction { get; }

        public Guid? WorkflowRequiredFieldId { get; set; }

        public string WorkflowErrorTitle { get; set; }

        public string WorkflowErrorMessage { get; set; }

        public Guid? WorkflowDataCheck_ActivationFieldId { get; set; }

        public Guid? WorkflowDataCheck_ActivationValue { get; set; }

        public Guid? WorkflowWarningCountEmpty_SubformFieldId { get; set; }

        public string WorkflowWarningCountEmpty_Title { get; set; }

        public string WorkflowWarningCountEmpty_Message { get; set; }
    }

}
