using System.IO;
using System.Threading.Tasks;
using LanraVel.Client.Common.Services.Interfaces;
using Unit.Common.Tools;
using Xamarin.Essentials;

namespace LanraVel.Client.Droid.Services
{
    /// <summary>
    /// Photos come from the camera, gallery copies go to the album in the device's Pictures folder,
    /// and orientation follows the photo's EXIF data.
    /// </summary>
    public class ImageService_Droid : IImageService
    {
        public async Task CopyPhotoToGalleryAsync(string sourcePath, string targetAlbumName, string targetFileName = null)
        {
            var picturesPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath;
            var albumPath = Path.Combine(picturesPath, targetAlbumName);
            Directory.CreateDirectory(albumPath);

            using (var source = File.OpenRead(sourcePath))
            using (var target = File.Create(Path.Combine(albumPath, targetFileName ?? Path.GetFileName(sourcePath))))
            {
                await source.CopyToAsync(target);
            }
        }

        public Stream EnsureImageOrientation(string filePath)
        {
            using (var photo = File.OpenRead(filePath))
            {
                return new MemoryStream(ImageHelper.HandleOrientationForXamarin(photo));
            }
        }

        /// <summary>
        /// The photo taken is written to outputFilepath; null when the user cancelled the camera.
        /// </summary>
        public async Task<FileResult> CapturePhotoAsync(string outputFilepath)
        {
            var photo = await MediaPicker.CapturePhotoAsync(new MediaPickerOptions { Title = "Selvedex" });
            if (photo == null)
            {
                return null;
            }

            using (var source = await photo.OpenReadAsync())
            using (var target = File.Create(outputFilepath))
            {
                await source.CopyToAsync(target);
            }

            return new FileResult(outputFilepath);
        }
    }
}
