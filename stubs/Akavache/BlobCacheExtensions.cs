// Stand-in for Akavache's object extension methods on IBlobCache: objects are stored as JSON written
// with the JsonSerializerSettings registered in Splat's locator (the app registers its own), and listed
// by their type's full name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Splat;

namespace Akavache
{
    public static class BlobCacheExtensions
    {
        static readonly HttpClient Http = new HttpClient();

        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, DateTimeOffset? absoluteExpiration = null) =>
            blobCache.Insert(key, Serialize(value), typeof(T).FullName, absoluteExpiration);

        public static IObservable<Unit> InsertObjects<T>(this IBlobCache blobCache, IDictionary<string, T> keyValuePairs, DateTimeOffset? absoluteExpiration = null) =>
            keyValuePairs.Select(pair => blobCache.InsertObject(pair.Key, pair.Value, absoluteExpiration))
                .Concat()
                .DefaultIfEmpty(Unit.Default)
                .LastAsync();

        public static IObservable<T> GetObject<T>(this IBlobCache blobCache, string key) =>
            blobCache.Get(key).Select(Deserialize<T>);

        public static IObservable<IEnumerable<T>> GetAllObjects<T>(this IBlobCache blobCache) =>
            blobCache.GetAll(typeof(T).FullName).Select(all => all.Select(Deserialize<T>).ToList().AsEnumerable());

        public static IObservable<T> GetOrFetchObject<T>(this IBlobCache blobCache, string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null) =>
            blobCache.GetObject<T>(key).Catch<T, KeyNotFoundException>(_ => FetchAndInsert(blobCache, key, fetchFunc, absoluteExpiration));

        public static IObservable<T> GetOrCreateObject<T>(this IBlobCache blobCache, string key, Func<T> fetchFunc, DateTimeOffset? absoluteExpiration = null) =>
            blobCache.GetOrFetchObject(key, () => Task.FromResult(fetchFunc()), absoluteExpiration);

        /// <summary>
        /// Gives the cached object (if any) and then, when nothing is cached or fetchPredicate says so for
        /// the time it was cached (no predicate: always), the freshly fetched one, which is cached.
        /// </summary>
        public static IObservable<T> GetAndFetchLatest<T>(this IBlobCache blobCache, string key, Func<Task<T>> fetchFunc,
            Func<DateTimeOffset, bool> fetchPredicate = null, DateTimeOffset? absoluteExpiration = null)
        {
            var cached = blobCache.GetObject<T>(key).Catch(Observable.Empty<T>());
            var fetched = blobCache.GetCreatedAt(key)
                .Where(createdAt => createdAt == null || fetchPredicate == null || fetchPredicate(createdAt.Value))
                .SelectMany(_ => FetchAndInsert(blobCache, key, fetchFunc, absoluteExpiration));
            return cached.Concat(fetched);
        }

        public static IObservable<Unit> InvalidateObject<T>(this IBlobCache blobCache, string key) => blobCache.Invalidate(key);

        public static IObservable<Unit> InvalidateAllObjects<T>(this IBlobCache blobCache) => blobCache.InvalidateAll(typeof(T).FullName);

        /// <summary>The bytes cached under key, or else those downloaded from url (then cached).</summary>
        public static IObservable<byte[]> DownloadUrl(this IBlobCache blobCache, string key, string url, IDictionary<string, string> headers = null,
            DateTimeOffset? absoluteExpiration = null) =>
            blobCache.Get(key).Catch<byte[], KeyNotFoundException>(_ => Observable.FromAsync(async () =>
            {
                // Reached only when the key is missing or expired, because this stub has no way to
                // always fetch, unlike Akavache's DownloadUrl, which takes a fetchAlways argument.
                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                foreach (var header in headers ?? new Dictionary<string, string>())
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                using var response = await Http.SendAsync(request);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsByteArrayAsync();
            }).SelectMany(data => blobCache.Insert(key, data, null, absoluteExpiration).Select(_ => data)));

        static IObservable<T> FetchAndInsert<T>(IBlobCache blobCache, string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration) =>
            Observable.FromAsync(fetchFunc).SelectMany(value => blobCache.InsertObject(key, value, absoluteExpiration).Select(_ => value));

        static JsonSerializerSettings Settings => Locator.Current.GetService<JsonSerializerSettings>() ?? new JsonSerializerSettings();

        static byte[] Serialize<T>(T value) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, Settings));

        static T Deserialize<T>(byte[] data) => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data), Settings);
    }
}
