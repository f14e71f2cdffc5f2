using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Melravik.Environment.Services;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// A node of a dependency graph tree. Until it is first expanded, its progress stands as its
    /// only child (so the tree offers to expand it); expanding computes the children on a task and
    /// puts them in on the UI thread. Running its command navigates to its target.
    /// </summary>
    internal class DependencyGraphNodeViewModel : NotifierObject
    {
        private readonly DependencyGraphNode _node;
        private readonly DependencyGraphViewModel _graph;
        private readonly Dispatcher _dispatcher;
        private bool _isExpanded;
        private bool _childrenRequested;

        public DependencyGraphNodeViewModel(DependencyGraphNode node, DependencyGraphViewModel graph)
        {
            _node = node;
            _graph = graph;
            _dispatcher = Dispatcher.CurrentDispatcher;
            Progress = new ProgressInfo();
            Children = new ObservableCollection<object> { Progress };
            NavigateCommand = new DelegatedCommand(() => _graph.NavigateToCommand.Execute(Target));
        }

        public string Heading
        {
            get { return _node.Heading; }
        }

        public string IconKey
        {
            get { return _node.IconKey; }
        }

        public object Target
        {
            get { return _node.Target; }
        }

        /// <summary>
        /// The progress of computing the children, while they are computed.
        /// </summary>
        public ProgressInfo Progress { get; private set; }

        /// <summary>
        /// The child node view models, or the progress while they are not known.
        /// </summary>
        public ObservableCollection<object> Children { get; private set; }

        public ICommand NavigateCommand { get; private set; }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged();
                if (value && !_childrenRequested)
                    LoadChildren();
            }
        }

        private void LoadChildren()
        {
            _childrenRequested = true;
            EnvironmentServices.TaskScheduler.StartNewTask(() =>
            {
                // A query that fails leaves the node without children.
                IList<DependencyGraphNode> nodes;
                try
                {
                    nodes = _node.GetChildNodes(Progress).ToList();
                }
                catch (Exception)
                {
                    nodes = new DependencyGraphNode[0];
                }
                _dispatcher.BeginInvoke(new Action(() =>
                {
                    Children.Clear();
                    foreach (var node in nodes)
                        Children.Add(new DependencyGraphNodeViewModel(node, _graph));
                }));
            }, _graph.Title);
        }
    }
}
