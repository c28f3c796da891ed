using System.Threading.Tasks;
using LanraVel.Common.Model.Metadata;
using Refit;

namespace LanraVel.Common.WebApi
{
    /// <summary>
    /// Calls about the user of the device that the bearer token names.
    /// </summary>
    public interface IUserApi
    {
        [Post("/User/GetUserMetadata")]
        Task<MobileMetadataResponse> GetUserMetadata([Body] MobileMetadataRequest request);

        [Delete("/User/DeleteMyUser")]
        Task DeleteMyUser();
    }
}
