using System;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Options of <see cref="ResourceExtractor.ExtractResources"/>.
    /// </summary>
    [Flags]
    public enum ResourceExtractionOptions
    {
        None = 0
    }
}
