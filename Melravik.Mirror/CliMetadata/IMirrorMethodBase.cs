using Melravik.Mirror.Ia32;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Describes a method by its image address and its signature shape. Rva is unsigned here,
    /// unlike the nullable Rva on fields.
    /// </summary>
    public interface IMirrorMethodBase
    {
        /// <summary>
        /// Gets the Relative Virtual Address for this method.
        /// </summary>
        uint Rva { get; }

        /// <summary>
        /// Gets the <see cref="NativeProcedureInfo"/> for this method.
        /// </summary>
        NativeProcedureInfo GetNativeImplementation();

        /// <summary>
        /// Gets the number of parameters this method has.
        /// </summary>
        int ParameterCount { get; }

        /// <summary>
        /// Gets a value indicating whether the method has a return value
        /// (returns false if the method returns void).
        /// </summary>
        bool HasReturnValue { get; }
    }
}
