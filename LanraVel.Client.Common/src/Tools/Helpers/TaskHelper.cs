/*
 * Runs async actions so that exceptions are returned as error messages rather than thrown: each
 * failure is reported through the AppCenterManager singleton, optionally sent on to the UI as an
 * error message, and returned, while null means success. RunSafeNet also refuses to start while
 * the device is offline or the host is unreachable. ReentryBlocker drops a call whose key is
 * already running.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Refit;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Tools.Messages;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Tools;

namespace LanraVel.Client.Common.Tools.Helpers
{
    public class TaskHelper
    {
        /// <summary>
        /// Keys of actions currently running inside ReentryBlocker, shared by all callers.
        /// </summary>
        private static readonly List<string> _reentryBlockerInProgress = new List<string>();

        /// <summary>
        /// The action is not started at all when offline; the returned message tells a device
        /// without connection apart from an unreachable host. Unlike RunSafe, notifications are off
        /// by default.
        /// </summary>
        public static async Task<Message.ErrorMessage> RunSafeNet(Func<Task> funcTask, bool notifyOnError = false, bool notifyOnOffline = false)
        {
            if (!App.IsOnline || !App.IsRemoteReachable)
            {
                var errorMsg = new Message.ErrorMessage(ResStrings.CommunicationProblem_Ttl,  App.IsOnline ? ResStrings.HostNotReachable_Msg:  ResStrings.Offline_Msg);
                if (notifyOnOffline)
                {
                    MessageHelper.ErrorMessageHelper.Send(errorMsg);
                }
                return errorMsg;
            }

            try
            {
                await funcTask();
                return null;
            }
            catch (ApiException apiException)
            {
                // API failures get a message with the URI, status code and reason phrase. After
                // reporting, a connectivity check starts and is passed to Forget instead of being
                // awaited, so the flags checked at the top can change for later calls.
                var errorMsg = $"API CALL {apiException.Uri} failed with:\n{apiException.StatusCode} - {apiException.ReasonPhrase}";
                
                SingletonBase<AppCenterManager>.Instance.Report(apiException, errorMsg);

                var errMessage = new Message.ErrorMessage(new Exception(errorMsg));
                if (notifyOnError) { MessageHelper.ErrorMessageHelper.Send(errMessage); }

                ApplicationManager.Instance.CheckConnectivity().Forget();
                
                return errMessage;
            }
            catch (Exception ex)
            {
                SingletonBase<AppCenterManager>.Instance.Report(ex);
                
                if (notifyOnError)
                {
                    MessageHelper.ErrorMessageHelper.Send(new Message.ErrorMessage(ex));
                }

                return new Message.ErrorMessage(ex);
            }
        }


        /// <summary>
        /// Same handling as RunSafeNet without the connectivity check, and failures are sent to the
        /// UI by default.
        /// </summary>
        public static async Task<Message.ErrorMessage> RunSafe(Func<Task> funcTask, bool notifyOnError = true)
        {
            try
            {
                await funcTask();
                return null;
            }
            catch (Exception ex)
            {
                SingletonBase<AppCenterManager>.Instance.Report(ex);

                if (notifyOnError)
                {
                    MessageHelper.ErrorMessageHelper.Send(new Message.ErrorMessage(ex));
                }

                return new Message.ErrorMessage(ex);
            }
        }

        /// <summary>
        /// A second call with a key that is still running returns at once without running its
        /// action or giving an error. The key is removed in finally, so it is freed even when the
        /// action throws, and that exception reaches the caller.
        /// </summary>
        public static async Task ReentryBlocker(string actionBlockKey,Func<Task> funcTask)
        {
            if(_reentryBlockerInProgress.Contains(actionBlockKey))
                return;
            
            try
            {
                _reentryBlockerInProgress.Add(actionBlockKey);
                await funcTask();
            }
            finally
            {
                _reentryBlockerInProgress.Remove(actionBlockKey);
            }

        }
    }
}
