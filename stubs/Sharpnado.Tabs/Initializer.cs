// Stand-in for Sharpnado.Tabs.Initializer and the library's XAML namespace. Calling Initialize loads this
// assembly (XAML loaded at run time finds http://sharpnado.com only in loaded assemblies) and turns
// the library's console log on or off.
using System;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://sharpnado.com", "Sharpnado.Tabs")]

namespace Sharpnado.Tabs
{
    public static class Initializer
    {
        static bool _loggerEnabled;
        static bool _debugLogEnabled;

        public static void Initialize(bool loggerEnable, bool debugLogEnable)
        {
            _loggerEnabled = loggerEnable;
            _debugLogEnabled = debugLogEnable;
        }

        internal static void Log(string message, bool debug = false)
        {
            if (_loggerEnabled && (!debug || _debugLogEnabled))
                Console.WriteLine("Sharpnado.Tabs: " + message);
        }
    }
}
