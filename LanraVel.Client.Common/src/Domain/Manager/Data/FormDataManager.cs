/*
 * Holds loaded form-data objects in an in-memory cache keyed by id and manages their life from
 * creation to deletion. GetSelvedexObject lets only one load per id run at a time, takes the
 * object from the cache or the local store, and calls PrepareUsage. PrepareUsage binds the form
 * definition, creates missing fields and resolves workflow status and value references; on request
 * it also sets up formulas and dynamic fields. UpdateLocal and Update write objects to the local
 * store and the summary repository, refresh the parent's subform list and queue server sync. Cache
 * entries leave through Dispose, which runs when an object raises UsageDisposed; other methods
 * build creation contexts, link parents and children, delete data and derive map styles.
 */
#region Using

using Newtonsoft.Json;
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Context;
using LanraVel.Client.Common.Domain.Formula;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using LanraVel.Client.Common.Domain.Manager.Files;
using LanraVel.Client.Common.Repositories.Interfaces;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Tools.Messages;
using static LanraVel.Client.Common.Tools.Messages.Message;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.Coordinator;
using static LanraVel.Common.Constants;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.FormDefinition.List;
using LanraVel.Common.Model.User;
using LanraVel.Common.WebApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools;
using Xamarin.Forms;
using Xamarin.Essentials;
using LanraVel.Common.Model.Workflow;

#endregion

namespace LanraVel.Client.Common.Domain.Manager.Data
{
    /// <summary>
    /// A single shared manager: all of its methods work on the one cache below and on one summary
    /// repository.
    /// </summary>
    public class FormDataManager : SingletonBase<FormDataManager>, ISingletonManageable
    {
        #region Private variables

        /// <summary>
        /// Cached objects keyed by object id. AddToCache, Dispose and GetSelvedexObject lock on
        /// this dictionary; each entry added through AddToCache carries a UsageDisposed
        /// subscription that evicts it.
        /// </summary>
        private readonly Dictionary<Guid, SelvedexObjectModel> _cache = new Dictionary<Guid, SelvedexObjectModel>();
        /// <summary>
        /// Resolved from the IoC container once, when the field initializer runs at construction.
        /// </summary>
        private readonly ISelvedexObjectSummaryRepository _selvedexObjectSummaryRepository = IoCHelper.Instance.GetInstance<ISelvedexObjectSummaryRepository>();
        /// <summary>
        /// Ids whose GetSelvedexObject call is in progress. The list acts as a per-id gate, so a
        /// second load of the same id waits instead of running alongside the first.
        /// </summary>
        private List<Guid> _processingGetObsObject = new List<Guid>();

        #endregion

        #region Caching

        /// <summary>
        /// The first instance added wins: if the id is already cached, the new model is neither
        /// stored nor subscribed, and the cached instance stays the one other code is bound to.
        /// </summary>
        private void AddToCache(SelvedexObjectModel model)
        {
            lock (_cache)
            {
                if (_cache.ContainsKey(model.Id)) { return; }
                _cache.Add(model.Id, model);
                // With this subscription, the model's UsageDisposed event calls Dispose(model.Id),
                // which drops the entry from the cache.
                model.UsageDisposed += OnUsageDisposed;

            }
        }

        /// <summary>
        /// Adds without locking and without subscribing to UsageDisposed, so the entry stays until
        /// Dispose or ClearMemory removes it. Dictionary.Add throws ArgumentException if the id is
        /// already present.
        /// </summary>
        public void AddToCacheForTesting(SelvedexObjectModel model)
        {
            _cache.Add(model.Id, model);
        }

        /// <summary>
        /// Formula state for the id is released in both formula managers before the cache check, so
        /// that cleanup runs even for an id that is not cached. For a cached id, the handler is
        /// detached before removal so the evicted model no longer calls back into this manager.
        /// </summary>
        public void Dispose(Guid selvedexObjectId)
        {
            FormulaManager.Instance.Dispose(selvedexObjectId);
            FormulaVisibilityManager.Instance.Dispose(selvedexObjectId);
            lock (_cache)
            {
                if (!_cache.ContainsKey(selvedexObjectId)) { return; }
                _cache[selvedexObjectId].UsageDisposed -= OnUsageDisposed;
                _cache.Remove(selvedexObjectId);
            }
        }

        /// <summary>
        /// The sender must be a SelvedexObjectModel; any other sender makes the cast throw
        /// InvalidCastException.
        /// </summary>
        private void OnUsageDisposed(object sender, EventArgs e)
        {
            var model = (SelvedexObjectModel)sender;
            Dispose(model.Id);
        }

        public void ClearMemory()
        {
            // Iterates a ToList snapshot because Dispose removes entries. Removing from the
            // dictionary while enumerating it directly would throw InvalidOperationException.
            foreach (var i in _cache.ToList())
            {
                Dispose(i.Key);
            }
        }

        public async Task<List<Guid>> GetAllIds()
        {
            // The ids come from the summary repository, not the cache, so they include objects
            // that are stored but not loaded in memory.
            return await _selvedexObjectSummaryRepository.GetAllIds();
        }

        #endregion

        #region Observation / Container Data Manager

        public async Task<SelvedexObjectModel> InitializeNewSelvedexObject(ObjectCreationContext context)
        {
            // Form definition and mandant must both be chosen before creation; a missing one
            // throws ArgumentNullException naming the property.
            if (context.SelectedFormDefId == null) { throw new ArgumentNullException(nameof(context.SelectedFormDefId)); }
            if (context.SelectedMandantId == null) { throw new ArgumentNullException(nameof(context.SelectedMandantId)); }

            var user = UserManager.Instance.MyUser;
            var formDef = await FormDefinitionCacheManager.Instance.GetById(context.SelectedFormDefId.Value);
            var language = UserManager.Instance.MyDevice.TwoLettersLanguageCd;

            // Name and FormName both start as the form name in the device language; UpdateLocal
            // later replaces Name with the title field value once that value is non-empty.
            var newObject = new SelvedexObjectModel
            {
                Name = formDef.GetName(language),
                FormName = formDef.GetName(language),
                FormDefinition = formDef,
                CreateUserId = user.Id,
                MandantId = context.SelectedMandantId,
                LanguageCode = language,
                ToSync = true,
                UserPermissions = UserPermission.Full,
            };
            // The object goes into the cache before it is prepared and saved, so the later
            // UpdateLocal finds this same instance and its cache check passes.
            AddToCache(newObject);

            // GetFullHierarchySummaries and GetNestedObjects select by RootId, so until it is
            // linked, a fresh object forms a hierarchy of its own.
            newObject.RootId = newObject.Id; //children will replace this value directly after prepare usage link to the root

            // Position and shapes are copied only when the form is geolocated and coordinates were
            // given; a polygon or polyline in the context is ignored when Coordinates is null.
            if (formDef.IsGeolocated && context.Coordinates != null)
            {
                newObject.Latitude = context.Coordinates.Latitude;
                newObject.Longitude = context.Coordinates.Longitude;
                if (context.Polygon != null)
                    newObject.Polygons.Add(context.Polygon);
                if (context.Polyline != null)
                    newObject.Polylines.Add(context.Polyline);
            }
            // A starting status is set only when the workflow has at least one item; the
            // WorkflowStatusId set here is what PrepareUsage later uses to look the status up.
            if (formDef.Workflow != null && formDef.Workflow.Items.Count > 0)
            {
                newObject.WorkflowStatus = formDef.WorkflowStartingStatus;
                newObject.WorkflowStatusId = formDef.WorkflowStartingStatus.Id;
            }


            // PrepareUsage reloads FormDefinition from the cache manager by FormDefinitionId, so
            // this id must be set before the call.
            newObject.FormDefinitionId = formDef.Id;
            newObject.FormDefinition = formDef;
            newObject.FormDefVersion = formDef.Version; //need to update to not get missing server notification to update this version on the first observation

            // Called with initFormulas false: fields are created and bound, but formulas and
            // dynamic fields are not set up here. A later GetSelvedexObject(id, true) runs that
            // phase once.
            await PrepareUsage(newObject, false);

            // ChildObject is filled by the ParentSelectionContext overload of
            // GetNewObjectCreationContext; here the new object becomes the parent of an already
            // existing child.
            if (context.ChildObject != null)
            {
                //need to bind data BEFORE initialize fields
                await SetParentObject(context.ChildObject, newObject);
            }

            // ParentObjectField is filled when creation starts from a subform field; here the new
            // object becomes a child of that field's object.
            if (context.ParentObjectField != null)
            {
                await AddChildObject(context.ParentObjectField, newObject);
            }

            // UpdateLocal runs with its defaults, so the object is stored with ToSync set and a
            // FormDataChanged message is sent for its id.
            await UpdateLocal(newObject);

            return newObject;
        }

        /// <summary>
        /// Adds a field for each valid definition that is not a dynamic group or dynamic standard
        /// field and has no field yet. Existing fields keep their values, so a second call adds
        /// nothing; dynamic definitions are left to InitializeDynamicFields.
        /// </summary>
        public void InitiliazeNewFields(SelvedexObjectModel selvedexObject)
        {
            var fieldsDef = selvedexObject.FormDefinition.Fields
                .Where(fDef => fDef.IsValid()
                                && !fDef.IsDynamicGroupField()
                                && !fDef.IsDynamicStandardField()
                                && selvedexObject.Fields.All(f => f.FormFieldDefinitionId != fDef.Id)).ToList();
            fieldsDef.ForEach(f => InitiliazeNewField(f, selvedexObject));
        }

        /// <summary>
        /// Builds the field for the given definition and object, applies its default value and
        /// appends it. There is no duplicate check here, so callers filter out definitions that
        /// already have a field.
        /// </summary>
        public SelvedexObjectFieldModel InitiliazeNewField(FormFieldDefinitionModel fieldDefinition, SelvedexObjectModel selvedexObject)
        {
            var newField = new SelvedexObjectFieldModel(fieldDefinition, selvedexObject);
            //Sets default values
            newField.SetDefaultValue();

            selvedexObject.Fields.Add(newField);

            return newField;
        }

        /// <summary>
        /// Initializes the dynamic fields of a dynamic group field and of its dynamic children recursively
        /// </summary>
        public void InitializeDynamicFields(FormFieldDefinitionModel fieldDefinition, SelvedexObjectModel selvedexObject, DynamicFieldModel dynamicParent = null)
        {
            var fieldDefinitionId = fieldDefinition.Id;
            // Stays null when the definition has no dependency 1; each DynamicFieldModel created
            // below then gets a null dependency id.
            var dependencyQuery1Field = (SelvedexObjectFieldModel)null;

            // Non-group definitions end the call here, which also makes the recursive calls for
            // children safe to run for any definition.
            if (!fieldDefinition.IsDynamicGroupField())
            {
                return;
            }

            // Items are sorted by Order, and that sequence sets the Order of created dynamic
            // fields. When List or Items is null, a single placeholder with NoValueId stands in,
            // giving exactly one dynamic field with a null ListItemId.
            var items = fieldDefinition.List?.Items?.OrderBy(i => i.Order)?.ToList()
                        ?? new List<ListItemModel>() { new ListItemModel() { Id = ListItem.NoValueId } };

            // With dependency 1 the items are narrowed by the relation table of the dependency
            // field's list. The dependency field must exist, hold exactly one value that has a
            // list item id, and have a list with a non-empty ItemsRelation; any breach throws
            // NotSupportedException.
            if (fieldDefinition.Dependency1FormFieldId != null)
            {
                dependencyQuery1Field = selvedexObject.GetStandardFieldByDefId((Guid)fieldDefinition.Dependency1FormFieldId);
                if (dependencyQuery1Field == null)
                {
                    throw new NotSupportedException($"Wrong configuration on field {fieldDefinitionId}. Dependency field 1 {fieldDefinition.Dependency1FormFieldId} not found. Ensure dependency field is created before dynamic field");
                }
                if (dependencyQuery1Field.Values.Count == 0)
                {
                    throw new NotSupportedException($"Cannot initialize field {fieldDefinitionId} because Dependency field 1 has no value");
                }
                else if (dependencyQuery1Field.Values.Count > 1)
                {
                    throw new NotSupportedException($"Wrong configuration on field {fieldDefinitionId}. Dependency field 1 cannot have mutliple values");
                }
                var dep1List = dependencyQuery1Field.FormFieldDefinition.List;
                if (dep1List == null || dep1List.ItemsRelation.Count == 0)
                {
                    throw new NotSupportedException($"Wrong configuration on field {fieldDefinitionId}. Dependency field 1 {dependencyQuery1Field.FormFieldDefinitionId} contains has an empty relation list");
                }

                var dep1ListItemId = dependencyQuery1Field.Values.Single().ValueListItemId;
                if (dep1ListItemId == null)
                {
                    throw new NotSupportedException($"Wrong configuration on field {fieldDefinitionId}. Dependency field 1 must have a list item id value");
                }
                // A single dependency keeps item i when a relation links SourceItem to the
                // dependency value and TargetItem1 to i. Example: with value A and relations
                // (A,x), (A,y), (B,z), only x and y remain.
                if (fieldDefinition.Dependency2FormFieldId == null)
                {
                    items = items.Where(i => dep1List.ItemsRelation.Any(
                        r => r.SourceItem == dep1ListItemId && r.TargetItem1 == i.Id)).ToList();
                }
                else
                {
                    // A second dependency needs the enclosing dynamic field, whose ListItemId is
                    // the middle key. Example: with value A, parent item p and relations (A,p,x),
                    // (A,q,y), only x remains.
                    if (dynamicParent == null)
                    {
                        throw new NotSupportedException($"Inconsistent Initialize call on field {fieldDefinitionId}. Dependency data field 2 must be passed into parameters");
                    }
                    items = items.Where(i => dep1List.ItemsRelation.Any(
                        r => r.SourceItem == dep1ListItemId
                        && r.TargetItem1 == dynamicParent.ListItemId
                        && r.TargetItem2 == i.Id)).ToList();
                    // The items added back here carry only an Id and no Order, and they are placed
                    // after the filtered items.
                    dynamicParent.DynamicFields.Where(df => df.ListItemId != null
                                                            && items.All(i => i.Id != df.ListItemId)).ToList()
                                                            .ForEach(mi => items.Add(new ListItemModel() { Id = mi.ListItemId.Value }));
                    //if we initialize the group with only one pre-defined empty field (set as TargetItem2 by Form Editor), and we change dependency2, the old unfilled field won't match anymore the list of available items
                    //and therebye won't get removed
                    //this code add back all taken dynamicfields to the list of synchronization. Which means the previous unfilled but taken field will be kept between synchronize and updated with the new dep and get removed right after
                    //(because who have removed them server side will be synchronized too and so they will be removed locally + removed on the controls of UI that is directly initialized as well)
                }
            }

            // Counts the dynamic fields visited, existing ones included, and a new field takes the
            // current count as its Order. Example: items x and y, where x already has a field; y
            // is created with Order 1.
            var i2 = 0;
            foreach (var item in items)
            {
                //look if control already exists
                var dynamicFields = (dynamicParent?.DynamicFields ?? selvedexObject.DynamicFields).Where(df => df.FieldDefinitionId == fieldDefinitionId
                    && (df.ListItemId == item.Id || item.Id == ListItem.NoValueId)).ToList();
                // A field is created only when nothing matched, so repeating the call does not
                // duplicate dynamic fields for items that are already present.
                if (dynamicFields.Count == 0)
                {
                    //Create dynamic control
                    var dynamicField = new DynamicFieldModel(selvedexObject, fieldDefinition, dependencyQuery1Field?.Id, dynamicParent?.Id)
                    {
                        ListItemId = item.Id != ListItem.NoValueId ? item.Id : (Guid?)null,
                        Order = i2
                    };

                    if (dynamicParent == null)
                    {
                        selvedexObject.DynamicFields.Add(dynamicField);
                    }
                    else
                    {
                        dynamicParent.DynamicFields.Add(dynamicField);
                    }

                    // Added to the local list as well, so the same pass gives the new field its
                    // standard fields and nested dynamic groups.
                    dynamicFields.Add(dynamicField);
                }

                //Create standard controls
                foreach (var dynamicField in dynamicFields)
                {
                    // The standard fields of a dynamic field are the definition's non-group
                    // children, found by ParentId. Only those missing by definition id are added,
                    // so filled fields keep their values.
                    var standardFields = selvedexObject.FormDefinition.Fields
                        .Where(f => f.ParentId == fieldDefinition.Id && !f.IsDynamicGroupField()).ToList();

                    foreach (var standardFieldDef in standardFields)
                    {
                        if (!dynamicField.StandardFields.Any(sf => sf.FormFieldDefinitionId == standardFieldDef.Id))
                        {
                            var newField = new SelvedexObjectFieldModel(standardFieldDef, selvedexObject);

                            //Init default values editable fields
                            newField.SetDefaultValue();

                            dynamicField.StandardFields.Add(newField);
                        }
                    }


                    // The Order counter moves on here, once for each dynamic field processed,
                    // whether it was created or already existed.
                    i2++;

                    // Create recursive sub dynamic controls
                    var dynamicChildren = fieldDefinition.Children.Where(c => c.IsDynamicGroupField());
                    // Nested dynamic groups are built under this dynamic field, which becomes
                    // their dynamicParent and supplies the ListItemId that their dependency-2
                    // filtering needs.
                    foreach (var dynamicChild in dynamicChildren)
                    {
                        InitializeDynamicFields(dynamicChild, selvedexObject, dynamicField);
                    }
                }
            }
        }

        /// <summary>
        /// Two phases, each guarded by a flag so repeated calls skip finished work: usage
        /// (definition, missing fields, workflow status, reference binding) and formulas (formula
        /// managers plus dynamic fields). If no form definition is found, the method returns at
        /// once, IsUsagePrepared stays false and the formula phase is skipped too.
        /// </summary>
        public async Task PrepareUsage(SelvedexObjectModel selvedexObject, bool initFormulas)
        {
            if (!selvedexObject.IsUsagePrepared)
            {
                // The definition is always reloaded by id, even when one is already attached, as
                // InitializeNewSelvedexObject does before calling this.
                selvedexObject.FormDefinition = await FormDefinitionCacheManager.Instance.GetById(selvedexObject.FormDefinitionId);

                if (selvedexObject.FormDefinition == null)
                {
                    return;
                }

                // Missing fields are created before binding, so PrepareStandardFieldsUsage binds
                // the new fields along with the stored ones.
                InitiliazeNewFields(selvedexObject);

                if (selvedexObject.WorkflowStatusId.HasValue)
                {
                    // Uses the workflow already on the definition and otherwise fetches it.
                    // WorkflowStatus becomes null when the id matches no item.
                    var wfModel = selvedexObject.FormDefinition.Workflow ?? await FormDefinitionCacheManager.Instance.GetWorkflowDefinition(selvedexObject.FormDefinition.Id);

                    selvedexObject.WorkflowStatus = wfModel?.Items.FirstOrDefault(i => i.Id == selvedexObject.WorkflowStatusId.Value);
                }

                await PrepareStandardFieldsUsage(selvedexObject); // prepare fields before dynamic fields !!!

                // The flag is set only after binding has succeeded; if a field has no definition,
                // the exception leaves the object unprepared and the next call tries again.
                selvedexObject.IsUsagePrepared = true;
                selvedexObject.ActivateTrackChanges();
            }

            // Runs after the usage phase, including for objects prepared earlier without formulas.
            // Base formulas are set up first, then the dynamic fields are created, and only then
            // does InitFormulasDynamicFields run, so it sees those fields.
            if (initFormulas && !selvedexObject.IsFormulaInitialized)
            {
                await FormulaManager.Instance.InitFormulas(selvedexObject, UserManager.Instance.MyDevice.TwoLettersLanguageCd);
                await FormulaVisibilityManager.Instance.InitFormulas(selvedexObject, UserManager.Instance.MyDevice.TwoLettersLanguageCd);

                // Only valid dynamic roots are started here, in DefaultOrder; nested groups are
                // reached through the recursion in InitializeDynamicFields.
                foreach (var rootDynamicDef in selvedexObject.FormDefinition.Fields.Where(fDef => fDef.IsValid() && fDef.IsDynamicRoot()).OrderBy(f => f.DefaultOrder).ToList())
                {
                    InitializeDynamicFields(rootDynamicDef, selvedexObject);
                }

                selvedexObject.ActivateTrackChanges();

                await FormulaManager.Instance.InitFormulasDynamicFields(selvedexObject);
                await FormulaVisibilityManager.Instance.InitFormulasDynamicFields(selvedexObject);

                selvedexObject.IsFormulaInitialized = true;
            }
        }

        private async Task PrepareStandardFieldsUsage(SelvedexObjectModel selvedexObject)
        {
            // ToList hands a new list to the loop, so it walks a snapshot of the object's fields.
            await PrepareFieldsUsage(selvedexObject.Fields.ToList(), selvedexObject);
            await PrepareDynamicFieldsUsage(selvedexObject.DynamicFields, selvedexObject);
        }

        /// <summary>
        /// For each field: find its definition, attach field and owner, then link every value back
        /// to the field and resolve its list item and child summary. A field whose definition id is
        /// absent throws Exception; SingleOrDefault also throws if two definitions share that id.
        /// </summary>
        private async Task PrepareFieldsUsage(List<SelvedexObjectFieldModel> fields, SelvedexObjectModel selvedexObject)
        {
            foreach (var field in fields)
            {
                var fieldDefinition = selvedexObject.FormDefinition.Fields.SingleOrDefault(f => f.Id == field.FormFieldDefinitionId);
                if (fieldDefinition == null)
                {
                    throw new Exception($"No form FieldDef {field.FormFieldDefinitionId} found for fdf_id {field.Id}. Update form definition version server side");
                }

                field.FormFieldDefinition = fieldDefinition;
                field.AttachTo(selvedexObject);

                foreach (var listItemValue in field.Values.ToList())
                {
                    listItemValue.Field = field;

                    // The list item is looked up only when the definition has a list id and the
                    // value has a list item id; if the id is not among the list's items, ListItem
                    // becomes null.
                    if (fieldDefinition.LstId != null && listItemValue.ValueListItemId != null)
                    {
                        listItemValue.ListItem =
                            fieldDefinition.List.Items.SingleOrDefault(i => i.Id == listItemValue.ValueListItemId.Value);
                    }

                    // Child values get their summary from the repository; when none is found,
                    // ValueChild keeps whatever it held before.
                    if (listItemValue.ValueChildId != null)
                    {
                        var childrenSummary =
                            await _selvedexObjectSummaryRepository.TryGetByIdAsync(listItemValue.ValueChildId.Value);
                        if (childrenSummary != null)
                        {
                            listItemValue.ValueChild = childrenSummary;
                        }
                    }
                }

                //Set bezugspunkt field reference
                if (field.Bezugspunkt != null)
                {
                    field.Bezugspunkt.Field = field;
                }
            }
        }

        /// <summary>
        /// Walks the dynamic tree depth first: nested dynamic fields are bound before the standard
        /// fields of the same dynamic field, and a missing definition throws as in
        /// PrepareFieldsUsage.
        /// </summary>
        private async Task PrepareDynamicFieldsUsage(List<DynamicFieldModel> dynamicFields, SelvedexObjectModel selvedexObject)
        {
            foreach (var dynamicField in dynamicFields)
            {
                var fieldDefinition =
                    selvedexObject.FormDefinition.Fields.SingleOrDefault(f => f.Id == dynamicField.FieldDefinitionId);
                if (fieldDefinition == null)
                {
                    throw new Exception(
                        $"No form FieldDef {dynamicField.FieldDefinitionId} found for FieldData {dynamicField.Id}. Update form definition version server side");
                }

                dynamicField.FieldDefinition = fieldDefinition;
                dynamicField.SelvedexObject = selvedexObject;

                await PrepareDynamicFieldsUsage(dynamicField.DynamicFields, selvedexObject);
                await PrepareFieldsUsage(dynamicField.StandardFields, selvedexObject);
            }
        }

        #endregion

        #region Create / Update / Delete / Reset

        public async Task<ObjectCreationContext> GetNewObjectCreationContext(
            UnitPoint position = null,
            UnitPolyline polyline = null,
            UnitPolygon polygon = null,
            SelvedexObjectFieldModel parentFieldObject = null)
        {
            var availableForms = await FormDefinitionCacheManager.Instance.GetAll();
            // Collects the FormMandants of all cached form definitions, skipping any whose Id is
            // already in the list. With a parent field, only mandants whose form definition is a
            // sub form link target of that field are kept. Example: F1 has m1 and m2, F2 has m2;
            // the result is m1, m2.
            var possibleForm = availableForms.Aggregate(new List<FormMandantModel>(), (list, form) =>
            {
                list.AddRange(form.FormMandants
                    .Where(fm =>
                        list.All(c => c.Id != fm.Id)
                        && ( // Only add FormMandants with the first FormDef bound to a valid subform relation link
                                parentFieldObject == null || parentFieldObject.FormFieldDefinition.SubFormLinks.Any(l => fm.FormDefinitionId == l.SubFormId)
                            )
                        ));
                return list;
            });

            var newObjectCreationContext = new ObjectCreationContext
            {
                PossibleForms = possibleForm,
                Coordinates = position,
                Polygon = polygon,
                Polyline = polyline,
                ParentObjectField = parentFieldObject
            };

            var user = UserManager.Instance.MyUser;

            // Each FormMandant in the context is given its full form definition, loaded by
            // FormDefinitionId.
            foreach (var formMandant in newObjectCreationContext.PossibleForms)
            {
                var formMandantTmp = formMandant;
                var formDefinition = await FormDefinitionCacheManager.Instance.GetById(formMandant.FormDefinitionId);
                formMandantTmp.FormDefinition = formDefinition;
            }

            return newObjectCreationContext;
        }

        /// <summary>
        /// Builds the context for creating a parent of an existing child. The mandant is the
        /// child's own, or else the first FormMandant of the target form, and it must match a
        /// FormMandant of that form or NotSupportedException is thrown. Coordinates are taken from
        /// the child only when the target form is geolocated.
        /// </summary>
        public ObjectCreationContext GetNewObjectCreationContext(ParentSelectionContext selectedParentContext)
        {
            if (selectedParentContext == null) { throw new ArgumentNullException(nameof(selectedParentContext)); }
            if (selectedParentContext.SourceChildObject == null) { throw new ArgumentNullException(nameof(selectedParentContext.SourceChildObject)); }
            if (selectedParentContext.TargetParentForm == null) { throw new ArgumentNullException(nameof(selectedParentContext.TargetParentForm)); }

            var selectedParentForm = selectedParentContext.TargetParentForm;
            var targetMandantId = selectedParentContext.SourceChildObject.MandantId ?? selectedParentContext.TargetParentForm.FormMandants.FirstOrDefault()?.MandantId;

            var targetMandant = selectedParentContext.TargetParentForm.FormMandants.FirstOrDefault(fd => fd.MandantId == targetMandantId);
            if (targetMandant == null) { throw new NotSupportedException("No TargetFormMandant found"); }

            var newObjectCreationContext = new ObjectCreationContext
            {
                PossibleForms = new List<FormMandantModel>
                {
                    targetMandant
                },
                SelectedMandantId = targetMandantId,
                Coordinates = selectedParentForm.IsGeolocated
                    ? new UnitPoint(
                        selectedParentContext.SourceChildObject.Longitude,
                        selectedParentContext.SourceChildObject.Latitude)
                    : null,
                SelectedFormDefId = selectedParentForm.Id,
                ChildObject = selectedParentContext.SourceChildObject
            };

            return newObjectCreationContext;
        }

        public async Task<ParentSelectionContext> GetObjectSelectionContext(SelvedexObjectModel sourceObject)
        {
            // Only the first possible parent form is used; finding more than one is reported. With
            // none, TargetParentForm is null, and the ParentSelectionContext overload of
            // GetNewObjectCreationContext rejects that with ArgumentNullException.
            var possibleParentForms = FormDefinitionCacheManager.Instance.GetPossibleParentForms(sourceObject.FormDefinitionId);

            if (possibleParentForms.Count > 1)
            {
                AppCenterManager.Instance.Report("GetObjectSelectionContext: GetPossibleParentForms returns more than one possible parent. No mulitple parent-forms selection is supported");
            }

            return new ParentSelectionContext(sourceObject, possibleParentForms.FirstOrDefault());
        }

        public async Task<SelvedexObjectModel> GetSelvedexObject(Guid id, bool initFormulas = false, bool throwExIfNotFound = true)
        {
            try
            {
                // Only one GetSelvedexObject call per id runs at a time; a second caller for the
                // same id polls every 250 ms until the first removes the id in the finally block,
                // so two callers never load and prepare the same object twice.
                while (true)
                {
                    lock (_processingGetObsObject)
                    {
                        if (!_processingGetObsObject.Contains(id))
                        {
                            _processingGetObsObject.Add(id);
                            break;
                        }
                    }

                    await Task.Delay(250);
                }

                SelvedexObjectModel observation = null;

                // On a cache hit the usage counter of the cached instance is raised. The
                // cache-miss path below does not call IncrementCounterUsage.
                lock (_cache)
                {
                    if (_cache.ContainsKey(id))
                    {
                        observation = _cache[id];
                        observation.IncrementCounterUsage();
                    }
                }

                // On a cache miss the object is read from the local store. A missing object throws
                // ArgumentException, or returns null when throwExIfNotFound is false; in both
                // cases the finally block still releases the id.
                if (observation == null)
                {
                    observation = await LocalStoreHandler.Instance.GetObject<SelvedexObjectModel>(id);

                    if (observation == null)
                    {
                        if (throwExIfNotFound)
                        {
                            throw new ArgumentException($"No object found for id {id}");
                        }

                        return null;
                    }

                    AddToCache(observation);
                }

                // Runs on every call, hit or miss; its flags make repeats cheap, and passing
                // initFormulas true adds formulas to an object loaded earlier without them.
                await PrepareUsage(observation, initFormulas);
                return observation;
            }
            finally
            {
                // Runs on success, early return and exception alike, so an id never stays blocked
                // for later callers.
                lock (_processingGetObsObject)
                {
                    _processingGetObsObject.Remove(id);
                }
            }
        }

        public async Task<List<SelvedexObjectSummary>> GetFullHierarchySummaries(Guid rootId)
        {
            return await _selvedexObjectSummaryRepository.GetByRootIdAsync(rootId);
        }

        public async Task<SelvedexObjectSummary> LoadObjectSummaryById(Guid objectId)
        {
            // Wraps the list lookup; the result is null when no summary exists for the id.
            return (await LoadObjectSummariesByIds(new List<Guid> { objectId })).FirstOrDefault();
        }

        public async Task<IList<SelvedexObjectSummary>> LoadObjectSummariesByIds(IList<Guid> objectIds)
        {
            // A null or empty id list returns an empty list without a repository query.
            if (objectIds == null || !objectIds.Any())
            {
                return new List<SelvedexObjectSummary>();
            }

            return await _selvedexObjectSummaryRepository.GetAllByIdsAsync(objectIds);
        }

        public async Task<IList<SelvedexObjectSummary>> LoadObjectSummariesByFormDefinitionId(Guid formDefinitionId, UnitPoint mapCoordinates)
        {
            return await _selvedexObjectSummaryRepository.GetNearestByFormId(formDefinitionId, mapCoordinates);
        }

        /// <summary>
        /// While deleting an object whose form is open, that form's LockSave is set and then
        /// cleared in finally. Order: drop it from the download queue, read its summary (none ends
        /// the call), delete it on the server if asked, delete the local summary and stored object,
        /// notify the coordinator and listeners, then re-import the parent.
        /// </summary>
        public async Task DeleteObjectById(Guid objectId, bool pushOrderToServer = true)
        {
            FormViewModel formViewModel = null;
            try
            {
                if (FormCoordinator.Instance.IsViewModelOpened(objectId))
                {
                    formViewModel = FormCoordinator.Instance.GetLanraVelVmInstance(objectId);
                    formViewModel.LockSave = true;
                }

                await DownloadTask.Instance.RemoveObjectFromQueue(objectId);

                var objectSummaryToRemove = await _selvedexObjectSummaryRepository.TryGetByIdAsync(objectId);
                if (objectSummaryToRemove == null)
                {
                    return;
                }

                // The server delete runs before the local deletes, so if that call throws, the
                // local summary and object stay in place.
                if (pushOrderToServer)
                    await ApiService.GetFor<IFormDataApi>().DeleteObject(objectId);

                await _selvedexObjectSummaryRepository.DeleteAsync(objectSummaryToRemove);
                await LocalStoreHandler.Instance.DeleteObject<SelvedexObjectModel>(objectId);

                await FormCoordinator.Instance.OnSelvedexObjectDeleted(objectId, objectSummaryToRemove.ParentId);

                MessageHelper.FormDataMessageHelper.SendSelvedexObjectDeleted(objectId);

                // When the deleted object had a parent, the parent is imported again by id through
                // DataImportManager.
                if (objectSummaryToRemove.ParentId.HasValue)
                    await DataImportManager.Instance.ImportObjects(new List<Guid> { objectSummaryToRemove.ParentId.Value });
            }
            finally
            {
                if (formViewModel != null) { formViewModel.LockSave = false; }
            }
        }

        /// <summary>
        /// Visits the summaries in chunks of 1000 and buffers their ids, flushing the buffer once
        /// it exceeds 1000, then flushes the rest. Example: 2500 summaries flush at 1001, at 2002
        /// and finally 498, and 2500 is returned. Afterwards, each subfolder of Media/&lt;form
        /// id&gt; under the app data directory is deleted, while files directly in that folder
        /// stay.
        /// </summary>
        public async Task<int> DeleteLocalDataForForm(FormDefinitionModel formDefinition)
        {
            var allSummaries = await _selvedexObjectSummaryRepository.GetByFormDefinitionId(formDefinition.Id);
            var lstDeletedObjects = new List<Guid>();
            int nbDeleted = 0;
            var selectedSummaries = allSummaries.Take(1000).ToList();
            while (selectedSummaries.Any())
            {
                foreach (var summary in selectedSummaries)
                {
                    lstDeletedObjects.Add(summary.Id);
                    if (lstDeletedObjects.Count > 1000)
                    {
                        await _selvedexObjectSummaryRepository.DeleteByAsync("Id", lstDeletedObjects);
                        foreach (var deletedObj in lstDeletedObjects)
                        {
                            await LocalStoreHandler.Instance.DeleteObject<SelvedexObjectModel>(deletedObj.ToString());
                        }
                        lstDeletedObjects.Clear();
                    }

                    nbDeleted++;
                }
                // RemoveRange drops the processed chunk from the front, so the next Take(1000)
                // gets the following summaries and the loop ends when none are left.
                allSummaries.RemoveRange(0, selectedSummaries.Count);
                selectedSummaries = allSummaries.Take(1000).ToList();
            }

            if (lstDeletedObjects.Count > 0)
            {
                await _selvedexObjectSummaryRepository.DeleteByAsync("Id", lstDeletedObjects);
                foreach (var deletedObj in lstDeletedObjects)
                {
                    await LocalStoreHandler.Instance.DeleteObject<SelvedexObjectModel>(deletedObj.ToString());
                }
                lstDeletedObjects.Clear();
            }

            var mediaFolderPath = Path.Combine(FileSystem.AppDataDirectory, "Media", formDefinition.Id.ToString());
            if (Directory.Exists(mediaFolderPath))
            {
                foreach (var acellFolder in Directory.EnumerateDirectories(mediaFolderPath))
                {
                    Directory.Delete(acellFolder, true);
                }
            }

            return nbDeleted;
        }

        public async Task DeleteAllDataForForm(FormDefinitionModel formDefinition, bool forAllUser, bool onlyClientData = false)
        {
            // Local data is deleted first and always; the server call follows unless
            // onlyClientData is set, so a failing server call leaves local data already gone.
            await DeleteLocalDataForForm(formDefinition);
            if (onlyClientData) { return; }

            // forAllUser picks a server delete for every user of the form; otherwise only the
            // current user's data for it is deleted.
            if (forAllUser)
            {
                await ApiService.GetFor<IFormDataApi>().DeleteAllForForm(formDefinition.Id);
            }
            else
            {
                await ApiService.GetFor<IFormDataApi>().DeleteAllForUserAndForm(formDefinition.Id);
            }
        }

        public async Task AddChildObject(SelvedexObjectFieldModel parentChildrenField, SelvedexObjectModel childObject)
        {
            // Accepts SubForm, SubFormBezugspunkt and NestedForm fields; any other type throws
            // NotSupportedException.
            if (parentChildrenField.FormFieldDefinition.FieldType != FormFieldType.SubForm
                && parentChildrenField.FormFieldDefinition.FieldType != FormFieldType.SubFormBezugspunkt
                && parentChildrenField.FormFieldDefinition.FieldType != FormFieldType.NestedForm)
            {
                throw new NotSupportedException($"{nameof(AddChildObject)} must be called with fields of type 'SubForm'");
            }

            var parent = parentChildrenField.SelvedexObject;

            // For a parent in a campaign: a child in a campaign whose workflow status is not an
            // end status triggers an alert, and the call returns without linking. Any other child
            // gets an informational alert, and linking goes on.
            if (parent.CampaignId.HasValue)
            {
                if (childObject.CampaignId.HasValue && childObject.WorkflowStatusId.HasValue && !childObject.WorkflowStatus.IsEndStatus)
                {
                    await DialogHelper.DisplayAlert(ResStrings.ExportCampaignNotAuthorized_Ttl, ResStrings.ExportCampaignNotAuthorized_Msg, ResStrings.Ok_Btn);
                    return;
                }

                await DialogHelper.DisplayAlert(ResStrings.ExportCampaignServerInProgress_Ttl, ResStrings.ExportCampaignServerInProgress_Msg, ResStrings.Ok_Btn);
            }

            using (await HudHelper.Instance.GetBusyHud())
            {
                // ParentId is set before the parent is saved and before the child's hierarchy
                // properties are updated.
                childObject.ParentId = parent.Id;

                // A child value is added only when the field does not already reference this
                // child, so repeated calls don't duplicate it; the child takes the new value's
                // Order.
                if (parentChildrenField.Values.All(o => o.ValueChildId != childObject.Id))
                {
                    var newChildValue = ListItemValueModel.NewChildValue(childObject.AsSelvedexObjectSummary());
                    parentChildrenField.AddNewValue(newChildValue);

                    childObject.Order = newChildValue.Order;
                }

                // Must be first. Otherwise formulars of children might rely on property of the parent wich may not be known
                await Update(parent, true, false);

                // Get hierarchy before update to not included already up-to-date itself
                var hierarchyToUpdate = await GetFullHierarchySummaries(childObject.RootId);

                // Change hierarchy first
                childObject.UpdateHierarchyProperties(parent);
                // Saved with sync queued but not awaited, so the upload happens later through
                // DataSyncTask.
                await Update(childObject, true, false);

                // Update the other object
                foreach (var summary in hierarchyToUpdate)
                {
                    // Every object of the child's previous hierarchy except the child itself is
                    // loaded, given the parent's hierarchy properties and saved; the using block
                    // disposes each one afterwards.
                    if (summary.Id != childObject.Id)
                    {
                        using (var item = await GetSelvedexObject(summary.Id, false, true))
                        {
                            if (item == null)
                            {
                                continue;
                            }

                            item.UpdateHierarchyProperties(parent);
                            await Update(item, true, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Links the child to the first SubForm or SubFormBezugspunkt field on the parent's
        /// definition whose sub form links include the child's form; with no such field nothing
        /// happens. The notice is sent whenever the parent has more than one field of these types,
        /// whichever forms they link to.
        /// </summary>
        public async Task SetParentObject(SelvedexObjectModel childObject, SelvedexObjectModel parentObject)
        {
            var parentSubFormFields = parentObject.FormDefinition.Fields.Where(o =>
                o.FieldType == FormFieldType.SubForm || o.FieldType == FormFieldType.SubFormBezugspunkt).ToList();

            var parentSubFormField =
                parentSubFormFields.FirstOrDefault(f => f.SubFormLinks.Any(l => l.SubFormId == childObject.FormDefinitionId));

            if (parentSubFormField != null)
            {
                var parentObjectField = parentObject.GetStandardFieldByDefId(parentSubFormField.Id);
                await AddChildObject(parentObjectField, childObject);

                if (parentSubFormFields.Count > 1)
                {
                    var language = UserManager.Instance.MyDevice.TwoLettersLanguageCd;
                    MessageHelper.NotificationMessageHelper.Send(new NotificationMessage($"Multiple Fields are referencing '{childObject.FormDefinition.GetName(language)}' on '{parentObject.FormDefinition.GetName(language)}', '{parentObjectField.FormFieldDefinition.GetName(language)}' was chosen.",
                        "Multiple relations",
                        ResStrings.Ok_Btn));
                }
            }
        }

        /// <summary>
        /// Saves an object locally. For a local save, the passed object must be the cached instance
        /// or not cached at all. A different instance with the same id is accepted only as a server
        /// version, merged into the cached instance with formula evaluation locked, and the cached
        /// instance then goes through the remaining steps.
        /// </summary>
        public async Task UpdateLocal(SelvedexObjectModel obsObject, bool isServerVersion = false, bool lockRefreshUI = false)
        {
            lock (_cache)
            {
                //keep existing cached object instead of replacing to avoid corrupting binded UI
                if (_cache.TryGetValue(obsObject.Id, out var existingCacheObject) && obsObject != existingCacheObject)
                {
                    // object in cache
                    if (!isServerVersion)
                    {
                        throw new NotSupportedException($"Wrong usage, {obsObject} should already be in cache if not updating with a server version");
                    }

                    // Server update disables temporarily any formula interpretation

                    FormulaManager.Instance.LockEvaluate = FormulaVisibilityManager.Instance.LockEvaluate = true;
                    existingCacheObject.Merge(obsObject);
                    obsObject = existingCacheObject;
                    FormulaManager.Instance.LockEvaluate = FormulaVisibilityManager.Instance.LockEvaluate = false;
                }
            }

            // An empty FormName is filled from the form definition in the device language.
            if (string.IsNullOrEmpty(obsObject.FormName))
            {
                var language = UserManager.Instance.MyDevice.TwoLettersLanguageCd;
                obsObject.FormName = obsObject.FormDefinition.GetName(language);
            }

            /****** Add display name for list *******/
            var displayFieldId = obsObject.FormDefinition.TitleField?.Id;
            // Name takes the title field's value as text only when that text is non-empty;
            // otherwise the previous Name stays.
            if (displayFieldId != null)
            {
                var title = obsObject.Fields.FirstOrDefault(f => f.FormFieldDefinitionId == displayFieldId)?.GetValue()
                    ?.ToString();

                if (!string.IsNullOrEmpty(title))
                {
                    obsObject.Name = title;
                }
            }

            /****** Add number for list *******/
            var numberFieldId = obsObject.FormDefinition.NumberField?.Id;
            // Number takes the number field's value as text; a null value keeps the previous
            // Number. Example: value 42 gives "42", while null leaves "17" unchanged.
            if (numberFieldId != null)
            {
                var number = obsObject.Fields.FirstOrDefault(f => f.FormFieldDefinitionId == numberFieldId)?.GetValue();
                obsObject.Number = number?.ToString() ?? obsObject.Number;
            }


            // Only local edits are marked ToSync and stamped with the current user and time, with
            // microseconds truncated; server versions never change these stamps.
            if (obsObject.HasChanged && !isServerVersion)
            {
                obsObject.ToSync = true;
                obsObject.ChangeUserId = UserManager.Instance.MyUser.Id;
                obsObject.ChangeDateOffset = DateTimeOffset.Now.TruncateMicroseconds();
            }

            // A server version arriving while the object is queued or syncing clears ToSync.
            if (isServerVersion && DataSyncTask.Instance.IsQueuedOrProcessing(obsObject.Id))
            {
                obsObject.ToSync = false;
            }

            // The full object is written first, then its summary, which is built from the already
            // updated object.
            await LocalStoreHandler.Instance.PutObject(obsObject.Id, obsObject);
            await _selvedexObjectSummaryRepository.InsertOrUpdateAsync(obsObject.AsSelvedexObjectSummary());

            // Without a view model locator, the parent refresh and the change message are skipped;
            // the data above is already saved.
            if (CrossViewModelLocator.Instance == null)
            {
                return;
            }

            // Runs only when the parent is cached and prepared: every SubForm field value of the
            // parent that points to this object gets a fresh summary, and the coordinator
            // refreshes the list once. SingleOrDefault throws if one field holds two values for
            // the same child.
            var parentId = obsObject.ParentId;
            if (parentId.HasValue
                && _cache.ContainsKey(parentId.Value)
                && _cache[parentId.Value].IsUsagePrepared)
            {
                var updateParentList = false;
                var parentDynamicFields = _cache[parentId.Value].Fields
                    .Where(f => f.FormFieldDefinition.FieldType == FormFieldType.SubForm)
                    .ToList();
                foreach (var fDef in parentDynamicFields)
                {
                    var val = fDef.Values.SingleOrDefault(v => v.ValueChildId == obsObject.Id);
                    if (val != null)
                    {
                        val.ValueChild = obsObject.AsSelvedexObjectSummary();
                        updateParentList = true;
                    }
                }

                if (updateParentList)
                {
                    FormCoordinator.Instance.RefreshSubFormList(obsObject.ParentId.Value);
                }
            }

            // lockRefreshUI suppresses the FormDataChanged message for this id; everything else
            // above has already run.
            if (!lockRefreshUI)
            {
                var hasUpdated = new List<Guid>();
                hasUpdated.Add(obsObject.Id);
                MessageHelper.FormDataMessageHelper.SendFormDataChanged(hasUpdated);
            }
        }

        /// <summary>
        /// Does nothing when the object is neither changed nor marked ToSync. Changed objects are
        /// saved locally, and ToSync-only objects are just queued. When waiting is requested, it
        /// polls every 250 ms until DataSyncTask and then UploadTask report the object idle.
        /// </summary>
        public async Task Update(SelvedexObjectModel selvedexObject, bool queueSync = true, bool waitSyncCompletion = false)
        {
            if (!selvedexObject.HasChanged && !selvedexObject.ToSync)
            {
                return;
            }

            if (selvedexObject.HasChanged)
            {
                await UpdateLocal(selvedexObject);
            }

            if (!queueSync)
            {
                return;
            }

            DataSyncTask.Instance.AddToQueue(selvedexObject.Id, true);

            if (!waitSyncCompletion)
            {
                return;
            }

            while (DataSyncTask.Instance.IsQueuedOrProcessing(selvedexObject.Id))
            {
                await Task.Delay(250);
            }

            while (UploadTask.Instance.IsQueuedOrProcessing(selvedexObject))
            {
                await Task.Delay(250);
            }
        }

        public async Task OptimizedSaved(SelvedexObjectModel selvedexObject, bool queueSync = false)
        {
            // With the default queueSync false this only saves locally, and only when the object
            // has changed or is marked ToSync.
            await Update(selvedexObject, queueSync, false);
        }

        public async Task UpdateWorkflowStatus(SelvedexObjectModel selvedexObject, WorkflowStatusModel newStatus)
        {
            try
            {
                // The object is saved and fully synced before the status change, so the server
                // works on its current data.
                await Update(selvedexObject, true, true);

                // The server call is made only when the status really changes. It returns the
                // objects it updated, and each one is prepared and then merged as a server version
                // into its cached instance.
                if (selvedexObject.WorkflowStatus.Id != newStatus.Id)
                {

                    var updatedObjects = await ApiService.GetFor<IFormDataApi>().UpdateWorkflowStatus(selvedexObject.Id, newStatus.Id);

                    foreach (var serverObject in updatedObjects)
                    {
                        await PrepareUsage(serverObject, false);
                        await UpdateLocal(serverObject, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the save before it, is sent as an error message
                // and reported, and is not rethrown, so callers see a normal completion.
                MessageHelper.ErrorMessageHelper.Send(new ErrorMessage($"GotoWorkflowStep {newStatus.Id} failed for {selvedexObject.Id} with {ex.Message}"));
                AppCenterManager.Instance.Report(ex, $"GotoWorkflowStep {newStatus.Id} failed for {selvedexObject.Id} with {ex.Message}");
            }
        }

        public async Task TryToSyncNotSubmitted()
        {
            await TaskHelper.RunSafeNet(async () =>
            {
                // Queues each object the repository reports as needing sync, then announces the
                // start of data sync; an empty result does neither.
                var objectsSummaries = await _selvedexObjectSummaryRepository.GetObjectsToSync();

                if (objectsSummaries.Count == 0)
                {
                    return;
                }

                objectsSummaries.ForEach(o => DataSyncTask.Instance.AddToQueue(o.Id, true));

                MessageHelper.ApplicationMessageHelper.SendStartDataSync();
            }, false, false);
        }

        public async void OnServerFormDataUpdated(List<Guid> formDataIds)
        {
            await TaskHelper.RunSafeNet(async () =>
            {
                // Import objects that are not currently synchronizing
                await DataImportManager.Instance.ImportObjects(
                    formDataIds.Where(fdaId => !DataSyncTask.Instance.IsQueuedOrProcessing(fdaId)).ToList());
            }, false, false);
        }

        public async void OnServerFormDeleted(List<Guid> deletedFdaIds)
        {
            foreach (var deletedFdaId in deletedFdaIds)
            {
                // pushOrderToServer is false because the server already deleted these objects;
                // deletions run one after another.
                await DeleteObjectById(deletedFdaId, pushOrderToServer: false);
            }
        }

        /// <summary>
        /// For each summary of the form, takes the cached instance or else loads it from the local
        /// store, maps it to the given definition and rewrites the summaries in batches. A batch is
        /// flushed when it exceeds 500, and the rest at the end. Example: 1200 summaries are
        /// written as 501, 501 and 198. Any exception is reported and shown as a toast.
        /// </summary>
        public async Task RebuildSummaries(FormDefinitionModel formDefinition)
        {
            try
            {
                var summaries = await _selvedexObjectSummaryRepository.GetByFormDefinitionId(formDefinition.Id);
                var lstUpdate = new List<SelvedexObjectSummary>();
                int nbUpdated = 0;
                foreach (var summary in summaries)
                {
                    if (!_cache.TryGetValue(summary.Id, out var obsObject))
                    {
                        obsObject = await LocalStoreHandler.Instance.GetObject<SelvedexObjectModel>(summary.Id);
                    }

                    // On a cache hit this changes the live cached instance as well, not only the
                    // stored summary.
                    obsObject.MapDefinition(formDefinition);
                    lstUpdate.Add(obsObject.AsSelvedexObjectSummary());
                    if (lstUpdate.Count > 500)
                    {
                        await _selvedexObjectSummaryRepository.UpdateAllAsync(lstUpdate);
                        lstUpdate.Clear();
                    }

                    nbUpdated++;
                }

                await _selvedexObjectSummaryRepository.UpdateAllAsync(lstUpdate);
            }
            catch (Exception exception)
            {
                AppCenterManager.Instance.Report(exception, null);
                await HudHelper.Instance.Toast($"RebuildSummaries failed: {exception.Message}\n{exception.InnerException}");
            }
        }

        #endregion

        #region Map style

        /// <summary>
        /// Falls back to the definition's default style with defaults applied. If the icon field's
        /// first value has a list item with a style, a clone of that style is used instead, with
        /// fill and stroke colors taken from the icon extension field's first value where those are
        /// non-empty. A missing object, definition, field, value or style returns the fallback.
        /// </summary>
        public WktStyle GetWktStyle(SelvedexObjectModel selvedexObject)
        {
            if (selvedexObject == null)
            {
                return null;
            }

            if (selvedexObject.FormDefinition == null)
            {
                return null;
            }

            var resultWktStyle = selvedexObject.FormDefinition.DefaultWktStyleValue;
            resultWktStyle?.ApplyDefaultValues();

            if (!selvedexObject.FormDefinition.IconFieldId.HasValue)
            {
                return resultWktStyle;
            }

            var pointFieldModel = selvedexObject.Fields.FirstOrDefault(f => f.FormFieldDefinitionId == selvedexObject.FormDefinition.IconFieldId.Value);
            if (pointFieldModel == null)
            {
                return resultWktStyle;
            }

            var pointListItemValueModel = pointFieldModel.Values?.FirstOrDefault();
            if (pointListItemValueModel == null)
            {
                return resultWktStyle;
            }

            // A list item not yet resolved is fetched from the form definition cache and kept on
            // the value for later calls.
            if (pointListItemValueModel.ValueListItemId.HasValue && pointListItemValueModel.ListItem == null)
            {
                pointListItemValueModel.ListItem = FormDefinitionCacheManager.Instance.GetListItemFromCache(pointListItemValueModel.ValueListItemId.Value);
            }

            // The list item's style is cloned, so setting defaults and color overrides does not
            // change the style held on the list item.
            var baseIconModel = pointListItemValueModel.ListItem?.WktStyleValue?.Clone();
            if (baseIconModel == null)
            {
                return resultWktStyle;
            }

            baseIconModel.ApplyDefaultValues();

            if (selvedexObject.FormDefinition.IconExtensionFieldId.HasValue)
            {
                var colorFieldModel = selvedexObject.Fields.FirstOrDefault(f => f.FormFieldDefinitionId == selvedexObject.FormDefinition.IconExtensionFieldId.Value);
                var colorListItemValueModel = colorFieldModel?.Values?.FirstOrDefault();
                if (colorListItemValueModel != null)
                {
                    if (colorListItemValueModel.ValueListItemId.HasValue && colorListItemValueModel.ListItem == null)
                    {
                        colorListItemValueModel.ListItem = FormDefinitionCacheManager.Instance.GetListItemFromCache(colorListItemValueModel.ValueListItemId.Value);
                    }

                    var colorIconModel = colorListItemValueModel.ListItem?.WktStyleValue;
                    if (colorIconModel != null)
                    {
                        if (!string.IsNullOrEmpty(colorIconModel.FillColor))
                        {
                            baseIconModel.FillColor = colorIconModel.FillColor;
                        }

                        if (!string.IsNullOrEmpty(colorIconModel.StrokeColor))
                        {
                            baseIconModel.StrokeColor = colorIconModel.StrokeColor;
                        }
                    }
                }
            }

            return baseIconModel;
        }

        /// <summary>
        /// Follows the same chain as GetWktStyle with icon names: the definition's IconDefault is
        /// the fallback, and otherwise the icon field's list item icon is joined with the extension
        /// field's icon. Example: base "A" with extension "B" gives "AB"; an empty extension leaves
        /// "A".
        /// </summary>
        public string GetIconName(SelvedexObjectModel selvedexObject)
        {
            if (selvedexObject == null)
            {
                return null;
            }

            if (selvedexObject.FormDefinition == null)
            {
                return null;
            }

            var resultIconName = selvedexObject.FormDefinition.IconDefault;

            if (!selvedexObject.FormDefinition.IconFieldId.HasValue)
            {
                return resultIconName;
            }

            var pointFieldModel = selvedexObject.Fields.FirstOrDefault(f => f.FormFieldDefinitionId == selvedexObject.FormDefinition.IconFieldId.Value);
            if (pointFieldModel == null)
            {
                return resultIconName;
            }

            var pointListItemValueModel = pointFieldModel.Values?.FirstOrDefault();
            if (pointListItemValueModel == null)
            {
                return resultIconName;
            }

            if (pointListItemValueModel.ValueListItemId.HasValue && pointListItemValueModel.ListItem == null)
            {
                pointListItemValueModel.ListItem = FormDefinitionCacheManager.Instance.GetListItemFromCache(pointListItemValueModel.ValueListItemId.Value);
            }

            var baseIconModel = pointListItemValueModel.ListItem?.IconValue;
            if (string.IsNullOrEmpty(baseIconModel))
            {
                return resultIconName;
            }

            if (selvedexObject.FormDefinition.IconExtensionFieldId.HasValue)
            {
                var colorFieldModel = selvedexObject.Fields.FirstOrDefault(f => f.FormFieldDefinitionId == selvedexObject.FormDefinition.IconExtensionFieldId.Value);
                var colorListItemValueModel = colorFieldModel?.Values?.FirstOrDefault();
                if (colorListItemValueModel != null)
                {
                    if (colorListItemValueModel.ValueListItemId.HasValue && colorListItemValueModel.ListItem == null)
                    {
                        colorListItemValueModel.ListItem = FormDefinitionCacheManager.Instance.GetListItemFromCache(colorListItemValueModel.ValueListItemId.Value);
                    }

                    var colorIconModel = colorListItemValueModel.ListItem?.IconValue;
                    if (!string.IsNullOrEmpty(colorIconModel))
                    {
                        baseIconModel += colorIconModel;
                    }
                }
            }

            return baseIconModel;
        }

        #endregion

        #region Get Nested Items

        /// <summary>
        /// Reads all items of the hierarchy of 'selvedexObject'.
        /// </summary>
        public async Task<List<SelvedexObjectModel>> GetNestedObjects(SelvedexObjectModel selvedexObject, bool initFormulas = false)
        {
            // Candidates are the summaries sharing the object's root, narrowed to the ids from
            // GetNestedIds; each is loaded with GetSelvedexObject, so it is cached and prepared,
            // and a missing one yields null instead of an exception.
            var nestedSummaries = await _selvedexObjectSummaryRepository.GetByRootIdAsync(selvedexObject.RootId);
            var nestedIds = selvedexObject.GetNestedIds();
            var result = new List<SelvedexObjectModel>();

            foreach (var summary in nestedSummaries.Where(s => nestedIds.Contains(s.Id)).ToList())
            {
                var field = await GetSelvedexObject(summary.Id, initFormulas, false);

                // Only export current campaign items; a summary whose object is not stored is skipped
                if (field == null || selvedexObject.CampaignId != null && field.CampaignId != selvedexObject.CampaignId)
                {
                    continue;
                }

                result.Add(field);
            }

            return result;
        }

        #endregion

        #region Campaign

        /// <summary>
        /// Takes the campaign's inspection items, keeps those whose permission is above Non, and
        /// returns the summaries of their distinct root ids.
        /// </summary>
        public async Task<List<SelvedexObjectSummary>> GetAuthorizedCampaignRootItems(Guid campaignId)
        {
            var items = await GetCampaignInspectionItems(campaignId);

            var rootIds = items.Where(i => i.UserPermissions > UserPermission.Non)
                .Select(i => i.RootId)
                .Distinct()
                .ToList();

            return await _selvedexObjectSummaryRepository.GetAllByIdsAsync(rootIds);
        }

        public async Task<List<SelvedexObjectSummary>> GetCampaignInspectionItems(Guid campaignId)
        {
            // The campaign's summary gives its form definition, and every form under that root of
            // type Inspektion is collected; the repository then returns the summaries with this
            // campaign id and those form ids.
            var campaignSummary = await _selvedexObjectSummaryRepository.GetByIdAsync(campaignId);
            var formDefs = FormDefinitionCacheManager.Instance.GetByRootId(campaignSummary.FormDefinitionId);
            var inspectionFormIds = formDefs
                .Where(f => f.Type == FormType.Inspektion)
                .Select(f => f.Id)
                .ToList();

            return await _selvedexObjectSummaryRepository.GetByCampaignIdAndFormDefinitionId(campaignId, inspectionFormIds);
        }

        #endregion
    }
}
