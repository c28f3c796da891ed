using System;
using GalaSoft.MvvmLight.Views;

namespace LanraVel.Client.Common.Services.Interfaces
{
    /// <summary>
    /// Adds variants that marshal to the UI thread, so callers on background threads can show
    /// dialogs.
    /// </summary>
    public interface IDialogService : GalaSoft.MvvmLight.Views.IDialogService
    {
        /// <summary>
        /// Shows the error on main thread async.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <param name="title">The title.</param>
        /// <param name="buttonText">The button text.</param>
        /// <param name="afterHideCallback">The after hide callback.</param>
        void ShowErrorOnMainThreadAsync(Exception error, string title, string buttonText, Action afterHideCallback);

        /// <summary>
        /// Shows the error on main thread async.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <param name="title">The title.</param>
        /// <param name="buttonText">The button text.</param>
        /// <param name="afterHideCallback">The after hide callback.</param>
        void ShowErrorOnMainThreadAsync(string error, string title, string buttonText, Action afterHideCallback);

        /// <summary>
        /// Shows the message from main thread.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="title">The title.</param>
        /// <param name="buttonConfirmText">The button confirm text.</param>
        /// <param name="buttonCancelText">The button cancel text.</param>
        /// <param name="afterHideCallback">The after hide callback.</param>
        void ShowMessageOnMainThread(string message, string title, string buttonConfirmText, string buttonCancelText, Action<bool> afterHideCallback);
    }
}
