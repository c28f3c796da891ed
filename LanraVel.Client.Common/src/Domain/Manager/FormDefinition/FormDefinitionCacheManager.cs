/*
 * Keeps form definitions and lists in memory, loaded from the local store, and prepares each form
 * before caching it by attaching its lists, linking parent and child fields and building extra
 * parameters. LoadFormDefinitionCaches fills the form cache in bulk and sets a flag that makes
 * GetById and GetAll wait in 250 ms steps until it finishes. Outside a bulk load, GetById loads a
 * missing form from the store on demand. Lists are loaded lazily by GetListFromCache, both during
 * preparation and as unawaited calls. Workflow lookups fall back to the cached form with the same
 * RootId that has workflow items.
 */
using LanraVel.Client.Common.Framework.Helper;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.FormDefinition.List;
using LanraVel.Common.Model.Workflow;
using LanraVel.Common.Tools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Domain.Manager.FormDefinition
{
    public class FormDefinitionCacheManager : SingletonBase<FormDefinitionCacheManager>, ISingletonManageable
    {
        /// <summary>
        /// Keyed by form id; every add in this class runs PrepareUsage on the form first, so cached
        /// forms already have lists, parents and extra parameters set.
        /// </summary>
        public ConcurrentDictionary<Guid, FormDefinitionModel> _formDefinitionCache;

        public ConcurrentDictionary<Guid, ListModel> _listCache;

        /// <summary>
        /// True only while LoadFormDefinitionCaches runs; GetById and GetAll poll it, while
        /// GetByRootId and GetPossibleParentForms read the cache without waiting.
        /// </summary>
        private bool _isLoadingCache;
        private readonly IFileAccessService _fileAccessService;

        public FormDefinitionCacheManager()
        {
            _formDefinitionCache = new ConcurrentDictionary<Guid, FormDefinitionModel>();
            _listCache = new ConcurrentDictionary<Guid, ListModel>();

            _fileAccessService = IoCHelper.Instance.GetInstance<IFileAccessService>();
        }

        public void ClearCaches()
        {
            _formDefinitionCache.Clear();
            _listCache.Clear();
        }

        public async Task ReloadCaches()
        {
            // ClearCaches also empties the list cache, so every list is read from the store again
            // during the load.
            ClearCaches();

            await LoadFormDefinitionCaches();
        }

        public async Task LoadFormDefinitionCaches()
        {
            _isLoadingCache = true;
            try
            {
                // Only forms are cleared here; lists cached by earlier calls stay and are reused
                // by PrepareUsage.
                _formDefinitionCache.Clear();
                var formDefinitions = await LocalStoreHandler.Instance.GetAllObjects<FormDefinitionModel>();
                foreach (var form in formDefinitions)
                {
                    // If the store returns two forms with the same id, the first one is prepared
                    // and cached and the later ones are skipped.
                    if (!_formDefinitionCache.ContainsKey(form.Id))
                    {
                        await PrepareUsage(form);

                        _formDefinitionCache.TryAdd(form.Id, form);
                        // Distinct asks for each list once per form; the calls are started without
                        // awaiting, and their exceptions are not observed here.
                        foreach (var listId in form.Fields.Where(f => f.LstId.HasValue).Select(f => f.LstId.Value).Distinct())
                        {
                            GetListFromCache(listId).Forget();
                        }
                    }
                }
            }
            finally
            {
                // Reset in finally so that a failing PrepareUsage, such as a missing parent field,
                // does not leave GetById and GetAll waiting forever.
                _isLoadingCache = false;
            }
        }

        public async Task AddToCacheForTesting(FormDefinitionModel formDefinitionModel)
        {
            // Unlike GetById, a second add for the same id throws instead of keeping the existing
            // entry.
            if (_formDefinitionCache.ContainsKey(formDefinitionModel.Id))
            {
                throw new NotSupportedException($"Form definition {formDefinitionModel.Id} already added to cache");
            }
            await PrepareUsage(formDefinitionModel);
            _formDefinitionCache.TryAdd(formDefinitionModel.Id, formDefinitionModel);
        }

        public void AddToCacheForTesting(ListModel list)
        {
            if (_listCache.ContainsKey(list.Id))
            {
                throw new NotSupportedException($"List {list.Id} already added to cache");
            }
            _listCache.TryAdd(list.Id, list);
        }

        public async Task<FormDefinitionModel> GetById(Guid formDefinitionId)
        {
            // Waiting here keeps a caller from loading and caching its own copy of a form that the
            // bulk load is about to add.
            while (_isLoadingCache)
            {
                await Task.Delay(250);
            }

            if (_formDefinitionCache.ContainsKey(formDefinitionId))
            {
                return _formDefinitionCache[formDefinitionId];
            }

            var formDef =  await LocalStoreHandler.Instance.GetObject<FormDefinitionModel>(formDefinitionId);
            if (formDef == null)
            {
                throw new KeyNotFoundException($"No form definition found for {formDefinitionId}");
            }

            await PrepareUsage(formDef);

            // If another caller cached the same id in the meantime, TryAdd keeps that entry and
            // this call still returns its own instance.
            _formDefinitionCache.TryAdd(formDefinitionId, formDef);
            return formDef;
        }

        /// <summary>
        /// Forms are fetched one after another in input order; an unknown id throws
        /// KeyNotFoundException and no partial list is returned.
        /// </summary>
        public async Task<List<FormDefinitionModel>> GetByIds(List<Guid> frmIds)
        {
            List<FormDefinitionModel> result = new List<FormDefinitionModel>();
            foreach (var frmId in frmIds)
            {
                result.Add(await GetById(frmId));
            }

            return result;
        }

        public List<FormDefinitionModel> GetByRootId(Guid rootId, FormType? typeFilter = null)
        {
            var result = _formDefinitionCache.Values.Where(f => f.RootId == rootId).ToList();
            if (typeFilter != null)
            {
                result = result.Where(f => f.Type == typeFilter.Value).ToList();
            }
            return result;
        }

        public async Task<IList<FormDefinitionModel>> GetAll()
        {
            while (_isLoadingCache)
            {
                await Task.Delay(250);
            }

            return _formDefinitionCache.Values.ToList();
        }

        public async Task<string> GetIconFullPath(SelvedexObjectSummary objectSummary)
        {
            if (objectSummary == null)
            {
                return null;
            }
            var form = await GetById(objectSummary.FormDefinitionId);
            if (form == null)
            {
                return null;
            }
            var iconFileName = objectSummary.IconName;
            if (string.IsNullOrEmpty(iconFileName))
            {
                iconFileName = form.IconDefault;
            }
            if (string.IsNullOrEmpty(iconFileName))
            {
                return null;
            }
            // A name without an extension gets ".png": "truck" becomes "truck.png", while
            // "truck.jpg" is left as it is.
            if (!iconFileName.Contains("."))
            {
                iconFileName = iconFileName + ".png";
            }

            // Icons live in a folder named after the form id under the media directory.
            string iconFile = Path.Combine(_fileAccessService.MediaDirectoryPath, objectSummary.FormDefinitionId.ToString(), iconFileName);

            if (Device.RuntimePlatform == Device.iOS)
            {
                var ext = iconFile.Substring(iconFile.Length - 4, 4);
                var iconFile2 = iconFile.Substring(0, iconFile.Length - 4) + "@2x" + ext;
                var iconFile3 = iconFile.Substring(0, iconFile.Length - 4) + "@3x" + ext;

                if (File.Exists(iconFile2))
                {
                    return iconFile2;
                }
                if (File.Exists(iconFile3))
                {
                    return iconFile3;
                }
            }
            else
            {
                // On other platforms only an existing file is returned.
                if (!File.Exists(iconFile))
                {
                    return null;
                }
            }
            return iconFile;
        }

        /// <summary>
        /// Cache hit returns at once; on a miss the list is loaded by the string form of its id,
        /// its items are chained into a hierarchy and it is marked loaded before caching, so two
        /// concurrent misses may both load and only the first one stays cached.
        /// </summary>
        public async Task<ListModel> GetListFromCache(Guid listId)
        {
            if (_listCache.ContainsKey(listId))
            {
                return _listCache[listId];
            }

            var list = await LocalStoreHandler.Instance.GetObject<ListModel>(listId.ToString());

            HierarchyHelper.ChainHierarchy(list.Items);
            list.IsLoaded = true;
            _listCache.TryAdd(listId, list);
            return list;
        }

        /// <summary>
        /// Scans only lists already in the cache and returns the first item with a matching id, or
        /// null when none matches.
        /// </summary>
        public ListItemModel GetListItemFromCache(Guid listItemId)
        {
            foreach (var listPair in _listCache)
            {
                var item = listPair.Value.Items.FirstOrDefault(i => i.Id == listItemId);
                if (item != null)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Returns cached forms that have a field linking to the given form as a sub-form; forms
        /// not yet cached are not found.
        /// </summary>
        public IList<FormDefinitionModel> GetPossibleParentForms(Guid formDefinitionId)
        {
            return _formDefinitionCache.Values.Where(form => form.Fields.Any(f => f.SubFormLinks.Any(s => s.SubFormId == formDefinitionId))).ToList();
        }

        /// <summary>
        /// Mutates the form in place, field by field, in field order; a parent id pointing outside
        /// this form throws and stops the caller from caching the form.
        /// </summary>
        private async Task PrepareUsage(FormDefinitionModel form)
        {
            foreach (var field in form.Fields)
            {
                if (field.LstId.HasValue)
                {
                    field.List = await GetListFromCache(field.LstId.Value);
                }

                if (field.ParentId.HasValue)
                {
                    var parentField = form.Fields.FirstOrDefault(v => v.Id == field.ParentId);
                    if (parentField == null)
                    {
                        throw new Exception($"Parent Id {field.ParentId} not found for field  {field.NameDe} - {field.Id}");
                    }
                    else
                    {
                        // Keeps Children free of duplicates when the same form object is prepared
                        // again.
                        if (parentField.Children.All(c => c.Id != field.Id))
                        {
                            parentField.Children.Add(field);
                        }
                        field.Parent = parentField;
                    }
                }

                // A bad extra-parameter format shows an alert and moves on to the next field,
                // leaving ExtraParametersModel unchanged.
                try
                {
                    field.ExtraParametersModel = new LanraVel.Common.Model.FormDefinition.ExtraParameters.ExtraParametersModel(field);
                }
                catch (Exception e)
                {
                    await DialogHelper.DisplayAlert(
                        "Extra parameter wrong format",
                        $"Failed to build extra-param on field {field.DefaultOrder} {field.NameDe} ({field.Id}):\n{e.Message}",
                        Resources.ResStrings.Ok_Btn);
                }
            }
        }

        public async Task<WorkflowModel> GetWorkflowDefinition(Guid formId)
        {
            var form = await GetById(formId);
            if (form.Workflow != null && form.Workflow.Items.Count > 0)
            {
                return form.Workflow;
            }
            else
            {
                // Falls back to the cached form with the same RootId whose workflow has items;
                // null if none, and SingleOrDefault throws if more than one has them.
                return _formDefinitionCache.Values.Where(f => f.RootId == form.RootId).SingleOrDefault(f => f.Workflow?.Items.Count > 0)?.Workflow;
            }
        }

        public async Task<bool> IsWorkflowEndStatus(Guid? statusId, Guid formId)
        {
            // A missing status can never be an end status.
            if (statusId == null)
            {
                return false;
            }

            var form = await GetById(formId);
            if (form.Workflow == null || form.Workflow.Items.Count == 0)
            {
                // Same fallback as GetWorkflowDefinition; with no form carrying a workflow the
                // answer is false.
                form = _formDefinitionCache.Values.Where(f => f.RootId == form.RootId).SingleOrDefault(f => f.Workflow?.Items.Count > 0);
                if (form == null)
                {
                    return false;
                }
            }
            // True only when the status id matches a workflow item flagged as an end status.
            return form.Workflow.Items.Where(i => i.IsEndStatus).Select(i => i.Id).ToList().Contains(statusId.Value);
        }
    }
}
