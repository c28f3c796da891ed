/*
 * Implements the dialog service with DisplayAlert. The string and exception overloads of errors
 * and messages all reach one of three awaited alert calls, fill missing button texts from
 * resources, and run the callback after the alert closes. The OnMainThread variants post the same
 * calls to the UI thread.
 */
using System;
using System.Threading.Tasks;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services.Interfaces;
using Xamarin.Forms;

namespace LanraVel.Client.Droid.Services
{
    /// <summary>
    /// Shows the dialogs as alerts of the current page; each callback runs once the alert is closed.
    /// </summary>
    public class DialogService_Droid : IDialogService
    {
        /// <summary>
        /// Falls back to MainPage when the app is not hosted in a Shell.
        /// </summary>
        private static Page CurrentPage => Shell.Current ?? Application.Current.MainPage;

        public async Task ShowError(string message, string title, string buttonText, Action afterHideCallback)
        {
            await CurrentPage.DisplayAlert(title, message, buttonText ?? ResStrings.Ok_Btn);
            afterHideCallback?.Invoke();
        }

        public Task ShowError(Exception error, string title, string buttonText, Action afterHideCallback)
        {
            // Only the exception's Message is shown; its type and stack trace are not.
            return ShowError(error.Message, title, buttonText, afterHideCallback);
        }

        public Task ShowMessage(string message, string title)
        {
            return ShowMessage(message, title, ResStrings.Ok_Btn, null);
        }

        public async Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback)
        {
            await CurrentPage.DisplayAlert(title, message, buttonText ?? ResStrings.Ok_Btn);
            afterHideCallback?.Invoke();
        }

        public async Task<bool> ShowMessage(string message, string title, string buttonConfirmText, string buttonCancelText, Action<bool> afterHideCallback)
        {
            // DisplayAlert yields true for the confirm button and false for cancel; the callback
            // and the caller both get that value.
            var result = await CurrentPage.DisplayAlert(title, message, buttonConfirmText ?? ResStrings.Ok_Btn, buttonCancelText ?? ResStrings.Cancel_Btn);
            afterHideCallback?.Invoke(result);
            return result;
        }

        public Task ShowMessageBox(string message, string title)
        {
            // Plain message with an Ok button and no callback.
            return ShowMessage(message, title);
        }

        public void ShowErrorOnMainThreadAsync(Exception error, string title, string buttonText, Action afterHideCallback)
        {
            // Returns before the alert is shown; the caller learns of its closing only through the
            // callback.
            Device.BeginInvokeOnMainThread(async () => await ShowError(error, title, buttonText, afterHideCallback));
        }

        public void ShowErrorOnMainThreadAsync(string error, string title, string buttonText, Action afterHideCallback)
        {
            Device.BeginInvokeOnMainThread(async () => await ShowError(error, title, buttonText, afterHideCallback));
        }

        public void ShowMessageOnMainThread(string message, string title, string buttonConfirmText, string buttonCancelText, Action<bool> afterHideCallback)
        {
            Device.BeginInvokeOnMainThread(async () => await ShowMessage(message, title, buttonConfirmText, buttonCancelText, afterHideCallback));
        }
    }
}
