// Stand-in for Xamarin.Essentials.Clipboard: the copied text is kept in clipboard.txt in the device folder.
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Clipboard
    {
        public static Task SetTextAsync(string text) =>
            File.WriteAllTextAsync(Path.Combine(FileSystem.AppDataDirectory, "clipboard.txt"), text ?? string.Empty);
    }
}
