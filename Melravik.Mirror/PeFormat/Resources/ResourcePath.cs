using System;
using System.Linq;

namespace Melravik.Mirror.PeFormat.Resources
{
    /// <summary>
    /// The path of a resource in the resource tree: type, name, language.
    /// </summary>
    public class ResourcePath
    {
        public ResourcePath(ResourcePathPart[] parts)
        {
            if (parts == null)
                throw new ArgumentNullException(nameof(parts));

            this.Parts = parts;
        }

        public ResourcePathPart[] Parts { get; private set; }

        /// <summary>
        /// Returns this path with one more level.
        /// </summary>
        public ResourcePath Concat(ResourcePathPart part)
        {
            return new ResourcePath(Parts.Concat(new[] { part }).ToArray());
        }

        public override string ToString()
        {
            return string.Join("/", Parts.Select(p => p.ToString()));
        }
    }
}
