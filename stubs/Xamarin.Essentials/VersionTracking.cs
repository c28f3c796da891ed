// Stand-in for Xamarin.Essentials.VersionTracking: the versions and builds seen so far are kept in the
// device folder's preferences; the current ones are the version of the program that was started
// (its entry assembly), as an app's are those of its package.
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        const string VersionsKey = "VersionTracking.Versions";
        const string BuildsKey = "VersionTracking.Builds";

        static VersionTracking()
        {
            var version = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0, 0);
            CurrentVersion = version.ToString(3);
            CurrentBuild = Math.Max(version.Revision, 0).ToString();

            var versions = Preferences.Get(VersionsKey, null);
            IsFirstLaunchEver = versions == null;
            IsFirstLaunchForCurrentVersion = versions == null || !versions.Split('|').Contains(CurrentVersion);
            if (IsFirstLaunchForCurrentVersion)
                Preferences.Set(VersionsKey, versions == null ? CurrentVersion : versions + "|" + CurrentVersion);

            var builds = Preferences.Get(BuildsKey, null);
            if (builds == null || !builds.Split('|').Contains(CurrentBuild))
                Preferences.Set(BuildsKey, builds == null ? CurrentBuild : builds + "|" + CurrentBuild);
        }

        /// <summary>The launch is recorded by the first use of this class; Track makes that happen.</summary>
        public static void Track()
        {
        }

        public static bool IsFirstLaunchEver { get; }

        public static bool IsFirstLaunchForCurrentVersion { get; }

        public static string CurrentVersion { get; }

        public static string CurrentBuild { get; }
    }
}
