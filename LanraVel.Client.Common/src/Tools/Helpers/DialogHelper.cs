using LanraVel.Client.Common.Resources;
using LanraVel.Common.Framework.Manager;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Tools.Helpers
{
    public class DialogHelper
    {
        //We have threading issues with HuDs and user dialogs on android :(
        //Application.Current.MainPage.DisplayAlert() (and various other methods) issues a popup
        //with the Android activity SimpleDialog, which does not allow important parameters resulting
        //in a fullscreen dialog. There's a bug report in the Xamarin forums related to this  problem:
        //https://forums.xamarin.com/discussion/131861/fullscreen-alert-dialog-android

        public static async Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            string result = null;
            // Dialogs must be shown from the main thread, so the whole call is marshalled there
            // and its result captured through the closure.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                // The busy indicator is dismissed first so it does not stay over or conflict with
                // the dialog.
                await SingletonBase<HudHelper>.Instance.Dismiss();
                result = await Shell.Current.DisplayActionSheet(title, cancel, destruction, buttons);
            });
            return result;
        }

        public static async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            // Stays false unless the dialog completes on the main thread.
            bool result = false;
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                await SingletonBase<HudHelper>.Instance.Dismiss();
                result = await Shell.Current.DisplayAlert(title, message, accept, cancel);
            });
            return result;
        }

        public static async Task DisplayAlert(string title, string message, string cancel)
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                await SingletonBase<HudHelper>.Instance.Dismiss();
                await Shell.Current.DisplayAlert(title, message, cancel);
            });
        }
    }
}
