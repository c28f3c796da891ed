/*
 * Keeps the device's stored form definitions, lists and form media in step with metadata from the
 * server. CheckFormDefinitionUpToDate drives the flow. CompareToLocal diffs the server metadata
 * against the local store by id and version. If anything differs, UpdateDefinition fetches changed
 * lists, media and forms, deletes entries the server no longer names, reloads the caches and
 * rebuilds summaries for the forms it fetched. The outcome is kept in UpdateStatus and also
 * returned, and errors are reported through the error message helper rather than thrown.
 */
using LanraVel.Client.Common.Models.FormDefinition;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.FormDefinition.List;
using LanraVel.Common.Model.FormDefinition.Metadata;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Tools.Messages;
using static LanraVel.Client.Common.Tools.Messages.Message;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.Media;
using LanraVel.Common.Model.User;
using LanraVel.Common.WebApi;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.IO;
using DeviceInfo = LanraVel.Common.Model.User.DeviceInfo;

namespace LanraVel.Client.Common.Domain.Manager.FormDefinition
{
    /// <summary>
    /// Handles the update of the form definition models.
    /// </summary>
    public class FormDefinitionUpdater : SingletonBase<FormDefinitionUpdater>, ISingletonManageable
    {
        /// <summary>
        /// The update status.
        /// </summary>
        public UpdateStatus UpdateStatus { get; private set; }

        /// <summary>
        /// With given form metadata, check if in cache and update what changed.
        /// </summary>
        /// <returns>The update status.</returns>
        /// <param name="formMetadata">Form metadata.</param>
        public async Task<UpdateStatus> CheckFormDefinitionUpToDate(List<FormMetadata> formMetadata)
        {
            try
            {
                // Reset first, so a caller reading UpdateStatus during a run does not see the
                // previous outcome.
                UpdateStatus = UpdateStatus.Unknown;
                FormUpdateMetadata formsToUpdateMetadata = await CompareToLocal (formMetadata);

                // If CompareToLocal caught an error it returns null, so this call throws and the
                // catch below records UpdateFailed.
                if (formsToUpdateMetadata.IsUpToDate ()) {
                    UpdateStatus = UpdateStatus.AlreadyUpToDate;
                    return UpdateStatus.AlreadyUpToDate;
                }

                // The busy HUD is only shown when there is something to fetch.
                await HudHelper.Instance.GetBusyHud (Resources.ResStrings.UpdateFormInProgress_Hud);
                await UpdateDefinition(formsToUpdateMetadata);
                // Sent after the store and caches have been rewritten, so listeners read the new
                // definitions.
                MessageHelper.FormDefinitionMessageHelper.SendFormDefinitionChanged();
                // Display success
                await HudHelper.Instance.DisplaySuccess(Resources.ResStrings.UpToDate_Hud);
                UpdateStatus = UpdateStatus.Updated;
            }
            catch (Exception e)
            {
                // Nothing is rethrown, so the caller always gets a status back; the toast shows
                // the raw exception text.
                MessageHelper.ErrorMessageHelper.Send(new ErrorMessage("CheckFormDefinitionUpToDate failed", e));
                UpdateStatus = UpdateStatus.UpdateFailed;

                await HudHelper.Instance.Toast(e.Message);
            }                        
            
            return UpdateStatus;
        }

        /// <summary>
        /// Compares to local.
        /// </summary>
        /// <returns>The update metadata.</returns>
        /// <param name="serverFormMetadata">Server form metadata.</param>
        public async Task<FormUpdateMetadata> CompareToLocal(IList<FormMetadata>serverFormMetadata)
        {
            // Stays null if reading the store or building the diff fails, and that null is what
            // gets returned.
            FormUpdateMetadata metadataUpdate = null;
            try{
                List<FormDefinitionModel> localFormDefinitions = await LocalStoreHandler.Instance.GetAllObjects<FormDefinitionModel>();
                List<ListModel> localLists = await LocalStoreHandler.Instance.GetAllObjects<ListModel>();

                metadataUpdate = new FormUpdateMetadata();

                // Every form and list id the server still mentions, used below to find local
                // entries to delete.
                List<Guid> serverFormIds = new List<Guid>();
                List<Guid> serverListIds = new List<Guid>();

                //form and list updates
                foreach (FormMetadata serverMetadata in serverFormMetadata) {
                    serverFormIds.Add (serverMetadata.Id);
                    foreach (ListMetadata serverList in serverMetadata.Lists) {
                        // A list shared by several forms is recorded once.
                        if (!serverListIds.Contains (serverList.Id)) {
                            serverListIds.Add (serverList.Id);
                        }
                    }

                    //updates
                    //forms
                    //new or version changes
                    if (!localFormDefinitions.Any (cacheFormDef => cacheFormDef.Id == serverMetadata.Id && cacheFormDef.Version == serverMetadata.Version)) {
                        // A form counts as updated unless a local definition matches both id and
                        // version, so one missing locally or with any other version (e.g. local 3,
                        // server 4) is fetched.
                        metadataUpdate.UpdatedForms.Add (serverMetadata);
                    }

                    //lists
                    IEnumerable<ListMetadata> updatedLists = serverMetadata.Lists.Where (serverList => !localLists.Any (cacheList => cacheList.Id == serverList.Id && cacheList.Version == serverList.Version));
                    // The Exists check skips lists already added while handling an earlier form,
                    // so a changed list used by two forms is fetched once.
                    metadataUpdate.UpdatedLists.AddRange (updatedLists.Where (formList => !metadataUpdate.UpdatedLists.Exists (l => l.Id == formList.Id)));
                }

                //deletions
                metadataUpdate.RemovedForms.AddRange (localFormDefinitions.Where(l => !serverFormIds.Contains(l.Id)).Select(l => l.Id));
                // A local list is removed only when no server form references it any more.
                metadataUpdate.RemovedLists.AddRange (localLists.Where(l => !serverListIds.Contains (l.Id)).Select(l => l.Id));
            }catch(Exception e)
            {
                MessageHelper.ErrorMessageHelper.Send(new ErrorMessage("CompareToLocal failed", e));
            }
                
            return metadataUpdate;
        }

        /// <summary>
        /// Resolves both paths to full form and requires the file path to start with the folder
        /// path, so a name such as "../x" or an absolute path that lands elsewhere returns false.
        /// </summary>
        private static bool IsInsideFolder(string folderPath, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            // Trailing separators are trimmed and exactly one added, so a folder "abc" does not
            // match a file under "abcd"; the Ordinal match is case-sensitive.
            string baseFull = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fileFull = Path.GetFullPath(Path.Combine(folderPath, fileName));
            return fileFull.StartsWith(baseFull, StringComparison.Ordinal);
        }

        private async Task UpdateDefinition(FormUpdateMetadata metadata)
        {
            // Guard lets the method be called with an empty diff without touching the server or
            // caches.
            if (metadata.IsUpToDate ()) {
                return;
            }

            //update
            if (metadata.UpdatedLists.Count > 0) {
                List<Guid> formUpdateListIds = metadata.UpdatedLists.Select (l => l.Id).Distinct ().ToList ();
                List<ListModel> updatedLists = await ApiService.GetFor<IFormDefinitionApi>().GetLists (formUpdateListIds);

                foreach (ListModel updatedList in updatedLists) {
                    await LocalStoreHandler.Instance.PutObject<ListModel>(updatedList);
                }
            }
            // Only ids of forms the server actually returned are collected, and only those get
            // summaries rebuilt.
            List<Guid> updatedForms = new List<Guid> ();
            
            if (metadata.UpdatedForms.Count > 0) {
                IFileAccessService fileService = IoCHelper.Instance.GetInstance<IFileAccessService>();
                IDeviceService deviceService = IoCHelper.Instance.GetInstance<IDeviceService>();
                DeviceInfo deviceInfo = UserManager.Instance.DeviceInfo;

                List<Guid> formIds = metadata.UpdatedForms.Select (l => l.Id).ToList ();
                #region update media
                // Media is requested for the density and operating system recorded in
                // UserManager's device info.
                List<MediaFile> formMedias = await ApiService.GetFor<IFileApi>().GetFormMedias(formIds, deviceInfo.Density, deviceInfo.OperatingSystem);
                foreach (MediaFile fMedia in formMedias) {
                    var metadataInfo = fMedia.MetadataInfo;
                    // Each file goes into a subfolder named after the id of the form it belongs
                    // to.
                    string folderPath = Path.Combine(fileService.MediaDirectoryPath, metadataInfo.FormDefinitionId.ToString());
                    // Files whose names would resolve outside that subfolder are skipped, not
                    // written.
                    if (!IsInsideFolder(folderPath, metadataInfo.FileName))
                    {
                        continue;
                    }
                    // The using block disposes the stream once the whole content has been written.
                    using (var outputStream = fileService.CreateFileStreamAsync(folderPath, metadataInfo.FileName))
                    {
                        await outputStream.WriteAsync(fMedia.Content, 0, fMedia.Content.Length);
                    }
                }

                #endregion
                double height = 0;
                double width = 0;
                // Density defaults to 1 and the sizes to 0 until the main-thread callback fills
                // them in.
                double density = 1;
                // DeviceDisplay is read on the main thread; awaiting it ensures the values are set
                // before GetForms is called.
                await Device.InvokeOnMainThreadAsync(() => {
                    height = DeviceDisplay.MainDisplayInfo.Height;
                    width = DeviceDisplay.MainDisplayInfo.Width;
                    density = DeviceDisplay.MainDisplayInfo.Density;
                });

                // Forms are requested for this screen's height, width and density.
                List<FormDefinitionModel> formDefinitions = await ApiService.GetFor<IFormDefinitionApi>().GetForms (formIds, height, width, density);
                foreach (FormDefinitionModel form in formDefinitions) {
                    await LocalStoreHandler.Instance.PutObject<FormDefinitionModel>(form);
                    updatedForms.Add (form.Id);
                }
            }
            //deletions
            foreach (Guid fId in metadata.RemovedForms) {
                //remove cache form definition
                await LocalStoreHandler.Instance.DeleteObject<FormDefinitionModel>(fId);
            }

            // Lists are deleted only after forms are written, so stale lists stay in the store
            // until the end of the update.
            foreach (Guid lId in metadata.RemovedLists) {
                //remove cache list
                await LocalStoreHandler.Instance.DeleteObject<ListModel>(lId);
            }

            // Caches are reloaded after all writes and deletions, so GetById below returns the new
            // definitions.
            await FormDefinitionCacheManager.Instance.ReloadCaches();
            foreach (Guid fId in updatedForms) {
                FormDataManager formDataManager = FormDataManager.Instance;
                // Each fetched form's summaries are rebuilt from the reloaded cache copy, one form
                // at a time.
                FormDefinitionModel form = await FormDefinitionCacheManager.Instance.GetById (fId);
                //migrate data
                await formDataManager.RebuildSummaries(form);
            }
        }
    }
}
