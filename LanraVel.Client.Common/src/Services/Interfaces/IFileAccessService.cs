/*
 * Platform file-system contract. It exposes the database, media and offline directory paths,
 * creates file streams, builds and deletes media file names, unzips archives and removes app
 * files.
 */
using System;
using System.IO;
using LanraVel.Common.Model.Enums;

namespace LanraVel.Client.Common.Services.Interfaces
{
    public interface IFileAccessService
    {
        bool IsInitialized { get; }

        /// <summary>
        /// Returns database file path.
        /// </summary>
        string DatabaseFilePath { get; }

        string MediaDirectoryPath { get; }

        string OfflineDirectoryPath { get; }

        /// <summary>
        /// Generate a new file name with the current Date
        /// eg. dscf12457878564.jpeg, vogxq12457878564.mp4
        /// </summary>
        string GetNewFileName(MediaFileType mediaFileType, bool withExtension = true, string mimeType = null);

        /// <summary>
        /// Returns a Stream directly rather than a Task, even with the Async suffix.
        /// </summary>
        Stream CreateFileStreamAsync(string directoryPath, string fileName);

        /// <summary>
        /// Media files are addressed by form definition id, form field definition id and file name,
        /// the same keys that GetMediaDirectoryPath takes.
        /// </summary>
        Stream CreateMediaFileStreamAsync(Guid formDefId, Guid formFieldDefId, string fileName);

        string GetMediaDirectoryPath(Guid formDefId, Guid formFieldDefId);

        string GetMediaDirectoryPathFormDefinition(Guid formId);

        /// <summary>
        /// Returns void, so callers cannot await the deletion.
        /// </summary>
        void DeleteMediaFileAsync(Guid formId, Guid formFieldId, string fileName);

        void Unzip(string inputZipPath, string outputPath);

        void RemoveAppFiles();
    }
}
