namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// Designates well-known types of PE files.
    /// </summary>
    public enum PeModuleType
    {
        /// <summary>
        /// Unknown is the zero default.
        /// </summary>
        Unknown,
        Pe32,
        Pe32Plus
    }
}
