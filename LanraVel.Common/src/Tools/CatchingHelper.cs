/*
 * Returns the name of the calling member, which the compiler fills in through CallerMemberName
 * when no argument is passed.
 */
using System.Runtime.CompilerServices;

namespace LanraVel.Common.Tools
{
    /// <summary>
    /// Class <see cref="CatchingHelper"/>.
    /// </summary>
    public class CatchingHelper
    {
        public static string WhoseThere([CallerMemberName] string callerName = "")
        {
            return callerName;
        }
    }
}
