/*
 * Wraps one row column for a property grid: a column typed StringRef reports string as its type
 * and shows the text looked up through the container, while every other column keeps the wrapped
 * descriptor's type and value.
 */
using System;
using System.ComponentModel;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Shows an ordinary column as it is, and a #Strings column as its string.
    /// </summary>
    internal class MetadataColumnPropertyDescriptor : MetadataRowPropertyDescriptor
    {
        public MetadataColumnPropertyDescriptor(PropertyDescriptor baseDescriptor, MetadataContainer container)
            : base(baseDescriptor, container)
        {
        }

        public override Type PropertyType
        {
            get { return IsStringColumn ? SystemTypes.String : base.PropertyType; }
        }

        public override object GetValue(object component)
        {
            var value = base.GetValue(component);
            // The null check keeps an absent value from reaching the StringRef cast and the
            // lookup.
            return IsStringColumn && value != null ? Container.GetString((StringRef)value) : value;
        }

        private bool IsStringColumn
        {
            get { return BaseDescriptor.PropertyType == typeof(StringRef); }
        }
    }
}
