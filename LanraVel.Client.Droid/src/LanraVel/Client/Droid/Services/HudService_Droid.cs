/*
 * Shows progress dialogs and toasts over whichever activity is current. Every call runs on that
 * activity's UI thread and returns a Task that completes once the UI work has run. One dialog is
 * kept in _progressDialog between calls: ShowProgress creates it when needed and then updates it
 * in place. ShowSuccess, ShowError and Dismiss close it through DismissProgress.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using LanraVel.Client.Common.Services.Interfaces;
using Plugin.CurrentActivity;

namespace LanraVel.Client.Droid.Services
{
    /// <summary>
    /// Progress shows in a progress dialog over the current activity (a negative progress makes it
    /// indeterminate, otherwise it is a percentage); success, errors and toasts show as toasts.
    /// </summary>
    public class HudService_Droid : IHudService
    {
        private ProgressDialog _progressDialog;

        /// <summary>
        /// Read again on each use, so dialogs and toasts attach to the activity in front at call
        /// time, not at construction.
        /// </summary>
        private static Activity Activity => CrossCurrentActivity.Current.Activity;

        public Task ShowProgress(string message, float progress = -1f)
        {
            return RunOnUiThread(() =>
            {
                if (_progressDialog == null)
                {
                    _progressDialog = new ProgressDialog(Activity);
                    _progressDialog.SetCancelable(false);
                }

                // For example, progress -1 gives an indeterminate dialog with Progress 0, and
                // progress 42.7 gives 42, because the cast truncates.
                _progressDialog.Indeterminate = progress < 0;
                _progressDialog.Progress = progress < 0 ? 0 : (int)progress;
                _progressDialog.SetMessage(message);

                // The dialog is shown only once; later calls change its message and value while it
                // stays open.
                if (!_progressDialog.IsShowing)
                {
                    _progressDialog.Show();
                }
            });
        }

        public Task ShowSuccess(string message)
        {
            return RunOnUiThread(() =>
            {
                DismissProgress();
                Android.Widget.Toast.MakeText(Activity, message, ToastLength.Short).Show();
            });
        }

        public Task Toast(string message)
        {
            return RunOnUiThread(() => Android.Widget.Toast.MakeText(Activity, message, ToastLength.Short).Show());
        }

        public Task ShowError(string message)
        {
            return RunOnUiThread(() =>
            {
                DismissProgress();
                Android.Widget.Toast.MakeText(Activity, message, ToastLength.Long).Show();
            });
        }

        public Task Dismiss()
        {
            return RunOnUiThread(DismissProgress);
        }

        private void DismissProgress()
        {
            _progressDialog?.Dismiss();
            // Cleared so the next ShowProgress builds a new dialog for the activity current at
            // that time.
            _progressDialog = null;
        }

        private static Task RunOnUiThread(Action action)
        {
            var completion = new TaskCompletionSource<bool>();
            Activity.RunOnUiThread(() =>
            {
                try
                {
                    action();
                    completion.SetResult(true);
                }
                catch (Exception e)
                {
                    // An exception from the action faults the returned task instead of escaping on
                    // the UI thread, so a caller that awaits sees it.
                    completion.SetException(e);
                }
            });
            return completion.Task;
        }
    }
}
