/*
 * Turns notification and error messages sent through MessageHelper into alert dialogs once
 * StartListening has registered for them; an error message carrying an exception is also reported
 * to App Center.
 */
using System;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Tools.Helpers;
using static LanraVel.Client.Common.Tools.Messages.Message;
using Xamarin.Forms;
using LanraVel.Client.Common.Tools.Messages;
using LanraVel.Common.Framework.Manager;

namespace LanraVel.Client.Common.Domain.Manager
{
    public class DialogMessageListener : SingletonBase<DialogMessageListener>, ISingletonManageable
    {


        private bool _isStarted = false;


        /// <summary>
        /// Repeated calls do nothing, so each handler is registered only once.
        /// </summary>
        public void StartListening()
        {

            if (_isStarted)
                return;

            MessageHelper.NotificationMessageHelper.Register(this, OnInfoMessageReceived);
            MessageHelper.ErrorMessageHelper.Register(this, OnErrorOccured);

            _isStarted = true;
        }


        /// <summary>
        /// Buttons follow the texts: no ConfirmText gives an OK alert and callback(false);
        /// ConfirmText alone gives one button and callback(true); both give two buttons and pass on
        /// the user's choice.
        /// </summary>
        private async void OnInfoMessageReceived(NotificationMessage message)
        {
            if (string.IsNullOrEmpty(message.ConfirmText))
            {
                await
                    DialogHelper.DisplayAlert(message.Title, message.Message, ResStrings.Ok_Btn);

                message.AfterHideCallback?.Invoke(false);
                return;
            }

            if (string.IsNullOrEmpty(message.CancelText))
            {

                await DialogHelper.DisplayAlert(message.Title, message.Message, message.ConfirmText);

                message.AfterHideCallback?.Invoke(true);

                return;
            }



            var result = await DialogHelper.DisplayAlert(message.Title, message.Message, message.ConfirmText, message.CancelText);

            message.AfterHideCallback?.Invoke(result);
        }


        /// <summary>
        /// The report is sent before the alert, so it does not wait for the user to close the
        /// dialog.
        /// </summary>
        private async void OnErrorOccured(ErrorMessage obj)
        {

            if (obj.Exception != null)
            {
                AppCenterManager.Instance.Report(obj.Exception);
            }


            await DialogHelper.DisplayAlert(obj.Title, obj.Message, ResStrings.Ok_Btn);


        }

    }
}
