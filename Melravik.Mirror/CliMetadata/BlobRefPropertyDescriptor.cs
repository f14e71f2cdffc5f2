using System;
using System.ComponentModel;
using System.Linq;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Shows a #Blob column as the blob's bytes in hex.
    /// </summary>
    internal class BlobRefPropertyDescriptor : MetadataRowPropertyDescriptor
    {
        public BlobRefPropertyDescriptor(PropertyDescriptor baseDescriptor, MetadataContainer container)
            : base(baseDescriptor, container)
        {
        }

        public override Type PropertyType
        {
            get { return SystemTypes.String; }
        }

        public override object GetValue(object component)
        {
            var blobRef = (BlobRef)base.GetValue(component);
            var data = blobRef != null ? Container.GetBlob(blobRef) : null;
            return data == null ? "<null>" : BlobToText(data);
        }

        /// <summary>
        /// The bytes as two hex digits each, separated by spaces, such as "01 00 2A".
        /// </summary>
        public static string BlobToText(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            return string.Join(" ", data.Select(b => b.ToString("X2")));
        }
    }
}
