// Stand-in for Sharpnado.Shades.Initializer and the Sharpnado.Shadows namespace: Initialize keeps the
// log switches; there is no shadow element in the app's pages, so nothing here logs.
namespace Sharpnado.Shades
{
    public static class Initializer
    {
        public static bool LoggerEnabled { get; private set; }

        public static bool DebugLogEnabled { get; private set; }

        public static void Initialize(bool loggerEnable, bool debugLogEnable)
        {
            LoggerEnabled = loggerEnable;
            DebugLogEnabled = debugLogEnable;
        }
    }
}

namespace Sharpnado.Shadows
{
    /// <summary>The app imports this namespace but uses none of its types.</summary>
    internal static class NamespacePlaceholder
    {
    }
}
