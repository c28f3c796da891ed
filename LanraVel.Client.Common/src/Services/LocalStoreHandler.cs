using Akavache;
using Newtonsoft.Json;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Tools;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Unit.Common.Model;
using static Splat.Locator;

namespace LanraVel.Client.Common.Services
{
	public class LocalStoreHandler : SingletonBase<LocalStoreHandler>, ISingletonManageable
	{
		#region Private members

		/// <summary>
		/// This is static and assigned by the constructor, so every instance shares the cache from
		/// the latest construction.
		/// </summary>
		private static IBlobCache _userCache = null;

		#endregion

		#region Public members

		public LocalStoreHandler()
		{
			// The application name decides where Akavache keeps its files, so it has to be set
			// before BlobCache.UserAccount is first read. Reading UserAccount first would bind the
			// cache to a different name.
			BlobCache.ApplicationName = "selvedex";
			_userCache = BlobCache.UserAccount;

			JsonSerializerSettings jsonSettings = JsonSettings.DefaultSettings;
			// This registers the JSON settings in the Splat locator, where the Akavache serializer
			// looks them up. It must run before the first object is written or read, or that call
			// serializes with other settings.
			CurrentMutable.RegisterConstant(jsonSettings, typeof(JsonSerializerSettings));

			// Initialize the cache
			BlobCache.EnsureInitialized();
		}

		/// <summary>
		/// Flushes the pending data of the cache.
		/// </summary>
		public async Task Flush()
		{
			await _userCache.Flush();
		}

		/// <summary>
		/// Shutdowns the cache and free memory.
		/// </summary>
		public async Task Shutdown()
		{
			// BlobCache.Shutdown stops all of Akavache's static caches, not just the user cache.
			// _userCache is not usable after this call.
			await BlobCache.Shutdown();
		}

		/// <summary>
		/// Invalidates all objects in the cache.
		/// </summary>
		public async Task InvalidateAll()
		{
			await _userCache.InvalidateAll();
		}

		/// <summary>
		/// Retrieves the specified object from the cache with id, or the default value if it is not found.
		/// </summary>
		/// <param name="id">Object id</param>
		public async Task<T> GetObject<T>(Guid id)
		{

			// Catch turns every failure into default(T), including a missing key and a
			// deserialization error. A missing record therefore looks the same as a stored
			// default: null for reference types, zero for numbers.
			return await _userCache.GetObject<T>(id.ToString()).Catch(Observable.Return<T>(default));

		}

		/// <summary>
		///  Retrieves the specified object from the cache with a string key, or the default value if it is not found.
		/// </summary>
		/// <param name="sKey">string key</param>
		public async Task<T> GetObject<T>(string sKey)
		{
			// This behaves like the Guid overload: any failure yields default(T).
			return await _userCache.GetObject<T>(sKey).Catch(Observable.Return<T>(default));
		}


		/// <summary>
		/// Returns an existing object stored in the cache, or creates one if one wasn't
		/// found.
		/// </summary>
		/// <returns>The cached or created object.</returns>
		/// <param name="sKey">Key.</param>
		/// <param name="fetchFunc">A function which will be executed to create the object.</param>
		/// <param name="expires">An optional expiration date</param>
		/// <typeparam name="T">Object type</typeparam>
		public async Task<T> GetOrCreateObject<T>(string sKey, Func<T> fetchFunc, DateTimeOffset? expires = null) where T : new()
		{
			return await _userCache.GetOrCreateObject<T>(sKey, fetchFunc, expires);
		}


		/// <summary>
		/// Returns an existing object stored in the cache, or fetches one if one wasn't
		/// found.
		/// </summary>
		/// <returns>The cached or fetched object.</returns>
		/// <param name="sKey">Key.</param>
		/// <param name="fetchFunc">A Task-returning function which will be executed
		/// in the background to create the object.</param>
		/// <param name="expires">An optional expiration date</param>
		/// <typeparam name="T">Object type</typeparam>
		public async Task<T> GetOrFetchObject<T>(string sKey, Func<Task<T>> fetchFunc, DateTimeOffset? expires = null) where T : new()
		{
			return await _userCache.GetOrFetchObject<T>(sKey, fetchFunc, expires);
		}

		/// <summary>
		///  Returns the result or the latest result of an asynchronous function.
		///  The result will be cached for future retrievals and the function will be re-executed when the result is available.
		///  If the result is present in the cache, the cached result is returned, unless the result has expired or does not match a fetch predicate.
		/// </summary>
		public async Task<T> GetAndFetchLatest<T>(string key, Func<Task<T>> fetchFunc, Func<DateTimeOffset, bool> fetchPredicate = null, DateTimeOffset? absoluteExpiration = null)
		{
			// Awaiting the observable yields its last value. When a fetch runs, the result is the
			// freshly fetched value rather than the cached one that is emitted first.
			return await _userCache.GetAndFetchLatest<T>(key, fetchFunc, fetchPredicate, absoluteExpiration);
		}



		/// <summary>
		///  Returns the result or the latest result of an asynchronous function.
		///  The result will be cached for future retrievals and the function will be re-executed when the result is available.
		///  If the result is present in the cache, the cached result is returned, unless the result has expired or does not match a fetch predicate.
		/// </summary>
		public async Task<T> GetAndFetchLatest<T>(string sKey, Func<Task<T>> fetchFunc, Func<DateTimeOffset, bool> fetchPredicate)
		{
			// The expiration is left out here, so the fetched value is stored without an absolute
			// expiration.
			return await _userCache.GetAndFetchLatest<T>(sKey, fetchFunc, fetchPredicate);
		}


		/// <summary>
		/// Stores an object into the cache with the specified id
		/// </summary>
		/// <param name="id">Object id</param>
		/// <param name="absoluteExpiration">Expiration time</param>
		public async Task PutObject<T>(Guid id, T data, DateTimeOffset? absoluteExpiration = null)
		{
			// Guid.ToString() gives the 36-character hyphenated form, for example
			// "0f8fad5b-d9cb-469f-a165-70867728950e". A record stored by Guid can therefore also
			// be reached with the string overloads using that text.
			await PutObject<T>(id.ToString(), data, absoluteExpiration);
		}

		/// <summary>
		/// Stores an object into the cache with a custom key
		/// </summary>
		/// <param name="key">Object key</param>
		/// <param name="absoluteExpiration">Expiration time</param>
		public async Task PutObject<T>(string key, T data, DateTimeOffset? absoluteExpiration = null)
		{
			await _userCache.InsertObject(key, data, absoluteExpiration);
		}

		/// <summary>
		/// Inserts a number of objects with a specified End date
		/// Objects must implement IBaseModel
		/// </summary>
		/// <param name="objects">Objects to store, keyed by their id</param>
		/// <param name="absoluteExpiration">Expiration time</param>
		public async Task PutObjects<T>(List<T> objects, DateTimeOffset? absoluteExpiration = null) where T : IBaseModel
		{
			Dictionary<string, T> objectToSave = new Dictionary<string, T>();
			foreach (T curObject in objects)
			{
				// Add throws ArgumentException on a duplicate Id. This happens before
				// InsertObjects runs, so nothing from the list is stored.
				objectToSave.Add(curObject.Id.ToString(), curObject);
			}
			// For an empty list, an empty dictionary is passed and no records are written.
			await _userCache.InsertObjects(objectToSave, absoluteExpiration);
		}

		/// <summary>
		/// Inserts an object with a specified End date
		/// Objects must implement IBaseModel
		/// </summary>
		/// <param name="data">Object to store, keyed by its id</param>
		/// <param name="absoluteExpiration">Expiration time</param>
		public async Task PutObject<T>(T data, DateTimeOffset? absoluteExpiration = null) where T : IBaseModel
		{
			await _userCache.InsertObject(data.Id.ToString(), data, absoluteExpiration);
		}

		/// <summary>
		/// Retrieves all the objects of the specified type from the cache
		/// </summary>
		public async Task<List<T>> GetAllObjects<T>()
		{

			IEnumerable<T> obj = await _userCache.GetAllObjects<T>();

			// Callers always receive a list, empty rather than null when nothing is returned.
			return obj == null
				? new List<T>()
				: obj.ToList();

		}

		/// <summary>
		/// Deletes the object with specified id from the cache
		/// </summary>
		public async Task DeleteObject<T>(Guid id)
		{
			// This uses the same key form as PutObject(Guid), so it removes a record stored under
			// that Guid.
			await _userCache.InvalidateObject<T>(id.ToString());
		}

		/// <summary>
		/// Deletes the object with specified key from the cache
		/// </summary>
		public async Task DeleteObject<T>(string sKey)
		{
			await _userCache.InvalidateObject<T>(sKey);
		}

		/// <summary>
		/// Deletes all the objects of the specified type from the cache
		/// </summary>
		public async Task DeleteAllObjects<T>()
		{
			await _userCache.InvalidateAllObjects<T>();
		}

		/// <summary>
		/// Returns url after downloading it and caching it, or if the url already exists as a key, it will return it immediately.
		/// </summary>
		public async Task<byte[]> DownloadUrl(string key, string url, TimeSpan expiration, Dictionary<string, string> headers)
		{
			// The cast selects the DownloadUrl overload that takes a headers dictionary.
			return await _userCache.DownloadUrl(key, url, (IDictionary<string, string>)headers, absoluteExpiration: DateTimeOffset.Now + expiration);
		}

		#endregion
	}
}
