using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Tools.Helpers;
using static LanraVel.Client.Common.Tools.Messages.Message;
using static LanraVel.Client.Common.Tools.Messages.MessageHelper;
using LanraVel.Client.Common.Views.Form.Coordinator;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition;

namespace LanraVel.Client.Common.Domain.Formula
{
	public class FormulaManager : SingletonBase<FormulaManager>, ISingletonManageable
	{		
		private readonly Dictionary<Guid, IDictionary<Guid, FormulaExpression>> _formulasByObject = new Dictionary<Guid, IDictionary<Guid, FormulaExpression>>();
		private readonly List<SelvedexObjectFieldModel> _listeningArguments = new List<SelvedexObjectFieldModel>();
		private List<Guid> _dynamicRegisteredObjects = new List<Guid>();
		public string LanguageCode { get; set; }
		public bool IsInitializing { get; set; }
		public bool LockEvaluate { get; set; }

		/// <summary>
		/// Initialize formulas of an object. Creates all formula expressions and registers the formulas that must update automatically (binds property changed). 
		/// Must be called before manually evaluating formulas.
		/// </summary>
		/// <param name="selvedexObject"></param>
		/// <param name="languageCode"></param>
		public async Task InitFormulas(SelvedexObjectModel selvedexObject, string languageCode)
		{
			try
			{
				// Each object is initialized only once, and its entry stays until Dispose. Adding
				// the empty dictionary before RegisterFields is required, because RegisterField
				// and GetFormulaExpressionForField index _formulasByObject by object id and would
				// throw on a missing key.
				if(_formulasByObject.ContainsKey(selvedexObject.Id))
					return;

				_formulasByObject.Add(selvedexObject.Id, new Dictionary<Guid, FormulaExpression>());

				AppLogManager.Log($"Init formulas for object {selvedexObject}", AppLogManager.LogType.Formula, LogLevel.Info);

				// IsInitializing stays true through EvaluateAll, so post-rendering formulas are
				// deferred. The finally block resets it even if registration or evaluation throws.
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
		/// Evaluates all registered formulas (i.e. only those which must update automatically).
		/// </summary>
		/// It is totally unexpected for formula exceptions to happen here, i.e. "normally" wrong formula definitions should be
		/// catched during RegisterField because all formulas that must be evaluated during the actual binding time are registered
		/// during RegisterField. We don't want the app to crash in case we miss something if we would just rethrow the exception. So we
		/// set the ErrorMessage of the field that we identified as the evaluation source to display the exception cause to the User.
		/// <param name="selvedexObject"></param>
		public async Task EvaluateAll(SelvedexObjectModel selvedexObject)
		{
			if(!_formulasByObject.ContainsKey(selvedexObject.Id))
				throw new NotSupportedException($"Cannot {nameof(EvaluateAll)} formula for {selvedexObject}. " +
				                                $"Formulas have not been initialized for this object.");

			// Fields are evaluated in Order, so a formula that reads an earlier computed field
			// sees its new value.
			foreach (var field in selvedexObject.Fields.OrderBy(f => f.Order))
			{
				if (!IsToEvaluate(field))
					continue;
				try
				{
					await EvaluateField(field);
				}
				catch (Exception e)
				{
					// An exception here is shown on the field and reported. It does not stop the
					// remaining fields from being evaluated.
					field.ErrorMessage = e.Message;
					SingletonBase<AppCenterManager>.Instance.Report(e, null, nameof(EvaluateAll));
				}
			}
		}

		public async Task InitFormulasDynamicFields(SelvedexObjectModel selvedexObject)
		{
			if (_dynamicRegisteredObjects.Contains(selvedexObject.Id))
				return;

			RegisterDynamicFields(selvedexObject.DynamicFields);
			_dynamicRegisteredObjects.Add(selvedexObject.Id);

			await EvaluateDynamics(selvedexObject.DynamicFields);
		}

		/// <summary>
		/// Dispose all formula expressions of this object.
		/// </summary>
		/// <param name="selvedexObjectId"></param>
		public void Dispose(Guid selvedexObjectId)
		{
			// Dispose can be called for objects that were never initialized, or that only have
			// dynamic fields registered. In those cases it does nothing.
			if (!_formulasByObject.ContainsKey(selvedexObjectId) && !_dynamicRegisteredObjects.Contains(selvedexObjectId))
				return;

			AppLogManager.Log($"Clearing formula for object {selvedexObjectId}", AppLogManager.LogType.Formula, LogLevel.Info);

			var args = _listeningArguments.Where(a => a.SelvedexObjectId == selvedexObjectId).ToList();

			foreach (var argField in args)
			{
				// Each argument field is unsubscribed and its FormulaArgumentOf list is cleared.
				// Otherwise later edits would re-evaluate disposed formulas and keep the fields
				// alive through the singleton.
				argField.PropertyChanged -= ArgumentFieldOnPropertyChanged;
				argField.FormulaArgumentOf.Clear();
			}
			_listeningArguments.RemoveAll(args.Contains);


			if (_formulasByObject.TryGetValue(selvedexObjectId, out var objectFormulas))
			{
				foreach (var formulaExpression in objectFormulas.Values)
				{
					formulaExpression.Dispose();
				}
				_formulasByObject.Remove(selvedexObjectId);
			}

			if (_dynamicRegisteredObjects.Contains(selvedexObjectId))
				_dynamicRegisteredObjects.Remove(selvedexObjectId);
		}

		/// <summary>
		/// Registers the fields to a formula so they can be subscribed to the PropertyChanged event. 
		/// If the field has a formula, all its formula arguments (fields) will also be registered.
		/// Additionally, Formula Expression will be created for all fields with formulas and held in memory until dispose.
		/// </summary>
		/// <param name="fields"></param>
		public void RegisterFields(IList<SelvedexObjectFieldModel> fields)
		{
			foreach (var field in fields)
			{
				if (!field.FormFieldDefinition.HasFormula())
					continue;
				if (field.FormFieldDefinition.FormulaDefinition.StartsWith("CONCAT_BTN"))
					continue;
				RegisterField(field);
			}
		}

		public void RegisterDynamicFields(IList<DynamicFieldModel> dynamics)
		{
			foreach (var @dynamic in dynamics)
			{
				RegisterFields(@dynamic.StandardFields);
				RegisterDynamicFields(@dynamic.DynamicFields);
			}
		}

		/// <summary>
		/// Registers the fields to a formula so they can be subscribed to the PropertyChanged event. 
		/// If the field has a formula, all its formula arguments (fields) will also be registered.
		/// Additionally, Formula Expression will be created for all fields with formulas and held in memory until dispose.
		/// </summary>
		/// <param name="fieldModel"></param>
		/// <param name="listenPropertyChanged"></param>
		public bool RegisterField(SelvedexObjectFieldModel fieldModel, bool listenPropertyChanged = true)
		{
			if (!fieldModel.FormFieldDefinition.HasFormula())
			{
				fieldModel.ErrorMessage = "FormulaRegistry can only register fields with a defined formula";
				throw new FormulaException("FormulaRegistry can only register fields with a defined formula", nameof(RegisterField));
			}

			// Registering a field a second time is a no-op that returns true. In that case no
			// extra subscriptions are made.
			if (GetFormulaExpressionForField(fieldModel) != null)
				return true;

			try
			{
				var formulaExpression = new FormulaExpression(fieldModel, LanguageCode);
				_formulasByObject[fieldModel.SelvedexObjectId].Add(fieldModel.FormFieldDefinitionId, formulaExpression);

				if (listenPropertyChanged)
				{
					foreach (var argField in formulaExpression.GetAllFieldsArguments())
					{
						// Each argument field is subscribed only once, even when several formulas
						// use it. The field still adds every dependent formula to its
						// FormulaArgumentOf list.
						if(!_listeningArguments.Any(a => a.Id == argField.Id))
						{
							AppLogManager.Log($"{fieldModel.SelvedexObject.Number} {fieldModel.FormFieldDefinition?.DefaultOrder}: Subscribing to PropertyChanged for argument {argField.FormFieldDefinition?.DefaultOrder}. Formula: {formulaExpression}", 
								AppLogManager.LogType.Formula, LogLevel.Verbose);
							argField.PropertyChanged += ArgumentFieldOnPropertyChanged;
							_listeningArguments.Add(argField);
						}

						argField.FormulaArgumentOf.Add(fieldModel);
					}
				}

				return true;
			}
			catch (FormulaException e)
			{
				ErrorMessageHelper.Send(new ErrorMessage("Register formula failed", e.ErrorMessage));
				fieldModel.ErrorMessage = e.ErrorMessage;
				return false;
			}
		}

		/// <summary>
		/// Registers a field without subscribing to its argument fields, if it hasn't been so, yet, and evaluates it.
		/// </summary>
		/// <param name="fieldModel"></param>
		public async Task EvaluateNotRegistered(SelvedexObjectFieldModel fieldModel)
		{
			// Registering with listenPropertyChanged set to false means the field is computed now
			// but is not recomputed when its arguments change.
			RegisterField(fieldModel, false);
			await EvaluateField(fieldModel);
		}

		/// <summary>
		/// Evaluates the formulas of the dynamic fields and of their nested dynamic fields.
		/// </summary>
		private async Task EvaluateDynamics(IList<DynamicFieldModel> dynamics)
		{
			foreach (var @dynamic in dynamics.OrderBy(d => d.Order))
			{
				foreach (var field in @dynamic.StandardFields.OrderBy(f => f.Order))
				{
					if (!IsToEvaluate(field))
						continue;
					try
					{						
						await EvaluateField(field);
					}
					catch (Exception e)
					{
						field.ErrorMessage = e.Message;
						SingletonBase<AppCenterManager>.Instance.Report(e, null, nameof(EvaluateDynamics));
					}
				}

				await EvaluateDynamics(@dynamic.DynamicFields);
			}
		}

		/// <summary>
		/// Fetches the formulaExpression of a field.
		/// Evaluates the formula based on the current values of its arguments and updates the value.
		/// </summary>
		public async Task EvaluateField(SelvedexObjectFieldModel fieldModel)
		{
			var formulaExpr = GetFormulaExpressionForField(fieldModel);
			// A field that has a formula but no registered expression is a caller error, so it
			// throws. CONCAT_BTN formulas are never registered, so they pass here and return
			// harmlessly once the null expression is seen below.
			if (formulaExpr == null && fieldModel.FormFieldDefinition.FormulaDefinition != null && !fieldModel.FormFieldDefinition.FormulaDefinition.StartsWith("CONCAT_BTN"))
				throw new Exception($"Cannot evaluate field model {fieldModel.FormFieldDefinitionId} - {fieldModel.FormFieldDefinition.NameDe} because it has not been registered");

			if (LockEvaluate)
				return;

			// While either this manager or the visibility manager is initializing, post-rendering
			// formulas are held back. PostFormRenderingEvaluate runs them once the form is drawn.
			if (IsInitializing || SingletonBase<FormulaVisibilityManager>.Instance.IsInitializing)
			{
				if (formulaExpr != null && formulaExpr.IsPostFormRenderingFormula())
					return;
			}

			try
			{
				// The error is cleared before the null check, so evaluating an unregistered field
				// still clears a stale error message.
				fieldModel.ErrorMessage = null;

				if (formulaExpr == null)
					return;

				AppLogManager.Log($"{fieldModel.SelvedexObject.Number} {fieldModel.FormFieldDefinition?.DefaultOrder}: Evaluating {formulaExpr}",  AppLogManager.LogType.Formula, LogLevel.Debug);
				var result = await formulaExpr.Evaluate();

				// RefreshView formulas are evaluated only for their side effects, so their result
				// is never written.
				if (fieldModel.FormFieldDefinition.FieldType == FormFieldType.RefreshView)
					return;

				AppLogManager.Log($"{fieldModel.SelvedexObject.Number} {fieldModel.FormFieldDefinition?.DefaultOrder}: Result: {result ?? "NULL"} for {formulaExpr}- {result?.GetType()}", AppLogManager.LogType.Formula, LogLevel.Debug);

				// A null result means the inputs are not available. A field that already holds a
				// value is reset along with its children, but default values are not restored for
				// the field itself.
				if (result == null)
				{
					//when relevant values are not available, reset the field and its children
					if (fieldModel.HasValue)
					{
						await ResetFieldValues(fieldModel, fieldModel.SelvedexObject, false);
					}
					return;
				}

				if (result is bool)
				{
					// For field show/hide functions, the boolean controls visibility, not the
					// value. Bool fields store the result, and any other field type treats the
					// result as visibility.
					bool bResult = (bool)result;

					// Tab formulas change a tab's visibility, not this field. They are skipped
					// until the form coordinator has finished initializing this object, and the
					// tab id is read from the first argument, which must evaluate to a Guid or the
					// cast throws.
					if (formulaExpr.Function == FormulaFunctions.IF_SHOW_TAB || formulaExpr.Function == FormulaFunctions.IF_HIDE_TAB ||
						formulaExpr.Function == FormulaFunctions.IF_SHOW_TAB_VP)
					{
						if (!FormCoordinator.Instance.IsInitializeDone(fieldModel.SelvedexObjectId))
							return;

						var tabId = (Guid)await formulaExpr.Arguments[0].GetValue();
						FormCoordinator.Instance.SetIsTabVisible(fieldModel.SelvedexObjectId, tabId, bResult);
						return;
					}

					//The hide and show formula functions for fields use boolean operators, but that does not mean that the result should be put into a bool fieldmodel.
					if (formulaExpr.Function == FormulaFunctions.IF_HIDE_FIELD_VP || formulaExpr.Function == FormulaFunctions.IF_SHOW_FIELD_VP ||
						formulaExpr.Function == FormulaFunctions.IF_HIDE_FIELD || formulaExpr.Function == FormulaFunctions.IF_SHOW_FIELD)
					{
						if (fieldModel.IsVisible != bResult)
						{
							fieldModel.IsVisible = bResult;
						}
					}
					else if (fieldModel.FormFieldDefinition.FieldType == FormFieldType.BooleanField ||
						fieldModel.FormFieldDefinition.FieldType == FormFieldType.BooleanAndCommentField)
					{
						fieldModel.ValueBl = bResult;
					}
					else
					{
						fieldModel.IsVisible = bResult;
					}

					return;
				}
					
				
				var resultStr = result.ToString();

				switch (fieldModel.FormFieldDefinition.FieldType)
				{
					case FormFieldType.NoteField:
					case FormFieldType.TextField:
						fieldModel.ValueStr = resultStr;
						break;
					case FormFieldType.NumericField:
					case FormFieldType.NumericWithoutUnitField:
						// An empty result leaves the numeric field empty instead of setting it to
						// 0. For example, "" becomes null, while "12.5" becomes 12.5 when it
						// parses under the current culture.
						if (String.IsNullOrEmpty(resultStr))//quick and dirty hack to treat empty numeric fields as expected (not 0 but empty)
						{
							fieldModel.ValueNum = null;
							break;
						}

						if(decimal.TryParse(resultStr, out var resultDecimal))
							fieldModel.ValueNum = resultDecimal;
						else
							throw new FormulaException($"Failed to convert result value {resultStr} to numeric value", nameof(EvaluateField));

						break;
					case FormFieldType.DateAndTimeField:
					case FormFieldType.DateField:
						// A result that is not a DateTimeOffset sets the date to null, with no
						// error.
						fieldModel.ValueDtOffset = result as DateTimeOffset?;
						break;
					case FormFieldType.HyperLinkField:
						fieldModel.ValueStr = resultStr;
						break;
					case FormFieldType.SingleListField:
					case FormFieldType.SingleSelectableListField:
					case FormFieldType.TickListField:
					case FormFieldType.MultiListField:
						fieldModel.SetListValueFrom(result, LanguageCode);
						break;
					case FormFieldType.DrawField:
					case FormFieldType.MapField:
					case FormFieldType.RefreshView:
					case FormFieldType.PdfViewer:
					case FormFieldType.NestedPdfViewer:
						break;
					default:
						// Any other field type cannot take a non-bool result. The FormulaException
						// is caught below and shown as the field's error message.
						throw new FormulaException("Failed to convert found list item value to numeric value", nameof(EvaluateField));
				}
			}
			catch (FormulaException e)
			{
				fieldModel.ErrorMessage = e.ErrorMessage;
			}
		}

		public async Task PostFormRenderingEvaluate(Guid selvedexObjectId)
		{
			if (!_formulasByObject.ContainsKey(selvedexObjectId))
				return;

			var postRenderingFormulas = _formulasByObject[selvedexObjectId].Where(kv => kv.Value.IsPostFormRenderingFormula());

			foreach (var formula in postRenderingFormulas)
			{
				// Post-rendering formulas go through EvaluateField. Callers are expected to have
				// cleared IsInitializing first, or these formulas return without evaluating.
				await EvaluateField(formula.Value.SourceField);
			}
		}

		private FormulaExpression GetFormulaExpressionForField(SelvedexObjectFieldModel field)
		{
			// This throws KeyNotFoundException when the field's object has not been initialized.
			_formulasByObject[field.SelvedexObjectId].TryGetValue(field.FormFieldDefinitionId, out var formulaExpression);
			return formulaExpression;
		}

		private bool IsToEvaluate(SelvedexObjectFieldModel field)
		{
			// Fields already showing an error are skipped, so a broken formula is not retried on
			// every pass.
			if (!string.IsNullOrEmpty(field.ErrorMessage))
				return false;
			if (!field.FormFieldDefinition.HasFormula())
				return false;
			// Fields that already have a value keep it, unless their formula starts with
			// GET_VALUE_FROM_PARENT_FORCE.
			if (field.HasValue && !field.FormFieldDefinition.FormulaDefinition.StartsWith("GET_VALUE_FROM_PARENT_FORCE"))
				return false;//already has a value and is not a forced formula

			if (field.FormFieldDefinition.FormulaDefinition.StartsWith("CONCAT_BTN"))
				return false;//must not update automatically

			return true;
		}

		/// <summary>
		/// This handler is async void because it is an event handler. RunSafe is there so that
		/// exceptions from it do not escape unobserved.
		/// </summary>
		private async void ArgumentFieldOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			await TaskHelper.RunSafe(async () =>
			{
				var argField = (SelvedexObjectFieldModel)sender;
				AppLogManager.Log("ArgumentFieldOnPropertyChanged for " + argField.SelvedexObject.Number + " " + argField.FormFieldDefinition?.DefaultOrder, AppLogManager.LogType.Formula, LogLevel.Verbose);
				// The dependents list is copied first, because evaluating a dependent can change
				// FormulaArgumentOf while the loop is still running over it.
				foreach (var fieldModel in argField.FormulaArgumentOf.ToList()) //copy list to avoid modifying exceptions
				{
					AppLogManager.Log("ArgumentFieldOnPropertyChanged, reevaluating formula on field " + fieldModel.SelvedexObject.Number + " " + fieldModel.FormFieldDefinition?.DefaultOrder, AppLogManager.LogType.Formula, LogLevel.Verbose);

					await EvaluateField(fieldModel);
				}
			}, false);
		}

		private async Task ResetFieldValues(SelvedexObjectFieldModel field, SelvedexObjectModel selvedexObject, bool restoreDefaultValue = true)
		{
			if (field.HasValue)
			{
				field.ValueNum = null;
				field.ValueStr = null;
				field.ValueDtOffset = null;
				field.ValueBl = null;
				field.ValueWkt = null;
				field.Values.Clear();
				// Clearing a collection does not raise a change notification for the property
				// itself. Listeners, including other formulas, are notified explicitly here.
				field.NotifyPropertyChanged(nameof(field.Values));
			}

			var fieldDef = field.FormFieldDefinition;
			if (fieldDef == null)
				return;

			if (restoreDefaultValue)
			{
				field.SetDefaultValue();
			}


			// Child fields are always reset with their defaults restored, even when the parent is
			// not. Children that are missing from the object are skipped.
			foreach (var childFieldDef in fieldDef.Children)
			{
				var childField = selvedexObject.Fields.FirstOrDefault(f => f.FormFieldDefinitionId == childFieldDef.Id);

				if (childField == null) continue;

				await ResetFieldValues(childField, selvedexObject);
			}
		}	
	}
}
