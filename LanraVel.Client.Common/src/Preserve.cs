using System;
using Akavache.Sqlite3;

namespace LanraVel.Client.Common
{
    /// <summary>
    /// The marker keeps this class, and with it the static constructor that references the cache
    /// types.
    /// </summary>
    [Preserve]
    public static class LinkerPreserve
    {
        static LinkerPreserve()
        {
            // Preserve Akavache classes
            var persistent = typeof(SQLitePersistentBlobCache).FullName;
            // The FullName values are never read; the typeof references are what make the trimmer
            // keep both Akavache SQLite cache types.
            var encrypted = typeof(SQLiteEncryptedBlobCache).FullName;
        }
    }

    /// <summary>
    /// Denotes that a class must have its constructors and properties preserved during the process of soft-ware linking.
    /// </summary>
    public class PreserveAttribute : Attribute
    {
        /// <summary>
        /// Denotes that all members of the marked class must be always kept by the linker, preventing them from being
        /// stripped away.
        /// </summary>
        public bool AllMembers { get; set; }
    }
}
