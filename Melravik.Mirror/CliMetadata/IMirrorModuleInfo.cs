using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// A module whose metadata can turn reference numbers and tokens into assemblies and types.
    /// </summary>
    public interface IMirrorModuleInfo : IHaveMetadata
    {
        /// <summary>
        /// Resolves an assembly reference number into an assembly.
        /// </summary>
        /// <param name="assemblyNumber">The number of the assembly reference record in the assembly reference table.</param>
        /// <returns>A reflection only <see cref="Assembly"/> object to access metadata properly.</returns>
        Assembly ResolveAssemblyRef(int assemblyNumber);

        /// <summary>
        /// This returns the raw int token, unlike the assembly-level lookup, which returns a
        /// ModuleMemberReference. throwOnError selects whether a name that is not found throws.
        /// </summary>
        int LookupTypeDefToken(string name, bool throwOnError);

        /// <summary>
        /// Resolves a type reference token into an assembly, type, name triple.
        /// </summary>
        /// <param name="typeRefToken">The type reference token to resolve.</param>
        /// <returns>A reflection <see cref="ModuleMemberReference"/> object describing the type reference token.</returns>
        ModuleMemberReference ResolveTypeRefToken(int typeRefToken);
    }
}
