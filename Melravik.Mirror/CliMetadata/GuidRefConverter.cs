/*
 * Lets a type-descriptor consumer show a GuidRef as text through its ToString; any other value or
 * target type goes to the default TypeConverter conversion.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Shows a <see cref="GuidRef"/> as its GUID.
    /// </summary>
    public class GuidRefConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is GuidRef guidRef)
                return guidRef.ToString();
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
