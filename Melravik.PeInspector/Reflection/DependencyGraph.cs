/*
 * Builds a dependency graph whose root and nodes share one type, TNode, and whose single delegate
 * returns the dependencies of a node given a ProgressInfo. The constructor rejects a null root or
 * delegate and stores both. A derived class supplies the root node through CreateRootNode, which
 * runs on the first read of RootNode and is then cached.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace Melravik.PeInspector.Reflection
{
	public abstract class DependencyGraph<TNode>
		: DependencyGraph
	{
		private Lazy<DependencyGraphNode<TNode>> _rootNode;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private TNode _rootMember;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Func<TNode, ProgressInfo, IEnumerable<TNode>> _dependencyDelegate;

		protected abstract DependencyGraphNode<TNode> CreateRootNode();

		public DependencyGraph(TNode rootMember, UiString title, Func<TNode, ProgressInfo, IEnumerable<TNode>> dependencyDelegate)
			: base(title)
		{
			// When TNode is a non-nullable value type this comparison is always false, so only
			// null references or empty nullables are rejected.
			if (rootMember == null) throw new ArgumentNullException("rootMember");
			if (dependencyDelegate == null) throw new ArgumentNullException("dependencyDelegate");
			RootMember = rootMember;
			DependencyDelegate = dependencyDelegate;
			// Passing the method group keeps the abstract CreateRootNode from running inside this
			// constructor, so a derived class's own constructor has finished before the root node
			// is built.
			_rootNode = new Lazy<DependencyGraphNode<TNode>>(CreateRootNode);
		}

		public override DependencyGraphNode RootNode
		{
			get { return _rootNode.Value; }
		}

		public TNode RootMember
		{
			get { return _rootMember; }
			private set { _rootMember = value; }
		}

		public Func<TNode, ProgressInfo, IEnumerable<TNode>> DependencyDelegate
		{
			get { return _dependencyDelegate; }
			private set { _dependencyDelegate = value; }
		}
	}
}
