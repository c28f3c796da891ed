using System.Threading.Tasks;
using LanraVel.Common.Model.Authentication;
using LanraVel.Common.Model.Common;
using LanraVel.Common.Model.User;
using Refit;

namespace LanraVel.Common.WebApi
{
    /// <summary>
    /// Token and device registration calls. GetMobileToken is called without a token; the others
    /// identify the device by the bearer token.
    /// </summary>
    public interface IAuthenticationApi
    {
        [Post("/Authentication/GetMobileToken")]
        Task<TokenResponse> GetMobileToken([Body] MobileTokenRequest request);

        [Post("/Authentication/RegisterOrUpdate")]
        Task<RegistrationResult> RegisterOrUpdate([Body] RegistrationRequest request);

        [Post("/Authentication/SwitchUserDevice")]
        Task<bool> SwitchUserDevice(string mail);

        [Post("/Authentication/DetachDevice")]
        Task<bool> DetachDevice();

        [Get("/Authentication/RestoreDevice")]
        Task<DeviceModel> RestoreDevice();
    }
}
