/*
 * Copies or pastes sibling field values through a clipboard kept in a shared singleton. The source
 * field's extra parameters choose the action and list the target field definition ids. A copy
 * replaces the stored entries with the target fields, in list order. A paste writes each stored
 * entry into the target at the same position. Toasts report an empty clipboard or too few entries,
 * and a success message follows a completed pass.
 */
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.FormDefinition.ExtraParameters;
using LanraVel.Client.Common.Tools.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanraVel.Client.Common.Domain.Manager.Data
{
    public class ClipboardManager : SingletonBase<ClipboardManager>, ISingletonManageable
    {
        /// <summary>
        /// Entries are matched by position, so entry i feeds the i-th target of a later paste. The
        /// list lives as long as the singleton.
        /// </summary>
        private List<SelvedexObjectFieldModel> _clipboardValues = new List<SelvedexObjectFieldModel>();

        public async System.Threading.Tasks.Task CopyPaste(SelvedexObjectFieldModel sourceField)
        {
            var selvedexObject = sourceField.SelvedexObject;
            var additionalParameters = sourceField.FormFieldDefinition.ExtraParametersModel;

            // A field with no extra parameters, or with action None, does nothing and shows no
            // message.
            if (additionalParameters == null || additionalParameters.ClipboardAction == ClipboardAction.None)
                return;

            // Clearing before the loop means the clipboard holds only this copy's targets.
            if (additionalParameters.ClipboardAction == ClipboardAction.Copy)
                this._clipboardValues.Clear();

            if (additionalParameters.ClipboardAction == ClipboardAction.Paste
                && this._clipboardValues.Count == 0)
            {
                await HudHelper.Instance.Toast("Clipboard is empty, nothing to paste!");
                return;
            }

            for (int i = 0; i < additionalParameters.ClipboardFieldsTarget.Count; i++)
            {
                var fieldTarget = additionalParameters.ClipboardFieldsTarget[i];
                // Targets are looked up by definition id among the fields of the source field's
                // own object.
                var target = selvedexObject.Fields.SingleOrDefault(f => f.FormFieldDefinitionId == fieldTarget);

                if (additionalParameters.ClipboardAction == ClipboardAction.Copy)
                    this._clipboardValues.Add(target);
                else if (additionalParameters.ClipboardAction == ClipboardAction.Paste)
                {
                    // For example, with 2 stored entries and 3 targets, targets 0 and 1 are
                    // pasted, and target 2 shows the toast and returns. The earlier pastes stay
                    // and no success message appears.
                    if (i > this._clipboardValues.Count - 1)
                    {
                        await HudHelper.Instance.Toast("Wrong paste configuration: more fields expected than clipboard content");
                        return;
                    }

                    target.SetValueFromField(this._clipboardValues[i]);
                }
            }

            if (additionalParameters.ClipboardAction == ClipboardAction.Copy)
                await HudHelper.Instance.DisplaySuccess("Values copied to clipboard");
            else if (additionalParameters.ClipboardAction == ClipboardAction.Paste)
                await HudHelper.Instance.DisplaySuccess("Values successfully pasted");
        }
    }
}
