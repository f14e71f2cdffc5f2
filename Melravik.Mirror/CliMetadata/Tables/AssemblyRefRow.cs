using System;
using System.Globalization;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Tables
{
    /// <summary>
    /// A row of the AssemblyRef table (ECMA-335 II.22.5). A referenced assembly.
    /// </summary>
    public class AssemblyRefRow : MetadataRow
    {
        public ushort MajorVersion { get; set; }

        public ushort MinorVersion { get; set; }

        public ushort BuildNumber { get; set; }

        public ushort RevisionNumber { get; set; }

        public uint Flags { get; set; }

        public BlobRef PublicKeyOrToken { get; set; }

        public StringRef Name { get; set; }

        public StringRef Culture { get; set; }

        public BlobRef HashValue { get; set; }

        /// <summary>
        /// Returns the reference as an AssemblyName: name, version, culture (empty for neutral),
        /// and the public key when Flags has PublicKey (0x1), else the key token.
        /// </summary>
        public AssemblyName ToAssemblyName(MetadataContainer container)
        {
            var name = new AssemblyName(container.GetString(Name));
            name.Version = new Version(MajorVersion, MinorVersion, BuildNumber, RevisionNumber);
            name.CultureInfo = new CultureInfo(container.GetString(Culture) ?? string.Empty);
            byte[] key = container.GetBlob(PublicKeyOrToken) ?? new byte[0];
            if ((Flags & (uint)AssemblyNameFlags.PublicKey) != 0)
                name.SetPublicKey(key);
            else
                name.SetPublicKeyToken(key);
            name.Flags = (AssemblyNameFlags)Flags;
            return name;
        }
    }
}
