using System.Diagnostics.CodeAnalysis;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Exposes a method for accessing metadata in order to load a type by name.
    /// </summary>
    public interface IMirrorAssemblyInfo
    {
        /// <summary>
        /// Returns the token for a specified type name.
        /// </summary>
        /// <param name="name">The name of the type.</param>
        /// <returns>A <see cref="ModuleMemberReference"/> that describes the position of
        /// the type name.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Lookup", Justification = "Method name is more clear given object semantics.")]
        ModuleMemberReference LookupTypeDefToken(string name, bool throwOnError);
        
        /// <summary>
        /// Releases unmanaged resources associated with an assembly.
        /// </summary>
        void Unload();
    }
}
