// Stand-in for Akavache.IBlobCache: the byte-level operations of a cache; the typed ones the app calls
// are extension methods (BlobCacheExtensions). Items past their expiration count as missing.
using System;
using System.Collections.Generic;
using System.Reactive;

namespace Akavache
{
    public interface IBlobCache : IDisposable
    {
        /// <summary>Stores data under key; typeName marks objects so they can be listed by type.</summary>
        IObservable<Unit> Insert(string key, byte[] data, string typeName, DateTimeOffset? absoluteExpiration);

        /// <summary>Fails with KeyNotFoundException when the key is missing or expired.</summary>
        IObservable<byte[]> Get(string key);

        /// <summary>Null when the key is missing or expired.</summary>
        IObservable<DateTimeOffset?> GetCreatedAt(string key);

        IObservable<IEnumerable<byte[]>> GetAll(string typeName);

        IObservable<Unit> Invalidate(string key);

        IObservable<Unit> InvalidateAll(string typeName);

        IObservable<Unit> InvalidateAll();

        IObservable<Unit> Flush();
    }
}
