/*
 * Drives the observation list. It loads object summaries from the repository, filtered by search
 * text and by a set of form ids, and reloads them on form data, default photo and deletion
 * messages. It also reloads on refresh, on search and when the view model is loaded. Deleting asks
 * for confirmation through a notification message, then deletes under a busy HUD and reloads.
 * IsBusy is raised by the refresh command and cleared when a load completes.
 */
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using LanraVel.Client.Common.Repositories.Interfaces;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Tools.Messages;
using static LanraVel.Client.Common.Tools.Messages.Message;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.DataImport;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition;
using Syncfusion.XForms.PopupLayout;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanraVel.Client.Common.ViewModels.List
{
    public class ObservationListViewModel : BaseViewModel, INavigationViewModel
    {
        public List<SelvedexObjectSummary> ItemsSource { get => _itemsSource; set => Set(ref _itemsSource, value); }

        private ISelvedexObjectSummaryRepository _selvedexObjectSummaryRepo;
        private List<SelvedexObjectSummary> _itemsSource;

        public string Title { get => _title; set => Set(ref _title, value); }
        public bool IsBusy { get => _isBusy; set => Set(ref _isBusy, value); }
        public string SearchText { get => _searchText; set => Set(ref _searchText, value); }
        public Command RefreshCommand { get; set; }
        public Command DeleteFormDataCommand { get; set; }
        public Command SearchCommand { get; }

        private string _title;
        private bool _isBusy;
        private string _searchText;

        /// <summary>
        /// This starts as a sentinel rather than null, so the first non-forced load runs even while
        /// SearchText is still null.
        /// </summary>
        private string _lastSearchFilter = "none";


        public ObservationListViewModel(ISelvedexObjectSummaryRepository selvedexObjectSummaryRepo)
        {
            _selvedexObjectSummaryRepo = selvedexObjectSummaryRepo;

            MessageHelper.FormDataMessageHelper.RegisterFormDataChanged(this, async o => await LoadObservationsList(true));
            MessageHelper.FormDataMessageHelper.RegisterDefaultPhotoChanged(this, async o => await LoadObservationsList(true));
            MessageHelper.FormDataMessageHelper.RegisterSelvedexObjectDeleted(this, async o => await LoadObservationsList(true));

            // CanExecute blocks on the async permission check with .Result, so every evaluation
            // loads the object synchronously. The check runs on the thread pool: on the main
            // thread its awaits would resume on the very thread that .Result blocks.
            DeleteFormDataCommand = new Command((object formData) => DeleteFormDataExecuted((SelvedexObjectSummary)formData), formData => formData is SelvedexObjectSummary summary && Task.Run(() => CanExecuteDeleteFormData(summary)).Result);
            // IsBusy is cleared only at the end of LoadObservationsList. If the load throws, it
            // stays true.
            RefreshCommand = new Command(async (o) =>
            {
                IsBusy = true;
                await LoadObservationsList(true);
            });

            SearchCommand = new Command(SearchExecuted);
        }

        public async void LoadViewModel()
        {
            await LoadObservationsList(true);
        }

        private async void SearchExecuted()
        {
            await LoadObservationsList(true);
        }

        public async Task LoadObservationsList(bool forceReload)
        {
            // Every caller shown here passes true, so this early exit only skips a repeated
            // non-forced call with unchanged search text.
            if (!forceReload && _lastSearchFilter == SearchText)
                return;

            _lastSearchFilter = SearchText;

            Title = ResStrings.Observations_Ttl;

            List<Guid> formFilters = new List<Guid>();

            // Form ids referenced by import packages are collected here and kept out of
            // formFilters below.
            List<ImportPackageModel> packages = await LocalStoreHandler.Instance.GetAllObjects<ImportPackageModel>();
            IEnumerable<Guid> packagesForm = packages.Select(p => p.FormId).Distinct();

            IList<FormDefinitionModel> forms = await FormDefinitionCacheManager.Instance.GetAll();
            // Example: form A has a MenuTranslationId, form B is used by a package, and form C has
            // neither. formFilters is then [C].
            formFilters.AddRange(forms.Where(f => f.MenuTranslationId == null && !packagesForm.Contains(f.Id)).Select(f => f.Id));

            ItemsSource = await _selvedexObjectSummaryRepo.GetObjectSummaries(SearchText, formFilters.ToList(), OrderBy.CreateDate);
            IsBusy = false;
        }

        private async Task<bool> CanExecuteDeleteFormData(SelvedexObjectSummary summary)
        {
            // The loaded object is disposed right after the check. A missing object yields false
            // rather than throwing.
            using (SelvedexObjectModel selvedexObject = await FormDataManager.Instance.GetSelvedexObject(summary.Id, false, false))
                return selvedexObject != null && selvedexObject.UserPermissions.HasFlag(UserPermission.ObservationDelete);
        }

        public void DeleteFormDataExecuted(SelvedexObjectSummary formData)
        {
            // Nothing happens unless the user confirms. The delete and the reload share one busy
            // HUD, so the HUD stays up until the refreshed list is set.
            MessageHelper.NotificationMessageHelper.Send(new NotificationMessage(ResStrings.DeleteObservation_Msg, ResStrings.ConfirmDelete_Ttl, ResStrings.Ok_Btn, ResStrings.Cancel_Btn, async (isConfirmed) =>
            {
                if (isConfirmed)
                {
                    using (await HudHelper.Instance.GetBusyHud())
                    {
                        await FormDataManager.Instance.DeleteObjectById(formData.Id, true);
                        await LoadObservationsList(true);
                    }
                }
            }));
        }
    }
}
