// Stand-in for Xamarin.Forms.Svg.SvgImageSource: records the assemblies whose embedded SVG resources
// images may be loaded from (the caller's when none is given). The app shows no SVG image.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms.Svg
{
    public class SvgImageSource
    {
        internal static readonly List<Assembly> ResourceAssemblies = new List<Assembly>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterAssembly(Assembly assembly = null)
        {
            assembly ??= Assembly.GetCallingAssembly();
            if (!ResourceAssemblies.Contains(assembly))
                ResourceAssemblies.Add(assembly);
        }
    }
}
