/*
 * Runs GET requests whose JSON bodies are deserialized with Newtonsoft.Json, all through one
 * shared HttpClient, and downloads images through a cache of extra clients keyed by Guid. Each
 * cached client carries its own default headers. The JSON methods throw on a failed status, while
 * the image method turns every failure into null. A cached client keeps the headers it was created
 * with, so later calls that reuse the same Guid ignore the headers they pass.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LanraVel.Common.Framework.Manager;

namespace LanraVel.Client.Common.Tools.Helpers
{
    public class HttpClientHelper : SingletonBase<HttpClientHelper>, ISingletonManageable
    {
        readonly HttpClient _client;
        /// <summary>
        /// Entries are only ever added in this class, one for each new cache id.
        /// </summary>
        readonly Dictionary<Guid, HttpClient> _clientDictionaries = new Dictionary<Guid, HttpClient>();

        public HttpClientHelper()
        {
            var httpClientHandler = new HttpClientHandler();
            _client = new HttpClient(httpClientHandler);
        }

        /// <summary>
        /// This method takes an url to the get method part
        /// </summary>
        public async Task<List<T>> GetListAsync<T>(string restUrl) where T : class
        {
            // string.Format replaces a "{0}" placeholder in the url with an empty string, so any
            // other literal brace must be doubled or a FormatException is thrown.
            Uri uri = new Uri(string.Format(restUrl, string.Empty));
            var response = await _client.GetAsync(uri);
            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                // A JSON body of "null" gives null rather than an empty list, and JSON errors
                // propagate from JsonConvert unwrapped, unlike in GetAsync.
                return JsonConvert.DeserializeObject<List<T>>(content);
            }

            throw new Exception($"REST call from {restUrl} failed with content {response.Content}");
        }

        /// <summary>
        /// This method takes an url to the get method part
        /// </summary>
        public async Task<T> GetAsync<T>(string restUrl) where T : class
        {
            Uri uri = new Uri(string.Format(restUrl, string.Empty));
            var response = await _client.GetAsync(uri);
            if (response == null || !response.IsSuccessStatusCode)
            {
                throw new Exception($"REST call failed for:\nurl: {restUrl}\nResponse content {response?.Content}");
            }

            var responseContent = await response.Content.ReadAsStringAsync();
            try
            {
                // A deserialization error is rethrown below with the url and the target type,
                // carrying only the original exception's message text.
                return JsonConvert.DeserializeObject<T>(responseContent);
            }
            catch (Exception ex)
            {
                throw new Exception($"DeserializeObject<{typeof(T)}> failed for:\nurl: {restUrl}\nResponse content {response.Content}. Exception was: {ex.Message}");
            }
        }


        /// <summary>
        /// Returns the requested image. If the image fails to download returns null.
        /// </summary>
        public async Task<byte[]> RequestImageAsync(Uri uri, string[] referrerKeys, string[] referrerValues, Guid httpClientCacheId)
        {
            try
            {
                HttpClient httpClient;
                if (!_clientDictionaries.TryGetValue(httpClientCacheId, out httpClient))
                {
                    httpClient = new HttpClient(new HttpClientHandler());
                    if (referrerKeys != null)
                    {
                        // Each key pairs with the value at the same index, so referrerValues needs
                        // at least as many entries. A shorter array or a header name the
                        // collection rejects throws, the catch returns null, and the client is not
                        // cached because Add has not run yet.
                        for (var i = 0; i < referrerKeys.Length; i++)
                        {
                            httpClient.DefaultRequestHeaders.Add(referrerKeys[i], referrerValues[i]);
                        }
                    }
                    _clientDictionaries.Add(httpClientCacheId, httpClient);
                }

                // Any failure, including non-success statuses, is reported as null.
                var response = await httpClient.GetAsync(uri);
                if (response == null)
                {
                    throw new Exception("HttpClient Response was null");
                }
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }
                return await response.Content.ReadAsByteArrayAsync();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
