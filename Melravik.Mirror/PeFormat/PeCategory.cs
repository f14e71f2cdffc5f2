namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// Identifies a category of dump analysis for PE files.
    /// </summary>
    internal enum PeCategory
    {
        /// <summary>
        /// Layout is the zero default.
        /// </summary>
        Layout,
        State,
        Memory,
        Platform
    }
}
