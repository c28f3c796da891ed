using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Tools.Messages;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.Form.FormFields;
using LanraVel.Client.Common.Views.Form.FormFields.Forms;
using LanraVel.Client.Common.Views.Form.FormFields.Media;
using LanraVel.Client.Common.Views.Form.FormFields.Media.Pdf;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Framework.Model;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Form.Coordinator
{
    /// <summary>
    /// Singleton class communicating some actions for the form displayed.
    /// It is sometimes necessary in order to remove the need of the singleton, as the navigation from FormVm.cs.
    /// </summary>
    public class FormCoordinator : SingletonBase<FormCoordinator>, ISingletonManageable
    {
        /// <summary>
        /// Value only used for debugging, to link the memory to dump files
        /// </summary>
        private WeakReference _obsObj;
        
        /// <summary>
        /// Registry of froms already loaded in memory
        /// </summary>
        private Dictionary<Guid, WeakReference<FormPage>> _formPageRegistry = new Dictionary<Guid, WeakReference<FormPage>>();
        
        /// <summary>
        /// Guards NavigationPop against overlapping runs; a second call waits once for 250 ms and
        /// then goes on anyway.
        /// </summary>
        private bool _isNavigationPopInProgress;

        public FormCoordinator()
        {
            MessageHelper.FormDataMessageHelper.RegisterMediaChanged(this, OnMiniatureRefreshRequired);
            MessageHelper.FormDataMessageHelper.RegisterMediaHistoryChanged(this, OnMiniatureHistoryRefreshRequired);
            MessageHelper.FormDataMessageHelper.RegisterParentUpdated(this, OnParentUpdated);
            MessageHelper.FormDataMessageHelper.RegisterSetPdfChanged(this, OnSetPdfChanged);
        }
        /// <summary>
        /// This method is called by the MessageHelper when the data of a media file has changed, outside the fields
        /// We need to specifically rebuild the slider of one file to have its new thumbnail
        /// </summary>
        /// <param name="tuple">tuple with the selvedex object Id and the id of the media file</param>
        private void OnMiniatureRefreshRequired(Tuple<Guid, Guid> tuple)
        {
            Guid dataFormId = tuple.Item1;
            Guid dataFieldId = tuple.Item2;

            // Forms that are not open have no controls to refresh, so the message is ignored.
            if (!_formPageRegistry.TryGetValue(dataFormId, out var refPage))
            {
                return;
            }

            // A registered page that has already been collected is treated as an error rather than
            // skipped, as Dispose should have removed its entry first.
            if (!refPage.TryGetTarget(out var formPage))
            {
                throw new NotSupportedException();
            }
            
            formPage.GetControls<UnitSignatureFormControl>().ForEach(c => c.RenderMiniatures(dataFieldId));
            // The async lambda turns into async void in ForEach, so the refresh is not awaited and
            // its exceptions are not seen by this method.
            formPage.GetControls<UnitPhotoFormControl>().ForEach(async c => await c.RenderMiniatures(dataFieldId, null));
        }
        /// <summary>
        /// This method is called by the MessageHelper when the data of a media file has changed, outside the fields
        /// We need to specifically rebuild the slider of one file to have its new thumbnail
        /// </summary>
        /// <param name="tuple">tuple with the selvedex object Id and the id of the media file</param>
        private void OnMiniatureHistoryRefreshRequired(Tuple<Guid, Guid> tuple)
        {
            Guid dataFormId = tuple.Item1;
            Guid dataFieldHistId = tuple.Item2;
            
            if (!_formPageRegistry.TryGetValue(dataFormId, out var refPage))
            {
                return;
            }

            if (!refPage.TryGetTarget(out var formPage))
            {
                throw new NotSupportedException();
            }
            
            // Only photo controls keep history thumbnails; the field id is passed as null so the
            // history id is the one used.
            formPage.GetControls<UnitPhotoFormControl>().ForEach(async c => await c.RenderMiniatures(null, dataFieldHistId));
        }

        public async Task OnSelvedexObjectDeleted(Guid obsObjId, Guid? parentObjId)
        {
            await NavigationManager.RemoveFormPage(new List<Guid> { obsObjId });
        }
        
        /// <summary>
        /// This methode is called by the messageHelper after saving a form when the parentId has changed
        /// We need to reload the parent form to show the footer with the name of the new parent
        /// We need to reload the sub form list of the parent, to remove the form we move to another parent
        /// </summary>
        private void OnParentUpdated(Guid selvedexObjectId)
        {
            // Forms that are not open are skipped, because GetFormPage throws for an unknown id.
            if (!_formPageRegistry.ContainsKey(selvedexObjectId))
            {
                return;
            }

            var formPage = GetFormPage(selvedexObjectId);
            formPage.GetControls<UnitParentForm>().ForEach(c => c.OnParentUpdated(selvedexObjectId));
        }
        public void RefreshSubFormList(Guid selvedexObjectId)
        {
            if (!_formPageRegistry.ContainsKey(selvedexObjectId))
            {
                return;
            }

            var formPage = GetFormPage(selvedexObjectId);
            formPage.GetControls<UnitChildrenForms>().ForEach(c => c.OnSubFormsUpdated());
        }
        
        private void OnSetPdfChanged(Tuple<Guid, Guid> tuple)
        {
            Guid dataFormId = tuple.Item1;
            Guid dataFieldId = tuple.Item2;
            
            if (!_formPageRegistry.ContainsKey(dataFormId))
            {
                return;
            }

            var formPage = GetFormPage(dataFormId);
            formPage.GetControls<UnitPdfMiniaturePanel>().ForEach(p => p.OnSetPdfChanged(dataFieldId));
            formPage.GetControls<UnitNestedPdfViewer>().ForEach(p => p.OnSetPdfChanged(dataFieldId));
        }

        #region FormPage
        /// <summary>
        /// Pages are held weakly so the registry alone does not keep a closed page alive; entries
        /// still have to be removed through Dispose.
        /// </summary>
        public void AddFormPage(FormViewModel viewModel, FormPage page)
        {
            AppLogManager.Log($"AddFormPage: {viewModel.Source}", AppLogManager.LogType.Navigation, Microsoft.AppCenter.LogLevel.Verbose);
            
            _obsObj = new WeakReference(viewModel.Source);
            
            Guid selvedexObjectId = viewModel.Source.Id;
            // A second page for the same object is ignored, so the first page registered for an id
            // stays the one that receives refresh messages.
            if (_formPageRegistry.ContainsKey(selvedexObjectId))
            {
                return;
            }
            
            _formPageRegistry.Add(selvedexObjectId, new WeakReference<FormPage>(page));
        }
        #endregion
        #region FormTabItem
        /// <summary>
        /// Get the Tab corresponding to the id
        /// </summary>
        /// <param name="selvedexObjectId">The selvedexObject id</param>
        /// <param name="tabId">The id of the tab</param>
        private FormTabItem GetTabItem(Guid selvedexObjectId, Guid tabId)
        {
            return GetFormPage(selvedexObjectId).GetTabItem(tabId);
        }
        /// <summary>
        /// Get the TabView corresponding to the tabId
        /// </summary>
        /// <param name="selvedexObjectId">The selvedexObject id</param>
        /// <param name="tabId">The id of the tab</param>
        private FormTabItemView GetTabItemView(Guid selvedexObjectId, Guid tabId)
        {
            return GetFormPage(selvedexObjectId).GetTabItemView(tabId);
        }

        /// <summary>
        /// Display or hide a Tab
        /// </summary>
        /// <param name="selvedexObjectId">The selvedexObject id</param>
        /// <param name="tabId">The id of the tab</param>
        /// <param name="valueBl">can be a boolean false (hide) or true (display)</param>
        public void SetIsTabVisible(Guid selvedexObjectId, Guid tabId, bool valueBl)
        {
            // With DebugAllFields on, every tab stays shown and the current selection is left
            // alone.
            if (SingletonBase<UserManager>.Instance.MyDevice.DebugAllFields)
            {
                return;
            }
            
            var tab = GetTabItem(selvedexObjectId, tabId);
            // Only the visibility change is sent to the main thread; finding the tab runs on the
            // calling thread and throws there if the page is not registered.
            Device.BeginInvokeOnMainThread(() => tab.IsVisible = valueBl);
        }

        /// <summary>
        /// Select the Tab
        /// </summary>
        /// <param name="selvedexObjectId">The selvedexObject id</param>
        /// <param name="tabId">The id of the tab</param>
        public void SelectTab(Guid selvedexObjectId, Guid tabId)
        {
            if (SingletonBase<UserManager>.Instance.MyDevice.DebugAllFields)
            {
                return;
            }
            
            // The tab header is marked selected first, then the page switches its content to the
            // same tab.
            GetTabItem(selvedexObjectId, tabId).IsSelected = true;
            GetFormPage((selvedexObjectId)).SelectTabItem(tabId);
        }
        #endregion

        private FormPage GetFormPage(Guid selvedexObjectId)
        {
            if (!_formPageRegistry.TryGetValue(selvedexObjectId, out var refPage))
            {
                // Callers that may meet an unknown id check ContainsKey before calling here.
                throw new ArgumentException($"No page found for object {selvedexObjectId}");
            }
            
            if (!refPage.TryGetTarget(out var formPage))
            {
                throw new NotSupportedException($"Form page from {selvedexObjectId} has been disposed");
            }

            return formPage;
        }

        public void Dispose(Guid selvedexObjectId)
        {
            if (!_formPageRegistry.ContainsKey(selvedexObjectId))
            {
                return;
            }

            var formPage = GetFormPage(selvedexObjectId);
            // The entry is removed before anything is disposed, so messages that come in during
            // disposal find no page and return early.
            _formPageRegistry.Remove(selvedexObjectId);
            SingletonBase<FormFieldsCoordinator>.Instance.Clear(selvedexObjectId);
            // The source is kept in a local before the view model is disposed, and is disposed
            // last.
            var obsObj = formPage.ViewModel.Source;
            formPage.ViewModel.Dispose();
            formPage.Dispose();
            obsObj.Dispose();
        }
        
        /// <summary>
        /// There are cases where the problem occure as soon as the page appear but UpdateSize seems to suceed
        /// Example, a long tab in a forms inside great master/Detail -> does something between 250 600ms
        /// Sometimes we need to check if the page tab is initialized to be sure we don't update the form to early
        /// </summary>
        public bool IsTabInitializationDone(Guid selvedexObjectId, Guid tabId)
        {
            // A null view counts as not initialized.
            return GetTabItemView(selvedexObjectId, tabId)?.IsInitialized ?? false;
        }
        /// <summary>
        /// Return true if the page has been initialized, false if not
        /// </summary>
        public bool IsInitializeDone(Guid selvedexObjectId)
        {
            return _formPageRegistry.ContainsKey(selvedexObjectId); 
        }

        public bool IsViewModelOpened(Guid formDataId)
        {
            return _formPageRegistry.ContainsKey(formDataId);
        }
        
        public async Task PrepareToSleep()
        {
            // Each form is saved in turn; one page that has already been collected throws and
            // stops the saves after it.
            foreach (var page in _formPageRegistry)
            {
                if (!page.Value.TryGetTarget(out var formPage))
                {
                    throw new NotSupportedException();
                }

                await formPage.ViewModel.Save();
            }
        }
        
        /// <summary>
        /// The purpose of this service is to dispose the object properly and garbage collect them
        /// Backbutton -> System navigation pop (2 times) -> OnNavigatedFrom -> Navigating not triggered (\!/)
        /// OnNavigatedFrom is not an event, it cannot be overriden -> use shell.Navigated
        /// Bug : https://github.com/xamarin/Xamarin.Forms/issues/14298
        /// More : https://devblogs.microsoft.com/xamarin/navigation-changes-xamarin-forms-4-8/ -> see problem of OnNavigatedFrom
        /// </summary>
        public async Task NavigationPop(ShellNavigationState previous)
        {
            try
            {
                if (_isNavigationPopInProgress)
                {
                    // Wait for navigation to end
                    await Task.Delay(250);
                }
                
                // Set only after the wait; the finally block resets it on every exit path,
                // including the early returns.
                _isNavigationPopInProgress = true;
                
                // Only leaving a form page can leave form pages behind to release.
                if (!previous.Location.OriginalString.Contains(nameof(FormPage)))
                {
                    return;
                }

                // Get The forms opened in the current form hierarchy
                var navigationPages = NavigationManager.Shell.Navigation.NavigationStack;
                // Every form still on the navigation stack stays open, together with all nested
                // forms of each one.
                var formVmList = navigationPages.Where(np => np is FormPage).Select(fp => ((FormPage) fp).ViewModel).ToList();
                var activeIds = formVmList.Select(vm => vm.Source.Id).ToList();
                foreach (var formVm in formVmList)
                {
                    activeIds.AddRange(formVm.Source.GetNestedIds());
                }
                
                // Built into a list first, because Dispose removes entries from the registry while
                // this loop runs.
                var formsToClose = _formPageRegistry.Where(fp => !activeIds.Contains(fp.Key)).ToList();
                
                if (formsToClose.Count == 0)
                {
                    return;
                }

                
                foreach (var refPageToDispose in formsToClose)
                {
                    if (!refPageToDispose.Value.TryGetTarget(out var pageToDispose))
                    {
                        throw new NotSupportedException();
                    }

                    // Disposal waits until the page reports that it has disappeared, polling every
                    // 250 ms with no upper limit.
                    while (!pageToDispose.ViewModel.HasDisappeared)
                    {
                        await Task.Delay(250);
                    }


                    Dispose(refPageToDispose.Key);
                    pageToDispose = null;
                }
            }
            finally
            {
                _isNavigationPopInProgress = false;
                // The collect, wait and collect again also frees objects whose finalizers released
                // other references.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }
        
        public FormViewModel GetLanraVelVmInstance(Guid selvedexObjectId)
        {
            if (_formPageRegistry.TryGetValue(selvedexObjectId, out var refPage))
            {
                if (!refPage.TryGetTarget(out var formPage))
                {
                    throw new NotSupportedException();
                }

                return formPage.ViewModel;
            }

            // Forms that are not open get a new view model from the IoC container, without
            // caching, keyed by the object id as a string.
            return SingletonBase<IoCHelper>.Instance.SimpleIoC.GetInstanceWithoutCaching<FormViewModel>(selvedexObjectId.ToString());
        }
    }
}
