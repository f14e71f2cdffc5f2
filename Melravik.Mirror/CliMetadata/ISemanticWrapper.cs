using System.Collections.Generic;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Implements a threshold interface for objects that wrap semantic methods.
    /// </summary>
    public interface ISemanticWrapper
    {
        /// <summary>
        /// Returns the accessor methods held by the wrapped member.
        /// </summary>
        IEnumerable<MethodInfo> GetSemanticMethods();
    }
}
