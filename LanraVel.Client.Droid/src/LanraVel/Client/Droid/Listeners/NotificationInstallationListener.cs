/*
 * Writes the saved notification hub installation's id to the console; no other state is kept or
 * changed.
 */
using System;
using WindowsAzure.Messaging.NotificationHubs;

namespace LanraVel.Client.Droid.Listeners
{
    public class NotificationInstallationListener : Java.Lang.Object, IInstallationSavedListener
    {
        public void OnInstallationSaved(Installation installation)
        {
            Console.WriteLine($"Notification hub installation saved: {installation.InstallationId}");
        }
    }
}
