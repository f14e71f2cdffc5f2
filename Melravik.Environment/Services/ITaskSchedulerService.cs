/*
 * Starts background actions with an optional description and priority, lists the tasks still
 * active, and reports completions through an event.
 */
using System;

namespace Melravik.Environment.Services
{
    /// <summary>
    /// Runs background work by priority.
    /// </summary>
    public interface ITaskSchedulerService
    {
        TaskInfo StartNewTask(Action action, UiString description = null, TaskPriority priority = TaskPriority.Default);

        TaskInfo[] GetActiveTasks();

        event EventHandler<TaskInfoEventArgs> TaskCompleted;
    }
}
