/*
 * Backs a document that shows an assembly list: loaded assemblies, a type tree, search, favorites,
 * and the assembly search paths used to resolve dependencies. Every load goes through
 * LoadAssemblyFile, which adds the assembly to AssemblyList; AssemblyList's AssemblyAdded event
 * then runs OnAssemblyLoaded. OnAssemblyLoaded records the assembly's directory as a search path,
 * feeds the dependency index and marks the document dirty. The AppDomain resolve handlers,
 * attached in the constructor and detached in OnClosed, look for missing assemblies in those
 * directories and load them through the same path. Selecting a tree node navigates to its target,
 * and each navigation reselects the matching node in the background. Saving turns favorites into
 * assembly and metadata-token references and writes the whole list as XML.
 */
using Melravik.Environment;
using Melravik.Environment.Commanding;
using Melravik.Environment.Documents;
using Melravik.Mirror.CliMetadata;
using Melravik.PeInspector.Sandbox;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using Melravik.Environment.Services;

namespace Melravik.PeInspector.Reflection
{
    [ViewType(typeof(AssemblyListView))]
    internal class AssemblyListDocumentViewModel : AssemblyAnalyzerDocumentViewModel, IAssemblyListHost
    {
        // The editor is passed on to the base, which needs it; a null host makes this document the
        // host of its own pages.
        public AssemblyListDocumentViewModel(AssemblyAnalyzerEditor editor, AssemblyList assemblyList)
            : base(editor, null)
        {
            // A null list throws ArgumentNullException, and a list that is not attached throws
            // ArgumentException, before any state is set.
            if (assemblyList == null)
                throw new ArgumentNullException(nameof(assemblyList));
            if (!assemblyList.IsAttached)
                throw new ArgumentException($"{nameof(assemblyList)} must be attached.", nameof(assemblyList));

            CanSave = true;
            PossibleFileTypes = new[] { AssemblyAnalyzerEditor.AssemblyListFileType };

            // Taking the list's own load context means that files loaded through the dialogs,
            // through the resolve handlers and through index creation all share one context.
            LoadContext = assemblyList.LoadContext;
            AssemblyList = assemblyList;
            // Indexes are keyed by the assembly's file location, and CreateAssemblyIndex supplies
            // them.
            _assemblyIndexTable = new Cache<string, AssemblyIndex>(CreateAssemblyIndex);
            DependencyIndex = new ResidentDependencyIndex(this);

            LoadFrameworkAssemblyCommand = new DelegatedCommand(LoadFrameworkAssembly);
            LoadAssemblyCommand = new DelegatedCommand(LoadAssembly);
            RemoveAssemblyCommand = new ParameterizedCommand(RemoveAssembly);
            _favorites = new ObservableCollection<TreeNodeViewModel>();
            AddFavoriteCommand = new ParameterizedCommand(AddFavorite);

            // Search is given the live Assemblies collection rather than a copy, along with the
            // index lookup and the base navigation command.
            Search = new AssemblyListSearchViewModel(AssemblyList.Assemblies, GetAssemblyIndex, NavigateToCommand);
            // One handler serves both events, so normal and reflection-only resolution both search
            // the same directories and load through the same context.
            AppDomain.CurrentDomain.AssemblyResolve += AppDomain_AssemblyResolve;
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += AppDomain_AssemblyResolve;

            AssemblySearchPaths = new List<string>();

            // The two load commands appear both in the editor menu and in Commands with the same
            // labels, while the sandbox command is added only to Commands.
            EditorMenuItemViewModels = new MenuItemViewModel[] {
                new MenuViewModel(
                    UiString.FromString(Messages.AssemblyMenuTitle),
                    new MenuItemViewModel[]
                    {
                        new MenuCommandItemViewModel(new CommandViewModel(LoadFrameworkAssemblyCommand, UiString.FromString(Messages.LoadFrameworkAssemblyMenuTitle))),
                        new MenuCommandItemViewModel(new CommandViewModel(LoadAssemblyCommand, UiString.FromString(Messages.LoadAssemblyMenuTitle)))
                    })
            };
            OpenSandboxCommand = new DelegatedCommand(OpenSandbox);
            Commands.Add(new CommandViewModel(LoadFrameworkAssemblyCommand, UiString.FromString(Messages.LoadFrameworkAssemblyMenuTitle)));
            Commands.Add(new CommandViewModel(LoadAssemblyCommand, UiString.FromString(Messages.LoadAssemblyMenuTitle)));
            Commands.Add(new CommandViewModel(OpenSandboxCommand, UiString.FromString(Messages.SandboxTitle)));

            // The type tree must exist before the assembly replay below, because later navigation
            // and favorites build on it.
            TypeTreeViewModel = new TypeTreeViewModel(this);
            TypeTreeViewModel.SelectedNodeChanged += TypeTreeViewModel_SelectedNodeChanged;

            // Subscribing before the replay means no addition is missed. The array snapshot lets
            // handlers add assemblies to the list while the loop runs, and each replayed assembly
            // goes through the same bookkeeping as a newly added one, including the dirty flag.
            AssemblyList.AssemblyAdded += AssemblyList_AssemblyAdded;
            foreach (var assembly in AssemblyList.Assemblies.ToArray())
                OnAssemblyLoaded(assembly);
        }

        private void AssemblyList_AssemblyAdded(object sender, AssemblyEventArgs e)
        {
            OnAssemblyLoaded(e.Assembly);
        }

        private void TypeTreeViewModel_SelectedNodeChanged(object sender, EventArgs e)
        {
            // Selecting a tree node navigates to that node's Target.
            NavigateTo(TypeTreeViewModel.SelectedNode.Target);
        }

        public IAssemblyLoadContext LoadContext
        {
            get { return _loadContext; }
            private set { _loadContext = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IAssemblyLoadContext _loadContext;

        public TypeTreeViewModel TypeTreeViewModel
        {
            get { return _typeTreeViewModel; }
            private set { _typeTreeViewModel = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TypeTreeViewModel _typeTreeViewModel;

        protected override void OnNavigated(object target)
        {
            base.OnNavigated(target);

            // A null target still reaches the base, but no tree lookup is started for it.
            if (target == null)
                return;

            // A detail page is unwrapped to its content, so the tree searches for the item the
            // page shows rather than for the page itself.
            var detailViewModel = target as DetailViewModel;
            if (detailViewModel != null)
                target = detailViewModel.Content;

            // The node search runs as a low-priority background task, so navigation does not wait
            // for the tree.
            EnvironmentServices.TaskScheduler.StartNewTask(() => TypeTreeViewModel.FindTargetNode(target), priority: TaskPriority.Low);
        }

        /// <summary>
        /// The AppDomain resolve handlers are removed, so a closed document resolves nothing more.
        /// </summary>
        protected override void OnClosed()
        {
            base.OnClosed();
            AppDomain.CurrentDomain.AssemblyResolve -= AppDomain_AssemblyResolve;
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= AppDomain_AssemblyResolve;
        }

        protected override void OnSaving(string fileName)
        {
            // The favorites array is written into the list object itself before serialization, so
            // the list keeps it after the save.
            var assemblyList = AssemblyList;

            // Assemble favorites.
            var favorites = new List<AssemblyMemberRef>(Favorites.Count);
            foreach (var favorite in Favorites)
            {
                AssemblyMemberRef assemblyMemberRef = null;
                // An assembly favorite is stored by its full name alone. A member favorite stores
                // its module's assembly name together with its metadata token. Any other target is
                // left out of the saved file.
                var assembly = favorite.Target as Assembly;
                if (assembly != null)
                {
                    assemblyMemberRef = new AssemblyMemberRef()
                    {
                        AssemblyDisplayName = assembly.FullName
                    };
                }
                else
                {
                    var member = favorite.Target as MemberInfo;
                    if (member != null)
                    {
                        assemblyMemberRef = new AssemblyMemberRef()
                        {
                            AssemblyDisplayName = member.Module.Assembly.FullName,
                            MemberToken = member.MetadataToken
                        };
                    }
                }

                if (assemblyMemberRef != null)
                {
                    favorites.Add(assemblyMemberRef);
                }
            }
            assemblyList.Favorites = favorites.ToArray();

            var serializer = new XmlSerializer(typeof(AssemblyList));
            // FileMode.Create creates the file or truncates an existing one, so each save fully
            // replaces the earlier file.
            using (Stream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                serializer.Serialize(stream, assemblyList);
            }
        }

        private string GetAssemblyPath(AssemblyName assemblyName)
        {
            var assemblyFileName = assemblyName.Name + ".dll";
            // The loop walks a copy of the list, since loading assemblies adds new directories to
            // it.
            foreach (var assemblySearchPath in AssemblySearchPaths.ToArray())
            {
                var assemblyPath = Path.Combine(assemblySearchPath, assemblyFileName);
                if (File.Exists(assemblyPath))
                {
                    try
                    {
                        // Reading the name serves only to reject files that are not assemblies:
                        // the read throws for them, and the loop moves on to the next directory.
                        var assemblyNameFromFile = AssemblyName.GetAssemblyName(assemblyPath);
                        return assemblyPath;
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            // Null means no search directory holds a matching file.
            return null;
        }

        /// <summary>
        /// Returning null lets the runtime carry on with its own resolution. A found file is loaded
        /// through LoadAssemblyFile, so it also joins the list and its directory becomes a further
        /// search path. Exceptions from that load are not caught here.
        /// </summary>
        private Assembly AppDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var assemblyName = new AssemblyName(args.Name);
            var assemblyPath = GetAssemblyPath(assemblyName);
            if (assemblyPath != null)
            {
                return LoadAssemblyFile(assemblyPath);
            }

            return null;
        }

        public AssemblyList AssemblyList
        {
            get { return _assemblyList; }
            private set { _assemblyList = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AssemblyList _assemblyList;

        public DependencyIndex DependencyIndex
        {
            get { return _dependencyIndex; }
            private set { _dependencyIndex = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DependencyIndex _dependencyIndex;

        public List<string> AssemblySearchPaths
        {
            get { return _assemblySearchPaths; }
            private set { _assemblySearchPaths = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<string> _assemblySearchPaths;

        private Cache<string, AssemblyIndex> _assemblyIndexTable;

        public AssemblyIndex GetAssemblyIndex(Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));

            // Two assemblies with the same Location share one index entry.
            return _assemblyIndexTable[assembly.Location];
        }

        private AssemblyIndex CreateAssemblyIndex(string assemblyFileName)
        {
            // The index loads the file again by path through the shared context, rather than using
            // the Assembly object passed to GetAssemblyIndex.
            var assembly = LoadContext.LoadAssemblyFile(assemblyFileName);
            var assemblyIndex = AssemblyIndex.Create(assembly, LoadContext);
            return assemblyIndex;
        }
        public ICommand LoadAssemblyCommand
        {
            get { return _loadAssemblyCommand; }
            private set { _loadAssemblyCommand = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand _loadAssemblyCommand;

        private void LoadAssembly()
        {
            var fileNames = EnvironmentServices.UiService.ShowOpenFileDialog(new FileDialogOptions()
            {
                FileTypes = new[] { AssemblyAnalyzerEditor.AssemblyFileType },
                Title = UiString.FromString(Messages.LoadAssemblyTitle),
                AllowMultiple = true,
            }).FileNames;
            // A null FileNames, as when the dialog is cancelled, loads nothing.
            if (fileNames != null)
            {
                LoadAssemblyFiles(fileNames);
            }
        }

        /// <summary>
        /// Loads each file; one that is missing or is no assembly is reported, and the others load.
        /// </summary>
        private void LoadAssemblyFiles(string[] fileNames)
        {
            foreach (var fileName in fileNames)
            {
                try
                {
                    LoadAssemblyFile(fileName);
                }
                catch (Exception ex) when (ex is BadImageFormatException || ex is IOException)
                {
                    // The file name and the exception text are shown in a modal error box, and the
                    // loop then goes on with the next file; other exception types leave the loop.
                    MessageBox.Show(string.Format(Messages.LoadAssemblyFailedMessage, fileName, ex.Message), Messages.LoadAssemblyTitle,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Load errors reach the caller, and nothing is added to the list when loading fails.
        /// Search paths, the dependency index and the dirty flag are not touched here, since
        /// OnAssemblyLoaded handles them when the list raises AssemblyAdded.
        /// </summary>
        private Assembly LoadAssemblyFile(string fileName)
        {
            var assembly = LoadContext.LoadAssemblyFile(fileName);
            AssemblyList.AddAssembly(assembly);
            return assembly;
        }

        private void OnAssemblyLoaded(Assembly assembly)
        {
            var directoryName = Path.GetDirectoryName(assembly.Location);
            // The lock keeps the contains-then-add check as one step, so a directory is recorded
            // only once even with concurrent loads.
            lock (AssemblySearchPaths)
            {
                if (!AssemblySearchPaths.Contains(directoryName))
                {
                    AssemblySearchPaths.Add(directoryName);
                }
            }
            DependencyIndex.AddAssembly(assembly);
            // Every load marks the document dirty, including the assemblies replayed by the
            // constructor.
            IsDirty = true;
        }

        public ICommand LoadFrameworkAssemblyCommand
        {
            get { return _loadFrameworkAssemblyCommand; }
            private set { _loadFrameworkAssemblyCommand = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand _loadFrameworkAssemblyCommand;

        private void LoadFrameworkAssembly()
        {
            // The dialog only starts in the framework folder; any file can still be chosen.
            // System.Environment: inside Melravik.PeInspector, Environment names Melravik.Environment.
            var defaultPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows), @"Microsoft.NET\Framework\");
            var fileNames = EnvironmentServices.UiService.ShowOpenFileDialog(new FileDialogOptions()
            {
                FileTypes = new[] { AssemblyAnalyzerEditor.AssemblyFileType },
                Title = UiString.FromString(Messages.LoadFrameworkAssemblyTitle),
                InitialDirectory = defaultPath,
                AllowMultiple = true,
            }).FileNames;
            // As with LoadAssembly, a null result from the dialog loads nothing.
            if (fileNames != null)
            {
                LoadAssemblyFiles(fileNames);
            }
        }

        public ICommand RemoveAssemblyCommand
        {
            get { return _removeAssemblyCommand; }
            private set { _removeAssemblyCommand = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand _removeAssemblyCommand;

        /// <summary>
        /// The argument may be an Assembly, or a tree node such as a favorite whose Target is an
        /// Assembly; anything else, including null, returns without change.
        /// </summary>
        private void RemoveAssembly(object arg)
        {
            var assembly = arg as Assembly;
            if (assembly == null)
            {
                var favorite = arg as TreeNodeViewModel;
                if (favorite == null)
                    return;

                assembly = favorite.Target as Assembly;
            }

            if (assembly == null)
                return;

            // Only the Assemblies collection is changed here, under a lock on the list object.
            lock (AssemblyList)
            {
                AssemblyList.Assemblies.Remove(assembly);
            }
            IsDirty = true;
        }

        public AssemblyListSearchViewModel Search
        {
            get { return _search; }
            private set { _search = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AssemblyListSearchViewModel _search;

        public TreeNodeViewModel SelectedFavorite
        {
            get { return _selectedFavorite; }
            // The setter raises the change and navigates even when the same node is set again.
            set
            {
                _selectedFavorite = value;
                OnSelectedFavoriteChanged();
            }
        }
        private TreeNodeViewModel _selectedFavorite;

        protected virtual void OnSelectedFavoriteChanged()
        {
            // Clearing the selection to null raises the notification without navigating.
            if (_selectedFavorite != null)
                NavigateTo(_selectedFavorite.Target);
            OnPropertyChanged(nameof(SelectedFavorite));
        }

        public IList<TreeNodeViewModel> Favorites
        {
            get { return _favorites; }
        }
        /// <summary>
        /// An observable collection lets bound views see favorites as they are added.
        /// </summary>
        private ObservableCollection<TreeNodeViewModel> _favorites;

        public ICommand AddFavoriteCommand
        {
            get { return _addFavoriteCommand; }
            private set { _addFavoriteCommand = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand _addFavoriteCommand;

        /// <summary>
        /// This is the command entry point: an Assembly is checked first, then a MemberInfo, and
        /// any other argument, including null, is ignored. It therefore never reaches the throwing
        /// overloads with null.
        /// </summary>
        private void AddFavorite(object arg)
        {
            var assembly = arg as Assembly;
            if (assembly != null)
            {
                AddFavorite(assembly);
            }
            else
            {
                var member = arg as MemberInfo;
                if (member != null)
                {
                    AddFavorite(member);
                }
            }
        }

        public void AddFavorite(Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));

            // The node comes from the type tree, so a favorite looks like its tree entry.
            // Duplicates are not checked, so adding the same assembly twice lists it twice.
            Favorites.Add(TypeTreeViewModel.CreateAssemblyNode(assembly));
            IsDirty = true;
        }

        public void AddFavorite(MemberInfo member)
        {
            if (member == null)
                throw new ArgumentNullException(nameof(member));

            // Only the two kinds of target created here, assemblies and members, can be written
            // out by OnSaving.
            Favorites.Add(TypeTreeViewModel.CreateMemberNode(member));
            IsDirty = true;
        }

        public ICommand OpenSandboxCommand
        {
            get { return _openSandboxCommand; }
            private set { _openSandboxCommand = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand _openSandboxCommand;

        public void OpenSandbox()
        {
            // Each call opens a new sandbox document over this list, which is its own host.
            var sandbox = new SandboxViewModel(this);
            EnvironmentServices.DocumentManager.ShowDocument(sandbox);
        }
    }
}
