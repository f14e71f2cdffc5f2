/*
 * Covers two things: TaskSchedulerService reporting a task's end through TaskCompleted, and
 * PriorityTaskScheduler ordering queued PrioritizedTasks. In the second test, a blocking task
 * holds the scheduler while four more are queued, so their run order depends only on priority and
 * start order.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melravik.Environment.Hosting.Services;
using Melravik.Environment.Services;
using Xunit;

namespace AssemblyAnalyzer.Tests.Environment
{
    public class TaskSchedulerTests
    {
        [Fact]
        public void StartNewTaskRunsTheActionAndReportsItsEnd()
        {
            ITaskSchedulerService scheduler = new TaskSchedulerService();
            var completed = new ManualResetEventSlim();
            TaskInfo reported = null;
            bool ran = false;
            // The event may be raised on a worker thread, so the handler records the info and
            // signals instead of asserting.
            scheduler.TaskCompleted += (sender, e) => { reported = e.TaskInfo; completed.Set(); };

            var taskInfo = scheduler.StartNewTask(() => ran = true);

            Assert.True(completed.Wait(5000));
            Assert.True(ran);
            Assert.Same(taskInfo, reported);
            // A completed task no longer appears among the active tasks.
            Assert.Empty(scheduler.GetActiveTasks());
        }

        [Fact]
        public void WaitingTasksRunByPriorityThenArrival()
        {
            // The test relies on this scheduler running one task at a time, so the blocker keeps
            // the others waiting.
            var scheduler = new PriorityTaskScheduler(1, 5);
            var release = new ManualResetEventSlim();
            var order = new List<string>();
            var blocker = new PrioritizedTask(() => release.Wait(), (int)TaskPriority.Default);
            // Started first and held on release, so all four later tasks are queued before any of
            // them runs.
            blocker.Start(scheduler);
            var tasks = new[]
            {
                new PrioritizedTask(() => order.Add("low"), (int)TaskPriority.Low),
                new PrioritizedTask(() => order.Add("highest"), (int)TaskPriority.Highest),
                new PrioritizedTask(() => order.Add("default 1"), (int)TaskPriority.Default),
                new PrioritizedTask(() => order.Add("default 2"), (int)TaskPriority.Default),
            };
            foreach (var task in tasks)
                task.Start(scheduler);

            release.Set();

            Assert.True(Task.WaitAll(tasks, 5000));
            // Highest runs first, the two Default tasks follow in the order they were started, and
            // Low runs last.
            Assert.Equal(new[] { "highest", "default 1", "default 2", "low" }, order);
        }
    }
}
