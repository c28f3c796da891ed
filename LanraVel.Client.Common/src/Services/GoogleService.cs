/*
 * Looks up ground elevation for a coordinate through the Google Elevation API. It fills the
 * latitude and longitude placeholders of a configured URL template, fetches the JSON through the
 * shared HTTP helper, and returns the first result's elevation.
 */
using System;
using System.Threading.Tasks;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Services.RestObjects.GoogleResults;
using LanraVel.Client.Common.Tools.Helpers;
using static LanraVel.Common.Constants;
using LanraVel.Common.Framework.Manager;

namespace LanraVel.Client.Common.Services
{
    public class GoogleService : IGoogleService
    {
        public async Task<double?> GetElevationAsync(double latitude, double longitude)
        {
            // Cultures that use a decimal comma would print 46,5; the replace turns it into 46.5
            // as the URL needs.
            string url = Google.ElevationApiUrl
                                .Replace("{LATITUDE_WGS_84}", latitude.ToString().Replace(",", "."))
                                .Replace("{LONGITUDE_WGS_84}", longitude.ToString().Replace(",", "."));

            Rootobject rootObject = await SingletonBase<HttpClientHelper>.Instance.GetAsync<Rootobject>(url);
            if (rootObject?.results == null || rootObject.results.Length == 0)
            {
                // An empty or missing result list throws with the API status text as the message,
                // and that message is null when nothing was deserialized.
                throw new Exception(rootObject?.status);
            }
            return rootObject.results[0].elevation;
        }
    }
}
