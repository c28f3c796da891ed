// Stand-in for Xamarin.CommunityToolkit.Helpers.XCT and the toolkit's XAML namespace. XAML loaded at run
// time finds http://xamarin.com/schemas/2020/toolkit only in assemblies already loaded; calling Init
// loads this one, which is all it has to do.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}

namespace Xamarin.CommunityToolkit.ObjectModel
{
    /// <summary>The app imports this namespace but uses none of its types.</summary>
    internal static class NamespacePlaceholder
    {
    }
}
