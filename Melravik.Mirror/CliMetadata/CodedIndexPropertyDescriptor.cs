/*
 * Exposes a coded-index column as a property whose value is the referenced metadata row, wrapped
 * in a descriptor, instead of the raw index.
 */
using System;
using System.ComponentModel;

namespace Melravik.Mirror.CliMetadata {
	internal class CodedIndexPropertyDescriptor : MetadataRowPropertyDescriptor
	{
		public CodedIndexPropertyDescriptor(PropertyDescriptor baseDescriptor, MetadataContainer container)
			: base(baseDescriptor, container) { }

		public override object GetValue(object component)
		{
			ICustomTypeDescriptor tds = component as ICustomTypeDescriptor;
			// The raw coded index is read from the property owner the component reports, not from
			// the component itself.
			CodedIndex ci = (CodedIndex)BaseDescriptor.GetValue(tds.GetPropertyOwner(this));

			MetadataRow row = this.Container.GetRow(ci);
			return row != null
				? new MetadataRowDescriptor(row, this.Container, null)
				: null;
		}

		public override Type PropertyType
		{
			get
			{
				return typeof(MetadataRowDescriptor);
			}
		}
	}
}
