using System.Globalization;

namespace Melravik.Mirror.PeFormat.Resources
{
    /// <summary>
    /// A directory or data entry of a module's resource tree.
    /// </summary>
    public abstract class ResourceItem
    {
        protected ResourceItem(PeModule module, ResourcePath path)
        {
            this.Module = module;
            this.Path = path;
        }

        public PeModule Module { get; private set; }

        public ResourcePath Path { get; private set; }

        /// <summary>
        /// The resource type named by a numeric first path part, else Undefined.
        /// </summary>
        public ResourceType PredefinedType
        {
            get
            {
                var id = Path != null && Path.Parts.Length > 0 ? Path.Parts[0] as ResourceIdPart : null;
                return id != null ? (ResourceType)(ushort)id.Id : ResourceType.Undefined;
            }
        }

        /// <summary>
        /// The language of a numeric third path part, or null when the part is missing, neutral
        /// (zero) or unknown.
        /// </summary>
        public CultureInfo Culture
        {
            get
            {
                var id = Path != null && Path.Parts.Length > 2 ? Path.Parts[2] as ResourceIdPart : null;
                if (id == null || id.Id == 0)
                    return null;

                try
                {
                    return CultureInfo.GetCultureInfo((ushort)id.Id);
                }
                catch (CultureNotFoundException)
                {
                    return null;
                }
            }
        }
    }
}
