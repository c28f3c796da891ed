/*
 * Sends GET requests and turns JSON responses into objects with Newtonsoft.Json, using one
 * HttpClient held by each RestHelper instance. A failed status code or a body that cannot be
 * deserialized surfaces as a plain Exception whose message names the URL.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LanraVel.Common.Framework.Manager;

namespace LanraVel.Client.Common.Tools.Helpers
{
    public class RestHelper : SingletonBase<RestHelper>, ISingletonManageable
    {
        //this cannot be static because HttpRequest used by client is not compatible with async usage, 
        //it has been fixed in nupkg update 3.0.x-preview.0 or greater https://github.com/aspnet/HttpClientFactory/issues/74
        private readonly HttpClient _client;


        public RestHelper()
        {
            _client = new HttpClient();
        }


        /// <summary>
        /// string.Format fills any {0} in the URL with an empty string, so "items/{0}" becomes
        /// "items/"; braces that are not valid placeholders make it throw FormatException.
        /// </summary>
        public async Task<List<T>> GetListAsync<T>(string restUrl) where T : class
        {
            var uri = new Uri(string.Format(restUrl, string.Empty));

            var response = await _client.GetAsync(uri);
            if (response.IsSuccessStatusCode)
                return JsonConvert.DeserializeObject<List<T>>(await response.Content.ReadAsStringAsync());

            throw new Exception($"REST call from {restUrl} failed with content {response.Content}");
        }

        /// <summary>
        /// Also treats a null response as failure. Deserialization errors are wrapped with the
        /// target type and the error text; the original exception is not kept as the inner
        /// exception.
        /// </summary>
        public async Task<T> GetAsync<T>(string restUrl) where T : class
        {
            var uri = new Uri(string.Format(restUrl, string.Empty));

            var response = await _client.GetAsync(uri);
            if (response == null || !response.IsSuccessStatusCode)
            {
                throw new Exception(
                    $"REST call failed for:\nurl: {restUrl}\nResponse content {response?.Content}");
            }
            
            var contentStr = await response.Content.ReadAsStringAsync();

            try
            {
                return JsonConvert.DeserializeObject<T>(contentStr);

            }
            catch (Exception deserializationEx)
            {
                throw new Exception(
                    $"DeserializeObject<{typeof(T)}> failed for:\nurl: {restUrl}\nResponse content {response.Content}. Exception was: {deserializationEx.Message}");
            }
        
        
        }
        

    }
}
