/*
 * Sets up the app's storage folders under the app data directory and provides the file operations
 * built on them. The constructor first moves an older iOS layout from the sibling Documents folder
 * into the app data directory, then creates the Media and OfflineMaps folders and passes the
 * offline path to the map model. Media files live in per-form and per-field subfolders, with
 * optional thumbnails in a "miniature" subfolder. The service also names new media files by
 * timestamp, extracts zip archives, and wipes the subfolders of both roots. DirectoryHelper does
 * the recursive deletes used by that wipe.
 */
using System;
using System.IO;
using System.IO.Compression;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.Map;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Services
{
    public class FileAccessService : IFileAccessService
    {
        #region Properties

        /// <summary>
        /// Declared but never set to true in the code shown.
        /// </summary>
        public bool IsInitialized { get; private set; }

        public string DatabaseFilePath => Path.Combine(FileSystem.AppDataDirectory, "LanraVelDatabase.db3");

        public string MediaDirectoryPath => Path.Combine(FileSystem.AppDataDirectory, "Media");

        public string OfflineDirectoryPath => Path.Combine(FileSystem.AppDataDirectory, "OfflineMaps");

        #endregion

        #region Constructor

        /// <summary>
        /// Any exception during setup is reported and swallowed, so the remaining steps, including
        /// setting the offline map root path, are skipped after the first failure.
        /// </summary>
        public FileAccessService()
        {
            try
            {
                const string libraryDirectoryName = "Library";

                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Migration runs only when neither Media nor OfflineMaps exists yet, so an
                    // install already on the new layout is left alone.
                    if (!Directory.Exists(MediaDirectoryPath)
                        && !Directory.Exists(OfflineDirectoryPath))
                    {
                        // On iOS the app data directory is expected to end in "Library"; cutting
                        // those 7 characters leaves the parent path, so ".../Library" becomes
                        // ".../Documents".
                        string documentsPath = Path.Combine(FileSystem.AppDataDirectory.Substring(0, FileSystem.AppDataDirectory.Length - libraryDirectoryName.Length), "Documents");

                        if (File.Exists(Path.Combine(documentsPath, "LanraVelDatabase.db3")))
                        {
                            // File.Move throws if the database already exists at the destination,
                            // which sends control to the catch block.
                            File.Move(Path.Combine(documentsPath, "LanraVelDatabase.db3"), DatabaseFilePath);
                        }

                        if (!Directory.Exists(MediaDirectoryPath))
                        {
                            if (Directory.Exists(Path.Combine(documentsPath, "Media")))
                            {
                                Directory.Move(Path.Combine(documentsPath, "Media"), MediaDirectoryPath);
                            }
                        }

                        if (!Directory.Exists(OfflineDirectoryPath))
                        {
                            if (Directory.Exists(Path.Combine(documentsPath, "OfflineMaps")))
                            {
                                Directory.Move(Path.Combine(documentsPath, "OfflineMaps"), OfflineDirectoryPath);
                            }
                        }
                    }
                }

                // Runs on every platform, creating the folders that the migration did not supply.
                if (!Directory.Exists(MediaDirectoryPath))
                {
                    Directory.CreateDirectory(MediaDirectoryPath);
                }

                if (!Directory.Exists(OfflineDirectoryPath))
                {
                    Directory.CreateDirectory(OfflineDirectoryPath);
                }

                // Must follow folder creation so the map model is given a path that exists.
                MapLayerModel.OfflineMapMaterialsRootPath = OfflineDirectoryPath;
            }
            catch (Exception ex)
            {
                SingletonBase<AppCenterManager>.Instance.Report(ex, "File initialization failed", ".ctor");
            }
        }

        #endregion

        #region Methods

        #region General

        /// <summary>
        /// Builds a name from the local time with no zero padding, e.g. 9:05:03 gives "...-9h5m3s"
        /// plus the extension. Two calls within the same second return the same name.
        /// </summary>
        public string GetNewFileName(MediaFileType mediaFileType, bool withExtension = true, string mimeType = null)
        {
            var now = DateTime.Now;
            string extension = string.Empty;
            switch (mediaFileType)
            {
                case MediaFileType.Drawing:
                    extension = ".png";
                    break;
                case MediaFileType.Picture:
                    // The picture extension comes from the mime subtype: "image/png" gives ".png".
                    // Without a slash, or with a null mime type, it falls back to ".jpg".
                    if (mimeType != null
                     && mimeType.Split('/').Length > 1)
                    {
                        extension = "." + mimeType.Split('/')[1];
                    }
                    else
                    {
                        extension = ".jpg";
                    }
                    break;
                case MediaFileType.Sound:
                    extension = ".wav";
                    break;
                case MediaFileType.Document:
                    extension = ".pdf";
                    // Any other media type gets no extension.
                    break;
            }
            return $"{now.Year}_{now.Month}_{now.Day}-{now.Hour}h{now.Minute}m{now.Second}s{(withExtension ? extension : "")}";
        }

        /// <summary>
        /// Runs synchronously. File.Create overwrites an existing file of the same name, and the
        /// caller owns and must dispose the returned stream.
        /// </summary>
        public Stream CreateFileStreamAsync(string directoryPath, string fileName)
        {
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            return File.Create(Path.Combine(directoryPath, fileName));
        }

        public Stream CreateMediaFileStreamAsync(Guid formDefId, Guid formFieldDefId, string fileName)
        {
            return CreateFileStreamAsync(GetMediaDirectoryPath(formDefId, formFieldDefId), fileName);
        }

        public string GetMediaDirectoryPath(Guid formDefId, Guid formFieldDefId)
        {
            return Path.Combine(MediaDirectoryPath, formDefId.ToString(), formFieldDefId.ToString());
        }

        public string GetMediaDirectoryPathFormDefinition(Guid formId)
        {
            return Path.Combine(MediaDirectoryPath, formId.ToString());
        }

        public void DeleteMediaFileAsync(Guid formId, Guid formFieldId, string fileName)
        {
            string directoryPath = GetMediaDirectoryPath(formId, formFieldId);
            string filePath = Path.Combine(directoryPath, fileName);
            // Thumbnails sit in a "miniature" subfolder with a "mini_" prefix. Each file is
            // deleted only if it exists, so a missing file or thumbnail is not an error.
            string miniaturePath = Path.Combine(directoryPath, "miniature", "mini_" + fileName);

            if (File.Exists(miniaturePath))
            {
                File.Delete(miniaturePath);
            }

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        #endregion

        #region Zip File Management

        /// <summary>
        /// Disposing the file stream closes the archive source once extraction ends.
        /// </summary>
        public void Unzip(string inputZipPath, string outputPath)
        {
            using (Stream zippedStream = File.OpenRead(inputZipPath))
            {
                Unzip(zippedStream, outputPath);
            }
        }

        public void Unzip(Stream stream, string outputPath)
        {
            using (ZipArchive archive = new ZipArchive(stream))
            {
                // The trailing separator keeps the prefix check exact, so that "/out" does not
                // match "/outside/x".
                string destinationRoot = Path.GetFullPath(outputPath);
                if (!destinationRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    destinationRoot += Path.DirectorySeparatorChar;
                }

                // Each entry is resolved to a full path and rejected if it lands outside the
                // destination. An existing file at that path is deleted first, because
                // ExtractToDirectory without an overwrite flag throws when a target file exists.
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string path = Path.GetFullPath(Path.Combine(destinationRoot, entry.FullName));
                    if (!path.StartsWith(destinationRoot, StringComparison.Ordinal))
                    {
                        throw new IOException("Extracting Zip entry would have resulted in a file outside the specified destination directory.");
                    }
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                archive.ExtractToDirectory(outputPath);
            }
        }

        #endregion

        #region Others

        /// <summary>
        /// Pass 0 clears Media and pass 1 clears OfflineMaps. Only subfolders are removed, so files
        /// directly in either root stay. A failure on one subfolder is ignored, but a missing root
        /// makes GetDirectories throw.
        /// </summary>
        public void RemoveAppFiles()
        {
            for (int i = 0; i < 2; i++)
            {
                string directoryPath = MediaDirectoryPath;
                if (i == 1)
                {
                    directoryPath = OfflineDirectoryPath;
                }

                foreach (var directory in Directory.GetDirectories(directoryPath))
                {
                    try
                    {
                        DirectoryHelper.Delete(directory);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Deletes files before their folder, because Directory.Delete with recursive false needs the
    /// folder to be empty.
    /// </summary>
    public static class DirectoryHelper
    {
        public static void Delete(string path)
        {
            string[] files = Directory.GetFiles(path);
            string[] directories = Directory.GetDirectories(path);

            foreach (var file in files)
            {
                // Clears attributes such as read-only, which would otherwise make File.Delete
                // fail.
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (var directory in directories)
            {
                Delete(directory);
            }

            Directory.Delete(path, false);
        }
    }
}
