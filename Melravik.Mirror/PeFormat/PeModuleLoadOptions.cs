using System;

namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// Designates options for <see cref="PeModule"/> creation.
    /// </summary>
    [Flags]
    public enum PeModuleLoadOptions
    {
        /// <summary>
        /// None is zero. Without LoadModule, the file is not loaded as an executable image.
        /// </summary>
        None = 0,

        /// <summary>
        /// Loads the PE module as an executable image.
        /// </summary>
        LoadModule = 1
    }
}
