using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The tree of an assembly list: assemblies, their namespaces, the types of each namespace
    /// (nested types under their declaring type) and the members of each type. A node's children
    /// are built when it is first expanded. The root nodes follow the list's assemblies.
    /// </summary>
    internal class TypeTreeViewModel : NotifierObject
    {
        private readonly IAssemblyListHost _host;
        private readonly Dispatcher _dispatcher;
        private TreeNodeViewModel _selectedNode;
        private EventHandler _selectedNodeChanged;

        public TypeTreeViewModel(IAssemblyListHost host)
        {
            if (host == null)
                throw new ArgumentNullException("host");

            _host = host;
            _dispatcher = Application.Current.Dispatcher;
            RootNodes = new ObservableCollection<TreeNodeViewModel>();
            var assemblies = host.AssemblyList.Assemblies;
            lock (host.AssemblyList)
            {
                foreach (var assembly in assemblies)
                    RootNodes.Add(CreateAssemblyNode(assembly));
                ((INotifyCollectionChanged)assemblies).CollectionChanged += Assemblies_CollectionChanged;
            }
        }

        public ObservableCollection<TreeNodeViewModel> RootNodes { get; private set; }

        /// <summary>
        /// The node the user selected. Setting another node raises
        /// <see cref="SelectedNodeChanged"/>; clearing the selection raises nothing.
        /// </summary>
        public TreeNodeViewModel SelectedNode
        {
            get { return _selectedNode; }
            set
            {
                if (value == _selectedNode)
                    return;
                _selectedNode = value;
                OnPropertyChanged();
                if (value != null && _selectedNodeChanged != null)
                    _selectedNodeChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler SelectedNodeChanged
        {
            add { _selectedNodeChanged += value; }
            remove { _selectedNodeChanged -= value; }
        }

        /// <summary>
        /// Assemblies may be added on any thread; the nodes change on the UI thread.
        /// </summary>
        private void Assemblies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var assemblies = ((IEnumerable<Assembly>)sender).ToArray();
            _dispatcher.BeginInvoke((Action)(() =>
            {
                foreach (var node in RootNodes.Where(node => !assemblies.Contains(node.Target)).ToArray())
                    RootNodes.Remove(node);
                foreach (var assembly in assemblies.Where(assembly => !RootNodes.Any(node => Equals(node.Target, assembly))))
                    RootNodes.Add(CreateAssemblyNode(assembly));
            }));
        }

        public TreeNodeViewModel CreateAssemblyNode(Assembly assembly)
        {
            return CreateNode(assembly, () => _host.GetAssemblyIndex(assembly).Namespaces.Select(CreateNamespaceNode));
        }

        /// <summary>
        /// A node of a type (with its nested types and members as children) or of another member.
        /// </summary>
        public static TreeNodeViewModel CreateMemberNode(MemberInfo member)
        {
            if (member == null)
                throw new ArgumentNullException("member");

            var type = member as Type;
            if (type == null)
                return CreateNode(member, null);
            return CreateNode(type, () => AssemblyIndex.GetTypeMembers(type).Select(CreateMemberNode));
        }

        private static TreeNodeViewModel CreateNamespaceNode(NamespaceScope scope)
        {
            return CreateNode(scope, () => scope.Types.OrderBy(type => type, MemberNameComparer.Instance).Select(CreateMemberNode));
        }

        private static TreeNodeViewModel CreateNode(object target, Func<IEnumerable<TreeNodeViewModel>> getChildNodes)
        {
            var viewInfo = MemberViewInfo.GetMemberViewInfo(target);
            var node = new TreeNodeViewModel(AssemblyAnalyzerEditor.MetadataIconProvider.GetImage(viewInfo.IconKey), UiString.FromString(viewInfo.Heading), target);
            if (getChildNodes != null)
                node.ItemsSourceDelegate = progress => getChildNodes();
            return node;
        }

        /// <summary>
        /// Expands the tree down to the node of an assembly, namespace scope, type or member of
        /// the list and selects it, without raising <see cref="SelectedNodeChanged"/>. Other
        /// targets are ignored. May be called on any thread: the children are computed on the
        /// calling thread, the nodes change on the UI thread.
        /// </summary>
        public void FindTargetNode(object target)
        {
            var path = FindPath(target);
            if (path == null)
                return;

            _dispatcher.BeginInvoke((Action)(() =>
            {
                foreach (var node in path.Take(path.Count - 1))
                    node.IsExpanded = true;
                var targetNode = path[path.Count - 1];
                // The node is taken as the selection first, so that the tree view passing the new
                // selection back is no change and navigates nowhere.
                if (_selectedNode != targetNode)
                {
                    _selectedNode = targetNode;
                    OnPropertyChanged("SelectedNode");
                }
                targetNode.IsSelected = true;
            }));
        }

        /// <summary>
        /// The nodes from the root to the target's node, or null.
        /// </summary>
        private List<TreeNodeViewModel> FindPath(object target)
        {
            var member = target as MemberInfo;
            var scope = target as NamespaceScope;
            var assembly = target as Assembly ?? (scope != null ? scope.Assembly : member != null ? member.Module.Assembly : null);
            if (assembly == null)
                return null;

            var path = new List<TreeNodeViewModel>();
            var node = RootNodes.ToArray().FirstOrDefault(n => Equals(n.Target, assembly));
            if (node == null)
                return null;
            path.Add(node);
            if (target is Assembly)
                return path;

            // The chain of types from the outermost declaring type; constructed types are found
            // as their definition, arrays and references as their element type.
            var types = new List<Type>();
            var type = member as Type ?? (member != null ? member.DeclaringType : null);
            while (type != null && type.HasElementType)
                type = type.GetElementType();
            if (type != null && type.IsGenericType && !type.IsGenericTypeDefinition)
                type = type.GetGenericTypeDefinition();
            for (; type != null; type = type.DeclaringType)
                types.Insert(0, type);

            var ns = scope != null ? scope.Name : types.Count > 0 ? types[0].Namespace ?? String.Empty : null;
            node = node.GetChildNodes().FirstOrDefault(n => ((NamespaceScope)n.Target).Name == ns);
            if (node == null)
                return null;
            path.Add(node);

            var members = types.Cast<MemberInfo>().ToList();
            if (member != null && !(member is Type))
                members.Add(member);
            foreach (var pathMember in members)
            {
                node = node.GetChildNodes().FirstOrDefault(n => IsSameMember(n.Target as MemberInfo, pathMember));
                if (node == null)
                    return null;
                path.Add(node);
            }
            return path;
        }

        /// <summary>
        /// Members match by module and token, since a load context may hand out more than one
        /// object for a member.
        /// </summary>
        private static bool IsSameMember(MemberInfo x, MemberInfo y)
        {
            return x != null && x.Module == y.Module && x.MetadataToken == y.MetadataToken;
        }
    }
}
