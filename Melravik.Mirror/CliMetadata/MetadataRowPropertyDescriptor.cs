using System;
using System.ComponentModel;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Base of the read-only descriptors that show a metadata row's columns in a property grid. It
    /// takes name and attributes from the row property it wraps, and reads that property on the
    /// row behind a <see cref="MetadataRowDescriptor"/>.
    /// </summary>
    internal abstract class MetadataRowPropertyDescriptor : PropertyDescriptor
    {
        protected MetadataRowPropertyDescriptor(PropertyDescriptor baseDescriptor, MetadataContainer container)
            : base(baseDescriptor)
        {
            this.BaseDescriptor = baseDescriptor;
            this.Container = container;
        }

        /// <summary>
        /// The descriptor of the row property.
        /// </summary>
        public PropertyDescriptor BaseDescriptor { get; private set; }

        public MetadataContainer Container { get; private set; }

        public override Type ComponentType
        {
            get { return BaseDescriptor.ComponentType; }
        }

        public override bool IsReadOnly
        {
            get { return true; }
        }

        public override Type PropertyType
        {
            get { return BaseDescriptor.PropertyType; }
        }

        public override object GetValue(object component)
        {
            var owner = component is ICustomTypeDescriptor descriptor ? descriptor.GetPropertyOwner(this) : component;
            return BaseDescriptor.GetValue(owner);
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
            throw new NotSupportedException("Metadata rows are read-only");
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }
}
