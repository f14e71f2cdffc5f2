using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The Resources tab of an assembly page: the assembly's resources, read when first shown; a
    /// resource's name navigates to its page (drawn by the templates of ViewTemplates.xaml).
    /// </summary>
    internal class AssemblyResourcesViewModel
    {
        private readonly Lazy<AssemblyResource[]> _resources;

        public AssemblyResourcesViewModel(Assembly assembly, ICommand navigateToCommand)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");

            _resources = new Lazy<AssemblyResource[]>(() => ResourceExtractor.ExtractResources(assembly).ToArray());
            NavigateToCommand = navigateToCommand;
        }

        public IEnumerable<AssemblyResource> Resources
        {
            get { return _resources.Value; }
        }

        public ICommand NavigateToCommand { get; private set; }
    }
}
