/*
 * Queues tasks in one FIFO queue per priority level and drains them on background threads that are
 * started on demand, at most threadCount at once. QueueTask picks the level, enqueues under the
 * lock and starts a thread only while fewer than the limit are running. Each thread keeps taking
 * from the highest non-empty queue and exits once all are empty. The lock on the queue array
 * guards both the queues and the running-thread count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melravik.Environment.Infrastructure;

namespace Melravik.Environment.Hosting.Services
{
    /// <summary>
    /// Runs tasks on a fixed number of background threads. A task of higher priority
    /// (IHavePriority) runs first; tasks of one priority run in arrival order, and a task without a
    /// priority counts as the middle level.
    /// </summary>
    internal class PriorityTaskScheduler : TaskScheduler
    {
        private readonly Queue<Task>[] _queues;
        private readonly int _threadCount;
        private int _runningThreads;

        public PriorityTaskScheduler(int threadCount, int priorityLevels)
        {
            if (threadCount < 1)
                throw new ArgumentOutOfRangeException("threadCount");
            if (priorityLevels < 1)
                throw new ArgumentOutOfRangeException("priorityLevels");

            _threadCount = threadCount;
            _queues = new Queue<Task>[priorityLevels];
            for (int i = 0; i < priorityLevels; i++)
                _queues[i] = new Queue<Task>();
        }

        public override int MaximumConcurrencyLevel
        {
            get { return _threadCount; }
        }

        protected override void QueueTask(Task task)
        {
            var prioritized = task as IHavePriority;
            // With 5 levels, a task without a priority goes to 5 / 2 = 2; the clamp then moves
            // priority 9 to 4 and -3 to 0.
            int level = prioritized != null ? prioritized.Priority : _queues.Length / 2;
            level = Math.Max(0, Math.Min(_queues.Length - 1, level));

            lock (_queues)
            {
                _queues[level].Enqueue(task);
                // At the limit, one of the running threads will reach this task later.
                if (_runningThreads >= _threadCount)
                    return;
                // Counting the thread inside the lock, before it starts, keeps concurrent callers
                // from starting more threads than the limit.
                _runningThreads++;
            }
            new Thread(RunTasks) { IsBackground = true }.Start();
        }

        private void RunTasks()
        {
            while (true)
            {
                Task task;
                lock (_queues)
                {
                    task = Dequeue();
                    if (task == null)
                    {
                        // The count drops under the same lock that found every queue empty, so a
                        // task queued right after this sees the lower count and starts a fresh
                        // thread instead of being stranded.
                        _runningThreads--;
                        return;
                    }
                }
                // Runs outside the lock so other threads can queue and take tasks meanwhile.
                TryExecuteTask(task);
            }
        }

        private Task Dequeue()
        {
            // Scans from the highest index down, because a higher value runs first.
            for (int level = _queues.Length - 1; level >= 0; level--)
            {
                if (_queues[level].Count > 0)
                    return _queues[level].Dequeue();
            }
            return null;
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Returning false keeps tasks from running on the calling thread; they always go
            // through the queues.
            return false;
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_queues)
            {
                // ToArray takes a snapshot under the lock, so the result does not change as the
                // queues do.
                return _queues.SelectMany(queue => queue).ToArray();
            }
        }
    }
}
