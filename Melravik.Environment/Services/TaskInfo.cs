using System;
using System.Threading.Tasks;

namespace Melravik.Environment.Services
{
    /// <summary>
    /// A unit of background work and its task.
    /// </summary>
    public class TaskInfo
    {
        public TaskInfo(Action action, UiString description)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            Action = action;
            Description = description;
        }

        public Action Action { get; private set; }

        /// <summary>
        /// May be null.
        /// </summary>
        public UiString Description { get; private set; }

        public Task Task { get; set; }
    }
}
