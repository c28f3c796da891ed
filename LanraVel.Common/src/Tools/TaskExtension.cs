/*
 * Forget lets a task run without the caller awaiting it; IsProcessingDone reports whether a task
 * ended by success, fault or cancellation.
 */
using System;
using System.Threading.Tasks;

namespace LanraVel.Common.Tools
{
    public static class TaskExtension
    {
        public static async void Forget(this Task task)
        {
            await task;
        }

        public static bool IsProcessingDone(this Task task)
        {
            return task.Status == TaskStatus.RanToCompletion || task.Status == TaskStatus.Faulted || task.Status == TaskStatus.Canceled;
        }
    }
}
