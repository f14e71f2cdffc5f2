/*
 * Builds a dependency graph whose root has its own type, TRoot, separate from the TNode type of
 * the other members. It takes two delegates, each given a ProgressInfo: one returns TNode items
 * for a TRoot, and the other returns TNode items for a TNode. The constructor rejects a null root
 * or either null delegate and stores all three. A derived class builds the root node through
 * CreateRootNode, which runs on the first read of RootNode and is then cached.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace Melravik.PeInspector.Reflection
{
    public abstract class DependencyGraph<TRoot, TNode>
        : DependencyGraph
    {
        /// <summary>
        /// This is typed as the non-generic node, unlike the single-type graph's field, because
        /// CreateRootNode here returns the non-generic DependencyGraphNode.
        /// </summary>
        private Lazy<DependencyGraphNode> _rootNode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TRoot _rootMember;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Func<TNode, ProgressInfo, IEnumerable<TNode>> _dependencyDelegate;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Func<TRoot, ProgressInfo, IEnumerable<TNode>> _rootDependencyDelegate;

        protected abstract DependencyGraphNode CreateRootNode();

        public DependencyGraph(TRoot rootMember, UiString title, Func<TRoot, ProgressInfo, IEnumerable<TNode>> rootDependencyDelegate, Func<TNode, ProgressInfo, IEnumerable<TNode>> dependencyDelegate)
            : base(title)
        {
            if (rootMember == null) throw new ArgumentNullException("rootMember");
            if (dependencyDelegate == null) throw new ArgumentNullException("dependencyDelegate");
			// The checks run in the order root, then dependency delegate, then root delegate, so
			// when several arguments are null the exception names the first of them in that order.
			if (rootDependencyDelegate == null) throw new ArgumentNullException("rootDependencyDelegate");
            RootMember = rootMember;
			RootDependencyDelegate = rootDependencyDelegate;
			DependencyDelegate = dependencyDelegate;
            // CreateRootNode runs only when RootNode is first read. If it throws, Lazy caches the
            // exception and rethrows it on every later read of RootNode.
            _rootNode = new Lazy<DependencyGraphNode>(CreateRootNode);
        }

        public override DependencyGraphNode RootNode
        {
            get { return _rootNode.Value; }
        }

        public TRoot RootMember
        {
            get { return _rootMember; }
            private set { _rootMember = value; }
        }

        public Func<TNode, ProgressInfo, IEnumerable<TNode>> DependencyDelegate
        {
            get { return _dependencyDelegate; }
            private set { _dependencyDelegate = value; }
        }

		public Func<TRoot, ProgressInfo, IEnumerable<TNode>> RootDependencyDelegate
		{
			get { return _rootDependencyDelegate; }
			private set { _rootDependencyDelegate = value; }
		}
    }
}
