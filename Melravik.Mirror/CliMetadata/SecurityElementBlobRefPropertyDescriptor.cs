using System.Text;
using System.ComponentModel;
using System;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Custom descriptor for the "PermissionSet" column of the DeclSecurity table (a.k.a. security element blob).
    /// This field contains binary data, which is actually xml mingled with a non-standard tag system.
    /// </summary>
    class SecurityElementBlobRefPropertyDescriptor : FormattedPropertyDescriptor
    {
        //------------------------------------------------------------------------
        //  Constructors
        //------------------------------------------------------------------------

        public SecurityElementBlobRefPropertyDescriptor(MetadataRowPropertyDescriptor baseMetadataDescriptor)
            : base(baseMetadataDescriptor)
        {
        }


        //------------------------------------------------------------------------
        //  Public members
        //------------------------------------------------------------------------

        public override object GetValue(object component)
        {
            ICustomTypeDescriptor ictd = component as ICustomTypeDescriptor;

            BlobRef blobRef = (BlobRef)this.BaseDescriptor.GetValue(ictd.GetPropertyOwner(this));
            byte[] data = this.Container.GetBlob(blobRef);
            if (data == null)
                return "<null>";

            // The blob is shown as UTF-8 text without parsing, so any non-text tag bytes come out
            // as they are.
            string result = Encoding.UTF8.GetString(data);

            return result;
        }


        public override Type PropertyType
        {
            get { return SystemTypes.String; }
        }
    }
}
