/*
 * Copies photos into a gallery album, returns an orientation-adjusted image stream and captures
 * photos to a given file path.
 */
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace LanraVel.Client.Common.Services.Interfaces
{
    public interface IImageService
    {
        /// <summary>
        /// targetFileName is optional and defaults to null.
        /// </summary>
        Task CopyPhotoToGalleryAsync(string sourcePath, string targetAlbumName, string targetFileName = null);
        Stream EnsureImageOrientation(string filePath);

        Task<FileResult> CapturePhotoAsync(string outputFilepath);
    }
}
