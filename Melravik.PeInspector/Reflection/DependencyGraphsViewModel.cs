using System.Collections.Generic;
using System.Windows.Input;
using Melravik.Environment;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The Graphs tab of a member page: its dependency graphs, one of them shown. A node of any of
    /// them navigates through the page's command.
    /// </summary>
    [ViewType(typeof(DependencyGraphsView))]
    internal class DependencyGraphsViewModel : NotifierObject
    {
        private readonly ICommand _navigateTo;
        private readonly List<DependencyGraphViewModel> _graphs;
        private DependencyGraphViewModel _selectedGraph;

        public DependencyGraphsViewModel(ICommand navigateTo)
        {
            if (navigateTo == null)
                throw new System.ArgumentNullException("navigateTo");

            _navigateTo = navigateTo;
            _graphs = new List<DependencyGraphViewModel>();
        }

        public IList<DependencyGraphViewModel> Graphs
        {
            get { return _graphs; }
        }

        /// <summary>
        /// The graph shown; the first one added until another is chosen.
        /// </summary>
        public DependencyGraphViewModel SelectedGraph
        {
            get { return _selectedGraph; }
            set
            {
                _selectedGraph = value;
                OnPropertyChanged();
            }
        }

        public void AddGraph(DependencyGraphViewModel graph)
        {
            if (graph == null)
                throw new System.ArgumentNullException("graph");

            graph.NavigateToCommand = _navigateTo;
            _graphs.Add(graph);
            if (SelectedGraph == null)
                SelectedGraph = graph;
        }
    }
}
