/*
 * Bridges a binding to a TypeConverter supplied at construction: Convert turns the source value
 * into the target type with ConvertTo, and ConvertBack parses the edited value with ConvertFrom,
 * both with the binding's culture.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace Melravik.Converters
{
    /// <summary>
    /// Converts bound values with a property's own TypeConverter.
    /// </summary>
    public class PropertyValueConverter : IValueConverter
    {
        private readonly TypeConverter _converter;

        public PropertyValueConverter(TypeConverter converter)
        {
            if (converter == null)
                throw new ArgumentNullException("converter");
            _converter = converter;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value short-circuits to null in both directions, so the converter never sees
            // it; no type-descriptor context is passed.
            return value == null ? null : _converter.ConvertTo(null, culture, value, targetType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : _converter.ConvertFrom(null, culture, value);
        }
    }
}
