using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Helpers;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Tools.Extensions;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition;
using SkiaSharp;
using FormulaFunctions = LanraVel.Common.Model.Enums.FormulaFunctions;

namespace LanraVel.Client.Common.Domain.Formula
{
    /// <summary>
    /// Manages visibility formulas of all the fields for one selvedexObject.
    /// One FormulaVisibilityManager instance has to be created for each open selvedexObject
    /// ObserveObject hould be previously initialized with registering related formulas.
    ///     To init all object's fields, use the InitFormulas(). It initializes IsVisible for all the fields from thee generation
    ///     To init a list of fields, use Register
    ///  
    /// This FormulaRegistryManager allows to Evaluate the formula of the object fields if the IsVisible property depends on it
    /// Evaluate is needed when IsVisible property changes, when the field has no value nor an error, and all its arguments' fields are initialized.
    /// </summary>
    public class FormulaVisibilityManager : SingletonBase<FormulaVisibilityManager>, ISingletonManageable
    {
        /// <summary>
        /// Contains by SelvedexObject every field Formula
        /// </summary>
        private readonly Dictionary<Guid, IDictionary<Guid, FormulaExpression>> _formulasByObject = new Dictionary<Guid, IDictionary<Guid, FormulaExpression>>();
        /// <summary>
        /// Argument fields whose PropertyChanged is hooked, across all objects; each field appears
        /// at most once, so it is subscribed only once.
        /// </summary>
        private readonly List<SelvedexObjectFieldModel> _listeningArguments = new List<SelvedexObjectFieldModel>();
        /// <summary>
        /// Objects whose dynamic fields have been registered; these are tracked apart from
        /// _formulasByObject, so Dispose has to clear both.
        /// </summary>
        private List<Guid> _dynamicRegisteredObjects = new List<Guid>();

        public string LanguageCode { get; set; }

        /// <summary>
        /// Indicates whether the FormulaVisibilityManager is currently initializing.
        /// Initialize with the InitFormulas(selvedexObject)
        /// </summary>
        public bool IsInitializing { get; set; }

        /// <summary>
        /// Indicates if the evaluation of the formulas is locked
        /// </summary>
        public bool LockEvaluate { get; set; }

        /// <summary>
        /// Returns a registered Formula
        /// </summary>
        /// <param name="selvedexObjectField"></param>
        /// <returns>the field Formula or null if not registered</returns>
        private FormulaExpression GetFormulaExpressionForField(SelvedexObjectFieldModel selvedexObjectField)
        {
            // The indexer throws KeyNotFoundException if the object was never initialised; only a
            // missing field entry yields null.
            _formulasByObject[selvedexObjectField.SelvedexObjectId].TryGetValue(selvedexObjectField.FormFieldDefinitionId, out var formulaExpression);
            return formulaExpression;
        }

        /// <summary>
        /// A field is evaluated only when it has a visibility formula, no error and no value yet,
        /// so a field already in error is not evaluated again here.
        /// </summary>
        private bool IsToEvaluate(SelvedexObjectFieldModel field) =>
            string.IsNullOrEmpty(field.ErrorMessage) && field.FormFieldDefinition.HasVisibilityFormula() && !field.HasValue;

        /// <summary>
        /// Does nothing if the object is already known, so it can be called again safely; call
        /// Dispose first to rebuild the formulas.
        /// </summary>
        public async Task InitFormulas(SelvedexObjectModel selvedexObject, string languageCode)
        {
            try
            {
                //ignore the init if the formula manager has already been initialized
                if (_formulasByObject.ContainsKey(selvedexObject.Id))
                {
                    return;
                }

                // The dictionary has to be added before RegisterFields, because RegisterField adds
                // entries to it by index.
                _formulasByObject.Add(selvedexObject.Id, new Dictionary<Guid, FormulaExpression>());
                AppLogManager.Log(string.Format("Init Visibility formulas for object {0}", selvedexObject),
                    AppLogManager.LogType.Formula,
                    Microsoft.AppCenter.LogLevel.Info
                );
                // While this is set, Evaluate skips post-rendering formulas;
                // PostFormRenderingEvaluate runs them later.
                IsInitializing = true;

                LanguageCode = languageCode;
                RegisterFields(selvedexObject.Fields);
                await EvaluateAll(selvedexObject);
            }
            finally
            {
                IsInitializing = false;
            }
        }

        /// <summary>
        /// Throws unless InitFormulas has run for this object. Fields go in ascending Order, and a
        /// failing field gets its message set without stopping the others.
        /// </summary>
        public async Task EvaluateAll(SelvedexObjectModel selvedexObject)
        {
            if (!_formulasByObject.ContainsKey(selvedexObject.Id))
            {
                throw new NotSupportedException(string.Format("Cannot EvaluateAll formula for {0}. Formulas have not been initialized for this object.", selvedexObject));
            }

            foreach (var field in selvedexObject.Fields.OrderBy(f => f.Order))
            {
                if (!IsToEvaluate(field))
                {
                    continue;
                }

                try
                {
                    await Evaluate(field);
                }
                catch (Exception e)
                {
                    field.ErrorMessage = e.Message;
                    AppCenterManager.Instance.Report(e);
                }
            }
        }
        
        /// <summary>
        /// The formula dictionary of the object has to exist already, since RegisterField writes
        /// into it; a second call for the same object does nothing.
        /// </summary>
        public async Task InitFormulasDynamicFields(SelvedexObjectModel selvedexObject)
        {
            if (_dynamicRegisteredObjects.Contains(selvedexObject.Id))
            {
                return;
            }

            RegisterDynamicFields(selvedexObject.DynamicFields);
            _dynamicRegisteredObjects.Add(selvedexObject.Id);
            await EvaluateDynamics(selvedexObject.DynamicFields);
        }

        /// <summary>
        /// Removes all the registered formula of the SelvedexObject
        /// </summary>
        public void Dispose(Guid selvedexObjectId)
        {
            if (!_formulasByObject.ContainsKey(selvedexObjectId) && !_dynamicRegisteredObjects.Contains(selvedexObjectId))
            {
                return;
            }

            var toBeRemovedFields = _listeningArguments.Where(a => a.SelvedexObjectId == selvedexObjectId).ToList();

            foreach (var selvedexObjectFieldModel in toBeRemovedFields)
            {
                selvedexObjectFieldModel.PropertyChanged -= ArgumentFieldOnPropertyChanged;
                // This clears every dependant, including any from other objects that listened to
                // this field.
                selvedexObjectFieldModel.VisibilityFormulaArgumentOf.Clear();
            }
            _listeningArguments.RemoveAll(toBeRemovedFields.Contains);

            if (_formulasByObject.TryGetValue(selvedexObjectId, out var formula))
            {
                foreach (var formulaExpression in formula.Values)
                {
                    formulaExpression.Dispose();
                }

                _formulasByObject.Remove(selvedexObjectId);
            }

            if (_dynamicRegisteredObjects.Contains(selvedexObjectId))
            {
                _dynamicRegisteredObjects.Remove(selvedexObjectId);
            }
        }

        /// <summary>
        /// Register a list of fields containing a visibility formula
        /// </summary>
        /// <param name="fields">should contain Visibility Formulas</param>
        public void RegisterFields(IList<SelvedexObjectFieldModel> fields)
        {
            foreach (var field in fields)
            {
                if (!field.FormFieldDefinition.HasVisibilityFormula())
                {
                    continue;
                }

                RegisterField(field);
            }
        }

        public void RegisterDynamicFields(IList<DynamicFieldModel> dynamics)
        {
            foreach (var dynamicField in dynamics)
            {
                RegisterFields(dynamicField.StandardFields);
                RegisterDynamicFields(dynamicField.DynamicFields);
            }
        }

        /// <summary>
        /// Registers the field and creates it's FormulaExpression
        /// </summary>
        /// <param name="fieldModel"></param>
        /// <param name="listenPropertyChanged"></param>
        /// <returns>true if the Field was successfully registered (has been added to the list of registered fields)</returns>
        public bool RegisterField(SelvedexObjectFieldModel fieldModel, bool listenPropertyChanged = true)
        {
            // Throws for fields without a visibility formula, while a FormulaException from
            // parsing is stored on the field instead; returns false only in that case.
            if (!fieldModel.FormFieldDefinition.HasVisibilityFormula())
            {
                throw new Exception("FormulaRegistry can only register fields with a defined visibility formula");
            }

            // Registering twice does nothing: the expression that exists is kept and no listener
            // is added again.
            if (GetFormulaExpressionForField(fieldModel) != null)
            {
                return true;
            }

            try
            {
               
                var formulaExpression = new FormulaExpression(fieldModel, LanguageCode, true);
                _formulasByObject[fieldModel.SelvedexObjectId].Add(fieldModel.FormFieldDefinitionId, formulaExpression);

                if (listenPropertyChanged)
                {
                    // we want to know if a formula argument triggers a change in our FormulaExpression
                    foreach (var argumentField in formulaExpression.GetAllFieldsArguments())
                    {
                        // if the argument was already registered, there's no need to register it twice
                        if (!_listeningArguments.Contains(argumentField))
                        {
                            argumentField.PropertyChanged += ArgumentFieldOnPropertyChanged;
                            _listeningArguments.Add(argumentField);
                        }

                        // The field can now evaluate when this argument changes
                        argumentField.VisibilityFormulaArgumentOf.Add(fieldModel);
                    }
                }
                return true;
            }
            catch (FormulaException e)
            {
                fieldModel.ErrorMessage = e.ErrorMessage;
                return false;
            }
        }

        /// <summary>
        /// async void event handler; RunSafe handles failures so that they do not escape to the
        /// event source. Every property change, not just the value, re-evaluates all dependants.
        /// </summary>
        private async void ArgumentFieldOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            await TaskHelper.RunSafe(async () =>
            {
                var argumentField = (SelvedexObjectFieldModel)sender;
                // Hier haben wir geprüft ob eine Formel Expression sich auf ein Feld bezieht und dieses geändert wird.
                // Falls ja wird geprüft ob die sichtbarkeit des Feldes gändert werden soll.
                foreach (var selvedexObjectFieldModel in argumentField.VisibilityFormulaArgumentOf)
                {
                    await Evaluate(selvedexObjectFieldModel);
                }
            }, false);
        }

        /// <summary>
        /// The field is registered without listeners, so it is not re-evaluated when its arguments
        /// change later.
        /// </summary>
        public async Task EvaluateNotRegistered(SelvedexObjectFieldModel fieldModel)
        {
            RegisterField(fieldModel, false);
            await Evaluate(fieldModel);
        }

        /// <summary>
        /// Walks the nested dynamic fields depth first, each level in ascending Order; errors are
        /// only reported, with no ErrorMessage set.
        /// </summary>
        public async Task EvaluateDynamics(IList<DynamicFieldModel> dynamics)
        {
            foreach (DynamicFieldModel dynamicField in dynamics.OrderBy(d => d.Order))
            {
                foreach (var field in dynamicField.StandardFields.OrderBy(f => f.Order))
                {
                    if (!IsToEvaluate(field))
                    {
                        continue;
                    }

                    try
                    {
                        await Evaluate(field);
                    }
                    catch (Exception e)
                    {
                        AppCenterManager.Instance.Report(e);
                    }
                }
                await EvaluateDynamics(dynamicField.DynamicFields);
            }
        }

        /// <summary>
        /// Evaluate the visibility formula expression of an selvedexObject field
        /// </summary>
        /// <param name="fieldModel"></param>
        public async Task Evaluate(SelvedexObjectFieldModel fieldModel)
        {
            var formulaExpr = GetFormulaExpressionForField(fieldModel);
            if (formulaExpr == null)
            {
                throw new Exception($"Cannot evaluate field model {fieldModel.FormFieldDefinitionId} - {fieldModel.FormFieldDefinition.NameDe} because it has not been registered");
            }

            try
            {
                if (LockEvaluate)
                {
                    return;
                }

                if (IsInitializing || FormulaManager.Instance.IsInitializing)
                {
                    if (formulaExpr.IsPostFormRenderingFormula())
                    {
                        return;
                    }
                }

                // The old error is cleared first, so a successful run removes a stale message.
                fieldModel.ErrorMessage = null;
                var result = await formulaExpr.Evaluate();
                // Results that are not bool leave IsVisible unchanged.
                if (result is bool bResult)
                {
                    fieldModel.IsVisible = bResult;
                    if (formulaExpr.Function == FormulaFunctions.SetVisibleTab || 
                        formulaExpr.Function == FormulaFunctions.SetEnabledTab || 
                        formulaExpr.Function == FormulaFunctions.SetEnableVisibleTab)
                    {
                        // IsVisible is already set at this point; only the tab update is skipped
                        // while the coordinator is not ready.
                        if (!SingletonBase<Views.Form.Coordinator.FormCoordinator>.Instance.IsInitializeDone(fieldModel.SelvedexObjectId))
                        {
                            // Form Coordinator is not reaady. Try again later.
                            return;
                        }

                        // The first argument of a tab function has to evaluate to a boxed Guid
                        // that identifies the tab; any other type throws InvalidCastException.
                        var tabTitle = (Guid)await formulaExpr.Arguments[0].GetValue();
                        SingletonBase<Views.Form.Coordinator.FormCoordinator>.Instance.SetIsTabVisible(fieldModel.SelvedexObjectId, tabTitle, bResult);
                    }
                }
            }
            catch (FormulaException e)
            {
                fieldModel.ErrorMessage = e.ErrorMessage;
            }
        }

        /// <summary>
        /// Runs the deferred formulas once the form is drawn; objects that were never initialised
        /// are ignored.
        /// </summary>
        public async Task PostFormRenderingEvaluate(Guid selvedexObjectId)
        {
            if (!_formulasByObject.ContainsKey(selvedexObjectId))
            {
                return;
            }

            var formulasPostRendering = _formulasByObject[selvedexObjectId].Where(kv => kv.Value.IsPostFormRenderingFormula());
            foreach (var kv in formulasPostRendering)
            {
                await Evaluate(kv.Value.SourceField);
            }
        }
    }
}
