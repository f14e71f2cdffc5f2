using System;
using System.IO;
using System.Resources;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// A stream entry of the compiled UI bundle (the manifest resource "&lt;simple name&gt;.g.resources"),
    /// e.g. a BAML page or an image.
    /// </summary>
    public class AssemblyPackResource : AssemblyResource
    {
        private readonly AssemblyResource _manifest;

        public AssemblyPackResource(AssemblyResource manifest, string key)
            : base(manifest.Assembly, key)
        {
            _manifest = manifest;
        }

        /// <summary>
        /// The entry's data, which the resource reader gives with a 4-byte little-endian length
        /// before it.
        /// </summary>
        public override Stream OpenStream()
        {
            string type;
            byte[] data;
            using (var reader = new ResourceReader(_manifest.OpenStream()))
                reader.GetResourceData(Name, out type, out data);
            return new MemoryStream(data, 4, BitConverter.ToInt32(data, 0), false);
        }
    }
}
