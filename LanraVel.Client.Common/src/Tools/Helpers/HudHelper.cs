/*
 * Wraps an IHudService that is fetched from the IoC container when the singleton is built, so that
 * service must be registered before the first use. GetBusyHud shows a progress overlay with
 * progress -1 and returns a BusyHud whose Dispose dismisses it, which lets callers bracket work
 * with a using block.
 */
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Common.Framework.Manager;
using System;
using System.Threading.Tasks;

namespace LanraVel.Client.Common.Tools.Helpers
{
    public class HudHelper : SingletonBase<HudHelper>, ISingletonManageable
    {
        IHudService _hudService;

        public HudHelper()
        {
            _hudService = IoCHelper.Instance.GetInstance<IHudService>();
        }

        public async Task<BusyHud> GetBusyHud(string message = null)
        {
            await _hudService.ShowProgress(message ?? ResStrings.Working_Hud, -1);
            // The caller only gets the BusyHud 100 ms after the show call has completed.
            await Task.Delay(100);
            return new BusyHud();
        }

        public async Task Dismiss()
        {
            await _hudService.Dismiss();
        }

        public async Task DisplaySuccess(string message = null)
        {
            await _hudService.ShowSuccess(message ?? ResStrings.OperationSuccessfull_Toast);
        }

        public async Task Toast(string message)
        {
            await _hudService.Toast(message);
        }

        public async Task ShowProgress(string message, float progress = -1f)
        {
            await _hudService.ShowProgress(message, progress);
        }

        public async Task ShowSuccess(string message)
        {
            await _hudService.ShowSuccess(message);
        }

        public class BusyHud : IDisposable
        {
            public BusyHud()
            {

            }

            /// <summary>
            /// Because Dispose is async void, it returns at the first await. The dismissal may
            /// therefore finish after the using block has ended, and the caller cannot await it or
            /// observe its exceptions.
            /// </summary>
            public async void Dispose()
            {
                await HudHelper.Instance.Dismiss();
            }
        }
    }
}
