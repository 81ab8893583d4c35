/*
 * Queues an action on the thread pool through Task.Run and returns its task.
 */
using System;
using System.Threading.Tasks;

namespace CloudDrive.Installer.Win.Services
{
    public static class TaskEx
    {
        public static Task Run(Action action)
        {
            return Task.Run(action);
        }
    }
}
