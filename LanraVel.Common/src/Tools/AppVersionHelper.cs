/*
 * Compares a dotted version string with a given major, minor and build, part by part, and returns
 * true when the string is the same or later.
 */
using System;

namespace LanraVel.Common.Tools
{
    public static class AppVersionHelper
    {
        public static bool IsNewerOrEqual(string? version, int major, int minor, int build)
        {
            // version needs at least three dot-separated integers, and any fourth part is ignored;
            // for "2.3.7" against (2, 3, 5), major and minor tie, so 7 >= 5 gives true.
            var currentMajor = int.Parse(version.Split('.')[0]);
            var currentMinor = int.Parse(version.Split('.')[1]);
            var currentBuild = int.Parse(version.Split('.')[2]);

            if (currentMajor < major)
            {
                return false;
            }

            if (currentMajor > major)
            {
                return true;
            }

            if (currentMinor < minor)
            {
                return false;
            }

            if (currentMinor > minor)
            {
                return true;
            }

            return currentBuild >= build;
        }
    }
}
