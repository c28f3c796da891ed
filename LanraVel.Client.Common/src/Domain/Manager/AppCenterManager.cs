/*
 * Sends crash and error reports to App Center, tagging each one with a short text that names the
 * current device and user. Start registers the Analytics and Crashes services and adds a hook that
 * attaches that same text to crash reports. Both Report overloads end in Crashes.TrackError, with
 * the calling member and the user text as tags.
 */
using System;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using LanraVel.Common.Framework.Manager;

namespace LanraVel.Client.Common.Domain.Manager
{
    public class AppCenterManager : SingletonBase<AppCenterManager>, ISingletonManageable
    {
        public void Start()
        {
            Microsoft.AppCenter.AppCenter.Start("ios={IOS_APP_SECRET};android={ANDROID_APP_SECRET}",
                               typeof(Analytics), typeof(Crashes));
            // The lambda runs for each crash report, so the user text is read when App Center
            // calls the hook and not when Start runs.
            Crashes.GetErrorAttachments = (report) =>
            {
                return new[] { ErrorAttachmentLog.AttachmentWithText(GetUserInfos(), "userInfos") };
            };
        }

        /// <summary>
        /// The string becomes the message of a new Exception with no inner exception, because the
        /// other overload wraps any non-empty message.
        /// </summary>
        public void Report(string ex, [CallerMemberName] string callerMethod = null)
        {
            this.Report(null, ex, callerMethod);
        }

        public async void Report(Exception ex, string message = null, [CallerMemberName] string callerMethod = null)
        {
            var tags = new Dictionary<string, string>
            {
                 { "callerMethod", callerMethod },
                 { "User", GetUserInfos() }
            };
            Exception toSend = ex;
            // A non-empty message wraps ex as the inner exception, so the report carries both;
            // otherwise ex is sent unchanged.
            if (!string.IsNullOrEmpty(message)) toSend = new Exception(message, ex);
            Crashes.TrackError(toSend, tags);
        }

        private string GetUserInfos()
        {
            // A missing device or user leaves its slot empty, for example "DevId:  - UsrId:  ()".
            var result = $"DevId: {UserManager.Instance.MyDevice?.Id} - " +
                $"UsrId: {UserManager.Instance.MyUser?.Id} " +
                $"({UserManager.Instance.MyUser?.Mail})";

            if (result.Length > 64) result = result.Substring(0, 64); // App Center user id max is 64 characters.

            return result;
        }
    }
}
