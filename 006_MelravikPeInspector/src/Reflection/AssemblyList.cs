using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Xml.Serialization;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The assemblies of an assembly list document.
    /// </summary>
    public class AssemblyList
    {
        private readonly ObservableCollection<Assembly> _assemblies = new ObservableCollection<Assembly>();

        [XmlIgnore]
        public IList<Assembly> Assemblies
        {
            get { return _assemblies; }
        }
    }
}
