using System;
using System.IO;
using System.Reflection;
using Melravik.Environment.Documents;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The host of the member pages: besides the disassembly host's services, the XAML of types
    /// that have compiled markup.
    /// </summary>
    internal interface IMetadataHost : IDisassemblyHost
    {
        /// <summary>
        /// The BAML of the type's markup, or null when the type has none.
        /// </summary>
        Stream GetTypeBamlStream(Type type);

        /// <summary>
        /// The view model that shows <paramref name="bamlStream"/> as XAML.
        /// </summary>
        object CreateBamlViewModel(Stream bamlStream, string name, Assembly assembly, NavigationContext navigationContext);
    }
}
