using System;
using Android.Content;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Common.Model.PushNotification;
using WindowsAzure.Messaging.NotificationHubs;
using Xamarin.Forms;

namespace LanraVel.Client.Droid.Listeners
{
    /// <summary>
    /// A push about a new object assignment carries the FormId and, for one object, its ObjectId:
    /// the object is opened, or else the form's object list.
    /// </summary>
    public class NotificationListener_Droid : Java.Lang.Object, INotificationListener
    {
        public void OnPushNotificationReceived(Context context, INotificationMessage message)
        {
            if (message.Data == null || !message.Data.TryGetValue(nameof(NewObjectAssignment.FormId), out var formId) || !Guid.TryParse(formId, out var formGuid))
            {
                return;
            }

            message.Data.TryGetValue(nameof(NewObjectAssignment.ObjectId), out var objectId);
            var assignment = new NewObjectAssignment(Guid.TryParse(objectId, out var objectGuid) ? objectGuid : Guid.Empty, formGuid);

            Device.BeginInvokeOnMainThread(async () =>
            {
                if (assignment.ObjectId != Guid.Empty)
                {
                    await NavigationManager.NavigateToSelvedexObject(assignment.ObjectId);
                }
                else
                {
                    await NavigationManager.NavigateToFormListPage(assignment.FormId);
                }
            });
        }
    }
}
