// Stand-in for Akavache.BlobCache and Akavache.Registrations: the user account cache is userblobs.db in
// the app data folder (Xamarin.Essentials' FileSystem.AppDataDirectory).
using System.IO;
using System.Threading.Tasks;
using Akavache.Sqlite3;
using Xamarin.Essentials;

namespace Akavache
{
    public static class BlobCache
    {
        static readonly object _lock = new object();
        static SQLitePersistentBlobCache _userAccount;

        public static string ApplicationName { get; set; }

        /// <summary>The cache follows the app data folder, so a new device folder gets its own file.</summary>
        public static IBlobCache UserAccount
        {
            get
            {
                var databaseFile = Path.Combine(FileSystem.AppDataDirectory, "userblobs.db");
                lock (_lock)
                {
                    if (_userAccount == null || _userAccount.DatabaseFile != databaseFile)
                        _userAccount = new SQLitePersistentBlobCache(databaseFile);
                    return _userAccount;
                }
            }
        }

        public static void EnsureInitialized()
        {
            var unused = UserAccount;
        }

        /// <summary>Writes everything out and closes the file; the next use of the cache opens it again.</summary>
        public static Task Shutdown()
        {
            lock (_lock)
                _userAccount?.Dispose();
            return Task.CompletedTask;
        }
    }

    public static class Registrations
    {
        public static void Start(string applicationName)
        {
            BlobCache.ApplicationName = applicationName;
            BlobCache.EnsureInitialized();
        }
    }
}
