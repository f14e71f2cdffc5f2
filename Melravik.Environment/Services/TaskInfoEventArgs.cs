/*
 * Carries one TaskInfo with an event; the constructor stores it as given, null included.
 */
using System;

namespace Melravik.Environment.Services
{
    public class TaskInfoEventArgs : EventArgs
    {
        public TaskInfoEventArgs(TaskInfo taskInfo)
        {
            TaskInfo = taskInfo;
        }

        public TaskInfo TaskInfo { get; private set; }
    }
}
