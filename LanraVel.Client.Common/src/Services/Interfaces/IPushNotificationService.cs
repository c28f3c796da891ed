/*
 * One method that passes a user id and a device id for push updates.
 */
using System;

namespace LanraVel.Client.Common.Services.Interfaces
{
    public interface IPushNotificationService
    {
        void Update(Guid userId, string deviceId);
    }
}
