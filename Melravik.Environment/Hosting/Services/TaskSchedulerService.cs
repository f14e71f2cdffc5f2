/*
 * Runs actions on a prioritised task scheduler. It tracks which are running so callers can take a
 * snapshot, and raises TaskCompleted when each finishes.
 */
using Melravik.Environment.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melravik.Environment.Hosting.Services
{
    internal class TaskSchedulerService : ITaskSchedulerService
    {
        internal TaskSchedulerService()
        {
            _activeTasks = new List<TaskInfo>();
            _scheduler = new PriorityTaskScheduler(10, 5);
        }

        private void OnTaskStarting(TaskInfo taskInfo)
        {
            // A task is listed as active only while its action runs; removal is in finally, so a
            // throwing action is still removed and TaskCompleted still fires.
            lock (_activeTasks) { _activeTasks.Add(taskInfo); }
            try { taskInfo.Action(); }
            finally
            {
                lock (_activeTasks) { _activeTasks.Remove(taskInfo); }
                if (TaskCompleted != null)
                    TaskCompleted(this, new TaskInfoEventArgs(taskInfo));
            }
        }

        public TaskInfo StartNewTask(Action action, UiString description)
        {
            return StartNewTask(action, description, TaskPriority.Default);
        }

        public TaskInfo StartNewTask(Action action, UiString description, TaskPriority priority)
        {
            var taskInfo = new TaskInfo(action, description);
            var task = new PrioritizedTask(() => OnTaskStarting(taskInfo), (int)priority);
            // Task is assigned before Start, so it is already set when the action begins.
            taskInfo.Task = task;
            task.Start(_scheduler);
            return taskInfo;
        }

        public TaskInfo[] GetActiveTasks()
        {
            lock (_activeTasks)
            {
                // A copy is returned under the lock, so callers can enumerate it while tasks start
                // and finish.
                return _activeTasks.ToArray();
            }
        }

        public event EventHandler<TaskInfoEventArgs> TaskCompleted;
        private List<TaskInfo> _activeTasks;
        private TaskScheduler _scheduler;
    }
}
