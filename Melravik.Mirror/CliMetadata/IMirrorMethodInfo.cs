using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Exposes additional information about a method available through its metadata.
    /// </summary>
    public interface IMirrorMethodInfo : IMirrorMethodBase
    {
        /// <summary>
        /// Semantics, Property and Event describe the property or event this method is an accessor
        /// for.
        /// </summary>
        MethodSemanticsAttributes Semantics { get; }
        PropertyInfo Property { get; }
        EventInfo Event { get; }
    }
}
