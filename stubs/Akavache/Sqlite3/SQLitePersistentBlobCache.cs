// Stand-in for Akavache.Sqlite3.SQLitePersistentBlobCache: the cache kept in one SQLite file through
// sqlite-net (write-ahead log, as the app's backup of userblobs.db with its -wal and -shm files expects).
// Each call runs at once and hands back its result or its error as an observable.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using SQLite;

namespace Akavache.Sqlite3
{
    public class SQLitePersistentBlobCache : IBlobCache
    {
        readonly object _lock = new object();
        SQLiteConnection _connection;

        public SQLitePersistentBlobCache(string databaseFile)
        {
            DatabaseFile = databaseFile;
        }

        public string DatabaseFile { get; }

        public IObservable<Unit> Insert(string key, byte[] data, string typeName, DateTimeOffset? absoluteExpiration) =>
            Run(db =>
            {
                db.InsertOrReplace(new CacheElement
                {
                    Key = key,
                    TypeName = typeName,
                    Value = data,
                    CreatedAt = DateTimeOffset.UtcNow.UtcTicks,
                    Expiration = absoluteExpiration?.UtcTicks ?? long.MaxValue
                });
                return Unit.Default;
            });

        public IObservable<byte[]> Get(string key) =>
            Run(db => Find(db, key)?.Value ?? throw new KeyNotFoundException($"The given key '{key}' was not present in the cache."));

        public IObservable<DateTimeOffset?> GetCreatedAt(string key) =>
            Run(db => Find(db, key) is CacheElement element ? new DateTimeOffset(element.CreatedAt, TimeSpan.Zero) : (DateTimeOffset?)null);

        public IObservable<IEnumerable<byte[]>> GetAll(string typeName) =>
            Run(db =>
            {
                var now = Now;
                return (IEnumerable<byte[]>)db.Table<CacheElement>()
                    .Where(e => e.TypeName == typeName && e.Expiration > now)
                    .Select(e => e.Value)
                    .ToList();
            });

        public IObservable<Unit> Invalidate(string key) => Run(db => { db.Delete<CacheElement>(key); return Unit.Default; });

        public IObservable<Unit> InvalidateAll(string typeName) =>
            Run(db => { db.Execute("DELETE FROM CacheElement WHERE TypeName = ?", typeName); return Unit.Default; });

        public IObservable<Unit> InvalidateAll() => Run(db => { db.DeleteAll<CacheElement>(); return Unit.Default; });

        /// <summary>Writes the log into the database file.</summary>
        public IObservable<Unit> Flush() => Run(db => { db.ExecuteScalar<int>("PRAGMA wal_checkpoint(FULL)"); return Unit.Default; });

        /// <summary>Closes the file; a later call opens it again.</summary>
        public void Dispose()
        {
            lock (_lock)
            {
                _connection?.Dispose();
                _connection = null;
            }
        }

        static long Now => DateTimeOffset.UtcNow.UtcTicks;

        static CacheElement Find(SQLiteConnection db, string key) =>
            db.Find<CacheElement>(key) is CacheElement element && element.Expiration > Now ? element : null;

        IObservable<T> Run<T>(Func<SQLiteConnection, T> operation)
        {
            try
            {
                lock (_lock)
                {
                    if (_connection == null)
                    {
                        _connection = new SQLiteConnection(DatabaseFile);
                        _connection.EnableWriteAheadLogging();
                        _connection.CreateTable<CacheElement>();
                    }
                    return Observable.Return(operation(_connection));
                }
            }
            catch (Exception exception)
            {
                return Observable.Throw<T>(exception);
            }
        }

        [Table("CacheElement")]
        class CacheElement
        {
            [PrimaryKey]
            public string Key { get; set; }

            [Indexed]
            public string TypeName { get; set; }

            public byte[] Value { get; set; }

            /// <summary>UTC ticks.</summary>
            public long CreatedAt { get; set; }

            /// <summary>UTC ticks; long.MaxValue when it never expires.</summary>
            public long Expiration { get; set; }
        }
    }

    /// <summary>
    /// Stand-in for Akavache.Sqlite3.SQLiteEncryptedBlobCache. The app names it only to keep it from the
    /// linker and never creates one (it uses no secure cache), so it adds nothing here.
    /// </summary>
    public class SQLiteEncryptedBlobCache : SQLitePersistentBlobCache
    {
        public SQLiteEncryptedBlobCache(string databaseFile) : base(databaseFile)
        {
        }
    }
}
