/*
 * Async contract for progress, success, toast and error overlays and for dismissing them.
 */
using System.Threading.Tasks;

namespace LanraVel.Client.Common.Services.Interfaces
{
    public interface IHudService
    {
        /// <summary>
        /// Progress defaults to -1 when the caller gives no value.
        /// </summary>
        Task ShowProgress(string message, float progress = -1f);
       
        Task ShowSuccess(string message);
        
	    Task Toast(string message);
        
	    Task ShowError(string message);
        
	    Task Dismiss();
    }
}
