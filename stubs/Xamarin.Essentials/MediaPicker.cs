// Stand-in for Xamarin.Essentials.MediaPicker and FileResult: picking a photo returns the file named by
// the SELVEDEX_PICK_PHOTO environment variable, and the camera's photo is the file named by
// SELVEDEX_CAPTURE_PHOTO; without it (or if the file is missing) the user cancelled.
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public static class MediaPicker
    {
        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => FromSetting("SELVEDEX_PICK_PHOTO");

        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => FromSetting("SELVEDEX_CAPTURE_PHOTO");

        private static Task<FileResult> FromSetting(string name)
        {
            var path = System.Environment.GetEnvironmentVariable(name);
            return Task.FromResult(string.IsNullOrEmpty(path) || !File.Exists(path) ? null : new FileResult(path));
        }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; set; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }
}
