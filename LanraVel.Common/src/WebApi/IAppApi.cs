using System.Threading.Tasks;
using LanraVel.Common.Model.Common;
using Refit;

namespace LanraVel.Common.WebApi
{
    /// <summary>
    /// Application-level calls. CheckIsAlive is called without a token.
    /// </summary>
    public interface IAppApi
    {
        [Get("/App/CheckIsAlive")]
        Task<bool> CheckIsAlive();

        [Post("/App/SendMessageToSupport")]
        Task SendMessageToSupport([Body] ApiStringRequest request);
    }
}
