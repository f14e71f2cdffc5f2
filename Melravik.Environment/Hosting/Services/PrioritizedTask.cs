/*
 * A Task that also exposes an integer priority, fixed at construction, through IHavePriority.
 */
using Melravik.Environment.Infrastructure;
using System;
using System.Threading.Tasks;

namespace Melravik.Environment.Hosting.Services
{
	class PrioritizedTask : Task, IHavePriority
	{
		internal PrioritizedTask(Action action, int priority)
			: base(action)
		{
			this.Priority = priority;
		}
		public int Priority { get; private set; }
	}
}
