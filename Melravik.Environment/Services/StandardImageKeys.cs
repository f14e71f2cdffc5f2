/*
 * Holds the standard image keys as string constants, each equal to its own name.
 */
namespace Melravik.Environment.Services
{
    /// <summary>
    /// Keys of the standard images that IImageProvider serves.
    /// </summary>
    public static class StandardImageKeys
    {
        /// <summary>
        /// Being const, each value is copied into calling assemblies at build time, so changing one
        /// needs those callers rebuilt.
        /// </summary>
        public const string NewDocument = "NewDocument";
        public const string OpenDocument = "OpenDocument";
        public const string SaveDocument = "SaveDocument";
        public const string SaveAllDocuments = "SaveAllDocuments";
        public const string Cut = "Cut";
        public const string Copy = "Copy";
        public const string Paste = "Paste";
        public const string Back = "Back";
        public const string Forward = "Forward";
        public const string NewWindow = "NewWindow";
        public const string Help = "Help";
    }
}
