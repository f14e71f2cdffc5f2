using System.Collections.Generic;
using System.Windows.Input;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// One dependency graph as a tree: its title and its root node, whose children are computed
    /// as nodes are expanded.
    /// </summary>
    internal class DependencyGraphViewModel : NotifierObject
    {
        private readonly DependencyGraph _graph;
        private DependencyGraphNodeViewModel[] _rootNodes;

        /// <summary>
        /// The host is the page's; the graph itself needs nothing of it.
        /// </summary>
        public DependencyGraphViewModel(IMetadataHost host, DependencyGraph graph)
        {
            if (host == null)
                throw new System.ArgumentNullException("host");
            if (graph == null)
                throw new System.ArgumentNullException("graph");

            _graph = graph;
        }

        public UiString Title
        {
            get { return _graph.Title; }
        }

        /// <summary>
        /// The root node alone, as the items of a tree; made on first read, on the UI thread.
        /// </summary>
        public IEnumerable<DependencyGraphNodeViewModel> RootNodes
        {
            get { return _rootNodes ?? (_rootNodes = new[] { new DependencyGraphNodeViewModel(_graph.RootNode, this) }); }
        }

        /// <summary>
        /// Set by <see cref="DependencyGraphsViewModel.AddGraph"/>: the page's navigation.
        /// </summary>
        internal ICommand NavigateToCommand { get; set; }
    }
}
