using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Melravik.Environment;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// A resource of an assembly: a manifest resource, or an entry of the assembly's compiled UI
    /// bundle.
    /// </summary>
    public abstract class AssemblyResource
    {
        private static readonly FileType[] KnownFileTypes =
        {
            ResourceFileTypes.Cursor, ResourceFileTypes.AnimatedCursor, ResourceFileTypes.Icon, ResourceFileTypes.Bitmap, ResourceFileTypes.Font, ResourceFileTypes.Html
        };

        protected AssemblyResource(Assembly assembly, string name)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");
            if (name == null)
                throw new ArgumentNullException("name");

            Assembly = assembly;
            Name = name;
        }

        public Assembly Assembly { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The type to save the resource as: one of <see cref="ResourceFileTypes"/> by the name's
        /// extension, else one of that extension, else data.
        /// </summary>
        public FileType FileType
        {
            get
            {
                var extension = Path.GetExtension(Name);
                if (String.IsNullOrEmpty(extension))
                    return ResourceFileTypes.Data;
                return KnownFileTypes.FirstOrDefault(type => String.Equals(type.DefaultExtension, extension, StringComparison.OrdinalIgnoreCase))
                    ?? new FileType(UiString.FromString(extension.Substring(1)), new[] { "*" + extension });
            }
        }

        /// <summary>
        /// A new stream over the resource's bytes, which the caller disposes.
        /// </summary>
        public abstract Stream OpenStream();

        /// <summary>
        /// The name, which also titles the resource's page when it has a document of its own.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
