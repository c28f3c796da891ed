/*
 * Keeps the device's local store in step with server data in two ways: individual form-data
 * objects fetched in chunks from id lists, and whole import packages fetched as their objects plus
 * a media zip. CheckPackagesUpToDate compares the server's package list with the stored one, flags
 * new or changed packages and removes vanished ones. UpdateFormData applies a metadata response by
 * dropping objects no longer reachable by role and passing the role and package ids to
 * ImportObjects. StartPackageImport drives a package through its states, persisting and
 * broadcasting each change. RetryImport and CheckStuck use the running list to avoid duplicate or
 * orphaned runs, and Lock/Unlock set a flag that ImportObjects polls to stop early.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.DataImport;
using LanraVel.Common.WebApi;

namespace LanraVel.Client.Common.Domain.Manager.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LanraVel.Common.Model.Enums;
    using LanraVel.Common.Model.FormData;
    using LanraVel.Common.Framework.Extensions;
    using LanraVel.Common.Model.Metadata;
    using Models.Common;
    using LanraVel.Client.Common.Models;
    using LanraVel.Client.Common.Domain.Manager.Files;
    using LanraVel.Client.Common.Repositories.Interfaces;
    using LanraVel.Client.Common.Services;
    using LanraVel.Client.Common.Tools.Messages;
    using LanraVel.Client.Common.Views.Form.Coordinator;
    using LanraVel.Common.Framework.Model;

    /// <summary>
    /// Single shared instance, so the running and retrying lists and the lock flag are seen by
    /// every caller.
    /// </summary>
    public class DataImportManager : SingletonBase<DataImportManager>, ISingletonManageable
    {
        /// <summary>
        /// Packages currently inside StartPackageImport; filled after the starting state is saved
        /// and emptied in its finally block.
        /// </summary>
        private List<ImportPackageModel> _runningImportPackage = new List<ImportPackageModel>();
        /// <summary>
        /// Packages currently inside RetryImport, used only to reject a second retry of the same
        /// package Id.
        /// </summary>
        private List<ImportPackageModel> _retryingImportPackage = new List<ImportPackageModel>();
        /// <summary>
        /// Polled by ImportObjects before starting, before each chunk and before each object;
        /// setting it stops the import but keeps the objects already processed.
        /// </summary>
        private bool _isLocked = false;

        /// <summary>
        /// Resolved from the IoC helper on each access rather than held in a field.
        /// </summary>
        private ISelvedexObjectSummaryRepository _selvedexObjectSummaryRepo => SingletonBase<IoCHelper>.Instance.GetInstance<ISelvedexObjectSummaryRepository>();

        /// <summary>
        /// This function detect errors state and detect new packages, to update local db, when import view retrieved the database, the state is synchronized
        /// </summary>
        /// <param name="serverPackages">List of packages from server</param>
        /// <returns></returns>
        public async Task CheckPackagesUpToDate(List<ImportPackageModel> serverPackages)
        {
            // Reconciliation runs only while the form definition updater is in neither the
            // UpdateFailed nor the Done status.
            if (FormDefinition.FormDefinitionUpdater.Instance.UpdateStatus != Domain.Manager.FormDefinition.UpdateStatus.UpdateFailed && FormDefinition.FormDefinitionUpdater.Instance.UpdateStatus != Domain.Manager.FormDefinition.UpdateStatus.Done)
            {
                var existingPackages = await SingletonBase<LocalStoreHandler>.Instance.GetAllObjects<ImportPackageModel>();

                var hasChanges = false;

                foreach (var serverPackage in serverPackages)
                {
                    var localPackage = existingPackages.FirstOrDefault(lp => lp.Id == serverPackage.Id);

                    if (localPackage == null)
                    {
                        hasChanges = true;
                    }

                    // Same Id and same Version means nothing changed, so the server entry inherits
                    // the locally tracked import state before it overwrites the stored one.
                    if (localPackage != null && localPackage.Version == serverPackage.Version)
                    {
                        serverPackage.State = localPackage.State;
                        serverPackage.Version = localPackage.Version;
                    }
                    else
                    {
                        hasChanges = true;
                        // Any new or changed package needs action. A previously imported package
                        // becomes ImportedToUpdate; everything else becomes ToImport.
                        serverPackage.State = localPackage?.State == ImportPackageStatus.Imported
                                                  ? ImportPackageStatus.ImportedToUpdate
                                                  : ImportPackageStatus.ToImport;
                    }

                    // Each server package is written back with its resolved state, so the stored
                    // list follows the server's list.
                    await SingletonBase<LocalStoreHandler>.Instance.PutObject(serverPackage);
                }

                // Stored packages whose Id no longer appears in the server list; with an empty
                // server list every stored package lands here.
                var missingPackages = existingPackages.Where(p => serverPackages.All(s => s.Id != p.Id)).ToList();

                foreach (var package in missingPackages)
                {
                    // Only imported packages have media and objects to remove; all missing
                    // packages lose their stored record on the next line.
                    if (package.IsImported)
                        await DeletePackage(package);

                    await SingletonBase<LocalStoreHandler>.Instance.DeleteObject<ImportPackageModel>(package.Id.ToString());
                }

                // The prompt appears only when a package is new or changed; removals alone do not
                // trigger it.
                if (hasChanges && await DialogHelper.DisplayAlert(
                            Resources.ResStrings.AppUpdateRequired_Ttl,
                            Resources.ResStrings.ImportPackage_NewVersion,
                            Resources.ResStrings.Ok_Btn,
                            Resources.ResStrings.Cancel_Btn))
                {
                    // Confirming the dialog opens the import page, where the user can start the
                    // flagged packages.
                    await NavigationManager.GoToAsync("//" + NavigationPages.ImportObjectsPage, true);
                }
            }
        }

        /// <summary>
        /// Update metadata objects
        /// </summary>
        /// <param name="metadataResponse">The MobileMetadataResponse received from the server</param>
        /// <returns>The Task to dialog with server, the MobileMetadataResponse asking and receiving all the changes</returns>
        public async Task UpdateFormData(MobileMetadataResponse metadataResponse)
        {
            await TaskHelper.RunSafeNet(async () =>
            {
                try
                {
                    // Yielding first lets the caller continue before the import work begins.
                    await Task.Yield();

                    // Keep-alive is switched on here and always switched off in the finally block,
                    // even after a failure.
                    MessageHelper.ApplicationMessageHelper.SendKeepAppAlive(true);

                    var userMetadata = await SingletonBase<LocalStoreHandler>.Instance.GetObject<UserMetadata>("UserMetadata");

                    // A first sync has no stored metadata, so an empty one is created and later
                    // saved.
                    if (userMetadata == null)
                    {
                        userMetadata = new UserMetadata();
                    }

                    if (metadataResponse.UserRightsChanged)
                    {
                        //In case of UserRightChanged we have to remove object not anymore accessible
                        var itemsToRemove = userMetadata.RoleRelatedObjectIds.Except(metadataResponse.RoleRelatedObjectIds)
                                                        .ToList();

                        foreach (var itemToRemove in itemsToRemove)
                        {
                            // The package list is read again for each removed id, so packages
                            // imported meanwhile are taken into account.
                            var allObjects = await SingletonBase<LocalStoreHandler>.Instance.GetAllObjects<ImportPackageModel>();
                            var importedPackages = allObjects.Where(p => p.IsImported).Select(p => p.Id).ToList();

                            var summaryToRemove = await _selvedexObjectSummaryRepo.TryGetByIdAsync(itemToRemove);
                            if (summaryToRemove == null)
                                continue;

                            // Objects that came with an imported package stay, since the package,
                            // not the role, grants them.
                            if (summaryToRemove.PackageId != null && importedPackages.Contains(summaryToRemove.PackageId.Value))
                                continue;

                            // Objects still waiting to be sent to the server are kept so local
                            // edits are not lost.
                            if (!summaryToRemove.ToSync)
                            {
                                await _selvedexObjectSummaryRepo.DeleteAsync(summaryToRemove);

                                // won't be retrieved by the formulas
                                await SingletonBase<LocalStoreHandler>.Instance.DeleteObject<SelvedexObjectModel>(summaryToRemove.Id);
                            }
                        }

                        // Clearing here and re-adding the response ids below makes the stored role
                        // ids equal the server's list when rights changed; otherwise the lists are
                        // merged.
                        userMetadata.RoleRelatedObjectIds.Clear();
                    }

                    // A fresh list is built because ImportObjects empties the list it is given;
                    // package ids are added only if not already present.
                    var metadatas = metadataResponse.RoleRelatedObjectIds.ToList();

                    metadatas.AddRangeIfNotExist(metadataResponse.PackageRelatedObjectIds);


                    await ImportObjects(metadatas);

                    // Metadata and the sync timestamp are saved only after ImportObjects returns,
                    // so a failed or locked import leaves the previous timestamp in place.
                    userMetadata.RoleRelatedObjectIds.AddRangeIfNotExist(metadataResponse.RoleRelatedObjectIds);
                    userMetadata.LastServerSyncDate = metadataResponse.Timestamp;
                    await SingletonBase<LocalStoreHandler>.Instance.PutObject("UserMetadata", userMetadata);
                    await SingletonBase<LocalStoreHandler>.Instance.PutObject<DateTimeOffset?>("LastServerSyncDate", metadataResponse.Timestamp);
                }
                catch (Exception e)
                {
                    // Errors are reported and shown as a toast rather than rethrown to the caller.
                    SingletonBase<AppCenterManager>.Instance.Report(e, callerMethod: nameof(UpdateFormData));

                    await SingletonBase<HudHelper>.Instance.Toast($"Import user data failed with: {e}");
                }
                finally
                {
                    MessageHelper.ApplicationMessageHelper.SendKeepAppAlive(false);
                }

            });
        }

        /// <summary>
        /// Import objects into local repository
        /// </summary>
        /// <param name="fdaIds">List of FormDataId to import</param>
        /// <returns></returns>
        public async Task ImportObjects(List<Guid> fdaIds)
        {
            // Checked once before any work, then again per chunk and per object below.
            if (_isLocked)
                return;

            // An empty list sends no badge update and no change message.
            if (fdaIds.Count == 0)
                return;

            // The badge starts at the full count and is lowered as objects are processed.
            MessageHelper.ApplicationMessageHelper.SendBadgeDataSyncCounter(SyncBadgeType.DataDownload, fdaIds.Count);
            var updatedObjects = new List<Guid>();
            int processingCounter = 0;
            int totalItems = fdaIds.Count;

            // Ids are requested from the server in chunks of up to 500; for 1200 ids that is three
            // requests of 500, 500 and 200.
            const int chunkSize = 500;
            var selectedObjects = fdaIds.Take(chunkSize).ToList();
            while (selectedObjects.Count > 0)
            {
                if (_isLocked)
                    return;

                // Only ids in the current chunk are fetched.
                var objects = await ApiService.GetFor<IFormDataApi>().GetByIds(selectedObjects);

                foreach (var serverFormData in objects)
                {
                    try
                    {
                        if (_isLocked)
                            return;

                        // Counted before processing, so skipped and failed objects still lower the
                        // badge.
                        processingCounter++;

                        // Every fetched object is prepared, including ones skipped or deleted
                        // below.
                        await FormDataManager.Instance.PrepareUsage(serverFormData, false);

                        //we need to check if we already have this object.

                        var localFormData = await SingletonBase<LocalStoreHandler>.Instance.GetObject<SelvedexObjectModel>(serverFormData.Id);
                        if (localFormData != null)
                        {
                            //case data did not change just passed because there was some event about it.
                            if (localFormData.ServerChangeDateOffset == serverFormData.ServerChangeDateOffset)
                                continue;

                            // A server-side delete date removes the local copy and skips the rest
                            // of the update.
                            if (serverFormData.DeleteDate != null)
                            {
                                await FormDataManager.Instance.DeleteObjectById(localFormData.Id, false);
                                continue;
                            }
                        }
                        else
                        {
                            // Deleted objects that were never stored locally are simply ignored.
                            if (serverFormData.DeleteDate != null)
                                continue;

                            if (serverFormData.FormDefinition.Type == FormType.Popup)
                            {
                                // Popup forms count as new when their change date falls within the
                                // last seven days, for example changed three days ago gives true
                                // and ten days ago gives false.
                                serverFormData.IsNew = DateTime.Now.AddDays(-7).CompareTo(serverFormData.ChangeDateOffset.LocalDateTime) <= 0;
                            }
                        }

                        // New and changed objects are saved locally, then queued so their files
                        // can be downloaded.
                        await FormDataManager.Instance.UpdateLocal(serverFormData, true, true);

                        await DownloadTask.Instance.AddToQueue(serverFormData);

                        // if form opened, we update his data
                        if (FormCoordinator.Instance.IsViewModelOpened(serverFormData.Id))
                        {
                            // An open form is reloaded from the store and its formulas and
                            // visibility are evaluated against the fresh data.
                            using (var localObject = await FormDataManager.Instance.GetSelvedexObject(serverFormData.Id, true, true))
                            {
                                await SingletonBase<Domain.Formula.FormulaManager>.Instance.EvaluateAll(localObject);
                                await SingletonBase<Domain.Formula.FormulaVisibilityManager>.Instance.EvaluateAll(localObject);
                            }

                            //Have to wait form and subform lists built
                            await SingletonBase<Domain.Formula.FormulaManager>.Instance.PostFormRenderingEvaluate(serverFormData.Id);
                            await SingletonBase<Domain.Formula.FormulaVisibilityManager>.Instance.PostFormRenderingEvaluate(serverFormData.Id);
                            FormCoordinator.Instance.RefreshSubFormList(serverFormData.Id);
                        }

                        // Only objects actually saved are reported in the change message at the
                        // end.
                        updatedObjects.Add(serverFormData.Id);
                    }
                    finally
                    {
                        // Runs even on continue or return, so the badge is updated every 20
                        // objects and on each of the last 19; with 45 items it updates at 20, 40,
                        // then 26 through 45.
                        if (processingCounter % 20 == 0 || totalItems - processingCounter < 20)
                        {
                            MessageHelper.ApplicationMessageHelper.SendBadgeDataSyncCounter(SyncBadgeType.DataDownload, totalItems - processingCounter);
                        }
                    }
                }

                // Processed ids are removed from the caller's list, so the list is empty when the
                // import finishes normally.
                fdaIds.RemoveRange(0, selectedObjects.Count);

                selectedObjects = fdaIds.Take(chunkSize).ToList();
            }

            // Reached only when every chunk is done; an early return for the lock skips this
            // reset.
            MessageHelper.ApplicationMessageHelper.SendBadgeDataSyncCounter(SyncBadgeType.DataDownload, 0);

            if (updatedObjects.Any())
            {
                // One message lists every saved id so listeners refresh once.
                MessageHelper.FormDataMessageHelper.SendFormDataChanged(updatedObjects);
            }
        }

        /// <summary>
        /// Lets later ImportObjects calls run again after Lock.
        /// </summary>
        public void Unlock()
        {
            _isLocked = false;
        }

        /// <summary>
        /// Makes ImportObjects return at its next check; already saved objects stay saved.
        /// </summary>
        public void Lock()
        {
            _isLocked = true;
        }

        /// <summary>
        /// Removes the media folder named after the package's form Id, then hands the package
        /// record to the package manager.
        /// </summary>
        public async Task DeletePackage(ImportPackageModel package)
        {
            var fileAccessService = SingletonBase<IoCHelper>.Instance.GetInstance<IFileAccessService>();
            if (System.IO.Directory.Exists(System.IO.Path.Combine(fileAccessService.MediaDirectoryPath, package.FormId.ToString())))
                DirectoryHelper.Delete(System.IO.Path.Combine(fileAccessService.MediaDirectoryPath, package.FormId.ToString()));

            await ImportPackageManager.Instance.DeletePackage(package);
        }

        /// <summary>
        /// Runs the full import of one package: objects, summaries, media, optional miniatures,
        /// then the Imported state; any exception moves it to the matching error state.
        /// </summary>
        public async Task StartPackageImport(ImportPackageModel package)
        {
            await TaskHelper.RunSafeNet(async () =>
            {
                try
                {
                    await Task.Yield();
                    // Runs before this package is added to the running list, so a processing state
                    // left by an interrupted run is turned into an error first.
                    CheckStuck(package);

                    // The starting state depends on how far the package got before; see
                    // SetStartingState.
                    await SetStartingState(package);

                    MessageHelper.ApplicationMessageHelper.SendKeepAppAlive(true);
                    // From here IsInRunningList reports this package, blocking retries and stuck
                    // checks until the finally block.
                    _runningImportPackage.Add(package);
                    MessageHelper.DataImportMessageHelper.SendImportPackageChanged(new Tools.Messages.Message.ImportPackageMessage(package));

                    // All objects of the package are fetched in one request, unlike the chunked
                    // ImportObjects.
                    var serverObjects = await ApiService.GetFor<IFormDataApi>().GetByPackageId(package.Id);

                    foreach (var obsObj in serverObjects)
                    {
                        await SingletonBase<LocalStoreHandler>.Instance.PutObject(obsObj);
                        await FormDataManager.Instance.PrepareUsage(obsObj, false);
                        var summary = obsObj.AsSelvedexObjectSummary();
                        // Tagging the summary with the package Id is what lets UpdateFormData keep
                        // these objects when role rights change.
                        summary.PackageId = package.Id;
                        await _selvedexObjectSummaryRepo.InsertOrUpdateAsync(summary);
                    }

                    // Throws after repeated part failures, which sends the package to the error
                    // path below.
                    await DownloadAndImportMediaFromPackage(package, serverObjects);

                    // Packages last synced before a fixed cutoff get an extra evaluating step that
                    // builds photo miniatures.
                    if (package.LastSyncDate < new DateTimeOffset(new DateTime(2022, 5, 12)))
                    {
                        SetPackageState(package, ImportPackageStatus.Evaluating);
                        await DownloadTask.Instance.BuildDefaultPhotoMiniature(serverObjects.Select(o => o.Id).ToList(), false);
                    }

                    // Set only after every earlier step succeeded.
                    SetPackageState(package, ImportPackageStatus.Imported);

                    await SingletonBase<HudHelper>.Instance.DisplaySuccess(
                        ImportPackageStatusHelper.GetStatusResString(package.State) +
                        "\n\n(" +
                        package.Name +
                        ")");
                }
                catch (Exception e)
                {
                    SingletonBase<AppCenterManager>.Instance.Report(e, callerMethod: nameof(StartPackageImport));
                    package.ErrorMessage = e.Message;

                    // Maps the state reached when the failure happened to its error counterpart
                    // and saves it.
                    await SetErrorState(package);

                    await SingletonBase<HudHelper>.Instance.Toast(
                        ImportPackageStatusHelper.GetStatusResString(package.State) +
                        "\n\n(" +
                        package.Name +
                        ")");
                }
                finally
                {
                    // Always saves the final state and removes the package from the running list,
                    // whether it succeeded or failed.
                    await SingletonBase<LocalStoreHandler>.Instance.PutObject(package);
                    MessageHelper.DataImportMessageHelper.SendImportPackageChanged(new Tools.Messages.Message.ImportPackageMessage(package));
                    _runningImportPackage.Remove(package);
                    MessageHelper.ApplicationMessageHelper.SendKeepAppAlive(false);
                }
            });
        }


        /// <summary>
        /// Downloads the package zip in parts into the media directory, unzips it into a folder
        /// named after the form Id, deletes the zip, then queues any object whose files are still
        /// missing.
        /// </summary>
        private async Task DownloadAndImportMediaFromPackage(ImportPackageModel package, List<SelvedexObjectModel> objects)
        {
            var fileAccessService = SingletonBase<IoCHelper>.Instance.GetInstance<IFileAccessService>();
            SetPackageState(package, ImportPackageStatus.Downloading, 0d);

            // Part count is the zip size divided by the part size, rounded up, with at least one
            // part: 70,000,000 bytes gives 2 by integer division, the 0.33 remainder adds a third;
            // 60,000,000 gives exactly 2; 0 gives 1.
            const int packetSize = 30000000;
            var nbParts = (int)Math.Max(package.ZipSize / (long)packetSize, 1L);
            if (package.ZipSize / (double)packetSize - nbParts > 0d)
                nbParts++;

            var zipFilename = $"{package.Id}.zip";
            // All parts are appended to this one stream in order.
            using (var zipFile = fileAccessService.CreateFileStreamAsync(fileAccessService.MediaDirectoryPath, zipFilename))
            {
                var retry = 0;
                for (var partIndex = 0; partIndex < nbParts; partIndex++)
                {
                    try
                    {
                        // Each part is requested by its index and the fixed part size.
                        var response = await ApiService.GetFor<IFileApi>().DownloadZipPackagePart(package.Id, partIndex, packetSize);
                        // Seeking to the end before each write keeps parts appended in order.
                        zipFile.Seek(0, System.IO.SeekOrigin.End);
                        await zipFile.WriteAsync(response, 0, response.Length);
                        MessageHelper.DataImportMessageHelper.SendImportPackageChanged(new Tools.Messages.Message.ImportPackageMessage(
                            package,
                            (partIndex + 1) / (double)nbParts));
                        // The retry count is per part and resets after each successful part.
                        retry = 0;

                    }
                    catch (Exception)
                    {
                        // A part is tried at most four times in a row; the fourth failure rethrows
                        // and aborts the import.
                        if (++retry > 3)
                            throw;

                        partIndex--; // redo the same indexPart
                    }
                }
            }

            // Unzipping happens only after every part downloaded.
            SetPackageState(package, ImportPackageStatus.Unziping);

            var mediaPath = System.IO.Path.Combine(fileAccessService.MediaDirectoryPath, package.FormId.ToString());

            fileAccessService.Unzip(System.IO.Path.Combine(fileAccessService.MediaDirectoryPath, zipFilename), mediaPath);
            System.IO.File.Delete(System.IO.Path.Combine(fileAccessService.MediaDirectoryPath, zipFilename));

            foreach (var obj in objects)
            {
                // The first missing file stops the scan for that object, since one missing file is
                // enough to queue the whole object.
                var missingMedia = false;
                foreach (var file in obj.GetFieldsHavingFiles())
                {
                    foreach (var value in file.Values)
                    {
                        // Empty file values have nothing to look for on disk.
                        if (string.IsNullOrEmpty(value.ValueStr))
                            continue;

                        // Files are expected under the field definition Id folder, first with the
                        // exact name, then with the name in lower case.
                        if (System.IO.File.Exists(System.IO.Path.Combine(mediaPath, file.FormFieldDefinitionId.ToString(), value.ValueStr)))
                            continue;

                        if (System.IO.File.Exists(System.IO.Path.Combine(mediaPath, file.FormFieldDefinitionId.ToString(), value.ValueStr.ToLower())))
                            continue;

                        missingMedia = true;
                        break;
                    }

                    if (missingMedia)
                        break;
                }
                // Missing files are left to the download queue rather than failing the import.
                if (missingMedia)
                    await DownloadTask.Instance.AddToQueue(obj);
            }
        }

        /// <summary>
        /// Matches by Id, so a different instance of the same package still counts as running.
        /// </summary>
        public bool IsInRunningList(ImportPackageModel package)
        {
            return _runningImportPackage.Any(p => p.Id == package.Id);
        }

        /// <summary>
        /// A package in a processing state that is not in the running list has no live import
        /// behind it, so it is moved to an error state with the stuck message.
        /// </summary>
        public async void CheckStuck(ImportPackageModel package)
        {
            if (IsInRunningList(package))
                return;

            if (package.IsProcessing)
            {
                package.ErrorMessage = Resources.ResStrings.ImportPackageStuck_Lbl;
                await SetErrorState(package);
            }
        }

        /// <summary>
        /// Each in-progress state maps to its own error state; any other state is kept as is, but
        /// the package is still saved and broadcast.
        /// </summary>
        private async Task SetErrorState(ImportPackageModel package)
        {
            if (package.State == ImportPackageStatus.Starting)
            {
                package.State = ImportPackageStatus.ErrorWhenStarting;
            }
            else if (package.State == ImportPackageStatus.Preparing)
            {
                package.State = ImportPackageStatus.ErrorWhilePreparing;
            }
            else if (package.State == ImportPackageStatus.Downloading)
            {
                package.State = ImportPackageStatus.ErrorWhileImporting;
            }
            else if (package.State == ImportPackageStatus.Unziping)
            {
                package.State = ImportPackageStatus.ErrorWhileUnziping;
            }
            else if (package.State == ImportPackageStatus.Evaluating)
            {
                package.State = ImportPackageStatus.ErrorWhileEvaluating;
            }

            await SingletonBase<LocalStoreHandler>.Instance.PutObject(package);
            MessageHelper.DataImportMessageHelper.SendImportPackageChanged(new Tools.Messages.Message.ImportPackageMessage(package));
        }

        /// <summary>
        /// Clears the previous error; a package waiting for an update and any state ordered before
        /// Downloading restart at Starting, later states resume at Downloading, relying on the enum
        /// order.
        /// </summary>
        private async Task SetStartingState(ImportPackageModel package)
        {
            package.ErrorMessage = null;
            package.State = package.State == ImportPackageStatus.ImportedToUpdate ? ImportPackageStatus.Starting : package.State < ImportPackageStatus.Downloading ? ImportPackageStatus.Starting : ImportPackageStatus.Downloading;
            await SingletonBase<LocalStoreHandler>.Instance.PutObject(package);
            MessageHelper.DataImportMessageHelper.SendImportPackageChanged(new Tools.Messages.Message.ImportPackageMessage(package));
        }

        /// <summary>
        /// Changes the state in memory and broadcasts it with optional progress; saving is left to
        /// the caller's finally block.
        /// </summary>
        private void SetPackageState(ImportPackageModel package, ImportPackageStatus newState, double? progressValue = null)
        {
            if (package == null)
                return;

            package.State = newState;
            MessageHelper.DataImportMessageHelper.SendImportPackageChanged(new Tools.Messages.Message.ImportPackageMessage(package, progressValue));
        }

        /// <summary>
        /// Ignored when the package is already importing or retrying; the retrying entry is always
        /// removed afterwards, even if the import throws.
        /// </summary>
        public async Task RetryImport(ImportPackageModel package)
        {
            if (IsInRunningList(package) || _retryingImportPackage.Any(p => p.Id == package.Id))
                return;

            _retryingImportPackage.Add(package);
            try
            {
                await StartPackageImport(package);
            }
            finally
            {
                _retryingImportPackage.Remove(package);
            }
        }
    }
}
