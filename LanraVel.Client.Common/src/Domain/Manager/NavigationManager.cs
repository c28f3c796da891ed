/*
 * Static helpers over the current Xamarin.Forms Shell for route navigation, pushing pages and
 * opening or removing form pages tied to object ids. NavigateToSelvedexObject checks user
 * metadata, waits for pending sync tasks and pops to the root. It then calls
 * NavigateToFormPage(Guid), which first removes any form pages already open for that id and then
 * pushes a freshly created one. RemoveFormPage waits until each removed page's view model reports
 * it has disappeared before disposing that object's coordinator state.
 */
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Views.Map;
using LanraVel.Client.Common.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using LanraVel.Client.Common.ViewModels.Map;
using LanraVel.Client.Common.ViewModels.Menu;
using LanraVel.Client.Common.Models.Map.WktEdition;
using LanraVel.Client.Common.Views.Form;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Common.Framework.Manager;
using LanraVel.Client.Common.Views.Form.Coordinator;

namespace LanraVel.Client.Common.Domain.Manager
{
    public static class NavigationManager
    {
        #region Base Shell Navigation
        public static Shell Shell => Shell.Current;

        public static async Task GoToAsync(string pageKey, bool animated = true)
        {
            // Routes starting with three slashes are absolute. Any pages pushed above the root
            // (stack count above 1) are popped first, without animation, so the route is applied
            // from the root page.
            if (pageKey.StartsWith("///") && ((NavigableElement)Shell).Navigation.NavigationStack.Count > 1)
            {
                await ((NavigableElement)Shell).Navigation.PopToRootAsync(false);
            }

            await Shell.Current.GoToAsync(pageKey, animated);
            // The flyout is closed after every navigation made through this method.
            Shell.Current.FlyoutIsPresented = false;
        }

        public static async Task NavigateBack()
        {
            // ".." is Shell's relative route for going back one level.
            await Shell.Current.GoToAsync($"..");
        }

        public static async Task PushAsync(Page page, bool animated = false)
        {
            await ((NavigableElement)Shell).Navigation.PushAsync(page, animated);
        }

        public static async Task PushPlacementMapAsync()
        {
            await PushAsync(new MapPlacementPage(), false);
        }
        #endregion

        #region MyDatas Navigation

        /// <summary>
        /// Removing matching pages first leaves, at this point, only the newly created page on the
        /// stack for this object id.
        /// </summary>
        public static async Task NavigateToFormPage(Guid obsId)
        {
            await RemoveFormPage(new List<Guid>() { obsId });

            await NavigateToFormPage(
                    (Page)await FormFactory.Instance.CreateFormPage(obsId, false));
        }
       
        public static async Task NavigateToFormPage(Page page)
        {
            // Pages that are not IFormPage are reported but still pushed, using the default
            // animation instead of an explicit true.
            if (page is not IFormPage)
            {
                //Should not append
                AppCenterManager.Instance.Report("Failed to use NavigateToFormPage", "NavigateToFormPage");

                await Shell.Current.Navigation.PushAsync(page);
                return;
            }

            await Shell.Current.Navigation.PushAsync(page, true);
        }

        public static async Task NavigateToFormListPage(Guid formId)
        {
            var formListMenu = CrossViewModelLocator.Instance.AppShellViewModel.GetFormMenuItem(formId);
            // The route starts with two slashes, so GoToAsync skips its pop-to-root branch. Form
            // ids are comma-joined, so two ids give "FormIds=id1,id2".
            await GoToAsync($"//{NavigationPages.ImportedObjectsListPage}?" +
                $"FormIds={string.Join(",", formListMenu.NavigationParameters.FormIds)}&" +
                $"PageTitle={formListMenu.NavigationParameters.PageTitle}");
        }

        public static async Task NavigateToSelvedexObject(Guid objectId)
        {
            // The busy HUD stays up for the whole sequence and is released when the using block
            // ends, including on the early return.
            using (var _busyHud = await HudHelper.Instance.GetBusyHud())
            {
                // If CheckUserMetadata(true) returns false, no navigation happens.
                var adminUpdate = await ApplicationManager.Instance.CheckUserMetadata(true);
                if (!adminUpdate)
                {
                    return;
                }

                // Waits again for as long as WaitTasksCompletion reports a count above zero, so
                // navigation only continues once it returns zero or less.
                while (await DataSyncTask.Instance.WaitTasksCompletion() > 0)
                    { }

                // The stack is cleared to the root, animated, before the form page is opened.
                await ((NavigableElement)NavigationManager.Shell).Navigation.PopToRootAsync();

                if (Device.RuntimePlatform == Device.Android)
                {
                    // On Android the form navigation is explicitly run on the main thread.
                    await Device.InvokeOnMainThreadAsync(async () => await NavigateToFormPage(objectId));
                }
                else
                {
                    await NavigateToFormPage(objectId);
                }
            }

        }

        /// <summary>
        /// Does nothing without a creation context or with a null or empty WKT. The placement
        /// result is passed to the new page's view model only after the page has been pushed. The
        /// optional pageToRemove is taken off the stack once the new page is on top.
        /// </summary>
        public static async Task CreateAndPushFormPage(WktEditionOutput wktEditionOutput, Page pageToRemove = null)
        {
            if (wktEditionOutput.ObjectCreationContext == null)
                return;

            if (string.IsNullOrEmpty(wktEditionOutput.Wkt))
                return;

            var createdPage = await FormFactory.Instance.CreateFormPage(wktEditionOutput.ObjectCreationContext); 

            await NavigateToFormPage(createdPage);

            if (createdPage is FormPage formPage)
            {
                await formPage.ViewModel.OnObjectPlacementValidated(wktEditionOutput);
            }

            if (pageToRemove != null)
            {
                ((NavigableElement)Shell).Navigation.RemovePage(pageToRemove);
            }
        }

        public static async Task RemoveFormPage(List<Guid> objectsToRemove)
        {
            var pagesToRemove = new List<IFormPage>();

            foreach (var page in ((NavigableElement)Shell).Navigation.NavigationStack)
            {
                if (page is IFormPage formPage && objectsToRemove.Contains(formPage.ViewModel.Source.Id))
                {
                    pagesToRemove.Add(formPage);
                }
            }

            foreach (var pageToRemove in pagesToRemove)
            {
                ((NavigableElement)Shell).Navigation.RemovePage((FormPage)pageToRemove);
                // Polls every 250 ms until the view model reports HasDisappeared. The object's
                // coordinator state is disposed only after that.
                while (!pageToRemove.ViewModel.HasDisappeared)
                {
                    await Task.Delay(250);
                }

                FormCoordinator.Instance.Dispose(pageToRemove.ViewModel.Source.Id);
            }
        }

        public static async Task RemoveFromNavigationStack(Type pageType)
        {
            // Matches are collected first, as in RemoveFormPage.
            var pagesToRemove = ((NavigableElement)Shell).Navigation.NavigationStack.Where(p => p != null && p.GetType() == pageType).ToList();
            foreach (var page in pagesToRemove)
            {
                ((NavigableElement)Shell).Navigation.RemovePage(page);
            }
            // All removals are synchronous, so the method only returns a completed task.
            await Task.CompletedTask;
        }

        #endregion

    }
}
