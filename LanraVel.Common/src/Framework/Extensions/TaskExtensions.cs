/*
 * Empty method: calling it on an unawaited task silences the compiler's unawaited-call warning.
 */
using System.Threading.Tasks;

namespace LanraVel.Common.Framework.Extensions
{
    public static class TaskExtensions
    {
        public static void SuppressWarningCS4014(this Task task)
        {
        }
    }
}
