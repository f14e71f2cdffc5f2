using System.Collections.Generic;
using System.Reflection;
namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Provides the Mirror implementation of a custom attribute equality comparer.
    /// </summary>
    /// <subsystem>Metadata</subsystem>
    internal partial class CustomAttributeDataComparer : IEqualityComparer<CustomAttributeData>
    {
    }
}
