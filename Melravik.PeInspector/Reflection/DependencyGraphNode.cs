/*
 * Base node for a dependency graph whose root value and child values can differ in type. Asking
 * for child nodes runs the root delegate on the held member and turns each result into a node
 * through the subclass's CreateChildNode.
 */
using System;
using System.Collections.Generic;
namespace Melravik.PeInspector.Reflection
{
	public abstract class DependencyGraphNode<TRoot, TNode> : DependencyGraphNode
	{
		/// <summary>
		/// None of the three arguments may be null; each is checked before anything is stored.
		/// </summary>
		internal DependencyGraphNode(TRoot member, string heading, string iconKey, Func<TRoot, ProgressInfo, IEnumerable<TNode>> rootDependencyDelegate, Func<TNode, ProgressInfo, IEnumerable<TNode>> dependencyDelegate)
		 : base(heading, iconKey)
		{
			if (member == null)
				throw new System.ArgumentNullException("member");
			if (rootDependencyDelegate == null)
				throw new System.ArgumentNullException("rootDependencyDelegate");
			if (dependencyDelegate == null)
				throw new System.ArgumentNullException("dependencyDelegate");
			
			_member = member;
			RootDependencyDelegate = rootDependencyDelegate;
			DependencyDelegate = dependencyDelegate;
		}
		
		private TRoot _member;
		
		
		public Func<TRoot, ProgressInfo, IEnumerable<TNode>> RootDependencyDelegate
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Stored and exposed here but not called in this class; GetChildNodes uses
		/// RootDependencyDelegate.
		/// </summary>
		public Func<TNode, ProgressInfo, IEnumerable<TNode>> DependencyDelegate
		{
			get;
			private set;
		}
		
		public override object Target
		{
			get
			{
				return _member;
			}
		}
		
		/// <summary>
		/// This is an iterator, so the delegate runs only when the sequence is enumerated, and
		/// again on each new enumeration, reporting through the progress given here.
		/// </summary>
		public override IEnumerable<DependencyGraphNode> GetChildNodes(ProgressInfo progress)
		{
			foreach (TNode dependency in RootDependencyDelegate(_member, progress))
			{
				DependencyGraphNode node = CreateChildNode(dependency);
				yield return node;
			}
		}
		
		protected abstract DependencyGraphNode CreateChildNode(TNode dependency);
	}
}
