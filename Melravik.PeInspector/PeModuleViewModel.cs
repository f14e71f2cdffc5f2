/*
 * Builds a browsable tree for a PE image and picks a detail view for whatever object a tree node
 * targets. The constructor walks the module once to create nodes for the headers, sections, data
 * directories, CLI metadata, entry point, strings and symbols. The export, resource and symbol
 * subtrees and the strings list are built only when first requested, through delegates that
 * receive a ProgressInfo. Symbols load on a low-priority background task started by the
 * constructor, and the symbols node reads the fields that task fills. GetDetailViewModelFor turns
 * a selected object into a view, and for imports and symbolic references it can open other module
 * documents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using Melravik.Environment;
using Melravik.Environment.Commanding;
using Melravik.Environment.Documents;
using Melravik.Environment.Services;
using Melravik.Mirror.CliMetadata;
using Melravik.Mirror.Ia32;
using Melravik.Mirror.PeFormat;
using Melravik.Mirror.PeFormat.Resources;
using Melravik.Mirror.PeFormat.Symbols;
using Melravik.PeInspector.Reflection;

namespace Melravik.PeInspector
{
    /// <summary>
    /// Tree document for one PeModule. Its own header list holds a single module node, and every
    /// other node hangs below that node.
    /// </summary>
    internal class PeModuleViewModel : TreeDocumentViewModel
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PeModule _module;
        /// <summary>
        /// Stays null until the background symbol load succeeds; GetSymbols treats null as "no
        /// symbol children".
        /// </summary>
        private SymbolSource _moduleSymbols;
        private bool _attemptedSymbolLoad;
        /// <summary>
        /// Holds the failure from LoadSymbolsAsync so the error can be shown later on the UI
        /// thread, when the symbols node is expanded.
        /// </summary>
        private Exception _symbolLoadException;
        /// <summary>
        /// Starts without symbols and is replaced by a symbol-aware context once the background
        /// load succeeds.
        /// </summary>
        private PeModuleDisassemblyContext _disassemblyContext;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TreeNodeViewModel _symbolsNode;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand _saveResourceCommand;

        public PeModule Module { get => _module; private set => _module = value; }

        /// <summary>
        /// The order of steps matters here: the symbol load is queued first so it can run while the
        /// tree is built, and the final NavigateTo(module) opens the module's summary view through
        /// GetDetailViewModelFor.
        /// </summary>
        public PeModuleViewModel(PeModule module)
        {
            if (module == null)
                throw new ArgumentNullException(nameof(module));
            Module = module;
            _disassemblyContext = new PeModuleDisassemblyContext(module, null);
            BeginLoadSymbols();
            SaveResourceCommand = new ParameterizedCommand(SaveResource);

            IImageProvider imageProvider = AssemblyAnalyzerEditor.MetadataIconProvider;
            // Children of the module node, in display order: the three PE headers, sections, data
            // directories, an optional CLI header, an optional entry point, strings and symbols.
            IList<TreeNodeViewModel> headerNodes = new System.Collections.ObjectModel.ObservableCollection<TreeNodeViewModel>();
            headerNodes.Add(CreateNodeForHeaderStruct(module.DosHeader));
            headerNodes.Add(CreateNodeForHeaderStruct(module.NewExeFileHeader));
            headerNodes.Add(CreateNodeForHeaderStruct((PeHeaderStruct)module.OptionalHeader));

            List<TreeNodeViewModel> sectionNodes = new List<TreeNodeViewModel>();
            foreach (SectionHeader section in module.SectionHeaders)
            {
                TreeNodeViewModel newNode = new TreeNodeViewModel(imageProvider.GetImage(ImageKeys.Section), UiString.FromString(section.Name), section);
                sectionNodes.Add(newNode);
            }
            // The sections node targets a binding list of all section headers, so selecting it
            // shows them as one table, while its children show each section on its own.
            TreeNodeViewModel sectionsNode = new TreeNodeViewModel(imageProvider.GetImage(ImageKeys.Sections), UiString.FromString(Messages.SectionHeadersTitle), new TypedBindingList<SectionHeader>(module.SectionHeaders, UiString.FromString(Messages.SectionsTitle)));
            sectionsNode.ItemsSource = sectionNodes;
            headerNodes.Add(sectionsNode);

            List<TreeNodeViewModel> dataDirNodes = new List<TreeNodeViewModel>();
            if (module.HasExportDirectory)
            {
                TreeNodeViewModel newNode = new TreeNodeViewModel(AssemblyAnalyzerEditor.MetadataIconProvider.GetImage(MetadataIconKeys.Method), UiString.FromString(Messages.ExportsTitle), new TypedBindingList<ExportedFunction>(module.ExportDirectory.Exports, UiString.FromString(Messages.ExportsTitle)));
                // Export children are built only on expansion; BuildExportDirectoryNodes may group
                // them by initial letter.
                newNode.ItemsSourceDelegate = BuildExportDirectoryNodes;
                dataDirNodes.Add(newNode);
            }
            if (module.ResourceRootDirectory != null)
            {
                // Selecting the resources node shows a table of only the data entries at the root
                // level; subdirectories appear as child nodes built lazily by CreateResourceNodes.
                TreeNodeViewModel resourcesNode = new TreeNodeViewModel(null, UiString.FromString(Messages.ResourcesTitle), new TypedBindingList<ResourceDataDescriptor>(module.ResourceRootDirectory.Items.OfType<ResourceDataDescriptor>().ToArray(), UiString.FromString(Messages.ResourcesTitle)));
                resourcesNode.ItemsSourceDelegate = progress => CreateResourceNodes(progress, module.ResourceRootDirectory.Items);
                dataDirNodes.Add(resourcesNode);
            }
            if (module.HasImportDirectory)
            {
                TreeNodeViewModel importDirNode = BuildImportDirectoryNode(module);
                dataDirNodes.Add(importDirNode);
            }

            var dataDirsNode = new TreeNodeViewModel(null, UiString.FromString(Messages.DataDirectoriesTitle), new TypedBindingList<DataDirectoryEntry>(module.OptionalHeader.DataDirectory, UiString.FromString(Messages.DataDirectoriesTitle))) { ItemsSource = dataDirNodes };
            headerNodes.Add(dataDirsNode);

            if (module.Cor20Header != null)
            {
                List<object> cor20Children = new List<object>();
                // Only CLI assemblies get metadata headers, stream and table children; a module
                // that has a COR20 header but is not a CLI assembly gets the header node with an
                // empty child list.
                if (module.IsCliAssembly)
                {
                    cor20Children.Add(CreateNodeForHeaderStruct(module.Cor20MetadataRootHeader));
                    cor20Children.Add(CreateNodeForHeaderStruct(module.Cor20MetadataStreamHeader));

                    List<TreeNodeViewModel> streamNodes = new List<TreeNodeViewModel>();
                    foreach (Cor20StreamHdr streamHeader in module.Cor20MetadataRootHeader.StreamHeaders)
                    {
                        TreeNodeViewModel streamNode = new TreeNodeViewModel(null, UiString.FromString(streamHeader.Name), streamHeader);
                        streamNodes.Add(streamNode);
                    }
                    cor20Children.Add(new TreeNodeViewModel(null, UiString.FromString(Messages.MetadataStreamsTitle), null) { ItemsSource = streamNodes });

                    ImageSource tableImage = imageProvider.GetImage(ImageKeys.Table);
                    List<TreeNodeViewModel> tableNodes = new List<TreeNodeViewModel>();
                    // Sorting on the enum's string name gives alphabetical order; the second loop
                    // below sorts on the numeric value. Both loops skip tables with no rows.
                    foreach (MetadataTable table in module.MetadataContainer.Tables.OrderBy(vm => vm.Number.ToString()))
                    {
                        if (table.RowCount > 0)
                        {
                            // Heading puts the name first and the number second, in two hex
                            // digits: a table numbered 2 shows as "Name : 0x02".
                            TreeNodeViewModel newNode = new TreeNodeViewModel(tableImage, UiString.FromString(string.Format("{0} : 0x{1:X2}", table.Number, (int)table.Number)), table);
                            tableNodes.Add(newNode);
                        }
                    }
                    cor20Children.Add(new TreeNodeViewModel(tableImage, UiString.FromString(Messages.MetadataTablesByNameTitle), null) { ItemsSource = tableNodes });

                    List<TreeNodeViewModel> tableNumberNodes = new List<TreeNodeViewModel>();
                    foreach (MetadataTable table in module.MetadataContainer.Tables.OrderBy(vm => vm.Number))
                    {
                        if (table.RowCount > 0)
                        {
                            // The reverse layout for the numeric listing: the same table shows as
                            // "0x02 : Name".
                            TreeNodeViewModel newNode = new TreeNodeViewModel(tableImage, UiString.FromString(string.Format("0x{0:X2} : {1}", (int)table.Number, table.Number.ToString())), table);
                            tableNumberNodes.Add(newNode);
                        }
                    }
                    cor20Children.Add(new TreeNodeViewModel(tableImage, UiString.FromString(Messages.MetadataTablesByNumberTitle), null) { ItemsSource = tableNumberNodes });

                }
                headerNodes.Add(CreateNodeForHeaderStruct(module.Cor20Header, cor20Children));
            }

            // A zero entry point, as in many DLLs, or one outside every section produces no entry
            // point node.
            if (module.OptionalHeader.AddressOfEntryPoint != 0 && module.IsValidRva(module.OptionalHeader.AddressOfEntryPoint))
            {
                NativeProcedureInfo entryPointProc = module.GetProcedureAtRva(module.OptionalHeader.AddressOfEntryPoint);
                headerNodes.Add(new TreeNodeViewModel(AssemblyAnalyzerEditor.MetadataIconProvider.GetImage(MetadataIconKeys.Method), UiString.FromString(Messages.EntryPointTitle), entryPointProc));
            }

            // The strings view is wrapped in a DelayLoadViewModel, so the scan of the data
            // sections in CreateStringsViewModel runs only when the node is opened.
            DetailViewModel stringsDetailViewModel = new DetailViewModel(NavigationContext, new DelayLoadViewModel(CreateStringsViewModel), UiString.FromString(Messages.StringsTitle));
            TreeNodeViewModel stringsNode = new TreeNodeViewModel(imageProvider.GetImage(ImageKeys.String), UiString.FromString(Messages.StringsTitle), stringsDetailViewModel);
            headerNodes.Add(stringsNode);
            // The symbols node starts with no target; DisplaySymbolLoadError may later set its
            // target to an error document.
            TreeNodeViewModel symbolsNode = SymbolsNode = new TreeNodeViewModel(imageProvider.GetImage(ImageKeys.Symbols), UiString.FromString(Messages.SymbolsTitle), null) { ItemsSourceDelegate = GetSymbols };

            headerNodes.Add(symbolsNode);

            // The module node is expanded so that its header nodes are visible as soon as the
            // document opens.
            ImageSource fileIcon = AssemblyAnalyzerEditor.GetIconForModule(module.FileName);
            TreeNodeViewModel moduleNode = new TreeNodeViewModel(fileIcon, UiString.FromString(Path.GetFileName(module.FileName)), module);
            moduleNode.ItemsSource = headerNodes;
            moduleNode.IsExpanded = true;
            HeaderNodes.Add(moduleNode);
            NavigateTo(module);
        }

        public TreeNodeViewModel SymbolsNode { get => _symbolsNode; private set => _symbolsNode = value; }

        /// <summary>
        /// Queued at low priority; the constructor does not wait for the task, so the tree is
        /// usable before symbols are available.
        /// </summary>
        private void BeginLoadSymbols()
        {
            // Named by the module's file: the shell sets the document's FileName only after the
            // constructor has run.
            EnvironmentServices.TaskScheduler.StartNewTask(LoadSymbolsAsync, UiString.FromString(string.Format(Messages.LoadingSymbolsMessageFormat, Path.GetFileName(Module.FileName))), TaskPriority.Low);
        }

        /// <summary>
        /// Runs on the task scheduler rather than the UI thread. On success it stores the symbols
        /// and swaps in a new disassembly context; on any exception it only records the exception,
        /// and _moduleSymbols stays null.
        /// </summary>
        private void LoadSymbolsAsync()
        {
            try
            {
                _attemptedSymbolLoad = true;
                _moduleSymbols = SymbolProvider.Default.LoadSymbolsForModule(Module.FileName);
                _disassemblyContext = new PeModuleDisassemblyContext(Module, _moduleSymbols);
            }
            catch (Exception ex)
            {
                _symbolLoadException = ex;
            }
        }

        /// <summary>
        /// Points the symbols node at an error document and navigates there, so the failure takes
        /// the place of the symbol list.
        /// </summary>
        private void DisplaySymbolLoadError(Exception ex)
        {
            ErrorDocumentViewModel errorDoc = new ErrorDocumentViewModel()
            { Exception = ex, MainCaption = UiString.FromString(Messages.ErrorLoadingSymbolsTitle), Detail = UiString.FromString(Messages.ErrorLoadingSymbolsDetail) };
            SymbolsNode.Target = errorDoc;
            NavigateTo(errorDoc);
        }

        /// <summary>
        /// Returns null while symbols are missing, either still loading or failed, so the node
        /// shows no children. Otherwise it returns one node per letter, each holding the function
        /// symbols whose names start with that letter.
        /// </summary>
        private IEnumerable<TreeNodeViewModel> GetSymbols(ProgressInfo progress)
        {
            PeModule module = Module;
            // A failed load shows its error (on the UI thread, as it navigates) each time the node
            // is expanded.
            if (_symbolLoadException != null)
                Application.Current.Dispatcher.BeginInvoke((Action)(() => DisplaySymbolLoadError(_symbolLoadException)));
            if (_moduleSymbols == null)
                return null;
            // Sorts on the name with every character that is not a letter or digit removed, so
            // "__imp_Foo" sorts as "impFoo" and leading underscores do not push symbols to the
            // top.
            var publicSymbols = _moduleSymbols.GlobalScope.PublicSymbols.OrderBy(n => new string(n.PrincipalName.Where(char.IsLetterOrDigit).ToArray()));

            List<TreeNodeViewModel> flatList = new List<TreeNodeViewModel>();
            var imageProvider = AssemblyAnalyzerEditor.MetadataIconProvider;
            ImageSource methodImage = imageProvider.GetImage(ImageKeys.Symbol);

            foreach (PublicSymbol sym in publicSymbols)
            {
                // Only function symbols are listed; data symbols are skipped.
                if (sym.IsFunction)
                {
                    // A symbol that throws while its address is resolved or its procedure is read
                    // is dropped, so one bad symbol does not stop the rest of the list from being
                    // built.
                    try
                    {
                        // The RVA is tried first and AddressOffset is used as a fallback; a symbol
                        // is left out if neither value is a valid RVA in this module.
                        uint sa = sym.RelativeVirtualAddress;
                        if (!module.IsValidRva(sa))
                            sa = sym.AddressOffset;
                        if (module.IsValidRva(sa))
                        {
                            NativeProcedureInfo proc = module.GetProcedureAtRva(sa);
                            TreeNodeViewModel newNode = new TreeNodeViewModel(methodImage, UiString.FromString(sym.PrincipalName), proc);
                            flatList.Add(newNode);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            ImageSource symbolsImage = imageProvider.GetImage(ImageKeys.Symbols);
            // The group key is the first letter of the heading, in upper case: "_start" falls
            // under "S". A heading with no letter at all yields '\0' from FirstOrDefault, and that
            // group is titled with the "other" message; as '\0' it also sorts first.
            var nodes = flatList.GroupBy(n => char.ToUpper(n.Heading.Value.FirstOrDefault(char.IsLetter))).OrderBy(g => g.Key).Select(g => new TreeNodeViewModel(symbolsImage, g.Key == 0 ? UiString.FromString(Messages.OtherTitle) : UiString.FromString(g.Key.ToString()), null) { ItemsSource = g }).ToArray();
            return nodes;
        }

        /// <summary>
        /// Static because it uses only the passed module. Each imported module becomes one child
        /// node, and selecting the parent shows all imports as a table.
        /// </summary>
        private static TreeNodeViewModel BuildImportDirectoryNode(PeModule module)
        {
            var moduleNodes = new List<TreeNodeViewModel>();
            foreach (ImportedModule importedModule in module.ImportDirectory.ImportedModules)
            {
                // An icon is shown only when the DLL name resolves to a path that exists on disk;
                // otherwise the node has no image.
                var moduleFile = module.ResolveModule(importedModule.ModuleName);
                ImageSource image = null;
                if (moduleFile != null && File.Exists(moduleFile))
                {
                    image = AssemblyAnalyzerEditor.GetIconForModule(moduleFile);
                }
                var newNode = new TreeNodeViewModel(image, UiString.FromString(importedModule.ModuleName), importedModule);
                moduleNodes.Add(newNode);
            }

            var importDirNode = new TreeNodeViewModel(null, UiString.FromString(Messages.ImportedModulesTitle), new TypedBindingList<ImportedModule>(module.ImportDirectory.ImportedModules, UiString.FromString(Messages.ImportedModulesTitle))) { ItemsSource = moduleNodes };

            return importDirNode;

        }

        /// <summary>
        /// Lists exports that can be disassembled. Forwarded exports and exports whose RVA falls
        /// outside the image are skipped.
        /// </summary>
        private IEnumerable<TreeNodeViewModel> BuildExportDirectoryNodes(ProgressInfo progress)
        {
            var flatList = new List<TreeNodeViewModel>();

            var module = Module;
            var exportImage = AssemblyAnalyzerEditor.MetadataIconProvider.GetImage(MetadataIconKeys.Method);
            foreach (var export in module.ExportDirectory.Exports)
            {
                if (!export.IsForwarded && module.IsValidRva(export.Rva))
                {
                    var proc = module.GetProcedureAtRva(export.Rva);
                    var name = export.DecoratedName;
                    // Exports exported only by ordinal have no name, so they are labelled by their
                    // ordinal, for example "#7".
                    if (name == null)
                        name = "#" + export.Ordinal;
                    var newNode = new TreeNodeViewModel(exportImage, UiString.FromString(name), proc);
                    flatList.Add(newNode);
                }
            }
            // Fewer than 50 exports are returned as one flat list; 50 or more are grouped by first
            // letter, using the same rule as the symbol list, with a "other" group for names
            // without letters.
            if (flatList.Count < 50)
            {
                return flatList;
            }
            else
            {
                var nodes = flatList.GroupBy(n => char.ToUpper(n.Heading.Value.FirstOrDefault(char.IsLetter))).OrderBy(g => g.Key).Select(g => new TreeNodeViewModel(exportImage, g.Key == 0 ? UiString.FromString(Messages.OtherTitle) : UiString.FromString(g.Key.ToString()), null) { ItemsSource = g }).ToArray();
                return nodes;
            }
        }

        /// <summary>
        /// Recursively builds one level of the resource tree from the given items. A directory gets
        /// a lazy delegate for its children, so deeper levels are built only when expanded.
        /// </summary>
        private IEnumerable<TreeNodeViewModel> CreateResourceNodes(ProgressInfo progress,
            IList<ResourceItem> resources)
        {
            List<TreeNodeViewModel> children = new List<TreeNodeViewModel>(resources.Count);
            foreach (ResourceItem resource in resources)
            {
                string heading;
                // Headings depend on how deep the item sits. With one path part and a predefined
                // type, the result is "Type [part]". With three parts and a culture, it is
                // "CultureName [third part]". Any other case uses the last part's text. A missing
                // or empty path gets the unnamed heading.
                if (resource.Path != null && resource.Path.Parts.Length > 0)
                {
                    if (resource.Path.Parts.Length == 1 && resource.PredefinedType != 0)
                    {
                        heading = string.Format("{0} [{1}]", resource.PredefinedType, resource.Path.Parts[0]);
                    }
                    else if (resource.Path.Parts.Length == 3 && resource.Culture != null)
                    {
                        heading = string.Format("{0} [{1}]", resource.Culture.DisplayName, resource.Path.Parts[2]);
                    }
                    else
                    {
                        ResourcePathPart lastPart = resource.Path.Parts.LastOrDefault();
                        heading = lastPart.ToString();
                    }
                }
                else
                {
                    heading = Messages.UnnamedResourceHeading;
                }

                object target = null;
                ResourceDirectory directory = resource as ResourceDirectory;
                Func<ProgressInfo, IEnumerable<TreeNodeViewModel>> childrenDelegate = null;
                if (directory != null)
                {
                    // A directory targets a table of only its direct data entries; its
                    // subdirectories are not rows in that table and appear only as child nodes.
                    target = new TypedBindingList<ResourceDataDescriptor>(directory.Items.OfType<ResourceDataDescriptor>().ToArray(), UiString.FromString(directory.Path.ToString()));
                    childrenDelegate = p => CreateResourceNodes(progress, directory.Items);
                }
                else
                {
                    // Leaf items target themselves, and GetDetailViewModelFor gives them a tabbed
                    // resource view when they are ResourceDataDescriptor instances.
                    target = resource;
                }
                TreeNodeViewModel viewModel = new TreeNodeViewModel(null, UiString.FromString(heading), target) { ItemsSourceDelegate = childrenDelegate };
                children.Add(viewModel);
            }
            return children;
        }

        /// <summary>
        /// Uses the struct type's DescriptionAttribute text as the heading and falls back to the
        /// type's full name when the type has no such attribute.
        /// </summary>
        private string GetHeading(PeHeaderStruct headerStruct)
        {
            if (headerStruct == null)
                throw new ArgumentNullException(nameof(headerStruct));

            DescriptionAttribute descriptionAttribute = headerStruct.GetType().GetCustomAttribute<DescriptionAttribute>();
            string heading = descriptionAttribute != null ? descriptionAttribute.Description : headerStruct.GetType().FullName;
            return heading;
        }

        /// <summary>
        /// Every header struct node shares the property icon. With no childNodes argument its
        /// ItemsSource is null.
        /// </summary>
        private TreeNodeViewModel CreateNodeForHeaderStruct(PeHeaderStruct headerStruct, IEnumerable<object> childNodes = null)
        {
            var imageProvider = AssemblyAnalyzerEditor.MetadataIconProvider;
            ImageSource headerStructImage = imageProvider.GetImage(MetadataIconKeys.Property);
            string heading = GetHeading(headerStruct);
            return new TreeNodeViewModel(headerStructImage, UiString.FromString(heading), headerStruct) { ItemsSource = childNodes };
        }

        /// <summary>
        /// Picks a detail view by the object's runtime type and tests the types in a fixed order,
        /// falling back to the base class. Branches that return null, for module references and
        /// symbolic references, act by opening or navigating instead of showing a view.
        /// </summary>
        protected override DetailViewModel GetDetailViewModelFor(object obj, NavigationContext navigationContext)
        {
            if (obj is PeModule module)
            {
                TabbedDetailViewModel tabs = new TabbedDetailViewModel(navigationContext, module, UiString.FromString(Path.GetFileName(module.FileName)));
                tabs.Summary.Details.Add(new SummaryDetailLinkItem(UiString.FromString(Messages.FileNameLabel), UiString.FromString(module.FileName), CommonCommands.BrowseToFileCommand, module.FileName));
                // Version details are read from the file on disk through FileVersionInfo and shown
                // in the same property view used for header structs.
                var pdbInfo = FileVersionInfo.GetVersionInfo(Module.FileName);
                tabs.Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.VersionHeading), new PeHeaderStructViewModel(navigationContext, UiString.FromString(Messages.VersionHeading), pdbInfo), null));
                return tabs;
            }

            if (obj is PeHeaderStruct headerStruct)
            {
                string heading = GetHeading(headerStruct);
                PeHeaderStructViewModel viewModel = new PeHeaderStructViewModel(navigationContext, UiString.FromString(heading), headerStruct);
                return viewModel;
            }

            // Covers every node that targets a TypedBindingList, such as sections, data
            // directories, imports and resource tables. The table title comes from the list name
            // when the list also implements ITypedList.
            if (obj is IBindingList listBindingList)
            {
                string name = null;
                if (listBindingList is ITypedList vmList)
                    name = vmList.GetListName(null);
                TableViewModel viewModel = new TableViewModel(navigationContext, UiString.FromString(name), listBindingList);
                return viewModel;
            }
            if (obj is ResourceDataDescriptor resource)
            {
                return GetDetailViewModelForResource(resource, navigationContext);
            }

            if (obj is MetadataTable metadataTable)
            {
                MetadataTableViewModel viewModel = new MetadataTableViewModel(navigationContext, metadataTable);
                return viewModel;
            }

            if (obj is NativeProcedureInfo procedure)
            {
                return GetDetailViewModelForProcedure(procedure, navigationContext);
            }

            // Produced by the path link on an imported module's view; this opens the resolved DLL
            // as its own document.
            if (obj is PeModuleRef moduleRef)
            {
                EnvironmentServices.DocumentManager.OpenDocumentFromFile(moduleRef.fileName);
                return null;
            }

            if (obj is ImportedModule importedModule)
            {
                return GetDetailViewModelForImportedModule(importedModule, navigationContext);
            }

            if (obj is SymbolicReference symRef)
            {
                // A reference with no module name is resolved against this module's exports and
                // opens the procedure at that RVA when GetProcedureAtRva returns one.
                if (symRef.ModuleName == null)
                {
                    uint rva = Module.ResolveExportName(symRef.SymbolName);
                    NativeProcedureInfo proc = Module.GetProcedureAtRva(rva);
                    if (proc != null)
                    {
                        navigationContext.NavigateTo(proc);
                    }
                }
                else
                {
                    // For a reference into another module, that module's document is opened, given
                    // this document's floating state, and asked to navigate to a reference rebuilt
                    // from only the symbol name and offset.
                    string resolvedModuleName = Module.ResolveModule(symRef.ModuleName);
                    if (resolvedModuleName != null)
                    {
                        if (EnvironmentServices.DocumentManager.OpenDocumentFromFile(resolvedModuleName) is PeModuleViewModel viewModel)
                        {
                            viewModel.IsFloating = IsFloating;
                            viewModel.NavigateTo(new SymbolicReference(symRef.SymbolName, symRef.Offset));
                        }
                    }
                }
                return null;
            }
            return base.GetDetailViewModelFor(obj, navigationContext);
        }

        /// <summary>
        /// The summary lists the type and the culture when they are known, and a save command that
        /// takes this resource as its argument. Only bitmaps and dialogs get a preview tab.
        /// </summary>
        private DetailViewModel GetDetailViewModelForResource(ResourceDataDescriptor resource,
            NavigationContext navigationContext)
        {
            TabbedDetailViewModel viewModel = new TabbedDetailViewModel(navigationContext, resource, UiString.FromString(resource.Path.Parts.Last().ToString()));
            ResourceType type = resource.PredefinedType;
            if (type != ResourceType.Undefined)
                viewModel.Summary.Details.Add(new SummaryDetailItem(UiString.FromString(Messages.PredefinedTypeLabel), UiString.FromString(type.ToString())));
            if (resource.Culture != null)
                viewModel.Summary.Details.Add(new SummaryDetailItem(UiString.FromString(Messages.CultureLabel), UiString.FromString(resource.Culture.DisplayName)));
            viewModel.Summary.Commands.Add(new CommandViewModel(SaveResourceCommand, UiString.FromString(Messages.SaveResourceToFileText), null) { Argument = resource });

            object content = null;
            switch (type)
            {
                case ResourceType.Bitmap:
                    // The raw resource bytes are decoded by BitmapFrame from an in-memory stream
                    // and shown in an Image control.
                    byte[] data = resource.GetData();
                    MemoryStream memoryStream = new MemoryStream(data);
                    ImageSource imageSource = BitmapFrame.Create(memoryStream);
                    Image image = new Image() { Source = imageSource };
                    content = image;
                    break;
                case ResourceType.Dialog:
                    // A dialog gets a preview only when LoadObject yields a DialogTemplate;
                    // otherwise there is no preview tab.
                    DialogTemplate dialogTemplate = resource.LoadObject() as DialogTemplate;
                    if (dialogTemplate != null)
                    {
                        content = new DialogTemplateViewModel(dialogTemplate);
                    }
                    break;
            }
            if (content != null)
            {
                viewModel.Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.PreviewTitle), content, null));
            }
            return viewModel;
        }

        public ICommand SaveResourceCommand { get => _saveResourceCommand; private set => _saveResourceCommand = value; }

        /// <summary>
        /// Run by the save command with the resource as its argument; any other argument does
        /// nothing.
        /// </summary>
        private void SaveResource(object arg)
        {
            if (!(arg is ResourceDataDescriptor resource))
                return;

            FileType fileType = null;
            // The predefined type chooses the file type offered in the save dialog; any type not
            // listed falls back to generic data.
            switch (resource.PredefinedType)
            {
                case ResourceType.Cursor:
                    fileType = ResourceFileTypes.Cursor;
                    break;
                case ResourceType.Bitmap:
                    fileType = ResourceFileTypes.Bitmap;
                    break;
                case ResourceType.Icon:
                    fileType = ResourceFileTypes.Icon;
                    break;
                case ResourceType.Font:
                    fileType = ResourceFileTypes.Font;
                    break;
                case ResourceType.AniCursor:
                    fileType = ResourceFileTypes.AnimatedCursor;
                    break;
                case ResourceType.Html:
                    fileType = ResourceFileTypes.Html;
                    break;
                default:
                    fileType = ResourceFileTypes.Data;
                    break;

            }
            var uiService = EnvironmentServices.DemandService<IUiService>();
            string filePath = uiService.ShowSaveFileDialog(new FileDialogOptions { FileTypes = new FileType[] { fileType }, Title = UiString.FromString(Messages.SaveResourceTitle) });
            // A cancelled dialog returns null and nothing is written. FileMode.Create overwrites
            // any existing file at the chosen path.
            if (filePath != null)
            {
                byte[] data = resource.GetData();
                using (FileStream newFile = new FileStream(filePath, FileMode.Create))
                {
                    newFile.Write(data, 0, data.Length);
                }
            }
        }

        /// <summary>
        /// Builds a tabbed view for a native procedure: a name summary, a disassembly tab and a
        /// source tab. Each tab gets a delegate that writes its listing through
        /// DisassemblyDocumentBuilder.
        /// </summary>
        private DetailViewModel GetDetailViewModelForProcedure(NativeProcedureInfo procedure,
            NavigationContext navigationContext)
        {
            if (procedure == null)
                throw new ArgumentNullException(nameof(procedure));

            string decoratedName = procedure.DecoratedName;
            string displayName = procedure.PrincipalName;
            if (displayName == null)
            {
                // Unnamed procedures are titled by their RVA in eight hex digits: RVA 0x1A2B gives
                // "? 0x00001A2B".
                displayName = string.Format("? 0x{0:X8}", procedure.Rva);
            }

            TabbedDetailViewModel viewModel = new TabbedDetailViewModel(navigationContext, procedure, UiString.FromString(displayName));
            // Decorated and undecorated names appear only when a decorated name exists; the
            // undecorated form comes from DebugHelper with UNDNAME_COMPLETE.
            if (decoratedName != null)
            {
                viewModel.Summary.Details.Add(new SummaryDetailItem(UiString.FromString(Messages.DecoratedNameLabel), UiString.FromString(decoratedName)));
                viewModel.Summary.Details.Add(new SummaryDetailItem(UiString.FromString(Messages.UndecoratedNameLabel), UiString.FromString(DebugHelper.UndecorateSymbolName(decoratedName, UndecorateOptions.UNDNAME_COMPLETE))));
            }
            viewModel.Summary.Details.Add(new SummaryDetailItem(UiString.FromString(Messages.BaseAddressLabel), UiString.FromString("0x" + procedure.BaseAddress.ToString("X8"))));
            SourceDocumentViewModel disassemblyViewModel = new SourceDocumentViewModel(writer => DisassemblyDocumentBuilder.BuildDisassemblyDocument(procedure, writer), navigationContext, AssemblyAnalyzerEditor.AssemblyListingFileType, procedure.DecoratedName);
            viewModel.Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.DisassemblyTitle), disassemblyViewModel, null));

            SourceDocumentViewModel sourceViewModel = new SourceDocumentViewModel(writer => DisassemblyDocumentBuilder.BuildSourceDocument(procedure, writer), navigationContext, AssemblyAnalyzerEditor.AssemblyListingFileType, procedure.DecoratedName);
            viewModel.Tabs.Add(new TabPageViewModel(UiString.FromString(Messages.SourceTitle), sourceViewModel, null));

            return viewModel;
        }

        /// <summary>
        /// Shows the functions imported from one module as a table. When the module name resolves
        /// to a file, it adds a path link that navigates to a PeModuleRef, which
        /// GetDetailViewModelFor opens as a separate document.
        /// </summary>
        private DetailViewModel GetDetailViewModelForImportedModule(ImportedModule importedModule,
            NavigationContext navigationContext)
        {
            TableViewModel viewModel = new TableViewModel(navigationContext, UiString.FromString(importedModule.ModuleName), new TypedBindingList<ImportedFunction>(importedModule.Functions, UiString.FromString(importedModule.ModuleName)));
            var moduleFile = Module.ResolveModule(importedModule.ModuleName);
            if (moduleFile != null)
            {
                viewModel.Summary.Details.Add(new SummaryDetailLinkItem(UiString.FromString(Messages.PathLabel), UiString.FromString(moduleFile), navigationContext.NavigateToCommand, new PeModuleRef { fileName = moduleFile }));
            }
            return viewModel;
        }

        /// <summary>
        /// Any section without the executable flag counts as data, so strings are scanned in data
        /// sections only.
        /// </summary>
        private static bool IsDataSection(SectionHeader section)
        {
            bool isDataSection = !section.Characteristics.HasFlag(SectionCharacteristics.Executable);
            return isDataSection;
        }

        /// <summary>
        /// Runs when the strings node is first opened. It scans every non-executable section for
        /// strings and reports progress in kilobytes.
        /// </summary>
        private object CreateStringsViewModel(ProgressInfo progress)
        {
            IEnumerable<SectionHeader> dataSections = Module.SectionHeaders.Where(IsDataSection).ToArray();
            int totalBytes = 0;
            foreach (SectionHeader dataSection in dataSections)
                totalBytes += (int)dataSection.SizeOfRawData;
            // The progress maximum is the total raw size of the scanned sections in kilobytes,
            // rounded down: two sections of 0x1800 and 0x800 bytes give 8192 / 1024 = 8.
            int progressTotal = totalBytes / 1024;
            progress.Maximum = progressTotal;
            List<PeModuleString> list = new List<PeModuleString>();
            long imageBase = Module.OptionalHeader.ImageBase;

            int progressBytes = 0;
            foreach (SectionHeader section in dataSections)
            {
                progress.Text = UiString.FromString(string.Format(Messages.ScanningSectionText, section.Name));
                byte[] data = Module.ReadSectionData(section.Name);

                Stream stream = new MemoryStream(data);
                var strings = StringScanner.Scan(stream, bytesRead =>
                {
                    // Each callback from the scanner adds 2 bytes to the running count, and
                    // progress is then set to that count in whole kilobytes.
                    progressBytes += 2;
                    progress.Progress = progressBytes / 1024;
                });
                foreach (ScannedString str in strings)
                {
                    // Offsets within the section become RVAs and then virtual addresses: with a
                    // section at 0x3000, offset 0x10 and image base 0x400000, the RVA is 0x3010
                    // and the address is 0x403010.
                    uint rva = section.VirtualAddress + (uint)str.StartOffset;
                    PeModuleString s = new PeModuleString(str.Text, rva + imageBase, section.Name, rva);
                    list.Add(s);
                }
            }
            PeModuleStringsViewModel viewModel = new PeModuleStringsViewModel(Module, list);
            return viewModel;
        }
    }
}
