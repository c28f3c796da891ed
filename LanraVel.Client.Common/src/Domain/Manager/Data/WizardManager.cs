/*
 * Copies a list-item choice from a source field to a target field across the inspections that
 * belong to one campaign under the source object's root. Optional settings come from
 * extraParameters, and a code of GR_AWN_01 fills in any that are missing. The wizard checks WRITE
 * permission on the nested object and asks the user to confirm. It then walks every source-form
 * summary, finds the newest matching child target object, may skip it based on a condition flag,
 * and adds a value to the target field. Every object it loads is collected, then passed to Update
 * and disposed while progress is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using LanraVel.Client.Common.Tools.Messages;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.FormDefinition.List;
using LanraVel.Common.Tools;

namespace LanraVel.Client.Common.Domain.Manager.Data
{
    /// <summary>
    /// Holds no fields, so each call to ExecuteWizard works only on its own locals.
    /// </summary>
    public class WizardManager
    {
        /// <summary>
        /// Runs the wizard named by wizardCode against source, reading its settings from
        /// extraParameters by key. Exceptions are caught and shown to the user in a dialog, so
        /// callers never see them thrown.
        /// </summary>
        public static async Task ExecuteWizard(SelvedexObjectModel source, string wizardCode, string extraParameters)
        {
            try
            {
                // Turned on here and turned off in the outer finally, so it is reset on every exit
                // path, including the early returns.
                MessageHelper.ApplicationMessageHelper.SendKeepAppAlive(true);
                // Each lookup is a nullable Guid that stays null when its key is absent, which is
                // why the code below uses ?? and HasValue. targetDefaultValue is compared with
                // item ids in the target field's list.
                var targetFld = ExtraParameterHelper.GetParameterGuidValue(extraParameters, "targetField");
                var sourceFld = ExtraParameterHelper.GetParameterGuidValue(extraParameters, "sourceField");
                var targetDefaultValue = ExtraParameterHelper.GetParameterGuidValue(extraParameters, "targetDefaultValue");
                var condValueField = ExtraParameterHelper.GetParameterGuidValue(extraParameters, "conditionFieldId");
                var condIndexField = ExtraParameterHelper.GetParameterGuidValue(extraParameters, "conditionIndexFieldId");

                var messageTitle = ExtraParameterHelper.GetParameterStringValue(extraParameters, "messageTitle");
                var message = ExtraParameterHelper.GetParameterStringValue(extraParameters, "message");

                // Only parameters the caller left out are replaced, so explicit extra parameters
                // still win. SBM_01 gets no defaults, so it must supply targetField and
                // sourceField or it reaches the configuration-error dialog.
                if (wizardCode == "GR_AWN_01")
                {
                    targetFld ??= new Guid("D216AAE2-71BD-4D59-AC20-A270F2D62F47");
                    sourceFld ??= new Guid("47330684-1147-4E1E-AC77-94FB914D768A");
                    targetDefaultValue ??= new Guid("5E8786E1-17B1-479A-A1E6-6BBFCB022DB6");
                    messageTitle ??= ResStrings.Wizard_Awn_Confirmation_Ttl;
                    message ??= ResStrings.Wizard_Awn_Confirmation_Msg;
                }

                // Owns every object loaded during the run. Each one is updated and disposed in the
                // second loop.
                var copiedFromVgInsps = new List<SelvedexObjectModel>();

                switch (wizardCode)
                {
                    case "SBM_01":
                    case "GR_AWN_01":
                        {
                            // Single throws unless exactly one nested object comes back, and the
                            // outer catch turns that into a dialog.
                            var vgInsp = (await FormDataManager.Instance.GetNestedObjects(source)).Single();
                            copiedFromVgInsps.Add(vgInsp);
                            // Without WRITE permission the wizard stops quietly, with no message,
                            // and disposes the only object loaded so far.
                            if (!vgInsp.UserPermissions.HasFlag(LanraVel.Common.Model.Enums.UserPermission.WRITE))
                            {
                                vgInsp.Dispose();
                                return;
                            }

                            // Falls back to the resource strings when no title or message is
                            // configured for this code.
                            var confirmation = await DialogHelper.DisplayAlert(messageTitle ?? ResStrings.Wizard_Awn_Confirmation_Ttl, message ?? ResStrings.Wizard_Awn_Confirmation_Msg,
                                ResStrings.Ok_Btn, ResStrings.Cancel_Btn);

                            if (!confirmation)
                                return;

                            SelvedexObjectSummary currentSummary = null;
                            // The busy indicator is released in the finally below, whatever the
                            // loop does.
                            var busyHud = await HudHelper.Instance.GetBusyHud();
                            try
                            {
                                if (targetFld == null || sourceFld == null)
                                {
                                    await DialogHelper.DisplayAlert("Configuration error", "The wizard is misconfigured. Extra-parameters must contain targetField, sourceField", "ok");
                                    return;
                                }

                                // Fetches summaries for the whole hierarchy under the root and
                                // keeps only those in the same campaign as the nested object.
                                var roofHierarchy = await FormDataManager.Instance.GetFullHierarchySummaries(source.RootId);
                                var vgInsps = roofHierarchy.Where(s => s.CampaignId == vgInsp.CampaignId).ToList();

                                // Each distinct form definition is fetched once. The target and
                                // source forms are then picked as the single definitions that
                                // contain the configured field ids.
                                var idCfgs = vgInsps.Select(h => h.FormDefinitionId).Distinct().ToList();
                                var fCfgs = await FormDefinitionCacheManager.Instance.GetByIds(idCfgs);
                                // Single throws when zero forms, or more than one, contain the
                                // field id. That failure lands in the catch below while
                                // currentSummary is still null.
                                var targetFrm = fCfgs.Single((f) => f.Fields.Any(f => f.Id == targetFld));
                                var sourceFrm = fCfgs.Single((f) => f.Fields.Any(f => f.Id == sourceFld));
                                var sourceSummaries = vgInsps.Where(o => o.FormDefinitionId == sourceFrm.Id).ToList(); ;
                                var cpt = 0;
                                foreach (var sourceSummary in sourceSummaries)
                                {
                                    currentSummary = sourceSummary;
                                    // Shows a running count, for example "3/10" while handling the
                                    // third of ten source summaries.
                                    await HudHelper.Instance.ShowProgress($"{ResStrings.Working_Hud}\n{++cpt}/{sourceSummaries.Count()}");
                                    var sourceInsp = await FormDataManager.Instance.GetSelvedexObject(sourceSummary.Id);
                                    copiedFromVgInsps.Add(sourceInsp);

                                    // Picks the most recently changed summary whose parent is this
                                    // source and whose form is the target form. First throws when
                                    // there is none, which ends the whole loop through the catch
                                    // below.
                                    var targetbuildingSummary = vgInsps.OrderByDescending(h => h.ChangeDateOffset).First((h) => h.ParentId.HasValue && h.ParentId.Value == sourceSummary.Id && h.FormDefinitionId == targetFrm.Id);
                                    var targetInsp = await FormDataManager.Instance.GetSelvedexObject(targetbuildingSummary.Id);
                                    if (targetInsp == null)
                                        continue;

                                    copiedFromVgInsps.Add(targetInsp);

                                    var targetField = targetInsp.Fields.FirstOrDefault(f => f.FormFieldDefinitionId == targetFld);

                                    // do not overwrite existing data on target field by default behavior (already filled values will not be overwritten)
                                    if (targetField.Values.Count > 0) continue;

                                    // The condition field is looked up first on the source object
                                    // and then on its parent. The parent is loaded only for this
                                    // check and disposed by the using block.
                                    if (condValueField.HasValue)
                                    {
                                        //Conditionflag is on sourceField
                                        //IndexField (optional) to read the actuall flag value from (for multiple boolean values list item, like in NH_UB_HA_WaterTightIsolation_04)

                                        using (var ogRoofInsp = sourceInsp.ParentId.HasValue ? await FormDataManager.Instance.GetSelvedexObject(sourceInsp.ParentId.Value) : null)
                                        {
                                            var conditionField = sourceInsp.Fields.FirstOrDefault(f => f.FormFieldDefinitionId == condValueField.Value)
                                                                    ?? ogRoofInsp?.Fields.FirstOrDefault(f => f.FormFieldDefinitionId == condValueField.Value)
                                                                    ?? throw new NotSupportedException($"The wizard is misconfigured. Unknown WizardConditionFieldId with frfId: {condValueField}");

                                            // Reads the flag from the list item of the field's
                                            // first value. An empty field skips this source.
                                            var conditionValue = conditionField.Values.FirstOrDefault()?.ListItem.Value;
                                            if (conditionValue == null) continue;
                                            // An index field selects one entry of a ';'-separated
                                            // flag value. For example, a condition value "0;1;0"
                                            // with index value "1" becomes "1".
                                            if (condIndexField.HasValue)
                                            {
                                                var conditionIndexField = sourceInsp.Fields.FirstOrDefault(f => f.FormFieldDefinitionId == condIndexField.Value)
                                                                        ?? ogRoofInsp?.Fields.FirstOrDefault(f => f.FormFieldDefinitionId == condIndexField.Value)
                                                                        ?? throw new NotSupportedException($"The wizard is misconfigured. Unknown WizardConditionIndexFieldId with frfId: {condIndexField}");

                                                var conditionIndexValue = conditionIndexField.Values.FirstOrDefault()?.ListItem.Value;
                                                if (conditionIndexValue == null) continue;
                                                if (!int.TryParse(conditionIndexValue, out var index))
                                                    throw new NotSupportedException($"The wizard is misconfigured. Cannot cast value {conditionIndexValue} to index (int) for list item {conditionIndexField.Values.FirstOrDefault().ValueListItemId}");
                                                var values = conditionValue.Split(';');
                                                if (values == null || index >= values.Length)
                                                    throw new NotSupportedException($"The wizard is misconfigured. ColumnIndex {conditionIndexValue} out of array values for list item {conditionIndexField.Values.FirstOrDefault().ValueListItemId} with value {conditionValue}");
                                                conditionValue = values[index];
                                            }
                                            // The chosen flag must parse as an integer. "1" lets
                                            // the copy go ahead, "0" skips this source, and text
                                            // such as "true" throws, which ends the loop through
                                            // the catch below.
                                            if (!int.TryParse(conditionValue, out var conditionValueInt))
                                                throw new NotSupportedException($"The wizard is misconfigured. Cannot cast value {conditionValue} to bool for list item {conditionField.Values.FirstOrDefault().ValueListItemId}");
                                            if (conditionValueInt != 1) continue;
                                        }
                                    }


                                    ListItemValueModel targetListItemVal = null;
                                    // Only a source field whose first value carries a list item id
                                    // counts as filled. Otherwise the default-value branch runs.
                                    var sourceField = sourceInsp.Fields.FirstOrDefault(f => f.FormFieldDefinitionId == sourceFld && f.Values?.FirstOrDefault()?.ValueListItemId != null);

                                    if (sourceField != null)
                                    {
                                        // Maps the source item to the target list by identical
                                        // item id first, then by the first item with the same
                                        // Value text. If neither matches, targetListItemVal stays
                                        // null.
                                        var sourceListItem = sourceField.FormFieldDefinition.List.Items.Single(item => item.Id == sourceField.Values.LastOrDefault()?.ValueListItemId);
                                        var targetListItem = targetField.FormFieldDefinition.List.Items.SingleOrDefault(item => item.Id == sourceListItem.Id)
                                                            ?? targetField.FormFieldDefinition.List.Items.FirstOrDefault((item) => item.Value == sourceListItem.Value);
                                        if (targetListItem != null)
                                            targetListItemVal = ListItemValueModel.NewListItemValue(targetListItem);
                                    }
                                    else
                                    {
                                        // With no source value, the configured default item is
                                        // used. Single throws if that id is not in the target
                                        // list.
                                        if (!targetDefaultValue.HasValue) continue;
                                        targetListItemVal = ListItemValueModel.NewListItemValue(targetField.FormFieldDefinition.List.Items.Single(item => item.Id == targetDefaultValue.Value));
                                    }
                                    targetField.AddNewValue(targetListItemVal);
                                }

                                // Saves the nested object once, after every source has been
                                // processed.
                                await FormDataManager.Instance.OptimizedSaved(vgInsp);
                            }
                            catch (Exception ex)
                            {
                                // currentSummary names the source being handled when the failure
                                // happened, or is null if the failure came before the loop.
                                await DialogHelper.DisplayAlert("Wizard error", $"Wizard failed for {currentSummary}\n\nException details: {ex}", "Ok");
                            }
                            finally
                            {
                                busyHud?.Dispose();
                            }

                            // Runs after both a completed loop and a caught failure, so objects
                            // loaded before an error are still pushed and disposed.
                            busyHud = await HudHelper.Instance.GetBusyHud();
                            try
                            {
                                // cpt is a float so the percentage is not cut off by integer
                                // division. With 4 objects, after the second one cpt is 2 and the
                                // display shows 2/4*100 = 50%.
                                var cpt = 0f;
                                foreach (var insp in copiedFromVgInsps)
                                {
                                    await FormDataManager.Instance.Update(insp);
                                    insp.Dispose();
                                    await HudHelper.Instance.ShowProgress($"{string.Format(ResStrings.ServerSync_Toast, ++cpt)}\n{(int)((cpt / (float)copiedFromVgInsps.Count) * 100)}%");
                                }

                            }
                            finally
                            {
                                busyHud?.Dispose();
                            }
                            break;
                        }
                    // Any code other than the two handled above only reports that it is unknown.
                    default: await DialogHelper.DisplayAlert("Wizard error", $"No matching wizard code {wizardCode} found", "Ok"); break;
                }
            }
            catch (Exception ex)
            {
                // Reports the source, the message and any inner exception for failures the inner
                // catch did not handle.
                await DialogHelper.DisplayAlert("Wizard error", $"{source}\n{ex.Message}\nInner exception{ex.InnerException}", "Ok");
            }
            finally
            {
                // Releases the keep-alive request taken at the start of the method.
                MessageHelper.ApplicationMessageHelper.SendKeepAppAlive(false);
            }
        }
    }
}
