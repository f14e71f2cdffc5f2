using System;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Gives the stored width of an enum column whose enum type is wider than the column, such as
    /// two-byte method flags read into <see cref="System.Reflection.MethodAttributes"/>.
    /// </summary>
    public class ConstantFieldAttribute : MetadataFieldAttribute
    {
        public ConstantFieldAttribute(Type storageType)
        {
            this.StorageType = storageType;
        }

        public Type StorageType { get; private set; }
    }
}
