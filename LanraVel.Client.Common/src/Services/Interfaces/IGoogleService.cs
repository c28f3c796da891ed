/*
 * Async elevation lookup for a coordinate; the result may be null.
 */
using System.Threading.Tasks;

namespace LanraVel.Client.Common.Services.Interfaces
{
    public interface IGoogleService
    {
        Task<double?> GetElevationAsync(double latitude, double longitude);
    }
}
