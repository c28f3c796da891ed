using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LanraVel.Client.Common.Tools.Helpers
{
    /*
     * Helpers to handle embedded resources made from:
     * https://github.com/xamarin/xamarin-forms-samples/blob/master/WorkingWithSVG/WorkingWithSVG/EmbeddedResourcesHelper.cs
     */
    internal class EmbeddedResourcesHelper
    {
        /// <summary>
        /// Return a Stream for an Embedded Resource. This method throws instead of returning null.
        /// </summary>
        /// <param name="assembly">The assembly containing the resource</param>
        /// <param name="resourceFileName">The name of the resource, relative within the Assembly. Filename spaces and capitalization matters.</param>
        public static Stream GetEmbeddedResourceStream(Assembly assembly, string resourceFileName)
        {
            // The name is matched by suffix, ignoring case, because manifest names carry the
            // assembly's namespace prefix; "logo.svg" matches "App.Images.logo.svg".
            var matchingResources = assembly.GetManifestResourceNames()
                                            .Where(x => x.EndsWith(resourceFileName, StringComparison.CurrentCultureIgnoreCase)).ToArray();

            if (!matchingResources.Any())
                throw new Exception(string.Format("Resource ending with {0} not found.", resourceFileName));

            // An ambiguous suffix throws instead of picking one, so callers must pass enough of
            // the name to be unique.
            if (matchingResources.Count() > 1)
                throw new Exception(string.Format("Multiple resources ending with {0} found: {1}{2}", resourceFileName, Environment.NewLine, string.Join(Environment.NewLine, matchingResources)));

            return assembly.GetManifestResourceStream(matchingResources.Single());
        }
    }
}
