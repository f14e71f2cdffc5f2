namespace Melravik.PeInspector
{
    /// <summary>
    /// A navigation target that refers to a module on disk by its file name; navigating to it
    /// opens the module as a document of its own.
    /// </summary>
    class PeModuleRef
    {
        /// <summary>
        /// Full path of the module file.
        /// </summary>
        internal string fileName;
    }
}
