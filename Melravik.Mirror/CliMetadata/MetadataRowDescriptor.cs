/*
 * Wraps a metadata row as an ICustomTypeDescriptor, so that a property grid sees resolved columns
 * rather than raw heap and table indexes. GetProperties walks the row's own properties and picks a
 * descriptor for each column by its attributes and type. A blob column can also get formatted
 * views after its raw descriptor. Those descriptors read their values from the row that
 * GetPropertyOwner returns. The remaining members forward to TypeDescriptor on the row or report
 * no events, editor or defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Presents a metadata row to a property grid: strings and blobs resolved, index columns as the
    /// rows they point at, and constant and permission set blobs also in a formatted form.
    /// </summary>
    public class MetadataRowDescriptor : ICustomTypeDescriptor
    {
        private readonly MetadataRow row;
        private readonly MetadataContainer container;

        /// <param name="parent">The descriptor of the row that points at this one, or null.</param>
        public MetadataRowDescriptor(MetadataRow row, MetadataContainer container, MetadataRowDescriptor parent)
        {
            if (row == null) throw new ArgumentNullException(nameof(row));
            if (container == null) throw new ArgumentNullException(nameof(container));

            this.row = row;
            this.container = container;
            // Parent is kept only for callers; nothing in this class reads it.
            this.Parent = parent;
        }

        public MetadataRowDescriptor Parent { get; private set; }

        public PropertyDescriptorCollection GetProperties()
        {
            var descriptors = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor column in TypeDescriptor.GetProperties(row))
            {
                // Index attributes are checked first, so a column that carries one becomes a
                // CodedIndexPropertyDescriptor whatever its property type is.
                if (column.Attributes[typeof(CodedIndexAttribute)] != null || column.Attributes[typeof(SimpleIndexAttribute)] != null)
                {
                    descriptors.Add(new CodedIndexPropertyDescriptor(column, container));
                }
                else if (typeof(BlobRef).IsAssignableFrom(column.PropertyType))
                {
                    var blob = new BlobRefPropertyDescriptor(column, container);
                    descriptors.Add(blob);
                    // Both formatted views wrap the same blob descriptor, so a column marked with
                    // both attributes shows three entries in this order: raw blob, constant,
                    // permission set.
                    if (column.Attributes[typeof(ConstBlobAttribute)] != null)
                        descriptors.Add(new ConstBlobRefPropertyDescriptor(blob));
                    if (column.Attributes[typeof(SecurityElementBlobAttribute)] != null)
                        descriptors.Add(new SecurityElementBlobRefPropertyDescriptor(blob));
                }
                else
                {
                    descriptors.Add(new MetadataColumnPropertyDescriptor(column, container));
                }
            }

            // A new collection is built on each call and is marked read-only, so grid code cannot
            // add or remove entries from it.
            return new PropertyDescriptorCollection(descriptors.ToArray(), true);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored and every column is returned.
            return GetProperties();
        }

        /// <summary>
        /// The row, which the column descriptors read.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Returning the row rather than this descriptor is what lets
            // MetadataRowPropertyDescriptor.GetValue read the wrapped row property on the right
            // object.
            return row;
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(row);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(row);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(row);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(row);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return null;
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return null;
        }

        public object GetEditor(Type editorBaseType)
        {
            return null;
        }

        public EventDescriptorCollection GetEvents()
        {
            return EventDescriptorCollection.Empty;
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return EventDescriptorCollection.Empty;
        }

        public override string ToString()
        {
            // Uses the container-aware overload, so row types that override it can show names
            // rather than indexes.
            return row.ToString(container);
        }
    }
}
