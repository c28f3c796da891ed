/*
 * Builds the list of imported object summaries that the user can search, limited to a set of
 * forms. ImportedObjectListViewModel picks which forms to query. It uses the ids passed through
 * navigation or, when there are none, the forms referenced by locally stored import packages. It
 * then drops forms that are no longer stored locally and asks the repository for summaries. These
 * are ordered by distance from the map centre when every form is geolocated, and by title
 * otherwise. Each summary is wrapped in ImportedObjectListItemViewModel, which formats a distance
 * only when it is given a position. Setting FormIdsQuery, both commands and the form-data or
 * default-photo messages all trigger a forced reload.
 */
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using LanraVel.Client.Common.Repositories.Interfaces;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Tools.Messages;
using LanraVel.Common.Model.DataImport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map.Coordinates;
using Xamarin.Forms;
namespace LanraVel.Client.Common.ViewModels.List
{
    public class ImportedObjectListItemViewModel : BaseViewModel
    {
        #region Public properties

        public string Title => Source.Title;

        public string Subtitle => Source.Subtitle;

        public string Distance { get; set; }

        public SelvedexObjectSummary Source { get; }

        #endregion

        #region Contructors

        /// <summary>
        /// Distance stays null when no position is given or when either stored coordinate is
        /// exactly zero, so an object at latitude 0 or longitude 0 shows no distance. UnitPoint is
        /// built longitude first, then latitude.
        /// </summary>
        public ImportedObjectListItemViewModel(SelvedexObjectSummary importedObjectSummary, UnitPoint position)
        {
            Source = importedObjectSummary;

            if (position is null)
                return;

            if (importedObjectSummary.Latitude == 0 || importedObjectSummary.Longitude == 0)
                return;

            Distance = GetFormatedDistance(MapCoordinatesHelper.GetKmDistanceFromWgs84(
                position,
                new UnitPoint(importedObjectSummary.Longitude, importedObjectSummary.Latitude)));
        }
        #endregion

        /// <summary>
        /// Input is in kilometres. For example, 12.4 gives "12 km", 3.456 gives "3.46 km" and 0.25
        /// gives "250 m". Exactly 10 falls to the two-decimal branch and exactly 1 falls to metres
        /// ("1,000 m", with the separator set by the current culture).
        /// </summary>
        string GetFormatedDistance(double distance)
        {
            if (distance > 10)
                return $"{distance:N0} km";

            if (distance > 1)
                return $"{distance:F2} km";

            return $"{distance * 1000:N0} m";
        }

        #region Overrides

        public override string ToString() => Source.Title;

        #endregion
    }

    /// <summary>
    /// Shell navigation copies the "PageTitle" and "FormIds" query parameters into these
    /// properties, so setting FormIdsQuery this way also starts a load.
    /// </summary>
    [QueryProperty(nameof(ImportedObjectListViewModel.Title), "PageTitle")]
    [QueryProperty(nameof(ImportedObjectListViewModel.FormIdsQuery), "FormIds")]
    public class ImportedObjectListViewModel : BaseViewModel
    {
        #region Private properties

        string _title = ResStrings.Objects_Ttl;
        /// <summary>
        /// Starts as a non-null value, so a first non-forced load with a null SearchText is not
        /// taken as a repeat and skipped.
        /// </summary>
        string _lastSearchFilter = "none";
        string _formIdsQuery;
        private readonly ISelvedexObjectSummaryRepository _selvedexObjectSummaryRepo;
        #endregion

        #region Public properties

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        public string FormIdsQuery
        {
            get { return _formIdsQuery; }
            set
            {
                // A new form set clears the search text. The reload below runs even when the value
                // is the same.
                bool haveChanged = _formIdsQuery != value;
                _formIdsQuery = value;

                if (haveChanged)
                    SearchText = null;

                // OnSearchExecuted is async void, so the setter returns before the list is loaded.
                OnSearchExecuted();
            }
        }

        List<ImportedObjectListItemViewModel> _itemsSource;
        public List<ImportedObjectListItemViewModel> ItemsSource
        {
            get => _itemsSource;
            set => Set(ref _itemsSource, value);
        }

        string _searchText;
        public string SearchText
        {
            get => _searchText;
            set => Set(ref _searchText, value);
        }

        bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }

        #endregion

        #region Commands

        public Command SearchCommand { get; }

        public Command RefreshCommand { get; }

        #endregion

        #region Contructors

        public ImportedObjectListViewModel(
            ISelvedexObjectSummaryRepository selvedexObjectSummaryRepo
           )
        {
            _selvedexObjectSummaryRepo = selvedexObjectSummaryRepo;

            // register message
            MessageHelper.FormDataMessageHelper.
                RegisterFormDataChanged(this, async forms => { await LoadImportedObjectsList(true); });

            MessageHelper.FormDataMessageHelper.
                RegisterDefaultPhotoChanged(this, async selvedex => { await LoadImportedObjectsList(true); });

            // IsBusy is set before loading and is cleared only at the end of
            // LoadImportedObjectsList.
            RefreshCommand = new Command(async () =>
             {
                 IsBusy = true;
                 await LoadImportedObjectsList(true);
             });

            SearchCommand = new Command(OnSearchExecuted);
        }

        #endregion

        async void OnSearchExecuted()
        {
            await LoadImportedObjectsList(true);
        }

        public async Task LoadImportedObjectsList(bool forceReload = false)
        {
            // The map centre is read on every call, even when the load is skipped just below.
            var coordinates = CrossViewModelLocator.Instance.MapViewModel.GetCenterCoordinates();

            // The load is skipped only when it is not forced and the search text has not changed
            // since the last load. Every caller in this file forces it.
            if (!forceReload && _lastSearchFilter == SearchText)
                return;

            _lastSearchFilter = SearchText;

            // FormIdsQuery is a comma-separated list of GUIDs. A malformed entry makes the Guid
            // constructor throw a FormatException.
            List<Guid> formIdsFilter = string.IsNullOrEmpty(FormIdsQuery) ? new List<Guid>() : FormIdsQuery.Split(',').Select(qId => new Guid(qId)).ToList();

            // With no ids given, the forms used are those referenced by at least one stored import
            // package that have no MenuTranslationId.
            if (formIdsFilter.Count == 0)
            {
                var packages = await LocalStoreHandler.Instance.GetAllObjects<ImportPackageModel>();
                var packagesForm = packages.Select(p => p.FormId).Distinct();

                var forms = await FormDefinitionCacheManager.Instance.GetAll();
                formIdsFilter.AddRange(
                    forms
                    .Where(f => !f.MenuTranslationId.HasValue && packagesForm.Contains(f.Id))
                    .Select(f => f.Id));
            }

            // The flag starts true and is ANDed across forms, so a single non-geolocated form
            // switches the order to title and removes distances for every item.
            bool geolocatedForms = true;
            // The loop runs over a copy because entries are removed from formIdsFilter inside it.
            foreach (var formId in formIdsFilter.ToList())
            {
                // A form the server took off the device since the list was opened is left out;
                // GetById throws for it.
                if (await LocalStoreHandler.Instance.GetObject<LanraVel.Common.Model.FormDefinition.FormDefinitionModel>(formId) == null)
                {
                    formIdsFilter.Remove(formId);
                    continue;
                }
                geolocatedForms &= (await FormDefinitionCacheManager.Instance.GetById(formId)).IsGeolocated;
            }

            // When no form is left, the repository is not called and the list becomes empty.
            var resultList = formIdsFilter.Count > 0
                ? await _selvedexObjectSummaryRepo.GetObjectSummaries(SearchText, formIdsFilter, geolocatedForms ? Repositories.Interfaces.OrderBy.CentricDistance : Repositories.Interfaces.OrderBy.Title, coordinates)
                : new List<SelvedexObjectSummary>();

            // The position is passed only when ordering by distance, so items show a distance only
            // in that case.
            ItemsSource = resultList.Select(o => new ImportedObjectListItemViewModel(o, geolocatedForms ? coordinates : null)).ToList();

            IsBusy = false;
        }
    }
}
