using System.Collections.Generic;

namespace Melravik.Mirror.PeFormat.Resources
{
    /// <summary>
    /// A directory of the resource tree and the items in it.
    /// </summary>
    public class ResourceDirectory : ResourceItem
    {
        public ResourceDirectory(PeModule module, ResourcePath path, IList<ResourceItem> items)
            : base(module, path)
        {
            this.Items = items;
        }

        public IList<ResourceItem> Items { get; private set; }
    }
}
