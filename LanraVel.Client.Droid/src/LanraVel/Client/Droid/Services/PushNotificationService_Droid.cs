using System;
using LanraVel.Client.Common.Services.Interfaces;
using WindowsAzure.Messaging.NotificationHubs;

namespace LanraVel.Client.Droid.Services
{
    /// <summary>
    /// Links the hub installation with the user and this device, so pushes can target either.
    /// </summary>
    public class PushNotificationService_Droid : IPushNotificationService
    {
        public void Update(Guid userId, string deviceId)
        {
            NotificationHub.SetUserId(userId.ToString());
            NotificationHub.ClearTags();
            NotificationHub.AddTag($"userId:{userId}");
            NotificationHub.AddTag($"deviceId:{deviceId}");
        }
    }
}
